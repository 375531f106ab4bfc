/*
 * Builds the cash-up management figures from SdTransactions. loadCashUps runs one grouped query
 * that adds up Amount per cash-up number and user into columns, each made by sum(), and then works
 * out the derived totals in code. LoadPerUserCashUp covers one day. LoadSummarizedUserCashUps
 * covers a period and puts a row that adds up each user's cash-ups ahead of that user's own rows.
 * The detail view joins the base class's cash-up content with the amounts the user declared, and
 * DayEndPicker lists the days found in SxCashUps. Load errors are logged and rethrown wrapped.
 */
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
    /// <summary>Cash-up management: the cash-ups of a day (or of a period, added up per user), each with its totals.</summary>
    public partial class CashupManagement : Cashup
    {
        #region Models

        /// <summary>
        /// The totals of a cash-up, or of a user's cash-ups of a period (CashupNumberIDs lists them; the user's cash-ups follow
        /// it as SubRows). Amounts as the transactions hold them: sales positive, money taken in negative, payouts positive.
        /// </summary>
        public class ManagementUsersData
        {
            /// <summary>
            /// True only on the per-cash-up rows that LoadSummarizedUserCashUps places after their
            /// user's summary row.
            /// </summary>
            public bool SubRow;
            public int UserID = -1;
            public string User = "";
            public int CashupNumberID = -1;
            /// <summary>
            /// Holds a single number on a cash-up row; on a summary row it is the comma-joined
            /// numbers of the user's cash-ups.
            /// </summary>
            public string CashupNumberIDs = "";
            /// <summary>
            /// Holds the latest DateCashedUp of the cash-up's transactions; a summary row takes the
            /// latest across the user's cash-ups.
            /// </summary>
            public DateTime CashupDate;
            public decimal Sales;
            public decimal Expenses;
            public decimal Returns;
            /// <summary>
            /// Sales + Expenses + Returns.
            /// </summary>
            public decimal Revenue;
            public decimal Posting;
            public decimal PostedExpenses;
            public decimal Cash;
            public decimal Payout;
            /// <summary>
            /// Cash + Payout, for example -500 + 50 = -450.
            /// </summary>
            public decimal CashOnHand;
            public decimal CreditCard;
            public decimal Transfer;
            public decimal OtherTotalPayment;
            /// <summary>
            /// Cash + CreditCard + Transfer + OtherTotalPayment; Payout is not part of it.
            /// </summary>
            public decimal TotalPayments;
            public decimal PostedPayments;
            public decimal Grautities;
            public decimal GratuitiesPosted;
            /// <summary>
            /// Revenue + TotalPayments + Grautities, minus the four posted amounts.
            /// </summary>
            public decimal Balance;
            public decimal EmployeeCommissions;
            /// <summary>
            /// floatReceived and cashupTotal are sums over SXCashUps rows that share the cash-up
            /// number, not over transactions.
            /// </summary>
            public decimal floatReceived;
            public decimal cashupTotal;
            /// <summary>
            /// cashupTotal + CashOnHand: a CashOnHand of -450 with a cashupTotal of 460 gives 10.
            /// </summary>
            public decimal Over;
        }

        /// <summary>A line of a cash-up's detail: a sale, expense or payment item added up, or an amount the user declared.</summary>
        public class CashUpManagementDetailedModel
        {
            /// <summary>
            /// Category is "Sales", "Expenses", "Payments" or "Declared". Quantity stays 0 on
            /// declared lines.
            /// </summary>
            public string Category = "";
            public string Description = "";
            public decimal Quantity;
            public decimal Amount;
        }

        #endregion

        #region Loading

        /// <summary>
        /// These ID lists are spliced into IN and NOT IN clauses. Because gratuity and commission
        /// types are kept out of Expenses, each expense type falls in exactly one of Expenses,
        /// Gratuities and Commissions.
        /// </summary>
        const string kGratuities = "17,18,19,26";
        const string kCommissions = "27,28,29";
        /// <summary>
        /// Payment types outside this list count as Other. Under SQL NOT IN, rows with a null
        /// PaymentTypeID match none of these conditions, so sales and expenses never land in Other.
        /// </summary>
        const string kNotOtherPayments = "1,2,4,8,9,17,20";
        const string kNotPayments = "8,9,17,20";

        /// <summary>The cash-ups made on pDate by the user pUserID (pUserDesc names it), or where pUserID is -1 by the users pUsers (all where none).</summary>
        public static List<ManagementUsersData> LoadPerUserCashUp(int pUserID, string pUserDesc, DateTime pDate, List<int> pUsers)
        {
            try
            {
                // The day is taken as the half-open range from midnight to the next midnight.
                return loadCashUps(pUserID, pUserDesc, pDate.Date, pDate.Date.AddDays(1), pUsers);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                // The original exception is kept as the inner exception.
                throw new Exception("Could not load the cash-ups", ex);
            }
        }

        /// <summary>
        /// The cash-ups made from pFromDate to pToDate (whole days) as LoadPerUserCashUp chooses them: per user a row adding
        /// them up, followed by the user's cash-ups as sub-rows.
        /// </summary>
        public static List<ManagementUsersData> LoadSummarizedUserCashUps(int pUserID, string pUserDesc, DateTime pFromDate, DateTime pToDate, List<int> pUsers)
        {
            try
            {
                List<ManagementUsersData> lList = new List<ManagementUsersData>();
                // Adding a day to pToDate includes the whole last day. GroupBy keeps the order in
                // which keys first appear, and the query sorts by CashUpNumber, so users come in
                // the order of their first cash-up.
                foreach (IGrouping<int, ManagementUsersData> lUser in loadCashUps(pUserID, pUserDesc, pFromDate.Date, pToDate.Date.AddDays(1), pUsers).GroupBy(C => C.UserID))
                {
                    ManagementUsersData lSum = new ManagementUsersData()
                    {
                        UserID = lUser.Key,
                        User = lUser.First().User,
                        CashupNumberIDs = String.Join(",", lUser.Select(C => C.CashupNumberID)),
                        CashupDate = lUser.Max(C => C.CashupDate)
                    };
                    // The derived fields are plain sums of the stored ones, so adding them row by
                    // row gives the same result as working them out from the summed inputs.
                    foreach (ManagementUsersData lCashup in lUser)
                    {
                        lSum.Sales += lCashup.Sales;
                        lSum.Expenses += lCashup.Expenses;
                        lSum.Returns += lCashup.Returns;
                        lSum.Revenue += lCashup.Revenue;
                        lSum.Posting += lCashup.Posting;
                        lSum.PostedExpenses += lCashup.PostedExpenses;
                        lSum.Cash += lCashup.Cash;
                        lSum.Payout += lCashup.Payout;
                        lSum.CashOnHand += lCashup.CashOnHand;
                        lSum.CreditCard += lCashup.CreditCard;
                        lSum.Transfer += lCashup.Transfer;
                        lSum.OtherTotalPayment += lCashup.OtherTotalPayment;
                        lSum.TotalPayments += lCashup.TotalPayments;
                        lSum.PostedPayments += lCashup.PostedPayments;
                        lSum.Grautities += lCashup.Grautities;
                        lSum.GratuitiesPosted += lCashup.GratuitiesPosted;
                        lSum.Balance += lCashup.Balance;
                        lSum.EmployeeCommissions += lCashup.EmployeeCommissions;
                        lSum.floatReceived += lCashup.floatReceived;
                        lSum.cashupTotal += lCashup.cashupTotal;
                        lSum.Over += lCashup.Over;
                        // This flags the same objects that are added after the summary row.
                        lCashup.SubRow = true;
                    }
                    lList.Add(lSum);
                    lList.AddRange(lUser);
                }
                return lList;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw new Exception("Could not load the cash-ups", ex);
            }
        }

        /// <summary>The lines of a cash-up: its sales, expenses and payments per item (as the cash-up report shows them), then the amounts declared.</summary>
        public static List<CashUpManagementDetailedModel> loadDetailedCashUpManagement(int pcashUpID)
        {
            try
            {
                // Reads the cash-up's sales, expenses and payment lines through the base class.
                CashUpContentModel lContent = LoadCashUpTransNew(-1, pcashUpID, false);
                List<CashUpManagementDetailedModel> lLines = new List<CashUpManagementDetailedModel>();
                foreach (KeyValuePair<string, List<CashUpLine>> lPart in new Dictionary<string, List<CashUpLine>>() { { "Sales", lContent.mSales }, { "Expenses", lContent.mExpenses }, { "Payments", lContent.mPayments } })
                {
                    lLines.AddRange(lPart.Value.Select(L => new CashUpManagementDetailedModel() { Category = lPart.Key, Description = L.mDescription, Quantity = L.mQuantity, Amount = L.mAmount }));
                }
                // A null result from the loader counts as having no declared amounts.
                foreach (UserCashupPayments lDeclared in CashupPayments.LoadUserCashPayments(pcashUpID, false) ?? new List<UserCashupPayments>())
                {
                    lLines.Add(new CashUpManagementDetailedModel() { Category = "Declared", Description = lDeclared.Name, Amount = lDeclared.Amount });
                }
                return lLines;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw new Exception("Could not load the cash-up", ex);
            }
        }

        /// <summary>The users who have cashed up, to choose cash-ups by.</summary>
        public static List<SearchUserComboModel> loadCashupUsers()
        {
            return loadCashupSearchUserComboBox();
        }

        private static List<ManagementUsersData> loadCashUps(int pUserID, string pUserDesc, DateTime pFrom, DateTime pTo, List<int> pUsers)
        {
            // A transaction counts as posted when it names an account or a reservation itself, or
            // when its POS tab has an external account or reservation.
            string lPosted = "(T.AccountID IS NOT NULL OR T.ReservationID IS NOT NULL OR T.POSTabID IN (SELECT P.POSTabID FROM SdPosTabs P WITH (NOLOCK) " +
                             "WHERE P.ExternalAccountID IS NOT NULL OR P.ExternalReservationID IS NOT NULL))";
            // The query gives one row per cash-up number and user. Each sum() column adds Amount
            // only over the transactions that meet its condition, so one transaction can feed
            // several columns; for example, a posted sale counts in both Sales and Posting.
            string lSQL = "SELECT T.CashUpNumber, T.UserID, MAX(T.DateCashedUp) AS CashupDate, " +
                          sum("Sales", "T.ProductID IS NOT NULL AND T.Amount >= 0") + sum("Returns", "T.ProductID IS NOT NULL AND T.Amount < 0") +
                          sum("Expenses", "T.ExpenseTypeID NOT IN (" + kGratuities + "," + kCommissions + ")") +
                          sum("Gratuities", "T.ExpenseTypeID IN (" + kGratuities + ")") + sum("Commissions", "T.ExpenseTypeID IN (" + kCommissions + ")") +
                          sum("Posting", "T.ProductID IS NOT NULL AND " + lPosted) +
                          sum("PostedExpenses", "T.ExpenseTypeID NOT IN (" + kGratuities + "," + kCommissions + ") AND " + lPosted) +
                          sum("GratuitiesPosted", "T.ExpenseTypeID IN (" + kGratuities + ") AND " + lPosted) +
                          sum("Cash", "T.PaymentTypeID = " + Cashup.kCashID) + sum("CreditCard", "T.PaymentTypeID = " + Cashup.kCreditCardID) +
                          sum("Transfer", "T.PaymentTypeID = " + Cashup.kTransferID) + sum("Payout", "T.PaymentTypeID = " + Cashup.kPayoutID) +
                          sum("Other", "T.PaymentTypeID NOT IN (" + kNotOtherPayments + ")") +
                          sum("PostedPayments", "T.PaymentTypeID NOT IN (" + kNotPayments + ") AND " + lPosted) +
                          "(SELECT SUM(C.Total) FROM SXCashUps C WITH (NOLOCK) WHERE C.CashUpNumber = T.CashUpNumber) AS CashupTotal, " +
                          "(SELECT SUM(C.FloatReceived) FROM SXCashUps C WITH (NOLOCK) WHERE C.CashUpNumber = T.CashUpNumber) AS FloatReceived " +
                          "FROM SdTransactions T WITH (NOLOCK) WHERE T.CashUpNumber IS NOT NULL AND T.DateCashedUp >= " + DatabaseHandler.SQLDate(pFrom) + " AND T.DateCashedUp < " + DatabaseHandler.SQLDate(pTo);
            // A positive pUserID takes priority over pUsers. With no user and an empty or null
            // pUsers list, every user's cash-ups are included.
            if (pUserID > 0)
            {
                lSQL += " AND T.UserID = " + pUserID;
            }
            else if (pUsers != null && pUsers.Count > 0)
            {
                lSQL += " AND T.UserID IN (" + String.Join(",", pUsers) + ")";
            }
            lSQL += " GROUP BY T.CashUpNumber, T.UserID ORDER BY T.CashUpNumber, T.UserID";

            List<ManagementUsersData> lList = new List<ManagementUsersData>();
            foreach (DataRow lRow in SdlData.GetTable(lSQL).Rows)
            {
                ManagementUsersData lCashup = new ManagementUsersData()
                {
                    CashupNumberID = SdlData.GetInt(lRow, "CashUpNumber"),
                    UserID = lRow["UserID"].SQLObjectGetId(),
                    CashupDate = SdlData.GetDate(lRow, "CashupDate"),
                    Sales = SdlData.GetDecimal(lRow, "Sales"),
                    Returns = SdlData.GetDecimal(lRow, "Returns"),
                    Expenses = SdlData.GetDecimal(lRow, "Expenses"),
                    Grautities = SdlData.GetDecimal(lRow, "Gratuities"),
                    EmployeeCommissions = SdlData.GetDecimal(lRow, "Commissions"),
                    Posting = SdlData.GetDecimal(lRow, "Posting"),
                    PostedExpenses = SdlData.GetDecimal(lRow, "PostedExpenses"),
                    GratuitiesPosted = SdlData.GetDecimal(lRow, "GratuitiesPosted"),
                    Cash = SdlData.GetDecimal(lRow, "Cash"),
                    CreditCard = SdlData.GetDecimal(lRow, "CreditCard"),
                    Transfer = SdlData.GetDecimal(lRow, "Transfer"),
                    Payout = SdlData.GetDecimal(lRow, "Payout"),
                    OtherTotalPayment = SdlData.GetDecimal(lRow, "Other"),
                    PostedPayments = SdlData.GetDecimal(lRow, "PostedPayments"),
                    cashupTotal = SdlData.GetDecimal(lRow, "CashupTotal"),
                    floatReceived = SdlData.GetDecimal(lRow, "FloatReceived")
                };
                lCashup.CashupNumberIDs = lCashup.CashupNumberID.ToString(CultureInfo.InvariantCulture);
                // pUserDesc is used only when the query is filtered to that one user; any other
                // row takes its name from the cache.
                lCashup.User = pUserID > 0 && !String.IsNullOrEmpty(pUserDesc) ? pUserDesc : SdlCache.UserDisplayName(lCashup.UserID);
                lCashup.Revenue = lCashup.Sales + lCashup.Expenses + lCashup.Returns;
                lCashup.CashOnHand = lCashup.Cash + lCashup.Payout;
                lCashup.TotalPayments = lCashup.Cash + lCashup.CreditCard + lCashup.Transfer + lCashup.OtherTotalPayment;
                lCashup.Balance = lCashup.Revenue + lCashup.TotalPayments + lCashup.Grautities - (lCashup.Posting + lCashup.PostedExpenses + lCashup.PostedPayments + lCashup.GratuitiesPosted);
                // All derived values are computed after the stored ones are read, because each
                // depends on them.
                lCashup.Over = lCashup.cashupTotal + lCashup.CashOnHand;
                lList.Add(lCashup);
            }
            return lList;
        }

        /// <summary>
        /// The text ends with ", ", so another column must always follow; here the CashupTotal
        /// subquery does. For example, sum("Sales", "T.Amount &gt;= 0") gives "SUM(CASE WHEN
        /// T.Amount &gt;= 0 THEN T.Amount ELSE 0 END) AS Sales, ".
        /// </summary>
        private static string sum(string pName, string pCondition)
        {
            return "SUM(CASE WHEN " + pCondition + " THEN T.Amount ELSE 0 END) AS " + pName + ", ";
        }


        #endregion

        #region Day-end picker

        /// <summary>The days that cash-up management may be opened on: those with cash-ups.</summary>
        public class DayEndPicker
        {
            /// <summary>A day with cash-ups: how many, and what they counted (SxCashUps.Total) together.</summary>
            public class DayEndInfo
            {
                public DateTime DayEndDate;
                /// <summary>
                /// Counts the SxCashUps rows dated that day.
                /// </summary>
                public int CashUps;
                public decimal CashUpTotal;
            }

            /// <summary>Each day that has cash-ups (SxCashUps.DateCashedUp), the latest first.</summary>
            public static List<DayEndInfo> GetDayEndList()
            {
                // Rows with no DateCashedUp are left out in SQL; the rest are loaded and then
                // grouped by calendar day in memory.
                return SdlData.GetTable("SELECT DateCashedUp, Total FROM SxCashUps WITH (NOLOCK) WHERE DateCashedUp IS NOT NULL").Rows.Cast<DataRow>()
                              .GroupBy(R => SdlData.GetDate(R, "DateCashedUp").Date).OrderByDescending(G => G.Key)
                              .Select(G => new DayEndInfo() { DayEndDate = G.Key, CashUps = G.Count(), CashUpTotal = G.Sum(R => SdlData.GetDecimal(R, "Total")) }).ToList();
            }
        }

        #endregion
    }
}
