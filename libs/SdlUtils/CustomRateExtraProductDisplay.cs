namespace SdlUtils
{
    /// <summary>A product that a custom rate's stay includes (an extra such as breakfast priced by the same agreement), as the calendar shows it.</summary>
    public class CustomRateExtraProductDisplay
    {
        public int CustomRateID;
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
