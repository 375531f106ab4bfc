/*
 * Tests for the guest contact actions. The tests cover a guest's stay history, surveys within a
 * period, profile classes and their instances, a guest reported to the undesirables register and
 * read back, and the Booking.com review score worked out from the hub store. Each test starts from
 * Data.Basics, and Dispose calls Data.Tidy afterwards. The review test adapts to whatever property
 * and reviews the hub already holds, and it deletes only the entries it added.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using ChannelHub;
using Newtonsoft.Json.Linq;
using SdlUtils;
using UndesirablesRegisterStandIn;
using Xunit;
using static Lordalia.Tests.POS.Pos;

namespace Lordalia.Tests.WebCheckInAndInterfaces
{
    /// <summary>WEBController.CheckInAndInterfaces's guest contact jobs: stays, surveys, profile classes and instances, and the Booking.com review score.</summary>
    [Collection("Program")]
    public class ContactTests : IDisposable
    {
        public void Dispose()
        {
            Data.Tidy();
        }

        [Fact]
        public void AGuestsStaysNewestFirstAndTheSurveysOfAPeriod()
        {
            Data.Basics();
            // In this stay the guest is the reservation's main contact.
            Db.Execute("INSERT INTO SdReservations (ReservationID, ContactID, ProductID, ReservationStatusID, DateArrival, DateDepart, RateNameID, IsActive) VALUES (1000121, " + Data.kGuest2 + ", " +
                       Data.kRoom + ", 4, '1901-05-01', '1901-05-04', " + Data.kRate + ", 1)");
            Data.Line(1000121, 1000121, -1, 300, new DateTime(1901, 5, 1));
            Data.Reservation(1000122, 2, Data.kRoom2, new DateTime(1901, 6, 1), new DateTime(1901, 6, 2));
            // In this stay the guest is linked only through SxReservationContacts, and it must
            // still appear in the history.
            Db.Execute("INSERT INTO SxReservationContacts (ReservationID, ContactID) VALUES (1000122, " + Data.kGuest2 + ")");
            JToken lStays = Get("GetContactReservationHistory", "pContactID=" + Data.kGuest2);
            Assert.Equal(new[] { 1000122, 1000121 }, lStays.Select(S => (int)S["ReservationID"]));
            // The older stay runs from May 1 to May 4, which is 3 nights, and its total of 300
            // comes from its single line.
            Assert.Equal("W10 R1/3/W10 Rack/300", lStays[1]["RoomName"] + "/" + lStays[1]["Nights"] + "/" + lStays[1]["RateName"] + "/" + (decimal)lStays[1]["Total"]);

            Db.Execute("INSERT INTO SdGuestSurveys (ContactID, ReservationID, ChannelID, SurveyDate, Score, Headline) VALUES (" + Data.kGuest2 + ", 1000121, 84, '1901-05-05', 8.5, 'W10 Lovely'), (" +
                       Data.kGuest2 + ", 1000122, NULL, '1901-07-01', 6, 'W10 Noisy')");
            // Only the May survey falls inside the period. Channel 84 is reported with Booking.com
            // as its source.
            JToken lSurvey = Get("GetGuestSurveysList", "pContactID=" + Data.kGuest2 + "&pFrom=1901-05-01&pTo=1901-05-31").Single();
            Assert.Equal("Booking.com/8.5/W10 Lovely", lSurvey["Source"] + "/" + (decimal)lSurvey["Score"] + "/" + lSurvey["Headline"]);
        }

        [Fact]
        public void TheProfileClassesTheirInstancesAndAContactsInstances()
        {
            Data.Basics();
            Db.Execute("INSERT INTO SdlProfileClasses (ProfileClassID, Name, IsMulti) VALUES (1000131, 'W10 Diet', 1)");
            Db.Execute("INSERT INTO SdlProfileInstances (ProfileInstanceID, ProfileClassID, Name) VALUES (1000133, 1000131, 'W10 Vegan'), (1000134, 1000131, 'W10 Paleo')");
            Db.Execute("INSERT INTO SxContactProfileInstance (ContactID, ProfileInstanceID) VALUES (" + Data.kGuest2 + ", 1000133)");
            JToken lClass = Get("LoadProfileClasses").Single(C => ((string)C["Name"]).StartsWith("W10"));
            Assert.Equal("1000131/True", lClass["ClassID"] + "/" + lClass["IsMulti"]);
            // Paleo (1000134) is expected before Vegan (1000133), which is not the order they were
            // inserted in.
            Assert.Equal(new[] { 1000134, 1000133 }, Get("LoadInstances", "pClassID=1000131").Select(I => (int)I["InstanceID"]));
            Assert.Empty(Get("LoadInstances", "pClassID=1099999"));
            // Only the instance linked to the contact is returned.
            Assert.Equal(new[] { 1000133 }, Get("LoadInstanceValues", "pContactID=" + Data.kGuest2).Select(I => (int)I));
        }

        [Fact]
        public void AGuestThatAVenueReportedIsReadBackFromTheRegister()
        {
            Data.Basics();
            // The register client is created from the configured address and is disposed when the
            // block ends.
            using (UndesirablesRegister lRegister = new UndesirablesRegister(ConfigurationManager.AppSettings["UndesirablesRegisterAddress"]))
            {
                // The upload returns the new register entry's ID, which the read-back must show as
                // RegisterID.
                int lID = (int)Post("UploadContactBilkerInfo", "pActiveUserID=" + Data.kUser, new { ContactID = Data.kGuest2, Comment = "W10 Broke the bar" });
                string lContact = "pContactID=" + Data.kGuest2 + "&pContactVenueID=";
                JToken lEntry = Get("GetOnlineContactBilkerInfo", lContact + SdlCache.ActiveVenue.VenueID);
                Assert.Equal(lID + "/Tenfriend/W10 Broke the bar", lEntry["RegisterID"] + "/" + lEntry["Lastname"] + "/" + lEntry["Reason"]);
                // Asking for the same contact under another venue ID gives an entry whose
                // ContactID is -1.
                Assert.Equal(-1, (int)Get("GetOnlineContactBilkerInfo", lContact + (SdlCache.ActiveVenue.VenueID + 1))["ContactID"]);
            }
            // Puts RedFlag back to 0 so that later tests see the guest unflagged.
            Db.Execute("UPDATE SdContacts SET RedFlag = 0 WHERE ContactID = " + Data.kGuest2);
        }

        [Fact]
        public void TheBookingComReviewScoreIsTheAverageOfTheReviewsTheHubHolds()
        {
            Data.Basics();
            int lVenueID = SdlCache.ActiveVenue.VenueID;
            List<SPMS2CRS.ChannelProperty> lProperties = HubStore.Values<SPMS2CRS.ChannelProperty>("ChannelProperty", lVenueID, 84);
            // If the hub holds no channel-84 property yet, the action must first say so, and a
            // property is then saved for the test.
            if (lProperties.Count == 0)
            {
                Assert.Contains("no Booking.com property", (string)Get("RetrieveBDCGRPropertyScores")["MessageText"]);
                HubStore.Save("ChannelProperty", lVenueID, 84, 1000151, 1000151, new SPMS2CRS.ChannelProperty() { ChannelPropertyID = 1000151, VenueID = lVenueID, ChannelID = 84, PropertyName = "W10 Lodge" });
                lProperties = HubStore.Values<SPMS2CRS.ChannelProperty>("ChannelProperty", lVenueID, 84);
            }
            int lProperty = lProperties[0].ChannelPropertyID;
            List<decimal> lScores = HubStore.Values<SPMS2CRS.BDCGuestReview>("GuestReview", lVenueID).Where(R => R.ChannelPropertyID == lProperty).Select(R => R.Score).ToList();
            // With no reviews for the property, the action answers false.
            if (lScores.Count == 0)
            {
                Assert.False((bool)Get("RetrieveBDCGRPropertyScores")["Result"]);
            }
            foreach (int lKey in new[] { 1000152, 1000153 })
            {
                decimal lScore = lKey == 1000152 ? 9 : 7.5m;
                // Adds scores of 9 and 7.5 to any scores the hub already has. With only these two,
                // the average is 8.25, which Math.Round turns into 8.2.
                HubStore.Save("GuestReview", lVenueID, 84, lProperty, lKey, new SPMS2CRS.BDCGuestReview() { WebResNumber = "W10-" + lKey, ChannelPropertyID = lProperty, ReviewDate = new DateTime(1901, 9, 1), Score = lScore });
                lScores.Add(lScore);
            }
            JToken lAnswer = Get("RetrieveBDCGRPropertyScores");
            Assert.True((bool)lAnswer["Result"]);
            // The expected text is formatted with the invariant culture, so the decimal point does
            // not depend on the machine's locale.
            Assert.Equal("Booking.com review score " + Math.Round(lScores.Average(), 1).ToString("0.0", System.Globalization.CultureInfo.InvariantCulture) + " from " + lScores.Count + " reviews",
                         (string)lAnswer["MessageText"]);
            // Removes only the entries this test added, using -1 for the channel argument.
            HubStore.Delete("GuestReview", lVenueID, -1, lProperty, 1000152);
            HubStore.Delete("GuestReview", lVenueID, -1, lProperty, 1000153);
            HubStore.Delete("ChannelProperty", lVenueID, -1, 1000151);
        }
    }
}
