namespace SdlUtils.Enums
{
    /// <summary>What the venue's automatic transactions (SdVenue.AutomateTransactions) did for a reservation.</summary>
    public enum AutomateTransConsts
    {
        NotAutomated = 0,
        Charged = 1,
        NothingToCharge = 2
    }
}
