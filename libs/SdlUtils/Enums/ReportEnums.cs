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

namespace SdlUtils.Enums
{
    /// <summary>The sheets of the reservation analysis.</summary>
    public enum SuReservationAnalysisReportType
    {
        ReservationAnalysisBookedBy,
        ReservationAnalysisBusinessSource,
        ReservationAnalysisNationality
    }
}

namespace SdlUtils.Enums
{
    /// <summary>Kinds of reservation the reports single out (SdlReservationTypes.ReservationTypeID).</summary>
    public enum ReservationTypes
    {
        Complimentary = 1
    }

    /// <summary>Product types of the kitchen: a preparation area is kept as a product type of kind Dummy.</summary>
    public enum Kitchen_Types
    {
        PreparationArea = ProductTypeTypes.Dummy
    }
}

namespace SdlUtils.Enums
{
    /// <summary>Which reversed transactions a day-end lists: all, or those of charges, levies or expenses.</summary>
    public enum ReversalTypes
    {
        None,
        ProductsCharges,
        Levies,
        Expenses
    }
}
