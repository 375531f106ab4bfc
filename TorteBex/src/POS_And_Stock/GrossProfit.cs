/*
 * Builds a per-product gross-profit spreadsheet for a date-time range and hands it to the report
 * converter. A single grouped query over sales transactions returns quantity, sales amount, cost
 * total and tax for each qualifying product. The loop then derives exclusive sales, average cost,
 * profit and percent for each row, and accumulates totals that a final bold row reports. The
 * mExcelView, row and col fields carry the spreadsheet and write position through the method and
 * are reset on each call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using ClosedXML.Excel;
using SdlUtils;
using SdlUtils.Structs;
using DatabaseHandlers;
using System.Drawing;
using TorteBex.ReportConverter;
using SBase;

namespace TorteBex.POS_And_Stock
{
    /// <summary>
    /// Calculates and represents the gross profit of the over a time period by determining the total quantity of each product sold during this time period,
    /// and then determining the cost prices / Unit and subtracting the sum of this cost price from the total amount of sales for this item.
    /// </summary>
    public class GrossProfit
    {
        /// <summary>
        /// Spreadsheet being built; it is created fresh on every call.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Current 1-based write position. Row 1 holds the headings, and product rows start at row
        /// 2.
        /// </summary>
        private int row, col;
        
        #region report control
        /// <summary>
        /// Actual reporting happens here. Builds report table that is passed on to be displayed on screen.
        /// </summary>
        public Report GrossProfitReport(DateTime pStartDate, DateTime pEndDate, bool pByCreated)
        {
            string headertitle;
            List<string> Notes = new List<string>();
            List<string> Flags = new List<string>();

            // The flag text shows the range to the minute. The query uses the full date-time
            // values as given, without widening them to whole days.
            Flags.Add("Generated for " + pStartDate.ToString("dd/MM/yyyy HH:mm ") + "to " + pEndDate.ToString("dd/MM/yyyy HH:mm"));

            headertitle = "Gross Profit";
            Notes.Add("This report calculates the gross profit of all stock items sold on and between the user specified time period.");
            Notes.Add("The gross profit amount is calculated as follows: (Total Selling Amount) - (Average Cost price per unit x Quantity sold).");
            Notes.Add("Please Note : This report is date and time dependent.");

            mExcelView = new ClosedXML("Gross Profit");
            row = 1;
            col = 1;
            mExcelView.addRowToColumnHeadersRange(row);
            mExcelView.setRowFontBold(row);
            mExcelView.setColWidth(col, 17);
            mExcelView.setColFontSize(col, 8);
            mExcelView.setColAlignment(col, HorizontalAlignment.Left);
            mExcelView.setCellValue(row, col, "Product");
            col++;
            mExcelView.setColWidth(col, 14);
            mExcelView.setColFontSize(col, 8);
            mExcelView.setColAlignment(col, HorizontalAlignment.Center);
            mExcelView.setCellValue(row, col, "Qty Sold");
            col++;
            mExcelView.setColWidth(col, 16);
            mExcelView.setColFontSize(col, 8);
            mExcelView.setColAlignment(col, HorizontalAlignment.Right);
            mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(row, col, "Average Cost / Unit (Excl.)");
            col++;
            mExcelView.setColWidth(col, 16);
            mExcelView.setColFontSize(col, 8);
            mExcelView.setColAlignment(col, HorizontalAlignment.Right);
            mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(row, col, "Total Cost (All Units) (Excl.)");
            col++;
            mExcelView.setColWidth(col, 16);
            mExcelView.setColFontSize(col, 8);
            mExcelView.setColAlignment(col, HorizontalAlignment.Right);
            mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(row, col, "Total Sales (Excl.)");
            col++;
            mExcelView.setColWidth(col, 11);
            mExcelView.setColFontSize(col, 8);
            mExcelView.setColAlignment(col, HorizontalAlignment.Right);
            mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(row, col, "VAT");
            col++;
            mExcelView.setColWidth(col, 16);
            mExcelView.setColFontSize(col, 8);
            mExcelView.setColAlignment(col, HorizontalAlignment.Right);
            mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(row, col, "Total Sales (Incl.)");
            col++;
            mExcelView.setColWidth(col, 16);
            mExcelView.setColFontSize(col, 8);
            mExcelView.setColAlignment(col, HorizontalAlignment.Right);
            mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(row, col, "Gross Profit (Excl.)");
            col++;
            mExcelView.setColWidth(col, 15);
            mExcelView.setColFontSize(col, 8);
            mExcelView.setColAlignment(col, HorizontalAlignment.Right);
            mExcelView.setCellValue(row, col, "Gross Profit % (Excl.)");
            col++;
            row++;

            DBParam DBParam;
            List<DBParam> DBParams = new List<DBParam>();
            string strSQL;
            // Result columns by index: 0 product, 1 total quantity, 2 average selling price, 3
            // all-time average goods-received price for the product, 4 summed amount, 5 summed
            // cost price times quantity, 6 sum of the five tax columns with nulls counted as zero.
            // ISNULL turns empty aggregates into zero, so the Convert calls below always see
            // numbers. Only stock items, recipes or small products that are not bulk products
            // qualify.
            strSQL = "SELECT	trans.ProductID ," +
                        "ISNULL(SUM(trans.Quantity),0) ," +
                        "ISNULL(AVG(trans.UnitPrice),0) ," +
                        "ISNULL( (SELECT " +
                                        "AVG(SdlGoodsReceivedDetail.UnitPrice) " +
                                        "FROM " +
                                        "SdlGoodsReceivedDetail " +
                                        "WHERE SdlGoodsReceivedDetail.ProductID=trans.ProductID)" +
                        ",0) ," +
                        "ISNULL(SUM(trans.Amount),0) ," +
                        "ISNULL(SUM(trans.CostPrice * trans.Quantity),0) ," +
                        "ISNULL(SUM(ISNULL(trans.Tax1,0)) + SUM(ISNULL(trans.Tax2,0)) + SUM(ISNULL(trans.Tax3,0)) + SUM(ISNULL(trans.Tax4,0)) + SUM(ISNULL(trans.Tax5,0)),0) " +
                        "FROM SdTransactions AS trans WHERE " +
                        "trans.ProductID IN " +
                        "(SELECT ProductID FROM SdlProducts WHERE (StockItem=" + DatabaseHandler.SQLBoolean(true) + " OR IsRecipe=" + DatabaseHandler.SQLBoolean(true)
                                       + " OR IsSmallProduct=" + DatabaseHandler.SQLBoolean(true) + ") AND IsBulkProduct=" + DatabaseHandler.SQLBoolean(false) + ") ";
            // pByCreated chooses whether the range applies to the transaction's creation time or
            // its effective time.
            if (pByCreated)
            {
                strSQL += " AND trans.DateCreated>=@StartDate AND trans.DateCreated<=@EndDate ";
            }
            else
            {
                strSQL += " AND trans.DateEffective>=@StartDate AND trans.DateEffective<=@EndDate ";
            }
            // Excludes transactions without a storage area, those with a cancelling transaction id
            // set, and those booked to account 1.
            strSQL +=    "AND trans.StorageAreaID IS NOT NULL  AND  trans.Cancel_TransactionID IS NULL   " +
                        "AND (trans.AccountID <> 1 OR trans.AccountID IS NULL) " +
                        "GROUP BY trans.ProductID";

            DBParam = new DBParam();
            DBParam.Name = "@StartDate";
            DBParam.DBType = DbType.DateTime;
            // Dates are passed unchanged, so the time of day in each bound decides which
            // transactions fall inside.
            DBParam.Value = pStartDate;
            DBParams.Add(DBParam);
            DBParam = new DBParam();
            DBParam.Name = "@EndDate";
            DBParam.DBType = DbType.DateTime;
            DBParam.Value = pEndDate;
            DBParams.Add(DBParam);
         
           
            DataTable tblProducts = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(strSQL,DBParams));
            decimal CostPriceTotal = 0;
            decimal TotalSales = 0;
            decimal TotalSalesExcl = 0;
            decimal TotalTax= 0;
            decimal TotalGrossCalc = 0;
            decimal AverageCost = 0;
            int ProductID = 0;
            decimal QtySold = 0;
            decimal TotalCost = 0;
            decimal GrossProfit;
            decimal GrossProfitPerc = 0;
            string strGrossPercent = "";

            // Column 8 gets a plain two-decimal format first. The currency format is set on it
            // again when the totals row is written.
            mExcelView.setColFormat(8, "0.00");
            foreach (DataRow dr in tblProducts.Rows)
            {
                AverageCost = 0;
                ProductID = Utils.SQLObjectGetId(dr[0]);
                QtySold = Convert.ToDecimal(dr[1]);
                decimal AveragePrice = Convert.ToDecimal(dr[2]); 
                decimal AverageGRCost = Convert.ToDecimal(dr[3]);
                decimal Total_Row_Tax = Convert.ToDecimal(dr[6]);
                decimal TotalSalesIncl = Convert.ToDecimal(dr[4]);
                // Stored amounts include tax, so exclusive sales are the amount minus the summed
                // tax: 115.00 with 15.00 tax gives 100.00.
                TotalSalesExcl = TotalSalesIncl - Total_Row_Tax;
                CostPriceTotal = Convert.ToDecimal(dr[5]);
                // Average cost per unit is total cost over quantity, and zero when no positive
                // quantity was sold: a cost of 60.00 for 4 units gives 15.00.
                if (QtySold > 0)
                {
                    AverageCost = CostPriceTotal / QtySold;
                }
                else
                {
                    AverageCost = 0;
                }
                
                // Profit and percent use exclusive sales. A zero or negative sales figure is
                // replaced by 1 as the divisor, so the percent becomes the raw profit times 100.
                // With 100.00 sales and 60.00 cost, profit is 40.00, which is 40.00%.
                GrossProfit = TotalSalesExcl - CostPriceTotal;
                GrossProfitPerc = (GrossProfit / (TotalSalesExcl <= 0 ? 1 : TotalSalesExcl)) *100;
                mExcelView.setCellAlignment(row, 2, HorizontalAlignment.Center);
                mExcelView.setCellAlignment(row, 3, HorizontalAlignment.Right);
                mExcelView.setCellAlignment(row, 4, HorizontalAlignment.Right);
                mExcelView.setCellAlignment(row, 5, HorizontalAlignment.Right);
                mExcelView.setCellAlignment(row, 6, HorizontalAlignment.Right);
                mExcelView.setCellAlignment(row, 7, HorizontalAlignment.Right);
                mExcelView.setCellAlignment(row, 8, HorizontalAlignment.Right);
                mExcelView.setCellAlignment(row, 9, HorizontalAlignment.Right);
                SdhProduct product = SdlCache.GetProduct(ProductID);
                // The name comes from a product lookup by id, while the measurement text uses the
                // cached product object.
                mExcelView.setCellValue(row, 1, SdhProducts.GetProductName(ProductID));
                mExcelView.setCellValue(row, 2, QtySold.ToString() + " x " + SdlCache.GetProductMeasurementString(product));
                mExcelView.setCellValue(row, 3, AverageCost);
                mExcelView.setCellValue(row, 4, CostPriceTotal);
                mExcelView.setCellValue(row, 5, TotalSalesExcl);
                mExcelView.setCellValue(row, 6, Total_Row_Tax);
                mExcelView.setCellValue(row, 7, TotalSalesExcl + Total_Row_Tax);

                //Check Cost Price
                if (CostPriceTotal > 0 && (TotalSalesExcl + Total_Row_Tax) == 0)
                {
                    // With a cost but zero inclusive sales, profit is recomputed from the
                    // inclusive amount and written back. This also changes the value added to the
                    // totals, but the percent above was already calculated from the earlier value.
                    mExcelView.setCellValue(row, 8, GrossProfit = TotalSalesIncl - CostPriceTotal);
                }
                else
                    if (CostPriceTotal > 0 && (TotalSalesExcl + Total_Row_Tax) > 0)
                    {
                        // Cost and inclusive sales are both positive, so the exclusive profit is
                        // shown as calculated.
                        mExcelView.setCellValue(row, 8, GrossProfit);
                    }
                    else 
                        if (CostPriceTotal <= 0)
                        {
                            // A zero or negative cost shows red text instead of a figure, but the
                            // computed profit is still added to the totals below. A positive cost
                            // with negative inclusive sales matches no branch and leaves column 8
                            // empty.
                            mExcelView.setCellFontColor(row, 8, Color.Red);
                            mExcelView.setCellValue(row, 8, "No cost price");
                        }

                // TotalSales collects inclusive amounts, so exclusive totals are recovered later
                // by subtracting TotalTax.
                TotalGrossCalc = TotalGrossCalc + GrossProfit;
                TotalCost = TotalCost + CostPriceTotal;
                TotalSales = TotalSales + TotalSalesIncl;
                TotalTax = TotalTax + Total_Row_Tax; 

                // The percent is written as text with two decimals and a percent sign, not as a
                // number.
                strGrossPercent = GrossProfitPerc.ToString("0.00");
                mExcelView.setCellValue(row, 9, strGrossPercent.ToString() + "%");
                row++;
            }
            // One blank row separates the product rows from the bold totals row.
            row++;
            mExcelView.setRowFontBold(row);
            mExcelView.setCellAlignment(row, 4, HorizontalAlignment.Right);
            mExcelView.setCellValue(row, 4, "Totals :");
            mExcelView.setCellAlignment(row, 5, HorizontalAlignment.Right);
            mExcelView.setColFormat(5, mExcelView.getCurrencyFormat());
            // The exclusive total is the summed inclusive sales minus the summed tax.
            mExcelView.setCellValue(row, 5, TotalSales - TotalTax);
            mExcelView.setCellAlignment(row, 6, HorizontalAlignment.Right);
            mExcelView.setColFormat(6, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(row, 6,TotalTax);
            mExcelView.setCellAlignment(row, 7, HorizontalAlignment.Right);
            mExcelView.setColFormat(7, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(row, 7, TotalSales);
            mExcelView.setCellAlignment(row, 8, HorizontalAlignment.Right);
            mExcelView.setColFormat(8, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(row, 8, TotalGrossCalc);
            mExcelView.setCellAlignment(row, 9, HorizontalAlignment.Right);
            // The overall percent divides total profit by exclusive total sales, using 1 when that
            // total is zero or negative: 40.00 profit on 100.00 gives 40.00%.
            mExcelView.setCellValue(row, 9, ((TotalGrossCalc / (TotalSales - TotalTax > 0 ? TotalSales - TotalTax : 1) * 100).ToString("0.00")) + "%");
            // The converter receives both the range flag and the notes along with the dates.
            return Converter.ConvertFromExcel(mExcelView, headertitle, Flags, Notes, pStartDate, pEndDate,true);
        }
        #endregion
    }
}
