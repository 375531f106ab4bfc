/*
 * Builds a worksheet of income and occupancy by calendar month, then passes it to ReportConverter
 * for output. Each month in the range gets one column, and a final Total column holds SUM
 * formulas. IncomeCompProductMonthlyReport normalises the parameters, picks the product types and
 * calls incomeComparisonByProductMonthly. That method loops over the months, sets the shared month
 * window and column, and calls getIncomeComparisonMonthly and the getTotal* counters. Every method
 * writes through the shared mExcelView and the mRow/mCol cursor, so each call leaves mRow where
 * the next block must begin. In the first month each statistics row is inserted above the income
 * block, and later months write into those same rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows.Forms;
using DBParam = SdlUtils.Structs.DBParam;
using TypeStruct = SdlUtils.Structs.TypeStruct;

namespace TorteBex.Revenue
{
	/// <summary>
	/// All report state lives in instance fields: the cursor, the month window and the product type
	/// lists. Calls that build two reports on one instance must therefore not overlap.
	/// </summary>
	public class IncomeCompProductMonthly
	{
		#region Vars
        // ******** Stuff rquired to generate the report. General *****************

        public struct HasProductAmounts
        {
            /// <summary>
            /// Holds one grouped query row when listing by ProductID: the ID from the first column
            /// and the month's summed amount from the second. Because this is a struct, List.Add
            /// stores a copy, so getIncomeComparisonMonthly can refill one local for every row
            /// without the list entries sharing state.
            /// </summary>
            public int ProdID;
            public decimal Amount;
        }

        /// <summary>
        /// Same shape as HasProductAmounts. It is filled when the charges query is grouped by
        /// SdlProducts.ProductTypeID instead of by product (pIsByProduct false).
        /// </summary>
        public struct HasProductTypeAmounts
        {
            public int ProdTypeID;
            public decimal Amount;
        }

        /// <summary>
        /// Row holder for the queries that are not by product. TypesID carries a LevyID,
        /// ExpenseTypeID or PaymentTypeID, depending on the IDFieldName passed to
        /// getIncomeComparisonMonthly.
        /// </summary>
        public struct HasTypeAmounts
        {
            public int TypesID;
            public decimal Amount;
        }

        /// <summary>
        /// Caller options. The three Incl flags decide which product types enter
        /// mSelectedProductTypes and which optional statistics rows are printed. ShowAmountsVatIncl
        /// switches the summed SQL column between Amount and Amount minus Tax1.
        /// </summary>
        public struct ReportParams
        {
            /// <summary>
            /// Only the date part matters. The entry point moves StartDate to midnight and EndDate
            /// to the last second of its day, and the month loop later widens both to whole
            /// calendar months.
            /// </summary>
            public DateTime StartDate;
            public DateTime EndDate;
            public bool InclComplimentaryTypes;
            public bool InclGhostRooms;
            public bool InclHourlyRooms;
            public bool ShowAmountsVatIncl;
            /// <summary>
            /// TypeID values chosen by the caller. A null list gives an empty selection. Then the
            /// statistics queries use IN (NULL) and the income filter falls back to a ProductID IS
            /// NULL test.
            /// </summary>
            public List<TypeStruct> ProductTypes;
        }
        /// <summary>
        /// Working copy of the parameters. The struct is copied on assignment, so normalising its
        /// dates leaves the caller's value unchanged.
        /// </summary>
        private ReportParams mReportParams;

        /// <summary>
        /// Worksheet that every method writes to. A new one is created for each report in
        /// IncomeCompProductMonthlyReport.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Current month column: 2 for the first month, one more for each later month, and t + 2
        /// after the loop, which is the Total column.
        /// </summary>
        private int mCol;
        /// <summary>
        /// Shared row cursor. getIncomeComparisonMonthly and getNextRow advance it as they write,
        /// and incomeComparisonByProductMonthly reads it afterwards to know where the next label or
        /// total goes.
        /// </summary>
        private int mRow;
        /// <summary>
        /// Copies of the report range. incomeComparisonByProductMonthly overwrites them with day 1
        /// of their months, so getSubHeaderDates must read them before that happens.
        /// </summary>
        DateTime mStartDate;
        DateTime mEndDate;
        /// <summary>
        /// mStartMonth is the first day of the first month. mEndMonth is only used for its Month
        /// when counting months within one year.
        /// </summary>
        DateTime mStartMonth;
        DateTime mEndMonth;
        /// <summary>
        /// Current month window, set at the top of each loop pass. The getTotal* counters treat
        /// mSelectedStartMonth as day 0 of the month. getIncomeComparisonMonthly sends both values
        /// as the SQL date range, with two seconds taken off the end.
        /// </summary>
        DateTime mSelectedStartMonth;
        DateTime mSelectedEndMonth;
        /// <summary>
        /// Number of month columns. getIncomeComparisonMonthly uses mMonths + 2 as the Total column
        /// for its per-row SUM formulas.
        /// </summary>
        int mMonths;
        /// <summary>
        /// True only during the last month pass. That pass writes the labels of total rows, the
        /// Total-column formulas for rows that need them, and the marks for rows to delete.
        /// </summary>
        bool mIsLastCol;
        /// <summary>
        /// Every loaded product type, used for lookups by ID. mSelectedProductTypes is the filtered
        /// subset that decides what is counted and which products enter the SQL filter.
        /// </summary>
        private List<SdlUtils.SdhProductType> mProductTypes;
        private List<SdlUtils.SdhProductType> mSelectedProductTypes;
        /// <summary>
        /// Set to true whenever a listed row is added to the ROWS_TO_DELETE_RANGE named range.
        /// </summary>
        private bool mHasRowsToDelete = false;

        /// <summary>
        /// Name of the worksheet named range that gathers rows marked for deletion: the charges
        /// header row and listed rows whose Total cell reads empty or zero.
        /// </summary>
        private string ROWS_TO_DELETE_RANGE { get { return "RowsToDelete"; } }
        /// <summary>
        /// When false, getSelectedParametersString leaves conference-room products out of the SQL
        /// filter. The entry point sets it to true for each report.
        /// </summary>
        bool mIncludeConf = true;
		#endregion
		
        #region Methods
        /// <summary>
        /// Order matters here. getSelectedProductTypes reads mReportParams, so the parameters must
        /// be stored first. getSubHeaderDates reads mStartDate and mEndDate, so they must be set
        /// before it runs.
        /// </summary>
        public Report IncomeCompProductMonthlyReport(ReportParams pParams)
        {
            mReportParams = pParams;
            mReportParams.StartDate = pParams.StartDate.Date;
            // Moves the end to 23:59:59 of the chosen day so that whole day is in range.
            // AddDays(1) reaches the next midnight and AddSeconds(-1) steps back one second.
            mReportParams.EndDate = pParams.EndDate.Date.AddDays(1).AddSeconds(-1);
           
            // The full list is loaded first because the statistics counters look a type up in
            // mProductTypes and then test its membership in mSelectedProductTypes.
            mProductTypes = IncomeCompProduct.GetAllRoomProductTypes();
            mSelectedProductTypes = getSelectedProductTypes(mProductTypes);

            mIncludeConf = true;
            mStartDate = mReportParams.StartDate;
            mEndDate = mReportParams.EndDate;
            

            List<string> reportNotes = new List<string>();
            string reportName = "Income by Products Monthly";
            reportNotes.Add("This report generates a list of all the charges, levies, expenses and payments connected to the products and are grouped together by products.");
            reportNotes.Add("Statistics such as number of room reservations, number of available beds and room occupancy % are generated for each month selected.");
            List<string> subHeaderDates;
            // Computed from the range at day precision. The later reset to day 1 of each month
            // leaves the MM/yyyy text unchanged.
            getSubHeaderDates(out subHeaderDates);
            

            // A new worksheet and a cursor at 1,1 for every call, so a second report on the same
            // instance does not append to the first.
            mExcelView = new ClosedXML(reportName);
            mCol = 1;
            mRow = 1;
            
            // Writes all month columns, statistics and totals into mExcelView before the
            // conversion below reads it.
            incomeComparisonByProductMonthly();

            // Convert Excel worksheet to pdf.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, reportName, subHeaderDates, reportNotes,
                                                         mReportParams.StartDate, mReportParams.EndDate, true);
        }
        /// <summary>
        /// Writes one line. If start and end share both month and year, the line names a single
        /// MM/yyyy. Otherwise it reads "MM/yyyy to MM/yyyy", so the same month in two different
        /// years gets the range form.
        /// </summary>
        private void getSubHeaderDates(out List<string> subHeaderDates)
        {
            subHeaderDates = new List<string>();
            if (mStartDate.Month == mEndDate.Month && mStartDate.Year == mEndDate.Year)
            {
                subHeaderDates.Add("Generated for " + mStartDate.ToString("MM/yyyy"));
            }
            else
            {
                subHeaderDates.Add("Generated for " + mStartDate.ToString("MM/yyyy") + " to " + mEndDate.ToString("MM/yyyy"));
            }
        }
        /// <summary>
        /// Walks pAllProductTypes in list order. Ghost types are dropped unless InclGhostRooms is
        /// set, and types that are not 24-hour are dropped unless InclHourlyRooms is set. A
        /// remaining type is added once for each matching TypeID in mReportParams.ProductTypes. A
        /// TypeID listed twice therefore adds the type twice, and getTotalRooms, getTotalGhostRooms
        /// and getTotalHourlyRooms then count its rooms twice.
        /// </summary>
        private List<SdlUtils.SdhProductType> getSelectedProductTypes(List<SdlUtils.SdhProductType> pAllProductTypes)
        {
            List<SdlUtils.SdhProductType> mRetOs = new List<SdlUtils.SdhProductType>();
            // If either list is missing, the result is an empty selection rather than an
            // exception.
            if (mReportParams.ProductTypes == null || pAllProductTypes == null)
            {
                return new List<SdlUtils.SdhProductType>();
            }
            for (int i = 0; i < pAllProductTypes.Count; i++)
            {
                if (mReportParams.InclGhostRooms == false && pAllProductTypes[i].IsGhostRoom)
                {
                    continue;
                }
                if (mReportParams.InclHourlyRooms == false && pAllProductTypes[i].Is24Hours == false)
                {
                    continue;
                }
                for (int j = 0; j < mReportParams.ProductTypes.Count; j++)
                {
                    if (pAllProductTypes[i].ProductTypeID != mReportParams.ProductTypes[j].TypeID)
                    {
                        continue;
                    }
                    mRetOs.Add(pAllProductTypes[i]);
                }
            }
            return mRetOs;
        }
        /// <summary>
        /// A zero or negative denominator is replaced by 1, so the result is then the numerator
        /// itself, not zero. For example, 500 over 0 gives 500, and 500 over 4 gives 125.
        /// </summary>
        private decimal getSafeDivisionResult(decimal pNumerator, decimal pDenominator)
        {
            return pNumerator / (pDenominator <= 0 ? 1 : pDenominator);

        }
        /// <summary>
        /// Moves the statistics cursor down one row. In the first month it first inserts a row
        /// under mRow, which pushes the already written income block down by one. Later months only
        /// move mRow and write into rows the first month created. The font is set to regular so
        /// statistics values are not bold.
        /// </summary>
        private int getNextRow(bool pIsFirstMonth)
        {
            if (pIsFirstMonth)
            {
                mExcelView.InsertRowsBelow(mRow, 1);
            }
            mRow++;
           
            mExcelView.setRowFontRegular(mRow);
            return mRow;
        }
        /// <summary>
        /// Fills the worksheet with the monthly income breakdown and statistics
        /// </summary>
        private void incomeComparisonByProductMonthly()
        {
            // Row 1 is the header row for the months. Income rows start at row 2 in the first pass
            // and, in later passes, at the row that the previous pass stored in rInitalDataRow.
            int rRow = 1;
            int rInitalDataRow = 2;
            // These columns get a currency format, and setFormats then gives them a "0" cell
            // format for the rows above mRow.
            int[] rFormattedCols = new int[] { 2, 3, 4 };

            decimal rTotalAmount = 0;
            decimal rTotalRoomAmount = 0;
            decimal rTotalConferenceAmount = 0;
            decimal rTotalExpenseAmount = 0;
            decimal rInclome = 0;

            // The conference income block appears only when MayExecuteApp returns true for this
            // constant argument and at least one loaded type is a restaurant product, a conference
            // or a conference room.
            bool rEnableConferenceRooms = SdlUtils.Devices.MayExecuteApp(128)
                && mProductTypes.Any(PT => PT.ProductTypeType == SdlUtils.Enums.ProductTypeTypes.RestaurantProducts || PT.IsConference || PT.IsConferenceRoom);

            // Column 1 holds labels as text. Columns 2 to 4 are set up here, and each month column
            // is set again inside the loop, so ranges of more than three months still get width
            // and alignment.
            mExcelView.setColFormat(1, "@");
            mExcelView.setColAlignment(1, HorizontalAlignment.Left);
            mExcelView.setColAlignment(2, HorizontalAlignment.Right);
            mExcelView.setColAlignment(3, HorizontalAlignment.Right);
            mExcelView.setColAlignment(4, HorizontalAlignment.Right);
            mExcelView.setColWidth(1, 65);
            mExcelView.setColWidth(2, 16);
            mExcelView.setColWidth(3, 16);
            mExcelView.setColWidth(4, 16);
            // mRow is set to 2 before setFormats, so that method's row loop only touches row 1 (i
            // from 1 while i < 2).
            mRow = rInitalDataRow;
            setFormats(rFormattedCols);

            // Both ends move to day 1 of their month. The exact start and end days no longer
            // matter past this point.
            mStartDate = new DateTime(mStartDate.Year, mStartDate.Month, 1);
            mEndDate = new DateTime(mEndDate.Year, mEndDate.Month, 1);
            mStartMonth = mStartDate;
            // Day 1 of the following month minus (Day + 1) = 2 days. For a 31-day end month that
            // is day 30, which keeps the end month's Month for the count below.
            mEndMonth = mEndDate.AddMonths(1).AddDays(-mEndDate.Day - 1);

            // t holds the month difference, and one is added after the branch. Across years, start
            // month 11 and end month 2 of the next year give (1 * 12 + 2) - 11 = 3. Within one
            // year, months 1 to 3 give 2.
            int t = 0;
            if (mStartDate.Year != mEndDate.Year)
            {
                t = (((mEndDate.Year - mStartDate.Year) * 12) + mEndDate.Month) - mStartDate.Month;
            }
            else
            {
                t = mEndMonth.Month - mStartMonth.Month;
            }
            
            mCol = 2;
            // Makes the count inclusive: the examples above become 4 and 3 month columns.
            t++;
            mMonths = t;
            // Month columns run from 2 to t + 1, so every Total formula goes in column t + 2 and
            // sums columns 2 to t + 1.
            int rNumCols = t + 2;
            int rDaysToMonth = 0;
            // Column of the current month. It is reset after the header call and moved one right
            // at the end of each pass.
            int rInitialCol = mCol;
            decimal rTotalPerMonth = 0;
            
            // One pass per month. Each pass writes this month's income block in column mCol, then
            // the statistics block at the top, then moves to the next column and the next start
            // row.
            for (int i = 0; i < t; i++)
            {
                mExcelView.setColWidth(mCol, 16);
                mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
                // The window runs from day 1 of the month to day 1 of the next month plus one
                // second. Later months step from the previous start, so each window follows the
                // calendar length.
                if (i > 0)
                {
                    mSelectedStartMonth = mSelectedStartMonth.AddMonths(1);
                    mSelectedEndMonth = mSelectedStartMonth.AddMonths(1).AddSeconds(1);
                }
                else
                {
                    mSelectedStartMonth = mStartMonth.Date;
                    mSelectedEndMonth = mSelectedStartMonth.AddMonths(1).AddSeconds(1);
                }
                // Whole-day part of the window: 30 for a 30-day month, because the extra second
                // does not make a full day. The statistics counters loop over this many days.
                rDaysToMonth = (mSelectedEndMonth - mSelectedStartMonth).Days;
                // Guards the counters against a non-positive day count; each then covers at least
                // one day.
                if (rDaysToMonth <= 0)
                {
                    rDaysToMonth = 1;
                }
                // Total labels and Total-column formulas for the income rows are written only on
                // this last pass, once every month cell exists.
                mIsLastCol = i == t - 1;

                // *************************************************************
                // *************** INCOME BREAKDOWN ********************
                // *************************************************************
                // ******** Stuff rquired to generate the report. Specific *****************

                mRow = rInitalDataRow;
                // Header row of the income block. It is added to the rows-to-delete named range on
                // every pass.
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Charges (Sales) - (Selected by effective date)");
                mExcelView.addRowToNamedRange(mRow, ROWS_TO_DELETE_RANGE);

                // Room charges listed per product: pOnlyAccom limits them to RoomProducts. The
                // call moves mRow past the header and the listed rows, so the total for this month
                // goes in the row right after the list.
                getIncomeComparisonMonthly("ProductID", "DateEffective", true, true, false, out rTotalPerMonth, true);

                // On other months only the value goes into the total row. The last pass also
                // labels it, sets currency format and adds the Total-column SUM. The label fits
                // every month's value when the query returns the same IDs each month, so all lists
                // end on the same row.
                if (!mIsLastCol)
                {
                    mExcelView.setCellValue(mRow, mCol, rTotalPerMonth);
                    // Room charges for this month, reused below for Total income, the average room
                    // rate, RevPAR, RevPOR and income per guest.
                    rTotalAmount = rTotalPerMonth;
                }
                else if (mIsLastCol)
                {
                    mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol, rTotalPerMonth);
                    rTotalAmount = rTotalPerMonth;
                    mExcelView.setCellValue(mRow, 1, "Total Room income");
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellSumFormula1(mRow, rNumCols,
                                                   "=SUM(" + mExcelView.getCellName(mRow, 2) +
                                                   ":" + mExcelView.getCellName(mRow, rNumCols - 1) + ")");
                }
                mRow++;

                // With pOnlyAccom false and pExcludeConferences false, getIncomeComparisonMonthly
                // selects RestaurantProducts. The month total is kept in rTotalRoomAmount, which
                // stays 0 on every pass when this block is skipped.
                if (rEnableConferenceRooms == true)
                {
                    getIncomeComparisonMonthly("ProductID", "DateEffective", false, true, false, out rTotalPerMonth);

                    if (!mIsLastCol)
                    {
                        mExcelView.setCellValue(mRow, mCol, rTotalPerMonth);
                        rTotalRoomAmount = rTotalPerMonth;
                    }
                    else if (mIsLastCol)
                    {
                        mExcelView.setRowFontBold(mRow);
                        mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                        mExcelView.setCellValue(mRow, mCol, rTotalPerMonth);
                        rTotalRoomAmount = rTotalPerMonth;
                        mExcelView.setCellValue(mRow, 1, "Total Conference income");
                        mExcelView.setCellSumFormula1(mRow, rNumCols,
                                                      "=SUM(" + mExcelView.getCellName(mRow, 2) +
                                                      ":" + mExcelView.getCellName(mRow, rNumCols - 1) + ")");
                    }
                    mRow++;
                }

                // onlyExstra selects FacilityProducts. Because pExcludeConferences is true and
                // pOnlyAccom is false, the product filter uses alias R: the reservation's own
                // ProductID and, when complimentary types are excluded, its ReservationTypeID.
                getIncomeComparisonMonthly("ProductID", "DateEffective", false, true, false, out rTotalPerMonth, true, true);

                if (!mIsLastCol)
                {
                    mExcelView.setCellValue(mRow, mCol, rTotalPerMonth);
                    rTotalConferenceAmount = rTotalPerMonth;
                }
                else if (mIsLastCol)
                {
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, 1, "Total Extra income");
                    mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol, rTotalPerMonth);
                    mExcelView.setCellSumFormula1(mRow, rNumCols,
                                                  "=SUM(" + mExcelView.getCellName(mRow, 2) +
                                                  ":" + mExcelView.getCellName(mRow, rNumCols - 1) + ")");
                    rTotalConferenceAmount = rTotalPerMonth;
                }
                // The two increments leave one blank row before Total income.
                mRow++;
                mRow++;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Total income");
                mExcelView.setCellSumFormula1(mRow, rNumCols,
                                              "=SUM(" + mExcelView.getCellName(mRow, 2) +
                                              ":" + mExcelView.getCellName(mRow, rNumCols - 1) + ")");
                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                // Total income is computed in code from the three month totals, and its Total
                // column sums the months. rInclome feeds every "All Income" statistic below.
                mExcelView.setCellValue(mRow, mCol, rTotalAmount + rTotalRoomAmount + rTotalConferenceAmount);
                rInclome = rTotalAmount + rTotalRoomAmount + rTotalConferenceAmount;
                mRow++;
                mRow++;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Levies - (Selected by effective date)");
                // Levy rows come from the short overload and are selected by effective date, as
                // the charges are. The caller writes the header at mRow, and the call starts
                // listing one row lower.
                getIncomeComparisonMonthly("LevyID", "DateEffective", out rTotalPerMonth, false);

                if (!mIsLastCol)
                {
                    mExcelView.setCellValue(mRow, mCol, rTotalPerMonth);
                }
                else if (mIsLastCol)
                {
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, 1, "Total levies");
                    mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol, rTotalPerMonth);
                    mExcelView.setCellSumFormula1(mRow, rNumCols,
                                                  "=SUM(" + mExcelView.getCellName(mRow, 2) +
                                                  ":" + mExcelView.getCellName(mRow, rNumCols - 1) + ")");
                }
                mRow++;
                mRow++;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Expenses");


                // Expense types other than refunds are selected by effective date. The refund
                // block below uses the opposite expense-type test.
                getIncomeComparisonMonthly("ExpenseTypeID", "DateEffective", out rTotalPerMonth, false);

                if (!mIsLastCol)
                {
                    mExcelView.setCellValue(mRow, mCol, rTotalPerMonth);
                }
                else if (mIsLastCol)
                {
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, 1, "Total expenses");
                    mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol, rTotalPerMonth);
                    mExcelView.setCellSumFormula1(mRow, rNumCols,
                                                  "=SUM(" + mExcelView.getCellName(mRow, 2) +
                                                  ":" + mExcelView.getCellName(mRow, rNumCols - 1) + ")");
                }
                mRow++;
                // This month's expense total as summed from the transactions. The GP row adds it
                // to rInclome with no sign change applied.
                rTotalExpenseAmount = rTotalPerMonth;
                mRow++;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "GP (Total income less total expenses)");
                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                // GP for this month is income plus the expense sum. Its Total formula is written
                // on every pass and ends up identical each time.
                mExcelView.setCellValue(mRow, mCol, rInclome + rTotalExpenseAmount);
                mExcelView.setCellSumFormula1(mRow, rNumCols,
                                                  "=SUM(" + mExcelView.getCellName(mRow, 2) +
                                                  ":" + mExcelView.getCellName(mRow, rNumCols - 1) + ")");
                
                mRow++;
                mRow++;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Refunds");
                // pIsRefunds true selects the four refund expense types and any type flagged
                // ShowRefund.
                getIncomeComparisonMonthly("ExpenseTypeID", "DateEffective", out rTotalPerMonth, true);

                if (!mIsLastCol)
                {
                    mExcelView.setCellValue(mRow, mCol, rTotalPerMonth);
                }
                else if (mIsLastCol)
                {
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, 1, "Total refunds");
                    mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol, rTotalPerMonth);
                    mExcelView.setCellSumFormula1(mRow, rNumCols,
                                                  "=SUM(" + mExcelView.getCellName(mRow, 2) +
                                                  ":" + mExcelView.getCellName(mRow, rNumCols - 1) + ")");
                }
                mRow++;
                mRow++;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Payments (Income) recorded - (Selected by capture date)");
                // Payments grouped by type and selected by DateCreated. Unlike the blocks above,
                // the label and Total formula are written on every pass; each pass overwrites the
                // same cells with the same text.
                getIncomeComparisonMonthly("PaymentTypeID", "DateCreated", out rTotalPerMonth, false);
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Total payments recorded");
                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol, rTotalPerMonth);
                mExcelView.setCellSumFormula1(mRow, rNumCols,
                                                  "=SUM(" + mExcelView.getCellName(mRow, 2) +
                                                  ":" + mExcelView.getCellName(mRow, rNumCols - 1) + ")");
                mRow++;
                mRow++;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Payments - by bank date - (Selected by bank date)");
                // Same payment types, but selected by BankDate, so for one month the two payment
                // totals can differ.
                getIncomeComparisonMonthly("PaymentTypeID", "BankDate", out rTotalPerMonth, false);
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Total payments as they appear in your bank account");
                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol, rTotalPerMonth);
                mExcelView.setCellSumFormula1(mRow, rNumCols,
                                                  "=SUM(" + mExcelView.getCellName(mRow, 2) +
                                                  ":" + mExcelView.getCellName(mRow, rNumCols - 1) + ")");

                mRow++;
                // *******************************************************
                // ******************* STATISTICS ***********************
                // *******************************************************

                mRow = rRow;
                // The statistics are written from row 1 downward, because mRow was reset to rRow
                // just above. In the first pass each getNextRow inserts a row, pushing the income
                // block written from row 2 down, so the statistics end up above the income.
                int rTotalRooms;
                int rTotalBeds;
                int rTotalGhostRooms;
                int rTotalGhostBeds;
                int rTotalHourlyRooms;
                int rTotalHourlyBeds;
                int rTotalBlockedRooms;
                int rTotalBlockedBeds;
                int rTotalSoldRooms;
                int rTotalSoldBeds;
                int rTotalSoldComplRooms;
                int rTotalSoldComplBeds;
                int rTotalSoldGhostRooms;
                int rTotalSoldGhostBeds;
                int rTotalSoldHourlyRooms;
                int rTotalSoldHourlyBeds;
                int rTotalUnSoldBeds;

                // Each counter covers rDaysToMonth days from mSelectedStartMonth. Its results are
                // room-nights and bed-nights summed over the days, not counts of distinct rooms.
                getTotalRooms(rDaysToMonth, out rTotalRooms, out rTotalBeds);
                getTotalGhostRooms(rDaysToMonth, out rTotalGhostRooms, out rTotalGhostBeds);
                getTotalHourlyRooms(rDaysToMonth, out rTotalHourlyRooms, out rTotalHourlyBeds);
                getTotalBlockedRooms(rDaysToMonth, out rTotalBlockedRooms, out rTotalBlockedBeds);
                getTotalSoldRooms(rDaysToMonth, out rTotalSoldRooms, out rTotalSoldBeds, out rTotalUnSoldBeds);
                getTotalSoldComplimentaryRooms(rDaysToMonth, out rTotalSoldComplRooms, out rTotalSoldComplBeds);
                getTotalSoldGhostRooms(rDaysToMonth, out rTotalSoldGhostRooms, out rTotalSoldGhostBeds);
                getTotalSoldHourlyRooms(rDaysToMonth, out rTotalSoldHourlyRooms, out rTotalSoldHourlyBeds);
                
                // Row 1 is the column header: "Statistics" in column 1 and the month name at mCol.
                // printIncomeComparisonByMonthsHeaders moves mCol right, which is why mCol is
                // reset to rInitialCol straight after.
                mExcelView.addRowToColumnHeadersRange(mRow);
                mExcelView.setRowFontBold(mRow);
                mExcelView.setRowFormat(mRow, "MMM yyyy");
                mExcelView.setCellValue(mRow, 1, "Statistics");
                mExcelView.setRowFontBold(mRow);
                mExcelView.setRowFormat(mRow, "MMM yyyy");
                printIncomeComparisonByMonthsHeaders(mStartMonth.AddMonths(i).ToString("MMM yyyy"));
                mCol = rInitialCol;
                // Every statistics row comes from getNextRow(i == 0), so the first pass inserts it
                // and later passes reuse it. Later passes land on the right labels because each
                // pass asks for the same rows: the optional rows depend only on the report flags
                // and the loaded product types.
                mRow = getNextRow(i == 0);
                mExcelView.setRowFormat(mRow, "");
                mExcelView.setCellValue(mRow, 1, "No. of Days");
                // Days in the i-th month after the start, written as text. It equals rDaysToMonth
                // unless that value was raised to 1.
                mExcelView.setCellValue(mRow, mCol, DateTime.DaysInMonth(mStartDate.AddMonths(i).Year, mStartDate.AddMonths(i).Month).ToString());
                mExcelView.setCellSumFormula1(mRow, rNumCols,
                                                "=SUM(" + mExcelView.getCellName(mRow, 2) +
                                                ":" + mExcelView.getCellName(mRow, rNumCols - 1) + ")");

                mRow = getNextRow(i == 0);
                mCol = rInitialCol;
                mExcelView.setRowFormat(mRow, "");
                mExcelView.setCellValue(mRow, 1, "Total Rooms");
                // Ghost room-nights from getTotalGhostRooms are taken off the getTotalRooms count,
                // which does not exclude ghost types.
                mExcelView.setCellValue(mRow, mCol, rTotalRooms - rTotalGhostRooms);
                mExcelView.setCellSumFormula1(mRow, rNumCols,
                                                "=SUM(" + mExcelView.getCellName(mRow, 2) +
                                                ":" + mExcelView.getCellName(mRow, rNumCols - 1) + ")");


                // This row is reused for "Out of Service" when ghost rooms are not shown, so no
                // blank gap is left.
                mRow = getNextRow(i == 0);
                if (mReportParams.InclGhostRooms)
                {
                    mCol = rInitialCol;
                    mExcelView.setRowFormat(mRow, "");
                    mExcelView.setCellValue(mRow, 1, "No. of Ghost/House Rooms");
                    mExcelView.setCellValue(mRow, mCol, rTotalGhostRooms);
                    mExcelView.setCellSumFormula1(mRow, rNumCols,
                                                  "=SUM(" + mExcelView.getCellName(mRow, 2) +
                                                  ":" + mExcelView.getCellName(mRow, rNumCols - 1) + ")");

                    mRow = getNextRow(i == 0);
                }
                mCol = rInitialCol;
                mExcelView.setRowFormat(mRow, "");
                mExcelView.setCellValue(mRow, 1, "No. of Out of Service Rooms");
                mExcelView.setCellValue(mRow, mCol, rTotalBlockedRooms);
                mExcelView.setCellSumFormula1(mRow, rNumCols,
                                                  "=SUM(" + mExcelView.getCellName(mRow, 2) +
                                                  ":" + mExcelView.getCellName(mRow, rNumCols - 1) + ")");
                mRow = getNextRow(i == 0);
                // Example: 300 room-nights, 30 ghost and 15 out of service leave 255 to sell. This
                // value is the divisor for RevPAR and room occupancy.
                int rTotalRoomsAvailableToSell = rTotalRooms - rTotalGhostRooms - rTotalBlockedRooms;
                mCol = rInitialCol;
                mExcelView.setCellValue(mRow, 1, "No. of Accom Rooms Available to Sell");
                mExcelView.setRowFormat(mRow, "");
                mExcelView.setCellValue(mRow, mCol, rTotalRoomsAvailableToSell);
                mExcelView.setCellSumFormula1(mRow, rNumCols,
                                                  "=SUM(" + mExcelView.getCellName(mRow, 2) +
                                                  ":" + mExcelView.getCellName(mRow, rNumCols - 1) + ")");
                mRow = getNextRow(i == 0);
                mCol = rInitialCol;
                mExcelView.setCellValue(mRow, 1, "No. of Accom Rooms Sold");
                mExcelView.setRowFormat(mRow, "");
                mExcelView.setCellValue(mRow, mCol,rTotalSoldRooms);
                mExcelView.setCellSumFormula1(mRow, rNumCols,
                                                  "=SUM(" + mExcelView.getCellName(mRow, 2) +
                                                  ":" + mExcelView.getCellName(mRow, rNumCols - 1) + ")");
                mRow = getNextRow(i == 0);

                // mCol still holds rInitialCol from the rows above, so the ghost value lands in
                // this month's column.
                if (mReportParams.InclGhostRooms)
                {
                    mExcelView.setCellValue(mRow, 1, "No. of Ghost/House Rooms Sold");
                    mExcelView.setRowFormat(mRow, "");
                    mExcelView.setCellValue(mRow, mCol, rTotalSoldGhostRooms);
                    mExcelView.setCellSumFormula1(mRow, rNumCols,
                                                  "=SUM(" + mExcelView.getCellName(mRow, 2) +
                                                  ":" + mExcelView.getCellName(mRow, rNumCols - 1) + ")");
                    mRow = getNextRow(i == 0);
                }
                if (mReportParams.InclComplimentaryTypes)
                {
                    mCol = rInitialCol;
                    mExcelView.setRowFormat(mRow, "");
                    mExcelView.setCellValue(mRow, 1, "No. of Complimentary Rooms Sold");
                    mExcelView.setCellValue(mRow, mCol, rTotalSoldComplRooms);
                    mExcelView.setCellSumFormula1(mRow, rNumCols,
                                                  "=SUM(" + mExcelView.getCellName(mRow, 2) +
                                                  ":" + mExcelView.getCellName(mRow, rNumCols - 1) + ")");

                    mRow = getNextRow(i == 0);
                }
                // Takes a second row after the sold-room rows, which leaves one blank row before
                // the bed figures.
                mRow = getNextRow(i == 0);
                mCol = rInitialCol;
                mExcelView.setCellValue(mRow, 1, "Total Beds");
                mExcelView.setRowFormat(mRow, "");
                // rTotalBeds is MaxPax times rooms times days from getTotalRooms, and unlike Total
                // Rooms it still includes ghost beds.
                mExcelView.setCellValue(mRow, mCol, rTotalBeds);
                mExcelView.setCellSumFormula1(mRow, rNumCols,
                                                  "=SUM(" + mExcelView.getCellName(mRow, 2) +
                                                  ":" + mExcelView.getCellName(mRow, rNumCols - 1) + ")");

                mRow = getNextRow(i == 0);
                mCol = rInitialCol;
                mExcelView.setCellValue(mRow, 1, "No. of Guests");
                mExcelView.setRowFormat(mRow, "");
                // Head count of paying, non-complimentary reservations, summed over every day of
                // the month.
                mExcelView.setCellValue(mRow, mCol, rTotalSoldBeds);
                mExcelView.setCellSumFormula1(mRow, rNumCols,
                                                  "=SUM(" + mExcelView.getCellName(mRow, 2) +
                                                  ":" + mExcelView.getCellName(mRow, rNumCols - 1) + ")");

                mRow = getNextRow(i == 0);

                if (mReportParams.InclComplimentaryTypes)
                {
                    mCol = rInitialCol;
                    mExcelView.setRowFormat(mRow, "");
                    mExcelView.setCellValue(mRow, 1, "No. of Complimentary Guests");
                    mExcelView.setCellValue(mRow, mCol, rTotalSoldComplBeds);
                    mExcelView.setCellSumFormula1(mRow, rNumCols,
                                                  "=SUM(" + mExcelView.getCellName(mRow, 2) +
                                                  ":" + mExcelView.getCellName(mRow, rNumCols - 1) + ")");

                    mRow = getNextRow(i == 0);
                }
                if (mReportParams.InclGhostRooms)
                {
                    mCol = rInitialCol;
                    mExcelView.setRowFormat(mRow, "");
                    mExcelView.setCellValue(mRow, 1, "No. of Ghost/House Guests");
                    mExcelView.setCellValue(mRow, mCol, rTotalSoldGhostBeds);
                    mExcelView.setCellSumFormula1(mRow, rNumCols,
                                                  "=SUM(" + mExcelView.getCellName(mRow, 2) +
                                                  ":" + mExcelView.getCellName(mRow, rNumCols - 1) + ")");

                    mRow = getNextRow(i == 0);
                }
                mCol = rInitialCol;
                mExcelView.setRowFormat(mRow, "");
                mExcelView.setCellValue(mRow, 1, "No. of Available Beds in Existing Reservations");
                // Summed over sold reservations as MaxPax minus guests. A reservation holding more
                // guests than MaxPax makes this negative.
                mExcelView.setCellValue(mRow, mCol, rTotalUnSoldBeds);
                mExcelView.setCellSumFormula1(mRow, rNumCols,
                                                  "=SUM(" + mExcelView.getCellName(mRow, 2) +
                                                  ":" + mExcelView.getCellName(mRow, rNumCols - 1) + ")");

                mRow = getNextRow(i == 0);

                // Example: 600 bed-nights less 400 guests, less 20 complimentary guests when those
                // types are included, gives 180.
                int rBedsLeftToSell = rTotalBeds - rTotalSoldBeds;
                if (mReportParams.InclComplimentaryTypes)
                {
                    rBedsLeftToSell -= rTotalSoldComplBeds;
                }
                if (mReportParams.InclGhostRooms)
                {
                    rBedsLeftToSell -= rTotalSoldGhostBeds;
                }

                mCol = rInitialCol;
                mExcelView.setRowFormat(mRow, "");
                mExcelView.setCellValue(mRow, 1, "No. of Available Beds");
                mExcelView.setCellValue(mRow, mCol, rBedsLeftToSell);
                mExcelView.setCellSumFormula1(mRow, rNumCols,
                                                  "=SUM(" + mExcelView.getCellName(mRow, 2) +
                                                  ":" + mExcelView.getCellName(mRow, rNumCols - 1) + ")");

                // Two calls leave one blank row before the money ratios.
                mRow = getNextRow(i == 0);
                mRow = getNextRow(i == 0);
                decimal rDivider = 1;

                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                mExcelView.setCellAlignment(mRow, mCol, HorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, 1, "Average Room Rate");
                // Room charges over paying plus complimentary room-nights. On the last pass the
                // Total formula divides the month sum by t, giving a plain mean of the monthly
                // rates: 100, 200 and 300 show 200.
                rDivider = rTotalSoldRooms + rTotalSoldComplRooms;
                if (!mIsLastCol)
                {
                    mExcelView.setCellValue(mRow, mCol, getSafeDivisionResult(rTotalAmount, rDivider));
                    mExcelView.setCellSumFormula1(mRow, rNumCols,
                                                  "=SUM(" + mExcelView.getCellName(mRow, 2) +
                                                  ":" + mExcelView.getCellName(mRow, rNumCols - 1) + ")");
                }
                else
                {
                    mExcelView.setCellValue(mRow, mCol, getSafeDivisionResult(rTotalAmount, rDivider));
                    mExcelView.setCellSumFormula1(mRow, rNumCols,
                                                  "=SUM(" + mExcelView.getCellName(mRow, 2) +
                                              ":" + mExcelView.getCellName(mRow, rNumCols - 1) + ")/" + t.ToString());
                }

                mRow = getNextRow(i == 0);
                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                mExcelView.setCellAlignment(mRow, mCol, HorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, 1, "RevPAR (Income per available room) – Rooms Only");
                // Room charges over rooms available to sell: 25500 over 255 shows 100. On the last
                // pass the Total column again divides by t.
                rDivider = rTotalRoomsAvailableToSell;
                if (!mIsLastCol)
                {
                    mExcelView.setCellValue(mRow, mCol, getSafeDivisionResult(rTotalAmount, rDivider));
                    mExcelView.setCellSumFormula1(mRow, rNumCols,
                                                  "=SUM(" + mExcelView.getCellName(mRow, 2) +
                                                  ":" + mExcelView.getCellName(mRow, rNumCols - 1) + ")");
                }
                else
                {
                    mExcelView.setCellValue(mRow, mCol, getSafeDivisionResult(rTotalAmount, rDivider));
                    mExcelView.setCellSumFormula1(mRow, rNumCols,
                                                  "=SUM(" + mExcelView.getCellName(mRow, 2) +
                                                  ":" + mExcelView.getCellName(mRow, rNumCols - 1) + ")/" + t.ToString());
                }

                mRow = getNextRow(i == 0);
                rDivider = rTotalRoomsAvailableToSell;
                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                mExcelView.setCellAlignment(mRow, mCol, HorizontalAlignment.Right);
                // Total income over rooms available to sell. The /t formula is written on every
                // pass, and the last one written stays.
                mExcelView.setCellValue(mRow, 1, "RevPAR (Revenue per available room) – All Income");
                mExcelView.setCellValue(mRow, mCol, getSafeDivisionResult(rInclome, rDivider));
                mExcelView.setCellSumFormula1(mRow, rNumCols,
                                                  "=SUM(" + mExcelView.getCellName(mRow, 2) +
                                                  ":" + mExcelView.getCellName(mRow, rNumCols - 1) + ")/" + t.ToString());


                mRow = getNextRow(i == 0);
                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                mExcelView.setCellAlignment(mRow, mCol, HorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, 1, "RevPOR (Revenue per occupied room) – Rooms Only");
                // Same divisor as the average room rate. Both branches write a plain SUM without
                // /t, so the Total column holds the sum of the monthly values.
                rDivider = rTotalSoldRooms + rTotalSoldComplRooms;
                if (!mIsLastCol)
                {
                    mExcelView.setCellValue(mRow, mCol, getSafeDivisionResult(rTotalAmount, rDivider));
                    mExcelView.setCellSumFormula1(mRow, rNumCols,
                                                  "=SUM(" + mExcelView.getCellName(mRow, 2) +
                                                  ":" + mExcelView.getCellName(mRow, rNumCols - 1) + ")");
                }
                else
                {
                    mExcelView.setCellValue(mRow, mCol, getSafeDivisionResult(rTotalAmount, rDivider));
                    mExcelView.setCellSumFormula1(mRow, rNumCols,
                                                  "=SUM(" + mExcelView.getCellName(mRow, 2) +
                                                  ":" + mExcelView.getCellName(mRow, rNumCols - 1) + ")");
                }

                mRow = getNextRow(i == 0);
                rDivider = rTotalSoldRooms + rTotalSoldComplRooms;
                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                mExcelView.setCellAlignment(mRow, mCol, HorizontalAlignment.Right);
                // Total income over paying plus complimentary room-nights. The Total column is a
                // plain sum.
                mExcelView.setCellValue(mRow, 1, "RevPOR (Revenue per occupied room) – All Income");
                mExcelView.setCellValue(mRow, mCol, getSafeDivisionResult(rInclome, rDivider));
                mExcelView.setCellSumFormula1(mRow, rNumCols,
                                                  "=SUM(" + mExcelView.getCellName(mRow, 2) +
                                                  ":" + mExcelView.getCellName(mRow, rNumCols - 1) + ")");

                mRow = getNextRow(i == 0);
                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                mExcelView.setCellAlignment(mRow, mCol, HorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, 1, "Income Per Guest – Rooms Only");
                // The divisor is guests from paying reservations, plus complimentary and ghost
                // guests when those options are on. Both branches compute the same value and write
                // a plain SUM.
                rDivider = rTotalSoldBeds;
                if (!mIsLastCol)
                {
                    if (mReportParams.InclComplimentaryTypes)
                    {
                        rDivider += rTotalSoldComplBeds;
                    }
                    if (mReportParams.InclGhostRooms)
                    {
                        rDivider += rTotalSoldGhostBeds;
                    }
                    mExcelView.setCellValue(mRow, mCol, getSafeDivisionResult(rTotalAmount, rDivider));
                    mExcelView.setCellSumFormula1(mRow, rNumCols,
                                                  "=SUM(" + mExcelView.getCellName(mRow, 2) +
                                                  ":" + mExcelView.getCellName(mRow, rNumCols - 1) + ")");
                }
                else
                {
                    if (mReportParams.InclComplimentaryTypes)
                    {
                        rDivider += rTotalSoldComplBeds;
                    }
                    if (mReportParams.InclGhostRooms)
                    {
                        rDivider += rTotalSoldGhostBeds;
                    }
                    mExcelView.setCellValue(mRow, mCol, getSafeDivisionResult(rTotalAmount, rDivider));
                    mExcelView.setCellSumFormula1(mRow, rNumCols,
                                                  "=SUM(" + mExcelView.getCellName(mRow, 2) +
                                                  ":" + mExcelView.getCellName(mRow, rNumCols - 1) + ")");
                }

                mRow = getNextRow(i == 0);
                // Same guest divisor as the row above, applied to total income instead of room
                // charges.
                rDivider = rTotalSoldBeds;

                if (mReportParams.InclComplimentaryTypes)
                {
                    rDivider += rTotalSoldComplBeds;
                }
                if (mReportParams.InclGhostRooms)
                {
                    rDivider += rTotalSoldGhostBeds;
                }
                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                mExcelView.setCellAlignment(mRow, mCol, HorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, 1, "Income Per Guest – All Income");
                mExcelView.setCellValue(mRow, mCol, getSafeDivisionResult(rInclome, rDivider));
                mExcelView.setCellSumFormula1(mRow, rNumCols,
                                                  "=SUM(" + mExcelView.getCellName(mRow, 2) +
                                                  ":" + mExcelView.getCellName(mRow, rNumCols - 1) + ")");


                mRow = getNextRow(i == 0);
                mExcelView.setRowFormatText(mRow);
                mExcelView.setCellValue(mRow, 1, "Room Occupancy %");
                // Paying plus complimentary room-nights, shown as a share of the rooms available
                // to sell.
                int rTotalRoomsSold = rTotalSoldRooms + rTotalSoldComplRooms;
                
                rDivider =  rTotalRoomsAvailableToSell;
                // Written as text such as "75%" (45 of 60), rounded to two decimals, with no Total
                // formula. When no rooms are available the divisor becomes 1, so the text shows
                // the sold count times 100.
                mExcelView.setCellValue(mRow, mCol, (string.Format("{0}%", Math.Round((getSafeDivisionResult(rTotalRoomsSold, rDivider) * 100), 2))));


                mRow = getNextRow(i == 0);
                mExcelView.setRowFormatText(mRow);
                mExcelView.setCellValue(mRow, 1, "Bed Occupancy %");
                rDivider = rTotalBeds;
                // Paying guests over all bed-nights, which include ghost beds. Complimentary and
                // ghost guests are not added to the numerator here.
                mExcelView.setCellValue(mRow, mCol, (string.Format("{0}%", Math.Round((getSafeDivisionResult(rTotalSoldBeds, rDivider) * 100), 2))));

                // Two calls leave one blank row before the hourly rows.
                mRow = getNextRow(i == 0);

                mRow = getNextRow(i == 0);

                // Shown only when hourly rooms are requested and some loaded type is not 24-hour.
                // Both tests give the same answer on every pass, so rows stay aligned across
                // months.
                if (mReportParams.InclHourlyRooms)
                {
                    if (mProductTypes.Any(PT => PT.Is24Hours == false))
                    {
                        mExcelView.setRowFormat(mRow, "");
                        mExcelView.setCellValue(mRow, 1, "No. of Hourly Rooms");
                        mExcelView.setCellValue(mRow, mCol, rTotalHourlyRooms);
                        mExcelView.setCellSumFormula1(mRow, rNumCols,
                                                  "=SUM(" + mExcelView.getCellName(mRow, 2) +
                                                  ":" + mExcelView.getCellName(mRow, rNumCols - 1) + ")");

                        mRow = getNextRow(i == 0);
                        mExcelView.setRowFormat(mRow, "");
                        mExcelView.setCellValue(mRow, 1, "No. of Hourly Reservations");
                        mExcelView.setCellValue(mRow, mCol, rTotalSoldHourlyRooms);
                        mExcelView.setCellSumFormula1(mRow, rNumCols,
                                                  "=SUM(" + mExcelView.getCellName(mRow, 2) +
                                                  ":" + mExcelView.getCellName(mRow, rNumCols - 1) + ")");

                        mRow = getNextRow(i == 0);
                        mExcelView.setRowFormat(mRow, "");
                        mExcelView.setCellValue(mRow, 1, "No. of Hourly Guests");
                        mExcelView.setCellValue(mRow, mCol, rTotalSoldHourlyBeds);
                        mExcelView.setCellSumFormula1(mRow, rNumCols,
                                                  "=SUM(" + mExcelView.getCellName(mRow, 2) +
                                                  ":" + mExcelView.getCellName(mRow, rNumCols - 1) + ")");

                        mRow = getNextRow(i == 0);
                    }
                }
                // In the first pass, mRow is now one past the last inserted statistics row, which
                // is exactly where the shifted income block starts. It becomes the income start
                // row for the next month, one column to the right.
                mRow++;
                mCol++;
                rInitialCol = mCol;
                rInitalDataRow = mRow;
            }
            // After the loop mCol is t + 2, the Total column, which gets its header in row 1.
            mExcelView.setRowFontBold(rRow);

            mExcelView.setColWidth(mCol, 16);
            mExcelView.setCellValue(rRow, mCol, "Total");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
        }
        private void setFormats(int[] pCols)
        {
            // Sets each given column to currency format, then sets a "0" cell format on rows 1 to
            // mRow - 1 in those columns. With mRow at 2 when this is called, only row 1 changes.
            foreach (int rCol in pCols)
            {
                mExcelView.setColFormat(rCol, mExcelView.getCurrencyFormat());
            }
            for (int i = 1; i < mRow; i++)
            {
                foreach (int rCol in pCols)
                {
                    mExcelView.setCellFormat(i, rCol, "0");
                }
            }
        }
        /// <summary>
        /// Prints the month header and moves to the next column
        /// </summary>
        private void printIncomeComparisonByMonthsHeaders(string pSourceHeader)
        {
            int rCol = mCol;
            mCol = rCol;
            // Writes the header at the current mRow and mCol and leaves mCol one to the right; the
            // caller moves it back.
            mExcelView.setCellValue(mRow, mCol++, pSourceHeader.ToString());
        }
        /// <summary>
        /// Counts the active rooms and beds of the selected product types for the given number of days
        /// </summary>
        /// <param name="outTotalRooms">Will hold the number of room nights</param>
        private void getTotalRooms(int pDaysInMonth, out int outTotalRooms, out int outTotalBeds)
        {
            outTotalRooms = 0;
            outTotalBeds = 0;

            // ToList takes a copy of the selection, so a type listed twice is walked twice.
            List<SdlUtils.SdhProductType> pSelectedProductTypes = mSelectedProductTypes.ToList();
            if (pSelectedProductTypes == null || SdlUtils.SdlCache.Products == null)
            {
                return;
            }
            // Qualifying types are active, 24-hour, non-conference RoomProducts types; ghost types
            // are not excluded. Each active cached product of such a type adds one room and MaxPax
            // beds.
            foreach (SdlUtils.SdhProductType rProductType in pSelectedProductTypes)
            {
                if (rProductType.IsActive == false || rProductType.Is24Hours == false || rProductType.IsConferenceRoom ||
                    rProductType.IsConference || rProductType.ProductTypeType != SdlUtils.Enums.ProductTypeTypes.RoomProducts)
                {
                    continue;
                }
                foreach (SdlUtils.SdhProduct rProd in SdlUtils.SdlCache.Products)
                {
                    if (rProd.IsActive == false || rProductType.ProductTypeID != rProd.ProductTypeID)
                    {
                        continue;
                    }
                    outTotalRooms++;
                    outTotalBeds += rProductType.MaxPax;
                }
            }
            // Turns rooms into room-nights. For example, 10 rooms of MaxPax 2 over 30 days give
            // 300 rooms and 600 beds.
            outTotalRooms *= pDaysInMonth;
            outTotalBeds *= pDaysInMonth;
        }
        private void getTotalGhostRooms(int pDaysInMonth, out int outTotalRooms, out int outTotalBeds)
        {
            outTotalRooms = 0;
            outTotalBeds = 0;

            List<SdlUtils.SdhProductType> pSelectedProductTypes = mSelectedProductTypes.ToList();
            if (pSelectedProductTypes == null || SdlUtils.SdlCache.Products == null)
            {
                return;
            }
            foreach (SdlUtils.SdhProductType rProductType in pSelectedProductTypes)
            {
                if (rProductType.IsActive == false || rProductType.IsConferenceRoom || rProductType.IsConference)
                {
                    continue;
                }
                // Taken together, these two tests skip every type that is not a ghost room.
                // Is24Hours does not change the outcome, so hourly ghost types are counted too.
                if (rProductType.IsGhostRoom == false && (rProductType.IsGhostRoom == false || rProductType.Is24Hours))
                {
                    continue;
                }
                if(rProductType.ProductTypeType !=  SdlUtils.Enums.ProductTypeTypes.RoomProducts){
                    continue;
                }
                foreach (SdlUtils.SdhProduct rProd in SdlUtils.SdlCache.Products)
                {
                    if (rProd.IsActive == false || rProductType.ProductTypeID != rProd.ProductTypeID)
                    {
                        continue;
                    }
                    outTotalRooms++;
                    outTotalBeds += rProductType.MaxPax;
                }
            }
            outTotalRooms *= pDaysInMonth;
            outTotalBeds *= pDaysInMonth;
        }
        private void getTotalHourlyRooms(int pDaysInMonth, out int outTotalHourlyRooms, out int outTotalHourlyBeds)
        {
            outTotalHourlyRooms = 0;
            outTotalHourlyBeds = 0;

            List<SdlUtils.SdhProductType> pSelectedProductTypes = mSelectedProductTypes.ToList();
            if (pSelectedProductTypes == null || SdlUtils.SdlCache.Products == null)
            {
                return;
            }
            // Counts rooms of active, non-ghost, non-24-hour RoomProducts types, then multiplies
            // by the days as getTotalRooms does.
            foreach (SdlUtils.SdhProductType rProductType in pSelectedProductTypes)
            {
                if (rProductType.IsActive == false || rProductType.IsConferenceRoom || rProductType.IsConference)
                {
                    continue;
                }
                if (rProductType.IsGhostRoom || rProductType.Is24Hours)
                {
                    continue;
                }
                if (rProductType.ProductTypeType != SdlUtils.Enums.ProductTypeTypes.RoomProducts)
                {
                    continue;
                }
                foreach (SdlUtils.SdhProduct rProd in SdlUtils.SdlCache.Products)
                {
                    if (rProd.IsActive == false || rProductType.ProductTypeID != rProd.ProductTypeID)
                    {
                        continue;
                    }
                    outTotalHourlyRooms++;
                    outTotalHourlyBeds += rProductType.MaxPax;
                }
            }
            outTotalHourlyRooms *= pDaysInMonth;
            outTotalHourlyBeds *= pDaysInMonth;
        }
        /// <summary>
        /// Gets the total number of Blocked rooms
        /// </summary>
        private void getTotalBlockedRooms(int pDaysInMonth, out int outTotalBlockedRooms, out int outTotalBlockedBeds)
        {
            outTotalBlockedRooms = 0;
            outTotalBlockedBeds = 0;
            // Comma-separated IDs of the selected types for the SQL IN clause. With no selection
            // the text is "NULL", and IN (NULL) matches no row.
            string ProductType = mSelectedProductTypes.Count > 0 ? string.Join(",", mSelectedProductTypes.Select(x => x.ProductTypeID)).TrimEnd(',') : "NULL";
            // Finds OutOfService reservations that cover the day: arrival at or before the day's
            // midnight and departure after it. With date-only values, a stay from day 3 to day 5
            // counts on days 3 and 4.
            string rSql = "SELECT ProductID " +
                          "FROM SdReservations  WITH (NOLOCK) WHERE " +
                            " IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) +
                          " AND IsConference=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) +
                          " AND NoShow=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) +
                          " AND TempStorage=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) +
                          " AND DateArrival<=@DateArrival AND DateDepart>@DateDepart" +
                          " AND ReservationStatusID=" + ((int)SdlUtils.Enums.ReservationStatusTypes.OutOfService).ToString() +
                          " AND ProductID IN (SELECT P.ProductID FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductTypeID IN (" + ProductType + "))";
            List<DBParam> rParameters;
            // Runs one query per day, so each returned row is one blocked room-night. A 31-day
            // month issues 31 queries.
            for (int i = 0; i < pDaysInMonth; i++)
            {
                rParameters = new List<DBParam>();
                DateTime rCurDate = mSelectedStartMonth.AddDays(i);
                rParameters.Add(new DBParam() { Name = "@DateArrival", DBType = DbType.DateTime, Value = rCurDate });
                rParameters.Add(new DBParam() { Name = "@DateDepart", DBType = DbType.DateTime, Value = rCurDate });
                DataTable rDt = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(rSql, rParameters));
                foreach (DataRow rDr in rDt.Rows)
                {
                    int rProdID = SBase.Utils.SQLObjectGetId(rDr[0]);
                    int rProdTypeID = SdlUtils.SdlCache.GetProductTypeID(rProdID);
                    // The type is found in the full list, then must be in the selection. The
                    // checks that follow keep only non-conference, non-ghost, 24-hour RoomProducts
                    // types, which are getTotalRooms' rules apart from the IsActive tests.
                    SdlUtils.SdhProductType rProdType = mProductTypes.FirstOrDefault(pt => pt.ProductTypeID == rProdTypeID);

                    if (rProdType == null || mSelectedProductTypes.Any(pt => pt.ProductTypeID == rProdTypeID) == false)
                    {
                        continue;
                    }
                    if (rProdType.IsConferenceRoom || rProdType.IsConference)
                    {
                        continue;
                    }
                    if (rProdType.ProductTypeType != SdlUtils.Enums.ProductTypeTypes.RoomProducts)
                    {
                        continue;
                    }
                    if (rProdType.IsGhostRoom)
                    {
                        continue;
                    }
                    if (rProdType.Is24Hours == false)
                    {
                        continue;
                    }

                    outTotalBlockedRooms++;
                    // Each blocked room-night adds the type's MaxPax as blocked beds.
                    outTotalBlockedBeds += rProdType.MaxPax;
                }
            }
        }
        /// <summary>
        /// Gets Roomsthat are sold
        /// </summary>
        private void getTotalSoldRooms(int pDaysInMonth, out int outTotalSoldRooms, out int outTotalSoldBeds, out int outTotalUnSoldBeds)
        {
            outTotalSoldRooms = 0;
            outTotalSoldBeds = 0;
            outTotalUnSoldBeds = 0;
            string ProductType = mSelectedProductTypes.Count > 0 ? string.Join(",", mSelectedProductTypes.Select(x => x.ProductTypeID)).TrimEnd(',') : "NULL";

            // Finds occupying reservations that are neither out of service nor complimentary. The
            // second column is the head count, which is NULL under standard SQL if any of its four
            // parts is NULL.
            string rSql = "SELECT ProductID, (Adults+Child1+Child2+Child3)  " +
                           "FROM SdReservations  WITH (NOLOCK) WHERE " +
            " IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) +
            " AND IsConference=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) +
            " AND NoShow=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) +
            " AND TempStorage=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) +
            " AND DateArrival<=@DateArrival AND DateDepart>@DateDepart" +
            " AND ReservationStatusID <> " + ((int)SdlUtils.Enums.ReservationStatusTypes.OutOfService).ToString() +
                          " AND ReservationTypeID <> " + ((int)SdlUtils.Enums.ReservationTypes.Complimentary).ToString() +
                          " AND ProductID IN (SELECT P.ProductID FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductTypeID IN (" + ProductType + "))";
            List<DBParam> rParameters;
            // Day by day, in the same way as getTotalBlockedRooms; each returned row is one sold
            // room-night.
            for (int i = 0; i < pDaysInMonth; i++)
            {
                rParameters = new List<DBParam>();
                DateTime rCurDate = mSelectedStartMonth.AddDays(i);
                rParameters.Add(new DBParam() { Name = "@DateArrival", DBType = DbType.DateTime, Value = rCurDate });
                rParameters.Add(new DBParam() { Name = "@DateDepart", DBType = DbType.DateTime, Value = rCurDate });
                DataTable rDt = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(rSql, rParameters));

                foreach (DataRow rDr in rDt.Rows)
                {
                    int rProdID = SBase.Utils.SQLObjectGetId(rDr[0]);
                    // Convert.ToInt16 is applied only when SQLObjectGetId does not return -1 for
                    // the head-count value; otherwise the row adds 0 guests.
                    int rBeds = (SBase.Utils.SQLObjectGetId(rDr[1]) != -1) ? Convert.ToInt16(rDr[1]) : 0;

                    int rProdTypeID = SdlUtils.SdlCache.GetProductTypeID(rProdID);
                    SdlUtils.SdhProductType rProdType = mProductTypes.FirstOrDefault(pt => pt.ProductTypeID == rProdTypeID);

                    if (rProdType == null || mSelectedProductTypes.Any(pt => pt.ProductTypeID == rProdTypeID) == false)
                    {
                        continue;
                    }
                    if (rProdType.IsConferenceRoom || rProdType.IsConference)
                    {
                        continue;
                    }
                    if (rProdType.ProductTypeType != SdlUtils.Enums.ProductTypeTypes.RoomProducts)
                    {
                        continue;
                    }
                    if (rProdType.IsGhostRoom)
                    {
                        continue;
                    }
                    if (rProdType.Is24Hours == false)
                    {
                        continue;
                    }
                    // The type checks above match getTotalBlockedRooms, so sold and out-of-service
                    // counts cover the same kind of room.
                    outTotalSoldRooms++;
                    outTotalSoldBeds += rBeds;
                    // Adds the beds left empty in an occupied room: MaxPax 4 with 3 guests adds 1.
                    outTotalUnSoldBeds += (rProdType.MaxPax - rBeds);
                }
            }
        }
        /// <summary>
        /// Gets total nu mber of complimentary rooms sold
        /// </summary>
        private void getTotalSoldComplimentaryRooms(int pDaysInMonth, out int outTotalSoldComplRooms, out int outTotalSoldComplBeds)
        {
            outTotalSoldComplRooms = 0;
            outTotalSoldComplBeds = 0;
            string ProductType = mSelectedProductTypes.Count > 0 ? string.Join(",", mSelectedProductTypes.Select(x => x.ProductTypeID)).TrimEnd(',') : "NULL";

            // Only complimentary reservations are taken, so these counts do not overlap with
            // getTotalSoldRooms, which excludes that reservation type.
            string rSql = "SELECT ProductID, (Adults+Child1+Child2+Child3)  " +
                          "FROM SdReservations  WITH (NOLOCK) WHERE " +
                          " IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) +
                          " AND IsConference=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) +
                          " AND NoShow=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) +
                          " AND TempStorage=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) +
                          " AND DateArrival<=@DateArrival AND DateDepart>@DateDepart" +
                          " AND ReservationTypeID = " + ((int)SdlUtils.Enums.ReservationTypes.Complimentary).ToString() +
                          " AND ReservationStatusID <> " + ((int)SdlUtils.Enums.ReservationStatusTypes.OutOfService).ToString() +
                          " AND ProductID IN (SELECT P.ProductID FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductTypeID IN (" + ProductType + "))";
            List<DBParam> rParameters;
            for (int i = 0; i < pDaysInMonth; i++)
            {
                rParameters = new List<DBParam>();
                DateTime rCurDate = mSelectedStartMonth.AddDays(i);
                rParameters.Add(new DBParam() { Name = "@DateArrival", DBType = DbType.DateTime, Value = rCurDate });
                rParameters.Add(new DBParam() { Name = "@DateDepart", DBType = DbType.DateTime, Value = rCurDate });
                DataTable rDt = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(rSql, rParameters));
                foreach (DataRow rDr in rDt.Rows)
                {
                    int rProdID = SBase.Utils.SQLObjectGetId(rDr[0]);
                    int rBeds = (SBase.Utils.SQLObjectGetId(rDr[1]) != -1) ? Convert.ToInt16(rDr[1]) : 0;

                    int rProdTypeID = SdlUtils.SdlCache.GetProductTypeID(rProdID);
                    SdlUtils.SdhProductType rProdType = mProductTypes.FirstOrDefault(pt => pt.ProductTypeID == rProdTypeID);

                    if (rProdType == null || mSelectedProductTypes.Any(pt => pt.ProductTypeID == rProdTypeID) == false)
                    {
                        continue;
                    }
                    if (rProdType.IsConferenceRoom || rProdType.IsConference)
                    {
                        continue;
                    }
                    if (rProdType.ProductTypeType != SdlUtils.Enums.ProductTypeTypes.RoomProducts)
                    {
                        continue;
                    }
                    if (rProdType.IsGhostRoom)
                    {
                        continue;
                    }
                    if (rProdType.Is24Hours == false)
                    {
                        continue;
                    }
                    // Complimentary room-nights and guests for non-ghost, 24-hour room types.
                    outTotalSoldComplRooms++;
                    outTotalSoldComplBeds += rBeds;
                }
            }
        }
        /// <summary>
        /// Gets total sold ghost rooms
        /// </summary>
        private void getTotalSoldGhostRooms(int pDaysInMonth, out int outTotalSoldGhostRooms, out int outTotalSoldGhostBeds)
        {
            outTotalSoldGhostRooms = 0;
            outTotalSoldGhostBeds = 0;
            string ProductType = mSelectedProductTypes.Count > 0 ? string.Join(",", mSelectedProductTypes.Select(x => x.ProductTypeID)).TrimEnd(',') : "NULL";

            // No reservation-type test here, so complimentary reservations in ghost rooms are
            // counted as well.
            string rSql = "SELECT ProductID, (Adults+Child1+Child2+Child3)  " +
                          "FROM SdReservations  WITH (NOLOCK) WHERE " +
                          " IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) +
                          " AND IsConference=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) +
                          " AND NoShow=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) +
                          " AND TempStorage=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) +
                          " AND DateArrival<=@DateArrival AND DateDepart>@DateDepart" +
                          " AND ReservationStatusID <> " + ((int)SdlUtils.Enums.ReservationStatusTypes.OutOfService).ToString() +
                          " AND ProductID IN (SELECT P.ProductID FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductTypeID IN (" + ProductType + "))";
            List<DBParam> rParameters;
            for (int i = 0; i < pDaysInMonth; i++)
            {
                rParameters = new List<DBParam>();
                DateTime rCurDate = mSelectedStartMonth.AddDays(i);
                rParameters.Add(new DBParam() { Name = "@DateArrival", DBType = DbType.DateTime, Value = rCurDate });
                rParameters.Add(new DBParam() { Name = "@DateDepart", DBType = DbType.DateTime, Value = rCurDate });
                DataTable rDt = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(rSql, rParameters));
                foreach (DataRow rDr in rDt.Rows)
                {
                    int rProdID = SBase.Utils.SQLObjectGetId(rDr[0]);
                    int rBeds = (SBase.Utils.SQLObjectGetId(rDr[1]) != -1) ? Convert.ToInt16(rDr[1]) : 0;

                    int rProdTypeID = SdlUtils.SdlCache.GetProductTypeID(rProdID);
                    SdlUtils.SdhProductType rProdType = mProductTypes.FirstOrDefault(pt => pt.ProductTypeID == rProdTypeID);

                    if (rProdType == null || mSelectedProductTypes.Any(pt => pt.ProductTypeID == rProdTypeID) == false)
                    {
                        continue;
                    }
                    if (rProdType.IsConferenceRoom || rProdType.IsConference)
                    {
                        continue;
                    }
                    if (rProdType.ProductTypeType != SdlUtils.Enums.ProductTypeTypes.RoomProducts)
                    {
                        continue;
                    }
                    // Taken together, these tests skip only non-ghost types, so ghost types of
                    // either Is24Hours value are counted.
                    if (rProdType.IsGhostRoom == false && (rProdType.IsGhostRoom == false || rProdType.Is24Hours))
                    {
                        continue;
                    }
                    outTotalSoldGhostRooms++;
                    outTotalSoldGhostBeds += rBeds;
                }
            }
        }
        /// <summary>
        /// Gets total number of sold hourly rooms
        /// </summary>
        private void getTotalSoldHourlyRooms(int pDaysInMonth, out int outTotalSoldHourlyRooms, out int outTotalSoldHourlyBeds)
        {
            outTotalSoldHourlyRooms = 0;
            outTotalSoldHourlyBeds = 0;
            string ProductType = mSelectedProductTypes.Count > 0 ? string.Join(",", mSelectedProductTypes.Select(x => x.ProductTypeID)).TrimEnd(',') : "NULL";

            // The extra OR branch also takes reservations whose arrival and departure both equal
            // the day's midnight. The overlap test alone requires departure after the day, so it
            // would leave them out.
            string rSql = "SELECT ProductID, (Adults+Child1+Child2+Child3)  " +
                          "FROM SdReservations  WITH (NOLOCK) WHERE " +
                          " IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) +
                          " AND IsConference=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) +
                          " AND NoShow=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) +
                          " AND TempStorage=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) +
                          " AND ((DateArrival<=@DateArrival AND DateDepart>@DateDepart) OR (DateArrival=@DateArrival AND DateDepart=@DateDepart))" +
                          " AND ReservationStatusID <> " + ((int)SdlUtils.Enums.ReservationStatusTypes.OutOfService).ToString() +
                          " AND ProductID IN (SELECT P.ProductID FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductTypeID IN (" + ProductType + "))";
            List<DBParam> rParameters;
            for (int i = 0; i < pDaysInMonth; i++)
            {
                rParameters = new List<DBParam>();
                DateTime rCurDate = mSelectedStartMonth.AddDays(i);
                rParameters.Add(new DBParam() { Name = "@DateArrival", DBType = DbType.DateTime, Value = rCurDate });
                rParameters.Add(new DBParam() { Name = "@DateDepart", DBType = DbType.DateTime, Value = rCurDate });
                DataTable rDt = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(rSql, rParameters));
                foreach (DataRow rDr in rDt.Rows)
                {
                    int rProdID = SBase.Utils.SQLObjectGetId(rDr[0]);
                    int rBeds = (SBase.Utils.SQLObjectGetId(rDr[1]) != -1) ? Convert.ToInt16(rDr[1]) : 0;

                    int rProdTypeID = SdlUtils.SdlCache.GetProductTypeID(rProdID);
                    SdlUtils.SdhProductType rProdType = mProductTypes.FirstOrDefault(pt => pt.ProductTypeID == rProdTypeID);

                    if (rProdType == null)
                    {
                        continue;
                    }
                    if (rProdType.IsConferenceRoom || rProdType.IsConference)
                    {
                        continue;
                    }
                    if (rProdType.ProductTypeType != SdlUtils.Enums.ProductTypeTypes.RoomProducts)
                    {
                        continue;
                    }
                    if (rProdType.IsGhostRoom)
                    {
                        continue;
                    }
                    // The selection check comes after the ghost test here, but the set of rows
                    // kept is the same. Only types that are not 24-hour are counted.
                    if (mSelectedProductTypes.Any(pt => pt.ProductTypeID == rProdTypeID) == false)
                    {
                        continue;
                    }
                    if (rProdType.Is24Hours)
                    {
                        continue;
                    }
                    outTotalSoldHourlyRooms++;
                    outTotalSoldHourlyBeds += rBeds;
                }
            }
        }
        /// <summary>
        /// Sets the cell value either by product or product type
        /// </summary>
        /// <param name="IDFieldName"></param>
        /// <param name="DateFieldName"></param>
        /// <param name="totalPerMonth"></param>
        /// <param name="pIsRefunds"></param>
        private void getIncomeComparisonMonthly(string IDFieldName, string DateFieldName, out decimal totalPerMonth, bool pIsRefunds)
        {
            // Passes pOnlyAccom false and pIsByProduct true. Levy, expense and payment rows are
            // grouped by their own ID field, and pExcludeConferences keeps its default of false.
            getIncomeComparisonMonthly(IDFieldName, DateFieldName, false, true, pIsRefunds, out totalPerMonth);
        }

        /// <summary>
        /// Creates labels for all income by month and product
        /// </summary>
        /// <param name="IDFieldName"></param>
        /// <param name="DateFieldName"></param>
        /// <param name="pOnlyAccom"></param>
        /// <param name="pIsByProduct"></param>
        /// <param name="pIsRefunds"></param>
        /// <param name="totalPerMonth"></param>
        /// <param name="pExcludeConferences"></param>
        /// <param name="onlyExstra"></param>
        private void getIncomeComparisonMonthly(string IDFieldName, string DateFieldName, bool pOnlyAccom, bool pIsByProduct, bool pIsRefunds, out decimal totalPerMonth, bool pExcludeConferences = false, bool onlyExstra = false)
        {
            // Builds one grouped query for the current month window and writes one row per
            // returned ID, starting one row below mRow. On return mRow sits on the row after the
            // list, and totalPerMonth holds the sum of the amounts read.
            int rProduct = -1;
            int rProductTypeID = -1;
            decimal rProductTypeAmount = 0;
            String rSQLAmount = "";
            String rSQL = "";
            totalPerMonth = 0;
            try
            {
                // Amounts are summed with tax included, or with Tax1 taken off each transaction
                // when ShowAmountsVatIncl is false.
                if (mReportParams.ShowAmountsVatIncl)
                {
                    rSQLAmount = "SELECT SUM(sumTrans.Amount)";
                }
                else
                {
                    rSQLAmount = "SELECT SUM(sumTrans.Amount - sumTrans.Tax1)";
                }

                // Correlated sum: for each outer group it adds up uncancelled transactions that
                // share the group's ID. In the by-type form it matches transactions whose product
                // belongs to the outer row's product type.
                if (IDFieldName.ToLower() == "productid" && pIsByProduct == false)
                {
                    rSQLAmount += " " +
                            "FROM SdTransactions AS sumTrans WITH (NOLOCK) WHERE sumTrans.Cancel_TransactionID IS NULL AND " +
                            "(SELECT ProdSum.ProductTypeID FROM SdlProducts AS ProdSum WITH (NOLOCK) WHERE sumTrans.ProductID = ProdSum.ProductID) = SdlProducts.ProductTypeID";
                }
                else
                {
                    rSQLAmount += " " +
                            "FROM SdTransactions AS sumTrans WITH (NOLOCK) WHERE sumTrans.Cancel_TransactionID IS NULL AND sumTrans." + IDFieldName + " = SdTransactions_1." + IDFieldName;
                }

                if (IDFieldName.ToLower() == "productid" && pIsByProduct == false)
                {
                    rSQL = "SELECT SdlProducts.ProductTypeID,";
                }
                else
                {
                    rSQL = "SELECT SdTransactions_1." + IDFieldName + ",";
                }

                // The date range applies only inside the sum. The outer query has no date test, so
                // every ID with any uncancelled transaction appears each month, and a month
                // without activity gives a NULL sum. This keeps the list the same length from
                // month to month.
                rSQL += "(" + rSQLAmount + " AND sumTrans." + DateFieldName + " >= @mSelectedStartMonth AND sumTrans." +
                    DateFieldName + " <= @mSelectedEndMonth) " +
                    "FROM SdTransactions AS SdTransactions_1 WITH (NOLOCK)";
                // The product and type tables are joined only for product queries. They supply the
                // ProductTypeType filters below and the type grouping.
                if (IDFieldName.ToLower() == "productid")
                {
                    rSQL += " INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions_1.ProductID=SdlProducts.ProductID" +
                        " INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID";
                }
                rSQL += " WHERE SdTransactions_1.Cancel_TransactionID IS NULL" +
                        " AND SdTransactions_1." + IDFieldName + " IS NOT NULL";
                // The product filter uses the transaction's own columns (alias SdTransactions_1),
                // except when a call excludes conferences without being accommodation-only. Then
                // it uses the reservation R in the subquery below.
                String rFilter = getSelectedParametersString(pOnlyAccom || !pExcludeConferences ? "SdTransactions_1" : "R");
                // getSelectedParametersString always returns text starting with " AND", so this
                // branch always runs. Substring(4) strips those four characters, leaving " (...)"
                // or " <alias>.ProductID IS NULL" plus any complimentary clause.
                if (String.IsNullOrEmpty(rFilter.Trim()) == false)
                {
                    rFilter = rFilter.Substring(4, rFilter.Length - 4);
                    // Transactions without a reservation are kept. Others are kept when their
                    // reservation is a conference, when the middle group is true, or when rFilter
                    // holds. SQL binds AND before OR, so in the middle group only the ProductID IS
                    // NULL test is paired with the reservation match.
                    rSQL += " AND (SdTransactions_1.ReservationID IS NULL" +
                                " OR " +
                                    "(SdTransactions_1.ReservationID IS NOT NULL" +
                                        " AND " +
                                            "SdTransactions_1.ReservationID IN (SELECT R.ReservationID FROM SdReservations R WITH (NOLOCK) WHERE " +
                                "R.IsConference=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) +
                                " OR  (R.ReservationID = SdTransactions_1.ReservationID AND SdTransactions_1.ProductID IS NULL OR SdTransactions_1.PaymentTypeID IS NOT NULL OR SdTransactions_1.ExpenseTypeID IS NOT NULL) OR " +
                                rFilter + "))" +
                            ")";
                }

                // An accommodation-only call is limited to RoomProducts and also gets the product
                // filter at the outer level. onlyExstra gives FacilityProducts. Otherwise, when
                // conferences are not excluded, it gets RestaurantProducts plus the filter. A call
                // with pExcludeConferences true and neither flag gets no type limit.
                if (IDFieldName.ToLower() == "productid")
                {
                    if (pOnlyAccom)
                    {
                        rSQL += " AND (SdlProductTypes.ProductTypeType = " + ((int)SdlUtils.Enums.ProductTypeTypes.RoomProducts).ToString() + ")";
                        // ************ APPLY FROM FILTER AS WELL *********************
                        if (String.IsNullOrEmpty(rFilter.Trim()) == false)
                        {
                            // rFilter has lost its leading AND, so " AND" is put back in front of
                            // it.
                            rSQL += " AND" + rFilter;
                        }
                    }
                    else if (onlyExstra)
                    {
                        rSQL += " AND (SdlProductTypes.ProductTypeType = " + ((int)SdlUtils.Enums.ProductTypeTypes.FacilityProducts).ToString() + ")";
                    }
                    else if (pExcludeConferences == false)
                    {
                        rSQL += " AND (SdlProductTypes.ProductTypeType = " + ((int)SdlUtils.Enums.ProductTypeTypes.RestaurantProducts).ToString() + ")";
                        // ************ APPLY FROM FILTER AS WELL *********************
                        if (String.IsNullOrEmpty(rFilter.Trim()) == false)
                        {
                            rSQL += " AND" + rFilter;
                        }
                    }
                }
                if (IDFieldName.ToLower() == "expensetypeid")
                {
                    // ToString("d") writes each enum's numeric value into the SQL. The refund set
                    // is the four listed expense types plus types with ShowRefund set, and the
                    // other branch applies the exact opposite test.
                    if (pIsRefunds)
                    {
                        rSQL += " AND " +
                                "((SdTransactions_1.ExpenseTypeID = " + SdlUtils.Enums.ExpenseTypeTypes.Refund_Levy.ToString("d") + ") OR " +
                                "(SdTransactions_1.ExpenseTypeID = " + SdlUtils.Enums.ExpenseTypeTypes.Refund_Payment.ToString("d") + ") OR " +
                                "(SdTransactions_1.ExpenseTypeID = " + SdlUtils.Enums.ExpenseTypeTypes.Payment_Refund.ToString("d") + ") OR " +
                                "(SdTransactions_1.ExpenseTypeID = " + SdlUtils.Enums.ExpenseTypeTypes.Levy_Refund.ToString("d") + ") OR " +
                                "(SdTransactions_1.ExpenseTypeID IN (SELECT SdlExpenseTypes.ExpenseTypeID FROM SdlExpenseTypes WITH (NOLOCK) WHERE ShowRefund=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + ")))";
                    }
                    else
                    {
                        rSQL += " AND " +
                                    "((SdTransactions_1.ExpenseTypeID <> " + SdlUtils.Enums.ExpenseTypeTypes.Refund_Levy.ToString("d") + ")" +
                                    " AND (SdTransactions_1.ExpenseTypeID <> " + SdlUtils.Enums.ExpenseTypeTypes.Refund_Payment.ToString("d") + ")" +
                                    " AND (SdTransactions_1.ExpenseTypeID <> " + SdlUtils.Enums.ExpenseTypeTypes.Payment_Refund.ToString("d") + ")" +
                                    " AND (SdTransactions_1.ExpenseTypeID <> " + SdlUtils.Enums.ExpenseTypeTypes.Levy_Refund.ToString("d") + ")" +
                                    " AND (SdTransactions_1.ExpenseTypeID NOT IN (SELECT SdlExpenseTypes.ExpenseTypeID FROM SdlExpenseTypes WITH (NOLOCK) WHERE ShowRefund=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + ")))";
                    }
                }
                // Grouped by the same field that is selected, so each ID appears once and in
                // ascending order, which fixes the row order from month to month.
                if (IDFieldName.ToLower() == "productid" && pIsByProduct == false)
                {
                    rSQL += " GROUP BY SdlProducts.ProductTypeID ORDER BY SdlProducts.ProductTypeID";
                }
                else
                {
                    rSQL += " GROUP BY SdTransactions_1." + IDFieldName + " ORDER BY SdTransactions_1." + IDFieldName;
                }
                DBParam rParam;
                List<DBParam> rParameters = new List<DBParam>();
                rParam = new DBParam();
                rParam.Name = "@mSelectedStartMonth";
                rParam.DBType = DbType.DateTime;
                rParam.Value = mSelectedStartMonth;
                rParameters.Add(rParam);
                rParam = new DBParam();
                rParam.Name = "@mSelectedEndMonth";
                rParam.DBType = DbType.DateTime;
                // mSelectedEndMonth is one second past the next month's midnight. Minus two
                // seconds gives the last second of this month, and the SQL uses <=, so the whole
                // month is in and the next month's first instant is not.
                rParam.Value = mSelectedEndMonth.AddSeconds(-2);
                rParameters.Add(rParam);
                // ******************************************************************
                List<int> rRows = new List<int>();
                HasProductAmounts rHasProductsAmount;
                rHasProductsAmount = new HasProductAmounts();
                List<HasProductAmounts> rlstHasProductsAmount = new List<HasProductAmounts>();
                HasProductTypeAmounts rHasProductTypesAmount;
                rHasProductTypesAmount = new HasProductTypeAmounts();
                List<HasProductTypeAmounts> rlstHasProductTypesAmount = new List<HasProductTypeAmounts>();
                HasTypeAmounts rHasTypesAmount;
                rHasTypesAmount = new HasTypeAmounts();
                List<HasTypeAmounts> rlstHasTypesAmount = new List<HasTypeAmounts>();
                // ******************************************************************
                DataSet rDs = HelperClass.GetDataSet2(rSQL, rParameters);
                DataTable rDt = HelperClass.GetDataSetTable(rDs);
                // Total column index, the same as rNumCols in the caller: month columns plus the
                // label column plus one.
                int rCols = mMonths + 2;
                int i = 0;
                // ******************************************************************
                rlstHasProductsAmount.Clear();
                rlstHasProductTypesAmount.Clear();
                rlstHasTypesAmount.Clear();
                if (rDt.Rows.Count > 0)
                {
                    foreach (DataRow rDr in rDt.Rows)
                    {
                        i += 1;
                        // Rows go into the product lists only when IDFieldName is exactly
                        // "ProductID". The SQL branches above compare with ToLower, so case does
                        // not matter there.
                        if (IDFieldName == "ProductID")
                        {
                            if (pIsByProduct == false)
                            {
                                rProductTypeID = SBase.Utils.SQLObjectGetId(rDr[0]);
                                rProductTypeAmount = SBase.Utils.SQLObjectGetDecimal(rDr[1]);

                                rHasProductTypesAmount.ProdTypeID = rProductTypeID;
                                rHasProductTypesAmount.Amount = rProductTypeAmount;
                                rlstHasProductTypesAmount.Add(rHasProductTypesAmount);
                            }
                            else
                            {
                                rProduct = SBase.Utils.SQLObjectGetId(rDr[0]);
                                rProductTypeAmount = SBase.Utils.SQLObjectGetDecimal(rDr[1]);
                                rHasProductsAmount.ProdID = rProduct;
                                rHasProductsAmount.Amount = rProductTypeAmount;

                                rlstHasProductsAmount.Add(rHasProductsAmount);
                            }
                        }
                        else
                        {
                            rProduct = SBase.Utils.SQLObjectGetId(rDr[0]);
                            rProductTypeAmount = SBase.Utils.SQLObjectGetDecimal(rDr[1]);

                            rHasTypesAmount.TypesID = rProduct;
                            rHasTypesAmount.Amount = rProductTypeAmount;

                            rlstHasTypesAmount.Add(rHasTypesAmount);
                        }
                    }
                }

                if (IDFieldName == "ProductID")
                {
                    if (pIsByProduct)
                    {
                        if (rlstHasProductsAmount != null)
                        {
                            // Leaves the header row that the caller wrote at mRow; listing starts
                            // one row below it.
                            mRow += 1;
                            //*************************************************
                            foreach (HasProductAmounts hasAmount in rlstHasProductsAmount)
                            {
                                // Positive amounts get a numeric cell, and zero or negative
                                // amounts show the text "0.00". The month total still adds the
                                // amount either way, so a negative amount lowers totalPerMonth
                                // while its cell reads "0.00".
                                if (hasAmount.Amount > 0)
                                {
                                    mExcelView.setCellValue(mRow, 1, SdlUtils.SdhProducts.GetProductName(hasAmount.ProdID) + " - " + SdlUtils.SdhProducts.GetProductDescription(hasAmount.ProdID));
                                    mExcelView.setCellAlignment(mRow, mCol, HorizontalAlignment.Right);
                                    mExcelView.setCellValue(mRow, mCol, hasAmount.Amount);
                                    // Each row gets its own Total-column SUM across all month
                                    // columns. It is rewritten on every pass with the same text.
                                    mExcelView.setCellSumFormula1(mRow, rCols, ("=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, rCols - 1) + ")").ToString());
                                    mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                                    mExcelView.setCellWrapText(mRow, rCols);
                                }
                                else
                                {
                                    mExcelView.setCellValue(mRow, 1, SdlUtils.SdhProducts.GetProductName(hasAmount.ProdID) + " - " + SdlUtils.SdhProducts.GetProductDescription(hasAmount.ProdID));
                                    mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                                    mExcelView.setCellAlignment(mRow, mCol, HorizontalAlignment.Right);
                                    mExcelView.setCellValue(mRow, mCol, "0.00");
                                    mExcelView.setCellSumFormula1(mRow, rCols, ("=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, rCols - 1) + ")").ToString());
                                }
                                rRows.Add(mRow);
                                mRow += 1;
                                totalPerMonth += hasAmount.Amount;
                            }
                            //*************************************************
                            int rMin;
                            int rMax;
                            string rValue;
                            // Only on the last pass: walks from the bottom listed row up to, but
                            // not including, the first listed row. A row whose Total cell text is
                            // empty, "0.00" or "0" is added to the rows-to-delete range.
                            // Exceptions from reading cells are swallowed so the report still
                            // completes.
                            if (mIsLastCol && rRows.Count > 0)
                            {
                                rMin = rRows.Min();
                                rMax = rRows.Max();
                                try
                                {
                                    for (int y = rMax; y > rMin; y--)
                                    {
                                        rValue = mExcelView.getCellText(y, rCols);
                                        if (string.IsNullOrEmpty(rValue) || rValue == "0.00" || rValue == "0")
                                        {
                                            mHasRowsToDelete = true;
                                            mExcelView.addRowToNamedRange(y, ROWS_TO_DELETE_RANGE);
                                        }
                                    }
                                }
                                catch (Exception) {}
                            }
                            // ********************************************************
                        }
                    }
                    else
                    {
                        if (rlstHasProductTypesAmount != null)
                        {
                            mRow += 1;
                            //*************************************************
                            foreach (HasProductTypeAmounts hasAmount in rlstHasProductTypesAmount)
                            {
                                // Accommodation-only calls always show the amount. Other calls
                                // show it only when it does not round to zero at two decimals, and
                                // otherwise write "0.00" without a Total formula.
                                if (pOnlyAccom || mayNotShowMonthly(hasAmount.Amount) == false)
                                {
                                    mExcelView.setCellValue(mRow, 1, SdlUtils.SdhProductTypes.getName(hasAmount.ProdTypeID) + " - " + SdlUtils.SdhProductTypes.getDescription(hasAmount.ProdTypeID));
                                    mExcelView.setCellAlignment(mRow, mCol, HorizontalAlignment.Right);
                                    mExcelView.setCellValue(mRow, mCol, hasAmount.Amount);
                                    mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                                    mExcelView.setCellSumFormula1(mRow, rCols, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, rCols - 1) + ")");
                                }
                                else
                                {
                                    mExcelView.setCellValue(mRow, 1, SdlUtils.SdhProductTypes.getName(hasAmount.ProdTypeID) + " - " + SdlUtils.SdhProductTypes.getDescription(hasAmount.ProdTypeID));
                                    mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                                    mExcelView.setCellAlignment(mRow, mCol, HorizontalAlignment.Right);
                                    mExcelView.setCellValue(mRow, mCol, "0.00");
                                    // On the last pass, a row that still has no Total text is
                                    // marked for deletion.
                                    if (mIsLastCol && mExcelView.getCellText(mRow, rCols) == "")
                                    {
                                        mHasRowsToDelete = true;
                                        mExcelView.addRowToNamedRange(mRow, ROWS_TO_DELETE_RANGE);
                                    }
                                }
                                mRow += 1;
                                totalPerMonth += hasAmount.Amount;
                            }
                            //*************************************************
                        }
                    }
                }
                else
                {
                    if (rlstHasTypesAmount != null)
                    {
                        mRow += 1;
                        //**************************************************
                        foreach (HasTypeAmounts hasAmount in rlstHasTypesAmount)
                        {
                            // Labels are name plus description, looked up by ID. An IDFieldName
                            // other than these three leaves column 1 blank but still advances the
                            // row and adds the amount.
                            if (IDFieldName == "LevyID")
                            {
                                mExcelView.setCellValue(mRow, 1, SdlUtils.SdlCache.GetLevyName(hasAmount.TypesID) + " - " + SdlUtils.SdhLevies.GetLevyDescription(hasAmount.TypesID));
                                mExcelView.setCellAlignment(mRow, mCol, HorizontalAlignment.Right);
                                mExcelView.setCellValue(mRow, mCol, hasAmount.Amount);
                                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                                mExcelView.setCellSumFormula1(mRow, rCols, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, rCols - 1) + ")");
                            }
                            else if (IDFieldName == "ExpenseTypeID")
                            {
                                
                                mExcelView.setCellValue(mRow, 1, SdlUtils.SdlCache.GetExpenseTypeName(hasAmount.TypesID) + " - " + SdlUtils.SdlCache.GetExpenseTypeDescription(hasAmount.TypesID));
                                mExcelView.setCellAlignment(mRow, mCol, HorizontalAlignment.Right);
                                mExcelView.setCellValue(mRow, mCol, hasAmount.Amount);
                                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                                mExcelView.setCellSumFormula1(mRow, rCols, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, rCols - 1) + ")");
                            }
                            else if (IDFieldName == "PaymentTypeID")
                            {
                                mExcelView.setCellValue(mRow, 1, SdlUtils.SdlCache.GetPaymentTypeName(hasAmount.TypesID) + " - " + SdlUtils.SdlPaymentTypes.GetPaymentTypeDescription(hasAmount.TypesID));
                                mExcelView.setCellAlignment(mRow, mCol, HorizontalAlignment.Right);
                                mExcelView.setCellValue(mRow, mCol, hasAmount.Amount);
                                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                                mExcelView.setCellSumFormula1(mRow, rCols, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, rCols - 1) + ")");
                            }
                            else
                            {
                                mExcelView.setCellValue(mRow, 1, "");
                            }
                            mRow += 1;
                            totalPerMonth += hasAmount.Amount;
                        }
                        //**************************************************
                    }
                }
            }
            catch (Exception Err)
            {
                // Rethrows with the same message and keeps the original as InnerException. Cells
                // written and rows moved before the failure stay as they are.
                throw new Exception(Err.Message, Err);
            }
        }
        /// <summary>
        /// Determines if a value rounds to zero
        /// </summary>
        /// <param name="pPeriod"></param>
        /// <returns></returns>
        private bool mayNotShowMonthly(decimal pPeriod)
        {
            // decimal.Round without a mode rounds half to even. So 0.004 and 0.005 both give 0.00
            // (true), while 0.015 gives 0.02 (false).
            return (decimal.Round(pPeriod, 2) == 0);
        }
        /// <summary>
        /// Builds the SQL filter for the products of the selected product types
        /// </summary>
        /// <param name="pTableAlias"></param>
        /// <returns>
        /// SQL filter string
        /// </returns>
        private string getSelectedParametersString(string pTableAlias)
        {
            // Builds an OR list over single product IDs, not type IDs. It includes every active
            // cached product whose type is a RoomProducts or RestaurantProducts type in the
            // selection.
            List<SdlUtils.SdhProductType> pselectedProductTypes = mSelectedProductTypes;
            bool pInclComplTypes = mReportParams.InclComplimentaryTypes;
            string rSQL = "";

            // An alias that is not blank gets a dot so it can prefix column names; a blank alias
            // leaves the columns unqualified.
            if (String.IsNullOrEmpty(pTableAlias.Trim()) == false)
            {
                pTableAlias += ".";
            }

            if (pselectedProductTypes.Count > 0)
            {
                SdlUtils.SdhProductType rProdType = null;
                foreach (SdlUtils.SdhProduct P in SdlUtils.SdlCache.Products)
                {
                    if (P.IsActive == false)
                    {
                        continue;
                    }
                    // Products whose type is missing from mProductTypes are skipped, so they never
                    // enter the filter.
                    rProdType = mProductTypes.FirstOrDefault(PT => PT.ProductTypeID == P.ProductTypeID);
                    if (rProdType == null)
                    {
                        continue;
                    }
                    if (rProdType.ProductTypeType != SdlUtils.Enums.ProductTypeTypes.RoomProducts &&
                        rProdType.ProductTypeType != SdlUtils.Enums.ProductTypeTypes.RestaurantProducts)
                    {
                        continue;
                    }
                    if (mIncludeConf == false && rProdType.IsConferenceRoom)
                    {
                        continue;
                    }
                    if (pselectedProductTypes.Any(pt => pt.ProductTypeID == P.ProductTypeID))
                    {
                        rSQL += pTableAlias + "ProductID = " + P.ProductID + " OR ";
                    }
                }
            }
            // Strips the trailing " OR " (four characters) and wraps the list. With alias R and
            // products 5 and 9 the result is " AND (R.ProductID = 5 OR R.ProductID = 9)".
            if (String.IsNullOrEmpty(rSQL.Trim()) == false)
            {
                rSQL = rSQL.Substring(0, rSQL.Length - 4);
                rSQL = " AND (" + rSQL + ")";
            }
            else
            {
                // With no qualifying product, the filter becomes a ProductID IS NULL test on the
                // alias instead of an empty list.
                rSQL = " AND " + pTableAlias + "ProductID IS NULL";
            }
            // The complimentary exclusion is added only when the alias does not contain
            // "SdTransactions", which in this class means the reservation alias R.
            if (!pInclComplTypes && !pTableAlias.Contains("SdTransactions"))
            {
                rSQL += " AND " + pTableAlias + "ReservationTypeID <>" + ((int)SdlUtils.Enums.ReservationTypes.Complimentary).ToString() + "";
            }
            return rSQL;
        }
		#endregion
	}
}
