using System;
using System.Globalization;

namespace SBase
{
    public static partial class Utils
    {
        #region SQL helpers (point of sale)

        /// <summary>A text value written into SQL: quoted with its quotes doubled, or NULL for an empty value where pNullIfEmpty.</summary>
        public static string SQLString(string pValue, bool pNullIfEmpty)
        {
            if (String.IsNullOrEmpty(pValue))
            {
                return pNullIfEmpty ? "NULL" : "''";
            }
            return "'" + pValue.Replace("'", "''") + "'";
        }

        /// <summary>An ID written into SQL: NULL where there is none.</summary>
        public static string SQLSetIdParm(int pID)
        {
            return SQLSetIdStr(pID);
        }

        /// <summary>True where the WHERE clause (with its keyword) selects at least one row of the table.</summary>
        public static bool RowsExist(string pTable, string pField, string pWhere)
        {
            return CountRows(pTable, pWhere) > 0;
        }

        #endregion
    }
}
