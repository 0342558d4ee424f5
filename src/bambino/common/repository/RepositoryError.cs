namespace bambino.common.repository
{
	/// <summary>
	/// Results of the repository's fill calls.
	/// </summary>
	public sealed class RepositoryError
	{
		public const int SUCCESS = 1;
		/// <summary>the link's data has not arrived yet (rolling route)</summary>
		public const int DATA_NOT_ARRIVED = -3;
	}
}
