using System;
using System.Collections.Generic;

namespace SPMS2CRS
{
    /// <summary>The restaurant of a venue as the hub lists it.</summary>
    [Serializable]
    public class SdlRestaurant
    {
        public int VenueID { get; set; }
        public string Name { get; set; }
        public string CuisineType { get; set; }
        public string Description { get; set; }
        public bool ReservationsRequired { get; set; }
    }

    /// <summary>A fee policy of a channel property (a charge the channel shows: its type, amount and terms).</summary>
    [Serializable]
    public class SdlFeePolicy
    {
        public string Code { get; set; }
        public decimal Amount { get; set; }
        public string ChargeFrequency { get; set; }
        public string Condition { get; set; }
        public string Coverage { get; set; }
        public string PolicyType { get; set; }
        public string Reserve { get; set; }
        public string Type { get; set; }
    }

    /// <summary>An attraction near a venue.</summary>
    [Serializable]
    public class SdlAttractions
    {
        public int VenueID { get; set; }
        public string Name { get; set; }
        public string Distance { get; set; }
    }

    /// <summary>A reason (with its sub-reasons) that Airbnb accepts for cancelling a reservation.</summary>
    [Serializable]
    public class AirbnbCancelReason
    {
        public string Reason { get; set; }
        public List<string> SubReasons { get; set; }
    }
}
