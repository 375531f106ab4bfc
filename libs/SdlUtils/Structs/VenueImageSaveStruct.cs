namespace SdlUtils.Structs
{
    /// <summary>An image uploaded from the website settings (a new one where ImageID is not set): the picture as base-64 text.</summary>
    public struct VenueImageSaveStruct
    {
        public int ImageID;
        public string FileData;
        public string Caption;
        public bool IsMain;
        public bool IsGalleryImage;
    }
}
