namespace SdlUtils.Enums
{
    /// <summary>The area of the program that an activity-log entry (SdActivityLog.CategoryID) belongs to.</summary>
    public enum ActivityCategory
    {
        Admin = 0,
        Channel = 1,
        ChannelManagemant = 2,
        ChannelManagement = ChannelManagemant,
        Reservations = 3,
        Update = 4,
        POS = 5,
        Transactions = 6
    }
}
