namespace SdlUtils.Structs
{
    /// <summary>A row of a lookup table as the generic table set-up screen shows it: its ID, name and whether it is active.</summary>
    public class TableSetup
    {
        public int ID;
        public string Name = "";
        public bool IsActive = true;
    }
}
