using System;
using System.Collections.Generic;
using System.Linq;
using SdlUtils.Structs;

namespace TorteBex.Reservations
{
    public class ReservationsRevenue
    {
        /// <summary>
        /// The reservations staying in the period in rooms of the product types chosen (all where none), with the totals of all
        /// their transactions; a group booking shows as its master room with the transactions of all its rooms.
        /// </summary>
        public Report ReservationsRevenueReport(DateTime pStartDate, DateTime pEndDate, List<TypeStruct> pProductTypes)
        {
            ReservationBy.Selection lSelection = new ReservationBy.Selection() { Title = "Reservations Revenue", StartDate = pStartDate, EndDate = pEndDate, GroupMasters = true };
            // A null or empty list adds no filter, so all product types are taken.
            if (pProductTypes != null && pProductTypes.Count > 0)
            {
                // Type IDs 3 and 7 give IN (3,7); the fragment starts with AND to follow the
                // selection's own conditions.
                lSelection.Where = " AND R.ProductID IN (SELECT P.ProductID FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductTypeID IN (" + String.Join(",", pProductTypes.Select(T => T.TypeID.ToString()).ToArray()) + "))";
            }
            lSelection.Description.Add("This report selects all reservations that fall within the period selected and are related to reservations only. Both dates are inclusive.");
            lSelection.Description.Add("The figures displayed reflect the totals of ALL transactions recorded on the reservations. Only the master room of group bookings will be displayed on the report.");
            return ReservationBy.List(lSelection);
        }
    }
}
