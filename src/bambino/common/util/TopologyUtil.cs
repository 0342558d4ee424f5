using System;
using bambino.common.repository;

namespace bambino.common.util
{
	/// <summary>
	/// Positions on the road network.
	/// </summary>
	public sealed class TopologyUtil
	{
		/// <returns>{x, y} dist meters along the segment in the direction of travel (forward: from its
		/// first point), null where the segment has no points or is shorter</returns>
		public static int[] getPositionFromLinkDistance(Segment seg, bool isForward, int dist)
		{
			if (seg.m_nPoints < 1 || dist < 0)
			{
				return null;
			}
			int step = isForward ? 1 : -1;
			int i = isForward ? 0 : seg.m_nPoints - 1;
			double left = dist;
			for (int next = i + step; next >= 0 && next < seg.m_nPoints; i = next, next += step)
			{
				double dx = seg.m_xPoints[next] - seg.m_xPoints[i];
				double dy = seg.m_yPoints[next] - seg.m_yPoints[i];
				double length = Math.Sqrt(dx * dx + dy * dy);
				if (left <= length)
				{
					double part = length == 0 ? 0 : left / length;
					return new int[] { (int)Math.Round(seg.m_xPoints[i] + dx * part), (int)Math.Round(seg.m_yPoints[i] + dy * part) };
				}
				left -= length;
			}
			return left == 0 ? new int[] { seg.m_xPoints[i], seg.m_yPoints[i] } : null;
		}
	}
}
