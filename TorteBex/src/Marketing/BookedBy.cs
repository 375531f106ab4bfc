/*
 * Reports the charges on reservations whose transactions are effective in the period. They are
 * grouped by the reservation's agent account, shown as Direct when there is none, or, for tour
 * operators, only agent-booked reservations are kept and grouped by the agent's country and
 * account. Both public methods feed the same private method with a different grouping and title.
 * Each group row gives its reservation count, nights, amount and share of the grand total,
 * optionally followed by a row per reservation.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SdlUtils;
using SdlUtils.Structs;
using TorteBex.FrontDesk;
using TorteBex.Key_Statistics;
using TorteBex.ReportConverter;

namespace TorteBex.Marketing
{
    /// <summary>
    /// The sales (charges) effective in the period on reservations, by who booked them (the booked-by account), or for
    /// the tour operators by the operator's country. No-show charges count; of conferences only accommodation charges do.
    /// </summary>
    public class BookedBy
    {
        public Report BookedByReport(DateTime pStartDate, DateTime pEndDate, bool pComplimentary, bool pDetailed, List<TypeStruct> pProductTypes)
        {
            return report("Booked By", "Booked By Statistics", pStartDate, pEndDate, pComplimentary, pDetailed, pProductTypes);
        }

        public Report TourOperatorReport(DateTime pStartDate, DateTime pEndDate, bool pComplimentary, bool pDetailed, List<TypeStruct> pProductTypes)
        {
            return report("Tour Operator", "International Tour Operator Statistics", pStartDate, pEndDate, pComplimentary, pDetailed, pProductTypes);
        }

        private Report report(string pGroup, string pTitle, DateTime pStartDate, DateTime pEndDate, bool pComplimentary, bool pDetailed, List<TypeStruct> pProductTypes)
        {
            ClosedXML lExcelView = new ClosedXML(pTitle);
            // Country grouping switches on only for the exact label Tour Operator.
            bool lByCountry = pGroup == "Tour Operator";
            // The inner join on TP keeps only transactions that have a product. Conference
            // reservations keep only lines whose product type is accommodation. reservationWhere
            // is called with ghost rooms allowed and provisional bookings kept, and its T and P
            // aliases here mean the reservation's own room and room type. The result has one row
            // per transaction, ordered by reservation.
            List<DataRow> lSales = HelperClass.GetDataSetTable(HelperClass.GetDataSet2("SELECT R.ReservationID, R.DateArrival, R.DateDepart, TR.Amount, " +
                "LTRIM(ISNULL(C.Firstname, '') + ' ' + ISNULL(C.Lastname, '')) AS Guest, ISNULL(A.Name, 'Direct') AS Account, ISNULL(CN.Name, '') AS Country " +
                "FROM SdTransactions TR WITH (NOLOCK) INNER JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID = TR.ReservationID " +
                "LEFT JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID = R.ProductID LEFT JOIN SdlProductTypes T WITH (NOLOCK) ON T.ProductTypeID = P.ProductTypeID " +
                "INNER JOIN SdlProducts TP WITH (NOLOCK) ON TP.ProductID = TR.ProductID LEFT JOIN SdlProductTypes TPT WITH (NOLOCK) ON TPT.ProductTypeID = TP.ProductTypeID " +
                "LEFT JOIN SdContacts C WITH (NOLOCK) ON C.ContactID = R.ContactID LEFT JOIN SdAccounts A WITH (NOLOCK) ON A.AccountID = R.Agent_AccountID " +
                "LEFT JOIN SlCountries CN WITH (NOLOCK) ON CN.CountryID = A.CountryID " +
                "WHERE TR.Cancel_TransactionID IS NULL AND TR.DateEffective >= @StartDate AND TR.DateEffective <= @EndDate AND (R.IsConference = 0 OR TPT.IsAccommodation = 1)" +
                (lByCountry ? " AND R.Agent_AccountID IS NOT NULL" : "") + OccupancyYearly.reservationWhere(pComplimentary, true, false, pProductTypes) +
                " ORDER BY R.ReservationID", HelperClass.PeriodParams(pStartDate, pEndDate))).Rows.Cast<DataRow>().ToList();
            decimal lTotal = lSales.Sum(S => SdlData.GetDecimal(S, "Amount"));
            int lRow = lExcelView.setColumnHeaders(1, lByCountry ? new[] { "Country", pGroup, "Reservations", "Room Nights", "Amount", "%" } : new[] { pGroup, "Reservations", "Room Nights", "Amount", "%" });
            // Groups key on country and account together. Even in the booked-by report, one
            // account name with different countries therefore yields separate rows.
            foreach (var lGroup in lSales.GroupBy(S => new { Country = SdlData.GetString(S, "Country"), Account = SdlData.GetString(S, "Account") }).OrderBy(G => lByCountry ? G.Key.Country : "").ThenBy(G => G.Key.Account))
            {
                // Rows repeat once per transaction, so they are reduced to the first row of each
                // reservation before stays and nights are counted.
                List<DataRow> lStays = lGroup.GroupBy(S => SdlData.GetInt(S, "ReservationID")).Select(S => S.First()).ToList();
                decimal lAmount = lGroup.Sum(S => SdlData.GetDecimal(S, "Amount"));
                // The share is the group's amount over all sales as a percentage rounded to two
                // places, e.g. 250 of 1000 gives 25. A zero total gives 0.
                object[] lValues = { lGroup.Key.Account, lStays.Count, lStays.Sum(S => FrontDeskData.Nights(S)), lAmount, (double)(lTotal == 0 ? 0 : Math.Round(lAmount * 100 / lTotal, 2)) };
                lRow = lExcelView.setRowValues(lRow, lByCountry ? new object[] { lGroup.Key.Country }.Concat(lValues).ToArray() : lValues);
                // The pDetailed check sits in the loop condition, so without it no per-reservation
                // rows are written. Each detail row sums that reservation's amounts within the
                // group.
                for (int i = 0; pDetailed && i < lStays.Count; i++)
                {
                    DataRow lStay = lStays[i];
                    lRow = lExcelView.setRowValues(lRow, (lByCountry ? new object[] { "" } : new object[0]).Concat(new object[] { "", "Folio " + SdlData.GetInt(lStay, "ReservationID") + " " + SdlData.GetString(lStay, "Guest") + " " + SdlData.GetDate(lStay, "DateArrival").ToString("dd/MM/yyyy") +
                        " - " + SdlData.GetDate(lStay, "DateDepart").ToString("dd/MM/yyyy"), "", lGroup.Where(S => SdlData.GetInt(S, "ReservationID") == SdlData.GetInt(lStay, "ReservationID")).Sum(S => SdlData.GetDecimal(S, "Amount")) }).ToArray());
                }
            }
            // The total row carries only the grand amount, placed under the Amount column by the
            // leading blanks.
            lExcelView.setRowValues(lRow, lByCountry ? new object[] { "Total", "", "", "", lTotal } : new object[] { "Total", "", "", lTotal });
            lExcelView.setRowFontBold(lRow);
            lExcelView.adjustToContents();
            return Converter.ConvertFromExcel(lExcelView, pTitle, new List<string>()
            {
                pTitle + ". All sales (charges) transactions whose effective date falls in the period (both dates inclusive).",
                "No show transactions are included. Conference accommodation charges are included, but all other conference transactions are excluded."
            }, pStartDate, pEndDate);
        }
    }
}
