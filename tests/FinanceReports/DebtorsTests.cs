/*
 * Checks the debtor-side reports: uninvoiced charges for all folios and for guests, accounts in
 * credit, credits kept by the venue, and deposits taken before arrival. Each test sets up its own
 * contacts, reservations and transactions, then asserts on cells of the sheet a report returns.
 * Totals are checked either against a known amount or against the sum of the listed rows, because
 * other tests leave their own rows in the shared database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorteBex.Debtors;
using TorteBex.Deposits;
using Xunit;

namespace Lordalia.Tests.FinanceReports
{
    [Collection("Program")]
    public class DebtorsTests
    {
        [Fact]
        public void AllUninvoicedTransactionsListsChargesNotOnAnInvoiceWithTheirTotal()
        {
            DateTime lDay = new DateTime(2031, 1, 10);
            int lGuest = Seed.Contact("Una", "Voiced");
            int lRes = Seed.Reservation(lGuest, lDay, lDay.AddDays(2));
            Seed.Transaction(250m, lDay, "Room charge 2031", "ReservationID=" + lRes, "ProductID=1", "Tax1=32.61");
            int lInvoiced = Seed.Transaction(99m, lDay, "Invoiced charge 2031", "ReservationID=" + lRes, "ProductID=1");
            // Linking the second charge to an invoice is what the uninvoiced reports must pick up
            // to leave it out.
            Db.Execute("INSERT INTO SxInvoiceTransaction (InvoiceID, TransactionID, Amount, IsCancelled) VALUES (1, " + lInvoiced + ", 99, 0)");

            List<string[]> lSheet = Xl.Rows(new AllUninvoicedTransactions().AllUninvoicedTransactionsReport(lDay, lDay, true, false, false));
            Assert.Equal("Una Voiced", Xl.Row(lSheet, "Room charge 2031")[5]);
            Assert.Null(Xl.Row(lSheet, "Invoiced charge 2031"));
            // Only the 250 room charge stays uninvoiced, so the total in column 10 is expected to
            // equal it.
            Assert.Equal(250m, Xl.Number(lSheet, "Totals", 10));

            List<string[]> lGuests = Xl.Rows(new GuestUninvoicedTransactions().GuestUninvoicedTransactionsReport(lDay, lDay, true, false, false));
            Assert.Equal(250m, Xl.Number(lGuests, "Room charge 2031", 10));
            // Five years later there are no charges, so the report is expected to return a "No
            // Values Returned" row rather than an empty sheet.
            Assert.NotNull(Xl.Row(Xl.Rows(new AllUninvoicedTransactions().AllUninvoicedTransactionsReport(lDay.AddYears(5), lDay.AddYears(5), true, false, false)), "No Values Returned"));
        }

        [Fact]
        public void DebtorCreditBalanceListsAccountsInCredit()
        {
            int lAccount = Seed.Account("Credit Co 2031", 3);
            Seed.Transaction(-75m, new DateTime(2031, 2, 1), "Overpaid", "AccountID=" + lAccount, "PaymentTypeID=1");

            List<string[]> lSheet = Xl.Rows(new DebtorCreditBalance().DebtorCreditBalanceReport());
            // A payment of -75 against no charges leaves the account at -75, which is what puts it
            // in credit.
            Assert.Equal(-75m, Xl.Number(lSheet, "Credit Co 2031", 2));
            int lHeader = lSheet.FindIndex(r => r[0] == "Folio");
            int lTotal = lSheet.FindIndex(r => r[1] == "Total");
            // Adds column 2 of every row between the "Folio" header and the "Total" row, parsed
            // with the invariant culture so that a decimal point reads the same on any machine.
            // The total is then compared to that sum, because accounts from other tests are listed
            // too.
            decimal lSum = lSheet.Skip(lHeader + 1).Take(lTotal - lHeader - 1).Sum(r => Decimal.Parse(r[2], System.Globalization.CultureInfo.InvariantCulture));
            Assert.Equal(lSum, Xl.Number(lSheet, "Total", 2));
        }

        [Fact]
        public void RetainedCreditsSplitsGuestAndCompanyCredits()
        {
            int lVenueAccount = Seed.Account("Venue House 2031", 1);
            // Makes the new account the venue's own, so that credits kept on it can be told apart
            // from credits kept on a company account.
            Db.Execute("UPDATE SdVenue SET AccountID = " + lVenueAccount);
            int lCompany = Seed.Account("Retained Co 2031", 3);
            int lGuest = Seed.Contact("Rita", "Tained");
            int lSource = Seed.Transaction(-40m, new DateTime(2031, 3, 1), "Guest overpayment", "ContactID=" + lGuest, "PaymentTypeID=1");
            // This credit sits on the venue account but points back at the guest's overpayment,
            // and the report is expected to name the guest from that source transaction.
            Seed.Transaction(-40m, new DateTime(2031, 3, 2), "Guest credit kept", "AccountID=" + lVenueAccount, "ExpenseTypeID=30", "CreditNotePaid=0", "RetainedCreditSource_TransactionID=" + lSource);
            Seed.Transaction(-60m, new DateTime(2031, 3, 3), "Company credit kept", "AccountID=" + lCompany, "ExpenseTypeID=30", "CreditNotePaid=0");

            List<string[]> lSheet = Xl.Rows(new RetainedCredits().GetRetainedCreditsReport());
            // Column 2 is expected to name the guest for a venue-held credit and the company for a
            // credit kept on the company's own account.
            Assert.Equal("Rita Tained", Xl.Row(lSheet, "Guest credit kept")[2]);
            Assert.Equal("Retained Co 2031", Xl.Row(lSheet, "Company credit kept")[2]);
            Assert.Equal(-60m, Xl.Number(lSheet, "Company credit kept", 3));
        }

        [Fact]
        public void DepositsHeldListsPaymentsBeforeArrival()
        {
            DateTime lStart = new DateTime(2031, 4, 1);
            int lGuest = Seed.Contact("Dee", "Posit");
            int lRes = Seed.Reservation(lGuest, lStart.AddDays(20), lStart.AddDays(22));
            Seed.Transaction(500m, lStart.AddDays(3), "Deposit 2031", "ReservationID=" + lRes, "PaymentTypeID=1");
            // This payment falls on day 21, inside the stay from day 20 to day 22, so it is not a
            // deposit held before arrival and must stay off the report.
            Seed.Transaction(80m, lStart.AddDays(21), "Paid in house 2031", "ReservationID=" + lRes, "PaymentTypeID=1");

            List<string[]> lSheet = Xl.Rows(new DepositsHeld().DepositsHeldReport(lStart));
            string[] lRow = Xl.Row(lSheet, "Deposit 2031");
            Assert.Equal(lRes.ToString(), lRow[0]);
            // Column 5 is expected to show the guest as title and surname, without the first name.
            Assert.Equal("Ms Posit", lRow[5]);
            Assert.Equal(500m, Xl.Number(lSheet, "Deposit 2031", 9));
            Assert.Null(Xl.Row(lSheet, "Paid in house 2031"));
        }
    }
}
