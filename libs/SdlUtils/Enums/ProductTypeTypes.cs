namespace SdlUtils.Enums
{
    /// <summary>
    /// What a product type is (SdlProductTypes.ProductTypeType). The parts name the same kinds differently: rooms
    /// (accommodation), extras (facilities), conference venues, inventoried (restaurant and stock) products.
    /// </summary>
    public enum ProductTypeTypes
    {
        Room = 0,
        Normal = 0,
        ProductType_Normal = 0,
        PTNormal = 0,
        Accomodation = 0,
        RoomProducts = 0,
        Extras = 1,
        ProductType_Extra = 1,
        PTExtra = 1,
        FacilityProducts = 1,
        Conference = 2,
        ProductType_Conference = 2,
        PTConference = 2,
        Inventoried = 3,
        RestaurantProducts = 3,
        Dummy = 4,
        DayBooking = 5
    }
}
