/*
 * Runs the day-end report through the POS post call for a sales reconciliation made here, holding
 * two taxed sales of one product and one payment that settles them. The test checks the title, the
 * summarised product line and the payment line. A second call through WebStockReports uses a
 * reconciliation ID 1000 higher, and no line for the product must come back from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorteBex;
using TorteBex.Day_End;
using Xunit;

namespace Lordalia.Tests.FinanceReports
{
    [Collection("Program")]
    public class DayEndTests
    {
        [Fact]
        public void DayEndSummarisesTheSalesAndPaymentsOfTheDayEnd()
        {
            DateTime lDay = new DateTime(2035, 5, 5, 22, 0, 0);
            Db.Execute("INSERT INTO SdSalesRecon (SalesReconDate, DayEndTotal) VALUES (" + Seed.Sql(lDay) + ", 0)");
            // The new reconciliation's ID is read back as the highest one, which holds only
            // because no other test in the collection inserts into SdSalesRecon at the same time.
            int lRecon = Convert.ToInt32(Db.Rows("SELECT MAX(SalesReconID) FROM SdSalesRecon")[0][0]);
            Db.Execute("INSERT INTO SdlProducts (ProductID, Name, Description, ProductTypeID, IsActive) VALUES (93517, 'DIN35', 'Dinner 2035', 1, 1)");
            Seed.Transaction(115m, lDay, "Dinner", "ProductID=93517", "Tax1=15", "Tax=15", "SalesReconID=" + lRecon, "ExcludeMonthEnds=0");
            Seed.Transaction(115m, lDay, "Dinner", "ProductID=93517", "Tax1=15", "Tax=15", "SalesReconID=" + lRecon, "ExcludeMonthEnds=0");
            Seed.Transaction(-230m, lDay, "Paid", "PaymentTypeID=2", "SalesReconID=" + lRecon, "ExcludeMonthEnds=0");

            Report lReport = POS.Pos.Post("GenerateDayEndReport", "pReconID=" + lRecon + "&pSummarised=true", new object()).ToObject<Report>();
            Assert.Equal("Day-end No: " + lRecon, lReport.Title);
            List<string[]> lSheet = Xl.Rows(lReport);
            string[] lSales = lSheet.First(r => r[0].Contains("DIN35"));
            // Two sales of 115, each with 15 tax, give quantity 2, net 200 (230 − 30), tax 30 and
            // gross 230 in the four cells after the product name.
            Assert.Equal(new[] { "2", "200", "30", "230" }, lSales.Skip(1).Take(4).ToArray());
            Assert.Contains(lSheet, r => r.Contains("-230"));

            Assert.Empty(WebStockReports.WebStockReportsData.PostSheet("GenerateDayEndReport", "pReconID=" + (lRecon + 1000) + "&pSummarised=true", new object()).Where(r => r[0].Contains("DIN35")));
        }
    }
}
