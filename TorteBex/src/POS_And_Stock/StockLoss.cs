/*
 * Lists the stock loss entries recorded in a period with their quantity, cost, value and reason,
 * and ends with a bold total of all values. The cost price comes from the transaction each loss
 * entry links to. Product and storage area names are resolved from the cache per row. The sheet
 * and row counter fields are reset on each call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SdlUtils;
using SdlUtils.Structs;
using TorteBex.ReportConverter;

namespace TorteBex.POS_And_Stock
{
    public class StockLoss
    {
        private ClosedXML mExcelView;
        private int mRow;

        /// <summary>The stock written off in the period (SdlStockLoss): quantity, value at the cost price of the line it came from, and reason.</summary>
        public Report StockLossReport(DateTime pStartDate, DateTime pEndDate)
        {
            string lTitle = "Stock Loss";
            List<string> lDescription = new List<string>()
            {
                "This report displays a list of all stock loss entries that were recorded in the user selected time period.",
                "Stock losses occur where negative variances exist when stock takes are completed or when charges are reversed in your POS and not returned into stock.",
                "Included in the report are the products, the quantity that was lost, the value of the loss as well as the reason given."
            };
            mExcelView = new ClosedXML(lTitle);
            mRow = 1;
            mExcelView.setColumnHeaders(mRow++, "Date", "Product", "Description", "Storage Area", "Quantity", "Cost Price", "Value", "Reason");
            mExcelView.setColFormat(1, "dd/MM/yyyy HH:mm");
            mExcelView.setColFormat(6, mExcelView.getCurrencyFormat());
            mExcelView.setColFormat(7, mExcelView.getCurrencyFormat());

            // The LEFT JOIN keeps loss entries that have no matching transaction. ISNULL gives
            // those a cost price of 0, so they appear with zero value.
            string lSQL = "SELECT L.DateCreated, L.ProductID, L.StorageAreaID, L.Quantity, ISNULL(T.CostPrice, 0) AS CostPrice, L.Reason FROM SdlStockLoss L WITH (NOLOCK) " +
                          "LEFT JOIN SdTransactions T WITH (NOLOCK) ON T.TransactionID = L.TransactionID WHERE L.DateCreated >= @StartDate AND L.DateCreated <= @EndDate ORDER BY L.DateCreated";
            List<DBParam> lParams = new List<DBParam>()
            {
                new DBParam() { Name = "@StartDate", DBType = DbType.DateTime, Value = pStartDate.Date },
                new DBParam() { Name = "@EndDate", DBType = DbType.DateTime, Value = pEndDate.Date.AddDays(1).AddSeconds(-1) }
            };
            decimal lTotal = 0;
            foreach (DataRow lRow in HelperClass.GetDataSetTable(HelperClass.GetDataSet2(lSQL, lParams)).Rows)
            {
                // A product missing from the cache is replaced by a blank SdhProduct, so the row
                // is still written with that object's default name and description.
                SdhProduct lProduct = SdlCache.GetProduct(SdlData.GetInt(lRow, "ProductID")) ?? new SdhProduct();
                decimal lQuantity = SdlData.GetDecimal(lRow, "Quantity");
                decimal lCost = SdlData.GetDecimal(lRow, "CostPrice");
                // The value is quantity times cost. For example, 4 at 2.50 is 10, and that amount
                // is added to the running total.
                lTotal += lQuantity * lCost;
                mExcelView.setRowValues(mRow++, SdlData.GetDate(lRow, "DateCreated"), lProduct.Name, lProduct.Description, SdlCache.GetStorageAreaName(SdlData.GetInt(lRow, "StorageAreaID")),
                    lQuantity, lCost, lQuantity * lCost, SdlData.GetString(lRow, "Reason"));
            }
            mRow++;
            mExcelView.setRowFontBold(mRow);
            // The label sits under Cost Price in column 6, and the total sits under Value in
            // column 7.
            mExcelView.setRowValues(mRow, null, null, null, null, null, "Total :", lTotal);
            mExcelView.adjustToContents();
            return Converter.ConvertFromExcel(mExcelView, lTitle, lDescription, pStartDate, pEndDate);
        }
    }
}
