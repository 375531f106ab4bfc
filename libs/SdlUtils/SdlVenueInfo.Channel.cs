/*
 * Keeps a lazily read copy of the venue's SdVenue row and exposes its columns as typed profile
 * properties. The first get or set of any property reads the whole row into mChannelValues, and
 * every setter also records its column in mChannelChanged. Save then sends one parameterised
 * UPDATE for just the recorded columns, clears that set and resets SdlCache. UpdateCRSActive
 * writes its column straight away instead, outside the change set. Values are read only once per
 * instance, so changes made to the row by others afterwards are not seen.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using SBase;

namespace SdlUtils
{
    /// <summary>
    /// The venue's profile as the channels show it (addresses, contacts, policies, Google Hotels, website settings): columns of
    /// its SdVenue row, read on first use; Save writes the ones that were set back to the row.
    /// </summary>
    public partial class SdlVenueInfo
    {
        /// <summary>
        /// Column name to value for the venue's row; null until the first property access, after
        /// which it also holds every value set through a property.
        /// </summary>
        Dictionary<string, object> mChannelValues;
        /// <summary>
        /// Columns set since the last successful Save; Save writes only these, so columns merely
        /// read are never written back.
        /// </summary>
        readonly HashSet<string> mChannelChanged = new HashSet<string>();

        /// <summary>
        /// Leaves VenueID at 0 until the caller sets it, and VenueID must be set before the first
        /// property access, because that access reads the row for the VenueID it finds.
        /// </summary>
        public SdlVenueInfo()
        {
        }

        /// <summary>The venue of the given ID (its profile is read from SdVenue on first use).</summary>
        public SdlVenueInfo(int pVenueID)
        {
            // Only the ID is kept here; the profile row is not read until a property is first
            // used.
            VenueID = pVenueID;
            // Name is taken from the cached active venue only when the IDs match; any other venue
            // gets "" because nothing is read from the database here.
            Name = SdlCache.ActiveVenue.VenueID == pVenueID ? SdlCache.ActiveVenue.Name : "";
        }

        #region Profile

        /// <summary>
        /// String properties turn a missing column, a null value or DBNull into "", so callers
        /// never get null; setting one (even to the value it already has) marks the column for
        /// Save.
        /// </summary>
        public string AddressPostalAddress { get { return getChannelValue<string>("AddressPostalAddress") ?? ""; } set { setChannelValue("AddressPostalAddress", value); } }
        public string AddressPostalCity { get { return getChannelValue<string>("AddressPostalCity") ?? ""; } set { setChannelValue("AddressPostalCity", value); } }
        public string AddressPostalCode { get { return getChannelValue<string>("AddressPostalCode") ?? ""; } set { setChannelValue("AddressPostalCode", value); } }
        public string AddressPostalProv { get { return getChannelValue<string>("AddressPostalProv") ?? ""; } set { setChannelValue("AddressPostalProv", value); } }
        public string AddressWorkAddress { get { return getChannelValue<string>("AddressWorkAddress") ?? ""; } set { setChannelValue("AddressWorkAddress", value); } }
        public string AddressWorkCity { get { return getChannelValue<string>("AddressWorkCity") ?? ""; } set { setChannelValue("AddressWorkCity", value); } }
        public string AddressWorkCode { get { return getChannelValue<string>("AddressWorkCode") ?? ""; } set { setChannelValue("AddressWorkCode", value); } }
        public string AddressWorkProv { get { return getChannelValue<string>("AddressWorkProv") ?? ""; } set { setChannelValue("AddressWorkProv", value); } }
        public string AdminFirstName { get { return getChannelValue<string>("AdminFirstName") ?? ""; } set { setChannelValue("AdminFirstName", value); } }
        public string AdminLastName { get { return getChannelValue<string>("AdminLastName") ?? ""; } set { setChannelValue("AdminLastName", value); } }
        public string AirportCode { get { return getChannelValue<string>("AirportCode") ?? ""; } set { setChannelValue("AirportCode", value); } }
        public string AirportName { get { return getChannelValue<string>("AirportName") ?? ""; } set { setChannelValue("AirportName", value); } }
        public string Attractions { get { return getChannelValue<string>("Attractions") ?? ""; } set { setChannelValue("Attractions", value); } }
        public string CalendarDisplay { get { return getChannelValue<string>("CalendarDisplay") ?? ""; } set { setChannelValue("CalendarDisplay", value); } }
        public string ChildPolicy { get { return getChannelValue<string>("ChildPolicy") ?? ""; } set { setChannelValue("ChildPolicy", value); } }
        public string ChildPolicy2 { get { return getChannelValue<string>("ChildPolicy2") ?? ""; } set { setChannelValue("ChildPolicy2", value); } }
        public string Directions { get { return getChannelValue<string>("Directions") ?? ""; } set { setChannelValue("Directions", value); } }
        public string DistFromAirport { get { return getChannelValue<string>("DistFromAirport") ?? ""; } set { setChannelValue("DistFromAirport", value); } }
        public string EmailManager { get { return getChannelValue<string>("EmailManager") ?? ""; } set { setChannelValue("EmailManager", value); } }
        public string EventsActivities { get { return getChannelValue<string>("EventsActivities") ?? ""; } set { setChannelValue("EventsActivities", value); } }
        public string GoogleHotelPropertyName { get { return getChannelValue<string>("GoogleHotelPropertyName") ?? ""; } set { setChannelValue("GoogleHotelPropertyName", value); } }
        public string GoogleMapsPin { get { return getChannelValue<string>("GoogleMapsPin") ?? ""; } set { setChannelValue("GoogleMapsPin", value); } }
        public string JourneyTime { get { return getChannelValue<string>("JourneyTime") ?? ""; } set { setChannelValue("JourneyTime", value); } }
        public string LanguagesSpoken { get { return getChannelValue<string>("LanguagesSpoken") ?? ""; } set { setChannelValue("LanguagesSpoken", value); } }
        public string PetsPolicy { get { return getChannelValue<string>("PetsPolicy") ?? ""; } set { setChannelValue("PetsPolicy", value); } }
        public string SMSConfNumbers { get { return getChannelValue<string>("SMSConfNumbers") ?? ""; } set { setChannelValue("SMSConfNumbers", value); } }
        public string TelAfterHours { get { return getChannelValue<string>("TelAfterHours") ?? ""; } set { setChannelValue("TelAfterHours", value); } }
        public string TelBusiness { get { return getChannelValue<string>("TelBusiness") ?? ""; } set { setChannelValue("TelBusiness", value); } }
        public string TelFax { get { return getChannelValue<string>("TelFax") ?? ""; } set { setChannelValue("TelFax", value); } }
        public string TelMobile { get { return getChannelValue<string>("TelMobile") ?? ""; } set { setChannelValue("TelMobile", value); } }
        public string TermsAndConditions { get { return getChannelValue<string>("TermsAndConditions") ?? ""; } set { setChannelValue("TermsAndConditions", value); } }
        public string TimeArrive { get { return getChannelValue<string>("TimeArrive") ?? ""; } set { setChannelValue("TimeArrive", value); } }
        public string TimeDepart { get { return getChannelValue<string>("TimeDepart") ?? ""; } set { setChannelValue("TimeDepart", value); } }
        public string TransportType { get { return getChannelValue<string>("TransportType") ?? ""; } set { setChannelValue("TransportType", value); } }
        public string VATRegNo { get { return getChannelValue<string>("VATRegNo") ?? ""; } set { setChannelValue("VATRegNo", value); } }
        public string VenueType { get { return getChannelValue<string>("VenueType") ?? ""; } set { setChannelValue("VenueType", value); } }
        public string WebCancellationPolicy { get { return getChannelValue<string>("WebCancellationPolicy") ?? ""; } set { setChannelValue("WebCancellationPolicy", value); } }
        public string WebCancellationPolicy2 { get { return getChannelValue<string>("WebCancellationPolicy2") ?? ""; } set { setChannelValue("WebCancellationPolicy2", value); } }
        public string WebDescriptionShort { get { return getChannelValue<string>("WebDescriptionShort") ?? ""; } set { setChannelValue("WebDescriptionShort", value); } }
        public string WebSite { get { return getChannelValue<string>("WebSite") ?? ""; } set { setChannelValue("WebSite", value); } }
        /// <summary>
        /// Numeric getters pass the raw stored value to Convert and use 0 where the column is
        /// missing or null; for example a stored 3 reads as 3, and a column absent from the row
        /// reads as 0 instead of throwing.
        /// </summary>
        public int AddressPostalCntryID { get { return Convert.ToInt32(getChannelValue<object>("AddressPostalCntryID") ?? 0); } set { setChannelValue("AddressPostalCntryID", value); } }
        public int AddressWorkCntryID { get { return Convert.ToInt32(getChannelValue<object>("AddressWorkCntryID") ?? 0); } set { setChannelValue("AddressWorkCntryID", value); } }
        public int DefaultReservationRateNameID { get { return Convert.ToInt32(getChannelValue<object>("DefaultReservationRateNameID") ?? 0); } set { setChannelValue("DefaultReservationRateNameID", value); } }
        /// <summary>The product the telephone system's calls are charged under.</summary>
        public int TELInterfaceProductID { get { return Convert.ToInt32(getChannelValue<object>("TELInterfaceProductID") ?? 0); } set { setChannelValue("TELInterfaceProductID", value); } }
        /// <summary>The outside point of sale sends its charges over its socket, not as files.</summary>
        public bool POSInterfaceSocket { get { return Convert.ToBoolean(getChannelValue<object>("POSInterfaceSocket") ?? false); } set { setChannelValue("POSInterfaceSocket", value); } }
        public int InterfaceUserID { get { return Convert.ToInt32(getChannelValue<object>("InterfaceUserID") ?? 0); } set { setChannelValue("InterfaceUserID", value); } }
        public int LogoImageID { get { return Convert.ToInt32(getChannelValue<object>("LogoImageID") ?? 0); } set { setChannelValue("LogoImageID", value); } }
        public int MainImageID { get { return Convert.ToInt32(getChannelValue<object>("MainImageID") ?? 0); } set { setChannelValue("MainImageID", value); } }
        public int MaxGuests { get { return Convert.ToInt32(getChannelValue<object>("MaxGuests") ?? 0); } set { setChannelValue("MaxGuests", value); } }
        public int DefaultTaxID { get { return Convert.ToInt32(getChannelValue<object>("DefaultTaxID") ?? 0); } set { setChannelValue("DefaultTaxID", value); } }
        public int StarGrading { get { return Convert.ToInt32(getChannelValue<object>("StarGrading") ?? 0); } set { setChannelValue("StarGrading", value); } }
        /// <summary>
        /// Money columns read as decimal, with 0m where there is no value.
        /// </summary>
        public decimal BreakfastPrice { get { return Convert.ToDecimal(getChannelValue<object>("BreakfastPrice") ?? 0m); } set { setChannelValue("BreakfastPrice", value); } }
        public decimal SecurityDepositAmount { get { return Convert.ToDecimal(getChannelValue<object>("SecurityDepositAmount") ?? 0m); } set { setChannelValue("SecurityDepositAmount", value); } }
        public decimal TransportPrice { get { return Convert.ToDecimal(getChannelValue<object>("TransportPrice") ?? 0m); } set { setChannelValue("TransportPrice", value); } }
        public decimal SinglesFrom { get { return Convert.ToDecimal(getChannelValue<object>("SinglesFrom") ?? 0m); } set { setChannelValue("SinglesFrom", value); } }
        public decimal DormsFrom { get { return Convert.ToDecimal(getChannelValue<object>("DormsFrom") ?? 0m); } set { setChannelValue("DormsFrom", value); } }
        public decimal SharingFrom { get { return Convert.ToDecimal(getChannelValue<object>("SharingFrom") ?? 0m); } set { setChannelValue("SharingFrom", value); } }
        /// <summary>
        /// Coordinates read as double, with 0 where the column is null, which is indistinguishable
        /// from a real zero.
        /// </summary>
        public double Latitude { get { return Convert.ToDouble(getChannelValue<object>("Latitude") ?? 0d); } set { setChannelValue("Latitude", value); } }
        public double Longitude { get { return Convert.ToDouble(getChannelValue<object>("Longitude") ?? 0d); } set { setChannelValue("Longitude", value); } }
        /// <summary>
        /// Flags read false where the column is missing or null.
        /// </summary>
        public bool EnforceBussinessSource { get { return Convert.ToBoolean(getChannelValue<object>("EnforceBussinessSource") ?? false); } set { setChannelValue("EnforceBussinessSource", value); } }
        public bool EnforceOnlineModeOfTravel { get { return Convert.ToBoolean(getChannelValue<object>("EnforceOnlineModeOfTravel") ?? false); } set { setChannelValue("EnforceOnlineModeOfTravel", value); } }
        public bool GoogleHotelActivated { get { return Convert.ToBoolean(getChannelValue<object>("GoogleHotelActivated") ?? false); } set { setChannelValue("GoogleHotelActivated", value); } }
        public bool GoogleHotelLinked { get { return Convert.ToBoolean(getChannelValue<object>("GoogleHotelLinked") ?? false); } set { setChannelValue("GoogleHotelLinked", value); } }
        public bool GuestIdentification { get { return Convert.ToBoolean(getChannelValue<object>("GuestIdentification") ?? false); } set { setChannelValue("GuestIdentification", value); } }
        public bool HasRestaurant { get { return Convert.ToBoolean(getChannelValue<object>("HasRestaurant") ?? false); } set { setChannelValue("HasRestaurant", value); } }
        public bool InformArrivalTime { get { return Convert.ToBoolean(getChannelValue<object>("InformArrivalTime") ?? false); } set { setChannelValue("InformArrivalTime", value); } }
        public bool PayBeforeStay { get { return Convert.ToBoolean(getChannelValue<object>("PayBeforeStay") ?? false); } set { setChannelValue("PayBeforeStay", value); } }
        public bool Renovation { get { return Convert.ToBoolean(getChannelValue<object>("Renovation") ?? false); } set { setChannelValue("Renovation", value); } }
        public bool SaveCancelAsNoShow { get { return Convert.ToBoolean(getChannelValue<object>("SaveCancelAsNoShow") ?? false); } set { setChannelValue("SaveCancelAsNoShow", value); } }
        public bool SecurityDeposit { get { return Convert.ToBoolean(getChannelValue<object>("SecurityDeposit") ?? false); } set { setChannelValue("SecurityDeposit", value); } }
        public bool SendGuestConfirmationSMS { get { return Convert.ToBoolean(getChannelValue<object>("SendGuestConfirmationSMS") ?? false); } set { setChannelValue("SendGuestConfirmationSMS", value); } }
        public bool SendVenueConfirmationSMS { get { return Convert.ToBoolean(getChannelValue<object>("SendVenueConfirmationSMS") ?? false); } set { setChannelValue("SendVenueConfirmationSMS", value); } }
        public bool SetIntCatTaxed { get { return Convert.ToBoolean(getChannelValue<object>("SetIntCatTaxed") ?? false); } set { setChannelValue("SetIntCatTaxed", value); } }
        public bool TattooRestriction { get { return Convert.ToBoolean(getChannelValue<object>("TattooRestriction") ?? false); } set { setChannelValue("TattooRestriction", value); } }
        public bool TransportArranged { get { return Convert.ToBoolean(getChannelValue<object>("TransportArranged") ?? false); } set { setChannelValue("TransportArranged", value); } }
        /// <summary>
        /// A null date reads as DateTime.MinValue, and Save sends MinValue back as a database null,
        /// so an unset date survives a read-and-save round trip unchanged.
        /// </summary>
        public DateTime RenovationFrom { get { return Convert.ToDateTime(getChannelValue<object>("RenovationFrom") ?? DateTime.MinValue); } set { setChannelValue("RenovationFrom", value); } }
        public DateTime RenovationTo { get { return Convert.ToDateTime(getChannelValue<object>("RenovationTo") ?? DateTime.MinValue); } set { setChannelValue("RenovationTo", value); } }
        /// <summary>
        /// Lists are stored as one string joined with '|': ["Beach","City"] is stored as
        /// "Beach|City", and a null or empty list is stored as "", which reads back as an empty
        /// list. An item containing '|' reads back as two items.
        /// </summary>
        public List<string> Location { get { return splitList(getChannelValue<string>("Location")); } set { setChannelValue("Location", String.Join("|", value ?? new List<string>())); } }
        public List<string> FacilitiesProvided { get { return splitList(getChannelValue<string>("FacilitiesProvided")); } set { setChannelValue("FacilitiesProvided", String.Join("|", value ?? new List<string>())); } }
        public List<string> ExtWebsites { get { return splitList(getChannelValue<string>("ExtWebsites")); } set { setChannelValue("ExtWebsites", String.Join("|", value ?? new List<string>())); } }

        /// <summary>
        /// These flags follow the same rule as the others: false where unset, and marked for Save
        /// on any assignment.
        /// </summary>
        public bool EnforceOnlineBusinessSource { get { return Convert.ToBoolean(getChannelValue<object>("EnforceOnlineBusinessSource") ?? false); } set { setChannelValue("EnforceOnlineBusinessSource", value); } }
        public bool EnforceOnlineTelNo { get { return Convert.ToBoolean(getChannelValue<object>("EnforceOnlineTelNo") ?? false); } set { setChannelValue("EnforceOnlineTelNo", value); } }
        public bool EnforceOnlineMobileNo { get { return Convert.ToBoolean(getChannelValue<object>("EnforceOnlineMobileNo") ?? false); } set { setChannelValue("EnforceOnlineMobileNo", value); } }
        public bool EnforceOnlineAddress { get { return Convert.ToBoolean(getChannelValue<object>("EnforceOnlineAddress") ?? false); } set { setChannelValue("EnforceOnlineAddress", value); } }
        public bool EnforceOnlineNationality { get { return Convert.ToBoolean(getChannelValue<object>("EnforceOnlineNationality") ?? false); } set { setChannelValue("EnforceOnlineNationality", value); } }
        public bool EnforceOnlineIDPassport { get { return Convert.ToBoolean(getChannelValue<object>("EnforceOnlineIDPassport") ?? false); } set { setChannelValue("EnforceOnlineIDPassport", value); } }
        public bool ShowOnlineModeOfTravel { get { return Convert.ToBoolean(getChannelValue<object>("ShowOnlineModeOfTravel") ?? false); } set { setChannelValue("ShowOnlineModeOfTravel", value); } }
        public bool ShowOnlineBusinessSource { get { return Convert.ToBoolean(getChannelValue<object>("ShowOnlineBusinessSource") ?? false); } set { setChannelValue("ShowOnlineBusinessSource", value); } }
        public bool ShowOnlineTelNo { get { return Convert.ToBoolean(getChannelValue<object>("ShowOnlineTelNo") ?? false); } set { setChannelValue("ShowOnlineTelNo", value); } }
        public bool ShowOnlineMobileNo { get { return Convert.ToBoolean(getChannelValue<object>("ShowOnlineMobileNo") ?? false); } set { setChannelValue("ShowOnlineMobileNo", value); } }
        public bool ShowOnlineAddress { get { return Convert.ToBoolean(getChannelValue<object>("ShowOnlineAddress") ?? false); } set { setChannelValue("ShowOnlineAddress", value); } }
        public bool ShowOnlineNationality { get { return Convert.ToBoolean(getChannelValue<object>("ShowOnlineNationality") ?? false); } set { setChannelValue("ShowOnlineNationality", value); } }
        public bool ShowOnlineIDPassport { get { return Convert.ToBoolean(getChannelValue<object>("ShowOnlineIDPassport") ?? false); } set { setChannelValue("ShowOnlineIDPassport", value); } }
        public bool ShowAvailability { get { return Convert.ToBoolean(getChannelValue<object>("ShowAvailability") ?? false); } set { setChannelValue("ShowAvailability", value); } }
        public bool AllowPayLater { get { return Convert.ToBoolean(getChannelValue<object>("AllowPayLater") ?? false); } set { setChannelValue("AllowPayLater", value); } }
        public bool DisplayUnitsLeft { get { return Convert.ToBoolean(getChannelValue<object>("DisplayUnitsLeft") ?? false); } set { setChannelValue("DisplayUnitsLeft", value); } }

        #endregion
        /// <summary>Writes the profile values that were set to the venue's SdVenue row.</summary>
        public bool Save()
        {
            // Any failure is logged and rethrown wrapped, so this method returns true or throws
            // and never returns false.
            try
            {
                // With nothing set since the last save, no connection is opened and the row is
                // left untouched.
                if (mChannelChanged.Count == 0)
                {
                    return true;
                }
                using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
                {
                    // Builds one statement naming each changed column with a parameter of the same
                    // name, e.g. "UPDATE SdVenue SET TelFax=@TelFax, MaxGuests=@MaxGuests WHERE
                    // VenueID=5"; the column names come only from the fixed names the property
                    // setters pass.
                    lDb.CreateCommand("UPDATE SdVenue SET " + String.Join(", ", mChannelChanged.Select(C => C + "=@" + C)) + " WHERE VenueID=" + VenueID, null);
                    foreach (string lColumn in mChannelChanged)
                    {
                        // Every changed column has a value here, because setChannelValue stores
                        // the value before it records the column.
                        object lValue = mChannelValues[lColumn];
                        // DateTime.MinValue is sent as a DateTime-typed null so that an unset date
                        // clears the column; any other value gets the type that dbType chooses
                        // from its runtime type.
                        lDb.AddParameter("@" + lColumn, lValue is DateTime && (DateTime)lValue == DateTime.MinValue ? DbType.DateTime : dbType(lValue), lValue is DateTime && (DateTime)lValue == DateTime.MinValue ? null : lValue, ParameterDirection.Input);
                    }
                    // The statement updates only the row whose VenueID matches; with no such row
                    // nothing changes, and no error is raised.
                    lDb.ExecuteNonQuery();
                }
                // The set is cleared only after the update has run, so after a failure the same
                // columns are still pending and a later Save sends them again.
                mChannelChanged.Clear();
                // Other cached data may have been built from the old row, so all of it is reset
                // once the new values are stored.
                SdlCache.ResetAll();
                return true;
            }
            catch (Exception ex)
            {
                // The exception is logged before it is wrapped, so the original error is recorded
                // even where the caller handles the wrapped one.
                Utils.WriteLog(ex, Utils.LogType.EXCEPTION);
                throw new Exception("Could not save the venue details", ex);
            }
        }

        /// <summary>Marks whether the venue is on the channel hub (SdVenue.CRSActive).</summary>
        public void UpdateCRSActive(bool pActive)
        {
            // Like Save, this reports a failure only by logging it and throwing a wrapped
            // exception.
            try
            {
                using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
                {
                    // This is written immediately and separately from the change set, so it does
                    // not wait for Save and any pending profile changes stay pending.
                    lDb.CreateCommand("UPDATE SdVenue SET CRSActive=" + DatabaseHandler.SQLBoolean(pActive) + " WHERE VenueID=" + VenueID, null);
                    lDb.ExecuteNonQuery();
                }
                // Where the row has not been read yet there is nothing to update; the first read
                // will fetch the new value from the database.
                if (mChannelValues != null)
                {
                    // Keeps the cached copy in step with the database without marking the column
                    // as changed, so a later Save does not write it again.
                    mChannelValues["CRSActive"] = pActive;
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.EXCEPTION);
                throw new Exception("Could not update the venue's CRS state", ex);
            }
        }

        /// <summary>
        /// Read-only: the flag can only be changed through UpdateCRSActive, which writes it at
        /// once.
        /// </summary>
        public bool CRSActive
        {
            // Reads false where the row has no value for the column.
            get { return Convert.ToBoolean(getChannelValue<object>("CRSActive") ?? false); }
        }

        /// <summary>
        /// Returns null for a column that is missing, null or DBNull, and the property getters map
        /// that null to their own default.
        /// </summary>
        T getChannelValue<T>(string pColumn) where T : class
        {
            loadChannelValues();
            object lValue;
            // With T as object, every value is returned as it is; with T as string, a non-string
            // value is converted, e.g. a stored int 3 is returned as "3".
            return mChannelValues.TryGetValue(pColumn, out lValue) && lValue != null && lValue != DBNull.Value ? (lValue is T ? (T)lValue : (T)(object)Convert.ToString(lValue)) : null;
        }

        /// <summary>
        /// Setting a value loads the row first, so the assigned value is not overwritten later by
        /// the first read.
        /// </summary>
        void setChannelValue(string pColumn, object pValue)
        {
            // The row is read at most once, so reads after a set see the value set here, not what
            // the database holds.
            loadChannelValues();
            mChannelValues[pColumn] = pValue;
            // A HashSet keeps each column once, however many times its property is set before
            // Save.
            mChannelChanged.Add(pColumn);
        }

        /// <summary>Reads the venue's SdVenue row (all its columns) once.</summary>
        void loadChannelValues()
        {
            // Once loaded, later calls return immediately and the row is never read again for this
            // instance; only UpdateCRSActive and setters change the cached values.
            if (mChannelValues != null)
            {
                return;
            }
            // All the columns of the venue's row are kept, including those no property exposes,
            // but only columns marked by a setter are ever written.
            mChannelValues = ChannelRow.ReadRow("SdVenue", "VenueID", VenueID);
        }

        /// <summary>
        /// The inverse of the '|' join used by the list setters: null or "" gives an empty list,
        /// and "a||b" gives three items, the middle one empty.
        /// </summary>
        static List<string> splitList(string pValue)
        {
            return String.IsNullOrEmpty(pValue) ? new List<string>() : pValue.Split('|').ToList();
        }

        /// <summary>
        /// Maps the runtime type of a value to a parameter type; the cases cover the property types
        /// this class stores.
        /// </summary>
        static DbType dbType(object pValue)
        {
            if (pValue is int) return DbType.Int32;
            if (pValue is bool) return DbType.Boolean;
            if (pValue is decimal) return DbType.Decimal;
            if (pValue is double) return DbType.Double;
            if (pValue is DateTime) return DbType.DateTime;
            // Strings, and null values set through a string property, fall through to String.
            return DbType.String;
        }
    }
}
