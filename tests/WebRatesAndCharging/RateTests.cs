/*
 * Checks how rates are written and read: month grids, per-day saves through a channel, weekday
 * overrides, levies added to priced nights, the accounts of a rate, the rates wizard and product
 * search. Most checks read SdRateValues through the unit helper, which looks only at category
 * rows, those with no ProductID, for one rate, category and day. Failures are reached with unknown
 * IDs, a reversed date range or an empty name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ChannelManagement;
using Newtonsoft.Json.Linq;
using SdlUtils;
using Xunit;
using static Lordalia.Tests.POS.Pos;
using static Lordalia.Tests.WebRatesAndCharging.WebRatesAndChargingData;
using ChannelData = Lordalia.Tests.Channel.ChannelData;

namespace Lordalia.Tests.WebRatesAndCharging
{
    /// <summary>month rates, the rate API, overrides, levies and accounts of a rate, the rates wizard and product selection.</summary>
    [Collection("Program")]
    public class RateTests
    {
        public RateTests()
        {
            Ready();
        }

        /// <summary>
        /// Reads the unit price of the category row for one rate and day. pDay goes into the SQL as
        /// a quoted yyyy-MM-dd string, and the category defaults to kDouble.
        /// </summary>
        static decimal unit(int pRateNameID, string pDay, int pProductTypeID = kDouble)
        {
            return Convert.ToDecimal(Scalar("SELECT Unit FROM SdRateValues WHERE ProductID IS NULL AND RateNameID = " + pRateNameID + " AND ProductTypeID = " + pProductTypeID + " AND RateDate = '" + pDay + "'"));
        }

        [Fact]
        public void MonthRatesSavedAndReadAndWrittenByAChannelOfTheVenue()
        {
            // Thirty-one units from 901 to 931, one per day, so day D of the month gets 900 + D.
            JArray lUnits = new JArray(Enumerable.Range(1, 31).Select(D => 900 + D));
            JObject lMonth = Obj("RateNameID", kWinter, "mRateVals", new JArray(Obj("mProductID", -1, "mProductTypeID", kDouble, "mRateType", 0, "mMonth", 5, "mYear", 2053, "mUnit", lUnits)));
            Assert.True((bool)Post("SaveMonthRate", "pIsAccom=true&pProductID=-1&" + kBy, lMonth));
            // Day 5 gets 900 + 5 = 905.
            Assert.Equal(905m, unit(kWinter, "2053-05-05"));
            // An unknown category makes the same month fail.
            lMonth["mRateVals"][0]["mProductTypeID"] = 599999;
            Assert.False((bool)Post("SaveMonthRate", "pIsAccom=true&pProductID=-1&" + kBy, lMonth));

            // GetRates returns one entry per day of the month, 31 here, and the last is 931.
            JToken lRead = Post("GetRates", "pMonth=5&pYear=2053", new JArray(kWinter));
            Assert.Equal(31, lRead.Count());
            Assert.Equal(931m, (decimal)lRead.Last()["Unit"]);

            // the venue's channels as the channel tests put them on the hub
            int lVenue = SdlCache.ActiveVenue.VenueID;
            // Channels are uploaded only when the venue has none, so the test works whether or not
            // the channel tests put them there first.
            if (VenueChannels.GetVenueChannels(lVenue).Count == 0)
            {
                string lMessage;
                // The three channels get empty rate and product lists, and the upload's message is
                // shown if it fails.
                Assert.True(VenueChannels.UploadVenueChannels(new[] { ChannelData.kBookingCom, ChannelData.kAirbnb, ChannelData.kWebsite }.Select(C => new ChannelManagementStructs.VenueChannelInfo()
                {
                    mChannel = new ChannelManagement.Classes.SdlChannel() { ChannelID = C, Name = "Channel " + C, OwnWebsiteChannel = C == ChannelData.kWebsite },
                    mVenueChannel = new ChannelManagement.Classes.SdlVenueChannel() { ChannelID = C, VenueID = lVenue, CurrencyNumber = 710, Rates = new List<ChannelManagement.Classes.SdlVenueChannel.VenueChannelRatesStruct>() },
                    ProductIDs = new List<int>()
                }).ToArray(), out lMessage), lMessage);
            }
            JArray lRates = new JArray(Obj("RateNameID", kWinter, "ProductTypeID", kDouble, "RateDate", "2053-05-06", "Unit", 1250, "Quantity", 3));
            // A channel ID not set up for the venue is refused.
            Assert.False((bool)Post("SaveRates", "pChannelID=599999", lRates));
            // Through a channel of the venue, the rate is written with both its price and its
            // quantity.
            Assert.True((bool)Post("SaveRates", "pChannelID=" + ChannelData.kBookingCom, lRates));
            Assert.Equal(1250m, unit(kWinter, "2053-05-06"));
            Assert.Equal(3, Convert.ToInt32(Scalar("SELECT Quantity FROM SdRateValues WHERE RateNameID = " + kWinter + " AND RateDate = '2053-05-06'")));
        }

        [Fact]
        public void RateOverriddenOnItsWeekdaysByAPercentageOrAPrice()
        {
            // Two rows at 1000 on consecutive days give the override something to change.
            Db.Execute("INSERT INTO SdRateValues (RateNameID, ProductTypeID, RateType, RateDate, Unit) VALUES (" + kWinter + ", " + kDouble + ", 0, '2053-06-06', 1000), (" + kWinter + ", " + kDouble + ", 0, '2053-06-07', 1000)");
            // 6 June 2053 is a Friday, the 7th a Saturday: only Saturdays go up
            Assert.True((bool)Post("OverrideRates", "", Obj("RateNameID", kWinter, "ProductTypeIDs", new JArray(kDouble), "DateFrom", "2053-06-06", "DateTo", "2053-06-07", "WeekDays", new JArray(6), "Value", 10, "IsPercentage", true)));
            // WeekDays [6] limits the 10% rise to the second day: 1000 × 1.1 = 1100, while the
            // first stays at 1000.
            Assert.Equal(new[] { 1000m, 1100m }, new[] { unit(kWinter, "2053-06-06"), unit(kWinter, "2053-06-07") });
            // With no WeekDays and no IsPercentage, Value is a price set on every day of the
            // range, both ends included.
            Assert.True((bool)Post("OverrideRates", "", Obj("RateNameID", kWinter, "ProductTypeIDs", new JArray(kDouble), "DateFrom", "2053-06-07", "DateTo", "2053-06-08", "Value", 750)));
            Assert.Equal(new[] { 750m, 750m }, new[] { unit(kWinter, "2053-06-07"), unit(kWinter, "2053-06-08") });
            // A range that ends before it starts is refused.
            Assert.False((bool)Post("OverrideRates", "", Obj("RateNameID", kWinter, "ProductTypeIDs", new JArray(kDouble), "DateFrom", "2053-06-08", "DateTo", "2053-06-01", "Value", 1)));
        }

        [Fact]
        public void RateLeviesChargedWithTheNightsPricedOrSaved()
        {
            string lBy = "pRateNameID=" + kRack + "&" + kBy;
            // An unknown levy is refused.
            Assert.False((bool)Post("PutLevies", lBy, new JArray(Obj("LevyID", 599999))));
            // kLevy goes on the rack rate as not inclusive, and the lines below show it added
            // after each night.
            Assert.True((bool)Post("PutLevies", lBy, new JArray(Obj("LevyID", kLevy, "IsInclusive", false))));
            JObject lStay = Obj("ReservationID", -1, "ProductID", Room(1), "ContactID", kAnn, "DateArrival", Day(1), "DateDeparture", Day(3), "Adults", 2, "RateNameID", kRack);
            // pDoSave=false returns the priced lines of a stay that is not saved.
            JToken lPriced = Post("ChargeReservation2", "pDoSave=false&" + kBy + "&pActiveTerminalID=DESK&pNoLongStay=false", lStay);
            // Two nights, each followed by its levy line: 1000, 10, 1000, 10.
            Assert.Equal(new[] { 1000m, 10m, 1000m, 10m }, lPriced.Select(T => (decimal)T["Amount"]));
            Assert.Equal(kLevy, (int)lPriced[1]["LevyID"]);

            int lRes = Stay(Room(1), Day(1), Day(3));
            Assert.Equal(4, Charge(lRes).Count());
            // Charging again returns nothing, so nights already charged are not charged twice.
            Assert.Empty(Charge(lRes));
            // The saved lines total 2 × (1000 + 10) = 2020.
            Assert.Equal(2020m, Sum("ReservationID = " + lRes));
        }

        [Fact]
        public void RateNameAndTheAccountsThatBookAtItSaved()
        {
            // Saving an existing rate name updates its description.
            Assert.True((bool)Post("SaveRateName", "", Obj("RateNameID", kWinter, "Name", "W05 Winter", "Description", "Winter 2053", "IsActive", true)));
            Assert.Equal("Winter 2053", Scalar("SELECT Description FROM SdlRateNames WHERE RateNameID = " + kWinter));

            string lBy = "pRateNameID=" + kWinter + "&" + kBy;
            Post("SaveAccountRatesList", lBy, new JArray(Obj("AccountID", kAcme, "CommPerc", 10, "CommDeducted", true), Obj("AccountID", kBeta, "CommPerc", 5)));
            // The second list replaces the first: kAcme's row goes, and kBeta's commission becomes
            // 7.5.
            Post("SaveAccountRatesList", lBy, new JArray(Obj("AccountID", kBeta, "CommPerc", 7.5)));
            // CommDeducted was not sent the second time and reads false. Single proves that only
            // one row is left.
            Assert.Equal(new object[] { kBeta, 7.5m, false }, Db.Rows("SELECT AccountID, CommPerc, CommDeducted FROM SxAccountRates WHERE RateNameID = " + kWinter).Single());
            // An unknown account throws, and the message names it.
            Assert.Contains("Account 599999 does not exist", Assert.ThrowsAny<Exception>(() => Post("SaveAccountRatesList", lBy, new JArray(Obj("AccountID", 599999)))).Message);
        }

        [Fact]
        public void RatesWizardPricesAPeriodOfRoomCategoriesOrProducts()
        {
            JObject lWizard = Obj("RateNameID", kWinter, "Name", "W05 Winter", "DateFrom", "2053-07-01", "DateTo", "2053-07-03", "Rates", new JArray(Obj("ProductTypeID", kDouble, "Unit", 700)));
            JToken lSaved = Post("SaveRoomRateWizardData", kBy, lWizard);
            Assert.True((bool)lSaved["Result"], (string)lSaved["MessageText"]);
            // The last day of the range is priced too, so DateTo is included.
            Assert.Equal(700m, unit(kWinter, "2053-07-03"));
            lWizard["Name"] = "";
            // With the name cleared, the wizard returns this message instead of a result.
            Assert.Equal("The rate needs a name", (string)Post("SaveRoomRateWizardData", kBy, lWizard)["MessageText"]);

            JObject lPeriod = Obj("DateFrom", "2053-07-10", "DateTo", "2053-07-11", "Rates", new JArray(Obj("ProductID", kBreakfast, "RateType", 1, "Adultpp", 130)));
            Assert.True((bool)Post("AddRoomRatePeriod", "pRateNameID=" + kWinter + "&pIsAccom=false&" + kBy, lPeriod)["Result"]);
            // There is one row for each of the two days, both ends included.
            Assert.Equal(2, Db.Rows("SELECT Adultpp FROM SdRateValues WHERE RateNameID = " + kWinter + " AND ProductID = " + kBreakfast + " AND Adultpp = 130").Count);
            // The same period with pIsAccom=true fails for this non-room product.
            Assert.False((bool)Post("AddRoomRatePeriod", "pRateNameID=" + kWinter + "&pIsAccom=true&" + kBy, lPeriod)["Result"]);

            JToken lRooms = Post("GetProductsForProductSelect", "", Obj("AccommodationOnly", true, "SearchText", "W05 Room 2"));
            // A search text that matches one room gives exactly that room.
            Assert.Equal(Room(2), (int)lRooms.Single()["ProductID"]);
            // Filtering by the meals category gives its two products. Sorting makes the check
            // independent of the order the service returns.
            Assert.Equal(new[] { kBreakfast, kWine }, Post("GetProductsForProductSelect", "", Obj("ProductTypeIDs", new JArray(kMeals))).Select(P => (int)P["ProductID"]).OrderBy(P => P));
        }
    }
}
