/*
 * Moves channel-property data for a venue between this application and the PMS2WEB service, and
 * pulls a hotel's details through BookingsCom. It covers loading, saving and removing a channel
 * property, and uploading or loading gallery images, room-type images and details, the restaurant
 * and attractions. Structured payloads are built as SPMS2CRS types, written with BinaryFormatter
 * into a byte array and passed to a PMS2WEB method. Each byte array that comes back is read with a
 * BinaryFormatter bound to HubTypesBinder.Instance and mapped onto a local class through a static
 * Map method. The class keeps no state of its own; venue, VAT and payment-type data come from
 * SdlCache. Many methods catch exceptions, write them to the Crs log and report failure through
 * false, an empty object or an out message, while the serialising methods without a try block let
 * exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using ChannelManagement.Classes;
using ChannelManagement.Channels;
using SdlUtils;
using SdlUtils.Enums;
using Utils = SBase.Utils;

namespace ChannelManagement
{
    /// <summary>
    /// All members are static and each method builds its own payload, so calls share nothing and
    /// can be made in any order; only the IDs passed in link one call to another.
    /// </summary>
    public class ChannelProperty
    {
        /// <summary>
        /// Connect to Booking.com and pull down the Hotel information based on its Hotel Code. Return this property information and also all information for setting up Rate Plans in the Restaurant World view
        /// </summary>
        /// <param name="pVenueID"> </param>
        /// <param name="pHotelCode"> </param>
        /// <param name="pMessage"> (will be filled with an error message if anything goes wrong) </param>
        /// <returns> HotelInfoStruct </returns>
        public static ChannelManagementStructs.ChannelsStruct PullBookingComHotel(int pVenueID, int pChannelPropertyID, string pHotelCode, out string pMessage)
        {
            // pMessage starts empty so callers can treat an empty message as success; PullHotel
            // can overwrite it through its own out parameter below.
            pMessage = string.Empty;
            ChannelManagementStructs.ChannelsStruct hotel;

            // The struct is created before the try block so every exit path returns a usable but
            // empty result, including a null ChannelProperty from the pull or a caught exception.
            hotel = new ChannelManagementStructs.ChannelsStruct();
            try
            {
                SPMS2CRS.SdlDB.PropertyInfoStruct propertyInfo;

                propertyInfo = BookingsCom.PullHotel(pVenueID, pChannelPropertyID, pHotelCode, out pMessage);
                // When PullHotel returns no ChannelProperty, the empty struct is returned and no
                // message is added here, so the caller sees only what PullHotel put into pMessage.
                if (propertyInfo.ChannelProperty != null)
                {
                    // A pull counts as successful only when a property name came back and
                    // PullHotel left pMessage empty; a name with a message, or no name at all,
                    // goes to the else branch.
                    if (!string.IsNullOrEmpty(propertyInfo.ChannelProperty.PropertyName) && string.IsNullOrEmpty(pMessage))
                    {
                        int l;
                        
                        // After mapping, the pulled values are overridden with local facts: the
                        // CAPIAuthorised flag from BookingsCom, and the property ID and hotel code
                        // the caller passed, so the result always carries the caller's identifiers
                        // even when the pulled data differs.
                        hotel.ChannelProperty = Classes.ChannelProperty.Map(propertyInfo.ChannelProperty);
                        hotel.ChannelProperty.CAPIAuthorised = BookingsCom.GetCAPIAuthorised(pVenueID, Bookings_Manager.BOOKING_COM_ID, -1);
                        hotel.ChannelProperty.ChannelPropertyID = pChannelPropertyID;
                        hotel.ChannelProperty.HotelCode = pHotelCode;
                        
                        hotel.HotelCode = pHotelCode;
                        hotel.Channel = VenueChannels.GetVenueChannel(pVenueID, Bookings_Manager.BOOKING_COM_ID);
                        hotel.VenueInfo = new SdlVenueInfo(pVenueID);
                        
                        // Each pulled room-rate setup becomes one cancel policy in the same order;
                        // a null RoomRateSetups list leaves an empty list rather than null.
                        hotel.CancelPolicies = new List<WebRoomType.PolicySetup>();
                        if (propertyInfo.RoomRateSetups != null)
                        {
                            for (l = 0; l < propertyInfo.RoomRateSetups.Count; l++)
                            {
                                hotel.CancelPolicies.Add(WebRoomType.PolicySetup.Map(propertyInfo.RoomRateSetups[l]));
                            }
                        }
                        // WebRoomTypes come from the venue's stored setup for this channel, while
                        // OnlineRoomTypes below come from the pulled data, so the result holds
                        // both lists side by side.
                        hotel.WebRoomTypes = Rooms.GetWebRoomTypes(pVenueID, Bookings_Manager.BOOKING_COM_ID);
                        
                        hotel.OnlineRoomTypes = new List<WebRoomType>();
                        if (propertyInfo.Rooms != null)
                        {
                            for (l = 0; l < propertyInfo.Rooms.Count; l++)
                            {
                                hotel.OnlineRoomTypes.Add(WebRoomType.Map(propertyInfo.Rooms[l]));
                            }
                        }
                        // A missing pulled restaurant is replaced by a new default SdlRestaurant,
                        // so callers need not null-check it.
                        hotel.Restaurant = propertyInfo.Restaurant != null ? SdlRestaurant.Map(propertyInfo.Restaurant) : new SdlRestaurant();
                        // Fee policies are loaded from local storage for the property, then each
                        // has its values blanked and refilled from the pulled policy with the same
                        // Code. Example: local codes A and B, pulled codes B and C: A ends with
                        // Amount 0 and empty strings, B takes the pulled values, and C is ignored
                        // because only local policies are kept.
                        hotel.FeePolicies = SdlFeePolicies.LoadAll(pChannelPropertyID);
                        if (!SdlCache.ListIsNullOrEmpty(hotel.FeePolicies))
                        {
                            for (l = 0; l < hotel.FeePolicies.Count; l++)
                            {
                                // Blanking before matching makes a local policy with no pulled
                                // counterpart come back zeroed instead of keeping its stored
                                // values.
                                hotel.FeePolicies[l].Amount = 0;
                                hotel.FeePolicies[l].ChargeFrequency = string.Empty;
                                hotel.FeePolicies[l].Condition = string.Empty;
                                hotel.FeePolicies[l].Coverage = string.Empty;
                                hotel.FeePolicies[l].PolicyType = string.Empty;
                                hotel.FeePolicies[l].Reserve = string.Empty;
                                hotel.FeePolicies[l].Type = string.Empty;
                                if (!SdlCache.ListIsNullOrEmpty(propertyInfo.FeePolicies))
                                {
                                    for (int lo = 0; lo < propertyInfo.FeePolicies.Count; lo++)
                                    {
                                        if (hotel.FeePolicies[l].Code == propertyInfo.FeePolicies[lo].Code)
                                        {
                                            hotel.FeePolicies[l].Amount = propertyInfo.FeePolicies[lo].Amount;
                                            hotel.FeePolicies[l].ChargeFrequency = propertyInfo.FeePolicies[lo].ChargeFrequency;
                                            hotel.FeePolicies[l].Condition = propertyInfo.FeePolicies[lo].Condition;
                                            hotel.FeePolicies[l].Coverage = propertyInfo.FeePolicies[lo].Coverage;
                                            hotel.FeePolicies[l].PolicyType = propertyInfo.FeePolicies[lo].PolicyType;
                                            hotel.FeePolicies[l].Reserve = propertyInfo.FeePolicies[lo].Reserve;
                                            hotel.FeePolicies[l].Type = propertyInfo.FeePolicies[lo].Type;
                                            // The first pulled policy with a matching Code wins;
                                            // later pulled policies with the same Code are not
                                            // consulted.
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else if (string.IsNullOrEmpty(pMessage))
                    {
                        // The generic text is set only when nothing more specific came back, so a
                        // message from PullHotel is never overwritten here.
                        pMessage = "Error pulling Booking.com hotel";
                    }
                }
            }
            catch (Exception e)
            {
                // The exception text replaces any earlier message and the partly filled struct is
                // still returned, so callers must check pMessage rather than the struct's
                // contents.
                pMessage = e.Message;
                Utils.WriteLog(e, Utils.LogType.Crs);
            }
            return hotel;
        }
        /// <summary>
        /// Load the details of the ChannelProperty from the DB
        /// </summary>
        /// <param name="pChannelPropertyID"> </param>
        /// <returns> </returns>
        public static ChannelManagement.Classes.ChannelProperty LoadChannelProperty(int pChannelPropertyID)
        {
            ChannelManagement.Classes.ChannelProperty channelProperty;
            // This default instance is what callers get when the download reports failure or any
            // step throws, so the return value alone does not distinguish a missing property from
            // an error.
            channelProperty = new Classes.ChannelProperty();
            try
            {
                byte[] data;
                // data is filled only when DownloadChannelPropertyInfo1 returns true;
                // HubTypesBinder.Instance resolves the incoming SPMS2CRS.ChannelProperty type
                // before Map converts it to the local class.
                if (SdlCache.PMS2WEB.DownloadChannelPropertyInfo1(pChannelPropertyID, out data))
                {
                    SPMS2CRS.ChannelProperty hubProperty;
                    using (MemoryStream stream = new MemoryStream(data))
                    {
                        BinaryFormatter formatter = new BinaryFormatter() { Binder = HubTypesBinder.Instance };
                        hubProperty = (SPMS2CRS.ChannelProperty)formatter.Deserialize(stream);
                    }
                    channelProperty = ChannelManagement.Classes.ChannelProperty.Map(hubProperty);
                }
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.Crs);
            }
            return channelProperty;
        }
        /// <summary>
        /// Upload the datafrom Step 3 (Booking.com venue info) to SPMS
        /// </summary>
        /// <param name="pChannelProperty"> The details are updated on the class when retrieved from SPMS again after saving is complete </param>
        /// <param name="pGeneralFirstname"> </param>
        /// <param name="pGeneralLastname"> </param>
        /// <param name="pPaymentTypes"> </param>
        /// <param name="pActiveUserID"></param>
        /// <param name="pMessage"> </param>
        /// <returns> </returns>
        public static bool UploadChannelVenueInfo(ref ChannelManagement.Classes.ChannelProperty pChannelProperty, string pGeneralFirstname, string pGeneralLastname, List<string> pPaymentTypes, int pActiveUserID, out string pMessage)
        {
            pMessage = string.Empty;
            // A null list means defaults: the name of every cached payment type that is both
            // active and marked for display selection is sent. An empty but non-null list is sent
            // unchanged.
            if (pPaymentTypes == null)
            {
                pPaymentTypes = new List<string>();
                foreach (SdlPaymentType paymentType in SdlCache.PaymentTypes)
                {
                    if (paymentType.IsActive && paymentType.DispSelection)
                    {
                        pPaymentTypes.Add(paymentType.Name);
                    }
                }
            }
            SPMS2CRS.SdlDB.BDCUploadStruct upload;

            // The local property is mapped to its SPMS2CRS shape and bundled with the general
            // contact names and payment types into one payload.
            upload = new SPMS2CRS.SdlDB.BDCUploadStruct
            {
                VenueID = pChannelProperty.VenueID,
                GeneralFirstname = pGeneralFirstname,
                GeneralLastname = pGeneralLastname,
                PaymentTypes = pPaymentTypes,
                ChannelProperty = Classes.ChannelProperty.Map(pChannelProperty)
            };
            byte[] data = null;
            using (MemoryStream stream = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(stream, upload);
                data = stream.ToArray();
            }
            // data is passed by ref because the service writes the saved BDCUploadStruct back into
            // the same buffer, which is why it is read again below on success. There is no try
            // block, so serialisation or service exceptions reach the caller.
            bool uploaded = SdlCache.PMS2WEB.UploadBookingComVenueInfo1(ref data, out pMessage);
            if (uploaded)
            {
                // The activity entry is written only on success, before the reply is read back.
                SdlActivityLog.AddActivity("User successfully uploaded Booking.Com details.", ActivityCategory.ChannelManagement, -1, pActiveUserID);
                using (MemoryStream stream = new MemoryStream(data))
                {
                    BinaryFormatter formatter = new BinaryFormatter() { Binder = HubTypesBinder.Instance };
                    upload = (SPMS2CRS.SdlDB.BDCUploadStruct)formatter.Deserialize(stream);
                }
                // Replacing the ref argument hands the caller the values as stored after saving
                // rather than the values it sent.
                pChannelProperty = Classes.ChannelProperty.Map(upload.ChannelProperty);
            }
            return uploaded;
        }
        /// <summary>
        /// Upload all gallery images items to SPMS. Ones with Image specified as NULL will removed in SPMS.
        /// </summary>
        /// <param name="pImages"> </param>
        /// <param name="pVenueID"> </param>
        /// <param name="pChannelPropertyID"></param>
        /// <returns> </returns>
        public static bool UploadGalleryImages(List<SdlImage> pImages, int pVenueID, int pChannelPropertyID)
        {
            // Each SdlImage maps to one ImageStruct in the same order: ImageID goes into TagID,
            // BDCTagID into Tag2ID, and every image gets the venue ID passed in. A null pImages
            // list throws before anything is sent.
            List<SPMS2CRS.SdlImage.ImageStruct> images;

            images = new List<SPMS2CRS.SdlImage.ImageStruct>();
            for (int i = 0; i < pImages.Count; i++)
            {
                images.Add(new SPMS2CRS.SdlImage.ImageStruct
                {
                    Image = pImages[i].Image,
                    Tag2ID = pImages[i].BDCTagID,
                    TagID = pImages[i].ImageID,
                    VenueID = pVenueID,
                    IsMain = pImages[i].IsMain,
                    Amenity = pImages[i].Amenity,
                    Caption = pImages[i].Caption
                });
            }
            byte[] data;
            data = null;
            using (MemoryStream stream = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(stream, images);
                data = stream.ToArray();
            }
            // The whole list travels in one call, so the service receives the gallery as a single
            // set rather than image by image.
            return SdlCache.PMS2WEB.UploadGalleryImages(data, pChannelPropertyID);
        }
        /// <summary>
        /// Attempts to upload all images from Sliced/SPMS to the channel
        /// </summary>
        /// <param name="pVenueID"></param>
        /// <param name="pChannelID"></param>
        /// <param name="pChannelPropertyID"></param>
        /// <param name="pMessage"></param>
        /// <returns></returns>
        public static bool UploadGalleryImagesToChannel(int pVenueID, int pChannelID, int pChannelPropertyID, out string pMessage)
        {
            pMessage = String.Empty;
            try
            {
                // The service does the transfer of stored images to the channel; when it throws,
                // the error is logged, pMessage keeps its empty value and false is returned.
                return SdlCache.PMS2WEB.UploadGalleryImagesToChannel(pVenueID, pChannelID, pChannelPropertyID,
                                                                     out pMessage);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Crs);
            }
            return false;
        }

        public static bool DeleteGalleryImages(int pVenueID, int pChannelPropertyID)
        {
            try
            {
                // Returns the service result directly; an exception is logged and reported as
                // false.
                return SdlCache.PMS2WEB.DeleteGalleryImageInfos(pVenueID, pChannelPropertyID);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.Crs);
            }
            return false;
        }
        /// <summary>
        /// Upload single gallery image to SPMS
        /// </summary>
        /// <param name="pImage"></param>
        /// <param name="pVenueID"></param>
        /// <param name="pChannelPropertyID"></param>
        /// <returns></returns>
        public static bool UploadGalleryImage(SdlImage pImage, int pVenueID, int pChannelPropertyID)
        {
            SPMS2CRS.SdlImage.ImageStruct image;
            byte[] data;

            // Same field mapping as UploadGalleryImages for a single image, sent through
            // UploadGalleryImageInfo1 with the channel property ID; exceptions reach the caller.
            image = new SPMS2CRS.SdlImage.ImageStruct
            {
                Image = pImage.Image,
                Tag2ID = pImage.BDCTagID,
                TagID = pImage.ImageID,
                VenueID = pVenueID,
                IsMain = pImage.IsMain,
                Amenity = pImage.Amenity,
                Caption = pImage.Caption
            };
            data = null;
            using (MemoryStream stream = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(stream, image);
                data = stream.ToArray();
            }
            return SdlCache.PMS2WEB.UploadGalleryImageInfo1(data, pChannelPropertyID);
        }
        public static bool UploadRoomTypeImage(SdlImage pImage, int pVenueID, int pChannelID, int pProductTypeID, int pNumber)
        {
            // An image with bytes is stored into numbered columns of the SxChannelRoomTypes row
            // for the product type; a null image or null bytes deletes that numbered slot instead.
            // Example: pNumber 2 targets columns Image2, Image2TagID and IsMain2 for the row whose
            // ProductTypeID equals pProductTypeID.
            if (pImage != null && pImage.Image != null)
            {
                SPMS2CRS.SdlImage.ImageStruct image;

                image = new SPMS2CRS.SdlImage.ImageStruct
                {
                    Image = pImage.Image,
                    TableName = "SxChannelRoomTypes",
                    ImageFieldName = "Image" + pNumber,
                    VenueID = pVenueID,
                    TagID = pProductTypeID,
                    TagFieldName = "ProductTypeID",
                    Tag2ID = pImage.BDCTagID,
                    Tag2FieldName = "Image" + pNumber + "TagID",
                    IsMainFieldName = "IsMain" + pNumber,
                    IsMain = pImage.IsMain,
                    ChannelID = pChannelID
                };
                byte[] data;
                using (MemoryStream stream = new MemoryStream())
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    formatter.Serialize(stream, image);
                    data = stream.ToArray();
                }
                return SdlCache.PMS2WEB.UploadImageInfoNew(data);
            }
            else
            {
                // The delete call is given only the table, image column, venue and product type,
                // so pChannelID plays no part in it.
                return SdlCache.PMS2WEB.DeleteImageInfo("SxChannelRoomTypes", "Image" + pNumber, pVenueID, pProductTypeID, "ProductTypeID");
            }
        }
        /// <summary>
        /// Binary serialize an array of gallery images and load from SPMS
        /// </summary>
        /// <param name="pVenueID"></param>
        /// <param name="pChannelPropertyID"></param>
        /// <returns></returns>
        public static List<SdlImage> LoadGalleryImages(int pVenueID, int pChannelPropertyID)
        {
            // An empty list is returned when the service reports failure or sends nothing; the
            // service sends an array, which is turned into a list before each entry is mapped.
            List<SdlImage> images = new List<SdlImage>();

            List<SPMS2CRS.SdlImage.ImageStruct> hubImages = new List<SPMS2CRS.SdlImage.ImageStruct>();
            byte[] data = null;
            if (SdlCache.PMS2WEB.GetGalleryImages(pVenueID, pChannelPropertyID, out data))
            {
                using (MemoryStream stream = new MemoryStream(data))
                {
                    BinaryFormatter formatter = new BinaryFormatter() { Binder = HubTypesBinder.Instance };
                    hubImages = ((SPMS2CRS.SdlImage.ImageStruct[])formatter.Deserialize(stream)).ToList();
                }
                if (!SdlCache.ListIsNullOrEmpty(hubImages))
                {
                    for (int i = 0; i < hubImages.Count; i++)
                    {
                        images.Add(SdlImage.Map(hubImages[i]));
                    }
                }
            }
            return images;
        }
        /// <summary>
        /// Binary serialize a single gallery image and load from SPMS
        /// </summary>
        /// <param name="pVenueID"></param>
        /// <param name="pImageID"></param>
        /// <returns></returns>
        public static SdlImage LoadGalleryImage(int pVenueID, int pImageID)
        {
            SPMS2CRS.SdlImage.ImageStruct image;
            image = new SPMS2CRS.SdlImage.ImageStruct();

            byte[] data = null;
            // On failure a new default SdlImage is returned rather than null, so callers must
            // inspect its contents to detect a miss.
            if (SdlCache.PMS2WEB.GetGalleryImage(pVenueID, pImageID, out data))
            {
                using (MemoryStream stream = new MemoryStream(data))
                {
                    BinaryFormatter formatter = new BinaryFormatter() { Binder = HubTypesBinder.Instance };

                    image = (SPMS2CRS.SdlImage.ImageStruct)formatter.Deserialize(stream);
                }

                return SdlImage.Map(image);
            }
            return new SdlImage();
        }

        /// <summary>
        /// Upload all the details defined for the channel in table SxChannelProperties to SPMS. (ChannelPropertyID will be updated on the class after being saved if previously -1)
        /// </summary>
        /// <param name="pChannelProperty"> </param>
        /// <param name="pMessage"> </param>
        /// <param name="pChannelPropertyID"> </param>
        /// <returns> </returns>
        public static bool SaveChannelPropertyInfo(ChannelManagement.Classes.ChannelProperty pChannelProperty, out string pMessage, out int pChannelPropertyID)
        {
            pChannelPropertyID = -1;
            pMessage = string.Empty;
            SPMS2CRS.SdlDB.PropertyInfoStruct propertyInfo;

            // The payload carries only the mapped ChannelProperty, and its TaxRegNo is replaced
            // with the active venue's VATRegNo from SdlCache whatever the caller set.
            propertyInfo = new SPMS2CRS.SdlDB.PropertyInfoStruct
            {
                ChannelProperty = Classes.ChannelProperty.Map(pChannelProperty)
            };
            propertyInfo.ChannelProperty.TaxRegNo = SdlCache.ActiveVenue.VATRegNo;
            byte[] data = null;
            using (MemoryStream stream = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(stream, propertyInfo);
                data = stream.ToArray();
            }
            // pChannelPropertyID stays -1 until the service fills it through its out parameter;
            // there is no try block, so exceptions reach the caller.
            return SdlCache.PMS2WEB.UploadChannelPropertyInfo(data, out pMessage, out pChannelPropertyID);
        }
        public static bool SaveVenueAttractions(List<SdlAttractions> pAttractions)
        {
            try
            {
                // A null or empty list sends nothing and returns false, the same result as a
                // failed upload.
                if (!SdlCache.ListIsNullOrEmpty(pAttractions))
                {
                    List<SPMS2CRS.SdlAttractions> attractions = new List<SPMS2CRS.SdlAttractions>();
                    for (int i = 0; i < pAttractions.Count; i++)
                    {
                        attractions.Add(SdlAttractions.Map(pAttractions[i]));
                    }
                    byte[] data = null;
                    using (MemoryStream stream = new MemoryStream())
                    {
                        BinaryFormatter formatter = new BinaryFormatter();
                        formatter.Serialize(stream, attractions);
                        data = stream.ToArray();
                    }
                    return SdlCache.PMS2WEB.SaveVenueAttractions(data);
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Crs);
            }
            return false;
        }
        
        public static bool SaveVenueRestaurant(SdlRestaurant pRestaurant, int pVenueID)
        {
            try
            {
                byte[] data = null;
                // Map receives the venue ID separately, so the restaurant is stored against
                // pVenueID.
                SPMS2CRS.SdlRestaurant restaurant = SdlRestaurant.Map(pRestaurant, pVenueID);
                using (MemoryStream stream = new MemoryStream())
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    formatter.Serialize(stream, restaurant);
                    data = stream.ToArray();
                }
                return SdlCache.PMS2WEB.UploadVenueRestaurant1(data);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.Crs);
            }
            return false;
        }


        public static bool RemoveRoomTypeFromProperty(int pChannelPropertyID, int pProductTypeID, out string pMessage)
        {
            pMessage = String.Empty;
            try
            {
                // pMessage carries the service's message on a normal return and the exception text
                // when the call throws.
                return SdlCache.PMS2WEB.RemoveRoomTypeFromProperty(pChannelPropertyID, pProductTypeID, out pMessage);
            }
            catch (Exception ex)
            {
                pMessage = ex.Message;
                Utils.WriteLog(ex, Utils.LogType.Crs);
            }
            return false;
        }
        /// <summary>
        /// Upload the full details defined for a single roomtype
        /// </summary>
        /// <param name="pWebRoomType"></param>
        /// <param name="pChannelID"></param>
        /// <param name="pChannelPropertyID"></param>
        /// <param name="pMessage"></param>
        /// <returns></returns>
        public static bool UploadRoomTypeInfo(WebRoomType pWebRoomType, int pChannelID, int pChannelPropertyID, out string pMessage)
        {
            pMessage = String.Empty;
            try
            {
                byte[] data = null;
                // The room type is mapped to its SPMS2CRS form and sent with the channel and
                // property IDs; a false result from the service becomes the fixed message "Error
                // uploading roomtype".
                SPMS2CRS.SdlRoomType roomType = WebRoomType.Map(pWebRoomType);

                using (MemoryStream stream = new MemoryStream())
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    formatter.Serialize(stream, roomType);
                    data = stream.ToArray();
                }
                if (!SdlCache.PMS2WEB.UploadRoomTypeInfo1(data, pChannelID, pChannelPropertyID))
                {
                    pMessage = "Error uploading roomtype";
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                pMessage = e.Message;
                Utils.WriteLog(e, Utils.LogType.Crs);
            }
            return false;
        }

		public static bool RemoveChannelProperty(int pChannelPropertyID, int pVenueID, string pPropertyName, int pActiveUserID)
		{
			bool removed;

			removed = false;
			try
			{
				// The activity entry names the property by the caller's pPropertyName and is added
				// only when the service confirms the removal; exceptions are logged and give
				// false.
				removed = SdlCache.PMS2WEB.RemoveChannelProperty(pChannelPropertyID, pVenueID);
				if (removed)
				{
					SdlActivityLog.AddActivity("User removed channel property: '" + pPropertyName + "'", ActivityCategory.ChannelManagement, -1, pActiveUserID);
				}
			}
			catch (Exception e)
			{
				Utils.WriteLog(e, Utils.LogType.Crs);
			}
			return removed;
		}

		public static bool UpdatePropertyHotelcode(int pChannelPropertyID, int pVenueID, string pPropertyName, string pOldHotelCode, string pHotelCode, int pActiveUserID)
		{
			bool updated;

			updated = false;
			try
			{
				// pOldHotelCode appears only in the activity text; the service receives just the
				// new code.
				updated = SdlCache.PMS2WEB.UpdatePropertyHotelcode(pChannelPropertyID, pVenueID, pHotelCode);
				if (updated)
				{
					SdlActivityLog.AddActivity("User updated channel property hotelcode for '" + pPropertyName + "' from '" + pOldHotelCode + "' to '" + pHotelCode + "'", ActivityCategory.ChannelManagement, -1, pActiveUserID);
				}
			}
			catch (Exception e)
			{
				Utils.WriteLog(e, Utils.LogType.Crs);
			}
			return updated;
		}
    }
}
