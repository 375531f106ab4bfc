using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Globalization;
using DatabaseHandlers;
using SBase;
using SdlUtils.Enums;
using SdlUtils.Structs;

namespace SdlUtils
{
    /// <summary>
    /// The closes of the books: day-ends (SdSalesRecon; a transaction's SalesReconID) and month-ends (SdlMonthEnds; MonthEndID),
    /// the accounting summaries and ledgers made of them.
    /// </summary>
    public partial class SdlMonthEnds
    {
        static readonly object mLock = new object();

        #region Day-ends

        /// <summary>
        /// Makes day-end pReconID (made anew where it is not held yet) at pReconDate: every transaction not yet in a day-end and
        /// effective up to pReconDate goes into it, accommodation only up to the day before unless pIncludeAccomm. The day-end
        /// keeps its total, who made it, and whether a closing stock was taken with it.
        /// </summary>
        public static void UpdateDayEndID(int pReconID, bool pIncludeAccomm, DateTime pReconDate, int pCreatedUserID, bool pDoClosingStock)
        {
            try
            {
                lock (mLock)
                {
                    string lSet = "SalesReconDate=" + DatabaseHandler.SQLDate(pReconDate) + ", IncludeAccomm=" + DatabaseHandler.SQLBoolean(pIncludeAccomm) + ", DoClosingStock=" +
                                  DatabaseHandler.SQLBoolean(pDoClosingStock) + ", CreatedUserID=" + pCreatedUserID + ", CreatedDate=GETDATE()";
                    if (PosDb.Execute("UPDATE SdSalesRecon SET " + lSet + " WHERE SalesReconID=" + pReconID) == 0)
                    {
                        PosDb.Execute("SET IDENTITY_INSERT SdSalesRecon ON; INSERT INTO SdSalesRecon (SalesReconID, SalesReconDate, IncludeAccomm, DoClosingStock, CreatedUserID, CreatedDate) VALUES (" +
                                      pReconID + ", " + DatabaseHandler.SQLDate(pReconDate) + ", " + DatabaseHandler.SQLBoolean(pIncludeAccomm) + ", " + DatabaseHandler.SQLBoolean(pDoClosingStock) + ", " +
                                      pCreatedUserID + ", GETDATE()); SET IDENTITY_INSERT SdSalesRecon OFF");
                    }
                    string lAccommodation = "ProductID IN (SELECT P.ProductID FROM SdlProducts P WITH (NOLOCK) INNER JOIN SdlProductTypes PT WITH (NOLOCK) ON PT.ProductTypeID = P.ProductTypeID " +
                                            "WHERE PT.IsAccommodation = " + DatabaseHandler.SQLBoolean(true) + ")";
                    PosDb.Execute("UPDATE SdTransactions SET SalesReconID=" + pReconID + " WHERE SalesReconID IS NULL AND ((" + lAccommodation +
                                  " AND DateEffective <= " + DatabaseHandler.SQLDate(pIncludeAccomm ? pReconDate : pReconDate.AddDays(-1).Date) + ") OR ((ProductID IS NULL OR NOT " + lAccommodation + ")" +
                                  " AND DateEffective <= " + DatabaseHandler.SQLDate(pReconDate) + "))");
                    PosDb.Execute("UPDATE SdSalesRecon SET DayEndTotal=ISNULL((SELECT SUM(T.Amount) FROM SdTransactions T WHERE T.SalesReconID=" + pReconID + "), 0) WHERE SalesReconID=" + pReconID);
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw new Exception("Could not make the day-end", ex);
            }
        }

        /// <summary>A day-end as the month-end screen lists it.</summary>
        public class DayEndModel
        {
            public int DayEndNo;
            public DateTime DayEndDate;
            public decimal DayEndTotal;
            public string CreatedUser = "";
        }

        /// <summary>A transaction of a day-end: its item, folio and amount.</summary>
        public class DayEndTransactionModel
        {
            public int TransactionID;
            public DateTime DateEffective;
            public string Description = "";
            public int ReservationID;
            public int AccountID;
            public decimal Amount;
        }

        /// <summary>The day-ends made, newest first.</summary>
        public static List<DayEndModel> ListDayEnds()
        {
            return SdlData.GetTable("SELECT SalesReconID, SalesReconDate, DayEndTotal, CreatedUserID FROM SdSalesRecon WITH (NOLOCK) ORDER BY SalesReconID DESC").Rows.Cast<DataRow>()
                .Select(R => new DayEndModel()
                {
                    DayEndNo = SdlData.GetInt(R, "SalesReconID"),
                    DayEndDate = SdlData.GetDate(R, "SalesReconDate"),
                    DayEndTotal = SdlData.GetDecimal(R, "DayEndTotal"),
                    CreatedUser = SdlCache.UserDisplayName(SdlData.GetInt(R, "CreatedUserID"))
                }).ToList();
        }

        /// <summary>The transactions that day-end pDayEndNo took, in date order.</summary>
        public static List<DayEndTransactionModel> ListDayEndTransactions(int pDayEndNo)
        {
            return SdlData.GetTable("SELECT TransactionID, DateEffective, ProductID, LevyID, PaymentTypeID, ExpenseTypeID, ReservationID, AccountID, Amount FROM SdTransactions WITH (NOLOCK) " +
                                    "WHERE SalesReconID = " + pDayEndNo + " ORDER BY DateEffective, TransactionID").Rows.Cast<DataRow>()
                .Select(R => new DayEndTransactionModel()
                {
                    TransactionID = SdlData.GetInt(R, "TransactionID"),
                    DateEffective = SdlData.GetDate(R, "DateEffective"),
                    Description = SdlData.ItemName(R),
                    ReservationID = SdlData.GetInt(R, "ReservationID"),
                    AccountID = SdlData.GetInt(R, "AccountID"),
                    Amount = SdlData.GetDecimal(R, "Amount")
                }).ToList();
        }

        #endregion

        #region Month-ends

        /// <summary>
        /// True where debtors' accounts hold payments or expenses effective up to the month-end that are on no invoice; pAccID
        /// is then the first such account ("" where none).
        /// </summary>
        public static bool UnallocatedPaymentsOrExpensesExist(DateTime pMonthEndDate, out string pAccID)
        {
            DataTable lTable = SdlData.GetTable("SELECT TOP 1 T.AccountID FROM SdTransactions T WITH (NOLOCK) WHERE T.AccountID IS NOT NULL AND T.Cancel_TransactionID IS NULL " +
                "AND (T.PaymentTypeID IS NOT NULL OR T.ExpenseTypeID IS NOT NULL) AND T.DateEffective <= " + DatabaseHandler.SQLDate(pMonthEndDate) +
                " AND NOT EXISTS (SELECT 1 FROM SxInvoiceTransaction X WITH (NOLOCK) WHERE X.TransactionID = T.TransactionID AND X.IsCancelled = " + DatabaseHandler.SQLBoolean(false) + ")" +
                " ORDER BY T.AccountID");
            pAccID = lTable.Rows.Count == 0 ? "" : SdlData.GetInt(lTable.Rows[0], "AccountID").ToString(CultureInfo.InvariantCulture);
            return lTable.Rows.Count > 0;
        }

        #endregion

        #region Exports

        /// <summary>
        /// True where the close (pExportID of pType: a month-end, day-end or close-and-post) may go to the accounting package on
        /// pExportDate: it exists, the closes of its kind before it went already (a month-end's GL file, a close-and-post's export)
        /// and, for a close-and-post, the date is not before its close. Else false, with the reason.
        /// </summary>
        public static bool CanExport(ReportAccountingType pType, int pExportID, DateTime pExportDate, out string pMessage)
        {
            string lName = pType == ReportAccountingType.MonthEnd ? "Month-end" : pType == ReportAccountingType.DayEnd ? "Day-end" : "Close-and-post";
            string lTable = pType == ReportAccountingType.MonthEnd ? "SdlMonthEnds" : pType == ReportAccountingType.DayEnd ? "SdSalesRecon" : "SdAccountingExports";
            string lKey = pType == ReportAccountingType.ClosePost ? "ExportID" : SdlAccountingExports.exportColumn(pType);
            DataTable lClose = SdlData.GetTable("SELECT * FROM " + lTable + " WITH (NOLOCK) WHERE " + lKey + " = " + pExportID);
            string lDone = pType == ReportAccountingType.MonthEnd ? "GLDateCreated" : pType == ReportAccountingType.ClosePost ? "DateExported" : null;
            DataTable lWaiting = lDone == null ? new DataTable() : SdlData.GetTable("SELECT MIN(" + lKey + ") AS Waiting FROM " + lTable + " WITH (NOLOCK) WHERE " + lKey + " < " + pExportID + " AND " + lDone + " IS NULL");
            if (lClose.Rows.Count == 0)
            {
                pMessage = lName + " " + pExportID + " does not exist";
            }
            else if (lWaiting.Rows.Count > 0 && SdlData.GetInt(lWaiting.Rows[0], "Waiting") > 0)
            {
                pMessage = lName + " " + SdlData.GetInt(lWaiting.Rows[0], "Waiting") + " before it has not gone to the accounting package yet";
            }
            else if (pType == ReportAccountingType.ClosePost && pExportDate.Date < SdlData.GetDate(lClose.Rows[0], "CloseDate").Date)
            {
                pMessage = "The export date is before the close of " + SdlData.GetDate(lClose.Rows[0], "CloseDate").ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            }
            else
            {
                pMessage = "";
                return true;
            }
            return false;
        }

        #endregion

        #region Accounting summaries and ledgers

        /// <summary>
        /// The accounting summary of a month-end or day-end (or of the close-and-post pReconID, as already made): its transactions,
        /// its date, the previous close's, and the debtors' balance at both.
        /// </summary>
        public static AccountingExportStruct GetAcountingSummaryData(ReportAccountingType pType, int pReconID)
        {
            try
            {
                AccountingExportBalances lBalances = new AccountingExportBalances() { ReportAccountingType = pType };
                if (pType == ReportAccountingType.ClosePost)
                {
                    return SdlAccountingExports.GetAccountingExportData(pReconID, lBalances, DateTime.Now);
                }
                bool lMonth = pType == ReportAccountingType.MonthEnd;
                string lColumn = lMonth ? "MonthEndID" : "SalesReconID";
                string lDate = lMonth ? "MonthEndDate" : "SalesReconDate";
                string lTable = lMonth ? "SdlMonthEnds" : "SdSalesRecon";
                DataRow lRow = SdlData.GetTable("SELECT (SELECT " + lDate + " FROM " + lTable + " WITH (NOLOCK) WHERE " + lColumn + " = " + pReconID + ") AS CloseDate, " +
                    "(SELECT MAX(" + lDate + ") FROM " + lTable + " WITH (NOLOCK) WHERE " + lColumn + " < " + pReconID + ") AS PrevCloseDate, " +
                    "(SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) WHERE T.ExcludeMonthEnds = " + DatabaseHandler.SQLBoolean(false) + " AND T." + lColumn + " < " + pReconID + ") AS Earlier" +
                    (lMonth ? ", (SELECT OpenBalance FROM SdlMonthEnds WITH (NOLOCK) WHERE MonthEndID = " + pReconID + ") AS OpenBalance" : "")).Rows[0];
                lBalances.CloseDate = SdlData.GetDate(lRow, "CloseDate");
                lBalances.PrevCloseDate = SdlData.GetDate(lRow, "PrevCloseDate");
                lBalances.OpeningBalance = SdlData.GetDecimal(lRow, lMonth ? "OpenBalance" : "Earlier");
                return SdlAccountingExports.Summary("T." + lColumn + " = " + pReconID, lBalances);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw new Exception("Could not load the accounting summary", ex);
            }
        }

        /// <summary>The debtors ledger at a day-end (at a month-end where pIsDayEnd is false).</summary>
        public static AccountingReconStruct GetDebtorLedgerReportData(int pReconID, bool pIsDayEnd)
        {
            return SdhDebtors.DebtorsClosingBalance.GetReportData(pReconID, pIsDayEnd);
        }

        /// <summary>The guest ledger (guests in house or to arrive) at a day-end (at a month-end where pIsDayEnd is false).</summary>
        public static AccountingReconStruct GetGuestLedgerReportData(int pReconID, bool pIsDayEnd)
        {
            return SdhDebtors.InHouseClosingBalance.GetReportData(pReconID, pIsDayEnd);
        }

        /// <summary>The deposit ledger (payments held on stays still to begin) at a day-end (at a month-end where pIsDayEnd is false).</summary>
        public static AccountingReconStruct GetDepositLedgerReportData(int pReconID, bool pIsDayEnd)
        {
            return SdhDebtors.DepositsClosingBalance.GetReportData(pReconID, pIsDayEnd);
        }

        #endregion

    }
}
