using System;
using System.Globalization;

namespace SBase
{
    public static partial class Utils
    {
        #region Meal categories

        /// <summary>The meal of a POS sale (SdTransactions.MealCategoryTimeID).</summary>
        public enum MealCategoryTimeEnum
        {
            /// <summary>
            /// 0: the sale has no meal.
            /// </summary>
            None = 0,
            Breakfast = 1,
            Lunch = 2,
            Dinner = 3
        }

        #endregion

        #region SQL values read and written

        /// <summary>An ID or count read from a query's field: 0 where it is NULL.</summary>
        public static int SQLGetObjectZeroId(object pValue)
        {
            // Invariant culture, so text such as "12" parses the same under any regional setting.
            return isNull(pValue) ? 0 : Convert.ToInt32(pValue, CultureInfo.InvariantCulture);
        }

        /// <summary>A number read from a query's field: 0 where it is NULL.</summary>
        public static double SQLGetDouble(object pValue)
        {
            return isNull(pValue) ? 0 : Convert.ToDouble(pValue, CultureInfo.InvariantCulture);
        }

        /// <summary>An ID written into SQL: NULL where there is none.</summary>
        public static string SQLSetIdStr(int pID)
        {
            // 0 and negative IDs both write NULL.
            return pID > 0 ? pID.ToString(CultureInfo.InvariantCulture) : "NULL";
        }

        /// <summary>A text written into SQL as a quoted literal.</summary>
        public static string SQLString(this string pValue)
        {
            return SQLString(pValue, false);
        }

        /// <summary>The last moment of the day (23:59:59.997, as SQL Server's datetime keeps it).</summary>
        public static DateTime ToEndOfDay(this DateTime pDate)
        {
            // Minus 3 ms, not 1: SQL Server's datetime keeps steps of about 3 ms, so 23:59:59.999
            // would round up to the next midnight. Any time on a day gives that day at
            // 23:59:59.997.
            return pDate.Date.AddDays(1).AddMilliseconds(-3);
        }

        /// <summary>The text cut to at most pLength characters.</summary>
        public static string Truncate(this string pValue, int pLength)
        {
            // Null stays null. A negative pLength makes Substring throw.
            return pValue == null || pValue.Length <= pLength ? pValue : pValue.Substring(0, pLength);
        }

        #endregion
    }
}
