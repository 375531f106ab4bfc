using System;
using System.Collections.Generic;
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
