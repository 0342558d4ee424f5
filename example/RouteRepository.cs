/*
 * Answers the builder's map and route queries from a text route file. Each line starts with a
 * keyword (driving, segment, name, link, camera, destination) and carries key=value fields. The
 * constructor fills dictionaries keyed by unsigned segment id and signed link id, and keeps
 * on-route links in file order. It then walks that order backwards to set each link's next link
 * and its distance and time to the destination. Camera distances are derived afterwards from those
 * link distances. Segments marked missing report DATA_NOT_ARRIVED.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

using bambino.common.repository;
using bambino.instruction;

namespace bambino.example
{
	/// <summary>
	/// Stands in for the navigation application's map and route repository: it answers from a plain
	/// route file (see the README). Distances and times to the destination are summed from the links.
	/// </summary>
	public class RouteRepository : IRepository
	{
		/// <summary>
		/// A field is a word, "=", and either a quoted value that may hold spaces or a run of
		/// non-space characters. For example, text="Main Street" dir=2 yields text → Main Street
		/// and dir → 2.
		/// </summary>
		private static readonly Regex s_field = new Regex("(\\w+)=(\"[^\"]*\"|\\S+)");

		/// <summary>
		/// Keyed by unsigned segment id. m_lengths holds each segment's polyline length, rounded to
		/// meters.
		/// </summary>
		private readonly Dictionary<int, Segment> m_segments = new Dictionary<int, Segment>();
		private readonly Dictionary<int, int> m_lengths = new Dictionary<int, int>();
		/// <summary>
		/// Keyed by signed link id, so each direction of a segment is its own entry. m_missingLinks
		/// holds segment ids, so it covers both directions.
		/// </summary>
		private readonly Dictionary<int, Link> m_links = new Dictionary<int, Link>();
		private readonly HashSet<int> m_missingLinks = new HashSet<int>();
		/// <summary>
		/// The on-route link ids in file order; the first is the origin.
		/// </summary>
		private readonly List<int> m_route = new List<int>();
		private readonly List<SpeedCamEvent> m_cameras = new List<SpeedCamEvent>();
		private bool m_isRightDrivingSide = true;
		private int m_destLinkID;
		private int m_destPos;
		/// <summary>
		/// Stays DSID_NOT_CALCULATED_YET unless a destination line is read.
		/// </summary>
		private int m_destSide = Junction.DSID_NOT_CALCULATED_YET;

		public static RouteRepository load(string path)
		{
			return new RouteRepository(File.ReadAllLines(path));
		}

		public RouteRepository(string[] lines)
		{
			List<int[]> cameras = new List<int[]>();
			foreach (string line in lines)
			{
				// words only gives the keyword and the driving side. Fields come from the regex
				// over the whole line. Blank lines and unknown keywords match no case and are
				// skipped.
				string[] words = line.Trim().Split(' ');
				Dictionary<string, string> f = new Dictionary<string, string>();
				foreach (Match m in s_field.Matches(line))
				{
					f[m.Groups[1].Value] = m.Groups[2].Value.Trim('"');
				}
				switch (words[0])
				{
					case "driving":
						// Any value other than "right" selects left-hand driving.
						m_isRightDrivingSide = words[1] == "right";
						break;
					case "segment":
						addSegment(f);
						break;
					case "name":
						addName(f);
						break;
					case "link":
						addLink(f);
						break;
					case "camera":
						// Kept as raw link and position until the link distances are known after
						// the loop.
						cameras.Add(new int[] { num(f, "link"), num(f, "pos") });
						break;
					case "destination":
						m_destLinkID = num(f, "link");
						m_destPos = num(f, "pos");
						// The side field is required; any value but left or right means ahead.
						m_destSide = f["side"] == "left" ? Junction.DESTINATION_IS_LEFT
							: f["side"] == "right" ? Junction.DESTINATION_IS_RIGHT : Junction.DESTINATION_IS_AHEAD;
						break;
				}
			}

			// distances and times to the destination, from the destination (the last link) back to the origin
			int dist = 0;
			int time = 0;
			for (int i = m_route.Count - 1; i >= 0; i--)
			{
				Link link = m_links[m_route[i]];
				int length = calcSegmentLength(link.m_linkID);
				if (link.m_linkID == m_destLinkID)
				{
					// Distances restart at the destination link: dist is the destination position
					// and time is prorated. For example, 60 s over 300 m with the destination at
					// 100 m gives 20 s. Max(1, length) keeps a zero-length segment from dividing
					// by zero.
					dist = m_destPos;
					time = link.m_timeToDestination * m_destPos / Math.Max(1, length);
				}
				else
				{
					// An earlier link adds its full length and time: a 250 m, 30 s link before
					// that gives 350 m and 50 s.
					dist += length;
					time += link.m_timeToDestination;
				}
				// The last route link gets 0, which ends the link walking in getNextLink callers.
				link.m_nextLink = i + 1 < m_route.Count ? m_route[i + 1] : 0;
				link.m_distanceToDestination = dist;
				link.m_timeToDestination = time;
			}
			foreach (int[] camera in cameras)
			{
				SpeedCamEvent camEvent = new SpeedCamEvent();
				// The camera's distance is its link's distance minus its position on the link.
				camEvent.m_distToDest = getLinkDistToDest(camera[0]) - camera[1];
				m_cameras.Add(camEvent);
			}
			// Sorted by descending distance to the destination, which is the order the cameras are
			// met along the route.
			m_cameras.Sort((a, b) => b.m_distToDest - a.m_distToDest);
		}

		/// <summary>
		/// Missing keys give the default; present values must parse as integers.
		/// </summary>
		private static int num(Dictionary<string, string> fields, string key, int defaultValue = 0)
		{
			string value;
			return fields.TryGetValue(key, out value) ? int.Parse(value) : defaultValue;
		}

		private void addSegment(Dictionary<string, string> f)
		{
			Segment seg = new Segment();
			seg.m_rID = num(f, "id");
			// The road level defaults to 5, a street.
			seg.m_roadType = num(f, "road", 5);
			seg.m_visualType = num(f, "roundabout") == 1 ? Segment.VT_ROUNDABOUT : 0;
			string[] points = f["points"].Split(';');
			seg.m_nPoints = points.Length;
			seg.m_xPoints = new int[points.Length];
			seg.m_yPoints = new int[points.Length];
			double length = 0;
			for (int i = 0; i < points.Length; i++)
			{
				string[] xy = points[i].Split(',');
				seg.m_xPoints[i] = int.Parse(xy[0]);
				seg.m_yPoints[i] = int.Parse(xy[1]);
				if (i > 0)
				{
					// Points are "x,y;x,y" in meters and the length sums the straight pieces:
					// 0,0;30,40;30,100 gives 50 + 60 = 110.
					length += Math.Sqrt(Math.Pow(seg.m_xPoints[i] - seg.m_xPoints[i - 1], 2) + Math.Pow(seg.m_yPoints[i] - seg.m_yPoints[i - 1], 2));
				}
			}
			seg.m_names = new Segment.SegName[0];
			m_segments[seg.m_rID] = seg;
			m_lengths[seg.m_rID] = (int)Math.Round(length);
		}

		private void addName(Dictionary<string, string> f)
		{
			// A name line must come after the segment line it names.
			Segment seg = m_segments[num(f, "seg")];
			Segment.SegName name = new Segment.SegName();
			// Tries type numbers from 0 upward until getNameTypeStr matches the file's text, and
			// throws past TOWARDS_TEXT_NEG.
			while (InstUtil.getNameTypeStr(name.m_type) != f["type"])
			{
				if (++name.m_type > Segment.SegName.TOWARDS_TEXT_NEG)
				{
					throw new FormatException("unknown name type " + f["type"]);
				}
			}
			name.m_name = f["text"];
			// The offset is the name's index among its segment's names.
			name.m_nameOffset = seg.m_numNames;
			name.m_direction = num(f, "dir");
			name.m_suffix = num(f, "suffix", -1);
			name.m_hasSound = num(f, "sound") == 1;
			Array.Resize(ref seg.m_names, seg.m_numNames + 1);
			seg.m_names[seg.m_numNames++] = name;
		}

		private void addLink(Dictionary<string, string> f)
		{
			Link link = new Link();
			link.m_linkID = num(f, "id");
			link.m_segID = Math.Abs(link.m_linkID);
			// The time field is this link's own travel time in seconds; the constructor turns it
			// into the time to the destination.
			link.m_timeToDestination = num(f, "time");
			link.m_isFullLink = true;
			string succ;
			if (f.TryGetValue("succ", out succ))
			{
				link.m_successors = Array.ConvertAll(succ.Split(';'), int.Parse);
				link.m_numSuccessors = link.m_successors.Length;
				// Every listed successor is marked connected and accessible, and both fields share
				// one array.
				link.m_isPhysicallyConnected = Array.ConvertAll(link.m_successors, s => true);
				link.m_isAccessible = link.m_isPhysicallyConnected;
			}
			link.m_ibNumParticipantLinks = num(f, "parts");
			// A link carries an instruction only when it has participant links.
			link.m_ibHasInstruction = link.m_ibNumParticipantLinks > 0;
			link.m_ibJunctionType = num(f, "jtype");
			link.m_ibDirection = num(f, "dir");
			link.m_ibRoadTypes = num(f, "roads", Junction.RT_NORMAL_TO_NORMAL);
			link.m_ibJunctionAngle = num(f, "angle", 180);
			link.m_ibRoundaboutAngle = num(f, "rbangle", 180);
			link.m_ibVisibilityLevel = num(f, "vis", 3);
			link.m_ibHasRoadChanged = num(f, "changed") == 1;
			link.m_ibIsBorderUTurn = num(f, "borderuturn") == 1;
			link.m_ibBifurcationType = (sbyte)num(f, "fork");
			link.m_ibHasLeftSuccessor = num(f, "left") == 1;
			link.m_ibHasRightSuccessor = num(f, "right") == 1;
			m_links[link.m_linkID] = link;
			// Stores the segment id, so both directions of the segment are unavailable.
			if (num(f, "missing") == 1)
			{
				m_missingLinks.Add(link.m_segID);
			}
			// An off=1 link is known to fillLink and getNextLink but is not on the route.
			if (num(f, "off") != 1)
			{
				m_route.Add(link.m_linkID);
			}
		}

		/// <summary>
		/// Returns -1 for an unknown segment and -3 for a missing one. A link with a line is
		/// copied, sharing its successor arrays. Any other direction of a known segment gets a
		/// blank full link with only its ids set.
		/// </summary>
		public int fillLink(int linkID, Link link)
		{
			if (!m_segments.ContainsKey(Math.Abs(linkID)))
			{
				return -1;
			}
			if (m_missingLinks.Contains(Math.Abs(linkID)))
			{
				return RepositoryError.DATA_NOT_ARRIVED;
			}
			Link known;
			if (m_links.TryGetValue(linkID, out known))
			{
				known.copyTo(link);
			}
			else
			{
				link.reset();
				link.m_linkID = linkID;
				link.m_segID = Math.Abs(linkID);
				link.m_isFullLink = true;
			}
			return RepositoryError.SUCCESS;
		}

		public int fillSegment(int linkID, Segment seg)
		{
			int ret = fillSegmentWithNames(linkID, seg);
			// Only the name count is cleared; the name array is still the stored one.
			seg.m_numNames = 0;
			return ret;
		}

		public int fillSegmentWithNames(int linkID, Segment seg)
		{
			if (!isSegmentAvailable(linkID))
			{
				// A segment that exists but is marked missing gives -3; an unknown one gives -1.
				return m_segments.ContainsKey(Math.Abs(linkID)) ? RepositoryError.DATA_NOT_ARRIVED : -1;
			}
			Segment known = m_segments[Math.Abs(linkID)];
			// The caller's segment receives the stored arrays themselves, not copies.
			seg.m_rID = known.m_rID;
			seg.m_roadType = known.m_roadType;
			seg.m_visualType = known.m_visualType;
			seg.m_names = known.m_names;
			seg.m_numNames = known.m_numNames;
			seg.m_xPoints = known.m_xPoints;
			seg.m_yPoints = known.m_yPoints;
			seg.m_nPoints = known.m_nPoints;
			return RepositoryError.SUCCESS;
		}

		public int calcSegmentLength(int linkID)
		{
			int length;
			return m_lengths.TryGetValue(Math.Abs(linkID), out length) ? length : 0;
		}

		public int getNextLink(int linkID)
		{
			Link link;
			return m_links.TryGetValue(linkID, out link) ? link.m_nextLink : 0;
		}

		public int getSegmentRoadType(int linkID)
		{
			Segment seg;
			return m_segments.TryGetValue(Math.Abs(linkID), out seg) ? seg.m_roadType : 0;
		}

		public int getSegmentVisualType(int linkID)
		{
			Segment seg;
			return m_segments.TryGetValue(Math.Abs(linkID), out seg) ? seg.m_visualType : 0;
		}

		public bool isSegmentAvailable(int linkID)
		{
			return m_segments.ContainsKey(Math.Abs(linkID)) && !m_missingLinks.Contains(Math.Abs(linkID));
		}

		public bool isDestinationLink(int linkID)
		{
			return linkID == m_destLinkID;
		}

		public int checkDestinationPositionOnLink(int linkID)
		{
			return linkID == m_destLinkID ? m_destPos : -1;
		}

		/// <summary>
		/// Every link gets the single side from the destination line.
		/// </summary>
		public int getDriverDestinationSide(int linkID)
		{
			return m_destSide;
		}

		public int getDestinationSide()
		{
			return m_destSide;
		}

		public int getDestinationLinkID1()
		{
			return m_destLinkID;
		}

		public int getDestinationLinkID2()
		{
			// The file describes one destination, so the second one is always 0 and -1.
			return 0;
		}

		public int getDestinationPositionOnLink1()
		{
			return m_destPos;
		}

		public int getDestinationPositionOnLink2()
		{
			return -1;
		}

		public int getLinkDistToDest(int linkID)
		{
			Link link;
			return m_links.TryGetValue(linkID, out link) ? link.m_distanceToDestination : -1;
		}

		public bool hasFullRoute()
		{
			return true;
		}

		public bool isRightDrivingSide()
		{
			return m_isRightDrivingSide;
		}

		public int getOriginLinkID()
		{
			// The file needs at least one on-route link line.
			return m_route[0];
		}

		public SpeedCamEvent[] getSpeedCamArrayByRange(int startRange, int endRange)
		{
			// startRange is the farther bound and endRange the nearer one, both inclusive, and
			// FindAll keeps the route order.
			return m_cameras.FindAll(c => c.m_distToDest <= startRange && c.m_distToDest >= endRange).ToArray();
		}
	}
}
