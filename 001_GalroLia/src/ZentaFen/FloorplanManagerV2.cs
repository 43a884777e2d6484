using System;
using UnityEngine;

namespace ZentaFen
{
    /// <summary>
    /// Holds the mode of the floorplan screens: editing, or time travel, where waypoints captured after
    /// timeTravelStartTime (or more than maxTimetravelIntervalInH hours apart) count as done.
    /// </summary>
    public class FloorplanManagerV2 : MonoBehaviour
    {
        public enum Mode { edit, timetravel }

        /// <summary>Set each time a floorplan screen is built</summary>
        public static DateTime timeTravelStartTime = DateTime.UtcNow;

        Mode mode = Mode.edit;
        double maxTimetravelIntervalInH;

        public static FloorplanManagerV2 instance(bool createIfNull = true) {
            return Singleton.instance<FloorplanManagerV2>(createIfNull);
        }

        public void setMode(Mode mode, double maxTimetravelIntervalInH = 0) {
            this.mode = mode;
            this.maxTimetravelIntervalInH = maxTimetravelIntervalInH;
        }

        public Mode getMode() { return mode; }

        public double getMaxTimetravelIntervalInH() { return maxTimetravelIntervalInH; }
    }
}
