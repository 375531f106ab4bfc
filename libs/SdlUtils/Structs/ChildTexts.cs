namespace SdlUtils.Structs
{
    /// <summary>The venue's captions of its three ages of children (SdVenue.Child1Text … Child3Text).</summary>
    public class ChildTexts
    {
        public string Child1Text = "";
        public string Child2Text = "";
        public string Child3Text = "";
    }
}
