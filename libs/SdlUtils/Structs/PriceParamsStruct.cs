using System;

namespace SdlUtils.Structs
{
    /// <summary>What a price is asked for: a product under a rate name (or a custom rate) on a day, for its guests.</summary>
    public struct PriceParamsStruct
    {
        public string ActiveTerminalID;
        public int RateNameID;
        public int ProductID;
        public DateTime EffectiveDate;
        public short Adults;
        public short Child1;
        public short Child2;
        public short Child3;
        public int ReservationID;
        public int CustomRateID;
        public bool IsFromCasualSaleWizard;
    }
}
