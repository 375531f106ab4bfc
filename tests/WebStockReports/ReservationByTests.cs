/*
 * Checks the reservations-by reports reached through the web actions. Each test seeds reservations
 * arriving on its own day in 2046, with folio numbers sharing a four-digit prefix, posts the
 * report for that one day with mByArrival, and reads back which folios are listed and under which
 * heading. The helpers at and folios turn rows, keyed by their first cell, into positions and
 * folio lists. A heading found exactly one row above a folio shows how the report grouped it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lordalia.Tests.StockAndRevenueReports;
using Newtonsoft.Json.Linq;
using SdlUtils;
using TorteBex.Reservations;
using Xunit;
using static Lordalia.Tests.WebStockReports.WebStockReportsData;

namespace Lordalia.Tests.WebStockReports
{
    /// <summary>The reservations-by reports (TorteBex.Reservations.ReservationBy), one test a way of selecting.</summary>
    [Collection("Program")]
    public class ReservationByTests
    {
        /// <summary>
        /// Request body that selects reservations by arrival date.
        /// </summary>
        static readonly JObject mByArrival = new JObject() { { "ByArrival", true } };

        /// <summary>
        /// Index of the first row whose first cell is exactly pText, or -1 if there is none;
        /// comparing two results checks their order.
        /// </summary>
        static int at(List<string[]> pRows, string pText)
        {
            return pRows.FindIndex(R => R[0] == pText);
        }

        /// <summary>The folios listed, in order.</summary>
        static List<int> folios(List<string[]> pRows, int pFrom)
        {
            // Keeps rows whose first cell has seven characters and starts with the first four
            // digits of pFrom, in report order. For 1420000 that is any 1420xxx, so folios from
            // other tests are left out.
            return pRows.Where(R => R[0].Length == 7 && R[0].StartsWith(pFrom.ToString().Substring(0, 4))).Select(R => Int32.Parse(R[0])).ToList();
        }

        [Fact]
        public void ByStatusListAndVoucherGroupTheReservationsArriving()
        {
            DateTime lArrival = new DateTime(2046, 4, 5);
            // Vera gets voucher V14 and no status set here; Pia gets status 1 and Xena status 5.
            Reservation(1420001, kRoom, "Vera", lArrival, lArrival.AddDays(1), ", Voucher", ", 'V14'");
            Reservation(1420002, kRoom2, "Pia", lArrival, lArrival.AddDays(1), ", ReservationStatusID", ", 1");
            Reservation(1420003, kRoom2, "Xena", lArrival, lArrival.AddDays(1), ", ReservationStatusID", ", 5");
            string lApril = Period(lArrival, lArrival);

            List<string[]> lStatus = PostSheet("GenerateReservationByStatusReport", lApril + "&pReservationStatus=0", mByArrival);
            // Status 0 brings in Vera and Pia but not Xena with status 5.
            Assert.Equal(new[] { 1420001, 1420002 }, folios(lStatus, 1420000));
            // Vera is listed under Confirmed and Pia under Provisional, with Confirmed first.
            Assert.True(at(lStatus, "Confirmed") < at(lStatus, "1420001") && at(lStatus, "1420001") < at(lStatus, "Provisional") && at(lStatus, "Provisional") < at(lStatus, "1420002"));
            Assert.Equal(new[] { 1420003 }, folios(PostSheet("GenerateReservationByStatusReport", lApril + "&pReservationStatus=5", mByArrival), 1420000));
            Assert.Equal(new[] { 1420001, 1420002 }, folios(PostSheet("GenerateReservationListReport", lApril, mByArrival), 1420000));
            Assert.Equal(new[] { 1420001 }, folios(PostSheet("GenerateReservationByVoucherReport", lApril + "&pVoucher=V14", mByArrival), 1420000));
            // Selecting by creation date over the arrival day finds none of them, so the Grand
            // Total row reads zero.
            Assert.Equal("0 reservation(s)", Sheet.Row(PostSheet("GenerateReservationListReport", lApril, new JObject() { { "ByCreated", true } }), "Grand Total :")[1]);
        }

        [Fact]
        public void ByRateReasonSourceTextNationalityAndRoomGroupUnderTheLookupsName()
        {
            Db.Execute("INSERT INTO SdlRateNames (RateNameID, Name, IsActive, IsPackage) VALUES (1421000, 'Rack 14', 1, 0)");
            Db.Execute("INSERT INTO SdlReservationReasons (ReservationReasonID, Name) VALUES (1421000, 'Holiday 14')");
            Db.Execute("INSERT INTO SdlReferals (ReferalID, Name, IsActive) VALUES (1421000, 'Walk-in 14', 1)");
            Db.Execute("INSERT INTO SdlMarketCategories (MarketCategoryID, Name, IsActive) VALUES (1421000, 'Corporate 14', 1)");
            Db.Execute("INSERT INTO SlCountries (CountryID, Name) VALUES (1421000, 'Utopia 14')");
            DateTime lArrival = new DateTime(2046, 5, 5);
            // Rita carries all four lookups and Sam none, so each report below has to pick her
            // alone.
            Reservation(1421001, kRoom2, "Rita", lArrival, lArrival.AddDays(1), ", RateNameID, ReservationReasonID, ReferalID, MarketCategoryID", ", 1421000, 1421000, 1421000, 1421000");
            Reservation(1421002, kRoom, "Sam", lArrival, lArrival.AddDays(1));
            // Her contact gets the country that the nationality report selects.
            Db.Execute("UPDATE SdContacts SET CountryID = 1421000 WHERE ContactID = 1421001");
            string lMay = Period(lArrival, lArrival);

            // Each entry gives the action, its query and the heading the folio must sit under;
            // Suite 14B is the name of kRoom2, Rita's room.
            string[][] lReports =
            {
                new[] { "GenerateReservationByRateReport", "&pSelectedRate=1421000", "Rack 14" }, new[] { "GenerateReservationByReasonReport", "&pResReason=1421000", "Holiday 14" },
                new[] { "GenerateReservationByBusinessSourceReport", "&pBusSource=1421000&pUseRepServer=false", "Walk-in 14" },
                new[] { "GenerateReservationByResText1Report", "&pResText1=1421000&pUseRepServer=false", "Corporate 14" },
                new[] { "GenerateReservationByNationalityReport", "&pNationality=1421000&pUseRepServer=true", "Utopia 14" },
                new[] { "GenerateReservationByRoomReport", "&pRoom=" + kRoom2 + "&pUseRepServer=false", "Suite 14B" }
            };
            foreach (string[] lReport in lReports)
            {
                // The heading must be exactly one row above the folio.
                List<string[]> lRows = PostSheet(lReport[0], lMay + lReport[1], mByArrival);
                Assert.Equal(new[] { 1421001 }, folios(lRows, 1421000));
                Assert.Equal(at(lRows, "1421001") - 1, at(lRows, lReport[2]));
            }
        }

        /// <summary>Own website 1422000 is the venue's for this test only: its hub record goes again, so the channel tests find the hub as they left it.</summary>
        [Fact]
        public void OwnWebsiteListsTheReservationsOfTheVenuesOwnChannel()
        {
            DateTime lArrival = new DateTime(2046, 6, 5);
            Reservation(1422001, kRoom, "Web", lArrival, lArrival.AddDays(1), ", ChannelID", ", 1422000");
            // Bookie comes through channel 84 and must stay out.
            Reservation(1422002, kRoom2, "Bookie", lArrival, lArrival.AddDays(1), ", ChannelID", ", 84");
            string lMessage;
            // Registers channel 1422000 as the venue's own website with no rates or products; if
            // this fails, the returned message becomes the assertion's text.
            Assert.True(ChannelManagement.VenueChannels.UploadVenueChannels(new[] { new ChannelManagement.ChannelManagementStructs.VenueChannelInfo()
            {
                mChannel = new ChannelManagement.Classes.SdlChannel() { ChannelID = 1422000, Name = "Own site 14", OwnWebsiteChannel = true },
                mVenueChannel = new ChannelManagement.Classes.SdlVenueChannel() { ChannelID = 1422000, VenueID = SdlCache.ActiveVenue.VenueID, Rates = new List<ChannelManagement.Classes.SdlVenueChannel.VenueChannelRatesStruct>() },
                ProductIDs = new List<int>()
            } }, out lMessage), lMessage);
            // The finally block runs the clean-up whether or not the assertion throws.
            try
            {
                Assert.Equal(new[] { 1422001 }, folios(PostSheet("GenerateOwnWebsiteReport", Period(lArrival, lArrival), mByArrival), 1422000));
            }
            finally
            {
                Db.Execute("DELETE FROM HubRecords WHERE Kind = 'VenueChannel' AND ChannelID = 1422000");
            }
        }

        [Fact]
        public void ByEmployeeGroupsUnderWhoMadeOrLastChangedTheReservation()
        {
            DateTime lArrival = new DateTime(2046, 7, 5);
            // The clerk created Made and changed Changed.
            Reservation(1423001, kRoom, "Made", lArrival, lArrival.AddDays(1), ", CreatedUserID", ", " + kClerk);
            Reservation(1423002, kRoom2, "Changed", lArrival, lArrival.AddDays(1), ", ChangedUserID", ", " + kClerk);
            string lJuly = Period(lArrival, lArrival) + "&pEmployee=" + kClerk;
            // pCreatedEmployee=true matches by creator and lists the folio under the clerk's name,
            // Una User.
            List<string[]> lMade = PostSheet("GenerateReservationByEmployeeReport", lJuly + "&pCreatedEmployee=true", mByArrival);
            Assert.Equal(new[] { 1423001 }, folios(lMade, 1423000));
            Assert.True(at(lMade, "Una User") >= 0);
            // With false the match is by last change, so only Changed is listed.
            Assert.Equal(new[] { 1423002 }, folios(PostSheet("GenerateReservationByEmployeeReport", lJuly + "&pCreatedEmployee=false", mByArrival), 1423000));
        }

        /// <summary>The selections that WEBController.RevenueReports calls.</summary>
        [Fact]
        public void ByRoomTypeTypeProvinceBookedByAndPayResponsibility()
        {
            // 1424000 is complimentary and 1424001 is not.
            Db.Execute("INSERT INTO SdlReservationTypes (ReservationTypeID, Name, Code, IsComplimentary, IsActive) VALUES (1424000, 'Comp 14', 'C14', 1, 1), (1424001, 'Leisure 14', 'L14', 0, 1)");
            Db.Execute("INSERT INTO SlProvinces (ProvinceID, CountryID, Name) VALUES (1424000, 1424000, 'North 14')");
            Db.Execute("INSERT INTO SdAccounts (AccountID, Name, AccountTypeID, IsActive) VALUES (1424000, 'Agent 14', 1, 1)");
            DateTime lArrival = new DateTime(2046, 8, 5);
            // Paying has the leisure type and Agent 14 as both its other and its agent account;
            // Free is complimentary and has no accounts.
            Reservation(1424001, kRoom, "Paying", lArrival, lArrival.AddDays(1), ", ReservationTypeID, Other_AccountID, Agent_AccountID", ", 1424001, 1424000, 1424000");
            Reservation(1424002, kRoom2, "Free", lArrival, lArrival.AddDays(1), ", ReservationTypeID", ", 1424000");
            // Paying's contact gets the postal country and province that the province report asks
            // for.
            Db.Execute("UPDATE SdContacts SET AddressPostalCntryID = 1424000, AddressPostalProv = 'North 14' WHERE ContactID = 1424001");
            string lAugust = Period(lArrival, lArrival) + "&pUseRepServer=false";
            // Posts action A for the August day with extra query Q and returns the 1424xxx folios.
            Func<string, string, List<int>> lFolios = (A, Q) => folios(PostSheet(A, lAugust + Q, mByArrival), 1424000);

            // Both rooms are of kRoomType, so both reservations are listed.
            Assert.Equal(new[] { 1424001, 1424002 }, lFolios("GenerateReservationByRoomTypeReport", "&pRoomType=" + kRoomType));
            // Type -1 with complimentary types left out leaves only Paying.
            Assert.Equal(new[] { 1424001 }, lFolios("GenerateReservationByTypeReport", "&pType=-1&pIncCompTypes=false"));
            Assert.Equal(new[] { 1424001 }, lFolios("GenerateReservationByProvinceReport", "&pCountry=1424000&pProvince=1424000"));
            // Selecting guests only leaves Free, which has no account.
            Assert.Equal(new[] { 1424002 }, lFolios("GenerateReservationByBookedByReport", "&pBookedBy=-1&pAll=false&pAccount=false&pCompany=false&pGuest=true"));
            // Selecting company 1424000 lists Paying under the account's name.
            List<string[]> lBookedBy = PostSheet("GenerateReservationByBookedByReport", lAugust + "&pBookedBy=1424000&pAll=false&pAccount=false&pCompany=true&pGuest=false", mByArrival);
            Assert.Equal(at(lBookedBy, "1424001") - 1, at(lBookedBy, "Agent 14"));
            Assert.Equal(new[] { 1424001 }, lFolios("GenerateReservationByPayResponsibilityReport", "&pBookedBy=1424000&pAll=false&pAccount=true&pCompany=false"));
        }
    }
}
