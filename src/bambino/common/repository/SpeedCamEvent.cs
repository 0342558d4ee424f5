using bambino.common.util;

namespace bambino.common.repository
{
	/// <summary>
	/// A speed camera on the route.
	/// </summary>
	public class SpeedCamEvent
	{
		/// <summary>the camera's distance to the destination, in meters</summary>
		public int m_distToDest;

		/// <param name="farAlert">true for the alert said 800 m (half a mile) before the camera,
		/// false for the one said 400 m (a quarter mile) before it</param>
		/// <returns>the sound index of the alert's distance</returns>
		public int getEventSoundKey(bool farAlert, bool isMetric)
		{
			if (isMetric)
			{
				return farAlert ? SoundIndexes.IN_800_METERS : SoundIndexes.IN_400_METERS;
			}
			return farAlert ? SoundIndexes.IN_HALF_MILE : SoundIndexes.IN_QUARTER_MILE;
		}
	}
}
