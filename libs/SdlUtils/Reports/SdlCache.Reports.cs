using System;
using System.Linq;

namespace SdlUtils
{
    public partial class SdlCache
    {
        #region Amounts and names

        /// <summary>True where an amount is nil to the cent.</summary>
        public static bool IsZero(decimal pAmount)
        {
            return SBase.Utils.IsZero(pAmount);
        }

        /// <summary>
        /// The condition (for a WHERE clause) that a transaction of pTable is a deposit: a payment on a reservation that
        /// takes effect before the guest's arrival.
        /// </summary>
        public static string GetIsDepositString(string pTable)
        {
            // pTable must be a table name or alias of the outer query, since the subquery reads
            // the arrival of that row's reservation. Only payments dated before the arrival count,
            // so one effective on the arrival day itself is not a deposit.
            return "(" + pTable + ".PaymentTypeID IS NOT NULL AND " + pTable + ".ReservationID IS NOT NULL AND " + pTable + ".DateEffective < " +
                   "(SELECT DepR.DateArrival FROM SdReservations DepR WITH (NOLOCK) WHERE DepR.ReservationID = " + pTable + ".ReservationID))";
        }

        /// <summary>The reservation status of the ID (one with an empty description where there is none).</summary>
        public static SdlReservationStatus GetReservationStatus(int pReservationStatusID)
        {
            // An unknown ID yields a new status carrying that ID rather than null, so callers can
            // read its description without a null check.
            return ReservationStatuses.FirstOrDefault(S => S.ReservationStatusID == pReservationStatusID)
                   ?? new SdlReservationStatus() { ReservationStatusID = pReservationStatusID };
        }

        /// <summary>The name of a payment type ("" where there is none).</summary>
        public static string GetPaymentTypeName(int pPaymentTypeID)
        {
            SdlPaymentType lType = PaymentTypes.FirstOrDefault(P => P.PaymentTypeID == pPaymentTypeID);
            return lType == null ? "" : lType.Name;
        }

        /// <summary>The name of an expense type (its description where it has no name; "" where there is none).</summary>
        public static string GetExpenseTypeName(int pExpenseTypeID)
        {
            System.Data.DataTable lTable = SdlData.GetTable("SELECT Name, Description FROM SdlExpenseTypes WITH (NOLOCK) WHERE ExpenseTypeID = " + pExpenseTypeID);
            if (lTable.Rows.Count == 0)
            {
                return "";
            }
            string lName = SdlData.GetString(lTable.Rows[0], "Name");
            // The name wins; the description is used only where the name is empty.
            return lName.Length > 0 ? lName : SdlData.GetString(lTable.Rows[0], "Description");
        }

        #endregion
    }
}
