/*
 * Covers the export view of postings and the import activities for contacts, accounts, products
 * and GL codes. file builds an in-memory workbook from rows, and importProduct runs a one-row
 * product import after making sure the rate name it needs exists. Each test uses IDs in a range of
 * its own, so reruns and other tests in the shared database don't collide. SdlCache.ResetAll is
 * called after direct database changes, so the code under test reads a fresh cache and not one
 * built before the inserts.
 */
using System;
using System.Linq;
using SdlUtils;
using SdlUtils.Enums;
using SdlUtils.Structs;
using TorteBex.Accounting_Close_and_Post;
using TorteBex.Database_Imports;
using Xunit;

namespace Lordalia.Tests.FinanceReports
{
    [Collection("Program")]
    public class DisplayAsPostedAndImportTests
    {
        /// <summary>
        /// Each array becomes one row of the workbook; the .xlsx name is fixed for every file built
        /// here.
        /// </summary>
        static SdlAttachment.PostedFile file(params object[][] pRows)
        {
            return new SdlAttachment.PostedFile() { FileName = "import.xlsx", Data = Xl.Workbook(pRows) };
        }

        /// <summary>A salable stock product of a new type and sub-category, through the product import.</summary>
        static ImportedProductsStruct importProduct(string pName)
        {
            // The rate name is inserted only once, so a second call, as in the product test, does
            // not hit a duplicate key.
            if (Db.Rows("SELECT RateNameID FROM SdlRateNames WHERE RateNameID = 94800").Count == 0)
            {
                Db.Execute("INSERT INTO SdlRateNames (RateNameID, Name, Description, IsActive, IsPackage) VALUES (94800, 'Rack 94800', 'Rack', 1, 0)");
            }
            SdlCache.ResetAll();
            // The type and sub-category names carry the product name, so each new name creates a
            // fresh type and sub-category. The test below reads 25.50 back as the selling price
            // and 10 as the cost price.
            return ImportDatabaseActivities.ImportProducts(file(new object[] { "Snacks " + pName, "Crisps " + pName, pName, "", "25.50", "10", "x", "x", "", "x", "", "", "", "", "600" + pName.Length }),
                                                           ImportedDocTypes.Contacts, 1);
        }

        [Fact]
        public void DisplayAsPostedShowsTheInvoiceAndPaymentOfTheExportAndTheClosingBalance()
        {
            DateTime lDay = new DateTime(2036, 4, 10, 12, 0, 0);
            Db.Execute("INSERT INTO SdlProducts (ProductID, Name, Description, ProductTypeID, IsActive) VALUES (94810, 'Dinner 94810', 'Dinner', 1, 1)");
            Db.Execute("INSERT INTO SdlGLCodes (ProductID, GLAccount, GLAccountDescription) VALUES (94810, '1000', 'Food sales')");
            int lRes = Seed.Reservation(Seed.Contact("Bea", "Posted 94810"), lDay.Date, lDay.Date.AddDays(2));
            // The charge and the payment share the reservation and export ID 94810, the ID the
            // report is later run for.
            string[] lExport = { "ReservationID=" + lRes, "Pastel_ExportID=94810", "ExcludeMonthEnds=0" };
            int lCharge = Seed.Transaction(115m, lDay, "Dinner", lExport.Concat(new[] { "ProductID=94810", "Tax1=15", "Tax=15" }).ToArray());
            Seed.Transaction(-115m, lDay, "Card", lExport.Concat(new[] { "PaymentTypeID=1", "BankDate=" + Seed.Sql(lDay) }).ToArray());
            Db.Execute("INSERT INTO SdInvoices (InvoiceID, ReservationID, Comments, DateCreated, IssueDate, IsCancelled) VALUES (94810, " + lRes + ", 'Stay', " + Seed.Sql(lDay) + ", " + Seed.Sql(lDay) + ", 0)");
            Db.Execute("INSERT INTO SxInvoiceTransaction (InvoiceID, TransactionID, Amount, IsCancelled) VALUES (94810, " + lCharge + ", 115, 0)");
            SdlCache.ResetAll();

            var lSheet = Xl.Rows(new DisplayAsPosted().DisplayAsPostedReport(94810, true, false, lDay.AddDays(1), lDay.AddDays(-1), 100m));
            // Keeps column 3 and columns 8 onward of the invoice row: the quoted contact name, tax
            // 15, net 100 and gross 115.
            Assert.Equal(new[] { "\"Bea Posted 94810\"", "15", "100", "115" }, Xl.Row(lSheet, "94810").Where((c, i) => i == 3 || i >= 8).Take(4).ToArray());
            Assert.Equal(115m, Xl.Number(lSheet, "\"Card\"", 13));
            // The grand total of 230 is the 115 invoice plus the 115 card payment; with the
            // opening balance of 100 passed as the last argument, the closing balance becomes 100
            // + 230 = 330.
            Assert.Equal(230m, Xl.Number(lSheet, "Grand Total", 10));
            Assert.Equal(330m, Xl.Number(lSheet, "Closing Balance", 10));
            // An export ID with no postings leaves the closing balance at the opening 100.
            Assert.Equal(100m, Xl.Number(Xl.Rows(new DisplayAsPosted().DisplayAsPostedReport(94811, true, false, lDay.AddDays(1), lDay.AddDays(-1), 100m)), "Closing Balance", 10));
        }

        [Fact]
        public void ACancelledInvoiceOfTheExportIsCreditedSoItNetsToNothing()
        {
            DateTime lDay = new DateTime(2036, 5, 10, 12, 0, 0);
            int lCharge = Seed.Transaction(50m, lDay, "Lunch", "ProductID=1", "Pastel_ExportID=94820", "ExcludeMonthEnds=0");
            Db.Execute("INSERT INTO SdInvoices (InvoiceID, DateCreated, IssueDate, IsCancelled, CancelDate, CancelReason) VALUES (94820, " + Seed.Sql(lDay) + ", " + Seed.Sql(lDay) + ", 1, " + Seed.Sql(lDay) + ", 'Wrong payer')");
            // The link row is cancelled along with the invoice, which is what makes the report
            // show both a charge and its credit.
            Db.Execute("INSERT INTO SxInvoiceTransaction (InvoiceID, TransactionID, Amount, IsCancelled) VALUES (94820, " + lCharge + ", 50, 1)");

            var lSheet = Xl.Rows(new DisplayAsPosted().DisplayAsPostedReport(94820, true, false, lDay.AddDays(1), lDay.AddDays(-1), 0m));
            // Takes the rows with the invoice number in column 1 or 2, reading column 10 on the
            // invoice row and column 11 on the credit row. The expected 50 and -50 net to the
            // grand total of 0.
            Assert.Equal(new[] { "50", "-50" }, lSheet.Where(r => r[1] == "94820" || r[2] == "94820").Select(r => r[r[1] == "94820" ? 10 : 11]).ToArray());
            Assert.Equal(0m, Xl.Number(lSheet, "Grand Total", 10));
        }

        [Fact]
        public void PostImportedFileStoresTheContactsWithTheirReservationAndTheCompanies()
        {
            int lRoom = Seed.Room(94801, "Room 94801");
            // the titles counter in step with the titles the seed inserted
            Db.Execute("DELETE FROM SdSequences WHERE Name = 'SdlTitles'");
            // Deleting the row first lets this insert run again on reruns without adding a second
            // 'SdlTitles' row.
            Db.Execute("INSERT INTO SdSequences (Name, Value) SELECT 'SdlTitles', MAX(TitleID) FROM SdlTitles");
            // The first row gives title, first name, last name, phone, email, a comment and two
            // address lines, then arrival, departure, room name and adult count. The second row
            // has only a first name, and the import must still report success with it present.
            Assert.True(ImportDatabaseActivities.PostImportedFile(file(
                new object[] { "Prof", "Ann", "Imported 94801", "0821234567", "", "", "ann@example.com", "Late arrival", "1 Main Rd", "Suburb", "", "", "", "", "", "", "", "",
                               "01/03/2027", "04/03/2027", "Room 94801", "3" },
                new object[] { "", "Nobody", "" }), ImportedDocTypes.Contacts, 1));

            object[] lContact = Db.Rows("SELECT C.ContactID, T.Name, C.AddressPostalAddress FROM SdContacts C INNER JOIN SdlTitles T ON T.TitleID = C.TitleID WHERE C.Lastname = 'Imported 94801'").Single();
            Assert.Equal("Prof", lContact[1]);
            // The two address lines are expected to be joined with a CR LF into the postal
            // address.
            Assert.Equal("1 Main Rd\r\nSuburb", lContact[2]);
            object[] lReservation = Db.Rows("SELECT R.ProductID, R.DateArrival, R.Adults FROM SdReservations R INNER JOIN SxReservationContacts X ON X.ReservationID = R.ReservationID WHERE X.ContactID = " + lContact[0]).Single();
            Assert.Equal(lRoom, Convert.ToInt32(lReservation[0]));
            // The arrival text is expected to be read day first, as day/month/year.
            Assert.Equal(new DateTime(2027, 3, 1), Convert.ToDateTime(lReservation[1]).Date);
            Assert.Equal(3, Convert.ToInt32(lReservation[2]));

            // The account row gives name, account number, tax number, phone and email, with the
            // second and sixth cells left blank.
            Assert.True(ImportDatabaseActivities.PostImportedFile(file(new object[] { "Acme 94801", "", "ACME01", "VAT 4001", "011 555 0101", "", "acme@example.com" }), ImportedDocTypes.Accounts, 1));
            object[] lAccount = Db.Rows("SELECT AccountTypeID, AccountNumber, Taxed, EmailAddress FROM SdAccounts WHERE Name = 'Acme 94801'").Single();
            // Keeps int and bool values as they are and turns the rest into strings, so the
            // expected array can be compared with the raw column values.
            Assert.Equal(new object[] { 3, "ACME01", true, "acme@example.com" }, lAccount.Select(V => V is int || V is bool ? V : V.ToString()).ToArray());
        }

        [Fact]
        public void ImportProductsAddsANewProductWithItsTypeSubCategoryAndPriceAndFindsItTheSecondTime()
        {
            ImportedProductsStruct lFirst = importProduct("Chips 94802");
            SdhProduct lProduct = Assert.Single(lFirst.AddedProducts);
            object[] lRow = Db.Rows("SELECT P.CostPrice, P.StockItem, P.CanBePurchased, S.Name, T.Name FROM SdlProducts P INNER JOIN SdlSubCategories S ON S.SubCategoryID = P.SubCategoryID " +
                                    "INNER JOIN SdlProductTypes T ON T.ProductTypeID = P.ProductTypeID WHERE P.ProductID = " + lProduct.ProductID).Single();
            Assert.Equal(new object[] { 10m, true, true, "Crisps Chips 94802", "Snacks Chips 94802" }, lRow);
            // The imported price is expected in the venue's default rate six months ahead, so it
            // applies beyond the import day.
            Assert.Equal(25.50m, SdhMonthRates.GetProductPriceForDate(SdlCache.ActiveVenue.DefaultRateNameID, lProduct.ProductID, DateTime.Today.AddMonths(6)));

            // A second import of the same name must find the product rather than add a duplicate.
            ImportedProductsStruct lSecond = importProduct("Chips 94802");
            Assert.Empty(lSecond.AddedProducts);
            Assert.Equal("Chips 94802", Assert.Single(lSecond.ExistingProducts).Name);
        }

        [Fact]
        public void ImportGLCodesMapsTheNamedProductAndKeepsTheStoredMappings()
        {
            int lProductID = Assert.Single(importProduct("Nuts 94803").AddedProducts).ProductID;
            Db.Execute("INSERT INTO SdlPaymentTypes (Name, Description, IsActive) VALUES ('Card 94803', 'Card', 1)");
            // The new payment type's ID is read back as the highest ID with that name.
            int lCard = Convert.ToInt32(Db.Rows("SELECT MAX(PaymentTypeID) FROM SdlPaymentTypes WHERE Name = 'Card 94803'")[0][0]);
            Db.Execute("INSERT INTO SdlGLCodes (PaymentTypeID, GLAccount, GLAccountDescription) VALUES (" + lCard + ", '8400', 'Bank')");
            SdlCache.ResetAll();

            // The first row is a header; product names are matched to product IDs, and the unknown
            // product's row must be dropped.
            SdlGLCodesWeb lCodes = ImportDatabaseActivities.ImportGLCodes(file(new object[] { "Lordalia Code", "GL Account", "GL Description", "GL Account Type", "GL Type" },
                                                                              new object[] { "Nuts 94803", "4000", "Sales snacks", "Revenue", 1 },
                                                                              new object[] { "No such product 94803", "4001", "", "", 1 }));
            SdlGLCodesWeb.GLCodesTableRow lNuts = Assert.Single(lCodes.TableData, G => G.ID == lProductID && G.GLType == 1);
            // The product's mapping is expected with the account, description and type from the
            // file and a row filter of 2.
            Assert.Equal(new object[] { "4000", "Sales snacks", "Revenue", 2 }, new object[] { lNuts.GLAccount, lNuts.GLAccountDescription, lNuts.GLAccountType, lNuts.RowFilter });
            Assert.Equal("8400", Assert.Single(lCodes.TableData, G => G.ID == lCard && G.GLType == 3).GLAccount);
            Assert.DoesNotContain(lCodes.TableData, G => G.GLAccount == "4001");
            // A file whose only row names an unknown product still returns the stored payment-type
            // mapping of 8400.
            SdlGLCodesWeb lNone = ImportDatabaseActivities.ImportGLCodes(file(new object[] { "Lordalia Code", "GL Account", "GL Description", "GL Account Type", "GL Type" },
                                                                             new object[] { "No such product 94803", "4001", "", "", 1 }));
            Assert.Equal("8400", Assert.Single(lNone.TableData, G => G.ID == lCard && G.GLType == 3).GLAccount);
        }
    }
}
