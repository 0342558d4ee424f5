namespace bambino.common.repository
{
	/// <summary>
	/// A link of the route: a segment travelled in one direction. The link id is the segment id,
	/// negative where the segment is travelled against its digitizing direction.
	/// The m_ib* fields are the junction facts the route carries at the end of the link.
	/// </summary>
	public class Link
	{
		public int m_linkID;
		public int m_segID;
		public int m_nextLink;
		/// <summary>distance from the link's start to the destination, in meters</summary>
		public int m_distanceToDestination;
		/// <summary>time from the link's start to the destination, in seconds</summary>
		public int m_timeToDestination;
		public bool m_isFullLink;
		public bool m_isBorder;

		public int m_numSuccessors;
		public int[] m_successors;
		public bool[] m_isPhysicallyConnected;
		public bool[] m_isAccessible;

		public bool m_ibHasInstruction;
		public int m_ibNumParticipantLinks;
		public int m_ibJunctionType;
		public int m_ibDirection;
		public int m_ibRoadTypes;
		public int m_ibJunctionAngle;
		public int m_ibRoundaboutAngle;
		public int m_ibVisibilityLevel;
		public bool m_ibHasRoadChanged;
		public bool m_ibIsBorderUTurn;
		public sbyte m_ibBifurcationType;
		public bool m_ibHasLeftSuccessor;
		public bool m_ibHasRightSuccessor;

		private static readonly Link s_emptyLink = new Link();

		public virtual void reset()
		{
			s_emptyLink.copyTo(this);
		}

		public virtual void copyTo(Link other)
		{
			other.m_linkID = m_linkID;
			other.m_segID = m_segID;
			other.m_nextLink = m_nextLink;
			other.m_distanceToDestination = m_distanceToDestination;
			other.m_timeToDestination = m_timeToDestination;
			other.m_isFullLink = m_isFullLink;
			other.m_isBorder = m_isBorder;
			other.m_numSuccessors = m_numSuccessors;
			other.m_successors = m_successors;
			other.m_isPhysicallyConnected = m_isPhysicallyConnected;
			other.m_isAccessible = m_isAccessible;
			other.m_ibHasInstruction = m_ibHasInstruction;
			other.m_ibNumParticipantLinks = m_ibNumParticipantLinks;
			other.m_ibJunctionType = m_ibJunctionType;
			other.m_ibDirection = m_ibDirection;
			other.m_ibRoadTypes = m_ibRoadTypes;
			other.m_ibJunctionAngle = m_ibJunctionAngle;
			other.m_ibRoundaboutAngle = m_ibRoundaboutAngle;
			other.m_ibVisibilityLevel = m_ibVisibilityLevel;
			other.m_ibHasRoadChanged = m_ibHasRoadChanged;
			other.m_ibIsBorderUTurn = m_ibIsBorderUTurn;
			other.m_ibBifurcationType = m_ibBifurcationType;
			other.m_ibHasLeftSuccessor = m_ibHasLeftSuccessor;
			other.m_ibHasRightSuccessor = m_ibHasRightSuccessor;
		}
	}
}
