/*
 * Exposes Web API actions for lookups, contact and account checks, transactions, reservations,
 * HTML documents, images and stock taking, mostly by forwarding to static members or constructors
 * in SdlUtils and SBase types. Every action runs its body in a try block whose catch writes the
 * exception with Utils.WriteLog as ExceptionThrown and then throws it again, so the Web API
 * pipeline still sees the failure. Many lookup actions read lists held by SdlCache and either
 * return them as they are or filter them with LINQ. LoadHTMLDocWithVariables is the one multi-step
 * path: it loads stored custom document data by Guid, builds the document and then fills in
 * variables chosen by document type.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Http;
using SBase;
using SdlUtils;
using SdlUtils.Structs;
using WEBHOST.Attributes;

namespace WEBHOST
{
    public partial class WEBController : ApiController
    {

        /// <summary>
        /// Returns the title lookup elements that SdlCache.LuLookupTitles exposes through its list
        /// member.
        /// </summary>
        [HttpGet]
        public List<SdlLookupElement> GetLookupTitles()
        {
            try
            {
                return SdlCache.LuLookupTitles.list;
            }
            catch (Exception e)
            {
                // Logging comes before the rethrow, so the failure is recorded even though the Web
                // API pipeline turns the rethrown exception into an error response.
                Utils.WriteLog(e, Utils.LogType.ExceptionThrown);
                // throw e restarts the exception's stack trace at this method; the trace that
                // WriteLog wrote on the line above was captured before that reset.
                throw e;
            }
        }
        /// <summary>
        /// Forwards both the name and pAccountID to SdlAccount.CheckIfAccountNameExist and returns
        /// its answer unchanged.
        /// </summary>
        [HttpGet]
        public bool CheckIfAccountNameExist(string pAccountName, int pAccountID)
        {
            try
            {
                return SdlAccount.CheckIfAccountNameExist(pAccountName, pAccountID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ExceptionThrown);
                throw ex;
            }
        }
        /// <summary>
        /// Returns SdlAccount's red-flag answer for the account ID.
        /// </summary>
        [HttpGet]
        public bool IsRedFlagAccount(int pAccountID)
        {
            try
            {
                return SdlAccount.IsRedFlag(pAccountID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ExceptionThrown);
                throw ex;
            }
        }
        /// <summary>
        /// Same check as IsRedFlagAccount, but made for a contact through SdlContact.IsRedFlag.
        /// </summary>
        [HttpGet]
        public bool ContactIsRedFlag(int pContactID)
        {
            try
            {
                return SdlContact.IsRedFlag(pContactID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ExceptionThrown);
                throw ex;
            }
        }
        /// <summary>
        /// Passes the reservation, account and contact IDs through to SdhTransaction and returns
        /// its yes/no answer.
        /// </summary>
        [HttpGet]
        public bool TransactionInvoicedOnBillAccount(int pResID, int pAccountID, int pContactID)
        {
            try
            {
                return SdhTransaction.TranInvoicedOnBillAccount(pResID, pAccountID, pContactID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ExceptionThrown);
                throw ex;
            }
        }
        /// <summary>
        /// The action name differs from the method it calls, IsAllTransInvoiced; the int that
        /// method returns is passed back without change.
        /// </summary>
        [HttpGet]
        public int GetInvoicedTransactions(int pResID, int pAccID, int pContactID)
        {
            try
            {
                return SdhTransaction.IsAllTransInvoiced(pResID, pAccID, pContactID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ExceptionThrown);
                throw ex;
            }
        }
        /// <summary>
        /// Returns the int from SdhTransaction.AllTransOnBooking for the same three IDs that
        /// GetInvoicedTransactions takes.
        /// </summary>
        [HttpGet]
        public int GetResTransactions(int pResID, int pAccID, int pContactID)
        {
            try
            {
                return SdhTransaction.AllTransOnBooking(pResID, pAccID, pContactID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ExceptionThrown);
                throw ex;
            }
        }
        /// <summary>
        /// Returns whether SdhTransaction finds transactions for this reservation, account and
        /// contact combination.
        /// </summary>
        [HttpGet]
        public bool CheckTransactionsExist(int pResID, int pAccountID, int pContactID)
        {
            try
            {
                return SdhTransaction.CheckTransactionsExist(pResID, pAccountID, pContactID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ExceptionThrown);
                throw ex;
            }
        }
        /// <summary>
        /// Marked HttpPost because its complex model parameter is bound from the request body by
        /// Web API's default rules, not from the query string.
        /// </summary>
        [HttpPost]
        public List<SearchUndesirables.UndersiablesTable> SearchUndesirablesTable(SearchUndesirables.UndersirablesModel pParams)
        {
            try
            {
                return SearchUndesirables.SearchUndesirablesTable(pParams);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ExceptionThrown);
                throw ex;
            }
        }
        /// <summary>
        /// Loads the extra details shown for one contact listed in the undesirables search.
        /// </summary>
        [HttpGet]
        public SearchUndesirables.DisplayUndesirableMoreInfo UndesirableMoreInfoLoad(int pContactID)
        {
            try
            {
                return SearchUndesirables.UndesirableMoreInfoLoad(pContactID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ExceptionThrown);
                throw ex;
            }
        }
        /// <summary>
        /// Loads the search fields for a person by contact ID through SdlUtils.ContactSearch.
        /// </summary>
        [HttpGet]
        public ContactSearch.ContactSearchFields LoadPersonSearchDetails(int pContactID)
        {
            try
            {
                return SdlUtils.ContactSearch.LoadPersonSearchDetails(pContactID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ExceptionThrown);
                throw ex;
            }
        }
        /// <summary>
        /// The contact is built by the SdlContact constructor from the ID. Whatever that
        /// constructor does with an unknown ID is what this action returns or throws.
        /// </summary>
        [HttpGet]
        public SdlContact GetContact(int pContactID)
        {
            try
            {
                return new SdlContact(pContactID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ExceptionThrown);
                throw ex;
            }
        }
        /// <summary>
        /// Builds the whole contact only to read its EmailAddress property.
        /// </summary>
        [HttpGet]
        public string GetContactEmail(int pContactID)
        {
            try
            {
                return new SdlContact(pContactID).EmailAddress;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ExceptionThrown);
                throw ex;
            }
        }
        [HttpGet]
        public bool IsValidIPAddress(string pAddress)
        {
            try
            {
                // The parsed address is only needed as TryParse's out target; only the success
                // flag is returned.
                System.Net.IPAddress lIPAddress = null;
                if (System.Net.IPAddress.TryParse(pAddress, out lIPAddress))
                {
                    return true;
                }
                else { return false; }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ExceptionThrown);
                throw ex;
            }
        }
        /// <summary>
        /// Returns the relationship type lookups that SdlCache.LuLookupRelationshipTypes exposes.
        /// </summary>
        [HttpGet]
        public List<SdlLookupElement> GetLookupRelationshipTypes()
        {
            try
            {
                return SdlCache.LuLookupRelationshipTypes.list;
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ExceptionThrown);
                throw e;
            }
        }
        /// <summary>
        /// Returns the status lookups that SdlCache.LuLookupStatus exposes.
        /// </summary>
        [HttpGet]
        public List<SdlLookupElement> GetLookupStatuses()
        {
            try
            {
                return SdlCache.LuLookupStatus.list;
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ExceptionThrown);
                throw e;
            }
        }
        /// <summary>
        /// Returns the ethnicity lookups that SdlCache.LuLookupEthnicities exposes.
        /// </summary>
        [HttpGet]
        public List<SdlLookupElement> GetLookupEthnicities()
        {
            try
            {
                return SdlCache.LuLookupEthnicities.list;
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ExceptionThrown);
                throw e;
            }
        }
        /// <summary>
        /// Returns the religion lookups that SdlCache.LuLookupReligions exposes.
        /// </summary>
        [HttpGet]
        public List<SdlLookupElement> GetLookupReligions()
        {
            try
            {
                return SdlCache.LuLookupReligions.list;
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ExceptionThrown);
                throw e;
            }
        }
        /// <summary>
        /// Returns the language lookups that SdlCache.LuLookupLanguages exposes.
        /// </summary>
        [HttpGet]
        public List<SdlLookupElement> GetLookupLanguages()
        {
            try
            {
                return SdlCache.LuLookupLanguages.list;
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ExceptionThrown);
                throw e;
            }
        }
        /// <summary>
        /// Returns the SdlImage object built from the ID. LoadContactPhotoGraphImage returns the
        /// same image as base64 text instead.
        /// </summary>
        [HttpGet]
        public SdlImage LoadImage(int pImgID)
        {
            try
            {
                return new SdlImage(pImgID);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ExceptionThrown);
                throw e;
            }
        }
        /// <summary>
        /// Loads the reservation, adds the contact to it in memory, then saves it as the active
        /// user. The bool from Save is the result. AddContact must run before Save, or the new
        /// contact is never persisted.
        /// </summary>
        [HttpGet]
        public bool AddContactToRes(int pResID, int pContactID, int pActiveUserID)
        {
            try
            {
                var r = new SdhReservation(pResID);
                r.AddContact(pContactID);
                return r.Save(pActiveUserID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ExceptionThrown);
                throw ex;
            }
        }
        /// <summary>
        /// Same load, add and save sequence as AddContactToRes, but it calls the AddContact
        /// overload that also takes pHaveAccount.
        /// </summary>
        [HttpGet]
        public bool AddContact1(int pResID, int pContactID, bool pHaveAccount, int pActiveUserID)
        {
            try
            {
                SdhReservation r = new SdhReservation(pResID);
                r.AddContact(pContactID, pHaveAccount);
                return r.Save(pActiveUserID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ExceptionThrown);
                throw ex;
            }
        }
        /// <summary>
        /// Moves the contact's transactions from pResID to pNewResID through SdhTransaction.
        /// Nothing is returned, so a caller learns of failure only from the rethrown exception.
        /// </summary>
        [HttpGet]
        public void TransferContactTransactionsToReservation(int pResID, int pNewResID, int pContactID, int pActiveUserID)
        {
            try
            {
                SdhTransaction.TransferContactTransactionsToReservation(pResID, pNewResID, pContactID, pActiveUserID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ExceptionThrown);
                throw ex;
            }
        }
        /// <summary>
        /// The two trailing arguments to SdlActivityLog.GetActivities are fixed at -1 for every
        /// call through this action, so callers cannot set them.
        /// </summary>
        [HttpGet]
        public List<ActivityDetails> GetActivities(DateTime pStartDate, DateTime pEndDate, int pResID, string pTableName, bool pSearchDates)
        {
            try
            {
                return SdlActivityLog.GetActivities(pStartDate, pEndDate, pResID, pTableName, pSearchDates, -1, -1);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ExceptionThrown);
                throw ex;
            }
        }
        /// <summary>
        /// Returns the activity log categories for the given application type.
        /// </summary>
        [HttpGet]
        public List<SdlActivityLog.Categories> LoadCategories(Enums.ShAppTypes pCurrentApp)
        {
            try
            {
                return SdlActivityLog.LoadCategories(pCurrentApp);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ExceptionThrown);
                throw ex;
            }
        }
        /// <summary>
        /// Returns whether SdhReservation classes this reservation as a conference reservation.
        /// </summary>
        [HttpGet]
        public bool IsConferenceReservation(int pResID)
        {
            try
            {
                return SdhReservation.IsConferenceReservation(pResID);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ExceptionThrown);
                throw e;
            }
        }
        /// <summary>
        /// Looks up a payment type's name by ID through SdlPaymentTypes.
        /// </summary>
        [HttpGet]
        public string GetPaymentTypeName(int pPaymentTypeID)
        {
            try
            {
                return SdlPaymentTypes.GetPaymentTypeName(pPaymentTypeID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ExceptionThrown);
                throw ex;
            }
        }
        /// <summary>
        /// Returns the calendar properties for one user, read through
        /// CalendarClass.GetUsersCalendarProperties.
        /// </summary>
        [HttpGet]
        public CalendarClass.CalendarProperties GetUserCalendarProperties(int pUserID)
        {
            try
            {
                return CalendarClass.GetUsersCalendarProperties(pUserID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ExceptionThrown);
                throw ex;
            }
        }
        /// <summary>
        /// Returns a reservation built by the SdhReservation constructor from its ID.
        /// </summary>
        [HttpGet]
        public SdhReservation GetReservation(int pReservationID)
        {
            try
            {
                return new SdhReservation(pReservationID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ExceptionThrown);
                throw ex;
            }

        }
        /// <summary>
        /// Builds the reservation from pReservationID in the same way as GetReservation.
        /// </summary>
        [HttpGet]
        public SdhReservation GetPayGeniusReservation(int pReservationID, int pVenueID)
        {
            try
            {
                return new SdhReservation(pReservationID);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ExceptionThrown);
                throw e;
            }

        }
        /// <summary>
        /// Returns the product description from SdhProducts.GetProductDescription for pProductID.
        /// </summary>
        [HttpGet]
        public string GetPayGeniusProductDescription(int pProductID, int pVenueID)
        {
            try
            {
                return SdhProducts.GetProductDescription(pProductID);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ExceptionThrown);
                throw e;
            }
        }
        /// <summary>
        /// Returns only the categories whose IsActive equals the flag. True gives active categories
        /// and false gives inactive ones, not all of them. ToList gives the caller its own list.
        /// </summary>
        [HttpGet]
        public List<SdlMarketCategory> GetAllMarketCategories(bool pIsActive)
        {
            try
            {
                return SdlCache.MarketCategories.Where(R => R.IsActive == pIsActive).ToList();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ExceptionThrown);
                throw ex;
            }
        }
        /// <summary>
        /// Uses the same IsActive filter as GetAllMarketCategories: pIsActive=false yields only
        /// inactive entries.
        /// </summary>
        [HttpGet]
        public List<SdlReservationTextThree> GetAllReservationText3s(bool pIsActive)
        {
            try
            {
                return SdlCache.ReservationText3s.Where(R => R.IsActive == pIsActive).ToList();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ExceptionThrown);
                throw ex;
            }
        }
        /// <summary>
        /// Returns SdlCache.Countries directly, with no filtering.
        /// </summary>
        [HttpGet]
        public List<SdlCountry> GetCountries()
        {
            try
            {
                return SdlCache.Countries;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ExceptionThrown);
                throw ex;
            }
        }
        /// <summary>
        /// Returns SdlCache.ContactText1s directly, with no filtering.
        /// </summary>
        [HttpGet]
        public List<SdlContactText1> GetAllContactText1s()
        {
            try
            {
                return SdlCache.ContactText1s;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ExceptionThrown);
                throw ex;
            }
        }
        /// <summary>
        /// Returns SdlCache.ContactText2s directly, with no filtering.
        /// </summary>
        [HttpGet]
        public List<SdlContactText2> GetAllContactText2s()
        {
            try
            {
                return SdlCache.ContactText2s;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ExceptionThrown);
                throw ex;
            }
        }
        /// <summary>
        /// Returns SdlCache.ResTypes directly, with no filtering.
        /// </summary>
        [HttpGet]
        public List<SdlReservationType> GetReservationTypes()
        {
            try
            {
                return SdlCache.ResTypes;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ExceptionThrown);
                throw ex;
            }
        }
        /// <summary>
        /// Counts rows in SxUserAppSecurity that link the user to the security item. Any count
        /// above zero means the link exists.
        /// </summary>
        [HttpGet]
        public bool UserAppSecurityExist(int pActiveUserID, int pAppSecurityID)
        {
            try
            {
                // The filter is text built from the two integer IDs. For user 5 and item 12 it
                // reads " WHERE UserID=5 AND AppSecuretyID=12". The column name AppSecuretyID must
                // match the table as spelled.
                string where = " WHERE UserID=" + pActiveUserID.ToString() + " AND AppSecuretyID=" + pAppSecurityID.ToString();
                return (Utils.CountRows("SxUserAppSecurity", where) > 0);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ExceptionThrown);
                throw ex;
            }
        }
        /// <summary>
        /// FirstOrDefault returns null when no cached entry has this mAppSecuretyID, so the
        /// response body is null instead of an error.
        /// </summary>
        [HttpGet]
        public AppSecurityInfo LoadAppSecurity(int pAppSecurityID)
        {
            try
            {
                return SdlCache.AppSecurities.FirstOrDefault(A => A.mAppSecuretyID == pAppSecurityID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ExceptionThrown);
                throw ex;
            }
        }
        /// <summary>
        /// Returns SdlCache.AppSecurities as a whole.
        /// </summary>
        [HttpGet]
        public List<AppSecurityInfo> LoadAllAppSecurities()
        {
            try
            {
                return SdlCache.AppSecurities;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ExceptionThrown);
                throw ex;
            }
        }
        /// <summary>
        /// Unlike LoadAppSecurity, this action never returns null: an unmatched ID yields a freshly
        /// constructed SdlReservationReason with its default values.
        /// </summary>
        [HttpGet]
        public SdlReservationReason LoadReservationReason(int pReservationReasonID)
        {
            try
            {
                var lReason = SdlCache.ReservationReasons.FirstOrDefault(RR => RR.ReservationReasonID == pReservationReasonID);
                if (lReason == null) { return new SdlReservationReason(); }
                else { return lReason; }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ExceptionThrown);
                throw ex;
            }
        }
        /// <summary>
        /// Filters the cached reservation reasons with the same IsActive rule used for market
        /// categories.
        /// </summary>
        [HttpGet]
        public List<SdlReservationReason> GetReservationReasons(bool pIsActive)
        {
            try
            {
                return SdlCache.ReservationReasons.Where(R => R.IsActive == pIsActive).ToList();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ExceptionThrown);
                throw ex;
            }
        }
        /// <summary>
        /// Loads one HTML document by ID through the SdhHTMLDoc constructor. No variables are
        /// filled in, unlike LoadHTMLDocWithVariables.
        /// </summary>
        [HttpGet]
        public SdhHTMLDoc LoadHTMLDoc(int pHTMLDocID)
        {
            try
            {
                return new SdhHTMLDoc(pHTMLDocID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ExceptionThrown);
                throw ex;
            }
        }
        /// <summary>
        /// Returns the HTML document ID that SdhHTMLDoc.GetHTMLDocID gives for the document type.
        /// </summary>
        [HttpGet]
        public int GetHTMLDocID(Enums.HTMLDocType pHTMLDocType)
        {
            try
            {
                return SdhHTMLDoc.GetHTMLDocID(pHTMLDocType);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ExceptionThrown);
                throw ex;
            }
        }
        /// <summary>
        /// Returns the stored custom document data for this Guid. LoadHTMLDocWithVariables calls
        /// this action rather than SdhHTMLDoc directly.
        /// </summary>
        [HttpGet]
        public SdhHTMLDoc.CustomDocsData GetCustomDocData(System.Guid pCustomDocDataID)
        {
            try
            {
                return SdhHTMLDoc.GetCustomDocData(pCustomDocDataID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ExceptionThrown);
                throw ex;
            }
        }
        /// <summary>
        /// Stores the posted custom document data and returns the Guid from SdhHTMLDoc. A Guid of
        /// this kind is the key that GetCustomDocData and LoadHTMLDocWithVariables take.
        /// </summary>
        [HttpPost]
        public System.Guid SaveCustomDocData(SdhHTMLDoc.CustomDocsData pData)
        {
            try
            {
                return SdhHTMLDoc.SaveCustomDocData(pData);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ExceptionThrown);
                throw ex;
            }
        }
        /// <summary>
        /// Loads the stored data by Guid, builds the HTML document named by its HTMLDocID, and
        /// fills the document's variables with exactly one Add*Variables call picked by the branch
        /// chain below. pShowAccountInfo reaches only the final catch-all branch.
        /// </summary>
        [HttpGet]
        public SdhHTMLDoc LoadHTMLDocWithVariables(Guid pCustomDocGUIDno, bool pShowAccountInfo)
        {
            try
            {
                // Goes through this controller's own GetCustomDocData action, so a failure there
                // is logged by that action and then logged again by the outer catch below.
                SdhHTMLDoc.CustomDocsData d = GetCustomDocData(pCustomDocGUIDno);
                SdhHTMLDoc x = new SdhHTMLDoc(d.HTMLDocID);
                // A failure while filling variables is logged here, rethrown, and logged a second
                // time by the outer catch.
                try
                {
                    List<int> lTrans = new List<int>();
                    // CustomTranIDs is comma-separated text, and a trailing comma is trimmed
                    // first: "12,15," becomes [12, 15]. Null or empty text leaves the list empty.
                    // An empty part such as in "12,,15" makes Convert.ToInt32 throw a
                    // FormatException.
                    if (!string.IsNullOrEmpty(d.CustomTranIDs)) { lTrans = d.CustomTranIDs.TrimEnd(',').Split(',').Select(X => Convert.ToInt32(X)).ToList(); }
                    // The branches are tested in order, and the first match wins. Statement and
                    // InvoiceAsStatement get statement variables only when QuoteID is negative.
                    // With QuoteID 0 they miss both this branch and the quote branch and end in
                    // AddVariables.
                    if ((d.HTMLDocType == Enums.HTMLDocType.Statement || d.HTMLDocType == Enums.HTMLDocType.InvoiceAsStatement) && d.QuoteID < 0)
                    {
                        x.AddStatementVariables(d.HTMLDocID, d.ReservationID, d.ContactID, d.AccountID, d.InvoiceID, d.ActiveUserID, d.HTMLDocType, d.InvoiceType, d.UseGroupPax, d.Email, d.StatementType, d.EndDate, d.StatementFromRes, d.StartDate, pCustomDocGUIDno);
                    }
                    else if (d.HTMLDocType == Enums.HTMLDocType.Payment && d.QuoteID < 0)
                    {
                        // Payment documents get payment variables only when QuoteID is negative. A
                        // Payment with QuoteID 7 and Email true is handled by the quote branch
                        // instead.
                        x.AddPaymentVariables(d.HTMLDocID, d.ReservationID, d.ContactID, d.AccountID, d.InvoiceID, d.ActiveUserID, d.HTMLDocType, d.InvoiceType, d.UseGroupPax, d.Email, d.TranID);
                    }
                    else if ((d.HTMLDocType == Enums.HTMLDocType.Quote || d.QuoteID > 0) && d.Email)
                    {
                        // The quote is always loaded under the Conferences application type,
                        // whatever application asked for the document.
                        SdhQuote o = new SdhQuote(d.QuoteID, Enums.ShAppTypes.Conferences);
                        // Along with the loaded quote, this call passes the document viewer URL
                        // from SdhHTMLDoc and the same Guid, with -1 as the final argument.
                        x.AddQuoteVariables(d.HTMLDocID, d.ContactID, d.AccountID, d.InvoiceID, d.ActiveUserID, d.HTMLDocType, d.InvoiceType, d.UseGroupPax, d.Email, o, SdhHTMLDoc.GetDocumentViewerURL(), pCustomDocGUIDno, -1);
                    }
                    else if (d.HTMLDocType == Enums.HTMLDocType.PurchaseOrder)
                    {
                        // Reached only if no earlier branch matched. So a PurchaseOrder with
                        // QuoteID 3 and Email true is treated as a quote, not as a purchase order.
                        x.AddPurchaseOrderVariables(d.OrderNumber, d.HTMLDocType, d.AccountID, d.ContactID, d.HTMLDocID, d.Email, d.ActiveUserID, -1);
                    }
                    else
                    {
                        // This catch-all branch is the only one that uses the parsed transaction
                        // IDs and pShowAccountInfo.
                        x.AddVariables(d.HTMLDocID, d.ReservationID, d.ContactID, d.AccountID, d.InvoiceID, d.ActiveUserID, d.HTMLDocType, d.InvoiceType, d.UseGroupPax, d.Email, lTrans, pCustomDocGUIDno, pShowAccountInfo);
                    }

                    return x;
                }
                catch (Exception ex)
                {
                    Utils.WriteLog(ex, Utils.LogType.ExceptionThrown);
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ExceptionThrown);
                // The caller receives a new plain Exception that carries the original message and
                // the original's inner exception. The original exception's type and stack trace
                // are not passed on.
                throw new Exception(ex.Message, ex.InnerException);
            }
        }
        /// <summary>
        /// Always passes true as the second argument of SdhHTMLDoc.LoadHTMLDocs; callers choose
        /// only the active flag.
        /// </summary>
        [HttpGet]
        public List<SdhHTMLDoc> LoadHTMLDocs(bool pIsActive)
        {
            try
            {
                return SdhHTMLDoc.LoadHTMLDocs(pIsActive, true);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ExceptionThrown);
                throw ex;
            }
        }
        /// <summary>
        /// Returns SdlCache.Referals directly, with no filtering.
        /// </summary>
        [HttpGet]
        public List<SdlReferal> GetReferals()
        {
            try
            {
                return SdlCache.Referals;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ExceptionThrown);
                throw ex;
            }
        }
        /// <summary>
        /// Returns the decimal balance computed by SdhTransaction. pReturnContactBalance is passed
        /// through, so SdhTransaction decides which balance comes back.
        /// </summary>
        [HttpGet]
        public decimal GetReservationContactAccountBalance(int pReservationID, int pContactID, int pAccountID, bool pReturnContactBalance)
        {
            try
            {
                return SdhTransaction.CalcReservationContactAccountBalance(pReservationID, pContactID, pAccountID, pReturnContactBalance);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ExceptionThrown);
                throw ex;
            }
        }
        /// <summary>
        /// Copies the three child labels of the cached active venue into a new ChildTexts value for
        /// the client.
        /// </summary>
        [HttpGet]
        public SdlUtils.Structs.ChildTexts GetChildTexts()
        {
            try
            {
                var v = SdlCache.ActiveVenue;
                ChildTexts x = new ChildTexts();
                x.Child1Text = v.Child1Text;
                x.Child2Text = v.Child2Text;
                x.Child3Text = v.Child3Text;
                return x;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ExceptionThrown);
                throw ex;
            }
        }
        /// <summary>
        /// Copies the four reservation text labels of the active venue into a new ReservationTexts
        /// value.
        /// </summary>
        [HttpGet]
        public SdlUtils.Structs.ReservationTexts GetReservationTexts()
        {
            try
            {
                var v = SdlCache.ActiveVenue;
                ReservationTexts x = new ReservationTexts();
                x.ReservationText1 = v.ReservationText1;
                x.ReservationText2 = v.ReservationText2;
                x.ReservationText3 = v.ReservationText3;
                x.ReservationText4 = v.ReservationText4;
                return x;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ExceptionThrown);
                throw ex;
            }
        }
        /// <summary>
        /// Copies the two contact text labels of the active venue into a new ContactTexts value.
        /// </summary>
        [HttpGet]
        public SdlUtils.Structs.ContactTexts GetContactTexts()
        {
            try
            {
                var v = SdlCache.ActiveVenue;
                ContactTexts x = new ContactTexts();
                x.ContactText1 = v.ContactText1;
                x.ContactText2 = v.ContactText2;
                return x;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ExceptionThrown);
                throw ex;
            }
        }
        /// <summary>
        /// Returns the Name of SdlCache.ActiveVenue.
        /// </summary>
        [HttpGet]
        public string GetVenueName()
        {
            try
            {
                return SdlCache.ActiveVenue.Name;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ExceptionThrown);
                throw ex;
            }
        }
        /// <summary>
        /// Loads the room status for one product through SdhProductStatuses.
        /// </summary>
        [HttpGet]
        public RoomStatusStruct GetRoomStatus(int pProductID)
        {
            try
            {
                return SdhProductStatuses.LoadRoomStatus(pProductID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ExceptionThrown);
                throw ex;
            }
        }
        /// <summary>
        /// Returns the account's name from SdlAccount.GetName.
        /// </summary>
        [HttpGet]
        public string GetAccountName(int pAccountID)
        {
            try
            {
                return SdlAccount.GetName(pAccountID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ExceptionThrown);
                throw ex;
            }
        }
        /// <summary>
        /// Returns the image as base64 text so a JSON client can use it directly. Saving with the
        /// image's RawFormat keeps its stored encoding, so a JPEG stays a JPEG.
        /// </summary>
        [HttpGet]
        public string LoadContactPhotoGraphImage(int pImageID)
        {
            try
            {
                SdlImage i = new SdlUtils.SdlImage(pImageID);
                string imgStr = "";
                using (MemoryStream m = new MemoryStream())
                {
                    i.Image.Save(m, i.Image.RawFormat);
                    m.Position = 0;
                    // ToArray copies every byte written to the stream, whatever its current
                    // Position is.
                    byte[] imageBytes = m.ToArray();
                    m.Close();
                    imgStr = Convert.ToBase64String(imageBytes);
                }
                return imgStr;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ExceptionThrown);
                throw ex;
            }
        }
        /// <summary>
        /// Loads the image and then deletes it. The result is true whenever Delete returns without
        /// throwing; a failure surfaces as an exception, never as false.
        /// </summary>
        [HttpGet]
        public bool DeleteImage(int pImageID)
        {
            try
            {
                new SdlImage(pImageID).Delete();
                return true;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ExceptionThrown);
                throw ex;
            }
        }
        /// <summary>
        /// Returns the cached list of stock issue reason strings.
        /// </summary>
        [HttpGet]
        public List<string> GetStockIssueReasons()
        {
            try
            {
                return SdlCache.IssueReasons;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ExceptionThrown);
                throw ex;
            }
        }
        /// <summary>
        /// Returns the recipe details that IssueStockRecipe.GetRecipesToIssue gives.
        /// </summary>
        [HttpGet]
        public List<IssueStockRecipe.StockIssueRecipeDetails> GetStockIssueRecipes()
        {
            try
            {
                return IssueStockRecipe.GetRecipesToIssue();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ExceptionThrown);
                throw ex;
            }
        }
        /// <summary>
        /// Returns the product details that IssueStock.GetProductsToIssue gives.
        /// </summary>
        [HttpGet]
        public List<IssueStock.StockIssueProductDetails> GetStockIssueProducts()
        {
            try
            {
                return SdlUtils.IssueStock.GetProductsToIssue();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ExceptionThrown);
                throw ex;
            }
        }
        /// <summary>
        /// Returns the stock take variance products for one schedule and storage area.
        /// </summary>
        [HttpGet]
        public List<StockTakeVariance.StockTakeVarianceProduct> GetStockTakeVarianceProducts(int pScheduleID, int pStorageAreaID)
        {
            try
            {
                return StockTakeVariance.GetStockTakeVarianceProducts(pScheduleID, pStorageAreaID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ExceptionThrown);
                throw ex;
            }
        }
        /// <summary>
        /// Returns the latest date that StockTakeRecord reports as recordable for the schedule.
        /// </summary>
        [HttpGet]
        public DateTime GetLatestStockTakeRecordableDate(int pScheduleID)
        {
            try
            {
                return StockTakeRecord.GetLatestStockTakeRecordableDate(pScheduleID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ExceptionThrown);
                throw ex;
            }
        }
        /// <summary>
        /// Saves the stock list for a schedule and storage area as the active user, and returns the
        /// bool from StockTakeSchedule.SaveStockList. The parameters bind from the query string
        /// because the action is HttpGet.
        /// </summary>
        [HttpGet]
        public bool SaveStockTakeList(int pScheduleID, int pActiveUserID, int pStorageAreaID)
        {
            try
            {
                return StockTakeSchedule.SaveStockList(pScheduleID, pActiveUserID, pStorageAreaID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ExceptionThrown);
                throw ex;
            }
        }
        /// <summary>
        /// Returns the products that StockTakeRecord lists for recording against the schedule.
        /// </summary>
        [HttpGet]
        public List<StockTakeRecord.StockTakeRecordProduct> GetStockTakeProductsList(int pScheduleID)
        {
            try
            {
                return StockTakeRecord.GetStockTakeProductsList(pScheduleID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ExceptionThrown);
                throw ex;
            }
        }
    }
}
