namespace StockDisplaySequences
{
    /// <summary>A category's place on a terminal's category buttons.</summary>
    public class CategorySequence
    {
        public int PosTerminalID;
        public int CategoryID;
        public int Sequence;
    }
}
