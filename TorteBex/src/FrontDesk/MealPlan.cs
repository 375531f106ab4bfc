/*
 * Reads the meal-plan charges of reservations, which are transactions whose product belongs to a
 * meal category, and turns them into Excel-based reports. meals builds the single query and the
 * other methods only add a WHERE condition and its parameters. MealPlanReport lists the charges
 * one by one or summed per day, category and product, and ends with a bold grand total.
 * MealPlanReportCustomLayout1 gives one row per reservation with a column per meal category found.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SdlUtils;
using SdlUtils.Structs;
using TorteBex.ReportConverter;

namespace TorteBex.FrontDesk
{
    /// <summary>The meal-plan products (products of a meal category) charged to reservations, by the transaction's effective date.</summary>
    public class MealPlan
    {
        /// <summary>The meal-plan charges (not cancelled) matching pWhere (T the transaction, R its reservation), in order of date and room.</summary>
        internal static DataTable meals(string pWhere, List<DBParam> pParams)
        {
            // pWhere is appended after "AND", so it must be a complete condition and can't be
            // empty. The inner joins drop any transaction without a meal-category product or a
            // reservation. Children is the sum of the three child columns.
            return HelperClass.GetDataSetTable(HelperClass.GetDataSet2("SELECT T.TransactionID, T.DateEffective, T.ReservationID, T.Quantity, P.Name AS Product, M.MealCategoryID, M.Name AS MealCategory, " +
                "ISNULL(RP.Name, '') AS Room, LTRIM(ISNULL(C.Firstname, '') + ' ' + ISNULL(C.Lastname, '')) AS Guest, R.DateArrival, R.DateDepart, R.Adults, R.Child1 + R.Child2 + R.Child3 AS Children " +
                "FROM SdTransactions T WITH (NOLOCK) INNER JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID = T.ProductID " +
                "INNER JOIN SdlMealCategories M WITH (NOLOCK) ON M.MealCategoryID = P.MealCategoryID " +
                "INNER JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID = T.ReservationID " +
                "LEFT JOIN SdlProducts RP WITH (NOLOCK) ON RP.ProductID = R.ProductID LEFT JOIN SdContacts C WITH (NOLOCK) ON C.ContactID = R.ContactID " +
                "WHERE T.Cancel_TransactionID IS NULL AND " + pWhere + " ORDER BY T.DateEffective, RP.Name, T.TransactionID", pParams));
        }

        internal static DataTable mealsByDate(DateTime pStartDate, DateTime pEndDate)
        {
            // Both ends of the period are included, compared against the transaction's effective
            // date.
            return meals("T.DateEffective >= @StartDate AND T.DateEffective <= @EndDate", HelperClass.PeriodParams(pStartDate, pEndDate));
        }

        public Report MealPlanReport(DateTime pStartDate, DateTime pEndDate, bool pDetailed)
        {
            ClosedXML lExcelView = new ClosedXML("Meal Plan");
            // Rows arrive ordered by date, then room, then transaction, so the detailed list and
            // the groups follow that order.
            List<DataRow> lMeals = mealsByDate(pStartDate, pEndDate).Rows.Cast<DataRow>().ToList();
            int lRow;
            if (pDetailed)
            {
                lRow = lExcelView.setColumnHeaders(1, "Date", "Folio", "Room", "Guest", "Meal Category", "Product", "Quantity");
                foreach (DataRow lMeal in lMeals)
                {
                    // Only the date part of the effective date is shown, so charges made at
                    // different times on one day show the same date.
                    lRow = lExcelView.setRowValues(lRow, SdlData.GetDate(lMeal, "DateEffective").Date, lMeal["ReservationID"], lMeal["Room"], lMeal["Guest"], lMeal["MealCategory"], lMeal["Product"], lMeal["Quantity"]);
                }
            }
            else
            {
                lRow = lExcelView.setColumnHeaders(1, "Date", "Meal Category", "Product", "Quantity");
                // Groups by day, category and product. For example, Breakfast on one day charged
                // twice, with quantities 2 and 3, gives one row with 5.
                foreach (var lGroup in lMeals.GroupBy(M => new { Date = SdlData.GetDate(M, "DateEffective").Date, Category = SdlData.GetString(M, "MealCategory"), Product = SdlData.GetString(M, "Product") }))
                {
                    lRow = lExcelView.setRowValues(lRow, lGroup.Key.Date, lGroup.Key.Category, lGroup.Key.Product, lGroup.Sum(M => SdlData.GetInt(M, "Quantity")));
                }
            }
            // The total row is padded with blanks so its quantity sum falls under Quantity. The
            // detailed layout has 7 columns ("Total", 5 blanks, sum) and the summary has 4
            // ("Total", 2 blanks, sum).
            lExcelView.setRowValues(lRow, new object[] { "Total" }.Concat(Enumerable.Repeat((object)"", pDetailed ? 5 : 2)).Concat(new object[] { lMeals.Sum(M => SdlData.GetInt(M, "Quantity")) }).ToArray());
            lExcelView.setRowFontBold(lRow);
            lExcelView.adjustToContents();
            return Converter.ConvertFromExcel(lExcelView, "Meal Plan", new List<string>() { "The meal-plan products charged to reservations, by meal category, in order of the transaction's effective date." }, pStartDate, pEndDate);
        }

        /// <summary>
        /// One row a reservation with its meals per meal category: the meals charged in the period (pTranDate), or all
        /// the meals of the reservations staying in the period (pResDate).
        /// </summary>
        public Report MealPlanReportCustomLayout1(DateTime pStartDate, DateTime pEndDate, bool pTranDate, bool pResDate)
        {
            ClosedXML lExcelView = new ClosedXML("Meal Plan");
            // The rows are chosen by stay only when pResDate is set and pTranDate isn't. A stay is
            // included if it overlaps the period (it arrives by the end and departs on or after
            // the start). Otherwise the rows are chosen by the transaction's effective date.
            DataTable lTable = pResDate && !pTranDate
                ? meals("R.DateArrival <= @EndDate AND R.DateDepart >= @StartDate", HelperClass.PeriodParams(pStartDate, pEndDate))
                : mealsByDate(pStartDate, pEndDate);
            List<DataRow> lMeals = lTable.Rows.Cast<DataRow>().ToList();
            // The distinct categories, sorted by name, become the trailing columns, so the number
            // of columns depends on the data.
            List<string> lCategories = lMeals.Select(M => SdlData.GetString(M, "MealCategory")).Distinct().OrderBy(C => C).ToList();
            int lRow = lExcelView.setColumnHeaders(1, new[] { "Folio", "Room", "Guest", "Adults", "Children", "Arrival", "Departure" }.Concat(lCategories).ToArray());
            // One row per reservation, in the order that reservation first appears in the
            // date-ordered rows.
            foreach (var lStay in lMeals.GroupBy(M => SdlData.GetInt(M, "ReservationID")))
            {
                // The reservation's details are the same on each of its rows, so they are taken
                // from the first one.
                DataRow lFirst = lStay.First();
                // For each category column, sums the quantities of that category. A category with
                // no meals in this stay gives 0.
                lRow = lExcelView.setRowValues(lRow, new object[] { lStay.Key, lFirst["Room"], lFirst["Guest"], lFirst["Adults"], lFirst["Children"], SdlData.GetDate(lFirst, "DateArrival"), SdlData.GetDate(lFirst, "DateDepart") }
                    .Concat(lCategories.Select(C => (object)lStay.Where(M => SdlData.GetString(M, "MealCategory") == C).Sum(M => SdlData.GetInt(M, "Quantity")))).ToArray());
            }
            lExcelView.adjustToContents();
            return Converter.ConvertFromExcel(lExcelView, "Meal Plan - Custom Layout 1", new List<string>() { "The meals of each reservation per meal category, selected by " + (pResDate && !pTranDate ? "the reservation's stay." : "the transaction's effective date.") }, pStartDate, pEndDate);
        }
    }
}
