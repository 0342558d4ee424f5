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

        /// <summary>
        /// These fields are static but not readonly, so they can be changed at run time; InstUtil
        /// reads them again on every call.
        /// </summary>
        internal static int NORMAL_NUM_SUCCESSORS = 2;
        internal static int U_TURN_ANGLE_MARGIN = 10;
        internal static int MIN_DIST_TO_DEST = 20;

        /// <summary>
        /// Maneuver map margins read by InstUtil.getMapMargins: road levels 1-2 use the highway
        /// value, 3-4 the main road value and 5 the street value. Roundabouts get two thirds of it.
        /// </summary>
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
        /// <summary>
        /// The destination value takes precedence over the pedestrian value and over the road level
        /// in getNowDistance and getNowTime.
        /// </summary>
        internal static int DESTINATION_NOW_DIST = 20;
        /// <summary>
        /// Also the "now" threshold for car instruction texts and the offset for the pedestrian
        /// start range in InstUtil.
        /// </summary>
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
        /** Road types up to this one are highways */
        internal const int MIN_HIGHWAY_ROAD_TYPE = 2;

        /** Lowest speed (m/s) assumed when sound play ranges are calculated */
        internal const int ASSUMED_SPEED_FOR_RANGE_CALC = 14;

        /** Instruction text types, in the order of InstUtil's key map */
        internal const int INST_TEXT_IN_DIST_FROM_TO_NAME = 0;
        /// <summary>
        /// Values 0 to 5 index the last dimension of InstUtil's key map, and INST_TEXT_NUM_OF_TYPES
        /// sizes that dimension, so any new type must go before it.
        /// </summary>
        internal const int INST_TEXT_IN_DIST_TO_NAME = 1;
        internal const int INST_TEXT_IN_DIST_FROM_NAME = 2;
        internal const int INST_TEXT_IN_DIST = 3;
        internal const int INST_TEXT_NOW_WITH_NAME = 4;
        internal const int INST_TEXT_NOW = 5;
        internal const int INST_TEXT_NUM_OF_TYPES = 6;

        /** Pedestrian maneuver map: the arrow's length before and after the maneuver */
        internal const int PED_BEFORE_DIST = 30;
        internal const int PED_AFTER_DIST = 20;

        /** Maximum number of roundabout points averaged into the map pivot */
        internal const int MAX_ROUNDABOUTS_POINTS = 12;

        /**
         * Warning sounds: the distance (meters) each is placed at and its distance code
         * (1 km, 1 mile, 500 m, half a mile; 300 m and a quarter mile are codes 3 and 7)
         */
        internal const int IN_X_KM = 1000;
        internal const int IN_X_KM_PARAMS = 4;
        internal const int IN_X_MILES = 1609;
        internal const int IN_X_MILES_PARAMS = 6;
        internal const int IN_X_METERS = 500;
        internal const int IN_X_METERS_PARAMS = 10;
        internal const int IN_X_YARDS = 805;
        internal const int IN_X_YARDS_PARAMS = 8;
        internal const int IN_XXX_METERS = 300;
        internal const int IN_XXX_YARDS = 402;

        public const int WORST_GPS_ACCURACY = 40;
        public const int BEST_GPS_ACCURACY = 3;
    }
}
