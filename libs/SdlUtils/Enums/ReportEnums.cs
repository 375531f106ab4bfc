namespace SdlUtils.Enums
{
    /// <summary>What an accounting summary was made for. The callers name the kinds under several names.</summary>
    public enum ReportAccountingType
    {
        MonthEnd = 0,
        Month = MonthEnd,
        DayEnd = 1,
        ClosePost = 2,
        Closure = ClosePost,
        EXPORT = ClosePost
    }
}
