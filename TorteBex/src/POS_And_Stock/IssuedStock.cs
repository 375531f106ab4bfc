/*
 * Builds the "Issued Stock" spreadsheet: one row per stock issue record dated in the chosen
 * period, optionally only those received by one user, followed by a grand total of cost. For each
 * record, the user, product and recipe names come from SdlCache. The stored quantity is scaled and
 * split by SdlCache.doStockProductFractionUnits into a master quantity and a smaller-unit
 * remainder. Cost comes from the record's own cost price or the product's cached cost. The
 * excelView, row and col fields are the worksheet and its cursor, reset on each call.
 */
using SdlUtils;
//using SdlUtils.Helpers;
using SdlUtils.Structs;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

namespace TorteBex.POS_And_Stock
{
    public class IssuedStock
    {
        private ClosedXML excelView;
        private int row;
        private int col;

        /// <summary>
        /// A pEmployee above zero limits rows to that receiving user's ID; zero or less reports
        /// every user.
        /// </summary>
        public Report IssuedStockReport(DateTime pStartDate, DateTime pEndDate, int pEmployee)
        {
            string tSQLSTR, title1;
            // Moves the end to the last second of the end day so records issued that day pass the
            // <= test.
            pEndDate = pEndDate.AddDays(1).AddSeconds(-1);
            List<string> description = new List<string>();
            title1 = "Issued Stock";

            description.Add("This report displays a list of all stock issued within the user specified time period.");
            description.Add("Option exists to display stock issued only by a certain employee or all employees.");

            excelView = new ClosedXML("Issued Stock");
            row = 1; col = 1;
            string tName = SdlCache.GetSharedTableName("SdAccounts");
            List<DBParam> mParams = new List<DBParam>();

            //Header--Start Set Column Widths
            excelView.setRowFontBold(row);
            excelView.addRowToColumnHeadersRange(row);

            // Columns set here (1 user, 2 product, 3 description, 4 master qty, 5 smaller qty, 6
            // storage area, 7 date, 8 cost, 9 reason) are written by number in the loop, so the
            // two must match.
            excelView.setColWidth(col, 14);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, HorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Receiving User");
            col++;

            excelView.setColWidth(col, 17);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, HorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Product");
            col++;

            excelView.setColWidth(col, 17);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, HorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Product Description");
            col++;

            excelView.setColWidth(col, 19);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, HorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Master Quantity Issued");
            col++;

            excelView.setColWidth(col, 19);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, HorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Smaller Quantity Issued");
            col++;

            excelView.setColWidth(col, 16);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, HorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Storage Area");
            col++;

            excelView.setColWidth(col, 19);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, HorizontalAlignment.Left);
            excelView.setColFormat(col, "dd/MM/yyyy HH:mm");
            excelView.setCellValue(row, col, "Date Issued");
            col++;

            excelView.setColWidth(col, 12);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, HorizontalAlignment.Right);
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Total Cost Price");
            col++;

            excelView.setColWidth(col, 20);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, HorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Issue Reason");
            row++;
            //Header--End

            //SQL Query
            tSQLSTR = @"SELECT stock.ReceivingUserID,stock.ProductID,stock.Quantity,stock.StorageAreaID,stock.DateIssued,stock.ProductName,stock.Measurement,stock.CostPrice,stock.Reason,stock.RecipeID FROM SdlIssuedStock as stock WHERE stock.DateIssued>=@StartDate AND stock.DateIssued<=@EndDate";
            if (pEmployee > 0)
            {
                tSQLSTR += " AND ReceivingUserID=" + SBase.Utils.SQLSetIdStr(pEmployee);
            }
            DBParam tParms = new DBParam() { Name = "@StartDate", DBType = System.Data.DbType.DateTime, Value = pStartDate.Date };
            mParams.Add(tParms);
            tParms = new DBParam() { Name = "@EndDate", DBType = System.Data.DbType.DateTime, Value = pEndDate.Date.AddDays(1).AddSeconds(-1) };
            mParams.Add(tParms);

            //End SQL Query

            DataTable dbt = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(tSQLSTR, mParams));
            decimal grandTotal = 0m, subTotal = 0m;
            foreach (DataRow dbr in dbt.Rows)
            {
                // Indices follow the SELECT list: 0 user, 1 product, 2 quantity, 3 storage area, 4
                // date issued, 5 stored product name, 7 cost price, 8 reason, 9 recipe; index 6 is
                // not read.
                string displayname = SdlCache.UserDisplayName(SBase.Utils.SQLObjectGetId(dbr[0]));
                SdhProduct sP = SdlCache.GetProduct(SBase.Utils.SQLObjectGetId(dbr[1]));
                decimal quantity = System.Convert.ToDecimal(dbr[2]);
                int tStoreID = SBase.Utils.SQLObjectGetId(dbr[3]);
                string productName = SBase.Utils.SQLObjectGetString(dbr[5]);
                decimal costPrice = SBase.Utils.SQLObjectGetDecimal(dbr[7]);
                string reason = SBase.Utils.SQLObjectGetString(dbr[8]);
                int recipeID = SBase.Utils.SQLObjectGetId(dbr[9]);
                SdhProduct recipe = null;
                if (recipeID > 0)
                {
                    recipe = SdlCache.GetProduct(recipeID);
                }
                decimal blank = 0; SdhProduct nSp = null;
                excelView.setCellValue(row, 1, displayname);

                // The stored product name wins, with the cached product's name used when it is
                // empty. The description gets the recipe name in parentheses when the record has a
                // RecipeID above zero.
                excelView.setCellValue(row, 2, string.IsNullOrEmpty(productName) ? sP.Name : productName);
                excelView.setCellValue(row, 3, sP.Description + (recipe != null ? " (" + recipe.Name + ")" : ""));
                // Bulk quantities are scaled down: MeasurementTypeID 1 divides by 1000 and 2 by
                // 1,000,000, e.g. 2500 with type 1 becomes 2.5.
                if (sP.IsBulkProduct)
                {
                    if (sP.MeasurementTypeID == 1)
                        quantity = quantity / 1000m;
                    else if (sP.MeasurementTypeID == 2)
                        quantity = quantity / 1000000m;
                }
                // The helper takes quantity, blank and nSp by reference. It may change quantity
                // and fill blank with a remainder in nSp's units. When nSp is still null
                // afterwards, the product's SmallUnitsProductID is looked up instead.
                SdlCache.doStockProductFractionUnits(sP, ref quantity, ref blank, ref nSp);
                if (nSp == null)
                {
                    nSp = SdlCache.GetProduct(sP.SmallUnitsProductID);
                }
                // Products with MeasurementTypeID 0 show only the whole part, e.g. 3.75 shows as
                // 3.
                excelView.setCellValue(row, 4, (sP.MeasurementTypeID == 0 ? Math.Truncate(quantity) : quantity) + " x " + SdlCache.GetProductMeasurementString(sP));
                excelView.setCellValue(row, 6, SdlCache.GetStorageAreaName(tStoreID));
                excelView.setCellValue(row, 7, SBase.Utils.SQLObjectGetDateTime(dbr[4]).ToString("dd/MM/yyyy  HH:mm"));
                // Base cost is the master quantity times the record's CostPrice when above zero,
                // otherwise times the cached product's CostPrice. The remainder adds cost only
                // when the record has its own cost price and nSp is set.
                decimal priceTotal = costPrice > 0 ? costPrice * quantity : sP.CostPrice * quantity, costSmallUnitsChild;
                // Bulk remainders are costed through nSp's SalesQuantity, scaled like the quantity
                // above. Non-bulk remainders are costed as a share of the master unit: cost 12,
                // master qty 2, remainder 3, nSp.SalesQuantity 1 and sP.SalesQuantity 6 give 24 +
                // 12 × 1 × 3 / 6 = 30. A SalesQuantity of zero or less counts as 1.
                if (sP.IsBulkProduct && nSp != null)
                {
                    costSmallUnitsChild = 0;
                    if (sP.MeasurementTypeID == 1)
                        costSmallUnitsChild = nSp.SalesQuantity / 1000m;
                    else if (sP.MeasurementTypeID == 2)
                        costSmallUnitsChild = nSp.SalesQuantity / 1000000m;
                    priceTotal = priceTotal + (costPrice > 0 && nSp != null ? (costPrice * (costSmallUnitsChild * blank)) : 0);
                }
                else
                    priceTotal = priceTotal + (costPrice > 0 && nSp != null ? (costPrice * (nSp.SalesQuantity * blank / (sP.SalesQuantity > 0 ? sP.SalesQuantity : 1))) : 0);
                grandTotal += priceTotal; subTotal += priceTotal;
                excelView.setCellValue(row, 8, priceTotal);
                excelView.setCellValue(row, 9, reason);

                // The smaller-quantity cell shows the remainder left by the split, up to four
                // decimals, and stays empty when there is none.
                excelView.setCellValue(row, 5, blank > 0 ? blank.ToString("0.####") + (nSp != null ? " x " + SdlCache.GetProductMeasurementString(nSp) : "") : "");

                row++;
            }
            // Two rows are skipped before the grand total; with no records it lands in row 4 as
            // 0.00.
            row++; row++;
            excelView.setRowFontBold(row);
            excelView.setCellValue(row, 7, "Grand Total :");
            excelView.setCellValue(row, 8, grandTotal.ToString("0.00"));

            return ReportConverter.Converter.ConvertFromExcel(excelView, title1, description, pStartDate, pEndDate);
        }

    }
}
