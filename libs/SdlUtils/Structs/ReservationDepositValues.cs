using System;

namespace SdlUtils.Structs
{
    /// <summary>The deposit a reservation asks for and the day it is due.</summary>
    public struct ReservationDepositValues
    {
        public int ReservationID;
        public decimal DepositAmount;
        public DateTime DepositDueDate;
    }
}
