/*
 * Builds instructions for a motorway exit with varying signs and ramp names, then checks the text
 * action, the route shield and the last sound. It also checks the screen sentences that InstUtil
 * formats from an icon code, a distance, street names and units. The exit route comes from a
 * helper that turns "TYPE:text" pairs into name lines on the A9 or the ramp.
 */
using bambino.common.instruction;
using bambino.common.repository;
using bambino.example;
using bambino.instruction;
using Xunit;

using Action = bambino.common.instruction.Action;

namespace bambino.tests
{
	/// <summary>Text and shield actions from names and signs, and the screen texts.</summary>
	public class TextTests
	{
		/// <summary>
		/// Signs for a branch route, a towards route and a towards place, in the "TYPE:text" form
		/// that the exit helper splits.
		/// </summary>
		private const string SIGNS = "BRANCH_ROUTE_POS:B12,TOWARDS_ROUTE_POS:A7,TOWARDS_TEXT_POS:Harbour";

		/// <summary>The A9 (link 1, east) leaves by a ramp (link 2) to the right; signs stand on the A9,
		/// names on the ramp, as "TYPE:text,...".</summary>
		private static RouteRepository exit(int roads, string signs, string rampNames)
		{
			string names = "name seg=1 type=PRIMARY_DOT_NAME text=A9";
			// Signs and ramp names are joined by a comma, so an empty list leaves an empty piece,
			// which the length check skips. Any entry found in the signs string goes on segment 1,
			// and any other on segment 2.
			foreach (string sign in (signs + "," + rampNames).Split(','))
			{
				if (sign.Length > 0)
				{
					string[] typeAndText = sign.Split(':');
					names += "\nname seg=" + (signs.Contains(sign) ? 1 : 2) + " type=" + typeAndText[0] + " text=\"" + typeAndText[1] + "\"";
				}
			}
			// Link 1 ends in a junction of type 4 whose roads count varies by case. In the rows
			// below, 3 roads give exit wording, 4 give keep right and 2 give bear right.
			return Routes.route("segment id=1 road=1 points=0,0;2000,0", "segment id=2 road=3 points=2000,0;2100,-100",
				"segment id=3 points=2100,-100;2100,-500", names,
				"link id=1 time=60 succ=2 parts=2 jtype=4 dir=15 changed=1 roads=" + roads, "link id=2 time=10 succ=3",
				"link id=3 time=30 jtype=5 dir=13", "destination link=3 pos=200 side=right");
		}

		[Theory]
		[InlineData(3, SIGNS, "EXIT_NAME:12", "B12 towards A7/Harbour", "2 EXIT_NAME", "[TAKE_EXIT 1 2 TO B 1 2]")]
		[InlineData(3, SIGNS, "", "B12 towards A7/Harbour", "1 BRANCH_ROUTE_POS", "[EXIT_RIGHT TO B 1 2]")]
		[InlineData(3, SIGNS + ",BRANCH_TEXT_POS:Airport", "", "Airport towards A7/Harbour", "0 ", "[EXIT_RIGHT]")]
		[InlineData(4, SIGNS + ",BRANCH_TEXT_POS:Airport", "", "B12 towards A7/Harbour", "1 BRANCH_ROUTE_POS", "[KEEP_RIGHT TO B 1 2]")]
		[InlineData(3, "TOWARDS_TEXT_POS:Harbour", "EXIT_NAME:12", "Towards Harbour", "2 EXIT_NAME", "[TAKE_EXIT 1 2]")]
		[InlineData(2, "", "PRIMARY_DOT_NAME:66,SECONDARY_DOT_NAME:Ring", "Route 66/Ring", "2 PRIMARY_DOT_NAME", "[BEAR_RIGHT TO NUMBER_NAME 6 6]")]
		[InlineData(3, "", "STREET_NAME:Harbour Road", "Harbour Road", "0 ", "[EXIT_RIGHT]")]
		public void textAndShieldComeFromSignsAndNames(int roads, string signs, string rampNames, string text, string shield, string nowSound)
		{
			Instruction inst = Routes.build(exit(roads, signs, rampNames), 1, 0);

			Assert.Equal(text, Routes.actions(inst, Action.TEXT)[0].m_textMsg);
			// Without a shield action, a default Action is compared instead, and its segment 0 and
			// empty type name give "0 ".
			Action shieldAction = Routes.actions(inst, Action.ROUTE_SHIELD).Find(action => true) ?? new Action();
			Assert.Equal(shield, shieldAction.m_shieldSegID + " " + InstUtil.getNameTypeStr(shieldAction.m_shieldNameType));
			Assert.Equal(nowSound, Program.prompts(Routes.actions(inst, Action.SOUND).FindLast(action => true)));
		}

		/// <summary>
		/// A null or empty next street drops the "onto" part, and an empty current street drops the
		/// "from" part. At 25 m the distance and the current street are both left out, and units 1
		/// gives miles. A destination icon with no street, or icon -1, gives empty text.
		/// </summary>
		[Theory]
		[InlineData(1, 300, "Elm Street", "", -1, 0, "In 300 m, turn left onto Elm Street")]
		[InlineData(2, 300, "", "Oak Street", -1, 0, "In 300 m, turn right from Oak Street")]
		[InlineData(2, 300, null, null, -1, 0, "In 300 m, turn right")]
		[InlineData(1, 25, "Elm Street", "Oak Street", -1, 0, "Turn left onto Elm Street")]
		[InlineData(1, 25, "", "Oak Street", -1, 0, "Turn left")]
		[InlineData(16, 1234, "Harbour Road", "", 2, 0, "In 1.2 km, at the roundabout, take the second exit onto Harbour Road")]
		[InlineData(25, 805, "B12", "A9", -1, 1, "In 0.5 mi, take the exit on the right from A9 onto B12")]
		[InlineData(31, 300, "A7", "", -1, 0, "In 300 m, keep right onto A7")]
		[InlineData(23, 150, "Bay Street", "", -1, 0, "In 150 m, your destination on Bay Street is ahead")]
		[InlineData(23, 150, "", "", -1, 0, "")]
		[InlineData(-1, 150, "Bay Street", "", -1, 0, "")]
		public void inCarScreenTexts(int iconCode, int dist, string next, string curr, int raExitNumber, int units, string expected)
		{
			Assert.Equal(expected, InstUtil.formatIncarInstructionText(iconCode, dist, next, curr, raExitNumber, units));
		}

		/// <summary>
		/// Pedestrian sentences use walk wording and, in miles, show 400 m as 0.2 mi.
		/// </summary>
		[Theory]
		[InlineData(29, 300, "Elm Street", "Oak Street", 0, "In 300 m, at the end of the path, walk right onto Elm Street")]
		[InlineData(13, 20, "", "", 0, "At the roundabout, walk right")]
		[InlineData(12, 20, "", "", 0, "At the roundabout, walk left")]
		[InlineData(26, 400, "", "", 1, "In 0.2 mi, continue left")]
		public void pedestrianScreenTexts(int iconCode, int dist, string next, string curr, int units, string expected)
		{
			Assert.Equal(expected, InstUtil.formatPedestrianInstructionText(iconCode, dist, next, curr, -1, units));
		}
	}
}
