/*
 * Lists a month-end's payments in five sections. Each section comes from print, which runs a
 * shared query with a section-specific filter, writes a heading, the rows and a total, and moves
 * mRow on. mExcelView and mRow are shared by the two methods, so sections stack down the sheet in
 * call order. Only the first two section totals make up the closing total.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SdlUtils;
using SdlUtils.Structs;
using TorteBex.ReportConverter;

namespace TorteBex.Month_End
{
    /// <summary>
    /// The payments of a month-end in detail (guest, company, folio): the payments received, the deposits received for
    /// later stays (held in suspense), the refunds paid, the payments of earlier months still held for later stays, and
    /// those of earlier months that apply to this month.
    /// </summary>
    public class MonthEndCashflowDetailed
    {
        private ClosedXML mExcelView;
        private int mRow = 1;

        public Report GetMonthEndCashflowDetailedReport(int pMonthEndID)
        {
            mExcelView = new ClosedXML("Cashflow Detailed");
            // Previous is the latest month-end date strictly before this month-end's date.
            DataTable lDates = SdlData.GetTable("SELECT MonthEndDate, (SELECT MAX(P.MonthEndDate) FROM SdlMonthEnds P WITH (NOLOCK) WHERE P.MonthEndDate < M.MonthEndDate) AS Previous " +
                                                "FROM SdlMonthEnds M WITH (NOLOCK) WHERE M.MonthEndID = " + pMonthEndID);
            // When the month-end id is not found, today's date stands in for the month-end date,
            // and there is no previous date.
            DateTime lDate = lDates.Rows.Count == 0 ? DateTime.Today : SdlData.GetDate(lDates.Rows[0], "MonthEndDate");
            DateTime lPrevious = lDates.Rows.Count == 0 ? DateTime.MinValue : SdlData.GetDate(lDates.Rows[0], "Previous");
            List<DBParam> lParams = new List<DBParam>()
            {
                new DBParam() { Name = "@MonthEndDate", DBType = DbType.DateTime, Value = lDate },
                new DBParam() { Name = "@PreviousDate", DBType = DbType.DateTime, Value = lPrevious == DateTime.MinValue ? new DateTime(1900, 1, 1) : lPrevious }
            };
            string lThis = "T.MonthEndID = " + pMonthEndID;
            // Earlier payments are those on reservations that were posted on an earlier month-end.
            string lEarlier = "T.MonthEndID < " + pMonthEndID + " AND T.PaymentTypeID IS NOT NULL AND T.ReservationID IS NOT NULL";
            // Reservation payments effective after the month-end date are excluded here and listed
            // in the next section. The two filters split this month's payments without overlap,
            // and both totals are added to lReceived.
            decimal lReceived = print("Payments received", lThis + " AND T.PaymentTypeID IS NOT NULL AND NOT (T.ReservationID IS NOT NULL AND T.DateEffective > @MonthEndDate)", lParams);
            lReceived += print("Deposits received and allocated to suspense", lThis + " AND T.PaymentTypeID IS NOT NULL AND T.ReservationID IS NOT NULL AND T.DateEffective > @MonthEndDate", lParams);
            // Refunds are expenses whose type has ShowRefund set. Their total is not added to
            // lReceived.
            print("Refunds paid", lThis + " AND T.ExpenseTypeID IN (SELECT E.ExpenseTypeID FROM SdlExpenseTypes E WITH (NOLOCK) WHERE E.ShowRefund = 1)", lParams);
            // Earlier payments are split by effective date. Those after this month-end are still
            // held for later stays; those after the previous month-end and up to this one apply
            // now.
            print("Future dated payments (received in earlier months)", lEarlier + " AND T.DateEffective > @MonthEndDate", lParams);
            print("Payments to be applied this month (received in earlier months)", lEarlier + " AND T.DateEffective > @PreviousDate AND T.DateEffective <= @MonthEndDate", lParams);
            // The total sits in column 7 under Amount and covers only payments received and
            // deposits.
            mExcelView.setRowValues(mRow, "Total payments received", "", "", "", "", "", lReceived);
            mExcelView.setRowFontBold(mRow);
            mExcelView.adjustToContents();
            return Converter.ConvertFromExcel(mExcelView, "Cashflow Detailed Analysis", new List<string>() { String.Format("Month-end {0} - {1:MMMM yyyy}", pMonthEndID, lDate) },
                new List<string>() { "All payments received on the month-end, the deposits held in suspense for later stays, the refunds paid, and the payments of earlier months held for or applied to this month." });
        }

        /// <summary>A section of the transactions matching pWhere and its total; answers the total.</summary>
        private decimal print(string pHeading, string pWhere, List<DBParam> pParams)
        {
            // The item name is the payment type, or else the expense type. The selected columns
            // are in header order, so ItemArray fills the row straight across.
            DataTable lRows = HelperClass.GetDataSetTable(HelperClass.GetDataSet2("SELECT T.DateEffective, T.BankDate, T.ReservationID, " +
                "LTRIM(ISNULL(C.Firstname, '') + ' ' + ISNULL(C.Lastname, '')) AS Guest, ISNULL(A.Name, '') AS Company, " +
                "ISNULL((SELECT Y.Name FROM SdlPaymentTypes Y WITH (NOLOCK) WHERE Y.PaymentTypeID = T.PaymentTypeID), (SELECT E.Name FROM SdlExpenseTypes E WITH (NOLOCK) WHERE E.ExpenseTypeID = T.ExpenseTypeID)) AS Item, T.Amount " +
                "FROM SdTransactions T WITH (NOLOCK) LEFT JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID = T.ReservationID " +
                "LEFT JOIN SdContacts C WITH (NOLOCK) ON C.ContactID = ISNULL(R.ContactID, T.ContactID) LEFT JOIN SdAccounts A WITH (NOLOCK) ON A.AccountID = T.AccountID " +
                "WHERE T.ExcludeMonthEnds = 0 AND " + pWhere + " ORDER BY T.DateEffective, T.TransactionID", pParams));
            mExcelView.setCellValue(mRow, 1, pHeading);
            mExcelView.setRowFontBold(mRow);
            mRow = mExcelView.setColumnHeaders(mRow + 1, "Effective", "Bank Date", "Folio", "Guest", "Company", "Type", "Amount");
            foreach (DataRow lRow in lRows.Rows)
            {
                mRow = mExcelView.setRowValues(mRow, lRow.ItemArray);
            }
            decimal lTotal = lRows.Rows.Cast<DataRow>().Sum(R => SdlData.GetDecimal(R, "Amount"));
            // The section total sits under the Amount column.
            mExcelView.setRowValues(mRow, "Total " + pHeading, "", "", "", "", "", lTotal);
            mExcelView.setRowFontBold(mRow);
            // Leaves a blank row, so the next section's heading starts below it.
            mRow += 2;
            return lTotal;
        }
    }
}
