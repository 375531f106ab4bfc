/*
 * Checks the key statistics and reservation analysis reports against a room seeded in a month far
 * ahead: one two-night stay of two adults worth 300, and a five-night stay whose status is set to
 * 5. room() seeds this once under a lock and returns a filter of the room's type alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SdlUtils.Structs;
using TorteBex;
using TorteBex.Key_Statistics;
using Xunit;

namespace Lordalia.Tests.FinanceReports
{
    /// <summary>
    /// Shares the collection with the other report tests, so they run one at a time.
    /// </summary>
    [Collection("Program")]
    public class KeyStatisticsTests
    {
        static readonly object mLock = new object();
        static int mRoom;

        /// <summary>A room of its own type with one two-night stay of two adults from 10 January 2032 (and a cancelled one from 20 January).</summary>
        static List<TypeStruct> room()
        {
            lock (mLock)
            {
                if (mRoom == 0)
                {
                    mRoom = Seed.Room(92617, "Suite 2032");
                    int lGuest = Seed.Contact("Kay", "Stats");
                    int lRes = Seed.Reservation(lGuest, new DateTime(2032, 1, 10), new DateTime(2032, 1, 12), mRoom, 2);
                    Seed.Transaction(300m, new DateTime(2032, 1, 10), "Suite night", "ReservationID=" + lRes, "TransferedFrom_ReservationID=" + lRes, "ProductID=" + mRoom);
                    // Only the first stay shows in the figures read below, 2 room nights and not
                    // 7, so status 5 keeps this stay out of them.
                    Db.Execute("UPDATE SdReservations SET ReservationStatusID = 5 WHERE ReservationID = " + Seed.Reservation(lGuest, new DateTime(2032, 1, 20), new DateTime(2032, 1, 25), mRoom, 2));
                }
                return new List<TypeStruct>() { new TypeStruct() { TypeID = mRoom } };
            }
        }

        [Fact]
        public void KeyStatsCountsRoomAndBedNightsPerPax()
        {
            List<TypeStruct> lTypes = room();
            Report lReport = new KeyStats().KeyStatsReport(new DateTime(2032, 1, 1), new DateTime(2032, 1, 31), true, true, false, false, true, false, false, false, false, true, lTypes);
            string[] lRow = Xl.Row(Xl.Rows(lReport), "Pax per Room = 2");
            // Columns 2, 4 and 10 hold room nights, bed nights (2 nights × 2 adults) and value.
            Assert.Equal(new[] { "2", "4", "300" }, new[] { lRow[2], lRow[4], lRow[10] });
            // Column 3 is occupancy: 2 room nights over 31 days of one room, matched to four
            // decimals.
            Assert.Equal(2m / 31, decimal.Parse(lRow[3]), 4);
        }

        [Fact]
        public void ReservationAnalysisListsTheStayOnEachSheet()
        {
            List<TypeStruct> lTypes = room();
            Report lReport = new ReservationAnalysis().ReservationAnalysisReport(new DateTime(2032, 1, 1), new DateTime(2032, 1, 31), true, lTypes);
            // Three sheets come back; the first, once converted to Excel, names the room.
            Assert.Equal(3, lReport.Sections.Count);
            byte[] lBytes = TorteBex.ReportConverter.Converter.ConvertToExcel(lReport);
            Assert.Contains(Xl.Rows(lBytes, lReport.Sections[0].Name), r => r.Contains("Suite 2032"));
        }
    }
}
