/*
 * Tests for the telephone and POS interfaces. Input files are written into folders under
 * interface, and the list actions read them. The tests then post lines to a reservation or an
 * account, check the posted flags and the resulting transactions, and clear the read files. The
 * file helper writes an input file. The venue helper changes SdVenue for a single call and puts
 * the value back in a finally block, so the change is undone even when the call throws.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static Lordalia.Tests.POS.Pos;

namespace Lordalia.Tests.WebCheckInAndInterfaces
{
    /// <summary>WEBController.CheckInAndInterfaces's POS and telephone interfaces: files read from their folders, lines listed, posted to a guest or an account, cleared.</summary>
    [Collection("Program")]
    public class InterfaceTests : IDisposable
    {
        public void Dispose()
        {
            Data.Tidy();
        }

        static void file(string pInterface, string pName, params string[] pLines)
        {
            string lFolder = Path.Combine(ProgramFixture.Folder, "interface", pInterface);
            Directory.CreateDirectory(lFolder);
            File.WriteAllLines(Path.Combine(lFolder, pName), pLines);
        }

        /// <summary>
        /// pSet is applied before pRun and pPutBack after it. The helper returns whatever pRun
        /// returns.
        /// </summary>
        static T venue<T>(string pSet, string pPutBack, Func<T> pRun)
        {
            Db.Execute("UPDATE SdVenue SET " + pSet);
            try
            {
                return pRun();
            }
            finally
            {
                Db.Execute("UPDATE SdVenue SET " + pPutBack);
            }
        }

        [Fact]
        public void CallsAreReadPostedToTheGuestOfTheRoomOrToAnAccountOnce()
        {
            Data.Basics();
            Data.Reservation(1000141, 3, Data.kRoom2, new DateTime(1901, 8, 1), new DateTime(1901, 8, 3));
            // There are two well-formed calls from extension W10 R2 and one line that is not a
            // call. Only the two calls are expected to be listed.
            file("tel", "w10-calls.txt", "1901-08-01 20:15:00,W10 R2,0215551234,125,12.50", "1901-08-01 21:00:00,W10 R2,0215559999,30,3.00", "not a call");
            string lDay = "pFilterDate=1901-08-01&pUnpostedChecked=";
            int[] lCalls = Get("GetTELInterfaceList", lDay + "true").Where(C => (string)C["Extension"] == "W10 R2").Select(C => (int)C["TELInterfaceID"]).ToArray();
            Assert.Equal(2, lCalls.Length);
            // Reading the file moves it into the read subfolder.
            Assert.True(File.Exists(Path.Combine(ProgramFixture.Folder, "interface", "tel", "read", "w10-calls.txt")));
            // The reservation staying in room W10 R2 is marked as the room of the call's line.
            Assert.True((bool)Get("GetInterfacePostResersList", "pIsTelephone=true&pPosTelID=" + lCalls[0]).Single(R => (int)R["ReservationID"] == 1000141)["IsRoomOfLine"]);

            string lPost = "pIsTelephone=true&pActiveUserID=" + Data.kUser;
            Assert.True(venue("TELInterfaceProductID = " + Data.kPhone, "TELInterfaceProductID = NULL", () => (bool)Get("PostInterfaceReservation", lPost + "&pTag=1000141&pPosTelID=" + lCalls[0])));
            // The first call is already posted to the reservation, so posting it again to an
            // account is refused. The second call can still be posted.
            Assert.False(venue("TELInterfaceProductID = " + Data.kPhone, "TELInterfaceProductID = NULL", () => (bool)Get("PostInterfaceAccount", lPost + "&pTag=" + Data.kAccount + "&pPosTelID=" + lCalls[0])));
            Assert.True(venue("TELInterfaceProductID = " + Data.kPhone, "TELInterfaceProductID = NULL", () => (bool)Get("PostInterfaceAccount", lPost + "&pTag=" + Data.kAccount + "&pPosTelID=" + lCalls[1])));
            object[] lCharge = Db.Rows("SELECT ProductID, Amount, Comments FROM SdTransactions WHERE ReservationID = 1000141")[0];
            // The call's 125 seconds show as 2:05 in the charge comment.
            Assert.Equal(Data.kPhone + "/12.50/Call to 0215551234 (2:05)", lCharge[0] + "/" + Convert.ToDecimal(lCharge[1]).ToString("0.00") + "/" + lCharge[2]);
            // When the flag is true, posted calls drop out of the list. When it is false they stay
            // in, marked IsPosted.
            Assert.DoesNotContain(Get("GetTELInterfaceList", lDay + "true"), C => lCalls.Contains((int)C["TELInterfaceID"]));
            Assert.All(Get("GetTELInterfaceList", lDay + "false").Where(C => lCalls.Contains((int)C["TELInterfaceID"])), C => Assert.True((bool)C["IsPosted"]));
        }

        [Fact]
        public void POSChargesFromFilesOrTheSocketArePostedToTheAccountTheyName()
        {
            Data.Basics();
            Assert.False((bool)Get("GetIsPosSocket"));
            // The socket flag is read from SdVenue.POSInterfaceSocket.
            Assert.True(venue("POSInterfaceSocket = 1", "POSInterfaceSocket = 0", () => (bool)Get("GetIsPosSocket")));
            // File fields: time, account code, check number, product, description and amount.
            file("pos", "w10-pos.txt", "1901-08-02 12:30:00,W10ACME,C77," + Data.kBeer + ",W10 Two lagers,60.00");
            Db.Execute("INSERT INTO SdPOSInterface (DateReceived, IsSocket, Room, CheckNumber, ProductID, Description, Amount) VALUES ('1901-08-02 13:00', 1, 'W10 R1', 'S9', " + Data.kBeer + ", 'W10 Socket lager', 30)");
            // pPOSSocketInterface chooses between lines read from files and lines received through
            // the socket.
            int lCharge = (int)Get("GetPOSInterfaceList", "pFilterDate=1901-08-02&pPOSSocketInterface=false&pUnpostedChecked=true").Single(C => ((string)C["Description"]).StartsWith("W10"))["POSInterfaceID"];
            Assert.Equal("W10 Socket lager", (string)Get("GetPOSInterfaceList", "pFilterDate=1901-08-02&pPOSSocketInterface=true&pUnpostedChecked=true").Single(C => ((string)C["Description"]).StartsWith("W10"))["Description"]);
            // The account named by the file line is the first one offered.
            Assert.Equal(Data.kAccount, (int)Get("GetInterfacePostAccountList", "pIsTelephone=false&pPosTelID=" + lCharge)[0]["AccountID"]);

            Assert.True((bool)Get("PostInterfaceAccount", "pIsTelephone=false&pTag=" + Data.kAccount + "&pPosTelID=" + lCharge + "&pActiveUserID=" + Data.kUser));
            object[] lLine = Db.Rows("SELECT T.Amount, T.Tax1, T.Comments FROM SdTransactions T INNER JOIN SdPOSInterface I ON I.TransactionID = T.TransactionID WHERE I.POSInterfaceID = " + lCharge)[0];
            // The line keeps the file's amount and description, and the check number is added to
            // the comment.
            Assert.Equal("60.00/7.83/W10 Two lagers (check C77)", Convert.ToDecimal(lLine[0]).ToString("0.00") + "/" + Convert.ToDecimal(lLine[1]).ToString("0.00") + "/" + lLine[2]);
            Assert.True((bool)Get("ClearPOSInterfaceFiles"));
            // Clearing empties the pos read folder.
            Assert.Empty(Directory.GetFiles(Path.Combine(ProgramFixture.Folder, "interface", "pos", "read")));
        }
    }
}
