/*
 * Carries one venue's settings on one channel as plain properties with no logic. These cover
 * commission as a percentage and as two amounts, a deposit percentage, and four numbered rate
 * slots plus the open-ended Rates list. They also hold notice flags with their targets, and the
 * currency. The nested SaveCommsStruct and ChannelManagerRateInfo belong to the same partial
 * class.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace SPMS2CRS
{
    /// <summary>The settings of one venue on one channel: commission, currency, linked rates, notifications.</summary>
    [Serializable]
    public partial class SdlVenueChannel
    {
        public bool SaveComms { get; set; }
        public bool AcceptedContract { get; set; }
        public string FacebookPageID { get; set; }
        public int RateNameID { get; set; }
        public int VenueID { get; set; }
        public int ChannelID { get; set; }
        public int IntegratorID { get; set; }
        /// <summary>
        /// The percentages are float and the amounts are decimal; C# has no implicit conversion
        /// between the two, so computing a commission needs a cast.
        /// </summary>
        public float CommissionPerc { get; set; }
        public decimal CommAmount { get; set; }
        public decimal CommMonthly { get; set; }
        public float DepositPerc { get; set; }
        public string RateName { get; set; }
        public string IncludedPriceText { get; set; }
        public bool SpecialsApply { get; set; }
        public bool SpecialsApply2 { get; set; }
        public bool SpecialsApply3 { get; set; }
        public bool SpecialsApply4 { get; set; }
        public string RateName2 { get; set; }
        public string IncludedPriceText2 { get; set; }
        public int RateNameID2 { get; set; }
        public string RateName3 { get; set; }
        public string IncludedPriceText3 { get; set; }
        public int RateNameID3 { get; set; }
        public string RateName4 { get; set; }
        public string IncludedPriceText4 { get; set; }
        public int RateNameID4 { get; set; }
        public List<VenueChannelRatesStruct> Rates { get; set; }
        public bool SMSVenue { get; set; }
        public bool SMSGuest { get; set; }
        public bool EmailVenue { get; set; }
        public bool EmailGuest { get; set; }
        public string MobileNo { get; set; }
        public string Emails { get; set; }
        /// <summary>
        /// Nothing here keeps the symbol in step with the number; ApplyExchangeRate finds a symbol
        /// from its number in SdlCache.CurrencyCodes.
        /// </summary>
        public string CurrencySymbol { get; set; }
        public int CurrencyNumber { get; set; }
    }
}
