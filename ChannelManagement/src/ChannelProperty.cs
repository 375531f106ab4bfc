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
            pMessage = string.Empty;
            ChannelManagementStructs.ChannelsStruct df;

            df = new ChannelManagementStructs.ChannelsStruct();
            try
            {
                SPMS2CRS.SdlDB.PropertyInfoStruct dr;

                dr = BookingsCom.PullHotel(pVenueID, pChannelPropertyID, pHotelCode, out pMessage);
                if (dr.ChannelProperty != null)
                {
                    if (!string.IsNullOrEmpty(dr.ChannelProperty.PropertyName) && string.IsNullOrEmpty(pMessage))
                    {
                        int l;
                        
                        df.ChannelProperty = Classes.ChannelProperty.Map(dr.ChannelProperty);
                        df.ChannelProperty.CAPIAuthorised = BookingsCom.GetCAPIAuthorised(pVenueID, Bookings_Manager.BOOKING_COM_ID, -1);
                        df.ChannelProperty.ChannelPropertyID = pChannelPropertyID;
                        df.ChannelProperty.HotelCode = pHotelCode;
                        
                        df.HotelCode = pHotelCode;
                        df.Channel = VenueChannels.GetVenueChannel(pVenueID, Bookings_Manager.BOOKING_COM_ID);
                        df.VenueInfo = new SdlVenueInfo(pVenueID);
                        
                        df.CancelPolicies = new List<WebRoomType.PolicySetup>();
                        if (dr.RoomRateSetups != null)
                        {
                            for (l = 0; l < dr.RoomRateSetups.Count; l++)
                            {
                                df.CancelPolicies.Add(WebRoomType.PolicySetup.Map(dr.RoomRateSetups[l]));
                            }
                        }
                        df.WebRoomTypes = Rooms.GetWebRoomTypes(pVenueID, Bookings_Manager.BOOKING_COM_ID);
                        
                        df.OnlineRoomTypes = new List<WebRoomType>();
                        if (dr.Rooms != null)
                        {
                            for (l = 0; l < dr.Rooms.Count; l++)
                            {
                                df.OnlineRoomTypes.Add(WebRoomType.Map(dr.Rooms[l]));
                            }
                        }
                        df.Restaurant = dr.Restaurant != null ? SdlRestaurant.Map(dr.Restaurant) : new SdlRestaurant();
                        df.FeePolicies = SdlFeePolicies.LoadAll(pChannelPropertyID);
                        if (!SdlCache.ListIsNullOrEmpty(df.FeePolicies))
                        {
                            for (l = 0; l < df.FeePolicies.Count; l++)
                            {
                                df.FeePolicies[l].Amount = 0;
                                df.FeePolicies[l].ChargeFrequency = string.Empty;
                                df.FeePolicies[l].Condition = string.Empty;
                                df.FeePolicies[l].Coverage = string.Empty;
                                df.FeePolicies[l].PolicyType = string.Empty;
                                df.FeePolicies[l].Reserve = string.Empty;
                                df.FeePolicies[l].Type = string.Empty;
                                if (!SdlCache.ListIsNullOrEmpty(dr.FeePolicies))
                                {
                                    for (int lo = 0; lo < dr.FeePolicies.Count; lo++)
                                    {
                                        if (df.FeePolicies[l].Code == dr.FeePolicies[lo].Code)
                                        {
                                            df.FeePolicies[l].Amount = dr.FeePolicies[lo].Amount;
                                            df.FeePolicies[l].ChargeFrequency = dr.FeePolicies[lo].ChargeFrequency;
                                            df.FeePolicies[l].Condition = dr.FeePolicies[lo].Condition;
                                            df.FeePolicies[l].Coverage = dr.FeePolicies[lo].Coverage;
                                            df.FeePolicies[l].PolicyType = dr.FeePolicies[lo].PolicyType;
                                            df.FeePolicies[l].Reserve = dr.FeePolicies[lo].Reserve;
                                            df.FeePolicies[l].Type = dr.FeePolicies[lo].Type;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else if (string.IsNullOrEmpty(pMessage))
                    {
                        pMessage = "Error pulling Booking.com hotel";
                    }
                }
            }
            catch (Exception e)
            {
                pMessage = e.Message;
                Utils.WriteLog(e, Utils.LogType.Crs);
            }
            return df;
        }
        /// <summary>
        /// Load the details of the ChannelProperty from the DB
        /// </summary>
        /// <param name="pChannelPropertyID"> </param>
        /// <returns> </returns>
        public static ChannelManagement.Classes.ChannelProperty LoadChannelProperty(int pChannelPropertyID)
        {
            ChannelManagement.Classes.ChannelProperty dsf;
            dsf = new Classes.ChannelProperty();
            try
            {
                byte[] df;
                if (SdlCache.PMS2WEB.DownloadChannelPropertyInfo1(pChannelPropertyID, out df))
                {
                    SPMS2CRS.ChannelProperty df2;
                    using (MemoryStream lkn = new MemoryStream(df))
                    {
                        BinaryFormatter dfs = new BinaryFormatter();
                        df2 = (SPMS2CRS.ChannelProperty)dfs.Deserialize(lkn);
                    }
                    dsf = ChannelManagement.Classes.ChannelProperty.Map(df2);
                }
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.Crs);
            }
            return dsf;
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
            if (pPaymentTypes == null)
            {
                pPaymentTypes = new List<string>();
                foreach (SdlPaymentType ela in SdlCache.PaymentTypes)
                {
                    if (ela.IsActive && ela.DispSelection)
                    {
                        pPaymentTypes.Add(ela.Name);
                    }
                }
            }
            SPMS2CRS.SdlDB.BDCUploadStruct ds;

            ds = new SPMS2CRS.SdlDB.BDCUploadStruct
            {
                VenueID = pChannelProperty.VenueID,
                GeneralFirstname = pGeneralFirstname,
                GeneralLastname = pGeneralLastname,
                PaymentTypes = pPaymentTypes,
                ChannelProperty = Classes.ChannelProperty.Map(pChannelProperty)
            };
            byte[] df = null;
            using (MemoryStream lkn = new MemoryStream())
            {
                BinaryFormatter dfs = new BinaryFormatter();
                dfs.Serialize(lkn, ds);
                df = lkn.ToArray();
            }
            bool df2 = SdlCache.PMS2WEB.UploadBookingComVenueInfo1(ref df, out pMessage);
            if (df2)
            {
                SdlActivityLog.AddActivity("User successfully uploaded Booking.Com details.", ActivityCategory.ChannelManagement, -1, pActiveUserID);
                using (MemoryStream lkn = new MemoryStream(df))
                {
                    BinaryFormatter dfs = new BinaryFormatter();
                    ds = (SPMS2CRS.SdlDB.BDCUploadStruct)dfs.Deserialize(lkn);
                }
                pChannelProperty = Classes.ChannelProperty.Map(ds.ChannelProperty);
            }
            return df2;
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
            List<SPMS2CRS.SdlImage.ImageStruct> dsf;

            dsf = new List<SPMS2CRS.SdlImage.ImageStruct>();
            for (int i = 0; i < pImages.Count; i++)
            {
                dsf.Add(new SPMS2CRS.SdlImage.ImageStruct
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
            byte[] df;
            df = null;
            using (MemoryStream asfd = new MemoryStream())
            {
                BinaryFormatter asfd2 = new BinaryFormatter();
                asfd2.Serialize(asfd, dsf);
                df = asfd.ToArray();
            }
            return SdlCache.PMS2WEB.UploadGalleryImages(df, pChannelPropertyID);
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
            SPMS2CRS.SdlImage.ImageStruct df;
            byte[] rrt;

            df = new SPMS2CRS.SdlImage.ImageStruct
            {
                Image = pImage.Image,
                Tag2ID = pImage.BDCTagID,
                TagID = pImage.ImageID,
                VenueID = pVenueID,
                IsMain = pImage.IsMain,
                Amenity = pImage.Amenity,
                Caption = pImage.Caption
            };
            rrt = null;
            using (MemoryStream lkn = new MemoryStream())
            {
                BinaryFormatter dfs = new BinaryFormatter();
                dfs.Serialize(lkn, df);
                rrt = lkn.ToArray();
            }
            return SdlCache.PMS2WEB.UploadGalleryImageInfo1(rrt, pChannelPropertyID);
        }
        public static bool UploadRoomTypeImage(SdlImage pImage, int pVenueID, int pChannelID, int pProductTypeID, int pNumber)
        {
            if (pImage != null && pImage.Image != null)
            {
                SPMS2CRS.SdlImage.ImageStruct df;

                df = new SPMS2CRS.SdlImage.ImageStruct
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
                byte[] rrt;
                using (MemoryStream lkn = new MemoryStream())
                {
                    BinaryFormatter dfs = new BinaryFormatter();
                    dfs.Serialize(lkn, df);
                    rrt = lkn.ToArray();
                }
                return SdlCache.PMS2WEB.UploadImageInfoNew(rrt);
            }
            else
            {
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
            List<SdlImage> dsf = new List<SdlImage>();

            List<SPMS2CRS.SdlImage.ImageStruct> dsf2 = new List<SPMS2CRS.SdlImage.ImageStruct>();
            byte[] df = null;
            if (SdlCache.PMS2WEB.GetGalleryImages(pVenueID, pChannelPropertyID, out df))
            {
                using (MemoryStream lkn = new MemoryStream(df))
                {
                    BinaryFormatter dfs = new BinaryFormatter();
                    dsf2 = ((SPMS2CRS.SdlImage.ImageStruct[])dfs.Deserialize(lkn)).ToList();
                }
                if (!SdlCache.ListIsNullOrEmpty(dsf2))
                {
                    for (int i = 0; i < dsf2.Count; i++)
                    {
                        dsf.Add(SdlImage.Map(dsf2[i]));
                    }
                }
            }
            return dsf;
        }
        /// <summary>
        /// Binary serialize a single gallery image and load from SPMS
        /// </summary>
        /// <param name="pVenueID"></param>
        /// <param name="pImageID"></param>
        /// <returns></returns>
        public static SdlImage LoadGalleryImage(int pVenueID, int pImageID)
        {
            SPMS2CRS.SdlImage.ImageStruct df;
            df = new SPMS2CRS.SdlImage.ImageStruct();

            byte[] df2 = null;
            if (SdlCache.PMS2WEB.GetGalleryImage(pVenueID, pImageID, out df2))
            {
                using (MemoryStream lkn = new MemoryStream(df2))
                {
                    BinaryFormatter dfs = new BinaryFormatter();

                    df = (SPMS2CRS.SdlImage.ImageStruct)dfs.Deserialize(lkn);
                }

                return SdlImage.Map(df);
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
            SPMS2CRS.SdlDB.PropertyInfoStruct df;

            df = new SPMS2CRS.SdlDB.PropertyInfoStruct
            {
                ChannelProperty = Classes.ChannelProperty.Map(pChannelProperty)
            };
            df.ChannelProperty.TaxRegNo = SdlCache.ActiveVenue.VATRegNo;
            byte[] df2 = null;
            using (MemoryStream lkn = new MemoryStream())
            {
                BinaryFormatter dfs = new BinaryFormatter();
                dfs.Serialize(lkn, df);
                df2 = lkn.ToArray();
            }
            return SdlCache.PMS2WEB.UploadChannelPropertyInfo(df2, out pMessage, out pChannelPropertyID);
        }
        public static bool SaveVenueAttractions(List<SdlAttractions> pAttractions)
        {
            try
            {
                if (!SdlCache.ListIsNullOrEmpty(pAttractions))
                {
                    List<SPMS2CRS.SdlAttractions> df = new List<SPMS2CRS.SdlAttractions>();
                    for (int i = 0; i < pAttractions.Count; i++)
                    {
                        df.Add(SdlAttractions.Map(pAttractions[i]));
                    }
                    byte[] df2 = null;
                    using (MemoryStream lkn = new MemoryStream())
                    {
                        BinaryFormatter dfs = new BinaryFormatter();
                        dfs.Serialize(lkn, df);
                        df2 = lkn.ToArray();
                    }
                    return SdlCache.PMS2WEB.SaveVenueAttractions(df2);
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
                byte[] df = null;
                SPMS2CRS.SdlRestaurant df2 = SdlRestaurant.Map(pRestaurant, pVenueID);
                using (MemoryStream lkn = new MemoryStream())
                {
                    BinaryFormatter dfs = new BinaryFormatter();
                    dfs.Serialize(lkn, df2);
                    df = lkn.ToArray();
                }
                return SdlCache.PMS2WEB.UploadVenueRestaurant1(df);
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
                byte[] df = null;
                SPMS2CRS.SdlRoomType df2 = WebRoomType.Map(pWebRoomType);

                using (MemoryStream lkn = new MemoryStream())
                {
                    BinaryFormatter dfs = new BinaryFormatter();
                    dfs.Serialize(lkn, df2);
                    df = lkn.ToArray();
                }
                if (!SdlCache.PMS2WEB.UploadRoomTypeInfo1(df, pChannelID, pChannelPropertyID))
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
			bool df;

			df = false;
			try
			{
				df = SdlCache.PMS2WEB.RemoveChannelProperty(pChannelPropertyID, pVenueID);
				if (df)
				{
					SdlActivityLog.AddActivity("User removed channel property: '" + pPropertyName + "'", ActivityCategory.ChannelManagement, -1, pActiveUserID);
				}
			}
			catch (Exception e)
			{
				Utils.WriteLog(e, Utils.LogType.Crs);
			}
			return df;
		}

		public static bool UpdatePropertyHotelcode(int pChannelPropertyID, int pVenueID, string pPropertyName, string pOldHotelCode, string pHotelCode, int pActiveUserID)
		{
			bool df;

			df = false;
			try
			{
				df = SdlCache.PMS2WEB.UpdatePropertyHotelcode(pChannelPropertyID, pVenueID, pHotelCode);
				if (df)
				{
					SdlActivityLog.AddActivity("User updated channel property hotelcode for '" + pPropertyName + "' from '" + pOldHotelCode + "' to '" + pHotelCode + "'", ActivityCategory.ChannelManagement, -1, pActiveUserID);
				}
			}
			catch (Exception e)
			{
				Utils.WriteLog(e, Utils.LogType.Crs);
			}
			return df;
		}
    }
}
