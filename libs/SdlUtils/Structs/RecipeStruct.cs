using System.Collections.Generic;

namespace SdlUtils.Structs
{
    /// <summary>A recipe: the product it makes (RecipeID is that product's ID) and the ingredients one unit uses.</summary>
    public struct RecipeStruct
    {
        public int RecipeID;
        public string Name;
        public List<RecipeProductDetails> Products;
    }
}
