namespace bambino.instruction
{
    /**
    * Configuration constants of the Bambino Instruction Generator
    */
    public sealed class InstConf
    {
        /** Maximum distance to a maneuver position to accept a U-Turn/Bifurcation 
        merge. These distances are given on different street only */
        internal const int MAX_UTURN_MERGE_DIST_STREET = 25; 
        internal const int MAX_UTURN_MERGE_DIST_MAIN_ROAD = 30;
        internal const int MAX_UTURN_MERGE_DIST_SEC_HWY = 30;
        internal const int MAX_UTURN_MERGE_DIST_HWY = 35;
        internal const int MAX_UTURN_MERGE_DIST_MAJOR_HWY = 35;

        /** To check if the inst panel extension is required in a maneuver after 
        * the refinement step, this constant is subtracted to the distance of
        * the last covered link */
        internal const int DELTA_DISTANCE_ON_LAST_COVERED_LINK = 7;

        internal static int NORMAL_NUM_SUCCESSORS = 2;
        internal static int U_TURN_ANGLE_MARGIN = 10;
        internal static int MIN_DIST_TO_DEST = 20;

        internal static int HIGHWAY_MAP_MARGIN_DISTANCE = 120;
        internal static int MAIN_ROAD_MAP_MARGIN_DISTANCE = 80;
        internal static int STREET_MAP_MARGIN_DISTANCE = 80;
        internal static int PREPARE_SOUND_DIST_PERCENTAGE = 50;

        /**
         * Maximum distances before the actual maneuver point to start to play the
         * "now sounds"
         */
        internal static int MAJOR_HIGHWAY_NOW_DIST = 200;
        internal static int HIGHWAY_NOW_DIST = 160;
        internal static int SECONDARY_HIGHWAY_NOW_DIST = 75;
        internal static int MAIN_ROAD_NOW_DIST = 40;
        internal static int STREET_NOW_DIST = 40;
        internal static int DESTINATION_NOW_DIST = 20;
        public static int PEDESTRIAN_NOW_DIST = 30;

        /**
         * Maximum elapsed times before the actual maneuver point to start to play the
         * "now sounds"
         */
        internal static int MAJOR_HIGHWAY_NOW_TIME = 7000;
        internal static int HIGHWAY_NOW_TIME = 7000;
        internal static int SECONDARY_HIGHWAY_NOW_TIME = 6000;
        internal static int MAIN_ROAD_NOW_TIME = 5000;
        internal static int STREET_NOW_TIME = 5000;
        internal static int DESTINATION_NOW_TIME = 2000;
        internal static int PEDESTRIAN_NOW_TIME = 7000;

        /**
         * Composite maneuver distances: maximum 
         */
        internal static int HIGHWAY_COMPOSITE_DIST = 250;
        internal static int MAIN_ROAD_COMPOSITE_DIST = 150;
        internal static int STREET_COMPOSITE_DIST = 100;

        /**
         * Bifurcation distances: when a bifurcation is taken before the normal
         * expected distance.
         */
        internal static int BIFURCATION_EXTRA_EXIT_DIST = 130;

        /**
         * Junction distances: when a bifurcation is taken before the normal
         * expected distance.
         */
        internal static int JUNCTION_EXTRA_EXIT_DIST = 20;

        /*The maps always appears in composite maneuvers when this constant is true.
        This constant is for navigation testing */
        internal static bool SWITCH_COMPOSITE_MAPS = false;

        internal static int MIN_SPEED_TO_EARLY_WARNING_SOUNDS = 20 * 1000;

        internal static int MAN_MAP_ROUTE_DISTANCE = 400;
        public const int WORST_GPS_ACCURACY = 40;
        public const int BEST_GPS_ACCURACY = 3;
    }
}
