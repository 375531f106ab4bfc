/*
 * Checks invoice and patron-account reports against the shared March 2047 rows, reading single
 * cells of the workbook each action produces. The seed has three invoices: 1300001 on reservation
 * 1300001 (room 1150, breakfasts 300, payment -1000), 1300002 on patron 1300002, cancelled on 15
 * March for "Wrong account", and 1300003 on the same patron for 80. Patron payment 1300004 of -200
 * has a bank date of 5 March and an effective date of 20 March.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;
using static Lordalia.Tests.WebFrontDeskReports.WebFrontDeskReportsData;

namespace Lordalia.Tests.WebFrontDeskReports
{
    /// <summary>The invoice and patron-account reports of WEBController.FrontDeskReports.cs over HTTP.</summary>
    [Collection("Program")]
    public class InvoiceAndAccountTests
    {
        const string kMarch = "pStartDate=2047-03-01&pEndDate=2047-03-31";

        [Theory]
        [InlineData("GetDailyInvoicesByProductReport", kMarch + "&pByEffective=false", "Full breakfast", 2, "3")]
        [InlineData("GetCancelledInvoiceDetailsReport", kMarch + "&pByDate=2", "1300002", 8, "Wrong account")]
        [InlineData("GetCreditNotesDetailsReport", kMarch, "1300002", 11, "-100")]
        [InlineData("GetTrailForCancelledInvoicesReport", kMarch + "&pByDate=2", "Invoice No. 1300002", 0, "Invoice No. 1300002")]
        [InlineData("GetTrailForInvoicesReport", kMarch + "&pByDate=0", "Lake 1 night", 1, "1150")]
        [InlineData("GetInvoiceTransByGLCodeReport", kMarch + "&pByDate=0", "4700/001", 3, "1150")]
        [InlineData("GetDepartmentalIncomeForAllReport", kMarch + "&pEntity=2&pEffective=0", "Lake Kitchen", 2, "80")]
        [InlineData("GetAccountPaymentsReceivedReport", kMarch, "Total Pat Patron", 6, "200")]
        [InlineData("GetDetailedActiveInvoicesReport", kMarch + "&pEffective=true&pCreated=false", "Invoice No. 1300003 - 16/03/2047 - Pat Patron", 0, "Invoice No. 1300003 - 16/03/2047 - Pat Patron - By: Tess Tracker")]
        [InlineData("GetDetailedCancelledInvoicesReport", kMarch + "&pEffective=false&pCreated=false&pCancelled=true", "Cancelled on 15/03/2047", 0, "Cancelled on 15/03/2047 - By: Tess Tracker - Reason: Wrong account")]
        [InlineData("GetUninvoicedTransAccountsReport", kMarch + "&pCharges=true&pExpenses=true&pPayments=true", "Lake Card", 10, "-200")]
        public void ReportShowsTheSeededFigure(string pAction, string pQuery, string pRowText, int pCol, string pExpected)
        {
            // pCol is zero-based, and Row fails with the sheet when no row holds pRowText.
            Assert.Equal(pExpected, Row(Sheet(pAction, pQuery), pRowText)[pCol]);
        }

        [Fact]
        public void AllInvoicesOfOneAccountLeaveTheGuestsInvoiceOut()
        {
            // POST body that lists invoices of account 1300002 (mInvoicesOf 2, mAccountID 1300002)
            // by effective date.
            List<string[]> lSheet = Sheet("GetAllInvoicesReport", kMarch, "{\"mByEffectiveDate\":true,\"mInvoicesOf\":2,\"mAccountID\":1300002,\"mSummariseBy\":0}");
            // The 80 is the breakfast on the patron's active invoice 1300003.
            Assert.Equal("80", Row(lSheet, "Full breakfast")[4]);
            // Invoice 1300001 belongs to reservation 1300001, not to the account, so no row may
            // start with its number.
            Assert.DoesNotContain(lSheet, R => R[0].StartsWith("Invoice No. 1300001"));
        }

        [Fact]
        public void InvoicesByProductTypeSumTheDaysSalesAndPayments()
        {
            List<string[]> lSheet = Sheet("GetInvoicesByProdTypeReport", kMarch + "&pByEffective=true");
            // Both date and label must match. Find returns null when nothing matches, and the
            // indexer then throws.
            Assert.Equal("1150", lSheet.Find(R => R[0] == "2047-03-12 00:00" && R[1] == "Lake Suites")[3]);
            // The -1000 is payment 1300003, which is on invoice 1300001.
            Assert.Equal("-1000", lSheet.Find(R => R[0] == "2047-03-12 00:00" && R[1] == "Total Payments")[3]);
        }

        [Fact]
        public void InvoiceDetailsTotalTheActiveInvoicesOnly()
        {
            List<string[]> lSheet = Sheet("GetInvoiceDetailsReport", kMarch + "&pByDate=1");
            // Columns 10 to 13 of invoice 1300001: charges 1150 + 300 = 1450, then 0, payments
            // -1000, and 1450 - 1000 = 450.
            Assert.Equal(new[] { "1450", "0", "-1000", "450" }, Row(lSheet, "1300001").Skip(10).Take(4));
            // The cancelled invoice 1300002 has no row.
            Assert.DoesNotContain(lSheet, R => R[0] == "1300002");
            // A period with no invoices still yields a last row, whose column 13 reads 0.
            Assert.Equal("0", Sheet("GetInvoiceDetailsReport", "pStartDate=2040-01-01&pEndDate=2040-01-31&pByDate=1").Last()[13]);
        }

        [Fact]
        public void DepositsAreReceivedOnTheBankDateAndAppliedOnTheEffectiveDate()
        {
            // Ends on 10 March: after the patron's 5 March bank date but before the payment's 20
            // March effective date.
            const string kEarlyMarch = "pStartDate=2047-03-01&pEndDate=2047-03-10";
            // Received goes by bank date, so the 200 already counts.
            Assert.Equal("200", Row(Sheet("GetAccountDepositsReceivedReport", kEarlyMarch), "Total Pat Patron")[6]);
            // Applied goes by effective date, so the patron is absent until the window reaches 20
            // March.
            Assert.DoesNotContain(Sheet("GetAccountDepositsAppliedReport", kEarlyMarch), R => R.Contains("Pat Patron"));
            Assert.Equal("200", Row(Sheet("GetAccountDepositsAppliedReport", kMarch), "Total Pat Patron")[6]);
        }
    }
}
