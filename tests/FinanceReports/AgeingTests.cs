/*
 * Seeds debtor accounts whose transactions sit at set distances before a fixed as-at date. It then
 * checks that the patron, staff and credit-balance reports age or list them. The account type ID
 * passed to Seed.Account decides which report shows an account; StaffAccountsAgeWhatStaffOwe
 * checks that the patron report leaves a staff account out.
 */
using System;
using System.Collections.Generic;
using TorteBex;
using TorteBex.Debtors;
using Xunit;

namespace Lordalia.Tests.FinanceReports
{
    [Collection("Program")]
    public class AgeingTests
    {
        /// <summary>
        /// Every seeded transaction is placed relative to this as-at date.
        /// </summary>
        static readonly DateTime mAsAt = new DateTime(2033, 3, 31);

        /// <summary>An account of the type owing 100 from 45 days back and 50 from 2 days back.</summary>
        static string debtor(string pName, int pAccountTypeID)
        {
            int lAccount = Seed.Account(pName, pAccountTypeID);
            Seed.Transaction(100m, mAsAt.AddDays(-45), "Dinner", "AccountID=" + lAccount, "ProductID=1");
            Seed.Transaction(50m, mAsAt.AddDays(-2), "Bar", "AccountID=" + lAccount, "ProductID=1");
            return pName;
        }

        static void assertAged(Report pReport, string pName)
        {
            string[] lRow = Xl.Row(Xl.Rows(pReport), pName);
            // Columns 1 to 4 hold the older age buckets. The 100 from 45 days back lands in column
            // 4 only, while the 50 from 2 days back and the 150 total appear elsewhere in the row.
            Assert.Equal(new[] { "0", "0", "0", "100" }, new[] { lRow[1], lRow[2], lRow[3], lRow[4] });
            Assert.Contains("50", lRow);
            Assert.Contains("150", lRow);
        }

        [Fact]
        public void PatronAccountsAgeWhatPatronsOwe()
        {
            string lName = debtor("Patron 2033", 2);
            assertAged(new PatronAccounts().PatronAccountsReport(mAsAt), lName);
            assertAged(new PatronAccountsCustom().PatronAccountsCustomReport(mAsAt), lName);
            // Ten years before the as-at date both transactions lie in the future, so the account
            // is not listed and Xl.Row returns null.
            Assert.Null(Xl.Row(Xl.Rows(new PatronAccounts().PatronAccountsReport(mAsAt.AddYears(-10))), lName));
        }

        [Fact]
        public void StaffAccountsAgeWhatStaffOwe()
        {
            string lName = debtor("Staff 2033", 7);
            assertAged(new StaffAccounts().StaffAccountsReport(mAsAt), lName);
            assertAged(new StaffAccountsCustom().StaffAccountsCustomReport(mAsAt), lName);
            Assert.Null(Xl.Row(Xl.Rows(new PatronAccounts().PatronAccountsReport(mAsAt)), lName));
        }

        [Fact]
        public void CreditBalancesListsDebtorsInCredit()
        {
            int lAccount = Seed.Account("Credit 2033", 3);
            Seed.Transaction(-80m, mAsAt.AddDays(-100), "Prepaid", "AccountID=" + lAccount, "PaymentTypeID=1");
            string[] lRow = Xl.Row(Xl.Rows(new CreditBalances().CreditBalancesReport(mAsAt)), "Credit 2033");
            // A single credit of 80 from 100 days back shows as -80 in column 2 and again in
            // column 6.
            Assert.Equal("-80", lRow[2]);
            Assert.Contains("-80", lRow[6]);
        }
    }
}
