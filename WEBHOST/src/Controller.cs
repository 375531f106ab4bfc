/*
 * Exposes point-of-sale operations as Web API actions: rate rules, invoices, accounts, product
 * swops, refunds, reservations, remote reservation postings, payouts and slip printing. Each
 * action forwards its arguments to a static service or a newly created object and returns that
 * result unchanged. Every action wraps its call in a try/catch that writes the exception to the
 * log and rethrows it, so the failure is recorded before it reaches the caller.
 * ReloadCacheActionFilter on the controller runs before every action and can open the database
 * object once and reset the database and application caches. TrustRequestActionFilter answers 401
 * for any action or controller it decorates when the request's Origin host is not on a fixed list.
 */
using SBase;
using SdlBase;
using SdlBase.LordaliaWCF.Enums;
using SdlUtils;
using SdlUtils.Structs;
using StandalonePOS;
using static StandalonePOS.Structs;
using StandalonePOS.RemoteReservations;
using StandalonePOS.Slips;
using StandalonePOS.Slips.Models;
using StandalonePOS.Slips.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using System.Web.Script.Serialization;
using WEBHOST.Attributes;
using POSSlipBuilder.Models;

namespace WEBHOST
{
    [ReloadCacheActionFilter]
    public partial class WEBController : ApiController
    {
        #region LoadLists

        /// <summary>
        /// Both query values go to RateRules unchanged, and any filtering they control happens
        /// there. The action adds no checks of its own.
        /// </summary>
        [HttpGet]
        public List<SdlPOSRateRules> LoadAllPOSRateRules(bool pInclInActive, string pTerminalNo)
        {
            try
            {
                return RateRules.LoadAllPOSRateRules(pInclInActive, pTerminalNo);
            }
            catch (Exception ex)
            {
                // Logs at Error level and rethrows. The same log-then-rethrow pattern repeats in
                // every action below, except that the slip printing actions log at Message level.
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw ex;
            }
        }

        #endregion

        #region Rate Rules

        /// <summary>
        /// The whole struct comes from the POST body and decides which rules RateRules reports as
        /// valid.
        /// </summary>
        [HttpPost]
        public List<SdlPOSRateRules> GetValidPOSRateRules(PosRateRulesStruct pPosRateRulesStruct)
        {
            try
            {
                return RateRules.GetValidPOSRateRules(pPosRateRulesStruct);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw ex;
            }
        }

        /// <summary>
        /// The rule object, the tab ID and the charge date are passed straight through to
        /// RateRules, and the tab details it builds are returned as they are.
        /// </summary>
        [HttpPost]
        public PosRulesTabDetails GetPosRulesTabDetails(SdlPOSRateRules pPOSRateRule, int pSelectedPosTabID, DateTime pChargeDate)
        {
            try
            {
                return RateRules.GetPosRulesTabDetails(pPOSRateRule, pSelectedPosTabID, pChargeDate);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw ex;
            }
        }

        /// <summary>
        /// Bound to GET although it creates an invoice, so both integer IDs are read from the query
        /// string. The int that Invoice.CreateInvoice returns goes back to the caller unchanged.
        /// </summary>
        [HttpGet]
        public int CreateInvoice(int pPosTabID, int pActiveUserID)
        {
            try
            {
                return Invoice.CreateInvoice(pPosTabID, pActiveUserID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw ex;
            }
        }

        /// <summary>
        /// Same as CreateInvoice with an extra account ID, which is handed to
        /// Invoice.CreateDebtorInvoice.
        /// </summary>
        [HttpGet]
        public int CreateDebtorInvoice(int pPosTabID, int pActiveUserID, int pAccountID)
        {
            try
            {
                return Invoice.CreateDebtorInvoice(pPosTabID, pActiveUserID, pAccountID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw ex;
            }
        }

        /// <summary>
        /// Returns the transactions that RateRules.ChargePosRateRules produces for the posted
        /// struct.
        /// </summary>
        [HttpPost]
        public List<SdhTransaction> ChargePosRateRules(PosRateRulesStruct pChargePosRateRulesStruct)
        {
            try
            {
                return RateRules.ChargePosRateRules(pChargePosRateRulesStruct);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw ex;
            }
        }

        /// <summary>
        /// All seven values reach RateRules.VoidRateRulesSpecial in the same order they arrive, and
        /// its boolean is the response.
        /// </summary>
        [HttpPost]
        public Boolean VoidRateRulesSpecial(RateRules.VoidRateRuleStruct pVoidRateRule, int pQty, bool pUpdateStock, int pPosTabID, int pSuperVisorUserID, int pActiveUserID, int pPosTerminalID)
        {
            try
            {
                return RateRules.VoidRateRulesSpecial(pVoidRateRule, pQty, pUpdateStock, pPosTabID, pSuperVisorUserID, pActiveUserID, pPosTerminalID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw ex;
            }
        }

        #endregion

        #region Account Selection

        /// <summary>
        /// The public action name differs from the service it calls, Accounts.GetAccounts. The
        /// search values, type filter and staff flag are passed through unchanged.
        /// </summary>
        [HttpPost]
        public List<Account> GetPOSAccounts(List<string> pSearchVals, int pAccTypeFilter, bool pStaffOnly)
        {
            try
            {
                return Accounts.GetAccounts(pSearchVals, pAccTypeFilter, pStaffOnly);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw ex;
            }
         }

        #endregion

        #region Swop Products

        /// <summary>
        /// Produces the PosSwopDetails list for the given transactions. The same type is what
        /// SwopPosProducts below accepts, so a client can load details here, edit them, then post
        /// them back.
        /// </summary>
        [HttpPost]
        public List<Products.PosSwopDetails> loadPosSwopProducts(List<SdhTransaction> pTrans)
        {
            try
            {
                return Products.loadPosSwopProducts(pTrans);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw ex;
            }
        }

        /// <summary>
        /// Forwards the swop details with the reservation transaction ID, the auto-adjust flag and
        /// the user ID. The service's boolean is returned.
        /// </summary>
        [HttpPost]
        public bool SwopPosProducts(List<Products.PosSwopDetails> pPosProducts, Int32 pResTransactionsID, Boolean pDoAutoAdjust, Int32 pActiveUserID)
        {
            try
            {
                return Products.SwopPosProducts(pPosProducts, pResTransactionsID, pDoAutoAdjust, pActiveUserID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw ex;
            }
        }

        #endregion

        #region Refunds

        /// <summary>
        /// The refund struct goes to Transactions.AddPOSRefund, and its boolean result is returned.
        /// </summary>
        [HttpPost]
        public bool AddPOSRefund(Transactions.POSRefundStruct pRefund)
        {
            try
            {
                return Transactions.AddPOSRefund(pRefund);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw ex;
            }
        }

        #endregion

        #region LoadReservationAndProductsForPOS

        /// <summary>
        /// Reads in-house reservations through SdhPosTab rather than Reservations, unlike the two
        /// actions that follow.
        /// </summary>
        [HttpGet]
        public List<ReserTagInfo> LoadInHouseReservationsForPOS()
        {
            try
            {
                return SdhPosTab.LoadInHouseReservations();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw ex;
            }
        }

        [HttpGet]
        public string GetPOSTableRoomName(int pReservationID)
        {
            try
            {
                return Reservations.GetRoomName(pReservationID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw ex;
            }
        }

        /// <summary>
        /// Takes a POSTed list of reservation IDs, so products for several reservations come back
        /// in one call.
        /// </summary>
        [HttpPost]
        public List<ReservationProductDetails> GetPOSReservationProducts(List<Int32> pResIDs)
        {
            try
            {
                return Reservations.GetPOSReservationProducts(pResIDs);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw ex;
            }
        }

        /// <summary>
        /// Reservation, account and contact IDs all come from the query string and are passed to
        /// SdhPosTab unchanged.
        /// </summary>
        [HttpGet]
        public List<ReservationProductDetails> GetReservationsUnProcessedProducts(int pReservationID, int pAccountID, int pContactID)
        {
            try
            {
                return SdhPosTab.GetResUnProcessedProducts(pReservationID, pAccountID, pContactID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw ex;
            }
        }

        #endregion

        #region POSToRemoteSystemsCommunication

        /// <summary>
        /// Asks RemoteReservationsWrapper for the remote reservation object on each call instead of
        /// storing it in the controller. RemoteResCanAccessServer and RemoteResGetSystemType do the
        /// same.
        /// </summary>
        [HttpGet]
        public bool RemoteResIsActive()
        {
            try
            {
                return RemoteReservationsWrapper.GetRemoteReservations().IsActive();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw ex;
            }
        }
        [HttpGet]
        public bool RemoteResCanAccessServer()
        {
            try
            {
                return RemoteReservationsWrapper.GetRemoteReservations().CanAccessServer();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw ex;
            }
        }

        /// <summary>
        /// Reads the setup from the cached active venue. The class-level ReloadCacheActionFilter
        /// may reset that cache before this runs.
        /// </summary>
        [HttpGet]
        public POSRemoteRes GetPOSRemoteReservationsSetup()
        {
            try
            {
                return SdlUtils.SdlCache.ActiveVenue.POSRemoteRes;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw ex;
            }
        }

        /// <summary>
        /// Creates the specific remote class directly instead of going through
        /// RemoteReservationsWrapper, so the system type the wrapper reports is not consulted.
        /// </summary>
        [HttpGet]
        public List<POSRemoteResInHouseGuests> RemoteResGetLordaliaInHouseGuests()
        {
            try
            {
                return new LordaliaRemoteReservations().GetInHouseGuests<POSRemoteResInHouseGuests>();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw ex;
            }
        }

        [HttpGet]
        public List<POSNightsBridgeInHouseRoom> RemoteResGetNightsBridgeInHouseGuests()
        {
            try
            {
                return new NightsBridgeRemoteReservations().GetInHouseGuests<POSNightsBridgeInHouseRoom>();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw ex;
            }
        }

        [HttpGet]
        public RemoteResTypeEnum RemoteResGetSystemType()
        {
            try
            {
                return RemoteReservationsWrapper.GetRemoteReservations().SystemType;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw ex;
            }
        }

        /// <summary>
        /// Copies the scalar arguments and the swapped-transactions map into a posting struct, then
        /// posts it through the remote class's PostTable.
        /// </summary>
        [HttpPost]
        public POSResponseStruct RemoteResPostLordaliaTable(int pPosTabID, int pExternalReservationID, string pName, int pReservationID, string pAccNumber, int pRemoteResContID, int pRemoteResAccID, int pActiveUserID, Dictionary<int, int> pSwappedTransactions)
        {
            try
            {
                // Starts with a failed result and a connection message.
                POSResponseStruct lresult = new POSResponseStruct();
                lresult.Result = false;
                lresult.ResponseMessage = "Client could not connect to Remote System!";


                SemperPostingsStruct lPost = new SemperPostingsStruct();
                lPost.PosTabID = pPosTabID;
                lPost.ExternalReservationID = pExternalReservationID;
                lPost.Name = pName;
                lPost.ReservationID = pReservationID;
                lPost.AccNumber = pAccNumber;
                lPost.ExternalResAccID = pRemoteResAccID;
                lPost.ExternalResContID = pRemoteResContID;
                lPost.SwappedTransactions = pSwappedTransactions;

                LordaliaRemoteReservations lRemoteRes = new LordaliaRemoteReservations();
                // PostTable's return value becomes Result, and its out parameter overwrites
                // ResponseMessage. If PostTable throws, no result is returned and the exception is
                // logged and rethrown instead.
                lresult.Result = lRemoteRes.PostTable(lPost, pActiveUserID, out lresult.ResponseMessage);

                return lresult;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw ex;
            }
        }

        /// <summary>
        /// Sends far less than the other posting action: only the tab ID and the room object chosen
        /// by the client go into the posting struct. pExternalReservationID and pName are accepted
        /// but not copied into it.
        /// </summary>
        [HttpPost]
        public POSResponseStruct RemoteResPostNightsBridgeTable(int pPosTabID, int pExternalReservationID, string pName, int pActiveUserID, POSNightsBridgeInHouseRoom pNightsBridgeInHouseRoom)
        {
            try
            {
                POSResponseStruct lresult = new POSResponseStruct();
                lresult.Result = false;
                lresult.ResponseMessage = "Client could not connect to Remote System!";

                NightsBridgePostingsStruct lPost = new NightsBridgePostingsStruct();
                lPost.PosTabID = pPosTabID;
                lPost.NightsBridgeRes = pNightsBridgeInHouseRoom;

                // Result and ResponseMessage come from PostTable, as in the other posting action.
                NightsBridgeRemoteReservations lRemoteRes = new NightsBridgeRemoteReservations();
                lresult.Result = lRemoteRes.PostTable(lPost, pActiveUserID, out lresult.ResponseMessage);

                return lresult;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw ex;
            }
        }

        [HttpGet]
        public List<POSRemoteResAccount> RemoteResGetLordaliaAccounts()
        {
            try
            {
                return new LordaliaRemoteReservations().GetRemoteAccounts<POSRemoteResAccount>();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw ex;
            }
        }

        #endregion

        #region Users

        /// <summary>
        /// Bound to GET although it updates a user's float. The amount and the user ID come from
        /// the query string.
        /// </summary>
        [HttpGet]
        public bool UpdateUserFloat(decimal pFloatAmount, int pUserID)
        {
            try
            {
                return Users.UpdateUserFloat(pFloatAmount, pUserID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw ex;
            }
        }

        #endregion

        #region POSAccounts

        /// <summary>
        /// Creates the remote class directly, like the guest and account list actions, and returns
        /// the decimal balance it reports for the account ID.
        /// </summary>
        [HttpGet]
        public decimal GetPosRemoteAccountBalance(int pAccID)
        {
            try
            {
                return new LordaliaRemoteReservations().GetRemoteAccountBalance(pAccID);
            }
            catch(Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw ex;
            }
        }

        #endregion

        #region Payouts

        /// <summary>
        /// The date range is passed unchanged to Payouts.GetPayouts. Any inclusive or exclusive
        /// handling of the bounds happens there.
        /// </summary>
        [HttpGet]
        public List<StandalonePOS.Payout> GetPOSPayouts(DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                return Payouts.GetPayouts(pStartDate, pEndDate);
            }
            catch(Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw ex;
            }
        }

        [HttpGet]
        public List<SdlPayoutReason> GetPayoutReasons()
        {
            try
            {
                return Payouts.GetPayoutReasons();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw ex;
            }
        }

        /// <summary>
        /// Returns the int produced by Payouts.SavePayout for the posted model.
        /// </summary>
        [HttpPost]
        public int SavePOSPayout(Payouts.CreatePayoutModel pData)
        {
            try
            {
                return Payouts.SavePayout(pData);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw ex;
            }
        }

        /// <summary>
        /// Reverses several payouts by transaction ID in one call. ProcessPOSPayoutSlip below takes
        /// the same kind of ID list to print slips.
        /// </summary>
        [HttpPost]
        public bool ReversePOSPayouts(List<int> pTransactionsIDs, int pActiveUserID)
        {
            try
            {
                return Payouts.ReversePayouts(pTransactionsIDs, pActiveUserID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw ex;
            }
        }

        #endregion

        #region Slip Printing
        #region Basic

        /// <summary>
        /// Passes false as the second argument, always. The action returns true whenever the call
        /// completes.
        /// </summary>
        [HttpGet]
        public bool UpdatePOSPrinted(int pPOSTabID)
        {
            try
            {
                SdhTransaction.UpdatePOSPrinted(pPOSTabID, false);
                return true;
            }
            catch (ApplicationException ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw ex;
            }
        }

        /// <summary>
        /// Returns every item SlipQueue.LoadAll reads, not only those still waiting to print.
        /// </summary>
        [HttpGet]
        public List<QueueItem> GetPrintingQueue()
        {
            try
            {
                return SlipQueue.LoadAll();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Message);
                throw ex;
            }
        }

        [HttpPost]
        public bool ProcessPOSCashup(CashupPrintingModel pData)
        {
            try
            {
                // Looks the terminal up in the cached terminal list. If several share the ID,
                // FirstOrDefault takes the first.
                SdhTerminal lINterm = SdlUtils.SdlCache.Terminals.FirstOrDefault(T => T.PosTerminalID == pData.POSTerminalID);
                // With no match, an empty SdhTerminal is used, so Cashup.Process always receives a
                // non-null terminal.
                if (lINterm == null)
                {
                    lINterm = new SdhTerminal();
                }

                return StandalonePOS.Slips.Cashup.Process(pData.CashupID, pData.UserID, lINterm);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Message);
                throw ex;
            }
        }

        /// <summary>
        /// The plate details go to PlateControlSlip.Process, and its boolean result is returned.
        /// </summary>
        [HttpPost]
        public bool ProcessPOSPlateControl(PlateControl pPosPlateDetails)
        {
            try
            {
                return PlateControlSlip.Process(pPosPlateDetails);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Message);
                throw ex;
            }
        }

        [HttpPost]
        public bool ProcessPOSDocket(DocketModel pData)
        {
            try
            {
                return Docket.Process(pData);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Both IDs come from the query string. CashDrawer.Process's boolean is returned.
        /// </summary>
        [HttpGet]
        public bool ProcessPOSCashDrawerRequest(int pUserID, int pPosTerminalID)
        {
            try
            {
                return CashDrawer.Process(pUserID, pPosTerminalID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Passes the transaction IDs, the user ID and the terminal ID to the payout slip
        /// processor.
        /// </summary>
        [HttpPost]
        public bool ProcessPOSPayoutSlip(List<int> pTransactionsIDs, int pActiveUserID, int pPOSTerminalID)
        {
            try
            {
                return StandalonePOS.Slips.Payout.Process(pTransactionsIDs, pActiveUserID, pPOSTerminalID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Message);
                throw ex;
            }
        }

        [HttpPost]
        public bool ProcessPOSOrders(POSPrintDetails printDetails)
        {
            try
            {
                // Returns are applied before order slips are processed. If DoPOSReturns throws,
                // Order.Process never runs.
                Transactions.DoPOSReturns(printDetails.ReturnsStruct, printDetails.ActiveUserID, printDetails.PosTerminalID);
                return Order.Process(printDetails);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Message);
                throw ex;
            }
        }
        #endregion
        #region PrintingPolling

        /// <summary>
        /// Polled by print clients. The client posts the printer names it has installed, and only
        /// the slip data query is filtered by them.
        /// </summary>
        [HttpPost]
        public PrintingData GetPOSPrintingData(List<String> pInstalledPrinters)
        {
            try
            {
                // The three queue reads run in initializer order: slips, then formatted dockets,
                // then cash drawer items. Each is a separate call, so an exception in a later one
                // discards the data from the earlier ones.
                return new PrintingData()
                {
                    SlipData = SlipQueue.GetSlipsToPrint(pInstalledPrinters),
                    DocketData = SlipQueue.GetFormattedDocketSlipsToPrint(),
                    CashDrawerData = SlipQueue.GetCashDrawerItemsToOpen()
                };
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Message);
                throw ex;
            }
        }

        [HttpPost]
        public bool UpdatePOSPrinterQueue(UpdateQueueModel pData)
        {
            try
            {
                // Wraps the single posted update in a one-item list because
                // SlipQueue.UpdatePOSPrinterQueue works on lists.
                return SlipQueue.UpdatePOSPrinterQueue(new List<UpdateQueueModel>() { pData });
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Message);
                throw ex;
            }
        }
        #endregion
        #endregion
        #region General functions
        /// <summary>
        /// Deserializes JSON into T and returns it as object, so the caller must cast.
        /// </summary>
        private object getClassFromJSon<T>(string JSon)
        {
            // Replaces the literal "[null]" with "[]", so an array holding one null becomes an
            // empty list instead of a list with one null entry.
            JSon = JSon.Replace("[null]", "[]");
            // Raises MaxJsonLength to 50,000,000 characters so large payloads can be deserialized.
            // Longer input still throws.
            JavaScriptSerializer lJSLBody = new JavaScriptSerializer() { MaxJsonLength = 50000000 };
            return lJSLBody.Deserialize<T>(JSon);
        }
        #endregion
    }
}

namespace WEBHOST.Attributes
{
    /// <summary>
    /// Setting Response inside OnActionExecuting short-circuits Web API, so the action never runs
    /// for a rejected request.
    /// </summary>
    public class TrustRequestActionFilter : ActionFilterAttribute
    {
        public override void OnActionExecuting(HttpActionContext pActionContext)
        {
            if (!TrustRequestActionFilterEvents.TrustedUserRequest(pActionContext.Request))
            {
                pActionContext.Response = new HttpResponseMessage(HttpStatusCode.Unauthorized);
            }
        }
    }

    public class TrustRequestActionFilterEvents
    {
        /// <summary>
        /// Returns true only when the request passes the environment check, has an Origin header
        /// and that origin's host is on the list. Every other path, including any exception, ends
        /// at the final return false.
        /// </summary>
        public static bool TrustedUserRequest(HttpRequestMessage pRequest)
        {
            try
            {
                // The check runs only when the machine is not a development PC, or when its
                // upper-cased name is "TEST-PC". On any other development PC this block is skipped
                // and the request is refused.
                if (!SdlUtils.SdlCache.IsLordaliaDevelopmentPC() || Environment.MachineName.ToUpper() == "TEST-PC")
                {
                    // Contains is checked first because HttpHeaders.GetValues throws when the
                    // header is absent.
                    if (pRequest.Headers.Contains("Origin"))
                    {
                        // Logs each Origin value at Debug level. Only the first value is checked
                        // below.
                        foreach (String lHeader in pRequest.Headers.GetValues("Origin"))
                        {
                            Utils.WriteLog("PATH - " + lHeader, Utils.LogType.Debug);
                        }
                        var lPath = pRequest.Headers.GetValues("Origin").FirstOrDefault();
                        // An empty first Origin value is refused outright.
                        if (String.IsNullOrEmpty(lPath))
                        {
                            return false;
                        }
                        else
                        {
                            // Each entry is a host followed by a path. The path part plays no role
                            // in the comparison.
                            String[] lAllowed = new String[] { "web.vendor.example/LordaliaWEB/", "192.168.0.227/LordaliaWEBDebug/", "192.168.0.227/LordaliaWEBDemo/", "dyn.vendor.example/LordaliaWEBDebug/", "dyn.vendor.example/LordaliaWEBDemo/" };
                            List<String> lAllowedURLs = new List<String>();
                            foreach (String lAllow in lAllowed)
                            {
                                // Keeps only the text before the first '/', lower-cased, so each
                                // entry is reduced to its host (and port, if one is written).
                                lAllowedURLs.Add(lAllow.Split('/')[0].ToLower());
                            }
                            Uri lOrigin;
                            return Uri.TryCreate(lPath, UriKind.Absolute, out lOrigin) && lAllowedURLs.Contains(lOrigin.Authority.ToLower());
                        }
                    }
                    // Reached only when the Origin header is missing. The method then falls
                    // through to return false.
                    Utils.WriteLog("No Origin", Utils.LogType.Debug);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged at Debug level only and end in a refusal, not an error
                // response.
                Utils.WriteLog("Failed to Check Trusted URL", Utils.LogType.Debug);
                Utils.WriteLog(ex, Utils.LogType.Debug);
            }
            return false;
        }
    }

    /// <summary>
    /// Placed on WEBController, so it runs before every action in that controller.
    /// </summary>
    public class ReloadCacheActionFilter : ActionFilterAttribute
    {
        public override void OnActionExecuting(HttpActionContext pActionContext)
        {
            // ReloadCache swallows its own exceptions, so the action still runs even if the reload
            // fails.
            ReloadCacheActionFilterEvents.ReloadCache(pActionContext.Request);
        }
    }

    public class ReloadCacheActionFilterEvents
    {
        /// <summary>
        /// Does nothing on a development PC. When Utils.IsHostedByLordalia is true, it acts only if
        /// Program.WCFHosted is also true; otherwise it always acts. When it acts, it opens the
        /// database object once per process if needed, resets the database server's cache and then
        /// resets the application cache.
        /// </summary>
        public static void ReloadCache(HttpRequestMessage pRequest)
        {
            try
            {
                if (!SdlUtils.SdlCache.IsLordaliaDevelopmentPC())
                {
                    if (Utils.IsHostedByLordalia())
                    {
                        if (Program.WCFHosted)
                        {
                            // SdlDB.Active is checked first, so the database object is created
                            // only once and later requests reuse it.
                            if (!SdlDB.Active)
                            {
                                new SdlDB(ShAppTypes.LordaliaWCF);
                                SdlDB.Active = true;
                            }
                            // The cache is reset only when a database server object exists; the
                            // application cache is reset either way.
                            if (SdlDB.Active && SdlDB.DBServer != null)
                            {
                                SdlDB.DBServer.ResetCache();
                            }
                            // Runs after the database reset, so the application cache is reloaded
                            // from a database layer whose own cache has just been cleared.
                            SdlUtils.SdlCache.ResetAll();
                        }
                    }
                    else
                    {
                        // Same steps as the hosted branch, without the Program.WCFHosted
                        // condition.
                        if (!SdlDB.Active)
                        {
                            new SdlDB(ShAppTypes.LordaliaWCF);
                            SdlDB.Active = true;
                        }
                        if (SdlDB.Active && SdlDB.DBServer != null)
                        {
                            SdlDB.DBServer.ResetCache();
                        }
                        SdlUtils.SdlCache.ResetAll();
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged and not rethrown, so a failed reload never blocks the
                // request.
                Utils.WriteLog(ex, Utils.LogType.Error);
            }
        }
    }
}
