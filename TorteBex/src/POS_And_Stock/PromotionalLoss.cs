/*
 * Reports the revenue lost on POS lines sold under a rate rule in a period. One query fetches the
 * qualifying transactions. Each line's normal price is then worked out, the loss per line is
 * written, and a running total is kept for the bold totals row. The sheet and row counter fields
 * are reset on each call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SdlUtils;
using SdlUtils.Structs;
using TorteBex.ReportConverter;

namespace TorteBex.POS_And_Stock
{
    public class PromotionalLoss
    {
        private ClosedXML mExcelView;
        private int mRow;

        /// <summary>
        /// The POS lines charged in the period under a rate rule (a special), of a category and product (0 or less for all): the
        /// price the product normally sells at (the price it replaced, else the default rate's), what was charged, and the loss.
        /// </summary>
        public Report PromotionalLossReport(DateTime pStartDate, DateTime pEndDate, int pCategoryID, int pProductID)
        {
            string lTitle = "Promotional Loss";
            List<string> lDescription = new List<string>() { "This report displays the revenue lost on products sold at a promotional (special) price in the POS within the user specified time period." };
            mExcelView = new ClosedXML(lTitle);
            mRow = 1;
            mExcelView.setColumnHeaders(mRow++, "Date", "Table", "Product", "Special", "Quantity", "Normal Price", "Charged", "Loss");
            mExcelView.setColFormat(1, "dd/MM/yyyy HH:mm");
            for (int c = 6; c <= 8; c++)
            {
                mExcelView.setColFormat(c, mExcelView.getCurrencyFormat());
            }

            // Only lines with a rate rule that were not cancelled are read. The category and
            // product filters are added only when their IDs are positive.
            string lSQL = "SELECT T.DateCreated, T.PosTabID, T.ProductID, T.POSRateRuleLinkID, T.Quantity, T.PromotionalValue, T.Amount, T.Comments FROM SdTransactions T WITH (NOLOCK) " +
                          "WHERE T.POSRateRuleID IS NOT NULL AND T.Cancel_TransactionID IS NULL AND T.DateCreated >= @StartDate AND T.DateCreated <= @EndDate" +
                          (pCategoryID > 0 ? " AND T.CategoryID = " + pCategoryID : "") + (pProductID > 0 ? " AND T.ProductID = " + pProductID : "") + " ORDER BY T.DateCreated";
            List<DBParam> lParams = new List<DBParam>()
            {
                new DBParam() { Name = "@StartDate", DBType = DbType.DateTime, Value = pStartDate.Date },
                new DBParam() { Name = "@EndDate", DBType = DbType.DateTime, Value = pEndDate.Date.AddDays(1).AddSeconds(-1) }
            };
            decimal lTotal = 0;
            foreach (DataRow lRow in HelperClass.GetDataSetTable(HelperClass.GetDataSet2(lSQL, lParams)).Rows)
            {
                int lProductID = SdlData.GetInt(lRow, "ProductID");
                DateTime lDate = SdlData.GetDate(lRow, "DateCreated");
                decimal lQuantity = SdlData.GetDecimal(lRow, "Quantity");
                decimal lNormal = SdlData.GetDecimal(lRow, "PromotionalValue");
                // A PromotionalValue of zero or less means no replaced price was stored. In that
                // case the default rate's price for the product on the sale date is used.
                if (lNormal <= 0)
                {
                    lNormal = SdhMonthRates.GetProductPriceForDate(SdlCache.ActiveVenue.DefaultRateNameID, lProductID, lDate);
                }
                // The loss is the normal value less the amount charged. For example, a normal
                // price of 20 at quantity 3 with 45 charged gives a loss of 15. Charging above the
                // normal price makes the loss negative, which lowers the total.
                decimal lLoss = lNormal * lQuantity - SdlData.GetDecimal(lRow, "Amount");
                lTotal += lLoss;
                // The rule is matched by its link ID. When no cached rule matches, the line's
                // Comments are shown in the Special column instead.
                SdlPOSRateRules lRule = SdlCache.PosRateRules.FirstOrDefault(R => R.POSRateRuleLinkID == SdlData.GetInt(lRow, "POSRateRuleLinkID"));
                mExcelView.setRowValues(mRow++, lDate, SdlData.GetInt(lRow, "PosTabID"), SdhProducts.GetProductName(lProductID), lRule != null ? lRule.Description : SdlData.GetString(lRow, "Comments"),
                    lQuantity, lNormal, SdlData.GetDecimal(lRow, "Amount"), lLoss);
            }
            mRow++;
            mExcelView.setRowFontBold(mRow);
            // The label goes in column 7 and the total loss in column 8, under the Loss column.
            mExcelView.setRowValues(mRow, null, null, null, null, null, null, "Total :", lTotal);
            mExcelView.adjustToContents();
            return Converter.ConvertFromExcel(mExcelView, lTitle, lDescription, pStartDate, pEndDate);
        }
    }
}
