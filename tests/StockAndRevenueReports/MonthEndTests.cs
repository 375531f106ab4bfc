/*
 * Seeds month ends in SdlMonthEnds, with transactions tied to them by MonthEndID. It then checks
 * the cash-flow summary, the month-end balance report, an export zip, the debtors movement report
 * and ViewSelected. Each test uses its own month-end ID (9101, 9103 to 9105) and its own month,
 * and every asserted figure is a sum of the seeded amounts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using SdlUtils;
using TorteBex;
using TorteBex.Month_End;
using Xunit;

namespace Lordalia.Tests.StockAndRevenueReports
{
    [Collection("Program")]
    public class MonthEndTests
    {
        [Fact]
        public void CashflowSummaryTotalsPaymentsDepositsAndRefunds()
        {
            Db.Execute("INSERT INTO SdlMonthEnds (MonthEndID, MonthEndDate, OpenBalance) VALUES (9101, '2031-01-31', 0)");
            Db.Execute("INSERT INTO SdlExpenseTypes (ExpenseTypeID, Name, Description, IsActive, ShowRefund) VALUES (9101, 'Refund', 'Refund', 1, 1)");
            Db.Execute("INSERT INTO SdTransactions (TransactionID, MonthEndID, PaymentTypeID, Amount, DateEffective) VALUES (910101, 9101, 1, 500, '2031-01-10')");
            // This payment is dated 15 February, after the 31 January month end, and is linked to
            // a reservation. It counts in the total of 500 + 200 = 700 and, being future dated,
            // also as a 200 deposit.
            Db.Execute("INSERT INTO SdTransactions (TransactionID, MonthEndID, PaymentTypeID, ReservationID, Amount, DateEffective) VALUES (910102, 9101, 1, 7, 200, '2031-02-15')");
            // Expense type 9101 has ShowRefund set, and this -50 is expected as refunds paid; 700
            // − 50 = 650 is the bank total.
            Db.Execute("INSERT INTO SdTransactions (TransactionID, MonthEndID, ExpenseTypeID, Amount, DateEffective) VALUES (910103, 9101, 9101, -50, '2031-01-12')");

            List<string[]> lSheet = Sheet.Rows(new MonthEndCashflowSummary().GetMonthEndCashflowSummaryReport(9101));

            Assert.Equal(700m, Sheet.Number(lSheet, "Total payments received", 1));
            Assert.Equal(200m, Sheet.Number(lSheet, "Future dated deposits received", 1));
            Assert.Equal(-50m, Sheet.Number(lSheet, "Refunds paid", 1));
            Assert.Equal(650m, Sheet.Number(lSheet, "Total as reflected in the bank", 1));
        }

        [Fact]
        public void MonthEndBalanceAddsTheFoliosToTheOpeningBalance()
        {
            // The opening balance is 1000, for a month end at the last second of 31 March 2032.
            Db.Execute("INSERT INTO SdlMonthEnds (MonthEndID, MonthEndDate, OpenBalance) VALUES (9103, '2032-03-31 23:59:59', 1000)");
            Db.Execute("INSERT INTO SdContacts (ContactID, Firstname, Lastname) VALUES (9103, 'Ann', 'Smith')");
            Db.Execute("INSERT INTO SdReservations (ReservationID, ContactID, DateArrival, DateDepart, IsActive) VALUES (9103, 9103, '2032-03-01', '2032-03-03', 1)");
            // Folio 9103 nets 300 − 100 = 200. The third row has no reservation and is expected as
            // a casual sale of 50.
            Db.Execute("INSERT INTO SdTransactions (TransactionID, MonthEndID, ReservationID, ProductID, Amount) VALUES (910301, 9103, 9103, 1, 300)");
            Db.Execute("INSERT INTO SdTransactions (TransactionID, MonthEndID, ReservationID, PaymentTypeID, Amount) VALUES (910302, 9103, 9103, 1, -100)");
            Db.Execute("INSERT INTO SdTransactions (TransactionID, MonthEndID, ProductID, Amount) VALUES (910303, 9103, 1, 50)");

            List<string[]> lSheet = Sheet.Rows(new MonthEndBalances().GetMonthEndBalanceReport(new DateTime(2032, 3, 1), new DateTime(2032, 3, 31)));

            Assert.Equal(200m, Sheet.Number(lSheet, "9103", 11));
            Assert.Equal(50m, Sheet.Number(lSheet, "Casual Sales", 11));
            // The closing balance is 1000 + 200 + 50 = 1250, and the debtors position of 250 is
            // the same sum without the opening balance.
            Assert.Equal(1250m, Sheet.Number(lSheet, "Closing Balance", 1));
            Assert.Equal(250m, Sheet.Number(lSheet, "Debtors Position", 1));
        }

        [Fact]
        public void PastelExportZipHoldsTheGLPostingsOfTheMonthEnd()
        {
            Db.Execute("INSERT INTO SdlMonthEnds (MonthEndID, MonthEndDate, OpenBalance) VALUES (9104, '2032-06-30 23:59:59', 0)");
            // Product 9104 posts to 1000/000, and payment type 9104 posts to 8400/000.
            Db.Execute("INSERT INTO SdlGLCodes (GLAccount, ProductID) VALUES ('1000/000', 9104)");
            Db.Execute("INSERT INTO SdlGLCodes (GLAccount, PaymentTypeID) VALUES ('8400/000', 9104)");
            // A 115 charge with 15 tax and a matching -115 payment sit on the same reservation, so
            // the debtors figure nets to zero.
            Db.Execute("INSERT INTO SdTransactions (TransactionID, MonthEndID, ReservationID, ProductID, Amount, Tax1) VALUES (910401, 9104, 9104, 9104, 115, 15)");
            Db.Execute("INSERT INTO SdTransactions (TransactionID, MonthEndID, ReservationID, PaymentTypeID, Amount) VALUES (910402, 9104, 9104, 9104, -115)");

            byte[] lZip = new ExportToPastel(9104, false, false, 0, false).DownloadZipFile();

            using (ZipArchive lArchive = new ZipArchive(new MemoryStream(lZip)))
            {
                // Single throws unless the archive holds exactly one entry.
                ZipArchiveEntry lEntry = lArchive.Entries.Single();
                // The entry name carries the month-end ID and the month-end date as yyyyMMdd: 9104
                // and 20320630.
                Assert.Equal("MonthEnd_9104_20320630.txt", lEntry.Name);
                // RemoveEmptyEntries drops the empty string that follows the last CRLF.
                string[] lLines = new StreamReader(lEntry.Open()).ReadToEnd().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                // The charge is exported with its sign reversed and net of tax: -(115 − 15) =
                // -100.00, with -15.00 tax. The reference joins ME, the month-end ID and the
                // transaction ID.
                Assert.Contains("6,30/06/2032,G,\"1000/000\",\"ME9104/910401\",\"\",-100.00,1,-15.00", lLines);
                // The payment line is matched by prefix and ending, and carries +115.00 with 0.00
                // tax.
                Assert.Contains(lLines, L => L.StartsWith("6,30/06/2032,G,\"8400/000\",") && L.Contains(",115.00,0,0.00"));
                // Debtors control is 0.00 because the charge and the payment cancel out.
                Assert.Contains(lLines, L => L.Contains("\"Debtors control\",0.00"));
            }
        }

        [Fact]
        public void MonthEndBalanceOfMonthsWithoutMonthEndsIsEmpty()
        {
            List<string[]> lSheet = Sheet.Rows(new MonthEndBalances().GetMonthEndBalanceReport(new DateTime(2040, 1, 1), new DateTime(2040, 2, 1)));
            // No month ends are seeded for 2040, so the Total column is expected to be 0.
            Assert.Equal(0m, Sheet.Number(lSheet, "Total", 11));
        }

        [Fact]
        public void DebtorsMovementAndViewSelectedShowTheFolioOfTheMonthEnd()
        {
            Db.Execute("INSERT INTO SdlMonthEnds (MonthEndID, MonthEndDate, OpenBalance) VALUES (9105, '2032-09-30 23:59:59', 500)");
            Db.Execute("INSERT INTO SdlProducts (ProductID, Name, Description, IsActive) VALUES (9105, 'Dinner', 'Set menu', 1)");
            Db.Execute("INSERT INTO SdlGLCodes (GLAccount, GLAccountDescription, ProductID) VALUES ('1100/000', 'Food sales', 9105)");
            Db.Execute("INSERT INTO SdReservations (ReservationID, ContactID, ProductID, DateArrival, DateDepart, IsActive) VALUES (9105, 9105, 9105, '2032-09-10', '2032-09-12', 1)");
            Db.Execute("INSERT INTO SdContacts (ContactID, Firstname, Lastname) VALUES (9105, 'Bea', 'Brown')");
            // The 230 charge includes 30 tax at 15%, and the -200 payment below leaves 30 on the
            // folio.
            Db.Execute("INSERT INTO SdTransactions (TransactionID, MonthEndID, ReservationID, ProductID, Amount, Tax1, Tax1Perc, DateEffective, DateCreated) VALUES (910501, 9105, 9105, 9105, 230, 30, 15, '2032-09-10', '2032-09-10')");
            Db.Execute("INSERT INTO SdTransactions (TransactionID, MonthEndID, ReservationID, PaymentTypeID, Amount, DateEffective, DateCreated) VALUES (910502, 9105, 9105, 1, -200, '2032-09-11', '2032-09-11')");
            SdlCache.ResetAll();

            List<string[]> lMovement = Sheet.Rows(new DebtorMonthlyMovement().GetMonthEndMovementReport(9105));
            List<string[]> lPosted = Sheet.Rows(new ViewSelected().ViewSelectedReport(9105, true, false, 0, false));

            // Column 13 of the row labelled Brown holds 230 − 200 = 30.
            Assert.Equal(30m, Sheet.Number(lMovement, "Brown", 13));
            Assert.Equal(230m, Sheet.Number(lPosted, "1100/000", 6));
            Assert.Equal(230m, Sheet.Number(lPosted, "Total Sales (Charges)", 6));

            // These levy rows are added after the first three assertions, so those assertions see
            // only the charge and the payment. Two GL accounts are tied to levy 9105, and only
            // 2100/000 is checked.
            Db.Execute("INSERT INTO SdlGLCodes (GLAccount, LevyID) VALUES ('2100/000', 9105), ('2100/001', 9105)");
            Db.Execute("INSERT INTO SdTransactions (TransactionID, MonthEndID, LevyID, Amount, DateEffective, DateCreated) VALUES (910503, 9105, 9105, 20, '2032-09-10', '2032-09-10')");
            // Tax2 is set after the insert, and the levy detail expects 20 − 2 = 18 net, 2 tax and
            // 20 gross.
            Db.Execute("UPDATE SdTransactions SET Tax2 = 2, Tax2Perc = 10 WHERE TransactionID = 910503");
            // With the Levies filter, column 12 of the Total Levies row is expected to be the
            // gross 20.
            Assert.Equal(20m, Sheet.Number(Sheet.Rows(new ViewSelected().ViewSelectedReport(9105, false, false, (int)SdlUtils.Enums.ReportingFilter.Levies, false)), "Total Levies", 12));
            string[] lLevy = Sheet.Row(Sheet.Rows(new ViewSelected().ViewSelectedReport(9105, true, false, (int)SdlUtils.Enums.ReportingFilter.Levies, false)), "2100/000");
            Assert.Equal(new[] { "18", "2", "20" }, new[] { lLevy[4], lLevy[5], lLevy[6] });
        }
    }
}
