using System;
using System.Drawing;

namespace SPMS2CRS
{
    /// <summary>Images on the hub.</summary>
    [Serializable]
    public partial class SdlImage
    {
        /// <summary>
        /// An image with where it belongs: a gallery image of a venue (TagID its ID, Tag2ID its Booking.com tag), or the image
        /// column ImageFieldName of the row of TableName whose TagFieldName is TagID.
        /// </summary>
        [Serializable]
        public struct ImageStruct
        {
            public Bitmap Image;
            public int VenueID;
            public int ChannelID;
            public string TableName;
            public string ImageFieldName;
            public int TagID;
            public string TagFieldName;
            public int Tag2ID;
            public string Tag2FieldName;
            public bool IsMain;
            public string IsMainFieldName;
            public string Amenity;
            public string Caption;
        }
    }
}
