using System;
using System.Configuration;
using System.Linq;
using Newtonsoft.Json.Linq;
using SmsGatewayStandIn;
using UndesirablesRegisterStandIn;
using Xunit;
using static Lordalia.Tests.POS.Pos;
using static Lordalia.Tests.WebSettingsAndImports.Data;

namespace Lordalia.Tests.WebSettingsAndImports
{
    /// <summary>Merging and deleting accounts, contacts and products; contact profiles and remarks; SMS to guests; reporting undesirable guests.</summary>
    [Collection("Program")]
    public class ContactJobTests
    {
        public ContactJobTests()
        {
            Seed();
        }

        [Fact]
        public void DuplicatesAreMergedAndOnlyAContactWithoutStaysIsDeleted()
        {
            // Merging kAcmeDup into kAcme moves the duplicate's reservation link to kAcme and
            // deletes the duplicate account row.
            Assert.True((bool)Post("MergeAccountInfo", "pMainAccount=" + kAcme + "&pActiveUserID=" + kDesk, new[] { kAcmeDup }));
            Assert.Equal(kAcme, Convert.ToInt32(Scalar("SELECT Other_AccountID FROM SdReservations WHERE ReservationID = " + kStay)));
            Assert.Empty(Db.Rows("SELECT AccountID FROM SdAccounts WHERE AccountID = " + kAcmeDup));

            Assert.True((bool)Post("MergeContactInfo", "pMainContactID=" + kJohn + "&pActiveUserID=" + kDesk, new[] { kJon }));
            // After kJon is merged into kJohn, the group reservation has kJohn as its only
            // contact.
            Assert.Equal(new object[] { kJohn }, Db.Rows("SELECT ContactID FROM SxReservationContacts WHERE ReservationID = " + kGroup).Select(R => R[0]).ToArray());
            // A main contact id that does not exist makes the merge return false.
            Assert.False((bool)Post("MergeContactInfo", "pMainContactID=399999&pActiveUserID=" + kDesk, new[] { kJohn }));

            // The call returns false when any contact cannot be deleted, yet it still deletes the
            // others: kGone is removed while kMary, who has stays, is kept.
            Assert.False((bool)Post("DeleteDatabaseContacts", "pActiveUserID=" + kDesk, new[] { kGone, kMary }));
            Assert.Equal(new object[] { kMary }, Db.Rows("SELECT ContactID FROM SdContacts WHERE ContactID IN (" + kGone + ", " + kMary + ")").Select(R => R[0]).ToArray());

            // Products are merged as a list of id and name pairs, and accommodation is flagged in
            // the query. kRoom3's reservation moves to kRoom1 and kRoom3's product row is deleted.
            Assert.True((bool)Post("MergeProducts", "pMainProductID=" + kRoom1 + "&pIsAccomodation=true&pActiveUserID=" + kDesk, new[] { new { ProductID = kRoom3, Name = "W3 Room 3" } }));
            Assert.Equal(kRoom1, Convert.ToInt32(Scalar("SELECT ProductID FROM SdReservations WHERE ReservationID = " + kStay)));
            Assert.Empty(Db.Rows("SELECT ProductID FROM SdlProducts WHERE ProductID = " + kRoom3));
        }

        [Fact]
        public void AContactsProfileAndRemarksAreSaved()
        {
            Assert.True((bool)Post("SaveInstanceValues", "pContactID=" + kMary, new { OldInstances = new int[0], NewInstances = new[] { 300001, 300002 } }));
            // The second call replaces the first set: 300001 is dropped, 300002 is kept and 300003
            // is added, as the ordered read below confirms.
            Assert.True((bool)Post("SaveInstanceValues", "pContactID=" + kMary, new { OldInstances = new[] { 300001, 300002 }, NewInstances = new[] { 300002, 300003 } }));
            Assert.Equal(new object[] { 300002, 300003 }, Db.Rows("SELECT ProfileInstanceID FROM SxContactProfileInstance WHERE ContactID = " + kMary + " ORDER BY 1").Select(R => R[0]).ToArray());

            // The new comment is written to each of Mary's reservations (two here) and to her
            // contact record.
            Assert.True((bool)Post("UpdateContactRemarks", "pOldSpecReq=Late arrival", new { ContactID = kMary, Comment = "Ground floor" }));
            Assert.Equal(new object[] { "Ground floor", "Ground floor" }, Db.Rows("SELECT Remarks FROM SdReservations WHERE ContactID = " + kMary + " ORDER BY ReservationID").Select(R => R[0]).ToArray());
            Assert.Equal("Ground floor", Scalar("SELECT Comment FROM SdContacts WHERE ContactID = " + kMary));
        }

        [Fact]
        public void AnSMSIsMadeForTheGuestsAndSentThroughTheGateway()
        {
            using (SmsGateway lGateway = new SmsGateway(ConfigurationManager.AppSettings["SMSGatewayAddress"]))
            {
                // [FirstName] is filled from pContactID, which is Mary, and not from the contact
                // in the posted list. The body is URL-escaped because it travels in the query
                // string.
                JToken lMessage = Post("LoadSMSMessage", "pActiveUserID=" + kDesk + "&pBody=" + Uri.EscapeDataString("Hi [FirstName], your room is ready") + "&pContactID=" + kMary,
                                       new[] { new { ContactID = kJohn, TelNumberCell = "" } });
                Assert.Equal("Hi Mary, your room is ready", (string)lMessage["Message"]);
                // Mary's number comes first, then the listed contact's, even though that contact
                // was posted with an empty cell number.
                Assert.Equal(new[] { "0823000012", "0823000010" }, lMessage["Numbers"].Select(N => (string)N).ToArray());
                Assert.True((bool)Post("SendSMS", "pActiveUserID=" + kDesk + "&pName=Mary&pNumber=", lMessage));
                Assert.Equal(new[] { "0823000012", "0823000010" }, lGateway.Messages.Select(M => (string)M["Number"]).ToArray());
                Assert.Equal(2, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM SdSMSMessages WHERE Message = 'Hi Mary, your room is ready' AND UserID = " + kDesk)));
                // With no numbers to send to, SendSMS returns false.
                Assert.False((bool)Post("SendSMS", "pActiveUserID=" + kDesk + "&pName=Nobody&pNumber=", new { Message = "Hi", Numbers = new string[0] }));
            }
        }

        [Fact]
        public void AnUndesirableGuestIsReportedToTheRegisterAndRedFlagged()
        {
            using (UndesirablesRegister lRegister = new UndesirablesRegister(ConfigurationManager.AppSettings["UndesirablesRegisterAddress"]))
            {
                int lID = (int)Post("UploadContactBilkerInfo", "pActiveUserID=" + kDesk, new { ContactID = kLoner, Comment = "Left without paying" });
                Assert.Equal(new object[] { lID, "W3loner", "Left without paying" }, new object[] { (int)lRegister.Guests.Last()["ID"], (string)lRegister.Guests.Last()["Lastname"], (string)lRegister.Guests.Last()["Reason"] });
                Assert.True(Convert.ToBoolean(Scalar("SELECT RedFlag FROM SdContacts WHERE ContactID = " + kLoner)));
                Assert.True((bool)Post("UploadSavedBilkerInfo", "pRowContactID=-1", new { Firstname = "Sam", Lastname = "W3walker", IDNo = "7001015009087", Reason = "Damage" }));
                // A saved record with an empty last name is refused and never reaches the
                // register, so the register holds only the two accepted guests.
                Assert.False((bool)Post("UploadSavedBilkerInfo", "pRowContactID=-1", new { Firstname = "Sam", Lastname = "" }));
                Assert.Equal(2, lRegister.Guests.Count);
            }
        }
    }
}
