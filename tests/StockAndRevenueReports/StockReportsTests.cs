/*
 * Seeds stock rows straight into the database: counted drinks products, goods received notes,
 * closing stock, issues, transfers, a loss, stock takes and a POS sale. It then reads the Excel
 * output of the stock on hand and product movement analysis reports and checks the counts and
 * values those movements should give. The helper product resets the cache itself, but grv does
 * not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lordalia.Tests.POS;
using SdlUtils;
using TorteBex.POS_And_Stock;
using Xunit;

namespace Lordalia.Tests.StockAndRevenueReports
{
    [Collection("Program")]
    public class StockReportsTests
    {
        /// <summary>A counted stock product of the POS's drinks, known to the cache from now on.</summary>
        static void product(int pID, string pName)
        {
            // Called ahead of the insert, which takes Pos.kDrinks as its product type. pName is
            // put into the SQL text as is, so it must not contain a single quote.
            Pos.Basics();
            Db.Execute("INSERT INTO SdlProducts (ProductID, Name, Description, ProductTypeID, IsActive, StockItem, IsRecipe, IsSmallProduct, IsBulkProduct, MeasurementTypeID, SalesQuantity) " +
                       "VALUES (" + pID + ", '" + pName + "', '" + pName + " desc', " + Pos.kDrinks + ", 1, 1, 0, 0, 0, 0, 1)");
            SdlCache.ResetAll();
        }

        /// <summary>
        /// Writes one header and one detail line per call, so each order number may be used only
        /// once. The units serve as both the received count and the total received.
        /// </summary>
        static void grv(string pOrderNumber, DateTime pReceived, int pStorageAreaID, int pProductID, decimal pUnits, decimal pUnitPrice)
        {
            Db.Execute("INSERT INTO SdlGoodsReceivedHeader (OrderNumber, DateTimeReceived, StorageAreaID) VALUES ('" + pOrderNumber + "', '" + pReceived.ToString("yyyy-MM-dd HH:mm:ss") + "', " + pStorageAreaID + ")");
            Db.Execute("INSERT INTO SdlGoodsReceivedDetail (OrderNumber, ProductID, UnitPrice, NumUnitsReceived, TotUnitsReceived, NumUnitsReturned) VALUES ('" + pOrderNumber + "', " + pProductID + ", " + pUnitPrice + ", " + pUnits + ", " + pUnits + ", 0)");
        }

        [Fact]
        public void StockOnHandValuesTheStockAtTheAverageCostOfItsGoodsReceived()
        {
            product(9360, "Pale Ale");
            // The product takes its own id as its type, matching the type on the rate row below,
            // and the venue's default rate is pointed at that rate's name.
            Db.Execute("UPDATE SdlProducts SET ProductTypeID = 9360 WHERE ProductID = 9360");
            Db.Execute("INSERT INTO SdlStorageAreas (AreaID, Name, IsActive) VALUES (9360, 'Cellar 9360', 1)");
            Db.Execute("UPDATE SdVenue SET DefaultRateNameID = 9360");
            // This rate of 20 dated today matches the 20 in column 12 and the 480 (24 times 20) in
            // column 13.
            Db.Execute("INSERT INTO SdRateValues (RateNameID, ProductID, ProductTypeID, RateType, RateDate, Unit) VALUES (9360, 9360, 9360, 0, '" + DateTime.Today.ToString("yyyy-MM-dd") + "', 20)");
            // 10 units at 10 and 10 units at 12 give an average cost of 11 over 20 units, with 12
            // as the later price.
            grv("GRV9360A", new DateTime(2035, 1, 5), 9360, 9360, 10, 10);
            grv("GRV9360B", new DateTime(2035, 1, 20), 9360, 9360, 10, 12);
            // Stock on hand is set to 24 here, not to the 20 received, so the values are 24 times
            // each cost: 264 at 11 and 288 at 12.
            SdhProduct.UpdateStockOnHand(9360, 9360, 24, 24, false, Pos.kUser);
            SdlCache.ResetAll();

            List<string[]> lSheet = Sheet.Rows(new StockOnHand().StockOnHandReport(9360, -1, -1, false));

            Assert.Equal("24", Sheet.Row(lSheet, "Pale Ale")[3]);
            Assert.Equal(new[] { 264m, 11m, 12m }, new[] { Sheet.Number(lSheet, "Pale Ale", 9), Sheet.Number(lSheet, "Pale Ale", 10), Sheet.Number(lSheet, "Pale Ale", 11) });
            // Column 15's 8 matches the rate of 20 less the later cost of 12.
            Assert.Equal(new[] { 20m, 480m, 8m }, new[] { Sheet.Number(lSheet, "Pale Ale", 12), Sheet.Number(lSheet, "Pale Ale", 13), Sheet.Number(lSheet, "Pale Ale", 15) });
            // The totals repeat the single row, and 192 is 480 less 288.
            Assert.Equal(new[] { 264m, 480m, 192m }, new[] { Sheet.Number(lSheet, "Total Cost Value :", 6), Sheet.Number(lSheet, "Total Cost Value :", 10), Sheet.Number(lSheet, "Total Cost Value :", 12) });
        }

        [Fact]
        public void ProductMovementAnalysisTakesTheMovementsSinceTheStockCloseFromItsBalance()
        {
            product(9370, "Stout");
            Db.Execute("INSERT INTO SdlStorageAreas (AreaID, Name, IsActive) SELECT 1, 'Main Store', 1 WHERE NOT EXISTS (SELECT 1 FROM SdlStorageAreas WHERE AreaID = 1)");
            Db.Execute("INSERT INTO SdlStorageAreas (AreaID, Name, IsActive) VALUES (9371, 'Bar 9371', 1)");
            // The close opens the period with 20 units at cost 10 in Main Store, and the dated
            // movements below fall after it.
            DateTime lClosed = DateTime.Now.AddDays(-10);
            Db.Execute("INSERT INTO SdClosingStockList (ClosingStockListID, CloseDate) VALUES (9370, '" + lClosed.ToString("yyyy-MM-dd HH:mm:ss") + "')");
            Db.Execute("INSERT INTO SdClosingStockOnHand (ClosingStockListID, ProductID, StorageAreaID, Quantity, CostPrice) VALUES (9370, 9370, 1, 20, 10)");
            grv("GRV9370", lClosed.AddDays(5), 1, 9370, 12, 10);
            Db.Execute("INSERT INTO SdlIssuedStock (ReceivingUserID, ProductID, Quantity, StorageAreaID, DateIssued, CostPrice, Reason) VALUES (" + Pos.kUser + ", 9370, 2, 1, '" + lClosed.AddDays(6).ToString("yyyy-MM-dd HH:mm:ss") + "', 10, 'Staff')");
            Db.Execute("INSERT INTO SdlStockTransfers (ProductID, FromStorageAreaID, ToStorageAreaID, Quantity, CostPrice, TransferDate) VALUES (9370, 1, 9371, 3, 10, '" + lClosed.AddDays(7).ToString("yyyy-MM-dd HH:mm:ss") + "')");
            // A loss of 1 and the 5 sold on the tab, together with 2 issued and 3 transferred out,
            // make 11 units out against 12 received.
            SdlUtils.StockLoss.Save(-1, 9370, 1, -1, -1, 1, "Broken");
            Pos.Charge(Pos.Tab("Table 9370"), 9370, 5, 50);

            ProductMovementAnalysis lReport = new ProductMovementAnalysis();
            lReport.GenerateExcel(9370, 0, 0, 9370, 1, false);
            List<string[]> lSheet = Sheet.Rows(lReport.ToReport());

            Assert.Equal(new[] { 11m, 12m }, new[] { Sheet.Number(lSheet, "Movement Total (Main Store)", 3), Sheet.Number(lSheet, "Movement Total (Main Store)", 4) });
            // 21 is 20 + 12 - 11.
            Assert.Equal(21m, Sheet.Number(lSheet, "Stock Position (Main Store)", 8));

            ProductMovementAnalysis lAll = new ProductMovementAnalysis();
            // This run differs from the first only in its fourth argument, 0. The row checked is
            // the product's own line, with the transfer area named.
            lAll.GenerateExcel(9370, 0, 0, 0, 1, false);
            string[] lRow = Sheet.Row(Sheet.Rows(lAll.ToReport()), "Stout");
            Assert.Equal(new[] { "20", "12", "5", "2", "3", "Bar 9371", "1", "21" }, new[] { lRow[2], lRow[3], lRow[4], lRow[6], lRow[7], lRow[8], lRow[11], lRow[12] }.Select(c => c.Trim()));
            decimal lCost = decimal.Parse(lRow[17], System.Globalization.CultureInfo.InvariantCulture), lSell = decimal.Parse(lRow[18], System.Globalization.CultureInfo.InvariantCulture);
            Assert.True(lSell <= 50m);
            // Profit is checked as 5 units times the sell-less-cost margin, within 0.1 either way.
            // The selling price itself is only bounded by the 50 charged.
            Assert.InRange(decimal.Parse(lRow[20], System.Globalization.CultureInfo.InvariantCulture) - 5 * (lSell - lCost), -0.1m, 0.1m);
        }

        [Fact]
        public void ProductMovementAnalysisBetweenStockTakesOpensWithTheFirstCountAndMovesByTheLaterVariance()
        {
            product(9380, "Porter");
            Db.Execute("INSERT INTO SdlStorageAreas (AreaID, Name, IsActive) VALUES (9380, 'Cellar 9380', 1)");
            string lTaken = DateTime.Now.AddDays(-10).ToString("yyyy-MM-dd HH:mm:ss"), lRetaken = DateTime.Now.AddDays(-2).ToString("yyyy-MM-dd HH:mm:ss");
            Db.Execute("INSERT INTO SdlStockSchedule (ScheduleID, StorageAreaID, StockTakenDateTime, DateStockUpdated) VALUES (9380, 9380, '" + lTaken + "', '" + lTaken + "'), (9381, 9380, '" + lRetaken + "', '" + lRetaken + "')");
            // Two stock takes of the same area, 10 and 2 days ago: the first counted 7 against a
            // balance of 8, and the second counted 9 against 10.
            Db.Execute("INSERT INTO SdlStockTake (ScheduleID, ProductID, StorageAreaID, BalanceAvailable, UnitsRecorded, Reason, CostPrice) VALUES (9380, 9380, 9380, 8, 7, 'Spilt', 5), (9381, 9380, 9380, 10, 9, 'Broken', 5)");
            grv("GRV9380", DateTime.Now.AddDays(-5), 9380, 9380, 3, 5);

            ProductMovementAnalysis lReport = new ProductMovementAnalysis();
            lReport.GenerateExcel(0, 9380, 9381, 9380, 0, false);
            List<string[]> lSheet = Sheet.Rows(lReport.ToReport());

            // The period opens at the first count, 7, not at its balance of 8. The later take's 9
            // less 10 gives the -1 variance, and 7 + 3 received - 1 ends at 9.
            Assert.Equal(7m, Sheet.Number(lSheet, "From Date - On Hand Position", 8));
            Assert.Equal(-1m, Sheet.Number(lSheet, "Total Stock Variance:", 3));
            Assert.Equal(9m, Sheet.Number(lSheet, "Stock Position (Cellar 9380)", 8));
        }
    }
}
