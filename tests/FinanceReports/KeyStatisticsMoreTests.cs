/*
 * Checks the yearly key statistics, the key statistics graphs and the occupancy graph against one
 * seeded stay of two nights for two adults, with 450 of accommodation and 50 on a
 * non-accommodation product. Each test first calls room(), which seeds that data once per process
 * under a lock and returns a type filter holding only the seeded room's type, so the reports read
 * nothing else from the shared database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using SdlUtils.Structs;
using TorteBex;
using TorteBex.Key_Statistics;
using Xunit;

namespace Lordalia.Tests.FinanceReports
{
    /// <summary>
    /// xUnit runs the classes of one collection one after another, so these tests never overlap
    /// with others that use the same program and database.
    /// </summary>
    [Collection("Program")]
    public class KeyStatisticsMoreTests
    {
        static readonly object mLock = new object();
        static int mRoom;

        /// <summary>The tenth of the month two months back: inside the yearly report's last twelve months.</summary>
        static readonly DateTime mArrival = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 10).AddMonths(-2);

        /// <summary>A room of its own type with one two-night stay of two adults from mArrival: R 450 of accommodation, and R 50
        /// on a dummy product, which the accommodation amounts leave out.</summary>
        static List<TypeStruct> room()
        {
            lock (mLock)
            {
                // mRoom stays 0 until seeding has run, so later calls only build the filter again.
                if (mRoom == 0)
                {
                    mRoom = Seed.Room(92618, "Loft Stats");
                    int lGuest = Seed.Contact("Yara", "Early");
                    int lRes = Seed.Reservation(lGuest, mArrival, mArrival.AddDays(2), mRoom, 2);
                    Seed.Transaction(450m, mArrival, "Loft night", "ReservationID=" + lRes, "TransferedFrom_ReservationID=" + lRes, "ProductID=" + mRoom);
                    int lDummy = Seed.Room(92619, "Dummy Stats");
                    // Turns the dummy's type into a non-accommodation type, which is why its 50
                    // never reaches the 450 the accommodation figures show.
                    Db.Execute("UPDATE SdlProductTypes SET ProductTypeType = 4, IsAccommodation = 0 WHERE ProductTypeID = " + lDummy);
                    // Drops the cached lists so lookups made after this point read the changed
                    // type rather than a copy cached before the update.
                    SdlUtils.SdlCache.ResetAll();
                    Seed.Transaction(50m, mArrival, "Dummy line", "ReservationID=" + lRes, "TransferedFrom_ReservationID=" + lRes, "ProductID=" + lDummy);
                }
                return new List<TypeStruct>() { new TypeStruct() { TypeID = mRoom } };
            }
        }

        [Fact]
        public void KeyStatisticsYearlyCountsTheStayInItsMonth()
        {
            List<TypeStruct> lTypes = room();
            Report lReport = new KeyStatisticsYearly().KeyStatisticsYearlyReport(true, true, true, lTypes);
            string[] lRow = Xl.Row(Xl.Rows(lReport), "Pax per Room  = 2");
            // Skips the label column and ten groups of three columns to read the eleventh group: 2
            // room nights, 4 bed nights (2 nights × 2 adults) and 450 of value.
            Assert.Equal(new[] { "2", "4", "450" }, lRow.Skip(1 + 10 * 3).Take(3).ToArray());
        }

        [Fact]
        public void KeyStatsGraphsGivesTheStayAsGraphData()
        {
            List<TypeStruct> lTypes = room();
            // The window from nine days before to twenty days after the arrival holds the whole
            // stay.
            KeyStatsGraphReportData lData = KeyStatsGraphs.GetKeyStatsGraphData(mArrival.AddDays(-9), mArrival.AddDays(20), true, false, false, true, false, false, false, false, true, true, lTypes);
            KeyStatsGraphTableItem lItem = lData.TableItems.Single(i => i.ReportType == "Pax per Room = 2");
            Assert.Equal(new object[] { 2, 4, 450m }, new object[] { lItem.RoomNights, lItem.BedNights, lItem.AccValue });
            byte[] lBytes = new KeyStatsGraphs(mArrival, mArrival, true, false, false, false, false, false, true, true, true, true, lTypes).GetBytes();
            Assert.Equal(2, Xl.Rows(lBytes).Count(r => r[0].StartsWith("Nationality for") || r[0].StartsWith("Business Source for")));
            // An .xlsx file is a zip archive, and drawing1.xml holds where the sheet's charts are
            // placed.
            string lXml = new StreamReader(new ZipArchive(new MemoryStream(lBytes)).GetEntry("xl/drawings/drawing1.xml").Open()).ReadToEnd();
            // Expects four distinct x/y positions in the drawing.
            Assert.Equal(4, Regex.Matches(lXml, "pos x=\"\\d+\" y=\"\\d+").Cast<Match>().Select(m => m.Value).Distinct().Count());
        }

        [Fact]
        public void OccupancyGraphSumsRoomNightsAndValue()
        {
            List<TypeStruct> lTypes = room();
            OccupancyGraph.OccGraphStruct lFilter = new OccupancyGraph.OccGraphStruct() { Complimentary = true, IncludingTax = true, Type = -1, BusSource = -1, Nationality = -1, ReservationStatus = -1, BookedBy = -1, PayResp = -1, ResText1 = -1, Room = -1, ProductTypes = lTypes };
            OccupancyGraph.OccGraphStruct lResult = new OccupancyGraph(mArrival, mArrival.AddDays(4), lFilter).CalcOccupancyGraph(mArrival, mArrival.AddDays(4), lFilter);
            // The window runs from mArrival to four days later, five days of the one room, so
            // TotalRooms is 5 and RoomOcc is 2 / 5 room nights = 40 percent.
            Assert.Equal(new object[] { 5, 2, 4, 450m, 40m }, new object[] { lResult.TotalRooms, lResult.RoomNights, lResult.BedNights, lResult.AccValue, lResult.RoomOcc });
        }
    }
}
