/*
 * Runs a whole cash-up through the POS library and then checks the two cash-up reports built from
 * it. Each test passes its own cashier ID, so its tab and cash-up stay apart from other rows in
 * the shared database. Payments and counted cash appear as negatives. The float is included in the
 * management summary's totals but not in the cash-up report's cash-on-hand line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SdlUtils;
using SdlUtils.Structs;
using StandalonePOS;
using TorteBex;
using TorteBex.Cashup;
using Xunit;
using Pos = Lordalia.Tests.POS.Pos;

namespace Lordalia.Tests.FinanceReports
{
    /// <summary>The cash-up reports, on a cash-up of a float-controlled cashier whose tab the POS library charged and took payment for.</summary>
    [Collection("Program")]
    public class CashupTests
    {
        /// <summary>Cashier pUserID (float 200, added where new) sells two colas (50) on a tab, takes 30 cash and 20 by card, and cashes up counting 28.</summary>
        static int cashUp(int pUserID)
        {
            Pos.Basics();
            // The user row is inserted only when missing, so a repeated run with the same ID
            // reuses it.
            if (Db.Rows("SELECT UserID FROM SdUsers WHERE UserID=" + pUserID).Count == 0)
            {
                Db.Execute("INSERT INTO SdUsers (UserID, Username, Firstname, Lastname, IsActive, AuthApps, FloatControl, FloatAmount) VALUES (" + pUserID + ", 'c" + pUserID + "', 'Cara', 'Cashier" + pUserID + "', 1, 2, 1, 200)");
            }
            SdlCache.ResetAll();
            int lTab = StandalonePOS.Tables.CreateTable(new SdhPosTab() { Name = "Till " + pUserID, UserID = pUserID, Covers = 1, OpenTerminalID = "T1" }, false, pUserID).Table.PosTabID;
            SdhProduct lCola = SdlCache.GetProduct(Pos.kCola);
            // Qty 2 with Price 50 is reported as 50 for the Cola line, not 100.
            Assert.True(Transactions.ChargePOSTransactionProduct(new Transactions.POSProductChargeStruct()
            {
                PosTabID = lTab, ProductID = Pos.kCola, CategoryID = lCola.ProductTypeID, Product = lCola, Qty = 2, Price = 50, ActiveUserID = pUserID, StorageAreaID = 1,
                ModifierList = new List<Transactions.ModifierDetailsStruct>(), TranComment = "", Terminal = new Terminal.POSTerminal() { RateNameID = -1, TerminalNo = "T1" }
            }).Saved);
            // Payment type 1 takes 30 and type 2 takes 20, which together settle the 50 on the
            // tab, so the balance is 0.
            foreach (int lType in new[] { 1, 2 })
            {
                Assert.True(Transactions.AddPOSPayment(new POSPaymentStruct() { PosTabID = lTab, PosTabUserID = pUserID, PosTerminalID = "T1", PaymentTypeID = lType, Tendered = lType == 1 ? 30 : 20 }, pUserID).Result);
            }
            int lCashUpID;
            // The 28 counted is compared with the 30 taken by payment type 1.
            Assert.True(Cashup.DoCashUp(pUserID, 28m, out lCashUpID));
            return lCashUpID;
        }

        [Fact]
        public void CashUpNewReportShowsTheCashUpAndTheCashierShort()
        {
            int lCashUpID = cashUp(531);
            Cashup.CashUpContentModel lData = Cashup.LoadCashUpTransNew(531, lCashUpID, false);
            CashUpNewReport lReport = new CashUpNewReport();
            List<string[]> lRows = Xl.Rows(lReport.CashupReportNewView(531, lCashUpID, false, lData, true));
            Assert.Equal("Cash-up No: " + lCashUpID, lRows[0][0]);
            Assert.Equal(50m, Xl.Number(lRows, "Cola", 2));
            Assert.Equal(-50m, Xl.Number(lRows, "Total Payments", 2));
            Assert.Equal(0m, Xl.Number(lRows, "Balance", 2));
            // Cash on hand shows counted and expected cash side by side, -28 and -30.
            Assert.Equal(new[] { "-28", "-30" }, Xl.Row(lRows, "Cash On Hand").Skip(2).Take(2).ToArray());
            // Short is counted minus expected: 28 - 30 = -2.
            Assert.Equal(-2m, Xl.Number(lRows, "Short", 2));
            // GetBytes renders the same report, and its Cola line reads the same.
            Assert.Equal("50", Xl.Row(Xl.Rows(lReport.GetBytes()), "Cola")[2]);
        }

        [Fact]
        public void CashupManagementSummaryReportShowsTheDaysCashUp()
        {
            int lCashUpID = cashUp(532);
            List<CashupManagement.ManagementUsersData> lCashups = CashupManagement.LoadPerUserCashUp(-1, "", DateTime.Today, new List<int>() { 532 });
            List<string[]> lRows = Xl.Rows(new CashupManagementSummaryReport().GetCashupManagementSummaryReport(lCashups, DateTime.Today, false, DateTime.Today, DateTime.Today));
            Assert.Equal("Cara Cashier532", Xl.Row(lRows, "ID:")[1]);
            Assert.Equal(50m, Xl.Number(lRows, "Sales", 1));
            Assert.Equal(0m, Xl.Number(lRows, "Balance", 1));
            // The float of 200 is added in here: 200 + 28 = 228 counted and 200 + 30 = 230
            // expected, both shown negative.
            Assert.Equal(new[] { "-228", "-230" }, Xl.Row(lRows, "Total").Skip(1).ToArray());
            // Unlike Short in the cash-up report, the difference is shown as a positive 2.
            Assert.Equal(2m, Xl.Number(lRows, "Difference", 1));
            // A date 400 days back, with the user filter 532 and a null user list, gives no
            // cash-ups.
            Assert.Empty(CashupManagement.LoadPerUserCashUp(532, "", DateTime.Today.AddDays(-400), null));
        }
    }
}
