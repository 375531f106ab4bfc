/*
 * Records and reads back what was sent for a reservation, in the SdReservationCorrespondence
 * table. AddCorrospondenceLog writes one row per sending and stamps it with the local clock.
 * GetCorrespondenceLogList maps the rows of one reservation back onto this class, newest first.
 */
using System;
using System.Collections.Generic;
using SdlUtils.Enums;

namespace SdlUtils
{
    /// <summary>What was sent to the guests of a reservation, how and to whom (SdReservationCorrespondence).</summary>
    public partial class ReservationsCorrespondenceLog
    {
        public int LogID = -1;
        public int ReservationID = -1;
        public int UserID = -1;
        public string DocumentName = "";
        /// <summary>A CorrespondenceMethod.</summary>
        public int Method;
        public string EmailBody = "";
        public string SentToEmail = "";
        public DateTime DateSent;

        /// <summary>Writes a sending to the reservation's correspondence log.</summary>
        public static void AddCorrospondenceLog(int pReservationID, int pUserID, string pDocumentName, CorrespondenceMethod pMethod, string pEmailBody, string pSentToEmail)
        {
            // A user ID of zero or less is stored as null, not as the number, and null strings are
            // stored as empty. DateSent comes from DateTime.Now at the call, so callers cannot
            // back-date a row.
            PosDb.SaveRow("SdReservationCorrespondence", "LogID", -1, true, new Dictionary<string, object>()
            {
                { "ReservationID", pReservationID }, { "UserID", pUserID > 0 ? (object)pUserID : null }, { "DocumentName", pDocumentName ?? "" }, { "Method", (int)pMethod },
                { "EmailBody", pEmailBody ?? "" }, { "SentToEmail", pSentToEmail ?? "" }, { "DateSent", DateTime.Now }
            });
        }

        /// <summary>The reservation's correspondence log, the latest first.</summary>
        public static List<ReservationsCorrespondenceLog> GetCorrespondenceLogList(int pReservationID)
        {
            // Columns are read by position, so each index in the mapping must match the order of
            // the SELECT list. Rows with the same DateSent fall back to LogID descending, which
            // keeps their order stable.
            return PosDb.Rows("SELECT LogID, ReservationID, UserID, DocumentName, Method, EmailBody, SentToEmail, DateSent FROM SdReservationCorrespondence WITH (NOLOCK) WHERE ReservationID = " + pReservationID +
                              " ORDER BY DateSent DESC, LogID DESC",
                (D, R) => new ReservationsCorrespondenceLog()
                {
                    LogID = D.SQLGetId(R, 0), ReservationID = D.SQLGetId(R, 1), UserID = D.SQLGetId(R, 2), DocumentName = D.SQLGetString(R, 3), Method = D.SQLGetId(R, 4),
                    EmailBody = D.SQLGetString(R, 5), SentToEmail = D.SQLGetString(R, 6), DateSent = D.SQLGetDateTime(R, 7)
                });
        }
    }
}
