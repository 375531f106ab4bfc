/*
 * Tests for the month rate grid of a product or category, the price of a reservation's stay, the
 * check-in app's extras and the recording of pre-check-in mails. Each test starts from
 * Data.Basics, and Dispose calls Data.Tidy afterwards.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static Lordalia.Tests.POS.Pos;

namespace Lordalia.Tests.WebCheckInAndInterfaces
{
    /// <summary>WEBController.CheckInAndInterfaces's month rates of a product, the price of a reservation's stay, and the self check-in app's extras and pre-check-in mails.</summary>
    [Collection("Program")]
    public class RateAndCheckInTests : IDisposable
    {
        public void Dispose()
        {
            Data.Tidy();
        }

        [Fact]
        public void AMonthOfAProductsOrACategorysPricesAndWhatAStayComesTo()
        {
            Data.Basics();
            // The room has rates for March 1 and 2. The category has a single row with no product,
            // for March 1.
            Db.Execute("INSERT INTO SdRateValues (RateNameID, ProductID, ProductTypeID, RateType, RateDate, Unit) VALUES (" + Data.kRate + ", " + Data.kRoom + ", " + Data.kRooms + ", 0, '1901-03-01', 500), (" +
                       Data.kRate + ", " + Data.kRoom + ", " + Data.kRooms + ", 0, '1901-03-02', 520), (" + Data.kRate + ", NULL, " + Data.kRooms + ", 0, '1901-03-01', 400)");
            string lMonth = "pMonth=3&pYear=1901&pRateNameID=" + Data.kRate + "&pProductTypeID=" + Data.kRooms;
            JToken lRoom = Get("LoadAllMonthRates3", lMonth + "&pProductID=" + Data.kRoom)["mRateVals"].Single();
            // mUnit holds one value per day, and March 3 has no rate, so it reads 0.
            Assert.Equal(new[] { 500m, 520m, 0m }, lRoom["mUnit"].Take(3).Select(U => (decimal)U));
            JToken lCategory = Get("LoadAllMonthRates3", lMonth + "&pProductID=-1")["mRateVals"].Single();
            // The category row comes back with product 0.
            Assert.Equal(new[] { 0, 400 }, new[] { (int)lCategory["mProductID"], (int)(decimal)lCategory["mUnit"][0] });

            Data.Reservation(1000101, 2, Data.kRoom, new DateTime(1901, 3, 1), new DateTime(1901, 3, 3), "RateNameID=" + Data.kRate);
            Data.Reservation(1000102, 2, Data.kRoom2, new DateTime(1901, 3, 1), new DateTime(1901, 3, 2), "RateNameID=" + Data.kRate);
            // Two nights in the room cost 500 + 520 = 1020. The result is checked with EndsWith
            // because the text has a prefix before the amount.
            Assert.EndsWith("1020.00", (string)Get("GetReservationRatePrice", "pResID=1000101&ActiveTerminalID=T10"));
            // There is no rate for the second room itself, so its one night costs the category's
            // 400.
            Assert.EndsWith("400.00", (string)Get("GetReservationRatePrice", "pResID=1000102&ActiveTerminalID=T10"));
            // A reservation that does not exist gives an empty string.
            Assert.Equal("", (string)Get("GetReservationRatePrice", "pResID=1099999&ActiveTerminalID=T10"));
        }

        [Fact]
        public void TheCheckInAppOffersItsExtrasAndNotesThePreCheckInMailsSent()
        {
            Data.Basics();
            Db.Execute("INSERT INTO SdCheckInAppProducts (ProductID, IsEGuest, Description, Price, DisplayOrder) VALUES (" + Data.kBeer + ", 1, '', 30, 2), (" + Data.kPhone + ", 1, 'W10 Phone card', 50, 1), (" +
                       Data.kRoom2 + ", 0, 'W10 Upgrade', 100, 1)");
            // Keeps only the products from kUser to kBeer so that other app products are ignored.
            // Each item is shown as description:price.
            Func<bool, string> lExtras = E => String.Join(",", Get("GetCheckInAppProducts", "pIsEGuest=" + E).Where(P => (int)P["ProductID"] >= Data.kUser && (int)P["ProductID"] <= Data.kBeer)
                                                                                                         .Select(P => P["Description"] + ":" + (decimal)P["Price"]));
            // Items appear in DisplayOrder, and the beer's empty description is shown as W10 Beer.
            Assert.Equal("W10 Phone card:50,W10 Beer:30", lExtras(true));
            Assert.Equal("W10 Upgrade:100", lExtras(false));

            Data.Reservation(1000111, 2, Data.kRoom, new DateTime(1901, 4, 1), new DateTime(1901, 4, 2));
            Assert.True((bool)Get("UpdatePreCheckInSentDate", "pContactID=" + Data.kGuest + "&pReservationID=1000111&pActiveUserID=" + Data.kUser));
            Assert.Equal(Data.kUser, Convert.ToInt32(Data.Scalar("SELECT PreCheckInSent_UserID FROM SxReservationContacts WHERE ReservationID = 1000111 AND ContactID = " + Data.kGuest)));
            // The second guest is not a contact of this reservation, so nothing is updated and the
            // action returns false.
            Assert.False((bool)Get("UpdatePreCheckInSentDate", "pContactID=" + Data.kGuest2 + "&pReservationID=1000111&pActiveUserID=" + Data.kUser));
        }
    }
}
