namespace SdlUtils.Enums
{
    /// <summary>The lookup tables that the generic table set-up screen edits.</summary>
    public enum TableType
    {
        Titles = 0,
        MarketCategories = 1,
        BusinessSources = 2,
        ReservationTypes = 3,
        ReservationReasons = 4,
        DiscountReasons = 5,
        PayoutReasons = 6,
        VoidReasons = 7,
        ContactTypes = 8,
        Countries = 9,
        Provinces = 10,
        Rooms = 11
    }
}
