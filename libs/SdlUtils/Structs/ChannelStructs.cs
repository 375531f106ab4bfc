namespace SdlUtils.Structs
{
    /// <summary>The answer of an action: whether it worked, with a message (and caption) for the user.</summary>
    public struct ResponseStruct
    {
        public int ID;
        public bool Result;
        public string MessageText;
        public string CaptionText;
    }

    /// <summary>An item of a selection list: an ID and its text.</summary>
    public struct ComboStruct
    {
        public int ID;
        public string Text;
    }

    /// <summary>A rate slot of a channel: the venue's rate (PublictRateID) and what the public rate includes.</summary>
    public struct RatesSetup
    {
        public string RateName;
        public int PublictRateID;
        public string IncludedPriceText;
    }

    /// <summary>The four images of a room type on a channel.</summary>
    public struct RoomTypeImageStruct
    {
        public int ProductTypeID;
        public SdlImage Image1;
        public SdlImage Image2;
        public SdlImage Image3;
        public SdlImage Image4;
    }

    /// <summary>The channel settings that the venue edits on the channel list screen.</summary>
    public struct UploadVenueChannelModel
    {
        public int ChannelID;
        public bool CommDeducted;
        public bool SaveComms;
        public double CommPerc;
        public int CurrencyNumber;
        public bool SMSGuest;
        public bool SMSVenue;
        public bool EmailGuest;
        public bool EmailVenue;
        public string Emails;
        public string MobileNo;
    }
}
