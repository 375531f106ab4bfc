/*
 * Drives the front-desk actions through Get and Post, imported from Pos, and checks both their
 * JSON results and the rows they leave, read back with Db.Rows. Each test first builds its rows
 * through Data. Basics supplies the shared user, room, contacts, accounts and payment type, then
 * Reservation and Line add the rows the case needs. Each test's own IDs sit in its own 7001xx
 * block, so tests do not touch each other's rows. The Collection attribute puts the class in
 * xUnit's "Program" collection, whose tests do not run in parallel with one another.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static Lordalia.Tests.POS.Pos;

namespace Lordalia.Tests.WebContactsAndLists
{
    /// <summary>WEBController.ContactsAndLists's front-desk jobs: a reservation's guests, accounts and contacts, bill-to checks, search, room status, calendar settings, PayGenius.</summary>
    [Collection("Program")]
    public class FrontDeskTests
    {
        [Fact]
        public void GuestsAreAddedToAReservationWithOrWithoutAnAccountOfTheirOwn()
        {
            // Reservation books both for the guest on the room, departing two days after arrival;
            // pMore sets IsConference to 1 on 700102 only, which IsConferenceReservation reads
            // back below.
            Data.Reservation(700101, 2, new DateTime(1973, 3, 1));
            Data.Reservation(700102, 2, new DateTime(1973, 3, 1), "IsConference=1");
            // AddContactToRes takes no pHaveAccount, and the test expects its row stored with
            // HaveAccount false, while AddContact1 stores the flag it is given.
            Assert.True((bool)Get("AddContactToRes", "pResID=700101&pContactID=" + Data.kGuest + "&pActiveUserID=" + Data.kUser));
            Assert.True((bool)Get("AddContact1", "pResID=700101&pContactID=" + Data.kBilker + "&pHaveAccount=true&pActiveUserID=" + Data.kUser));
            // Ordered by ContactID: the guest 700006, then the bilker 700007, each shown as
            // ContactID/HaveAccount.
            Assert.Equal("700006/False 700007/True", String.Join(" ", Db.Rows("SELECT ContactID, HaveAccount FROM SxReservationContacts WHERE ReservationID = 700101 ORDER BY ContactID").Select(R => R[0] + "/" + R[1])));
            JToken lRes = Get("GetReservation", "pReservationID=700101");
            Assert.Equal(Data.kGuest, (int)lRes["ContactID"]);
            // 1 March plus the two nights Reservation always books gives 3 March.
            Assert.Equal(new DateTime(1973, 3, 3), (DateTime)lRes["DateDeparture"]);
            Assert.True((bool)Get("IsConferenceReservation", "pResID=700102"));
            Assert.False((bool)Get("IsConferenceReservation", "pResID=700101"));
        }

        [Fact]
        public void PayGeniusPageReadsTheReservationAndTheProductsDescription()
        {
            Data.Reservation(700111, 2, new DateTime(1973, 3, 5));
            Assert.Equal(Data.kRoom, (int)Get("GetPayGeniusReservation", "pReservationID=700111&pVenueID=1")["ProductID"]);
            // An unknown reservation gives an object with ReservationID -1 rather than null or an
            // error.
            Assert.Equal(-1, (int)Get("GetPayGeniusReservation", "pReservationID=799999&pVenueID=1")["ReservationID"]);
            // The text comes from the product's Description column, not from its Name 'W7 Room'.
            Assert.Equal("Garden room with a view", (string)Get("GetPayGeniusProductDescription", "pProductID=" + Data.kRoom + "&pVenueID=1"));
        }

        [Fact]
        public void AccountsAndContactsAreCheckedByNameAndRedFlag()
        {
            Data.Basics();
            // %20 decodes to spaces, so the name sent is ' w7 acme TRAVEL'; the test expects a
            // match with 'W7 Acme Travel' despite the leading space and the case, while pAccountID
            // -1 leaves out no account.
            Assert.True((bool)Get("CheckIfAccountNameExist", "pAccountName=%20w7%20acme%20TRAVEL&pAccountID=-1"));
            // The exact name, given with that account's own ID, is not a clash: the account being
            // edited is left out of the check.
            Assert.False((bool)Get("CheckIfAccountNameExist", "pAccountName=W7%20Acme%20Travel&pAccountID=" + Data.kAgent));
            Assert.True((bool)Get("IsRedFlagAccount", "pAccountID=" + Data.kShady));
            Assert.False((bool)Get("IsRedFlagAccount", "pAccountID=" + Data.kAgent));
            Assert.True((bool)Get("ContactIsRedFlag", "pContactID=" + Data.kBilker));
            Assert.False((bool)Get("ContactIsRedFlag", "pContactID=" + Data.kGuest));
            Assert.Equal("Sevenguest", (string)Get("GetContact", "pContactID=" + Data.kGuest)["Lastname"]);
            Assert.Equal("thandi@example.org", (string)Get("GetContactEmail", "pContactID=" + Data.kGuest));
            // An unknown contact gives an empty string rather than null.
            Assert.Equal("", (string)Get("GetContactEmail", "pContactID=799999"));
            Assert.Equal("W7 Acme Travel", (string)Get("GetAccountName", "pAccountID=" + Data.kAgent));
        }

        [Fact]
        public void BillToChecksCountTheLinesOfAnAccountOrContactAndMoveAContactsOpenLines()
        {
            DateTime lDay = new DateTime(1973, 4, 1);
            Data.Reservation(700121, 3, lDay);
            Data.Reservation(700122, 2, lDay.AddDays(10));
            // The bilker, with no account, has night 850, an EFT payment of -300 and a minibar
            // charge of 120; the guest has a conference room charge of 500 on the agent's account.
            Data.Line(700121, 700121, Data.kBilker, -1, 850, lDay, "Night 1");
            Data.Line(700122, 700121, Data.kBilker, -1, -300, lDay, "", "PaymentTypeID=" + Data.kEFT);
            Data.Line(700123, 700121, Data.kGuest, Data.kAgent, 500, lDay, "Conference room");
            Data.Line(700124, 700121, Data.kBilker, -1, 120, lDay, "Minibar");
            Db.Execute("INSERT INTO SdInvoices (InvoiceID, AccountID, Amount, IsCancelled) VALUES (700121, " + Data.kAgent + ", 500, 0), (700122, NULL, 120, 0)");
            Db.Execute("INSERT INTO SxInvoiceTransaction (InvoiceID, TransactionID, IsCancelled) VALUES (700121, 700123, 0), (700122, 700124, 0)");
            string lAccount = "pResID=700121&pAccountID=" + Data.kAgent + "&pContactID=-1", lContact = "pResID=700121&pAccountID=-1&pContactID=" + Data.kBilker;

            Assert.True((bool)Get("TransactionInvoicedOnBillAccount", lAccount));
            // Of the bilker's lines only the minibar, 700124, is invoiced.
            Assert.Equal(1, (int)Get("GetInvoicedTransactions", "pResID=700121&pAccID=-1&pContactID=" + Data.kBilker));
            // The bilker's three lines on 700121 are 700121, 700122 and 700124.
            Assert.Equal(3, (int)Get("GetResTransactions", "pResID=700121&pAccID=-1&pContactID=" + Data.kBilker));
            // The guest's only line, 700123, carries the agent's account, and the test expects
            // none to count for the guest with no account.
            Assert.False((bool)Get("CheckTransactionsExist", "pResID=700121&pAccountID=-1&pContactID=" + Data.kGuest));
            // Contact balance is the bilker's lines, 850 - 300 + 120 = 670; the account balance
            // below is the agent's single line of 500.
            Assert.Equal(670m, (decimal)Get("GetReservationContactAccountBalance", "pReservationID=700121&pContactID=" + Data.kBilker + "&pAccountID=" + Data.kAgent + "&pReturnContactBalance=true"));
            Assert.Equal(500m, (decimal)Get("GetReservationContactAccountBalance", "pReservationID=700121&pContactID=" + Data.kBilker + "&pAccountID=" + Data.kAgent + "&pReturnContactBalance=false"));

            Get("TransferContactTransactionsToReservation", "pResID=700121&pNewResID=700122&pContactID=" + Data.kBilker + "&pActiveUserID=" + Data.kUser);
            Assert.Equal("700121:700122/700122:700122/700123:700121/700124:700121", String.Join("/", Db.Rows("SELECT TransactionID, ReservationID FROM SdTransactions WHERE TransactionID BETWEEN 700121 AND 700124 ORDER BY TransactionID").Select(R => R[0] + ":" + R[1])));
            // The same question about the bilker, now on 700122: none of the moved lines is
            // invoiced.
            Assert.False((bool)Get("TransactionInvoicedOnBillAccount", lContact.Replace("700121&", "700122&")));
            // With pSearchDates false the 2000-01-01 dates are ignored; the log entry names the
            // contact, the count of 2 and the source reservation.
            Assert.Contains("2 transactions of Piet Sevenskelm moved from reservation 700121", (string)Get("GetActivities", "pStartDate=2000-01-01&pEndDate=2000-01-01&pResID=700122&pTableName=&pSearchDates=false")[0]["Description"]);
            // A target reservation that does not exist makes the call throw; Assert.Throws matches
            // exactly the type Exception, not a subclass.
            Assert.Throws<Exception>(() => Get("TransferContactTransactionsToReservation", "pResID=700121&pNewResID=799999&pContactID=" + Data.kBilker + "&pActiveUserID=" + Data.kUser));
        }

        [Fact]
        public void UndesirablesAreTheRedFlaggedContactsAndShowWhy()
        {
            Data.Basics();
            // A last name sent in capitals still finds Sevenskelm, and Reason carries the
            // contact's Comment.
            JToken lFound = Post("SearchUndesirablesTable", "", new JObject() { { "Lastname", "SEVENSKELM" } });
            Assert.Equal("Left without paying", (string)lFound.Single()["Reason"]);
            Assert.Equal(Data.kBilker, (int)Post("SearchUndesirablesTable", "", new JObject() { { "TelNumber", "0839997777" } }).Single()["ContactID"]);
            // The guest's name matches, but her RedFlag is 0, so the search returns nothing.
            Assert.Empty(Post("SearchUndesirablesTable", "", new JObject() { { "Lastname", "Sevenguest" } }));
            Assert.Equal("Sevenskelm", (string)Get("UndesirableMoreInfoLoad", "pContactID=" + Data.kBilker)["Lastname"]);
            // For a contact who is not red-flagged, the loader gives ContactID -1.
            Assert.Equal(-1, (int)Get("UndesirableMoreInfoLoad", "pContactID=" + Data.kGuest)["ContactID"]);

            Data.Reservation(700131, 4, new DateTime(1973, 5, 1));
            Db.Execute("INSERT INTO SxReservationContacts (ReservationID, ContactID) VALUES (700131, " + Data.kGuest + ")");
            JToken lPerson = Get("LoadPersonSearchDetails", "pContactID=" + Data.kGuest);
            Assert.Equal("8001015009087", (string)lPerson["IDNo"]);
            // At least one rather than exactly one, because other tests in this class also book
            // this guest through Reservation.
            Assert.True((int)lPerson["NumberOfStays"] >= 1);
            Assert.False((bool)lPerson["RedFlag"]);
        }

        [Fact]
        public void RoomStatusNamesTheStatusAndTheGuestCheckedIn()
        {
            Data.Basics();
            Db.Execute("INSERT INTO SdlProductStatuses (ProductStatusID, Description) VALUES (700141, 'W7 Dirty')");
            Db.Execute("INSERT INTO SdlProducts (ProductID, Name, ProductTypeID, IsActive, ProductStatusID) VALUES (700141, 'W7 Room 2', " + Data.kRooms + ", 1, 700141)");
            Db.Execute("INSERT INTO SdReservations (ReservationID, ContactID, ProductID, ReservationStatusID, DateArrival, DateDepart, IsActive) VALUES (700141, " + Data.kGuest + ", 700141, 3, '1973-06-01', '1973-06-03', 1)");
            JToken lStatus = Get("GetRoomStatus", "pProductID=700141");
            // mGuestName joins the guest's Firstname and Lastname with a space.
            Assert.Equal("W7 Dirty/700141/Thandi Sevenguest", lStatus["mStatus"] + "/" + lStatus["mReservationID"] + "/" + lStatus["mGuestName"]);
            // An unknown product gives mProductID -1.
            Assert.Equal(-1, (int)Get("GetRoomStatus", "pProductID=799999")["mProductID"]);
        }

        [Fact]
        public void CalendarSettingsAreTheUsersOwnOrTheDefaults()
        {
            Db.Execute("INSERT INTO SdUserCalendarProperties (UserID, DaysShown, CellWidth, ShowRoomTypes, ShowTempStorage) VALUES (700151, 21, 55, 0, 1)");
            JToken lMine = Get("GetUserCalendarProperties", "pUserID=700151");
            Assert.Equal("21/55/False", lMine["DaysShown"] + "/" + lMine["CellWidth"] + "/" + lMine["ShowRoomTypes"]);
            // A user with no row of their own gets the defaults, here 14 days shown.
            Assert.Equal(14, (int)Get("GetUserCalendarProperties", "pUserID=799999")["DaysShown"]);
        }
    }
}
