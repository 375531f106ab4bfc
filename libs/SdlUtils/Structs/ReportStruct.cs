namespace SdlUtils.Structs
{
    /// <summary>A report as a user keeps it among their favourites (the report's number in the reports list, its name and heading).</summary>
    public struct ReportStruct
    {
        public int ReportID;
        public string Name;
        public string Header;
    }
}
