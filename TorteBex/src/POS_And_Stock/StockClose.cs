/*
 * Builds a spreadsheet of stock on hand for one stock close, one row per loaded product entry,
 * through the ClosedXML object held in mExcelView. The constructor runs setupExcel and then
 * generateReport in that order, because both share the mRow and mCol cursor. The data rows
 * continue from the row the heading step leaves behind. Rows come from
 * StockCloseOnHandDetails.Load, and product facts, storage area names and measurement strings come
 * from SdlCache. The finished sheet can be turned into a Report through Converter or taken as raw
 * bytes; neither call rebuilds it.
 */
using System;
using System.Collections.Generic;
using DatabaseHandlers.DatabaseInterface;
using DatabaseHandlers;
using SdlUtils;
using TorteBex.ReportConverter;
using System.Windows.Forms;
using System.Data.SqlTypes;

namespace TorteBex.POS_And_Stock
{
    public class StockClose
    {
        private readonly ClosedXML mExcelView;
        /// <summary>
        /// mRow and mCol are the 1-based write cursor shared by setupExcel and generateReport.
        /// generateReport resets only mCol, so it relies on the row that setupExcel leaves in mRow.
        /// </summary>
        private int mRow;
        private int mCol;
        private readonly String mReportName;
        /// <summary>
        /// Close ID passed to StockCloseOnHandDetails.Load and shown in the report name.
        /// </summary>
        private readonly int mStockCloseID;


        public StockClose(int pStockCloseID)
        {
            mStockCloseID = pStockCloseID;
            mReportName = "Stock Close: " + pStockCloseID.ToString();
            // The workbook name is the report name with ':' turned into '-'; for example, ID 12
            // gives "Stock Close- 12".
            mExcelView = new ClosedXML($"{mReportName.Replace(':', '-')}");
            mRow = 1;
            mCol = 1;
            // Order matters here: the heading row must be written first, since generateReport
            // starts writing at the row setupExcel leaves in mRow.
            setupExcel();
            generateReport();
        }

        //headings
        private void setupExcel()
        {
            // Writes the 15 heading cells on row 1 and sets each column's width and 8-point font,
            // plus alignment and currency format where given. The column order here must match the
            // order in which generateReport writes each row's values.
            mCol = 1;
            mRow = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, System.Windows.Forms.HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Product");
            mCol++;
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, System.Windows.Forms.HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Product Description");
            mCol++;
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, System.Windows.Forms.HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Storage Area");
            mCol++;
            mExcelView.setColWidth(mCol, 14);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, System.Windows.Forms.HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Full Master Units");
            mCol++;
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setCellValue(mRow, mCol, "Smaller Units (Excludes Full Units)");
            mCol++;
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, System.Windows.Forms.HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Total Smaller Units (Smaller + Full)");
            mCol++;
            mExcelView.setColWidth(mCol, 25);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, System.Windows.Forms.HorizontalAlignment.Left);
            // Columns 7 to 14 get the currency format from here on; generateReport later fills
            // them with text already rounded to two decimals.
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol, "Total Cost Value (Excl.)");
            mCol++;
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, System.Windows.Forms.HorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol, "Average Cost Price (Excl.)");
            mCol++;
            mExcelView.setColWidth(mCol, 16);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, System.Windows.Forms.HorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol, "Last Cost Price (Excl.)");
            mCol++;
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, System.Windows.Forms.HorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol, "Selling Price (Excl.)");
            mCol++;
            mExcelView.setColWidth(mCol, 25);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, System.Windows.Forms.HorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol, "Total Selling Value (Excl.)");
            mCol++;
            mExcelView.setColWidth(mCol, 25);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, System.Windows.Forms.HorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol, "Gross Profit (Excl.) / Smaller Unit");
            mCol++;
            mExcelView.setColWidth(mCol, 25);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, System.Windows.Forms.HorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol, "Gross Profit (Excl.)");
            mCol++;
            mExcelView.setColWidth(mCol, 25);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, System.Windows.Forms.HorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol, "Gross Profit % / Smaller Unit");
            mCol++;
            mExcelView.setColWidth(mCol, 25);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, System.Windows.Forms.HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Gross Profit % (Excl.)");
            // The two increments leave row 2 empty, so the data section begins on row 3.
            mRow++;
            mRow++;
        }


        //data
        private void generateReport()
        {

            // Entries are written in the order Load returns them; an empty list leaves only the
            // 'Non-Bulk Products' title under the headings.
            List<StockCloseOnHandDetails.StockCloseProduct> items = StockCloseOnHandDetails.Load(mStockCloseID);

            mCol = 1;
            // The 'Bulk Products' title is written once, before the first bulk product met, and
            // every later row falls under it. The split into two sections therefore holds only if
            // Load lists non-bulk entries first.
            bool bulkTitleDone = false;

            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, "Non-Bulk Products");
            mRow++;

            foreach (StockCloseOnHandDetails.StockCloseProduct iItem in items)
            {
                mCol = 1;
                // Each row looks up its product in SdlCache. A smaller-unit product is fetched
                // only when SmallUnitsProductID is positive; otherwise iSmallerProduct stays null.
                SdhProduct iProduct = SdlCache.GetProduct(iItem.ProductID);
                SdhProduct iSmallerProduct = null;

                if (iProduct.SmallUnitsProductID > 0)
                {
                    iSmallerProduct = SdlCache.GetProduct(iProduct.SmallUnitsProductID);
                }

                if (!bulkTitleDone && iProduct.IsBulkProduct)
                {
                    bulkTitleDone = true;
                    // Skipping a row leaves a blank line between the non-bulk and bulk sections.
                    mRow++;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, mCol, "Bulk Products");
                    mRow++;
                }


                mExcelView.setCellValue(mRow, mCol++, iProduct.Name);
                mExcelView.setCellValue(mRow, mCol++, iProduct.Description);
                mExcelView.setCellValue(mRow, mCol++, SdlCache.GetStorageAreaName(iItem.StorageAreaID));

                // The format '0.####' keeps up to four decimals and drops trailing zeros, so 2.50
                // shows as '2.5' and 3 shows as '3'. The master count is followed by the product's
                // measurement string.
                mExcelView.setCellValue(mRow, mCol++, $"{iItem.MasterUnits.ToString("0.####")} x {SdlCache.GetProductMeasurementString(iProduct)}");
                // Smaller units get the smaller product's measurement string only when such a
                // product exists; otherwise the bare number is shown.
                mExcelView.setCellValue(mRow, mCol++, $"{iItem.SmallerUnits.ToString("0.####")}{(iSmallerProduct != null ? " x " + SdlCache.GetProductMeasurementString(iSmallerProduct) : "")}");

                //display whether measurement is littre, ml, kg, g or mg
                String iMeasureType = "";

                // Builds the unit suffix for the total column. The volume and mass branches apply
                // only when SmallUnitsProductID is negative; an ID of zero or above goes to the
                // last branch.
                if (iProduct.MeasurementTypeID == (int)MeasurementType.Volume && iProduct.SmallUnitsProductID < 0)
                {
                    if (iProduct.IsBulkProduct)
                    {
                        // Bulk volume products are always counted per litre here, whatever
                        // SalesQuantity holds.
                        iMeasureType = " x 1 litre";
                    }
                    else
                    {
                        // SalesQuantity stays in ml below 1000 and is otherwise divided by 1000
                        // into litres: 750 gives ' x 750 ml' and 2000 gives ' x 2 litre'.
                        iMeasureType = " x " + (iProduct.SalesQuantity < 1000 ? iProduct.SalesQuantity + " ml" : (iProduct.SalesQuantity / 1000) + " litre");
                    }

                }
                else if (iProduct.MeasurementTypeID == (int)MeasurementType.Mass && iProduct.SmallUnitsProductID < 0)
                {
                    if (iProduct.IsBulkProduct)
                    {
                        iMeasureType = " x 1 kg";
                    }
                    else
                    {
                        // There are three bands: below 1000 stays in mg, 1000 to 999999 is divided
                        // by 1000 into g, and 1000000 or more is divided by 1000000 into kg. For
                        // example, 500 gives ' x 500 mg', 250000 gives ' x 250 g' and 2000000
                        // gives ' x 2 kg'.
                        iMeasureType = " x " + (iProduct.SalesQuantity < 1000000 ? iProduct.SalesQuantity > 999 ? (iProduct.SalesQuantity / 1000) + " g" : iProduct.SalesQuantity + " mg" : (iProduct.SalesQuantity / 1000000) + " kg");
                    }
                }
                else
                {
                    // When a smaller-unit product exists, the suffix names it; otherwise the
                    // product's measurement type string follows after a space.
                    iMeasureType = (iSmallerProduct != null ? " x " + iSmallerProduct.Name : " " + SdlCache.GetProductMeasurementTypeString(iProduct.ProductID));
                }

                mExcelView.setCellValue(mRow, mCol++, $"{iItem.TotalMasterAndSmallerUnits.ToString("0.####")}{iMeasureType}");
                // Money values are written as text fixed at two decimals, so 12.5 becomes '12.50'.
                mExcelView.setCellValue(mRow, mCol++, $"{iItem.TotalCostPriceExcl.ToString("0.00")}");
                mExcelView.setCellValue(mRow, mCol++, $"{iItem.AverageCostPriceExcl.ToString("0.00")}");
                mExcelView.setCellValue(mRow, mCol++, $"{iItem.LastCostPriceExcl.ToString("0.00")}");

                // A selling price of -1 marks a price that was never set. Both the unit selling
                // price and the total selling value then read 'Not Specified', while the gross
                // profit columns still print their stored values.
                if (iItem.SellingPriceExcl == -1)
                {
                    mExcelView.setCellValue(mRow, mCol++, "Not Specified");
                    mExcelView.setCellValue(mRow, mCol++, "Not Specified");
                }
                else
                {
                    mExcelView.setCellValue(mRow, mCol++, $"{iItem.SellingPriceExcl.ToString("0.00")}");
                    mExcelView.setCellValue(mRow, mCol++, $"{iItem.TotalSellingPriceExcl.ToString("0.00")}");
                }

                mExcelView.setCellValue(mRow, mCol++, $"{iItem.GrossProfitSmallerUnitExcl.ToString("0.00")}");
                mExcelView.setCellValue(mRow, mCol++, $"{iItem.GrossProfitExcl.ToString("0.00")}");
                // Percentages are written with a trailing '%', so 33.333 becomes '33.33%'.
                mExcelView.setCellValue(mRow, mCol++, $"{iItem.GrossProfitPercSmallerUnit.ToString("0.00")}%");
                mExcelView.setCellValue(mRow, mCol++, $"{iItem.GrossProfitPerc.ToString("0.00")}%");

                // The row advances only after all 15 cells are written, keeping one product entry
                // per row.
                mRow++;

            }
        }


        //get header and description of report

        private void getHeaderAndDescription(out List<String> subHeadings, out List<String> description)
        {
            // Returns no subheadings and a single description line.
            description = new List<string>();
            subHeadings = new List<string>();

            description.Add("This report produces an analysis of your stock on hand at the time the close was created.");

        }


        //get  report generated.

        public Report GetViewer()
        {
            List<string> lSubHeadings, lDescription;
            getHeaderAndDescription(out lSubHeadings, out lDescription);
            // Uses the current time for both date arguments. The sheet is not rebuilt, so repeated
            // calls convert the same content.
            return Converter.ConvertFromExcel(mExcelView, mReportName, lSubHeadings, lDescription, DateTime.Now, DateTime.Now, true);
        }

        public byte[] GetBytes()
        {
            // Returns the raw bytes of the sheet already built in the constructor.
            return mExcelView.GetAsStreamBytes();
        }

    }
}
