using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using SBase;
using SdlUtils.Enums;

namespace SdlUtils
{
    /// <summary>A product's settings that the channels read and the own website sets (SdlProducts), read on first use.</summary>
    public partial class SdhProduct
    {
        ChannelRow mChannelRow;

        ChannelRow channelRow
        {
            // The key is taken from ProductID the first time a setting is read or set, and is kept
            // for this object after that.
            get { return mChannelRow ?? (mChannelRow = new ChannelRow("SdlProducts", "ProductID", ProductID)); }
        }

        public bool IsHidden { get { return channelRow.Get<bool>("IsHidden"); } }
        public int DisplaySequence { get { return channelRow.Get<int>("DisplaySequence"); } }
        public decimal Price { get { return channelRow.Get<decimal>("Price"); } set { channelRow.Set("Price", value); } }
        public int MealCategoryID { get { return channelRow.Get<int>("MealCategoryID"); } }
        public bool OwnWebsiteProduct { get { return channelRow.Get<bool>("OwnWebsiteProduct"); } set { channelRow.Set("OwnWebsiteProduct", value); } }
        public int Image1ID { get { return channelRow.Get<int>("Image1ID"); } set { channelRow.Set("Image1ID", value); } }
        public int Image2ID { get { return channelRow.Get<int>("Image2ID"); } set { channelRow.Set("Image2ID", value); } }
        public int Image3ID { get { return channelRow.Get<int>("Image3ID"); } set { channelRow.Set("Image3ID", value); } }
        public int Image4ID { get { return channelRow.Get<int>("Image4ID"); } set { channelRow.Set("Image4ID", value); } }

        /// <summary>Writes the settings that were set to the product's row (a new product is stored whole).</summary>
        public bool Save()
        {
            // A product not stored yet (ID 0 or below) has no row to update, so it goes to
            // insertProduct instead of ChannelRow.Save.
            if (ProductID <= 0)
            {
                return insertProduct();
            }
            // ChannelRow.Save writes nothing when nothing was set, and throws when the write
            // fails. So true here means no error, never a silent failure.
            channelRow.Save();
            return true;
        }
    }

    /// <summary>A category's settings that the channels read and the own website sets (SdlProductTypes), read on first use.</summary>
    public partial class SdhProductType
    {
        ChannelRow mChannelRow;

        ChannelRow channelRow
        {
            get { return mChannelRow ?? (mChannelRow = new ChannelRow("SdlProductTypes", "ProductTypeID", ProductTypeID)); }
        }

        /// <summary>
        /// Any stored number casts, even one with no named member. A NULL or missing column gives
        /// 0.
        /// </summary>
        public ProductTypeTypes ProductTypeType { get { return (ProductTypeTypes)channelRow.Get<int>("ProductTypeType"); } }
        public bool Is24Hours { get { return channelRow.Get<bool>("Is24Hours"); } }
        public int MaxPax { get { return channelRow.Get<int>("MaxPax"); } set { channelRow.Set("MaxPax", value); } }
        public string InternetDescription { get { return channelRow.Get<string>("InternetDescription"); } set { channelRow.Set("InternetDescription", value); } }
        /// <summary>
        /// NULL reads as DateTime.MinValue, and setting DateTime.MinValue writes NULL, so "no date"
        /// survives a save and reload.
        /// </summary>
        public DateTime DisplayDateTime { get { return channelRow.Get<DateTime>("DisplayDateTime"); } set { channelRow.Set("DisplayDateTime", value); } }
        public bool AlwaysVisible { get { return channelRow.Get<bool>("AlwaysVisible"); } set { channelRow.Set("AlwaysVisible", value); } }
        public string ChildPolicy { get { return channelRow.Get<string>("ChildPolicy"); } set { channelRow.Set("ChildPolicy", value); } }
        public string VideoLink { get { return channelRow.Get<string>("VideoLink"); } set { channelRow.Set("VideoLink", value); } }

        /// <summary>Writes the settings that were set to the category's row (a new category is stored whole).</summary>
        public bool Save()
        {
            if (ProductTypeID <= 0)
            {
                return insertProductType();
            }
            channelRow.Save();
            return true;
        }
    }

    public partial class SdhProductTypes
    {
        /// <summary>The category's name ("" where there is none).</summary>
        public static string getName(int pProductTypeID)
        {
            return SdlCache.GetProductTypeNameFromProductTypeID(pProductTypeID);
        }
    }

    public partial class SdhProducts
    {
        public static string GetProductTypeName(int pProductID)
        {
            return SdlCache.GetProductTypeNameFromProductID(pProductID);
        }
    }

    /// <summary>A payment type's settings that the channels read (SdlPaymentTypes), read on first use.</summary>
    public partial class SdlPaymentType
    {
        ChannelRow mChannelRow;

        ChannelRow channelRow
        {
            get { return mChannelRow ?? (mChannelRow = new ChannelRow("SdlPaymentTypes", "PaymentTypeID", PaymentTypeID)); }
        }

        public string Name { get { return channelRow.Get<string>("Name"); } }
        public bool DispSelection { get { return channelRow.Get<bool>("DispSelection"); } }
    }

    /// <summary>A rate name's settings that the channels read (SdlRateNames), read on first use.</summary>
    public partial class SdhRateName
    {
        ChannelRow mChannelRow;

        ChannelRow channelRow
        {
            get { return mChannelRow ?? (mChannelRow = new ChannelRow("SdlRateNames", "RateNameID", RateNameID)); }
        }

        public bool ConfOnlyRate { get { return channelRow.Get<bool>("ConfOnlyRate"); } }
        public bool IsChargeMonthlyRate { get { return channelRow.Get<bool>("IsChargeMonthlyRate"); } }
        public bool IsPackageInclusive { get { return channelRow.Get<bool>("IsPackageInclusive"); } }

        /// <summary>The last day the rate has prices for (SdRateValues).</summary>
        public DateTime LastDate
        {
            get
            {
                // MAX gives one row even when the rate has no prices; its NULL comes back as null
                // and becomes DateTime.MinValue.
                object[] lValues = ChannelRow.Read("SELECT MAX(RateDate) FROM SdRateValues WITH (NOLOCK) WHERE RateNameID=" + RateNameID, 1);
                return lValues[0] == null ? DateTime.MinValue : Convert.ToDateTime(lValues[0]);
            }
        }
    }

    public partial class SdhRateNames
    {
        /// <summary>The rate names, active only unless pInclInActive; only the one of pRateNameID where it is above 0.</summary>
        public static List<SdhRateName> LoadAll(bool pInclInActive, int pRateNameID)
        {
            // A pRateNameID of 0 or below filters nothing, so every rate name that passes the
            // active test is returned.
            return SdlCache.RateNames.FindAll(R => (pInclInActive || R.IsActive) && (pRateNameID <= 0 || R.RateNameID == pRateNameID));
        }

        public static string GetRateName(int pRateNameID)
        {
            SdhRateName lRate = SdlCache.RateNames.Find(R => R.RateNameID == pRateNameID);
            return lRate == null ? "" : lRate.Name;
        }

        public static string getRateDescription(int pRateNameID)
        {
            SdhRateName lRate = SdlCache.RateNames.Find(R => R.RateNameID == pRateNameID);
            return lRate == null ? "" : lRate.Description;
        }

        public static bool IsPackageInclusive(int pRateNameID)
        {
            SdhRateName lRate = SdlCache.RateNames.Find(R => R.RateNameID == pRateNameID);
            return lRate != null && lRate.IsPackageInclusive;
        }

        public static bool IsConfOnlyRate(int pRateNameID)
        {
            SdhRateName lRate = SdlCache.RateNames.Find(R => R.RateNameID == pRateNameID);
            return lRate != null && lRate.ConfOnlyRate;
        }

        /// <summary>
        /// Whether a package rate can be sold on a channel: its extras (this month's) are charged per person or sliding, and there are
        /// at most 10 of them on the own website, 4 on other channels.
        /// </summary>
        public static bool IsValidChannelPackage(int pRateNameID, bool pOwnWebsite)
        {
            SdhMonthRates lRates = new SdhMonthRates();
            // Only the current month by the server's clock is checked, not the months the package
            // is sold for.
            lRates.Load(pRateNameID, DateTime.Now.Month, DateTime.Now.Year);
            // Lines with a product are the extras; the rest are the rate's own prices.
            List<SdhMonthRates.kRateVals> lExtras = lRates.mRateVals.Where(V => V.mProductID > 0).ToList();
            // All is true on an empty list, so a package with no extras passes. Example: 5 extras
            // pass on the own website (limit 10) but fail on other channels (limit 4).
            return lExtras.All(V => V.mRateType != (int)RateTypeConsts.PER_UNIT) && lExtras.Count <= (pOwnWebsite ? 10 : 4);
        }
    }

    public partial class SdhTaxes
    {
        /// <summary>The IDs of the taxes on a category.</summary>
        public static List<int> GetTaxIDs(int pProductTypeID)
        {
            return GetTaxInfos(pProductTypeID, -1).Select(T => T.mTaxID).ToList();
        }
    }

    /// <summary>A meal category (SdlMealCategories): whether its meals are charged on arrival.</summary>
    public partial class SdlMealCategory
    {
        public int MealCategoryID;
        public string Name = "";
        public bool ChargeOnArrival;

        /// <summary>Saves the meal category (a new one gets the next free ID).</summary>
        public bool Save()
        {
            // Success is judged only by SaveRow handing back an ID above 0.
            MealCategoryID = PosDb.SaveRow("SdlMealCategories", "MealCategoryID", MealCategoryID, false, new Dictionary<string, object>() { { "Name", Name ?? "" }, { "ChargeOnArrival", ChargeOnArrival } });
            return MealCategoryID > 0;
        }

        public static List<SdlMealCategory> LoadAll()
        {
            List<SdlMealCategory> lCategories = new List<SdlMealCategory>();
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                lDb.CreateCommand("SELECT MealCategoryID, Name, ChargeOnArrival FROM SdlMealCategories WITH (NOLOCK)", null);
                using (DbDataReader lReader = lDb.ExecuteReader())
                {
                    while (lReader.Read())
                    {
                        lCategories.Add(new SdlMealCategory() { MealCategoryID = lDb.SQLGetId(lReader, 0), Name = lDb.SQLGetString(lReader, 1), ChargeOnArrival = lDb.SQLGetBoolean(lReader, 2) });
                    }
                }
            }
            return lCategories;
        }
    }

    /// <summary>The interfaces the venue runs: the channel hub sync (SdVenue.CRSActive).</summary>
    public partial class SdlInterfaces
    {
        public bool CRSSync
        {
            get { return SdlCache.ActiveVenueFromDB.CRSActive; }
        }
    }

    /// <summary>Turns an object into JSON text for the log.</summary>
    public static partial class JsonExtensions
    {
        public static string ConvertJsonToString(object pValue)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(pValue);
        }
    }

    /// <summary>
    /// Columns of one row of a table, read on first use, that channel management reads and sets beside what the other parts load;
    /// Save writes the columns that were set.
    /// </summary>
    class ChannelRow
    {
        readonly string mTable, mKeyColumn;
        readonly int mKey;
        Dictionary<string, object> mValues;
        readonly Dictionary<string, object> mChanged = new Dictionary<string, object>();

        public ChannelRow(string pTable, string pKeyColumn, int pKey)
        {
            mTable = pTable;
            mKeyColumn = pKeyColumn;
            mKey = pKey;
        }

        /// <summary>
        /// A value that was set but not saved yet wins over the row read from the table. The row is
        /// read at most once until Save clears it.
        /// </summary>
        public T Get<T>(string pColumn)
        {
            object lValue;
            if (!mChanged.TryGetValue(pColumn, out lValue))
            {
                if (mValues == null)
                {
                    mValues = ReadRow(mTable, mKeyColumn, mKey);
                }
                // An unknown column leaves lValue null, so it reads as the type's empty value.
                // Read names ignore case, but set names in mChanged must match exactly to be
                // found.
                mValues.TryGetValue(pColumn, out lValue);
            }
            if (lValue == null)
            {
                // NULL gives "" for strings, DateTime.MinValue for dates and default otherwise (0,
                // false), so a NULL cannot be told from a stored 0 or false.
                return typeof(T) == typeof(string) ? (T)(object)"" : typeof(T) == typeof(DateTime) ? (T)(object)DateTime.MinValue : default(T);
            }
            // Database types are converted to T, e.g. a smallint column read as int. A value that
            // will not convert throws instead of giving a default.
            return (T)Convert.ChangeType(lValue, typeof(T));
        }

        public void Set(string pColumn, object pValue)
        {
            // The last value set for a column wins. Nothing reaches the table until Save.
            mChanged[pColumn] = pValue;
        }

        public void Save()
        {
            if (mChanged.Count == 0)
            {
                return;
            }
            try
            {
                using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
                {
                    // Each value goes as a parameter named after its column, so only column names
                    // that make valid parameter names can be set.
                    lDb.CreateCommand("UPDATE " + mTable + " SET " + String.Join(", ", mChanged.Keys.Select(C => C + "=@" + C)) + " WHERE " + mKeyColumn + "=" + mKey, null);
                    foreach (KeyValuePair<string, object> lColumn in mChanged)
                    {
                        // DateTime.MinValue is written as NULL, the reverse of Get, which reads
                        // NULL as DateTime.MinValue.
                        bool lNoDate = lColumn.Value is DateTime && (DateTime)lColumn.Value == DateTime.MinValue;
                        // Values other than int, bool, DateTime and decimal, strings and null
                        // among them, are typed as strings.
                        lDb.AddParameter("@" + lColumn.Key, lColumn.Value is int ? DbType.Int32 : lColumn.Value is bool ? DbType.Boolean : lColumn.Value is DateTime ? DbType.DateTime : lColumn.Value is decimal ? DbType.Decimal : DbType.String,
                                         lNoDate ? null : lColumn.Value, ParameterDirection.Input);
                    }
                    lDb.ExecuteNonQuery();
                }
                // The cache and the set values are dropped only after the update ran. After a
                // failure they are kept, so a retry writes the same values.
                mValues = null;
                mChanged.Clear();
            }
            catch (Exception ex)
            {
                // Logged and rethrown with the table and key, so callers get an exception rather
                // than a false.
                Utils.WriteLog(ex, Utils.LogType.EXCEPTION);
                throw new Exception("Could not save " + mTable + " " + mKey, ex);
            }
        }

        /// <summary>The row's columns by name (empty where there is no row); a failed read leaves nothing cached behind.</summary>
        public static Dictionary<string, object> ReadRow(string pTable, string pKeyColumn, int pKey)
        {
            // Column names ignore case, so Get("isactive") finds IsActive.
            Dictionary<string, object> lValues = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                lDb.CreateCommand("SELECT * FROM " + pTable + " WITH (NOLOCK) WHERE " + pKeyColumn + "=" + pKey, null);
                using (DbDataReader lReader = lDb.ExecuteReader())
                {
                    // No row leaves the dictionary empty. Get caches that empty result like any
                    // row, so every setting reads as its default.
                    if (lReader.Read())
                    {
                        for (int i = 0; i < lReader.FieldCount; i++)
                        {
                            lValues[lReader.GetName(i)] = lReader.IsDBNull(i) ? null : lReader.GetValue(i);
                        }
                    }
                }
            }
            return lValues;
        }

        /// <summary>The columns of the first row a query gives (nulls where there is no row or the column is NULL).</summary>
        public static object[] Read(string pSQL, int pCount)
        {
            // pCount must not exceed the query's columns, or GetValue throws.
            object[] lValues = new object[pCount];
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                lDb.CreateCommand(pSQL, null);
                using (DbDataReader lReader = lDb.ExecuteReader())
                {
                    if (lReader.Read())
                    {
                        for (int i = 0; i < pCount; i++)
                        {
                            // DBNull becomes null; LastDate relies on this to spot "no prices".
                            lValues[i] = lReader.IsDBNull(i) ? null : lReader.GetValue(i);
                        }
                    }
                }
            }
            return lValues;
        }
    }
}
