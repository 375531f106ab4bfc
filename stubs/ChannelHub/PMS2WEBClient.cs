// Stand-in for the channel hub: the maker's CRS server ("SPMS") behind SdlCache.PMS2WEB, which keeps the venues' channel content
// and relays it to Booking.com, Airbnb and Google Hotels. It can't be had here: this client does the hub's work itself, keeping
// what it is sent in HubRecords (HubStore) and answering downloads and reads from that. What the hub would relay on to a channel
// is recorded as a push (kind "Push") and answered from what the hub holds for that channel property.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using SPMS2CRS;

namespace ChannelHub
{
    public partial class PMS2WEBClient
    {
        const string VENUE = "Venue", VENUECHANNEL = "VenueChannel", PROPERTY = "ChannelProperty", RESTAURANT = "Restaurant", ATTRACTIONS = "Attractions",
                     GALLERY = "GalleryImage", ROOMTYPE = "RoomType", CHANNELROOMTYPE = "ChannelRoomType", ROOM = "Room", CHANNELROOM = "ChannelRoom",
                     POLICIES = "PolicySetups", PROMOTION = "BDCPromotion", OPPORTUNITY = "BDCOpportunity", DISCOUNT = "ChannelDiscount",
                     DESCRIPTIONS = "RoomTypeDescriptions", EXPECTATIONS = "RoomTypeExpectations", PUSH = "Push", RESERVATION = "Reservation",
                     CANCELLATION = "Cancellation", RATEINFO = "ChannelRateInfo", FEEPOLICIES = "FeePolicies",
                     GUESTREVIEW = "GuestReview";

        #region Venue

        public bool DownloadVenue(int pVenueID, out byte[] pData)
        {
            SdlVenue lVenue = HubStore.Values<SdlVenue>(VENUE, pVenueID).FirstOrDefault();
            pData = lVenue == null ? null : HubStore.Serialize(lVenue);
            return lVenue != null;
        }

        public bool UploadVenueInfo(byte[] pData)
        {
            SdlVenue lVenue = (SdlVenue)HubStore.Deserialize(pData);
            if (lVenue.VenueID <= 0)
            {
                return false;
            }
            HubStore.Save(VENUE, lVenue.VenueID, -1, -1, lVenue.VenueID, lVenue);
            return true;
        }

        public bool UploadVenueInfoNew(byte[] pData)
        {
            return UploadVenueInfo(pData);
        }

        /// <summary>Takes the venue off the hub: its profile, rooms and room types, links, images, specials, agents, extras and rates (its channels and properties stay).</summary>
        public bool DeleteVenueInfo(int pVenueID)
        {
            if (HubStore.Delete(VENUE, pVenueID) == 0)
            {
                return false;
            }
            foreach (string lKind in new[] { ROOM, ROOMTYPE, CHANNELROOM, CHANNELROOMTYPE, GALLERY, RESTAURANT, ATTRACTIONS, VENUESPECIAL, AGENTS, PRODUCT, PRODUCTTYPE, RATENAME, RATEVALUES, RATEINFO, RATERULE, POLICIES })
            {
                HubStore.Delete(lKind, pVenueID);
            }
            foreach (VenueChannelInfo lChannel in HubStore.Values<VenueChannelInfo>(VENUECHANNEL, pVenueID))
            {
                RemoveChannelManagementRateCodes(lChannel.mChannel.ChannelID, pVenueID);
            }
            return true;
        }

        public bool SaveVenueAttractions(byte[] pData)
        {
            List<SdlAttractions> lAttractions = (List<SdlAttractions>)HubStore.Deserialize(pData);
            if (lAttractions.Count == 0)
            {
                return false;
            }
            HubStore.Save(ATTRACTIONS, lAttractions[0].VenueID, -1, -1, lAttractions[0].VenueID, lAttractions);
            return true;
        }

        public bool UploadVenueRestaurant1(byte[] pData)
        {
            SdlRestaurant lRestaurant = (SdlRestaurant)HubStore.Deserialize(pData);
            HubStore.Save(RESTAURANT, lRestaurant.VenueID, -1, -1, lRestaurant.VenueID, lRestaurant);
            return true;
        }

        #endregion

        #region Venue channels

        public bool DownloadVenueChannels(int pVenueID, out byte[] pData)
        {
            pData = HubStore.Serialize(HubStore.Values<VenueChannelInfo>(VENUECHANNEL, pVenueID).ToArray());
            return true;
        }

        public bool UploadVenueChannels(byte[] pData, out string pMessage)
        {
            pMessage = string.Empty;
            foreach (VenueChannelInfo lInfo in (VenueChannelInfo[])HubStore.Deserialize(pData))
            {
                if (lInfo.mChannel == null || lInfo.mVenueChannel == null || lInfo.mVenueChannel.VenueID <= 0)
                {
                    pMessage = "A channel without its venue settings can't be saved";
                    return false;
                }
                HubStore.Save(VENUECHANNEL, lInfo.mVenueChannel.VenueID, lInfo.mChannel.ChannelID, -1, lInfo.mChannel.ChannelID, lInfo);
            }
            return true;
        }

        public bool GetVenueChannelsSaveComms(int pVenueID, out byte[] pData)
        {
            pData = HubStore.Serialize(HubStore.Values<VenueChannelInfo>(VENUECHANNEL, pVenueID)
                                               .Select(C => new SdlVenueChannel.SaveCommsStruct() { ChannelID = C.mChannel.ChannelID, SaveComms = C.mVenueChannel.SaveComms }).ToArray());
            return true;
        }

        public int GetVenueChannelCurrencyNumber(int pChannelID, int pVenueID)
        {
            VenueChannelInfo lInfo = HubStore.Values<VenueChannelInfo>(VENUECHANNEL, pVenueID, pChannelID).FirstOrDefault();
            return lInfo.mVenueChannel == null ? -1 : lInfo.mVenueChannel.CurrencyNumber;
        }

        public bool GetVenueChannelsIsCurrencyInUse(int pVenueID, int pCurrencyNumber)
        {
            return HubStore.Values<VenueChannelInfo>(VENUECHANNEL, pVenueID).Any(C => C.mVenueChannel.CurrencyNumber == pCurrencyNumber);
        }

        /// <summary>Records that the venue accepted the channel's contract.</summary>
        public bool SaveContractAgreement(int pVenueID, int pChannelID, DateTime pDate, string pContractText)
        {
            List<VenueChannelInfo> lInfos = HubStore.Values<VenueChannelInfo>(VENUECHANNEL, pVenueID, pChannelID);
            if (lInfos.Count == 0)
            {
                return false;
            }
            lInfos[0].mVenueChannel.AcceptedContract = true;
            HubStore.Save(VENUECHANNEL, pVenueID, pChannelID, -1, pChannelID, lInfos[0]);
            return true;
        }

        /// <summary>"rateID-channel names" for each rate of the venue that is linked to channels.</summary>
        public bool GetVenueRateChannels(int pVenueID, out string[] pRateChannels)
        {
            List<SdlVenueChannel.ChannelManagerRateInfo> lRates = HubStore.Values<SdlVenueChannel.ChannelManagerRateInfo>(RATEINFO, pVenueID);
            List<VenueChannelInfo> lChannels = HubStore.Values<VenueChannelInfo>(VENUECHANNEL, pVenueID);
            pRateChannels = lRates.GroupBy(R => R.RateNameID)
                                  .Select(G => G.Key + "-" + String.Join(", ", G.Select(R => lChannels.Where(C => C.mChannel.ChannelID == R.ChannelID).Select(C => C.mChannel.Name).FirstOrDefault() ?? R.ChannelID.ToString()).Distinct()))
                                  .ToArray();
            return true;
        }

        #endregion

        #region Channel properties

        public bool UploadChannelPropertyInfo(byte[] pData, out string pMessage, out int pChannelPropertyID)
        {
            pMessage = string.Empty;
            ChannelProperty lProperty = ((SdlDB.PropertyInfoStruct)HubStore.Deserialize(pData)).ChannelProperty;
            if (lProperty == null || String.IsNullOrEmpty(lProperty.PropertyName))
            {
                pChannelPropertyID = -1;
                pMessage = "Property name not specified";
                return false;
            }
            if (lProperty.ChannelPropertyID <= 0)
            {
                lProperty.ChannelPropertyID = HubStore.NextKey(PROPERTY);
            }
            pChannelPropertyID = lProperty.ChannelPropertyID;
            HubStore.Save(PROPERTY, lProperty.VenueID, lProperty.ChannelID, lProperty.ChannelPropertyID, lProperty.ChannelPropertyID, lProperty);
            return true;
        }

        public bool DownloadChannelPropertyInfo1(int pChannelPropertyID, out byte[] pData)
        {
            ChannelProperty lProperty = property(pChannelPropertyID);
            pData = lProperty == null ? null : HubStore.Serialize(lProperty);
            return lProperty != null;
        }

        public bool DownloadChannelPropertyInfo(int pVenueID, int pChannelID, out byte[] pData)
        {
            pData = HubStore.Serialize(HubStore.Values<ChannelProperty>(PROPERTY, pVenueID, pChannelID).ToArray());
            return true;
        }

        public bool RemoveChannelProperty(int pChannelPropertyID, int pVenueID)
        {
            if (HubStore.Delete(PROPERTY, pVenueID, -1, pChannelPropertyID) == 0)
            {
                return false;
            }
            foreach (string lKind in new[] { CHANNELROOMTYPE, CHANNELROOM, POLICIES, PROMOTION, DISCOUNT, GALLERY })
            {
                HubStore.Delete(lKind, pVenueID, -1, pChannelPropertyID);
            }
            return true;
        }

        public bool UpdatePropertyHotelcode(int pChannelPropertyID, int pVenueID, string pHotelCode)
        {
            ChannelProperty lProperty = property(pChannelPropertyID);
            if (lProperty == null || lProperty.VenueID != pVenueID || String.IsNullOrEmpty(pHotelCode))
            {
                return false;
            }
            lProperty.HotelCode = pHotelCode;
            HubStore.Save(PROPERTY, lProperty.VenueID, lProperty.ChannelID, lProperty.ChannelPropertyID, lProperty.ChannelPropertyID, lProperty);
            return true;
        }

        public bool GetHotelCode1(int pChannelPropertyID, out string pHotelCode)
        {
            ChannelProperty lProperty = property(pChannelPropertyID);
            pHotelCode = lProperty == null ? string.Empty : lProperty.HotelCode;
            return lProperty != null;
        }

        /// <summary>Whether the channel's connectivity API is authorised for the property (for any property of the venue where none is given).</summary>
        public bool GetCAPIAuthorised(int pVenueID, int pChannelID, int pChannelPropertyID)
        {
            return HubStore.Values<ChannelProperty>(PROPERTY, pVenueID, pChannelID, pChannelPropertyID).Any(P => P.CAPIAuthorised);
        }

        /// <summary>Takes the property details of a Booking.com upload (step 3) and answers the property as the hub now holds it.</summary>
        public bool UploadBookingComVenueInfo1(ref byte[] pData, out string pMessage)
        {
            pMessage = string.Empty;
            SdlDB.BDCUploadStruct lUpload = (SdlDB.BDCUploadStruct)HubStore.Deserialize(pData);
            ChannelProperty lHeld = lUpload.ChannelProperty == null ? null : property(lUpload.ChannelProperty.ChannelPropertyID);
            if (lHeld == null)
            {
                pMessage = "Channel property not found, save the property first";
                return false;
            }
            if (String.IsNullOrEmpty(lUpload.GeneralFirstname) || String.IsNullOrEmpty(lUpload.GeneralLastname))
            {
                pMessage = "The general contact's name is required";
                return false;
            }
            HubStore.Save(PROPERTY, lUpload.ChannelProperty.VenueID, lUpload.ChannelProperty.ChannelID, lUpload.ChannelProperty.ChannelPropertyID, lUpload.ChannelProperty.ChannelPropertyID, lUpload.ChannelProperty);
            push(lUpload.ChannelProperty, "VenueInfo", lUpload.ChannelProperty.PropertyName + " (" + lUpload.GeneralFirstname + " " + lUpload.GeneralLastname + "; " + String.Join(", ", lUpload.PaymentTypes ?? new List<string>()) + ")");
            pData = HubStore.Serialize(lUpload);
            return true;
        }

        /// <summary>Fetches a Booking.com hotel by its hotel code: the property with its room-rate setups, room types and restaurant.</summary>
        public bool PullBookingComHotel(int pVenueID, string pHotelCode, out byte[] pData, out string pMessage)
        {
            pMessage = string.Empty;
            pData = null;
            ChannelProperty lProperty = HubStore.Values<ChannelProperty>(PROPERTY, -1, 84).FirstOrDefault(P => String.Equals(P.HotelCode, pHotelCode, StringComparison.OrdinalIgnoreCase));
            if (String.IsNullOrEmpty(pHotelCode) || lProperty == null)
            {
                pMessage = "Booking.com hotel '" + pHotelCode + "' was not found";
                return false;
            }
            SdlDB.PropertyInfoStruct lInfo = new SdlDB.PropertyInfoStruct()
            {
                ChannelProperty = lProperty,
                RoomRateSetups = HubStore.Values<List<SdlRoomType.PolicySetup>>(POLICIES, -1, -1, lProperty.ChannelPropertyID).FirstOrDefault() ?? new List<SdlRoomType.PolicySetup>(),
                Rooms = HubStore.Values<SdlRoomType>(ROOMTYPE, lProperty.VenueID).Where(R => R.ChannelPropertyID == lProperty.ChannelPropertyID).ToList(),
                Restaurant = HubStore.Values<SdlRestaurant>(RESTAURANT, lProperty.VenueID).FirstOrDefault(),
                FeePolicies = HubStore.Values<List<SdlFeePolicy>>(FEEPOLICIES, -1, -1, lProperty.ChannelPropertyID).FirstOrDefault() ?? new List<SdlFeePolicy>()
            };
            pData = HubStore.Serialize(lInfo);
            return true;
        }

        /// <summary>Checks what Booking.com needs of a property of a kind of check ("rooms", "rates", "photos", or all).</summary>
        public bool CheckBookingComVenueStatus2(int pChannelPropertyID, string pCheckType, out string pMessage)
        {
            ChannelProperty lProperty = property(pChannelPropertyID);
            if (lProperty == null)
            {
                pMessage = "Channel property not found";
                return false;
            }
            List<string> lMissing = new List<string>();
            string lCheck = (pCheckType ?? "").ToLowerInvariant();
            if (String.IsNullOrEmpty(lProperty.HotelCode))
            {
                lMissing.Add("hotel code");
            }
            if ((lCheck == "" || lCheck == "rooms") && !HubStore.Rows<SdlRoomType.ChannelRoomType>(CHANNELROOMTYPE, lProperty.VenueID, -1, pChannelPropertyID).Any())
            {
                lMissing.Add("room types");
            }
            if ((lCheck == "" || lCheck == "rates") && !HubStore.Rows<List<SdlRoomType.PolicySetup>>(POLICIES, -1, -1, pChannelPropertyID).Any())
            {
                lMissing.Add("rate plans");
            }
            if ((lCheck == "" || lCheck == "photos") && !HubStore.Rows<SdlImage.ImageStruct>(GALLERY, lProperty.VenueID, -1, pChannelPropertyID).Any())
            {
                lMissing.Add("photos");
            }
            pMessage = lMissing.Count == 0 ? lProperty.PropertyName + " is ready on Booking.com" : lProperty.PropertyName + " lacks " + String.Join(", ", lMissing);
            return lMissing.Count == 0;
        }

        ChannelProperty property(int pChannelPropertyID)
        {
            return pChannelPropertyID <= 0 ? null : HubStore.Values<ChannelProperty>(PROPERTY, -1, -1, pChannelPropertyID).FirstOrDefault();
        }

        #endregion

        #region Images

        public bool UploadGalleryImages(byte[] pData, int pChannelPropertyID)
        {
            foreach (SdlImage.ImageStruct lImage in (List<SdlImage.ImageStruct>)HubStore.Deserialize(pData))
            {
                saveGalleryImage(lImage, pChannelPropertyID);
            }
            return true;
        }

        public bool UploadGalleryImageInfo1(byte[] pData, int pChannelPropertyID)
        {
            saveGalleryImage((SdlImage.ImageStruct)HubStore.Deserialize(pData), pChannelPropertyID);
            return true;
        }

        public bool DeleteGalleryImageInfos(int pVenueID, int pChannelPropertyID)
        {
            HubStore.Delete(GALLERY, pVenueID, -1, pChannelPropertyID);
            return true;
        }

        public bool GetGalleryImages(int pVenueID, int pChannelPropertyID, out byte[] pData)
        {
            pData = HubStore.Serialize(HubStore.Values<SdlImage.ImageStruct>(GALLERY, pVenueID, -1, pChannelPropertyID).ToArray());
            return true;
        }

        public bool GetGalleryImage(int pVenueID, int pImageID, out byte[] pData)
        {
            List<SdlImage.ImageStruct> lImages = HubStore.Values<SdlImage.ImageStruct>(GALLERY, pVenueID, -1, -1, pImageID);
            pData = lImages.Count == 0 ? null : HubStore.Serialize(lImages[0]);
            return lImages.Count > 0;
        }

        /// <summary>Pushes the property's gallery to the channel.</summary>
        public bool UploadGalleryImagesToChannel(int pVenueID, int pChannelID, int pChannelPropertyID, out string pMessage)
        {
            ChannelProperty lProperty = property(pChannelPropertyID);
            int lCount = HubStore.Rows<SdlImage.ImageStruct>(GALLERY, pVenueID, -1, pChannelPropertyID).Count;
            if (lProperty == null || lCount == 0)
            {
                pMessage = lProperty == null ? "Channel property not found" : "There are no gallery images to send";
                return false;
            }
            pMessage = lCount + " images sent";
            push(lProperty, "Gallery", pMessage);
            return true;
        }

        /// <summary>Keeps an image in column pFieldName of the row of pTableName whose key is pKeyID (bytes: the serialised picture).</summary>
        public bool UploadImageInfo(byte[] pData, string pTableName, string pFieldName, int pVenueID, int pKeyID, string pKeyFieldName)
        {
            return UploadImageInfoNew(HubStore.Serialize(new SdlImage.ImageStruct()
            {
                Image = (Bitmap)HubStore.Deserialize(pData), TableName = pTableName, ImageFieldName = pFieldName, VenueID = pVenueID, TagID = pKeyID, TagFieldName = pKeyFieldName
            }));
        }

        public bool UploadImageInfoNew(byte[] pData)
        {
            SdlImage.ImageStruct lImage = (SdlImage.ImageStruct)HubStore.Deserialize(pData);
            if (String.IsNullOrEmpty(lImage.TableName) || String.IsNullOrEmpty(lImage.ImageFieldName) || lImage.Image == null)
            {
                return false;
            }
            HubStore.Save(imageKind(lImage.TableName, lImage.ImageFieldName), lImage.VenueID, lImage.ChannelID, -1, Math.Max(lImage.TagID, 0), lImage);
            return true;
        }

        public bool DeleteImageInfo(string pTableName, string pFieldName, int pVenueID, int pKeyID, string pKeyFieldName)
        {
            HubStore.Delete(imageKind(pTableName, pFieldName), pVenueID, -1, -1, Math.Max(pKeyID, 0));
            return true;
        }

        /// <summary>The images (Image1..Image4) of the room types of a venue on a channel (all room types where the list is empty).</summary>
        public bool LoadChannelRoomTypeImages(int pVenueID, int pChannelID, int pChannelPropertyID, byte[] pRoomTypes, out byte[] pData)
        {
            List<int> lRoomTypes = (List<int>)HubStore.Deserialize(pRoomTypes);
            List<SdlImage.ImageStruct> lImages = new List<SdlImage.ImageStruct>();
            for (int i = 1; i <= 4; i++)
            {
                lImages.AddRange(HubStore.Values<SdlImage.ImageStruct>(imageKind("SxChannelRoomTypes", "Image" + i), pVenueID, pChannelID)
                                         .Where(I => lRoomTypes == null || lRoomTypes.Count == 0 || lRoomTypes.Contains(I.TagID)));
            }
            pData = HubStore.Serialize(lImages);
            return true;
        }

        void saveGalleryImage(SdlImage.ImageStruct pImage, int pChannelPropertyID)
        {
            if (pImage.TagID <= 0)
            {
                pImage.TagID = HubStore.NextKey(GALLERY);
            }
            HubStore.Save(GALLERY, pImage.VenueID, -1, pChannelPropertyID, pImage.TagID, pImage);
        }

        static string imageKind(string pTableName, string pFieldName)
        {
            return "Image:" + pTableName + "." + pFieldName;
        }

        #endregion

        #region Room types

        public bool DownloadChannelRoomTypes(int pVenueID, int pChannelID, out byte[] pData)
        {
            pData = HubStore.Serialize(HubStore.Values<SdlRoomType>(ROOMTYPE, pVenueID).ToArray());
            return true;
        }

        /// <summary>Keeps a room type with its content for a channel (and channel property where one is given).</summary>
        public bool UploadRoomTypeInfo1(byte[] pData, int pChannelID, int pChannelPropertyID)
        {
            SdlRoomType lRoomType = (SdlRoomType)HubStore.Deserialize(pData);
            if (lRoomType.VenueID <= 0 || lRoomType.ProductTypeID <= 0)
            {
                return false;
            }
            SdlRoomType lHeld = HubStore.Values<SdlRoomType>(ROOMTYPE, lRoomType.VenueID, -1, -1, lRoomType.ProductTypeID).FirstOrDefault();
            lRoomType.RoomTypeID = lHeld != null ? lHeld.RoomTypeID : HubStore.NextKey(ROOMTYPE + "ID");
            HubStore.Save(ROOMTYPE + "ID", 0, -1, -1, lRoomType.RoomTypeID, lRoomType.ProductTypeID);
            if (pChannelPropertyID > 0)
            {
                lRoomType.ChannelPropertyID = pChannelPropertyID;
            }
            else if (lHeld != null)
            {
                lRoomType.ChannelPropertyID = lHeld.ChannelPropertyID;
            }
            lRoomType.Facilities = lRoomType.Facilities ?? new List<SdlRoomType.RoomTypeFacility>();
            lRoomType.BedSetups = lRoomType.BedSetups ?? new List<SdlRoomType.RoomTypeBedSetup>();
            foreach (SdlRoomType.RoomTypeFacility lFacility in lRoomType.Facilities)
            {
                lFacility.ChannelID = pChannelID;
                lFacility.ChannelPropertyID = pChannelPropertyID;
                lFacility.ProductTypeID = lRoomType.ProductTypeID;
            }
            foreach (SdlRoomType.RoomTypeBedSetup lBeds in lRoomType.BedSetups)
            {
                lBeds.ChannelPropertyID = pChannelPropertyID;
                lBeds.ProductTypeID = lRoomType.ProductTypeID;
            }
            HubStore.Save(ROOMTYPE, lRoomType.VenueID, -1, lRoomType.ChannelPropertyID, lRoomType.ProductTypeID, lRoomType);
            if (pChannelID > 0)
            {
                HubStore.Delete(CHANNELROOMTYPE, lRoomType.VenueID, pChannelID, -1, lRoomType.ProductTypeID);
                HubStore.Save(CHANNELROOMTYPE, lRoomType.VenueID, pChannelID, Math.Max(pChannelPropertyID, 0), lRoomType.ProductTypeID, new SdlRoomType.ChannelRoomType()
                {
                    ChannelID = pChannelID, ChannelPropertyID = pChannelPropertyID, ProductTypeID = lRoomType.ProductTypeID, MaxPax = lRoomType.MaxPax,
                    MaxPaxAdult = lRoomType.MaxPaxAdults, MaxPaxChildren = lRoomType.MaxPaxChildren, MaxPaxChild1 = lRoomType.MaxPaxChild1, MaxPaxChild2 = lRoomType.MaxPaxChild2,
                    MaxPaxChild3 = lRoomType.MaxPaxChild3, ChannelFullSync = lRoomType.ChannelFullSync, OnlineRoomType = lRoomType.OnlineRoomType, ChannelName = lRoomType.ChannelName
                }, true);
            }
            return true;
        }

        public bool UploadRoomTypeInfoFromChannel1(byte[] pData, int pChannelID, int pChannelPropertyID)
        {
            return UploadRoomTypeInfo1(pData, pChannelID, pChannelPropertyID);
        }

        public bool RemoveRoomTypeFromProperty(int pChannelPropertyID, int pProductTypeID, out string pMessage)
        {
            pMessage = string.Empty;
            List<HubRecord<SdlRoomType>> lRoomTypes = HubStore.Rows<SdlRoomType>(ROOMTYPE, -1, -1, pChannelPropertyID, pProductTypeID);
            HubStore.Delete(CHANNELROOMTYPE, -1, -1, pChannelPropertyID, pProductTypeID);
            foreach (HubRecord<SdlRoomType> lRoomType in lRoomTypes)
            {
                lRoomType.Value.ChannelPropertyID = 0;
                HubStore.Save(ROOMTYPE, lRoomType.VenueID, -1, 0, pProductTypeID, lRoomType.Value);
            }
            return true;
        }

        public bool GetChannelRoomTypes(int pVenueID, int pChannelID, out byte[] pData)
        {
            pData = HubStore.Serialize(HubStore.Values<SdlRoomType.ChannelRoomType>(CHANNELROOMTYPE, pVenueID, pChannelID));
            return true;
        }

        /// <summary>The hub's facility list: every facility that the venues' room types name.</summary>
        public bool GetAllRoomTypeFacilities(out byte[] pData)
        {
            pData = HubStore.Serialize(HubStore.Values<SdlRoomType>(ROOMTYPE).SelectMany(R => R.Facilities ?? new List<SdlRoomType.RoomTypeFacility>())
                                               .GroupBy(F => F.FacilityID).Select(G => new SdlRoomType.RoomTypeFacility() { FacilityID = G.Key, Description = G.First().Description }).ToList());
            return true;
        }

        public bool UploadBookingComRoomTypeInfoNew(byte[] pData, out string pMessage)
        {
            SdlDB.BDCUploadStruct lUpload = (SdlDB.BDCUploadStruct)HubStore.Deserialize(pData);
            return pushRoomTypes(lUpload.ChannelProperty == null ? -1 : lUpload.ChannelProperty.ChannelPropertyID, "RoomTypes", out pMessage);
        }

        public bool UploadChannelRoomTypeFacilities(int pVenueID, int pChannelPropertyID, int pChannelID, out string pMessage)
        {
            return pushRoomTypes(pChannelPropertyID, "Facilities", out pMessage);
        }

        public bool UploadChannelBedSetups(int pVenueID, int pChannelPropertyID, int pChannelID, out string pMessage)
        {
            return pushRoomTypes(pChannelPropertyID, "BedSetups", out pMessage);
        }

        public bool OpenChannelRooms(int pVenueID, int pChannelPropertyID, int pChannelID, out string pMessage)
        {
            return pushRoomTypes(pChannelPropertyID, "OpenRooms", out pMessage);
        }

        /// <summary>Pushes what the property's room types hold to the channel (the room types of the property must be there).</summary>
        bool pushRoomTypes(int pChannelPropertyID, string pWhat, out string pMessage)
        {
            ChannelProperty lProperty = property(pChannelPropertyID);
            if (lProperty == null)
            {
                pMessage = "Channel property not found";
                return false;
            }
            List<SdlRoomType> lRoomTypes = HubStore.Values<SdlRoomType>(ROOMTYPE, lProperty.VenueID, -1, pChannelPropertyID);
            if (lRoomTypes.Count == 0)
            {
                pMessage = "The property has no room types";
                return false;
            }
            pMessage = pWhat + " of " + lRoomTypes.Count + " room types sent";
            push(lProperty, pWhat, String.Join(", ", lRoomTypes.Select(R => R.ProductTypeName)));
            return true;
        }

        public bool UploadPolicySetups1(byte[] pData, int pChannelPropertyID, out string pMessage)
        {
            pMessage = string.Empty;
            SdlDB.BDCUploadStruct lUpload = (SdlDB.BDCUploadStruct)HubStore.Deserialize(pData);
            ChannelProperty lProperty = property(pChannelPropertyID);
            if (lProperty == null)
            {
                pMessage = "Channel property not found";
                return false;
            }
            List<SdlRoomType.PolicySetup> lSetups = lUpload.RoomTypeRateSetup ?? new List<SdlRoomType.PolicySetup>();
            lSetups.ForEach(S => S.ChannelPropertyID = pChannelPropertyID);
            HubStore.Save(POLICIES, lUpload.VenueID, lProperty.ChannelID, pChannelPropertyID, pChannelPropertyID, lSetups);
            if (lUpload.UploadInfoToBookingCom)
            {
                push(lProperty, "RatePlans", lSetups.Count + " room rate setups");
            }
            return true;
        }

        public bool GetPolicySetups1(int pVenueID, int pChannelPropertyID, out byte[] pData)
        {
            pData = HubStore.Serialize(HubStore.Values<List<SdlRoomType.PolicySetup>>(POLICIES, pVenueID, -1, pChannelPropertyID).SelectMany(S => S).ToList());
            return true;
        }

        public bool GetChannelRoomRates(int pVenueID, int pChannelID, int pChannelPropertyID, out byte[] pData)
        {
            pData = HubStore.Serialize(HubStore.Values<List<SdlRoomType.PolicySetup>>(POLICIES, pVenueID, pChannelID, pChannelPropertyID).SelectMany(S => S).ToList());
            return true;
        }

        #endregion

        #region Rooms

        public bool DownloadRooms(int pVenueID, out byte[] pData)
        {
            pData = HubStore.Serialize(HubStore.Values<SdlRoom>(ROOM, pVenueID).ToArray());
            return true;
        }

        /// <summary>Keeps a room (a new one where RoomID is not set; the room of the same product is replaced).</summary>
        public bool UploadRoomInfo(byte[] pData)
        {
            SdlRoom lRoom = (SdlRoom)HubStore.Deserialize(pData);
            if (lRoom.VenueID <= 0 || lRoom.ProductID <= 0)
            {
                return false;
            }
            SdlRoom lHeld = HubStore.Values<SdlRoom>(ROOM, lRoom.VenueID).FirstOrDefault(R => R.ProductID == lRoom.ProductID || R.RoomID == lRoom.RoomID);
            lRoom.RoomID = lHeld != null ? lHeld.RoomID : HubStore.NextKey(ROOM);
            HubStore.Save(ROOM, lRoom.VenueID, -1, -1, lRoom.RoomID, lRoom);
            return true;
        }

        public bool DeleteVenueRoom(int pRoomID, int pVenueID)
        {
            HubStore.Delete(CHANNELROOM, pVenueID, -1, -1, pRoomID);
            return HubStore.Delete(ROOM, pVenueID, -1, -1, pRoomID) > 0;
        }

        public bool LinkRoomToChannel1(int pVenueID, int pChannelID, int pChannelPropertyID, int pRoomID, int pProductID)
        {
            SdlRoom lRoom = HubStore.Values<SdlRoom>(ROOM, pVenueID).FirstOrDefault(R => (pRoomID > 0 && R.RoomID == pRoomID) || R.ProductID == pProductID);
            if (lRoom == null || pChannelID <= 0)
            {
                return false;
            }
            HubStore.Delete(CHANNELROOM, pVenueID, pChannelID, -1, lRoom.RoomID);
            HubStore.Save(CHANNELROOM, pVenueID, pChannelID, Math.Max(pChannelPropertyID, 0), lRoom.RoomID, new SdlRoom.ChannelRooms()
            {
                ChannelID = pChannelID, ChannelPropertyID = pChannelPropertyID, RoomID = lRoom.RoomID, ProductID = lRoom.ProductID, ProductTypeID = lRoom.ProductTypeID
            }, true);
            return true;
        }

        public bool RemoveWebRoomsFromChannel(int pVenueID, int pChannelID, int pRoomID, bool pShowCRS, bool pShowWebsite)
        {
            return HubStore.Delete(CHANNELROOM, pVenueID, pChannelID, -1, pRoomID) > 0;
        }

        public bool RemoveWebRoomsFromChannel1(int pVenueID, int pChannelID, int pChannelPropertyID, out string pMessage)
        {
            int lCount = HubStore.Delete(CHANNELROOM, pVenueID, pChannelID, pChannelPropertyID);
            pMessage = lCount + " rooms removed from the channel";
            return true;
        }

        public bool GetChannelRoomsLinkedToChannel(int pVenueID, int pChannelID, out byte[] pData)
        {
            pData = HubStore.Serialize(HubStore.Values<SdlRoom.ChannelRooms>(CHANNELROOM, pVenueID, pChannelID));
            return true;
        }

        public bool GetWebRoomProductIdsLinkedToChannel(int pVenueID, int pChannelID, out byte[] pData)
        {
            pData = HubStore.Serialize(HubStore.Values<SdlRoom.ChannelRooms>(CHANNELROOM, pVenueID, pChannelID).Select(R => R.ProductID).Distinct().ToList());
            return true;
        }

        /// <summary>True where the room (the venue's product) is linked to a channel, so that it is sold online.</summary>
        public bool IsRoomOnline(int pVenueID, int pProductID)
        {
            return HubStore.Values<SdlRoom.ChannelRooms>(CHANNELROOM, pVenueID).Any(R => R.ProductID == pProductID);
        }

        /// <summary>Has the channel's availability of the room's type sent again.</summary>
        public bool ResetAvailabilityNew(int pVenueID, int pChannelID, int pProductID)
        {
            SdlRoom.ChannelRooms lRoom = HubStore.Values<SdlRoom.ChannelRooms>(CHANNELROOM, pVenueID, pChannelID).FirstOrDefault(R => R.ProductID == pProductID);
            if (lRoom == null)
            {
                return false;
            }
            HubStore.Save(PUSH, pVenueID, pChannelID, Math.Max(lRoom.ChannelPropertyID, 0), HubStore.NextKey(PUSH), "Availability: room type " + lRoom.ProductTypeID);
            return true;
        }

        #endregion

        #region Booking.com / Airbnb content

        static bool mBookingComTakenIn;
        static readonly object mBookingComLock = new object();

        public PMS2WEBClient()
        {
            takeInBookingCom();
        }

        /// <summary>
        /// Takes in, once the file is there, what Booking.com sends the hub: the guest reviews and opportunities of the JSON file that the
        /// appSetting BookingComFile names beside the program ({"Reviews": [BDCGuestReview…], "Opportunities": [BDCOpportunity…]}, each
        /// with its VenueID and ChannelPropertyID). One the hub holds already (same venue and ID) stays as it is, with its reply or action.
        /// </summary>
        static void takeInBookingCom()
        {
            string lFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["BookingComFile"] ?? "");
            lock (mBookingComLock)
            {
                if (mBookingComTakenIn || !File.Exists(lFile))
                {
                    return;
                }
                mBookingComTakenIn = true;
                JObject lSent = JObject.Parse(File.ReadAllText(lFile));
                foreach (BDCGuestReview lReview in (lSent["Reviews"] ?? new JArray()).ToObject<List<BDCGuestReview>>())
                {
                    if (!HubStore.Values<BDCGuestReview>(GUESTREVIEW, lReview.VenueID).Any(R => R.ReviewID == lReview.ReviewID))
                    {
                        HubStore.Save(GUESTREVIEW, lReview.VenueID, 84, lReview.ChannelPropertyID, HubStore.NextKey(GUESTREVIEW), lReview);
                    }
                }
                foreach (BDCOpportunity lOpportunity in (lSent["Opportunities"] ?? new JArray()).ToObject<List<BDCOpportunity>>())
                {
                    if (!HubStore.Values<BDCOpportunity>(OPPORTUNITY, lOpportunity.VenueID).Any(O => O.OpportunityID == lOpportunity.OpportunityID))
                    {
                        HubStore.Save(OPPORTUNITY, lOpportunity.VenueID, 84, lOpportunity.ChannelPropertyID, HubStore.NextKey(OPPORTUNITY), lOpportunity);
                    }
                }
            }
        }

        /// <summary>The guest reviews that the channel has sent the hub for the venue's property on it (kind GuestReview), the oldest first.</summary>
        public bool GetGuestReviews(int pVenueID, int pChannelID, out byte[] pData, out string pMessage)
        {
            List<BDCGuestReview> lReviews = HubStore.Values<BDCGuestReview>(GUESTREVIEW, pVenueID, pChannelID).OrderBy(R => R.ReviewDate).ToList();
            bool lOnChannel = HubStore.Rows<VenueChannelInfo>(VENUECHANNEL, pVenueID, pChannelID).Count > 0;
            pData = HubStore.Serialize(lReviews);
            pMessage = lOnChannel ? lReviews.Count + " reviews held" : "The venue is not on the channel";
            return lOnChannel;
        }


        public bool UploadBDCPromotions(byte[] pData, out string pMessage)
        {
            pMessage = string.Empty;
            foreach (BDCPromotion lPromotion in (List<BDCPromotion>)HubStore.Deserialize(pData))
            {
                if (property(lPromotion.ChannelPropertyID) == null)
                {
                    pMessage = "Channel property not found for promotion '" + lPromotion.Name + "'";
                    return false;
                }
                if (lPromotion.PromotionID <= 0)
                {
                    lPromotion.PromotionID = HubStore.NextKey(PROMOTION);
                    lPromotion.BDCPromoNumber = String.IsNullOrEmpty(lPromotion.BDCPromoNumber) ? "P" + lPromotion.PromotionID : lPromotion.BDCPromoNumber;
                }
                lPromotion.Changed = false;
                HubStore.Save(PROMOTION, lPromotion.VenueID, 84, lPromotion.ChannelPropertyID, lPromotion.PromotionID, lPromotion);
            }
            return true;
        }

        public bool GetBDCPromotions1(int pVenueID, int pChannelPropertyID, out byte[] pData)
        {
            pData = HubStore.Serialize(HubStore.Values<BDCPromotion>(PROMOTION, pVenueID, -1, pChannelPropertyID));
            return true;
        }

        /// <summary>
        /// The review score of a Booking.com property: the average score of the guests' reviews that Booking.com passed on
        /// (kind GuestReview) and how many there are; false where the property is unknown or has no reviews.
        /// </summary>
        public bool GetBDCGRPropertyScores(int pVenueID, int pChannelPropertyID, out decimal pReviewScore, out int pNumberOfReviews, out string pMessage)
        {
            List<BDCGuestReview> lReviews = HubStore.Values<BDCGuestReview>(GUESTREVIEW, pVenueID).Where(R => R.ChannelPropertyID == pChannelPropertyID).ToList();
            pNumberOfReviews = lReviews.Count;
            pReviewScore = lReviews.Count == 0 ? 0 : Math.Round(lReviews.Average(R => R.Score), 1);
            pMessage = property(pChannelPropertyID) == null ? "Channel property " + pChannelPropertyID + " not found" : lReviews.Count == 0 ? "The property has no guest reviews yet" : "";
            return pMessage == "";
        }

        public bool GetBDCOpportunities1(int pVenueID, int pChannelPropertyID, out byte[] pData)
        {
            pData = HubStore.Serialize(HubStore.Values<BDCOpportunity>(OPPORTUNITY, pVenueID, -1, pChannelPropertyID));
            return true;
        }

        /// <summary>Records the action the venue chose on an opportunity that Booking.com listed.</summary>
        public bool UploadOpportunity(byte[] pData, out string pMessage)
        {
            pMessage = string.Empty;
            BDCOpportunity lOpportunity = (BDCOpportunity)HubStore.Deserialize(pData);
            HubRecord<BDCOpportunity> lHeld = HubStore.Rows<BDCOpportunity>(OPPORTUNITY, lOpportunity.VenueID, -1, lOpportunity.ChannelPropertyID).FirstOrDefault(O => O.Value.OpportunityID == lOpportunity.OpportunityID);
            if (lHeld == null)
            {
                pMessage = "Opportunity '" + lOpportunity.OpportunityID + "' not found";
                return false;
            }
            lHeld.Value.Action = lOpportunity.Action;
            HubStore.Save(OPPORTUNITY, lHeld.VenueID, lHeld.ChannelID, lHeld.PropertyID, lHeld.KeyID, lHeld.Value);
            return true;
        }

        /// <summary>Keeps the fee policies of a channel property (they replace those it had) and records their push to the channel.</summary>
        public bool UploadFeePolicies(byte[] pData, int pChannelPropertyID, int pChannelID, out string pMessage)
        {
            pMessage = string.Empty;
            ChannelProperty lProperty = property(pChannelPropertyID);
            if (lProperty == null)
            {
                pMessage = "Channel property not found";
                return false;
            }
            List<SdlFeePolicy> lPolicies = (List<SdlFeePolicy>)HubStore.Deserialize(pData);
            HubStore.Save(FEEPOLICIES, lProperty.VenueID, pChannelID, pChannelPropertyID, pChannelPropertyID, lPolicies);
            push(lProperty, "FeePolicies", String.Join(", ", lPolicies.Select(P => P.Code)));
            return true;
        }

        /// <summary>Keeps the venue's reply to a Booking.com guest review that the hub holds, and records its push; Booking.com takes one reply a review.</summary>
        public bool ReplyToBDCGuestReview(int pVenueID, string pReviewID, string pReply, out string pMessage)
        {
            HubRecord<BDCGuestReview> lHeld = HubStore.Rows<BDCGuestReview>(GUESTREVIEW, pVenueID).FirstOrDefault(R => R.Value.ReviewID == pReviewID);
            pMessage = lHeld == null ? "Review '" + pReviewID + "' not found on Booking.com" : !String.IsNullOrEmpty(lHeld.Value.Reply) ? "The review has been replied to" : string.Empty;
            if (pMessage.Length > 0)
            {
                return false;
            }
            lHeld.Value.Reply = pReply;
            lHeld.Value.ReplyDate = DateTime.Now;
            HubStore.Save(GUESTREVIEW, lHeld.VenueID, lHeld.ChannelID, lHeld.PropertyID, lHeld.KeyID, lHeld.Value);
            HubStore.Save(PUSH, lHeld.VenueID, lHeld.ChannelID, lHeld.PropertyID, HubStore.NextKey(PUSH), "ReviewReply: " + pReviewID);
            return true;
        }

        public bool UploadChannelDiscounts(byte[] pData, int pChannelPropertyID, int pVenueID, int pChannelID, out string pMessage)
        {
            pMessage = string.Empty;
            if (property(pChannelPropertyID) == null)
            {
                pMessage = "Channel property not found";
                return false;
            }
            HubStore.Delete(DISCOUNT, pVenueID, pChannelID, pChannelPropertyID);
            foreach (ChannelDiscount lDiscount in (List<ChannelDiscount>)HubStore.Deserialize(pData))
            {
                lDiscount.DiscountID = lDiscount.DiscountID > 0 ? lDiscount.DiscountID : HubStore.NextKey(DISCOUNT);
                lDiscount.ChannelPropertyID = pChannelPropertyID;
                lDiscount.VenueID = pVenueID;
                HubStore.Save(DISCOUNT, pVenueID, pChannelID, pChannelPropertyID, lDiscount.DiscountID, lDiscount);
            }
            return true;
        }

        public bool GetChannelDiscounts(int pVenueID, int pChannelID, int pChannelPropertyID, out string pMessage, out byte[] pData)
        {
            pMessage = string.Empty;
            pData = HubStore.Serialize(HubStore.Values<ChannelDiscount>(DISCOUNT, pVenueID, pChannelID, pChannelPropertyID));
            return true;
        }

        public bool UploadRoomTypeDescriptions(byte[] pData, int pVenueID, int pProductTypeID, int pChannelID, out string pMessage)
        {
            pMessage = string.Empty;
            HubStore.Save(DESCRIPTIONS + ":" + pChannelID, pVenueID, pChannelID, -1, pProductTypeID, (List<RoomTypeDescription>)HubStore.Deserialize(pData));
            return true;
        }

        public bool GetRoomTypeDescriptions(int pVenueID, int pChannelID, int pProductTypeID, out string pMessage, out byte[] pData)
        {
            pMessage = string.Empty;
            pData = HubStore.Serialize(HubStore.Values<List<RoomTypeDescription>>(DESCRIPTIONS + ":" + pChannelID, pVenueID, pChannelID, -1, pProductTypeID).FirstOrDefault() ?? new List<RoomTypeDescription>());
            return true;
        }

        public bool UploadRoomTypeExpectations(byte[] pData, int pVenueID, int pChannelPropertyID, int pProductTypeID, int pChannelID, out string pMessage)
        {
            pMessage = string.Empty;
            HubStore.Save(EXPECTATIONS + ":" + pChannelID + ":" + pChannelPropertyID, pVenueID, pChannelID, Math.Max(pChannelPropertyID, 0), pProductTypeID, (List<RoomTypeExpectation>)HubStore.Deserialize(pData));
            return true;
        }

        public bool GetRoomTypeExpectations(int pVenueID, int pChannelID, int pChannelPropertyID, int pProductTypeID, out string pMessage, out byte[] pData)
        {
            pMessage = string.Empty;
            pData = HubStore.Serialize(HubStore.Values<List<RoomTypeExpectation>>(EXPECTATIONS + ":" + pChannelID + ":" + pChannelPropertyID, pVenueID, -1, -1, pProductTypeID).FirstOrDefault() ?? new List<RoomTypeExpectation>());
            return true;
        }

        /// <summary>Sends the property's rate plans (its room-rate setups) to Booking.com.</summary>
        public bool UploadBookingComRateInfo1(int pChannelPropertyID, out string pMessage)
        {
            return UploadChannelRateInfo(84, pChannelPropertyID, out pMessage);
        }

        public bool UploadChannelRateInfo(int pChannelID, int pChannelPropertyID, out string pMessage)
        {
            ChannelProperty lProperty = property(pChannelPropertyID);
            List<SdlRoomType.PolicySetup> lSetups = HubStore.Values<List<SdlRoomType.PolicySetup>>(POLICIES, -1, -1, pChannelPropertyID).SelectMany(S => S).ToList();
            if (lProperty == null || lProperty.ChannelID != pChannelID || lSetups.Count == 0)
            {
                pMessage = lProperty == null || lProperty.ChannelID != pChannelID ? "Channel property not found" : "The property has no rate plans";
                return false;
            }
            pMessage = lSetups.Count + " rate plans sent";
            push(lProperty, "Rates", String.Join(", ", lSetups.Select(S => S.RateNameID + "/" + S.ProductTypeID)));
            return true;
        }

        void push(ChannelProperty pProperty, string pWhat, string pContent)
        {
            HubStore.Save(PUSH, pProperty.VenueID, pProperty.ChannelID, pProperty.ChannelPropertyID, HubStore.NextKey(PUSH), pWhat + ": " + pContent);
        }

        #endregion

        #region Reservations

        public bool DeleteAllReservations(int pVenueID)
        {
            HubStore.Delete(RESERVATION, pVenueID);
            return true;
        }

        /// <summary>Keeps a reservation the venue sends (its number on the hub is its reservation ID).</summary>
        public bool UploadReservation(int pVenueID, int pReservationID, byte[] pData)
        {
            HubStore.Save(RESERVATION, pVenueID, -1, -1, pReservationID, HubStore.Deserialize(pData));
            return true;
        }

        /// <summary>The reasons Airbnb takes for cancelling a reservation that came from it.</summary>
        public bool GetAirBNBCancelReasons(int pVenueID, int pChannelPropertyID, string pWebResNumber, out byte[] pData)
        {
            pData = null;
            int lNumber;
            if (!Int32.TryParse(pWebResNumber, out lNumber) || HubStore.Rows<object>(RESERVATION, pVenueID, -1, -1, lNumber).Count == 0)
            {
                return false;
            }
            pData = HubStore.Serialize(AirbnbReasons.Select(R => new AirbnbCancelReason() { Reason = R.Key, SubReasons = R.Value.ToList() }).ToList());
            return true;
        }

        public bool CancelChannelReservation(byte[] pData, out string pMessage)
        {
            CancelChannelRes lCancel = (CancelChannelRes)HubStore.Deserialize(pData);
            int lNumber;
            if (!Int32.TryParse(lCancel.WebResNumber, out lNumber) || HubStore.Rows<object>(RESERVATION, lCancel.VenueID, -1, -1, lNumber).Count == 0)
            {
                pMessage = "Reservation '" + lCancel.WebResNumber + "' not found on the channel";
                return false;
            }
            if (lCancel.ChannelID == 545 && !AirbnbReasons.ContainsKey(lCancel.CancelReason ?? ""))
            {
                pMessage = "Airbnb does not take the cancel reason '" + lCancel.CancelReason + "'";
                return false;
            }
            HubStore.Save(CANCELLATION, lCancel.VenueID, lCancel.ChannelID, lCancel.ChannelPropertyID, lNumber, lCancel);
            pMessage = string.Empty;
            return true;
        }

        /// <summary>Airbnb's cancellation reasons (host-cancel reasons of its API) and their sub-reasons.</summary>
        static readonly Dictionary<string, string[]> AirbnbReasons = new Dictionary<string, string[]>()
        {
            { "DATES_NOT_AVAILABLE", new string[0] },
            { "EXTENUATING_CIRCUMSTANCES", new[] { "WEATHER", "PERSONAL_EMERGENCY", "PROPERTY_DAMAGE" } },
            { "GUEST_REQUESTED", new string[0] },
            { "NOT_COMFORTABLE", new[] { "GUEST_BEHAVIOUR", "HOUSE_RULES" } },
            { "OTHER", new string[0] }
        };

        #endregion
    }
}
