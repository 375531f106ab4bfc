/*
 * Exercises the stock and POS reports of the web controller end to end, calling each action over
 * HTTP and reading the answer back as spreadsheet rows. Each test seeds its own rows with fixed
 * IDs and fixed dates, then checks the cells it expects in the report row named by a product or
 * order. The gin() helper builds the shared gin product, its stock, rate and till, and skips the
 * work once the product exists, so any test can call it in any order. Figures in the assertions
 * follow from the seeded numbers, such as price less cost or units kept times unit price.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lordalia.Tests.StockAndRevenueReports;
using Newtonsoft.Json.Linq;
using Xunit;
using static Lordalia.Tests.POS.Pos;
using static Lordalia.Tests.WebStockReports.WebStockReportsData;

namespace Lordalia.Tests.WebStockReports
{
    /// <summary>The POS and stock reports of WEBController.StockReports, each through its action over HTTP.</summary>
    [Collection("Program")]
    public class StockReportTests
    {
        /// <summary>
        /// Gin product ID, kept near the 1400000 base of the shared seed data so it cannot clash
        /// with the basics.
        /// </summary>
        const int kGin = 1401001;

        /// <summary>Gin: 4 on hand in the store (re-order level 5), last received at 40, 100 on rate 1401000 today, which the till sells from the store on.</summary>
        static void gin()
        {
            // The test database is shared by every test in the "Program" collection, so this
            // existence check lets each test call gin() without inserting duplicate keys.
            if (Db.Rows("SELECT ProductID FROM SdlProducts WHERE ProductID=" + kGin).Count > 0)
            {
                return;
            }
            // The extra column and value pair gives the gin a re-order level of 5, which the
            // variance report compares with the 4 on hand.
            Product(kGin, "Gin 14", ", ReOrderLevel", ", 5");
            Db.Execute("INSERT INTO SdlGoodsOnHand (ProductID, StorageAreaID, BalanceAvail) VALUES (" + kGin + ", " + kArea + ", 4)");
            Db.Execute("INSERT INTO SdlGoodsReceivedHeader (OrderNumber, DateTimeReceived, SupplierID, StorageAreaID) VALUES ('GRV1401', '2044-01-02', 1401000, " + kArea + ")");
            Db.Execute("INSERT INTO SdlGoodsReceivedDetail (OrderNumber, ProductID, UnitPrice, NumUnitsReceived, NumUnitsReturned) VALUES ('GRV1401', " + kGin + ", 40, 4, 0)");
            Db.Execute("INSERT INTO SdlRateNames (RateNameID, Name, IsActive, IsPackage) VALUES (1401000, 'Bar 14', 1, 0)");
            // The rate is dated today, so reports that price stock at the current rate pick up the
            // 100 unit price.
            Db.Execute("INSERT INTO SdRateValues (RateNameID, ProductID, ProductTypeID, RateType, RateDate, Unit) VALUES (1401000, " + kGin + ", " + kCategory + ", 0, " + Sql(DateTime.Today) + ", 100)");
            Db.Execute("INSERT INTO SdPosTerminals (PosTerminalID, TerminalNo, TerminalName, RateNameID) VALUES (1401000, 'T14', 'Till 14', 1401000)");
            // Links the till to the gin's category and store, which is how the variance report
            // finds the store and category for the terminal.
            Db.Execute("INSERT INTO SxPosTerminalCategories (PosTerminalID, CategoryID, StorageAreaID) VALUES (1401000, " + kCategory + ", " + kArea + ")");
        }

        [Fact]
        public void StockMarginsStorageAreaVarianceAndPricelistPriceTheStockOnHand()
        {
            gin();
            // The venue's default rate is saved here so it can be put back after the margin
            // report, which prices stock through that default.
            object lDefault = Scalar("SELECT DefaultRateNameID FROM SdVenue");
            Db.Execute("UPDATE SdVenue SET DefaultRateNameID = 1401000");
            try
            {
                // Any category product is reported with pIsAllProducts=false only when it holds
                // stock, and the gin has 4 on hand.
                string[] lMargin = Sheet.Row(GetSheet("GetStockMarginsReport", "pStorageAreaID=" + kArea + "&pCategoryID=" + kCategory + "&pIsAllProducts=false"), "Gin 14");
                // Price 100 less the last received cost of 40 gives the 60 margin; the 60 beside
                // it is the same margin as a percent of the 100 price.
                Assert.Equal(new[] { "4", "Store 14", "40", "100", "60", "60" }, lMargin.Skip(4).Take(6));
            }
            finally
            {
                // Runs even when the assertion fails so later tests see the original default; a
                // DBNull default is written back as SQL NULL, not as text.
                Db.Execute("UPDATE SdVenue SET DefaultRateNameID = " + (lDefault is DBNull ? "NULL" : lDefault.ToString()));
            }
            string[] lVariance = Sheet.Row(PostSheet("GetStorageAreaVarianceReport", "", new JObject() { { "PosTerminalID", 1401000 } }), "Gin 14");
            // Row reads terminal, store, category, product, 4 on hand, price 100, cost 40, margin
            // 60, re-order level 5, and "Yes" with stock below that level.
            Assert.Equal(new[] { "Till 14", "Store 14", "Cellar 14", "Gin 14", "4", "100", "40", "60", "5", "Yes" }, lVariance.Take(10));
            // With pStockOnHandOnly=true the gin is listed because it has stock; cells 3 and 4 are
            // its cost 40 and rate price 100.
            Assert.Equal(new[] { "40", "100" }, Sheet.Row(GetSheet("GetPricelistReport", "pRateID=1401000&pStockOnHandOnly=true"), "Gin 14").Skip(3).Take(2));
        }

        [Fact]
        public void StockTransferAndStockLossListTheStockMovedAndLostWithItsCost()
        {
            gin();
            // Moves 3 units at cost 10 from the test store to storage area 1, so the transfer line
            // totals 3 × 10 = 30.
            Db.Execute("INSERT INTO SdlStockTransfers (ProductID, FromStorageAreaID, ToStorageAreaID, Quantity, CostPrice, TransferDate, UserID) VALUES (" + kGin + ", " + kArea + ", 1, 3, 10, '2044-02-03 10:00', " + kClerk + ")");
            Db.Execute("INSERT INTO SdTransactions (TransactionID, ProductID, Amount, CostPrice) VALUES (1402001, " + kGin + ", 50, 12)");
            // The loss row joins transaction 1402001, whose cost price 12 prices the 2 lost units
            // at 24.
            Db.Execute("INSERT INTO SdlStockLoss (TransactionID, ProductID, StorageAreaID, Quantity, Reason, DateCreated) VALUES (1402001, " + kGin + ", " + kArea + ", 2, 'Broken', '2044-02-04')");
            string lFeb = Period(new DateTime(2044, 2, 1), new DateTime(2044, 2, 28));

            string[] lTransfer = Sheet.Row(GetSheet("GetStockTransferReport", lFeb + "&pFromStorageAreaID=" + kArea + "&pToStorageAreaID=0&pProductID=0&pCategoryID=" + kCategory + "&pSubCategoryID=0"), "Gin 14");
            Assert.Equal("Store 14", lTransfer[3]);
            Assert.Equal(new[] { "3", "10", "30", "Una User" }, lTransfer.Skip(5));
            Assert.Equal(new[] { "2", "12", "24", "Broken" }, Sheet.Row(GetSheet("GetStockLossReport", lFeb), "Gin 14").Skip(4).Take(4));
            // A March period has no losses, so the total in column 6 must read 0 rather than be
            // missing.
            Assert.Equal(0m, Sheet.Number(GetSheet("GetStockLossReport", Period(new DateTime(2044, 3, 1), new DateTime(2044, 3, 2))), "Total :", 6));
        }

        [Fact]
        public void PosSalesByTypePromotionsAndVoidsAreReportedPerTable()
        {
            gin();
            // Table type 3 is what the sales type report shows as "TakeOut" and what pStatusID=3
            // selects.
            Db.Execute("INSERT INTO SdPosTabs (PosTabID, Name, DateCreated, TableTypeID, IsDeleted) VALUES (1403001, 'Tab 14', '2044-03-05 12:00', 3, 0)");
            Db.Execute("INSERT INTO SdTransactions (TransactionID, PosTabID, ProductID, Amount, Tax1, DateCreated) VALUES (1403001, 1403001, " + kGin + ", 115, 15, '2044-03-05 12:00')");
            // A promotion line with amount 0 and promotional value 30, which the promotional loss
            // report shows as 30, 0 and 30.
            Db.Execute("INSERT INTO SdTransactions (TransactionID, PosTabID, ProductID, CategoryID, POSRateRuleID, Amount, PromotionalValue, DateCreated) VALUES (1403002, 1403001, " + kGin + ", " + kCategory + ", 1, 0, 30, '2044-03-05 12:05')");
            Db.Execute("INSERT INTO SdTransactions (TransactionID, PosTabID, ProductID, Amount, DateCreated, Cancel_TransactionID) VALUES (1403003, 1403001, " + kGin + ", 40, '2044-03-05 12:10', 1403004)");
            // The void pair points at each other through Cancel_TransactionID; the report shows
            // the 40 voided, the clerk's name and only the reason after "Cancelled : Gin - ".
            Db.Execute("INSERT INTO SdTransactions (TransactionID, PosTabID, ProductID, Amount, DateCreated, Cancel_TransactionID, UserID, Comments) " +
                       "VALUES (1403004, 1403001, " + kGin + ", -40, '2044-03-05 12:20', 1403003, " + kClerk + ", 'Cancelled : Gin - Wrong order')");
            string lMarch = Period(new DateTime(2044, 3, 5), new DateTime(2044, 3, 5));

            // The 115 sale with 15 tax reports as 115 gross, 15 tax and 100 net for the tab.
            Assert.Equal(new[] { "1403001", "Tab 14", "TakeOut", "115", "15", "100" }, Sheet.Row(GetSheet("GetIncomeSalesTypeReport", lMarch + "&pStatusID=3"), "Tab 14").Skip(1));
            Assert.Equal(new[] { "30", "0", "30" }, Sheet.Row(GetSheet("GetPromotionalLossReport", lMarch + "&pCategoryID=" + kCategory + "&pProductID=0"), "Gin 14").Skip(5));
            Assert.Equal(new[] { "40", "Una User", "Wrong order" }, Sheet.Row(GetSheet("GetVoidedPOSTransactionsReport", lMarch), "Gin 14").Skip(4));
        }

        [Fact]
        public void GoodsReceivedPerCategoryAndPerSupplierTotalTheUnitsKept()
        {
            gin();
            Db.Execute("INSERT INTO SdAccounts (AccountID, Name, AccountTypeID, IsActive) VALUES (1404000, 'Supplier 14', 3, 1)");
            // The second order's number marks it as a variance receipt, which
            // pInclSemperVariance=false keeps out of both reports.
            Db.Execute("INSERT INTO SdlGoodsReceivedHeader (OrderNumber, DateTimeReceived, SupplierID) VALUES ('GRV14A', '2044-04-02', 1404000), ('LORDALIA VARIANCE 14', '2044-04-03', 1404000)");
            Db.Execute("INSERT INTO SdlGoodsReceivedDetail (OrderNumber, ProductID, UnitPrice, NumUnitsReceived, NumUnitsReturned, TaxPerc) VALUES ('GRV14A', " + kGin + ", 5, 10, 2, 15), ('LORDALIA VARIANCE 14', " + kGin + ", 5, 1, 0, 0)");
            string lApril = Period(new DateTime(2044, 4, 1), new DateTime(2044, 4, 30)) + "&pInclSemperVariance=false";

            // Both reports are checked against one set of figures, since the same receipts group
            // by category or by supplier.
            foreach (List<string[]> lSheet in new[] { GetSheet("GetGoodsReceivedByCatReport", lApril + "&pCategoryID=" + kCategory), GetSheet("GetGoodsReceivedBySupplierReport", lApril + "&pSupplierID=1404000") })
            {
                // 10 received less 2 returned keeps 8 units; 8 × 5 = 40, 15% tax adds 6, giving
                // 46.
                Assert.Equal(new[] { "Supplier 14", "Gin 14", "8", "5", "40", "6", "46" }, Sheet.Row(lSheet, "GRV14A").Skip(2));
                // The grand total of 46 shows the variance receipt's 1 unit at 5 was left out;
                // with it the total would be 51.
                Assert.Equal(46m, Sheet.Number(lSheet, "Grand Total :", 8));
            }
        }

        [Fact]
        public void TopSellersBottomMoversAndHighestProfitRankTheProductsSold()
        {
            Product(1405001, "Cola 14");
            Product(1405002, "Chips 14");
            // Cola: 5 sold for 100 with 10 tax and unit cost 4; Chips: 2 sold for 80 with no tax
            // and unit cost 10.
            Db.Execute("INSERT INTO SdTransactions (TransactionID, ProductID, Quantity, Amount, Tax1, CostPrice, DateEffective, DateCreated) VALUES " +
                       "(1405001, 1405001, 5, 100, 10, 4, '2044-05-02', '2044-05-02'), (1405002, 1405002, 2, 80, 0, 10, '2044-05-03', '2044-05-03')");
            string lMay = Period(new DateTime(2044, 5, 1), new DateTime(2044, 5, 31)) + "&pByCreated=false";

            List<string[]> lTop = GetSheet("TopTwentyProductsReport", lMay);
            // Cola must come before Chips, its 5 units or 100 sales outranking Chips' 2 units or
            // 80.
            Assert.True(lTop.IndexOf(Sheet.Row(lTop, "Cola 14")) < lTop.IndexOf(Sheet.Row(lTop, "Chips 14")));
            // Cola's profit is 100 − 10 tax − 5 × 4 cost = 70.
            Assert.Equal(new[] { "5", "100", "4", "70" }, Sheet.Row(lTop, "Cola 14").Skip(3));
            // pProducts=1 limits the list to one product, and the slower Chips with 2 units is the
            // one kept.
            List<string[]> lBottom = GetSheet("GetBottomMoversReport", lMay + "&pProducts=1&pCategoryID=" + kCategory);
            Assert.Equal("2", Sheet.Row(lBottom, "Chips 14")[3]);
            Assert.DoesNotContain(lBottom, R => R.Contains("Cola 14"));
            // With one product allowed, Cola's 70 profit beats Chips' 80 − 2 × 10 = 60, so only
            // Cola appears.
            List<string[]> lProfit = GetSheet("GetHighestProfitItemsReport", lMay + "&pProducts=1");
            Assert.Equal("70", Sheet.Row(lProfit, "Cola 14")[6]);
            Assert.DoesNotContain(lProfit, R => R.Contains("Chips 14"));
        }

        [Fact]
        public void StockOnHandPerProductAndRecipesCostTheStock()
        {
            gin();
            Product(1406001, "Wine 14");
            Product(1406002, "Cocktail 14", ", IsRecipe", ", 1");
            Db.Execute("INSERT INTO SdlGoodsOnHand (ProductID, StorageAreaID, BalanceAvail) VALUES (1406001, " + kArea + ", 6)");
            Db.Execute("INSERT INTO SdlGoodsReceivedHeader (OrderNumber, DateTimeReceived, StorageAreaID) VALUES ('GRV14W', '2044-06-01', " + kArea + ")");
            Db.Execute("INSERT INTO SdlGoodsReceivedDetail (OrderNumber, ProductID, UnitPrice, NumUnitsReceived, NumUnitsReturned) VALUES ('GRV14W', 1406001, 30, 6, 0)");
            // The cocktail uses 0.25 wine with no cost on the line and 0.1 gin costed at 50.
            Db.Execute("INSERT INTO SdRecipeProducts (RecipeID, ProductID, Units, CostPrice) VALUES (1406002, 1406001, 0.25, 0), (1406002, " + kGin + ", 0.1, 50)");

            // Wine's 6 units at its last received price of 30 give 180 of stock on hand.
            Assert.Equal(new[] { "6", "", "Units", "180", "30", "30" }, Sheet.Row(GetSheet("GetStockOnHandPerProductReport", ""), "Wine 14").Skip(2).Take(6));
            List<string[]> lRecipes = GetSheet("GetRecipeProductReport", "");
            // The recipe costs 0.25 × 30 = 7.5 for wine, taking the received price when the line
            // cost is 0, plus 0.1 × 50 = 5 for gin, 12.5 in all.
            Assert.Equal("12.5", Sheet.Row(lRecipes, "Cocktail 14")[3]);
            Assert.Equal(new[] { "0.25", "7.5" }, Sheet.Row(lRecipes, "Wine 14").Skip(2).Take(2));
        }

        /// <summary>The TorteBex reports that the file calls: each answers its report through its action, the issued stock with the gin issued.</summary>
        [Fact]
        public void TheBuiltPosAndStockReportsAnswerThroughTheirActions()
        {
            gin();
            // Issues 2 gin at cost 40 to the clerk, which each issued stock report values at 80.
            Db.Execute("INSERT INTO SdlIssuedStock (ReceivingUserID, ProductID, Quantity, StorageAreaID, DateIssued, CostPrice, Reason) VALUES (" + kClerk + ", " + kGin + ", 2, " + kArea + ", '2044-07-02 10:00', 40, 'Staff 14')");
            string lJuly = Period(new DateTime(2044, 7, 1), new DateTime(2044, 7, 31));
            List<string[]> lIssued = GetSheet("GetIssuedStockReport", lJuly + "&pEmployee=" + kClerk);
            Assert.Equal(80m, Sheet.Number(lIssued, "Gin 14", 7));
            // The issue time is expected as day/month/year with two spaces before the hour.
            Assert.Equal("02/07/2044  10:00", Sheet.Row(lIssued, "Gin 14")[6]);
            Assert.Equal(80m, Sheet.Number(GetSheet("GetIssuedStockUserReport", lJuly), "Gin 14", 7));
            Assert.Equal(80m, Sheet.Number(GetSheet("GetIssuedStockStorageAreaReport", lJuly + "&pStorageAreaID=" + kArea), "Gin 14", 7));
            Assert.NotNull(Sheet.Row(GetSheet("GetIssuedStockReasonReport", lJuly + "&pReason=Staff 14"), "Gin 14"));
            // Each entry is action, query and the start expected of its title; an empty start only
            // requires the report to carry a string title.
            string[][] lTitles =
            {
                new[] { "StockTakeVarianceReport", "pScheduleID=1&pStorageAreaID=1&pInclZeroVariances=true", "" }, new[] { "StockTakeItemListReport", "pScheduleID=1&pStorageAreaID=1&pOrderBy=0", "" },
                new[] { "GetStockOnHandReport", "pStorageAreaID=0&pCategoryID=0&pSubCategoryID=0&pShowBulkProducts=true", "Stock On Hand" },
                new[] { "GetGrossProfitReport", lJuly + "&pByCreated=true", "Gross Profit" }, new[] { "GetGoodsReceivedReport", lJuly + "&pByDate=true&pSemperVariance=false&pEmployee=0", "Goods Received" },
                new[] { "GetGoodsReturnedReport", lJuly + "&pByDate=true&pEmployee=0", "Goods Returned" }, new[] { "GetCoversReport", lJuly, "Covers" },
                new[] { "GetIncomeAnalCatReport", lJuly, "Income Analysis by Category" }, new[] { "GetProductListReport", "pNotActive=false&pByProduct=true&pCategoryID=0&pSubCategoryID=0", "Product List" },
                new[] { "GetIncomeTypeReport", lJuly, "Income by Type" }, new[] { "GetDailyPrepSheetReport", lJuly, "Daily Prep Sheet" },
                new[] { "GenerateRoomTypeHistoryForecastReport", lJuly + "&pRoomType=0&pExcludeProvisional=false&pInclGhost=false", "History and Forecast" }
            };
            foreach (string[] lAction in lTitles)
            {
                // These actions are read as raw JSON, not converted to sheet rows, because only
                // their title is checked.
                JToken lReport = Get(lAction[0], lAction[1]);
                Assert.StartsWith(lAction[2], (string)lReport["Title"]);
            }
            Assert.Equal("Income Analysis", (string)Post("GetIncomeAnalReport", lJuly + "&pCategoryID=0&pSubCategoryID=0&pGroupBy=0", new JObject())["Title"]);
            string lMovement = "pStockCloseID=0&pStockScheduleID=0&pStockOtherID=0&pProductID=" + kGin + "&pStorageAreaID=" + kArea;
            Assert.Equal("Product Movement Analysis", (string)Post("GetProductMovementAnalysisReport", lMovement, new JObject())["Title"]);
            // The Excel action answers a Base64 string, decoded to bytes and parsed into rows that
            // must not be empty.
            Assert.NotEmpty(FinanceReports.Xl.Rows(Convert.FromBase64String((string)Post("GetProductMovementAnalysisReportExcel", lMovement, new JObject()))));
        }
    }
}
