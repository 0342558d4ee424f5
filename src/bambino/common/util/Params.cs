namespace bambino.common.util
{
	/// <summary>
	/// Settings of the navigation engine.
	/// </summary>
	public sealed class Params
	{
		/// <summary>true: a speed camera is announced once, at the farthest alert distance it fits,
		/// without its exact position</summary>
		public static bool DontUseExactSpeedCamPosition = false;
	}
}
