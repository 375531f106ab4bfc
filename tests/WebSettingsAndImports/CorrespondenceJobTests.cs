/*
 * Calls the correspondence endpoints through Post and checks the database and the mail pickup
 * folder after the constructor's Seed call. The first test marks an e-mailed document through its
 * stages and reads the correspondence log it leaves. The second test inserts an HTML template and
 * saves an automated entry for new reservations. It then triggers that entry twice for one
 * reservation and counts the mail files that appear. The third test replaces the pre-arrival
 * automate entries and then restores the ones that were there before.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using static Lordalia.Tests.POS.Pos;
using static Lordalia.Tests.WebSettingsAndImports.Data;

namespace Lordalia.Tests.WebSettingsAndImports
{
    /// <summary>Documents e-mailed to guests and the reservation's correspondence log; automated correspondence, e-mailed to the pickup directory.</summary>
    [Collection("Program")]
    public class CorrespondenceJobTests
    {
        public CorrespondenceJobTests()
        {
            Seed();
        }

        [Fact]
        public void AnEmailedDocumentIsTrackedAndLogged()
        {
            string lQuery = "pContactID=" + kMary + "&pReservationID=" + kMember + "&pHTMLDocType=Confirmation&pActiveUserID=" + kDesk + "&pDocUpdateField=";
            object lDoc = new { HTMLDocID = -1, Name = "W3 Confirmation", HTMLText = "<p>Dear Mary</p>" };
            // Marking a document as opened before it has been e-mailed is refused; the same call
            // succeeds once Emailed has been recorded.
            Assert.False((bool)Post("UpdateEmailedHTMLDocFields", lQuery + "Opened", lDoc));
            Assert.True((bool)Post("UpdateEmailedHTMLDocFields", lQuery + "Emailed", lDoc));
            Assert.True((bool)Post("UpdateEmailedHTMLDocFields", lQuery + "Opened", lDoc));
            object[] lTracked = Db.Rows("SELECT DocName, DateEmailed, DateOpened, DateAccepted FROM SdEmailedHTMLDocs WHERE ReservationID = " + kMember).Single();
            // DateEmailed and DateOpened are set and DateAccepted is still null, because only
            // those two stages were recorded.
            Assert.Equal(new[] { false, false, true }, lTracked.Skip(1).Select(D => D is DBNull).ToArray());
            Assert.True((bool)Post("AddReservatonCorrespondenceLog", "", new { ReservationID = kMember, UserID = kDesk, DocumentName = "W3 Invoice", Method = 2, EmailBody = "", SentToEmail = "" }));
            // The Emailed update writes its own log entry, with method 1 and the contact's
            // address, ahead of the invoice entry added by hand with method 2 and no address.
            Assert.Equal(new[] { "W3 Confirmation:1:mary@w3.example", "W3 Invoice:2:" },
                         Db.Rows("SELECT DocumentName, Method, SentToEmail FROM SdReservationCorrespondence WHERE ReservationID = " + kMember + " ORDER BY LogID").Select(R => R[0] + ":" + R[1] + ":" + R[2]).ToArray());
        }

        [Fact]
        public void ANewReservationGetsItsAutomatedEmailOnce()
        {
            Db.Execute("INSERT INTO SdHTMLDocs (Name, HTMLDocType, Subject, HTMLText) VALUES ('W3 Welcome', 0, 'Booking [[ReservationID]]', '<p>Dear [[FirstName]], see you on [[ArrivalDate]]</p>')");
            int lDoc = Convert.ToInt32(Scalar("SELECT MAX(HTMLDocID) FROM SdHTMLDocs WHERE Name = 'W3 Welcome'"));
            // An entry with no valid document id (-1) is refused.
            Assert.False((bool)Post("SaveAutomatedCorrespondenceEntry", "", new { HTMLDocID = -1 }));
            Assert.True((bool)Post("SaveAutomatedCorrespondenceEntry", "", new { EntryID = -1, Description = "W3 welcome", AutomatedType = "Email", Trigger = "NewReservation", HTMLDocID = lDoc,
                                                                                SendToGuest = true, SendTo = "w3desk@lodge.example", IsActive = true, ExcludedAccountIDs = new[] { kAcmeDup } }));
            string lMail = Path.Combine(ProgramFixture.Folder, "mail");
            // Earlier tests may already have left mail in the pickup folder, so the file count is
            // taken first and the check below compares the difference.
            int lBefore = Directory.Exists(lMail) ? Directory.GetFiles(lMail).Length : 0;
            object lChange = new { AutomatedType = "Email", NewRes = new { ReservationID = kFuture, ReservationStatusID = 2 } };
            Assert.True((bool)Post("DoWebsiteAutomatedCorrespondence", "", lChange));
            // A second trigger for the same reservation must not mail again. The count below rises
            // by exactly 2, the guest's copy and the SendTo copy from the first call.
            Assert.True((bool)Post("DoWebsiteAutomatedCorrespondence", "", lChange));
            // The entry is switched off before the asserts, so it stays inactive for later tests
            // on the shared database even if an assert fails.
            Db.Execute("UPDATE SdAutomateWebCorrespondence SET IsActive = 0 WHERE Description = 'W3 welcome'");
            string[] lSent = Directory.GetFiles(lMail).Select(File.ReadAllText).Where(M => M.Contains("Subject: Booking " + kFuture)).ToArray();
            Assert.Equal(lBefore + 2, Directory.GetFiles(lMail).Length);
            // [[FirstName]] and [[ArrivalDate]] are filled from kFuture's guest, whose arrival is
            // 30 days from today, written as dd MMM yyyy.
            Assert.Contains(lSent, M => M.Contains("To: mary@w3.example") && M.Contains("Dear Mary, see you on " + DateTime.Today.AddDays(30).ToString("dd MMM yyyy")));
            Assert.Contains(lSent, M => M.Contains("To: w3desk@lodge.example"));
        }

        [Fact]
        public void AutomateEntriesTakeThePlaceOfThoseThereWere()
        {
            // The existing entries are saved here so the last line can put them back.
            object[][] lBefore = Db.Rows("SELECT Description, HTMLDocID, DaysFromArrival, IsActive FROM SdAutomateEntries").ToArray();
            // An entry without a valid document id is refused.
            Assert.False((bool)Post("SaveAutomateEntries", "", new[] { new { Description = "W3 none", HTMLDocID = -1 } }));
            Assert.True((bool)Post("SaveAutomateEntries", "", new[] { new { EntryID = -1, Description = "W3 pre-arrival", HTMLDocID = 300001, DaysFromArrival = -3, IsActive = true } }));
            // The saved list replaces every entry that was there, so only the new one remains.
            Assert.Equal(new object[] { "W3 pre-arrival", -3 }, Db.Rows("SELECT Description, DaysFromArrival FROM SdAutomateEntries").Single());
            // The snapshot is saved back as new entries (EntryID -1), so later tests see the same
            // entries under new ids.
            Post("SaveAutomateEntries", "", lBefore.Select(E => new { EntryID = -1, Description = E[0], HTMLDocID = E[1], DaysFromArrival = E[2], IsActive = E[3] }).ToArray());
        }
    }
}
