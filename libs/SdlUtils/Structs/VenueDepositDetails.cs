namespace SdlUtils.Structs
{
    /// <summary>The venue's deposit terms shown when a deposit is asked for (SdVenue).</summary>
    public class VenueDepositDetails
    {
        public bool SecurityDeposit;
        public decimal SecurityDepositAmount;
        public bool PayBeforeStay;
        public string CancellationPolicy = "";
        public string CurrencySymbol = "";
    }
}
