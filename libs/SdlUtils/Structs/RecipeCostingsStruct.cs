using System;

namespace SdlUtils.Structs
{
    /// <summary>
    /// What a recipe costs and sells for under a rate name on a day, with its gross profit; NewSellingPrice is the price
    /// the rate table is to take from EffectiveDate.
    /// </summary>
    public struct RecipeCostingsStruct
    {
        public int RecipeID;
        public string Name;
        public int RateNameID;
        public DateTime EffectiveDate;
        public decimal CostPrice;
        public decimal SellingPrice;
        public decimal GrossProfit;
        public decimal GPPercentage;
        public decimal NewSellingPrice;
    }
}
