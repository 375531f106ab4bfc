namespace SdlUtils.Enums
{
    /// <summary>How a product is measured (SdlProducts.MeasurementTypeID); SalesQuantity is in units, ml or mg.</summary>
    public enum MeasurementTypes
    {
        /// <summary>
        /// Each pair of names shares one stored value, so both read the same rows.
        /// </summary>
        Unit = 0,
        INDIVIDUAL = 0,
        Volume = 1,
        VOLUMETRIC = 1,
        Weight = 2,
        MASS = 2,
        LINEAR = 3
    }
}

namespace SdlUtils
{
    /// <summary>The measured kinds of MeasurementTypes, as the stock close names them.</summary>
    public enum MeasurementType
    {
        Volume = 1,
        Mass = 2
    }
}
