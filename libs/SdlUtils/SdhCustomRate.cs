/*
 * Loads, tests and stores one row of SdCustomRates. The ID constructor fills the fields from the
 * row, Applies checks a product and a day against them, and Save checks the prices and dates
 * before it updates the row of CustomRateID or inserts a new one. Both paths bind the description,
 * prices and dates through addParameters, while ProductID and RateType are written into the SQL
 * text.
 */
using System;
using System.Data;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using SBase;

namespace SdlUtils
{
    /// <summary>
    /// A custom rate (SdCustomRates): prices agreed for a product (any product where none is named) from DateFrom to
    /// DateTo, per unit or per person (RateType, as RateTypeConsts), that take the place of the rate table's.
    /// </summary>
    public partial class SdhCustomRate
    {
        /// <summary>
        /// -1 marks a rate not yet stored: Save inserts while this is 0 or below and updates
        /// otherwise.
        /// </summary>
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
            // A NULL ProductID loads as -1, which Applies reads as every product.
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

        /// <summary>True where the rate prices the product on the day.</summary>
        public bool Applies(int pProductID, DateTime pDate)
        {
            // Only the date parts are compared and both ends count, so a rate running from day 1
            // to day 3 applies at any hour of day 3.
            return (ProductID <= 0 || ProductID == pProductID) && pDate.Date >= DateFrom.Date && pDate.Date <= DateTo.Date;
        }

        /// <summary>Stores the rate (a new one gets its ID); false where its dates run backwards or a price is below 0.</summary>
        public bool Save()
        {
            // Equal DateFrom and DateTo pass, so a one-day rate saves. A negative price anywhere
            // stops the save before the database is touched.
            if (DateTo.Date < DateFrom.Date || Unit < 0 || Adultpp < 0 || Child1pp < 0 || Child2pp < 0 || Child3pp < 0)
            {
                return false;
            }
            try
            {
                string lValues = "Description = @Description, ProductID = " + SdlBase.SdlDB.SQLSetIdStr(ProductID) + ", RateType = " + RateType + ", Unit = @Unit, Adultpp = @Adultpp, " +
                                 "Child1pp = @Child1pp, Child2pp = @Child2pp, Child3pp = @Child3pp, DateFrom = @DateFrom, DateTo = @DateTo";
                if (CustomRateID > 0)
                {
                    using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
                    {
                        // The null second argument is passed as it stands; the parameters are
                        // bound by addParameters on the next line.
                        lDb.CreateCommand("UPDATE SdCustomRates SET " + lValues + " WHERE CustomRateID = " + CustomRateID, null);
                        addParameters(lDb);
                        // Success needs exactly one changed row. An ID whose row is gone returns
                        // false, and no insert is tried in its place.
                        return lDb.ExecuteNonQuery() == 1;
                    }
                }
                // InsertIdentity gets addParameters as its binding step, so the insert binds the
                // same named parameters as the update.
                CustomRateID = PosDb.InsertIdentity("INSERT INTO SdCustomRates (Description, ProductID, RateType, Unit, Adultpp, Child1pp, Child2pp, Child3pp, DateFrom, DateTo) VALUES (@Description, " +
                                                    SdlBase.SdlDB.SQLSetIdStr(ProductID) + ", " + RateType + ", @Unit, @Adultpp, @Child1pp, @Child2pp, @Child3pp, @DateFrom, @DateTo)", addParameters);
                return CustomRateID > 0;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.EXCEPTION);
                // The error is logged and then thrown again, wrapped, so callers get an exception
                // here rather than false.
                throw new Exception("Could not save the custom rate", ex);
            }
        }

        /// <summary>
        /// Both statements use these names, so a column added to one statement must also be bound
        /// here.
        /// </summary>
        private void addParameters(IDatabase pDb)
        {
            pDb.AddParameter("@Description", DbType.String, Description ?? "", ParameterDirection.Input);
            pDb.AddParameter("@Unit", DbType.Decimal, Unit, ParameterDirection.Input);
            pDb.AddParameter("@Adultpp", DbType.Decimal, Adultpp, ParameterDirection.Input);
            pDb.AddParameter("@Child1pp", DbType.Decimal, Child1pp, ParameterDirection.Input);
            pDb.AddParameter("@Child2pp", DbType.Decimal, Child2pp, ParameterDirection.Input);
            pDb.AddParameter("@Child3pp", DbType.Decimal, Child3pp, ParameterDirection.Input);
            // The dates are stored without their time, which matches the day-level comparison in
            // Applies.
            pDb.AddParameter("@DateFrom", DbType.DateTime, DateFrom.Date, ParameterDirection.Input);
            pDb.AddParameter("@DateTo", DbType.DateTime, DateTo.Date, ParameterDirection.Input);
        }
    }
}
