/*
 * Exercises each library service once: building the instruction of a turn for a car and for a
 * pedestrian, the itinerary, the validity window of an instruction, the sounds said while the
 * example program drives, and the helpers for screen text, speed, map zoom and street names. Most
 * tests use the Routes.turn fixture, a left turn at the end of link 1 onto Elm Street. The zoom
 * test puts back the InstConf statics it may change.
 */
using System;
using System.IO;

using bambino.common.instruction;
using bambino.common.lc;
using bambino.common.repository;
using bambino.example;
using bambino.instruction;
using Xunit;

using Action = bambino.common.instruction.Action;

namespace bambino.tests
{
	/// <summary>One test for each service the library offers its caller.</summary>
	public class LibraryTests
	{
		[Fact]
		public void buildsTheInstructionOfATurn()
		{
			Instruction inst = Routes.build(Routes.turn(), 1, 0);

			Assert.Equal(new[] { 1, 2 }, inst.m_coveredLinks[..inst.m_numCoveredLinks]);
			Assert.Equal(505, inst.m_juncsDistToDestination[0]);
			Assert.Equal(1, Routes.actions(inst, Action.ICON)[0].m_iconCode);
			Assert.Equal("Elm Street", Routes.actions(inst, Action.TEXT)[0].m_textMsg);
			// Each sound reads as its distance and its prompts. The far one at 300 m adds
			// IN_300_METERS, and the near one at 40 m says the turn alone.
			Assert.Equal(new[] { "300: [IN_300_METERS TURN_LEFT]", "40: [TURN_LEFT]" }, Routes.sounds(inst));
			Action now = Routes.actions(inst, Action.SOUND)[1];
			Assert.Equal(600, now.m_soundPlayTime);
			MapActionData map = Routes.actions(inst, Action.MAP)[0].m_maData;
			Assert.Equal(new[] { 0, 400, 0 }, new[] { map.m_xPivot, map.m_yPivot, map.m_mapAngle });
			Assert.Equal(new[] { 1, 2 }, map.m_links.ConvertAll(link => link.m_linkID));
			Assert.Equal(400 - InstConf.STREET_MAP_MARGIN_DISTANCE, map.m_links[0].m_mapStart);
			Assert.Equal(20, inst.m_distOnLastCoveredLink);
		}

		[Fact]
		public void buildsThePedestrianInstructionOfATurn()
		{
			Instruction inst = Routes.build(Routes.turn(), 1, 0, pedestrian: true);

			// A pedestrian hears one prompt, at 30 m. The map's switch positions sit
			// PED_BEFORE_DIST before the junction at 400 on link 1 and PED_AFTER_DIST into link 2.
			Assert.Equal(new[] { "30: [TURN_LEFT]" }, Routes.sounds(inst));
			MapActionData map = Routes.actions(inst, Action.MAP)[0].m_maData;
			Assert.Equal(400 - InstConf.PED_BEFORE_DIST, map.m_links[0].m_firstSwitchPos);
			Assert.Equal(InstConf.PED_AFTER_DIST, map.m_links[1].m_secondSwitchPos);
		}

		[Fact]
		public void buildsTheItinerary()
		{
			RouteRepository repository = Routes.turn();
			InstructionBuilder builder = Routes.builder(repository);

			// The itinerary holds the turn (icon 1) and the destination (icon 23, with one
			// DESTINATION action). From 10 m into link 3, only one instruction is left.
			Instruction[] itinerary = builder.buildItinerary(false);
			Assert.Equal(2, itinerary.Length);
			Assert.Equal(1, Routes.actions(itinerary[0], Action.ICON)[0].m_iconCode);
			Assert.Equal(23, Routes.actions(itinerary[1], Action.ICON)[0].m_iconCode);
			Assert.Single(Routes.actions(itinerary[1], Action.DESTINATION));

			Assert.Single(builder.buildItineraryFromPoint(Routes.at(repository, 3, 10), false));
		}

		[Fact]
		public void anInstructionHoldsUpToTheEdgeOfItsLastCoveredLink()
		{
			RouteRepository repository = Routes.turn();
			InstructionBuilder builder = Routes.builder(repository);
			Instruction inst = Routes.build(repository, 1, 0);

			// The instruction stays valid through link 1 and up to 19 m into link 2. At 20 m, its
			// m_distOnLastCoveredLink, it no longer holds, and neither does a position with status
			// 0.
			Assert.True(builder.isInstructionValid(Routes.at(repository, 1, 399), inst));
			Assert.True(builder.isInstructionValid(Routes.at(repository, 2, 19), inst));
			Assert.False(builder.isInstructionValid(Routes.at(repository, 2, 20), inst));
			LCResult lost = Routes.at(repository, 1, 10);
			lost.m_status = 0;
			Assert.False(builder.isInstructionValid(lost, inst));

			// the extra distance after the turn runs into an 18 m link whose next one holds the destination
			repository = Routes.route("segment id=1 points=0,0;0,400", "segment id=2 points=0,400;-18,400",
				"segment id=3 points=-18,400;-22,400", "name seg=2 type=STREET_NAME text=\"Elm Street\"",
				"link id=1 time=40 succ=2 parts=2 jtype=1 dir=14 angle=90", "link id=2 time=2 succ=3",
				"link id=3 time=1 jtype=5 dir=13", "destination link=3 pos=2 side=right");
			inst = Routes.build(repository, 1, 0, allowComposite: false);
			// Link 3 runs 4 m with the destination 2 m in, and 17 m into the 18 m link 2 still
			// counts as valid.
			Assert.True(builder.isInstructionValid(Routes.at(repository, 2, 17), inst));
		}

		[Fact]
		public void saysEachSoundWhereTheBuilderLetsItPlay()
		{
			RouteRepository repository = Routes.turn();
			StringWriter output = new StringWriter();
			Program.drive(Routes.builder(repository), repository, false, true, output);

			// Keeps the say lines and the arrival line. The next line cuts each at its first '[',
			// and Math.Max turns the -1 of a line without one into 0, so the arrival line stays
			// whole.
			string[] said = Array.FindAll(output.ToString().Split('\n'), line => line.Contains(" say ") || line.StartsWith("arrived"));
			Assert.Equal(new[] { "[IN_300_METERS TURN_LEFT]", "[TURN_LEFT]", "[IN_500_METERS DESTINATION_IS ON_THE_LEFT]",
				"[IN_300_METERS DESTINATION_IS ON_THE_LEFT]", "[DESTINATION_REACHED ON_THE_LEFT]", "arrived at the destination" },
				Array.ConvertAll(said, line => line.Substring(Math.Max(0, line.IndexOf('['))).TrimEnd()));
			// said within a step (13 or 14 m) of where its 1.2 s at 13.9 m/s (16 m) end 300 m before the junction
			Assert.InRange(int.Parse(said[0].Split(' ')[1]), 500 + 300 + 16 - 13, 500 + 300 + 16);
			// each position printed lies a whole number of seconds at 13.9 m/s from the origin
			int length = repository.getLinkDistToDest(repository.getOriginLinkID());
			foreach (string line in Array.FindAll(output.ToString().Split('\n'), line => line.StartsWith("at ")))
			{
				int driven = length - int.Parse(line.Split(' ')[1]);
				// driven * 10 / CAR_SPEED rounded up gives whole seconds. That count times
				// CAR_SPEED / 10, truncated, must give driven back, which holds only where driven
				// is what that many seconds cover.
				Assert.Equal(driven, (driven * 10 + Program.CAR_SPEED - 1) / Program.CAR_SPEED * Program.CAR_SPEED / 10);
			}
		}

		[Fact]
		public void formatsTheScreenText()
		{
			Assert.Equal("In 300 m, turn left from Oak Street onto Elm Street",
				InstUtil.formatIncarInstructionText(1, 300, "Elm Street", "Oak Street", -1, 0));
			// The pedestrian text drops the street being left and shows 294 m as 290 m.
			Assert.Equal("In 290 m, walk left onto Elm Street",
				InstUtil.formatPedestrianInstructionText(1, 294, "Elm Street", "Oak Street", -1, 0));
		}

		/// <summary>
		/// The rows trace the smoothing. With status OK the result is the mean of velocity and
		/// current speed with a half rounded up, so 110 and 100 give 105, and 0 and 51 give 26.
		/// OPERATIONAL_DATA_NEEDED takes the velocity as it is, and status 0 keeps the current
		/// speed.
		/// </summary>
		[Theory]
		[InlineData(LCResult.LCSTATUS_OK, 100, 100, 100)]
		[InlineData(LCResult.LCSTATUS_OPERATIONAL_DATA_NEEDED, 102, 100, 102)]
		[InlineData(LCResult.LCSTATUS_OK, 110, 100, 105)]
		[InlineData(LCResult.LCSTATUS_OK, 0, 51, 26)]
		[InlineData(LCResult.LCSTATUS_OK, 0, 0, 0)]
		[InlineData(0, 200, 100, 100)]
		public void smoothsTheSpeed(int status, int velocity, int currentSpeed, int expected)
		{
			LCResult pos = new LCResult();
			pos.m_status = status;
			pos.m_velocity = velocity;
			Assert.Equal(expected, InstUtil.calcSpeed(pos, currentSpeed));
		}

		[Fact]
		public void zoomsTheManeuverMapIn()
		{
			int street = InstConf.STREET_MAP_MARGIN_DISTANCE, highway = InstConf.HIGHWAY_MAP_MARGIN_DISTANCE;
			int mainRoad = InstConf.MAIN_ROAD_MAP_MARGIN_DISTANCE, bifurcation = InstConf.BIFURCATION_EXTRA_EXIT_DIST;
			// Four InstConf margins are saved and put back in finally, so whatever
			// setManeuverZoomIn leaves in them does not reach other tests.
			try
			{
				RouteRepository repository = Routes.turn();
				Assert.Equal(360, Routes.actions(Routes.build(repository, 1, 0), Action.MAP)[0].m_maData.m_links[0].m_firstSwitchPos);
				Routes.builder(repository).setManeuverZoomIn(2);
				// Zoom level 2 moves the first switch position from 40 m to 20 m before the
				// junction at 400.
				Assert.Equal(380, Routes.actions(Routes.build(repository, 1, 0), Action.MAP)[0].m_maData.m_links[0].m_firstSwitchPos);
			}
			finally
			{
				InstConf.STREET_MAP_MARGIN_DISTANCE = street;
				InstConf.HIGHWAY_MAP_MARGIN_DISTANCE = highway;
				InstConf.MAIN_ROAD_MAP_MARGIN_DISTANCE = mainRoad;
				InstConf.BIFURCATION_EXTRA_EXIT_DIST = bifurcation;
			}
		}

		[Fact]
		public void namesStreets()
		{
			Segment seg = new Segment();
			seg.m_names = new[] { name(Segment.SegName.STREET, "Main Street"), name(Segment.SegName.PRIMARY, "66") };
			seg.m_numNames = 2;
			seg.m_roadType = 5;
			// Road type 5 picks the street name and road type 2 the primary one, and only the
			// primary one gets the Route prefix; a null name gives an empty string.
			Assert.Equal("Main Street", InstUtil.getLogicSegNameForSeg(seg).getName());
			seg.m_roadType = 2;
			Segment.SegName primary = InstUtil.getLogicSegNameForSeg(seg);
			Assert.Equal("Route 66", InstUtil.addRoadPrefixIfNeeded(primary.getName(), primary.m_type));
			Assert.Equal("66", InstUtil.addRoadPrefixIfNeeded("66", Segment.SegName.STREET));
			Assert.Equal("", InstUtil.addRoadPrefixIfNeeded(null, Segment.SegName.PRIMARY));

			Segment.SegName a9 = name(Segment.SegName.PRIMARY, "A9");
			a9.m_suffix = 0;
			a9.m_direction = Segment.SegName.DIRECTION_NORTH;
			Assert.Equal("A9-Toll North/Main Street towards Harbour", InstUtil.calculateText(a9, seg.m_names[0], "Harbour"));
			Assert.Equal("Towards Harbour", InstUtil.calculateText(null, null, "Harbour"));
			Assert.Equal("EXIT_NAME", InstUtil.getNameTypeStr(Segment.SegName.EXIT));
		}

		internal static Segment.SegName name(int type, string text)
		{
			// Builds a name with the given type and text at offset 0, shared with other test
			// classes in the assembly.
			Segment.SegName name = new Segment.SegName();
			name.m_type = type;
			name.m_name = text;
			name.m_nameOffset = 0;
			return name;
		}
	}
}
