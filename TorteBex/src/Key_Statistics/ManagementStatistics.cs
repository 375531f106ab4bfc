/*
 * Lists the active, non-cancelled reservations that arrive or depart within the period, with their
 * money. One query fetches the stays, and a second sums each stay's uncancelled transactions into
 * charges, the invoiced part of those charges, and payments. The two are joined in memory by
 * reservation ID. A row per stay and a bold grand-total row are written, then the sheet is
 * converted into a Report.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SdlUtils;
using SdlUtils.Enums;
using TorteBex.FrontDesk;
using TorteBex.ReportConverter;

namespace TorteBex.Key_Statistics
{
    /// <summary>The reservations arriving or departing in the period with their charges, what of them is invoiced, their payments and balance.</summary>
    public class ManagementStatistics
    {
        public Report ManagementStatisticsReport(DateTime pStartDate, DateTime pEndDate)
        {
            ClosedXML lExcelView = new ClosedXML("Management Statistics");
            // A stay matches if either its arrival or its departure lies in the period, both ends
            // inclusive.
            DataTable lStays = FrontDeskData.Reservations("R.IsActive = 1 AND ISNULL(R.ReservationStatusID, 0) <> " + (int)ResStatus.Cancelled +
                " AND ((R.DateArrival >= @StartDate AND R.DateArrival <= @EndDate) OR (R.DateDepart >= @StartDate AND R.DateDepart <= @EndDate))", HelperClass.PeriodParams(pStartDate, pEndDate));
            Dictionary<int, DataRow> lAmounts = new Dictionary<int, DataRow>();
            // The amounts query runs only when there are stays, since an empty IN list is not
            // valid SQL. With no stays, lAmounts stays empty.
            if (lStays.Rows.Count > 0)
            {
                // Payment amounts are negated, so payments held as negative transaction amounts
                // show as positive. A charge counts as invoiced only when it sits on an invoice
                // where neither the link nor the invoice is cancelled.
                lAmounts = HelperClass.GetDataSetTable(HelperClass.GetDataSet2("SELECT T.ReservationID, SUM(CASE WHEN T.PaymentTypeID IS NULL THEN T.Amount ELSE 0 END) AS Charges, " +
                    "SUM(CASE WHEN T.PaymentTypeID IS NULL AND EXISTS (SELECT * FROM SxInvoiceTransaction X WITH (NOLOCK) INNER JOIN SdInvoices I WITH (NOLOCK) ON I.InvoiceID = X.InvoiceID " +
                    "WHERE X.TransactionID = T.TransactionID AND X.IsCancelled = 0 AND I.IsCancelled = 0) THEN T.Amount ELSE 0 END) AS Invoiced, " +
                    "SUM(CASE WHEN T.PaymentTypeID IS NOT NULL THEN -T.Amount ELSE 0 END) AS Payments FROM SdTransactions T WITH (NOLOCK) " +
                    "WHERE T.Cancel_TransactionID IS NULL AND T.ReservationID IN (" + String.Join(", ", lStays.Rows.Cast<DataRow>().Select(R => SdlData.GetInt(R, "ReservationID"))) + ") GROUP BY T.ReservationID", null))
                    .Rows.Cast<DataRow>().ToDictionary(R => SdlData.GetInt(R, "ReservationID"));
            }
            int lRow = lExcelView.setColumnHeaders(1, "Folio", "Guest", "Room", "Arrival", "Departure", "Nights", "Charges", "Invoiced", "Payments", "Balance");
            decimal[] lTotals = new decimal[4];
            foreach (DataRow lStay in lStays.Rows)
            {
                DataRow lAmount;
                lAmounts.TryGetValue(SdlData.GetInt(lStay, "ReservationID"), out lAmount);
                // A stay without transactions has no amounts row and gets four zeros.
                decimal[] lValues = lAmount == null ? new decimal[4] : new[] { SdlData.GetDecimal(lAmount, "Charges"), SdlData.GetDecimal(lAmount, "Invoiced"), SdlData.GetDecimal(lAmount, "Payments"), 0 };
                // Balance is charges minus payments, e.g. charges of 500 and payments of 300 give
                // 200. The invoiced part does not enter it.
                lValues[3] = lValues[0] - lValues[2];
                for (int i = 0; i < 4; i++)
                {
                    lTotals[i] += lValues[i];
                }
                lRow = lExcelView.setRowValues(lRow, new object[] { lStay["ReservationID"], lStay["Guest"], lStay["Room"], SdlData.GetDate(lStay, "DateArrival"), SdlData.GetDate(lStay, "DateDepart"), FrontDeskData.Nights(lStay) }
                    .Concat(lValues.Cast<object>()).ToArray());
            }
            // The total row shows the number of stays in the Guest column and the summed nights
            // under Nights.
            lExcelView.setRowValues(lRow, new object[] { "Total", lStays.Rows.Count, "", "", "", lStays.Rows.Cast<DataRow>().Sum(R => FrontDeskData.Nights(R)) }.Concat(lTotals.Cast<object>()).ToArray());
            lExcelView.setRowFontBold(lRow);
            lExcelView.adjustToContents();
            return Converter.ConvertFromExcel(lExcelView, "Management Statistics", new List<string>()
            {
                "All reservations whose arrival or departure falls on or between the dates chosen, with their charges, the part invoiced, and their payments."
            }, pStartDate, pEndDate);
        }
    }
}
