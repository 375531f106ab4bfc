namespace SdlUtils.Enums
{
    /// <summary>Which transactions a detailed month-end report shows (as ReportingFilter, which the report reads).</summary>
    public enum MonthEndFilter
    {
        All = ReportingFilter.All,
        SalesCharges = ReportingFilter.SalesCharges,
        Levies = ReportingFilter.Levies,
        Expenses = ReportingFilter.Expenses,
        Payments = ReportingFilter.Payments,
        Corrections = ReportingFilter.Corrections
    }
}
