using bambino.common.app;

namespace bambino.example
{
	/// <summary>
	/// Stands in for the navigation application's sound player: every prompt lasts 0.6 s and a
	/// recorded street name 1 s; it can always play.
	/// </summary>
	public class AppServices : IAppServices
	{
		/// <summary>sound files from this one on are recorded names (1 &lt;&lt; 24 | name type &lt;&lt; 16 | segment id)</summary>
		public const int FIRST_NAME_SOUND = 1 << 24;

		public int getSoundDuration(int soundFile)
		{
			return soundFile >= FIRST_NAME_SOUND ? 100 : 60;
		}

		public bool canPlaySound()
		{
			return true;
		}
	}
}
