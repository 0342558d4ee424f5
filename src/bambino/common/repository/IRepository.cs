namespace bambino.common.repository
{
	/// <summary>
	/// The map and route data the instruction builder reads. The navigation application implements it.
	/// A link id is a segment id signed by the direction of travel; the fill and calc calls take either.
	/// The fill calls answer RepositoryError.SUCCESS, or -3 for a link whose data has not arrived yet.
	/// </summary>
	public interface IRepository
	{
		int fillLink(int linkID, Link link);
		int fillSegment(int linkID, Segment seg);
		int fillSegmentWithNames(int linkID, Segment seg);
		int calcSegmentLength(int linkID);
		int getNextLink(int linkID);
		int getSegmentRoadType(int linkID);
		int getSegmentVisualType(int linkID);
		bool isSegmentAvailable(int linkID);

		bool isDestinationLink(int linkID);
		/// <returns>the destination's distance from the start of the link, in meters</returns>
		int checkDestinationPositionOnLink(int linkID);
		/// <returns>the destination's side (Junction.DESTINATION_IS_*) as the driver reaches it on the link</returns>
		int getDriverDestinationSide(int linkID);
		int getDestinationSide();
		int getDestinationLinkID1();
		int getDestinationLinkID2();
		int getDestinationPositionOnLink1();
		int getDestinationPositionOnLink2();
		/// <returns>the distance from the link's start to the destination</returns>
		int getLinkDistToDest(int linkID);

		bool hasFullRoute();
		bool isRightDrivingSide();
		int getOriginLinkID();
		/// <returns>the speed cameras whose distance to the destination is from startRange down to endRange</returns>
		SpeedCamEvent[] getSpeedCamArrayByRange(int startRange, int endRange);
	}
}
