/*
 * Tests the Rates class: uploading rate values, package extras, calendar display choices and rate
 * rules. Results are checked in the local database and in the records kept by ChannelHub.HubStore.
 * prices() seeds a room rate for next month and a one-product package for today, once per run,
 * after Extras() has set up the shared products. Each test builds a Rates object for a venue, a
 * channel and a property, using -1 where there is no property, and pushes or reads through it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ChannelManagement;
using SdlUtils;
using SdlUtils.Structs;
using Xunit;
using static Lordalia.Tests.Channel.ChannelData;

namespace Lordalia.Tests.Channel
{
    [Collection("Program")]
    public class RatesTests
    {
        /// <summary>
        /// Rate name ID used for the package rows that prices() inserts and that the package tests
        /// look up again.
        /// </summary>
        const int kPackage = 2531;
        /// <summary>
        /// Static, so it outlives the per-test class instances xUnit creates. Once set, later tests
        /// in the run skip the inserts and do not duplicate the rows.
        /// </summary>
        static bool mPrices;
        /// <summary>
        /// First day of the next calendar month; AddMonths rolls from the last month of a year to
        /// the first month of the next.
        /// </summary>
        static readonly DateTime mNextMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(1);

        /// <summary>Prices of the room rate next month, and a package (room plus breakfast) this month.</summary>
        static void prices()
        {
            // Extras() runs before the flag check, so it is called every time. The flag guards
            // only the inserts below.
            Extras();
            if (mPrices)
            {
                return;
            }
            mPrices = true;
            // Room rate for the fifth day of next month (the 1st plus 4 days): RateType 0, Unit
            // 900, Adult1 800, Adult2 1000, Quantity 2. RatesPushedThenReadFromTheHub reads these
            // back at index 4 of the hub's day arrays.
            Db.Execute("INSERT INTO SdRateValues (RateNameID, ProductTypeID, RateType, RateDate, Unit, Adult1, Adult2, Quantity) VALUES (" + kRate + ", " + kRoomType + ", 0, '" + mNextMonth.AddDays(4).ToString("yyyy-MM-dd") + "', 900, 800, 1000, 2)");
            Db.Execute("INSERT INTO SdlRateNames (RateNameID, Name, Description, IsActive, IsPackage) VALUES (" + kPackage + ", 'Bed and breakfast', 'Room with breakfast', 1, 1)");
            // The package's breakfast line: RateType 1 with a per-person price of 120 dated today.
            // PackageWithAPerUnitExtraIsRefusedForIntegrators briefly switches its RateType to 0.
            Db.Execute("INSERT INTO SdRateValues (RateNameID, ProductID, ProductTypeID, RateType, RateDate, Adultpp) VALUES (" + kPackage + ", " + kBreakfast + ", " + kMeals + ", 1, '" + DateTime.Today.ToString("yyyy-MM-dd") + "', 120)");
            SdlCache.ResetAll();
        }

        [Fact]
        public void RatesPushedThenReadFromTheHub()
        {
            prices();
            int lID = Property("Rates Lodge", "BDC-1000");
            Rates lRates = new Rates(VenueID, kBookingCom, lID);
            // The rate must be offered among the channel's selectable rates before it is uploaded.
            Assert.Contains(lRates.GetChannelRateSelection(), R => R.ID == kRate);
            ResponseStruct lResult = lRates.UploadVenueChannelRates(new List<RatesSetup>() { new RatesSetup() { PublictRateID = kRate } }, kUser);
            Assert.True(lResult.Result, lResult.MessageText);

            // Hub rate values are keyed per month as year times 100 plus month, so the month fills
            // the last two digits. Property -1 means the venue-level entry.
            SPMS2CRS.SdhRate lHeld = ChannelHub.HubStore.Values<SPMS2CRS.SdhRate>("RateValues", VenueID, -1, kRate, mNextMonth.Year * 100 + mNextMonth.Month).Single();
            SPMS2CRS.SdhRate.RateValues lRoom = lHeld.mRateVals.Single(V => V.mProductTypeID == kRoomType);
            // Index 4 is the fifth day, matching the row inserted at AddDays(4). mUnit carries the
            // Unit column (900) and mSharing the Adult2 column (1000); Adult1 (800) is not checked
            // here.
            Assert.Equal(900, lRoom.mUnit[4]);
            Assert.Equal(1000, lRoom.mSharing[4]);
            Assert.Equal(2, lRoom.mQuantity[4]);
            // Besides the hub values, the upload records the rate against the venue's Booking.com
            // channel.
            Assert.Equal(kRate, VenueChannels.GetVenueChannel(VenueID, kBookingCom).mVenueChannel.Rates.Single().RateNameID);
        }

        [Fact]
        public void CalendarRatesShownWithTheirChannels()
        {
            prices();
            // The rate is uploaded to Airbnb first, so the rate listing below can name that
            // channel.
            Assert.True(new Rates(VenueID, kAirbnb, -1).UploadVenueChannelRates(new List<RatesSetup>() { new RatesSetup() { PublictRateID = kRate } }, kUser).Result);
            Assert.True(Rates.UpdateCalendarDisplayRates(new List<int>() { kRate }, kUser));
            // With one chosen rate, the venue's stored CalendarDisplay text is just that rate's
            // ID.
            Assert.Equal(kRate.ToString(), SdlCache.ActiveVenueFromDB.CalendarDisplay);

            // Each listed rate carries its calendar display flag, its name and the names of the
            // channels it has been uploaded to.
            ChannelManagementStructs.RateStruct lRate = new Venue(VenueID, -1).GetVenueChannelsRates().Single(R => R.RateNameID == kRate);
            Assert.True(lRate.Display);
            Assert.Contains("Airbnb", lRate.Channels);
            Assert.Equal("Standard", lRate.RateName);
        }

        [Fact]
        public void PackageExtrasUploadedAsHubProducts()
        {
            prices();
            Rates lRates = new Rates(VenueID, kWebsite, -1);
            string lMessage;
            // The package's extras are the products on its rate rows, here the breakfast inserted
            // by prices().
            List<int> lExtras = lRates.GetPackageProducts(kPackage, out lMessage);
            Assert.Contains(kBreakfast, lExtras);
            Assert.True(lRates.UploadPackageProducts(lExtras, kWebsite, kWebsite).Result);
            // Products uploaded as package extras come back from the web list typed "Package
            // Extras" and priced at the package's per-person value of 120.
            SPMS2CRS.SdlProduct lProduct = Products.LoadProductsFromWeb(VenueID).Single(P => P.PMSProductID == kBreakfast);
            Assert.Equal("Package Extras", lProduct.Type);
            Assert.Equal(120, lProduct.Price);
        }

        [Fact]
        public void PackageWithAPerUnitExtraIsRefusedForIntegrators()
        {
            prices();
            // RateType 0 on the extra makes the upload to Airbnb fail. The row is switched back
            // before the asserts so a failing assertion cannot leave the shared row changed for
            // other tests.
            Db.Execute("UPDATE SdRateValues SET RateType=0 WHERE RateNameID=" + kPackage);
            ResponseStruct lResult = new Rates(VenueID, kAirbnb, -1).UploadVenueChannelRates(new List<RatesSetup>() { new RatesSetup() { PublictRateID = kPackage } }, kUser);
            Db.Execute("UPDATE SdRateValues SET RateType=1 WHERE RateNameID=" + kPackage);
            Assert.False(lResult.Result);
            Assert.StartsWith("Package rate selected has an invalid rate for the Extra product, ", lResult.MessageText);
        }

        [Fact]
        public void RestrictionsUploadedThenReadBackByWeekdays()
        {
            Basics();
            DateTime lFrom = new DateTime(2027, 3, 1);
            Rates.RateRules lRules = new Rates.RateRules() { ProductTypeID = kRoomType };
            Rates.RateRuleValues lOff = new Rates.RateRuleValues() { Active = false };
            // Every rule except minimum length of stay is inactive.
            lRules.CloseRoom = lRules.MaxLengthOfStay = lRules.ClosedOnArrival = lRules.ClosedOnDeparture = lRules.MinAdvance = lRules.MaxAdvance = lOff;
            // Minimum stay of 2 over the 14 days from lFrom to lFrom plus 13, only on Saturdays
            // and Sundays, for the standard rate.
            lRules.MinLengthOfStay = new Rates.RateRuleValues() { RuleType = 1, Active = true, Value = 2, FromDate = lFrom, ToDate = lFrom.AddDays(13), PublicRateID = kRate, WeekDays = new Rates.RateRuleWeekDays() { Saturday = true, Sunday = true } };
            // A rule set with every rule inactive is refused, so the upload that follows must
            // carry at least one active rule.
            Assert.False(Rates.UploadRateRules(new Rates.RateRules() { ProductTypeID = kRoomType, CloseRoom = lOff, MinLengthOfStay = lOff, MaxLengthOfStay = lOff, ClosedOnArrival = lOff, ClosedOnDeparture = lOff, MinAdvance = lOff, MaxAdvance = lOff }, VenueID, kAirbnb, -1, kUser));
            Assert.True(Rates.UploadRateRules(lRules, VenueID, kAirbnb, -1, kUser));

            Rates.UploadedRateRule lRule = Assert.Single(Rates.GetUploadedRateRules(kRoomType, kRate, VenueID, kAirbnb));
            Assert.Equal("Min LOS", lRule.RuleText);
            Assert.Equal("2", lRule.Value);
            Assert.Equal(new[] { "Saturday", "Sunday" }, lRule.WeekDays.OrderBy(D => D));
            // lFrom falls on a Monday, so lFrom plus 5 is the first Saturday in the range. The
            // rule read back starts on that day rather than on lFrom.
            Assert.Equal(lFrom.AddDays(5), lRule.FromDate);

            List<SPMS2CRS.RateRule.Rule> lHeld = ChannelHub.HubStore.Values<SPMS2CRS.RateRule.Rule>("RateRule", VenueID, kAirbnb, kRate);
            // Deactivating the held rules by their IDs still leaves them marked active in the hub,
            // each with RuleValue 0, as the next assertions show.
            Assert.True(Rates.DeActivateRateRules(lHeld.Select(R => R.RateRuleID).ToList(), kRate, VenueID, kAirbnb, kUser));
            List<SPMS2CRS.RateRule.Rule> lActive = ChannelHub.HubStore.Values<SPMS2CRS.RateRule.Rule>("RateRule", VenueID, kAirbnb, kRate).Where(R => R.IsActive).ToList();
            Assert.Equal(lHeld.Count, lActive.Count);
            Assert.All(lActive, R => Assert.Equal(0, R.RuleValue));
        }
    }
}
