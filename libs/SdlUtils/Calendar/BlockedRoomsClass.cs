using System;
using System.Collections.Generic;
using System.Linq;
using DatabaseHandlers;
using SBase;
using SdlUtils.Enums;
using SdlUtils.Structs;

namespace SdlUtils
{
    /// <summary>Rooms blocked on the calendar (out of service): reservations of the status Block on the room, with no guest.</summary>
    public class BlockedRoomsClass
    {
        /// <summary>
        /// Blocks the rooms for their dates (a block made in the conference application is a conference block). False,
        /// with nothing blocked, where a room is unknown, the dates are empty, or the room is taken then.
        /// </summary>
        public static bool BlockRooms(List<BlockedReservation> pBlockedRooms, ShAppTypes pCurrentApp, int pActiveUserID)
        {
            List<BlockedReservation> lBlocks = pBlockedRooms ?? new List<BlockedReservation>();
            if (lBlocks.Any(B => SdlCache.GetProduct(B.ProductID) == null || !isFree(B.ProductID, B.DateArrival, B.DateDeparture, -1)))
            {
                return false;
            }
            foreach (BlockedReservation lBlock in lBlocks)
            {
                SdhReservation lReservation = new SdhReservation()
                {
                    ProductID = lBlock.ProductID, ReservationStatusID = (int)ReservationStatusTypes.Block, DateArrival = lBlock.DateArrival.Date, DateDeparture = lBlock.DateDeparture.Date, Remarks = lBlock.Remarks
                };
                lReservation.Save(pActiveUserID);
                if (pCurrentApp == ShAppTypes.Conferences)
                {
                    PosDb.Execute("UPDATE SdReservations SET IsConference = 1 WHERE ReservationID = " + lReservation.ReservationID);
                }
                int lReservationID = lReservation.ReservationID;
                SdlActivityLog.AddActivity("Room " + SdhProducts.GetProductName(lBlock.ProductID) + " blocked from " + lBlock.DateArrival.ToString("dd/MM/yyyy") + " to " +
                                           lBlock.DateDeparture.ToString("dd/MM/yyyy"), ActivityCategory.Reservations, lReservationID, pActiveUserID);
            }
            return true;
        }

        /// <summary>Moves the blocks to new dates; false, with nothing moved, where one is not a block or its room is taken then.</summary>
        public static bool ChangeDates(List<BlockedReservation> pBlockedRooms, DateTime pFromDate, DateTime pToDate, int pActiveUserID)
        {
            List<int> lBlocks = blocks(pBlockedRooms);
            if (lBlocks.Count == 0 || lBlocks.Count < (pBlockedRooms ?? new List<BlockedReservation>()).Count ||
                pBlockedRooms.Any(B => !isFree(new SdhReservation(B.ReservationID).ProductID, pFromDate, pToDate, B.ReservationID)))
            {
                return false;
            }
            PosDb.Execute("UPDATE SdReservations SET DateArrival = " + DatabaseHandler.SQLDate(pFromDate.Date) + ", DateDepart = " + DatabaseHandler.SQLDate(pToDate.Date) + " WHERE ReservationID IN (" + string.Join(",", lBlocks) + ")");
            foreach (int lReservationID in lBlocks)
            {
                SdlActivityLog.AddActivity("Blocked room moved to " + pFromDate.ToString("dd/MM/yyyy") + " - " + pToDate.ToString("dd/MM/yyyy"), ActivityCategory.Reservations, lReservationID, pActiveUserID);
            }
            return true;
        }

        /// <summary>Releases the blocks (they become inactive); false where none of them was a block.</summary>
        public static bool RemoveBlockedRooms(List<BlockedReservation> pBlockedRooms, int pActiveUserID)
        {
            List<int> lBlocks = blocks(pBlockedRooms);
            if (lBlocks.Count == 0)
            {
                return false;
            }
            PosDb.Execute("UPDATE SdReservations SET IsActive = 0, Cancel_UserID = " + Utils.SQLSetIdStr(pActiveUserID) + " WHERE ReservationID IN (" + string.Join(",", lBlocks) + ")");
            foreach (int lReservationID in lBlocks)
            {
                SdlActivityLog.AddActivity("Blocked room released", ActivityCategory.Reservations, lReservationID, pActiveUserID);
            }
            return true;
        }

        /// <summary>The active blocks of the list.</summary>
        static List<int> blocks(List<BlockedReservation> pBlockedRooms)
        {
            List<int> lIDs = (pBlockedRooms ?? new List<BlockedReservation>()).Select(B => B.ReservationID).Where(I => I > 0).ToList();
            return lIDs.Count == 0 ? lIDs : SdlData.GetTable("SELECT ReservationID FROM SdReservations WITH (NOLOCK) WHERE IsActive = 1 AND ReservationStatusID = " + (int)ReservationStatusTypes.Block +
                                                             " AND ReservationID IN (" + string.Join(",", lIDs) + ")").Rows.Cast<System.Data.DataRow>().Select(R => SdlData.GetInt(R, "ReservationID")).ToList();
        }

        static bool isFree(int pProductID, DateTime pFrom, DateTime pTo, int pReservationID)
        {
            return pTo.Date > pFrom.Date && SdlCache.ActiveVenue.CountReservationsOnProduct(pFrom, pTo, "", "", pProductID, pReservationID) == 0;
        }
    }
}
