namespace SdlUtils.Structs
{
    /// <summary>A product that a recipe may use, as the recipe screen lists it: its category, measure and average cost a master unit.</summary>
    public struct RecipeProdListStruct
    {
        public int ProductID;
        public string Name;
        public string CategoryName;
        public string Measurement;
        public decimal CostPrice;
    }
}
