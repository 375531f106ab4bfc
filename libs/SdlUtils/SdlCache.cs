using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SBase;
using SdlUtils.Enums;
using SdlUtils.Structs;

namespace SdlUtils
{
    /// <summary>
    /// The program-wide cache of data read from the database. Each cached item is loaded on first use and kept
    /// until ResetAll drops everything (the web host does so on every request).
    /// </summary>
    public partial class SdlCache
    {
        static readonly Dictionary<string, object> mItems = new Dictionary<string, object>();

        /// <summary>Loads the cache from the database.</summary>
        public SdlCache()
        {
            Reload();
        }

        /// <summary>True on the maker's development PCs (appSetting LordaliaDevelopmentPC).</summary>
        public static bool IsLordaliaDevelopmentPC()
        {
            return Utils.GetSettingBoolean("LordaliaDevelopmentPC");
        }

        /// <summary>Drops every cached item and loads them all again.</summary>
        public static void Reload()
        {
            ResetAll();
            getItem("ActiveVenue", SdlVenueInfo.LoadActiveVenue);
        }

        /// <summary>Drops every cached item: each is read from the database again on its next use.</summary>
        public static void ResetAll()
        {
            lock (mItems)
            {
                mItems.Clear();
            }
        }

        /// <summary>The venue that this database belongs to.</summary>
        public static SdlVenueInfo ActiveVenue
        {
            get { return getItem("ActiveVenue", SdlVenueInfo.LoadActiveVenue); }
            set { setItem("ActiveVenue", value); }
        }

        /// <summary>What a terminal of the application is told about the server and the venue.</summary>
        public static ActiveTerminalInfo GetTerminalInfo(ShAppTypes pTerminal)
        {
            return new ActiveTerminalInfo()
            {
                AppType = pTerminal,
                VenueID = ActiveVenue.VenueID,
                VenueName = ActiveVenue.Name,
                ServerName = Environment.MachineName,
                ServerDateTime = DateTime.Now,
                CurrencySymbol = ActiveVenue.CurrencySymbol,
                DefaultRateNameID = pTerminal == ShAppTypes.POS ? ActiveVenue.DefaultRateNameID : ActiveVenue.DefaultReservationRateNameID
            };
        }

        /// <summary>
        /// The extras of a custom rate: the products that are not rooms priced by custom rates of the same agreement (the
        /// same description) over days of its period, by name.
        /// </summary>
        public static List<CustomRateExtraProductDisplay> GetExtraCustomRateProducts(int pCustomRateID)
        {
            SdhCustomRate lRate = new SdhCustomRate(pCustomRateID);
            if (lRate.CustomRateID <= 0)
            {
                return new List<CustomRateExtraProductDisplay>();
            }
            return SdlData.GetTable("SELECT C.CustomRateID, C.ProductID, P.Name, C.RateType, C.Unit, C.Adultpp, C.Child1pp, C.Child2pp, C.Child3pp FROM SdCustomRates C WITH (NOLOCK) " +
                                    "INNER JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID = C.ProductID INNER JOIN SdlProductTypes T WITH (NOLOCK) ON T.ProductTypeID = P.ProductTypeID WHERE T.IsAccommodation = 0 " +
                                    "AND C.CustomRateID <> " + pCustomRateID + " AND C.Description = " + Utils.SQLString(lRate.Description ?? "", false) + " AND C.DateFrom <= '" + lRate.DateTo.ToString("yyyy-MM-dd") +
                                    "' AND C.DateTo >= '" + lRate.DateFrom.ToString("yyyy-MM-dd") + "' ORDER BY P.Name")
                          .Rows.Cast<DataRow>().Select(R => new CustomRateExtraProductDisplay()
                          {
                              CustomRateID = SdlData.GetInt(R, "CustomRateID"), ProductID = SdlData.GetInt(R, "ProductID"), ProductName = SdlData.GetString(R, "Name"), RateType = SdlData.GetInt(R, "RateType"),
                              Unit = SdlData.GetDecimal(R, "Unit"), Adultpp = SdlData.GetDecimal(R, "Adultpp"), Child1pp = SdlData.GetDecimal(R, "Child1pp"), Child2pp = SdlData.GetDecimal(R, "Child2pp"),
                              Child3pp = SdlData.GetDecimal(R, "Child3pp")
                          }).ToList();
        }

        /// <summary>The cached item under pKey, loaded by pLoader when it is not held.</summary>
        static T getItem<T>(string pKey, Func<T> pLoader)
        {
            object lItem;
            lock (mItems)
            {
                if (mItems.TryGetValue(pKey, out lItem))
                {
                    return (T)lItem;
                }
            }
            // loaded outside the lock: a loader that waits on the database must not hold up the other requests
            lItem = pLoader();
            lock (mItems)
            {
                mItems[pKey] = lItem;
            }
            return (T)lItem;
        }
    }
}
