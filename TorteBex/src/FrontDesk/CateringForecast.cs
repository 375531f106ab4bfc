/*
 * Takes the meal-plan charges from MealPlan.mealsByDate and writes one row per day of the period
 * with the summed quantity of each meal category, then a Total row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SdlUtils;
using TorteBex.ReportConverter;

namespace TorteBex.FrontDesk
{
    /// <summary>The meals to prepare each day of the period: the quantities of the meal-plan charges per meal category.</summary>
    public class CateringForecast
    {
        public Report CateringForecastReport(DateTime pStartDate, DateTime pEndDate)
        {
            ClosedXML lExcelView = new ClosedXML("Catering Forecast");
            List<DataRow> lMeals = MealPlan.mealsByDate(pStartDate, pEndDate).Rows.Cast<DataRow>().ToList();
            // Columns are only the categories found in the charges, sorted by name; a category
            // without charges has no column.
            List<string> lCategories = lMeals.Select(M => SdlData.GetString(M, "MealCategory")).Distinct().OrderBy(C => C).ToList();
            int lRow = lExcelView.setColumnHeaders(1, new[] { "Date" }.Concat(lCategories).ToArray());
            // Every day gets a row, with zeros where nothing is charged.
            for (DateTime lDate = pStartDate.Date; lDate <= pEndDate.Date; lDate = lDate.AddDays(1))
            {
                lRow = lExcelView.setRowValues(lRow, new object[] { lDate }.Concat(lCategories.Select(C => (object)lMeals
                    .Where(M => SdlData.GetDate(M, "DateEffective").Date == lDate && SdlData.GetString(M, "MealCategory") == C).Sum(M => SdlData.GetInt(M, "Quantity")))).ToArray());
            }
            // The total sums every fetched charge per category rather than the daily rows.
            lExcelView.setRowValues(lRow, new object[] { "Total" }.Concat(lCategories.Select(C => (object)lMeals.Where(M => SdlData.GetString(M, "MealCategory") == C).Sum(M => SdlData.GetInt(M, "Quantity")))).ToArray());
            lExcelView.setRowFontBold(lRow);
            lExcelView.adjustToContents();
            return Converter.ConvertFromExcel(lExcelView, "Catering Forecast", new List<string>() { "The quantities of the meal-plan products charged for each day, per meal category." }, pStartDate, pEndDate);
        }
    }
}
