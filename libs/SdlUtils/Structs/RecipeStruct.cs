using System.Collections.Generic;

namespace SdlUtils.Structs
{
    /// <summary>A recipe: the product it makes (RecipeID, a product ID) and the ingredients one unit of it uses.</summary>
    public struct RecipeStruct
    {
        public int RecipeID;
        public List<RecipeProductDetails> Products;
    }
}
