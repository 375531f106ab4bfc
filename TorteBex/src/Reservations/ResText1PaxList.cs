/*
 * Writes a day-by-day sheet of the reservations ActivitySchedule.Staying returns for each day, one
 * row each with room, guest, adults, children, pax and market category, followed by a pax total
 * per day. The sheet is then converted into a Report. The label of the market category column
 * comes from the venue's first reservation text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SdlUtils;
using TorteBex.ReportConverter;

namespace TorteBex.Reservations
{
    public class ResText1PaxList
    {
        /// <summary>Day by day, the reservations staying that night: room, guest, pax and the venue's first reservation text (the reservation's market category), with the day's pax.</summary>
        public Report ResText1PaxListReport(DateTime pStartDate, DateTime pEndDate)
        {
            // A blank venue text falls back to "Market Category" for both the title and the last
            // column heading.
            string lText = SdlCache.ActiveVenue.ReservationText1.Trim().Length > 0 ? SdlCache.ActiveVenue.ReservationText1.Trim() : "Market Category";
            string lTitle = lText + " Pax List";
            List<string> lDescription = new List<string>()
            {
                "Generates a day by day overview of reservations between the user specified dates. Included are the reserved rooms, the names of the guests as well as the pax."
            };
            ClosedXML lExcelView = new ClosedXML(lTitle);
            int lRow = 1;
            // Row 1 holds the headings; day blocks start on row 2.
            lExcelView.setColumnHeaders(lRow++, "Date", "Room", "Guest", "Adults", "Children", "Pax", lText);
            // Both ends are whole days and inclusive, so the 1st to the 3rd gives three blocks; an
            // end before the start gives headings only.
            for (DateTime lDay = pStartDate.Date; lDay <= pEndDate.Date; lDay = lDay.AddDays(1))
            {
                lExcelView.setRowFontBold(lRow);
                lExcelView.setCellValue(lRow, 1, lDay);
                // The date cell shows the weekday too, such as "dd/MM/yyyy ddd".
                lExcelView.setCellFormat(lRow++, 1, "dd/MM/yyyy ddd");
                int lPax = 0;
                foreach (DataRow lReservation in ActivitySchedule.Staying(lDay, "").Rows)
                {
                    lPax += SdlData.GetInt(lReservation, "Pax");
                    // The leading null leaves the Date column empty on reservation rows, so the
                    // date appears only on the day's bold row.
                    lExcelView.setRowValues(lRow++, null, SdhProducts.GetProductName(SdlData.GetInt(lReservation, "ProductID")), SdhReservation.GetGuestName(SdlData.GetInt(lReservation, "ReservationID")),
                        SdlData.GetInt(lReservation, "Adults"), SdlData.GetInt(lReservation, "Children"), SdlData.GetInt(lReservation, "Pax"), SdlData.GetString(lReservation, "MarketCategory"));
                }
                lExcelView.setRowFontBold(lRow);
                // The total sits under the Guest column and the sum under Pax, counting only that
                // day's rows.
                lExcelView.setRowValues(lRow, null, null, "Total Pax :", null, null, lPax);
                // Skipping two rows leaves one blank row between day blocks.
                lRow += 2;
            }
            lExcelView.adjustToContents();
            return Converter.ConvertFromExcel(lExcelView, lTitle, lDescription, pStartDate, pEndDate);
        }
    }
}
