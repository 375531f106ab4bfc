using System;
using System.Collections.Generic;
using System.Data;
using DatabaseHandlers;
using SBase;

namespace SdlUtils
{
    /// <summary>
    /// A rule that cancels reservations of a status (a provisional booking) once they have stood unconfirmed for some hours
    /// after they were made (SdAutoCancelReservations, one rule a status).
    /// </summary>
    public class AutoCancelReservations
    {
        public int ReservationStatusID = -1;
        public int HoursAfterCreated;
        public string CancelReason = "";
        public bool IsActive;

        /// <summary>Saves the rule of its status; false where it names no status.</summary>
        public bool Save()
        {
            if (ReservationStatusID <= 0)
            {
                return false;
            }
            return PosDb.SaveRow("SdAutoCancelReservations", "ReservationStatusID", ReservationStatusID, false, new Dictionary<string, object>()
            {
                { "HoursAfterCreated", HoursAfterCreated }, { "CancelReason", CancelReason ?? "" }, { "IsActive", IsActive }
            }) > 0;
        }

        /// <summary>
        /// Cancels, by each active rule, the active reservations of its status made at least its hours ago (those taken off the
        /// automatic cancellation, SdReservations.AutoCancel, stay): their charges are reversed, what was paid stays as a credit.
        /// </summary>
        public static void DoAutoCancelReservations()
        {
            foreach (DataRow lRule in SdlData.GetTable("SELECT ReservationStatusID, HoursAfterCreated, CancelReason FROM SdAutoCancelReservations WITH (NOLOCK) WHERE IsActive = 1").Rows)
            {
                string lReason = SdlData.GetString(lRule, "CancelReason");
                foreach (DataRow lRes in SdlData.GetTable("SELECT ReservationID FROM SdReservations WITH (NOLOCK) WHERE IsActive = 1 AND AutoCancel = 1 AND ReservationStatusID = " +
                                                          SdlData.GetInt(lRule, "ReservationStatusID") + " AND DateCreated <= " + DatabaseHandler.SQLDate(DateTime.Now.AddHours(-SdlData.GetInt(lRule, "HoursAfterCreated")))).Rows)
                {
                    int lResID = SdlData.GetInt(lRes, "ReservationID");
                    if (SdhReservation.ProcessDeductDepositCancelation(new SdhReservation() { ReservationID = lResID }, lReason, false, true, -1))
                    {
                        PosDb.Execute("UPDATE SdReservations SET CancelDate = GETDATE(), CancelReason = " + Utils.SQLString("Auto-cancelled: " + lReason, false) + " WHERE ReservationID = " + lResID);
                    }
                }
            }
        }
    }
}
