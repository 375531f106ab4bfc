/*
 * Renders day-end accounting reports from hand-built row models and reads the output back through
 * the Xl helpers. Xl.Rows turns a report, or its bytes, into rows of strings. Xl.Row finds a row
 * by a key text, and Xl.Number reads one of that row's columns as a number. No database rows are
 * needed, because every figure comes from the models.
 */
using System;
using System.Collections.Generic;
using SdlUtils;
using SdlUtils.Enums;
using TorteBex;
using TorteBex.Accounting_Close_and_Post;
using Xunit;

namespace Lordalia.Tests.FinanceReports
{
    [Collection("Program")]
    public class AccountingCloseAndPostTests
    {
        [Fact]
        public void PostingDepositsReportListsTheDepositsAndTheTotal()
        {
            // The second model, with Folio "Total", stands for the report's total line.
            List<DayEndAnalysisClass.AccountingSummaryDepositsModel> lRows = new List<DayEndAnalysisClass.AccountingSummaryDepositsModel>()
            {
                new DayEndAnalysisClass.AccountingSummaryDepositsModel() { Folio = "1001", EffectiveDate = "01/03/2026", PaymentDescription = "EFT", GuestName = "Ann", CompanyName = "Acme", Amount = "1,200.00" },
                new DayEndAnalysisClass.AccountingSummaryDepositsModel() { Folio = "Total", Amount = "1,200.00" }
            };
            List<string[]> lSheet = Xl.Rows(new PostingDepositsReports(DayEndAnalysisClass.AccountingSummaryDepositsReportType.DepositsOnHand, lRows).GetBytes());
            // Guest and company names are joined with a space into column 5.
            Assert.Equal("Ann Acme", Xl.Row(lSheet, "1001")[5]);
            // The amount string "1,200.00", with its thousands separator, reads back as the number
            // 1200 in column 6.
            Assert.Equal(1200m, Xl.Number(lSheet, "Total", 6));
        }

        [Fact]
        public void ExportSummaryAndDetailPrintThePostingLines()
        {
            DayEndAnalysisClass.AccountingSummaryExportPrintingData lData = new DayEndAnalysisClass.AccountingSummaryExportPrintingData();
            // The day-end type together with number 7 gives the summary title "Sales - Day-end
            // #7".
            lData.itemData.ReportData.Balances.CloseDate = new DateTime(2026, 3, 31);
            lData.itemData.ReportData.Balances.ReportAccountingType = ReportAccountingType.DayEnd;
            // One posting line with a VAT sub-row. The summary prints the main line's credit of
            // 115 in column 9, and the detail prints the sub-row's tax of 15 in column 8.
            lData.itemData.Rows.Add(new DayEndAnalysisClass.AccountingSummaryExportRow()
            {
                Debtor = "+Acme", GLCode = "4000", GLDescription = "Accommodation", Folio = "1001", ExclTax = 100m, Tax = 15m, InclTax = 115m, TaxPercentage = "15", TotalCredit = 115m,
                SubRows = new List<DayEndAnalysisClass.AccountingSummaryExportRow>() { new DayEndAnalysisClass.AccountingSummaryExportRow() { GLCode = "2200", GLDescription = "VAT", Tax = 15m } }
            });

            Report lSummary = new ExportSummary().doExportSummaryPrint(7, lData);
            Assert.Equal("Sales - Day-end #7", lSummary.Title);
            Assert.Equal(115m, Xl.Number(Xl.Rows(lSummary), "4000", 9));

            List<string[]> lDetail = Xl.Rows(new ExportDetail(7, lData).GetBytes());
            // The leading "+" on the debtor is not printed in the detail's first column.
            Assert.Equal("Acme", Xl.Row(lDetail, "4000")[0]);
            Assert.Equal(15m, Xl.Number(lDetail, "2200", 8));
        }
    }
}
