/*
 * Drives the web controller's check-in app, venue and import actions through Post, then checks
 * what each one changed by reading the database directly with Db. Each test runs after Seed, so
 * the shared rows of Data exist. A test that changes a shared setting first reads the old value,
 * then posts or writes it back before it ends. The class sits in the "Program" xUnit collection,
 * so it never runs in parallel with other tests of that collection.
 */
using System;
using System.Linq;
using Lordalia.Tests.FinanceReports;
using Newtonsoft.Json.Linq;
using SdlUtils;
using Xunit;
using static Lordalia.Tests.POS.Pos;
using static Lordalia.Tests.WebSettingsAndImports.Data;

namespace Lordalia.Tests.WebSettingsAndImports
{
    /// <summary>The check-in app's extras and fields, web check-in; venue info, images and a new venue; the data imports.</summary>
    [Collection("Program")]
    public class VenueJobTests
    {
        /// <summary>
        /// A 3 × 2 pixel bitmap as base64, so an image that comes back can be checked by its width
        /// of 3 or its height of 2.
        /// </summary>
        static readonly string kPng = Convert.ToBase64String(SdlImage.ToBytes(new System.Drawing.Bitmap(3, 2)));

        public VenueJobTests()
        {
            // Seed has an empty body; calling it forces the static constructor of Data to run, and
            // that constructor inserts the shared rows once per test run.
            Seed();
        }

        [Fact]
        public void TheCheckInAppOffersExtrasChargesThemAndChecksGuestsInOnTheWeb()
        {
            // Copies the current e-guest product list before it is overwritten, so it can be
            // posted back once the checks are done.
            JArray lProducts = JArray.FromObject(Db.Rows("SELECT ProductID, Description, Price, DisplayOrder FROM SdCheckInAppProducts WHERE IsEGuest = 1").Select(R => new { ProductID = R[0], Description = R[1], Price = R[2], DisplayOrder = R[3] }));
            Assert.True((bool)Post("SaveCheckInAppProducts", "pIsEGuest=true", new[] { new { ProductID = kSoda, Description = "W3 welcome cola", Price = 12m, DisplayOrder = 1 } }));
            // Single proves that the save replaced the whole e-guest list instead of adding to it.
            Assert.Equal(new object[] { kSoda, "W3 welcome cola" }, Db.Rows("SELECT ProductID, Description FROM SdCheckInAppProducts WHERE IsEGuest = 1").Single());
            // Puts the saved list back; the result of this post is not checked.
            Post("SaveCheckInAppProducts", "pIsEGuest=true", lProducts);
            Assert.True((bool)Post("SaveCheckInAppProductsToReservation", "pResID=" + kFuture, new[] { new { ProductID = kSoda, Description = "W3 welcome cola", Price = 12m, Quantity = 2 } }));
            // Two colas at 12 give 24, charged to kFuture, whose contact is kMary; 3.13 equals 24
            // × 15 / 115 rounded to two places, matching the 15% tax on the seeded drinks type.
            Assert.Equal(new object[] { (short)2, 24m, 3.13m, kMary }, Db.Rows("SELECT Quantity, Amount, ROUND(Tax1, 2), ContactID FROM SdTransactions WHERE ReservationID = " + kFuture + " AND TerminalID = 'CheckInApp'").Single());
            // 399999 is a reservation number the seed never inserts, so the charge is refused.
            Assert.False((bool)Post("SaveCheckInAppProductsToReservation", "pResID=399999", new[] { new { ProductID = kSoda, Price = 12m, Quantity = 1 } }));

            // Uses the same copy, replace and restore pattern as the products, here for the fields
            // of the non-e-guest app.
            JArray lFields = JArray.FromObject(Db.Rows("SELECT FieldName, Caption, IsVisible, IsRequired, DisplayOrder FROM SdCheckInAppFields WHERE IsEGuest = 0").Select(R => new { FieldName = R[0], Caption = R[1], IsVisible = R[2], IsRequired = R[3], DisplayOrder = R[4] }));
            Assert.True((bool)Post("SaveCheckInAppFieldsData", "pIsEGuest=false", new[] { new { FieldName = "W3IDNo", Caption = "ID number", IsVisible = true, IsRequired = true, DisplayOrder = 1 } }));
            Assert.Equal(new object[] { "W3IDNo", true }, Db.Rows("SELECT FieldName, IsRequired FROM SdCheckInAppFields WHERE IsEGuest = 0").Single());
            Post("SaveCheckInAppFieldsData", "pIsEGuest=false", lFields);

            // Marks the guests of group kGroup as checked in on the web; kJohn is linked to that
            // group in SxReservationContacts.
            Assert.True((bool)Post("SetWebChecked2", "pActiveUserID=" + kDesk, new[] { kGroup }));
            JToken lGuests = Post("GetPreCheckInContactsList", "", new[] { kGroup });
            Assert.Contains(lGuests, G => (int)G["ContactID"] == kJohn && (string)G["EmailAddress"] == "john@w3.example" && (bool)G["IsWebChecked"]);
        }

        [Fact]
        public void VenueInfoAndItsWebsiteImagesAreSaved()
        {
            // Keeps the first venue's after-hours number and main image so both can be restored
            // after the test.
            object[] lVenue = Db.Rows("SELECT VenueID, TelAfterHours, MainImageID FROM SdVenue ORDER BY VenueID").First();
            Assert.True((bool)Post("SaveVenueInfo", "", new { VenueID = lVenue[0], TelAfterHours = "W3 083 300 0000" }));
            Assert.Equal("W3 083 300 0000", Scalar("SELECT TelAfterHours FROM SdVenue WHERE VenueID = " + lVenue[0]));
            // A NULL number is written back as an empty string.
            Post("SaveVenueInfo", "", new { VenueID = lVenue[0], TelAfterHours = lVenue[1] is DBNull ? "" : lVenue[1] });

            // ImageID -1 asks for a new image; because IsMain is true, the returned ID is expected
            // to become the venue's main image.
            int lImage = (int)Post("SaveWebVenueImages", "", new { ImageID = -1, FileData = kPng, Caption = "W3 Pool", IsMain = true, IsGalleryImage = true });
            Assert.Equal(lImage, Convert.ToInt32(Scalar("SELECT MainImageID FROM SdVenue WHERE VenueID = " + lVenue[0])));
            // Writes the old MainImageID back, as NULL when it was NULL.
            Db.Execute("UPDATE SdVenue SET MainImageID = " + (lVenue[2] is DBNull ? "NULL" : lVenue[2].ToString()) + " WHERE VenueID = " + lVenue[0]);
            // 399999 has no image, so only the new one is expected back.
            JToken lImages = Post("LoadOnlineVenueImages", "", new[] { lImage, 399999 });
            Assert.Equal("W3 Pool", (string)lImages.Single()["Caption"]);
            Assert.Equal(3, SdlImage.ToBitmap(Convert.FromBase64String((string)lImages.Single()["FileData"])).Width);
        }

        [Fact]
        public void ANewVenueIsInstalledWithItsRoomsAndRate()
        {
            // An empty venue name is refused.
            Assert.False((bool)Post("InstallVenue", "pVenueID=300500&pVenueName=", new object[0]));
            Assert.True((bool)Post("InstallVenue", "pVenueID=300500&pVenueName=W3 Seaside", new[] { new { Name = "W3 Double", NumberOfRooms = 2, MaxPax = 2, Price = 950m } }));
            Assert.Equal("W3 Seaside", Scalar("SELECT Name FROM SdVenue WHERE VenueID = 300500"));
            // A room type with NumberOfRooms 2 gives two rooms, named with the suffixes 1 and 2.
            Assert.Equal(new object[] { "W3 Double 1", "W3 Double 2" }, Db.Rows("SELECT P.Name FROM SdlProducts P INNER JOIN SdlProductTypes T ON T.ProductTypeID = P.ProductTypeID WHERE T.VenueID = 300500 AND T.IsAccommodation = 1 ORDER BY P.Name")
                                                                          .Select(R => R[0]).ToArray());
            Assert.Equal(950m, Convert.ToDecimal(Scalar("SELECT MAX(V.Unit) FROM SdRateValues V INNER JOIN SdlProductTypes T ON T.ProductTypeID = V.ProductTypeID WHERE T.VenueID = 300500")));
            // Deletes from child to parent: rate values and products go before the product types
            // they reference.
            Db.Execute("DELETE FROM SdRateValues WHERE ProductTypeID IN (SELECT ProductTypeID FROM SdlProductTypes WHERE VenueID = 300500)");
            Db.Execute("DELETE FROM SdlProducts WHERE ProductTypeID IN (SELECT ProductTypeID FROM SdlProductTypes WHERE VenueID = 300500)");
            Db.Execute("DELETE FROM SdlProductTypes WHERE VenueID = 300500");
        }

        [Fact]
        public void FilesProductsAndContactPhotosAreImported()
        {
            // The workbook's single row carries the name, the account number and the phone number.
            Assert.True((bool)Post("PostImportedFile", "pImportDocID=Accounts&pActiveUserID=" + kDesk,
                                   new { FileName = "accounts.xlsx", Data = Xl.Workbook(new object[] { "W3 Import Co", "", "W3IMP", "", "011 555 0300" }) }));
            Assert.Equal("W3IMP", Scalar("SELECT AccountNumber FROM SdAccounts WHERE Name = 'W3 Import Co'"));
            // Only W3 Cashews is expected among the added products.
            JToken lImported = Post("ImportProducts", "pImportDocID=Contacts&pActiveUserID=" + kDesk,
                                    new { FileName = "products.xlsx", Data = Xl.Workbook(new object[] { "W3 Nibbles", "W3 Nuts", "W3 Cashews", "", "30", "12", "x", "x", "", "x" }) });
            Assert.Equal("W3 Cashews", (string)lImported["AddedProducts"].Single()["Name"]);
            // The stored photo is loaded again by its returned ID, and its height of 2 shows that
            // the bitmap came through intact.
            int lPhoto = (int)Post("SaveContactPhotographImage", "", new { FileData = kPng });
            Assert.Equal(2, new SdlImage(lPhoto).Image.Height);
        }
    }
}
