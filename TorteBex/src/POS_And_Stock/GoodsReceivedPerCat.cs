/*
 * Builds a goods-received report grouped by product category. GoodsReceivedPerCatReport passes
 * P.ProductTypeID and the product type name lookup to Received, which takes any group column and
 * name function. Received walks rows sorted by group. When the group id changes it writes the
 * previous group's subtotal through total, then a bold heading for the new group, and it ends with
 * the last subtotal and a grand total.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SdlUtils;
using SdlUtils.Structs;
using TorteBex.ReportConverter;

namespace TorteBex.POS_And_Stock
{
    public class GoodsReceivedPerCat
    {
        /// <summary>
        /// A pCategoryID of 0 or less means all categories.
        /// </summary>
        public Report GoodsReceivedPerCatReport(DateTime pStartDate, DateTime pEndDate, bool pInclSemperVariance, int pCategoryID)
        {
            return Received("Goods Received per Category", "This report displays a list of all stock received per category within the user specified time period.", pStartDate, pEndDate,
                            pInclSemperVariance, "P.ProductTypeID", pCategoryID, SdlCache.GetProductTypeNameFromProductTypeID);
        }

        /// <summary>
        /// The lines of the goods received in the period (the stock-take variance entries only where pInclVariance), grouped by
        /// pGroupColumn (one group where pGroupID is above 0): units received less returned, price and totals excl. and incl. tax.
        /// </summary>
        internal static Report Received(string pTitle, string pDescription, DateTime pStartDate, DateTime pEndDate, bool pInclVariance, string pGroupColumn, int pGroupID, Func<int, string> pGroupName)
        {
            List<string> lDescription = new List<string>() { pDescription, "Included in the report are the details of every goods received entry recorded on the system." };
            ClosedXML lExcelView = new ClosedXML(pTitle);
            int lRow = 1;
            // Data rows start at row 2.
            lExcelView.setColumnHeaders(lRow++, "GRV No.", "Date", "Supplier", "Product", "Units", "Unit Price", "Total (Excl.)", "Tax", "Total (Incl.)");
            lExcelView.setColFormat(2, "dd/MM/yyyy HH:mm");
            for (int c = 6; c <= 9; c++)
            {
                lExcelView.setColFormat(c, lExcelView.getCurrencyFormat());
            }

            // Units are received less returned, with a null return count as 0, and a null TaxPerc
            // counts as 0. Sorting by the group column first is needed because the loop detects
            // groups by a change of id, so unsorted rows would split a group. Order numbers
            // starting with the variance prefix are excluded unless pInclVariance.
            string lSQL = "SELECT " + pGroupColumn + " AS GroupID, H.OrderNumber, H.DateTimeReceived, H.SupplierID, D.ProductID, D.NumUnitsReceived - ISNULL(D.NumUnitsReturned, 0) AS Units, " +
                          "D.UnitPrice, ISNULL(D.TaxPerc, 0) AS TaxPerc FROM SdlGoodsReceivedDetail D WITH (NOLOCK) INNER JOIN SdlGoodsReceivedHeader H WITH (NOLOCK) ON H.OrderNumber = D.OrderNumber " +
                          "INNER JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID = D.ProductID WHERE H.DateTimeReceived >= @StartDate AND H.DateTimeReceived <= @EndDate" +
                          (pInclVariance ? "" : " AND H.OrderNumber NOT LIKE 'LORDALIA VARIANCE%'") + (pGroupID > 0 ? " AND " + pGroupColumn + " = " + pGroupID : "") +
                          " ORDER BY " + pGroupColumn + ", H.DateTimeReceived, H.OrderNumber";
            List<DBParam> lParams = new List<DBParam>()
            {
                new DBParam() { Name = "@StartDate", DBType = DbType.DateTime, Value = pStartDate.Date },
                new DBParam() { Name = "@EndDate", DBType = DbType.DateTime, Value = pEndDate.Date.AddDays(1).AddSeconds(-1) }
            };
            decimal[] lGroup = new decimal[3], lGrand = new decimal[3];
            // Int32.MinValue means no group has started yet, so the first row always opens a
            // group.
            int lGroupID = Int32.MinValue;
            foreach (DataRow lLine in HelperClass.GetDataSetTable(HelperClass.GetDataSet2(lSQL, lParams)).Rows)
            {
                if (SdlData.GetInt(lLine, "GroupID") != lGroupID)
                {
                    if (lGroupID != Int32.MinValue)
                    {
                        lRow = total(lExcelView, lRow, "Total :", lGroup);
                    }
                    lGroupID = SdlData.GetInt(lLine, "GroupID");
                    lGroup = new decimal[3];
                    lExcelView.setRowFontBold(lRow);
                    lExcelView.setCellValue(lRow++, 1, pGroupName(lGroupID));
                }
                decimal lExcl = SdlData.GetDecimal(lLine, "Units") * SdlData.GetDecimal(lLine, "UnitPrice");
                // Tax is rounded to 2 places per line, and totals add the rounded values. For
                // example, 10 units at 4.00 with 15% tax give 40.00, 6.00 and 46.00.
                decimal[] lAmounts = { lExcl, Math.Round(lExcl * SdlData.GetDecimal(lLine, "TaxPerc") / 100m, 2), 0 };
                lAmounts[2] = lAmounts[0] + lAmounts[1];
                for (int i = 0; i < 3; i++)
                {
                    lGroup[i] += lAmounts[i];
                    lGrand[i] += lAmounts[i];
                }
                lExcelView.setRowValues(lRow++, SdlData.GetString(lLine, "OrderNumber"), SdlData.GetDate(lLine, "DateTimeReceived"), SdlCache.GetAccountName(SdlData.GetInt(lLine, "SupplierID")),
                    SdhProducts.GetProductName(SdlData.GetInt(lLine, "ProductID")), SdlData.GetDecimal(lLine, "Units"), SdlData.GetDecimal(lLine, "UnitPrice"), lAmounts[0], lAmounts[1], lAmounts[2]);
            }
            // Closes the last group. With no rows, only a zero grand total is written.
            if (lGroupID != Int32.MinValue)
            {
                lRow = total(lExcelView, lRow, "Total :", lGroup);
            }
            // total already returns the row after a blank one, and + 1 adds a second gap before
            // the grand total.
            total(lExcelView, lRow + 1, "Grand Total :", lGrand);
            lExcelView.adjustToContents();
            return Converter.ConvertFromExcel(lExcelView, pTitle, lDescription, pStartDate, pEndDate);
        }

        private static int total(ClosedXML pExcelView, int pRow, string pText, decimal[] pAmounts)
        {
            pExcelView.setRowFontBold(pRow);
            // The nulls leave the first five columns empty, putting the label under Unit Price and
            // the amounts under the three totals.
            pExcelView.setRowValues(pRow, null, null, null, null, null, pText, pAmounts[0], pAmounts[1], pAmounts[2]);
            // Skips one blank row after the total.
            return pRow + 2;
        }
    }
}
