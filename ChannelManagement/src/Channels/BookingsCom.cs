/*
 * Wraps the SdlCache.PMS2WEB service calls for the BOOKING_COM_ID and AIRBNB_ID channels. These
 * cover promotions, opportunities, discounts, room-type descriptions and expectations, policies,
 * room types, images and cancellations. Reads follow one pattern: the service returns a bool and a
 * byte array, the bytes are BinaryFormatter-deserialized into SPMS2CRS types, and each item is
 * turned into a local type through its static Map. Writes run the other way: local objects are
 * mapped to SPMS2CRS types, serialized into a MemoryStream and sent as bytes. The service readers
 * and senders catch and log exceptions and return an empty result or false, while the room-type,
 * image and gallery methods rethrow them wrapped. UploadRoomTypes runs before the facilities and
 * bed-setup uploads, and each room type's RoomCount decides whether it is saved or removed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Linq;
using SBase;
using ChannelManagement.Classes;
using static ChannelManagement.ChannelManagementStructs;
using SdlUtils.Structs;

using static SPMS2CRS.SdlDB;
using SdlUtils;
using SdlUtils.Enums;
using PropertyInfoStruct = SPMS2CRS.SdlDB.PropertyInfoStruct;

namespace ChannelManagement.Channels
{
    /// <summary>
    /// Holds no state of its own; everything shared lives in SdlCache (the service proxy, users,
    /// product types, rate names, payment types) and in the ChannelProperty and Rooms helpers.
    /// </summary>
    public class BookingsCom
    {
        /// <summary>
        /// Fetches the hotel record for pHotelCode and deserializes it into a PropertyInfoStruct.
        /// When the service reports failure, the caller gets a freshly constructed
        /// PropertyInfoStruct and pMessage carries the service's text. When deserialization throws,
        /// the error is only logged, so pMessage keeps whatever the service set and the new struct
        /// is returned.
        /// </summary>
        public static PropertyInfoStruct PullHotel(int pVenueID, int pChannelPropertyID, string pHotelCode, out string pMessage)
        {
            PropertyInfoStruct tResponse = new PropertyInfoStruct();
            // An out parameter must be assigned on every path, and the catch path returns without
            // touching it.
            pMessage = string.Empty;
            try
            {
                byte[] hotelInformation;

                // The byte array is only read on a true result; on false the method returns the
                // default struct straight away.
                if (SdlCache.PMS2WEB.PullBookingComHotel(pVenueID, pHotelCode, out hotelInformation, out pMessage))
                {
                    using (MemoryStream hotelInformationStream = new MemoryStream(hotelInformation))
                    {
                        // Type names in the stream are resolved through HubTypesBinder.Instance;
                        // every deserializing method in this class sets this same binder, while
                        // the serializing ones do not.
                        BinaryFormatter hotelInformationResponse = new BinaryFormatter() { Binder = HubTypesBinder.Instance };
                        tResponse = (PropertyInfoStruct)hotelInformationResponse.Deserialize(hotelInformationStream);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
            }

            return tResponse;
        }

        /// <summary>
        /// Downloads the promotions for one channel property and maps each SPMS2CRS.BDCPromotion to
        /// the local BDCPromotion. The result is never null: a failed call, an empty payload or an
        /// exception all yield an empty list. An exception part-way through mapping leaves the
        /// items already mapped in the returned list. The opportunity, description, expectation,
        /// discount and cancel-reason readers below repeat this shape.
        /// </summary>
        public static List<BDCPromotion> GetBDCPromotions(int pVenueID, int pChannelPropertyID)
        {
            List<BDCPromotion> tBDCPromotions = new List<BDCPromotion>();
            try
            {
                byte[] tBDCCommissions;
                // A false result skips straight to returning the empty list; this call passes no
                // message back.
                if (SdlCache.PMS2WEB.GetBDCPromotions1(pVenueID, pChannelPropertyID, out tBDCCommissions))
                {
                    List<SPMS2CRS.BDCPromotion> tPromotions = null;

                    using (MemoryStream tBRStream = new MemoryStream(tBDCCommissions))
                    {
                        BinaryFormatter tBRResponse = new BinaryFormatter() { Binder = HubTypesBinder.Instance };
                        tPromotions = (List<SPMS2CRS.BDCPromotion>)tBRResponse.Deserialize(tBRStream);
                    }

                    if (!SdlCache.ListIsNullOrEmpty(tPromotions))
                    {
                        for(int i=0; i< tPromotions.Count; i++)
                        {
                            tBDCPromotions.Add(BDCPromotion.Map(tPromotions[i]));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
            }
            return tBDCPromotions;
        }

        /// <summary>
        /// Maps every local promotion to SPMS2CRS.BDCPromotion, serializes the whole list as one
        /// payload and sends it in a single UploadBDCPromotions call. When ListIsNullOrEmpty
        /// reports the input empty, an empty list is still serialized and sent. Returns the
        /// service's result and message; on an exception pMessage becomes the exception text and
        /// the result is false.
        /// </summary>
        public static bool UploadBDCPromotions(List<BDCPromotion> pBDCPromotions, out string pMessage)
        {
            pMessage = string.Empty;
            try
            {
                List<SPMS2CRS.BDCPromotion> tStructPromotions = new List<SPMS2CRS.BDCPromotion>();
                if (!SdlCache.ListIsNullOrEmpty(pBDCPromotions))
                {
                    for (int i = 0; i < pBDCPromotions.Count; i++)
                    {
                        tStructPromotions.Add(BDCPromotion.Map(pBDCPromotions[i]));
                    }
                }
                byte[] tStructedPromotions = null;

                using (MemoryStream ms = new MemoryStream())
                {
                    BinaryFormatter tBRResponse = new BinaryFormatter();
                    tBRResponse.Serialize(ms, tStructPromotions);
                    tStructedPromotions = ms.ToArray();
                }

                // The bool and message come straight from the service; nothing is checked locally
                // after sending.
                return SdlCache.PMS2WEB.UploadBDCPromotions(tStructedPromotions, out pMessage);
            }
            catch (Exception ex)
            {
                pMessage = ex.Message;
                Utils.WriteLog(ex, Utils.LogType.Error);
            }
            return false;
        }

        /// <summary>
        /// Downloads the opportunities for one channel property and maps each to the local
        /// BDCOpportunity, returning an empty list on failure or exception.
        /// </summary>
        public static List<BDCOpportunity> GetBDCOpportunities(int pVenueID, int pChannelPropertyID)
        {
            List<BDCOpportunity> tBDCOpportunities = new List<BDCOpportunity>();
            try
            {
                byte[] tBDCPromotions;
                if (SdlCache.PMS2WEB.GetBDCOpportunities1(pVenueID, pChannelPropertyID, out tBDCPromotions))
                {
                    List<SPMS2CRS.BDCOpportunity> tOpportunities = null;

                    using (MemoryStream tBRStream = new MemoryStream(tBDCPromotions))
                    {
                        BinaryFormatter tBRResponse = new BinaryFormatter() { Binder = HubTypesBinder.Instance };
                        tOpportunities = (List<SPMS2CRS.BDCOpportunity>)tBRResponse.Deserialize(tBRStream);
                    }

                    if (!SdlCache.ListIsNullOrEmpty(tOpportunities))
                    {
                        for (int i = 0; i < tOpportunities.Count; i++)
                        {
                            tBDCOpportunities.Add(BDCOpportunity.Map(tOpportunities[i]));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
            }
            return tBDCOpportunities;
        }

        /// <summary>
        /// Reads the descriptions of one product type on one channel. Unlike the promotion readers,
        /// it forwards the service's message through pMessage, which the service fills whether or
        /// not it succeeds. An exception is only logged, leaving pMessage at its last value.
        /// </summary>
        public static List<RoomTypeDescription> GetRoomTypeDescriptions(int pVenueID, int pChannelID, int pProductTypeID, out string pMessage)
        {
            pMessage = string.Empty;

            List<RoomTypeDescription> TDescriptions = new List<RoomTypeDescription>();

            try
            {
                byte[] tBRDescriptions;

                if (SdlCache.PMS2WEB.GetRoomTypeDescriptions(pVenueID, pChannelID, pProductTypeID, out pMessage, out tBRDescriptions))
                {
                    List<SPMS2CRS.RoomTypeDescription> tDescriptions = null;

                    using (MemoryStream tBRStream = new MemoryStream(tBRDescriptions))
                    {
                        BinaryFormatter tBRResponse = new BinaryFormatter() { Binder = HubTypesBinder.Instance };
                        tDescriptions = (List<SPMS2CRS.RoomTypeDescription>)tBRResponse.Deserialize(tBRStream);
                    }

                    if (!SdlCache.ListIsNullOrEmpty(tDescriptions))
                    {
                        for (int i = 0; i < tDescriptions.Count; i++)
                        {
                            TDescriptions.Add(RoomTypeDescription.Map(tDescriptions[i]));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
            }
            return TDescriptions;
        }

        /// <summary>
        /// Same reader shape as GetRoomTypeDescriptions, additionally narrowed to one channel
        /// property; pMessage comes from the service.
        /// </summary>
        public static List<RoomTypeExpectation> GetRoomTypeExpectations(int pVenueID, int pChannelID, int pChannelPropertyID, int pProductTypeID, out string pMessage)
        {
            pMessage = string.Empty;

            List<RoomTypeExpectation> TExpectations = new List<RoomTypeExpectation>();

            try
            {
                byte[] tBRExpectations;

                if (SdlCache.PMS2WEB.GetRoomTypeExpectations(pVenueID, pChannelID, pChannelPropertyID, pProductTypeID, out pMessage, out tBRExpectations))
                {
                    List<SPMS2CRS.RoomTypeExpectation> tExpectations = null;

                    using (MemoryStream tBRStream = new MemoryStream(tBRExpectations))
                    {
                        BinaryFormatter tBRResponse = new BinaryFormatter() { Binder = HubTypesBinder.Instance };
                        tExpectations = (List<SPMS2CRS.RoomTypeExpectation>)tBRResponse.Deserialize(tBRStream);
                    }

                    if (!SdlCache.ListIsNullOrEmpty(tExpectations))
                    {
                        for (int i = 0; i < tExpectations.Count; i++)
                        {
                            TExpectations.Add(RoomTypeExpectation.Map(tExpectations[i]));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
            }
            return TExpectations;
        }

        /// <summary>
        /// Downloads the discounts for one channel property and maps each to the local
        /// ChannelDiscount; failure or exception gives an empty list, with pMessage from the
        /// service when it answered.
        /// </summary>
        public static List<ChannelDiscount> GetChannelDiscounts(int pVenueID, int pChannelID, int pChannelPropertyID, out string pMessage)
        {
            pMessage = string.Empty;
            List<ChannelDiscount> Discounts = new List<ChannelDiscount>();

            try
            {
                byte[] tRBDiscounts;

                if (SdlCache.PMS2WEB.GetChannelDiscounts(pVenueID, pChannelID, pChannelPropertyID, out pMessage, out tRBDiscounts))
                {
                    List<SPMS2CRS.ChannelDiscount> tDiscounts = null;

                    using (MemoryStream tBRStream = new MemoryStream(tRBDiscounts))
                    {
                        BinaryFormatter tBRResponse = new BinaryFormatter() { Binder = HubTypesBinder.Instance };
                        tDiscounts = (List<SPMS2CRS.ChannelDiscount>)tBRResponse.Deserialize(tBRStream);
                    }

                    if (!SdlCache.ListIsNullOrEmpty(tDiscounts))
                    {
                        for (int i = 0; i < tDiscounts.Count; i++)
                        {
                            Discounts.Add(ChannelDiscount.Map(tDiscounts[i]));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
            }

            return Discounts;
        }

        /// <summary>
        /// Sends one opportunity serialized on its own rather than inside a list, so the payload
        /// root is a single SPMS2CRS.BDCOpportunity.
        /// </summary>
        public static bool UploadOpportunity(BDCOpportunity pBDCOpportunity, out string pMessage)
        {
            pMessage = string.Empty;
            try
            {
                // Mapping happens inside the try, so a failing Map comes back as false with the
                // exception text in pMessage.
                SPMS2CRS.BDCOpportunity tStructOpportunity = BDCOpportunity.Map(pBDCOpportunity);

                byte[] tStructedOpportunity = null;

                using (MemoryStream ms = new MemoryStream())
                {
                    BinaryFormatter tBRResponse = new BinaryFormatter();
                    tBRResponse.Serialize(ms, tStructOpportunity);
                    tStructedOpportunity = ms.ToArray();
                }

                return SdlCache.PMS2WEB.UploadOpportunity(tStructedOpportunity, out pMessage);
            }
            catch (Exception ex)
            {
                pMessage = ex.Message;
                Utils.WriteLog(ex, Utils.LogType.Error);
            }
            return false;
        }

        /// <summary>
        /// Serializes all discounts as one list and sends them together with the property, venue
        /// and channel IDs. pDiscounts.Count is read with no null guard, so a null list raises
        /// inside the try and comes back as false with the exception text in pMessage. An empty
        /// list sends an empty payload.
        /// </summary>
        public static bool UploadChannelDiscounts(List<ChannelDiscount> pDiscounts, int pChannelPropertyID, int pVenueID, int pChannelID, out string pMessage)
        {
            pMessage = string.Empty;
            try
            {
                List<SPMS2CRS.ChannelDiscount> tStructDiscounts = new List<SPMS2CRS.ChannelDiscount>();

                for (int i = 0; i < pDiscounts.Count; i++)
                {
                    tStructDiscounts.Add(ChannelDiscount.Map(pDiscounts[i]));
                }

                byte[] tStructedDiscounts = null;

                using (MemoryStream ms = new MemoryStream())
                {
                    BinaryFormatter tBRResponse = new BinaryFormatter();
                    tBRResponse.Serialize(ms, tStructDiscounts);
                    tStructedDiscounts = ms.ToArray();
                }

                return SdlCache.PMS2WEB.UploadChannelDiscounts(tStructedDiscounts, pChannelPropertyID, pVenueID, pChannelID, out pMessage);
            }
            catch (Exception ex)
            {
                pMessage = ex.Message;
                Utils.WriteLog(ex, Utils.LogType.Error);
            }
            return false;
        }

        /// <summary>
        /// Serializes all descriptions as one list and sends them. The parameter order here (venue,
        /// product type, channel) differs from GetRoomTypeDescriptions (venue, channel, product
        /// type); the service call takes this method's order.
        /// </summary>
        public static bool UploadRoomTypeDescriptions(List<RoomTypeDescription> pDescriptions, int pVenueID, int pProductTypeID, int pChannelID, out string pMessage)
        {
            pMessage = string.Empty;
            try
            {
                List<SPMS2CRS.RoomTypeDescription> tStructDescriptions = new List<SPMS2CRS.RoomTypeDescription>();

                if (!SdlCache.ListIsNullOrEmpty(pDescriptions))
                {
                    for (int i = 0; i < pDescriptions.Count; i++)
                    {
                        tStructDescriptions.Add(RoomTypeDescription.Map(pDescriptions[i]));
                    }
                }
                byte[] tStructedDescriptions = null;

                using (MemoryStream ms = new MemoryStream())
                {
                    BinaryFormatter tBRResponse = new BinaryFormatter();
                    tBRResponse.Serialize(ms, tStructDescriptions);
                    tStructedDescriptions = ms.ToArray();
                }

                return SdlCache.PMS2WEB.UploadRoomTypeDescriptions(tStructedDescriptions, pVenueID, pProductTypeID, pChannelID, out pMessage);
            }
            catch (Exception ex)
            {
                pMessage = ex.Message;
                Utils.WriteLog(ex, Utils.LogType.Error);
            }
            return false;
        }

        /// <summary>
        /// Serializes all expectations as one list and sends them; pChannelProperty is a channel
        /// property ID. The service call receives the IDs in the same order as this method's
        /// parameters.
        /// </summary>
        public static bool UploadRoomTypeExpectations(List<RoomTypeExpectation> pExpectations, int pVenueID, int pChannelProperty, int pProductTypeID, int pChannelID, out string pMessage)
        {
            pMessage = string.Empty;
            try
            {
                List<SPMS2CRS.RoomTypeExpectation> tStructExpectations = new List<SPMS2CRS.RoomTypeExpectation>();

                if (!SdlCache.ListIsNullOrEmpty(pExpectations))
                {
                    for (int i = 0; i < pExpectations.Count; i++)
                    {
                        tStructExpectations.Add(RoomTypeExpectation.Map(pExpectations[i]));
                    }
                }

                byte[] tStructedExpectations = null;

                using (MemoryStream ms = new MemoryStream())
                {
                    BinaryFormatter tBRResponse = new BinaryFormatter();
                    tBRResponse.Serialize(ms, tStructExpectations);
                    tStructedExpectations = ms.ToArray();
                }

                return SdlCache.PMS2WEB.UploadRoomTypeExpectations(tStructedExpectations, pVenueID, pChannelProperty, pProductTypeID, pChannelID, out pMessage);
            }
            catch (Exception ex)
            {
                pMessage = ex.Message;
                Utils.WriteLog(ex, Utils.LogType.Error);
            }
            return false;
        }

        /// <summary>
        /// Returns the service's answer directly; an exception is logged and read as not
        /// authorised.
        /// </summary>
        public static bool GetCAPIAuthorised(int pVenueID, int pChannelID, int pChannelPropertyID)
        {
            try
            {
                return SdlCache.PMS2WEB.GetCAPIAuthorised(pVenueID, pChannelID, pChannelPropertyID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
            }
            return false;
        }

        /// <summary>
        /// Returns the property's hotel code from the service. tHotelCode starts as string.Empty,
        /// which is what the caller gets if the call throws before assigning it.
        /// </summary>
        public static string GetHotelCode(int pChannelPropertyID)
        {
            string tHotelCode = string.Empty;
            try
            {
                SdlCache.PMS2WEB.GetHotelCode1(pChannelPropertyID, out tHotelCode);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
            }
            return tHotelCode;
        }

        /// <summary>
        /// Builds one BDCUploadStruct from the channel property, the interface user's names and the
        /// names of the selectable payment types, then serializes it and sends it through
        /// UploadBookingComRoomTypeInfoNew. checkMinREQD runs first only for the BOOKING_COM_ID
        /// channel, and a failed check returns false with its combined message. For any other
        /// channel the check is skipped and the names come from a newly constructed SdlUser.
        /// </summary>
        public static bool UploadChannelRoomTypeInfo(Classes.ChannelProperty pChannelProperty, int pInterfaceUserID, out string pMessage)
        {
            pMessage = string.Empty;
            try
            {
                // Starts as a new SdlUser so the Firstname and Lastname reads below do not hit
                // null when the check is skipped; on the BOOKING_COM_ID path checkMinREQD replaces
                // it.
                SdlUser tInterfaceUser = new SdlUser();
                if (pChannelProperty.ChannelID == Bookings_Manager.BOOKING_COM_ID)
                {

                    // checkMinREQD only returns true with a loaded user, because a missing user
                    // always adds a message, so the null test adds a second guard on the same
                    // condition.
                    if (!checkMinREQD(pChannelProperty, pInterfaceUserID, out tInterfaceUser, out pMessage) || tInterfaceUser == null)
                    {
                        return false;
                    }

                }
                List<SdlPaymentType> tPaymentTypes = SdlCache.PaymentTypes;
                List<string> tVisiblePaymentTypes = new List<string>();

                // Only payment types that are both active and flagged DispSelection are sent, by
                // name. For example, of Cash (active, shown), Card (active, hidden) and Voucher
                // (inactive), only "Cash" goes into PaymentTypes.
                foreach (SdlPaymentType PT in tPaymentTypes)
                {
                    if (PT.IsActive && PT.DispSelection)
                    {
                        tVisiblePaymentTypes.Add(PT.Name);
                    }
                }

                // The local property is converted through Classes.ChannelProperty.Map into the
                // SPMS2CRS shape carried by the upload struct.
                SPMS2CRS.SdlDB.BDCUploadStruct tBookingsCom =  new BDCUploadStruct
                {
                    VenueID = pChannelProperty.VenueID,
                    GeneralFirstname = tInterfaceUser.Firstname,
                    GeneralLastname = tInterfaceUser.Lastname,
                    PaymentTypes = tVisiblePaymentTypes,
                    ChannelProperty = Classes.ChannelProperty.Map(pChannelProperty)
                };

                byte[] tBDCUpload = null;

                using (MemoryStream ms = new MemoryStream())
                {
                    BinaryFormatter tBRResponse = new BinaryFormatter();
                    tBRResponse.Serialize(ms, tBookingsCom);
                    tBDCUpload = ms.ToArray();
                }

                return SdlCache.PMS2WEB.UploadBookingComRoomTypeInfoNew(tBDCUpload, out pMessage);
            }
            catch (Exception ex)
            {
                pMessage = ex.Message;
                Utils.WriteLog(ex, Utils.LogType.Error);
            }
            return false;
        }

        /// <summary>
        /// Validates what the channel upload needs: an interface user ID above zero that resolves
        /// to a user with first and last names, and a property name. Each problem appends one line
        /// to pMessage, with tAnyMissing deciding whether a newline goes first. The result is true
        /// only when pMessage stays empty. For example, ID 0 with an empty PropertyName gives
        /// "Interface user not Specified\nProperty name not Specified\n\nPlease update these
        /// details and try again" and false.
        /// </summary>
        static bool checkMinREQD(Classes.ChannelProperty pChannelProperty, int pInterfaceUserID, out SdlUser pInterfaceUser, out string pMessage)
        {
            // pInterfaceUser stays null unless the user is found, including when the ID is zero or
            // negative.
            pInterfaceUser = null;
            pMessage = string.Empty;
            bool tAnyMissing = false;

            if (pInterfaceUserID <= 0)
            {
                if (tAnyMissing) pMessage += "\n";
                pMessage += "Interface user not Specified";
                tAnyMissing = true;
            }
            else
            {
                pInterfaceUser = SdlCache.GetUserFromUserID(pInterfaceUserID);
                // A cache miss triggers one reload of SdlCache.Users through SdlUsers.LoadAll
                // before giving up, so a user added since the cache was filled is still found;
                // this replaces the whole cached user list.
                if (pInterfaceUser == null)
                {
                    SdlCache.Users = SdlUsers.LoadAll("");
                    pInterfaceUser = SdlCache.GetUserFromUserID(pInterfaceUserID);
                    if (pInterfaceUser == null)
                    {
                        if (tAnyMissing) pMessage += "\n";
                        pMessage += "Interface user not found";
                        tAnyMissing = true;
                    }
                }

                // Name checks run only for a resolved user; a missing user is reported once and
                // its names are not checked.
                if(pInterfaceUser != null)
                {
                    if (string.IsNullOrEmpty(pInterfaceUser.Firstname))
                    {
                        if (tAnyMissing) pMessage += "\n";
                        pMessage += "Interface user first name not Specified";
                        tAnyMissing = true;
                    }

                    if (string.IsNullOrEmpty(pInterfaceUser.Lastname))
                    {
                        if (tAnyMissing) pMessage += "\n";
                        pMessage += "Interface user last name not Specified";
                        tAnyMissing = true;
                    }
                }
                
            }

            // The property name is checked independently of the user checks, so its line can
            // follow any of them.
            if (string.IsNullOrEmpty(pChannelProperty.PropertyName))
            {
                if (tAnyMissing) pMessage += "\n";
                pMessage += "Property name not Specified";
                tAnyMissing = true;
            }

            // The closing instruction is added once after all problem lines, separated by a blank
            // line.
            if (!string.IsNullOrEmpty(pMessage))
                pMessage += "\n\nPlease update these details and try again";

            return string.IsNullOrEmpty(pMessage);
        }

        /// <summary>
        /// Passes only the property ID to the service; pMessage carries the service's text or the
        /// exception message.
        /// </summary>
        public static bool UploadBookingComRateInfo(int pChannelPropertyID, out string pMessage)
        {
            pMessage = string.Empty;
            try
            {
                return SdlCache.PMS2WEB.UploadBookingComRateInfo1(pChannelPropertyID, out pMessage);
            }
            catch (Exception ex)
            {
                pMessage = ex.Message;
                Utils.WriteLog(ex, Utils.LogType.Error);
            }
            return false;
        }

        /// <summary>
        /// Counterpart of UploadBookingComRateInfo that also tells the service which channel; the
        /// result and message come straight from the service.
        /// </summary>
        public static bool UploadChannelRateInfo(int pChannelID, int pChannelPropertyID, out string pMessage)
        {
            pMessage = string.Empty;
            try
            {
                return SdlCache.PMS2WEB.UploadChannelRateInfo(pChannelID, pChannelPropertyID, out pMessage);
            }
            catch (Exception ex)
            {
                pMessage = ex.Message;
                Utils.WriteLog(ex, Utils.LogType.Error);
            }
            return false;
        }

        /// <summary>
        /// pCheckType is forwarded as-is to CheckBookingComVenueStatus2; this method does not
        /// validate it.
        /// </summary>
        public static bool CheckBookingComVenueStatus(int pChannelPropertyID, string pCheckType, out string pMessage)
        {
            pMessage = string.Empty;
            try
            {
                return SdlCache.PMS2WEB.CheckBookingComVenueStatus2(pChannelPropertyID, pCheckType, out pMessage);
            }
            catch (Exception ex)
            {
                pMessage = ex.Message;
                Utils.WriteLog(ex, Utils.LogType.Error);
            }
            return false;
        }

        /// <summary>
        /// Forwards venue, property and channel IDs to the service; an exception gives false with
        /// its text in pMessage.
        /// </summary>
        public static bool OpenChannelRooms(int pVenueID, int pChannelPropertyID, int pChannelID, out string pMessage)
        {
            pMessage = string.Empty;
            try
            {
                return SdlCache.PMS2WEB.OpenChannelRooms(pVenueID, pChannelPropertyID, pChannelID, out pMessage);

            }
            catch (Exception ex)
            {
                pMessage = ex.Message;
                Utils.WriteLog(ex, Utils.LogType.Error);
            }
            return false;
        }

        /// <summary>
        /// Runs a two-step upload. UploadRoomTypes first saves every room type, or removes those
        /// with RoomCount 0. Only if that succeeds is the service's UploadChannelRoomTypeFacilities
        /// called for the property. A failed first step returns its own ResponseStruct unchanged;
        /// on success the response carries the service's bool and message with ID at its default.
        /// </summary>
        public static ResponseStruct UploadChannelRoomTypeFacilities(List<BookingComRoomTypeDetails> pRoomTypes, int pVenueID, int pChannelPropertyID, int pChannelID)
        {
            string tMessage = string.Empty;
            try
            {
                // UploadRoomTypes has no catch of its own, so its exceptions land in this method's
                // catch.
                ResponseStruct tResult = UploadRoomTypes(pRoomTypes, pVenueID, pChannelPropertyID, pChannelID);

                if (!tResult.Result)
                {
                    return tResult;
                }
                bool tBookingComResult = SdlCache.PMS2WEB.UploadChannelRoomTypeFacilities(pVenueID, pChannelPropertyID, pChannelID, out tMessage);

                return new ResponseStruct { Result = tBookingComResult, MessageText = tMessage };
            }
            catch (Exception ex)
            {
                tMessage = ex.Message;
                Utils.WriteLog(ex, Utils.LogType.Error);
            }
            // Only reached after an exception. With tMessage "Timeout" the text reads "Could not
            // upload room type facilities,\r\nTimeout,\r\n please try again !"; an empty message
            // drops the middle part.
            return new ResponseStruct
            {
                ID = -1, Result = false, MessageText = "Could not upload room type facilities,\r\n" + (string.IsNullOrEmpty(tMessage) ? "" : tMessage + ",\r\n") + " please try again !", CaptionText = "",
            };
        }

        /// <summary>
        /// Same two-step sequence as UploadChannelRoomTypeFacilities, ending with the service's
        /// bed-setup upload; calling both methods runs UploadRoomTypes once for each.
        /// </summary>
        public static ResponseStruct UploadChannelBedSetups(List<BookingComRoomTypeDetails> pRoomTypes, int pVenueID, int pChannelPropertyID, int pChannelID)
        {
            string tMessage = string.Empty;
            try
            {
                ResponseStruct tResult = UploadRoomTypes(pRoomTypes, pVenueID, pChannelPropertyID, pChannelID);

                if (!tResult.Result)
                {
                    return tResult;
                }

                bool tBookingComResult = SdlCache.PMS2WEB.UploadChannelBedSetups(pVenueID, pChannelPropertyID, pChannelID, out tMessage);

                return new ResponseStruct { Result = tBookingComResult, MessageText = tMessage };
            }
            catch (Exception ex)
            {
                tMessage = ex.Message;
                Utils.WriteLog(ex, Utils.LogType.Error);
            }
            return new ResponseStruct
            { ID = -1, Result = false, MessageText = "Could not upload room type bed setups,\r\n" + (string.IsNullOrEmpty(tMessage) ? "" : tMessage + ",\r\n") + " please try again !", CaptionText = ""
            };
        }

        /// <summary>
        /// Downloads the venue's channel properties for one channel. Unlike the list readers, the
        /// payload is an SPMS2CRS.ChannelProperty array, so it is null- and length-checked
        /// directly; failure or exception gives an empty list.
        /// </summary>
        public static List<Classes.ChannelProperty> GetChannelProperties(int pVenueID, int pChannelID)
        {
            List<Classes.ChannelProperty> tProperties = new List<Classes.ChannelProperty>();
            try
            {
                byte[] tBRProperties = null;
                if (SdlCache.PMS2WEB.DownloadChannelPropertyInfo(pVenueID, pChannelID, out tBRProperties))
                {
                    SPMS2CRS.ChannelProperty[] tBOProperties = null;

                    using (MemoryStream tBRStream = new MemoryStream(tBRProperties))
                    {
                        BinaryFormatter tBRResponse = new BinaryFormatter() { Binder = HubTypesBinder.Instance };
                        tBOProperties = (SPMS2CRS.ChannelProperty[])tBRResponse.Deserialize(tBRStream);
                    }

                    if (tBOProperties != null && tBOProperties.Length > 0)
                    {
                        for (int i = 0; i < tBOProperties.Length; i++)
                        {
                            tProperties.Add(Classes.ChannelProperty.Map(tBOProperties[i]));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
            }
            return tProperties;
        }

        /// <summary>
        /// Downloads policy setups for the property and returns them as WebRoomType.PolicySetup,
        /// dropping duplicate rate and product-type pairs and filling in missing names from the
        /// caches. Entries whose RateNameID or ProductTypeID is zero or negative are always kept.
        /// Other entries are kept only if no setup already added has the same pair. An exception
        /// part-way through leaves the setups already added in the returned list.
        /// </summary>
        public static List<WebRoomType.PolicySetup> GetPolicySetups(int pVenueID, int pChannelPropertyID)
        {
            List<WebRoomType.PolicySetup> tPolicySetups = new List<WebRoomType.PolicySetup>();
            try
            {
                byte[] tSetups;
                if (SdlCache.PMS2WEB.GetPolicySetups1(pVenueID, pChannelPropertyID, out tSetups))
                {
                    List<SPMS2CRS.SdlRoomType.PolicySetup> tRoomRateInfo = null;

                    using (MemoryStream tBRStream = new MemoryStream(tSetups))
                    {
                        BinaryFormatter tBRResponse = new BinaryFormatter() { Binder = HubTypesBinder.Instance };
                        tRoomRateInfo = (List<SPMS2CRS.SdlRoomType.PolicySetup>)tBRResponse.Deserialize(tBRStream);
                    }

                    if (!SdlCache.ListIsNullOrEmpty(tRoomRateInfo))
                    {
                        // These per-call lists hold rate names and product types already resolved,
                        // so repeated IDs skip the SdlCache search.
                        List<SdhRateName> tDefaultRateNames = new List<SdhRateName>();
                        List<SdhProductType> tDefaultProductTypes = new List<SdhProductType>();
                        for (int i = 0; i < tRoomRateInfo.Count; i++)
                        {
                            // For example, rows (rate 5, type 3), (rate 5, type 3) and (rate 0,
                            // type 3) keep the first and third; the second matches a setup already
                            // added.
                            if (tRoomRateInfo[i].RateNameID <= 0 ||
                                tRoomRateInfo[i].ProductTypeID <= 0 ||
                                !tPolicySetups.Any(P => P.RateNameID == tRoomRateInfo[i].RateNameID && P.ProductTypeID == tRoomRateInfo[i].ProductTypeID))
                            {
                                WebRoomType.PolicySetup tPolicySetup = WebRoomType.PolicySetup.Map(tRoomRateInfo[i]);

                                // Only a positive RateNameID with no name gets a lookup; a name
                                // the service sent is kept as is.
                                if ((tRoomRateInfo[i].RateNameID > 0 && string.IsNullOrEmpty(tRoomRateInfo[i].RateName)))
                                {
                                    SdhRateName tRateName = tDefaultRateNames.Find(R => R.RateNameID == tRoomRateInfo[i].RateNameID);
                                    // A local hit is reused. On a miss, SdlCache.RateNames is
                                    // searched and a found entry is remembered; an ID found in
                                    // neither leaves RateName as Map produced it.
                                    if (tRateName == null || tRateName.RateNameID <= 0)
                                    {
                                        tRateName = SdlCache.RateNames.Find(R => R.RateNameID == tRoomRateInfo[i].RateNameID);
                                        if (tRateName != null && tRateName.RateNameID > 0)
                                        {
                                            tDefaultRateNames.Add(tRateName);
                                            tPolicySetup.RateName = tRateName.Name;
                                        }
                                    }
                                    else
                                    {
                                        tPolicySetup.RateName = tRateName.Name;
                                    }
                                }

                                // Same two-level lookup for the product type name, falling back to
                                // SdlCache.GetProductType on a local miss.
                                if ((tRoomRateInfo[i].ProductTypeID > 0 && string.IsNullOrEmpty(tRoomRateInfo[i].ProductTypeName)))
                                {
                                    SdhProductType tProductType = tDefaultProductTypes.Find(P => P.ProductTypeID == tRoomRateInfo[i].ProductTypeID);
                                    if (tProductType == null || tProductType.ProductTypeID <= 0)
                                    {
                                        tProductType = SdlCache.GetProductType(tRoomRateInfo[i].ProductTypeID);
                                        if (tProductType != null && tProductType.ProductTypeID > 0)
                                        {
                                            tDefaultProductTypes.Add(tProductType);
                                            tPolicySetup.ProductTypeName = tProductType.Name;
                                        }
                                    }
                                    else
                                    {
                                        tPolicySetup.ProductTypeName = tProductType.Name;
                                    }
                                }

                                tPolicySetups.Add(tPolicySetup);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
            }
            return tPolicySetups;
        }

        /// <summary>
        /// Builds the editable room-type list for a channel property: one BookingComRoomTypeDetails
        /// per active Room product type. It combines SdlCache.ProductTypes with the channel's web
        /// room types from Rooms.GetRoomTypesFromWeb. Unmapped types get defaults, types mapped to
        /// a different channel property are left out, and the rest copy their saved channel
        /// settings. RoomCount is 0 in every entry, so a caller must raise it above 0 for each type
        /// UploadRoomTypes should save. Errors are logged and rethrown wrapped.
        /// </summary>
        public static List<BookingComRoomTypeDetails> GetRoomTypes(int pVenueID, int pChannelID, int pChannelPropertyID)
        {
            List<BookingComRoomTypeDetails> tRoomTypes = new List<BookingComRoomTypeDetails>();
            try
            {
                List<SPMS2CRS.SdlRoomType> tRoomTypesFromWeb = Rooms.GetRoomTypesFromWeb(pVenueID, pChannelID);

                // With no product types cached, the result is an empty list rather than an error.
                if (SdlCache.ProductTypes != null)
                {
                    foreach (SdhProductType PT in SdlCache.ProductTypes)
                    {
                        if (PT.IsActive && PT.ProductTypeType == ProductTypeTypes.Room)
                        {
                            // Only the first web record per product type is used.
                            SPMS2CRS.SdlRoomType room = tRoomTypesFromWeb.Find(R => R.ProductTypeID == PT.ProductTypeID);
                            if (room == null)//There is no channel mapping for this Product Type.
                            {
                                BookingComRoomTypeDetails tNewProductType = new BookingComRoomTypeDetails();
                                tNewProductType.ProductTypeID = PT.ProductTypeID;
                                tNewProductType.Name = PT.Name;
                                tNewProductType.Description = PT.Description;
                                // RoomType defaults to 1 for unmapped types; on the BOOKING_COM_ID
                                // path UploadRoomTypes stores it as BookingComRoomTypeID.
                                tNewProductType.RoomType = 1;
                                tNewProductType.RoomCount = 0;
                                tNewProductType.ChannelTypeName = string.Empty;

                                // MaxGuests falls back to the product type's own MaxPax because no
                                // channel record exists yet.
                                tNewProductType.MaxGuests = PT.MaxPax;
                                tNewProductType.ChildPolicy = string.Empty;
                                tNewProductType.FloorSize = 0.0;
                                tNewProductType.Smoking = false;
                                tNewProductType.AllowEvents = false;
                                tNewProductType.Facilities = new List<WebRoomType.RoomTypeFacility>();

                                tNewProductType.BedSetups = new List<WebRoomType.RoomTypeBedSetup>();
                                tNewProductType.Descriptions = new List<RoomTypeDescription>();
                                tNewProductType.Expectations = new List<RoomTypeExpectation>();

                                tNewProductType.CheckInOption = string.Empty;
                                tNewProductType.CheckInInstruction = string.Empty;
                                tNewProductType.DayOfWeekMinNights = string.Empty;

                                tNewProductType.AllowRTBLeadTime = false;
                                tNewProductType.AllowRTBMaxNights = false;
                                tNewProductType.BookingLeadTime = 0;
                                tNewProductType.DefaultPrice = 0;
                                tNewProductType.WeekendPrice = 0;
                                tNewProductType.PricePerExtraPerson = 0;
                                tNewProductType.MaxDaysNotice = 0;
                                tNewProductType.MaxNights = 0;
                                tNewProductType.MinNights = 0;
                                tNewProductType.TurnoverDays = 0;
                                tNewProductType.ChannelFullSync = false;
                                tNewProductType.OnlineRoomType = "";

                                // Four empty image slots (tag -1, no image), the same slot count
                                // GetRoomTypeImages fills; the images themselves are fetched
                                // separately.
                                tNewProductType.Images = new List<ImageStruct> { 
                                    new ImageStruct { BDCTagID = -1, Base64Image = null },
                                    new ImageStruct { BDCTagID = -1, Base64Image = null },
                                    new ImageStruct { BDCTagID = -1, Base64Image = null },
                                    new ImageStruct { BDCTagID = -1, Base64Image = null } };

                                tRoomTypes.Add(tNewProductType);
                            }
                            else
                            {
                                // A record with ChannelPropertyID 0 counts as unassigned and is
                                // shown. For example, with pChannelPropertyID 7, records tied to 7
                                // or 0 are shown and one tied to 9 is skipped.
                                if (room.ChannelPropertyID > 0 && room.ChannelPropertyID != pChannelPropertyID)
                                {
                                    continue;
                                }

                                BookingComRoomTypeDetails tRoomType = new BookingComRoomTypeDetails();
                                tRoomType.ProductTypeID = PT.ProductTypeID;
                                tRoomType.Name = PT.Name;
                                // The description comes from the web record here, not from the
                                // product type as in the unmapped branch.
                                tRoomType.Description = room.ProductTypeDescription;
                                tRoomType.RoomCount = 0;

                                tRoomType.MaxGuests = room.MaxPax;

                                tRoomType.MaxPaxChild1 = room.MaxPaxChild1;
                                tRoomType.MaxPaxChild2 = room.MaxPaxChild2;
                                tRoomType.MaxPaxChild3 = room.MaxPaxChild3;

                                tRoomType.ChildPolicy = room.ChildPolicy;
                                tRoomType.FloorSize = room.FloorSize;
                                tRoomType.Smoking = room.Smoking;
                                tRoomType.AllowEvents = room.AllowEvents;
                                tRoomType.Facilities = new List<WebRoomType.RoomTypeFacility>();
                                tRoomType.BedSetups = new List<WebRoomType.RoomTypeBedSetup>();
                                tRoomType.Descriptions = new List<RoomTypeDescription>();
                                tRoomType.Expectations = new List<RoomTypeExpectation>();

                                tRoomType.CheckInOption = room.CheckInOption;
                                tRoomType.CheckInInstruction = room.CheckInInstruction;
                                tRoomType.DayOfWeekMinNights = room.DayOfWeekMinNights;

                                tRoomType.AllowRTBLeadTime = room.AllowRTBLeadTime;
                                tRoomType.AllowRTBMaxNights = room.AllowRTBMaxNights;
                                tRoomType.BookingLeadTime = room.BookingLeadTime;
                                tRoomType.DefaultPrice = room.DefaultPrice;
                                tRoomType.WeekendPrice = room.WeekendPrice;
                                tRoomType.PricePerExtraPerson = room.PricePerExtraPerson;
                                tRoomType.MaxDaysNotice = room.MaxDaysNotice;
                                tRoomType.MaxNights = room.MaxNights;
                                tRoomType.MinNights = room.MinNights;
                                tRoomType.TurnoverDays = room.TurnoverDays;
                                tRoomType.ChannelFullSync = room.ChannelFullSync;
                                tRoomType.OnlineRoomType = room.OnlineRoomType;

                                // ChannelName is the starting value; the channel switch below
                                // overrides it for the two known channels and leaves it for any
                                // other.
                                tRoomType.ChannelTypeName = room.ChannelName;

                                switch (pChannelID)
                                {
                                    case Bookings_Manager.BOOKING_COM_ID:
                                        tRoomType.RoomType = room.BookingComRoomTypeID;
                                        // An empty channel-specific name falls back to the product
                                        // type name held on the web record.
                                        tRoomType.ChannelTypeName = string.IsNullOrEmpty(room.BookingComName) ? room.ProductTypeName : room.BookingComName;

                                        break;
                                    case Bookings_Manager.AIRBNB_ID:
                                        // The AIRBNB_ID fields go into the three extra channel and
                                        // property descriptors; RoomType keeps its default.
                                        tRoomType.ChannelTypeDescription = room.AirBNBCategory;
                                        tRoomType.ChannelTypeName = string.IsNullOrEmpty(room.AirBNBName) ? room.ProductTypeName : room.AirBNBName;
                                        tRoomType.PropertyTypeDescription = room.AirBNBPropertyGroup;
                                        tRoomType.PropertyTypeCategory = room.AirBNBPropertyCategory;

                                        break;
                                }

                                // The result holds new lists filled with mapped items, built from
                                // the web record's facilities and bed setups.
                                room.Facilities.ForEach(R => tRoomType.Facilities.Add(WebRoomType.RoomTypeFacility.Map(R)));
                                room.BedSetups.ForEach(R => tRoomType.BedSetups.Add(WebRoomType.RoomTypeBedSetup.Map(R)));

                                tRoomType.Images = new List<ImageStruct> { 
                                    new ImageStruct { BDCTagID = -1, Base64Image = null },
                                    new ImageStruct { BDCTagID = -1, Base64Image = null },
                                    new ImageStruct { BDCTagID = -1, Base64Image = null },
                                    new ImageStruct { BDCTagID = -1, Base64Image = null } };

                                tRoomTypes.Add(tRoomType);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the service readers above, failures here are rethrown after logging, so
                // callers must handle them.
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw new Exception("Could not get Room types for BookingCom channel", ex);
            }
            return tRoomTypes;
        }

        /// <summary>
        /// Fetches up to four images for each requested product type. It returns one entry per ID
        /// that both exists in SdlCache and has a matching image record, with only ProductTypeID
        /// and Images set. Missing images become slots with tag -1 and a null Base64Image, and
        /// present ones are converted with ToBase64String. An empty request returns an empty list
        /// without a call, and errors are rethrown wrapped.
        /// </summary>
        public static List<BookingComRoomTypeDetails> GetRoomTypeImages(int pVenueID, int pChannelID, int pChannelPropertyID, List<int> pRoomTypes)
        {
            List<BookingComRoomTypeDetails> tRoomTypes = new List<BookingComRoomTypeDetails>();
            try
            {
                if (!SdlCache.ListIsNullOrEmpty(pRoomTypes))
                {
                    List<RoomTypeImageStruct> tWebRoomTypeImages = Rooms.GetRoomTypeImages(pVenueID, pChannelID, pChannelPropertyID, pRoomTypes);

                    if (!SdlCache.ListIsNullOrEmpty(tWebRoomTypeImages))
                    {
                        foreach (int tProductTypeID in pRoomTypes)
                        {
                            RoomTypeImageStruct room = tWebRoomTypeImages.Find(RTI => RTI.ProductTypeID == tProductTypeID);

                            // The ProductTypeID comparison keeps only IDs whose image record was
                            // actually found, and the product type must also still be known to
                            // SdlCache.
                            if (SdlCache.GetProductType(tProductTypeID) != null && room.ProductTypeID == tProductTypeID)
                            {
                                BookingComRoomTypeDetails tRoomType = new BookingComRoomTypeDetails();
                                tRoomType.ProductTypeID = tProductTypeID;
                                tRoomType.Images = new List<ImageStruct> { 
                                    new ImageStruct { 
                                        // Slots follow Image1 to Image4 in order, matching the
                                        // 1-based slot numbers UploadRoomTypeImages assigns when
                                        // the list is sent back in the same order.
                                        BDCTagID = room.Image1 == null ? -1 : room.Image1.BDCTagID, 
                                        Base64Image = room.Image1 == null ? null : room.Image1.Image.ToBase64String() },
                                    new ImageStruct { 
                                        BDCTagID = room.Image2 == null ? -1 : room.Image2.BDCTagID, 
                                        Base64Image = room.Image2 == null ? null : room.Image2.Image.ToBase64String() },
                                    new ImageStruct { 
                                        BDCTagID = room.Image3 == null ? -1 : room.Image3.BDCTagID, 
                                        Base64Image = room.Image3 == null ? null : room.Image3.Image.ToBase64String() },
                                    new ImageStruct { 
                                        BDCTagID = room.Image4 == null ? -1 : room.Image4.BDCTagID, 
                                        Base64Image = room.Image4 == null ? null : room.Image4.Image.ToBase64String() } };

                                tRoomTypes.Add(tRoomType);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw new Exception("Could not get Room types for BookingCom channel", ex);
            }
            return tRoomTypes;
        }

        /// <summary>
        /// Loads the property's gallery images and pads the list with blank entries up to 16. Blank
        /// entries have ImageID and BDCTagID set to -1 and empty strings. UploadGalleryImages and
        /// UploadGalleryImage skip them because their Base64Image is empty. More than 16 stored
        /// images are returned in full with no padding.
        /// </summary>
        public static List<ImageStruct> GetGalleryImages(int pVenueID, int pChannelPropertyID)
        {
            List<ImageStruct> pImages = new List<ImageStruct>();
            try
            {
                foreach (SdlImage tGalleryImage in ChannelProperty.LoadGalleryImages(pVenueID, pChannelPropertyID))
                {
                    pImages.Add(new ImageStruct
                    {
                        ImageID = tGalleryImage.ImageID,
                        BDCTagID = tGalleryImage.BDCTagID,
                        Base64Image = tGalleryImage.Image.ToBase64String(),
                        Amenity = tGalleryImage.Amenity,
                        Caption = tGalleryImage.Caption,
                        IsMain = tGalleryImage.IsMain
                    });
                }
                if (pImages.Count <= 16)
                {
                    // For example, 5 stored images give 11 blanks, and exactly 16 give none.
                    int tBlankCount = 16 - pImages.Count;
                    for (int i = 0; i < tBlankCount; i++)
                    {
                        pImages.Add(new ImageStruct
                        {
                            ImageID = -1,
                            BDCTagID = -1,
                            Base64Image = string.Empty,
                            Amenity = string.Empty,
                            Caption = string.Empty,
                            IsMain = false
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                // Errors are logged and rethrown wrapped, as with the other image methods.
                throw new Exception("Could not get gallery images for booking com channel", ex);
            }
            return pImages;
        }

        /// <summary>
        /// Pairs the channel's room types with this venue's product types by BookingComRoomCode.
        /// For each active, 24-hour Room product type, it looks at the first web room type with
        /// that ProductTypeID. If that web type carries a room code, the first channel room type
        /// with the same code gets the product type's ID written into it. Unmatched product types
        /// with at least one active product are returned in LordaliaWebRoomTypes, and
        /// ChannelRoomTypes is the caller's list, now updated. Errors are rethrown wrapped.
        /// </summary>
        public static BookingComRoomTypeMapping GetRoomTypeMatch(List<WebRoomType> pChannelRoomTypes, int pVenueID, int pChannelID, int pChannelPropertyID)
        {
            BookingComRoomTypeMapping pBookingComRoomTypeMapping = new BookingComRoomTypeMapping();
            pBookingComRoomTypeMapping.LordaliaWebRoomTypes = new List<WebRoomType>();
            pBookingComRoomTypeMapping.ChannelRoomTypes = new List<WebRoomType>();

            try
            {
                List<WebRoomType> tLordaliaWebRoomTypes = Rooms.GetWebRoomTypes(pVenueID, pChannelID);

                foreach (SdhProductType T in SdlCache.ProductTypes)
                {
                    if (T.IsActive && T.ProductTypeType == ProductTypeTypes.Room && T.Is24Hours)
                    {
                        // tMapExists marks a product type as already paired, or as belonging to
                        // another property, so it is not offered as unmatched.
                        bool tMapExists = false;
                        // With either list empty no pairing is tried, so every qualifying product
                        // type with an active product is reported unmatched.
                        if (!SdlCache.ListIsNullOrEmpty(pChannelRoomTypes) && !SdlCache.ListIsNullOrEmpty(tLordaliaWebRoomTypes) )
                        {
                            foreach (WebRoomType tBookingComRoomType in tLordaliaWebRoomTypes)
                            {
                                if (tBookingComRoomType.ProductTypeID == T.ProductTypeID)
                                {
                                    // On BOOKING_COM_ID, a web type tied to a different property
                                    // hides the product type completely: it is neither paired nor
                                    // offered.
                                    if (pChannelID == Bookings_Manager.BOOKING_COM_ID && tBookingComRoomType.ChannelPropertyID > 0 && tBookingComRoomType.ChannelPropertyID != pChannelPropertyID)
                                    {
                                        tMapExists = true;
                                        break;
                                    }
                                
                                    if (!string.IsNullOrEmpty(tBookingComRoomType.BookingComRoomCode))
                                    {

                                        for (int i = 0; i < pChannelRoomTypes.Count; i++)
                                        {
                                            if (pChannelRoomTypes[i].BookingComRoomCode == tBookingComRoomType.BookingComRoomCode)
                                            {
                                                // This writes into the caller's WebRoomType object,
                                                // so the new ID is visible through pChannelRoomTypes
                                                // after return.
                                                pChannelRoomTypes[i].ProductTypeID = tBookingComRoomType.ProductTypeID;

                                                tMapExists = true;
                                                break;
                                            }
                                        }
                                    }

                                    // The search stops at the first web type for this product type
                                    // whether or not a code matched; a web type without a code
                                    // leaves the product type unmatched.
                                    break;
                                }
                            }
                        }

                        if (!tMapExists)
                        {
                            // A product type with no active product is not offered, even when
                            // unmatched.
                            if (SdlCache.Products.Any(Prod => Prod.ProductTypeID == T.ProductTypeID && Prod.IsActive))
                                if (T.IsActive && T.ProductTypeType == ProductTypeTypes.Room && T.Is24Hours)
                                {
                                    WebRoomType LordaliaWebRoomType = new WebRoomType();
                                    LordaliaWebRoomType.ProductTypeName = T.Name;
                                    LordaliaWebRoomType.ProductTypeID = T.ProductTypeID;
                                    pBookingComRoomTypeMapping.LordaliaWebRoomTypes.Add(LordaliaWebRoomType);
                                }
                        }
                    }
                }

                // The same list instance the caller passed is returned.
                pBookingComRoomTypeMapping.ChannelRoomTypes = pChannelRoomTypes; 

            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw new Exception("Could not get gallery images for booking com channel", ex);
            }
            return pBookingComRoomTypeMapping;
        }

        /// <summary>
        /// Replaces the stored gallery. All existing gallery images of the property are deleted
        /// first, then every entry with a non-empty Base64Image is uploaded in list order, skipping
        /// blank padding entries. The first upload failure returns false with pMessage empty,
        /// leaving the deletions and earlier uploads in place. With pUploadToBookingCom set, the
        /// property is reloaded, checked by checkMinREQD against the active venue's interface user
        /// and sent through UploadChannelVenueInfo, whose result is returned. Errors are rethrown
        /// wrapped.
        /// </summary>
        public static bool UploadGalleryImages(List<ImageStruct> pImages, int pVenueID, int pChannelPropertyID, int pActiveUserID, bool pUploadToBookingCom, out string pMessage)
        {
            pMessage = string.Empty;
            try
            {
                // Deleting first is what makes the list the complete new gallery; an image left
                // out of pImages is simply not stored again.
                ChannelProperty.DeleteGalleryImages(pVenueID, pChannelPropertyID);
                for (int i = 0; i < pImages.Count; i++)
                {
                    if (!string.IsNullOrEmpty(pImages[i].Base64Image))
                    {
                        // The Base64 text is turned back into a bitmap for storage, and ImageID,
                        // tag, flags, amenity and caption pass through unchanged.
                        if (!ChannelProperty.UploadGalleryImage(new SdlImage
                        {
                            Image = pImages[i].Base64Image.Base64StringToBitmap(),
                            ImageID = pImages[i].ImageID,
                            BDCTagID = pImages[i].BDCTagID,
                            IsGalleryImage = true,
                            IsMain = pImages[i].IsMain,
                            Amenity = pImages[i].Amenity,
                            Caption = pImages[i].Caption
                        }, pVenueID, pChannelPropertyID))
                        {
                            return false;
                        }
                    }
                }
                if (pUploadToBookingCom)
                {

                    // Reloaded from storage rather than taken from the caller, so the venue upload
                    // uses the saved property.
                    Classes.ChannelProperty tChannelProperty = ChannelProperty.LoadChannelProperty(pChannelPropertyID);
                    SdlUser tInterfaceUser = null;
                    if (!checkMinREQD(tChannelProperty, SdlCache.ActiveVenue.InterfaceUserID, out tInterfaceUser, out pMessage) || tInterfaceUser == null)
                    {
                        return false;
                    }

                    
                    List<SdlPaymentType> tPaymentTypes = SdlCache.PaymentTypes;
                    List<string> tVisiblePaymentTypes = new List<string>();

                    foreach (SdlPaymentType PT in tPaymentTypes)
                    {
                        if (PT.IsActive && PT.DispSelection)
                        {
                            tVisiblePaymentTypes.Add(PT.Name);
                        }
                    }

                    // UploadChannelVenueInfo takes the property by ref, and its out message
                    // replaces any message from the check.
                    return ChannelProperty.UploadChannelVenueInfo(ref tChannelProperty, tInterfaceUser.Firstname,
                        tInterfaceUser.Lastname, null, pActiveUserID, out pMessage);
                }
                return true;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw new Exception("Could not upload gallery images for booking com channel", ex);
            }

        }

        /// <summary>
        /// Pushes the already stored gallery to the property's channel without changing it locally.
        /// BOOKING_COM_ID runs checkMinREQD against the active venue's interface user and then
        /// UploadChannelVenueInfo. AIRBNB_ID uses UploadGalleryImagesToChannel. Any other channel
        /// returns true without doing anything, and errors are rethrown wrapped.
        /// </summary>
        public static bool UploadGalleryImages(int pVenueID, int pChannelPropertyID, int pActiveUserID, out string pMessage)
        {
            pMessage = string.Empty;
            try
            {
                Classes.ChannelProperty tChannelProperty = ChannelProperty.LoadChannelProperty(pChannelPropertyID);

                switch (tChannelProperty.ChannelID)
                {
                    case Bookings_Manager.BOOKING_COM_ID:
                        {
                            SdlUser tInterfaceUser = null;
                            if (!checkMinREQD(tChannelProperty, SdlCache.ActiveVenue.InterfaceUserID, out tInterfaceUser, out pMessage) || tInterfaceUser == null)
                            {
                                return false;
                            }

                            List<SdlPaymentType> tPaymentTypes = SdlCache.PaymentTypes;
                            List<string> tVisiblePaymentTypes = new List<string>();

                            foreach (SdlPaymentType PT in tPaymentTypes)
                            {
                                if (PT.IsActive && PT.DispSelection)
                                {
                                    tVisiblePaymentTypes.Add(PT.Name);
                                }
                            }

                            return ChannelProperty.UploadChannelVenueInfo(ref tChannelProperty, tInterfaceUser.Firstname,
                                    tInterfaceUser.Lastname, null, pActiveUserID, out pMessage);
                        }
                    case Bookings_Manager.AIRBNB_ID:
                        {
                            return ChannelProperty.UploadGalleryImagesToChannel(pVenueID, tChannelProperty.ChannelID, pChannelPropertyID, out pMessage);
                        }
                }
                return true;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw new Exception("Could not upload gallery images for booking com channel", ex);
            }

        }

        /// <summary>
        /// Saves one gallery image. An empty Base64Image is treated as a blank slot and reported as
        /// success without a call, and pMessage is always left empty.
        /// </summary>
        public static bool UploadGalleryImage(ImageStruct pImage, int pVenueID, int pChannelPropertyID, out string pMessage)
        {
            pMessage = string.Empty;
            try
            {
                if (string.IsNullOrEmpty(pImage.Base64Image))
                {
                    return true;
                }
                return ChannelProperty.UploadGalleryImage(new SdlImage
                {
                    Image = pImage.Base64Image.Base64StringToBitmap(),
                    ImageID = pImage.ImageID,
                    BDCTagID = pImage.BDCTagID,
                    IsGalleryImage = true,
                    IsMain = pImage.IsMain,
                    Amenity = pImage.Amenity,
                    Caption = pImage.Caption
                }, pVenueID, pChannelPropertyID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw new Exception("Could not upload gallery images for booking com channel", ex);
            }

        }

        /// <summary>
        /// Saves the given room types to the channel property one by one. A RoomCount above 0 saves
        /// the type through UploadRoomTypeInfo, while 0 or less removes it from the property. The
        /// existing web room types are loaded once, so an existing record is updated in place and a
        /// new one is created only for an unseen product type. The first failure returns Result
        /// false with the helper's message, and a null or empty list returns success. There is no
        /// catch here, so exceptions reach the caller.
        /// </summary>
        public static ResponseStruct UploadRoomTypes(List<BookingComRoomTypeDetails> pRoomTypes, int pVenueID, int pChannelPropertyID, int pChannelID)
        {
            string tMessage = string.Empty;
            string tCaption = string.Empty;

            if (!SdlCache.ListIsNullOrEmpty(pRoomTypes))
            {
                List<WebRoomType> tWebRoomTypes = Rooms.GetWebRoomTypes(pVenueID, pChannelID);

                foreach (BookingComRoomTypeDetails R in pRoomTypes)
                { 
                    if (R.RoomCount > 0)
                    {
                        // The first saved record for the product type is reused; without one, a
                        // new record holding just the ID is started.
                        WebRoomType tWebRoomType = tWebRoomTypes.FirstOrDefault(P => P.ProductTypeID == R.ProductTypeID);

                        if (tWebRoomType == null)
                        {
                            tWebRoomType = new WebRoomType();
                            tWebRoomType.ProductTypeID = R.ProductTypeID;
                        }

                        // DisplaySequence is reset to 0 on every save.
                        tWebRoomType.DisplaySequence = 0;

                        // The name is read fresh from SdhProductTypes on every save rather than
                        // taken from the details.
                        tWebRoomType.ProductTypeName = SdhProductTypes.getProductType(R.ProductTypeID).Name;
                        tWebRoomType.VenueID = pVenueID;

                        tWebRoomType.MaxPax = R.MaxGuests;

                        tWebRoomType.MaxPaxChild1 = R.MaxPaxChild1;
                        tWebRoomType.MaxPaxChild2 = R.MaxPaxChild2;
                        tWebRoomType.MaxPaxChild3 = R.MaxPaxChild3;
                        tWebRoomType.ChannelFullSync = R.ChannelFullSync;
                        tWebRoomType.OnlineRoomType = R.OnlineRoomType;
                        tWebRoomType.ChannelName = R.ChannelTypeName;

                        // Only the selected channel's fields are written; for any other channel ID
                        // neither block runs and only the shared fields are saved.
                        switch (pChannelID)
                        {
                            case Bookings_Manager.BOOKING_COM_ID:
                                tWebRoomType.BookingComName = R.ChannelTypeName;
                                tWebRoomType.BookingComRoomTypeID = R.RoomType;

                                break;
                            case Bookings_Manager.AIRBNB_ID:
                                tWebRoomType.AirBNBName = R.ChannelTypeName;
                                tWebRoomType.AirBNBCategory = R.ChannelTypeDescription;
                                tWebRoomType.AirBNBPropertyGroup = R.PropertyTypeDescription;
                                tWebRoomType.AirBNBPropertyCategory = R.PropertyTypeCategory;

                                break;
                        }
                        // Facilities and BedSetups are assigned by reference, so the saved record
                        // shares the caller's lists.
                        tWebRoomType.Facilities = R.Facilities;

                        tWebRoomType.ChildPolicy = R.ChildPolicy;
                        tWebRoomType.FloorSize = R.FloorSize;
                        tWebRoomType.Smoking = R.Smoking;
                        tWebRoomType.AllowEvents = R.AllowEvents;
                        tWebRoomType.BedSetups = R.BedSetups;
                        tWebRoomType.CheckInOption = R.CheckInOption;
                        tWebRoomType.CheckInInstruction = R.CheckInInstruction;

                        tWebRoomType.AllowRTBLeadTime = R.AllowRTBLeadTime;
                        tWebRoomType.AllowRTBMaxNights = R.AllowRTBMaxNights;
                        tWebRoomType.BookingLeadTime = R.BookingLeadTime;
                        tWebRoomType.DefaultPrice = R.DefaultPrice;
                        tWebRoomType.WeekendPrice = R.WeekendPrice;
                        tWebRoomType.DayOfWeekMinNights = R.DayOfWeekMinNights;
                        tWebRoomType.PricePerExtraPerson = R.PricePerExtraPerson;
                        tWebRoomType.MaxDaysNotice = R.MaxDaysNotice;
                        tWebRoomType.MaxNights = R.MaxNights;
                        tWebRoomType.MinNights = R.MinNights;
                        tWebRoomType.TurnoverDays = R.TurnoverDays;

                        // Setting the property here ties the type to this channel property;
                        // GetRoomTypes and GetRoomTypeMatch use this ID to hide types tied to
                        // other properties.
                        tWebRoomType.ChannelPropertyID = pChannelPropertyID;
                        
                        if (!ChannelProperty.UploadRoomTypeInfo(tWebRoomType, pChannelID, pChannelPropertyID, out tMessage))
                        {
                            return new ResponseStruct { ID = -1, Result = false, MessageText = "Could not upload room types, Failed while Uploading Room Type Info,\r\n" + tMessage + ",\r\n please try again !", CaptionText = "" };
                        }
                    }
                    else
                    {
                        // A type left at RoomCount 0, as GetRoomTypes returns it, is removed from
                        // the property here.
                        if (!ChannelProperty.RemoveRoomTypeFromProperty(pChannelPropertyID, R.ProductTypeID, out tMessage))
                        {
                            return new ResponseStruct { ID = -1, Result = false, MessageText = "Could not upload room types, Failed while Uploading Room Type Info,\r\n" + tMessage + ",\r\n please try again !", CaptionText = "" };
                        }
                    }
                }
            }
            // Success keeps ID at -1 like the failure responses, so callers must read Result, not
            // ID.
            return new ResponseStruct
            {
                ID = -1,
                Result = true,
                MessageText = string.Empty,
                CaptionText = string.Empty
            };
        }

        /// <summary>
        /// Saves a product type's images in list order, giving each image the 1-based slot number i
        /// + 1. A null or empty list is a success with nothing saved. The first failure stops the
        /// loop and returns a message naming the product type and slot; for example, a failure at
        /// index 2 reads "...image3,...". Images before it stay saved. Only the bitmap, tag and
        /// IsMain are passed for each image.
        /// </summary>
        public static ResponseStruct UploadRoomTypeImages(List<ImageStruct> pImages, int pVenueID, int pProductTypeID, int pChannelID)
        {
            string tMessage = string.Empty;
            string tCaption = string.Empty;

            if (SdlCache.ListIsNullOrEmpty(pImages))
            {
                return new ResponseStruct
                {
                    ID = -1,
                    Result = true,
                    MessageText = string.Empty,
                    CaptionText = string.Empty
                };
            }
            for (int i = 0; i < pImages.Count; i++)
            {

                if (!ChannelProperty.UploadRoomTypeImage(new SdlImage
                {
                    Image = pImages[i].Base64Image.Base64StringToBitmap(),
                    BDCTagID = pImages[i].BDCTagID,
                    IsMain = pImages[i].IsMain,
                }, pVenueID, pChannelID, pProductTypeID, i+1))
                {
                    return new ResponseStruct { ID = -1, Result = false, MessageText = "Could not save Room Type Images, Failed while saving Room Type (" + SdlCache.GetProductTypeNameFromProductTypeID(pProductTypeID) + ") image" + (i+1).ToString() + ",\r\n" + tMessage + ",\r\n please try again !", CaptionText = "" };
                }
            }
            return new ResponseStruct
            {
                ID = -1,
                Result = true,
                MessageText = string.Empty,
                CaptionText = string.Empty
            };
        }

        /// <summary>
        /// Fetches the cancel reasons offered for one channel reservation number and maps each to
        /// the local AirbnbCancelReason; failure or exception yields an empty list.
        /// </summary>
        public static List<AirbnbCancelReason> GetAirbnbCancelReasons(int pVenueID, int pChannelPropertyID, string pWebResNumber)
        {
            List<AirbnbCancelReason> pReasons = new List<AirbnbCancelReason>();
            try
            {
                byte[] tReasonsBR;
                if (SdlCache.PMS2WEB.GetAirBNBCancelReasons(pVenueID, pChannelPropertyID, pWebResNumber, out tReasonsBR))
                {
                    List<SPMS2CRS.AirbnbCancelReason> tReasonsReponse = null;

                    using (MemoryStream tBRStream = new MemoryStream(tReasonsBR))
                    {
                        BinaryFormatter tBRResponse = new BinaryFormatter() { Binder = HubTypesBinder.Instance };
                        tReasonsReponse = (List<SPMS2CRS.AirbnbCancelReason>)tBRResponse.Deserialize(tBRStream);
                    }

                    if (!SdlCache.ListIsNullOrEmpty(tReasonsReponse))
                    {
                        foreach (SPMS2CRS.AirbnbCancelReason reason in tReasonsReponse)
                        {
                            pReasons.Add(AirbnbCancelReason.Map(reason));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
            }
            return pReasons;
        }

        /// <summary>
        /// Maps and serializes the cancellation request and sends it in one service call. Unlike
        /// the other senders, an exception is only logged, so pMessage stays empty while the result
        /// is false.
        /// </summary>
        public static bool CancelChannelReservation(CancelChannelRes pCancelChannelRes, out string pMessage)
        {
            pMessage = string.Empty;
            try
            {
                SPMS2CRS.CancelChannelRes tCancelChannelRes = CancelChannelRes.Map(pCancelChannelRes);

                byte[] tStructedRes = null;

                using (MemoryStream ms = new MemoryStream())
                {
                    BinaryFormatter tBRResponse = new BinaryFormatter();
                    tBRResponse.Serialize(ms, tCancelChannelRes);
                    tStructedRes = ms.ToArray();
                }

                return SdlCache.PMS2WEB.CancelChannelReservation(tStructedRes, out pMessage);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
            }
            return false;
        }

        /// <summary>
        /// Editable form of one room type for a channel property, filled by GetRoomTypes and
        /// GetRoomTypeImages and consumed by UploadRoomTypes. As a struct it is copied on
        /// assignment and in foreach, but its list fields are references and stay shared between
        /// copies.
        /// </summary>
        public struct BookingComRoomTypeDetails
        {
            public int ProductTypeID;
            public string Name;
            public string Description;

            /// <summary>
            /// Channel-side name, stored as BookingComName for BOOKING_COM_ID and as AirBNBName for
            /// AIRBNB_ID.
            /// </summary>
            public string ChannelTypeName;
            /// <summary>
            /// Used only for AIRBNB_ID, where it is stored as AirBNBCategory.
            /// </summary>
            public string ChannelTypeDescription;
            /// <summary>
            /// Used only for AIRBNB_ID, where it is stored as AirBNBPropertyGroup.
            /// </summary>
            public string PropertyTypeDescription;
            /// <summary>
            /// Used only for AIRBNB_ID, where it is stored as AirBNBPropertyCategory.
            /// </summary>
            public string PropertyTypeCategory;

            /// <summary>
            /// Room type number for BOOKING_COM_ID, stored as BookingComRoomTypeID; GetRoomTypes
            /// defaults it to 1 for unmapped types.
            /// </summary>
            public int RoomType;
            /// <summary>
            /// Upload switch: above 0 saves the type in UploadRoomTypes, and 0 or less removes it;
            /// GetRoomTypes always returns 0.
            /// </summary>
            public int RoomCount;

            /// <summary>
            /// Stored as MaxPax on the web room type.
            /// </summary>
            public int MaxGuests;
            public int MaxPaxChild1;
            public int MaxPaxChild2;
            public int MaxPaxChild3;
            public bool ChannelFullSync;
            public string OnlineRoomType;

            /// <summary>
            /// Four slots; an empty slot has tag -1 and a null image.
            /// </summary>
            public List<ImageStruct> Images;

            public string ChildPolicy;
            public double FloorSize;
            public bool Smoking;
            public bool AllowEvents;
            public List<WebRoomType.RoomTypeFacility> Facilities;
            public List<WebRoomType.RoomTypeBedSetup> BedSetups;
            public List<RoomTypeDescription> Descriptions;
            public List<RoomTypeExpectation> Expectations;
            public string CheckInOption;
            public string CheckInInstruction;
            public string DayOfWeekMinNights;
            public int MinNights;
            public int MaxNights;
            public int BookingLeadTime;
            public int MaxDaysNotice;
            public int TurnoverDays;
            public decimal DefaultPrice;
            public decimal WeekendPrice;
            public decimal PricePerExtraPerson;
            public bool AllowRTBMaxNights;
            public bool AllowRTBLeadTime;
        }

        /// <summary>
        /// Result of GetRoomTypeMatch.
        /// </summary>
        public struct BookingComRoomTypeMapping
        {
            /// <summary>
            /// Product types still needing a channel room type: active, 24-hour Room types with an
            /// active product and no pairing.
            /// </summary>
            public List<WebRoomType> LordaliaWebRoomTypes;
            /// <summary>
            /// The caller's channel room types, with ProductTypeID written into those paired by
            /// room code.
            /// </summary>
            public List<WebRoomType> ChannelRoomTypes;
        }
    }
}
