/*
 * Runs a route file through the instruction builder from the command line. Main loads a
 * RouteRepository from the file named in the first argument, inits the builder with metric or
 * imperial English, then calls printItinerary and drive in that order on the same builder and
 * repository. drive moves a simulated position along the route links one second per loop. It
 * rebuilds the instruction whenever there is none or the builder rejects it, and prints each sound
 * action the builder allows. prompts names sound files from the SoundIndexes constants, read by
 * reflection into a static dictionary on first use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

using bambino.common.instruction;
using bambino.common.lc;
using bambino.common.repository;
using bambino.common.util;
using bambino.instruction;

using Action = bambino.common.instruction.Action;

namespace bambino.example
{
	/// <summary>
	/// Drives a route through the instruction builder as the navigation application does:
	/// prints the itinerary, then the instructions and sounds met along the route.
	/// </summary>
	public class Program
	{
		/// <summary>speeds in 0.1 m/s: 50 km/h and 5 km/h</summary>
		public const int CAR_SPEED = 139;
		public const int PEDESTRIAN_SPEED = 14;

		/// <summary>
		/// Every mask bit from 1 to 64 is set (127), so buildInstruction is asked for every kind of
		/// action.
		/// </summary>
		public const int ALL_ACTIONS = Instruction.NT_MAP | Instruction.NT_ICON | Instruction.NT_TEXT | Instruction.NT_SOUND_FIRST
			| Instruction.NT_SOUND_EXIT | Instruction.NT_TOWARDS_ROUTE | Instruction.NT_DESTINATION;

		public static int Main(string[] args)
		{
			// A first argument that starts with "--" means the route file was left out, for
			// example when only "--pedestrian" is given.
			if (args.Length < 1 || args[0].StartsWith("--"))
			{
				Console.Error.WriteLine("usage: dotnet run --project example -- ROUTE_FILE [--pedestrian] [--imperial]");
				return 2;
			}
			// The flags are looked up anywhere after the file name and in any order; other
			// arguments are ignored.
			bool pedestrian = Array.IndexOf(args, "--pedestrian") >= 0;
			bool isMetric = Array.IndexOf(args, "--imperial") < 0;
			RouteRepository repository = RouteRepository.load(args[0]);
			IInstructionBuilder builder = new InstructionBuilder();
			// Imperial output selects the "enus" language code and metric selects "en". The same
			// isMetric flag is passed again to the text formatting and to buildInstruction.
			builder.init(repository, true, isMetric ? "en" : "enus", new AppServices(), 0);

			printItinerary(builder, repository, pedestrian, isMetric, Console.Out);
			Console.Out.WriteLine();
			drive(builder, repository, pedestrian, isMetric, Console.Out);
			return 0;
		}

		/// <summary>Prints each instruction of the itinerary: icon, text action and screen text.</summary>
		public static void printItinerary(IInstructionBuilder builder, IRepository repository, bool pedestrian, bool isMetric, TextWriter output)
		{
			Instruction[] itinerary = builder.buildItinerary(pedestrian);
			output.WriteLine("Itinerary (" + itinerary.Length + " instructions):");

			Segment origin = new Segment();
			// The origin link's street name seeds currStreet, so the first instruction's screen
			// text is formatted against the street the route starts on. It stays "" when the
			// origin segment has no logical name.
			repository.fillSegmentWithNames(repository.getOriginLinkID(), origin);
			Segment.SegName originName = InstUtil.getLogicSegNameForSeg(origin);
			string currStreet = originName == null ? "" : InstUtil.addRoadPrefixIfNeeded(originName.getName(), originName.m_type);

			foreach (Instruction inst in itinerary)
			{
				// findAction returns a blank Action when the type is absent, so icon and text are
				// never null here.
				Action icon = findAction(inst, Action.ICON);
				Action text = findAction(inst, Action.TEXT);
				// The first junction's coverage start minus its own distance to the destination
				// gives the distance to the maneuver: coverage from 900 m and a junction at 400 m
				// give 500 m.
				int distToManeuver = inst.m_juncsStartCoverageDist[0] - inst.m_juncsDistToDestination[0];
				string screenText = pedestrian
					? InstUtil.formatPedestrianInstructionText(icon.m_iconCode, distToManeuver, text.m_textMsg, currStreet, icon.m_raExitNumber, isMetric ? 0 : 1)
					: InstUtil.formatIncarInstructionText(icon.m_iconCode, distToManeuver, text.m_textMsg, currStreet, icon.m_raExitNumber, isMetric ? 0 : 1);
				output.WriteLine("  at " + inst.m_juncsDistToDestination[0] + " m to destination: icon " + icon.m_iconCode
					+ ", text \"" + text.m_textMsg + "\": " + screenText);
				// After this maneuver the driver is on the street this instruction names, so it
				// becomes the current street for the next one.
				currStreet = text.m_textMsg;
			}
		}

		/// <summary>Drives the route from its origin one second a step, building an instruction whenever
		/// the current one no longer holds and saying each sound where the builder lets it play.</summary>
		public static void drive(IInstructionBuilder builder, IRepository repository, bool pedestrian, bool isMetric, TextWriter output)
		{
			// The speed is in 0.1 m/s: a car covers 13.9 m a step and a pedestrian 1.4 m.
			int setSpeed = pedestrian ? PEDESTRIAN_SPEED : CAR_SPEED;
			LCResult pos = new LCResult();
			pos.m_status = LCResult.LCSTATUS_OK;
			pos.m_linkID = repository.getOriginLinkID();
			pos.m_velocity = setSpeed;
			int speed = 0;
			int decimeters = 0; // driven in 0.1 m and not yet added to the position on the link
			Instruction inst = null;
			// prevInst starts as an empty instruction rather than null, so buildInstruction always
			// gets a previous instruction.
			Instruction prevInst = new Instruction();
			string lastDescription = null;

			while (true)
			{
				// Recomputed each step from the link's distance minus the offset on it. The run
				// ends once this reaches zero or below.
				pos.m_distanceToDestination = repository.getLinkDistToDest(pos.m_linkID) - pos.m_distanceOnLink;
				if (pos.m_distanceToDestination <= 0)
				{
					output.WriteLine("arrived at the destination");
					return;
				}
				// The speed from the last step is passed back in, and the result feeds the
				// builder's sound checks below.
				speed = InstUtil.calcSpeed(pos, speed);

				// An instruction is built only when there is none or the builder says the current
				// one no longer holds at this position.
				if (inst == null || !builder.isInstructionValid(pos, inst))
				{
					Instruction newInst = new Instruction();
					int ret = builder.buildInstruction(pos, prevInst, newInst, isMetric, !pedestrian, ALL_ACTIONS, pedestrian);
					string description = (newInst.m_isDummyInstruction ? "dummy instruction" : "new instruction") + " (" + ret + "), covering links ["
						+ string.Join(" ", new ArraySegment<int>(newInst.m_coveredLinks, 0, newInst.m_numCoveredLinks)) + "]";
					for (int i = 0; i < newInst.m_numActions; i++)
					{
						description += Environment.NewLine + "    " + describe(newInst.m_actions[i]);
					}
					// A failed build leaves inst null and is retried every step, so identical
					// descriptions are printed only once.
					if (description != lastDescription)
					{
						output.WriteLine("at " + pos.m_distanceToDestination + " m (link " + pos.m_linkID + " +" + pos.m_distanceOnLink + "): " + description);
					}
					lastDescription = description;
					// prevInst only moves on when a built instruction is being replaced, so after
					// a failed build the last good instruction stays the previous one.
					if (inst != null)
					{
						prevInst = inst;
					}
					// Only a result of 1 keeps the new instruction. Any other result, dummy or
					// failed, leaves inst null.
					inst = ret == 1 ? newInst : null;
				}

				for (int i = 0; inst != null && i < inst.m_numActions; i++)
				{
					Action action = inst.m_actions[i];
					if (action.m_actionType != Action.SOUND || !action.m_shouldPlay)
					{
						continue;
					}
					// This call can clear m_shouldPlay or set m_shouldSkip on the action, which is
					// why both are tested again right after it.
					builder.checkNextSoundActions(inst, action, pos, speed, pedestrian);
					if (!action.m_shouldPlay || action.m_shouldSkip)
					{
						output.WriteLine("at " + pos.m_distanceToDestination + " m: skip " + prompts(action) + ", a nearer sound covers it");
						// Clearing the flag keeps the skipped sound from being reported on later
						// steps.
						action.m_shouldPlay = false;
					}
					else if (builder.evaluateAction(action, pos, speed, pedestrian)[0] == 1)
					{
						output.WriteLine("at " + pos.m_distanceToDestination + " m: say " + prompts(action));
						// A sound once said is marked done, so later steps pass over it.
						action.m_shouldPlay = false;
						InstUtil.discardPrecedingActions(inst, action);
					}
				}

				// Whole meters are moved onto the link and the remainder is carried. For a car:
				// 139 dm gives +13 m with 9 left, then 148 gives +14 with 8 left. For a
				// pedestrian: 14 gives +1 with 4 left, then 18 gives +1 with 8 left.
				decimeters += setSpeed;
				pos.m_distanceOnLink += decimeters / 10;
				decimeters %= 10;
				// The overshoot carries onto the next link: 107 m on a 100 m link becomes 7 m on
				// the next. On the last link getNextLink is 0, so the offset keeps growing until
				// the destination is passed.
				while (pos.m_distanceOnLink >= repository.calcSegmentLength(pos.m_linkID) && repository.getNextLink(pos.m_linkID) != 0)
				{
					pos.m_distanceOnLink -= repository.calcSegmentLength(pos.m_linkID);
					pos.m_linkID = repository.getNextLink(pos.m_linkID);
				}
			}
		}

		private static Action findAction(Instruction inst, int actionType)
		{
			for (int i = 0; i < inst.m_numActions; i++)
			{
				if (inst.m_actions[i].m_actionType == actionType)
				{
					return inst.m_actions[i];
				}
			}
			// A fresh Action has type 0, icon 0 and a null text, which the itinerary printing
			// shows as-is.
			return new Action();
		}

		public static string describe(Action action)
		{
			// The position suffix shared by every kind of action line.
			string at = " at " + action.m_distToDest + " m (junction at " + action.m_juncDistToDest + " m)";
			switch (action.m_actionType)
			{
				case Action.MAP:
					MapActionData map = action.m_maData;
					string links = "";
					foreach (LinkToMap link in map.m_links)
					{
						// A switch position or destination position is shown only when it is 0 or
						// more; -1 means it is not set.
						links += " " + link.m_linkID + "[" + link.m_mapStart + ".." + link.m_mapEnd
							+ (link.m_firstSwitchPos >= 0 ? " arrow from " + link.m_firstSwitchPos : "")
							+ (link.m_secondSwitchPos >= 0 ? " arrow to " + link.m_secondSwitchPos + (link.m_secondSwitchType == Segment.IMAGE_DESTINATION ? " (destination)" : "") : "")
							+ (link.m_destPos >= 0 ? " dest at " + link.m_destPos : "") + "]";
					}
					return "MAP" + at + ": pivot (" + map.m_xPivot + "," + map.m_yPivot + "), angle " + map.m_mapAngle
						+ ", first route link " + map.m_firstLinkOnRoute + ", links" + links;
				case Action.ICON:
					return "ICON" + at + ": " + action.m_iconCode + (action.m_raExitNumber > 0 ? ", exit " + action.m_raExitNumber : "");
				case Action.TEXT:
					return "TEXT" + at + ": \"" + action.m_textMsg + "\"";
				case Action.SOUND:
					return "SOUND" + at + ", allowed " + action.m_startAllowedRange + ".." + action.m_endAllowedRange
						+ ", priority " + action.m_priority + ": " + prompts(action);
				case Action.ROUTE_SHIELD:
					// EID_DEFAULT marks an action with no route shield.
					return "SHIELD" + at + ": " + (action.m_shieldSegID == Segment.EID_DEFAULT ? "none"
						: "segment " + action.m_shieldSegID + ", " + InstUtil.getNameTypeStr(action.m_shieldNameType));
				case Action.DESTINATION:
					return "DESTINATION" + at;
			}
			// An unknown action type still prints with its number and position.
			return "action type " + action.m_actionType + at;
		}

		/// <summary>
		/// Maps each SoundIndexes constant value to its name. It is filled once, by the first call
		/// to prompts.
		/// </summary>
		private static Dictionary<int, string> s_promptNames;

		/// <summary>The sound files of a sound action, by the names of their prompts.</summary>
		public static string prompts(Action action)
		{
			if (s_promptNames == null)
			{
				s_promptNames = new Dictionary<int, string>();
				foreach (FieldInfo field in typeof(SoundIndexes).GetFields())
				{
					// Where two constants share a value, only one name is kept.
					s_promptNames[(int)field.GetValue(null)] = field.Name;
				}
			}
			List<string> names = new List<string>();
			for (int i = 0; i < action.m_numSoundFiles; i++)
			{
				int sound = action.m_soundFiles[i];
				string name;
				// Recorded names have bit 24 set and the segment id in the low 16 bits: (1 << 24)
				// | (1 << 16) | 42 prints NAME_OF_SEGMENT_42.
				if (sound >= AppServices.FIRST_NAME_SOUND)
				{
					names.Add("NAME_OF_SEGMENT_" + (sound & 0xffff));
				}
				else if (sound >= SoundIndexes.LETTER_A && sound < SoundIndexes.NUM_OF_PROMPTS)
				{
					// LETTER_A + 2 prints "C".
					names.Add(((char)('A' + sound - SoundIndexes.LETTER_A)).ToString());
				}
				else if (sound >= SoundIndexes.DIGIT_0 && sound < SoundIndexes.DIGIT_0 + 10)
				{
					// DIGIT_0 + 7 prints "7".
					names.Add((sound - SoundIndexes.DIGIT_0).ToString());
				}
				else if (sound > SoundIndexes.EXIT_FIRST && sound < SoundIndexes.EXIT_FIRST + 12)
				{
					names.Add("EXIT_" + (sound - SoundIndexes.EXIT_FIRST + 1));
				}
				else
				{
					// Any other value prints its constant name, or the bare number when no
					// constant has it.
					names.Add(s_promptNames.TryGetValue(sound, out name) ? name : sound.ToString());
				}
			}
			return "[" + string.Join(" ", names) + "]";
		}
	}
}
