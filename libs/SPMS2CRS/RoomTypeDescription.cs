/*
 * Holds a room type's listing texts for the locale named in Locale as a plain serializable record.
 * Nothing checks Locale's form, and every text stays null until it is set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace SPMS2CRS
{
    /// <summary>The listing texts of a room type in one locale.</summary>
    [Serializable]
    public partial class RoomTypeDescription
    {
        public String Name { get; set; }
        public String Locale { get; set; }
        public String Summary { get; set; }
        public String Access { get; set; }
        public String Interaction { get; set; }
        public String NeighborOverview { get; set; }
        public String Notes { get; set; }
        public String Space { get; set; }
        public String Transit { get; set; }
        public String HouseRules { get; set; }
    }
}
