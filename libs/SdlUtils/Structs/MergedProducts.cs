namespace SdlUtils.Structs
{
    /// <summary>A product offered for merging into another (a room where accommodation is merged).</summary>
    public struct MergedProducts
    {
        public int ProductID;
        public string Name;
    }
}
