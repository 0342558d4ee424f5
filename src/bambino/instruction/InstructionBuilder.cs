/*
 * Turns a position on a routed road network into navigation instructions. The repository is
 * scanned ahead of the current link into a chain of Junction objects, and close follow-on
 * junctions can be folded into one composite instruction. The chain then becomes a list of covered
 * links plus ordered map, icon, text, sound, route-shield, speed-camera and destination actions.
 * buildInstruction is the per-position entry point, buildItinerary repeats the build from a start
 * point to list the whole route, and evaluateAction and checkNextSoundActions decide during the
 * drive whether a built action should fire. init must run before any build, because it supplies
 * the repository and creates the working pool, the reusable action-info object and the map-link
 * buffer; these, with the destination side and the sound-merge flag, are overwritten by every
 * build.
 */
namespace bambino.instruction
{
	using System;
	using System.Collections;
	using StringBuilder = System.Text.StringBuilder;
	using Action = bambino.common.instruction.Action;
	using Instruction = bambino.common.instruction.Instruction;
	using IInstructionBuilder = bambino.common.instruction.IInstructionBuilder;
	using InstructionLinkIDsArr = bambino.common.instruction.InstructionLinkIDsArr;
	using LinkToMap = bambino.common.instruction.LinkToMap;
	using MapActionData = bambino.common.instruction.MapActionData;
	using GeomUtils = bambino.common.util.GeomUtils;
	using Params = bambino.common.util.Params;
	using SoundIndexes = bambino.common.util.SoundIndexes;
	using SoundTranslator = bambino.common.util.SoundTranslator;
	using TopologyUtil = bambino.common.util.TopologyUtil;
	using Translator = bambino.common.util.Translator;
	using IAppServices = bambino.common.app.IAppServices;
	using LCResult = bambino.common.lc.LCResult;
	using IRepository = bambino.common.repository.IRepository;
	using Link = bambino.common.repository.Link;
	using RepositoryError = bambino.common.repository.RepositoryError;
	using Segment = bambino.common.repository.Segment;
	using SpeedCamEvent = bambino.common.repository.SpeedCamEvent;

	/// <summary>
	/// Working state is kept in instance fields and rewritten on every build, so calls on one
	/// instance must not overlap; the pool in particular is emptied at the end of each
	/// buildNewInstruction.
	/// </summary>
	public class InstructionBuilder : IInstructionBuilder
	{
		private const bool m_openDebugPrints = false;

		/// <summary>
		/// Speed camera alert steps, compared against the stretch of route before each camera in
		/// addSpeedCameraActionsInRange: a camera with at least 800 of route before it gets an 800
		/// alert and a 100 alert, one with 400 to 799 gets a 400 alert and a 100 alert.
		/// </summary>
		private const int SC_FIRST_ALERT_DISTANCE = 800;
		private const int SC_SECOND_ALERT_DISTANCE = 400;
		private const int SC_THIRD_ALERT_DISTANCE = 100;

		/// <summary>
		/// Subtracted from a speed camera alert's trigger distance to close its allowed play
		/// window; addSpeedCameraAction never lets the window end before the camera itself.
		/// </summary>
		private const int SC_RANGE_EXTRA_DISTANCE = 200;

		// name types
		public const int NT_NONE = 0;
		/// <summary>
		/// Each name-type flag is its own power of two, so getSegmentSignNamesMask can OR every
		/// type found on a segment into one int and the choose* methods can test single bits; for
		/// example a segment with BRANCH_ROUTE_POS and TOWARDS_TEXT names gives 2 | 512 = 514.
		/// </summary>
		public const int NT_BRANCH_ROUTE = 1;

		public const int NT_BRANCH_ROUTE_POS = 2;

		public const int NT_BRANCH_ROUTE_NEG = 4;

		public const int NT_BRANCH_TEXT = 8;
		public const int NT_BRANCH_TEXT_POS = 16;
		public const int NT_BRANCH_TEXT_NEG = 32;
		public const int NT_TOWARDS_ROUTE = 64;
		public const int NT_TOWARDS_ROUTE_POS = 128;
		public const int NT_TOWARDS_ROUTE_NEG = 256;
		public const int NT_TOWARDS_TEXT = 512;
		public const int NT_TOWARDS_TEXT_POS = 1024;
		public const int NT_TOWARDS_TEXT_NEG = 2048;

		/// <summary>
		/// Sound timing in evaluateAction and checkNextSoundActions raises any slower speed to this
		/// value, so at low speed a sound is timed as if the vehicle were moving at least this
		/// fast.
		/// </summary>
		private const int MIN_SPEED_FOR_SOUND_TIMING = 111; // 40km/h. in 0.1m/s.

		/// <summary>
		/// Buffer of link IDs for the map picture of one junction; calculateMapAction resets it
		/// before calcRouteLinksToMap fills it, so it only ever holds the links of the junction
		/// being drawn.
		/// </summary>
		private InstructionLinkIDsArr m_linksToMap;

		/// <summary>
		/// Source of Link and Segment working objects for all helpers; cleanWorkingObjects hands
		/// every link and segment back after each build, so objects taken from it must not be kept
		/// past one build.
		/// </summary>
		public Pool m_linkPool;
		/// <summary>
		/// Scratch holder for the names and shield data of one junction; addNamesBasedActions
		/// resets it before each junction and createDummyInst resets it before using it.
		/// </summary>
		public InstActionsInfo m_instructionActionsInfo;

		public IRepository m_repository;
		public IAppServices m_appServices;
		/// <summary>
		/// Passed unchanged to every InstUtil timing calculation (instruction timing, start range,
		/// end range and maximum play position).
		/// </summary>
		public int m_soundTimingZeroLine;

		/// <summary>
		/// Cleared at the start of addNamesBasedActions and set after each junction's "now" sound,
		/// so from the second junction of a composite on, handleSoundsAction rewrites the last
		/// sound action as a combined one.
		/// </summary>
		private bool m_shouldMergeSound;
		/// <summary>
		/// Handed to every Junction.scanAndCreate call, in both the first scan and the composite
		/// scans.
		/// </summary>
		private bool m_useRollingRoute;

		private string m_langCode;

		// Setting the next passed junction destination side
		// 1 - side wasn't calculated yet, but will be assigned with Destination.getDestinationSide() inside fillNextJunctionDetailsForNextRange() method.
		// 2 - If the 1st junction is a U-turn and not on the origination segment. The junction will only have one exit and the destination will be on a segment which has a junction with a U-turn to it.
		// 3 - Right
		// 4 - Left
		private int m_nDestinationSide;

		/// <summary>
		/// Must be called before any other member: it sets the repository used by all builders and
		/// creates a fresh pool, action-info object and map-link buffer; the destination side
		/// starts as not calculated, and m_shouldMergeSound is left untouched.
		/// </summary>
		public virtual void init(IRepository repository, bool useRollingRoute, string langCode, IAppServices appServices, int soundTimingZeroLine)
		{
			m_repository = repository;
			m_linksToMap = new InstructionLinkIDsArr();
			m_useRollingRoute = useRollingRoute;

			m_nDestinationSide = Junction.DSID_NOT_CALCULATED_YET;

			m_langCode = langCode;
			m_appServices = appServices;
			m_soundTimingZeroLine = soundTimingZeroLine;
			m_linkPool = new Pool();
			m_instructionActionsInfo = new InstActionsInfo();
		}

		/// <summary>
		/// Divides the shared InstConf map margins and the bifurcation extra exit distance by
		/// zoomLevel with integer division; every call divides the current values again, so two
		/// calls with 2 turn a margin of 400 into 100, and a zoomLevel of 0 throws
		/// DivideByZeroException.
		/// </summary>
		public virtual void setManeuverZoomIn(int zoomLevel)
		{
			InstConf.STREET_MAP_MARGIN_DISTANCE /= zoomLevel;
			InstConf.HIGHWAY_MAP_MARGIN_DISTANCE /= zoomLevel;
			InstConf.MAIN_ROAD_MAP_MARGIN_DISTANCE /= zoomLevel;
			InstConf.BIFURCATION_EXTRA_EXIT_DIST /= zoomLevel;
		}

		/// <summary> Check if an instruction is still valid: 
		/// if it covers the current link and the current distance is less than the distance on last covered link.
		/// 
		/// </summary>
		/// <param name="curPos"> the current logic position
		/// </param>
		/// <param name="inst"> the instruction to check
		/// </param>
		/// <returns> true iff the instruction is valid
		/// </returns>
		public virtual bool isInstructionValid(LCResult curPos, Instruction inst)
		{
			// Scans the covered links in order and accepts the first one equal to the current
			// link; a match on any link but the last is enough.
			bool isValid = false;

			if (isLocationValid(curPos))
			{
				for (int i = 0; i < inst.m_numCoveredLinks; i++)
				{
					if (curPos.m_linkID == inst.m_coveredLinks[i])
					{
						// On the last covered link, a cut distance other than -1 limits the
						// instruction to the part of the link before that distance: with a cut at
						// 50, a position at 40 is valid and a position at 60 is not.
						if (i == inst.m_numCoveredLinks - 1 && inst.m_distOnLastCoveredLink != -1)
						{
							if (curPos.m_distanceOnLink >= inst.m_distOnLastCoveredLink)
							{
								// The last index is the final loop pass, so continuing here ends
								// the loop with isValid still false.
								continue;
							}

							isValid = true;
							break;
						}

						isValid = true;
						break;
					}
				}
			}

			return isValid;
		}

		/// <summary> Build a new instruction or check if the previous instruction is still valid.
		/// - If the previous instruction is valid, check if some actions should be played, and play them.
		/// - Else (not valid), build a new instruction. If a new instruction is created, play its first actions.
		/// 
		/// </summary>
		/// <param name="curPos"> The current position on map.
		/// </param>
		/// <param name="prevInst"> The previous instruction given.
		/// </param>
		/// <param name="inst"> If the instruction was invalid, - new instruction will be built into this object.
		/// </param>
		/// <returns> 1: If the returned instruction is a new one.
		/// 0: If there is no change in the instruction.
		/// -1: Error building the instruction.
		/// -2: Position is invalid
		/// -3: Vehicle arrived to destination.
		/// -4: Destination inside instruction's radios. Instructing to go to destination.
		/// </returns>
		public virtual int buildInstruction(LCResult curPos, Instruction prevInst, Instruction inst, bool isMetric, bool allowComposite, int actionMask, bool pedestrian)
		{
			// Starts as -1 so that any exception thrown while building, caught below, leaves the
			// error code.
			int retVal = -1;
			try
			{
				// the current position must be valid 
				if (isLocationValid(curPos))
				{
					// The driving side comes from the repository on every call, so left-hand and
					// right-hand maps both get the right U-turn merging and icons.
					retVal = buildNewInstruction(curPos, actionMask, inst, prevInst, isMetric, allowComposite, m_repository.isRightDrivingSide(), pedestrian);

				}
				else
				{
					// An invalid logic position skips building entirely and the target instruction
					// is left untouched.
					retVal = -2;
				}
			}
			catch (System.Exception)
			{
				retVal = -1;
			}

			return retVal;
		}

		/// <summary> Builds a new instruction.
		/// </summary>
		/// <param name="curPos"> - The current position on the map.
		/// </param>
		/// <param name="actionMask"> - An indication of which actions are to be created.
		/// </param>
		/// <param name="emptyInst"> - An empty instruction object to be built.
		/// </param>
		/// <param name="prevInst"> - The previous instruction.
		/// </param>
		/// <param name="isMetric"> - True iff the instruction should be built with meters.
		/// </param>
		/// <param name="allowComposite"> - True iff composite junctions are allowed.
		/// </param>
		/// <param name="isRightDriveSide"> - True iff driving in the right side.
		/// </param>
		/// <param name="pedestrian">
		/// </param>
		/// <returns> 1: If the instruction is valid, a new one was created in emptyInst.
		/// 0: If the instruction is invalid prevInst is not empty, and its destination was acquired. 
		/// -1: Error.
		/// -2: Invalid logic position.
		/// -3: Vehicle arrived to destination.
		/// Vehicle is and copletely covered the last instruction.
		/// (If there is a turn, break between instruction has to be done)
		/// -4: Instruction is dummy. no display was created.
		/// Vehicle is in instruction's radios. Instructing to go along.
		/// </returns>
		public virtual int buildNewInstruction(LCResult curPos, int actionMask, Instruction emptyInst, Instruction prevInst, bool isMetric, bool allowComposite, bool isRightDriveSide, bool pedestrian)
		{
			// The junction chain is built on m_linkPool, its status is mapped to the public return
			// codes, and only then are the working objects released, because createJunctions reads
			// the pooled links and segments while it runs.
			int ret;
			Junction junctionStepIn = new Junction(m_linkPool, m_repository);
			ret = createJunctions(junctionStepIn, curPos, actionMask, emptyInst, prevInst, m_linkPool, m_instructionActionsInfo, isMetric, allowComposite, isRightDriveSide, pedestrian);
			ret = getInstructionState(ret);
			cleanWorkingObjects(junctionStepIn, m_linkPool);
			return ret;
		}

		/// <summary>
		/// Destroys the junction chain and returns every pooled link and segment in one go, which
		/// is why no builder may keep a pooled object past one build.
		/// </summary>
		public virtual void cleanWorkingObjects(Junction junction, Pool pool)
		{
			junction.destroy();
			pool.returnAllLinksToPool();
			pool.returnAllSegmentsToPool();
		}

		/// <summary>
		/// ST_CREATED and ST_NO_DATA_ROLLING both become ST_CREATED, so a dummy instruction built
		/// over missing data is reported as a new instruction; ST_BORDER becomes -4, and any other
		/// status becomes -3.
		/// </summary>
		public virtual int getInstructionState(int retVal)
		{
			int ret = -1;
			if (retVal == Junction.ST_CREATED || retVal == Junction.ST_NO_DATA_ROLLING)
			{
				ret = Junction.ST_CREATED;
			}
			else
			{
				if (retVal == Junction.ST_BORDER)
				{
					ret = -4;
				}
				else
				{
					ret = -3;
				}
			}
			return ret;
		}

		/// <summary>
		/// Scans the first junction from the current position without a distance limit and, for
		/// drivers with composites allowed, chains further junctions that lie within the composite
		/// distance. It then fills the covered links, the cut distance, every action and the
		/// per-junction distance arrays of emptyInst. Its result is the status of the first scan
		/// only.
		/// </summary>
		public virtual int createJunctions(Junction junction, LCResult curPos, int actionMask, Instruction emptyInst, Instruction prevInst, Pool pool, InstActionsInfo actionsInfoStruct, bool isMetric, bool allowComposite, bool isRightDriveSide, bool pedestrian)
		{
			int ret = -1;
			int ret1 = -1;
			int totNumCoveredLinks = 0;
			Junction curJunc = junction;
			int totNumJunctions = 0;

			// One-element array used as an out parameter, so scanAndCreate can update the
			// destination side; the value is copied back into m_nDestinationSide after each scan.
			int[] destinationSide = new int[1];
			destinationSide[0] = m_nDestinationSide;

			ret = junction.scanAndCreate(curPos.m_linkID, curPos.m_distanceOnLink, int.MaxValue, m_useRollingRoute, destinationSide);

			m_nDestinationSide = destinationSide[0];

			// The first scan ran into missing data, so only a dummy instruction with a text and a
			// dummy icon is built.
			if (ret == Junction.ST_NO_DATA_ROLLING)
			{
				createDummyInst(emptyInst, junction, pool, actionsInfoStruct);

			}
			else if (ret == Junction.ST_CREATED)
			{
				// The running total of covered links sizes the instruction's link array later, so
				// every junction that is kept or merged adds its covered links here.
				totNumCoveredLinks += junction.m_coveredLinksList.m_numActualLinks;
				emptyInst.m_lastParticipantLinkID = curJunc.m_lastParticipentLink.m_linkID;
				totNumJunctions = 1;

				if (!pedestrian)
				{
					//----------------- Composites ------------------------//
					// consecutive junctions in close proximity are composite
					if (allowComposite && junction.m_junctionType != Junction.JT_DESTINATION)
					{
						// Each pass scans from the last participant link of the current chain end,
						// starting at distance 0 and limited to that junction's composite
						// distance; the loop stops when a scan doesn't create a junction, when
						// MAX_NUM_COMPOSITE_JUNCTIONS is reached, or when the destination junction
						// has been added.
						bool hasNext = false;

						do
						{
							Junction prevJunc;
							int linkID;
							int scanRange;

							prevJunc = curJunc;
							linkID = curJunc.m_lastParticipentLink.m_linkID;
							scanRange = getCompositeDistance(curJunc); // Different composite distance between streets to highways

							curJunc.m_nextJunction = new Junction(pool, m_repository);
							curJunc = curJunc.m_nextJunction;

							m_nDestinationSide = m_repository.getDestinationSide();

							ret1 = curJunc.scanAndCreate(linkID, 0, scanRange, m_useRollingRoute, destinationSide);
							m_nDestinationSide = destinationSide[0];

							hasNext = (ret1 == Junction.ST_CREATED);

							if (hasNext)
							{
								totNumCoveredLinks += curJunc.m_coveredLinksList.m_numActualLinks;

								// Two same-side turns close together that add up to about 180
								// degrees are merged into one U-turn junction; curJunc goes back
								// to the merged junction so the next scan continues from its end,
								// and the junction count doesn't grow.
								if (shouldMerge2TurnJunctionsToUturn(prevJunc, curJunc, isRightDriveSide))
								{
									prevJunc.merge2TurnsIntoUTurn(curJunc, pool);
									curJunc = prevJunc;
								}
								else
								{
									totNumJunctions++;
								}
							}
						} while (hasNext && (totNumJunctions < Instruction.MAX_NUM_COMPOSITE_JUNCTIONS && curJunc.m_junctionType != Junction.JT_DESTINATION));
					}
				}

				// ret1 stays -1 when no composite scan ran, so only a composite scan that hit
				// missing data turns the whole instruction into a dummy.
				if (ret1 == Junction.ST_NO_DATA_ROLLING)
				{
					createDummyInst(emptyInst, junction, pool, actionsInfoStruct);
				}
				else
				{
					// Extra covered links after the last junction keep the instruction valid for a
					// little while after the manoeuvre; a highway bifurcation gets a longer extra
					// stretch than other junctions, and the destination junction gets none.
					Junction lastInstJunc = getInstLastJunction(junction);
					if (lastInstJunc.m_junctionType != Junction.JT_DESTINATION)
					{
						if (InstUtil.isHighwayBifurcation(lastInstJunc))
						{
							totNumCoveredLinks += lastInstJunc.addExtraCoveredLinks(InstConf.BIFURCATION_EXTRA_EXIT_DIST, totNumJunctions);
						}
						else
						{
							totNumCoveredLinks += lastInstJunc.addExtraCoveredLinks(InstConf.JUNCTION_EXTRA_EXIT_DIST, totNumJunctions);
						}
					}
					addCoveredLinksToInstruction(junction, emptyInst, totNumCoveredLinks);
					// The cut point on the last covered link is the value isInstructionValid
					// compares the current distance on link against.
					emptyInst.m_distOnLastCoveredLink = lastInstJunc.m_lastLinkCoveredDist;

					// Actions are added only after the covered links are in place, and they read
					// the same junction chain.
					addActions(junction, actionMask, emptyInst, pool, actionsInfoStruct, isMetric, isRightDriveSide, pedestrian, curPos);

					// The per-junction arrays are filled in chain order and stop at the first
					// invalid or missing junction, so index k always describes the k-th junction
					// of the composite.
					int index = 0;
					curJunc = junction;
					while (curJunc != null && curJunc.m_isValid)
					{
						emptyInst.m_juncsDistToDestination[index] = getInstructionDistToDest(curJunc);
						emptyInst.m_juncsStartCoverageDist[index] = curJunc.m_startCoverageDistance;
						index++;
						curJunc = curJunc.m_nextJunction;
					}
					// Timing is adjusted once all actions exist, because it works on the finished
					// action list.
					InstUtil.fixInstructionTiming(emptyInst, m_appServices, m_soundTimingZeroLine);
				}
			}

			return ret;
		}

		/// <summary>
		/// Handles the weird scenario where instructions can cover up to 100 links.
		/// </summary>
		private void addCoveredLinksToInstruction(Junction junction, Instruction emptyInst, int totNumCoveredLinks)
		{
			// The link array only grows, never shrinks, so it can be longer than
			// m_numCoveredLinks, which is the count readers must use.
			if (emptyInst.m_coveredLinks.Length < totNumCoveredLinks)
			{
				emptyInst.m_coveredLinks = new int[totNumCoveredLinks];
			}
			emptyInst.m_numCoveredLinks = totNumCoveredLinks;

			int index = 0;
			Junction junc = junction;
			// Concatenates the covered links of every valid junction in chain order; with 3 links
			// on the first junction and 2 on the second, indexes 0 to 2 come from the first and 3
			// to 4 from the second.
			while (junc != null && junc.m_isValid)
			{
				int num = junc.m_coveredLinksList.m_numActualLinks;
				for (int i = 0; i < num; i++)
				{
					emptyInst.m_coveredLinks[index] = junc.m_coveredLinksList.m_linksIDsArr[i];
					index++;
				}
				junc = junc.m_nextJunction;
			}
		}

		/// <summary>
		/// Returns the last valid junction of the chain; if the first junction is itself invalid,
		/// it is returned unchanged.
		/// </summary>
		private Junction getInstLastJunction(Junction junction)
		{
			Junction ret = junction;
			for (Junction junc = junction; junc != null && junc.m_isValid; junc = junc.m_nextJunction)
			{
				if (junc.m_nextJunction == null || !junc.m_nextJunction.m_isValid)
				{
					ret = junc;
				}
			}

			return ret;
		}

		/// <summary>
		/// Decides whether two consecutive junctions should be spoken as one U-turn. Both must be
		/// normal or T junctions turning the same way toward the far side of the road, both valid,
		/// closer together than a limit set by the lower of their two road levels, with turn angles
		/// summing to within U_TURN_ANGLE_MARGIN of 180.
		/// </summary>
		private bool shouldMerge2TurnJunctionsToUturn(Junction firstJunc, Junction secJunc, bool isRightDriveSide)
		{
			bool ret = false;
			int confusingDist = 0;

			// The smaller road level of the two junctions chooses the merge limit; levels 1 to 5
			// have their own limits and any other level uses the street limit.
			int roadLevelOfLowestPriorityJunc = secJunc.m_roadLevel < firstJunc.m_roadLevel ? secJunc.m_roadLevel : firstJunc.m_roadLevel;
			switch (roadLevelOfLowestPriorityJunc)
			{
				case 1:

					confusingDist = InstConf.MAX_UTURN_MERGE_DIST_MAJOR_HWY;

					break;
				case 2:

					confusingDist = InstConf.MAX_UTURN_MERGE_DIST_HWY;

					break;
				case 3:

					confusingDist = InstConf.MAX_UTURN_MERGE_DIST_SEC_HWY;

					break;
				case 4:

					confusingDist = InstConf.MAX_UTURN_MERGE_DIST_MAIN_ROAD;

					break;
				case 5:

					confusingDist = InstConf.MAX_UTURN_MERGE_DIST_STREET;

					break;
				default:

					confusingDist = InstConf.MAX_UTURN_MERGE_DIST_STREET;

					break;

			}

			// C# % keeps the sign, so only angle sums from 0 up give a value in range; for example
			// 95 and 90 give 185, which passes when the margin is at least 5.
			int turnsSumAbs = (firstJunc.m_junctionAngle + secJunc.m_junctionAngle) % 360;

			if (firstJunc.m_junctionType == Junction.JT_NORMAL || firstJunc.m_junctionType == Junction.JT_T_JUNCTION)
			{
				if (secJunc.m_junctionType == Junction.JT_NORMAL || secJunc.m_junctionType == Junction.JT_T_JUNCTION)
				{
					if (firstJunc.m_direction == secJunc.m_direction)
					{
						// Only turns across traffic are merged: left turns where traffic drives on
						// the right, right turns where it drives on the left.
						if ((firstJunc.m_direction == Junction.LEFT && isRightDriveSide) || (firstJunc.m_direction == Junction.RIGHT && !isRightDriveSide))
						{
							// Junction distances count down toward the destination, so the first
							// minus the second is the gap between them; the last condition also
							// requires the second junction's secure distance to reach back to its
							// coverage start.
							if (firstJunc.m_junctionDistance - secJunc.m_junctionDistance < confusingDist && firstJunc.m_isValid && secJunc.m_isValid && turnsSumAbs >= 180 - InstConf.U_TURN_ANGLE_MARGIN && turnsSumAbs <= 180 + InstConf.U_TURN_ANGLE_MARGIN && secJunc.m_secureDistance >= secJunc.m_startCoverageDistance)
							{
								ret = true;
							}
						}
					}
				}
			}

			return ret;
		}

		/// <summary>
		/// Builds the instruction used where map data is missing. It marks the instruction as
		/// dummy, stores raw junction distances and copies the first junction's covered links. When
		/// there are any, it adds a text built from the names of the last covered link and a dummy
		/// icon, both triggered at the first covered link's distance to destination.
		/// </summary>
		private void createDummyInst(Instruction emptyInst, Junction junction, Pool pool, InstActionsInfo actionsInfo)
		{
			// If there is missing data need to create dummy instruction - need to handle destination.
			emptyInst.m_isDummyInstruction = true;

			int index = 0;
			Junction curJunc = junction;
			while (curJunc != null && curJunc.m_isValid)
			{
				// Raw junction distances are stored here, without the road-width shift that
				// getInstructionDistToDest adds for normal and T junctions.
				emptyInst.m_juncsDistToDestination[index] = curJunc.m_junctionDistance;
				index++;
				curJunc = curJunc.m_nextJunction;
			}

			// in case of area roadblock (vehicle is in missing data area)
			int numCoveredLinks = junction.m_coveredLinksList.m_numActualLinks;

			emptyInst.m_numCoveredLinks = numCoveredLinks;
			// With no covered links the dummy instruction gets no actions at all.
			if (numCoveredLinks > 0)
			{
				if (emptyInst.m_coveredLinks.Length < numCoveredLinks)
				{
					emptyInst.m_coveredLinks = new int[numCoveredLinks];
				}

				for (int i = 0; i < numCoveredLinks; i++)
				{
					emptyInst.m_coveredLinks[i] = junction.m_coveredLinksList.m_linksIDsArr[i];
				}

				int linkID = 0;
				int lastLinkID = 0;
				int startDistToDest = -1;
				if (junction.m_coveredLinksList.m_numActualLinks > 0)
				{
					linkID = junction.m_coveredLinksList.m_linksIDsArr[0];
					lastLinkID = junction.m_coveredLinksList.m_linksIDsArr[junction.m_coveredLinksList.m_numActualLinks - 1];

					startDistToDest = m_repository.getLinkDistToDest(linkID);
				}

				int actionCount = 0;

				Segment workingSeg1 = pool.getSegment();
				// At most two actions follow, the text and the icon, written from index 0 on the
				// assumption that the instruction has no actions yet.
				ensureInstCapacity(emptyInst, 2);
				if (m_repository.fillSegmentWithNames(lastLinkID, workingSeg1) == RepositoryError.SUCCESS)
				{
					actionsInfo.reset();
					// Names come from the last covered link, the end of the known stretch, while
					// the trigger distance comes from the first.
					calcActInfoBasedOnAGivenSegment(Instruction.NT_TEXT, junction, workingSeg1, actionsInfo);
					string msg = InstUtil.calculateText(actionsInfo.m_textFirstSegName, actionsInfo.m_textSecSegName, actionsInfo.m_textTowardsNames);

					addTextAction(emptyInst, msg, startDistToDest, actionCount++, junction.m_junctionDistance);
				}
				// The icon uses index 1 after a text and index 0 when the names could not be read.
				addMapIconAction(emptyInst, Action.ICON_DUMMY, startDistToDest, actionCount, -1, junction.m_junctionDistance);
				pool.returnSegmentToPool(workingSeg1);
			}
		}

		/// <summary> For junction types 1 and 3.
		/// calculates the instruction distance back to its destination.
		/// 
		/// </summary>
		/// <param name="junctionFirstLink">
		/// 
		/// </param>
		/// <returns> the additional distance to add to the junction distance
		/// </returns>
		private int calcInstShiftedDistToDest(Link junctionFirstLink) // for junction types 1 and 3
		{
			// Returns half the average estimated width of the roads leaving the junction, ignoring
			// the reverse of the incoming link and any road with width 0; for widths 10 and 14 the
			// sum is 24 and the result is 24 / (2 * 2) = 6. The value is added to the junction
			// distance for normal and T junctions.
			int ret = 0;
			int numRelevantLinks = 0;
			int sumTypicalWidth = 0;

			if (junctionFirstLink != null && junctionFirstLink.m_numSuccessors > 0 && junctionFirstLink.m_successors != null && junctionFirstLink.m_successors.Length >= junctionFirstLink.m_numSuccessors)
			{
				for (int i = 0; i < junctionFirstLink.m_numSuccessors; i++)
				{
					int succLinkID = junctionFirstLink.m_successors[i];
					// A link ID and its negation are the same road driven in opposite directions,
					// so this skips turning back onto the incoming road.
					if (junctionFirstLink.m_linkID != -succLinkID)
					{
						int succSegRoadType = m_repository.getSegmentRoadType(succLinkID);
						int typicalWidth = Segment.calculateRoadEstimateWidth(succSegRoadType);

						if (typicalWidth > 0)
						{
							sumTypicalWidth += typicalWidth;
							numRelevantLinks++;
						}
					}
				}
				if (numRelevantLinks > 0 && sumTypicalWidth > 0)
				{
					ret = sumTypicalWidth / (2 * numRelevantLinks);
				}
			}
			return ret;
		}

		/// <summary> calculate actions info of a given link
		/// </summary>
		private void calcActInfoBasedTowards(int actionMask, Segment signLayerWorkSeg, Segment streetLayerWorkSeg, InstActionsInfo actionsInfo, int towardsRouteType, int towardsTextType, bool isExit)
		{
			// Fills actionsInfo from a sign-layer segment that has towards names but no branch
			// names. Towards-route and towards-text names are gathered separately and joined with
			// "/". Exit names count only when isExit is set, and a valid exit name on the
			// street-layer segment replaces any exit name found on the sign layer.
			Segment.SegName name;

			StringBuilder sbTowardsRoute = new StringBuilder();
			StringBuilder sbTowardsText = new StringBuilder();

			for (int i = 0; i < signLayerWorkSeg.m_numNames; i++)
			{
				name = signLayerWorkSeg.m_names[i];

				// On an exit, exit names are consumed here and never also counted as towards
				// names.
				if (isExit && name.m_type == Segment.SegName.EXIT)
				{
					if ((actionMask & Instruction.NT_SOUND_EXIT) != 0)
					{
						actionsInfo.m_soundExitName = name;
					}
				}
				else if (name.m_type == towardsRouteType)
				{
					if ((actionMask & Instruction.NT_TEXT) != 0)
					{
						addNameToTowardsStr(name, sbTowardsRoute);
					}
				}
				else if (name.m_type == towardsTextType)
				{
					if ((actionMask & Instruction.NT_TEXT) != 0)
					{
						addNameToTowardsStr(name, sbTowardsText);
					}
				}
			}

			if (isExit)
			{
				addExitSegName(actionMask, actionsInfo, streetLayerWorkSeg);
			}

			if ((actionMask & Instruction.NT_TEXT) != 0)
			{
				actionsInfo.m_textTowardsNames = getAllTowardsNamesAsString(sbTowardsRoute, sbTowardsText);
			}

			// The shield prefers the exit number of the street-layer segment; otherwise it shows
			// the towards route when one exists, and it stays unset when neither is present.
			if ((actionMask & Instruction.NT_TOWARDS_ROUTE) != 0)
			{
				if (actionsInfo.m_soundExitName != null)
				{
					actionsInfo.m_shieldSegID = streetLayerWorkSeg.m_rID;
					actionsInfo.m_shieldNameType = Segment.SegName.EXIT;
				}
				else if (towardsRouteType != Segment.SegName.ILLEGAL)
				{
					actionsInfo.m_shieldSegID = signLayerWorkSeg.m_rID;
					actionsInfo.m_shieldNameType = towardsRouteType;
				}
			}
		}

		/// <summary> calculate actions info of a given link
		/// </summary>
		private void calcActInfoBasedBranchText(int actionMask, Segment signLayerWorkSeg, Segment streetLayerWorkSeg, InstActionsInfo actionsInfo, int branchTextType, int towardsRouteType, int towardsTextType, bool isExit)
		{
			// Fills actionsInfo when the sign layer has branch text. Only the first branch-text
			// name is kept, for both sound and text, because later names are ignored once a slot
			// is filled. The towards string is set only when at least one towards type exists, and
			// the only shield set here is an exit shield.
			Segment.SegName name;

			StringBuilder sbTowardsRoute = new StringBuilder();
			StringBuilder sbTowardsText = new StringBuilder();

			for (int i = 0; i < signLayerWorkSeg.m_numNames; i++)
			{
				name = signLayerWorkSeg.m_names[i];

				if (name.m_type == branchTextType)
				{
					if ((actionMask & Instruction.NT_SOUND_FIRST) != 0 && actionsInfo.m_soundFirstSegName == null)
					{
						actionsInfo.m_soundFirstSegName = name;
						actionsInfo.m_firstSegID = signLayerWorkSeg.m_rID;
					}

					if ((actionMask & Instruction.NT_TEXT) != 0 && actionsInfo.m_textFirstSegName == null)
					{
						actionsInfo.m_textFirstSegName = name;
					}
				}
				else if (name.m_type == towardsRouteType)
				{
					if ((actionMask & Instruction.NT_TEXT) != 0)
					{
						addNameToTowardsStr(name, sbTowardsRoute);
					}
				}
				else if (name.m_type == towardsTextType)
				{
					if ((actionMask & Instruction.NT_TEXT) != 0)
					{
						addNameToTowardsStr(name, sbTowardsText);
					}
				}
			}

			if (isExit)
			{
				addExitSegName(actionMask, actionsInfo, streetLayerWorkSeg);
			}

			if ((actionMask & Instruction.NT_TEXT) != 0)
			{
				// With no towards type chosen, m_textTowardsNames keeps the null left by reset.
				if (towardsRouteType != Segment.SegName.ILLEGAL || towardsTextType != Segment.SegName.ILLEGAL)
				{
					actionsInfo.m_textTowardsNames = getAllTowardsNamesAsString(sbTowardsRoute, sbTowardsText);
				}
			}
			if ((actionMask & Instruction.NT_TOWARDS_ROUTE) != 0)
			{
				if (actionsInfo.m_soundExitName != null)
				{
					actionsInfo.m_shieldSegID = streetLayerWorkSeg.m_rID;
					actionsInfo.m_shieldNameType = Segment.SegName.EXIT;
				}
			}
		}

		/// <summary> calculate actions info of a given link
		/// </summary>
		private void calcActInfoBasedBranchRoute(int actionMask, Segment signLayerWorkSeg, Segment streetLayerWorkSeg, InstActionsInfo actionsInfo, int branchRouteType, int towardsRouteType, int towardsTextType, Junction currJunc, bool isExit)
		{
			// Fills actionsInfo when the sign layer has branch routes. The first two branch-route
			// names fill the first and second sound and text slots in the order they appear on the
			// segment, so a third one is dropped. Towards names are joined as in the other
			// sign-layer methods.
			Segment.SegName name;

			StringBuilder sbTowardsRoute = new StringBuilder();
			StringBuilder sbTowardsText = new StringBuilder();

			for (int i = 0; i < signLayerWorkSeg.m_numNames; i++)
			{
				name = signLayerWorkSeg.m_names[i];

				if (name.m_type == branchRouteType)
				{
					if ((actionMask & Instruction.NT_SOUND_FIRST) != 0)
					{
						if (actionsInfo.m_soundFirstSegName == null)
						{
							actionsInfo.m_soundFirstSegName = name;
							actionsInfo.m_firstSegID = signLayerWorkSeg.m_rID;
						}
						else if (actionsInfo.m_soundSecSegName == null)
						{
							actionsInfo.m_soundSecSegName = name;
						}
					}
					if ((actionMask & Instruction.NT_TEXT) != 0)
					{
						if (actionsInfo.m_textFirstSegName == null)
						{
							actionsInfo.m_textFirstSegName = name;
						}
						else if (actionsInfo.m_textSecSegName == null)
						{
							actionsInfo.m_textSecSegName = name;
						}
					}
				}
				else if (name.m_type == towardsRouteType)
				{
					if ((actionMask & Instruction.NT_TEXT) != 0)
					{
						addNameToTowardsStr(name, sbTowardsRoute);
					}
				}
				else if (name.m_type == towardsTextType)
				{
					if ((actionMask & Instruction.NT_TEXT) != 0)
					{
						addNameToTowardsStr(name, sbTowardsText);
					}
				}
			}

			if (isExit)
			{
				addExitSegName(actionMask, actionsInfo, streetLayerWorkSeg);
			}

			if ((actionMask & Instruction.NT_TEXT) != 0)
			{
				if (towardsRouteType != Segment.SegName.ILLEGAL || towardsTextType != Segment.SegName.ILLEGAL)
				{
					actionsInfo.m_textTowardsNames = getAllTowardsNamesAsString(sbTowardsRoute, sbTowardsText);
				}
			}

			// From highway to normal road an exit number beats the branch route on the shield; on
			// every other road type the branch route of the sign-layer segment is always used.
			if ((actionMask & Instruction.NT_TOWARDS_ROUTE) != 0)
			{
				if (currJunc.m_roadTypes == Junction.RT_HIGHWAY_TO_NORMAL)
				{
					if (actionsInfo.m_soundExitName != null)
					{
						actionsInfo.m_shieldSegID = streetLayerWorkSeg.m_rID;
						actionsInfo.m_shieldNameType = Segment.SegName.EXIT;
					}
					else
					{
						// Branch routes sounds are added anyway since they are supposed to be in the signs layer
						actionsInfo.m_shieldSegID = signLayerWorkSeg.m_rID;
						actionsInfo.m_shieldNameType = branchRouteType;
					}
				}
				else
				{
					// Branch routes sounds are added anyway since they are supposed to be in the signs layer
					actionsInfo.m_shieldSegID = signLayerWorkSeg.m_rID;
					actionsInfo.m_shieldNameType = branchRouteType;
				}
			}
		}

		/// <summary>
		/// Joins the two towards lists with "/" between them: route "A/B" and text "C" give
		/// "A/B/C"; when both are empty the result is null, not an empty string.
		/// </summary>
		private string getAllTowardsNamesAsString(StringBuilder sbTowardsRoute, StringBuilder sbTowardsText)
		{
			string towardsNames = null;

			if (sbTowardsRoute.Length > 0)
			{
				if (sbTowardsText.Length > 0)
				{
					// Appends into the route builder itself, so the builder no longer holds only
					// route names after this call.
					sbTowardsRoute.Append("/");
					sbTowardsRoute.Append(sbTowardsText);
					towardsNames = sbTowardsRoute.ToString();
				}
				else
				{
					towardsNames = sbTowardsRoute.ToString();
				}
			}
			else if (sbTowardsText.Length > 0)
			{
				towardsNames = sbTowardsText.ToString();
			}

			return towardsNames;
		}

		/// <summary> Add a name to a towards route of towards text string.
		/// </summary>
		/// <param name="name">
		/// </param>
		/// <param name="sbTowards">
		/// </param>
		private void addNameToTowardsStr(Segment.SegName name, StringBuilder sbTowards)
		{
			// Puts "/" only between names, so adding "A" and then "B" gives "A/B".
			if (sbTowards.Length > 0)
			{
				sbTowards.Append("/");
			}
			sbTowards.Append(name.getName());
		}

		/// <summary> Returns a bit-mask presenting the different branch route and towards route types on this segment.
		/// Each type in the type's specific bit.
		/// </summary>
		private int getSegmentSignNamesMask(Segment seg)
		{
			// Name types other than the twelve branch and towards types are ignored, and repeated
			// types set the same bit once.
			int ret = 0;

			for (int i = 0; i < seg.m_numNames; i++)
			{
				switch (seg.m_names[i].m_type)
				{
					case Segment.SegName.BRANCH_ROUTE:

						ret |= NT_BRANCH_ROUTE;

						break;
					case Segment.SegName.BRANCH_ROUTE_POS:

						ret |= NT_BRANCH_ROUTE_POS;

						break;
					case Segment.SegName.BRANCH_ROUTE_NEG:

						ret |= NT_BRANCH_ROUTE_NEG;

						break;
					case Segment.SegName.BRANCH_TEXT:

						ret |= NT_BRANCH_TEXT;

						break;
					case Segment.SegName.BRANCH_TEXT_POS:

						ret |= NT_BRANCH_TEXT_POS;

						break;
					case Segment.SegName.BRANCH_TEXT_NEG:

						ret |= NT_BRANCH_TEXT_NEG;

						break;
					case Segment.SegName.TOWARDS_ROUTE:

						ret |= NT_TOWARDS_ROUTE;

						break;
					case Segment.SegName.TOWARDS_ROUTE_POS:

						ret |= NT_TOWARDS_ROUTE_POS;

						break;
					case Segment.SegName.TOWARDS_ROUTE_NEG:

						ret |= NT_TOWARDS_ROUTE_NEG;

						break;
					case Segment.SegName.TOWARDS_TEXT:

						ret |= NT_TOWARDS_TEXT;

						break;
					case Segment.SegName.TOWARDS_TEXT_POS:

						ret |= NT_TOWARDS_TEXT_POS;

						break;
					case Segment.SegName.TOWARDS_TEXT_NEG:

						ret |= NT_TOWARDS_TEXT_NEG;

						break;
				}
			}

			return ret;
		}

		/// <summary> According to the name types mask - chooses the best branch name type from the names.
		/// 
		/// </summary>
		/// <param name="namesTypesMask">
		/// </param>
		/// <param name="isPositive">
		/// </param>
		/// <returns> the chosen name type.
		/// will be Segment.SegName.ILLEGAL if there is no branch name on the mask.
		/// </returns>
		private int chooseBranchRouteType(int namesTypesMask, bool isPositive)
		{
			// A branch route without direction wins over directional ones; otherwise the side
			// matching the travel direction is taken: mask 514 gives BRANCH_ROUTE_POS when
			// isPositive is true and ILLEGAL when it is false, because no NEG bit is set.
			int ret = Segment.SegName.ILLEGAL;

			if ((namesTypesMask & NT_BRANCH_ROUTE) != 0)
			{
				ret = Segment.SegName.BRANCH_ROUTE;
			}
			else if (isPositive)
			{
				if ((namesTypesMask & NT_BRANCH_ROUTE_POS) != 0)
				{
					ret = Segment.SegName.BRANCH_ROUTE_POS;
				}
			}
			else
			{
				if ((namesTypesMask & NT_BRANCH_ROUTE_NEG) != 0)
				{
					ret = Segment.SegName.BRANCH_ROUTE_NEG;
				}
			}

			return ret;
		}

		/// <summary> According to the name types mask - chooses the best branch name type from the names.
		/// 
		/// </summary>
		/// <param name="namesTypesMask">
		/// </param>
		/// <param name="isPositive">
		/// </param>
		/// <returns> the chosen name type.
		/// will be Segment.SegName.ILLEGAL if there is no branch name on the mask.
		/// </returns>
		private int chooseBranchTextType(int namesTypesMask, bool isPositive)
		{
			// Same order as chooseBranchRouteType for branch text: the undirected type first, then
			// the one for the travel direction only.
			int ret = Segment.SegName.ILLEGAL;

			if ((namesTypesMask & NT_BRANCH_TEXT) != 0)
			{
				ret = Segment.SegName.BRANCH_TEXT;
			}
			else if (isPositive)
			{
				if ((namesTypesMask & NT_BRANCH_TEXT_POS) != 0)
				{
					ret = Segment.SegName.BRANCH_TEXT_POS;
				}
			}
			else
			{
				if ((namesTypesMask & NT_BRANCH_TEXT_NEG) != 0)
				{
					ret = Segment.SegName.BRANCH_TEXT_NEG;
				}
			}

			return ret;
		}

		/// <summary> According to the name types mask - chooses the best towards route type from the names.
		/// 
		/// </summary>
		/// <param name="namesTypesMask">
		/// </param>
		/// <param name="isPositive">
		/// </param>
		/// <returns> the chosen name type.
		/// will be Segment.SegName.ILLEGAL if there is no towards route on the mask.
		/// </returns>
		private int chooseTowardsRouteType(int namesTypesMask, bool isPositive)
		{
			// Same order for towards routes: TOWARDS_ROUTE first, then POS or NEG by travel
			// direction, else ILLEGAL.
			int ret = Segment.SegName.ILLEGAL;

			if ((namesTypesMask & NT_TOWARDS_ROUTE) != 0)
			{
				ret = Segment.SegName.TOWARDS_ROUTE;
			}
			else if (isPositive)
			{
				if ((namesTypesMask & NT_TOWARDS_ROUTE_POS) != 0)
				{
					ret = Segment.SegName.TOWARDS_ROUTE_POS;
				}
			}
			else
			{
				if ((namesTypesMask & NT_TOWARDS_ROUTE_NEG) != 0)
				{
					ret = Segment.SegName.TOWARDS_ROUTE_NEG;
				}
			}

			return ret;
		}

		/// <summary> According to the name types mask - chooses the best towards text type from the names.
		/// 
		/// </summary>
		/// <param name="namesTypesMask">
		/// </param>
		/// <param name="isPositive">
		/// </param>
		/// <returns> the chosen name type.
		/// will be Segment.SegName.ILLEGAL if there is no towards text on the mask.
		/// </returns>
		private int chooseTowardsTextType(int namesTypesMask, bool isPositive)
		{
			// Same order for towards text: TOWARDS_TEXT first, then POS or NEG by travel
			// direction, else ILLEGAL.
			int ret = Segment.SegName.ILLEGAL;

			if ((namesTypesMask & NT_TOWARDS_TEXT) != 0)
			{
				ret = Segment.SegName.TOWARDS_TEXT;
			}
			else if (isPositive)
			{
				if ((namesTypesMask & NT_TOWARDS_TEXT_POS) != 0)
				{
					ret = Segment.SegName.TOWARDS_TEXT_POS;
				}
			}
			else
			{
				if ((namesTypesMask & NT_TOWARDS_TEXT_NEG) != 0)
				{
					ret = Segment.SegName.TOWARDS_TEXT_NEG;
				}
			}

			return ret;
		}

		/// <summary>
		/// Adds the sounds for one junction and returns the next free action index; junctions below
		/// JV_LOW visibility add nothing. From the second junction on, the previous sound is
		/// rewritten as a composite announcement. Drivers on normally visible junctions get
		/// distance warnings, and every visible junction gets a "now" sound whose allowed range
		/// runs from startCoverageDist down to the junction.
		/// </summary>
		private int handleSoundsAction(Instruction inst, int actionIndex, bool isMetric, InstActionsInfo actionsInfo, bool isCurrJuncFirst, int startCoverageDist, int numJunctions, Junction iterJunc, bool pedestrian)
		{
			if (iterJunc.m_visibilityLevel >= Junction.JV_LOW)
			{
				int allowedRangeStart = startCoverageDist;
				int allowedRangeEnd = iterJunc.m_junctionDistance;

				//no coverage before unknown junctions - allowing to play up to junction distance
				if (iterJunc.m_junctionType == Junction.JT_DESTINATION)
				{
					// int.MinValue leaves the destination's "now" sound without a lower bound, so
					// it may still play after the destination distance has been passed.
					allowedRangeEnd = int.MinValue;
				}
				int confusingTurnDist = int.MaxValue;

				if (!isCurrJuncFirst && m_shouldMergeSound) // merge sounds
				{
					// Walks back to the most recent sound action and rewrites it in place as a
					// composite "now" sound that covers this junction too.
					for (int i = inst.m_numActions - 1; i >= 0; i--)
					{
						if (inst.m_actions[i].m_actionType == Action.SOUND)
						{
							bool isConfusingBefore = iterJunc.m_secureDistance < iterJunc.m_startCoverageDistance;
							calcSoundFiles(pedestrian, iterJunc, actionsInfo, Instruction.DC_NOW, true, isConfusingBefore, inst.m_actions[i]);
							// Priority depends on the junction's position in the composite: the
							// second junction gives 10 + (10 - 2) = 18, the third 17.
							inst.m_actions[i].m_priority = 10 + (10 - numJunctions);
							break;
						}
					}
				}

				// Length of route inside this junction's coverage before the junction point;
				// addWarningSounds compares it with its warning distances.
				int coverageBeforeJunction = iterJunc.m_startCoverageDistance - iterJunc.m_junctionDistance;

				int indexOfPrevAction = actionIndex;

				if (!pedestrian)
				{
					if (iterJunc.m_visibilityLevel >= Junction.JV_NORMAL)
					{
						actionIndex = addWarningSounds(pedestrian, iterJunc, inst, actionIndex, isMetric, actionsInfo, coverageBeforeJunction);
					}
				}

				// True when warning sounds were added for this junction; it decides, with the
				// merge flag, whether the confusing-turn limit is set.
				bool hasAddedAction = actionIndex > indexOfPrevAction;

				int soundPlayTime = InstUtil.getNowTime(iterJunc, pedestrian);
				ensureInstCapacity(inst, actionIndex + 1);

				// action is now
				int actionDistanceToDest = InstUtil.getNowDistance(iterJunc, iterJunc.m_nextJunction != null && iterJunc.m_nextJunction.m_isValid, pedestrian);

				// Next: not allowed to play big vehicle sound
				//--------------------
				if (actionDistanceToDest > iterJunc.m_secureDistance)
				{
					actionDistanceToDest = iterJunc.m_secureDistance;
					soundPlayTime = -1;
				}

				// When coverage starts before the secure distance and other sounds precede this
				// one, the secure distance is recorded as the confusing-turn limit of the "now"
				// sound.
				if (allowedRangeStart > iterJunc.m_secureDistance)
				{
					if (hasAddedAction || m_shouldMergeSound)
					{
						confusingTurnDist = iterJunc.m_secureDistance;
					}
				}

				// Cut the min distance to dest of action 
				actionDistanceToDest = actionDistanceToDest < InstConf.MIN_DIST_TO_DEST ? InstConf.MIN_DIST_TO_DEST : actionDistanceToDest;

				addSoundAction(pedestrian, inst, iterJunc, actionsInfo, Instruction.DC_NOW, false, false, actionDistanceToDest, soundPlayTime, iterJunc.m_junctionDistance, Action.PR_NOW, allowedRangeStart, allowedRangeEnd, confusingTurnDist, actionIndex);

				actionIndex++;

				// Set only after a visible junction, so an invisible first junction doesn't start
				// merging.
				m_shouldMergeSound = true;
			}

			return actionIndex;
		}

		/// <summary>
		/// Stores two distances: the trigger, raised to at least MIN_DIST_TO_DEST, and the raw
		/// junction distance for reference.
		/// </summary>
		private int addDestinationAction(Instruction emptyInst, int actionIndex, int juncDistToDest)
		{
			ensureInstCapacity(emptyInst, actionIndex + 1);

			emptyInst.m_actions[actionIndex].m_actionType = Action.DESTINATION;
			emptyInst.m_actions[actionIndex].m_distToDest = juncDistToDest < InstConf.MIN_DIST_TO_DEST ? InstConf.MIN_DIST_TO_DEST : juncDistToDest;
			emptyInst.m_actions[actionIndex].m_juncDistToDest = juncDistToDest;
			actionIndex++;
			emptyInst.m_numActions++;

			return actionIndex;
		}

		/// <summary>
		/// Adds the junction's text at its coverage start; a destination junction also gets a
		/// second text at the junction point, whose distance is raised to at least
		/// MIN_DIST_TO_DEST.
		/// </summary>
		private int handleTextAction(Instruction inst, InstActionsInfo actionsInfo, int distToDest, int actionIndex, int juncDistance, int juncType, bool pedestrian)
		{
			ensureInstCapacity(inst, actionIndex + 1);

			string msg = InstUtil.calculateText(actionsInfo.m_textFirstSegName, actionsInfo.m_textSecSegName, actionsInfo.m_textTowardsNames);

			addTextAction(inst, msg, distToDest, actionIndex, juncDistance);

			actionIndex++;

			//add road change text action
			if (juncType == Junction.JT_DESTINATION)
			{
				ensureInstCapacity(inst, actionIndex + 1);
				//distance can't be negative
				int tDistance = juncDistance < InstConf.MIN_DIST_TO_DEST ? InstConf.MIN_DIST_TO_DEST : juncDistance;
				addTextAction(inst, Translator.getText(Translator.BuildText_RoadChangeNow), tDistance, actionIndex, juncDistance);
				actionIndex++;
			}

			return actionIndex;
		}

		/// <summary> Calculates the sound files to play.
		/// 
		/// </summary>
		/// <param name="junction">
		/// </param>
		/// <param name="actionsInfo">
		/// </param>
		/// <param name="distanceCode">
		/// </param>
		/// <param name="isComposite">
		/// </param>
		/// <param name="isCompositeConfusing">
		/// </param>
		/// <param name="action">
		/// </param>
		private void calcSoundFiles(bool isPedestrian, Junction junction, InstActionsInfo actionsInfo, int distanceCode, bool isComposite, bool isCompositeConfusing, Action action)
		{
			// Works out which sound clips describe the junction and hands them to InstUtil; a
			// border U-turn gets its own fixed sound and skips everything else.
			if (junction.m_isBorderUTurn)
			{
				InstUtil.addBorderUTurnSound(action);
				return;
			}

			int roadType = junction.m_roadTypes;

			// Highway-to-highway without a road change is announced like an ordinary turn.
			if (roadType == Junction.RT_HIGHWAY_TO_HIGHWAY && !junction.m_hasRoadChanged)
			{
				roadType = Junction.RT_NORMAL_TO_NORMAL;
			}

			int junctionType = junction.m_junctionType;

			// checks if we want to skip pressing
			if (!isPedestrian && junction.m_junctionType == Junction.JT_T_JUNCTION)
			{
				if (distanceCode == Instruction.DC_NOW || distanceCode == Instruction.DC_PREPARE)
				{
					junctionType = Junction.JT_NORMAL;
				}
			}

			int direction = junction.m_direction;
			int exitNumber = -1;

			// For roundabouts m_direction holds the exit number, so the spoken direction comes
			// from getRoundaboutDirection instead.
			if (junctionType == Junction.JT_ROUNDABOUT)
			{
				exitNumber = junction.m_direction;
				direction = junction.getRoundaboutDirection();
			}

			//calculate first/second segment names

			InstUtil.calcSoundFiles(isPedestrian, junctionType, roadType, distanceCode, isComposite, isCompositeConfusing, direction, exitNumber, action, actionsInfo.m_soundFirstSegName, actionsInfo.m_firstSegID, actionsInfo.m_soundSecSegName, actionsInfo.m_soundExitName, m_nDestinationSide, actionsInfo.m_soundStayingOnSameRoadName);
		}

		/// <summary>
		/// Adds the early warnings before one junction: a far warning when the coverage before the
		/// junction reaches the larger distance, then either a near warning or, failing that, a
		/// prepare sound. At most two actions are added, which is why two slots are reserved.
		/// </summary>
		private int addWarningSounds(bool isPedestrian, Junction junction, Instruction inst, int actionIndex, bool isMetric, InstActionsInfo actionsInfo, int coverageBeforeJunction)
		{
			ensureInstCapacity(inst, actionIndex + 2);

			int maxDist = -1;
			int minDist = -1;

			int maxDistCode = -1;
			int distCode = -1;

			// Fast roads use the longer kilometre or mile warnings, slower roads the metre or yard
			// ones; isMetric picks the unit in both cases.
			if (junction.m_roadSpeed >= InstConf.MIN_SPEED_TO_EARLY_WARNING_SOUNDS)
			{
				if (isMetric)
				{
					maxDist = InstConf.IN_X_KM;
					maxDistCode = InstConf.IN_X_KM_PARAMS;
					minDist = InstConf.IN_X_METERS;
					distCode = Instruction.DC_IN_X_METERS;
				}
				else
				{
					maxDist = InstConf.IN_X_MILES;
					maxDistCode = InstConf.IN_X_MILES_PARAMS;
					minDist = InstConf.IN_X_YARDS;
					distCode = Instruction.DC_IN_X_YARDS;
				}
			}
			else
			{
				if (isMetric)
				{
					maxDist = InstConf.IN_X_METERS;
					maxDistCode = InstConf.IN_X_METERS_PARAMS;
					minDist = InstConf.IN_XXX_METERS;
					distCode = 3;
				}
				else
				{
					maxDist = InstConf.IN_X_YARDS;
					maxDistCode = InstConf.IN_X_YARDS_PARAMS;

					if (m_langCode.Equals("enus"))
					{
						minDist = 322;
					}
					else
					{
						minDist = InstConf.IN_XXX_YARDS;
					}
					distCode = 7;
				}
			}

			int jIndex = junction.m_startCoverageDistance;

			// A warning is added only when the coverage before the junction is at least the
			// warning distance, with priority 5 for the far warning and 3 for the near one.
			if (coverageBeforeJunction >= maxDist)
			{
				int endPosition = junction.m_junctionDistance + maxDist;
				endPosition = endPosition > jIndex ? coverageBeforeJunction : endPosition;
				addSoundAction(isPedestrian, inst, junction, actionsInfo, maxDistCode, false, false, endPosition, -1, -1, 5, jIndex, junction.m_junctionDistance, int.MaxValue, actionIndex);

				actionIndex++;
			}

			if (coverageBeforeJunction >= minDist)
			{
				int endPosition = junction.m_junctionDistance + minDist;
				endPosition = endPosition > jIndex ? coverageBeforeJunction : endPosition;
				addSoundAction(isPedestrian, inst, junction, actionsInfo, distCode, false, false, endPosition, -1, -1, 3, jIndex, junction.m_junctionDistance, int.MaxValue, actionIndex);

				actionIndex++;
			}
				// Add Prepare sound depends on range
			else if (coverageBeforeJunction >= minDist * InstConf.PREPARE_SOUND_DIST_PERCENTAGE / 100 && junction.m_junctionType != Junction.JT_DESTINATION && junction.m_direction != Junction.U_TURN)
			{
				int diff = minDist * InstConf.PREPARE_SOUND_DIST_PERCENTAGE / 100;
				int endPosition = junction.m_junctionDistance + diff;
				endPosition = endPosition > jIndex ? coverageBeforeJunction : endPosition;

				addSoundAction(isPedestrian, inst, junction, actionsInfo, Instruction.DC_PREPARE, false, false, endPosition, -1, -1, 3, jIndex, junction.m_junctionDistance, int.MaxValue, actionIndex);

				actionIndex++;
			}

			return actionIndex;
		}

		/// <summary>
		/// Adds a route shield when actionsInfo names a shield segment; otherwise, when requested,
		/// it adds a shield action with no segment and an ILLEGAL name type, so every later
		/// junction of a composite still has its own shield action.
		/// </summary>
		private int addShieldAction(Instruction inst, InstActionsInfo actionsInfo, int distToDest, int actionIndex, bool shouldAddEmptyShieldAction, int juncDistToDest)
		{
			if (actionsInfo.m_shieldSegID != Segment.EID_DEFAULT)
			{
				ensureInstCapacity(inst, actionIndex + 1);

				Action shieldAction = inst.m_actions[actionIndex];

				shieldAction.m_actionType = Action.ROUTE_SHIELD;
				shieldAction.m_distToDest = distToDest;
				shieldAction.m_juncDistToDest = juncDistToDest;
				shieldAction.m_shieldSegID = actionsInfo.m_shieldSegID;
				shieldAction.m_shieldNameType = actionsInfo.m_shieldNameType;
				inst.m_numActions++;
				actionIndex++;
			}
			else if (shouldAddEmptyShieldAction)
			{
				Action shieldAction = inst.m_actions[actionIndex];

				ensureInstCapacity(inst, actionIndex + 1);
				shieldAction.m_actionType = Action.ROUTE_SHIELD;
				shieldAction.m_distToDest = distToDest;
				shieldAction.m_juncDistToDest = juncDistToDest;
				shieldAction.m_shieldSegID = Segment.EID_DEFAULT;
				shieldAction.m_shieldNameType = Segment.SegName.ILLEGAL;
				inst.m_numActions++;
				actionIndex++;
			}

			return actionIndex;
		}

		/// <summary>
		/// The slot must already exist through ensureInstCapacity; the Action object in it is
		/// reused and overwritten, and the action count grows by one.
		/// </summary>
		private void addTextAction(Instruction inst, string msg, int distToDest, int index, int juncDistToDest)
		{
			Action newAction = inst.m_actions[index];

			newAction.m_actionType = Action.TEXT;
			newAction.m_textMsg = msg;
			newAction.m_distToDest = distToDest;
			newAction.m_juncDistToDest = juncDistToDest;

			inst.m_numActions++;

		}

		/// <summary>
		/// Reuses the Action object at index like addTextAction; raExitNumber is -1 except for
		/// roundabouts.
		/// </summary>
		private void addMapIconAction(Instruction inst, int iconCode, int distToDest, int index, int raExitNumber, int juncDistToDest)
		{
			Action newAction = inst.m_actions[index];

			newAction.m_actionType = Action.ICON;
			newAction.m_iconCode = iconCode;
			newAction.m_raExitNumber = raExitNumber;
			newAction.m_distToDest = distToDest;
			newAction.m_juncDistToDest = juncDistToDest;

			inst.m_numActions++;
		}

		/// <summary>
		/// Fills the reused Action at index as a street sound; its junction distance is always the
		/// junction's own, whatever refPointDist is passed.
		/// </summary>
		private void addSoundAction(bool isPedestrian, Instruction inst, Junction junction, InstActionsInfo actionsInfo, int distCode, bool isComposite, bool isCompositeConfusing, int distToDest, int timeToPoint, int refPointDist, int priority, int startAllowedRange, int endAllowedRange, int confusingTurnDist, int index)
		{
			Action newAction = inst.m_actions[index];

			newAction.m_actionType = Action.SOUND;
			newAction.m_soundType = Action.ST_STREET;
			calcSoundFiles(isPedestrian, junction, actionsInfo, distCode, isComposite, isCompositeConfusing, newAction);

			newAction.m_distToDest = distToDest;
			newAction.m_juncDistToDest = junction.m_junctionDistance;
			newAction.m_timeToPoint = timeToPoint;
			newAction.m_refPointDist = refPointDist;
			newAction.m_priority = priority;
			newAction.m_startAllowedRange = startAllowedRange;
			newAction.m_endAllowedRange = endAllowedRange;
			newAction.m_confusingTurnDist = confusingTurnDist;

			inst.m_numActions++;
		}

		/// <summary>
		/// Collects into m_linksToMap the links to draw for one junction and returns the drawing
		/// start offset on the first link and the end offset on the last. A destination junction is
		/// framed around the destination point. Other junctions extend backwards from the first
		/// participant link, take in the following junctions' links, and then run forward until the
		/// map margin is covered.
		/// </summary>
		private int[] calcRouteLinksToMap(Junction junction, Pool pool)
		{
			int[] ret = new int[2];

			bool endsAtDestination = false;
			int sizeOfMapRect = InstUtil.getMapMargins(junction);

			if (junction.m_junctionType == Junction.JT_DESTINATION)
			{
				int segLength = m_repository.calcSegmentLength(junction.m_firstParticipentLink.m_linkID);
				int destPosOnSeg = m_repository.checkDestinationPositionOnLink(junction.m_firstParticipentLink.m_linkID);
				// A segment at least two margins long is cut to a window around the destination:
				// with margin 100 and the destination at 250 on a 500 segment the window is 150 to
				// 350; shorter segments are drawn whole.
				if (segLength >= sizeOfMapRect * 2)
				{
					ret[0] = destPosOnSeg - sizeOfMapRect;
					ret[1] = destPosOnSeg + sizeOfMapRect;
				}
				else
				{
					ret[0] = 0;
					ret[1] = segLength;
				}

				m_linksToMap.addElement(junction.m_firstParticipentLink.m_linkID);
				endsAtDestination = true;
			}
			else
			{
				int pLinkIndex = junction.m_coveredLinksList.indexOfLinkInArray(junction.m_firstParticipentLink.m_linkID);
				if (pLinkIndex >= 0)
				{
					int cLinkIndex = pLinkIndex;
					int cLinkID = junction.m_coveredLinksList.m_linksIDsArr[cLinkIndex];
					if (m_repository.isSegmentAvailable(cLinkID))
					{
						int distOnMap = m_repository.calcSegmentLength(cLinkID);
						// Walks back over covered links until the margin is reached or a segment
						// isn't available: from participant lengths 80 and a previous link of 60
						// with margin 100, the sum is 140 and the start offset 40.
						while (distOnMap < sizeOfMapRect && cLinkIndex > 0)
						{
							cLinkIndex--;
							cLinkID = junction.m_coveredLinksList.m_linksIDsArr[cLinkIndex];
							if (!m_repository.isSegmentAvailable(cLinkID))
							{
								break;
							}
							distOnMap += m_repository.calcSegmentLength(cLinkID);
						}

						// Only the links before the participant link are added here; participant
						// links are added by the loop below.
						for (int i = cLinkIndex; i < pLinkIndex; i++)
						{
							m_linksToMap.addElement(junction.m_coveredLinksList.m_linksIDsArr[i]);
						}
						ret[0] = distOnMap - sizeOfMapRect;
					}
				}
			}

			if (!endsAtDestination)
			{
				// The first junction contributes only its participant links; each later junction
				// adds its covered links and then its participant links, and stops at the
				// destination.
				for (Junction j = junction; j != null && j.m_isValid; j = j.m_nextJunction)
				{
					if (j != junction)
					{
						for (int i = j.m_coveredLinksList.m_numActualLinks, k = 0; k < i; k++)
						{
							m_linksToMap.addElement(j.m_coveredLinksList.m_linksIDsArr[k]);
						}

						if (j.m_junctionType == Junction.JT_DESTINATION)
						{
							int destPosOnSeg = m_repository.checkDestinationPositionOnLink(j.m_firstParticipentLink.m_linkID);
							ret[1] = destPosOnSeg + sizeOfMapRect;
							m_linksToMap.addElement(j.m_firstParticipentLink.m_linkID);
							endsAtDestination = true;
						}
					}

					for (int i = j.m_participantLinksList.m_numActualLinks, k = 0; k < i; k++)
					{
						m_linksToMap.addElement(j.m_participantLinksList.m_linksIDsArr[k]);
					}
				}
			}

			sizeOfMapRect = InstUtil.getMapMargins(junction);
			if (!endsAtDestination && m_linksToMap.m_numActualLinks > 0)
			{
				int cLinkID = m_linksToMap.m_linksIDsArr[m_linksToMap.m_numActualLinks - 1];
				if (m_repository.isSegmentAvailable(cLinkID))
				{
					int distOnMap = m_repository.calcSegmentLength(cLinkID);
					// Extends past the last link until the margin is covered: a last link of 70
					// and a next link of 50 with margin 100 give a sum of 120 and an end offset of
					// 50 - 20 = 30 on the added link.
					while (distOnMap < sizeOfMapRect)
					{
						int tLinkID = m_repository.getNextLink(cLinkID);
						if (!m_repository.isSegmentAvailable(tLinkID))
						{
							break;
						}
						cLinkID = tLinkID;
						distOnMap += m_repository.calcSegmentLength(cLinkID);
						m_linksToMap.addElement(cLinkID);
					}
					ret[1] = m_repository.calcSegmentLength(cLinkID) - (distOnMap - sizeOfMapRect);
				}
			}

			return ret;
		}

		/// <summary>
		/// Builds the map data of one junction: the links from calcRouteLinksToMap, with drawing
		/// limits on the first and last link, arrow switch points from calcArrowMargins,
		/// destination positions, extra roundabout links, the pivot, the map angle and the first
		/// route link to show.
		/// </summary>
		private void calculateMapAction(Junction junction, MapActionData maData, Pool pool, bool pedestrian)
		{
			m_linksToMap.reset();
			int[] pos = calcRouteLinksToMap(junction, pool);

			// Drivers get half the map margin before and after the junction for the arrow;
			// pedestrians get the fixed InstConf distances.
			int dist1 = InstUtil.getMapMargins(junction) / 2;
			int dist2 = dist1;
			if (pedestrian)
			{
				dist1 = InstConf.PED_BEFORE_DIST;
				dist2 = InstConf.PED_AFTER_DIST;
			}
			int[] arrowMargins = calcArrowMargins(junction, pool, dist1, dist2);

			int size = m_linksToMap.m_numActualLinks;
			for (int i = 0; i < size; i++)
			{
				int linkID = m_linksToMap.m_linksIDsArr[i];
				LinkToMap link = new LinkToMap();
				link.m_linkID = linkID;
				link.m_type = Segment.IMAGE_ROAD;
				if (i == 0)
				{
					link.m_mapStart = (short)pos[0];
				}
				if (i == size - 1)
				{
					link.m_mapEnd = (short)pos[1];
				}
				if (link.m_linkID == arrowMargins[0])
				{
					link.m_firstSwitchPos = (short)arrowMargins[1];
					link.m_firstSwitchType = Segment.IMAGE_ROAD;
				}
				if (link.m_linkID == arrowMargins[2])
				{
					link.m_secondSwitchPos = (short)arrowMargins[3];
					// The arrow ends in a destination marker on the destination link and in an
					// arrow head everywhere else.
					if (m_repository.isDestinationLink(link.m_linkID))
					{
						link.m_secondSwitchType = Segment.IMAGE_DESTINATION;
					}
					else
					{
						link.m_secondSwitchType = Segment.IMAGE_ARROW;
					}
				}

				short destPos = calcDestPos(pool, link.m_linkID);
				if (destPos >= 0)
				{
					link.m_destPos = destPos;
				}

				maData.add(link);
			}

			for (Junction j = junction; j != null && j.m_isValid; j = j.m_nextJunction)
			{
				if (j.m_junctionType == Junction.JT_ROUNDABOUT)
				{
					calcAdditionalRoundaboutLinksToMap(j, maData, pool);
				}
			}

			// When the pivot can't be computed, the pivot fields of maData are left as they were.
			int[] pivot = calcMapPivot(junction, pool);
			if (null != pivot)
			{
				maData.m_xPivot = pivot[0];
				maData.m_yPivot = pivot[1];
			}

			int angle = calcMapAngle(junction, pool);
			maData.m_mapAngle = angle;

			int tNumLinks = junction.m_coveredLinksList.m_numActualLinks - 1;
			int tDistance = 0;
			int tLinkID = 0;
			// Walks back from the last covered link, adding available segment lengths until
			// MAN_MAP_ROUTE_DISTANCE is reached; the loop never adds index 0, which is the result
			// when the distance isn't reached.
			for (; tNumLinks > 0; tNumLinks--)
			{
				tLinkID = junction.m_coveredLinksList.m_linksIDsArr[tNumLinks];
				if (m_repository.isSegmentAvailable(tLinkID))
				{
					tDistance += m_repository.calcSegmentLength(tLinkID);
					if (tDistance >= InstConf.MAN_MAP_ROUTE_DISTANCE)
					{
						break;
					}
				}
			}

			maData.m_firstLinkOnRoute = junction.m_coveredLinksList.m_linksIDsArr[tNumLinks];
		}

		/// <summary>
		/// Adds the rest of a roundabout ring to the map. It starts from the last participant link
		/// that is a roundabout segment and follows accessible, physically connected roundabout
		/// successors, adding each link not yet in maData. It stops when the next ring link is
		/// already present, when there is no ring successor, when a link read fails, or when a link
		/// has fewer than NORMAL_NUM_SUCCESSORS successors.
		/// </summary>
		private void calcAdditionalRoundaboutLinksToMap(Junction junction, MapActionData maData, Pool pool)
		{
			if (junction.m_junctionType != Junction.JT_ROUNDABOUT)
			{
				return;
			}

			int tLinkIndex = junction.m_participantLinksList.m_numActualLinks - 1;
			for (; tLinkIndex >= 0; tLinkIndex--)
			{
				if (m_repository.getSegmentVisualType(junction.m_participantLinksList.m_linksIDsArr[tLinkIndex]) == Segment.VT_ROUNDABOUT)
				{
					break;
				}
			}
			Link tLink = pool.getLink();
			int tResult = m_repository.fillLink(junction.m_participantLinksList.m_linksIDsArr[tLinkIndex], tLink);
			bool tFound = false;
			bool tSuccess = true;
			while (tResult == RepositoryError.SUCCESS && (!tFound && tSuccess))
			{ // getting nulls...
				tSuccess = false;
				if (tLink.m_numSuccessors < InstConf.NORMAL_NUM_SUCCESSORS)
				{
					break;
				}
				for (int i = 0; i < tLink.m_numSuccessors; i++)
				{
					if (tLink.m_isPhysicallyConnected[i] && tLink.m_isAccessible[i])
					{
						tSuccess = m_repository.getSegmentVisualType(tLink.m_successors[i]) == Segment.VT_ROUNDABOUT;
						if (tSuccess)
						{
							if (!maData.contains(tLink.m_successors[i]))
							{
								LinkToMap link = new LinkToMap();
								link.m_linkID = tLink.m_successors[i];
								link.m_type = Segment.IMAGE_ROAD;

								short destPos = calcDestPos(pool, link.m_linkID);
								if (destPos >= 0)
								{
									link.m_destPos = destPos;
								}

								maData.add(link);
								tResult = m_repository.fillLink(tLink.m_successors[i], tLink);
								break;
							}
							tFound = true;
							break;
						}
					}
				}
			}
			pool.returnLinkToPool(tLink);
		}

		/// <summary>
		/// Returns where the destination lies on the link, or -1 when it isn't on it. For the
		/// reverse of destination link 1 the position is measured from the other end, so length 200
		/// and position 50 give 150.
		/// </summary>
		private short calcDestPos(Pool pool, int linkID)
		{
			short ret = -1;
			if (m_repository.getDestinationLinkID1() == linkID)
			{
				ret = (short)m_repository.getDestinationPositionOnLink1();
			}
			else if (m_repository.getDestinationLinkID2() == linkID)
			{
				ret = (short)m_repository.getDestinationPositionOnLink2();
			}
			else if (m_repository.getDestinationLinkID1() == - linkID)
			{
				ret = (short)(m_repository.calcSegmentLength(linkID) - m_repository.getDestinationPositionOnLink1());
			}
			return ret;
		}

		/// <summary>
		/// Returns the arrow as {start link, offset on it, end link, offset on it}. The start walks
		/// back from the first participant link until beforeDistance is covered, and the end is the
		/// destination point or the point afterDistance past the last participant link.
		/// </summary>
		private int[] calcArrowMargins(Junction junction, Pool pool, int beforeDistance, int afterDistance)
		{
			int[] ret = new int[4];

			bool endsAtDestination = false;
			int linkIDIndex = junction.m_coveredLinksList.indexOfLinkInArray(junction.m_firstParticipentLink.m_linkID);
			int tDistance = 0;
			int tLinkID = junction.m_coveredLinksList.m_linksIDsArr[linkIDIndex];
			// At a destination junction the start walk counts only the distance up to the
			// destination on the first link, not the whole link.
			tDistance = junction.m_junctionType == Junction.JT_DESTINATION ? m_repository.checkDestinationPositionOnLink(tLinkID) : m_repository.calcSegmentLength(tLinkID);
			while (tDistance < beforeDistance && linkIDIndex > 0)
			{ // Maybe should change the loop structure...
				linkIDIndex--;
				tLinkID = junction.m_coveredLinksList.m_linksIDsArr[linkIDIndex];
				tDistance += m_repository.calcSegmentLength(tLinkID);
			}
			ret[0] = tLinkID;
			ret[1] = tDistance - beforeDistance;

			if (junction.m_junctionType == Junction.JT_DESTINATION)
			{
				int destPosOnSeg = m_repository.checkDestinationPositionOnLink(junction.m_firstParticipentLink.m_linkID);
				ret[2] = junction.m_firstParticipentLink.m_linkID;
				ret[3] = destPosOnSeg;
				endsAtDestination = true;
			}

			if (!endsAtDestination)
			{
				Junction j = junction;
				int tLastLinkID = 0;
				// Only the type of the last junction in the chain decides whether the arrow ends
				// at the destination, since each pass overwrites the flag.
				for (; j != null && j.m_isValid; j = j.m_nextJunction)
				{
					tLastLinkID = j.m_lastParticipentLink.m_linkID;
					if (j.m_junctionType == Junction.JT_DESTINATION)
					{
						endsAtDestination = true;
					}
					else
					{
						endsAtDestination = false;
					}
				}

				if (endsAtDestination)
				{
					ret[2] = tLastLinkID;

					if (m_repository.isDestinationLink(tLastLinkID))
					{
						ret[3] = m_repository.checkDestinationPositionOnLink(tLastLinkID);
					}
				}
				else
				{
					int tNextLinkID = m_repository.getNextLink(tLastLinkID);
					int tSectLen = m_repository.calcSegmentLength(tLastLinkID);
					int tCount = tSectLen;
					// Walks forward until afterDistance is covered or the next segment is
					// unavailable: a last link of 30 and a next link of 40 with afterDistance 50
					// give a total of 70 and an end offset of 40 - 20 = 20.
					while (tCount < afterDistance)
					{
						if (!m_repository.isSegmentAvailable(tNextLinkID))
						{
							break;
						}
						tSectLen = m_repository.calcSegmentLength(tNextLinkID);
						tCount += tSectLen;
						tLastLinkID = tNextLinkID;
						tNextLinkID = m_repository.getNextLink(tNextLinkID);
					}

					ret[2] = tLastLinkID;
					ret[3] = tSectLen - (tCount - afterDistance);
				}
			}
			return ret;
		}

		/// <summary>
		/// Computes the map centre as the average of one point per junction: the destination point,
		/// the average of the roundabout ring points, or the average end point of every participant
		/// link but the last. Any failed segment read returns null.
		/// </summary>
		private int[] calcMapPivot(Junction junction, Pool pool)
		{
			int[] ret = null;
			Segment workingSeg = pool.getSegment();
			int xPivot = 0;
			int yPivot = 0;
			int junctionCount = 0;
			bool failure = false;
			// A continue inside this for loop still runs the increment, so a destination junction
			// is counted in junctionCount.
			for (Junction j = junction; j != null && j.m_isValid; junctionCount++, j = j.m_nextJunction)
			{
				int xSegPivot = 0;
				int ySegPivot = 0;
				if (j.m_junctionType == Junction.JT_DESTINATION)
				{
					int destLink = j.m_firstParticipentLink.m_linkID;
					if (m_repository.fillSegment(destLink, workingSeg) == RepositoryError.SUCCESS)
					{
						int destPos = m_repository.checkDestinationPositionOnLink(destLink);
						int[] pos = TopologyUtil.getPositionFromLinkDistance(workingSeg, destLink > 0, destPos);
						if (null == pos)
						{
							continue;
						}
						xPivot += pos[0];
						yPivot += pos[1];
						continue; // calculate only one time and use it
					}
					else
					{
						failure = true;
						break;
					}
				}

				if (j.m_junctionType == Junction.JT_ROUNDABOUT)
				{
					int junctionPointsCount = 0;
					int tLinkID;
					for (int i = 0; i < j.m_participantLinksList.m_numActualLinks; i++)
					{
						tLinkID = j.m_participantLinksList.m_linksIDsArr[i];
						if (m_repository.fillSegment(tLinkID, workingSeg) == RepositoryError.SUCCESS)
						{
							if (workingSeg.m_visualType == Segment.VT_ROUNDABOUT)
							{
								// A positive ID is driven toward the end of the polyline and a
								// negative one toward its start, so the point where the link
								// leaves is taken from that end.
								if (tLinkID > 0)
								{
									xSegPivot += workingSeg.m_xPoints[workingSeg.m_nPoints - 1];
									ySegPivot += workingSeg.m_yPoints[workingSeg.m_nPoints - 1];
								}
								else
								{
									xSegPivot += workingSeg.m_xPoints[0];
									ySegPivot += workingSeg.m_yPoints[0];
								}
								junctionPointsCount++;
							}
						}
						else
						{
							failure = true;
							break;
						}
					}
					if (failure)
					{
						break;
					}
					Link tLink = pool.getLink();
					int tResult = m_repository.fillLink(j.m_participantLinksList.m_linksIDsArr[j.m_participantLinksList.m_numActualLinks - 2], tLink);
					// After the participant links, the ring is followed through accessible
					// roundabout successors until MAX_ROUNDABOUTS_POINTS points are collected, a
					// successor can't be found, or the walk comes back to a participant link.
					for (; tResult == RepositoryError.SUCCESS && junctionPointsCount < InstConf.MAX_ROUNDABOUTS_POINTS; junctionPointsCount++)
					{
						bool tFound = false;
						for (int i = 0; i < tLink.m_numSuccessors; i++)
						{
							if (tLink.m_isPhysicallyConnected[i] && tLink.m_isAccessible[i])
							{
								tResult = m_repository.fillSegment(tLink.m_successors[i], workingSeg);
								if (tResult == RepositoryError.SUCCESS && workingSeg.m_visualType == Segment.VT_ROUNDABOUT)
								{
									tFound = true;
									tResult = m_repository.fillLink(tLink.m_successors[i], tLink);
									break;
								}
							}
						}
						if (!(tResult == RepositoryError.SUCCESS && tFound && !j.m_participantLinksList.isLinkIdInArray(tLink.m_linkID)))
						{
							break;
						}
						if (tLink.m_linkID > 0)
						{
							xSegPivot += workingSeg.m_xPoints[workingSeg.m_nPoints - 1];
							ySegPivot += workingSeg.m_yPoints[workingSeg.m_nPoints - 1];
						}
						else
						{
							xSegPivot += workingSeg.m_xPoints[0];
							ySegPivot += workingSeg.m_yPoints[0];
						}
					}
					xPivot += (xSegPivot / junctionPointsCount);
					yPivot += (ySegPivot / junctionPointsCount);

					pool.returnLinkToPool(tLink);
				}
				else
				{
					for (int i = j.m_participantLinksList.m_numActualLinks - 2; i >= 0; i--)
					{
						int tLinkID = j.m_participantLinksList.m_linksIDsArr[i];
						if (m_repository.fillSegment(tLinkID, workingSeg) == RepositoryError.SUCCESS)
						{
							if (tLinkID > 0)
							{
								xSegPivot += workingSeg.m_xPoints[workingSeg.m_nPoints - 1];
								ySegPivot += workingSeg.m_yPoints[workingSeg.m_nPoints - 1];
							}
							else
							{
								xSegPivot += workingSeg.m_xPoints[0];
								ySegPivot += workingSeg.m_yPoints[0];
							}
						}
						else
						{
							failure = true;
							break;
						}
					}
					if (failure)
					{
						break;
					}
					// Averages the end points of all participant links but the last: two links
					// ending at (10,20) and (30,40) give (20,30).
					xPivot += (xSegPivot / (j.m_participantLinksList.m_numActualLinks - 1));
					yPivot += (ySegPivot / (j.m_participantLinksList.m_numActualLinks - 1));
				}
			}
			if (!failure)
			{
				ret = new int[2];
				ret[0] = xPivot / junctionCount;
				ret[1] = yPivot / junctionCount;
			}

			pool.returnSegmentToPool(workingSeg);

			return ret;
		}

		private int calcMapAngle(Junction junction, Pool pool)
		{
			int ret = 0;
			Segment workingSeg = pool.getSegment();
			int tLinkID = junction.m_firstParticipentLink.m_linkID;
			int tResult = m_repository.fillSegment(tLinkID, workingSeg);
			if (tResult == RepositoryError.SUCCESS)
			{
				int tPos1 = 0;
				int tPos2 = 0;
				bool tLastDirection = true;
				if (tLinkID > 0)
				{
					tLastDirection = false;
					tPos2 = workingSeg.m_nPoints - 1;
				}

				tPos1 = GeomUtils.distanceOnPolyline(workingSeg.m_xPoints, workingSeg.m_yPoints, workingSeg.m_nPoints, InstUtil.getMapMargins(junction), tLastDirection);
				// A negative result means the polyline is shorter than the margin, so the far end
				// of the segment is used instead.
				if (tPos1 < 0)
				{
					if (tLastDirection)
					{
						tPos1 = workingSeg.m_nPoints - 1;
					}
					else
					{
						tPos1 = 0;
					}
				}

				ret = GeomUtils.calculateAzimuth(workingSeg.m_xPoints[tPos1], workingSeg.m_yPoints[tPos1], workingSeg.m_xPoints[tPos2], workingSeg.m_yPoints[tPos2]);
			}

			pool.returnSegmentToPool(workingSeg);

			return ret;
		}

		/// <summary> Ensure that an instruction has a certain capacity of actions.
		/// 
		/// </summary>
		/// <param name="inst"> the instruction to check
		/// </param>
		/// <param name="capacity"> the wanted capacity
		/// </param>
		private void ensureInstCapacity(Instruction inst, int capacity)
		{
			// Grows whenever the array isn't strictly larger than capacity, to capacity + 5 slots,
			// keeping the existing Action objects and filling the rest with new ones; an array of
			// 6 with capacity 6 becomes 11. Every slot holds an object, so writers can index into
			// it directly.
			if (inst.m_actions.Length <= capacity)
			{
				Action[] tActions = new Action[capacity + 5];
				for (int i = 0; i < tActions.Length; i++)
				{
					if (i < inst.m_actions.Length)
					{
						tActions[i] = inst.m_actions[i];
					}
					else
					{
						tActions[i] = new Action();
					}
				}

				inst.m_actions = tActions;
			}

		}

		/// <summary>
		/// Sets how far ahead a composite scan may look: highway levels 1 to 3, main roads of level
		/// 4 and streets each have their own distance, and a highway bifurcation adds
		/// BIFURCATION_EXTRA_EXIT_DIST on top.
		/// </summary>
		private int getCompositeDistance(Junction junction)
		{
			int compDist = 0;

			if (junction.m_roadLevel == Segment.HIGHWAY_LEVEL1 || junction.m_roadLevel == Segment.HIGHWAY_LEVEL2 || junction.m_roadLevel == Segment.HIGHWAY_LEVEL3)
			{
				compDist = InstConf.HIGHWAY_COMPOSITE_DIST;
			}
			else if (junction.m_roadLevel == Segment.MAJOR_ROAD_LEVEL4)
			{
				compDist = InstConf.MAIN_ROAD_COMPOSITE_DIST;
			}
			else
			{
				compDist = InstConf.STREET_COMPOSITE_DIST;
			}

			if (InstUtil.isHighwayBifurcation(junction))
			{
				compDist += InstConf.BIFURCATION_EXTRA_EXIT_DIST;
			}

			return compDist;
		}

		/// <summary> Checks if the GPS location returned from the LC Module is valid or not.
		/// 
		/// </summary>
		/// <param name="lcResult">
		/// </param>
		/// <returns> true iff location is valid
		/// </returns>
		private bool isLocationValid(LCResult lcResult)
		{
			// A position is usable when it is OK or when operational data is still needed; any
			// other status makes the builders return -2 or null.
			return (lcResult.m_status == LCResult.LCSTATUS_OK) || (lcResult.m_status == LCResult.LCSTATUS_OPERATIONAL_DATA_NEEDED);
		}

		public virtual Instruction[] buildItinerary(bool pedestrian)
		{
			// Starts one unit into the origin link; any exception gives null rather than a partial
			// list.
			try
			{
				LCResult curPos = new LCResult();
				generateLCResult(m_repository.getOriginLinkID(), curPos, 1);
				return buildItineraryFromPoint(curPos, pedestrian);
			}
			catch (System.Exception)
			{
			}
			return null;
		}

		public virtual Instruction[] buildItineraryFromPoint(LCResult startPos, bool pedestrian)
		{
			// Builds every instruction from startPos to the end of the route by building one
			// instruction, moving the position to where it stops covering the route and repeating.
			// An invalid start gives null, and an empty array comes back when no instruction could
			// be built.
			try
			{
				Instruction[] retVal = null;
				ArrayList instructions;
				Instruction emptyInstruction, nextInstruction;
				LCResult curPos;
				Link lastLink;
				int result, lastOffset;

				// work with a copy
				curPos = new LCResult();
				// Works on a copy so that the caller's position isn't moved.
				curPos.copy(startPos);

				if (isLocationValid(curPos))
				{
					instructions = new ArrayList();
					emptyInstruction = new Instruction();
					lastLink = m_linkPool.getLink();

					result = Junction.ST_CREATED;

					while (result == Junction.ST_CREATED)
					{
						nextInstruction = new Instruction();

						// Itinerary instructions hold only text, icon and destination actions, in
						// metric units and without composites; emptyInstruction is the same
						// untouched object every time.
						result = buildNewInstruction(curPos, Instruction.NT_TEXT | Instruction.NT_ICON | Instruction.NT_DESTINATION, nextInstruction, emptyInstruction, true, false, m_repository.isRightDrivingSide(), pedestrian);

						// A dummy instruction ends the list and is not added to it.
						if (nextInstruction.m_isDummyInstruction)
						{
							break;
						}

						if (result == Junction.ST_CREATED)
						{
							instructions.Add(nextInstruction);
						}

						// The walk continues only when the last covered link can be read and is a
						// full link; otherwise it stops here.
						if (nextInstruction.m_numCoveredLinks > 0 && m_repository.fillLink(nextInstruction.m_coveredLinks[nextInstruction.m_numCoveredLinks - 1],lastLink) == RepositoryError.SUCCESS && lastLink.m_isFullLink)
						{
							lastOffset = nextInstruction.m_distOnLastCoveredLink;
							// When the instruction stops partway along its last link, the next one
							// starts at that cut; otherwise it starts one unit into the following
							// link.
							if (lastOffset != -1 && lastOffset < m_repository.calcSegmentLength(nextInstruction.m_coveredLinks[nextInstruction.m_numCoveredLinks - 1]))
							{
								generateLCResult(lastLink.m_linkID, curPos, lastOffset);
							}
							else
							{
								generateLCResult(lastLink.m_nextLink, curPos, 1);
							}
						}
						else
						{
							break;
						}
					}

					// convert list to arrays
					int instructionCount = instructions.Count;

					retVal = new Instruction[instructionCount];
					for (int i = 0; i < instructionCount; i++)
					{
						retVal[i] = (Instruction) instructions[i];
					}
					m_linkPool.returnLinkToPool(lastLink);
				}

				return retVal;

			}
			catch(System.Exception)
			{
			}
			return null;
		}

		/// <summary> Fills a given LCResult object with the values.
		/// 
		/// </summary>
		/// <param name="linkID">
		/// </param>
		/// <param name="emptyLCR">
		/// </param>
		/// <param name="distOnLink">
		/// </param>
		private void generateLCResult(int linkID, LCResult emptyLCR, int distOnLink)
		{
			// Sets only the status, link and distance on link, so other fields such as the
			// distance to destination keep their previous values.
			emptyLCR.m_status = LCResult.LCSTATUS_OK;
			emptyLCR.m_linkID = linkID;
			emptyLCR.m_distanceOnLink = distOnLink;
		}

		/// <summary>
		/// Adds all action kinds in a fixed order: map, manoeuvre icons, names-based text, sound
		/// and shields, speed cameras, then destination. The running index is threaded through each
		/// step, and six slots are reserved up front.
		/// </summary>
		private void addActions(Junction junction, int actionMask, Instruction emptyInst, Pool pool, InstActionsInfo actionsInfo, bool isMetric, bool isRightDriveSide, bool pedestrian, LCResult curPos)
		{
			int actionIndex = 0;
			ensureInstCapacity(emptyInst, 6);

			actionIndex = addMapAction(junction, actionMask, emptyInst, pool, actionIndex, pedestrian);
			actionIndex = handleManeuverIconAction(junction, actionMask, emptyInst, isRightDriveSide, actionIndex);
			actionIndex = addNamesBasedActions(junction, actionMask, emptyInst, pool, actionsInfo, isMetric, actionIndex, pedestrian);
			actionIndex = handleSpeedCameraActions(junction, actionMask, emptyInst, actionIndex, pool, isMetric, curPos);
			handleDestination(emptyInst, actionIndex, actionMask, junction);
		}

		/// <summary>
		/// Adds one manoeuvre icon per valid junction, triggered at the junction's coverage start
		/// but never below MIN_DIST_TO_DEST; roundabouts also carry their exit number.
		/// </summary>
		private int handleManeuverIconAction(Junction junction, int actionMask, Instruction emptyInst, bool isRightDriveSide, int actionIndex)
		{
			if ((actionMask & Instruction.NT_ICON) != 0)
			{
				for (Junction junc = junction; junc != null && junc.m_isValid; junc = junc.m_nextJunction)
				{
					int iconCode = junc.calcIconCode(isRightDriveSide, m_nDestinationSide);
					ensureInstCapacity(emptyInst, actionIndex + 1);

					int distToDest = junc.m_startCoverageDistance;
					distToDest = distToDest < InstConf.MIN_DIST_TO_DEST ? InstConf.MIN_DIST_TO_DEST : distToDest;

					int raExitNumber = junc.m_junctionType == Junction.JT_ROUNDABOUT ? junc.m_direction : -1;

					addMapIconAction(emptyInst, iconCode, distToDest, actionIndex, raExitNumber, junc.m_junctionDistance);
					actionIndex++;
				}
			}

			return actionIndex;
		}

		/// <summary>
		/// Adds a map action for the first junction only, unless SWITCH_COMPOSITE_MAPS allows one
		/// per junction of the composite.
		/// </summary>
		private int addMapAction(Junction junction, int actionMask, Instruction emptyInst, Pool pool, int actionIndex, bool pedestrian)
		{
			if ((actionMask & Instruction.NT_MAP) != 0)
			{
				for (Junction junc = junction; junc != null && junc.m_isValid; junc = junc.m_nextJunction)
				{
					ensureInstCapacity(emptyInst, actionIndex + 1);
					emptyInst.m_actions[actionIndex].m_actionType = Action.MAP;
					calculateMapAction(junc, emptyInst.m_actions[actionIndex].m_maData, pool, pedestrian);
					int dist = junc.m_startCoverageDistance;
					dist = dist < InstConf.MIN_DIST_TO_DEST ? InstConf.MIN_DIST_TO_DEST : dist;
					emptyInst.m_actions[actionIndex].m_distToDest = dist;
					emptyInst.m_actions[actionIndex].m_juncDistToDest = junc.m_junctionDistance;
					actionIndex++;
					emptyInst.m_numActions++;
					if (!InstConf.SWITCH_COMPOSITE_MAPS)
					{
						break;
					}
				}
			}
			return actionIndex;
		}

		/// <summary>
		/// Adds a destination action for the first destination junction in the chain, if there is
		/// one and the mask asks for it.
		/// </summary>
		internal virtual int handleDestination(Instruction emptyInst, int actionIndex, int actionMask, Junction junction)
		{
			Junction tmpJunc = null;

			if ((actionMask & Instruction.NT_DESTINATION) != 0)
			{
				tmpJunc = junction;
				while (tmpJunc != null && tmpJunc.m_isValid)
				{
					if (tmpJunc.m_junctionType == Junction.JT_DESTINATION)
					{
						actionIndex = addDestinationAction(emptyInst, actionIndex, tmpJunc.m_junctionDistance);

						break;
					}

					tmpJunc = tmpJunc.m_nextJunction;
				}
			}

			return actionIndex;
		}

		/// <summary>
		/// For each junction, resets the shared action info, collects names by road type and adds
		/// the text, sound and shield actions the mask asks for. Two working segments are reused
		/// for every junction and returned to the pool at the end.
		/// </summary>
		private int addNamesBasedActions(Junction junction, int actionMask, Instruction emptyInst, Pool pool, InstActionsInfo actionsInfo, bool isMetric, int actionIndex, bool pedestrian)
		{
			Junction junc;
			int juncCounter = 0;
			int startCoverageDist = 0; // show only if there is enough space
			bool isCurrJuncFirst = true;

			// Stays -1 for the first junction, whose sounds start at its own coverage start; each
			// later junction's sounds may start right after the previous junction point, so a
			// first junction at 1200 opens the second one's sound window at 1200.
			int startCoverageDistForExitSound = -1;


			Segment signLayerWorkSeg = pool.getSegment();
			Segment streetLayerWorkSeg = pool.getSegment();

			m_shouldMergeSound = false;

			for (junc = junction; junc != null && junc.m_isValid; junc = junc.m_nextJunction)
			{
				juncCounter++;
				isCurrJuncFirst = junc == junction;
				startCoverageDist = junc.m_startCoverageDistance;

				startCoverageDist = startCoverageDist < InstConf.MIN_DIST_TO_DEST ? InstConf.MIN_DIST_TO_DEST : startCoverageDist;

				actionsInfo.reset();

				// Junctions involving highways read sign-layer names first, while normal-to-normal
				// junctions use street-layer names directly.
				switch (junc.m_roadTypes)
				{
					case Junction.RT_NORMAL_TO_HIGHWAY:

						calcActInfoN2HJct(actionMask, junc, actionsInfo, signLayerWorkSeg, streetLayerWorkSeg, pool);

						break;
					case Junction.RT_HIGHWAY_TO_NORMAL:

						calcActInfoH2NJct(actionMask, junc, actionsInfo, signLayerWorkSeg, streetLayerWorkSeg, pool);

						break;
					case Junction.RT_HIGHWAY_TO_HIGHWAY:

						calcActInfoH2HJct(actionMask, junc, actionsInfo, signLayerWorkSeg, streetLayerWorkSeg, pool);

						break;
					default:

						calcActInfoBasedStreetLayerNames(actionMask, junc, actionsInfo, streetLayerWorkSeg, pool);

						break;
				}

				if ((actionMask & Instruction.NT_TEXT) != 0)
				{
					actionIndex = handleTextAction(emptyInst, actionsInfo, startCoverageDist, actionIndex, junc.m_junctionDistance, junc.m_junctionType, pedestrian);
				}

				if ((actionMask & Instruction.NT_SOUND_FIRST) != 0)
				{
					int tmpStartCoverageDist = startCoverageDistForExitSound != -1 ? startCoverageDistForExitSound : junc.m_startCoverageDistance;
					actionIndex = handleSoundsAction(emptyInst, actionIndex, isMetric, actionsInfo, isCurrJuncFirst, tmpStartCoverageDist, juncCounter, junc, pedestrian);
				}

				if ((actionMask & Instruction.NT_TOWARDS_ROUTE) != 0)
				{
					// Only junctions after the first get an empty shield action when they have no
					// shield of their own.
					bool shouldAddEmptyShieldAction = juncCounter > 1;
					actionIndex = addShieldAction(emptyInst, actionsInfo, startCoverageDist, actionIndex, shouldAddEmptyShieldAction, junc.m_junctionDistance);
				}

				startCoverageDistForExitSound = junc.m_junctionDistance;
			}
			pool.returnSegmentToPool(signLayerWorkSeg);
			pool.returnSegmentToPool(streetLayerWorkSeg);

			return actionIndex;
		}

		/// <summary>
		/// Looks up speed cameras between the first junction's coverage start and the last
		/// junction's end distance, and pulls the end back by 800 when the last junction is a
		/// bifurcation. Alerts count from whichever is smaller, the coverage start or the current
		/// distance to destination.
		/// </summary>
		private int handleSpeedCameraActions(Junction junction, int actionMask, Instruction inst, int actionIndex, Pool pool, bool isMetric, LCResult curPos)
		{
			if ((actionMask & Instruction.NT_SOUND_FIRST) != 0)
			{
				Junction junc = junction;

				if (junction.m_coveredLinksList.m_numActualLinks > 0)
				{
					for (; junc.m_nextJunction != null && junc.m_nextJunction.m_isValid; junc = junc.m_nextJunction)
					{
					}
					int startRange = junction.m_startCoverageDistance;
					int endRange = junc.m_endDistance;
					if (junc.m_junctionType == Junction.JT_BIFURCATION)
					{
						endRange -= SC_FIRST_ALERT_DISTANCE;
					}
					actionIndex = addSpeedCameraActionsInRange(startRange, endRange, System.Math.Min(junction.m_startCoverageDistance, curPos.m_distanceToDestination), inst, actionIndex, isMetric, junction.m_junctionDistance);
				}
			}

			return actionIndex;
		}

		/// <summary>
		/// Adds the alerts for each camera in range, measuring the room for alerts from alertFrom,
		/// which is the start point for the first camera and the previous camera for later ones. In
		/// exact mode, with alertFrom 1500 and a camera at 600, there are 900 units of room, giving
		/// an 800 alert at 1400 and a 100 alert at 700.
		/// </summary>
		private int addSpeedCameraActionsInRange(int scStartRange, int scEndRange, int alertFrom, Instruction inst, int actionIndex, bool isMetric, int juncDistToDest)
		{
			SpeedCamEvent tSpeedCamEvent;
			int alertOn;
			SpeedCamEvent[] scArr = m_repository.getSpeedCamArrayByRange(scStartRange, scEndRange);

			if (scArr != null)
			{
				for (int i = 0; i < scArr.Length; i++)
				{
					tSpeedCamEvent = scArr[i];
					int secondKey = tSpeedCamEvent.getEventSoundKey(true, isMetric);
					int firstKey = tSpeedCamEvent.getEventSoundKey(false, isMetric);

					ensureInstCapacity(inst, actionIndex + 2);

					alertOn = alertFrom - tSpeedCamEvent.m_distToDest;

					// Without exact positions each camera gets one generic alert at the largest
					// step that fits: with 500 units of room the step is 400.
					if (Params.DontUseExactSpeedCamPosition)
					{
						if (alertOn >= SC_THIRD_ALERT_DISTANCE)
						{
							int addDist = 0;
							if (alertOn >= SC_FIRST_ALERT_DISTANCE)
							{
								addDist = SC_FIRST_ALERT_DISTANCE;
							}
							else if (alertOn >= SC_SECOND_ALERT_DISTANCE)
							{
								addDist = SC_SECOND_ALERT_DISTANCE;
							}
							else if (alertOn >= SC_THIRD_ALERT_DISTANCE)
							{
								addDist = SC_THIRD_ALERT_DISTANCE;
							}

							addSpeedCameraAction(inst, Instruction.SC_DONT_USE_EXACT_CAM_POSITION_KEY, tSpeedCamEvent.m_distToDest, addDist, 0, actionIndex, juncDistToDest, alertFrom);

							actionIndex++;
						}
					}
					else
					{
						if (alertOn >= SC_FIRST_ALERT_DISTANCE)
						{
							addSpeedCameraAction(inst, secondKey, tSpeedCamEvent.m_distToDest, SC_FIRST_ALERT_DISTANCE, 1, actionIndex, juncDistToDest, alertFrom);

							actionIndex++;
						}
						else if (alertOn >= SC_SECOND_ALERT_DISTANCE)
						{
							addSpeedCameraAction(inst, firstKey, tSpeedCamEvent.m_distToDest, SC_SECOND_ALERT_DISTANCE, 1, actionIndex, juncDistToDest, alertFrom);

							actionIndex++;
						}
						if (alertOn >= SC_THIRD_ALERT_DISTANCE)
						{
							addSpeedCameraAction(inst, Instruction.SC_NOW_KEY, tSpeedCamEvent.m_distToDest, SC_THIRD_ALERT_DISTANCE, 0, actionIndex, juncDistToDest, alertFrom);

							actionIndex++;
						}
					}

					// The next camera's alerts are measured from this camera, so they never sound
					// before it.
					alertFrom = tSpeedCamEvent.m_distToDest;
				}
			}

			return actionIndex;
		}

		/// <summary>
		/// The alert is triggered at the camera distance plus distToCamera, and its play window
		/// runs down to SC_RANGE_EXTRA_DISTANCE below that, never past the camera. With a camera at
		/// 600: an 800 alert triggers at 1400 and may play down to 1200, while a 100 alert at 700
		/// may play only down to 600.
		/// </summary>
		private void addSpeedCameraAction(Instruction inst, int soundKey, int cameraDistToDest, int distToCamera, int priority, int index, int juncDistToDest, int startAllowedRange)
		{
			Action newAction = inst.m_actions[index];

			newAction.m_actionType = Action.SOUND;
			newAction.m_soundType = Action.ST_SPEED_CAMERA;
			newAction.m_distToDest = cameraDistToDest + distToCamera;
			newAction.m_juncDistToDest = juncDistToDest;
			newAction.m_priority = priority;
			newAction.m_soundFiles[newAction.m_numSoundFiles++] = SoundTranslator.getSound(SoundIndexes.SPEED_CAMERA_AHEAD);
			newAction.m_soundFiles[newAction.m_numSoundFiles++] = SoundTranslator.getSound(soundKey);
			newAction.m_startAllowedRange = startAllowedRange;
			newAction.m_endAllowedRange = newAction.m_distToDest - SC_RANGE_EXTRA_DISTANCE;

			inst.m_numActions++;

			if (newAction.m_endAllowedRange < cameraDistToDest)
			{
				newAction.m_endAllowedRange = cameraDistToDest;
			}
		}

		/// <summary>
		/// A valid exit name on the street-layer segment replaces any exit name already taken from
		/// the sign layer.
		/// </summary>
		private void addExitSegName(int actionMask, InstActionsInfo actionsInfo, Segment streetLayerWorkSeg)
		{
			if ((actionMask & Instruction.NT_SOUND_EXIT) != 0)
			{
				Segment.SegName name = streetLayerWorkSeg.getName(Segment.SegName.EXIT);
				if (name != null && name.m_nameOffset != Segment.ILLEGAL_NAME_OFFSET)
				{
					actionsInfo.m_soundExitName = name;
				}
			}
		}

		/// <summary>
		/// Highway to highway: sign names are read from the first participant segment and street
		/// names from the last. A branch route is preferred, then branch text, then towards names,
		/// then street-layer names, and all are treated as an exit. When either segment can't be
		/// read, actionsInfo stays as reset.
		/// </summary>
		private void calcActInfoH2HJct(int actionMask, Junction currJunc, InstActionsInfo actionsInfo, Segment signLayerWorkSeg, Segment streetLayerWorkSeg, Pool pool)
		{
			bool isForward = currJunc.m_firstParticipentLink.m_linkID > 0;

			if (m_repository.fillSegmentWithNames(currJunc.m_firstParticipentLink.m_segID, signLayerWorkSeg) == RepositoryError.SUCCESS && m_repository.fillSegmentWithNames(currJunc.m_lastParticipentLink.m_segID, streetLayerWorkSeg) == RepositoryError.SUCCESS)
			{
				int nameTypesMask = getSegmentSignNamesMask(signLayerWorkSeg);

				int branchRouteType = chooseBranchRouteType(nameTypesMask, isForward);
				int branchTextType = chooseBranchTextType(nameTypesMask, isForward);
				int towardsRouteType = chooseTowardsRouteType(nameTypesMask, isForward);
				int towardsTextType = chooseTowardsTextType(nameTypesMask, isForward);

				if (branchRouteType != Segment.SegName.ILLEGAL)
				{
					calcActInfoBasedBranchRoute(actionMask, signLayerWorkSeg, streetLayerWorkSeg, actionsInfo, branchRouteType, towardsRouteType, towardsTextType, currJunc, true);
				}
				else if (branchTextType != Segment.SegName.ILLEGAL)
				{
					calcActInfoBasedBranchText(actionMask, signLayerWorkSeg, streetLayerWorkSeg, actionsInfo, branchTextType, towardsRouteType, towardsTextType, true);
				}
				else if (towardsRouteType != Segment.SegName.ILLEGAL || towardsTextType != Segment.SegName.ILLEGAL)
				{
					calcActInfoBasedTowards(actionMask, signLayerWorkSeg, streetLayerWorkSeg, actionsInfo, towardsRouteType, towardsTextType, true);
				}
				else
				{
					calcActInfoBasedStreetLayerNames(actionMask, currJunc, actionsInfo, streetLayerWorkSeg, pool);
				}
			}
		}

		/// <summary>
		/// Highway to normal road: same sources as calcActInfoH2HJct, but branch text is preferred
		/// over branch route, and exits are considered.
		/// </summary>
		private void calcActInfoH2NJct(int actionMask, Junction currJunc, InstActionsInfo actionsInfo, Segment signLayerWorkSeg, Segment streetLayerWorkSeg, Pool pool)
		{
			bool isForward = currJunc.m_firstParticipentLink.m_linkID > 0;

			if (m_repository.fillSegmentWithNames(currJunc.m_firstParticipentLink.m_segID, signLayerWorkSeg) == RepositoryError.SUCCESS && m_repository.fillSegmentWithNames(currJunc.m_lastParticipentLink.m_segID, streetLayerWorkSeg) == RepositoryError.SUCCESS)
			{
				int nameTypesMask = getSegmentSignNamesMask(signLayerWorkSeg);

				int branchRouteType = chooseBranchRouteType(nameTypesMask, isForward);
				int branchTextType = chooseBranchTextType(nameTypesMask, isForward);
				int towardsRouteType = chooseTowardsRouteType(nameTypesMask, isForward);
				int towardsTextType = chooseTowardsTextType(nameTypesMask, isForward);

				if (branchTextType != Segment.SegName.ILLEGAL)
				{
					calcActInfoBasedBranchText(actionMask, signLayerWorkSeg, streetLayerWorkSeg, actionsInfo, branchTextType, towardsRouteType, towardsTextType, true);
				}
				else if (branchRouteType != Segment.SegName.ILLEGAL)
				{
					calcActInfoBasedBranchRoute(actionMask, signLayerWorkSeg, streetLayerWorkSeg, actionsInfo, branchRouteType, towardsRouteType, towardsTextType, currJunc, true);
				}
				else if (towardsRouteType != Segment.SegName.ILLEGAL || towardsTextType != Segment.SegName.ILLEGAL)
				{
					calcActInfoBasedTowards(actionMask, signLayerWorkSeg, streetLayerWorkSeg, actionsInfo, towardsRouteType, towardsTextType, true);
				}
				else
				{
					calcActInfoBasedStreetLayerNames(actionMask, currJunc, actionsInfo, streetLayerWorkSeg, pool);
				}
			}
		}

		/// <summary>
		/// Normal road to highway: same preference as calcActInfoH2HJct, but with exits off, so no
		/// exit name is collected.
		/// </summary>
		private void calcActInfoN2HJct(int actionMask, Junction currJunc, InstActionsInfo actionsInfo, Segment signLayerWorkSeg, Segment streetLayerWorkSeg, Pool pool)
		{
			bool isForward = currJunc.m_firstParticipentLink.m_linkID > 0;

			if (m_repository.fillSegmentWithNames(currJunc.m_firstParticipentLink.m_segID, signLayerWorkSeg) == RepositoryError.SUCCESS && m_repository.fillSegmentWithNames(currJunc.m_lastParticipentLink.m_segID, streetLayerWorkSeg) == RepositoryError.SUCCESS)
			{
				int nameTypesMask = getSegmentSignNamesMask(signLayerWorkSeg);

				int branchRouteType = chooseBranchRouteType(nameTypesMask, isForward);
				int branchTextType = chooseBranchTextType(nameTypesMask, isForward);
				int towardsRouteType = chooseTowardsRouteType(nameTypesMask, isForward);
				int towardsTextType = chooseTowardsTextType(nameTypesMask, isForward);

				if (branchRouteType != Segment.SegName.ILLEGAL)
				{
					calcActInfoBasedBranchRoute(actionMask, signLayerWorkSeg, streetLayerWorkSeg, actionsInfo, branchRouteType, towardsRouteType, towardsTextType, currJunc, false);
				}
				else if (branchTextType != Segment.SegName.ILLEGAL)
				{
					calcActInfoBasedBranchText(actionMask, signLayerWorkSeg, streetLayerWorkSeg, actionsInfo, branchTextType, towardsRouteType, towardsTextType, false);
				}
				else if (towardsRouteType != Segment.SegName.ILLEGAL || towardsTextType != Segment.SegName.ILLEGAL)
				{
					calcActInfoBasedTowards(actionMask, signLayerWorkSeg, streetLayerWorkSeg, actionsInfo, towardsRouteType, towardsTextType, false);
				}
				else
				{
					calcActInfoBasedStreetLayerNames(actionMask, currJunc, actionsInfo, streetLayerWorkSeg, pool);
				}
			}
		}

		/// <summary>
		/// Uses the names of the segment that InstUtil picks as the logical name source after the
		/// junction; only for bifurcations does it also check whether the road name stays the same.
		/// </summary>
		private void calcActInfoBasedStreetLayerNames(int actionMask, Junction currJunc, InstActionsInfo actionsInfo, Segment streetLayerWorkSeg, Pool pool)
		{
			// if not branch node, point distance 0: fill with street name

			int streetNameSegID = InstUtil.getLogicNameSegID(currJunc.m_lastParticipentLink, m_repository);
			if (streetNameSegID > 0 && m_repository.fillSegmentWithNames(streetNameSegID, streetLayerWorkSeg) == RepositoryError.SUCCESS)
			{
				calcActInfoBasedOnAGivenSegment(actionMask, currJunc, streetLayerWorkSeg, actionsInfo);
			}

			actionsInfo.m_soundStayingOnSameRoadName = false;
			if (currJunc.m_junctionType == Junction.JT_BIFURCATION)
			{
				actionsInfo.m_soundStayingOnSameRoadName = isStayingOnSameRoadName(actionsInfo, currJunc, pool);
			}
		}

		/// <summary>
		/// Chooses between primary and street names: on highways, or when entering or staying on
		/// one, primary names come first, elsewhere street names come first, with the other kind
		/// used only when the first is missing. A shield is set for an exit or for a primary name
		/// when the mask asks for routes.
		/// </summary>
		private void calcActInfoBasedOnAGivenSegment(int actionMask, Junction currJunc, Segment streetLayerWorkSeg, InstActionsInfo actionsInfo)
		{
			if ((actionMask & Instruction.NT_TEXT) != 0 || (actionMask & Instruction.NT_SOUND_FIRST) != 0)
			{
				int firstNameType;
				int secNameType;

				if (InstUtil.isHighway(streetLayerWorkSeg) || currJunc.m_roadTypes == Junction.RT_HIGHWAY_TO_HIGHWAY || currJunc.m_roadTypes == Junction.RT_NORMAL_TO_HIGHWAY)
				{
					firstNameType = Segment.SegName.PRIMARY;
					secNameType = Segment.SegName.STREET;
				}
				else
				{
					firstNameType = Segment.SegName.STREET;
					secNameType = Segment.SegName.PRIMARY;
				}

				if (!addTextAndSoundAIForGivenNT(streetLayerWorkSeg, actionMask, actionsInfo, firstNameType))
				{
					addTextAndSoundAIForGivenNT(streetLayerWorkSeg, actionMask, actionsInfo, secNameType);
				}

				if ((actionMask & Instruction.NT_SOUND_EXIT) != 0)
				{
					Segment.SegName name = streetLayerWorkSeg.getName(Segment.SegName.EXIT);
					if (name != null && name.m_nameOffset != Segment.ILLEGAL_NAME_OFFSET)
					{
						actionsInfo.m_soundExitName = name;
					}
				}
			}

			if ((actionMask & Instruction.NT_TOWARDS_ROUTE) != 0)
			{
				if (currJunc.m_roadTypes == Junction.RT_HIGHWAY_TO_NORMAL)
				{
					if (actionsInfo.m_soundExitName != null)
					{
						actionsInfo.m_shieldSegID = streetLayerWorkSeg.m_rID;
						actionsInfo.m_shieldNameType = Segment.SegName.EXIT;
					}
					else if (actionsInfo.m_soundFirstSegName != null && actionsInfo.m_soundFirstSegName.m_type == Segment.SegName.PRIMARY)
					{
						actionsInfo.m_shieldSegID = streetLayerWorkSeg.m_rID;
						actionsInfo.m_shieldNameType = Segment.SegName.PRIMARY;
					}
				}
				else if (actionsInfo.m_soundFirstSegName != null && actionsInfo.m_soundFirstSegName.m_type == Segment.SegName.PRIMARY)
				{
					actionsInfo.m_shieldSegID = streetLayerWorkSeg.m_rID;
					actionsInfo.m_shieldNameType = Segment.SegName.PRIMARY;
				}
			}
		}

		/// <summary>
		/// Returns true when the segment has a valid name of the requested type; a primary name
		/// also brings the secondary name, and any other type fills the sound slot only if it is
		/// still empty.
		/// </summary>
		private bool addTextAndSoundAIForGivenNT(Segment seg, int actionMask, InstActionsInfo actionsInfo, int nameType)
		{
			bool ret = false;

			Segment.SegName name = seg.getName(nameType);
			if (name != null && name.m_nameOffset != Segment.ILLEGAL_NAME_OFFSET)
			{
				ret = true;
				if ((actionMask & Instruction.NT_TEXT) != 0)
				{
					actionsInfo.m_textFirstSegName = name;
				}

				if (nameType == Segment.SegName.PRIMARY)
				{
					// Sound
					if ((actionMask & Instruction.NT_SOUND_FIRST) != 0)
					{
						actionsInfo.m_soundFirstSegName = name;
						actionsInfo.m_firstSegID = seg.m_rID;
					}

					// Text
					name = seg.getName(Segment.SegName.SECONDARY);
					if (name != null && name.m_nameOffset != Segment.ILLEGAL_NAME_OFFSET)
					{
						if ((actionMask & Instruction.NT_TEXT) != 0)
						{
							actionsInfo.m_textSecSegName = name;
						}
						if ((actionMask & Instruction.NT_SOUND_FIRST) != 0)
						{
							actionsInfo.m_soundSecSegName = name;
						}
					}
				}
				else if ((actionMask & Instruction.NT_SOUND_FIRST) != 0 && actionsInfo.m_soundFirstSegName == null)
				{
					actionsInfo.m_soundFirstSegName = name;
					actionsInfo.m_firstSegID = seg.m_rID;
				}
			}

			return ret;
		}

		/// <summary>
		/// Reads the sound name of the junction's incoming segment into a separate scratch object
		/// and compares it with the name already chosen after the junction; equal, non-empty names
		/// mean the driver stays on the same road. The comparison is exact and case-sensitive.
		/// </summary>
		private bool isStayingOnSameRoadName(InstActionsInfo actionsInfo, Junction currJunc, Pool pool)
		{
			bool ret = false;

			InstActionsInfo tActionsInfo = new InstActionsInfo();
			tActionsInfo.reset();

			Segment tWorkSeg = pool.getSegment();
			int lastSegID = System.Math.Abs(currJunc.m_firstParticipentLink.m_linkID);

			if (lastSegID > 0 && m_repository.fillSegmentWithNames(lastSegID, tWorkSeg) == RepositoryError.SUCCESS)
			{
				int tActionMask = Instruction.NT_SOUND_FIRST;
				calcActInfoBasedOnAGivenSegment(tActionMask, currJunc, tWorkSeg, tActionsInfo);

				string nameOfSegmentOnJuncSegment = null;
				string nameBeforeFork = null;

				if (tActionsInfo.m_soundFirstSegName != null && tActionsInfo.m_soundFirstSegName.m_nameOffset != Segment.ILLEGAL_NAME_OFFSET)
				{
					nameOfSegmentOnJuncSegment = tActionsInfo.m_soundFirstSegName.getName();
				}

				if (actionsInfo.m_soundFirstSegName != null && actionsInfo.m_soundFirstSegName.m_nameOffset != Segment.ILLEGAL_NAME_OFFSET)
				{
					nameBeforeFork = actionsInfo.m_soundFirstSegName.getName();
				}

				// In case of contradiction in segment's direction between the links
				// -1 0 3 3 7 4 0 28183370 4 102 0x00000000 0x00000000 0 0 65535 79 1088 128 556 0
				// -1 0 0 0 3 4 0 27804160 7 103 0x0023F24C 0x0023202F 103 0 1375 126 554 0
				if (nameOfSegmentOnJuncSegment != null && nameBeforeFork != null && nameOfSegmentOnJuncSegment.Length > 0 && nameOfSegmentOnJuncSegment.Equals(nameBeforeFork))
				{
					ret = true;
				}
			}

			pool.returnSegmentToPool(tWorkSeg);

			return ret;
		}

		/// <summary> Check the validity of the next sounds to play.
		/// 
		/// </summary>
		/// <param name="inst"> The current instruction object.
		/// </param>
		/// <param name="speed"> The current speed.
		/// </param>
		public virtual void checkNextSoundActions(Instruction inst, Action action, LCResult curPos, int speed, bool isPedestrian)
		{
			// For sound start - the minimum speed is used - so we are starting to play the sound a little bit earlier.
			// But we need to cut the time to play the sound - so the time will be right.
			if (action.m_actionType == Action.SOUND && speed < MIN_SPEED_FOR_SOUND_TIMING)
			{
				// Sounds are measured at no less than the timing floor speed, matching
				// evaluateAction, so both agree on when a sound starts.
				speed = MIN_SPEED_FOR_SOUND_TIMING;
			}

			// first remove the streaming point (no-longer-used startPosition)
			int distFromPointNow;
			if (action.m_actionType == Action.SOUND)
			{
				// Moves the reference point toward the destination by the distance covered while
				// the sound plays: a play time of 3000 at speed 200 moves it 3000 * 200 / 10000 =
				// 60 closer.
				distFromPointNow = curPos.m_distanceToDestination - action.m_soundPlayTime * speed / 10000; // Distance in meters and speed in 0.1m/s
			}
			else
			{
				distFromPointNow = curPos.m_distanceToDestination;
			}

			// remove sounds that their play time passed (very frequent)
			for (int i = 0; i < inst.m_numActions; i++)
			{
				// Only other playing actions of the same type that trigger closer to the
				// destination are compared, and the first one whose latest play position reaches
				// the reference point decides. If this action's priority is not higher, a
				// same-kind sound marks it as not to be played, while a different kind only marks
				// it as skipped.
				if (inst.m_actions[i].m_shouldPlay && inst.m_actions[i].m_actionType == action.m_actionType && inst.m_actions[i].m_distToDest < action.m_distToDest && (inst.m_actions[i] != action))
				{
					int maxActionPlayPosition = InstUtil.calcMaxActionPlayPosition(inst.m_actions[i], speed, m_appServices, m_soundTimingZeroLine, isPedestrian);

					// This is absolutely needed only in case of speed camera action. can happen only once during drive.
					// This we be fixed if notMoveTimer and timeToPoint can be changed by main instruction timer.
					if (maxActionPlayPosition >= distFromPointNow)
					{
						bool isSame = action.m_soundType == inst.m_actions[i].m_soundType;

						if (action.m_priority <= inst.m_actions[i].m_priority)
						{
							// If the currunt action can be skipped and can be played by the previous one.
							if (isSame)
							{
								action.m_shouldPlay = false;
								break;
							}

							action.m_shouldSkip = true;
							break;
						}
					}
				}
			}
		}

		/// <summary> Evaluate if an action should be played.
		/// 
		/// </summary>
		/// <param name="action">
		/// </param>
		/// <param name="curPos"> the current position
		/// </param>
		/// <param name="speed"> -
		/// 
		/// </param>
		/// <returns> retVal[0] = 1, if the action should be played.
		/// retVal[0] = 0, if the action shouldn't be played.
		/// retVal[1] = the distance to play the action in case of optimization
		/// </returns>
		public virtual int[] evaluateAction(Action action, LCResult curPos, int speed, bool isPedestrian)
		{
			// Returns {1 or 0, latest play position}; an action whose allowed range doesn't
			// contain the current distance returns {0, int.MaxValue} at once.
			int[] retVal = new int[] { 0, int.MaxValue };

			int distFromDest, actionDistanceToDest;
			int minSpeed;
			bool shouldPlayAction;
			int startConditionPosition, endConditionPosition;

			if ((curPos.m_distanceToDestination > action.m_startAllowedRange) || (curPos.m_distanceToDestination < action.m_endAllowedRange))
			{
				return retVal;
			}

			distFromDest = curPos.m_distanceToDestination;
			actionDistanceToDest = action.m_distToDest;
			int speedForTiming = speed;
			minSpeed = speed;

			// For sound start - the minimum speed is used - so we are starting to play the sound a little bit earlier.
			// But we need to cut the time to play the sound - so the time will be right.
			if (action.m_actionType == Action.SOUND && speed < MIN_SPEED_FOR_SOUND_TIMING)
			{
				// The start of the window is timed at the floor speed, so slow vehicles start
				// sounds early, while the end of the window uses the real speed.
				speedForTiming = MIN_SPEED_FOR_SOUND_TIMING;
			}

			shouldPlayAction = false;
			endConditionPosition = int.MaxValue;

			bool tIsSound = action.m_actionType == Action.SOUND;
			bool tCanPlayTTS = m_appServices.canPlaySound();
			// Sounds are held back while the services can't play sound; other action types don't
			// need that check.
			if (!tIsSound || tCanPlayTTS)
			{
				// calculate calls
				startConditionPosition = InstUtil.calcStartRange(action, speedForTiming, m_appServices, m_soundTimingZeroLine, isPedestrian);

				// The action fires when the distance lies inside [end range, start range] and not
				// beyond its latest play position: with a start of 900, an end of 500 and a latest
				// position of 800, a distance of 850 is too early and 700 plays.
				if (distFromDest <= startConditionPosition)
				{
					if (distFromDest >= InstUtil.calcEndRange(action, minSpeed, startConditionPosition, m_appServices, m_soundTimingZeroLine, isPedestrian))
					{
						endConditionPosition = InstUtil.calcMaxActionPlayPosition(action, speedForTiming, m_appServices, m_soundTimingZeroLine, isPedestrian);
						if (endConditionPosition >= distFromDest)
						{
							shouldPlayAction = true;
						}
					}
				}
			}

			retVal[0] = shouldPlayAction ? 1 : 0;
			retVal[1] = endConditionPosition;

			return retVal;
		}

		public virtual long getCurTime()
		{
			// DateTime ticks are 100 nanoseconds, so dividing by 10000 gives milliseconds of local
			// wall-clock time.
			return System.DateTime.Now.Ticks / 10000;
		}

		/// <summary> Calculate junction distance to dest considering missing underground data.
		/// 
		/// </summary>
		/// <param name="junction">
		/// </param>
		/// <returns> The instruction's distance to dest.
		/// </returns>
		private int getInstructionDistToDest(Junction junction)
		{
			// Normal and T junctions are moved back by half the average width of the roads leaving
			// them, from calcInstShiftedDistToDest; all other junction types use the raw junction
			// distance.
			int junctionDistToDest = -1;

			int type = junction.m_junctionType;

			if (type == Junction.JT_NORMAL || type == Junction.JT_T_JUNCTION)
			{
				int shiftedDist = calcInstShiftedDistToDest(junction.m_firstParticipentLink);

				junctionDistToDest = junction.m_junctionDistance + shiftedDist;
			}
			else
			{
				junctionDistToDest = junction.m_junctionDistance;
			}

			return junctionDistToDest;
		}

		/// <summary>
		/// Names and shield data collected for one junction, shared between the name collectors and
		/// the text, sound and shield builders; text and sound names are kept apart because the
		/// action mask can ask for one without the other.
		/// </summary>
		public class InstActionsInfo
		{
			public Segment.SegName m_textFirstSegName;
			public Segment.SegName m_textSecSegName;
			public string m_textTowardsNames;

			public Segment.SegName m_soundFirstSegName;
			public int m_firstSegID;
			public Segment.SegName m_soundSecSegName;
			public Segment.SegName m_soundExitName;
			public bool m_soundStayingOnSameRoadName;

			public int m_shieldNameType;
			public int m_shieldSegID;

			public InstActionsInfo()
			{
				// Starts in the reset state so that a new holder already carries the shield
				// sentinels.
				reset();
			}

			/// <summary>
			/// ILLEGAL and EID_DEFAULT are the "no shield" values that addShieldAction checks, so a
			/// reset between junctions stops one junction's shield from leaking into the next.
			/// </summary>
			public virtual void reset()
			{
				m_textFirstSegName = null;
				m_textSecSegName = null;

				m_soundFirstSegName = null;
				m_soundSecSegName = null;
				m_soundExitName = null;
				m_soundStayingOnSameRoadName = false;

				m_textTowardsNames = null;

				m_firstSegID = 0;

				m_shieldNameType = Segment.SegName.ILLEGAL;
				m_shieldSegID = Segment.EID_DEFAULT;
			}

			/// <summary>
			/// Builds a one-line readable dump of every field, using "null" for missing names;
			/// shields are printed as raw numbers.
			/// </summary>
			public virtual string tmToString()
			{
				StringBuilder builder = new StringBuilder();

				if (m_textFirstSegName != null)
				{
					builder.Append("[ m_textFirstSegName.getName() = ");
					builder.Append(m_textFirstSegName.getName());

					builder.Append(", m_textFirstSegName.m_direction = ");
					builder.Append(m_textFirstSegName.m_direction);
				}
				else
				{
					builder.Append(", m_textFirstSegName = null");
				}

				if (m_textSecSegName != null)
				{
					builder.Append(", m_textSecSegName.getName() = ");
					builder.Append(m_textSecSegName.getName());

					builder.Append(", m_textSecSegName.m_direction = ");
					builder.Append(m_textSecSegName.m_direction);
				}
				else
				{
					builder.Append(", m_textSecSegName = null");
				}

				if (m_textTowardsNames != null)
				{
					builder.Append(", m_textTowardsNames = ");
					builder.Append(m_textTowardsNames);
				}
				else
				{
					builder.Append(", m_textTowardsNames = null");
				}

				if (m_soundFirstSegName != null)
				{
					builder.Append(", m_soundFirstName.getName() = ");
					builder.Append(m_soundFirstSegName.getName());

					builder.Append(", m_soundFirstSegName.m_direction = ");
					builder.Append(m_soundFirstSegName.m_direction);
				}
				else
				{
					builder.Append(", m_soundFirstSegName = null");
				}

				if (m_soundSecSegName != null)
				{
					builder.Append(", m_soundSecName.getName() = ");
					builder.Append(m_soundSecSegName.getName());

					builder.Append(", m_soundSecName.m_direction = ");
					builder.Append(m_soundSecSegName.m_direction);
				}
				else
				{
					builder.Append(", m_soundSecSegName = null");
				}

				if (m_soundExitName != null)
				{
					builder.Append(", m_soundExitName.getName() = ");
					builder.Append(m_soundExitName.getName());

					builder.Append(", m_soundExitName.m_direction = ");
					builder.Append(m_soundExitName.m_direction);
				}
				else
				{
					builder.Append(", m_soundExitName = null");
				}

				builder.Append(", m_shieldNameType = ");
				builder.Append(m_shieldNameType);

				builder.Append(", m_shieldSegID = ");
				builder.Append(m_shieldSegID);

				builder.Append(" ]");

				return builder.ToString();
			}
		}

	}

}
