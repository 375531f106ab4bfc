/*
 * Checks the report, accounting-export, GL-code, tax-mapping and marketing endpoints over HTTP,
 * against rows the tests write straight into the database. The two report and export tests share
 * one set of point-of-sale lines that sales seeds on first use. They read results back through
 * cells, which flattens a report's JSON, or through zipText, which unpacks a one-file zip sent as
 * base64. Excel outputs are checked only by their first two bytes, the "PK" signature that every
 * zip file, and so every xlsx workbook, starts with. The other tests seed through Seed or Res and
 * add the rows they need.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;
using static Lordalia.Tests.POS.Pos;
using static Lordalia.Tests.WebReservationWizard.WebReservationWizardData;

namespace Lordalia.Tests.WebReservationWizard
{
    /// <summary>the ad-hoc reports, the accounting package's files, GL codes and tax mappings, and marketing contacts, over HTTP.</summary>
    [Collection("Program")]
    public class AccountingAndReportTests
    {
        /// <summary>
        /// Set once sales has inserted its rows, so the fixed IDs are not inserted twice when both
        /// report tests run in one process.
        /// </summary>
        static bool mSales;

        /// <summary>POS lines of 2048-01-05: a beer to a folio, one to the agent, a fee sold for cash, all on invoice 400410 and in close-and-post 400420.</summary>
        static int sales()
        {
            // The fixed folio ID is returned whether or not this call did the seeding.
            int lRes = 400200;
            if (!mSales)
            {
                mSales = true;
                Seed();
                Db.Execute("INSERT INTO SdReservations (ReservationID, ProductID, DateArrival, DateDepart, IsActive, ReservationStatusID) VALUES (" + lRes + ", " + kRoom1 + ", '2048-01-04', '2048-01-06', 1, 3)");
                Db.Execute("INSERT INTO SdInvoices (InvoiceID, AccountID, Amount, IsCancelled, DateCreated) VALUES (400410, " + kAgent + ", 110, 0, '2048-01-05')");
                // The three lines split the sales three ways: a folio line of 2 beers for 60, an
                // account line of 1 beer for 30 and a cash-sale fee of 20. All three sit on one
                // invoice, one close-and-post export and one month end.
                Db.Execute("INSERT INTO SdTransactions (TransactionID, ProductID, CategoryID, StorageAreaID, Quantity, Amount, Tax1, UnitPrice, IsCashSale, DateCreated, DateEffective, PosTabID, ReservationID, AccountID, InvoiceID, Pastel_ExportID, MonthEndID) VALUES " +
                           "(400601, " + kBeer + ", " + kBar + ", " + kArea + ", 2, 60, 7.83, 30, 0, '2048-01-05 10:00', '2048-01-05', 400601, " + lRes + ", NULL, 400410, 400420, 400430), " +
                           "(400602, " + kBeer + ", " + kBar + ", " + kArea + ", 1, 30, 3.91, 30, 0, '2048-01-05 11:00', '2048-01-05', 400601, NULL, " + kAgent + ", 400410, 400420, 400430), " +
                           "(400603, " + kFee + ", " + kBar + ", " + kArea + ", 1, 20, 2.61, 20, 1, '2048-01-05 12:00', '2048-01-05', 400602, NULL, NULL, 400410, 400420, 400430)");
                // Only beer gets a GL code, so the fee falls under the GL report's no-code row.
                Db.Execute("INSERT INTO SdlGLCodes (ProductID, GLAccount, GLAccountDescription) VALUES (" + kBeer + ", 'W4/010', 'Bar sales w4')");
                // The month end row supplies the date that the month-end export prints on its
                // lines.
                Db.Execute("INSERT INTO SdlMonthEnds (MonthEndID, MonthEndDate) VALUES (400430, '2048-01-31')");
            }
            return lRes;
        }

        /// <summary>
        /// Flattens every cell of every row of every section into invariant-culture strings and
        /// drops the empty ones. A label and the cells after it then sit next to each other, so
        /// SkipWhile followed by Take can read one row.
        /// </summary>
        static string[] cells(JToken pReport)
        {
            return pReport["Sections"].SelectMany(S => S["Rows"]).SelectMany(R => R["Cells"]).Select(C => Convert.ToString(((JValue)C["Value"]).Value, System.Globalization.CultureInfo.InvariantCulture)).Where(V => V != "").ToArray();
        }

        /// <summary>
        /// Single throws unless the archive holds exactly one entry, and that entry is read as
        /// ASCII text.
        /// </summary>
        static string zipText(JToken pBytes)
        {
            using (ZipArchive lZip = new ZipArchive(new MemoryStream(Convert.FromBase64String((string)pBytes))))
            using (StreamReader lReader = new StreamReader(lZip.Entries.Single().Open(), Encoding.ASCII))
            {
                return lReader.ReadToEnd();
            }
        }

        [Fact]
        public void PosPostingsReturnsAndInvoicedGLReportsAndTheirExcel()
        {
            sales();
            string lPeriod = "pStartDate=2048-01-05&pEndDate=2048-01-05";
            // Summarised by line (0), with folios, accounts and cash sales all printed, the folio,
            // the account and the fee product each appear.
            string[] lPostings = cells(Post("GeneratePosPostingsReport", lPeriod + "&pSummariseBy=0&pPrintReservations=true&pPrintAccounts=true&pPrintCasualSales=true", null));
            Assert.Contains("Folio 400200", lPostings);
            Assert.Contains("Sunny Travel w4", lPostings);
            Assert.Contains("Fee w4", lPostings);
            // Summarised by category (2), with only folio lines printed, the category row holds
            // just the folio line: quantity 2 and amount 60.
            string[] lByCategory = cells(Post("GeneratePosPostingsReport", lPeriod + "&pSummariseBy=2&pPrintReservations=true&pPrintAccounts=false&pPrintCasualSales=false", null));
            Assert.Equal(new[] { "Drinks w4", "2", "60" }, lByCategory.SkipWhile(C => C != "Drinks w4").Take(3).ToArray());

            // Marking the fee line returned with a reason puts it on the returns report for that
            // period.
            Db.Execute("UPDATE SdTransactions SET ReturnedType=1, ReturnedDate='2048-01-05 13:00', ReturnedReason='Warm w4', StockUpdated=1 WHERE TransactionID=400603");
            JToken lReturns = Post("GeneratePosReturnsReport", lPeriod, null);
            Assert.Contains("Warm w4", cells(lReturns));
            Assert.Equal("PK", Encoding.ASCII.GetString(Convert.FromBase64String((string)Post("ConvertReportToExcel", "", lReturns))).Substring(0, 2));

            // Grouped by GL code on effective dates, W4/010 totals the two beer lines (60 + 30 =
            // 90), and the fee's 20 falls under "No GL code".
            string[] lByGL = cells(Post("GetTransByGLCodesReport", lPeriod, new JObject() { { "UseEffectiveDate", true }, { "ShowTransactions", true } }));
            Assert.Equal(new[] { "W4/010", "Bar sales w4", "90" }, lByGL.SkipWhile(C => C != "W4/010").Take(3).ToArray());
            Assert.Equal(new[] { "No GL code", "20" }, lByGL.SkipWhile(C => C != "No GL code").Take(2).ToArray());
        }

        [Fact]
        public void PastelFilesOfACloseAndPostAndAMonthEnd()
        {
            sales();
            // Line by line, the folio beer line of 60 posts as -52.17 net and -7.83 tax, that is
            // 60/1.15 and the remainder, and it also gets a debtor line for the folio; the cash
            // fee is left out of the file.
            string lDetail = zipText(Post("PostToPastel", "pAccountingExportID=400420", null));
            Assert.Contains("G,\"W4/010\",\"CP400420/400601\",\"Beer w4\",-52.17,1,-7.83", lDetail);
            Assert.Contains("D,\"RES400200\"", lDetail);
            Assert.DoesNotContain("Fee w4", lDetail);
            // Summarised, the two beer lines post as one net figure: 52.17 + 26.09 = 78.26, where
            // 26.09 is 30/1.15.
            Assert.Contains("\"W4/010\",\"CP400420\",\"Beer w4\",-78.26", zipText(Post("PostToPastelSummary", "pAccountingExportID=400420&pAccountingType=2", null)));
            // The summarised month-end export gives the same net figure under the month-end
            // reference.
            Assert.Contains("31/01/2048,G,\"W4/010\",\"ME400430\",\"Beer w4\",-78.26", zipText(Post("ExportToPastel", "pPastelExportID=400430&pSummarise=true&pGroupAccounts=false&pMonthEndFilter=0&pIsDayEnd=false", null)));
        }

        [Fact]
        public void GLCodesAreSavedMappedFromTheirCategoryAndDescribedAndTaxesMapped()
        {
            Seed();
            Db.Execute("INSERT INTO SdlProductTypes (ProductTypeID, Name, Description, IsActive, TaxID) VALUES (400012, 'Snacks w4', 'Snacks', 1, " + kTax + ")");
            Db.Execute("INSERT INTO SdlProducts (ProductID, Name, Description, ProductTypeID, IsActive) VALUES (400113, 'Chips w4', 'Chips', 400012, 1)");
            // One call saves both a category's code and a levy's code.
            Assert.True((bool)Post("SaveAllGLCodes", "", new JArray(new JObject() { { "ProductTypeID", 400012 }, { "GLAccount", "W4/050" }, { "GLAccountDescription", "Snacks" } },
                                                                   new JObject() { { "LevyID", kLevy }, { "GLAccount", "W4/060" } })));
            // Saving the levy again with an empty GLAccount removes its row instead of storing a
            // blank code.
            Post("SaveAllGLCodes", "", new JArray(new JObject() { { "LevyID", kLevy }, { "GLAccount", "" } }));
            Assert.Equal(0, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM SdlGLCodes WHERE LevyID=" + kLevy)));

            // Mapping gives the new product its category's code, W4/050, and the returned
            // MessageText is checked for a levy name.
            JToken lMapped = Post("UpdateGLMapping", "pActiveUserID=" + kAda, null);
            Assert.Contains("Tourism levy w4", (string)lMapped["MessageText"]);
            Assert.Equal("W4/050", Scalar("SELECT GLAccount FROM SdlGLCodes WHERE ProductID=400113"));
            // A code list sent for the accounting package replaces the description shown for each
            // product on W4/050 with the name sent in.
            JToken lCodes = Post("LoadGLCodesData", "", new JArray(new JObject() { { "Code", "W4/050" }, { "Name", "Snack sales (Xero)" }, { "Type", "REVENUE" } }));
            Assert.Equal("Snack sales (Xero)", (string)lCodes["TableData"].First(R => (string)R["Name"] == "Chips w4")["GLAccountDescription"]);

            // A mapping for a known tax is stored under the accounting system ID; a mapping for an
            // unknown tax ID makes Result false.
            Assert.True((bool)Post("SaveTaxMappings", "pAccountingSystem=400090", new JArray(new JObject() { { "TaxID", kTax }, { "TaxType", "OUTPUT2" } }))["Result"]);
            Assert.Equal("OUTPUT2", Scalar("SELECT TaxType FROM SdlTaxMappings WHERE AccountingSystem=400090"));
            Assert.False((bool)Post("SaveTaxMappings", "pAccountingSystem=400090", new JArray(new JObject() { { "TaxID", 499999 }, { "TaxType", "X" } }))["Result"]);
        }

        [Fact]
        public void MarketingContactsAreSearchedAndWrittenToExcel()
        {
            int lRes = Res(kRoom2, "2048-02-01", 1, "Marketing");
            // Status 4 is set directly before the search.
            Db.Execute("UPDATE SdReservations SET ReservationStatusID=4 WHERE ReservationID=" + lRes);
            // The contact gets consent and a postal address, so the consented-with-email filter
            // keeps the guest and the address can be checked.
            Db.Execute("UPDATE SdContacts SET GuestConsent=1, AddressPostalCity='Knysna w4', AddressPostalCode='6570' WHERE Lastname='Marketing'");
            // A one-day stay window returns the guest with one visit and the address just written.
            JToken lFound = Post("MarketingContactsSearch", "", new JObject() { { "StayFrom", "2048-02-01" }, { "StayTo", "2048-02-01" }, { "OnlyConsented", true }, { "OnlyWithEmail", true } });
            JToken lGuest = lFound.Single(C => (string)C["LastName"] == "Marketing");
            Assert.Equal(new object[] { 1, "Knysna w4", "6570" }, new object[] { (int)lGuest["NumberOfVisits"], (string)lGuest["AddressPostalCity"], (string)lGuest["AddressPostalCode"] });
            // Requiring at least two visits leaves the guest out.
            Assert.DoesNotContain(Post("MarketingContactsSearch", "", new JObject() { { "MinNumberOfVisits", 2 } }), C => (string)C["LastName"] == "Marketing");
            // The found guest row is posted back unchanged as the Excel input.
            Assert.Equal("PK", Encoding.ASCII.GetString(Convert.FromBase64String((string)Post("MarketingContactsAsExcel", "", new JArray(lGuest)))).Substring(0, 2));
        }
    }
}
