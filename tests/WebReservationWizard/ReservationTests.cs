/*
 * Exercises the reservation wizard's server actions end to end. Each test builds its data through
 * the helpers of WebReservationWizardData (prices, a wizard reservation, a saved line), posts the
 * action under test with Post, and checks both the reply and the rows it leaves through Db and
 * Scalar queries. Every test works in its own month of 2047, so the prices and reservations one
 * test makes share no nights with another's. The "Program" collection keeps these tests from
 * running in parallel with the rest of that collection, which uses the same database and seeded
 * rows.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static Lordalia.Tests.POS.Pos;
using static Lordalia.Tests.WebReservationWizard.WebReservationWizardData;

namespace Lordalia.Tests.WebReservationWizard
{
    /// <summary>the wizard, a stay's charges and levies, groups, cancellation, the exchange rate, Activitar and gratuities, over HTTP.</summary>
    [Collection("Program")]
    public class ReservationTests
    {
        /// <summary>
        /// Body for the levy-aware actions: a single levy, the seeded kLevy at 1 percent, either
        /// included in the accommodation amount (true) or added on top of it (false).
        /// </summary>
        static JArray levies(bool pInclusive)
        {
            return new JArray(new JObject() { { "LevyID", kLevy }, { "Name", "Tourism levy" }, { "Percentage", 1 }, { "IsInclusive", pInclusive } });
        }

        [Fact]
        public void WizardMakesTheReservationChargesItsNightsAndAddsAGroupMember()
        {
            // Rack prices for all of March are 1010 a night for room 1 and 808 for room 2; the
            // night amounts and the group member's 808 below come from these.
            Prices(kRoom1, new DateTime(2047, 3, 1), 1010);
            Prices(kRoom2, new DateTime(2047, 3, 1), 808);
            // Room 1 is held for the 10th and 11th. The next request asks for the 11th with
            // ProductID -1 and room 1 as master, so the wizard must place it elsewhere: in room 2,
            // whose MasterProductID in the seed is room 1.
            int lRes = Res(kRoom1, "2047-03-10", 2, "Wizard");
            JObject lTaken = Details(-1, "2047-03-11", 1, "Taken");
            Assert.Equal(kRoom2, Convert.ToInt32(Scalar("SELECT ProductID FROM SdReservations WHERE ReservationID=" +
                                                        Post("SaveWizardReservation", "pMasterProductID=" + kRoom1 + "&pActiveTerminalID=W4", lTaken)["ID"])));
            // With departure on the arrival day the stay has zero nights, and the save must be
            // refused with this message.
            lTaken["DateDeparture"] = lTaken["DateArrival"];
            Assert.Equal("The departure must be after the arrival", (string)Post("SaveWizardReservation", "pMasterProductID=" + kRoom1 + "&pActiveTerminalID=W4", lTaken)["MessageText"]);

            // Charges the two nights with the levy inclusive. Each 1010 night splits into 1000 of
            // accommodation and 10 of levy (1010 / 1.01 = 1000), giving the rows night, levy,
            // night, levy in TransactionID order.
            Assert.True((bool)Post("SaveWizardReservationTrans", "pResID=" + lRes + "&pActiveTerminalID=W4", new JObject() { { "ActiveUserID", kAda }, { "Levies", levies(true) } }));
            var lLines = Db.Rows("SELECT ProductID, LevyID, Amount, LevySource_TransactionID, TransactionID FROM SdTransactions WHERE ReservationID=" + lRes + " ORDER BY TransactionID");
            Assert.Equal(new[] { 1000m, 10m, 1000m, 10m }, lLines.Select(L => Convert.ToDecimal(L[2])).ToArray());
            // The first levy row's LevySource_TransactionID must equal the first night's
            // TransactionID, which ties each levy to the night it was taken from.
            Assert.Equal(lLines[0][4], lLines[1][3]);
            // Appending 9 to the ID string gives a different reservation number, for which the
            // action must answer false.
            Assert.False((bool)Post("SaveWizardReservationTrans", "pResID=" + lRes + "9&pActiveTerminalID=W4", new JObject()));

            // The group name is set straight in the table; AddGroupMember is expected to copy it
            // onto the member.
            Db.Execute("UPDATE SdReservations SET GroupName='Wedding w4' WHERE ReservationID=" + lRes);
            JObject lMember = Details(kRoom2, "2047-03-20", 1, "Member");
            lMember["GroupReservationID"] = lRes;
            Assert.True((bool)Post("AddGroupMember", "pActiveTerminalID=W4", lMember));
            // Sums the transactions of reservations grouped under lRes. The expected result is one
            // group row named Wedding w4 whose total is the member's single night at room 2's
            // March price, 808, so adding a member also charges its nights.
            var lMade = Db.Rows("SELECT R.GroupName, SUM(T.Amount) FROM SdReservations R INNER JOIN SdTransactions T ON T.ReservationID=R.ReservationID WHERE R.Group_ReservationID=" + lRes + " GROUP BY R.GroupName");
            Assert.Equal(new object[] { "Wedding w4", 808m }, new object[] { lMade[0][0], Convert.ToDecimal(lMade[0][1]) });
            lMember["GroupReservationID"] = 499999;
            Assert.False((bool)Post("AddGroupMember", "pActiveTerminalID=W4", lMember));
        }

        [Fact]
        public void LevyTransactionsTakeAnInclusiveLevyOutOfTheAmount()
        {
            int lRes = Res(kRoom1, "2047-04-01", 1, "Levy");
            // In the inclusive case, 2020 for two units holds 1 percent of levy. The accommodation
            // becomes 2000 and the levy line is 20 in all, 10 per unit, with TransactionID -1
            // because it is not yet saved.
            JToken lIn = Post("GenerateLevyTransaction1", "pNewAccomAmount=2020&pQty=2&pResID=" + lRes + "&pProductID=" + kRoom1 + "&pEffectiveDate=2047-04-01&pTerminalID=W4", levies(true));
            Assert.Equal(2000m, (decimal)lIn["pNewAccomAmount"]);
            Assert.Equal(new object[] { kLevy, 20m, 10m, -1 }, new object[] { (int)lIn["Trans"][0]["LevyID"], (decimal)lIn["Trans"][0]["Amount"], (decimal)lIn["Trans"][0]["UnitPrice"], (int)lIn["Trans"][0]["TransactionID"] });
            // In the exclusive case the 2000 accommodation stays as it is, and the levy of 20
            // comes on top.
            JToken lOut = Post("GenerateLevyTransaction1", "pNewAccomAmount=2000&pQty=2&pResID=" + lRes + "&pProductID=" + kRoom1 + "&pEffectiveDate=2047-04-01&pTerminalID=W4", levies(false));
            Assert.Equal(new[] { 2000m, 20m }, new[] { (decimal)lOut["pNewAccomAmount"], (decimal)lOut["Trans"][0]["Amount"] });
        }

        [Fact]
        public void LinesAreSavedEditedAndTheCommissionFollows()
        {
            Prices(kRoom1, new DateTime(2047, 5, 1), 1000);
            int lRes = Res(kRoom1, "2047-05-01", 2, "Edit");
            // Charges the two May nights at 1000 each, 2000 in all, with no levies in the body.
            Post("SaveWizardReservationTrans", "pResID=" + lRes + "&pActiveTerminalID=W4", new JObject() { { "ActiveUserID", kAda } });
            // Beer at 2 x 30. The tax of 7.83 expected next is the seeded drinks type's 15 percent
            // VAT taken out of the 60 (60 x 15 / 115 = 7.826, rounded).
            int lBeer = Line(lRes, new JObject() { { "ProductID", kBeer }, { "Quantity", 2 }, { "Amount", 60 }, { "UnitPrice", 30 } });
            Assert.Equal(7.83m, Convert.ToDecimal(Scalar("SELECT Tax1 FROM SdTransactions WHERE TransactionID=" + lBeer)));
            // Saving a line on an unknown reservation surfaces as an exception whose message says
            // it does not exist.
            Assert.Contains("does not exist", Assert.ThrowsAny<Exception>(() => Line(499999, new JObject() { { "ProductID", kBeer }, { "Amount", 30 } })).Message);

            // Two lines in one save: the existing beer raised to 3 x 30, and a new beer marked by
            // TransactionID -1.
            JArray lEdited = new JArray(new JObject() { { "TransactionID", lBeer }, { "ProductID", kBeer }, { "Quantity", 3 }, { "Amount", 90 }, { "UnitPrice", 30 } },
                                        new JObject() { { "TransactionID", -1 }, { "ProductID", kBeer }, { "Quantity", 1 }, { "Amount", 30 } });
            Assert.True((bool)Post("SaveEditedTransactions", "pResID=" + lRes + "&pRateNameID=" + kRack + "&pTerminalNo=W4B&pCommissionRecalc=true&pQuoteID=-1&pQuoteOtherAccID=-1&pActiveUserID=" + kAda, lEdited));
            // Both lines carry the terminal passed in, W4B, so the query counts only the edited
            // line and the new one: 90, then 30.
            Assert.Equal(new[] { 90m, 30m }, Db.Rows("SELECT Amount FROM SdTransactions WHERE TerminalID='W4B' AND ReservationID=" + lRes + " ORDER BY TransactionID").Select(R => Convert.ToDecimal(R[0])).ToArray());
            // With pCommissionRecalc, the agent's uncancelled commission lines (ExpenseTypeID 6)
            // total 10 percent of all charges as a negative amount: 2000 of nights plus 90 and 30
            // of beer is 2120, giving -212.
            Assert.Equal(-212m, Convert.ToDecimal(Scalar("SELECT SUM(Amount) FROM SdTransactions WHERE ExpenseTypeID=6 AND Cancel_TransactionID IS NULL AND AccountID=" + kAgent + " AND ReservationID=" + lRes)));
        }

        [Fact]
        public void CancellationReversesTheStayChargesTheFeeAndTheRefundedBookingIsInvoiced()
        {
            Prices(kRoom1, new DateTime(2047, 6, 1), 800);
            // Two June nights at 800 (1600 in all), then a 500 deposit booked as a negative
            // amount.
            int lRes = Res(kRoom1, "2047-06-10", 2, "Cancel");
            Post("SaveWizardReservationTrans", "pResID=" + lRes + "&pActiveTerminalID=W4", new JObject() { { "ActiveUserID", kAda } });
            Line(lRes, new JObject() { { "PaymentTypeID", 2 }, { "Amount", -500 }, { "Comments", "Deposit" } });
            JObject lCancel = new JObject() { { "ReservationID", lRes }, { "CancellationFee", 200 }, { "FeeProductID", kFee }, { "Reason", "ill" }, { "ActiveUserID", kAda } };
            // Cancelling with a 200 fee must leave uncancelled lines summing to -300, which is the
            // -500 deposit plus the 200 fee once the nights stop counting.
            Assert.True((bool)Post("ProcessCancellation", "", lCancel));
            Assert.Equal(-300m, Convert.ToDecimal(Scalar("SELECT SUM(Amount) FROM SdTransactions WHERE Cancel_TransactionID IS NULL AND ReservationID=" + lRes)));
            // A fee product that does not exist makes the cancellation fail.
            lCancel["FeeProductID"] = 499999;
            Assert.False((bool)Post("ProcessCancellation", "", lCancel));
            // The reservation's lowest TransactionID is its first night; once the reservation is
            // cancelled, editing that night must throw.
            int lNight = Convert.ToInt32(Scalar("SELECT MIN(TransactionID) FROM SdTransactions WHERE ReservationID=" + lRes));
            Assert.Contains("cannot be changed", Assert.ThrowsAny<Exception>(() => Line(lRes, new JObject() { { "TransactionID", lNight }, { "ProductID", kRoom1 }, { "Amount", 1 } })).Message);

            // Finalising the cancellation sets status 5, clears IsActive and records who cancelled
            // and when. A second call on the same reservation must report false.
            Assert.True((bool)Post("SaveCancelledReservation", "pActiveUserID=" + kAda, new JObject() { { "ReservationID", lRes } })["Result"]);
            Assert.Equal(new object[] { 5, false, kAda, true }, Db.Rows("SELECT ReservationStatusID, IsActive, Cancel_UserID, CancelDate IS NOT NULL FROM SdReservations WHERE ReservationID=" + lRes)[0]);
            Assert.False((bool)Post("SaveCancelledReservation", "pActiveUserID=" + kAda, new JObject() { { "ReservationID", lRes } })["Result"]);

            // While the balance is -300 the booking is not zero-balanced, so no invoice is made
            // and -1 comes back.
            Assert.Equal(-1, (int)Post("InvoiceRefundedZeroBalancedBooking", "pActiveUserID=" + kAda, new JObject() { { "ReservationID", lRes } }));
            // An expense type flagged ShowRefund, used to pay the 300 back and bring the balance
            // to zero.
            Db.Execute("INSERT INTO SdlExpenseTypes (ExpenseTypeID, Name, Description, ShowRefund, IsActive) VALUES (400070, 'Refund w4', 'Refund', 1, 1)");
            Line(lRes, new JObject() { { "ExpenseTypeID", 400070 }, { "Amount", 300 } });
            // With the balance at zero, an invoice to the agent is made and is expected to hold
            // three transactions.
            int lInvoice = (int)Post("InvoiceRefundedZeroBalancedBooking", "pActiveUserID=" + kAda + "&pAccID=" + kAgent, new JObject() { { "ReservationID", lRes } });
            Assert.Equal(3, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM SxInvoiceTransaction WHERE InvoiceID=" + lInvoice)));
        }

        [Fact]
        public void ExchangeRateIsSetForTheWholeGroup()
        {
            // Only room 2 is priced for July, at 1000, and the member on room 2 is charged that
            // night when it is added to the group.
            Prices(kRoom2, new DateTime(2047, 7, 1), 1000);
            int lGroup = Res(kRoom1, "2047-07-01", 1, "Forex");
            JObject lMember = Details(kRoom2, "2047-07-01", 1, "Forex2");
            lMember["GroupReservationID"] = lGroup;
            Post("AddGroupMember", "pActiveTerminalID=W4", lMember);
            // Sets a rate of 20 for the whole group in currency 978, so the member's 1000 night
            // gets a ForexAmount of 1000 / 20 = 50.
            JToken lSet = Post("UpdateReservationExchangeRate", "pWholeGroup=true&pExchangeRate=20&pActiveUserID=" + kAda, new JObject() { { "ReservationID", lGroup }, { "CurrencyNumber", 978 } });
            Assert.True((bool)lSet["Saved"]);
            Assert.Equal(50m, Convert.ToDecimal(Scalar("SELECT T.ForexAmount FROM SdTransactions T INNER JOIN SdReservations R ON R.ReservationID=T.ReservationID WHERE R.Group_ReservationID=" + lGroup)));
            // A rate of zero is refused, and Saved comes back false.
            Assert.False((bool)Post("UpdateReservationExchangeRate", "pWholeGroup=false&pExchangeRate=0&pActiveUserID=" + kAda, new JObject() { { "ReservationID", lGroup }, { "CurrencyNumber", 978 } })["Saved"]);
        }

        [Fact]
        public void ActivitarBookingIsChargedOnceAndListedForTheGroup()
        {
            int lRes = Res(kRoom2, "2047-08-01", 1, "Activity");
            // The booking token identifies the Activitar booking. Posting the same body twice must
            // charge it only the first time.
            JObject lBooking = new JObject() { { "ReservationID", lRes }, { "BookingToken", "W4-ACT-1" }, { "ActivityName", "Quads" }, { "ActivityDate", "2047-08-01T09:00:00" }, { "Quantity", 2 }, { "Amount", 900 }, { "ProductID", kQuad } };
            Assert.True((bool)Post("SaveActivitarBookedActivity", "pActiveUserID=" + kAda, lBooking));
            Assert.False((bool)Post("SaveActivitarBookedActivity", "pActiveUserID=" + kAda, lBooking));
            // Listing with pIsGroup=true for this reservation must return exactly one transaction,
            // carrying the token and the 900.
            JToken lListed = Assert.Single(Post("GetActivitarTransactions", "pReservationID=" + lRes + "&pIsGroup=true", null));
            Assert.Equal(new object[] { "W4-ACT-1", 900m }, new object[] { (string)lListed["ActivitarBookingToken"], (decimal)lListed["Amount"] });
        }

        [Fact]
        public void GratuitiesArePaidOutOnce()
        {
            int lRes = Res(kRoom2, "2047-09-01", 1, "Tips");
            // A tip of 50 for the clerk is written straight into SdTransactions with a fixed ID,
            // as expense type 26.
            Db.Execute("INSERT INTO SdTransactions (TransactionID, ReservationID, ExpenseTypeID, Amount, Tip_UserID, Quantity, IsCashSale, IsExpense) VALUES (400500, " + lRes + ", 26, 50, " + kClerk + ", 1, 0, 1)");
            // Paying out the same tip twice: the first call succeeds, the second must return
            // false, and the payer recorded stays kAda.
            Assert.True((bool)Post("MarkTipsPaid", "pActiveUserID=" + kAda, new JArray(400500)));
            Assert.False((bool)Post("MarkTipsPaid", "pActiveUserID=" + kAda, new JArray(400500)));
            Assert.Equal(kAda, Convert.ToInt32(Scalar("SELECT TipPaid_UserID FROM SdTransactions WHERE TransactionID=400500")));
        }
    }
}
