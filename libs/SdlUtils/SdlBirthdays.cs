using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using SdlUtils.Structs;

namespace SdlUtils
{
    /// <summary>The active contacts whose birthday (SdContacts.Birthdate, held as text) falls in a period.</summary>
    public class SdlBirthdays
    {
        static readonly string[] mFormats = { "yyyy-MM-dd", "yyyy/MM/dd", "dd/MM/yyyy", "dd-MM-yyyy", "yyyy-MM-dd HH:mm:ss" };

        /// <summary>The birthdays from pStartDate to pEndDate, by day, each with the age the contact turns.</summary>
        public static List<BirthdaysStruct> GetBirthdays(DateTime pStartDate, DateTime pEndDate)
        {
            List<BirthdaysStruct> lBirthdays = new List<BirthdaysStruct>();
            foreach (DataRow lRow in ContactsWithDate("Birthdate"))
            {
                DateTime lBorn = ParseDate(SdlData.GetString(lRow, "Birthdate"));
                foreach (DateTime lDay in Occurrences(lBorn, pStartDate, pEndDate))
                {
                    lBirthdays.Add(new BirthdaysStruct()
                    {
                        ContactID = SdlData.GetInt(lRow, "ContactID"), Name = SdlData.GetString(lRow, "Name"), EmailAddress = SdlData.GetString(lRow, "EmailAddress"),
                        TelNumberCell = SdlData.GetString(lRow, "TelNumberCell"), Birthdate = lBorn, Birthday = lDay, Age = lDay.Year - lBorn.Year
                    });
                }
            }
            return lBirthdays.OrderBy(B => B.Birthday).ThenBy(B => B.Name).ToList();
        }

        /// <summary>The active contacts that have a date in the column (their name, e-mail address and mobile number with it).</summary>
        internal static DataRowCollection ContactsWithDate(string pColumn)
        {
            return SdlData.GetTable("SELECT ContactID, LTRIM(ISNULL(Firstname, '') + ' ' + ISNULL(Lastname, '')) AS Name, EmailAddress, TelNumberCell, " + pColumn + " FROM " +
                                    SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE IsActive = 1 AND " + pColumn + " IS NOT NULL").Rows;
        }

        /// <summary>The days from pStartDate to pEndDate that fall on the date's day of the year (29 February on 28 February in other years).</summary>
        internal static IEnumerable<DateTime> Occurrences(DateTime pDate, DateTime pStartDate, DateTime pEndDate)
        {
            if (pDate == DateTime.MinValue)
            {
                yield break;
            }
            for (int lYear = Math.Max(pStartDate.Year, pDate.Year); lYear <= pEndDate.Year; lYear++)
            {
                DateTime lDay = new DateTime(lYear, pDate.Month, Math.Min(pDate.Day, DateTime.DaysInMonth(lYear, pDate.Month)));
                if (lDay >= pStartDate.Date && lDay <= pEndDate.Date)
                {
                    yield return lDay;
                }
            }
        }

        /// <summary>A date written as text, in the forms the screens store; DateTime.MinValue where the text holds none.</summary>
        internal static DateTime ParseDate(string pText)
        {
            DateTime lDate;
            return DateTime.TryParseExact((pText ?? "").Trim(), mFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out lDate) ||
                   DateTime.TryParse(pText, CultureInfo.InvariantCulture, DateTimeStyles.None, out lDate) ? lDate.Date : DateTime.MinValue;
        }
    }
}
