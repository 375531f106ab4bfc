using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SdlUtils.Enums;

namespace SdlUtils
{
    /// <summary>
    /// Activities booked with Activitar (the outside activity-booking system) for a guest: the booking wizard books the
    /// activity there and hands the booking (its token) here, where it is kept (SdActivitarBookings) and charged to the
    /// reservation by a line that carries the token.
    /// </summary>
    public class SdActivitarBookings
    {
        /// <summary>An activity booked with Activitar, as the wizard hands it on.</summary>
        public class BookingInfo
        {
            public int ReservationID = -1;
            public string BookingToken = "";
            public string ActivityName = "";
            public DateTime ActivityDate;
            public short Quantity = 1;
            public decimal Amount;
            /// <summary>The product the activity is charged as.</summary>
            public int ProductID = -1;
            public string TerminalID = "";
        }

        /// <summary>
        /// Keeps a new booking and charges it to its reservation; false where the reservation or product is not known, the
        /// booking has no token, or the token is kept already.
        /// </summary>
        public static bool ProcessAndSaveNewBooking(BookingInfo pData, int pActiveUserID)
        {
            if (pData == null || String.IsNullOrEmpty(pData.BookingToken) || SdlCache.GetProduct(pData.ProductID) == null || new SdhReservation(pData.ReservationID).ReservationID <= 0 ||
                SBase.Utils.CountRows("SdActivitarBookings", "WHERE BookingToken = " + SBase.Utils.SQLString(pData.BookingToken, false)) > 0)
            {
                return false;
            }
            SdhTransaction lTran = new SdhTransaction(TransactionTypes.Sale)
            {
                ReservationID = pData.ReservationID, ProductID = pData.ProductID, Quantity = pData.Quantity, Amount = pData.Amount,
                UnitPrice = pData.Quantity != 0 ? Math.Round(pData.Amount / pData.Quantity, 2) : pData.Amount, DateEffective = pData.ActivityDate,
                Comments = ("Activitar: " + pData.ActivityName).Trim(), ActivitarBookingToken = pData.BookingToken, TerminalID = pData.TerminalID ?? ""
            };
            SdhTransaction.SaveReservationTransaction(ref lTran, pActiveUserID);
            PosDb.InsertIdentity("INSERT INTO SdActivitarBookings (ReservationID, BookingToken, ActivityName, ActivityDate, Quantity, Amount, TransactionID, UserID, DateCreated) " +
                                 "VALUES (" + pData.ReservationID + ", @BookingToken, @ActivityName, @ActivityDate, " + pData.Quantity + ", @Amount, " + lTran.TransactionID + ", " + pActiveUserID + ", GETDATE())", D =>
            {
                D.AddParameter("@BookingToken", DbType.String, pData.BookingToken, ParameterDirection.Input);
                D.AddParameter("@ActivityName", DbType.String, pData.ActivityName ?? "", ParameterDirection.Input);
                D.AddParameter("@ActivityDate", DbType.DateTime, pData.ActivityDate, ParameterDirection.Input);
                D.AddParameter("@Amount", DbType.Decimal, pData.Amount, ParameterDirection.Input);
            });
            SdlActivityLog.AddActivity("Activitar booking " + pData.BookingToken + " (" + pData.ActivityName + ") charged to reservation " + pData.ReservationID, ActivityCategory.Reservations,
                                       pData.ReservationID, pActiveUserID);
            return true;
        }

        /// <summary>Unlinks the transaction from its Activitar bookings (they are no longer charged); false where none was linked to it.</summary>
        public static bool UnlinkTransaction(int pTransactionID, int pActiveUserID)
        {
            List<int> lBookings = SdlData.GetTable("SELECT ActivitarBookingID FROM SdActivitarBookings WITH (NOLOCK) WHERE TransactionID = " + pTransactionID)
                                         .Rows.Cast<DataRow>().Select(R => SdlData.GetInt(R, "ActivitarBookingID")).ToList();
            if (lBookings.Count == 0)
            {
                return false;
            }
            PosDb.Execute("UPDATE SdActivitarBookings SET TransactionID = NULL WHERE TransactionID = " + pTransactionID);
            SdlActivityLog.AddActivity("Activitar booking " + string.Join(", ", lBookings) + " unlinked from transaction " + pTransactionID, ActivityCategory.Transactions, pTransactionID, pActiveUserID);
            return true;
        }
    }
}
