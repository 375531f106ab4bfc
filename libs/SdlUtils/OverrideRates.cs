using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SdlUtils.Enums;

namespace SdlUtils
{
    /// <summary>
    /// Overrides a rate's prices (SdRateValues) of room categories over a period, on some weekdays: each price goes up (down
    /// where below 0) by a percentage, or the price a unit (a person, for prices per person) is set to a value; a day
    /// without prices gets the value a unit.
    /// </summary>
    public class OverrideRates
    {
        public class GenerateInfo
        {
            public int RateNameID = -1;
            public List<int> ProductTypeIDs = new List<int>();
            public DateTime DateFrom;
            public DateTime DateTo;
            /// <summary>The weekdays overridden (DayOfWeek: 0 Sunday … 6 Saturday); every day where none is given.</summary>
            public List<int> WeekDays = new List<int>();
            public decimal Value;
            public bool IsPercentage;
            public int ActiveUserID = -1;
        }

        readonly GenerateInfo mInfo;

        public OverrideRates(GenerateInfo pGenerateInfo)
        {
            mInfo = pGenerateInfo ?? new GenerateInfo();
        }

        /// <summary>Overrides the prices; false, with nothing changed, for an unknown rate or category, no category or a period that ends before it starts.</summary>
        public bool Generate()
        {
            List<int> lTypes = (mInfo.ProductTypeIDs ?? new List<int>()).Distinct().ToList();
            if (!SdlCache.RateNames.Any(N => N.RateNameID == mInfo.RateNameID) || lTypes.Count == 0 || lTypes.Any(T => SdlCache.GetProductType(T) == null) || mInfo.DateTo.Date < mInfo.DateFrom.Date)
            {
                return false;
            }
            string lValue = mInfo.Value.ToString(CultureInfo.InvariantCulture);
            string lFactor = (1 + mInfo.Value / 100).ToString(CultureInfo.InvariantCulture);
            string lPrices = mInfo.IsPercentage
                ? String.Join(", ", new[] { "Unit", "Adultpp", "Child1pp", "Child2pp", "Child3pp", "Adult1", "Adult2", "Adult3", "Adult4", "Adult5", "Adult6", "Adult7", "Adult8", "Adult9p", "Child1", "Child2", "Child3" }
                                     .Select(C => C + " = ROUND(" + C + " * " + lFactor + ", 2)").ToArray())
                : "Unit = CASE WHEN RateType = " + (int)RateTypeConsts.PER_PERSON + " THEN Unit ELSE " + lValue + " END, Adultpp = CASE WHEN RateType = " + (int)RateTypeConsts.PER_PERSON + " THEN " + lValue + " ELSE Adultpp END";
            int lDays = 0;
            for (DateTime lDay = mInfo.DateFrom.Date; lDay <= mInfo.DateTo.Date; lDay = lDay.AddDays(1))
            {
                if (mInfo.WeekDays != null && mInfo.WeekDays.Count > 0 && !mInfo.WeekDays.Contains((int)lDay.DayOfWeek))
                {
                    continue;
                }
                lDays++;
                string lWhere = " WHERE RateNameID = " + mInfo.RateNameID + " AND RateDate = '" + lDay.ToString("yyyy-MM-dd") + "' AND ProductTypeID IN (" + String.Join(",", lTypes) + ")";
                PosDb.Execute("UPDATE SdRateValues SET " + lPrices + lWhere);
                if (!mInfo.IsPercentage)
                {
                    foreach (int lType in lTypes.Where(T => SBase.Utils.CountRows("SdRateValues", lWhere.Replace("IN (" + String.Join(",", lTypes) + ")", "= " + T)) == 0))
                    {
                        SdhMonthRates.saveDay(mInfo.RateNameID, -1, lType, (int)RateTypeConsts.PER_UNIT, lDay, new decimal[17].Select((P, i) => i == 0 ? mInfo.Value : 0).ToArray(), 0);
                    }
                }
            }
            SdlActivityLog.AddActivity("Prices of rate " + mInfo.RateNameID + " overridden " + mInfo.DateFrom.ToString("yyyy-MM-dd") + " - " + mInfo.DateTo.ToString("yyyy-MM-dd") + " (" + lDays + " days, " +
                                       (mInfo.IsPercentage ? lValue + "%" : "at " + lValue) + ")", ActivityCategory.Rates, mInfo.RateNameID, mInfo.ActiveUserID);
            return true;
        }
    }
}
