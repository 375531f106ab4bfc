/*
 * Checks the marketing contacts export and the report catalogue. The first test builds one contact
 * in memory and expects each unset field to show as "n/a". The second expects report 260 only when
 * the flag is true, and a resort filter that keeps some reports but not all of them.
 */
using System.Collections.Generic;
using SdlUtils.Structs;
using TorteBex.General;
using Xunit;

namespace Lordalia.Tests.FinanceReports
{
    [Collection("Program")]
    public class GeneralTests
    {
        [Fact]
        public void MarketingContactsListsTheContactsWithNaForBlanks()
        {
            List<MarketingContact> lContacts = new List<MarketingContact>()
            {
                new MarketingContact() { TitleName = "Ms", FirstName = "Ann", LastName = "Smith", EmailAddress = "ann@example.com", NumberOfVisits = 3 }
            };
            List<string[]> lSheet = Xl.Rows(new MarketingContacts(lContacts).GetBytes());
            string[] lRow = Xl.Row(lSheet, "Ann");
            // The five unset fields come out as "n/a", and the visit count 3 appears in column 5.
            Assert.Equal(new[] { "Ms", "Ann", "Smith", "ann@example.com", "n/a", "3", "n/a", "n/a", "n/a", "n/a" }, lRow);
        }

        [Fact]
        public void ReportsListIsTheCatalogueAndTheResortAppGetsItsPart()
        {
            List<ReportInfo> lReports = TorteBex.ReportsList.GetReportsList(true);
            Assert.Contains(lReports, R => R.mReportID == 260 && R.mName == "Product List");
            // With false, report 260 must be left out of the list.
            Assert.DoesNotContain(TorteBex.ReportsList.GetReportsList(false), R => R.mReportID == 260);
            List<ReportInfo> lResort = TorteBex.ReportsList.FilterOutReports(SdlUtils.Enums.ShAppTypes.picaResortZa, lReports);
            // The filter must drop some reports but keep at least one.
            Assert.True(lResort.Count > 0 && lResort.Count < lReports.Count);
            Assert.DoesNotContain(lResort, R => R.mHeader == "Reservations");
        }
    }
}
