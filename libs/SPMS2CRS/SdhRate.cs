using System;

namespace SPMS2CRS
{
    /// <summary>A month of a rate's prices as the hub takes them: one RateValues per product or room type.</summary>
    [Serializable]
    public partial class SdhRate
    {
        /// <summary>The prices of a product (or room type) for each day of a month, by kind of guest.</summary>
        [Serializable]
        public class RateValues
        {
            public int mMonthRateID;
            public int mProductID;
            public int mProductTypeID;
            public int mVenueID;
            public int mMonth;
            public int mYear;
            public int mRateType;
            public int mRateNameID;
            public bool mIsActive;
            public bool mIsPackage;
            public decimal[] mSingle;
            public decimal[] mSharing;
            public decimal[] mExtraAdult;
            public decimal[] mAdult4;
            public decimal[] mAdult5;
            public decimal[] mAdult6;
            public decimal[] mAdult7;
            public decimal[] mAdult8;
            public decimal[] mAdult9p;
            public decimal[] mChild1;
            public decimal[] mChild2;
            public decimal[] mChild3;
            public decimal[] mUnit;
            public decimal[] mAdultpp;
            public decimal[] mChild1pp;
            public decimal[] mChild2pp;
            public decimal[] mChild3pp;
            public int[] mQuantity;
        }

        public RateValues[] mRateVals;
    }

    /// <summary>A rate name of a venue as a channel sells it.</summary>
    [Serializable]
    public partial class SdhRateName
    {
        public int RateNameID { get; set; }
        public int VenueID { get; set; }
        public int ChannelID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsMonthRate { get; set; }
        public bool IsInternet { get; set; }
        public bool IsPackage { get; set; }
        public bool IsPackageInclusive { get; set; }
        public bool HasChanged { get; set; }
        public bool IsActive { get; set; }
        public bool ConfOnlyRate { get; set; }
    }

    /// <summary>A restriction of a room type and rate on a channel for a period (close, min/max stay, closed to arrival/departure, advance).</summary>
    [Serializable]
    public partial class RateRule
    {
        /// <summary>A restriction as the hub holds it (its kind and value as numbers).</summary>
        [Serializable]
        public class Rule
        {
            public int RateRuleID { get; set; }
            public int VenueID { get; set; }
            public int ChannelID { get; set; }
            public int ProductTypeID { get; set; }
            public int PublicRateID { get; set; }
            public int CompanyRateID { get; set; }
            public int RuleType { get; set; }
            public int RuleValue { get; set; }
            public string OffsetType { get; set; }
            public DateTime FromDate { get; set; }
            public DateTime ToDate { get; set; }
            public DateTime DateCreated { get; set; }
            public bool IsActive { get; set; }
            public bool Updated { get; set; }
            public Guid Guid { get; set; }
        }

        public int RateRuleID { get; set; }
        public int VenueID { get; set; }
        public int ChannelID { get; set; }
        public int ProductTypeID { get; set; }
        public int PublicRateID { get; set; }
        public int CompanyRateID { get; set; }
        public SdlDB.RateRuleType Type { get; set; }
        public string OffsetType { get; set; }
        public int Value { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public bool IsActive { get; set; }
        public bool Updated { get; set; }
        public Guid Guid { get; set; }
    }
}
