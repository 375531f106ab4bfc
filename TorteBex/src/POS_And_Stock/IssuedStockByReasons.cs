/*
 * Builds the "Issued Stock By Reason" spreadsheet: stock issue records in the chosen period whose
 * reason matches a LIKE pattern, sorted by reason then product name. A bold subtotal row follows
 * each reason group, and a grand total comes at the end. Each record's quantity and cost are
 * worked out by bulk scaling, a SdlCache.doStockProductFractionUnits split into master and smaller
 * units, and cost from the record's or the product's cost price. The group break relies on the
 * ORDER BY keeping equal reasons together; currentReason and subTotal carry the open group between
 * loop passes.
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
    public class IssuedStockByReasons
    {
        private ClosedXML excelView;
        private int row;
        private int col;

        /// <summary>
        /// An empty or null pReason selects every reason; otherwise pReason is trimmed and matched
        /// with LIKE, so a % or _ inside it still acts as a wildcard. The dates are passed
        /// unchanged, time of day included.
        /// </summary>
        public Report IssuedStockByReasonsReport(DateTime pStartDate, DateTime pEndDate, string pReason)
        {
            string tSQLSTR, title1;
            List<string> description = new List<string>();
            title1 = "Issued Stock By Reason";

            description.Add("This report displays a list of all stock issued within the user specified time period.");
            description.Add("Included in the report are the products issued, the quantity of each issued, from what storage it was issued as well as the reasons for issuing out the stock.");
            description.Add("Option exists to select one or all reasons, grouped accordingly.");

            excelView = new ClosedXML("Issued Stock By Reason");
            row = 1; col = 1;

            //Header--Start Set Column Widths
            excelView.setRowFontBold(row);
            excelView.addRowToColumnHeadersRange(row);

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

            excelView.setColWidth(col, 15);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, HorizontalAlignment.Left);
            excelView.setColFormat(col, "dd/MM/yyyy HH:mm");
            excelView.setCellValue(row, col, "Date Issued");
            col++;

            excelView.setColWidth(col, 16);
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
            DataTable dbt;
            DBParam tParms;

            List<DBParam> mParams = new List<DBParam>();

            if (!string.IsNullOrEmpty(pReason))
            {
                // Straight apostrophes are replaced by the typographic one before the value
                // becomes the @Reason parameter.
                pReason = pReason.Trim().Replace("'", "’");
            }
            else { pReason = "%"; }
            // The receiving user's name is built in SQL from first and last name, with ISNULL
            // turning a missing part into an empty string. The other result indices are read the
            // same way as in the per-employee issued stock query.
            tSQLSTR = @"SELECT (SELECT ISNULL(FirstName, '') + ' ' + ISNULL(LastName, '')FROM SdUsers WHERE SdUsers.UserID = stock.ReceivingUserID) AS ReceivingUser,stock.ProductID,stock.Quantity,stock.StorageAreaID,stock.DateIssued,stock.ProductName,stock.Measurement,stock.CostPrice,stock.Reason,stock.RecipeID FROM SdlIssuedStock as stock WHERE stock.DateIssued>=@StartDate AND stock.DateIssued<=@EndDate AND stock.Reason Like @Reason ORDER BY stock.Reason, stock.ProductName";
            tParms = new DBParam() { Name = "@StartDate", DBType = System.Data.DbType.DateTime, Value = pStartDate };
            mParams.Add(tParms);
            tParms = new DBParam() { Name = "@EndDate", DBType = System.Data.DbType.DateTime, Value = pEndDate };
            mParams.Add(tParms);
            tParms = new DBParam() { Name = "@Reason", DBType = System.Data.DbType.String, Value = pReason };
            mParams.Add(tParms);

            //End SQL Query

            dbt = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(tSQLSTR, mParams));
            string currentReason = "";
            decimal subTotal = 0m, grandTotal = 0m;
            foreach (DataRow dbr in dbt.Rows)
            {
                string displayname = SBase.Utils.SQLObjectGetString(dbr[0]);
                SdhProduct sP = SdlCache.GetProduct(SBase.Utils.SQLObjectGetId(dbr[1]));
                decimal quantity = Convert.ToDecimal(dbr[2]);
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

                // A change of reason closes the previous group: its subtotal goes in the current
                // row, then one blank row follows. While currentReason is still empty no subtotal
                // is written, so records with an empty reason keep their cost in subTotal and it
                // is reported with the next group.
                if (reason != currentReason && !string.IsNullOrEmpty(currentReason))
                {
                    excelView.setRowFontBold(row);
                    excelView.setCellAlignment(row, 8, HorizontalAlignment.Right);
                    excelView.setCellValue(row, 7, currentReason + " Total :");
                    excelView.setCellValue(row, 8, subTotal);
                    subTotal = 0;
                    row++; row++;
                }
                currentReason = reason;
                decimal blank = 0; SdhProduct nSp = null;
                excelView.setCellValue(row, 1, displayname);
                // The stored product name wins over the cached one; a recipe name is appended to
                // the description when RecipeID is above zero.
                excelView.setCellValue(row, 2, string.IsNullOrEmpty(productName) ? sP.Name : productName);
                excelView.setCellValue(row, 3, sP.Description + (recipe != null ? " (" + recipe.Name + ")" : ""));
                // Bulk scaling: MeasurementTypeID 1 divides by 1000 and 2 by 1,000,000, e.g. 750
                // with type 1 becomes 0.75.
                if (sP.IsBulkProduct)
                {
                    if (sP.MeasurementTypeID == 1)
                        quantity = quantity / 1000m;
                    else if (sP.MeasurementTypeID == 2)
                        quantity = quantity / 1000000m;
                }
                // Splits quantity by reference into a master part and a remainder in blank, in the
                // units of nSp. If nSp comes back null, the product's SmallUnitsProductID is used.
                SdlCache.doStockProductFractionUnits(sP, ref quantity, ref blank, ref nSp);
                if (nSp == null)
                {
                    nSp = SdlCache.GetProduct(sP.SmallUnitsProductID);
                }
                excelView.setCellValue(row, 4, (sP.MeasurementTypeID == 0 ? Math.Truncate(quantity) : quantity) + " x " + SdlCache.GetProductMeasurementString(sP));
                excelView.setCellValue(row, 5, blank > 0 ? blank.ToString("0.####") + (nSp != null ? " x " + SdlCache.GetProductMeasurementString(nSp) : "") : "");
                excelView.setCellValue(row, 6, SdlCache.GetStorageAreaName(tStoreID));
                excelView.setCellValue(row, 7, SBase.Utils.SQLObjectGetDateTime(dbr[4]).ToString("dd/MM/yyyy  HH:mm"));
                // Base cost is the record's CostPrice when above zero, otherwise the product's,
                // times the master quantity. A bulk remainder adds cost through nSp's scaled
                // SalesQuantity: cost 20, quantity 1, remainder 250, type 1, nSp.SalesQuantity 1
                // give 20 + 20 × 0.001 × 250 = 25.
                decimal priceTotal = costPrice > 0 ? costPrice * quantity : sP.CostPrice * quantity, costSmallUnitsChild;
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
                // The same cost feeds both totals; subTotal resets at each reason break,
                // grandTotal never does.
                subTotal += priceTotal;
                grandTotal += priceTotal;
                excelView.setCellValue(row, 8, priceTotal);
                excelView.setCellValue(row, 9, reason);

                decimal measurementfactor = SdlUtils.SdhProducts.GetCurrentBalanceInStorageArea(sP.ProductID, tStoreID);

                if (!sP.IsBulkProduct)
                    measurementfactor = measurementfactor / (sP.SalesQuantity > 0 ? sP.SalesQuantity : 1);
                else if (sP.MeasurementTypeID == 1)
                    measurementfactor = measurementfactor / 1000m;
                else if (sP.MeasurementTypeID == 2)
                    measurementfactor = measurementfactor / 1000000m;
                
                SdlCache.doStockProductFractionUnits(sP, ref measurementfactor, ref blank, ref nSp);

                row++;
            }

            // After the loop the last group is still open; its subtotal goes in the row after the
            // last record, but only when there were rows.
            if (dbt.Rows.Count > 0)
            {
                excelView.setRowFontBold(row);
                excelView.setCellAlignment(row, 8, HorizontalAlignment.Right);
                excelView.setCellValue(row, 7, currentReason + " Total :");
                excelView.setCellValue(row, 8, subTotal);
            }
            // The grand total sits one blank row below; with no records it lands in row 4 as 0.00.
            row++; row++;
            excelView.setRowFontBold(row);
            excelView.setCellValue(row, 7, "Grand Total :");
            excelView.setCellAlignment(row, 8, HorizontalAlignment.Right);
            excelView.setCellValue(row, 8, grandTotal.ToString("0.00"));

            return ReportConverter.Converter.ConvertFromExcel(excelView, title1, description, pStartDate, pEndDate);
        }

    }
}
