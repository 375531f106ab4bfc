using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SBase;

namespace SdlUtils
{
    /// <summary>The reservation calendar (tape chart): the stays on each room over a period, and each user's settings of it (SdUserCalendarProperties).</summary>
    public partial class CalendarClass
    {
        /// <summary>Which reservations a calendar shows: the rooms' stays, or the conferences'.</summary>
        public enum CalendarType
        {
            Accommodation = 0,
            Conference = 1
        }

        /// <summary>A stay as the calendar draws it: its room, dates, guest and the colours of its status.</summary>
        public class CalendarReservation
        {
            public int ReservationID;
            public int GroupReservationID;
            public int ProductID;
            public string GuestName = "";
            public DateTime DateArrival;
            public DateTime DateDeparture;
            public int ReservationStatusID;
            public string Status = "";
            public int FontColor;
            public int FillColor;
            public int Adults;
            public int Children;
            public bool IsTempStorage;
        }

        /// <summary>How a user has the calendar: the days it shows, a day's width, and whether room types and held-aside stays show.</summary>
        public class CalendarProperties
        {
            public int UserID;
            public int DaysShown = 14;
            public int CellWidth = 40;
            public bool ShowRoomTypes = true;
            public bool ShowTempStorage = true;
        }

        /// <summary>A room (an active product of an accommodation category) as the calendar lists it.</summary>
        public class CalendarRoom
        {
            public int ProductID;
            public string Name = "";
            public int ProductTypeID;
            public string ProductTypeName = "";
            public int MaxPax;
        }

        /// <summary>A stay waiting for a room (a quote on the wait-list, SdQuotes.IsWaitlist).</summary>
        public class CalendarWaitlist
        {
            public int QuoteID;
            public string GuestName = "";
            public DateTime DateArrival;
            public DateTime DateDeparture;
            public int Adults;
            public int Children;
            public List<int> ProductIDs = new List<int>();
            public string Remarks = "";
        }

        /// <summary>A room's housekeeping status (SdlProducts.ProductStatusID, named in SdlProductStatuses; -1 and "" where it has none).</summary>
        public class CalendarRoomStatus
        {
            public int ProductID;
            public int ProductStatusID;
            public string Status = "";
        }

        /// <summary>The rooms, by category and name.</summary>
        public static List<CalendarRoom> LoadAllRooms()
        {
            return SdlCache.Products.Where(P => P.IsActive && SdlCache.IsTypeAccommodation(P.ProductTypeID))
                           .Select(P => new CalendarRoom() { ProductID = P.ProductID, Name = P.Name, ProductTypeID = P.ProductTypeID, ProductTypeName = SdlCache.GetProductTypeNameFromProductTypeID(P.ProductTypeID),
                                                             MaxPax = SdlCache.GetMaxPax(P.ProductTypeID) })
                           .OrderBy(R => R.ProductTypeName).ThenBy(R => R.Name).ToList();
        }

        /// <summary>The active accommodation categories, by name.</summary>
        public static List<Structs.TypeStruct> LoadAllRoomTypes()
        {
            return SdlCache.ProductTypes.Where(T => T.IsActive && T.IsAccommodation).OrderBy(T => T.Name).Select(T => new Structs.TypeStruct() { TypeID = T.ProductTypeID, Name = T.Name }).ToList();
        }

        /// <summary>The allotments of rooms to accounts (SdAllocations) that overlap pStartDate – pEndDate, by room and start.</summary>
        public static List<Allocation> LoadAllAllocations(DateTime pStartDate, DateTime pEndDate)
        {
            return SdlData.GetTable("SELECT AllocationID, ProductID, AccountID, DateFrom, DateTo FROM SdAllocations WITH (NOLOCK) WHERE DateFrom < '" + pEndDate.Date.AddDays(1).ToString("yyyy-MM-dd") +
                                    "' AND DateTo > '" + pStartDate.Date.ToString("yyyy-MM-dd") + "' ORDER BY ProductID, DateFrom").Rows.Cast<DataRow>()
                          .Select(R => new Allocation()
                          {
                              AllocationID = SdlData.GetInt(R, "AllocationID"), ProductID = SdlData.GetInt(R, "ProductID"), AccountID = SdlData.GetInt(R, "AccountID"),
                              DateFrom = SdlData.GetDate(R, "DateFrom"), DateTo = SdlData.GetDate(R, "DateTo")
                          }).ToList();
        }

        /// <summary>The quotes on the wait-list (active, not yet a reservation) whose stay overlaps pStartDate – pEndDate, by arrival.</summary>
        public static List<CalendarWaitlist> LoadAllWaitlists(DateTime pStartDate, DateTime pEndDate)
        {
            return SdlData.GetTable("SELECT QuoteID FROM SdQuotes WITH (NOLOCK) WHERE IsWaitlist = 1 AND IsActive = 1 AND ReservationID IS NULL AND DateArrival < '" + pEndDate.Date.AddDays(1).ToString("yyyy-MM-dd") +
                                    "' AND DateDepart > '" + pStartDate.Date.ToString("yyyy-MM-dd") + "' ORDER BY DateArrival, QuoteID").Rows.Cast<DataRow>()
                          .Select(R => new SdhQuote(SdlData.GetInt(R, "QuoteID")))
                          .Select(Q => new CalendarWaitlist()
                          {
                              QuoteID = Q.QuoteID, GuestName = Q.ContactID > 0 ? SdlContact.GetNameSurname(Q.ContactID) : Q.GroupName, DateArrival = Q.DateArrival, DateDeparture = Q.DateDeparture,
                              Adults = Q.Adults, Children = Q.Child1 + Q.Child2 + Q.Child3, ProductIDs = Q.ProductIDs, Remarks = Q.Remarks
                          }).ToList();
        }

        /// <summary>The housekeeping status of each room.</summary>
        public static List<CalendarRoomStatus> GetRoomStatuses()
        {
            return LoadAllRooms().Select(R => SdhProductStatuses.LoadRoomStatus(R.ProductID))
                                 .Select(S => new CalendarRoomStatus() { ProductID = S.mProductID, ProductStatusID = S.mProductStatusID, Status = S.mStatus }).ToList();
        }

        /// <summary>The active stays of the kind that overlap pStartDate – pEndDate, on the products given (all where none are), by room and arrival.</summary>
        public static List<CalendarReservation> LoadAllReservations(DateTime pStartDate, DateTime pEndDate, CalendarType pCalendarType, List<int> pProductIDs)
        {
            string lSQL = "SELECT R.ReservationID, R.Group_ReservationID, R.ProductID, R.DateArrival, R.DateDepart, R.ReservationStatusID, R.Adults, R.Child1, R.Child2, R.Child3, R.TempStorage, " +
                          "S.Description AS Status, S.FontColor, S.FillColor FROM SdReservations R WITH (NOLOCK) LEFT JOIN SdlReservationStatuses S WITH (NOLOCK) ON S.ReservationStatusID = R.ReservationStatusID " +
                          "WHERE R.IsActive = 1 AND " + (pCalendarType == CalendarType.Conference ? "R.IsConference = 1" : "(R.IsConference IS NULL OR R.IsConference = 0)") + " AND R.DateArrival < '" + pEndDate.AddDays(1).ToString("yyyy-MM-dd") +
                          "' AND R.DateDepart > '" + pStartDate.ToString("yyyy-MM-dd") + "'" +
                          (pProductIDs != null && pProductIDs.Count > 0 ? " AND R.ProductID IN (" + String.Join(",", pProductIDs.Select(P => P.ToString()).ToArray()) + ")" : "") +
                          " ORDER BY R.ProductID, R.DateArrival";
            return SdlData.GetTable(lSQL).Rows.Cast<DataRow>().Select(R => new CalendarReservation()
            {
                ReservationID = SdlData.GetInt(R, "ReservationID"),
                GroupReservationID = SdlData.Column(R, "Group_ReservationID") == DBNull.Value ? -1 : SdlData.GetInt(R, "Group_ReservationID"),
                ProductID = SdlData.GetInt(R, "ProductID"),
                GuestName = SdhReservation.GetGuestName(SdlData.GetInt(R, "ReservationID")),
                DateArrival = SdlData.GetDate(R, "DateArrival"),
                DateDeparture = SdlData.GetDate(R, "DateDepart"),
                ReservationStatusID = SdlData.GetInt(R, "ReservationStatusID"),
                Status = SdlData.GetString(R, "Status"),
                FontColor = SdlData.GetInt(R, "FontColor"),
                FillColor = SdlData.GetInt(R, "FillColor"),
                Adults = SdlData.GetInt(R, "Adults"),
                Children = SdlData.GetInt(R, "Child1") + SdlData.GetInt(R, "Child2") + SdlData.GetInt(R, "Child3"),
                IsTempStorage = SdlData.GetBool(R, "TempStorage")
            }).ToList();
        }

        /// <summary>A user's calendar settings; the defaults where the user has kept none.</summary>
        public static CalendarProperties GetUsersCalendarProperties(int pUserID)
        {
            DataRow lRow = SdlData.GetTable("SELECT * FROM SdUserCalendarProperties WITH (NOLOCK) WHERE UserID = " + pUserID).Rows.Cast<DataRow>().FirstOrDefault();
            if (lRow == null)
            {
                return new CalendarProperties() { UserID = pUserID };
            }
            return new CalendarProperties()
            {
                UserID = pUserID,
                DaysShown = SdlData.GetInt(lRow, "DaysShown"),
                CellWidth = SdlData.GetInt(lRow, "CellWidth"),
                ShowRoomTypes = SdlData.GetBool(lRow, "ShowRoomTypes"),
                ShowTempStorage = SdlData.GetBool(lRow, "ShowTempStorage")
            };
        }

        /// <summary>Stores a user's calendar settings; false for an unknown user or a view of no days (or of more than a year).</summary>
        public static bool SaveUsersCalendarProperties(CalendarProperties pProperties)
        {
            if (pProperties == null || pProperties.DaysShown < 1 || pProperties.DaysShown > 366 || pProperties.CellWidth <= 0 ||
                Utils.CountRows("SdUsers", "WHERE UserID = " + pProperties.UserID) == 0)
            {
                return false;
            }
            string lValues = "DaysShown = " + pProperties.DaysShown + ", CellWidth = " + pProperties.CellWidth + ", ShowRoomTypes = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(pProperties.ShowRoomTypes) +
                             ", ShowTempStorage = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(pProperties.ShowTempStorage);
            if (PosDb.Execute("UPDATE SdUserCalendarProperties SET " + lValues + " WHERE UserID = " + pProperties.UserID) > 0)
            {
                return true;
            }
            return PosDb.Execute("INSERT INTO SdUserCalendarProperties (UserID, DaysShown, CellWidth, ShowRoomTypes, ShowTempStorage) VALUES (" + pProperties.UserID + ", " + pProperties.DaysShown + ", " +
                                 pProperties.CellWidth + ", " + DatabaseHandlers.DatabaseHandler.SQLBoolean(pProperties.ShowRoomTypes) + ", " + DatabaseHandlers.DatabaseHandler.SQLBoolean(pProperties.ShowTempStorage) + ")") == 1;
        }
    }
}
