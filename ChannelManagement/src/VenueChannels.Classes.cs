/*
 * Static helpers that read and write a venue's channel setup through SdlCache.PMS2WEB. Downloaded
 * byte arrays are BinaryFormatter-deserialised with HubTypesBinder into SPMS2CRS types.
 * GetVenueChannels adds currency symbols, and GetVenueChannels1, GetVenueChannel and
 * GetVenueChannelInfos build on it, mapping entries to ChannelManagementStructs with the Classes
 * Map methods. UploadVenueChannels maps the other way, serialises and uploads. Most methods log
 * exceptions and return an empty list, a default struct, -1 or false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using SBase;
using SdlUtils;
using SPMS2CRS;

namespace ChannelManagement
{
    public class VenueChannels
    {
        /// <summary>
        /// Downloads afresh on every call. Each entry's CurrencySymbol is overwritten with the
        /// symbol looked up for its CurrencyNumber. An empty list comes back when the download
        /// fails.
        /// </summary>
        public static List<VenueChannelInfo> GetVenueChannels(int pVenueID)
        {
            List<VenueChannelInfo> VenueChannels = new List<VenueChannelInfo>();
            try
            {
                byte[] channels = null;
                if (SdlCache.PMS2WEB.DownloadVenueChannels(pVenueID, out channels))
                {
                    using (MemoryStream memoryStream = new MemoryStream(channels))
                    {
                        BinaryFormatter binaryFormatter = new BinaryFormatter() { Binder = HubTypesBinder.Instance };
                        // The root must be a VenueChannelInfo array, or the cast throws and is
                        // logged.
                        VenueChannels = ((VenueChannelInfo[])binaryFormatter.Deserialize(memoryStream)).ToList();
                    }
                }

                // If a symbol lookup throws, the list is already assigned, so it is returned with
                // symbols set only on entries before the failing one.
                if (!SdlCache.ListIsNullOrEmpty(VenueChannels))
                {
                    for (int i = 0; i < VenueChannels.Count; i++)
                    {
                        VenueChannels[i].mVenueChannel.CurrencySymbol = SdlCache.CurrencyCodes.GetSymbol(VenueChannels[i].mVenueChannel.CurrencyNumber);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
            }
            return VenueChannels;
        }

        /// <summary>
        /// Same download pattern for the save-comms structs; the list stays empty on failure or
        /// exception.
        /// </summary>
        public static List<SdlVenueChannel.SaveCommsStruct> GetVenueChannelsSaveComms(int pVenueID)
        {
            List<SdlVenueChannel.SaveCommsStruct> VenueChannelsSaveComms = new List<SdlVenueChannel.SaveCommsStruct>();
            try
            {
                byte[] saveComms = null;
                if (SdlCache.PMS2WEB.GetVenueChannelsSaveComms(pVenueID, out saveComms))
                {
                    using (MemoryStream memoryStream = new MemoryStream(saveComms))
                    {
                        BinaryFormatter binaryFormatter = new BinaryFormatter() { Binder = HubTypesBinder.Instance };
                        VenueChannelsSaveComms = ((SdlVenueChannel.SaveCommsStruct[])binaryFormatter.Deserialize(memoryStream)).ToList();
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
            }
            return VenueChannelsSaveComms;
        }
 
        /// <summary>
        /// Maps each SPMS2CRS entry to the ChannelManagementStructs shape. If a Map call throws,
        /// entries mapped before it are still returned.
        /// </summary>
        public static List<ChannelManagementStructs.VenueChannelInfo> GetVenueChannels1(int pVenueID)
        {
            List<ChannelManagementStructs.VenueChannelInfo> lChannels = new List<ChannelManagementStructs.VenueChannelInfo>();
            try
            {
                List<VenueChannelInfo> lVenueChannels = GetVenueChannels(pVenueID);
                if (!SdlCache.ListIsNullOrEmpty(lVenueChannels))
                {
                    for (int c = 0; c < lVenueChannels.Count; c++)
                    {
                        lChannels.Add(new ChannelManagementStructs.VenueChannelInfo()
                                        {
                                            mChannel = Classes.SdlChannel.Map(lVenueChannels[c].mChannel),
                                            mVenueChannel = Classes.SdlVenueChannel.Map(lVenueChannels[c].mVenueChannel),
                                            ProductIDs = lVenueChannels[c].ProductIDs
                                        });
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
            }
            return lChannels;
        }

        /// <summary>
        /// Returns the first entry whose channel ID matches. With no match or on an exception it
        /// returns a new default struct, not null, so callers must check its contents.
        /// </summary>
        public static ChannelManagementStructs.VenueChannelInfo GetVenueChannel(int pVenueID, int pChannelID)
        {
            List<ChannelManagementStructs.VenueChannelInfo> lChannels = new List<ChannelManagementStructs.VenueChannelInfo>();
            try
            {
                List<VenueChannelInfo> lVenueChannels = GetVenueChannels(pVenueID);
                if (!SdlCache.ListIsNullOrEmpty(lVenueChannels))
                {
                    for (int c = 0; c < lVenueChannels.Count; c++)
                    {
                        if (lVenueChannels[c].mChannel.ChannelID == pChannelID)
                        {
                            return new ChannelManagementStructs.VenueChannelInfo()
                            {
                                mChannel = Classes.SdlChannel.Map(lVenueChannels[c].mChannel),
                                mVenueChannel = Classes.SdlVenueChannel.Map(lVenueChannels[c].mVenueChannel),
                                ProductIDs = lVenueChannels[c].ProductIDs
                            };
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
            }
            return new ChannelManagementStructs.VenueChannelInfo();
        }

        public static ChannelManagementStructs.VenueChannelInfos GetVenueChannelInfos(int pVenueID)
        {
            // Both lists are created before the try, so the caller gets non-null lists even when
            // loading fails.
            ChannelManagementStructs.VenueChannelInfos lChannelProperties = new ChannelManagementStructs.VenueChannelInfos();
            lChannelProperties.Channels = new List<ChannelManagementStructs.VenueChannelInfo>();
            lChannelProperties.ChannelProperties = new List<Classes.ChannelProperty>();
            try
            {

                lChannelProperties.Channels = GetVenueChannels1(pVenueID);

                bool lHasBookingsChannels = false;
                if (lChannelProperties.Channels != null)
                {
                    foreach (ChannelManagementStructs.VenueChannelInfo c in lChannelProperties.Channels)
                    {
                        // The scan stops at the first channel equal to
                        // Bookings_Manager.BOOKING_COM_ID.
                        if (c.mChannel.ChannelID == Bookings_Manager.BOOKING_COM_ID)
                        {
                            lHasBookingsChannels = true;
                            break;
                        }
                    }
                }

                // Channel properties are fetched only for that channel. Otherwise
                // ChannelProperties stays empty.
                if (lHasBookingsChannels)
                {
                    List<Classes.ChannelProperty> BookingComChannelProperties = Channels.BookingsCom.GetChannelProperties(pVenueID, -1);
                    if (BookingComChannelProperties != null && BookingComChannelProperties.Count > 0)
                    {
                        for (int c = 0; c < BookingComChannelProperties.Count; c++)
                        {
                            lChannelProperties.ChannelProperties.Add(BookingComChannelProperties[c]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
            }
            return lChannelProperties;
        }

        /// <summary>
        /// -1 on an exception, otherwise whatever the service returns.
        /// </summary>
        public static int GetVenueChannelCurrencyNumber(int pChannelID, int pVenueID)
        {
            try
            {
                return SdlCache.PMS2WEB.GetVenueChannelCurrencyNumber(pChannelID, pVenueID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
            }
            return -1;
        }

        /// <summary>
        /// An exception yields false, which reads the same as "not in use".
        /// </summary>
        public static bool GetVenueChannelsIsCurrencyInUse(int pVenueID, int pCurrencyNumber)
        {
            try
            {
                return SdlCache.PMS2WEB.GetVenueChannelsIsCurrencyInUse(pVenueID, pCurrencyNumber);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
            }
            return false;
        }

        /// <summary>
        /// Maps each entry back to the SPMS2CRS type and uploads them together in one call.
        /// pMessage comes from the service, or from the exception message on failure, including a
        /// null input array failing in the foreach.
        /// </summary>
        public static bool UploadVenueChannels(ChannelManagementStructs.VenueChannelInfo[] pVenueChannels, out string pMessage)
        {
            try
            {
                List<VenueChannelInfo> lChannelInfo = new List<VenueChannelInfo>();
                foreach (ChannelManagementStructs.VenueChannelInfo lVenueInfo in pVenueChannels)
                {
                    lChannelInfo.Add(new VenueChannelInfo() {
                        mChannel = Classes.SdlChannel.Map(lVenueInfo.mChannel),
                        mVenueChannel = Classes.SdlVenueChannel.Map(lVenueInfo.mVenueChannel),
                        ProductIDs = lVenueInfo.ProductIDs
                    });
                }

                byte[] lReturnData = null;
                using (MemoryStream mStream = new MemoryStream())
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    // Serialised as an array, the same root shape GetVenueChannels casts to when
                    // reading.
                    bf.Serialize(mStream, lChannelInfo.ToArray());
                    lReturnData = mStream.ToArray();
                }

                return SdlCache.PMS2WEB.UploadVenueChannels(lReturnData, out pMessage);
            }
            catch (Exception ex)
            {
                pMessage = ex.Message;
                Utils.WriteLog(ex, Utils.LogType.Error);
            }
            return false;
        }

        public static string GetChannelContractURL(int pChannelID)
        {
            return ChannelContracts.GetContractUrl(pChannelID);
        }

        /// <summary>
        /// Records the agreement with the local DateTime.Now time. The activity log entry is
        /// written only when the save succeeds. There is no try block here, so service exceptions
        /// reach the caller.
        /// </summary>
        public static Structs.ResponseStruct SaveContractAgreement(ChannelContracts.ContractDetailsStruct pContractDetails, int pActiveUserID)
        {
            Structs.ResponseStruct ReturnStruct = new Structs.ResponseStruct() { Result = false, MessageText = "Could not save Contract Agreement, please try again !" };
            if (SdlCache.PMS2WEB.SaveContractAgreement(pContractDetails.VenueID, pContractDetails.ChannelID, DateTime.Now, string.Empty))
            {
                SdlActivityLog.AddActivity("User accepted contract for channel ID: " +  pContractDetails.ChannelID, Enums.ActivityCategory.Admin, -1, pActiveUserID);
                ReturnStruct = new Structs.ResponseStruct() { Result = true, MessageText = "Saved Contract Agreement !" };
            }

            return ReturnStruct;
        }
    } 
}
