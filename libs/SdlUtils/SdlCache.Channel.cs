using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using SdlUtils.Enums;
using SdlUtils.Structs;

namespace SdlUtils
{
    /// <summary>The cached lists and lookups that channel management reads, and its link to the channel hub.</summary>
    public partial class SdlCache
    {
        #region Channel hub

        /// <summary>
        /// The client of the channel hub (the maker's CRS server that relays to Booking.com, Airbnb and Google Hotels).
        /// The hub cannot be had here: the client is its stand-in (stubs/ChannelHub), which keeps what it is sent in its own
        /// tables of the program's database.
        /// </summary>
        public static ChannelHub.PMS2WEBClient PMS2WEB
        {
            get { return getItem("PMS2WEB", () => new ChannelHub.PMS2WEBClient()); }
        }

        #endregion

        #region Lists

        /// <summary>The venue read from the database now (not the cached copy), for changing and saving.</summary>
        public static SdlVenueInfo ActiveVenueFromDB
        {
            get { return SdlVenueInfo.LoadActiveVenue(); }
        }

        public static SdlCurrencyCodes CurrencyCodes
        {
            get { return getItem("CurrencyCodes", SdlCurrencyCodes.Load); }
        }

        public static List<SdlReservationStatus> ReservationStatuses
        {
            get { return getItem("ReservationStatuses", SdlReservationStatus.LoadAll); }
        }

        public static List<SdlMealCategory> MealCategories
        {
            get { return getItem("MealCategories", SdlMealCategory.LoadAll); }
        }

        #endregion

        #region Lookups

        /// <summary>The venue's default tax (SdVenue.DefaultTaxID).</summary>
        public static int GetDefaultTaxID()
        {
            return ActiveVenue.DefaultTaxID;
        }

        public static TaxInfo GetTaxInfo(int pTaxID)
        {
            return SdhTaxes.LoadAll().FirstOrDefault(T => T.mTaxID == pTaxID);
        }

        /// <summary>True where the product is a room (its category is accommodation).</summary>
        public static bool IsAccommodation(int pProductID)
        {
            return !IsNonAccommodation(pProductID);
        }

        public static bool IsTypeAccommodation(int pProductTypeID)
        {
            SdhProductType lType = GetProductType(pProductTypeID);
            return lType != null && lType.IsAccommodation;
        }

        /// <summary>The most guests a room of the category sleeps.</summary>
        public static int GetMaxPax(int pProductTypeID)
        {
            SdhProductType lType = GetProductType(pProductTypeID);
            return lType == null ? 0 : lType.MaxPax;
        }

        public static string GetProductTypeNameFromProductTypeID(int pProductTypeID)
        {
            SdhProductType lType = GetProductType(pProductTypeID);
            return lType == null ? "" : lType.Name;
        }

        public static string GetProductTypeNameFromProductID(int pProductID)
        {
            return GetProductTypeNameFromProductTypeID(GetProductTypeID(pProductID));
        }

        public static bool GetRateIsPackage(int pRateNameID)
        {
            SdhRateName lRate = RateNames.Find(R => R.RateNameID == pRateNameID);
            return lRate != null && lRate.IsPackage;
        }

        /// <summary>True where the channel is one of the venue's channels on the hub that sells online for others (not its own website).</summary>
        public static bool IsOnlineChannel(int pChannelID)
        {
            byte[] lData;
            if (!PMS2WEB.DownloadVenueChannels(ActiveVenue.VenueID, out lData))
            {
                return false;
            }
            return ((SPMS2CRS.VenueChannelInfo[])ChannelHub.HubStore.Deserialize(lData, HubTypesBinder.Instance)).Any(C => C.mChannel.ChannelID == pChannelID && !C.mChannel.OwnWebsiteChannel);
        }

        /// <summary>True where the channel is the venue's own website on the hub.</summary>
        public static bool IsOwnWebsiteChannel(int pChannelID)
        {
            byte[] lData;
            return PMS2WEB.DownloadVenueChannels(ActiveVenue.VenueID, out lData)
                   && ((SPMS2CRS.VenueChannelInfo[])ChannelHub.HubStore.Deserialize(lData, HubTypesBinder.Instance)).Any(C => C.mChannel.ChannelID == pChannelID && C.mChannel.OwnWebsiteChannel);
        }

        #endregion
    }

    /// <summary>A reservation status (SdlReservationStatuses) and the colours the calendar shows it in.</summary>
    public partial class SdlReservationStatus
    {
        public int ReservationStatusID;
        public string Description = "";
        public System.Drawing.Color FontColor;
        public System.Drawing.Color FillColor;

        /// <summary>Saves the status with its colours (a new one gets the next free ID).</summary>
        public bool Save()
        {
            ReservationStatusID = PosDb.SaveRow("SdlReservationStatuses", "ReservationStatusID", ReservationStatusID, false, new Dictionary<string, object>()
            {
                { "Description", Description ?? "" }, { "FontColor", FontColor.ToArgb() }, { "FillColor", FillColor.ToArgb() }
            });
            return ReservationStatusID > 0;
        }

        public static List<SdlReservationStatus> LoadAll()
        {
            List<SdlReservationStatus> lStatuses = new List<SdlReservationStatus>();
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                lDb.CreateCommand("SELECT ReservationStatusID, Description, FontColor, FillColor FROM SdlReservationStatuses WITH (NOLOCK) ORDER BY ReservationStatusID", null);
                using (DbDataReader lReader = lDb.ExecuteReader())
                {
                    while (lReader.Read())
                    {
                        lStatuses.Add(new SdlReservationStatus()
                        {
                            ReservationStatusID = lDb.SQLGetId(lReader, 0),
                            Description = lDb.SQLGetString(lReader, 1),
                            FontColor = System.Drawing.Color.FromArgb(lDb.SQLGetId(lReader, 2)),
                            FillColor = System.Drawing.Color.FromArgb(lDb.SQLGetId(lReader, 3))
                        });
                    }
                }
            }
            return lStatuses;
        }
    }

    /// <summary>The currencies (SdlCurrencyCodes): ISO number, code and symbol.</summary>
    public partial class SdlCurrencyCodes
    {
        public struct CurrencyCode
        {
            public int mNumber;
            public string mCode;
            public string mSymbol;
        }

        public List<CurrencyCode> CurrCodes = new List<CurrencyCode>();

        public static SdlCurrencyCodes Load()
        {
            SdlCurrencyCodes lCodes = new SdlCurrencyCodes();
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                lDb.CreateCommand("SELECT CurrencyNumber, Code, Symbol FROM SdlCurrencyCodes WITH (NOLOCK)", null);
                using (DbDataReader lReader = lDb.ExecuteReader())
                {
                    while (lReader.Read())
                    {
                        lCodes.CurrCodes.Add(new CurrencyCode() { mNumber = lDb.SQLGetId(lReader, 0), mCode = lDb.SQLGetString(lReader, 1), mSymbol = lDb.SQLGetString(lReader, 2) });
                    }
                }
            }
            return lCodes;
        }

        /// <summary>The symbol of the currency of the ISO number ("" where unknown).</summary>
        public string GetSymbol(int pCurrencyNumber)
        {
            return CurrCodes.Where(C => C.mNumber == pCurrencyNumber).Select(C => C.mSymbol).FirstOrDefault() ?? "";
        }
    }
}
