namespace SdlUtils.Structs
{
    /// <summary>A room's housekeeping status (SdlProducts.ProductStatusID, named in SdlProductStatuses) and the stay in it now, if any (mReservationID -1 where none).</summary>
    public struct RoomStatusStruct
    {
        public int mProductID;
        public string mName;
        public int mProductStatusID;
        public string mStatus;
        public int mReservationID;
        public string mGuestName;
    }
}
