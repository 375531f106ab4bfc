using System;
using System.Collections.Generic;
using SdlUtils.Structs;

namespace TorteBex.Key_Statistics
{
    /// <summary>
    /// The key statistics (accommodation income, nights and pax by the chosen criteria, with each value's share of the
    /// total) of each of the twelve months from the chosen month: the Key Statistics report of each month, a sheet a month.
    /// </summary>
    public class KeyStatsYearly
    {
        public Report KeyStatsYearlyReport(DateTime pStartDate, bool pIncludeCompTypes, bool pBookedBy, bool pPayResp, bool pResPax, bool pResText1, bool pResType,
            bool pBusSource, bool pNationality, List<TypeStruct> pProductTypes)
        {
            // The start is moved to the 1st of its month, so each sheet covers a whole calendar
            // month and the report ends on the last day of the twelfth month.
            DateTime lStart = new DateTime(pStartDate.Year, pStartDate.Month, 1);
            Report lReport = new Report("Key Statistics (Yearly by month)", new List<string>(), new List<string>()
            {
                "The accommodation income per month for the selected criteria and the contribution of each value to the total, a sheet a month for the 12 months from " + lStart.ToString("MMMM yyyy") + "."
            }, lStart, lStart.AddYears(1).AddDays(-1), true);
            for (int m = 0; m < 12; m++)
            {
                DateTime lMonth = lStart.AddMonths(m);
                // A month ends the day before the next month's 1st, so months of 28 to 31 days all
                // come out right. A null product type list is passed on as an empty list.
                Report lMonthReport = new KeyStats().KeyStatsReport(lMonth, lMonth.AddMonths(1).AddDays(-1), true, pIncludeCompTypes, pBookedBy, pPayResp, pResPax, pResText1, pResType,
                    pBusSource, pNationality, false, pProductTypes ?? new List<TypeStruct>());
                foreach (Report.Section lSection in lMonthReport.Sections)
                {
                    // Every section from one month is given that month's name, so a month that
                    // yields several sections gives them all the same name.
                    lSection.Name = lMonth.ToString("MMM yyyy");
                    lReport.AddSection(lSection);
                }
            }
            return lReport;
        }
    }
}
