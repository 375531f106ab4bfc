using System;
using System.Collections.Generic;
using SdlUtils.Structs;

namespace TorteBex.Revenue
{
    /// <summary>The accommodation income effective in a period, a line a room (reservations, pax, income), as RoomIncomeIncludingRes gives it.</summary>
    public class RoomIncomeSummarisedByRoom
    {
        /// <summary>
        /// Uses the same query and filters as the detailed report; only the layout differs, one
        /// line per room.
        /// </summary>
        public Report RoomIncomeSummarisedByRoomReport(DateTime pStartDate, DateTime pEndDate, List<TypeStruct> pProductTypes)
        {
            return RoomIncomeIncludingRes.Rooms("Room Income - Summarised", pStartDate, pEndDate, pProductTypes, true);
        }
    }
}
