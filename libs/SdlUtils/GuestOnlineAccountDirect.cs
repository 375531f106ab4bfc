using System;
using System.Data;
using Newtonsoft.Json;
using SBase;
using SdlUtils.Enums;

namespace SdlUtils
{
    /// <summary>What the guest portal does for a guest with an online account (SdGuestOnlineAccounts) of a reservation.</summary>
    public partial class GuestOnlineAccountDirect
    {
        /// <summary>A payment the guest made on the portal: its amount, payment type and the card reference.</summary>
        public class PaymentData
        {
            public decimal Amount;
            public int PaymentTypeID = -1;
            public string Reference = "";
        }

        /// <summary>Writes what the portal reports into the program's log, with the object it sends as JSON.</summary>
        public static void WriteDebugLog(int pResID, int pContactID, string pComponentName, string pMessage, object pObject)
        {
            Utils.WriteLog("Guest portal " + pComponentName + " (reservation " + pResID + ", contact " + pContactID + "): " + pMessage +
                           (pObject == null ? "" : " " + JsonConvert.SerializeObject(pObject, Formatting.None)), Utils.LogType.DEBUG);
        }

        /// <summary>Keeps the address the guest wants the invoice sent to; false where the guest has no online account.</summary>
        public bool SaveInvoiceOption(int pResID, int pContactID, string pEmailAddress)
        {
            return PosDb.Execute("UPDATE SdGuestOnlineAccounts SET InvoiceEmail = " + Utils.SQLString(pEmailAddress ?? "", false) + where(pResID, pContactID)) > 0;
        }

        /// <summary>
        /// Books the guest's payment on the reservation (a payment line of the guest); false where the guest has no online
        /// account, the amount is not above 0 or the payment type is not known.
        /// </summary>
        public bool SavePayment(int pResID, int pContactID, PaymentData pPaymentData)
        {
            if (Utils.CountRows("SdGuestOnlineAccounts", where(pResID, pContactID)) == 0 || pPaymentData == null || pPaymentData.Amount <= 0 ||
                !SdlCache.PaymentTypes.Exists(P => P.PaymentTypeID == pPaymentData.PaymentTypeID))
            {
                return false;
            }
            SdhTransaction lPayment = new SdhTransaction(TransactionTypes.EPayment)
            {
                ReservationID = pResID, ContactID = pContactID, PaymentTypeID = pPaymentData.PaymentTypeID, Amount = -pPaymentData.Amount, UnitPrice = -pPaymentData.Amount,
                CreditCardReference = pPaymentData.Reference ?? "", Comments = ("Paid online " + pPaymentData.Reference).Trim(), TerminalID = "Online"
            };
            SdhTransaction.SaveReservationTransaction(ref lPayment, -1);
            SdlActivityLog.AddActivity("Guest " + pContactID + " paid " + pPaymentData.Amount.ToString("0.00") + " online", ActivityCategory.Reservations, pResID, -1);
            return lPayment.TransactionID > 0;
        }

        /// <summary>Keeps what the guest writes to the venue for the front desk; false where the guest has no online account or wrote nothing.</summary>
        public bool SaveServiceMessage(int pResID, int pContactID, string pRemarks)
        {
            if (String.IsNullOrEmpty(pRemarks) || Utils.CountRows("SdGuestOnlineAccounts", where(pResID, pContactID)) == 0)
            {
                return false;
            }
            return PosDb.InsertIdentity("INSERT INTO SdGuestOnlineComments (ReservationID, ContactID, Comment, DateCreated, IsActive) VALUES (" + pResID + ", " + pContactID + ", @Comment, GETDATE(), 1)",
                                        D => D.AddParameter("@Comment", DbType.String, pRemarks, ParameterDirection.Input)) > 0;
        }

        static string where(int pResID, int pContactID)
        {
            return " WHERE ReservationID = " + pResID + " AND ContactID = " + pContactID;
        }
    }
}
