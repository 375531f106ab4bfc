/*
 * Exposes Web API actions on the partial WEBController for rates, POS and telephone interface
 * postings, profiles, contacts, products, recipes, accounting exports and support routines. Most
 * actions pass their query parameters straight to a static library method and return that method's
 * result. Each action runs its call inside a try block, writes any caught exception to the log at
 * Error level, and rethrows it so the failure still leaves the action. Where a library call
 * reports text through an out parameter, the action puts the boolean result and that text into a
 * Structs.ResponseStruct. ClearProducts is the only action here that opens a database handler and
 * runs a stored procedure itself.
 */
using SdlUtils;
using System;
using System.Web.Http;
using System.Collections.Generic;
using System.Linq;

namespace WEBHOST
{
    public partial class WEBController : ApiController
    {
        #region Cached Data

        /// <summary>
        /// Builds a new SdhMonthRates from the five arguments and returns it, so all the loading
        /// happens in that constructor. Unlike the other actions, this one catches only
        /// ApplicationException. Any other exception type passes through without being logged here.
        /// </summary>
        [HttpGet] public SdhMonthRates LoadAllMonthRates3(int pMonth, int pYear, int pRateNameID, int pProductID, int pProductTypeID) { try { return new SdhMonthRates(pMonth, pYear, pRateNameID, pProductID, pProductTypeID); } catch (ApplicationException E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }
        /// <summary>
        /// The reservation ID and the caller's terminal ID go to SdhTransaction unchanged. The
        /// price comes back as a string, so any formatting is decided there and not here.
        /// </summary>
        [HttpGet] public string GetReservationRatePrice(int pResID, string ActiveTerminalID) { try { return SdhTransaction.GetReservationRatePrice(pResID, ActiveTerminalID); } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }
        /// <summary>
        /// Both the contact ID and the contact's venue ID are forwarded. The more-info object comes
        /// back to the client as built by SdhBilkers.
        /// </summary>
        [HttpGet] public SearchUndesirables.DisplayUndesirableMoreInfo GetOnlineContactBilkerInfo(int pContactID, int pContactVenueID) { try { return SdhBilkers.GetOnlineContactBilkerInfo(pContactID, pContactVenueID); } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }
        /// <summary>
        /// SdlProfiles.LoadInstances fills a caller-supplied list through a ref parameter, so the
        /// action creates an empty list first and returns it afterwards. If the loader adds
        /// nothing, the client receives an empty list rather than null.
        /// </summary>
        [HttpGet] public List<SdlProfiles.profileInstance> LoadInstances(int pClassID) { try { List<SdlProfiles.profileInstance> instanceList = new List<SdlProfiles.profileInstance>(); SdlProfiles.LoadInstances(pClassID, ref instanceList); return instanceList; } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }
        /// <summary>
        /// Follows the same fill-by-ref pattern as LoadInstances, but collects integer values for
        /// one contact. If none are found, the result is an empty list.
        /// </summary>
        [HttpGet] public List<int> LoadInstanceValues(int pContactID) { try { List<int> instValues = new List<int>(); SdlProfiles.LoadInstanceValues(pContactID, ref instValues); return instValues; } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }

        /// <summary>
        /// The posting actions take a pIsTelephone flag that is passed on with the tag, the POS or
        /// telephone ID and the acting user. Which interface is posted to is therefore decided
        /// inside SdhPosTab, not by the route used.
        /// </summary>
        [HttpGet] public bool PostInterfaceReservation(bool pIsTelephone, int pTag, int pPosTelID, int pActiveUserID) { try { return SdhPosTab.PostInterfaceReservation(pIsTelephone, pTag, pPosTelID, pActiveUserID); } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }
        /// <summary>
        /// Mirrors PostInterfaceReservation with the same four arguments in the same order, but
        /// calls the account posting routine instead.
        /// </summary>
        [HttpGet] public bool PostInterfaceAccount(bool pIsTelephone, int pTag, int pPosTelID, int pActiveUserID) { try { return SdhPosTab.PostInterfaceAccount(pIsTelephone, pTag, pPosTelID, pActiveUserID); } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }
        /// <summary>
        /// Returns the accounts that can be posted for the given interface. The flag and ID are
        /// forwarded exactly as received.
        /// </summary>
        [HttpGet] public List<Structs.InterfaceAccountsPostStruct> GetInterfacePostAccountList(bool pIsTelephone, int pPosTelID) { try { return SdhPosTab.GetInterfacePostAccountList(pIsTelephone, pPosTelID); } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }
        /// <summary>
        /// Works like GetInterfacePostAccountList, but returns reservation entries instead of
        /// accounts.
        /// </summary>
        [HttpGet] public List<Structs.InterfaceResersPostStruct> GetInterfacePostResersList(bool pIsTelephone, int pPosTelID) { try { return SdhPosTab.GetInterfacePostResersList(pIsTelephone, pPosTelID); } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }
        /// <summary>
        /// pFilterDate and pUnpostedChecked go straight to SdhPosTab, which applies both filters to
        /// the telephone interface list.
        /// </summary>
        [HttpGet] public List<Structs.TELInterfaceStruct> GetTELInterfaceList(DateTime pFilterDate, bool pUnpostedChecked) { try { return SdhPosTab.GetTELInterfaceList(pFilterDate, pUnpostedChecked); } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }
        /// <summary>
        /// Works like GetTELInterfaceList, with one extra pPOSSocketInterface flag passed between
        /// the date and the unposted filter. Argument order matters because all three filters are
        /// positional.
        /// </summary>
        [HttpGet] public List<Structs.POSInterfaceStruct> GetPOSInterfaceList(DateTime pFilterDate, bool pPOSSocketInterface, bool pUnpostedChecked) { try { return SdhPosTab.GetPOSInterfaceList(pFilterDate, pPOSSocketInterface, pUnpostedChecked); } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }
        /// <summary>
        /// Takes no arguments and returns the boolean reported by SdhPosTab.ClearPOSInterfaceFiles.
        /// </summary>
        [HttpGet] public bool ClearPOSInterfaceFiles() { try { return SdhPosTab.ClearPOSInterfaceFiles(); } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }
        /// <summary>
        /// Reports the result of SdhPosTab.IsPosSocket. The action's name differs from the library
        /// method's name, so a search for one will not find the other.
        /// </summary>
        [HttpGet] public bool GetIsPosSocket() { try { return SdhPosTab.IsPosSocket(); } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }

        /// <summary>
        /// Uses the same empty-list-then-fill-by-ref pattern as LoadInstances, but with no filter
        /// argument, so the whole set of classes is loaded.
        /// </summary>
        [HttpGet]
        public List<SdlProfiles.profileClass> LoadProfileClasses() { try { List<SdlProfiles.profileClass> Profiles = new List<SdlProfiles.profileClass>(); SdlProfiles.LoadClasses(ref Profiles); return Profiles; } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }
        /// <summary>
        /// The response is built before the try block, with Result set to false and MessageText set
        /// to an empty string. The library call then overwrites both: the boolean goes to Result,
        /// and the out parameter writes directly into rs.MessageText. This only compiles because
        /// MessageText is a field and rs is a local variable.
        /// </summary>
        [HttpGet]
        public Structs.ResponseStruct RetrieveBDCGRPropertyScores() { Structs.ResponseStruct rs = new Structs.ResponseStruct() { Result = false, MessageText = "" }; try { rs.Result = SdlContact.RetrieveBDCGRPropertyScores(out rs.MessageText); return rs; } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }
        /// <summary>
        /// Forwards the contact ID and the From and To dates unchanged. How the date range bounds
        /// the surveys is decided inside SdlContact.
        /// </summary>
        [HttpGet]
        public List<Structs.GuestSurveyList> GetGuestSurveysList(Int32 pContactID, DateTime pFrom, DateTime pTo) { try { return SdlContact.GetGuestSurveysList(pContactID, pFrom, pTo); } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }
        /// <summary>
        /// Returns one contact's reservation history as produced by SdlContact.
        /// </summary>
        [HttpGet]
        public List<Structs.ContactResHistory> GetContactReservationHistory(int pContactID) { try { return SdlContact.GetContactReservationHistory(pContactID); } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }

        /// <summary>
        /// Looks up the sub-category in SdlCache.SubCategories instead of calling a loader.
        /// FirstOrDefault takes the first entry whose ID matches, so a duplicate ID in the cache
        /// resolves to the earlier entry. When nothing matches, a newly constructed SubCategory is
        /// returned instead of null. Callers must inspect its fields to tell that the ID was not
        /// found.
        /// </summary>
        [HttpGet] public SubCategory GetSubCategory(int pSubCategoryID) { try { SubCategory S = SdlCache.SubCategories.FirstOrDefault(SC => SC.SubCategoryID == pSubCategoryID); if (S == null) S = new SubCategory(); return S; } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }
        /// <summary>
        /// The pIsEGuest flag goes to SdhReservationCheckIn, which decides which check-in app
        /// products apply.
        /// </summary>
        [HttpGet] public List<SdhReservationCheckIn.CheckInAppProducts> GetCheckInAppProducts(bool pIsEGuest) { try { return SdhReservationCheckIn.GetCheckInAppProducts(pIsEGuest); } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }
        /// <summary>
        /// Passes the contact, the reservation and the acting user, in that order, and returns the
        /// library's boolean.
        /// </summary>
        [HttpGet] public bool UpdatePreCheckInSentDate(int pContactID, int pReservationID, int pActiveUserID) { try { return SdlContact.UpdatePreCheckInSentDate(pContactID, pReservationID, pActiveUserID); } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }
        /// <summary>
        /// Uses the same ResponseStruct pattern as RetrieveBDCGRPropertyScores, with the out
        /// message written straight into rs.MessageText. Here, though, the response is created
        /// inside the try block.
        /// </summary>
        [HttpGet] public Structs.ResponseStruct PostToSage(int pAccountingExportID) { try { Structs.ResponseStruct rs = new Structs.ResponseStruct() { Result = false, MessageText = "" }; rs.Result = SdlAccountingExports.PostToSage(pAccountingExportID, out rs.MessageText); return rs; } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }
        /// <summary>
        /// Filters products by measurement type. LoadChooseMasterProductList below takes the same
        /// single argument.
        /// </summary>
        [HttpGet] public List<SdhProduct> LoadSmallerUnitProductsList(int pMeasurementTypeID) { try { return SdhProduct.LoadSmallerUnitProductsList(pMeasurementTypeID); } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }
        [HttpGet] public List<SdhProduct> LoadChooseMasterProductList(int pMeasurementTypeID) { try { return SdhProduct.LoadChooseMasterProductList(pMeasurementTypeID); } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }
        /// <summary>
        /// The recipe loader is reached through the SdlUtils namespace and receives the active-only
        /// flag and the reference date.
        /// </summary>
        [HttpGet] public List<Structs.RecipeStruct> LoadRecipes(bool pOnlyActive, DateTime pForDate) { try { return SdlUtils.Recipes.LoadAll(pOnlyActive, pForDate); } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }

        #endregion

        #region modified

        /// <summary>
        /// Both the original and the new product type IDs are forwarded along with the sub-category
        /// ID and name. SdhProduct therefore sees the move from one category to another.
        /// </summary>
        [HttpGet] public bool UpdateProductCategory(int pOriginalProductTypeID, int pProductTypeID, int pSubCategoryID, string pSubCategoryName, int pActiveUser) { try { return SdhProduct.UpdateProductCategory(pOriginalProductTypeID, pProductTypeID, pSubCategoryID, pSubCategoryName, pActiveUser); } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }
        /// <summary>
        /// Passes the scale product ID together with a product ID, and returns whatever
        /// SdhProduct.ScaleProdIDExist decides about that pair.
        /// </summary>
        [HttpGet] public bool ScaleProdIDExist(int pScaleProdID, int pProductID) { try { return SdhProduct.ScaleProdIDExist(pScaleProdID, pProductID); } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }

        /// <summary>
        /// Returns a count from SdhProduct and takes no filter argument.
        /// </summary>
        [HttpGet] public int CountInternetRatesOnProduct() { try { return SdhProduct.CountInternetRatesOnProduct(); } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }
        /// <summary>
        /// The active flag comes first and the smaller-unit product ID second, matching the library
        /// method's order.
        /// </summary>
        [HttpGet] public bool RemoveSmallerUnitFromProduct(bool pIsActive, int pSmallUnitProductID) { try { return SdhProduct.RemoveSmallerUnitFromProduct(pIsActive, pSmallUnitProductID); } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }

        /// <summary>
        /// The next scale product ID comes back as a string exactly as SdhProduct produces it.
        /// </summary>
        [HttpGet] public string GetNextScaleProdID() { try { return SdhProduct.GetNextScaleProdID(); } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }
        /// <summary>
        /// Returns the decimal price that SdhProduct.GetSmallerUnitPrice reports for the given
        /// product.
        /// </summary>
        [HttpGet] public decimal GetSmallerUnitPrice(int pProductID) { try { return SdhProduct.GetSmallerUnitPrice(pProductID); } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }
        /// <summary>
        /// The tax percentage is keyed by product type rather than by product, and it is returned
        /// as a string.
        /// </summary>
        [HttpGet] public string GetProductTaxPerc(int pProductTypeID) { try { return SdhProduct.GetProductTaxPerc(pProductTypeID); } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }
        /// <summary>
        /// Returns the boolean from SdhProduct.IsStockPerformedOnProduct for the given product.
        /// </summary>
        [HttpGet] public bool IsStockPerformedOnProduct(Int32 pProductID) { try { return SdhProduct.IsStockPerformedOnProduct(pProductID); } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }
        [HttpGet] public bool IsProductLinkedToRate(Int32 pProductID) { try { return SdhProduct.IsProductLinkedToRate(pProductID); } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }
        /// <summary>
        /// Passes the product ID and the price, and returns the library's boolean.
        /// </summary>
        [HttpGet] public bool DoProductRates(int pProductID, decimal pPrice) { try { return SdhProduct.DoProductRates(pProductID, pPrice); } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }

        /// <summary>
        /// The measurement type arrives as an enum value bound from the query together with the
        /// bulk flag. Both go to SdhProductTypes.
        /// </summary>
        [HttpGet] public List<Structs.Measurements> loadMeasurements(Enums.MeasurementTypes pMeasurementType, bool pIsBulk) { try { return SdhProductTypes.loadMeasurements(pMeasurementType, pIsBulk); } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }
        /// <summary>
        /// Returns only the IDs of the recipe's products as of pForDate, not the full product
        /// records.
        /// </summary>
        [HttpGet] public List<int> GetRecipeProducts(Int32 pRecipeID, DateTime pForDate) { try { return SdlUtils.Recipes.GetRecipeProductIDs(pRecipeID, pForDate); } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }
        /// <summary>
        /// Forwards the product type ID followed by four further category IDs, in the order
        /// received.
        /// </summary>
        [HttpGet] public Structs.ProductCategories GetAllMainAndSubCategories(int pProductTypeID, int pCategoryID2, int pCategoryID3, int pCategoryID4, int pCategoryID5) { try { return SdhProductTypes.GetAllMainAndSubCategories(pProductTypeID, pCategoryID2, pCategoryID3, pCategoryID4, pCategoryID5); } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }


        /// <summary>
        /// The action takes the rate name first and the product second, but
        /// SdhProduct.GetProductPrice is called with the product first. Keep this swap if either
        /// signature changes.
        /// </summary>
        [HttpGet] public decimal GetProductPriceWeb(Int32 pRateNameID, Int32 pProductID) { try { return SdhProduct.GetProductPrice(pProductID, pRateNameID); } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }
        /// <summary>
        /// Calls SdhProducts (plural) rather than SdhProduct. The balance is summed across all
        /// storage areas for the one product.
        /// </summary>
        [HttpGet] public decimal GetProductBalanceInAllStorageAreas(int pProductID) { try { return SdhProducts.GetCurrentBalanceInAllStorageAreas(pProductID); } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }
        [HttpGet] public decimal GetProductLastPrice(int pProductID) { try { return SdhProduct.GetProductLastPrice(pProductID); } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }

        /// <summary>
        /// The four flags go to SdhProducts together and decide which kinds of deleted entries are
        /// listed.
        /// </summary>
        [HttpGet] public List<Structs.DeletedProductsList> LoadDeletedProductsListStruct(bool pProduct, bool pCategory, bool pSubCategory, bool pIsSmallerUnits) { try { return SdhProducts.LoadDeletedProductsListStruct(pProduct, pCategory, pSubCategory, pIsSmallerUnits); } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }
        /// <summary>
        /// Passes the category, the sub-category, the smaller-units flag and the search string
        /// unchanged.
        /// </summary>
        [HttpGet] public List<Structs.ProductsList> LoadProductsListStruct(int pCategoryID, int pSubCategoryID, bool pShowSmallerUnits, string pSearchStr) { try { return SdhProducts.LoadProductsListStruct(pCategoryID, pSubCategoryID, pShowSmallerUnits, pSearchStr); } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }

        /// <summary>
        /// The month-end check writes its explanation straight into rs.MessageText, and its boolean
        /// becomes rs.Result.
        /// </summary>
        [HttpGet] public Structs.ResponseStruct CanExport(Enums.ReportAccountingType pReportAccountingType, int pExportID, DateTime pExportDate) { try { Structs.ResponseStruct rs = new Structs.ResponseStruct() { Result = false, MessageText = "" }; rs.Result = SdlMonthEnds.CanExport(pReportAccountingType, pExportID, pExportDate, out rs.MessageText); return rs; } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }

        /// <summary>
        /// The pFrom value is forwarded as-is to SdlAccountingExports.loadAccountsExported.
        /// </summary>
        [HttpGet] public List<Structs.AccountingExportData> loadAccountsExported(int pFrom) { try { return SdlAccountingExports.loadAccountsExported(pFrom); } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }
        /// <summary>
        /// In this library call the out message comes before the export ID and accounting type,
        /// unlike CanExport, where it comes last.
        /// </summary>
        [HttpGet]
        public Structs.ResponseStruct ValidateGLCodes(int pExportID, int pAccountingType) { try { Structs.ResponseStruct rs = new Structs.ResponseStruct() { Result = false, MessageText = "" }; rs.Result = SdlAccountingExports.ValidateGLCodes(out rs.MessageText, pExportID, pAccountingType); return rs; } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }
        /// <summary>
        /// Takes no arguments. Both the result and the message come from
        /// SdlAccountingExports.CheckDuplicateTypes.
        /// </summary>
        [HttpGet]
        public Structs.ResponseStruct CheckDuplicateTypes() { try { Structs.ResponseStruct rs = new Structs.ResponseStruct() { Result = false, MessageText = "" }; rs.Result = SdlAccountingExports.CheckDuplicateTypes(out rs.MessageText); return rs; } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }
        [HttpGet] public bool SkipAccountingExport() { try { return SdlAccountingExports.SkipAccountingExport(); } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }
        /// <summary>
        /// The balances parameter is a structure rather than a simple value, so with HttpGet it
        /// must bind from the query string.
        /// </summary>
        [HttpGet]
        public Structs.AccountingExportStruct GetAccountingExportData(int pReconID, Structs.AccountingExportBalances pBalances, DateTime pDateExported) { try { return SdlAccountingExports.GetAccountingExportData(pReconID, pBalances, pDateExported); } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }
        [HttpGet] public List<SdlAccountingExports.TaxMappings> GetTaxMappings() { try { return SdlAccountingExports.GetTaxMappings(); } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }
        /// <summary>
        /// Returns a count for the given export date.
        /// </summary>
        [HttpGet] public int CountNoshowReservations(DateTime pExportDate) { try { return SdlAccountingExports.CountNoshowReservations(pExportDate); } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }
        /// <summary>
        /// Returns an integer count where other checks return a boolean.
        /// </summary>
        [HttpGet] public int CheckZeroIDsOnProducts() { try { return SdlAccountingExports.CheckZeroIDsOnProducts(); } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }
        /// <summary>
        /// Returns the count of checked-in reservations for the given export date.
        /// </summary>
        [HttpGet] public int CountCheckedInReservations(DateTime pExportDate) { try { return SdlAccountingExports.CountCheckedInReservations(pExportDate); } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }
        /// <summary>
        /// Returns a boolean, unlike CheckZeroIDsOnProducts above, which returns an int.
        /// </summary>
        [HttpGet]
        public bool CheckPastelIDsOnProducts() { try { return SdlAccountingExports.CheckPastelIDsOnProducts(); } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }
        [HttpGet]
        public Structs.ResponseStruct ValidateAccountData() { try { Structs.ResponseStruct rs = new Structs.ResponseStruct() { Result = false, MessageText = "" }; rs.Result = SdlAccountingExports.ValidateAccountData(out rs.MessageText); return rs; } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }
        /// <summary>
        /// Receives the message into a local string s and copies it into rs.MessageText after the
        /// call returns. This gives the same result as writing to the field directly.
        /// </summary>
        [HttpGet]
        public Structs.ResponseStruct ValidateTaxMapping(int pExportID, int pAccountingSystem, int pReportAccountingType) { try { Structs.ResponseStruct rs = new Structs.ResponseStruct() { Result = false, MessageText = "" }; string s; rs.Result = SdlAccountingExports.ValidateTaxMapping(out s, pExportID, pAccountingSystem, pReportAccountingType); rs.MessageText = s; return rs; } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }
        /// <summary>
        /// Follows the same local-string pattern and argument order as ValidateTaxMapping, but for
        /// revenue centre mappings.
        /// </summary>
        [HttpGet]
        public Structs.ResponseStruct ValidateRevCentreMapping(int pExportID, int pAccountingSystem, int pReportAccountingType) { try { Structs.ResponseStruct rs = new Structs.ResponseStruct() { Result = false, MessageText = "" }; string s; rs.Result = SdlAccountingExports.ValidateRevCentreMapping(out s, pExportID, pAccountingSystem, pReportAccountingType); rs.MessageText = s; return rs; } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }
        /// <summary>
        /// CreateAccountingExport calls SdlAccountingExports.Create. SaveAccountingExport, directly
        /// below, calls SdlAccountingExports.Close.
        /// </summary>
        [HttpGet] public bool CreateAccountingExport(DateTime pCreateDate, int pActiveUserID) { try { return SdlAccountingExports.Create(pCreateDate, pActiveUserID); } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }
        /// <summary>
        /// Marked HttpPost, so clients must use POST for this action, while CreateAccountingExport
        /// is reached with GET.
        /// </summary>
        [HttpPost] public bool SaveAccountingExport(DateTime pExportDate, int pActiveUserID) { try { return SdlAccountingExports.Close(pExportDate, pActiveUserID); } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }
        /// <summary>
        /// Returns account strings for the given recon ID. The day-end flag is forwarded unchanged.
        /// </summary>
        [HttpGet] public List<string> GetInValidPastelAccounts(int pReconID, bool pIsDayEnd) { try { return SdlAccount.GetInValidPastelAccounts(pReconID, pIsDayEnd); } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }
        /// <summary>
        /// Also HttpPost. The response is built in one initializer: InvoiceAllHistory runs first
        /// and fills s, and only then is s copied into MessageText.
        /// </summary>
        [HttpPost]
        public Structs.ResponseStruct InvoiceAllHistoryTransactions(DateTime pInvDate, int pActiveUserID) { try { string s; return new Structs.ResponseStruct() { Result = SdhReservation.InvoiceAllHistory(pInvDate, pActiveUserID, out s), MessageText = s }; } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }
        /// <summary>
        /// Returns only a boolean and reports no message, unlike InvoiceAllHistoryTransactions.
        /// </summary>
        [HttpGet] public bool InvoiceAllHistoryCancellationFees(DateTime pInvDate, int pActiveUserID) { try { return SdhReservation.InvoiceAllHistoryCancellationFees(pInvDate, pActiveUserID); } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }

        /// <summary>
        /// This and the support actions below all call into SdlUtils.SemperSupport, passing the
        /// date range or cut-off date and the acting user.
        /// </summary>
        [HttpGet] public bool VerifyCommisions(DateTime pStartDate, DateTime pEndDate, int pActiveUser) { try { return SdlUtils.SemperSupport.VerifyCommisions(pStartDate, pEndDate, pActiveUser); } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }
        [HttpGet] public bool ClearHistory(DateTime pHistoryDate, int pActiveUserID) { try { return SdlUtils.SemperSupport.ClearHistory(pHistoryDate, pActiveUserID); } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }
        [HttpGet] public bool ClearStockHistory(DateTime pHistoryDate, int pActiveUserID) { try { return SdlUtils.SemperSupport.ClearStockHistory(pHistoryDate, pActiveUserID); } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }
        /// <summary>
        /// The four Reverse actions take no arguments and each returns the integer reported by its
        /// SemperSupport counterpart.
        /// </summary>
        [HttpGet] public int ReverseLastDayEnd() { try { return SdlUtils.SemperSupport.ReverseLastDayEnd(); } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }
        [HttpGet] public int ReverseLastMonthEnd() { try { return SdlUtils.SemperSupport.ReverseLastMonthEnd(); } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }
        [HttpGet] public int ReverseLastStockClose() { try { return SdlUtils.SemperSupport.ReverseLastStockClose(); } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }
        [HttpGet] public int ReverseLastGLRecon() { try { return SdlUtils.SemperSupport.ReverseLastGLRecon(); } catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; } }

        /// <summary>
        /// Runs the DeleteProducts stored procedure directly through the database layer and returns
        /// the integer from ExecuteNonQuery.
        /// </summary>
        [HttpGet]
        public int ClearProducts()
        {
            // The using block sits inside the try block, so the handler is disposed before the
            // catch logs a failure.
            try
            {
                // Declared outside the using block so the value can be returned after the handler
                // has been disposed.
                int Result;
                using (DatabaseHandlers.DatabaseInterface.IDatabase database = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                {
                    // The procedure name is passed to CreateCommand, with null as the second
                    // argument.
                    database.CreateCommand("DeleteProducts", null);
                    // The timeout is set to zero before execution. In ADO.NET, a command timeout
                    // of zero means the command waits without a time limit.
                    database.SetCommandTimeout(0);
                    // Set after the command is created and before it runs, so "DeleteProducts" is
                    // treated as a procedure name rather than SQL text.
                    database.SetCommandType(System.Data.CommandType.StoredProcedure);
                    // The integer returned by ExecuteNonQuery is stored in Result and passed back
                    // to the client unchanged.
                    Result = database.ExecuteNonQuery();
                }
                // The return follows the using block, so the database handler is already disposed
                // by the time the value is returned.
                return Result;
            }
            catch (Exception E) { SBase.Utils.WriteLog(E, SBase.Utils.LogType.Error); throw E; }
        }


        #endregion modified
    }
}
