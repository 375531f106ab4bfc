using System;
using System.Globalization;

namespace SBase
{
    public static partial class Utils
    {
        #region SQL values read (reports)

        /// <summary>An ID read from a query's field: -1 where it is NULL.</summary>
        public static int SQLObjectGetId(this object pValue)
        {
            return isNull(pValue) ? -1 : Convert.ToInt32(pValue, CultureInfo.InvariantCulture);
        }

        /// <summary>A text read from a query's field: "" where it is NULL, trailing blanks dropped.</summary>
        public static string SQLObjectGetString(this object pValue)
        {
            return isNull(pValue) ? "" : Convert.ToString(pValue, CultureInfo.InvariantCulture).TrimEnd();
        }

        /// <summary>An amount read from a query's field: 0 where it is NULL.</summary>
        public static decimal SQLObjectGetDecimal(this object pValue)
        {
            return isNull(pValue) ? 0 : Convert.ToDecimal(pValue, CultureInfo.InvariantCulture);
        }

        /// <summary>A date read from a query's field: SQL Server's least date (SqlDateTime.MinValue, which the reports test for) where it is NULL.</summary>
        public static DateTime SQLObjectGetDateTime(this object pValue)
        {
            return isNull(pValue) ? System.Data.SqlTypes.SqlDateTime.MinValue.Value : Convert.ToDateTime(pValue, CultureInfo.InvariantCulture);
        }

        /// <summary>A flag read from a query's field (bit, number or text): false where it is NULL.</summary>
        public static bool SQLGetObjectBoolean(this object pValue)
        {
            if (isNull(pValue))
            {
                return false;
            }
            string lText = pValue as string;
            if (lText != null)
            {
                lText = lText.Trim();
                return lText == "1" || lText.Equals("true", StringComparison.OrdinalIgnoreCase);
            }
            return Convert.ToBoolean(pValue, CultureInfo.InvariantCulture);
        }

        private static bool isNull(object pValue)
        {
            return pValue == null || pValue == DBNull.Value;
        }

        #endregion
    }
}
