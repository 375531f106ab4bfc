using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SBase;
using SdlUtils;
using SdlUtils.Enums;
using SdlUtils.Structs;

namespace TorteBex.FrontDesk
{
    /// <summary>
    /// The reservations that the front-desk reports list (room, room type, guest, stay, pax, status, group, who booked
    /// them), the rooms that can be let, and the nights a stay covers.
    /// </summary>
    public static class FrontDeskData
    {
        /// <summary>
        /// Reservations (alias R, with P the room, T its type, C the guest, S the status, A the booked-by account)
        /// matching pWhere, in order of room and arrival.
        /// </summary>
        public static DataTable Reservations(string pWhere, List<DBParam> pParams)
        {
            // LEFT JOINs keep a reservation that lacks a room, guest, status or booked-by account,
            // with '' in place of the names. LTRIM drops the leading space when there is no first
            // name. Children is NULL if any of the three child counts is NULL. pWhere is pasted in
            // as SQL text, while the dates come in through pParams.
            string lSQL = "SELECT R.ReservationID, ISNULL(P.Name, '') AS Room, ISNULL(T.Name, '') AS RoomType, R.ProductID, P.ProductTypeID, " +
                          "LTRIM(ISNULL(C.Firstname, '') + ' ' + ISNULL(C.Lastname, '')) AS Guest, C.EmailAddress, C.TelNumberCell, R.DateArrival, R.DateDepart, " +
                          "R.Adults, R.Child1 + R.Child2 + R.Child3 AS Children, R.ReservationStatusID, ISNULL(S.Description, '') AS Status, " +
                          "ISNULL(R.GroupName, '') AS GroupName, ISNULL(R.Remarks, '') AS Remarks, ISNULL(A.Name, '') AS BookedBy, R.DateCreated, R.CancelDate, " +
                          "R.IsConference, R.CreatedUserID, R.Cancel_UserID " +
                          "FROM SdReservations R WITH (NOLOCK) " +
                          "LEFT JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID = R.ProductID " +
                          "LEFT JOIN SdlProductTypes T WITH (NOLOCK) ON T.ProductTypeID = P.ProductTypeID " +
                          "LEFT JOIN SdContacts C WITH (NOLOCK) ON C.ContactID = R.ContactID " +
                          "LEFT JOIN SdlReservationStatuses S WITH (NOLOCK) ON S.ReservationStatusID = R.ReservationStatusID " +
                          "LEFT JOIN SdAccounts A WITH (NOLOCK) ON A.AccountID = R.Agent_AccountID " +
                          "WHERE " + pWhere + " ORDER BY P.Name, R.DateArrival, R.ReservationID";
            return HelperClass.GetDataSetTable(HelperClass.GetDataSet2(lSQL, pParams));
        }

        /// <summary>The reservations that hold a room (not cancelled, no-shows or kept aside) and touch the period.</summary>
        public static DataTable Staying(DateTime pStartDate, DateTime pEndDate, string pWhere)
        {
            // An overlap test. A stay departing on the start date is included, so the housekeeping
            // day can list it as a departure. pWhere must be empty or begin with " AND".
            return Reservations("R.IsActive = 1 AND R.NoShow = 0 AND R.TempStorage = 0 AND R.ProductID IS NOT NULL AND ISNULL(R.ReservationStatusID, 0) <> " + (int)ResStatus.Cancelled +
                                " AND R.DateArrival <= @EndDate AND R.DateDepart >= @StartDate" + pWhere, HelperClass.PeriodParams(pStartDate, pEndDate));
        }

        /// <summary>The active rooms (accommodation), of the given room types where any are given, in order of name.</summary>
        public static DataTable Rooms(List<TypeStruct> pProductTypes)
        {
            // A null or empty list means every room type.
            string lTypes = pProductTypes == null || pProductTypes.Count == 0 ? "" : " AND P.ProductTypeID IN (" + String.Join(", ", pProductTypes.Select(T => T.TypeID)) + ")";
            // A NULL IsConference on the type counts as not a conference.
            return HelperClass.GetDataSetTable(HelperClass.GetDataSet2("SELECT P.ProductID, P.Name AS Room, T.ProductTypeID, T.Name AS RoomType, T.MaxPax, T.IsGhostRoom " +
                "FROM SdlProducts P WITH (NOLOCK) INNER JOIN SdlProductTypes T WITH (NOLOCK) ON T.ProductTypeID = P.ProductTypeID " +
                "WHERE P.IsActive = 1 AND T.IsActive = 1 AND T.IsAccommodation = 1 AND (T.IsConference = 0 OR T.IsConference IS NULL) AND T.IsConferenceRoom = 0" + lTypes + " ORDER BY T.Name, P.Name", null));
        }

        /// <summary>Whether the stay holds its room the night of pDate (arrival on or before it, departure after it).</summary>
        public static bool Sleeps(DataRow pReservation, DateTime pDate)
        {
            // Arriving on the 1st and departing on the 3rd, the stay sleeps the 1st and 2nd but
            // not the 3rd.
            return SdlData.GetDate(pReservation, "DateArrival").Date <= pDate.Date && SdlData.GetDate(pReservation, "DateDepart").Date > pDate.Date;
        }

        public static int Nights(DataRow pReservation)
        {
            // Times are ignored: 1st to 3rd gives 2 nights, and a same-day stay gives 0.
            return (SdlData.GetDate(pReservation, "DateDepart").Date - SdlData.GetDate(pReservation, "DateArrival").Date).Days;
        }
    }
}
