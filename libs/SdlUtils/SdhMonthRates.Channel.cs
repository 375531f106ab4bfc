/*
 * Loads a rate name's prices for one calendar month into per-product entries, each holding one
 * 31-slot list per guest price kind and one for quantities. The main constructor calls Load to
 * fill mRateVals, stamps every entry with venue, rate, month and year, then reads SdRateValues for
 * the month and writes each row into the entry of the same product and product type, at its day's
 * slot. The narrower constructor runs that full load and then keeps only one product's or one
 * category's entries. GetAccomSavedDates lists the months that have room prices.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace SdlUtils
{
    /// <summary>A month of a rate name's prices with every kind of guest price, as channel management sends it to the hub.</summary>
    public partial class SdhMonthRates
    {
        public partial class kRateVals
        {
            public int mMonthRateID;
            public int mVenueID;
            public int mRateNameID;
            public int mMonth;
            public int mYear;
            public bool mIsActive;
            public bool mIsPackage;
            /// <summary>
            /// Each price list has 31 slots, one per day at index day minus one; days a shorter
            /// month lacks, and days with no stored row, stay 0.
            /// </summary>
            public List<decimal> mAdult1 = new List<decimal>(new decimal[31]);
            public List<decimal> mAdult2 = new List<decimal>(new decimal[31]);
            public List<decimal> mAdult3 = new List<decimal>(new decimal[31]);
            public List<decimal> mAdult4 = new List<decimal>(new decimal[31]);
            public List<decimal> mAdult5 = new List<decimal>(new decimal[31]);
            public List<decimal> mAdult6 = new List<decimal>(new decimal[31]);
            public List<decimal> mAdult7 = new List<decimal>(new decimal[31]);
            public List<decimal> mAdult8 = new List<decimal>(new decimal[31]);
            public List<decimal> mAdult9p = new List<decimal>(new decimal[31]);
            public List<decimal> mChild1 = new List<decimal>(new decimal[31]);
            public List<decimal> mChild2 = new List<decimal>(new decimal[31]);
            public List<decimal> mChild3 = new List<decimal>(new decimal[31]);
            /// <summary>
            /// Quantities per day, on the same day index as the prices.
            /// </summary>
            public List<int> mQuantity = new List<int>(new int[31]);
        }

        public SdhMonthRates()
        {
        }

        /// <summary>Loads a month of the rate name's prices with the prices per number of adults and children and the quantities.</summary>
        public SdhMonthRates(int pMonth, int pYear, int pRateNameID)
        {
            Load(pRateNameID, pMonth, pYear);
            // The rate name comes from the cache; where it is not found, mIsActive and mIsPackage
            // are false.
            SdhRateName lRate = SdlCache.RateNames.Find(R => R.RateNameID == pRateNameID);
            foreach (kRateVals lVals in mRateVals)
            {
                lVals.mVenueID = SdlCache.ActiveVenue.VenueID;
                lVals.mRateNameID = pRateNameID;
                lVals.mMonth = pMonth;
                lVals.mYear = pYear;
                lVals.mIsActive = lRate != null && lRate.IsActive;
                lVals.mIsPackage = lRate != null && lRate.IsPackage;
            }
            DateTime lFrom = new DateTime(pYear, pMonth, 1);
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                // The month runs from its first day up to but not including the first of the next,
                // so a 30-day month reads 30 days of rows.
                lDb.CreateCommand("SELECT ProductID, ProductTypeID, RateDate, Adult1, Adult2, Adult3, Adult4, Adult5, Adult6, Adult7, Adult8, Adult9p, Child1, Child2, Child3, Quantity " +
                                  "FROM SdRateValues WITH (NOLOCK) WHERE RateNameID=" + pRateNameID + " AND RateDate>='" + lFrom.ToString("yyyy-MM-dd") + "' AND RateDate<'" + lFrom.AddMonths(1).ToString("yyyy-MM-dd") + "'", null);
                using (DbDataReader lReader = lDb.ExecuteReader())
                {
                    while (lReader.Read())
                    {
                        int lProductID = lDb.SQLGetId(lReader, 0), lProductTypeID = lDb.SQLGetId(lReader, 1);
                        // Rows whose product and product type match no entry loaded by Load are
                        // skipped, so this loop only fills entries and never adds them.
                        kRateVals lVals = mRateVals.FirstOrDefault(V => V.mProductID == lProductID && V.mProductTypeID == lProductTypeID);
                        if (lVals == null)
                        {
                            continue;
                        }
                        // Day 1 goes to index 0 and day 31 to index 30, both within the 31-slot
                        // lists.
                        int lDay = lDb.SQLGetDateTime(lReader, 2).Day - 1;
                        // This order must match the SELECT: Adult1 is column 3 through Child3 at
                        // column 14, so lPrices[i] takes column 3 + i; Quantity is column 15.
                        List<decimal>[] lPrices = { lVals.mAdult1, lVals.mAdult2, lVals.mAdult3, lVals.mAdult4, lVals.mAdult5, lVals.mAdult6, lVals.mAdult7, lVals.mAdult8, lVals.mAdult9p, lVals.mChild1, lVals.mChild2, lVals.mChild3 };
                        for (int i = 0; i < lPrices.Length; i++)
                        {
                            lPrices[i][lDay] = lDb.SQLGetDecimal(lReader, 3 + i);
                        }
                        lVals.mQuantity[lDay] = lDb.SQLGetId(lReader, 15);
                    }
                }
            }
        }

        /// <summary>
        /// A month of the rate name's prices of one product, or of a category's own prices (those without a product) where
        /// pProductID is 0 or less; empty where the rate has none that month.
        /// </summary>
        public SdhMonthRates(int pMonth, int pYear, int pRateNameID, int pProductID, int pProductTypeID) : this(pMonth, pYear, pRateNameID)
        {
            // With a product, only its entries stay; with pProductID 0 or less, only entries
            // without a product of pProductTypeID stay. The whole month is loaded first and
            // filtered in memory.
            mRateVals = mRateVals.Where(V => pProductID > 0 ? V.mProductID == pProductID : V.mProductID <= 0 && V.mProductTypeID == pProductTypeID).ToList();
        }

        /// <summary>The first days of the months for which the rate name has room (accommodation) prices.</summary>
        public static List<DateTime> GetAccomSavedDates(int pRateNameID)
        {
            List<DateTime> lMonths = new List<DateTime>();
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                // Only accommodation product types count; DISTINCT year and month pairs are
                // ordered by year then month, and each becomes the first day of that month.
                lDb.CreateCommand("SELECT DISTINCT YEAR(V.RateDate), MONTH(V.RateDate) FROM SdRateValues V WITH (NOLOCK) " +
                                  "INNER JOIN SdlProductTypes T WITH (NOLOCK) ON T.ProductTypeID=V.ProductTypeID WHERE V.RateNameID=" + pRateNameID +
                                  " AND T.IsAccommodation=" + DatabaseHandler.SQLBoolean(true) + " ORDER BY 1, 2", null);
                using (DbDataReader lReader = lDb.ExecuteReader())
                {
                    while (lReader.Read())
                    {
                        lMonths.Add(new DateTime(lDb.SQLGetId(lReader, 0), lDb.SQLGetId(lReader, 1), 1));
                    }
                }
            }
            return lMonths;
        }
    }
}
