using System.Collections.Generic;

using bambino.common.instruction;
using bambino.common.lc;
using bambino.example;
using bambino.instruction;

using Action = bambino.common.instruction.Action;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace bambino.tests
{
	/// <summary>
	/// Small routes written in the tests, and the builder joined to them as the example joins it.
	/// </summary>
	internal static class Routes
	{
		/// <summary>A left turn from Oak Street (link 1, north) into Elm Street (link 2, west, 300 m), then
		/// Bay Street (link 3) where the destination lies 200 m on, on the left; link 1 is length meters
		/// long and driven in time seconds.</summary>
		internal static RouteRepository turn(int length = 400, int time = 40, int road = 5, string extra = "")
		{
			// Link 1's distance to the destination is length+300+200, which is 900 by default.
			return route("segment id=1 road=" + road + " points=0,0;0," + length,
				"segment id=2 road=5 points=0," + length + ";-300," + length,
				"segment id=3 road=5 points=-300," + length + ";-300," + (length + 400),
				"name seg=1 type=STREET_NAME text=\"Oak Street\"",
				"name seg=2 type=STREET_NAME text=\"Elm Street\"",
				"name seg=3 type=STREET_NAME text=\"Bay Street\"",
				"link id=1 time=" + time + " succ=2 parts=2 jtype=1 dir=14 angle=90",
				"link id=2 time=30 succ=3",
				"link id=3 time=30 jtype=5 dir=13",
				"destination link=3 pos=200 side=left",
				extra);
		}

		/// <summary>
		/// An argument may hold several '\n'-separated lines, so callers can pass joined lists or
		/// an empty extra.
		/// </summary>
		internal static RouteRepository route(params string[] lines)
		{
			List<string> all = new List<string>();
			foreach (string line in lines)
			{
				all.AddRange(line.Split('\n'));
			}
			return new RouteRepository(all.ToArray());
		}

		internal static InstructionBuilder builder(RouteRepository repository, string langCode = "en", bool useRollingRoute = true)
		{
			InstructionBuilder builder = new InstructionBuilder();
			builder.init(repository, useRollingRoute, langCode, new AppServices(), 0);
			return builder;
		}

		/// <summary>
		/// An OK position at distOnLink meters into the link. For example, 100 m into link 1 of
		/// turn() gives 900-100 = 800 m to the destination.
		/// </summary>
		internal static LCResult at(RouteRepository repository, int linkID, int distOnLink)
		{
			LCResult pos = new LCResult();
			pos.m_status = LCResult.LCSTATUS_OK;
			pos.m_linkID = linkID;
			pos.m_distanceOnLink = distOnLink;
			pos.m_distanceToDestination = repository.getLinkDistToDest(linkID) - distOnLink;
			pos.m_velocity = Program.CAR_SPEED;
			return pos;
		}

		/// <summary>Builds the instruction at a position as the example does.</summary>
		internal static Instruction build(RouteRepository repository, int linkID, int distOnLink, bool isMetric = true,
			bool pedestrian = false, string langCode = "en", bool allowComposite = true)
		{
			Instruction inst = new Instruction();
			int ret = builder(repository, langCode).buildInstruction(at(repository, linkID, distOnLink), new Instruction(), inst,
				isMetric, allowComposite, Program.ALL_ACTIONS, pedestrian);
			// Every caller expects a built instruction, so any other return code fails the test
			// here.
			Xunit.Assert.Equal(1, ret);
			return inst;
		}

		internal static List<Action> actions(Instruction inst, int actionType)
		{
			List<Action> ret = new List<Action>();
			for (int i = 0; i < inst.m_numActions; i++)
			{
				if (inst.m_actions[i].m_actionType == actionType)
				{
					ret.Add(inst.m_actions[i]);
				}
			}
			return ret;
		}

		/// <summary>Each sound action as "distance before its junction: prompts".</summary>
		internal static List<string> sounds(Instruction inst)
		{
			List<string> ret = new List<string>();
			foreach (Action action in actions(inst, Action.SOUND))
			{
				// The subtraction gives meters before the junction at which the sound plays.
				ret.Add((action.m_distToDest - action.m_juncDistToDest) + ": " + Program.prompts(action));
			}
			return ret;
		}
	}
}
