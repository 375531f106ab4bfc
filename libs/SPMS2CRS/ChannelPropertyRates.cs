using System;

namespace SPMS2CRS
{
    /// <summary>A rate plan of a channel property: the venue's rate and the channel's code for it.</summary>
    [Serializable]
    public class ChannelPropertyRates
    {
        public int ChannelPropertyID { get; set; }
        public int RateNameID { get; set; }
        public string RateName { get; set; }
        public string RateCode { get; set; }
    }
}
