/*
 * Gives the venue's point-of-sale settings as read-only properties, each passing straight through
 * to one POSVenueSettings object. That object is loaded for VenueID on the first read of any
 * property and kept in mPOSSettings; the getter never loads it again, so later changes to VenueID
 * or to the stored settings are not picked up.
 */
using SdlUtils.Config;
using SdlUtils.Structs;

namespace SdlUtils
{
    /// <summary>The venue's point-of-sale settings, read from its SdVenue row on first use.</summary>
    public partial class SdlVenueInfo
    {
        /// <summary>
        /// Null until the first read of posSettings, then holds the loaded settings for this
        /// instance.
        /// </summary>
        POSVenueSettings mPOSSettings;

        POSVenueSettings posSettings
        {
            get
            {
                if (mPOSSettings == null)
                {
                    // Loads with VenueID as it stands at this first read, so VenueID must be set
                    // before any setting is read.
                    mPOSSettings = POSVenueSettings.Load(VenueID);
                }
                return mPOSSettings;
            }
        }

        /// <summary>
        /// The first of these properties read triggers the load; later reads reuse the cached
        /// object.
        /// </summary>
        public bool ActiveOutsInPOS { get { return posSettings.ActiveOutsInPOS; } }
        public bool AllocateSupervisorPaymentsToWaiter { get { return posSettings.AllocateSupervisorPaymentsToWaiter; } }
        public bool AutoInvPostedDebtorsFromPOS { get { return posSettings.AutoInvPostedDebtorsFromPOS; } }
        public bool PromptReason { get { return posSettings.PromptReason; } }
        public string Child1Text { get { return posSettings.Child1Text; } }
        public string Child2Text { get { return posSettings.Child2Text; } }
        public string Child3Text { get { return posSettings.Child3Text; } }
        public string CurrencySymbol { get { return posSettings.CurrencySymbol; } }
        public int DefaultRateNameID { get { return posSettings.DefaultRateNameID; } }
        public int DefaultScaleProductID { get { return posSettings.DefaultScaleProductID; } }
        public int ScaleEANCode { get { return posSettings.ScaleEANCode; } }
        public string ZapperSiteID { get { return posSettings.ZapperSiteID; } }
        public string NightsBridgeBBID { get { return posSettings.NightsBridgeBBID; } }
        public string NightsBridgeAPIUrl { get { return posSettings.NightsBridgeAPIUrl; } }
        public POSRemoteRes POSRemoteRes { get { return posSettings.POSRemoteRes; } }
        public string SharedDatabase { get { return posSettings.SharedDatabase; } }
        public int LongStayNights { get { return posSettings.LongStayNights; } }
        public int ESDDeviceID { get { return posSettings.ESDDeviceID; } }
        public int LicensedApps { get { return posSettings.LicensedApps; } }
    }
}
