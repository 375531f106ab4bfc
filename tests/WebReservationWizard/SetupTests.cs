/*
 * Covers the setup side of the wizard's server: quotes and their commission, user checks, rate
 * calculation and copying, account rates, invoice allocation, modifier rules, budgets and room
 * status. Each test has Seed run, directly or through a helper, so the fixed users, tax, products,
 * rates and agent exist. It then posts an action with Post and reads the result back with Scalar
 * or Db. The ID 499999 is never seeded and is used to reach each action's failure answer, while
 * 400300 and 400400 are IDs the tests pick for their own quote and invoice.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static Lordalia.Tests.POS.Pos;
using static Lordalia.Tests.WebReservationWizard.WebReservationWizardData;

namespace Lordalia.Tests.WebReservationWizard
{
    /// <summary>quotes and commission, users, rates, invoices, modifier rules, budgets and housekeeping, over HTTP.</summary>
    [Collection("Program")]
    public class SetupTests
    {
        [Fact]
        public void QuoteLinesAreAddedAndDeletedAndEarnTheAgentCommissionAndItsTax()
        {
            Seed();
            // The value passed as pResID becomes the quote the line belongs to, since 400300 is
            // later looked up as QuoteID. Three room nights for 3030 and ten beers for 300 go onto
            // it.
            Assert.True((bool)Post("InsertTransactionToQuote", "pDateCreated=2047-02-01&pAccountID=" + kAgent + "&pResID=400300&pActiveUserID=" + kAda,
                                   new JObject() { { "ProductID", kRoom1 }, { "Quantity", 3 }, { "Amount", 3030 }, { "DateEffective", "2047-03-20" } }));
            Assert.True((bool)Post("InsertTransactionToQuote", "pDateCreated=2047-02-01&pAccountID=" + kAgent + "&pResID=400300&pActiveUserID=" + kAda,
                                   new JObject() { { "ProductID", kBeer }, { "Quantity", 10 }, { "Amount", 300 } }));
            // With pResID -1 there is no quote to add to, so the insert is refused.
            Assert.False((bool)Post("InsertTransactionToQuote", "pDateCreated=2047-02-01&pAccountID=" + kAgent + "&pResID=-1&pActiveUserID=" + kAda, new JObject() { { "ProductID", kBeer } }));
            JObject lRes = new JObject() { { "ReservationID", -1 }, { "AgentAccountID", kAgent }, { "RateNameID", kRack } };
            // For an unsaved reservation (ID -1) booked by the agent at rack, commission on the
            // quote is the agent's 10 percent of 3030 + 300 = 3330, that is 333.
            Assert.Equal(333m, (decimal)Post("SetCommissionValues", "pQuoteID=400300", lRes));
            // Tax on commission uses the venue's DefaultTaxID, set to the 15 percent VAT only for
            // this check. Here the tax is added on top rather than taken out: 303 x 0.15 = 45.45.
            VenueSetting("DefaultTaxID", kTax, () => Assert.Equal(45.45m, (decimal)Post("GetQuoteCommissionTaxAmount", "pAmount=303", lRes)));
            int lBeerLine = Convert.ToInt32(Scalar("SELECT TransactionID FROM SdTransactions WHERE QuoteID=400300 AND ProductID=" + kBeer));
            // Deleting the beer line works once; a second delete of the same ID returns false.
            Assert.True((bool)Post("DeleteQuoteTransaction", "", new JArray(lBeerLine)));
            Assert.False((bool)Post("DeleteQuoteTransaction", "", new JArray(lBeerLine)));
        }

        [Fact]
        public void UserAcceptsTheTermsAndNamesAndPasswordsAreCheckedAgainstTheOthers()
        {
            Seed();
            // Acceptance is stored in TCsAccepted, and an unknown user ID returns false.
            Assert.True((bool)Post("UserAcceptedTerms", "pUserID=" + kClerk, null));
            Assert.Equal(true, Scalar("SELECT TCsAccepted FROM SdUsers WHERE UserID=" + kClerk));
            Assert.False((bool)Post("UserAcceptedTerms", "pUserID=499999", null));
            // The clerk asking for W4ADA clashes with kAda's w4ada, so name matching ignores case.
            // kAda asking for its own name is no clash, because the user's own row is left out.
            Assert.True((bool)Post("UsernameExists", "", new JObject() { { "pUserID", kClerk }, { "pUserName", "W4ADA" } }));
            Assert.False((bool)Post("UsernameExists", "", new JObject() { { "pUserID", kAda }, { "pUserName", "w4ada" } }));
            // Passwords are checked the same way: kAda's password counts as taken for the clerk
            // but not for kAda itself.
            Assert.True((bool)Post("PasswordExists", "", new JObject() { { "pUserID", kClerk }, { "pPassword", "w4secret" } }));
            Assert.False((bool)Post("PasswordExists", "", new JObject() { { "pUserID", kAda }, { "pPassword", "w4secret" } }));
        }

        [Fact]
        public void RatesAreCalculatedDerivedCopiedAndGivenToAnAccount()
        {
            // Rack prices for October at 1010 are the source for the derived and copied rates
            // below.
            Prices(kRoom1, new DateTime(2047, 10, 1), 1010);
            // An unknown rate name makes the save of calculated rates fail.
            Assert.False((bool)Post("SaveCalculateAllRatesData", "pRateNameID=499999&pActiveUserID=" + kAda, new JArray(new JObject() { { "ProductID", kRoom1 } })));
            // Member derives from rack at ParentPercentage 90. So 31 daily rack values of 1010
            // come back as 31 member values of 1010 x 0.9 = 909, under the member's rate ID.
            JToken lChild = Post("GetRateValsFromParent", "pChildRateNameID=" + kMember, new JObject() { { "mProductID", kRoom1 }, { "mRateNameID", kRack }, { "mUnit", new JArray(Enumerable.Repeat(1010, 31)) } });
            Assert.Equal(new object[] { kMember, 31, 909m }, new object[] { (int)lChild["mRateNameID"], lChild["mUnit"].Count(), (decimal)lChild["mUnit"][30] });
            // Rack has no parent rate, so asking to derive its values throws with a message
            // containing "not worked out".
            Assert.Contains("not worked out", Assert.ThrowsAny<Exception>(() => Post("GetRateValsFromParent", "pChildRateNameID=" + kRack, new JObject())).Message);

            // Shared part of the copy requests: two months from November, keeping the day pattern,
            // for rack accommodation.
            string lCopy = "pStartDate=2047-11-01&pMonths=2&pRetainPattern=true&pRateNameID=" + kRack + "&pIsAccom=true&pActiveUserID=" + kAda;
            // Copying October forward fills November and December, 30 + 31 = 61 days, with 1010.
            Assert.True((bool)Post("CopyToOtherMonths", "pFromDate=2047-10-01&" + lCopy, null)["Result"]);
            Assert.Equal(61, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM SdRateValues WHERE Unit=1010 AND RateNameID=" + kRack + " AND ProductID=" + kRoom1 + " AND RateDate>='2047-11-01' AND RateDate<'2048-01-01'")));
            // A source month with no rates makes the copy report false.
            Assert.False((bool)Post("CopyToOtherMonths", "pFromDate=2046-01-01&" + lCopy, null)["Result"]);
            // Copying October onto itself without the pattern still succeeds and leaves October's
            // 31 days at 1010.
            Assert.True((bool)Post("CopyToOtherMonths", "pFromDate=2047-10-01&pStartDate=2047-10-01&pMonths=2&pRetainPattern=false&pRateNameID=" + kRack + "&pIsAccom=true&pActiveUserID=" + kAda, null)["Result"]);
            Assert.Equal(31, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM SdRateValues WHERE Unit=1010 AND RateNameID=" + kRack + " AND ProductID=" + kRoom1 + " AND RateDate>='2047-10-01' AND RateDate<'2047-11-01'")));

            // Two commission rates for the agent. The rack entry already exists from the seed; the
            // member entry is new and is checked at 5.
            JObject lRates = new JObject() { { "AccountID", kAgent }, { "Rates", new JArray(new JObject() { { "RateNameID", kRack }, { "CommPerc", 10 } }, new JObject() { { "RateNameID", kMember }, { "CommPerc", 5 } }) } };
            Assert.True((bool)Post("SaveAccountRates", "pActiveUserID=" + kAda, lRates));
            Assert.Equal(5m, Convert.ToDecimal(Scalar("SELECT CommPerc FROM SxAccountRates WHERE AccountID=" + kAgent + " AND RateNameID=" + kMember)));
            // With one unknown rate name in the list, the whole save returns false.
            lRates["Rates"][0]["RateNameID"] = 499999;
            Assert.False((bool)Post("SaveAccountRates", "pActiveUserID=" + kAda, lRates));
        }

        [Fact]
        public void PaymentIsAllocatedToAnInvoiceWhoseLinesAreThenReAllocated()
        {
            int lRes = Res(kRoom2, "2047-12-01", 1, "Invoice");
            // Two beer lines, 90 and 30, and a payment of 100 entered as -100.
            int lBeer = Line(lRes, new JObject() { { "ProductID", kBeer }, { "Quantity", 3 }, { "Amount", 90 } });
            int lMore = Line(lRes, new JObject() { { "ProductID", kBeer }, { "Quantity", 1 }, { "Amount", 30 } });
            int lPaid = Line(lRes, new JObject() { { "PaymentTypeID", 2 }, { "Amount", -100 } });
            // Invoice 400400 for 90 is made by hand and linked to the 90 beer line from both
            // sides: the link table and the transaction's InvoiceID.
            Db.Execute("INSERT INTO SdInvoices (InvoiceID, AccountID, Amount, IsCancelled, DateCreated) VALUES (400400, " + kAgent + ", 90, 0, '2047-12-02')");
            Db.Execute("INSERT INTO SxInvoiceTransaction (InvoiceID, TransactionID, IsCancelled) VALUES (400400, " + lBeer + ", 0)");
            Db.Execute("UPDATE SdTransactions SET InvoiceID=400400 WHERE TransactionID=" + lBeer);
            Func<decimal, JObject> lAllocate = A => new JObject() { { "PaymentTransactionID", lPaid }, { "Invoices", new JArray(new JObject() { { "InvoiceID", 400400 }, { "Amount", A } }) } };
            // Allocating 95 against an invoice that owes 90 is refused with a message naming the
            // 90.00 owed.
            Assert.Contains("owes 90.00", (string)Post("AllocatePaymentToInvoices", "pActiveUserID=" + kAda, lAllocate(95))["MessageText"]);
            // Allocating exactly 90 succeeds, after which a further 5 to the same invoice is
            // refused.
            Assert.True((bool)Post("AllocatePaymentToInvoices", "pActiveUserID=" + kAda, lAllocate(90))["Result"]);
            Assert.False((bool)Post("AllocatePaymentToInvoices", "pActiveUserID=" + kAda, lAllocate(5))["Result"]);

            // Re-allocating with only the 30 line leaves the invoice holding that line and the
            // allocated payment. The 90 line is taken off, and the invoice amount drops to 30.
            JToken lInvoice = Post("ReAllocateInvoiceTransactions", "pActiveUserID=" + kAda, new JObject() { { "InvoiceID", 400400 }, { "Transactions", new JArray(new JObject() { { "TransactionID", lMore } }) } });
            Assert.Equal(new[] { lMore, lPaid }, lInvoice["Transactions"].Select(T => (int)T["TransactionID"]).OrderBy(I => I).ToArray());
            Assert.Equal(30m, Convert.ToDecimal(Scalar("SELECT Amount FROM SdInvoices WHERE InvoiceID=400400")));
            // An unknown invoice ID makes the action throw instead of answering false.
            Assert.ThrowsAny<Exception>(() => Post("ReAllocateInvoiceTransactions", "pActiveUserID=" + kAda, new JObject() { { "InvoiceID", 499999 } }));
        }

        [Fact]
        public void ModifierRuleBudgetsAndRoomStatusAreSaved()
        {
            Seed();
            // ModifierRuleID 1 with a weekday pattern and a 16:00 to 18:00 window; the reply gives
            // the ID under which the rule is active.
            JObject lRule = new JObject() { { "ModifierRuleID", 1 }, { "ProductID", kBeer }, { "WeekDays", "1,1,1,1,1,0,0" }, { "ValueFrom", "16:00" }, { "ValueTo", "18:00" }, { "ReplaceValueY", 20 }, { "IsActive", true } };
            int lSaved = (int)Post("SaveModifierRule", "pActiveUserID=" + kAda, lRule)["ActiveRuleID"];
            // Checking the same rule finds the one just saved and returns its ID.
            Assert.Equal(lSaved, (int)Post("CheckModifierRuleExist", "", lRule)["ID"]);
            // Giving the rule its own saved ID as ModifierRuleLinkID makes the check skip that
            // rule, so no clash is reported.
            lRule["ModifierRuleLinkID"] = lSaved;
            Assert.False((bool)Post("CheckModifierRuleExist", "", lRule)["Result"]);
            // An unknown product makes the save fail with ActiveRuleID -1.
            lRule["ProductID"] = 499999;
            Assert.Equal(-1, (int)Post("SaveModifierRule", "pActiveUserID=" + kAda, lRule)["ActiveRuleID"]);

            Func<int, decimal, JArray> lBudget = (M, A) => new JArray(new JObject() { { "POSRevenueID", 400080 }, { "BudgetYear", 2047 }, { "BudgetMonth", M }, { "Amount", A } });
            // Saving March twice replaces the first amount, so the revenue line's total is 52000,
            // not 102000.
            Assert.True((bool)Post("SaveAllBudgets", "pActiveUserID=" + kAda, lBudget(3, 50000)));
            Assert.True((bool)Post("SaveAllBudgets", "pActiveUserID=" + kAda, lBudget(3, 52000)));
            // Month 13 is out of range and is refused.
            Assert.False((bool)Post("SaveAllBudgets", "pActiveUserID=" + kAda, lBudget(13, 1)));
            Assert.Equal(52000m, Convert.ToDecimal(Scalar("SELECT SUM(Amount) FROM SdBudgets WHERE POSRevenueID=400080")));

            // Housekeeping status 2 is written to the room's ProductStatusID; the beer is not a
            // room and is refused.
            Assert.True((bool)Post("UpdateHousekeepingProductStatus", "pProductStatusID=2&pUserID=" + kAda, new JObject() { { "ProductID", kRoom1 } }));
            Assert.Equal(2, Convert.ToInt32(Scalar("SELECT ProductStatusID FROM SdlProducts WHERE ProductID=" + kRoom1)));
            Assert.False((bool)Post("UpdateHousekeepingProductStatus", "pProductStatusID=2&pUserID=" + kAda, new JObject() { { "ProductID", kBeer } }));
        }
    }
}
