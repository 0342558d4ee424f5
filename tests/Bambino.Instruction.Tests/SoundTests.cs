/*
 * Builds instructions on small test routes and checks the sound actions they hold: where each
 * warning and now sound sits before its junction or speed camera, and which prompts it says. Every
 * route comes from Routes, so distances are meters along links whose lengths and drive times are
 * set in the route lines, and the vehicle starts at the beginning of link 1. Several tests take
 * one action from a built instruction and pass it, with a new position, to
 * InstructionBuilder.evaluateAction or checkNextSoundActions to see whether it would be said
 * there.
 */
using System.Collections.Generic;

using bambino.common.instruction;
using bambino.common.lc;
using bambino.common.util;
using bambino.example;
using bambino.instruction;
using Xunit;

using Action = bambino.common.instruction.Action;

namespace bambino.tests
{
	/// <summary>Where sounds are placed and when they are said.</summary>
	public class SoundTests
	{
		/// <summary>
		/// Link 1 is 2000 m long. Driven in 60 s (about 33 m/s), the warnings start at 1 km or a
		/// mile. Driven in 200 s (10 m/s), they start only at 500 m or half a mile. Imperial places
		/// are miles in meters (1609, 805, 402), while "enus" puts the quarter-mile warning at 322
		/// m.
		/// </summary>
		[Theory]
		[InlineData(60, true, "en", new[] { "1000: [IN_1_KILOMETER TURN_LEFT]", "500: [IN_500_METERS TURN_LEFT]", "40: [TURN_LEFT]" })]
		[InlineData(60, false, "en", new[] { "1609: [IN_1_MILE TURN_LEFT]", "805: [IN_HALF_MILE TURN_LEFT]", "40: [TURN_LEFT]" })]
		[InlineData(200, true, "en", new[] { "500: [IN_500_METERS TURN_LEFT]", "300: [IN_300_METERS TURN_LEFT]", "40: [TURN_LEFT]" })]
		[InlineData(200, false, "en", new[] { "805: [IN_HALF_MILE TURN_LEFT]", "402: [IN_QUARTER_MILE TURN_LEFT]", "40: [TURN_LEFT]" })]
		[InlineData(200, false, "enus", new[] { "805: [IN_HALF_MILE TURN_LEFT]", "322: [IN_QUARTER_MILE TURN_LEFT]", "40: [TURN_LEFT]" })]
		public void warningsArePlacedByRoadSpeedAndUnits(int time, bool isMetric, string langCode, string[] expected)
		{
			Assert.Equal(expected, Routes.sounds(Routes.build(Routes.turn(2000, time), 1, 0, isMetric, langCode: langCode)));
		}

		/// <summary>
		/// With link 1 only 200 m long, no distance warning fits, so a prepare sound at 150 m comes
		/// before the now sound at 40 m.
		/// </summary>
		[Fact]
		public void aShortApproachGetsThePrepareSound()
		{
			Assert.Equal(new[] { "150: [PREPARE_TO TURN_LEFT]", "40: [TURN_LEFT]" }, Routes.sounds(Routes.build(Routes.turn(200), 1, 0)));
		}

		[Fact]
		public void theNowSoundIsCutToTheSecureDistanceOfAnEarlierSideRoad()
		{
			// Link 1 has a side road on its left at its end, 25 m before the left turn at the end
			// of the short link 2.
			RouteRepository repository = Routes.route("segment id=1 points=0,0;0,400", "segment id=2 points=0,400;0,425",
				"segment id=3 points=0,425;-300,425", "name seg=3 type=STREET_NAME text=\"Elm Street\"",
				"link id=1 time=40 succ=2 left=1", "link id=2 time=3 succ=3 parts=2 jtype=1 dir=14 angle=90",
				"link id=3 time=30 jtype=5 dir=13", "destination link=3 pos=200 side=right");
			Instruction inst = Routes.build(repository, 1, 0);

			// The now sound sits at 25 m, the whole length of link 2, rather than 40 m, and it
			// carries no time to its point.
			Assert.Equal(new[] { "300: [IN_300_METERS TURN_LEFT]", "25: [TURN_LEFT]" }, Routes.sounds(inst));
			Action now = Routes.actions(inst, Action.SOUND)[1];
			Assert.Equal(-1, now.m_timeToPoint);
			Assert.Equal(225, now.m_confusingTurnDist);
		}

		[Fact]
		public void aCompositesNowSoundSaysBothTurns()
		{
			// Two turns 90 m apart: left from link 1 into link 2, then right into link 3 after
			// only 5 s.
			RouteRepository repository = Routes.route("segment id=1 points=0,0;0,400", "segment id=2 points=0,400;-90,400",
				"segment id=3 points=-90,400;-90,800", "name seg=2 type=STREET_NAME text=\"Elm Street\"",
				"name seg=3 type=STREET_NAME text=\"Bay Street\"",
				"link id=1 time=30 succ=2 parts=2 jtype=1 dir=14 angle=90", "link id=2 time=5 succ=3 parts=2 jtype=1 dir=15 angle=90",
				"link id=3 time=30 jtype=5 dir=13", "destination link=3 pos=200 side=right");
			Instruction inst = Routes.build(repository, 1, 0);

			// The first sound with a priority above PR_NOW is the composite one, which says the
			// left turn and then the short form of the right.
			Action firstNow = Routes.actions(inst, Action.SOUND).Find(action => action.m_priority > Action.PR_NOW);
			Assert.Equal("[TURN_LEFT COMBO_INSTRUCTION RIGHT]", Program.prompts(firstNow));
			Assert.Equal(Action.PR_NOW + 8, firstNow.m_priority);
		}

		/// <summary>
		/// The dir value on the road-number name picks the compass word said after the spelled
		/// number; index 1 is the second sound, the now sound at 40 m.
		/// </summary>
		[Theory]
		[InlineData(1, "WEST")]
		[InlineData(2, "NORTH")]
		[InlineData(3, "EAST")]
		[InlineData(4, "SOUTH")]
		public void aRoadNumberIsSaidWithItsDirection(int dir, string prompt)
		{
			RouteRepository repository = Routes.route("segment id=1 points=0,0;0,400", "segment id=2 points=0,400;-300,400",
				"segment id=3 points=-300,400;-300,800", "name seg=2 type=PRIMARY_DOT_NAME text=A9 dir=" + dir,
				"link id=1 time=40 succ=2 parts=2 jtype=1 dir=14 angle=90", "link id=2 time=30 succ=3",
				"link id=3 time=30 jtype=5 dir=13", "destination link=3 pos=200 side=right");
			Assert.Equal("40: [TURN_LEFT TO A 9 " + prompt + "]", Routes.sounds(Routes.build(repository, 1, 0))[1]);
		}

		[Theory]
		[InlineData(1000, true, false, new[] { "800: [SPEED_CAMERA_AHEAD IN_800_METERS]", "100: [SPEED_CAMERA_AHEAD NOW]" })]
		[InlineData(1000, false, false, new[] { "800: [SPEED_CAMERA_AHEAD IN_HALF_MILE]", "100: [SPEED_CAMERA_AHEAD NOW]" })]
		[InlineData(500, true, false, new[] { "400: [SPEED_CAMERA_AHEAD IN_400_METERS]", "100: [SPEED_CAMERA_AHEAD NOW]" })]
		[InlineData(150, true, false, new[] { "100: [SPEED_CAMERA_AHEAD NOW]" })]
		[InlineData(50, true, false, new string[0])]
		[InlineData(500, true, true, new[] { "400: [SPEED_CAMERA_AHEAD ON_ROUTE]" })]
		public void speedCamerasAreAnnouncedByTheirDistance(int cameraPos, bool isMetric, bool dontUseExactPosition, string[] expected)
		{
			// Link 1 is 3000 m driven in 100 s, with a camera cameraPos meters into it; each alert
			// below is shown by its distance before the camera, not the junction.
			RouteRepository repository = Routes.turn(3000, 100, 1, "camera link=1 pos=" + cameraPos);
			int cameraDistToDest = repository.getLinkDistToDest(1) - cameraPos;
			// DontUseExactSpeedCamPosition is static and shared by every test, so the finally
			// block resets it even when an assertion fails.
			Params.DontUseExactSpeedCamPosition = dontUseExactPosition;
			try
			{
				List<string> alerts = new List<string>();
				foreach (Action action in Routes.actions(Routes.build(repository, 1, 0, isMetric), Action.SOUND))
				{
					if (action.m_soundType == Action.ST_SPEED_CAMERA)
					{
						// With a camera 150 m ahead there is room only for the NOW alert, and at
						// 50 m for none; the inexact setting leaves a single ON_ROUTE alert.
						alerts.Add((action.m_distToDest - cameraDistToDest) + ": " + Program.prompts(action));
					}
				}
				Assert.Equal(expected, alerts);
			}
			finally
			{
				Params.DontUseExactSpeedCamPosition = false;
			}
		}

		[Fact]
		public void anActionIsSaidOnlyInsideItsRange()
		{
			// On this 400 + 300 + 200 m route, the first warning is placed at 800 m to the
			// destination, 100 m into link 1, and may be said from 900 down to 500 m to go.
			RouteRepository repository = Routes.turn();
			InstructionBuilder builder = Routes.builder(repository);
			Action warning = Routes.actions(Routes.build(repository, 1, 0), Action.SOUND)[0];
			Assert.Equal(new[] { 900, 800, 500 }, new[] { warning.m_startAllowedRange, warning.m_distToDest, warning.m_endAllowedRange });

			// Before the warning's point it is not due (0), and once the point is reached it is
			// (1). On link 2, past its range, the second value is int.MaxValue.
			Assert.Equal(0, builder.evaluateAction(warning, Routes.at(repository, 1, 0), Program.CAR_SPEED, false)[0]);
			Assert.Equal(1, builder.evaluateAction(warning, Routes.at(repository, 1, 100), Program.CAR_SPEED, false)[0]);
			Assert.Equal(new[] { 0, int.MaxValue }, builder.evaluateAction(warning, Routes.at(repository, 2, 1), Program.CAR_SPEED, false));
			Assert.Contains("start-end:400-0,calculated ranges:390-0,", InstUtil.getTimingDebugString("test", Routes.at(repository, 1, 100), warning,
				Program.CAR_SPEED, new AppServices(), 0, 0, 0, false));
		}

		[Fact]
		public void aPedestrianSoundIsSaidNearTheJunctionOnly()
		{
			// A pedestrian sound on the 400 m link 1 is due 30 m before the junction (at 370) but
			// not 40 m before it (at 360).
			RouteRepository repository = Routes.turn();
			InstructionBuilder builder = Routes.builder(repository);
			Action now = Routes.actions(Routes.build(repository, 1, 0, pedestrian: true), Action.SOUND)[0];

			Assert.Equal(0, builder.evaluateAction(now, Routes.at(repository, 1, 360), Program.PEDESTRIAN_SPEED, true)[0]);
			Assert.Equal(1, builder.evaluateAction(now, Routes.at(repository, 1, 370), Program.PEDESTRIAN_SPEED, true)[0]);
		}

		[Fact]
		public void aWarningIsDroppedWhereANearerSoundIsAlreadyDue()
		{
			// A warning checked at 100 m into link 1 keeps m_shouldPlay. Checked at 380 m, 20 m
			// before the junction and past the 40 m now sound, it is cleared by
			// checkNextSoundActions.
			RouteRepository repository = Routes.turn();
			InstructionBuilder builder = Routes.builder(repository);
			Instruction inst = Routes.build(repository, 1, 0);
			Action warning = Routes.actions(inst, Action.SOUND)[0];

			builder.checkNextSoundActions(inst, warning, Routes.at(repository, 1, 100), Program.CAR_SPEED, false);
			Assert.True(warning.m_shouldPlay);
			builder.checkNextSoundActions(inst, warning, Routes.at(repository, 1, 380), Program.CAR_SPEED, false);
			Assert.False(warning.m_shouldPlay);
		}
	}
}
