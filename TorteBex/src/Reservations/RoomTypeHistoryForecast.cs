/*
 * Builds the "History and Forecast" spreadsheet report of per-day room figures and converts it
 * into a Report. The public report method sets the date range, subtitle and footer text, creates a
 * new sheet, and calls RoomTypeHF. RoomTypeHF writes the column headers, runs the
 * HistoryForecastReport stored procedure, and writes one sheet row per returned data row, adding
 * History and Forecast labels plus Subtotal and Total rows. Both methods share the date fields,
 * the sheet and the mRow/mCol cursor. RoomTypeHF expects the report method to have created
 * mExcelView and set mRow first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClosedXML;
using ClosedXML.Excel;
using SBase;
using System.Data;
using System.Data.Common;
using SdlUtils;
using SdlUtils.Structs;
using System.Windows.Forms;
using System.Drawing;
using DatabaseHandlers.DatabaseInterface;
using DatabaseHandlers;

namespace TorteBex.Reservations
{
    /// <summary>
    /// Every call to the report method overwrites the instance fields, so an instance builds one
    /// report at a time.
    /// </summary>
    public class RoomTypeHistoryForecast
    {
        private DateTime mStartDate;
        private DateTime mEndDate;
        /// <summary>
        /// The sheet that RoomTypeHF fills. It is recreated on each report call and then handed to
        /// the converter.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// 1-based column cursor. RoomTypeHF resets it to 1 at the start of each row.
        /// </summary>
        private int mCol = 0;
        /// <summary>
        /// 1-based row cursor, always pointing at the last row written. Each new row is reached by
        /// incrementing it first.
        /// </summary>
        private int mRow = 0;

        /// <summary>
        /// pRoomType of 0 or less reports all room types. pExcludeProvisional removes both
        /// provisional columns, adds a footer note and is passed to the procedure. pInclGhost is
        /// only passed through to the procedure.
        /// </summary>
        public Report RoomTypeHistoryForecastReport(DateTime pStartDate, DateTime pEndDate, int pRoomType, bool pExcludeProvisional,bool pInclGhost)
        {
            mStartDate = pStartDate;
            mEndDate = pEndDate;
            string lReportName = "History and Forecast";
            string lRoomTypeSelected = "<All>";
            // The name lookup only runs for a positive id. Otherwise the subtitle keeps "<All>".
            if (pRoomType > 0)
            {
                lRoomTypeSelected = SdlCache.GetProductType(pRoomType).Name;
            }
            List<string> lSubTitleData = new List<string>();
            lSubTitleData.Add("Room Type - " + lRoomTypeSelected);
            List<string> lFooterData = new List<string>(); ;
            lFooterData.Add(lReportName);
            lFooterData.Add("This report selects all reservations that fall within the period selected and are related to reservations only.");
            lFooterData.Add("Both dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected.");
            if(pExcludeProvisional)
                lFooterData.Add("Provisional reservations have been excluded from the report.");

            // mRow is set to 1 here so that RoomTypeHF's first increment places the column headers
            // on row 2.
            mExcelView = new ClosedXML(lReportName);
            mRow = 1;
            mCol = 1;

            // An empty or reversed range is widened to one day. For example, a start of 10 Mar
            // 00:00 gives pEndDate 11 Mar 00:00 and mEndDate 11 Mar 23:59:59. The procedure
            // therefore receives 10 Mar to 11 Mar. When start is before end, mEndDate keeps the
            // value given.
            if (pStartDate >= pEndDate)
            {
                pEndDate = pStartDate.AddDays(1);
                this.mEndDate = pEndDate.AddDays(1).AddSeconds(-1);
            }

            int lRow = 0;
            int lCol = 0;

            // The cursor (1,1) is captured before RoomTypeHF moves it. That cell is left-aligned
            // after the sheet is filled.
            lRow = mRow;
            lCol = mCol;

            RoomTypeHF(pStartDate, pEndDate, pRoomType, pExcludeProvisional,pInclGhost);

            if (lRow > 0 && lCol > 0)
                mExcelView.setCellAlignment(lRow, lCol, HorizontalAlignment.Left);

            // The converter receives the original start date and the possibly widened pEndDate,
            // not the mEndDate used for the query.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, lReportName, lSubTitleData, lFooterData, pStartDate, pEndDate, false);
        }

        /// <summary>
        /// The query uses the mStartDate and mEndDate fields. Any exception is logged and rethrown,
        /// so no partial report reaches the converter.
        /// </summary>
        private void RoomTypeHF(DateTime pStartDate, DateTime pEndDate, int pRoomType,bool pExcludeProvisional,bool pInclGhost)
        {
            try
            {
                mExcelView.setPageOrientation(true);
                mExcelView.SetMargins(0.3, 0.3, 0.3, 0.3);

                // The header row is written one row below the current cursor, which is row 2 in
                // the normal flow.
                mCol = 1;
                mRow++;

                mExcelView.addRowToColumnHeadersRange(mRow);
                mExcelView.setRowFontBold(mRow);
                mExcelView.setColWidth(mCol, 12);
                mExcelView.setColFormatText(mCol);
                mExcelView.setColFormat(mCol, "dd/MM/yyyy ddd");
                // mCol++ inside each alignment call moves the cursor after every header. The order
                // of these blocks therefore fixes each header's column number.
                mExcelView.setCellValue(mRow, mCol, "Date"); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Left);

                mExcelView.setColWidth(mCol, 10);
                mExcelView.setCellWrapText(mRow, mCol);
                mExcelView.setCellValue(mRow, mCol, "Sold Rooms"); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Right);

                mExcelView.setColWidth(mCol, 17);
                mExcelView.setCellWrapText(mRow, mCol);
                mExcelView.setCellValue(mRow, mCol, "Out Of Service Rooms"); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Right);

                mExcelView.setColWidth(mCol, 17);
                mExcelView.setCellWrapText(mRow, mCol);
                mExcelView.setCellValue(mRow, mCol, "Available Rooms to sell"); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Right);
                
                mExcelView.setColWidth(mCol, 12);
                mExcelView.setCellWrapText(mRow, mCol);
                mExcelView.setCellValue(mRow, mCol, "Arrival Rooms"); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Right);

                mExcelView.setColWidth(mCol, 17);
                mExcelView.setCellWrapText(mRow, mCol);
                mExcelView.setCellValue(mRow, mCol, "Complimentary Rooms"); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Right);

                mExcelView.setColWidth(mCol, 12.65);
                mExcelView.setCellWrapText(mRow, mCol);
                mExcelView.setCellValue(mRow, mCol, "Single Confirmed"); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Right);

                // Provisional headers appear only when provisional reservations are kept. That
                // gives 18 headers with them and 16 without.
                if(!pExcludeProvisional)
                {
                    mExcelView.setColWidth(mCol, 14);
                    mExcelView.setCellWrapText(mRow, mCol);
                    mExcelView.setCellValue(mRow, mCol, "Single Provisional"); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Right);
                }

                mExcelView.setColWidth(mCol, 12.65);
                mExcelView.setCellWrapText(mRow, mCol);
                mExcelView.setCellValue(mRow, mCol, "Group Confirmed"); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Right);

                if (!pExcludeProvisional)
                {
                    mExcelView.setColWidth(mCol, 14);
                    mExcelView.setCellWrapText(mRow, mCol);
                    mExcelView.setCellValue(mRow, mCol, "Group Provisional"); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Right);
                }

                // Occupancy % lands in column 11 when provisional columns are shown and in column
                // 9 otherwise. The subtotal loops special-case exactly these positions.
                mExcelView.setColWidth(mCol, 10);
                mExcelView.setCellValue(mRow, mCol, "Occupancy %");
                mExcelView.setColFormat(mCol, "0.00%"); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Right);

                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mExcelView.setColWidth(mCol, 12);
                mExcelView.setCellValue(mRow, mCol, "Room Revenue"); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Right);

                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol, "Room Revenue Excl."); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Right);

                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mExcelView.setColWidth(mCol, 15);
                // Average Rate lands in column 14 or 12. These are the positions that get a
                // revenue-per-room figure in the Subtotal and Total rows.
                mExcelView.setCellValue(mRow, mCol, "Average Rate (Excl.)"); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Right);

                mExcelView.setColWidth(mCol, 13);
                mExcelView.setCellWrapText(mRow, mCol);
                mExcelView.setCellValue(mRow, mCol, "Departure Rooms"); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Center);

                mExcelView.setColWidth(mCol, 7.86);
                mExcelView.setCellWrapText(mRow, mCol);
                mExcelView.setCellValue(mRow, mCol, "Adults"); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Center);

                mExcelView.setColWidth(mCol, 7.86);
                mExcelView.setCellWrapText(mRow, mCol);
                mExcelView.setCellValue(mRow, mCol, "Children"); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Center);

                mExcelView.setColWidth(mCol, 16);
                mExcelView.setCellWrapText(mRow, mCol);
                mExcelView.setCellValue(mRow, mCol, "Adults & Children"); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Center);

                // These two cells use fixed addresses that do not depend on the cursor or on the
                // provisional flag.
                mExcelView.setCellAlignment(1, 8, HorizontalAlignment.Center);
                mExcelView.setCellAlignment(3, 8, HorizontalAlignment.Center);

                // Parameters are added to the command in list order, each as an input parameter.
                List<DBParam> lParams = new List<DBParam>();

                DBParam lParam = new DBParam();

                lParam.Name = "@StartDate";
                lParam.DBType = DbType.DateTime;
                // Only the date part is sent, so any time of day on the range ends is dropped
                // before the query.
                lParam.Value = mStartDate.Date;
                lParams.Add(lParam);

                lParam = new DBParam();
                lParam.Name = "@EndDate";
                lParam.DBType = DbType.DateTime;
                lParam.Value = mEndDate.Date;
                lParams.Add(lParam);

                lParam = new DBParam();
                lParam.Name = "@ProdTypeID";
                lParam.DBType = DbType.Int32;
                // The room type id is sent unchanged, including 0 or a negative value for all room
                // types.
                lParam.Value = pRoomType;
                lParams.Add(lParam);

                lParam = new DBParam();
                lParam.Name = "@Blocked";
                lParam.DBType = DbType.Int32;
                // @Blocked, @ProvISional and @Complimentary are sent with the same fixed values on
                // every call.
                lParam.Value = 5;
                lParams.Add(lParam);

                lParam = new DBParam();
                lParam.Name = "@ProvISional";
                lParam.DBType = DbType.Int32;
                lParam.Value = 0;
                lParams.Add(lParam);

                lParam = new DBParam();
                lParam.Name = "@ExclProvISional";
                lParam.DBType = DbType.Boolean;
                lParam.Value = pExcludeProvisional;
                lParams.Add(lParam);

                lParam = new DBParam();
                lParam.Name = "@Complimentary";
                lParam.DBType = DbType.Int32;
                lParam.Value = 1;
                lParams.Add(lParam);

                lParam = new DBParam();
                lParam.Name = "@InclGhostRooms";
                lParam.DBType = DbType.Boolean;
                lParam.Value = pInclGhost;
                lParams.Add(lParam);


                Utils.WriteLog("Parameters:", Utils.LogType.Both);
                Utils.WriteLog(lParams.ToString(), Utils.LogType.Both);

                DataSet ds;
                using (IDatabase lDB = DatabaseHandler.GetDatabaseHandler())
                {
                    // The procedure is run with a command timeout of 0. All parameters are
                    // attached before the adapter is created from the same handler.
                    lDB.CreateCommand("HistoryForecastReport", null);
                    lDB.SetCommandTimeout(0);
                    lDB.SetCommandType(CommandType.StoredProcedure);
                    foreach (DBParam item in lParams)
                    {
                        lDB.AddParameter(item.Name, item.DBType, item.Value, ParameterDirection.Input);
                    }
                    // The adapter fills a new DataSet. Each result set the procedure returns
                    // becomes a table, and every table is laid out below.
                    using (DbDataAdapter da = lDB.CreateAdapter())
                    {
                        ds = new DataSet();
                        da.Fill(ds);
                    }
                }
                Utils.WriteLog("Dataset filled succesfully:", Utils.LogType.Both);

                // Borders and the Subtotal/Total loops always span 18 columns, whichever header
                // set was written.
                int TotalColumns = 18;

                if (ds != null)
                {
                    Utils.WriteLog("rows: " + ds.Tables.Count, Utils.LogType.Both);
                    // Each table goes through the same layout logic. The row cursor carries on
                    // from the previous table.
                    foreach (DataTable dt in ds.Tables)
                    {
                        Utils.WriteLog("rows: " + dt.Rows.Count, Utils.LogType.Both);
                        Utils.WriteLog("dt is null? : " + dt, Utils.LogType.Both);


                        // Empty tables write nothing.
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            // hasF records whether the forecast section has started.
                            // forecastHeaderRow is the first row of the current section's SUM
                            // range.
                            bool hasF = false;
                            int forecastHeaderRow = 0;

                            // The plain totals cover only the current section and are reset when
                            // history switches to forecast. The Forecast-prefixed totals are never
                            // reset within a table, so they cover every row.
                            int TotalOccRooms = 0;
                            int TotalForecastOccRooms = 0;
                            decimal TotalRevenue = 0;
                            decimal TotalForecastRevenue = 0;
                            int TotalComplRooms = 0;
                            int TotalForecastComplRooms = 0;
                            int avalrooms = 0;


                            for (int i = 0; i < dt.Rows.Count; i++)
                            {
                                this.mCol = 1;
                                DataRow first_row = dt.Rows[i];
                                // Column 0 of each result row is the day the row describes.
                                DateTime d = Utils.SQLObjectGetDateTime(first_row[0]);

                                // The first row chooses the opening section. A date of today or
                                // later starts the forecast immediately; an earlier date starts a
                                // History section.
                                if (i == 0)
                                {

                                    if (d.Date >= DateTime.Now.Date)
                                    {
                                        mExcelView.setBordersThin(mRow, 1, mRow, TotalColumns, Color.Black, ClosedXML.BorderSide.Bottom);
                                        mRow++;
                                        mExcelView.setRowContentAlignment(mRow, ContentAlignment.MiddleRight);
                                        mExcelView.setCellAlignment(mRow, mCol, HorizontalAlignment.Left);
                                        mExcelView.setRowFontBold(mRow);
                                        mExcelView.setCellValue(mRow, mCol, "Forecast");
                                        // In the forecast case the label row itself starts the SUM
                                        // range. Only its column 1 holds a value, so sums over
                                        // columns 2 and up are unaffected.
                                        forecastHeaderRow = mRow;
                                        hasF = true;
                                    }
                                    else
                                    {
                                        mExcelView.setBordersThin(mRow, 1, mRow, TotalColumns, Color.Black, ClosedXML.BorderSide.Bottom);
                                        mRow++;
                                        mExcelView.setRowContentAlignment(mRow, ContentAlignment.MiddleRight);
                                        mExcelView.setCellAlignment(mRow, mCol, HorizontalAlignment.Left);
                                        mExcelView.setRowFontBold(mRow);
                                        mExcelView.setCellValue(mRow, mCol, "History");
                                        // In the history case the SUM range starts at the first
                                        // data row, just below the label.
                                        forecastHeaderRow = mRow + 1;
                                    }
                                }

                                // Each data row goes one row below the label or the previous row.
                                this.mRow++;

                                avalrooms = Utils.SQLGetObjectZeroId(first_row[6]);
                                int arrivalrooms = Utils.SQLGetObjectZeroId(first_row[12]);
                                int singconf = Utils.SQLGetObjectZeroId(first_row[5]);
                                int singProv = Utils.SQLGetObjectZeroId(first_row[11]);
                                int groupconf = Utils.SQLGetObjectZeroId(first_row[4]);
                                int singrooms = Utils.SQLGetObjectZeroId(first_row[2]);
                                int grouprooms = Utils.SQLGetObjectZeroId(first_row[3]);
                                int depthers = Utils.SQLGetObjectZeroId(first_row[7]);
                                // Both figures are reduced by result column 6. For example, column
                                // 1 = 40, column 6 = 3 and column 13 = 50 give rooms 37 and
                                // ComplRooms 47.
                                int ComplRooms = Utils.SQLGetObjectZeroId(first_row[13]) - avalrooms;
                                int rooms = Utils.SQLGetObjectZeroId(first_row[1]) - avalrooms;

                                // Each day adds the same amounts to the section totals and the
                                // whole-table totals.
                                TotalOccRooms = TotalOccRooms + rooms;
                                TotalForecastOccRooms = TotalForecastOccRooms + rooms;
                                TotalComplRooms = TotalComplRooms + ComplRooms;
                                TotalForecastComplRooms = TotalForecastComplRooms + ComplRooms;

                                // Values are placed purely by write order, so the nth value
                                // written goes into sheet column n. Adding or removing a write
                                // shifts every later column, including the fixed Subtotal
                                // positions.
                                mExcelView.setCellValue(mRow, mCol++, d);
                                mExcelView.setCellValue(mRow, mCol++, rooms);
                                mExcelView.setCellValue(mRow, mCol++, avalrooms);
                                mExcelView.setCellValue(mRow, mCol++, ComplRooms);
                                mExcelView.setCellValue(mRow, mCol++, singrooms);
                                mExcelView.setCellValue(mRow, mCol++, depthers);  
                                mExcelView.setCellValue(mRow, mCol++, groupconf);

                                // singProv is written only when provisional columns exist, keeping
                                // the row the same width as the header.
                                if(!pExcludeProvisional)
                                    mExcelView.setCellValue(mRow, mCol++, singProv);

                                decimal rate = Utils.SQLObjectGetDecimal(first_row[10]);
                                decimal thisroomrev = Utils.SQLObjectGetDecimal(first_row[14]);
                                // Revenue per room is result column 14 divided by rooms, and 0
                                // when rooms is 0 or less. For example, 1850.00 / 37 gives 50.00.
                                decimal AverageRate = rooms > 0 ? thisroomrev / rooms : (decimal)0.00;
                                // rooms divided by ComplRooms, and 0 when ComplRooms is 0 or less.
                                // For example, 37 / 47 is about 0.787.
                                decimal d1 = ComplRooms > 0 ? (decimal)rooms / (decimal)ComplRooms : (decimal)0.00;

                                TotalRevenue = TotalRevenue + thisroomrev;
                                TotalForecastRevenue = TotalForecastRevenue + thisroomrev;

                                mExcelView.setCellValue(mRow, mCol++, singconf);

                                if (!pExcludeProvisional)
                                    mExcelView.setCellValue(mRow, mCol++, arrivalrooms.ToString());

                                // These four values are written as strings. Rate, revenue and
                                // average rate are formatted to two decimals.
                                mExcelView.setCellValue(mRow, mCol++, d1.ToString());
                                mExcelView.setCellValue(mRow, mCol++, rate.ToString("0.00"));
                                mExcelView.setCellValue(mRow, mCol++, thisroomrev.ToString("0.00"));
                                mExcelView.setCellValue(mRow, mCol++, AverageRate.ToString("0.00"));
                                mExcelView.setCellValue(mRow, mCol++, grouprooms);


                                decimal adults = Utils.SQLObjectGetDecimal(first_row[8]);
                                decimal childs = Utils.SQLObjectGetDecimal(first_row[9]);
                                // Negative adult or child counts count as 0 in the combined figure
                                // only. For example, adults -1 and children 2 give 2, while the
                                // Adults cell still shows -1.
                                decimal adultschilds = (adults < 0 ? 0 : adults) + (childs < 0 ? 0 : childs);

                                mExcelView.setCellValue(mRow, mCol++, adults);
                                mExcelView.setCellValue(mRow, mCol++, childs);
                                mExcelView.setCellValue(mRow, mCol++, adultschilds);

                                // After the last row of a table that reached the forecast section,
                                // a forecast Subtotal row and a Total row are appended.
                                if (i + 1 >= dt.Rows.Count && hasF)
                                {
                                    mCol = 1;

                                    mExcelView.setBordersThin(mRow, 1, mRow, TotalColumns, Color.Black, ClosedXML.BorderSide.Bottom);
                                    mRow++;
                                    this.mExcelView.setCellAlignment(this.mRow, mCol, HorizontalAlignment.Left);
                                    this.mExcelView.setRowFontBold(this.mRow);
                                    this.mExcelView.setCellValue(mRow, mCol, "Subtotal");
                                    // Every column from 2 to 18 gets a value. The occupancy and
                                    // rate positions get ratios of the section totals, and every
                                    // other column gets a SUM from forecastHeaderRow to the row
                                    // above.
                                    for (int j = 2; j <= TotalColumns; j++)
                                    {
                                        // For example, section totals of 370 rooms and 470
                                        // complimentary rooms give 370 / 470, about 0.787. After a
                                        // history section these totals cover only the forecast
                                        // rows.
                                        if ((pExcludeProvisional && j == 9) || (!pExcludeProvisional && j == 11)) //AVERAGE OCCUPIED FORECST
                                            mExcelView.setCellValue(mRow, j, TotalComplRooms > 0 ? ((decimal)TotalOccRooms / (decimal)TotalComplRooms).ToString() : "0");
                                        else if ((pExcludeProvisional && j == 12) || (!pExcludeProvisional && j == 14)) //AVERAGE RATE FORECAST
                                            mExcelView.setCellFormula1(mRow, j, TotalOccRooms > 0 ? ((decimal)TotalRevenue / (decimal)TotalOccRooms).ToString("0.00") : "0");
                                        else                                         //OTHERS
                                            mExcelView.setCellSumFormula(mRow, j, forecastHeaderRow, j, mRow - 1, j);
                                    }

                                    mExcelView.setBordersThin(mRow, 1, mRow, TotalColumns, Color.Black, ClosedXML.BorderSide.Bottom);
                                    mRow++;

                                    mExcelView.setCellAlignment(this.mRow, mCol, HorizontalAlignment.Left);
                                    mExcelView.setRowFontBold(this.mRow);
                                    mExcelView.setCellValue(mRow, mCol, "Total");

                                    // A start before today means a history section preceded the
                                    // forecast. Its Subtotal sits three rows above
                                    // forecastHeaderRow: the history Subtotal at row S is followed
                                    // by a blank row, the Forecast label at S+2, and
                                    // forecastHeaderRow S+3. The Total adds that row to the
                                    // forecast Subtotal, and its ratios use the whole-table
                                    // totals.
                                    if (mStartDate.Date < DateTime.Now.Date)
                                    {
                                        for (int col = 2; col <= TotalColumns; col++)
                                        {
                                            if ((pExcludeProvisional && col == 9) || (!pExcludeProvisional && col == 11)) //AVERAGE OCCUPIED FULL
                                                mExcelView.setCellValue(mRow, col, TotalForecastComplRooms > 0 ? ((decimal)TotalForecastOccRooms / (decimal)TotalForecastComplRooms).ToString() : "0");
                                            else if ((pExcludeProvisional && col == 12) || (!pExcludeProvisional && col == 14)) //AVERAGE RATE FULL
                                                mExcelView.setCellFormula1(mRow, col, TotalForecastOccRooms > 0 ? (TotalForecastRevenue / (decimal)TotalForecastOccRooms).ToString("0.00") : "0");
                                            else
                                                mExcelView.setCellSumFormula1(mRow, col, "=SUM(" + this.mExcelView.getCellName(forecastHeaderRow - 3, col) + "," + this.mExcelView.getCellName(mRow - 1, col) + ")");
                                        }
                                    }
                                    else
                                    {
                                        // With no history section, each Total cell simply refers
                                        // to the Subtotal cell above it.
                                        for (int col = 2; col <= TotalColumns; col++)
                                            mExcelView.setCellSumFormula1(mRow, col, "=" + this.mExcelView.getCellName(mRow - 1, col));
                                    }
                                }

                                // While in history, the section closes at the table's last row or
                                // at the row whose next day is today or later. For example, with
                                // today 15 Mar, the row dated 14 Mar closes it.
                                if (!hasF)
                                {
                                    if (i + 1 >= dt.Rows.Count || d.Date.AddDays(1) >= DateTime.Now.Date)
                                    {
                                        mCol = 1;

                                        mExcelView.setBordersThin(mRow, 1, mRow, TotalColumns, Color.Black, ClosedXML.BorderSide.Bottom);
                                        mRow++;
                                        this.mExcelView.setCellAlignment(this.mRow, mCol, HorizontalAlignment.Left);
                                        this.mExcelView.setRowFontBold(this.mRow);
                                        this.mExcelView.setCellValue(mRow, mCol, "Subtotal");
                                        // This history Subtotal uses the same column rules as the
                                        // forecast Subtotal, summing from the first history data
                                        // row.
                                        for (int col = 2; col <= TotalColumns; col++)
                                        {
                                            if ((pExcludeProvisional && col == 9) || (!pExcludeProvisional && col == 11))
                                                mExcelView.setCellValue(mRow, col, TotalComplRooms > 0 ? ((decimal)TotalOccRooms / (decimal)TotalComplRooms).ToString() : "0");
                                            else if ((pExcludeProvisional && col == 12) || (!pExcludeProvisional && col == 14))
                                                mExcelView.setCellFormula1(mRow, col, TotalOccRooms > 0 ? ((decimal)TotalRevenue / (decimal)TotalOccRooms).ToString("0.00") : "0");
                                            else
                                                mExcelView.setCellSumFormula(mRow, col, forecastHeaderRow, col, mRow - 1, col);
                                        }

                                        // When rows remain, one blank row is left, a Forecast
                                        // label is written, and the next data row becomes the
                                        // start of the forecast SUM range. A table that ends in
                                        // history gets only this Subtotal and no Total row.
                                        if (i + 1 < dt.Rows.Count)
                                        {
                                            mRow++;
                                            mRow++;

                                            mExcelView.setCellAlignment(mRow, mCol, HorizontalAlignment.Left);
                                            mExcelView.setRowFontBold(mRow);
                                            mExcelView.setCellValue(mRow, mCol, "Forecast");

                                            hasF = true;
                                            forecastHeaderRow = mRow + 1;

                                            // Only the section totals restart. The whole-table
                                            // totals keep the history figures for the Total row.
                                            TotalOccRooms = 0;
                                            TotalComplRooms = 0;
                                            TotalRevenue = 0;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception pEx)
            {
                // The error is logged, then rethrown as a plain Exception with the same message
                // and the original exception as its inner exception.
                Utils.WriteLog(pEx, Utils.LogType.Both);
                throw new Exception(pEx.Message, pEx);
            }
        }
    }
}
