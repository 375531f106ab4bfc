namespace SdlUtils.Structs
{
    /// <summary>Whether a recipe's new selling price went into the rate table, and why not.</summary>
    public struct RecipeCostingsResult
    {
        public int RecipeID;
        public bool Updated;
        public string Message;
    }
}
