using System;

namespace SPMS2CRS
{
    /// <summary>A product (extra) of a venue on the hub, sold on a channel; PMSProductID is the venue's own product.</summary>
    [Serializable]
    public partial class SdlProduct
    {
        public int ProductID { get; set; }
        public int VenueID { get; set; }
        public int ChannelID { get; set; }
        public int ProductTypeID { get; set; }
        public int PMSProductID { get; set; }
        public string Code { get; set; }
        public string Type { get; set; }
        public string Description { get; set; }
        public decimal Price { get; set; }
        public int MaxQuantity { get; set; }
        public bool DisplayOnWeb { get; set; }
        public bool ChargeOnArrival { get; set; }
    }

    /// <summary>A product category of a venue on the hub (Type is its name).</summary>
    [Serializable]
    public partial class SdlProductType
    {
        public int ProductTypeID { get; set; }
        public int VenueID { get; set; }
        public int ChannelID { get; set; }
        public string Type { get; set; }
        public string Description { get; set; }
        public bool Taxed { get; set; }
        public bool Levy1Applied { get; set; }
        public bool Levy2Applied { get; set; }
    }

    /// <summary>A special (promotion template) that the hub offers the venues' own websites.</summary>
    [Serializable]
    public partial class SdlSpecial
    {
        public int SpecialID { get; set; }
        public string Description { get; set; }
    }
}
