using System;
using System.Collections.Generic;
using SdlUtils;
using TorteBex;
using TorteBex.Patron_and_Employee_Accounts;
using TorteBex.Reservations;
using TorteBex.Revenue;
using Xunit;

namespace Lordalia.Tests.Reports2
{
    [Collection("Program")]
    public class AccountsAndRevenueTests
    {
        [Fact]
        public void UninvoicedTransactionsListThePatronAccountsCharges()
        {
            Db.Execute("INSERT INTO SdAccounts (AccountID, Name, AccountTypeID) VALUES (9401, 'Patron Pat', 2)");
            Db.Execute("INSERT INTO SdlProducts (ProductID, Name, Description, IsActive) VALUES (9401, 'Wine', 'Red', 1)");
            Db.Execute("INSERT INTO SdTransactions (TransactionID, AccountID, ProductID, Amount, Tax1, DateEffective, DateCreated, VenueID) SELECT 940101, 9401, 9401, 230, 30, '2034-01-05', '2034-01-05', ISNULL((SELECT MIN(VenueID) FROM SdVenue), 0)");

            List<string[]> lSheet = Sheet.Rows(new UninvoicedTransactionsAccounts().UninvoicedTransactionsAccountsReport(new DateTime(2034, 1, 1), new DateTime(2034, 1, 31), true, false, false));

            string[] lRow = Sheet.Row(lSheet, "Wine - Red");
            Assert.Contains("Patron Pat", lRow);
            Assert.Equal(230m, Sheet.Number(lSheet, "Totals", 10));
        }
    }
}
