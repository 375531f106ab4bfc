/*
 * Builds a spreadsheet that compares transaction sums by product, levy, expense type and payment
 * type across three windows: the chosen period, the same dates one month earlier and the same
 * dates one year earlier. The public entry point normalises the date range, loads and filters
 * product types into instance fields, and then hands off to incomeComparisonByProduct, which
 * writes one section after another. Each section calls getIncomeComparison, which runs one grouped
 * SQL query, appends a row per key and returns the three totals. All of these writers share the
 * mRow cursor and the mExcelView sheet. After the income sections are written, a statistics block
 * is inserted above them from per-day reservation queries, and the last-month and last-year
 * columns are then deleted.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
//using CurrencyCodesCS;
using DatabaseHandlers;
using SBase;
using TorteBex.ReportConverter;
using SdlUtils;
using SdlUtils.Structs;
using System.Windows.Forms;

namespace TorteBex.Revenue
{
    /// <summary>
    /// Every helper reads per-run state from instance fields that IncomeCompProductReport sets, so
    /// the helpers only give meaningful results during or after a call to that method, and each new
    /// call overwrites the state of the one before.
    /// </summary>
    public class IncomeCompProduct
    {
        #region Param Declarations

        /// <summary>
        /// A value type that the caller fills in. IncomeCompProductReport copies it into
        /// mReportParams and then adjusts the two dates on that copy.
        /// </summary>
        public struct ReportParams
        {
            /// <summary>
            /// Only the date part is used; the report truncates any time of day to midnight.
            /// </summary>
            public DateTime StartDate;
            /// <summary>
            /// Extended to the last second of the given day, so transactions timed during the end
            /// day fall inside the period.
            /// </summary>
            public DateTime EndDate;
            /// <summary>
            /// Turns the complimentary statistics rows on and adds complimentary guests to the
            /// per-guest and available-bed figures. When false, product conditions built against
            /// the reservation alias also exclude complimentary reservations.
            /// </summary>
            public bool InclComplimentaryTypes;
            /// <summary>
            /// When false, getSelectedProductTypes drops ghost product types and the ghost rows are
            /// left out of the statistics.
            /// </summary>
            public bool InclGhostRooms;
            /// <summary>
            /// When false, getSelectedProductTypes drops every type that is not Is24Hours, and the
            /// hourly statistics rows are not written.
            /// </summary>
            public bool InclHourlyRooms;
            /// <summary>
            /// Chooses between summing Amount and summing Amount minus Tax1 in every income query.
            /// </summary>
            public bool ShowAmountsVatIncl;
            /// <summary>
            /// Matched on TypeID against loaded product types. A null list yields no selected
            /// types, and the statistics queries then return zero.
            /// </summary>
            public List<TypeStruct> ProductTypes;
        }

        /// <summary>
        /// The values start at 2 and so line up with sheet columns 2, 3 and 4. Even so,
        /// getColIdxForPeriod maps them to column numbers explicitly instead of casting.
        /// </summary>
        private enum PeriodEnum
        {
            Current = 2,
            LastMonth,
            LastYear
        }

        /// <summary>
        /// Sets every instance field that the helpers read, writes the whole sheet through
        /// incomeComparisonByProduct, and converts the result into a Report carrying the heading
        /// and the sub-headings.
        /// </summary>
        public Report IncomeCompProductReport(ReportParams pParams)
        {
            string lHeading;
            List<string> lSubHeadings;
            mReportParams = pParams;
            mReportParams.StartDate = pParams.StartDate.Date;
            // Example: an end date of day D at 14:30 first becomes D at 00:00, then D+1 at 00:00,
            // then D at 23:59:59, so the SQL upper bound "<= @PeriodEnd" covers all of day D.
            mReportParams.EndDate = pParams.EndDate.Date.AddDays(1.0).AddSeconds(-1.0);
            // All later product type lookups search this list, so types that are inactive or are
            // neither normal nor conference are treated as unknown everywhere.
            mProductTypes = GetAllRoomProductTypes();
            // This has to run after mReportParams is assigned, because getSelectedProductTypes
            // reads the include flags and the ProductTypes list from that field and not from its
            // argument.
            mSelectedProductTypes = getSelectedProductTypes(mProductTypes);
            // Set to true, so getSelectedParametersString keeps conference-room products in its
            // ProductID list.
            mIncludeConf = true;
            mStartDate = mReportParams.StartDate;
            mEndDate = mReportParams.EndDate;
            lSubHeadings = new List<string>();
            lHeading = "Income by Product";
            lSubHeadings.Add("This report generates a list of all the charges, levies, expenses and payments connected to the products and are grouped together by products.");
            lSubHeadings.Add("Statistics such as number of room reservations, number of available beds and room occupancy % are generated for the period selected.");
            // A fresh sheet for each run. Row 1 is left empty on purpose for the statistics header
            // written at the very end.
            mExcelView = new ClosedXML("Income by Product");
            mRow = 1;
            incomeComparisonByProduct();
            // The normalised start date and end date are passed on to the converter along with the
            // heading and the two sub-headings.
            return Converter.ConvertFromExcel(mExcelView, lHeading, lSubHeadings, mStartDate, mEndDate);
        }
        /// <summary>
        /// Filters in memory over SdhProductTypes.LoadAll. Only active types whose ProductTypeType
        /// is normal or conference are kept, so extra-type products never appear in this list.
        /// </summary>
        public static List<SdhProductType> GetAllRoomProductTypes()
        {
            return (
                from PT in SdhProductTypes.LoadAll()
                where PT.IsActive && (PT.ProductTypeType == SdlUtils.Enums.ProductTypeTypes.ProductType_Normal || PT.ProductTypeType == SdlUtils.Enums.ProductTypeTypes.ProductType_Conference)
                select PT).ToList();
        }

        /// <summary>
        /// A copy of the caller's parameters with StartDate at midnight and EndDate at 23:59:59 of
        /// the end day.
        /// </summary>
        private ReportParams mReportParams;

        private ClosedXML mExcelView;

        /// <summary>
        /// The row cursor shared by every writer. Most writers increment it before they write, so
        /// it normally points at the last row written.
        /// </summary>
        private int mRow;

        /// <summary>
        /// Copies of the normalised bounds. The SQL date windows and the day counts in
        /// getDaysInPeriod are built from these two fields.
        /// </summary>
        private DateTime mStartDate;

        private DateTime mEndDate;

        private bool mIncludeConf;

        /// <summary>
        /// Active normal and conference types. They are used to look up a product's type when
        /// checking reservation rows and product lists.
        /// </summary>
        private List<SdhProductType> mProductTypes;

        /// <summary>
        /// The subset of mProductTypes left after the ghost and hourly filters and the caller's
        /// TypeID selection. It drives every statistics query and the ProductID condition.
        /// </summary>
        private List<SdhProductType> mSelectedProductTypes;

        #endregion



        #region Income by Product Logic

        /// <summary>
        /// Writes the income sections from row 2 downward, each as a bold heading, one row per key
        /// and a bold total. It keeps the row numbers of the totals so it can build formulas, reads
        /// two totals back from the sheet, and finally inserts the statistics above everything.
        /// </summary>
        private void incomeComparisonByProduct()
        {
            int colFirst = 1;
            int firstRow = 2;
            // Columns 2, 3 and 4 hold the period, last-month and last-year amounts, the same
            // indexes that getColIdxForPeriod returns.
            int[] lFormatCols = new[] { 2, 3, 4 };

            // These hold the row numbers of the section totals, not amounts. The Total income and
            // GP formulas refer to these rows.
            int lAccomRow = 0;
            int lExtrasRow = 0;
            int lConfRow = 0;
            decimal lTotalRoomIncome = 0;
            // Despite its int type and name, this stores the row number of the Total income row,
            // which is used later by the GP formula and by the statistics read-back.
            int lTotalSummIncome = 0;
            decimal lTotalLastMonth = 0;
            decimal lTotalLastYear = 0;
            // The conference section is written only when the device check with the given argument
            // passes and at least one loaded type is a conference type or carries a conference
            // flag.
            bool hasConfProdsOrTypes = Devices.MayExecuteApp(128) && mProductTypes.Any(PT => PT.ProductTypeType == SdlUtils.Enums.ProductTypeTypes.ProductType_Conference || PT.IsConference || PT.IsConferenceRoom);
            //Set col widths and Alignment
            mExcelView.setColFormat(colFirst, "@");
            mExcelView.setColAlignment(colFirst, HorizontalAlignment.Left);
            foreach (int lCol in lFormatCols)
            {
                //set col align
                mExcelView.setColAlignment(lCol, HorizontalAlignment.Right);
            }
            //set col width
            mExcelView.setColWidth(colFirst, 65);
            foreach (int lCol in lFormatCols)
            {
                mExcelView.setColWidth(lCol, 16);
            }
            //header
            mRow = firstRow;
            // At this point mRow is 2, so the loop inside setFormats that sets per-cell formats
            // reaches row 1 only. The column-wide currency format applies to every row.
            setFormats(lFormatCols);
            //accommodation income
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, colFirst, "Charges (Sales) - (Selected by effective date)");
            // Accommodation pass: onlyAccom is true, so only normal product types are queried, the
            // selected-product condition is applied at both levels, and every returned product row
            // is shown even when all three amounts are zero.
            getIncomeComparison("ProductID", "DateEffective", true, true, false, out lTotalRoomIncome, out lTotalLastMonth, out lTotalLastYear, true, false);
            if (lTotalRoomIncome != -1)
            {
                // The total goes one row below the last data row. The cursor then moves past it,
                // so the next section's first data row lands two rows lower and leaves one blank
                // row in between.
                mRow += 1;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, colFirst, "Total Room income");
                mExcelView.setCellValue(mRow, 2, lTotalRoomIncome);
                mExcelView.setCellValue(mRow, 3, lTotalLastMonth);
                mExcelView.setCellValue(mRow, 4, lTotalLastYear);
                // This row number is used both in the Total income formula and when the room
                // income is read back for the statistics at the end.
                lAccomRow = mRow;
                mRow += 1;
            }
            else
            {
                lAccomRow = mRow;
            }
            if (hasConfProdsOrTypes)
            {
                // Conference pass: with onlyAccom, pExcludeConferences and onlyExstra all false,
                // the query keeps only conference product types and adds the selected-product
                // condition at the outer level as well.
                getIncomeComparison("ProductID", "DateEffective", false, true, false, out lTotalRoomIncome, out lTotalLastMonth, out lTotalLastYear, false, false);
                if (lTotalRoomIncome != -1)
                {
                    mRow += 1;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, colFirst, "Total Conference income");
                    mExcelView.setCellValue(mRow, 2, lTotalRoomIncome);
                    mExcelView.setCellValue(mRow, 3, lTotalLastMonth);
                    mExcelView.setCellValue(mRow, 4, lTotalLastYear);
                    lConfRow = mRow;
                    mRow += 1;
                }
                else
                {
                    mRow += 1;
                    lConfRow = mRow;
                    mRow += 1;
                    mRow -= 1;
                }
            }
            // Extras pass: pExcludeConferences and onlyExstra are true, so the outer filter keeps
            // only extra product types. The product condition is built against the reservation
            // alias R, which also excludes complimentary reservations when they are not included.
            getIncomeComparison("ProductID", "DateEffective", false, true, false, out lTotalRoomIncome, out lTotalLastMonth, out lTotalLastYear, true, true);
            if (lTotalRoomIncome != -1)
            {
                mRow += 1;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, colFirst, "Total Extra income");
                mExcelView.setCellValue(mRow, 2, lTotalRoomIncome);
                mExcelView.setCellValue(mRow, 3, lTotalLastMonth);
                mExcelView.setCellValue(mRow, 4, lTotalLastYear);
                lExtrasRow = mRow;
                mRow += 1;
            }
            else
            {
                mRow += 1;
                lExtrasRow = mRow;
            }
            // The extra move leaves a blank row between the extras total and the Total income row.
            mRow += 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, colFirst, "Total income");
            if (hasConfProdsOrTypes)
            {
                // The Total income cells hold formulas that add the total rows row by row.
                // Example: if the totals are on rows 9, 14 and 20, column 2 becomes row9 + row14 +
                // row20 in that column.
                mExcelView.setCellFormula(mRow, 2, lAccomRow, 2, "+", lConfRow, 2, "+", lExtrasRow, 2);
                mExcelView.setCellFormula(mRow, 3, lAccomRow, 3, "+", lConfRow, 3, "+", lExtrasRow, 3);
                mExcelView.setCellFormula(mRow, 4, lAccomRow, 4, "+", lConfRow, 4, "+", lExtrasRow, 4);
            }
            else
            {
                // Without a conference section, only the accommodation and extras totals are
                // added.
                mExcelView.setCellFormula(mRow, 2, lAccomRow, 2, "+", lExtrasRow, 2);
                mExcelView.setCellFormula(mRow, 3, lAccomRow, 3, "+", lExtrasRow, 3);
                mExcelView.setCellFormula(mRow, 4, lAccomRow, 4, "+", lExtrasRow, 4);
            }
            lTotalSummIncome = mRow;
            mRow += 1;

            //levies
            mRow += 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, colFirst, "Levies - (Selected by effective date)");
            // The short overload uses no product-type filter. Its outer query lists only
            // uncancelled transactions that have a LevyID.
            getIncomeComparison("LevyID", "DateEffective", out lTotalRoomIncome, out lTotalLastMonth, out lTotalLastYear, false);
            mRow += 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, colFirst, "Total levies");
            mExcelView.setCellValue(mRow, 2, lTotalRoomIncome);
            mExcelView.setCellValue(mRow, 3, lTotalLastMonth);
            mExcelView.setCellValue(mRow, 4, lTotalLastYear);
            mRow += 1;

            //expenses
            mRow += 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, colFirst, "Expenses");
            // With pIsRefunds false, every refund expense type is excluded, so expenses and
            // refunds never share a row.
            getIncomeComparison("ExpenseTypeID", "DateEffective", out lTotalRoomIncome, out lTotalLastMonth, out lTotalLastYear, false);
            mRow += 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, colFirst, "Total expenses");
            mExcelView.setCellValue(mRow, 2, lTotalRoomIncome);
            mExcelView.setCellValue(mRow, 3, lTotalLastMonth);
            mExcelView.setCellValue(mRow, 4, lTotalLastYear);
            // The extras total row has already been used in the Total income formula, so the
            // variable is reused here to remember the Total expenses row for the GP formula.
            lExtrasRow = mRow;
            mRow += 1;

            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, colFirst, "GP (Total income less total expenses)");
            // The GP cells are built from cell names, for example "=(B12+B30)", so each GP cell
            // adds the Total income cell to the Total expenses cell in the same column.
            mExcelView.setCellFormula1(mRow, 2, "=(" + mExcelView.getCellName(lTotalSummIncome, 2) + "+" + mExcelView.getCellName(lExtrasRow, 2) + ")");
            mExcelView.setCellFormula1(mRow, 3, "=(" + mExcelView.getCellName(lTotalSummIncome, 3) + "+" + mExcelView.getCellName(lExtrasRow, 3) + ")");
            mExcelView.setCellFormula1(mRow, 4, "=(" + mExcelView.getCellName(lTotalSummIncome, 4) + "+" + mExcelView.getCellName(lExtrasRow, 4) + ")");
            mRow += 1;

            //refunds
            mRow += 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, colFirst, "Refunds");
            // With pIsRefunds true, only the four refund enum values and any expense type marked
            // ShowRefund are summed.
            getIncomeComparison("ExpenseTypeID", "DateEffective", out lTotalRoomIncome, out lTotalLastMonth, out lTotalLastYear, true);
            mRow += 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, colFirst, "Total expenses");
            mExcelView.setCellValue(mRow, 2, lTotalRoomIncome);
            mExcelView.setCellValue(mRow, 3, lTotalLastMonth);
            mExcelView.setCellValue(mRow, 4, lTotalLastYear);
            mRow += 1;

            //payments - capturing
            mRow += 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, colFirst, "Payments (Income) recorded - (Selected by capture date)");
            // Payments are filtered on DateCreated, while the section after this one repeats the
            // same grouping on BankDate. The same payment can therefore fall in different windows
            // in the two sections.
            getIncomeComparison("PaymentTypeID", "DateCreated", out lTotalRoomIncome, out lTotalLastMonth, out lTotalLastYear, false);
            mRow += 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, colFirst, "Total payments recorded");
            mExcelView.setCellValue(mRow, 2, lTotalRoomIncome);
            mExcelView.setCellValue(mRow, 3, lTotalLastMonth);
            mExcelView.setCellValue(mRow, 4, lTotalLastYear);
            mRow += 1;

            //payments - banking
            mRow += 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, colFirst, "Payments - by bank date - (Selected by bank date)");
            // This is the last income section, so the cursor is not advanced after its total.
            getIncomeComparison("PaymentTypeID", "BankDate", out lTotalRoomIncome, out lTotalLastMonth, out lTotalLastYear, false);
            mRow += 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, colFirst, "Total payments as they appear in your bank account");
            mExcelView.setCellValue(mRow, 2, lTotalRoomIncome);
            mExcelView.setCellValue(mRow, 3, lTotalLastMonth);
            mExcelView.setCellValue(mRow, 4, lTotalLastYear);

            //get our values from the excel
            int iColIx = getColIdxForPeriod(PeriodEnum.Current);
            decimal lTotalRoomSummPayment = 0;
            decimal lTotalSumm = 0;
            // The totals are taken from the sheet's cell text. If the text does not parse as a
            // decimal, the value stays 0, and every rate that depends on it then comes out as 0.
            decimal.TryParse(mExcelView.getCellText(lAccomRow, iColIx), out lTotalRoomSummPayment);
            decimal.TryParse(mExcelView.getCellText(lTotalSummIncome, iColIx), out lTotalSumm);

            //print the statistics
            mRow = 1;
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "Statistics");
            mExcelView.setCellValue(mRow, 2, "Period");
            mExcelView.setCellValue(mRow, 3, "Last Month");
            mExcelView.setCellValue(mRow, 4, "Last Year");
            // getNextRow with the Current period inserts a new row below the cursor before moving
            // down, so each statistics row pushes the income sections down instead of overwriting
            // them.
            mRow = getNextRow();
            int lStRow = mRow;
            printStatistics(PeriodEnum.Current, lTotalRoomSummPayment, lTotalSumm, lStRow);
            // remove col lines
            mExcelView.DeleteCol(getColIdxForPeriod(PeriodEnum.LastYear));
            mExcelView.DeleteCol(getColIdxForPeriod(PeriodEnum.LastMonth));
        }

        /// <summary>
        /// First sets a currency format on whole columns, then a "0" format on each listed cell in
        /// the rows above the current cursor.
        /// </summary>
        private void setFormats(int[] pCols)
        {
            foreach (int lCol in pCols)
            {
                mExcelView.setColFormat(lCol, mExcelView.getCurrencyFormat());
            }

            for (int lrow = 1; (lrow < mRow); lrow++)
            {
                foreach (int lCol in pCols)
                {
                    mExcelView.setCellFormat(lrow, lCol, "0");
                }
            }
        }

        /// <summary>
        /// A zero or negative denominator is replaced by 1, so the result is then the numerator
        /// itself. Example: 9000 over 0 rooms gives 9000, and 9000 over 30 rooms gives 300.
        /// </summary>
        private decimal getSafeDivisionResult(decimal pNumerator, decimal pDenominator)
        {
            return pNumerator / (pDenominator <= 0 ? 1 : pDenominator);
        }

        /// <summary>
        /// Keeps a loaded type only if it passes the ghost and hourly flags and its ProductTypeID
        /// appears among the requested TypeIDs. A null request list or a null type list gives an
        /// empty result.
        /// </summary>
        private List<SdhProductType> getSelectedProductTypes(List<SdhProductType> pAllProductTypes)
        {
            List<SdhProductType> result = new List<SdhProductType>();

            if (mReportParams.ProductTypes == null || pAllProductTypes == null)
            {
                return new List<SdhProductType>();
            }

            for (int I = 0; I < pAllProductTypes.Count; I++)
            {
                if (!mReportParams.InclGhostRooms && pAllProductTypes[I].IsGhostRoom)
                {
                    continue;
                }

                // When hourly rooms are not included, every type that is not Is24Hours is dropped,
                // whether or not it is a ghost type.
                if (!mReportParams.InclHourlyRooms && !pAllProductTypes[I].Is24Hours)
                {
                    continue;
                }

                // Each matching request entry adds the type once, so a TypeID listed twice in the
                // request adds the type twice.
                for (int J = 0; J < mReportParams.ProductTypes.Count; J++)
                {
                    if (pAllProductTypes[I].ProductTypeID == mReportParams.ProductTypes[J].TypeID)
                    {
                        result.Add(pAllProductTypes[I]);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// For the Current period, a row is inserted below the cursor first, so existing content
        /// below it moves down and is not overwritten. For other periods, the cursor only moves
        /// down. The row is set to regular font because the header row above it is bold.
        /// </summary>
        private int getNextRow(PeriodEnum pPeriodEnum = PeriodEnum.Current)
        {
            if (pPeriodEnum == PeriodEnum.Current)
            {
                mExcelView.InsertRowsBelow(mRow, 1);
            }

            mRow += 1;
            mExcelView.setRowFontRegular(mRow);

            return mRow;
        }

        /// <summary>
        /// Current falls to the default branch and maps to column 2.
        /// </summary>
        private int getColIdxForPeriod(PeriodEnum pPeriodEnum)
        {
            switch (pPeriodEnum)
            {
                case PeriodEnum.LastYear:
                    return 4;

                case PeriodEnum.LastMonth:
                    return 3;

                default:
                    return 2;
            }
        }

        /// <summary>
        /// Counts the inclusive days in the range. Example: a start at midnight on day D and an end
        /// at 23:59:59 on D+6 differ by 6 whole days, so .Days is 6 and the result is 7. A reversed
        /// range gives 1.
        /// </summary>
        private int getDaysInPeriod(PeriodEnum pPeriodEnum)
        {
            int lDaysInPeriod = (mEndDate - mStartDate).Days + 1;
            if (lDaysInPeriod <= 0)
            {
                lDaysInPeriod = 1;
            }

            switch (pPeriodEnum)
            {
                case PeriodEnum.LastMonth:
                    // For last month, the count is capped at the length of the month before the
                    // start month. Example: 31 days against a 30-day month gives 30.
                    if (lDaysInPeriod > DateTime.DaysInMonth(mStartDate.Year, mStartDate.AddMonths(-1).Month))
                    {
                        lDaysInPeriod = DateTime.DaysInMonth(mStartDate.Year, mStartDate.AddMonths(-1).Month);
                    }
                    break;

                case PeriodEnum.LastYear:
                    // For last year, the count is capped at the length of the start month one year
                    // earlier. Example: 29 days in a leap-year February against a 28-day February
                    // gives 28.
                    if (lDaysInPeriod > DateTime.DaysInMonth(mStartDate.AddYears(-1).Year, mStartDate.Month))
                    {
                        lDaysInPeriod = DateTime.DaysInMonth(mStartDate.AddYears(-1).Year, mStartDate.Month);
                    }
                    break;
            }

            return lDaysInPeriod;
        }

        /// <summary>
        /// Shifts the start back by a month or a year and then adds the day offset. AddMonths and
        /// AddYears move a day that does not exist back to the month's last day, so a 31st shifted
        /// into a 30-day month becomes the 30th.
        /// </summary>
        private DateTime getPeriodDateVal(PeriodEnum pPeriodEnum, int pDaysToAdd)
        {
            switch (pPeriodEnum)
            {
                case PeriodEnum.LastMonth:
                    return mStartDate.AddMonths(-1).AddDays(pDaysToAdd);

                case PeriodEnum.LastYear:
                    return mStartDate.AddYears(-1).AddDays(pDaysToAdd);

                default:
                    return mStartDate.AddDays(pDaysToAdd);
            }
        }

        /// <summary>
        /// Gathers every count first and then writes one labelled row after another into the
        /// period's column. Room and bed counts are room-nights and bed-nights, because each count
        /// is multiplied or summed over the days in the period.
        /// </summary>
        private void printStatistics(PeriodEnum pPeriodEnum, decimal pTotalRoomIncome, decimal pTotalIncome, int pStartRow)
        {
            int lTotRms = 0;
            int lTotBeds = 0;
            int lTotGhRms = 0;
            int lTotGhBeds = 0;
            int lTotHrRms = 0;
            int lTotHrBeds = 0;
            int lTotBlockedRms = 0;
            int lTotBlockedBeds = 0;
            int lTotSRms = 0;
            int lTotSBeds = 0;
            int lTotUSBeds = 0;
            int lTotSComplRms = 0;
            int lTotSComplBeds = 0;
            int lTotSGhRms = 0;
            int lTotSGhBeds = 0;
            int lTotSHrRms = 0;
            int lTotSHrBeds = 0;
            mRow = pStartRow;
            int lColIx = getColIdxForPeriod(pPeriodEnum);

            getTotalRooms(pPeriodEnum, out lTotRms, out lTotBeds);
            getTotalGhostRooms(pPeriodEnum, out lTotGhRms, out lTotGhBeds);
            getTotalHourlyRooms(pPeriodEnum, out lTotHrRms, out lTotHrBeds);

            getTotalBlockedRooms(pPeriodEnum, out lTotBlockedRms, out lTotBlockedBeds);
            getTotalSoldRooms(pPeriodEnum, out lTotSRms, out lTotSBeds, out lTotUSBeds);
            getTotalSoldComplimentaryRooms(pPeriodEnum, out lTotSComplRms, out lTotSComplBeds);

            getTotalSoldGhostRooms(pPeriodEnum, out lTotSGhRms, out lTotSGhBeds);
            getTotalSoldHourlyRooms(pPeriodEnum, out lTotSHrRms, out lTotSHrBeds);

            mExcelView.setCellValue(mRow, 1, "No. of Days");
            mExcelView.setCellValue(mRow, lColIx, getDaysInPeriod(pPeriodEnum));

            mRow = getNextRow(pPeriodEnum);
            mExcelView.setCellValue(mRow, 1, "Total Rooms");
            // getTotalRooms does not skip ghost types, so the ghost count is subtracted here to
            // give non-ghost 24-hour rooms.
            mExcelView.setCellValue(mRow, lColIx, (lTotRms - lTotGhRms));

            mRow = getNextRow(pPeriodEnum);
            if (mReportParams.InclGhostRooms)
            {
                mExcelView.setCellValue(mRow, 1, "No. of Ghost/House Rooms");
                mExcelView.setCellValue(mRow, lColIx, lTotGhRms);
                mRow = getNextRow(pPeriodEnum);
            }
            mExcelView.setCellValue(mRow, 1, "No. of Out of Service Rooms");
            mExcelView.setCellValue(mRow, lColIx, lTotBlockedRms);
            mRow = getNextRow(pPeriodEnum);
            // Despite its name, this holds the rooms available to sell: total rooms, minus ghost
            // rooms, minus blocked rooms. Example: 70 minus 0 minus 10 gives 60. RevPAR and room
            // occupancy divide by this value.
            int lRmsOccupied = (lTotRms - lTotGhRms) - lTotBlockedRms;
            mExcelView.setCellValue(mRow, 1, "No. of Accom Rooms Available to Sell");
            mExcelView.setCellValue(mRow, lColIx, lRmsOccupied);
            mRow = getNextRow(pPeriodEnum);
            mExcelView.setCellValue(mRow, 1, "No. of Accom Rooms Sold");
            mExcelView.setCellValue(mRow, lColIx, lTotSRms);

            mRow = getNextRow(pPeriodEnum);
            if (mReportParams.InclGhostRooms)
            {
                mExcelView.setCellValue(mRow, 1, "No. of Ghost/House Rooms Sold");
                mExcelView.setCellValue(mRow, lColIx, lTotSGhRms);
                mRow = getNextRow(pPeriodEnum);
            }

            if (mReportParams.InclComplimentaryTypes)
            {
                mExcelView.setCellValue(mRow, 1, "No. of Complimentary Rooms Sold");
                mExcelView.setCellValue(mRow, lColIx, lTotSComplRms);
                mRow = getNextRow(pPeriodEnum);
            }

            // This extra move leaves one blank row between the room figures and the bed figures.
            mRow = getNextRow(pPeriodEnum);
            mExcelView.setCellValue(mRow, 1, "Total Beds");
            mExcelView.setCellValue(mRow, lColIx, lTotBeds);

            mRow = getNextRow(pPeriodEnum);
            mExcelView.setCellValue(mRow, 1, "No. of Guests");
            mExcelView.setCellValue(mRow, lColIx, lTotSBeds);

            mRow = getNextRow(pPeriodEnum);
            if (mReportParams.InclComplimentaryTypes)
            {
                mExcelView.setCellValue(mRow, 1, "No. of Complimentary Guests");
                mExcelView.setCellValue(mRow, lColIx, lTotSComplBeds);
                mRow = getNextRow(pPeriodEnum);
            }

            if (mReportParams.InclGhostRooms)
            {
                mExcelView.setCellValue(mRow, 1, "No. of Ghost/House Guests");
                mExcelView.setCellValue(mRow, lColIx, lTotSGhBeds);
                mRow = getNextRow(pPeriodEnum);
            }

            // The sum over sold reservation-nights of MaxPax minus the guest count, so it can drop
            // below zero when a booking holds more guests than MaxPax.
            mExcelView.setCellValue(mRow, 1, "No. of Available Beds in Existing Reservations");
            mExcelView.setCellValue(mRow, lColIx, lTotUSBeds);

            mRow = getNextRow(pPeriodEnum);
            // Available beds are total bed-nights minus guest-nights, also minus complimentary and
            // ghost guests when those options are on. Example: 140 minus 60 minus 5 complimentary
            // gives 75.
            int lBedsOccupied = lTotBeds - lTotSBeds;
            if (mReportParams.InclComplimentaryTypes)
            {
                lBedsOccupied -= lTotSComplBeds;
            }

            if (mReportParams.InclGhostRooms)
            {
                lBedsOccupied -= lTotSGhBeds;
            }

            mExcelView.setCellValue(mRow, 1, "No. of Available Beds");
            mExcelView.setCellValue(mRow, lColIx, lBedsOccupied);

            mRow = getNextRow(pPeriodEnum);

            // Together with the move just before it, this leaves a blank row above the rate rows.
            // Each rate row gets a currency format before its value is written.
            mRow = getNextRow(pPeriodEnum);
            decimal totalProd = 1;
            mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, 1, "Average Room Rate");
            // The average rate divides room income by sold plus complimentary room-nights. The
            // complimentary count is always fetched, even when its row is hidden. Example: 9000
            // over 28 plus 2 gives 300.
            totalProd = lTotSRms + lTotSComplRms;
            mExcelView.setCellValue(mRow, lColIx, getSafeDivisionResult(pTotalRoomIncome, totalProd));

            mRow = getNextRow(pPeriodEnum);
            mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, 1, "RevPAR (Income per available room) – Rooms Only");
            totalProd = lRmsOccupied;
            // Divides room income by rooms available to sell. Example: 9000 over 60 gives 150.
            mExcelView.setCellValue(mRow, lColIx, getSafeDivisionResult(pTotalRoomIncome, totalProd));

            mRow = getNextRow(pPeriodEnum);
            mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, 1, "RevPAR (Revenue per available room) – All Income");
            totalProd = lRmsOccupied;
            // The same denominator, but the numerator is Total income, which includes conference
            // and extras income.
            mExcelView.setCellValue(mRow, lColIx, getSafeDivisionResult(pTotalIncome, totalProd));

            mRow = getNextRow(pPeriodEnum);
            mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, 1, "RevPOR (Revenue per occupied room) – Rooms Only");
            totalProd = lTotSRms + lTotSComplRms;
            mExcelView.setCellValue(mRow, lColIx, getSafeDivisionResult(pTotalRoomIncome, totalProd));

            mRow = getNextRow(pPeriodEnum);
            mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, 1, "RevPOR (Revenue per occupied room) – All Income");
            totalProd = lTotSRms + lTotSComplRms;
            mExcelView.setCellValue(mRow, lColIx, getSafeDivisionResult(pTotalIncome, totalProd));

            mRow = getNextRow(pPeriodEnum);
            // Guest-nights used as the divisor, with complimentary and ghost guests added only
            // when their options are on.
            totalProd = lTotSBeds;
            if (mReportParams.InclComplimentaryTypes)
            {
                totalProd += lTotSComplBeds;
            }

            if (mReportParams.InclGhostRooms)
            {
                totalProd += lTotSGhBeds;
            }

            mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, 1, "Income Per Guest – Rooms Only");
            mExcelView.setCellValue(mRow, lColIx, getSafeDivisionResult(pTotalRoomIncome, totalProd));

            mRow = getNextRow(pPeriodEnum);
            totalProd = lTotSBeds;
            if (mReportParams.InclComplimentaryTypes)
            {
                totalProd += lTotSComplBeds;
            }

            if (mReportParams.InclGhostRooms)
            {
                totalProd += lTotSGhBeds;
            }

            mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, 1, "Income Per Guest – All Income");
            mExcelView.setCellValue(mRow, lColIx, getSafeDivisionResult(pTotalIncome, totalProd));

            mRow = getNextRow(pPeriodEnum);
            mExcelView.setRowFormatText(mRow);
            mExcelView.setCellValue(mRow, 1, "Room Occupancy %");
            decimal pt = lTotSRms + lTotSComplRms;
            totalProd = lRmsOccupied;
            // The value is written as text with a percent sign: (sold plus complimentary) over
            // rooms available to sell, times 100, rounded to 2 places. Example: 30 over 60 gives
            // 50 followed by %.
            mExcelView.setCellValue(mRow, lColIx, string.Format("{0}%", Math.Round(getSafeDivisionResult(pt, totalProd) * 100, 2)));

            mRow = getNextRow(pPeriodEnum);
            mExcelView.setRowFormatText(mRow);
            mExcelView.setCellValue(mRow, 1, "Bed Occupancy %");
            // Bed occupancy uses paid guests over total bed-nights only. Complimentary and ghost
            // guests are not added here.
            mExcelView.setCellValue(mRow, lColIx, string.Format("{0}%", Math.Round(getSafeDivisionResult(lTotSBeds, lTotBeds) * 100, 2)));

            mRow = getNextRow(pPeriodEnum);
            mRow = getNextRow(pPeriodEnum);
            // The hourly rows need the option to be on and at least one loaded type, selected or
            // not, that is not Is24Hours.
            if (mReportParams.InclHourlyRooms && mProductTypes.Any(PT =>  !PT.Is24Hours))
            {
                mExcelView.setCellValue(mRow, 1, "No. of Hourly Rooms");
                mExcelView.setCellValue(mRow, lColIx, lTotHrRms);
                mRow = getNextRow(pPeriodEnum);

                mExcelView.setCellValue(mRow, 1, "No. of Hourly Reservations");
                mExcelView.setCellValue(mRow, lColIx, lTotSHrRms);
                mRow = getNextRow(pPeriodEnum);

                mExcelView.setCellValue(mRow, 1, "No. of Hourly Guests");
                mExcelView.setCellValue(mRow, lColIx, lTotSHrBeds);
                mRow = getNextRow(pPeriodEnum);
            }
        }

        /// <summary>
        /// Counts every active product of each qualifying selected type as one room and adds its
        /// type's MaxPax as beds, then multiplies both by the day count. Example: 10 rooms with
        /// MaxPax 2 over 7 days give 70 rooms and 140 beds.
        /// </summary>
        private void getTotalRooms(PeriodEnum pPeriodEnum, out int outTotalRooms, out int outTotalBeds)
        {
            int lDays = getDaysInPeriod(pPeriodEnum);

            outTotalRooms = 0;
            outTotalBeds = 0;

            List<SdhProductType> lSelProdTypes = mSelectedProductTypes.ToList();
            if (lSelProdTypes == null || SdlCache.Products == null)
            {
                return;
            }

            foreach (SdhProductType lPT in lSelProdTypes)
            {
                // Only active, 24-hour, non-conference types of the normal kind are counted. Ghost
                // types are not excluded here.
                if (!lPT.IsActive || !lPT.Is24Hours || lPT.IsConferenceRoom || lPT.IsConference || lPT.ProductTypeType != SdlUtils.Enums.ProductTypeTypes.ProductType_Normal)
                {
                    continue;
                }

                foreach (SdhProduct P in SdlCache.Products)
                {
                    if (P.IsActive && lPT.ProductTypeID == P.ProductTypeID)
                    {
                        outTotalRooms += 1;
                        outTotalBeds += lPT.MaxPax;
                    }
                }
            }

            outTotalRooms *= lDays;
            outTotalBeds *= lDays;
        }

        private void getTotalGhostRooms(PeriodEnum pPeriodEnum, out int outTotalRooms, out int outTotalBeds)
        {
            int lDays = getDaysInPeriod(pPeriodEnum);

            outTotalRooms = 0;
            outTotalBeds = 0;

            List<SdhProductType> lSelProdTypes = mSelectedProductTypes.ToList();
            if (lSelProdTypes == null || SdlCache.Products == null)
            {
                return;
            }

            foreach (SdhProductType lPT in lSelProdTypes)
            {
                if (!lPT.IsActive || lPT.IsConferenceRoom || lPT.IsConference)
                {
                    continue;
                }

                // This passes only ghost types. For a non-ghost type, the inner expression is
                // true, so the type is skipped.
                if (!lPT.IsGhostRoom && (!lPT.IsGhostRoom || lPT.Is24Hours))
                {
                    continue;
                }

                if (lPT.ProductTypeType != SdlUtils.Enums.ProductTypeTypes.ProductType_Normal)
                {
                    continue;
                }

                foreach (SdhProduct P in SdlCache.Products)
                {
                    if (P.IsActive && lPT.ProductTypeID == P.ProductTypeID)
                    {
                        outTotalRooms += 1;
                        outTotalBeds += lPT.MaxPax;
                    }
                }
            }

            outTotalRooms *= lDays;
            outTotalBeds *= lDays;
        }

        private void getTotalHourlyRooms(PeriodEnum pPeriodEnum, out int outTotalHourlyRooms, out int outTotalHourlyBeds)
        {
            int lDays = getDaysInPeriod(pPeriodEnum);

            outTotalHourlyRooms = 0;
            outTotalHourlyBeds = 0;

            List<SdhProductType> lSelProdTypes = mSelectedProductTypes.ToList();
            if (lSelProdTypes == null || SdlCache.Products == null)
            {
                return;
            }

            foreach (SdhProductType lPT in lSelProdTypes)
            {
                // Hourly means a type that is normal, active, non-conference, non-ghost and not
                // Is24Hours.
                if (!lPT.IsActive || lPT.IsConferenceRoom || lPT.IsConference || lPT.IsGhostRoom || lPT.Is24Hours || lPT.ProductTypeType != SdlUtils.Enums.ProductTypeTypes.ProductType_Normal)
                {
                    continue;
                }

                foreach (SdhProduct P in SdlCache.Products)
                {
                    if (P.IsActive && lPT.ProductTypeID == P.ProductTypeID)
                    {
                        outTotalHourlyRooms += 1;
                        outTotalHourlyBeds += lPT.MaxPax;
                    }
                }
            }

            outTotalHourlyRooms *= lDays;
            outTotalHourlyBeds *= lDays;
        }

        /// <summary>
        /// Runs one query per day in the period and counts blocked reservations that cover that
        /// day. Each returned row adds one room and its type's MaxPax, so the totals are
        /// room-nights and bed-nights.
        /// </summary>
        private void getTotalBlockedRooms(PeriodEnum pPeriodEnum, out int outTotalBlockedRooms, out int outTotalBlockedBeds)
        {
            outTotalBlockedRooms = 0;
            outTotalBlockedBeds = 0;

            string lProductTypeIDs = String.Join(",", mSelectedProductTypes.Select(x => x.ProductTypeID)).TrimEnd(',');
            // With no selected types the ID list is empty, and without this early return the SQL
            // would end in "IN ()".
            if (string.IsNullOrEmpty(lProductTypeIDs))
            {
                return;
            }
            //using prod typeid IN sql saves us from doing millions of queries of sqlcache when orgs have a lot of products and a bit of memory when they dont
            string lSql = "SELECT ProductID FROM SdReservations  WITH (NOLOCK) WHERE " +
                            " IsActive=" + DatabaseHandler.SQLBoolean(true)
                            + " AND IsConference=" + DatabaseHandler.SQLBoolean(false) + " AND NoShow="
                            + DatabaseHandler.SQLBoolean(false) + " AND TempStorage="
                            + DatabaseHandler.SQLBoolean(false) + " AND DateArrival<=@DateArrival AND " +
                            "DateDepart>@DateDepart AND ReservationStatusID=" + ((int)SdlUtils.Enums.ReservationStatusTypes.Block).ToString()
                            + " AND ProductID IN (SELECT P.ProductID FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductTypeID IN (" +lProductTypeIDs+"))";
            int lDays = getDaysInPeriod(pPeriodEnum);
            // Both parameters get the same date. A reservation covers day D when it arrives on or
            // before D and departs after D. Example: an arrival on D and a departure on D+2 counts
            // on D and D+1 but not on D+2.
            for (int i = 0; (i < lDays); i++)
            {
                List<DBParam> lDbParams = new List<DBParam>();
                DateTime lDate = getPeriodDateVal(pPeriodEnum, i);
                lDbParams.Add(new DBParam { Name = "@DateArrival", DBType = DbType.DateTime, Value = lDate });
                lDbParams.Add(new DBParam { Name = "@DateDepart", DBType = DbType.DateTime, Value = lDate });
                DataRowCollection lRows = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(lSql, lDbParams)).Rows;
                foreach (DataRow lRow in lRows)
                {
                    int lProdId = SBase.Utils.SQLObjectGetId(lRow[0]);

                    //check if this room is still there, its possible that the product type of a room was changed and then the room is 
                    //not a part of mSelectedProductTypes
                    int lProdTypeId = SdlCache.GetProductTypeID(lProdId);

                    SdhProductType BrameviaPt = mProductTypes.FirstOrDefault(pt => pt.ProductTypeID == lProdTypeId);
                    // The row is checked again against the product's current type. It is skipped
                    // if that type is not loaded, is a conference or ghost type, is not 24-hour,
                    // or is not selected, so that blocked rooms match the non-ghost 24-hour rooms
                    // in Total Rooms.
                    if (BrameviaPt == null || BrameviaPt.IsConferenceRoom || BrameviaPt.IsConference || BrameviaPt.ProductTypeType != SdlUtils.Enums.ProductTypeTypes.ProductType_Normal
                        || BrameviaPt.IsGhostRoom || !BrameviaPt.Is24Hours || mSelectedProductTypes.All(pt => pt.ProductTypeID != lProdTypeId))
                    {
                        continue;
                    }
                    outTotalBlockedRooms += 1;
                    outTotalBlockedBeds += BrameviaPt.MaxPax;

                }
            }
        }

        /// <summary>
        /// Uses the same per-day query pattern as the blocked count, but counts non-block,
        /// non-complimentary reservations. It also returns the guest total and the free beds.
        /// </summary>
        private void getTotalSoldRooms(PeriodEnum pPeriodEnum, out int outTotalSoldRooms, out int outTotalSoldBeds, out int outTotalUnSoldBeds)
        {
            outTotalSoldRooms = 0;
            outTotalSoldBeds = 0;
            outTotalUnSoldBeds = 0;

            string lProductTypeIDs = String.Join(",", mSelectedProductTypes.Select(x => x.ProductTypeID)).TrimEnd(',');
            if (string.IsNullOrEmpty(lProductTypeIDs))
            {
                return;
            }
            //using prod typeid IN sql saves us from doing millions of queries of sqlcache when orgs have a lot of products and a bit of memory when they dont
            string lSql = "SELECT ProductID, (Adults+Child1+Child2+Child3)  FROM SdReservations  WITH (NOLOCK) WHERE " +
                            " IsActive=" + DatabaseHandler.SQLBoolean(true)
                            + " AND IsConference=" + DatabaseHandler.SQLBoolean(false) + " AND NoShow="
                            + DatabaseHandler.SQLBoolean(false) + " AND TempStorage="
                            + DatabaseHandler.SQLBoolean(false) + " AND DateArrival<=@DateArrival AND " +
                            "DateDepart>@DateDepart AND ReservationStatusID <> " + ((int)SdlUtils.Enums.ReservationStatusTypes.Block).ToString()
                            + " AND ReservationTypeID <> " + ((int)SdlUtils.Enums.ReservationTypes.Complimentary).ToString()
                            + " AND ProductID IN (SELECT P.ProductID FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductTypeID IN (" + lProductTypeIDs + "))";
            int lDays = getDaysInPeriod(pPeriodEnum);
            for (int i = 0; (i < lDays); i++)
            {
                List<DBParam> lDbParams = new List<DBParam>();
                DateTime lDate = getPeriodDateVal(pPeriodEnum, i);
                lDbParams.Add(new DBParam { Name = "@DateArrival", DBType = DbType.DateTime, Value = lDate });
                lDbParams.Add(new DBParam { Name = "@DateDepart", DBType = DbType.DateTime, Value = lDate });
                DataRowCollection lRows = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(lSql, lDbParams)).Rows;
                foreach (DataRow lRow in lRows)
                {
                    int lProdId = SBase.Utils.SQLObjectGetId(lRow[0]);
                    // When the ID helper returns -1 for the guest sum column, pax counts as 0.
                    // Otherwise the sum is converted through Int16.
                    int lPax = (SBase.Utils.SQLObjectGetId(lRow[1]) != -1) ? Convert.ToInt16(lRow[1]) : 0;

                    //check if this room is still there, its possible that the product type of a room was changed and then the room is 
                    //not a part of mSelectedProductTypes
                    int lProdTypeId = SdlCache.GetProductTypeID(lProdId);

                    SdhProductType BrameviaPt = mProductTypes.FirstOrDefault(pt => pt.ProductTypeID == lProdTypeId);
                    if (BrameviaPt == null || BrameviaPt.IsConferenceRoom || BrameviaPt.IsConference || BrameviaPt.ProductTypeType != SdlUtils.Enums.ProductTypeTypes.ProductType_Normal
                        || BrameviaPt.IsGhostRoom || !BrameviaPt.Is24Hours || mSelectedProductTypes.All(pt => pt.ProductTypeID != lProdTypeId))
                    {
                        continue;
                    }
                    outTotalSoldRooms += 1;
                    outTotalSoldBeds += lPax;
                    // Example: a room with MaxPax 4 booked for 3 guests adds 1 free bed for that
                    // night.
                    outTotalUnSoldBeds += BrameviaPt.MaxPax - lPax;

                }
            }
        }

        /// <summary>
        /// Mirrors getTotalSoldRooms except that the SQL keeps only the complimentary reservation
        /// type, and no free-bed figure is kept.
        /// </summary>
        private void getTotalSoldComplimentaryRooms(PeriodEnum pPeriodEnum, out int outTotalSoldComplRooms, out int outTotalSoldComplBeds)
        {
            outTotalSoldComplRooms = 0;
            outTotalSoldComplBeds = 0;

            string lProductTypeIDs = String.Join(",", mSelectedProductTypes.Select(x => x.ProductTypeID)).TrimEnd(',');
            if (string.IsNullOrEmpty(lProductTypeIDs))
            {
                return;
            }
            //using prod typeid IN sql saves us from doing millions of queries of sqlcache when orgs have a lot of products and a bit of memory when they dont
            string lSql = "SELECT ProductID, (Adults+Child1+Child2+Child3)  FROM SdReservations  WITH (NOLOCK) WHERE " +
                            " IsActive=" + DatabaseHandler.SQLBoolean(true)
                            + " AND IsConference=" + DatabaseHandler.SQLBoolean(false) + " AND NoShow="
                            + DatabaseHandler.SQLBoolean(false) + " AND TempStorage="
                            + DatabaseHandler.SQLBoolean(false) + " AND DateArrival<=@DateArrival AND " +
                            "DateDepart>@DateDepart AND ReservationTypeID = " + ((int)SdlUtils.Enums.ReservationTypes.Complimentary).ToString()
                            + " AND ReservationStatusID <> " + ((int)SdlUtils.Enums.ReservationStatusTypes.Block).ToString()
                            + " AND ProductID IN (SELECT P.ProductID FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductTypeID IN (" + lProductTypeIDs + "))";
            int lDays = getDaysInPeriod(pPeriodEnum);
            for (int i = 0; (i < lDays); i++)
            {
                List<DBParam> lDbParams = new List<DBParam>();
                DateTime lDate = getPeriodDateVal(pPeriodEnum, i);
                lDbParams.Add(new DBParam { Name = "@DateArrival", DBType = DbType.DateTime, Value = lDate });
                lDbParams.Add(new DBParam { Name = "@DateDepart", DBType = DbType.DateTime, Value = lDate });
                DataRowCollection lRows = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(lSql, lDbParams)).Rows;
                foreach (DataRow lRow in lRows)
                {
                    int lProdId = SBase.Utils.SQLObjectGetId(lRow[0]);
                    int lPax = (SBase.Utils.SQLObjectGetId(lRow[1]) != -1) ? Convert.ToInt16(lRow[1]) : 0;

                    //check if this room is still there, its possible that the product type of a room was changed and then the room is 
                    //not a part of mSelectedProductTypes
                    int lProdTypeId = SdlCache.GetProductTypeID(lProdId);

                    SdhProductType BrameviaPt = mProductTypes.FirstOrDefault(pt => pt.ProductTypeID == lProdTypeId);
                    if (BrameviaPt == null || BrameviaPt.IsConferenceRoom || BrameviaPt.IsConference || BrameviaPt.ProductTypeType != SdlUtils.Enums.ProductTypeTypes.ProductType_Normal
                        || BrameviaPt.IsGhostRoom || !BrameviaPt.Is24Hours || mSelectedProductTypes.All(pt => pt.ProductTypeID != lProdTypeId))
                    {
                        continue;
                    }
                    outTotalSoldComplRooms += 1;
                    outTotalSoldComplBeds += lPax;

                }
            }
        }

        /// <summary>
        /// The SQL here has no reservation type filter, so complimentary bookings on ghost rooms
        /// are counted too.
        /// </summary>
        private void getTotalSoldGhostRooms(PeriodEnum pPeriodEnum, out int outTotalSoldGhostRooms, out int outTotalSoldGhostBeds)
        {
            outTotalSoldGhostRooms = 0;
            outTotalSoldGhostBeds = 0;

            string lProductTypeIDs = String.Join(",", mSelectedProductTypes.Select(x => x.ProductTypeID)).TrimEnd(',');
            if (string.IsNullOrEmpty(lProductTypeIDs))
            {
                return;
            }
            //using prod typeid IN sql saves us from doing millions of queries of sqlcache when orgs have a lot of products and a bit of memory when they dont
            string lSql = "SELECT ProductID, (Adults+Child1+Child2+Child3)  FROM SdReservations  WITH (NOLOCK) WHERE " +
                            " IsActive=" + DatabaseHandler.SQLBoolean(true)
                            + " AND IsConference=" + DatabaseHandler.SQLBoolean(false) + " AND NoShow="
                            + DatabaseHandler.SQLBoolean(false) + " AND TempStorage="
                            + DatabaseHandler.SQLBoolean(false) + " AND DateArrival<=@DateArrival AND " +
                            "DateDepart>@DateDepart AND ReservationStatusID <> " + ((int)SdlUtils.Enums.ReservationStatusTypes.Block).ToString()
                            + " AND ProductID IN (SELECT P.ProductID FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductTypeID IN (" + lProductTypeIDs + "))";
            int lDays = getDaysInPeriod(pPeriodEnum);
            for (int i = 0; (i < lDays); i++)
            {
                List<DBParam> lDbParams = new List<DBParam>();
                DateTime lDate = getPeriodDateVal(pPeriodEnum, i);
                lDbParams.Add(new DBParam { Name = "@DateArrival", DBType = DbType.DateTime, Value = lDate });
                lDbParams.Add(new DBParam { Name = "@DateDepart", DBType = DbType.DateTime, Value = lDate });
                DataRowCollection lRows = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(lSql, lDbParams)).Rows;
                foreach (DataRow lRow in lRows)
                {
                    int lProdId = SBase.Utils.SQLObjectGetId(lRow[0]);
                    int lPax = (SBase.Utils.SQLObjectGetId(lRow[1]) != -1) ? Convert.ToInt16(lRow[1]) : 0;

                    //check if this room is still there, its possible that the product type of a room was changed and then the room is 
                    //not a part of mSelectedProductTypes
                    int lProdTypeId = SdlCache.GetProductTypeID(lProdId);

                    SdhProductType BrameviaPt = mProductTypes.FirstOrDefault(pt => pt.ProductTypeID == lProdTypeId);
                    if (BrameviaPt == null || BrameviaPt.IsConferenceRoom || BrameviaPt.IsConference || BrameviaPt.ProductTypeType != SdlUtils.Enums.ProductTypeTypes.ProductType_Normal
                        || mSelectedProductTypes.All(pt => pt.ProductTypeID != lProdTypeId))
                    {
                        continue;
                    }

                    // The second operand repeats a condition already covered by the first, so a
                    // row is counted whenever its type is a ghost type, whether it is 24-hour or
                    // hourly.
                    if (BrameviaPt.IsGhostRoom || (BrameviaPt.IsGhostRoom && !BrameviaPt.Is24Hours))
                    {
                        outTotalSoldGhostRooms += 1;
                        outTotalSoldGhostBeds += lPax;
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same per-day pattern, plus an OR branch that also matches reservations whose
        /// arrival and departure both equal the day's date value exactly.
        /// </summary>
        private void getTotalSoldHourlyRooms(PeriodEnum pPeriodEnum, out int outTotalSoldHourlyRooms, out int outTotalSoldHourlyBeds)
        {
            outTotalSoldHourlyRooms = 0;
            outTotalSoldHourlyBeds = 0;

            string lProductTypeIDs = String.Join(",", mSelectedProductTypes.Select(x => x.ProductTypeID)).TrimEnd(',');
            if (string.IsNullOrEmpty(lProductTypeIDs))
            {
                return;
            }
            //using prod typeid IN sql saves us from doing millions of queries of sqlcache when orgs have a lot of products and a bit of memory when they dont
            string lSql = "SELECT ProductID, (Adults+Child1+Child2+Child3)  FROM SdReservations  WITH (NOLOCK) WHERE " +
                            " IsActive=" + DatabaseHandler.SQLBoolean(true)
                            + " AND IsConference=" + DatabaseHandler.SQLBoolean(false) + " AND NoShow="
                            + DatabaseHandler.SQLBoolean(false) + " AND TempStorage="
                            + DatabaseHandler.SQLBoolean(false) + " AND ((DateArrival<=@DateArrival AND " +
                            "DateDepart>@DateDepart) OR (DateArrival=@DateArrival AND DateDepart=@DateDepart)) AND ReservationStatusID <> " 
                            + ((int)SdlUtils.Enums.ReservationStatusTypes.Block).ToString()
                            + " AND ProductID IN (SELECT P.ProductID FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductTypeID IN (" + lProductTypeIDs + "))";
            int lDays = getDaysInPeriod(pPeriodEnum);
            for (int i = 0; (i < lDays); i++)
            {
                List<DBParam> lDbParams = new List<DBParam>();
                DateTime lDate = getPeriodDateVal(pPeriodEnum, i);
                lDbParams.Add(new DBParam { Name = "@DateArrival", DBType = DbType.DateTime, Value = lDate });
                lDbParams.Add(new DBParam { Name = "@DateDepart", DBType = DbType.DateTime, Value = lDate });
                DataRowCollection lRows = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(lSql, lDbParams)).Rows;
                foreach (DataRow lRow in lRows)
                {
                    int lProdId = SBase.Utils.SQLObjectGetId(lRow[0]);
                    int lPax = (SBase.Utils.SQLObjectGetId(lRow[1]) != -1) ? Convert.ToInt16(lRow[1]) : 0;

                    //check if this room is still there, its possible that the product type of a room was changed and then the room is 
                    //not a part of mSelectedProductTypes
                    int lProdTypeId = SdlCache.GetProductTypeID(lProdId);

                    SdhProductType BrameviaPt = mProductTypes.FirstOrDefault(pt => pt.ProductTypeID == lProdTypeId);
                    if (BrameviaPt == null || BrameviaPt.IsConferenceRoom || BrameviaPt.IsConference || BrameviaPt.ProductTypeType != SdlUtils.Enums.ProductTypeTypes.ProductType_Normal
                        || BrameviaPt.IsGhostRoom || mSelectedProductTypes.All(pt => pt.ProductTypeID != lProdTypeId))
                    {
                        continue;
                    }

                    // Only types that are not Is24Hours are counted, because ghost types were
                    // already skipped above.
                    if (!BrameviaPt.Is24Hours)
                    {
                        outTotalSoldHourlyRooms += 1;
                        outTotalSoldHourlyBeds += lPax;
                    }
                }
            }
        }

        /// <summary>
        /// The shortcut used for levies, expenses, refunds and payments: no accommodation, extras
        /// or conference filter, grouped by the given ID field.
        /// </summary>
        private void getIncomeComparison(string IDFieldName, string DateFieldName, out decimal totalPeriod, out decimal totalLastMonth, out decimal totalLastYear, bool pIsRefunds)
        {
            getIncomeComparison(IDFieldName, DateFieldName, false, true, pIsRefunds, out totalPeriod, out totalLastMonth, out totalLastYear, false);
        }

        /// <summary>
        /// Builds one query grouped by the ID field, with three correlated subqueries that sum
        /// uncancelled transactions of the same key inside the period, last-month and last-year
        /// windows. It writes a sheet row for each key that is not skipped and adds those rows'
        /// amounts to the out totals.
        /// </summary>
        private void getIncomeComparison(string IDFieldName, string DateFieldName, bool onlyAccom, bool pIsByProduct, bool pIsRefunds, out decimal totalPeriod, out decimal totalLastMonth, out decimal totalLastYear, bool pExcludeConferences = false, bool onlyExstra = false)
        {
            int lTempKey = -1;
            decimal period = 0, lastMonth = 0, lastYear = 0;
            string amountSql = "", sql = "";

            totalPeriod = totalLastMonth = totalLastYear = 0;

            try
            {
                if (mReportParams.ShowAmountsVatIncl == true)
                {
                    amountSql = "SELECT SUM(sumTrans.Amount)";
                }
                else
                {
                    amountSql = "SELECT SUM(sumTrans.Amount - sumTrans.Tax1)";
                }

                // When product IDs are not grouped by product, the sum correlates on the product's
                // type instead of on the product itself.
                if (IDFieldName.ToLower() == "productid" && !pIsByProduct)
                {
                    amountSql += " FROM SdTransactions AS sumTrans WITH (NOLOCK)" +
                                    " WHERE sumTrans.Cancel_TransactionID IS NULL" +
                                    " AND (SELECT ProdSum.ProductTypeID FROM SdlProducts AS ProdSum WITH (NOLOCK) WHERE sumTrans.ProductID = ProdSum.ProductID) = SdlProducts.ProductTypeID";
                }
                else
                {
                    amountSql += " FROM SdTransactions AS sumTrans WITH (NOLOCK)" +
                                    " WHERE sumTrans.Cancel_TransactionID IS NULL" +
                                    " AND sumTrans." + IDFieldName + " = SdTransactions_1." + IDFieldName;
                }

                if (IDFieldName.ToLower() == "productid" && !pIsByProduct)
                {
                    sql = "SELECT SdlProducts.ProductTypeID,";
                }
                else
                {
                    sql = "SELECT SdTransactions_1." + IDFieldName + ",";
                }

                // The same amount subquery is repeated three times, each time with only the
                // @…Start and @…End bounds changed, so the three columns stay comparable.
                sql += "(" + amountSql + " AND sumTrans." + DateFieldName + " >= @PeriodStart" +
                                " AND sumTrans." + DateFieldName + " <= @PeriodEnd)," +
                                "(" + amountSql + " AND sumTrans." + DateFieldName + " >= @LastMonthStart" +
                                " AND sumTrans." + DateFieldName + " <= @LastMonthEnd)," +
                                "(" + amountSql + " AND sumTrans." + DateFieldName + " >= @LastYearStart" +
                                " AND sumTrans." + DateFieldName + " <= @LastYearEnd)" +
                                " FROM SdTransactions AS SdTransactions_1 WITH (NOLOCK)";

                // The joins give the outer query access to ProductTypeType for the accommodation,
                // extras and conference filters further down.
                if (IDFieldName.ToLower() == "productid")
                {
                    sql += " INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions_1.ProductID=SdlProducts.ProductID " +
                            "INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID";
                }
                sql += " WHERE SdTransactions_1.Cancel_TransactionID IS NULL" +
                            " AND SdTransactions_1." + IDFieldName + " IS NOT NULL";

                // The alias is SdTransactions_1 unless conferences are excluded without onlyAccom,
                // which is the extras pass. It then becomes R, the reservation alias, and the
                // complimentary exclusion is added as well.
                string lProductsCond = getSelectedParametersString(onlyAccom || !pExcludeConferences ? "SdTransactions_1" : "R");
                // getSelectedParametersString always returns at least " AND …ProductID IS NULL",
                // so this branch runs on every call.
                if (!string.IsNullOrEmpty(lProductsCond.Trim()))
                {
                    // Drops the leading " AND" so the condition can be ORed inside the reservation
                    // subquery. Example: " AND (R.ProductID = 5)" becomes " (R.ProductID = 5)".
                    lProductsCond = lProductsCond.Substring(4, lProductsCond.Length - 4);
                    // Transactions without a reservation always pass. A transaction with a
                    // reservation passes when that reservation is returned by the subquery, which
                    // looks at conference flags, payment and expense columns, and the product
                    // condition.
                    sql += " AND (SdTransactions_1.ReservationID IS NULL OR (SdTransactions_1.ReservationID IS NOT NULL AND SdTransactions_1.ReservationID IN " +
                            "(SELECT R.ReservationID FROM SdReservations R WITH (NOLOCK) WHERE R.IsConference=" + DatabaseHandler.SQLBoolean(true) +
                            " OR " +
                            " (R.ReservationID = SdTransactions_1.ReservationID AND SdTransactions_1.ProductID IS NULL OR " +
                            "SdTransactions_1.PaymentTypeID IS NOT NULL OR SdTransactions_1.ExpenseTypeID IS NOT NULL) OR " +
                            lProductsCond + ")))";
                }

                if (IDFieldName.ToLower() == "productid")
                {
                    // For accommodation, the product condition is also applied to the outer
                    // transaction itself. " AND" plus the stripped condition gives " AND
                    // (…ProductID = 5 OR …)".
                    if (onlyAccom)
                    {
                        sql += " AND (SdlProductTypes.ProductTypeType = " + ((int)SdlUtils.Enums.ProductTypeTypes.ProductType_Normal).ToString() + ")";
                        if (!string.IsNullOrEmpty(lProductsCond.Trim()))
                        {
                            sql += " AND" + lProductsCond;
                        }
                    }
                    else if (onlyExstra)
                    {
                        sql += " AND (SdlProductTypes.ProductTypeType = " + ((int)SdlUtils.Enums.ProductTypeTypes.ProductType_Extra).ToString() +")";
                    }
                    else if (!pExcludeConferences)
                    {
                        sql += " AND (SdlProductTypes.ProductTypeType = " + ((int)SdlUtils.Enums.ProductTypeTypes.ProductType_Conference).ToString() + ")";
                        if (!string.IsNullOrEmpty(lProductsCond.Trim()))
                        {
                            sql += " AND" + lProductsCond;
                        }
                    }
                }

                // The refund set is the four listed enum values plus every expense type flagged
                // ShowRefund. The non-refund branch excludes exactly that set, so the two sections
                // split the expense rows between them.
                if (IDFieldName.ToLower() == "expensetypeid")
                {
                    if (pIsRefunds == true)
                    {
                        sql += " AND ((SdTransactions_1.ExpenseTypeID = " +
                            ((int)SdlUtils.Enums.ExpenseTypeTypes.Refund_Levy).ToString() + ") OR (SdTransactions_1.ExpenseTypeID = " +
                            ((int)SdlUtils.Enums.ExpenseTypeTypes.Refund_Payment).ToString() + ") OR (SdTransactions_1.ExpenseTypeID = " +
                            ((int)SdlUtils.Enums.ExpenseTypeTypes.Payment_Refund).ToString() + ") OR (SdTransactions_1.ExpenseTypeID = " +
                            ((int)SdlUtils.Enums.ExpenseTypeTypes.Levy_Refund).ToString() +
                            ") OR (SdTransactions_1.ExpenseTypeID IN (SELECT SdlExpenseTypes.ExpenseTypeID FROM SdlExpenseTypes WITH (NOLOCK) WHERE ShowRefund=" +
                            DatabaseHandler.SQLBoolean(true) + ")))";
                    }
                    else
                    {
                        sql += " AND ((SdTransactions_1.ExpenseTypeID <> " + ((int)SdlUtils.Enums.ExpenseTypeTypes.Refund_Levy).ToString() +
                            ") AND (SdTransactions_1.ExpenseTypeID <> " + ((int)SdlUtils.Enums.ExpenseTypeTypes.Refund_Payment).ToString() +
                            ") AND (SdTransactions_1.ExpenseTypeID <> " + ((int)SdlUtils.Enums.ExpenseTypeTypes.Payment_Refund).ToString() +
                            ") AND (SdTransactions_1.ExpenseTypeID <> " + ((int)SdlUtils.Enums.ExpenseTypeTypes.Levy_Refund).ToString() +
                            ") AND (SdTransactions_1.ExpenseTypeID NOT IN (SELECT SdlExpenseTypes.ExpenseTypeID FROM SdlExpenseTypes WITH (NOLOCK) WHERE ShowRefund=" +
                            DatabaseHandler.SQLBoolean(true) + ")))";
                    }
                }

                if (IDFieldName.ToLower() == "productid" && !pIsByProduct)
                {
                    sql += " GROUP BY SdlProducts.ProductTypeID ORDER BY SdlProducts.ProductTypeID";
                }
                else
                {
                    sql += " GROUP BY SdTransactions_1." + IDFieldName + " ORDER BY SdTransactions_1." + IDFieldName;
                }


                // The last-month and last-year bounds shift both the start and the end, and the
                // end keeps its 23:59:59 time. Example: an end on the 31st shifted into a 30-day
                // month becomes the 30th at 23:59:59.
                List<DBParam> lParamList = new List<DBParam>();
                DBParam lParam;

                lParam = new DBParam();
                lParam.Name = "@PeriodStart";
                lParam.DBType = DbType.DateTime;
                lParam.Value = mStartDate;
                lParamList.Add(lParam);

                lParam = new DBParam();
                lParam.Name = "@PeriodEnd";
                lParam.DBType = DbType.DateTime;
                lParam.Value = mEndDate;
                lParamList.Add(lParam);

                lParam = new DBParam();
                lParam.Name = "@LastMonthStart";
                lParam.DBType = DbType.DateTime;
                lParam.Value = mStartDate.AddMonths(-1);
                lParamList.Add(lParam);

                lParam = new DBParam();
                lParam.Name = "@LastMonthEnd";
                lParam.DBType = DbType.DateTime;
                lParam.Value = mEndDate.AddMonths(-1);
                lParamList.Add(lParam);

                lParam = new DBParam();
                lParam.Name = "@LastYearStart";
                lParam.DBType = DbType.DateTime;
                lParam.Value = mStartDate.AddYears(-1);
                lParamList.Add(lParam);

                lParam = new DBParam();
                lParam.Name = "@LastYearEnd";
                lParam.DBType = DbType.DateTime;
                lParam.Value = mEndDate.AddYears(-1);
                lParamList.Add(lParam);

                DataSet lResult = HelperClass.GetDataSet2(sql, lParamList);
                foreach (DataRow Row in HelperClass.GetDataSetTable(lResult).Rows)
                {
                    // This comparison is case-sensitive, unlike the ToLower checks that build the
                    // SQL, so only the exact "ProductID" spelling takes this branch.
                    if (IDFieldName == "ProductID")
                    {
                        lTempKey = SBase.Utils.SQLObjectGetId(Row[0]);
                        period = SBase.Utils.SQLObjectGetDecimal(Row[1]);
                        lastMonth = SBase.Utils.SQLObjectGetDecimal(Row[2]);
                        lastYear = SBase.Utils.SQLObjectGetDecimal(Row[3]);


                        // In the accommodation pass, every product row is written and added to the
                        // totals. In the other passes, rows whose three amounts all round to zero
                        // are skipped and not counted.
                        if (!mayNotShow(period, lastMonth, lastYear) || onlyAccom)
                        {
                            mRow += 1;
                            mExcelView.setCellValue(mRow, 1, SdhProducts.GetProductName(lTempKey) + " - " + SdhProducts.GetProductDescription(lTempKey));
                            mExcelView.setCellValue(mRow, 2, period);
                            mExcelView.setCellValue(mRow, 3, lastMonth);
                            mExcelView.setCellValue(mRow, 4, lastYear);

                            totalPeriod += period;
                            totalLastMonth += lastMonth;
                            totalLastYear += lastYear;
                        }


                    }
                    else
                    {
                        lTempKey = SBase.Utils.SQLObjectGetId(Row[0]);
                        period = SBase.Utils.SQLObjectGetDecimal(Row[1]);
                        lastMonth = SBase.Utils.SQLObjectGetDecimal(Row[2]);
                        lastYear = SBase.Utils.SQLObjectGetDecimal(Row[3]);

                        // Rows are skipped by the same rounding check, so a key with 0.004 in all
                        // three windows is left out entirely.
                        if (!mayNotShow(period, lastMonth, lastYear))
                        {
                            mRow += 1;
                            if (IDFieldName == "LevyID")
                            {
                                mExcelView.setCellValue(mRow, 1, SdlCache.GetLevyName(lTempKey) + " - " + SdhLevies.GetLevyDescription(lTempKey));
                            }
                            else
                            {
                                if (IDFieldName == "ExpenseTypeID")
                                {
                                    mExcelView.setCellValue(mRow, 1, SdlCache.GetExpenseTypeName(lTempKey) + " - " + SdlCache.GetExpenseTypeDescription(lTempKey));
                                }
                                else
                                {
                                    if (IDFieldName == "PaymentTypeID")
                                    {
                                        mExcelView.setCellValue(mRow, 1, SdlPaymentTypes.GetPaymentTypeName(lTempKey) + " - " + SdlPaymentTypes.GetPaymentTypeDescription(lTempKey));
                                    }
                                    else
                                    {
                                        // An unrecognised ID field still gets a row, with an empty
                                        // label.
                                        mExcelView.setCellValue(mRow, 1, "");
                                    }
                                }
                            }
                            mExcelView.setCellValue(mRow, 2, period);
                            mExcelView.setCellValue(mRow, 3, lastMonth);
                            mExcelView.setCellValue(mRow, 4, lastYear);

                            totalPeriod += period;
                            totalLastMonth += lastMonth;
                            totalLastYear += lastYear;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Rethrows the error with the same message and keeps the original exception as the
                // inner exception.
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Builds an SQL fragment from the IDs of active cached products that are selected and
        /// whose loaded type is normal or conference. Example with alias "R", products 5 and 9 and
        /// complimentary excluded: " AND (R.ProductID = 5 OR R.ProductID = 9) AND
        /// R.ReservationTypeID &lt;&gt;" followed by the complimentary value.
        /// </summary>
        private string getSelectedParametersString(string pTableAlias)
        {
            List<SdhProductType> lProds = mSelectedProductTypes;
            bool lChkcbCompRooms = mReportParams.InclComplimentaryTypes;

            string result = "";
            // An empty alias gives bare column names, because the dot is added only when the alias
            // is not empty.
            pTableAlias = pTableAlias.Trim();


            if (!string.IsNullOrEmpty(pTableAlias))
            {
                pTableAlias += ".";
            }

            if (lProds.Count > 0)
            {
                SdhProductType lBrameviaPT = null;

                //select all the selected products
                foreach (SdhProduct P in SdlCache.Products)
                {
                    if (!P.IsActive)
                    {
                        continue;
                    }

                    // Products whose type is not in mProductTypes get null here and are skipped,
                    // so inactive and extra-type products never appear in the list.
                    lBrameviaPT = mProductTypes.FirstOrDefault(PT => PT.ProductTypeID == P.ProductTypeID);

                    //normal product types and conference product types that match restrictions
                    if (lBrameviaPT != null && (lBrameviaPT.ProductTypeType == SdlUtils.Enums.ProductTypeTypes.ProductType_Normal || lBrameviaPT.ProductTypeType == SdlUtils.Enums.ProductTypeTypes.ProductType_Conference)
                        && (mIncludeConf || !lBrameviaPT.IsConferenceRoom)
                        && lProds.Any(pt => pt.ProductTypeID == P.ProductTypeID))
                    {
                        result = result + pTableAlias + "ProductID = " + P.ProductID + " OR ";
                    }
                }
            }

            if (!string.IsNullOrEmpty(result.Trim()))
            {
                // Removes the trailing " OR " (4 characters) that the loop leaves after the last
                // product.
                result = result.Substring(0, result.Length - 4);
                result = " AND (" + result + ")";
            }
            else
            {
                // When no product matches, the fragment still restricts the query, but only to
                // rows without a product.
                result = " AND " + pTableAlias + "ProductID IS NULL";
            }

            // The complimentary exclusion is added only for the reservation alias, because
            // transaction rows are filtered through the reservation subquery instead.
            if (!lChkcbCompRooms && !pTableAlias.Contains("SdTransactions"))
            {
                result = result + " AND " + pTableAlias + "ReservationTypeID <>" + ((int)SdlUtils.Enums.ReservationTypes.Complimentary).ToString();
            }

            return result;
        }

        /// <summary>
        /// Reports true when all three amounts round to 0.00 at two places. Example: 0.004, 0 and 0
        /// are hidden, while 0.006 in any one column keeps the row.
        /// </summary>
        private bool mayNotShow(decimal pPeriod, decimal pLastMonth, decimal pLastYear)
        {
            if (decimal.Round(pPeriod, 2) == 0 && decimal.Round(pLastMonth, 2) == 0 && decimal.Round(pLastYear, 2) == 0)
            {
                return true;
            }

            return false;
        }
        #endregion
    }
}
