using System;
using System.Collections.Generic;
using System.Linq;
using SBase;
using SdlUtils.Enums;
using SdlUtils.Structs;

namespace SdlUtils
{
    /// <summary>A stay split over rooms: its parts follow on one another, each in a room of its own.</summary>
    public class SplitReservation
    {
        /// <summary>A part of a stay: a room from the night of DateFrom up to the day DateTo.</summary>
        public class ResSplitRoomItem
        {
            public int ProductID = -1;
            public DateTime DateFrom;
            public DateTime DateTo;
        }

        /// <summary>
        /// Splits a stay over rooms (pSelectedRooms, each room free for its part): the reservation keeps the first part, and
        /// each further part becomes a reservation of its own in the reservation's group (of which the reservation is the
        /// group's reservation where it was in none), with the same guests. The lines of a part's days that stand and are
        /// on no invoice move with it; where pApplyTargetRate its room nights are charged again at its room's price (a
        /// long stay free of tax where pUseLongStay). ID holds the first new reservation.
        /// </summary>
        public static ResponseStruct Split(List<ResSplitRoomItem> pSelectedRooms, int pReservationID, bool pApplyTargetRate, bool pUseLongStay, int pActiveUserID, string pActiveTerminalNo)
        {
            SdhReservation lRes = new SdhReservation(pReservationID);
            // The parts are ordered by their first night, whatever order they came in. A null list
            // becomes empty and is then refused by the count check below.
            List<ResSplitRoomItem> lParts = (pSelectedRooms ?? new List<ResSplitRoomItem>()).OrderBy(P => P.DateFrom).ToList();
            if (lRes.ReservationID <= 0 || lRes.ReservationStatusID == (int)ResStatus.Cancelled || lRes.ReservationStatusID == (int)ResStatus.CheckedOut)
            {
                return answer(false, -1, "The reservation cannot be split.");
            }
            // The parts must tile the stay exactly. Example: for arrival on the 1st and departure
            // on the 5th, parts 1st-3rd and 3rd-5th pass. Parts 1st-3rd and 4th-5th leave a gap,
            // and 1st-3rd and 3rd-3rd holds a night-less part; both are refused.
            if (lParts.Count < 2 || lParts[0].DateFrom.Date != lRes.DateArrival.Date || lParts.Last().DateTo.Date != lRes.DateDeparture.Date || lParts.Any(P => P.DateTo.Date <= P.DateFrom.Date) ||
                Enumerable.Range(1, lParts.Count - 1).Any(i => lParts[i].DateFrom.Date != lParts[i - 1].DateTo.Date))
            {
                return answer(false, -1, "The rooms are to follow on one another over the stay, a night or more each.");
            }
            // Every part is checked before anything is saved. An unknown product, or any
            // reservation counted on a part's room over its dates, refuses the whole split.
            ResSplitRoomItem lTaken = lParts.FirstOrDefault(P => SdlCache.GetProduct(P.ProductID) == null ||
                                                                 SdlCache.ActiveVenue.CountReservationsOnProduct(P.DateFrom, P.DateTo, "", "", P.ProductID, lRes.ReservationID) > 0);
            if (lTaken != null)
            {
                return answer(false, -1, SdhProducts.GetProductName(lTaken.ProductID) + " is not free from " + lTaken.DateFrom.ToString("dd MMM yyyy") + " to " + lTaken.DateTo.ToString("dd MMM yyyy") + ".");
            }
            // The guests are read once, before any new reservation exists, so each new part gets
            // the same list.
            List<int> lGuests = PosDb.Rows("SELECT ContactID FROM SxReservationContacts WHERE ReservationID = " + lRes.ReservationID, (D, R) => D.SQLGetId(R, 0));
            // Where the reservation is in no group, its own ID becomes the group of every new
            // part.
            int lGroupID = lRes.GroupReservationID > 0 ? lRes.GroupReservationID : lRes.ReservationID;
            int lFirstNew = -1;
            foreach (ResSplitRoomItem lPart in lParts.Skip(1))
            {
                SdhReservation lNew = new SdhReservation()
                {
                    ContactID = lRes.ContactID, ProductID = lPart.ProductID, ReservationStatusID = lRes.ReservationStatusID, AgentAccountID = lRes.AgentAccountID, DateArrival = lPart.DateFrom.Date,
                    DateDeparture = lPart.DateTo.Date, Adults = lRes.Adults, Child1 = lRes.Child1, Child2 = lRes.Child2, Child3 = lRes.Child3, Remarks = lRes.Remarks, GroupReservationID = lGroupID,
                    GroupName = lRes.GroupName, RateNameID = lRes.RateNameID, ReferalID = lRes.ReferalID, CurrencyNumber = lRes.CurrencyNumber, CurrencyRate = lRes.CurrencyRate
                };
                lGuests.ForEach(lNew.AddContact);
                // Parts saved before a failed one stay saved. The answer's ID is then the first of
                // them, or -1 where none was saved.
                if (!lNew.Save(pActiveUserID))
                {
                    return answer(false, lFirstNew, "Could not save the reservation from " + lPart.DateFrom.ToString("dd MMM yyyy") + ", please try again !");
                }
                // Only the first saved part's ID is kept for the answer.
                lFirstNew = lFirstNew > 0 ? lFirstNew : lNew.ReservationID;
                // This moves lines dated from the part's first night up to, but not on, its
                // departure day. Example: for a part 3rd-5th, the lines of the 3rd and 4th move.
                // Cancelled, invoiced, payment and expense lines stay on the reservation.
                PosDb.Execute("UPDATE SdTransactions SET ReservationID = " + lNew.ReservationID + ", TransferedFrom_ReservationID = " + lRes.ReservationID + " WHERE ReservationID = " + lRes.ReservationID +
                              " AND Cancel_TransactionID IS NULL AND InvoiceID IS NULL AND PaymentTypeID IS NULL AND ExpenseTypeID IS NULL AND DateEffective >= '" + lPart.DateFrom.ToString("yyyy-MM-dd") +
                              "' AND DateEffective < '" + lPart.DateTo.ToString("yyyy-MM-dd") + "'");
                // lRes.ProductID is still the room before the split here; it is overwritten only
                // after this loop.
                moveRoom(lNew, lRes.ProductID, pApplyTargetRate, pUseLongStay, pActiveUserID, pActiveTerminalNo);
            }
            // The old room is kept so the first part's room lines can be found after ProductID
            // changes.
            int lRoomBefore = lRes.ProductID;
            lRes.ProductID = lParts[0].ProductID;
            lRes.DateDeparture = lParts[0].DateTo.Date;
            // The reservation is shortened to the first part only once every further part is
            // saved.
            if (!lRes.Save(pActiveUserID))
            {
                return answer(false, lFirstNew, "Could not save the reservation up to " + lParts[0].DateTo.ToString("dd MMM yyyy") + ", please try again !");
            }
            moveRoom(lRes, lRoomBefore, pApplyTargetRate, pUseLongStay, pActiveUserID, pActiveTerminalNo);
            SdlActivityLog.AddGroupActivity("User split reservation # " + lRes.ReservationID + " over " + lParts.Count + " rooms", ActivityCategory.Reservation, lRes.ReservationID, pActiveUserID);
            return answer(true, lFirstNew, "Reservation split over " + lParts.Count + " rooms");
        }

        /// <summary>The room lines of a part (those of pOldRoomID) take its room; with pApplyTargetRate its nights are charged again at that room's price.</summary>
        static void moveRoom(SdhReservation pPart, int pOldRoomID, bool pApplyTargetRate, bool pUseLongStay, int pActiveUserID, string pActiveTerminalNo)
        {
            // Only uncancelled, uninvoiced lines of the old room's product take the new room.
            // Other products on the reservation keep theirs.
            PosDb.Execute("UPDATE SdTransactions SET ProductID = " + pPart.ProductID + ", Room_ProductID = " + pPart.ProductID + " WHERE ReservationID = " + pPart.ReservationID + " AND ProductID = " + pOldRoomID +
                          " AND Cancel_TransactionID IS NULL AND InvoiceID IS NULL");
            if (pApplyTargetRate)
            {
                // Accommodation is reversed before it is charged again, so the part's nights are
                // not charged twice. The last argument is false for a long stay.
                SdhTransaction.ReverseAccom(pPart, "stay split", pActiveUserID);
                new SdhTransactionGenerate(pActiveTerminalNo).ChargeReservation(pPart, true, -1, pActiveUserID, true, !pUseLongStay);
            }
        }

        static ResponseStruct answer(bool pResult, int pID, string pMessage)
        {
            return new ResponseStruct() { ID = pID, Result = pResult, MessageText = pMessage, CaptionText = "Split reservation" };
        }
    }
}
