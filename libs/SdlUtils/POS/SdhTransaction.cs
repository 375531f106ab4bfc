using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Linq;
using System.Reflection;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using SBase;
using SdlUtils.Enums;
using SdlUtils.Structs;

namespace SdlUtils
{
    /// <summary>
    /// One line of SdTransactions: a sale, payment, expense or payout, on a POS tab, a reservation or an account.
    /// The public fields are the columns (Conf_ReservationID is held as ConfResID); an ID of 0 or less is stored as NULL.
    /// </summary>
    public partial class SdhTransaction
    {
        #region Columns

        public int TransactionID;
        public int PosTabID;
        public int ProductID;
        public int CategoryID;
        public int SubCategoryID;
        public int ReservationID;
        public int ConfResID;
        public int AccountID;
        public int ContactID;
        public int Room_ProductID;
        public int UserID;
        public int ChargedByUserID;
        public int LevyID;
        public int LevySource_TransactionID;
        public int Modifier_TransactionID;
        public int ModifierExpenseTranID;
        public int POSRateRuleID;
        public int POSRateRuleLinkID;
        public int PaymentTypeID;
        public int ExpenseTypeID;
        public int Cancel_TransactionID;
        public int InvoiceID;
        public int MonthEndID;
        public int SalesReconID;
        public int Pastel_ExportID;
        public int RecipeCredit_TransactionID;
        public int PaymentDeviceID;
        public int Tip_UserID;
        public int Tip_AccountID;
        public int PackageID;
        public int RateNameID;
        public int StorageAreaID;
        public int Tax1ID;
        public int ModifierRuleID;
        public int OriginalReservationID;
        public int SalesDepartmentID;
        /// <summary>The quote the line prices (SdTransactions.QuoteID).</summary>
        public int QuoteID;
        public short Quantity;
        public decimal Amount;
        public decimal AmountInclLevies;
        public decimal UnitPrice;
        public decimal Tax1;
        public double Tax1Perc;
        public decimal CostPrice;
        public decimal PromotionalValue;
        public decimal CashChangeAmount;
        public string Comments;
        public string POSComment;
        public string ProcessMessage;
        public string PayoutReason;
        public string ReturnedReason;
        public string TaxLabel;
        public string POSTerminalID;
        public string TerminalID;
        public string CreditCardReference;
        public string Barcode;
        /// <summary>The Activitar booking that the line charges (the token Activitar gave it); empty for other lines.</summary>
        public string ActivitarBookingToken;
        public bool IsPOSPrinted;
        public bool IsPOSDouble;
        public bool HasBeenPlated;
        public bool PosRateRuleApplied;
        public bool IsTransferred;
        public bool IsPrePaid;
        public bool StockUpdated;
        public bool IsStockProcessed;
        public bool StockExcluded;
        public bool IsCashSale;
        public bool IsExpense;
        public bool IsLongStay;
        public bool ConsumedIndicator;
        public DateTime DateCreated;
        public DateTime DateEffective;
        public DateTime ReturnedDate;
        public ReturnedTypes ReturnedType;

        /// <summary>The ingredients of a recipe line left out (SdTransactions.RecipeExclusions, a list of product IDs).</summary>
        public List<int> RecipeExclusions;

        /// <summary>The kind of line; not stored, it follows from the payment/expense columns.</summary>
        public TransactionTypes TransactionType;

        #endregion

        /// <summary>What UpdateID changes.</summary>
        public enum UpdateType
        {
            PaymentType = 0,
            Reservation = 1
        }

        /// <summary>
        /// Every public instance field except TransactionType is a column. This one array, in one
        /// order, builds the SELECT, the INSERT and the UPDATE, and setColumn reads by its index.
        /// So a new public field becomes a column of all three statements. It must exist in
        /// SdTransactions (or be left out here), and its type must be one that setColumn and
        /// addParameters handle.
        /// </summary>
        static readonly FieldInfo[] mColumns = typeof(SdhTransaction).GetFields(BindingFlags.Public | BindingFlags.Instance)
            .Where(F => F.Name != "TransactionType").ToArray();

        static string columnName(FieldInfo pField)
        {
            return pField.Name == "ConfResID" ? "Conf_ReservationID" : pField.Name == "POSTerminalID" ? "POSTerminalIDs" : pField.Name;
        }

        /// <summary>
        /// The text ends with a space after the table name, so a clause can be appended directly.
        /// Columns are qualified so that a JOIN in the appended clause cannot make them ambiguous.
        /// </summary>
        static readonly string mSelect = "SELECT " + String.Join(",", mColumns.Select(F => "SdTransactions." + columnName(F)).ToArray()) + " FROM SdTransactions ";

        public SdhTransaction()
        {
            Initialise(TransactionTypes.Sale);
        }

        public SdhTransaction(TransactionTypes pType)
        {
            Initialise(pType);
        }

        /// <summary>Empties the line for a new transaction of the given kind.</summary>
        public void Initialise(TransactionTypes pType)
        {
            // Every int column starts at -1, the value for "none". addParameters writes any int of
            // 0 or less as null, setColumn reads a NULL back as -1, and a TransactionID of -1
            // marks a line not saved yet.
            foreach (FieldInfo lField in mColumns)
            {
                if (lField.FieldType == typeof(int))
                {
                    lField.SetValue(this, -1);
                }
            }
            Quantity = 1;
            Amount = AmountInclLevies = UnitPrice = Tax1 = CostPrice = PromotionalValue = CashChangeAmount = 0;
            Tax1Perc = 0;
            Comments = POSComment = ProcessMessage = PayoutReason = ReturnedReason = TaxLabel = POSTerminalID = TerminalID = CreditCardReference = Barcode = ActivitarBookingToken = "";
            IsPOSPrinted = IsPOSDouble = HasBeenPlated = PosRateRuleApplied = IsTransferred = IsPrePaid = StockUpdated = IsStockProcessed = StockExcluded = IsLongStay = ConsumedIndicator = false;
            IsCashSale = true;
            IsExpense = pType == TransactionTypes.Expense;
            DateCreated = DateEffective = DateTime.Now;
            // SqlDateTime.MinValue is the earliest value a SQL Server datetime column holds. It
            // stands for "no date" here, and setColumn and addParameters both keep it unchanged.
            ReturnedDate = SqlDateTime.MinValue.Value;
            ReturnedType = ReturnedTypes.None;
            RecipeExclusions = new List<int>();
            TransactionType = pType;
        }

        #region Load

        /// <summary>Loads one line; false where there is none.</summary>
        public bool Load(int pTransactionID)
        {
            List<SdhTransaction> lList = LoadTransactions(" WHERE SdTransactions.TransactionID=" + pTransactionID.ToString());
            if (lList.Count <= 0)
            {
                return false;
            }
            copyFrom(lList[0]);
            return true;
        }

        /// <summary>The lines that a WHERE clause (with its keyword, and any ORDER BY) selects.</summary>
        public List<SdhTransaction> LoadTransactions(string pWhere, int pTimeout = 30)
        {
            List<SdhTransaction> lList = new List<SdhTransaction>();
            try
            {
                using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
                {
                    lDb.CreateCommand(mSelect + pWhere, null);
                    lDb.SetCommandTimeout(pTimeout);
                    using (DbDataReader lReader = lDb.ExecuteReader())
                    {
                        while (lReader.Read())
                        {
                            // Every column is read over this object and the kind is worked out
                            // below, so the kind passed in here leaves nothing behind.
                            SdhTransaction lTran = new SdhTransaction(TransactionType);
                            for (int i = 0; i < mColumns.Length; i++)
                            {
                                lTran.setColumn(mColumns[i], lDb, lReader, i);
                            }
                            // The kind follows from the columns alone, in this order. A payment
                            // type makes a payment (a payout where it is PaymentTypes.Payout);
                            // otherwise an expense type makes an expense; otherwise the line is a
                            // sale, levy lines included. The IsExpense column is not consulted.
                            lTran.TransactionType = lTran.PaymentTypeID > 0 ? (lTran.PaymentTypeID == (int)PaymentTypes.Payout ? TransactionTypes.Payout : TransactionTypes.EPayment)
                                                  : lTran.ExpenseTypeID > 0 ? TransactionTypes.Expense : TransactionTypes.Sale;
                            lList.Add(lTran);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged here and rethrown wrapped, so callers see "Could not
                // load transactions" with the database error inside.
                Utils.WriteLog(ex, Utils.LogType.EXCEPTION);
                throw new Exception("Could not load transactions", ex);
            }
            return lList;
        }

        void setColumn(FieldInfo pField, IDatabase pDb, DbDataReader pReader, int pIndex)
        {
            Type lType = pField.FieldType;
            object lValue;
            if (lType == typeof(int))
            {
                // A NULL ID reads as -1, the value Initialise gives, so a loaded line and a new
                // one mean "none" the same way.
                lValue = pReader.IsDBNull(pIndex) ? -1 : pDb.SQLGetId(pReader, pIndex);
            }
            else if (lType == typeof(short))
            {
                // A NULL quantity reads as 0, not the 1 a new line gets, and SaveNew then leaves
                // the unit price as it is.
                lValue = pReader.IsDBNull(pIndex) ? (short)0 : Convert.ToInt16(pReader.GetValue(pIndex));
            }
            else if (lType == typeof(decimal))
            {
                lValue = pDb.SQLGetDecimal(pReader, pIndex);
            }
            else if (lType == typeof(double))
            {
                lValue = pReader.IsDBNull(pIndex) ? 0.0 : Convert.ToDouble(pReader.GetValue(pIndex));
            }
            else if (lType == typeof(string))
            {
                lValue = pDb.SQLGetString(pReader, pIndex);
            }
            else if (lType == typeof(bool))
            {
                lValue = pDb.SQLGetBoolean(pReader, pIndex);
            }
            else if (lType == typeof(DateTime))
            {
                // NULL dates become SqlDateTime.MinValue, which addParameters writes back
                // unchanged.
                lValue = pReader.IsDBNull(pIndex) ? SqlDateTime.MinValue.Value : pDb.SQLGetDateTime(pReader, pIndex);
            }
            else if (lType == typeof(ReturnedTypes))
            {
                // The returned type is stored as a number. The cast does not check that the number
                // is a defined ReturnedTypes value, and a value above 255 makes Convert.ToByte
                // throw.
                lValue = pReader.IsDBNull(pIndex) ? ReturnedTypes.None : (ReturnedTypes)Convert.ToByte(pReader.GetValue(pIndex));
            }
            else
            {
                string lText = pDb.SQLGetString(pReader, pIndex);
                // Every remaining type is read as a comma list of ints; RecipeExclusions is the
                // only such field. "12,40" gives [12, 40] and "" gives an empty list. A part that
                // is not a number, an empty one included (as in "12,,40"), makes Int32.Parse
                // throw, and the whole load fails.
                lValue = lText.Length > 0 ? lText.Split(',').Select(Int32.Parse).ToList() : new List<int>();
            }
            pField.SetValue(this, lValue);
        }

        void copyFrom(SdhTransaction pOther)
        {
            foreach (FieldInfo lField in mColumns)
            {
                // Values are copied field by field. RecipeExclusions is a reference, so both
                // objects then share one list. TransactionID is copied too, so a copy meant to be
                // saved as new keeps the source's ID until SaveNew replaces it.
                lField.SetValue(this, lField.GetValue(pOther));
            }
            // TransactionType is not in mColumns, so it is copied on its own.
            TransactionType = pOther.TransactionType;
        }

        /// <summary>The transactions of the list that an accounting export took (SdTransactions.Pastel_ExportID set).</summary>
        public static List<int> TransactionsExported(List<int> pTranIDs)
        {
            return idsWhere(pTranIDs, "SELECT TransactionID FROM SdTransactions WITH (NOLOCK) WHERE Pastel_ExportID > 0 AND TransactionID IN ");
        }

        /// <summary>The transactions of the list that stand on an invoice that is not cancelled (SxInvoiceTransaction).</summary>
        public static List<int> IsAllOnInvoice(List<int> pTranIDs)
        {
            return idsWhere(pTranIDs, "SELECT X.TransactionID FROM SxInvoiceTransaction X WITH (NOLOCK) INNER JOIN SdInvoices I WITH (NOLOCK) ON I.InvoiceID = X.InvoiceID " +
                                      "WHERE X.IsCancelled = 0 AND I.IsCancelled = 0 AND X.TransactionID IN ");
        }

        static List<int> idsWhere(List<int> pTranIDs, string pSQL)
        {
            // An empty list returns at once, since it would otherwise make "IN ()", which SQL
            // Server rejects.
            if (pTranIDs == null || pTranIDs.Count == 0)
            {
                return new List<int>();
            }
            // Distinct is needed because one transaction can be linked to several invoices and
            // come back more than once.
            return PosDb.Rows(pSQL + "(" + string.Join(",", pTranIDs) + ")", (D, R) => D.SQLGetId(R, 0)).Distinct().ToList();
        }

        #endregion

        #region Bill-to checks

        /// <summary>
        /// The condition on SdTransactions for the standing lines of a reservation billed to an account (where pAccountID is
        /// given) or else to a contact (its lines on no account).
        /// </summary>
        static string billedTo(int pResID, int pAccountID, int pContactID)
        {
            // The text starts with WHERE, and callers append further conditions with AND. An
            // account of 0 or less selects the contact's lines that are on no account;
            // CalcReservationContactAccountBalance passes -1 to force that branch.
            return "WHERE ReservationID = " + pResID + " AND Cancel_TransactionID IS NULL AND " +
                   (pAccountID > 0 ? "AccountID = " + pAccountID : "ContactID = " + pContactID + " AND AccountID IS NULL");
        }

        /// <summary>The condition that a line stands on an invoice that is not cancelled.</summary>
        const string mOnInvoice = "EXISTS (SELECT 1 FROM SxInvoiceTransaction X WITH (NOLOCK) INNER JOIN SdInvoices I WITH (NOLOCK) ON I.InvoiceID = X.InvoiceID " +
                                  "WHERE X.TransactionID = SdTransactions.TransactionID AND X.IsCancelled = 0 AND I.IsCancelled = 0)";

        /// <summary>True where a line of the reservation billed to the account (or contact) is on an invoice.</summary>
        public static bool TranInvoicedOnBillAccount(int pResID, int pAccountID, int pContactID)
        {
            return IsAllTransInvoiced(pResID, pAccountID, pContactID) > 0;
        }

        /// <summary>How many lines of the reservation billed to the account (or contact) are on an invoice.</summary>
        public static int IsAllTransInvoiced(int pResID, int pAccountID, int pContactID)
        {
            return Utils.CountRows("SdTransactions", billedTo(pResID, pAccountID, pContactID) + " AND " + mOnInvoice);
        }

        /// <summary>How many lines of the reservation are billed to the account (or contact).</summary>
        public static int AllTransOnBooking(int pResID, int pAccountID, int pContactID)
        {
            return Utils.CountRows("SdTransactions", billedTo(pResID, pAccountID, pContactID));
        }

        /// <summary>True where the reservation has lines billed to the account (or contact).</summary>
        public static bool CheckTransactionsExist(int pResID, int pAccountID, int pContactID)
        {
            return AllTransOnBooking(pResID, pAccountID, pContactID) > 0;
        }

        /// <summary>
        /// What the reservation's lines billed to the contact (pReturnContactBalance) or to the account come to: the
        /// charges less the payments.
        /// </summary>
        public static decimal CalcReservationContactAccountBalance(int pReservationID, int pContactID, int pAccountID, bool pReturnContactBalance)
        {
            // Payments are stored below 0, so the sum is the balance: charges of 500 and a payment
            // of -300 give 200.
            return PosDb.Rows("SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK) " + billedTo(pReservationID, pReturnContactBalance ? -1 : pAccountID, pContactID),
                              (D, R) => D.SQLGetDecimal(R, 0)).FirstOrDefault();
        }

        /// <summary>
        /// Moves the contact's lines of a reservation that are on no invoice to another reservation (a guest moved to a stay
        /// of their own); the lines keep where they came from (TransferedFrom_ReservationID).
        /// </summary>
        public static void TransferContactTransactionsToReservation(int pResID, int pNewResID, int pContactID, int pActiveUserID)
        {
            // The target must be a different reservation, and one that loads.
            if (pNewResID <= 0 || pNewResID == pResID || new SdhReservation(pNewResID).ReservationID <= 0)
            {
                throw new ApplicationException("Reservation " + pNewResID + " does not exist or is the one the lines are on");
            }
            // lMoved is the number of rows the UPDATE changed; invoiced lines stay on the old
            // reservation.
            int lMoved = execute("UPDATE SdTransactions SET ReservationID = " + pNewResID + ", TransferedFrom_ReservationID = " + pResID + ", Change_UserID = " + pActiveUserID +
                                 ", DateChanged = GETDATE() " + billedTo(pResID, -1, pContactID) + " AND NOT " + mOnInvoice);
            SdlActivityLog.AddActivity(lMoved + " transactions of " + SdlContact.GetNameSurname(pContactID) + " moved from reservation " + pResID + " to reservation " + pNewResID,
                                       ActivityCategory.Transactions, pNewResID, pActiveUserID);
        }

        #endregion

        #region Save

        /// <summary>
        /// Saves the line as a new transaction of the active user; the account, reservation, product and payment type are
        /// set from the arguments where given (above 0).
        /// </summary>
        public bool SaveNew(int pAccountID, int pResID, int pProductID, int pPaymentID, bool pIsCashSale, int pActiveUserID)
        {
            // An argument of 0 or less leaves the line's own value. CancelTransaction, AddGratuity
            // and the split pass -1 to keep what the line already holds.
            if (pAccountID > 0)
            {
                AccountID = pAccountID;
            }
            if (pResID > 0)
            {
                ReservationID = pResID;
            }
            if (pProductID > 0)
            {
                ProductID = pProductID;
            }
            if (pPaymentID > 0)
            {
                PaymentTypeID = pPaymentID;
            }
            IsCashSale = pIsCashSale;
            UserID = pActiveUserID;
            // The unit price is derived only where none is set: an amount of 90 for 3 units gives
            // 30, and -90 for -3 also gives 30. A quantity of 0 is skipped, because decimal
            // division by zero throws.
            if (UnitPrice == 0 && Quantity != 0)
            {
                UnitPrice = Amount / Quantity;
            }
            // DateCreated is always stamped with the current time, and InsertQuote writes its own
            // date over it afterwards. DateEffective is kept.
            DateCreated = DateTime.Now;
            try
            {
                // TransactionID is left out of the INSERT because the database assigns it, and
                // InsertIdentity returns it.
                FieldInfo[] lColumns = mColumns.Where(F => F.Name != "TransactionID").ToArray();
                TransactionID = PosDb.InsertIdentity("INSERT INTO SdTransactions (" + String.Join(",", lColumns.Select(F => columnName(F)).ToArray()) + ") VALUES (" +
                                                     String.Join(",", lColumns.Select(F => "@" + F.Name).ToArray()) + ")", addParameters);
                return TransactionID > 0;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.EXCEPTION);
                throw new Exception("Could not save the transaction", ex);
            }
        }

        /// <summary>Saves a refund (an expense line that pays money back) as a new transaction.</summary>
        public bool SaveNewRefund(int pAccountID, int pResID, int pProductID, int pPaymentID, bool pIsCashSale, int pActiveUserID)
        {
            // A refund pays money back, so it is stored below 0: 150 becomes -150, and -150 stays
            // as it is. AmountInclLevies is not changed.
            IsExpense = true;
            if (Amount > 0)
            {
                Amount = -Amount;
            }
            return SaveNew(pAccountID, pResID, pProductID, pPaymentID, pIsCashSale, pActiveUserID);
        }

        /// <summary>Writes the line's columns back and logs the change with its reason.</summary>
        public bool EditTransaction(string pReason, int pActiveUserID, bool pLogOnly = false, int pSupervisorUserID = -1)
        {
            try
            {
                int lRows;
                using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
                {
                    // Every column but the ID is written, so the object must hold the whole row. A
                    // line built new and not loaded writes its defaults (nulls for IDs, empty
                    // strings) over what is stored.
                    lDb.CreateCommand("UPDATE SdTransactions SET " + String.Join(",", mColumns.Where(F => F.Name != "TransactionID").Select(F => columnName(F) + "=@" + F.Name).ToArray()) +
                                      " WHERE TransactionID=@TransactionID", null);
                    // @TransactionID is added only where TransactionID is above 0, so only a saved
                    // line can be updated.
                    addParameters(lDb);
                    lRows = lDb.ExecuteNonQuery();
                }
                if (lRows > 0)
                {
                    // pReason is appended straight after "edited", so callers start it with " - ".
                    // Nothing is logged where no row changed.
                    SdlActivityLog.AddActivity("Transaction " + TransactionID + " edited" + (pReason ?? "") + (pSupervisorUserID > 0 ? " (supervisor " + SdlUsers.getUserFirstLastName(pSupervisorUserID) + ")" : ""),
                                               ActivityCategory.Transactions, TransactionID, pActiveUserID);
                }
                return lRows > 0;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.EXCEPTION);
                throw new Exception("Could not edit the transaction", ex);
            }
        }

        /// <summary>
        /// Cancels the line: a reversing line is saved, and each of the two names the other in Cancel_TransactionID,
        /// so that neither counts any more.
        /// </summary>
        public bool CancelTransaction(string pReason, int pActiveUserID, int pSupervisorUserID = -1)
        {
            // An unsaved line cannot be cancelled, nor can one already cancelled (one that names
            // its reversing line).
            if (TransactionID <= 0 || Cancel_TransactionID > 0)
            {
                return false;
            }
            // The reversing line copies every column and then negates the amount, the levies
            // total, the tax and the quantity. The unit price stays, so the pair sums to 0 in both
            // amount and quantity.
            SdhTransaction lReverse = new SdhTransaction(TransactionType);
            lReverse.copyFrom(this);
            lReverse.Amount = -Amount;
            lReverse.AmountInclLevies = -AmountInclLevies;
            lReverse.Tax1 = -Tax1;
            lReverse.Quantity = (short)-Quantity;
            lReverse.Comments = "Cancelled : " + Comments + " - " + pReason;
            // The reversing line names the line it reverses, so queries for standing lines
            // (Cancel_TransactionID IS NULL) leave it out from the moment it is saved.
            lReverse.Cancel_TransactionID = TransactionID;
            lReverse.IsPOSPrinted = true;
            // The -1s keep the account, reservation, product and payment type copied from the
            // line. A supervisor, where given, is recorded as the user of the reversing line.
            if (!lReverse.SaveNew(-1, -1, -1, -1, IsCashSale, pSupervisorUserID > 0 ? pSupervisorUserID : pActiveUserID))
            {
                return false;
            }
            // The order matters here: the reversing line must be saved first so that it has an ID
            // for this line to name. Where the edit below changes no row, the reversing line
            // stands while this line still counts. kUnansweredReversal selects exactly such lines
            // for repair.
            Cancel_TransactionID = lReverse.TransactionID;
            return EditTransaction(" - Cancelled : " + pReason, pActiveUserID, false, pSupervisorUserID);
        }

        void addParameters(IDatabase pDb)
        {
            foreach (FieldInfo lField in mColumns)
            {
                object lValue = lField.GetValue(this);
                // An unsaved line gets no @TransactionID; the INSERT does not use it.
                if (lField.Name == "TransactionID" && TransactionID <= 0)
                {
                    continue;
                }
                DbType lType = DbType.String;
                if (lField.FieldType == typeof(int))
                {
                    lType = DbType.Int32;
                    // IDs of 0 or less are passed as null, so the column holds NULL for "none".
                    lValue = (int)lValue > 0 ? lValue : null;
                }
                else if (lField.FieldType == typeof(short))
                {
                    lType = DbType.Int16;
                }
                else if (lField.FieldType == typeof(decimal))
                {
                    lType = DbType.Decimal;
                }
                else if (lField.FieldType == typeof(double))
                {
                    lType = DbType.Double;
                }
                else if (lField.FieldType == typeof(bool))
                {
                    lType = DbType.Boolean;
                }
                else if (lField.FieldType == typeof(DateTime))
                {
                    lType = DbType.DateTime;
                    // Dates at or below SqlDateTime.MinValue, DateTime.MinValue among them, are
                    // raised to it, since a SQL Server datetime cannot hold them.
                    lValue = (DateTime)lValue <= SqlDateTime.MinValue.Value ? SqlDateTime.MinValue.Value : lValue;
                }
                else if (lField.FieldType == typeof(ReturnedTypes))
                {
                    lType = DbType.Int16;
                    // The boxed enum is first unboxed to byte. Unboxing works only to the enum or
                    // its own underlying type, so ReturnedTypes must keep byte as that type or
                    // this cast throws.
                    lValue = (short)(byte)lValue;
                }
                else if (lField.FieldType == typeof(List<int>))
                {
                    List<int> lList = (List<int>)lValue;
                    // The list is written as "12,40", the form setColumn parses back; a null list
                    // is written as "".
                    lValue = lList == null ? "" : String.Join(",", lList.Select(I => I.ToString()).ToArray());
                }
                pDb.AddParameter("@" + lField.Name, lType, lValue, ParameterDirection.Input);
            }
        }

        #endregion

        #region Static changes

        // the lines to repair: a reversing line whose line does not name it back (so that line still counts), and a line without an effective date
        const string kUnansweredReversal = "Cancel_TransactionID IS NULL AND EXISTS (SELECT R.TransactionID FROM SdTransactions R WHERE R.Cancel_TransactionID = SdTransactions.TransactionID)";

        /// <summary>The lines to repair: cancelled lines that do not name their reversing line, and lines without an effective date.</summary>
        public static int CountTransactionsToFix()
        {
            return Utils.CountRows("SdTransactions", "WHERE (" + kUnansweredReversal + ") OR DateEffective IS NULL");
        }

        /// <summary>Repairs the lines that CountTransactionsToFix counts: a cancelled line names its reversing line, a line without an effective date takes the day it was made.</summary>
        public static bool FixTransactions(int pActiveUserID)
        {
            // Where several reversing lines name the same line, the lowest ID is taken. The count
            // adds the rows of both statements, so a line in both sets counts twice. The method
            // always returns true.
            int lFixed = execute("UPDATE SdTransactions SET Cancel_TransactionID = (SELECT MIN(R.TransactionID) FROM SdTransactions R WHERE R.Cancel_TransactionID = SdTransactions.TransactionID) WHERE " + kUnansweredReversal) +
                         execute("UPDATE SdTransactions SET DateEffective = DateCreated WHERE DateEffective IS NULL");
            SdlActivityLog.AddActivity(lFixed + " transactions repaired", ActivityCategory.Transactions, -1, pActiveUserID);
            return true;
        }

        /// <summary>Marks the tab's lines as printed at the POS (only the lines without a product where pNonProductOnly).</summary>
        public static void UpdatePOSPrinted(int pPosTabID, bool pNonProductOnly)
        {
            // Cancelled lines and reversing lines are left as they are.
            execute("UPDATE SdTransactions SET IsPOSPrinted=" + DatabaseHandler.SQLBoolean(true) + " WHERE PosTabID=" + pPosTabID.ToString() +
                    " AND Cancel_TransactionID IS NULL" + (pNonProductOnly ? " AND ProductID IS NULL" : ""));
        }

        /// <summary>Moves lines to another tab.</summary>
        public static bool TransferPOSTrans(List<int> pTransIDs, int pPosTabID, int pActiveUserID, int pSupervisorUserID)
        {
            if (pTransIDs == null || pTransIDs.Count <= 0 || pPosTabID <= 0)
            {
                return false;
            }
            // The answer is true where any row changed. The move is logged either way, under the
            // supervisor where one is given.
            bool lDone = execute("UPDATE SdTransactions SET PosTabID=" + pPosTabID.ToString() + " WHERE TransactionID IN (" + idList(pTransIDs) + ")") > 0;
            SdlActivityLog.AddActivity("Transactions " + idList(pTransIDs) + " moved to table " + pPosTabID, ActivityCategory.POS, pPosTabID, pSupervisorUserID > 0 ? pSupervisorUserID : pActiveUserID);
            return lDone;
        }

        /// <summary>Allocates lines to a reservation's guest or account (pCloseType "Acc" or "Conf" is the terminal they land on).</summary>
        public static bool TransferPOSTrans(List<int> pTransIDs, int pContactID, int pAccountID, int pResID, int pActiveUserID, bool pIsPrePaid, int pPackageID, string pCloseType)
        {
            if (pTransIDs == null || pTransIDs.Count <= 0)
            {
                return false;
            }
            // "Conf" sets Conf_ReservationID; any other close type, "Acc" included, sets
            // ReservationID. The close type is also written to TerminalID, and the lines stop
            // being cash sales.
            bool lConf = pCloseType == "Conf";
            return execute("UPDATE SdTransactions SET " + (lConf ? "Conf_ReservationID" : "ReservationID") + "=" + SdlBase.SdlDB.SQLSetIdStr(pResID) +
                           ",AccountID=" + SdlBase.SdlDB.SQLSetIdStr(pAccountID) + ",ContactID=" + SdlBase.SdlDB.SQLSetIdStr(pContactID) +
                           ",PackageID=" + SdlBase.SdlDB.SQLSetIdStr(pPackageID) + ",IsPrePaid=" + DatabaseHandler.SQLBoolean(pIsPrePaid) +
                           ",IsCashSale=" + DatabaseHandler.SQLBoolean(false) + ",TerminalID=" + Utils.SQLString(pCloseType, false) +
                           ",Originator_UserID=" + pActiveUserID.ToString() + " WHERE TransactionID IN (" + idList(pTransIDs) + ")") > 0;
        }

        /// <summary>Allocates lines to an account.</summary>
        public static bool TransferToAccount(List<int> pTransIDs, int pAccountID, int pActiveUserID, bool pIsPrePaid, bool pIsConference, int pPackageID, string pCloseType)
        {
            return TransferPOSTrans(pTransIDs, -1, pAccountID, -1, pActiveUserID, pIsPrePaid, pPackageID, pCloseType);
        }

        /// <summary>Allocates one line to a reservation.</summary>
        public static bool TransferToReservation(int pTransID, int pResID, int pActiveUserID, int pPackageID)
        {
            // "Acc" puts the reservation into ReservationID.
            return TransferPOSTrans(new List<int>() { pTransID }, -1, -1, pResID, pActiveUserID, false, pPackageID, "Acc");
        }

        /// <summary>Moves every open line of one tab to another and closes the first.</summary>
        public static bool CombinePOSTables(int pOldTabID, int pNewTabID, int pActiveUserID)
        {
            if (pOldTabID <= 0 || pNewTabID <= 0 || pOldTabID == pNewTabID)
            {
                return false;
            }
            // Lines are moved before the old tab is closed, and cancelled lines stay on it. The
            // answer is CloseTable's, whatever the move did.
            execute("UPDATE SdTransactions SET PosTabID=" + pNewTabID.ToString() + " WHERE PosTabID=" + pOldTabID.ToString() + " AND Cancel_TransactionID IS NULL");
            return SdhPosTab.CloseTable(pOldTabID, pActiveUserID, false);
        }

        /// <summary>Cancels the lines charged with a modifier line (ModifierExpenseTranID) and returns them.</summary>
        public static List<SdhTransaction> CancelModifierExpenseTransaction(int pTransactionID, string pReason, int pActiveUserID)
        {
            // The whole list is returned, whatever CancelTransaction answered for each line.
            List<SdhTransaction> lList = new SdhTransaction().LoadTransactions(" WHERE Cancel_TransactionID IS NULL AND ModifierExpenseTranID=" + pTransactionID.ToString());
            foreach (SdhTransaction lTran in lList)
            {
                lTran.CancelTransaction(pReason, pActiveUserID);
            }
            return lList;
        }

        /// <summary>True where the line is on an invoice that stands.</summary>
        public static bool IsInvoiced(int pTransactionID)
        {
            return Utils.CountRows("SxInvoiceTransaction", "WHERE TransactionID=" + pTransactionID.ToString() + " AND IsCancelled=" + DatabaseHandler.SQLBoolean(false)) > 0;
        }

        /// <summary>Changes one linked ID of a line.</summary>
        public static bool UpdateID(UpdateType pType, int pTransactionID, int pID, int pOriginalReservationID)
        {
            // A reservation change writes OriginalReservationID as well; a payment type change
            // touches only PaymentTypeID.
            string lSet = pType == UpdateType.PaymentType ? "PaymentTypeID=" + SdlBase.SdlDB.SQLSetIdStr(pID)
                                                          : "ReservationID=" + SdlBase.SdlDB.SQLSetIdStr(pID) + ",OriginalReservationID=" + SdlBase.SdlDB.SQLSetIdStr(pOriginalReservationID);
            return execute("UPDATE SdTransactions SET " + lSet + " WHERE TransactionID=" + pTransactionID.ToString()) > 0;
        }

        /// <summary>Adds a gratuity (expense 26) for the waiter of a payment.</summary>
        public static bool AddGratuity(SdhTransaction pPayment, decimal pAmount)
        {
            SdhTransaction lTip = new SdhTransaction(TransactionTypes.Expense);
            lTip.ExpenseTypeID = 26;
            lTip.Comments = SdlCache.GetExpenseTypeDescription(26);
            lTip.Amount = pAmount;
            lTip.PosTabID = pPayment.PosTabID;
            lTip.POSTerminalID = pPayment.POSTerminalID;
            lTip.PaymentDeviceID = pPayment.PaymentDeviceID;
            lTip.CreditCardReference = pPayment.CreditCardReference;
            // The gratuity is booked to the waiter who took the payment, and saved as made by that
            // waiter.
            lTip.Tip_UserID = pPayment.UserID;
            lTip.IsPOSPrinted = true;
            return lTip.SaveNew(-1, -1, -1, -1, true, pPayment.UserID);
        }

        /// <summary>
        /// The extras that the desk's check-in app offers (SdCheckInAppProducts, not the e-guest form's), by display order, each with the
        /// units of it that stand charged to the reservation.
        /// </summary>
        public static List<SdhReservationCheckIn.CheckInAppProducts> GetCheckInReservationExtras(int pResID)
        {
            // The sub-select sums the units on standing lines only, so a cancelled charge and its
            // reversing line both drop out.
            return PosDb.Rows("SELECT A.ProductID, A.Description, A.Price, A.DisplayOrder, (SELECT SUM(T.Quantity) FROM SdTransactions T WITH (NOLOCK) WHERE T.ReservationID = " + pResID +
                              " AND T.ProductID = A.ProductID AND T.Cancel_TransactionID IS NULL) FROM SdCheckInAppProducts A WITH (NOLOCK) WHERE A.IsEGuest = " + DatabaseHandler.SQLBoolean(false) +
                              " ORDER BY A.DisplayOrder, A.ProductID",
                (D, R) => new SdhReservationCheckIn.CheckInAppProducts()
                {
                    ProductID = D.SQLGetId(R, 0), Description = D.SQLGetString(R, 1), Price = D.SQLGetDecimal(R, 2), DisplayOrder = D.SQLGetId(R, 3), Quantity = D.SQLGetId(R, 4)
                });
        }

        /// <summary>
        /// Marks the product's latest line on the tab that stands (not cancelled) as one that a POS rate rule has been applied
        /// to (PosRateRuleApplied), so that the rule does not count it again; false where the tab has no such line.
        /// </summary>
        public static bool UpdateLastProductChargedRateRuleApplied(int pPosTabID, int pProductID)
        {
            // The highest TransactionID among the product's standing lines on the tab is taken as
            // the latest. Where there is none, the sub-select gives NULL, no row matches and the
            // answer is false.
            return execute("UPDATE SdTransactions SET PosRateRuleApplied=" + DatabaseHandler.SQLBoolean(true) + " WHERE TransactionID=(SELECT MAX(TransactionID) FROM SdTransactions WHERE PosTabID=" +
                           pPosTabID + " AND ProductID=" + pProductID + " AND Cancel_TransactionID IS NULL)") > 0;
        }

        /// <summary>The lines of the IDs (in the order they were made).</summary>
        public static List<SdhTransaction> GetTransactions(List<int> pTranIDs)
        {
            if (pTranIDs == null || pTranIDs.Count <= 0)
            {
                return new List<SdhTransaction>();
            }
            // IDs that are not found are simply absent, and a repeated ID still gives one line.
            return new SdhTransaction().LoadTransactions(" WHERE TransactionID IN (" + idList(pTranIDs) + ") ORDER BY DateCreated, TransactionID");
        }

        /// <summary>
        /// Moves lines (with the levies charged on them) to another reservation, noting the reservation they came from; a line
        /// that is cancelled or on an invoice stays. False where none moved.
        /// </summary>
        static bool moveToReservation(List<int> pTranIDs, int pResID, int pActiveUserID)
        {
            // Each line is checked with its own IsInvoiced query. Lines already on the target are
            // left out so that they do not count as moved.
            List<int> lIDs = GetTransactions(pTranIDs).Where(T => T.Cancel_TransactionID <= 0 && !IsInvoiced(T.TransactionID) && T.ReservationID != pResID).Select(T => T.TransactionID).ToList();
            if (pResID <= 0 || lIDs.Count <= 0)
            {
                return false;
            }
            // In an UPDATE every right-hand side reads the row as it was, so
            // TransferedFrom_ReservationID gets the old reservation whatever the order of the
            // assignments. Levies follow their charges through LevySource_TransactionID, and are
            // moved only where they stand.
            execute("UPDATE SdTransactions SET TransferedFrom_ReservationID=ReservationID, ReservationID=" + pResID + ", IsTransferred=" + DatabaseHandler.SQLBoolean(true) +
                    " WHERE Cancel_TransactionID IS NULL AND (TransactionID IN (" + idList(lIDs) + ") OR LevySource_TransactionID IN (" + idList(lIDs) + "))");
            SdlActivityLog.AddActivity("Transactions " + idList(lIDs) + " transferred to reservation " + pResID, ActivityCategory.Transactions, pResID, pActiveUserID);
            return true;
        }

        /// <summary>Moves a line (with its levies) to another reservation.</summary>
        public static bool TransferTrans(int pTranID, int pResID, int pActiveUserID)
        {
            return moveToReservation(new List<int>() { pTranID }, pResID, pActiveUserID);
        }

        /// <summary>Moves the accommodation lines of a reservation (lines of products of an accommodation category) to its group's master reservation.</summary>
        public static bool TransferAccommTransToGroup(SdhReservation pRes, int pActiveUserID)
        {
            // The reservation is loaded again to read the group as stored. The group's own
            // reservation has nowhere to move to.
            int lGroupID = new SdhReservation(pRes.ReservationID).GroupReservationID;
            if (lGroupID <= 0 || lGroupID == pRes.ReservationID)
            {
                return false;
            }
            // Levies are left out here because moveToReservation brings each one along with its
            // charge.
            List<int> lAccommodation = new SdhTransaction().LoadTransactions(" WHERE ReservationID=" + pRes.ReservationID + " AND LevyID IS NULL AND ProductID IN (SELECT P.ProductID FROM SdlProducts P " +
                                                                             "INNER JOIN SdlProductTypes PT ON PT.ProductTypeID=P.ProductTypeID WHERE PT.IsAccommodation=" + DatabaseHandler.SQLBoolean(true) + ")")
                                                        .Select(T => T.TransactionID).ToList();
            return lAccommodation.Count > 0 && moveToReservation(lAccommodation, lGroupID, pActiveUserID);
        }

        /// <summary>
        /// Moves folio lines to an open POS tab to be settled there: they leave their reservation (noted as where they came from)
        /// and become cash sales of the tab. A cancelled or invoiced line stays; false where the tab is not open or none moved.
        /// </summary>
        public static bool TransferTransToPOS(List<int> pTransactionIDs, int pPosTabID, int pActiveUserID)
        {
            // Only an open tab takes lines.
            if (Utils.CountRows("SdPosTabs", "WHERE PosTabID=" + pPosTabID + " AND Closed=" + DatabaseHandler.SQLBoolean(false)) <= 0)
            {
                return false;
            }
            List<int> lIDs = GetTransactions(pTransactionIDs).Where(T => T.Cancel_TransactionID <= 0 && !IsInvoiced(T.TransactionID)).Select(T => T.TransactionID).ToList();
            if (lIDs.Count <= 0)
            {
                return false;
            }
            // As in moveToReservation, the right-hand side reads the old row, so
            // TransferedFrom_ReservationID gets the reservation the line leaves.
            execute("UPDATE SdTransactions SET PosTabID=" + pPosTabID + ", TransferedFrom_ReservationID=ReservationID, ReservationID=NULL, AccountID=NULL, IsCashSale=" + DatabaseHandler.SQLBoolean(true) +
                    ", IsTransferred=" + DatabaseHandler.SQLBoolean(true) + ", IsPOSPrinted=" + DatabaseHandler.SQLBoolean(true) + " WHERE TransactionID IN (" + idList(lIDs) + ")");
            SdlActivityLog.AddActivity("Transactions " + idList(lIDs) + " transferred to POS table " + pPosTabID, ActivityCategory.POS, pPosTabID, pActiveUserID);
            return true;
        }

        /// <summary>
        /// Allocates a debtor's payment to invoices as SdhInvoice.AllocatePaymentToInvoices does (the amounts for one invoice
        /// taken together), the amounts coming to no more than pTranAmount; the payment goes on the reservation where pResID is set.
        /// </summary>
        public static bool DoDebtorInvoiceAllocation(int pTransactionID, int pTranAmount, int pResID, int pActiveUserID, List<PmsInvoice.Invoice> pInvoices)
        {
            // Rows for one invoice are added together, so 100 and 50 on invoice 7 make one
            // allocation of 150.
            List<Structs.AllocatePaymentToInvoiceStruct.InvoiceAllocation> lParts = (pInvoices ?? new List<PmsInvoice.Invoice>()).GroupBy(I => I.InvoiceID)
                .Select(G => new Structs.AllocatePaymentToInvoiceStruct.InvoiceAllocation() { InvoiceID = G.Key, Amount = G.Sum(I => I.Amount) }).ToList();
            // The payment is stored below 0, so its size is what is compared: a payment of -500
            // covers parts of 450 but not of 550. A list with no invoices means there is nothing
            // to allocate.
            if (lParts.Count == 0 || lParts.Sum(P => P.Amount) > Math.Abs(pTranAmount) ||
                !SdhInvoice.AllocatePaymentToInvoices(new Structs.AllocatePaymentToInvoiceStruct() { PaymentTransactionID = pTransactionID, Invoices = lParts }, pActiveUserID).Result)
            {
                return false;
            }
            if (pResID > 0)
            {
                // The payment is moved only after the allocation succeeded.
                execute("UPDATE SdTransactions SET ReservationID=" + pResID + " WHERE TransactionID=" + pTransactionID);
            }
            return true;
        }

        /// <summary>The revenue centre (SdlPOSRevenueCentres) of the ID; a new one where there is none.</summary>
        public static Structs.RevenueDetails GetRevenueDetails(int pRevenueID)
        {
            return PosDb.Rows("SELECT POSRevenueID, Name, IsActive FROM SdlPOSRevenueCentres WITH (NOLOCK) WHERE POSRevenueID = " + pRevenueID,
                              (D, R) => new Structs.RevenueDetails() { POSRevenueID = D.SQLGetId(R, 0), Name = D.SQLGetString(R, 1), IsActive = D.SQLGetBoolean(R, 2) }).FirstOrDefault() ?? new Structs.RevenueDetails();
        }

        /// <summary>
        /// Saves a revenue centre (a new one gets its ID); where pAllocateID names another centre, the centre's transactions
        /// and terminals are allocated to that one.
        /// </summary>
        public static bool SaveRevenueDetails(Structs.RevenueDetails pRevenueCentre, int pAllocateID)
        {
            pRevenueCentre.POSRevenueID = PosDb.SaveRow("SdlPOSRevenueCentres", "POSRevenueID", pRevenueCentre.POSRevenueID, true, new Dictionary<string, object>()
            {
                { "Name", pRevenueCentre.Name ?? "" }, { "IsActive", pRevenueCentre.IsActive }
            });
            // A centre is never reallocated to itself, and with pAllocateID of 0 or less nothing
            // is reallocated.
            if (pAllocateID > 0 && pAllocateID != pRevenueCentre.POSRevenueID)
            {
                execute("UPDATE SdTransactions SET POSRevenueID=" + pAllocateID + " WHERE POSRevenueID=" + pRevenueCentre.POSRevenueID);
                execute("UPDATE SdPosTerminals SET RevGroup=" + pAllocateID + " WHERE RevGroup=" + pRevenueCentre.POSRevenueID);
            }
            return pRevenueCentre.POSRevenueID > 0;
        }

        static string idList(List<int> pIDs)
        {
            return String.Join(",", pIDs.Select(I => I.ToString()).ToArray());
        }

        static int execute(string pSQL)
        {
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                lDb.CreateCommand(pSQL, null);
                // This returns the number of rows the statement changed.
                return lDb.ExecuteNonQuery();
            }
        }

        #endregion

        #region Balances and folio changes

        /// <summary>The balance of the reservation: its lines that stand.</summary>
        public static decimal CalcReservationBalance(int pResID)
        {
            return CalcReservationBalances(pResID).OutstandingBalance;
        }

        /// <summary>The balance of a group: the lines that stand of the group's reservation and of its rooms.</summary>
        public static decimal CalcBalanceOnGroup(int pResID)
        {
            return GetResGroupTrans(pResID, true).Sum(T => T.Amount);
        }

        /// <summary>The payments on the reservation (those that stand only, where pStandingOnly), with the refunds paid out where pInclRefunds.</summary>
        public static decimal CalcPaymentsOnReservation(int pReservationID, bool pStandingOnly, bool pInclRefunds)
        {
            // A cancelled payment and its reversing line carry the same payment type and
            // reservation. pStandingOnly skips both, and without it they add up to 0 (-200 and
            // 200).
            string lRefunds = pInclRefunds ? " OR ExpenseTypeID IN (SELECT E.ExpenseTypeID FROM SdlExpenseTypes E WHERE E.ShowRefund=" + DatabaseHandler.SQLBoolean(true) + ")" : "";
            return PosDb.Rows("SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK) WHERE ReservationID=" + pReservationID + " AND (PaymentTypeID IS NOT NULL" + lRefunds + ")" +
                              (pStandingOnly ? " AND Cancel_TransactionID IS NULL" : ""), (D, R) => D.SQLGetDecimal(R, 0)).FirstOrDefault();
        }

        /// <summary>
        /// True where the reservation's payments (of its accounts where pForAccount, else of its guests) that stand are to be paid
        /// back as they are: there are some, and none was made in a foreign currency (SdTransactions.ForexAmount).
        /// </summary>
        public static bool MustRefundReservation(int pResID, bool pForAccount)
        {
            List<decimal> lForex = PosDb.Rows("SELECT ForexAmount FROM SdTransactions WITH (NOLOCK) WHERE ReservationID=" + pResID + " AND PaymentTypeID IS NOT NULL AND Cancel_TransactionID IS NULL AND AccountID IS " +
                                              (pForAccount ? "NOT NULL" : "NULL"), (D, R) => D.SQLGetDecimal(R, 0));
            // There is no refund as paid where there is no standing payment, or where any payment
            // has a foreign amount.
            return lForex.Count > 0 && lForex.All(F => F == 0);
        }

        /// <summary>
        /// Cancels the lines that stand on the reservation (with pIsGroup on the group's reservation and its rooms too), its
        /// payments left where pNotPayments. Lines on an invoice that stands are left; the answer is false where any was left.
        /// </summary>
        public static bool CancelAllTransactions(int pResID, bool pIsGroup, string pReason, int pActiveUserID, bool pNotPayments)
        {
            bool lAll = true;
            // With pNotPayments, lines with a payment type are left out before cancelling. Levies
            // are standing lines of the reservation too, and are cancelled one by one like the
            // rest.
            foreach (SdhTransaction lTran in GetResGroupTrans(pResID, pIsGroup).Where(T => !pNotPayments || T.PaymentTypeID <= 0))
            {
                // An invoiced line is not touched. Such a line, or a cancel that does not go
                // through, makes the answer false while the loop goes on.
                if (IsInvoiced(lTran.TransactionID) || !lTran.CancelTransaction(pReason, pActiveUserID))
                {
                    lAll = false;
                }
            }
            return lAll;
        }

        /// <summary>
        /// Moves a line to a debtor's account (it is no longer paid in cash). False where the line does not stand, is on an
        /// invoice that stands, or the account is not a debtor's.
        /// </summary>
        public static bool ReAllocateTransactionToDebtor(int pTransactionID, int pAccountID, int pActiveUserID)
        {
            SdhTransaction lTran = new SdhTransaction();
            // Load comes first so that the later checks see the stored line. The account must be a
            // debtor in the shared accounts table.
            if (!lTran.Load(pTransactionID) || lTran.Cancel_TransactionID > 0 || IsInvoiced(pTransactionID) ||
                Utils.CountRows(SdlCache.GetSharedTableName("SdAccounts"), "WHERE AccountID=" + pAccountID + " AND IsDebtor=" + DatabaseHandler.SQLBoolean(true)) == 0)
            {
                return false;
            }
            execute("UPDATE SdTransactions SET AccountID=" + pAccountID + ", IsCashSale=" + DatabaseHandler.SQLBoolean(false) + " WHERE TransactionID=" + pTransactionID);
            SdlActivityLog.AddActivity("Transaction " + pTransactionID + " allocated to debtor " + SdlAccount.GetName(pAccountID), ActivityCategory.Transactions, pTransactionID, pActiveUserID);
            return true;
        }

        #endregion

        #region Reservations

        /// <summary>
        /// The price of the reservation's stay at its rate, as its nights are charged, with the venue's currency; "" for an
        /// unknown reservation. The terminal asking makes no difference to the price.
        /// </summary>
        public static string GetReservationRatePrice(int pResID, string pActiveTerminalID)
        {
            SdhReservation lRes = new SdhReservation(pResID);
            return lRes.ReservationID <= 0 ? "" : SdhTransactionGenerate.stayPrice(lRes).CurrenceyFormat();
        }

        /// <summary>
        /// The standing lines of a reservation (oldest first), or with pIsGroup those of every reservation of its group:
        /// the group's own reservation and its members.
        /// </summary>
        public static List<SdhTransaction> GetResGroupTrans(int pReservationID, bool pIsGroup)
        {
            string lReservations = pReservationID.ToString();
            if (pIsGroup)
            {
                // A reservation in no group is taken as its own group's reservation.
                int lGroupID = PosDb.Rows("SELECT ISNULL(Group_ReservationID, ReservationID) FROM SdReservations WHERE ReservationID=" + pReservationID, (D, R) => D.SQLGetId(R, 0)).FirstOrDefault();
                lReservations = "SELECT R.ReservationID FROM SdReservations R WHERE R.ReservationID=" + lGroupID + " OR R.Group_ReservationID=" + lGroupID;
            }
            // Lines are ordered by effective date, and by ID where they share a moment.
            return new SdhTransaction().LoadTransactions(" WHERE SdTransactions.ReservationID IN (" + lReservations + ") AND SdTransactions.Cancel_TransactionID IS NULL" +
                                                         " ORDER BY SdTransactions.DateEffective, SdTransactions.TransactionID");
        }

        /// <summary>
        /// Saves a line of a reservation: a new one is charged to the reservation's guest under its rate, with the tax of
        /// its product; a stored one is written back unless it is gone, cancelled or on an invoice.
        /// </summary>
        public static void SaveReservationTransaction(ref SdhTransaction pTran, int pActiveUserID)
        {
            if (pTran.TransactionID > 0)
            {
                SdhTransaction lStored = new SdhTransaction();
                // The stored line is checked, not the one passed in, which may carry edits.
                if (!lStored.Load(pTran.TransactionID) || lStored.Cancel_TransactionID > 0 || IsInvoiced(pTran.TransactionID))
                {
                    throw new ApplicationException("Transaction " + pTran.TransactionID + " does not stand, or is cancelled or invoiced, and cannot be changed");
                }
                // setTax runs before the write so that the tax follows the edited amount.
                pTran.setTax();
                pTran.EditTransaction("", pActiveUserID);
                return;
            }
            SdhReservation lRes = new SdhReservation(pTran.ReservationID);
            if (lRes.ReservationID <= 0)
            {
                throw new ApplicationException("Reservation " + pTran.ReservationID + " does not exist");
            }
            // A line without a contact or a rate takes the reservation's.
            pTran.ContactID = pTran.ContactID > 0 ? pTran.ContactID : lRes.ContactID;
            pTran.RateNameID = pTran.RateNameID > 0 ? pTran.RateNameID : lRes.RateNameID;
            pTran.setTax();
            pTran.SaveNew(-1, lRes.ReservationID, -1, -1, false, pActiveUserID);
        }

        /// <summary>
        /// Saves the lines edited on a reservation (pResID), or on a quote where pQuoteID is given (charged to
        /// pQuoteOtherAccID), under the rate and terminal given; the commission is worked out again where pCommissionRecalc.
        /// </summary>
        public static bool SaveEditedTransactions(List<SdhTransaction> pTrans, int pResID, int pRateNameID, string pTerminalNo, bool pCommissionRecalc, int pQuoteID,
                                                  int pQuoteOtherAccID, int pActiveUserID)
        {
            foreach (SdhTransaction lTran in pTrans ?? new List<SdhTransaction>())
            {
                // A foreach variable cannot be passed by ref, so the reference is held in a local.
                SdhTransaction lSaved = lTran;
                lSaved.RateNameID = pRateNameID > 0 ? pRateNameID : lSaved.RateNameID;
                lSaved.TerminalID = String.IsNullOrEmpty(pTerminalNo) ? lSaved.TerminalID : pTerminalNo;
                if (pQuoteID > 0)
                {
                    SdhQuote.SaveTransaction(lSaved, pQuoteID, pQuoteOtherAccID, pActiveUserID);
                }
                else
                {
                    lSaved.ReservationID = pResID;
                    SaveReservationTransaction(ref lSaved, pActiveUserID);
                }
            }
            if (pCommissionRecalc)
            {
                SdhCommission.SetCommissionValues(pQuoteID, new SdhReservation(pResID));
            }
            return true;
        }

        /// <summary>Adds the line to a quote (pResID, the quote's number) for an account, as made at pDateCreated (SdhQuote.SaveTransaction).</summary>
        public bool InsertQuote(DateTime pDateCreated, int pAccountID, int pResID, int pActiveUserID)
        {
            // -1 makes SdhQuote.SaveTransaction treat the line as a new one.
            TransactionID = -1;
            if (!SdhQuote.SaveTransaction(this, pResID, pAccountID, pActiveUserID))
            {
                return false;
            }
            // The date is written after the save, so the row keeps pDateCreated. This update
            // relies on SaveTransaction leaving the new ID in TransactionID.
            DateCreated = pDateCreated;
            return execute("UPDATE SdTransactions SET DateCreated = " + DatabaseHandler.SQLDate(pDateCreated) + " WHERE TransactionID = " + TransactionID) > 0;
        }

        /// <summary>
        /// Invoices a closed booking whose credit was refunded (its standing lines hold a refund and come to nothing), to
        /// the account given or else the one that pays the booking; the new invoice's ID, or -1 where there is nothing to close.
        /// </summary>
        public static int InvoiceRefundedZeroBalancedBooking(SdhReservation pRes, int pActiveUserID, int pAccID = -1)
        {
            SdhReservation lRes = new SdhReservation(pRes.ReservationID);
            List<SdhTransaction> lTrans = GetResGroupTrans(lRes.ReservationID, false);
            // Three conditions apply: the reservation loads, a standing line has a refund expense
            // type, and the standing lines come to zero as SdlCache.IsZero judges it.
            if (lRes.ReservationID <= 0 || !lTrans.Any(T => T.ExpenseTypeID > 0 && SdlCache.IsRefund(T.ExpenseTypeID)) || !SdlCache.IsZero(lTrans.Sum(T => T.Amount)))
            {
                return -1;
            }
            // Without pAccID, the invoice goes to the reservation's agent account.
            SdhInvoice lInvoice = new SdhInvoice() { AccountID = pAccID > 0 ? pAccID : lRes.AgentAccountID, Comments = "Refunded booking " + lRes.ReservationID };
            lInvoice.AddTransactions(lTrans.Select(T => T.TransactionID).ToList());
            string lMessage;
            // The save message is not passed on; only the ID tells the caller the result.
            return lInvoice.SaveInvoice(pActiveUserID, out lMessage) ? lInvoice.InvoiceID : -1;
        }

        /// <summary>
        /// The money side of a cancellation: the reservation's charges and levies not on an invoice are reversed, and the
        /// fee (where above 0) is charged with its product.
        /// </summary>
        public static bool ProcessCancellation(ProcessCancellationStruct pData)
        {
            SdhReservation lRes = new SdhReservation(pData.ReservationID);
            // A fee needs a product the cache knows; with no fee, the product is not checked.
            if (lRes.ReservationID <= 0 || (pData.CancellationFee > 0 && SdlCache.GetProduct(pData.FeeProductID) == null))
            {
                return false;
            }
            // Only charges and levies are reversed, so payments and expenses stand.
            foreach (SdhTransaction lTran in GetResGroupTrans(lRes.ReservationID, false).Where(T => (T.ProductID > 0 || T.LevyID > 0) && !IsInvoiced(T.TransactionID)))
            {
                lTran.CancelTransaction("Reservation cancelled " + pData.Reason, pData.ActiveUserID);
            }
            if (pData.CancellationFee > 0)
            {
                // The quantity stays at 1, so the amount and the unit price are both the fee. With
                // an empty reason, the comment trims to "Cancellation fee".
                SdhTransaction lFee = new SdhTransaction(TransactionTypes.Sale)
                {
                    ReservationID = lRes.ReservationID, ProductID = pData.FeeProductID, Amount = pData.CancellationFee, UnitPrice = pData.CancellationFee,
                    Comments = ("Cancellation fee " + pData.Reason).Trim(), TerminalID = pData.TerminalID ?? ""
                };
                SaveReservationTransaction(ref lFee, pData.ActiveUserID);
            }
            SdlActivityLog.AddActivity("Cancellation of reservation " + lRes.ReservationID + " processed, fee " + pData.CancellationFee.ToString("0.00"), ActivityCategory.Reservations,
                                       lRes.ReservationID, pData.ActiveUserID);
            return true;
        }

        /// <summary>Marks gratuities (lines with a Tip_UserID) as paid out to their staff; none is marked where any is not an unpaid gratuity.</summary>
        public static bool MarkTipsPaid(List<int> pTransactionIDs, int pActiveUserID)
        {
            if (pTransactionIDs == null || pTransactionIDs.Count == 0)
            {
                return false;
            }
            // Duplicates are removed for the count below, so [5, 5, 8] must match 2 rows.
            string lWhere = " WHERE TransactionID IN (" + idList(pTransactionIDs.Distinct().ToList()) + ") AND Tip_UserID IS NOT NULL AND Cancel_TransactionID IS NULL AND TipPaid=" + DatabaseHandler.SQLBoolean(false);
            // This is all or nothing: where any ID is not a standing, unpaid gratuity, no row is
            // marked.
            if (Utils.CountRows("SdTransactions", lWhere) != pTransactionIDs.Distinct().Count())
            {
                return false;
            }
            execute("UPDATE SdTransactions SET TipPaid=" + DatabaseHandler.SQLBoolean(true) + ", TipPaidDate=GETDATE(), TipPaid_UserID=" + pActiveUserID + lWhere);
            // The first ID given is the log entry's reference.
            SdlActivityLog.AddActivity("Gratuities paid out: transactions " + idList(pTransactionIDs), ActivityCategory.Transactions, pTransactionIDs[0], pActiveUserID);
            return true;
        }

        /// <summary>The tax of a product line: its category's tax, held in the amount (and its category where none is set).</summary>
        internal void setTax()
        {
            SdhProduct lProduct = ProductID > 0 ? SdlCache.GetProduct(ProductID) : null;
            if (lProduct == null)
            {
                return;
            }
            // A category the line already has is kept.
            CategoryID = CategoryID > 0 ? CategoryID : lProduct.ProductTypeID;
            SdhProductType lType = SdlCache.GetProductType(lProduct.ProductTypeID);
            // Where the product type has no tax, the line's tax fields are left as they are.
            if (lType != null && lType.TaxID > 0)
            {
                TaxInfo lTax = SdlCache.GetTaxInfo(lType.TaxID);
                Tax1ID = lType.TaxID;
                Tax1Perc = lTax.mPercentage;
                Tax1 = SdlCache.CalculateTax(Amount, lType.TaxID);
            }
        }

        #endregion

        #region Folio (web host)

        /// <summary>
        /// Where pChargeMaster, the charges of the group's other reservations (not invoiced) go to the master's folio, each
        /// keeping the reservation it came from (OriginalReservationID); else they go back to those reservations.
        /// </summary>
        public static void ChangeGroupAllocation(int pGroupResID, bool pChargeMaster, int pActiveUserID)
        {
            // The master reservation is left out of its own members.
            string lMembers = "SELECT ReservationID FROM SdReservations WHERE Group_ReservationID = " + pGroupResID + " AND ReservationID <> " + pGroupResID;
            if (pChargeMaster)
            {
                // Payments, cancelled lines and invoiced lines stay where they are.
                // OriginalReservationID takes the reservation the line leaves, since the
                // right-hand side reads the old row.
                execute("UPDATE SdTransactions SET OriginalReservationID = ReservationID, ReservationID = " + pGroupResID + " WHERE ReservationID IN (" + lMembers +
                        ") AND Cancel_TransactionID IS NULL AND InvoiceID IS NULL AND PaymentTypeID IS NULL");
            }
            else
            {
                // Only lines that came from a member of this group go back.
                execute("UPDATE SdTransactions SET ReservationID = OriginalReservationID, OriginalReservationID = NULL WHERE ReservationID = " + pGroupResID +
                        " AND OriginalReservationID IN (" + lMembers + ") AND InvoiceID IS NULL");
            }
            SdlActivityLog.AddActivity("Group # " + pGroupResID + (pChargeMaster ? " charged to its master" : " charged to each reservation"), ActivityCategory.Reservation, pGroupResID, pActiveUserID);
        }

        /// <summary>
        /// Splits a folio line: SplitAmount of it (less than the line, of its sign) becomes a line of its own on a billing
        /// account of the reservation, the tax shared pro rata. False where the line is unknown, cancelled, invoiced, the
        /// amount does not fit, or the account is not one of the reservation's.
        /// </summary>
        public static bool SplitBillingAccountTransactions(SplitTransData pData, int pActiveUserID)
        {
            SdhTransaction lTran = new SdhTransaction();
            // On a line of 300, a split of 100 is accepted, while 300, 0 or -100 are refused.
            // These checks also make lTran.Amount non-zero for the division below.
            if (!lTran.Load(pData.TransactionID) || lTran.Cancel_TransactionID > 0 || lTran.InvoiceID > 0 || pData.SplitAmount == 0 ||
                Math.Sign(pData.SplitAmount) != Math.Sign(lTran.Amount) || Math.Abs(pData.SplitAmount) >= Math.Abs(lTran.Amount) ||
                !isBillingAccount(lTran.ReservationID, pData.AccountID, pData.ContactID))
            {
                return false;
            }
            SdhTransaction lPart = new SdhTransaction(lTran.TransactionType);
            lPart.copyFrom(lTran);
            lPart.Amount = lPart.AmountInclLevies = pData.SplitAmount;
            // Splitting 100 off a line of 2 units gives a unit price of 50; with 0 units the price
            // is the amount.
            lPart.UnitPrice = lTran.Quantity != 0 ? pData.SplitAmount / lTran.Quantity : pData.SplitAmount;
            // The tax is shared in proportion and rounded to cents: a tax of 10 on 300 with 100
            // split off gives 3.33.
            lPart.Tax1 = Math.Round(lTran.Tax1 * pData.SplitAmount / lTran.Amount, 2);
            lPart.AccountID = pData.AccountID;
            lPart.ContactID = pData.ContactID;
            lPart.Comments = lTran.Comments + " (split from " + lTran.TransactionID + ")";
            // The new line is saved before the old one shrinks, so that its ID can go into the
            // log. Where this save fails, the old line is left unchanged.
            if (!lPart.SaveNew(-1, -1, -1, -1, lTran.IsCashSale, pActiveUserID))
            {
                return false;
            }
            lTran.Amount -= pData.SplitAmount;
            lTran.AmountInclLevies -= pData.SplitAmount;
            lTran.UnitPrice = lTran.Quantity != 0 ? lTran.Amount / lTran.Quantity : lTran.Amount;
            // The old line's tax drops by exactly what the new line took, so the two always add up
            // to the tax before the split: 10 becomes 6.67 next to 3.33.
            lTran.Tax1 -= lPart.Tax1;
            return lTran.EditTransaction(" - " + pData.SplitAmount.ToString("0.00") + " split to transaction " + lPart.TransactionID, pActiveUserID);
        }

        /// <summary>
        /// Moves folio lines (not cancelled, not invoiced) to a billing account of a reservation (pOrigionalReservationID's
        /// where none is named); a line that leaves its reservation keeps where it came from. False where the account is
        /// not one of the reservation's or no line moved.
        /// </summary>
        public static bool ReAllocateTransactionsToBillingAccount(ReAllocateTransData pData, int pOrigionalReservationID, int pActiveUserID)
        {
            // Without a reservation in pData, the lines stay on the original one.
            int lResID = pData.ReservationID > 0 ? pData.ReservationID : pOrigionalReservationID;
            if (pData.TransactionIDs == null || pData.TransactionIDs.Count == 0 || !isBillingAccount(lResID, pData.AccountID, pData.ContactID))
            {
                return false;
            }
            // OriginalReservationID is written only where the lines move to another reservation.
            bool lMoved = execute("UPDATE SdTransactions SET ReservationID = " + lResID + ", AccountID = " + SdlBase.SdlDB.SQLSetIdStr(pData.AccountID) + ", ContactID = " + SdlBase.SdlDB.SQLSetIdStr(pData.ContactID) +
                                  (lResID != pOrigionalReservationID ? ", OriginalReservationID = " + SdlBase.SdlDB.SQLSetIdStr(pOrigionalReservationID) : "") +
                                  " WHERE TransactionID IN (" + idList(pData.TransactionIDs) + ") AND Cancel_TransactionID IS NULL AND InvoiceID IS NULL") > 0;
            if (lMoved)
            {
                SdlActivityLog.AddActivity("Transactions " + idList(pData.TransactionIDs) + " moved to the bill of " + (pData.AccountID > 0 ? SdlAccount.GetName(pData.AccountID) : SdlContact.GetNameSurname(pData.ContactID)) +
                                           " on reservation # " + lResID, ActivityCategory.Transactions, lResID, pActiveUserID);
            }
            return lMoved;
        }

        /// <summary>
        /// Posts a line (a charge, a payment or an expense): its category and tax from its product where it has none, and
        /// a payment as money received (below 0). Null where the reservation it is for is unknown or cancelled.
        /// </summary>
        public static SdhTransaction SaveNewTransaction(SdhTransaction pTran, int pAccountID, int pResID, int pProductID, int pPaymentID, bool pIsCashSale, int pActiveUserID)
        {
            // A reservation, where one is given, must exist and not be cancelled; with pResID of 0
            // or less the check is skipped.
            if (pResID > 0 && Utils.CountRows("SdReservations", "WHERE ReservationID = " + pResID + " AND ReservationStatusID <> " + (int)ResStatus.Cancelled) == 0)
            {
                return null;
            }
            SdhProduct lProduct = SdlCache.GetProduct(pProductID > 0 ? pProductID : pTran.ProductID);
            // The category and tax come from the product only where the line has no category. The
            // tax ID is -1 where the product type is not found.
            if (lProduct != null && pTran.CategoryID <= 0)
            {
                pTran.CategoryID = lProduct.ProductTypeID;
                SdhProductType lType = SdlCache.GetProductType(lProduct.ProductTypeID);
                pTran.Tax1ID = lType == null ? -1 : lType.TaxID;
                pTran.Tax1 = SdlCache.CalculateTax(pTran.Amount, pTran.Tax1ID);
            }
            if (pPaymentID > 0 || pTran.PaymentTypeID > 0)
            {
                // Payments are stored below 0 whatever sign they arrive with: 250 and -250 both
                // become -250, for the amount and the levies total alike.
                pTran.Amount = pTran.AmountInclLevies = -Math.Abs(pTran.Amount);
            }
            // A failed save gives null, while an exception from SaveNew reaches the caller.
            return pTran.SaveNew(pAccountID, pResID, pProductID, pPaymentID, pIsCashSale, pActiveUserID) ? pTran : null;
        }

        /// <summary>
        /// Records a card payment a guest made on the internet as a payment on the folio (card payment type where none is
        /// named), by the venue's interface user where no user is given. False for no amount, no folio, or a card reference
        /// already recorded.
        /// </summary>
        public static bool SaveInternetCCTransaction(SHDBankingTransaction pBanking)
        {
            // A card reference that a standing line already holds is refused, so the same payment
            // is not posted twice.
            if (pBanking.Amount == 0 || (pBanking.ReservationID <= 0 && pBanking.AccountID <= 0) || String.IsNullOrEmpty(pBanking.CardReference) ||
                Utils.CountRows("SdTransactions", "WHERE CreditCardReference = " + Utils.SQLString(pBanking.CardReference, false) + " AND Cancel_TransactionID IS NULL") > 0)
            {
                return false;
            }
            SdhTransaction lPayment = new SdhTransaction(TransactionTypes.EPayment);
            lPayment.Amount = lPayment.AmountInclLevies = -Math.Abs(pBanking.Amount);
            lPayment.ContactID = pBanking.ContactID;
            lPayment.CreditCardReference = pBanking.CardReference;
            lPayment.Comments = String.IsNullOrEmpty(pBanking.Description) ? "Internet card payment" : pBanking.Description;
            // An unset TransactionDate (DateTime.MinValue) means now.
            lPayment.DateEffective = pBanking.TransactionDate > DateTime.MinValue ? pBanking.TransactionDate : DateTime.Now;
            return lPayment.SaveNew(pBanking.AccountID, pBanking.ReservationID, -1, pBanking.PaymentTypeID > 0 ? pBanking.PaymentTypeID : (int)PaymentTypes.CreditCard, false,
                                    pBanking.UserID > 0 ? pBanking.UserID : SdlCache.ActiveVenue.InterfaceUserID);
        }

        /// <summary>
        /// Saves the charge screen's products on an account or contact (a cash sale where neither): each item on its day,
        /// or on each day up to its DateTo where pRepeatCharges. Nothing is saved where an item's product is unknown or
        /// its quantity is 0; ID holds the number of lines saved.
        /// </summary>
        public static ResponseStruct SaveChargeProductTransactions(List<ChargeProductTransStruct> pChargeItems, int pAccountID, int pContactID, string pTerminalNo, bool pRepeatCharges, int pActiveUserID)
        {
            // Every item is checked before any is saved, so one bad item leaves nothing saved.
            foreach (ChargeProductTransStruct lItem in pChargeItems ?? new List<ChargeProductTransStruct>())
            {
                if (SdlCache.GetProduct(lItem.ProductID) == null || lItem.Quantity == 0)
                {
                    return new ResponseStruct() { ID = -1, Result = false, MessageText = "Product " + lItem.ProductID + " cannot be charged.", CaptionText = "Charge" };
                }
            }
            int lSaved = 0;
            foreach (ChargeProductTransStruct lItem in pChargeItems ?? new List<ChargeProductTransStruct>())
            {
                // The time of day is dropped, and an item without a date is charged today.
                DateTime lDay = lItem.DateEffective > DateTime.MinValue ? lItem.DateEffective.Date : DateTime.Today;
                // The loop always runs once. Without pRepeatCharges, or with a DateTo before the
                // day, one line is saved. From the 3rd to the 5th with pRepeatCharges it saves
                // three lines.
                do
                {
                    SdhTransaction lTran = new SdhTransaction(TransactionTypes.Sale) { ContactID = pContactID, Quantity = lItem.Quantity, UnitPrice = lItem.UnitPrice, DateEffective = lDay, TerminalID = pTerminalNo ?? "" };
                    // For example, 2 units at 45 make 90.
                    lTran.Amount = lTran.AmountInclLevies = lItem.UnitPrice * lItem.Quantity;
                    lTran.Comments = String.IsNullOrEmpty(lItem.Comments) ? SdhProducts.GetProductDescription(lItem.ProductID) : lItem.Comments;
                    // The line is a cash sale only where there is no account, contact or
                    // reservation. Lines the save refuses are not counted.
                    if (SaveNewTransaction(lTran, pAccountID, lItem.ReservationID, lItem.ProductID, -1, pAccountID <= 0 && pContactID <= 0 && lItem.ReservationID <= 0, pActiveUserID) != null)
                    {
                        lSaved++;
                    }
                    lDay = lDay.AddDays(1);
                }
                while (pRepeatCharges && lDay <= lItem.DateTo.Date);
            }
            // Result is true even where fewer lines were saved than asked for; ID gives the count.
            return new ResponseStruct() { ID = lSaved, Result = true, MessageText = lSaved + " charges saved", CaptionText = "Charge" };
        }

        /// <summary>True where the account or contact is billed on the reservation: its guest, or one of its billing accounts (SxReservationBillAccounts).</summary>
        static bool isBillingAccount(int pResID, int pAccountID, int pContactID)
        {
            if (pAccountID <= 0 && pContactID <= 0)
            {
                // With neither account nor contact, the reservation's own bill is meant, and any
                // reservation ID above 0 passes.
                return pResID > 0;
            }
            // An account must be one of the reservation's billing accounts. A contact may be a
            // billing contact or one of the reservation's contacts.
            return Utils.CountRows("SxReservationBillAccounts", "WHERE ReservationID = " + pResID + (pAccountID > 0 ? " AND AccountID = " + pAccountID : " AND ContactID = " + pContactID)) > 0 ||
                   (pAccountID <= 0 && Utils.CountRows("SxReservationContacts", "WHERE ReservationID = " + pResID + " AND ContactID = " + pContactID) > 0);
        }

        #endregion

        #region Accommodation charges and who pays them

        /// <summary>The reservation's accommodation charges (room nights) that stand, oldest first.</summary>
        static List<SdhTransaction> accomCharges(int pReservationID)
        {
            return new SdhTransaction().LoadTransactions(" " + accomChargeWhere("ReservationID", pReservationID) + " ORDER BY DateEffective, TransactionID");
        }

        /// <summary>Cancels a charge and the levies that stand on it.</summary>
        static void cancelWithLevies(SdhTransaction pCharge, string pReason, int pActiveUserID)
        {
            CancelLevies(pCharge, pReason, pActiveUserID);
            pCharge.CancelTransaction(pReason, pActiveUserID);
        }

        /// <summary>Cancels the levies that stand on a charge.</summary>
        internal static void CancelLevies(SdhTransaction pCharge, string pReason, int pActiveUserID)
        {
            foreach (SdhTransaction lLevy in new SdhTransaction().LoadTransactions(" WHERE Cancel_TransactionID IS NULL AND LevySource_TransactionID = " + pCharge.TransactionID))
            {
                lLevy.CancelTransaction(pReason, pActiveUserID);
            }
        }

        /// <summary>True where a reservation of pRes's group (its group's reservation or a member; pRes alone where it is in none) has an accommodation charge that stands.</summary>
        public static bool GroupAccomChargeExist(SdhReservation pRes)
        {
            int lGroupID = PosDb.Rows("SELECT ISNULL(Group_ReservationID, ReservationID) FROM SdReservations WHERE ReservationID=" + pRes.ReservationID, (D, R) => D.SQLGetId(R, 0)).FirstOrDefault();
            // Any picks the single-ID overload of AccomChargeExist.
            return PosDb.Rows("SELECT ReservationID FROM SdReservations WHERE ReservationID=" + lGroupID + " OR Group_ReservationID=" + lGroupID, (D, R) => D.SQLGetId(R, 0)).Any(AccomChargeExist);
        }

        /// <summary>Reverses (cancels) the reservation's accommodation charges that stand and are on no invoice, with their levies; false where no reason is given or nothing was reversed.</summary>
        public static bool ReverseAccom(SdhReservation pReservation, string pReason, int pActiveUserID)
        {
            // A reason of only spaces counts as no reason.
            if (pReservation == null || String.IsNullOrEmpty((pReason ?? "").Trim()))
            {
                return false;
            }
            List<SdhTransaction> lCharges = accomCharges(pReservation.ReservationID).Where(T => !IsInvoiced(T.TransactionID)).ToList();
            lCharges.ForEach(T => cancelWithLevies(T, "Accommodation reversed: " + pReason, pActiveUserID));
            if (lCharges.Count > 0)
            {
                SdlActivityLog.AddActivity("Accommodation of reservation # " + pReservation.ReservationID + " reversed (" + lCharges.Count + " nights): " + pReason, ActivityCategory.Reservations,
                                           pReservation.ReservationID, pActiveUserID);
            }
            return lCharges.Count > 0;
        }

        /// <summary>
        /// Brings a reservation's accommodation charges in line with its dates after they changed (pReservation holds the new
        /// ones, pOriginalArrivalDate the arrival it had): a night outside the stay now moves by as many days as the arrival
        /// did where that lands on a night of the stay not charged yet, else it is cancelled; a night on an invoice stays
        /// where it is. pMessages says what was done with each. False where an invoiced night stays outside the stay.
        /// </summary>
        public static bool CheckTransactionDates(SdhReservation pReservation, out List<string> pMessages, int pActiveUserID, DateTime pOriginalArrivalDate)
        {
            pMessages = new List<string>();
            if (pReservation == null || Utils.CountRows("SdReservations", "WHERE ReservationID = " + pReservation.ReservationID) == 0)
            {
                pMessages.Add("The reservation could not be found");
                return false;
            }
            List<DateTime> lStay = SdhTransactionGenerate.days(pReservation.DateArrival, pReservation.DateDeparture);
            List<SdhTransaction> lCharges = accomCharges(pReservation.ReservationID);
            // These are the nights of the stay already charged; a moved charge may land only on a
            // night not in this list.
            List<DateTime> lCharged = lCharges.Select(T => T.DateEffective.Date).Where(lStay.Contains).ToList();
            // This is the number of days the arrival moved. A move from the 10th to the 12th gives
            // 2, and a charge of the 10th then goes to the 12th.
            int lShift = (pReservation.DateArrival.Date - pOriginalArrivalDate.Date).Days;
            bool lResult = true;
            foreach (SdhTransaction lCharge in lCharges.Where(T => !lStay.Contains(T.DateEffective.Date)))
            {
                string lNight = lCharge.DateEffective.ToString("dd MMM yyyy");
                DateTime lMoved = lCharge.DateEffective.Date.AddDays(lShift);
                if (IsInvoiced(lCharge.TransactionID))
                {
                    pMessages.Add("The charge of " + lNight + " is invoiced and stays");
                    // The loop goes on with the other nights.
                    lResult = false;
                }
                else if (lShift != 0 && lStay.Contains(lMoved) && !lCharged.Contains(lMoved))
                {
                    lCharge.DateEffective = lMoved;
                    lCharge.EditTransaction(" - moved from " + lNight, pActiveUserID);
                    // The levies of the charge follow it to the new night.
                    execute("UPDATE SdTransactions SET DateEffective = " + DatabaseHandler.SQLDate(lMoved) + " WHERE Cancel_TransactionID IS NULL AND LevySource_TransactionID = " + lCharge.TransactionID);
                    // The night is now taken, so a later charge cannot move onto it as well.
                    lCharged.Add(lMoved);
                    pMessages.Add("The charge of " + lNight + " moved to " + lMoved.ToString("dd MMM yyyy"));
                }
                else
                {
                    cancelWithLevies(lCharge, "not a night of the stay", pActiveUserID);
                    pMessages.Add("The charge of " + lNight + " cancelled");
                }
            }
            return lResult;
        }

        /// <summary>Moves a reservation's lines billed to an account that stand and are on no invoice to another account; an ApplicationException where that account is not known.</summary>
        public static void TransferAccountTransactions(int pResID, int pOldAccountID, int pNewAccountID, int pActiveUserID)
        {
            // An empty name is taken to mean an unknown account.
            if (String.IsNullOrEmpty(SdlAccount.GetName(pNewAccountID)))
            {
                throw new ApplicationException("Account " + pNewAccountID + " does not exist");
            }
            // pOldAccountID must name an account; with 0 or less, billedTo selects lines whose
            // ContactID is -1.
            int lMoved = execute("UPDATE SdTransactions SET AccountID = " + pNewAccountID + ", Change_UserID = " + pActiveUserID + ", DateChanged = GETDATE() " +
                                 billedTo(pResID, pOldAccountID, -1) + " AND NOT " + mOnInvoice);
            SdlActivityLog.AddActivity(lMoved + " transactions of reservation # " + pResID + " moved from " + SdlAccount.GetName(pOldAccountID) + " to " + SdlAccount.GetName(pNewAccountID),
                                       ActivityCategory.Transactions, pResID, pActiveUserID);
        }

        /// <summary>
        /// Makes another payer responsible for a reservation's lines: those billed to pOldAccountID (to its guest where none
        /// is given) that stand go to pNewAccountID (to its guest where none), which becomes one of its billing accounts.
        /// False, with nothing moved, where one of them is invoiced or the reservation or the new account is not known.
        /// </summary>
        public static bool ChangeTransResponsable(int pOldAccountID, int pNewAccountID, SdhReservation pRes, int pActiveUserID)
        {
            SdhReservation lRes = new SdhReservation(pRes == null ? -1 : pRes.ReservationID);
            // The invoiced check comes before any change, so either every standing line moves or
            // none does.
            if (lRes.ReservationID <= 0 || (pNewAccountID > 0 && String.IsNullOrEmpty(SdlAccount.GetName(pNewAccountID))) || TranInvoicedOnBillAccount(lRes.ReservationID, pOldAccountID, lRes.ContactID))
            {
                return false;
            }
            // Moving to an account keeps each line's own contact; moving to the guest sets the
            // reservation's contact.
            execute("UPDATE SdTransactions SET AccountID = " + SdlBase.SdlDB.SQLSetIdStr(pNewAccountID) + ", ContactID = " + (pNewAccountID > 0 ? "ContactID" : SdlBase.SdlDB.SQLSetIdStr(lRes.ContactID)) +
                    ", Change_UserID = " + pActiveUserID + ", DateChanged = GETDATE() " + billedTo(lRes.ReservationID, pOldAccountID, lRes.ContactID));
            // The new account is added as a billing account only once.
            if (pNewAccountID > 0 && Utils.CountRows("SxReservationBillAccounts", "WHERE ReservationID = " + lRes.ReservationID + " AND AccountID = " + pNewAccountID) == 0)
            {
                execute("INSERT INTO SxReservationBillAccounts (ReservationID, AccountID) VALUES (" + lRes.ReservationID + ", " + pNewAccountID + ")");
            }
            SdlActivityLog.AddActivity("Transactions of reservation # " + lRes.ReservationID + " now paid by " + (pNewAccountID > 0 ? SdlAccount.GetName(pNewAccountID) : SdlContact.GetNameSurname(lRes.ContactID)),
                                       ActivityCategory.Transactions, lRes.ReservationID, pActiveUserID);
            return true;
        }

        #endregion

        #region Folio

        /// <summary>A line of a folio as the screens lay it out: one transaction, or several packed or summed into one.</summary>
        public struct sTransDispInfo
        {
            public List<int> mTransactionIDs;
            public DateTime mDate;
            public string mDescription;
            public int mProductID;
            public int mProductTypeID;
            public decimal mQuantity;
            public decimal mUnitPrice;
            public decimal mAmount;
            public decimal mTax;
            public int mContactID;
            public int mAccountID;
            public TransactionTypes mTransactionType;
        }

        /// <summary>The reservation's lines in the layout of the view (its statement).</summary>
        public static List<sTransDispInfo> GetPackedTransactions(SdhReservation pReservation, TransactionViewConsts pView)
        {
            return new SdhTransactionLayout(pView, pReservation.ReservationID, -1, HTMLDocType.Statement, true).Transactions;
        }

        /// <summary>The totals of the reservation's lines that stand.</summary>
        public static ReservationBalances CalcReservationBalances(int pReservationID)
        {
            List<SdhTransaction> lLines = GetResGroupTrans(pReservationID, false);
            ReservationBalances lBalances = new ReservationBalances()
            {
                TotalBeforeDeductions = lLines.Where(T => T.TransactionType == TransactionTypes.Sale).Sum(T => T.Amount),
                Deductions = lLines.Where(T => T.TransactionType == TransactionTypes.Expense).Sum(T => T.Amount),
                Payments = lLines.Where(T => T.TransactionType == TransactionTypes.EPayment || T.TransactionType == TransactionTypes.Payout).Sum(T => T.Amount)
            };
            // For example, sales of 1000, deductions of -100 and payments of -600 give 900 due and
            // 300 outstanding.
            lBalances.TotalBalanceDue = lBalances.TotalBeforeDeductions + lBalances.Deductions;
            lBalances.OutstandingBalance = lBalances.TotalBalanceDue + lBalances.Payments;
            return lBalances;
        }

        /// <summary>True where the reservation has an accommodation charge that stands.</summary>
        public static bool AccomChargeExist(int pReservationID)
        {
            return Utils.CountRows("SdTransactions", accomChargeWhere("ReservationID", pReservationID)) > 0;
        }

        /// <summary>
        /// True where the reservation has an accommodation charge that stands for the night pEffectiveDate; with pUseOriginal
        /// one charged to another folio (its master's) for this reservation (OriginalReservationID).
        /// </summary>
        public static bool AccomChargeExist(int pReservationID, DateTime pEffectiveDate, bool pUseOriginal)
        {
            return AccomChargeExist(pReservationID, pEffectiveDate, pUseOriginal, 0);
        }

        /// <summary>As AccomChargeExist for a night, leaving out the charges of the contact pContactID where it is above 0.</summary>
        public static bool AccomChargeExist(int pReservationID, DateTime pEffectiveDate, bool pUseOriginal, int pContactID)
        {
            // ContactID IS NULL is needed because "<>" against NULL is never true in SQL. Without
            // it, lines that have no contact would drop out as well.
            return Utils.CountRows("SdTransactions", accomChargeWhere(pUseOriginal ? "OriginalReservationID" : "ReservationID", pReservationID) + onDate(pEffectiveDate) +
                                                     (pContactID > 0 ? " AND (ContactID IS NULL OR ContactID <> " + pContactID + ")" : "")) > 0;
        }

        /// <summary>True where a line of the product for the date stands on the reservation (on the quote where pIsQuote), other than pIgnoreTransactionID.</summary>
        public static bool TranExist(int pProductID, int pQuoteResID, DateTime pEffectiveDate, bool pIsQuote, int pIgnoreTransactionID)
        {
            return Utils.CountRows("SdTransactions", "WHERE Cancel_TransactionID IS NULL AND ProductID = " + pProductID + " AND " + (pIsQuote ? "QuoteID = " : "ReservationID = ") + pQuoteResID +
                                                     onDate(pEffectiveDate) + " AND TransactionID <> " + pIgnoreTransactionID) > 0;
        }

        /// <summary>True where a line of the reservation (or with pInclGroup of its group) has been exported to the accounting package.</summary>
        public static bool ReservationHasExportedTransactions(int pReservationID, bool pInclGroup)
        {
            int lGroupID = pInclGroup ? PosDb.Rows("SELECT ISNULL(Group_ReservationID, ReservationID) FROM SdReservations WHERE ReservationID=" + pReservationID, (D, R) => D.SQLGetId(R, 0)).FirstOrDefault() : pReservationID;
            string lReservations = pInclGroup ? "SELECT ReservationID FROM SdReservations WHERE ReservationID = " + lGroupID + " OR Group_ReservationID = " + lGroupID : pReservationID.ToString();
            // Cancelled lines count as well, so a line once exported stays exported.
            return Utils.CountRows("SdTransactions", "WHERE Pastel_ExportID > 0 AND ReservationID IN (" + lReservations + ")") > 0;
        }

        /// <summary>
        /// The debtor's lines that stand with a date in the range, each with the account's balance after it (its balance
        /// before the range brought forward).
        /// </summary>
        public static List<HistoryTransaction> GetDebtorTransactionHistory(int pDebtorID, DateTime pStartDate, DateTime pEndDate)
        {
            string lWhere = " WHERE Cancel_TransactionID IS NULL AND AccountID = " + pDebtorID;
            // The balance brought forward is every standing line before the start day.
            decimal lBalance = PosDb.Rows("SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK)" + lWhere + " AND DateEffective < " + DatabaseHandler.SQLDate(pStartDate.Date), (D, R) => D.SQLGetDecimal(R, 0)).FirstOrDefault();
            List<HistoryTransaction> lHistory = new List<HistoryTransaction>();
            // The end day is included: the range stops before midnight of the following day, so
            // lines at any time on the last day count.
            foreach (SdhTransaction lTran in new SdhTransaction().LoadTransactions(lWhere + " AND DateEffective >= " + DatabaseHandler.SQLDate(pStartDate.Date) + " AND DateEffective < " +
                                                                                   DatabaseHandler.SQLDate(pEndDate.Date.AddDays(1)) + " ORDER BY DateEffective, TransactionID"))
            {
                // This is a running balance: 200 brought forward, a charge of 50 makes 250, and a
                // payment of -100 then makes 150. The charge is a debit, and the payment a credit
                // of 100.
                lBalance += lTran.Amount;
                lHistory.Add(new HistoryTransaction()
                {
                    TransactionID = lTran.TransactionID, DateEffective = lTran.DateEffective, Description = lTran.describe(), ReservationID = lTran.ReservationID,
                    InvoiceID = lTran.InvoiceID, Debit = lTran.Amount > 0 ? lTran.Amount : 0, Credit = lTran.Amount < 0 ? -lTran.Amount : 0, Balance = lBalance
                });
            }
            return lHistory;
        }

        /// <summary>What the line is: its comment, else its product, payment or expense type.</summary>
        internal string describe()
        {
            // A comment takes precedence over every type description.
            if (!String.IsNullOrEmpty(Comments))
            {
                return Comments;
            }
            switch (TransactionType)
            {
                case TransactionTypes.EPayment:
                case TransactionTypes.Payout:
                    return SdlCache.GetPaymentTypeDescription(PaymentTypeID);
                case TransactionTypes.Expense:
                    return SdlCache.GetExpenseTypeDescription(ExpenseTypeID);
                default:
                    // A sale that is a levy shows the levy's name.
                    return LevyID > 0 ? SdlCache.GetLevyName(LevyID) : SdhProducts.GetProductName(ProductID);
            }
        }

        static string accomChargeWhere(string pReservationColumn, int pReservationID)
        {
            // Accommodation charges are standing lines that are neither payments nor expenses, of
            // a product whose type is an accommodation type.
            return "WHERE Cancel_TransactionID IS NULL AND PaymentTypeID IS NULL AND ExpenseTypeID IS NULL AND " + pReservationColumn + " = " + pReservationID +
                   " AND ProductID IN (SELECT P.ProductID FROM SdlProducts P INNER JOIN SdlProductTypes PT ON PT.ProductTypeID = P.ProductTypeID WHERE PT.IsAccommodation = " + DatabaseHandler.SQLBoolean(true) + ")";
        }

        static string onDate(DateTime pDate)
        {
            // The range is half-open, so a whole day matches whatever the time on the line.
            return " AND DateEffective >= " + DatabaseHandler.SQLDate(pDate.Date) + " AND DateEffective < " + DatabaseHandler.SQLDate(pDate.Date.AddDays(1));
        }

        #endregion
    }
}
