/*
 * Tests the self check-in app lookups and the debtor and company account endpoints. They cover the
 * venue's check-in texts and field lists, and finding reservations to check in or out by
 * reference, name or room. They also cover the guest online account flag, account types, accounts
 * and their contacts, and a debtor's statement and allocations. Where an endpoint returns more
 * than the test's own rows, results are narrowed to W16 names or to the 800000–800999 ID range
 * before comparing.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static Lordalia.Tests.POS.Pos;
using static Lordalia.Tests.WebFrontDeskLookups.Data;

namespace Lordalia.Tests.WebFrontDeskLookups
{
    /// <summary>The self check-in and check-out app, and the debtor and company accounts with their contacts (WEBController.FrontDeskLookups).</summary>
    [Collection("Program")]
    public class GuestAndAccountTests
    {
        public GuestAndAccountTests()
        {
            Seed();
        }

        [Fact]
        public void CheckInAppFindsStaysToCheckInAndOut()
        {
            // The venue texts are set only for the read and cleared before the assertions, so the
            // venue row is restored even if they fail.
            Db.Execute("UPDATE SdVenue SET TermsAndConditions = 'W16 terms', TimeArrive = '14:00' WHERE VenueID = " + VenueID);
            JToken lTexts = Get("GetVenueCheckInTexts");
            Db.Execute("UPDATE SdVenue SET TermsAndConditions = NULL, TimeArrive = NULL WHERE VenueID = " + VenueID);
            Assert.Equal("W16 terms", (string)lTexts["mTermsAndConditions"]);
            Assert.Equal("14:00", (string)lTexts["mTimeArrive"]);
            // DisplayOrder puts the e-mail field ahead of the ID field, and the passport field is
            // the only e-guest one.
            Db.Execute("INSERT INTO SdCheckInAppFields (FieldName, Caption, IsEGuest, IsVisible, IsRequired, DisplayOrder) VALUES ('W16IDNo', 'ID number', 0, 1, 1, 800002), " +
                       "('W16Email', 'E-mail', 0, 1, 0, 800001), ('W16Passport', 'Passport', 1, 1, 1, 800001)");
            Assert.Equal(new[] { "W16Email", "W16IDNo" }, Get("GetCheckInAppFieldsData", "pIsEGuest=false").Select(F => (string)F["FieldName"]).Where(F => F.StartsWith("W16")));
            Assert.Equal(new[] { "W16Passport" }, Get("GetCheckInAppFieldsData", "pIsEGuest=true").Select(F => (string)F["FieldName"]).Where(F => F.StartsWith("W16")));

            // A reservation is found by its reference string and by surname in any case. An empty
            // search string returns nothing.
            Assert.Equal(kStay, (int)Get("ReservationCheckInSearch", "pSearchString=W16-BDC-777").Single()["ReservationID"]);
            Assert.Equal(kStay, (int)Get("ReservationCheckInSearch", "pSearchString=wsixteen").Single()["ReservationID"]);
            Assert.Empty(Get("ReservationCheckInSearch", "pSearchString=sixteenson"));   // checked in already
            Assert.Empty(Get("ReservationCheckInSearch", "pSearchString="));
            // R / 1000 == 800 uses integer division, so only IDs from 800000 to 800999 remain.
            // Arrivals on the 10th come as stay, group, member.
            Assert.Equal(new[] { kStay, kGroup, kMember }, Get("ReservationCheckInArrivals", "pDate=2033-03-10").Select(R => (int)R["ReservationID"]).Where(R => R / 1000 == 800));

            // Check-out search matches a room name together with a last name in any case. The
            // in-house ID paired with a different last name finds nothing.
            Assert.Equal(kInHouse, (int)Get("ReservationCheckOutSearch", "pSearchString=W16 Day 21&pLastName=SIXTEENSON").Single()["ReservationID"]);
            Assert.Empty(Get("ReservationCheckOutSearch", "pSearchString=" + kInHouse + "&pLastName=Smith"));
            Assert.Equal(new[] { kInHouse }, Get("ReservationCheckOutDepartures", "pDate=2033-03-14").Select(R => (int)R["ReservationID"]).Where(R => R / 1000 == 800));

            // The stay's online account has an activation code and a sent date, while the group's
            // has neither. Only the first counts as active.
            Db.Execute("INSERT INTO SdGuestOnlineAccounts (ReservationID, ContactID, ActivationCode, DateSent) VALUES (" + kStay + ", " + kJane + ", 'W16CODE', GETDATE()), (" + kGroup + ", " + kTom + ", NULL, NULL)");
            Assert.True((bool)Get("CheckIfGOAGuestActive", "pReservationID=" + kStay + "&pContactID=" + kJane));
            Assert.False((bool)Get("CheckIfGOAGuestActive", "pReservationID=" + kGroup + "&pContactID=" + kTom));
        }

        [Fact]
        public void AccountsTypesAndContacts()
        {
            // Agent accounts come with the old agent first. A new account type shows in the full
            // list and by its ID, while ID 0 gives a JSON null.
            Assert.Equal(new[] { kOldAgent, kAgent }, Get("GetAccountTypes", "pAccountType=Agent").Select(A => (int)A["mAccountID"]).Where(A => A / 1000 == 800));
            Db.Execute("INSERT INTO SdlAccountTypes (AccountTypeID, Name, IsActive) VALUES (800001, 'W16 Travel agent', 1)");
            Assert.Contains(Get("GetAllAccountTypes"), T => (int)T["AccountTypeID"] == 800001);
            Assert.Equal("W16 Travel agent", (string)Get("GetAccountType", "pAccountTypeID=800001")["Name"]);
            Assert.Equal(JTokenType.Null, Get("GetAccountType", "pAccountTypeID=0").Type);
            // The account name search ignores case. Contacts can be limited to active ones (Tom
            // only) or include both.
            Assert.Equal(new[] { kAgent }, Get("GetBookedByPayByAccounts", "pAccountName=w16 acme").Select(A => (int)A["mAccountID"]));
            Assert.Equal(new[] { kTom }, Get("GetAccountContacts", "pAccountID=" + kAgent + "&pOnlyIsActive=true").Select(C => (int)C["ContactID"]));
            Assert.Equal(2, Get("GetAccountContacts", "pAccountID=" + kAgent + "&pOnlyIsActive=false").Count());
            // Contact details come in name order. Asking for Tom under the company returns null.
            Assert.Equal(new[] { "Old Booker", "Tom Booker" }, Get("GetAccountContactsDetails", "pAccountID=" + kAgent).Select(C => (string)C["Name"]));
            Assert.Equal("0822", (string)Get("GetAccountContactDetails", "pAccountID=" + kAgent + "&pContactID=" + kTom)["TelNumberCell"]);
            Assert.Equal(JTokenType.Null, Get("GetAccountContactDetails", "pAccountID=" + kCompany + "&pContactID=" + kTom).Type);
        }

        [Fact]
        public void DebtorHistoryAndAllocations()
        {
            // A 300 charge on 2033-02-20 falls before the range, a 650 charge on the stay falls on
            // 2033-03-11, and a 200 payment on 2033-03-20.
            Db.Execute("INSERT INTO SdTransactions (AccountID, ProductID, Amount, UnitPrice, Quantity, DateEffective, DateCreated) VALUES (" + kCompany + ", " + kMassage + ", 300, 300, 1, '2033-02-20', GETDATE())");
            Db.Execute("INSERT INTO SdTransactions (ReservationID, AccountID, ProductID, Amount, UnitPrice, Quantity, DateEffective, DateCreated) VALUES (" + kStay + ", " + kCompany + ", " + kMassage + ", 650, 650, 1, '2033-03-11', GETDATE())");
            Db.Execute("INSERT INTO SdTransactions (AccountID, PaymentTypeID, Amount, Quantity, DateEffective, DateCreated, Comments) VALUES (" + kCompany + ", 1, -200, 1, '2033-03-20', GETDATE(), 'W16 payment')");
            JToken lHistory = Get("GetDebtorTransactionHistory", "pDebtorID=" + kCompany + "&pStartDate=2033-03-01&pEndDate=2033-03-31");
            // The 300 from before the start date is carried in: 300 + 650 = 950, then 950 − 200 =
            // 750. The payment shows as a positive 200 credit.
            Assert.Equal(new[] { 950m, 750m }, lHistory.Select(H => (decimal)H["Balance"]));
            Assert.Equal(200m, (decimal)lHistory.Last()["Credit"]);
            Assert.Equal("W16 payment", (string)lHistory.Last()["Description"]);
            // Allocations on the stay count only the company's 650 charge. The agent, with no
            // charges there, gets 0.
            Assert.Equal(650m, (decimal)Get("GetDebtorAllocations", "pAccountID=" + kCompany + "&pResID=" + kStay));
            Assert.Equal(0m, (decimal)Get("GetDebtorAllocations", "pAccountID=" + kAgent + "&pResID=" + kStay));
        }
    }
}
