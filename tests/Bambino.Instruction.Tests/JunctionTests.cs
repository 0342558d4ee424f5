/*
 * Checks how the instruction builder scans junctions along a route. Each test writes its route as
 * text lines for Routes.route, builds from a link and an offset, and checks the result for covered
 * links, distances, icons, texts and sounds. buildInstruction is expected to return 1 when it
 * builds, -3 when nothing is left or a name is missing all the way, and -2 for a position whose
 * status is 0. The twoTurns fixture serves both the composite and the U-turn theories, which vary
 * its road type, gap, directions, second angle and driving side.
 */
using System.Collections.Generic;

using bambino.common.instruction;
using bambino.common.repository;
using bambino.example;
using bambino.instruction;
using Xunit;

using Action = bambino.common.instruction.Action;

namespace bambino.tests
{
	/// <summary>Junction scanning, composites, U-turn merges, icons and the dummy instruction.</summary>
	public class JunctionTests
	{
		/// <summary>Link 1 (400 m north) turns into link 2 (gap meters, west), which turns into link 3,
		/// where the destination lies 200 m on.</summary>
		private static RouteRepository twoTurns(int road, int gap, int dir1, int dir2, int angle2 = 90, string driving = "right")
		{
			// Segments 1 and 2 take the given road type and meet at (0,400). The gap is both the
			// length of link 2 and the distance between the two junctions, and segment 3 runs 400
			// m south, so the destination sits halfway along it.
			return Routes.route("driving " + driving,
				"segment id=1 road=" + road + " points=0,0;0,400",
				"segment id=2 road=" + road + " points=0,400;-" + gap + ",400",
				"segment id=3 road=5 points=-" + gap + ",400;-" + gap + ",0",
				"name seg=2 type=STREET_NAME text=\"Elm Street\"",
				"name seg=3 type=STREET_NAME text=\"Bay Street\"",
				"link id=1 time=30 succ=2 parts=2 jtype=1 dir=" + dir1 + " angle=90",
				"link id=2 time=5 succ=3 parts=2 jtype=1 dir=" + dir2 + " angle=" + angle2,
				"link id=3 time=30 jtype=5 dir=13",
				"destination link=3 pos=200 side=right");
		}

		private static List<int> icons(Instruction inst)
		{
			// Yields one entry per ICON action, in order, so its count is the number of junctions
			// the instruction shows.
			return Routes.actions(inst, Action.ICON).ConvertAll(action => action.m_iconCode);
		}

		[Fact]
		public void scanningFindsTheJunctionAndTheDestinationOnTheCurrentLink()
		{
			RouteRepository repository = Routes.route(
				"segment id=1 points=0,0;0,100", "segment id=2 points=0,100;0,200", "segment id=3 points=0,200;0,400",
				"segment id=4 points=0,400;-300,400", "segment id=5 points=-300,400;-600,400",
				"name seg=4 type=STREET_NAME text=\"Elm Street\"", "name seg=5 type=STREET_NAME text=\"Bay Street\"",
				"link id=1 time=10 succ=2", "link id=2 time=10 succ=3", "link id=3 time=20 succ=4 parts=2 jtype=1 dir=14 angle=90",
				"link id=4 time=30 succ=5", "link id=5 time=30 jtype=5 dir=13", "destination link=5 pos=100 side=right");

			Instruction inst = Routes.build(repository, 1, 50);
			Assert.Equal(new[] { 1, 2, 3, 4 }, inst.m_coveredLinks[..inst.m_numCoveredLinks]);
			Assert.Equal(800, inst.m_juncsStartCoverageDist[0]);
			// 405 is 5 m more than the road from the junction to the destination, which is 300 m
			// of link 4 plus 100 m into link 5.
			Assert.Equal(405, inst.m_juncsDistToDestination[0]);
			Assert.Equal("Elm Street", Routes.actions(inst, Action.TEXT)[0].m_textMsg);

			// This is 50 m into link 5, 50 m before the destination at pos 100. Icon 23 is the one
			// iconCodes also expects for JT_DESTINATION.
			Instruction dest = Routes.build(repository, 5, 50);
			Assert.Equal(new List<int> { 23 }, icons(dest));
			Assert.Equal(InstConf.MIN_DIST_TO_DEST, Routes.actions(dest, Action.DESTINATION)[0].m_distToDest);
			Assert.Equal(new[] { "20: [DESTINATION_REACHED ON_THE_RIGHT]" }, Routes.sounds(dest));
			// the arrow runs from half the street map's margin before the destination up to it
			LinkToMap destLink = Routes.actions(dest, Action.MAP)[0].m_maData.m_links[0];
			Assert.Equal(new[] { 60, 100 }, new int[] { destLink.m_firstSwitchPos, destLink.m_secondSwitchPos });

			// past the destination nothing is left to find
			Assert.Equal(-3, Routes.builder(repository).buildInstruction(Routes.at(repository, 5, 150), new Instruction(), new Instruction(), true, true, Program.ALL_ACTIONS, false));
		}

		[Theory]
		[InlineData("name seg=2 type=STREET_NAME text=\"Elm Street\"", 1)]
		[InlineData("", -3)]
		public void aJunctionWhoseNameIsMissingAllTheWayIsNotBuilt(string name, int expected)
		{
			// With the name line empty, no segment carries a name before link 3, whose data is
			// marked missing, and -3 is expected. Naming segment 2 lets the same route build with
			// 1.
			RouteRepository repository = Routes.route("segment id=1 points=0,0;0,400", "segment id=2 points=0,400;-300,400",
				"segment id=3 points=-300,400;-600,400", "segment id=4 points=-600,400;-900,400", name,
				"link id=1 time=30 succ=2 parts=2 jtype=1 dir=14 angle=90", "link id=2 time=30 succ=3",
				"link id=3 time=30 succ=4 missing=1", "link id=4 time=30 jtype=5 dir=13", "destination link=4 pos=100 side=right");
			Assert.Equal(expected, Routes.builder(repository).buildInstruction(Routes.at(repository, 1, 0), new Instruction(),
				new Instruction(), true, true, Program.ALL_ACTIONS, false));
		}

		[Fact]
		public void aCompositeEndsBeforeAJunctionWhoseNameIsMissing()
		{
			// eleven links of 40 m lead to a left turn, 90 m before a right turn onto a road whose name has not arrived
			List<string> lines = new List<string>();
			// Links 1 to 11 run north in 40 m steps, so the left turn at the end of link 11 lies
			// at y 440.
			for (int i = 1; i <= 11; i++)
			{
				lines.Add("segment id=" + i + " points=0," + (i - 1) * 40 + ";0," + i * 40);
				lines.Add("link id=" + i + " time=3 succ=" + (i + 1) + (i == 11 ? " parts=2 jtype=1 dir=14 angle=90" : ""));
			}
			// The loop's lines go in as one newline-joined argument. Segment 12 is the 90 m
			// between the left turn and the right turn at the end of link 12, and link 14 carries
			// the missing mark.
			RouteRepository repository = Routes.route(string.Join("\n", lines), "segment id=12 points=0,440;-90,440",
				"segment id=13 points=-90,440;-90,840", "segment id=14 points=-90,840;-90,940", "segment id=15 points=-90,940;-90,990",
				"name seg=12 type=STREET_NAME text=\"Elm Street\"", "link id=12 time=5 succ=13 parts=2 jtype=1 dir=15 angle=90",
				"link id=13 time=30 succ=14", "link id=14 time=10 succ=15 missing=1", "link id=15 time=5 jtype=5 dir=13",
				"destination link=15 pos=50 side=right");

			Instruction inst = Routes.build(repository, 1, 0);
			// Only the left turn's icon (1) and links 1 to 12 are expected, so the composite stops
			// at the end of link 12 instead of taking in the right turn.
			Assert.Equal(new List<int> { 1 }, icons(inst));
			Assert.Equal(12, inst.m_numCoveredLinks);
		}

		/// <summary>
		/// The rows trace the gap limit for a composite. On road 5, 90 m joins and 110 m splits; on
		/// road 2, 240 m joins and 260 m splits; road 4 still joins at 140 m. A pedestrian gets no
		/// composite even at 90 m.
		/// </summary>
		[Theory]
		[InlineData(5, 90, false, 2)]
		[InlineData(5, 110, false, 1)]
		[InlineData(4, 140, false, 2)]
		[InlineData(2, 240, false, 2)]
		[InlineData(2, 260, false, 1)]
		[InlineData(5, 90, true, 1)]
		public void closeJunctionsMakeOneCompositeInstruction(int road, int gap, bool pedestrian, int expectedJunctions)
		{
			Instruction inst = Routes.build(twoTurns(road, gap, Junction.LEFT, Junction.RIGHT), 1, 0, pedestrian: pedestrian);
			Assert.Equal(expectedJunctions, icons(inst).Count);
		}

		/// <summary>
		/// Two equal turns merge into one U-turn icon (21 on right-hand roads, 22 on left-hand
		/// ones) only when both turn towards the oncoming side, the gap is 20 m rather than 30 m,
		/// and the second angle is 90 rather than 70. Otherwise each turn keeps its own icon, 1 for
		/// left and 2 for right.
		/// </summary>
		[Theory]
		[InlineData(20, 90, "right", Junction.LEFT, new[] { 21 })]
		[InlineData(30, 90, "right", Junction.LEFT, new[] { 1, 1 })]
		[InlineData(20, 70, "right", Junction.LEFT, new[] { 1, 1 })]
		[InlineData(20, 90, "right", Junction.RIGHT, new[] { 2, 2 })]
		[InlineData(20, 90, "left", Junction.LEFT, new[] { 1, 1 })]
		[InlineData(20, 90, "left", Junction.RIGHT, new[] { 22 })]
		public void twoCloseTurnsTowardsTheOncomingSideMergeIntoAUTurn(int gap, int angle2, string driving, int dir, int[] expectedIcons)
		{
			Instruction inst = Routes.build(twoTurns(5, gap, dir, dir, angle2, driving), 1, 0);
			Assert.Equal(expectedIcons, icons(inst));
		}

		/// <summary>
		/// Sets the junction's fields directly and asks for its icon. The same U-turn gives 21 or
		/// 22 depending on drive side, a 90 degree roundabout gives 14 or 10, and the straight
		/// bifurcation row expects 0.
		/// </summary>
		[Theory]
		[InlineData(Junction.JT_NORMAL, Junction.RT_NORMAL_TO_NORMAL, Junction.LEFT, 180, 0, true, 1)]
		[InlineData(Junction.JT_NORMAL, Junction.RT_NORMAL_TO_HIGHWAY, Junction.RIGHT, 180, 0, true, 2)]
		[InlineData(Junction.JT_NORMAL, Junction.RT_NORMAL_TO_NORMAL, Junction.U_TURN, 180, 0, true, 21)]
		[InlineData(Junction.JT_NORMAL, Junction.RT_NORMAL_TO_NORMAL, Junction.U_TURN, 180, 0, false, 22)]
		[InlineData(Junction.JT_NORMAL, Junction.RT_HIGHWAY_TO_NORMAL, Junction.LEFT, 180, 0, true, 24)]
		[InlineData(Junction.JT_NORMAL, Junction.RT_HIGHWAY_TO_HIGHWAY, Junction.RIGHT, 180, 0, true, 4)]
		[InlineData(Junction.JT_T_JUNCTION, Junction.RT_NORMAL_TO_NORMAL, Junction.LEFT, 180, 0, true, 28)]
		[InlineData(Junction.JT_T_JUNCTION, Junction.RT_HIGHWAY_TO_NORMAL, Junction.RIGHT, 180, 0, true, 25)]
		[InlineData(Junction.JT_BIFURCATION, Junction.RT_NORMAL_TO_NORMAL, Junction.RIGHT, 180, Junction.BT_FORK, true, 27)]
		[InlineData(Junction.JT_BIFURCATION, Junction.RT_NORMAL_TO_NORMAL, Junction.LEFT, 180, Junction.BT_BEAR, true, 3)]
		[InlineData(Junction.JT_BIFURCATION, Junction.RT_HIGHWAY_TO_HIGHWAY, Junction.LEFT, 180, 0, true, 3)]
		[InlineData(Junction.JT_BIFURCATION, Junction.RT_NORMAL_TO_NORMAL, Junction.STRAIGHT, 180, 0, true, 0)]
		[InlineData(Junction.JT_ROUNDABOUT, Junction.RT_NORMAL_TO_NORMAL, 2, 90, 0, true, 14)]
		[InlineData(Junction.JT_ROUNDABOUT, Junction.RT_NORMAL_TO_NORMAL, 2, 90, 0, false, 10)]
		[InlineData(Junction.JT_ROUNDABOUT, Junction.RT_NORMAL_TO_NORMAL, 3, 200, 0, true, 16)]
		[InlineData(Junction.JT_ROUNDABOUT, Junction.RT_NORMAL_TO_NORMAL, 4, 315, 0, false, 5)]
		[InlineData(Junction.JT_DESTINATION, Junction.RT_NORMAL_TO_NORMAL, Junction.STRAIGHT, 180, 0, true, 23)]
		public void iconCodes(int junctionType, int roadTypes, int direction, int roundaboutAngle, sbyte bifurcationType, bool isRightDriveSide, int expected)
		{
			Junction junction = new Junction(new Pool(), null);
			junction.m_junctionType = junctionType;
			junction.m_roadTypes = roadTypes;
			junction.m_direction = direction;
			junction.m_roundaboutAngle = roundaboutAngle;
			junction.m_bifurcationType = bifurcationType;
			junction.m_firstParticipentLink.m_nextLink = 5;
			Assert.Equal(expected, junction.calcIconCode(isRightDriveSide, Junction.DESTINATION_IS_RIGHT));
		}

		[Theory]
		[InlineData(true, 1)]
		[InlineData(false, -3)]
		public void aDummyInstructionStandsWhereTheRollingRouteHasNoDataYet(bool useRollingRoute, int expected)
		{
			// Link 3 holds the destination but its data is marked missing, so only links 1 and 2
			// are known.
			RouteRepository repository = Routes.route("segment id=1 points=0,0;0,300", "segment id=2 points=0,300;0,600",
				"segment id=3 points=0,600;0,900", "name seg=2 type=STREET_NAME text=\"Elm Street\"",
				"link id=1 time=30 succ=2", "link id=2 time=30 succ=3", "link id=3 time=30 missing=1 jtype=5 dir=13",
				"destination link=3 pos=100 side=right");
			Instruction inst = new Instruction();
			// With a rolling route the builder is expected to return 1 and flag a dummy
			// instruction over links 1 and 2; without one, it returns -3 and sets no flag.
			Assert.Equal(expected, Routes.builder(repository, useRollingRoute: useRollingRoute).buildInstruction(
				Routes.at(repository, 1, 10), new Instruction(), inst, true, true, Program.ALL_ACTIONS, false));
			Assert.Equal(useRollingRoute, inst.m_isDummyInstruction);
			if (useRollingRoute)
			{
				Assert.Equal(new[] { 1, 2 }, inst.m_coveredLinks[..inst.m_numCoveredLinks]);
				Assert.Equal("Elm Street", Routes.actions(inst, Action.TEXT)[0].m_textMsg);
				Assert.Equal(Action.ICON_DUMMY, Routes.actions(inst, Action.ICON)[0].m_iconCode);

				// one link left before the missing data still shows its street and the dummy icon
				inst = Routes.build(repository, 2, 10);
				Assert.Equal("Elm Street", Routes.actions(inst, Action.TEXT)[0].m_textMsg);
				// 400 matches 300 m of link 2 plus 100 m into link 3 up to the destination.
				Assert.Equal(400, Routes.actions(inst, Action.ICON)[0].m_distToDest);
			}
		}

		[Fact]
		public void anInvalidPositionBuildsNothing()
		{
			RouteRepository repository = Routes.turn();
			bambino.common.lc.LCResult pos = Routes.at(repository, 1, 0);
			pos.m_status = 0;
			Instruction inst = new Instruction();
			// With status 0, -2 is returned and the given instruction gets no actions.
			Assert.Equal(-2, Routes.builder(repository).buildInstruction(pos, new Instruction(), inst, true, true, Program.ALL_ACTIONS, false));
			Assert.Equal(0, inst.m_numActions);
		}
	}
}
