using bambino.common.util;

namespace bambino.common.instruction
{
	/// <summary>
	/// An instruction: the actions for the next maneuver (or up to MAX_NUM_COMPOSITE_JUNCTIONS close ones)
	/// and the links on which it stays valid.
	/// </summary>
	public class Instruction
	{
		public const int MAX_NUM_COMPOSITE_JUNCTIONS = 3;

		// action mask bits
		public const int NT_MAP = 1;
		public const int NT_ICON = 2;
		public const int NT_TEXT = 4;
		public const int NT_SOUND_FIRST = 8;
		public const int NT_SOUND_EXIT = 16;
		public const int NT_TOWARDS_ROUTE = 32;
		public const int NT_DESTINATION = 64;

		// distance codes of sounds
		public const int DC_NOW = 1;
		public const int DC_PREPARE = 2;
		public const int DC_IN_X_METERS = 10;
		public const int DC_IN_X_YARDS = 8;

		// speed camera sounds
		public const int SC_NOW_KEY = SoundIndexes.NOW;
		public const int SC_DONT_USE_EXACT_CAM_POSITION_KEY = SoundIndexes.ON_ROUTE;

		public Action[] m_actions;
		public int m_numActions;

		/// <summary>
		/// Room for ten links; only the first m_numCoveredLinks are used.
		/// </summary>
		public int[] m_coveredLinks = new int[10];
		public int m_numCoveredLinks;
		/// <summary>meters on the last covered link up to which the instruction holds, -1 for all of it</summary>
		public int m_distOnLastCoveredLink = -1;
		public int m_lastParticipantLinkID;
		/// <summary>
		/// One entry per composite junction, the first junction at index 0.
		/// </summary>
		public int[] m_juncsDistToDestination = new int[MAX_NUM_COMPOSITE_JUNCTIONS];
		public int[] m_juncsStartCoverageDist = new int[MAX_NUM_COMPOSITE_JUNCTIONS];
		public bool m_isDummyInstruction;

		public Instruction()
		{
			// All ten actions exist up front so they can be filled in place; only the first
			// m_numActions count.
			m_actions = new Action[10];
			for (int i = 0; i < m_actions.Length; i++)
			{
				m_actions[i] = new Action();
			}
		}
	}
}
