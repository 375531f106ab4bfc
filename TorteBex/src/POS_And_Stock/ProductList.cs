/*
 * Builds a "Product List" spreadsheet of inventoried products and converts it into a Report.
 * ProductListReport writes a fixed 14-column header on row 1. It then loads the products for the
 * given category, sub-category and activity filter, sorted by name, and writes one row for each
 * product whose type is Inventoried, marking true flags with "X". The Stock flag is taken from the
 * linked master product when there is one. mRow and mCol act as the write cursor for the header,
 * and mRow alone for the data rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using TorteBex.ReportConverter;
using SdlUtils;

namespace TorteBex.POS_And_Stock
{
    /// <summary>
    /// Report state lives in fields; each ProductListReport call recreates the sheet and resets the
    /// cursor.
    /// </summary>
    public class ProductList
    {
        #region mVariables

        ClosedXML mExcelView;
        int mRow;
        int mCol;
        DateTime mStartDate;

        #endregion

        #region Buisness Reports
        /// <summary>
        /// pCategoryID, pSubCategoryID and pNotActive go straight to LoadProductsListStruct.
        /// </summary>
        public Report ProductListReport(bool pNotActive, bool pByProduct, int pCategoryID, int pSubCategoryID)
        {
            String ReportName;
            List<String> s = new List<string>();
            // Stays empty; it is passed to the converter ahead of the description lines in s.
            List<String> m = new List<string>();

            this.mStartDate = DateTime.Now;
            ReportName = "Product List";
            s.Add("This report generates a list of all active products on the system");

            mExcelView = new ClosedXML("Product List");

            mRow = 1;
            mCol = 1;

            // Row 1 is registered as the header row, and each title sets its column's width, font
            // size 8 and alignment.
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Name");
            mCol++;
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Description");
            mCol++;
            mExcelView.setColWidth(mCol, 14);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Category");
            mCol++;
            mExcelView.setColWidth(mCol, 14);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Sub Category");
            mCol++;
            mExcelView.setColWidth(mCol, 14);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Measurement Type");
            mCol++;
            mExcelView.setColWidth(mCol, 14);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Measurement Size");
            mCol++;
            // The eight flag columns are narrow and centred because they hold only "X" or nothing;
            // "Smaller Unit" is slightly wider.
            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol, "Sell");
            mCol++;
            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol, "Purchase");
            mCol++;
            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol, "Issue");
            mCol++;
            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol, "Stock");
            mCol++;
            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol, "Bulk");
            mCol++;
            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol, "Recipe");
            mCol++;
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol, "Smaller Unit");
            mCol++;
            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol, "Active");
            mCol++;
            // Data rows begin on row 2.
            mRow++;

            // The last argument is an empty string; the result is ordered by product name before
            // writing.
            var item = SdhProducts.LoadProductsListStruct(pCategoryID, pSubCategoryID, pNotActive, "").OrderBy(o => o.Name);

            foreach (SdlUtils.Structs.ProductsList i in item)
            {
                // Only products whose type resolves to Inventoried get a row; all others are
                // skipped without moving mRow.
                if ((SdlUtils.SdhProducts.GetProductTypesType(SdlCache.GetProductTypeID(i.ProductID)) == SdlUtils.Enums.ProductTypeTypes.Inventoried))
                {
                    // Data cells use fixed column numbers that must stay in step with the header
                    // order above.
                    mExcelView.setCellValue(mRow, 1, i.Name);
                    mExcelView.setCellValue(mRow, 2, i.Description);
                    mExcelView.setCellValue(mRow, 3, i.CategoryName);
                    mExcelView.setCellValue(mRow, 4, i.SubCategoryName);
                    int productID = i.ProductID;
                    int masterProductID = i.MasterProductID;
                    // Fetched for every row, but used only when masterProductID is positive.
                    var masterItem = SdhProducts.GetProduct(masterProductID);
                    // Measurement type and size come from the cache, keyed by the product's own
                    // ID.
                    mExcelView.setCellValue(mRow, 5, SdlCache.GetProductMeasurementType(productID).ToString());
                    mExcelView.setCellValue(mRow, 6, SdlCache.GetProductMeasurementString(productID));
                    // Flags are compared with "== true", so only a true value marks "X".
                    mExcelView.setCellValue(mRow, 7, (i.Sell == true ? "X" : ""));
                    mExcelView.setCellValue(mRow, 8, (i.Purchase == true ? "X" : ""));
                    mExcelView.setCellValue(mRow, 9, (i.Issue == true ? "X" : ""));
                    // A linked product (master ID above zero) shows "X" only when its master is a
                    // stock item and otherwise leaves the cell unwritten. An unlinked product uses
                    // its own Stock flag; for example, master ID 0 with Stock true prints "X".
                    if (masterProductID > 0)
                    {
                        if (masterItem.IsStockItem == true)
                        {
                            mExcelView.setCellValue(mRow, 10, "X");
                        }
                    }
                    else
                    {
                        mExcelView.setCellValue(mRow, 10, i.Stock == true ? "X" : "");
                    }
                    mExcelView.setCellValue(mRow, 11, (i.Bulk == true ? "X" : ""));
                                      
                   mExcelView.setCellValue(mRow, 12, (i.Recipe == true ? "X" : ""));
                   mExcelView.setCellValue(mRow, 13, (i.IsSmallProduct == true ? "X" : ""));
                   mExcelView.setCellValue(mRow, 14, (i.IsActive == true ? "X" : ""));
                   // Advances only after an inventoried product's row has been written.
                   mRow++;
                }
            }

            // The report is stamped with the current time for both dates, since this list has no
            // date range.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, ReportName, m, s, System.DateTime.Now, System.DateTime.Now, true);
        }
        #endregion
    }
}
