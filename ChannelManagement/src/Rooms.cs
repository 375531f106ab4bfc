/*
 * Reads and writes a venue's rooms and room types for one sales channel through the remote service
 * at SdlCache.PMS2WEB. Every exchange sends or receives BinaryFormatter byte arrays, and reads use
 * HubTypesBinder.Instance as the binder. An instance is bound to a venue, a channel and a channel
 * property. GetVenueChannelRooms builds the list of active products and whether each is uploaded,
 * and UploadRoomsToChannel takes such a list back. It deletes inactive accommodation from the web,
 * uploads room types and rooms, then links, unlinks and resets availability per room. The instance
 * fields mWebRooms and mWebRoomTypes are filled by those two methods before isRoomOnOtherProperty
 * and uploadRoomType read them, and the static methods do single reads and uploads for room types,
 * rates, policies, images and facilities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SdlUtils;
using SdlUtils.Structs;
using SBase;
using ChannelManagement.Classes;
using static ChannelManagement.ChannelManagementStructs;
using static ChannelManagement.Classes.WebRoomType;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using ImageStruct = SPMS2CRS.SdlImage.ImageStruct;
using SPMS2CRS;

namespace ChannelManagement
{
    /// <summary>
    /// Instance state ties every call to one venue, channel and channel property; the static
    /// members take their identifiers as parameters instead.
    /// </summary>
    public class Rooms
    {
        /// <summary>
        /// Entry from VenueChannels for this venue whose channel ID matches the constructor
        /// argument; its mChannel is what decides the channel-specific branches below.
        /// </summary>
        private SPMS2CRS.VenueChannelInfo mVenueChannelInfo;
        private int mVenueID;
        private int mChannelID;
        /// <summary>
        /// Compared with the ChannelPropertyID of channel rooms and room types to tell whether a
        /// room belongs to this property or another one on the same channel; GetRoomTypesFromWeb
        /// builds an instance with -1 here.
        /// </summary>
        private int mChannelPropertyID;
        /// <summary>
        /// Snapshot of the venue's rooms on the web, refreshed at the start of GetVenueChannelRooms
        /// and UploadRoomsToChannel and again before linking.
        /// </summary>
        private List<SdlRoom> mWebRooms;
        /// <summary>
        /// Snapshot of the venue's room types with channel values overlaid; isRoomOnOtherProperty
        /// and uploadRoomType read it, so it must be loaded before they are called.
        /// </summary>
        private List<SdlRoomType> mWebRoomTypes;


        /// <summary>
        /// INITIALIZE CLASS : SETUP CHANNEL RULES
        /// </summary>
        public Rooms(int pVenueID, int pChannelID, int pChannelPropertyID)
        {
            // Looked up once here, so later changes to the venue's channels are not seen by this
            // instance.
            mVenueChannelInfo = VenueChannels.GetVenueChannels(pVenueID).FirstOrDefault(C => C.mChannel.ChannelID == pChannelID);
            mVenueID = pVenueID;
            mChannelID = pChannelID;
            mChannelPropertyID = pChannelPropertyID;
        }

        /// <summary>
        /// gets a list of objects of type RoomSetup 
        /// which contains a bool if product has a room on LM (web site) so the radio buttons be set accordingly. 
        /// and room uploaded for the active channel.
        /// </summary>
        public List<RoomsSetup> GetVenueChannelRooms()
        {
            // Stays empty when the channel is absent or either product cache is null, so callers
            // get an empty list rather than an exception in those cases.
            List<RoomsSetup> vList = new List<RoomsSetup>();

            try
            {
                if (mVenueChannelInfo.mChannel != null)
                {
                    // Both web lists are stored in the fields so the per-type and per-product
                    // checks below work from one download.
                    mWebRooms = GetRoomsFromWeb(mVenueID);
                    mWebRoomTypes = GetRoomTypesFromWeb(mVenueID, mVenueChannelInfo.mChannel.ChannelID);
                    List<SdlRoom.ChannelRooms>  channelRoomInfoList = GetChannelRoomsLinkedToChannel();

                    // Only the AIRBNB_ID, 549 and BOOKING_COM_ID channels track rooms per channel
                    // property; this is the same set of IDs that isRoomOnOtherProperty tests.
                    bool checkPropertyID = mVenueChannelInfo.mChannel.ChannelID == Bookings_Manager.AIRBNB_ID || mVenueChannelInfo.mChannel.ChannelID == 549 || mVenueChannelInfo.mChannel.ChannelID == Bookings_Manager.BOOKING_COM_ID;

                    if (SdlCache.ProductTypes != null && SdlCache.Products != null)
                    {
                        foreach (SdhProductType vType in SdlCache.ProductTypes)
                        {
                            // Only active product types of the Normal kind are offered.
                            if (vType.IsActive && vType.ProductTypeType == Enums.ProductTypeTypes.Normal)
                            {
                                // Reduces to: 24-hour types always qualify, other types only when
                                // the channel is the own-website channel.
                                if ((!vType.Is24Hours && mVenueChannelInfo.mChannel.OwnWebsiteChannel) || vType.Is24Hours)
                                {
                                    // A type is dropped when another property of this channel
                                    // already holds a room of it. Example: with mChannelPropertyID
                                    // 7, a channel room of type 3 on property 9 hides type 3,
                                    // while one on property 0 or 7 does not.
                                    if (!checkPropertyID || SdlCache.ListIsNullOrEmpty(channelRoomInfoList) || !channelRoomInfoList.Any<SdlRoom.ChannelRooms>(U => U.ChannelPropertyID > 0 && U.ChannelPropertyID != mChannelPropertyID && U.ProductTypeID == vType.ProductTypeID))
                                    {
                                        // Looked up once per type; every product of the type takes
                                        // its IsDorm flag from this record, or false when the type
                                        // is not on the web.
                                        SdlRoomType webRoomType = SdlCache.ListIsNullOrEmpty(mWebRoomTypes) ? null : mWebRoomTypes.FirstOrDefault(R => R.ProductTypeID == vType.ProductTypeID);
                                        foreach (SdhProduct vProduct in SdlCache.Products)
                                        {
                                            // Each active, visible product of the type becomes one
                                            // row, so a type with three such products yields three
                                            // rows.
                                            if (vProduct.IsActive && vProduct.ProductTypeID == vType.ProductTypeID && !vProduct.IsHidden)
                                            {
                                                vList.Add(new RoomsSetup
                                                {
                                                    ProductID = vProduct.ProductID,
                                                    ProductTypeID = vProduct.ProductTypeID,
                                                    ProductName = vProduct.Name,
                                                    ProductTypeName = vType.Name,
                                                    Uploaded = (channelRoomInfoList == null ? false : channelRoomInfoList.Any<SdlRoom.ChannelRooms>(U => U.ProductID == vProduct.ProductID && (checkPropertyID ? U.ChannelPropertyID == mChannelPropertyID : true))),
                                                    IsDorm = webRoomType == null ? false : webRoomType.IsDorm
                                                });
                                            }
                                        }
                                    }
                                }

                            }
                        }
                    }

                }


            }
            catch (Exception pEx)
            {
                // Failures are logged and rethrown wrapped with the original as inner exception.
                Utils.WriteLog(pEx);
                throw new Exception("Could not Get Venue Channel Rooms", pEx);
            }

            return vList;

        }

        /// <summary>
        /// Returns the success response or the message of the first step that failed; steps that
        /// already ran are not undone. pLinkRooms false stops after the room upload, skipping
        /// linking, unlinking and availability resets.
        /// </summary>
        public ResponseStruct UploadRoomsToChannel(List<RoomsSetup> pData, int pActiveUserID, bool pLinkRooms = true)
        {
            // Default success; each failing step below replaces it with a failure message.
            ResponseStruct vResponse = new ResponseStruct { Result = true, MessageText = "Details uploaded successfully !" };
            // Checked after each step so that the first failure ends every loop.
            bool uploadSuccess = true;
            try
            {
                int vID = -1;
                SdlRoom vSdlRoom;
                List<int> vProductTypeIDs = new List<int>();
                // Refreshed here so the other-property checks and uploadRoomType see the current
                // web state rather than a list loaded earlier.
                mWebRooms = GetRoomsFromWeb(mVenueID);
                mWebRoomTypes = GetRoomTypesFromWeb(mVenueID, mChannelID);

                // The inner loop walks all cached products for each entry of pData, so the
                // inactive-product handling below runs once per entry.
                foreach (RoomsSetup vData in pData)
                {
                    foreach (SdhProduct vAccomm in SdlCache.Products)
                    {
                        // Reset per product so a room ID found for one product is never carried
                        // into the next.
                        vID = -1;
                        if (SdlCache.IsAccommodation(vAccomm.ProductID))
                        {
                            // An inactive accommodation product that still has a web room on this
                            // property is deleted from the web.
                            if (!vAccomm.IsActive)
                            {
                                SdlRoom vWebRoom = mWebRooms.FirstOrDefault(R => R.ProductID == vAccomm.ProductID);


                                if (vWebRoom != null && vWebRoom.ProductID > 0)
                                {
                                    if (isRoomOnOtherProperty(vWebRoom.ProductTypeID))
                                    {
                                        vID = -1;
                                    }
                                    else
                                    {
                                        vID = vWebRoom.RoomID;
                                        bool vShowCRS = vWebRoom.ShowCRS;
                                        bool vShowLM = vWebRoom.ShowWebsite;
                                        bool vShowIntegrator = vWebRoom.ShowIntegrator;
                                    }

                                }

                                // vID is positive only when a web room exists and is not held by
                                // another property.
                                if (vID > 0) // remove room fro channel     
                                {

                                    if (!SdlCache.PMS2WEB.DeleteVenueRoom(vID, mVenueID))
                                    {
                                        vResponse = new ResponseStruct
                                        {
                                            Result = false,
                                            MessageText = "Could not upload rooms, Failed at removing Room " + vAccomm.Name + ", please try again !"
                                        };
                                        uploadSuccess = false;
                                    }
                                }

                            }

                            // The product named by this pData entry is uploaded; other products
                            // only go through the inactive check above.
                            if (vData.ProductID == vAccomm.ProductID)
                            {
                                // Room types are uploaded only when the channel ID is zero or
                                // less, or the channel is none of own website, BOOKING_COM_ID,
                                // AIRBNB_ID or 549.
                                if (mChannelID <= 0 || !(mVenueChannelInfo.mChannel.OwnWebsiteChannel || mChannelID == Bookings_Manager.BOOKING_COM_ID || mChannelID == Bookings_Manager.AIRBNB_ID || mChannelID == 549))
                                {
                                    // vProductTypeIDs makes each type go up once per call even
                                    // when several selected products share it.
                                    if (!vProductTypeIDs.Contains(vAccomm.ProductTypeID))
                                    {
                                        // A type already on the web is sent as an update carrying
                                        // its existing IDs; otherwise it is sent as new.
                                        if (mWebRoomTypes.Any(R => R.ProductTypeID == vAccomm.ProductTypeID))
                                        {
                                            ResponseStruct response = uploadRoomType(true, vAccomm.ProductTypeID);
                                            vResponse = response;
                                            uploadSuccess = response.Result;
                                        }
                                        else
                                        {
                                            ResponseStruct response = uploadRoomType(false, vAccomm.ProductTypeID);
                                            vResponse = response;
                                            uploadSuccess = response.Result;
                                        }

                                        vProductTypeIDs.Add(vAccomm.ProductTypeID);
                                    }
                                }

                                // The room goes up only when no room type upload in this step
                                // failed.
                                if (uploadSuccess)
                                {
                                    vSdlRoom = new SdlRoom();
                                    SdlRoom vWebRoom = mWebRooms.FirstOrDefault(R => R.ProductID == vAccomm.ProductID);

                                    // The existing room ID is reused only for a positive channel
                                    // ID and a type not held by another property; in every other
                                    // case vID is -1.
                                    if (vWebRoom != null && vWebRoom.ProductID > 0)
                                    {
                                        if (mChannelID > 0 && !isRoomOnOtherProperty(vWebRoom.ProductTypeID))
                                        {
                                            vID = vWebRoom.RoomID;
                                            bool vShowCRS = vWebRoom.ShowCRS;
                                            bool vShowLM = vWebRoom.ShowWebsite;
                                            bool vShowIntegrator = vWebRoom.ShowIntegrator;
                                        }
                                        else
                                        {
                                            vID = -1;
                                        }
                                    }

                                    // The room is built from the cached product, not from the
                                    // pData entry, so names and descriptions come from the product
                                    // cache.
                                    vSdlRoom.RoomID = vID;
                                    vSdlRoom.DispSequence = vAccomm.DisplaySequence;
                                    vSdlRoom.ProductID = vAccomm.ProductID;
                                    vSdlRoom.ProductTypeID = vAccomm.ProductTypeID;
                                    vSdlRoom.ProductName = vAccomm.Name;
                                    vSdlRoom.Description = vAccomm.Description;
                                    vSdlRoom.VenueID = mVenueID;
                                    byte[] vData1;

                                    // The room travels as BinaryFormatter bytes, matching how
                                    // rooms are read back in GetRoomsFromWeb.
                                    using (MemoryStream vMemStr = new MemoryStream())
                                    {
                                        BinaryFormatter vBnfm = new BinaryFormatter();
                                        vBnfm.Serialize(vMemStr, vSdlRoom);
                                        vData1 = vMemStr.ToArray();
                                    }

                                    if (!SdlCache.PMS2WEB.UploadRoomInfo(vData1))
                                    {
                                        vResponse = new ResponseStruct
                                        {
                                            Result = false,
                                            MessageText = "Could not upload rooms, Failed at Uploading Room " + vSdlRoom.ProductName + ", please try again !"
                                        };
                                        uploadSuccess = false;
                                    }
                                }


                            }
                        }

                        // Leaves the product loop on the first failure; the check after it leaves
                        // the pData loop too.
                        if (!uploadSuccess) break;
                    }

                    if (!uploadSuccess) break;
                }

                if (uploadSuccess)
                {
                    // Downloaded again so rooms created above have RoomIDs for the linking step.
                    mWebRooms = GetRoomsFromWeb(mVenueID);

                    if (pLinkRooms)
                    {
                        int vChannelID = mVenueChannelInfo.mChannel.ChannelID;

                        // Reused from here on to record which types have already had availability
                        // reset.
                        vProductTypeIDs = new List<int>();

                        foreach (RoomsSetup vData in pData)
                        {
                            vID = -1;

                            // Uploaded entries are linked to the channel and property; vID stays
                            // -1 when no web room exists or its type belongs to another property.
                            if (vData.Uploaded)
                            {
                                vSdlRoom = mWebRooms.FirstOrDefault(R => R.ProductID == vData.ProductID);


                                if (vSdlRoom != null && vSdlRoom.ProductID > 0)
                                {
                                    if (isRoomOnOtherProperty(vSdlRoom.ProductTypeID))
                                    {
                                        vID = -1;
                                    }
                                    else
                                    {
                                        vID = vSdlRoom.RoomID;
                                        bool vShowCRS = vSdlRoom.ShowCRS;
                                        bool vShowLM = vSdlRoom.ShowWebsite;
                                        bool vShowIntegrator = vSdlRoom.ShowIntegrator;
                                    }

                                }

                                if (!SdlCache.PMS2WEB.LinkRoomToChannel1(mVenueID, vChannelID, mChannelPropertyID, vID, vData.ProductID))
                                {
                                    vResponse = new ResponseStruct
                                    {
                                        Result = false,
                                        MessageText = "Could not upload rooms for " + mVenueChannelInfo.mChannel.Name + ", please try again !"
                                    };
                                    uploadSuccess = false;
                                }
                            }
                            else if (vData.ProductID > 0)
                            {
                                vSdlRoom = mWebRooms.FirstOrDefault(R => R.ProductID == vData.ProductID);


                                if (vSdlRoom != null && vSdlRoom.ProductID > 0)
                                {
                                    if (isRoomOnOtherProperty(vSdlRoom.ProductTypeID))
                                    {
                                        vID = -1;
                                    }
                                    else
                                    {
                                        vID = vSdlRoom.RoomID;
                                        bool vShowCRS = vSdlRoom.ShowCRS;
                                        bool vShowLM = vSdlRoom.ShowWebsite;
                                        bool vShowIntegrator = vSdlRoom.ShowIntegrator;
                                    }

                                }

                                if (vID > 0) SdlCache.PMS2WEB.RemoveWebRoomsFromChannel(mVenueID, vChannelID, vID, false, false);
                            }

                            // A failed link stops the loop before this entry's availability reset.
                            if (!uploadSuccess) break;


                            // For channels other than the own-website channel, availability is
                            // reset once per product type, the first time an entry of that type is
                            // reached.
                            if (!mVenueChannelInfo.mChannel.OwnWebsiteChannel && !vProductTypeIDs.Contains(vData.ProductTypeID))
                            {
                                int vNewProductID = vData.ProductID;

                                // An entry that is not uploaded uses the first uploaded product of
                                // the same type. Example: type 4 with A not uploaded and B
                                // uploaded resets with B's ID whichever comes first.
                                if (!vData.Uploaded)
                                {
                                    vNewProductID = pData.FirstOrDefault(r => r.ProductTypeID == vData.ProductTypeID && r.Uploaded).ProductID;
                                }

                                SdlCache.PMS2WEB.ResetAvailabilityNew(mVenueID, vChannelID, vNewProductID);

                                vProductTypeIDs.Add(vData.ProductTypeID);
                            }
                        }
                    }
                }

                if (uploadSuccess)
                {
                    SdlActivityLog.AddActivity("User successfully uploaded Venue Room details (Internet)", Enums.ActivityCategory.Channel, -1, pActiveUserID);

                    // When the channel is the own-website channel or BOOKING_COM_ID, vResponse
                    // keeps whatever the steps above left; in every other case it is replaced by a
                    // fresh success.
                    if (mChannelID <= 0 || !(mVenueChannelInfo.mChannel.OwnWebsiteChannel || mVenueChannelInfo.mChannel.ChannelID == Bookings_Manager.BOOKING_COM_ID))
                        vResponse = new ResponseStruct
                        {
                            Result = true,
                            MessageText = "Details uploaded successfully !"
                        };
                }

            }
            catch (Exception pEx)
            {
                // Logged and rethrown wrapped, after any remote changes already made.
                Utils.WriteLog(pEx);
                throw new Exception("Could not Upload Rooms To Channel", pEx);
            }

            return vResponse;

        }


        /// <summary>
        /// REMOVE ROOMS FROM CHANNEL
        /// </summary>
        public static bool RemoveRoomsFromChannel(int pVenueID, int pChannelID, int pChannelPropertyID, out string pMessage)
        {
            // Assigned first because an out parameter must be set on every path, including the one
            // that throws.
            pMessage = string.Empty;
            try
            {
                // All work is done remotely by RemoveWebRoomsFromChannel1, which also supplies the
                // message.
                return SdlCache.PMS2WEB.RemoveWebRoomsFromChannel1(pVenueID, pChannelID, pChannelPropertyID, out pMessage);

            }
            catch (Exception pEx)
            {
                Utils.WriteLog(pEx);
                throw new Exception("Could not remove rooms from channel", pEx);
            }
        }

        /// <summary>
        /// GET THE WEB LIST FOR VENUE ROOMS
        /// </summary>
        public static List<SdlRoom> GetRoomsFromWeb(int pVenueID)
        {
            // Remains null when the download reports failure, which yields the empty list below.
            SdlRoom[] vRooms = null;
            try
            {
                byte[] vData = null;
                // A false result from DownloadRooms is not an error: the method returns an empty
                // list instead of throwing.
                if (SdlCache.PMS2WEB.DownloadRooms(pVenueID, out vData))
                {
                    using (MemoryStream vMemStr = new MemoryStream(vData))
                    {
                        // HubTypesBinder.Instance resolves the types named in the stream during
                        // deserialization, as in the other reads here.
                        BinaryFormatter vBnfm = new BinaryFormatter() { Binder = HubTypesBinder.Instance };
                        vRooms = (SdlRoom[])vBnfm.Deserialize(vMemStr);
                    }


                }


            }
            catch (Exception pEx)
            {
                Utils.WriteLog(pEx);
                throw new Exception("Could not Get Rooms from web", pEx);
            }
            // Never returns null, so callers can search the result directly.
            if (vRooms != null) return vRooms.ToList();
            return new List<SdlRoom>();

        }

        /// <summary>
        /// GET THE THE WEB LIST FOR VENUE ROOM TYPES
        /// </summary>
        public static List<SdlRoomType> GetRoomTypesFromWeb(int pVenueID, int pChannelID)
        {
            SdlRoomType[] vRooms = null;
            try
            {
                byte[] vData = null;
                // Downloaded with channel -1 to get venue-wide types; channel-specific values are
                // overlaid afterwards.
                if (SdlCache.PMS2WEB.DownloadChannelRoomTypes(pVenueID, -1, out vData))
                {
                    using (MemoryStream vMemStr = new MemoryStream(vData))
                    {
                        BinaryFormatter vBnfm = new BinaryFormatter() { Binder = HubTypesBinder.Instance };
                        vRooms = (SdlRoomType[])vBnfm.Deserialize(vMemStr);
                    }
                }

                // The overlay runs only for a positive channel ID and a non-empty list, through a
                // temporary instance with property -1 that can call GetChannelRoomTypes.
                if (vRooms != null && vRooms.Length > 0 && pChannelID > 0)
                {
                    Rooms rooms = new Rooms(pVenueID, pChannelID, -1);
                    List<SdlRoomType.ChannelRoomType> channelRoomTypeItems = rooms.GetChannelRoomTypes();

                    if (!SdlDB.ListIsNullOrEmpty(channelRoomTypeItems))
                    {
                        for (int i = 0; i < vRooms.Length; i++)
                        {
                            SdlRoomType roomType = vRooms[i];

                            // Each venue room type takes its channel values from the channel room
                            // type with the same ProductTypeID.
                            SdlRoomType.ChannelRoomType room = channelRoomTypeItems.Find(R => vRooms[i].ProductTypeID == R.ProductTypeID);
                            roomType.ChannelPropertyID = room.ChannelPropertyID;
                            roomType.MaxPax = room.MaxPax;
                            roomType.MaxPaxAdults = room.MaxPaxAdult;
                            roomType.MaxPaxChildren = room.MaxPaxChildren;
                            roomType.MaxPaxChild1 = room.MaxPaxChild1;
                            roomType.MaxPaxChild2 = room.MaxPaxChild2;
                            roomType.MaxPaxChild3 = room.MaxPaxChild3;
                            roomType.ChannelFullSync = room.ChannelFullSync;
                            roomType.OnlineRoomType = room.OnlineRoomType;
                            roomType.ChannelName = room.ChannelName;
                            // Bed setups are cut down to the matched property, and facilities to
                            // this channel and that property, so other properties' values are
                            // dropped.
                            roomType.BedSetups = roomType.BedSetups.Where(B => B.ChannelPropertyID == room.ChannelPropertyID).ToList();
                            roomType.Facilities = roomType.Facilities.Where(B => B.ChannelID == pChannelID && B.ChannelPropertyID == room.ChannelPropertyID).ToList();

                            vRooms[i] = roomType;
                        }
                    }
                }
            }
            catch (Exception pEx)
            {
                Utils.WriteLog(pEx);
                throw new Exception("Could not Get Room types from web", pEx);
            }

            if (vRooms != null) return vRooms.ToList();
            return new List<SdlRoomType>();
        }

        public static List<PolicySetup> GetChannelRoomRates(int pVenueID, int pChannelID, int pChannelPropertyID)
        {
            // Empty when the download fails or returns no entries.
            List<PolicySetup> response = new List<PolicySetup>();
            try
            {
                List<SdlRoomType.PolicySetup> vRooms = null;
                byte[] vData = null;
                if (SdlCache.PMS2WEB.GetChannelRoomRates(pVenueID, pChannelID, pChannelPropertyID, out vData))
                {
                    using (MemoryStream vMemStr = new MemoryStream(vData))
                    {
                        BinaryFormatter vBnfm = new BinaryFormatter() { Binder = HubTypesBinder.Instance };
                        vRooms = (List<SdlRoomType.PolicySetup>)vBnfm.Deserialize(vMemStr);
                    }

                    if (!SdlDB.ListIsNullOrEmpty(vRooms))
                    {
                        // Local cache so each missing type name is fetched from SdlCache once per
                        // call, however many entries share it.
                        List<SdhProductType> pTypes = new List<SdhProductType>();
                        for (int i = 0; i < vRooms.Count; i++)
                        {
                            PolicySetup policySetup = PolicySetup.Map(vRooms[i]);
                            // Entries with a ProductTypeID of zero or less are dropped.
                            if(policySetup.ProductTypeID > 0)
                            {
                                // A missing name is filled from the product type; if SdlCache has
                                // no such type the entry is skipped. Example: two entries of type
                                // 6 without names cost one GetProductType call.
                                if (string.IsNullOrEmpty(policySetup.ProductTypeName))
                                {
                                    SdhProductType pType = pTypes.Find(T => T.ProductTypeID == policySetup.ProductTypeID);
                                    if (pType == null)
                                    {
                                        pType = SdlCache.GetProductType(policySetup.ProductTypeID);
                                        if (pType == null) continue;

                                        pTypes.Add(pType);
                                    }

                                    policySetup.ProductTypeName = pType.Name;

                                }

                                response.Add(policySetup);
                            }
                         }
                    }
                }
            }
            catch (Exception pEx)
            {
                Utils.WriteLog(pEx);
                throw new Exception("Could not Get Room types from web", pEx);
            }           

            return response;
        }

        /// <summary>
        /// Converts the result of GetRoomTypesFromWeb with WebRoomType.Map, so the same channel
        /// overlay applies; returns an empty list when there are none.
        /// </summary>
        public static List<WebRoomType> GetWebRoomTypes(int pVenueID, int pChannelID)
        {
            List<SdlRoomType> vRooms = GetRoomTypesFromWeb(pVenueID, pChannelID).ToList();
            List<WebRoomType> vList = new List<WebRoomType>();

            if (!SdlCache.ListIsNullOrEmpty(vRooms))
            {
                for (int i = 0; i < vRooms.Count; i++)
                {
                    vList.Add(WebRoomType.Map(vRooms[i]));
                }
            }

            return vList;
        }

        /// <summary>
        /// There is no try/catch here, so serialization or service exceptions reach the caller
        /// unwrapped.
        /// </summary>
        public static bool UploadPolicySetups(List<PolicySetup> pPolicies, bool pToBookingCom, int pVenueID, int pChannelPropertyID, out string pMessage)
        {
            pMessage = string.Empty;

            //map to sdl struct
            List<SdlRoomType.PolicySetup> polices = new List<SdlRoomType.PolicySetup>();
            // A null or empty pPolicies still uploads a package whose RoomTypeRateSetup list is
            // empty.
            if (!SdlCache.ListIsNullOrEmpty(pPolicies))
            {
                for (int i = 0; i < pPolicies.Count; i++)
                    polices.Add(PolicySetup.Map(pPolicies[i]));
            }

            //construct the objects
            SdlDB.BDCUploadStruct policyPkg = new SdlDB.BDCUploadStruct()
            {
                VenueID = pVenueID,
                UploadInfoToBookingCom = pToBookingCom,
                RoomTypeRateSetup = polices
            };

            byte[] vData = null;
            using (MemoryStream vMemStr = new MemoryStream())
            {
                BinaryFormatter vBnfm = new BinaryFormatter();
                vBnfm.Serialize(vMemStr, policyPkg);
                vData = vMemStr.ToArray();
            }

            return SdlCache.PMS2WEB.UploadPolicySetups1(vData, pChannelPropertyID, out pMessage);
        }

        public static List<RoomTypeImageStruct> GetRoomTypeImages(int pVenueID, int pChannelID, int pChannelPropertyID, List<int> pRoomTypes)
        {
            List<RoomTypeImageStruct> vList = new List<RoomTypeImageStruct>();
            try
            {
                try
                {
                    byte[] vData = null;

                    // The requested room type IDs are sent serialized as the request body.
                    using (MemoryStream vMemStr = new MemoryStream())
                    {
                        BinaryFormatter vBnfm = new BinaryFormatter();
                        vBnfm.Serialize(vMemStr, pRoomTypes);
                        vData = vMemStr.ToArray();
                    }

                    List<ImageStruct> vImages = null;

                    byte[] rData;
                    if (SdlCache.PMS2WEB.LoadChannelRoomTypeImages(pVenueID, pChannelID, pChannelPropertyID, vData, out rData))
                    {
                        using (MemoryStream vMemStr = new MemoryStream(rData))
                        {
                            BinaryFormatter vBnfm = new BinaryFormatter() { Binder = HubTypesBinder.Instance };
                            vImages = (List<ImageStruct>)vBnfm.Deserialize(vMemStr);
                        }
                    }

                    if (!SdlDB.ListIsNullOrEmpty(vImages))
                    {
                        foreach (ImageStruct itm in vImages)
                        {
                            // TagID is treated as the product type ID; one entry is built per tag,
                            // and later images with the same tag are skipped here.
                            if (vList.Any(L => L.ProductTypeID == itm.TagID)) continue;
                            SdlUtils.SdlImage vImage1 = null, vImage2 = null, vImage3 = null, vImage4 = null;

                            // Collects the tag's images by field name; names other than Image1 to
                            // Image4 are ignored and the last duplicate wins. Example: tag 5 with
                            // Image1 and Image3 yields null Image2 and Image4.
                            foreach (ImageStruct img in vImages)
                            {
                                if (img.TagID == itm.TagID)
                                    switch (img.ImageFieldName)
                                    {
                                        case "Image1":
                                            vImage1 = SdlUtils.SdlImage.Map(img);
                                            break;

                                        case "Image2":
                                            vImage2 = SdlUtils.SdlImage.Map(img);
                                            break;

                                        case "Image3":
                                            vImage3 = SdlUtils.SdlImage.Map(img);
                                            break;

                                        case "Image4":
                                            vImage4 = SdlUtils.SdlImage.Map(img);
                                            break;
                                    }
                            }

                            vList.Add(new RoomTypeImageStruct { ProductTypeID = itm.TagID, Image1 = vImage1, Image2 = vImage2, Image3 = vImage3, Image4 = vImage4 });
                        }


                    }
                }
                catch { }

            }
            catch (Exception pEx)
            {
                Utils.WriteLog(pEx);
                throw new Exception("Could not load Room types images", pEx);
            }

            return vList;
        }

        /// <summary>
        /// load all room facilities 
        /// </summary>
        public static List<SdlRoomType.RoomTypeFacility> GetAllRoomTypeFacilities()
        {
            List<SdlRoomType.RoomTypeFacility> facilities = new List<SdlRoomType.RoomTypeFacility>();

            try
            {
                byte[] vData = null;

                if (SdlCache.PMS2WEB.GetAllRoomTypeFacilities(out vData))
                {
                    MemoryStream vMemStr = new MemoryStream(vData);
                    BinaryFormatter vBnfm = new BinaryFormatter() { Binder = HubTypesBinder.Instance };
                    facilities = (List<SdlRoomType.RoomTypeFacility>)vBnfm.Deserialize(vMemStr);
                    vMemStr.Close();

                    // Sorted by Description when non-empty; a failed download returns the empty
                    // list created above.
                    if (facilities != null && facilities.Count > 0)
                        facilities = facilities.OrderBy(F => F.Description).ToList<SdlRoomType.RoomTypeFacility>();
                }
            }
            catch (Exception pEx)
            {
                Utils.WriteLog(pEx);
                throw new Exception("Could not load Room types images", pEx);
            }

            return facilities;
        }

        public static InternetRoomTypeDetails GetInternetRoomTypeDetails(int pVenueID, int pProductTypeID)
        {
            // Returned as-is when the type is not on the web, so callers get an empty details
            // object rather than null.
            InternetRoomTypeDetails vDetails = new InternetRoomTypeDetails();
            SdlRoomType vRoomType = new SdlRoomType();

            try
            {
                // Channel -1 skips the channel overlay in GetRoomTypesFromWeb, so bed setups and
                // facilities are venue-wide.
                vRoomType = GetRoomTypesFromWeb(pVenueID, -1).FirstOrDefault(RT => RT.ProductTypeID == pProductTypeID);

                if (vRoomType != null)
                {
                    vDetails = new InternetRoomTypeDetails
                    {
                        ProductTypeID = vRoomType.ProductTypeID,
                        Name = vRoomType.ProductTypeName,
                        Description = vRoomType.ProductTypeDescription,
                        Smoking = vRoomType.Smoking,
                        FloorSize = vRoomType.FloorSize,
                        BookingComRoomTypeID = vRoomType.BookingComRoomTypeID,
                        BedSetups = vRoomType.BedSetups,
                        ChildPolicy = vRoomType.ChildPolicy,
                        Facilities = vRoomType.Facilities
                    };

                }
            }
            catch (Exception pEx)
            {
                Utils.WriteLog(pEx);
                throw new Exception("Could not load Room types images", pEx);
            }

            return vDetails;
        }

        /// <summary>
        /// True only on the AIRBNB_ID, 549 and BOOKING_COM_ID channels, when the first web room
        /// type of this type has a positive ChannelPropertyID other than mChannelPropertyID.
        /// Example: with 7 here, 9 gives true, 0 or 7 false.
        /// </summary>
        private bool isRoomOnOtherProperty(int pProdTypeID)
        {
            if (!(mVenueChannelInfo.mChannel.ChannelID == Bookings_Manager.AIRBNB_ID || mVenueChannelInfo.mChannel.ChannelID == 549 || mVenueChannelInfo.mChannel.ChannelID == Bookings_Manager.BOOKING_COM_ID)) return false;

            // With no web room types loaded, no room counts as held by another property.
            if (mWebRoomTypes != null)
            {
                foreach (SdlRoomType vType in mWebRoomTypes)
                {
                    if (vType.ProductTypeID == pProdTypeID)
                        return vType.ChannelPropertyID > 0 && vType.ChannelPropertyID != mChannelPropertyID;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns null, not an empty list, when the service reports failure.
        /// </summary>
        private List<int> getRoomsLinkedToChannelProductIds()
        {
            List<int> vList = null;
            try
            {
                byte[] vData = null;
                if (SdlCache.PMS2WEB.GetWebRoomProductIdsLinkedToChannel(mVenueID, mChannelID, out vData))
                {
                    using (MemoryStream vMemStr = new MemoryStream(vData))
                    {
                        BinaryFormatter vBnfm = new BinaryFormatter() { Binder = HubTypesBinder.Instance };
                        vList = (List<int>)vBnfm.Deserialize(vMemStr);
                    }


                }


            }
            catch (Exception pEx)
            {
                Utils.WriteLog(pEx);
                throw new Exception("Could not Get Rooms Linked To Channel ProductIds", pEx);
            }

            return vList;
        }

        /// <summary>
        /// Returns null when the download fails; GetVenueChannelRooms handles both null and empty
        /// lists.
        /// </summary>
        public List<SdlRoom.ChannelRooms> GetChannelRoomsLinkedToChannel()
        {
            List<SdlRoom.ChannelRooms> channelRooms = null;
            try
            {
                byte[] vData = null;
                if (SdlCache.PMS2WEB.GetChannelRoomsLinkedToChannel(mVenueID, mChannelID, out vData))
                {
                    using (MemoryStream vMemStr = new MemoryStream(vData))
                    {
                        BinaryFormatter vBnfm = new BinaryFormatter() { Binder = HubTypesBinder.Instance };
                        channelRooms = (List<SdlRoom.ChannelRooms>)vBnfm.Deserialize(vMemStr);
                    }

                }

            }
            catch (Exception pEx)
            {
                Utils.WriteLog(pEx);
                throw new Exception("Could not Get Rooms Linked To Channel ProductIds", pEx);
            }

            return channelRooms;
        }

        /// <summary>
        /// Returns null when the download fails; GetRoomTypesFromWeb then skips the channel
        /// overlay.
        /// </summary>
        public List<SdlRoomType.ChannelRoomType> GetChannelRoomTypes()
        {
            List<SdlRoomType.ChannelRoomType> channelRoomTypes = null;
            try
            {
                byte[] vData = null;
                if (SdlCache.PMS2WEB.GetChannelRoomTypes(mVenueID, mChannelID, out vData))
                {
                    using (MemoryStream vMemStr = new MemoryStream(vData))
                    {
                        BinaryFormatter vBnfm = new BinaryFormatter() { Binder = HubTypesBinder.Instance };
                        channelRoomTypes = (List<SdlRoomType.ChannelRoomType>)vBnfm.Deserialize(vMemStr);
                    }

                }

            }
            catch (Exception pEx)
            {
                Utils.WriteLog(pEx);
                throw new Exception("Could not Get Channel RoomTypes", pEx);
            }

            return channelRoomTypes;
        }

        /// <summary>
        /// Builds the room type from cached product type data and this instance's property; with
        /// pUpdate it copies the remote IDs and names from mWebRoomTypes, which must already be
        /// loaded.
        /// </summary>
        private ResponseStruct uploadRoomType(bool pUpdate, int pProductTypeID)
        {
            ResponseStruct vResponse = new ResponseStruct { Result = true };
            SdlRoomType vSdlRoomType = new SdlRoomType();
            vSdlRoomType.VenueID = mVenueID;
            vSdlRoomType.ProductTypeID = pProductTypeID;
            vSdlRoomType.ProductTypeName = SdhProductTypes.getName(pProductTypeID);
            vSdlRoomType.MaxPax = SdlCache.GetMaxPax(pProductTypeID);
            vSdlRoomType.ChannelPropertyID = mChannelPropertyID;

            if (pUpdate)
            {
                SdlRoomType RoomType = mWebRoomTypes.FirstOrDefault(R => R.ProductTypeID == pProductTypeID);
                // -1 when no web room type matches; the dorm flag falls back to false the same
                // way.
                vSdlRoomType.RoomTypeID = RoomType != null && RoomType.ProductTypeID > 0 ? RoomType.RoomTypeID : -1;
                vSdlRoomType.IsDorm = RoomType != null && RoomType.ProductTypeID > 0 ? RoomType.IsDorm : false;
                vSdlRoomType.BookingComName = RoomType.BookingComName;
                vSdlRoomType.AirBNBCategory = RoomType.AirBNBCategory;
                vSdlRoomType.AirBNBName = RoomType.AirBNBName;
            }


            // A product type ID of zero or less sends nothing and still returns Result true.
            if (vSdlRoomType.ProductTypeID > 0)
            {
                byte[] vData;

                using (MemoryStream vMemStr = new MemoryStream())
                {
                    BinaryFormatter vBnfm = new BinaryFormatter();
                    vBnfm.Serialize(vMemStr, vSdlRoomType);
                    vData = vMemStr.ToArray();
                }

                // Only failure changes the response, and its message names the room type.
                if (!SdlCache.PMS2WEB.UploadRoomTypeInfoFromChannel1(vData, mChannelID, mChannelPropertyID))
                {
                    vResponse = new ResponseStruct
                    {
                        Result = false,
                        MessageText = "Could not upload room type, Failed while uploading room type - " + vSdlRoomType.ProductTypeName + ", please try again !"
                    };
                }


            }

            return vResponse;
        }
    }
}
