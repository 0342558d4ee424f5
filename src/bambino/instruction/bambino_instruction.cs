/// <summary>
/// Builds a four-level jagged int array whose innermost arrays start zero-filled, and defines a
/// mutable holder of icon, street-name, text, center, distance, time and link fields that init0
/// returns to its unset markers.
/// </summary>
static class RectangularArrays {
  internal static int[][][][] ReturnRectangularIntArray(int Size1, int Size2, int Size3, int Size4)
  {
    // Each level is a separate allocation, so sizes (2,3,4,5) create 2 + 6 + 24 arrays below this
    // one, holding 120 ints in all; a negative size throws.
    int[][][][] newArray = new int[Size1][][][];
    for (int array1 = 0; array1 < Size1; array1++)
    {
      newArray[array1] = new int[Size2][][];
      for (int array2 = 0; array2 < Size2; array2++)
      {
        newArray[array1][array2] = new int[Size3][];
        for (int array3 = 0; array3 < Size3; array3++)
          newArray[array1][array2][array3] = new int[Size4];
      }
    }

    return newArray;
  }
}
namespace bambino.instruction {
    using System;
    internal sealed class ItineraryInfo {
        public int m_iconCode;
        public int m_raExitNumber;
        public String m_currStreetName;
        public String m_nextStreetName;
        public String m_textRich;
        /// <summary>
        /// long.MinValue marks the center as unset, the same value init0 restores.
        /// </summary>
        public long m_center = long.MinValue;
        public int m_distToDestination;
        public int m_timeToDestination;
        public int m_distToManeuver;
        public int m_maneuverLinkID;
        /// <summary>
        /// Sets -1 for the codes, distances and time, null for the texts, long.MinValue for the
        /// center and 0 for the link ID; before this runs, a new object's int fields are 0, not -1.
        /// </summary>
        public void init0() {
            m_iconCode = - 1;
            m_raExitNumber = - 1;
            m_currStreetName = null;
            m_nextStreetName = null;
            m_textRich = null;
            m_center = long.MinValue;
            m_distToDestination = - 1;
            m_timeToDestination = - 1;
            m_distToManeuver = - 1;
            m_maneuverLinkID = 0;
        }
    }
}
