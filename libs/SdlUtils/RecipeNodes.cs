using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SdlUtils
{
    /// <summary>The recipe screen's tree: the recipes, each with the ingredients one unit of it uses.</summary>
    public class RecipeNodes
    {
        /// <summary>A recipe (ParentID -1, ID its product) or an ingredient under one (ID its product, Units of it a recipe uses).</summary>
        public class RecipeNode
        {
            public int ID;
            public int ParentID = -1;
            public string Text = "";
            public decimal Units;
        }

        /// <summary>The active products that are recipes, by name, each followed by its ingredients (SdRecipeProducts) by name.</summary>
        public static List<RecipeNode> GetRecipeTreeView()
        {
            List<RecipeNode> lNodes = new List<RecipeNode>();
            foreach (SdhProduct lRecipe in SdlCache.Products.Where(P => P.IsRecipe && P.IsActive).OrderBy(P => P.Name))
            {
                lNodes.Add(new RecipeNode() { ID = lRecipe.ProductID, Text = lRecipe.Name });
                lNodes.AddRange(Recipes.Load(lRecipe.ProductID, DateTime.Today).Products.Select(I => new RecipeNode()
                {
                    ID = I.ProductId, ParentID = lRecipe.ProductID, Units = I.Units,
                    Text = SdhProducts.GetProductName(I.ProductId) + " (" + I.Units.ToString("0.####", CultureInfo.InvariantCulture) + " x " + SdlCache.GetProductMeasurementString(I.ProductId) + ")"
                }).OrderBy(N => N.Text));
            }
            return lNodes;
        }
    }
}
