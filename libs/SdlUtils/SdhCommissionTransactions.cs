using System;
using System.Collections.Generic;
using System.Linq;
using SdlUtils.Enums;

namespace SdlUtils
{
    /// <summary>
    /// The commission lines owed to agents (expenses of the type Commission on the agent's account, SdhCommission): paying one
    /// books a payout of its amount to the agent (SdTransactions.CommissionPaid_TransactionID names it); writing one off cancels it.
    /// </summary>
    public partial class SdhCommissionTransactions
    {
        /// <summary>A commission line: the stay it was earned on, its guest, when it is due, the commission and whether it was paid.</summary>
        public class CommissionLine
        {
            public int TransactionID;
            public int ReservationID;
            public string GuestName = "";
            public DateTime DateEffective;
            public decimal Amount;
            public bool IsPaid;
        }

        public int AccountID = -1;
        public string AccountName = "";
        public List<CommissionLine> Transactions = new List<CommissionLine>();
        /// <summary>The commission not paid yet, and that paid.</summary>
        public decimal TotalDue;
        public decimal TotalPaid;

        public SdhCommissionTransactions()
        {
        }

        /// <summary>The agent's commission lines that stand (not cancelled), by date, with what is due and what was paid.</summary>
        public SdhCommissionTransactions(int pAccountID)
        {
            AccountID = pAccountID;
            AccountName = SdlAccount.GetName(pAccountID);
            Transactions = PosDb.Rows("SELECT TransactionID, ReservationID, DateEffective, Amount, CommissionPaid_TransactionID FROM SdTransactions WITH (NOLOCK) WHERE AccountID = " + pAccountID +
                                      " AND ExpenseTypeID = " + (int)ExpenseTypes.Commission + " AND Cancel_TransactionID IS NULL ORDER BY DateEffective, TransactionID",
                (D, R) => new CommissionLine()
                {
                    TransactionID = D.SQLGetId(R, 0), ReservationID = D.SQLGetId(R, 1), DateEffective = D.SQLGetDateTime(R, 2), Amount = -D.SQLGetDecimal(R, 3), IsPaid = D.SQLGetId(R, 4) > 0
                });
            Transactions.ForEach(T => T.GuestName = T.ReservationID > 0 ? SdhReservation.GetGuestName(T.ReservationID) : "");
            TotalDue = Transactions.Where(T => !T.IsPaid).Sum(T => T.Amount);
            TotalPaid = Transactions.Where(T => T.IsPaid).Sum(T => T.Amount);
        }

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
