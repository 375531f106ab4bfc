namespace StockDisplaySequences
{
    /// <summary>A sub-category's place among its category's sub-categories on a terminal.</summary>
    public class SubCategorySequence
    {
        public int PosTerminalID;
        public int CategoryID;
        public int SubCategoryID;
        public int Sequence;
    }
}
