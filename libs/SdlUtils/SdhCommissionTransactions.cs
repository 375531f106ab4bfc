using System;
using SdlUtils.Enums;

namespace SdlUtils
{
    /// <summary>
    /// The commission lines owed to agents (expenses of the type Commission on the agent's account, SdhCommission): paying one
    /// books a payout of its amount to the agent (SdTransactions.CommissionPaid_TransactionID names it); writing one off cancels it.
    /// </summary>
    public partial class SdhCommissionTransactions
    {
        /// <summary>
        /// Pays (by pPaymentTypeID, a payout where it is not set) or writes off the commission line of pTransID with the reference;
        /// false where it is no commission line, is cancelled or was paid.
        /// </summary>
        public static bool AutoPayComms(int pTransID, string pReferenceText, bool pIsWriteOff, int pActiveUserID, int pPaymentTypeID)
        {
            SdhTransaction lCommission = new SdhTransaction();
            if (!lCommission.Load(pTransID) || lCommission.ExpenseTypeID != (int)ExpenseTypes.Commission || lCommission.Cancel_TransactionID > 0 ||
                SBase.Utils.CountRows("SdTransactions", "WHERE TransactionID = " + pTransID + " AND CommissionPaid_TransactionID IS NOT NULL") > 0)
            {
                return false;
            }
            if (pIsWriteOff)
            {
                return lCommission.CancelTransaction("Commission written off: " + pReferenceText, pActiveUserID);
            }
            SdhTransaction lPaid = new SdhTransaction(TransactionTypes.Payout)
            {
                Amount = -lCommission.Amount, Comments = "Commission paid: " + pReferenceText, PayoutReason = pReferenceText ?? "", IsPOSPrinted = true
            };
            if (!lPaid.SaveNew(lCommission.AccountID, lCommission.ReservationID, -1, pPaymentTypeID > 0 ? pPaymentTypeID : (int)PaymentTypes.Payout, false, pActiveUserID))
            {
                return false;
            }
            return PosDb.Execute("UPDATE SdTransactions SET CommissionPaid_TransactionID = " + lPaid.TransactionID + " WHERE TransactionID = " + pTransID) > 0;
        }
    }
}
