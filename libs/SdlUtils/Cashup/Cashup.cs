using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using DatabaseHandlers;
using SBase;
using SdlUtils.Structs;

namespace SdlUtils
{
    /// <summary>
    /// Cash-ups: a user closes the transactions taken since the last cash-up under a new cash-up number
    /// (SdTransactions.CashUpNumber, DateCashedUp) and declares the cash counted (SXCashUps); cash-ups may be joined under a
    /// consolidated number (SxConsCashup).
    /// </summary>
    public partial class Cashup
    {
        #region Constants

        public const int kCashID = 1;
        public const int kCreditCardID = 2;
        public const int kTransferID = 4;
        public const int kPayoutID = 20;

        /// <summary>
        /// The lock makes numbering and cashing up take turns only between threads of one process.
        /// mLastNumber remembers the highest number handed out, so a number given but not yet
        /// stored is not handed out again.
        /// </summary>
        static readonly object mLock = new object();
        static int mLastNumber;

        #endregion

        #region Models

        /// <summary>A line of a cash-up: the transactions of one product, expense type or payment type added together.</summary>
        public struct CashUpLine
        {
            public string mDescription;
            public decimal mQuantity;
            public decimal mAmount;
        }

        /// <summary>What a cash-up holds: its sales, expenses and payments.</summary>
        public class CashUpContentModel
        {
            public int mCashUpID = -1;
            public bool mIsConsolidated;
            public int mUserID = -1;
            public string mUserName = "";
            public DateTime mDateCashedUp;
            public List<CashUpLine> mSales = new List<CashUpLine>();
            public List<CashUpLine> mExpenses = new List<CashUpLine>();
            public List<CashUpLine> mPayments = new List<CashUpLine>();
        }

        /// <summary>What a cash-up made at the check gives: whether it was made, and its number.</summary>
        public class cashupcheckModel
        {
            public bool doCashupChecked;
            public int cashUpID = -1;
        }

        /// <summary>A line of the cash count: a denomination (SdlCashDenominations), how many were counted and their value.</summary>
        public class CashOnHandModel
        {
            public int DenominationID;
            public string Description = "";
            public decimal Value;
            public int Quantity;
            public decimal Total;
        }

        /// <summary>A user with transactions not yet cashed up: how many, and the cash taken (negative, as the transactions hold it).</summary>
        public class UsersModel
        {
            public int UserID;
            public string UserName = "";
            public bool FloatControl;
            public int Transactions;
            public decimal Cash;
        }

        /// <summary>A user to search cash-ups by.</summary>
        public class SearchUserComboModel
        {
            public int UserID;
            public string UserName = "";
        }

        /// <summary>
        /// A cash-up made: its user, the consolidated cash-up it was joined in (-1 where none), the cash counted and float
        /// received, the cash the transactions hold (negative), and what the count was over (short where negative).
        /// </summary>
        public class HistoryCashupModel
        {
            public int CashUpID;
            public int ConsCashUpID = -1;
            public int UserID;
            public string UserName = "";
            public DateTime DateCashedUp;
            public decimal CashCounted;
            public decimal FloatReceived;
            public decimal Cash;
            public decimal Over;
        }

        /// <summary>A transaction of a cash-up, or the transactions of one item (or of one kind: sales, expenses, payments) added together.</summary>
        public class TransactionModel
        {
            public int TransactionID = -1;
            public DateTime DateEffective;
            public string Kind = "";
            public string Description = "";
            public decimal Quantity;
            public decimal Amount;
            public bool IsCancelled;
        }

        #endregion

        #region Cashing up

        /// <summary>
        /// Cashes up a user: the user's transactions not yet cashed up take a new cash-up number, and the cash the user counted
        /// (pTotalCashOnHand) is kept with the float the user received. False (and pCashUpID -1) where there is nothing to cash up.
        /// </summary>
        public static bool DoCashUp(int pUserID, decimal pTotalCashOnHand, out int pCashUpID)
        {
            // -1 stays the answer on every path that cashes up nothing.
            pCashUpID = -1;
            try
            {
                lock (mLock)
                {
                    // lOpen begins with a space and its own WHERE. The count below and the UPDATE
                    // use this same tail, so the rows counted are the rows that get numbered.
                    string lOpen = " WHERE UserID=" + pUserID + " AND CashUpNumber IS NULL";
                    // The check comes before nextNumber, so a user with nothing to cash up uses up
                    // no number.
                    if (Utils.CountRows("SdTransactions", lOpen) <= 0)
                    {
                        return false;
                    }
                    int lCashUpID = nextNumber();
                    DataTable lUser = SdlData.GetTable("SELECT FloatControl, FloatAmount FROM SdUsers WITH (NOLOCK) WHERE UserID=" + pUserID);
                    // The float is counted only where the user is under float control. It is 0
                    // where the user row is missing.
                    decimal lFloat = lUser.Rows.Count > 0 && SdlData.GetBool(lUser.Rows[0], "FloatControl") ? SdlData.GetDecimal(lUser.Rows[0], "FloatAmount") : 0;
                    // One time stamp serves both the transactions and the SXCashUps row, so the
                    // two carry the same DateCashedUp.
                    string lNow = DatabaseHandler.SQLDate(DateTime.Now);

                    // The transactions take the number before the SXCashUps row is written, so the
                    // row names a number that transactions already carry.
                    PosDb.Execute("UPDATE SdTransactions SET CashUpNumber=" + lCashUpID + ", DateCashedUp=" + lNow + lOpen);
                    // Invariant culture keeps the decimal point a '.', e.g. 1234.50 rather than
                    // 1234,50 under a comma culture.
                    PosDb.Execute("INSERT INTO SXCashUps (CashUpNumber, UserID, Total, FloatReceived, DateCashedUp) VALUES (" + lCashUpID + ", " + pUserID + ", " +
                                  pTotalCashOnHand.ToString(CultureInfo.InvariantCulture) + ", " + lFloat.ToString(CultureInfo.InvariantCulture) + ", " + lNow + ")");
                    pCashUpID = lCashUpID;
                    return true;
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                // The failure is logged, then rethrown with the original exception inside.
                throw new Exception("Could not cash up", ex);
            }
        }

        /// <summary>
        /// Cashes up a user who counts nothing: the cash declared is the cash that the user's transactions hold. The answer's ID
        /// is the new cash-up number; its Result is false where there is nothing to cash up.
        /// </summary>
        public static ResponseStruct doCashUp(int pUserID)
        {
            // This is the cash the open transactions hold: cash and payout lines only, and
            // negative as stored.
            DataTable lCash = SdlData.GetTable("SELECT SUM(Amount) AS Cash FROM SdTransactions WITH (NOLOCK) WHERE UserID=" + pUserID +
                                               " AND CashUpNumber IS NULL AND PaymentTypeID IN (" + kCashID + "," + kPayoutID + ")");
            int lCashUpID;
            ResponseStruct lResponse = new ResponseStruct() { CaptionText = "Cash-up" };
            // The sum is negated to give the cash declared. A sum of -250.00 declares 250.00, so
            // this cash-up's Over in the history comes out 0.
            lResponse.Result = DoCashUp(pUserID, -SdlData.GetDecimal(lCash.Rows[0], "Cash"), out lCashUpID);
            lResponse.ID = lCashUpID;
            lResponse.MessageText = lResponse.Result ? "Cash-up " + lCashUpID + " done" : "There is nothing to cash up";
            return lResponse;
        }

        /// <summary>True where the user (any user for -1) has transactions not yet cashed up.</summary>
        public static bool AnyOutstandingCashups(int pUserID = -1)
        {
            // Only an ID above 0 picks a user. -1, 0 or any negative counts the open transactions
            // of every user with a UserID.
            return Utils.CountRows("SdTransactions", "WHERE CashUpNumber IS NULL AND UserID" + (pUserID > 0 ? "=" + pUserID : " IS NOT NULL")) > 0;
        }

        /// <summary>True where the user may cash up now: there are transactions to cash up, and no point-of-sale tab of the user's is open.</summary>
        public static bool CashupButtonEnabled(int pUserID)
        {
            // pUserID > 0 is needed because AnyOutstandingCashups counts all users for 0 or less.
            // An open point-of-sale tab of the user's blocks the cash-up.
            return AnyOutstandingCashups(pUserID) && pUserID > 0 &&
                   Utils.CountRows("SdPosTabs", "WHERE UserID=" + pUserID + " AND Closed=" + DatabaseHandler.SQLBoolean(false)) == 0;
        }

        /// <summary>The denominations of cash to count, highest first, none counted yet.</summary>
        public static List<CashOnHandModel> PopulateCashOnHand()
        {
            // Only active denominations are listed. Quantity and Total start at 0 for the count to
            // fill.
            return SdlData.GetTable("SELECT DenominationID, Description, Value FROM SdlCashDenominations WITH (NOLOCK) WHERE IsActive=" + DatabaseHandler.SQLBoolean(true) +
                                    " ORDER BY Value DESC").Rows.Cast<DataRow>()
                          .Select(R => new CashOnHandModel() { DenominationID = SdlData.GetInt(R, "DenominationID"), Description = SdlData.GetString(R, "Description"), Value = SdlData.GetDecimal(R, "Value") })
                          .ToList();
        }

        /// <summary>The next cash-up number: cash-ups and consolidated cash-ups take their numbers from one series.</summary>
        static int nextNumber()
        {
            // The maxima of all three tables are read because cash-ups and consolidated cash-ups
            // share one series of numbers.
            DataTable lLast = SdlData.GetTable("SELECT (SELECT MAX(CashUpNumber) FROM SdTransactions WITH (NOLOCK)) AS A, (SELECT MAX(CashUpNumber) FROM SXCashUps WITH (NOLOCK)) AS B, " +
                                               "(SELECT MAX(ConsCashUpNumber) FROM SxConsCashup WITH (NOLOCK)) AS C");
            // The largest stored number is floored at 0 and compared with the last number given
            // here. Stored maxima 12, 15 and 14 with mLastNumber 15 give 16; empty tables and a
            // fresh process give 1. Both callers hold mLock.
            mLastNumber = Math.Max(Math.Max(lLast.Rows[0].ItemArray.Select(V => V.SQLObjectGetId()).Max(), 0), mLastNumber) + 1;
            return mLastNumber;
        }


        #endregion

        #region Users and history

        /// <summary>The users with transactions not yet cashed up.</summary>
        public static List<UsersModel> LoadCashUpUsers()
        {
            // Lines counts every open transaction, while Cash adds only the cash and payout ones.
            return SdlData.GetTable("SELECT T.UserID, COUNT(*) AS Lines, SUM(CASE WHEN T.PaymentTypeID IN (" + kCashID + "," + kPayoutID + ") THEN T.Amount ELSE 0 END) AS Cash " +
                                    "FROM SdTransactions T WITH (NOLOCK) WHERE T.CashUpNumber IS NULL AND T.UserID IS NOT NULL GROUP BY T.UserID").Rows.Cast<DataRow>()
                          .Select(R => new UsersModel()
                          {
                              UserID = SdlData.GetInt(R, "UserID"),
                              UserName = SdlCache.UserDisplayName(SdlData.GetInt(R, "UserID")),
                              FloatControl = SdlCache.GetUserFromUserID(SdlData.GetInt(R, "UserID")).FloatControl,
                              Transactions = SdlData.GetInt(R, "Lines"),
                              Cash = SdlData.GetDecimal(R, "Cash")
                          }).OrderBy(U => U.UserName).ToList();
        }

        /// <summary>The users who have cashed up, by name.</summary>
        public static List<SearchUserComboModel> loadCashupSearchUserComboBox()
        {
            // Names are not in the query, so sorting happens in memory after the cache gives them.
            return SdlData.GetTable("SELECT DISTINCT UserID FROM SXCashUps WITH (NOLOCK) WHERE UserID IS NOT NULL").Rows.Cast<DataRow>()
                          .Select(R => new SearchUserComboModel() { UserID = SdlData.GetInt(R, "UserID"), UserName = SdlCache.UserDisplayName(SdlData.GetInt(R, "UserID")) })
                          .OrderBy(U => U.UserName).ToList();
        }

        /// <summary>
        /// The cash-ups made, newest first: the cash-up (or the cash-ups of the consolidated cash-up) pCashUpSearchID where above 0,
        /// the user's where pUserIDSearch is above 0, and made from pFromDate to pToDate (whole days) unless pIgnore.
        /// </summary>
        public static List<HistoryCashupModel> LoadHistoryCashups(bool pIgnore, int pCashUpSearchID, int pUserIDSearch, DateTime pFromDate, DateTime pToDate)
        {
            string lSQL = "SELECT C.CashUpNumber, C.UserID, C.Total, C.FloatReceived, C.DateCashedUp, " +
                          "(SELECT MAX(X.ConsCashUpNumber) FROM SxConsCashup X WITH (NOLOCK) WHERE X.CashUpNumber = C.CashUpNumber) AS ConsCashUpNumber, " +
                          "(SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) WHERE T.CashUpNumber = C.CashUpNumber AND T.PaymentTypeID IN (" + kCashID + "," + kPayoutID + ")) AS Cash " +
                          "FROM SXCashUps C WITH (NOLOCK) WHERE 1 = 1";
            if (pCashUpSearchID > 0)
            {
                // A number matches the cash-up itself or every cash-up joined under a consolidated
                // cash-up of that number. Since both share one series, a number is only ever one
                // of the two.
                lSQL += " AND (C.CashUpNumber = " + pCashUpSearchID + " OR C.CashUpNumber IN (SELECT X.CashUpNumber FROM SxConsCashup X WITH (NOLOCK) WHERE X.ConsCashUpNumber = " + pCashUpSearchID + "))";
            }
            if (pUserIDSearch > 0)
            {
                lSQL += " AND C.UserID = " + pUserIDSearch;
            }
            if (!pIgnore)
            {
                // The range covers whole days. From 1 to 3 March it runs from midnight on the 1st
                // to before midnight at the start of the 4th.
                lSQL += " AND C.DateCashedUp >= " + DatabaseHandler.SQLDate(pFromDate.Date) + " AND C.DateCashedUp < " + DatabaseHandler.SQLDate(pToDate.Date.AddDays(1));
            }
            List<HistoryCashupModel> lList = new List<HistoryCashupModel>();
            foreach (DataRow lRow in SdlData.GetTable(lSQL + " ORDER BY C.DateCashedUp DESC, C.CashUpNumber DESC").Rows)
            {
                HistoryCashupModel lCashup = new HistoryCashupModel()
                {
                    CashUpID = SdlData.GetInt(lRow, "CashUpNumber"),
                    UserID = SdlData.GetInt(lRow, "UserID"),
                    UserName = SdlCache.UserDisplayName(SdlData.GetInt(lRow, "UserID")),
                    DateCashedUp = SdlData.GetDate(lRow, "DateCashedUp"),
                    CashCounted = SdlData.GetDecimal(lRow, "Total"),
                    FloatReceived = SdlData.GetDecimal(lRow, "FloatReceived"),
                    Cash = SdlData.GetDecimal(lRow, "Cash")
                };
                lCashup.ConsCashUpID = lRow["ConsCashUpNumber"] == DBNull.Value ? -1 : SdlData.GetInt(lRow, "ConsCashUpNumber");
                // Cash is negative, so adding it to the count gives the difference. Counted 480.00
                // against cash -500.00 gives -20.00, i.e. 20.00 short. FloatReceived plays no
                // part.
                lCashup.Over = lCashup.CashCounted + lCashup.Cash;
                lList.Add(lCashup);
            }
            return lList;
        }

        /// <summary>
        /// The transactions of a cash-up (of the user where pUserID is above 0), or where pCashUpID is 0 or less the user's not yet
        /// cashed up; pExcludeCheckBox leaves out cancelled lines and the lines that reverse them. Each line where pDetailRadioButton,
        /// else the lines of each item added together where pSummaryRadioButton, else those of each kind (sales, expenses, payments).
        /// </summary>
        public static List<TransactionModel> LoadCashupTransactions(int pUserID, int pCashUpID, bool pExcludeCheckBox, bool pDetailRadioButton, bool pSummaryRadioButton)
        {
            // With a cash-up number, pUserID only narrows it when above 0. Without one, the user's
            // open transactions are read.
            string lWhere = pCashUpID > 0 ? "CashUpNumber=" + pCashUpID + (pUserID > 0 ? " AND UserID=" + pUserID : "") : "CashUpNumber IS NULL AND UserID=" + pUserID;
            if (pExcludeCheckBox)
            {
                // This drops every line that has a Cancel_TransactionID, the same lines
                // IsCancelled marks below.
                lWhere += " AND Cancel_TransactionID IS NULL";
            }
            List<TransactionModel> lLines = new List<TransactionModel>();
            foreach (DataRow lRow in SdlData.GetTable("SELECT TransactionID, DateEffective, ProductID, LevyID, ExpenseTypeID, PaymentTypeID, Quantity, Amount, Cancel_TransactionID " +
                                                      "FROM SdTransactions WITH (NOLOCK) WHERE " + lWhere + " ORDER BY DateCreated, TransactionID").Rows)
            {
                int lPaymentTypeID = SdlData.GetInt(lRow, "PaymentTypeID");
                int lExpenseTypeID = SdlData.GetInt(lRow, "ExpenseTypeID");
                lLines.Add(new TransactionModel()
                {
                    TransactionID = SdlData.GetInt(lRow, "TransactionID"),
                    DateEffective = SdlData.GetDate(lRow, "DateEffective"),
                    Kind = lPaymentTypeID > 0 ? "Payments" : lExpenseTypeID > 0 ? "Expenses" : "Sales",
                    Description = SdlData.ItemName(lRow),
                    Quantity = SdlData.GetDecimal(lRow, "Quantity"),
                    Amount = SdlData.GetDecimal(lRow, "Amount"),
                    IsCancelled = SdlData.GetInt(lRow, "Cancel_TransactionID") > 0
                });
            }
            if (pDetailRadioButton)
            {
                return lLines;
            }
            // The "|" in the key keeps the same description under two kinds apart. Summed lines
            // keep TransactionID -1, a default DateEffective and IsCancelled false. In the by-kind
            // mode the Description is the kind itself.
            return lLines.GroupBy(L => pSummaryRadioButton ? L.Kind + "|" + L.Description : L.Kind)
                         .Select(G => new TransactionModel() { Kind = G.First().Kind, Description = pSummaryRadioButton ? G.First().Description : G.Key, Quantity = G.Sum(L => L.Quantity), Amount = G.Sum(L => L.Amount) })
                         .ToList();
        }

        #endregion

        #region Consolidated cash-ups

        /// <summary>A new consolidated cash-up number (from the series of cash-up numbers).</summary>
        public static int getNewConsID()
        {
            lock (mLock)
            {
                // The number is stored only once addConsolidatedID writes a row under it. Until
                // then, only mLastNumber stops it from being handed out again.
                return nextNumber();
            }
        }

        /// <summary>Joins a cash-up to a consolidated cash-up.</summary>
        public static void addConsolidatedID(int pConsCashUpID, int pCashUpID, int pActiveUserID)
        {
            lock (mLock)
            {
                // One row is written for each cash-up joined.
                PosDb.Execute("INSERT INTO SxConsCashup (ConsCashUpNumber, CashUpNumber, DateCashedUp, UserID) VALUES (" + pConsCashUpID + ", " + pCashUpID + ", " + DatabaseHandler.SQLDate(DateTime.Now) + ", " +
                              SdlBase.SdlDB.SQLSetIdStr(pActiveUserID) + ")");
            }
            // The activity is logged after the insert, outside the lock.
            SdlActivityLog.AddActivity("Cash-up " + pCashUpID + " consolidated in cash-up " + pConsCashUpID, Enums.ActivityCategory.POS, pConsCashUpID, pActiveUserID);
        }

        /// <summary>The cash-ups joined under a consolidated cash-up number.</summary>
        public static List<int> GetConsolidatedCashUpIDs(int pConsCashUpID)
        {
            return SdlData.GetTable("SELECT CashUpNumber FROM SxConsCashup WITH (NOLOCK) WHERE ConsCashUpNumber=" + pConsCashUpID + " ORDER BY CashUpNumber").Rows
                          .Cast<DataRow>().Select(R => R[0].SQLObjectGetId()).ToList();
        }

        /// <summary>True where the number is a cash-up's (SxCashUps) or a consolidated cash-up's (SxConsCashup).</summary>
        public static bool HasCashupNumber(int pCashupID)
        {
            return Utils.CountRows("SxCashUps", "WHERE CashUpNumber=" + pCashupID) > 0 || Utils.CountRows("SxConsCashup", "WHERE ConsCashUpNumber=" + pCashupID) > 0;
        }

        /// <summary>The consolidated cash-up that the cash-up is joined under; -1 where it is in none.</summary>
        public static int GetConsCashUpID(int pCashUpID)
        {
            // MAX always returns one row, so Rows[0] exists. Any value not above 0 is answered as
            // -1.
            DataTable lTable = SdlData.GetTable("SELECT MAX(ConsCashUpNumber) AS ConsCashUpNumber FROM SxConsCashup WITH (NOLOCK) WHERE CashUpNumber=" + pCashUpID);
            int lConsCashUpID = SdlData.GetInt(lTable.Rows[0], "ConsCashUpNumber");
            return lConsCashUpID > 0 ? lConsCashUpID : -1;
        }

        /// <summary>The user who cashed up (or, for a consolidated cash-up, who consolidated it); -1 where the number is unknown.</summary>
        public static int GetUserID(int pCashUpID, bool pConsolidated)
        {
            // Like GetConsCashUpID, this reads one MAX row; a user ID not above 0 becomes -1.
            DataTable lTable = SdlData.GetTable(pConsolidated ? "SELECT MAX(UserID) AS UserID FROM SxConsCashup WITH (NOLOCK) WHERE ConsCashUpNumber=" + pCashUpID
                                                              : "SELECT MAX(UserID) AS UserID FROM SxCashUps WITH (NOLOCK) WHERE CashUpNumber=" + pCashUpID);
            int lUserID = SdlData.GetInt(lTable.Rows[0], "UserID");
            return lUserID > 0 ? lUserID : -1;
        }

        #endregion

        #region Cash-up content

        /// <summary>
        /// The sales, expenses and payments of a cash-up (of the user where pUserID is above 0), or of the cash-ups joined in a
        /// consolidated one, each line the transactions of one product, expense type or payment type added together.
        /// </summary>
        public static CashUpContentModel LoadCashUpTransNew(int pUserID, int pCashUpID, bool pIsConsolidated)
        {
            try
            {
                CashUpContentModel lModel = new CashUpContentModel() { mCashUpID = pCashUpID, mIsConsolidated = pIsConsolidated, mUserID = pUserID };
                // A consolidated cash-up reads the cash-ups joined under it. With none joined, the
                // model comes back with no lines and a default date.
                List<int> lCashUpIDs = pIsConsolidated ? GetConsolidatedCashUpIDs(pCashUpID) : new List<int>() { pCashUpID };
                if (lCashUpIDs.Count == 0)
                {
                    return lModel;
                }
                // One line is made per product, expense type and payment type combination. MAX and
                // MIN pick one date and one user across the transactions summed.
                string lSQL = "SELECT ProductID, ExpenseTypeID, PaymentTypeID, SUM(Quantity) AS Qty, SUM(Amount) AS Amount, MAX(DateCashedUp) AS DateCashedUp, MIN(UserID) AS UserID " +
                              "FROM SdTransactions WITH (NOLOCK) WHERE CashUpNumber IN (" + String.Join(",", lCashUpIDs) + ")";
                if (pUserID > 0)
                {
                    lSQL += " AND UserID=" + pUserID;
                }
                lSQL += " GROUP BY ProductID, ExpenseTypeID, PaymentTypeID ORDER BY ProductID, ExpenseTypeID, PaymentTypeID";
                foreach (DataRow lRow in SdlData.GetTable(lSQL).Rows)
                {
                    int lProductID = lRow["ProductID"].SQLObjectGetId();
                    int lExpenseTypeID = lRow["ExpenseTypeID"].SQLObjectGetId();
                    int lPaymentTypeID = lRow["PaymentTypeID"].SQLObjectGetId();
                    CashUpLine lLine = new CashUpLine() { mQuantity = lRow["Qty"].SQLObjectGetDecimal(), mAmount = lRow["Amount"].SQLObjectGetDecimal() };
                    DateTime lCashedUp = SdlData.GetDate(lRow, "DateCashedUp");
                    // The latest date over all groups is kept. It starts from the default
                    // DateTime, so any stored date replaces it.
                    if (lCashedUp > lModel.mDateCashedUp)
                    {
                        lModel.mDateCashedUp = lCashedUp;
                    }
                    // The user is only read from the rows for a single cash-up asked for without
                    // one. The first group's user is kept.
                    if (lModel.mUserID <= 0 && !pIsConsolidated)
                    {
                        lModel.mUserID = lRow["UserID"].SQLObjectGetId();
                    }
                    if (lPaymentTypeID > 0)
                    {
                        lLine.mDescription = SdlCache.GetPaymentTypeDescription(lPaymentTypeID);
                        lModel.mPayments.Add(lLine);
                    }
                    else if (lExpenseTypeID > 0)
                    {
                        lLine.mDescription = SdlCache.GetExpenseTypeDescription(lExpenseTypeID);
                        lModel.mExpenses.Add(lLine);
                    }
                    else
                    {
                        // A line with no product, or with one the cache doesn't know, gets an
                        // empty description.
                        SdhProduct lProduct = lProductID > 0 ? SdlCache.GetProduct(lProductID) : null;
                        lLine.mDescription = lProduct == null ? "" : lProduct.Name;
                        lModel.mSales.Add(lLine);
                    }
                }
                // A consolidated cash-up may span users, so it carries no user name.
                lModel.mUserName = pIsConsolidated ? "" : SdlCache.UserDisplayName(lModel.mUserID);
                return lModel;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw new Exception("Could not load the cash-up", ex);
            }
        }

        #endregion
    }
}
