namespace bambino.common.instruction
{
	/// <summary>
	/// One action of an instruction: a map, icon, text, sound, route shield or destination, to be done
	/// when the vehicle is m_distToDest meters from the destination.
	/// </summary>
	public class Action
	{
		// action types
		public const int MAP = 1;
		/// <summary>
		/// Each action type is a single bit.
		/// </summary>
		public const int ICON = 2;
		public const int TEXT = 4;
		public const int SOUND = 8;
		public const int ROUTE_SHIELD = 16;
		public const int DESTINATION = 32;

		// sound types
		public const int ST_STREET = 1;
		public const int ST_SPEED_CAMERA = 2;

		/// <summary>priority of the sound said at the maneuver</summary>
		public const int PR_NOW = 10;

		/// <summary>icon code of a dummy instruction</summary>
		public const int ICON_DUMMY = 32;

		public int m_actionType;
		public int m_distToDest;
		public int m_juncDistToDest;

		public MapActionData m_maData = new MapActionData();
		public int m_iconCode;
		public int m_raExitNumber;
		public string m_textMsg;
		public int m_shieldSegID;
		public int m_shieldNameType;

		public int m_soundType;
		/// <summary>
		/// Room for ten sound files; only the first m_numSoundFiles are used.
		/// </summary>
		public int[] m_soundFiles = new int[10];
		public int m_numSoundFiles;
		public int m_priority;
		/// <summary>milliseconds, -1 where unknown</summary>
		public int m_soundPlayTime = -1;
		public int m_timeToPoint = -1;
		public int m_refPointDist = -1;
		public int m_startAllowedRange;
		public int m_endAllowedRange;
		/// <summary>int.MaxValue where there is no confusing turn</summary>
		public int m_confusingTurnDist = int.MaxValue;
		/// <summary>
		/// True until the sound has been said or dropped.
		/// </summary>
		public bool m_shouldPlay = true;
		public bool m_shouldSkip;

		public string tmToString()
		{
			string ret = "type " + m_actionType + ", dist " + m_distToDest + ", junc dist " + m_juncDistToDest;
			if (m_actionType == SOUND)
			{
				// Only the used sound files are listed.
				ret += ", sound type " + m_soundType + ", priority " + m_priority + ", sounds [" + string.Join(" ", new System.ArraySegment<int>(m_soundFiles, 0, m_numSoundFiles)) + "]";
			}
			return ret;
		}
	}
}
