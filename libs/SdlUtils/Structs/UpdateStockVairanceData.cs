namespace SdlUtils.Structs
{
    /// <summary>A stock take whose counts become the stock on hand: of one storage area, or of all its areas where StorageAreaID is not set.</summary>
    public struct UpdateStockVairanceData
    {
        public int ScheduleID;
        public int StorageAreaID;
        public int ActiveUserID;
    }
}
