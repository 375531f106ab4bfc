/*
 * Compares the unit price of each line on one goods received order with that product's most recent
 * earlier received price, and renders the differences as a spreadsheet Report. GRVCompareReport
 * stores the order, date, supplier name and supplier flag in fields and creates the ClosedXML
 * view. It then calls getReportData, which queries the database and fills mReportRows, and
 * GenerateReport, which writes the header and one row per entry. Later calls read the fields set
 * first, so getReportData must run before GenerateReport, and both only after mExcelView exists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using SBase;
using TorteBex.ReportConverter;
using SdlUtils;

namespace TorteBex.SystemReports
{
    public class GRVComparison
    {
        #region Data Types

        /// <summary>
        /// Comparable product properties
        /// </summary>
        private struct ProductDetails
        {
            public int ProductID;
            /// <summary>
            /// The price on the selected order, read from its UnitPrice column.
            /// </summary>
            public decimal UnitPriceVatExcl;
            /// <summary>
            /// The price from the first matching earlier order line; it is always positive, because
            /// lines with a zero or negative price are skipped.
            /// </summary>
            public decimal PreviousUnitPriceVatExcl;
            public DateTime PreviousGrvDateTime;
            public string PreviousGrvOrderNumber;
            /// <summary>
            /// The supplier of that earlier order, used only to look up its account name.
            /// </summary>
            public int PreviousGrvSupplierID;
        }

        #endregion

        #region Local variables

        /// <summary>
        /// Default table to display report products
        /// </summary>
        private readonly List<ProductDetails> mReportRows = new List<ProductDetails>();

        private ClosedXML mExcelView;
        private int mCol;
        private int mRow;

        private DateTime mGrvDate = DateTime.MinValue;
        private string mOrderNumber = string.Empty;
        private string mSupplierName = string.Empty;

        /// <summary>
        /// When true, earlier orders are limited to the selected order's supplier.
        /// </summary>
        private bool mForSupplier;

        #endregion

        #region Local Methods

        /// <summary>
        /// pDateReceived is used for the notes line and as both report dates. The queries instead
        /// use the received time stored in the database for pOrderNumber.
        /// </summary>
        public Report GRVCompareReport(string pOrderNumber, DateTime pDateReceived, string pSupplierName, bool pForSupplier)
        {
            string reportName;
            List<string> Filters = new List<string>();
            List<string> Notes = new List<string>();
            mForSupplier = pForSupplier;
            mOrderNumber = pOrderNumber;
            mGrvDate = pDateReceived;
            mSupplierName = pSupplierName;

            reportName = "Price fluctuation report for " + mSupplierName;

            Notes.Add("Ref: '" + mOrderNumber + "',  GRV Received: '" + mGrvDate.ToString("dd/MM/yyyy  HH:mm:ss") + "'");
            Filters.Add("This Report Compares all the products on the selected GRV to the latest matching product on any past GRV.");
            Filters.Add("Taking the higher priced product, if there are more than one, on a past GRV.");

            mExcelView = new ClosedXML("GRV Price Comparison");
            mCol = 1;
            mRow = 1;

            getReportData();
            GenerateReport(pOrderNumber, pDateReceived, pSupplierName);

            // Notes carries the order reference and received time, and Filters the two explanatory
            // lines.
            return Converter.ConvertFromExcel(mExcelView, reportName, Notes, Filters, pDateReceived, pDateReceived, true);
        }

        /// <summary>
        /// Rebuilds mReportRows from scratch: one entry for each selected order line whose price
        /// differs from the chosen earlier price of the same product.
        /// </summary>
        private void getReportData()
        {
            // Clear the view
            mReportRows.Clear();

            // Stays -1 when the selected order has no lines that are still partly held, that is,
            // lines not fully returned.
            int supplierID = -1;

            // Get all the products on the selected goods received
            DataSet products = SdlCache.GetDataSet(
                "SELECT ProductID " +
                       ",UnitPrice " +
                       ",(SELECT SupplierID " +
                          "FROM SdlGoodsReceivedHeader " +
                          "WHERE OrderNumber=" + mOrderNumber.SQLString() + ") " +
                  "FROM SdlGoodsReceivedDetail " +
                  "WHERE OrderNumber=" + mOrderNumber.SQLString() +
                  " AND NumUnitsReturned < NumUnitsReceived");

            DataTable selectedGRVProducts = SdlCache.GetDataTable(products);

            if (selectedGRVProducts.Rows.Count > 0)
            {
                // Every row carries the same supplier subquery value, so the third column of the
                // first row gives the order's supplier.
                supplierID = Convert.ToInt32(selectedGRVProducts.Rows[0].ItemArray[2]);
            }
            else
            {
                supplierID = -1;
            }

            // Get all the product properties of any goods that were received prior to the selected goods received
            string sql = "SELECT detail.ProductID " +
                               ",detail.UnitPrice " +
                               ",header.DateTimeReceived " +
                               ",header.OrderNumber " +
                               ",header.SupplierID " +
                         "FROM SdlGoodsReceivedDetail AS detail " +
                         "INNER JOIN SdlGoodsReceivedHeader AS header ON header.OrderNumber = detail.OrderNumber " +
                         "WHERE header.DateTimeReceived <= (" +
                                "SELECT DateTimeReceived " +
                                "FROM SdlGoodsReceivedHeader " +
                                "WHERE OrderNumber=" + mOrderNumber.SQLString() + ") " +
                         "AND header.OrderNumber NOT LIKE 'SEMPER VARIANCE%' " +
                         "AND header.OrderNumber !=" + mOrderNumber.SQLString() +
                         ((mForSupplier) ? " AND header.SupplierID=" + supplierID : string.Empty) +
                         " AND detail.NumUnitsReturned < detail.NumUnitsReceived" +
                         " ORDER BY header.DateTimeReceived DESC, detail.UnitPrice DESC, detail.ProductID";

            // Earlier candidates are lines received at or before the selected order's time,
            // excluding the selected order itself, orders whose number starts with SEMPER VARIANCE
            // and fully returned lines. When mForSupplier is set, they are also limited to
            // supplierID. Sorting newest first and then by highest price makes the first row found
            // for a product the highest price on its latest earlier order.
            DataSet stockSales = SdlCache.GetDataSet(sql);

            DataTable previousGRVProducts = SdlCache.GetDataTable(stockSales);

            // If the were goods received on this record
            if (previousGRVProducts.Rows.Count > 0 && selectedGRVProducts.Rows.Count > 0)
            {
                // Assign record properties
                int productID = 0;

                // For each line on the goods received, add a matching product if applicable
                foreach (DataRow selectedGRVItem in selectedGRVProducts.Rows)
                {
                    // Lines whose product id is zero or less are not compared.
                    productID = selectedGRVItem.ItemArray[0].SQLObjectGetId();

                    if (productID > 0)
                    {
                        // Does any current product match the product being added to the record?
                        foreach (DataRow previousGRVRow in previousGRVProducts.Rows)
                        {
                            // If product found use the product
                            if (previousGRVRow.ItemArray[0].SQLObjectGetId() == productID && previousGRVRow.ItemArray[1].SQLObjectGetDecimal() > 0M)
                            {
                                // Only a changed price adds a row. For example, a current price of
                                // 12.00 against candidate rows 11.50 and 10.00 (same latest
                                // order), then 13.00 (older order), matches 11.50 and records a
                                // difference of 0.50.
                                if (selectedGRVItem.ItemArray[1].SQLObjectGetDecimal() != previousGRVRow.ItemArray[1].SQLObjectGetDecimal())
                                mReportRows.Add(new ProductDetails
                                {
                                    ProductID = productID,
                                    UnitPriceVatExcl = selectedGRVItem.ItemArray[1].SQLObjectGetDecimal(),
                                    PreviousUnitPriceVatExcl = previousGRVRow.ItemArray[1].SQLObjectGetDecimal(),
                                    PreviousGrvDateTime = previousGRVRow.ItemArray[2].SQLObjectGetDateTime(),
                                    PreviousGrvOrderNumber = previousGRVRow.ItemArray[3].SQLObjectGetString(),
                                    PreviousGrvSupplierID = previousGRVRow.ItemArray[4].SQLObjectGetId()
                                });
                                // The break runs on the first positive-price match even when the
                                // prices are equal, so a product whose latest price is unchanged
                                // is left out rather than compared with older orders.
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the header, then one row per mReportRows entry starting at row 2; it reads only
        /// fields that were set earlier.
        /// </summary>
        public void GenerateReport(string pOrderNumber, DateTime pDateReceived, string pSupplierName)
        {
            // Create column headers
            generateHeader();

            // Row 2 keeps this message when mReportRows is empty; otherwise the first product's
            // name overwrites it.
            mExcelView.setCellValue(mRow, 1, "No Matching Products!");

            foreach (ProductDetails thisProduct in mReportRows)
            {
                mCol = 1;
                // The name and description are looked up in SdlCache by product id.
                mExcelView.setCellValue(mRow, mCol++, SdlCache.GetProduct(thisProduct.ProductID).Name);
                mExcelView.setCellValue(mRow, mCol++, SdlCache.GetProduct(thisProduct.ProductID).Description);
                mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol++, thisProduct.UnitPriceVatExcl);
                mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol++, thisProduct.PreviousUnitPriceVatExcl);
                mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                // The difference is current minus previous, so a price rise is positive.
                mExcelView.setCellValue(mRow, mCol++, thisProduct.UnitPriceVatExcl - thisProduct.PreviousUnitPriceVatExcl);
                mExcelView.setCellFormat(mRow, mCol, "0.00%");

                // The percentage is relative to the current price: 12.00 against 10.00 gives 2.00
                // / 12.00, shown as 16.67%. When the current price is not positive, the cell holds
                // 0 if the two prices sum to zero and 1 (100%) otherwise, so 0 against 5.00 gives
                // 100%.
                if (thisProduct.UnitPriceVatExcl > 0)
                {
                    mExcelView.setCellValue(mRow, mCol++, (thisProduct.UnitPriceVatExcl - thisProduct.PreviousUnitPriceVatExcl) / thisProduct.UnitPriceVatExcl);
                }
                else if (thisProduct.UnitPriceVatExcl + thisProduct.PreviousUnitPriceVatExcl == 0)
                {
                    mExcelView.setCellValue(mRow, mCol++, 0);
                }
                else
                {
                    mExcelView.setCellValue(mRow, mCol++, 1);
                }

                mExcelView.setCellFormat(mRow, mCol, "dd/MM/yyyy HH:mm:ss");
                // The earlier order's time is written as text in day/month/year form with a
                // 24-hour time.
                mExcelView.setCellValue(mRow, mCol++, thisProduct.PreviousGrvDateTime.ToString("dd/MM/yyyy HH:mm:ss"));
                mExcelView.setCellFormatText(mRow, mCol);
                mExcelView.setCellValue(mRow, mCol++, thisProduct.PreviousGrvOrderNumber);
                // Shows the account name of the earlier order's supplier.
                mExcelView.setCellValue(mRow, mCol++, SdlCache.GetAccountName(thisProduct.PreviousGrvSupplierID));
                // Each entry takes exactly one row.
                mRow++;
            }
        }

        /// <summary>
        /// Writes nine bold column titles in row 1, each 15 wide except Description at 20. The
        /// final mRow++ leaves mRow at 2, so the data starts directly below the header.
        /// </summary>
        private void generateHeader()
        {
            mCol = 1;
            mRow = 1;

            // Product code
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Product code");

            // Description
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol++, "Description");

            // Uinit price
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Price (Vat excl.)");

            // Last received unit price
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Previous Price (Vat excl.)");

            // Difference
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Difference");

            // Difference as a %
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Difference %");

            // Previous GRV Date & Time
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Previous GRV Date");

            // Previous GRV Order Number
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Previous GRV Ref");

            // Supplier
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow++, mCol++, "Previous GRV Supplier");
        }

        #endregion
    }
}
