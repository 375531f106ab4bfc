/*
 * Lists the stock transfers between storage areas in a period with their quantity, cost and user,
 * and ends with a bold total cost. One query applies the date range and any optional filters. Each
 * row then resolves the product, area and user names from the cache. The sheet and row counter
 * fields are reset on each call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SdlUtils;
using SdlUtils.Structs;
using TorteBex.ReportConverter;

namespace TorteBex.POS_And_Stock
{
    public class StockTransfer
    {
        private ClosedXML mExcelView;
        private int mRow;

        /// <summary>The stock moved between storage areas in the period (SdlStockTransfers), for the areas, product, category and sub-category chosen (0 or less for all).</summary>
        public Report StockTransferReport(DateTime pStartDate, DateTime pEndDate, int pFromStorageAreaID, int pToStorageAreaID, int pProductID, int pCategoryID, int pSubCategoryID)
        {
            string lTitle = "Stock Transfer";
            List<string> lDescription = new List<string>()
            {
                "This report generates a list of all stock that was transferred from one storage area to another, using the Transfer Stock function in RES.",
                "Products included in this report are those, where the transfer date of the product falls between the user specified period."
            };
            mExcelView = new ClosedXML(lTitle);
            mRow = 1;
            mExcelView.setColumnHeaders(mRow++, "Date", "Product", "Description", "From", "To", "Quantity", "Cost Price", "Total Cost", "User");
            mExcelView.setColFormat(1, "dd/MM/yyyy HH:mm");
            mExcelView.setColFormat(7, mExcelView.getCurrencyFormat());
            mExcelView.setColFormat(8, mExcelView.getCurrencyFormat());

            // The inner join to SdlProducts allows the category and sub-category filters.
            // Transfers whose product has no SdlProducts row are excluded. Each filter is added
            // only when its ID is positive.
            string lSQL = "SELECT T.TransferDate, T.ProductID, T.FromStorageAreaID, T.ToStorageAreaID, T.Quantity, T.CostPrice, T.UserID FROM SdlStockTransfers T WITH (NOLOCK) " +
                          "INNER JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID = T.ProductID WHERE T.TransferDate >= @StartDate AND T.TransferDate <= @EndDate" +
                          (pFromStorageAreaID > 0 ? " AND T.FromStorageAreaID = " + pFromStorageAreaID : "") + (pToStorageAreaID > 0 ? " AND T.ToStorageAreaID = " + pToStorageAreaID : "") +
                          (pProductID > 0 ? " AND T.ProductID = " + pProductID : "") + (pCategoryID > 0 ? " AND P.ProductTypeID = " + pCategoryID : "") +
                          (pSubCategoryID > 0 ? " AND P.SubCategoryID = " + pSubCategoryID : "") + " ORDER BY T.TransferDate";
            // The end bound is the last second of pEndDate's day, so transfers at any time on the
            // end day are included.
            List<DBParam> lParams = new List<DBParam>()
            {
                new DBParam() { Name = "@StartDate", DBType = DbType.DateTime, Value = pStartDate.Date },
                new DBParam() { Name = "@EndDate", DBType = DbType.DateTime, Value = pEndDate.Date.AddDays(1).AddSeconds(-1) }
            };
            decimal lTotal = 0;
            foreach (DataRow lRow in HelperClass.GetDataSetTable(HelperClass.GetDataSet2(lSQL, lParams)).Rows)
            {
                // A product missing from the cache becomes a blank SdhProduct, so the row is still
                // written.
                SdhProduct lProduct = SdlCache.GetProduct(SdlData.GetInt(lRow, "ProductID")) ?? new SdhProduct();
                decimal lQuantity = SdlData.GetDecimal(lRow, "Quantity");
                decimal lCost = SdlData.GetDecimal(lRow, "CostPrice");
                // The total cost is quantity times the cost stored on the transfer. For example, 6
                // at 3.00 adds 18.
                lTotal += lQuantity * lCost;
                mExcelView.setRowValues(mRow++, SdlData.GetDate(lRow, "TransferDate"), lProduct.Name, lProduct.Description, SdlCache.GetStorageAreaName(SdlData.GetInt(lRow, "FromStorageAreaID")),
                    SdlCache.GetStorageAreaName(SdlData.GetInt(lRow, "ToStorageAreaID")), lQuantity, lCost, lQuantity * lCost, SdlCache.UserDisplayName(SdlData.GetInt(lRow, "UserID")));
            }
            mRow++;
            mExcelView.setRowFontBold(mRow);
            // The label goes under Cost Price in column 7, and the total goes under Total Cost in
            // column 8.
            mExcelView.setRowValues(mRow, null, null, null, null, null, null, "Total :", lTotal);
            mExcelView.adjustToContents();
            return Converter.ConvertFromExcel(mExcelView, lTitle, lDescription, pStartDate, pEndDate);
        }
    }
}
