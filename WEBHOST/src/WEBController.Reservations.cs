/*
 * Exposes web API actions that hand each request to channel, reservation, calendar, accounting,
 * pricing and inventory classes and return their results unchanged. Every action wraps its work in
 * a try/catch that logs the exception under SDLRUN and rethrows it, so the caller still receives
 * the failure. The inventory actions catch only ApplicationException, so any other exception type
 * leaves them without being logged here. The two check-in actions decode an optional base64 photo,
 * store it as an image and put the new image ID on the check-in record before saving it. The
 * pricing actions create a fresh SdhTransactionGenerate for each request and read the charges it
 * builds, so no generator state carries over between calls.
 */
#region

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Web.Http;
using ChannelManagement;
using Newtonsoft.Json.Linq;
using SBase;
using SdlUtils;
using SdlUtils.Enums;
using SdlUtils.PmsInvoice;
using SdlUtils.Structs;
using Utils = SBase.Utils;
using LogType = SBase.Utils.LogType;
using CalendarType = SdlUtils.CalendarClass.CalendarType;
using GoodsReturnDetailsStruct = SdlUtils.Structs.GoodsReturnDetailsStruct;
using MoveReservationStruct = SdlUtils.Structs.MoveReservationStruct;
using PriceParamsStruct = SdlUtils.Structs.PriceParamsStruct;
using PurchaseOrderDetailsStruct = SdlUtils.Structs.PurchaseOrderDetailsStruct;
using ReAllocateTransData = SdlUtils.Structs.ReAllocateTransData;
using RecipeCostingsResult = SdlUtils.Structs.RecipeCostingsResult;
using RecipeCostingsStruct = SdlUtils.Structs.RecipeCostingsStruct;
using RecipeStruct = SdlUtils.Structs.RecipeStruct;
using ResponseStruct = SdlUtils.Structs.ResponseStruct;
using ChargeProductTransStruct = SdlUtils.Structs.ChargeProductTransStruct;
using SHDBankingTransaction = SdlUtils.Structs.SHDBankingTransaction;
using EnforcedFieldEnum = SdlUtils.Enums.EnforcedFieldEnum;
using DetailsStruct = SdlUtils.Structs.DetailsStruct;

#endregion

namespace WEBHOST
{
    public partial class WEBController : ApiController
    {
        #region Channel Methods


        /// <summary>
        /// Builds a Rates object scoped to one venue, channel and channel property, and uploads the
        /// rate rows under the acting user's ID.
        /// </summary>
        [HttpPost]
        public ResponseStruct UploadVenueChannelRates(List<RatesSetup> pData, int pVenueID, int pChannelID, int pChannelPropertyID, int pActiveUserID)
        {
            try
            {
                return new Rates(pVenueID, pChannelID, pChannelPropertyID).UploadVenueChannelRates(pData, pActiveUserID);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, SBase.Utils.LogType.SDLRUN);
                // A bare throw rethrows the same exception with its stack trace intact after
                // logging. Every catch block below follows this pattern, so the client sees the
                // original failure rather than a default result.
                throw;
            }
        }

        /// <summary>
        /// Calls the static Semper upload with the venue and channel IDs; no channel property ID is
        /// involved for this channel.
        /// </summary>
        [HttpPost]
        public ResponseStruct UploadSemperChannelRoomTypes(List<ChannelManagement.Channels.Semper.RoomTypeDetails> pData, int pVenueID, int pChannelID, int pActiveUserID)
        {
            try
            {
                return ChannelManagement.Channels.Semper.UploadRoomTypes(pData, pVenueID, pChannelID);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, SBase.Utils.LogType.SDLRUN);
                throw;
            }
        }

        /// <summary>
        /// Uploads the image set for the Semper channel, keyed by venue only.
        /// </summary>
        [HttpPost]
        public ResponseStruct UploadSemperChannelImages(ChannelManagement.Channels.Semper.SemperChannelImages pData, int pVenueID, int pActiveUserID)
        {
            try
            {
                return ChannelManagement.Channels.Semper.UploadImages(pData, pVenueID);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, SBase.Utils.LogType.SDLRUN);
                throw;
            }
        }

        /// <summary>
        /// Sends the guest field settings that the Semper channel should enforce for the venue.
        /// </summary>
        [HttpPost]
        public ResponseStruct UploadSemperChannelEnforcedFieldSettings(ChannelManagement.Channels.Semper.SemperGuestFieldSettings pData, int pVenueID, int pActiveUserID)
        {
            try
            {
                return ChannelManagement.Channels.Semper.UploadEnforcedFieldSettings(pData, pVenueID);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, LogType.SDLRUN);
                throw;
            }
        }

        /// <summary>
        /// Saves the channel contract through VenueChannels, attributing the change to the acting
        /// user.
        /// </summary>
        [HttpPost]
        public ResponseStruct SaveContractAgreement(SPMS2CRS.ChannelContracts.ContractDetailsStruct pContractDetails, int pActiveUserID)
        {
            try
            {
                return VenueChannels.SaveContractAgreement(pContractDetails, pActiveUserID);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, LogType.SDLRUN);
                throw;
            }
        }

        /// <summary>
        /// Uploads room setups through a Rooms object scoped like the rates upload, and always
        /// passes the constant true as the last argument.
        /// </summary>
        [HttpPost]
        public ResponseStruct UploadRoomsToChannel(List<ChannelManagementStructs.RoomsSetup> pData, int pVenueID, int pChannelID, int pChannelPropertyID, int pActiveUserID)
        {
            try
            {
                return new Rooms(pVenueID, pChannelID, pChannelPropertyID).UploadRoomsToChannel(pData, pActiveUserID, true);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, SBase.Utils.LogType.SDLRUN);
                throw;
            }
        }

        /// <summary>
        /// Constructs Venue with the given venue ID and -1 as its second argument before uploading
        /// the channel list.
        /// </summary>
        [HttpPost]
        public ResponseStruct UploadVenueChannels(List<UploadVenueChannelModel> pData, int pVenueID, int pActiveUserID)
        {
            try
            {
                return new Venue(pVenueID, -1).UploadVenueChannels(pData, pActiveUserID);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, LogType.SDLRUN);
                throw;
            }
        }

        /// <summary>
        /// The venue ID comes from the payload itself, so a null pVenue throws a
        /// NullReferenceException here, which is then logged and rethrown.
        /// </summary>
        [HttpPost]
        public ResponseStruct UploadVenueDetails(SdlVenueInfo pVenue, int pActiveUserID)
        {
            try
            {
                return new Venue(pVenue.VenueID, -1).UploadVenueDetails(pVenue, pActiveUserID);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, LogType.SDLRUN);
                throw;
            }
        }

        #endregion Channel Methods

        #region Reservation Methods

        /// <summary>
        /// Returns true whenever ChangeGroupAllocation completes. A failure reaches the client only
        /// as an exception, never as false.
        /// </summary>
        [HttpPost]
        public bool ChangeGroupAllocation(int pGroupResID, bool pChargeMaster, int pActiveUserID)
        {
            try
            {
                SdhTransaction.ChangeGroupAllocation(pGroupResID, pChargeMaster, pActiveUserID);
                return true;
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, LogType.SDLRUN);
                throw;
            }
        }

        /// <summary>
        /// Returns the split result from SdhTransaction directly.
        /// </summary>
        [HttpPost]
        public bool SplitBillingAccountTransactions(SplitTransData pData, int pActiveUserID)
        {
            try
            {
                return SdhTransaction.SplitBillingAccountTransactions(pData, pActiveUserID);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, LogType.SDLRUN);
                throw;
            }
        }

        /// <summary>
        /// Passes the original reservation ID together with the reallocation data to
        /// SdhTransaction.
        /// </summary>
        [HttpPost]
        public bool ReAllocateTransToBillingAccount(ReAllocateTransData pData, int pOrigionalReservationID, int pActiveUserID)
        {
            try
            {
                return SdhTransaction.ReAllocateTransactionsToBillingAccount(pData, pOrigionalReservationID, pActiveUserID);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, LogType.SDLRUN);
                throw;
            }
        }

        /// <summary>
        /// Saves the reservation's deposit values and returns the success flag as reported by
        /// SdhReservation.
        /// </summary>
        [HttpPost]
        public bool SaveReservationDepositValues(ReservationDepositValues pResDepositVals)
        {
            try
            {
                return SdhReservation.SaveDepositValues(pResDepositVals);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, LogType.SDLRUN);
                throw;
            }
        }

        /// <summary>
        /// Loads calendar reservations for the date range and calendar type, restricted to the
        /// given product IDs.
        /// </summary>
        [HttpPost]
        public List<CalendarClass.CalendarReservation> LoadAllCalendarReservations(DateTime pStartDate, DateTime pEndDate, CalendarType pCalendarType, List<int> pProductIDs)
        {
            try
            {
                return CalendarClass.LoadAllReservations(pStartDate, pEndDate, pCalendarType, pProductIDs);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, LogType.SDLRUN);
                throw;
            }
        }

        /// <summary>
        /// Returns the integer that ConvertToReservation produces, and forwards the charge-master
        /// flag and terminal along with the user.
        /// </summary>
        [HttpPost]
        public int ConvertQuoteToReservation(SdhQuote pQuote, int pActiveUserID, string pActiveTerminalID, bool pChargeMaster)
        {
            try
            {
                return SdhQuote.ConvertToReservation(pQuote, pActiveUserID, pActiveTerminalID, pChargeMaster);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, LogType.SDLRUN);
                throw;
            }
        }

        /// <summary>
        /// Replaces the old product with the new product on the quote identified by pQuoteID.
        /// </summary>
        [HttpPost]
        public bool ChangeQuoteTransactionID(int pQuoteID, int pOldProductID, int pNewProductID)
        {
            try
            {
                return SdhQuote.ChangeQuoteTransID(pQuoteID, pOldProductID, pNewProductID);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, LogType.SDLRUN);
                throw;
            }
        }

        /// <summary>
        /// The generator is bound to the terminal, and ChargeQuote returns the list of transactions
        /// it builds.
        /// </summary>
        [HttpPost]
        public List<SdhTransaction> ChargeQuote(SdhQuote pQuote, int pActiveUserID, string pActiveTerminalID)
        {
            try
            {
                return new SdhTransactionGenerate(pActiveTerminalID).ChargeQuote(pQuote, pActiveUserID);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, LogType.SDLRUN);
                throw;
            }
        }

        /// <summary>
        /// CustomRateID is read after Save, so any ID that Save assigns is what gets returned. A
        /// value of -1 means Save returned false.
        /// </summary>
        [HttpPost]
        public int SaveCustomRates(SdhCustomRate pCustomRate)
        {
            try
            {
                if (pCustomRate.Save())
                    return pCustomRate.CustomRateID;
                return -1;
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, LogType.SDLRUN);
                throw;
            }
        }

        /// <summary>
        /// Every identifying value (account, reservation, product, payment) and the cash-sale flag
        /// are passed straight through to SdhTransaction.
        /// </summary>
        [HttpPost]
        public SdhTransaction SaveNewTransaction(SdhTransaction pTran, int pAccountID, int pResID, int pProductID, int pPaymentID, bool pIsCashSale, int pActiveUserID)
        {
            try
            {
                return SdhTransaction.SaveNewTransaction(pTran, pAccountID, pResID, pProductID, pPaymentID, pIsCashSale, pActiveUserID);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, LogType.SDLRUN);
                throw;
            }
        }

        /// <summary>
        /// Stores a banking (internet credit card) transaction and returns the flag reported by
        /// SdhTransaction.
        /// </summary>
        [HttpPost]
        public bool SaveInternetCCTransaction(SHDBankingTransaction pTran)
        {
            try
            {
                return SdhTransaction.SaveInternetCCTransaction(pTran);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, LogType.SDLRUN);
                throw;
            }
        }


        /// <summary>
        /// Saves the attachment through the static SdlAttachment.Save.
        /// </summary>
        [HttpPost]
        public bool SaveAttachmentWeb(SdlAttachment pAttachment)
        {
            try
            {
                return SdlAttachment.Save(pAttachment);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, LogType.SDLRUN);
                throw;
            }
        }
        /// <summary>
        /// Generates the guest details document for the reservation and listed contacts,
        /// distinguishing pre-check-in and e-guest cases through the two flags.
        /// </summary>
        [HttpPost]
        public bool AttachCheckInDocument(int pReservationID, List<int> pContactIDS, bool pIsPreCheckIn, bool pIsEGuest)
        {
            try
            {
                return SdhReservationCheckIn.GenerateGuestDetailsDocument(pReservationID, pContactIDS, pIsPreCheckIn, pIsEGuest);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, LogType.SDLRUN);
                throw;
            }
        }
        /// <summary>
        /// Stores the guest's optional photo first, then saves the registration form. A bad photo
        /// never blocks the form save.
        /// </summary>
        [HttpPost]
        public bool SaveEGuestRegForm(SdhReservationCheckIn pEGuestData)
        {
            try
            {
                // Photo is reset to -1 before any decoding, so a missing, invalid or unsaved photo
                // always leaves the record with -1 rather than a value the client supplied.
                pEGuestData.Photo = -1;
                if (!String.IsNullOrEmpty(pEGuestData.PhotoString))
                {
                    try
                    {
                        Utils.WriteLog("Camera Photo: " + pEGuestData.PhotoString, Utils.LogType.RES);

                        // Convert.FromBase64String throws FormatException on malformed text, and
                        // Bitmap throws ArgumentException when the bytes are not an image. The
                        // inner catch below handles both cases.
                        var image = new Bitmap(new MemoryStream(Convert.FromBase64String(pEGuestData.PhotoString)));

                        if (image != null)
                        {
                            var sdlImage = new SdlImage();
                            // The image object is loaded with -1 before the bitmap is assigned and
                            // saved. ImageID is read only after Save has run.
                            sdlImage.Load(-1);
                            sdlImage.Image = image;
                            sdlImage.Save();

                            pEGuestData.Photo = sdlImage.ImageID;
                        }
                    }
                    catch (Exception e)
                    {
                        // Photo errors are logged under RES and swallowed, so execution continues
                        // to the form save with Photo still at -1.
                        Utils.WriteLog("Error saving photo for Reservation, Check In App! " + e, Utils.LogType.RES);
                    }
                }
                // Save returns a number, and anything above zero counts as success. For example, a
                // return of 0 or -1 makes this action report false.
                return pEGuestData.Save(false, true) > 0;
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, LogType.SDLRUN);
                throw;
            }
        }
        /// <summary>
        /// Uses the same photo handling as SaveEGuestRegForm, but passes pPreCheckIn as the first
        /// Save flag and false as the second. It returns Save's integer directly instead of
        /// converting it to a bool.
        /// </summary>
        [HttpPost]
        public int ReservationCheckIn(SdhReservationCheckIn pResCheckIn, bool pPreCheckIn)
        {
            try
            {
                pResCheckIn.Photo = -1;
                if (!String.IsNullOrEmpty(pResCheckIn.PhotoString))
                {
                    try
                    {
                        Utils.WriteLog("Camera Photo: " + pResCheckIn.PhotoString, Utils.LogType.RES);

                        var image = new Bitmap(new MemoryStream(Convert.FromBase64String(pResCheckIn.PhotoString)));

                        if (image != null)
                        {
                            var sdlImage = new SdlImage();
                            sdlImage.Load(-1);
                            sdlImage.Image = image;
                            sdlImage.Save();

                            pResCheckIn.Photo = sdlImage.ImageID;
                        }
                    }
                    catch (Exception e)
                    {
                        // The photo failure is only logged, and the check-in save below still runs
                        // with Photo set to -1.
                        Utils.WriteLog("Error saving photo for Reservation, Check In App! " + e, Utils.LogType.RES);
                    }
                }
                return pResCheckIn.Save(pPreCheckIn, false);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, LogType.SDLRUN);
                throw;
            }
        }
        /// <summary>
        /// Saves the check-out details and returns Save's flag.
        /// </summary>
        public bool ReservationCheckOut(SdhReservationCheckOut pCheckOutDetails)
        {
            try
            {
                return pCheckOutDetails.Save();
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, LogType.SDLRUN);
                throw;
            }
        }

        /// <summary>
        /// Saves device information and returns the execute info that Devices.Save produces.
        /// </summary>
        [HttpPost]
        public Devices.DeviceExecuteInfo SaveDeviceInfo(Devices.DeviceInfo pDeviceInfo)
        {
            try
            {
                return Devices.Save(pDeviceInfo);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, LogType.SDLRUN);
                throw;
            }
        }

        /// <summary>
        /// Saves a quote or waitlist entry and returns its ID, or -1 when Save fails.
        /// </summary>
        [HttpPost]
        public int SaveQuote(SdhQuote pQuote, int pActiveUserID)
        {
            try
            {
                // Newness has to be captured before Save because QuoteID is read again after it.
                // Any ID of 0 or below counts as new.
                var newQ = pQuote.QuoteID <= 0;
                if (pQuote.Save())
                {
                    if (newQ)
                        SdlActivityLog.AddActivity("User created " + (pQuote.IsWaitlist ? "waitlist" : "quote") + " # " + pQuote.QuoteID.ToString(), ActivityCategory.Reservation, -1, pActiveUserID);
                    return pQuote.QuoteID;
                }
                return -1;
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, LogType.SDLRUN);
                throw;
            }
        }


        /// <summary>
        /// Counting runs on SdlCache.ActiveVenue, so the result reflects whichever venue the cache
        /// currently holds as active.
        /// </summary>
        [HttpPost]
        public Dictionary<int, int> CountReservationsOnProduct(List<int> pProductIDs, DateTime pDateArrival, DateTime pDateDeparture)
        {
            try
            {
                return SdlCache.ActiveVenue.CountReservationsOnProduct(pProductIDs, pDateArrival, pDateDeparture);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, LogType.SDLRUN);
                throw;
            }
        }

        /// <summary>
        /// The billing account is passed as a new BillAccount with only AccountID set, along with
        /// the reservation's original arrival date.
        /// </summary>
        [HttpPost]
        public List<SdhTransaction> ChargeReservationForInvoice(string pActiveTerminalID, SdhReservation pRes, int pBillingAccountID, int pActiveUserID, DateTime pOriginalDateArrival)
        {
            try
            {
                var gen = new SdhTransactionGenerate(pActiveTerminalID);
                return gen.ChargeReservationForInvoice(pRes, new BillAccount { AccountID = pBillingAccountID }, pActiveUserID, pOriginalDateArrival);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, LogType.SDLRUN);
                throw;
            }
        }

        #endregion

        #region Calendar Methods

        /// <summary>
        /// Saves the user's calendar display properties and returns the save flag.
        /// </summary>
        [HttpPost]
        public bool UpdateUsersCalendarProperties(CalendarClass.CalendarProperties pCalendarSettings)
        {
            try
            {
                return CalendarClass.SaveUsersCalendarProperties(pCalendarSettings);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, LogType.SDLRUN);
                throw;
            }
        }

        #endregion

        #region SdhReservation Methods

        /// <summary>
        /// Cancels the reservation with a deposit deduction. The flags choose whether a guest
        /// payment is processed and whether everything is reversed.
        /// </summary>
        [HttpPost]
        public bool ProcessDeductDepositReservationCancelation(SdhReservation pReservation, string pReason, bool pProcessGuestPayment, bool pReverseAll, int pActiveUserID)
        {
            try
            {
                return SdhReservation.ProcessDeductDepositCancelation(pReservation, pReason, pProcessGuestPayment, pReverseAll, pActiveUserID);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, LogType.SDLRUN);
                throw;
            }
        }

        /// <summary>
        /// Moves the reservation as described by the move details and returns the ResponseStruct
        /// from SdhReservation.
        /// </summary>
        [HttpPost]
        public ResponseStruct MoveReservation(MoveReservationStruct pMoveResDetails, int pActiveUserID)
        {
            try
            {
                return SdhReservation.MoveReservationTo(pMoveResDetails, pActiveUserID);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, LogType.SDLRUN);
                throw;
            }
        }

        /// <summary>
        /// Records the reservation in the user's recent folio list.
        /// </summary>
        [HttpPost]
        public bool AddRecentFolio(int pReservationID, int pUserID)
        {
            try
            {
                return SdlUser.AddRecentFolio(pReservationID, pUserID);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, LogType.SDLRUN);
                throw;
            }
        }

        /// <summary>
        /// Both pDoChecks and pDoAutomatedEntries are forwarded unchanged to SdhReservation.Save.
        /// </summary>
        [HttpPost]
        public ResponseStruct SaveReservation(SdhReservation pRes, int pActiveUserID, bool pDoChecks, bool pDoAutomatedEntries)
        {
            try
            {
                return SdhReservation.Save(pRes, pActiveUserID, pDoChecks, pDoAutomatedEntries);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, LogType.SDLRUN);
                throw;
            }
        }

        /// <summary>
        /// Runs all reservation checks and returns their result. This action calls no save.
        /// </summary>
        [HttpPost]
        public ResponseStruct ReservationDoAllChecks(SdhReservation pRes)
        {
            try
            {
                return pRes.DoAllChecks();
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, LogType.SDLRUN);
                throw;
            }
        }

        /// <summary>
        /// Runs only the enforced-field check on the reservation and returns its outcome.
        /// </summary>
        [HttpPost]
        public ResponseStruct CheckEnforcedFields(SdhReservation pRes)
        {
            try
            {
                return pRes.CheckEnforcedFields();
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, LogType.SDLRUN);
                throw;
            }
        }

        #endregion

        #region Accounting Methods

        /// <summary>
        /// Applies the accounting data from the JSON object. It returns a fixed success text, or
        /// otherwise the error text produced by the update.
        /// </summary>
        [HttpPost]
        public string UpdateAccountingData(JObject pAccountingData)
        {
            try
            {
                // Starts empty because it is filled through the out parameter of
                // UpdateAccountingData.
                var error = string.Empty;
                var result = SdlAccountingExports.UpdateAccountingData(pAccountingData, out error);
                // This log line is written on every call, including successful ones, when the
                // error text may still be empty.
                Utils.WriteLog("message" + error, Utils.LogType.SYSTEM);
                // Callers tell success from failure only by the returned string. For example, a
                // failed update with error "X" returns "X".
                return result ? "SuccessFully Updated" : error;
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, LogType.SDLRUN);
                throw;
            }
        }
        #endregion

        #region Common Methods

        /// <summary>
        /// GetPerPersonPrice does not return the charges; they are read afterwards from
        /// mChargeTransactions on the same generator. The call must therefore come before the read,
        /// and both must use one instance.
        /// </summary>
        [HttpPost]
        public List<SdhTransaction> GetPerPersonPrice(SdlUtils.Structs.PriceParamsStruct pParams)
        {
            try
            {
                var transGen = new SdhTransactionGenerate(pParams.ActiveTerminalID);
                // The adult count and the three child category counts are passed through so the
                // price reflects the occupancy.
                transGen.GetPerPersonPrice(pParams.RateNameID, pParams.ProductID, pParams.EffectiveDate, pParams.Adults, pParams.Child1, pParams.Child2, pParams.Child3, pParams.ReservationID, pParams.CustomRateID, pParams.IsFromCasualSaleWizard);
                return transGen.mChargeTransactions;
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, LogType.SDLRUN);
                throw;
            }
        }

        /// <summary>
        /// Same call-then-read pattern as GetPerPersonPrice, but without occupancy counts, because
        /// the price is per unit.
        /// </summary>
        [HttpPost]
        public List<SdhTransaction> GetPerUnitPrice(SdlUtils.Structs.PriceParamsStruct pParams)
        {
            try
            {
                var transGen = new SdhTransactionGenerate(pParams.ActiveTerminalID);
                transGen.GetPerUnitPrice(pParams.RateNameID, pParams.ProductID, pParams.EffectiveDate, pParams.ReservationID, pParams.CustomRateID, pParams.IsFromCasualSaleWizard);
                return transGen.mChargeTransactions;
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, LogType.SDLRUN);
                throw;
            }
        }

        /// <summary>
        /// Builds charge transactions for the product described by pChargeInfo, using a generator
        /// bound to the terminal.
        /// </summary>
        [HttpPost]
        public List<SdhTransaction> ChargeProduct(ChargeInfo pChargeInfo, string pActiveTerminalID)
        {
            try
            {
                var transGen = new SdhTransactionGenerate(pActiveTerminalID);
                return transGen.ChargeProduct(pChargeInfo);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, LogType.SDLRUN);
                throw;
            }
        }


        /// <summary>
        /// Saves the charge items against the account and contact. The repeat-charges flag and
        /// terminal number are passed through unchanged.
        /// </summary>
        [HttpPost]
        public ResponseStruct SaveChargeProductTransactions(List<ChargeProductTransStruct> pChargeItems, int pAccountID, int pContactID, string pTerminalNo, bool pRepeatCharges, int pActiveUserID)
        {
            try
            {
                return SdhTransaction.SaveChargeProductTransactions(pChargeItems, pAccountID, pContactID, pTerminalNo, pRepeatCharges, pActiveUserID);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, LogType.SDLRUN);
                throw;
            }
        }

        /// <summary>
        /// Charges the reservation described by pChargeInfo. pCheckTranExist and pNoLongStay are
        /// forwarded to the generator.
        /// </summary>
        [HttpPost]
        public List<SdhTransaction> ChargeReservation(string pActiveTerminalID, int pActiveUserID, bool pCheckTranExist, bool pNoLongStay, ChargeInfo pChargeInfo)
        {
            try
            {
                if (String.IsNullOrEmpty(pActiveTerminalID))
                    new SdhTransactionGenerate();
                var transGen = new SdhTransactionGenerate(pActiveTerminalID);
                return transGen.ChargeReservation(pChargeInfo, pActiveUserID, pCheckTranExist, pNoLongStay);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, LogType.SDLRUN);
                throw;
            }
        }

        #endregion Common Methods

        #region Inventory

        /// <summary>
        /// Looks up cost prices for the listed products within one storage area.
        /// </summary>
        [HttpPost]
        public Dictionary<int, ProductCostPrices> GetCostPricesForProductInStorageArea(List<int> pProducts, int pStorageAreaID)
        {
            try
            {
                // Here and in the rest of this region, only ApplicationException is caught and
                // logged. Other exceptions propagate without being logged here.
                return GoodsOnHand.GetCostPricesForProducts(pProducts, pStorageAreaID);
            }
            catch (ApplicationException e)
            {
                Utils.WriteLog(e, LogType.SDLRUN);
                throw;
            }
        }

        [HttpPost]
        public string SaveStockTransferInfoList(List<StockTransferInfo> pTransferInfo, int pToStorageAreaID, DateTime pEffectiveDate, int pActiveUserID)
        {
            try
            {
                // Returns the string that GoodsOnHand produces for the stock transfer, rather than
                // a flag.
                return GoodsOnHand.SaveStockTransferInfoList(pTransferInfo, pToStorageAreaID, pEffectiveDate, pActiveUserID);
            }
            catch (ApplicationException e)
            {
                Utils.WriteLog(e, LogType.SDLRUN);
                throw;
            }
        }

        [HttpPost]
        public bool SaveGoodsOnHandOnGRVConvert(List<GoodsOnHand> pData, string pOrderNumber, int pActiveUserID)
        {
            try
            {
                // Saves goods on hand while converting the goods received voucher (GRV) identified
                // by the order number.
                return GoodsOnHand.SaveGoodsOnHandOnGRVConvert(pData, pOrderNumber, pActiveUserID);
            }
            catch (ApplicationException e)
            {
                Utils.WriteLog(e, LogType.SDLRUN);
                throw;
            }
        }

        [HttpPost]
        public bool SaveGoodsOnHand(List<GoodsOnHand> pGoodsOnHand, int pOldNumUnits)
        {
            try
            {
                // GoodsOnHand.Save takes the old unit count first and the list second, the reverse
                // of this action's parameter order.
                return GoodsOnHand.Save(pOldNumUnits, pGoodsOnHand);
            }
            catch (ApplicationException e)
            {
                Utils.WriteLog(e, LogType.SDLRUN);
                throw;
            }
        }

        [HttpPost]
        public bool SaveGoodsReturnedDetails(List<GoodsReturnDetailsStruct> pDetails, int pActiveUserID)
        {
            try
            {
                // Saves goods-return details under the acting user.
                return GoodsReceived.GoodsReturnedDetails.Save(pDetails, pActiveUserID);
            }
            catch (ApplicationException e)
            {
                Utils.WriteLog(e, LogType.SDLRUN);
                throw;
            }
        }

        [HttpPost]
        public List<UnitsInStorageAreaStruct> GetGRVProductUnitsInAllStorageAreas(int pProductID, string pOrderNumber, object pMatchUnitPrice)
        {
            try
            {
                // pMatchUnitPrice arrives as an untyped object. Null becomes a null decimal, and
                // any other value goes through Convert.ToDecimal, so 12.5 becomes 12.5m. A value
                // that cannot convert throws a non-ApplicationException, which is not logged here.
                decimal? vMatchUnitPrice = pMatchUnitPrice != null ? Convert.ToDecimal(pMatchUnitPrice) : default(decimal?);
                return SdhProducts.GetGRVProductUnitsInAllStorageAreas(pProductID, pOrderNumber, vMatchUnitPrice);
            }
            catch (ApplicationException e)
            {
                Utils.WriteLog(e, LogType.SDLRUN);
                throw;
            }
        }

        [HttpPost]
        public bool SaveGoodsReceivedDetails(List<DetailsStruct> pDetails, bool pSaveProdCostPrice)
        {
            // Declared outside the try so the method can return it after the block.
            var result = false;
            try
            {
                result = GoodsReceived.GoodsReceivedDetails.Save(pDetails);

                // Product cost prices are updated only when the detail save succeeded and the
                // caller asked for it.
                if (result && pSaveProdCostPrice)
                    GoodsReceived.UpdateGRVProductCostPrices(pDetails);
            }
            catch (ApplicationException e)
            {
                Utils.WriteLog(e, LogType.SDLRUN);
                throw;
            }
            // The returned flag reflects only the detail save, not the cost price update.
            return result;
        }

        [HttpPost]
        public bool SaveGoodsReceivedHeaderDetails(GoodsReceived.GoodsReceivedHeader pHeader, string pOldGRVNumber)
        {
            try
            {
                // Saves the GRV header with its previous GRV number passed alongside it.
                return pHeader.Save(pOldGRVNumber);
            }
            catch (ApplicationException e)
            {
                Utils.WriteLog(e, LogType.SDLRUN);
                throw;
            }
        }

        [HttpPost]
        public bool SavePurchaseOrderHeader(SdlPurchaseOrderHeader pHeader, string pOldOrderNumber)
        {
            try
            {
                // Saves the purchase order header with its previous order number passed alongside
                // it.
                return pHeader.Save(pOldOrderNumber);
            }
            catch (ApplicationException e)
            {
                Utils.WriteLog(e, LogType.SDLRUN);
                throw;
            }
        }

        [HttpPost]
        public bool SavePurchaseOrderTableDetails(List<PurchaseOrderDetailsStruct> pDetails)
        {
            try
            {
                // Saves the purchase order detail rows in one call.
                return PurchaseOrderDetails.Save(pDetails);
            }
            catch (ApplicationException e)
            {
                Utils.WriteLog(e, LogType.SDLRUN);
                throw;
            }
        }

        [HttpPost]
        public List<RecipeCostingsResult> UpdateRecipesRateTable(List<RecipeCostingsStruct> pRecipes)
        {
            try
            {
                // Updates the recipe rate table and returns the costing results built by Recipes.
                return Recipes.UpdateRecipesRateTable(pRecipes);
            }
            catch (ApplicationException e)
            {
                Utils.WriteLog(e, LogType.SDLRUN);
                throw;
            }
        }

        [HttpPost]
        public bool SaveRecipe(RecipeStruct pRecipe)
        {
            try
            {
                // Saves one recipe and returns the flag reported by Recipes.
                return Recipes.SaveRecipe(pRecipe);
            }
            catch (ApplicationException e)
            {
                Utils.WriteLog(e, LogType.SDLRUN);
                throw;
            }
        }

        [HttpPost]
        public bool SavePreDefinedTables(PredefinedTable pPreDefinedTable)
        {
            try
            {
                // Saves the predefined table through its own Save method.
                return pPreDefinedTable.Save();
            }
            catch (ApplicationException e)
            {
                Utils.WriteLog(e, LogType.SDLRUN);
                throw;
            }
        }

        [HttpPost]
        public bool SaveCashDenomination(SdlCashDenominations pCashDenomination, int pActiveUserID)
        {
            try
            {
                // Saves the cash denomination under the acting user.
                return pCashDenomination.Save(pActiveUserID);
            }
            catch (ApplicationException e)
            {
                Utils.WriteLog(e, LogType.SDLRUN);
                throw;
            }
        }

        [HttpPost]
        public bool SaveProductVolume(ProductVolume pProductVolume)
        {
            try
            {
                // Saves the product volume through its own Save method.
                return pProductVolume.Save();
            }
            catch (ApplicationException e)
            {
                Utils.WriteLog(e, LogType.SDLRUN);
                throw;
            }
        }

        [HttpPost]
        public bool SaveProductWeight(ProductWeight pProductWeight)
        {
            try
            {
                // Saves the product weight through its own Save method.
                return pProductWeight.Save();
            }
            catch (ApplicationException e)
            {
                Utils.WriteLog(e, LogType.SDLRUN);
                throw;
            }
        }

        [HttpPost]
        public List<RecipeCostingsStruct> GetRecipeCostingsData(List<RecipeStruct> pRecipes)
        {
            try
            {
                // Builds costing data for the given recipes.
                return Recipes.GetRecipeCostingsData(pRecipes);
            }
            catch (ApplicationException e)
            {
                Utils.WriteLog(e, LogType.SDLRUN);
                throw;
            }
        }

        #endregion Inventory
    }
}
