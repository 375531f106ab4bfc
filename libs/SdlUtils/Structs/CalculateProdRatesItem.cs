using System;

namespace SdlUtils.Structs
{
    /// <summary>
    /// A product's prices as the rate calculator worked them out for every day from StartDate to EndDate: the unit
    /// price, and the per-person prices where the rate is charged per person (RateType).
    /// </summary>
    public class CalculateProdRatesItem
    {
        public int ProductID = -1;
        public int ProductTypeID = -1;
        public int RateType;
        public DateTime StartDate;
        public DateTime EndDate;
        public decimal Unit;
        public decimal Adultpp;
        public decimal Child1pp;
        public decimal Child2pp;
        public decimal Child3pp;
    }
}
