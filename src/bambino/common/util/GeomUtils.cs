using System;

namespace bambino.common.util
{
	/// <summary>
	/// Geometry on map coordinates in meters (x east, y north).
	/// </summary>
	public sealed class GeomUtils
	{
		/// <returns>the index of the first point at least dist meters along the polyline, walked from
		/// its start (fromStart) or from its end; -1 where the polyline is shorter</returns>
		public static int distanceOnPolyline(int[] xs, int[] ys, int n, int dist, bool fromStart)
		{
			double walked = 0;
			int step = fromStart ? 1 : -1;
			int i = fromStart ? 0 : n - 1;
			while (walked < dist)
			{
				int next = i + step;
				if (next < 0 || next >= n)
				{
					return -1;
				}
				walked += Math.Sqrt((double)(xs[next] - xs[i]) * (xs[next] - xs[i]) + (double)(ys[next] - ys[i]) * (ys[next] - ys[i]));
				i = next;
			}
			return i;
		}

		/// <returns>the direction from the first point to the second, in degrees clockwise from north (0..359)</returns>
		public static int calculateAzimuth(int x1, int y1, int x2, int y2)
		{
			int azimuth = (int)Math.Round(Math.Atan2(x2 - x1, y2 - y1) * 180 / Math.PI);
			return (azimuth + 360) % 360;
		}
	}
}
