namespace SdlUtils.Enums
{
    /// <summary>How a levy's amount is worked out (SdlLevies.AmountType): a percentage of the line, or a fixed amount a unit.</summary>
    public enum LevyAmountTypes
    {
        Percentage = 0,
        FixedAmount = 1
    }
}
