/*
 * Exposes a set of Web API endpoints that pass request data straight to domain classes covering
 * notes, employee groups, user security, activity logging, taxes, rates, invoices, reservations,
 * accounts, channel uploads, G/L codes, search and calendar data. Most actions wrap one call in a
 * try/catch that writes the exception to the service log and then rethrows it, so callers still
 * receive the failure. Actions that return a ResponseStruct or a similar struct copy the domain
 * call's result flag, IDs and out messages into it. No state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Reflection;
using System.Web.Http;

using Newtonsoft.Json.Linq;

using SBase;

using SdlUtils;
using SdlUtils.Enums;
using SdlUtils.Structs;

namespace WEBHOST
{
	public partial class WEBController : ApiController
	{
		#region Messaging API Methods

		/// <summary>
		/// Returns both the save result and the note's ID. The ID is read from pNote after Save
		/// runs, so the caller gets whatever NoteID the note holds at that point, even when Save
		/// returns false.
		/// </summary>
		[HttpPost]
		public ResponseStruct SaveNote1(SdlUtils.SdlNote pNote, int pActiveUserID)
		{
			ResponseStruct _rec = new ResponseStruct() {
				ID = 0,
				Result = false,
				CaptionText = string.Empty,
				MessageText = string.Empty
			};

			try
			{
				_rec.Result = pNote.Save(pActiveUserID);
				_rec.ID = pNote.NoteID;
			}
			catch (Exception _errE)
			{
				// On an exception the prefilled _rec is never returned; the error is logged and
				// the caller gets the exception.
				Utils.WriteLog(_errE, Utils.LogType.ServiceLog);
				throw(_errE);
			}

			return _rec;
		}

		/// <summary>
		/// Replies to a review through SdlContact. The out error text goes into MessageText whether
		/// or not Result is true, so callers should check Result first.
		/// </summary>
		[HttpPost]
		public ResponseStruct ReplyToBDCReview(Survey pSurvey, int pActiveUserID)
		{
			string _errTxt;

			ResponseStruct _rec = new ResponseStruct() {
				ID = 0,
				Result = false,
				CaptionText = string.Empty,
				MessageText = string.Empty
			};

			try
			{
				_rec.Result = SdlContact.ReplyToBDCReview(pSurvey, pActiveUserID, out _errTxt);
				_rec.MessageText = _errTxt;
			}
			catch (Exception _errE)
			{
				Utils.WriteLog(_errE, Utils.LogType.ServiceLog);
				throw(_errE);
			}

			return _rec;
		}

		#endregion

		#region Employee Group API Methods

		/// <summary>
		/// Returns the group's ID on success and -1 on failure, so callers must test for -1 rather
		/// than 0.
		/// </summary>
		[HttpPost]
		public int SaveEmployeeGroup(SdlEmployeeGroup pEmpGroup)
		{
			try
			{
				if(pEmpGroup.Save())
					return pEmpGroup.EmployeeGroupID;
				else
					return -1;
			}
			catch (Exception _errE)
			{
				Utils.WriteLog(_errE, Utils.LogType.ServiceLog);
				throw(_errE);
			}
		}
		#endregion

		#region Users And Security Methods

		/// <summary>
		/// Reads the user ID and flag from named properties of a JSON body instead of bound
		/// parameters.
		/// </summary>
		[HttpPost]
		public bool SetSuperUser(JObject pData, int pActiveUserID)
		{
			try
			{
				if(pData.HasValues == false && pData.Count == 2)
					return false;

				// A missing property gives a null nullable value, which Convert turns into 0 for
				// the user ID and false for the flag. For example, a body without "pSuperUser"
				// clears the flag. A value that can't be cast makes the cast throw, and that
				// exception is logged and rethrown.
				int _userID = Convert.ToInt32((int?)pData["pUserID"]);
				bool _superUser = Convert.ToBoolean((bool?)pData["pSuperUser"]);

				bool _success = SdlUsers.SetSuperUser(_userID, _superUser, pActiveUserID);

				return _success;
			}
			catch (Exception _errE)
			{
				Utils.WriteLog(_errE, Utils.LogType.ServiceLog);
				throw(_errE);
			}
		}

		/// <summary>
		/// Passes the user's complete list of security IDs to SdhUserSecurity in one call.
		/// </summary>
		[HttpPost]
		public bool PutUserSecurityIDValues(int pUserID, List<int> pSecurities)
		{
			try
			{
				return SdhUserSecurity.PutUsersSecurityIDValues(pUserID, pSecurities);
			}
			catch (Exception _errE)
			{
				Utils.WriteLog(_errE, Utils.LogType.ServiceLog);
				throw(_errE);
			}
		}
		#endregion

		#region Activity Log

		/// <summary>
		/// Uses pIsGroup to choose between the single and group activity logs, both fed from the
		/// same four fields of pActivityData.
		/// </summary>
		[HttpPost]
		public bool AddActivity(SdlActivityLog.AddActivityData pActivityData, bool pIsGroup)
		{
			try
			{
				if(pIsGroup == false)
					SdlUtils.SdlActivityLog.AddActivity(pActivityData.Description, pActivityData.Category, 
						pActivityData.Tag, pActivityData.ActiveUserID);
				else
					SdlUtils.SdlActivityLog.AddGroupActivity(pActivityData.Description, pActivityData.Category, 
						pActivityData.Tag, pActivityData.ActiveUserID);

				// True means only that neither log call threw.
				return true;
			}
			catch (Exception e)
			{
				Utils.WriteLog(e, Utils.LogType.ServiceLog);
				throw(e);
			}
		}
		#endregion

		#region Taxes Settings

		/// <summary>
		/// The pSaveForGroup flag is passed through unchanged to SdhTaxes.
		/// </summary>
		[HttpPost]
		public bool SaveQuoteTaxes(int pQuoteID, int pProdID, List<int> taxIDs, bool pSaveForGroup)
		{
			try
			{
				return SdhTaxes.SaveQuoteTaxes(pQuoteID, pProdID, taxIDs, pSaveForGroup);
			}
			catch (Exception _errE)
			{
				Utils.WriteLog(_errE, Utils.LogType.ServiceLog);
				throw(_errE);
			}
		}

		/// <summary>
		/// Stores the tax IDs for one reservation. pIsGroup is passed through to SdhTaxes.
		/// </summary>
		[HttpPost]
		public bool SaveReservationTaxes(int pResID, List<int> pTaxIDs, bool pIsGroup)
		{
			try
			{
				return SdhTaxes.SaveReservationTaxes(pResID, pTaxIDs, pIsGroup);
			}
			catch (Exception _errE)
			{
				Utils.WriteLog(_errE, Utils.LogType.ServiceLog);
				throw(_errE);
			}
		}

		/// <summary>
		/// Stores tax IDs against a product type rather than a single quote or reservation.
		/// </summary>
		[HttpPost]
		public bool PutTaxes(int pProductTypeID, List<int> pTaxIDs)
		{
			try
			{
				return SdhTaxes.PutTaxes(pProductTypeID, pTaxIDs);
			}
			catch (Exception _errE)
			{
				Utils.WriteLog(_errE, Utils.LogType.ServiceLog);
				throw(_errE);
			}
		}
		#endregion

		#region Accom Rates

		#region Rates Override

		/// <summary>
		/// Builds an OverrideRates generator from the posted info, then runs Generate. The bool it
		/// returns is the action's result.
		/// </summary>
		[HttpPost]
		public bool OverrideRates(OverrideRates.GenerateInfo pGenerateInfo)
		{
			try
			{
				OverrideRates _overrideRates = new OverrideRates(pGenerateInfo);

				return _overrideRates.Generate();
			}
			catch (Exception _errE)
			{
				Utils.WriteLog(_errE, Utils.LogType.ServiceLog);
				throw(_errE);
			}
		}

		#endregion

		#region Split accom



		/// <summary>
		/// Returns the ResponseStruct built by SplitReservation.Split unchanged. pApplyTargetRate
		/// and pUseLongStay are passed through.
		/// </summary>
		[HttpPost]
		public ResponseStruct SplitReservation(List<SplitReservation.ResSplitRoomItem> pSelectedRooms, 
			int pReservationID, bool pApplyTargetRate, bool pUseLongStay, 
			int pActiveUserID, string pActiveTerminalNo)
		{
			try
			{
				return SdlUtils.SplitReservation.Split(pSelectedRooms, pReservationID, pApplyTargetRate, 
					pUseLongStay, pActiveUserID, pActiveTerminalNo);
			}
			catch (Exception _errE)
			{
				Utils.WriteLog(_errE, Utils.LogType.ServiceLog);
				throw(_errE);
			}
		} 
		#endregion
		
		/// <summary>
		/// Saves levies for a rate name. An activity entry with tag -1 is written only when the
		/// save reports success.
		/// </summary>
		[HttpPost]
		public bool PutLevies(List<RateLevyInfo> pLevyInfos, int pRateNameID, int pActiveUserID)
		{
			try
			{
				bool _success = SdhLevies.PutLevies(pRateNameID, pLevyInfos);
				if(_success)
					SdlActivityLog.AddActivity("User updated levies settings", 
						ActivityCategory.RateLevies, -1, pActiveUserID);
				return _success;
			}
			catch (Exception _errE)
			{
				Utils.WriteLog(_errE, Utils.LogType.ServiceLog);
				throw(_errE);
			}
		}

		/// <summary>
		/// SetPrivateVarsForSave takes pMonthRates by ref and runs before Save, so Save works on
		/// whatever instance and fields it leaves.
		/// </summary>
		[HttpPost]
		public bool SaveMonthRate(SdhMonthRates pMonthRates, bool pIsAccom, int pProductID, int pActiveUserID)
		{
			try
			{
				SdhMonthRates.SetPrivateVarsForSave(ref pMonthRates);

				bool _success = pMonthRates.Save(pIsAccom, pProductID, true);
				
				return _success;
			}
			catch (Exception _errE)
			{
				Utils.WriteLog(_errE, Utils.LogType.ServiceLog);
				throw(_errE);
			}
		}

		/// <summary>
		/// Returns the rate name's own Save result.
		/// </summary>
		[HttpPost]
		public bool SaveRateName(SdhRateName pRateName)
		{
			try
			{
				return pRateName.Save();
			}
			catch (Exception _errE)
			{
				Utils.WriteLog(_errE, Utils.LogType.ServiceLog);
				throw(_errE);
			}
		}

		/// <summary>
		/// Returns nothing, so a failed save reaches the caller only as an exception.
		/// </summary>
		[HttpPost]
		public void SaveAccountRatesList(List<SdhAccountRates.AccountRateVals> pAccountRates, int pRateNameID, int pActiveUserID)
		{
			try
			{
				SdhAccountRates.SaveAccountRatesList(pAccountRates, pRateNameID, pActiveUserID);
			}
			catch (Exception _errE)
			{
				Utils.WriteLog(_errE, Utils.LogType.ServiceLog);
				throw(_errE);
			}
		}

		#region Room Rates Wizard

		/// <summary>
		/// Returns the product list that SdhProducts builds from the posted filter struct.
		/// </summary>
		[HttpPost]
		public List<ProductInfo> GetProductsForProductSelect(ProductSelectParamStruct pData)
		{
			try
			{
				return SdhProducts.GetProductsForProductSelect(pData);
			}
			catch (Exception _errE)
			{
				Utils.WriteLog(_errE, Utils.LogType.ServiceLog);
				throw(_errE);
			}
		}

		/// <summary>
		/// The wizard object saves itself and builds the ResponseStruct it returns.
		/// </summary>
		[HttpPost]
		public ResponseStruct SaveRoomRateWizardData(RoomRateWizard pRateData, int pActiveUserID)
		{
			try
			{
				return pRateData.Save(pActiveUserID);
			}
			catch (Exception _errE)
			{
				Utils.WriteLog(_errE, Utils.LogType.ServiceLog);
				throw(_errE);
			}
		}

		/// <summary>
		/// Calls AddNewPeriod on pRateData and also passes pRateData as its first argument,
		/// together with the rate name and the accommodation flag.
		/// </summary>
		[HttpPost]
		public ResponseStruct AddRoomRatePeriod(RoomRateWizard pRateData, int pRateNameID, bool pIsAccom, int pActiveUserID)
		{
			try
			{
				return pRateData.AddNewPeriod(pRateData, pActiveUserID, pRateNameID, pIsAccom);
			}
			catch (Exception _errE)
			{
				Utils.WriteLog(_errE, Utils.LogType.ServiceLog);
				throw(_errE);
			}
		}

		#endregion
		#endregion
		#region Billing

		/// <summary>
		/// Loads the invoice by ID, replaces only IssueDate, and writes it back. Activity is logged
		/// against the invoice ID only when UpdateInvoice returns true.
		/// </summary>
		[HttpPost]
		public bool UpdateInvoiceDate(SdlUtils.Structs.UpdateInvoiceDateStruct pData, int pActiveUserID)
		{
			try
			{
				SdhInvoice _invoice = new SdhInvoice(pData.InvoiceID);
				_invoice.IssueDate = pData.NewIssueDate;
				if(_invoice.UpdateInvoice())
				{
					SdlActivityLog.AddActivity("User updated invoice date", ActivityCategory.Invoicing, 
						_invoice.InvoiceID, pActiveUserID);
					return true;
				}
				return false;
			}
			catch (Exception _errE)
			{
				Utils.WriteLog(_errE, Utils.LogType.ServiceLog);
				throw(_errE);
			}
		}

		/// <summary>
		/// Wraps the invoice and any save error message in one response.
		/// </summary>
		[HttpPost]
		public InvoiceSaveResponseStruct SaveInvoice(SdhInvoice pInvoice, int pActiveUserID)
		{
			InvoiceSaveResponseStruct _response = new InvoiceSaveResponseStruct();
			string _errMsg = string.Empty;

			try
			{
				// When transaction IDs are posted, the Transactions list is rebuilt from them
				// before saving. When TransIDs is null, whatever Transactions arrived in the body
				// is kept.
				if(pInvoice.TransIDs != null)
					pInvoice.Transactions = SdhInvoice.GetTransactionList(pInvoice.TransIDs);

				// The invoice is attached before the save, so it is returned even when SaveInvoice
				// fails.
				_response.Invoice = pInvoice;

				if(pInvoice.SaveInvoice(pActiveUserID, out _errMsg) == true)
				{
					_response.Invoice = pInvoice;
				}
				
				// The error message is copied on success and on failure. On success it stays empty
				// unless SaveInvoice sets it.
				_response.ErrorMessage = _errMsg;
			}
			catch (Exception _errE)
			{
				Utils.WriteLog(_errE, Utils.LogType.ServiceLog);
				throw(_errE);
			}

			return _response;
		}

		#endregion

		#region ResRates

		/// <summary>
		/// Forwards the posted day rates for one reservation and returns SdhReservation's response
		/// unchanged.
		/// </summary>
		[HttpPost]
		public ResponseStruct DoResDayRates(int pReservationID, List<SdlUtils.ReservationRates> pDayRates, string pActiveTerminalNo, int pActiveUserID)
		{
			try
			{
				return SdhReservation.DoResDayRates(pReservationID, pDayRates, pActiveTerminalNo, pActiveUserID);
			}
			catch (Exception _errE)
			{
				Utils.WriteLog(_errE, Utils.LogType.ServiceLog);
				throw(_errE);
			}
		} 

		#endregion

		#region Accommodation
		/// <summary>
		/// Saves rooming list data through SdhGroupReservation and returns its message struct.
		/// </summary>
		[HttpPost]
		public MessagesResponseStruct SaveRoomingListData(SdlUtils.Structs.RoomingListSaveData pRoomingListData)
		{
			try
			{
				return SdhGroupReservation.SaveRoomingListData(pRoomingListData);
			}
			catch (Exception _errE)
			{
				Utils.WriteLog(_errE, Utils.LogType.ServiceLog);
				throw(_errE);
			}
		}

		/// <summary>
		/// The response ID is taken from the reservation before the move. Its messages start as
		/// empty strings, because the out values have not been filled yet.
		/// </summary>
		[HttpPost]
		public ResponseStruct MoveReservationTo(SdhReservation pMoveRes, int pProductID, 
			bool pDoRate, bool pApplyTargetRate, int pActiveUserID)
		{
			string _errMsg = string.Empty;
			string _captionMsg = string.Empty;

			ResponseStruct _response = new ResponseStruct() { 
				ID = pMoveRes.ReservationID, 
				Result = false, 
				MessageText = _errMsg, 
				CaptionText = _captionMsg
			};

			try
			{
				// pMoveRes is passed by ref, so the move may replace the reservation object.
				_response.Result = SdlUtils.SdhReservation.MoveReservationTo(
					ref pMoveRes, pProductID, pDoRate, out _errMsg, out _captionMsg, 
					pApplyTargetRate, pActiveUserID);

				// The out caption and error are resource keys, turned into display text through
				// SdlResources before they are returned.
				_response.CaptionText = SdlResources.GetStringValue(_captionMsg);
				_response.MessageText = SdlResources.GetStringValue(_errMsg);
			}
			catch (Exception _errE)
			{
				Utils.WriteLog(_errE, Utils.LogType.ServiceLog);
				throw(_errE);
			}

			return _response;
		}

		/// <summary>
		/// Forwards the group details to SdhGroupReservation, which applies them to the members of
		/// the group reservation.
		/// </summary>
		[HttpPost]
		public bool SaveGroupDetailsToMembers(int pGroupResID, int pActiveUserID, GroupDetailsSaveData pGroupDetails)
		{

			try
			{
				return SdhGroupReservation.SaveGroupDetailsToMembers(pGroupResID, pActiveUserID, pGroupDetails);
			}
			catch (Exception _errE)
			{
				Utils.WriteLog(_errE, Utils.LogType.ServiceLog);
				throw(_errE);
			}

		}

		/// <summary>
		/// Reports whether SdhTransaction finds group accommodation charges for the reservation.
		/// </summary>
		[HttpPost]
		public bool GroupAccommodationChargesExist(SdhReservation pRes)
		{
			try
			{
				return SdhTransaction.GroupAccomChargeExist(pRes);
			}
			catch (Exception _errE)
			{
				Utils.WriteLog(_errE, Utils.LogType.ServiceLog);
				throw(_errE);
			}
		}

		#region referral

		/// <summary>
		/// Returns the same referral object after Save, so any fields Save sets go back to the
		/// caller. Save's return value is not used.
		/// </summary>
		[HttpPost]
		public SdlReferal SaveReferal(SdlReferal pReferal)
		{
			try
			{
				pReferal.Save();
				
				return pReferal;
			}
			catch (Exception _errE)
			{
				Utils.WriteLog(_errE, Utils.LogType.ServiceLog);
				throw(_errE);
			}
		}
		#endregion

		#region reservation type

		/// <summary>
		/// Returns the reservation type after Save, in the same way as SaveReferal.
		/// </summary>
		[HttpPost]
		public SdlReservationType SaveReservationType(SdlReservationType pResType)
		{
			try
			{
				pResType.Save();
				
				return pResType;
			}
			catch (Exception _errE)
			{
				Utils.WriteLog(_errE, Utils.LogType.ServiceLog);
				throw(_errE);
			}
		}
		#endregion
		#endregion

		#region Front Desk Frame API Methods
		#region Automatic Transaction/Trans Generation

		/// <summary>
		/// Returns the AutomateTransConsts value produced by SdlVenueInfo for the reservation and
		/// venue.
		/// </summary>
		[HttpPost]
		public AutomateTransConsts AutomateVenueTransactions(SdhReservation pRes, int pVenueID)
		{
			try
			{
				return SdlVenueInfo.AutomateTransactions(pRes, pVenueID);
			}
			catch (Exception _errE)
			{
				Utils.WriteLog(_errE, Utils.LogType.ServiceLog);
				throw(_errE);
			}
		}

		[HttpPost]
		public List<SdhTransaction> ChargeReservation2(SdhReservation pRes, 
			bool pDoSave, int pActiveUserID, string pActiveTerminalID, bool pNoLongStay)
		{
			try
			{
				if(string.IsNullOrEmpty(pActiveTerminalID))
				{
					SdhTransactionGenerate _transGenTerminalComputer = new SdhTransactionGenerate();
				}

				// A new generator is created for each call with the terminal ID. The rate name is
				// taken from pRes.RateNameID rather than from a parameter.
				return new SdhTransactionGenerate(pActiveTerminalID).ChargeReservation(pRes, 
					pDoSave, pRes.RateNameID, pActiveUserID, true, pNoLongStay);
			}
			catch (Exception _errE)
			{
				Utils.WriteLog(_errE, Utils.LogType.ServiceLog);
				throw(_errE);
			}
		}		

		#endregion

		#region transactions
		/// <summary>
		/// Checks the reservation's transaction dates against pOriginalArrivalDate and returns the
		/// result flag with the messages list.
		/// </summary>
		[HttpPost]
		public MessagesResponseStruct CheckTransactionDates(SdhReservation pReservation, 
			int pActiveUserID, DateTime pOriginalArrivalDate)
		{
			List<string> _messages = new List<string>();
			bool _result;

			MessagesResponseStruct _msgsStruct;

			try
			{
				// The out parameter replaces the list created above, so Messages holds whatever
				// CheckTransactionDates produced.
				_result = SdhTransaction.CheckTransactionDates(pReservation, out _messages, 
					pActiveUserID, pOriginalArrivalDate);

				_msgsStruct = new MessagesResponseStruct() {
					Result = _result, 
					Messages = _messages
				};
			}
			catch (Exception _errE)
			{
				Utils.WriteLog(_errE, Utils.LogType.ServiceLog);
				throw(_errE);
			}

			return _msgsStruct;
		}

		/// <summary>
		/// Reverses accommodation charges for the reservation and records pReason with the request.
		/// </summary>
		[HttpPost]
		public bool ReverseAccommodation(SdhReservation pReservation, string pReason, int pActiveUserID)
		{
			try
			{
				return SdhTransaction.ReverseAccom(pReservation, pReason, pActiveUserID);
			}
			catch (Exception _errE)
			{
				Utils.WriteLog(_errE, Utils.LogType.ServiceLog);
				throw(_errE);
			}
		}

		#endregion

		#region Reservations



		/// <summary>
		/// pReservation goes by ref, and the possibly updated reservation is returned together with
		/// the result and a translated error text.
		/// </summary>
		[HttpPost]
		public ChangeResStatusResponse ChangeReservationStatus(SdhReservation pReservation, 
			int pChangeToStatus, bool pCheckGroup, bool pActiveUserMayCheckout, 
			bool pEntireGroup, StatusChangeAllowed pAllowedStatus, int pActiveUserID)
		{
			string _errMsg = string.Empty;
			bool _result = false;
			string[] _errMsgs;

			try
			{
				_result = SdhReservation.ChangeReservationStatus(ref pReservation, pChangeToStatus, pCheckGroup, 
					pActiveUserMayCheckout, out _errMsg, 
					pEntireGroup, pAllowedStatus, pActiveUserID);

				// Translation happens only when the change failed and a message exists. A message
				// set on success is returned raw.
				if(!_result && _errMsg != "")
				{
					// The error is a comma-separated list. Each piece starting with "str" is
					// looked up as a resource key, and any other piece is appended as is, with no
					// separator between pieces.
					_errMsgs = _errMsg.Split(',');
					_errMsg = "";
					foreach (string _res in _errMsgs)
					{
						// The one separator case: for
						// "strErrNoCheckOutBalOuts,strReqCorrectAuthority", ". " goes between the
						// two translated texts. Because the first test fails unless _res matches,
						// a single-piece list never reaches index 1.
						if(_res == "strReqCorrectAuthority" && _errMsgs[0] == "strErrNoCheckOutBalOuts" && _errMsgs[1] == "strReqCorrectAuthority")
							_errMsg += ". ";

						if(_res.StartsWith("str")) _errMsg += SBase.SdlResources.getValue(_res);
						else _errMsg += _res;
					}
				}

				var _changeResStatusResponse = new ChangeResStatusResponse()
				{
					Reservation = pReservation,
					Result = _result,
					ErrMessage = _errMsg
				};

				return _changeResStatusResponse;
			}
			catch (Exception _errE)
			{
				Utils.WriteLog(_errE, Utils.LogType.ServiceLog);
				throw(_errE);
			}
		}

		/// <summary>
		/// Reports what SdhReservation.ReservationHasInHouseTables returns for the reservation.
		/// </summary>
		[HttpPost]
		public bool ReservationHasInHouseTables(SdhReservation pReservation)
		{
			try
			{
				return SdhReservation.ReservationHasInHouseTables(pReservation);
			}
			catch (Exception _errE)
			{
				Utils.WriteLog(_errE, Utils.LogType.ServiceLog);
				throw(_errE);
			}
		}
		#endregion

		#region account(s)

		/// <summary>
		/// Returns an anonymous object holding the account ID, or -1 when Save fails, together with
		/// whatever error object Save produced.
		/// </summary>
		[HttpPost]
		public object SaveAccount(SdlAccount pAccount, int pActiveUserID)
		{
			try
			{
				object _errMsg;

				if(pAccount.Save(pActiveUserID, out _errMsg))
					return new { AccountID = pAccount.accountID, Errors = _errMsg };
				else
					return new { AccountID = -1, Errors = _errMsg };
			}
			catch (Exception _errE)
			{
				Utils.WriteLog(_errE, Utils.LogType.ServiceLog);
				throw(_errE);
			}
		}

		#region transfer transactions

		/// <summary>
		/// True means only that the transfer call did not throw. The transfer returns no result of
		/// its own.
		/// </summary>
		[HttpPost]
		public bool TransferAccountTransactions(TransferAccTransStruct pTransferData)
		{
			try
			{
				SdhTransaction.TransferAccountTransactions(pTransferData.ResID, 
					pTransferData.OldAccountID, pTransferData.NewAccountID, 
					pTransferData.ActiveUserID);

				return true;
			}
			catch (Exception _errE)
			{
				Utils.WriteLog(_errE, Utils.LogType.ServiceLog);
				throw(_errE);
			}
		}

		/// <summary>
		/// Receives the reservation first but passes the old and new account IDs first to
		/// ChangeTransResponsable. Keep that order when editing.
		/// </summary>
		public bool ChangeTransactionResposible(SdhReservation pRes, int pOldAccountID, 
			int pNewAccountID, int pActiveUserID)
		{
			try
			{
				return SdhTransaction.ChangeTransResponsable(pOldAccountID, pNewAccountID, 
					pRes, pActiveUserID);
			}
			catch (Exception _errE)
			{
				Utils.WriteLog(_errE, Utils.LogType.ServiceLog);
				throw(_errE);
			}
		}
		#endregion
		#endregion		
		#endregion

		#region Channel Manager API Methods

		/// <summary>
		/// ID is always -1. Result and MessageText come from the upload call and its out error
		/// details.
		/// </summary>
		[HttpPost]
		public ResponseStruct UploadOpportunity(ChannelManagement.Classes.BDCOpportunity pBDCOpportunity)
		{
			try
			{
				string _errorDetails;
				bool _success = ChannelManagement.Channels.BookingsCom.UploadOpportunity(pBDCOpportunity, out _errorDetails);
                ResponseStruct _response = new ResponseStruct()
                {
                    ID = -1,
                    Result = _success,
                    MessageText = _errorDetails,
                    CaptionText = string.Empty
                };
                return _response;
			}
			catch (Exception _errE)
			{
				Utils.WriteLog(_errE, Utils.LogType.ServiceLog);
				throw(_errE);
			}
		}
		#endregion

		#region Accounting Methods

		/// <summary>
		/// Passes the accounting type and export ID to SdlAccountingExports and returns its JSON
		/// unchanged.
		/// </summary>
		[HttpPost]
		public JObject GetAccountingData1(int pAccountingType, int pExportID)
		{
			try
			{
				return SdlAccountingExports.GetAccountingData(pAccountingType, pExportID);
			}
			catch(Exception e)
			{
				Utils.WriteLog(e, Utils.LogType.ServiceLog);
				throw(e);
			}
		}
		#endregion
		
		#region Task API

		/// <summary>
		/// Unlike SaveNote1, returns only the save flag and not the note ID.
		/// </summary>
		[HttpPost]
		public bool SaveNote(SdlUtils.SdlNote pNote, int pActiveUserID)
		{
			try
			{
				return pNote.Save(pActiveUserID);
			}
			catch (Exception _errE)
			{
				Utils.WriteLog(_errE, Utils.LogType.ServiceLog);
				throw(_errE);
			}
		}
		#endregion

		#region Rate API methods

		/// <summary>
		/// Returns rate values for one month and year, limited to the given rate name IDs.
		/// </summary>
		[HttpPost]
		public List<SdhMonthRates.APIRateValues> GetRates(int pMonth, int pYear, List<int> pRateNameIDs)
		{
			try
			{
				return SdhMonthRates.GetAPIRateValues(pMonth, pYear, pRateNameIDs);
			}
			catch (Exception _errE)
			{
				Utils.WriteLog(_errE, Utils.LogType.ServiceLog);
				throw(_errE);
			}
		}

		/// <summary>
		/// Returns SaveAPIRates' result for the posted rates and channel.
		/// </summary>
		[HttpPost]
		public bool SaveRates(List<SdhMonthRates.APIRateValues> pRates, int pChannelID)
		{
			try
			{
				if(SdhMonthRates.SaveAPIRates(pRates, pChannelID)) 
					return true;
				else
					return false;
			}
			catch (Exception _errE)
			{
				Utils.WriteLog(_errE, Utils.LogType.ServiceLog);
				throw(_errE);
			}
		}
		
		#endregion

		#region G/L

		/// <summary>
		/// Passes the posted file to the G/L code importer and returns the codes it builds.
		/// </summary>
		[HttpPost]
		public SdlGLCodesWeb ImportGLCodes(SdlUtils.SdlAttachment.PostedFile pFile)
		{
			try
			{
				return TorteBex.Database_Imports.ImportDatabaseActivities.ImportGLCodes(pFile);
			}
			catch (Exception e)
			{
				Utils.WriteLog(e, Utils.LogType.ServiceLog);
				throw(e);
			}
		}

		/// <summary>
		/// Returns the spreadsheet as raw bytes produced by ExportGLCodes.GetBytes.
		/// </summary>
		[HttpPost]
		public byte[] ExportGLCodesToExcel(SdlUtils.SdlGLCodesWeb pData)
		{
			try
			{
				return new TorteBex.Other.ExportGLCodes(pData).GetBytes();
			}
			catch (Exception e)
			{
				Utils.WriteLog(e, Utils.LogType.ServiceLog);
				throw(e);
			}

		}
		#endregion		
		#region Cache

		/// <summary>
		/// Returns the void reason names from SdlVenueInfo.LoadAllVoidReasons.
		/// </summary>
		[HttpGet]
		public List<String> LoadAllPOSVoidReasonsNames()
		{
			try
			{
				return SdlVenueInfo.LoadAllVoidReasons();
			}
			catch (Exception e)
			{
				Utils.WriteLog(e, Utils.LogType.ServiceLog);
				throw(e);
			}
		}
		#endregion

		#region Channel Manager

		[HttpGet]
		public ResponseStruct UploadRoomRoomTypes(int pVenueID, int pActiveUserID)
		{
			try
			{
				// Builds the room and room type upload data first, then sends it through a Rooms
				// object for the venue.
				var _upload = ChannelManagement.Venue.GetUploadRoomRoomTypes();
				var _venue = new ChannelManagement.Rooms(pVenueID, -1, -1);
				
				return _venue.UploadRoomsToChannel(_upload, pActiveUserID, false);
			}
			catch (Exception e)
			{
				Utils.WriteLog(e, Utils.LogType.ServiceLog);
				throw(e);
			}
		}
		#endregion

		#region Stock

		/// <summary>
		/// Only ApplicationException is caught and logged here. Any other exception type reaches
		/// the caller without a service log entry.
		/// </summary>
		[HttpPost]
		public bool SaveStockTransferInfo(StockTransferInfo pTransferInfo)
		{
			try
			{
				return SdlUtils.GoodsOnHand.SaveStockTransferInfo(pTransferInfo);
			}
			catch (ApplicationException ex)
			{
				Utils.WriteLog(ex, Utils.LogType.ServiceLog);
				throw(ex);
			}
		}
		#endregion

		#region Reports API
		
		[HttpPost]
		public bool SaveFavouriteReports(List<ReportStruct> pFavouriteReports, int pUserID)
		{
			try
			{
				// The posted list replaces the user's favourites on the new object before SaveAll
				// writes them.
				SdlReportFavorites _reportFavs = new SdlReportFavorites(pUserID)
				{ 
					ReportFavorites = pFavouriteReports
				};

				return _reportFavs.SaveAll(pUserID);
			}
			catch (Exception _errE)
			{
				Utils.WriteLog(_errE, Utils.LogType.ServiceLog);
				throw(_errE);
			}
		}
		#endregion
		
		#region Search
		/// <summary>
		/// Returns null when there is no key and neither ID is positive. For example, pKey "" with
		/// pContactID 7 still searches.
		/// </summary>
		[HttpGet]
		public object GeneralSearch(int pType, string pKey, int pContactID, int pAccountID)
		{
			try
			{

				if(string.IsNullOrEmpty(pKey) && pContactID <= 0 && pAccountID <= 0) return null;

				// Every switch branch overwrites this initial object.
				object _searchResult = new object();

				GeneralSearch _search = new GeneralSearch(pKey, pContactID, pAccountID);

				// pType selects the search: 1 invoice, 2 person, 3 company, 4 reservation, 5
				// master reservation. Any other value returns null.
				switch (pType)
				{
					case 1:	// Invoice
						_searchResult = _search.Invoice();
						break;
					case 2: // Person
						_searchResult = _search.Person();
						break;
					case 3: // Company
						_searchResult = _search.Company();
						break;
					case 4: // Reservation
						_searchResult = _search.Reservation();
						break;
					case 5: // Master Reservation
						_searchResult = _search.MasterReservation();
						break;
					default:
						_searchResult = null;
						break;
				}
				return _searchResult;
			}
			catch (Exception _errE)
			{
				Utils.WriteLog(_errE, Utils.LogType.ServiceLog);
				throw(_errE);
			}

		}
		#endregion

		#region Users and Security Module

		/// <summary>
		/// Returns the cached user list as SdlCache supplies it.
		/// </summary>
		[HttpGet]
		public List<SdlUser> LoadAllUsers()
		{
			try
			{
				return SdlCache.Users;
			}
			catch(Exception e)
			{
				Utils.WriteLog(e, Utils.LogType.ServiceLog);
				throw(e);
			}
		}

		/// <summary>
		/// Filters the cached users by IsActive into a new list. The two LoadAllUsers overloads are
		/// told apart by whether pIsActive is supplied.
		/// </summary>
		[HttpGet]
		public List<SdlUser> LoadAllUsers(bool pIsActive)
		{
			try
			{
				return SdlCache.Users.Where(user => user.IsActive == pIsActive).ToList();
			}
			catch(Exception e)
			{
				Utils.WriteLog(e, Utils.LogType.ServiceLog);
				throw(e);
			}
		}

		/// <summary>
		/// Returns the cached accounts as SdlCache supplies them.
		/// </summary>
		[HttpGet]
		public List<AccountsStruct> LoadAllAccounts()
		{
			try
			{
				return SdlCache.Accounts;
			}
			catch(Exception e)
			{
				Utils.WriteLog(e, Utils.LogType.ServiceLog);
				throw(e);
			}
		}

		/// <summary>
		/// Returns an empty SdlUser instead of null when no cached user has the ID, so callers must
		/// check the returned user's fields.
		/// </summary>
		[HttpGet]
		public SdlUser LoadUser(int pUserID)
		{
			try
			{
				var _user = SdlCache.Users.FirstOrDefault(U => U.UserID == pUserID);
				return _user == null ? new SdlUser() : _user;
			}
			catch(Exception e)
			{
				Utils.WriteLog(e, Utils.LogType.ServiceLog);
				throw(e);
			}
		}
		#endregion

		#region Calendar

		/// <summary>
		/// Passes through CalendarClass.LoadAllRooms.
		/// </summary>
		[HttpGet]
		public List<CalendarClass.CalendarRoom> LoadAllCalendarRooms()
		{
			try
			{
				return CalendarClass.LoadAllRooms();
			}
			catch(Exception e)
			{
				Utils.WriteLog(e, Utils.LogType.ServiceLog);
				throw(e);
			}
		}

		/// <summary>
		/// Passes through CalendarClass.LoadAllRoomTypes.
		/// </summary>
		[HttpGet]
		public List<TypeStruct> LoadAllCalendarRoomTypes()
		{
			try
			{
				return CalendarClass.LoadAllRoomTypes();
			}
			catch(Exception e)
			{
				Utils.WriteLog(e, Utils.LogType.ServiceLog);
				throw(e);
			}
		}

		/// <summary>
		/// Reads the extra products for one custom rate from SdlCache.
		/// </summary>
		[HttpGet]
		public List<CustomRateExtraProductDisplay> GetExtraCustomRateProducts(int pCustomRateID)
		{
			try
			{
				return SdlCache.GetExtraCustomRateProducts(pCustomRateID);
			}
			catch(Exception e)
			{
				Utils.WriteLog(e, Utils.LogType.ServiceLog);
				throw(e);
			}
		}

		/// <summary>
		/// Passes the date range to CalendarClass.LoadAllAllocations.
		/// </summary>
		[HttpGet]
		public List<Allocation> LoadAllCalendarAllocations(DateTime pStartDate, DateTime pEndDate)
		{
			try
			{
				return CalendarClass.LoadAllAllocations(pStartDate, pEndDate);
			}
			catch(Exception e)
			{
				Utils.WriteLog(e, Utils.LogType.ServiceLog);
				throw(e);
			}
		}

		/// <summary>
		/// Passes the date range to CalendarClass.LoadAllWaitlists.
		/// </summary>
		[HttpGet]
		public List<CalendarClass.CalendarWaitlist> LoadAllCalendarWaitlists(DateTime pStartDate, DateTime pEndDate)
		{
			try
			{
				return CalendarClass.LoadAllWaitlists(pStartDate, pEndDate);
			}
			catch(Exception e)
			{
				Utils.WriteLog(e, Utils.LogType.ServiceLog);
				throw(e);
			}
		}

		/// <summary>
		/// Passes through CalendarClass.GetRoomStatuses.
		/// </summary>
		[HttpGet]
		public List<CalendarClass.CalendarRoomStatus> GetCalendarRoomStatuses()
		{
			try
			{
				return CalendarClass.GetRoomStatuses();
			}
			catch(Exception e)
			{
				Utils.WriteLog(e, Utils.LogType.ServiceLog);
				throw(e);
			}
		}
		
		#endregion
	}
}
