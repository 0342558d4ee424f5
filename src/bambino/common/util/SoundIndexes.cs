/*
 * Numbers every prompt of the voice set, in groups that begin at round values with gaps between
 * them. SoundTranslator builds prompt lists from these values and maps each one through getSound,
 * which keeps only indexes from 0 up to NUM_OF_PROMPTS.
 */
namespace bambino.common.util
{
	/// <summary>
	/// The prompts of the voice set.
	/// </summary>
	public sealed class SoundIndexes
	{
		// distances
		public const int PREPARE_TO = 0;
		public const int IN_300_METERS = 1;
		public const int IN_500_METERS = 2;
		public const int IN_1_KILOMETER = 3;
		public const int IN_QUARTER_MILE = 4;
		public const int IN_HALF_MILE = 5;
		public const int IN_1_MILE = 6;
		public const int IN_400_METERS = 7;
		public const int IN_800_METERS = 8;

		// maneuvers
		public const int TURN_LEFT = 10;
		/// <summary>
		/// Each right-hand prompt must stay one above its left-hand one, because getManeuverPrompt
		/// adds 0 for left or 1 for right to TURN_LEFT, BEAR_LEFT, KEEP_LEFT and EXIT_LEFT.
		/// </summary>
		public const int TURN_RIGHT = 11;
		public const int GO_STRAIGHT = 12;
		public const int MAKE_UTURN = 13;
		public const int BEAR_LEFT = 14;
		public const int BEAR_RIGHT = 15;
		public const int KEEP_LEFT = 16;
		public const int KEEP_RIGHT = 17;
		public const int EXIT_LEFT = 18;
		public const int EXIT_RIGHT = 19;
		public const int TAKE_EXIT = 20;
		public const int AT_END_OF_ROAD = 21;
		public const int LEFT = 22;
		public const int RIGHT = 23;
		public const int ROUNDABOUT = 24;
		/// <summary>"take the first exit"; the n-th exit is EXIT_FIRST + n - 1, n up to 12</summary>
		public const int EXIT_FIRST = 25;

		// destination
		public const int DESTINATION_REACHED = 40;
		public const int DESTINATION_IS = 41;
		public const int ON_THE_LEFT = 42;
		public const int ON_THE_RIGHT = 43;
		public const int AHEAD = 44;

		// names
		public const int COMBO_INSTRUCTION = 50;
		public const int NUMBER_NAME = 51;
		public const int TO = 52;
		public const int ON = 53;
		public const int WEST = 54;
		public const int NORTH = 55;
		public const int EAST = 56;
		public const int SOUTH = 57;
		public const int ROUTING = 58;
		public const int HIGHWAY = 59;
		public const int UNSUPPORTED_UTURN = 60;

		// speed cameras
		public const int SPEED_CAMERA_AHEAD = 61;
		public const int NOW = 62;
		public const int ON_ROUTE = 63;

		// road numbers
		public const int DIGIT_0 = 70;
		public const int LETTER_A = 80;

		/// <summary>
		/// This is 106, one past LETTER_A + 25 for 'Z'. getRoadNumber adds c - 'A' to LETTER_A, and
		/// DIGIT_0 + 9 is 79, so every letter and digit it yields falls below this bound.
		/// </summary>
		public const int NUM_OF_PROMPTS = LETTER_A + 26;
	}
}
