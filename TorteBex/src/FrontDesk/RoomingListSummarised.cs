/*
 * Builds a one-day rooming list in which each reservation's row shows the meal plan charged that
 * day. The meals are read first and turned into a lookup from reservation to text.
 * DetailedHouseKeeping.writeDay then writes the rows, using the lookup for the last column. The
 * result is a Report for that single day.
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
    /// <summary>The arrivals, stay overs and departures of a day with the meal plan charged to each reservation that day.</summary>
    public class RoomingListSummarised
    {
        public Report RoomingListSummarisedReport(DateTime pStartDate, List<TypeStruct> pProductTypes)
        {
            ClosedXML lExcelView = new ClosedXML("Rooming List Summarised");
            // Gives, per reservation, each product with its summed quantity that day. For example,
            // two Breakfast charges of 1 each give "Breakfast x 2", and several products are
            // joined with commas.
            Dictionary<int, string> lMealPlans = MealPlan.mealsByDate(pStartDate, pStartDate).Rows.Cast<DataRow>().GroupBy(M => SdlData.GetInt(M, "ReservationID"))
                .ToDictionary(G => G.Key, G => String.Join(", ", G.GroupBy(M => SdlData.GetString(M, "Product")).Select(P => P.Key + " x " + P.Sum(M => SdlData.GetInt(M, "Quantity")))));
            // Sets a different flag pattern than the other rooming lists, so which parts are
            // written differs.
            DetailedHouseKeeping.writeDay(lExcelView, 1, pStartDate, true, true, true, false, true, pProductTypes,
                new[] { "Room", "Guest", "Adults", "Children", "Arrival", "Departure", "Meal Plan" },
                R => new object[] { R["Room"], R["Guest"], R["Adults"], R["Children"], SdlData.GetDate(R, "DateArrival"), SdlData.GetDate(R, "DateDepart"),
                    lMealPlans.ContainsKey(SdlData.GetInt(R, "ReservationID")) ? lMealPlans[SdlData.GetInt(R, "ReservationID")] : "" });
            lExcelView.adjustToContents();
            // The date in the description is formatted day/month/year.
            return Converter.ConvertFromExcel(lExcelView, "Rooming List Summarised", new List<string>() { "The arrivals, departures and stay overs of " + pStartDate.ToString("dd/MM/yyyy") + " with the meal plan of each reservation." }, pStartDate, pStartDate);
        }
    }
}
