/*
 * Builds a goods-returned report as a spreadsheet for a date range and hands it to the report
 * converter. GoodsReturnedReport runs two queries that share the same date parameters. The first
 * yields one row per return date, order and unit price, with header details from the matching
 * goods-received record; the second yields every returned product line. For each header row with
 * returned units, it writes a grey header row, the invoice details, a product subheading and then
 * every product line whose order number and return date match. The row and col fields carry the
 * write position through these steps, and getCurrencySymbol resolves the symbol for
 * foreign-currency invoices.
 */
using System;
using System.Collections.Generic;
using System.Data;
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
    /// Taking in user defined time period, gathers a list of goods returned to suppliers.
    /// </summary>
    public class GoodsReturned
    {
        /// <summary>
        /// Spreadsheet under construction. It is recreated on every call to GoodsReturnedReport, so
        /// a report never carries rows from an earlier run.
        /// </summary>
        private ClosedXML excelView;
        /// <summary>
        /// Current 1-based write position shared by every step of the report build. Both are reset
        /// to 1 at the start of each call; row only grows, while col is reset to 1 for each new
        /// section.
        /// </summary>
        private int row, col;

        /// <summary>
        /// Taking in user defined time period, gathers a list of goods returned to suppliers.
        /// If pEmployee is not greater than zero then the employee id is not used
        /// </summary>
        public Report GoodsReturnedReport(DateTime pStartDate, DateTime pEndDate, bool pByDate, int pEmployee)
        {
            string strSQL;
            List<string> Notes = new List<string>();
            string headertitle = "Goods Returned";
            Notes.Add("This report displays a list of all stock returned within the user specified time period.");
            Notes.Add("The report can be sorted according to names of suppliers or receival dates. The option is given to show only goods returned entries logged for a certain user or for all users.");

            excelView = new ClosedXML("Goods Returned");
            row = 1;
            col = 1;

            // The resolved account table name is spliced into the SQL text for the join, grouping
            // and ordering, because a table name cannot be passed as a query parameter.
            string TABLE_NAME_ACCOUNTS = SdlCache.GetSharedTableName("SdAccounts");

            DBParam DBParam;
            List<DBParam> DBParams = new List<DBParam>();
            // This column order fixes the indexes read later: 0 date returned, 1 order, 2 invoice,
            // 3 discount, 4 delivery cost, 5 supplier, 6 storage area, 7 receiving user, 8 invoice
            // amount, 9 summed units returned, 10 discount-includes-tax flag, 11
            // delivery-includes-tax flag, 12 currency number, 13 foreign rate. The inner join on
            // the supplier id drops returns whose received header or supplier account is missing.
            strSQL = "SELECT grd.DateReturned,grd.OrderNumber,grh.InvoiceNumber,grh.DiscountAmount,grh.DeliveryCost,grh.SupplierID,grh.StorageAreaID,grh.ReceivingUserID,grh.InvoiceAmount,SUM(grd.NumUnitsReturned) AS UnitsReturned,grh.DiscountIncTax,grh.DeliveryCostInclTax,grh.CurrencyNumber,grh.ForeignRate " +
                    "FROM SdlGoodsReturnedDetail AS grd LEFT JOIN SdlGoodsReceivedHeader AS grh ON grh.OrderNumber = grd.OrderNumber  " +
                    "INNER JOIN " + TABLE_NAME_ACCOUNTS + " ON grh.SupplierID=" + TABLE_NAME_ACCOUNTS + ".AccountID " +
                    "WHERE grd.DateReturned >=@StartDate AND grd.DateReturned<=@EndDate ";
            // A value of zero or less keeps all users. Otherwise only returns whose received
            // header was logged by that user are kept.
            if (pEmployee > 0)
            {
                strSQL += "AND ReceivingUserID=" + pEmployee.ToString();
            }
            // Grouping includes the return line's unit price, so one date and order can produce
            // several rows when lines differ in price. The duplicate check in the loop collapses
            // these rows.
            strSQL += " GROUP BY grd.DateReturned,grd.OrderNumber,grd.UnitPrice,grh.InvoiceNumber,grh.DiscountAmount,grh.DeliveryCost,grh.SupplierID, grh.StorageAreaID,grh.ReceivingUserID,grh.InvoiceAmount,DiscountIncTax,DeliveryCostInclTax,"+TABLE_NAME_ACCOUNTS+".Name , grh.CurrencyNumber ,grh.ForeignRate";
            // pByDate sorts by return date only. Otherwise rows sort by supplier name, then date
            // and order, which keeps rows of the same order next to each other.
            if (pByDate)
            {
                strSQL += " ORDER BY DateReturned";
            }
            else
            {
                strSQL += " ORDER BY " + TABLE_NAME_ACCOUNTS + ".Name, grd.DateReturned, grd.OrderNumber";
            }
            DBParam = new DBParam();
            DBParam.Name = "@StartDate";
            DBParam.DBType = DbType.DateTime;
            // The start bound is truncated to midnight so the whole first day is included.
            DBParam.Value = pStartDate.Date;
            DBParams.Add(DBParam);
            DBParam = new DBParam();
            DBParam.Name = "@EndDate";
            DBParam.DBType = DbType.DateTime;
            // The end bound is the last second of the end day: an end date of the 5th at 10:30
            // becomes 23:59:59 on the 5th.
            DBParam.Value = pEndDate.Date.AddDays(1).AddSeconds(-1);
            DBParams.Add(DBParam);
            DataTable tblTown = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(strSQL, DBParams));

            // Product lines reuse the same date parameters but have no user filter; they are
            // matched to header rows in memory by order number and return date. Indexes: 0 order,
            // 1 product, 2 units returned, 3 unit price, 4 tax percent, 5 date returned, 6 storage
            // area.
            strSQL = "SELECT grd.OrderNumber,grd.ProductID,grd.NumUnitsReturned,grd.UnitPrice,grd.TaxPerc ,grd.DateReturned ,grd.StorageAreaID " +
                        " FROM SdlGoodsReturnedDetail grd" +
                        "  WHERE grd.DateReturned >=@StartDate AND grd.DateReturned<=@EndDate GROUP BY grd.DateReturned,grd.OrderNumber,grd.UnitPrice, grd.ProductID,grd.NumUnitsReturned,grd.TaxPerc, grd.StorageAreaID ORDER BY grd.DateReturned";
            DataTable tblProducts = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(strSQL, DBParams));
            #region loop through DataTable
            if (tblTown.Rows.Count > 0)
            {
                DataRow lastRecord;
                int counter = 0;
                // Seeded with the first row, but the counter test below makes the first row print
                // whatever this holds.
                lastRecord = tblTown.Rows[0];
                // Both currency lists start null and are filled by getCurrencySymbol through ref,
                // so a loaded currency list is reused for later rows of the same report.
                List<SdhCurrency> TorteBexCurrencies = null;
                List<SdlCurrencyCodes.CurrencyCode> TorteBexCurrencyCodes = null;
                foreach (DataRow dr in tblTown.Rows)
                {
                    // Column 9 is the summed units returned; groups with a zero or negative total
                    // produce no output at all.
                    if (Convert.ToInt32(dr[9]) > 0)
                    {
                        //check for duplicates
                        if (((counter <= 0) || (dr[0].ToString() != lastRecord[0].ToString()))
                                || (dr[1].ToString() != lastRecord[1].ToString()))
                        {
                            // Reached for the first printed row, or when the date or order differs
                            // from the last printed row. Consecutive rows that differ only by unit
                            // price are skipped, because their product lines were already listed
                            // under the first one.
                            col = 1;
                            excelView.setRowFontBold(row);
                            excelView.setColWidth(col, 15);
                            excelView.setColFontSize(col, 8);
                            excelView.setCellColor(row, col, Color.LightGray);
                            excelView.setColFormat(col, "dd/MM/yyyy HH:mm");
                            excelView.setCellAlignment(row, col, HorizontalAlignment.Left);
                            excelView.setCellValue(row, col, "Returned");
                            col++;
                            excelView.setColWidth(col, 14);
                            excelView.setColFontSize(col, 8);
                            excelView.setCellColor(row, col, Color.LightGray);
                            excelView.setCellAlignment(row, col, HorizontalAlignment.Left);
                            excelView.setCellValue(row, col, "Order Number");
                            col++;
                            excelView.setColWidth(col, 14);
                            excelView.setColFontSize(col, 8);
                            excelView.setCellColor(row, col, Color.LightGray);
                            excelView.setCellAlignment(row, col, HorizontalAlignment.Left);
                            excelView.setCellValue(row, col, "Invoice Number");
                            col++;
                            excelView.setColWidth(col, 16);
                            excelView.setColFontSize(col, 8);
                            excelView.setCellColor(row, col, Color.LightGray);
                            excelView.setCellAlignment(row, col, HorizontalAlignment.Right);
                            excelView.setCellValue(row, col, "Discount Amount");
                            col++;
                            excelView.setColWidth(col, 16);
                            excelView.setColFontSize(col, 8);
                            excelView.setCellColor(row, col, Color.LightGray);
                            excelView.setCellAlignment(row, col, HorizontalAlignment.Right);
                            excelView.setCellValue(row, col, "Discount Tax");
                            col++;
                            excelView.setColWidth(col, 16);
                            excelView.setColFontSize(col, 8);
                            excelView.setCellColor(row, col, Color.LightGray);
                            excelView.setCellAlignment(row, col, HorizontalAlignment.Right);
                            excelView.setCellValue(row, col, "Delivery Charges");
                            col++;
                            excelView.setColWidth(col, 16);
                            excelView.setColFontSize(col, 8);
                            excelView.setCellColor(row, col, Color.LightGray);
                            excelView.setCellAlignment(row, col, HorizontalAlignment.Right);
                            excelView.setCellValue(row, col, "Delivery Tax");
                            col++;
                            excelView.setColWidth(col, 15);
                            excelView.setColFontSize(col, 8);
                            excelView.setCellColor(row, col, Color.LightGray);
                            excelView.setCellAlignment(row, col, HorizontalAlignment.Left);
                            excelView.setCellValue(row, col, "Supplier");
                            col++;
                            excelView.setColWidth(col, 12);
                            excelView.setColFontSize(col, 8);
                            excelView.setCellColor(row, col, Color.LightGray);
                            excelView.setCellAlignment(row, col, HorizontalAlignment.Left);
                            excelView.setCellValue(row, col, "Storage Area");
                            col++;
                            excelView.setColWidth(col, 15);
                            excelView.setColFontSize(col, 8);
                            excelView.setCellColor(row, col, Color.LightGray);
                            excelView.setCellAlignment(row, col, HorizontalAlignment.Left);
                            excelView.setCellValue(row, col, "Receiving User");
                            col++;
                            excelView.setColWidth(col, 16);
                            excelView.setColFontSize(col, 8);
                            excelView.setCellColor(row, col, Color.LightGray);
                            excelView.setCellAlignment(row, col, HorizontalAlignment.Right);
                            excelView.setCellValue(row, col, "Invoice Total (Incl.)");
                            col++;
                            // A null currency number becomes -1. Any value of zero or less keeps
                            // the venue's own symbol and adds no foreign-currency column.
                            int CurrencyID = dr[12] == DBNull.Value ? -1 : Convert.ToInt32(dr[12]);
                            string TorteBexCurrencySymbol = SdlCache.ActiveVenue.CurrencySymbol;
                            if (CurrencyID > 0)
                            {
                                // Foreign invoices get an extra twelfth header column labelled
                                // with the resolved symbol.
                                TorteBexCurrencySymbol = getCurrencySymbol(ref TorteBexCurrencies, ref TorteBexCurrencyCodes, CurrencyID);
                                excelView.setColWidth(col, 16);
                                excelView.setColFontSize(col, 8);
                                excelView.setCellColor(row, col, Color.LightGray);
                                excelView.setCellAlignment(row, col, HorizontalAlignment.Right);
                                excelView.setCellValue(row, col, "Invoice Total (Incl.)" + "(" + TorteBexCurrencySymbol + ")");
                                col++;
                            }
                            col++;
                            // The detail row sits directly under the header row. Columns 4 to 7
                            // and 11 are right-aligned to match their headers.
                            row++;
                            excelView.setCellAlignment(row, 4, HorizontalAlignment.Right);
                            excelView.setCellAlignment(row, 5, HorizontalAlignment.Right);
                            excelView.setCellAlignment(row, 6, HorizontalAlignment.Right);
                            excelView.setCellAlignment(row, 7, HorizontalAlignment.Right);
                            excelView.setCellAlignment(row, 11, HorizontalAlignment.Right);
                            excelView.setCellValue(row, 1, Utils.SQLObjectGetDateTime(dr[0]).ToString());
                            excelView.setCellValue(row, 2, Utils.SQLObjectGetString(dr[1]));
                            // An invoice number of "?" is shown as a blank cell.
                            excelView.setCellValue(row, 3, (Utils.SQLObjectGetString(dr[2])=="?"?"":Utils.SQLObjectGetString(dr[2])));
                            excelView.setColFormat(4, excelView.getCurrencyFormat());
                            excelView.setCellValue(row, 4, Utils.SQLObjectGetDecimal(dr[3]));
                            // Columns 5 and 7 hold text derived from the two include-tax flags
                            // rather than amounts.
                            excelView.setCellValue(row, 5, (Utils.SQLGetObjectBoolean(dr[10]) ? "Inclusive" : "Exclusive"));
                            excelView.setColFormat(6, excelView.getCurrencyFormat());
                            excelView.setCellValue(row, 6, Utils.SQLObjectGetDecimal(dr[4]));
                            excelView.setCellValue(row, 7, (Utils.SQLGetObjectBoolean(dr[11]) ? "Inclusive" : "Exclusive"));
                            // Supplier, storage area and user ids are turned into display names
                            // through the shared lookups.
                            excelView.setCellValue(row, 8, SdlAccount.GetName(Utils.SQLObjectGetId(dr[5])));
                            excelView.setCellValue(row, 9, SdlCache.GetStorageAreaName(Utils.SQLObjectGetId(dr[6])));
                            excelView.setCellValue(row, 10, SdlCache.UserDisplayName(Utils.SQLObjectGetId(dr[7])));
                            excelView.setColFormat(11, excelView.getCurrencyFormat());
                            excelView.setCellValue(row, 11, Utils.SQLObjectGetDecimal(dr[8]));
                            if (CurrencyID > 0)
                            {
                                excelView.setColFormat(12, excelView.getCurrencyFormat(TorteBexCurrencySymbol));
                                // The foreign amount is the invoice amount times the stored rate:
                                // an invoice of 100.00 with rate 0.5 shows 50.00 in that symbol's
                                // currency format.
                                excelView.setCellValue(row, 12, Utils.SQLObjectGetDecimal(dr[8]) * Utils.SQLObjectGetDecimal(dr[13]));
                            }
                            // Two increments leave one blank row between the invoice detail and
                            // the product subheading.
                            row++;
                            row++;
                            col = 1;
                            #region Product Headers
                            // The product subheading reuses columns 1 to 8 with meanings that
                            // differ from the invoice header above. Column 3 is left blank because
                            // product rows put fractional units there.
                            excelView.setRowFontBold(row);
                            excelView.setColFontSize(col, 8);
                            excelView.setCellAlignment(row, col, HorizontalAlignment.Left);
                            excelView.setCellValue(row, col, "Product");
                            col++;
                            excelView.setColFontSize(col, 8);
                            excelView.setCellAlignment(row, col, HorizontalAlignment.Left);
                            excelView.setCellValue(row, col, "Units Returned");
                            col++;
                            excelView.setColFontSize(col, 8);
                            excelView.setCellValue(row, col, "");
                            col++;
                            excelView.setColFontSize(col, 8);
                            excelView.setCellAlignment(row, col, HorizontalAlignment.Right);
                            excelView.setCellValue(row, col, "Unit Price");
                            col++;
                            excelView.setColFontSize(col, 8);
                            excelView.setCellAlignment(row, col, HorizontalAlignment.Right);
                            excelView.setCellValue(row, col, "Tax Percentage");
                            col++;
                            excelView.setColFontSize(col, 8);
                            excelView.setCellAlignment(row, col, HorizontalAlignment.Right);
                            excelView.setCellValue(row, col, "Tax Amount");
                            col++;
                            excelView.setColFontSize(col, 8);
                            excelView.setCellAlignment(row, col, HorizontalAlignment.Right);
                            excelView.setCellValue(row, col, "Total (Excl.)");
                            col++;
                            excelView.setColFontSize(col, 8);
                            excelView.setCellAlignment(row, col, HorizontalAlignment.Left);
                            excelView.setCellValue(row, col, "Storage Area");
                            row++;
                            #endregion

                            #region Product Entries
                            // Every product line is scanned for each printed header. A line is
                            // kept when its order number and its date text both equal those of the
                            // header row.
                            foreach (DataRow drNextProduct in tblProducts.Rows)
                            {
                                if ((dr[1].ToString() == drNextProduct[0].ToString()) && (dr[0].ToString() == drNextProduct[5].ToString()))
                                {
                                    SdhProduct product = SdlCache.GetProduct(Utils.SQLObjectGetId(drNextProduct[1]));
                                    // Line cost before tax is the unit price times the raw units
                                    // returned, taken before the fraction conversion below can
                                    // change the unit count: 4 units at 2.50 give 10.00.
                                    decimal TotalCost = Utils.SQLObjectGetDecimal(drNextProduct[3]) * Convert.ToDecimal(drNextProduct[2]);
                                    excelView.setCellAlignment(row, 4, HorizontalAlignment.Right);
                                    excelView.setCellAlignment(row, 5, HorizontalAlignment.Right);
                                    excelView.setCellAlignment(row, 6, HorizontalAlignment.Right);
                                    excelView.setCellAlignment(row, 7, HorizontalAlignment.Right);
                                    decimal measurementFractionalAmount;
                                    measurementFractionalAmount = 0;
                                    SdhProduct productFraction = null;
                                    decimal UnitsReturned = Convert.ToDecimal(drNextProduct[2]);
                                    // Because its arguments are passed by ref, this call can
                                    // replace UnitsReturned and fill in a fractional remainder and
                                    // the product that measures it. The unit figure goes to column
                                    // 2 and the remainder to column 3.
                                    SdlCache.doStockProductFractionUnits(product, ref UnitsReturned, ref measurementFractionalAmount, ref productFraction);
                                    excelView.setCellValue(row, 1, product.Name);
                                    excelView.setCellValue(row, 2, UnitsReturned.ToString() + " x " + SdlCache.GetProductMeasurementString(product));
                                    // Column 3 stays blank unless a positive fraction was
                                    // returned. Its measurement text is added only when a fraction
                                    // product was supplied.
                                    excelView.setCellValue(row, 3, (measurementFractionalAmount > 0 ? measurementFractionalAmount.ToString() + (productFraction != null ? " x " + SdlCache.GetProductMeasurementString(productFraction) : "") : ""));
                                    excelView.setColFormat(4, excelView.getCurrencyFormat());
                                    excelView.setCellValue(row, 4, Utils.SQLObjectGetDecimal(drNextProduct[3]));
                                    decimal TaxPerc = Utils.SQLObjectGetDecimal(drNextProduct[4]);
                                    excelView.setCellValue(row, 5, TaxPerc.ToString() + "%");
                                    excelView.setColFormat(6, excelView.getCurrencyFormat());
                                    // The tax amount is line cost times percent over 100, or zero
                                    // for a non-positive percent: 10.00 at 15% gives 1.50.
                                    excelView.setCellValue(row, 6, TotalCost * (TaxPerc > 0 ? TaxPerc / 100 : 0));                               
                                    excelView.setColFormat(7, excelView.getCurrencyFormat());
                                    excelView.setCellValue(row, 7, TotalCost);
                                    // The storage area name is stored as a text cell.
                                    excelView.setCellFormatText(row, 8);
                                    excelView.setCellValue(row, 8, SdlCache.GetStorageAreaName(Utils.SQLObjectGetId(drNextProduct[6])));
                                    row++;
                                }
                            }
                            #endregion
                            // Two increments separate this order block from the next header.
                            row++;
                            row++;
                            // Updated only for printed rows, so the duplicate check always
                            // compares against the last block written.
                            lastRecord = dr;
                            counter++;
                        }
                    }
                }
            }
            #endregion
            // The converter receives the title, the notes and the caller's original dates, not the
            // widened query bounds.
            return Converter.ConvertFromExcel(excelView, headertitle, Notes, pStartDate, pEndDate); 
        }
        /// <summary>
        /// Looks up a symbol for a currency number, first in the venue currency list and then in
        /// the general currency code list. It returns an empty string when neither list has a
        /// match. Both lists are handed back through ref so the caller can keep them for later
        /// rows.
        /// </summary>
        private string getCurrencySymbol(ref List<SdhCurrency> pCurrencies, ref List<SdlCurrencyCodes.CurrencyCode> pCodes, int pCurrencyNumber)
        {
            // Only a null list is loaded from the cache; an already loaded list, even an empty
            // one, is reused.
            if (pCurrencies == null)
            {
                pCurrencies = SdlCache.Currencies;
            }
            if (!SdlCache.ListIsNullOrEmpty(pCurrencies))
            {
                for (int i = 0; i < pCurrencies.Count; i++)
                {
                    if (pCurrencies[i].CurrencyNumber == pCurrencyNumber)
                    {
                        return pCurrencies[i].Symbol;
                    }
                }
            }
            // The code list is read from the cache again on every call that reaches this point.
            pCodes = SdlCache.CurrencyCodes.CurrCodes;
            for (int i = 0; i < pCodes.Count; i++)
            {
                if (pCodes[i].mNumber == pCurrencyNumber)
                {
                    return pCodes[i].mSymbol;
                }
            }
            // With an empty result the extra header reads "Invoice Total (Incl.)()".
            return string.Empty;
        }
    }
}
