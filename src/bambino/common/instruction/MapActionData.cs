using System.Collections.Generic;

namespace bambino.common.instruction
{
	/// <summary>
	/// The maneuver map of a MAP action: its links, pivot (meters), angle (degrees) and the first route link shown.
	/// </summary>
	public class MapActionData
	{
		public List<LinkToMap> m_links = new List<LinkToMap>();
		public int m_xPivot;
		public int m_yPivot;
		public int m_mapAngle;
		public int m_firstLinkOnRoute;

		public void add(LinkToMap link)
		{
			m_links.Add(link);
		}

		public bool contains(int linkID)
		{
			return m_links.Exists(link => link.m_linkID == linkID);
		}
	}
}
