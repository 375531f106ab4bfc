namespace SdlUtils.Enums
{
    /// <summary>The kinds of product type that the day-end's stock check names: a department sells inventoried (stock) products.</summary>
    public enum ProductTypeType
    {
        Department = ProductTypeTypes.Inventoried
    }
}
