namespace StockDisplaySequences
{
    /// <summary>A product's place among its category's (and sub-category's) products on a terminal.</summary>
    public class ProductSequence
    {
        public int PosTerminalID;
        public int CategoryID;
        public int SubCategoryID;
        public int ProductID;
        public int Sequence;
    }
}
