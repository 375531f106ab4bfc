/*
 * Exposes reservation, billing, master-data, cache, channel, accounting, report and stock
 * operations as Web API actions on the partial WEBController. Nearly every action forwards its
 * request parameters, in order, to one static call or constructor on a domain class and returns
 * that result as the response body. Each action wraps its work in the same try/catch, which logs
 * the exception as a System entry and rethrows it. A few actions add their own logic.
 * GetFilterTransactionArray and its InvoiceType overload choose group or single-reservation
 * transactions before filtering. CanCancelBooking runs three checks in a fixed order. Some actions
 * build a ResponseStruct with fallback text.
 */
using ChannelManagement;
using ChannelManagement.Classes;
using ChannelManagement.Channels;
using Newtonsoft.Json.Linq;
using Base;
using SBase;
using SdlUtils;
using SdlUtils.Enums;
using SdlUtils.Structs;
using LordaliaServer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using System.IO.Ports;
using LordaliaServer.Services;
using WEBHOST.Attributes;
using LogType = SBase.Utils.LogType;
using OccGraphStruct = TorteBex.Key_Statistics.OccupancyGraph.OccGraphStruct;
using ChannelProperty = ChannelManagement.ChannelProperty;

namespace WEBHOST
{
    //Web API to be accessed by all client machines
    public partial class WEBController : ApiController
    {

        #region Reservation Methods

        /// <summary>
        /// Change an existing reservation so that the values of all rooms are updated
        /// </summary>
        /// <param name="pResID">ID of this reservation</param>
        /// <returns>TRUE if changes were done, otherwise FALSE</returns>
        [HttpGet]
        public bool ChangeGroupVals(int pResID, int pGroupResID, string pField, int pVal, bool pChange, int pActiveUserID)
        {
            // Every action in this controller uses this same try/catch. The exception is written
            // to the System log through Utils.WriteLog and then rethrown, so the request still
            // fails for the client after the error is recorded.
            try
            {
                // The six query-string values are forwarded in the order they arrive. The boolean
                // from SdhGroupReservation becomes the response body unchanged.
                return SdhGroupReservation.ChangeGroupVals(pResID, pGroupResID, pField, pVal, pChange, pActiveUserID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.System);
                throw ex;
            }
        }

        /// <summary>
        /// Load all reservations on a conference
        /// </summary>
        /// <param name="pConfID">Conference ResID in ConfiXReservation</param>
        /// <returns>List of reservations</returns>
        [HttpGet]
        public List<SdhReservation> GetConferenceReservations(int pConfID)
        {
            try
            {
                // The second argument is fixed at true, so every request asks GetConfResers for
                // the same variant. Clients supply only the conference ID.
                return SdhReservation.GetConfResers(pConfID, true);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.System);
                throw ex;
            }
        }

        /// <summary>
        /// Gets the DefaultReservationRateNameID from the Account
        /// </summary>
        /// <param name="pAccountID"></param>
        /// <returns></returns>
        [HttpGet]
        public int GetDefaultReservationRateNameID(int pAccountID)
        {
            try
            {
                // GetDefaultReservationAccountRateNameID further down makes this same SdlAccount
                // call. Both routes therefore return the same number for a given account.
                return SdlAccount.GetDefaultReservationRateNameID(pAccountID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.System);
                throw ex;
            }
        }

        /// <summary>
        /// Returns a True if Rooms group is of a Conference with deferred cancellations
        /// </summary>
        /// <param name="pConfID"></param>
        /// <returns></returns>
        [HttpGet]
        public bool IsDisableCancelRooms(int pConfID)
        {
            try
            {
                // The decision is made entirely inside SdhReservation, keyed on the conference ID
                // alone.
                return SdhReservation.IsDisableCancelRooms(pConfID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.System);
                throw ex;
            }
        }
        #endregion

        #region Masters Methods

        #region Discount Reasons

        /// <summary>
        /// Loads all the Discount Reasons
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public List<DiscountReasons> LoadDiscountReasons(bool pInclInActive)
        {
            try
            {
                // Discount reasons are read through SdlExpenseTypes, with the inactive flag passed
                // through unchanged.
                return SdlExpenseTypes.loadDiscountReasons(pInclInActive);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.System);
                throw ex;
            }
        }

        #endregion

        #region ExpenseType
        
        /// <summary>
        /// Retrieves the Expense Type and its linked Taxes
        /// </summary>
        /// <param name="pExpenseTypeID">Expense Type ID</param>
        /// <returns>List of TaxInfo objects</returns>
        [HttpGet]
        public List<TaxInfo> GetExpenseTaxInfos(int pExpenseTypeID)
        {
            try
            {
                // The lookup is delegated to SdhTaxes and keyed on the expense type ID alone.
                return SdhTaxes.GetExpenseTaxInfos(pExpenseTypeID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.System);
                throw ex;
            }
        }

        #endregion

        #region AccountRates

        /// <summary>
        /// Indicates if commission flag deducted is on
        /// </summary>
        /// <param name="pAccountID">Account ID</param>
        /// <param name="pRateNameID">Rate Name ID</param>
        /// <returns>Returns true if the commission has been deducted</returns>
        [HttpGet]
        public bool GetCommissionDeducted(int pAccountID, int pRateNameID)
        {
            try
            {
                // The commission flag is looked up for the account and rate name pair. Changing
                // either ID can change the answer.
                return SdhAccountRates.GetCommDeducted(pAccountID, pRateNameID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.System);
                throw ex;
            }
        }

        #endregion

        #endregion

        #region Billing Methods

        #region Invoice

        /// <summary>
        /// Indicate if Commission is invoiced for this reservation, other Account and rate
        /// </summary>
        /// <param name="pOtherAccID">Other Account ID</param>
        /// <param name="pRateNameID">Rate Name ID</param>
        /// <param name="pReservationID">Reservation ID</param>
        /// <returns>ID of the Invoice if commission is invoiced, otherwise -1 if not</returns>
        [HttpGet]
        public int CommissionInvoiced(int pOtherAccID, int pRateNameID, int pReservationID)
        {
            try
            {
                // The result is an invoice ID or -1, so callers test for -1 rather than zero to
                // mean that no commission invoice exists.
                return SdhInvoice.CommissionInvoiced(pOtherAccID, pRateNameID, pReservationID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.System);
                throw ex;
            }
        }

        /// <summary>
        /// Move an Invoice from the On Account Invoice to the Interim/Final ...
        /// </summary>
        /// <param name="pInvID">Invoice ID, unique in the Invoice table</param>
        /// <returns>Returns true if the move of the invoice was successful.</returns>
        [HttpGet]
        public bool MoveInvoice(int pInvID, int pActiveUserID)
        {
            try
            {
                // The acting user ID is forwarded with the invoice ID. The response carries only
                // the success flag.
                return SdhInvoice.MoveInvoice(pInvID, pActiveUserID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.System);
                throw ex;
            }
        }

        /// <summary>
        /// Determines the invoice number for the reservation
        /// </summary>
        /// <param name="pResID">Reservation ID</param>
        /// <param name="pOnAccount">On Account for the reservation</param>
        /// <returns>Zero if the is no invoice number else an ID greater than zero</returns>
        [HttpGet]
        public int GetInvoiceIDOnReservation(int pResID, bool pOnAccount)
        {
            try
            {
                // The sentinel here is zero, not the -1 that CommissionInvoiced uses. A caller
                // that handles both must check each one differently.
                return SdhInvoice.GetInvoiceIDOnReservation(pResID, pOnAccount);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.System);
                throw ex;
            }
        }

        #endregion

        #region Transaction

        /// <summary>
        /// Loads a new Transaction of the pTranType
        /// </summary>
        /// <param name="pTranType">Transaction Type</param>
        /// <returns>Transaction Class</returns>
        [HttpGet]
        public SdhTransaction LoadTransaction(TransactionTypes pTranType)
        {
            try
            {
                // A new SdhTransaction is built from the transaction type alone rather than read
                // by an ID. Its initial state comes from that constructor. The enum value is bound
                // from the query string.
                return new SdhTransaction(pTranType);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.System);
                throw ex;
            }
        }

        /// <summary>
        /// Determines if the Reservation Group Room started at Folio or Conference has transactions invoiced
        /// </summary>
        /// <param name="pReservationID">ID of the Reservation</param>
        /// <param name="pGroupReservationFolio">ID of the GroupFolio</param>
        /// <param name="pConfResID">ID of the Conference</param>
        /// <returns></returns>
        [HttpGet]
        public bool IsReservationTransactionInvoiced(int pReservationID, int pGroupReservationFolio, int pConfResID)
        {
            try
            {
                // The room, its group folio and its conference IDs are checked together.
                // CanCancelBooking below calls the same method with the same three values.
                return SdhInvoice.IsResTransInvoiced(pReservationID, pGroupReservationFolio, pConfResID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.System);
                throw ex;
            }
        }

        /// <summary>
        /// Cancels all the transactions on Reservation, Guest and Account
        /// </summary>
        /// <param name="pResID">Reservation ID</param>
        /// <param name="pIsGroup">Indication if the Reservation is a Group</param>
        /// <param name="pReason">Reason of the cancel</param>
        [HttpGet]
        public bool CancelAllTransactions(int pResID, bool pIsGroup, string pReason, int pActiveUserID, bool pNotPayments)
        {
            try
            {
                // pIsGroup, pReason and pNotPayments are forwarded as given. Which transactions
                // are cancelled, including whether payments are spared, is decided inside
                // SdhTransaction.
                return SdhTransaction.CancelAllTransactions(pResID, pIsGroup, pReason, pActiveUserID, pNotPayments);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.System);
                throw ex;
            }
        }

        /// <summary>
        /// Loads a new Invoice from object
        /// </summary>
        /// <returns>SdhInvoice</returns>
        [HttpGet]
        public SdhInvoice LoadInvoice()
        {
            try
            {
                // The parameterless constructor supplies the object's state, so the client
                // receives a new invoice object rather than one read from storage.
                return new SdhInvoice();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.System);
                throw ex;
            }
        }

        /// <summary>
        /// checks if any of the payments are for forex or not
        /// </summary>
        /// <param name="pResID"></param>
        /// <returns>true if payments are not forex</returns>
        [HttpGet]
        public bool MustRefundReservation(int pResID, bool pForAccount)
        {
            try
            {
                // pForAccount is forwarded with the reservation ID, and the boolean answer comes
                // straight from SdhTransaction.
                return SdhTransaction.MustRefundReservation(pResID, pForAccount);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.System);
                throw ex;
            }
        }
        #endregion

        /// <summary>
        /// Gets the DefaultReservationAccountRateNameID from the Account
        /// </summary>
        /// <param name="pAccountID"></param>
        /// <returns></returns>
        [HttpGet]
        public int GetDefaultReservationAccountRateNameID(int pAccountID)
        {
            try
            {
                // This calls the same SdlAccount method as GetDefaultReservationRateNameID, so
                // both endpoints return identical values for the same account.
                return SdlAccount.GetDefaultReservationRateNameID(pAccountID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.System);
                throw ex;
            }
        }

        #endregion

        #region Contact Methods

        /// <summary>
        /// Gets the Title and Surname of a Contact  
        /// </summary>
        /// <param name="pContactID">Contact ID, unique in the Contact table</param>
        /// <returns>Title and Surname of the Contact</returns>
        [HttpGet]
        public string GetContactTitleSurname(int pContactID)
        {
            try
            {
                // The formatted title and surname string is produced by SdlContact and returned
                // unchanged.
                return SdlContact.GetTitleSurname(pContactID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.System);
                throw ex;
            }
        }

        #endregion

        #region Cache Methods

        #region ExpenseTypes

        /// <summary>
        /// Gets all the ExpenseTypes, if its active then only actives are loaded
        /// </summary>
        /// <param name="pIsActive">boolean for Active value</param>
        /// <returns>Returns a List of ExpenseTypes</returns>
        [HttpGet]
        public List<SdlExpenseType> LoadAllExpenseTypes(bool? pIsActive)
        {
            try
            {
                // A null value means no filter, and the cached list itself is returned. A value
                // keeps only the types whose IsActive equals it, so false returns only the
                // inactive ones. For example, a cache of five types with three active gives three
                // for true, two for false and five for null.
                if (pIsActive != null)
                {
                    bool isActive = Convert.ToBoolean(pIsActive.Value);
                    // ToList builds a new list on each call, so the filtered result is a separate
                    // list instance from the one held in SdlCache.
                    return SdlCache.ExpenseTypes.Where(l => l.IsActive == isActive).ToList();
                }
                else
                {
                    return SdlCache.ExpenseTypes;
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.System);
                throw ex;
            }
        }

        #endregion

        #region PaymentType

        /// <summary>
        /// Gets all the Payment Types
        /// </summary>
        /// <returns>Returns a List of PaymentType</returns>
        [HttpGet]
        public List<SdlPaymentType> LoadAllPaymentTypes()
        {
            try
            {
                // Payment types are served from SdlCache with no active filter, unlike
                // LoadAllExpenseTypes.
                return SdlCache.PaymentTypes;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.System);
                throw ex;
            }
        }

        #endregion

        #region Payment Device

        /// <summary>
        /// Returns the cached payment device list unfiltered, exactly as SdlCache currently holds
        /// it.
        /// </summary>
        [HttpGet]
        public List<SdlPaymentDevices> LoadAllPaymentDevices()
        {
            try
            {
                return SdlCache.PaymentDevices;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.System);
                throw ex;
            }
        }
        #endregion

        #region Currencies

        /// <summary>
        /// Returns the cached currency list unfiltered. Any refresh of that list happens in
        /// SdlCache, not here.
        /// </summary>
        [HttpGet]
        public List<SdhCurrency> LoadAllCurrencies()
        {
            try
            {
                return SdlCache.Currencies;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.System);
                throw ex;
            }
        }

        #endregion

        #endregion

        #region Balance Methods

        /// <summary>
        /// Calculate the balance on the reservation
        /// </summary>
        /// <param name="pResID"></param>
        /// <returns></returns>
        [HttpGet]
        public decimal CalculateReservationBalance(int pResID)
        {
            try
            {
                // Only the reservation ID is sent. The decimal balance is computed by
                // SdhTransaction and returned unchanged.
                return SdhTransaction.CalcReservationBalance(pResID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.System);
                throw ex;
            }
        }

        /// <summary>
        /// Calculates the Balance on a Group
        /// </summary>
        /// <param name="pResID">Reservation ID</param>
        /// <returns>Zero if Internal Account Number</returns>
        [HttpGet]
        public decimal CalculateBalanceOnGroup(int pResID)
        {
            try
            {
                // Per the summary, an internal account number yields zero, so a zero result does
                // not by itself mean the group has nothing outstanding.
                return SdhTransaction.CalcBalanceOnGroup(pResID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.System);
                throw ex;
            }
        }

        /// <summary>
        /// Calculates the Balance of a Reservation and Contact on an Account
        /// </summary>
        /// <param name="pResID">Reservation ID</param>
        /// <param name="pContactID">Contact ID</param>
        /// <param name="pAccountID">Account ID</param>
        /// <param name="pReturnContactBalance">Indication if we need to return the Reservation and Contact Balance</param>
        /// <returns>Decimal with the balance</returns>
        [HttpGet]
        public decimal CalculateReservationContactAccountBalance(int pResID, int pContactID, int pAccountID, bool pReturnContactBalance)
        {
            try
            {
                // pReturnContactBalance switches which balance is returned, so the same three IDs
                // can produce two different figures.
                return SdhTransaction.CalcReservationContactAccountBalance(pResID, pContactID, pAccountID, pReturnContactBalance);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.System);
                throw ex;
            }
        }

        #endregion

        #region PMS Tabbed Transaction Methods

        /// <summary>
        /// Filters the List of Transactions according to the security filters in the Users Detail
        /// </summary>
        /// <param name="pReservationID">ReservationID of the room</param>
        /// <param name="pGroupReservationFolio">If linked to group, then Group ReservationID</param>
        /// <param name="pIsGuest">Is this guest folio or the billing folio</param>
        /// <param name="pContactID">ContactID if this is the guest folio</param>
        /// <param name="pAccountID">AccountID if this is the billing folio</param>
        /// <returns>Returns a list of Transactions</returns>
        [HttpGet]
        public List<SdhTransaction> GetFilterTransactionArray(int pReservationID, int pGroupReservationFolio, Boolean pIsGuest, int pContactID, int pAccountID)
        {
            try
            {
                List<SdhTransaction> transList = new List<SdhTransaction>();

                //Load Transaction according to the GroupFolio selected or not
                if (pGroupReservationFolio > 0)
                {
                    // A positive group folio loads transactions by that group ID with the group
                    // flag set. For example, folio 1200 with reservation 1250 loads by 1200.
                    transList = GetReservationGroupTransactions(pGroupReservationFolio, true);
                }
                else
                {
                    // A folio of zero or less falls back to loading by the reservation ID, with
                    // the group flag off.
                    transList = GetReservationGroupTransactions(pReservationID, false);
                }
               
                // pReservationID is passed to the filter in both cases, including when the list
                // was loaded by group folio. It goes along with the guest/billing choice and the
                // contact or account ID.
                return SdhTransactionLayout.FilterTransArray(transList, pReservationID, pIsGuest, pContactID, pAccountID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.System);
                throw ex;
            }
        }

        /// <summary>
        /// Filters the List of Transactions according to the security filters in the Users Detail
        /// </summary>
        /// <param name="pReservationID">ReservationID of the room</param>
        /// <param name="pGroupReservationFolio">If linked to group, then Group ReservationID</param>
        /// <param name="pInvoiceType">InvoiceType</param>
        /// <param name="pContactID">ContactID if this is the guest folio</param>
        /// <param name="pAccountID">AccountID if this is the billing folio</param>
        /// <returns>Returns a list of Transactions</returns>
        [HttpGet]
        public List<SdhTransaction> GetFilterTransactionArray1(int pReservationID, int pGroupReservationFolio, InvoiceType pInvoiceType, int pContactID, int pAccountID)
        {
            try
            {
                List<SdhTransaction> transList = new List<SdhTransaction>();

                //Load Transaction according to the GroupFolio selected or not
                if (pGroupReservationFolio > 0)
                {
                    // The loading rule is the same as in GetFilterTransactionArray: a positive
                    // folio loads by group, and anything else loads by reservation.
                    transList = GetReservationGroupTransactions(pGroupReservationFolio, true);
                }
                else
                {
                    transList = GetReservationGroupTransactions(pReservationID, false);
                }

                // Only the filter differs from the boolean overload. It takes an InvoiceType in
                // place of the guest flag and selects the matching FilterTransArray overload.
                return SdhTransactionLayout.FilterTransArray(transList, pReservationID, pInvoiceType, pContactID, pAccountID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.System);
                throw ex;
            }
        }

        #endregion

        #region Channel Management Methods

        /// <summary>
        /// Calls channels delete all gallery pictures method
        /// </summary>
        /// <param name="pVenueID"></param>
        /// <param name="pChannelPropertyID"></param>
        /// <returns></returns>
        [HttpGet]
        public ResponseStruct DeleteGalleryImages(int pVenueID, int pChannelPropertyID)
        {
            try
            {
                bool result = ChannelProperty.DeleteGalleryImages(pVenueID, pChannelPropertyID);
                // The response echoes pChannelPropertyID as ID so the caller can match it to its
                // request. Result carries the delete outcome.
                return new ResponseStruct
                {
                    ID = pChannelPropertyID,
                    Result = result,
                    MessageText = "Error uploading gallery images"
                };
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.System);
                throw ex;
            }
        }

        /// <summary>
        /// Gets the Promotion Details, only needed for the grid display in the BDC Web Screen
        /// </summary>
        /// <param name="pVenueID"></param>
        /// <param name="pChannelPropertyID"></param>
        /// <returns></returns>
        [HttpGet]
        public List<BDCPromotion> GetBDCPromotions(int pVenueID, int pChannelPropertyID)
        {
            try
            {
                // Promotions are read through the BookingsCom channel class, keyed by venue and
                // channel property.
                return ChannelManagement.Channels.BookingsCom.GetBDCPromotions(pVenueID, pChannelPropertyID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.System);
                throw ex;
            }
        }

        /// <summary>
        /// Opportunities come from the same BookingsCom class with the same venue and channel
        /// property key as the promotions above.
        /// </summary>
        [HttpGet]
        public List<BDCOpportunity> GetBDCOpportunities(int pVenueID, int pChannelPropertyID)
        {
            try
            {
                return ChannelManagement.Channels.BookingsCom.GetBDCOpportunities(pVenueID, pChannelPropertyID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.System);
                throw ex;
            }
        }

        [HttpGet]
        public List<ChannelDiscount> GetChannelDiscounts(int pVenueID, int pChannelID, int pChannelPropertyID)
        {
            try
            {
                string status;
                // The channel ID is passed explicitly here, whereas the promotion and opportunity
                // calls above use only venue and channel property.
                return ChannelManagement.Channels.BookingsCom.GetChannelDiscounts(pVenueID, pChannelID, pChannelPropertyID, out status);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.System);
                throw ex;
            }
        }

        [HttpGet]
        public List<RoomTypeDescription> GetRoomTypeDescriptions(int pVenueID, int pChannelID, int pProductTypeID)
        {
            try
            {
                string status;
                // Descriptions are keyed on the product type rather than on a channel property.
                return ChannelManagement.Channels.BookingsCom.GetRoomTypeDescriptions(pVenueID, pChannelID, pProductTypeID, out status);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.System);
                throw ex;
            }
        }

        [HttpGet]
        public List<RoomTypeExpectation> GetRoomTypeExpectations(int pVenueID, int pChannelID, int pChannelPropertyID, int pProductTypeID)
        {
            try
            {
                string status;
                // Expectations need all four IDs. They combine the channel property key used for
                // discounts with the product type key used for descriptions.
                return ChannelManagement.Channels.BookingsCom.GetRoomTypeExpectations(pVenueID, pChannelID, pChannelPropertyID, pProductTypeID, out status);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.System);
                throw ex;
            }
        }

        [HttpGet]
        public List<SdlLanguage> GetLanguages()
        {
            try
            {
                // Languages come from the Semper channel class and take no arguments, so every
                // request gets the same call.
                return ChannelManagement.Channels.Semper.GetLanguages();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.System);
                throw ex;
            }
        }

        [HttpGet]
        public List<AirbnbCancelReason> GetAirbnbCancelReasons(int pVenueID, string pWebResNumber)
        {
            try
            {
                // The second argument is fixed at -1. Only the venue and the web reservation
                // number come from the request.
                return ChannelManagement.Channels.BookingsCom.GetAirbnbCancelReasons(pVenueID, -1, pWebResNumber);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.System);
                throw ex;
            }
        }
        #endregion

        #region PIM Methods

        /// <summary>
        /// Gets all the serial ports names on the computer
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public string[] GetSerialPortNames()
        {
            try
            {
                // This runs in the web host's process, so any local port lookup reflects the
                // machine hosting the API, not the calling client.
                return SBase.Utils.GetSerialPortNames();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.System);
                throw ex;
            }
        }

        #endregion

        #region ROOM Media Manager Methods

        [HttpGet]
        public ResponseStruct RemoveRoomsFromChannel(int pVenueID, int pChannelID, int pChannelPropertyID)
        {
            try
            {
                string info;
                // The removal reports a boolean outcome and fills info through an out argument
                // with any message it has.
                bool result = Rooms.RemoveRoomsFromChannel(pVenueID, pChannelID, pChannelPropertyID, out info);

                // The fallback applies only on failure with no message. For example, false with an
                // empty info gets the strNotRemRooms resource text. A success keeps info exactly
                // as returned, even if it is empty.
                if (!result && string.IsNullOrEmpty(info))
                {
                    info = SdlResources.getValue("strNotRemRooms");
                }

                // ID is fixed at -1, and the caption is always the strResult resource text, so the
                // client shows Result and the message under a standard heading.
                return new ResponseStruct()
                {
                    ID = -1,
                    Result = result,
                    MessageText = info,
                    CaptionText = SdlResources.getValue("strResult")
                };
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.System);
                throw ex;
            }
        }

        #endregion

        #region Pos Methods
        [HttpGet]
        public List<SdlGLCode> GetRevCentreGLCodes()
        {
            try
            {
                // Revenue centre GL codes come from SdlGLCode unchanged.
                return SdlGLCode.GetRevCentreGLCodes();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.System);
                throw ex;
            }
        }

        [HttpGet]
        /// <summary>
        /// Get Revenue Centre Mappings
        /// </summary>
        /// <returns>GL mapping as JSON</returns>
        public JObject GetGLMapping(int pUserID)
        {
            try
            {
                JObject GLAccountsJSON = new JObject();
                string strErrorMessage;
                // The JObject starts empty and is passed by ref, so UpdateMapping can fill it or
                // replace it. If the call leaves it untouched, the client receives an empty JSON
                // object. The out error message is not part of the response.
                SdlAccountingExports.UpdateMapping(pUserID, ref GLAccountsJSON, out strErrorMessage);
                return GLAccountsJSON;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.System);
                throw ex;
            }
        }

        [HttpGet]
        public JObject GetAccountingData(int pAccountingType, int pExportID)
        {
            try
            {
                // The accounting type and export ID are forwarded as integers, and the JSON comes
                // back unchanged.
                return SdlAccountingExports.GetAccountingData(pAccountingType, pExportID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.System);
                throw ex;
            }
        }

        [HttpGet]
        public List<AccountingCategory> GetAccountCategories()
        {
            try
            {
                string errorMessage = "";
                // errorMessage starts as an empty string because it is passed by ref and must be
                // assigned first. Only the category list is returned.
                return SdlAccountingExports.GetAccountCategories(ref errorMessage);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.System);
                throw ex;
            }
        }

        [HttpGet]
        public AnalysisMappings GetAnalysisMappings()
        {
            try
            {
                return SdlAccountingExports.GetAnalysisMappings();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.System);
                throw ex;
            }
        }

        /// <summary>
        /// The mappings are read from the request body and the accounting system from the URI, as
        /// the binding attributes require. This lets both arrive on one POST.
        /// </summary>
        [HttpPost]
        public ResponseStruct SaveAnalysisMappings([FromBody]List<AnalysisCategory> pMappings, [FromUri]int pAccountingSystem)
        {
            try
            {
                string errorMessage;
                bool retVal = SdlAccountingExports.SaveAnalysisMappings(pMappings, pAccountingSystem, out errorMessage);

                // Result carries the save outcome and MessageText carries the error text from the
                // save. CaptionText is empty and ID is fixed at -1.
                return new ResponseStruct
                {
                    CaptionText = "",
                    ID = -1,
                    MessageText = errorMessage,
                    Result = retVal
                };
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.System);
                throw ex;
            }
        }

        [HttpGet]
        public List<SdlAccountingExports.RevCentreMapping> LoadRevCentreMapping()
        {
            try
            {
                // Revenue centre mappings are returned in SdlAccountingExports' own nested type.
                return SdlAccountingExports.LoadRevCentreMapping();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.System);
                throw ex;
            }
        }
        #endregion

        #region Monthends

        [HttpGet]
        public List<SdlMonthEnds.DayEndModel> ListDayEnds()
        {
            try
            {
                // The day-end list comes from SdlMonthEnds with no filter parameters.
                return SdlMonthEnds.ListDayEnds();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.System);
                throw ex;
            }
        }

        [HttpGet]
        public List<SdhReservation.ReservationModel> ListReservationsArriving(DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                // Fixed flags ask for actual, in-house and not checked-out reservations between
                // the two dates.
                return SdhReservation.ListReservations(pStartDate, pEndDate, isActual: true, isInHouse: true, isCheckedOut: false);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.System);
                throw ex;
            }
        }

        [HttpGet]
        public List<SdhReservation.ReservationModel> ListReservationsModify(DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                // Only isActual is set, to false. The other ListReservations flags keep that
                // method's defaults.
                return SdhReservation.ListReservations(pStartDate, pEndDate, isActual: false);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.System);
                throw ex;
            }
        }

        [HttpGet]
        public List<SdlMonthEnds.DayEndTransactionModel> ListDayEndTransactions(int pDayEndNo)
        {
            try
            {
                // pDayEndNo selects which day end's transactions are listed.
                return SdlMonthEnds.ListDayEndTransactions(pDayEndNo);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.System);
                throw ex;
            }
        }
        #endregion

        #region PMS Front Desk Screen
        [HttpGet]
        public bool CanCancelBooking(int pReservationID, int pGroupFolio, int pConfResID)
        {
            try
            {
                //Automatically Yes if it is a conference booking form non-active rooms conference
                if (!SdhReservation.GetIsActiveStatus(pReservationID))
                {
                    // Returning here skips the invoice and payment checks entirely. An inactive
                    // reservation can therefore be cancelled even if it has invoiced transactions
                    // or payments.
                    return true;
                }

                //If any of the charges or payments are attached to an invoice the cancellation is not possible
                if (SdhInvoice.IsResTransInvoiced(pReservationID, pGroupFolio, pConfResID))
                {
                    // This uses the same invoice test as IsReservationTransactionInvoiced, with
                    // the same three IDs.
                    return false;
                }

                //Cannot be cancelled if there are payments already made
                if (SdhTransaction.CalcPaymentsOnReservation(pReservationID, true, false) != 0)
                {
                    // Any non-zero value blocks cancellation, so a negative result stops it just
                    // as a positive one does. Only exactly zero passes. The two flag arguments are
                    // fixed at true and false.
                    return false;
                }

                // This is reached only for an active reservation with nothing invoiced and a
                // payment result of exactly zero.
                return true;

            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.System);
                throw ex;
            }

        }
        #endregion

        #region Room Availability Screen

        [HttpGet]
        public List<SdhReservation.Availability> GetAvailability(DateTime pStartDate, DateTime pEndDate, int pProductTypeID)
        {
            try
            {
                // The date range and product type are bound from the query string and forwarded
                // unchanged.
                return SdhReservation.GetAvailability(pStartDate, pEndDate, pProductTypeID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.System);
                throw ex;
            }
        }

        [HttpGet]
        public List<SdhProductType> GetRoomTypes()
        {
            try
            {
                // Two fixed flags ask for product types that have active rooms, with
                // excludeNoRoomTypes set to true.
                return SdhProductTypes.GetProductTypes(hasActiveRooms: true, excludeNoRoomTypes: true);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.System);
                throw ex;
            }
        }
        #endregion

        [HttpGet]
        public List<SdhReservation.ReservationInfo> GetCheckedOutReservations(DateTime pFromDate)
        {
            try
            {
                // The CheckOut action type is cast to its integer value because
                // GetReservationInfos takes an int.
                return SdhReservation.GetReservationInfos((int)ReservationActionType.CheckOut, pFromDate);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.System);
                throw ex;
            }
        }

        [HttpGet]
        public List<SdhReservation.ReservationInfo> GetChangedRooms(DateTime pFromDate)
        {
            try
            {
                // Rooms changed since pFromDate are listed by SdhReservation.
                return SdhReservation.GetChangedRoomsInfos(pFromDate);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.System);
                throw ex;
            }
        }

        [HttpGet]
        public SdhReservation.ReservationBill GetReservationBill(int pReservationID, int pContactID)
        {
            try
            {
                // The bill is built for the reservation and contact pair, so different contacts on
                // one reservation can get different bills.
                return SdhReservation.GetReservationBill(pReservationID, pContactID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.System);
                throw ex;
            }
        }

         [HttpGet]
        public SdlNote GetNote(int pNoteID)
        {
            try
            {
                // The note is produced by the SdlNote constructor from its ID, so any failure
                // while it loads is logged and rethrown by the catch.
                return new SdlNote(pNoteID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, LogType.System);
                throw ex;
            }
        }

         [HttpGet]
         public int GetInterfaceUserID()
         {
             try
             {
                 // The value is read from the cached active venue. If ActiveVenue is null, the
                 // resulting NullReferenceException is logged and rethrown like any other error.
                 return SdlCache.ActiveVenue.InterfaceUserID;
             }
             catch (Exception ex)
             {
                 Utils.WriteLog(ex, LogType.System);
                 throw ex;
             }
         }

         [HttpGet]
         public AllocationAccountStruct GetAllocationAccount(int pProductID, DateTime pArrivalDate)
         {
             try
             {
                 // The allocation account depends on both the product and the arrival date.
                 return AllocationsClass.GetAllocationAccount(pProductID, pArrivalDate);
             }
             catch (Exception ex)
             {
                 Utils.WriteLog(ex, LogType.System);
                 throw ex;
             }
         }

         #region PMS Reports

         #region Keys Graphs

         /// <summary>
         /// Under Web API's default binding, the dates and flags come from the URI and the
         /// pProductTypes list is read from the POST body.
         /// </summary>
         [HttpPost]
         public KeyStatsGraphReportData GetKeyStatsGraphData(DateTime pStartDate, DateTime pEndDate, bool pIncludeCompTypes, bool pBookedBy, bool pPayResp, bool pResPax, bool pResText1, bool pResType, bool pBusSource, bool pNationality, bool pShowAmountVatIncl, bool pShowGhostRooms, List<TypeStruct> pProductTypes)
         {
             try
             {
                 // The twelve scalar values and the list are passed positionally in the same order
                 // as this action's parameters. Any reordering on either side would silently swap
                 // flags.
                 return TorteBex.Key_Statistics.KeyStatsGraphs.GetKeyStatsGraphData(pStartDate, pEndDate, pIncludeCompTypes, pBookedBy,
                                                                                                                pPayResp, pResPax, pResText1,
                                                                                                                pResType, pBusSource, pNationality,
                                                                                                                pShowAmountVatIncl, pShowGhostRooms, pProductTypes);
             }
             catch (Exception ex)
             {
                 Utils.WriteLog(ex, LogType.System);
                 throw ex;
             }
         }

         /// <summary>
         /// The dates bind from the URI and pOccGraphStruct from the POST body, under Web API's
         /// default binding for a non-simple type.
         /// </summary>
         [HttpPost]
         public OccGraphReportData GetOccGraphData(DateTime pStartDate, DateTime pEndDate, OccGraphStruct pOccGraphStruct)
         {
             try
             {
                 return TorteBex.Key_Statistics.OccupancyGraph.GetOccGraphData(pStartDate, pEndDate, pOccGraphStruct);
             }
             catch (Exception ex)
             {
                 Utils.WriteLog(ex, LogType.System);
                 throw ex;
             }
         }
         #endregion

         #endregion

         #region Stock Planner
         [HttpGet]
         public List<StockPlannerProduct> LoadStockPlannerProducts(string pTerminalNo)
         {
             try
             {
                 // The terminal number is passed as a string and selects the products returned.
                 return StockPlanner.LoadProducts(pTerminalNo);
             }
             catch (Exception ex)
             {
                 Utils.WriteLog(ex, LogType.System);
                 throw ex;
             }
         }
         #endregion

         #region SnS POS Rate Screen
         [HttpGet]
         public List<SdlPOSRateRules> LoadPOSRateRules()
         {
             try
             {
                 // Returns every POS rate rule, with no filter parameters.
                 return SdlPOSRateRules.Load();
             }
             catch (Exception ex)
             {
                 Utils.WriteLog(ex, LogType.System);
                 throw ex;
             }
         }

         [HttpPost]
         public bool CheckPOSRateRuleExist(SdlPOSRateRules pRule)
         {
             try
             {
                 // The rule object is read from the POST body and checked by SdlPOSRateRules.
                 return SdlPOSRateRules.CheckRuleExist(pRule);
             }
             catch (Exception ex)
             {
                 Utils.WriteLog(ex, LogType.System);
                 throw ex;
             }
         }
        
        
         [HttpPost]
         public bool SavePOSRateRule(SdlPOSRateRules pRule, int pActiveUserID)
         {
             try
             {
                 // Saving is an instance call on the posted rule. pActiveUserID comes from the URI
                 // while the rule comes from the body.
                 return pRule.Save(pActiveUserID);
             }
             catch (Exception ex)
             {
                 Utils.WriteLog(ex, LogType.System);
                 throw ex;
             }
         }
         #endregion

         #region HL Scale Export 
         [HttpPost]
         public bool SaveScaleSetup(int pEANCode, List<ScaleSetupListItem> pScaleSetupList)
         {
             try
             {
                 // The EAN code binds from the URI and the setup list from the POST body.
                 return ExportScaleSetup.SaveScaleSetup(pEANCode, pScaleSetupList);
             }
             catch (Exception ex)
             {
                 Utils.WriteLog(ex, LogType.System);
                 throw ex;
             }
         }

         [HttpGet]
         public List<ScaleSetupListItem> LoadScaleSetupStruct()
         {
             try
             {
                 // The setup list is loaded from SdhProducts rather than from ExportScaleSetup,
                 // which handles the save and the CSV.
                 return SdhProducts.LoadScaleSetupStruct();
             }
             catch (Exception ex)
             {
                 Utils.WriteLog(ex, LogType.System);
                 throw ex;
             }
         }


         [HttpPost]
         public byte[] GenerateScaleSetupCSV(int pEANCode, bool pGenerateCSV, List<ScaleSetupListItem> pScaleSetupList)
         {
             try
             {
                 // A new ExportScaleSetup is built per request, and DownloadCSVFile returns its
                 // bytes. Under the default JSON formatter, a byte array is written as a base64
                 // string.
                 return new ExportScaleSetup(pEANCode, pGenerateCSV, pScaleSetupList).DownloadCSVFile();
             }
             catch (Exception ex)
             {
                 Utils.WriteLog(ex, LogType.System);
                 throw ex;
             }
         }
         #endregion

         #region Stock On Hand

         [HttpGet]
         public List<StockOnHandListItem> LoadStockOnHandListStruct(int pStorageAreaID, int pCategoryID, int pSubCategoryID,
           string pSearchStr, bool pShowBulkProduct)
         {
             try
             {
                 // The storage area, category, subcategory, search text and bulk flag are
                 // forwarded unchanged to SdhProducts.
                 return SdhProducts.LoadStockOnHandListStruct(pStorageAreaID, pCategoryID, pSubCategoryID, pSearchStr, pShowBulkProduct);
             }
             catch (Exception ex)
             {
                 Utils.WriteLog(ex, LogType.System);
                 throw ex;
             }
         }
         #endregion

         #region Outlook AB Moved from SnS to Native
         [HttpGet]
         public bool ReAllocateTransactionToDebtor(int pTransactionID, int pAccountID, int pActiveUserID)
         {
             try
             {
                 // The transaction is reallocated to the given debtor account, and the acting user
                 // ID is passed along. The boolean result is returned as is.
                 return SdhTransaction.ReAllocateTransactionToDebtor(pTransactionID, pAccountID, pActiveUserID);
             }
             catch (Exception ex)
             {
                 Utils.WriteLog(ex, LogType.System);
                 throw ex;
             }
         }
        #endregion
    }
}
