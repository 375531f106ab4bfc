using System;

namespace SPMS2CRS
{
    /// <summary>A room (a PMS accommodation product) of a venue on the hub.</summary>
    [Serializable]
    public partial class SdlRoom
    {
        /// <summary>A room linked to a channel (and channel property).</summary>
        [Serializable]
        public class ChannelRooms
        {
            public int ChannelID { get; set; }
            public int ChannelPropertyID { get; set; }
            public int RoomID { get; set; }
            public int ProductTypeID { get; set; }
            public int ProductID { get; set; }
        }

        public int RoomID { get; set; }
        public int VenueID { get; set; }
        public int ProductID { get; set; }
        public int ProductTypeID { get; set; }
        public string ProductName { get; set; }
        public string Description { get; set; }
        public int DispSequence { get; set; }
        public bool ShowCRS { get; set; }
        public bool ShowWebsite { get; set; }
        public bool ShowIntegrator { get; set; }
    }
}
