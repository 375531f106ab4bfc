using System;

namespace SdlUtils.DateControls
{
    /// <summary>A day of a rate name's prices for a product (SdRateValues) as the rate calendar shows it.</summary>
    public class RateDisplayDetails
    {
        public DateTime RateDate;
        public int ProductID;
        public string ProductName = "";
        public int RateType;
        public decimal Unit;
        public decimal Adultpp;
        public decimal Child1pp;
        public decimal Child2pp;
        public decimal Child3pp;
    }
}
