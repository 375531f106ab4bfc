/*
 * Lays out stock planner rows in a spreadsheet and converts it into a Report. GenerateStockPlanner
 * starts a fresh workbook and writes the title via setHeader. printColumns then writes a bold
 * header row, and printRows appends one row per visible product. mRow and mCol are shared cursors,
 * and each step leaves them pointing where the next step should write. GetBytes serialises the
 * workbook from the latest GenerateStockPlanner call, and that call must run first because mExcel
 * is null until then.
 */
using System;
using System.Collections.Generic;
using SdlUtils;
using System.Windows.Forms;
using System.Drawing;
using TorteBex.ReportConverter;

namespace TorteBex.Other
{
    public class ExportStockPlanner
    {
        ClosedXML mExcel;
        private int mRow = 1, mCol = 1;
        Font mFontBold = new Font(FontFamily.GenericMonospace, 9f, FontStyle.Bold);

        /// <summary>
        /// One product line of the planner. Visible decides whether the line is exported, and
        /// NegativeStock and ReOrderedStock pick its font colour.
        /// </summary>
        public struct StockPlannerProductList
        {
            public int ProductID;
            public string ProductTypeName;
            public string SubCategory;
            public string ProductName;
            public string ProductDescription;
            public int ReOrderLevel;
            public decimal OrderQty;
            public string StorageAreaIDs;
            public string StorageAreas;
            public string StockOnHand;
            public string Stock;
            public bool Visible;
            public bool NegativeStock;
            public bool ReOrderedStock;
        }

        public Report GenerateStockPlanner(int pActiveUserID, List<StockPlannerProductList> pStockPlannerList)
        {
            string mHeader = "Stock Planner - " + SdlCache.UserDisplayName(pActiveUserID);

            mExcel = new ClosedXML("Quotes");
            mCol = 1;
            mRow = 1;

            // setHeader returns the row it finished on, so the cursor continues from there;
            // printColumns moves one row further before it writes.
            mRow = mExcel.setHeader(mHeader);
            mExcel.setRowFontSize(mRow, 10);

            printColumns();

            printRows(pStockPlannerList);

            // The preface list is empty, and both period dates are the moment of generation.
            return ReportConverter.Converter.ConvertFromExcel(mExcel, mHeader, new List<string>(), DateTime.Now, DateTime.Now);
        }

        /// <summary>
        /// Writes eight header cells, each 20 wide and left aligned, in the order that printRows
        /// fills them, and registers the row as the column-header range. It ends with mRow++, so
        /// the first product goes on the row below.
        /// </summary>
        private void printColumns()
        {
            mRow++;
            mExcel.setRowFontSize(mRow, 10);
            mCol = 1;
            mExcel.addRowToColumnHeadersRange(mRow);
            mExcel.setRowFontBold(mRow);

            mExcel.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcel.setColWidth(mCol, 20);
            mExcel.setCellValue(mRow, mCol++, "Category");

            mExcel.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcel.setColWidth(mCol, 20);
            mExcel.setCellValue(mRow, mCol++, "Sub Category");

            mExcel.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcel.setColWidth(mCol, 20);
            mExcel.setCellValue(mRow, mCol++, "Product Code");

            mExcel.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcel.setColWidth(mCol, 20);
            mExcel.setCellValue(mRow, mCol++, "Description");

            mExcel.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcel.setColWidth(mCol, 20);
            mExcel.setCellValue(mRow, mCol++, "Storage Area(s)");

            mExcel.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcel.setColWidth(mCol, 20);
            mExcel.setCellValue(mRow, mCol++, "On Hand");

            mExcel.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcel.setColWidth(mCol, 20);
            mExcel.setCellValue(mRow, mCol++, "Re-Order Level");

            mExcel.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcel.setColWidth(mCol, 20);
            mExcel.setCellValue(mRow, mCol++, "Order Qty");
            mRow++;
        }

        /// <summary>
        /// Hidden products are skipped without taking a row, so the written rows stay contiguous.
        /// Product rows use font size 8, against 10 for the title and header rows.
        /// </summary>
        private void printRows(List<StockPlannerProductList> pStockPlannerList)
        {
            foreach (StockPlannerProductList Data in pStockPlannerList)
            {
                if (Data.Visible)
                {
                    mCol = 1;

                    mExcel.setRowFontSize(mRow, 8);

                    mExcel.setCellValue(mRow, mCol++, Data.ProductTypeName);
                    mExcel.setCellValue(mRow, mCol++, Data.SubCategory);
                    mExcel.setCellValue(mRow, mCol++, Data.ProductName);
                    mExcel.setCellValue(mRow, mCol++, Data.ProductDescription);
                    mExcel.setCellValue(mRow, mCol++, Data.StorageAreas);
                    mExcel.setCellValue(mRow, mCol++, Data.StockOnHand);
                    mExcel.setCellValue(mRow, mCol++, Data.ReOrderLevel);
                    mExcel.setCellValue(mRow, mCol++, Data.OrderQty);

                    // Negative stock takes precedence over reordered stock: a product flagged both
                    // ways is red, not orange. A product with neither flag is black.
                    if (Data.NegativeStock)
                    {
                        mExcel.setRowFontColor(mRow, Color.Red);
                    }
                    else if (Data.ReOrderedStock)
                    {
                        mExcel.setRowFontColor(mRow, Color.Orange);
                    }
                    else
                    {
                        mExcel.setRowFontColor(mRow, Color.Black);
                    }

                    mRow++;
                }
            }
        }

        public byte[] GetBytes()
        {
            return mExcel.GetAsStreamBytes();
        }
    }
}
