/*
 * Exposes the web host's maintenance and settings operations as ASP.NET Web API actions on the
 * partial WEBController class. Each action passes its arguments to a domain or cache layer, such
 * as SdhReservation, SdhTransaction or SdlCache, and returns that layer's result for
 * serialization. Only CheckRates talks to the database directly, by running a stored procedure.
 * Almost every action uses the same guard: it logs the exception through Utils.WriteLog as an
 * error and rethrows it with a bare throw, so the original stack trace reaches the Web API
 * pipeline. SetBPayRefundIDOnTrans alone turns failures into false. The actions keep no state of
 * their own, and many read shared lists held by SdlCache.
 */
using System;
using System.Net.Http;
using System.Web.Http;
using System.Collections.Generic;
using System.Linq;
using DatabaseHandlers;
using ChannelManagement;
using SdlBase;
using SPMS2CRS;
using StockDisplaySequences;
using WEBHOST.Attributes;
using SdlUtils;
using LordaliaServer;
//using APPGlobal;
using System.Data;
using TorteBex;
using StandalonePOS;
using ZapperInterface;
using Newtonsoft.Json;
using Base;
using SBase;
using POSSlipBuilder;
using SdlUtils.Structs;

namespace WEBHOST
{
	public partial class WEBController : ApiController
	{
		#region WEB.Modules.Features.Maintenance.Auto.Controller.cs
		/// <summary>
		/// Runs the FixRates stored procedure and returns the number that ExecuteNonQuery reports,
		/// so the caller gets a count rather than a success flag. The handler comes from
		/// DatabaseHandler.GetDatabaseHandler, and the using block disposes it before the method
		/// returns.
		/// </summary>
		[HttpGet]
		public int CheckRates()
		{
			try
			{
				int result;
				using (var aDb = DatabaseHandler.GetDatabaseHandler())
				{
					aDb.CreateCommand("FixRates");
					// A timeout of zero is passed so that a long FixRates run is not cut off; on
					// an ADO.NET command, zero means wait without a limit.
					aDb.SetCommandTimeout(0);
					// Marks the command text as a procedure name rather than SQL text; this must
					// be set before ExecuteNonQuery runs.
					aDb.SetCommandType(CommandType.StoredProcedure);
					// The result goes into a local declared outside the using block, so it is
					// still available after the handler is disposed.
					result = aDb.ExecuteNonQuery();
				}
				return result;
			}
			catch (Exception ex)
			{
				Utils.WriteLog(ex, Utils.LogType.Error);
				throw;
			}
		}

		/// <summary>
		/// Passes the balance recalculation to SdlAccountingExports and returns its flag unchanged.
		/// A false reply and a thrown exception are separate outcomes for the caller.
		/// </summary>
		[HttpGet]
		public bool RecalcAccountingBalances()
		{
			try
			{
				return SdlAccountingExports.RecalcBalances();
			}
			catch (Exception ex)
			{
				Utils.WriteLog(ex, Utils.LogType.Error);
				throw;
			}
		}

		/// <summary>
		/// Returns SemperSupport's answer about the last close's export date without changing it.
		/// </summary>
		[HttpGet]
		public bool LastCloseHasExportDate()
		{
			try
			{
				return SemperSupport.LastCloseHasExportDate();
			}
			catch (Exception ex)
			{
				Utils.WriteLog(ex, Utils.LogType.Error);
				throw;
			}
		}

		/// <summary>
		/// Bound to POST. Returns the integer from SdlAccountingExports.ClearLastExport as it is;
		/// what the number counts is decided by that method.
		/// </summary>
		[HttpPost]
		public int ReverseLastAccountingClose()
		{
			try
			{
				return SdlAccountingExports.ClearLastExport();
			}
			catch (Exception ex)
			{
				Utils.WriteLog(ex, Utils.LogType.Error);
				throw;
			}
		}

		/// <summary>
		/// Calls SemperSupport.ClearStock with no arguments and returns its flag.
		/// </summary>
		[HttpGet]
		public bool ClearStock()
		{
			try
			{
				return SemperSupport.ClearStock();
			}
			catch (Exception ex)
			{
				Utils.WriteLog(ex, Utils.LogType.Error);
				throw;
			}
		}

		/// <summary>
		/// ClearMBO returns nothing, so true here only means no exception was raised. Any failure
		/// reaches the caller as a rethrown exception, never as false.
		/// </summary>
		[HttpGet]
		public bool ClearMBO()
		{
			try
			{
				SdlAccountingExports.ClearMBO();
				return true;
			}
			catch (Exception ex)
			{
				Utils.WriteLog(ex, Utils.LogType.Error);
				throw;
			}
		}
		#endregion

		#region WEB.Modules.Features.Maintenance.Refunds.Controller.cs
		/// <summary>
		/// Passes the reservation, account, amount, refund type, user, terminal and configuration
		/// IDs to SdhTransaction.createRefund in that order and returns its flag.
		/// </summary>
		[HttpGet]
		public bool CreateRefund(int pResID, int pAccountID, int pContactID, decimal pAmount, int pRefundTypeID, int pActiveUserID, string pTerminalID, int pConfID)
		{
			try
			{
				return SdhTransaction.createRefund(pResID, pAccountID, pAmount, pRefundTypeID, pActiveUserID, pTerminalID, pConfID);
			}
			catch (Exception ex)
			{
				Utils.WriteLog(ex, Utils.LogType.Error);
				throw;
			}
		}

		/// <summary>
		/// CreateCancellationFee has no return value, so true only means it finished without
		/// throwing.
		/// </summary>
		[HttpGet]
		public bool CreateCancellationFee(int pResID, int pAccountID, decimal pAmount, int pActiveUserID, string pTerminalID, int pConfID)
		{
			try
			{
				SdhTransaction.CreateCancellationFee(pResID, pAccountID, pAmount, pActiveUserID, pTerminalID, pConfID);
				return true;
			}
			catch (Exception ex)
			{
				Utils.WriteLog(ex, Utils.LogType.Error);
				throw;
			}
		}

		/// <summary>
		/// pShowProcessed goes straight to SdhReservation.GetRefundReservations, which decides how
		/// it filters the list.
		/// </summary>
		[HttpGet]
		public List<RefundReservations> GetRefundReservations(bool pShowProcessed)
		{
			try
			{
				return SdhReservation.GetRefundReservations(pShowProcessed);
			}
			catch (Exception ex)
			{
				Utils.WriteLog(ex, Utils.LogType.Error);
				throw;
			}
		}

		/// <summary>
		/// Lists refund transactions for one reservation through SdhTransaction. The ID is not
		/// checked here, so an unknown ID yields whatever that method returns for it.
		/// </summary>
		[HttpGet]
		public List<RefundTransactions> GetRefundTransactions(int pResID)
		{
			try
			{
				return SdhTransaction.GetRefundTransactions(pResID);
			}
			catch (Exception ex)
			{
				Utils.WriteLog(ex, Utils.LogType.Error);
				throw;
			}
		}

		/// <summary>
		/// Returns the decimal balance that SdhTransaction computes for the reservation, unchanged.
		/// </summary>
		[HttpGet]
		public decimal GetRefundReservationBalance(int pResID)
		{
			try { return SdhTransaction.GetRefundReservationBalance(pResID); }
			catch (Exception ex)
			{
				Utils.WriteLog(ex, Utils.LogType.Error);
				throw;
			}
		}
        #endregion

        #region WEB.Modules.Features.Maintenance.Transactions.Controller.cs
        /// <summary>
        /// Returns the count from SdhTransaction.CountTransactionsToFix without filtering or
        /// adjusting it.
        /// </summary>
        [HttpGet]
        public int CountTransactionsToFix()
        {
            try
            {
                return SdhTransaction.CountTransactionsToFix();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }

        /// <summary>
        /// The active user ID is passed unchanged to SdhTransaction.FixTransactions, and that
        /// method's flag is returned.
        /// </summary>
        [HttpGet]
        public bool FixTransactions(int pActiveUserID)
        {
            try
            {
                return SdhTransaction.FixTransactions(pActiveUserID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }
        #endregion

        #region WEB.Modules.Features.Maintenance.Anniversaries.Controller.cs
        /// <summary>
        /// Both dates go to SdlBirthdays unchanged. Whether the range is inclusive, and what
        /// happens when the start is after the end, are decided there.
        /// </summary>
        [HttpGet]
        public List<BirthdaysStruct> GetBirthdays(DateTime pStartDate, DateTime pEndDate)
        {
            try { return SdlBirthdays.GetBirthdays(pStartDate, pEndDate); }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }

        /// <summary>
        /// Same date pass-through as GetBirthdays, but to SdlAnniversaries.
        /// </summary>
        [HttpGet]
        public List<AnniversariesStruct> GetAnniversaries(DateTime pStartDate, DateTime pEndDate)
        {
            try { return SdlAnniversaries.GetAnniversaries(pStartDate, pEndDate); }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }
        #endregion

        #region WEB.Modules.Features.Maintenance.Reservation.Controller.cs
        /// <summary>
        /// Returns SdhReservation's refund check for a single reservation ID.
        /// </summary>
        [HttpGet]
        public bool CheckRefund(int pResID)
        {
            try { return SdhReservation.CheckRefund(pResID); }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }

        /// <summary>
        /// pFutureChecked is the only filter passed to
        /// SdhReservation.GetCancelledReservationStruct.
        /// </summary>
        [HttpGet]
        public List<CancelledReservations> GetCancelledReservationStruct(bool pFutureChecked)
        {
            try { return SdhReservation.GetCancelledReservationStruct(pFutureChecked); }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }

        /// <summary>
        /// UpdateRestoredID returns nothing, so the true reply only confirms that it completed.
        /// Both IDs are passed through in order.
        /// </summary>
        [HttpGet]
        public bool UpdateRestoredID(int pResID, int pRestoredID)
        {
            try
            {
                SdhReservation.UpdateRestoredID(pResID, pRestoredID);
                return true;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }
        #endregion

        #region WEB.Modules.Features.Maintenance.Allocations.Controller.cs
        /// <summary>
        /// The start and end times arrive as strings and are passed untouched, with the dates and
        /// pIgnoreResID, to the active venue held in SdlCache. Any parsing or exclusion happens
        /// inside CountReservationsOnAllProducts.
        /// </summary>
        [HttpGet]
        public List<int> CountReservationsOnAllProducts(DateTime pDateArrival, DateTime pDateDeparture, string pStartTime, string pEndTime, int pIgnoreResID)
        {
            try { return SdlCache.ActiveVenue.CountReservationsOnAllProducts(pDateArrival, pDateDeparture, pStartTime, pEndTime, pIgnoreResID); }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }
        #endregion

        #region WEB.Modules.Features.Maintenance.aVenue.Controller.cs
        /// <summary>
        /// Turns the active venue's bool-plus-message check into a ResponseStruct. Result mirrors
        /// the return value, and MessageText carries the out message in both branches, so a message
        /// can come back with success as well as with failure.
        /// </summary>
        [HttpGet]
        public ResponseStruct CheckSupportAgreement()
        {
            try
            {
                string aErrMsg = "";
                // Starts as a failed, empty response. Both branches below overwrite both fields,
                // so these starting values are never returned.
                ResponseStruct aResponse = new ResponseStruct { Result = false, MessageText = "" };

                // Check support agreement.
                if (SdlCache.ActiveVenue.CheckSupportAgreement(out aErrMsg))
                {
                    aResponse.Result = true;
                    aResponse.MessageText = aErrMsg;
                }
                else
                {
                    aResponse.Result = false;
                    aResponse.MessageText = aErrMsg;
                }
                return aResponse;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }
        #endregion

        #region WEB.Modules.Features.Maintenance.NoShows.Controller.cs
        /// <summary>
        /// ToList builds the list while still inside the try. If NoShowsReservations returns a
        /// deferred query, any error during enumeration is therefore logged here rather than
        /// surfacing during serialization. The two flags and the arrival date are passed in order.
        /// </summary>
        [HttpGet]
        public List<NoShowReservations> LoadNoShowReservations(bool pByArrivalDate, bool pByBalance, DateTime pArrivalDate)
        {
            try
            {
                return SdhReservation.NoShowsReservations(pByArrivalDate, pByBalance, pArrivalDate).ToList();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }
        #endregion

        #region SDH.Modules.Features.Maintenance.ReadyCheck.Controller.cs

        /// <summary>
        /// Builds the list the same way as the no-show action, so enumeration happens inside the
        /// try; pCheckAllGuests is passed to SdhReservation unchanged.
        /// </summary>
        [HttpGet]
        public List<ReadyForCheckInReservations> loadReadyForCheckInReservations(DateTime pArrivalDate, bool pCheckAllGuests)
        {
            try
            {
                return SdhReservation.loadReadyForCheckInReservations(pArrivalDate, pCheckAllGuests).ToList();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }

        /// <summary>
        /// pZeroBalanceIsActive is passed along with the departure date, and ToList again forces
        /// enumeration inside the try.
        /// </summary>
        [HttpGet]
        public List<ReadyForCheckOutReservations> loadReadyForCheckOutReservations(DateTime pDepartureDate, bool pZeroBalanceIsActive)
        {
            try
            {
                return SdhReservation.loadReadyForCheckOutReservations(pDepartureDate, pZeroBalanceIsActive).ToList();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }
        #endregion 

        #region WEB.Modules.Features.Settings.ProductStatus.Controller.cs
        /// <summary>
        /// Returns what SdhProductStatus.MayDeactivate decides for the given status ID.
        /// </summary>
        [HttpGet]
        public bool MayDeactivateProductStatus(int pProductStatusID)
        {
            try { return SdhProductStatus.MayDeactivate(pProductStatusID);}
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }
        #endregion

        #region WEB.Modules.Features.Settings.RoomUse.Controller.cs
        /// <summary>
        /// Returns SdlCache.LuContactTypes without filtering; the try can only catch errors raised
        /// while that property is read.
        /// </summary>
        [HttpGet]
        public List<SdlContactType> LoadAllContactTypes()
        {
            try { return SdlCache.LuContactTypes; }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }

        #endregion

        #region WEB.Modules.Features.Settings.Stock.Controller.cs
        /// <summary>
        /// The product ID and pForDate are passed to SdlUtils.Recipes, which does the search.
        /// </summary>
        [HttpGet]
        public List<SdhProduct> LoadRecipeProductsContainingProduct(int pProductID, DateTime pForDate)
        {
            try { return SdlUtils.Recipes.LoadRecipeProductsContainingProduct(pProductID, pForDate); }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }
        #endregion


        #region WEB.Modules.Features.Settings.Contact.Controller.cs
        /// <summary>
        /// Wraps the result the same way as CheckSupportAgreement. Here the ResponseStruct starts
        /// from its default values, because both branches assign Result and MessageText.
        /// </summary>
        [HttpGet]
        public ResponseStruct RetrieveBDCGuestReviews()
        {
            try
            {
                string aErrMsg = "";
                ResponseStruct aResponse = new ResponseStruct();

                // execute method for Booking.com
                if (SdlContact.RetrieveBDCGuestReviews(out aErrMsg))
                {
                    aResponse.Result = true;
                    aResponse.MessageText = aErrMsg;
                }
                else
                {
                    aResponse.Result = false;
                    aResponse.MessageText = aErrMsg;
                }
                return aResponse;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }
        #endregion

        #region WEB.Modules.Features.Settings.aVenue.Controller.cs
        /// <summary>
        /// Returns the flag from SdlSharedDatabase.SyncDatabaseInfo. The call takes no arguments,
        /// so what it synchronises is decided entirely by that method.
        /// </summary>
        [HttpGet]
        public bool SyncDatabaseInfo()
        {
            try
            {
                return SdlSharedDatabase.SyncDatabaseInfo();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }

        /// <summary>
        /// Adds the active venue's IsSymDSSlave flag to the venue ID before calling
        /// Utils.DataBaseBackup. The error message and source come back as out values but are
        /// discarded here, so the reply carries only the bool.
        /// </summary>
        [HttpGet]
        public bool DataBaseBackup(int pVenueID)
        {
            try
            {
                return Utils.DataBaseBackup(pVenueID, SdlCache.ActiveVenue.IsSymDSSlave, out string aErrMsg, out string aSource);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }
        #endregion

        #region WEB.Modules.Features.Settings.ProductType.Controller.cs
        /// <summary>
        /// Passes the product type ID to SdhProduct.CheckProductsOnProductType and returns its
        /// flag.
        /// </summary>
        [HttpGet]
        public bool CheckProductsOnProductType(int pProductTypeID)
        {
            try
            {
                return SdhProduct.CheckProductsOnProductType(pProductTypeID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }
        #endregion

        #region WEB.Features.OnlineBooking.PMS2WEB.Controller.cs
        /// <summary>
        /// Uses the PMS2WEB instance held in SdlCache; the lookup needs both the venue ID and the
        /// product ID.
        /// </summary>
        [HttpGet]
        public bool IsRoomOnline(int pVenueID, int pProductID)
        {
            // verify if room is online or not
            try { return SdlCache.PMS2WEB.IsRoomOnline(pVenueID, pProductID); }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }
        #endregion

        #region WebHost.Features.Settings.BDCVenues.Controller.cs
        /// <summary>
        /// Reports Utils.IsConnectedToInternet as seen by the machine running this host, not by the
        /// calling client.
        /// </summary>
        [HttpGet]
        public bool IsConnectedToInternet()
        {
            try { return Utils.IsConnectedToInternet(); }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }
        #endregion

        #region WEB.Features.Settings.Bank.Controller.cs
        /// <summary>
        /// Returns only the list field of the cached bank-account-type lookup, so the reply is the
        /// bare list of elements.
        /// </summary>
        [HttpGet]
        public List<SdlLookupElement> GetLookupBankAccountTypes()
        {
            try { return SdlCache.LuLookupBankAccountTypes.list; }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }
        #endregion

        #region WebHost_Features_Settings_ManualCurrencyConversion_Controller.cs
        /// <summary>
        /// Returns the currency options that SuhZapperInterFace.getZapperCurrencies builds, already
        /// in ComboStruct form.
        /// </summary>
        [HttpGet]
        public List<ComboStruct> GetZapperCurrencies()
        {
            try { return SuhZapperInterFace.getZapperCurrencies(); }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }

        #endregion

        #region WEB.Features.Settings.RegisterDevice.Controller.cs
        /// <summary>
        /// Returns SdlCache.Terminals as the cache holds it.
        /// </summary>
        [HttpGet]
        public List<SdhTerminal> LoadAllTerminals()
        {
            try
            {
                return SdlCache.Terminals;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }
        #endregion

        #region WebHost.Features.Settings.TerminalPOS.Controller.cs
        /// <summary>
        /// Puts the bool and the out message from SdhTerminals into a ResponseStruct with an empty
        /// caption and an ID of -1. The report type and pReconID are passed through unchanged.
        /// </summary>
        [HttpGet]
        public ResponseStruct TerminalsHasRevenueCentre(Enums.ReportAccountingType pReportType, int pReconID)
        {
            try
            {
                string aErrMsg = "";
                bool aResult = SdhTerminals.TerminalsHasRevenueCentre(pReportType, pReconID, out aErrMsg);
                return new ResponseStruct { CaptionText = "", ID = -1, MessageText = aErrMsg, Result = aResult };
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }
        #endregion

        #region WEB.Modules.Features.Settings.TerminalPOS.controller.cs
        /// <summary>
        /// Returns printer names as plain strings from SdhTerminals.
        /// </summary>
        [HttpGet]
        public List<string> loadTerminalPrinters()
        {
            try
            {
                return SdhTerminals.loadTerminalPrinters();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }

        /// <summary>
        /// Lists POS revenue items from SdhPosTerminals.
        /// </summary>
        [HttpGet]
        public List<POSItem> LoadPOSRevenues()
        {
            try
            {
                return SdhPosTerminals.LoadPOSRevenues();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }
        #endregion

        #region WebHost.Features.Settings.TerminalsCheck.controller.cs
        /// <summary>
        /// Returns the count from SdhPosTerminals.CountTerminalsInDB for the given terminal ID;
        /// that method sets what the count means.
        /// </summary>
        [HttpGet]
        public int CountTerminalsInDB(int pTerminalID)
        {
            try
            {
                return SdhPosTerminals.CountTerminalsInDB(pTerminalID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }
        #endregion

        #region WEB.Features.Settings.TerminalsCheck.controller.cs
        /// <summary>
        /// Unlike the actions above that build a ResponseStruct themselves, this one returns the
        /// struct from SdhPosTerminals unchanged. The ID, name and number are all passed through.
        /// </summary>
        [HttpGet]
        public ResponseStruct CountTerminalsInfoInDB(int pPosTerminalID, string pTerminalName, string pTerminalNo)
        {
            try
            {
                return SdhPosTerminals.CountTerminalsInfoInDB(pPosTerminalID, pTerminalName, pTerminalNo);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }
        #endregion

        #region WebHost.Features.Settings.StorageArea.Controller.cs
        /// <summary>
        /// Returns the storage areas cached in SdlCache.
        /// </summary>
        [HttpGet]
        public List<StorageArea> LoadAllStorageAreas()
        {
            try
            {
                return SdlCache.StorageAreas;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }
        #endregion

        #region WebHost.Features.Settings.StorageArea.Controller.cs
        /// <summary>
        /// Looks up the name through SdlCache.GetStorageAreaName, which decides what an unknown ID
        /// yields.
        /// </summary>
        [HttpGet]
        public string GetStorageAreaName(int pStorageAreaID)
        {
            try
            {
                return SdlCache.GetStorageAreaName(pStorageAreaID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }
        #endregion

        #region WEB.Modules.Features.Settings.ProductType.Controller.cs
        /// <summary>
        /// Returns the list built by SdhProductTypes.GetProductTypes.
        /// </summary>
        [HttpGet]
        public List<SdhProductType> GetProductTypes()
        {
            try { return SdhProductTypes.GetProductTypes(); }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }
        /// <summary>
        /// Builds the product through the SdhProduct constructor that takes a type ID and a product
        /// ID. Any loading happens in that constructor, and its errors are logged here.
        /// </summary>
        [HttpGet]
        public SdhProduct LoadProduct1(int pProductTypeID, int pProductID)
        {
            try
            {
                return new SdhProduct(pProductTypeID, pProductID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }
        #endregion

        #region WEB.Modules.Features.Settings.ProductType.Controller.cs
        /// <summary>
        /// Returns a newly constructed SdhProductType holding whatever its parameterless
        /// constructor sets.
        /// </summary>
        [HttpGet]
        public SdhProductType LoadProductType()
        {
            try
            {
                return new SdhProductType();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }

        /// <summary>
        /// Looks up one product type through SdlCache.GetProductType.
        /// </summary>
        [HttpGet]
        public SdhProductType GetProductType(int pTypeID)
        {
            try { return SdlCache.GetProductType(pTypeID); }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }

        /// <summary>
        /// Returns the flag from SdhProductTypes.Reload.
        /// </summary>
        [HttpGet]
        public bool ReloadProductTypes()
        {
            try
            {
                return SdhProductTypes.Reload();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }
        #endregion

        #region WebHost.Features.Settings.Predefined.Controller.cs
        /// <summary>
        /// Returns the predefined tables cached in SdlCache.
        /// </summary>
        [HttpGet]
        public List<PredefinedTable> LoadPreDefinedTables()
        {
            try
            {
                return SdlCache.PredefinedTables;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }
        #endregion

        #region WebHost.Features.Settings.CashDenomination.Controller.cs
        /// <summary>
        /// Returns the cash denominations cached in SdlCache.
        /// </summary>
        [HttpGet]
        public List<SdlCashDenominations> LoadCashDenominations()
        {
            try
            {
                return SdlCache.CashDenominations;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }
        #endregion

        #region WebHost.Features.Settings.Stock.Controller.cs
        /// <summary>
        /// Returns SdlCache.Products without filtering, so the reply holds every product the cache
        /// holds.
        /// </summary>
        [HttpGet]
        public List<SdhProduct> LoadAllProducts()
        {
            try
            {
                return SdlCache.Products;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }
        #endregion

        #region WebHost.Features.Settings.POSRevenue.Controller.cs
        /// <summary>
        /// Returns the cached sub-categories; the type is written as SdlUtils.SubCategory in full.
        /// </summary>
        [HttpGet]
        public List<SdlUtils.SubCategory> LoadAllSubCategories()
        {
            try
            {
                return SdlCache.SubCategories;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }

        /// <summary>
        /// Returns the RevenueDetails that SdhTransaction builds for one revenue ID.
        /// </summary>
        [HttpGet]
        public RevenueDetails GetRevenueDetails(int pRevenueID)
        {
            try
            {
                return SdhTransaction.GetRevenueDetails(pRevenueID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }
        #endregion

        #region WebHost.Features.Settings.Taxes.Controller.cs
        /// <summary>
        /// Returns the tax IDs linked to a levy, as SdhTaxes reports them.
        /// </summary>
        [HttpGet]
        public List<int> GetLevyTaxIDs(int pLevyID)
        {
            try
            {
                return SdhTaxes.GetLevyTaxIDs(pLevyID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }
        #endregion

        #region WebHost.Features.Settings.ProductsStock.Controller.cs
        /// <summary>
        /// Returns the display sequences from SdhProduct.GetProductDisplaySequences.
        /// </summary>
        [HttpGet]
        public List<ProductDisplaySequence> GetProductDisplaySequences()
        {
            try
            {
                return SdhProduct.GetProductDisplaySequences();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }

        /// <summary>
        /// Bound to POST with a list parameter, which Web API reads from the request body by
        /// default because it is a complex type. The list goes to SdhProduct.SetProductSequence as
        /// received, and that method's flag is returned.
        /// </summary>
        [HttpPost]
        public bool SetProductSequence(List<SdhProduct.MultiSelectSequenceModel> pParam)
        {
            try
            {
                return SdhProduct.SetProductSequence(pParam);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }
        #endregion

        #region WebHost.Features.Settings.PaymentType.Controller.cs
        /// <summary>
        /// Returns a newly constructed SdlPaymentType with its default values.
        /// </summary>
        [HttpGet]
        public SdlPaymentType LoadPaymentType()
        {
            try
            {
                return new SdlPaymentType();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }
        #endregion

        #region WebHost.Features.Settings.MealCategory.Controller.cs
        /// <summary>
        /// Returns a newly constructed SdlMealCategory with its default values.
        /// </summary>
        [HttpGet]
        public SdlMealCategory LoadMealCategory()
        {
            try
            {
                return new SdlMealCategory();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }
        /// <summary>
        /// Returns the meal categories cached in SdlCache.
        /// </summary>
        [HttpGet]
        public List<SdlMealCategory> LoadAllMealCategory()
        {
            try
            {
                return SdlCache.MealCategories;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }
        #endregion

        #region Payment Devices 
        /// <summary>
        /// Searches the cached payment devices for a matching PaymentDeviceID. FirstOrDefault means
        /// that if several devices share an ID, the first one in cache order wins.
        /// </summary>
        [HttpGet]
        public SdlPaymentDevices LoadPaymentDevice(int pPaymentDeviceID)
        {
            try
            {
                SdlPaymentDevices aPaymentDevice = SdlCache.PaymentDevices.FirstOrDefault(D => D.PaymentDeviceID == pPaymentDeviceID);
                // When nothing matches, a newly constructed device is returned instead of null, so
                // the reply is never empty. For example, an ID of 42 that is not in the cache
                // returns a default SdlPaymentDevices.
                if (aPaymentDevice == null)
                {
                    return new SdlPaymentDevices();
                }
                return aPaymentDevice;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }

        /// <summary>
        /// Passes the port and the device ID to the static SdlPaymentDevices.CountDevicePort and
        /// returns the count unchanged.
        /// </summary>
        [HttpGet]
        public int CountDevicePort(int pPortNumber, int pPaymentDeviceID)
        {
            try
            {
                return SdlPaymentDevices.CountDevicePort(pPortNumber, pPaymentDeviceID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }

        }
        #endregion

        #region WebHost.Features.Settings.ProductStatus.Controller.cs
        /// <summary>
        /// Returns a newly constructed SdhProductStatus with its default values.
        /// </summary>
        [HttpGet]
        public SdhProductStatus LoadProductStatus()
        {
            try
            {
                return new SdhProductStatus();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }
        #endregion

        #region WebHost.Features.Settings.Table_Setup.Controller.cs
        /// <summary>
        /// Passes the table type, option, item and value string to SdlUtils.TableSetup and returns
        /// the ResponseStruct that method builds.
        /// </summary>
        [HttpGet]
        public ResponseStruct SaveDataTableEntry(Enums.TableType pTableType, int pSelectedOptionID, int pItemID, string pValueStr)
        {
            try
            {
                return SdlUtils.TableSetup.SaveDataTableEntry(pTableType, pSelectedOptionID, pItemID, pValueStr);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }

        /// <summary>
        /// pIsActive is passed with the row ID to SdlUtils.TableSetup.DoDataTablesDelete, which
        /// decides how to use it.
        /// </summary>
        [HttpGet]
        public ResponseStruct DoDataTablesDelete(Enums.TableType pTableType, int pSelectedOptionID, int pRowItemID, bool pIsActive)
        {
            try
            {
                return SdlUtils.TableSetup.DoDataTablesDelete(pTableType, pSelectedOptionID, pRowItemID, pIsActive);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }

        /// <summary>
        /// All seven arguments, including the name texts and the room type ID, are passed in order
        /// to SdlUtils.TableSetup.DoDataTablesSetup.
        /// </summary>
        [HttpGet]
        public List<SdlUtils.Structs.TableSetup> DoDataTablesSetup(Enums.TableType pTableType, int pSelectedOptionID, bool pIsActive, int pColumns, string pFirstNameText, string pLastNameText, int pRoomTypeID)
        {
            try
            {
                return SdlUtils.TableSetup.DoDataTablesSetup(pTableType, pSelectedOptionID, pIsActive, pColumns, pFirstNameText, pLastNameText, pRoomTypeID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }

        /// <summary>
        /// Passes the type enum and both flags to SdlUtils.TableSetup.LoadDataTableRoomTypes.
        /// </summary>
        [HttpGet]
        public List<TypeStruct> LoadDataTableRoomTypes(Enums.typeType pType, bool pIncludeDesc, bool pExcludeAllConf)
        {
            try
            {
                return SdlUtils.TableSetup.LoadDataTableRoomTypes(pType, pIncludeDesc, pExcludeAllConf);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }
        #endregion

        #region WebHost.Features.Settings.AutomateCorrespondence.Controller.cs
        /// <summary>
        /// Returns the entries from AutomateCorrespondence.LoadAutomateEntries.
        /// </summary>
        [HttpGet]
        public List<AutomateEntry> LoadAutomateEntries()
        {
            try
            {
                return AutomateCorrespondence.LoadAutomateEntries();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }
        #endregion

        #region WebHost.Features.Debtors.Debtors.Controller.cs
        [HttpGet]
        public List<AllResersTransactionsStruct> GetAllWebReservationTransactions()
        {
            // Read all web reservation transactions that is not fixed.
            try
            {
                // The hard-coded true is the only argument SdhDebtor receives, so the client
                // cannot change it.
                return SdhDebtor.GetAllWebReservationTransactions(true);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }

        /// <summary>
        /// The first argument to SdhDebtor is fixed at false, and the five parameters follow in the
        /// order they arrive.
        /// </summary>
        [HttpGet]
        public List<DebtorReservationsByStatus> GetWebResDebtorsByResStatus(bool pVerifyZeroValueAccom, int pReservationStatusID, int pAccountID, DateTime pStartDate, DateTime pEndDate)
        {
            // Call routine BDC Reservation's debtors by res status
            try { return SdhDebtor.GetWebResDebtorsByResStatus(false, pVerifyZeroValueAccom, pReservationStatusID, pAccountID, pStartDate, pEndDate); }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }
        #endregion

        /// <summary>
        /// Unlike the other actions, failures here are neither logged nor rethrown. Any exception
        /// becomes a false reply and its details are lost, so true only means the SdhTransaction
        /// call completed.
        /// </summary>
        [HttpGet]
        public bool SetBPayRefundIDOnTrans(int pBPayTranID, int pTranID)
        {
            try { SdhTransaction.SetBPayRefundIDOnTrans(pBPayTranID, pTranID); return true; }
            catch (Exception) { return false; }
        }

        #region WEB.Core.AutomateGuestReview.Controller.cs

        /// <summary>
        /// DoAutoCancelReservations has no return value, so true only means the run finished
        /// without an exception.
        /// </summary>
        [HttpGet]
        public bool AutoCancelReservation()
        {
            try
            {
                AutoCancelReservations.DoAutoCancelReservations();
                return true;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }

        /// <summary>
        /// Passes the venue ID to VenueChannels.GetVenueChannels and returns its list.
        /// </summary>
        [HttpGet]
        public List<VenueChannelInfo> GetVenueChannels(int pVenueID)
        {
            try
            {
                return VenueChannels.GetVenueChannels(pVenueID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }

        /// <summary>
        /// Same venue ID pass-through as GetVenueChannels, but it returns the SaveCommsStruct form
        /// of each channel.
        /// </summary>
        [HttpGet]
        public List<SdlVenueChannel.SaveCommsStruct> GetVenueChannelsSaveComms(int pVenueID)
        {
            try
            {
                return VenueChannels.GetVenueChannelsSaveComms(pVenueID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }
        #endregion
        #region WebHost.Features.Settings.BDCVenues.Controller.cs
        /// <summary>
        /// Passes the reservation ID and the pIsAutoCancel flag to
        /// SdhReservation.CancelAutoCancelDate and returns its flag.
        /// </summary>
        [HttpGet]
        public bool CancelAutoCancelDate(int pResID, bool pIsAutoCancel)
        {
            try
            {
                return SdhReservation.CancelAutoCancelDate(pResID, pIsAutoCancel);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }
        #endregion
        #region WEB.Modules.Features.Maintenance.Controller.MenuAccessRights.cs
        /// <summary>
        /// Returns SdlUtils.Devices.MayExecuteApp's answer for the app enum ID, which arrives as a
        /// plain int.
        /// </summary>
        [HttpGet]
        public bool MayExecuteApp(int pAppEnumID)
        {
            try
            {
                return SdlUtils.Devices.MayExecuteApp(pAppEnumID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }
        #endregion
    }
}
