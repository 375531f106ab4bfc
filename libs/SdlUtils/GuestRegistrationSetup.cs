/*
 * Saves the active venue's online registration form. A null form or one naming another venue is
 * refused; otherwise the venue's old row is deleted and one new row is inserted, then an admin
 * activity is logged. The yes/no questions are written into the SQL text, while the welcome and
 * terms texts are passed as parameters.
 */
using System.Data;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using SdlUtils.Enums;

namespace SdlUtils
{
    /// <summary>The venue's online registration form (SdGuestRegistrationSetup, one row a venue).</summary>
    public partial class GuestRegistrationSetup
    {
        /// <summary>Keeps the form of this venue (VenueID 0 or this venue's); false for another venue.</summary>
        public static bool SaveSetupInfo(SPMS2CRS.GuestRegistrationSetup pSetupInfo)
        {
            int lVenueID = SdlCache.ActiveVenue.VenueID;
            // A form VenueID of 0 or below names no venue and is saved under the active one. For
            // example, with active venue 5, a form with VenueID 0 is saved as venue 5, and a form
            // with VenueID 7 returns false.
            if (pSetupInfo == null || (pSetupInfo.VenueID > 0 && pSetupInfo.VenueID != lVenueID))
            {
                return false;
            }
            // Deleting first keeps a single row per venue, so each save replaces the form rather
            // than adding another row.
            PosDb.Execute("DELETE FROM SdGuestRegistrationSetup WHERE VenueID = " + lVenueID);
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                lDb.CreateCommand("INSERT INTO SdGuestRegistrationSetup (VenueID, AskIDNumber, AskAddress, AskNationality, AskVehicleRegistration, RequireSignature, WelcomeText, TermsText) VALUES (" + lVenueID + ", " +
                                  DatabaseHandler.SQLBoolean(pSetupInfo.AskIDNumber) + ", " + DatabaseHandler.SQLBoolean(pSetupInfo.AskAddress) + ", " + DatabaseHandler.SQLBoolean(pSetupInfo.AskNationality) + ", " +
                                  DatabaseHandler.SQLBoolean(pSetupInfo.AskVehicleRegistration) + ", " + DatabaseHandler.SQLBoolean(pSetupInfo.RequireSignature) + ", @WelcomeText, @TermsText)", null);
                // A null welcome or terms text is stored as an empty string.
                lDb.AddParameter("@WelcomeText", DbType.String, pSetupInfo.WelcomeText ?? "", ParameterDirection.Input);
                lDb.AddParameter("@TermsText", DbType.String, pSetupInfo.TermsText ?? "", ParameterDirection.Input);
                lDb.ExecuteNonQuery();
            }
            SdlActivityLog.AddActivity("Online registration form saved", ActivityCategory.Admin, lVenueID, -1);
            return true;
        }
    }
}
