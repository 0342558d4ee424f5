namespace bambino.common.instruction
{
	/// <summary>
	/// A link drawn on the maneuver map. Positions are meters from the link's start; -1 where not set
	/// (the map and the arrow take the whole link).
	/// </summary>
	public class LinkToMap
	{
		public int m_linkID;
		public int m_type;
		public short m_mapStart = -1;
		public short m_mapEnd = -1;
		public short m_firstSwitchPos = -1;
		public int m_firstSwitchType;
		public short m_secondSwitchPos = -1;
		public int m_secondSwitchType;
		public short m_destPos = -1;
	}
}
