/*
 * Checks the rate and room lookups of the booking screens against the seeded rack, conference and
 * spa package rates and the deluxe, day-room and ghost room types. Rate tests cover daily pricing,
 * package and product links, which rate names a product may use over a date range, and custom
 * rates. Room tests cover type names and descriptions, classification flags, quote and report room
 * lists, the charge tree and the booking wizard's free rooms. Several unknown IDs are checked to
 * return -1 or a default object rather than nothing.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static Lordalia.Tests.POS.Pos;
using static Lordalia.Tests.WebFrontDeskLookups.Data;

namespace Lordalia.Tests.WebFrontDeskLookups
{
    /// <summary>Rate lookups and pricing, and the product and room-type lookups of the booking screens (WEBController.FrontDeskLookups).</summary>
    [Collection("Program")]
    public class RateAndRoomTests
    {
        public RateAndRoomTests()
        {
            Seed();
        }

        [Fact]
        public void RatesArePricedLinkedAndNamed()
        {
            // Four rows come back for the deluxe type over the 10th and 11th. Room 11's unit price
            // is 1000, and the W16 Deluxe row carries 400 per adult.
            JToken lDays = Get("GetRateDisplayDetails", "pRateNameID=" + kRack + "&pProductTypeID=" + kDeluxe + "&pStartDate=2033-03-10&pEndDate=2033-03-11");
            Assert.Equal(4, lDays.Count());
            Assert.Equal(1000m, (decimal)lDays.First(D => (int)D["ProductID"] == kRoom11)["Unit"]);
            Assert.Equal(400m, (decimal)lDays.First(D => (string)D["ProductName"] == "W16 Deluxe")["Adultpp"]);
            Assert.True((bool)Get("GetRateIsPackage", "pRateNameID=" + kSpaPackage));
            // Rack is linked to room 12 but not to the day room.
            Assert.True((bool)Get("IsRateLinkedToProduct", "pProductID=" + kRoom12 + "&pRateNameID=" + kRack));
            Assert.False((bool)Get("IsRateLinkedToProduct", "pProductID=" + kDay21 + "&pRateNameID=" + kRack));
            // The same span in April yields no rooms under rack.
            Assert.Equal(new[] { kRoom11, kRoom12, kRoom13 }, Get("GetAccommodationProducts", "pRateNameID=" + kRack + "&pStartDate=2033-03-10&pEndDate=2033-03-12").Select(P => (int)P));
            Assert.Empty(Get("GetAccommodationProducts", "pRateNameID=" + kRack + "&pStartDate=2033-04-10&pEndDate=2033-04-12"));
            Assert.Equal("W16 Spa package", (string)Get("GetRateName", "pRateNameID=" + kSpaPackage));
            // Room 11 and room 12 get different rate types, 0 and 1, on the same rate and day.
            Assert.Equal(0, (int)Get("GetRateType", "pProductID=" + kRoom11 + "&pRateNameID=" + kRack + "&pDate=2033-03-10"));
            Assert.Equal(1, (int)Get("GetRateType", "pProductID=" + kRoom12 + "&pRateNameID=" + kRack + "&pDate=2033-03-10"));
            // Exactly one automated rate matches the spa package, and it carries only the spa
            // product type.
            JToken lAutomated = Get("GetAutomatedCorrRateNames").Single(R => (int)R["RateNameID"] == kSpaPackage);
            Assert.Equal(new[] { kSpa }, lAutomated["ProductTypeIDs"].Select(T => (int)T));
        }

        [Fact]
        public void RateNamesLeaveOutDeviceConferenceAndUnpricedRates()
        {
            // The calls differ only in pAccomOnly, pForConference and the dates.
            string lQuery = "pProductID=" + kRoom11 + "&pAccountID=" + kAgent + "&pRateType=Rate&pStartDate=2033-03-10&pEndDate=2033-03-12&pCurrentApp=LordaliaWCF&pAccomOnly=";
            // The conference rate appears only when pForConference is true, listed before rack.
            Assert.Equal(new[] { kRack }, Get("GetRateNames", lQuery + "true&pForConference=false").Select(R => (int)R["RateNameID"]));
            Assert.Equal(new[] { kConference, kRack }, Get("GetRateNames", lQuery + "true&pForConference=true").Select(R => (int)R["RateNameID"]));
            // Replace moves both dates to 2034 (2034-03-10 and 2034-03-12), and no rate is offered
            // there.
            Assert.Empty(Get("GetRateNames", lQuery.Replace("2033-03-1", "2034-03-1") + "true&pForConference=false"));
            // For the massage, with account 0 and pRateType=Package, only the spa package is
            // offered.
            Assert.Equal(new[] { kSpaPackage }, Get("GetRateNames", "pProductID=" + kMassage + "&pAccountID=0&pRateType=Package&pAccomOnly=false&pForConference=false&pCurrentApp=LordaliaWCF&pStartDate=2033-03-10&pEndDate=2033-03-10")
                                                .Select(R => (int)R["RateNameID"]));
        }

        [Fact]
        public void CustomRateIsLoadedAndAnUnknownOneIsNew()
        {
            // A custom rate of 850 for room 11, from the 10th to the 13th.
            Db.Execute("INSERT INTO SdCustomRates (CustomRateID, ProductID, RateType, Unit, Description, DateFrom, DateTo) VALUES (800001, " + kRoom11 + ", 0, 850, 'Returning guest', '2033-03-10', '2033-03-13')");
            JToken lRate = Get("GetCustomRate", "pCustomRateID=800001");
            Assert.Equal(850m, (decimal)lRate["Unit"]);
            Assert.Equal(kRoom11, (int)lRate["ProductID"]);
            // An unknown ID returns an object with CustomRateID -1 rather than null.
            Assert.Equal(-1, (int)Get("GetCustomRate", "pCustomRateID=800999")["CustomRateID"]);
        }

        [Fact]
        public void ProductAndRoomTypeLookups()
        {
            Assert.Equal("W16 Deluxe", (string)Get("GetProductTypeName", "pProductTypeID=" + kDeluxe));
            Assert.Equal("Deluxe rooms", (string)Get("GetProductTypeDescription", "pProductTypeID=" + kDeluxe));
            Assert.Equal(kDayRoom, (int)Get("GetProductTypeID", "pProductID=" + kDay21));
            // An unknown product gives -1 as its type ID.
            Assert.Equal(-1, (int)Get("GetProductTypeID", "pProductID=800999"));
            Assert.Equal("W16 Day room", (string)Get("GetProductTypeNameFromProductID", "pProductID=" + kDay21));
            Assert.Equal("Rooms by the hour", (string)Get("GetProductTypeDescriptionFromProductID", "pProductID=" + kDay21));
            // In the full type list, the ghost type carries IsGhostRoom=true.
            Assert.Contains(Get("GetAllProductTypes"), T => (int)T["ProductTypeID"] == kGhost && (bool)T["IsGhostRoom"]);
            Assert.True((bool)Get("IsAccommodation", "pProductID=" + kRoom11));
            Assert.True((bool)Get("IsNonAccommodation", "pProductID=" + kMassage));
            Assert.False((bool)Get("IsConference", "pProductID=" + kRoom11));
            Assert.True((bool)Get("HasVisibleNon24HourRooms"));
            // rooms let by the night for a quote, not the ghost room; the hourly room apart
            Assert.Equal(new[] { kRoom11, kRoom12, kRoom13 }, Get("GetQuoteAccommodationRooms", "p24HourRooms=true").Where(R => (int)R["ProductID"] / 1000 == 800).Select(R => (int)R["ProductID"]));
            Assert.Equal(new[] { kDay21 }, Get("GetQuoteAccommodationRooms", "p24HourRooms=false").Where(R => (int)R["ProductID"] / 1000 == 800).Select(R => (int)R["ProductID"]));
            // Leaving out ghost and hourly room types leaves only deluxe. Including both gives all
            // three seeded types.
            Assert.Equal(new[] { kDeluxe }, Get("GetIncomeCompReportRoomTypes", "pInclGhostRooms=false&pInclHourlyRooms=false").Where(T => (int)T["TypeID"] / 1000 == 800).Select(T => (int)T["TypeID"]));
            Assert.Equal(3, Get("GetIncomeCompReportRoomTypes", "pInclGhostRooms=true&pInclHourlyRooms=true").Count(T => (int)T["TypeID"] / 1000 == 800));
            // the charge tree: of the rooms only the reservation's own
            JToken lTree = Get("GetChargesTreeViewData", "pRoomID=" + kRoom12 + "&ActiveTerminalID=0");
            // Only room 12 sits under the deluxe node, while the massage appears as a product node
            // in the same tree.
            Assert.Equal(new[] { kRoom12 }, lTree.Where(N => (int)N["ParentID"] == kDeluxe).Select(N => (int)N["ID"]));
            Assert.Contains(lTree, N => (int)N["ID"] == kMassage && (bool)N["IsProduct"]);
        }

        [Fact]
        public void WizardOffersFreeRoomsAndStatusesAreCounted()
        {
            // For the 11th to the 12th, the deluxe type is not offered. From the 12th to the 14th,
            // it is offered with rooms 12 and 13 free.
            Assert.DoesNotContain(Get("GetWizardAccommodationProducts", "p24HourRooms=true&pStartDate=2033-03-11&pEndDate=2033-03-12"), T => (int)T["ProductTypeID"] == kDeluxe);
            JToken lDeluxe = Get("GetWizardAccommodationProducts", "p24HourRooms=true&pStartDate=2033-03-12&pEndDate=2033-03-14").Single(T => (int)T["ProductTypeID"] == kDeluxe);
            Assert.Equal(new[] { kRoom12, kRoom13 }, lDeluxe["FreeProductIDs"].Select(P => (int)P));
            // Room 11 has one reservation in status 2. Ignoring the stay gives 0, so the stay is
            // that reservation.
            Assert.Equal(1, (int)Get("CountReservationStatusOnProduct", "pProductID=" + kRoom11 + "&pResStatusID=2&pIgnoreResID=0"));
            Assert.Equal(0, (int)Get("CountReservationStatusOnProduct", "pProductID=" + kRoom11 + "&pResStatusID=2&pIgnoreResID=" + kStay));
            // A newly inserted status appears in the status list.
            Db.Execute("INSERT INTO SdlReservationStatuses (ReservationStatusID, Description, FontColor, FillColor) VALUES (800001, 'W16 Hold', 0, 0)");
            Assert.Contains(Get("GetReservationStatuses"), S => (int)S["ReservationStatusID"] == 800001);
        }
    }
}
