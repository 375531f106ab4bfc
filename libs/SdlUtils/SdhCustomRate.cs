using System;
using System.Data;

namespace SdlUtils
{
    /// <summary>
    /// A custom rate (SdCustomRates): prices agreed for a product (any product where none is named) from DateFrom to
    /// DateTo, per unit or per person (RateType, as RateTypeConsts), that take the place of the rate table's.
    /// </summary>
    public partial class SdhCustomRate
    {
        public int CustomRateID = -1;
        public string Description = "";
        public int ProductID = -1;
        public int RateType;
        public decimal Unit;
        public decimal Adultpp;
        public decimal Child1pp;
        public decimal Child2pp;
        public decimal Child3pp;
        public DateTime DateFrom;
        public DateTime DateTo;

        public SdhCustomRate()
        {
        }

        /// <summary>The custom rate of the ID (CustomRateID stays -1 where there is none).</summary>
        public SdhCustomRate(int pCustomRateID)
        {
            DataTable lTable = SdlData.GetTable("SELECT * FROM SdCustomRates WITH (NOLOCK) WHERE CustomRateID = " + pCustomRateID);
            if (lTable.Rows.Count == 0)
            {
                return;
            }
            DataRow lRow = lTable.Rows[0];
            CustomRateID = pCustomRateID;
            Description = SdlData.GetString(lRow, "Description");
            ProductID = SdlData.Column(lRow, "ProductID") == DBNull.Value ? -1 : SdlData.GetInt(lRow, "ProductID");
            RateType = SdlData.GetInt(lRow, "RateType");
            Unit = SdlData.GetDecimal(lRow, "Unit");
            Adultpp = SdlData.GetDecimal(lRow, "Adultpp");
            Child1pp = SdlData.GetDecimal(lRow, "Child1pp");
            Child2pp = SdlData.GetDecimal(lRow, "Child2pp");
            Child3pp = SdlData.GetDecimal(lRow, "Child3pp");
            DateFrom = SdlData.GetDate(lRow, "DateFrom");
            DateTo = SdlData.GetDate(lRow, "DateTo");
        }
    }
}
