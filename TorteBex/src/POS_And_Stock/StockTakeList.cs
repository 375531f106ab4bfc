/*
 * Builds a stock take list worksheet for one schedule. GenerateExcel stores the schedule, optional
 * storage area and ordering, then setupExcel writes a bold header row with column formats and
 * packReportBody fills one row per stock take product. getProducts supplies product IDs already
 * sorted by the chosen category, sub category and product name keys, and the body inserts a bold
 * category heading whenever the product type name changes. The fields mRow and mCol are a write
 * cursor shared by these steps, so setupExcel must run before the body. GetBytes and ToReport read
 * the sheet as GenerateExcel left it.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using SdlUtils;
using System;
using SdlUtils.Enums;
using SBase;
using TorteBex.ReportConverter;

namespace TorteBex.POS_And_Stock
{
    /// <summary>
    /// This report lists all products of the selected stock take schedule.
    /// </summary>
    public class StockTakeList
    {
        /// <summary>
        /// Worksheet that every method writes into; it is created in the constructor and returned
        /// by GenerateExcel.
        /// </summary>
        private ClosedXML mExcelView;

        /// <summary>
        /// Next row to write, 1-based; setupExcel advances it past the header row, and
        /// packReportBody advances it after each product or heading.
        /// </summary>
        private int mRow;
        /// <summary>
        /// Column cursor used while laying out the header; packReportBody writes to fixed column
        /// numbers instead.
        /// </summary>
        private int mCol;
        private string mHeader;

        private int mScheduleID;

        /// <summary>
        /// Selects the ORDER BY in getProducts, whether category headings appear, and whether the
        /// Sub Category column is added.
        /// </summary>
        public enum OrderByType
        {
            None, Product, Category, CategorySubCategory
        }

        /// <summary>
        /// Description lines passed to the report converter; nothing here adds to it, so ToReport
        /// sends an empty list.
        /// </summary>
        List<string> mDescription = new List<string>();

        private int mStorageAreaID;
        OrderByType mOrderBy;

        /// <summary>
        /// This class is used to create Stock Take List report.
        /// </summary>
        public StockTakeList()
        {
            mExcelView = new ClosedXML("Stock List");
            mRow = 1;
            mCol = 1;
            mHeader = "Stock Item List";
            mDescription = new List<string>();
        }

        /// <summary>
        /// This function is used to Create Excel for Stock Take List Report
        /// </summary>
        /// <param name="mScheduleID">Stock take schedule Id</param>
        /// <param name="pStorageAreaID">Storage area Id</param>
        /// <param name="pOrderBy">Order of the listed products</param>
        /// <returns>return ClosedXML document</returns>
        public ClosedXML GenerateExcel(int mScheduleID, int pStorageAreaID, OrderByType pOrderBy)
        {
            // The fields must be set before setupExcel, because the header layout reads mOrderBy
            // to decide on the ninth column.
            this.mScheduleID = mScheduleID;
            this.mStorageAreaID = pStorageAreaID;
            this.mOrderBy = pOrderBy;

            mHeader = "Stock Item List";
            setupExcel();
            generateReport();

            return mExcelView;
        }

        /// <summary>
        /// Writes header captions across the current row from column 1 and sets each column's
        /// width, font size and alignment; the product, description and barcode columns are
        /// formatted as text. Columns 4 and 7 get captions, but packReportBody writes no value into
        /// them. The Sub Category column is added only for CategorySubCategory, matching the column
        /// 9 value written in the body.
        /// </summary>
        private void setupExcel()
        {
            mExcelView.setRowFontBold(mRow);

            mExcelView.setColFormatText(mCol);
            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Product");
            mCol++;

            mExcelView.setColFormatText(mCol);
            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Product Description");
            mCol++;

            mExcelView.setColWidth(mCol, 11);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Measure");
            mCol++;

            mExcelView.setColWidth(mCol, 13);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol, "Number of Units");
            mCol++;

            mExcelView.setColWidth(mCol, 13);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Smaller Product");
            mCol++;

            mExcelView.setColWidth(mCol, 13);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Measure");
            mCol++;

            mExcelView.setColWidth(mCol, 13);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol, "Number of Units");
            mCol++;

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColFormatText(mCol);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Barcode");
            mCol++;

            if (mOrderBy == OrderByType.CategorySubCategory)
            {
                mExcelView.setColWidth(mCol, 14);
                mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol, "Sub Category");
                mCol++;
            }
            // Moves the cursor below the header, so the first product or heading starts on the
            // next row.
            mRow++;
        }

        private void generateReport()
        {
            packReportBody();
        }

        /// <summary>
        /// Returns a one-column table of ProductID values from SdlStockTake for the schedule,
        /// limited to one storage area only when mStorageAreaID is above zero. For Category, the
        /// ORDER BY sorts by category name; for CategorySubCategory, by category and then sub
        /// category name. It always ends with product name, and each sort key is looked up by a
        /// subquery.
        /// </summary>
        private DataTable getProducts()
        {
            // Each fragment ends with a comma because it is placed in front of the final product
            // name sort key.
            string pCategoryOrder = "(SELECT Name FROM SdlProductTypes WITH (NOLOCK) WHERE SdlProductTypes.ProductTypeId=SdlStockTake.ProductTypeId),";
            string pSubCategoryOrder = "(SELECT Name FROM SdlSubCategories SC WITH (NOLOCK) WHERE SC.SubCategoryId=SdlStockTake.SubCategoryId),";

            return HelperClass.GetDataSetTable(HelperClass.GetDataSet1("SELECT ProductID " +
                                                                       "FROM SdlStockTake WHERE ScheduleID=" + Utils.SQLSetIdStr(mScheduleID) + (mStorageAreaID > 0 ? " AND StorageAreaID=" + Utils.SQLSetIdStr(mStorageAreaID) : "") +
                                                                       " ORDER BY " +
                                                                       (mOrderBy == OrderByType.Category ? pCategoryOrder :
                                                                       (mOrderBy == OrderByType.CategorySubCategory ? pCategoryOrder + pSubCategoryOrder : "")) +
                                                                       "(SELECT Name FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.ProductID=SdlStockTake.ProductID)", ""));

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
        /// Walks the ordered product IDs, loads each product, and writes name, description,
        /// measure, smaller product, barcode and, when selected, sub category on one row per
        /// product.
        /// </summary>
        private void packReportBody()
        {
            DataTable pdtProducts = getProducts();
            // Starts empty, so the first product with a non-empty type name always gets a heading.
            string pLastProductTypeName = "";
            string pProductTypeName = "";

            foreach (DataRow pdr in pdtProducts.Rows)
            {
                SdhProduct pdhProduct = SdhProducts.GetProduct(Utils.SQLObjectGetId(pdr[0]));

                // Headings appear for every order except Product, including None. None sorts rows
                // only by product name, so the same type can head more than one group.
                if (mOrderBy != OrderByType.Product)
                {
                    pProductTypeName = SdhProductTypes.getName(pdhProduct.ProductTypeID);
                    if (pLastProductTypeName != pProductTypeName)
                    {
                        // A row is skipped first so each group is preceded by a blank line; the
                        // heading takes its own row and the product goes below it.
                        mRow++;
                        mExcelView.setCellValue(mRow, 1, pProductTypeName);
                        mExcelView.setRowFontBold(mRow);
                        mRow++;
                    }                    
                }

                mExcelView.setCellValue(mRow, 1, pdhProduct.Name);
                mExcelView.setCellValue(mRow, 2, pdhProduct.Description);

                // Column 3 shows the sale measure. Bulk products get fixed text; other products
                // get the name of the first cached volume or weight whose amount equals
                // SalesQuantity, or a blank when none matches. Unit and any other type show Units.
                switch (SdlCache.GetProductMeasurementType(pdhProduct.ProductID))
                {
                    case MeasurementTypes.Volume:
                        if (pdhProduct.IsBulkProduct)
                        {
                            mExcelView.setCellValue(mRow, 3, "Bulk Volume (litre)");
                        }
                        else
                        {
                            foreach (ProductVolume pdv in SdlCache.ProductVolumes)
                            {
                                if (pdhProduct.SalesQuantity == pdv.AmountInML)
                                {
                                    mExcelView.setCellValue(mRow, 3, pdv.Name);
                                    break;
                                }
                            }     
                        }
                        break;
                    case MeasurementTypes.Weight:
                        if (pdhProduct.IsBulkProduct)
                        {
                            mExcelView.setCellValue(mRow, 3, "Bulk Weight (kg)");
                        } else {
                            foreach (ProductWeight pw in SdlCache.ProductWeights)
                            {
                                if (pdhProduct.SalesQuantity == pw.AmountInMG)
                                {
                                    mExcelView.setCellValue(mRow, 3, pw.Name);
                                    break;
                                }
                            }
                        }
                        break;
                    case MeasurementTypes.Unit:
                    default:
                        mExcelView.setCellValue(mRow, 3, "Units");
                        break;
                }

                // Columns 5 and 6 are filled only when a smaller product ID is set and that
                // product is found in the cache.
                if (pdhProduct.SmallUnitsProductID > 0)
                {
                    SdhProduct pdRefProduct = SdlCache.GetProduct(pdhProduct.SmallUnitsProductID);

                    if (pdRefProduct != null)
                    {
                        mExcelView.setCellValue(mRow, 5, pdRefProduct.Name);

                        switch ((MeasurementTypes)pdRefProduct.MeasurementTypeID)
                        {
                            case MeasurementTypes.Unit:
                                break;
                            case MeasurementTypes.Volume:
                                if ((pdRefProduct.SalesQuantity > 0))
                                {
                                    // Volume quantities are shown unscaled in ml, so 330 gives
                                    // "330 ml".
                                    mExcelView.setCellValue(mRow, 6, pdRefProduct.SalesQuantity.ToString("0.##") + " ml");
                                }
                                break;
                            case MeasurementTypes.Weight:
                                if (pdRefProduct.SalesQuantity > 0)
                                {
                                    // Weight quantities are divided by 1000 before display, so
                                    // 2500 becomes "2.5 gram".
                                    mExcelView.setCellValue(mRow, 6, (pdRefProduct.SalesQuantity/1000).ToString("0.##") + " gram");
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }

                // The barcode goes into column 8 wrapped in double quote characters.
                mExcelView.setCellValue(mRow, 8, "\"" + pdhProduct.BarCode + "\"");

                if (mOrderBy == OrderByType.CategorySubCategory)
                {
                    SubCategory pdhsubCategory = SubCategory.GetSubCategory(pdhProduct.SubCategoryID);
                    if (pdhsubCategory != null)
                        mExcelView.setCellValue(mRow, 9, pdhsubCategory.Name);
                }

                // Advances past the product row. pLastProductTypeName is updated only after this,
                // so the next iteration compares against this product's type.
                mRow++;

                if (mOrderBy != OrderByType.Product)
                    pLastProductTypeName = pProductTypeName;
            }

            // The filled sheet is re-sorted only for the Product order; mRow, the first unused
            // row, is among the arguments.
            if (mOrderBy == OrderByType.Product)
                mExcelView.Sort(9, 1, mRow, 4, 1, true);
        }

        /// <summary>
        /// This function is used to get excel as stream bytes.
        /// </summary>
        /// <returns>return byte array.</returns>
        public byte[] GetBytes()
        {
            return mExcelView.GetAsStreamBytes();
        }

        /// <summary>
        /// This function is used to return Report which can be sent to client.
        /// </summary>
        /// <returns>Returns the Stock Take List Report.</returns>
        public Report ToReport()
        {
            // Both period dates passed to the converter are the current time.
            DateTime dtFrom = DateTime.Now;
            DateTime dtTo = DateTime.Now;

            return Converter.ConvertFromExcel(mExcelView, mHeader, mDescription, dtFrom, dtTo);
        }
    }
}
