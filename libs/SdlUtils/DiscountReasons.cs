namespace SdlUtils
{
    /// <summary>A reason a discount is given (SdlDiscountReasons).</summary>
    public class DiscountReasons
    {
        public int DiscountReasonID;
        public string DiscountReason = "";
        public bool IsActive;
    }
}
