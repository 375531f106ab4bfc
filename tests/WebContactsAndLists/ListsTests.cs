/*
 * Checks the reference-list, caption, security, activity-log and helper actions by inserting rows
 * with W7-prefixed names in the 7002xx block and reading them back through Get. The lists also
 * hold rows from other data, so the names helper keeps only W7 entries. Each assertion then sees
 * just the rows its test added, in the order the action returns them. The venue test changes the
 * shared first venue row and puts its values back in a finally block, so later tests read the
 * original captions.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static Lordalia.Tests.POS.Pos;

namespace Lordalia.Tests.WebContactsAndLists
{
    /// <summary>WEBController.ContactsAndLists's reference lists, venue captions, app securities, the activity log's categories and the small helpers.</summary>
    [Collection("Program")]
    public class ListsTests
    {
        /// <summary>
        /// Joins, in the order given, the pName field of every element that starts with "W7"; the
        /// lookup lists use the default lowercase "name", and the other lists pass "Name" or
        /// "Code".
        /// </summary>
        static string names(JToken pList, string pName = "name")
        {
            return String.Join(",", pList.Select(E => (string)E[pName]).Where(N => N.StartsWith("W7")));
        }

        [Fact]
        public void LookupListsReadTheSharedElementsTheActiveTitlesAndTheCountries()
        {
            Data.Basics();
            // One active title and one inactive; only the active one is expected from
            // GetLookupTitles.
            Db.Execute("INSERT INTO SdlTitles (TitleID, Name, IsActive) VALUES (700201, 'W7 Dr', 1), (700202, 'W7 Sir', 0)");
            // All the lookups share one table keyed by LookupName, so ElementID 700201 repeats
            // across names.
            Db.Execute("INSERT INTO SlLookupElements (LookupName, ElementID, Name) VALUES ('Languages', 700201, 'W7 isiXhosa'), ('Languages', 700202, 'W7 Afrikaans'), ('Religions', 700201, 'W7 Buddhist'), " +
                       "('Statuses', 700201, 'W7 Married'), ('Ethnicities', 700201, 'W7 Nguni'), ('RelationshipTypes', 700201, 'W7 Spouse')");
            Db.Execute("INSERT INTO SlCountries (CountryID, Name) VALUES (700201, 'W7 Lesotho')");
            Assert.Equal("W7 Dr", names(Get("GetLookupTitles")));
            // isiXhosa is inserted first, yet Afrikaans comes back first: the list is expected in
            // name order.
            Assert.Equal("W7 Afrikaans,W7 isiXhosa", names(Get("GetLookupLanguages")));
            Assert.Equal("W7 Buddhist/W7 Married/W7 Nguni/W7 Spouse", names(Get("GetLookupReligions")) + "/" + names(Get("GetLookupStatuses")) + "/" + names(Get("GetLookupEthnicities")) + "/" +
                         names(Get("GetLookupRelationshipTypes")));
            Assert.Equal("W7 Lesotho", names(Get("GetCountries"), "Name"));
        }

        [Fact]
        public void ChoicesAreReadActiveOrInactiveAsAsked()
        {
            // In each table that has IsActive, the ID ending in 1 is active and the one ending in
            // 2 is not, so pIsActive decides which of the two comes back.
            Db.Execute("INSERT INTO SdlMarketCategories (MarketCategoryID, Name, IsActive) VALUES (700211, 'W7 Corporate', 1), (700212, 'W7 Old market', 0)");
            Db.Execute("INSERT INTO SdlReservationText3s (ReservationTextThreeID, Name, IsActive) VALUES (700211, 'W7 Honeymoon', 1), (700212, 'W7 Wake', 0)");
            Db.Execute("INSERT INTO SdlReservationReasons (ReservationReasonID, Name, IsActive) VALUES (700211, 'W7 Business', 1), (700212, 'W7 Funeral', 0)");
            Db.Execute("INSERT INTO SdlReferals (ReferalID, Name, IsActive) VALUES (700211, 'W7 Radio', 1), (700212, 'W7 Fax', 0)");
            Db.Execute("INSERT INTO SdlReservationTypes (ReservationTypeID, Name, Code, IsComplimentary, IsActive) VALUES (700211, 'W7 Staff', 'W7 STAFF', 1, 1)");
            Db.Execute("INSERT INTO SdlContactText1s (ContactText1ID, Name) VALUES (700211, 'W7 Rotary')");
            Db.Execute("INSERT INTO SdlContactText2s (ContactText2ID, Name) VALUES (700211, 'W7 Die Burger')");
            // pIsActive=false returns only the inactive rows, not all of them.
            Assert.Equal("W7 Old market", names(Get("GetAllMarketCategories", "pIsActive=false"), "Name"));
            Assert.Equal("W7 Corporate", names(Get("GetAllMarketCategories", "pIsActive=true"), "Name"));
            Assert.Equal("W7 Honeymoon", names(Get("GetAllReservationText3s", "pIsActive=true"), "Name"));
            Assert.Equal("W7 Funeral", names(Get("GetReservationReasons", "pIsActive=false"), "Name"));
            Assert.Equal("W7 Business", (string)Get("LoadReservationReason", "pReservationReasonID=700211")["Name"]);
            // An unknown reason gives ReservationReasonID -1.
            Assert.Equal(-1, (int)Get("LoadReservationReason", "pReservationReasonID=799999")["ReservationReasonID"]);
            // GetReferals takes no flag and is expected to give only the active Radio.
            Assert.Equal("W7 Radio", names(Get("GetReferals"), "Name"));
            Assert.Equal("W7 STAFF", names(Get("GetReservationTypes"), "Code"));
            Assert.Equal("W7 Rotary/W7 Die Burger", names(Get("GetAllContactText1s"), "Name") + "/" + names(Get("GetAllContactText2s"), "Name"));
        }

        [Fact]
        public void VenueCaptionsAndNameAreTheVenuesOwn()
        {
            Data.Basics();
            string lColumns = "Name, Child1Text, Child2Text, Child3Text, ReservationText1, ReservationText2, ReservationText3, ReservationText4, ContactText1, ContactText2";
            // Saves the first venue's caption columns; ordering by VenueID makes it the same row
            // as MIN(VenueID) below.
            object[] lWas = Db.Rows("SELECT " + lColumns + " FROM SdVenue ORDER BY VenueID").First();
            int lVenueID = Convert.ToInt32(Data.Scalar("SELECT MIN(VenueID) FROM SdVenue"));
            // Builds the SET list by pairing each column with the value at the same index, e.g.
            // "Name = 'W7 Lodge', Child1Text = 'Baby', …". DBNull becomes NULL, so the restore
            // puts empty captions back as they were.
            Func<object[], string> lSet = V => String.Join(", ", lColumns.Split(',').Select((C, I) => C.Trim() + " = " + (V[I] is DBNull ? "NULL" : "'" + V[I] + "'")));
            Db.Execute("UPDATE SdVenue SET " + lSet(new object[] { "W7 Lodge", "Baby", "Child", "Teen", "Purpose", "Source", "Occasion", "Diet", "Club", "Paper" }) + " WHERE VenueID = " + lVenueID);
            // The finally puts the saved values back even when an assertion fails.
            try
            {
                // These actions take no venue ID; the test expects them to read the row it just
                // changed.
                Assert.Equal("Baby/Teen", (string)Get("GetChildTexts")["Child1Text"] + "/" + (string)Get("GetChildTexts")["Child3Text"]);
                JToken lRes = Get("GetReservationTexts");
                Assert.Equal("Purpose/Diet", lRes["ReservationText1"] + "/" + lRes["ReservationText4"]);
                Assert.Equal("Club/Paper", Get("GetContactTexts")["ContactText1"] + "/" + Get("GetContactTexts")["ContactText2"]);
                Assert.Equal("W7 Lodge", (string)Get("GetVenueName"));
            }
            finally
            {
                Db.Execute("UPDATE SdVenue SET " + lSet(lWas) + " WHERE VenueID = " + lVenueID);
            }
        }

        [Fact]
        public void AppSecuritiesAndWhetherAUserHoldsOne()
        {
            Data.Basics();
            Db.Execute("INSERT INTO SdlAppSecurities (AppSecurityID, Name, Description) VALUES (700221, 'W7 VoidInvoices', 'May void invoices')");
            Db.Execute("INSERT INTO SxUserAppSecurity (UserID, AppSecuretyID) VALUES (" + Data.kUser + ", 700221)");
            Assert.True((bool)Get("UserAppSecurityExist", "pActiveUserID=" + Data.kUser + "&pAppSecurityID=700221"));
            Assert.False((bool)Get("UserAppSecurityExist", "pActiveUserID=" + Data.kUser + "&pAppSecurityID=700222"));
            Assert.Equal("May void invoices", (string)Get("LoadAppSecurity", "pAppSecurityID=700221")["mDescription"]);
            // An unknown security gives mAppSecuretyID 0, not the -1 the other loaders here give.
            Assert.Equal(0, (int)Get("LoadAppSecurity", "pAppSecurityID=799999")["mAppSecuretyID"]);
            Assert.Contains(Get("LoadAllAppSecurities"), A => (int)A["mAppSecuretyID"] == 700221);
        }

        [Fact]
        public void ActivityLogIsReadByDatesAndItsCategoriesByApplication()
        {
            // Two entries for LinkID 700231: one on the searched day, one a month earlier.
            Db.Execute("INSERT INTO SdActivityLog (Activity, CategoryID, LinkID, UserID, DateCreated) VALUES ('W7 room moved', 3, 700231, " + Data.kUser + ", '1973-07-01 10:00'), ('W7 earlier', 3, 700231, " + Data.kUser + ", '1973-06-01 10:00')");
            // With pSearchDates true the search is limited to 1 July, so only the later entry
            // comes back.
            Assert.Equal("W7 room moved", (string)Get("GetActivities", "pStartDate=1973-07-01&pEndDate=1973-07-01&pResID=700231&pTableName=&pSearchDates=true").Single()["Description"]);
            // With pSearchDates false the dates are ignored and both entries come back.
            Assert.Equal(2, Get("GetActivities", "pStartDate=1973-07-01&pEndDate=1973-07-01&pResID=700231&pTableName=&pSearchDates=false").Count());
            // The categories depend on pCurrentApp: the POS set includes StockTakes but not
            // CategoryID 3, and the LordaliaWCF set has exactly 21.
            JToken lPOS = Get("LoadCategories", "pCurrentApp=POS"), lFront = Get("LoadCategories", "pCurrentApp=LordaliaWCF");
            Assert.Contains(lPOS, C => (string)C["Name"] == "StockTakes");
            Assert.DoesNotContain(lPOS, C => (int)C["CategoryID"] == 3);
            Assert.Equal(21, lFront.Count());
        }

        [Fact]
        public void PaymentTypeNamesAndIPAddressesAreChecked()
        {
            Data.Basics();
            Assert.Equal("W7 EFT", (string)Get("GetPaymentTypeName", "pPaymentTypeID=" + Data.kEFT));
            Assert.True((bool)Get("IsValidIPAddress", "pAddress=192.168.1.20"));
            // 300 is outside the 0–255 range of an IPv4 octet.
            Assert.False((bool)Get("IsValidIPAddress", "pAddress=10.0.0.300"));
        }
    }
}
