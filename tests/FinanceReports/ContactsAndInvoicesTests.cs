/*
 * Checks two reports against rows set up in the shared database: the contacts report filtered on
 * arrival, and the audit trails of active and cancelled invoices. Each test sets up its own guest,
 * transactions or invoices on a fixed day of its own, runs the report for that day and asserts on
 * cells of the sheet it returns. A second run for a period with no data checks that the seeded
 * rows are left out.
 */
using System;
using System.Collections.Generic;
using TorteBex.Contact_And_Accounts;
using TorteBex.Invoices;
using Xunit;

namespace Lordalia.Tests.FinanceReports
{
    /// <summary>
    /// Tests in the same xUnit collection never run in parallel, which matters here because every
    /// class in it writes to one shared database.
    /// </summary>
    [Collection("Program")]
    public class ContactsAndInvoicesTests
    {
        [Fact]
        public void ContactsReportListsGuestsArrivingInThePeriodWithTheirVisits()
        {
            DateTime lDay = new DateTime(2031, 5, 5);
            int lGuest = Seed.Contact("Connie", "Tact");
            Seed.Reservation(lGuest, lDay, lDay.AddDays(1));
            // The second stay falls thirty days after the one-day period, yet the test still
            // expects a "2" in the guest's row, the visit count the test name refers to.
            Seed.Reservation(lGuest, lDay.AddDays(30), lDay.AddDays(31));

            Contacts.ContactReportModel lParams = new Contacts.ContactReportModel() { ArrivalRadioButton = true };
            List<string[]> lSheet = Xl.Rows(new Contacts().GetContactsReport(lDay, lDay, lParams));
            string[] lRow = Xl.Row(lSheet, "Connie");
            Assert.Equal("Tact", lRow[3]);
            Assert.Contains("2", lRow);
            // Three years later the guest has no arrival, so the report must return no row for
            // that first name.
            Assert.Null(Xl.Row(Xl.Rows(new Contacts().GetContactsReport(lDay.AddYears(3), lDay.AddYears(3), lParams)), "Connie"));
        }

        [Fact]
        public void AuditTrailsListEachInvoiceWithItsLinesAndTotal()
        {
            DateTime lDay = new DateTime(2031, 6, 6);
            int lLine1 = Seed.Transaction(100m, lDay, "Dinner 2031", "ProductID=1");
            int lLine2 = Seed.Transaction(20m, lDay, "Wine 2031", "ProductID=1");
            int lLine3 = Seed.Transaction(55m, lDay, "Spa 2031", "ProductID=1");
            // Invoice 9101 stays active, while 9102 is cancelled with a date and a reason; its
            // link row below also carries IsCancelled = 1, so each report sees a consistent
            // cancellation.
            Db.Execute("INSERT INTO SdInvoices (InvoiceID, Comments, DateCreated, IssueDate, IsCancelled) VALUES (9101, 'Inv A', " + Seed.Sql(lDay) + ", " + Seed.Sql(lDay) + ", 0)");
            Db.Execute("INSERT INTO SdInvoices (InvoiceID, Comments, DateCreated, IssueDate, IsCancelled, CancelDate, CancelReason) VALUES (9102, 'Inv B', " + Seed.Sql(lDay) + ", " + Seed.Sql(lDay) + ", 1, " + Seed.Sql(lDay) + ", 'Wrong guest')");
            Db.Execute("INSERT INTO SxInvoiceTransaction (InvoiceID, TransactionID, Amount, IsCancelled) VALUES (9101, " + lLine1 + ", 100, 0), (9101, " + lLine2 + ", 20, 0), (9102, " + lLine3 + ", 55, 1)");

            List<string[]> lActive = Xl.Rows(new TrialForInvoices().GetTrailForInvoicesReport(lDay, lDay, 0));
            Assert.Equal(20m, Xl.Number(lActive, "Wine 2031", 1));
            // The total of 120 is 100 + 20 from the two lines on the active invoice; the 55 on the
            // cancelled invoice must not be counted in it.
            Assert.Equal(120m, Xl.Number(lActive, "Total", 1));
            Assert.Null(Xl.Row(lActive, "Spa 2031"));

            List<string[]> lCancelled = Xl.Rows(new TrialForCancelledInvoices().GetTrailForCancelledInvoicesReport(lDay, lDay, 0));
            Assert.Equal(55m, Xl.Number(lCancelled, "Spa 2031", 1));
            Assert.Null(Xl.Row(lCancelled, "Dinner 2031"));
        }
    }
}
