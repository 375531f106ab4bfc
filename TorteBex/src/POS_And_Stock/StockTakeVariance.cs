/*
 * Builds a stock take variance worksheet for one schedule, comparing the balance available with
 * the units recorded for each stock take record. GenerateExcel stores the schedule, optional
 * storage area and zero-variance flag and sets the header and description. setupExcel then writes
 * the schedule's dates followed by a 17-column header row, and packReportBody fills one row per
 * SdlStockTake record. Quantities are converted to sale units, passed through SdlCache for their
 * fractional parts, and priced using selling, last and cost prices. mRow and mCol form a shared
 * write cursor, so the dates must come before the header and the header before the body.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using SdlUtils;
using System;
using SBase;
using TorteBex.ReportConverter;

namespace TorteBex.POS_And_Stock
{
    /// <summary>
    /// This report reports of stock variances from the selected stock take date.
    /// </summary>
    public class StockTakeVariance
    {
        /// <summary>
        /// Worksheet that every method writes into; GenerateExcel returns it, and GetBytes and
        /// ToReport read it.
        /// </summary>
        private ClosedXML mExcelView;

        /// <summary>
        /// Next row to write; getStockTakeDates and the header layout advance it before the body
        /// starts.
        /// </summary>
        private int mRow;
        /// <summary>
        /// Column cursor; packReportBody resets it to 1 for each record and relies on the write
        /// order matching the header order.
        /// </summary>
        private int mCol;
        private string mHeader;

        private int mScheduleID;

        /// <summary>
        /// Description lines for ToReport; GenerateExcel appends one line on each call.
        /// </summary>
        List<string> mDescription = new List<string>();
        private int mStorageAreaID;
        /// <summary>
        /// When false, records whose variance and fractional variance are both zero are removed
        /// from the sheet.
        /// </summary>
        private bool mInclZeroVariances;

        /// <summary>
        /// This class is used to create Stock Take Variance report.
        /// </summary>
        public StockTakeVariance()
        {
            mExcelView = new ClosedXML("Stock Take Variance");
            mRow = 1;
            mCol = 1;
            mHeader = "Stock Item List";
            mDescription = new List<string>();
        }

        /// <summary>
        /// This function is used to Create Excel for Stock Take Variance Report
        /// </summary>
        /// <param name="mScheduleID">Stock take schedule Id</param>
        /// <param name="pStorageAreaID">Storage area Id</param>
        /// <param name="pInclZeroVariances">Include products without variance</param>
        /// <returns>return ClosedXML document</returns>
        public ClosedXML GenerateExcel(int mScheduleID, int pStorageAreaID, bool pInclZeroVariances = false)
        {
            this.mScheduleID = mScheduleID;
            this.mStorageAreaID = pStorageAreaID;
            this.mInclZeroVariances = pInclZeroVariances;


            mHeader = "Stock Item List";
            // With a storage area above zero, that area's name is appended to the header after an
            // underscore.
            if (pStorageAreaID > 0)
                mHeader = "Stock Item List_" + SdlCache.GetStorageAreaName(pStorageAreaID);

            mDescription.Add("This report lists all stock variances from the selected stock take date for each product.");

            // setupExcel writes the date rows and the header; it must run before generateReport so
            // the body starts below them.
            setupExcel();
            generateReport();

            return mExcelView;
        }

        /// <summary>
        /// Reads the list-created, taken and updated times for the schedule and writes them as
        /// three bold label rows, advancing mRow by three for each row returned. With no matching
        /// schedule nothing is written, and a NULL date shows as an empty cell because DBNull
        /// converts to an empty string.
        /// </summary>
        private void getStockTakeDates()
        {
            DataTable db = HelperClass.GetDataSetTable(
                HelperClass.GetDataSet1("SELECT StockListCreatedDateTime " +
                                                ",StockTakenDateTime,DateStockUpdated " +
                                                  "FROM SdlStockSchedule WHERE ScheduleID = " + mScheduleID.ToString(), ""));

            foreach (System.Data.DataRow dr in db.Rows)
            {
   
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, 1, "Stock List Created:");
                    mExcelView.setCellValue(mRow++, 2, dr[0].ToString());
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, 1, "Stock Take Completed:");
                    mExcelView.setCellValue(mRow++, 2, dr[1].ToString());
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, 1, "Stock Take Updated: ");
                    mExcelView.setCellValue(mRow++, 2, dr[2].ToString());

            }

        }

        /// <summary>
        /// Calls getStockTakeDates first, then writes 17 captions on the following row. The three
        /// columns with blank captions (6, 9 and 12) receive the fractional-unit text beside the
        /// available, recorded and variance quantities.
        /// </summary>
        private void setupExcel()
        {

            getStockTakeDates();

            mExcelView.setRowFontBold(mRow);

            mExcelView.setColFormatText(mCol);
            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Product");
            mCol++;

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Product Description");
            mCol++;

            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColFontSize(mCol, 8);
            // Column 3 is formatted as a date for the StockTakeDateTime values written by the
            // body.
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Date Recorded");
            mCol++;

            mExcelView.setColWidth(mCol, 14);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Balance");
            mCol++;

            mExcelView.setColWidth(mCol, 14);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Measurement");
            mCol++;

            mExcelView.setColWidth(mCol, 14);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setCellValue(mRow, mCol, "");
            mCol++;

            mExcelView.setColWidth(mCol, 14);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Units Recorded");
            mCol++;

            mExcelView.setColWidth(mCol, 14);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Measurement");
            mCol++;

            mExcelView.setColWidth(mCol, 14);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setCellValue(mRow, mCol, "");
            mCol++;

            mExcelView.setColWidth(mCol, 14);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Variance");
            mCol++;

            mExcelView.setColWidth(mCol, 14);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Measurement");
            mCol++;

            mExcelView.setColWidth(mCol, 14);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setCellValue(mRow, mCol, "");
            mCol++;

            mExcelView.setColWidth(mCol, 18);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Variance Reason");
            mCol++;
            mExcelView.setColFormat(mCol, "0.00");
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol, "Selling Price (Incl.)");
            mCol++;

            mExcelView.setColFormat(mCol, "0.00");
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol, "Last Cost (Excl.)");
            mCol++;

            mExcelView.setColFormat(mCol, "0.00");
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            // The currency format is set after "0.00" on this column and on the last one.
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol, "Cost Price/Full Unit (Excl.)");
            mCol++;

            mExcelView.setColFormat(mCol, "0.00");
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol, "Total Variance Cost (Excl.)");
            mCol++;
            mRow++;
        }

        private void generateReport()
        {
            packReportBody();
        }

        /// <summary>
        /// Returns one row per stock take record for the schedule, filtered to one storage area
        /// only when mStorageAreaID is above zero. packReportBody reads these columns by index: 0
        /// ProductID, 1 date, 2 balance available, 3 units recorded, 4 reason, 5 cost price, 6
        /// variance cost falling back to cost price, 7 transaction flag, 8 storage area.
        /// </summary>
        private DataTable getProducts()
        {
            return HelperClass.GetDataSetTable(HelperClass.GetDataSet1(" SELECT ProductID," +
                                                                                    "StockTakeDateTime," +
                                                                                    "BalanceAvailable," +
                                                                                    "UnitsRecorded ," +
                                                                                    "Reason," +
                                                                                    "CostPrice," +
                                                                                    "(CASE WHEN VarianceCost IS NULL THEN CostPrice ELSE VarianceCost END)," +
                                                                                    "IsTransCreated,StorageAreaID " +
                                                                                    "FROM SdlStockTake " +
                                                                                   "WHERE ScheduleID=" + Utils.SQLSetIdStr(mScheduleID) +
                                                                                   (mStorageAreaID > 0 ? " AND StorageAreaID=" + Utils.SQLSetIdStr(mStorageAreaID) : ""), ""));
        }

        /// <summary>
        /// Writes the venue name and the generation time on the current row, then leaves a blank
        /// row after it.
        /// </summary>
        private void packReportHeadder()
        {
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol++, SdlCache.ActiveVenue.Name);
            mExcelView.setCellValue(mRow, mCol++, "Generated on " + DateTime.Now.ToString("dd/MM/yyyy  HH:mm:ss"));
            mCol++;
            mRow++;
            mRow++;
        }

        /// <summary>
        /// For each stock take record, writes the available, recorded and variance quantities, the
        /// reason, three prices and a total variance cost on one row. When zero variances are
        /// excluded, rows with no variance are removed before their remaining cells are filled.
        /// </summary>
        private void packReportBody()
        {
            DataTable pdtProducts = getProducts();
            SdhProduct pdhProduct;
            decimal pUnitsRecorded, pUnitsAvailable, pBalanceUnits;
            // Once any record's IsTransCreated flag is true, this stays true for all later rows,
            // because the flag is only re-read while this is false.
            bool mBLoadedCost = false;

            foreach (DataRow pdr in pdtProducts.Rows)
            {
                mCol = 1;

                pdhProduct = SdlCache.GetProduct(Convert.ToInt32(pdr.ItemArray[0]));

                // Raw amounts are divided by the product's SalesQuantity to get sale units, or by
                // 1 when SalesQuantity is zero or less, and NULL becomes 0. For example, 1500
                // available with SalesQuantity 750 gives 2 units.
                pUnitsAvailable = pdr[2] == DBNull.Value ? 0 : Convert.ToDecimal(pdr[2]) / (pdhProduct.SalesQuantity > 0 ? pdhProduct.SalesQuantity : 1);
                pUnitsRecorded = pdr[3] == DBNull.Value ? 0 : Convert.ToDecimal(pdr[3]) / (pdhProduct.SalesQuantity > 0 ? pdhProduct.SalesQuantity : 1);

                // Bulk products are scaled further: measurement type 1 is divided by 1000 and type
                // 2 by 1,000,000. For example, 2500 with SalesQuantity 0 and type 1 gives 2.5.
                if (pdhProduct.IsBulkProduct)
                {
                    if (pdhProduct.MeasurementTypeID == 1)
                    {
                        pUnitsAvailable /= 1000;
                        pUnitsRecorded /= 1000;
                    }
                    else if (pdhProduct.MeasurementTypeID == 2)
                    {
                        pUnitsAvailable /= 1000000;
                        pUnitsRecorded /= 1000000;
                    }
                }

                mExcelView.setCellValue(mRow, mCol++, pdhProduct.Name);
                mExcelView.setCellValue(mRow, mCol++, pdhProduct.Description);
                mExcelView.setCellValue(mRow, mCol++, pdr.ItemArray[1]);

                // The variance is taken before doStockProductFractionUnits can rewrite
                // pUnitsAvailable and pUnitsRecorded by ref; for example, recorded 3 minus
                // available 5 gives -2.
                pBalanceUnits = pUnitsRecorded - pUnitsAvailable;
                decimal pDmlUnits = 0;

                SdhProduct pdUnit = null;
                // The call can change the quantity and fills pDmlUnits and pdUnit by ref. Each
                // result is written out before the next call reuses the same variables.
                SdlCache.doStockProductFractionUnits(pdhProduct, ref pUnitsAvailable, ref pDmlUnits, ref pdUnit);

                mExcelView.setCellValue(mRow, mCol++, pUnitsAvailable);
                mExcelView.setCellValue(mRow, mCol++, SdlCache.GetProductMeasurementString(pdhProduct));
                // The fraction cell is blank when pDmlUnits is zero; otherwise it holds the
                // amount, followed by " x " and the smaller unit's measurement when one was
                // returned.
                mExcelView.setCellValue(mRow, mCol++, pDmlUnits != 0 ? pDmlUnits.ToString("0.####") + (pdUnit != null ? " x " + SdlCache.GetProductMeasurementString(pdUnit) : "") : "");

                SdlCache.doStockProductFractionUnits(pdhProduct, ref pUnitsRecorded, ref pDmlUnits, ref pdUnit);
                mExcelView.setCellValue(mRow, mCol++, pUnitsRecorded.ToString("0.####"));
                mExcelView.setCellValue(mRow, mCol++, SdlCache.GetProductMeasurementString(pdhProduct));
                mExcelView.setCellValue(mRow, mCol++, pDmlUnits != 0 ? pDmlUnits.ToString("0.####") + (pdUnit != null ? " x " + SdlCache.GetProductMeasurementString(pdUnit) : "") : "");

                SdlCache.doStockProductFractionUnits(pdhProduct, ref pBalanceUnits, ref pDmlUnits, ref pdUnit);

                // By this point the row already holds nine cells, so it is passed to DeleteRow.
                // mRow is not advanced, so the next record is written at the same row index.
                if (!mInclZeroVariances && pBalanceUnits == 0 && pDmlUnits == 0)
                {
                    mExcelView.DeleteRow(mRow);
                    continue;
                }

                mExcelView.setCellValue(mRow, mCol++, pBalanceUnits.ToString("0.####"));
                mExcelView.setCellValue(mRow, mCol++, SdlCache.GetProductMeasurementString(pdhProduct));
                mExcelView.setCellValue(mRow, mCol++, pDmlUnits != 0 ? pDmlUnits.ToString("0.####") + (pdUnit != null ? " x " + SdlCache.GetProductMeasurementString(pdUnit) : "") : "");

                mExcelView.setCellValue(mRow, mCol++, pdr.ItemArray[4].ToString());

                decimal pdProductSellPrice, pdProductLastPrice, pdProductTotalVarianceCost;
                pdProductSellPrice = pdProductLastPrice = pdProductTotalVarianceCost = 0;

                // The selling price comes from the venue's default rate for the current date, not
                // the stock take date.
                pdProductSellPrice = SdhMonthRates.GetProductPriceForDate(SdlCache.ActiveVenue.DefaultRateNameID, pdhProduct.ProductID, DateTime.Now);
                mExcelView.setCellValue(mRow, mCol++, pdProductSellPrice);

                pdProductLastPrice = SdhProduct.GetProductLastPrice(pdhProduct.ProductID);
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol++, pdProductLastPrice);

                // The unit cost is the record's CostPrice once a transaction flag has been seen.
                // Otherwise a positive variance uses the last purchase price, and a zero or
                // negative variance uses the record's CostPrice, falling back to the product's
                // current cost for one unit when that is zero or less.
                decimal pUnitCost = decimal.Zero;
                if (!mBLoadedCost)
                {
                    mBLoadedCost = Utils.SQLGetObjectBoolean(pdr[7]);
                }

                if (mBLoadedCost)
                {
                    pUnitCost = Utils.SQLObjectGetDecimal(pdr[5]);
                }
                else
                {
                    if (pBalanceUnits > 0 || pDmlUnits > 0)
                        pUnitCost = pdProductLastPrice;
                    else
                    {
                        pUnitCost = Utils.SQLObjectGetDecimal(pdr[5]);
                        if (pUnitCost <= 0)
                            pUnitCost = SdhProduct.GetProductCurrentCostPrice(pdhProduct, (decimal) 1.0, -1);
                    }
                }




                // The displayed cost falls back in turn to the product's CostPrice and then the
                // last price. When all of them are zero, it shows 0.00 only if the transaction
                // flag is set, and a blank otherwise. For example, unit cost 0, CostPrice 0 and
                // last price 12.5 show 12.50.
                string mCostAsString = pUnitCost > 0 ? pUnitCost.ToString("0.00") :
                    pdhProduct.CostPrice > 0 ? pdhProduct.CostPrice.ToString("0.00") :
                    pdProductLastPrice > 0 ? pdProductLastPrice.ToString("0.00") :
                    mBLoadedCost ? "0.00" : "";

                mExcelView.setCellValue(mRow, mCol++, mCostAsString); // Cost Price per unit

                // The total variance cost is computed only when a cost string was shown; otherwise
                // it stays 0. Column 6 is NULL only when both VarianceCost and CostPrice are NULL;
                // in that case the record's storage area is passed instead of a cost.
                if (mCostAsString != "")
                if (pdr[6] == DBNull.Value)
                {
                    pdProductTotalVarianceCost = SdlUtils.StockTakeVariance.GetTotalVarianceCost(pBalanceUnits, pDmlUnits, pdhProduct, Utils.SQLObjectGetId(pdr[8]));
                }
                else
                {
                    pdProductTotalVarianceCost =
                        SdlUtils.StockTakeVariance.GetTotalVarianceCost(pBalanceUnits, pDmlUnits, pdhProduct, -1, Utils.SQLObjectGetDecimal(pdr[6]));
                }


                // Written to the final column without advancing mCol, since it is the last cell of
                // the row.
                mExcelView.setCellValue(mRow, mCol, pdProductTotalVarianceCost.ToString("0.####"));

                // Only rows that were kept reach this increment.
                mRow++;
            }
        }

        /// <summary>
        /// This function is used to get excel as stream bytes.
        /// </summary>
        /// <returns>return byte array.</returns>
        public byte[] GetBytes()
        {
            // Serialises the sheet as GenerateExcel left it, including any deleted-row changes.
            return mExcelView.GetAsStreamBytes();
        }

        /// <summary>
        /// This function is used to return Report which can be sent to client.
        /// </summary>
        /// <returns>Returns the Stock Take Variance Report.</returns>
        public Report ToReport()
        {
            // Both period dates passed to the converter are the current time.
            DateTime dtFrom = DateTime.Now;
            DateTime dtTo = DateTime.Now;

            return Converter.ConvertFromExcel(mExcelView, mHeader, mDescription, dtFrom, dtTo);
        }
    }
}
