/*
 * Seeds, once per test run, the rows the channel tests build on: a venue, two users, a room type
 * with two rooms, a payment type, a rate, and three channels for the venue. Basics does the work
 * behind a static flag, and reading VenueID calls it, so any test that uses the venue triggers the
 * seeding first. Extras and Property build on Basics: one adds a breakfast product only if it is
 * missing, the other saves a new property and returns its ID.
 */
using System.Collections.Generic;
using System.Linq;
using ChannelManagement;
using SdlUtils;

namespace Lordalia.Tests.Channel
{
    /// <summary>The rows no program screen here makes (venue, users, room category and rooms, a payment type), and the venue's channels on the hub.</summary>
    public static class ChannelData
    {
        public const int kMeals = 2511, kBreakfast = 2603;
        /// <summary>
        /// Fixed IDs let tests name the seeded rows directly. kUserNoSurname is seeded with an
        /// empty Lastname for the refusal tests.
        /// </summary>
        public const int kUser = 2501, kUserNoSurname = 2502, kRoomType = 2510, kRoom1 = 2601, kRoom2 = 2602, kPaymentType = 2520, kRate = 2530;
        /// <summary>
        /// Basics registers these three channels for the venue. Only kWebsite is marked as the
        /// own-website channel.
        /// </summary>
        public const int kBookingCom = 84, kAirbnb = 545, kWebsite = 3;
        /// <summary>
        /// Nothing clears this flag, so seeding runs at most once per process.
        /// </summary>
        static bool mReady;

        public static int VenueID
        {
            // Calls Basics first, so the active venue has its seeded rows before any ID is handed
            // out.
            get { Basics(); return SdlCache.ActiveVenue.VenueID; }
        }

        public static void Basics()
        {
            if (mReady)
            {
                return;
            }
            // The flag is set before the inserts, so if a step fails part-way, later calls don't
            // try the seeding again.
            mReady = true;
            Db.EnsureVenue();
            Db.Execute("INSERT INTO SdUsers (UserID, Username, Firstname, Lastname, IsActive) VALUES (" + kUser + ", 'ivan', 'Ivan', 'Interface', 1), (" + kUserNoSurname + ", 'nina', 'Nina', '', 1)");
            Db.Execute("INSERT INTO SdlProductTypes (ProductTypeID, Name, Description, IsActive, IsAccommodation, ProductTypeType, Is24Hours, MaxPax) VALUES (" + kRoomType + ", 'Double Room', 'Double room with garden view', 1, 1, 0, 1, 2)");
            Db.Execute("INSERT INTO SdlProducts (ProductID, Name, Description, ProductTypeID, IsActive) VALUES (" + kRoom1 + ", 'Room 1', 'Room 1', " + kRoomType + ", 1), (" + kRoom2 + ", 'Room 2', 'Room 2', " + kRoomType + ", 1)");
            Db.Execute("INSERT INTO SdlPaymentTypes (PaymentTypeID, Description, Name, IsActive, DispSelection) VALUES (" + kPaymentType + ", 'Visa', 'Visa', 1, 1)");
            Db.Execute("INSERT INTO SdlRateNames (RateNameID, Name, Description, IsActive, IsPackage) VALUES (" + kRate + ", 'Standard', 'Bed and breakfast', 1, 0)");
            // Runs after the raw inserts and before the channel upload, which goes through
            // SdlCache.
            SdlCache.ResetAll();
            string lMessage;
            Assert(VenueChannels.UploadVenueChannels(new[] { channel(kBookingCom, "Booking.com", false), channel(kAirbnb, "Airbnb", false), channel(kWebsite, "Own website", true) }, out lMessage), lMessage);
        }

        /// <summary>An extra the website sells: breakfast (a meal, not a room).</summary>
        public static void Extras()
        {
            Basics();
            // The check on the breakfast row makes Extras safe to call from several tests. The
            // rows are inserted only on the first call.
            if (Db.Rows("SELECT ProductID FROM SdlProducts WHERE ProductID=" + kBreakfast).Count == 0)
            {
                Db.Execute("INSERT INTO SdlProductTypes (ProductTypeID, Name, Description, IsActive, IsAccommodation, ProductTypeType) VALUES (" + kMeals + ", 'Meals', 'Meals', 1, 0, 1)");
                Db.Execute("INSERT INTO SdlProducts (ProductID, Name, Description, ProductTypeID, IsActive, Price, OwnWebsiteProduct) VALUES (" + kBreakfast + ", 'Breakfast', 'Full breakfast', " + kMeals + ", 1, 120, 1)");
                SdlCache.ResetAll();
            }
        }

        /// <summary>A Booking.com property of the venue saved on the hub; returns its ID.</summary>
        public static int Property(string pName, string pHotelCode)
        {
            string lMessage;
            int lID;
            // The new property's ID comes back through the out parameter. A failed save stops the
            // test with the hub's message.
            Assert(ChannelProperty.SaveChannelPropertyInfo(new ChannelManagement.Classes.ChannelProperty() { VenueID = VenueID, ChannelID = kBookingCom, PropertyName = pName, HotelCode = pHotelCode }, out lMessage, out lID), lMessage);
            return lID;
        }

        static ChannelManagementStructs.VenueChannelInfo channel(int pChannelID, string pName, bool pOwnWebsite)
        {
            // Every channel gets the same currency number and a 15% commission, with empty rate
            // and product lists.
            return new ChannelManagementStructs.VenueChannelInfo()
            {
                mChannel = new ChannelManagement.Classes.SdlChannel() { ChannelID = pChannelID, Name = pName, OwnWebsiteChannel = pOwnWebsite },
                mVenueChannel = new ChannelManagement.Classes.SdlVenueChannel() { ChannelID = pChannelID, VenueID = SdlCache.ActiveVenue.VenueID, CurrencyNumber = 710, CommissionPerc = 15, Rates = new List<ChannelManagement.Classes.SdlVenueChannel.VenueChannelRatesStruct>() },
                ProductIDs = new List<int>()
            };
        }

        /// <summary>
        /// Inside this class, the name Assert means this helper, which is why the call inside must
        /// be qualified as Xunit.Assert.
        /// </summary>
        static void Assert(bool pResult, string pMessage)
        {
            Xunit.Assert.True(pResult, pMessage);
        }
    }
}
