/*
 * Declares how the navigation application drives instruction building. It covers setup with a
 * repository, language code and sound services, checking or building a single instruction from the
 * current position, building whole itineraries, and evaluating sound actions.
 */
using bambino.common.app;
using bambino.common.lc;
using bambino.common.repository;

namespace bambino.common.instruction
{
	/// <summary>
	/// The instruction builder as the navigation application holds it.
	/// </summary>
	public interface IInstructionBuilder
	{
		void init(IRepository repository, bool useRollingRoute, string langCode, IAppServices appServices, int soundTimingZeroLine);
		void setManeuverZoomIn(int zoomLevel);
		bool isInstructionValid(LCResult curPos, Instruction inst);
		int buildInstruction(LCResult curPos, Instruction prevInst, Instruction inst, bool isMetric, bool allowComposite, int actionMask, bool pedestrian);
		int buildNewInstruction(LCResult curPos, int actionMask, Instruction emptyInst, Instruction prevInst, bool isMetric, bool allowComposite, bool isRightDriveSide, bool pedestrian);
		Instruction[] buildItinerary(bool pedestrian);
		/// <summary>
		/// Takes the same pedestrian flag as buildItinerary, plus a start position from the
		/// location module: an LCResult giving a link and the meters along it.
		/// </summary>
		Instruction[] buildItineraryFromPoint(LCResult startPos, bool pedestrian);
		void checkNextSoundActions(Instruction inst, Action action, LCResult curPos, int speed, bool isPedestrian);
		int[] evaluateAction(Action action, LCResult curPos, int speed, bool isPedestrian);
	}
}
