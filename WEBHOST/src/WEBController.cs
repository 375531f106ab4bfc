/*
 * Exposes Web API actions that pass request data to domain classes for stock issuing, stock takes,
 * display sequences, transaction checks, channel-management uploads, online orders, allocations,
 * blocked rooms and rates. None of the actions read or write fields. Each one forwards its
 * parameters to one static or instance call and returns that call's bool, ID, list or byte array,
 * or wraps a bool and message in a Structs.ResponseStruct. Every action shares the same error
 * path: the exception is written with Utils.WriteLog at ERROR level and then rethrown. Where call
 * order matters, it stays inside one action, such as issuing stock before logging the issue
 * activity.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;

using SBase;
using SdlUtils;

using TorteBex.Imports;
using WEBHOST.Attributes;
using SdlBase;
using ChannelManagement;
using ChannelManagement.Classes;
using ChannelManagement.Channels;

using SPMS2CRS;
using BDCPromotion = ChannelManagement.Classes.BDCPromotion;
using ChannelDiscount = ChannelManagement.Classes.ChannelDiscount;
using RoomTypeExpectation = ChannelManagement.Classes.RoomTypeExpectation;
using SdlAttractions = SdlUtils.SdlAttractions;
using SdlRestaurant = SdlUtils.SdlRestaurant;

namespace WEBHOST
{
    public partial class WEBController : ApiController
    {
        /// <summary>
        /// Recomputes commission for the reservation identified by pResID against the posted
        /// transaction list. It returns true whenever the call completes, so a failed check reaches
        /// the client only as a rethrown exception, never as false.
        /// </summary>
        [HttpPost]
        public bool CheckCommissionForReservation(List<SdhTransaction> TranArray, int pResID, int pActiveUserID)
        {
            SdhReservation res;
            try
            {
                // The reservation is constructed from pResID first because the commission routine
                // takes the reservation object, not its ID.
                res = new SdhReservation(pResID);
                // TranArray is passed by ref, so the commission routine may change or replace the
                // list, but only the bool is sent back to the client.
                SdhCommission.CheckCommissionForReservation(ref TranArray, res, pActiveUserID);
                return true;
            }
            catch (Exception ex)
            {
                // Logs the exception at ERROR level and rethrows it, so the client gets an error
                // response instead of a false or default result. Every action in this class ends
                // with this same catch.
                Utils.WriteLog(ex, Utils.LogType.ERROR);
                throw ex;
            }
        }

        /// <summary>
        /// Issues stock for pUserID and writes an activity log only after the issue reports
        /// success. If StockIssue returns false, no log entry is written and false is returned, so
        /// the two steps stay in this order.
        /// </summary>
        [HttpPost]
        public bool IssueStock(int pUserID, IssueStock.StockIssueListData pIssueStockDetails, int pActiveUserID, string pReason)
        {
            try
            {
                // The SdlUtils qualifier is needed because inside this class the bare name
                // IssueStock refers to this action method, not the stock type. Only the Stock list
                // of the posted data is issued here. The NoStock list goes to the activity log
                // below.
                if (SdlUtils.IssueStock.StockIssue(pUserID, pIssueStockDetails.Stock, pActiveUserID, pReason, true))
                {
                    SdlUtils.IssueStock.CreateIssueStockActivityLog(pUserID, pActiveUserID, pReason, pIssueStockDetails.NoStock);
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
                throw ex;
            }
        }

        /// <summary>
        /// Takes the same inputs as IssueStock but routes them to IssueStockRecipe. That call
        /// receives the whole posted StockIssueListData rather than its Stock list, and no activity
        /// log is written here.
        /// </summary>
        [HttpPost]
        public bool IssueStockRecipes(int pUserID, IssueStock.StockIssueListData pIssueStockDetails, int pActiveUserID, string pReason)
        {
            try
            {
                return IssueStockRecipe.StockIssue(pUserID, pIssueStockDetails, pActiveUserID, pReason);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
                throw ex;
            }
        }

        /// <summary>
        /// Validates a list of items to be issued and returns a StockIssueListData. This is the
        /// same type that IssueStock and IssueStockRecipes accept, with its Stock and NoStock lists
        /// filled by the validation routine.
        /// </summary>
        [HttpPost]
        public IssueStock.StockIssueListData ValidateIssueProductsList(List<IssueStock.StockIssueValidate> pItems)
        {
            try
            {
                return SdlUtils.IssueStock.ValidateIssueProductsList(pItems);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
                throw ex;
            }
        }

        /// <summary>
        /// Passes one variance struct straight to StockTakeVariance.UpdateStock and returns its
        /// bool unchanged.
        /// </summary>
        [HttpPost]
        public bool StockTakeVarianceUpdateStock(Structs.UpdateStockVairanceData pStockTakeData)
        {
            try
            {
                return StockTakeVariance.UpdateStock(pStockTakeData);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
                throw ex;
            }
        }

        /// <summary>
        /// Updates variance values for one schedule and storage area. Unlike
        /// SaveStockTakeVarianceReasons, it also passes the storage area and the acting user to
        /// StockTakeVariance.
        /// </summary>
        [HttpPost]
        public bool AlterStockTakeVariances(int pScheduleID, int pStorageAreaID, int pActiveUserID, List<StockTakeVariance.StockTakeVarianceProduct> pProductsList)
        {
            try
            {
                return StockTakeVariance.UpdateVariances(pScheduleID, pStorageAreaID, pActiveUserID, pProductsList);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
                throw ex;
            }
        }

        /// <summary>
        /// Saves variance reasons per product for a schedule. Only the schedule ID and product list
        /// are forwarded, with no storage area or user.
        /// </summary>
        [HttpPost]
        public bool SaveStockTakeVarianceReasons(int pScheduleID, List<StockTakeVariance.StockTakeVarianceProduct> pProducts)
        {
            try
            {
                return StockTakeVariance.SaveVarianceReasons(pScheduleID, pProducts);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
                throw ex;
            }
        }

        /// <summary>
        /// Saves counted products for one storage area of a schedule. pRecordDate travels together
        /// with the pChangeRecordDate flag, and StockTakeRecord.Save receives both and decides how
        /// they are used.
        /// </summary>
        [HttpPost]
        public bool SaveStockTakeRecord(int pScheduleID, int pStorageAreaID,
            DateTime pRecordDate, bool pChangeRecordDate, int pActiveUserID, List<StockTakeRecord.StockTakeRecordProduct> pProducts)
        {
            try
            {
                return StockTakeRecord.Save(pScheduleID, pStorageAreaID, pRecordDate, pChangeRecordDate, pActiveUserID, pProducts);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
                throw ex;
            }
        }

        /// <summary>
        /// Removes the listed product IDs from a schedule's stock list and returns the bool from
        /// StockTakeSchedule.RemoveProductsFromStockList.
        /// </summary>
        [HttpPost]
        public bool RemoveProductsFromStockList(int pScheduleID, int pActiveUserID, List<int> pProductIDs)
        {
            try
            {
                return StockTakeSchedule.RemoveProductsFromStockList(pScheduleID, pProductIDs);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
                throw ex;
            }
        }

        /// <summary>
        /// Adds product IDs to a schedule's stock list. Unlike the removal action above, it
        /// forwards the acting user as well.
        /// </summary>
        [HttpPost]
        public bool AddProductsToStockList(int pScheduleID, int pActiveUserID, List<int> pProductIDs)
        {
            try
            {
                return StockTakeSchedule.AddProductsToStockList(pScheduleID, pActiveUserID, pProductIDs);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
                throw ex;
            }
        }

        /// <summary>
        /// Imports stock-take counts from an uploaded file into one schedule and storage area. It
        /// answers with a ResponseStruct rather than a bare bool so that the import's error text
        /// reaches the client.
        /// </summary>
        [HttpPost]
        public Structs.ResponseStruct ImportStockTake(int pStockTakeScheduleID,
            int pStorageAreaID, int pActiveUserID, SdlAttachment.PostedFile pFileData)
        {
            String errMessage;
            bool success;
            Structs.ResponseStruct Response;

            try
            {
                errMessage = "";

                // errMessage is an out argument, so ImportStockTake must assign it before
                // returning, and that value is what the response carries.
                success = StockTakeImport.ImportStockTake(pFileData, pStockTakeScheduleID,
                    pStorageAreaID, pActiveUserID, out errMessage);
                // Only Result and MessageText are set here. Unlike most channel uploads below, ID
                // and CaptionText are not given values.
                Response = new Structs.ResponseStruct()
                {
                    Result = success,
                    MessageText = errMessage
                };
                return Response;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
                throw ex;
            }
        }

        /// <summary>
        /// Saves the posted schedule and returns its ScheduleID, which is read after
        /// SaveStockSchedule so that an ID assigned during the save is the one returned. Example: a
        /// save that returns true with ScheduleID 42 yields 42, and one that returns false yields
        /// -1.
        /// </summary>
        [HttpPost]
        public int SaveStockTakeSchedule(StockTakeSchedule pSchedule)
        {
            try
            {
                if (pSchedule.SaveStockSchedule())
                {
                    return pSchedule.ScheduleID;
                }
                else
                {
                    return -1;
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
                throw ex;
            }
        }

        [HttpPost]
        public bool DeleteStockTakeSchedule(StockTakeSchedule pSchedule)
        {
            try
            {
                // Deletion goes by ID alone, so every other field of the posted schedule is
                // ignored.
                return StockTakeSchedule.DeleteSchedule(pSchedule.ScheduleID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
                throw ex;
            }
        }

        #region Stock Display Sequences
        /// <summary>
        /// Each of the three sequence actions in this region passes its list to the matching nested
        /// type of StockDisplaySequences (categories, subcategories, products) and returns that
        /// call's bool.
        /// </summary>
        [HttpPost]
        public bool SaveCategoryDisplaySequences(List<StockDisplaySequences.CategorySequence> pCategorySequence)
        {
            try
            {
                return StockDisplaySequences.CategorySequences.SaveDisplaySequences(pCategorySequence);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
                throw ex;
            }
        }

        [HttpPost]
        public bool SaveSubCategoryDisplaySequences(List<StockDisplaySequences.SubCategorySequence> pSubCategorySequence)
        {
            try
            {
                return StockDisplaySequences.SubCategorySequences.SaveDisplaySequences(pSubCategorySequence);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
                throw ex;
            }
        }

        [HttpPost]
        public bool SaveProductsDisplaySequences(List<StockDisplaySequences.ProductSequence> pProductsSequence)
        {
            try
            {
                return StockDisplaySequences.ProductSequences.SaveDisplaySequences(pProductsSequence);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
                throw ex;
            }
        }
        #endregion

        #region Online bookings
        /// <summary>
        /// Converts the posted HTML document to PDF bytes. When the response is JSON, the Web API
        /// serializer writes a byte[] result as a base64 string.
        /// </summary>
        [HttpPost]
        public byte[] ConvertHTMLDocumentToPDF(SdhHTMLDoc pDocument)
        {
            try
            {
                return pDocument.ConvertToPDF();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
                throw ex;
            }
        }
        #endregion

        /// <summary>
        /// Forwards transaction IDs to SdhTransaction.TransactionsExported and returns the list of
        /// IDs it yields, not a single flag.
        /// </summary>
        [HttpPost]
        public List<int> TransactionsExported(List<int> pTranIDs)
        {
            try
            {
                return SdhTransaction.TransactionsExported(pTranIDs);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
                throw ex;
            }
        }

        /// <summary>
        /// Calls SdhTransaction.IsAllOnInvoice. Despite the action name, it returns a list of IDs
        /// rather than a bool.
        /// </summary>
        [HttpPost]
        public List<int> IsAllInvoiced(List<int> pTranIDs)
        {
            try
            {
                return SdhTransaction.IsAllOnInvoice(pTranIDs);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
                throw ex;
            }
        }

        /* Start Channel Management API */
        [HttpPost]
        public Structs.ResponseStruct UploadBDCPromotions(List<BDCPromotion> pBDCPromotions)
        {
            // Uploads promotions through BookingsCom. Its response has ID -1, the callee's message
            // and an empty caption, and the other uploads with no record ID to report use the same
            // shape.
            bool result;
            string errMessage;
            Structs.ResponseStruct Response;
            try
            {
                result = ChannelManagement.Channels.BookingsCom.UploadBDCPromotions(pBDCPromotions, out errMessage);

                // ID -1 means this response carries no record ID. The actions that have one put
                // pChannelPropertyID or a saved ID there instead.
                Response = new Structs.ResponseStruct()
                {
                    ID = -1,
                    Result = result,
                    MessageText = errMessage,
                    CaptionText = string.Empty
                };
                return Response;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
                throw ex;
            }
        }

        /// <summary>
        /// Uploads room-type info for a channel property on behalf of pInterfaceUserID. It returns
        /// the BookingsCom result and message in the same form: ID -1 and an empty caption.
        /// </summary>
        [HttpPost]
        public Structs.ResponseStruct UploadChannelRoomTypeInfo(ChannelManagement.Classes.ChannelProperty pChannelProperty, int pInterfaceUserID)
        {
            bool result;
            string errMessage;
            Structs.ResponseStruct Response;
            try
            {
                result = ChannelManagement.Channels.BookingsCom.UploadChannelRoomTypeInfo(pChannelProperty, pInterfaceUserID, out errMessage);

                Response = new Structs.ResponseStruct()
                {
                    ID = -1,
                    Result = result,
                    MessageText = errMessage,
                    CaptionText = string.Empty
                };
                return Response;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
                throw ex;
            }
        }

        /// <summary>
        /// The facilities, bed-setup and room-type uploads take identical arguments and return the
        /// ResponseStruct built by BookingsCom unchanged, so their ID and caption come from the
        /// callee rather than from this class.
        /// </summary>
        [HttpPost]
        public Structs.ResponseStruct UploadChannelRoomTypeFacilities(List<BookingsCom.BookingComRoomTypeDetails> pRoomTypes, int pVenueID, int pChannelPropertyID, int pChannelID)
        {
            try
            {
                return BookingsCom.UploadChannelRoomTypeFacilities(pRoomTypes, pVenueID, pChannelPropertyID, pChannelID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
                throw ex;
            }
        }

        [HttpPost]
        public Structs.ResponseStruct UploadChannelBedSetups(List<BookingsCom.BookingComRoomTypeDetails> pRoomTypes, int pVenueID, int pChannelPropertyID, int pChannelID)
        {
            try
            {
                return BookingsCom.UploadChannelBedSetups(pRoomTypes, pVenueID, pChannelPropertyID, pChannelID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
                throw ex;
            }
        }

        [HttpPost]
        public Structs.ResponseStruct UploadChannelRoomTypes(List<BookingsCom.BookingComRoomTypeDetails> pRoomTypes, int pVenueID, int pChannelPropertyID, int pChannelID)
        {
            try
            {
                return BookingsCom.UploadRoomTypes(pRoomTypes, pVenueID, pChannelPropertyID, pChannelID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
                throw ex;
            }
        }

        /// <summary>
        /// Returns room-type details, as filled in by BookingsCom.GetRoomTypeImages, for the
        /// room-type IDs in pRoomTypes. The list is passed on without filtering.
        /// </summary>
        [HttpPost]
        public List<BookingsCom.BookingComRoomTypeDetails> GetChannelRoomTypeImages(int pVenueID, int pChannelID, int pChannelPropertyID, List<int> pRoomTypes)
        {
            try
            {
                return ChannelManagement.Channels.BookingsCom.GetRoomTypeImages(pVenueID, pChannelID, pChannelPropertyID, pRoomTypes);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
                throw ex;
            }
        }

        /// <summary>
        /// Uploads images for one product type. The third argument is a product type ID, not the
        /// channel property ID that the gallery actions take.
        /// </summary>
        [HttpPost]
        public Structs.ResponseStruct UploadChannelRoomTypesImages(List<ChannelManagementStructs.ImageStruct> pImages, int pVenueID,
            int pProductTypeID, int pChannelID)
        {
            try
            {
                return BookingsCom.UploadRoomTypeImages(pImages, pVenueID, pProductTypeID, pChannelID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
                throw ex;
            }
        }

        /// <summary>
        /// Uploads venue details together with a general contact's first and last name. null is
        /// passed for the fourth argument of UploadChannelVenueInfo.
        /// </summary>
        [HttpPost]
        public Structs.ResponseStruct UploadChannelVenueInfo(ChannelManagement.Classes.ChannelProperty pChannelProperty, string pGeneralFirstname,
            string pGeneralLastname, int pActiveUserID)
        {
            string errMessage;
            bool result;
            Structs.ResponseStruct Response;
            try
            {
                // pChannelProperty goes by ref, and HotelCode is read only after the call, so the
                // caption holds whatever code the upload left on the property. Example: if the
                // upload sets HotelCode to "H1", the client receives "H1" in CaptionText.
                result = ChannelManagement.ChannelProperty.UploadChannelVenueInfo(ref pChannelProperty, pGeneralFirstname, pGeneralLastname, null, pActiveUserID, out errMessage);

                Response = new Structs.ResponseStruct()
                {
                    ID = -1,
                    Result = result,
                    MessageText = errMessage,
                    CaptionText = pChannelProperty.HotelCode
                };
                return Response;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
                throw ex;
            }
        }

        /// <summary>
        /// Uploads policy setups for a venue's channel property. pToBookingCom is passed through to
        /// Rooms.UploadPolicySetups, and the response echoes pChannelPropertyID as its ID.
        /// </summary>
        [HttpPost]
        public Structs.ResponseStruct UploadPolicySetups(List<WebRoomType.PolicySetup> pPolicies, bool pToBookingCom,
            int pVenueID, int pChannelPropertyID)
        {
            string errMessage;
            bool result;
            Structs.ResponseStruct Response;

            try
            {
                result = ChannelManagement.Rooms.UploadPolicySetups(pPolicies, pToBookingCom, pVenueID,
                    pChannelPropertyID, out errMessage);

                Response = new Structs.ResponseStruct()
                {
                    ID = pChannelPropertyID,
                    Result = result,
                    MessageText = errMessage
                };
                return Response;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
                throw ex;
            }
        }

        /// <summary>
        /// Handles a posted image list. pUploadToBookingCom is handed to the list overload of
        /// UploadGalleryImages, and the response ID echoes the channel property.
        /// </summary>
        [HttpPost]
        public Structs.ResponseStruct UploadBookingsComGalleryImages(List<ChannelManagementStructs.ImageStruct> pImages, int pVenueID, int pChannelPropertyID, bool pUploadToBookingCom, int pActiveUserID)
        {

            string errMessage;
            bool result;
            Structs.ResponseStruct Response;
            try
            {
                result = BookingsCom.UploadGalleryImages(pImages, pVenueID, pChannelPropertyID,
                    pActiveUserID, pUploadToBookingCom, out errMessage);

                Response = new Structs.ResponseStruct()
                {
                    ID = pChannelPropertyID,
                    Result = result,
                    MessageText = errMessage
                };
                return Response;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
                throw ex;
            }
        }

        /// <summary>
        /// This is the only HttpGet action in the class. Its arguments are simple types, so Web API
        /// binds them from the query string, and it calls the UploadGalleryImages overload that
        /// takes no image list.
        /// </summary>
        [HttpGet]
        public Structs.ResponseStruct UploadGalleryImagesToChannel(int pVenueID, int pChannelPropertyID, int pActiveUserID)
        {
            string errMessage;
            bool result;
            Structs.ResponseStruct Response;
            try
            {
                result = BookingsCom.UploadGalleryImages(pVenueID, pChannelPropertyID,
                    pActiveUserID, out errMessage);

                Response = new Structs.ResponseStruct()
                {
                    ID = pChannelPropertyID,
                    Result = result,
                    MessageText = errMessage
                };
                return Response;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
                throw ex;
            }
        }

        /// <summary>
        /// Single-image variant of the gallery upload. Unlike the list overloads, it receives no
        /// acting user.
        /// </summary>
        [HttpPost]
        public Structs.ResponseStruct UploadGalleryImage(ChannelManagementStructs.ImageStruct pImage, int pVenueID, int pChannelPropertyID)
        {
            string errMessage;
            bool result;
            Structs.ResponseStruct Response;
            try
            {
                result = BookingsCom.UploadGalleryImage(pImage, pVenueID, pChannelPropertyID,
                    out errMessage);

                Response = new Structs.ResponseStruct()
                {
                    ID = pChannelPropertyID,
                    Result = result,
                    MessageText = errMessage
                };
                return Response;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
                throw ex;
            }
        }

        /// <summary>
        /// Saves channel property details. The response ID comes from the out channelPropertyID, so
        /// it carries the ID reported by the save rather than any ID from the request.
        /// </summary>
        [HttpPost]
        public Structs.ResponseStruct SaveChannelPropertyInfo(ChannelManagement.Classes.ChannelProperty pChannelProperty)
        {
            string errMessage;
            int channelPropertyID;
            bool success;
            Structs.ResponseStruct Response;

            try
            {
                success = ChannelManagement.ChannelProperty.SaveChannelPropertyInfo(pChannelProperty, out errMessage, out channelPropertyID);

                Response = new Structs.ResponseStruct()
                {
                    ID = channelPropertyID,
                    Result = success,
                    MessageText = errMessage
                };
                return Response;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
                throw ex;
            }
        }

        /// <summary>
        /// Saves venue attractions through ChannelProperty and returns its bool. SdlAttractions is
        /// the SdlUtils type, per the using alias at the top.
        /// </summary>
        [HttpPost]
        public bool SaveVenueAttractions(List<SdlAttractions> pAttractions)
        {
            try
            {
                return ChannelManagement.ChannelProperty.SaveVenueAttractions(pAttractions);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
                throw ex;
            }
        }

        /// <summary>
        /// Saves fee policies with no channel argument. UploadVenueFeePolicies below also takes
        /// pChannelID and returns an error message, and both go through SdlFeePolicies.
        /// </summary>
        [HttpPost]
        public bool SaveVenueFeePolicies(List<SdlFeePolicies> pFeePolicies)
        {
            try
            {
                return SdlFeePolicies.SaveVenueFeePolicies(pFeePolicies);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
                throw ex;
            }
        }

        [HttpPost]
        public Structs.ResponseStruct UploadVenueFeePolicies(List<SdlFeePolicies> pFeePolicies, int pChannelID)
        {
            string errMessage;
            bool result;
            Structs.ResponseStruct Response;
            try
            {
                result = SdlFeePolicies.UploadVenueFeePolicies(pFeePolicies, pChannelID, out errMessage);
                Response = new Structs.ResponseStruct()
                {
                    ID = -1,
                    Result = result,
                    MessageText = errMessage
                };
                return Response;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
                throw ex;
            }
        }

        /// <summary>
        /// Uploads discounts for a channel property. ChannelDiscount is the
        /// ChannelManagement.Classes type, per the alias at the top.
        /// </summary>
        [HttpPost]
        public Structs.ResponseStruct UploadChannelDiscounts(List<ChannelDiscount> pDiscounts, int pChannelPropertyID, int pVenueID, int pChannelID)
        {
            string errMessage;
            bool result;
            Structs.ResponseStruct Response;

            try
            {
                result = BookingsCom.UploadChannelDiscounts(pDiscounts, pChannelPropertyID, pVenueID, pChannelID, out errMessage);

                Response = new Structs.ResponseStruct()
                {
                    ID = -1,
                    Result = result,
                    MessageText = errMessage,
                    CaptionText = string.Empty
                };
                return Response;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
                throw ex;
            }
        }

        /// <summary>
        /// Uploads room-type descriptions for one product type of a venue on a channel, returning
        /// ID -1 and an empty caption.
        /// </summary>
        [HttpPost]
        public Structs.ResponseStruct UploadRoomTypeDescriptions(List<ChannelManagement.Classes.RoomTypeDescription> pDescriptions,
            int pVenueID, int pProductTypeID, int pChannelID)
        {
            string errMessage;
            bool result;
            Structs.ResponseStruct Response;

            try
            {
                result = BookingsCom.UploadRoomTypeDescriptions(pDescriptions, pVenueID, pProductTypeID, pChannelID, out errMessage);

                Response = new Structs.ResponseStruct()
                {
                    ID = -1,
                    Result = result,
                    MessageText = errMessage,
                    CaptionText = string.Empty
                };
                return Response;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
                throw ex;
            }
        }

        /// <summary>
        /// pChannelProperty is an int ID here despite its name, and it is passed between the venue
        /// and product type arguments.
        /// </summary>
        [HttpPost]
        public Structs.ResponseStruct UploadRoomTypeExpectations(List<RoomTypeExpectation> pExpectations,
            int pVenueID, int pChannelProperty, int pProductTypeID, int pChannelID)
        {
            string errMessage;
            bool result;
            Structs.ResponseStruct Response;

            try
            {
                result = BookingsCom.UploadRoomTypeExpectations(pExpectations, pVenueID, pChannelProperty, pProductTypeID, pChannelID, out errMessage);

                Response = new Structs.ResponseStruct()
                {
                    ID = -1,
                    Result = result,
                    MessageText = errMessage,
                    CaptionText = string.Empty
                };
                return Response;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
                throw ex;
            }
        }

        /// <summary>
        /// Saves a restaurant for a venue. SdlRestaurant is the SdlUtils type, per the alias.
        /// </summary>
        [HttpPost]
        public bool SaveVenueRestaurant(SdlRestaurant pRestaurant, int pVenueID)
        {
            try
            {
                return ChannelManagement.ChannelProperty.SaveVenueRestaurant(pRestaurant, pVenueID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
                throw ex;
            }
        }

        /// <summary>
        /// Returns the BookingComRoomTypeMapping that BookingsCom.GetRoomTypeMatch builds from the
        /// posted room types for this venue, channel and property.
        /// </summary>
        [HttpPost]
        public BookingsCom.BookingComRoomTypeMapping GetBookingComRoomTypeMatch(List<WebRoomType> pChannelRooms, int pVenueID, int pChannelID, int pChannelPropertyID)
        {
            try
            {
                return ChannelManagement.Channels.BookingsCom.GetRoomTypeMatch(pChannelRooms, pVenueID, pChannelID, pChannelPropertyID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
                throw ex;
            }
        }
        #region Semper
        /// <summary>
        /// Agent upload is the only Semper call here that needs an instance. A new Semper is built
        /// from the venue and channel on each request and dropped after UploadAgents returns.
        /// </summary>
        [HttpPost]
        public Structs.ResponseStruct UploadSemperChannelAgents(int pVenueID, int pChannelID, List<SdlAgent> pAgents)
        {
            try
            {
                return new Semper(pVenueID, pChannelID).UploadAgents(pAgents);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
                throw ex;
            }
        }

        /// <summary>
        /// Specials use a static Semper method. The extra-products upload below is also static and
        /// takes no channel ID.
        /// </summary>
        [HttpPost]
        public Structs.ResponseStruct UploadSemperChannelSpecials(List<ChannelManagementStructs.LordaliaActiveSpecial> pSpecials, int pVenueID, int pChannelID, int pActiveUserID)
        {
            try
            {
                return Semper.UploadSpecials(pSpecials, pVenueID, pChannelID, pActiveUserID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
                throw ex;
            }
        }

        [HttpPost]
        public Structs.ResponseStruct UploadSemperChannelExtraProducts(List<Semper.ExtraProductDetails> pExtraProducts, int pVenueID, int pActiveUserID)
        {
            try
            {
                return Semper.UploadExtraProducts(pExtraProducts, pVenueID, pActiveUserID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
                throw ex;
            }
        }
        #endregion
        /* End Channel Management API */

        [HttpPost]
        public int SaveOnlineOrder(OnlineOrder pOrder)
        {
            // Saves the posted order and returns its OrderID, which is read after save() so that
            // an ID set while saving is returned. If save() returns false, the action returns -1.
            try
            {
                return (pOrder.save() == true ? pOrder.OrderID : -1);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
                throw ex;
            }
        }

        [HttpPost]
        public string CreateOnlineOrderPOSTable(OnlineOrder pOrder)
        {
            try
            {
                // Only OrderID is taken from the posted order. A new OnlineOrder is constructed
                // from that ID and converted, so the posted object's other fields are not used.
                OnlineOrder tSavedOrder = new OnlineOrder(pOrder.OrderID);

                return tSavedOrder.ConvertToPOSTable();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
                throw ex;
            }
        }

        [HttpPost]
        public List<Structs.ReservationManagementStruct> LoadOnlineReservations(Structs.ReservationManagementFilterStruct pFilterData)
        {
            try
            {
                // Returns the online reservations that SdhReservation.LoadOnlineReservations
                // selects for the posted filter struct.
                return SdhReservation.LoadOnlineReservations(pFilterData);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
                throw ex;
            }
        }


        /// <summary>
        /// Removal and saving of allocations take the same arguments and both go through
        /// AllocationsClass, returning its bool.
        /// </summary>
        [HttpPost]
        public bool RemoveAllocations(List<Allocation> pAllocations, int pActiveUserID)
        {
            try
            {
                return AllocationsClass.RemoveAllocations(pAllocations, pActiveUserID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
                throw ex;
            }
        }

        [HttpPost]
        public bool SaveAllocations(List<Allocation> pAllocations, int pActiveUserID)
        {
            try
            {
                return AllocationsClass.SaveAllocations(pAllocations, pActiveUserID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
                throw ex;
            }
        }

        [HttpPost]
        public Structs.ResponseStruct MoveReservationToTempStorage(List<int> pReservationIDs, int pActiveUserID)
        {
            try
            {
                // Returns TempStorageClass's response struct unchanged, including its ID and
                // message.
                return TempStorageClass.MoveToTempStorage(pReservationIDs, pActiveUserID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
                throw ex;
            }
        }

        /// <summary>
        /// All three blocked-room actions go through BlockedRoomsClass with the acting user.
        /// ChangeBlockedRoomsDates passes one pFromDate and pToDate range for the listed blocked
        /// rooms.
        /// </summary>
        [HttpPost]
        public bool RemoveBlockedRooms(List<Structs.BlockedReservation> pBlockedRooms, int pActiveUserID)
        {
            try
            {
                return BlockedRoomsClass.RemoveBlockedRooms(pBlockedRooms, pActiveUserID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
                throw ex;
            }
        }

        [HttpPost]
        public bool ChangeBlockedRoomsDates(List<Structs.BlockedReservation> pBlockedRooms, DateTime pFromDate, DateTime pToDate, int pActiveUserID)
        {
            try
            {
                return BlockedRoomsClass.ChangeDates(pBlockedRooms, pFromDate, pToDate, pActiveUserID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
                throw ex;
            }
        }

        [HttpPost]
        public bool SaveBlockedRooms(List<Structs.BlockedReservation> pBlockedRooms, Enums.ShAppTypes pCurrentApp, int pActiveUserID)
        {
            try
            {
                // Calls BlockRooms and also passes the current application type, which the remove
                // and date-change actions do not receive.
                return BlockedRoomsClass.BlockRooms(pBlockedRooms, pCurrentApp, pActiveUserID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
                throw ex;
            }
        }

        #region Rates
        #region Calendar display rates
        /// <summary>
        /// Replaces the calendar-display rate names with the posted rate name IDs through
        /// Rates.UpdateCalendarDisplayRates.
        /// </summary>
        [HttpPost]
        public bool SaveCalendarDisplayRates(List<int> pRateNameIDs, int pActiveUserID)
        {
            try
            {
                return ChannelManagement.Rates.UpdateCalendarDisplayRates(pRateNameIDs, pActiveUserID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
                throw ex;
            }
        }
        #endregion


        /// <summary>
        /// Deactivates the listed rate rules for one public rate in a venue and channel, returning
        /// the Rates call's bool.
        /// </summary>
        [HttpPost]
        public bool DeActivateRateRules(List<int> pRateRuleIDs, int pPublicRateID, int pVenueID, int pChannelID, int pActiveUserID)
        {
            try
            {
                return ChannelManagement.Rates.DeActivateRateRules(pRateRuleIDs, pPublicRateID, pVenueID, pChannelID, pActiveUserID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
                throw ex;
            }
        }

        /// <summary>
        /// Uploads a RateRules object for a venue, channel and channel property, returning the bool
        /// from Rates.UploadRateRules.
        /// </summary>
        [HttpPost]
        public bool UploadRateRules(ChannelManagement.Rates.RateRules pData, int pVenueID, int pChannelID, int pChannelPropertyID, int pActiveUserID)
        {
            try
            {
                return ChannelManagement.Rates.UploadRateRules(pData, pVenueID, pChannelID, pChannelPropertyID, pActiveUserID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
                throw ex;
            }
        }
        #endregion
    }
}
