namespace SdlUtils
{
    /// <summary>A choice of the venue's first free contact text (SdlContactText1s; SdContacts.ContactText1ID), captioned by SdVenue.ContactText1.</summary>
    public class SdlContactText1
    {
        public int ContactText1ID;
        public string Name = "";
    }
}
