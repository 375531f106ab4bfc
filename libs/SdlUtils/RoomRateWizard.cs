/*
 * Takes a rate and its price lines for a date range and writes them one day at a time through
 * SdhMonthRates.saveDay. Save checks the name and lines, creates or renames the SdlRateNames row,
 * then hands off to AddNewPeriod. AddNewPeriod can also be called on its own to price an existing
 * rate. The check and answer helpers are shared by both paths: check refuses a bad range or
 * unknown lines, and answer wraps each outcome in a ResponseStruct captioned for the wizard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SdlUtils.Enums;
using SdlUtils.Structs;

namespace SdlUtils
{
    /// <summary>The room rates wizard: a rate (SdlRateNames) and its prices for a period, a room category (or product) a line.</summary>
    public class RoomRateWizard
    {
        /// <summary>
        /// One price line names a room category by ProductTypeID when pricing accommodation, and a
        /// product by ProductID otherwise. Unit and the four per-person prices become the first
        /// five values saved for each day.
        /// </summary>
        public class RoomRate
        {
            public int ProductTypeID = -1;
            public int ProductID = -1;
            public int RateType;
            public decimal Unit;
            public decimal Adultpp;
            public decimal Child1pp;
            public decimal Child2pp;
            public decimal Child3pp;
        }

        public int RateNameID = -1;
        public string Name = "";
        public string Description = "";
        public bool IsPackage;
        public DateTime DateFrom;
        public DateTime DateTo;
        public List<RoomRate> Rates = new List<RoomRate>();

        /// <summary>
        /// Saves the wizard's rate: a new rate name where it has none (else the rate's name and description), and its room
        /// categories' prices for the period. ID holds the rate name.
        /// </summary>
        public ResponseStruct Save(int pActiveUserID)
        {
            string lName = (Name ?? "").Trim();
            // A positive RateNameID must already be in the cache. Zero or less means a new rate
            // will be created.
            if (lName.Length == 0 || (RateNameID > 0 && !SdlCache.RateNames.Any(N => N.RateNameID == RateNameID)))
            {
                return answer(false, -1, lName.Length == 0 ? "The rate needs a name" : "Rate " + RateNameID + " does not exist");
            }
            ResponseStruct lChecked = check(this, true);
            if (!lChecked.Result)
            {
                return lChecked;
            }
            if (RateNameID <= 0)
            {
                // The new ID is one past the largest in the table, so an empty table gives 1 and a
                // top ID of 12 gives 13. The cache is reset after the insert because AddNewPeriod
                // looks the rate up in SdlCache.RateNames and must find it there.
                RateNameID = PosDb.Rows("SELECT ISNULL(MAX(RateNameID), 0) + 1 FROM SdlRateNames", (D, R) => D.SQLGetId(R, 0)).First();
                PosDb.Execute("INSERT INTO SdlRateNames (RateNameID, Name, Description, IsActive, IsPackage) VALUES (" + RateNameID + ", " + SBase.Utils.SQLString(lName, false) + ", " +
                              SBase.Utils.SQLString(Description ?? "", false) + ", 1, " + DatabaseHandlers.DatabaseHandler.SQLBoolean(IsPackage) + ")");
                SdlCache.ResetAll();
            }
            else
            {
                PosDb.Execute("UPDATE SdlRateNames SET Name = " + SBase.Utils.SQLString(lName, false) + ", Description = " + SBase.Utils.SQLString(Description ?? "", false) + " WHERE RateNameID = " + RateNameID);
            }
            // Save passes true, so its lines are always treated as room categories.
            return AddNewPeriod(this, pActiveUserID, RateNameID, true);
        }

        /// <summary>
        /// Prices a rate for the wizard's period: each day its room categories' prices (the products' where not pIsAccom) in
        /// place of those the day had. ID holds the rate name; refused for an unknown rate, category or product, or a wrong period.
        /// </summary>
        public ResponseStruct AddNewPeriod(RoomRateWizard pRateData, int pActiveUserID, int pRateNameID, bool pIsAccom)
        {
            if (!SdlCache.RateNames.Any(N => N.RateNameID == pRateNameID))
            {
                return answer(false, -1, "Rate " + pRateNameID + " does not exist");
            }
            ResponseStruct lChecked = check(pRateData, pIsAccom);
            if (!lChecked.Result)
            {
                return lChecked;
            }
            // Both ends are inclusive at date level. For example, 1 to 3 March with 4 lines gives
            // 3 days × 4 = 12 saveDay calls.
            for (DateTime lDay = pRateData.DateFrom.Date; lDay <= pRateData.DateTo.Date; lDay = lDay.AddDays(1))
            {
                foreach (RoomRate lRate in pRateData.Rates)
                {
                    // For accommodation, the product is -1 and the category comes from the line.
                    // For products, the category is looked up from the product. The five prices
                    // are padded with twelve zeros to make 17 values.
                    SdhMonthRates.saveDay(pRateNameID, pIsAccom ? -1 : lRate.ProductID, pIsAccom ? lRate.ProductTypeID : SdlCache.GetProductTypeID(lRate.ProductID), lRate.RateType, lDay,
                                          new[] { lRate.Unit, lRate.Adultpp, lRate.Child1pp, lRate.Child2pp, lRate.Child3pp }.Concat(new decimal[12]).ToArray(), 0);
                }
            }
            // This uses the same inclusive count as the loop, so equal dates give 1.
            int lDays = (pRateData.DateTo.Date - pRateData.DateFrom.Date).Days + 1;
            SdlActivityLog.AddActivity("Rate " + pRateNameID + " priced " + pRateData.DateFrom.ToString("yyyy-MM-dd") + " - " + pRateData.DateTo.ToString("yyyy-MM-dd") + " by the rates wizard",
                                       ActivityCategory.Rates, pRateNameID, pActiveUserID);
            return answer(true, pRateNameID, lDays + " days priced");
        }

        static ResponseStruct check(RoomRateWizard pRateData, bool pIsAccom)
        {
            // A DateFrom left at DateTime.MinValue counts as unset and gets the same refusal as a
            // reversed range.
            if (pRateData.DateTo.Date < pRateData.DateFrom.Date || pRateData.DateFrom == DateTime.MinValue)
            {
                return answer(false, -1, "The period ends before it starts");
            }
            // A single unknown category or product refuses the whole set before any day is
            // written.
            if (pRateData.Rates == null || pRateData.Rates.Count == 0 ||
                pRateData.Rates.Any(R => pIsAccom ? !SdlCache.IsTypeAccommodation(R.ProductTypeID) : SdlCache.GetProduct(R.ProductID) == null))
            {
                return answer(false, -1, pIsAccom ? "Give the prices of room categories" : "Give the prices of products");
            }
            return answer(true, pRateData.RateNameID, "");
        }

        static ResponseStruct answer(bool pResult, int pID, string pMessage)
        {
            return new ResponseStruct() { ID = pID, Result = pResult, MessageText = pMessage, CaptionText = "Rates wizard" };
        }
    }
}
