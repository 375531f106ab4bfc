namespace SdlUtils.Enums
{
    /// <summary>Channels on the hub that channel management names (their hub channel IDs).</summary>
    public enum ChannelID
    {
        BookingCom = 84,
        Airbnb = 545,
        ProjectsOnline = 1001,
        SDLS2 = 1002,
        HotelsOnlineAPI = 1003
    }
}
