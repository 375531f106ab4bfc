/*
 * Reads the point-of-sale settings of one venue from its SdVenue row into a settings object with a
 * single query. Where the venue has no row, the object comes back with its field defaults: empty
 * text, zeros, false, and an empty remote address with port 0.
 */
using System;
using System.Data.Common;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using SdlUtils.Structs;

namespace SdlUtils.Config
{
    /// <summary>The venue's point-of-sale settings: the POS columns of its SdVenue row.</summary>
    public class POSVenueSettings
    {
        public bool ActiveOutsInPOS;
        public bool AllocateSupervisorPaymentsToWaiter;
        public bool AutoInvPostedDebtorsFromPOS;
        public bool PromptReason;
        public string Child1Text = "";
        public string Child2Text = "";
        public string Child3Text = "";
        public string CurrencySymbol = "";
        public int DefaultRateNameID;
        public int DefaultScaleProductID;
        public int ScaleEANCode;
        public string ZapperSiteID = "";
        public string NightsBridgeBBID = "";
        public string NightsBridgeAPIUrl = "";
        /// <summary>
        /// Created here with empty address and port 0 so that it is never null; Load fills its
        /// members in place.
        /// </summary>
        public POSRemoteRes POSRemoteRes = new POSRemoteRes() { IPAddressString = "", IPPort = 0 };
        public string SharedDatabase = "";
        public int LongStayNights;
        public int ESDDeviceID;
        public int LicensedApps;

        /// <summary>The settings of the venue's row (defaults where the venue has none).</summary>
        public static POSVenueSettings Load(int pVenueID)
        {
            POSVenueSettings lSettings = new POSVenueSettings();
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                // The reads below take columns by position, so this list and their order must
                // change together.
                lDb.CreateCommand("SELECT ActiveOutsInPOS, AllocateSupervisorPaymentsToWaiter, AutoInvPostedDebtorsFromPOS, PromptReason, Child1Text, Child2Text, Child3Text, " +
                                  "CurrencySymbol, DefaultRateNameID, DefaultScaleProductID, ScaleEANCode, ZapperSiteID, NightsBridgeBBID, NightsBridgeAPIUrl, " +
                                  "POSRemoteResIPAddress, POSRemoteResIPPort, SharedDatabase, LongStayNights, ESDDeviceID, LicensedApps FROM SdVenue WITH (NOLOCK) WHERE VenueID=" + pVenueID.ToString(), null);
                using (DbDataReader lReader = lDb.ExecuteReader())
                {
                    if (lReader.Read())
                    {
                        // The ordinal advances once per read; adding a column in the middle of the
                        // SELECT shifts every later read.
                        int i = 0;
                        lSettings.ActiveOutsInPOS = lDb.SQLGetBoolean(lReader, i++);
                        lSettings.AllocateSupervisorPaymentsToWaiter = lDb.SQLGetBoolean(lReader, i++);
                        lSettings.AutoInvPostedDebtorsFromPOS = lDb.SQLGetBoolean(lReader, i++);
                        lSettings.PromptReason = lDb.SQLGetBoolean(lReader, i++);
                        lSettings.Child1Text = lDb.SQLGetString(lReader, i++);
                        lSettings.Child2Text = lDb.SQLGetString(lReader, i++);
                        lSettings.Child3Text = lDb.SQLGetString(lReader, i++);
                        lSettings.CurrencySymbol = lDb.SQLGetString(lReader, i++);
                        // IDs and numbers such as ScaleEANCode, LongStayNights and LicensedApps
                        // are all read with SQLGetId.
                        lSettings.DefaultRateNameID = lDb.SQLGetId(lReader, i++);
                        lSettings.DefaultScaleProductID = lDb.SQLGetId(lReader, i++);
                        lSettings.ScaleEANCode = lDb.SQLGetId(lReader, i++);
                        lSettings.ZapperSiteID = lDb.SQLGetString(lReader, i++);
                        lSettings.NightsBridgeBBID = lDb.SQLGetString(lReader, i++);
                        lSettings.NightsBridgeAPIUrl = lDb.SQLGetString(lReader, i++);
                        // Address and port go into the members of the existing POSRemoteRes rather
                        // than into a new value.
                        lSettings.POSRemoteRes.IPAddressString = lDb.SQLGetString(lReader, i++);
                        lSettings.POSRemoteRes.IPPort = lDb.SQLGetId(lReader, i++);
                        lSettings.SharedDatabase = lDb.SQLGetString(lReader, i++);
                        lSettings.LongStayNights = lDb.SQLGetId(lReader, i++);
                        lSettings.ESDDeviceID = lDb.SQLGetId(lReader, i++);
                        lSettings.LicensedApps = lDb.SQLGetId(lReader, i++);
                    }
                }
            }
            // Returned whether or not a row was found; the result alone does not tell a missing
            // venue from a row of defaults.
            return lSettings;
        }
    }
}
