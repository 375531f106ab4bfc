/*
 * Drives the web reservations service through Post and checks prices, charges on stays and
 * products, folio postings, splits and moves, card payments and accounting references. Each test
 * builds its own reservation or account with the shared helpers. It asserts the JSON reply and
 * also the rows written, read back through Lines, Dec, Scalar and Db. Being in the Program xUnit
 * collection, the tests run one at a time with the other classes in that collection, so row
 * queries filter by reservation, account or product instead of counting whole tables.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static Lordalia.Tests.POS.Pos;
using static Lordalia.Tests.WebReservations.WebReservationsData;

namespace Lordalia.Tests.WebReservations
{
    /// <summary>prices and charges from the rate table and custom rates; posting, splitting and moving folio lines; the accounting package's IDs.</summary>
    [Collection("Program")]
    public class ChargeTests
    {
        /// <summary>
        /// Builds the body for GetPerPersonPrice and GetPerUnitPrice: terminal DESK, rate kRate,
        /// the product, the day passed through M, the guest counts and a custom rate ID. The
        /// default -1 is what the rate-table-only cases send.
        /// </summary>
        static JObject price(int pProductID, int pDay, int pAdults, int pChild1 = 0, int pCustomRateID = -1)
        {
            return Obj("ActiveTerminalID", "DESK", "RateNameID", kRate, "ProductID", pProductID, "EffectiveDate", M(pDay), "Adults", pAdults, "Child1", pChild1, "CustomRateID", pCustomRateID);
        }

        [Fact]
        public void PricedPerPersonPerUnitAndByACustomRate()
        {
            Ready();
            // Single throws unless the call returns exactly one row, so each price check also
            // asserts one result.
            Func<string, JObject, decimal> lPrice = (A, P) => (decimal)Post(A, "", P).Single()["Amount"];
            // The tax figures asserted in this class keep one ratio, 15/115 of the amount: 39.13
            // on the 300 asserted next, 31.30 on a 240 line and 11.74 on a 90 split.
            Assert.Equal(39.13m, (decimal)Post("GetPerPersonPrice", "", price(kBreakfast, 1, 2, 1)).Single()["Tax1"]);
            Assert.Equal(300m, lPrice("GetPerPersonPrice", price(kBreakfast, 1, 2, 1)));
            Assert.Equal(800m, lPrice("GetPerPersonPrice", price(Room(1), 1, 1)));
            Assert.Equal(1000m, lPrice("GetPerUnitPrice", price(Room(1), 1, 0)));
            // Day 40 gets 0 for the same room and call that gives 1000 on day 1.
            Assert.Equal(0m, lPrice("GetPerUnitPrice", price(Room(1), 40, 0)));

            int lCustom = (int)Post("SaveCustomRates", "", Obj("Description", "Corporate", "ProductID", Room(1), "Unit", 750, "DateFrom", M(0), "DateTo", M(2)));
            // DateFrom after DateTo is refused with -1, and no rate ID comes back.
            Assert.Equal(-1, (int)Post("SaveCustomRates", "", Obj("Unit", 750, "DateFrom", M(2), "DateTo", M(0))));
            Assert.Equal(750m, lPrice("GetPerUnitPrice", price(Room(1), 1, 0, 0, lCustom)));
            // Day 5 lies outside the custom rate's M(0) to M(2) range, so the price falls back to
            // the rate table's 1000.
            Assert.Equal(1000m, lPrice("GetPerUnitPrice", price(Room(1), 5, 0, 0, lCustom)));
        }

        [Fact]
        public void ProductsAndStaysChargedOnceADay()
        {
            int lRes = Reservation(Room(1), Mar(6), Mar(8));
            JObject lBreakfast = Obj("ReservationID", lRes, "ProductID", kBreakfast, "RateNameID", kRate, "DateFrom", M(6), "DateTo", M(8), "Adults", 2, "ActiveUserID", kClerk);
            // M(6) to M(8) yields two daily lines of 240, one per night of the stay, so DateTo is
            // not charged here.
            Assert.Equal(new[] { 240m, 240m }, Post("ChargeProduct", "pActiveTerminalID=DESK", lBreakfast).Select(T => (decimal)T["Amount"]));
            lBreakfast["ProductID"] = -5;
            // An unknown product ID gives an empty list, not an error.
            Assert.Empty(Post("ChargeProduct", "pActiveTerminalID=DESK", lBreakfast));

            string lArgs = "pActiveTerminalID=DESK&" + kBy + "&pCheckTranExist=true&pNoLongStay=false";
            Assert.Equal(2, Post("ChargeReservation", lArgs, Obj("ReservationID", lRes, "RateNameID", kRate)).Count());
            // pCheckTranExist=true makes a repeat call post nothing, because both nights already
            // carry a charge.
            Assert.Empty(Post("ChargeReservation", lArgs, Obj("ReservationID", lRes, "RateNameID", kRate)));

            JObject lMoved = Stay(Room(1), Mar(7), Mar(9));
            lMoved["ReservationID"] = lRes;
            // The stay moved to 7–9 with original arrival 6 yields one new line only, dated Mar(8)
            // and billed to kAcme through pBillingAccountID.
            JToken lNew = Post("ChargeReservationForInvoice", "pActiveTerminalID=DESK&pBillingAccountID=" + kAcme + "&" + kBy + "&pOriginalDateArrival=" + M(6), lMoved).Single();
            Assert.Equal(Mar(8), (DateTime)lNew["DateEffective"]);
            Assert.Equal(kAcme, (int)lNew["AccountID"]);
            // Exactly two room lines must remain after the move. Their column-4 dates, less one
            // day, are the 7th and 8th.
            Assert.Equal(new[] { 7, 8 }, Lines("ReservationID = " + lRes + " AND ProductID = " + Room(1)).Select(L => ((DateTime)L[4]).Day - 1));
        }

        [Fact]
        public void ChargeScreenItemsRepeatDailyAndAnUnknownProductSavesNothing()
        {
            Ready();
            JArray lItems = new JArray(Obj("ProductID", kBreakfast, "Quantity", 2, "UnitPrice", 100, "DateEffective", M(10), "DateTo", M(12)));
            string lTo = "pAccountID=" + kAcme + "&pContactID=-1&pTerminalNo=DESK&" + kBy + "&pRepeatCharges=";
            // With pRepeatCharges=true, one item spanning M(10) to M(12) is saved on each of the
            // three days, 10, 11 and 12. Each line is 2 × 100 = 200, so both the returned ID value
            // and the line count are 3.
            Assert.Equal(3, (int)Post("SaveChargeProductTransactions", lTo + "true", lItems)["ID"]);
            Assert.Equal(3, Lines("AccountID = " + kAcme + " AND ProductID = " + kBreakfast + " AND Amount = 200").Count);
            lItems.Add(Obj("ProductID", -5, "Quantity", 1));
            // One unknown product makes the whole batch fail. The breakfast item, which would have
            // added a fourth 200 line, is not saved either, as the unchanged count of 3 shows.
            Assert.False(Bool("SaveChargeProductTransactions", lTo + "false", lItems));
            Assert.Equal(3, Lines("AccountID = " + kAcme + " AND ProductID = " + kBreakfast + " AND Amount = 200").Count);
        }

        [Fact]
        public void FolioLinesPostedSplitToABillingAccountAndMoved()
        {
            int lRes = Reservation(Room(2), Mar(10), Mar(11));
            string lPost = "pAccountID=-1&pResID=" + lRes + "&pIsCashSale=false&" + kBy;
            JToken lCharge = Post("SaveNewTransaction", lPost + "&pProductID=" + kBreakfast + "&pPaymentID=-1", Obj("Quantity", 2, "Amount", 240));
            Assert.Equal(31.30m, (decimal)lCharge["Tax1"]);
            // Payments come back negative: a 500 payment posts as -500.
            Assert.Equal(-500m, (decimal)Post("SaveNewTransaction", lPost + "&pProductID=-1&pPaymentID=" + kPayment, Obj("Amount", 500))["Amount"]);
            // An unknown reservation makes the call answer with a JSON null instead of a
            // transaction.
            Assert.Equal(JTokenType.Null, Post("SaveNewTransaction", lPost.Replace("pResID=" + lRes, "pResID=299999") + "&pProductID=" + kBreakfast + "&pPaymentID=-1", Obj("Amount", 1)).Type);

            int lID = (int)lCharge["TransactionID"];
            JObject lSplit = Obj("TransactionID", lID, "SplitAmount", 90, "AccountID", kAcme);
            // Splitting to kAcme fails until kAcme is linked to the reservation as a billing
            // account by the insert below.
            Assert.False(Bool("SplitBillingAccountTransactions", kBy, lSplit));
            Db.Execute("INSERT INTO SxReservationBillAccounts (ReservationID, AccountID) VALUES (" + lRes + ", " + kAcme + ")");
            Assert.True(Bool("SplitBillingAccountTransactions", kBy, lSplit));
            lSplit["SplitAmount"] = 150;
            // After 90 is split off, 150 of the 240 remains. Splitting all 150 is refused, so the
            // line is not emptied.
            Assert.False(Bool("SplitBillingAccountTransactions", kBy, lSplit));
            Assert.Equal(new[] { 150m, 90m }, Lines("ReservationID = " + lRes + " AND ProductID = " + kBreakfast).Select(L => (decimal)L[3]));
            Assert.Equal(11.74m, Dec("SELECT Tax1 FROM SdTransactions WHERE AccountID = " + kAcme + " AND ReservationID = " + lRes));

            int lOther = Reservation(Room(3), Mar(10), Mar(11), kBob);
            JObject lMove = Obj("TransactionIDs", new JArray(lID), "ReservationID", lOther, "ContactID", kBob);
            Assert.True(Bool("ReAllocateTransToBillingAccount", "pOrigionalReservationID=" + lRes + "&" + kBy, lMove));
            // The moved line lands on the other reservation, and column 7 keeps the reservation it
            // came from.
            Assert.Equal(lRes, Convert.ToInt32(Lines("ReservationID = " + lOther).Single()[7]));
            lMove["ContactID"] = kAnn;
            // A ContactID other than the one passed to Reservation for the target reservation
            // makes the move fail.
            Assert.False(Bool("ReAllocateTransToBillingAccount", "pOrigionalReservationID=" + lRes + "&" + kBy, lMove));
        }

        [Fact]
        public void InternetCardPaymentRecordedOnceOnTheFolio()
        {
            int lRes = Reservation(Room(4), Mar(20), Mar(21));
            JObject lPaid = Obj("ReservationID", lRes, "Amount", 300, "CardReference", "PAY-210777", "Description", "Website deposit");
            Assert.True(Bool("SaveInternetCCTransaction", "", lPaid));
            // A second post with the same body, and so the same CardReference, is refused, and
            // only one folio line exists.
            Assert.False(Bool("SaveInternetCCTransaction", "", lPaid));
            object[] lLine = Lines("ReservationID = " + lRes).Single();
            Assert.Equal(-300m, (decimal)lLine[3]);
            Assert.Equal(2, Convert.ToInt32(lLine[2]));
        }

        [Fact]
        public void AccountingPackageIDsKeptOnlyForDocumentsOfTheProgram()
        {
            int lRes = Reservation(Room(7), Mar(28), Mar(29));
            int lID = (int)Post("SaveNewTransaction", "pAccountID=-1&pResID=" + lRes + "&pProductID=" + kBreakfast + "&pPaymentID=-1&pIsCashSale=false&" + kBy, Obj("Amount", 120))["TransactionID"];
            JObject lAnswer = Obj("Documents", new JArray(Obj("TransactionID", lID, "AccountingID", "XERO-210")));
            // The first reply text, "SuccessFully Updated", is matched exactly, including its
            // capitals.
            Assert.Equal("SuccessFully Updated", (string)Post("UpdateAccountingData", "", lAnswer));
            lAnswer["Documents"][0]["AccountingID"] = "XERO-210B";
            Post("UpdateAccountingData", "", lAnswer);
            Assert.Equal("XERO-210B", Scalar("SELECT AccountingID FROM SdAccountingReferences WHERE TransactionID = " + lID));
            // Sending a new AccountingID for the same transaction replaces the stored one, and no
            // second reference row is added.
            Assert.Single(Db.Rows("SELECT AccountingID FROM SdAccountingReferences WHERE TransactionID = " + lID));
            lAnswer["Documents"][0]["TransactionID"] = 299999;
            // An unknown TransactionID gets a reply beginning "Document" instead of the success
            // text.
            Assert.StartsWith("Document", (string)Post("UpdateAccountingData", "", lAnswer));
            Assert.Equal("No documents were sent.", (string)Post("UpdateAccountingData", "", new JObject()));
        }
    }
}
