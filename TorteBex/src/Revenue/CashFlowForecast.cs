/*
 * Builds a cash flow table per arrival day. Reservations come from Forecast.Reservations, filtered
 * to uncancelled arrivals in the period. Each is valued over its whole stay by Forecast.Value,
 * sharing one rate cache. A second query sums, per reservation, the payments on reservations
 * arriving in the period. UserSelected.Lines then writes one row per day to the sheet.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SdlUtils;
using SdlUtils.Enums;
using TorteBex.ReportConverter;
using TorteBex.Transactions;

namespace TorteBex.Revenue
{
    /// <summary>
    /// The cash expected in a period, per day: the reservations arriving, their value at their rates (as Forecast values them),
    /// what was received on them already, and so what is still to come in.
    /// </summary>
    public class CashFlowForecast
    {
        public Report CashFlowForecastReport(DateTime pStartDate, DateTime pEndDate)
        {
            List<DataRow> lReservations = SdlData.GetTable(Forecast.Reservations(" AND ISNULL(R.ReservationStatusID, 0) <> " + (int)ResStatus.Cancelled + UserSelected.Period("R.DateArrival", pStartDate, pEndDate)))
                                                 .Rows.Cast<DataRow>().ToList();
            // The payment sums are negated to read as positive. A reservation with no payments has
            // no key here and counts as 0 below.
            Dictionary<int, decimal> lReceived = SdlData.GetTable("SELECT T.ReservationID, SUM(T.Amount) AS Paid FROM SdTransactions T WITH (NOLOCK) INNER JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID = T.ReservationID " +
                                                                  "WHERE T.PaymentTypeID IS NOT NULL AND T.Cancel_TransactionID IS NULL" + UserSelected.Period("R.DateArrival", pStartDate, pEndDate) + " GROUP BY T.ReservationID")
                                                        .Rows.Cast<DataRow>().ToDictionary(R => SdlData.GetInt(R, "ReservationID"), R => -SdlData.GetDecimal(R, "Paid"));
            // One cache shared by every Value call, so each rate name's month of rates is loaded
            // only once for the report.
            Dictionary<string, SdhMonthRates> lRates = new Dictionary<string, SdhMonthRates>();
            // For each arrival day, in date order, this computes the count, the forecast over the
            // whole stay (MinValue to MaxValue lifts the period limits) and the amount received.
            // The second Select appends expected = forecast - received; for example, 5000 and 1500
            // give 3500.
            var lDays = lReservations.GroupBy(R => SdlData.GetDate(R, "DateArrival").Date).OrderBy(G => G.Key).Select(G => new KeyValuePair<string, decimal[]>(G.Key.ToString("yyyy-MM-dd"), new decimal[]
            {
                G.Count(), G.Sum(R => Forecast.Value(R, DateTime.MinValue, DateTime.MaxValue, lRates)), G.Sum(R => lReceived.ContainsKey(SdlData.GetInt(R, "ReservationID")) ? lReceived[SdlData.GetInt(R, "ReservationID")] : 0)
            })).Select(D => new KeyValuePair<string, decimal[]>(D.Key, new[] { D.Value[0], D.Value[1], D.Value[2], D.Value[1] - D.Value[2] })).ToList();

            ClosedXML lExcelView = new ClosedXML("Cash Flow Forecast");
            // Columns 3 to 5 get currency format; column 2 holds the count of arrivals.
            for (int c = 3; c <= 5; c++)
            {
                lExcelView.setColFormat(c, lExcelView.getCurrencyFormat());
            }
            UserSelected.Lines(lExcelView, 1, "Arrival Date", lDays, "Arrivals", "Forecast", "Received", "Expected");
            lExcelView.adjustToContents();
            return Converter.ConvertFromExcel(lExcelView, "Cash Flow Forecast", new List<string>() { "Per day of the period selected (both dates inclusive): the reservations arriving, their value at their rates, the payments received on them and the cash still expected." },
                                              pStartDate, pEndDate);
        }
    }
}
