using System;
using System.Collections.Generic;
using System.Linq;
using SdlUtils.Structs;

namespace SdlUtils
{
    /// <summary>
    /// Recipes issued: each recipe's ingredients (SdRecipeProducts, their units as the stock on hand keeps them) are
    /// issued from the recipe's storage area, for its quantity.
    /// </summary>
    public class IssueStockRecipe
    {
        /// <summary>A recipe that may be issued: its category, its ingredients and what one of it costs now.</summary>
        public class StockIssueRecipeDetails
        {
            public int ProductID;
            public string Name = "";
            public string CategoryName = "";
            public List<string> Ingredients = new List<string>();
            public decimal CostPrice;
        }

        /// <summary>The active recipes that have ingredients (SdRecipeProducts), by name.</summary>
        public static List<StockIssueRecipeDetails> GetRecipesToIssue()
        {
            List<StockIssueRecipeDetails> lRecipes = new List<StockIssueRecipeDetails>();
            foreach (SdhProduct lRecipe in SdlCache.Products.Where(P => P.IsActive && P.IsRecipe).OrderBy(P => P.Name))
            {
                StockIssueRecipeDetails lDetails = new StockIssueRecipeDetails() { ProductID = lRecipe.ProductID, Name = lRecipe.Name };
                SdhProductType lType = SdlCache.GetProductType(lRecipe.ProductTypeID);
                lDetails.CategoryName = lType == null ? "" : lType.Name;
                foreach (RecipeProductDetails lIngredient in Recipes.Load(lRecipe.ProductID, DateTime.Today).Products)
                {
                    SdhProduct lProduct = SdlCache.GetProduct(lIngredient.ProductId);
                    decimal lUnits = GoodsOnHand.GetDbBalanceAsUnits(lProduct, lIngredient.Units);
                    lDetails.Ingredients.Add(lUnits.ToString("0.####") + " x " + (lProduct == null ? "" : lProduct.Name));
                    lDetails.CostPrice += SdhProduct.GetProductCurrentCostPrice(lProduct, lUnits, -1);
                }
                if (lDetails.Ingredients.Count > 0)
                {
                    lRecipes.Add(lDetails);
                }
            }
            return lRecipes;
        }

        /// <summary>
        /// Issues the ingredients of the recipes of the list's Stock (ProductID a recipe, Quantity how many) to pUserID;
        /// false where an ingredient lacks stock (nothing is issued then) or nothing was issued.
        /// </summary>
        public static bool StockIssue(int pUserID, IssueStock.StockIssueListData pIssueStockDetails, int pActiveUserID, string pReason)
        {
            List<KeyValuePair<int, List<IssueStock.StockIssueValidate>>> lRecipes = new List<KeyValuePair<int, List<IssueStock.StockIssueValidate>>>();
            foreach (IssueStock.StockIssueValidate lRecipe in pIssueStockDetails == null ? new List<IssueStock.StockIssueValidate>() : pIssueStockDetails.Stock)
            {
                lRecipes.Add(new KeyValuePair<int, List<IssueStock.StockIssueValidate>>(lRecipe.ProductID, Recipes.Load(lRecipe.ProductID, DateTime.Today).Products
                    .Select(P => new IssueStock.StockIssueValidate() { ProductID = P.ProductId, StorageAreaID = lRecipe.StorageAreaID, Quantity = GoodsOnHand.GetDbBalanceAsUnits(SdlCache.GetProduct(P.ProductId), P.Units * lRecipe.Quantity) }).ToList()));
            }
            if (IssueStock.ValidateIssueProductsList(lRecipes.SelectMany(R => R.Value).ToList()).NoStock.Count > 0)
            {
                return false;
            }
            bool lIssued = false;
            foreach (KeyValuePair<int, List<IssueStock.StockIssueValidate>> lRecipe in lRecipes)
            {
                lIssued = IssueStock.StockIssue(pUserID, lRecipe.Value, pActiveUserID, pReason, true, lRecipe.Key) || lIssued;
            }
            return lIssued;
        }
    }
}
