/*
 * Seeds stock, POS tab and goods-received rows, then checks the point-of-sale and stock reports
 * built from them by reading cells by row label and column index. The product helper adds stock
 * products under product type 9300 and calls SdlCache.ResetAll, so they are in place before any
 * report runs; tests that insert products directly call ResetAll themselves. Products sized in
 * millilitres pass a smaller product as SmallUnitsProductID, and several expectations split a
 * fractional bottle count into whole bottles and small units. Most seeded IDs stay in the 93xx
 * block, and most tests use a month of their own.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SdlUtils;
using TorteBex;
using TorteBex.Other;
using TorteBex.POS_And_Stock;
using Xunit;

namespace Lordalia.Tests.StockAndRevenueReports
{
    [Collection("Program")]
    public class PosAndStockTests
    {
        /// <summary>A stock product (counted in units unless pSalesQuantity says ml), known to the cache from now on.</summary>
        static void product(int pID, string pName, decimal pSalesQuantity = 1, int pMeasurementTypeID = 0, int pSmallUnitsProductID = 0)
        {
            // Every product added here gets ProductTypeID 9300 and StockItem 1, with IsRecipe,
            // IsSmallProduct and IsBulkProduct set to 0. Callers that pass a millilitre
            // SalesQuantity also pass MeasurementTypeID 1.
            Db.Execute("INSERT INTO SdlProducts (ProductID, Name, Description, ProductTypeID, IsActive, StockItem, IsRecipe, IsSmallProduct, IsBulkProduct, " +
                       "MeasurementTypeID, SalesQuantity, SmallUnitsProductID) VALUES (" + pID + ", '" + pName + "', '" + pName + " desc', 9300, 1, 1, 0, 0, 0, " +
                       pMeasurementTypeID + ", " + pSalesQuantity + ", " + pSmallUnitsProductID + ")");
            SdlCache.ResetAll();
        }

        [Fact]
        public void GrossProfitTakesTheCostOfTheSalesOffTheSales()
        {
            product(9301, "Lager");
            // Two units at 115 make an Amount of 230, of which 30 is Tax1. The expected cost of 80
            // = 2 × 40 treats CostPrice as a price per unit.
            Db.Execute("INSERT INTO SdTransactions (TransactionID, ProductID, Quantity, UnitPrice, Amount, Tax1, CostPrice, DateEffective, StorageAreaID) " +
                       "VALUES (930101, 9301, 2, 115, 230, 30, 40, '2033-02-10', 1)");

            List<string[]> lSheet = Sheet.Rows(new GrossProfit().GrossProfitReport(new DateTime(2033, 2, 1), new DateTime(2033, 2, 28), false));

            // Column 3 is the cost, 2 × 40 = 80. Column 4 is the sales net of tax, 230 − 30 = 200,
            // and column 7 is the profit, 200 − 80 = 120. The Totals row keeps the tax-inclusive
            // 230 in column 6.
            Assert.Equal(80m, Sheet.Number(lSheet, "Lager", 3));
            Assert.Equal(200m, Sheet.Number(lSheet, "Lager", 4));
            Assert.Equal(120m, Sheet.Number(lSheet, "Lager", 7));
            Assert.Equal(230m, Sheet.Number(lSheet, "Totals :", 6));
        }

        [Fact]
        public void CoversShowsTheTableSalesPaymentsAndIncomePerHead()
        {
            Db.Execute("INSERT INTO SdlPOSRevenueCentres (POSRevenueID, Name) VALUES (9302, 'Terrace')");
            // Terminal T9302 belongs to the Terrace centre through RevGroup; table 9302 has 4
            // covers and a 200 sale with 26 tax, paid by -200.
            Db.Execute("INSERT INTO SdPosTerminals (PosTerminalID, TerminalNo, RevGroup) VALUES (9302, 'T9302', 9302)");
            Db.Execute("INSERT INTO SdPosTabs (PosTabID, Name, Covers, UserID, DateCreated, Open_POSTerminalID, IsDeleted) VALUES (9302, 'Table 9302', 4, 0, '2033-03-05 19:00', 'T9302', 0)");
            Db.Execute("INSERT INTO SdTransactions (TransactionID, PosTabID, ProductID, Amount, Tax1, TerminalID, DateEffective) VALUES (930201, 9302, 1, 200, 26, 'T9302', '2033-03-05')");
            Db.Execute("INSERT INTO SdTransactions (TransactionID, PosTabID, PaymentTypeID, Amount, TerminalID, DateEffective) VALUES (930202, 9302, 1, -200, 'T9302', '2033-03-05')");
            // the next day: a Terrace table and, sorting first, a Bar table
            Db.Execute("INSERT INTO SdlPOSRevenueCentres (POSRevenueID, Name) VALUES (9303, 'Bar 9303')");
            Db.Execute("INSERT INTO SdPosTerminals (PosTerminalID, TerminalNo, RevGroup) VALUES (9303, 'T9303', 9303)");
            // The covers are 2 and 1 and the sales are 100 and 30, so the second day has 130 over
            // 3 covers.
            Db.Execute("INSERT INTO SdPosTabs (PosTabID, Name, Covers, UserID, DateCreated, Open_POSTerminalID, IsDeleted) VALUES (9303, 'Table 9303', 2, 0, '2033-03-06 12:00', 'T9302', 0), (9304, 'Table 9304', 1, 0, '2033-03-06 13:00', 'T9303', 0)");
            Db.Execute("INSERT INTO SdTransactions (TransactionID, PosTabID, ProductID, Amount, Tax1, TerminalID, DateEffective) VALUES (930301, 9303, 1, 100, 13, 'T9302', '2033-03-06'), (930401, 9304, 1, 30, 4, 'T9303', '2033-03-06')");

            // The end time of 23:59:59 keeps all of 6 March in range.
            List<string[]> lSheet = Sheet.Rows(new Covers().CoversReport(new DateTime(2033, 3, 5), new DateTime(2033, 3, 6, 23, 59, 59)));
            // one Totals row a day (covers, income per head: 200/4, 130/3) and the grand total (330/7)
            Assert.Equal(new[] { "4 50", "3 43.33", "7 47.14" }, lSheet.Where(r => r.Length > 10 && r[4] == "Totals :").Select(r => r[5] + " " + Math.Round(decimal.Parse(r[10], CultureInfo.InvariantCulture), 2).ToString(CultureInfo.InvariantCulture)));

            // In the row for table 9302, column 2 is the centre and column 5 the covers. Column 6
            // holds 200 with tax, column 7 holds 200 − 26 = 174, column 9 the -200 payment and
            // column 10 the 200 / 4 = 50 per head.
            string[] lRow = Sheet.Row(lSheet, "Table 9302");
            Assert.Equal("Terrace", lRow[2]);
            Assert.Equal(4m, Sheet.Number(lSheet, "Table 9302", 5));
            Assert.Equal(200m, Sheet.Number(lSheet, "Table 9302", 6));
            Assert.Equal(174m, Sheet.Number(lSheet, "Table 9302", 7));
            Assert.Equal(-200m, Sheet.Number(lSheet, "Table 9302", 9));
            Assert.Equal(50m, Sheet.Number(lSheet, "Table 9302", 10));
        }

        [Fact]
        public void IssuedStockPerUserAndPerStorageAreaTotalTheCostIssued()
        {
            // This is a 750 ml bottle whose small unit is the 25 ml tot 9305, so one bottle holds
            // 750 / 25 = 30 tots.
            product(9304, "Vodka 750ml", 750, 1, 9305);
            product(9305, "Vodka tot", 25, 1);
            Db.Execute("INSERT INTO SdUsers (UserID, Username, Firstname, Lastname) VALUES (9304, 'cook', 'Carl', 'Cook')");
            Db.Execute("INSERT INTO SdlStorageAreas (AreaID, Name, IsActive) VALUES (9304, 'Kitchen 9304', 1)");
            // 2.5 bottles are issued at a cost of 120 each.
            Db.Execute("INSERT INTO SdlIssuedStock (ReceivingUserID, ProductID, Quantity, StorageAreaID, DateIssued, CostPrice, Reason) VALUES (9304, 9304, 2.5, 9304, '2033-04-02 10:00', 120, 'Cocktails')");
            SdlCache.ResetAll();

            List<string[]> lPerUser = Sheet.Rows(new IssuedStockPerUser().IssuedStockPerUserReport(new DateTime(2033, 4, 1), new DateTime(2033, 4, 30)));
            List<string[]> lPerArea = Sheet.Rows(new IssuedStockStorageArea().IssuedStockStorageAreaReport(new DateTime(2033, 4, 1), new DateTime(2033, 4, 30), 9304));

            string[] lRow = Sheet.Row(lPerUser, "Vodka 750ml");
            Assert.Equal("Carl Cook", lRow[0]);
            // The 2.5 bottles split into 2 whole 750 ml bottles, plus a half bottle of 375 ml
            // shown as 375 / 25 = 15 tots.
            Assert.Equal("2 x 750ml", lRow[3]);
            Assert.Equal("15 x 25ml", lRow[4]);
            // The cost issued is 2.5 × 120 = 300 in both the per-user and the per-area report.
            Assert.Equal(300m, Sheet.Number(lPerUser, "Vodka 750ml", 7));
            Assert.Equal(300m, Sheet.Number(lPerArea, "Vodka 750ml", 7));
        }

        [Fact]
        public void PosReturnsListsTheReturnedItems()
        {
            product(9306, "Burger");
            Db.Execute("INSERT INTO SdUsers (UserID, Username, Firstname, Lastname) VALUES (9306, 'wait', 'Wendy', 'Waiter')");
            Db.Execute("INSERT INTO SdPosTabs (PosTabID, Name, Covers, UserID, DateCreated) VALUES (9306, 'Table 9306', 1, 9306, '2033-05-03 12:00')");
            // The return is stored on the sale row itself through ReturnedDate and ReturnedReason,
            // on tab 9306 served by user 9306.
            Db.Execute("INSERT INTO SdTransactions (TransactionID, PosTabID, ProductID, UserID, Amount, ReturnedDate, ReturnedReason, StockUpdated) " +
                       "VALUES (930601, 9306, 9306, 9306, 95, '2033-05-03 12:30', 'Cold', 1)");

            List<string[]> lSheet = Sheet.Rows(new POSReturns(new DateTime(2033, 5, 3), new DateTime(2033, 5, 3)).GetBytes());

            // Skip(1) drops the first column, leaving the product, amount, table, user name, a Yes
            // cell and the reason.
            Assert.Equal(new[] { "Burger", "95", "Table 9306", "Wendy Waiter", "Yes", "Cold" }, System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Skip(Sheet.Row(lSheet, "Burger"), 1)));
        }

        [Fact]
        public void StockPlannerListsTheProductsToOrder()
        {
            // The list is built in memory, and no rows are seeded for this test.
            List<ExportStockPlanner.StockPlannerProductList> lList = new List<ExportStockPlanner.StockPlannerProductList>()
            {
                new ExportStockPlanner.StockPlannerProductList() { ProductID = 1, ProductTypeName = "Bar", SubCategory = "Beer", ProductName = "Lager", ProductDescription = "Lager 330ml",
                    StorageAreas = "Bar", StockOnHand = "3", ReOrderLevel = 10, OrderQty = 7, Visible = true, ReOrderedStock = true }
            };
            // The POS call returns a Base64 string, which is decoded into the workbook bytes
            // before the rows are read.
            List<string[]> lSheet = Sheet.Rows(Convert.FromBase64String((string)POS.Pos.Post("ExportStockPlanner", "pActiveUserID=0", lList)));
            // Column 7 is expected to carry the OrderQty of 7, which also equals the ReOrderLevel
            // of 10 less the 3 on hand.
            Assert.Equal(7m, Sheet.Number(lSheet, "Lager", 7));
        }

        [Fact]
        public void UnprocessedSalesListTheStockSoldBetweenTwoStockCloses()
        {
            // 9300 is the type the product helper assigns, so seeding it here gives Cider a
            // category name.
            Db.Execute("INSERT INTO SdlProductTypes (ProductTypeID, Name, ProductTypeType, IsMiniBar) VALUES (9300, 'Bar 9300', 3, 0)");
            product(9307, "Cider");
            // The two stock closes, on 1 and 30 June 2033, fall on either side of the sales dated
            // 10 and 12 June.
            Db.Execute("INSERT INTO SdClosingStockList (ClosingStockListID, CloseDate) VALUES (9307, '2033-06-01'), (9308, '2033-06-30')");
            // Both sales have StockUpdated 0. The first carries CategoryID 9300; the second,
            // below, has a NULL category and reservation 9309.
            Db.Execute("INSERT INTO SdTransactions (TransactionID, ReservationID, ProductID, CategoryID, Quantity, UnitPrice, Amount, StockUpdated, DateCreated) " +
                       "VALUES (930701, 9307, 9307, 9300, 3, 20, 60, 0, '2033-06-10')");
            Db.Execute("INSERT INTO SdTransactions (TransactionID, ReservationID, ProductID, CategoryID, Quantity, UnitPrice, Amount, StockUpdated, DateCreated) " +
                       "VALUES (930702, 9309, 9307, NULL, 1, 20, 20, 0, '2033-06-12')");

            UnProcessedSales.CloseDetails lCloses = new UnProcessedSales.CloseDetails() { FirstStockCloseID = 9307, LastStockCloseID = 9308 };
            List<string[]> lSheet = Sheet.Rows(new UnProcessedSales(lCloses).GetBytes());

            // The full Cider row starts with 9307 and an empty cell, followed by the name,
            // description, category, unit price 20, quantity 3 and 3 × 20 = 60.
            Assert.Equal(new[] { "9307", "", "Cider", "Cider desc", "Bar 9300", "20", "3", "60" }, Sheet.Row(lSheet, "Cider"));
            // With no category, the sale on reservation 9309 is expected under
            // Reservations/Conference in column 4.
            Assert.Equal("Reservations/Conference", Sheet.Row(lSheet, "9309")[4]);
            // Giving the same close as both first and last still lists the 10 June sale with its
            // 60.
            List<string[]> lOne = Sheet.Rows(new UnProcessedSales(new UnProcessedSales.CloseDetails() { FirstStockCloseID = 9308, LastStockCloseID = 9308 }).GetBytes());
            Assert.Equal("60", Sheet.Row(lOne, "Cider")[7]);
        }

        [Fact]
        public void GrvComparisonShowsThePriceChangeSinceTheLastGrv()
        {
            product(9309, "Flour");
            Db.Execute("INSERT INTO SdAccounts (AccountID, Name, AccountTypeID) VALUES (9309, 'Mill Co', 3)");
            // Two goods-received notes from supplier 9309, on 1 and 15 July, receive 10 units of
            // Flour each, first at 40 and then at 50 per unit.
            Db.Execute("INSERT INTO SdlGoodsReceivedHeader (OrderNumber, DateTimeReceived, SupplierID) VALUES ('GRV9309A', '2033-07-01', 9309), ('GRV9309B', '2033-07-15', 9309)");
            Db.Execute("INSERT INTO SdlGoodsReceivedDetail (OrderNumber, ProductID, UnitPrice, NumUnitsReceived, NumUnitsReturned) VALUES ('GRV9309A', 9309, 40, 10, 0), ('GRV9309B', 9309, 50, 10, 0)");
            SdlCache.ResetAll();

            // The comparison starts from GRV9309B, the space in the supplier name is URL-encoded
            // as %20, and the body is an empty object.
            List<string[]> lSheet = WebStockReports.WebStockReportsData.PostSheet("GenerateGRVCompareReport", "pOrderNumber=GRV9309B&pDateReceived=2033-07-15&pSupplierName=Mill%20Co&pForSupplier=true", new object());

            // The Flour row is expected to carry the new price 50, the earlier price 40, the
            // quantity 10 and the earlier order number.
            string[] lRow = Sheet.Row(lSheet, "Flour");
            Assert.Contains("50", lRow);
            Assert.Contains("40", lRow);
            Assert.Contains("10", lRow);
            Assert.Contains("GRV9309A", lRow);
        }

        [Fact]
        public void DailyPrepSheetShowsTheStockSoldPerStorageArea()
        {
            product(9310, "Chips");
            Db.Execute("INSERT INTO SdlStorageAreas (AreaID, Name, IsActive) VALUES (9310, 'Kitchen 9310', 1)");
            // Kitchen 9310 has 12 units on hand, and a sale of 5 from that area with StockUpdated
            // 0 is dated noon on 2 August.
            Db.Execute("INSERT INTO SdlGoodsOnHand (ProductID, StorageAreaID, BalanceAvail) VALUES (9310, 9310, 12)");
            Db.Execute("INSERT INTO SdTransactions (TransactionID, PosTabID, ProductID, StorageAreaID, Quantity, Amount, StockUpdated, DateEffective) VALUES (931001, 1, 9310, 9310, 5, 75, 0, '2033-08-02 12:00')");
            SdlCache.ResetAll();

            List<string[]> lSheet = Sheet.Rows(new DailyPrepSheet().DailyPrepSheetReport(new DateTime(2033, 8, 2), new DateTime(2033, 8, 2, 23, 59, 59)));

            // The storage area is expected as a row of its own.
            Assert.NotNull(Sheet.Row(lSheet, "Kitchen 9310"));
            string[] lRow = Sheet.Row(lSheet, "Chips");
            Assert.Contains("5", lRow);
            Assert.Contains("12", lRow);
        }

        [Fact]
        public void ProductListAndStockTakeListShowTheInventoriedProducts()
        {
            Db.Execute("INSERT INTO SdlProductTypes (ProductTypeID, Name, ProductTypeType) VALUES (9311, 'Cellar 9311', 3)");
            // Merlot is active and Shiraz is inactive (IsActive 0); both are 750 ml stock items
            // with measurement type 1.
            Db.Execute("INSERT INTO SdlProducts (ProductID, Name, Description, ProductTypeID, IsActive, StockItem, Purchase, MeasurementTypeID, SalesQuantity, BarCode) " +
                       "VALUES (9311, 'Merlot', 'Merlot 750ml', 9311, 1, 1, 1, 1, 750, '600123'), (9321, 'Shiraz', 'Shiraz 750ml', 9311, 0, 1, 1, 1, 750, '600124')");
            Db.Execute("INSERT INTO SdlStockSchedule (ScheduleID, StockListCreatedDateTime, StorageAreaID) VALUES (9311, '2033-09-01', 1)");
            // Stock-take schedule 9311 lists only Merlot, in storage area 1.
            Db.Execute("INSERT INTO SdlStockTake (ScheduleID, ProductID, ProductTypeID, StorageAreaID) VALUES (9311, 9311, 9311, 1)");
            SdlCache.ResetAll();

            // The first argument is false here and true in the Shiraz check below, the only
            // difference between the two calls; Shiraz is expected only with true.
            List<string[]> lList = Sheet.Rows(new ProductList().ProductListReport(false, false, 9311, -1));
            StockTakeList lTakeList = new StockTakeList();
            // GenerateExcel is called with the schedule, the area and product order before
            // GetBytes reads the result.
            lTakeList.GenerateExcel(9311, 1, StockTakeList.OrderByType.Product);
            List<string[]> lCountSheet = Sheet.Rows(lTakeList.GetBytes());

            string[] lRow = Sheet.Row(lList, "Merlot");
            Assert.Equal(new[] { "Merlot 750ml", "Cellar 9311" }, new[] { lRow[1], lRow[2] });
            // A SalesQuantity of 750 with measurement type 1 is expected to show as 750ml.
            Assert.Contains("750ml", lRow);
            Assert.DoesNotContain(lList, r => r.Contains("Shiraz"));
            Assert.Contains(Sheet.Rows(new ProductList().ProductListReport(true, false, 9311, -1)), r => r.Contains("Shiraz"));
            // In the count sheet the barcode is expected with double quotes around it.
            Assert.Contains("\"600123\"", Sheet.Row(lCountSheet, "Merlot"));
        }

        [Fact]
        public void GoodsReceivedShowsTheGrvAndItsLines()
        {
            product(9312, "Sugar");
            Db.Execute("INSERT INTO SdAccounts (AccountID, Name, AccountTypeID) VALUES (9312, 'Sweet Co', 3)");
            // GRV9312 from supplier 9312 was received at 09:00 on 2 October, with an invoice of
            // 230.
            Db.Execute("INSERT INTO SdlGoodsReceivedHeader (OrderNumber, DateTimeReceived, InvoiceNumber, InvoiceAmount, DiscountAmount, DeliveryCost, SupplierID, StorageAreaID, ReceivingUserID) " +
                       "VALUES ('GRV9312', '2033-10-02 09:00', 'INV9312', 230, 0, 0, 9312, 1, 0)");
            // The note receives 10 units of Sugar at 20 each, with 15% tax.
            Db.Execute("INSERT INTO SdlGoodsReceivedDetail (OrderNumber, ProductID, UnitPrice, NumUnitsReceived, TotUnitsReceived, NumUnitsReturned, TaxPerc) VALUES ('GRV9312', 9312, 20, 10, 10, 0, 15)");

            List<string[]> lSheet = Sheet.Rows(new TorteBex.POS_And_Stock.GoodsReceived().GoodsReceivedReport(new DateTime(2033, 10, 1), new DateTime(2033, 10, 31), true, false, 0));

            Assert.NotNull(Sheet.Row(lSheet, "GRV9312"));
            string[] lLine = Sheet.Row(lSheet, "Sugar");
            // Column 1 shows the units received to four decimals, and 10 × 20 = 200 appears on the
            // line.
            Assert.Equal("10.0000 x Units", lLine[1]);
            Assert.Contains("200", lLine);
        }

        [Fact]
        public void IncomeAnalysisByCategoryShowsTheProductSales()
        {
            Db.Execute("INSERT INTO SdlProductTypes (ProductTypeID, Name, ProductTypeType) VALUES (9313, 'Kitchen 9313', 3)");
            Db.Execute("INSERT INTO SdlProducts (ProductID, Name, Description, ProductTypeID, IsActive, StockItem, IsTaxable) VALUES (9313, 'Pasta', 'Pasta dish', 9313, 1, 1, 1)");
            // Two units at 115 make 230, including 30 tax, and the report is expected to show the
            // 230.
            Db.Execute("INSERT INTO SdTransactions (TransactionID, ProductID, CategoryID, Quantity, UnitPrice, Amount, Tax1, CostPrice, DateEffective, StorageAreaID, StockUpdated) " +
                       "VALUES (931301, 9313, 9313, 2, 115, 230, 30, 40, '2033-11-05', 1, 1)");
            SdlCache.ResetAll();

            List<string[]> lSheet = Sheet.Rows(new IncomeAnalByCategory().IncomeAnalByCategoryReport(new DateTime(2033, 11, 1), new DateTime(2033, 11, 30)));

            string[] lRow = Sheet.Row(lSheet, "Pasta");
            Assert.Contains("230", lRow);
        }

        [Fact]
        public void IssuedStockAndIssuedByReasonTotalTheCost()
        {
            product(9314, "Eggs");
            // Tray 9320 has a SalesQuantity of 0 and names Eggs (9314) as its small-units product.
            product(9320, "Tray 9320", 0, 0, 9314);
            // Two trays are issued at a cost of 3 each.
            Db.Execute("INSERT INTO SdlIssuedStock (ReceivingUserID, ProductID, Quantity, StorageAreaID, DateIssued, CostPrice, Reason) VALUES (9314, 9320, 2, 1, '2033-12-03 09:00', 3, 'Breakfast')");
            Db.Execute("INSERT INTO SdUsers (UserID, Username, Firstname, Lastname) VALUES (9314, 'chef', 'Cara', 'Chef')");
            // Thirty eggs are issued at a cost of 2 each; both issue rows carry the reason
            // Breakfast.
            Db.Execute("INSERT INTO SdlIssuedStock (ReceivingUserID, ProductID, Quantity, StorageAreaID, DateIssued, CostPrice, Reason) VALUES (9314, 9314, 30, 1, '2033-12-03 08:00', 2, 'Breakfast')");

            List<string[]> lIssued = Sheet.Rows(new IssuedStock().IssuedStockReport(new DateTime(2033, 12, 1), new DateTime(2033, 12, 31), 9314));
            // The reason filter Break% is expected to pick up both Breakfast rows.
            List<string[]> lByReason = Sheet.Rows(new IssuedStockByReasons().IssuedStockByReasonsReport(new DateTime(2033, 12, 1), new DateTime(2033, 12, 31), "Break%"));

            // Eggs come to 30 × 2 = 60 and trays to 2 × 3 = 6, and both reports are expected to
            // give the same figures.
            Assert.Equal(60m, Sheet.Number(lIssued, "Eggs", 7));
            Assert.Equal(60m, Sheet.Number(lByReason, "Eggs", 7));
            Assert.Equal(6m, Sheet.Number(lIssued, "Tray 9320", 7));
            Assert.Equal(6m, Sheet.Number(lByReason, "Tray 9320", 7));
        }

        [Fact]
        public void IncomeByTypeTotalsTheSitDownTables()
        {
            // A sit-down table of 3 covers with TableTypeID 1, created on 4 March 2034.
            Db.Execute("INSERT INTO SdPosTabs (PosTabID, Name, Covers, UserID, DateCreated, TableTypeID, IsDeleted) VALUES (9315, 'Table 9315', 3, 0, '2034-03-04 19:00', 1, 0)");
            // A 300 sale with 39 tax and a matching -300 payment are dated by DateCreated and name
            // their terminal in POSTerminalIDs.
            Db.Execute("INSERT INTO SdTransactions (TransactionID, PosTabID, ProductID, Amount, Tax1, POSTerminalIDs, DateCreated) VALUES (931501, 9315, 1, 300, 39, 'T1', '2034-03-04 19:30')");
            Db.Execute("INSERT INTO SdTransactions (TransactionID, PosTabID, PaymentTypeID, Amount, POSTerminalIDs, DateCreated) VALUES (931502, 9315, 1, -300, 'T1', '2034-03-04 20:30')");

            List<string[]> lSheet = Sheet.Rows(new IncomeByType().IncomeByTypeReport(new DateTime(2034, 3, 4), new DateTime(2034, 3, 4)));

            // The expected 300 is the tax-inclusive sale, both on the table row and in the grand
            // total.
            Assert.Equal(300m, Sheet.Number(lSheet, "Table 9315", 4));
            Assert.Equal(300m, Sheet.Number(lSheet, "Grand Totals:", 4));
        }

        [Fact]
        public void IncomeAnalysisAndGoodsReturnedShowTheirRows()
        {
            Db.Execute("INSERT INTO SdlProductTypes (ProductTypeID, Name, ProductTypeType) VALUES (9316, 'Deli 9316', 3)");
            Db.Execute("INSERT INTO SdlProducts (ProductID, Name, Description, ProductTypeID, IsActive, StockItem, IsTaxable) VALUES (9316, 'Cheese', 'Brie', 9316, 1, 1, 1)");
            // Four units of Cheese at 46 make 184.
            Db.Execute("INSERT INTO SdTransactions (TransactionID, ProductID, CategoryID, Quantity, UnitPrice, Amount, Tax1, CostPrice, DateEffective, StorageAreaID, StockUpdated) " +
                       "VALUES (931601, 9316, 9316, 4, 46, 184, 24, 20, '2034-04-05', 1, 1)");
            Db.Execute("INSERT INTO SdAccounts (AccountID, Name, AccountTypeID) VALUES (9316, 'Dairy Co', 3)");
            Db.Execute("INSERT INTO SdlGoodsReceivedHeader (OrderNumber, DateTimeReceived, InvoiceNumber, SupplierID, StorageAreaID, ReceivingUserID) VALUES ('GRV9316', '2034-04-01', 'INV9316', 9316, 1, 0)");
            // Two units are returned at 20 each, so the returns report is expected to show 40.
            Db.Execute("INSERT INTO SdlGoodsReturnedDetail (OrderNumber, ProductID, DateReturned, NumUnitsReturned, UnitPrice, TaxPerc, StorageAreaID) VALUES ('GRV9316', 9316, '2034-04-06', 2, 20, 15, 1)");
            SdlCache.ResetAll();

            List<string[]> lIncome = Sheet.Rows(new IncomeAnalysis().IncomeAnalysisReport(new DateTime(2034, 4, 1), new DateTime(2034, 4, 30), -1, -1, 0));
            List<string[]> lReturned = Sheet.Rows(new GoodsReturned().GoodsReturnedReport(new DateTime(2034, 4, 1), new DateTime(2034, 4, 30), true, 0));

            Assert.Contains("184", Sheet.Row(lIncome, "Cheese"));
            Assert.Contains("40", Sheet.Row(lReturned, "Cheese"));
        }

        [Fact]
        public void StockCloseValuesTheStockOnHandAtTheClose()
        {
            // This is the same bottle and tot arrangement as the vodka test: a 750 ml bottle with
            // 25 ml tots.
            product(9317, "Gin 750ml", 750, 1, 9318);
            product(9318, "Gin tot", 25, 1);
            Db.Execute("INSERT INTO SdClosingStockList (ClosingStockListID, CloseDate) VALUES (9317, '2034-06-30')");
            // At close 9317 there are 2.5 bottles on hand, with a cost of 100, a last cost of 110
            // and a selling price of 200.
            Db.Execute("INSERT INTO SdClosingStockOnHand (ClosingStockListID, ProductID, StorageAreaID, Quantity, CostPrice, LastCostPrice, SellingPrice) VALUES (9317, 9317, 1, 2.5, 100, 110, 200)");

            List<string[]> lSheet = Sheet.Rows(new TorteBex.POS_And_Stock.StockClose(9317).GetBytes());

            string[] lRow = Sheet.Row(lSheet, "Gin 750ml");
            // The 2.5 bottles read as 2 × 750ml plus 15 × 25ml, and also as 2.5 of the small-units
            // product. Then come 2.5 × 100 = 250 at cost, the three prices, and 2.5 × 200 = 500 at
            // selling price.
            Assert.Equal(new[] { "2 x 750ml", "15 x 25ml", "2.5 x Gin tot", "250", "100", "110", "200", "500" }, new[] { lRow[3], lRow[4], lRow[5], lRow[6], lRow[7], lRow[8], lRow[9], lRow[10] });
            // The margin is (200 − 100) / 200 = 50.00%.
            Assert.Equal("50.00%", lRow[14]);
        }

        [Fact]
        public void StockTakeVarianceCostsTheUnitsMissing()
        {
            product(9319, "Tonic");
            Db.Execute("INSERT INTO SdlStockSchedule (ScheduleID, StockListCreatedDateTime, StockTakenDateTime, DateStockUpdated, StorageAreaID) VALUES (9319, '2034-07-01', '2034-07-01 18:00', '2034-07-02', 1)");
            // The system balance is 10 and 8 units were counted, with reason Breakage and a cost
            // of 5 per unit.
            Db.Execute("INSERT INTO SdlStockTake (ScheduleID, ProductID, StorageAreaID, StockTakeDateTime, BalanceAvailable, UnitsRecorded, Reason, CostPrice) VALUES (9319, 9319, 1, '2034-07-01 18:00', 10, 8, 'Breakage', 5)");

            TorteBex.POS_And_Stock.StockTakeVariance lReport = new TorteBex.POS_And_Stock.StockTakeVariance();
            // GenerateExcel takes the schedule and the storage area and runs before GetBytes.
            lReport.GenerateExcel(9319, 1);
            List<string[]> lSheet = Sheet.Rows(lReport.GetBytes());

            string[] lRow = Sheet.Row(lSheet, "Tonic");
            // The unit variance is 8 − 10 = -2.
            Assert.Equal("-2", lRow[9]);
            Assert.Equal("Breakage", lRow[12]);
            // The last column prices the variance: -2 × 5 = -10.
            Assert.Equal(-10m, Sheet.Number(lSheet, "Tonic", lRow.Length - 1));
        }
    }
}
