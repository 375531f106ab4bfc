using System;
using System.Data;

namespace SdlUtils
{
    /// <summary>Prices agreed for one reservation that take the place of its rate's (SdCustomRates): a price a unit, or a price a person.</summary>
    public class SdhCustomRate
    {
        public int CustomRateID = -1;
        public int ReservationID = -1;
        public int RateNameID = -1;
        public int ProductID = -1;
        public int RateType;
        public decimal Unit;
        public decimal Adultpp;
        public decimal Child1pp;
        public decimal Child2pp;
        public decimal Child3pp;
        public string Description = "";
        public DateTime DateCreated;

        public SdhCustomRate()
        {
        }

        /// <summary>The custom rate of the ID as stored (a new one, ID -1, where there is none).</summary>
        public SdhCustomRate(int pCustomRateID)
        {
            DataTable lTable = SdlData.GetTable("SELECT * FROM SdCustomRates WITH (NOLOCK) WHERE CustomRateID = " + pCustomRateID);
            if (lTable.Rows.Count == 0)
            {
                return;
            }
            DataRow lRow = lTable.Rows[0];
            CustomRateID = pCustomRateID;
            ReservationID = SdlData.GetInt(lRow, "ReservationID");
            RateNameID = SdlData.GetInt(lRow, "RateNameID");
            ProductID = SdlData.GetInt(lRow, "ProductID");
            RateType = SdlData.GetInt(lRow, "RateType");
            Unit = SdlData.GetDecimal(lRow, "Unit");
            Adultpp = SdlData.GetDecimal(lRow, "Adultpp");
            Child1pp = SdlData.GetDecimal(lRow, "Child1pp");
            Child2pp = SdlData.GetDecimal(lRow, "Child2pp");
            Child3pp = SdlData.GetDecimal(lRow, "Child3pp");
            Description = SdlData.GetString(lRow, "Description");
            DateCreated = SdlData.GetDate(lRow, "DateCreated");
        }
    }
}
