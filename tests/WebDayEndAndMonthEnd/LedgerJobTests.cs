/*
 * Checks a day-end's ledgers (debtors, guests, deposits), trial balance, sales summary and deposit
 * exports by calling the program's actions. All three tests share one day-end, made by dayEnd() on
 * its first call and kept in mReconID. That call seeds a debtor account with a bar sale, a guest
 * who has left, a guest in house and a deposit on a later stay, and then runs the day-end with
 * accommodation included. Rows in each report are picked by their Debtor text or GL code through
 * line() or Single, so each lookup also requires exactly one match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lordalia.Tests.FinanceReports;
using Newtonsoft.Json.Linq;
using Xunit;
using static Lordalia.Tests.POS.Pos;

namespace Lordalia.Tests.WebDayEndAndMonthEnd
{
    /// <summary>
    /// The accounting reports of a day-end (trial balance, sales summary, deposits) and its ledgers, through the program's actions:
    /// a debtor's account, a guest gone, a guest in house and a deposit on a stay to come.
    /// </summary>
    [Collection("Program")]
    public class LedgerJobTests
    {
        /// <summary>
        /// 22:00 on 10 Mar 1971; the reservations and transactions below are placed relative to
        /// this date.
        /// </summary>
        static readonly DateTime kDay = new DateTime(1971, 3, 10, 22, 0, 0);
        /// <summary>
        /// Zero until the first dayEnd() call; after that it holds the recon number for every test
        /// in the class.
        /// </summary>
        static int mReconID;

        static int dayEnd()
        {
            // Only the first call seeds and runs the day-end; later calls return the stored
            // number. Re-seeding would collide on the fixed IDs.
            if (mReconID == 0)
            {
                Db.Execute("INSERT INTO SdAccounts (AccountID, AccountNumber, Name, AccountTypeID, IsActive) VALUES (600401, 'W6LED', 'W6 Ledger Co', 1, 1)");
                // Maps GL code 6000/W6 to the cola product; the trial balance and summary rows are
                // found by this code.
                Db.Execute("INSERT INTO SdlGLCodes (GLAccount, GLAccountDescription, ProductID, IsPurchases) VALUES ('6000/W6', 'W6 Bar sales', " + Data.kCola + ", 0)");
                // The stays are 5–8 Mar (departed before kDay), 9–12 Mar (in house) and 20–22 Mar
                // (to come).
                Data.Reservation(600402, 4, kDay.Date.AddDays(-5), kDay.Date.AddDays(-2));
                Data.Reservation(600403, 3, kDay.Date.AddDays(-1), kDay.Date.AddDays(2));
                Data.Reservation(600404, 2, kDay.Date.AddDays(10), kDay.Date.AddDays(12));
                // 230 including tax of 30 at 15%, so 200 excluding tax. Those are the 200/30/230
                // figures the summary and trial balance expect.
                Data.Transaction(600411, 230, kDay.Date.AddDays(-1), "AccountID=600401", "ProductID=" + Data.kCola, "Tax1=30", "Tax1Perc=15");
                Data.Transaction(600412, 115, kDay.Date.AddDays(-3), "ReservationID=600402", "ProductID=" + Data.kRoom, "Tax1=15");
                Data.Transaction(600413, 200, kDay.Date, "ReservationID=600403", "ProductID=" + Data.kRoom);
                // A payment of -300 dated 6 Mar on the stay that arrives 20 Mar, which is the
                // deposit the deposit reports look for.
                Data.Transaction(600414, -300, kDay.Date.AddDays(-4), "ReservationID=600404", "PaymentTypeID=2");
                Db.Execute("UPDATE SdReservations SET IsActive=0 WHERE ReservationID IN (600402, 600403, 600404)");
                // Account 600401's ID also serves as the user ID; true includes accommodation.
                mReconID = Data.DayEnd(kDay, true, 600401);
            }
            return mReconID;
        }

        static JToken line(JToken pRows, string pDebtor)
        {
            // Single throws on no match or on more than one, so a duplicated debtor line fails the
            // test here.
            return pRows.Single(R => (string)R["Debtor"] == pDebtor);
        }

        [Fact]
        public void LedgersSplitTheDayEndsDebtors()
        {
            int lReconID = dayEnd();
            JToken lDebtors = Get("DebtorprintReport", "pReconID=" + lReconID)["Rows"];
            Assert.Equal(230m, (decimal)line(lDebtors, "W6 Ledger Co")["Balance"]);
            // A guest's debtor line is named "First Last (ReservationID)"; the departed stay's 115
            // is on the debtors' side.
            Assert.Equal(115m, (decimal)line(lDebtors, "Gus Sixguest (600402)")["Balance"]);
            // The debtor line is posted back to get its sub-lines, which name the product, not the
            // account.
            Assert.Equal("W6 Cola", (string)Post("DebtorLedgerPrintReportSubItems", "pReconID=" + lReconID, line(lDebtors, "W6 Ledger Co")).Single()["Debtor"]);

            JToken lGuests = Get("GuestLedgerPrintReport", "pReconID=" + lReconID)["Rows"];
            Assert.Equal(200m, (decimal)line(lGuests, "Gus Sixguest (600403)")["Balance"]);
            // The departed guest appears only in the debtors' ledger, never in the guests'.
            Assert.DoesNotContain(lGuests, R => (string)R["Debtor"] == "Gus Sixguest (600402)");
            // The date is shown as dd/MM/yyyy; 10/03/1971 is kDay's date, the day of transaction
            // 600413.
            Assert.Equal("10/03/1971", (string)Post("GuestLedgerPrintReportSubItems", "pReconID=" + lReconID, line(lGuests, "Gus Sixguest (600403)")).Single()["Date"]);

            JToken lDeposits = Get("DepositLedgerPrintReport", "pReconID=" + lReconID)["Rows"];
            Assert.Equal(-300m, (decimal)line(lDeposits, "Gus Sixguest (600404)")["Balance"]);
            Assert.Equal(-300m, (decimal)Post("DepositLedgerprintReportSubItems", "pReconID=" + lReconID, line(lDeposits, "Gus Sixguest (600404)")).Single()["Balance"]);
            Assert.Contains(Get("GetDepositLedgerReportData", "pReconID=" + lReconID)["Guests"], G => (int)G["ReservationID"] == 600404);
        }

        [Fact]
        public void TrialBalanceOfTheDayEndBalances()
        {
            int lReconID = dayEnd();
            JToken lTrial = Get("TrailBalanceReport", "pReconID=" + lReconID + "&AccountingType=DayEnd");
            // A balanced trial balance: total debit equals total credit.
            Assert.Equal((decimal)lTrial["TotalDebit"], (decimal)lTrial["TotalCredit"]);
            JToken lBar = lTrial["Rows"].Single(R => (string)R["GLCode"] == "6000/W6");
            // The bar sale's credit is its 200 excluding tax.
            Assert.Equal(200m, (decimal)lBar["Credit"]);
            JToken lTax = Post("TrailBalancePrintReportSubItems", "pReconID=" + lReconID + "&AccountingType=DayEnd", lTrial["Rows"].Single(R => (string)R["Kind"] == "Tax"));
            // The tax sub-lines are the 15 on the room of 600412 and the 30 on the bar sale,
            // sorted so their order doesn't matter.
            Assert.Equal(new[] { 15m, 30m }, lTax.Select(R => (decimal)R["Credit"]).OrderBy(A => A).ToArray());
        }

        [Fact]
        public void SalesSummaryAndDepositsOfTheDayEnd()
        {
            int lReconID = dayEnd();
            JToken lSummary = Get("AccountingSummaryExportPrintReport", "pReconID=" + lReconID + "&AccountingType=DayEnd&pDisplayRevCentres=false");
            JToken lBar = lSummary["Rows"].Single(R => (string)R["GLCode"] == "6000/W6");
            Assert.Equal(new[] { 200m, 30m, 230m }, new[] { "ExclTax", "Tax", "InclTax" }.Select(F => (decimal)lBar[F]).ToArray());
            JToken lSale = Post("AccountingSummaryExportPrintReportSubItems", "pReconID=" + lReconID + "&AccountingType=DayEnd&pDisplayRevCentres=false", lBar).Single();
            // 09/03/1971 is the sale's effective date, a day before kDay; "15%" comes from
            // Tax1Perc=15.
            Assert.Equal(new[] { "W6 Ledger Co", "09/03/1971", "15%" }, new[] { "Debtor", "EffectiveDate", "TaxPercentage" }.Select(F => (string)lSale[F]).ToArray());
            // The Total row's InclTax must equal the sum of the raw summary lines.
            Assert.Equal(Get("GetAcountingSummaryData", "pType=DayEnd&pReconID=" + lReconID)["Lines"].Sum(L => (decimal)L["Amount"]),
                         (decimal)lSummary["Rows"].Single(R => (string)R["Debtor"] == "Total")["InclTax"]);

            string lQuery = "AccountingType=DayEnd&pReconID=" + lReconID + "&pDateExported=" + Data.Query(kDay);
            JToken lHeld = Post("AccountingSummaryDeposits", "pReportType=DepositsOnHand&" + lQuery, new { });
            // Folio is the reservation ID, and the amount is returned as text with two decimals.
            Assert.Equal("-300.00", (string)lHeld.Single(D => (string)D["Folio"] == "600404")["Amount"]);
            // The export returns a base64 workbook, decoded here and read into rows of text.
            List<string[]> lSheet = Xl.Rows(Convert.FromBase64String((string)Post("AccountingSummaryDepositsExport", "pReportType=DepositsOnHand", lHeld)));
            Assert.Equal(-300m, Xl.Number(lSheet, "600404", 6));
            // Recon 0 with CloseDate kDay in the body; the deposit 600414 must still be among the
            // lines.
            JToken lAtExport = Post("GetAcountingExportParamReportData", "pReconID=0&pDateExported=" + Data.Query(DateTime.Now), new { CloseDate = kDay });
            Assert.Equal(2, (int)lAtExport["Balances"]["ReportAccountingType"]);
            Assert.Contains(lAtExport["Lines"], L => (int)L["TransactionID"] == 600414);
        }
    }
}
