using System;
using System.Collections.Generic;
using System.Linq;
using SBase;
using SdlUtils.Enums;

namespace SdlUtils
{
    /// <summary>The guests' online accounts (SdGuestOnlineAccounts): a guest of a reservation who may see and pay the stay online.</summary>
    public partial class GuestOnlineAccount
    {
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
    }
}
