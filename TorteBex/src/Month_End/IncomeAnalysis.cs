/*
 * Builds a month-end income report from two queries that share one SELECT template. The first gets
 * transactions posted on this month-end; the second gets transactions from earlier month-ends
 * reversed on this one, with their figures negated. lFigures turns any set of those rows into
 * sales excluding tax, tax, expenses, cost of sales and gross profit. It therefore serves the
 * folio rows, the month total and the combined totals at the end. Payments, and rows flagged
 * ExcludeMonthEnds, are never included.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SdlUtils;
using SdlUtils.Enums;
using TorteBex.ReportConverter;

namespace TorteBex.Month_End
{
    /// <summary>
    /// The income of a month-end per folio (cancelled reservations included): sales excluding tax, tax, expenses, cost
    /// of sales and gross profit; then the adjustments made on it to transactions of earlier month-ends, and the totals.
    /// </summary>
    public class IncomeAnalysis
    {
        public Report IncomeAnalysisReport(int pMonthEndID)
        {
            ClosedXML lExcelView = new ClosedXML("Income Analysis");
            // {0} is empty for this month's rows and "-" for adjustments, which negates Amount,
            // Tax and Cost so a reversal subtracts from the totals. The guest comes from the
            // reservation's contact, or else from the transaction's own contact. Item falls back
            // from product to levy to expense type.
            string lSelect = "SELECT T.ReservationID, T.AccountID, LTRIM(ISNULL(C.Firstname, '') + ' ' + ISNULL(C.Lastname, '')) AS Guest, R.ReservationStatusID, " +
                             "CASE WHEN T.ExpenseTypeID IS NOT NULL THEN 'Expenses' ELSE 'Charges' END AS Kind, ISNULL(P.Name, ISNULL(L.Name, E.Name)) AS Item, {0}T.Amount AS Amount, " +
                             "{0}(ISNULL(T.Tax1, 0) + ISNULL(T.Tax2, 0) + ISNULL(T.Tax3, 0) + ISNULL(T.Tax4, 0) + ISNULL(T.Tax5, 0)) AS Tax, {0}T.CostPrice * T.Quantity AS Cost " +
                             "FROM SdTransactions T WITH (NOLOCK) LEFT JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID = T.ReservationID " +
                             "LEFT JOIN SdContacts C WITH (NOLOCK) ON C.ContactID = ISNULL(R.ContactID, T.ContactID) LEFT JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID = T.ProductID " +
                             "LEFT JOIN SdlLevies L WITH (NOLOCK) ON L.LevyID = T.LevyID LEFT JOIN SdlExpenseTypes E WITH (NOLOCK) ON E.ExpenseTypeID = T.ExpenseTypeID " +
                             "WHERE T.PaymentTypeID IS NULL AND T.ExcludeMonthEnds = 0 AND ";
            List<DataRow> lIncome = HelperClass.GetDataSetTable(HelperClass.GetDataSet1(String.Format(lSelect, "") + "T.MonthEndID = " + pMonthEndID + " ORDER BY T.ReservationID, T.TransactionID", "")).Rows.Cast<DataRow>().ToList();
            // Only reversals of transactions from earlier month-ends (MonthEndID below this one)
            // are taken, so a transaction posted and reversed on the same month-end is not listed
            // as an adjustment.
            List<DataRow> lAdjusted = HelperClass.GetDataSetTable(HelperClass.GetDataSet1(String.Format(lSelect, "-") + "T.Reversed_MonthEndID = " + pMonthEndID +
                " AND T.MonthEndID < " + pMonthEndID + " ORDER BY T.ReservationID, T.TransactionID", "")).Rows.Cast<DataRow>().ToList();
            Func<IEnumerable<DataRow>, string, decimal> lSum = (pRows, pColumn) => pRows.Sum(R => SdlData.GetDecimal(R, pColumn));
            Func<IEnumerable<DataRow>, object[]> lFigures = pRows =>
            {
                List<DataRow> lCharges = pRows.Where(R => SdlData.GetString(R, "Kind") == "Charges").ToList();
                // Amount is treated as tax-inclusive. For example, a charge of 115 with tax 15 and
                // cost 40 gives sales 100 and gross profit 60. Expenses are shown in their own
                // column but are not subtracted from gross profit.
                decimal lSales = lSum(lCharges, "Amount") - lSum(lCharges, "Tax");
                return new object[] { lSales, lSum(lCharges, "Tax"), lSum(pRows.Where(R => SdlData.GetString(R, "Kind") == "Expenses"), "Amount"), lSum(lCharges, "Cost"), lSales - lSum(lCharges, "Cost") };
            };
            int lRow = lExcelView.setColumnHeaders(1, "Folio", "Guest", "Status", "Sales (excl. tax)", "Tax", "Expenses", "Cost of Sales", "Gross Profit");
            // Rows are grouped by reservation. For reservation rows the account part of the key is
            // 0, so one reservation stays one folio across accounts. Rows without a reservation
            // are grouped by account, and rows with neither share a single group.
            foreach (var lFolio in lIncome.GroupBy(R => new { Res = SdlData.GetInt(R, "ReservationID"), Acc = SdlData.GetInt(R, "ReservationID") > 0 ? 0 : SdlData.GetInt(R, "AccountID") }))
            {
                DataRow lFirst = lFolio.First();
                // The folio label is the reservation number, else the account name, else "Casual
                // Sales". Guest and status are taken from the group's first row.
                lRow = lExcelView.setRowValues(lRow, new object[] { lFolio.Key.Res > 0 ? (object)lFolio.Key.Res : lFolio.Key.Acc > 0 ? SdlCache.GetAccountName(lFolio.Key.Acc) : "Casual Sales",
                    lFirst["Guest"], SdlData.GetInt(lFirst, "ReservationStatusID") == (int)ResStatus.Cancelled ? "Cancelled" : "" }.Concat(lFigures(lFolio)).ToArray());
            }
            lExcelView.setRowValues(lRow, new object[] { "Total", "", "" }.Concat(lFigures(lIncome)).ToArray());
            lExcelView.setRowFontBold(lRow);
            lRow += 2;
            lExcelView.setCellValue(lRow, 1, "Adjustments of earlier month-ends");
            lExcelView.setRowFontBold(lRow);
            lRow = lExcelView.setColumnHeaders(lRow + 1, "Folio", "Guest", "Item", "Amount", "Tax", "Cost");
            // Each adjustment gets its own row, ungrouped, with the already negated amounts.
            foreach (DataRow lAdjustment in lAdjusted)
            {
                lRow = lExcelView.setRowValues(lRow, lAdjustment["ReservationID"], lAdjustment["Guest"], lAdjustment["Item"], SdlData.GetDecimal(lAdjustment, "Amount"), SdlData.GetDecimal(lAdjustment, "Tax"), SdlData.GetDecimal(lAdjustment, "Cost"));
            }
            // The closing totals combine this month's rows with the adjustments. Index 0 is sales,
            // index 3 is cost of sales and index 4 is gross profit.
            object[] lAll = lFigures(lIncome.Concat(lAdjusted));
            // The + 1 leaves a blank row after the adjustment rows.
            lRow = lExcelView.setRowValues(lRow + 1, "Total Sales (excl. tax)", "", "", lAll[0]);
            lRow = lExcelView.setRowValues(lRow, "Total Cost of Sales", "", "", lAll[3]);
            lExcelView.setRowValues(lRow, "Gross Profit", "", "", lAll[4]);
            lExcelView.setRowFontBold(lRow);
            lExcelView.adjustToContents();
            return Converter.ConvertFromExcel(lExcelView, "Income Analysis", new List<string>() { "Month-end " + pMonthEndID },
                new List<string>() { "The income of the month-end per folio, cancelled reservations included, the adjustments to transactions of earlier month-ends, and the gross profit of the month." });
        }
    }
}
