namespace SdlUtils.Structs
{
    /// <summary>
    /// Where an accounting package (AccountingSystem) analyses a revenue centre's takings: the option of one of its analysis
    /// (tracking) categories, e.g. category "Department", option "Bar" (SdlAnalysisMappings).
    /// </summary>
    public class AnalysisCategory
    {
        public int AccountingSystem;
        public int POSRevenueID;
        public string RevenueCentre = "";
        public string Category = "";
        public string Option = "";
    }
}
