namespace bambino.common.app
{
	/// <summary>
	/// The sound services of the navigation application, which implements it.
	/// </summary>
	public interface IAppServices
	{
		/// <returns>the duration of a sound file, in tens of milliseconds</returns>
		int getSoundDuration(int soundFile);
		bool canPlaySound();
	}
}
