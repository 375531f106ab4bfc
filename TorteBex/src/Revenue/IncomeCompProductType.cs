/*
 * Builds a spreadsheet report that compares income for a chosen date range with the month before
 * and the year before, then converts the sheet into a Report. The entry method normalises the
 * dates and loads all room product types. It narrows those types to the selected ones, then hands
 * over to one long routine that writes sections for charges, conference, extras, levies, expenses,
 * refunds and payments. Each section is filled by a query that sums transactions for the three
 * periods. Afterwards a block of room, bed and occupancy statistics is inserted under the header
 * row, counted with one reservation query per day. All helpers share the row cursor mRow, the
 * workbook wrapper and the date and product-type fields, so they only work in the order the main
 * routine calls them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DatabaseHandlers;
using SBase;
using SdlUtils;
using SdlUtils.Enums;
using SdlUtils.Structs;

namespace TorteBex.Revenue
{

    #region Income by Product Types

    /// <summary>
    /// Holds per-report state in fields, so one instance should produce one report at a time; a
    /// second call to IncomeCompProductTypeReport overwrites the dates, product types and row
    /// cursor of the first.
    /// </summary>
    public class IncomeCompProductType
    {
        /// <summary>
        /// Options handed in by the caller. The dates may carry any time of day because the entry
        /// method truncates and widens them, and ProductTypes decides which product types the room
        /// statistics and product filters use.
        /// </summary>
        public struct ReportParams
        {
            public DateTime StartDate;
            public DateTime EndDate;
            public bool InclComplimentaryTypes;
            public bool InclGhostRooms;
            public bool InclHourlyRooms;
            public bool ShowAmountsVatIncl;
            /// <summary>
            /// Matched against each product type's ProductTypeID through TypeID. A null list makes
            /// getSelectedProductTypes return an empty selection.
            /// </summary>
            public List<TypeStruct> ProductTypes;
        }

        /// <summary>
        /// Entry point. It fills the shared fields, lays out the whole sheet through
        /// getIncomeComparisonByCategory and converts the result. The dates passed to the converter
        /// are the normalised ones, not the raw caller values.
        /// </summary>
        public Report IncomeCompProductTypeReport(ReportParams pParams)
        {
            mReportParams = pParams;
            // Start is cut to midnight so that day counting and the SQL ranges begin at the first
            // second of the first day.
            mReportParams.StartDate = pParams.StartDate.Date;
            // End is moved to the last second of the chosen day. For example, an end date of 31
            // March at 14:00 becomes 31 March 23:59:59, so transactions later that day still match
            // the "<= @PeriodEnd" tests.
            mReportParams.EndDate = pParams.EndDate.Date.AddDays(1).AddSeconds(-1);

            // The full list of room product types serves as the lookup table for type IDs in the
            // statistics queries; the selected subset is derived from it on the next line.
            mProductTypes = IncomeCompProduct.GetAllRoomProductTypes();
            // This must run after mReportParams is assigned, because the filter reads the ghost,
            // hourly and ProductTypes options from that field rather than from pParams.
            mSelectedProductTypes = getSelectedProductTypes(mProductTypes);
            // With this flag set, getSelectedParametersString keeps conference-room products in
            // its product list.
            mIncludeConf = true;
            mStartDate = mReportParams.StartDate;
            mEndDate = mReportParams.EndDate;

            var reportHeader = "Income by Categories";
            var reportDescription = new List<string>();
            reportDescription.Add("This report generates a list of all the charges, levies, expenses and payments connected to the products and are grouped together by categories.");
            reportDescription.Add("Statistics such as number of room reservations, number of available beds and room occupancy % are generated for the period selected.");

            // The workbook wrapper that every writer in the class addresses by row and column
            // number; it is recreated per report, so no cells carry over from an earlier run.
            mExcelView = new ClosedXML(reportHeader);

            mCol = 1;
            mRow = 1;

            // Writes every section and the statistics block into mExcelView; the conversion below
            // depends on that being finished.
            getIncomeComparisonByCategory();
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, reportHeader, reportDescription, mStartDate, mEndDate);
        }

        #region Get Income Comparison

        /// <summary>
        /// Lays out the whole sheet. Row 1 is kept free at first and later becomes the statistics
        /// header. Sections then follow from row 2, each heading row followed by detail rows from
        /// getIncomeComparison and a bold total row. Row numbers of some totals are remembered so
        /// later formulas and the statistics can refer to them.
        /// </summary>
        private void getIncomeComparisonByCategory()
        {
            // Passed as the pIsByProduct argument, so the charge sections list one row per product
            // type, not per product.
            bool incHouse = false;
            int currCol = 1;
            int prevCol = 2;
            // Columns 2, 3 and 4 hold the current period, last month and last year, matching the
            // values of PeriodEnum.
            int[] currencyFormatCols = new[] { 2, 3, 4 };
            int totalIncomeRow = 0;
            int totalChargesRow = 0;
            int totalConfRow = 0;
            int totalExtrasRow = 0;
            int totalExpensesRow = 0;
            decimal totalPeriod = 0;
            decimal totalLastMonth = 0;
            decimal totalLastYear = 0;

            // The conference section is included only when Devices.MayExecuteApp(128) returns true
            // and at least one room product type is flagged as conference in any of the three ways
            // tested.
            bool IncludeConfs = Devices.MayExecuteApp(128) ? mProductTypes.Any((SdhProductType PT) => PT.ProductTypeType == ProductTypeTypes.Conference || PT.IsConference || PT.IsConferenceRoom) : false;

            mExcelView.setColFormat(1, "@");
            mExcelView.setColAlignment(1, HorizontalAlignment.Left);
            mExcelView.setColAlignment(2, HorizontalAlignment.Right);
            mExcelView.setColAlignment(3, HorizontalAlignment.Right);
            mExcelView.setColAlignment(4, HorizontalAlignment.Right);
            mExcelView.setColWidth(1, 65);
            mExcelView.setColWidth(2, 16);
            mExcelView.setColWidth(3, 16);
            mExcelView.setColWidth(4, 16);

            // prevCol holds 2 and is used here as a row number, so content starts at row 2 and row
            // 1 stays free for the statistics header written near the end.
            mRow = prevCol;

            // Called while mRow is 2, so its row loop only touches row 1.
            setFormats(currencyFormatCols);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "Charges (Sales) - (Selected by effective date)");

            // Charge call: accommodation types only (onlyAccom true), grouped by product type,
            // conferences excluded. Because onlyAccom is true, every returned type gets a row even
            // when all three of its amounts are zero.
            getIncomeComparison("ProductID", "DateEffective", true, incHouse, false,
                            out totalPeriod, out totalLastMonth, out totalLastYear, true, false);
            // The total row is written only when the summed period value is not -1. Either way
            // totalChargesRow ends up pointing at a row that the Total income formula below reads.
            if (totalPeriod != -1)
            {
                mRow++;

                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Total Room income");
                mExcelView.setCellValue(mRow, 2, totalPeriod);
                mExcelView.setCellValue(mRow, 3, totalLastMonth);
                mExcelView.setCellValue(mRow, 4, totalLastYear);

                // Recorded both for the Total income formula and for reading the room income
                // figure that feeds the statistics.
                totalChargesRow = mRow;
                mRow++;
            }
            else
            {
                totalChargesRow = mRow;
            }
            #region Conf Income

            if (IncludeConfs)
            {
                // Conference call: onlyAccom false and pExcludeConferences false, so
                // getIncomeComparison filters to the Conference product type and uses the
                // transaction alias for the product list.
                getIncomeComparison("ProductID", "DateEffective", false, incHouse, false,
                                out totalPeriod, out totalLastMonth, out totalLastYear, false);

                if (totalPeriod != -1)
                {
                    mRow++;

                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, 1, "Total Conference income");
                    mExcelView.setCellValue(mRow, 2, totalPeriod);
                    mExcelView.setCellValue(mRow, 3, totalLastMonth);
                    mExcelView.setCellValue(mRow, 4, totalLastYear);

                    totalConfRow = mRow;
                    mRow++;
                }
                else
                {
                    // Net effect of these three steps: mRow moves down one row and totalConfRow is
                    // set to that row.
                    mRow++;
                    totalConfRow = mRow++;
                    mRow--;
                }
            }

            #endregion
            #region Extras

            // Extras call: onlyExstra restricts to the Extras product type. Because onlyAccom is
            // false and pExcludeConferences is true, the product list is built with alias R, which
            // also adds the complimentary-reservation filter when complimentary types are not
            // included.
            getIncomeComparison("ProductID", "DateEffective", false, incHouse, false,
                            out totalPeriod, out totalLastMonth, out totalLastYear, true, true);
            if (totalPeriod != -1)
            {
                mRow++;

                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Total Extra income");
                mExcelView.setCellValue(mRow, 2, totalPeriod);
                mExcelView.setCellValue(mRow, 3, totalLastMonth);
                mExcelView.setCellValue(mRow, 4, totalLastYear);

                totalExtrasRow = mRow;
                mRow++;
            }
            else
            {
                mRow++;
                totalExtrasRow = mRow;
            }

            #endregion

            // Total income is a spreadsheet formula, not a computed value, so it follows the three
            // total cells it references.
            mRow++;

            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "Total income");

            // Must match the earlier branch: totalConfRow is only given a row when IncludeConfs is
            // true, so without conferences the formula leaves it out.
            if (IncludeConfs)
            {
                mExcelView.setCellFormula(mRow, 2, totalChargesRow, 2, "+", totalConfRow, 2, "+", totalExtrasRow, 2);
                mExcelView.setCellFormula(mRow, 3, totalChargesRow, 3, "+", totalConfRow, 3, "+", totalExtrasRow, 3);
                mExcelView.setCellFormula(mRow, 4, totalChargesRow, 4, "+", totalConfRow, 4, "+", totalExtrasRow, 4);
            }
            else
            {
                mExcelView.setCellFormula(mRow, 2, totalChargesRow, 2, "+", totalExtrasRow, 2);
                mExcelView.setCellFormula(mRow, 3, totalChargesRow, 3, "+", totalExtrasRow, 3);
                mExcelView.setCellFormula(mRow, 4, totalChargesRow, 4, "+", totalExtrasRow, 4);
            }

            // Kept for the GP formula and for reading total income into the statistics.
            totalIncomeRow = mRow;

            mRow++; mRow++;

            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "Levies - (Selected by effective date)");

            // The short overload lists one row per levy ID. Levies and the sections below use
            // pIsByProduct true and no product-type filter.
            getIncomeComparison("LevyID", "DateEffective", out totalPeriod, out totalLastMonth, out totalLastYear, false);

            mRow++;

            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "Total levies");
            mExcelView.setCellValue(mRow, 2, totalPeriod);
            mExcelView.setCellValue(mRow, 3, totalLastMonth);
            mExcelView.setCellValue(mRow, 4, totalLastYear);

            mRow++; mRow++;

            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "Expenses");
            // Expense rows exclude refund-type expenses (pIsRefunds false); those are listed
            // separately under Refunds.
            getIncomeComparison("ExpenseTypeID", "DateEffective", out totalPeriod, out totalLastMonth, out totalLastYear, false);

            mRow++;

            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "Total expenses");
            mExcelView.setCellValue(mRow, 2, totalPeriod);
            mExcelView.setCellValue(mRow, 3, totalLastMonth);
            mExcelView.setCellValue(mRow, 4, totalLastYear);

            // Kept so the GP formula can reference the expense total cell.
            totalExpensesRow = mRow;

            mRow++;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "GP (Total income less total expenses)");

            // The formula is built from cell names taken from getCellName, so it points at the
            // total income and total expenses cells in columns 2 to 4.
            mExcelView.setCellFormula1(mRow, 2, "=(" + mExcelView.getCellName(totalIncomeRow, 2) + "+" + mExcelView.getCellName(totalExpensesRow, 2) + ")");
            mExcelView.setCellFormula1(mRow, 3, "=(" + mExcelView.getCellName(totalIncomeRow, 3) + "+" + mExcelView.getCellName(totalExpensesRow, 3) + ")");
            mExcelView.setCellFormula1(mRow, 4, "=(" + mExcelView.getCellName(totalIncomeRow, 4) + "+" + mExcelView.getCellName(totalExpensesRow, 4) + ")");

            mRow++;
            mRow++;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "Refunds");

            // Same grouping as Expenses, but with pIsRefunds true, so only the refund expense
            // types and types marked ShowRefund are included.
            getIncomeComparison("ExpenseTypeID", "DateEffective", out totalPeriod, out totalLastMonth, out totalLastYear, true);

            mRow++;

            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "Total refunds");
            mExcelView.setCellValue(mRow, 2, totalPeriod);
            mExcelView.setCellValue(mRow, 3, totalLastMonth);
            mExcelView.setCellValue(mRow, 4, totalLastYear);

            // Skipping two rows leaves one blank row between sections.
            mRow = mRow + 2;

            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "Payments (Income) recorded - (Selected by capture date)");

            // Payments are filtered on DateCreated, while the next section repeats the same
            // grouping filtered on BankDate.
            getIncomeComparison("PaymentTypeID", "DateCreated", out totalPeriod, out totalLastMonth, out totalLastYear, false);

            mRow++;

            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "Total payments recorded");
            mExcelView.setCellValue(mRow, 2, totalPeriod);
            mExcelView.setCellValue(mRow, 3, totalLastMonth);
            mExcelView.setCellValue(mRow, 4, totalLastYear);

            mRow = mRow + 2;

            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "Payments - by bank date - (Selected by bank date)");

            getIncomeComparison("PaymentTypeID", "BankDate", out totalPeriod, out totalLastMonth, out totalLastYear, false);

            mRow++;

            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "Total payments as they appear in your bank account");
            mExcelView.setCellValue(mRow, 2, totalPeriod);
            mExcelView.setCellValue(mRow, 3, totalLastMonth);
            mExcelView.setCellValue(mRow, 4, totalLastYear);

            var currentColIdx = getColIdxForPeriod(PeriodEnum.Current);
            // Both totals are read here, before printStatistics inserts rows under the header;
            // after the inserts these stored row numbers would no longer point at the same cells.
            // A failed parse leaves the value at 0.
            Decimal.TryParse(mExcelView.getCellText(totalChargesRow, currentColIdx), out var dCurrTotRoomIncome);
            Decimal.TryParse(mExcelView.getCellText(totalIncomeRow, currentColIdx), out var dCurrTotIncome);

            // currCol holds 1 and is used as a row number: the header goes into row 1, which was
            // left free at the start.
            mRow = currCol;

            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "Statistics");
            mExcelView.setCellValue(mRow, 2, "Period");
            mExcelView.setCellValue(mRow, 3, "Last Month");
            mExcelView.setCellValue(mRow, 4, "Last Year");

            // With PeriodEnum.Current this inserts a fresh row under the header, so the statistics
            // are placed between the header and the charges section, pushing everything below
            // further down.
            mRow = getNextRow(PeriodEnum.Current);
            var startRowThisTime = mRow;
            // Only the current period is printed; the columns for last month and last year are
            // removed right after.
            printStatistics(PeriodEnum.Current, dCurrTotRoomIncome, dCurrTotIncome, startRowThisTime);

            //Remove Last Month and Last Year Cols as they will now contain blank values
            mExcelView.DeleteCol(getColIdxForPeriod(PeriodEnum.LastYear));
            // Column 4 is deleted first so that column 3 is still at index 3 for this call; in the
            // opposite order the last-year column would shift into index 3 and remain.
            mExcelView.DeleteCol(getColIdxForPeriod(PeriodEnum.LastMonth));
        }

        /// <summary>
        /// Gives the listed columns the currency format, then overrides cells in rows 1 up to the
        /// row before mRow with the "0" format. At its only call mRow is 2, so only the header row
        /// is overridden.
        /// </summary>
        private void setFormats(int[] pCols)
        {
            foreach (var col in pCols)
            {
                mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            }

            for (int rowIdx = 1; rowIdx < mRow; rowIdx++)
            {
                foreach (var col in pCols)
                {
                    mExcelView.setCellFormat(rowIdx, col, "0");
                }
            }
        }

        #region REPORT HELPERS
        /// <summary>
        /// A zero or negative denominator is replaced by 1, so the result is then the numerator
        /// itself. For example, income 5000 with 0 rooms sold returns 5000, and income 5000 over
        /// 250 rooms returns 20.
        /// </summary>
        private decimal getSafeDivisionResult(decimal pNumerator, decimal pDenominator)
        {
            return pNumerator / ((pDenominator <= 0) ? 1 : pDenominator);
        }

        /// <summary>
        /// Keeps the types whose ID appears in the requested list, after dropping ghost types
        /// unless ghost rooms are included and non-24-hour types unless hourly rooms are included.
        /// A type listed twice in the request is added twice. A null input on either side gives an
        /// empty list.
        /// </summary>
        private List<SdhProductType> getSelectedProductTypes(List<SdhProductType> pAllProductTypes)
        {
            var selected = new List<SdhProductType>();

            if (mReportParams.ProductTypes == null || pAllProductTypes == null)
            {
                return new List<SdhProductType>();
            }

            for (var productIdx = 0; productIdx < pAllProductTypes.Count; productIdx++)
            {
                if (mReportParams.InclGhostRooms == false &&
                    pAllProductTypes[productIdx].IsGhostRoom == true)
                {
                    continue;
                }

                if (mReportParams.InclHourlyRooms == false &&
                    pAllProductTypes[productIdx].Is24Hours == false)
                {
                    continue;
                }

                for (var typesIdx = 0; typesIdx < mReportParams.ProductTypes.Count; typesIdx++)
                {
                    if (pAllProductTypes[productIdx].ProductTypeID == mReportParams.ProductTypes[typesIdx].TypeID)
                    {
                        selected.Add(pAllProductTypes[productIdx]);
                    }
                }
            }

            return selected;
        }

        /// <summary>
        /// Moves the row cursor one row down and returns it. For the current period a blank row is
        /// first inserted below the cursor, so statistics push later content down. Other periods
        /// only step onto the next existing row. The new row's font is reset to regular because
        /// inserted rows can sit among bold total rows.
        /// </summary>
        private int getNextRow(PeriodEnum pPeriodEnum = PeriodEnum.Current)
        {
            if (pPeriodEnum == PeriodEnum.Current)
            {
                mExcelView.InsertRowsBelow(mRow, 1);
            }

            mRow++;

            mExcelView.setRowFontRegular(mRow);
            return mRow;
        }

        /// <summary>
        /// The enum values equal the column numbers, so this maps Current, LastMonth and LastYear
        /// to 2, 3 and 4, and any other value to 2.
        /// </summary>
        private int getColIdxForPeriod(PeriodEnum pPeriodEnum)
        {
            switch (pPeriodEnum)
            {
                case PeriodEnum.Current: return 2;
                case PeriodEnum.LastMonth: return 3;
                case PeriodEnum.LastYear: return 4;
            }
            return 2;
        }

        /// <summary>
        /// Counts whole days in the normalised range, with at least 1. For 1 March 00:00 to 31
        /// March 23:59:59 the span is 30 days 23:59:59, so Days is 30 and the result 31. For
        /// LastMonth and LastYear the count is capped at the length of the comparison month; for
        /// example, a 31-day March 2023 period gives 28 for LastMonth.
        /// </summary>
        private int getDaysInPeriod(PeriodEnum pPeriodEnum)
        {
            var totalDaysInPeriod = (mEndDate - mStartDate).Days + 1;

            if (totalDaysInPeriod <= 0)
            {
                totalDaysInPeriod = 1;
            }

            switch (pPeriodEnum)
            {
                case PeriodEnum.Current:
                    totalDaysInPeriod = totalDaysInPeriod;
                    break;

                case PeriodEnum.LastMonth:
                    if (totalDaysInPeriod > DateTime.DaysInMonth(mStartDate.Year, mStartDate.AddMonths(-1).Month))
                    {
                        totalDaysInPeriod = DateTime.DaysInMonth(mStartDate.Year, mStartDate.AddMonths(-1).Month);
                    }
                    break;

                case PeriodEnum.LastYear:
                    if (totalDaysInPeriod > DateTime.DaysInMonth(mStartDate.AddYears(-1).Year, mStartDate.Month))
                    {
                        totalDaysInPeriod = DateTime.DaysInMonth(mStartDate.AddYears(-1).Year, mStartDate.Month);
                    }
                    break;
            }
            return totalDaysInPeriod;
        }

        /// <summary>
        /// Gives the date that starts day pDaysToAdd of the chosen period. LastMonth shifts the
        /// start back one month first; AddMonths clamps to the month's end, so a start of 31 March
        /// 2024 becomes 29 February, and day 3 is then 3 March.
        /// </summary>
        private DateTime getPeriodDateVal(PeriodEnum pPeriodEnum, int pDaysToAdd)
        {
            switch (pPeriodEnum)
            {
                case PeriodEnum.Current: return mStartDate.AddDays(pDaysToAdd);
                case PeriodEnum.LastMonth: return mStartDate.AddMonths(-1).AddDays(pDaysToAdd);
                case PeriodEnum.LastYear: return mStartDate.AddYears(-1).AddDays(pDaysToAdd);
            }
            return mStartDate.AddDays(pDaysToAdd);
        }

        /// <summary>
        /// Gathers every count first, then writes one label and value per row in column colIdx,
        /// starting at pStartRow. Rows for ghost, complimentary and hourly figures appear only when
        /// their options allow, so the number of rows varies. All rate rows divide through
        /// getSafeDivisionResult, so a zero divisor shows the plain income figure instead of
        /// failing.
        /// </summary>
        private void printStatistics(PeriodEnum pPeriodEnum, decimal pTotalRoomIncome, decimal pTotalIncome, int pStartRow)
        {
            mRow = pStartRow;
            var colIdx = getColIdxForPeriod(pPeriodEnum);

            // Capacity counts are room-nights and bed-nights: each active product counts once per
            // day in the period.
            getTotalRooms(pPeriodEnum, out var noOfRooms, out var noOfBeds);
            getTotalGhostRooms(pPeriodEnum, out var noOfGhostRooms, out var noOfGhostBeds);
            getTotalHourlyRooms(pPeriodEnum, out var noOfHourlyRooms, out var noOfHourlyBeds);

            getTotalBlockedRooms(pPeriodEnum, out var noOfBlockedRooms, out var noOfBlockedBeds);
            // The third output sums, over sold room-nights, the difference between the type's
            // MaxPax and the guests booked; it is shown below as available beds in existing
            // reservations.
            getTotalSoldRooms(pPeriodEnum, out var noOfSoldRooms, out var noOfSoldBeds, out var noOfAvailableBeds);
            getTotalSoldComplimentaryRooms(pPeriodEnum, out var noOfSoldComplRooms, out var noOfSoldComplBeds);
            getTotalSoldGhostRooms(pPeriodEnum, out var noOfSoldGhostRooms, out var noOfSoldGhostBeds);
            getTotalSoldHourlyRooms(pPeriodEnum, out var noOfSoldHourlyAccom, out var noOfSoldHourlyGuests);

            mExcelView.setCellValue(mRow, 1, "No. of Days");
            mExcelView.setCellValue(mRow, colIdx, getDaysInPeriod(pPeriodEnum));

            mRow = getNextRow(pPeriodEnum);
            mExcelView.setCellValue(mRow, 1, "Total Rooms");
            // getTotalRooms does not exclude ghost types, so ghost room-nights are subtracted here
            // to give the non-ghost total.
            mExcelView.setCellValue(mRow, colIdx, noOfRooms - noOfGhostRooms);

            mRow = getNextRow(pPeriodEnum);
            if (mReportParams.InclGhostRooms)
            {
                mExcelView.setCellValue(mRow, 1, "No. of Ghost/House Rooms");
                mExcelView.setCellValue(mRow, colIdx, noOfGhostRooms);
                mRow = getNextRow(pPeriodEnum);
            }

            mExcelView.setCellValue(mRow, 1, "No. of Out of Service Rooms");
            mExcelView.setCellValue(mRow, colIdx, noOfBlockedRooms);

            mRow = getNextRow(pPeriodEnum);
            // Example: 310 room-nights, no ghost rooms and 31 out-of-service room-nights leave 279
            // rooms available to sell. This figure is the divisor for RevPAR and room occupancy.
            var AvailableRooms = noOfRooms - noOfGhostRooms - noOfBlockedRooms;
            mExcelView.setCellValue(mRow, 1, "No. of Accom Rooms Available to Sell");
            mExcelView.setCellValue(mRow, colIdx, AvailableRooms);

            mRow = getNextRow(pPeriodEnum);
            mExcelView.setCellValue(mRow, 1, "No. of Accom Rooms Sold");
            mExcelView.setCellValue(mRow, colIdx, noOfSoldRooms);

            mRow = getNextRow(pPeriodEnum);
            if (mReportParams.InclGhostRooms)
            {
                mExcelView.setCellValue(mRow, 1, "No. of Ghost/House Rooms Sold");
                mExcelView.setCellValue(mRow, colIdx, noOfSoldGhostRooms);
                mRow = getNextRow(pPeriodEnum);
            }

            if (mReportParams.InclComplimentaryTypes)
            {
                mExcelView.setCellValue(mRow, 1, "No. of Complimentary Rooms Sold");
                mExcelView.setCellValue(mRow, colIdx, noOfSoldComplRooms);
                mRow = getNextRow(pPeriodEnum);
            }

            // The cursor already sits on an empty row here, so this second move leaves a blank
            // separator row before the bed figures.
            mRow = getNextRow(pPeriodEnum);
            mExcelView.setCellValue(mRow, 1, "Total Beds");
            mExcelView.setCellValue(mRow, colIdx, noOfBeds);

            mRow = getNextRow(pPeriodEnum);
            mExcelView.setCellValue(mRow, 1, "No. of Guests");
            mExcelView.setCellValue(mRow, colIdx, noOfSoldBeds);

            mRow = getNextRow(pPeriodEnum);
            if (mReportParams.InclComplimentaryTypes)
            {
                mExcelView.setCellValue(mRow, 1, "No. of Complimentary Guests");
                mExcelView.setCellValue(mRow, colIdx, noOfSoldComplBeds);
                mRow = getNextRow(pPeriodEnum);
            }

            if (mReportParams.InclGhostRooms)
            {
                mExcelView.setCellValue(mRow, 1, "No. of Ghost/House Guests");
                mExcelView.setCellValue(mRow, colIdx, noOfSoldGhostBeds);
                mRow = getNextRow(pPeriodEnum);
            }

            mExcelView.setCellValue(mRow, 1, "No. of Available Beds in Existing Reservations");
            mExcelView.setCellValue(mRow, colIdx, noOfAvailableBeds);

            mRow = getNextRow(pPeriodEnum);
            // Starts from total bed-nights and subtracts guests of sold rooms, then complimentary
            // and ghost guests when those options are on, e.g. 620 − 93 = 527 with both options
            // off.
            var availableBeds = noOfBeds - noOfSoldBeds;
            if (mReportParams.InclComplimentaryTypes) { availableBeds = availableBeds - noOfSoldComplBeds; }
            if (mReportParams.InclGhostRooms) { availableBeds = availableBeds - noOfSoldGhostBeds; }

            mExcelView.setCellValue(mRow, 1, "No. of Available Beds");
            mExcelView.setCellValue(mRow, colIdx, availableBeds);


            mRow = getNextRow(pPeriodEnum);
            // Two moves leave a blank row between the count block and the rate block.
            mRow = getNextRow(pPeriodEnum);

            //'Room Statistics
            var roomsDivisor = 1m;
            // The rate rows get the currency format because getSafeDivisionResult returns money
            // amounts.
            mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, 1, "Average Room Rate");
            // Complimentary room-nights are added to the divisor, so the rate is spread over every
            // occupied non-ghost room-night. Average Room Rate and the rooms-only RevPOR below use
            // the same formula and show the same value.
            roomsDivisor = noOfSoldRooms + noOfSoldComplRooms;
            mExcelView.setCellValue(mRow, colIdx, getSafeDivisionResult(pTotalRoomIncome, roomsDivisor));

            mRow = getNextRow(pPeriodEnum);
            mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, 1, "RevPAR (Income per available room) – Rooms Only");
            roomsDivisor = AvailableRooms;
            mExcelView.setCellValue(mRow, colIdx, getSafeDivisionResult(pTotalRoomIncome, roomsDivisor));

            mRow = getNextRow(pPeriodEnum);
            mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, 1, "RevPAR (Revenue per available room) – All Income");
            roomsDivisor = AvailableRooms;
            mExcelView.setCellValue(mRow, colIdx, getSafeDivisionResult(pTotalIncome, roomsDivisor));

            mRow = getNextRow(pPeriodEnum);
            mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, 1, "RevPOR (Revenue per occupied room) – Rooms Only");
            roomsDivisor = noOfSoldRooms + noOfSoldComplRooms;
            mExcelView.setCellValue(mRow, colIdx, getSafeDivisionResult(pTotalRoomIncome, roomsDivisor));

            mRow = getNextRow(pPeriodEnum);
            mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, 1, "RevPOR (Revenue per occupied room) – All Income");
            roomsDivisor = noOfSoldRooms + noOfSoldComplRooms;
            mExcelView.setCellValue(mRow, colIdx, getSafeDivisionResult(pTotalIncome, roomsDivisor));

            mRow = getNextRow(pPeriodEnum);
            // The guest divisor always counts guests of sold rooms and adds complimentary and
            // ghost guests only when those options are on; the same divisor is rebuilt for the
            // all-income row below.
            roomsDivisor = noOfSoldBeds;
            if (mReportParams.InclComplimentaryTypes) { roomsDivisor = roomsDivisor + noOfSoldComplBeds; }
            if (mReportParams.InclGhostRooms) { roomsDivisor = roomsDivisor + noOfSoldGhostBeds; }

            mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, 1, "Income Per Guest – Rooms Only");
            mExcelView.setCellValue(mRow, colIdx, getSafeDivisionResult(pTotalRoomIncome, roomsDivisor));

            mRow = getNextRow(pPeriodEnum);
            roomsDivisor = noOfSoldBeds;
            if (mReportParams.InclComplimentaryTypes) { roomsDivisor = roomsDivisor + noOfSoldComplBeds; }
            if (mReportParams.InclGhostRooms) { roomsDivisor = roomsDivisor + noOfSoldGhostBeds; }

            mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, 1, "Income Per Guest – All Income");
            mExcelView.setCellValue(mRow, colIdx, getSafeDivisionResult(pTotalIncome, roomsDivisor));

            mRow = getNextRow(pPeriodEnum);
            // Occupancy is written as text with a percent sign, so the row is switched to text
            // format first.
            mExcelView.setRowFormatText(mRow);
            mExcelView.setCellValue(mRow, 1, "Room Occupancy %");
            var numOfSoldRooms = noOfSoldRooms + noOfSoldComplRooms;
            roomsDivisor = AvailableRooms;
            // (sold + complimentary) ÷ available × 100, rounded to two places. Example: 62 sold, 0
            // complimentary and 279 available give 0.2222… × 100 = 22.22, shown as "22.22%".
            mExcelView.setCellValue(mRow, colIdx, string.Format("{0}%", Math.Round(getSafeDivisionResult(numOfSoldRooms, roomsDivisor) * 100, 2)));
            //'Bed Statistics
            mRow = getNextRow(pPeriodEnum);
            mExcelView.setRowFormatText(mRow);
            mExcelView.setCellValue(mRow, 1, "Bed Occupancy %");
            // Bed occupancy uses only guests of sold, non-complimentary rooms over total
            // bed-nights; e.g. 93 over 620 gives "15%".
            mExcelView.setCellValue(mRow, colIdx, string.Format("{0}%", Math.Round(getSafeDivisionResult(noOfSoldBeds, noOfBeds) * 100, 2)));
            //'Hourly Statistics
            mRow = getNextRow(pPeriodEnum);
            mRow = getNextRow(pPeriodEnum);

            // The hourly block appears only when hourly rooms are included and some type in the
            // full room type list is not 24-hour, even if no such type was selected.
            if (mReportParams.InclHourlyRooms && mProductTypes.Any((SdhProductType PT) => PT.Is24Hours == false) == true)
            {
                mExcelView.setCellValue(mRow, 1, "No. of Hourly Rooms");
                mExcelView.setCellValue(mRow, colIdx, noOfHourlyRooms);

                mRow = getNextRow(pPeriodEnum);
                mExcelView.setCellValue(mRow, 1, "No. of Hourly Reservations");
                mExcelView.setCellValue(mRow, colIdx, noOfSoldHourlyAccom);

                mRow = getNextRow(pPeriodEnum);
                mExcelView.setCellValue(mRow, 1, "No. of Hourly Guests");
                mExcelView.setCellValue(mRow, colIdx, noOfSoldHourlyGuests);
                mRow = getNextRow(pPeriodEnum);
            }
        }

        /// <summary>
        /// Counts active products of selected types that are active, 24-hour, non-conference
        /// accommodation types; each product adds one room and its type's MaxPax beds. The counts
        /// are then multiplied by the days in the period. Example: 10 rooms with MaxPax 2 over 31
        /// days give 310 rooms and 620 beds. Ghost types are not excluded here.
        /// </summary>
        private void getTotalRooms(PeriodEnum pPeriodEnum, out int outTotalRooms, out int outTotalBeds)
        {
            int totalDaysInPeriod = getDaysInPeriod(pPeriodEnum);

            outTotalRooms = 0;
            outTotalBeds = 0;

            // ToList makes a new list. When mSelectedProductTypes is null the call fails before
            // the null test below can run.
            var productTypes = mSelectedProductTypes.ToList();

            if ((productTypes == null || SdlCache.Products == null))
            {
                return;
            }

            foreach (var pt in productTypes)
            {
                if (pt.IsActive == false)
                {
                    continue;
                }

                if (pt.Is24Hours == false
                    || pt.IsConferenceRoom || pt.IsConference)
                {
                    continue;
                }

                if (pt.ProductTypeType != ProductTypeTypes.Accomodation)
                {
                    continue;
                }

                foreach (var product in SdlCache.Products)
                {
                    if (product.IsActive && pt.ProductTypeID == product.ProductTypeID)
                    {
                        outTotalRooms++;
                        outTotalBeds += pt.MaxPax;
                    }
                }
            }
            // Turns per-night capacity into capacity for the whole period, using the day count for
            // the requested period.
            outTotalRooms = outTotalRooms * totalDaysInPeriod;
            outTotalBeds = outTotalBeds * totalDaysInPeriod;
        }

        /// <summary>
        /// Same counting as getTotalRooms, but only ghost accommodation types pass, whether 24-hour
        /// or hourly. The result is subtracted from the room total in printStatistics.
        /// </summary>
        private void getTotalGhostRooms(PeriodEnum pPeriodEnum, out int outTotalRooms, out int outTotalBeds)
        {
            int totalDaysInPeriod = getDaysInPeriod(pPeriodEnum);

            outTotalRooms = 0;
            outTotalBeds = 0;

            var productTypes = mSelectedProductTypes.ToList();

            if ((productTypes == null || SdlCache.Products == null))
            {
                return;
            }

            foreach (var pt in productTypes)
            {
                if (pt.IsActive == false)
                {
                    continue;
                }

                if (pt.IsConferenceRoom
                    || pt.IsConference)
                {
                    continue;
                }

                // Only types with IsGhostRoom true pass: for a non-ghost type the first test is
                // true and the bracketed part is also true, so it is skipped; for a ghost type the
                // first test is false.
                if (pt.IsGhostRoom == false && !(pt.IsGhostRoom && pt.Is24Hours == false))
                {
                    continue;
                }

                if (pt.ProductTypeType != ProductTypeTypes.Accomodation)
                {
                    continue;
                }

                foreach (var product in SdlCache.Products)
                {
                    if (product.IsActive && pt.ProductTypeID == product.ProductTypeID)
                    {
                        outTotalRooms++;
                        outTotalBeds += pt.MaxPax;
                    }
                }
            }
            outTotalRooms = outTotalRooms * totalDaysInPeriod;
            outTotalBeds = outTotalBeds * totalDaysInPeriod;
        }

        /// <summary>
        /// Counts capacity of selected, active, non-ghost accommodation types that are not 24-hour,
        /// in room-nights and bed-nights like the other capacity methods.
        /// </summary>
        private void getTotalHourlyRooms(PeriodEnum pPeriodEnum, out int outTotalHourlyRooms, out int outTotalHourlyBeds)
        {
            var totalDaysInPeriod = getDaysInPeriod(pPeriodEnum);

            outTotalHourlyRooms = 0;
            outTotalHourlyBeds = 0;

            var productTypes = mSelectedProductTypes.ToList();

            if ((productTypes == null || SdlCache.Products == null))
            {
                return;
            }

            foreach (var pt in productTypes)
            {
                if (pt.IsActive == false)
                {
                    continue;
                }

                if (pt.IsConferenceRoom || pt.IsConference)
                {
                    continue;
                }

                if (pt.IsGhostRoom || pt.Is24Hours)
                {
                    continue;
                }

                if (pt.ProductTypeType != ProductTypeTypes.Accomodation)
                {
                    continue;
                }

                foreach (var product in SdlCache.Products)
                {
                    if (product.IsActive && pt.ProductTypeID == product.ProductTypeID)
                    {
                        outTotalHourlyRooms++;
                        outTotalHourlyBeds += pt.MaxPax;
                    }
                }
            }
            outTotalHourlyRooms = outTotalHourlyRooms * totalDaysInPeriod;
            outTotalHourlyBeds = outTotalHourlyBeds * totalDaysInPeriod;
        }

        /// <summary>
        /// Counts out-of-service room-nights by running one query per day of the period and adding
        /// one per reservation row that passes the type checks. The beds output adds the type's
        /// MaxPax per such row, so it measures capacity taken out, not guests.
        /// </summary>
        private void getTotalBlockedRooms(PeriodEnum pPeriodEnum, out int outTotalBlockedRooms, out int outTotalBlockedBeds)
        {
            outTotalBlockedRooms = 0;
            outTotalBlockedBeds = 0;

            // An empty selection returns zero; this also keeps the IN list of type IDs below from
            // being empty.
            if (mSelectedProductTypes.Count == 0)
            {
                return;
            }

            // Get Productypeids
            string selectedProductTypesIDsStr = string.Join(",", mSelectedProductTypes.Select(x => x.ProductTypeID));
            selectedProductTypesIDsStr = selectedProductTypesIDsStr.TrimEnd(','); //Remove trailing ","


            // The query text is built once and reused for every day; only the date parameters
            // change. A reservation counts on a day when it arrives on or before that midnight and
            // departs after it, so a stay arriving 3 March and leaving 4 March counts once, on 3
            // March.
            var strSQL = "SELECT ProductID FROM SdReservations " +
                " WITH (NOLOCK) WHERE " +
                " IsActive=" + DatabaseHandler.SQLBoolean(true) +
                " AND IsConference=" + DatabaseHandler.SQLBoolean(false) +
                " AND NoShow=" + DatabaseHandler.SQLBoolean(false) +
                " AND TempStorage=" + DatabaseHandler.SQLBoolean(false) +
                " AND DateArrival<=@DateArrival AND DateDepart>@DateDepart " +
                " AND ReservationStatusID=" + (int)ReservationStatusTypes.OutOfService + //Only OOS Profile status to get out of service rooms
                " AND ProductID IN (SELECT P.ProductID FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductTypeID IN (" + selectedProductTypesIDsStr + "))";

            List<DBParam> Params; DateTime currentDate; int totalDaysInPeriod;

            totalDaysInPeriod = getDaysInPeriod(pPeriodEnum);

            // One round trip per day: a 31-day period runs 31 queries here, and the five per-day
            // methods together run 155 for the current period.
            for (int daysToAdd = 0; daysToAdd < totalDaysInPeriod; daysToAdd++)
            {
                Params = new List<DBParam>();

                currentDate = getPeriodDateVal(pPeriodEnum, daysToAdd);

                Params.Add(new DBParam() { Name = "@DateArrival", DBType = System.Data.DbType.DateTime, Value = currentDate });
                Params.Add(new DBParam() { Name = "@DateDepart", DBType = System.Data.DbType.DateTime, Value = currentDate });

                foreach (System.Data.DataRow rowToGet in HelperClass.GetDataSetTable(HelperClass.GetDataSet2(strSQL, Params)).Rows)
                {
                    int productID = Utils.SQLObjectGetId(rowToGet[0]);
                    int productTypeID = SdlCache.GetProductTypeID(productID);

                    // The type is looked up in the full room type list; rows whose product maps to
                    // no known room type are skipped.
                    var pt = mProductTypes.FirstOrDefault(pt2 => pt2.ProductTypeID == productTypeID);

                    if (pt == null)
                    {
                        continue;
                    }

                    if (pt.IsConferenceRoom || pt.IsConference)
                    {
                        continue;
                    }

                    if (pt.ProductTypeType != ProductTypeTypes.Accomodation)
                    {
                        continue;
                    }

                    // Ghost and non-24-hour types are excluded here in code, not in SQL, so hourly
                    // and ghost rooms are not counted as out of service.
                    if (pt.IsGhostRoom)
                    {
                        continue;
                    }

                    if (pt.Is24Hours == false)
                    {
                        continue;
                    }

                    // Repeats the SQL's type filter against the selection, so a row must pass
                    // both.
                    if (mSelectedProductTypes.Any((pt2) => pt2.ProductTypeID == productTypeID) == false)
                        continue;

                    outTotalBlockedRooms++;
                    outTotalBlockedBeds += pt.MaxPax; //This counts no of bookings NOT sold beds
                }
            }
        }

        /// <summary>
        /// Counts sold room-nights of selected 24-hour, non-ghost accommodation types, excluding
        /// out-of-service and complimentary reservations. It queries once per day, sums the booked
        /// guests, and sums for each row the type's MaxPax minus guests as the unsold beds inside
        /// those reservations.
        /// </summary>
        private void getTotalSoldRooms(PeriodEnum pPeriodEnum, out int outTotalSoldRooms, out int outTotalSoldBeds, out int outTotalUnSoldBeds)
        {
            outTotalSoldRooms = 0;
            outTotalSoldBeds = 0;
            outTotalUnSoldBeds = 0;

            if (mSelectedProductTypes.Count == 0)
            {
                return;
            }

            // get productypeids
            var selectedProductTypesIDsStr = string.Join(",", mSelectedProductTypes.Select(x => x.ProductTypeID));
            selectedProductTypesIDsStr = selectedProductTypesIDsStr.TrimEnd(','); //Remove trailing ","

            // The second column is the guest count, adults plus the three child columns, read as
            // soldBeds below.
            var strSQL = "SELECT ProductID, (Adults+Child1+Child2+Child3) " +
                " FROM SdReservations " +
                " WITH (NOLOCK) WHERE " +
                " IsActive=" + DatabaseHandler.SQLBoolean(true) +
                " AND IsConference=" + DatabaseHandler.SQLBoolean(false) +
                " AND NoShow=" + DatabaseHandler.SQLBoolean(false) +
                " AND TempStorage=" + DatabaseHandler.SQLBoolean(false) +
                " AND DateArrival<=@DateArrival AND DateDepart>@DateDepart " +
                " AND ReservationStatusID <> " + (int)ReservationStatusTypes.OutOfService +
                " AND ReservationTypeID <> " + (int)ReservationTypes.Complimentary +
                " AND ProductID IN (SELECT P.ProductID FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductTypeID IN (" + selectedProductTypesIDsStr + "))";

            List<DBParam> Params; DateTime currentDate;

            int totalDaysInPeriod = getDaysInPeriod(pPeriodEnum);

            for (int daysToAdd = 0; daysToAdd < totalDaysInPeriod; daysToAdd++)
            {
                Params = new List<DBParam>();

                currentDate = getPeriodDateVal(pPeriodEnum, daysToAdd);

                Params.Add(new DBParam() { Name = "@DateArrival", DBType = System.Data.DbType.DateTime, Value = currentDate });
                Params.Add(new DBParam() { Name = "@DateDepart", DBType = System.Data.DbType.DateTime, Value = currentDate });

                foreach (System.Data.DataRow rowToGet in HelperClass.GetDataSetTable(HelperClass.GetDataSet2(strSQL, Params)).Rows)
                {
                    int productID = Utils.SQLObjectGetId(rowToGet[0]);
                    // When the helper returns -1 for the guest column the reservation counts as
                    // zero guests; otherwise the value is converted with Convert.ToInt16.
                    int soldBeds = (Utils.SQLObjectGetId(rowToGet[1]) != -1 ? Convert.ToInt16(rowToGet[1]) : 0);
                    int productTypeID = SdlCache.GetProductTypeID(productID);

                    var pt = mProductTypes.FirstOrDefault(pt2 => pt2.ProductTypeID == productTypeID);

                    if (pt == null)
                    {
                        continue;
                    }

                    if (pt.IsConferenceRoom || pt.IsConference)
                    {
                        continue;
                    }

                    if (pt.ProductTypeType != ProductTypeTypes.Accomodation)
                    {
                        continue;
                    }

                    if (pt.IsGhostRoom)
                    {
                        continue;
                    }

                    if (pt.Is24Hours == false)
                    {
                        continue;
                    }

                    if (mSelectedProductTypes.Any((pt2) => pt2.ProductTypeID == productTypeID) == false)
                        continue;

                    outTotalSoldRooms++;
                    outTotalSoldBeds += soldBeds;
                    // Example: a type with MaxPax 4 booked for 3 guests adds 1; a booking above
                    // MaxPax gives a negative contribution.
                    outTotalUnSoldBeds += pt.MaxPax - soldBeds;
                }
            }
        }

        /// <summary>
        /// Same per-day counting as getTotalSoldRooms but only for complimentary reservations; the
        /// result feeds the complimentary rows and the room-rate divisors.
        /// </summary>
        private void getTotalSoldComplimentaryRooms(PeriodEnum pPeriodEnum, out int outTotalSoldComplRooms, out int outTotalSoldComplBeds)
        {
            outTotalSoldComplRooms = 0;
            outTotalSoldComplBeds = 0;

            if (mSelectedProductTypes.Count == 0)
            {
                return;
            }

            // get productypeids
            var selectedProductTypesIDsStr = string.Join(",", mSelectedProductTypes.Select(x => x.ProductTypeID));
            selectedProductTypesIDsStr = selectedProductTypesIDsStr.TrimEnd(','); //Remove trailing ","

            var strSQL = "SELECT ProductID, (Adults+Child1+Child2+Child3) " +
                " FROM SdReservations " +
                " WITH (NOLOCK) WHERE " +
                " IsActive=" + DatabaseHandler.SQLBoolean(true) +
                " AND IsConference=" + DatabaseHandler.SQLBoolean(false) +
                " AND NoShow=" + DatabaseHandler.SQLBoolean(false) +
                " AND TempStorage=" + DatabaseHandler.SQLBoolean(false) +
                " AND DateArrival<=@DateArrival AND DateDepart>@DateDepart " +
                " AND ReservationTypeID = " + (int)ReservationTypes.Complimentary +
                " AND ReservationStatusID <> " + (int)ReservationStatusTypes.OutOfService +
                " AND ProductID IN (SELECT P.ProductID FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductTypeID IN (" + selectedProductTypesIDsStr + "))";

            List<DBParam> Params; DateTime currentDate;

            int totalDaysInPeriod = getDaysInPeriod(pPeriodEnum);

            for (int daysToAdd = 0; daysToAdd < totalDaysInPeriod; daysToAdd++)
            {
                Params = new List<DBParam>();

                currentDate = getPeriodDateVal(pPeriodEnum, daysToAdd);

                Params.Add(new DBParam() { Name = "@DateArrival", DBType = System.Data.DbType.DateTime, Value = currentDate });
                Params.Add(new DBParam() { Name = "@DateDepart", DBType = System.Data.DbType.DateTime, Value = currentDate });

                foreach (System.Data.DataRow rowToGet in HelperClass.GetDataSetTable(HelperClass.GetDataSet2(strSQL, Params)).Rows)
                {
                    int productID = Utils.SQLObjectGetId(rowToGet[0]);
                    int soldBeds = (Utils.SQLObjectGetId(rowToGet[1]) != -1 ? Convert.ToInt16(rowToGet[1]) : 0); 
                    int productTypeID = SdlCache.GetProductTypeID(productID);

                    var pt = mProductTypes.FirstOrDefault(pt2 => pt2.ProductTypeID == productTypeID);
                    if (pt == null)
                    {
                        continue;
                    }

                    if (pt.IsConferenceRoom || pt.IsConference)
                    {
                        continue;
                    }

                    if (pt.ProductTypeType != ProductTypeTypes.Accomodation)
                    {
                        continue;
                    }

                    if (pt.IsGhostRoom)
                    {
                        continue;
                    }

                    if (pt.Is24Hours == false)
                    {
                        continue;
                    }

                    if (mSelectedProductTypes.Any((pt2) => pt2.ProductTypeID == productTypeID) == false)
                        continue;

                    outTotalSoldComplRooms++;
                    outTotalSoldComplBeds += soldBeds;
                }
            }
        }

        /// <summary>
        /// Counts sold room-nights and guests of selected ghost accommodation types. The SQL has no
        /// reservation-type filter, so complimentary ghost bookings are included.
        /// </summary>
        private void getTotalSoldGhostRooms(PeriodEnum pPeriodEnum, out int outTotalSoldGhostRooms, out int outTotalSoldGhostBeds)
        {
            outTotalSoldGhostRooms = 0;
            outTotalSoldGhostBeds = 0;

            if (mSelectedProductTypes.Count == 0)
            {
                return;
            }

            // get productypeids
            var selectedProductTypesIDsStr = string.Join(",", mSelectedProductTypes.Select(x => x.ProductTypeID));
            selectedProductTypesIDsStr = selectedProductTypesIDsStr.TrimEnd(','); //Remove trailing ","

            var strSQL = "SELECT ProductID, (Adults+Child1+Child2+Child3) " +
                " FROM SdReservations " +
                " WITH (NOLOCK) WHERE " +
                " IsActive=" + DatabaseHandler.SQLBoolean(true) +
                " AND IsConference=" + DatabaseHandler.SQLBoolean(false) +
                " AND NoShow=" + DatabaseHandler.SQLBoolean(false) +
                " AND TempStorage=" + DatabaseHandler.SQLBoolean(false) +
                " AND DateArrival<=@DateArrival AND DateDepart>@DateDepart " +
                " AND ReservationStatusID <> " + (int)ReservationStatusTypes.OutOfService +
                " AND ProductID IN (SELECT P.ProductID FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductTypeID IN (" + selectedProductTypesIDsStr + "))";

            List<DBParam> Params; DateTime currentDate;

            int totalDaysInPeriod = getDaysInPeriod(pPeriodEnum);

            for (int daysToAdd = 0; daysToAdd < totalDaysInPeriod; daysToAdd++)
            {
                Params = new List<DBParam>();

                currentDate = getPeriodDateVal(pPeriodEnum, daysToAdd);

                Params.Add(new DBParam() { Name = "@DateArrival", DBType = System.Data.DbType.DateTime, Value = currentDate });
                Params.Add(new DBParam() { Name = "@DateDepart", DBType = System.Data.DbType.DateTime, Value = currentDate });

                foreach (System.Data.DataRow rowToGet in HelperClass.GetDataSetTable(HelperClass.GetDataSet2(strSQL, Params)).Rows)
                {
                    int productID = Utils.SQLObjectGetId(rowToGet[0]);
                    int soldBeds = (Utils.SQLObjectGetId(rowToGet[1]) != -1 ? Convert.ToInt16(rowToGet[1]) : 0);
                    int productTypeID = SdlCache.GetProductTypeID(productID);

                    var pt = mProductTypes.FirstOrDefault(pt2 => pt2.ProductTypeID == productTypeID);

                    if (pt == null)
                    {
                        continue;
                    }

                    if (pt.IsConferenceRoom || pt.IsConference)
                    {
                        continue;
                    }

                    if (pt.ProductTypeType != ProductTypeTypes.Accomodation)
                    {
                        continue;
                    }

                    if (mSelectedProductTypes.Any((pt2) => pt2.ProductTypeID == productTypeID) == false)
                    {
                        continue;
                    }

                    // Lets only ghost types through; the combined test reduces to IsGhostRoom
                    // being true, as in getTotalGhostRooms.
                    if (pt.IsGhostRoom == false && !(pt.IsGhostRoom && pt.Is24Hours == false))
                    {
                        continue;
                    }

                    outTotalSoldGhostRooms++;
                    outTotalSoldGhostBeds += soldBeds;
                }
            }
        }

        /// <summary>
        /// Counts reservations and guests of selected, non-ghost, non-24-hour accommodation types,
        /// one query per day of the period.
        /// </summary>
        private void getTotalSoldHourlyRooms(PeriodEnum pPeriodEnum, out int outTotalSoldHourlyRooms, out int outTotalSoldHourlyBeds)
        {
            outTotalSoldHourlyRooms = 0;
            outTotalSoldHourlyBeds = 0;

            if (mSelectedProductTypes.Count == 0)
            {
                return;
            }

            // get productypeids
            var selectedProductTypesIDsStr = string.Join(",", mSelectedProductTypes.Select(x => x.ProductTypeID));
            selectedProductTypesIDsStr = selectedProductTypesIDsStr.TrimEnd(','); //Remove trailing ","

            // Besides stays that span the day's midnight, the extra OR also matches reservations
            // whose arrival and departure both equal that midnight value exactly.
            var strSQL = "SELECT ProductID, (Adults+Child1+Child2+Child3) " +
                " FROM SdReservations " +
                " WITH (NOLOCK) WHERE " +
                " IsActive=" + DatabaseHandler.SQLBoolean(true) +
                " AND IsConference=" + DatabaseHandler.SQLBoolean(false) +
                " AND NoShow=" + DatabaseHandler.SQLBoolean(false) +
                " AND TempStorage=" + DatabaseHandler.SQLBoolean(false) +
                " AND ((DateArrival<=@DateArrival AND DateDepart>@DateDepart) OR (DateArrival=@DateArrival AND DateDepart=@DateDepart)) " +
                " AND ReservationStatusID <> " + (int)ReservationStatusTypes.OutOfService +
                " AND ProductID IN (SELECT P.ProductID FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductTypeID IN (" + selectedProductTypesIDsStr + "))";

            List<DBParam> Params; DateTime currentDate;

            int totalDaysInPeriod = getDaysInPeriod(pPeriodEnum);

            for (int daysToAdd = 0; daysToAdd < totalDaysInPeriod; daysToAdd++)
            {
                Params = new List<DBParam>();

                currentDate = getPeriodDateVal(pPeriodEnum, daysToAdd);

                Params.Add(new DBParam() { Name = "@DateArrival", DBType = System.Data.DbType.DateTime, Value = currentDate });
                Params.Add(new DBParam() { Name = "@DateDepart", DBType = System.Data.DbType.DateTime, Value = currentDate });

                foreach (System.Data.DataRow rowToGet in HelperClass.GetDataSetTable(HelperClass.GetDataSet2(strSQL, Params)).Rows)
                {
                    int productID = Utils.SQLObjectGetId(rowToGet[0]);
                    int soldBeds = (Utils.SQLObjectGetId(rowToGet[1]) != -1 ? Convert.ToInt16(rowToGet[1]) : 0);
                    int productTypeID = SdlCache.GetProductTypeID(productID);

                    var pt = mProductTypes.FirstOrDefault(pt2 => pt2.ProductTypeID == productTypeID);

                    if (pt == null)
                    {
                        continue;
                    }

                    if (pt.IsConferenceRoom || pt.IsConference)
                    {
                        continue;
                    }

                    if (pt.ProductTypeType != ProductTypeTypes.Accomodation)
                    {
                        continue;
                    }

                    if (pt.IsGhostRoom)
                    {
                        continue;
                    }

                    if (mSelectedProductTypes.Any((pt2) => pt2.ProductTypeID == productTypeID) == false)
                        continue;

                    if (pt.Is24Hours)
                    {
                        continue;
                    }

                    outTotalSoldHourlyRooms++;
                    outTotalSoldHourlyBeds += soldBeds;
                }
            }
        }
        #endregion

        /// <summary>
        /// Short form used for levies, expenses, refunds and payments: one row per value of
        /// IDFieldName (pIsByProduct true), without the accommodation-only or conference-exclusion
        /// choices.
        /// </summary>
        private void getIncomeComparison(string IDFieldName, string DateFieldName, out decimal totalPeriod, out decimal totalLastMonth, out decimal totalLastYear, bool pIsRefunds)
        {
            getIncomeComparison(IDFieldName, DateFieldName, false, true, pIsRefunds, out totalPeriod, out totalLastMonth, out totalLastYear);
        }

        /// <summary>
        /// Builds and runs one grouped query. Each group returns its ID and three correlated sums
        /// of transaction amounts for the period, the month before and the year before. For each
        /// group whose amounts do not all round to zero, it writes a detail row below mRow and adds
        /// the amounts to the three out totals. Product queries are grouped by product type unless
        /// pIsByProduct is set, and are narrowed by product-type kind and the selected product
        /// list.
        /// </summary>
        private void getIncomeComparison(string IDFieldName, string DateFieldName, bool onlyAccom, bool pIsByProduct, bool pIsRefunds, out decimal totalPeriod, out decimal totalLastMonth, out decimal totalLastYear,
                                     bool pExcludeConferences = false, bool onlyExstra = false)
        {
            int fieldID = -1, prodTypeID = -1;
            decimal period = 0, lastMon = 0, lastYr = 0;
            string strSQLSum = "", strSQL = "";

            // The totals start at zero and only grow by rows that are written, so groups hidden by
            // mayNotShow do not count toward them.
            totalPeriod = totalLastMonth = totalLastYear = 0;

            try
            {
                // With VAT excluded, each amount is reduced by its Tax1 value before summing.
                if (mReportParams.ShowAmountsVatIncl)
                {
                    strSQLSum = "SELECT SUM(sumTrans.Amount)";
                }
                else
                {
                    strSQLSum = "SELECT SUM(sumTrans.Amount - sumTrans.Tax1)";
                }

                // Grouping by product type: the sum subquery matches each transaction's product
                // type with the outer SdlProducts.ProductTypeID, so each result row sums every
                // product of that type.
                if (IDFieldName.ToLower() == "productid" && pIsByProduct == false)
                {
                    strSQLSum = strSQLSum +
                        " FROM SdTransactions AS sumTrans WITH (NOLOCK) WHERE sumTrans.Cancel_TransactionID IS NULL AND" +
                        " (SELECT ProdSum.ProductTypeID FROM SdlProducts AS ProdSum WITH (NOLOCK) WHERE sumTrans.ProductID = ProdSum.ProductID) = SdlProducts.ProductTypeID";
                }
                else
                {
                    strSQLSum = strSQLSum +
                        " FROM SdTransactions AS sumTrans WITH (NOLOCK) WHERE sumTrans.Cancel_TransactionID IS NULL AND" +
                        " sumTrans." + IDFieldName + " = SdTransactions_1." + IDFieldName;
                }

                if (IDFieldName.ToLower() == "productid" && pIsByProduct == false)
                {
                    strSQL = "SELECT SdlProducts.ProductTypeID,"; //Needs aggregation()
                }
                else
                {
                    strSQL = strSQL +
                    "SELECT SdTransactions_1." + IDFieldName + ",";
                }

                // Three copies of the sum subquery differ only in their date bounds and fill
                // result columns 1, 2 and 3, which the row loop reads as period, last month and
                // last year.
                strSQL = strSQL + "(" + strSQLSum +
                            " AND sumTrans." + DateFieldName + " >= @PeriodStart" +
                            " AND sumTrans." + DateFieldName + " <= @PeriodEnd), (" + strSQLSum +
                            " AND sumTrans." + DateFieldName + " >= @LastMonthStart" +
                            " AND sumTrans." + DateFieldName + " <= @LastMonthEnd), (" + strSQLSum +
                            " AND sumTrans." + DateFieldName + " >= @LastYearStart" +
                            " AND sumTrans." + DateFieldName + " <= @LastYearEnd) FROM SdTransactions AS SdTransactions_1 WITH (NOLOCK)";

                // Product queries join products and product types so the type-kind filters below
                // can use SdlProductTypes.ProductTypeType; the inner joins drop transactions whose
                // product or type row is missing.
                if (IDFieldName.ToLower() == "productid")
                {
                    //Get Real productTypeIDs
                    strSQL = strSQL +
                        " INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions_1.ProductID=SdlProducts.ProductID" +
                        " INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID";
                }

                strSQL = strSQL +
                " WHERE SdTransactions_1.Cancel_TransactionID IS NULL AND SdTransactions_1." + IDFieldName + " IS NOT NULL";

                // The alias decides where the product list's ProductID test points: the outer
                // transaction for accommodation and conference calls, or the subquery's
                // reservation R for the extras call. Only the R form also gets the
                // complimentary-reservation filter.
                string strParamsByPt = getSelectedParametersString(onlyAccom || pExcludeConferences == false ? "SdTransactions_1" : "R");

                if (!string.IsNullOrEmpty(strParamsByPt.Trim()))
                {
                    // The list string begins with " AND", four characters, which are cut off so it
                    // can be joined with OR inside the reservation subquery. Later uses add " AND"
                    // back in front.
                    strParamsByPt = strParamsByPt.Substring(4, strParamsByPt.Length - 4);
                    // Transactions without a reservation always pass. Transactions with one must
                    // point to a reservation found by this subquery, which combines the conference
                    // flag, the presence of a payment or expense type and the selected product
                    // list.
                    strSQL = strSQL +
                            " AND (SdTransactions_1.ReservationID IS NULL OR" +
                            " (SdTransactions_1.ReservationID IS NOT NULL AND SdTransactions_1.ReservationID IN (SELECT R.ReservationID FROM SdReservations R WITH (NOLOCK)" +
                            " WHERE R.IsConference=" + DatabaseHandler.SQLBoolean(true) + " OR" +
                            " (R.ReservationID = SdTransactions_1.ReservationID AND SdTransactions_1.ProductID IS NULL OR" +
                            " SdTransactions_1.PaymentTypeID IS NOT NULL OR SdTransactions_1.ExpenseTypeID IS NOT NULL) OR " + strParamsByPt + ")))";
                }

                if (IDFieldName.ToLower() == "productid")
                {
                    // Only one type kind applies per call: Accommodation, else Extras, else
                    // Conference unless conferences are excluded. Accommodation and Conference are
                    // further narrowed to the selected products.
                    if (onlyAccom)
                    {
                        strSQL = strSQL + " AND (SdlProductTypes.ProductTypeType = " + ((int)ProductTypeTypes.Accomodation).ToString() + ")";
                        if (!string.IsNullOrEmpty(strParamsByPt.Trim()))
                        {
                            strSQL = strSQL + " AND" + strParamsByPt;
                        }
                    }
                    else if (onlyExstra)
                    {
                        strSQL = strSQL + " AND (SdlProductTypes.ProductTypeType = " + ((int)ProductTypeTypes.Extras).ToString() + ")";
                    }
                    else
                    {
                        if (!pExcludeConferences)
                        {
                            strSQL = strSQL + " AND (SdlProductTypes.ProductTypeType = " + ((int)ProductTypeTypes.Conference).ToString() + ")";
                            if (!string.IsNullOrEmpty(strParamsByPt.Trim()))
                            {
                                strSQL = strSQL + " AND" + strParamsByPt;
                            }
                        }
                    }
                }

                // Refund mode keeps the four refund expense types plus any expense type marked
                // ShowRefund; normal mode keeps every other type. The two modes therefore split
                // expenses without overlap.
                if (IDFieldName.ToLower() == "expensetypeid")
                {
                    if (pIsRefunds)
                    {
                        strSQL = strSQL + " AND ((SdTransactions_1.ExpenseTypeID = " + ((int)ExpenseTypeTypes.Refund_Levy).ToString() + ")" +
                                    " OR (SdTransactions_1.ExpenseTypeID = " + ((int)ExpenseTypeTypes.Refund_Payment).ToString() + ")" +
                                    " OR (SdTransactions_1.ExpenseTypeID = " + ((int)ExpenseTypeTypes.Payment_Refund).ToString() + ")" +
                                    " OR (SdTransactions_1.ExpenseTypeID = " + ((int)ExpenseTypeTypes.Levy_Refund).ToString() + ")" +
                                    " OR (SdTransactions_1.ExpenseTypeID IN (SELECT SdlExpenseTypes.ExpenseTypeID FROM SdlExpenseTypes WITH (NOLOCK)" +
                                                                        " WHERE ShowRefund=" + DatabaseHandler.SQLBoolean(true) + ")))";
                    }
                    else
                    {
                        strSQL = strSQL + " AND ((SdTransactions_1.ExpenseTypeID <> " + ((int)ExpenseTypeTypes.Refund_Levy).ToString() + ")" +
                                    " AND (SdTransactions_1.ExpenseTypeID <> " + ((int)ExpenseTypeTypes.Refund_Payment).ToString() + ")" +
                                    " AND (SdTransactions_1.ExpenseTypeID <> " + ((int)ExpenseTypeTypes.Payment_Refund).ToString() + ")" +
                                    " AND (SdTransactions_1.ExpenseTypeID <> " + ((int)ExpenseTypeTypes.Levy_Refund).ToString() + ")" +
                                    " AND (SdTransactions_1.ExpenseTypeID NOT IN (SELECT SdlExpenseTypes.ExpenseTypeID FROM SdlExpenseTypes WITH (NOLOCK)" +
                                                                        " WHERE ShowRefund=" + DatabaseHandler.SQLBoolean(true) + ")))";
                    }
                }

                // Results are ordered by the grouping ID, so detail rows appear in ascending ID
                // order.
                if (IDFieldName.ToLower() == "productid" && pIsByProduct == false)
                {
                    strSQL = strSQL + " GROUP BY SdlProducts.ProductTypeID ORDER BY SdlProducts.ProductTypeID";
                }
                else
                {
                    strSQL = strSQL + " GROUP BY SdTransactions_1." + IDFieldName + " ORDER BY SdTransactions_1." + IDFieldName;
                }

                List<DBParam> Params = new List<DBParam>(); DBParam DBP = new DBParam();

                // The six parameters bound the three ranges; last month and last year shift both
                // ends with AddMonths and AddYears. Example: 1 March to 31 March 23:59:59 gives 1
                // February to 28 or 29 February 23:59:59, because AddMonths clamps to the month
                // end.
                DBP.Name = "@PeriodStart"; DBP.DBType = System.Data.DbType.DateTime; DBP.Value = mStartDate; Params.Add(DBP);
                DBP.Name = "@PeriodEnd"; DBP.DBType = System.Data.DbType.DateTime; DBP.Value = mEndDate; Params.Add(DBP);
                DBP.Name = "@LastMonthStart"; DBP.DBType = System.Data.DbType.DateTime; DBP.Value = mStartDate.AddMonths(-1); Params.Add(DBP);
                DBP.Name = "@LastMonthEnd"; DBP.DBType = System.Data.DbType.DateTime; DBP.Value = mEndDate.AddMonths(-1); Params.Add(DBP);
                DBP.Name = "@LastYearStart"; DBP.DBType = System.Data.DbType.DateTime; DBP.Value = mStartDate.AddYears(-1); Params.Add(DBP);
                DBP.Name = "@LastYearEnd"; DBP.DBType = System.Data.DbType.DateTime; DBP.Value = mEndDate.AddYears(-1); Params.Add(DBP);

                foreach (System.Data.DataRow rowToGet in HelperClass.GetDataSetTable(HelperClass.GetDataSet2(strSQL, Params)).Rows)
                {
                    // Compared with exact case, unlike the ToLower checks above; callers pass
                    // "ProductID" in this exact form.
                    if (IDFieldName == "ProductID")
                    {
                        if (pIsByProduct)
                        {
                            fieldID = Utils.SQLObjectGetId(rowToGet[0]);
                            period = Utils.SQLObjectGetDecimal(rowToGet[1]);
                            lastMon = Utils.SQLObjectGetDecimal(rowToGet[2]);
                            lastYr = Utils.SQLObjectGetDecimal(rowToGet[3]);

                            // With onlyAccom set, even groups whose amounts are all zero get a
                            // row.
                            if (!mayNotShow(period, lastMon, lastYr) || onlyAccom)
                            {
                                mRow++;
                                // The label is Name and Description of the product from the cache,
                                // joined by " - "; the Find calls look up the ID read from column
                                // 0.
                                mExcelView.setCellValue(mRow, 1, SdlCache.Products.Find(P => P.ProductID == fieldID).Name + " - " + SdlCache.Products.Find(P => P.ProductID == fieldID).Description);
                                mExcelView.setCellValue(mRow, 2, period);
                                mExcelView.setCellValue(mRow, 3, lastMon);
                                mExcelView.setCellValue(mRow, 4, lastYr);

                                totalPeriod = totalPeriod + period; totalLastMonth = totalLastMonth + lastMon; totalLastYear = totalLastYear + lastYr;
                            }
                        }
                        else
                        {
                            prodTypeID = Utils.SQLObjectGetId(rowToGet[0]);
                            period = Utils.SQLObjectGetDecimal(rowToGet[1]);
                            lastMon = Utils.SQLObjectGetDecimal(rowToGet[2]);
                            lastYr = Utils.SQLObjectGetDecimal(rowToGet[3]);

                            if (onlyAccom || !mayNotShow(period, lastMon, lastYr))
                            {
                                mRow++;
                                // The label comes from the product type in the cache, because in
                                // this mode column 0 holds a ProductTypeID.
                                mExcelView.setCellValue(mRow, 1, SdlCache.ProductTypes.Find(PT => PT.ProductTypeID == prodTypeID).Name + " - " + SdlCache.ProductTypes.Find(PT => PT.ProductTypeID == prodTypeID).Description);
                                mExcelView.setCellValue(mRow, 2, period);
                                mExcelView.setCellValue(mRow, 3, lastMon);
                                mExcelView.setCellValue(mRow, 4, lastYr);

                                totalPeriod = totalPeriod + period; totalLastMonth = totalLastMonth + lastMon; totalLastYear = totalLastYear + lastYr;
                            }
                        }
                    }
                    else
                    {
                        fieldID = Utils.SQLObjectGetId(rowToGet[0]);
                        period = Utils.SQLObjectGetDecimal(rowToGet[1]);
                        lastMon = Utils.SQLObjectGetDecimal(rowToGet[2]);
                        lastYr = Utils.SQLObjectGetDecimal(rowToGet[3]);

                        if (!mayNotShow(period, lastMon, lastYr))
                        {
                            mRow++;

                            // The label source depends on IDFieldName; an unknown field name
                            // writes an empty label but still lists the amounts.
                            if (IDFieldName == "LevyID")
                            {
                                mExcelView.setCellValue(mRow, 1, SdlCache.Levies.Find(L => L.mLevyID == fieldID).mName + " - " + SdlCache.Levies.Find(L => L.mLevyID == fieldID).mDescription);
                            }
                            else if (IDFieldName == "ExpenseTypeID")
                            {
                                mExcelView.setCellValue(mRow, 1, SdlCache.ExpenseTypes.Find(E => E.ExpenseTypeID == fieldID).Name + " - " + SdlCache.ExpenseTypes.Find(E => E.ExpenseTypeID == fieldID).Description);
                            }
                            else if (IDFieldName == "PaymentTypeID")
                            {
                                mExcelView.setCellValue(mRow, 1, SdlCache.PaymentTypes.Find(PT => PT.PaymentTypeID == fieldID).Name + " - " + SdlCache.PaymentTypes.Find(PT => PT.PaymentTypeID == fieldID).Description);
                            }
                            else
                            {
                                mExcelView.setCellValue(mRow, 1, "");
                            }

                            mExcelView.setCellValue(mRow, 2, period);
                            mExcelView.setCellValue(mRow, 3, lastMon);
                            mExcelView.setCellValue(mRow, 4, lastYr);

                            totalPeriod = totalPeriod + period; totalLastMonth = totalLastMonth + lastMon; totalLastYear = totalLastYear + lastYr;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while building or running the query is rethrown as a new Exception
                // with the same message and the original as inner exception.
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Builds a SQL condition listing every active product whose type is accommodation or
        /// conference and among the selected types, e.g. " AND (R.ProductID = 12 OR R.ProductID =
        /// 15)". With no such product it returns " AND R.ProductID IS NULL". Unless complimentary
        /// types are included or the alias names the transactions table, a ReservationTypeID test
        /// excluding complimentary reservations is appended.
        /// </summary>
        private string getSelectedParametersString(string pTableAlias)
        {
            var productTypes = mSelectedProductTypes;
            bool pIncComps = mReportParams.InclComplimentaryTypes;

            string tempStrFor = "";

            // An alias gets a trailing dot so it can prefix column names directly; a blank alias
            // leaves the column names bare.
            if (!string.IsNullOrEmpty(pTableAlias.Trim()))
            {
                pTableAlias += ".";
            }

            if (productTypes.Count > 0)
            {
                SdhProductType PType = null;

                foreach (var P in SdlCache.Products)
                {
                    if (P.IsActive)
                    {
                        // The product's type is looked up in the full room type list; products
                        // whose type is not in that list are never added.
                        PType = mProductTypes.FirstOrDefault(PT => PT.ProductTypeID == P.ProductTypeID);

                        if (PType != null)
                        {
                            if (PType.ProductTypeType == ProductTypeTypes.Accomodation ||
                                            PType.ProductTypeType == ProductTypeTypes.Conference)
                            {
                                // mIncludeConf is set to true before each report, so this test
                                // passes for conference-room types as well.
                                if (mIncludeConf || !PType.IsConferenceRoom)
                                {
                                    if (productTypes.Any((pt) => pt.ProductTypeID == P.ProductTypeID))
                                    {
                                        // Every product adds a trailing " OR ", which is cut off
                                        // below.
                                        tempStrFor = tempStrFor + pTableAlias + "ProductID = " + P.ProductID.ToString() + " OR ";
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (!string.IsNullOrEmpty(tempStrFor.Trim()))
            {
                // Removes the last " OR " (four characters) before wrapping the list in " AND
                // (...)".
                tempStrFor = tempStrFor.Substring(0, tempStrFor.Length - 4);
                tempStrFor = " AND (" + tempStrFor + ")";
            }
            else
            {
                tempStrFor = " AND " + pTableAlias + "ProductID IS NULL";
            }

            // The transaction alias gets no reservation-type test here; that test is only added
            // when the alias is the reservation alias and complimentary types are not included.
            if (pIncComps || pTableAlias.Contains("SdTransactions"))
            {
            }
            else
            {
                tempStrFor = tempStrFor + " AND " + pTableAlias + "ReservationTypeID <>" + ((int)ReservationTypes.Complimentary).ToString();
            }

            return tempStrFor;
        }

        /// <summary>
        /// True when all three amounts round to zero at two decimals, which hides the row. Example:
        /// 0.004, 0 and −0.003 hide the row, while 0.006 rounds to 0.01 and shows it.
        /// </summary>
        private bool mayNotShow(decimal pPeriod, decimal pLastMonth, decimal pLastYear)
        {
            return Math.Round(pPeriod, 2) == 0 && Math.Round(pLastMonth, 2) == 0 && Math.Round(pLastYear, 2) == 0;
        }
        #endregion

        #region MEMBER VARIABLES & PRIVATE METHODS
        /// <summary>
        /// Holds the caller's options with the normalised start and end dates.
        /// </summary>
        private ReportParams mReportParams;
        /// <summary>
        /// The workbook every writer in the class fills; it is created fresh in
        /// IncomeCompProductTypeReport.
        /// </summary>
        private ClosedXML mExcelView;

        private int mCol = 0;
        /// <summary>
        /// Shared row cursor. Detail writers move it down before writing, so after each section it
        /// points at the last row written, and callers advance it before adding total rows.
        /// </summary>
        private int mRow = 0;

        /// <summary>
        /// Copies of the normalised dates, used for SQL parameters, day counts and per-day
        /// statistics dates.
        /// </summary>
        private DateTime mStartDate;
        private DateTime mEndDate;

        /// <summary>
        /// All room product types, used to look up a type by ID. mSelectedProductTypes is the
        /// filtered subset that controls which types count in the statistics and product lists.
        /// </summary>
        private List<SdhProductType> mProductTypes;
        private List<SdhProductType> mSelectedProductTypes;

        private bool mIncludeConf = true;

        /// <summary>
        /// The values equal the spreadsheet columns for each period, which getColIdxForPeriod
        /// relies on.
        /// </summary>
        private enum PeriodEnum
        {
            Current = 2,
            LastMonth = 3,
            LastYear = 4
        }
        #endregion
    }
    #endregion

}
