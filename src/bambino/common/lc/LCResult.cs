namespace bambino.common.lc
{
	/// <summary>
	/// A position of the vehicle on the route, as the location module gives it.
	/// </summary>
	public class LCResult
	{
		public const int LCSTATUS_OK = 1;
		public const int LCSTATUS_OPERATIONAL_DATA_NEEDED = 4;

		public int m_status;
		public int m_linkID;
		/// <summary>meters from the start of the link</summary>
		public int m_distanceOnLink;
		public int m_distanceToDestination;
		/// <summary>speed in 0.1 m/s</summary>
		public int m_velocity;

		public void copy(LCResult other)
		{
			m_status = other.m_status;
			m_linkID = other.m_linkID;
			m_distanceOnLink = other.m_distanceOnLink;
			m_distanceToDestination = other.m_distanceToDestination;
			m_velocity = other.m_velocity;
		}
	}
}
