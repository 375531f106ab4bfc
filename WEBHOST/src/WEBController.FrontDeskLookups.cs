using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using SBase;
using TorteBex;
using SdlUtils.DbClasses;
using SdlUtils;
using SdlUtils.Controls;
using SdlUtils.DateControls;
using SdlUtils.Structs;
using SdlUtils.Enums;
using WEBHOST.Attributes;

namespace WEBHOST {
    public partial class WEBController : ApiController {

        #region Account Controller Region

        /// <summary>
        /// Returns the transaction history of the specified debtor within the date range
        /// </summary>
        /// <param name="pDebtorID"></param>
        /// <param name="pStartDate"></param>
        /// <param name="pEndDate"></param>
        /// <returns></returns>
        [HttpGet]
        public List<HistoryTransaction> GetDebtorTransactionHistory(int pDebtorID, DateTime pStartDate, DateTime pEndDate) {
            try {
                // Both dates are bound from the query string and forwarded as received. No check
                // here confirms that pStartDate precedes pEndDate.
                return SdhTransaction.GetDebtorTransactionHistory(pDebtorID, pStartDate, pEndDate);
            }
            catch (Exception exc) {
                // Every action uses this pattern. The exception is logged on the server first and
                // then rethrown, so Web API still turns it into an error response for the client.
                // The log call must come before the throw, because nothing placed after the throw
                // in the catch would run.
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

        /// <summary>
        /// Returns the rate details to display for the rate name and product type within the date range
        /// </summary>
        /// <param name="pRateNameID"></param>
        /// <param name="pProductTypeID"></param>
        /// <param name="pStartDate"></param>
        /// <param name="pEndDate"></param>
        /// <returns></returns>
        [HttpGet]
        public List<RateDisplayDetails> GetRateDisplayDetails(int pRateNameID, int pProductTypeID, DateTime pStartDate, DateTime pEndDate) {
            try {
                // The date range is forwarded as received, with no ordering check and no
                // truncation of the time part.
                return SdhMonthRates.GetRateDisplayDetails(pRateNameID, pProductTypeID, pStartDate, pEndDate);
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

        /// <summary>
        /// Returns the name of the product type
        /// </summary>
        /// <param name="pProductTypeID"></param>
        /// <returns></returns>
        [HttpGet]
        public string GetProductTypeName(int pProductTypeID) {
            try {
                return SdhProductTypes.getName(pProductTypeID);
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

        /// <summary>
        /// Returns the description of the product type
        /// </summary>
        /// <param name="pProductTypeID"></param>
        /// <returns></returns>
        [HttpGet]
        public string GetProductTypeDescription(int pProductTypeID) {
            try {
                return SdhProductTypes.getDescription(pProductTypeID);
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

        /// <summary>
        /// Returns the product type ID of the product
        /// </summary>
        /// <param name="pProductID"></param>
        /// <returns></returns>
        [HttpGet]
        public int GetProductTypeID(int pProductID) {
            try {
                return SdhProducts.GetProductTypeID(pProductID);
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

        /// <summary>
        /// Returns the product type name of the product
        /// </summary>
        /// <param name="pProductID"></param>
        /// <returns></returns>
        [HttpGet]
        public string GetProductTypeNameFromProductID(int pProductID) {
            try {
                return SdhProducts.GetProductTypeName(pProductID);
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

        /// <summary>
        /// Returns the product type description of the product
        /// </summary>
        /// <param name="pProductID"></param>
        /// <returns></returns>
        [HttpGet]
        public string GetProductTypeDescriptionFromProductID(int pProductID) {
            try {
                return SdhProducts.GetProductTypeDescription(pProductID);
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

        /// <summary>
        /// Returns true if the rate is a package
        /// </summary>
        /// <param name="pRateNameID"></param>
        /// <returns></returns>
        [HttpGet]
        public bool GetRateIsPackage(int pRateNameID) {
            try {
                return SdhRateNames.IsPackage(pRateNameID);
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

        /// <summary>
        /// Returns true if the rate is linked to the product
        /// </summary>
        /// <param name="pProductID"></param>
        /// <param name="pRateNameID"></param>
        /// <returns></returns>
        [HttpGet]
        public bool IsRateLinkedToProduct(int pProductID, int pRateNameID) {
            try {
                // The product ID and rate ID are passed in the same order as this action's
                // parameters.
                return SdhMonthRates.IsRateLinkedToProduct(pProductID, pRateNameID);
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

        /// <summary>
        /// Loads and returns the custom rate
        /// </summary>
        /// <param name="pCustomRateID"></param>
        /// <returns></returns>
        [HttpGet]
        public SdhCustomRate GetCustomRate(int pCustomRateID) {
            try {
                // Any exception raised while constructing the custom rate from its ID reaches the
                // catch below, so the caller gets an error and never an object.
                return new SdhCustomRate(pCustomRateID);
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

        /// <summary>
        /// Loads the reservation and returns its packed transactions
        /// </summary>
        /// <param name="pReservationID"></param>
        /// <returns></returns>
        [HttpGet]
        public List<SdhTransaction.sTransDispInfo> GetPackedTransactions(int pReservationID) {
            try {
                SdhReservation _reservation = new SdhReservation();
                // Load must run before GetPackedTransactions, because that call receives the
                // reservation object, not its ID.
                _reservation.Load(pReservationID);
                // TransactionViewConsts.Packed is always passed, so this endpoint never returns
                // any other view.
                return SdhTransaction.GetPackedTransactions(_reservation, TransactionViewConsts.Packed);
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

        /// <summary>
        /// Counts the reservations with the status on the product, ignoring the specified reservation
        /// </summary>
        /// <param name="pProductID"></param>
        /// <param name="pResStatusID"></param>
        /// <param name="pIgnoreResID"></param>
        /// <returns></returns>
        [HttpGet]
        public int CountReservationStatusOnProduct(int pProductID, int pResStatusID, int pIgnoreResID) {
            try {
                // The count is taken on SdlCache.ActiveVenue, so the result depends on which venue
                // is active in the server's cache, not on any venue the client names.
                return SdlCache.ActiveVenue.CountReservationStatusOnProduct(pProductID, pResStatusID, pIgnoreResID);
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

        /// <summary>
        /// Returns the check in texts of the venue
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public SdhReservationCheckIn.CheckInTextsStruct GetVenueCheckInTexts() {
            try {
                return SdhReservationCheckIn.GetCheckInTexts();
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

        /// <summary>
        /// Returns the field data of the check in app
        /// </summary>
        /// <param name="pIsEGuest"></param>
        /// <returns></returns>
        [HttpGet]
        public List<SdlVenueInfo.CheckInAppFieldsData> GetCheckInAppFieldsData(bool pIsEGuest) {
            try {
                return SdlVenueInfo.GetCheckInAppFieldsData(pIsEGuest);
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

        /// <summary>
        /// Searches the reservations that may be checked in
        /// </summary>
        /// <param name="pSearchString"></param>
        /// <returns></returns>
        [HttpGet]
        public List<SdhReservation> ReservationCheckInSearch(string pSearchString) {
            try {
                // The search text is forwarded unchanged. No trimming or empty-string check
                // happens here.
                return SdhReservationCheckIn.Search(pSearchString);
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

        /// <summary>
        /// Returns the reservations arriving on the date
        /// </summary>
        /// <param name="pDate"></param>
        /// <returns></returns>
        [HttpGet]
        public List<SdhReservation> ReservationCheckInArrivals(DateTime pDate) {
            try {
                // The date is forwarded with its time part, and no truncation happens here.
                return SdhReservationCheckIn.GetArrivals(pDate);
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

        /// <summary>
        /// Searches the reservations that may be checked out
        /// </summary>
        /// <param name="pSearchString"></param>
        /// <param name="pLastName"></param>
        /// <returns></returns>
        [HttpGet]
        public List<SdhReservation> ReservationCheckOutSearch(string pSearchString, string pLastName) {
            try {
                // Both strings are forwarded unchanged. No trimming or empty-string check happens
                // here.
                return SdhReservationCheckOut.Search(pSearchString, pLastName);
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

        /// <summary>
        /// Returns the reservations departing on the date
        /// </summary>
        /// <param name="pDate"></param>
        /// <returns></returns>
        [HttpGet]
        public List<SdhReservation> ReservationCheckOutDepartures(DateTime pDate) {
            try {
                // The date is forwarded with its time part, and no truncation happens here.
                return SdhReservationCheckOut.GetDepartures(pDate);
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

        /// <summary>
        /// Returns the IDs of the accommodation products of the rate within the date range
        /// </summary>
        /// <param name="pRateNameID"></param>
        /// <param name="pStartDate"></param>
        /// <param name="pEndDate"></param>
        /// <returns></returns>
        [HttpGet]
        public List<int> GetAccommodationProducts(int pRateNameID, DateTime pStartDate, DateTime pEndDate) {
            try {
                // The date range is forwarded as received, with no ordering check here.
                return SdhRateNames.GetAccommodationProducts(pRateNameID, pStartDate, pEndDate);
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

        /// <summary>
        /// Returns the accommodation rooms that may be quoted
        /// </summary>
        /// <param name="p24HourRooms"></param>
        /// <returns></returns>
        [HttpGet]
        public List<SdhQuote.SdhQuoteAccommRoom> GetQuoteAccommodationRooms(bool p24HourRooms) {
            try {
                // The flag is forwarded unchanged, and the room list is returned as SdhQuote
                // builds it.
                return SdhQuote.GetQuoteAccommodationRooms(p24HourRooms);
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

        /// <summary>
        /// Returns the folios recently opened by the user
        /// </summary>
        /// <param name="pUserID"></param>
        /// <returns></returns>
        [HttpGet]
        public List<RecentFolioInfo> GetRecentFolios(int pUserID) {
            try {
                // The user ID comes from the request, so any user's recent folios can be requested
                // by ID.
                return SdlUser.LoadRecentFolios(pUserID);
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

        /// <summary>
        /// Returns the name of the rate
        /// </summary>
        /// <param name="pRateNameID"></param>
        /// <returns></returns>
        [HttpGet]
        public string GetRateName(int pRateNameID) {
            try {
                return SdhRateNames.GetRateName(pRateNameID);
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

        /// <summary>
        /// Returns the cached accounts of the specified account type
        /// </summary>
        /// <param name="pAccountType"></param>
        /// <returns></returns>
        [HttpGet]
        public List<AccountsStruct> GetAccountTypes(AccountTypeConsts pAccountType) {
            try {
                // Starts as an empty list so that a null cache yields an empty result rather than
                // null.
                List<AccountsStruct> _accounts = new List<AccountsStruct>();

                // Filter by account type
                if (SdlCache.Accounts != null) {
                    // The enum is compared through its underlying int. If pAccountType converts to
                    // 3, only entries whose mAccountTypeID is 3 are kept. Where plus ToList builds
                    // a new list, so the cached collection itself is not altered.
                    _accounts = SdlCache.Accounts.Where(a => a.mAccountTypeID == (int)pAccountType).ToList();
                }

                return _accounts;
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

        /// <summary>
        /// Returns all account types
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public List<SdlAccountType> GetAllAccountTypes() {
            try {
                // Returned as SdlCache exposes it, with no filtering. A null from the cache
                // reaches the client as null, unlike GetAccountTypes, which returns an empty list.
                return SdlCache.LuAccountTypes;
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

        /// <summary>
        /// Returns the account type with the specified ID, or null if it is not found
        /// </summary>
        /// <param name="pAccountTypeID"></param>
        /// <returns></returns>
        [HttpGet]
        public SdlAccountType GetAccountType(int pAccountTypeID) {
            try {
                List<SdlAccountType> _accountTypes = SdlCache.LuAccountTypes;
                // An ID of zero or below returns null without searching the cache, and so does a
                // null cache, so a caller gets the same null for an invalid ID as for one that is
                // not present. When several entries share the ID, FirstOrDefault returns the first
                // in cache order.
                if (_accountTypes != null && pAccountTypeID > 0) {
                    return _accountTypes.FirstOrDefault(at => at.AccountTypeID == pAccountTypeID);
                }
                return null;
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

        /// <summary>
        /// Checks whether the guest online account of the contact on the reservation is active
        /// </summary>
        /// <param name="pReservationID"></param>
        /// <param name="pContactID"></param>
        /// <returns></returns>
        [HttpGet]
        public bool CheckIfGOAGuestActive(int pReservationID, int pContactID) {
            try {
                // The reservation and contact IDs are forwarded in parameter order.
                return GuestOnlineAccount.CheckIfGuestActive(pReservationID, pContactID);
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

        #endregion
        #region Reservation Controller Region

        /// <summary>
        /// Loads and returns a list of Reservation Statuses
        /// </summary>
        /// <returns>Returns A List of type="SdlReservationStatus"</returns>
        [HttpGet]
        public List<SdlReservationStatus> GetReservationStatuses() {
            try {
                // Returned as SdlCache exposes it, with no filtering. A null from the cache
                // reaches the client as null.
                return SdlCache.ReservationStatuses;
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

        /// <summary>
        /// Will return the AccountStruct objects that refer to booker
        /// accounts or pay by accounts
        /// </summary>
        /// <param name="pAccountName"></param>
        /// <returns></returns>
        [HttpGet]
        public List<AccountsStruct> GetBookedByPayByAccounts(string pAccountName) {
            try {
                // Call Method
                return SdlAccount.LoadBookedByPayByAccounts(pAccountName);
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

        /// <summary>
        /// Will return the contacts of the account
        /// </summary>
        /// <param name="pAccountID"></param>
        /// <param name="pOnlyIsActive">Only get active contacts</param>
        /// <returns></returns>
        [HttpGet]
        public List<SdlContact> GetAccountContacts(int pAccountID, bool pOnlyIsActive) {
            try {
                // Get Contacts
                List<SdlContact> _accContacts = SdlAccount.GetContacts(pAccountID);

                // Filter for active, if necessary
                if (_accContacts != null && _accContacts.Count > 0 && pOnlyIsActive) {
                    // The filter runs only when pOnlyIsActive is set and the list has entries. A
                    // null list from GetContacts is returned as null, and an empty list is
                    // returned unchanged. Where plus ToList builds a new list, so the list that
                    // GetContacts returned is not modified.
                    _accContacts = _accContacts.Where(ac => ac.IsActive).ToList();
                }

                // Return
                return _accContacts;
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

        /// <summary>
        /// Will return a list of account contact description objects
        /// </summary>
        /// <param name="pAccountID"></param>
        /// <returns></returns>
        [HttpGet]
        public List<AccountContactDetails> GetAccountContactsDetails(int pAccountID) {
            try {
                return SdlAccount.GetContactDetails(pAccountID);
            }
            catch(Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

        /// <summary>
        /// Will return an account contact description object
        /// </summary>
        /// <param name="pAccountID"></param>
        /// <param name="pContactID"></param>
        /// <returns></returns>
        [HttpGet]
        public AccountContactDetails GetAccountContactDetails(int pAccountID, int pContactID) {
            try {
                return SdlAccount.GetContactDetails(pAccountID, pContactID);
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

        /// <summary>
        /// Returns all appropriate rates that is not device specific for currently selected product and account
        /// </summary>
        /// <param name="pProductID"></param>
        /// <param name="pAccountID"></param>
        /// <param name="pRateType"></param>
        /// <param name="pAccomOnly"></param>
        /// <param name="pForConference"></param>
        /// <param name="pCurrentApp"></param>
        /// <param name="pStartDate"></param>
        /// <param name="pEndDate"></param>
        /// <returns></returns>
        [HttpGet]
        public List<PosRateNames> GetRateNames(int pProductID, int pAccountID, RateConsts pRateType, bool pAccomOnly,
                                                    bool pForConference, ShAppTypes pCurrentApp, DateTime pStartDate, DateTime pEndDate) {
            // When pAccomOnly is false the shorter overload runs and pStartDate and pEndDate are
            // never forwarded, so the dates only affect accommodation-only lookups. pAccomOnly
            // itself is still passed in both branches, so the callee sees the flag either way.
            try {
                // If accomodation only, push some more params through
                return !pAccomOnly ? SdhRateNames.GetRateNames(pProductID, pAccountID, pRateType, pAccomOnly, pForConference, pCurrentApp) : 
                                      SdhRateNames.GetRateNames(pProductID, pAccountID, pRateType, pAccomOnly, pForConference, pCurrentApp, pStartDate, pEndDate);
            }
            catch(Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

        /// <summary>
        /// Returns the accounts that can incurr or receive charges
        /// </summary>
        /// <param name="pReservationID"></param>
        /// <returns></returns>
        [HttpGet]
        public List<BillAccount> GetBillingAccounts(int pReservationID) {
            try {
                // Only the reservation ID is forwarded. The list comes back exactly as
                // SdhReservation builds it.
                return SdhReservation.GetBillingAccounts(pReservationID);
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

        /// <summary>
        /// For group reservations only. Will retrieve the transactions on all
        /// reservations linked to this group.
        /// </summary>
        /// <param name="pReservationID"></param>
        /// <param name="pIsGroup"></param>
        /// <returns></returns>
        [HttpPost]
        public List<SdhTransaction> GetReservationGroupTransactions(int pReservationID, bool pIsGroup) {
            try {
                // A null result from GetResGroupTrans is replaced by an empty list, so clients
                // always receive a list. This action is marked HttpPost, so only a POST request
                // reaches it even though its name starts with Get.
                List<SdhTransaction> _transactions = SdhTransaction.GetResGroupTrans(pReservationID, pIsGroup);
                return _transactions ?? new List<SdhTransaction>();
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

        /// <summary>
        /// Wraps around the SdhTransactionLayout class to
        /// return the transactions in the desired layout.
        /// View, ResOrQuote, ECef = Active Reservation or Quote
        /// </summary>
        /// <param name="pTranView"></param>
        /// <param name="pReservationID"></param>
        /// <param name="pQuoteID"></param>
        /// <param name="pDocType"></param>
        /// <param name="pDoSort"></param>
        /// <returns>The list of line items that needs to be displayed.</returns>
        [HttpPost]
        public List<SdhTransaction.sTransDispInfo> GetTransactionLayout(
           TransactionViewConsts pTranView, int pReservationID, int pQuoteID, 
           HTMLDocType pDocType, bool pDoSort
        ) {
            try {
                // A new SdhTransactionLayout is built for each request, and only its Transactions
                // list is kept. A null Transactions list becomes an empty list. Like the group
                // transactions action, this one answers only POST.
                List<SdhTransaction.sTransDispInfo> _trans = new SdhTransactionLayout(pTranView, pReservationID, pQuoteID, pDocType, pDoSort).Transactions;
                return _trans ?? new List<SdhTransaction.sTransDispInfo>();
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

        /// <summary>
        /// Calculation of the outstanding balance, total before deductions,
        /// total balance due, 
        /// </summary>
        /// <param name="pReservationID"></param>
        /// <returns></returns>
        [HttpGet]
        public ReservationBalances CalculateReservationBalances(int pReservationID) {
            try {
                // Only the reservation ID is forwarded. The balances come back exactly as
                // CalcReservationBalances returns them.
                return SdhTransaction.CalcReservationBalances(pReservationID);
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

        #endregion
        #region Product Controller region

        /// <summary>
        /// Will return the database objects for the list of product types.
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public List<SdhProductType> GetAllProductTypes() {
            try {
                // Returned as SdlCache exposes it, with no filtering. A null from the cache
                // reaches the client as null.
                return SdlCache.ProductTypes;
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

         /// <summary>
         /// Returns the node list for the product types and products not restricted by
         /// function access profile
         /// </summary>
         /// <param name="pRoomID"></param>
         /// <param name="ActiveTerminalID"></param>
         /// <returns></returns>
        [HttpGet]          
        public List<NodeClass.Node> GetChargesTreeViewData(int pRoomID, int ActiveTerminalID) {
            try {
                // pRoomID and ActiveTerminalID are forwarded as the client sends them, so the
                // terminal comes from the request and not from server state.
                return NodeClass.LoadChargeNodes(pRoomID, ActiveTerminalID);
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

        #endregion
        #region Venue Controller Region

        /// <summary>
        /// Check with the currently set venue whether this
        /// product is an accommodation
        /// </summary>
        /// <param name="pProductID"></param>
        /// <returns></returns>
        [HttpGet]
        public bool IsAccommodation(int pProductID) {
            try {
                return SdlCache.IsAccommodation(pProductID);
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

        /// <summary>
        /// Check with the currently set venue whether this
        /// storage area may be deactivated
        /// </summary>
        /// <param name="pStorageAreaID"></param>
        /// <returns></returns>
        [HttpGet]
        public bool MayDeactivateStorageArea(int pStorageAreaID) {
            try {
                return SdlCache.MayDeactivateStorageArea(pStorageAreaID);
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

        /// <summary>
        /// Check with the currently set venue whether this
        /// product is an Non-accommodation
        /// </summary>
        /// <param name="pProductID"></param>
        /// <returns></returns>
        [HttpGet]
        public bool IsNonAccommodation(int pProductID) {
            try {
                return SdlCache.IsNonAccommodation(pProductID);
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

        /// <summary>
        /// Check with the currently set venue whether this
        /// product is a conference
        /// </summary>
        /// <param name="pProductID"></param>
        /// <returns></returns>
        [HttpGet]
        public bool IsConference(int pProductID) {
            // Same cache-based check as IsAccommodation, for conference products.
            try {
                return SdlCache.IsConference(pProductID);
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

        /// <summary>
        /// Checks whether this reservation has at least one accommodation charge
        /// </summary>
        /// <param name="pReservationID"></param>
        /// <returns></returns>
        [HttpGet]
        public bool AccommodationChargeExist(int pReservationID) {
            try {
                // Only the reservation ID is passed here. The dated overloads are exposed as
                // separate actions because Web API selects actions by name and by parameters.
                return SdhTransaction.AccomChargeExist(pReservationID);
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

        /// <summary>
        /// Checks if there is an accommodation charge linked to this reservation using dates.
        /// </summary>
        /// <param name="pReservationID"></param>
        /// <returns></returns>
        [HttpGet]
        public bool AccommodationChargeExist2(int pReservationID, DateTime pEffectiveDate, bool pUseOriginal) {
            try {
                // This is the same lookup as AccommodationChargeExist, with the effective date and
                // pUseOriginal added. The three AccommodationChargeExist actions differ only in
                // how many arguments reach AccomChargeExist.
                return SdhTransaction.AccomChargeExist(pReservationID, pEffectiveDate, pUseOriginal);
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

        /// <summary>
        /// Checks if there is an accommodation charge linked to this reservation.
        /// Will exclude charges by the passed in contact ID if the contactid is included.
        /// If the contact id equals zero, this check will be for any contact.
        /// </summary>
        /// <param name="pReservationID"></param>
        /// <param name="pContactID">Usualy a child's ID so that the adult's charge can be excluded.</param>
        /// <returns></returns>
        [HttpGet]        
        public bool AccommodationChargeExist3(int pReservationID ,DateTime pEffectiveDate, bool pUseOriginal, int pContactID) {
            try {
                // All four arguments are forwarded unchanged, including a zero contact ID.
                return SdhTransaction.AccomChargeExist(pReservationID, pEffectiveDate, pUseOriginal, pContactID);
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

        /// <summary>
        /// Queries the month rates table for a rate type
        /// </summary>
        /// <param name="pProductID"></param>
        /// <param name="pRateNameID"></param>
        /// <param name="pDate"></param>
        /// <returns></returns>
        [HttpGet]        
        public RateTypeConsts GetRateType(int pProductID, int pRateNameID, DateTime pDate) {
            try {
                return SdhMonthRates.GetRateType(pProductID, pRateNameID, pDate);
            } catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

        /// <summary>
        /// Gets the basic Sim Info object from the database.
        /// </summary>
        [HttpGet]        
        public SdlVenueInfo.ActiveVenueInfoStruct GetActiveVenueInfo(int pVenueID) {
            try {
                // The venue comes from pVenueID and goes through the FromDB call, not through
                // SdlCache's active venue.
                return SdlVenueInfo.GetActiveVenueInfoFromDB(pVenueID);
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                // throw(exc) behaves exactly like throw exc; the parentheses change nothing.
                throw(exc);
            }
        }

        /// <summary>
        /// Returns the values related to the venue deposit that may be displayed when requesting a deposit
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public VenueDepositDetails GetVenueDepositDetails(int pVenueID) {
            try {
                // As with the venue info action, the venue comes from the parameter and not from
                // SdlCache's active venue.
                return SdlVenueInfo.GetVenueDepositDetails(pVenueID);
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw(exc);
            }
        }

        /// <summary>
        /// Returns the terminal information for the specified terminal
        /// </summary>
        /// <param name="pTerminal"></param>
        /// <returns></returns>
        [HttpGet]
        public ActiveTerminalInfo GetTerminalInfo(ShAppTypes pTerminal) {
            try {
                // The lookup goes through SdlCache and is keyed by app type, not by a terminal ID.
                return SdlCache.GetTerminalInfo(pTerminal);
            }
            catch(Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw(exc);
            }
        }

        /// <summary>
        /// Will query the total of allocations to the specified debtors.
        /// </summary>
        /// <param name="pAccountID"></param>
        /// <param name="pResID"></param>
        /// <returns></returns>
        [HttpGet]        
        public decimal GetDebtorAllocations(int pAccountID, int pResID) {
            try {
                // The total is returned as a decimal for the given account and reservation pair,
                // with both IDs passed unchanged.
                return SdhDebtor.GetDebtorAlloctions(pAccountID, pResID);
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

        /// <summary>
        /// Charges the outstanding balance of all reservations within
        /// the respective group reservation.
        /// Returns a list of the transactions that were created
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public List<SdhTransaction> ChargeGroupReservations(string pActiveTerminalID, int pGroupID, bool pAllocateMaster, int pActiveUserID, DateTime pOriginalDateArrival) {
            try {
                // A new generator is created for each request, using the terminal ID supplied by
                // the client, which is a string in this action. The other four arguments go to
                // ChargeGroupReservations unchanged, and the transactions it creates are returned
                // as given.
                SdhTransactionGenerate _tranGenerate = new SdhTransactionGenerate(pActiveTerminalID);
                return _tranGenerate.ChargeGroupReservations(pGroupID, pAllocateMaster, pActiveUserID, pOriginalDateArrival);
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }

        }

        /// <summary>
        /// Checks if a transaction for the specified product and date already exists
        /// </summary>
        /// <param name="pProductID"></param>
        /// <param name="pQuoteResID"></param>
        /// <param name="pEffectiveDate"></param>
        /// <param name="pIsQuote"></param>
        /// <returns></returns>
        [HttpGet]
        public bool TransactionExist(int pProductID, int pQuoteResID, DateTime pEffectiveDate, bool pIsQuote) {
            try {
                // The last argument is fixed at 0 for every call through this endpoint, so clients
                // cannot choose a different value.
                return SdhTransaction.TranExist(pProductID, pQuoteResID, pEffectiveDate, pIsQuote, 0);
            } catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }


        #endregion
        #region OpenReservations Controller Region

        /// <summary>
        /// Will query the logged in user of the open reservation.
        /// </summary>
        /// <param name="pReservationID"></param>
        /// <param name="pGroupResID"></param>        
        /// <param name="pActiveUserID"> UserID of the currently logged in user</param>
        [HttpGet]        
        public int GetUserID(int pReservationID, int pGroupResID, int pActiveUserID) {
            try {
                // pActiveUserID is forwarded exactly as the client sends it. The server does not
                // derive it.
                return SdlOpenReservations.GetUserID(pReservationID, pGroupResID, pActiveUserID);
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

        /// <summary>
        /// Will check whether the reservation is in use and if the
        /// userid is the user this reservation is in use by
        /// </summary>
        /// <param name="pReservationID"></param>
        /// <param name="pUserID"></param>
        /// <param name="pResetToActive"></param>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        [HttpGet]
        public bool ReservationExist(int pReservationID, int pUserID, bool pResetToActive, int pActiveUserID) {
            try {
                // A reservation object is constructed from the ID on every call and handed to
                // ReservationExist. An exception from that constructor is handled by the same
                // catch as one from ReservationExist.
                return SdlOpenReservations.ReservationExist(new SdhReservation(pReservationID), pUserID, pResetToActive, pActiveUserID);
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

        /// <summary>
        /// Removes the specified open reservation that belongs
        /// to the specified ID
        /// </summary>
        /// <param name="pReservationID"></param>
        /// <param name="pUserID"></param>
        /// <returns></returns>
        [HttpGet]
        public bool RemoveReservation(int pReservationID, int pUserID) {
            try {
                SdlOpenReservations.RemoveReservation(pReservationID, pUserID);
                // True is returned whenever RemoveReservation completes without throwing. Any
                // failure surfaces as an exception, so this action never returns false.
                return true;
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

        #endregion
        #region DayEndPicker Controller Region

        /// <summary>
        /// Returns a list of cashup info, each of which shoud be displayed.
        /// </summary>
        /// <returns></returns>
        [HttpGet]        
        public List<CashupManagement.DayEndPicker.DayEndInfo> GetCashupManagementDayEndList() {
            try {
                // Takes no parameters, and the list is returned exactly as DayEndPicker builds it.
                return CashupManagement.DayEndPicker.GetDayEndList();
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

        #endregion
        #region GroupReservation Controller Region

        /// <summary>
        /// Returns true if any group reservation member has checked out.
        /// </summary>
        /// <returns></returns>
        [HttpGet]        
        public bool GroupMemberHasCheckedOut(int pGroupResID) {
            try {
                // Only the group reservation ID is forwarded. No member list is loaded in this
                // action.
                return SdhGroupReservation.GroupMemberHasCheckedOut(pGroupResID);
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }
        #endregion
        #region Reservation Controller Region                
                
        /// <summary>
        /// Check if there are invoices cant be deleted because of new dates\
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public bool CheckInvoiceDates1(int pReservationID, DateTime pNewArrivalDate, DateTime pNewDepartureDate,
                                                           DateTime pOldArrivalDate, DateTime pOldDepartDate) {
            try {
                // The dates are forwarded in the order of the parameters: new arrival, new
                // departure, old arrival, old departure. Keep that order if either signature
                // changes.
                return SdhReservation.CheckInvoiceDates1(pReservationID, pNewArrivalDate, pNewDepartureDate, pOldArrivalDate, pOldDepartDate);
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

        /// <summary>
        /// Returns a list of Rate names that can be used for charging corresponding
        /// rates
        /// </summary>
        /// <returns></returns>
        [HttpGet]        
        public List<SdhRateName> GetAutomatedCorrRateNames() {
            // Keeps only rate names that are active and have at least one product type ID. If
            // SdlCache.RateNames is null, Where throws ArgumentNullException, which is logged and
            // rethrown by the catch below like any other failure.
            try {
                // Get active rates that are linked to product types
                return SdlCache.RateNames.Where(rn => rn.IsActive && rn.ProductTypeIDs.Count > 0).ToList();
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

        #endregion
        #region Activitar Controller Region

        /// <summary>
        /// Update Activitar booking and unlink the transaction
        /// </summary>
        /// <param name="pTransactionID"></param>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        [HttpGet]        
        public bool UnlinkActivitarTransaction(int pTransactionID, int pActiveUserID) {
            try {
                // pActiveUserID is forwarded exactly as the client sends it, together with the
                // transaction ID.
                return SdActivitarBookings.UnlinkTransaction(pTransactionID, pActiveUserID);
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

        #endregion
        #region OccResStatusReport Controller Region

        /// <summary>
        /// Loads a list of room types depending on what the report wants included regradless of what products may be active
        /// Room types sorted by Name
        /// </summary>
        /// <param name="pInclGhostRooms"></param>
        /// <param name="pInclHourlyRooms"></param>
        /// <returns></returns>
        [HttpGet]
        public List<TypeStruct> GetIncomeCompReportRoomTypes(bool pInclGhostRooms, bool pInclHourlyRooms) {
            try {
                // Both inclusion flags are forwarded unchanged. The ordering described in the
                // summary is applied by the helper and not here.
                return HelperClass.GetIncomeCompReportRoomTypes(pInclGhostRooms, pInclHourlyRooms);
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

        #endregion
        #region Levy Controller Region

        /// <summary>
        /// Returns the amount type on the levy.
        /// </summary>
        /// <param name="pLevyID"></param>
        /// <returns></returns>
        [HttpGet]        
        public LevyAmountTypes GetLevyAmountType(int pLevyID) {
            try {
                // Get the amount type
                return SdhLevies.GetLevyAmountType(pLevyID);
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

        #endregion       
        #region SimFinanceStockTakeCount Controller Region

        /// <summary>
        /// Returns a list of Product ID's within the range of the pScheduleID and pScheduleOtherID
        /// </summary>
        /// <param name="pScheduleID"></param>
        /// <param name="pScheduleOtherID"></param>
        /// <returns></returns>
        [HttpGet]        
        public List<int> GetProductsInStockTakesRange(int pScheduleID, int pScheduleOtherID) {
            try {
                // Both schedule IDs are forwarded in parameter order. No check here requires the
                // first to be the lower.
                return StockTakeSchedule.GetProductsInStockTakesRange(pScheduleID, pScheduleOtherID);
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

        #endregion
        #region SyncGeneral Controller Region

        /// <summary>
        /// Returns the current date and time of the server.
        /// </summary>
        /// <returns></returns>
        [HttpGet]        
        public DateTime GetServerDateTime() {
            try {
                // This is the server's local time, not UTC; its Kind is Local. Clients that sync
                // their clocks from this value must allow for the server's time zone.
                return DateTime.Now;
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

        /// <summary>
        /// A procedure that needs to be qued and done daily when the nightauditing is complete.
        /// Work Done: If product has auto changed status, then this method reverts status back to original
        /// </summary>
        [HttpGet]        
        public void SyncDailyProductStatusReset() {
            try {
                // The action returns void, so Web API answers a successful call with 204 No
                // Content. A failure is logged here and rethrown, and Web API reports it as an
                // error response.
                SdhProductStatuses.DailyReset();
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

        #endregion
        #region ShWELReportControl Controller Region

        /// <summary>
        /// Returns true if the specified resID has at least one exported transaction.
        /// </summary>
        /// <returns></returns>
        [HttpGet]        
        public bool ReservationHasExportedTransactions(int pReservationID) {
            try {
                // The second argument is always false here, so clients cannot request the true
                // form of this check.
                return SdhTransaction.ReservationHasExportedTransactions(pReservationID, false);
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }
        #endregion
        #region  RoomTypeSelectControl Controller Region

        /// <summary>
        /// Returns a list of Accomm Products that are accommodations that can be occupied 
        /// soley usefull within this selection.
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public List<WizardRoomTypeSelect> GetWizardAccommodationProducts(bool p24HourRooms, DateTime pStartDate, DateTime pEndDate) {
            try {
                // The 24-hour flag and the date range are forwarded as received, with no ordering
                // check on the dates.
                return SdhProducts.GetWizardAccommodationProducts(p24HourRooms, pStartDate, pEndDate);
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

        #endregion
        #region BookingReservationsControl Controller Region

        /// <summary>
        /// Count all complete digit notetypes that has the respective entityid for groups.
        /// If pReminded = false, then only reminded notes will be counted, in addition
        /// pDailyReminders can also be added, otherwise all results will be counted.
        /// </summary>
        /// <returns></returns>
        [HttpGet]        
        public int CountNotes(int pUserID, bool pReminded ,bool pDailyReminder, NoteEntity pNoteEntityEnum, int pNoteEntityID) {
            try {
                // The last argument is always null from this endpoint. Every other argument is
                // forwarded as received from the query.
                return SdlNote.CountNotes(pUserID, pReminded, pDailyReminder, pNoteEntityEnum, pNoteEntityID, null);
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

        /// <summary>
        /// Returns true if the current venue has room rates where 24 Hour is false
        /// </summary>
        /// <returns></returns>
        [HttpGet]        
        public bool HasVisibleNon24HourRooms() {
            try {
                // Takes no parameters, so the answer depends only on server-side state.
                return SdhProducts.HasVisibleNon24HourRooms();
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }
        }

        #endregion
        #region GRVScreen controller region
        /// <summary>
        /// Checks if supplier has had exported GRVs
        /// </summary>
        /// <param name="pAccountID"></param>
        /// <returns></returns>
        [HttpGet]
        public bool SupplierHasGRVRecorded(int pAccountID) {
            try {
                // Check
                return SdlAccount.SupplierHasGRVRecorded(pAccountID);
            }
            catch (Exception exc) {
                Utils.WriteLog(exc, Utils.LogType.Error);
                throw exc;
            }

        }
        #endregion
    }
}
