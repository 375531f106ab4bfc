using System.Collections.Generic;

namespace SdlUtils.Structs
{
    /// <summary>The hours in which online orders are taken, a line per day of the week (Sunday first).</summary>
    public class OnlineOrderingOperatingHours
    {
        /// <summary>A day's hours: whether orders are taken, from OpenTime to CloseTime ("HH:mm").</summary>
        public struct OperatingDay
        {
            public int DayOfWeek;
            public string Day;
            public bool IsOpen;
            public string OpenTime;
            public string CloseTime;
        }

        public List<OperatingDay> Days = new List<OperatingDay>();
    }
}
