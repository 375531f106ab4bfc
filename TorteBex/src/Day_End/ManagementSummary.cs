/*
 * Reports a single day-end. It reuses ManagementByDepartmentNew with that recon as the whole range
 * and no bank dates, then writes one line per department, the payments by name with one amount
 * each, and room figures for the recon's date. Occupancy divides the rooms occupied on that night
 * by the active accommodation rooms. The average income divides the accommodation charges,
 * including tax, by the rooms occupied.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SdlUtils;
using SdlUtils.Enums;
using TorteBex.ReportConverter;
using TorteBex.Transactions;

namespace TorteBex.Day_End
{
    /// <summary>
    /// The management summary of a day-end: its departments' totals (as Manage by Department splits them), its payments by type,
    /// and the rooms of its day: available, occupied, the occupancy and the average income of a room occupied.
    /// </summary>
    public class ManagementSummary
    {
        public Report GetManagementBySummaryReport(string pReconID)
        {
            // Convert.ToInt32 throws on a non-numeric pReconID, and that exception is not caught
            // here.
            int lReconID = Convert.ToInt32(pReconID);
            ManagementByDepartmentNew lDepartments = new ManagementByDepartmentNew(lReconID, lReconID, true, false);
            List<DataRow> lRows = lDepartments.Load();
            DataTable lRecon = SdlData.GetTable("SELECT SalesReconDate FROM SdSalesRecon WITH (NOLOCK) WHERE SalesReconID = " + lReconID);
            // If no such recon exists, today's date is used. The time part is dropped so the night
            // comparison below works on whole days.
            DateTime lDate = lRecon.Rows.Count == 0 ? DateTime.Today : SdlData.GetDate(lRecon.Rows[0], "SalesReconDate").Date;

            ClosedXML lExcelView = new ClosedXML("Management Summary");
            for (int c = 2; c <= 4; c++)
            {
                lExcelView.setColFormat(c, lExcelView.getCurrencyFormat());
            }
            // Unlike Manage by Department, each department is a single line here, with no
            // breakdown by category.
            int lRow = UserSelected.Lines(lExcelView, 1, "Departments", lRows.Where(R => UserSelected.Kind(R) < 3).GroupBy(ManagementByDepartmentNew.Department).OrderBy(G => G.Key, StringComparer.Ordinal)
                                                                           .Select(G => new KeyValuePair<string, decimal[]>(G.Key, ManagementByDepartmentNew.Amounts(G))), "Amount Excl", "Tax", "Amount Incl");
            // Payments show only the full amount, so this part has one value column.
            lRow = UserSelected.Lines(lExcelView, lRow, "Payments", lRows.Where(R => UserSelected.Kind(R) == 3).GroupBy(SdlData.ItemName).OrderBy(G => G.Key, StringComparer.Ordinal)
                                                                     .Select(G => new KeyValuePair<string, decimal[]>(G.Key, new[] { G.Sum(R => SdlData.GetDecimal(R, "Amount")) })), "Amount");

            string lNight = DatabaseHandlers.DatabaseHandler.SQLDate(lDate);
            // This counts active products whose type is accommodation.
            int lRooms = Convert.ToInt32(SdlData.GetTable("SELECT COUNT(*) AS Rooms FROM SdlProducts P WITH (NOLOCK) INNER JOIN SdlProductTypes PT WITH (NOLOCK) ON PT.ProductTypeID = P.ProductTypeID " +
                                                          "WHERE P.IsActive = 1 AND PT.IsAccommodation = 1").Rows[0]["Rooms"]);
            // A room counts as occupied when a checked-in or checked-out reservation covers the
            // night: it arrived on or before the date and departs after it. DISTINCT counts a room
            // once even if it has several reservations that night.
            int lOccupied = Convert.ToInt32(SdlData.GetTable("SELECT COUNT(DISTINCT R.ProductID) AS Rooms FROM SdReservations R WITH (NOLOCK) INNER JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID = R.ProductID " +
                                                             "INNER JOIN SdlProductTypes PT WITH (NOLOCK) ON PT.ProductTypeID = P.ProductTypeID WHERE PT.IsAccommodation = 1 AND R.DateArrival <= " + lNight + " AND R.DateDepart > " + lNight +
                                                             " AND R.ReservationStatusID IN (" + (int)ResStatus.CheckedIn + "," + (int)ResStatus.CheckedOut + ")").Rows[0]["Rooms"]);
            // Only Kind 0 rows in the Accommodation department count as accommodation income, and
            // the amounts include tax.
            decimal lAccommodation = lRows.Where(R => UserSelected.Kind(R) == 0 && ManagementByDepartmentNew.Department(R) == "Accommodation").Sum(R => SdlData.GetDecimal(R, "Amount"));
            lExcelView.setColumnHeaders(lRow++, "Rooms", "Value");
            lExcelView.setRowValues(lRow++, "Rooms Available", lRooms);
            lExcelView.setRowValues(lRow++, "Rooms Occupied", lOccupied);
            // For example, 30 occupied of 40 rooms gives 75.00. With no rooms the figure is 0
            // instead of a division by zero.
            lExcelView.setRowValues(lRow++, "Occupancy %", lRooms == 0 ? 0 : Math.Round(lOccupied * 100m / lRooms, 2));
            // For example, 4500 of accommodation income over 30 occupied rooms gives 150.00.
            lExcelView.setRowValues(lRow++, "Average Room Income", lOccupied == 0 ? 0 : Math.Round(lAccommodation / lOccupied, 2));
            lExcelView.adjustToContents();
            return Converter.ConvertFromExcel(lExcelView, "Management Summary - Day-end No: " + lReconID, new List<string>(), lDate, lDate);
        }
    }
}
