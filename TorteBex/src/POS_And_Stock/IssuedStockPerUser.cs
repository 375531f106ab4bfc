/*
 * Builds an Excel-style report of stock issued between two dates, grouped by the user who received
 * it, and converts it to a Report. The one public method writes a bold header row and queries
 * SdlIssuedStock for the period, sorted so each receiving user's rows come together. It then walks
 * the rows in order, writing one line per issue and a bold subtotal whenever the receiving user's
 * display name changes. Each line converts the stored quantity for display, splits it into master
 * and smaller units through SdlCache, and prices both parts; the user and grand totals are sums of
 * those prices. The worksheet and its row and column cursors are fields reset at the start of each
 * call, so calls on one instance must not overlap.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SdlUtils;
using SBase;
using System.Data;
using TorteBex.ReportConverter;

namespace TorteBex.POS_And_Stock
{
    /// <summary>
    /// This report displays a list of all stock issued between two dates, grouped by receiving user.
    /// </summary>
    public class IssuedStockPerUser
    {
        /// <summary>
        /// Worksheet under construction; a new one is created on every call and handed to the
        /// converter at the end.
        /// </summary>
        private ClosedXML excelView;
        
        /// <summary>
        /// Current 1-based write row: it advances one line per issue and two after each subtotal,
        /// which leaves a blank row between user groups.
        /// </summary>
        private int row;
        /// <summary>
        /// Used only while laying out the nine header columns; data rows write to fixed columns 1
        /// to 9, so those numbers must match the header order.
        /// </summary>
        private int col;
        /// <summary>
        /// The query bounds are widened to whole days: the start becomes midnight of its day and
        /// the end the last second of its day, so issues on either boundary day are included.
        /// </summary>
        public Report IssuedStockPerUserReport(DateTime pStartDate, DateTime pEndDate)
        {
            string title;
            List<string> subheadings = new List<string>();

            title = "Issued Stock Per User";
            subheadings.Add("This report displays a list of all stock issued within the user specified time period.");
           
            excelView = new ClosedXML("Issued Stock Per User");
           
            row = 1;
            col = 1;

	        excelView.setRowFontBold(row);
		    // Row 1 is registered as the column header row before the columns are configured.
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

            excelView.setColWidth(col, 19);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, HorizontalAlignment.Left);
            // Data rows write this column as preformatted text with its own date pattern, so the
            // text written there decides what is shown.
            excelView.setColFormat(col, "dd/MM/yyyy HH:mm");
            excelView.setCellValue(row, col, "Date Issued");
            col++;

            excelView.setColWidth(col, 12);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, HorizontalAlignment.Right);
            // Per-line costs and user subtotals are written as decimals, so this currency format
            // applies to them.
            excelView.setColFormat(col, excelView.getCurrencyFormat());
            excelView.setCellValue(row, col, "Total Cost Price");
            col++;

            excelView.setColWidth(col, 20);
            excelView.setColFontSize(col, 8);
            excelView.setColAlignment(col, HorizontalAlignment.Left);
            excelView.setCellValue(row, col, "Issue Reason");
            row++;

            // Sorting by the receiving user's first name and then by user ID keeps every issue for
            // one user contiguous, which the subtotal break below relies on.
            string strSQL = "SELECT stock.ReceivingUserID,stock.ProductID,stock.Quantity,stock.StorageAreaID,stock.DateIssued,stock.ProductName,stock.Measurement,stock.CostPrice,stock.Reason,stock.RecipeID FROM SdlIssuedStock as stock WHERE stock.DateIssued>=@StartDate AND stock.DateIssued<=@EndDate" +
                            " ORDER BY (SELECT FirstName FROM SdUsers WHERE UserID = stock.ReceivingUserID), stock.ReceivingUserID";

            var sqlParams = new List<SdlUtils.Structs.DBParam>();
            var param = new SdlUtils.Structs.DBParam
            {
                Name = "@StartDate",
                DBType = DbType.DateTime,
                Value = pStartDate.Date
            };
            sqlParams.Add(param);
            // Example: an end date of any day at 14:00 becomes that same day at 23:59:59, matched
            // by the inclusive <= in the query.
            param = new SdlUtils.Structs.DBParam
            {
                Name = "@EndDate",
                DBType = DbType.DateTime,
                Value = pEndDate.Date.AddDays(1).AddSeconds(-1)
            };
            sqlParams.Add(param);

            DataTable dt = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(strSQL, sqlParams));

            // Keep track of the user so we know when it changes to output a user total:
            string lastUserName = "";
            // userTotal is reset after each subtotal, while totalCost keeps running for the grand
            // total; the empty lastUserName means no group has started yet.
            decimal userTotal = 0;
            decimal totalCost = 0;
            foreach (DataRow dr in dt.Rows)
            {
                // Columns are read by position, so these indexes must follow the SELECT list
                // order; index 6 is selected but not read here.
                string receivingUserName = SdlCache.UserDisplayName(SBase.Utils.SQLObjectGetId(dr[0]));
                SdhProduct sdhProduct = SdlCache.GetProduct(Utils.SQLObjectGetId(dr[1]));
                decimal qty = Convert.ToDecimal(dr[2]);
                int storageAreaID = Utils.SQLObjectGetId(dr[3]);
                string productName = Utils.SQLObjectGetString(dr[5]);
                decimal costPrice = Utils.SQLObjectGetDecimal(dr[7]);
                string reason = Utils.SQLObjectGetString(dr[8]);
                int recipeid = Utils.SQLObjectGetId(dr[9]);
                SdhProduct recipeSdhProduct = null;
                // A positive recipe ID adds the recipe product's name in brackets to the
                // description column.
                if (recipeid > 0)
                {
                    recipeSdhProduct = SdlCache.GetProduct(recipeid);
                }

                // The empty starting name suppresses a subtotal before the first user; after that,
                // any change of display name closes the previous group.
                if (receivingUserName != lastUserName && !string.IsNullOrEmpty(lastUserName))
                {
                    // Output the user total:
                    excelView.setRowFontBold(row);
                    excelView.setCellAlignment(row, 8, HorizontalAlignment.Right);
                    excelView.setCellValue(row, 7, lastUserName + " Total :");
                    excelView.setCellValue(row, 8, userTotal);
                    userTotal = 0;
                    // Moves past the subtotal row and one blank row before the next user's first
                    // line.
                    row += 2;
                }


                decimal totalQty_SmallUnits = 0;
                decimal qty_SmallUnits = 0;
                SdhProduct fractionProduct = null;


                excelView.setCellValue(row, 1, receivingUserName);
                // The name stored with the issue takes precedence; the cached product name is used
                // only when the stored one is null or empty.
                excelView.setCellValue(row, 2, (string.IsNullOrEmpty(productName) ? sdhProduct.Name : productName));
                excelView.setCellValue(row, 3, sdhProduct.Description + (recipeSdhProduct != null ? " (" + recipeSdhProduct.Name + ")" : ""));
                // For bulk products, measurement type 1 is divided by 1000 and type 2 by 1000000,
                // so a stored 2500 of type 1 shows as 2.5; other types are left as stored.
                if (sdhProduct.IsBulkProduct)
                {
                    // Convert kg & L back for display purposes:
                    if (sdhProduct.MeasurementTypeID == 1)
                    {
                        // Kilograms:
                        qty = qty / 1000;
                    }
                    else if (sdhProduct.MeasurementTypeID == 2)
                    {
                        // Litres:
                        qty = qty / 1000000;
                    }
                }

                // qty, qty_SmallUnits and fractionProduct are passed by reference and may be
                // replaced; if no smaller-unit product comes back, the product's
                // SmallUnitsProductID is looked up instead.
                SdlCache.doStockProductFractionUnits(sdhProduct, ref qty, ref qty_SmallUnits, ref fractionProduct);
                if (fractionProduct == null)
                {
                    fractionProduct = SdlCache.GetProduct(sdhProduct.SmallUnitsProductID);
                }
                
                // For measurement type 0 the master quantity is truncated toward zero, so 3.75
                // shows as 3; other types show the full decimal.
                excelView.setCellValue(row, 4, ((sdhProduct.MeasurementTypeID == 0 ? Math.Truncate(qty) : qty).ToString() + " x " + SdlCache.GetProductMeasurementString(sdhProduct)));
                // The smaller quantity is shown only when positive, with up to four decimals, and
                // its unit only when a smaller-unit product was found.
                excelView.setCellValue(row, 5, (qty_SmallUnits > 0 ? qty_SmallUnits.ToString("0.####") + (fractionProduct != null ? " x " + SdlCache.GetProductMeasurementString(fractionProduct) : "") : ""));
                excelView.setCellValue(row, 6, SdlCache.GetStorageAreaName(storageAreaID));
                excelView.setCellValue(row, 7, Utils.SQLObjectGetDateTime(dr[4]).ToString("dd/MM/yyyy  HH:mm"));

                // Line cost starts as master quantity times the issue's stored cost price, falling
                // back to the product's current cost price when the stored one is zero or less.
                totalQty_SmallUnits = costPrice > 0 ? (costPrice * qty) : (sdhProduct.CostPrice * qty);
                // The smaller-unit part is priced only when the stored cost is positive. Bulk
                // example: type 1 with smaller-unit SalesQuantity 500 gives divisor 0.5; cost 20,
                // qty 2 and 3 smaller units give 20*2 + 20*(0.5*3) = 70. Other types keep divisor
                // 0 and add nothing.
                if (sdhProduct.IsBulkProduct && fractionProduct != null)
                {
                    decimal bulkToSmallUnitsDivisor = 0;
                    // Convert kg or l into grams or ml:
                    if (sdhProduct.MeasurementTypeID == 1)
                    {
                        // Kilograms:
                        bulkToSmallUnitsDivisor = fractionProduct.SalesQuantity / 1000;
                    }
                    else if (sdhProduct.MeasurementTypeID == 2)
                    {
                        // Litres:
                        bulkToSmallUnitsDivisor = fractionProduct.SalesQuantity / 1000000;
                    }

                    totalQty_SmallUnits += ((costPrice > 0 && fractionProduct != null) ? (costPrice * (bulkToSmallUnitsDivisor * qty_SmallUnits)) : 0);
                }
                else
                {
                    // Non-bulk example: cost 10, qty 2, 3 smaller units, smaller-unit
                    // SalesQuantity 1 and product SalesQuantity 6 give 10*2 + 10*(1*3/6) = 25; a
                    // product SalesQuantity of zero or less counts as 1.
                    totalQty_SmallUnits += ((costPrice > 0 && fractionProduct != null) ? (costPrice * (fractionProduct.SalesQuantity * qty_SmallUnits / (sdhProduct.SalesQuantity > 0 ? sdhProduct.SalesQuantity : 1))) : 0);
                }
                userTotal += totalQty_SmallUnits;
                totalCost += totalQty_SmallUnits;
                excelView.setCellValue(row, 8, totalQty_SmallUnits);
                
                excelView.setCellValue(row, 9, reason);

                // Balance of this product in the issue's storage area, scaled below by the same
                // rules as the issued quantity; it runs after every cell of the line is written
                // and reuses qty_SmallUnits and fractionProduct.
                decimal balance = SdhProducts.GetCurrentBalanceInStorageArea(sdhProduct.ProductID, storageAreaID);

                //Count as smallest unit (not converted)
                if (!sdhProduct.IsBulkProduct)
                {
                    balance = balance / (sdhProduct.SalesQuantity > 0 ? sdhProduct.SalesQuantity : 1);
                }
                else
                {
                    if (sdhProduct.MeasurementTypeID == 1)
                    {
                        // Kilograms:
                        balance = balance / 1000;
                    }
                    else if (sdhProduct.MeasurementTypeID == 2)
                    {
                        // Litres:
                        balance = balance / 1000000;
                    }
                }

                SdlCache.doStockProductFractionUnits(sdhProduct, ref balance, ref qty_SmallUnits, ref fractionProduct);
                // Set after the line is written so the next row compares against this user.
                lastUserName = receivingUserName;
                row++;
            }

            // The last user's subtotal is written only when rows exist; with no data the sheet
            // holds just the header and a zero grand total.
            if (dt.Rows.Count > 0)
            {
                // Last user total:
                excelView.setRowFontBold(row);
                excelView.setCellAlignment(row, 8, HorizontalAlignment.Right);
                excelView.setCellValue(row, 7, lastUserName + " Total :");
                excelView.setCellValue(row, 8, userTotal);
            }

            // Two steps leave one blank row between the last subtotal and the grand total.
            row++;
            row++;

            excelView.setRowFontBold(row);
            excelView.setCellValue(row, 7, "Grand Total :");
            excelView.setCellAlignment(row, 8, HorizontalAlignment.Right);
            // The grand total goes in as text rounded to two decimals, so 70.456 becomes "70.46".
            excelView.setCellValue(row, 8, totalCost.ToString("0.00"));

            // The caller's original dates are passed on, not the widened bounds used in the query.
            return ReportConverter.Converter.ConvertFromExcel(excelView, title, subheadings, pStartDate, pEndDate);
        }
    }
}
