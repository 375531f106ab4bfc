/*
 * Checks the billing actions of MastersAndBilling against the rows Data seeds: the invoices on a
 * reservation, moving an invoice off its account, cancelling lines, refund checks, re-allocation
 * to a debtor, the balance sums and the folio filters. Each test calls Ready first. It then calls
 * an action by name with a query string through Get and casts the token that comes back. The
 * "Program" collection makes xUnit run these tests one at a time, together with the other classes
 * that share the seeded database, several of which change rows.
 */
using System;
using System.Linq;
using Xunit;
using static Lordalia.Tests.POS.Pos;
using static Lordalia.Tests.WebMastersAndBilling.Data;

namespace Lordalia.Tests.WebMastersAndBilling
{
    /// <summary>WEBController.MastersAndBilling's billing: invoices on reservations, commission, cancelling and refunding, re-allocation, balances and the folio tabs.</summary>
    [Collection("Program")]
    public class BillingJobTests
    {
        /// <summary>
        /// Casts an action's result to decimal, so balances compare exactly with literals such as
        /// 800m.
        /// </summary>
        static decimal number(string pAction, string pQuery)
        {
            return (decimal)Get(pAction, pQuery);
        }

        [Fact]
        public void InvoiceOnAccountMovesToTheGuest()
        {
            Ready();
            Assert.Equal(kInvoice, (int)Get("CommissionInvoiced", "pOtherAccID=" + kDebtor + "&pRateNameID=" + kRate + "&pReservationID=" + kAccountStay));
            Assert.Equal(-1, (int)Get("CommissionInvoiced", "pOtherAccID=" + kDebtor + "&pRateNameID=" + kRate + "&pReservationID=" + kStay));
            Assert.True((bool)Get("IsReservationTransactionInvoiced", "pReservationID=" + kAccountStay + "&pGroupReservationFolio=-1&pConfResID=-1"));
            Assert.False((bool)Get("IsReservationTransactionInvoiced", "pReservationID=" + kMember + "&pGroupReservationFolio=" + kGroup + "&pConfResID=-1"));
            // Before the move, the invoice is found only when asked for on account; off account
            // the lookup gives 0.
            Assert.Equal(kInvoice, (int)Get("GetInvoiceIDOnReservation", "pResID=" + kAccountStay + "&pOnAccount=true"));
            Assert.Equal(0, (int)Get("GetInvoiceIDOnReservation", "pResID=" + kAccountStay + "&pOnAccount=false"));

            Assert.True((bool)Get("MoveInvoice", "pInvID=" + kInvoice + "&pActiveUserID=" + kClerk));
            Assert.Equal(kInvoice, (int)Get("GetInvoiceIDOnReservation", "pResID=" + kAccountStay + "&pOnAccount=false"));
            Assert.True(Scalar("SELECT AccountID FROM SdTransactions WHERE TransactionID=1200210") is DBNull);
            Assert.False((bool)Get("MoveInvoice", "pInvID=" + kInvoice + "&pActiveUserID=" + kClerk));
            Assert.Equal(-1, (int)Get("LoadInvoice")["InvoiceID"]);
        }

        [Fact]
        public void TransactionsAreCancelledRefundedAndReAllocated()
        {
            Ready();
            Assert.Equal((int)SdlUtils.Enums.TransactionTypes.EPayment, (int)Get("LoadTransaction", "pTranType=EPayment")["TransactionType"]);
            // With pNotPayments=true only the 300 night of kCancelStay is cancelled, and the -100
            // payment remains as the balance.
            Assert.True((bool)Get("CancelAllTransactions", "pResID=" + kCancelStay + "&pIsGroup=false&pReason=W12+test&pActiveUserID=" + kClerk + "&pNotPayments=true"));
            Assert.Equal(-100m, number("CalculateReservationBalance", "pResID=" + kCancelStay));
            Assert.False((bool)Get("CancelAllTransactions", "pResID=" + kAccountStay + "&pIsGroup=false&pReason=W12+test&pActiveUserID=" + kClerk + "&pNotPayments=false"));

            // The -100 left on kCancelStay is owed back to the guest, not to an account. The group
            // master also stands at 600 - 700 = -100, yet it is expected to need no refund.
            Assert.True((bool)Get("MustRefundReservation", "pResID=" + kCancelStay + "&pForAccount=false"));
            Assert.False((bool)Get("MustRefundReservation", "pResID=" + kCancelStay + "&pForAccount=true"));
            Assert.False((bool)Get("MustRefundReservation", "pResID=" + kGroup + "&pForAccount=false"));

            // Re-allocation is refused to kCompany, which is seeded with IsDebtor 0, and accepted
            // for kDebtor. Afterwards the 150 line of kMoved counts toward the debtor's balance on
            // that stay.
            Assert.False((bool)Get("ReAllocateTransactionToDebtor", "pTransactionID=1200250&pAccountID=" + kCompany + "&pActiveUserID=" + kClerk));
            Assert.True((bool)Get("ReAllocateTransactionToDebtor", "pTransactionID=1200250&pAccountID=" + kDebtor + "&pActiveUserID=" + kClerk));
            Assert.Equal(150m, number("CalculateReservationContactAccountBalance", "pResID=" + kMoved + "&pContactID=-1&pAccountID=" + kDebtor + "&pReturnContactBalance=false"));
        }

        [Fact]
        public void BalancesOfTheReservationTheGroupTheGuestAndTheAccount()
        {
            Ready();
            // kStay sums all its lines: 500 + 400 - 300 + 200 = 800. The group master alone is 600
            // - 700 = -100, while the whole group adds the member's 100 and comes to 0.
            Assert.Equal(800m, number("CalculateReservationBalance", "pResID=" + kStay));
            Assert.Equal(-100m, number("CalculateReservationBalance", "pResID=" + kGroup));
            Assert.Equal(0m, number("CalculateBalanceOnGroup", "pResID=" + kGroup));
            Assert.Equal(200m, number("CalculateReservationContactAccountBalance", "pResID=" + kStay + "&pContactID=" + kGuest + "&pAccountID=-1&pReturnContactBalance=true"));
            Assert.Equal(200m, number("CalculateReservationContactAccountBalance", "pResID=" + kStay + "&pContactID=-1&pAccountID=" + kDebtor + "&pReturnContactBalance=false"));
        }

        [Fact]
        public void FolioTabsSplitTheGuestsFromTheAccount()
        {
            Ready();
            Func<string, string, int[]> lTab = (A, Q) => Get(A, Q).Select(T => (int)T["TransactionID"]).OrderBy(I => I).ToArray();
            // On kStay, kGuest's tab holds his night and payment, kGuest2's tab holds her night,
            // and the on-account tab holds only the debtor's 200 line. Through the group folio,
            // kGuest2 sees the master's night, her own night and the euro payment.
            Assert.Equal(new[] { 1200200, 1200202 }, lTab("GetFilterTransactionArray", "pReservationID=" + kStay + "&pGroupReservationFolio=-1&pIsGuest=true&pContactID=" + kGuest + "&pAccountID=-1"));
            Assert.Equal(new[] { 1200201 }, lTab("GetFilterTransactionArray", "pReservationID=" + kStay + "&pGroupReservationFolio=-1&pIsGuest=true&pContactID=" + kGuest2 + "&pAccountID=-1"));
            Assert.Equal(new[] { 1200203 }, lTab("GetFilterTransactionArray1", "pReservationID=" + kStay + "&pGroupReservationFolio=-1&pInvoiceType=OnAccount&pContactID=" + kGuest + "&pAccountID=" + kDebtor));
            Assert.Equal(new[] { 1200220, 1200221, 1200222 }, lTab("GetFilterTransactionArray", "pReservationID=" + kMember + "&pGroupReservationFolio=" + kGroup + "&pIsGuest=true&pContactID=" + kGuest2 + "&pAccountID=-1"));
        }
    }
}
