/*
 * Lists the anniversaries in a date range by reusing SdlBirthdays. Its ContactsWithDate query
 * supplies the active contacts that have an AnniversaryDate. Its Occurrences yields each day in
 * the range that falls on that date's month and day, with 29 February falling on 28 February in
 * other years.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SdlUtils.Structs;

namespace SdlUtils
{
    /// <summary>The active contacts whose anniversary (SdContacts.AnniversaryDate) falls in a period.</summary>
    public class SdlAnniversaries
    {
        /// <summary>The anniversaries from pStartDate to pEndDate, by day, each with the years it marks.</summary>
        public static List<AnniversariesStruct> GetAnniversaries(DateTime pStartDate, DateTime pEndDate)
        {
            List<AnniversariesStruct> lAnniversaries = new List<AnniversariesStruct>();
            foreach (DataRow lRow in SdlBirthdays.ContactsWithDate("AnniversaryDate"))
            {
                DateTime lDate = SdlData.GetDate(lRow, "AnniversaryDate").Date;
                // A date of 2010-06-15 over 2024-01-01 to 2025-12-31 yields 2024-06-15 and
                // 2025-06-15, with Years of 14 and 15.
                foreach (DateTime lDay in SdlBirthdays.Occurrences(lDate, pStartDate, pEndDate))
                {
                    lAnniversaries.Add(new AnniversariesStruct()
                    {
                        ContactID = SdlData.GetInt(lRow, "ContactID"), Name = SdlData.GetString(lRow, "Name"), EmailAddress = SdlData.GetString(lRow, "EmailAddress"),
                        TelNumberCell = SdlData.GetString(lRow, "TelNumberCell"), AnniversaryDate = lDate, Anniversary = lDay, Years = lDay.Year - lDate.Year
                    });
                }
            }
            // Contacts on the same day are ordered by name.
            return lAnniversaries.OrderBy(A => A.Anniversary).ThenBy(A => A.Name).ToList();
        }
    }
}
