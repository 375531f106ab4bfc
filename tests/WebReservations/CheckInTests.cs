/*
 * Exercises guest arrival and departure through the service: desk and pre-check-in, the e-guest
 * registration form, the generated registration document and check-out, which depends on the folio
 * balance. It also covers attachments, device registration and predefined table names. The
 * check-in test runs as one chain: later steps depend on the contact details, the added guest and
 * the folio lines written earlier. Results are checked in the reply and in the database rows.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using SdlUtils;
using Xunit;
using static Lordalia.Tests.POS.Pos;
using static Lordalia.Tests.WebReservations.WebReservationsData;

namespace Lordalia.Tests.WebReservations
{
    /// <summary>check-in (desk, e-guest form, guest document), check-out, attachments, devices and table names.</summary>
    [Collection("Program")]
    public class CheckInTests
    {
        [Fact]
        public void GuestCheckedInWithAPhotoThenOutOnceTheFolioIsSettled()
        {
            int lRes = Reservation(Room(5), DateTime.Today, DateTime.Today.AddDays(2), kBob, 1);
            int lLater = Reservation(Room(6), DateTime.Today.AddDays(3), DateTime.Today.AddDays(4), kBob, 1);
            JObject lCheckIn = Obj("ReservationID", lLater, "ContactID", kBob, "PassportNo", "P210302", "PhotoString", new Bitmap(4, 3).ToBase64String());
            // The later reservation starts in three days, so a normal check-in is refused with -1.
            // The same body is accepted as a pre-check-in.
            Assert.Equal(-1, (int)Post("ReservationCheckIn", "pPreCheckIn=false", lCheckIn));
            Assert.True((int)Post("ReservationCheckIn", "pPreCheckIn=true", lCheckIn) > 0);
            lCheckIn["ReservationID"] = lRes;
            int lID = (int)Post("ReservationCheckIn", "pPreCheckIn=false", lCheckIn);
            Assert.Equal(3, Int("SELECT ReservationStatusID FROM SdReservations WHERE ReservationID = " + lRes));
            // The reservation checked in today reads status 3, and the pre-checked-in one reads 2.
            Assert.Equal(2, Int("SELECT ReservationStatusID FROM SdReservations WHERE ReservationID = " + lLater));
            Assert.Equal("P210302", Scalar("SELECT PassportNo FROM SdContacts WHERE ContactID = " + kBob));
            // The base64 photo is stored as an image, which loads again through SdlImage from the
            // saved PhotoImageID.
            Assert.NotNull(new SdlImage(Int("SELECT PhotoImageID FROM SdReservationCheckIns WHERE CheckInID = " + lID)).Image);

            Assert.True(Bool("SaveEGuestRegForm", "", Obj("ReservationID", lRes, "Firstname", "Dee", "Lastname", "Child", "EmailAddress", "dee@example.com")));
            // The form adds a second contact to the reservation, found here as its contact that is
            // not kBob.
            int lDee = Int("SELECT ContactID FROM SxReservationContacts WHERE ReservationID = " + lRes + " AND ContactID <> " + kBob);
            Assert.Equal("dee@example.com", Scalar("SELECT EmailAddress FROM SdContacts WHERE ContactID = " + lDee));
            Assert.True(Bool("AttachCheckInDocument", "pReservationID=" + lRes + "&pIsPreCheckIn=false&pIsEGuest=false", new int[0]));
            // Attaching to an unknown reservation fails, even with an empty list of extra IDs.
            Assert.False(Bool("AttachCheckInDocument", "pReservationID=299999&pIsPreCheckIn=false&pIsEGuest=false", new int[0]));
            string lDocument = Encoding.UTF8.GetString((byte[])Scalar("SELECT FileData FROM SdAttachments WHERE ReservationID = " + lRes + " AND Description = 'Guest registration'"));
            Assert.Contains("P210302", lDocument);
            // The registration document holds both the passport number from check-in and the email
            // from the e-guest form, so it is built from the details saved before it.
            Assert.Contains("dee@example.com", lDocument);

            Post("ChargeProduct", "pActiveTerminalID=DESK", Obj("ReservationID", lRes, "ProductID", kBreakfast, "Amount", 120, "DateFrom", Day(DateTime.Today), "ActiveUserID", kClerk));
            JObject lOut = Obj("ReservationID", lRes, "UserID", kClerk);
            // Check-out is refused while the 120 breakfast charge is unpaid. A 120 payment settles
            // it, and then check-out succeeds once.
            Assert.False(Bool("ReservationCheckOut", "", lOut));
            Post("SaveNewTransaction", "pAccountID=-1&pResID=" + lRes + "&pProductID=-1&pPaymentID=" + kPayment + "&pIsCashSale=false&" + kBy, Obj("Amount", 120));
            Assert.True(Bool("ReservationCheckOut", "", lOut));
            Assert.False(Bool("ReservationCheckOut", "", lOut));
            // The stay was booked to depart in two days. Checking out today sets DateDepart to
            // today.
            Assert.Equal(DateTime.Today, Convert.ToDateTime(Scalar("SELECT DateDepart FROM SdReservations WHERE ReservationID = " + lRes)));
        }

        [Fact]
        public void AttachmentKeptOnlyWithWhatItBelongsTo()
        {
            Ready();
            Assert.True(Bool("SaveAttachmentWeb", "", Obj("ContactID", kAnn, "FileName", "passport.txt", "Description", "Passport 210301", "FileData", "aGVsbG8=")));
            // An attachment with no contact or other owner is refused.
            Assert.False(Bool("SaveAttachmentWeb", "", Obj("FileName", "orphan.txt", "FileData", "aGVsbG8=")));
            // FileData is stored as the bytes its base64 text decodes to, read back here as UTF-8.
            Assert.Equal("hello", Encoding.UTF8.GetString((byte[])Scalar("SELECT FileData FROM SdAttachments WHERE Description = 'Passport 210301'")));
        }

        [Fact]
        public void DeviceRegisteredOnceAndRefusedAProgramTheLicenceLacks()
        {
            JObject lDevice = Obj("DeviceName", "Delivery tablet 210", "MachineKey", "MK-210001", "ProgramType", 128);
            JToken lFirst = Post("SaveDeviceInfo", "", lDevice);
            lDevice["DeviceName"] = "Delivery tablet 210b";
            JToken lAgain = Post("SaveDeviceInfo", "", lDevice);
            Assert.True((int)lFirst["DeviceID"] > 0);
            // A second save with the same MachineKey returns the first DeviceID and renames that
            // device instead of adding another.
            Assert.Equal((int)lFirst["DeviceID"], (int)lAgain["DeviceID"]);
            // MayExecute is false for ProgramType 128.
            Assert.False((bool)lAgain["MayExecute"]);
            Assert.Equal("Delivery tablet 210b", Scalar("SELECT DeviceName FROM SdDevices WHERE MachineKey = 'MK-210001'"));
            // With no MachineKey, the device is not saved and the DeviceID is -1.
            Assert.Equal(-1, (int)Post("SaveDeviceInfo", "", Obj("DeviceName", "No key"))["DeviceID"]);
        }

        [Fact]
        public void TableNamesSavedOnceEach()
        {
            Assert.True(Bool("SavePreDefinedTables", "", Obj("Name", "Patio 210")));
            // A name already saved is refused, so one table row exists for it.
            Assert.False(Bool("SavePreDefinedTables", "", Obj("Name", "Patio 210")));
            Assert.Single(Db.Rows("SELECT PredefinedTableID FROM SdlPredefinedTables WHERE Name = 'Patio 210'"));
        }
    }
}
