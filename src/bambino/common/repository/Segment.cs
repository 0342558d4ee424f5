namespace bambino.common.repository
{
	/// <summary>
	/// A road segment: its unsigned id, road and visual types, names and polyline (meters).
	/// </summary>
	public class Segment
	{
		/// <summary>the id of no segment: no route shield</summary>
		public const int EID_DEFAULT = 0;
		public const int ILLEGAL_NAME_OFFSET = -1;

		// road levels (m_roadType): 1 major highway .. 5 street
		public const int HIGHWAY_LEVEL1 = 1;
		public const int HIGHWAY_LEVEL2 = 2;
		public const int HIGHWAY_LEVEL3 = 3;
		public const int MAJOR_ROAD_LEVEL4 = 4;

		// visual types
		public const int VT_ROUNDABOUT = 1;

		// map image types of a link
		public const int IMAGE_ROAD = 1;
		public const int IMAGE_ARROW = 2;
		public const int IMAGE_DESTINATION = 3;

		public int m_rID;
		public int m_roadType;
		public int m_visualType;
		public SegName[] m_names;
		public int m_numNames;
		public int[] m_xPoints;
		public int[] m_yPoints;
		public int m_nPoints;

		/// <returns>the first name of the given type, null where there is none</returns>
		public SegName getName(int type)
		{
			// Only the first m_numNames entries are searched, so a segment filled without names
			// finds none.
			for (int i = 0; i < m_numNames; i++)
			{
				if (m_names[i].m_type == type)
				{
					return m_names[i];
				}
			}
			return null;
		}

		public virtual void reset()
		{
			m_rID = 0;
			m_roadType = 0;
			m_visualType = 0;
			// With m_names null and m_numNames 0, getName returns null without touching the array.
			m_names = null;
			m_numNames = 0;
			m_xPoints = null;
			m_yPoints = null;
			m_nPoints = 0;
		}

		/// <returns>the typical width in meters of a road of the given road type, 0 where unknown</returns>
		public static int calculateRoadEstimateWidth(int roadType)
		{
			// Width is 35 - 5 * level: a level 1 highway is 30 m, a level 5 street 10 m; levels
			// outside 1..5 give 0.
			return roadType >= HIGHWAY_LEVEL1 && roadType <= 5 ? 35 - 5 * roadType : 0;
		}

		/// <summary>
		/// A name of a segment.
		/// </summary>
		public class SegName
		{
			// name types
			public const int ILLEGAL = 0;
			public const int STREET = 1;
			public const int PRIMARY = 2;
			public const int SECONDARY = 3;
			public const int EXIT = 4;
			public const int BRANCH_ROUTE = 5;
			public const int BRANCH_ROUTE_POS = 6;
			public const int BRANCH_ROUTE_NEG = 7;
			public const int BRANCH_TEXT = 8;
			public const int BRANCH_TEXT_POS = 9;
			public const int BRANCH_TEXT_NEG = 10;
			public const int TOWARDS_ROUTE = 11;
			public const int TOWARDS_ROUTE_POS = 12;
			public const int TOWARDS_ROUTE_NEG = 13;
			public const int TOWARDS_TEXT = 14;
			public const int TOWARDS_TEXT_POS = 15;
			/// <summary>
			/// Name types run 0..16 with TOWARDS_TEXT_NEG the highest.
			/// </summary>
			public const int TOWARDS_TEXT_NEG = 16;

			// directions
			public const int DIRECTION_UNKNOWN = 0;
			public const int DIRECTION_WEST = 1;
			public const int DIRECTION_NORTH = 2;
			public const int DIRECTION_EAST = 3;
			public const int DIRECTION_SOUTH = 4;

			public int m_type;
			/// <summary>where the name stands in the repository's names, -1 for none</summary>
			public int m_nameOffset = ILLEGAL_NAME_OFFSET;
			public int m_direction;
			/// <summary>-1, or the suffix code of the name (Toll, Alt, N ...)</summary>
			public int m_suffix = -1;
			public string m_name;
			/// <summary>true where the voice set has a recording of this name</summary>
			public bool m_hasSound;

			public string getName()
			{
				// Never null: a missing name reads as "".
				return m_name == null ? "" : m_name;
			}

			public bool isSoundAvailable()
			{
				return m_hasSound;
			}
		}
	}
}
