using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SBase;
using SdlUtils.Enums;
using SdlUtils.Structs;

namespace SdlUtils
{
    /// <summary>
    /// The guests' online accounts (SdGuestOnlineAccounts): a guest in house is sent an activation (an e-mail with a code
    /// for the guest portal, or for the eGuest app) and may then pay, choose how to get the invoice and write to the venue;
    /// what the guests write (SdGuestOnlineComments) waits for the front desk to act on it.
    /// </summary>
    public partial class GuestOnlineAccount
    {
        /// <summary>A guest of a reservation in house, and when an activation was last sent to the guest.</summary>
        public class GuestsStruct
        {
            public int ReservationID = -1;
            public int ContactID = -1;
            public string Name = "";
            public string EmailAddress = "";
            public string RoomName = "";
            public DateTime DateArrival;
            public DateTime DateDeparture;
            public DateTime DateActivationSent;
        }

        /// <summary>The reservations and guests to list (all in house where both are empty).</summary>
        public class GuestsParams
        {
            public List<int> ResIDs = new List<int>();
            public List<int> ContactIDs = new List<int>();
        }

        /// <summary>What a guest wrote to the venue.</summary>
        public class GuestOnlineMessage
        {
            public int CommentID = -1;
            public int ReservationID = -1;
            public int ContactID = -1;
            public string Comment = "";
            public DateTime DateCreated;
        }

        /// <summary>The guests of the reservations checked in, those of pResIDs and pContactIDs where given.</summary>
        public static List<GuestsStruct> LoadAllInHouseGuests(List<int> pResIDs, List<int> pContactIDs)
        {
            string lWhere = "R.IsActive = 1 AND R.ReservationStatusID = " + (int)ResStatus.CheckedIn +
                            (pResIDs != null && pResIDs.Count > 0 ? " AND R.ReservationID IN (" + String.Join(",", pResIDs.Select(I => I.ToString()).ToArray()) + ")" : "") +
                            (pContactIDs != null && pContactIDs.Count > 0 ? " AND C.ContactID IN (" + String.Join(",", pContactIDs.Select(I => I.ToString()).ToArray()) + ")" : "");
            DataTable lTable = SdlData.GetTable("SELECT R.ReservationID, C.ContactID, C.Firstname, C.Lastname, C.EmailAddress, P.Name AS RoomName, R.DateArrival, R.DateDepart, A.DateSent " +
                "FROM SdReservations R INNER JOIN SxReservationContacts X ON X.ReservationID = R.ReservationID INNER JOIN " + SdlCache.GetSharedTableName("SdContacts") + " C ON C.ContactID = X.ContactID " +
                "LEFT JOIN SdlProducts P ON P.ProductID = R.ProductID LEFT JOIN SdGuestOnlineAccounts A ON A.ReservationID = R.ReservationID AND A.ContactID = C.ContactID " +
                "WHERE " + lWhere + " ORDER BY P.Name, C.Lastname");
            return lTable.Rows.Cast<DataRow>().Select(R => new GuestsStruct()
            {
                ReservationID = SdlData.GetInt(R, "ReservationID"), ContactID = SdlData.GetInt(R, "ContactID"),
                Name = (SdlData.GetString(R, "Firstname") + " " + SdlData.GetString(R, "Lastname")).Trim(), EmailAddress = SdlData.GetString(R, "EmailAddress"),
                RoomName = SdlData.GetString(R, "RoomName"), DateArrival = SdlData.GetDate(R, "DateArrival"), DateDeparture = SdlData.GetDate(R, "DateDepart"), DateActivationSent = SdlData.GetDate(R, "DateSent")
            }).ToList();
        }

        /// <summary>
        /// Sends each guest an e-mail with a new activation code of the guest portal (the eGuest app where pIsEGuest, with the
        /// venue's eGuest text). ID answers how many were sent; a guest without an e-mail address is named in the message.
        /// </summary>
        public static ResponseStruct SendActivations(List<GuestsStruct> pGuests, int pActiveUserID, bool pIsEGuest)
        {
            List<string> lNotSent = new List<string>();
            int lSent = 0;
            string lVenue = SdlCache.ActiveVenue.Name;
            string lText = pIsEGuest ? SdlData.GetString(SdlData.GetTable("SELECT EGuestText FROM SdVenue WITH (NOLOCK) WHERE VenueID = " + SdlCache.ActiveVenue.VenueID).Rows[0], "EGuestText") : "";
            foreach (GuestsStruct lGuest in pGuests ?? new List<GuestsStruct>())
            {
                if (String.IsNullOrEmpty(lGuest.EmailAddress) || !lGuest.EmailAddress.Contains("@"))
                {
                    lNotSent.Add(String.IsNullOrEmpty(lGuest.Name) ? "contact " + lGuest.ContactID : lGuest.Name);
                    continue;
                }
                string lCode = Guid.NewGuid().ToString("N");
                string lWhere = " WHERE ReservationID = " + lGuest.ReservationID + " AND ContactID = " + lGuest.ContactID;
                string lSet = "ActivationCode = '" + lCode + "', IsEGuest = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(pIsEGuest) + ", DateSent = GETDATE(), SentByUserID = " + pActiveUserID;
                if (PosDb.Execute("UPDATE SdGuestOnlineAccounts SET " + lSet + lWhere) <= 0)
                {
                    PosDb.Execute("INSERT INTO SdGuestOnlineAccounts (ReservationID, ContactID) VALUES (" + lGuest.ReservationID + ", " + lGuest.ContactID + ")");
                    PosDb.Execute("UPDATE SdGuestOnlineAccounts SET " + lSet + lWhere);
                }
                Utils.SendMail(lGuest.EmailAddress, (pIsEGuest ? "Your eGuest account at " : "Your guest account at ") + lVenue,
                               "Dear " + lGuest.Name + ",\r\n\r\n" + (String.IsNullOrEmpty(lText) ? "" : lText + "\r\n\r\n") + "Your activation code for reservation " + lGuest.ReservationID + ": " + lCode + "\r\n\r\n" + lVenue);
                lSent++;
            }
            SdlActivityLog.AddActivity(lSent + (pIsEGuest ? " eGuest" : " guest online account") + " activations sent", ActivityCategory.Reservations, -1, pActiveUserID);
            return new ResponseStruct()
            {
                Result = lNotSent.Count == 0, ID = lSent, CaptionText = "Activations",
                MessageText = lSent + " activations sent" + (lNotSent.Count > 0 ? "; no e-mail address for: " + String.Join(", ", lNotSent.ToArray()) : "")
            };
        }

        /// <summary>True where the guest's online account for the reservation has been activated (an activation code sent) and the reservation is still active and not checked out or cancelled.</summary>
        public static bool CheckIfGuestActive(int pReservationID, int pContactID)
        {
            return SBase.Utils.CountRows("SdGuestOnlineAccounts A INNER JOIN SdReservations R ON R.ReservationID = A.ReservationID",
                                         "WHERE A.ReservationID = " + pReservationID + " AND A.ContactID = " + pContactID + " AND A.ActivationCode IS NOT NULL AND R.IsActive = 1 AND ISNULL(R.ReservationStatusID, 0) NOT IN (" +
                                         (int)ResStatus.CheckedOut + ", " + (int)ResStatus.Cancelled + ")") > 0;
        }

        /// <summary>
        /// Sends the message to pNumber (to each of its Numbers where pNumber is empty), each sending kept in the log of sent
        /// messages (SdSMSMessages); false where there was no number or the gateway did not take a message.
        /// </summary>
        public static bool SendSMS(Base.SdlSMSService.SMSMessage pMessage, int pActiveUserID, string pName, string pNumber)
        {
            List<string> lNumbers = String.IsNullOrEmpty(pNumber) ? (pMessage.Numbers ?? new List<string>()).Where(N => !String.IsNullOrEmpty(N)).ToList() : new List<string>() { pNumber };
            bool lSent = lNumbers.Count > 0;
            foreach (string lNumber in lNumbers)
            {
                try
                {
                    pMessage.MessageID = new Base.SdlSMSService.SdlSMSServiceClient().SendSMS(pMessage, lNumber);
                    PosDb.SaveRow("SdSMSMessages", "SMSID", -1, true, new Dictionary<string, object>()
                    {
                        { "UserID", pActiveUserID > 0 ? (object)pActiveUserID : null }, { "Name", pName ?? "" }, { "Number", lNumber }, { "Message", pMessage.Message ?? "" }, { "DateSent", DateTime.Now }
                    });
                }
                catch (System.Net.WebException ex)
                {
                    Utils.WriteLog(ex, Utils.LogType.Error);
                    lSent = false;
                }
            }
            return lSent;
        }

        /// <summary>Adds what a guest wrote to the remarks of the reservation, and takes it off the list; refused where it has been acted on.</summary>
        public static ResponseStruct ConvertGuestOnlineComment(GuestOnlineMessage pMessage, int pActiveUserID)
        {
            ResponseStruct lResponse = new ResponseStruct() { ID = pMessage.CommentID, CaptionText = "Guest comment", MessageText = "" };
            DataTable lTable = SdlData.GetTable("SELECT ReservationID, Comment FROM SdGuestOnlineComments WITH (NOLOCK) WHERE IsActive = 1 AND CommentID = " + pMessage.CommentID);
            SdhReservation lRes = lTable.Rows.Count == 0 ? new SdhReservation() : new SdhReservation(SdlData.GetInt(lTable.Rows[0], "ReservationID"));
            if (lRes.ReservationID <= 0)
            {
                lResponse.MessageText = "Comment " + pMessage.CommentID + " is not waiting for action";
                return lResponse;
            }
            lRes.Remarks = (lRes.Remarks + "\r\n" + SdlData.GetString(lTable.Rows[0], "Comment")).Trim();
            lResponse.Result = lRes.Save(pActiveUserID) && ActionRemoveGuestOnlineComments(new List<int>() { pMessage.CommentID }, pActiveUserID);
            lResponse.MessageText = lResponse.Result ? "Comment added to the remarks of reservation " + lRes.ReservationID : "The comment could not be added";
            return lResponse;
        }

        /// <summary>Takes what guests wrote off the list (no longer active, acted on by the user); false where none was waiting.</summary>
        public static bool ActionRemoveGuestOnlineComments(List<int> pCommentIDs, int pActiveUserID)
        {
            if (pCommentIDs == null || pCommentIDs.Count == 0)
            {
                return false;
            }
            return PosDb.Execute("UPDATE SdGuestOnlineComments SET IsActive = 0, Actioned_UserID = " + pActiveUserID + ", DateActioned = GETDATE() WHERE IsActive = 1 AND CommentID IN (" +
                                 String.Join(",", pCommentIDs.Select(I => I.ToString()).ToArray()) + ")") > 0;
        }
    }
}
