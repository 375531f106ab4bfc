/*
 * Checks the lookup and master-list actions of MastersAndBilling against Data's seed: discount
 * reasons, expense taxes, account-rate defaults, the cached expense, payment and device lists, and
 * smaller reads of contacts, venue settings, serial ports, notes and allocations. Lists are cut
 * down to the seeded ID range, so rows made elsewhere do not disturb the comparisons. Any SdVenue
 * setting a test changes is put back before that test's asserts run.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static Lordalia.Tests.POS.Pos;
using static Lordalia.Tests.WebMastersAndBilling.Data;

namespace Lordalia.Tests.WebMastersAndBilling
{
    /// <summary>WEBController.MastersAndBilling's masters, cached lists and small lookups: discount reasons, expense taxes, account rates, contacts, notes, allocations, serial ports.</summary>
    [Collection("Program")]
    public class MastersAndLookupsTests
    {
        /// <summary>
        /// Keeps the given field of each row only when it lies in 1200000–1299999, the range Data
        /// inserts into, and keeps the order the action returned.
        /// </summary>
        static int[] ids(JToken pList, string pField)
        {
            return pList.Select(T => (int)T[pField]).Where(I => I >= 1200000 && I < 1300000).ToArray();
        }

        [Fact]
        public void DiscountReasonsExpenseTaxesAndAccountRates()
        {
            Ready();
            // kReasonOld is seeded inactive, so it appears only when inactive reasons are asked
            // for.
            Assert.Equal(new[] { kReasonActive }, ids(Get("LoadDiscountReasons", "pInclInActive=false"), "DiscountReasonID"));
            Assert.Equal(new[] { kReasonActive, kReasonOld }, ids(Get("LoadDiscountReasons", "pInclInActive=true"), "DiscountReasonID"));
            // Only kTaxedExpense is seeded as taxable, with kTax; kRefund has no tax.
            Assert.Equal(kTax, (int)Assert.Single(Get("GetExpenseTaxInfos", "pExpenseTypeID=" + kTaxedExpense))["mTaxID"]);
            Assert.Empty(Get("GetExpenseTaxInfos", "pExpenseTypeID=" + kRefund));
            // Only kDebtor has an SxAccountRates row for kRate, with CommDeducted 1. kCompany has
            // no such row and no default rate, which gives -1.
            Assert.True((bool)Get("GetCommissionDeducted", "pAccountID=" + kDebtor + "&pRateNameID=" + kRate));
            Assert.False((bool)Get("GetCommissionDeducted", "pAccountID=" + kCompany + "&pRateNameID=" + kRate));
            Assert.Equal(kRate, (int)Get("GetDefaultReservationRateNameID", "pAccountID=" + kDebtor));
            Assert.Equal(kRate, (int)Get("GetDefaultReservationAccountRateNameID", "pAccountID=" + kDebtor));
            Assert.Equal(-1, (int)Get("GetDefaultReservationRateNameID", "pAccountID=" + kCompany));
        }

        [Fact]
        public void CachedListsKeepTheActiveExpenseTypesApart()
        {
            Ready();
            // The active filter gives kRefund and kTaxedExpense, the inactive filter gives
            // kOldExpense, and no filter gives all three seeded types.
            Assert.Equal(new[] { kRefund, kTaxedExpense }, ids(Get("LoadAllExpenseTypes", "pIsActive=true"), "ExpenseTypeID"));
            Assert.Equal(new[] { kOldExpense }, ids(Get("LoadAllExpenseTypes", "pIsActive=false"), "ExpenseTypeID"));
            Assert.Equal(3, ids(Get("LoadAllExpenseTypes"), "ExpenseTypeID").Length);
            Assert.Equal(new[] { kCash, kEuroCash }, ids(Get("LoadAllPaymentTypes"), "PaymentTypeID"));
            Assert.Equal(new[] { kDevice }, ids(Get("LoadAllPaymentDevices"), "PaymentDeviceID"));
            Assert.Contains(Get("LoadAllCurrencies"), C => (string)C["Code"] == "ZAR");
        }

        [Fact]
        public void ContactVenueAllocationAndMachineLookups()
        {
            Ready();
            Assert.Equal("Dozen", (string)Get("GetContactTitleSurname", "pContactID=" + kGuest));
            // Every venue's InterfaceUserID is set to kClerk for the read. It is then restored, as
            // NULL when it was null, before the assert, so a failing assert leaves the venue as it
            // was.
            object lInterfaceUser = Scalar("SELECT TOP 1 InterfaceUserID FROM SdVenue ORDER BY VenueID");
            Db.Execute("UPDATE SdVenue SET InterfaceUserID = " + kClerk);
            int lRead = (int)Get("GetInterfaceUserID");
            Db.Execute("UPDATE SdVenue SET InterfaceUserID = " + (lInterfaceUser is DBNull ? "NULL" : lInterfaceUser.ToString()));
            Assert.Equal(kClerk, lRead);
            Assert.Equal(System.IO.Ports.SerialPort.GetPortNames(), Get("GetSerialPortNames").Select(P => (string)P).ToArray());
            JToken lNote = Get("GetNote", "pNoteID=" + kNote);
            Assert.Equal(new object[] { kStay, "W12 late check-out", kClerk }, new object[] { (int)lNote["EntityID"], (string)lNote["Note"], (int)lNote["UserID"] });
            // An unknown note ID returns an empty note whose NoteID is -1.
            Assert.Equal(-1, (int)Get("GetNote", "pNoteID=1299999")["NoteID"]);

            // The allocation holds kGhost for kDebtor over June 1983. An arrival on the 10th finds
            // the debtor, while an arrival on the 30th, the allocation's end date, finds none.
            Post("SaveAllocations", "pActiveUserID=" + kClerk, new JArray(new JObject() { { "ProductID", kGhost }, { "AccountID", kDebtor }, { "DateFrom", "1983-06-01" }, { "DateTo", "1983-06-30" } }));
            JToken lHeld = Get("GetAllocationAccount", "pProductID=" + kGhost + "&pArrivalDate=1983-06-10");
            Assert.Equal(new object[] { kDebtor, "W12 Travel" }, new object[] { (int)lHeld["AccountID"], (string)lHeld["AccountName"] });
            Assert.Equal(-1, (int)Get("GetAllocationAccount", "pProductID=" + kGhost + "&pArrivalDate=1983-06-30")["AccountID"]);
        }
    }
}
