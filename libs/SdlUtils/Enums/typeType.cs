namespace SdlUtils.Enums
{
    /// <summary>The kinds of product type (category) that a set-up list offers.</summary>
    public enum typeType
    {
        Accommodation = 0,
        NonAccommodation = 1,
        All = 2
    }
}
