/*
 * Builds the POS rate name list from SdlCache.RateNames, keeping names whose IDs come back from
 * SdhRateNames.GetRateNameIDs and dropping ID 1. If that leaves nothing, it falls back to the
 * active venue's default rate name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SdlUtils;

namespace StandalonePOS
{
    public class Rates
    {
        /// <summary>
        /// Loads all rate names.
        /// </summary>
        public static List<SdhRateName> LoadAll()
        {
            List<SdhRateName> Rates = new List<SdhRateName>();

            // With an empty cache, no lookup runs and an empty list is returned.
            if (SdlCache.RateNames.Count > 0)
            {
                List<Int32> productRates = SdhRateNames.GetRateNameIDs(-1, -1, SdlUtils.Enums.RateConsts.Rate, false, false, SdlUtils.Enums.ShAppTypes.POS);
                
                if (productRates != null)
                {
                    Rates = SdlCache.RateNames.Where(R => productRates.Contains(R.RateNameID) && R.RateNameID != 1).ToList();
                }

                if (Rates.Count <= 0)
                {
                    // Also reached when productRates is null. Find yields null when no cached name
                    // has the default ID, and that value is added as it is.
                    SdhRateName defaultRate = SdlUtils.SdlCache.RateNames.Find((R) => SdlUtils.SdlCache.ActiveVenue.DefaultRateNameID == R.RateNameID);
                    Rates.Add(defaultRate);
                }
            }

            return Rates;
        }
    }
}
