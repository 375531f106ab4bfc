/*
 * Builds a sales report grouped by revenue centre and product. One query selects the uncancelled
 * sale lines in the period with their revenue centre, leaving out levies, expenses, payments, and
 * accommodation and conference products. The centre filter then runs on the rows in memory. Each
 * centre gets a header row, one row per product and a total row, with a grand total at the end.
 * GrossProfit computes the percentage on every row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SdlUtils;
using TorteBex.ReportConverter;
using TorteBex.Transactions;

namespace TorteBex.Revenue
{
    /// <summary>
    /// The sales (no accommodation or conference charges) effective in a period per revenue centre: the line's own, else its
    /// terminal's (SdPosTerminals.RevGroup); per product the quantity, the sales less tax, the cost and the gross profit %.
    /// </summary>
    public class IncomeByRevenueCentre
    {
        public Report IncomeByRevenueCentreReport(DateTime pStartDate, DateTime pEndDate, int pRevenueCentreID, int pCategoryID, int pProductID)
        {
            // The line's own POSRevenueID is used when set; otherwise it takes the highest
            // RevGroup among the terminals with the line's terminal number.
            string lSQL = "SELECT T.ProductID, T.Quantity, T.Amount - ISNULL(T.Tax1, 0) AS Sales, T.CostPrice * T.Quantity AS Cost, " +
                          "ISNULL(T.POSRevenueID, (SELECT MAX(S.RevGroup) FROM SdPosTerminals S WITH (NOLOCK) WHERE S.TerminalNo = T.TerminalID)) AS RevenueID " +
                          "FROM SdTransactions T WITH (NOLOCK) INNER JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID = T.ProductID LEFT JOIN SdlProductTypes PT WITH (NOLOCK) ON PT.ProductTypeID = P.ProductTypeID " +
                          "WHERE T.Cancel_TransactionID IS NULL AND T.LevyID IS NULL AND T.ExpenseTypeID IS NULL AND T.PaymentTypeID IS NULL AND (PT.IsAccommodation IS NULL OR PT.IsAccommodation = 0) " +
                          "AND (PT.IsConference IS NULL OR PT.IsConference = 0) AND (PT.IsConferenceRoom IS NULL OR PT.IsConferenceRoom = 0)" + UserSelected.Period("T.DateEffective", pStartDate, pEndDate) +
                          (pCategoryID > 0 ? " AND ISNULL(T.CategoryID, P.ProductTypeID) = " + pCategoryID : "") + (pProductID > 0 ? " AND T.ProductID = " + pProductID : "");
            // RevenueID exists only as a computed column, so the centre filter runs on the fetched
            // rows. A pRevenueCentreID of 0 or less keeps every centre.
            List<DataRow> lRows = SdlData.GetTable(lSQL).Rows.Cast<DataRow>().Where(R => pRevenueCentreID <= 0 || SdlData.GetInt(R, "RevenueID") == pRevenueCentreID).ToList();

            ClosedXML lExcelView = new ClosedXML("Income by Revenue Centres");
            lExcelView.setColFormat(3, lExcelView.getCurrencyFormat());
            lExcelView.setColFormat(4, lExcelView.getCurrencyFormat());
            int lRow = 1;
            decimal[] lAll = new decimal[3];
            // Centres sort by name with ordinal comparison, so character codes decide the order,
            // case included. Groups are made by ID, so two unlisted IDs give two sections both
            // named No Revenue Centre.
            foreach (var lCentre in lRows.GroupBy(R => SdlData.GetInt(R, "RevenueID")).Select(G => new { Name = centreName(G.Key), Rows = G }).OrderBy(C => C.Name, StringComparer.Ordinal))
            {
                // Each centre's header row repeats the column titles, with the centre's name in
                // column 1.
                lExcelView.setColumnHeaders(lRow++, lCentre.Name, "Qty", "Sales", "Cost", "GP %");
                decimal[] lCentreTotal = new decimal[3];
                // Products are grouped by name, so different products that share a name are merged
                // into one row.
                foreach (var lProduct in lCentre.Rows.GroupBy(R => SdhProducts.GetProductName(SdlData.GetInt(R, "ProductID"))).OrderBy(G => G.Key, StringComparer.Ordinal))
                {
                    decimal[] lSums = { lProduct.Sum(R => SdlData.GetDecimal(R, "Quantity")), lProduct.Sum(R => SdlData.GetDecimal(R, "Sales")), lProduct.Sum(R => SdlData.GetDecimal(R, "Cost")) };
                    lExcelView.setRowValues(lRow++, lProduct.Key, lSums[0], lSums[1], lSums[2], GrossProfit(lSums[1], lSums[2]));
                    for (int i = 0; i < 3; i++)
                    {
                        lCentreTotal[i] += lSums[i];
                        lAll[i] += lSums[i];
                    }
                }
                // The row returned by Total, plus one, is where the next centre's header goes.
                lRow = UserSelected.Total(lExcelView, lRow, 2, "Total " + lCentre.Name, lCentreTotal[0], lCentreTotal[1], lCentreTotal[2], GrossProfit(lCentreTotal[1], lCentreTotal[2])) + 1;
            }
            // The grand total's GP % comes from the summed sales and cost, not from an average of
            // the centre percentages.
            UserSelected.Total(lExcelView, lRow, 2, "Grand Total", lAll[0], lAll[1], lAll[2], GrossProfit(lAll[1], lAll[2]));
            lExcelView.adjustToContents();
            return Converter.ConvertFromExcel(lExcelView, "Income by Revenue Centres", new List<string>() { "All sale transactions (excluding accommodation and conference charges) effective within the period selected (both dates inclusive) per revenue centre." },
                                              pStartDate, pEndDate);
        }

        /// <summary>The gross profit as a percentage of the sales (0 where there are none), to two decimals.</summary>
        internal static decimal GrossProfit(decimal pSales, decimal pCost)
        {
            // For example, sales of 200 and a cost of 150 give (200 - 150) / 200 * 100 = 25.00.
            // Zero sales give 0 instead of a division by zero.
            return pSales == 0 ? 0 : Math.Round((pSales - pCost) / pSales * 100, 2);
        }

        static string centreName(int pRevenueID)
        {
            // An ID missing from the cached POS revenue list gets the name No Revenue Centre.
            var lCentre = SdlCache.LuLookupPOSRevenueIDs.list.FirstOrDefault(C => C.ID == pRevenueID);
            return lCentre == null ? "No Revenue Centre" : lCentre.name;
        }
    }
}
