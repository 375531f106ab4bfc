/*
 * Drives invoicing, the moving of a stay's lines between paying accounts, and tax assignment
 * through the service calls. It then checks the stored invoices, transaction rows and link-table
 * rows. Stays are made with Stay and priced with Charge. The sums asserted below rest on each
 * night coming to 1000 with a 10 levy line.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using SdlUtils;
using Xunit;
using static Lordalia.Tests.POS.Pos;
using static Lordalia.Tests.WebRatesAndCharging.WebRatesAndChargingData;

namespace Lordalia.Tests.WebRatesAndCharging
{
    /// <summary>invoices and their issue day, who pays a stay's lines, and the taxes of categories, reservations and quotes.</summary>
    [Collection("Program")]
    public class BillingTests
    {
        public BillingTests()
        {
            Ready();
        }

        [Fact]
        public void InvoiceSavedOnceForItsLinesAndItsIssueDayChanged()
        {
            int lRes = Stay(Room(1), Day(10), Day(12));
            // Charge returns the new transaction lines, and their IDs become the TransIDs to
            // invoice.
            int[] lNights = Charge(lRes).Select(T => (int)T["TransactionID"]).ToArray();
            JToken lSaved = Post("SaveInvoice", kBy, Obj("AccountID", kAcme, "Comments", "W05 stay", "TransIDs", new JArray(lNights)));
            int lInvoice = (int)lSaved["Invoice"]["InvoiceID"];
            // Two nights at 1000, each with a 10 levy, give 2 × 1010 = 2020.
            Assert.Equal(2020m, (decimal)lSaved["Invoice"]["Amount"]);
            // No issue date is sent, so the invoice is dated today.
            Assert.Equal(DateTime.Today, new SdhInvoice(lInvoice).IssueDate);
            // Sending the same lines again finds none left to invoice, so a line can be invoiced
            // only once.
            Assert.Equal("There are no transactions to invoice", (string)Post("SaveInvoice", kBy, Obj("AccountID", kAcme, "TransIDs", new JArray(lNights)))["ErrorMessage"]);

            Assert.True((bool)Post("UpdateInvoiceDate", kBy, Obj("InvoiceID", lInvoice, "NewIssueDate", "2053-04-30")));
            Assert.Equal(new DateTime(2053, 4, 30), new SdhInvoice(lInvoice).IssueDate);
            // Changing the date leaves the comments saved with the invoice as they were.
            Assert.Equal("W05 stay", new SdhInvoice(lInvoice).Comments);
            // An invoice ID that does not exist returns false rather than throwing.
            Assert.False((bool)Post("UpdateInvoiceDate", kBy, Obj("InvoiceID", 599999, "NewIssueDate", "2053-04-30")));
        }

        [Fact]
        public void StaysLinesPassFromTheGuestToAccountsThatPay()
        {
            int lRes = Stay(Room(2), Day(12), Day(14));
            Charge(lRes);
            // pOldAccountID=-1 moves the lines that Charge left without an account. Afterwards
            // every line of the stay must show kAcme in column 5 of the Lines rows.
            string lArgs = "pOldAccountID=-1&pNewAccountID=" + kAcme + "&" + kBy;
            Assert.True((bool)Post("ChangeTransactionResposible", lArgs, Obj("ReservationID", lRes)));
            Assert.All(Lines("ReservationID = " + lRes), L => Assert.Equal(kAcme, L[5]));
            // The move also records kAcme as a bill account of the reservation, exactly once.
            Assert.Single(Db.Rows("SELECT * FROM SxReservationBillAccounts WHERE ReservationID = " + lRes + " AND AccountID = " + kAcme));

            // TransferAccountTransactions moves the same lines on from kAcme to kBeta.
            Assert.True((bool)Post("TransferAccountTransactions", "", Obj("ResID", lRes, "OldAccountID", kAcme, "NewAccountID", kBeta, "ActiveUserID", kClerk)));
            Assert.All(Lines("ReservationID = " + lRes), L => Assert.Equal(kBeta, L[5]));
            // Unlike the false results elsewhere, an unknown target account throws, so its message
            // is checked through ThrowsAny.
            Assert.Contains("Account 599999 does not exist", Assert.ThrowsAny<Exception>(() => Post("TransferAccountTransactions", "", Obj("ResID", lRes, "OldAccountID", kBeta, "NewAccountID", 599999))).Message);

            // The first line is invoiced to kBeta, so the next change has an invoiced line among
            // those it would move.
            int lFirst = (int)Lines("ReservationID = " + lRes)[0][0];
            Post("SaveInvoice", kBy, Obj("AccountID", kBeta, "TransIDs", new JArray(lFirst)));
            // With one of its lines invoiced, the stay's lines no longer change hands and the call
            // returns false.
            Assert.False((bool)Post("ChangeTransactionResposible", "pOldAccountID=" + kBeta + "&pNewAccountID=" + kAcme + "&" + kBy, Obj("ReservationID", lRes)));
        }

        [Fact]
        public void TaxesOfCategoriesReservationsAndQuotesSaved()
        {
            // The meals category gets two taxes. The first becomes the category's TaxID, and both
            // are kept in SxProductTypeTax.
            Assert.True((bool)Post("PutTaxes", "pProductTypeID=" + kMeals, new JArray(kTourism, kVat)));
            Assert.Equal(kTourism, Convert.ToInt32(Scalar("SELECT TaxID FROM SdlProductTypes WHERE ProductTypeID = " + kMeals)));
            Assert.Equal(2, Db.Rows("SELECT * FROM SxProductTypeTax WHERE ProductTypeID = " + kMeals).Count);
            // A shorter list is accepted, so a category's taxes can be replaced.
            Assert.True((bool)Post("PutTaxes", "pProductTypeID=" + kMeals, new JArray(kVat)));
            // A list holding an unknown tax ID is refused.
            Assert.False((bool)Post("PutTaxes", "pProductTypeID=" + kMeals, new JArray(599999)));

            int lRes = Stay(Room(6), Day(14), Day(15));
            Assert.True((bool)Post("SaveReservationTaxes", "pResID=" + lRes + "&pIsGroup=false", new JArray(kTourism)));
            SdlCache.ResetAll();
            // With the reservation, GetTaxInfos gives the reservation's own kTourism. With -1 it
            // gives the kVat the category was left with above.
            Assert.Equal(kTourism, SdhTaxes.GetTaxInfos(kMeals, lRes).Single().mTaxID);
            Assert.Equal(kVat, SdhTaxes.GetTaxInfos(kMeals, -1).Single().mTaxID);
            Assert.False((bool)Post("SaveReservationTaxes", "pResID=599999&pIsGroup=false", new JArray(kTourism)));

            int lQuote = (int)Post("SaveQuote", kBy, Obj("ContactID", kBob, "RateNameID", kRack, "DateArrival", Day(16), "DateDeparture", Day(17), "Adults", 2, "ProductIDs", new JArray(Room(1), Room(2))));
            // Room(3) is not one of the quote's products, so saving taxes for it fails.
            Assert.False((bool)Post("SaveQuoteTaxes", "pQuoteID=" + lQuote + "&pProdID=" + Room(3) + "&pSaveForGroup=false", new JArray(kVat)));
            // With pSaveForGroup=true and product -1, the tax goes to the quote's products, giving
            // one row for each of its two rooms.
            Assert.True((bool)Post("SaveQuoteTaxes", "pQuoteID=" + lQuote + "&pProdID=-1&pSaveForGroup=true", new JArray(kVat)));
            Assert.Equal(2, Db.Rows("SELECT * FROM SxQuoteTaxes WHERE QuoteID = " + lQuote).Count);
        }
    }
}
