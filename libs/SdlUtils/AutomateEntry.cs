namespace SdlUtils
{
    /// <summary>A document that goes to the guests of each reservation some days from arrival (negative: before it; SdAutomateEntries).</summary>
    public class AutomateEntry
    {
        public int EntryID = -1;
        public string Description = "";
        public int HTMLDocID = -1;
        public int DaysFromArrival;
        public bool IsActive = true;
    }
}
