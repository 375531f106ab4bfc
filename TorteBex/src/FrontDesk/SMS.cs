/*
 * Lists the SMS messages sent in the period, oldest first, with the name of the sending user. A
 * bold row at the end gives their count. The query's columns map directly to the six headings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using TorteBex.ReportConverter;

namespace TorteBex.FrontDesk
{
    /// <summary>The SMSs sent in the period, as the log of sent messages keeps them.</summary>
    public class SMS
    {
        public Report SMSReport(DateTime pStartDate, DateTime pEndDate)
        {
            ClosedXML lExcelView = new ClosedXML("SMSs");
            // The user subquery gives an empty string when no user matches, and both ends of the
            // period are included.
            DataTable lMessages = HelperClass.GetDataSetTable(HelperClass.GetDataSet2("SELECT S.DateSent, S.Name, S.Number, S.Message, S.ReservationID, " +
                "ISNULL((SELECT U.Firstname + ' ' + U.Lastname FROM SdUsers U WITH (NOLOCK) WHERE U.UserID = S.UserID), '') AS UserName " +
                "FROM SdSMSMessages S WITH (NOLOCK) WHERE S.DateSent >= @StartDate AND S.DateSent <= @EndDate ORDER BY S.DateSent", HelperClass.PeriodParams(pStartDate, pEndDate)));
            int lRow = lExcelView.setColumnHeaders(1, "Sent", "To", "Number", "Message", "Folio", "User");
            foreach (DataRow lMessage in lMessages.Rows)
            {
                // The query's six columns match the headings in order, so each row is copied as
                // is.
                lRow = lExcelView.setRowValues(lRow, lMessage.ItemArray);
            }
            // Only the count is written, placed in the second column.
            lExcelView.setRowValues(lRow, "Total", lMessages.Rows.Count);
            lExcelView.setRowFontBold(lRow);
            lExcelView.adjustToContents();
            return Converter.ConvertFromExcel(lExcelView, "SMSs", new List<string>() { "All SMSs sent in the period chosen." }, pStartDate, pEndDate);
        }
    }
}
