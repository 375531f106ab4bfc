namespace SdlUtils.Enums
{
    /// <summary>How a folio's lines are laid out: each line, lines of one product and price packed together, or a sum a category.</summary>
    public enum TransactionViewConsts
    {
        Detail = 0,
        Packed = 1,
        Summary = 2
    }
}
