using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SBase;

namespace SdlUtils
{
    public partial class SubCategory
    {
        /// <summary>The sub-category of an ID; null where there is none.</summary>
        public static SubCategory GetSubCategory(int pSubCategoryID)
        {
            return SdlCache.SubCategories.FirstOrDefault(S => S.SubCategoryID == pSubCategoryID);
        }
    }

    /// <summary>A currency that amounts may be in (SdlCurrencyCodes): ISO number, code and symbol.</summary>
    public partial class SdhCurrency
    {
        public int CurrencyNumber;
        public string Code = "";
        public string Symbol = "";

        /// <summary>Saves the currency under its ISO number (SdlCurrencyCodes); false where it has no number or code.</summary>
        public bool Save(int pActiveUserID)
        {
            // A missing number or code returns before anything is written or logged.
            if (CurrencyNumber <= 0 || String.IsNullOrEmpty(Code))
            {
                return false;
            }
            // Keyed on CurrencyNumber, so the ISO number identifies the row.
            PosDb.SaveRow("SdlCurrencyCodes", "CurrencyNumber", CurrencyNumber, false, new Dictionary<string, object>() { { "Code", Code }, { "Symbol", Symbol ?? "" } });
            SdlActivityLog.AddActivity("Currency " + Code + " (" + CurrencyNumber + ") saved", Enums.ActivityCategory.Admin, CurrencyNumber, pActiveUserID);
            return true;
        }

        /// <summary>Deletes the currency; false where goods were received in it.</summary>
        public bool Delete(int pActiveUserID)
        {
            // A currency still used by goods received headers is kept.
            if (Utils.CountRows("SdlGoodsReceivedHeader", "WHERE CurrencyNumber = " + CurrencyNumber) > 0)
            {
                return false;
            }
            // Only an actual removal is logged; an unknown number returns false and logs nothing.
            bool lDeleted = PosDb.Execute("DELETE FROM SdlCurrencyCodes WHERE CurrencyNumber = " + CurrencyNumber) > 0;
            if (lDeleted)
            {
                SdlActivityLog.AddActivity("Currency " + Code + " (" + CurrencyNumber + ") deleted", Enums.ActivityCategory.Admin, CurrencyNumber, pActiveUserID);
            }
            return lDeleted;
        }
    }

    public partial class SdlCache
    {
        /// <summary>The currencies known to the venue.</summary>
        public static List<SdhCurrency> Currencies
        {
            get
            {
                // Built from CurrencyCodes.CurrCodes under the key "Currencies".
                return getItem("Currencies", () => CurrencyCodes.CurrCodes.Select(C => new SdhCurrency() { CurrencyNumber = C.mNumber, Code = C.mCode, Symbol = C.mSymbol }).ToList());
            }
        }

        /// <summary>Gross profit of a price including tax against a cost.</summary>
        public struct CalculationType
        {
            public decimal mPriceExcl;
            public decimal mCostExcl;
            public decimal mGpAmount;
            public decimal mGpPercentage;
        }

        /// <summary>
        /// The gross profit of selling at pPriceIncl (including pTaxPercentage tax) what cost pCost (including the tax
        /// where pCostInclTax): the amount and its percentage of the price excluding tax.
        /// </summary>
        public static CalculationType CalculateAmountsFromPriceIncl(decimal pPriceIncl, decimal pCost, decimal pTaxPercentage, bool pCostInclTax)
        {
            CalculationType lResult = new CalculationType();
            // For 15% tax the factor is 1.15. pTaxPercentage of -100 makes it zero, and the
            // division below then throws.
            decimal lFactor = 1 + pTaxPercentage / 100m;
            // For example, 115 including tax gives 100.
            lResult.mPriceExcl = pPriceIncl / lFactor;
            // A cost of 57.50 including tax gives 50; without pCostInclTax the cost is taken as it
            // is.
            lResult.mCostExcl = pCostInclTax ? pCost / lFactor : pCost;
            lResult.mGpAmount = lResult.mPriceExcl - lResult.mCostExcl;
            // 50 profit on 100 gives 50.00. Only the percentage is rounded, to 2 places, and a
            // zero price gives 0 rather than dividing by zero.
            lResult.mGpPercentage = lResult.mPriceExcl != 0 ? Math.Round(lResult.mGpAmount / lResult.mPriceExcl * 100m, 2) : 0;
            return lResult;
        }
    }
}
