namespace SdlUtils.Structs
{
    /// <summary>A measure that a product's master unit may hold: its name and content (units, ml or mg).</summary>
    public class Measurements
    {
        public int MeasurementID;
        public string Name = "";
        public decimal Amount;
    }
}
