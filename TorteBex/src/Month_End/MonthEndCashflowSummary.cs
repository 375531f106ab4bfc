/*
 * Builds a cashflow summary sheet for one month-end and converts it into a Report. The month-end
 * date is looked up first because the query needs it to pick out future-dated deposits. A single
 * SQL statement then returns three sums for that month-end, which are laid out on every second row
 * in column 2. A formula row then adds payments and refunds. The formula refers to fixed cell
 * positions, so it must stay in step with the row steps and with mRow starting at 1.
 */
using System;
using DatabaseHandlers;
using SBase;
using SdlUtils.Structs;
using System.Data;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Windows.Forms;
using ClosedXML.Excel;
using TorteBex.ReportConverter;

namespace TorteBex.Month_End
{
    public class MonthEndCashflowSummary
    {
        private ClosedXML mExcelView;
        /// <summary>
        /// Row cursor. The fixed steps below put the three sums on rows 3, 5 and 7 and the bank
        /// total on row 9.
        /// </summary>
        private int mRow = 1;

        public Report GetMonthEndCashflowSummaryReport(int pMonthEndID)
        {
            mExcelView = new ClosedXML("Cashflow Summary");

            // Falls back to the current time when the ID has no month-end row. That also shifts
            // which deposits count as future dated.
            DateTime lMonthEndDate = getMonthEndDate(pMonthEndID);

            List<string> lHints = new List<string>() { 
                "This report generates a summary of the cashflow for the user selected Month-end.",
                "Total payments received, future dated deposits received, refunds paid and the total as reflected in the bank can be viewed on the report."
            };

            List<string> lTitles = new List<string>() { 
                string.Format("Cashflow Summary for Month-end ({0} - {1:MMMM yyyy})", pMonthEndID, lMonthEndDate)
            };

            //set column widths
            mExcelView.setColWidth(1, 60);
            mExcelView.setColWidth(2, 15);
            mExcelView.setColWidth(3, 55);


            mExcelView.setColAlignment(2, HorizontalAlignment.Right);

            // A SELECT made only of scalar subqueries, with no FROM, returns exactly one row, and
            // a sum with no matching transactions gives NULL. Column 0 sums every payment for the
            // month-end. Column 1 is the subset of those payments with a reservation and a
            // DateEffective after the month-end date. Column 2 sums expenses whose type is active
            // and flagged ShowRefund.
            string lSql = @"SELECT 
            (SELECT SUM(Amount) FROM SdTransactions (NOLOCK) WHERE MonthEndID= " + pMonthEndID.ToString() + @" AND PaymentTypeID IS NOT NULL),
            (SELECT SUM(Amount) FROM SdTransactions (NOLOCK) WHERE MonthEndID= " + pMonthEndID.ToString() + @" AND DateEffective>@MonthEndDate AND ReservationID IS NOT NULL AND PaymentTypeID IS NOT NULL),
            (SELECT SUM(Amount) FROM SdTransactions (NOLOCK) WHERE MonthEndID= " + pMonthEndID.ToString() + @" AND ExpenseTypeID IS NOT NULL AND ExpenseTypeID IN 
                  (SELECT SdlExpenseTypes.ExpenseTypeID FROM SdlExpenseTypes (NOLOCK) WHERE SdlExpenseTypes.IsActive=" + DatabaseHandler.SQLBoolean(true) + @" AND SdlExpenseTypes.ShowRefund=" + DatabaseHandler.SQLBoolean(true) + @")
            )";

            try
            {
                List<DBParam> lParams = new List<DBParam>();
                DBParam lParam = new DBParam();
                //dates
                lParam.Name = "@MonthEndDate";
                lParam.DBType = DbType.DateTime;
                lParam.Value = lMonthEndDate;
                lParams.Add(lParam);

                DataTable lData = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(lSql, lParams));
                // The statement always yields one row, so this block runs whenever the query
                // succeeds.
                if (lData.Rows.Count > 0)
                {
                    mExcelView.setCellValue(mRow, 1, "Bank statement position");
                    mExcelView.setRowFontBold(mRow);
                    mRow++;
                    mRow++;
                    mExcelView.setCellValue(mRow, 1, "Total payments received");
                    mExcelView.setCellValue(mRow, 2, Utils.SQLObjectGetDecimal(lData.Rows[0].ItemArray[0]));
                    mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());

                    mRow++;
                    mRow++;
                    mExcelView.setCellValue(mRow, 1, "Future dated deposits received");
                    mExcelView.setCellValue(mRow, 2, Utils.SQLObjectGetDecimal(lData.Rows[0].ItemArray[1]));
                    mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                    // Future-dated deposits are already part of the payments total above, since
                    // both use the same month-end and payment-type filter. The bank total below
                    // does not add them a second time.
                    mExcelView.setCellValue(mRow, 3, "(deposits received that must be allocated to suspense account)");

                    mRow++;
                    mRow++;
                    mExcelView.setCellValue(mRow, 1, "Refunds paid");
                    mExcelView.setCellValue(mRow, 2, Utils.SQLObjectGetDecimal(lData.Rows[0].ItemArray[2]));
                    mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());

                    mRow++;
                    mRow++;
                    mExcelView.setCellValue(mRow, 1, "Total as reflected in the bank (Total payments received + Refunds paid)");
                    mExcelView.setRowFontBold(mRow);
                    // The formula adds the cells at (3, 2) and (7, 2), which are the payments and
                    // refunds rows written above. Moving either row means changing this reference
                    // too. Refunds are added as stored, so their sign decides whether they lower
                    // the total.
                    mExcelView.setCellFormula1(mRow, 2, "=(" + mExcelView.getCellName(3, 2) + "+" + mExcelView.getCellName(7, 2) + ")");
                    mExcelView.setCellFormat(mRow, 2, mExcelView.getCurrencyFormat());
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load the data", ex);
            }

            // Both date arguments are the current time, not the month-end date.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, "Cashflow Summary", lTitles, lHints, DateTime.Now, DateTime.Now, true);
        }

        private DateTime getMonthEndDate(int pMonthEndID)
        {
            DateTime lMonthEndDate = DateTime.Now;

            try
            {
                // With several rows the last one wins. With none, the current time is returned.
                DataTable lData = HelperClass.GetDataSetTable(HelperClass.GetDataSet1("SELECT MonthEndDate FROM SdlMonthEnds (NOLOCK) WHERE MonthEndID=" + pMonthEndID.ToString(), ""));
                foreach (DataRow lRow in lData.Rows)
                {
                    lMonthEndDate = Utils.SQLObjectGetDateTime(lRow[0]);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get Month-end Date", ex);
            }

            return lMonthEndDate;
        }
    }
}
