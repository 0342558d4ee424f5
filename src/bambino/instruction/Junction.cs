/*
 * Builds one turn-by-turn junction record by walking route links ahead of a start position through
 * an IRepository. It also turns that record into icon codes and debug text, and can merge two
 * turns into one U-turn. scanAndCreate drives the walk: plain links go into the covered list, and
 * the first link flagged as carrying an instruction starts a run of participant links. The first
 * and last participants are link objects borrowed from the shared Pool, and they supply type,
 * direction, angle and visibility. All distances are distance-to-destination values, so they
 * shrink along the route.
 */
using bambino.common;
using bambino.common.repository;
using bambino.common.instruction;
using System;

namespace bambino.instruction {

    /// <summary>
    /// Holds one junction found ahead on the route; junctions form a singly linked chain through
    /// m_nextJunction.
    /// </summary>
    public class Junction {

        #region junction status
        /// <summary>
        /// Status codes returned by scanAndCreate; ST_CREATED is the only success value, and the
        /// negative values tell apart a generic failure, a walk stopped at a border link and a walk
        /// that ran out of data on a rolling route.
        /// </summary>
        internal const int ST_CREATED = 1,
                    ST_ERR = -1,
                    ST_BORDER = -2,
                    ST_NO_DATA_ROLLING = -4;
        #endregion junction status

        // destination side
        public const int DSID_NOT_CALCULATED_YET = 1,
                    DESTINATION_IS_AHEAD = 2,
                    DESTINATION_IS_RIGHT = 3,
                    DESTINATION_IS_LEFT = 4;

        #region types
        /// <summary>
        /// Junction type codes, copied from a link's m_ibJunctionType; calcIconCode and tmToString
        /// switch on them, and any other value yields no icon and no type text.
        /// </summary>
        public const int JT_NORMAL = 1; 
        public const int JT_ROUNDABOUT = 2;
        public const int JT_T_JUNCTION = 3;
        public const int JT_BIFURCATION = 4;
        public const int JT_DESTINATION = 5;

        // road types
        public const int RT_NORMAL_TO_NORMAL = 1;
        /// <summary>
        /// Each road type code pairs the road class before the junction with the one after it;
        /// getMergedRoadTypes relies on that pairing when it joins two turns.
        /// </summary>
        public const int RT_NORMAL_TO_HIGHWAY = 2;
        public const int RT_HIGHWAY_TO_NORMAL = 3;
        public const int RT_HIGHWAY_TO_HIGHWAY = 4;

        // bifurcation types
        public const sbyte BT_FORK = 1;
        /// <summary>
        /// Only consulted by calcIconCode for bifurcations whose road types are RT_NORMAL_TO_NORMAL
        /// or RT_NORMAL_TO_HIGHWAY, where fork and bear pick different icon pairs.
        /// </summary>
        public const sbyte BT_BEAR = 2;

        // roundabout exit number
        internal const int EXIT_NUM_0 = 0;
        internal const int EXIT_NUM_1 = 1;
        internal const int EXIT_NUM_2 = 2;
        internal const int EXIT_NUM_3 = 3;
        internal const int EXIT_NUM_4 = 4;
        internal const int EXIT_NUM_5 = 5;
        internal const int EXIT_NUM_6 = 6;
        internal const int EXIT_NUM_7 = 7;
        internal const int EXIT_NUM_8 = 8;
        internal const int EXIT_NUM_9 = 9;
        internal const int EXIT_NUM_10 = 10;
        internal const int EXIT_NUM_11 = 11;
        internal const int EXIT_NUM_12 = 12;

        // general direction
        public const int STRAIGHT = 13;
        /// <summary>
        /// Direction values 13 to 16 lie outside the exit number range 0 to 12, so the two sets of
        /// codes stay distinct.
        /// </summary>
        public const int LEFT = 14;
        public const int RIGHT = 15;
        public const int U_TURN = 16;

        // visibilty levels
        internal const int JV_LOW = 1;
        /// <summary>
        /// merge2TurnsIntoUTurn keeps the larger of the two junctions' visibility levels.
        /// </summary>
        internal const int JV_MEDIUM = 2;
        internal const int JV_NORMAL = 3;

        // invalid value
        internal const int INVALID_VALUE = -1;

        // calculate angle method
        internal const int CALC_ANGLE_FROM_TAIL_TO_TAIL = 1;
        internal const int CALC_ANGLE_FROM_HEAD_TO_TAIL = 2;
        internal const int CALC_ANGLE_FROM_HEAD_TO_HEAD = 3;

        #endregion types

        // command instructions
        internal const int UNLIMITED_COMP_DIST = int.MaxValue,
                    STT_KEEP_JUNCTION = 1,
                    STT_IGNORE_UTURN_JUNCTION_IN_CORIDOR = 2,
                    STT_IGNORE_JUNCTION_WITH_LOW_VISIBILITY = 3;

        /// <summary>
        /// Angle in degrees taken from the first participant link; reset and discardJunction put it
        /// back to 180.
        /// </summary>
        public int m_junctionAngle;
        public int m_junctionType;
        public int m_roadTypes;
        public int m_direction;
        /// <summary>
        /// Next junction in the chain; destroy follows it recursively and merge2TurnsIntoUTurn
        /// splices out the junction it absorbs.
        /// </summary>
        public Junction m_nextJunction;
        /// <summary>
        /// Set at the start of scanAndCreate and cleared by reset, so it stays true only after a
        /// scan that kept its result.
        /// </summary>
        public bool m_isValid;

        /// <summary>
        /// Link IDs that make up the junction itself, in route order; element 0 and the last
        /// element are loaded into the two participant link objects.
        /// </summary>
        public InstructionLinkIDsArr m_participantLinksList;

        /// <summary>
        /// Pool-owned link objects for the first and last participant, taken once in the
        /// constructor and refilled on each scan; only destroy hands them back to the pool.
        /// </summary>
        public Link m_firstParticipentLink;
        internal Link m_lastParticipentLink;
        /// <summary>
        /// Link IDs passed over on the way to the junction, including discarded participants and
        /// extra links appended by addExtraCoveredLinks.
        /// </summary>
        internal InstructionLinkIDsArr m_coveredLinksList;

        /// <summary>
        /// Lowest road type seen on the links walked; reset starts it at 6 so that any smaller type
        /// replaces it.
        /// </summary>
        internal int m_roadLevel;
        /// <summary>
        /// Highest non-negative speed limit found on the links walked, starting from 0.
        /// </summary>
        internal int m_roadSpeed;

        /// <summary>
        /// m_startCoverageDistance is the distance to destination of the start link of the scan;
        /// m_startDistance is that of the first participant link.
        /// </summary>
        internal int m_startCoverageDistance, 
                        m_startDistance;
        /// <summary>
        /// Distance to destination at the end of the first participant link, clamped to 0.
        /// </summary>
        public int m_junctionDistance;
        /// <summary>
        /// m_endDistance is the distance to destination of the last participant link;
        /// m_secureDistance is chosen by calculateConfusingTurns or by the destination and merge
        /// paths.
        /// </summary>
        internal int m_endDistance, 
                        m_secureDistance;
        internal int m_visibilityLevel;

        internal bool m_hasRoadChanged;
        /// <summary>
        /// Roundabout angle from the first participant link in degrees; fixRoundaboutAngle snaps it
        /// to steps of 45 before use.
        /// </summary>
        internal int m_roundaboutAngle;
        internal bool m_isBorderUTurn;
        /// <summary>
        /// How far into the last covered link the coverage reaches, set by addExtraCoveredLinks; -1
        /// means not set.
        /// </summary>
        internal int m_lastLinkCoveredDist;

        /// <summary>
        /// Shared allocator for Link and Segment objects; temporary objects are handed back within
        /// each method, while the two participant links go back only in destroy.
        /// </summary>
        internal Pool m_pool;
        internal IRepository m_repository;

        /// <summary>
        /// Distance to destination at the end of the latest link with a left or right successor,
        /// starting from the coverage start; calculateConfusingTurns uses them as the secure
        /// distance for left and right turns.
        /// </summary>
        internal int m_lastLeftDistance, m_lastRightDistance;

        internal sbyte m_bifurcationType;
        /// <summary>
        /// Compared with the first participant's next link in calcIconCode to pick a highway icon
        /// pair; discardJunction sets it to 0.
        /// </summary>
        internal int m_natStraightLinkID;

        /// <summary>
        /// Creates empty ID lists and borrows the two participant links before calling reset,
        /// because reset also resets those two link objects.
        /// </summary>
        public Junction(Pool pool, IRepository repository) {
            m_participantLinksList = new InstructionLinkIDsArr();
            m_coveredLinksList = new InstructionLinkIDsArr();
            m_pool = pool;
            m_repository = repository;

            m_firstParticipentLink = m_pool.getLink();
            m_lastParticipentLink = m_pool.getLink();

            reset();
        }

        /// <summary>
        /// Walks forward from startLinkID, starting posOnLink into it, until it finds a destination
        /// or a link carrying an instruction, the summed segment lengths exceed maxDist, or data
        /// runs out. destinationSide is a one-element array written only when a destination link
        /// ends the walk. Every result except ST_CREATED and ST_NO_DATA_ROLLING leaves the junction
        /// reset.
        /// </summary>
        internal virtual int scanAndCreate(int startLinkID, int posOnLink, int maxDist, bool useRollingRoute, int[] destinationSide) {
            m_isValid = true;
            
            bool destFoundFlag = false;
            int stat = RepositoryError.SUCCESS;
            int linkID = startLinkID;
            int totalCoveredDist = 0, curCoveredDist = 0;
            int retStat = ST_ERR;
            int tempStat = ST_CREATED;
            Link tempLink = m_pool.getLink();
            // This first fill only reads the start link's distance to destination; the loop fills
            // the same link again on its first pass.
            stat = m_repository.fillLink(linkID, tempLink);
            
            if (stat == RepositoryError.SUCCESS) {
                // Both side-street distances start at the coverage start, so a turn with no
                // earlier side street falls back to the whole coverage.
                m_startCoverageDistance = tempLink.m_distanceToDestination;
                m_lastLeftDistance = m_startCoverageDistance;
                m_lastRightDistance = m_startCoverageDistance;
                while (!destFoundFlag) {
                    tempStat = ST_CREATED;
                    stat = m_repository.fillLink(linkID, tempLink);
                    if (stat != RepositoryError.SUCCESS) {
                        break;
                    }

                    // Length is added before the maxDist test, so a link that would push the total
                    // past maxDist stops the walk without being covered. Example: with maxDist 500
                    // and links of 300 and 250, the walk stops at the second link with a total of
                    // 550.
                    totalCoveredDist += m_repository.calcSegmentLength(tempLink.m_linkID);

                    if (totalCoveredDist > maxDist) {
                        break;
                    }

                    // posOnLink applies only to the first link; zeroing it makes every later link
                    // count as entered at its start.
                    curCoveredDist = posOnLink;
                    posOnLink = 0;

                    // check if the link contains a destination link
                    if (isDestination(tempLink.m_linkID, curCoveredDist)) {
                        // handleDestination fills the lists and participant links, so the
                        // destination becomes the junction and the walk ends without further
                        // checks.
                        handleDestination(tempLink);
                        destinationSide[0] = m_repository.getDriverDestinationSide(tempLink.m_linkID);
                        destFoundFlag = true;
                        break;
                    }

                    // A link that is not full stops the walk; only a border link turns the failure
                    // into ST_BORDER, and other partial links leave ST_ERR.
                    if (!tempLink.m_isFullLink) {
                        if (tempLink.m_isBorder) {
                            retStat = ST_BORDER;
                        } 
                        break;
                    }

                    Segment linkSeg = m_pool.getSegment();
                    // Named segment data is needed for road level; a failed fill ends the walk
                    // after handing the segment back.
                    if (m_repository.fillSegmentWithNames(tempLink.m_linkID, linkSeg) != RepositoryError.SUCCESS) {
                        m_pool.returnSegmentToPool(linkSeg);
                        break;
                    }

                    // Road level and speed are gathered from each full link the outer loop
                    // reaches, including the first participant but not the participants that
                    // follow it.
                    updateJunctionRoadsInfoBasedOnLink(tempLink, linkSeg);

                    // The first link that carries an instruction starts the junction; it and the
                    // m_ibNumParticipantLinks - 1 links after it become participants.
                    if (tempLink.m_ibHasInstruction) {
                        m_pool.returnSegmentToPool(linkSeg);
                        m_participantLinksList.addElement(tempLink.m_linkID);
                        m_startDistance = tempLink.m_distanceToDestination;
                        // Junction distance is the distance at the end of the first participant
                        // link. Example: 1200 m to destination on a 150 m link gives 1050; a
                        // negative result is clamped to 0.
                        m_junctionDistance = m_startDistance - m_repository.calcSegmentLength(tempLink.m_linkID);
                        m_junctionDistance = m_junctionDistance < 0 ? 0 : m_junctionDistance;

                        int count = tempLink.m_ibNumParticipantLinks;
                        bool stopJunctionFlag = false;
                        // Each pass adds the current link to the covered list before moving on, so
                        // every participant except the last is also covered.
                        for (int i = 0; i < (count - 1); ++i) {
                            m_coveredLinksList.addElement(tempLink.m_linkID);
                            linkID = tempLink.m_nextLink;
                            stat = m_repository.fillLink(linkID, tempLink);
                            if (stat != RepositoryError.SUCCESS) {
                                stopJunctionFlag = true;
                                break;
                            }

                            // A partial link inside the junction is accepted only if it is the
                            // destination, which ends the participant run early; otherwise the
                            // junction is abandoned.
                            if (!tempLink.m_isFullLink) {
                                if (isDestination(tempLink.m_linkID, 0)) {
                                    m_participantLinksList.addElement(tempLink.m_linkID);
                                    break;
                                }
                                stopJunctionFlag = true;
                                break;
                            }
                            m_participantLinksList.addElement(tempLink.m_linkID);


                        }

                        // A failed or abandoned participant run ends the walk with nothing built.
                        if (stopJunctionFlag) {
                            break;
                        }
                        // tempLink now holds the last link filled, which is the last participant.
                        m_endDistance = tempLink.m_distanceToDestination;
                        // Loads the first and last participant IDs into the two pool links that
                        // the calculate methods read.
                        if (!fillParticipentBasicLinks()) {
                            break;
                        }
                        
                        // check if there's a road class change, what junction 
                        // type and direction are
                        Segment firstParSeg = m_pool.getSegment();
                        Segment lastParSeg = m_pool.getSegment();

                        // Both named segments must load before any property is derived; if either
                        // fails, both are returned and the walk ends.
                        if ((m_repository.fillSegmentWithNames(m_firstParticipentLink.m_linkID, firstParSeg) == RepositoryError.SUCCESS) && 
                            (m_repository.fillSegmentWithNames(m_lastParticipentLink.m_linkID, lastParSeg) == RepositoryError.SUCCESS)) {
                            calculateHasRoadChanged(m_firstParticipentLink, firstParSeg, m_lastParticipentLink);
                            calculateJunctionType(m_firstParticipentLink, firstParSeg, m_lastParticipentLink, lastParSeg);
                            calculateRoadTypes(m_firstParticipentLink, m_firstParticipentLink.m_linkID, m_lastParticipentLink.m_linkID);
                            calculateDirection(m_firstParticipentLink, firstParSeg, m_lastParticipentLink, lastParSeg);

                            m_junctionType = m_firstParticipentLink.m_ibJunctionType;

                            calculateVisibility(m_firstParticipentLink, firstParSeg);
                            // Secure distance depends on m_junctionType and m_direction, so this
                            // runs after they are set.
                            calculateConfusingTurns();
                            tempStat = ST_CREATED;
                        } else {
                            m_pool.returnSegmentToPool(firstParSeg);
                            m_pool.returnSegmentToPool(lastParSeg);
                            break;
                        }

                        m_pool.returnSegmentToPool(firstParSeg);
                        m_pool.returnSegmentToPool(lastParSeg);

                        // Accepting the junction only sets the flag; the side-street updates and
                        // next-link step below still run once for the last participant before the
                        // while condition ends the loop.
                        if (tempStat == ST_CREATED) {
                            destFoundFlag = true;
                        } else {
                            // discardJunction moves the participants to the covered list, and the
                            // walk resumes after the first participant link.
                            int discardedLinkID = discardJunction();
                            if (m_repository.fillLink(discardedLinkID, tempLink) != RepositoryError.SUCCESS) {
                                break;
                            }
                        }

                    } else {
                        // A link without an instruction is only passed over.
                        m_coveredLinksList.addElement(tempLink.m_linkID);
                        m_pool.returnSegmentToPool(linkSeg);
                    }

                    if (tempLink.m_ibHasLeftSuccessor) {
                        // Distance at the end of this link, its distance to destination minus its
                        // length, so a later turn knows where the last side street was. Example:
                        // 900 m on a 100 m link gives 800.
                        m_lastLeftDistance = tempLink.m_distanceToDestination - m_repository.calcSegmentLength(tempLink.m_linkID);
                    }
                    if (tempLink.m_ibHasRightSuccessor) {
                        m_lastRightDistance = tempLink.m_distanceToDestination - m_repository.calcSegmentLength(tempLink.m_linkID);
                    }

                    linkID = tempLink.m_nextLink;
                }
            }

            m_pool.returnLinkToPool(tempLink);

            if (!destFoundFlag) {
                // With a rolling route whose full route exists, running out of data keeps the
                // partial state and reports ST_NO_DATA_ROLLING instead of resetting.
                if (useRollingRoute && m_repository.hasFullRoute() && (stat == RepositoryError.DATA_NOT_ARRIVED)) {
                    retStat = ST_NO_DATA_ROLLING;
                } else {
                    reset();
                }
            }

            if (destFoundFlag) {
                retStat = ST_CREATED;
                // A junction is kept only when a logical name segment can be resolved for its last
                // participant link.
                if (InstUtil.getLogicNameSegID(m_lastParticipentLink, m_repository) == InstUtil.NOT_ENOUGH_DATA) {
                    retStat = ST_ERR;
                    reset();
                }
            }

            return retStat;
        }

        /// <summary>
        /// Keeps the minimum road type and the maximum speed limit over the links passed in;
        /// negative speeds are ignored.
        /// </summary>
        private void updateJunctionRoadsInfoBasedOnLink(Link link, Segment seg) {

            // road level
            if (seg.m_roadType < m_roadLevel) {
                m_roadLevel = seg.m_roadType;
            }

            // speed limit
            int speedLimit = InstUtil.calculateRoadSpeed(link, m_pool, m_repository);
            if (speedLimit >= 0 && speedLimit > m_roadSpeed) {
                m_roadSpeed = speedLimit;
            }
        }

        /// <summary>
        /// Loads the first and last IDs of the participant list into the two participant links;
        /// returns false if either fill fails, and true with nothing loaded when the list is empty.
        /// </summary>
        private bool fillParticipentBasicLinks() {

            if (m_participantLinksList.m_numActualLinks > 0) {
                // fill the first link
                int firstLinkId = m_participantLinksList.m_linksIDsArr[0];
                int firstLinkStat = m_repository.fillLink(firstLinkId, m_firstParticipentLink);

                // fill the last link
                int lastLinkId = m_participantLinksList.m_linksIDsArr[m_participantLinksList.m_numActualLinks - 1];
                int lastLinkStat = m_repository.fillLink(lastLinkId, m_lastParticipentLink);

                if (firstLinkStat != RepositoryError.SUCCESS || lastLinkStat != RepositoryError.SUCCESS) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Resets the junction, hands its two participant links back to the pool and recursively
        /// destroys the rest of the chain; afterwards the two link fields still point at objects
        /// the pool may hand out again.
        /// </summary>
        internal virtual void destroy() {
            reset();
            m_pool.returnLinkToPool(m_firstParticipentLink);
            m_pool.returnLinkToPool(m_lastParticipentLink);

            if (m_nextJunction != null) {
                m_nextJunction.destroy();
                m_nextJunction = null;
            }
        }

        /// <summary>
        /// Moves the current participants into the covered list and clears per-junction fields,
        /// returning the first participant's ID so the caller can resume the walk there. Distances,
        /// type and direction keep their values.
        /// </summary>
        internal virtual int discardJunction() {
            int retLinkID = m_firstParticipentLink.m_linkID;
            int numActualLinks = m_participantLinksList.m_numActualLinks;
            int linkID = 0;
            for (int i = 0; i < numActualLinks; ++i) {
                linkID = m_participantLinksList.m_linksIDsArr[i];
                m_coveredLinksList.addElement(linkID);
            }

            // reset data
            m_participantLinksList.reset();
            m_firstParticipentLink.reset();
            m_lastParticipentLink.reset();
            m_isBorderUTurn = false;
            m_lastLinkCoveredDist = -1;
            m_natStraightLinkID = 0;
            m_roundaboutAngle = 180;
            m_junctionAngle = 180;

            return retLinkID;
        }

        /// <summary>
        /// Copies the junction type and roundabout angle from the first participant link.
        /// </summary>
        private void calculateJunctionType(Link firstParticipentLink,
                                            Segment firstParticipentSeg,
                                            Link lastParticipentLink,
                                            Segment lastParticipentSeg) {

            m_junctionType = firstParticipentLink.m_ibJunctionType;

            // set the roundabout angle if it's roundabout type
            m_roundaboutAngle = firstParticipentLink.m_ibRoundaboutAngle;
        }

        private void calculateRoadTypes(Link startLink,
                                        int startSegID, 
                                        int endSegID) {

            m_roadTypes = startLink.m_ibRoadTypes;
        }

        private void calculateHasRoadChanged(Link startLink, 
                                            Segment startSeg, 
                                            Link endLink) {

            m_hasRoadChanged = startLink.m_ibHasRoadChanged;
        }

        /// <summary>
        /// Copies direction, junction angle, border U-turn flag and bifurcation type from the first
        /// participant link.
        /// </summary>
        private bool calculateDirection(Link firstParticipentLink,
                                        Segment firstParticipentSeg,
                                        Link lastParticipentLink,
                                        Segment lastParticipentSeg) {

            m_direction = firstParticipentLink.m_ibDirection;
            m_junctionAngle = firstParticipentLink.m_ibJunctionAngle;
            m_isBorderUTurn = firstParticipentLink.m_ibIsBorderUTurn;
            m_bifurcationType = firstParticipentLink.m_ibBifurcationType;
            return true;
        }

        private void calculateVisibility(Link firstParticipentLink,
                                            Segment firstParticipentSeg) {

            m_visibilityLevel = firstParticipentLink.m_ibVisibilityLevel;
        }

        /// <summary>
        /// Sets m_secureDistance. For normal junctions and bifurcations, a right turn uses the end
        /// of the last link with a right successor and a left turn the end of the last link with a
        /// left successor, while every other case uses the coverage start. Example: with coverage
        /// 2000 and the last right side street ending at 1300, direction RIGHT gives 1300.
        /// </summary>
        private void calculateConfusingTurns() {
            if (m_junctionType == JT_NORMAL || m_junctionType == JT_BIFURCATION) {
                if (m_direction == RIGHT) {
                    m_secureDistance = m_lastRightDistance;
                } else if (m_direction == LEFT) {
                    m_secureDistance = m_lastLeftDistance;
                } else {
                    m_secureDistance = m_startCoverageDistance;
                }
            } else {
                m_secureDistance = m_startCoverageDistance;
            }
        }

        /// <summary>
        /// Returns the junction to its empty state; the two participant link objects are reset in
        /// place and kept, not returned to the pool. m_isBorderUTurn, m_nextJunction,
        /// m_bifurcationType, m_natStraightLinkID and the side-street distances keep their values.
        /// </summary>
        private void reset() {
            m_coveredLinksList.reset();
            m_participantLinksList.reset();
            m_lastLinkCoveredDist = INVALID_VALUE;
            m_junctionType = INVALID_VALUE;
            m_roadTypes = INVALID_VALUE;
            m_roadLevel = 6;
            m_direction = INVALID_VALUE;
            m_secureDistance = INVALID_VALUE;
            m_startCoverageDistance = INVALID_VALUE;
            m_startDistance = INVALID_VALUE;
            m_junctionDistance = INVALID_VALUE;
            m_endDistance = INVALID_VALUE;
            m_visibilityLevel = INVALID_VALUE;
            m_roundaboutAngle = 180;

            m_junctionAngle = 180;
            m_roadSpeed = 0;
            m_isValid = false;

            m_firstParticipentLink.reset();
            m_lastParticipentLink.reset();
            
        }

        /// <summary>
        /// A link counts as the destination only when the position is at or before the destination
        /// point on it; position 0 passes whenever that point is not negative.
        /// </summary>
        private bool isDestination(int linkID, int posOnLink) {
            bool ret = false;
            if (m_repository.isDestinationLink(linkID)) {
                ret = posOnLink <= m_repository.checkDestinationPositionOnLink(linkID);
            }
            return ret;
        }

        /// <summary>
        /// Makes the destination link both covered and participant, copies its instruction fields
        /// and sets the start, junction and end distances to the destination point itself. Example:
        /// 400 m to destination on a link with the destination point 150 m in gives 250 for all
        /// three.
        /// </summary>
        private void handleDestination(Link link) {
            m_coveredLinksList.addElement(link.m_linkID);
            m_participantLinksList.addElement(link.m_linkID);

            m_junctionType = link.m_ibJunctionType;
            m_roadTypes = link.m_ibRoadTypes;
            m_direction = link.m_ibDirection;
            m_visibilityLevel = link.m_ibVisibilityLevel;

            // The coverage start is set here only while it is still negative, as reset leaves it
            // at -1.
            if (m_startCoverageDistance < 0) {
                m_startCoverageDistance = link.m_distanceToDestination;
            }

            m_secureDistance = m_startCoverageDistance;

            if (m_repository.isDestinationLink(link.m_linkID)) {
                m_startDistance = link.m_distanceToDestination - m_repository.checkDestinationPositionOnLink(link.m_linkID);
                m_startDistance = m_startDistance < 0 ? 0 : m_startDistance;
                m_junctionDistance = m_startDistance;
                m_endDistance = m_startDistance;
            }

            // fill first and last link
            int firstLinkId = m_participantLinksList.m_linksIDsArr[0];
            m_repository.fillLink(firstLinkId, m_firstParticipentLink);
            int lastLinkId = m_participantLinksList.m_linksIDsArr[m_participantLinksList.m_numActualLinks - 1];
            m_repository.fillLink(lastLinkId, m_lastParticipentLink);
        }

        /// <summary>
        /// Builds a short debug text with distance, type, road types and road level; unknown type
        /// or road-type codes add nothing after their labels.
        /// </summary>
        public virtual string tmToString() {
            System.Text.StringBuilder tmp = new System.Text.StringBuilder();

            tmp.Append("Junction");
            tmp.Append(" (");
            tmp.Append(m_junctionDistance);
            tmp.Append(" meters from dest.)");

            tmp.Append("\nJunction type: ");
            switch (m_junctionType) {
                case JT_NORMAL:
                    tmp.Append("normal");
                    break;
                case JT_BIFURCATION:
                    tmp.Append("bifurcation");
                    break;
                case JT_T_JUNCTION:
                    tmp.Append("T-junction");
                    break;
                case JT_ROUNDABOUT:
                    tmp.Append("roundabout");
                    break;
                case JT_DESTINATION:
                    tmp.Append("destination");
                    break;
            }

            tmp.Append("\nRoad types: ");
            switch (m_roadTypes) {
                case RT_NORMAL_TO_NORMAL:
                    tmp.Append("normal -> normal");
                    break;
                case RT_NORMAL_TO_HIGHWAY:
                    tmp.Append("noraml -> highway");
                    break;
                case RT_HIGHWAY_TO_HIGHWAY:
                    tmp.Append("highway -> highway");
                    break;
                case RT_HIGHWAY_TO_NORMAL:
                    tmp.Append("highway -> normal");
                    break;
            }

            tmp.Append(" (most significant road level = ");
            tmp.Append(m_roadLevel);
            tmp.Append(")");

            return tmp.ToString();
        }

        /// <summary>
        /// Absorbs nextJunc into this junction as one U-turn. Its participant and covered IDs are
        /// appended after this junction's own, its last participant replaces this one's, and it
        /// drops out of the chain because this junction links to its successor. Road level takes
        /// the minimum, speed and visibility take the maximum, and the end distance comes from
        /// nextJunc. nextJunc's lists and links are reset, but it is not destroyed.
        /// </summary>
        public virtual void merge2TurnsIntoUTurn(Junction nextJunc, Pool pool) {
            nextJunc.m_participantLinksList.copyToEndOfOtherArray(m_participantLinksList);
            nextJunc.m_lastParticipentLink.copyTo(m_lastParticipentLink);
            nextJunc.m_participantLinksList.reset();
            nextJunc.m_lastParticipentLink.reset();
            nextJunc.m_firstParticipentLink.reset();

            nextJunc.m_coveredLinksList.copyToEndOfOtherArray(m_coveredLinksList);
            nextJunc.m_coveredLinksList.reset();

            m_roadTypes = getMergedRoadTypes(m_roadTypes, nextJunc.m_roadTypes);
            m_direction = U_TURN;
            m_roadLevel = (nextJunc.m_roadLevel < m_roadLevel) ? nextJunc.m_roadLevel : m_roadLevel;
            m_roadSpeed = (nextJunc.m_roadSpeed > m_roadSpeed) ? nextJunc.m_roadSpeed : m_roadSpeed;
            m_endDistance = nextJunc.m_endDistance;

            // Secure distance falls back to the coverage start, as calculateConfusingTurns does
            // for any direction other than left or right.
            m_secureDistance = m_startCoverageDistance;

            m_visibilityLevel = (nextJunc.m_visibilityLevel > m_visibilityLevel) ? nextJunc.m_visibilityLevel : m_visibilityLevel;

            Segment firstParSeg = pool.getSegment();
            // Road change is recomputed from the first participant, which the merge leaves
            // unchanged.
            if (m_repository.fillSegmentWithNames(m_firstParticipentLink.m_linkID, firstParSeg) == RepositoryError.SUCCESS) {
                calculateHasRoadChanged(m_firstParticipentLink, firstParSeg, m_lastParticipentLink);
            }
            pool.returnSegmentToPool(firstParSeg);

            //  set the next junction
            m_nextJunction = nextJunc.m_nextJunction;

            // set flags
            m_isValid |= nextJunc.m_isValid;
            // Combined with OR like m_isValid above, so either junction setting the flag keeps it
            // set.
            m_isBorderUTurn |= nextJunc.m_isBorderUTurn;
        }

        /// <summary>
        /// Joins two road-type codes by taking the road class before the first turn and the class
        /// after the second. Example: RT_HIGHWAY_TO_NORMAL then RT_NORMAL_TO_HIGHWAY gives
        /// RT_HIGHWAY_TO_HIGHWAY. An unknown code on either side gives RT_NORMAL_TO_NORMAL.
        /// </summary>
        private int getMergedRoadTypes(int firstRoadType, int secRoadType) {
            int ret = RT_NORMAL_TO_NORMAL;
            if (firstRoadType == RT_NORMAL_TO_HIGHWAY || firstRoadType == RT_NORMAL_TO_NORMAL) {
                if (secRoadType == RT_NORMAL_TO_NORMAL || secRoadType == RT_HIGHWAY_TO_NORMAL) {
                    ret = RT_NORMAL_TO_NORMAL;
                } else if (secRoadType == RT_NORMAL_TO_HIGHWAY || secRoadType == RT_HIGHWAY_TO_HIGHWAY) {
                    ret = RT_NORMAL_TO_HIGHWAY;
                }
            } else if (firstRoadType == RT_HIGHWAY_TO_HIGHWAY || firstRoadType == RT_HIGHWAY_TO_NORMAL) {
                if (secRoadType == RT_NORMAL_TO_NORMAL || secRoadType == RT_HIGHWAY_TO_NORMAL) {
                    ret = RT_HIGHWAY_TO_NORMAL;
                } else if (secRoadType == RT_NORMAL_TO_HIGHWAY || secRoadType == RT_HIGHWAY_TO_HIGHWAY) {
                    ret = RT_HIGHWAY_TO_HIGHWAY;
                }
            }
            return ret;
        }

        /// <summary>
        /// Extends the covered list past its last link by about extraDistToAdd meters, following
        /// getNextLink, and returns how many links were added. It stops at a destination link or an
        /// unavailable segment. The covered list must not be empty, since its last element is read
        /// first.
        /// </summary>
        public virtual int addExtraCoveredLinks(int extraDistToAdd, int numCompositeJunctions) {
            int ret = 0;
            int curDist = 0;
            bool maxNumReached = false;
            bool isLastSegAvailable = false;
            // Once the composite junction limit is reached, only one more link is added and the
            // coverage ends inside it.
            if (numCompositeJunctions == Instruction.MAX_NUM_COMPOSITE_JUNCTIONS) {
                maxNumReached = true;
            }
            int lastLinkID = m_coveredLinksList.m_linksIDsArr[m_coveredLinksList.m_numActualLinks - 1];

            if (m_repository.isSegmentAvailable(lastLinkID)) {
                while (curDist < extraDistToAdd) {
                    lastLinkID = m_repository.getNextLink(lastLinkID);

                    if (isDestination(lastLinkID,0)) {
                        isLastSegAvailable = false;
                        break;
                    }

                    isLastSegAvailable = m_repository.isSegmentAvailable(lastLinkID);
                    if (!isLastSegAvailable) {
                        break;
                    }

                    int lastSegLength = m_repository.calcSegmentLength(lastLinkID);

                    curDist += lastSegLength;

                    if (maxNumReached) {
                        // Example: with 100 m to add and a 60 m link, the whole link fits, so
                        // coverage ends DELTA_DISTANCE_ON_LAST_COVERED_LINK short of its end. With
                        // a 150 m link it ends 150 - (150 - 100) = 100 m in.
                        if (curDist <= extraDistToAdd) {
                            m_coveredLinksList.addElement(lastLinkID);
                            ret += 1;
                            m_lastLinkCoveredDist = lastSegLength - InstConf.DELTA_DISTANCE_ON_LAST_COVERED_LINK;
                            break;
                        } else {
                            m_coveredLinksList.addElement(lastLinkID);
                            ret += 1;
                            m_lastLinkCoveredDist = lastSegLength - (curDist - extraDistToAdd);
                            break;
                        }
                    } else {
                        m_coveredLinksList.addElement(lastLinkID);
                        ret += 1;
                    }
                }

                // Without the limit, links are added until the total reaches the target, and
                // coverage ends inside the last one. Example: 100 m with links of 40 and 80 gives
                // 120 in total and 80 - 20 = 60 m into the second. If the walk stopped at a
                // destination or missing segment, or extraDistToAdd is not positive, the earlier
                // value stays.
                if (isLastSegAvailable && !maxNumReached) {
                    m_lastLinkCoveredDist = m_repository.calcSegmentLength(lastLinkID) - (curDist - extraDistToAdd);
                }
            }
            return ret;
        }

        /// <summary>
        /// Maps the snapped roundabout angle to a general direction: 180 is straight, 0 is a
        /// U-turn, below 180 is right and above it is left, so a snapped 360 counts as left.
        /// </summary>
        public virtual int getRoundaboutDirection() {
            int curAngle = fixRoundaboutAngle(m_roundaboutAngle);
            int direction = -1;

            if (curAngle == 180) {
                direction = STRAIGHT;
            } else if (curAngle == 0) {
                direction = U_TURN;
            } else if (curAngle < 180) {
                direction = RIGHT;
            } else {
                direction = LEFT;
            }

            return direction;
        }

        /// <summary>
        /// Chooses an icon code from junction type, road types and direction. Most cases choose
        /// within a pair: the first code for LEFT and the second for any other direction, while
        /// U-turns and roundabouts choose by drive side. Returns -1 when nothing matches, except
        /// that a straight direction falls back to 0.
        /// </summary>
        public virtual int calcIconCode(bool isRightDriveSide, int destinationSide) {
            int iconCode = -1;

            bool isLeftDirection = m_direction == LEFT;

            switch (m_junctionType) {
                case JT_NORMAL:
                    if (m_direction == U_TURN) {
                        iconCode = isRightDriveSide ? 21 : 22;
                    } else if (m_roadTypes == RT_NORMAL_TO_NORMAL || m_roadTypes == RT_NORMAL_TO_HIGHWAY) {
                        iconCode = isLeftDirection ? 1 : 2;
                    } else if (m_roadTypes == RT_HIGHWAY_TO_NORMAL) {
                        iconCode = isLeftDirection ? 24 : 25;
                    } else if (m_roadTypes == RT_HIGHWAY_TO_HIGHWAY) {
                        // On highway-to-highway turns, a next link equal to the recorded straight
                        // link selects a separate icon pair.
                        if (m_natStraightLinkID == m_firstParticipentLink.m_nextLink) {
                            iconCode = isLeftDirection ? 30 : 31;
                        } else {
                            iconCode = isLeftDirection ? 3 : 4;
                        }
                    }
                    break;
                case JT_BIFURCATION:
                    if (m_roadTypes == RT_HIGHWAY_TO_NORMAL) {
                        iconCode = isLeftDirection ? 24 : 25;
                    } else if (m_roadTypes == RT_HIGHWAY_TO_HIGHWAY) {
                        if (m_natStraightLinkID == m_firstParticipentLink.m_nextLink) {
                            iconCode = isLeftDirection ? 30 : 31;
                        } else {
                            iconCode = isLeftDirection ? 3 : 4;
                        }
                    } else if (m_roadTypes == RT_NORMAL_TO_NORMAL || m_roadTypes == RT_NORMAL_TO_HIGHWAY) {
                        switch (m_bifurcationType) {
                            case BT_FORK:
                                iconCode = isLeftDirection ? 26 : 27;
                                break;
                            case BT_BEAR:
                                iconCode = isLeftDirection ? 3 : 4;
                                break;
                        }
                    }
                    break;
                case JT_T_JUNCTION:
                    if (m_direction == U_TURN) {
                        iconCode = isRightDriveSide ? 21 : 22;
                    } else if (m_roadTypes == RT_NORMAL_TO_NORMAL || m_roadTypes == RT_NORMAL_TO_HIGHWAY) {
                        iconCode = isLeftDirection ? 28 : 29;
                    } else if (m_roadTypes == RT_HIGHWAY_TO_NORMAL) {
                        iconCode = isLeftDirection ? 24 : 25;
                    } else if (m_roadTypes == RT_HIGHWAY_TO_HIGHWAY) {
                        if (m_natStraightLinkID == m_firstParticipentLink.m_nextLink) {
                            iconCode = isLeftDirection ? 30 : 31;
                        } else {
                            iconCode = isLeftDirection ? 3 : 4;
                        }
                    }
                    break;
                case JT_ROUNDABOUT:
                    int curAngle = fixRoundaboutAngle(m_roundaboutAngle);
                    // The angle is snapped to 45 degree steps first; 0 and 45 share a code, and
                    // values outside 0 to 360 leave -1.
                    switch (curAngle) {
                        case 45:
                        case 0:
                            iconCode = isRightDriveSide ? 13 : 11;
                            break;
                        case 90:
                            iconCode = isRightDriveSide ? 14 : 10;
                            break;
                        case 135:
                            iconCode = isRightDriveSide ? 15 : 9;
                            break;
                        case 180:
                            iconCode = isRightDriveSide ? 16 : 8;
                            break;
                        case 225:
                            iconCode = isRightDriveSide ? 17 : 7;
                            break;
                        case 270:
                            iconCode = isRightDriveSide ? 18 : 6;
                            break;
                        case 315:
                            iconCode = isRightDriveSide ? 19 : 5;
                            break;
                        case 360:
                            iconCode = isRightDriveSide ? 20 : 12;
                            break;
                    }
                    break;
                case JT_DESTINATION:
                    iconCode = 23;
                    break;
            }

            if (iconCode == -1 && m_direction == STRAIGHT) {
                iconCode = 0;
            }

            return iconCode;
        }

        /// <summary>
        /// Rounds to the nearest multiple of 45 using integer division: up to 22 past a step rounds
        /// down, 23 or more rounds up. Examples: 100 gives 122 / 45 * 45 = 90, 113 gives 135 / 45 *
        /// 45 = 135, and 340 gives 360.
        /// </summary>
        private int fixRoundaboutAngle(int angle) {
            int fixedAngle = (angle+22) / 45 * 45;

            return fixedAngle;
        }
    }
}
