using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SdlUtils;
using SdlUtils.Structs;
using TorteBex.ReportConverter;

namespace TorteBex.POS_And_Stock
{
    public class TopTwentyProducts
    {
        /// <summary>The 20 products sold most in the period (by the lines' created or effective date).</summary>
        public Report TopTwentyProductsReport(DateTime pStartDate, DateTime pEndDate, bool pByCreated)
        {
            // The caller ranks by quantity. Products with equal quantities keep no set order, and
            // fewer than 20 products give fewer rows.
            List<DataRow> lSales = Sales(pStartDate, pEndDate, pByCreated, 0).OrderByDescending(R => SdlData.GetDecimal(R, "Quantity")).Take(20).ToList();
            return Ranked("Top 20 Selling Products", "This report generates a list containing the top 20 most sold products within the user specified time period; ordered by the most sold product first.",
                          pStartDate, pEndDate, pByCreated, lSales);
        }

        /// <summary>
        /// The products (not rooms) sold in the period, of a category where pCategoryID is above 0: per product the quantity,
        /// the amount, its tax and the cost of the units sold (the lines not cancelled, by created or effective date).
        /// </summary>
        internal static List<DataRow> Sales(DateTime pStartDate, DateTime pEndDate, bool pByCreated, int pCategoryID)
        {
            // Only one of these two fixed column names is ever put into the SQL text.
            string lDate = pByCreated ? "T.DateCreated" : "T.DateEffective";
            // Leaves out accommodation categories, cancelled lines, payments, expenses and lines
            // on account 1. Cost is price × quantity per line, so Cost / Quantity later gives a
            // quantity-weighted average. HAVING keeps only products whose quantity sums above 0.
            string lSQL = "SELECT T.ProductID, SUM(T.Quantity) AS Quantity, SUM(T.Amount) AS Amount, SUM(ISNULL(T.Tax1, 0)) AS Tax, SUM(T.CostPrice * T.Quantity) AS Cost " +
                          "FROM SdTransactions T WITH (NOLOCK) INNER JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID = T.ProductID " +
                          "INNER JOIN SdlProductTypes PT WITH (NOLOCK) ON PT.ProductTypeID = P.ProductTypeID WHERE PT.IsAccommodation = 0 AND T.Cancel_TransactionID IS NULL " +
                          "AND T.PaymentTypeID IS NULL AND T.ExpenseTypeID IS NULL AND (T.AccountID <> 1 OR T.AccountID IS NULL) AND " + lDate + " >= @StartDate AND " + lDate + " <= @EndDate" +
                          (pCategoryID > 0 ? " AND P.ProductTypeID = " + pCategoryID : "") + " GROUP BY T.ProductID HAVING SUM(T.Quantity) > 0";
            List<DBParam> lParams = new List<DBParam>()
            {
                new DBParam() { Name = "@StartDate", DBType = DbType.DateTime, Value = pStartDate.Date },
                new DBParam() { Name = "@EndDate", DBType = DbType.DateTime, Value = pEndDate.Date.AddDays(1).AddSeconds(-1) }
            };
            // Rows come back unordered; callers sort and trim them.
            return HelperClass.GetDataSetTable(HelperClass.GetDataSet2(lSQL, lParams)).Rows.Cast<DataRow>().ToList();
        }

        /// <summary>A sheet of the products in the order given: quantity sold, amount, average cost price and gross profit (the amount excl. tax less the cost).</summary>
        internal static Report Ranked(string pTitle, string pDescription, DateTime pStartDate, DateTime pEndDate, bool pByCreated, List<DataRow> pSales)
        {
            List<string> lDescription = new List<string>() { pDescription, "Products are displayed on the report by " + (pByCreated ? "created" : "effective") + " date." };
            ClosedXML lExcelView = new ClosedXML(pTitle);
            int lRow = 1;
            lExcelView.setColumnHeaders(lRow++, "No.", "Product", "Description", "Quantity Sold", "Total Amount", "Average Cost Price", "Gross Profit");
            // Total Amount, Average Cost Price and Gross Profit are currency.
            for (int c = 5; c <= 7; c++)
            {
                lExcelView.setColFormat(c, lExcelView.getCurrencyFormat());
            }
            foreach (DataRow lSale in pSales)
            {
                SdhProduct lProduct = SdlCache.GetProduct(SdlData.GetInt(lSale, "ProductID")) ?? new SdhProduct();
                decimal lQuantity = SdlData.GetDecimal(lSale, "Quantity");
                // Data starts on row 2, so lRow - 1 is the rank. Quantity is above 0 by the HAVING
                // clause. Example: cost 30 over 4 units gives 7.50 average. Amount 115, tax 15 and
                // cost 30 give gross profit 70.
                lExcelView.setRowValues(lRow, lRow - 1, lProduct.Name, lProduct.Description, lQuantity, SdlData.GetDecimal(lSale, "Amount"), Math.Round(SdlData.GetDecimal(lSale, "Cost") / lQuantity, 2),
                    SdlData.GetDecimal(lSale, "Amount") - SdlData.GetDecimal(lSale, "Tax") - SdlData.GetDecimal(lSale, "Cost"));
                lRow++;
            }
            lExcelView.adjustToContents();
            return Converter.ConvertFromExcel(lExcelView, pTitle, lDescription, pStartDate, pEndDate);
        }
    }
}
