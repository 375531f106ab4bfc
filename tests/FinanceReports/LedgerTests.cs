/*
 * Checks the closing-balance reports of a day-end and the refunds report. One reconciliation holds
 * an account charge, a charge for a guest who left before it and a charge for a guest still
 * staying. The debtors report must list the first two and the in-house report only the third. sum
 * adds up the listed balances, because other tests leave their own rows in the shared database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorteBex.Debtors;
using Xunit;

namespace Lordalia.Tests.FinanceReports
{
    [Collection("Program")]
    public class LedgerTests
    {
        [Fact]
        public void ClosingBalancesSplitTheDayEndsDebtorsAndInHouseGuests()
        {
            DateTime lDayEnd = new DateTime(2034, 2, 10, 23, 0, 0);
            Db.Execute("INSERT INTO SdSalesRecon (SalesReconDate, DayEndTotal) VALUES (" + Seed.Sql(lDayEnd) + ", 0)");
            // The new reconciliation's ID is read back as the highest one.
            int lRecon = Convert.ToInt32(Db.Rows("SELECT MAX(SalesReconID) FROM SdSalesRecon")[0][0]);
            int lAccount = Seed.Account("Ledger Co 2034", 3);
            int lGone = Seed.Reservation(Seed.Contact("Gina", "Gone"), lDayEnd.Date.AddDays(-3), lDayEnd.Date.AddDays(-1));
            // This stay spans the day-end while the other ended before it, which is what sorts the
            // guests into the in-house and debtors reports.
            int lStaying = Seed.Reservation(Seed.Contact("Ivan", "Inhouse"), lDayEnd.Date.AddDays(-1), lDayEnd.Date.AddDays(2));
            Seed.Transaction(400m, lDayEnd.Date, "Conference", "AccountID=" + lAccount, "ProductID=1", "SalesReconID=" + lRecon);
            Seed.Transaction(120m, lDayEnd.Date.AddDays(-2), "Room", "ReservationID=" + lGone, "ProductID=1", "SalesReconID=" + lRecon);
            Seed.Transaction(90m, lDayEnd.Date, "Room", "ReservationID=" + lStaying, "ProductID=1", "SalesReconID=" + lRecon);
            // This charge comes after the day-end and is not tied to the reconciliation, so the
            // in-house balance must stay at 90, not 125.
            Seed.Transaction(35m, lDayEnd.Date.AddDays(1), "Room after day-end", "ReservationID=" + lStaying, "ProductID=1");

            List<string[]> lDebtors = Xl.Rows(new DebtorsClosingBalance().DebtorsClosingBalanceReport(lRecon));
            Assert.Equal(400m, Xl.Number(lDebtors, "Ledger Co 2034", 1));
            Assert.Equal(120m, Xl.Number(lDebtors, "Gina Gone (" + lGone + ")", 1));
            Assert.Null(Xl.Row(lDebtors, "Ivan Inhouse (" + lStaying + ")"));
            Assert.Equal(sum(lDebtors, "Total:"), Xl.Number(lDebtors, "Total:", 1));

            List<string[]> lGuests = Xl.Rows(new InHouseClosingBalance().InHouseClosingBalanceReport(lRecon));
            Assert.Equal(90m, Xl.Number(lGuests, "Ivan Inhouse (" + lStaying + ")", 1));
            Assert.Null(Xl.Row(lGuests, "Gina Gone (" + lGone + ")"));

            // The transaction-based report is run for the day-end's date, with the guest's amount
            // in column 2 and the account's in column 6.
            List<string[]> lByTransactions = Xl.Rows(new DebtorsBasedOnTransactions().DebtorsBasedOnTransactionsReport(lDayEnd.Date));
            Assert.Equal(120m, Xl.Number(lByTransactions, "Gina Gone", 2));
            Assert.Equal(400m, Xl.Number(lByTransactions, "Ledger Co 2034", 6));
        }

        [Fact]
        public void RefundsReportListsClosedStaysStillInCredit()
        {
            int lRes = Seed.Reservation(Seed.Contact("Rhea", "Fund"), new DateTime(2034, 7, 1), new DateTime(2034, 7, 3));
            Seed.Transaction(-500m, new DateTime(2034, 6, 1), "Deposit 2034", "ReservationID=" + lRes, "PaymentTypeID=1");
            Seed.Transaction(300m, new DateTime(2034, 7, 1), "Room 2034", "ReservationID=" + lRes, "ProductID=1");
            // Deactivating the reservation closes the stay, which leaves its net credit as money
            // to refund.
            Db.Execute("UPDATE SdReservations SET IsActive = 0 WHERE ReservationID = " + lRes);

            List<string[]> lSheet = Xl.Rows(new RefundsReport().GetRefundsReport(DateTime.Today, DateTime.Today, false, true, false, false, false, true, -1, -1));
            int lHeader = lSheet.FindIndex(r => r[0] == "Ms Rhea Fund-" + lRes);
            Assert.True(lHeader >= 0);
            Assert.Equal(-500m, Xl.Number(lSheet, "Deposit 2034", 1));
            // Four rows below the guest's header, the total is expected to be -500 + 300 = -200.
            Assert.Equal(new[] { "Total", "-200" }, lSheet[lHeader + 4].Take(2).ToArray());
        }

        /// <summary>The sum of the balances listed above the total line.</summary>
        static decimal sum(List<string[]> pRows, string pTotal)
        {
            // The rows between the "Balance" header and the total line are summed, parsed with the
            // invariant culture.
            int lHeader = pRows.FindIndex(r => r[1] == "Balance");
            int lTotal = pRows.FindIndex(r => r[0] == pTotal);
            return pRows.Skip(lHeader + 1).Take(lTotal - lHeader - 1).Sum(r => Decimal.Parse(r[1], System.Globalization.CultureInfo.InvariantCulture));
        }
    }
}
