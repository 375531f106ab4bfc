using System;
using System.Data;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace SdlUtils
{
    /// <summary>Reading helpers of the business layer: a table read whole, and a row's columns read by name.</summary>
    public static partial class SdlData
    {
        /// <summary>The rows that a query gives.</summary>
        public static DataTable GetTable(string pSQL)
        {
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                lDb.CreateCommand(pSQL, null);
                DataTable lTable = new DataTable();
                lDb.CreateAdapter().Fill(lTable);
                return lTable;
            }
        }

        /// <summary>A column of a row, DBNull where the row's table has no such column.</summary>
        public static object Column(DataRow pRow, string pColumn)
        {
            // Checking first avoids the exception DataRow throws for an unknown column, so each
            // getter gives its default for it instead.
            return pRow.Table.Columns.Contains(pColumn) ? pRow[pColumn] : DBNull.Value;
        }

        public static int GetInt(DataRow pRow, string pColumn)
        {
            object lValue = Column(pRow, pColumn);
            // A fractional value is rounded to even by Convert: 2.5 gives 2.
            return lValue == DBNull.Value ? 0 : Convert.ToInt32(lValue);
        }

        public static decimal GetDecimal(DataRow pRow, string pColumn)
        {
            object lValue = Column(pRow, pColumn);
            return lValue == DBNull.Value ? 0 : Convert.ToDecimal(lValue);
        }

        public static bool GetBool(DataRow pRow, string pColumn)
        {
            object lValue = Column(pRow, pColumn);
            return lValue != DBNull.Value && Convert.ToBoolean(lValue);
        }

        public static string GetString(DataRow pRow, string pColumn)
        {
            object lValue = Column(pRow, pColumn);
            // Trailing spaces are dropped, as from fixed-width columns, so "AB   " gives "AB";
            // leading spaces stay.
            return lValue == DBNull.Value ? "" : Convert.ToString(lValue).TrimEnd();
        }

        public static DateTime GetDate(DataRow pRow, string pColumn)
        {
            object lValue = Column(pRow, pColumn);
            // DateTime.MinValue stands for no date.
            return lValue == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(lValue);
        }

        /// <summary>The name of a transaction row's item: its product, levy, expense type or payment type.</summary>
        public static string ItemName(DataRow pRow)
        {
            int lPaymentTypeID = GetInt(pRow, "PaymentTypeID");
            int lExpenseTypeID = GetInt(pRow, "ExpenseTypeID");
            int lLevyID = GetInt(pRow, "LevyID");
            // Precedence is payment type, then expense type, then levy, then product. An ID of 0
            // or a missing column counts as absent, so a row with PaymentTypeID 3 and LevyID 5
            // shows the payment type.
            return lPaymentTypeID > 0 ? SdlCache.GetPaymentTypeDescription(lPaymentTypeID) : lExpenseTypeID > 0 ? SdlCache.GetExpenseTypeDescription(lExpenseTypeID) :
                   lLevyID > 0 ? SdlCache.GetLevyName(lLevyID) : SdhProducts.GetProductName(GetInt(pRow, "ProductID"));
        }
    }
}
