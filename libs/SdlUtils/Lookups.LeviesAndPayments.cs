using System;
using System.Data;
using System.Linq;
using SdlUtils.Structs;

namespace SdlUtils
{
    /// <summary>Names and descriptions of levies (SdlLevies).</summary>
    public static partial class SdhLevies
    {
        public static string GetLevyDescription(int pLevyID)
        {
            // An unknown levy gives no row, and the description is then "".
            DataTable lTable = SdlData.GetTable("SELECT Description FROM SdlLevies WITH (NOLOCK) WHERE LevyID = " + pLevyID);
            return lTable.Rows.Count == 0 ? "" : SdlData.GetString(lTable.Rows[0], "Description");
        }
        /// <summary>Saves the levy (a new one gets its ID in pLevyInfo).</summary>
        public static bool Save(ref LevyInfo pLevyInfo)
        {
            pLevyInfo.mLevyID = PosDb.SaveRow("SdlLevies", "LevyID", pLevyInfo.mLevyID, true, new System.Collections.Generic.Dictionary<string, object>()
            {
                { "Name", pLevyInfo.mName ?? "" }, { "Description", pLevyInfo.mDescription ?? "" }, { "Percentage", pLevyInfo.mPercentage },
                { "IsActive", pLevyInfo.mIsActive }, { "AccomOnly", pLevyInfo.mAccomOnly }
            });
            // Success is judged only by the ID coming back positive; a new levy gets its ID
            // written into pLevyInfo here.
            return pLevyInfo.mLevyID > 0;
        }

        /// <summary>Puts the taxes that are charged on the levy (SxLevyTaxes) in place of those it had.</summary>
        public static bool PutTaxes(int pLevyID, System.Collections.Generic.List<int> pTaxIDs)
        {
            // A non-positive ID returns before anything is deleted, so existing taxes stay as they
            // were.
            if (pLevyID <= 0)
            {
                return false;
            }
            // The old taxes are removed first so the list replaces them rather than adding to
            // them.
            PosDb.Execute("DELETE FROM SxLevyTaxes WHERE LevyID = " + pLevyID);
            // A null list clears every tax. Distinct writes a repeated tax ID only once.
            foreach (int lTaxID in (pTaxIDs ?? new System.Collections.Generic.List<int>()).Distinct())
            {
                PosDb.Execute("INSERT INTO SxLevyTaxes (LevyID, TaxID) VALUES (" + pLevyID + ", " + lTaxID + ")");
            }
            return true;
        }

        /// <summary>How the levy's amount is worked out (SdlLevies.AmountType); a percentage for an unknown levy.</summary>
        public static Enums.LevyAmountTypes GetLevyAmountType(int pLevyID)
        {
            DataTable lTable = SdlData.GetTable("SELECT AmountType FROM SdlLevies WITH (NOLOCK) WHERE LevyID = " + pLevyID);
            return lTable.Rows.Count == 0 ? Enums.LevyAmountTypes.Percentage : (Enums.LevyAmountTypes)SdlData.GetInt(lTable.Rows[0], "AmountType");
        }

        /// <summary>
        /// The levies charged with a rate (SxRateLevies) in place of those it had, each at its percentage (the levy's own
        /// where none is given) and held in the rate's price or not. False for an unknown rate or levy.
        /// </summary>
        public static bool PutLevies(int pRateNameID, System.Collections.Generic.List<RateLevyInfo> pLevyInfos)
        {
            System.Collections.Generic.List<RateLevyInfo> lLevies = pLevyInfos ?? new System.Collections.Generic.List<RateLevyInfo>();
            // Every check runs before the delete, so a rejected call leaves the rate's levies
            // untouched. A levy ID given twice is rejected because the distinct count falls below
            // the list count.
            if (!SdlCache.RateNames.Any(R => R.RateNameID == pRateNameID) || lLevies.Any(L => !SdlCache.Levies.Any(C => C.mLevyID == L.LevyID)) || lLevies.Select(L => L.LevyID).Distinct().Count() < lLevies.Count)
            {
                return false;
            }
            PosDb.Execute("DELETE FROM SxRateLevies WHERE RateNameID = " + pRateNameID);
            foreach (RateLevyInfo lLevy in lLevies)
            {
                // A zero percentage means the levy's own, e.g. 0 given for a 5% levy stores 5.
                // First cannot miss here because every levy was checked against the cache above.
                decimal lPercentage = lLevy.Percentage != 0 ? lLevy.Percentage : SdlCache.Levies.First(C => C.mLevyID == lLevy.LevyID).mPercentage;
                // Invariant culture keeps the decimal point a "." in the SQL text whatever the
                // machine's culture, e.g. 12.5 and never "12,5".
                PosDb.Execute("INSERT INTO SxRateLevies (RateNameID, LevyID, Percentage, IsInclusive) VALUES (" + pRateNameID + ", " + lLevy.LevyID + ", " +
                              lPercentage.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", " + DatabaseHandlers.DatabaseHandler.SQLBoolean(lLevy.IsInclusive) + ")");
            }
            return true;
        }

        /// <summary>The levies charged with a rate (SxRateLevies), with their names.</summary>
        internal static System.Collections.Generic.List<RateLevyInfo> getRateLevies(int pRateNameID)
        {
            // The inner join leaves out rate levies whose levy has no SdlLevies row.
            return SdlData.GetTable("SELECT R.LevyID, R.Percentage, R.IsInclusive, L.Name FROM SxRateLevies R WITH (NOLOCK) INNER JOIN SdlLevies L WITH (NOLOCK) ON L.LevyID = R.LevyID WHERE R.RateNameID = " + pRateNameID)
                          .Rows.Cast<DataRow>().Select(R => new RateLevyInfo()
                          {
                              LevyID = SdlData.GetInt(R, "LevyID"), RateNameID = pRateNameID, Name = SdlData.GetString(R, "Name"), Percentage = SdlData.GetDecimal(R, "Percentage"), IsInclusive = SdlData.GetBool(R, "IsInclusive")
                          }).ToList();
        }
    }

    /// <summary>Names and descriptions of payment types (the cache's SdlPaymentTypes).</summary>
    public static partial class SdlPaymentTypes
    {
        public static string GetPaymentTypeName(int pPaymentTypeID)
        {
            return SdlCache.GetPaymentTypeName(pPaymentTypeID);
        }

        public static string GetPaymentTypeDescription(int pPaymentTypeID)
        {
            return SdlCache.GetPaymentTypeDescription(pPaymentTypeID);
        }
    }

    /// <summary>An expense type's name (SdlExpenseTypes.Name), read on first use.</summary>
    public partial class SdlExpenseType
    {
        ChannelRow mRow;

        public string Name
        {
            // The row is read on the first call and then kept, so later calls reuse it.
            get { return (mRow ?? (mRow = new ChannelRow("SdlExpenseTypes", "ExpenseTypeID", ExpenseTypeID))).Get<string>("Name"); }
        }
    }

    public partial class SdhProductTypes
    {
        /// <summary>The category's description ("" where there is none).</summary>
        public static string getDescription(int pProductTypeID)
        {
            SdhProductType lType = SdlCache.ProductTypes.FirstOrDefault(PT => PT.ProductTypeID == pProductTypeID);
            return lType == null ? "" : lType.Description;
        }
    }

    public partial class SdlCache
    {
        /// <summary>The name of a levy; "" for an unknown levy.</summary>
        public static string GetLevyName(int pLevyID)
        {
            // The result's ID is compared with pLevyID to tell a found levy from the default that
            // FirstOrDefault gives.
            LevyInfo lLevy = Levies.FirstOrDefault(L => L.mLevyID == pLevyID);
            return lLevy.mLevyID == pLevyID ? lLevy.mName : "";
        }
    }
}
