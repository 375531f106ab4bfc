/*
 * Exposes a set of HTTP GET endpoints on the Web API controller covering accounts and contacts,
 * GRV and stock handling, purchase orders, recipes, cash-ups, profile classes and instances,
 * automated correspondence and rate lookups. Most endpoints forward their query-string parameters
 * to a single static method or constructor in the referenced libraries and return its result for
 * Web API to serialize. Every endpoint wraps that call in a try block whose catch writes the
 * exception to the log through Utils.WriteLog with LogType.Exception and then throws the same
 * exception object again. The endpoints keep no state of their own, so they can be called in any
 * order, and the ordering rules live in the libraries they call.
 */
#region NameSpaces

using System;
using System.Collections.Generic;
using System.Net.Http;
using System.ServiceModel;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;

using SBase;
using SdlUtils;
using SdlUtils.SHD;
using LordaliaServer;
using SdlUtils.Structs;
using WEBHOST.Attributes;
#endregion

namespace WEBHOST
{
    public partial class WEBController : ApiController
    {
        #region Functions

        /// <summary>
        /// Builds the account through the SdlAccount constructor, so any lookup failure surfaces as
        /// an exception from that constructor. pLoadContacts is optional in the query string and is
        /// false when the caller leaves it out.
        /// </summary>
        [HttpGet]
        public SdlAccount LoadAccount(int pAccountID, bool pLoadContacts = false)
        {
            try
            {
                return new SdlAccount(pAccountID, pLoadContacts);
            }
            catch (Exception X)
            {
                // Logging happens before the rethrow so the server keeps a record of the failure.
                // Web API then turns the escaping exception into an error response, so the caller
                // never receives a default value in place of the error.
                Utils.WriteLog(X, Utils.LogType.Exception);
                throw X;
            }
        }

        /// <summary>
        /// Takes no input and returns a newly constructed SdlAccountType on every call.
        /// </summary>
        [HttpGet]
        public SdlAccountType LoadAccountType()
        {
            try
            {
                return new SdlAccountType();
            }
            catch (Exception X)
            {
                Utils.WriteLog(X, Utils.LogType.Exception);
                throw X;
            }
        }

        /// <summary>
        /// Both the ID and the account number go to SdlAccount.CheckAccountExists, which decides
        /// how they combine into the answer.
        /// </summary>
        [HttpGet]
        public bool CheckAccountExists(int pAccountID, string pAccountNumber)
        {
            try
            {
                return SdlAccount.CheckAccountExists(pAccountID, pAccountNumber);
            }
            catch (Exception X)
            {
                Utils.WriteLog(X, Utils.LogType.Exception);
                throw X;
            }
        }

        /// <summary>
        /// Reads the version of the assembly that contains this controller through reflection at
        /// call time. The result describes the deployed server build, not the caller's own
        /// libraries.
        /// </summary>
        [HttpGet]
        public Version GetServerVersion()
        {
            try
            {
                return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            }
            catch (Exception X)
            {
                Utils.WriteLog(X, Utils.LogType.Exception);
                throw X;
            }
        }

        /// <summary>
        /// Changes the contact link through a GET request and returns the boolean from
        /// SdlAccount.RemoveContact unchanged.
        /// </summary>
        [HttpGet]
        public bool RemoveAccountContact(int pAccountID, int pContactID)
        {
            try
            {
                return SdlAccount.RemoveContact(pAccountID, pContactID);
            }
            catch (Exception X)
            {
                Utils.WriteLog(X, Utils.LogType.Exception);
                throw X;
            }
        }

        /// <summary>
        /// The counterpart of RemoveAccountContact. It takes the same account and contact ID pair
        /// and returns the boolean from SdlAccount.AddContact.
        /// </summary>
        [HttpGet]
        public bool AddAccountContact(int pAccountID, int pContactID)
        {
            try
            {
                return SdlAccount.AddContact(pAccountID, pContactID);
            }
            catch (Exception X)
            {
                Utils.WriteLog(X, Utils.LogType.Exception);
                throw X;
            }
        }

        /// <summary>
        /// Returns the backup names that Utils.GetWebBackupList finds for the given venue. The list
        /// is passed on as-is.
        /// </summary>
        [HttpGet]
        public List<string> GetBackupsList(int pVenueID)
        {
            try
            {
                return Utils.GetWebBackupList(pVenueID);
            }
            catch (Exception X)
            {
                Utils.WriteLog(X, Utils.LogType.Exception);
                throw X;
            }
        }

        /// <summary>
        /// Identifies the target by POS tab ID and product ID and returns SdhTransaction's success
        /// flag.
        /// </summary>
        [HttpGet]
        public bool UpdateLastProductChargedRateRuleApplied(int pPosTabID, int pProductID)
        {
            try
            {
                return SdhTransaction.UpdateLastProductChargedRateRuleApplied(pPosTabID, pProductID);
            }
            catch (Exception X)
            {
                Utils.WriteLog(X, Utils.LogType.Exception);
                throw X;
            }
        }

        /// <summary>
        /// Returns the correspondence log entries for one reservation, as built by
        /// ReservationsCorrespondenceLog.
        /// </summary>
        [HttpGet]
        public List<ReservationsCorrespondenceLog> GetReservationCorrespondenceLogs(int pReservationID)
        {
            try
            {
                return ReservationsCorrespondenceLog.GetCorrespondenceLogList(pReservationID);
            }
            catch (Exception X)
            {
                Utils.WriteLog(X, Utils.LogType.Exception);
                throw X;
            }
        }

        /// <summary>
        /// This handler and the stock, GRV and purchase-order handlers after it catch only
        /// ApplicationException. Any other exception type leaves the method unlogged here and goes
        /// straight to Web API.
        /// </summary>
        [HttpGet]
        public List<SdlUtils.Structs.TransferProductTableDisplay> GetStockProductsInWebStorageArea(int pStorageAreaID)
        {
            try
            {
                return SdlUtils.GoodsOnHand.GetStockProductsInWebStorageArea(pStorageAreaID);
            }
            catch (ApplicationException X)
            {
                Utils.WriteLog(X, Utils.LogType.Exception);
                throw X;
            }
        }

        /// <summary>
        /// Same shape as the web storage area lookup above, but it calls
        /// GoodsOnHand.GetStockProductsInStorageArea. The two endpoints are not interchangeable.
        /// </summary>
        [HttpGet]
        public List<SdlUtils.Structs.TransferProductTableDisplay> GetStockProductsInStorageArea(int pStorageAreaID)
        {
            try
            {
                return SdlUtils.GoodsOnHand.GetStockProductsInStorageArea(pStorageAreaID);
            }
            catch (ApplicationException X)
            {
                Utils.WriteLog(X, Utils.LogType.Exception);
                throw X;
            }
        }

        /// <summary>
        /// The tax percentage arrives as a double and is passed unchanged to the library that
        /// builds the product rows for a new GRV.
        /// </summary>
        [HttpGet]
        public List<GoodsReceived.GoodsReceivedDetails.GoodsTableDisplayDetails> GetNewGRVProducts(double pTaxPercentage)
        {
            try
            {
                return SdlUtils.GoodsReceived.GoodsReceivedDetails.GetNewGRVProducts(pTaxPercentage);
            }
            catch (ApplicationException X)
            {
                Utils.WriteLog(X, Utils.LogType.Exception);
                throw X;
            }
        }

        /// <summary>
        /// Duplicate check on a GRV reference. The order number is the only key sent.
        /// </summary>
        [HttpGet]
        public bool IsDupplicateGRVRef(string pOrderNumber)
        {
            try
            {
                return SdlUtils.GoodsReceived.GoodsReceivedHeader.IsDupplicateGRVRef(pOrderNumber);
            }
            catch (ApplicationException X)
            {
                Utils.WriteLog(X, Utils.LogType.Exception);
                throw X;
            }
        }

        /// <summary>
        /// Returns a decimal balance for the product, computed by SdhProducts from the product ID
        /// and order number.
        /// </summary>
        [HttpGet]
        public decimal GetGRVProductBalanceInAllStorageAreas(int pProductID, string pOrderNumber)
        {
            try
            {
                return SdlUtils.SdhProducts.GetGRVProductBalanceInAllStorageAreas(pProductID, pOrderNumber);
            }
            catch (ApplicationException X)
            {
                Utils.WriteLog(X, Utils.LogType.Exception);
                throw X;
            }
        }

        /// <summary>
        /// Narrows the remaining GRV amount to one storage area. It needs the order number, the
        /// product and the storage area ID.
        /// </summary>
        [HttpGet]
        public decimal GetRemainingGRVAmmount(string pOrderNumber, int pProductID, int pStorageAreaID)
        {
            try
            {
                return SdlUtils.GoodsOnHand.GetRemainingGRVAmmount(pOrderNumber, pProductID, pStorageAreaID);
            }
            catch (ApplicationException X)
            {
                Utils.WriteLog(X, Utils.LogType.Exception);
                throw X;
            }
        }

        /// <summary>
        /// Writes the order total and tax total as doubles onto the GRV header identified by the
        /// order number.
        /// </summary>
        [HttpGet]
        public bool UpdateGRVOrderTotals(string pOrderNumber, double pOrderTotal, double pOrderTaxTotal)
        {
            try
            {
                return SdlUtils.GoodsReceived.GoodsReceivedHeader.UpdateOrderTotals(pOrderNumber, pOrderTotal, pOrderTaxTotal);
            }
            catch (ApplicationException X)
            {
                Utils.WriteLog(X, Utils.LogType.Exception);
                throw X;
            }
        }

        /// <summary>
        /// Deletes only the GRV header. The details and goods-on-hand rows for the same order are
        /// removed by the two endpoints below. Each is a separate request, and this controller puts
        /// none of them in a shared transaction.
        /// </summary>
        [HttpGet]
        public bool DeleteGRVHeader(string pOrderNumber)
        {
            try
            {
                return SdlUtils.GoodsReceived.GoodsReceivedHeader.DeleteGRVHeader(pOrderNumber);
            }
            catch (ApplicationException X)
            {
                Utils.WriteLog(X, Utils.LogType.Exception);
                throw X;
            }
        }

        /// <summary>
        /// Removes goods-on-hand rows by order number. It is independent of the header and detail
        /// deletes, so a caller that needs all three must call each one.
        /// </summary>
        [HttpGet]
        public bool DeleteGoodsOnHand(string pOrderNumber)
        {
            try
            {
                return SdlUtils.GoodsOnHand.DeleteGoodsOnHand(pOrderNumber);
            }
            catch (ApplicationException X)
            {
                Utils.WriteLog(X, Utils.LogType.Exception);
                throw X;
            }
        }

        /// <summary>
        /// Removes the GRV detail lines for the order. Its result says nothing about the header or
        /// the goods on hand.
        /// </summary>
        [HttpGet]
        public bool DeleteGRVDetails(string pOrderNumber)
        {
            try
            {
                return SdlUtils.GoodsReceived.GoodsReceivedDetails.DeleteGRVDetails(pOrderNumber);
            }
            catch (ApplicationException X)
            {
                Utils.WriteLog(X, Utils.LogType.Exception);
                throw X;
            }
        }

        /// <summary>
        /// Both flags go straight to GetGoodsReceiveTableDetails, which chooses between
        /// supplier-return and copy variants of the detail rows.
        /// </summary>
        [HttpGet]
        public List<GoodsReceived.GoodsReceivedDetails.GoodsTableDisplayDetails> GetGoodsReceiveTableDetails(
            string pOrderNumber, bool pSupplierReturn, bool pCopyGRV)
        {
            try
            {
                return SdlUtils.GoodsReceived.GoodsReceivedDetails.GetGoodsReceiveTableDetails(
                    pOrderNumber, pSupplierReturn, pCopyGRV);
            }
            catch (ApplicationException X)
            {
                Utils.WriteLog(X, Utils.LogType.Exception);
                throw X;
            }
        }

        /// <summary>
        /// Answers whether stock is closed for the given date, as StockClose decides.
        /// </summary>
        [HttpGet]
        public bool StockIsClosedForDate(DateTime pDate)
        {
            try
            {
                return SdlUtils.StockClose.StockIsClosedForDate(pDate);
            }
            catch (ApplicationException X)
            {
                Utils.WriteLog(X, Utils.LogType.Exception);
                throw X;
            }
        }

        /// <summary>
        /// Duplicate check on an internal purchase-order reference, done by SdlPurchaseOrderHeader.
        /// </summary>
        [HttpGet]
        public bool IsInternalRefDupplicate(string pOrderNumber)
        {
            try
            {
                return SdlUtils.SdlPurchaseOrderHeader.IsInternalRefDupplicate(pOrderNumber);
            }
            catch (ApplicationException X)
            {
                Utils.WriteLog(X, Utils.LogType.Exception);
                throw X;
            }
        }

        /// <summary>
        /// Moves a GRV from the old reference to the new one. Both order numbers are required, and
        /// the boolean from the header update is returned.
        /// </summary>
        [HttpGet]
        public bool UpdateCopyGRVReference(string pOldOrderNumber, string pNewOrderNumber)
        {
            try
            {
                return SdlUtils.GoodsReceived.GoodsReceivedHeader.UpdateCopyGRVReference(pOldOrderNumber, pNewOrderNumber);
            }
            catch (ApplicationException e)
            {
                Utils.WriteLog(e, Utils.LogType.Exception);
                throw e;
            }
        }

        /// <summary>
        /// Loads the header object itself. pCopyGRV is forwarded so the library can prepare the
        /// header for copying.
        /// </summary>
        [HttpGet]
        public SdlUtils.GoodsReceived.GoodsReceivedHeader GetGRVHeaderDetails(string pOrderNumber, bool pCopyGRV)
        {
            try
            {
                return SdlUtils.GoodsReceived.GoodsReceivedHeader.GetGRVHeaderDetails(pOrderNumber, pCopyGRV);
            }
            catch (ApplicationException e)
            {
                Utils.WriteLog(e, Utils.LogType.Exception);
                throw e;
            }
        }

        /// <summary>
        /// The supplier, the date range and whether to include returns are all passed through. The
        /// filtering happens in GoodsReceived.GetGoodsReceivedList.
        /// </summary>
        [HttpGet]
        public List<SdlUtils.GoodsReceived.GoodsReceivedListDetails> GetGoodsReceivedList(int pSupplierID, DateTime pStartDate, DateTime pEndDate, bool pShowReturns)
        {
            try
            {
                return SdlUtils.GoodsReceived.GetGoodsReceivedList(pSupplierID, pStartDate, pEndDate, pShowReturns);
            }
            catch (ApplicationException X)
            {
                Utils.WriteLog(X, Utils.LogType.Exception);
                throw X;
            }
        }

        /// <summary>
        /// Reports whether anything on the GRV has been consumed, according to
        /// GoodsReceivedDetails.
        /// </summary>
        [HttpGet]
        public bool GRVHasConsumed(string pOrderNumber)
        {
            try
            {
                return SdlUtils.GoodsReceived.GoodsReceivedDetails.GRVHasConsumed(pOrderNumber);
            }
            catch (ApplicationException X)
            {
                Utils.WriteLog(X, Utils.LogType.Exception);
                throw X;
            }
        }

        /// <summary>
        /// Unlike the single-table deletes above, this goes through
        /// GoodsReceived.DeleteGoodsReceived and sends the acting user ID along with the order
        /// number.
        /// </summary>
        [HttpGet]
        public bool DeleteGoodsReceived(string pOrderNumber, int pActiveUserID)
        {
            try
            {
                return SdlUtils.GoodsReceived.DeleteGoodsReceived(pOrderNumber, pActiveUserID);
            }
            catch (ApplicationException X)
            {
                Utils.WriteLog(X, Utils.LogType.Exception);
                throw X;
            }
        }

        /// <summary>
        /// Returns the supplier details tied to a purchase order number.
        /// </summary>
        [HttpGet]
        public POSupplierDetails GetPOSupplierDetails(string pOrderNumber)
        {
            try
            {
                return SdlUtils.SdlPurchaseOrderHeader.GetPOSupplierDetails(pOrderNumber);
            }
            catch (ApplicationException X)
            {
                Utils.WriteLog(X, Utils.LogType.Exception);
                throw X;
            }
        }

        /// <summary>
        /// Returns the capture date as a DateTime. Any lookup failure comes back as a logged
        /// ApplicationException, not a default date.
        /// </summary>
        [HttpGet]
        public DateTime GetOrderCaptureDate(string pOrderNumber)
        {
            try
            {
                return SdlUtils.SdlPurchaseOrderHeader.GetOrderCaptureDate(pOrderNumber);
            }
            catch (ApplicationException X)
            {
                Utils.WriteLog(X, Utils.LogType.Exception);
                throw X;
            }
        }

        /// <summary>
        /// Returns the sub-category ID as an int for the given product.
        /// </summary>
        [HttpGet]
        public int GetProductSubCategory(int pProductID)
        {
            try
            {
                return SdlUtils.SdhProducts.GetProductSubCategory(pProductID);
            }
            catch (ApplicationException X)
            {
                Utils.WriteLog(X, Utils.LogType.Exception);
                throw X;
            }
        }

        /// <summary>
        /// pCopyOrder is forwarded so the header info can be loaded either as the order itself or
        /// for copying.
        /// </summary>
        [HttpGet]
        public PurchaseOrderInfo GetExistingPurchaseOrderInfo(string pOrderNo, bool pCopyOrder)
        {
            try
            {
                return SdlUtils.SdlPurchaseOrderHeader.GetExistingPurchaseOrderInfo(pOrderNo, pCopyOrder);
            }
            catch (ApplicationException X)
            {
                Utils.WriteLog(X, Utils.LogType.Exception);
                throw X;
            }
        }

        /// <summary>
        /// GRV variant of the purchase-order info lookup. It takes only the order number and has no
        /// copy flag.
        /// </summary>
        [HttpGet]
        public PurchaseOrderInfo GetGRVPurchaseOrderInfo(string pOrderNo)
        {
            try
            {
                return SdlUtils.SdlPurchaseOrderHeader.GetGRVPurchaseOrderInfo(pOrderNo);
            }
            catch (ApplicationException X)
            {
                Utils.WriteLog(X, Utils.LogType.Exception);
                throw X;
            }
        }

        /// <summary>
        /// Takes no input. The new internal order number is generated entirely by
        /// GoodsReceivedHeader.
        /// </summary>
        [HttpGet]
        public string GenerateNewInternalOrderNumber()
        {
            try
            {
                return SdlUtils.GoodsReceived.GoodsReceivedHeader.GenerateNewInternalOrderNumber();
            }
            catch (ApplicationException X)
            {
                Utils.WriteLog(X, Utils.LogType.Exception);
                throw X;
            }
        }

        /// <summary>
        /// Returns the boolean that SdlPurchaseOrderHeader.CountSupplierRef computes for the given
        /// purchase order.
        /// </summary>
        [HttpGet]
        public bool CountSupplierRef(string pCurrentPurchaseOrder)
        {
            try
            {
                return SdlUtils.SdlPurchaseOrderHeader.CountSupplierRef(pCurrentPurchaseOrder);
            }
            catch (ApplicationException X)
            {
                Utils.WriteLog(X, Utils.LogType.Exception);
                throw X;
            }
        }

        /// <summary>
        /// The current and new order numbers are handed to SdlPurchaseOrderHeader.UpdateSupplierRef
        /// in that order.
        /// </summary>
        [HttpGet]
        public bool UpdatePurchaseOrderSupplierRef(string pOrderNumber, string pNewOrderNumber)
        {
            try
            {
                return SdlUtils.SdlPurchaseOrderHeader.UpdateSupplierRef(pOrderNumber, pNewOrderNumber);
            }
            catch (ApplicationException X)
            {
                Utils.WriteLog(X, Utils.LogType.Exception);
                throw X;
            }
        }

        /// <summary>
        /// The tax percentage here is a decimal, while the new-product endpoints take a double.
        /// Each matches the library method it forwards to.
        /// </summary>
        [HttpGet]
        public List<PurchaseOrderTableInfo> GetExistingPurchaseOrderTableInfo(string pOrderNumber, bool pCopyOrder, decimal pTaxPerc)
        {
            try
            {
                return SdlUtils.PurchaseOrderDetails.GetExistingPurchaseOrderTableInfo(pOrderNumber, pCopyOrder, pTaxPerc);
            }
            catch (ApplicationException X)
            {
                Utils.WriteLog(X, Utils.LogType.Exception);
                throw X;
            }
        }

        /// <summary>
        /// GRV variant of the table lookup. It takes only the order number, with no copy flag or
        /// tax percentage.
        /// </summary>
        [HttpGet]
        public List<PurchaseOrderTableInfo> GetGRVPurchaseOrderTableInfo(string pOrderNumber)
        {
            try
            {
                return SdlUtils.PurchaseOrderDetails.GetGRVPurchaseOrderTableInfo(pOrderNumber);
            }
            catch (ApplicationException X)
            {
                Utils.WriteLog(X, Utils.LogType.Exception);
                throw X;
            }
        }

        /// <summary>
        /// Builds the product rows for a new purchase order from a double tax percentage.
        /// </summary>
        [HttpGet]
        public List<PurchaseOrderTableInfo> GetNewPOProducts(double pTaxPercentage)
        {
            try
            {
                return SdlUtils.PurchaseOrderDetails.GetNewPOProducts(pTaxPercentage);
            }
            catch (ApplicationException X)
            {
                Utils.WriteLog(X, Utils.LogType.Exception);
                throw X;
            }
        }

        /// <summary>
        /// Reads the ProductVolumes member of SdlCache, not a query method. This handler catches
        /// every exception type, so anything that access throws is still logged.
        /// </summary>
        [HttpGet]
        public List<ProductVolume> GetProductVolumes()
        {
            try
            {
                return SdlUtils.SdlCache.ProductVolumes;
            }
            catch (Exception X)
            {
                Utils.WriteLog(X, Utils.LogType.Exception);
                throw X;
            }
        }

        /// <summary>
        /// Same as GetProductVolumes, but it reads SdlCache.ProductWeights.
        /// </summary>
        [HttpGet]
        public List<ProductWeight> GetProductWeights()
        {
            try
            {
                return SdlUtils.SdlCache.ProductWeights;
            }
            catch (Exception X)
            {
                Utils.WriteLog(X, Utils.LogType.Exception);
                throw X;
            }
        }

        /// <summary>
        /// Returns the recipe product list built by SdhProducts. All exception types are logged
        /// here.
        /// </summary>
        [HttpGet]
        public List<RecipeProdListStruct> GetRecipeProductsList()
        {
            try
            {
                return SdhProducts.GetRecipeProductsList();
            }
            catch (Exception X)
            {
                Utils.WriteLog(X, Utils.LogType.Exception);
                throw X;
            }
        }

        /// <summary>
        /// Removal is delegated to Recipes.DeactivateRecipe, so the outcome is whatever
        /// deactivation does to the recipe. Only ApplicationException is caught.
        /// </summary>
        [HttpGet]
        public bool RemoveRecipeHeader(int pRecipeID)
        {
            try
            {
                return SdlUtils.Recipes.DeactivateRecipe(pRecipeID);
            }
            catch (ApplicationException X)
            {
                Utils.WriteLog(X, Utils.LogType.Exception);
                throw X;
            }
        }

        /// <summary>
        /// Returns the recipe tree as a flat list of RecipeNode objects built by RecipeNodes.
        /// </summary>
        [HttpGet]
        public List<RecipeNodes.RecipeNode> GetRecipeTreeView()
        {
            try
            {
                return RecipeNodes.GetRecipeTreeView();
            }
            catch (Exception X)
            {
                Utils.WriteLog(X, Utils.LogType.Exception);
                throw X;
            }
        }

        /// <summary>
        /// Filters purchase orders by supplier, and pCancelled is passed as given to choose which
        /// set is listed.
        /// </summary>
        [HttpGet]
        public List<PurchaseOrdersStruct> GetPurchaseOrderList(int pSupplierID, bool pCancelled)
        {
            try
            {
                return SdlPurchaseOrderHeader.GetPurchaseOrderList(pSupplierID, pCancelled);
            }
            catch (Exception X)
            {
                Utils.WriteLog(X, Utils.LogType.Exception);
                throw X;
            }
        }

        /// <summary>
        /// Cancels through PurchaseOrderDetails.Cancel and records the acting user ID. Only
        /// ApplicationException is logged here.
        /// </summary>
        [HttpGet]
        public bool CancelPurchaseOrder(string pOrderNo, int pActiveUserID)
        {
            try
            {
                return PurchaseOrderDetails.Cancel(pOrderNo, pActiveUserID);
            }
            catch (ApplicationException X)
            {
                Utils.WriteLog(X, Utils.LogType.Exception);
                throw X;
            }
        }

        /// <summary>
        /// The signature lists pRepeatPrice before pQty, but the call below passes pQty before
        /// pRepeatPrice. That ordering matches GetPerUnitPrice's parameters. pQty is a short and is
        /// 1 when the query string leaves it out.
        /// </summary>
        [HttpGet]
        public List<SdhTransaction> GetPerUnitPrice1(string pTerminalID, int pRateNameID, int pProductID,
            DateTime pEffectiveDate, bool pSummarise, int pResID, int pCustomRateID,
            decimal pRepeatPrice, short pQty = 1)
        {
            try
            {
                // A new generator is created for each request and bound to the calling terminal,
                // so no charge state carries over between calls.
                SdhTransactionGenerate Trans = new SdhTransactionGenerate(pTerminalID);
                Trans.GetPerUnitPrice(pRateNameID, pProductID, pEffectiveDate, pSummarise, pResID, pCustomRateID, pQty, pRepeatPrice);

                // mChargeTransactions is read only after GetPerUnitPrice has run on this instance.
                // Reading it before that call would return whatever the constructor left there.
                return Trans.mChargeTransactions;
            }
            catch (Exception X)
            {
                Utils.WriteLog(X, Utils.LogType.Exception);
                throw X;
            }
        }

        /// <summary>
        /// Looks up the account number string for an account ID through SdlAccount.
        /// </summary>
        [HttpGet]
        public string GetAccountNumber(int pAccountID)
        {
            try
            {
                return SdlAccount.GetAccountNumber(pAccountID);
            }
            catch (Exception X)
            {
                Utils.WriteLog(X, Utils.LogType.Exception);
                throw X;
            }
        }

        /// <summary>
        /// Returns the contacts that SdlContact reports as cleanable. There are no parameters to
        /// narrow the list.
        /// </summary>
        [HttpGet]
        public List<SdlUtils.Structs.CleanableContacts> GetCleanableContacts()
        {
            try
            {
                return SdlContact.GetCleanableContacts();
            }
            catch (Exception X)
            {
                Utils.WriteLog(X, Utils.LogType.Exception);
                throw X;
            }
        }

        /// <summary>
        /// The reservation ID selects the check-in extras. They are returned as
        /// SdhReservationCheckIn.CheckInAppProducts items.
        /// </summary>
        [HttpGet]
        public List<SdhReservationCheckIn.CheckInAppProducts> GetCheckInReservationExtras(int pResID)
        {
            try
            {
                return SdhTransaction.GetCheckInReservationExtras(pResID);
            }
            catch (Exception X)
            {
                Utils.WriteLog(X, Utils.LogType.Exception);
                throw X;
            }
        }

        /// <summary>
        /// Old and new values come in pairs, one pair for the short tax percentage and one for the
        /// long one, all as strings. Together with the date and the acting user they go to
        /// SdhTaxes.UpdateTaxPercentages.
        /// </summary>
        [HttpGet]
        public bool UpdateTaxPercentages(DateTime pDate, string pOldTaxPercentage, string pNewTaxPercentage, string pOldLongTaxPercentage, string pNewLongTaxPercentage, int pActiveUserID)
        {
            try
            {
                return SdhTaxes.UpdateTaxPercentages(pDate, pOldTaxPercentage, pNewTaxPercentage, pOldLongTaxPercentage, pNewLongTaxPercentage, pActiveUserID);
            }
            catch (Exception X)
            {
                Utils.WriteLog(X, Utils.LogType.Exception);
                throw X;
            }
        }

        /// <summary>
        /// pHideInactives is forwarded so the library can leave inactive accounts out of the merge
        /// candidates.
        /// </summary>
        [HttpGet]
        public List<SdlUtils.Structs.MergableAccounts> GetMergableAccounts(bool pHideInactives)
        {
            try
            {
                return SdlAccount.GetMergableAccounts(pHideInactives);
            }
            catch (Exception X)
            {
                Utils.WriteLog(X, Utils.LogType.Exception);
                throw X;
            }
        }

        /// <summary>
        /// Returns merge candidates among contacts. It takes no filter, unlike the account version
        /// above.
        /// </summary>
        [HttpGet]
        public List<MergableContacts> GetMergableContacts()
        {
            try
            {
                return SdlContact.GetMergableContacts();
            }
            catch (Exception X)
            {
                Utils.WriteLog(X, Utils.LogType.Exception);
                throw X;
            }
        }

        /// <summary>
        /// Uses the same MergableContacts item type as the merge list, but the rows come from
        /// SdlContact.GetDeletableContacts.
        /// </summary>
        [HttpGet]
        public List<MergableContacts> GetDeletableContacts()
        {
            try
            {
                return SdlContact.GetDeletableContacts();
            }
            catch (Exception X)
            {
                Utils.WriteLog(X, Utils.LogType.Exception);
                throw X;
            }
        }

        /// <summary>
        /// pIsAccomodation picks which group of products the merge candidates come from.
        /// </summary>
        [HttpGet]
        public List<MergedProducts> GetMergableProducts(bool pIsAccomodation)
        {
            try
            {
                return SdhProducts.GetMergableProducts(pIsAccomodation);
            }
            catch (Exception X)
            {
                Utils.WriteLog(X, Utils.LogType.Exception);
                throw X;
            }
        }

        /// <summary>
        /// Same flag as GetMergableProducts, but it returns the main products that others can be
        /// merged into, from SdhProducts.GetMainMergableProducts.
        /// </summary>
        [HttpGet]
        public List<MergedProducts> GetMainMergableProducts(bool pIsAccomodation)
        {
            try
            {
                return SdhProducts.GetMainMergableProducts(pIsAccomodation);
            }
            catch (Exception X)
            {
                Utils.WriteLog(X, Utils.LogType.Exception);
                throw X;
            }
        }

        /// <summary>
        /// Forwards the accounting type, reconciliation ID and total to DayEndAnalysisClass and
        /// returns its struct of allocated and outstanding amounts.
        /// </summary>
        [HttpGet]
        public DayEndAnalysisClass.DepAppliedAndOutstandingStruct GetXeroDepAllocatedAndOutstanding(Enums.ReportAccountingType pAccountingType, int pReconID, decimal pTotal)
        {
            try
            {
                return DayEndAnalysisClass.GetXeroDepAllocatedAndOutstanding(pAccountingType, pReconID, pTotal);
            }
            catch (Exception X)
            {
                Utils.WriteLog(X, Utils.LogType.Exception);
                throw X;
            }
        }

        /// <summary>
        /// Shares PMS2SHD.BankingActive with IsActivatedForMotoPayments. The only difference is the
        /// second argument, which is false here.
        /// </summary>
        [HttpGet]
        public bool IsActivatedForOnlinePayments(int pVenueID)
        {
            try
            {
                return PMS2SHD.BankingActive(pVenueID, false);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Exception);
                throw ex;
            }
        }

        /// <summary>
        /// Same call as the online-payments check, but it passes true as the second argument.
        /// </summary>
        [HttpGet]
        public bool IsActivatedForMotoPayments(int pVenueID)
        {
            try
            {
                return PMS2SHD.BankingActive(pVenueID, true);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Exception);
                throw ex;
            }
        }

        /// <summary>
        /// Returns whether the given cash-up has a number assigned, as Cashup reports.
        /// </summary>
        [HttpGet]
        public bool HasCashupNumber(int pCashupID)
        {
            try
            {
                return Cashup.HasCashupNumber(pCashupID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Exception);
                throw ex;
            }
        }

        /// <summary>
        /// Maps a cash-up ID to the consolidated cash-up ID that Cashup returns.
        /// </summary>
        [HttpGet]
        public int GetConsCashUpID(int pCashUpID)
        {
            try
            {
                return Cashup.GetConsCashUpID(pCashUpID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Exception);
                throw ex;
            }
        }

        /// <summary>
        /// pConsolidated tells Cashup.GetUserID whether the ID is a consolidated one, so the same
        /// number can resolve to different users.
        /// </summary>
        [HttpGet]
        public int GetCashupUserID(int pCashUpID, bool pConsolidated)
        {
            try
            {
                return Cashup.GetUserID(pCashUpID, pConsolidated);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Exception);
                throw ex;
            }
        }

        /// <summary>
        /// Creates a profile class by name and returns SdlProfiles' success flag.
        /// </summary>
        [HttpGet]
        public bool InsertClass(string pName)
        {
            try
            {
                return SdlProfiles.InsertClass(pName);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Exception);
                throw ex;
            }
        }

        /// <summary>
        /// Creates an instance under an existing class. The class ID is required alongside the
        /// name.
        /// </summary>
        [HttpGet]
        public bool InsertInstance(string pName, int pClassID)
        {
            try
            {
                return SdlProfiles.InsertInstance(pName, pClassID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Exception);
                throw ex;
            }
        }

        /// <summary>
        /// Renames a class by ID through SdlProfiles.Class_Rename.
        /// </summary>
        [HttpGet]
        public bool Class_Rename(int pClassID, string pName)
        {
            try
            {
                return SdlProfiles.Class_Rename(pClassID, pName);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Exception);
                throw ex;
            }
        }

        /// <summary>
        /// Renames an instance by ID through SdlProfiles.Instance_Rename.
        /// </summary>
        [HttpGet]
        public bool Instance_Rename(int pInstanceID, string pName)
        {
            try
            {
                return SdlProfiles.Instance_Rename(pInstanceID, pName);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Exception);
                throw ex;
            }
        }

        /// <summary>
        /// Sets the multi flag on a class to the value given and returns whether the update
        /// succeeded.
        /// </summary>
        [HttpGet]
        public bool Class_ChangeMulti(int pClassID, bool pMulti)
        {
            try
            {
                return SdlProfiles.Class_ChangeMulti(pClassID, pMulti);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Exception);
                throw ex;
            }
        }

        /// <summary>
        /// Deletes a class by ID. What happens to its instances is decided by
        /// SdlProfiles.Class_Delete.
        /// </summary>
        [HttpGet]
        public bool Class_Delete(int pClassID)
        {
            try
            {
                return SdlProfiles.Class_Delete(pClassID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Exception);
                throw ex;
            }
        }

        /// <summary>
        /// Deletes a single instance by ID through SdlProfiles.
        /// </summary>
        [HttpGet]
        public bool Instance_Delete(int pInstanceID)
        {
            try
            {
                return SdlProfiles.Instance_Delete(pInstanceID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Exception);
                throw ex;
            }
        }

        /// <summary>
        /// Removes one automated correspondence entry by ID.
        /// </summary>
        [HttpGet]
        public bool DeleteAutomateCorrespondenceEntry(int pEntryID)
        {
            try
            {
                return AutomateWebCorrespondence.DeleteAutomateCorrespondenceEntry(pEntryID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Exception);
                throw ex;
            }
        }

        /// <summary>
        /// Returns the excluded companies for an entry as plain strings.
        /// </summary>
        [HttpGet]
        public List<string> GetEntryExcludedCompanies(int pEntryID)
        {
            try
            {
                return AutomateWebCorrespondence.GetEntryExcludedCompanies(pEntryID);
            }
            catch (Exception X)
            {
                Utils.WriteLog(X, Utils.LogType.Exception);
                throw X;
            }
        }

        /// <summary>
        /// Returns the rates applied to an entry as plain strings.
        /// </summary>
        [HttpGet]
        public List<string> GetEntryAppliedRates(int pEntryID)
        {
            try
            {
                return AutomateWebCorrespondence.GetEntryAppliedRates(pEntryID);
            }
            catch (Exception X)
            {
                Utils.WriteLog(X, Utils.LogType.Exception);
                throw X;
            }
        }

        /// <summary>
        /// The correspondence type is fixed to Email in this call, so entries of any other type
        /// never appear in this list.
        /// </summary>
        [HttpGet]
        public List<AutomateWebCorrespondence> GetAutomatedCorrespondenceList()
        {
            try
            {
                return AutomateWebCorrespondence.LoadAll(Enums.AutomatedCorrespondenceType.Email);
            }
            catch (Exception X)
            {
                Utils.WriteLog(X, Utils.LogType.Exception);
                throw X;
            }
        }

        /// <summary>
        /// Runs in two steps. SearchCasualInvoices finds the invoices in the date range, and
        /// GetSearchInvoicesStruct turns that result into the struct list returned. A failure in
        /// either step is logged by the same catch.
        /// </summary>
        [HttpGet]
        public List<SearchInvoicesStruct> GetCasualInvoices(DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                return SdhInvoiceSearch.GetSearchInvoicesStruct(SdhInvoiceSearch.SearchCasualInvoices(pStartDate, pEndDate));
            }
            catch (Exception X)
            {
                Utils.WriteLog(X, Utils.LogType.Exception);
                throw X;
            }
        }

        /// <summary>
        /// Builds the commission transactions for an account through the SdhCommissionTransactions
        /// constructor.
        /// </summary>
        [HttpGet]
        public SdhCommissionTransactions LoadCommissions(int pAccountID)
        {
            try
            {
                return new SdhCommissionTransactions(pAccountID);
            }
            catch (Exception X)
            {
                Utils.WriteLog(X, Utils.LogType.Exception);
                throw X;
            }
        }

        /// <summary>
        /// The month, year and rate name ID go to the SdhMonthRates constructor, which produces the
        /// rates for that month.
        /// </summary>
        [HttpGet]
        public SdhMonthRates LoadAllMonthRates1(int pMonth, int pYear, int pRateNameID)
        {
            try
            {
                return new SdhMonthRates(pMonth, pYear, pRateNameID);
            }
            catch (Exception X)
            {
                Utils.WriteLog(X, Utils.LogType.Exception);
                throw X;
            }
        }
        #endregion
    }
}
