/*
 * Copies a channel property's rate plan between the hub's SPMS2CRS.ChannelPropertyRates and this
 * screen-side class, with one Map overload per direction that C# picks by the argument's type.
 */
namespace ChannelManagement.Classes
{
    /// <summary>A rate plan of a channel property: the venue's rate and the channel's code for it.</summary>
    public class ChannelPropertyRates
    {
        public int ChannelPropertyID { get; set; }
        public int RateNameID { get; set; }
        public string RateName { get; set; }
        public string RateCode { get; set; }

        public static ChannelPropertyRates Map(SPMS2CRS.ChannelPropertyRates pRate)
        {
            return new ChannelPropertyRates
            {
                ChannelPropertyID = pRate.ChannelPropertyID,
                RateNameID = pRate.RateNameID,
                RateName = pRate.RateName,
                RateCode = pRate.RateCode
            };
        }

        /// <summary>
        /// Mirror of the overload above: each property added to this class needs a line in both
        /// overloads or it is lost in one direction, and a null pRate throws
        /// NullReferenceException.
        /// </summary>
        public static SPMS2CRS.ChannelPropertyRates Map(ChannelPropertyRates pRate)
        {
            return new SPMS2CRS.ChannelPropertyRates
            {
                ChannelPropertyID = pRate.ChannelPropertyID,
                RateNameID = pRate.RateNameID,
                RateName = pRate.RateName,
                RateCode = pRate.RateCode
            };
        }
    }
}
