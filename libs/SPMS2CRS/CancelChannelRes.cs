using System;
using System.Collections.Generic;
using System.Drawing;

namespace SPMS2CRS
{
    /// <summary>A request to cancel a reservation on the channel it came from.</summary>
    [Serializable]
    public partial class CancelChannelRes
    {
        public int ChannelID { get; set; }
        public int VenueID { get; set; }
        public int ChannelPropertyID { get; set; }
        public String WebResNumber { get; set; }
        public String CancelReason { get; set; }
        public String CancelSubReason { get; set; }
        public String MessageToGuest { get; set; }
        public String MessageToChannel { get; set; }
    }
}
