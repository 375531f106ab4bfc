using System;
using System.Collections.Generic;

namespace SPMS2CRS
{
    /// <summary>A rate of the venue linked to a channel, with the channel's code for it.</summary>
    [Serializable]
    public struct VenueChannelRatesStruct
    {
        public int ChannelID;
        public int VenueID;
        public string RateName;
        public int RateNameID;
        public string RateCode;
    }

    /// <summary>A channel with the venue's settings on it and the products (rooms) linked to it.</summary>
    [Serializable]
    public struct VenueChannelInfo
    {
        public SdlChannel mChannel;
        public SdlVenueChannel mVenueChannel;
        public List<int> ProductIDs;
    }

    public partial class SdlVenueChannel
    {
        /// <summary>Whether the venue saves the commission of a channel.</summary>
        [Serializable]
        public struct SaveCommsStruct
        {
            public int ChannelID;
            public bool SaveComms;
        }

        /// <summary>A rate of the venue that a channel (property) sells, as channel management links it.</summary>
        [Serializable]
        public class ChannelManagerRateInfo
        {
            public int VenueID { get; set; }
            public int ChannelID { get; set; }
            public int ChannelPropertyID { get; set; }
            public int RateNameID { get; set; }
            public string RateName { get; set; }
            public string RateDesc { get; set; }
            public bool IsPackage { get; set; }
            public bool IsPackageInclusive { get; set; }
            public int CurrencyNumber { get; set; }
            public string CurrencySymbol { get; set; }
        }
    }
}
