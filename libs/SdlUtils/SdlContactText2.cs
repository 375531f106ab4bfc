namespace SdlUtils
{
    /// <summary>A choice of the venue's second free contact text (SdlContactText2s; SdContacts.ContactText2ID), captioned by SdVenue.ContactText2.</summary>
    public class SdlContactText2
    {
        public int ContactText2ID;
        public string Name = "";
    }
}
