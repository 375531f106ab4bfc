/*
 * Checks the day-end, ledger, trial balance and cash-up reports against the rows
 * WebRevenueReportsData seeds, reading each answer as the cells of the workbook that Sheet builds.
 * The ledger and trial balance actions print from the JSON body each test posts. The cash-up test
 * opens a cash-up and then joins it to a consolidated number, so those calls must keep their
 * order.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;
using static Lordalia.Tests.POS.Pos;
using static Lordalia.Tests.WebRevenueReports.WebRevenueReportsData;

namespace Lordalia.Tests.WebRevenueReports
{
    /// <summary>The day-end and cash-up reports of WEBController.RevenueReports.cs over HTTP.</summary>
    [Collection("Program")]
    public class DayEndAndCashupReportTests
    {
        [Fact]
        public void ManageByDepartmentAndTheManagementSummaryOfADayEnd()
        {
            // Day-end 1500001 holds the December 2067 lines that carry SalesReconID 1500001: a
            // 1150 room with 150 tax, a 60 beer on till H15 (named Hill till), a 300 conference
            // line and a -500 payment.
            List<string[]> lDayEnd = Sheet("GetManageByDepartmentReportDayEnd", "pFromReconID=1500001&pToReconID=1500001&pIsDayEnd=true", "{}");
            Assert.Equal(new[] { "1000", "150", "1150" }, Cells(lDayEnd, "Total Accommodation"));
            Assert.Equal(new[] { 60m, 300m, -500m }, new[] { Number(lDayEnd, "Total POS - Hill till", 3), Number(lDayEnd, "Total Conference", 3), Number(lDayEnd, "Total Payments", 3) });
            // Over all of December the departments total 1150 + 60 + 300 = 1510.
            Assert.Equal(1510m, Number(Sheet("GenerateManageByDepartmentReport", Period("2067-12-01", "2067-12-31") + "&pEffective=true&pBank=false", "{}"), "Total Departments", 3));
            List<string[]> lSummary = Sheet("GenerateManagementBySummaryReport", "pReconID=1500001");
            Assert.Equal(new[] { 1150m, 300m, -500m }, new[] { Number(lSummary, "Accommodation", 3), Number(lSummary, "Conference", 3), Number(lSummary, "Total Payments", 1) });
            Assert.NotNull(FinanceReports.Xl.Row(lSummary, "Rooms Occupied"));
        }

        [Fact]
        public void LedgersAndTrialBalancePrintWhatTheScreenShows()
        {
            // The body stands for what the screen shows; each ledger's Total of 655 is the row's
            // balance of 650 plus casual sales of 5.
            string lLedger = "{ ReconID: 1500001, itemData: { ReconDate: '2067-12-10', Rows: [ { Debtor: 'Guest G1500012', ReservationID: 1500012, Balance: 650 } ], CasualSales: 5 } }";
            foreach (string lAction in new[] { "GuestLedgerPrintReportClick", "DebtorLedgerPrintReportClick", "DepositLedgerPrintReportClick" })
            {
                List<string[]> lRows = Sheet(lAction, "", lLedger);
                Assert.Equal(new[] { "1500012", "650" }, Cells(lRows, "Guest G1500012"));
                Assert.Equal(655m, Number(lRows, "Total", 2));
            }
            // A credit-only row leaves its debit cell empty, so from column 3 its cells read ""
            // and then 1000.
            List<string[]> lTrial = Sheet("ExportTrailBalancePrintReportClick", "", "{ ReconID: 1500001, AccountingType: 1, itemData: { Balances: { CloseDate: '2067-12-10' }, TotalDebit: 1000, TotalCredit: 1000, " +
                                          "Rows: [ { Kind: 'Sales', GLDescription: 'Hill rooms', Credit: 1000 }, { Kind: 'Debtors', GLDescription: 'Debtors control', Debit: 1000 } ] } }");
            Assert.Equal(new[] { "", "1000" }, Cells(lTrial, "Hill rooms", 3));
            Assert.Equal(new[] { "1000", "1000" }, Cells(lTrial, "Total", 3));
        }

        [Fact]
        public void CashupSummaryDetailedAndConsolidated()
        {
            // Seed runs here because the Get below comes before any Sheet call, and Sheet is where
            // the other tests seed. The cash-up then covers cashier 1500002's January 2069 lines.
            Seed();
            int lCashUpID = (int)Get("doCashUpCheck", "pUserID=1500002&ptotalCashOnHand=10&pCashUpID=0")["cashUpID"];
            List<string[]> lSummary = Sheet("GetCashupSummaryReport", "pUserID=1500002&pCashUpID=" + lCashUpID + "&pExcludeChecked=true&pActiveUserID=1500001");
            Assert.Equal(new[] { "2", "60" }, Cells(lSummary, "Hill Beer").Take(2));
            // The balance is 0 because the 60 beer sale (two sold) is met by the -60 card payment.
            Assert.Equal(0m, Number(lSummary, "Balance", 2));
            Assert.Equal(new[] { "10", "0", "0", "10" }, Cells(lSummary, "Carl Cash15", 2));
            Assert.NotNull(FinanceReports.Xl.Row(lSummary, "Printed by Tina Till15"));
            Assert.Equal(-60m, Number(Sheet("GetCashupDetailedReport", "pUserID=-1&pCashUpID=" + lCashUpID + "&pExcludeChecked=false"), "2069-01-05 00:00 Hill Card", 2));

            // The consolidated number must exist and have the cash-up joined to it before the
            // consolidated report can gather it. The report then shows the beer, the cash-up's ID,
            // its cashier and the 10 on hand.
            int lConsolidated = (int)Get("getNewConsolidatedCashupNumber");
            Get("addConsolidatedID", "pConsCashUpID=" + lConsolidated + "&pCashUpID=" + lCashUpID + "&pActiveUserID=1500001");
            List<string[]> lJoined = Sheet("GetCashupConsolidatedReport", "pUserID=-1&pCashUpID=" + lConsolidated + "&pExcludeChecked=true");
            Assert.Equal(60m, Number(lJoined, "Hill Beer", 2));
            Assert.Equal(new[] { lCashUpID.ToString(), "Carl Cash15", "10" }, Cells(lJoined, "Carl Cash15", 0).Take(3));
        }
    }
}
