using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using SBase;
using SdlUtils.Enums;
using SdlUtils.Structs;

namespace SdlUtils
{
    /// <summary>A rate name (SdlRateNames).</summary>
    public partial class SdhRateName
    {
        public int RateNameID;
        public string Name = "";
        public string Description = "";
        public bool IsActive;
        public bool IsPackage;
        public bool ShowInPOS;

        /// <summary>The categories that the rate has prices for (SdRateValues: a category's own prices, or its products').</summary>
        public List<int> ProductTypeIDs
        {
            get
            {
                // A category's own rows carry its ProductTypeID, and a product's rows fall back to
                // the product's category. Rows with neither are left out.
                return PosDb.Rows("SELECT DISTINCT ISNULL(V.ProductTypeID, P.ProductTypeID) FROM SdRateValues V WITH (NOLOCK) LEFT JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID = V.ProductID " +
                                  "WHERE V.RateNameID = " + RateNameID + " AND ISNULL(V.ProductTypeID, P.ProductTypeID) IS NOT NULL", (D, R) => D.SQLGetId(R, 0));
            }
        }
    }

    public partial class SdhRateNames
    {
        public static List<SdhRateName> LoadAll()
        {
            return PosDb.Rows("SELECT RateNameID, Name, Description, IsActive, IsPackage, ShowInPOS FROM SdlRateNames WITH (NOLOCK) ORDER BY Name",
                (D, R) => new SdhRateName() { RateNameID = D.SQLGetId(R, 0), Name = D.SQLGetString(R, 1), Description = D.SQLGetString(R, 2), IsActive = D.SQLGetBoolean(R, 3), IsPackage = D.SQLGetBoolean(R, 4), ShowInPOS = D.SQLGetBoolean(R, 5) });
        }

        /// <summary>
        /// The IDs of the rate names of a kind (rates or packages) that have values for the product (or category) where given,
        /// active unless pInclInActive, and for the POS only those it shows.
        /// </summary>
        public static List<int> GetRateNameIDs(int pProductID, int pProductTypeID, RateConsts pKind, bool pInclInActive, bool pInternetOnly, ShAppTypes pAppType)
        {
            // Where both IDs are given, a row must match both of them.
            List<int> lPriced = PosDb.Rows("SELECT DISTINCT RateNameID FROM SdRateValues WITH (NOLOCK) WHERE 1=1" +
                                           (pProductID > 0 ? " AND ProductID=" + pProductID.ToString() : "") + (pProductTypeID > 0 ? " AND ProductTypeID=" + pProductTypeID.ToString() : ""),
                                           (D, R) => D.SQLGetId(R, 0));
            // With no product and no category, every rate name of the kind passes and lPriced is
            // not consulted.
            return SdlCache.RateNames.Where(N => N.IsPackage == (pKind == RateConsts.Package) && (pInclInActive || N.IsActive)
                                                && (pAppType != ShAppTypes.POS || N.ShowInPOS)
                                                && ((pProductID <= 0 && pProductTypeID <= 0) || lPriced.Contains(N.RateNameID)))
                                     .Select(N => N.RateNameID).ToList();
        }

        public static bool IsPackage(int pRateNameID)
        {
            return SdlCache.GetRateIsPackage(pRateNameID);
        }

        /// <summary>The active rooms that the rate has prices for (their own, or their category's) on a day from pStartDate to pEndDate.</summary>
        public static List<int> GetAccommodationProducts(int pRateNameID, DateTime pStartDate, DateTime pEndDate)
        {
            // A row joins its own product or, where ProductID is NULL, every product of its
            // category. Taking dates below the day after pEndDate makes the end day count whole,
            // at any hour.
            List<int> lPriced = PosDb.Rows("SELECT DISTINCT P.ProductID FROM SdRateValues V WITH (NOLOCK) INNER JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID = V.ProductID OR (V.ProductID IS NULL AND P.ProductTypeID = V.ProductTypeID) " +
                                           "WHERE V.RateNameID = " + pRateNameID + " AND V.RateDate >= '" + pStartDate.ToString("yyyy-MM-dd") + "' AND V.RateDate < '" + pEndDate.Date.AddDays(1).ToString("yyyy-MM-dd") + "'",
                                           (D, R) => D.SQLGetId(R, 0));
            return SdlCache.Products.Where(P => P.IsActive && lPriced.Contains(P.ProductID) && SdlCache.IsTypeAccommodation(P.ProductTypeID)).OrderBy(P => P.Name).Select(P => P.ProductID).ToList();
        }

        /// <summary>The rate names that may be charged for the product (any time).</summary>
        public static List<PosRateNames> GetRateNames(int pProductID, int pAccountID, RateConsts pRateType, bool pAccomOnly, bool pForConference, ShAppTypes pCurrentApp)
        {
            // A start of DateTime.MinValue turns the date filter off.
            return GetRateNames(pProductID, pAccountID, pRateType, pAccomOnly, pForConference, pCurrentApp, DateTime.MinValue, DateTime.MinValue);
        }

        /// <summary>
        /// The active rate names of the kind (rates or packages) that have prices for the product or its category (for any product
        /// where pProductID is 0 or less; for rooms where pAccomOnly), on a day of pStartDate to pEndDate where these are given;
        /// not the rates of a device (a POS terminal's own rate), the conference-only rates only for a conference, and for the
        /// point of sale only those it shows. pAccountID is the account charged, which does not narrow the rates.
        /// </summary>
        public static List<PosRateNames> GetRateNames(int pProductID, int pAccountID, RateConsts pRateType, bool pAccomOnly, bool pForConference, ShAppTypes pCurrentApp,
                                                      DateTime pStartDate, DateTime pEndDate)
        {
            string lWhere = "WHERE 1 = 1";
            if (pProductID > 0)
            {
                // This matches the product's own rows, or its category's rows that have no
                // product.
                lWhere += " AND (V.ProductID = " + pProductID + " OR (V.ProductID IS NULL AND V.ProductTypeID = " + SdlCache.GetProductTypeID(pProductID) + "))";
            }
            if (pAccomOnly)
            {
                // Rooms are told apart by the accommodation flag of the row's category (or of its
                // product's category).
                lWhere += " AND ISNULL(V.ProductTypeID, P.ProductTypeID) IN (SELECT ProductTypeID FROM SdlProductTypes WHERE IsAccommodation = " + DatabaseHandler.SQLBoolean(true) + ")";
            }
            if (pStartDate > DateTime.MinValue)
            {
                // Only pStartDate switches this filter on, and pEndDate is then taken as the last
                // day.
                lWhere += " AND V.RateDate >= '" + pStartDate.ToString("yyyy-MM-dd") + "' AND V.RateDate < '" + pEndDate.Date.AddDays(1).ToString("yyyy-MM-dd") + "'";
            }
            List<int> lPriced = PosDb.Rows("SELECT DISTINCT V.RateNameID FROM SdRateValues V WITH (NOLOCK) LEFT JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID = V.ProductID " + lWhere, (D, R) => D.SQLGetId(R, 0));
            // Rate names that a terminal uses as its own rate are never offered here.
            List<int> lDeviceRates = SdlCache.Terminals.Select(T => T.RateNameID).ToList();
            return SdlCache.RateNames.Where(N => N.IsActive && N.IsPackage == (pRateType == RateConsts.Package) && lPriced.Contains(N.RateNameID) && !lDeviceRates.Contains(N.RateNameID)
                                                && (pForConference || !N.ConfOnlyRate) && (pCurrentApp != ShAppTypes.POS || N.ShowInPOS))
                                     .Select(N => new PosRateNames() { RateNameID = N.RateNameID, Name = N.Name, Description = N.Description, IsPackage = N.IsPackage }).ToList();
        }

        public static bool IsPackageFromDB(int pRateNameID)
        {
            // This reads the database and not the cache; an unknown ID gives false.
            return PosDb.Rows("SELECT IsPackage FROM SdlRateNames WHERE RateNameID=" + pRateNameID.ToString(), (D, R) => D.SQLGetBoolean(R, 0)).FirstOrDefault();
        }
    }

    /// <summary>A month of a rate name's prices (SdRateValues, one row a product and day).</summary>
    public partial class SdhMonthRates
    {
        /// <summary>The prices of one product (or room category) for each day of the month.</summary>
        public partial class kRateVals
        {
            public int mProductID;
            public int mProductTypeID;
            public int mRateType;
            /// <summary>
            /// There is always one slot for each of 31 days, indexed by day - 1 whatever the
            /// month's length. Days past the month's end stay 0.
            /// </summary>
            public List<decimal> mUnit = new List<decimal>(new decimal[31]);
            public List<decimal> mAdultpp = new List<decimal>(new decimal[31]);
            public List<decimal> mChild1pp = new List<decimal>(new decimal[31]);
            public List<decimal> mChild2pp = new List<decimal>(new decimal[31]);
            public List<decimal> mChild3pp = new List<decimal>(new decimal[31]);

            // a JSON body fills the day lists afresh (Json.NET adds to a list that holds days already); a list it leaves out keeps 31 days
            [System.Runtime.Serialization.OnDeserializing]
            void clearDays(System.Runtime.Serialization.StreamingContext pContext)
            {
                dayLists().ForEach(L => L.Clear());
            }

            /// <summary>
            /// Each day list is padded back up to 31 with zeros (0 in a List&lt;int&gt;), so a body
            /// that sent fewer days, or none, can still be indexed by day - 1. A list with more
            /// than 31 days keeps them all.
            /// </summary>
            [System.Runtime.Serialization.OnDeserialized]
            void fillDays(System.Runtime.Serialization.StreamingContext pContext)
            {
                foreach (System.Collections.IList lDays in dayLists())
                {
                    while (lDays.Count < 31)
                    {
                        lDays.Add(lDays is List<int> ? (object)0 : 0m);
                    }
                }
            }

            List<System.Collections.IList> dayLists()
            {
                // Every public field that holds a list counts, whether it is a decimal or an int
                // list, and whichever part of the partial class declares it. Int fields such as
                // mProductID are not lists and drop out.
                return GetType().GetFields().Select(F => F.GetValue(this) as System.Collections.IList).Where(L => L != null).ToList();
            }
        }

        public int RateNameID;
        public List<kRateVals> mRateVals = new List<kRateVals>();

        /// <summary>Loads the rate name's prices for a month; true where the month has any.</summary>
        public bool Load(int pRateNameID, int pMonth, int pYear)
        {
            RateNameID = pRateNameID;
            // A fresh list on each call, so a reused object does not keep the previous month's
            // products.
            mRateVals = new List<kRateVals>();
            DateTime lFrom = new DateTime(pYear, pMonth, 1);
            foreach (var lRow in PosDb.Rows("SELECT ProductID, ProductTypeID, RateType, RateDate, Unit, Adultpp, Child1pp, Child2pp, Child3pp FROM SdRateValues WITH (NOLOCK) WHERE RateNameID=" + pRateNameID.ToString() +
                                            " AND RateDate>='" + lFrom.ToString("yyyy-MM-dd") + "' AND RateDate<'" + lFrom.AddMonths(1).ToString("yyyy-MM-dd") + "'",
                                            (D, R) => new object[] { D.SQLGetId(R, 0), D.SQLGetId(R, 1), D.SQLGetId(R, 2), D.SQLGetDateTime(R, 3), D.SQLGetDecimal(R, 4), D.SQLGetDecimal(R, 5), D.SQLGetDecimal(R, 6), D.SQLGetDecimal(R, 7), D.SQLGetDecimal(R, 8) }))
            {
                // One kRateVals is made for each product and category pair. The RateType of the
                // first row read for the pair stands for the whole month.
                kRateVals lVals = mRateVals.FirstOrDefault(V => V.mProductID == (int)lRow[0] && V.mProductTypeID == (int)lRow[1]);
                if (lVals == null)
                {
                    lVals = new kRateVals() { mProductID = (int)lRow[0], mProductTypeID = (int)lRow[1], mRateType = (int)lRow[2] };
                    mRateVals.Add(lVals);
                }
                // The day index is zero-based: the 1st of the month goes to slot 0.
                int lDay = ((DateTime)lRow[3]).Day - 1;
                lVals.mUnit[lDay] = (decimal)lRow[4];
                lVals.mAdultpp[lDay] = (decimal)lRow[5];
                lVals.mChild1pp[lDay] = (decimal)lRow[6];
                lVals.mChild2pp[lDay] = (decimal)lRow[7];
                lVals.mChild3pp[lDay] = (decimal)lRow[8];
            }
            return mRateVals.Count > 0;
        }

        /// <summary>The month's prices of the product: its own, else its category's (prices without a product); null where it has none.</summary>
        public kRateVals GetRateVals(int pProductID)
        {
            int lTypeID = SdlCache.GetProductTypeID(pProductID);
            // The product's own prices are tried first, then the category's rows that have no
            // product.
            return mRateVals.FirstOrDefault(V => V.mProductID == pProductID) ?? mRateVals.FirstOrDefault(V => V.mProductID <= 0 && V.mProductTypeID == lTypeID);
        }

        /// <summary>The product's price on a date under a rate name (per unit, or per adult where charged per person).</summary>
        public static decimal GetProductPriceForDate(int pRateNameID, int pProductID, DateTime pDate)
        {
            SdhMonthRates lRates = new SdhMonthRates();
            // The result of Load is not checked; a month without prices gives 0 through
            // GetProductPrice.
            lRates.Load(pRateNameID, pDate.Month, pDate.Year);
            return lRates.GetProductPrice(pProductID, pDate);
        }

        /// <summary>The product's price on a day of the loaded month (per unit, or per adult where charged per person); 0 where it has none.</summary>
        public decimal GetProductPrice(int pProductID, DateTime pDate)
        {
            kRateVals lVals = GetRateVals(pProductID);
            if (lVals == null)
            {
                return 0;
            }
            // PER_PERSON gives the price for one adult, and any other type gives the unit price.
            return lVals.mRateType == (int)RateTypeConsts.PER_PERSON ? lVals.mAdultpp[pDate.Day - 1] : lVals.mUnit[pDate.Day - 1];
        }

        #region Rate setup

        /// <summary>
        /// A child rate's prices worked out from its parent's (pRateVals, a product's month under the parent rate): each price
        /// that the parent has is the parent's times the child's ParentPercentage / 100 plus its ParentAmount (SdlRateNames).
        /// </summary>
        public static kRateVals GetRateValsFromParent(int pChildRateNameID, kRateVals pRateVals)
        {
            // A NULL parent is read as -1, so a rate without a parent fails the check below.
            var lRule = PosDb.Rows("SELECT ParentRateNameID, ParentPercentage, ParentAmount FROM SdlRateNames WITH (NOLOCK) WHERE RateNameID=" + pChildRateNameID,
                                   (D, R) => new { ParentID = R.IsDBNull(0) ? -1 : D.SQLGetId(R, 0), Percentage = D.SQLGetDecimal(R, 1), Amount = D.SQLGetDecimal(R, 2) }).FirstOrDefault();
            if (lRule == null || lRule.ParentID <= 0)
            {
                throw new ApplicationException("Rate " + pChildRateNameID + " is not worked out from another rate");
            }
            // For example, a parent price of 200 at 90 percent plus 5 gives 200 * 90 / 100 + 5 =
            // 185.00. Rounding is to cents, half away from zero, so 100.125 gives 100.13. A 0
            // stays 0, so days that the parent has no price for stay unpriced.
            Func<decimal, decimal> lChildPrice = P => P == 0 ? 0 : Math.Round(P * lRule.Percentage / 100 + lRule.Amount, 2, MidpointRounding.AwayFromZero);
            kRateVals lVals = new kRateVals();
            foreach (System.Reflection.FieldInfo lField in typeof(kRateVals).GetFields())
            {
                object lValue = lField.GetValue(pRateVals);
                // Int lists are copied so that the child shares no list with the parent. Other
                // fields, such as the IDs, take the parent's values.
                lField.SetValue(lVals, lValue is List<decimal> ? ((List<decimal>)lValue).Select(lChildPrice).ToList() : lValue is List<int> ? new List<int>((List<int>)lValue) : lValue);
            }
            // The copy above took the parent's rate name, so the child's is set afterwards.
            lVals.mRateNameID = pChildRateNameID;
            return lVals;
        }

        /// <summary>
        /// Saves the prices the rate calculator worked out: each product's prices on every day of its period under the rate
        /// (its other prices of those days stay). False, with nothing saved, where the rate, a product or a period is wrong.
        /// </summary>
        public static bool SaveCalculateAllRatesData(List<CalculateProdRatesItem> pProducts, int pRateNameID, int pActiveUserID)
        {
            List<CalculateProdRatesItem> lItems = pProducts ?? new List<CalculateProdRatesItem>();
            // Every item is checked before anything is written, so a single bad item leaves the
            // table as it was.
            if (!SdlCache.RateNames.Any(N => N.RateNameID == pRateNameID) || lItems.Any(I => SdlCache.GetProduct(I.ProductID) == null || I.EndDate.Date < I.StartDate.Date))
            {
                return false;
            }
            // Invariant culture keeps the decimal point a dot whatever the machine's culture is.
            Func<decimal, string> lSql = V => V.ToString(System.Globalization.CultureInfo.InvariantCulture);
            foreach (CalculateProdRatesItem lItem in lItems)
            {
                int lTypeID = lItem.ProductTypeID > 0 ? lItem.ProductTypeID : SdlCache.GetProduct(lItem.ProductID).ProductTypeID;
                // Only rows of this product are touched; the category's rows without a product
                // stay as they are.
                string lWhere = " WHERE RateNameID=" + pRateNameID + " AND ProductID=" + lItem.ProductID + " AND RateDate>='" + lItem.StartDate.ToString("yyyy-MM-dd") + "' AND RateDate<'" +
                                lItem.EndDate.Date.AddDays(1).ToString("yyyy-MM-dd") + "'";
                string lPrices = lItem.RateType + ", " + lSql(lItem.Unit) + ", " + lSql(lItem.Adultpp) + ", " + lSql(lItem.Child1pp) + ", " + lSql(lItem.Child2pp) + ", " + lSql(lItem.Child3pp);
                // The days already stored are read before the update, so only the days missing are
                // inserted below.
                List<DateTime> lStored = PosDb.Rows("SELECT RateDate FROM SdRateValues" + lWhere, (D, R) => D.SQLGetDateTime(R, 0).Date);
                PosDb.Execute("UPDATE SdRateValues SET ProductTypeID=" + lTypeID + ", RateType=" + lItem.RateType + ", Unit=" + lSql(lItem.Unit) + ", Adultpp=" + lSql(lItem.Adultpp) + ", Child1pp=" +
                              lSql(lItem.Child1pp) + ", Child2pp=" + lSql(lItem.Child2pp) + ", Child3pp=" + lSql(lItem.Child3pp) + lWhere);
                List<string> lNew = new List<string>();
                // Both ends count: a period from the 1st to the 3rd covers 3 days.
                for (DateTime lDay = lItem.StartDate.Date; lDay <= lItem.EndDate.Date; lDay = lDay.AddDays(1))
                {
                    if (!lStored.Contains(lDay))
                    {
                        lNew.Add("(" + pRateNameID + ", " + lItem.ProductID + ", " + lTypeID + ", '" + lDay.ToString("yyyy-MM-dd") + "', " + lPrices + ")");
                    }
                }
                if (lNew.Count > 0)
                {
                    // All the item's missing days go in a single INSERT with many rows.
                    PosDb.Execute("INSERT INTO SdRateValues (RateNameID, ProductID, ProductTypeID, RateDate, RateType, Unit, Adultpp, Child1pp, Child2pp, Child3pp) VALUES " + String.Join(", ", lNew.ToArray()));
                }
            }
            SdlActivityLog.AddActivity("Calculated prices of " + lItems.Count + " products saved for rate " + pRateNameID, ActivityCategory.Rates, pRateNameID, pActiveUserID);
            return true;
        }

        /// <summary>
        /// Copies a month's prices of a rate (the month of pFromDate; rooms where pIsAccom, else the other products) to pMonths
        /// months from pStartDate's. Each day takes the prices of the same day of the month, or with pRetainPattern of the
        /// nearest day of the same weekday, so that weekends stay weekends.
        /// </summary>
        public static ResponseStruct CopyToOtherMonths(DateTime pFromDate, DateTime pStartDate, int pMonths, bool pRetainPattern, int pRateNameID, bool pIsAccom, int pActiveUserID)
        {
            ResponseStruct lResponse = new ResponseStruct() { ID = pRateNameID, CaptionText = "Copy rates", MessageText = "" };
            DateTime lFrom = new DateTime(pFromDate.Year, pFromDate.Month, 1);
            // pIsAccom picks the rows of room categories, or else the others. A row whose
            // ProductTypeID is NULL matches neither IN nor NOT IN, so it is never copied.
            string lTypes = " AND ProductTypeID " + (pIsAccom ? "" : "NOT ") + "IN (SELECT T.ProductTypeID FROM SdlProductTypes T WHERE T.IsAccommodation=" + DatabaseHandler.SQLBoolean(true) + ")";
            string lSource = " WHERE RateNameID=" + pRateNameID + lTypes;
            // Nothing is copied where pMonths is below 1 or the source month has no rows of the
            // kind.
            if (pMonths < 1 || Utils.CountRows("SdRateValues", lSource + " AND RateDate>='" + lFrom.ToString("yyyy-MM-dd") + "' AND RateDate<'" + lFrom.AddMonths(1).ToString("yyyy-MM-dd") + "'") == 0)
            {
                lResponse.MessageText = "There are no prices in " + lFrom.ToString("MMMM yyyy") + " to copy";
                return lResponse;
            }
            // The column list comes from the schema, so every column but RateDate is copied,
            // including columns this code does not name.
            List<string> lColumns = PosDb.Rows("SELECT COLUMN_NAME FROM INFORMATION_SCHEMA.COLUMNS WHERE LOWER(TABLE_NAME)='sdratevalues'", (D, R) => D.SQLGetString(R, 0))
                                         .Where(C => !C.Equals("RateDate", StringComparison.OrdinalIgnoreCase)).ToList();
            string lColumnList = String.Join(", ", lColumns.ToArray());
            for (int lMonth = 0; lMonth < pMonths; lMonth++)
            {
                DateTime lTo = new DateTime(pStartDate.Year, pStartDate.Month, 1).AddMonths(lMonth);
                // The source month is skipped so that its own rows are not deleted, but it still
                // counts as one of pMonths.
                if (lTo == lFrom)
                {
                    continue;
                }
                // The target month's rows of the same kind are removed first, so the copy replaces
                // them.
                PosDb.Execute("DELETE FROM SdRateValues" + lSource + " AND RateDate>='" + lTo.ToString("yyyy-MM-dd") + "' AND RateDate<'" + lTo.AddMonths(1).ToString("yyyy-MM-dd") + "'");
                for (DateTime lDay = lTo; lDay < lTo.AddMonths(1); lDay = lDay.AddDays(1))
                {
                    // A day past the source month's end takes the source's last day: copying a
                    // 30-day month into a 31-day one, the 31st takes the 30th.
                    DateTime lCopied = lFrom.AddDays(Math.Min(lDay.Day, DateTime.DaysInMonth(lFrom.Year, lFrom.Month)) - 1);
                    if (pRetainPattern)
                    {
                        // lShift is how many days (0 to 6) forward the same weekday lies. Above 3,
                        // the code goes back 7 - lShift days instead. For a Saturday target copied
                        // from a Monday, (6 - 1 + 7) % 7 = 5, which becomes -2, the Saturday
                        // before.
                        int lShift = ((int)lDay.DayOfWeek - (int)lCopied.DayOfWeek + 7) % 7;
                        lCopied = lCopied.AddDays(lShift > 3 ? lShift - 7 : lShift);
                        // A week is added or taken off to keep the copied day inside the source
                        // month.
                        lCopied = lCopied < lFrom ? lCopied.AddDays(7) : lCopied >= lFrom.AddMonths(1) ? lCopied.AddDays(-7) : lCopied;
                    }
                    // A source day with no rows copies nothing to its target day.
                    PosDb.Execute("INSERT INTO SdRateValues (" + lColumnList + ", RateDate) SELECT " + lColumnList + ", '" + lDay.ToString("yyyy-MM-dd") + "' FROM SdRateValues" + lSource +
                                  " AND RateDate='" + lCopied.ToString("yyyy-MM-dd") + "'");
                }
            }
            SdlActivityLog.AddActivity("Prices of rate " + pRateNameID + " for " + lFrom.ToString("MMMM yyyy") + " copied to " + pMonths + " months from " + pStartDate.ToString("MMMM yyyy"),
                                       ActivityCategory.Rates, pRateNameID, pActiveUserID);
            lResponse.Result = true;
            lResponse.MessageText = "Prices copied to " + pMonths + " months";
            return lResponse;
        }

        int mMonth;
        int mYear;

        /// <summary>The price columns of SdRateValues, in the order that dayPrices gives a day's prices.</summary>
        static readonly string[] kPriceColumns = { "Unit", "Adultpp", "Child1pp", "Child2pp", "Child3pp", "Adult1", "Adult2", "Adult3", "Adult4", "Adult5", "Adult6", "Adult7", "Adult8", "Adult9p",
                                                   "Child1", "Child2", "Child3" };

        static decimal[] dayPrices(kRateVals pVals, int pDay)
        {
            // pDay is the zero-based day, from 0 to 30.
            return new[] { pVals.mUnit, pVals.mAdultpp, pVals.mChild1pp, pVals.mChild2pp, pVals.mChild3pp, pVals.mAdult1, pVals.mAdult2, pVals.mAdult3, pVals.mAdult4, pVals.mAdult5, pVals.mAdult6,
                           pVals.mAdult7, pVals.mAdult8, pVals.mAdult9p, pVals.mChild1, pVals.mChild2, pVals.mChild3 }.Select(L => L[pDay]).ToArray();
        }

        /// <summary>
        /// Readies the prices a screen sent for saving: each list of a product's prices keeps the 31 days last sent (Json.NET
        /// adds the days it reads to those a new kRateVals holds), and the month, year and rate name are its first product's.
        /// </summary>
        public static void SetPrivateVarsForSave(ref SdhMonthRates pMonthRates)
        {
            pMonthRates.mRateVals = pMonthRates.mRateVals ?? new List<kRateVals>();
            foreach (kRateVals lVals in pMonthRates.mRateVals)
            {
                foreach (System.Reflection.FieldInfo lField in typeof(kRateVals).GetFields())
                {
                    List<decimal> lPrices = lField.GetValue(lVals) as List<decimal>;
                    List<int> lNumbers = lField.GetValue(lVals) as List<int>;
                    if (lPrices != null)
                    {
                        // This keeps the last 31 entries and pads with zeros up to 31. For
                        // example, 62 entries keep the last 31, while 20 entries keep those 20
                        // followed by 11 zeros.
                        lField.SetValue(lVals, lPrices.Skip(Math.Max(0, lPrices.Count - 31)).Concat(new decimal[31]).Take(31).ToList());
                    }
                    else if (lNumbers != null)
                    {
                        lField.SetValue(lVals, lNumbers.Skip(Math.Max(0, lNumbers.Count - 31)).Concat(new int[31]).Take(31).ToList());
                    }
                }
            }
            kRateVals lFirst = pMonthRates.mRateVals.FirstOrDefault();
            if (lFirst != null)
            {
                // All products are saved under the first product's month and year.
                pMonthRates.mMonth = lFirst.mMonth;
                pMonthRates.mYear = lFirst.mYear;
                // The rate name is taken from the first product only where none is set already.
                pMonthRates.RateNameID = pMonthRates.RateNameID > 0 ? pMonthRates.RateNameID : lFirst.mRateNameID;
            }
        }

        /// <summary>
        /// Saves the month's prices under the rate name: those of pProductID where it is given, else those of the room
        /// categories where pIsAccom (prices without a product) or of the products; each day's prices replace the day's
        /// stored ones. Logged where pLog. False where the rate name, the month or a product is not known.
        /// </summary>
        public bool Save(bool pIsAccom, int pProductID, bool pLog)
        {
            // A given product picks its own prices. Otherwise pIsAccom picks the category rows (no
            // product) and its absence picks the product rows.
            List<kRateVals> lSaved = (mRateVals ?? new List<kRateVals>()).Where(V => pProductID > 0 ? V.mProductID == pProductID : pIsAccom == (V.mProductID <= 0)).ToList();
            // Every check runs before anything is written, so a bad product or category leaves the
            // month as it was.
            if (!SdlCache.RateNames.Any(N => N.RateNameID == RateNameID) || mMonth < 1 || mMonth > 12 || mYear < 2000 || lSaved.Count == 0 ||
                lSaved.Any(V => V.mProductID > 0 ? SdlCache.GetProduct(V.mProductID) == null : SdlCache.GetProductType(V.mProductTypeID) == null))
            {
                return false;
            }
            DateTime lFrom = new DateTime(mYear, mMonth, 1);
            foreach (kRateVals lVals in lSaved)
            {
                // Only the real days of the month are written; slots past the month's end are not.
                for (DateTime lDay = lFrom; lDay < lFrom.AddMonths(1); lDay = lDay.AddDays(1))
                {
                    // Product rows take the product's current category, not the one that was sent.
                    saveDay(RateNameID, lVals.mProductID, lVals.mProductID > 0 ? SdlCache.GetProductTypeID(lVals.mProductID) : lVals.mProductTypeID, lVals.mRateType, lDay,
                            dayPrices(lVals, lDay.Day - 1), lVals.mQuantity[lDay.Day - 1]);
                }
            }
            if (pLog)
            {
                SdlActivityLog.AddActivity("Prices of rate " + RateNameID + " for " + lFrom.ToString("MMMM yyyy") + " saved", ActivityCategory.Rates, RateNameID, -1);
            }
            return true;
        }

        /// <summary>Writes a day's prices (in the order of kPriceColumns) of a product, or of a category where pProductID is none, under a rate name, in place of those it had.</summary>
        internal static void saveDay(int pRateNameID, int pProductID, int pProductTypeID, int pRateType, DateTime pDay, decimal[] pPrices, int pQuantity)
        {
            // Delete-then-insert keeps one row for each rate, product (or category without a
            // product) and day.
            PosDb.Execute("DELETE FROM SdRateValues WHERE RateNameID=" + pRateNameID + " AND " + (pProductID > 0 ? "ProductID=" + pProductID : "ProductID IS NULL AND ProductTypeID=" + pProductTypeID) +
                          " AND RateDate='" + pDay.ToString("yyyy-MM-dd") + "'");
            PosDb.Execute("INSERT INTO SdRateValues (RateNameID, ProductID, ProductTypeID, RateType, RateDate, Quantity, " + String.Join(", ", kPriceColumns) + ") VALUES (" + pRateNameID + ", " +
                          SdlBase.SdlDB.SQLSetIdStr(pProductID) + ", " + pProductTypeID + ", " + pRateType + ", '" + pDay.ToString("yyyy-MM-dd") + "', " + pQuantity + ", " +
                          String.Join(", ", pPrices.Select(P => P.ToString(System.Globalization.CultureInfo.InvariantCulture)).ToArray()) + ")");
        }

        #endregion

        #region Rate API

        /// <summary>A day's prices of a rate name for a room category (or a product), and the units it offers, as the rate API reads and writes them.</summary>
        public class APIRateValues
        {
            public int RateNameID;
            public int ProductTypeID;
            public int ProductID = -1;
            public DateTime RateDate;
            public int RateType;
            public decimal Unit;
            public decimal Adultpp;
            public decimal Child1pp;
            public decimal Child2pp;
            public decimal Child3pp;
            public int Quantity;
        }

        /// <summary>The prices of the rate names in the month, a category (or product) and day a line.</summary>
        public static List<APIRateValues> GetAPIRateValues(int pMonth, int pYear, List<int> pRateNameIDs)
        {
            DateTime lFrom = new DateTime(pYear, pMonth, 1);
            // An empty or null list becomes IN (-1), because SQL rejects an empty IN list.
            List<int> lRates = (pRateNameIDs ?? new List<int>()).DefaultIfEmpty(-1).ToList();
            return PosDb.Rows("SELECT RateNameID, ProductTypeID, ProductID, RateDate, RateType, Unit, Adultpp, Child1pp, Child2pp, Child3pp, Quantity FROM SdRateValues WITH (NOLOCK) WHERE RateNameID IN (" +
                              String.Join(",", lRates) + ") AND RateDate >= '" + lFrom.ToString("yyyy-MM-dd") + "' AND RateDate < '" + lFrom.AddMonths(1).ToString("yyyy-MM-dd") + "' ORDER BY RateNameID, ProductTypeID, ProductID, RateDate",
                (D, R) => new APIRateValues()
                {
                    RateNameID = D.SQLGetId(R, 0), ProductTypeID = D.SQLGetId(R, 1), ProductID = R.IsDBNull(2) ? -1 : D.SQLGetId(R, 2), RateDate = D.SQLGetDateTime(R, 3), RateType = D.SQLGetId(R, 4),
                    Unit = D.SQLGetDecimal(R, 5), Adultpp = D.SQLGetDecimal(R, 6), Child1pp = D.SQLGetDecimal(R, 7), Child2pp = D.SQLGetDecimal(R, 8), Child3pp = D.SQLGetDecimal(R, 9), Quantity = D.SQLGetId(R, 10)
                });
        }

        /// <summary>
        /// Saves prices that a channel of the venue sent (its prices per number of guests stay); false, with nothing saved,
        /// where the channel is not one of the venue's on the hub, or a rate name or category is not known.
        /// </summary>
        public static bool SaveAPIRates(List<APIRateValues> pRates, int pChannelID)
        {
            List<APIRateValues> lRates = pRates ?? new List<APIRateValues>();
            // Every value is checked before anything is written.
            if (!(SdlCache.IsOnlineChannel(pChannelID) || SdlCache.IsOwnWebsiteChannel(pChannelID)) ||
                lRates.Any(V => !SdlCache.RateNames.Any(N => N.RateNameID == V.RateNameID) || (V.ProductID > 0 ? SdlCache.GetProduct(V.ProductID) == null : SdlCache.GetProductType(V.ProductTypeID) == null)))
            {
                return false;
            }
            Func<decimal, string> lSql = V => V.ToString(System.Globalization.CultureInfo.InvariantCulture);
            foreach (APIRateValues lValue in lRates)
            {
                int lTypeID = lValue.ProductID > 0 ? SdlCache.GetProductTypeID(lValue.ProductID) : lValue.ProductTypeID;
                string lWhere = " WHERE RateNameID=" + lValue.RateNameID + " AND " + (lValue.ProductID > 0 ? "ProductID=" + lValue.ProductID : "ProductID IS NULL AND ProductTypeID=" + lTypeID) +
                                " AND RateDate='" + lValue.RateDate.ToString("yyyy-MM-dd") + "'";
                string lPrices = "RateType=" + lValue.RateType + ", Unit=" + lSql(lValue.Unit) + ", Adultpp=" + lSql(lValue.Adultpp) + ", Child1pp=" + lSql(lValue.Child1pp) + ", Child2pp=" +
                                 lSql(lValue.Child2pp) + ", Child3pp=" + lSql(lValue.Child3pp) + ", Quantity=" + lValue.Quantity;
                // An existing row is updated and keeps its prices per number of guests. Where no
                // row matched, saveDay inserts one, with those prices at 0: 17 columns, 5 given
                // and 12 zeros.
                if (PosDb.Execute("UPDATE SdRateValues SET " + lPrices + lWhere) == 0)
                {
                    saveDay(lValue.RateNameID, lValue.ProductID, lTypeID, lValue.RateType, lValue.RateDate.Date,
                            new[] { lValue.Unit, lValue.Adultpp, lValue.Child1pp, lValue.Child2pp, lValue.Child3pp }.Concat(new decimal[kPriceColumns.Length - 5]).ToArray(), lValue.Quantity);
                }
            }
            SdlActivityLog.AddActivity(lRates.Count + " prices saved from channel " + pChannelID, ActivityCategory.Rates, pChannelID, -1);
            return true;
        }

        #endregion

        /// <summary>The rate name's prices from pStartDate to pEndDate of the category's products (or of the category itself, named as the category, product 0), a product and day a line.</summary>
        public static List<DateControls.RateDisplayDetails> GetRateDisplayDetails(int pRateNameID, int pProductTypeID, DateTime pStartDate, DateTime pEndDate)
        {
            // A category's rows have no product, so they take the category's name. Their NULL
            // P.Name sorts first in SQL Server.
            return PosDb.Rows("SELECT V.RateDate, V.ProductID, ISNULL(P.Name, T.Name), V.RateType, V.Unit, V.Adultpp, V.Child1pp, V.Child2pp, V.Child3pp FROM SdRateValues V WITH (NOLOCK) " +
                              "LEFT JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID = V.ProductID LEFT JOIN SdlProductTypes T WITH (NOLOCK) ON T.ProductTypeID = V.ProductTypeID " +
                              "WHERE V.RateNameID = " + pRateNameID + " AND ISNULL(V.ProductTypeID, P.ProductTypeID) = " + pProductTypeID + " AND V.RateDate >= '" + pStartDate.ToString("yyyy-MM-dd") +
                              "' AND V.RateDate < '" + pEndDate.Date.AddDays(1).ToString("yyyy-MM-dd") + "' ORDER BY P.Name, V.RateDate",
                (D, R) => new DateControls.RateDisplayDetails()
                {
                    RateDate = D.SQLGetDateTime(R, 0), ProductID = D.SQLGetId(R, 1), ProductName = D.SQLGetString(R, 2), RateType = D.SQLGetId(R, 3), Unit = D.SQLGetDecimal(R, 4),
                    Adultpp = D.SQLGetDecimal(R, 5), Child1pp = D.SQLGetDecimal(R, 6), Child2pp = D.SQLGetDecimal(R, 7), Child3pp = D.SQLGetDecimal(R, 8)
                });
        }

        /// <summary>True where the rate has prices for the product (its own, or its category's).</summary>
        public static bool IsRateLinkedToProduct(int pProductID, int pRateNameID)
        {
            // Counts the product's own rows and its category's rows that have no product.
            return Utils.CountRows("SdRateValues", "WHERE RateNameID = " + pRateNameID + " AND (ProductID = " + pProductID + " OR (ProductID IS NULL AND ProductTypeID = " + SdlCache.GetProductTypeID(pProductID) + "))") > 0;
        }

        /// <summary>How the product is charged under a rate name on a date: by its own prices, else its category's (per unit where it has none).</summary>
        public static RateTypeConsts GetRateType(int pProductID, int pRateNameID, DateTime pDate)
        {
            SdhMonthRates lRates = new SdhMonthRates();
            lRates.Load(pRateNameID, pDate.Month, pDate.Year);
            kRateVals lVals = lRates.GetRateVals(pProductID);
            // Without prices for the product in that month, it is charged per unit.
            return lVals == null ? RateTypeConsts.PER_UNIT : (RateTypeConsts)lVals.mRateType;
        }
    }

    /// <summary>
    /// A POS rate rule (SdlPOSRateRules): a special that puts a product on a tab for free on some weekdays and hours.
    /// POSRateRuleID is the kind of rule: 1 a product price, 2 a product of a category, 3/4 a tab total of at least
    /// ReplaceValue3, 5/6 at least ReplaceValue1 items of a category, 7 any item of a category.
    /// </summary>
    public partial class SdlPOSRateRules
    {
        public int POSRateRuleLinkID;
        public int POSRateRuleID;
        public string Description = "";
        public string TerminalNo = "";
        public string WeekDays = "";
        public string ValueFrom = "";
        public string ValueTo = "";
        public int ProductID;
        public int ProductTypeID;
        public decimal ReplaceValue1;
        public decimal ReplaceValue3;
        public bool IsActive;

        /// <summary>The rules of a kind (all for -1), of a terminal (and of none where pInclNoTerminal), active unless pInclInActive.</summary>
        public static List<SdlPOSRateRules> LoadAll(int pPOSRateRuleID, bool pInclNoTerminal, bool pInclInActive, string pTerminalNo)
        {
            string lWhere = " WHERE 1=1";
            if (pPOSRateRuleID > 0)
            {
                lWhere += " AND POSRateRuleID=" + pPOSRateRuleID.ToString();
            }
            if (!pInclInActive)
            {
                lWhere += " AND IsActive=" + DatabaseHandler.SQLBoolean(true);
            }
            if (!String.IsNullOrEmpty(pTerminalNo))
            {
                lWhere += " AND (TerminalNo=" + Utils.SQLString(pTerminalNo.Trim(), false) + (pInclNoTerminal ? " OR TerminalNo IS NULL OR TerminalNo=''" : "") + ")";
            }
            return PosDb.Rows("SELECT POSRateRuleLinkID, POSRateRuleID, Description, TerminalNo, WeekDays, ValueFrom, ValueTo, ProductID, ProductTypeID, ReplaceValue1, ReplaceValue3, IsActive FROM SdlPOSRateRules WITH (NOLOCK)" + lWhere + " ORDER BY POSRateRuleLinkID",
                (D, R) => new SdlPOSRateRules()
                {
                    POSRateRuleLinkID = D.SQLGetId(R, 0), POSRateRuleID = D.SQLGetId(R, 1), Description = D.SQLGetString(R, 2), TerminalNo = D.SQLGetString(R, 3), WeekDays = D.SQLGetString(R, 4),
                    ValueFrom = D.SQLGetString(R, 5), ValueTo = D.SQLGetString(R, 6), ProductID = D.SQLGetId(R, 7), ProductTypeID = D.SQLGetId(R, 8), ReplaceValue1 = D.SQLGetDecimal(R, 9),
                    ReplaceValue3 = D.SQLGetDecimal(R, 10), IsActive = D.SQLGetBoolean(R, 11)
                });
        }

        /// <summary>Every rule, the inactive ones too (the rate screen's list).</summary>
        public static List<SdlPOSRateRules> Load()
        {
            return LoadAll(-1, true, true, "");
        }

        /// <summary>True where another active rule of the same kind stands for the same terminal, product, category, days and hours.</summary>
        public static bool CheckRuleExist(SdlPOSRateRules pRule)
        {
            // Only active rules of the same kind are compared. Terminals are compared trimmed, and
            // null fields of pRule count as "".
            return LoadAll(pRule.POSRateRuleID, true, false, "").Any(R => R.POSRateRuleLinkID != pRule.POSRateRuleLinkID && R.TerminalNo.Trim() == (pRule.TerminalNo ?? "").Trim() &&
                                                                        R.ProductID == pRule.ProductID && R.ProductTypeID == pRule.ProductTypeID && R.WeekDays == (pRule.WeekDays ?? "") &&
                                                                        R.ValueFrom == (pRule.ValueFrom ?? "") && R.ValueTo == (pRule.ValueTo ?? ""));
        }

        /// <summary>Saves the rule (a new one, POSRateRuleLinkID 0 or less, gets the next link ID); false where it names a product or category that is not known.</summary>
        public bool Save(int pActiveUserID)
        {
            if ((ProductID > 0 && SdlCache.GetProduct(ProductID) == null) || (ProductTypeID > 0 && SdlCache.GetProductType(ProductTypeID) == null))
            {
                return false;
            }
            bool lNew = POSRateRuleLinkID <= 0;
            if (lNew)
            {
                // A new rule takes the highest link ID plus 1. A row holding only that ID is
                // inserted, and the UPDATE below fills in the rest.
                POSRateRuleLinkID = PosDb.Rows("SELECT ISNULL(MAX(POSRateRuleLinkID), 0) + 1 FROM SdlPOSRateRules", (D, R) => D.SQLGetId(R, 0)).First();
                PosDb.Execute("INSERT INTO SdlPOSRateRules (POSRateRuleLinkID) VALUES (" + POSRateRuleLinkID + ")");
            }
            Func<decimal, string> lSql = V => V.ToString(System.Globalization.CultureInfo.InvariantCulture);
            PosDb.Execute("UPDATE SdlPOSRateRules SET POSRateRuleID=" + POSRateRuleID + ", Description=" + Utils.SQLString(Description ?? "", false) + ", TerminalNo=" + Utils.SQLString(TerminalNo ?? "", false) +
                          ", WeekDays=" + Utils.SQLString(WeekDays ?? "", false) + ", ValueFrom=" + Utils.SQLString(ValueFrom ?? "", false) + ", ValueTo=" + Utils.SQLString(ValueTo ?? "", false) +
                          ", ProductID=" + Utils.SQLSetIdStr(ProductID) + ", ProductTypeID=" + Utils.SQLSetIdStr(ProductTypeID) + ", ReplaceValue1=" + lSql(ReplaceValue1) + ", ReplaceValue3=" + lSql(ReplaceValue3) +
                          ", IsActive=" + DatabaseHandler.SQLBoolean(IsActive) + " WHERE POSRateRuleLinkID=" + POSRateRuleLinkID);
            SdlActivityLog.AddActivity("POS rate rule " + POSRateRuleLinkID + " " + (lNew ? "added" : "changed") + " : " + Description, ActivityCategory.POS, POSRateRuleLinkID, pActiveUserID);
            return true;
        }

        /// <summary>
        /// What the tab holds for the rule: its special line (a free line of the rule's product), the quantity charged in the
        /// rule's category (specials left out) and the tab's sales total.
        /// </summary>
        public static PosRulesTabDetails GetPosRulesTabDetails(SdlPOSRateRules pRule, int pPosTabID, DateTime pChargeDate)
        {
            List<SdhTransaction> lLines = new SdhTransaction().LoadTransactions(" WHERE PosTabID=" + pPosTabID.ToString() + " AND Cancel_TransactionID IS NULL AND PaymentTypeID IS NULL AND ExpenseTypeID IS NULL ORDER BY DateCreated");
            // A special is a line of this kind of rule, for the rule's product, at an amount of 0.
            List<SdhTransaction> lSpecials = lLines.Where(T => T.POSRateRuleID == pRule.POSRateRuleID && T.ProductID == pRule.ProductID && T.Amount == 0).ToList();
            List<SdhTransaction> lSales = lLines.Where(T => !lSpecials.Contains(T)).ToList();
            return new PosRulesTabDetails()
            {
                TransactionID = lSpecials.Count > 0 ? lSpecials[0].TransactionID : -1,
                CountChargedProducts = lSales.Where(T => T.CategoryID == pRule.ProductTypeID || SdlCache.GetProductTypeID(T.ProductID) == pRule.ProductTypeID).Sum(T => T.Quantity),
                Amount = lSales.Sum(T => T.Amount),
                DiscountsApplied = lSpecials.Select(T => T.TransactionID).ToList()
            };
        }

        /// <summary>True where the rule applies to the tab now: terminal, weekday and hours, and what its kind asks of the tab.</summary>
        public static bool PosRateRuleValid(SdlPOSRateRules pRule, PosRateRulesStruct pArgs)
        {
            if (!String.IsNullOrEmpty(pRule.TerminalNo) && pRule.TerminalNo.Trim() != (pArgs.TerminalNo ?? "").Trim())
            {
                return false;
            }
            // A charge date of DateTime.MinValue means now.
            DateTime lNow = pArgs.ChargeDate == DateTime.MinValue ? DateTime.Now : pArgs.ChargeDate;
            string[] lDays = (pRule.WeekDays ?? "").Split(',');
            // WeekDays is seven comma-separated flags indexed by DayOfWeek, Sunday first:
            // "0,0,0,0,0,1,1" is Friday and Saturday. Anything other than 7 entries never applies.
            if (lDays.Length != 7 || lDays[(int)lNow.DayOfWeek].Trim() != "1")
            {
                return false;
            }
            DateTime lFrom, lTo;
            if (!String.IsNullOrEmpty(pRule.ValueFrom) && !String.IsNullOrEmpty(pRule.ValueTo) && DateTime.TryParse(pRule.ValueFrom, out lFrom) && DateTime.TryParse(pRule.ValueTo, out lTo))
            {
                // The range runs from the first second of ValueFrom's minute to the last second of
                // ValueTo's, so 17:00 to 19:30 holds until 19:30:59. Hours that are absent or
                // unreadable apply all day.
                if (lNow.TimeOfDay < new TimeSpan(lFrom.Hour, lFrom.Minute, 0) || lNow.TimeOfDay > new TimeSpan(lTo.Hour, lTo.Minute, 59))
                {
                    return false;
                }
            }
            // Kind 1 asks nothing of the tab.
            if (pRule.POSRateRuleID == 1)
            {
                return true;
            }
            // && binds before ||: kind 2 needs a product, and every kind except 3 and 4 needs a
            // category.
            if ((pRule.POSRateRuleID == 2 && pRule.ProductID <= 0) || pRule.ProductTypeID <= 0 && pRule.POSRateRuleID != 3 && pRule.POSRateRuleID != 4)
            {
                return false;
            }
            PosRulesTabDetails lDetails = GetPosRulesTabDetails(pRule, pArgs.PosTabID, lNow);
            switch (pRule.POSRateRuleID)
            {
                case 3:
                case 4:
                    // A rule applies once per tab, and not where its special line is there
                    // already.
                    return lDetails.TransactionID <= 0 && lDetails.Amount >= pRule.ReplaceValue3;
                case 5:
                case 6:
                    return lDetails.TransactionID <= 0 && lDetails.CountChargedProducts >= pRule.ReplaceValue1;
                default:
                    return lDetails.TransactionID <= 0 && lDetails.CountChargedProducts >= 1;
            }
        }

        /// <summary>Charges the free line of each rule that applies to the tab; returns the lines charged.</summary>
        public static List<SdhTransaction> ChargePosRateRule(PosRateRulesStruct pArgs)
        {
            List<SdhTransaction> lCharged = new List<SdhTransaction>();
            foreach (SdlPOSRateRules lRule in pArgs.PosRateRules ?? new List<SdlPOSRateRules>())
            {
                // The free line is of the rule's product, so a rule without a product is skipped.
                if (lRule.ProductID <= 0 || !PosRateRuleValid(lRule, pArgs))
                {
                    continue;
                }
                SdhProduct lProduct = SdlCache.GetProduct(lRule.ProductID);
                SdhTransaction lTran = new SdhTransaction(TransactionTypes.Sale);
                lTran.PosTabID = pArgs.PosTabID;
                lTran.ProductID = lRule.ProductID;
                // A product that is not cached gives CategoryID -1 and a comment holding only the
                // rule's description.
                lTran.CategoryID = lProduct == null ? -1 : lProduct.ProductTypeID;
                lTran.Comments = (lProduct == null ? "" : lProduct.Description) + " (" + lRule.Description + ")";
                lTran.Quantity = 1;
                lTran.Amount = 0;
                lTran.POSRateRuleID = lRule.POSRateRuleID;
                lTran.POSRateRuleLinkID = lRule.POSRateRuleLinkID;
                lTran.PosRateRuleApplied = true;
                lTran.POSTerminalID = pArgs.TerminalNo;
                // Only the lines that were saved are returned.
                if (lTran.SaveNew(-1, -1, lRule.ProductID, -1, true, pArgs.ActiveUserID))
                {
                    lCharged.Add(lTran);
                }
            }
            return lCharged;
        }
    }

    /// <summary>A modifier rule (SdlModifierRules): a discount on a product's modifiers on some weekdays and hours.</summary>
    public partial class SdlModifierRules
    {
        public int ModifierRuleLinkID;
        public int ModifierRuleID;
        public int ProductID;
        public string WeekDays = "";
        public string ValueFrom = "";
        public string ValueTo = "";
        public decimal ReplaceValueY;
        public bool IsActive;
        /// <summary>The rule being worked on (its ModifierRuleLinkID once saved; -1 where saving failed).</summary>
        public int ActiveRuleID = -1;

        /// <summary>Saves the rule (a new one gets the next ModifierRuleLinkID); ActiveRuleID answers it. False where it names no product.</summary>
        public bool Save(int pActiveUserID)
        {
            if (SdlCache.GetProduct(ProductID) == null)
            {
                return false;
            }
            bool lNew = ModifierRuleLinkID <= 0;
            if (lNew)
            {
                // A new rule is inserted inactive under the highest link ID plus 1; the UPDATE
                // then sets its fields and IsActive.
                ModifierRuleLinkID = PosDb.Rows("SELECT ISNULL(MAX(ModifierRuleLinkID), 0) + 1 FROM SdlModifierRules", (D, R) => D.SQLGetId(R, 0)).First();
                PosDb.Execute("INSERT INTO SdlModifierRules (ModifierRuleLinkID, IsActive) VALUES (" + ModifierRuleLinkID + ", " + DatabaseHandler.SQLBoolean(false) + ")");
            }
            PosDb.Execute("UPDATE SdlModifierRules SET ModifierRuleID=" + ModifierRuleID + ", ProductID=" + ProductID + ", WeekDays=" + Utils.SQLString(WeekDays ?? "", false) +
                          ", ValueFrom=" + Utils.SQLString(ValueFrom ?? "", false) + ", ValueTo=" + Utils.SQLString(ValueTo ?? "", false) + ", ReplaceValueY=" +
                          ReplaceValueY.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", IsActive=" + DatabaseHandler.SQLBoolean(IsActive) + " WHERE ModifierRuleLinkID=" + ModifierRuleLinkID);
            ActiveRuleID = ModifierRuleLinkID;
            SdlActivityLog.AddActivity("Modifier rule " + ModifierRuleLinkID + (lNew ? " added" : " changed") + " for product " + ProductID, ActivityCategory.POS, ModifierRuleLinkID, pActiveUserID);
            return true;
        }

        /// <summary>Whether another active rule of the same kind stands for the product on the same days and hours (ID answers it).</summary>
        public ResponseStruct CheckRuleExists()
        {
            // Only active rules of the same kind are compared, and null fields count as "".
            SdlModifierRules lSame = LoadAll(ModifierRuleID, false).FirstOrDefault(R => R.ModifierRuleLinkID != ModifierRuleLinkID && R.ProductID == ProductID &&
                                                                                    R.WeekDays == (WeekDays ?? "") && R.ValueFrom == (ValueFrom ?? "") && R.ValueTo == (ValueTo ?? ""));
            return new ResponseStruct()
            {
                Result = lSame != null, ID = lSame != null ? lSame.ModifierRuleLinkID : -1, CaptionText = "Modifier rule",
                MessageText = lSame != null ? "Rule " + lSame.ModifierRuleLinkID + " does this already" : ""
            };
        }

        /// <summary>
        /// The rules of one kind (all kinds for 0 or less), active ones only unless pInclInActive.
        /// </summary>
        public static List<SdlModifierRules> LoadAll(int pModifierRuleID, bool pInclInActive)
        {
            return PosDb.Rows("SELECT ModifierRuleLinkID, ModifierRuleID, ProductID, WeekDays, ValueFrom, ValueTo, ReplaceValueY, IsActive FROM SdlModifierRules WITH (NOLOCK) WHERE 1=1" +
                              (pModifierRuleID > 0 ? " AND ModifierRuleID=" + pModifierRuleID.ToString() : "") + (pInclInActive ? "" : " AND IsActive=" + DatabaseHandler.SQLBoolean(true)),
                (D, R) => new SdlModifierRules()
                {
                    ModifierRuleLinkID = D.SQLGetId(R, 0), ModifierRuleID = D.SQLGetId(R, 1), ProductID = D.SQLGetId(R, 2), WeekDays = D.SQLGetString(R, 3),
                    ValueFrom = D.SQLGetString(R, 4), ValueTo = D.SQLGetString(R, 5), ReplaceValueY = D.SQLGetDecimal(R, 6), IsActive = D.SQLGetBoolean(R, 7)
                });
        }
    }
}
