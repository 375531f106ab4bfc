namespace SdlUtils.Structs
{
    /// <summary>A product, category, sub-category or smaller unit that is no longer active, as the restore list shows it.</summary>
    public class DeletedProductsList
    {
        public int ID;
        public string Kind = "";
        public string Name = "";
        public string Description = "";
        public string CategoryName = "";
    }
}
