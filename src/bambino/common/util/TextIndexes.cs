namespace bambino.common.util
{
	/// <summary>
	/// Keys of the texts that Translator gives beside the instruction texts.
	/// </summary>
	public sealed class TextIndexes
	{
		/// <summary>a road named by its number only; the number stands for &lt;target&gt;</summary>
		public const int INSTRUCTION_ROAD_PREFIX = 500;
		/// <summary>
		/// INSTRUCTION_TOWARDS is the word put before towards names; calculateText capitalises its
		/// first letter when nothing comes before it.
		/// </summary>
		public const int INSTRUCTION_TOWARDS = 501;
		public const int DIRECTION_WEST = 502;
		public const int DIRECTION_SOUTH = 503;
		public const int DIRECTION_NORTH = 504;
		public const int DIRECTION_EAST = 505;
		/// <summary>"first"; the n-th exit is EXIT_FIRST + n - 1, n up to 12</summary>
		public const int EXIT_FIRST = 510;
	}
}
