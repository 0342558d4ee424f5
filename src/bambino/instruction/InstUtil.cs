/*
 * Builds turn-by-turn guidance output for route junctions: spoken instructions held as lists of
 * sound IDs on an Action, on-screen instruction strings, and the distances at which each action
 * may start and stop playing. calcSoundFiles drives the voice side. It packs junction facts into
 * an integer key with createKey and getJunctionSoundFiles, looks that key up through
 * SoundTranslator, then appends TO/ON words, road numbers and direction words through the add*
 * helpers, which grow Action.m_soundFiles with ensureSoundFilesCapacity. fixInstructionTiming
 * fills m_soundPlayTime from sound durations, and calcStartRange, calcEndRange and
 * calcMaxActionPlayPosition read it together with speed to turn play time into meters. The two
 * format*InstructionText methods index s_instTxtKeyMap, which the static constructor fills once;
 * getLogicNameSegID reuses the static scratch link and segment on every call.
 */
using System;
using System.Text;

using bambino.common.app;
using bambino.common.instruction;
using bambino.common.lc;
using bambino.common.repository;
using bambino.common.util;

using Action = bambino.common.instruction.Action;

namespace bambino.instruction
{
	public class InstUtil
	{
	
		/// <summary>
		/// Sentinel returned by getLogicNameSegID when no named segment was reached before the data
		/// ran out. The range calculations also compare Action.m_endAllowedRange against it, so it
		/// must stay a value no real distance can take.
		/// </summary>
		public const int NOT_ENOUGH_DATA = int.MinValue;
	
		// pedestrian junction forms: left right straight 
		private const int LEFT = 0;
		/// <summary>
		/// LEFT, RIGHT and STRAIGHT index the third dimension of s_instTxtKeyMap, and DIRECTIONS is
		/// that dimension's size.
		/// </summary>
		private const int RIGHT = 1;
		private const int STRAIGHT = 2;
		private const int DIRECTIONS = 3;
		// car junction formst
		private const int CASE1 = 0;
		/// <summary>
		/// Junction-type codes that createKey ORs into the low four bits of the sound key; CASES is
		/// their count.
		/// </summary>
		private const int CASE2 = 1;
		private const int CASE3 = 2;
		private const int CASE4 = 3;
		private const int CASE5 = 4;
		private const int CASE6 = 5;
		private const int CASES = 6;
		/// <summary>
		/// CAR and PED index the first dimension of s_instTxtKeyMap, and TRANSPORTS is its size;
		/// createKey also shifts PED into the sound key.
		/// </summary>
		private const int CAR = 0;
		private const int PED = 1;
		private const int TRANSPORTS = 2;
		/// <summary>
		/// Command indexes for the second dimension of s_instTxtKeyMap, with TYPES as its size; the
		/// format methods map icon codes onto them.
		/// </summary>
		private const int TURN = 0;
		private const int CONT = 1;
		private const int BEAR = 2;
		private const int KEEP = 3;
		private const int EXIT = 4;
		private const int TTURN = 5;
		private const int RA = 6;
		private const int DEST = 7;
		private const int TYPES = 8;
	
		/// <summary>
		/// Scratch link and segment used only by getLogicNameSegID. They are overwritten on every
		/// call, so callers must not hold on to them and two calls must not overlap.
		/// </summary>
		private static Link s_workLink = new Link();
		private static Segment s_workSeg = new Segment();
		/// <summary>
		/// Four-level text lookup indexed [transport][command][direction][text type] that yields a
		/// Translator text index. It stays null until initKeyMap runs.
		/// </summary>
		private static int[][][][] s_instTxtKeyMap = null;
	
		static InstUtil()
		{
			// Fills the text key table before any format method can read it.
			initKeyMap();
		}

		/// <summary>
		/// Returns the street name, replaced by the translated road-prefix template when the name
		/// type is a route, primary or secondary name and the name is ASCII digits only. For
		/// example "66" is passed as "&lt;target&gt;" into INSTRUCTION_ROAD_PREFIX, while "A1" or
		/// an empty string comes back unchanged. A null name, or a null from the translator,
		/// becomes "".
		/// </summary>
		public static string addRoadPrefixIfNeeded(String streetName, int nameType)
		{
			String result = streetName;
			if (streetName != null && !streetName.Equals(""))
			{
				// Only numbered-road name types get the prefix; street, exit and text names keep
				// their raw form.
				if (nameType == Segment.SegName.BRANCH_ROUTE
					|| nameType == Segment.SegName.BRANCH_ROUTE_POS
					|| nameType == Segment.SegName.BRANCH_ROUTE_NEG
					|| nameType == Segment.SegName.PRIMARY
					|| nameType == Segment.SegName.SECONDARY
					|| nameType == Segment.SegName.TOWARDS_ROUTE
					|| nameType == Segment.SegName.TOWARDS_ROUTE_POS
					|| nameType == Segment.SegName.TOWARDS_ROUTE_NEG)
				{
					char[] charArray = streetName.ToCharArray();
					// Starts from true only for a non-empty array, so the loop can only clear it.
					bool isDigitsOnly = (charArray.Length > 0);
					for (int i = 0; i < charArray.Length; ++i)
					{
						if (charArray[i] < '0' || charArray[i] > '9')
						{
							isDigitsOnly = false;
							break;
						}
					}
					if (isDigitsOnly)
					{
						result = Translator.getText(TextIndexes.INSTRUCTION_ROAD_PREFIX, "<target>", streetName);
					}
				}
			}
			if (result == null)
			{
				result = "";
			}
			return result;
		}
	
		/// <summary>
		/// Chooses the display name for a segment. Highways prefer a PRIMARY name and fall back to
		/// STREET, and other roads do the reverse. The first preferred-type name wins at once.
		/// Otherwise the last fallback-type name seen is returned, or null when the segment has
		/// neither type.
		/// </summary>
		public static Segment.SegName getLogicSegNameForSeg(Segment seg)
		{
			Segment.SegName officialName = null;
			Segment.SegName local = null;
	
			int nameTypeOf;
			int alternativeName;
			if (isHighway(seg))
			{
				nameTypeOf = Segment.SegName.PRIMARY;
				alternativeName = Segment.SegName.STREET;
			}
			else
			{
				nameTypeOf = Segment.SegName.STREET;
				alternativeName = Segment.SegName.PRIMARY;
			}
			
			Segment.SegName name = null;
			// Scans only the first m_numNames entries of m_names. The break on a preferred match
			// means a fallback found later in the array is never looked at.
			for (int i = 0; i < seg.m_numNames; ++i)
			{
				name = seg.m_names[i];
				if (name.m_type == nameTypeOf)
				{
					officialName = name;
					break;
				}
				else if (name.m_type == alternativeName)
				{
					local = name;
				}
			}
	
			if (officialName != null)
			{
				return officialName;
			}
	
			return local;
		}
	
		/// <summary>
		/// Joins up to two street names and a "towards" clause into one line. For example first
		/// "Main St", second "Route 5" and towards "Springfield" give "Main St/Route 5
		/// &lt;towards&gt; Springfield", where &lt;towards&gt; is the translated word. Names whose
		/// offset is ILLEGAL_NAME_OFFSET are skipped. A second name alone still gets the leading
		/// "/".
		/// </summary>
		public static String calculateText(Segment.SegName firstSegName, Segment.SegName secSegName, String towardsNames)
		{
			StringBuilder result = new StringBuilder(); //$NON-NLS-1$
	
			if ((firstSegName != null) && (firstSegName.m_nameOffset != Segment.ILLEGAL_NAME_OFFSET))
			{
				addFullNameOfStreetToSB(firstSegName, result);
			}
	
			if ((secSegName != null) && (secSegName.m_nameOffset != Segment.ILLEGAL_NAME_OFFSET))
			{
				result.Append("/"); //$NON-NLS-1$
				addFullNameOfStreetToSB(secSegName, result);
			}
	
			if ((towardsNames != null) && (towardsNames.Length > 0))
			{
				String towardsNamesTranslation =
					Translator.getText(TextIndexes.INSTRUCTION_TOWARDS);
	
				// With nothing before it, the towards word starts the text, so its first character
				// is upper-cased. This assumes the translation is at least one character long.
				if (result.Length > 0)
				{
					result.Append(" "); //$NON-NLS-1$
					result.Append(towardsNamesTranslation);
				}
				else
				{
					//first letter is uppercase
					String firstChar = towardsNamesTranslation.Substring(0, 1);
					String restText = towardsNamesTranslation.Substring(1);
					result.Append(firstChar.ToUpper() + restText);
				}
	
				result.Append(" "); //$NON-NLS-1$
				result.Append(towardsNames);
			}
			
			return result.ToString();
		}
		
		/// <summary>
		/// Maps a SegName type to a fixed ASCII label. ILLEGAL and any type without a case return
		/// "".
		/// </summary>
		public static String getNameTypeStr(int type)
		{
			String result = ""; //$NON-NLS-1$
			
			switch (type)
			{
				case Segment.SegName.ILLEGAL:
					result = ""; //$NON-NLS-1$
					break;
				case Segment.SegName.STREET:
					result = "STREET_NAME"; //$NON-NLS-1$
					break;
				case Segment.SegName.PRIMARY:
					result = "PRIMARY_DOT_NAME"; //$NON-NLS-1$
					break;
				case Segment.SegName.SECONDARY:
					result = "SECONDARY_DOT_NAME"; //$NON-NLS-1$
					break;
				case Segment.SegName.EXIT:
					result = "EXIT_NAME"; //$NON-NLS-1$
					break;
				case Segment.SegName.BRANCH_ROUTE:
					result = "BRANCH_ROUTE"; //$NON-NLS-1$
					break;
				case Segment.SegName.BRANCH_ROUTE_POS:
					result = "BRANCH_ROUTE_POS"; //$NON-NLS-1$
					break;
				case Segment.SegName.BRANCH_ROUTE_NEG:
					result = "BRANCH_ROUTE_NEG"; //$NON-NLS-1$
					break;
				case Segment.SegName.BRANCH_TEXT:
					result = "BRANCH_TEXT"; //$NON-NLS-1$
					break;
				case Segment.SegName.BRANCH_TEXT_POS:
					result = "BRANCH_TEXT_POS"; //$NON-NLS-1$
					break;
				case Segment.SegName.BRANCH_TEXT_NEG:
					result = "BRANCH_TEXT_NEG"; //$NON-NLS-1$
					break;
				case Segment.SegName.TOWARDS_ROUTE:
					result = "TOWARDS_ROUTE"; //$NON-NLS-1$
					break;
				case Segment.SegName.TOWARDS_ROUTE_POS:
					result = "TOWARDS_ROUTE_POS"; //$NON-NLS-1$
					break;
				case Segment.SegName.TOWARDS_ROUTE_NEG:
					result = "TOWARDS_ROUTE_NEG"; //$NON-NLS-1$
					break;
				case Segment.SegName.TOWARDS_TEXT:
					result = "TOWARDS_TEXT"; //$NON-NLS-1$
					break;
				case Segment.SegName.TOWARDS_TEXT_POS:
					result = "TOWARDS_TEXT_POS"; //$NON-NLS-1$
					break;
				case Segment.SegName.TOWARDS_TEXT_NEG:
					result = "TOWARDS_TEXT_NEG"; //$NON-NLS-1$
					break;
			}
			
			return result;
		}

		/// <summary>
		/// Fills action.m_soundFiles with the spoken instruction for one junction. The order is an
		/// optional combo word, the junction phrase looked up by key, road-number sounds for
		/// highway exits, then a TO/ON word and the name sounds. A composite call appends after the
		/// sounds already in the action, and a plain call resets the count to zero first. Sounds
		/// whose index is negative (not loaded) are skipped throughout.
		/// </summary>
		internal static void calcSoundFiles(bool isPedestrian, int junctionType, int roadType, int distanceCode, bool isComposite,
				bool isCompositeConfusing, int junctionDirection, int raExitNumber, Action action, Segment.SegName firstSegName, int firstSegID, 
				Segment.SegName secSegName, Segment.SegName exitSegName, int destinationSide, bool isStayingOnSameRoadName)
		{
			int length;
			// A composite instruction follows an earlier one in the same action, so existing
			// sounds are kept and the combo word goes after them.
			if (isComposite)
			{
				// save place for "combo instruction" word
				int comboSound = SoundTranslator.getSound(SoundIndexes.COMBO_INSTRUCTION);
				// omit sound in case it has failed to be read from the processed voices file
				if (comboSound >= 0) {
					// Reserves the combo word plus headroom for five more entries, copying the
					// existing sounds into the larger array.
					ensureSoundFilesCapacity(action, action.m_numSoundFiles + 6, true);
					action.m_soundFiles[action.m_numSoundFiles] = comboSound;
					action.m_numSoundFiles++;
				}

				// The junction phrase is written starting at this index, just after the combo
				// word, or at zero for a plain instruction.
				length = action.m_numSoundFiles;
			}
			else
			{
				action.m_numSoundFiles = 0;
				length = 0;
			}
			
			if ((roadType == Junction.RT_HIGHWAY_TO_HIGHWAY || roadType == Junction.RT_HIGHWAY_TO_NORMAL)
					&& exitSegName != null 
					&& !(exitSegName.getName().Equals("")))
			{
				// On a highway exit that has a name, the phrase is keyed as straight ahead
				// whatever the geometric direction, and the exit's road number is spoken later
				// instead.
				junctionDirection = Junction.STRAIGHT;
			}
			
			// for composite with confusing command return to non composite
			if(isComposite) {
				// A confusing composite is voiced as a stand-alone prepare-distance instruction.
				// The cleared isComposite flag then also selects the non-composite key in
				// createKey.
				if(isCompositeConfusing) {
					distanceCode = Instruction.DC_PREPARE;
					isComposite = false;
				}
			}

			// road
			int[] instructionSoundFiles = 
				getJunctionSoundFiles(isPedestrian, junctionType, roadType, junctionDirection, raExitNumber, distanceCode, 
						isComposite, destinationSide);

			// A null result means no phrase exists for this key, and the action keeps only what it
			// had.
			if (instructionSoundFiles != null)
			{
				// Copies the phrase to offset length and advances the count by its length. The
				// later steps append from m_numSoundFiles.
				ensureSoundFilesCapacity(action, instructionSoundFiles.Length + 5, false);
				Array.Copy(instructionSoundFiles, 0, action.m_soundFiles, length, instructionSoundFiles.Length);
				action.m_numSoundFiles += instructionSoundFiles.Length;
			}

			// Road-number sounds for the exit name are added only on highway-to-highway and
			// highway-to-normal junctions.
			if (roadType == Junction.RT_HIGHWAY_TO_HIGHWAY || roadType == Junction.RT_HIGHWAY_TO_NORMAL)
			{
				if (exitSegName != null && exitSegName.m_nameOffset != Segment.ILLEGAL_NAME_OFFSET)
				{
					int[] roadNumberSounds = SoundTranslator.getRoadNumber(exitSegName.getName());
					if (roadNumberSounds != null)
					{
						ensureSoundFilesCapacity(action, action.m_numSoundFiles + roadNumberSounds.Length, true);
						for (int j = 0; j < roadNumberSounds.Length; j++)
						{
							action.m_soundFiles[action.m_numSoundFiles++] = roadNumberSounds[j];
						}
					}
				}
			}
	
			// Don't append names for destination junctions
			if (junctionType != Junction.JT_DESTINATION)
			{
				// add primary and secondary names, direction not supported in voice files
				if (firstSegName != null && firstSegName.m_nameOffset != Segment.ILLEGAL_NAME_OFFSET)
				{
					// Route, primary and secondary names are spelled out from their text. Other
					// name types can only use a recorded name sound, handled in the else branch.
					if (isPossibleToPronounceName(firstSegName))
					{
						// prepare SOUND INFO
						if (junctionType == Junction.JT_BIFURCATION && isStayingOnSameRoadName)
						{
							addONSound(action);
						}
						else
						{
							addTOSound(action);
						}
						
						// Adds the number-name word before a name that has no ASCII letter, such
						// as "95".
						if (!containsLetters(firstSegName.getName()))
						{
							int numberNameSound = SoundTranslator.getSound(SoundIndexes.NUMBER_NAME);
							// omit sound in case it has failed to be read from the processed voices file
							if (numberNameSound >= 0) {
								ensureSoundFilesCapacity(action, action.m_numSoundFiles + 1, true);
								action.m_soundFiles[action.m_numSoundFiles++] = numberNameSound;
							}
						}
						
						addFullNameInfoSounds(firstSegName, secSegName, action);
					}
					else if (firstSegName.isSoundAvailable())
					{
						if (junctionType == Junction.JT_BIFURCATION && isStayingOnSameRoadName)
						{
							addONSound(action);
						}
						else
						{
							addTOSound(action);
						}
						
						// Packs a reference to the recorded name rather than a sound index: bit 24
						// flags it, bits 16-23 hold the name type, and the low 16 bits hold the
						// segment ID. For example type 2 and segment 0x12345 give 0x01022345, so
						// only the low 16 bits of the ID survive.
						int soundType = 1 << 24 | firstSegName.m_type << 16 | ((firstSegID) & 0x0000ffff);
						ensureSoundFilesCapacity(action, action.m_numSoundFiles + 1, true);
						action.m_soundFiles[action.m_numSoundFiles++] = soundType;
					}
				}
			}
		}

		/// <summary>
		/// Appends the TO word when its sound index is valid and grows the array by one if needed.
		/// </summary>
		private static void addTOSound(Action action)
		{
			int toSound = SoundTranslator.getSound(SoundIndexes.TO);
			// omit sound in case it has failed to be read from the processed voices file
			if (toSound >= 0) {
				ensureSoundFilesCapacity(action, action.m_numSoundFiles + 1, true);
				action.m_soundFiles[action.m_numSoundFiles++] = toSound;
			}
		}

		/// <summary>
		/// True for the name types whose text can be turned into road-number sounds by
		/// addFullNameInfoSounds.
		/// </summary>
		private static bool isPossibleToPronounceName(Segment.SegName segName)
		{
			return (segName.m_type == Segment.SegName.BRANCH_ROUTE) 
					|| (segName.m_type == Segment.SegName.BRANCH_ROUTE_NEG) 
					|| (segName.m_type == Segment.SegName.BRANCH_ROUTE_POS)
					|| (segName.m_type == Segment.SegName.PRIMARY)
					|| (segName.m_type == Segment.SegName.SECONDARY);
		}
		
		/// <summary>
		/// Returns the distance-to-destination value at which the "now" instruction may start. The
		/// base "now" distance is picked by junction type, pedestrian mode or road level, and
		/// levels outside 1-5 count as streets. Composite instructions get 25% more. The base is
		/// added to the junction's own distance but capped at the coverage start. For example a
		/// base of 200 with composite gives 250, and with junction 1000 and coverage start 1100 the
		/// result is 1100.
		/// </summary>
		internal static int getNowDistance(Junction junction, bool isComposite, bool isPedestrian)
		{
			int nowDist = 0;
			if (junction.m_junctionType == Junction.JT_DESTINATION)
			{
				nowDist = InstConf.DESTINATION_NOW_DIST;
			}
			else if (isPedestrian)
			{
				nowDist = InstConf.PEDESTRIAN_NOW_DIST;
			}
			else
			{
				switch (junction.m_roadLevel)
				{
					case 1:
						nowDist = InstConf.MAJOR_HIGHWAY_NOW_DIST;
						break;
					case 2:
						nowDist = InstConf.HIGHWAY_NOW_DIST;
						break;
					case 3:
						nowDist = InstConf.SECONDARY_HIGHWAY_NOW_DIST;
						break;
					case 4:
						nowDist = InstConf.MAIN_ROAD_NOW_DIST;
						break;
					case 5:
						nowDist = InstConf.STREET_NOW_DIST;
						break;
					default:
						nowDist = InstConf.STREET_NOW_DIST;
						break;
				}
			}
			
			if (isComposite)
			{
				nowDist = nowDist * 5 / 4;
			}
			// The room between the junction and where coverage begins; the "now" window may not
			// reach past it.
			int distToDest = junction.m_startCoverageDistance - junction.m_junctionDistance;
			int maxDist = junction.m_junctionDistance;
			if (nowDist < distToDest)
			{
				maxDist += nowDist;
			}
			else
			{
				maxDist += distToDest;
			}
			
			return maxDist;
		}
		
		/// <summary>
		/// Same selection as getNowDistance but for time, with no composite scaling and no cap.
		/// </summary>
		internal static int getNowTime(Junction junction, bool isPedestrian)
		{
			int nowTime = 0;
			if (junction.m_junctionType == Junction.JT_DESTINATION)
			{
				nowTime = InstConf.DESTINATION_NOW_TIME;
			}
			else if (isPedestrian)
			{
				nowTime = InstConf.PEDESTRIAN_NOW_TIME;
			}
			else
			{
				switch (junction.m_roadLevel)
				{
					case 1:
						nowTime = InstConf.MAJOR_HIGHWAY_NOW_TIME;
						break;
					case 2:
						nowTime = InstConf.HIGHWAY_NOW_TIME;
						break;
					case 3:
						nowTime = InstConf.SECONDARY_HIGHWAY_NOW_TIME;
						break;
					case 4:
						nowTime = InstConf.MAIN_ROAD_NOW_TIME;
						break;
					case 5:
						nowTime = InstConf.STREET_NOW_TIME;
						break;
					default:
						nowTime = InstConf.STREET_NOW_TIME;
						break;
				}
			}
	
			return nowTime;
		}
		
		/// <summary>
		/// Estimates speed on a link from the drop in distance and time to destination between it
		/// and its next link. For example distance 500 and time 10000 give 500 * 1000 / 10000 = 50.
		/// It returns -1 when the next link cannot be loaded.
		/// </summary>
		public static int calculateRoadSpeed(Link link, Pool pool, IRepository repository)
		{
			int roadSpeed = -1;
	
			// The borrowed link is handed back to the pool on every path, success or not.
			Link workLink = pool.getLink();
			int ret = repository.fillLink(link.m_nextLink, workLink);
			if (ret == RepositoryError.SUCCESS)
			{
				int distance = link.m_distanceToDestination - workLink.m_distanceToDestination;
				int time = link.m_timeToDestination - workLink.m_timeToDestination;
				// Prevent divide by zero
				time = (time <= 0) ? 1 : time;
				// Meters per second
				roadSpeed = distance * 1000 / time;
			}
	
			pool.returnLinkToPool(workLink);

			return roadSpeed;
		}
	
		/// <summary>
		/// Lower road type values are higher road classes, so a road counts as a highway when its
		/// type is at or below the threshold.
		/// </summary>
		internal static bool isHighway(int linkID, IRepository repository, int minHighwayRoadType)
		{
			return repository.getSegmentRoadType(linkID) <= minHighwayRoadType;
		}
	
		internal static bool isHighway(int linkID, IRepository repository)
		{
			return isHighway(linkID, repository, InstConf.MIN_HIGHWAY_ROAD_TYPE);
		}
		
		public static bool isHighway(Segment seg)
		{
			return seg.m_roadType <= InstConf.MIN_HIGHWAY_ROAD_TYPE;
		}

		/// <summary>
		/// Picks the map margin distance from the road level, where levels 1-2 use the highway
		/// margin, 3-4 the main road margin, and 5 or any other level the street margin.
		/// Roundabouts take two thirds of it (300 becomes 200). A highway bifurcation with no valid
		/// following junction replaces the result, the roundabout scaling included, with
		/// BIFURCATION_EXTRA_EXIT_DIST.
		/// </summary>
		internal static int getMapMargins(Junction junction)
		{
			int nowMapDist = InstConf.STREET_MAP_MARGIN_DISTANCE;
			switch (junction.m_roadLevel)
			{
				case 1:
				case 2:
					nowMapDist = InstConf.HIGHWAY_MAP_MARGIN_DISTANCE;
					break;
				case 3:
				case 4:
					nowMapDist = InstConf.MAIN_ROAD_MAP_MARGIN_DISTANCE;
					break;
				case 5:
					nowMapDist = InstConf.STREET_MAP_MARGIN_DISTANCE;
					break;
			}
			
			if (junction.m_junctionType == Junction.JT_ROUNDABOUT)
			{
				nowMapDist = nowMapDist * 2 / 3;
			}
			
			if (isHighwayBifurcation(junction))
			{
				if (junction.m_nextJunction == null || !junction.m_nextJunction.m_isValid)
				{
					nowMapDist = InstConf.BIFURCATION_EXTRA_EXIT_DIST;
				}
			}
			
			return nowMapDist;
		}
		
		/// <summary>
		/// True only for bifurcations where at least one side of the junction is a highway.
		/// </summary>
		internal static bool isHighwayBifurcation(Junction junction)
		{
			bool isHighwayBifurcation = false;
			if (junction.m_junctionType == Junction.JT_BIFURCATION)
			{
				if (junction.m_roadTypes == Junction.RT_HIGHWAY_TO_HIGHWAY
						|| junction.m_roadTypes == Junction.RT_HIGHWAY_TO_NORMAL
						|| junction.m_roadTypes == Junction.RT_NORMAL_TO_HIGHWAY)
				{
					isHighwayBifurcation = true;
				}
			}
			return isHighwayBifurcation;
		}
	
		/// <summary>
		/// Walks forward from startLink until it finds a segment with a usable PRIMARY name or,
		/// failing that, a STREET name, and returns that segment's m_rID. It follows m_nextLink
		/// only while the current link is a full link and repository reads succeed. It returns 0
		/// when nothing was found but the walk ended on link 0 or a destination link, and
		/// NOT_ENOUGH_DATA when it ended elsewhere without a name.
		/// </summary>
		internal static int getLogicNameSegID(Link startLink, IRepository repository)
		{
			int logicSegID = 0;
			Segment.SegName officialName = null;
	
			int ret = -1;
	
			int linkID = 0;
			// Copies into the shared scratch link so the caller's link is never advanced.
			startLink.copyTo(s_workLink);
			do
			{
				linkID = s_workLink.m_linkID;
				// A failed read ends the loop with the ID still 0, and the check after the loop
				// then decides between 0 and NOT_ENOUGH_DATA.
				ret = repository.fillSegmentWithNames(linkID, s_workSeg);
				if (ret == RepositoryError.SUCCESS)
				{
					// A PRIMARY name takes precedence; the STREET name is read only when the
					// primary one is missing or has an illegal offset.
					officialName = s_workSeg.getName(Segment.SegName.PRIMARY);
					if ((officialName != null) && (officialName.m_nameOffset != Segment.ILLEGAL_NAME_OFFSET))
					{
						logicSegID = s_workSeg.m_rID;
					}
					else
					{
						//There is no "real" official name, get the street name
						officialName = s_workSeg.getName(Segment.SegName.STREET);
						if ((officialName != null) && (officialName.m_nameOffset != Segment.ILLEGAL_NAME_OFFSET))
						{
							logicSegID = s_workSeg.m_rID;
						}
					}
				
					// Advances only when neither name was usable. The loop condition then checks
					// the new link's read result and m_isFullLink before trying again.
					if ((officialName == null || (officialName.m_nameOffset == Segment.ILLEGAL_NAME_OFFSET)))
					{
						if (s_workLink.m_isFullLink)
						{
							//try to get the next link if publishable
							linkID = s_workLink.m_nextLink;
							ret = repository.fillLink(linkID, s_workLink);
						}
					}
				}
			}
			// Stops on a failed read, on a link that is not a full link, or once a usable name has
			// been found.
			while ((ret == RepositoryError.SUCCESS) && s_workLink.m_isFullLink
					&& ((officialName == null) || officialName.m_nameOffset == Segment.ILLEGAL_NAME_OFFSET));
	
			// linkID holds the last link examined, so reaching link 0 or the destination counts as
			// a route that legitimately has no name.
			if (logicSegID == 0 && linkID != 0 && !repository.isDestinationLink(linkID))
			{
				logicSegID = NOT_ENOUGH_DATA;
			}
	
			return logicSegID;
		}
	
		/// <summary>
		/// Grows m_soundFiles to exactly capacity when it is shorter, and keeps the old entries
		/// only when copyContent is true. It never shrinks the array or changes m_numSoundFiles.
		/// </summary>
		private static void ensureSoundFilesCapacity(Action action, int capacity, bool copyContent)
		{
			if (action.m_soundFiles.Length < capacity)
			{
				if (copyContent)
				{
					int[] oldSoundFiles = action.m_soundFiles;
					action.m_soundFiles = new int[capacity];
					Array.Copy(oldSoundFiles, 0, action.m_soundFiles, 0, oldSoundFiles.Length);
				}
				else
				{
					action.m_soundFiles = new int[capacity];
				}
			}
		}
	
		/// <summary>
		/// Checks only ASCII letters, so a name made of digits and punctuation, such as "I-95"
		/// without the letters, counts as letter-free.
		/// </summary>
		private static bool containsLetters(String name)
		{
			bool ret = false;
			char[] charArray = name.ToCharArray();
			for (int i = 0; i < charArray.Length; ++i)
			{
				if ((charArray[i] >= 'a' && charArray[i] <= 'z') || (charArray[i] >= 'A' && charArray[i] <= 'Z'))
				{
					ret = true;
					break;
				}
			}
			return ret;
		}
		
		/// <summary>
		/// Builds the full sound lookup key. A distance band from the low byte of distanceCode goes
		/// into bits 24-27, and a destination-side code goes into bits 28-31 for destination
		/// junctions. Both are ORed with the layout from createKey, and SoundTranslator resolves
		/// the result to a phrase or null.
		/// </summary>
		private static int[] getJunctionSoundFiles(bool isPedestrian, int junctionType, int roadType, int junctionDirection,
					int raExitNumber, int distanceCode, bool isComposite, int destinationSide)
		{
			int temporalKey = 0;
			// Only the low byte is read, as a signed value. Codes without a case, including 1,
			// leave the band bits at zero. For example code 3 sets 0x02000000.
			switch ((sbyte)(distanceCode & 0x000000ff))
			{
				//default   do nothing - non of the flags are set
				//distance over 3 km, comparison is done on signed int
				case 2: 
					temporalKey |= 0x01000000; //use dist_over_3
					break;
				//distance from 300 to 1000 meters
				case 3: 
					temporalKey |= 0x02000000; //use dist_over_300
					break;
				//distance from 1000 to 2000
				case 4: 
					temporalKey |= 0x03000000; //use dist_over_1000
					break;
				//distance from 20 to 50 meters
				case 6: 
					temporalKey |= 0x04000000; //use over_50m
					break;
				//distance from 50 to 100 meters
				case 7: 
					temporalKey |= 0x05000000; //use over_20m
					break;
				//distance from 100 to 150 meters
				case 8: 
					temporalKey |= 0x06000000; //use in_400m
					break;
				//350 < dist <= 500 swept, actual usage is in TurnDialogArrow
				case 10: 
					temporalKey |= 0x07000000; //use in_400m
					break;
				//distance less than 20 meters - do nothing
				//use "now after" specific flags only for destination junction type
				case 1:
					break;
			}
			
			int arrayCode = createKey(isPedestrian, junctionType, roadType, junctionDirection, raExitNumber, isComposite);
	
			// Destination keys use values 1-3 in the top nibble for a non-composite "now"
			// instruction and 4-6 otherwise. Unknown sides are treated like left.
			if (junctionType == Junction.JT_DESTINATION)
			{
				if (distanceCode == Instruction.DC_NOW && !isComposite)
				{
					switch (destinationSide)
					{
						case Junction.DESTINATION_IS_RIGHT:
							temporalKey |= 0x20000000;
							break;
						case Junction.DESTINATION_IS_AHEAD:
							temporalKey |= 0x30000000;
							break;
						case Junction.DESTINATION_IS_LEFT:
						default:
							temporalKey |= 0x10000000;
							break;
					}
				}
				else
				{
					switch (destinationSide)
					{
						case Junction.DESTINATION_IS_RIGHT:
							temporalKey |= 0x50000000;
							break;
						case Junction.DESTINATION_IS_AHEAD:
							temporalKey |= 0x60000000;
							break;
						case Junction.DESTINATION_IS_LEFT:
						default:
							temporalKey |= 0x40000000;
							break;
					}
				}
			}
			
			// The OR works because the distance, side and createKey fields occupy separate bits.
			return SoundTranslator.getInstructions(arrayCode|temporalKey);
		}
		
		/// <summary>
		/// Packs the junction description into bit fields. Bits 0-3 hold the junction case, bits
		/// 4-7 the road type 1-4, bits 8-11 a car roundabout's exit number, bits 16-18 the
		/// direction 1-6, and bit 20 (car) or bit 21 (pedestrian) the transport mode. For example a
		/// car at a normal junction, normal-to-normal, turning left, not composite gives 0x100000 |
		/// 0x20000 | 0x10 | 0x1 = 0x120011, and the composite left turn gives 0x150011.
		/// </summary>
		private static int createKey(bool isPedestrian, int junctionType, int roadType, int junctionDirection,
				int raExitNumber, bool isComposite)
		{
			//takes the most import part - direction - and "plugs it" into the 32 bit integer
			int key = 0;
			//add a byte which describes ped or car
			if (isPedestrian)
			{
				key |= (PED << 21);
			}
			else
			{
				key |= (1 << 20);
			}
			
			// The composite direction codes are allowed only for normal junctions and bifurcations
			// that are not highway-to-highway; every other case uses the plain left and right
			// codes.
			bool localIsComposite = isComposite;
			// An unlisted junction type adds nothing, leaving the case bits at zero.
			switch (junctionType)
			{
				case Junction.JT_NORMAL: 
					key |= CASE2;
					break;
				case Junction.JT_ROUNDABOUT: 
					localIsComposite = false; // temporarily disable composite
					key |= CASE3;
					break;
				case Junction.JT_T_JUNCTION: 
					localIsComposite = false; // temporarily disable composite
					key |= CASE5;
					break;
				case Junction.JT_BIFURCATION: 
					key |= CASE4;
					break;
				case Junction.JT_DESTINATION: 
					localIsComposite = false; // temporarily disable composite
					key |= CASE6;
					break;
			}
			
			// Unknown road types are keyed the same as normal-to-normal.
			switch (roadType)
			{
				case Junction.RT_NORMAL_TO_NORMAL:
					key |= (1 << 4);
					break;
				case Junction.RT_NORMAL_TO_HIGHWAY:
					key |= (2 << 4);
					break;
				case Junction.RT_HIGHWAY_TO_NORMAL:
					key |= (3 << 4);
					break;
				case Junction.RT_HIGHWAY_TO_HIGHWAY:
					localIsComposite = false;
					key |= (4 << 4);
					break;
				default:
					key |= (1 << 4);
					break;
			}
			
			// Car roundabouts are keyed by exit number instead of direction, keeping only its low
			// four bits, so exit 3 adds 0x300 and exit 17 wraps to 0x100.
			if (junctionType == Junction.JT_ROUNDABOUT && (!isPedestrian))
			{
				key |= ((raExitNumber & 0xf) << 8);
			}
			else
			{
				switch (junctionDirection)
				{
					case Junction.STRAIGHT: 
						key |= (1 << 16);
						break;
					case Junction.LEFT: 
						if (localIsComposite)
						{
							key |= (5 << 16);
						}
						else
						{
							key |= (2 << 16);
						}
						break;
					case Junction.RIGHT: 
						if (localIsComposite)
						{
							key |= (6 << 16);
						}
						else
						{
							key |= (3 << 16);
						}
						break;
					case Junction.U_TURN: 
						key |= (4 << 16);
						break;
				}
			}
			return key;
		}
		
		/// <summary>
		/// Appends the spoken road number for the first name, preceded by a routing or highway word
		/// when the name starts with one of those prefixes. It may then add a compass direction
		/// word. Nothing beyond the prefix word is added when SoundTranslator has no number sounds
		/// for the stripped name.
		/// </summary>
		private static void addFullNameInfoSounds(Segment.SegName firstSegName, Segment.SegName secSegName, Action action)
		{
			// Strips the prefix and may already have appended the prefix word, so this must run
			// before the number sounds are added.
			String firstSound = cutPrefixFromName(firstSegName.getName(), action);
			int[] soundFiles = SoundTranslator.getRoadNumber(firstSound);
			if (soundFiles != null)
			{
				// The extra slot is for the direction word, which is written below without its own
				// capacity check.
				ensureSoundFilesCapacity(action, action.m_numSoundFiles + soundFiles.Length + 1, true);
	
				for (int i = 0; i < soundFiles.Length; ++i)
				{
					action.m_soundFiles[action.m_numSoundFiles++] = soundFiles[i];
				}
				// add direction only for non-composite names which are the same
				if(firstSegName.m_direction != Segment.SegName.DIRECTION_UNKNOWN 
						&& secSegName != null 
						&& secSegName.m_direction != Segment.SegName.DIRECTION_UNKNOWN
						&& firstSegName.m_direction != secSegName.m_direction 
						&& firstSound.Equals(secSegName.getName()))
				{
					// When both names carry known but different directions and share the same
					// number, the direction would be misleading, so it is cleared. This changes
					// the caller's SegName object, and the cleared value persists after this call.
					firstSegName.m_direction = Segment.SegName.DIRECTION_UNKNOWN;
				}
				
				// add direction information sounds
				switch (firstSegName.m_direction)
				{
					case Segment.SegName.DIRECTION_WEST: 
						action.m_soundFiles[action.m_numSoundFiles++] = SoundTranslator.getSound(SoundIndexes.WEST);
						break;
					case Segment.SegName.DIRECTION_NORTH: 
						action.m_soundFiles[action.m_numSoundFiles++] = SoundTranslator.getSound(SoundIndexes.NORTH);
						break;
					case Segment.SegName.DIRECTION_EAST: 
						action.m_soundFiles[action.m_numSoundFiles++] = SoundTranslator.getSound(SoundIndexes.EAST);
						break;
					case Segment.SegName.DIRECTION_SOUTH: 
						action.m_soundFiles[action.m_numSoundFiles++] = SoundTranslator.getSound(SoundIndexes.SOUTH);
						break;
				}
			}
		}
		
		/// <summary>
		/// Removes a leading "RT" or "HWY" prefix, in any letter case, when the next character is
		/// not an ASCII letter, and appends the matching routing or highway sound. A digit right
		/// after the prefix is kept and any other separator is dropped. For example "RT5" gives
		/// "5", "RT-5" gives "5", "HWY 12" gives "12", and "Rte" is left alone.
		/// </summary>
		private static String cutPrefixFromName(String name, Action action)
		{
			if (name != null)
			{
				char[] charArray = name.ToCharArray();
				// The length test of more than 2 guarantees that index 2 exists before it is read.
				if (charArray.Length > 2
						&& (charArray[0] == 'R' || charArray[0] == 'r') && (charArray[1] == 'T' || charArray[1] == 't')
						&& (!((charArray[2] >= 'a' && charArray[2] <= 'z') || (charArray[2] >= 'A' && charArray[2] <= 'Z'))))
				{
					int routingSound = SoundTranslator.getSound(SoundIndexes.ROUTING);
					if (routingSound >= 0)
					{
						ensureSoundFilesCapacity(action, action.m_numSoundFiles + 1, true);
						action.m_soundFiles[action.m_numSoundFiles++] = routingSound;
					}
					if (charArray[2] >= '0' && charArray[2] <= '9')
					{
						name = new String(charArray, 2, charArray.Length - 2);
					}
					else
					{
						name = new String(charArray, 3, charArray.Length - 3);
					}
				}
				
				// Tested against the original characters; a name cannot match both prefixes
				// because their first letters differ.
				if (charArray.Length > 3
						&& (charArray[0] == 'H' || charArray[0] == 'h') && (charArray[1] == 'W' || charArray[1] == 'w')
						&& (charArray[2] == 'Y' || charArray[2] == 'y')
						&& (!((charArray[3] >= 'a' && charArray[3] <= 'z') || (charArray[3] >= 'A' 
								&& charArray[3] <= 'Z'))))
				{
					int highwaySound = SoundTranslator.getSound(SoundIndexes.HIGHWAY);
					if (highwaySound >= 0)
					{
						ensureSoundFilesCapacity(action, action.m_numSoundFiles + 1, true);
						action.m_soundFiles[action.m_numSoundFiles++] = highwaySound;
					}
					if (charArray[3] >= '0' && charArray[3] <= '9')
					{
						name = new String(charArray, 3, charArray.Length - 3);
					}
					else
					{
						name = new String(charArray, 4, charArray.Length - 4);
					}
				}
			}
			
			return name;
		}
	
		/// <summary>
		/// Appends one name as it appears on screen: the prefixed name, then "-suffix" when a
		/// suffix code is known, then a space and the translated compass direction when one exists.
		/// For example "5" with suffix 1 and direction north gives "&lt;road prefix 5&gt;-Alt
		/// &lt;north&gt;". Null names and ILLEGAL types append nothing.
		/// </summary>
		private static void addFullNameOfStreetToSB(Segment.SegName segName, StringBuilder sb)
		{
			if (segName != null && segName.m_type != Segment.SegName.ILLEGAL)
			{
				sb.Append(InstUtil.addRoadPrefixIfNeeded(segName.getName(), segName.m_type));
	
				String suffixText = getSuffixText(segName);
				if (suffixText != null)
				{
					sb.Append("-"); //$NON-NLS-1$
					sb.Append(suffixText);
				}
	
				String directionText = null;
				
				// Unknown or unset directions add nothing, and an empty translation is also
				// skipped so no trailing space appears.
				switch (segName.m_direction)
				{
					case Segment.SegName.DIRECTION_WEST: 
						directionText = Translator.getText(TextIndexes.DIRECTION_WEST);
						if ((directionText != null) && (directionText.Length > 0))
						{
							sb.Append(" "); //$NON-NLS-1$
							sb.Append(directionText);
						}
						break;
					case Segment.SegName.DIRECTION_SOUTH: 
						directionText = Translator.getText(TextIndexes.DIRECTION_SOUTH);
						if ((directionText != null) && (directionText.Length > 0))
						{
							sb.Append(" "); //$NON-NLS-1$
							sb.Append(directionText);
						}
						break;
					case Segment.SegName.DIRECTION_NORTH: 
						directionText = Translator.getText(TextIndexes.DIRECTION_NORTH);
						if ((directionText != null) && (directionText.Length > 0))
						{
							sb.Append(" "); //$NON-NLS-1$
							sb.Append(directionText);
						}
						break;
					case Segment.SegName.DIRECTION_EAST: 
						directionText = Translator.getText(TextIndexes.DIRECTION_EAST);
						if ((directionText != null) && (directionText.Length > 0))
						{
							sb.Append(" "); //$NON-NLS-1$
							sb.Append(directionText);
						}
						break;
				}
			}
		}
		
		/// <summary>
		/// Maps m_suffix to a fixed abbreviation appended after a road name. -1 and any code
		/// outside 0-53 return null, which makes the caller skip the hyphen. Codes 39 and 45 both
		/// return "VAR".
		/// </summary>
		private static String getSuffixText(Segment.SegName segName)
		{
			String suffixText = null;
			switch (segName.m_suffix)
			{
				case -1: 
					suffixText = null;
					break;
				case 0: 
					suffixText = "Toll"; //$NON-NLS-1$
					break;
				case 1: 
					suffixText = "Alt"; //$NON-NLS-1$
					break;
				case 2: 
					suffixText = "N"; //$NON-NLS-1$
					break;
				case 3: 
					suffixText = "S"; //$NON-NLS-1$
					break;
				case 4: 
					suffixText = "E"; //$NON-NLS-1$
					break;
				case 5: 
					suffixText = "W"; //$NON-NLS-1$
					break;
				case 6: 
					suffixText = "WE"; //$NON-NLS-1$
					break;
				case 7: 
					suffixText = "WS"; //$NON-NLS-1$
					break;
				case 8: 
					suffixText = "WN"; //$NON-NLS-1$
					break;
				case 9: 
					suffixText = "EW"; //$NON-NLS-1$
					break;
				case 10: 
					suffixText = "ES"; //$NON-NLS-1$
					break;
				case 11: 
					suffixText = "EN"; //$NON-NLS-1$
					break;
				case 12: 
					suffixText = "NE"; //$NON-NLS-1$
					break;
				case 13: 
					suffixText = "NW"; //$NON-NLS-1$
					break;
				case 14: 
					suffixText = "NS"; //$NON-NLS-1$
					break;
				case 15: 
					suffixText = "SE"; //$NON-NLS-1$
					break;
				case 16: 
					suffixText = "SW"; //$NON-NLS-1$
					break;
				case 17: 
					suffixText = "SN"; //$NON-NLS-1$
					break;
				case 18: 
					suffixText = "Spur"; //$NON-NLS-1$
					break;
				case 19: 
					suffixText = "BR"; //$NON-NLS-1$
					break;
				case 20: 
					suffixText = "BL"; //$NON-NLS-1$
					break;
				case 21: 
					suffixText = "Loop"; //$NON-NLS-1$
					break;
				case 22: 
					suffixText = "BYP"; //$NON-NLS-1$
					break;
				case 23: 
					suffixText = "Truck"; //$NON-NLS-1$
					break;
				case 24: 
					suffixText = "EXP"; //$NON-NLS-1$
					break;
				case 25: 
					suffixText = "CONN"; //$NON-NLS-1$
					break;
				case 26: 
					suffixText = "Local"; //$NON-NLS-1$
					break;
				case 27: 
					suffixText = "HOV"; //$NON-NLS-1$
					break;
				case 28: 
					suffixText = "Scenic"; //$NON-NLS-1$
					break;
				case 29: 
					suffixText = "Bus"; //$NON-NLS-1$
					break;
				case 30: 
					suffixText = "TPKE"; //$NON-NLS-1$
					break;
				case 31: 
					suffixText = "Link"; //$NON-NLS-1$
					break;
				case 32: 
					suffixText = "JCT"; //$NON-NLS-1$
					break;
				case 33: 
					suffixText = "EXT"; //$NON-NLS-1$
					break;
				case 34: 
					suffixText = "Cutoff"; //$NON-NLS-1$
					break;
				case 35: 
					suffixText = "Collectors"; //$NON-NLS-1$
					break;
				case 36: 
					suffixText = "Access RD"; //$NON-NLS-1$
					break;
				case 37: 
					suffixText = "Railroad"; //$NON-NLS-1$
					break;
				case 38: 
					suffixText = "DIR"; //$NON-NLS-1$
					break;
				case 39: 
					suffixText = "VAR"; //$NON-NLS-1$
					break;
				case 40: 
					suffixText = "BIS"; //$NON-NLS-1$
					break;
				case 41: 
					suffixText = "QUARTER"; //$NON-NLS-1$
					break;
				case 42: 
					suffixText = "TER"; //$NON-NLS-1$
					break;
				case 43:
					suffixText = "RAC"; //$NON-NLS-1$
					break;
				case 44:
					suffixText = "RACCORDO"; //$NON-NLS-1$
					break;
				case 45:
					suffixText = "VAR"; //$NON-NLS-1$
					break;
				case 46: 
					suffixText = "APPIA"; //$NON-NLS-1$
					break;
				case 47: 
					suffixText = "II TRONCO"; //$NON-NLS-1$
					break;
				case 48: 
					suffixText = "II TRATTO"; //$NON-NLS-1$
					break;
				case 49: 
					suffixText = "MOTORWAY"; //$NON-NLS-1$
					break;
				case 50:
					suffixText = "CIRCULAR"; //$NON-NLS-1$
					break;
				case 51:
					suffixText = "RING"; //$NON-NLS-1$
					break;
				case 52:
					suffixText = "COSTA"; //$NON-NLS-1$
					break;
				case 53: 
					suffixText = "NEU"; //$NON-NLS-1$
					break;
				default: 
					suffixText = null;
					break;
			}
			return suffixText;
		}
	
		/// <summary>
		/// Appends the unsupported U-turn sound when it was loaded.
		/// </summary>
		public static void addBorderUTurnSound(Action action)
		{
			int unsupportSound = SoundTranslator.getSound(SoundIndexes.UNSUPPORTED_UTURN);
			if (unsupportSound >= 0)
			{
				ensureSoundFilesCapacity(action, action.m_numSoundFiles + 1, true);
				action.m_soundFiles[action.m_numSoundFiles++] = unsupportSound;
			}
		}

		/// <summary>
		/// Appends the ON word, used instead of TO when a bifurcation keeps the same road name.
		/// </summary>
		private static void addONSound(Action action)
		{
			int onSound = SoundTranslator.getSound(SoundIndexes.ON);
			if (onSound >= 0)
			{
				ensureSoundFilesCapacity(action, action.m_numSoundFiles + 1, true);
				action.m_soundFiles[action.m_numSoundFiles++] = onSound;
			}
		}
		
		/// <summary>
		/// Returns the estimated milliseconds needed to play the first wordCount sounds, starting
		/// from soundTimingZeroLine. Each duration is multiplied by 10, which turns tens of
		/// milliseconds into milliseconds. For example a zero line of 200 and durations 30 and 45
		/// give 200 + 300 + 450 = 950. Actions that are not sound actions return 0.
		/// </summary>
		private static int getSoundPlayTime(Action action, int wordCount, IAppServices appServices, int soundTimingZeroLine)
		{
			if (action.m_actionType != Action.SOUND)
			{
				return 0;
			}
			int wordsTiming = soundTimingZeroLine;
			// correct word count being sent for non composite
			if(wordCount > action.m_numSoundFiles) {
				wordCount = action.m_numSoundFiles;
			}
			for (int i = 0; i < wordCount; i++)
			{
				int soundFile = action.m_soundFiles[i];
				wordsTiming += appServices.getSoundDuration(soundFile) * 10; // sound durations are in tens of milliseconds
			}
			return wordsTiming;
		}
	
		/// <summary>
		/// Computes the distance-to-destination at which the action may start playing. Pedestrians
		/// use the junction distance plus the pedestrian "now" distance. Cars default to 10 m
		/// inside the allowed start. When a confusing turn lies ahead, the start may instead be
		/// placed just past that turn, or far enough back for the words before the combo jingle to
		/// finish. The result is then pushed to at least 40 m before the junction and capped by the
		/// allowed start.
		/// </summary>
		public static int calcStartRange(Action action, int speed, IAppServices appServices, int soundTimingZeroLine, bool isPedestrian)
		{
			int startRange = action.m_startAllowedRange - 10;
			if (isPedestrian)
			{
				startRange = action.m_juncDistToDest + InstConf.PEDESTRIAN_NOW_DIST;
				// make sure we are not getting "wider" start range than the start allowed range
				if (startRange > action.m_startAllowedRange)
				{
					startRange = action.m_startAllowedRange;
				}
				return startRange;
			}
			
			// start range calculation for regular case (for cars)
			//atomic app delay is 1 sec = 10 * speed/1000 10000/1000=10
			int currentSpeedMPS = speed / 10; 
			// Speed arrives in tenths of m/s, so speed / 10 is the distance covered in the
			// one-second delay. For example 200 gives 20 m. It is floored to the assumed speed so
			// slow driving still leaves a margin.
			if (InstConf.ASSUMED_SPEED_FOR_RANGE_CALC > currentSpeedMPS)
			{
				currentSpeedMPS = InstConf.ASSUMED_SPEED_FOR_RANGE_CALC;
			}
			
			// int.MaxValue in m_confusingTurnDist means there is no confusing turn; m_refPointDist
			// of -1 means there is no reference point to measure from.
			bool extraActionExists = (action.m_confusingTurnDist < int.MaxValue);
			if (extraActionExists && action.m_actionType == Action.SOUND && action.m_refPointDist != -1)
			{
				int confusingActionDist = action.m_confusingTurnDist;
				int distFromThisAction = confusingActionDist - action.m_juncDistToDest;
				// Starts playing 5 m past the confusing turn when it is within 50 m of this
				// junction, and 10 m past it otherwise.
				if (distFromThisAction <= 50)
				{
					confusingActionDist -= 5;
				}
				else
				{
					confusingActionDist -= 10;
				}
				
				//wordsDurations holds sound timing of first action sound. to get processing delay
				//use action.m_soundPlayTime instead
				int wordsDurations = getSoundPlayTime(action, 1, appServices, soundTimingZeroLine);
				// Milliseconds times tenths of m/s divided by 10000 gives meters. For example 1500
				// ms at 200 gives 30 m.
				int wordsDistance = wordsDurations * speed / 10000;
				
				int playStartDistanceWords = action.m_refPointDist + currentSpeedMPS + wordsDistance;
				// If the first word can finish between the confusing turn and the reference point,
				// start right after the confusing turn.
				if (playStartDistanceWords <= confusingActionDist)
				{
					startRange = confusingActionDist;
				}
				else
				{
					// check if not falls in conflict with confusing turn
					// assuming it happens after the first action word
					int firstExtraActionTime = action.m_soundPlayTime;
					
					// The combo jingle marks where the second, combined instruction begins. Only
					// the sounds before it must fit, and without a jingle the whole
					// m_soundPlayTime is used.
					int firstExtraActionId = -1;
					int jingleSoundNumber = SoundTranslator.getSound(SoundIndexes.COMBO_INSTRUCTION);
					if (jingleSoundNumber >= 0)
					{
						for (int j = 0; j < action.m_numSoundFiles; j++)
						{
							if (action.m_soundFiles[j] == jingleSoundNumber)
							{
								firstExtraActionId = j;
								break;
							}
						}
					}
					if (firstExtraActionId != -1)
					{
						firstExtraActionTime = getSoundPlayTime(action, firstExtraActionId, appServices,
								soundTimingZeroLine);  
					}
					
					int firstExtraActionDuration = firstExtraActionTime * speed / 10000;
					int playStartDistanceFirstWord = action.m_refPointDist + currentSpeedMPS + firstExtraActionDuration;
					// This start is taken only if it lies inside the allowed start range;
					// otherwise the default start stays.
					if (playStartDistanceFirstWord < action.m_startAllowedRange)
					{
						startRange = playStartDistanceFirstWord;
					}
				}
			}
			
			// to make sure there are at least 40 meters from first action
			if (startRange - action.m_juncDistToDest < 40)
			{
				// Any start less than 40 m before the junction is reset to 37 m before it, the
				// same closeness calcEndRange tests for.
				startRange = action.m_juncDistToDest + 37;
			}
			
			// make sure we are not getting "wider" start range than the start allowed range
			if (startRange > action.m_startAllowedRange)
			{
				// Applied last, so the allowed start wins over the 40 m rule, leaving a 3 m
				// margin. For example an allowed start of 530 with a junction at 500 yields 527.
				startRange = action.m_startAllowedRange - 3;
			}
			
			return startRange;
		}
	
		/// <summary>
		/// Returns the farthest point at which the action may still begin. It takes the larger of
		/// the distance-based point (action distance plus the distance travelled while its sounds
		/// play) and the time-based point (time to the reference point converted to meters), adds
		/// 50 m when that is within 50 m of the junction and an end range exists, and never returns
		/// more than calcStartRange.
		/// </summary>
		public static int calcMaxActionPlayPosition(Action action, int speed, IAppServices appServices, int soundTimingZeroLine,
				bool isPedestrian)
		{
			// soundPlayDuration is zero unless it is audio action
			int soundPlayDistance = 0;
			// A play time of -1 means no timing was computed, so no play distance is added.
			if ((action.m_actionType == Action.SOUND) && (action.m_soundPlayTime != -1))
			{
				soundPlayDistance =
					speed * action.m_soundPlayTime / 10000;
			}
			
			int distplayPositionByDist = action.m_distToDest + soundPlayDistance;
			
			// Stays 0 when m_timeToPoint is -1, letting the distance-based value win the
			// comparison below.
			int distplayPositionByTime = 0;
			if (action.m_timeToPoint != -1)
			{
				distplayPositionByTime =
					action.m_timeToPoint * speed / 10000 + action.m_refPointDist;
			}
			
			int distplayPosition = distplayPositionByDist > distplayPositionByTime ? distplayPositionByDist
					: distplayPositionByTime;
			
			 //voice guidance algorithm
			int distanceFromThisAction = distplayPosition - action.m_juncDistToDest;
			// make sure that first action will not be faster than 50m
			bool extraActionExists = action.m_endAllowedRange != NOT_ENOUGH_DATA;
			// Here an end range other than NOT_ENOUGH_DATA is what counts as an extra action.
			if (extraActionExists && distanceFromThisAction <= 50)
			{
				distplayPosition = distplayPosition + 50;//50 meters extra
			}
			
			// Capped by the start range, so the action never starts earlier than calcStartRange
			// allows.
			int startRange = calcStartRange(action, speed, appServices, soundTimingZeroLine, isPedestrian);
			
			if (distplayPosition > startRange)
			{
				distplayPosition = startRange;
			}
			return distplayPosition;
		}

		/// <summary>
		/// Computes the distance-to-destination below which the action must not start. Pedestrians
		/// and non-sound actions keep the allowed end. A NOT_ENOUGH_DATA end is passed through as
		/// is. For sound actions with a start under 40 m from the junction, the end moves 3 m past
		/// the allowed end. Otherwise the end is pushed back to where the first word can finish,
		/// then limited so start and end stay 40 m apart and the end stays at or below the allowed
		/// start.
		/// </summary>
		public static int calcEndRange(Action action, int speed, int startRange, IAppServices appServices, int soundTimingZeroLine, 
				bool isPedestrian)
		{
			int endRange = action.m_endAllowedRange;
			// end range of pedestrian instructions don't need streatching
			if (isPedestrian) {
				// The pedestrian end range is not stretched.
				return endRange;
			}
			if (action.m_actionType == Action.SOUND)
			{
				// Despite its name, this flag is true when the end range is the NOT_ENOUGH_DATA
				// sentinel, and the sentinel is then returned unchanged.
				bool isExtraActionExistsForEndRange = action.m_endAllowedRange == NOT_ENOUGH_DATA;
				if (isExtraActionExistsForEndRange)
				{//exit after entry - left/right turn
					endRange = action.m_endAllowedRange;
				}
				
				//fix for turn after turn - make sure we don't need to "shrink" the arrow
				else if (startRange - action.m_juncDistToDest < 40)
				{
					// A start within 40 m of the junction (the turn-after-turn case) leaves no
					// room to widen, so the end sits 3 m past the allowed end.
					endRange = action.m_endAllowedRange + 3;
				}
				else
				{
					// get the word instruction to be fully played
					// atomic application delay is 1 sec = 10*speed/1000
					int currentSpeedMPS = speed / 10; 
					// Same one-second tolerance with a floor as in calcStartRange.
					if (InstConf.ASSUMED_SPEED_FOR_RANGE_CALC > currentSpeedMPS)
					{
						currentSpeedMPS = InstConf.ASSUMED_SPEED_FOR_RANGE_CALC;
					}
					
					// Only the first sound counts, so the end guarantees that word can be heard
					// before the reference point.
					int wordsDurations = getSoundPlayTime(action, 1, appServices, soundTimingZeroLine);
					// 10000 is the result of multiplication of atomic delay 1000 and ten centimeters per second
					// converted into meters and seconds
					int wordsDistance = wordsDurations * speed / 10000;
					// add this distance and current speed in meter unit for tolerance
					int playStartDistanceWords = action.m_refPointDist + currentSpeedMPS + wordsDistance;
	
					// The end moves outward only; an allowed end already farther out is kept.
					if ((playStartDistanceWords > endRange) || (action.m_endAllowedRange == NOT_ENOUGH_DATA))
					{
						endRange = playStartDistanceWords;
					}
					
					// recheck since it was taken from play time
					if (startRange - endRange < 40)
					{
						// If the two ranges came within 40 m of each other, the stretch is dropped
						// and the end goes back to 3 m past the allowed end.
						endRange = action.m_endAllowedRange + 3;
					}
					
					// The end may never pass the allowed start, or the range would be inverted.
					if (endRange > action.m_startAllowedRange)
					{
						endRange = action.m_startAllowedRange;
					}
				}
			}
			return endRange;
		}
		
		/// <summary>
		/// Sets each sound action's m_soundPlayTime to the zero line plus the full duration of all
		/// its sounds in milliseconds, and moves a set m_timeToPoint later by the same amount. The
		/// other range methods read these values. A second call adds the play time to m_timeToPoint
		/// again.
		/// </summary>
		public static void fixInstructionTiming(Instruction inst, IAppServices appServices, int soundTimingZeroLine)
		{
			for (int i = 0; i < inst.m_numActions; ++i)
			{
				if (inst.m_actions[i].m_actionType == Action.SOUND)
				{
					// Same sum as getSoundPlayTime over all sounds, inlined because the
					// action-type check is already done.
					int wordsTiming = soundTimingZeroLine;
					for (int j = 0; j < inst.m_actions[i].m_numSoundFiles; j++)
					{
						int soundFile = inst.m_actions[i].m_soundFiles[j];
						wordsTiming += appServices.getSoundDuration(soundFile) * 10; // sound durations are in tens of milliseconds
					}
					inst.m_actions[i].m_soundPlayTime = wordsTiming;
					//Taking advance into consideration if set.
					if (inst.m_actions[i].m_timeToPoint != -1)
					{
						// -1 marks that no time target was set, and it must stay -1.
						inst.m_actions[i].m_timeToPoint += wordsTiming;
					}
				}
			}
		}

		/// <summary>
		/// Smooths the reported speed. The GPS velocity is used only when the fix status is OK or
		/// operational-data-needed, and the previous speed is kept otherwise or when both values
		/// are 0. A change of at most 3 takes the GPS value directly. Larger changes take the
		/// rounded mean. For example GPS 100 and previous 91 give (191 * 10 + 10) / 10 / 2 = 96.
		/// </summary>
		public static int calcSpeed(LCResult pos, int currentSpeed) 
		{
			int speed = currentSpeed;
			if (pos.m_status == LCResult.LCSTATUS_OK || pos.m_status == LCResult.LCSTATUS_OPERATIONAL_DATA_NEEDED)
			{
				if (pos.m_velocity != 0 || currentSpeed != 0)
				{ // we got new information from the GPS
					if (pos.m_velocity != currentSpeed)
					{
						int speedDiff = currentSpeed - pos.m_velocity;
						// The tolerance of 3 tenths of m/s is roughly 1 kph.
						if (speedDiff >= -3 && speedDiff <= 3)
						{
							//within 1kph, we are accurate, take this speed
							speed = pos.m_velocity;
						}
						else
						{
							int weightCurrentSpeed = 1; //weight in percentage for previous speed
							int weightPos = 1; //weight in percentage for gps velocity
							// With both weights 1 this adds 10, half of the divisor scaled by ten,
							// so the mean rounds half up.
							int addForRounding = (weightPos + weightCurrentSpeed) * 5;
							
							speed = ((pos.m_velocity * weightPos + currentSpeed * weightCurrentSpeed)
									* 10 + addForRounding)
								  / 10 / (weightPos + weightCurrentSpeed);
						}
					}
				}
			}
			return speed;
		}
		
		/// <summary>
		/// Sets m_shouldPlay to false on actions that come before the given one in inst.m_actions
		/// and have the same type. For sound actions only those with the same m_soundType are
		/// affected; for other types only those farther from the destination are. If the action is
		/// not in the list, every action is compared.
		/// </summary>
		public static void discardPrecedingActions(Instruction inst, Action action)
		{
			for (int i = 0; i < inst.m_numActions; i++)
			{
				if (inst.m_actions[i] == action)
				{
					break;
				}
				if (inst.m_actions[i].m_actionType == action.m_actionType)
				{
					if (action.m_actionType == Action.SOUND)
					{
						if (action.m_soundType == inst.m_actions[i].m_soundType)
						{
							inst.m_actions[i].m_shouldPlay = false;
						}
					}
					else
					{
						if (inst.m_actions[i].m_distToDest > action.m_distToDest)
						{
							inst.m_actions[i].m_shouldPlay = false;
						}
					}
				}
			}
		}
	
		/// <summary>
		/// Builds one log line for an action's timing. Distances are shown relative to the
		/// junction, so a positive number means before it. The ranges are recomputed here with the
		/// same inputs the player uses.
		/// </summary>
		public static String getTimingDebugString(String prefix, LCResult curPos, Action action, int speed, IAppServices appServices,
				int soundTimingZeroLine, int time, int packetIndex, bool isPedestrian)
		{
			int juncDistToDest = action.m_juncDistToDest;
			int rangeStart = calcStartRange(action, speed, appServices, soundTimingZeroLine, isPedestrian) - juncDistToDest;
			// calcEndRange expects an absolute start, so the junction distance is added back
			// before the call and subtracted from its result.
			int rangeEnd = calcEndRange(action, speed, rangeStart + juncDistToDest, appServices, soundTimingZeroLine, isPedestrian) - juncDistToDest;
			String rangesDebug = ",calculated ranges:" + rangeStart + "-" 
							+ rangeEnd;
			String ret = "InstructionBuilder: " + prefix
			         + ",,action: " + action.tmToString() + ",cur pos:" 
			         + curPos.m_distanceToDestination + ",cur pos before junc:"
			         + ( curPos.m_distanceToDestination - juncDistToDest)
			         + ",shouldPlay:"+ action.m_shouldPlay
			         + ",shouldSkip:"+ action.m_shouldSkip
			         + ", start-end:" 
			         + (action.m_startAllowedRange - juncDistToDest) + "-" 
			         + (action.m_endAllowedRange - juncDistToDest)
			         + rangesDebug 
			         + ",maxActionPlayDist:"
			         + (calcMaxActionPlayPosition(action, speed, appServices, soundTimingZeroLine, isPedestrian) - juncDistToDest) 
			         + ",confusingTurnDist:" + (action.m_confusingTurnDist != int.MaxValue ?
			        		 (action.m_confusingTurnDist - juncDistToDest) + "" : "NONE")
			         + ",soundPlayTime:" + action.m_soundPlayTime
			         + ",speed:" + (int)(speed * 3.6 / 10.0) + " Kph"
			         + ",time:" + time
			         + ",soundTimingZeroLine:" + soundTimingZeroLine
			         + ",packet index:" + packetIndex
			         + ",ALWAYS_TAKE_SPEED_FROM_GPS:" + true;
			return ret;
		}
		
		/// <summary>
		/// Formats on-screen text for a pedestrian maneuver. The icon code selects a command and
		/// side, the distance and available names select a template type, and s_instTxtKeyMap
		/// supplies the Translator text whose placeholders are filled. Unknown icon codes return
		/// "". raExitNumber is not read here.
		/// </summary>
		public static String formatPedestrianInstructionText(int iconCode, int distToManeuver, String nextStreetName, 
				String currStreetName, int raExitNumber, int units)
		{
			int command = -1;
			int subcommand = -1;
			int textType = -1;
			int textKey = -1;
						
			// Icon codes with no case leave command at -1, which skips formatting below.
			switch (iconCode) {
			case 0:
				command = TURN;
				subcommand = STRAIGHT;
				break;
			case 1:
				command = TURN;
				subcommand = LEFT;
				break;
			case 2:
				command = TURN;
				subcommand = RIGHT;
				break;
			case 3:
				command = CONT;
				subcommand = LEFT;
				break;
			case 4:
				command = CONT;
				subcommand = RIGHT;
				break;
			case 13:
				command = RA;
				subcommand = RIGHT;
				break;
			case 14:
				command = RA;
				subcommand = RIGHT;
				break;
			case 15:
				command = RA;
				subcommand = RIGHT;
				break;
			case 16:
				command = RA;
				subcommand = STRAIGHT;
				break;
			case 17:
				command = RA;
				subcommand = LEFT;
				break;
			case 18:
				command = RA;
				subcommand = LEFT;
				break;
			case 19:
				command = RA;
				subcommand = LEFT;
				break;
			case 20:
				command = RA;
				subcommand = LEFT;
				break;
			case 11:
				command = RA;
				subcommand = RIGHT;
				break;
			case 10:
				command = RA;
				subcommand = RIGHT;
				break;
			case 9:
				command = RA;
				subcommand = RIGHT;
				break;
			case 8:
				command = RA;
				subcommand = STRAIGHT;
				break;
			case 7:
				command = RA;
				subcommand = LEFT;
				break;
			case 6:
				command = RA;
				subcommand = LEFT;
				break;
			case 5:
				command = RA;
				subcommand = LEFT;
				break;
			case 12:
				command = RA;
				subcommand = LEFT;
				break;
			case 21:
				command = TURN;
				subcommand = RIGHT;
				break;
			case 22:
				command = TURN;
				subcommand = LEFT;
				break;
			case 23:
				command = DEST;
				subcommand = STRAIGHT;
				break;
			case 24:
				command = CONT;
				subcommand = LEFT;
				break;
			case 25:
				command = CONT;
				subcommand = RIGHT;
				break;
			case 26:
				command = CONT;
				subcommand = LEFT;
				break;
			case 27:
				command = CONT;
				subcommand = RIGHT;
				break;
			case 28:
				command = TTURN;
				subcommand = LEFT;
				break;		
			case 29:
				command = TTURN;
				subcommand = RIGHT;
				break;		
			case 30:
				command = CONT;
				subcommand = LEFT;
				break;		
			case 31:
				command = CONT;
				subcommand = RIGHT;
				break;		
			}
			
			// A distance at or below the pedestrian "now" distance selects the immediate
			// templates, which ignore the current street.
			bool nowDistance = (distToManeuver <= InstConf.PEDESTRIAN_NOW_DIST);
			// Always false here, so pedestrian text never uses the from-name templates even when
			// currStreetName is set.
			bool currIsNamed = false;
			bool nextIsNamed = ((nextStreetName != null) && (nextStreetName.Length != 0));
					
			if (nowDistance)
			{
				if (nextIsNamed)
				{
					textType = InstConf.INST_TEXT_NOW_WITH_NAME;
				}
				else
				{
					textType = InstConf.INST_TEXT_NOW;
				}
			}
			else
			{
				if (nextIsNamed)
				{
					if (currIsNamed)
					{
						textType = InstConf.INST_TEXT_IN_DIST_FROM_TO_NAME;
					}
					else
					{
						textType = InstConf.INST_TEXT_IN_DIST_TO_NAME;
					}
				}
				else
				{
					if (currIsNamed)
					{
						textType = InstConf.INST_TEXT_IN_DIST_FROM_NAME;
					}
					else
					{
						textType = InstConf.INST_TEXT_IN_DIST;
					}
				}
			}
			
			String instText = "";
			if ((command != -1) && (subcommand != -1) && (textType != -1))
			{
				// spec requirement is 10m resolution
				int distTo10mResolution = ((distToManeuver + 5)/ 10) * 10;
				// Rounds to the nearest 10 m, half up: 123 becomes 120 and 125 becomes 130. units
				// 0 selects metric.
				bool isMetric = (units == 0);
				String distanceText = GuiUtil.convertDistance(isMetric, distTo10mResolution, (sbyte)1, '\0', false);
				// Combinations that initKeyMap never assigned keep the table's initial value.
				textKey = s_instTxtKeyMap[PED][command][subcommand][textType];
				instText = Translator.getText(textKey, "<distance>", distanceText);
				instText = Translator.replaceText(instText, "<current street>", currStreetName);
				instText = Translator.replaceText(instText, "<next street>", nextStreetName);
			}
			
			return instText;
		}
		/// <summary>
		/// Car version of the text formatter. It differs in the icon mapping (bear, keep and exit
		/// commands, with every roundabout icon as RA straight), uses the current street name when
		/// present, shows the distance unrounded, and fills "&lt;num exit&gt;" for roundabouts.
		/// </summary>
		public static String formatIncarInstructionText(int iconCode, int distToManeuver, String nextStreetName, 
				String currStreetName, int raExitNumber, int units)
		{
			int command = -1;
			int subcommand = -1;
			int textType = -1;
			int textKey = -1;
			
			// Unlisted icon codes leave command at -1, and the method then returns "".
			switch (iconCode) {
			case 0:
				command = CONT;
				subcommand = STRAIGHT;
				break;
			case 1:
				command = TURN;
				subcommand = LEFT;
				break;
			case 2:
				command = TURN;
				subcommand = RIGHT;
				break;
			case 3:
				command = BEAR;
				subcommand = LEFT;
				break;
			case 4:
				command = BEAR;
				subcommand = RIGHT;
				break;
			case 13:
			case 14:
			case 15:
			case 16:
			case 17:
			case 18:
			case 19:
			case 20:
			case 11:
			case 10:
			case 9:
			case 8:
			case 7:
			case 6:
			case 5:
			case 12:
				command = RA;
				subcommand = STRAIGHT;
				break;
			case 21:
				command = TURN;
				subcommand = RIGHT;
				break;
			case 22:
				command = TURN;
				subcommand = LEFT;
				break;
			case 23:
				command = DEST;
				subcommand = STRAIGHT;
				break;
			case 24:
				command = EXIT;
				subcommand = LEFT;
				break;
			case 25:
				command = EXIT;
				subcommand = RIGHT;
				break;
			case 26:
				command = BEAR;
				subcommand = LEFT;
				break;
			case 27:
				command = BEAR;
				subcommand = RIGHT;
				break;
			case 28:
				command = TTURN;
				subcommand = LEFT;
				break;		
			case 29:
				command = TTURN;
				subcommand = RIGHT;
				break;		
			case 30:
				command = KEEP;
				subcommand = LEFT;
				break;		
			case 31:
				command = KEEP;
				subcommand = RIGHT;
				break;		
			}

			// The "now" threshold is InstConf.PEDESTRIAN_NOW_DIST here too, so changing that value
			// also changes when car text switches to the immediate form.
			bool nowDistance = (distToManeuver <= InstConf.PEDESTRIAN_NOW_DIST);
			bool currIsNamed = ((currStreetName != null) && (currStreetName.Length != 0));
			bool nextIsNamed = ((nextStreetName != null) && (nextStreetName.Length != 0));
					
			if (nowDistance)
			{
				if (nextIsNamed)
				{
					textType = InstConf.INST_TEXT_NOW_WITH_NAME;
				}
				else
				{
					textType = InstConf.INST_TEXT_NOW;
				}
			}
			else
			{
				if (nextIsNamed)
				{
					if (currIsNamed)
					{
						textType = InstConf.INST_TEXT_IN_DIST_FROM_TO_NAME;
					}
					else
					{
						textType = InstConf.INST_TEXT_IN_DIST_TO_NAME;
					}
				}
				else
				{
					if (currIsNamed)
					{
						textType = InstConf.INST_TEXT_IN_DIST_FROM_NAME;
					}
					else
					{
						textType = InstConf.INST_TEXT_IN_DIST;
					}
				}
			}
			
			String instText = "";
			if ((command != -1) && (subcommand != -1) && (textType != -1))
			{
				bool isMetric = (units == 0);
				// Unlike the pedestrian version, the raw distance is passed to the converter
				// without 10 m rounding.
				String distanceText = GuiUtil.convertDistance(isMetric, distToManeuver, (sbyte)1, '\0', false);
				textKey = s_instTxtKeyMap[CAR][command][subcommand][textType];
				instText = Translator.getText(textKey, "<distance>", distanceText);
				instText = Translator.replaceText(instText, "<current street>", currStreetName);
				instText = Translator.replaceText(instText, "<next street>", nextStreetName);
				if (raExitNumber > 0)
				{
					// Exit texts are consecutive from EXIT_FIRST, so exit 3 uses EXIT_FIRST + 2.
					// Exit numbers of 0 or less leave the placeholder untouched.
					String raExitText = Translator.getText(TextIndexes.EXIT_FIRST + raExitNumber - 1);
					instText = Translator.replaceText(instText, "<num exit>", raExitText);
				}			
			}
	
			return instText;
		}
		
		private static void initKeyMap()
		{
			// Allocates the full 2 x 8 x 3 x INST_TEXT_NUM_OF_TYPES table, then assigns Translator
			// text indexes for each combination that has a template. Any combination not listed
			// keeps the array's initial value.
			s_instTxtKeyMap = RectangularArrays.ReturnRectangularIntArray(TRANSPORTS, TYPES, DIRECTIONS, InstConf.INST_TEXT_NUM_OF_TYPES);
	
			//PEDESTRIAN
			//TURN
			s_instTxtKeyMap[PED][TURN][LEFT][InstConf.INST_TEXT_IN_DIST_FROM_TO_NAME] = 316;
			// Pedestrian turns have only left and right entries.
			s_instTxtKeyMap[PED][TURN][RIGHT][InstConf.INST_TEXT_IN_DIST_FROM_TO_NAME] = 317;
			s_instTxtKeyMap[PED][TURN][LEFT][InstConf.INST_TEXT_IN_DIST_TO_NAME] = 318;
			s_instTxtKeyMap[PED][TURN][RIGHT][InstConf.INST_TEXT_IN_DIST_TO_NAME] = 319;
			s_instTxtKeyMap[PED][TURN][LEFT][InstConf.INST_TEXT_IN_DIST_FROM_NAME] = 320;
			s_instTxtKeyMap[PED][TURN][RIGHT][InstConf.INST_TEXT_IN_DIST_FROM_NAME] = 321;
			s_instTxtKeyMap[PED][TURN][LEFT][InstConf.INST_TEXT_IN_DIST] = 322;
			s_instTxtKeyMap[PED][TURN][RIGHT][InstConf.INST_TEXT_IN_DIST] = 323;
			s_instTxtKeyMap[PED][TURN][LEFT][InstConf.INST_TEXT_NOW_WITH_NAME] = 324;
			s_instTxtKeyMap[PED][TURN][RIGHT][InstConf.INST_TEXT_NOW_WITH_NAME] = 325;
			s_instTxtKeyMap[PED][TURN][LEFT][InstConf.INST_TEXT_NOW] = 326;
			s_instTxtKeyMap[PED][TURN][RIGHT][InstConf.INST_TEXT_NOW] = 327;
			//CONTINUE
			s_instTxtKeyMap[PED][CONT][LEFT][InstConf.INST_TEXT_IN_DIST_FROM_TO_NAME] = 328;
			s_instTxtKeyMap[PED][CONT][RIGHT][InstConf.INST_TEXT_IN_DIST_FROM_TO_NAME] = 329;
			s_instTxtKeyMap[PED][CONT][STRAIGHT][InstConf.INST_TEXT_IN_DIST_FROM_TO_NAME] = 330;
			s_instTxtKeyMap[PED][CONT][LEFT][InstConf.INST_TEXT_IN_DIST_TO_NAME] = 331;
			s_instTxtKeyMap[PED][CONT][RIGHT][InstConf.INST_TEXT_IN_DIST_TO_NAME] = 332;
			s_instTxtKeyMap[PED][CONT][STRAIGHT][InstConf.INST_TEXT_IN_DIST_TO_NAME] = 333;
			s_instTxtKeyMap[PED][CONT][LEFT][InstConf.INST_TEXT_IN_DIST_FROM_NAME] = 334;
			s_instTxtKeyMap[PED][CONT][RIGHT][InstConf.INST_TEXT_IN_DIST_FROM_NAME] = 335;
			s_instTxtKeyMap[PED][CONT][STRAIGHT][InstConf.INST_TEXT_IN_DIST_FROM_NAME] = 336;
			s_instTxtKeyMap[PED][CONT][LEFT][InstConf.INST_TEXT_IN_DIST] = 337;
			s_instTxtKeyMap[PED][CONT][RIGHT][InstConf.INST_TEXT_IN_DIST] = 338;
			s_instTxtKeyMap[PED][CONT][STRAIGHT][InstConf.INST_TEXT_IN_DIST] = 339;
			s_instTxtKeyMap[PED][CONT][LEFT][InstConf.INST_TEXT_NOW_WITH_NAME] = 340;
			s_instTxtKeyMap[PED][CONT][RIGHT][InstConf.INST_TEXT_NOW_WITH_NAME] = 341;
			s_instTxtKeyMap[PED][CONT][STRAIGHT][InstConf.INST_TEXT_NOW_WITH_NAME] = 342;
			s_instTxtKeyMap[PED][CONT][LEFT][InstConf.INST_TEXT_NOW] = 343;
			s_instTxtKeyMap[PED][CONT][RIGHT][InstConf.INST_TEXT_NOW] = 344;
			s_instTxtKeyMap[PED][CONT][STRAIGHT][InstConf.INST_TEXT_NOW] = 345;
			//TTURN
			s_instTxtKeyMap[PED][TTURN][LEFT][InstConf.INST_TEXT_IN_DIST_FROM_TO_NAME] = 346;
			s_instTxtKeyMap[PED][TTURN][RIGHT][InstConf.INST_TEXT_IN_DIST_FROM_TO_NAME] = 347;
			s_instTxtKeyMap[PED][TTURN][LEFT][InstConf.INST_TEXT_IN_DIST_TO_NAME] = 348;
			s_instTxtKeyMap[PED][TTURN][RIGHT][InstConf.INST_TEXT_IN_DIST_TO_NAME] = 349;
			s_instTxtKeyMap[PED][TTURN][LEFT][InstConf.INST_TEXT_IN_DIST_FROM_NAME] = 350;
			s_instTxtKeyMap[PED][TTURN][RIGHT][InstConf.INST_TEXT_IN_DIST_FROM_NAME] = 351;
			s_instTxtKeyMap[PED][TTURN][LEFT][InstConf.INST_TEXT_IN_DIST] = 352;
			s_instTxtKeyMap[PED][TTURN][RIGHT][InstConf.INST_TEXT_IN_DIST] = 353;
			s_instTxtKeyMap[PED][TTURN][LEFT][InstConf.INST_TEXT_NOW_WITH_NAME] = 354;
			s_instTxtKeyMap[PED][TTURN][RIGHT][InstConf.INST_TEXT_NOW_WITH_NAME] = 355;
			s_instTxtKeyMap[PED][TTURN][LEFT][InstConf.INST_TEXT_NOW] = 356;
			s_instTxtKeyMap[PED][TTURN][RIGHT][InstConf.INST_TEXT_NOW] = 357;
			//ROUNDABOUT
			s_instTxtKeyMap[PED][RA][LEFT][InstConf.INST_TEXT_IN_DIST_FROM_TO_NAME] = 358;
			s_instTxtKeyMap[PED][RA][RIGHT][InstConf.INST_TEXT_IN_DIST_FROM_TO_NAME] = 359;
			s_instTxtKeyMap[PED][RA][STRAIGHT][InstConf.INST_TEXT_IN_DIST_FROM_TO_NAME] = 360;
			s_instTxtKeyMap[PED][RA][LEFT][InstConf.INST_TEXT_IN_DIST_TO_NAME] = 361;
			s_instTxtKeyMap[PED][RA][RIGHT][InstConf.INST_TEXT_IN_DIST_TO_NAME] = 362;
			s_instTxtKeyMap[PED][RA][STRAIGHT][InstConf.INST_TEXT_IN_DIST_TO_NAME] = 363;
			s_instTxtKeyMap[PED][RA][LEFT][InstConf.INST_TEXT_IN_DIST_FROM_NAME] = 364;
			s_instTxtKeyMap[PED][RA][RIGHT][InstConf.INST_TEXT_IN_DIST_FROM_NAME] = 365;
			s_instTxtKeyMap[PED][RA][STRAIGHT][InstConf.INST_TEXT_IN_DIST_FROM_NAME] = 366;
			s_instTxtKeyMap[PED][RA][LEFT][InstConf.INST_TEXT_IN_DIST] = 367;
			s_instTxtKeyMap[PED][RA][RIGHT][InstConf.INST_TEXT_IN_DIST] = 368;
			s_instTxtKeyMap[PED][RA][STRAIGHT][InstConf.INST_TEXT_IN_DIST] = 369;
			s_instTxtKeyMap[PED][RA][LEFT][InstConf.INST_TEXT_NOW_WITH_NAME] = 370;
			s_instTxtKeyMap[PED][RA][RIGHT][InstConf.INST_TEXT_NOW_WITH_NAME] = 371;
			s_instTxtKeyMap[PED][RA][STRAIGHT][InstConf.INST_TEXT_NOW_WITH_NAME] = 372;
			s_instTxtKeyMap[PED][RA][LEFT][InstConf.INST_TEXT_NOW] = 373;
			s_instTxtKeyMap[PED][RA][RIGHT][InstConf.INST_TEXT_NOW] = 374;
			s_instTxtKeyMap[PED][RA][STRAIGHT][InstConf.INST_TEXT_NOW] = 375;
			//DESTINATION
			s_instTxtKeyMap[PED][DEST][LEFT][InstConf.INST_TEXT_IN_DIST_FROM_TO_NAME] = 376;
			s_instTxtKeyMap[PED][DEST][RIGHT][InstConf.INST_TEXT_IN_DIST_FROM_TO_NAME] = 377;
			s_instTxtKeyMap[PED][DEST][STRAIGHT][InstConf.INST_TEXT_IN_DIST_FROM_TO_NAME] = 378;
			s_instTxtKeyMap[PED][DEST][LEFT][InstConf.INST_TEXT_IN_DIST_TO_NAME] = 379;
			s_instTxtKeyMap[PED][DEST][RIGHT][InstConf.INST_TEXT_IN_DIST_TO_NAME] = 380;
			s_instTxtKeyMap[PED][DEST][STRAIGHT][InstConf.INST_TEXT_IN_DIST_TO_NAME] = 381;
			s_instTxtKeyMap[PED][DEST][LEFT][InstConf.INST_TEXT_IN_DIST_FROM_NAME] = 382;
			s_instTxtKeyMap[PED][DEST][RIGHT][InstConf.INST_TEXT_IN_DIST_FROM_NAME] = 383;
			s_instTxtKeyMap[PED][DEST][STRAIGHT][InstConf.INST_TEXT_IN_DIST_FROM_NAME] = 384;
			s_instTxtKeyMap[PED][DEST][LEFT][InstConf.INST_TEXT_NOW_WITH_NAME] = 385;
			s_instTxtKeyMap[PED][DEST][RIGHT][InstConf.INST_TEXT_NOW_WITH_NAME] = 386;
			s_instTxtKeyMap[PED][DEST][STRAIGHT][InstConf.INST_TEXT_NOW_WITH_NAME] = 387;

			//CAR
			//TURN
			s_instTxtKeyMap[CAR][TURN][LEFT][InstConf.INST_TEXT_IN_DIST_FROM_TO_NAME] = 415;
			// Car turns, like the bear, keep and T-turn groups, define only left and right.
			s_instTxtKeyMap[CAR][TURN][RIGHT][InstConf.INST_TEXT_IN_DIST_FROM_TO_NAME] = 416;
			s_instTxtKeyMap[CAR][TURN][LEFT][InstConf.INST_TEXT_IN_DIST_TO_NAME] = 417;
			s_instTxtKeyMap[CAR][TURN][RIGHT][InstConf.INST_TEXT_IN_DIST_TO_NAME] = 418;
			s_instTxtKeyMap[CAR][TURN][LEFT][InstConf.INST_TEXT_IN_DIST_FROM_NAME] = 419;
			s_instTxtKeyMap[CAR][TURN][RIGHT][InstConf.INST_TEXT_IN_DIST_FROM_NAME] = 420;
			s_instTxtKeyMap[CAR][TURN][LEFT][InstConf.INST_TEXT_IN_DIST] = 421;
			s_instTxtKeyMap[CAR][TURN][RIGHT][InstConf.INST_TEXT_IN_DIST] = 422;
			s_instTxtKeyMap[CAR][TURN][LEFT][InstConf.INST_TEXT_NOW_WITH_NAME] = 423;
			s_instTxtKeyMap[CAR][TURN][RIGHT][InstConf.INST_TEXT_NOW_WITH_NAME] = 424;
			s_instTxtKeyMap[CAR][TURN][LEFT][InstConf.INST_TEXT_NOW] = 425;
			s_instTxtKeyMap[CAR][TURN][RIGHT][InstConf.INST_TEXT_NOW] = 426;
			//BEAR
			s_instTxtKeyMap[CAR][BEAR][LEFT][InstConf.INST_TEXT_IN_DIST_FROM_TO_NAME] = 427;
			s_instTxtKeyMap[CAR][BEAR][RIGHT][InstConf.INST_TEXT_IN_DIST_FROM_TO_NAME] = 428;
			s_instTxtKeyMap[CAR][BEAR][LEFT][InstConf.INST_TEXT_IN_DIST_TO_NAME] = 429;
			s_instTxtKeyMap[CAR][BEAR][RIGHT][InstConf.INST_TEXT_IN_DIST_TO_NAME] = 430;
			s_instTxtKeyMap[CAR][BEAR][LEFT][InstConf.INST_TEXT_IN_DIST_FROM_NAME] = 431;
			s_instTxtKeyMap[CAR][BEAR][RIGHT][InstConf.INST_TEXT_IN_DIST_FROM_NAME] = 432;
			s_instTxtKeyMap[CAR][BEAR][LEFT][InstConf.INST_TEXT_IN_DIST] = 433;
			s_instTxtKeyMap[CAR][BEAR][RIGHT][InstConf.INST_TEXT_IN_DIST] = 434;
			s_instTxtKeyMap[CAR][BEAR][LEFT][InstConf.INST_TEXT_NOW_WITH_NAME] = 435;
			s_instTxtKeyMap[CAR][BEAR][RIGHT][InstConf.INST_TEXT_NOW_WITH_NAME] = 436;
			s_instTxtKeyMap[CAR][BEAR][LEFT][InstConf.INST_TEXT_NOW] = 437;
			s_instTxtKeyMap[CAR][BEAR][RIGHT][InstConf.INST_TEXT_NOW] = 438;
			//KEEP
			s_instTxtKeyMap[CAR][KEEP][LEFT][InstConf.INST_TEXT_IN_DIST_FROM_TO_NAME] = 439;
			s_instTxtKeyMap[CAR][KEEP][RIGHT][InstConf.INST_TEXT_IN_DIST_FROM_TO_NAME] = 440;
			s_instTxtKeyMap[CAR][KEEP][LEFT][InstConf.INST_TEXT_IN_DIST_TO_NAME] = 441;
			s_instTxtKeyMap[CAR][KEEP][RIGHT][InstConf.INST_TEXT_IN_DIST_TO_NAME] = 442;
			s_instTxtKeyMap[CAR][KEEP][LEFT][InstConf.INST_TEXT_IN_DIST_FROM_NAME] = 443;
			s_instTxtKeyMap[CAR][KEEP][RIGHT][InstConf.INST_TEXT_IN_DIST_FROM_NAME] = 444;
			s_instTxtKeyMap[CAR][KEEP][LEFT][InstConf.INST_TEXT_IN_DIST] = 445;
			s_instTxtKeyMap[CAR][KEEP][RIGHT][InstConf.INST_TEXT_IN_DIST] = 446;
			s_instTxtKeyMap[CAR][KEEP][LEFT][InstConf.INST_TEXT_NOW_WITH_NAME] = 447;
			s_instTxtKeyMap[CAR][KEEP][RIGHT][InstConf.INST_TEXT_NOW_WITH_NAME] = 448;
			s_instTxtKeyMap[CAR][KEEP][LEFT][InstConf.INST_TEXT_NOW] = 449;
			s_instTxtKeyMap[CAR][KEEP][RIGHT][InstConf.INST_TEXT_NOW] = 450;
			//EXIT
			s_instTxtKeyMap[CAR][EXIT][LEFT][InstConf.INST_TEXT_IN_DIST_FROM_TO_NAME] = 451;
			// Car exits also have a straight entry for every template type; those are listed after
			// the left and right pairs.
			s_instTxtKeyMap[CAR][EXIT][RIGHT][InstConf.INST_TEXT_IN_DIST_FROM_TO_NAME] = 452;
			s_instTxtKeyMap[CAR][EXIT][LEFT][InstConf.INST_TEXT_IN_DIST_TO_NAME] = 454;
			s_instTxtKeyMap[CAR][EXIT][RIGHT][InstConf.INST_TEXT_IN_DIST_TO_NAME] = 455;
			s_instTxtKeyMap[CAR][EXIT][LEFT][InstConf.INST_TEXT_IN_DIST_FROM_NAME] = 457;
			s_instTxtKeyMap[CAR][EXIT][RIGHT][InstConf.INST_TEXT_IN_DIST_FROM_NAME] = 458;
			s_instTxtKeyMap[CAR][EXIT][LEFT][InstConf.INST_TEXT_IN_DIST] = 460;
			s_instTxtKeyMap[CAR][EXIT][RIGHT][InstConf.INST_TEXT_IN_DIST] = 461;
			s_instTxtKeyMap[CAR][EXIT][LEFT][InstConf.INST_TEXT_NOW_WITH_NAME] = 463;
			s_instTxtKeyMap[CAR][EXIT][RIGHT][InstConf.INST_TEXT_NOW_WITH_NAME] = 464;
			s_instTxtKeyMap[CAR][EXIT][LEFT][InstConf.INST_TEXT_NOW] = 466;
			s_instTxtKeyMap[CAR][EXIT][RIGHT][InstConf.INST_TEXT_NOW] = 467;
			s_instTxtKeyMap[CAR][EXIT][STRAIGHT][InstConf.INST_TEXT_IN_DIST_FROM_TO_NAME] = 453;
			s_instTxtKeyMap[CAR][EXIT][STRAIGHT][InstConf.INST_TEXT_IN_DIST_TO_NAME] = 456;
			s_instTxtKeyMap[CAR][EXIT][STRAIGHT][InstConf.INST_TEXT_IN_DIST_FROM_NAME] = 459;
			s_instTxtKeyMap[CAR][EXIT][STRAIGHT][InstConf.INST_TEXT_IN_DIST] = 462;
			s_instTxtKeyMap[CAR][EXIT][STRAIGHT][InstConf.INST_TEXT_NOW_WITH_NAME] = 465;
			s_instTxtKeyMap[CAR][EXIT][STRAIGHT][InstConf.INST_TEXT_NOW] = 468;
			//TTURN
			s_instTxtKeyMap[CAR][TTURN][LEFT][InstConf.INST_TEXT_IN_DIST_FROM_TO_NAME] = 469;
			s_instTxtKeyMap[CAR][TTURN][RIGHT][InstConf.INST_TEXT_IN_DIST_FROM_TO_NAME] = 470;
			s_instTxtKeyMap[CAR][TTURN][LEFT][InstConf.INST_TEXT_IN_DIST_TO_NAME] = 471;
			s_instTxtKeyMap[CAR][TTURN][RIGHT][InstConf.INST_TEXT_IN_DIST_TO_NAME] = 472;
			s_instTxtKeyMap[CAR][TTURN][LEFT][InstConf.INST_TEXT_IN_DIST_FROM_NAME] = 473;
			s_instTxtKeyMap[CAR][TTURN][RIGHT][InstConf.INST_TEXT_IN_DIST_FROM_NAME] = 474;
			s_instTxtKeyMap[CAR][TTURN][LEFT][InstConf.INST_TEXT_IN_DIST] = 475;
			s_instTxtKeyMap[CAR][TTURN][RIGHT][InstConf.INST_TEXT_IN_DIST] = 476;
			s_instTxtKeyMap[CAR][TTURN][LEFT][InstConf.INST_TEXT_NOW_WITH_NAME] = 477;
			s_instTxtKeyMap[CAR][TTURN][RIGHT][InstConf.INST_TEXT_NOW_WITH_NAME] = 478;
			s_instTxtKeyMap[CAR][TTURN][LEFT][InstConf.INST_TEXT_NOW] = 479;
			s_instTxtKeyMap[CAR][TTURN][RIGHT][InstConf.INST_TEXT_NOW] = 480;
			//ROUNDABOUT
			s_instTxtKeyMap[CAR][RA][STRAIGHT][InstConf.INST_TEXT_IN_DIST_FROM_TO_NAME] = 481;
			// Car roundabouts use only the straight column, matching the formatter's mapping of
			// every roundabout icon to RA straight.
			s_instTxtKeyMap[CAR][RA][STRAIGHT][InstConf.INST_TEXT_IN_DIST_TO_NAME] = 482;
			s_instTxtKeyMap[CAR][RA][STRAIGHT][InstConf.INST_TEXT_IN_DIST_FROM_NAME] = 483;
			s_instTxtKeyMap[CAR][RA][STRAIGHT][InstConf.INST_TEXT_IN_DIST] = 484;
			s_instTxtKeyMap[CAR][RA][STRAIGHT][InstConf.INST_TEXT_NOW_WITH_NAME] = 485;
			s_instTxtKeyMap[CAR][RA][STRAIGHT][InstConf.INST_TEXT_NOW] = 486;
			//DESTINATION
			s_instTxtKeyMap[CAR][DEST][LEFT][InstConf.INST_TEXT_IN_DIST_FROM_TO_NAME] = 487;
			s_instTxtKeyMap[CAR][DEST][RIGHT][InstConf.INST_TEXT_IN_DIST_FROM_TO_NAME] = 488;
			s_instTxtKeyMap[CAR][DEST][LEFT][InstConf.INST_TEXT_IN_DIST_TO_NAME] = 490;
			s_instTxtKeyMap[CAR][DEST][RIGHT][InstConf.INST_TEXT_IN_DIST_TO_NAME] = 491;
			s_instTxtKeyMap[CAR][DEST][LEFT][InstConf.INST_TEXT_IN_DIST_FROM_NAME] = 493;
			s_instTxtKeyMap[CAR][DEST][RIGHT][InstConf.INST_TEXT_IN_DIST_FROM_NAME] = 494;
			s_instTxtKeyMap[CAR][DEST][LEFT][InstConf.INST_TEXT_NOW_WITH_NAME] = 496;
			s_instTxtKeyMap[CAR][DEST][RIGHT][InstConf.INST_TEXT_NOW_WITH_NAME] = 497;
			// Car destinations have no plain-distance or plain-now entries; only the named
			// templates are assigned.
			s_instTxtKeyMap[CAR][DEST][STRAIGHT][InstConf.INST_TEXT_IN_DIST_FROM_TO_NAME] = 489;
			s_instTxtKeyMap[CAR][DEST][STRAIGHT][InstConf.INST_TEXT_IN_DIST_TO_NAME] = 492;
			s_instTxtKeyMap[CAR][DEST][STRAIGHT][InstConf.INST_TEXT_IN_DIST_FROM_NAME] = 495;
			s_instTxtKeyMap[CAR][DEST][STRAIGHT][InstConf.INST_TEXT_NOW_WITH_NAME] = 498;
		}
	}
}
