/*
 * Builds a month-by-month income comparison spreadsheet and converts it into a Report.
 * IncomeCompProductTypeMonthlyReport stores the parameters and resolves the selected product
 * types. getIncomeComparisonByCategoriesMonthly then fills one column per month. For each month it
 * calls getIncomeComparisonMonthly for the charge, levy, expense, refund and payment sections, and
 * the getTotal* helpers for room and bed counts, which query reservations one day at a time. These
 * methods share state through fields: the current month window, the row and column cursors and
 * mIsLastCol. Each month's window must therefore be set before its queries run. Rows that stay
 * empty across all months are collected in a named range and cleared before conversion.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using ClosedXML.Excel;
using DatabaseHandlers;
using SBase;
using SdlUtils;
using SdlUtils.Structs;
//using SdlUtils.Classes;

namespace TorteBex.Revenue
{
    /// <summary>
    /// One instance builds one report. Every call to IncomeCompProductTypeMonthlyReport resets the
    /// fields that the helpers read, so the helpers are only meaningful while that call is running.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("A853B7DA-A112-4D96-8CEB-6D1626C14CBE")]
	public class IncomeCompProductTypeMonthly
	{
        /// <summary>
        /// Report options passed in by the caller. StartDate and EndDate are normalised when
        /// stored: StartDate to midnight, EndDate to the last second of its day. ProductTypes lists
        /// the type IDs to report on. The three Incl flags control which types are selected and
        /// which statistics rows appear. ShowAmountsVatIncl picks between the gross Amount sum and
        /// Amount minus Tax1.
        /// </summary>
        public struct ReportParams
        {
            public DateTime StartDate;
            public DateTime EndDate;
            public bool InclComplimentaryTypes;
            public bool InclGhostRooms;
            public bool InclHourlyRooms;
            public bool ShowAmountsVatIncl;
            public List<TypeStruct> ProductTypes;
        }

        #region Variables
        /// <summary>
        /// Copy of the caller's parameters with the normalised dates. Every helper reads its flags
        /// from here rather than from the argument.
        /// </summary>
        private ReportParams mReportParams;
        /// <summary>
        /// Read by getSelectedParametersString, where true lets conference-room products into the
        /// product filter. The main method sets it to true before any query runs.
        /// </summary>
        private bool mIncludeConf = true;
        /// <summary>
        /// Workbook wrapper that every write goes through. It is created fresh for each report in
        /// IncomeCompProductTypeMonthlyReport.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Shared cursors. mRow is moved by the section writers and getNextRow. mCol is the column
        /// of the month being filled, starting at 2 and advancing once per month.
        /// </summary>
        private int mCol, mRow;
        
        /// <summary>
        /// Copies of the report dates. getIncomeComparisonByCategoriesMonthly truncates them to the
        /// first of their months before counting months.
        /// </summary>
        private DateTime mStartDate;
        private DateTime mEndDate;

        /// <summary>
        /// First day of the first month. Month headers are derived from it as
        /// mStartMonth.AddMonths(i).
        /// </summary>
        private DateTime mStartMonth;
        /// <summary>
        /// Two days before the month after mEndDate. Only its Month is read, and only when start
        /// and end fall in the same year.
        /// </summary>
        private DateTime mEndMonth;
        /// <summary>
        /// Number of month columns. getIncomeComparisonMonthly adds 2 to it to locate the Total
        /// column.
        /// </summary>
        private int mMonths;

        /// <summary>
        /// Window of the month currently being filled. Start is midnight on the first; end is one
        /// second past the next month's start. The reservation helpers and
        /// getIncomeComparisonMonthly read it, so it must be set before they are called for a
        /// month.
        /// </summary>
        private DateTime mSelectedStartMonth;
        private DateTime mSelectedEndMonth;
        /// <summary>
        /// True while the final month column is being written. Section writers then add the "Total
        /// ..." labels and currency formats, and the detail writers decide which rows go into the
        /// delete range.
        /// </summary>
        private bool mIsLastCol;

        /// <summary>
        /// All room product types, used to look up a type's flags by ID. mSelectedProductTypes is
        /// the subset chosen by the parameters and filters.
        /// </summary>
        private List<SdhProductType> mProductTypes;
        private List<SdhProductType> mSelectedProductTypes;

        #endregion

        /// <summary>
        /// Key/amount pairs read from the grouped transaction query: per product here, per product
        /// type in HasProductTypeAmounts, and per levy, expense or payment type in HasTypeAmounts.
        /// They are structs, so adding one reused instance to a list stores a separate copy each
        /// time.
        /// </summary>
        public struct HasProductAmounts
        {
            public int ProdID;
            public decimal Amount;
        }

        public struct HasProductTypeAmounts
        {
            public int ProdTypeID;
            public decimal Amount;
        }

        public struct HasTypeAmounts
        {
            public int TypesID;
            public decimal Amount;
        }

        #region Ctor

        public IncomeCompProductTypeMonthly()
        {

        }
        #endregion

        /// <summary>
        /// Workbook-scoped named range that collects rows to clear. getIncomeComparisonMonthly adds
        /// to it and the main method clears its content at the end, so both must use this same
        /// name.
        /// </summary>
        private string ROWS_TO_DELETE_RANGE
        {
            get
            {
                return "RowsToDelete";
            }
        }

        /// <summary>
        /// Set once any row is added to the delete range. It stops RemoveNamedRangeContent from
        /// being called for a range that was never created.
        /// </summary>
        private bool mHasRowsToDelete = false;

        #region Main
        /// <summary>
        /// Entry point. It stores the parameters, selects product types, writes the sub-header
        /// text, builds the sheet and converts it. Field setup must come first: the selection and
        /// the sub-header dates read mReportParams and mStartDate/mEndDate.
        /// </summary>
        public Report IncomeCompProductTypeMonthlyReport(ReportParams pParams)
        {
            this.mReportParams = pParams;
            this.mReportParams.StartDate = pParams.StartDate.Date;
            // Moves EndDate to the last second of its day, e.g. 15 Mar 2011 becomes 15 Mar 2011
            // 23:59:59, so the whole end day falls inside the range.
            this.mReportParams.EndDate = pParams.EndDate.Date.AddDays(1).AddSeconds(-1);

            this.mProductTypes = IncomeCompProduct.GetAllRoomProductTypes();
            // Must follow the mReportParams assignment, because the selection reads ProductTypes
            // and the ghost and hourly flags from it.
            this.mSelectedProductTypes = getSelectedProductTypes(this.mProductTypes);
            this.mIncludeConf = true; // All types of product types

            this.mStartDate = mReportParams.StartDate;
            this.mEndDate = mReportParams.EndDate;

            List<string> subHeaderDates;
            List<string> subHeaderStrings = new List<string>();

            string reportName = "Income Comparison by Categories Monthly";
            subHeaderStrings.Add("Income Comparison by Categories Monthly");
            subHeaderStrings.Add("This report generates a list of all the charges, levies, expenses and payments connected to the products and are grouped together by product type.");
            subHeaderStrings.Add("Statistics such as number of room reservations, number of available beds and room occupancy % are generated for each month selected.");

            getSubHeaderDates(out subHeaderDates);

            mExcelView = new ClosedXML(reportName);
            mCol = 1;
            mRow = 1;

            //IncomeComparisonByCategoriesMonthlyReport
            getIncomeComparisonByCategoriesMonthly();

            // Row clearing waits until every month is written. Whether a row is empty is only
            // known once the Total column holds all months.
            if (mHasRowsToDelete)
            {
                mExcelView.RemoveNamedRangeContent(ROWS_TO_DELETE_RANGE, XLScope.Workbook);
            }

            return ReportConverter.Converter.ConvertFromExcel(mExcelView, reportName, subHeaderDates, subHeaderStrings,
                mReportParams.StartDate, mReportParams.EndDate, true);
        }

        #endregion

        #region Helpers
        /// <summary>
        /// Builds the single date line under the title. A range inside one month gives "Generated
        /// for 03/2011"; otherwise both ends are shown, e.g. "Generated for 01/2011 to 03/2011".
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
        /// Keeps the types from pAllProductTypes whose ProductTypeID appears in the requested list.
        /// Ghost types are dropped unless InclGhostRooms is set, and types that are not 24-hour are
        /// dropped unless InclHourlyRooms is set. A null list on either side gives an empty result.
        /// A type ID requested twice is added twice, since every inner match adds the type.
        /// </summary>
        private List<SdhProductType> getSelectedProductTypes(List<SdhProductType> pAllProductTypes)
        {
            List<SdhProductType> selectedTypes = new List<SdhProductType>();
            if (this.mReportParams.ProductTypes == null || pAllProductTypes == null) return new List<SdhProductType>();

            for (int i = 0; i < pAllProductTypes.Count; i++)
            {
                if (!this.mReportParams.InclGhostRooms) if (pAllProductTypes[i].IsGhostRoom) continue;
                if (!this.mReportParams.InclHourlyRooms) if (!pAllProductTypes[i].Is24Hours) continue;

                for (int j = 0; j < this.mReportParams.ProductTypes.Count; j++)
                {
                    if (pAllProductTypes[i].ProductTypeID == this.mReportParams.ProductTypes[j].TypeID)
                    {
                        selectedTypes.Add(pAllProductTypes[i]);
                    }
                }
            }
            return selectedTypes;
        }

        /// <summary>
        /// Divides by 1 when the denominator is zero or negative, so a month with no sold rooms
        /// shows the numerator itself. For example, 500 over 0 gives 500 rather than an exception.
        /// </summary>
        private decimal getSafeDivisionResult(decimal pNumerator, decimal pDenominator)
        {
            return pNumerator / (pDenominator <= 0 ? 1 : pDenominator);
        }

        /// <summary>
        /// Advances mRow and returns it. In the first month it first inserts a new row below the
        /// cursor, which grows the statistics block and pushes the income rows down. Later months
        /// reuse those rows without inserting, so every month must call this the same number of
        /// times.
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
        #endregion

        /// <summary>
        /// Lays out the whole sheet one month column at a time. Within each month, income and
        /// expense sections are written from headerRow downwards, then the statistics block is
        /// written from row 1. In the first month the statistics rows are inserted above the income
        /// block, and headerRow is then moved below them for the next month. Total-column formulas
        /// are rewritten every month, so the last month's version is the one kept.
        /// </summary>
        private void getIncomeComparisonByCategoriesMonthly()
        {
            // Stays false and is passed as the pIsByProduct argument. The product-based income
            // sections therefore group by product type, not by single product.
            bool isFirstMonth = false;
            int formatRow = 1;
            int headerRow = 2;
            // Columns 2 to 4 get the currency format in setFormats, with row 1 of each set to "0".
            int[] formaterCols = new int[] { 2, 3, 4 };

            decimal salesAcc = 0; ;
            decimal salesCon = 0; ;
            decimal salesEx = 0; ;
            decimal sales = 0; ;
            decimal expenses = 0;

            // Conference income is only listed when MayExecuteApp(128) is true and at least one
            // room product type, whether selected or not, is conference-like.
            bool hasConf = SdlUtils.Devices.MayExecuteApp(128)
                && this.mProductTypes.Any(PT => PT.ProductTypeType == SdlUtils.Enums.ProductTypeTypes.PTConference || PT.IsConference || PT.IsConferenceRoom);

            //formaters and widths
            mExcelView.setColFormat(1, "@");
            // Column 1 holds labels and is forced to text with "@". The amount columns are
            // right-aligned and 16 wide.
            mExcelView.setColAlignment(1, HorizontalAlignment.Left);
            mExcelView.setColAlignment(2, HorizontalAlignment.Right);
            mExcelView.setColAlignment(3, HorizontalAlignment.Right);
            mExcelView.setColAlignment(4, HorizontalAlignment.Right);
            mExcelView.setColAlignment(5, HorizontalAlignment.Right);
            mExcelView.setColWidth(1, 65);
            mExcelView.setColWidth(2, 16);
            mExcelView.setColWidth(3, 16);
            mExcelView.setColWidth(4, 16);

            // setFormats loops up to mRow, so setting mRow to 2 here limits the "0" cell format to
            // row 1.
            mRow = headerRow;

            setFormats(formaterCols);

            // Both ends become the first of their month, so the month count below ignores the day.
            // For example, 15 Jan and 20 Mar count as Jan and Mar.
            mStartDate = new DateTime(mStartDate.Year, mStartDate.Month, 1);
            mEndDate = new DateTime(mEndDate.Year, mEndDate.Month, 1);

            mStartMonth = mStartDate;

            // The reduction of 1 - mEndDate.Day - 1;
            // Is from the calender settings - Start month date always starts at day 1, in case the end month date
            // is set to day 26 an additional month, that is not selected, gets calculated.
            // It also substracts one extra day, because the end day is also included. EG: Start month 01 Jan 2010, End 28 Feb
            mEndMonth = mEndDate.AddMonths(1).AddDays(-mEndDate.Day - 1);

            // Counts whole months between the two firsts. Different years, Nov 2010 to Feb 2011:
            // 12 + (2 - 11) = 3. Same year: the month difference of mEndMonth and mStartMonth. The
            // next step adds one because both end months are included.
            int numMonth = 0;
            if (mStartDate.Year != mEndDate.Year) // if selected date is within different years of each other
            {
                numMonth = ((mEndDate.Year - mStartDate.Year) * 12) + (mEndDate.Month - mStartDate.Month);
            }
            else
            {
                numMonth = mEndMonth.Month - mStartMonth.Month;
            }

            mCol = 2;
            numMonth = numMonth + 1; // Add an extra month diff - EG: diff between month 3 & 6 = 4
            mMonths = numMonth;

            // The months fill columns 2 to numMonth+1, so the Total column is numMonth+2. For 3
            // months that is columns 2, 3 and 4, with Total in column 5. Every SUM below spans
            // column 2 to totalMonthsColumns-1.
            int totalMonthsColumns = numMonth + 2;
            int numDaysInThisMonth = 0;
            int startCol = mCol;

            decimal salesMonthTotal;
            for (int i = 0; i < numMonth; i++)
            {
                mExcelView.setColWidth(mCol, 16);
                mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);

                if (i > 0)
                {
                    // Each month starts one calendar month after the previous one. The end is one
                    // second past the following month's start, e.g. 1 Feb 00:00:00 to 1 Mar
                    // 00:00:01.
                    mSelectedStartMonth = mSelectedStartMonth.AddMonths(1);
                    mSelectedEndMonth = mSelectedStartMonth.AddMonths(1).AddSeconds(1);
                }
                else
                {
                    mSelectedStartMonth = mStartMonth.Date;
                    mSelectedEndMonth = mSelectedStartMonth.AddMonths(1).AddSeconds(1);
                }

                // TimeSpan.Days of a window one second longer than the month is that month's day
                // count, e.g. 31 for January. The day count drives the per-day reservation loops
                // and multiplies the capacity totals.
                numDaysInThisMonth = (mSelectedEndMonth - mSelectedStartMonth).Days;
                if (numDaysInThisMonth <= 0) // month should be at least one day!
                {
                    numDaysInThisMonth = 1;
                }

                // Must be set before the section calls, because getIncomeComparisonMonthly reads
                // it to decide which empty rows to collect.
                mIsLastCol = i == numMonth - 1;
                //
                //comp A - Income
                //

                mRow = headerRow;

                // Room charges: the section label goes on headerRow and getIncomeComparisonMonthly
                // writes one row per product type below it. It leaves mRow on the row after the
                // details, where this month's total is written. Labels and formats are only added
                // in the last month, so that pass overwrites the row completely.
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Charges (Sales) - (Selected by effective date)");
                // Arguments: only accommodation (normal types limited to the selected products),
                // grouped by product type, no refund filter, conferences excluded.
                getIncomeComparisonMonthly("ProductID", "DateEffective", true, isFirstMonth, false, out salesMonthTotal, true);
                if (!mIsLastCol)
                {
                    mExcelView.setCellValue(mRow, mCol, salesMonthTotal);
                    salesAcc = salesMonthTotal;
                }
                else if(mIsLastCol)
                {
                    mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol, salesMonthTotal);
                    salesAcc = salesMonthTotal;
                    mExcelView.setCellValue(mRow, 1, "Total Room income");
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellSumFormula1(mRow, totalMonthsColumns, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalMonthsColumns - 1) + ")");
                }

                mRow++;

                //
                //comB - Income
                //

                if (hasConf)
                {
                    // Conference charges: not accommodation, not extras, conferences not excluded,
                    // so the query keeps conference-type products from the selection. When this
                    // block is skipped, salesCon stays 0 and Total income is room plus extras.
                    getIncomeComparisonMonthly("ProductID", "DateEffective", false, isFirstMonth, false, out salesMonthTotal, false);
                    if (!mIsLastCol)
                    {
                        mExcelView.setCellValue(mRow, mCol, salesMonthTotal);
                        salesCon = salesMonthTotal;
                    }
                    else if (mIsLastCol)
                    {
                        mExcelView.setRowFontBold(mRow);
                        mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                        mExcelView.setCellValue(mRow, mCol, salesMonthTotal);
                        salesCon = salesMonthTotal;
                        mExcelView.setCellValue(mRow, 1, "Total Conference income");
                        mExcelView.setCellSumFormula1(mRow, totalMonthsColumns, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalMonthsColumns - 1) + ")");
                    }
                    mRow++;
                }

                //
                //compC - Income
                //

                getIncomeComparisonMonthly("ProductID", "DateEffective", false, isFirstMonth, false, out salesMonthTotal, true, true);

                // Extra charges use the onlyExstra path, which filters on the extra product-type
                // type without the selected product list.
                if (!mIsLastCol)
                {
                    mExcelView.setCellValue(mRow, mCol, salesMonthTotal);
                    salesEx = salesMonthTotal;
                }
                else if (mIsLastCol)
                {
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, 1, "Total Extra income");
                    mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol, salesMonthTotal);
                    mExcelView.setCellSumFormula1(mRow, totalMonthsColumns, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalMonthsColumns - 1) + ")");

                    salesEx = salesMonthTotal;
                }

                mRow++;

                // Total income is written directly for the month, while the Total column sums the
                // month cells. sales keeps the value for the GP and per-room statistics below.
                mRow++; mExcelView.setRowFontBold(mRow); mExcelView.setCellValue(mRow, 1, "Total income");
                mExcelView.setCellSumFormula1(mRow, totalMonthsColumns, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalMonthsColumns - 1) + ")");
                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol, salesAcc + salesCon + salesEx);
                sales = salesAcc + salesCon + salesEx;

                mRow++;

                //
                //comD - expenses
                //
                mRow++;
                mExcelView.setRowFontBold(mRow); mExcelView.setCellValue(mRow, 1, "Levies - (Selected by effective date)");

                // The four-argument overload groups by levy ID and applies no refund filter.
                // LevyID is not "ProductID", so no product joins or type filters apply.
                getIncomeComparisonMonthly("LevyID", "DateEffective", out salesMonthTotal, false);
                if (!mIsLastCol)
                {
                    mExcelView.setCellValue(mRow, mCol, salesMonthTotal);
                }
                else if (mIsLastCol)
                {
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, 1, "Total levies");
                    mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol, salesMonthTotal);
                    mExcelView.setCellSumFormula1(mRow, totalMonthsColumns, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalMonthsColumns - 1) + ")");
                }

                mRow++;

                //
                //comE - Expenses
                //
                mRow++; mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Expenses");
                // Expense types other than the refund types. The month total is kept in expenses
                // for the GP row.
                getIncomeComparisonMonthly("ExpenseTypeID", "DateEffective", out salesMonthTotal, false);
                if (!mIsLastCol)
                {
                    mExcelView.setCellValue(mRow, mCol, salesMonthTotal);
                }
                else if (mIsLastCol)
                {
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, 1, "Total expenses");
                    mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol, salesMonthTotal);
                    mExcelView.setCellSumFormula1(mRow, totalMonthsColumns, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalMonthsColumns - 1) + ")");
                }
                expenses = salesMonthTotal;

                mRow++;
                //
                //gp - Income - expenses
                //

                mRow++; mExcelView.setRowFontBold(mRow); mExcelView.setCellValue(mRow, 1, "GP (Total income less total expenses)");
                // GP adds sales and expenses without subtracting. The sign of the result therefore
                // depends on how expense amounts are stored in the transactions.
                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol, sales + expenses);
                mExcelView.setCellSumFormula1(mRow, totalMonthsColumns, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalMonthsColumns - 1) + ")");

                mRow++;
                //
                //compF - refunds
                //

                mRow++; mExcelView.setRowFontBold(mRow); mExcelView.setCellValue(mRow, 1, "Refunds");
                // The same expense query with pIsRefunds true, so it lists only the refund expense
                // types.
                getIncomeComparisonMonthly("ExpenseTypeID", "DateEffective", out salesMonthTotal, true);

                if (!mIsLastCol)
                {
                    mExcelView.setCellValue(mRow, mCol, salesMonthTotal);
                }
                else if (mIsLastCol)
                {
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, 1, "Total refunds");
                    mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol, salesMonthTotal);
                    mExcelView.setCellSumFormula1(mRow, totalMonthsColumns, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalMonthsColumns - 1) + ")");
                }

                mRow++;

                //
                //compG - All payments recorded
                //

                mRow++; mExcelView.setRowFontBold(mRow);
                // Payments grouped by payment type, with the date window applied to DateCreated.
                // The label and format are rewritten every month rather than only in the last one.
                mExcelView.setCellValue(mRow, 1, "Payments (Income) recorded - (Selected by capture date)");

                getIncomeComparisonMonthly("PaymentTypeID", "DateCreated", out salesMonthTotal, false);
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Total payments recorded");
                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol, salesMonthTotal);
                mExcelView.setCellSumFormula1(mRow, totalMonthsColumns, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalMonthsColumns - 1) + ")");

                mRow++;
                //
                //compH - Payments recorded and bank payments
                //

                mRow++; mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Payments - by bank date - (Selected by bank date)");

                // The same payments grouped again, this time windowed by BankDate. Payments
                // captured in one month but banked in another move between the two sections.
                getIncomeComparisonMonthly("PaymentTypeID", "BankDate", out salesMonthTotal, false);
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Total payments as they appear in your bank account");
                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol, salesMonthTotal);
                mExcelView.setCellSumFormula1(mRow, totalMonthsColumns, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalMonthsColumns - 1) + ")");

                mRow++;

                // The statistics block starts at row 1. In the first month every row after it is
                // inserted through getNextRow.
                mRow = formatRow;

                // Capacity figures are room-nights and bed-nights for this month: active products
                // of the matching selected types times the day count. For example, 10 rooms in a
                // 31-day month gives 310.
                int totalRooms = 0;
                int totalBeds = 0;
                int totalGhostRooms = 0;
                int totalGhostBeds = 0;
                int totalHourlyRooms = 0;
                int totalHourlyBeds = 0;

                // Calculated based on selected room types
                getTotalRooms(numDaysInThisMonth, out totalRooms, out totalBeds);
                // Calculated based on selected Ghost room types
                getTotalGhostRooms(numDaysInThisMonth, out totalGhostRooms, out totalGhostBeds);
                // Calculated based on selected hourly room types
                getTotalHourlyRooms(numDaysInThisMonth, out totalHourlyRooms, out totalHourlyBeds);

                // Calculated based on selected room types
                int totalBlockedRooms = 0;
                // Occupancy figures come from per-day reservation queries. Each reservation adds
                // one for every day it is in house, so they are also room-nights.
                int totalBlockedBeds = 0;
                int totalSoldRooms = 0;
                int totalSoldBeds = 0;
                int totalUnSoldBeds = 0;
                int totalSoldComplRooms = 0;
                int totalSoldComplBeds = 0;
                int totalSoldGhostRooms = 0;
                int totalSoldGhostBeds = 0;
                int totalSoldHourlyRooms = 0;
                int totalSoldHourlyBeds = 0;

                getTotalBlockedRooms(numDaysInThisMonth, out totalBlockedRooms, out totalBlockedBeds);
                getTotalSoldRooms(numDaysInThisMonth, out totalSoldRooms, out totalSoldBeds, out totalUnSoldBeds);
                getTotalSoldComplimentaryRooms(numDaysInThisMonth, out totalSoldComplRooms, out totalSoldComplBeds);
                getTotalSoldGhostRooms(numDaysInThisMonth, out totalSoldGhostRooms, out totalSoldGhostBeds);
                getTotalSoldHourlyRooms(numDaysInThisMonth, out totalSoldHourlyRooms, out totalSoldHourlyBeds);

                // Row 1 doubles as the column header row. It carries "Statistics" in column 1 and
                // each month's "MMM yyyy" label in that month's column.
                mExcelView.addRowToColumnHeadersRange(mRow);
                mExcelView.setRowFontBold(mRow);
                mExcelView.setRowFormat(mRow, "MMM yyyy");
                mExcelView.setCellValue(mRow, 1, "Statistics");

                mExcelView.setRowFontBold(mRow);
                mExcelView.setRowFormat(mRow, "MMM yyyy");

                //
                // ADD HEADERS
                // 

                printIncomeComparisonByMonthsHeaders(mStartMonth.AddMonths(i).ToString("MMM yyyy"));

                //
                // ADD STATISTICS
                // 

                // NUM OF DAYS

                mCol = startCol;
                // printIncomeComparisonByMonthsHeaders moved mCol on by one, so mCol is reset to
                // this month's column before the numeric rows are written.
                mRow = getNextRow(i == 0);

                mExcelView.setRowFormat(mRow, "");
                mExcelView.setCellValue(mRow, 1, "No. of Days");
                // Takes the year of the start month and the month number of the i-th month, e.g.
                // 28 for February of a non-leap start year.
                mExcelView.setCellValue(mRow, mCol, DateTime.DaysInMonth(mStartDate.Year, mStartDate.AddMonths(i).Month).ToString());
                mExcelView.setCellSumFormula1(mRow, totalMonthsColumns, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalMonthsColumns - 1) + ")");

                // TOTAL ROOMS

                mRow = getNextRow(i == 0);

                mCol = startCol;
                mExcelView.setRowFormat(mRow, "");
                mExcelView.setCellValue(mRow, 1, "Total Rooms");
                // getTotalRooms counts 24-hour ghost types as well, so ghost capacity is
                // subtracted here to show normal rooms only.
                mExcelView.setCellValue(mRow, mCol, totalRooms - totalGhostRooms);
                mExcelView.setCellSumFormula1(mRow, totalMonthsColumns, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalMonthsColumns - 1) + ")");

                // TOTAL GHOST ROOMS

                mRow = getNextRow(i == 0);

                // The ghost row, like the complimentary and hourly rows, only exists when its flag
                // is set. Because the flags are the same for every month, each month moves through
                // the same rows.
                if (this.mReportParams.InclGhostRooms)
                {
                    mCol = startCol;
                    mExcelView.setRowFormat(mRow, "");
                    mExcelView.setCellValue(mRow, 1, "No. of Ghost/House Rooms");
                    mExcelView.setCellValue(mRow, mCol, totalGhostRooms);
                    mExcelView.setCellSumFormula1(mRow, totalMonthsColumns, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalMonthsColumns - 1) + ")");

                    mRow = getNextRow(i == 0);
                }

                // TOTAL BLOCKED ROOMS

                mCol = startCol;
                mExcelView.setRowFormat(mRow, "");
                mExcelView.setCellValue(mRow, 1, "No. of Out of Service Rooms");
                mExcelView.setCellValue(mRow, mCol, totalBlockedRooms);
                mExcelView.setCellSumFormula1(mRow, totalMonthsColumns, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalMonthsColumns - 1) + ")");

                // TOTAL AVAILABLE ROOMS

                mRow = getNextRow(i == 0);

                // Rooms that can be sold: capacity less ghost and out-of-service room-nights. For
                // example, 310 - 0 - 10 = 300. It is the denominator for RevPAR and room
                // occupancy.
                int availableToSell = totalRooms - totalGhostRooms - totalBlockedRooms;

                mCol = startCol;
                mExcelView.setCellValue(mRow, 1, "No. of Accom Rooms Available to Sell");
                mExcelView.setRowFormat(mRow, "");
                mExcelView.setCellValue(mRow, mCol, availableToSell);
                mExcelView.setCellSumFormula1(mRow, totalMonthsColumns, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalMonthsColumns - 1) + ")");

                mRow = getNextRow(i == 0);

                // TOTAL SOLD ROOMS

                mCol = startCol;
                mExcelView.setCellValue(mRow, 1, "No. of Accom Rooms Sold");
                mExcelView.setRowFormat(mRow, "");
                mExcelView.setCellValue(mRow, mCol, totalSoldRooms);
                mExcelView.setCellSumFormula1(mRow, totalMonthsColumns, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalMonthsColumns - 1) + ")");

                mRow = getNextRow(i == 0);

                if (this.mReportParams.InclGhostRooms)
                {
                    // TOTAL SOLD GHOST ROOMS
                    mExcelView.setCellValue(mRow, 1, "No. of Ghost/House Rooms Sold");
                    mExcelView.setRowFormat(mRow, "");
                    mExcelView.setCellValue(mRow, mCol, totalSoldGhostRooms);
                    mExcelView.setCellSumFormula1(mRow, totalMonthsColumns, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalMonthsColumns - 1) + ")");

                    mRow = getNextRow(i == 0);
                }

                if (this.mReportParams.InclComplimentaryTypes)
                {
                    // TOTAL COMPLIMENTARY SOLD ROOMS

                    mCol = startCol;
                    mExcelView.setRowFormat(mRow, "");
                    mExcelView.setCellValue(mRow, 1, "No. of Complimentary Rooms Sold");
                    mExcelView.setCellValue(mRow, mCol, totalSoldComplRooms);
                    mExcelView.setCellSumFormula1(mRow, totalMonthsColumns, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalMonthsColumns - 1) + ")");

                    mRow = getNextRow(i == 0);
                }

                // TOTAL BEDS

                mRow = getNextRow(i == 0);

                mCol = startCol;
                mExcelView.setCellValue(mRow, 1, "Total Beds");
                mExcelView.setRowFormat(mRow, "");
                mExcelView.setCellValue(mRow, mCol, totalBeds);
                mExcelView.setCellSumFormula1(mRow, totalMonthsColumns, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalMonthsColumns - 1) + ")");

                // TOTAL SOLD BEDS

                mRow = getNextRow(i == 0);

                mCol = startCol;
                mExcelView.setCellValue(mRow, 1, "No. of Guests");
                mExcelView.setRowFormat(mRow, "");
                mExcelView.setCellValue(mRow, mCol, totalSoldBeds);
                mExcelView.setCellSumFormula1(mRow, totalMonthsColumns, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalMonthsColumns - 1) + ")");

                mRow = getNextRow(i == 0);

                if (this.mReportParams.InclComplimentaryTypes)
                {
                    // TOTAL COMPLIMENTARY SOLD BEDS

                    mCol = startCol;
                    mExcelView.setRowFormat(mRow, "");
                    mExcelView.setCellValue(mRow, 1, "No. of Complimentary Guests");
                    mExcelView.setCellValue(mRow, mCol, totalSoldComplBeds);
                    mExcelView.setCellSumFormula1(mRow, totalMonthsColumns, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalMonthsColumns - 1) + ")");

                    mRow = getNextRow(i == 0);
                }

                if (this.mReportParams.InclGhostRooms)
                {
                    // TOTAL SOLD GHOST BEDS

                    mCol = startCol;
                    mExcelView.setRowFormat(mRow, "");
                    mExcelView.setCellValue(mRow, 1, "No. of Ghost/House Guests");
                    mExcelView.setCellValue(mRow, mCol, totalSoldGhostBeds);
                    mExcelView.setCellSumFormula1(mRow, totalMonthsColumns, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalMonthsColumns - 1) + ")");

                    mRow = getNextRow(i == 0);
                }

                // TOTAL BEDS IN RESERVATIONS

                mCol = startCol;
                mExcelView.setRowFormat(mRow, "");
                mExcelView.setCellValue(mRow, 1, "No. of Available Beds in Existing Reservations");
                mExcelView.setCellValue(mRow, mCol, totalUnSoldBeds);
                mExcelView.setCellSumFormula1(mRow, totalMonthsColumns, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalMonthsColumns - 1) + ")");

                mRow = getNextRow(i == 0);


                // TOTAL AVAILABLE BEDS
                int availBeds = totalBeds - totalSoldBeds;
                // Available beds start from total bed-nights minus guests in paid reservations.
                // Complimentary and ghost guests are also subtracted when their rows are shown.
                if (this.mReportParams.InclComplimentaryTypes)
                {
                    availBeds -= totalSoldComplBeds;
                }
                if (this.mReportParams.InclGhostRooms)
                {
                    availBeds -= totalSoldGhostBeds;
                }

                mCol = startCol;
                mExcelView.setRowFormat(mRow, "");
                mExcelView.setCellValue(mRow, 1, "No. of Available Beds");
                mExcelView.setCellValue(mRow, mCol, availBeds);
                mExcelView.setCellSumFormula1(mRow, totalMonthsColumns, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalMonthsColumns - 1) + ")");

                mRow = getNextRow(i == 0);

                //
                // CALCULATE RELATIONAL STATISTICS
                // 

                mRow = getNextRow(i == 0);

                // AVERAGE DAILY RATE

                decimal numSoldRoomsTotal = 1;

                // Average room rate is room income over room-nights sold, complimentary included.
                // For example, 9,300 / 62 = 150. In the last month the Total column formula
                // divides the sum of the monthly rates by numMonth, giving a monthly average.
                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                mExcelView.setCellAlignment(mRow, mCol, HorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, 1, "Average Room Rate");

                numSoldRoomsTotal = totalSoldRooms + totalSoldComplRooms;
                if (!mIsLastCol)
                {
                    mExcelView.setCellValue(mRow, mCol, getSafeDivisionResult(salesAcc, numSoldRoomsTotal));

                    mExcelView.setCellSumFormula1(mRow, totalMonthsColumns, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalMonthsColumns - 1) + ")");
                }
                else
                {
                    mExcelView.setCellValue(mRow, mCol, getSafeDivisionResult(salesAcc, numSoldRoomsTotal));

                    mExcelView.setCellSumFormula1(mRow, totalMonthsColumns, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalMonthsColumns - 1) + ")/" + numMonth);
                }

                mRow = getNextRow(i == 0);

                // REVPAR

                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                mExcelView.setCellAlignment(mRow, mCol, HorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, 1, "RevPAR (Income per available room) – Rooms Only");

                // RevPAR uses available room-nights as the denominator, e.g. 9,300 / 300 = 31. If
                // nothing is available, the division falls back to the income itself.
                numSoldRoomsTotal = availableToSell;
                if (!mIsLastCol)
                {
                    mExcelView.setCellValue(mRow, mCol, getSafeDivisionResult(salesAcc, numSoldRoomsTotal));

                    mExcelView.setCellSumFormula1(mRow, totalMonthsColumns, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalMonthsColumns - 1) + ")");
                }
                else
                {
                    mExcelView.setCellValue(mRow, mCol, getSafeDivisionResult(salesAcc, numSoldRoomsTotal));

                    mExcelView.setCellSumFormula1(mRow, totalMonthsColumns, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalMonthsColumns - 1) + ")/" + numMonth);
                }

                mRow = getNextRow(i == 0);

                // REVPAR

                numSoldRoomsTotal = availableToSell;

                // The same denominator applied to total income. This row's Total formula divides
                // by numMonth in every month, not just the last.
                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                mExcelView.setCellAlignment(mRow, mCol, HorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, 1, "RevPAR (Revenue per available room) – All Income");
                mExcelView.setCellValue(mRow, mCol, getSafeDivisionResult(sales, numSoldRoomsTotal));

                mExcelView.setCellSumFormula1(mRow, totalMonthsColumns, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalMonthsColumns - 1) + ")/" + numMonth);

                mRow = getNextRow(i == 0);

                // RevPOR

                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                mExcelView.setCellAlignment(mRow, mCol, HorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, 1, "RevPOR (Revenue per occupied room) – Rooms Only");

                // RevPOR shares the Average Room Rate denominator of sold plus complimentary
                // room-nights. Unlike that row, its Total column is a plain sum in both branches.
                numSoldRoomsTotal = totalSoldRooms + totalSoldComplRooms;
                if (!mIsLastCol)
                {
                    mExcelView.setCellValue(mRow, mCol, getSafeDivisionResult(salesAcc, numSoldRoomsTotal));

                    mExcelView.setCellSumFormula1(mRow, totalMonthsColumns, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalMonthsColumns - 1) + ")");
                }
                else
                {
                    mExcelView.setCellValue(mRow, mCol, getSafeDivisionResult(salesAcc, numSoldRoomsTotal));

                    mExcelView.setCellSumFormula1(mRow, totalMonthsColumns, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalMonthsColumns - 1) + ")");
                }
                mRow = getNextRow(i == 0);

                // RevPOR

                numSoldRoomsTotal = (totalSoldRooms + totalSoldComplRooms);

                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                mExcelView.setCellAlignment(mRow, mCol, HorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, 1, "RevPOR (Revenue per occupied room) – All Income");
                mExcelView.setCellValue(mRow, mCol, getSafeDivisionResult(sales, numSoldRoomsTotal));

                mExcelView.setCellSumFormula1(mRow, totalMonthsColumns, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalMonthsColumns - 1) + ")");

                mRow = getNextRow(i == 0);

                // Income Pax

                numSoldRoomsTotal = totalSoldBeds;
                // The guest denominator adds complimentary and ghost guests only when those rows
                // are included. It is recomputed below for the all-income variant.
                if (this.mReportParams.InclComplimentaryTypes)
                {
                    numSoldRoomsTotal += totalSoldComplBeds;
                }
                if (this.mReportParams.InclGhostRooms)
                {
                    numSoldRoomsTotal += totalSoldGhostBeds;
                }

                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                mExcelView.setCellAlignment(mRow, mCol, HorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, 1, "Income Per Guest – Rooms Only");

                if (!mIsLastCol)
                {
                    mExcelView.setCellValue(mRow, mCol, getSafeDivisionResult(salesAcc, numSoldRoomsTotal));

                    mExcelView.setCellSumFormula1(mRow, totalMonthsColumns, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalMonthsColumns - 1) + ")");
                }
                else
                {
                    mExcelView.setCellValue(mRow, mCol, getSafeDivisionResult(salesAcc, numSoldRoomsTotal));

                    mExcelView.setCellSumFormula1(mRow, totalMonthsColumns, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalMonthsColumns - 1) + ")");
                }

                mRow = getNextRow(i == 0);

                numSoldRoomsTotal = totalSoldBeds;
                if (this.mReportParams.InclComplimentaryTypes)
                {
                    numSoldRoomsTotal += totalSoldComplBeds;
                }
                if (this.mReportParams.InclGhostRooms)
                {
                    numSoldRoomsTotal += totalSoldGhostBeds;
                }

                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                mExcelView.setCellAlignment(mRow, mCol, HorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, 1, "Income Per Guest – All Income");
                mExcelView.setCellValue(mRow, mCol, getSafeDivisionResult(sales, numSoldRoomsTotal));

                mExcelView.setCellSumFormula1(mRow, totalMonthsColumns, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalMonthsColumns - 1) + ")");

                mRow = getNextRow(i == 0);

                // Occupancy %

                mExcelView.setRowFormatText(mRow);
                mExcelView.setCellValue(mRow, 1, "Room Occupancy %");
                // Room occupancy is written as text. Sold plus complimentary room-nights over
                // available room-nights times 100, e.g. 62 / 310 gives 20 followed by "%". The row
                // has no Total formula.
                numSoldRoomsTotal = totalSoldRooms + totalSoldComplRooms;
                availableToSell = totalRooms - totalGhostRooms - totalBlockedRooms;
                mExcelView.setCellValue(mRow, mCol, string.Format("{0}%",
                    Math.Round((getSafeDivisionResult(numSoldRoomsTotal, availableToSell) * 100), 2)));

                mRow = getNextRow(i == 0);

                mExcelView.setRowFormatText(mRow);
                mExcelView.setCellValue(mRow, 1, "Bed Occupancy %");
                // Bed occupancy uses only guests in paid, non-complimentary reservations over
                // total bed-nights, rounded to two places.
                mExcelView.setCellValue(mRow, mCol, string.Format("{0}%", Math.Round(getSafeDivisionResult(totalSoldBeds, totalBeds) * 100, 2)));

                mRow = getNextRow(i == 0);

                //
                // calculate stats for hourly products
                //
                mRow = getNextRow(i == 0);

                if (this.mReportParams.InclHourlyRooms)
                {
                    // Hourly rows need the flag and at least one non-24-hour type among all room
                    // types, selected or not. That condition does not change between months, so
                    // the row count stays the same.
                    bool includeHourlyStats = this.mProductTypes.Any(PT => !PT.Is24Hours);

                    if (includeHourlyStats)
                    {
                        mExcelView.setRowFormat(mRow, "");
                        mExcelView.setCellValue(mRow, 1, "No. of Hourly Rooms");
                        mExcelView.setCellValue(mRow, mCol, totalHourlyRooms);
                        mExcelView.setCellSumFormula1(mRow, totalMonthsColumns, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalMonthsColumns - 1) + ")");

                        mRow = getNextRow(i == 0);

                        mExcelView.setRowFormat(mRow, "");
                        mExcelView.setCellValue(mRow, 1, "No. of Hourly Reservations");
                        mExcelView.setCellValue(mRow, mCol, totalSoldHourlyRooms);
                        mExcelView.setCellSumFormula1(mRow, totalMonthsColumns, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalMonthsColumns - 1) + ")");

                        mRow = getNextRow(i == 0);

                        mExcelView.setRowFormat(mRow, "");
                        mExcelView.setCellValue(mRow, 1, "No. of Hourly Guests");
                        mExcelView.setCellValue(mRow, mCol, totalSoldHourlyBeds);
                        mExcelView.setCellSumFormula1(mRow, totalMonthsColumns, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalMonthsColumns - 1) + ")");

                        mRow = getNextRow(i == 0);
                    }
                }

                // Moves to the next month column. headerRow becomes the row under the statistics
                // block, which in the first month is where the inserted rows pushed the income
                // block.
                mRow++;
                mCol++;
                startCol = mCol;

                headerRow = mRow;
            }
            // After the loop mCol is one past the last month, i.e. the Total column, so it is
            // labelled on the header row.
            mExcelView.setRowFontBold(formatRow);
            mExcelView.setColWidth(mCol, 16);
            mExcelView.setCellValue(formatRow, mCol, "Total");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
        }

        /// <summary>
        /// Gives each listed column the currency format, then overrides rows 1 to mRow-1 of those
        /// columns with "0". The call happens while mRow is 2, so only row 1 is overridden.
        /// </summary>
        private void setFormats(int[] pCols)
        {
            foreach (int iCol in pCols)
            {
                mExcelView.setColFormat(iCol, mExcelView.getCurrencyFormat());
            }

            for (int iRow = 1; iRow < mRow; iRow++)
            {
                foreach (int iCol in pCols)
                {
                    mExcelView.setCellFormat(iRow, iCol, "0");
                }
            }
        }

        /// <summary>
        /// Writes the month label at the current row and column and advances mCol by one. The
        /// caller resets mCol afterwards.
        /// </summary>
        private void printIncomeComparisonByMonthsHeaders(string pSourceHeader)
        {
            int tmpCol = mCol;
            mCol = tmpCol;
            mExcelView.setCellValue(mRow, mCol++, pSourceHeader.ToString());
            tmpCol = mCol;

        }

        /// <summary>
        /// Capacity of normal rooms: for each selected type that is active, 24-hour, not conference
        /// and of normal type, it counts active cached products of that type and adds MaxPax per
        /// product. Both totals are then multiplied by the day count. Ghost types meeting these
        /// tests are included, which is why the caller subtracts ghost capacity.
        /// </summary>
        private void getTotalRooms(int pDaysInMonth, out int outTotalRooms, out int outTotalBeds)
        {
            outTotalRooms = 0;
            outTotalBeds = 0;

            var pSelList = mSelectedProductTypes.ToList();
            if (pSelList == null || SdlCache.Products == null) return;

            foreach (SdhProductType SelPT in pSelList)
            {
                if (SelPT.IsActive && SelPT.Is24Hours && !SelPT.IsConferenceRoom && !SelPT.IsConference && SelPT.ProductTypeType == SdlUtils.Enums.ProductTypeTypes.PTNormal)
                {
                    foreach (SdhProduct P in SdlCache.Products)
                    {
                        if (P.IsActive && SelPT.ProductTypeID == P.ProductTypeID)
                        {
                            outTotalRooms += 1;
                            outTotalBeds += SelPT.MaxPax;
                        }
                    }
                }
            }

            //Roomcount by Days
            outTotalRooms = outTotalRooms * pDaysInMonth;
            //Bedcount by Days
            outTotalBeds = outTotalBeds * pDaysInMonth;
        }

        /// <summary>
        /// Same counting as getTotalRooms, but for ghost types. The condition reduces to
        /// IsGhostRoom, so both 24-hour and hourly ghost types count.
        /// </summary>
        private void getTotalGhostRooms(int pDaysInMonth, out int outTotalRooms, out int outTotalBeds)
        {
            outTotalRooms = 0;
            outTotalBeds = 0;

            var pSelList = mSelectedProductTypes.ToList();
            if (pSelList == null || SdlCache.Products == null) return;

            foreach (SdhProductType SelPT in pSelList)
            {
                if (SelPT.IsActive)
                {
                    if (!SelPT.IsConferenceRoom && !SelPT.IsConference)
                    {
                        if (SelPT.IsGhostRoom || (SelPT.IsGhostRoom && !SelPT.Is24Hours))
                        {
                            if (SelPT.ProductTypeType == SdlUtils.Enums.ProductTypeTypes.PTNormal)
                            {
                                foreach (SdhProduct P in SdlCache.Products)
                                {
                                    if (P.IsActive && SelPT.ProductTypeID == P.ProductTypeID)
                                    {
                                        outTotalRooms += 1;
                                        outTotalBeds += SelPT.MaxPax;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            //Roomcount by Days
            outTotalRooms = outTotalRooms * pDaysInMonth;
            //Bedscount by Days
            outTotalBeds = outTotalBeds * pDaysInMonth;
        }

        /// <summary>
        /// Capacity of hourly rooms: active, non-conference, non-ghost types that are not 24-hour.
        /// It is multiplied by the day count like the others.
        /// </summary>
        private void getTotalHourlyRooms(int pDaysInMonth, out int outTotalHourlyRooms, out int outTotalHourlyBeds)
        {
            outTotalHourlyRooms = 0;
            outTotalHourlyBeds = 0;

            var pSelList = mSelectedProductTypes.ToList();
            if (pSelList == null || SdlCache.Products == null) return;

            foreach (SdhProductType SelPT in pSelList)
            {
                if (SelPT.IsActive)
                {
                    if (!SelPT.IsConferenceRoom && !SelPT.IsConference && !SelPT.IsGhostRoom && !SelPT.Is24Hours)
                    {
                        if (SelPT.ProductTypeType == SdlUtils.Enums.ProductTypeTypes.PTNormal)
                        {
                            foreach (SdhProduct P in SdlCache.Products)
                            {
                                if (P.IsActive && SelPT.ProductTypeID == P.ProductTypeID)
                                {
                                    outTotalHourlyRooms += 1;
                                    outTotalHourlyBeds += SelPT.MaxPax;
                                }
                            }
                        }
                    }
                }
            }

            //Roomcount by Days
            outTotalHourlyRooms = outTotalHourlyRooms * pDaysInMonth;
            outTotalHourlyBeds = outTotalHourlyBeds * pDaysInMonth;
        }

        /// <summary>
        /// Counts out-of-service room-nights. The query runs once per day of the month and keeps
        /// reservations with Block status that arrive on or before the day and depart after it. A
        /// block covering 3 nights inside the month adds 3. The selected type IDs are inlined into
        /// the SQL, and "NULL" makes an empty selection match nothing.
        /// </summary>
        private void getTotalBlockedRooms(int pDaysInMonth, out int outTotalBlockedRooms, out int outTotalBlockedBeds)
        {

            outTotalBlockedRooms = 0;
            outTotalBlockedBeds = 0;
            var selectedIDs = string.Join(",", mSelectedProductTypes.Select(x => x.ProductTypeID)).TrimEnd(',');
            if (string.IsNullOrEmpty(selectedIDs)) selectedIDs = "NULL";

            string Query = "SELECT ProductID FROM SdReservations  WITH (NOLOCK) WHERE " +
                                                " IsActive=" + DatabaseHandler.SQLBoolean(true) +
                                                " AND IsConference=" + DatabaseHandler.SQLBoolean(false) +
                                                " AND NoShow=" + DatabaseHandler.SQLBoolean(false) +
                                                " AND TempStorage=" + DatabaseHandler.SQLBoolean(false) +
                                                " AND DateArrival<=@DateArrival" +
                                                " AND DateDepart>@DateDepart" +
                                                " AND ReservationStatusID=" + ((int)SdlUtils.Enums.ReservationStatusTypes.Block).ToString() +
                                                " AND ProductID IN (SELECT P.ProductID FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductTypeID IN (" + selectedIDs + "))";

            for (int i = 0; i < pDaysInMonth; i++)
            {
                List<DBParam> pDBParams = new List<DBParam>();

                // mSelectedStartMonth must already hold this month's first day; the same SQL text
                // is reused with a new pair of date parameters each day.
                DateTime dateInUse = mSelectedStartMonth.AddDays(i);

                pDBParams.Add(new DBParam { Name = "@DateArrival", DBType = DbType.DateTime, Value = dateInUse });
                pDBParams.Add(new DBParam { Name = "@DateDepart", DBType = DbType.DateTime, Value = dateInUse });


                DataSet ds2 = HelperClass.GetDataSet2(Query, pDBParams);

                var dt2 = HelperClass.GetDataSetTable(ds2);

                foreach (System.Data.DataRow pRow in dt2.Rows)
                {
                    int prodID = SBase.Utils.SQLObjectGetId(pRow[0]);
                    int prodTypeID = SdlCache.GetProductTypeID(prodID);
                    SdhProductType PT = mProductTypes.FirstOrDefault(pt => pt.ProductTypeID == prodTypeID);

                    // Rows are re-checked against the cached type flags. Only selected non-ghost,
                    // 24-hour, normal, non-conference types count, and each adds the type's MaxPax
                    // as blocked beds.
                    if (PT != null && !PT.IsConferenceRoom && !PT.IsConference && PT.ProductTypeType == SdlUtils.Enums.ProductTypeTypes.PTNormal && !PT.IsGhostRoom && PT.Is24Hours)
                    {
                        if(mSelectedProductTypes.Any(pt => pt.ProductTypeID == prodTypeID))
                        {
                            outTotalBlockedRooms += 1;
                            outTotalBlockedBeds += PT.MaxPax;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Paid occupancy per day: active, non-conference reservations that are not no-shows, not
        /// blocks and not complimentary. Each counts one room-night plus its adult and child count
        /// as guests. The spare capacity MaxPax - guests goes to outTotalUnSoldBeds, e.g. MaxPax 4
        /// with 2 guests adds 2.
        /// </summary>
        private void getTotalSoldRooms(int pDaysInMonth, out int outTotalSoldRooms, out int outTotalSoldBeds,out int outTotalUnSoldBeds)
        {
            outTotalSoldRooms = 0;
            outTotalSoldBeds = 0;
            outTotalUnSoldBeds = 0;

            var selectedIDs = string.Join(",", mSelectedProductTypes.Select(x => x.ProductTypeID)).TrimEnd(',');
            if (string.IsNullOrEmpty(selectedIDs)) selectedIDs = "NULL";

            string Query = "SELECT ProductID, (Adults+Child1+Child2+Child3)  FROM SdReservations  WITH (NOLOCK) WHERE " +
                                                " IsActive=" + DatabaseHandler.SQLBoolean(true) +
                                                " AND IsConference=" + DatabaseHandler.SQLBoolean(false) +
                                                " AND NoShow=" + DatabaseHandler.SQLBoolean(false) +
                                                " AND TempStorage=" + DatabaseHandler.SQLBoolean(false) +
                                                " AND DateArrival<=@DateArrival" +
                                                " AND DateDepart>@DateDepart" +
                                                " AND ReservationStatusID <> " + ((int)SdlUtils.Enums.ReservationStatusTypes.Block).ToString() +
                                                " AND ReservationTypeID <> " + ((int)SdlUtils.Enums.ReservationTypes.Complimentary).ToString() +
                                                " AND ProductID IN (SELECT P.ProductID FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductTypeID IN (" + selectedIDs + "))";

            for (int i = 0; i < pDaysInMonth; i++)
            {
                List<DBParam> pDBParams = new List<DBParam>();

                DateTime dateInUse = mSelectedStartMonth.AddDays(i);

                pDBParams.Add(new DBParam { Name = "@DateArrival", DBType = DbType.DateTime, Value = dateInUse });
                pDBParams.Add(new DBParam { Name = "@DateDepart", DBType = DbType.DateTime, Value = dateInUse });

                DataSet ds2 = HelperClass.GetDataSet2(Query, pDBParams);
                var dt2 = HelperClass.GetDataSetTable(ds2);

                foreach (DataRow pRow in dt2.Rows)
                {
                    int prodID = SBase.Utils.SQLObjectGetId(pRow[0]);
                    // When SQLObjectGetId returns -1 for the summed guest column, the guest count
                    // is taken as 0 instead of being converted.
                    int noPax = SBase.Utils.SQLObjectGetId(pRow[1]) != -1 ? Convert.ToInt16(pRow[1]) : 0;
                    int prodTypeID = SdlCache.GetProductTypeID(prodID);
                    SdhProductType PT = mProductTypes.FirstOrDefault(pt => pt.ProductTypeID == prodTypeID);

                    if (PT != null && !PT.IsConferenceRoom && !PT.IsConference && PT.ProductTypeType == SdlUtils.Enums.ProductTypeTypes.PTNormal && !PT.IsGhostRoom && PT.Is24Hours)
                    {
                        if (mSelectedProductTypes.Any(pt => pt.ProductTypeID == prodTypeID))
                        {
                            outTotalSoldRooms += 1;
                            outTotalSoldBeds += noPax;
                            outTotalUnSoldBeds += PT.MaxPax - noPax;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same per-day count as getTotalSoldRooms, restricted to complimentary reservations and
        /// without the unsold-bed figure.
        /// </summary>
        private void getTotalSoldComplimentaryRooms( int pDaysInMonth, out int outTotalSoldComplRooms, out int outTotalSoldComplBeds)
        {
            outTotalSoldComplRooms = 0;
            outTotalSoldComplBeds = 0;

            var selectedIDs = string.Join(",", mSelectedProductTypes.Select(x => x.ProductTypeID)).TrimEnd(',');
            if (string.IsNullOrEmpty(selectedIDs)) selectedIDs = "NULL";

            string Query = "SELECT ProductID, (Adults+Child1+Child2+Child3)  FROM SdReservations  WITH (NOLOCK) WHERE " +
                                                " IsActive=" + DatabaseHandler.SQLBoolean(true) +
                                                " AND IsConference=" + DatabaseHandler.SQLBoolean(false) +
                                                " AND NoShow=" + DatabaseHandler.SQLBoolean(false) +
                                                " AND TempStorage=" + DatabaseHandler.SQLBoolean(false) +
                                                " AND DateArrival<=@DateArrival" +
                                                " AND DateDepart>@DateDepart" +
                                                " AND ReservationTypeID = " + ((int)SdlUtils.Enums.ReservationTypes.Complimentary).ToString() +
                                                " AND ReservationStatusID <> " + ((int)SdlUtils.Enums.ReservationStatusTypes.Block).ToString() +
                                                " AND ProductID IN (SELECT P.ProductID FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductTypeID IN (" + selectedIDs + "))";

            for (int i = 0; i < pDaysInMonth; i++)
            {
                List<DBParam> pDBParams = new List<DBParam>();

                DateTime dateInUse = mSelectedStartMonth.AddDays(i);

                pDBParams.Add(new DBParam { Name = "@DateArrival", DBType = DbType.DateTime, Value = dateInUse });
                pDBParams.Add(new DBParam { Name = "@DateDepart", DBType = DbType.DateTime, Value = dateInUse });


                DataSet ds2 = HelperClass.GetDataSet2(Query, pDBParams);
                var dt2 = HelperClass.GetDataSetTable(ds2);

                foreach (DataRow pRow in dt2.Rows)
                {
                    int prodID = SBase.Utils.SQLObjectGetId(pRow[0]);
                    int noPax = SBase.Utils.SQLObjectGetId(pRow[1]) != -1 ? Convert.ToInt16(pRow[1]) : 0;
                    int prodTypeID = SdlCache.GetProductTypeID(prodID);
                    SdhProductType PT = mProductTypes.FirstOrDefault(pt => pt.ProductTypeID == prodTypeID);

                    if (PT != null && !PT.IsConferenceRoom && !PT.IsConference && PT.ProductTypeType == SdlUtils.Enums.ProductTypeTypes.PTNormal && !PT.IsGhostRoom && PT.Is24Hours)
                    {
                    if (mSelectedProductTypes.Any(pt => pt.ProductTypeID == prodTypeID))
                        {
                            outTotalSoldComplRooms += 1;
                            outTotalSoldComplBeds += noPax;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Per-day count with no reservation-type filter. Rows are then kept only for selected
        /// normal, non-conference ghost types; the ghost condition reduces to IsGhostRoom.
        /// </summary>
        private void getTotalSoldGhostRooms(int pDaysInMonth, out int outTotalSoldGhostRooms, out int outTotalSoldGhostBeds)
        {
            outTotalSoldGhostRooms = 0;
            outTotalSoldGhostBeds = 0;

            var selectedIDs = string.Join(",", mSelectedProductTypes.Select(x => x.ProductTypeID)).TrimEnd(',');
            if (string.IsNullOrEmpty(selectedIDs)) selectedIDs = "NULL";

            string Query = "SELECT ProductID, (Adults+Child1+Child2+Child3)  FROM SdReservations  WITH (NOLOCK) WHERE " +
                                                " IsActive=" + DatabaseHandler.SQLBoolean(true) +
                                                " AND IsConference=" + DatabaseHandler.SQLBoolean(false) +
                                                " AND NoShow=" + DatabaseHandler.SQLBoolean(false) +
                                                " AND TempStorage=" + DatabaseHandler.SQLBoolean(false) +
                                                " AND DateArrival<=@DateArrival" +
                                                " AND DateDepart>@DateDepart" +
                                                " AND ReservationStatusID <> " + ((int)SdlUtils.Enums.ReservationStatusTypes.Block).ToString() +
                                                " AND ProductID IN (SELECT P.ProductID FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductTypeID IN (" + selectedIDs + "))";

            for (int i = 0; i < pDaysInMonth; i++)
            {
                List<DBParam> pDBParams = new List<DBParam>();

                DateTime dateInUse = mSelectedStartMonth.AddDays(i);

                pDBParams.Add(new DBParam { Name = "@DateArrival", DBType = DbType.DateTime, Value = dateInUse });
                pDBParams.Add(new DBParam { Name = "@DateDepart", DBType = DbType.DateTime, Value = dateInUse });


                DataSet ds2 = HelperClass.GetDataSet2(Query, pDBParams);
                var dt2 = HelperClass.GetDataSetTable(ds2);

                foreach (DataRow pRow in dt2.Rows)
                {
                    int prodID = SBase.Utils.SQLObjectGetId(pRow[0]);
                    int noPax = SBase.Utils.SQLObjectGetId(pRow[1]) != -1 ? Convert.ToInt16(pRow[1]) : 0;
                    int prodTypeID = SdlCache.GetProductTypeID(prodID);
                    SdhProductType PT = mProductTypes.FirstOrDefault(pt => pt.ProductTypeID == prodTypeID);

                    if (PT != null && !PT.IsConferenceRoom && !PT.IsConference && PT.ProductTypeType == SdlUtils.Enums.ProductTypeTypes.PTNormal )
                    {
                        if (mSelectedProductTypes.Any(pt => pt.ProductTypeID == prodTypeID))
                        {
                            if (PT.IsGhostRoom || (PT.IsGhostRoom && !PT.Is24Hours))
                            {
                                outTotalSoldGhostRooms += 1;
                                outTotalSoldGhostBeds += noPax;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Per-day count for hourly types. Besides stays spanning the day, the query matches
        /// reservations whose arrival and departure both equal the day's midnight value.
        /// </summary>
        private void getTotalSoldHourlyRooms(int pDaysInMonth, out int outTotalSoldHourlyRooms, out int outTotalSoldHourlyBeds)
        {

            outTotalSoldHourlyRooms = 0;
            outTotalSoldHourlyBeds = 0;

            var selectedIDs = string.Join(",", mSelectedProductTypes.Select(x => x.ProductTypeID)).TrimEnd(',');
            if (string.IsNullOrEmpty(selectedIDs)) selectedIDs = "NULL";

            string Query = "SELECT ProductID, (Adults+Child1+Child2+Child3)  FROM SdReservations  WITH (NOLOCK) WHERE " +
                                                " IsActive=" + DatabaseHandler.SQLBoolean(true) +
                                                " AND IsConference=" + DatabaseHandler.SQLBoolean(false) +
                                                " AND NoShow=" + DatabaseHandler.SQLBoolean(false) +
                                                " AND TempStorage=" + DatabaseHandler.SQLBoolean(false) +
                                                " AND ((DateArrival<=@DateArrival AND DateDepart>@DateDepart) OR (DateArrival=@DateArrival AND DateDepart=@DateDepart))" +
                                                " AND ReservationStatusID <> " + ((int)SdlUtils.Enums.ReservationStatusTypes.Block).ToString() +
                                                " AND ProductID IN (SELECT P.ProductID FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductTypeID IN (" + selectedIDs + "))";

            for (int i = 0; i < pDaysInMonth; i++)
            {
                List<DBParam> pDBParams = new List<DBParam>();

                DateTime dateInUse = mSelectedStartMonth.AddDays(i);

                pDBParams.Add(new DBParam { Name = "@DateArrival", DBType = DbType.DateTime, Value = dateInUse });
                pDBParams.Add(new DBParam { Name = "@DateDepart", DBType = DbType.DateTime, Value = dateInUse });


                DataSet ds2 = HelperClass.GetDataSet2(Query, pDBParams);
                var dt2 = HelperClass.GetDataSetTable(ds2);

                foreach (DataRow pRow in dt2.Rows)
                {
                    int prodID = SBase.Utils.SQLObjectGetId(pRow[0]);
                    int noPax = SBase.Utils.SQLObjectGetId(pRow[1]) != -1 ? Convert.ToInt16(pRow[1]) : 0;
                    int prodTypeID = SdlCache.GetProductTypeID(prodID);
                    SdhProductType PT = mProductTypes.FirstOrDefault(pt => pt.ProductTypeID == prodTypeID);

                    if (PT != null && !PT.IsConferenceRoom && !PT.IsConference && PT.ProductTypeType == SdlUtils.Enums.ProductTypeTypes.PTNormal && !PT.IsGhostRoom &&
                        mSelectedProductTypes.Any(pt => pt.ProductTypeID == prodTypeID) && !PT.Is24Hours)
                    {
                            outTotalSoldHourlyRooms += 1;
                            outTotalSoldHourlyBeds += noPax;
                    }
                }
            }
        }

        /// <summary>
        /// Shortcut for the levy, expense and payment sections: not accommodation, pIsByProduct
        /// true, conferences not excluded.
        /// </summary>
        private void getIncomeComparisonMonthly(string IDFieldName, string DateFieldName, out decimal totalPerMonth
            ,bool pIsRefunds)
        {
            getIncomeComparisonMonthly(IDFieldName, DateFieldName, false, true, pIsRefunds, out totalPerMonth);
        }

        /// <summary>
        /// Builds one grouped SQL query for the current month and writes one sheet row per returned
        /// key, starting below mRow. It returns the sum of all amounts in totalPerMonth. The rows
        /// line up across months only when each month returns the same keys in the same order,
        /// because rows are written in query order from the same start row.
        /// </summary>
        private void getIncomeComparisonMonthly(string IDFieldName, string DateFieldName, bool onlyAccom, bool pIsByProduct, bool pIsRefunds, out decimal totalPerMonth, bool pExcludeConferences = false, bool onlyExstra = false)
        {
            // Default the row, in case some of the cells are empty
            int prodID = -1;
            int prodTypeID = -1;
            decimal daysAmount = 0;

            string Query = string.Empty;
            string StatisticsQuery = string.Empty;

            totalPerMonth = 0;

            try
            {
                // Each amount is a correlated sub-select. It sums uncancelled transactions sharing
                // the outer row's key, gross or net of Tax1 depending on ShowAmountsVatIncl.
                if (this.mReportParams.ShowAmountsVatIncl)
                    StatisticsQuery = "SELECT SUM(sumTrans.Amount)";
                else
                    StatisticsQuery = "SELECT SUM(sumTrans.Amount - sumTrans.Tax1)";

                // For product-type grouping, the sub-select matches transactions whose product
                // belongs to the outer row's product type instead of matching an ID column.
                if (IDFieldName.ToLower() == "productid" && !pIsByProduct)
                {
                    StatisticsQuery += " FROM SdTransactions AS sumTrans WITH (NOLOCK)" +
                                       " WHERE sumTrans.Cancel_TransactionID IS NULL AND (SELECT ProdSum.ProductTypeID FROM SdlProducts AS ProdSum WITH (NOLOCK)" +
                                       " WHERE sumTrans.ProductID = ProdSum.ProductID) = SdlProducts.ProductTypeID";
                }
                else
                {
                    StatisticsQuery = StatisticsQuery + " FROM SdTransactions AS sumTrans WITH (NOLOCK) WHERE sumTrans.Cancel_TransactionID IS NULL" +
                                      " AND sumTrans." + IDFieldName + " = SdTransactions_1." + IDFieldName;
                }

                if (IDFieldName.ToLower() == "productid" && !pIsByProduct)
                {
                    Query = "SELECT SdlProducts.ProductTypeID,";
                }
                else
                {
                    Query = "SELECT SdTransactions_1." + IDFieldName + ",";
                }

                // Closes the sub-select with the date window on DateFieldName. Both ends are
                // inclusive: from the month start to the end parameter set below.
                Query += "(" + StatisticsQuery + " AND sumTrans." + DateFieldName + " >= @mSelectedStartMonth AND sumTrans." + DateFieldName + " <= @mSelectedEndMonth) "
                      + "FROM SdTransactions AS SdTransactions_1 WITH (NOLOCK)";

                // Product sections join products and product types, so later filters can test
                // SdlProductTypes.ProductTypeType and group by SdlProducts.ProductTypeID.
                if (IDFieldName.ToLower() == "productid")
                {
                    Query += " INNER JOIN SdlProducts WITH (NOLOCK) ON SdTransactions_1.ProductID=SdlProducts.ProductID" +
                            " INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID";
                }
                Query = Query + " WHERE SdTransactions_1.Cancel_TransactionID IS NULL AND SdTransactions_1." + IDFieldName + " IS NOT NULL";

                // The alias is SdTransactions_1 for accommodation and conference runs, and R (the
                // reservation sub-query) otherwise. With R and complimentary types excluded, the
                // string also carries a ReservationTypeID test.
                string selParams = getSelectedParametersString((onlyAccom || !pExcludeConferences) ? "SdTransactions_1" : "R");
                // getSelectedParametersString returns either a product list or an IS NULL test, so
                // this filter is applied on every run.
                if (!string.IsNullOrEmpty(selParams.Trim()))
                {
                    // Strips the leading " AND" (4 characters) so the text can follow OR. For
                    // example, " AND (R.ProductID = 5 OR R.ProductID = 7)" becomes " (R.ProductID
                    // = 5 OR R.ProductID = 7)".
                    selParams = selParams.Substring(4, selParams.Length - 4);
                    // Transactions without a reservation always pass. Those with one pass when the
                    // reservation is a conference, when the middle group matches, or when the
                    // product-list condition holds.
                    Query += " AND (SdTransactions_1.ReservationID IS NULL" +
                             " OR (SdTransactions_1.ReservationID IS NOT NULL" +
                             " AND SdTransactions_1.ReservationID IN (SELECT R.ReservationID FROM SdReservations R WITH (NOLOCK) WHERE R.IsConference=" + DatabaseHandler.SQLBoolean(true) + " OR " +
                             " (R.ReservationID = SdTransactions_1.ReservationID AND SdTransactions_1.ProductID IS NULL OR SdTransactions_1.PaymentTypeID IS NOT NULL OR SdTransactions_1.ExpenseTypeID IS NOT NULL) OR " + selParams + ")))";
                }


                if (IDFieldName.ToLower() == "productid")
                {
                    // Accommodation keeps normal product types and adds the product list on the
                    // transaction's own ProductID. Extras keep only the extra type with no list.
                    // Conference runs keep only the conference type plus the list.
                    if (onlyAccom)
                    {
                        Query += " AND (SdlProductTypes.ProductTypeType = " + ((int)SdlUtils.Enums.ProductTypeTypes.PTNormal).ToString() + ")";
                        if (!string.IsNullOrEmpty(selParams.Trim()))
                        {
                            Query += " AND" + selParams;
                        }
                    }
                    else if (onlyExstra)
                    {
                        Query += " AND (SdlProductTypes.ProductTypeType = " + ((int)SdlUtils.Enums.ProductTypeTypes.PTExtra).ToString() + ")";
                    }
                    else if (!pExcludeConferences)
                    {
                        Query += " AND (SdlProductTypes.ProductTypeType = " + ((int)SdlUtils.Enums.ProductTypeTypes.PTConference).ToString() + ")";

                        if (!string.IsNullOrEmpty(selParams.Trim()))
                        {
                            Query += " AND" + selParams;
                        }
                    }
                }
                // Get Expenses that are refunds, or only refunds
                if (IDFieldName.ToLower() == "expensetypeid")
                {
                    // Refund runs keep the four refund expense types and any type flagged
                    // ShowRefund. Other expense runs exclude exactly those, so the two sections
                    // never share a row.
                    if (pIsRefunds)
                    {
                        Query += " AND ((SdTransactions_1.ExpenseTypeID = " + ((int)SdlUtils.Enums.ExpenseTypeTypes.Refund_Levy).ToString() +
                             ") OR (SdTransactions_1.ExpenseTypeID = " + ((int)SdlUtils.Enums.ExpenseTypeTypes.Refund_Payment).ToString() +
                             ") OR (SdTransactions_1.ExpenseTypeID = " + ((int)SdlUtils.Enums.ExpenseTypeTypes.Payment_Refund).ToString() +
                             ") OR (SdTransactions_1.ExpenseTypeID = " + ((int)SdlUtils.Enums.ExpenseTypeTypes.Levy_Refund).ToString() +
                             ") OR (SdTransactions_1.ExpenseTypeID IN (SELECT SdlExpenseTypes.ExpenseTypeID FROM SdlExpenseTypes WITH (NOLOCK) WHERE ShowRefund=" + DatabaseHandler.SQLBoolean(true) + ")))";
                    }
                    else
                    {
                        Query += " AND ((SdTransactions_1.ExpenseTypeID <> " + ((int)SdlUtils.Enums.ExpenseTypeTypes.Refund_Levy).ToString() + ")" +
                            " AND (SdTransactions_1.ExpenseTypeID <> " + ((int)SdlUtils.Enums.ExpenseTypeTypes.Refund_Payment).ToString() + ")" +
                             " AND (SdTransactions_1.ExpenseTypeID <> " + ((int)SdlUtils.Enums.ExpenseTypeTypes.Payment_Refund).ToString() + ")" +
                             " AND (SdTransactions_1.ExpenseTypeID <> " + ((int)SdlUtils.Enums.ExpenseTypeTypes.Levy_Refund).ToString() + ")" +
                             " AND (SdTransactions_1.ExpenseTypeID NOT IN (SELECT SdlExpenseTypes.ExpenseTypeID FROM SdlExpenseTypes WITH (NOLOCK) WHERE ShowRefund=" + DatabaseHandler.SQLBoolean(true) + ")))";
                    }
                }


                // Groups on the same key that the outer SELECT returns, which gives one row per
                // key in ascending key order.
                if (IDFieldName.ToLower() == "productid" && !pIsByProduct)
                {
                    Query += " GROUP BY SdlProducts.ProductTypeID ORDER BY SdlProducts.ProductTypeID";
                }
                else
                {
                    Query = Query + " GROUP BY SdTransactions_1." + IDFieldName + " ORDER BY SdTransactions_1." + IDFieldName;
                }


                List<DBParam> pDBParams = new List<DBParam>();

                pDBParams.Add(new DBParam { Name = "@mSelectedStartMonth", DBType = DbType.DateTime, Value = mSelectedStartMonth });
                // The window end is stored one second past the next month's start, so subtracting
                // 2 seconds gives the month's last second. For January that is 31 Jan 23:59:59.
                pDBParams.Add(new DBParam { Name = "@mSelectedEndMonth", DBType = DbType.DateTime, Value = mSelectedEndMonth.AddSeconds(-2) });

#region Report data
                // Defaults
                List<int> rowEffected = new List<int>();
                // One struct is reused per shape and added by value, so each list entry keeps its
                // own ID and amount.
                HasProductAmounts HPA = new HasProductAmounts();
                List<HasProductAmounts> hasProductTotalsInner = new List<HasProductAmounts>();

                HasProductTypeAmounts HPTA = new HasProductTypeAmounts();
                List<HasProductTypeAmounts> hasProductTypeTotalsInner = new List<HasProductTypeAmounts>();

                HasTypeAmounts HTA = new HasTypeAmounts();
                List<HasTypeAmounts> hasTypeTotalsInner = new List<HasTypeAmounts>();

                DataSet ds2 = HelperClass.GetDataSet2(Query, pDBParams);

                var rows = HelperClass.GetDataSetTable(ds2);

                // Same Total column position as in the caller: month count plus 2.
                int totalMonthsColumns = mMonths + 2;

                // Clear results
                int iRow = 0;
                hasProductTotalsInner.Clear();
                hasProductTypeTotalsInner.Clear();
                hasTypeTotalsInner.Clear();

                // Read results into classes for fast access
                if (rows.Rows.Count > 0)
                {
                    // Column 0 is the group key and column 1 the summed amount. The branch that
                    // fills a list must match the branch below that reads it.
                    foreach (DataRow pRow in rows.Rows)
                    {
                        iRow += 1;
                        if (IDFieldName == "ProductID")
                        {
                            if (pIsByProduct)
                            {
                                prodID = SBase.Utils.SQLObjectGetId(pRow[0]);
                                daysAmount = SBase.Utils.SQLObjectGetDecimal(pRow[1]);
                                HPA.ProdID = prodID;
                                HPA.Amount = daysAmount;
                                hasProductTotalsInner.Add(HPA);
                            }
                            else
                            {
                                prodTypeID = SBase.Utils.SQLObjectGetId(pRow[0]);
                                daysAmount = SBase.Utils.SQLObjectGetDecimal(pRow[1]);
                                HPTA.ProdTypeID = prodTypeID;
                                HPTA.Amount = daysAmount;
                                hasProductTypeTotalsInner.Add(HPTA);
                            }
                        }
                        else
                        {
                            prodID = SBase.Utils.SQLObjectGetId(pRow[0]);
                            daysAmount = SBase.Utils.SQLObjectGetDecimal(pRow[1]);
                            HTA.TypesID = prodID;
                            HTA.Amount = daysAmount;
                            hasTypeTotalsInner.Add(HTA);
                        }
                    }
                }
                #endregion

                // Add results to EXCEL, matching correct product types and days
                if (IDFieldName == "ProductID")
                {
                    // Per-product layout: skip the section header row and write "name -
                    // description" with the amount. Zero or negative amounts are written as the
                    // text "0.00" with a Total formula. Every written row is remembered for the
                    // empty-row check.
                    if (pIsByProduct)
                    {
                        if (hasProductTotalsInner != null)
                        {
                            mRow++;
                            foreach (HasProductAmounts PIA in hasProductTotalsInner)
                            {
                                if (PIA.Amount > 0)
                                {
                                    mExcelView.setCellValue(mRow, 1, SdhProducts.GetProductName(PIA.ProdID) + " - " + SdhProducts.GetProductDescription(PIA.ProdID));
                                    mExcelView.setCellValue(mRow, mCol, PIA.Amount);
                                    mExcelView.setCellSumFormula1(mRow, totalMonthsColumns, ("=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalMonthsColumns - 1) + ")").ToString());
                                    mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                                    mExcelView.setCellWrapText(mRow, totalMonthsColumns);
                                }
                                else
                                {
                                    mExcelView.setCellValue(mRow, 1, SdhProducts.GetProductName(PIA.ProdID) + " - " + SdhProducts.GetProductDescription(PIA.ProdID));
                                    mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                                    mExcelView.setCellValue(mRow, mCol, "0.00");
                                    mExcelView.setCellSumFormula1(mRow, totalMonthsColumns, ("=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalMonthsColumns - 1) + ")").ToString());
                                }
                                rowEffected.Add(mRow);
                                
                                mRow++;
                                totalPerMonth += PIA.Amount;
                            }

                            // In the last month, rows from the highest down to one above the
                            // lowest are checked. Rows whose Total text is empty, "0.00" or "0" go
                            // into the delete range. Errors while reading cells are ignored, so a
                            // failed check leaves the row in place.
                            if (mIsLastCol && rowEffected.Count > 0)
                            {
                                int minRow = rowEffected.Min();
                                int maxRow = rowEffected.Max();

                                try
                                {
                                    for (int aRow = rowEffected.Min(); maxRow > aRow; --maxRow)
                                    {
                                        var dayInMonth = mExcelView.getCellText(maxRow, 1);
                                        var TotalInMonth = mExcelView.getCellText(maxRow, totalMonthsColumns);
                                        if (string.IsNullOrEmpty(TotalInMonth) || TotalInMonth == "0.00" || TotalInMonth == "0")
                                        {
                                            mHasRowsToDelete = true;
                                            mExcelView.addRowToNamedRange(maxRow, ROWS_TO_DELETE_RANGE, XLScope.Workbook);
                                        }
                                    }
                                }
                                catch (Exception) { }
                            }
                        }
                    }
                    else
                    {
                        // Per-type layout: amounts that round to a non-zero value get the amount
                        // and a Total formula; accommodation rows get them regardless. The rest
                        // show "0.00" without a formula. In the last month such a row is collected
                        // when its Total cell is still empty, meaning no earlier month set a
                        // formula. Amounts 0, 120, 0 over three months keep the row.
                        if (hasProductTypeTotalsInner != null)
                        {
                            mRow++;
                            foreach (HasProductTypeAmounts PTIA in hasProductTypeTotalsInner)
                            {
                                if (onlyAccom || !mayNotShowMonthly(PTIA.Amount))
                                {
                                    mExcelView.setCellValue(mRow, 1, SdhProductTypes.getName(PTIA.ProdTypeID) + " - " + SdhProductTypes.getDescription(PTIA.ProdTypeID));
                                    mExcelView.setCellValue(mRow, mCol, PTIA.Amount);
                                    mExcelView.setRowFormat(mRow,mExcelView.getCurrencyFormat());
                                    mExcelView.setCellSumFormula1(mRow, totalMonthsColumns, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalMonthsColumns - 1) + ")");
                                }
                                else
                                {
                                    mExcelView.setCellValue(mRow, 1, SdhProductTypes.getName(PTIA.ProdTypeID) + " - " + SdhProductTypes.getDescription(PTIA.ProdTypeID));
                                    mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                                    mExcelView.setCellValue(mRow, mCol, "0.00");

                                    if (mIsLastCol && mExcelView.getCellText(mRow, totalMonthsColumns) == "")
                                    {
                                        mHasRowsToDelete = true;
                                        mExcelView.addRowToNamedRange(mRow, ROWS_TO_DELETE_RANGE, XLScope.Workbook);
                                    }
                                }

                                mRow++;
                                // The sum includes amounts that were shown as "0.00", so
                                // totalPerMonth is the exact total of the query rows.
                                totalPerMonth += PTIA.Amount;
                            }
                        }
                    }
                }
                else
                {
                    // Levy, expense and payment rows label each key from the cached lookups as
                    // "name - description". Expense and payment lookups fall back to blank text
                    // when the ID is not cached. Any other field name leaves column 1 blank.
                    if (hasTypeTotalsInner != null)
                    {
                        mRow++;
                        foreach (HasTypeAmounts TIA in hasTypeTotalsInner)
                        {
                            if (IDFieldName == "LevyID")
                            {
                                LevyInfo foundLevy = SdlCache.Levies.Where(L => L.mLevyID == TIA.TypesID).FirstOrDefault();
                                mExcelView.setCellValue(mRow, 1, (foundLevy.mName != null ? foundLevy.mName : "") + " - " + (foundLevy.mDescription != null ? foundLevy.mDescription : ""));
                                mExcelView.setCellValue(mRow, mCol, TIA.Amount);
                                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                                mExcelView.setCellSumFormula1(mRow, totalMonthsColumns, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalMonthsColumns - 1) + ")");
                            }
                            else if (IDFieldName == "ExpenseTypeID")
                            {
                                SdlExpenseType foundType = SdlCache.ExpenseTypes.Where(ET => ET.ExpenseTypeID == TIA.TypesID).FirstOrDefault();
                                mExcelView.setCellValue(mRow, 1, (foundType != null ? foundType.Name : "") + " - " + (foundType != null ? foundType.Description : ""));
                                mExcelView.setCellValue(mRow, mCol, TIA.Amount);
                                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                                mExcelView.setCellSumFormula1(mRow, totalMonthsColumns, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalMonthsColumns - 1) + ")");
                            }
                            else if (IDFieldName == "PaymentTypeID")
                            {
                                SdlPaymentType foundType = SdlCache.PaymentTypes.Where(PT => PT.PaymentTypeID == TIA.TypesID).FirstOrDefault();
                                mExcelView.setCellValue(mRow, 1, (foundType != null ? foundType.Name : "") + " - " + (foundType != null ? foundType.Description : ""));
                                mExcelView.setCellValue(mRow, mCol, TIA.Amount);
                                mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                                mExcelView.setCellSumFormula1(mRow, totalMonthsColumns, "=SUM(" + mExcelView.getCellName(mRow, 2) + ":" + mExcelView.getCellName(mRow, totalMonthsColumns - 1) + ")");
                            }
                            else
                            {
                                mExcelView.setCellValue(mRow, 1, "");
                            }
                            mRow++;
                            totalPerMonth += TIA.Amount;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Rethrows with the same message, keeping the original exception as the inner
                // exception.
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// True when the amount rounds to zero at two decimals: 0.004 is hidden, 0.006 is shown.
        /// </summary>
        private bool mayNotShowMonthly(decimal pPeriod)
        {
            return decimal.Round(pPeriod, 2) == 0;
        }

        /// <summary>
        /// Builds an SQL fragment that restricts pTableAlias.ProductID to the active cached
        /// products of selected normal or conference types. Conference rooms are included only
        /// while mIncludeConf is true. With products 5 and 7 and alias R the result is " AND
        /// (R.ProductID = 5 OR R.ProductID = 7)". If no product qualifies, it becomes " AND
        /// R.ProductID IS NULL".
        /// </summary>
        private string getSelectedParametersString(string pTableAlias)
        {
            string Query = "";
            List<SdhProductType> pSelList = this.mSelectedProductTypes;
            bool pInclComplimentaryTypes = this.mReportParams.InclComplimentaryTypes;

            if (!string.IsNullOrEmpty(pTableAlias.Trim()))
            {
                pTableAlias = pTableAlias + ".";
            }
            // An empty selection skips the product scan and leads straight to the IS NULL
            // fragment.
            if (pSelList.Count > 0)
            {
                SdhProductType PT = null;
                foreach (SdhProduct P in SdlCache.Products)
                {
                    if (P.IsActive)
                    {
                        // The product's type flags come from mProductTypes. Products whose type is
                        // not a room type found there are left out of the list.
                        PT = mProductTypes.FirstOrDefault(PT2 => PT2.ProductTypeID == P.ProductTypeID);
                        if (PT != null)
                        {
                            if (PT.ProductTypeType == SdlUtils.Enums.ProductTypeTypes.PTNormal || PT.ProductTypeType == SdlUtils.Enums.ProductTypeTypes.PTConference)
                            {
                                if (mIncludeConf || !PT.IsConferenceRoom)
                                {
                                    if (pSelList.Any(pt=>pt.ProductTypeID == P.ProductTypeID))
                                    {
                                        Query = Query + pTableAlias + "ProductID = " + P.ProductID + " OR ";
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (!string.IsNullOrEmpty(Query.Trim()))
            {
                // Removes the trailing " OR " added after the last product before wrapping the
                // list in " AND (...)".
                Query = Query.Substring(0, Query.Length - (" OR ").Length);
                Query = " AND (" + Query + ")";
            }
            else
            {
                Query = " AND " + pTableAlias + "ProductID IS NULL";
            }
            // The complimentary exclusion is added only for aliases other than transaction tables,
            // such as R. Transaction rows are not tested on ReservationTypeID here.
            if (!pInclComplimentaryTypes && !pTableAlias.Contains("SdTransactions"))
            {
                Query = Query + " AND " + pTableAlias + "ReservationTypeID <>" + ((int)SdlUtils.Enums.ReservationTypes.Complimentary).ToString();
            }
            return Query;
        }
    }
}
