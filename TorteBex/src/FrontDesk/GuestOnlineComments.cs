using System;
using System.Collections.Generic;
using System.Data;
using TorteBex.ReportConverter;

namespace TorteBex.FrontDesk
{
    /// <summary>The comments guests left on the Guest Online website in the period.</summary>
    public class GuestOnlineComments
    {
        public Report GuestOnlineCommentsReport(DateTime pStartDate, DateTime pEndDate)
        {
            ClosedXML lExcelView = new ClosedXML("Guest Online Comments");
            // Both dates inclusive. The LEFT JOIN keeps comments with no contact, whose Guest then
            // comes out empty after ISNULL and LTRIM.
            DataTable lComments = HelperClass.GetDataSetTable(HelperClass.GetDataSet2("SELECT G.DateCreated, G.ReservationID, LTRIM(ISNULL(C.Firstname, '') + ' ' + ISNULL(C.Lastname, '')) AS Guest, G.Comment " +
                "FROM SdGuestOnlineComments G WITH (NOLOCK) LEFT JOIN SdContacts C WITH (NOLOCK) ON C.ContactID = G.ContactID " +
                "WHERE G.DateCreated >= @StartDate AND G.DateCreated <= @EndDate AND G.IsActive = 1 ORDER BY G.DateCreated", HelperClass.PeriodParams(pStartDate, pEndDate)));
            int lRow = lExcelView.setColumnHeaders(1, "Date", "Folio", "Guest", "Comment");
            foreach (DataRow lComment in lComments.Rows)
            {
                // ItemArray follows the SELECT's column order, so the query must keep matching the
                // four headings.
                lRow = lExcelView.setRowValues(lRow, lComment.ItemArray);
            }
            lExcelView.adjustToContents();
            return Converter.ConvertFromExcel(lExcelView, "Guest Online Comments", new List<string>() { "All comments made by guests on the 'Guest Online' website." }, pStartDate, pEndDate);
        }
    }
}
