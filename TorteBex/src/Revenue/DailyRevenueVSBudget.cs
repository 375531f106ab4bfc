/*
 * Builds the "Daily Revenue vs Budget by Revenue Centre" spreadsheet for one chosen day-end (a
 * SalesReconID in SdSalesRecon) and returns it as a Report. It shows the day, month-to-date and
 * year-to-date in columns 2, 3 and 4. printRevenueVSBudget loads the day-ends, runs the
 * DailyRevenue stored procedure three times (one ID range per column), then writes the row labels
 * and the sections built from inline SQL (other accommodation, covers, meal or revenue-centre
 * revenue, levies). It then calls packDataPeriod once per column to fill the rows it reserved for
 * statistics, budgets and grand totals. The write position lives in the shared mRow/mCol fields,
 * so the label pass and packDataPeriod must lay out the same rows in the same order.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Data;
using System.Linq;
using SBase;
using System.Windows.Forms.VisualStyles;
using System.Windows.Forms;
using SdlUtils;
using TorteBex.ReportConverter;
using System.Globalization;
using DatabaseHandlers;
using System.Text;
using SdlUtils.Structs;

namespace TorteBex.Revenue
{
    /// <summary>
    /// Report builder that holds the workbook and the day-end list between its helper calls. An
    /// instance keeps state (mExcelView, mDayEnds, mRow, mCol) across calls, so one instance should
    /// not build two reports at the same time.
    /// </summary>
    public class DailyRevenueVSBudget
    {
        #region structures

        /// <summary>
        /// Options the caller passes to printRevenueVSBudget. The flags decide which optional rows
        /// are written. Because this is a struct passed by value, the DayEndDate that
        /// printRevenueVSBudget sets is seen only by that call and the packDataPeriod calls it
        /// makes.
        /// </summary>
        public struct DailyRevenueDetails
        {
            /// <summary>
            /// SalesReconID of the day-end to report on. getSelectedDayEnd uses First on it, so an
            /// ID missing from a non-empty loaded list throws InvalidOperationException.
            /// </summary>
            public int ReconID;
            /// <summary>
            /// Adds the complimentary rooms and complimentary guests rows, in both the label pass
            /// and packDataPeriod.
            /// </summary>
            public bool IncludeComp;
            /// <summary>
            /// Adds the ghost/house rooms and ghost/house guests rows, in both passes at matching
            /// positions.
            /// </summary>
            public bool IncludeGhost;
            /// <summary>
            /// Adds the "Hourly Accommodation" block of seven rows; packDataPeriod then reads
            /// Data[20] to Data[25] for it.
            /// </summary>
            public bool IncludeHourly;
            public bool VatIncl;
            public bool PackagesOnly;
            /// <summary>
            /// When true, POS revenue is grouped by GL code and then meal period (Tables[2]). When
            /// false, it is grouped by revenue centre with budgets (Tables[3]).
            /// </summary>
            public bool SplitGL;
            public bool checkBoxBL;
            /// <summary>
            /// Ignored on input: printRevenueVSBudget overwrites it with the selected close date,
            /// and packDataPeriod uses its Day to scale the month-to-date budgets.
            /// </summary>
            public DateTime DayEndDate;
        }

        /// <summary>
        /// One day-end row from SdSalesRecon. Both LoadDayEnds overloads fill only ReconID,
        /// CloseDate and Description, so the other fields keep their default values.
        /// </summary>
        public struct DayEndDetails
        {
            public int ReconID;
            /// <summary>
            /// SalesReconDate of the day-end. getPreviousDayEnd compares its Month, Year and Day,
            /// and printRevenueVSBudget uses it as the report date and to find month and year
            /// starts.
            /// </summary>
            public DateTime CloseDate;
            public decimal DayEndTotal;
            public string CreatedBy;
            public DateTime CreatedDate;
            /// <summary>
            /// Display text of the form "&lt;id&gt; - dd/MM/yyyy HH:mm:ss", with a 24-hour clock,
            /// built in LoadDayEnds.
            /// </summary>
            public string Description;
        }

        /// <summary>
        /// A GL account and its description, as returned by getGlCodes. Each one becomes a row in
        /// the "Other Accom Revenue" section.
        /// </summary>
        public struct GlCodes
        {
            public string GlCode;
            public string GLAccountDescription;
        }

        /// <summary>
        /// Aggregation entry for the split-GL layout, keyed by (MealCatID, GlCode). GlTotalCol2, 3
        /// and 4 hold the day, month-to-date and year-to-date amounts for the sheet columns of the
        /// same number.
        /// </summary>
        private struct MealCategory
        {
            public Int32 MealCatID;
            public string GlCode;
            public decimal GlTotalCol2;
            public decimal GlTotalCol3;
            public decimal GlTotalCol4;

        }

        /// <summary>
        /// Aggregation entry for the revenue-centre layout, keyed by (RCentreID, GlCode). The
        /// budget fields come from whichever dataset row first created the entry; later rows for
        /// the same key add only to their own column total.
        /// </summary>
        private struct RevCentre
        {
            public Int32 RCentreID;
            public string RCentre;
            public string GlCode;
            public decimal GlTotalCol2;
            public decimal GlTotalCol3;
            public decimal GlTotalCol4;
            /// <summary>
            /// Monthly budget for the centre. It is divided by the days in the month for the day
            /// column and scaled by the close day for the month column.
            /// </summary>
            public decimal RCBudget;
            /// <summary>
            /// Year budget for the centre, shown as it is in the year-to-date column.
            /// </summary>
            public decimal RCBudgetYear;
        }

        /// <summary>
        /// Selects which earlier day-end getPreviousDayEnd looks for, and through it the date
        /// window that getGlCodes uses.
        /// </summary>
        public enum TimeFrameEnum { Day = 0, Month = 1, Year = 2 }

        /// <summary>
        /// Everything one packDataPeriod call needs for one column. Row anchors point at rows the
        /// label pass reserved. Data is the single statistics row of the stored procedure's first
        /// table, read by column position.
        /// </summary>
        private struct reportInfo
        {
            /// <summary>
            /// Sheet column to fill: 2 = day, 3 = month to date, 4 = year to date. It also selects
            /// the budget rule inside packDataPeriod.
            /// </summary>
            public int Col;
            /// <summary>
            /// Row of the "Totals" header. The two grand-total rows follow directly below it.
            /// </summary>
            public int TotalsStart;
            /// <summary>
            /// Row where "Grand Budget" goes, with "Grand Variance" on the next row. These two rows
            /// were skipped right after "Total Product Revenue".
            /// </summary>
            public int GrandBudgetStart;
            /// <summary>
            /// Row of "Total (Accom + Other) Revenue". packDataPeriod jumps here after writing
            /// accommodation revenue, because the other-accommodation rows in between are already
            /// filled.
            /// </summary>
            public int AfterOtherAccomRow;
            /// <summary>
            /// Days in the selected close month. It divides the monthly accommodation and
            /// conference budgets into daily budgets.
            /// </summary>
            public int DaysInMonth;
            public DataRow Data;
            public Boolean HasConference;
            /// <summary>
            /// Sum of levies for this column's period. It is added only to the "Incl. levies" grand
            /// total.
            /// </summary>
            public decimal TotalLevy;
            public decimal TotalDebtor;
            /// <summary>
            /// POS product revenue for this column, from the meal-category or revenue-centre
            /// section, as counted into the grand total.
            /// </summary>
            public decimal TotalPOSProd;
            public decimal TotalOtherAccom;
            /// <summary>
            /// Starts as the revenue-centre budget sum for this column. packDataPeriod adds the
            /// accommodation and conference budgets to its own copy before writing "Grand Budget".
            /// </summary>
            public decimal GrandBudget;
            /// <summary>
            /// Starts as the revenue-centre variance sum. packDataPeriod adds accommodation and
            /// conference variances in the same way as GrandBudget.
            /// </summary>
            public decimal GrandVariance;
        }
        #endregion structures

        /// <summary>
        /// Worksheet builder for the current report. A new one is created on each
        /// printRevenueVSBudget call and handed to Converter at the end.
        /// </summary>
        private ClosedXML mExcelView;

        /// <summary>
        /// All loaded day-ends, newest (highest SalesReconID) first, as the SQL orders them.
        /// getSelectedDayEnd and getPreviousDayEnd search this list.
        /// </summary>
        private List<DayEndDetails> mDayEnds;

        /// <summary>
        /// 1-based column cursor into mExcelView. It is shared with packDataPeriod, which sets it
        /// to the column it fills.
        /// </summary>
        private int mCol = 1;
        /// <summary>
        /// 1-based row cursor. printRevenueVSBudget advances it while writing labels, and
        /// packDataPeriod moves it back to the anchor rows in reportInfo.
        /// </summary>
        private int mRow = 1;

        #region Methods

        /// <summary>
        /// Replaces mDayEnds with a new list on every call, so a database with no positive
        /// SalesReconID leaves an empty list. Day-end 0 and negative IDs are excluded by the WHERE
        /// clause.
        /// </summary>
        public List<DayEndDetails> LoadDayEnds()
        {
            this.mDayEnds = new List<DayEndDetails>();

            // The query also selects DayEndTotal, the creator's username and CreatedDate, but only
            // columns 0 (ID) and 1 (date) are read below.
            DataTable lDataTable = HelperClass.GetDataSetTable(HelperClass.GetDataSet1(@"SELECT SalesReconID,SalesReconDate,DayEndTotal,(SELECT SdUsers.Username FROM SdUsers (NOLOCK) WHERE SdUsers.UserID=SdSalesRecon.CreatedUserID),CreatedDate FROM SdSalesRecon (NOLOCK) WHERE SalesReconID > 0 ORDER BY SalesReconID DESC", ""));
            if (lDataTable.Rows.Count > 0)
            {
                Int32 lNo;
                string lDescription;
                foreach (DataRow lRow in lDataTable.Rows)
                {
                    lNo = Utils.SQLObjectGetId(lRow[0]);
                    // Example of the text built here: ID 57 closed at 23:05 gives "57 - " followed
                    // by the date in dd/MM/yyyy and "23:05:00".
                    lDescription = lNo.ToString() + " - " + Utils.SQLObjectGetDateTime(lRow[1]).ToString("dd/MM/yyyy HH:mm:ss");

                    mDayEnds.Add(new DayEndDetails
                    {
                        CloseDate = Utils.SQLObjectGetDateTime(lRow[1]),
                        ReconID = lNo,
                        Description = lDescription
                    });
                }
            }
            return this.mDayEnds;
        }

        /// <summary>
        /// Builds a totals entry for one revenue centre by summing the day, month and year columns
        /// over all its GL-code entries. The budget fields come from the first matching entry.
        /// Example: GL rows of 100/400/900 and 20/80/150 give 120/480/1050.
        /// </summary>
        private RevCentre getRCentreTotals(Int32 pPrevRC, List<RevCentre> pRevCentres)
        {
            // Entries whose three columns sum to zero are included here even though the display
            // loop skips them; they add nothing to the sums. The pPrevRC passed by callers came
            // from this list, so at least one entry matches and lListRC[0] exists.
            List<RevCentre> lListRC = pRevCentres.FindAll(R => R.RCentreID == pPrevRC);
            // RevCentre is a struct, so lRC is a copy: overwriting its totals does not change the
            // entry stored in pRevCentres.
            RevCentre lRC = lListRC[0];
            lRC.GlTotalCol2 = lListRC.Sum(R => R.GlTotalCol2);
            lRC.GlTotalCol3 = lListRC.Sum(R => R.GlTotalCol3);
            lRC.GlTotalCol4 = lListRC.Sum(R => R.GlTotalCol4);

            return lRC;
        }

        /// <summary>
        /// Entry point. It returns null when the selected day-end has an ID above 1 but no earlier
        /// day-end exists. Otherwise it writes every section top to bottom, lets packDataPeriod
        /// fill columns 2 to 4 of the reserved rows, and converts the workbook. Any exception is
        /// rethrown wrapped, and no report is returned.
        /// </summary>
        public Report printRevenueVSBudget(DailyRevenueDetails pDailyRevenueDetails)
        {
            // Reloads the day-end list so the selected and previous day-ends reflect the current
            // SdSalesRecon table.
            this.mDayEnds = LoadDayEnds();

            // Throws if pDailyRevenueDetails.ReconID is not among the loaded day-ends. An empty
            // list gives a default entry with ReconID 0.
            DayEndDetails SelectedDayEnd = getSelectedDayEnd(pDailyRevenueDetails.ReconID);
            DayEndDetails PreviousDayEnd = getPreviousDayEnd(pDailyRevenueDetails.ReconID, TimeFrameEnum.Day);

            // Writes into the local copy of the options struct; this copy is the one passed to
            // packDataPeriod for the month-to-date budget.
            pDailyRevenueDetails.DayEndDate = SelectedDayEnd.CloseDate;

            // Day-end IDs 0 or 1 have no predecessor, so a date one day before the close date
            // stands in for it. For higher IDs, an unset CloseDate (DateTime.MinValue from a
            // default struct) means no earlier day-end was found, and the report is abandoned.
            if (SelectedDayEnd.ReconID <= 1)
                PreviousDayEnd.CloseDate = SelectedDayEnd.CloseDate.AddDays(-1);
            else if (PreviousDayEnd.CloseDate == DateTime.MinValue)
                return null;

            // Turns the venue's YearEnd month into the first month of the financial year. Example:
            // YearEnd 2 gives 2 % 12 + 1 = 3 (March); YearEnd 12 gives 0 + 1 = 1 (January).
            Int32 lYearEnd = SdlCache.ActiveVenue.YearEnd % 12 + 1;

            Int32 lYear = SelectedDayEnd.CloseDate.Year;
            // If the financial year starts in a later month than the close date's month, that
            // start belongs to the previous calendar year. Example: start month 3 with a close in
            // January gives 3 > 1, so the year start is 1 March of the year before. A close in
            // March keeps the same year.
            if (lYearEnd > SelectedDayEnd.CloseDate.Month)
                lYear = SelectedDayEnd.CloseDate.Year - 1;

            // Explanatory text printed under the report by Converter.ConvertFromExcel.
            List<String> lFooter = new List<string>();
            lFooter.Add("This report produces daily revenue, month to date and year to date"
                    + (pDailyRevenueDetails.VatIncl ? " (Incl)" : " (Excl)") + " with comparison to budget (if specified). For accommodation and conferences, revenue is presented by Revenue Centre and GL code and then by Reservation Type(if selected)");
            lFooter.Add("POS revenue is produced by Revenue Centre/time frame (Breakfast. Lunch and dinner) and GL code. Revenue centre is set for each terminal where sales occurs. This way you are able to group sales together by area(e.g.all revenue is the one bar vs another bar etc.)");

            this.mExcelView = new ClosedXML("Daily Revenue vs Budget by Revenue Centre");
            try
            {
                // Resets both cursors because the fields keep their values from any earlier report
                // built on this instance.
                mRow = mCol = 1;

                #region formatting
                Boolean lVatIncl = pDailyRevenueDetails.VatIncl;

                // True when any cached product type is a conference or conference room. It
                // controls the conference-linked room rows and the whole conference section in
                // both passes, so both passes must see the same value.
                Boolean lHasConference = false;
                if (SdlCache.ProductTypes != null)
                    lHasConference = SdlCache.ProductTypes.Count(PT => PT.IsConference || PT.IsConferenceRoom) > 0;

                this.mExcelView.addRowToColumnHeadersRange(1);
                this.mExcelView.setColAlignment(2, HorizontalAlignment.Left);
                this.mExcelView.setColAlignment(2, HorizontalAlignment.Center);
                this.mExcelView.setColAlignment(3, HorizontalAlignment.Center);
                this.mExcelView.setColAlignment(4, HorizontalAlignment.Center);
                // All four columns get width 30: the label column and the day, month and year
                // value columns.
                this.mExcelView.setColWidth(1, 30);
                this.mExcelView.setColWidth(2, 30);
                this.mExcelView.setColWidth(3, 30);
                this.mExcelView.setColWidth(4, 30);

                // Row 1 is the heading row. Column 2 shows the close date, and columns 3 and 4
                // show the period names.
                this.mExcelView.setRowFontBold(mRow);

                this.mExcelView.setCellFormat(mRow, 2, "dd/MM/yyyy");
                // The date is written as text in dd/MM/yyyy, after the cell format was set to the
                // same pattern.
                this.mExcelView.setCellValue(mRow, 2, SelectedDayEnd.CloseDate.ToString("dd/MM/yyyy"));
                this.mExcelView.setCellValue(mRow, 3, "MONTH TO DATE");
                this.mExcelView.setCellValue(mRow, 4, "YEAR TO DATE");
                mRow++;

                // The "Accommodation Statistics" banner exists only when this device may run the
                // Front app. packDataPeriod starts at row 3 in that case and row 2 otherwise, so
                // both checks must stay the same.
                if (Devices.MayExecuteApp(AppExecutable.Front))
                {
                    this.mExcelView.setRowFontBold(mRow);
                    this.mExcelView.mergeAndAlign(mRow, mCol, mRow, 4, HorizontalAlignment.Center, VerticalAlignment.Center);
                    this.mExcelView.setCellValue(mRow, mCol, "Accommodation Statistics");
                    this.mExcelView.setCellColor(mRow, mCol, System.Drawing.Color.FromArgb(201, 223, 236));
                    mRow++;
                }

                // Holds the three DailyRevenue results in column order: [0] day, [1] month to
                // date, [2] year to date. Later code reads Tables[0] (statistics row), Tables[1]
                // (levies), Tables[2] (meal category by GL) and Tables[3] (revenue centre) from
                // each.
                List<DataSet> lDataSets = new List<DataSet>();
                // Days in the close date's month, for example 30 for a 30-day month. Every daily
                // budget is a monthly budget divided by this number.
                Int32 lDaysInMonth = DateTime.DaysInMonth(SelectedDayEnd.CloseDate.Year, SelectedDayEnd.CloseDate.Month);
                List<DBParam> lParameters11 = new List<DBParam>();
                // Day column: both the previous and selected day-end IDs are set to the selected
                // ID, so the stored procedure covers exactly one day-end.
                DBParam lParameter11 = new DBParam { Name = "@IncludeTax", DBType = DbType.Boolean, Value = lVatIncl };
                lParameters11.Add(lParameter11);
                lParameter11 = new DBParam { Name = "@PreviousDayEndID", DBType = DbType.Int32, Value = SelectedDayEnd.ReconID };
                lParameters11.Add(lParameter11);
                lParameter11 = new DBParam { Name = "@SelectedDayEndID", DBType = DbType.Int32, Value = SelectedDayEnd.ReconID };
                lParameters11.Add(lParameter11);
                lParameter11 = new DBParam { Name = "@SelectedDayEndDate", DBType = DbType.DateTime, Value = SelectedDayEnd.CloseDate };
                lParameters11.Add(lParameter11);
                // Both date parameters are also the selected close date for the single-day range.
                lParameter11 = new DBParam { Name = "@PreviousDayEndDate", DBType = DbType.DateTime, Value = SelectedDayEnd.CloseDate };
                lParameters11.Add(lParameter11);
                lDataSets.Add(HelperClass.GetDataSetStoredProcedure2("DailyRevenue", lParameters11));
                lParameters11.Clear();



                // Month to Date
                lParameter11 = new DBParam { Name = "@StartDate", DBType = DbType.DateTime, Value = new DateTime(SelectedDayEnd.CloseDate.Year, SelectedDayEnd.CloseDate.Month, 1) };
                // Finds the first day-end closed on or after the 1st of the selected month. Ties
                // on date are broken by the lower ID.
                lParameters11.Add(lParameter11);
                DataTable lDataTableStartMonth = HelperClass.GetDataSetTable(HelperClass.GetDataSet2("SELECT TOP 1 SalesReconID FROM SdSalesRecon WHERE SalesReconDate >= @StartDate ORDER BY SalesReconDate ASC, SalesReconID ASC", lParameters11));
                // If no day-end was found from the month start, the range shrinks to the selected
                // day-end alone.
                Int32 lFirstMonthReconID = SelectedDayEnd.ReconID;
                if (lDataTableStartMonth.Rows.Count > 0)
                    lFirstMonthReconID = Convert.ToInt32(lDataTableStartMonth.Rows[0].ItemArray[0]);
                lParameters11.Clear();
                lParameter11 = new DBParam { Name = "@IncludeTax", DBType = DbType.Boolean, Value = lVatIncl };
                lParameters11.Add(lParameter11);
                // Month-to-date range: from the first day-end of the month up to the selected one,
                // both inclusive in the procedure's ID range.
                lParameter11 = new DBParam { Name = "@PreviousDayEndID", DBType = DbType.Int32, Value = lFirstMonthReconID };
                lParameters11.Add(lParameter11);
                lParameter11 = new DBParam { Name = "@SelectedDayEndID", DBType = DbType.Int32, Value = SelectedDayEnd.ReconID };
                lParameters11.Add(lParameter11);
                lParameter11 = new DBParam { Name = "@SelectedDayEndDate", DBType = DbType.DateTime, Value = SelectedDayEnd.CloseDate };
                lParameters11.Add(lParameter11);
                lParameter11 = new DBParam { Name = "@PreviousDayEndDate", DBType = DbType.DateTime, Value = new DateTime(SelectedDayEnd.CloseDate.Year, SelectedDayEnd.CloseDate.Month, 1) };
                lParameters11.Add(lParameter11);
                lDataSets.Add(HelperClass.GetDataSetStoredProcedure2("DailyRevenue", lParameters11));
                lParameters11.Clear();



                // Year to Date
                lParameter11 = new DBParam { Name = "@StartDate", DBType = DbType.DateTime, Value = new DateTime(lYear, lYearEnd, 1) };
                // Same lookup as for the month, but from the 1st of the financial year's first
                // month, as derived from lYear and lYearEnd.
                lParameters11.Add(lParameter11);
                DataTable lDataTableStartYear = HelperClass.GetDataSetTable(HelperClass.GetDataSet2("SELECT TOP 1 SalesReconID FROM SdSalesRecon WHERE SalesReconDate >= @StartDate ORDER BY SalesReconDate ASC, SalesReconID ASC", lParameters11));
                Int32 lFirstYearReconID = SelectedDayEnd.ReconID;
                if (lDataTableStartYear.Rows.Count > 0)
                    lFirstYearReconID = Convert.ToInt32(lDataTableStartYear.Rows[0].ItemArray[0]);
                lParameters11.Clear();
                lParameter11 = new DBParam { Name = "@IncludeTax", DBType = DbType.Boolean, Value = lVatIncl };
                lParameters11.Add(lParameter11);
                // Year-to-date range: from the first day-end of the financial year up to the
                // selected one.
                lParameter11 = new DBParam { Name = "@PreviousDayEndID", DBType = DbType.Int32, Value = lFirstYearReconID };
                lParameters11.Add(lParameter11);
                lParameter11 = new DBParam { Name = "@SelectedDayEndID", DBType = DbType.Int32, Value = SelectedDayEnd.ReconID };
                lParameters11.Add(lParameter11);
                lParameter11 = new DBParam { Name = "@SelectedDayEndDate", DBType = DbType.DateTime, Value = SelectedDayEnd.CloseDate };
                lParameters11.Add(lParameter11);
                lParameter11 = new DBParam { Name = "@PreviousDayEndDate", DBType = DbType.DateTime, Value = new DateTime(lYear, lYearEnd, 1) };
                lParameters11.Add(lParameter11);
                lDataSets.Add(HelperClass.GetDataSetStoredProcedure2("DailyRevenue", lParameters11));

                #endregion
                #region accommodation revenue
                if (lDataSets != null && lDataSets.Count > 0)
                {
                    // Running totals for the other-accommodation rows: this one is the day column;
                    // lLastTotal is month to date and lYearTotal is year to date.
                    decimal lPreviousOtherAccomTotal = 0;
                    decimal lLastTotal = 0;
                    decimal lYearTotal = 0;
                    decimal lDebtorsTotal = 0;
                    decimal lLevyTotal = 0;
                    decimal lLastLevyTotal = 0;
                    decimal lYearLevyTotal = 0;
                    // Year-column revenue-centre budget sum. lLvlBudgetTotal holds the day column
                    // and lYrBudgetTotal the month column; the variance totals follow the same
                    // split.
                    decimal lBudgetTotal = 0;
                    decimal lVarianceTotal = 0;
                    decimal lLvlBudgetTotal = 0;
                    decimal lYrBudgetTotal = 0;
                    decimal lLvlVarianceTotal = 0;
                    decimal lYrVarianceTotal = 0;

                    // Label pass. Only column 1 is written here, and packDataPeriod later fills
                    // columns 2 to 4 row by row without rechecking labels. Adding, removing or
                    // reordering a label row here needs the same change in packDataPeriod.
                    mCol = 1;
                    this.mExcelView.setCellValue(mRow, mCol, "No. of Days");
                    mRow++;
                    this.mExcelView.setCellValue(mRow, mCol, "Total Rooms");
                    mRow++;
                    // Ghost rooms row, matched by the IncludeGhost check that writes Data[5] in
                    // packDataPeriod.
                    if (pDailyRevenueDetails.IncludeGhost)
                    {
                        this.mExcelView.setCellValue(mRow, mCol, "No. of Ghost/House Rooms");
                        mRow++;
                    }
                    this.mExcelView.setCellValue(mRow, mCol, "No. of Out of Service Rooms");
                    mRow++;
                    this.mExcelView.setCellValue(mRow, mCol, "No. of Accom Rooms Available To Sell");
                    mRow++;
                    this.mExcelView.setCellValue(mRow, mCol, "No. of Accom Rooms Sold");
                    mRow++;
                    // Complimentary rooms row, matched by the IncludeComp check that writes
                    // Data[9] in packDataPeriod.
                    if (pDailyRevenueDetails.IncludeComp)
                    {
                        this.mExcelView.setCellValue(mRow, mCol, "No. of Complimentary Rooms Sold");
                        mRow++;
                    }
                    this.mExcelView.setCellValue(mRow, mCol, "No. of Unsold Accom Rooms");
                    mRow++;
                    // Both conference-linked room rows need conference product types and
                    // permission for the restaurant workstation app; packDataPeriod applies the
                    // same two checks.
                    if (lHasConference && Devices.MayExecuteApp(AppExecutable.RestaurantWorkStation))
                    {
                        this.mExcelView.setCellValue(mRow, mCol, "No. of Accom Rooms not Linked to Conference");
                        mRow++;
                        this.mExcelView.setCellValue(mRow, mCol, "No. of Accom Rooms Linked to Conference");
                        mRow++;
                    }
                    this.mExcelView.setCellValue(mRow, mCol, "No. of Guests");
                    mRow++;
                    if (pDailyRevenueDetails.IncludeComp)
                    {
                        this.mExcelView.setCellValue(mRow, mCol, "No. of Complimentary Guests");
                        mRow++;
                    }
                    if (pDailyRevenueDetails.IncludeGhost)
                    {
                        this.mExcelView.setCellValue(mRow, mCol, "No. of Ghost/House Guests");
                        mRow++;
                    }
                    // The last three statistics rows are written by packDataPeriod from Data[10]
                    // (plain decimal), Data[14] and Data[18] (currency).
                    this.mExcelView.setCellValue(mRow, mCol, "Occupancy %");
                    mRow++;
                    this.mExcelView.setCellValue(mRow, mCol, "RevPAR");
                    mRow++;
                    this.mExcelView.setCellValue(mRow, mCol, "Average Daily Rate");
                    mRow++;
                    this.mExcelView.setCellFontBold(mRow, mCol);
                    this.mExcelView.mergeAndAlign(mRow, mCol, mRow, 4, HorizontalAlignment.Center, VerticalAlignment.Center);
                    // The accommodation section banner takes its text from the POS revenue lookup
                    // entry whose ID is the Accommodation revenue type.
                    this.mExcelView.setCellValue(mRow, mCol, SdlCache.LuLookupPOSRevenueIDs.list.FirstOrDefault(R => R.ID == (int)POSRevType.Accommodation).name);
                    this.mExcelView.setCellColor(mRow, mCol, System.Drawing.Color.FromArgb(201, 223, 236));
                    mRow++;
                    // packDataPeriod writes Data[1] (accommodation revenue) on this row, one row
                    // after the banner above.
                    this.mExcelView.setCellValue(mRow, mCol, "Accom Revenue");
                    mRow++;
                    this.mExcelView.setCellFontBold(mRow, mCol);
                    this.mExcelView.mergeAndAlign(mRow, mCol, mRow, 4, HorizontalAlignment.Center, VerticalAlignment.Center);
                    // Banner for the GL-code rows that follow. Their count is known only after the
                    // queries below run, which is why AfterOtherAccomRow is recorded afterwards.
                    this.mExcelView.setCellValue(mRow, mCol, "Other Accom Revenue");
                    this.mExcelView.setCellColor(mRow, mCol, System.Drawing.Color.FromArgb(201, 223, 236));
                    mRow++;

                    decimal lTotal = 0M;
                    decimal lLastLevy = 0M;

                    // First column of the query: net sales (with or without tax) of Extras
                    // products posted on terminal 'Acc' whose product is mapped to @GlCode with no
                    // POS revenue ID, for day-ends in the inclusive ID range.
                    string lSQLOtherAccom = " SELECT (SELECT SUM(CASE WHEN (@IncludeTax = 0) THEN (T.Amount - T.Tax1) ELSE T.Amount END) AS Revenue " +
                                        "from SdTransactions T (NOLOCK) INNER JOIN SdlProducts (NOLOCK) ON T.ProductID=SdlProducts.ProductID INNER JOIN SdlProductTypes (NOLOCK) " +
                                        "ON SdlProducts.ProductTypeID = SdlProductTypes.ProductTypeID " +
                                        "WHERE T.TerminalID ='Acc' AND T.ProductID IN (SELECT G.ProductID FROM SdlGLCodes G WHERE G.GLAccount = @GlCode AND G.PosRevenueID IS NULL AND G.ProductID IS NOT NULL) " +
                                        "AND T.SalesReconID >= @PreviousDayEndID AND T.SalesReconID <= @SelectedDayEndID AND T.SalesReconID > 0 AND T.ProductID IS NOT NULL " +
                                        "AND SdlProductTypes.ProductTypeType=" + (int)SdlUtils.Enums.ProductTypeTypes.Extras + ")";
                    // The leading comma makes this a second column of the same SELECT:
                    // transactions reversed within the ID range, summed and negated. Adding both
                    // columns gives net revenue for the GL code.
                    string lSQLOtherAccomReversed = " ,(SELECT (SELECT (SUM(CASE WHEN (@IncludeTax = 0) THEN (T.Amount - T.Tax1) ELSE T.Amount END) * -1) AS Revenue " +
                                                      "from SdTransactions T (NOLOCK) INNER JOIN SdlProducts (NOLOCK) ON T.ProductID=SdlProducts.ProductID INNER JOIN SdlProductTypes (NOLOCK) " +
                                                      "ON SdlProducts.ProductTypeID = SdlProductTypes.ProductTypeID " +
                                                      "WHERE T.TerminalID ='Acc' AND T.ProductID IN (SELECT G.ProductID FROM SdlGLCodes G WHERE G.GLAccount = @GlCode AND G.PosRevenueID IS NULL AND G.ProductID IS NOT NULL) " +
                                                      "AND T.Reversed_SalesReconID >= @PreviousDayEndID AND T.Reversed_SalesReconID <= @SelectedDayEndID AND T.Reversed_SalesReconID > 0 AND T.ProductID IS NOT NULL " +
                                                      "AND SdlProductTypes.ProductTypeType=" + (int)SdlUtils.Enums.ProductTypeTypes.Extras + "))";
                    lSQLOtherAccom = lSQLOtherAccom + lSQLOtherAccomReversed;
                    // Distinct GL codes that had Extras transactions in the day, month or year
                    // window. Each code gets one candidate row below.
                    List<GlCodes> lGlCodes = getAllGLCodes(pDailyRevenueDetails.ReconID);

                    // Row for the current GL code. Each of the three passes resets mRow to it, so
                    // the day, month and year values of one code land on the same row.
                    Int32 lCurrGCRow = mRow;
                    foreach (GlCodes lGLCode in lGlCodes)
                    {
                        lTotal = 0M;
                        lLastLevy = 0M;
                        // Codes that are null or empty are skipped here; their transactions are
                        // not selected by this query.
                        if (lGLCode.GlCode != "" && lGLCode.GlCode != null)
                        {
                            Boolean lAdded = false;
                            // c = 0, 1, 2 maps to sheet columns 2, 3, 4 and to the day,
                            // month-to-date and year-to-date ID ranges.
                            for (int c = 0; c < 3; c++)
                            {
                                mRow = lCurrGCRow;
                                if (c == 0)
                                    mCol = 2;
                                else if (c == 1)
                                    mCol = 3;
                                else if (c == 2)
                                    mCol = 4;

                                List<DBParam> lParametersOtherAccom = new List<DBParam>();

                                switch (c)
                                {
                                    case 0:
                                        lParametersOtherAccom.Clear();
                                        lParameter11 = new DBParam { Name = "@IncludeTax", DBType = DbType.Boolean, Value = lVatIncl };
                                        lParametersOtherAccom.Add(lParameter11);
                                        // Day pass: the ID range is just the selected day-end.
                                        lParameter11 = new DBParam { Name = "@PreviousDayEndID", DBType = DbType.Int32, Value = SelectedDayEnd.ReconID };
                                        lParametersOtherAccom.Add(lParameter11);
                                        lParameter11 = new DBParam { Name = "@SelectedDayEndID", DBType = DbType.Int32, Value = SelectedDayEnd.ReconID };
                                        lParametersOtherAccom.Add(lParameter11);
                                        lParameter11 = new DBParam { Name = "@GlCode", DBType = DbType.String, Value = lGLCode.GlCode };
                                        lParametersOtherAccom.Add(lParameter11);
                                        break;
                                    case 1:
                                        lParametersOtherAccom.Clear();
                                        lParameter11 = new DBParam { Name = "@IncludeTax", DBType = DbType.Boolean, Value = lVatIncl };
                                        lParametersOtherAccom.Add(lParameter11);

                                        // Month to Date
                                        lParameter11 = new DBParam { Name = "@StartDate", DBType = DbType.DateTime, Value = new DateTime(SelectedDayEnd.CloseDate.Year, SelectedDayEnd.CloseDate.Month, 1) };
                                        lParametersOtherAccom.Add(lParameter11);
                                        // Repeats the month-start lookup for each GL code; it
                                        // returns the same first day-end as the lookup before the
                                        // loop.
                                        lDataTableStartMonth = HelperClass.GetDataSetTable(HelperClass.GetDataSet2("SELECT TOP 1 SalesReconID FROM SdSalesRecon WHERE SalesReconDate >= @StartDate ORDER BY SalesReconDate ASC, SalesReconID ASC", lParametersOtherAccom));
                                        lFirstMonthReconID = SelectedDayEnd.ReconID;
                                        if (lDataTableStartMonth.Rows.Count > 0)
                                            lFirstMonthReconID = Convert.ToInt32(lDataTableStartMonth.Rows[0].ItemArray[0]);

                                        lParametersOtherAccom.Clear();

                                        lParameter11 = new DBParam { Name = "@IncludeTax", DBType = DbType.Boolean, Value = lVatIncl };
                                        lParametersOtherAccom.Add(lParameter11);

                                        lParameter11 = new DBParam { Name = "@PreviousDayEndID", DBType = DbType.Int32, Value = lFirstMonthReconID };
                                        lParametersOtherAccom.Add(lParameter11);
                                        lParameter11 = new DBParam { Name = "@SelectedDayEndID", DBType = DbType.Int32, Value = SelectedDayEnd.ReconID };
                                        lParametersOtherAccom.Add(lParameter11);
                                        lParameter11 = new DBParam { Name = "@GlCode", DBType = DbType.String, Value = lGLCode.GlCode };
                                        lParametersOtherAccom.Add(lParameter11);
                                        break;
                                    case 2:
                                        lParametersOtherAccom.Clear();
                                        lParameter11 = new DBParam { Name = "@IncludeTax", DBType = DbType.Boolean, Value = lVatIncl };
                                        lParametersOtherAccom.Add(lParameter11);

                                        // Year to Date
                                        lParameter11 = new DBParam { Name = "@StartDate", DBType = DbType.DateTime, Value = new DateTime(lYear, lYearEnd, 1) };
                                        lParametersOtherAccom.Add(lParameter11);
                                        lDataTableStartYear = HelperClass.GetDataSetTable(HelperClass.GetDataSet2("SELECT TOP 1 SalesReconID FROM SdSalesRecon WHERE SalesReconDate >= @StartDate ORDER BY SalesReconDate ASC, SalesReconID ASC", lParametersOtherAccom));
                                        // lFirstMonthReconID is reused here to hold the first
                                        // day-end of the financial year.
                                        lFirstMonthReconID = SelectedDayEnd.ReconID;
                                        if (lDataTableStartYear.Rows.Count > 0)
                                            lFirstMonthReconID = Convert.ToInt32(lDataTableStartYear.Rows[0].ItemArray[0]);

                                        lParametersOtherAccom.Clear();

                                        lParameter11 = new DBParam { Name = "@IncludeTax", DBType = DbType.Boolean, Value = lVatIncl };
                                        lParametersOtherAccom.Add(lParameter11);

                                        lParameter11 = new DBParam { Name = "@PreviousDayEndID", DBType = DbType.Int32, Value = lFirstMonthReconID };
                                        lParametersOtherAccom.Add(lParameter11);
                                        lParameter11 = new DBParam { Name = "@SelectedDayEndID", DBType = DbType.Int32, Value = SelectedDayEnd.ReconID };
                                        lParametersOtherAccom.Add(lParameter11);
                                        lParameter11 = new DBParam { Name = "@GlCode", DBType = DbType.String, Value = lGLCode.GlCode };
                                        lParametersOtherAccom.Add(lParameter11);
                                        break;
                                    default:
                                        break;
                                }

                                // A SELECT made only of scalar subqueries returns exactly one row,
                                // so the loop below runs once per pass.
                                DataTable lDataTableCalcOtherAcc = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(lSQLOtherAccom, lParametersOtherAccom));
                                if (lDataTableCalcOtherAcc.Rows.Count > 0)
                                {
                                    foreach (DataRow lRow in lDataTableCalcOtherAcc.Rows)
                                    {
                                        // Column 0 is sales and column 1 is negated reversals, so
                                        // lTotal + lLastLevy is net revenue. Example: 500 sold and
                                        // 120 reversed gives 500 + (-120) = 380.
                                        lTotal = Utils.SQLObjectGetDecimal(lRow[0]);
                                        lLastLevy = Utils.SQLObjectGetDecimal(lRow[1]);
                                        // The label is written only in the day pass; lAdded
                                        // records that a row was started for this code.
                                        if (mCol == 2)
                                        {
                                            lAdded = true;
                                            this.mExcelView.setCellValue(mRow, 1, lGLCode.GlCode + " / " + lGLCode.GLAccountDescription);
                                        }
                                        this.mExcelView.setCellFormat(mRow, mCol, this.mExcelView.getCurrencyFormat());
                                        // Post-increment: after each pass mRow points one below
                                        // the GL code's row.
                                        this.mExcelView.setCellValue(mRow++, mCol, lTotal + lLastLevy);
                                        if (mCol == 2)
                                            lPreviousOtherAccomTotal += lTotal + lLastLevy;
                                        else if (mCol == 3)
                                            lLastTotal += lTotal + lLastLevy;
                                        else if (mCol == 4)
                                            lYearTotal += lTotal + lLastLevy;
                                    }
                                }
                            }

                            // After the loop, lTotal and lLastLevy hold the year-to-date pass
                            // values, since that pass runs last. When both are zero, the row is
                            // removed and lCurrGCRow stays put, so the next code reuses the same
                            // row.
                            if (lAdded && lTotal == 0M && lLastLevy == 0M)
                            {
                                // Steps back from the row after the code's row to the code's own
                                // row before deleting it.
                                this.mRow--;
                                this.mExcelView.DeleteRow(this.mRow);
                            }
                            else
                                lCurrGCRow++;
                        }
                    }

                    // The "unspecified" row goes directly below the last kept GL-code row.
                    lCurrGCRow = mRow;
                    lTotal = 0M;
                    lLastLevy = 0M;

                    // Same pair of sums as above, but for 'Acc' Extras products that are not
                    // mapped to any GL account without a POS revenue ID.
                    string lSQLOtherAcc = " SELECT (SELECT SUM(CASE WHEN (@IncludeTax = 0) THEN (T.Amount - T.Tax1) ELSE T.Amount END) AS Revenue " +
                                        "from SdTransactions T (NOLOCK) INNER JOIN SdlProducts (NOLOCK) ON T.ProductID=SdlProducts.ProductID INNER JOIN SdlProductTypes (NOLOCK) " +
                                        "ON SdlProducts.ProductTypeID = SdlProductTypes.ProductTypeID " +
                                        "WHERE T.TerminalID = 'Acc' AND T.ProductID NOT IN (SELECT G.ProductID FROM SdlGLCodes G WHERE G.GLAccount IS NOT NULL AND G.PosRevenueID IS NULL AND G.ProductID IS NOT NULL) " +
                                        "AND T.SalesReconID >= @PreviousDayEndID AND T.SalesReconID <= @SelectedDayEndID AND T.SalesReconID > 0 AND T.ProductID IS NOT NULL " +
                                        "AND SdlProductTypes.ProductTypeType=" + (int)SdlUtils.Enums.ProductTypeTypes.Extras + ")";
                    string lSQLOtherAccReversed = " ,(SELECT (SELECT (SUM(CASE WHEN (@IncludeTax = 0) THEN (T.Amount - T.Tax1) ELSE T.Amount END) * -1) AS Revenue " +
                                                      "from SdTransactions T (NOLOCK) INNER JOIN SdlProducts (NOLOCK) ON T.ProductID=SdlProducts.ProductID INNER JOIN SdlProductTypes (NOLOCK) " +
                                                      "ON SdlProducts.ProductTypeID = SdlProductTypes.ProductTypeID " +
                                                      "WHERE T.TerminalID = 'Acc' AND T.ProductID NOT IN (SELECT G.ProductID FROM SdlGLCodes G WHERE G.GLAccount IS NOT NULL AND G.PosRevenueID IS NULL AND G.ProductID IS NOT NULL) " +
                                                      "AND T.Reversed_SalesReconID >= @PreviousDayEndID AND T.Reversed_SalesReconID <= @SelectedDayEndID AND T.Reversed_SalesReconID > 0 AND T.ProductID IS NOT NULL " +
                                                      "AND SdlProductTypes.ProductTypeType=" + (int)SdlUtils.Enums.ProductTypeTypes.Extras + "))";
                    lSQLOtherAcc = lSQLOtherAcc + lSQLOtherAccReversed;

                    // Same three-pass layout as the GL-code loop, without the zero-row removal, so
                    // the "< Unspecified GL Code Accom >" row stays even when all its values are
                    // zero.
                    for (int c = 0; c < 3; c++)
                    {
                        mRow = lCurrGCRow;
                        if (c == 0)
                            mCol = 2;
                        else if (c == 1)
                            mCol = 3;
                        else if (c == 2)
                            mCol = 4;

                        List<DBParam> lParametersOtherAccom = new List<DBParam>();

                        switch (c)
                        {
                            case 0:
                                lParametersOtherAccom.Clear();
                                lParameter11 = new DBParam { Name = "@IncludeTax", DBType = DbType.Boolean, Value = lVatIncl };
                                lParametersOtherAccom.Add(lParameter11);
                                // No @GlCode parameter here, because this query does not filter on
                                // a single account.
                                lParameter11 = new DBParam { Name = "@PreviousDayEndID", DBType = DbType.Int32, Value = SelectedDayEnd.ReconID };
                                lParametersOtherAccom.Add(lParameter11);
                                lParameter11 = new DBParam { Name = "@SelectedDayEndID", DBType = DbType.Int32, Value = SelectedDayEnd.ReconID };
                                lParametersOtherAccom.Add(lParameter11);
                                break;
                            case 1:
                                lParametersOtherAccom.Clear();

                                // Month to Date
                                lParameter11 = new DBParam { Name = "@StartDate", DBType = DbType.DateTime, Value = new DateTime(SelectedDayEnd.CloseDate.Year, SelectedDayEnd.CloseDate.Month, 1) };
                                lParametersOtherAccom.Add(lParameter11);
                                lDataTableStartMonth = HelperClass.GetDataSetTable(HelperClass.GetDataSet2("SELECT TOP 1 SalesReconID FROM SdSalesRecon WHERE SalesReconDate >= @StartDate ORDER BY SalesReconDate ASC, SalesReconID ASC", lParametersOtherAccom));
                                lFirstMonthReconID = SelectedDayEnd.ReconID;
                                if (lDataTableStartMonth.Rows.Count > 0)
                                    lFirstMonthReconID = Convert.ToInt32(lDataTableStartMonth.Rows[0].ItemArray[0]);

                                lParametersOtherAccom.Clear();

                                lParameter11 = new DBParam { Name = "@IncludeTax", DBType = DbType.Boolean, Value = lVatIncl };
                                lParametersOtherAccom.Add(lParameter11);

                                lParameter11 = new DBParam { Name = "@PreviousDayEndID", DBType = DbType.Int32, Value = lFirstMonthReconID };
                                lParametersOtherAccom.Add(lParameter11);
                                lParameter11 = new DBParam { Name = "@SelectedDayEndID", DBType = DbType.Int32, Value = SelectedDayEnd.ReconID };
                                lParametersOtherAccom.Add(lParameter11);

                                break;
                            case 2:
                                lParametersOtherAccom.Clear();

                                // Year to Date
                                lParameter11 = new DBParam { Name = "@StartDate", DBType = DbType.DateTime, Value = new DateTime(lYear, lYearEnd, 1) };
                                lParametersOtherAccom.Add(lParameter11);
                                lDataTableStartYear = HelperClass.GetDataSetTable(HelperClass.GetDataSet2("SELECT TOP 1 SalesReconID FROM SdSalesRecon WHERE SalesReconDate >= @StartDate ORDER BY SalesReconDate ASC, SalesReconID ASC", lParametersOtherAccom));
                                lFirstMonthReconID = SelectedDayEnd.ReconID;
                                if (lDataTableStartYear.Rows.Count > 0)
                                    lFirstMonthReconID = Convert.ToInt32(lDataTableStartYear.Rows[0].ItemArray[0]);

                                lParametersOtherAccom.Clear();

                                lParameter11 = new DBParam { Name = "@IncludeTax", DBType = DbType.Boolean, Value = lVatIncl };
                                lParametersOtherAccom.Add(lParameter11);

                                lParameter11 = new DBParam { Name = "@PreviousDayEndID", DBType = DbType.Int32, Value = lFirstMonthReconID };
                                lParametersOtherAccom.Add(lParameter11);
                                lParameter11 = new DBParam { Name = "@SelectedDayEndID", DBType = DbType.Int32, Value = SelectedDayEnd.ReconID };
                                lParametersOtherAccom.Add(lParameter11);
                                break;
                            default:
                                break;
                        }

                        DataTable lDataTableCalcOtherAcc = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(lSQLOtherAcc, lParametersOtherAccom));
                        if (lDataTableCalcOtherAcc.Rows.Count > 0)
                        {
                            foreach (DataRow lRow in lDataTableCalcOtherAcc.Rows)
                            {
                                lTotal = Utils.SQLObjectGetDecimal(lRow[0]);
                                lLastLevy = Utils.SQLObjectGetDecimal(lRow[1]);
                                // As with GL codes, the label is written only in the day pass.
                                if (mCol == 2)
                                    this.mExcelView.setCellValue(mRow, 1, "< Unspecified GL Code Accom >");
                                this.mExcelView.setCellFormat(mRow, mCol, this.mExcelView.getCurrencyFormat());
                                this.mExcelView.setCellValue(mRow++, mCol, lTotal + lLastLevy);
                                // Unspecified amounts go into the same other-accommodation totals,
                                // so "Total Other Accom Revenue" includes them.
                                if (mCol == 2)
                                    lPreviousOtherAccomTotal += lTotal + lLastLevy;
                                else if (mCol == 3)
                                    lLastTotal += lTotal + lLastLevy;
                                else if (mCol == 4)
                                    lYearTotal += lTotal + lLastLevy;
                            }
                        }


                    }
                    // The column cursor goes back to 1 because the passes above left it at 4.
                    // Later label rows such as the meal "Total" rely on mCol being 1.
                    mCol = 1;
                    this.mExcelView.setRowFontBold(mRow);
                    this.mExcelView.setCellValue(mRow, mCol, "Total Other Accom Revenue");
                    this.mExcelView.setCellColor(mRow, mCol, System.Drawing.Color.FromArgb(207, 236, 236));
                    this.mExcelView.setCellFormat(mRow, 2, this.mExcelView.getCurrencyFormat());
                    // Each column's total comes from the running sums of the GL-code rows plus the
                    // unspecified row.
                    this.mExcelView.setCellValue(mRow, 2, lPreviousOtherAccomTotal);
                    this.mExcelView.setCellColor(mRow, 2, System.Drawing.Color.FromArgb(207, 236, 236));
                    this.mExcelView.setCellFormat(mRow, 3, this.mExcelView.getCurrencyFormat());
                    this.mExcelView.setCellValue(mRow, 3, lLastTotal);
                    this.mExcelView.setCellColor(mRow, 3, System.Drawing.Color.FromArgb(207, 236, 236));
                    this.mExcelView.setCellFormat(mRow, 4, this.mExcelView.getCurrencyFormat());
                    this.mExcelView.setCellValue(mRow, 4, lYearTotal);
                    this.mExcelView.setCellColor(mRow, 4, System.Drawing.Color.FromArgb(207, 236, 236));
                    mRow++;

                    // Remembered for packDataPeriod, which writes accommodation plus other
                    // accommodation revenue here and then budget and variance on the next two
                    // rows.
                    Int32 lAfterOtherAccomRow = mRow;

                    this.mExcelView.setRowFontBold(mRow);
                    this.mExcelView.setCellValue(mRow, mCol, "Total (Accom + Other) Revenue");
                    this.mExcelView.setCellColor(mRow, mCol, System.Drawing.Color.FromArgb(207, 236, 236));
                    mRow++;

                    // Label only; packDataPeriod fills the accommodation budget (day, month or
                    // year rule) in each column.
                    this.mExcelView.setRowFontBold(mRow);
                    this.mExcelView.setCellValue(mRow, mCol, "Accom Budget");
                    this.mExcelView.setRowColor(mRow, System.Drawing.Color.FromArgb(252, 213, 180));
                    mRow++;
                    this.mExcelView.setRowFontBold(mRow);
                    this.mExcelView.setCellValue(mRow, mCol, "Accom Variance");
                    this.mExcelView.setRowColor(mRow, System.Drawing.Color.FromArgb(252, 213, 180));
                    mRow++;

                    // Seven labels: banner, five value rows and a total row. packDataPeriod skips
                    // the banner with mRow++ and fills the other six from Data[20] to Data[25].
                    if (pDailyRevenueDetails.IncludeHourly)
                    {
                        this.mExcelView.setCellFontBold(mRow, mCol);
                        this.mExcelView.mergeAndAlign(mRow, mCol, mRow, 4, HorizontalAlignment.Center, VerticalAlignment.Center);
                        this.mExcelView.setCellValue(mRow, mCol, "Hourly Accommodation");
                        this.mExcelView.setCellColor(mRow, mCol, System.Drawing.Color.FromArgb(201, 223, 236));
                        mRow++;
                        this.mExcelView.setCellValue(mRow, mCol, "Hourly Accom Revenue");
                        mRow++;
                        this.mExcelView.setCellValue(mRow, mCol, "No. of Hourly Rooms");
                        mRow++;
                        this.mExcelView.setCellValue(mRow, mCol, "No. of Hourly Reservations");
                        mRow++;
                        this.mExcelView.setCellValue(mRow, mCol, "No. of Hourly Guests");
                        mRow++;
                        this.mExcelView.setCellValue(mRow, mCol, "Other Hourly Revenue");
                        mRow++;
                        this.mExcelView.setRowFontBold(mRow);
                        this.mExcelView.setCellValue(mRow, mCol, "Total Hourly Revenue");
                        this.mExcelView.setCellColor(mRow, mCol, System.Drawing.Color.FromArgb(207, 236, 236));
                        mRow++;
                    }

                    #endregion
                    #region conference revenue
                    // Eight labels: banner, five values and budget/variance. packDataPeriod skips
                    // the banner and writes Data[26] to Data[30], then a budget and a variance.
                    if (lHasConference)
                    {
                        this.mExcelView.setCellFontBold(mRow, mCol);
                        this.mExcelView.mergeAndAlign(mRow, mCol, mRow, 4, HorizontalAlignment.Center, VerticalAlignment.Center);
                        this.mExcelView.setCellValue(mRow, mCol, "Conference");
                        this.mExcelView.setCellColor(mRow, mCol, System.Drawing.Color.FromArgb(201, 223, 236));
                        mRow++;
                        this.mExcelView.setCellValue(mRow, mCol, "Venue Hire");
                        mRow++;
                        this.mExcelView.setCellValue(mRow, mCol, "Total Conference Delegates");
                        mRow++;
                        this.mExcelView.setCellValue(mRow, mCol, "Average Room Hire per Delegate");
                        mRow++;
                        this.mExcelView.setCellValue(mRow, mCol, "Other Conf Revenue");
                        mRow++;
                        this.mExcelView.setRowFontBold(mRow);
                        this.mExcelView.setCellValue(mRow, mCol, "Total Conf Revenue");
                        this.mExcelView.setCellColor(mRow, mCol, System.Drawing.Color.FromArgb(207, 236, 236));
                        mRow++;
                        this.mExcelView.setRowFontBold(mRow);
                        this.mExcelView.setCellValue(mRow, mCol, "Conf Budget");
                        this.mExcelView.setRowColor(mRow, System.Drawing.Color.FromArgb(252, 213, 180));
                        mRow++;
                        this.mExcelView.setRowFontBold(mRow);
                        this.mExcelView.setCellValue(mRow, mCol, "Conf Variance");
                        this.mExcelView.setRowColor(mRow, System.Drawing.Color.FromArgb(252, 213, 180));
                        mRow++;
                    }
                    #endregion
                    #region meal category/covers
                    // From here on, rows are written in full in this pass; packDataPeriod does not
                    // revisit them.
                    this.mExcelView.setCellFontBold(mRow, 1);
                    this.mExcelView.mergeAndAlign(mRow, 1, mRow, 4, HorizontalAlignment.Center, VerticalAlignment.Center);
                    this.mExcelView.setCellValue(mRow, 1, "Covers");
                    this.mExcelView.setCellColor(mRow, 1, System.Drawing.Color.FromArgb(201, 223, 236));
                    mRow++;

                    // Sums Covers over closed POS tabs that have at least one transaction in the
                    // ID range tagged with the breakfast meal time. Because the tabs are matched
                    // with IN, a tab with several such transactions is counted once. The lunch and
                    // dinner queries below differ only in the meal time.
                    string BreakFastLang = " SELECT SUM(PT.Covers) FROM SdPosTabs PT" +
                                            " WHERE PT.PosTabID IN" +
                                             " (SELECT T.PosTabID FROM  SdTransactions T" +
                                              " WHERE PT.Closed  = " + DatabaseHandler.SQLBoolean(true) +
                                              " AND T.SalesReconID IN" +
                                              " (SELECT S.SalesReconID FROM SdSalesRecon S" +
                                              " WHERE S.SalesReconID >= @PreviousDayEndID AND S.SalesReconID <= @SelectedDayEndID AND S.SalesReconID > 0) " +
                                               " AND T.MealCategoryTimeID IS NOT NULL AND T.MealCategoryTimeID = " + ((Int32)Utils.MealCategoryTimeEnum.Breakfast).ToString() + ");";
                    string LunchLang = " SELECT SUM(PT.Covers) FROM SdPosTabs PT" +
                                        " WHERE PT.PosTabID IN" +
                                         " (SELECT T.PosTabID FROM  SdTransactions T" +
                                          " WHERE PT.Closed  = " + DatabaseHandler.SQLBoolean(true) +
                                          " AND T.SalesReconID IN" +
                                          " (SELECT S.SalesReconID FROM SdSalesRecon S" +
                                          " WHERE S.SalesReconID >= @PreviousDayEndID AND S.SalesReconID <= @SelectedDayEndID AND S.SalesReconID > 0) " +
                                           " AND T.MealCategoryTimeID IS NOT NULL AND T.MealCategoryTimeID = " + ((Int32)Utils.MealCategoryTimeEnum.Lunch).ToString() + ");";
                    string DinnerLang = " SELECT SUM(PT.Covers) FROM SdPosTabs PT" +
                                        " WHERE PT.PosTabID IN" +
                                         " (SELECT T.PosTabID FROM  SdTransactions T" +
                                          " WHERE PT.Closed  = " + DatabaseHandler.SQLBoolean(true) +
                                          " AND T.SalesReconID IN" +
                                          " (SELECT S.SalesReconID FROM SdSalesRecon S" +
                                          " WHERE S.SalesReconID >= @PreviousDayEndID AND S.SalesReconID <= @SelectedDayEndID AND S.SalesReconID > 0) " +
                                           " AND T.MealCategoryTimeID IS NOT NULL AND T.MealCategoryTimeID = " + ((Int32)Utils.MealCategoryTimeEnum.Dinner).ToString() + ");";
                    // Covers for each meal and period: plain names are the day, "Last" names are
                    // month to date, and "Year" names are year to date.
                    decimal lBreakfastCovers = 0M;
                    decimal lLunchCovers = 0M;
                    decimal lDinnerCovers = 0M;
                    decimal lLastBreakfastCovers = 0M;
                    decimal lLastLunchCovers = 0M;
                    decimal lLastDinnerCovers = 0M;
                    decimal lYearBreakfastCovers = 0M;
                    decimal lYearLunchCovers = 0M;
                    decimal lYearDinnerCovers = 0M;

                    List<DataSet> lDataSetsCovers = new List<DataSet>();

                    List<DBParam> lParameters16 = new List<DBParam>();
                    // The covers SQL references only the two ID parameters; the date parameters
                    // are supplied as well.
                    DBParam lParameter16 = new DBParam { Name = "@PreviousDayEndID", DBType = DbType.Int32, Value = SelectedDayEnd.ReconID };
                    lParameters16.Add(lParameter16);
                    lParameter16 = new DBParam { Name = "@SelectedDayEndID", DBType = DbType.Int32, Value = SelectedDayEnd.ReconID };
                    lParameters16.Add(lParameter16);
                    lParameter16 = new DBParam { Name = "@SelectedDayEndDate", DBType = DbType.DateTime, Value = SelectedDayEnd.CloseDate };
                    lParameters16.Add(lParameter16);
                    lParameter16 = new DBParam { Name = "@PreviousDayEndDate", DBType = DbType.DateTime, Value = PreviousDayEnd.CloseDate };
                    lParameters16.Add(lParameter16);
                    getSQLParamString(lParameters16);
                    // The three statements end with semicolons, so the DataSet holds three tables
                    // in the order breakfast, lunch, dinner. The loop below relies on that order
                    // (d = 0, 1, 2).
                    DataSet lDataSetCategory = HelperClass.GetDataSet2(BreakFastLang + LunchLang + DinnerLang, lParameters16);
                    lDataSetsCovers.Add(lDataSetCategory);
                    lParameters16.Clear();
                    // Month to Date
                    lParameter16 = new DBParam { Name = "@StartDate", DBType = DbType.DateTime, Value = new DateTime(SelectedDayEnd.CloseDate.Year, SelectedDayEnd.CloseDate.Month, 1) };
                    // Month start lookup again, this time for the covers query.
                    lParameters16.Add(lParameter16);
                    lDataTableStartMonth = HelperClass.GetDataSetTable(HelperClass.GetDataSet2("SELECT TOP 1 SalesReconID FROM SdSalesRecon WHERE SalesReconDate >= @StartDate ORDER BY SalesReconDate ASC, SalesReconID ASC", lParameters16));
                    lFirstMonthReconID = SelectedDayEnd.ReconID;
                    if (lDataTableStartMonth.Rows.Count > 0)
                        lFirstMonthReconID = Convert.ToInt32(lDataTableStartMonth.Rows[0].ItemArray[0]);
                    lParameters16.Clear();
                    lParameter16 = new DBParam { Name = "@PreviousDayEndID", DBType = DbType.Int32, Value = lFirstMonthReconID };
                    lParameters16.Add(lParameter16);
                    lParameter16 = new DBParam { Name = "@SelectedDayEndID", DBType = DbType.Int32, Value = SelectedDayEnd.ReconID };
                    lParameters16.Add(lParameter16);
                    lParameter16 = new DBParam { Name = "@SelectedDayEndDate", DBType = DbType.DateTime, Value = SelectedDayEnd.CloseDate };
                    lParameters16.Add(lParameter16);
                    lParameter16 = new DBParam { Name = "@PreviousDayEndDate", DBType = DbType.DateTime, Value = new DateTime(SelectedDayEnd.CloseDate.Year, SelectedDayEnd.CloseDate.Month, 1) };
                    lParameters16.Add(lParameter16);
                    getSQLParamString(lParameters16);
                    DataSet lDataSetCategory1 = HelperClass.GetDataSet2(BreakFastLang + LunchLang + DinnerLang, lParameters16);
                    lDataSetsCovers.Add(lDataSetCategory1);
                    lParameters16.Clear();
                    // Year to Date
                    lParameter16 = new DBParam { Name = "@StartDate", DBType = DbType.DateTime, Value = new DateTime(lYear, lYearEnd, 1) };
                    // Year start lookup again, this time for the covers query.
                    lParameters16.Add(lParameter16);
                    lDataTableStartYear = HelperClass.GetDataSetTable(HelperClass.GetDataSet2("SELECT TOP 1 SalesReconID FROM SdSalesRecon WHERE SalesReconDate >= @StartDate ORDER BY SalesReconDate ASC, SalesReconID ASC", lParameters16));
                    lFirstMonthReconID = SelectedDayEnd.ReconID;
                    if (lDataTableStartYear.Rows.Count > 0)
                        lFirstMonthReconID = Convert.ToInt32(lDataTableStartYear.Rows[0].ItemArray[0]);
                    lParameters16.Clear();
                    lParameter16 = new DBParam { Name = "@PreviousDayEndID", DBType = DbType.Int32, Value = lFirstMonthReconID };
                    lParameters16.Add(lParameter16);
                    lParameter16 = new DBParam { Name = "@SelectedDayEndID", DBType = DbType.Int32, Value = SelectedDayEnd.ReconID };
                    lParameters16.Add(lParameter16);
                    lParameter16 = new DBParam { Name = "@SelectedDayEndDate", DBType = DbType.DateTime, Value = SelectedDayEnd.CloseDate };
                    lParameters16.Add(lParameter16);
                    lParameter16 = new DBParam { Name = "@PreviousDayEndDate", DBType = DbType.DateTime, Value = new DateTime(lYear, lYearEnd, 1) };
                    lParameters16.Add(lParameter16);
                    getSQLParamString(lParameters16);
                    DataSet lDataSetCategory2 = HelperClass.GetDataSet2(BreakFastLang + LunchLang + DinnerLang, lParameters16);
                    lDataSetsCovers.Add(lDataSetCategory2);

                    if (lDataSetsCovers != null && lDataSetsCovers.Count > 0)
                    {
                        // c selects the period (0 day, 1 month, 2 year) and d the meal table. Each
                        // table holds the single SUM row, and a later row would overwrite an
                        // earlier one.
                        for (int c = 0; c < lDataSetsCovers.Count; c++)
                        {
                            for (int d = 0; d < lDataSetsCovers[c].Tables.Count; d++)
                            {
                                foreach (DataRow lRow in lDataSetsCovers[c].Tables[d].Rows)
                                {
                                    switch (c)
                                    {
                                        case 0:
                                            switch (d)
                                            {
                                                case 0:
                                                    lBreakfastCovers = Utils.SQLObjectGetDecimal(lRow[0]);
                                                    break;
                                                case 1:
                                                    lLunchCovers = Utils.SQLObjectGetDecimal(lRow[0]);
                                                    break;
                                                case 2:
                                                    lDinnerCovers = Utils.SQLObjectGetDecimal(lRow[0]);
                                                    break;
                                                default:
                                                    break;
                                            }
                                            break;
                                        case 1:
                                            switch (d)
                                            {
                                                case 0:
                                                    lLastBreakfastCovers = Utils.SQLObjectGetDecimal(lRow[0]);
                                                    break;
                                                case 1:
                                                    lLastLunchCovers = Utils.SQLObjectGetDecimal(lRow[0]);
                                                    break;
                                                case 2:
                                                    lLastDinnerCovers = Utils.SQLObjectGetDecimal(lRow[0]);
                                                    break;
                                                default:
                                                    break;
                                            }
                                            break;
                                        case 2:
                                            switch (d)
                                            {
                                                case 0:
                                                    lYearBreakfastCovers = Utils.SQLObjectGetDecimal(lRow[0]);
                                                    break;
                                                case 1:
                                                    lYearLunchCovers = Utils.SQLObjectGetDecimal(lRow[0]);
                                                    break;
                                                case 2:
                                                    lYearDinnerCovers = Utils.SQLObjectGetDecimal(lRow[0]);
                                                    break;
                                                default:
                                                    break;
                                            }
                                            break;
                                        default:
                                            break;
                                    }
                                }
                            }
                        }
                        // The covers rows are counts, so no currency format is applied.
                        this.mExcelView.setCellValue(mRow, 1, "Breakfast Covers");
                        this.mExcelView.setCellValue(mRow, 2, lBreakfastCovers);
                        this.mExcelView.setCellValue(mRow, 3, lLastBreakfastCovers);
                        this.mExcelView.setCellValue(mRow++, 4, lYearBreakfastCovers);
                        this.mExcelView.setCellValue(mRow, 1, "Lunch Covers");
                        this.mExcelView.setCellValue(mRow, 2, lLunchCovers);
                        this.mExcelView.setCellValue(mRow, 3, lLastLunchCovers);
                        this.mExcelView.setCellValue(mRow++, 4, lYearLunchCovers);
                        this.mExcelView.setCellValue(mRow, 1, "Dinner Covers");
                        this.mExcelView.setCellValue(mRow, 2, lDinnerCovers);
                        this.mExcelView.setCellValue(mRow, 3, lLastDinnerCovers);
                        this.mExcelView.setCellValue(mRow++, 4, lYearDinnerCovers);
                        #endregion
                        #region breakfast/lunch/dinner with/without split gl codes
                        // POS product revenue per column, filled by whichever layout branch runs.
                        // It becomes TotalPOSProd and feeds the grand totals.
                        decimal lProductTotal = 0;
                        decimal lLastProductTotal = 0;
                        decimal lYearProductTotal = 0;


                        if (pDailyRevenueDetails.SplitGL)
                        {
                            // Totals per GL-code group for the split layout. They are reset after
                            // every list entry, and only the first entry of each GL code writes
                            // anything.
                            decimal lTotal2 = 0M;
                            decimal lTotal3 = 0M;
                            decimal lTotal4 = 0M;

                            List<MealCategory> lMealCats = new List<MealCategory>();

                            // Tables[2] rows of the day dataset: column 0 meal category ID, column
                            // 1 GL code, column 2 amount. Rows with the same (category, GL code)
                            // are merged into one entry.
                            foreach (DataRow lRow in lDataSets[0].Tables[2].Rows)
                            {
                                MealCategory lMealCat = new MealCategory();
                                lMealCat.MealCatID = Utils.SQLObjectGetId(lRow[0]);
                                lMealCat.GlCode = Utils.SQLObjectGetString(lRow[1]);
                                lMealCat.GlTotalCol2 = Utils.SQLObjectGetDecimal(lRow[2]);

                                // Empty GL codes are renamed to one placeholder so they group
                                // together and sort like any other code.
                                if (String.IsNullOrEmpty(lMealCat.GlCode))
                                    lMealCat.GlCode = "< Unspecified GL Code >";

                                // When no entry matches, Find returns default(MealCategory) with
                                // MealCatID 0, which is why the test is <= 0. Entries whose own
                                // MealCatID is 0 or negative therefore never merge; each is added
                                // separately and summed later by the no-meal loop.
                                MealCategory lMCRow = lMealCats.Find(RC => RC.MealCatID == lMealCat.MealCatID && RC.GlCode == lMealCat.GlCode);
                                if (lMCRow.MealCatID <= 0)
                                {
                                    lMealCats.Add(lMealCat);
                                }
                                else
                                {
                                    // MealCategory is a struct, so the found entry is a copy. It
                                    // is updated and then written back by replacing the list
                                    // element at its index.
                                    Int32 lIndex = lMealCats.IndexOf(lMCRow);
                                    lMCRow.GlTotalCol2 += lMealCat.GlTotalCol2;
                                    lMealCats.RemoveAt(lIndex);
                                    lMealCats.Insert(lIndex, lMCRow);
                                }
                            }

                            // Month-to-date rows merge into the same list, filling GlTotalCol3 on
                            // existing keys or adding new entries with only that column set.
                            foreach (DataRow lRow in lDataSets[1].Tables[2].Rows)
                            {
                                MealCategory lMealCat = new MealCategory();
                                lMealCat.MealCatID = Utils.SQLObjectGetId(lRow[0]);
                                lMealCat.GlCode = Utils.SQLObjectGetString(lRow[1]);
                                lMealCat.GlTotalCol3 = Utils.SQLObjectGetDecimal(lRow[2]);

                                if (String.IsNullOrEmpty(lMealCat.GlCode))
                                    lMealCat.GlCode = "< Unspecified GL Code >";

                                MealCategory lMCRow = lMealCats.Find(RC => RC.MealCatID == lMealCat.MealCatID && RC.GlCode == lMealCat.GlCode);
                                if (lMCRow.MealCatID <= 0)
                                {
                                    lMealCats.Add(lMealCat);
                                }
                                else
                                {
                                    Int32 lIndex = lMealCats.IndexOf(lMCRow);
                                    lMCRow.GlTotalCol3 += lMealCat.GlTotalCol3;
                                    lMealCats.RemoveAt(lIndex);
                                    lMealCats.Insert(lIndex, lMCRow);
                                }
                            }

                            // Year-to-date rows are merged the same way into GlTotalCol4.
                            foreach (DataRow lRow in lDataSets[2].Tables[2].Rows)
                            {
                                MealCategory lMealCat = new MealCategory();
                                lMealCat.MealCatID = Utils.SQLObjectGetId(lRow[0]);
                                lMealCat.GlCode = Utils.SQLObjectGetString(lRow[1]);
                                lMealCat.GlTotalCol4 = Utils.SQLObjectGetDecimal(lRow[2]);

                                if (String.IsNullOrEmpty(lMealCat.GlCode))
                                    lMealCat.GlCode = "< Unspecified GL Code >";

                                MealCategory lMCRow = lMealCats.Find(RC => RC.MealCatID == lMealCat.MealCatID && RC.GlCode == lMealCat.GlCode);
                                if (lMCRow.MealCatID <= 0)
                                {
                                    lMealCats.Add(lMealCat);
                                }
                                else
                                {
                                    Int32 lIndex = lMealCats.IndexOf(lMCRow);
                                    lMCRow.GlTotalCol4 += lMealCat.GlTotalCol4;
                                    lMealCats.RemoveAt(lIndex);
                                    lMealCats.Insert(lIndex, lMCRow);
                                }
                            }

                            // Sorting by GL code makes all entries of one code adjacent, which the
                            // change-of-code check below relies on to print one block per code.
                            lMealCats = lMealCats.OrderBy(o => o.GlCode).ToList();

                            string lGlCode = "";
                            foreach (MealCategory lMealCat in lMealCats)
                            {
                                // A block is written only when the GL code changes. Later entries
                                // with the same code fall through to the reset of lTotal2 to
                                // lTotal4.
                                if (lGlCode != lMealCat.GlCode)
                                {
                                    lGlCode = lMealCat.GlCode;

                                    this.mExcelView.setCellFontBold(mRow, 1);
                                    this.mExcelView.mergeAndAlign(mRow, 1, mRow, 4, HorizontalAlignment.Center, VerticalAlignment.Center);
                                    this.mExcelView.setCellValue(mRow, 1, lMealCat.GlCode);
                                    this.mExcelView.setCellColor(mRow, 1, System.Drawing.Color.FromArgb(201, 223, 236));
                                    mRow++;

                                    decimal lTotBreakfast = 0;
                                    decimal lTotLunch = 0;
                                    decimal lTotDinner = 0;

                                    decimal lLastTotBreakfast = 0;
                                    decimal lLastTotLunch = 0;
                                    decimal lLastTotDinner = 0;

                                    decimal lYearTotBreakfast = 0;
                                    decimal lYearTotLunch = 0;
                                    decimal lYearTotDinner = 0;

                                    // breakfast
                                    foreach (MealCategory lMC in lMealCats)
                                    {
                                        // Sums every entry with this GL code and the breakfast
                                        // meal ID. Example: entries with 100/400/900 and 50/50/50
                                        // give 150/450/950 across the three columns.
                                        if (lMealCat.GlCode == lMC.GlCode && lMC.MealCatID == (Int32)Utils.MealCategoryTimeEnum.Breakfast)
                                        {
                                            lTotBreakfast += lMC.GlTotalCol2;
                                            lLastTotBreakfast += lMC.GlTotalCol3;
                                            lYearTotBreakfast += lMC.GlTotalCol4;
                                        }
                                    }

                                    this.mExcelView.setCellValue(mRow, 1, "Breakfast Revenue");
                                    this.mExcelView.setCellFormat(mRow, 2, this.mExcelView.getCurrencyFormat());
                                    this.mExcelView.setCellValue(mRow, 2, lTotBreakfast);
                                    this.mExcelView.setCellFormat(mRow, 3, this.mExcelView.getCurrencyFormat());
                                    this.mExcelView.setCellValue(mRow, 3, lLastTotBreakfast);
                                    this.mExcelView.setCellFormat(mRow, 4, this.mExcelView.getCurrencyFormat());
                                    this.mExcelView.setCellValue(mRow, 4, lYearTotBreakfast);

                                    // The per-code block total and the overall product total both
                                    // receive the same breakfast figures.
                                    lTotal2 += lTotBreakfast;
                                    lTotal3 += lLastTotBreakfast;
                                    lTotal4 += lYearTotBreakfast;

                                    lProductTotal += lTotBreakfast;
                                    lLastProductTotal += lLastTotBreakfast;
                                    lYearProductTotal += lYearTotBreakfast;

                                    mRow++;

                                    // lunch
                                    foreach (MealCategory lMC in lMealCats)
                                    {
                                        if (lMealCat.GlCode == lMC.GlCode && lMC.MealCatID == (Int32)Utils.MealCategoryTimeEnum.Lunch)
                                        {
                                            lTotLunch += lMC.GlTotalCol2;
                                            lLastTotLunch += lMC.GlTotalCol3;
                                            lYearTotLunch += lMC.GlTotalCol4;
                                        }
                                    }

                                    this.mExcelView.setCellValue(mRow, 1, "Lunch Revenue");
                                    this.mExcelView.setCellFormat(mRow, 2, this.mExcelView.getCurrencyFormat());
                                    this.mExcelView.setCellValue(mRow, 2, lTotLunch);
                                    this.mExcelView.setCellFormat(mRow, 3, this.mExcelView.getCurrencyFormat());
                                    this.mExcelView.setCellValue(mRow, 3, lLastTotLunch);
                                    this.mExcelView.setCellFormat(mRow, 4, this.mExcelView.getCurrencyFormat());
                                    this.mExcelView.setCellValue(mRow, 4, lYearTotLunch);

                                    lTotal2 += lTotLunch;
                                    lTotal3 += lLastTotLunch;
                                    lTotal4 += lYearTotLunch;

                                    lProductTotal += lTotLunch;
                                    lLastProductTotal += lLastTotLunch;
                                    lYearProductTotal += lYearTotLunch;

                                    mRow++;

                                    // dinner
                                    foreach (MealCategory lMC in lMealCats)
                                    {
                                        if (lMealCat.GlCode == lMC.GlCode && lMC.MealCatID == (Int32)Utils.MealCategoryTimeEnum.Dinner)
                                        {
                                            lTotDinner += lMC.GlTotalCol2;
                                            lLastTotDinner += lMC.GlTotalCol3;
                                            lYearTotDinner += lMC.GlTotalCol4;
                                        }
                                    }

                                    this.mExcelView.setCellValue(mRow, 1, "Dinner Revenue");
                                    this.mExcelView.setCellFormat(mRow, 2, this.mExcelView.getCurrencyFormat());
                                    this.mExcelView.setCellValue(mRow, 2, lTotDinner);
                                    this.mExcelView.setCellFormat(mRow, 3, this.mExcelView.getCurrencyFormat());
                                    this.mExcelView.setCellValue(mRow, 3, lLastTotDinner);
                                    this.mExcelView.setCellFormat(mRow, 4, this.mExcelView.getCurrencyFormat());
                                    this.mExcelView.setCellValue(mRow, 4, lYearTotDinner);

                                    lTotal2 += lTotDinner;
                                    lTotal3 += lLastTotDinner;
                                    lTotal4 += lYearTotDinner;

                                    lProductTotal += lTotDinner;
                                    lLastProductTotal += lLastTotDinner;
                                    lYearProductTotal += lYearTotDinner;

                                    mRow++;

                                    // no meal cat
                                    decimal lTotNoMeal = 0;
                                    decimal lLastTotNoMeal = 0;
                                    decimal lYearTotNoMeal = 0;
                                    // Entries with MealCatID 0 or below, meaning no meal category,
                                    // are summed for this GL code.
                                    foreach (MealCategory lMC in lMealCats)
                                    {
                                        if (lMealCat.GlCode == lMC.GlCode && lMC.MealCatID <= 0)
                                        {
                                            lTotNoMeal += lMC.GlTotalCol2;
                                            lLastTotNoMeal += lMC.GlTotalCol3;
                                            lYearTotNoMeal += lMC.GlTotalCol4;
                                        }
                                    }
                                    // The row appears only if the three columns do not sum to
                                    // zero. Example: 10, -10 and 0 hide the row even though the
                                    // day and month values are not zero.
                                    if ((lTotNoMeal + lLastTotNoMeal + lYearTotNoMeal) != 0)
                                    {
                                        this.mExcelView.setCellValue(mRow, 1, "< Unspecified Meal Category >");
                                        this.mExcelView.setCellFormat(mRow, 2, this.mExcelView.getCurrencyFormat());
                                        this.mExcelView.setCellValue(mRow, 2, lTotNoMeal);
                                        this.mExcelView.setCellFormat(mRow, 3, this.mExcelView.getCurrencyFormat());
                                        this.mExcelView.setCellValue(mRow, 3, lLastTotNoMeal);
                                        this.mExcelView.setCellFormat(mRow, 4, this.mExcelView.getCurrencyFormat());
                                        this.mExcelView.setCellValue(mRow, 4, lYearTotNoMeal);

                                        lProductTotal += lTotNoMeal;
                                        lLastProductTotal += lLastTotNoMeal;
                                        lYearProductTotal += lYearTotNoMeal;

                                        lTotal2 += lTotNoMeal;
                                        lTotal3 += lLastTotNoMeal;
                                        lTotal4 += lYearTotNoMeal;

                                        mRow++;
                                    }

                                    // mCol is 1 here, set after the other-accommodation total row,
                                    // so "Total" goes into the label column.
                                    this.mExcelView.setRowFontBold(mRow);
                                    this.mExcelView.setCellValue(mRow, mCol, "Total");
                                    this.mExcelView.setCellColor(mRow, mCol, System.Drawing.Color.FromArgb(207, 236, 236));
                                    this.mExcelView.setCellFormat(mRow, 2, this.mExcelView.getCurrencyFormat());
                                    this.mExcelView.setCellValue(mRow, 2, lTotal2);
                                    this.mExcelView.setCellColor(mRow, 2, System.Drawing.Color.FromArgb(207, 236, 236));
                                    this.mExcelView.setCellFormat(mRow, 3, this.mExcelView.getCurrencyFormat());
                                    this.mExcelView.setCellValue(mRow, 3, lTotal3);
                                    this.mExcelView.setCellColor(mRow, 3, System.Drawing.Color.FromArgb(207, 236, 236));
                                    this.mExcelView.setCellFormat(mRow, 4, this.mExcelView.getCurrencyFormat());
                                    this.mExcelView.setCellValue(mRow, 4, lTotal4);
                                    this.mExcelView.setCellColor(mRow, 4, System.Drawing.Color.FromArgb(207, 236, 236));

                                    mRow++;
                                }
                                // Clears the block totals so the next GL code starts from zero.
                                lTotal2 = 0M;
                                lTotal3 = 0M;
                                lTotal4 = 0M;
                            }
                        }
                        #endregion
                        #region product revenue by revenue centre
                        else
                        {
                            // Tables[3] rows: column 0 centre ID, 1 centre name, 2 GL code, 3
                            // amount, 4 monthly budget, 5 year budget. They are merged by (centre
                            // ID, GL code) across the three datasets.
                            List<RevCentre> lRevCentres = new List<RevCentre>();

                            foreach (DataRow lRow in lDataSets[0].Tables[3].Rows)
                            {
                                RevCentre lRevCentre = new RevCentre();
                                lRevCentre.RCentreID = Utils.SQLObjectGetId(lRow[0]);
                                lRevCentre.RCentre = Utils.SQLObjectGetString(lRow[1]);
                                lRevCentre.GlCode = Utils.SQLObjectGetString(lRow[2]);
                                lRevCentre.GlTotalCol2 = Utils.SQLObjectGetDecimal(lRow[3]);
                                lRevCentre.RCBudget = Utils.SQLObjectGetDecimal(lRow[4]);
                                lRevCentre.RCBudgetYear = Utils.SQLObjectGetDecimal(lRow[5]);

                                RevCentre lRCRow = lRevCentres.Find(RC => RC.RCentreID == lRevCentre.RCentreID && RC.GlCode == lRevCentre.GlCode);
                                // The absence test relies on default(RevCentre) having a null
                                // name. A centre whose name is empty is therefore never merged,
                                // and each of its rows is added separately.
                                if (string.IsNullOrEmpty(lRCRow.RCentre))
                                {
                                    lRevCentres.Add(lRevCentre);
                                }
                                else
                                {
                                    // Write-back through the index, because RevCentre is a struct
                                    // and lRCRow is a copy.
                                    Int32 lIndex = lRevCentres.IndexOf(lRCRow);
                                    lRCRow.GlTotalCol2 += lRevCentre.GlTotalCol2;
                                    lRevCentres.RemoveAt(lIndex);
                                    lRevCentres.Insert(lIndex, lRCRow);
                                }
                            }

                            foreach (DataRow lRow in lDataSets[1].Tables[3].Rows)
                            {
                                RevCentre lRevCentre = new RevCentre();
                                lRevCentre.RCentreID = Utils.SQLObjectGetId(lRow[0]);
                                lRevCentre.RCentre = Utils.SQLObjectGetString(lRow[1]);
                                lRevCentre.GlCode = Utils.SQLObjectGetString(lRow[2]);
                                lRevCentre.GlTotalCol3 = Utils.SQLObjectGetDecimal(lRow[3]);
                                lRevCentre.RCBudget = Utils.SQLObjectGetDecimal(lRow[4]);
                                lRevCentre.RCBudgetYear = Utils.SQLObjectGetDecimal(lRow[5]);

                                RevCentre lRCRow = lRevCentres.Find(RC => RC.RCentreID == lRevCentre.RCentreID && RC.GlCode == lRevCentre.GlCode);
                                if (string.IsNullOrEmpty(lRCRow.RCentre))
                                {
                                    lRevCentres.Add(lRevCentre);
                                }
                                else
                                {
                                    Int32 lIndex = lRevCentres.IndexOf(lRCRow);
                                    lRCRow.GlTotalCol3 += lRevCentre.GlTotalCol3;
                                    lRevCentres.RemoveAt(lIndex);
                                    lRevCentres.Insert(lIndex, lRCRow);
                                }
                            }

                            foreach (DataRow lRow in lDataSets[2].Tables[3].Rows)
                            {
                                RevCentre lRevCentre = new RevCentre();
                                lRevCentre.RCentreID = Utils.SQLObjectGetId(lRow[0]);
                                lRevCentre.RCentre = Utils.SQLObjectGetString(lRow[1]);
                                lRevCentre.GlCode = Utils.SQLObjectGetString(lRow[2]);
                                lRevCentre.GlTotalCol4 = Utils.SQLObjectGetDecimal(lRow[3]);
                                lRevCentre.RCBudget = Utils.SQLObjectGetDecimal(lRow[4]);
                                lRevCentre.RCBudgetYear = Utils.SQLObjectGetDecimal(lRow[5]);

                                RevCentre lRCRow = lRevCentres.Find(RC => RC.RCentreID == lRevCentre.RCentreID && RC.GlCode == lRevCentre.GlCode);
                                if (string.IsNullOrEmpty(lRCRow.RCentre))
                                {
                                    lRevCentres.Add(lRevCentre);
                                }
                                else
                                {
                                    Int32 lIndex = lRevCentres.IndexOf(lRCRow);
                                    lRCRow.GlTotalCol4 += lRevCentre.GlTotalCol4;
                                    lRevCentres.RemoveAt(lIndex);
                                    lRevCentres.Insert(lIndex, lRCRow);
                                }
                            }

                            // Sorting by name groups each centre's GL rows together, so a centre
                            // change means the previous centre's block is complete.
                            lRevCentres = lRevCentres.OrderBy(o => o.RCentre).ToList();

                            // -1 means no centre has been printed yet. Totals are printed only for
                            // a positive previous ID, so centres with ID 0 or below get no total,
                            // budget or variance rows.
                            Int32 lPrevRC = -1;
                            foreach (RevCentre lRevCentre in lRevCentres)
                            {
                                // GL rows whose three columns sum to zero are hidden and cannot
                                // start a new centre block. Their amounts still go into
                                // getRCentreTotals sums.
                                if (lRevCentre.GlTotalCol2 + lRevCentre.GlTotalCol3 + lRevCentre.GlTotalCol4 != 0)
                                {
                                    // On a change of centre, the finished centre gets its Total,
                                    // Budget and Variance rows before the new centre's banner.
                                    if (lPrevRC > 0 && lPrevRC != lRevCentre.RCentreID)
                                    {
                                        RevCentre lRCTotals = getRCentreTotals(lPrevRC, lRevCentres);

                                        this.mExcelView.setRowFontBold(mRow);
                                        this.mExcelView.setCellValue(mRow, mCol, "Total");
                                        this.mExcelView.setCellColor(mRow, mCol, System.Drawing.Color.FromArgb(207, 236, 236));
                                        this.mExcelView.setCellFormat(mRow, 2, this.mExcelView.getCurrencyFormat());
                                        this.mExcelView.setCellValue(mRow, 2, lRCTotals.GlTotalCol2);
                                        this.mExcelView.setCellColor(mRow, 2, System.Drawing.Color.FromArgb(207, 236, 236));
                                        this.mExcelView.setCellFormat(mRow, 3, this.mExcelView.getCurrencyFormat());
                                        this.mExcelView.setCellValue(mRow, 3, lRCTotals.GlTotalCol3);
                                        this.mExcelView.setCellColor(mRow, 3, System.Drawing.Color.FromArgb(207, 236, 236));
                                        this.mExcelView.setCellFormat(mRow, 4, this.mExcelView.getCurrencyFormat());
                                        this.mExcelView.setCellValue(mRow, 4, lRCTotals.GlTotalCol4);
                                        this.mExcelView.setCellColor(mRow, 4, System.Drawing.Color.FromArgb(207, 236, 236));

                                        mRow++;

                                        // Daily budget is the monthly budget divided by the days
                                        // in the month, and month to date is that times the close
                                        // day. Example: 3000 over 30 days is 100 per day; closing
                                        // on the 12th gives 1200.
                                        decimal lBudget = lRCTotals.RCBudget / lDaysInMonth;
                                        decimal lLastPeriodBudget = lBudget * SelectedDayEnd.CloseDate.Day;

                                        this.mExcelView.setRowFontBold(mRow);
                                        this.mExcelView.setCellValue(mRow, mCol, "Budget");
                                        this.mExcelView.setRowColor(mRow, System.Drawing.Color.FromArgb(252, 213, 180));
                                        this.mExcelView.setCellFormat(mRow, 2, this.mExcelView.getCurrencyFormat());
                                        this.mExcelView.setCellValue(mRow, 2, lBudget);
                                        // Day budget goes into lLvlBudgetTotal, month-to-date into
                                        // lYrBudgetTotal and the year budget into lBudgetTotal.
                                        // These become GrandBudget for columns 2, 3 and 4.
                                        lLvlBudgetTotal += lBudget;
                                        this.mExcelView.setCellFormat(mRow, 3, this.mExcelView.getCurrencyFormat());
                                        this.mExcelView.setCellValue(mRow, 3, lLastPeriodBudget);
                                        lYrBudgetTotal += lLastPeriodBudget;
                                        this.mExcelView.setCellFormat(mRow, 4, this.mExcelView.getCurrencyFormat());
                                        this.mExcelView.setCellValue(mRow, 4, lRCTotals.RCBudgetYear);
                                        lBudgetTotal += lRCTotals.RCBudgetYear;
                                        mRow++;

                                        this.mExcelView.setRowFontBold(mRow);
                                        this.mExcelView.setCellValue(mRow, mCol, "Variance");
                                        this.mExcelView.setRowColor(mRow, System.Drawing.Color.FromArgb(252, 213, 180));
                                        this.mExcelView.setCellFormat(mRow, 2, this.mExcelView.getCurrencyFormat());
                                        // Variance is actual minus budget. Example: 130 revenue
                                        // against a 100 daily budget gives 30, and 80 gives -20.
                                        this.mExcelView.setCellValue(mRow, 2, lRCTotals.GlTotalCol2 - lBudget);
                                        lLvlVarianceTotal += lRCTotals.GlTotalCol2 - lBudget;
                                        this.mExcelView.setCellFormat(mRow, 3, this.mExcelView.getCurrencyFormat());
                                        this.mExcelView.setCellValue(mRow, 3, lRCTotals.GlTotalCol3 - lLastPeriodBudget);
                                        lYrVarianceTotal += lRCTotals.GlTotalCol3 - lLastPeriodBudget;
                                        this.mExcelView.setCellFormat(mRow, 4, this.mExcelView.getCurrencyFormat());
                                        this.mExcelView.setCellValue(mRow, 4, lRCTotals.GlTotalCol4 - lRCTotals.RCBudgetYear);
                                        lVarianceTotal += lRCTotals.GlTotalCol4 - lRCTotals.RCBudgetYear;
                                        mRow++;
                                    }

                                    if (lPrevRC != lRevCentre.RCentreID)
                                    {
                                        lPrevRC = lRevCentre.RCentreID;
                                        this.mExcelView.setCellFontBold(mRow, 1);
                                        this.mExcelView.mergeAndAlign(mRow, 1, mRow, 4, HorizontalAlignment.Center, VerticalAlignment.Center);
                                        this.mExcelView.setCellValue(mRow, 1, lRevCentre.RCentre);
                                        this.mExcelView.setCellColor(mRow, 1, System.Drawing.Color.FromArgb(201, 223, 236));
                                        mRow++;
                                    }

                                    // Column 1 of a centre's GL row shows the GL code as it is,
                                    // which may be empty.
                                    this.mExcelView.setCellValue(mRow, 1, lRevCentre.GlCode);

                                    this.mExcelView.setCellFormat(mRow, 2, this.mExcelView.getCurrencyFormat());
                                    this.mExcelView.setCellValue(mRow, 2, lRevCentre.GlTotalCol2);
                                    lProductTotal += lRevCentre.GlTotalCol2;

                                    this.mExcelView.setCellFormat(mRow, 3, this.mExcelView.getCurrencyFormat());
                                    this.mExcelView.setCellValue(mRow, 3, lRevCentre.GlTotalCol3);
                                    lLastProductTotal += lRevCentre.GlTotalCol3;

                                    this.mExcelView.setCellFormat(mRow, 4, this.mExcelView.getCurrencyFormat());
                                    this.mExcelView.setCellValue(mRow, 4, lRevCentre.GlTotalCol4);
                                    lYearProductTotal += lRevCentre.GlTotalCol4;
                                    mRow++;
                                }
                            }

                            // show last total
                            if (lPrevRC > 0)
                            {
                                // The loop prints a centre's totals only when the next centre
                                // starts, so the last centre is closed here.
                                RevCentre lRCTotals = getRCentreTotals(lPrevRC, lRevCentres);

                                this.mExcelView.setRowFontBold(mRow);
                                this.mExcelView.setCellValue(mRow, mCol, "Total");
                                this.mExcelView.setCellColor(mRow, mCol, System.Drawing.Color.FromArgb(207, 236, 236));
                                this.mExcelView.setCellFormat(mRow, 2, this.mExcelView.getCurrencyFormat());
                                this.mExcelView.setCellValue(mRow, 2, lRCTotals.GlTotalCol2);
                                this.mExcelView.setCellColor(mRow, 2, System.Drawing.Color.FromArgb(207, 236, 236));
                                this.mExcelView.setCellFormat(mRow, 3, this.mExcelView.getCurrencyFormat());
                                this.mExcelView.setCellValue(mRow, 3, lRCTotals.GlTotalCol3);
                                this.mExcelView.setCellColor(mRow, 3, System.Drawing.Color.FromArgb(207, 236, 236));
                                this.mExcelView.setCellFormat(mRow, 4, this.mExcelView.getCurrencyFormat());
                                this.mExcelView.setCellValue(mRow, 4, lRCTotals.GlTotalCol4);
                                this.mExcelView.setCellColor(mRow, 4, System.Drawing.Color.FromArgb(207, 236, 236));
                                mRow++;

                                // Same daily and month-to-date budget split as in the loop above.
                                decimal lBudget = lRCTotals.RCBudget / lDaysInMonth;
                                decimal lLastPeriodBudget = lBudget * SelectedDayEnd.CloseDate.Day;

                                this.mExcelView.setRowFontBold(mRow);
                                this.mExcelView.setCellValue(mRow, mCol, "Budget");
                                this.mExcelView.setRowColor(mRow, System.Drawing.Color.FromArgb(252, 213, 180));
                                this.mExcelView.setCellFormat(mRow, 2, this.mExcelView.getCurrencyFormat());
                                this.mExcelView.setCellValue(mRow, 2, lBudget);
                                lLvlBudgetTotal += lBudget;
                                this.mExcelView.setCellFormat(mRow, 3, this.mExcelView.getCurrencyFormat());
                                this.mExcelView.setCellValue(mRow, 3, lLastPeriodBudget);
                                lYrBudgetTotal += lLastPeriodBudget;
                                this.mExcelView.setCellFormat(mRow, 4, this.mExcelView.getCurrencyFormat());
                                this.mExcelView.setCellValue(mRow, 4, lRCTotals.RCBudgetYear);
                                lBudgetTotal += lRCTotals.RCBudgetYear;
                                mRow++;

                                this.mExcelView.setRowFontBold(mRow);
                                this.mExcelView.setCellValue(mRow, mCol, "Variance");
                                this.mExcelView.setRowColor(mRow, System.Drawing.Color.FromArgb(252, 213, 180));
                                this.mExcelView.setCellFormat(mRow, 2, this.mExcelView.getCurrencyFormat());
                                this.mExcelView.setCellValue(mRow, 2, lRCTotals.GlTotalCol2 - lBudget);
                                lLvlVarianceTotal += lRCTotals.GlTotalCol2 - lBudget;
                                this.mExcelView.setCellFormat(mRow, 3, this.mExcelView.getCurrencyFormat());
                                this.mExcelView.setCellValue(mRow, 3, lRCTotals.GlTotalCol3 - lLastPeriodBudget);
                                lYrVarianceTotal += lRCTotals.GlTotalCol3 - lLastPeriodBudget;
                                this.mExcelView.setCellFormat(mRow, 4, this.mExcelView.getCurrencyFormat());
                                this.mExcelView.setCellValue(mRow, 4, lRCTotals.GlTotalCol4 - lRCTotals.RCBudgetYear);
                                lVarianceTotal += lRCTotals.GlTotalCol4 - lRCTotals.RCBudgetYear;
                                mRow++;
                            }
                        }
                        #endregion
                        // Sum of every displayed meal or revenue-centre GL row for each period.
                        this.mExcelView.setRowFontBold(mRow);
                        this.mExcelView.setCellValue(mRow, 1, "Total Product Revenue");
                        this.mExcelView.setCellColor(mRow, 1, System.Drawing.Color.FromArgb(207, 236, 236));

                        this.mExcelView.setCellFormat(mRow, 2, this.mExcelView.getCurrencyFormat());
                        this.mExcelView.setCellValue(mRow, 2, lProductTotal);
                        this.mExcelView.setCellColor(mRow, 2, System.Drawing.Color.FromArgb(207, 236, 236));
                        this.mExcelView.setCellFormat(mRow, 3, this.mExcelView.getCurrencyFormat());
                        this.mExcelView.setCellValue(mRow, 3, lLastProductTotal);
                        this.mExcelView.setCellColor(mRow, 3, System.Drawing.Color.FromArgb(207, 236, 236));
                        this.mExcelView.setCellFormat(mRow, 4, this.mExcelView.getCurrencyFormat());
                        this.mExcelView.setCellValue(mRow, 4, lYearProductTotal);
                        this.mExcelView.setCellColor(mRow, 4, System.Drawing.Color.FromArgb(207, 236, 236));
                        mRow++;

                        // The next two rows are left for packDataPeriod's "Grand Budget" and
                        // "Grand Variance". lTotalsStart records where they start.
                        Int32 lTotalsStart = mRow;
                        mRow++;
                        mRow++;

                        // Levy rows appear only when a levy cache exists. Each cached levy is
                        // looked up by ID in Tables[1] of every dataset; column 1 holds the
                        // amount, and only the first matching row counts.
                        if (SdlCache.Levies != null)
                        {
                            Int32 lID;
                            decimal lDayLevy = 0M;
                            decimal lMonthLevy = 0M;
                            decimal lYearLevy = 0M;
                            // Set once the first non-zero levy is written, so the "Levies" banner
                            // and the "Total Levies" row appear at most once.
                            Boolean lShut = false;
                            for (Int32 i = 0; i < SdlCache.Levies.Count; i++)
                            {
                                lDayLevy = 0M;
                                lMonthLevy = 0M;
                                lYearLevy = 0M;
                                lID = SdlCache.Levies[i].mLevyID;
                                foreach (DataRow lRow in lDataSets[0].Tables[1].Rows)
                                {
                                    if (lID == Utils.SQLObjectGetId(lRow[0]))
                                    {
                                        lDayLevy = Utils.SQLObjectGetDecimal(lRow[1]);
                                        lLevyTotal += lDayLevy;
                                        break;
                                    }
                                }
                                foreach (DataRow lRow in lDataSets[1].Tables[1].Rows)
                                {
                                    if (lID == Utils.SQLObjectGetId(lRow[0]))
                                    {
                                        lMonthLevy = Utils.SQLObjectGetDecimal(lRow[1]);
                                        lLastLevyTotal += lMonthLevy;
                                        break;
                                    }
                                }
                                foreach (DataRow lRow in lDataSets[2].Tables[1].Rows)
                                {
                                    if (lID == Utils.SQLObjectGetId(lRow[0]))
                                    {
                                        lYearLevy = Utils.SQLObjectGetDecimal(lRow[1]);
                                        lYearLevyTotal += lYearLevy;
                                        break;
                                    }
                                }

                                // Levies whose three amounts sum to zero get no row, but their
                                // amounts were already added to the levy totals above.
                                if (lDayLevy + lMonthLevy + lYearLevy != 0)
                                {
                                    if (!lShut)
                                    {
                                        lShut = true;
                                        this.mExcelView.setCellFontBold(mRow, 1);
                                        this.mExcelView.mergeAndAlign(mRow, 1, mRow, 4, HorizontalAlignment.Center, VerticalAlignment.Center);
                                        this.mExcelView.setCellValue(mRow, 1, "Levies");
                                        this.mExcelView.setCellColor(mRow, 1, System.Drawing.Color.FromArgb(201, 223, 236));
                                        mRow++;
                                    }
                                    this.mExcelView.setCellValue(mRow, 1, SdlCache.Levies[i].mName);
                                    this.mExcelView.setCellFormat(mRow, 2, this.mExcelView.getCurrencyFormat());
                                    this.mExcelView.setCellValue(mRow, 2, lDayLevy);
                                    this.mExcelView.setCellFormat(mRow, 3, this.mExcelView.getCurrencyFormat());
                                    this.mExcelView.setCellValue(mRow, 3, lMonthLevy);
                                    this.mExcelView.setCellFormat(mRow, 4, this.mExcelView.getCurrencyFormat());
                                    this.mExcelView.setCellValue(mRow, 4, lYearLevy);
                                    mRow++;
                                }
                            }
                            if (lShut)
                            {
                                this.mExcelView.setRowFontBold(mRow);
                                this.mExcelView.setCellValue(mRow, 1, "Total Levies");
                                this.mExcelView.setCellColor(mRow, 1, System.Drawing.Color.FromArgb(207, 236, 236));
                                this.mExcelView.setCellFormat(mRow, 2, this.mExcelView.getCurrencyFormat());
                                this.mExcelView.setCellValue(mRow, 2, lLevyTotal);
                                this.mExcelView.setCellColor(mRow, 2, System.Drawing.Color.FromArgb(207, 236, 236));
                                this.mExcelView.setCellFormat(mRow, 3, this.mExcelView.getCurrencyFormat());
                                this.mExcelView.setCellValue(mRow, 3, lLastLevyTotal);
                                this.mExcelView.setCellColor(mRow, 3, System.Drawing.Color.FromArgb(207, 236, 236));
                                this.mExcelView.setCellFormat(mRow, 4, this.mExcelView.getCurrencyFormat());
                                this.mExcelView.setCellValue(mRow, 4, lYearLevyTotal);
                                this.mExcelView.setCellColor(mRow, 4, System.Drawing.Color.FromArgb(207, 236, 236));
                                mRow++;
                            }
                        }

                        // The first column's settings. Its TotalsStart is the row after the levy
                        // block, and the "Totals" header plus both grand-total rows go there.
                        reportInfo lCol2 = new reportInfo();
                        lCol2.Col = 2;
                        lCol2.TotalsStart = mRow;
                        lCol2.GrandBudgetStart = lTotalsStart;
                        lCol2.HasConference = lHasConference;
                        lCol2.AfterOtherAccomRow = lAfterOtherAccomRow;
                        // The first row of the first table carries every statistic, revenue and
                        // budget value packDataPeriod reads by position. A result with no row
                        // there throws.
                        lCol2.Data = lDataSets[0].Tables[0].Rows[0];
                        lCol2.DaysInMonth = lDaysInMonth;
                        lCol2.TotalLevy = lLevyTotal;
                        lCol2.TotalDebtor = lDebtorsTotal;
                        lCol2.TotalPOSProd = lProductTotal;
                        lCol2.TotalOtherAccom = lPreviousOtherAccomTotal;
                        lCol2.GrandBudget = lLvlBudgetTotal;
                        lCol2.GrandVariance = lLvlVarianceTotal;
                        // The struct is passed by value, so the budget additions packDataPeriod
                        // makes are not seen here.
                        this.packDataPeriod(lCol2, pDailyRevenueDetails);

                        reportInfo lCol3 = new reportInfo();
                        lCol3.Col = 3;
                        // The month and year columns reuse the first column's row anchors, because
                        // all three columns share one row layout.
                        lCol3.TotalsStart = lCol2.TotalsStart;
                        lCol3.GrandBudgetStart = lTotalsStart;
                        lCol3.HasConference = lHasConference;
                        lCol3.AfterOtherAccomRow = lAfterOtherAccomRow;
                        lCol3.Data = lDataSets[1].Tables[0].Rows[0];
                        lCol3.DaysInMonth = lDaysInMonth;
                        lCol3.TotalLevy = lLastLevyTotal;
                        // Only the day column is given lDebtorsTotal; the month and year columns
                        // pass zero.
                        lCol3.TotalDebtor = 0M;
                        lCol3.TotalPOSProd = lLastProductTotal;
                        lCol3.TotalOtherAccom = lLastTotal;
                        lCol3.GrandBudget = lYrBudgetTotal;
                        lCol3.GrandVariance = lYrVarianceTotal;
                        this.packDataPeriod(lCol3, pDailyRevenueDetails);

                        reportInfo lCol4 = new reportInfo();
                        lCol4.Col = 4;
                        lCol4.TotalsStart = lCol2.TotalsStart;
                        lCol4.GrandBudgetStart = lTotalsStart;
                        lCol4.HasConference = lHasConference;
                        lCol4.AfterOtherAccomRow = lAfterOtherAccomRow;
                        lCol4.Data = lDataSets[2].Tables[0].Rows[0];
                        lCol4.DaysInMonth = lDaysInMonth;
                        lCol4.TotalLevy = lYearLevyTotal;
                        lCol4.TotalDebtor = 0M;
                        lCol4.TotalPOSProd = lYearProductTotal;
                        lCol4.TotalOtherAccom = lYearTotal;
                        lCol4.GrandBudget = lBudgetTotal;
                        lCol4.GrandVariance = lVarianceTotal;
                        this.packDataPeriod(lCol4, pDailyRevenueDetails);

                        // packDataPeriod leaves mRow just below the last grand-total row, so the
                        // border covers columns 1 to 4 from row 1 through that row.
                        this.mExcelView.setBordersThin(1, 1, mRow, 4, System.Drawing.Color.Black, ClosedXML.BorderSide.All);
                    }
                }
            }
            catch (Exception pEx)
            {
                // Wraps the exception with the same message and keeps the original as
                // InnerException.
                throw new Exception(pEx.Message, pEx);
            }
            // Both date arguments are the selected close date, and the title carries the day-end
            // ID.
            return Converter.ConvertFromExcel(this.mExcelView, "Daily Revenue vs Budget by Revenue Centre - Day-end # " + SelectedDayEnd.ReconID.ToString(), lFooter, SelectedDayEnd.CloseDate, SelectedDayEnd.CloseDate);
        }

        /// <summary>
        /// Fills one value column (pReportInfo.Col) of the rows that printRevenueVSBudget labelled.
        /// It walks the same rows in the same conditional order, reading Data by column index. It
        /// jumps to AfterOtherAccomRow, then GrandBudgetStart, then TotalsStart, and writes the
        /// labels of those summary rows only while filling column 2.
        /// </summary>
        private void packDataPeriod(reportInfo pReportInfo, DailyRevenueDetails pDailyRevenueDetails)
        {
            // Same check as the "Accommodation Statistics" banner: with the banner the first
            // statistics row is 3, otherwise 2.
            mRow = Devices.MayExecuteApp(AppExecutable.Front) ? 3 : 2;
            mCol = pReportInfo.Col;

            decimal lAccomToDate = 0;
            decimal lHourlyToDate = 0;
            decimal lConfToDate = 0;
            // Data[0] is the "No. of Days" value. Later indexes follow the label order, not
            // numeric order: 4, 5, 6, 7, 8, 9, 11, 12, 13, 15, 16, 17, then 10, 14 and 18.
            this.mExcelView.setCellValue(mRow, mCol, Utils.SQLGetObjectZeroId(pReportInfo.Data[0]));
            mRow++;
            this.mExcelView.setCellValue(mRow, mCol, Utils.SQLGetObjectZeroId(pReportInfo.Data[4]));
            mRow++;
            if (pDailyRevenueDetails.IncludeGhost)
            {
                this.mExcelView.setCellValue(mRow, mCol, Utils.SQLGetObjectZeroId(pReportInfo.Data[5]));
                mRow++;
            }
            this.mExcelView.setCellValue(mRow, mCol, Utils.SQLGetObjectZeroId(pReportInfo.Data[6]));
            mRow++;
            this.mExcelView.setCellValue(mRow, mCol, Utils.SQLGetObjectZeroId(pReportInfo.Data[7]));
            mRow++;
            this.mExcelView.setCellValue(mRow, mCol, Utils.SQLGetObjectZeroId(pReportInfo.Data[8]));
            mRow++;
            if (pDailyRevenueDetails.IncludeComp)
            {
                this.mExcelView.setCellValue(mRow, mCol, Utils.SQLGetObjectZeroId(pReportInfo.Data[9]));
                mRow++;
            }
            this.mExcelView.setCellValue(mRow, mCol, Utils.SQLGetObjectZeroId(pReportInfo.Data[11]));
            mRow++;
            // Same two conditions as the label pass, so the conference-linked room rows line up.
            if (pReportInfo.HasConference && Devices.MayExecuteApp(AppExecutable.RestaurantWorkStation))
            {
                this.mExcelView.setCellValue(mRow, mCol, Utils.SQLGetObjectZeroId(pReportInfo.Data[12]));
                mRow++;
                this.mExcelView.setCellValue(mRow, mCol, Utils.SQLGetObjectZeroId(pReportInfo.Data[13]));
                mRow++;
            }
            this.mExcelView.setCellValue(mRow, mCol, Utils.SQLGetObjectZeroId(pReportInfo.Data[15]));
            mRow++;
            if (pDailyRevenueDetails.IncludeComp)
            {
                this.mExcelView.setCellValue(mRow, mCol, Utils.SQLGetObjectZeroId(pReportInfo.Data[16]));
                mRow++;
            }
            if (pDailyRevenueDetails.IncludeGhost)
            {
                this.mExcelView.setCellValue(mRow, mCol, Utils.SQLGetObjectZeroId(pReportInfo.Data[17]));
                mRow++;
            }
            // The "Occupancy %" value is written as a plain decimal without currency format.
            this.mExcelView.setCellValue(mRow, mCol, Utils.SQLObjectGetDecimal(pReportInfo.Data[10]));
            mRow++;
            this.mExcelView.setCellFormat(mRow, mCol, this.mExcelView.getCurrencyFormat());
            this.mExcelView.setCellValue(mRow, mCol, Utils.SQLObjectGetDecimal(pReportInfo.Data[14]));
            mRow++;
            this.mExcelView.setCellFormat(mRow, mCol, this.mExcelView.getCurrencyFormat());
            this.mExcelView.setCellValue(mRow, mCol, Utils.SQLObjectGetDecimal(pReportInfo.Data[18]));
            mRow++;

            // accommodation revenue by row
            mRow++;
            // The mRow++ above skips the accommodation section banner. Data[1] is accommodation
            // revenue for the period and goes on the "Accom Revenue" row.
            decimal lAccom = Utils.SQLObjectGetDecimal(pReportInfo.Data[1]);
            this.mExcelView.setCellFormat(mRow, mCol, this.mExcelView.getCurrencyFormat());
            this.mExcelView.setCellValue(mRow, mCol, lAccom);
            mRow++;

            // Jumps over the other-accommodation banner and GL-code rows, which
            // printRevenueVSBudget already filled for all columns.
            mRow = pReportInfo.AfterOtherAccomRow;

            // Accommodation revenue plus this column's other-accommodation total. Example: 8000 +
            // 1200 = 9200. The same figure is the accommodation part of the grand total.
            lAccomToDate = lAccom + pReportInfo.TotalOtherAccom;

            this.mExcelView.setCellFormat(mRow, mCol, this.mExcelView.getCurrencyFormat());
            this.mExcelView.setCellValue(mRow, mCol, lAccomToDate);
            this.mExcelView.setCellColor(mRow, mCol, System.Drawing.Color.FromArgb(207, 236, 236));

            mRow++;

            //Budget/Variance
            decimal lBudget = Utils.SQLObjectGetDecimal(pReportInfo.Data[2]);
            // Data[2] is the monthly accommodation budget and Data[3] the monthly figure used for
            // the conference budget. Both become daily amounts by dividing by DaysInMonth.
            // Example: 6200 over 31 days is 200 per day.
            decimal lYearBudget = Utils.SQLObjectGetDecimal(pReportInfo.Data[3]);
            decimal lSingleAccomBudget = lBudget / pReportInfo.DaysInMonth;
            decimal lSingleAccomYearBudget = lYearBudget / pReportInfo.DaysInMonth;
            // Day column: one day's budget. Month column: the daily budget times the close day.
            // Year column: Data[32] as it is. Variance is always measured against accommodation
            // revenue alone, without other accommodation.
            switch (mCol)
            {
                case 2:
                    this.mExcelView.setCellFormat(mRow, mCol, this.mExcelView.getCurrencyFormat());
                    this.mExcelView.setCellValue(mRow, mCol, lSingleAccomBudget);
                    // Adds to this call's copy of GrandBudget, which is written at
                    // GrandBudgetStart further down.
                    pReportInfo.GrandBudget += lSingleAccomBudget;
                    mRow++;
                    this.mExcelView.setCellFormat(mRow, mCol, this.mExcelView.getCurrencyFormat());
                    this.mExcelView.setCellValue(mRow, mCol, lAccom - lSingleAccomBudget);
                    pReportInfo.GrandVariance += lAccom - lSingleAccomBudget;
                    mRow++;
                    break;
                case 3:
                    // DayEndDate was set to the selected close date in printRevenueVSBudget.
                    // Example: 200 per day with a close on the 10th gives 2000.
                    lBudget = lSingleAccomBudget * pDailyRevenueDetails.DayEndDate.Day;
                    this.mExcelView.setCellFormat(mRow, mCol, this.mExcelView.getCurrencyFormat());
                    this.mExcelView.setCellValue(mRow, mCol, lBudget);
                    pReportInfo.GrandBudget += lBudget;
                    mRow++;
                    this.mExcelView.setCellFormat(mRow, mCol, this.mExcelView.getCurrencyFormat());
                    this.mExcelView.setCellValue(mRow, mCol, lAccom - lBudget);
                    pReportInfo.GrandVariance += lAccom - lBudget;
                    mRow++;
                    break;
                case 4:
                    decimal lYBudget = Utils.SQLObjectGetDecimal(pReportInfo.Data[32]);
                    this.mExcelView.setCellFormat(mRow, mCol, this.mExcelView.getCurrencyFormat());
                    this.mExcelView.setCellValue(mRow, mCol, lYBudget);
                    pReportInfo.GrandBudget += lYBudget;
                    mRow++;
                    this.mExcelView.setCellFormat(mRow, mCol, this.mExcelView.getCurrencyFormat());
                    this.mExcelView.setCellValue(mRow, mCol, lAccom - lYBudget);
                    pReportInfo.GrandVariance += lAccom - lYBudget;
                    mRow++;
                    break;
                default:
                    break;
            }

            // The mRow++ skips the hourly banner. Data[25] is the hourly total and also enters the
            // grand total; it stays 0 when hourly rows are off.
            if (pDailyRevenueDetails.IncludeHourly)
            {
                mRow++;

                this.mExcelView.setCellFormat(mRow, mCol, this.mExcelView.getCurrencyFormat());
                this.mExcelView.setCellValue(mRow, mCol, Utils.SQLObjectGetDecimal(pReportInfo.Data[20]));
                mRow++;
                this.mExcelView.setCellValue(mRow, mCol, Utils.SQLGetObjectZeroId(pReportInfo.Data[21]));
                mRow++;
                this.mExcelView.setCellValue(mRow, mCol, Utils.SQLGetObjectZeroId(pReportInfo.Data[22]));
                mRow++;
                this.mExcelView.setCellValue(mRow, mCol, Utils.SQLGetObjectZeroId(pReportInfo.Data[23]));
                mRow++;
                this.mExcelView.setCellFormat(mRow, mCol, this.mExcelView.getCurrencyFormat());
                this.mExcelView.setCellValue(mRow, mCol, Utils.SQLObjectGetDecimal(pReportInfo.Data[24]));
                mRow++;
                lHourlyToDate = Utils.SQLObjectGetDecimal(pReportInfo.Data[25]);
                this.mExcelView.setCellFormat(mRow, mCol, this.mExcelView.getCurrencyFormat());
                this.mExcelView.setCellValue(mRow, mCol, lHourlyToDate);
                this.mExcelView.setCellColor(mRow, mCol, System.Drawing.Color.FromArgb(207, 236, 236));
                mRow++;
            }

            // The mRow++ skips the conference banner. Venue hire (Data[26]) is kept for the
            // variance, and the conference total (Data[30]) enters the grand total.
            if (pReportInfo.HasConference)
            {
                mRow++;

                decimal lvenueHire = Utils.SQLObjectGetDecimal(pReportInfo.Data[26]);
                this.mExcelView.setCellFormat(mRow, mCol, this.mExcelView.getCurrencyFormat());
                this.mExcelView.setCellValue(mRow, mCol, lvenueHire);
                mRow++;
                this.mExcelView.setCellValue(mRow, mCol, Utils.SQLGetObjectZeroId(pReportInfo.Data[27]));
                mRow++;
                this.mExcelView.setCellFormat(mRow, mCol, this.mExcelView.getCurrencyFormat());
                this.mExcelView.setCellValue(mRow, mCol, Utils.SQLObjectGetDecimal(pReportInfo.Data[28]));
                mRow++;
                this.mExcelView.setCellFormat(mRow, mCol, this.mExcelView.getCurrencyFormat());
                this.mExcelView.setCellValue(mRow, mCol, Utils.SQLObjectGetDecimal(pReportInfo.Data[29]));
                mRow++;
                lConfToDate = Utils.SQLObjectGetDecimal(pReportInfo.Data[30]);
                this.mExcelView.setCellFormat(mRow, mCol, this.mExcelView.getCurrencyFormat());
                this.mExcelView.setCellValue(mRow, mCol, lConfToDate);
                this.mExcelView.setCellColor(mRow, mCol, System.Drawing.Color.FromArgb(207, 236, 236));
                mRow++;

                //Budget/Variance
                switch (mCol)
                {
                    // Conference budget follows the accommodation pattern, but is based on
                    // Data[3]: daily in column 2, daily times the close day in column 3, Data[33]
                    // in column 4. Variance is venue hire minus budget.
                    case 2:
                        this.mExcelView.setCellFormat(mRow, mCol, this.mExcelView.getCurrencyFormat());
                        this.mExcelView.setCellValue(mRow, mCol, lSingleAccomYearBudget);
                        pReportInfo.GrandBudget += lSingleAccomYearBudget;
                        mRow++;
                        this.mExcelView.setCellFormat(mRow, mCol, this.mExcelView.getCurrencyFormat());
                        this.mExcelView.setCellValue(mRow, mCol, lvenueHire - lSingleAccomYearBudget);
                        pReportInfo.GrandVariance += lvenueHire - lSingleAccomYearBudget;
                        mRow++;
                        break;
                    case 3:
                        lYearBudget = lSingleAccomYearBudget * pDailyRevenueDetails.DayEndDate.Day;
                        this.mExcelView.setCellFormat(mRow, mCol, this.mExcelView.getCurrencyFormat());
                        this.mExcelView.setCellValue(mRow, mCol, lYearBudget);
                        pReportInfo.GrandBudget += lYearBudget;
                        mRow++;
                        this.mExcelView.setCellFormat(mRow, mCol, this.mExcelView.getCurrencyFormat());
                        this.mExcelView.setCellValue(mRow, mCol, lvenueHire - lYearBudget);
                        pReportInfo.GrandVariance += lvenueHire - lYearBudget;
                        mRow++;
                        break;
                    case 4:
                        decimal lConfBudget = Utils.SQLObjectGetDecimal(pReportInfo.Data[33]);
                        this.mExcelView.setCellFormat(mRow, mCol, this.mExcelView.getCurrencyFormat());
                        this.mExcelView.setCellValue(mRow, mCol, lConfBudget);
                        pReportInfo.GrandBudget += lConfBudget;
                        mRow++;
                        this.mExcelView.setCellFormat(mRow, mCol, this.mExcelView.getCurrencyFormat());
                        this.mExcelView.setCellValue(mRow, mCol, lvenueHire - lConfBudget);
                        pReportInfo.GrandVariance += lvenueHire - lConfBudget;
                        mRow++;
                        break;
                    default:
                        break;
                }
            }

            // budget/variance
            mRow = pReportInfo.GrandBudgetStart;
            // Goes back to the two rows reserved after "Total Product Revenue". Only the column-2
            // call writes the labels and row colour, so the first packDataPeriod call must be the
            // one for column 2.
            if (mCol == 2)
            {
                this.mExcelView.setRowFontBold(mRow);
                this.mExcelView.setCellValue(mRow, 1, "Grand Budget");
                this.mExcelView.setRowColor(mRow, System.Drawing.Color.FromArgb(252, 213, 180));
            }
            this.mExcelView.setCellFormat(mRow, mCol, this.mExcelView.getCurrencyFormat());
            this.mExcelView.setCellValue(mRow, mCol, pReportInfo.GrandBudget);
            this.mExcelView.setCellColor(mRow, mCol, System.Drawing.Color.FromArgb(207, 236, 236));
            mRow++;
            if (mCol == 2) {
                this.mExcelView.setRowFontBold(mRow);
                this.mExcelView.setCellValue(mRow, 1, "Grand Variance");
                this.mExcelView.setRowColor(mRow, System.Drawing.Color.FromArgb(252, 213, 180));
            }
            this.mExcelView.setCellFormat(mRow, mCol, this.mExcelView.getCurrencyFormat());
            this.mExcelView.setCellValue(mRow, mCol, pReportInfo.GrandVariance);
            this.mExcelView.setCellColor(mRow, mCol, System.Drawing.Color.FromArgb(207, 236, 236));
            mRow++;

            // row totals
            mRow = pReportInfo.TotalsStart;
            // Goes to the "Totals" banner row below the levy block. Its merged label is written
            // once, by the column-2 call.
            if (mCol == 2)
            {
                this.mExcelView.setCellFontBold(mRow, 1);
                this.mExcelView.mergeAndAlign(mRow, 1, mRow, 4, HorizontalAlignment.Center, VerticalAlignment.Center);
                this.mExcelView.setCellValue(mRow, 1, "Totals");
                this.mExcelView.setCellColor(mRow, 1, System.Drawing.Color.FromArgb(201, 223, 236));
            }
            mRow++;
            if (mCol == 2)
            {
                this.mExcelView.setRowFontBold(mRow);
                this.mExcelView.setCellValue(mRow, 1, "Grand Total (Excl. levies)");
                this.mExcelView.setCellColor(mRow, 1, System.Drawing.Color.FromArgb(207, 236, 236));
            }
            // Grand total without levies: accommodation plus other accommodation, hourly total,
            // conference total, POS product revenue and debtors. Example: 9200 + 0 + 1500 + 4000 +
            // 0 = 14700.
            decimal lTotalAmount = lAccomToDate + lHourlyToDate + lConfToDate + pReportInfo.TotalPOSProd + pReportInfo.TotalDebtor;
            this.mExcelView.setCellFormat(mRow, mCol, this.mExcelView.getCurrencyFormat());
            this.mExcelView.setCellValue(mRow, mCol, lTotalAmount);
            this.mExcelView.setCellColor(mRow, mCol, System.Drawing.Color.FromArgb(207, 236, 236));
            mRow++;

            if (mCol == 2)
            {
                this.mExcelView.setRowFontBold(mRow);
                this.mExcelView.setCellValue(mRow, 1, "Grand Total (Incl. levies)");
                this.mExcelView.setCellColor(mRow, 1, System.Drawing.Color.FromArgb(207, 236, 236));
            }
            this.mExcelView.setCellFormat(mRow, mCol, this.mExcelView.getCurrencyFormat());
            // With levies added: 14700 + 300 gives 15000 in the "Incl. levies" row.
            this.mExcelView.setCellValue(mRow, mCol, lTotalAmount + pReportInfo.TotalLevy);
            this.mExcelView.setCellColor(mRow, mCol, System.Drawing.Color.FromArgb(207, 236, 236));
            mRow++;
        }

        /// <summary>
        /// Returns the loaded day-end with the given ID, or a default entry (ReconID 0, CloseDate
        /// MinValue) when the list is null or empty. With a non-empty list, a missing ID throws
        /// from First.
        /// </summary>
        private DayEndDetails getSelectedDayEnd(int pActiveDayEndID)
        {
            if(SdlCache.ListIsNullOrEmpty(this.mDayEnds))
                return default(DayEndDetails);

            return this.mDayEnds.First(D => D.ReconID == pActiveDayEndID);
        }

        /// <summary>
        /// Finds an earlier day-end for the chosen time frame. Day: the highest ID below the
        /// selected one. Month: the highest lower ID whose close date has the same month number
        /// (any year) and day 1. Year: the highest lower ID closed on 1 January of the same year.
        /// When none match, it falls back to the lowest ID below the selected one.
        /// </summary>
        private DayEndDetails getPreviousDayEnd(Int32 pActiveDayEndID, TimeFrameEnum pTimeFrame)
        {
            if (SdlCache.ListIsNullOrEmpty(this.mDayEnds))
                return default(DayEndDetails);

            DayEndDetails lPreviousDayEnd = new DayEndDetails();
            // Throws if the selected ID is not in a non-empty list, as in getSelectedDayEnd.
            DayEndDetails SelectedDayEnd = this.mDayEnds.First(D => D.ReconID == pActiveDayEndID);
            switch (pTimeFrame)
            {
                case TimeFrameEnum.Day:
                    lPreviousDayEnd = this.mDayEnds.OrderByDescending(D => D.ReconID).FirstOrDefault(D => D.ReconID < SelectedDayEnd.ReconID);
                    break;

                case TimeFrameEnum.Month:
                    lPreviousDayEnd = this.mDayEnds.OrderByDescending(D => D.ReconID)
                                                    .FirstOrDefault(D => D.ReconID < SelectedDayEnd.ReconID && D.CloseDate.Month == SelectedDayEnd.CloseDate.Month && D.CloseDate.Day == 1);
                    break;

                case TimeFrameEnum.Year:
                    lPreviousDayEnd = this.mDayEnds.OrderByDescending(D => D.ReconID)
                                                    .FirstOrDefault(D => D.ReconID < SelectedDayEnd.ReconID && D.CloseDate.Year == SelectedDayEnd.CloseDate.Year && D.CloseDate.Month == 1 && D.CloseDate.Day == 1);
                    break;
            }

            // A default result (ReconID 0) triggers the fallback, which orders ascending and so
            // picks the earliest lower day-end. If there is none, the default with CloseDate
            // MinValue is returned, and printRevenueVSBudget treats that as no previous day-end.
            if (lPreviousDayEnd.ReconID <= 0)
                lPreviousDayEnd = this.mDayEnds.OrderBy(D => D.ReconID).FirstOrDefault(D => D.ReconID < SelectedDayEnd.ReconID);

            return lPreviousDayEnd;
        }

        /// <summary>
        /// Merges the GL codes found for the day, month and year windows, keeping the first entry
        /// per code. Day codes come first in query order, then month-only codes, then year-only
        /// codes. Any failure is rethrown as "All GlCodes Error" with the cause inside.
        /// </summary>
        private List<GlCodes> getAllGLCodes(int pActiveDayEndID)
        {
            List<GlCodes> lGlCodes = new List<GlCodes>();

            try
            {
                // The query groups by account and description, so one account with two
                // descriptions returns two rows. Grouping by GlCode keeps the first description.
                lGlCodes = this.getGlCodes(pActiveDayEndID, TimeFrameEnum.Day)
                                .GroupBy(x => x.GlCode)
                                    .Select(x => x.First())
                                        .ToList();

                List<GlCodes> lMonthCodes = this.getGlCodes(pActiveDayEndID, TimeFrameEnum.Month);
                if (lMonthCodes.Count > 0)
                {
                    foreach (GlCodes lM in lMonthCodes)
                    {
                        // FindIndex returns -1 when absent, so only codes not already present are
                        // appended, keyed by GlCode alone.
                        if (lGlCodes.FindIndex(G => G.GlCode == lM.GlCode) <= -1)
                            lGlCodes.Add(lM);
                    }
                }

                List<GlCodes> lYearCodes = this.getGlCodes(pActiveDayEndID, TimeFrameEnum.Year);
                if (lYearCodes.Count > 0)
                {
                    foreach (GlCodes lY in lYearCodes)
                    {
                        if (lGlCodes.FindIndex(G => G.GlCode == lY.GlCode) <= -1)
                            lGlCodes.Add(lY);
                    }
                }
            }
            catch (Exception pEx)
            {
                throw new Exception("All GlCodes Error", pEx);
            }
            return lGlCodes;
        }

        /// <summary>
        /// Lists the GL accounts and descriptions of Extras-type products that had transactions
        /// with DateEffective between the time frame's previous close date and the selected close
        /// date, for the active venue. It filters by dates, unlike the revenue queries, which
        /// filter by day-end ID ranges.
        /// </summary>
        private List<GlCodes> getGlCodes(int pActiveDayEndID, TimeFrameEnum pTimeFrame)
        {
            DayEndDetails SelectedDayEnd = getSelectedDayEnd(pActiveDayEndID);
            DayEndDetails PreviousDayEnd = getPreviousDayEnd(pActiveDayEndID, pTimeFrame);

            // As in printRevenueVSBudget, day-end IDs 0 or 1 use the day before the close date as
            // the window start.
            if (SelectedDayEnd.ReconID <= 1)
                PreviousDayEnd.CloseDate = SelectedDayEnd.CloseDate.AddDays(-1);

            GlCodes lGlCode = new GlCodes();
            List<GlCodes> lGlCodes = new List<GlCodes>();

            try
            {
                // Extra clause appended to the query: keeps only products listed in SdlGLCodes
                // with a non-null GL account.
                string lSql22WHERE = " AND T.ProductID IN " +
                                    " (SELECT G.ProductID FROM SdlGLCodes WITH (NOLOCK) WHERE G.GLAccount IS NOT NULL ) ";
                string lSql22 = "SELECT G.GLAccount, G.GLAccountDescription FROM SdTransactions AS T  " +
                                "LEFT JOIN SdlGLCodes AS G ON G.ProductID=T.ProductID " +
                                "WHERE T.ProductID IS NOT NULL AND T.ProductID IN (SELECT ProductID FROM SdlProducts (NOLOCK) WHERE ProductTypeID IN " +
                                "(SELECT PT.ProductTypeID FROM SdlProductTypes PT WHERE PT.ProductTypeType=" + ((int)SdlUtils.Enums.ProductTypeTypes.Extras).ToString() + ")) " +
                                "AND DateEffective >= @PreviousDayEndDate AND DateEffective <= @SelectedDayEndDate AND G.VenueID=" + SdlCache.ActiveVenue.VenueID.ToString()
                                + lSql22WHERE
                                 + " GROUP BY G.GLAccount, G.GLAccountDescription  ORDER BY G.GLAccount ASC";

                List<DBParam> lParameters22 = new List<DBParam>();
                DBParam lParameter22 = new DBParam { Name = "@SelectedDayEndDate", DBType = DbType.DateTime, Value = SelectedDayEnd.CloseDate };
                lParameters22.Add(lParameter22);
                lParameter22 = new DBParam { Name = "@PreviousDayEndDate", DBType = DbType.DateTime, Value = PreviousDayEnd.CloseDate };
                lParameters22.Add(lParameter22);
                DataTable lGlCodesTable = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(lSql22, lParameters22));
                foreach (DataRow lRow in lGlCodesTable.Rows)
                {
                    lGlCode = new GlCodes();
                    lGlCode.GlCode = Utils.SQLObjectGetString(lRow[0]);
                    lGlCode.GLAccountDescription = Utils.SQLObjectGetString(lRow[1]);
                    lGlCodes.Add(lGlCode);
                }
            }
            catch (Exception pEx)
            {
                throw new Exception("GlCodes Error", pEx);
            }
            return lGlCodes;
        }

        /// <summary>
        /// Reloads mDayEnds like the parameterless overload, but builds a new list only when rows
        /// come back. If none do, it returns whatever list was loaded before, which is null if
        /// nothing was ever loaded.
        /// </summary>
        public List<DayEndDetails> LoadDayEnds(Int32 pActiveDayEndID)
        {
            DataTable lDataTable = HelperClass.GetDataSetTable(HelperClass.GetDataSet1(@"SELECT SalesReconID,SalesReconDate,DayEndTotal,(SELECT SdUsers.Username FROM SdUsers (NOLOCK) WHERE SdUsers.UserID=SdSalesRecon.CreatedUserID),CreatedDate FROM SdSalesRecon (NOLOCK) WHERE SalesReconID > 0 ORDER BY SalesReconID DESC", ""));
            if (lDataTable.Rows.Count > 0)
            {
                this.mDayEnds = new List<DayEndDetails>();
                Int32 lNo;
                string lDescription;
                foreach (DataRow lRow in lDataTable.Rows)
                {
                    lNo = Utils.SQLObjectGetId(lRow[0]);
                    lDescription = lNo.ToString() + " - " + Utils.SQLObjectGetDateTime(lRow[1]).ToString("dd/MM/yyyy HH:mm:ss");

                    mDayEnds.Add(new DayEndDetails
                    {
                        CloseDate = Utils.SQLObjectGetDateTime(lRow[1]),
                        ReconID = lNo,
                        Description = lDescription
                    });
                }
            }
            return this.mDayEnds;
        }

        private static string getSQLParamString(List<DBParam> pParameters)
        {
            StringBuilder ssb = new StringBuilder();
            foreach (DBParam pDBParam in pParameters)
            {
                DBParam pParameter = pDBParam;
                ssb.Append("DECLARE " + pParameter.Name);
                ssb.Append(" AS " + pParameter.DBType.ToString());
                ssb.Append(" SET " + pParameter.Name);
                ssb.Append("=");
                switch (pParameter.DBType)
                {
                    case DbType.DateTime:
                        // DateTime values are quoted and formatted with the invariant culture to
                        // millisecond precision, so the text does not depend on the machine's
                        // regional settings.
                        var dateToTest1 = ((DateTime)pParameter.Value).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                        ssb.Append("'" + dateToTest1 + "'");
                        break;
                    case DbType.Date:
                        var dateToTest2 = ((DateTime)pParameter.Value).ToString("yyyy-MM-dd");
                        ssb.Append("=" + dateToTest2);
                        break;
                    case DbType.Time:
                        var dateToTest3 = ((DateTime)pParameter.Value).ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture);
                        ssb.Append("'" + dateToTest3 + "'");
                        break;
                    case DbType.String:
                        // String values are wrapped in single quotes; a null value gives an empty
                        // quoted string.
                        ssb.Append("'" + pParameter.Value?.ToString() + "'");
                        break;
                    default:
                        // Other types, such as Int32 and Boolean, are appended through their
                        // default string conversion without quotes.
                        ssb.Append(pParameter.Value);
                        break;
                }
                ssb.AppendLine();
            }
            return ssb.ToString();
        }
        #endregion Methods
    }
}
