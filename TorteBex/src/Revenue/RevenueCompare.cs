/*
 * Builds a spreadsheet report of revenue income against budget for one revenue centre ID and one
 * report date, then converts it into a Report. It writes a bold header row and calls the
 * CalcBudgets stored procedure. It walks the result rows in order, writing one detail line per
 * terminal. Whenever the revenue name changes, it writes a Total line and Month to Date Budget,
 * Year Budget and Year Variance lines for the group just finished. After the last row it closes
 * the final group and adds a grand-total block. The worksheet and the row and column cursors are
 * fields, so each call rebuilds them from scratch.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Windows.Forms;

using SBase;
//using SHDClasses;
using SdlUtils;
using DatabaseHandlers;
using TorteBex.ReportConverter;

namespace TorteBex.Revenue
{
    /// <summary>
    /// Holds the worksheet and the write cursors between steps of GetRevenueCompareReport, so
    /// concurrent calls on one instance would share them.
    /// </summary>
    public class RevenueCompare
    {
        /// <summary>
        /// Replaced at the start of every report call, so a previous report's sheet is never
        /// reused.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// One-based cursors into the sheet; mCol is reset to 1 at the start of every row written.
        /// </summary>
        private int mCol = 1;
        private int mRow = 1;

        public Report GetRevenueCompareReport(int pRevenueID, DateTime pStartDate)
        {
            mExcelView = new ClosedXML("Revenue Centre Income vs Budgets");

            mRow = 1;
            mCol = 1;

            List<string> Comment;

            // Explanatory text handed to the converter along with the sheet; it is not written
            // into any cell.
            Comment = new List<string> { "This report produces an income analysis by revenue centre for a specific day as well as month-to date and year-to-date and compares it to the budgeted income for the month and year.",
                                        "The budget figures are taken from the budget data captured."
                                        };
            mRow = mCol = 1;

            // Row 1 is the column header row; each header cell also sets its column's width,
            // alignment and, for columns 5 to 7, currency format.
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol++, "Revenue Centre Name");

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "GL Code");

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Description");

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "TerminalID");

            mExcelView.setRowFontBold(mRow);
            // Columns 5 to 7 (Day, Month to Date Actual, Year Actual) carry the amounts; the
            // Total, budget and variance lines below also write into columns 6 and 7.
            mExcelView.setColWidth(mCol, 16);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol++, "Day");

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 16);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol++, "Month to Date Actual");

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 16);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol++, "Year Actual");

            mRow++;
            mCol = 1;
            int pRevID = pRevenueID;

            try
            {
                string lastRevenueName = "";
                string currentRevenueName = "";

                List<SdlUtils.Structs.DBParam> Params = new List<SdlUtils.Structs.DBParam>();
                SdlUtils.Structs.DBParam Param = new SdlUtils.Structs.DBParam();
                // Running totals for the current revenue-centre group, written in the Total block
                // and then cleared when the name changes.
                decimal repToTDispActual = 0;
                decimal repToTDispBudget = 0;
                decimal repTDispActual = 0;
                decimal repTDispBudget = 0;
                decimal repYAccumDisp = 0;
                decimal repYMAccumBuget = 0;
                string repGLCode = "";
                // Fixed column numbers for the summary blocks: 1 is the name column, 4 holds the
                // "Total" label, 5 to 7 the amounts. The labels for the budget lines go in column
                // 6 and their values in column 7.
                int inc1 = 1;
                int incterm = 4;
                int incRev = 5;
                int incDate = 6;
                int inc2 = 7;
                int incB = 7;
                int inc3 = 7;
                int inc4 = 7;
                // Report-wide totals, built by adding each group's totals as that group is closed.
                decimal rep1ToTDispActual = 0;
                decimal rep1ToTDispBudget = 0;
                decimal rep1TDispActual = 0;
                decimal rep1TDispBudget = 0;
                decimal rep1YAccumDisp = 0;
                decimal rep1YMAccumBuget = 0;
                // Column numbers for the grand-total block, using the same layout as the group
                // totals.
                int int1 = 4;
                int int2 = 5;
                int int3 = 6;
                int int4 = 7;
                int int5 = 7;
                int int6 = 7;
                int int7 = 7;
                // False until the first revenue name is seen, so the first group change only
                // starts a group and does not print an empty Total block.
                bool showvariance = false;

                // First sheet row of the current group's detail lines, used as the start of the
                // next outline group.
                int pGroupStart = mRow;
                int groupCount = 0;

                Param.Name = "@RevID";
                Param.DBType = DbType.Int32; Param.Value = pRevID;
                Params.Add(Param);
                Param = new SdlUtils.Structs.DBParam();
                // Only the date part is sent, so the time of day in pStartDate has no effect on
                // the query.
                Param.Name = "@ReportEnd"; Param.DBType = DbType.DateTime; Param.Value = pStartDate.Date;
                Params.Add(Param);

                // Rows are expected in revenue-name order; a name that comes back later after a
                // different one would start a second group.
                DataTable dt = HelperClass.GetDataSetTable(HelperClass.GetDataSetStoredProcedure2("CalcBudgets", Params));
                foreach (DataRow dr in dt.Rows)
                {
                    mCol = 1;
                    // Column 0 is the revenue name. An empty value becomes "< None >", so all
                    // unnamed rows form one group.
                    currentRevenueName = Utils.SQLObjectGetString(dr[0]) == "" ? "< None >" : Utils.SQLObjectGetString(dr[0]).Trim();

                    // The name check runs before the zero filter below, so a revenue centre whose
                    // rows are all zero still gets a Total block, with zero amounts.
                    if (currentRevenueName != lastRevenueName)
                    {
                        groupCount++;
                        if (showvariance == true)
                        {
                            // Groups the detail lines of the finished group before its Total line
                            // is written at mRow.
                            mExcelView.group(pGroupStart, mRow - 1);
                            pGroupStart = mRow;
                            mExcelView.setRowFontBold(mRow);
                            mExcelView.setCellAlignment(mRow, inc1, HorizontalAlignment.Left);
                            mExcelView.setCellValue(mRow, inc1, repGLCode);

                            mExcelView.setRowFontBold(mRow);
                            mExcelView.setCellAlignment(mRow, incterm, HorizontalAlignment.Left);
                            mExcelView.setCellValue(mRow, incterm, "Total");

                            mExcelView.setCellAlignment(mRow, incRev, HorizontalAlignment.Right);
                            mExcelView.setCellValue(mRow, incRev, repTDispActual);

                            mExcelView.setCellAlignment(mRow, incDate, HorizontalAlignment.Right);
                            mExcelView.setCellValue(mRow, incDate, repToTDispActual);

                            mExcelView.setCellAlignment(mRow, incB, HorizontalAlignment.Right);
                            mExcelView.setCellValue(mRow, incB, repYAccumDisp);

                            // The Total line is at row S. One row is left blank, then the three
                            // budget lines go at S+2, S+3 and S+4.
                            mRow++; mCol = 1;
                            mRow++;

                            mExcelView.setCellValue(mRow, incDate, "Month to Date Budget");
                            mExcelView.setCellAlignment(mRow, inc2, HorizontalAlignment.Right);
                            mExcelView.setCellValue(mRow, inc2, repToTDispBudget);
                            mExcelView.setRowFontBold(mRow);

                            mRow++; mCol = 1;
                            mExcelView.setCellValue(mRow, incDate, "Year Budget");
                            mExcelView.setCellAlignment(mRow, inc3, HorizontalAlignment.Right);
                            mExcelView.setCellValue(mRow, inc3, repYMAccumBuget);
                            mExcelView.setRowFontBold(mRow);

                            mRow++; mCol = 1;
                            mExcelView.setCellValue(mRow, incDate, "Year Variance");
                            mExcelView.setCellAlignment(mRow, inc4, HorizontalAlignment.Right);
                            // Positive when actual is under budget. For example, a budget of 1000
                            // and an actual of 800 show 200.
                            mExcelView.setCellValue(mRow, inc4, (repYMAccumBuget - repYAccumDisp));
                            mExcelView.setRowFontBold(mRow);

                            // Leaves two blank rows plus one more below, so the next group's
                            // detail begins at S+7.
                            mRow++; mRow++;
                            rep1TDispActual = rep1TDispActual + repTDispActual;
                            rep1ToTDispActual = rep1ToTDispActual + repToTDispActual;
                            rep1TDispBudget = rep1TDispBudget + repToTDispBudget;
                            rep1YAccumDisp = rep1YAccumDisp + repYAccumDisp;
                            rep1YMAccumBuget = rep1YMAccumBuget + repYMAccumBuget;
                            rep1ToTDispBudget = rep1ToTDispBudget + repTDispBudget;

                            // Clears the group totals so the next revenue centre starts from zero.
                            repTDispActual = repToTDispActual = repToTDispBudget = repYAccumDisp = repYMAccumBuget = repTDispBudget = 0;

                            mRow++;

                            // The Total block is now finished and mRow points at the first detail
                            // row of the next group.
                            if (groupCount > 1)
                            {
                                mExcelView.group(pGroupStart + 2, mRow - 6);
                                pGroupStart = mRow;
                            }
                            else
                            {
                                mExcelView.group(pGroupStart, mRow - 1);
                                pGroupStart = mRow;
                            }
                        }
                        else
                            showvariance = true;

                        lastRevenueName = currentRevenueName;
                    }

                    // repGLCode keeps the raw column 0 value, untrimmed. It is written in column 1
                    // of the Total line, so that line shows the name of the last row read.
                    repGLCode = Utils.SQLObjectGetString(dr[0]);
                    string repTerminalID = Utils.SQLObjectGetString(dr[1]);
                    string repDepName = Utils.SQLObjectGetString(dr[2]);
                    string repDepGLCode = Utils.SQLObjectGetString(dr[3]);
                    // Column 4 is not read. Columns 5 and 6 feed the Day and Month to Date Actual
                    // cells, 7 and 9 are budgets, and 8 is the year actual.
                    decimal repTDispActual2 = Utils.SQLObjectGetDecimal(dr[5]);
                    decimal repTDispBudget2 = Utils.SQLObjectGetDecimal(dr[6]);
                    decimal repToTDispBudget2 = Utils.SQLObjectGetDecimal(dr[7]);
                    decimal repYAccumDisp2 = Utils.SQLObjectGetDecimal(dr[8]);
                    decimal repYMAccumBuget2 = Utils.SQLObjectGetDecimal(dr[9]);
                    decimal repYearBudgetVar2 = repYMAccumBuget2 - repYAccumDisp2;
                    // Skips rows whose day and month-to-date actuals add up to zero. A skipped row
                    // writes no line and adds nothing to the totals.
                    if ((repTDispActual2 + repTDispBudget2) != 0)
                    {
                        mExcelView.setCellValue(mRow, mCol++, currentRevenueName);
                        mExcelView.setCellValue(mRow, mCol++, repDepGLCode);
                        mExcelView.setCellValue(mRow, mCol++, repDepName == "" ? "Unspecified" : repDepName.Trim());
                        mExcelView.setCellValue(mRow, mCol++, repTerminalID == "" ? "Unspecified" : repTerminalID.Trim());
                        // Amounts are written as text formatted to two decimals. The totals below
                        // are written as decimal values.
                        mExcelView.setCellValue(mRow, mCol++, repTDispActual2.ToString("0.00"));
                        mExcelView.setCellValue(mRow, mCol++, repTDispBudget2.ToString("0.00"));
                        mExcelView.setCellValue(mRow, mCol++, repYAccumDisp2.ToString("0.00"));
                        // Day and month-to-date actuals and year actuals are summed. For example,
                        // month-to-date values of 100 and 50 give 150.
                        repTDispActual = repTDispActual + repTDispActual2;
                        repToTDispActual = repToTDispActual + repTDispBudget2;
                        // Budgets are not summed: the group keeps the value from the last row that
                        // passed the filter. For example, 400 on each row gives 400.
                        repToTDispBudget = repToTDispBudget2;
                        repYAccumDisp = repYAccumDisp + repYAccumDisp2;
                        repYMAccumBuget = repYMAccumBuget2;
                        // Adds up the per-row year variance (column 9 minus column 8). This sum
                        // goes into the grand totals but is never printed.
                        repTDispBudget = repTDispBudget + repYearBudgetVar2;
                        repTDispActual2 = repTDispBudget2 = repYAccumDisp2 = repYearBudgetVar2 = 0;
                        mRow++;
                    }
                }

                // With no rows returned, only the header row is produced. Otherwise the last group
                // still has to be closed here, since no name change follows it.
                if (dt.Rows.Count > 0)
                {
                    // Same Total and budget block as in the loop, for the final group.
                    mExcelView.group(pGroupStart, mRow - 1);
                    pGroupStart = mRow;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellAlignment(mRow, inc1, HorizontalAlignment.Left);
                    mExcelView.setCellValue(mRow, inc1, repGLCode);

                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellAlignment(mRow, incterm, HorizontalAlignment.Left);
                    mExcelView.setCellValue(mRow, incterm, "Total");

                    mExcelView.setCellAlignment(mRow, incRev, HorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, incRev, repTDispActual);

                    mExcelView.setCellAlignment(mRow, incRev, HorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, incDate, repToTDispActual);

                    mExcelView.setCellAlignment(mRow, incRev, HorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, incB, repYAccumDisp);

                    mRow++; mCol = 1;
                    mRow++;

                    mExcelView.setCellValue(mRow, incDate, "Month to Date Budget");
                    mExcelView.setCellAlignment(mRow, incRev, HorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, inc2, repToTDispBudget);
                    mExcelView.setRowFontBold(mRow);

                    mRow++; mCol = 1;
                    mExcelView.setCellValue(mRow, incDate, "Year Budget");
                    mExcelView.setCellAlignment(mRow, incRev, HorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, inc3, repYMAccumBuget);
                    mExcelView.setRowFontBold(mRow);

                    mRow++; mCol = 1;
                    mExcelView.setCellValue(mRow, incDate, "Year Variance");
                    mExcelView.setCellAlignment(mRow, inc4, HorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, inc4, (repYMAccumBuget - repYAccumDisp));
                    mExcelView.setRowFontBold(mRow);

                    // Here only one blank row follows, so the Grand Total line lands at S+6
                    // instead of S+7.
                    mRow++;
                    rep1TDispActual = rep1TDispActual + repTDispActual;
                    rep1ToTDispActual = rep1ToTDispActual + repToTDispActual;
                    rep1TDispBudget = rep1TDispBudget + repToTDispBudget;
                    rep1YAccumDisp = rep1YAccumDisp + repYAccumDisp;
                    rep1YMAccumBuget = rep1YMAccumBuget + repYMAccumBuget;
                    rep1ToTDispBudget = rep1ToTDispBudget + repTDispBudget;

                    repTDispActual = repToTDispActual = repToTDispBudget = repYAccumDisp = repYMAccumBuget = repTDispBudget = 0;

                    // The grand-total block uses the same layout: a label in column 4, amounts in
                    // 5 to 7, then the three budget lines with labels in column 6 and values in 7.
                    mRow++;

                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellAlignment(mRow, int1, HorizontalAlignment.Left);
                    mExcelView.setCellValue(mRow, int1, "Grand Total");

                    mExcelView.setCellAlignment(mRow, int2, HorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, int2, rep1TDispActual);

                    mExcelView.setCellAlignment(mRow, int3, HorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, int3, rep1ToTDispActual);

                    mExcelView.setCellAlignment(mRow, int5, HorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, int5, rep1YAccumDisp);

                    mRow++; mCol = 1;
                    mRow++;

                    // The report's month-to-date budget is the sum of each group's kept
                    // month-to-date budget value.
                    mExcelView.setCellValue(mRow, incDate, "Month to Date Budget");
                    mExcelView.setCellAlignment(mRow, incRev, HorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, int4, rep1TDispBudget);
                    mExcelView.setRowFontBold(mRow);

                    mRow++; mCol = 1;
                    mExcelView.setCellValue(mRow, incDate, "Year Budget");
                    mExcelView.setCellAlignment(mRow, incRev, HorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, int6, rep1YMAccumBuget);
                    mExcelView.setRowFontBold(mRow);

                    mRow++; mCol = 1;
                    mExcelView.setCellValue(mRow, incDate, "Year Variance");
                    mExcelView.setCellAlignment(mRow, int7, HorizontalAlignment.Right);
                    // Variance of the report's summed year budgets against its summed year
                    // actuals, with the same sign rule as the group lines.
                    mExcelView.setCellValue(mRow, int7, (rep1YMAccumBuget - rep1YAccumDisp));
                    mExcelView.setRowFontBold(mRow);
                }
            }
            catch (Exception Ex)
            {
                // Keeps the original error as the inner exception.
                throw new Exception("Could not run report", Ex);
            }
            // The report date is passed as both the start and end of the reported period.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, "Revenue Centre Income vs Budgets", Comment, pStartDate, pStartDate);
        }
    }
}
