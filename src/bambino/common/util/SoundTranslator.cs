using System.Collections.Generic;

namespace bambino.common.util
{
	/// <summary>
	/// Turns prompts, instruction keys and road numbers into the sound files of the voice set.
	/// </summary>
	public sealed class SoundTranslator
	{
		// the prompt of each distance code of an instruction key (bits 24-27), from code 1
		private static readonly int[] s_distancePrompts = {
			SoundIndexes.PREPARE_TO, SoundIndexes.IN_300_METERS, SoundIndexes.IN_1_KILOMETER, SoundIndexes.IN_1_MILE,
			SoundIndexes.IN_QUARTER_MILE, SoundIndexes.IN_HALF_MILE, SoundIndexes.IN_500_METERS };

		// the prompts of the destination sides (bits 28-31), from side 1
		private static readonly int[] s_sidePrompts = { SoundIndexes.ON_THE_LEFT, SoundIndexes.ON_THE_RIGHT, SoundIndexes.AHEAD };

		/// <returns>the sound file of a prompt, -1 where the voice set has none</returns>
		public static int getSound(int index)
		{
			// A prompt in range is its own sound file.
			return index >= 0 && index < SoundIndexes.NUM_OF_PROMPTS ? index : -1;
		}

		/// <summary>
		/// Decodes an instruction key: traveller (bit 20 car, bit 21 pedestrian), junction case (bits 0-3),
		/// road types (bits 4-7), roundabout exit (bits 8-11), direction (bits 16-19), distance code
		/// (bits 24-27) and destination side (bits 28-31).
		/// </summary>
		/// <returns>the sound files to say, null where the key says nothing</returns>
		public static int[] getInstructions(int key)
		{
			List<int> prompts = new List<int>();
			// Bit 20 is not read here; a key without bit 21 is treated as a car.
			bool isPedestrian = (key & (1 << 21)) != 0;
			int junctionCase = key & 0xf;
			int roadType = (key >> 4) & 0xf;
			int raExit = (key >> 8) & 0xf;
			int direction = (key >> 16) & 0xf;
			int distance = (key >> 24) & 0xf;
			int destSide = (key >> 28) & 0xf;

			// Codes 0 and 8..15 add no distance prompt.
			if (distance >= 1 && distance <= s_distancePrompts.Length)
			{
				prompts.Add(s_distancePrompts[distance - 1]);
			}

			if (junctionCase == 5)
			{
				if (destSide >= 1 && destSide <= 6)
				{
					// Sides 1..3 say "destination reached", 4..6 "destination is", each followed
					// by left, right or ahead: side 5 gives DESTINATION_IS, ON_THE_RIGHT.
					prompts.Add(destSide <= 3 ? SoundIndexes.DESTINATION_REACHED : SoundIndexes.DESTINATION_IS);
					prompts.Add(s_sidePrompts[(destSide - 1) % 3]);
				}
			}
			else if (junctionCase == 2 && !isPedestrian)
			{
				prompts.Add(SoundIndexes.ROUNDABOUT);
				// Exits 1..12 only; exit 0 leaves just ROUNDABOUT.
				if (raExit >= 1 && raExit <= 12)
				{
					prompts.Add(SoundIndexes.EXIT_FIRST + raExit - 1);
				}
			}
			else
			{
				// A pedestrian at a roundabout gets ROUNDABOUT followed by a plain maneuver
				// instead of an exit number.
				if (junctionCase == 2)
				{
					prompts.Add(SoundIndexes.ROUNDABOUT);
				}
				else if (junctionCase == 4)
				{
					prompts.Add(SoundIndexes.AT_END_OF_ROAD);
				}
				// Pedestrians use road type 1, so they never get exit or keep prompts.
				int maneuver = getManeuverPrompt(isPedestrian ? 1 : roadType, junctionCase, direction);
				if (maneuver >= 0)
				{
					prompts.Add(maneuver);
				}
			}

			// null rather than an empty array when there is nothing to say.
			return prompts.Count == 0 ? null : toSoundFiles(prompts);
		}

		private static int getManeuverPrompt(int roadType, int junctionCase, int direction)
		{
			switch (direction)
			{
				case 1:
					// Road type 3 makes straight on an exit.
					return roadType == 3 ? SoundIndexes.TAKE_EXIT : SoundIndexes.GO_STRAIGHT;
				case 2:
				case 3:
					// Direction 2 is left and 3 right; this relies on each RIGHT prompt being its
					// LEFT prompt + 1.
					int side = direction - 2;
					if (roadType == 3)
					{
						return SoundIndexes.EXIT_LEFT + side;
					}
					if (roadType == 4)
					{
						return SoundIndexes.KEEP_LEFT + side;
					}
					// Junction case 3 bears instead of turning.
					return (junctionCase == 3 ? SoundIndexes.BEAR_LEFT : SoundIndexes.TURN_LEFT) + side;
				case 4:
					return SoundIndexes.MAKE_UTURN;
				case 5:
					return SoundIndexes.LEFT;
				case 6:
					return SoundIndexes.RIGHT;
			}
			return -1;
		}

		/// <summary>
		/// The prompts that say a road number: up to three letters, a space or a dash, digits and
		/// a letter, as in "A9", "I-95" or "66b"; letters are spelled and digits said one by one.
		/// </summary>
		/// <returns>the sound files, null where the name is no road number</returns>
		public static int[] getRoadNumber(string name)
		{
			if (name == null)
			{
				return null;
			}
			string upper = name.Trim().ToUpperInvariant();
			int letters = 0;
			while (letters < upper.Length && isLetter(upper[letters]))
			{
				letters++;
			}
			int digitsStart = letters;
			// A separator is skipped only after letters, so "-95" has no digits and is rejected.
			if (letters > 0 && digitsStart < upper.Length && (upper[digitsStart] == ' ' || upper[digitsStart] == '-'))
			{
				digitsStart++;
			}
			int digitsEnd = digitsStart;
			while (digitsEnd < upper.Length && upper[digitsEnd] >= '0' && upper[digitsEnd] <= '9')
			{
				digitsEnd++;
			}
			// A suffix is a single letter and only at the very end.
			bool hasSuffix = digitsEnd == upper.Length - 1 && isLetter(upper[digitsEnd]);
			// "I-95" and "66b" pass; "ABCD1" (four letters) and "A9X1" (text after the suffix) do
			// not.
			if (letters > 3 || digitsEnd == digitsStart || (digitsEnd < upper.Length && !hasSuffix))
			{
				return null;
			}

			List<int> prompts = new List<int>();
			// Every letter, suffix included, is spelled and the separator is silent: "I-95" gives
			// 88, 79, 75.
			for (int i = 0; i < upper.Length; i++)
			{
				char c = upper[i];
				if (isLetter(c))
				{
					prompts.Add(SoundIndexes.LETTER_A + c - 'A');
				}
				else if (c != ' ' && c != '-')
				{
					prompts.Add(SoundIndexes.DIGIT_0 + c - '0');
				}
			}
			return toSoundFiles(prompts);
		}

		private static bool isLetter(char c)
		{
			return c >= 'A' && c <= 'Z';
		}

		private static int[] toSoundFiles(List<int> prompts)
		{
			int[] soundFiles = new int[prompts.Count];
			for (int i = 0; i < soundFiles.Length; i++)
			{
				// An index outside the voice set becomes -1.
				soundFiles[i] = getSound(prompts[i]);
			}
			return soundFiles;
		}
	}
}
