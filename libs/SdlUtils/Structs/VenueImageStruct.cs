namespace SdlUtils.Structs
{
    /// <summary>An image of the venue as the website shows it: the picture as base-64 PNG text.</summary>
    public struct VenueImageStruct
    {
        public int ImageID;
        public string FileData;
        public string Caption;
        public bool IsMain;
        public bool IsGalleryImage;
    }
}
