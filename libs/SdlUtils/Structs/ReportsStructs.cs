namespace SdlUtils.Structs
{
    /// <summary>A report of the report picker.</summary>
    public struct ReportInfo
    {
        public int mReportID;
        public string mName;
        public string mDescription;
        public string mHeader;
    }

    /// <summary>A type (e.g. a product type) chosen for a report.</summary>
    public struct TypeStruct
    {
        public int TypeID;
        public string Name;
    }
}

namespace SdlUtils.Structs
{
    using System;
    using System.Collections.Generic;

    /// <summary>A row of the key-statistics graphs' table.</summary>
    public class KeyStatsGraphTableItem
    {
        public string ReportType;
        public int RoomNights;
        public int BedNights;
        public int AdultsPerNight;
        public int Child1PerNight;
        public int Child2PerNight;
        public int Child3PerNight;
        public int ReturnGuest;
        public decimal AccValue;
    }

    /// <summary>A slice of a key-statistics graph.</summary>
    public class KeyStatsGraphItem
    {
        public string Name;
        public decimal Amount;
    }

    /// <summary>The key-statistics graphs: the table and the room-night and accommodation-value graphs.</summary>
    public class KeyStatsGraphReportData
    {
        public List<KeyStatsGraphTableItem> TableItems = new List<KeyStatsGraphTableItem>();
        public List<KeyStatsGraphItem> Graph1Items = new List<KeyStatsGraphItem>();
        public List<KeyStatsGraphItem> Graph2Items = new List<KeyStatsGraphItem>();
    }

    /// <summary>A day of the occupancy grid.</summary>
    public class OccGraphTableItem
    {
        public string Date;
        public int RoomNights;
        public int BedNights;
        public int AdultsPerNight;
        public int Child1PerNight;
        public int Child2PerNight;
        public int Child3PerNight;
        public string RoomNightsPerc;
        public string BedNightsPerc;
        public decimal AccValue;
        public int TotalRooms;
        public int TotalPax;
    }

    /// <summary>A day's occupancy for the graph.</summary>
    public class OccGraphItem
    {
        public DateTime Date;
        public double OccupancyPercentage;
    }

    /// <summary>The occupancy grid and its room and bed graphs.</summary>
    public class OccGraphReportData
    {
        public List<OccGraphTableItem> TableItems = new List<OccGraphTableItem>();
        public List<OccGraphItem> RoomItems = new List<OccGraphItem>();
        public List<OccGraphItem> BedItems = new List<OccGraphItem>();
    }

    /// <summary>A reservation of the reservation analysis.</summary>
    public class ReportDetails
    {
        public int ReservationID;
        public int ProductID;
        public string Description;
        public int RoomNights;
        public int BedNights;
        public decimal NetAmount;
        public List<PreviousBedNightDetails> PreviousYearsBedNights = new List<PreviousBedNightDetails>();
    }

    /// <summary>The bed nights of an earlier year.</summary>
    public class PreviousBedNightDetails
    {
        public int Year;
        public int BedNights;
    }
}
