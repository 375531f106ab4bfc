namespace SdlUtils.Structs
{
    /// <summary>
    /// The details a group's reservation passes on to its members: each that is given (a name, an ID above 0) is
    /// written on the group's reservation and on every member.
    /// </summary>
    public class GroupDetailsSaveData
    {
        public string GroupName = "";
        public int RateNameID = -1;
        public int ReferalID = -1;
        public int AgentAccountID = -1;
        public int MarketCategoryID = -1;
        public int ReservationTypeID = -1;
    }
}
