/*
 * Exposes a set of HTTP POST actions on the partial Web API controller WEBController, covering
 * reservation wizard saves, transactions, quotes, commissions, cancellations, stock, reports,
 * accounting exports, rates, guest online accounts and user checks. Nearly every action binds its
 * request, forwards the values unchanged to one method in SdlUtils, TorteBex or ChannelManagement,
 * and returns that method's result. Some actions first turn ref or out results into a
 * ResponseStruct or an anonymous object. Report and export actions build a report or export object
 * and then ask it for viewer data or bytes. Any caught exception is written to the DEBUG log and
 * thrown again, so the client still sees the failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using Newtonsoft.Json.Linq;

namespace WEBHOST
{
    public partial class WEBController : ApiController
  {
    /// <summary>
    /// Passes the edited transaction list and its reservation, rate, terminal,
    /// commission-recalculation and quote context to SdhTransaction.SaveEditedTransactions in the
    /// same order, and returns its success flag.
    /// </summary>
    [HttpPost]
    public bool SaveEditedTransactions(List<SdlUtils.SdhTransaction> pTrans, int pResID, int pRateNameID, string pTerminalNo,
                                       bool pCommissionRecalc, int pQuoteID, int pQuoteOtherAccID, int pActiveUserID)
    {
      try
      {
        return SdlUtils.SdhTransaction.SaveEditedTransactions(pTrans, pResID, pRateNameID, pTerminalNo, pCommissionRecalc, pQuoteID,
                                                              pQuoteOtherAccID, pActiveUserID);
      }
      catch (Exception ex)
      {
        SBase.Utils.WriteLog(ex, SBase.Utils.LogType.DEBUG);
        // Rethrowing after logging keeps the failure visible to the caller instead of turning it
        // into a false result.
        throw ex;
      }
    }

    /// <summary>
    /// Builds levy transactions for a new accommodation amount and returns both the generated
    /// transactions and the amount as it stands after generation.
    /// </summary>
    [HttpPost]
    public object GenerateLevyTransaction1(decimal pNewAccomAmount, int pQty, int pResID, int pProductID, DateTime pEffectiveDate,
                                           List<SdlUtils.Structs.RateLevyInfo> pLevies, string pTerminalID)
    {
      try
      {
        // The amount is passed by ref, so GenerateLevyTran can change it. The trailing null and -1
        // are fixed for every call made through this action.
        var Trans = SdlUtils.SdhTransactionGenerate.GenerateLevyTran(ref pNewAccomAmount, pQty, pResID, pProductID,
                                                                     pEffectiveDate, pLevies, pTerminalID, null, -1);
        // The anonymous object serializes with the property names pNewAccomAmount and Trans.
        // Clients must read those exact names, and pNewAccomAmount holds the value after the ref
        // call, not the posted one.
        return new {pNewAccomAmount = pNewAccomAmount, Trans = Trans};
      }
      catch (Exception ex)
      {
        SBase.Utils.WriteLog(ex, SBase.Utils.LogType.DEBUG);
        throw ex;
      }
    }

    /// <summary>
    /// Calls InsertQuote on the posted transaction itself, so the transaction's own fields plus the
    /// date, account, reservation and user supply everything the insert uses.
    /// </summary>
    [HttpPost]
    public bool InsertTransactionToQuote(SdlUtils.SdhTransaction pTran, DateTime pDateCreated, int pAccountID, int pResID,
      int pActiveUserID)
    {
      try
      {
        return pTran.InsertQuote(pDateCreated, pAccountID, pResID, pActiveUserID);
      }
      catch (Exception ex)
      {
        SBase.Utils.WriteLog(ex, SBase.Utils.LogType.DEBUG);
        throw ex;
      }
    }

    /// <summary>
    /// Deletes quote transactions by the posted list of IDs through SdhQuote.DeleteTransaction and
    /// returns its flag.
    /// </summary>
    [HttpPost]
    public bool DeleteQuoteTransaction(List<int> IDs)
    {
      try
      {
        return SdlUtils.SdhQuote.DeleteTransaction(IDs);
      }
      catch (Exception ex)
      {
        SBase.Utils.WriteLog(ex, SBase.Utils.LogType.DEBUG);
        throw ex;
      }
    }

    /// <summary>
    /// Returns the decimal from SdhCommission.SetCommissionValues for the given quote and posted
    /// reservation.
    /// </summary>
    [HttpPost]
    public decimal SetCommissionValues(int pQuoteID, SdlUtils.SdhReservation pRes)
    {
      try
      {
        return SdlUtils.SdhCommission.SetCommissionValues(pQuoteID, pRes);
      }
      catch (Exception ex)
      {
        SBase.Utils.WriteLog(ex, SBase.Utils.LogType.DEBUG);
        throw ex;
      }
    }

    /// <summary>
    /// Returns the commission tax amount that SdhCommission computes for the posted amount in the
    /// context of the posted reservation.
    /// </summary>
    [HttpPost]
    public decimal GetQuoteCommissionTaxAmount(decimal pAmount, SdlUtils.SdhReservation pRes)
    {
      try
      {
        return SdlUtils.SdhCommission.GetQuoteCommissionTaxAmount(pAmount, pRes);
      }
      catch (Exception ex)
      {
        SBase.Utils.WriteLog(ex, SBase.Utils.LogType.DEBUG);
        throw ex;
      }
    }

    /// <summary>
    /// Hands the posted cancelled reservation and acting user to
    /// SdhReservation.SaveCancelledReservation and returns its ResponseStruct unchanged.
    /// </summary>
    [HttpPost]
    public SdlUtils.Structs.ResponseStruct SaveCancelledReservation(SdlUtils.SdhReservation pRes, int pActiveUserID)
    {
      try
      {
        return SdlUtils.SdhReservation.SaveCancelledReservation(pRes, pActiveUserID);
      }
      catch (Exception ex)
      {
        SBase.Utils.WriteLog(ex, SBase.Utils.LogType.DEBUG);
        throw ex;
      }
    }

    /// <summary>
    /// Cancels a reservation on the external booking channel and wraps the channel's boolean result
    /// in a ResponseStruct.
    /// </summary>
    [HttpPost]
    public SdlUtils.Structs.ResponseStruct CancelChannelRes(ChannelManagement.Classes.CancelChannelRes pRes)
    {
      try
      {
        string lCallSummary;
        // The call summary comes back through an out parameter but is not copied into the
        // response.
        var lRes = ChannelManagement.Channels.BookingsCom.CancelChannelReservation(pRes, out lCallSummary);

        var iResponse = new SdlUtils.Structs.ResponseStruct();
        iResponse.MessageText = "";
        // ID is fixed at -1 and MessageText is empty, so a client can learn the outcome from
        // Result alone.
        iResponse.ID = -1;
        iResponse.Result = lRes;

        return iResponse;
      }
      catch (Exception ex)
      {
        SBase.Utils.WriteLog(ex, SBase.Utils.LogType.DEBUG);
        throw ex;
      }
    }

    /// <summary>
    /// pAccID defaults to -1 when the request leaves it out, and that -1 is forwarded as is to
    /// InvoiceRefundedZeroBalancedBooking.
    /// </summary>
    [HttpPost]
    public int InvoiceRefundedZeroBalancedBooking(SdlUtils.SdhReservation pRes, int pActiveUserID, int pAccID = -1)
    {
      try
      {
        return SdlUtils.SdhTransaction.InvoiceRefundedZeroBalancedBooking(pRes, pActiveUserID, pAccID);
      }
      catch (Exception ex)
      {
        SBase.Utils.WriteLog(ex, SBase.Utils.LogType.DEBUG);
        throw ex;
      }
    }

    /// <summary>
    /// Creates a reservation from the wizard details, master product and terminal, and returns the
    /// ResponseStruct from CreateNewReservation.
    /// </summary>
    [HttpPost]
    public SdlUtils.Structs.ResponseStruct SaveWizardReservation(SdlUtils.Structs.NewReservationWizardDetails pNewResDetails, int pMasterProductID, string pActiveTerminalID)
    {
      try
      {
        return SdlUtils.SdhReservation.CreateNewReservation(pNewResDetails, pMasterProductID, pActiveTerminalID);
      }
      catch (Exception ex)
      {
        SBase.Utils.WriteLog(ex, SBase.Utils.LogType.DEBUG);
        throw ex;
      }
    }

    /// <summary>
    /// Saves the wizard's transactions against the reservation identified by pResID, reusing the
    /// same NewReservationWizardDetails type that the create action takes.
    /// </summary>
    [HttpPost]
    public bool SaveWizardReservationTrans(int pResID, string pActiveTerminalID, SdlUtils.Structs.NewReservationWizardDetails pResDetails)
    {
      try
      {
        return SdlUtils.SdhReservation.SaveWizardReservationTrans(pResID, pActiveTerminalID, pResDetails);
      }
      catch (Exception ex)
      {
        SBase.Utils.WriteLog(ex, SBase.Utils.LogType.DEBUG);
        throw ex;
      }
    }

    /// <summary>
    /// Adds a group member built from wizard details through SdhGroupReservation.AddGroupMember and
    /// returns its flag.
    /// </summary>
    [HttpPost]
    public bool AddGroupMember(SdlUtils.Structs.NewReservationWizardDetails pNewResDetails, string pActiveTerminalID)
    {
      try
      {
        return SdlUtils.SdhGroupReservation.AddGroupMember(pNewResDetails, pActiveTerminalID);
      }
      catch (Exception ex)
      {
        SBase.Utils.WriteLog(ex, SBase.Utils.LogType.DEBUG);
        throw ex;
      }
    }

    /// <summary>
    /// Saves one transaction and returns its TransactionID rather than a success flag.
    /// </summary>
    [HttpPost]
    public int SaveReservationTransaction(SdlUtils.SdhTransaction pTran, int pActiveUserID)
    {
      try
      {
        // pTran is passed by ref, so the TransactionID read next comes from whatever object the
        // save leaves in pTran after it runs.
        SdlUtils.SdhTransaction.SaveReservationTransaction(ref pTran, pActiveUserID);
        return pTran.TransactionID;
      }
      catch (Exception ex)
      {
        SBase.Utils.WriteLog(ex, SBase.Utils.LogType.DEBUG);
        throw ex;
      }
    }

    /// <summary>
    /// Forwards the whole cancellation struct to SdhTransaction.ProcessCancellation and returns its
    /// flag.
    /// </summary>
    [HttpPost]
    public bool ProcessCancellation(SdlUtils.Structs.ProcessCancellationStruct pData)
    {
      try
      {
        return SdlUtils.SdhTransaction.ProcessCancellation(pData);
      }
      catch (Exception ex)
      {
        SBase.Utils.WriteLog(ex, SBase.Utils.LogType.DEBUG);
        throw ex;
      }
    }

    /// <summary>
    /// Get activitar allocated transactions for a reservation or group
    /// </summary>
    /// <param name="pReservationID"></param>
    /// <param name="pIsGroup"></param>
    /// <returns></returns>
    [HttpPost]
    public List<SdlUtils.SdhTransaction> GetActivitarTransactions(int pReservationID, bool pIsGroup)
    {
      // Loads every transaction for the reservation, or for its group when pIsGroup is true, and
      // then filters them here.
      try
      {
        var iResTrans = SdlUtils.SdhTransaction.GetResGroupTrans(pReservationID, pIsGroup);
        // A null result from GetResGroupTrans becomes an empty list, so the client always gets a
        // list and never null.
        if (iResTrans != null)
        {
          // Keeps only transactions whose ActivitarBookingToken is neither null nor empty. For
          // example, tokens null, "" and "abc" leave one transaction.
          return iResTrans.Where(T => !String.IsNullOrEmpty(T.ActivitarBookingToken)).ToList();
        }
        else
        {
          return new List<SdlUtils.SdhTransaction>();
        }
      }
      catch (Exception ex)
      {
        SBase.Utils.WriteLog(ex, SBase.Utils.LogType.DEBUG);
        throw ex;
      }
    }

    /// <summary>
    /// Save booking to Activitar if activity created
    /// </summary>
    /// <param name="pData">Booking info from wizard in the form of data object (supports .NET references) for consistency of alignment with individual properties pass with [FromUri]</param>
    /// <param name="pActiveUserID">ActiveUser ID passed with [FromUri] to maintain consistency through compiler as JSON body param for pData, camel case changed, where uri is passed should be pascal case</param>
    /// <returns></returns>
    [HttpPost]
    public bool SaveActivitarBookedActivity([FromBody] SdlUtils.SdActivitarBookings.BookingInfo pData, [FromUri] int pActiveUserID)
    {
      // Passes the body-bound booking info and the URI-bound user ID straight to
      // ProcessAndSaveNewBooking.
      try
      {
        return SdlUtils.SdActivitarBookings.ProcessAndSaveNewBooking(pData, pActiveUserID);
      }
      catch (Exception ex)
      {
        SBase.Utils.WriteLog(ex, SBase.Utils.LogType.DEBUG);
        throw ex;
      }
    }

    /// <summary>
    /// Clears stock for one product on behalf of the given user and returns the flag from
    /// SdhProduct.ClearProductStock.
    /// </summary>
    [HttpPost]
    public bool ClearProductStock(int pProductID, int pActiveUserID)
    {
      try
      {
        return SdlUtils.SdhProduct.ClearProductStock(pProductID, pActiveUserID);
      }
      catch (Exception ex)
      {
        SBase.Utils.WriteLog(ex, SBase.Utils.LogType.DEBUG);
        throw ex;
      }
    }

    /// <summary>
    /// Builds the unprocessed sales report with the second constructor argument set to true and
    /// returns it as bytes. GetUnProcessedSalesReport passes false and returns viewer data instead.
    /// </summary>
    [HttpPost]
    public byte[] GetUnProcessedSalesReportExcel(TorteBex.POS_And_Stock.UnProcessedSales.CloseDetails pDetails)
    {
      try
      {
        var iReport = new TorteBex.POS_And_Stock.UnProcessedSales(pDetails, true);
        return iReport.GetBytes();
      }
      catch (ApplicationException ex)
      {
        SBase.Utils.WriteLog(ex, SBase.Utils.LogType.DEBUG);
        throw ex;
      }
    }

    /// <summary>
    /// Same report class as the Excel action, built with false, and returned as a Report through
    /// GetViewer.
    /// </summary>
    [HttpPost]
    public TorteBex.Report GetUnProcessedSalesReport(TorteBex.POS_And_Stock.UnProcessedSales.CloseDetails pDetails)
    {
      try
      {
        var iReport = new TorteBex.POS_And_Stock.UnProcessedSales(pDetails, false);
        return iReport.GetViewer();
      }
      catch (ApplicationException ex)
      {
        SBase.Utils.WriteLog(ex, SBase.Utils.LogType.DEBUG);
        throw ex;
      }
    }

    /// <summary>
    /// Loads the stock-close report for one stock close ID and returns its viewer data. As in the
    /// other stock actions, only ApplicationException is logged.
    /// </summary>
    [HttpPost]
    public TorteBex.Report GetStockClosedReport(int pStockCloseID)
    {
      try
      {
        var iReport = new TorteBex.POS_And_Stock.StockClose(pStockCloseID);
        return iReport.GetViewer();
      }
      catch (ApplicationException ex)
      {
        SBase.Utils.WriteLog(ex, SBase.Utils.LogType.DEBUG);
        throw ex;
      }
    }

    /// <summary>
    /// Runs SdlUtils.StockClose.CloseStock for the acting user and returns its flag.
    /// </summary>
    [HttpPost]
    public bool CloseStock(int pActiveUserID)
    {
      try
      {
        return SdlUtils.StockClose.CloseStock(pActiveUserID);
      }
      catch (ApplicationException ex)
      {
        SBase.Utils.WriteLog(ex, SBase.Utils.LogType.DEBUG);
        throw ex;
      }
    }

    /// <summary>
    /// Marks a user's terms as accepted by changing the matching entry in the cached user list and
    /// saving that entry.
    /// </summary>
    [HttpPost]
    public bool UserAcceptedTerms(int pUserID)
    {
      try
      {
        // The lookup is against SdlCache.Users, not a fresh load, so a user ID missing from the
        // cache falls through to false even if it exists elsewhere.
        var iUser = SdlUtils.SdlCache.Users.FirstOrDefault(U => U.UserID == pUserID);
        if (iUser != null)
        {
          iUser.TCsAccepted = true;
          // The result is whatever Save returns on the cached user object.
          return iUser.Save();
        }
        else
        {
          return false;
        }
      }
      catch (Exception ex)
      {
        SBase.Utils.WriteLog(ex, SBase.Utils.LogType.DEBUG);
        throw ex;
      }
    }

    /// <summary>
    /// Forwards the posted hotel settings and user ID to
    /// ChannelManagement.GoogleHotels.UploadLordaliaGoogleHotelSettings and returns its
    /// ResponseStruct.
    /// </summary>
    [HttpPost]
    public SdlUtils.Structs.ResponseStruct UploadSemperChannelGoogleHotelSettings(ChannelManagement.GoogleHotels.LordaliaGoogleHotelSettings pData, int pActiveUserID)
    {
      try
      {
        return ChannelManagement.GoogleHotels.UploadLordaliaGoogleHotelSettings(pData, pActiveUserID);
      }
      catch (Exception ex)
      {
        SBase.Utils.WriteLog(ex, SBase.Utils.LogType.DEBUG);
        throw ex;
      }
    }

    /// <summary>
    /// Resolves a child rate's values from its parent through SdhMonthRates.GetRateValsFromParent.
    /// </summary>
    [HttpPost]
    public SdlUtils.SdhMonthRates.kRateVals GetRateValsFromParent(int pChildRateNameID, SdlUtils.SdhMonthRates.kRateVals pRateVals)
    {
      try
      {
        return SdlUtils.SdhMonthRates.GetRateValsFromParent(pChildRateNameID, pRateVals);
      }
      catch (Exception ex)
      {
        SBase.Utils.WriteLog(ex, SBase.Utils.LogType.DEBUG);
        // Throws a new plain Exception built from the caught message and the caught exception's
        // own inner exception. Callers therefore see the type Exception, not the original type.
        throw new Exception(ex.Message, ex.InnerException);
      }
    }

    /// <summary>
    /// Allocates a payment across invoices as described by the posted struct and returns
    /// SdhInvoice's ResponseStruct. Errors are wrapped the same way as in GetRateValsFromParent.
    /// </summary>
    [HttpPost]
    public SdlUtils.Structs.ResponseStruct AllocatePaymentToInvoices(SdlUtils.Structs.AllocatePaymentToInvoiceStruct pData, int pActiveUserID)
    {
      try
      {
        return SdlUtils.SdhInvoice.AllocatePaymentToInvoices(pData, pActiveUserID);
      }
      catch (Exception ex)
      {
        SBase.Utils.WriteLog(ex, SBase.Utils.LogType.DEBUG);
        throw new Exception(ex.Message, ex.InnerException);
      }
    }

    /// <summary>
    /// Builds the POS postings report for the date range, passing the summarise-by code and the
    /// three print flags through unchanged, and returns its viewer data as object.
    /// </summary>
    [HttpPost]
    public object GeneratePosPostingsReport(DateTime pStartDate, DateTime pEndDate, int pSummariseBy, bool pPrintReservations,
      bool pPrintAccounts, bool pPrintCasualSales)
    {
      try
      {
        return new TorteBex.Transactions.POSPostings(pStartDate, pEndDate, pSummariseBy, pPrintReservations, pPrintAccounts,
                                                       pPrintCasualSales).GetViewer();
      }
      catch (Exception ex)
      {
        SBase.Utils.WriteLog(ex, SBase.Utils.LogType.DEBUG);
        throw new Exception(ex.Message, ex.InnerException);
      }
    }

    /// <summary>
    /// Builds the POS returns report for the date range and returns its viewer data.
    /// </summary>
    [HttpPost]
    public object GeneratePosReturnsReport(DateTime pStartDate, DateTime pEndDate)
    {
      try
      {
        return new TorteBex.POS_And_Stock.POSReturns(pStartDate, pEndDate).GetViewer();
      }
      catch (Exception ex)
      {
        SBase.Utils.WriteLog(ex, SBase.Utils.LogType.DEBUG);
        throw new Exception(ex.Message, ex.InnerException);
      }
    }

    /// <summary>
    /// Creates an accounting export for the given export ID, runs DoExport, and then returns the
    /// zip bytes from the same instance.
    /// </summary>
    [HttpPost]
    public byte[] PostToPastel(int pAccountingExportID)
    {
      try
      {
        var iPastelExport = new SdlUtils.SdlPastelSageExport(pAccountingExportID);
        iPastelExport.DoExport();
        return iPastelExport.DownloadZipFile();
      }
      catch (Exception ex)
      {
        SBase.Utils.WriteLog(ex, SBase.Utils.LogType.DEBUG);
        throw ex;
      }
    }

    /// <summary>
    /// Same flow as PostToPastel, but the instance is also given pAccountingType and runs
    /// DoExportSummary before the zip is downloaded.
    /// </summary>
    [HttpPost]
    public byte[] PostToPastelSummary(int pAccountingExportID, int pAccountingType)
    {
      try
      {
        var iPastelExport = new SdlUtils.SdlPastelSageExport(pAccountingExportID, pAccountingType);
        iPastelExport.DoExportSummary();
        return iPastelExport.DownloadZipFile();
      }
      catch (Exception ex)
      {
        SBase.Utils.WriteLog(ex, SBase.Utils.LogType.DEBUG);
        throw ex;
      }
    }

    /// <summary>
    /// The TorteBex export takes all its options in the constructor, and DownloadZipFile is called
    /// straight after construction with no separate export step.
    /// </summary>
    [HttpPost]
    public byte[] ExportToPastel(int pPastelExportID, bool pSummarise, bool pGroupAccounts, int pMonthEndFilter, bool pIsDayEnd)
    {
      try
      {
        var iPastelExport = new TorteBex.Month_End.ExportToPastel(pPastelExportID, pSummarise, pGroupAccounts, pMonthEndFilter, pIsDayEnd);
        return iPastelExport.DownloadZipFile();
      }
      catch (Exception ex)
      {
        SBase.Utils.WriteLog(ex, SBase.Utils.LogType.DEBUG);
        throw ex;
      }
    }

    /// <summary>
    /// Builds the transactions-by-GL-code report from the date range and generation options and
    /// returns its viewer data.
    /// </summary>
    [HttpPost]
    public TorteBex.Report GetTransByGLCodesReport(DateTime pStartDate, DateTime pEndDate, TorteBex.Transactions.ByGLCodesReport.GenerateData pData)
    {
      try
      {
        var iReport = new TorteBex.Transactions.ByGLCodesReport(pStartDate, pEndDate, pData);
        return iReport.GetViewer();
      }
      catch (Exception ex)
      {
        SBase.Utils.WriteLog(ex, SBase.Utils.LogType.DEBUG);
        throw ex;
      }
    }

    /// <summary>
    /// Runs SdlAccountingExports.UpdateMapping and packs its boolean result and out message into a
    /// ResponseStruct.
    /// </summary>
    [HttpPost]
    public SdlUtils.Structs.ResponseStruct UpdateGLMapping(int pActiveUserID)
    {
      try
      {
        // iRes only exists to satisfy the ref parameter. Its value after the call is not put into
        // the response.
        var iRes = String.Empty;
        string iResultMsg;
        var iResult = SdlUtils.SdlAccountingExports.UpdateMapping(pActiveUserID, ref iRes, out iResultMsg);

        var iResponse = new SdlUtils.Structs.ResponseStruct();
        iResponse.MessageText = iResultMsg;
        iResponse.Result = iResult;

        return iResponse;
      }
      catch (Exception ex)
      {
        SBase.Utils.WriteLog(ex, SBase.Utils.LogType.DEBUG);
        throw ex;
      }
    }

    /// <summary>
    /// Builds an SdlGLCodesWeb from the posted account list and returns the constructed object as
    /// the response.
    /// </summary>
    [HttpPost]
    public SdlUtils.SdlGLCodesWeb LoadGLCodesData(List<SdlUtils.SdlGLCodesWeb.Account> pXeroAccounts)
    {
      try
      {
        return new SdlUtils.SdlGLCodesWeb(pXeroAccounts);
      }
      catch (Exception ex)
      {
        SBase.Utils.WriteLog(ex, SBase.Utils.LogType.DEBUG);
        throw ex;
      }
    }

    /// <summary>
    /// Turns the posted marketing contacts into an Excel file through
    /// TorteBex.General.MarketingContacts. The list can be the one returned by
    /// MarketingContactsSearch.
    /// </summary>
    [HttpPost]
    public byte[] MarketingContactsAsExcel(List<SdlUtils.Structs.MarketingContact> pMarketingContacts)
    {
      try
      {
        var iReport = new TorteBex.General.MarketingContacts(pMarketingContacts);
        return iReport.GetBytes();
      }
      catch (Exception ex)
      {
        SBase.Utils.WriteLog(ex, SBase.Utils.LogType.DEBUG);
        throw ex;
      }
    }

    /// <summary>
    /// Returns the marketing contacts that match the posted search options.
    /// </summary>
    [HttpPost]
    public List<SdlUtils.Structs.MarketingContact> MarketingContactsSearch(SdlUtils.Structs.ContactsSearchOptions pSearchOptions)
    {
      try
      {
        return SdlUtils.SdlContact.SearchMarketingContacts(pSearchOptions);
      }
      catch (Exception ex)
      {
        SBase.Utils.WriteLog(ex, SBase.Utils.LogType.DEBUG);
        throw ex;
      }
    }

    /// <summary>
    /// Saves a modifier rule and returns the same rule object, so the client gets any changes Save
    /// made to it.
    /// </summary>
    [HttpPost]
    public SdlUtils.SdlModifierRules SaveModifierRule(SdlUtils.SdlModifierRules pRule, int pActiveUserID)
    {
      try
      {
        // When Save returns false, ActiveRuleID is set to -1. That sentinel is how a client tells
        // a failed save from a successful one.
        if (!pRule.Save(pActiveUserID))
          pRule.ActiveRuleID = -1;
        return pRule;
      }
      catch (Exception ex)
      {
        SBase.Utils.WriteLog(ex, SBase.Utils.LogType.DEBUG);
        throw ex;
      }
    }

    /// <summary>
    /// Asks the posted rule whether a matching rule already exists and returns the ResponseStruct
    /// from CheckRuleExists.
    /// </summary>
    [HttpPost]
    public SdlUtils.Structs.ResponseStruct CheckModifierRuleExist(SdlUtils.SdlModifierRules pRule)
    {
      try
      {
        return pRule.CheckRuleExists();
      }
      catch (Exception ex)
      {
        SBase.Utils.WriteLog(ex, SBase.Utils.LogType.DEBUG);
        throw ex;
      }
    }

    /// <summary>
    /// Converts a posted Report, such as the viewer data returned by the report actions in this
    /// controller, into Excel bytes.
    /// </summary>
    [HttpPost]
    public byte[] ConvertReportToExcel(TorteBex.Report pReport)
    {
      try
      {
        return TorteBex.ReportConverter.Converter.ConvertToExcel(pReport);
      }
      catch (Exception ex)
      {
        SBase.Utils.WriteLog(ex, SBase.Utils.LogType.DEBUG);
        throw ex;
      }
    }

    /// <summary>
    /// Saves the calculated rates for the listed products under one rate name and returns the flag
    /// from SdhMonthRates.
    /// </summary>
    [HttpPost]
    public bool SaveCalculateAllRatesData(List<SdlUtils.Structs.CalculateProdRatesItem> pProducts, int pRateNameID, int pActiveUserID)
    {
      try
      {
        return SdlUtils.SdhMonthRates.SaveCalculateAllRatesData(pProducts, pRateNameID, pActiveUserID);
      }
      catch (Exception ex)
      {
        SBase.Utils.WriteLog(ex, SBase.Utils.LogType.DEBUG);
        throw ex;
      }
    }

    /// <summary>
    /// Replaces the invoice's Transactions with the reallocated list and sends the same invoice
    /// object back, so its other fields are echoed as posted.
    /// </summary>
    [HttpPost]
    public SdlUtils.SdhInvoice ReAllocateInvoiceTransactions(SdlUtils.SdhInvoice pInvoice, int pActiveUserID)
    {
      try
      {
        pInvoice.Transactions = SdlUtils.SdhInvoice.ReAllocateTransactions(pInvoice, pActiveUserID);
        return pInvoice;
      }
      catch (Exception ex)
      {
        SBase.Utils.WriteLog(ex, SBase.Utils.LogType.DEBUG);
        throw ex;
      }
    }

    /// <summary>
    /// The object comes from the body and the simple values are bound from the URI. The action
    /// returns true whenever WriteDebugLog does not throw.
    /// </summary>
    [HttpPost]
    public bool GOSWriteDebugLog(int pResID, int pContactID, string pComponentName, string pMessage, [FromBody]Object pObject)
    {
      try
      {
        SdlUtils.GuestOnlineAccountDirect.WriteDebugLog(pResID, pContactID, pComponentName, pMessage, pObject);
        return true;
      }
      catch (Exception ex)
      {
        SBase.Utils.WriteLog(ex, SBase.Utils.LogType.DEBUG);
        throw ex;
      }
    }

    /// <summary>
    /// Sends activations with the third argument set to true. GoaSendActivations calls the same
    /// method with false.
    /// </summary>
    [HttpPost]
    public SdlUtils.Structs.ResponseStruct EGuestSendActivations(List<SdlUtils.GuestOnlineAccount.GuestsStruct> pGuests, int pActiveUserID)
    {
      try
      {
        return SdlUtils.GuestOnlineAccount.SendActivations(pGuests, pActiveUserID, true);
      }
      catch (Exception ex)
      {
        SBase.Utils.WriteLog(ex, SBase.Utils.LogType.DEBUG);
        throw ex;
      }
    }

    /// <summary>
    /// The venue ID comes from the URI and the text from the body, because Web API binds only one
    /// value from the body.
    /// </summary>
    [HttpPost]
    public bool SaveVenueEGuestTextSemper([FromUri] int pVenueID, [FromBody] string pText)
    {
      try
      {
        return SdlUtils.SdlVenueInfo.SaveEGuestTextSemper(pVenueID, pText);
      }
      catch (Exception ex)
      {
        SBase.Utils.WriteLog(ex, SBase.Utils.LogType.DEBUG);
        throw ex;
      }
    }

    /// <summary>
    /// Saves the posted guest registration setup through
    /// SdlUtils.GuestRegistrationSetup.SaveSetupInfo and returns its flag.
    /// </summary>
    [HttpPost]
    public bool SaveGuestRegistrationSetupInfo(SPMS2CRS.GuestRegistrationSetup pSetupInfo)
    {
      try
      {
        return SdlUtils.GuestRegistrationSetup.SaveSetupInfo(pSetupInfo);
      }
      catch (Exception ex)
      {
        SBase.Utils.WriteLog(ex, SBase.Utils.LogType.DEBUG);
        throw ex;
      }
    }

    /// <summary>
    /// The result is that of Save on the posted account rates object.
    /// </summary>
    [HttpPost]
    public bool SaveAccountRates(SdlUtils.SdhAccountRates pAccountRates, int pActiveUserID)
    {
      try
      {
        return pAccountRates.Save();
      }
      catch (Exception ex)
      {
        SBase.Utils.WriteLog(ex, SBase.Utils.LogType.DEBUG);
        throw ex;
      }
    }

    /// <summary>
    /// Converts a guest online message for the acting user and returns the ResponseStruct from
    /// ConvertGuestOnlineComment.
    /// </summary>
    [HttpPost]
    public SdlUtils.Structs.ResponseStruct ConvertGuestOnlineComment(SdlUtils.GuestOnlineAccount.GuestOnlineMessage pMessage, int pActiveUserID)
    {
      try
      {
        return SdlUtils.GuestOnlineAccount.ConvertGuestOnlineComment(pMessage, pActiveUserID);
      }
      catch (Exception ex)
      {
        SBase.Utils.WriteLog(ex, SBase.Utils.LogType.DEBUG);
        throw ex;
      }
    }

    /// <summary>
    /// Removes the listed guest online comments for the acting user and returns the flag.
    /// </summary>
    [HttpPost]
    public bool ActionRemoveGuestOnlineComments(List<int> pCommentIDs, int pActiveUserID)
    {
      try
      {
        return SdlUtils.GuestOnlineAccount.ActionRemoveGuestOnlineComments(pCommentIDs, pActiveUserID);
      }
      catch (Exception ex)
      {
        SBase.Utils.WriteLog(ex, SBase.Utils.LogType.DEBUG);
        throw ex;
      }
    }

    /// <summary>
    /// Same call as EGuestSendActivations but with the third argument false.
    /// </summary>
    [HttpPost]
    public SdlUtils.Structs.ResponseStruct GoaSendActivations(List<SdlUtils.GuestOnlineAccount.GuestsStruct> pGuests, int pActiveUserID)
    {
      try
      {
        return SdlUtils.GuestOnlineAccount.SendActivations(pGuests, pActiveUserID, false);
      }
      catch (Exception ex)
      {
        SBase.Utils.WriteLog(ex, SBase.Utils.LogType.DEBUG);
        throw ex;
      }
    }

    /// <summary>
    /// Reads ResIDs and ContactIDs from the posted params and returns the in-house guests that
    /// LoadAllInHouseGuests finds for them.
    /// </summary>
    [HttpPost]
    public List<SdlUtils.GuestOnlineAccount.GuestsStruct> GoaLoadAllInHouseGuests(SdlUtils.GuestOnlineAccount.GuestsParams pData)
    {
      try
      {
        return SdlUtils.GuestOnlineAccount.LoadAllInHouseGuests(pData.ResIDs, pData.ContactIDs);
      }
      catch (Exception ex)
      {
        SBase.Utils.WriteLog(ex, SBase.Utils.LogType.DEBUG);
        throw ex;
      }
    }

    /// <summary>
    /// Each call creates a new GuestOnlineAccountDirect instance, so these GOS save actions share
    /// no instance state between requests.
    /// </summary>
    [HttpPost]
    public bool GOSSaveInvoiceOption(int pResID, int pContactID, [FromBody] string pEmailAddress)
    {
      try
      {
        return new SdlUtils.GuestOnlineAccountDirect().SaveInvoiceOption(pResID, pContactID, pEmailAddress);
      }
      catch (Exception ex)
      {
        SBase.Utils.WriteLog(ex, SBase.Utils.LogType.DEBUG);
        throw ex;
      }
    }

    /// <summary>
    /// Reservation and contact IDs come from the URI and the payment data from the body.
    /// SavePayment's flag is returned.
    /// </summary>
    [HttpPost]
    public bool GOSSavePayment(int pResID, int pContactID, [FromBody] SdlUtils.GuestOnlineAccountDirect.PaymentData pPaymentData)
    {
      try
      {
        return new SdlUtils.GuestOnlineAccountDirect().SavePayment(pResID, pContactID, pPaymentData);
      }
      catch (Exception ex)
      {
        SBase.Utils.WriteLog(ex, SBase.Utils.LogType.DEBUG);
        throw ex;
      }
    }

    /// <summary>
    /// Saves a service message whose remarks come from the body, for the reservation and contact
    /// given in the URI.
    /// </summary>
    [HttpPost]
    public bool GOSSaveServiceMessage(int pResID, int pContactID, [FromBody] string pRemarks)
    {
      try
      {
        return new SdlUtils.GuestOnlineAccountDirect().SaveServiceMessage(pResID, pContactID, pRemarks);
      }
      catch (Exception ex)
      {
        SBase.Utils.WriteLog(ex, SBase.Utils.LogType.DEBUG);
        throw ex;
      }
    }

    /// <summary>
    /// Applies an exchange rate to the reservation, or to its whole group when pWholeGroup is true,
    /// and reports the reservation's resulting currency fields.
    /// </summary>
    [HttpPost]
    public SdlUtils.ApplyExchangeRate.UpdateResExchangeRateResponse UpdateReservationExchangeRate(SdlUtils.SdhReservation pRes, bool pWholeGroup, decimal pExchangeRate, int pActiveUserID)
    {
      try
      {
        // pRes is passed by ref, so the currency number, rate and date copied into the response
        // reflect the state after the update, not the posted values.
        var iResult = SdlUtils.ApplyExchangeRate.UpdateReservationExchangeRate(ref pRes, pWholeGroup, pExchangeRate);
        return new SdlUtils.ApplyExchangeRate.UpdateResExchangeRateResponse
        {
          Saved = iResult,
          CurrencyNumber = pRes.CurrencyNumber,
          CurrencyRate = pRes.CurrencyRate,
          CurrencyDateTime = pRes.CurrencyDateTime
        };
      }
      catch (Exception ex)
      {
        SBase.Utils.WriteLog(ex, SBase.Utils.LogType.DEBUG);
        throw ex;
      }
    }

    /// <summary>
    /// Copies month rates from pFromDate onto pMonths months starting at pStartDate, with pattern
    /// retention and the accommodation flag passed through, and returns SdhMonthRates'
    /// ResponseStruct.
    /// </summary>
    [HttpPost]
    public SdlUtils.Structs.ResponseStruct CopyToOtherMonths(DateTime pFromDate, DateTime pStartDate, Int32 pMonths, Boolean pRetainPattern, Int32 pRateNameID, Boolean pIsAccom, int pActiveUserID)
    {
      try
      {
        return SdlUtils.SdhMonthRates.CopyToOtherMonths(pFromDate, pStartDate, pMonths, pRetainPattern, pRateNameID, pIsAccom, pActiveUserID);
      }
      catch (Exception ex)
      {
        SBase.Utils.WriteLog(ex, SBase.Utils.LogType.DEBUG);
        throw ex;
      }
    }

    /// <summary>
    /// Saves every posted GL code. The action returns true whenever SaveAll does not throw, and the
    /// list as updated by the ref call is not sent back.
    /// </summary>
    [HttpPost]
    public bool SaveAllGLCodes(List<SdlUtils.SdlGLCode> pGLCodes)
    {
      try
      {
        SdlUtils.SdlGLCode.SaveAll(ref pGLCodes);
        return true;
      }
      catch (Exception ex)
      {
        SBase.Utils.WriteLog(ex, SBase.Utils.LogType.DEBUG);
        throw ex;
      }
    }

    /// <summary>
    /// Starts from Result false and an empty message, then overwrites both with SaveTaxMappings'
    /// return value and out message.
    /// </summary>
    [HttpPost]
    public SdlUtils.Structs.ResponseStruct SaveTaxMappings(List<SdlUtils.SdlAccountingExports.TaxMappings> pTaxMappings, int pAccountingSystem)
    {
      try
      {
        var Response = new SdlUtils.Structs.ResponseStruct { MessageText = "", Result = false };
        Response.Result = SdlUtils.SdlAccountingExports.SaveTaxMappings(pTaxMappings, pAccountingSystem, out string MessageText);
        Response.MessageText = MessageText;
        return Response;
      }
      catch (Exception ex)
      {
        SBase.Utils.WriteLog(ex, SBase.Utils.LogType.DEBUG);
        throw ex;
      }
    }

    /// <summary>
    /// Saves all posted budgets for the acting user through SdhBudgets.SaveAll and returns its
    /// flag.
    /// </summary>
    [HttpPost]
    public bool SaveAllBudgets(List<SdlUtils.SdhBudget> pBudgets, int pActiveUserID)
    {
      try
      {
        return SdlUtils.SdhBudgets.SaveAll(pBudgets, pActiveUserID);
      }
      catch (Exception ex)
      {
        SBase.Utils.WriteLog(ex, SBase.Utils.LogType.DEBUG);
        throw ex;
      }
    }

    /// <summary>
    /// Marks the tips on the listed transactions as paid and returns the flag from
    /// SdhTransaction.MarkTipsPaid.
    /// </summary>
    [HttpPost]
    public bool MarkTipsPaid(List<int> pTransactionIDs, int pActiveUserID)
    {
      try
      {
        return SdlUtils.SdhTransaction.MarkTipsPaid(pTransactionIDs, pActiveUserID);
      }
      catch (Exception ex)
      {
        SBase.Utils.WriteLog(ex, SBase.Utils.LogType.DEBUG);
        throw ex;
      }
    }

    /// <summary>
    /// Sets the housekeeping item's product status for the given user through
    /// Housekeeping.UpdateProductStatus.
    /// </summary>
    [HttpPost]
    public bool UpdateHousekeepingProductStatus(SdlUtils.Housekeeping.HousekeepingItem pRoom, int pProductStatusID, int pUserID)
    {
      try
      {
        return SdlUtils.Housekeeping.UpdateProductStatus(pRoom, pProductStatusID, pUserID);
      }
      catch (Exception ex)
      {
        SBase.Utils.WriteLog(ex, SBase.Utils.LogType.DEBUG);
        throw ex;
      }
    }

    /// <summary>
    /// Called from AJAX to test whether username already exists in database
    /// </summary>
    /// <param name="pData">In JSON form as passing multiple [FromBody] parameters not permitted by asp api</param>
    /// <returns>Boolean</returns>
    [HttpPost]
    public bool UsernameExists(JObject pData)
    {
      // Both values are read from one JSON object under the keys pUserID and pUserName.
      try
      {
        if (!pData.HasValues && pData.Count == 2) return false;
        // Returns false without a lookup when neither key is present.
        if (pData["pUserID"] == null && pData["pUserName"] == null) return false;

        // A missing or null pUserID converts to 0, so {"pUserName":"abc"} checks "abc" with user
        // ID 0.
        var iUserID = Convert.ToInt32((int?)pData["pUserID"]);
        var iUserName = Convert.ToString(pData["pUserName"]);
        // A missing or empty user name returns false before SdlUsers is called.
        if (String.IsNullOrEmpty(iUserName)) return false;
        return SdlUtils.SdlUsers.UsernameExists(iUserID, iUserName);
      }
      catch (Exception ex)
      {
        SBase.Utils.WriteLog(ex, SBase.Utils.LogType.DEBUG);
        throw ex;
      }
    }

    /// <summary>
    /// Called from AJAX to test whether password already exists in database
    /// </summary>
    /// <param name="pData">In JSON form as passing multiple [FromBody] parameters not permitted by asp api</param>
    /// <returns>Boolean</returns>
    [HttpPost]
    public bool PasswordExists(JObject pData)
    {
      // Same request shape as UsernameExists, but with the keys pUserID and pPassword.
      try
      {
        if (!pData.HasValues && pData.Count == 2) return false;
        if (pData["pUserID"] == null && pData["pPassword"] == null) return false;

        // A missing or null pUserID becomes 0, as in UsernameExists.
        var iUserID = Convert.ToInt32((int?)pData["pUserID"]);
        var iPassword = Convert.ToString(pData["pPassword"]);
        // A missing or empty password returns false without calling SdlUsers.PasswordExists.
        if (String.IsNullOrEmpty(iPassword)) return false;
        return SdlUtils.SdlUsers.PasswordExists(iUserID, iPassword);
      }
      catch (Exception ex)
      {
        SBase.Utils.WriteLog(ex, SBase.Utils.LogType.DEBUG);
        throw ex;
      }
    }
  }
}
