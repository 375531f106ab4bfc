/*
 * Forecasts revenue for the reservations arriving in a period and provides two helpers that
 * CashFlowForecast reuses. Reservations builds the reservation SQL for the active venue from a
 * caller's extra WHERE text. Value prices a reservation's nights from the month rate tables and
 * caches each loaded month in a dictionary the caller owns. RevenueForecastReport combines the two
 * with one query of uncancelled transactions, sorts them by kind through UserSelected.Kind, and
 * writes a row per reservation plus a totals row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SdlUtils;
using SdlUtils.Enums;
using SdlUtils.Structs;
using TorteBex.ReportConverter;
using TorteBex.Transactions;

namespace TorteBex.Revenue
{
    /// <summary>
    /// The revenue forecast of the reservations arriving in a period: each stay's value at its rate (the rate table of its rate
    /// name, else the venue's default), beside the accommodation, extras, expenses, levies and payments recorded on it.
    /// </summary>
    public class Forecast
    {
        public Report RevenueForecastReport(DateTime pStartDate, DateTime pEndDate, bool pComplimentary, List<TypeStruct> pProductTypes)
        {
            // With pComplimentary false, reservations whose type is complimentary are dropped. The
            // product-type filter uses P, the room that Reservations joins.
            string lSQL = Reservations(" AND ISNULL(R.ReservationStatusID, 0) <> " + (int)ResStatus.Cancelled + UserSelected.Period("R.DateArrival", pStartDate, pEndDate) +
                                       (pComplimentary ? "" : " AND ISNULL(R.ReservationTypeID, 0) NOT IN (SELECT RT.ReservationTypeID FROM SdlReservationTypes RT WITH (NOLOCK) WHERE RT.IsComplimentary = 1)") +
                                       (pProductTypes != null && pProductTypes.Count > 0 ? " AND P.ProductTypeID IN (" + String.Join(",", pProductTypes.Select(T => T.TypeID.ToString()).ToArray()) + ")" : ""));
            List<DataRow> lReservations = SdlData.GetTable(lSQL).Rows.Cast<DataRow>().ToList();
            // One query fetches the lines of all reservations arriving in the period, grouped into
            // a lookup by reservation. A reservation with no lines gets an empty sequence from the
            // lookup, so all its sums come to 0.
            ILookup<int, DataRow> lTransactions = SdlData.GetTable("SELECT T.ReservationID, T.ProductID, T.LevyID, T.ExpenseTypeID, T.PaymentTypeID, T.Amount, CASE WHEN PT.IsAccommodation = 1 THEN 1 ELSE 0 END AS IsAccommodation " +
                                                                   "FROM SdTransactions T WITH (NOLOCK) LEFT JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID = T.ProductID LEFT JOIN SdlProductTypes PT WITH (NOLOCK) ON PT.ProductTypeID = P.ProductTypeID " +
                                                                   "WHERE T.Cancel_TransactionID IS NULL AND T.ReservationID IN (SELECT R.ReservationID FROM SdReservations R WITH (NOLOCK) WHERE 1 = 1" +
                                                                   UserSelected.Period("R.DateArrival", pStartDate, pEndDate) + ")").Rows.Cast<DataRow>().ToLookup(R => SdlData.GetInt(R, "ReservationID"));

            ClosedXML lExcelView = new ClosedXML("Revenue Forecast");
            lExcelView.setColumnHeaders(1, "Folio", "Guest", "Room", "Arrival", "Departure", "Nights", "Forecast", "Accommodation", "Extras", "Expenses", "Levies", "Payments");
            lExcelView.setColFormat(4, "dd/MM/yyyy");
            lExcelView.setColFormat(5, "dd/MM/yyyy");
            for (int c = 7; c <= 12; c++)
            {
                lExcelView.setColFormat(c, lExcelView.getCurrencyFormat());
            }
            int lRow = 2;
            decimal[] lTotal = new decimal[6];
            // This cache is shared across all reservations of the report and keyed by rate name,
            // year and month.
            Dictionary<string, SdhMonthRates> lRates = new Dictionary<string, SdhMonthRates>();
            foreach (DataRow lReservation in lReservations)
            {
                int lID = SdlData.GetInt(lReservation, "ReservationID");
                DateTime lArrival = SdlData.GetDate(lReservation, "DateArrival"), lDeparture = SdlData.GetDate(lReservation, "DateDepart");
                IEnumerable<DataRow> lLines = lTransactions[lID];
                // The order matches columns 7 to 12. It is the forecast, then the kind 0 lines
                // split into accommodation and the rest, then kind 2 under Expenses, kind 1 under
                // Levies and kind 3 under Payments.
                decimal[] lAmounts =
                {
                    Value(lReservation, DateTime.MinValue, DateTime.MaxValue, lRates),
                    lLines.Where(T => UserSelected.Kind(T) == 0 && SdlData.GetBool(T, "IsAccommodation")).Sum(T => SdlData.GetDecimal(T, "Amount")),
                    lLines.Where(T => UserSelected.Kind(T) == 0 && !SdlData.GetBool(T, "IsAccommodation")).Sum(T => SdlData.GetDecimal(T, "Amount")),
                    lLines.Where(T => UserSelected.Kind(T) == 2).Sum(T => SdlData.GetDecimal(T, "Amount")),
                    lLines.Where(T => UserSelected.Kind(T) == 1).Sum(T => SdlData.GetDecimal(T, "Amount")),
                    lLines.Where(T => UserSelected.Kind(T) == 3).Sum(T => SdlData.GetDecimal(T, "Amount"))
                };
                // Nights counts the calendar days between the two dates and ignores their times.
                lExcelView.setRowValues(lRow, lID, SdhReservation.GetGuestName(lID), SdhProducts.GetProductName(SdlData.GetInt(lReservation, "ProductID")), lArrival, lDeparture, (lDeparture.Date - lArrival.Date).Days);
                for (int i = 0; i < 6; i++)
                {
                    lExcelView.setCellValue(lRow, 7 + i, lAmounts[i]);
                    lTotal[i] += lAmounts[i];
                }
                lRow++;
            }
            // The totals go after one blank row below the last reservation, starting in the
            // Forecast column.
            UserSelected.Total(lExcelView, lRow + 1, 7, "Total", lTotal);
            lExcelView.adjustToContents();
            return Converter.ConvertFromExcel(lExcelView, "Revenue Forecast", new List<string>() { "A forecast of the reservations arriving within the period selected (both dates inclusive) at the rate of each, with the transactions recorded on them." },
                                              pStartDate, pEndDate);
        }

        /// <summary>The SQL of the reservations (R, with their room P) that pWhere selects, by arrival and folio.</summary>
        internal static string Reservations(string pWhere)
        {
            // Adults and children come back as 0 where they are null, so Value multiplies them
            // without checks. pWhere must begin with AND, because it follows the venue condition.
            // The LEFT JOIN keeps reservations whose room has no product row.
            return "SELECT R.ReservationID, R.ProductID, R.RateNameID, R.ReservationStatusID, R.DateArrival, R.DateDepart, ISNULL(R.Adults, 0) AS Adults, ISNULL(R.Child1, 0) AS Child1, ISNULL(R.Child2, 0) AS Child2, " +
                   "ISNULL(R.Child3, 0) AS Child3 FROM SdReservations R WITH (NOLOCK) LEFT JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID = R.ProductID WHERE R.VenueID = " + SdlCache.ActiveVenue.VenueID +
                   pWhere + " ORDER BY R.DateArrival, R.ReservationID";
        }

        /// <summary>
        /// The value of a reservation's nights from pFrom to before pTo at its rate: per night the room's price (its room type's
        /// where the room has none), per person for the adults and children where the rate charges so.
        /// </summary>
        internal static decimal Value(DataRow pReservation, DateTime pFrom, DateTime pTo, Dictionary<string, SdhMonthRates> pRates)
        {
            // A RateNameID of 0 or less falls back to the venue's default rate name.
            int lRateNameID = SdlData.GetInt(pReservation, "RateNameID") > 0 ? SdlData.GetInt(pReservation, "RateNameID") : SdlCache.ActiveVenue.DefaultRateNameID;
            int lRoom = SdlData.GetInt(pReservation, "ProductID"), lType = SdlCache.GetProductTypeID(lRoom);
            DateTime lArrival = SdlData.GetDate(pReservation, "DateArrival").Date, lDeparture = SdlData.GetDate(pReservation, "DateDepart").Date;
            decimal lValue = 0;
            // Nights start at the later of arrival and pFrom and stop before both departure and
            // pTo, so the departure night is never charged. For example, arriving on the 10th and
            // departing on the 13th over the full range prices nights 10, 11 and 12.
            for (DateTime lNight = lArrival > pFrom ? lArrival : pFrom.Date; lNight < lDeparture && lNight < pTo; lNight = lNight.AddDays(1))
            {
                // There is one cache entry per rate name and calendar month, so a stay across a
                // month end loads both months.
                string lKey = lRateNameID + "/" + lNight.Year + "/" + lNight.Month;
                SdhMonthRates lRates;
                if (!pRates.TryGetValue(lKey, out lRates))
                {
                    lRates = new SdhMonthRates();
                    lRates.Load(lRateNameID, lNight.Month, lNight.Year);
                    pRates[lKey] = lRates;
                }
                // A rate row for the room itself wins; otherwise a row with no product for the
                // room's type is used. When neither exists, the night adds nothing.
                SdhMonthRates.kRateVals lVals = lRates.mRateVals.FirstOrDefault(V => V.mProductID == lRoom) ?? lRates.mRateVals.FirstOrDefault(V => V.mProductID <= 0 && V.mProductTypeID == lType);
                // The day arrays are indexed by day of month, counting from 0.
                int d = lNight.Day - 1;
                if (lVals != null)
                {
                    // A per-person rate multiplies each age band's price by its count; for
                    // example, 2 adults at 500 and one Child1 at 250 give 1250. Any other rate
                    // type adds the unit price for that day.
                    lValue += lVals.mRateType == (int)RateTypeConsts.PER_PERSON
                        ? lVals.mAdultpp[d] * SdlData.GetInt(pReservation, "Adults") + lVals.mChild1pp[d] * SdlData.GetInt(pReservation, "Child1") +
                          lVals.mChild2pp[d] * SdlData.GetInt(pReservation, "Child2") + lVals.mChild3pp[d] * SdlData.GetInt(pReservation, "Child3")
                        : lVals.mUnit[d];
                }
            }
            return lValue;
        }
    }
}
