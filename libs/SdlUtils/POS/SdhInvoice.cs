using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using SBase;
using SdlUtils.Enums;
using SdlUtils.Structs;

namespace SdlUtils
{
    /// <summary>An invoice (SdInvoices) and the transactions on it (SxInvoiceTransaction; SdTransactions.InvoiceID).</summary>
    public partial class SdhInvoice
    {
        public int InvoiceID = -1;
        public int AccountID = -1;
        public string Comments = "";
        public decimal Amount;
        public bool IsCancelled;
        public DateTime DateCreated;
        public string BuyerAddress = "";
        public string BuyerLPONumber = "";
        public string BuyerRegName = "";
        public string BuyerTaxAccName = "";
        public string BuyerTPIN = "";
        public List<SdhTransaction> Transactions = new List<SdhTransaction>();
        /// <summary>The day the invoice is issued on (SdInvoices.IssueDate; its creation where none is set).</summary>
        public DateTime IssueDate;
        /// <summary>The IDs of the transactions a screen puts on a new invoice.</summary>
        public List<int> TransIDs;

        public SdhInvoice()
        {
        }

        public SdhInvoice(int pInvoiceID)
        {
            Load(pInvoiceID);
        }

        /// <summary>Loads the invoice with its transactions; false where there is none.</summary>
        public bool Load(int pInvoiceID)
        {
            var lRow = PosDb.Rows("SELECT InvoiceID, AccountID, Comments, Amount, IsCancelled, DateCreated, BuyerAddress, BuyerLPONumber, BuyerRegName, BuyerTaxAccName, BuyerTPIN FROM SdInvoices WHERE InvoiceID=" + pInvoiceID.ToString(),
                (D, R) => new object[] { D.SQLGetId(R, 0), R.IsDBNull(1) ? -1 : D.SQLGetId(R, 1), D.SQLGetString(R, 2), D.SQLGetDecimal(R, 3), D.SQLGetBoolean(R, 4), D.SQLGetDateTime(R, 5),
                                         D.SQLGetString(R, 6), D.SQLGetString(R, 7), D.SQLGetString(R, 8), D.SQLGetString(R, 9), D.SQLGetString(R, 10) }).FirstOrDefault();
            // No row means no invoice. The fields keep what they held before.
            if (lRow == null)
            {
                return false;
            }
            InvoiceID = (int)lRow[0];
            // A NULL AccountID was read as -1, so "AccountID > 0" elsewhere means the invoice is
            // on account.
            AccountID = (int)lRow[1];
            Comments = (string)lRow[2];
            Amount = (decimal)lRow[3];
            IsCancelled = (bool)lRow[4];
            DateCreated = (DateTime)lRow[5];
            BuyerAddress = (string)lRow[6];
            BuyerLPONumber = (string)lRow[7];
            BuyerRegName = (string)lRow[8];
            BuyerTaxAccName = (string)lRow[9];
            BuyerTPIN = (string)lRow[10];
            // Read apart from the row so that a NULL IssueDate falls back to DateCreated.
            IssueDate = PosDb.Rows("SELECT ISNULL(IssueDate, DateCreated) FROM SdInvoices WHERE InvoiceID=" + InvoiceID, (D, R) => D.SQLGetDateTime(R, 0)).First();
            // Only links that stand are loaded, oldest transaction first.
            Transactions = new SdhTransaction().LoadTransactions(" WHERE TransactionID IN (SELECT X.TransactionID FROM SxInvoiceTransaction X WHERE X.InvoiceID=" + InvoiceID.ToString() +
                                                                 " AND X.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ") ORDER BY DateCreated");
            return true;
        }

        /// <summary>Adds transactions (not cancelled, not on another standing invoice) to the invoice.</summary>
        public void AddTransactions(List<int> pTransactionIDs)
        {
            foreach (int lID in pTransactionIDs)
            {
                // Duplicates in the list and transactions on another standing invoice are skipped
                // without notice.
                if (Transactions.Any(T => T.TransactionID == lID) || SdhTransaction.IsInvoiced(lID))
                {
                    continue;
                }
                SdhTransaction lTran = new SdhTransaction();
                // IDs that do not load, and cancelled transactions, are skipped too.
                if (lTran.Load(lID) && lTran.Cancel_TransactionID <= 0)
                {
                    Transactions.Add(lTran);
                }
            }
        }

        /// <summary>Saves a new invoice for its transactions; false (with the reason) where there is nothing to invoice.</summary>
        public bool SaveInvoice(int pActiveUserID, out string pMessage)
        {
            pMessage = "";
            // Transactions invoiced elsewhere since they were added are dropped, so a line is
            // never on two standing invoices.
            Transactions = Transactions.Where(T => !SdhTransaction.IsInvoiced(T.TransactionID)).ToList();
            if (Transactions.Count <= 0)
            {
                pMessage = "There are no transactions to invoice";
                return false;
            }
            // Only invoices on an account are checked against a credit limit.
            if (AccountID > 0 && SdlAccount.CreditLimitExceeded(AccountID, 0))
            {
                pMessage = "The account's credit limit is exceeded";
                return false;
            }
            try
            {
                // The amount is fixed from the lines as they are at save time.
                Amount = Transactions.Sum(T => T.Amount);
                DateCreated = DateTime.Now;
                // An unset IssueDate becomes the creation day, and the time of day is dropped
                // either way.
                IssueDate = (IssueDate > DateTime.MinValue ? IssueDate : DateCreated).Date;
                InvoiceID = PosDb.InsertIdentity("INSERT INTO SdInvoices (AccountID, Comments, Amount, IsCancelled, DateCreated, IssueDate, UserID, BuyerAddress, BuyerLPONumber, BuyerRegName, BuyerTaxAccName, BuyerTPIN) " +
                                                 "VALUES (@AccountID, @Comments, @Amount, @IsCancelled, @DateCreated, @IssueDate, @UserID, @BuyerAddress, @BuyerLPONumber, @BuyerRegName, @BuyerTaxAccName, @BuyerTPIN)",
                    lDb =>
                    {
                        // An AccountID not above 0 is stored as NULL. The NULL / NOT NULL tests in
                        // GetInvoiceIDOnReservation and MoveInvoice depend on this.
                        lDb.AddParameter("@AccountID", DbType.Int32, AccountID > 0 ? (object)AccountID : null, ParameterDirection.Input);
                        lDb.AddParameter("@Comments", DbType.String, Comments ?? "", ParameterDirection.Input);
                        lDb.AddParameter("@Amount", DbType.Decimal, Amount, ParameterDirection.Input);
                        lDb.AddParameter("@IsCancelled", DbType.Boolean, false, ParameterDirection.Input);
                        lDb.AddParameter("@DateCreated", DbType.DateTime, DateCreated, ParameterDirection.Input);
                        lDb.AddParameter("@IssueDate", DbType.DateTime, IssueDate, ParameterDirection.Input);
                        lDb.AddParameter("@UserID", DbType.Int32, pActiveUserID, ParameterDirection.Input);
                        lDb.AddParameter("@BuyerAddress", DbType.String, BuyerAddress ?? "", ParameterDirection.Input);
                        lDb.AddParameter("@BuyerLPONumber", DbType.String, BuyerLPONumber ?? "", ParameterDirection.Input);
                        lDb.AddParameter("@BuyerRegName", DbType.String, BuyerRegName ?? "", ParameterDirection.Input);
                        lDb.AddParameter("@BuyerTaxAccName", DbType.String, BuyerTaxAccName ?? "", ParameterDirection.Input);
                        lDb.AddParameter("@BuyerTPIN", DbType.String, BuyerTPIN ?? "", ParameterDirection.Input);
                    });
                foreach (SdhTransaction lTran in Transactions)
                {
                    PosDb.Execute("INSERT INTO SxInvoiceTransaction (InvoiceID, TransactionID, IsCancelled) VALUES (" + InvoiceID + ", " + lTran.TransactionID + ", " + DatabaseHandler.SQLBoolean(false) + ")");
                    lTran.InvoiceID = InvoiceID;
                }
                // Transactions is not empty here (checked above), so the IN list always has at
                // least one ID. With an account, the lines move to it and stop being cash sales.
                PosDb.Execute("UPDATE SdTransactions SET InvoiceID=" + InvoiceID + (AccountID > 0 ? ", AccountID=" + AccountID + ", IsCashSale=" + DatabaseHandler.SQLBoolean(false) : "") +
                              " WHERE TransactionID IN (" + String.Join(",", Transactions.Select(T => T.TransactionID.ToString()).ToArray()) + ")");
                SdlActivityLog.AddActivity("Invoice " + InvoiceID + " created : " + Comments, ActivityCategory.Transactions, InvoiceID, pActiveUserID);
                return true;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.EXCEPTION);
                pMessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Cancels an invoice: its transactions are free to invoice again; where pCancelPosTrans, those of them that came from a
        /// POS tab are cancelled too. Logged.
        /// </summary>
        public bool VoidInvoice(int pInvoiceID, string pReason, int pActiveUserID, bool pCancelPosTrans)
        {
            if (pInvoiceID <= 0)
            {
                return false;
            }
            if (pCancelPosTrans)
            {
                // The invoice is read before its links are cancelled below, because Load only
                // lists links that stand; reading it afterwards would find no transactions.
                foreach (SdhTransaction lTran in new SdhInvoice(pInvoiceID).Transactions.Where(T => T.PosTabID > 0))
                {
                    lTran.CancelTransaction("Invoice " + pInvoiceID + " voided: " + pReason, pActiveUserID);
                }
            }
            PosDb.Execute("UPDATE SxInvoiceTransaction SET IsCancelled=" + DatabaseHandler.SQLBoolean(true) + " WHERE InvoiceID=" + pInvoiceID);
            // This frees the lines so they can be invoiced again.
            PosDb.Execute("UPDATE SdTransactions SET InvoiceID=NULL WHERE InvoiceID=" + pInvoiceID);
            bool lDone = PosDb.Execute("UPDATE SdInvoices SET IsCancelled=" + DatabaseHandler.SQLBoolean(true) + ", CancelReason=" + Utils.SQLString(pReason, false) + " WHERE InvoiceID=" + pInvoiceID) > 0;
            SdlActivityLog.AddActivity("Invoice " + pInvoiceID + " cancelled : " + pReason, ActivityCategory.Transactions, pInvoiceID, pActiveUserID);
            // This stays true if the object was already cancelled, even when this update touched
            // no row.
            IsCancelled = lDone || IsCancelled;
            return lDone;
        }

        /// <summary>The invoice (that stands) of the reservation's lines: of those an account pays where pOnAccount, else of the guests' lines; 0 where there is none.</summary>
        public static int GetInvoiceIDOnReservation(int pResID, bool pOnAccount)
        {
            // MAX picks the latest where several invoices match, and NULL (none) gives 0.
            return PosDb.Rows("SELECT MAX(I.InvoiceID) FROM SdInvoices I INNER JOIN SxInvoiceTransaction X ON X.InvoiceID=I.InvoiceID INNER JOIN SdTransactions T ON T.TransactionID=X.TransactionID " +
                              "WHERE T.ReservationID=" + pResID + " AND X.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND I.IsCancelled=" + DatabaseHandler.SQLBoolean(false) +
                              " AND I.AccountID IS " + (pOnAccount ? "NOT NULL" : "NULL"), (D, R) => R.IsDBNull(0) ? 0 : D.SQLGetId(R, 0)).FirstOrDefault();
        }

        /// <summary>
        /// True where a line that stands of the room is on an invoice that stands: on the reservation itself, or charged for it
        /// (OriginalReservationID) to its group's folio (pGroupReservationFolio) or its conference (pConfResID), where above 0.
        /// </summary>
        public static bool IsResTransInvoiced(int pReservationID, int pGroupReservationFolio, int pConfResID)
        {
            string lFolios = "T.ReservationID=" + pReservationID;
            if (pGroupReservationFolio > 0)
            {
                lFolios += " OR (T.ReservationID=" + pGroupReservationFolio + " AND T.OriginalReservationID=" + pReservationID + ")";
            }
            if (pConfResID > 0)
            {
                lFolios += " OR (T.Conf_ReservationID=" + pConfResID + " AND T.OriginalReservationID=" + pReservationID + ")";
            }
            // VoidInvoice cancels every link of the invoice, so a link that stands implies its
            // invoice stands.
            return Utils.CountRows("SxInvoiceTransaction X INNER JOIN SdTransactions T ON T.TransactionID=X.TransactionID",
                                   "WHERE X.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND T.Cancel_TransactionID IS NULL AND (" + lFolios + ")") > 0;
        }

        /// <summary>
        /// The invoice (that stands) of the commission an agent or company (pOtherAccID) earns on the reservation at the rate;
        /// -1 where the commission is not invoiced.
        /// </summary>
        public static int CommissionInvoiced(int pOtherAccID, int pRateNameID, int pReservationID)
        {
            // A commission with no rate matches any rate. NULL (none invoiced) gives -1.
            return PosDb.Rows("SELECT MAX(X.InvoiceID) FROM SxInvoiceTransaction X INNER JOIN SdTransactions T ON T.TransactionID=X.TransactionID WHERE X.IsCancelled=" + DatabaseHandler.SQLBoolean(false) +
                              " AND T.Cancel_TransactionID IS NULL AND T.ExpenseTypeID=" + (int)ExpenseTypes.Commission + " AND T.AccountID=" + pOtherAccID + " AND T.ReservationID=" + pReservationID +
                              " AND (T.RateNameID IS NULL OR T.RateNameID=" + pRateNameID + ")", (D, R) => R.IsDBNull(0) ? -1 : D.SQLGetId(R, 0)).FirstOrDefault();
        }

        /// <summary>
        /// Moves an invoice that an account pays (on account) to the guest's interim or final invoices: neither it nor its
        /// lines are on the account any more. False where the invoice does not stand or is not on account.
        /// </summary>
        public static bool MoveInvoice(int pInvID, int pActiveUserID)
        {
            // Once moved, AccountID is NULL, so a second call returns false here.
            if (Utils.CountRows("SdInvoices", "WHERE InvoiceID=" + pInvID + " AND AccountID IS NOT NULL AND IsCancelled=" + DatabaseHandler.SQLBoolean(false)) == 0)
            {
                return false;
            }
            // The lines become cash sales before the invoice itself leaves the account.
            PosDb.Execute("UPDATE SdTransactions SET AccountID=NULL, IsCashSale=" + DatabaseHandler.SQLBoolean(true) + " WHERE TransactionID IN (SELECT X.TransactionID FROM SxInvoiceTransaction X WHERE X.InvoiceID=" +
                          pInvID + " AND X.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ")");
            PosDb.Execute("UPDATE SdInvoices SET AccountID=NULL WHERE InvoiceID=" + pInvID);
            SdlActivityLog.AddActivity("Invoice " + pInvID + " moved from the account to the guest", ActivityCategory.Invoice, pInvID, pActiveUserID);
            return true;
        }

        /// <summary>Saves the comments and buyer's details of a standing invoice; false where it is cancelled or none.</summary>
        public bool UpdateInvoice()
        {
            // A cancelled or unknown invoice is not touched.
            if (Utils.CountRows("SdInvoices", "WHERE InvoiceID=" + InvoiceID + " AND IsCancelled=" + DatabaseHandler.SQLBoolean(false)) <= 0)
            {
                return false;
            }
            Dictionary<string, object> lValues = new Dictionary<string, object>()
            {
                { "Comments", Comments ?? "" }, { "BuyerAddress", BuyerAddress ?? "" }, { "BuyerLPONumber", BuyerLPONumber ?? "" }, { "BuyerRegName", BuyerRegName ?? "" },
                { "BuyerTaxAccName", BuyerTaxAccName ?? "" }, { "BuyerTPIN", BuyerTPIN ?? "" }
            };
            // An unset IssueDate leaves the stored date as it is.
            if (IssueDate > DateTime.MinValue)
            {
                lValues["IssueDate"] = IssueDate.Date;
            }
            PosDb.SaveRow("SdInvoices", "InvoiceID", InvoiceID, true, lValues);
            return true;
        }

        /// <summary>The transactions of the IDs that stand (not cancelled), in the order they were made.</summary>
        public static List<SdhTransaction> GetTransactionList(List<int> pTranIDs)
        {
            // A Cancel_TransactionID not above 0 means the transaction stands.
            return SdhTransaction.GetTransactions(pTranIDs).Where(T => T.Cancel_TransactionID <= 0).ToList();
        }

        /// <summary>
        /// Allocates parts of a payment to invoices (SxInvoiceTransaction rows of the payment, with the amount each gets).
        /// Refused with the reason where the payment is not a standing payment, an invoice is cancelled or unknown, a part is
        /// not above 0 or more than the invoice still owes, or the parts come to more than the payment has left.
        /// </summary>
        public static ResponseStruct AllocatePaymentToInvoices(AllocatePaymentToInvoiceStruct pData, int pActiveUserID)
        {
            ResponseStruct lResponse = new ResponseStruct() { ID = pData.PaymentTransactionID, CaptionText = "Allocate payment", MessageText = "" };
            SdhTransaction lPayment = new SdhTransaction();
            List<AllocatePaymentToInvoiceStruct.InvoiceAllocation> lParts = pData.Invoices ?? new List<AllocatePaymentToInvoiceStruct.InvoiceAllocation>();
            // Only a loaded payment (it has a payment type) that is not cancelled can be
            // allocated.
            if (!lPayment.Load(pData.PaymentTransactionID) || lPayment.PaymentTypeID <= 0 || lPayment.Cancel_TransactionID > 0)
            {
                lResponse.MessageText = "Transaction " + pData.PaymentTransactionID + " is not a standing payment";
                return lResponse;
            }
            // The payment's Amount is negated to give what is left to spread. For example, Amount
            // -500 with 200 already allocated leaves 300.
            decimal lLeft = -lPayment.Amount - allocated("X.TransactionID=" + lPayment.TransactionID);
            // Every part is checked before any row is written, so a refusal leaves nothing
            // allocated.
            foreach (AllocatePaymentToInvoiceStruct.InvoiceAllocation lPart in lParts)
            {
                SdhInvoice lInvoice = new SdhInvoice(lPart.InvoiceID);
                // What is owed is the invoice's amount less the payments already allocated to it.
                // For an unknown invoice, Amount is 0.
                decimal lOwed = lInvoice.Amount - allocated("X.InvoiceID=" + lPart.InvoiceID);
                if (lInvoice.InvoiceID <= 0 || lInvoice.IsCancelled || lPart.Amount <= 0 || lPart.Amount > lOwed)
                {
                    lResponse.MessageText = "Invoice " + lPart.InvoiceID + " cannot take " + lPart.Amount.ToString("0.00") + (lInvoice.InvoiceID > 0 ? " (it owes " + lOwed.ToString("0.00") + ")" : "");
                    return lResponse;
                }
            }
            // An empty list passes this check, writes nothing and still reports success for 0
            // invoices.
            if (lParts.Sum(P => P.Amount) > lLeft)
            {
                lResponse.MessageText = "The payment has only " + lLeft.ToString("0.00") + " left to allocate";
                return lResponse;
            }
            foreach (AllocatePaymentToInvoiceStruct.InvoiceAllocation lPart in lParts)
            {
                // InvariantCulture keeps the decimal point a dot in the SQL text whatever the
                // machine's culture is.
                PosDb.Execute("INSERT INTO SxInvoiceTransaction (InvoiceID, TransactionID, Amount, IsCancelled, DateCreated) VALUES (" + lPart.InvoiceID + ", " + lPayment.TransactionID + ", " +
                              lPart.Amount.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", " + DatabaseHandler.SQLBoolean(false) + ", GETDATE())");
            }
            SdlActivityLog.AddActivity("Payment " + lPayment.TransactionID + " allocated to invoices " + String.Join(", ", lParts.Select(P => P.InvoiceID.ToString()).ToArray()), ActivityCategory.Invoice,
                                       lPayment.TransactionID, pActiveUserID);
            lResponse.Result = true;
            lResponse.MessageText = "Payment allocated to " + lParts.Count + " invoices";
            return lResponse;
        }

        /// <summary>
        /// Makes an invoice hold the charges of pInvoice.Transactions: those no longer listed are taken off it, those newly
        /// listed (standing and on no other invoice) are put on, and its amount follows. The invoice's lines after the change.
        /// </summary>
        public static List<SdhTransaction> ReAllocateTransactions(SdhInvoice pInvoice, int pActiveUserID)
        {
            SdhInvoice lStored = new SdhInvoice(pInvoice.InvoiceID);
            // This throws rather than returning, so callers must expect an exception.
            if (lStored.InvoiceID <= 0 || lStored.IsCancelled)
            {
                throw new ApplicationException("Invoice " + pInvoice.InvoiceID + " is cancelled or does not exist");
            }
            // A null list counts as empty, so every charge would be taken off.
            List<int> lListed = (pInvoice.Transactions ?? new List<SdhTransaction>()).Select(T => T.TransactionID).ToList();
            // Payments are never taken off here, listed or not. This list and lBefore must be read
            // before AddTransactions, which adds to lStored.Transactions.
            List<int> lTakenOff = lStored.Transactions.Where(T => T.PaymentTypeID <= 0 && !lListed.Contains(T.TransactionID)).Select(T => T.TransactionID).ToList();
            List<int> lBefore = lStored.Transactions.Select(T => T.TransactionID).ToList();
            lStored.AddTransactions(lListed);
            // Only the IDs AddTransactions actually accepted count as put on. Those already on
            // this invoice, on another standing invoice, cancelled or not loadable are left out.
            List<int> lPutOn = lStored.Transactions.Select(T => T.TransactionID).Where(I => !lBefore.Contains(I)).ToList();
            foreach (int lID in lTakenOff)
            {
                PosDb.Execute("UPDATE SxInvoiceTransaction SET IsCancelled=" + DatabaseHandler.SQLBoolean(true) + " WHERE InvoiceID=" + lStored.InvoiceID + " AND TransactionID=" + lID);
                PosDb.Execute("UPDATE SdTransactions SET InvoiceID=NULL WHERE TransactionID=" + lID);
            }
            foreach (int lID in lPutOn)
            {
                PosDb.Execute("INSERT INTO SxInvoiceTransaction (InvoiceID, TransactionID, IsCancelled, DateCreated) VALUES (" + lStored.InvoiceID + ", " + lID + ", " + DatabaseHandler.SQLBoolean(false) + ", GETDATE())");
                PosDb.Execute("UPDATE SdTransactions SET InvoiceID=" + lStored.InvoiceID + (lStored.AccountID > 0 ? ", AccountID=" + lStored.AccountID + ", IsCashSale=" + DatabaseHandler.SQLBoolean(false) : "") +
                              " WHERE TransactionID=" + lID);
            }
            // The amount is summed from the lines whose InvoiceID is this invoice, and it becomes
            // 0 when none remain.
            PosDb.Execute("UPDATE SdInvoices SET Amount=ISNULL((SELECT SUM(T.Amount) FROM SdTransactions T WHERE T.InvoiceID=" + lStored.InvoiceID + "), 0) WHERE InvoiceID=" + lStored.InvoiceID);
            SdlActivityLog.AddActivity("Invoice " + lStored.InvoiceID + " re-allocated: " + lPutOn.Count + " lines put on, " + lTakenOff.Count + " taken off", ActivityCategory.Invoice, lStored.InvoiceID, pActiveUserID);
            // The invoice is reloaded so the caller gets the lines as stored, not the in-memory
            // list.
            return new SdhInvoice(lStored.InvoiceID).Transactions;
        }

        /// <summary>What payments have been allocated (SxInvoiceTransaction rows of payments that stand, picked by pWhere on X).</summary>
        static decimal allocated(string pWhere)
        {
            // SUM skips the NULL amounts of charge links, and ISNULL gives 0 where nothing is
            // allocated.
            return PosDb.Rows("SELECT ISNULL(SUM(X.Amount), 0) FROM SxInvoiceTransaction X INNER JOIN SdTransactions T ON T.TransactionID=X.TransactionID WHERE " + pWhere +
                              " AND X.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND T.PaymentTypeID IS NOT NULL", (D, R) => D.SQLGetDecimal(R, 0)).First();
        }

        /// <summary>The payments and expenses allocated to the invoice (on it beside its charges).</summary>
        static string allocationsWhere(int pInvoiceID)
        {
            // Allocations are the linked rows of payments or expenses. Charges have neither type.
            return "WHERE InvoiceID=" + pInvoiceID + " AND IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND TransactionID IN (SELECT T.TransactionID FROM SdTransactions T " +
                   "WHERE T.PaymentTypeID IS NOT NULL OR T.ExpenseTypeID IS NOT NULL)";
        }

        /// <summary>True where the invoice stands (not cancelled) and no payment or expense is allocated to it.</summary>
        public static bool AllowCancel(int pInvoiceID)
        {
            // Both conditions must hold. A cancelled invoice or one with any allocation cannot be
            // cancelled.
            return Utils.CountRows("SdInvoices", "WHERE InvoiceID=" + pInvoiceID + " AND IsCancelled=" + DatabaseHandler.SQLBoolean(false)) > 0 &&
                   Utils.CountRows("SxInvoiceTransaction", allocationsWhere(pInvoiceID)) == 0;
        }

        /// <summary>Credits the invoice in full: it is cancelled (dated now, by the user) and its charges are free to invoice again.</summary>
        public static ResponseStruct CreateCreditNoteOnInvoice(int pInvID, int pActiveUserID)
        {
            if (!AllowCancel(pInvID))
            {
                return new ResponseStruct() { ID = pInvID, Result = false, CaptionText = "Credit note", MessageText = "Invoice " + pInvID + " cannot be credited: it is cancelled, or payments are allocated to it." };
            }
            // The && means the cancel date and user are only written when the void updated a row.
            // POS lines are not cancelled by a credit note.
            bool lDone = new SdhInvoice().VoidInvoice(pInvID, "Credit note", pActiveUserID, false) &&
                         PosDb.Execute("UPDATE SdInvoices SET CancelDate=GETDATE(), Cancel_UserID=" + pActiveUserID + " WHERE InvoiceID=" + pInvID) > 0;
            return new ResponseStruct() { ID = pInvID, Result = lDone, CaptionText = "Credit note", MessageText = lDone ? "A credit note was made on invoice " + pInvID : "Invoice " + pInvID + " was not credited." };
        }

        /// <summary>Takes the payments and expenses allocated to the invoice off it; the answer says how many.</summary>
        public static ResponseStruct RemoveAllocationOnInvoice(int pInvoiceID)
        {
            // This must run before the DELETE, because its subquery picks the transactions through
            // the link rows that the DELETE removes.
            PosDb.Execute("UPDATE SdTransactions SET InvoiceID=NULL WHERE InvoiceID=" + pInvoiceID + " AND TransactionID IN (SELECT TransactionID FROM SxInvoiceTransaction " + allocationsWhere(pInvoiceID) + ")");
            int lRemoved = PosDb.Execute("DELETE FROM SxInvoiceTransaction " + allocationsWhere(pInvoiceID));
            // Result is false when no allocation was removed.
            return new ResponseStruct() { ID = pInvoiceID, Result = lRemoved > 0, CaptionText = "Allocations", MessageText = lRemoved + " allocation(s) removed from invoice " + pInvoiceID };
        }
    }
}
