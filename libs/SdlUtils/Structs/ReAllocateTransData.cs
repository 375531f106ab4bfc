using System.Collections.Generic;

namespace SdlUtils.Structs
{
    /// <summary>Folio lines moved to a billing account (AccountID or ContactID) of a reservation (ReservationID).</summary>
    public struct ReAllocateTransData
    {
        public List<int> TransactionIDs;
        public int ReservationID;
        public int AccountID;
        public int ContactID;
    }
}
