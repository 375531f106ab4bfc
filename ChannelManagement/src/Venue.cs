/*
 * Defines the channel-management data structs and a Venue class. The Venue class reads back the
 * rates assigned to a venue's channels and pushes the venue's details, logo, channel settings and
 * reservations to the web service reached through SdlCache.PMS2WEB. Its methods do not depend on
 * each other and take their shared data from SdlCache, not from instance state beyond the venue
 * ID. Venue details, the logo and channel settings are serialized with BinaryFormatter into byte
 * arrays before each upload call. Failures are logged with Utils.WriteLog, and then either
 * rethrown wrapped or returned as a failed ResponseStruct, depending on the method.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using SBase;
using SPMS2CRS;
using SdlUtils;
using SdlUtils.Structs;
using SdlAttractions = SdlUtils.SdlAttractions;
using SdlImage = SdlUtils.SdlImage;
using SdlRestaurant = SdlUtils.SdlRestaurant;

namespace ChannelManagement
{
    public partial class ChannelManagementStructs
    {
        public ChannelManagementStructs()
        {

        }
        #region Public Strtucts
        /// <summary>
        /// One rate linked to the venue's channels. GetVenueChannelsRates fills RateNameID and
        /// Channels from the service text, then Display, the name fields, LastDate and IsPackage
        /// from the matching rate-name record.
        /// </summary>
        public struct RateStruct
        {
            public int RateNameID;
            public bool Display;
            public string RateName;
            public string RateDescription;
            public DateTime LastDate;
            public bool IsPackage;
            /// <summary>
            /// Trimmed text that follows the first '-' in the service entry, kept as plain text and
            /// not parsed further.
            /// </summary>
            public string Channels;
        }
        public struct ImageStruct
        {
            public int ImageID;
            public int BDCTagID;
            public string Base64Image;
            public bool IsMain;
            public string Amenity;
            public string Caption;
        }
        #endregion

        #region BDC
        public struct LordaliaActiveSpecial
        {
            public int SpecialID;
            public string Description;
            public DateTime StartDate;
            public DateTime EndDate;
            public object Value1;
            public object Value2;
            public object Value3;
            public object Value4;
            public object Value5;
            public int ProductID;
            public List<int> RoomTypeIDs;
            public string Voucher;
            public int RateNameID;
            public int PMSProductID;
        }

        #endregion

        #region Online Setup
        /// <summary>
        /// Groups in one value everything describing a venue's online setup for one channel: the
        /// channel link, policies, attractions, images, selected rooms and rates, room types,
        /// promotions, specials and the channel property.
        /// </summary>
        public struct ChannelsStruct
        {
            public VenueChannelInfo Channel;
            public List<Classes.WebRoomType.PolicySetup> Policies;
            public List<Classes.WebRoomType.PolicySetup> CancelPolicies;
            public List<SdlFeePolicies> FeePolicies;
            public List<SdlAttractions> Attractions;
            public SdlRestaurant Restaurant;
            public SdlVenueInfo VenueInfo;
            public List<int> SelectedRoomIDs;
            public List<SdlUtils.Structs.RatesSetup> SelectedRates;
            public List<Classes.WebRoomType> WebRoomTypes;
            public List<SdlImage> GalleryImages;
            public List<Classes.BDCPromotion> Promotions;
            public List<Classes.SdlChannelVenueSpecial> VenueSpecials;
            public SdlImage WebsiteLogo;
            public List<RoomTypeImageStruct> RoomTypeImages;
            public List<Classes.BDCOpportunity> Opportunities;
            public Classes.ChannelProperty ChannelProperty;
            public List<Classes.WebRoomType> OnlineRoomTypes;
            public string HotelCode;
        }

        /// <summary>
        /// Pairs a channel record with the venue's own settings for it. UploadVenueChannels finds
        /// entries through mChannel.ChannelID and edits both parts.
        /// </summary>
        public struct VenueChannelInfo
        {
            public Classes.SdlChannel mChannel;
            public Classes.SdlVenueChannel mVenueChannel;
            public List<int> ProductIDs;
        }

        public struct VenueChannelInfos
        {
            public List<VenueChannelInfo> Channels;
            public List<Classes.ChannelProperty> ChannelProperties;
        }

        #endregion

        /// <summary>
        /// One accommodation product as listed by GetUploadRoomRoomTypes, which always sets
        /// Uploaded and IsDorm to false, so other values can only come from callers.
        /// </summary>
        public struct RoomsSetup
        {
            public int ProductID;
            public int ProductTypeID;
            public string ProductName;
            public string ProductTypeName;
            public bool Uploaded;
            public bool IsDorm;
        }

        public struct InternetRoomTypeDetails
        {
            public int ProductTypeID;
            public string Name;
            public string Description;
            public string ChildPolicy;
            public double FloorSize;
            public bool Smoking;
            public int BookingComRoomTypeID;
            public List<SdlRoomType.RoomTypeBedSetup> BedSetups;
            public List<SdlRoomType.RoomTypeFacility> Facilities;
        }
    }
    /// <summary>
    /// Holds a venue ID and a channel ID and runs the rate lookup, upload and removal operations
    /// for that venue.
    /// </summary>
    public class Venue
    {
        /// <summary>
        /// Venue used by the instance methods, except UploadVenueDetails, which uses the VenueID of
        /// the SdlVenueInfo it receives.
        /// </summary>
        private int mVenueID;
        private int mChannelID;
        /// <summary>
        /// A Venue class that is being passed on to web service to represent a venue
        /// </summary>
        /// <param name="pVenueID"></param>
        /// <param name="pChannelID"></param>
        public Venue(int pVenueID, int pChannelID)
        {
            mVenueID = pVenueID;
            mChannelID = pChannelID;
        }
      
        /// <summary>
        /// Gets a list of rates set up for the venue's channels
        /// </summary>
        public List<ChannelManagementStructs.RateStruct> GetVenueChannelsRates()
        {
            try
            {
                string[] rateChannels;
                // A failed fetch of the rate-channel list returns an empty list instead of
                // throwing.
                if (!SdlCache.PMS2WEB.GetVenueRateChannels(mVenueID, out rateChannels))
                {
                    return new List<ChannelManagementStructs.RateStruct>();
                }
                if (rateChannels == null || rateChannels.Length < 0)
                {
                    return new List<ChannelManagementStructs.RateStruct>();
                }
                var rt = new List<ChannelManagementStructs.RateStruct>();
                // Each entry is read as '<rateID>-<channels>'. For example, '12-3,5' gives
                // RateNameID 12 with Channels '3,5', while '12-a-b' keeps only 'a' because just
                // the first two pieces are used.
                foreach (var item in rateChannels)
                {
                    var split = item.Split('-');
                    if (split == null || split.Length <= 1) continue;
                    int rateID;
                    // Entries with a non-numeric ID, or an ID of zero or less, are skipped
                    // silently, as are entries without a dash.
                    if (!int.TryParse(split[0], out rateID) || rateID <= 0) continue;
                    if (split[1] == null) continue;
                    var rate = new ChannelManagementStructs.RateStruct
                    {
                        RateNameID = rateID,
                        Channels = split[1].Trim()
                    };
                    rt.Add(rate);
                }
                // CalendarDisplay is read as comma-separated rate IDs and parsed into the two
                // displayRates slots. A piece that fails to parse leaves 0 in its slot, because
                // TryParse writes 0 on failure.
                var displayNames = SdlCache.ActiveVenueFromDB.CalendarDisplay.Split(',');
                var displayRates = new int[2];
                if (displayNames != null && displayNames.Length > 0)
                {
                    for (int i = 0; i < displayNames.Length; i++)
                    {
                        int.TryParse(displayNames[i], out displayRates[i]);
                    }
                }
                // All rate-name records are loaded once and matched by RateNameID. Collected
                // entries with no match keep Display false and their name, description and date
                // fields unset.
                var searchRates = SdhRateNames.LoadAll(false, -1);
                for (int j = 0; j < rt.Count; j++)
                {
                    // RateStruct is a value type, so a copy is edited and then written back to
                    // rt[j]. Assigning to a field of a list element directly would not compile.
                    var tmp = rt[j];
                    for (int k = 0; k < searchRates.Count; k++)
                    {
                        if (rt[j].RateNameID != searchRates[k].RateNameID) continue;
                        bool res = false;
                        // Display is true when this rate ID equals either parsed calendar ID. With
                        // CalendarDisplay '4,9', only rates 4 and 9 are flagged.
                        for (int i = 0; i < displayRates.Length; i++)
                        {
                            if (displayRates[i] == searchRates[k].RateNameID)
                            {
                                res = true;
                            }
                        }
                        tmp.Display = res;
                        tmp.RateName = searchRates[k].Name;
                        tmp.RateDescription = searchRates[k].Description;
                        tmp.LastDate = searchRates[k].LastDate;
                        tmp.IsPackage = searchRates[k].IsPackage;
                        rt[j] = tmp;
                    }
                }
                return rt;
            }
            catch (Exception ex)
            {
                // The error is logged for the administrator and rethrown wrapped, so callers get
                // an exception rather than a partial list.
                Utils.WriteLog(ex, Utils.LogType.EmailAdmin);
                throw new Exception("Could not Get Venue Channels Rates", ex);
            }
        }

        #region Uploading

        /// <summary>
        /// Prepares and updates all information to the integration web service including
        /// 1. Venue Deatails
        /// 2. Logo Image
        /// </summary>
        public ResponseStruct UploadVenueDetails(SdlVenueInfo pVenue, int pActiveUserID)
        {
            var res = new ResponseStruct();
            try
            {
                var mStream = new MemoryStream();
                var result = true;

                // Counts products that are active, not hidden and accommodation. A null product
                // cache leaves the count at 0.
                var rooms = 0;
                if (SdlCache.Products != null)
                {
                    foreach (var product in SdlCache.Products)
                    {
                        if (product.IsActive && !product.IsHidden && SdlCache.IsAccommodation(product.ProductID))
                        {
                            rooms++;
                        }
                    }
                }

                byte[] downloadVenue = null;
                var mVenue = new SdlVenue();
                // Starts from the venue record the service already holds, so fields not assigned
                // below keep their uploaded values. If the download fails, a new SdlVenue is used
                // instead.
                if (SdlCache.PMS2WEB.DownloadVenue(pVenue.VenueID, out downloadVenue))
                {
                    using (mStream = new MemoryStream(downloadVenue))
                    {
                        var f1 = new BinaryFormatter() { Binder = HubTypesBinder.Instance };
                        mVenue = (SdlVenue)f1.Deserialize(mStream);
                    }
                }
                mVenue.VenueID = pVenue.VenueID;
                mVenue.Rooms = rooms;
                mVenue.Name = pVenue.Name;
                // Group names, technical contact fields and commission values are cleared on every
                // upload, overwriting whatever the downloaded record held.
                mVenue.Groupname1 = "";
                mVenue.Groupname2 = "";
                mVenue.Groupname3 = "";
                mVenue.PostalAddress = pVenue.AddressPostalAddress;
                mVenue.PostalProv = pVenue.AddressPostalProv;
                mVenue.PostalCode = pVenue.AddressPostalCode;
                mVenue.PostalCity = pVenue.AddressPostalCity;
                mVenue.PostalCountryID = pVenue.AddressPostalCntryID;
                mVenue.PhysicalAddress = pVenue.AddressWorkAddress;
                mVenue.PhysicalProv = pVenue.AddressWorkProv;
                mVenue.PhysicalCode = pVenue.AddressWorkCode;
                mVenue.PhysicalCity = pVenue.AddressWorkCity;
                mVenue.PhysicalCountryID = pVenue.AddressWorkCntryID;
                mVenue.AdminLastname = pVenue.AdminLastName;
                mVenue.Child1Text = pVenue.Child1Text;
                mVenue.Child2Text = pVenue.Child2Text;
                mVenue.Child3Text = pVenue.Child3Text;
                mVenue.TechicalLastname = "";
                mVenue.TechicalFirstname = "";
                mVenue.TechicalCell = "";
                mVenue.TechicalTell = "";
                mVenue.TechicalFax = "";
                mVenue.TechicalEmail = "";
                mVenue.CommPerc = 0;
                mVenue.CommAmount = 0;
                mVenue.CommMontlyAmount = 0;
                mVenue.CommCurrency = 0;
                mVenue.CommAuthorised = 0;
                mVenue.Location = new System.Collections.ArrayList(pVenue.Location);
                mVenue.VenueType = pVenue.VenueType;
                mVenue.SinglesFrom = pVenue.SinglesFrom;
                mVenue.DormsFrom = pVenue.DormsFrom;
                mVenue.SharingFrom = pVenue.SharingFrom;
                mVenue.StarGrading = pVenue.StarGrading;

                // Tax applies only when a VAT registration number is present, and the percentage
                // then comes from the default tax entry.
                mVenue.UseTax = (string.IsNullOrEmpty(pVenue.VATRegNo) ? 0 : 1) == 1;
                if (mVenue.UseTax)
                {
                    // A failed tax lookup is swallowed, leaving TaxPercentage as it was in the
                    // downloaded or new record.
                    try
                    {
                        mVenue.TaxPercentage = (float)SdlCache.GetTaxInfo(SdlCache.GetDefaultTaxID()).mPercentage;
                    }
                    catch
                    {
                        //Empty Catch 
                    }
                }
                else
                {
                    mVenue.TaxPercentage = 0;
                }
                mVenue.AdminFirstname = pVenue.AdminFirstName;
                mVenue.AfterHoursCell = pVenue.TelAfterHours;
                mVenue.AdminCell = pVenue.TelMobile;
                mVenue.AdminTell = pVenue.TelBusiness;
                mVenue.AdminFax = pVenue.TelFax;
                mVenue.AdminEmail = pVenue.EmailManager;
                mVenue.Website = pVenue.WebSite;
                mVenue.ChildPolicy = pVenue.ChildPolicy;
                mVenue.MaxGuests = pVenue.MaxGuests;
                mVenue.WebDescriptionShort = pVenue.WebDescriptionShort;
                mVenue.TermsAndConditions = pVenue.TermsAndConditions;
                mVenue.Attractions = pVenue.Attractions;
                mVenue.EventsAcivities = pVenue.EventsActivities;
                mVenue.LanguagesSpoken = pVenue.LanguagesSpoken;
                mVenue.TimeArrive = pVenue.TimeArrive;
                mVenue.TimeDepart = pVenue.TimeDepart;
                mVenue.Directions = pVenue.Directions;
                mVenue.WebCancellationPolicy = pVenue.WebCancellationPolicy;
                mVenue.DistFromAirport = pVenue.DistFromAirport;
                mVenue.AirportName = pVenue.AirportName;
                mVenue.Longitude = pVenue.Longitude;
                mVenue.Latitude = pVenue.Latitude;
                mVenue.EnforceModeOfTravel = pVenue.EnforceOnlineModeOfTravel;
                mVenue.EnforceBusinessSource = pVenue.EnforceBussinessSource;
                // Status IDs 0 to 4 set the provisional, confirmed, in-house, checked-out and
                // active-out colour pairs, converted to HTML colour text. Any other status ID is
                // ignored.
                foreach (var status in SdlCache.ReservationStatuses)
                {
                    var font = ExtensionMethods.ToHtmlColor(status.FontColor);
                    var fill = ExtensionMethods.ToHtmlColor(status.FillColor);
                    switch (status.ReservationStatusID)
                    {
                        case 0:
                            mVenue.ProvisionalStatusFontColour = font;
                            mVenue.ProvisionalStatusFillColour = fill;
                            break;
                        case 1:
                            mVenue.ConfirmedStatusFontColour = font;
                            mVenue.ConfirmedStatusFillColour = fill;
                            break;
                        case 2:
                            mVenue.InHouseStatusFontColour = font;
                            mVenue.InHouseStatusFillColour = fill;
                            break;
                        case 3:
                            mVenue.CheckedOutStatusFontColour = font;
                            mVenue.CheckedOutStatusFillColour = fill;
                            break;
                        case 4:
                            mVenue.ActiveOutStatusFontColour = font;
                            mVenue.ActiveOutStatusFillColour = fill;
                            break;
                    }
                }
                // Location and facility lists are rebuilt from each entry's ToString() text,
                // replacing what the record held before.
                mVenue.Location = new System.Collections.ArrayList();
                for (int i = 0; i < pVenue.Location.Count; i++)
                {
                    mVenue.Location.Add(pVenue.Location[i].ToString());
                }
                mVenue.FacilitiesProvided = new System.Collections.ArrayList();
                for (int i = 0; i < pVenue.FacilitiesProvided.Count; i++)
                {
                    mVenue.FacilitiesProvided.Add(pVenue.FacilitiesProvided[i].ToString());
                }
                mVenue.WebCancellationPolicy2 = pVenue.WebCancellationPolicy2;
                mVenue.GuestIdentification = pVenue.GuestIdentification;
                mVenue.InformArrivalTime = pVenue.InformArrivalTime;
                mVenue.Renovation = pVenue.Renovation;
                mVenue.RenovationFrom = pVenue.RenovationFrom;
                mVenue.RenovationTo = pVenue.RenovationTo;
                mVenue.PayBeforeStay = pVenue.PayBeforeStay;
                mVenue.SecurityDeposit = pVenue.SecurityDeposit;
                mVenue.SecurityDepositAmount = pVenue.SecurityDepositAmount;
                mVenue.TattooRestriction = pVenue.TattooRestriction;
                mVenue.PetsPolicy = pVenue.PetsPolicy;
                mVenue.ChildPolicy2 = pVenue.ChildPolicy2;
                mVenue.HasRestaurant = pVenue.HasRestaurant;
                mVenue.AirportCode = pVenue.AirportCode;
                mVenue.TransportPrice = pVenue.TransportPrice;
                mVenue.BreakfastPrice = pVenue.BreakfastPrice;
                mVenue.JourneyTime = pVenue.JourneyTime;
                mVenue.TransportArranged = pVenue.TransportArranged;
                mVenue.TransportType = pVenue.TransportType;
                mVenue.SaveCancelAsNoShow = pVenue.SaveCancelAsNoShow;
                mVenue.GoogleMapsPin = pVenue.GoogleMapsPin;
                mVenue.GoogleHotelActivated = pVenue.GoogleHotelActivated;
                mVenue.GoogleHotelPropertyName = pVenue.GoogleHotelPropertyName;
                mVenue.GoogleHotelLinked = pVenue.GoogleHotelLinked;
                mVenue.ExtWebsites = new System.Collections.ArrayList();
                mVenue.ExtWebsites.AddRange(pVenue.ExtWebsites);
                mVenue.SetIntCatTaxed = pVenue.SetIntCatTaxed;
                mVenue.SendGuestConfirmationSMS = pVenue.SendGuestConfirmationSMS;
                mVenue.SendVenueConfirmationSMS = pVenue.SendVenueConfirmationSMS;
                mVenue.SMSConfNumbers = pVenue.SMSConfNumbers;
                // The logo bytes are embedded only for a positive image ID. Otherwise LogoImage
                // keeps whatever the downloaded or new record had.
                var img = new SdlImage(pVenue.LogoImageID);
                if (img.ImageID > 0)
                {
                    mVenue.LogoImage = img.Image;
                }
                // MemoryStream.ToArray still returns the written bytes after the using block
                // disposes the stream, and the upload call below relies on that.
                using (mStream = new MemoryStream())
                {
                    var formatter = new BinaryFormatter();
                    formatter.Serialize(mStream, mVenue);
                }
                if (SdlCache.PMS2WEB.UploadVenueInfo(mStream.ToArray()))
                {
                    // A successful upload marks the local venue as active on the CRS.
                    pVenue.UpdateCRSActive(true);
                }
                else
                {
                    res.MessageText = "Could not upload venue details, please try again !";
                    result = false;
                }
                // This check runs after the upload. With CRS sync off, the result becomes false
                // and this message replaces any earlier one, even when the upload itself
                // succeeded.
                if (!SdlCache.Interfaces.CRSSync)
                {
                    res.MessageText = "Could not upload venue details, CRS is Inactive, please try again !";
                    result = false;
                }

                // The logo is sent on its own only if every step so far succeeded. With no logo
                // image, the remote LogoImage entry for the venue is deleted instead.
                if (result)
                {
                    img = new SdlImage(pVenue.LogoImageID);
                    if (img.ImageID > 0)
                    {
                        mStream = new MemoryStream();
                        var formatter = new BinaryFormatter();
                        formatter.Serialize(mStream, img.Image);
                        mStream.Close();
                        if (!SdlCache.PMS2WEB.UploadImageInfo(mStream.ToArray(), "SdVenues", "LogoImage",
                            pVenue.VenueID, -1, ""))
                        {
                            res.MessageText = "Could not upload logo image, please try again !";
                            result = false;
                        }
                    }
                    else
                    {
                        SdlCache.PMS2WEB.DeleteImageInfo("SdVenues", "LogoImage", pVenue.VenueID, -1, "");
                    }
                }
                // The activity log entry and the success message are written only when every step
                // above succeeded.
                if (result)
                {
                    SdlActivityLog.AddActivity("User successfully uploaded Venue details (Internet)",
                        Enums.ActivityCategory.Reservations, -1, pActiveUserID);
                    res.MessageText = "Venue details uploaded successfully !";
                }
                res.Result = result;
            }
            catch (Exception ex)
            {
                res.MessageText = "Could not upload venue details, please try again !";
                Utils.WriteLog(ex, Utils.LogType.EmailAdmin);
                // The exception is logged and rethrown wrapped, so callers receive the exception
                // rather than res.
                throw new Exception("Could not upload venue details", ex);
            }
            return res;
        }

        /// <summary>
        /// Uploads all Venue Channels
        /// </summary>
        public ResponseStruct UploadVenueChannels(List<UploadVenueChannelModel> pData, int pActiveUserID)
        {
            // Starts as a success. Only a false return from the service upload turns it into a
            // failure.
            var res = new ResponseStruct
            {
                Result = true,
                MessageText = " Venue Channels Uploaded successfully."
            };
            try
            {
                // Loads the venue's current channel list, so channels not named in pData are still
                // sent, unchanged.
                var channelInfos = VenueChannels.GetVenueChannels(mVenueID);
                // Each item in pData updates the first channel with the same ChannelID, and items
                // with no match are ignored. The currency symbol is looked up from the currency
                // number, not taken from pData.
                foreach (var t in pData)
                {
                    foreach (var t1 in channelInfos)
                    {
                        if (t1.mChannel.ChannelID == t.ChannelID)
                        {
                            t1.mChannel.CommissionDeducted = t.CommDeducted;
                            t1.mVenueChannel.SaveComms = t.SaveComms;
                            t1.mVenueChannel.CommissionPerc = (float)t.CommPerc;
                            t1.mVenueChannel.CurrencyNumber = t.CurrencyNumber;
                            t1.mVenueChannel.CurrencySymbol = SdlCache.CurrencyCodes.GetSymbol(t.CurrencyNumber);
                            t1.mVenueChannel.SMSGuest = t.SMSGuest;
                            t1.mVenueChannel.SMSVenue = t.SMSVenue;
                            t1.mVenueChannel.EmailVenue = t.EmailVenue;
                            t1.mVenueChannel.EmailGuest = t.EmailGuest;
                            t1.mVenueChannel.Emails = t.Emails;
                            t1.mVenueChannel.MobileNo = t.MobileNo;
                            break;
                        }
                    }
                }
                byte[] data = null;
                using (var mStream = new MemoryStream())
                {
                    var formatter = new BinaryFormatter();
                    // The whole channel list is serialized as one array, so every channel is
                    // uploaded on each call, whether edited or not.
                    formatter.Serialize(mStream, channelInfos.ToArray());
                    data = mStream.ToArray();
                }
                string error;
                // The error text from the service is not passed on; the response carries a fixed
                // message.
                if (!SdlCache.PMS2WEB.UploadVenueChannels(data, out error))
                {
                    res.Result = false;
                    res.MessageText = "Could not upload Venue Channels";
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.EmailAdmin);
                // Unexpected exceptions are logged and rethrown wrapped, not returned as a failed
                // response.
                throw new Exception("Could not upload Venue Channels", ex);
            }
            return res;
        }

        /// <summary>
        /// Resets and resends all reservations to the integration web service
        /// </summary>
        public ResponseStruct UploadReservations(int pActiveUserID)
        {
            var res = new ResponseStruct
            {
                Result = true,
                MessageText = "Reservations Uploaded successfully."
            };
            try
            {
                // Reservations are removed on the service first, local CRS IDs are then reset with
                // an empty argument, and only then does ResendSRSReservations send them again. A
                // throw at any step stops the later steps.
                SdlCache.PMS2WEB.DeleteAllReservations(mVenueID);
                SdhReservation.ResetCRSIDs("");
                SRSInterface.ResendSRSReservations();
                SdlActivityLog.AddActivity("User successfully uploaded reservations", SdlUtils.Enums.ActivityCategory.Reservations, -1, pActiveUserID);
                // On success, the initial response is replaced with caption and message text from
                // the resource table.
                res = new ResponseStruct
                {
                    Result = true,
                    CaptionText = SdlResources.getValue("strResult"),
                    MessageText = SdlResources.getValue("strResUpdateSucc"),
                };
            }
            catch (Exception ex)
            {
                // Failures here are logged and returned as a failed response instead of being
                // rethrown. Steps that already ran before the throw are not undone.
                Utils.WriteLog(ex, Utils.LogType.EmailAdmin);
                res = new ResponseStruct
                {
                    Result = false,
                    MessageText = "Could not upload reservations, please try again !"
                };
            }
            return res;
        }

        /// <summary>
        /// Lists every product whose product type is accommodation, without the active or hidden
        /// checks used for the room count in UploadVenueDetails. If anything throws, it logs and
        /// returns null, so callers must tell null apart from an empty list.
        /// </summary>
        public static List<ChannelManagementStructs.RoomsSetup> GetUploadRoomRoomTypes()
        {
            try
            {
                var ret = new List<ChannelManagementStructs.RoomsSetup>();
                foreach (var product in SdlCache.Products.Where(P => SdlCache.IsTypeAccommodation(P.ProductTypeID)).ToList())
                {
                    ret.Add(new ChannelManagementStructs.RoomsSetup
                    {
                        ProductID = product.ProductID,
                        ProductTypeID = product.ProductTypeID,
                        ProductName = product.Name,
                        ProductTypeName = SdlCache.GetProductTypeNameFromProductTypeID(product.ProductTypeID),
                        Uploaded = false,
                        IsDorm = false
                    });
                }
                return ret;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.EmailAdmin);
            }
            return null;
        }

        #endregion

        #region Clear Details

        /// <summary>
        /// Removes the venue's information from the web service. The response starts as a failure
        /// built from resource text and is replaced only when DeleteVenueInfo returns true.
        /// </summary>
        public ResponseStruct DeleteVenueInfoFromInternet(int pActiveUserID)
        {
            var resp = new ResponseStruct
            {
                Result = false,
                CaptionText = SdlResources.getValue("strResult"),
                MessageText = SdlResources.getValue("strNotRemVen")
            };
            try
            {
                if (SdlCache.PMS2WEB.DeleteVenueInfo(mVenueID))
                {
                    // After a confirmed removal, the local venue's CRS active flag is cleared
                    // before the success response is built.
                    new SdlVenueInfo(mVenueID).UpdateCRSActive(false);
                    resp = new ResponseStruct
                    {
                        Result = true,
                        CaptionText = SdlResources.getValue("strResult"),
                        MessageText = SdlResources.getValue("strVenInfoRem") + "\n\n" + SdlResources.getValue("strRestartServ")
                    };
                    SdlActivityLog.AddActivity("User successfully removed venue from internet", Enums.ActivityCategory.Reservations, -1, pActiveUserID);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, and the response as it stands at that point
                // is returned, whether failure or success.
                Utils.WriteLog(ex, Utils.LogType.EmailAdmin);
            }
            return resp;
        }
        #endregion
    }
}
