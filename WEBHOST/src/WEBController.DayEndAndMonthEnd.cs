/*
 * Web API actions behind the month-end, day-end, cash-up and invoice screens. Most actions forward
 * their arguments unchanged to a static helper such as MonthEndAnalysisClass, DayEndAnalysisClass,
 * SdlMonthEnds, Cashup, CashupManagement or SdhInvoice, and return its result. A few yes/no
 * pre-checks instead count rows directly through Utils.CountRows, with SQL filters built here. The
 * report actions work in two steps: they first load an accounting or ledger struct for a
 * reconciliation ID, then pass it to DayEndAnalysisClass to shape rows, and matching SubItems
 * actions expand one row on demand. Most actions log any exception as an error before rethrowing
 * it.
 */
namespace WEBHOST
{
    using System;
    using System.Net.Http;
    using System.Web.Http;
    //using System.Web.Http.Results;
    using System.Net.Http.Headers;
    using SBase;
    using DatabaseHandlers;
    using System.Web.Http.Routing;
    using System.Web;
    using System.Collections.Generic;
    using WEBHOST.Attributes;
    using SdlUtils;
    using SdlUtils.Enums;
    using SdlUtils.Structs;
    using TorteBex.Month_End;
    using System.Data;
    using System.Linq;
    using TorteBex.Accounting_Close_and_Post;

    public partial class WEBController : ApiController
    {
        /// <summary>
        /// Returns the stored online-ordering operating hours exactly as OnlineOrderingSetup loads
        /// them.
        /// </summary>
        [HttpGet]
        public OnlineOrderingOperatingHours LoadExistingOperatingHours()
        {
            try
            {
                return OnlineOrderingSetup.LoadExistingOperatingHours();
            }
            catch (Exception e)
            {
                // The error is written to the log before rethrowing, so the failure is recorded
                // even if a caller further up handles it.
                Utils.WriteLog(e, Utils.LogType.ERROR);
                throw e;
            }
        }

        /// <summary>
        /// Passes the reservation ID, the group reservation ID and both flags straight to
        /// SdhGroupReservation.ChangeGroupTentative and returns its boolean unchanged.
        /// </summary>
        [HttpGet]
        public bool ChangeGroupTentative(int pResID, int pGroupResID, bool pIsTentative, bool pStatusChanged)
        {
            try
            {
                return SdhGroupReservation.ChangeGroupTentative(pResID, pGroupResID, pIsTentative, pStatusChanged);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ERROR);
                throw e;
            }
        }

        /*Month End Report... BEGIN*/
        [HttpGet]
        public AccountingExportStruct GetAcountingSummaryData(ReportAccountingType pType, int pReconID)
        {
            // Loads the accounting summary struct for reconciliation pReconID and type pType;
            // TrailBalanceReport, AccountingSummaryDeposits and AccountingSummaryExportPrintReport
            // call this same SdlMonthEnds method before shaping rows.
            try
            {
                return SdlMonthEnds.GetAcountingSummaryData(pType, pReconID);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ERROR);
                throw e;
            }
        }

        /// <summary>
        /// Returns the account numbers that SdlAccount reports as duplicated.
        /// </summary>
        [HttpGet]
        public List<string> GetDuplicateAccNumbers()
        {
            try
            {
                return SdlAccount.GetDuplicateAccNumbers();
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ERROR);
                throw e;
            }
        }

        /// <summary>
        /// The complex AccountingExportBalances argument is bound from the request body, which Web
        /// API does by default for complex types on a POST; data comes from SdlAccountingExports,
        /// the same source AccountingSummaryDeposits uses for the EXPORT type.
        /// </summary>
        [HttpPost]
        public AccountingExportStruct GetAcountingExportParamReportData(int pReconID, AccountingExportBalances pBalances, DateTime pDateExported)
        {
            try
            {
                return SdlAccountingExports.GetAccountingExportData(pReconID, pBalances, pDateExported);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ERROR);
                throw e;
            }
        }

        /// <summary>
        /// Returns month-end rows for the table view; pFrom is forwarded untouched and interpreted
        /// by MonthEndAnalysisClass.loadMonthEnds.
        /// </summary>
        [HttpGet]
        public List<MonthEndAnalysisClass.MonthEndDataTableModel> loadMonthEnds(int pFrom)
        {
            try
            {
                return MonthEndAnalysisClass.loadMonthEnds(pFrom);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ERROR);
                throw e;
            }
        }

        /// <summary>
        /// Calls the single-argument GenerateBalances overload for the given month end;
        /// GenerateBalances1 covers the overload that also takes a balance.
        /// </summary>
        [HttpGet]
        public bool GenerateBalances(int pMonthEndID)
        {
            try
            {
                return MonthEndAnalysisClass.GenerateBalances(pMonthEndID);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ERROR);
                throw e;
            }
        }
        /// <summary>
        /// Separate action name for the three-argument GenerateBalances overload, which receives an
        /// explicit balance and whether it is the opening balance.
        /// </summary>
        [HttpGet]
        public bool GenerateBalances1(int pMonthEndID, decimal pBalance, bool pIsOpenBalance)
        {
            try
            {
                return MonthEndAnalysisClass.GenerateBalances(pMonthEndID, pBalance, pIsOpenBalance);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ERROR);
                throw e;
            }
        }

        [HttpGet]
        public bool doMonthEnd(int pMonthEndID, DateTime pMonthEndDate, bool pDetailedRadioButton, MonthEndFilter pMonthEndFilter, bool pAccountSummaryButton, int pActiveUserID)
        {
            try
            {
                // isnew must be captured before the call, because doMonthEnd takes pMonthEndID by
                // ref and may replace it; e.g. sending 0 yields isnew true even if the call then
                // sets pMonthEndID to a stored ID.
                bool isnew = pMonthEndID <= 0;
                // On return pMonthEndID holds whatever ID doMonthEnd left in it, and that value is
                // what the report below uses.
                bool output = MonthEndAnalysisClass.doMonthEnd(ref pMonthEndID, pMonthEndDate, pDetailedRadioButton, pMonthEndFilter, pAccountSummaryButton, pActiveUserID);

                // Detailed mode sends the filter as an int with both summary flags false; summary
                // mode sends true, the account-summary choice and filter 0. Both branches pass the
                // isnew flag captured earlier.
                if (pDetailedRadioButton)
                {
                    new ViewSelected().ViewSelectedReport(pMonthEndID, false, false, (int)pMonthEndFilter, isnew);
                }
                else
                {
                    new ViewSelected().ViewSelectedReport(pMonthEndID, true, pAccountSummaryButton, 0, isnew);
                }
                // The report call does not change the result; the method returns what doMonthEnd
                // returned.
                return output;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.ERROR);
                throw ex;
            }
        }

        [HttpGet]
        public bool AllowMonthEndPreCheck()
        {
            try
            {
                bool output = false;
                // True as soon as any SdlMonthEnds row has a GLDateCreated; an empty table or rows
                // without that date give false.
                if (Utils.CountRows("SdlMonthEnds", "" +
                    " WHERE GLDateCreated IS NOT NULL") > 0)
                {
                    output = true;
                }
                return output;

            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ERROR);
                throw e;
            }
        }
        [HttpGet]
        public bool GenerateMonthEndCheck()
        {
            try
            {
                bool output = false;
                // Opposite sense to AllowMonthEndPreCheck: true only when the count of
                // SdlMonthEnds rows with a MonthEndID is zero.
                if (Utils.CountRows("SdlMonthEnds", "WHERE MonthEndID IS NOT NULL") <= 0)
                {
                    output = true;
                }
                return output;
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ERROR);
                throw e;
            }
        }
        [HttpGet]
        public bool AllowMontEndNotPreCheck(DateTime pCompareMonthDate)
        {
            try
            {
                bool output = false;
                // The cutoff is one month later minus one day, keeping the time of day: 1 March
                // gives 31 March, 15 March gives 14 April. The result is true when any POS tab
                // created strictly before that moment is still open, so with a midnight input a
                // tab created during 31 March itself is not counted.
                if (Utils.CountRows("SdPosTabs", pCompareMonthDate.AddMonths(1).AddDays(-1), "" +
                    "WHERE DateCreated < @Date " +
                    "AND Closed=" + DatabaseHandler.SQLBoolean(false), "@Date") > 0)
                {
                    output = true;
                }

                return output;
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ERROR);
                throw e;
            }
        }

        [HttpGet]
        public ResponseStruct allowMonthEndPreCheckLoadData(DateTime pCompareMonthDate, bool preCheck)
        {
            // Forwards the compare date and the preCheck flag to MonthEndAnalysisClass, which
            // builds the ResponseStruct the screen shows for the pre-check case.
            try
            {
                return MonthEndAnalysisClass.allowMonthEndPreCheckLoadData(pCompareMonthDate, preCheck);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ERROR);
                throw e;
            }
        }
        [HttpGet]
        public ResponseStruct allowMonthEndNotPreCheckLoadData(DateTime pCompareMonthDate, bool preCheck)
        {
            // Same arguments as allowMonthEndPreCheckLoadData, but routed to the not-pre-check
            // loader in MonthEndAnalysisClass.
            try
            {
                return MonthEndAnalysisClass.allowMonthEndNotPreCheckLoadData(pCompareMonthDate, preCheck);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ERROR);
                throw e;
            }
        }

        [HttpGet]
        public DateTime getCurrentMonthEndDate()
        {
            // Returns the current month-end date as MonthEndAnalysisClass works it out; nothing is
            // computed here.
            try
            {
                return MonthEndAnalysisClass.getCurrentMonthEndDate();
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ERROR);
                throw e;
            }
        }
        [HttpGet]
        public DateTime getMonthEndDateTime(DateTime pDate)
        {
            // Maps pDate to the month-end date and time MonthEndAnalysisClass derives from it.
            try
            {
                return MonthEndAnalysisClass.getMonthEndDateTime(pDate);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ERROR);
                throw e;
            }
        }

        [HttpGet]
        public bool UnallocatedPaymentsOrExpensesExist(DateTime pMonthEndDate, string pAccID)
        {
            try
            {
                // pAccID is passed as an out argument, so the value sent by the client is never
                // read; SdlMonthEnds assigns it and only the boolean reaches the caller.
                return SdlMonthEnds.UnallocatedPaymentsOrExpensesExist(pMonthEndDate, out pAccID);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ERROR);
                throw e;
            }
        }

        [HttpGet]
        public DateTime GetLastMonthEndDate()
        {
            try
            {
                // Returns the date of the last month end as reported by MonthEndAnalysisClass.
                return MonthEndAnalysisClass.GetLastMonthEndDate();
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ERROR);
                throw e;
            }
        }

        /*Month End Report... END*/

        [HttpPost]
        public List<DayEndAnalysisClass.DayEndDataTableModel> loadDayEnds(int pFrom, string pSpecialText)
        {
            // POST with two simple arguments, which Web API binds from the URI by default; pFrom
            // and pSpecialText go unchanged to DayEndAnalysisClass.loadDayEnds.
            try
            {
                return DayEndAnalysisClass.loadDayEnds(pFrom, pSpecialText);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ERROR);
                throw e;
            }
        }

        /// <summary>
        /// Returns the day-end force-days setting for the given venue as an int.
        /// </summary>
        [HttpGet]
        public int GetDayEndForceDays(int pVenueID)
        {
            try
            {
                return DayEndAnalysisClass.GetDayEndForceDays(pVenueID);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ERROR);
                throw e;
            }
        }

        /// <summary>
        /// Returns the date of the most recent day end from DayEndAnalysisClass.
        /// </summary>
        [HttpGet]
        public DateTime getLastDayEndDate()
        {
            try
            {
                return DayEndAnalysisClass.getLastDayEndDate();
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ERROR);
                throw e;
            }
        }

        /// <summary>
        /// pUserID defaults to -1 when the query string omits it; Cashup.AnyOutstandingCashups
        /// decides how -1 is treated.
        /// </summary>
        [HttpGet]
        public bool AnyOutstandingCashups(int pUserID = -1)
        {
            try
            {
                return Cashup.AnyOutstandingCashups(pUserID);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ERROR);
                throw e;
            }
        }

        [HttpGet]
        public bool ConsolidateCashupPosCheck()
        {

            try
            {
                // True when any POS tab is still open, with no date limit, unlike
                // DayEndClosePosTabs which only counts tabs up to a given date.
                return Utils.CountRows("SdPOSTabs", "WHERE Closed=" + DatabaseHandler.SQLBoolean(false)) > 0;
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ERROR);
                throw e;
            }
        }

        [HttpGet]
        public string getFirstandLastNameFromCache(int pUserID)
        {
            try
            {
                // The name comes from SdlCache, so it reflects whatever the cache held at its last
                // reload.
                return SdlCache.GetUserFirstLastName(pUserID);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ERROR);
                throw e;
            }

        }//getFirstandLastNameFromCache

        [HttpGet]
        public Cashup.cashupcheckModel doCashUpCheck(int pUserID, decimal ptotalCashOnHand, int pCashUpID)
        {
            try
            {
                Cashup.cashupcheckModel model = new Cashup.cashupcheckModel();
                // pCashUpID is used only as the out target: DoCashUp overwrites the incoming query
                // value, and the ID it assigns is copied into the model so the client gets both
                // the success flag and the cash-up ID.
                model.doCashupChecked = Cashup.DoCashUp(pUserID, ptotalCashOnHand, out pCashUpID);
                model.cashUpID = pCashUpID;
                return model;
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ERROR);
                throw e;
            }
        }

        [HttpGet]
        public int getNewConsolidatedCashupNumber()
        {
            try
            {
                // Unlike most actions here, a failure is rethrown without being written to the
                // log.
                return Cashup.getNewConsID();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        [HttpGet]
        public bool addConsolidatedID(int pConsCashUpID, int pCashUpID, int pActiveUserID)
        {
            try
            {
                // Returns true whenever addConsolidatedID completes; a failure propagates without
                // being logged here, so false is never returned.
                Cashup.addConsolidatedID(pConsCashUpID, pCashUpID, pActiveUserID);
                return true;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        [HttpGet]
        public bool DayEndhasProvisionalConfirmed(bool pIncludeAccom, DateTime pDate)
        {
            try
            {
                bool output = false;
                // With accommodation included the cutoff is pDate as given; otherwise it is
                // midnight of the previous day, e.g. 10 June 14:00 becomes 9 June 00:00. It counts
                // active reservations arriving by the cutoff that are either not no-shows with a
                // status at or below PROVISIONAL by numeric value, or are no-shows that are
                // neither checked in nor checked out.
                if (Utils.CountRows("SdReservations", pIncludeAccom ? pDate : pDate.AddDays(-1).Date, " WHERE" +
                     " isActive = " + DatabaseHandler.SQLBoolean(true) + " AND" +
                     " ((ReservationStatusID <= " + (int)ResStatus.PROVISIONAL + "AND NoShow = " + DatabaseHandler.SQLBoolean(false) + ") OR" +
                     " (ReservationStatusID <> " + (int)ResStatus.CHECKEDIN + " AND ReservationStatusID <> " + (int)ResStatus.CHECKEDOUT + " AND NoShow = " + DatabaseHandler.SQLBoolean(true) + "))" +
                     " AND DateArrival <= @Date", "@Date") > 0)
                {
                    output = true;

                }
                return output;
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ERROR);
                throw e;
            }
        }

        [HttpGet]
        public bool DayEndhasUnprocessedSales()
        {
            try
            {
                bool output = false;
                // Counts transactions effective up to now that are not yet in a sales
                // reconciliation, not cancelled, not stock-updated and not POS-printed, whose
                // product is a stock item of a department-type product type and whose category is
                // a department type that is not a minibar. Any match means true.
                if (Utils.CountRows("SdTransactions T", DateTime.Now, " WHERE T.SalesReconID IS NULL AND T.Cancel_TransactionID IS NULL AND T.DateEffective <= @DateEffective " +
                    "AND T.StockUpdated=" + DatabaseHandler.SQLBoolean(false) + " AND T.IsPOSPrinted=" + DatabaseHandler.SQLBoolean(false) +
                    " AND (SELECT SdlProducts.StockItem FROM SdlProducts WHERE SdlProducts.ProductID = T.ProductID)=" + DatabaseHandler.SQLBoolean(true) +
                    " AND (SELECT SdlProductTypes.IsMiniBar FROM SdlProductTypes WHERE SdlProductTypes.ProductTypeType=" + (int)ProductTypeType.Department + " AND SdlProductTypes.ProductTypeID=T.CategoryID)=" + DatabaseHandler.SQLBoolean(false) +
                    " AND T.ProductID IN (SELECT SdlProducts.ProductID FROM SdlProducts WHERE SdlProducts.ProductTypeID " +
                    "IN (SELECT SdlProductTypes.ProductTypeID FROM SdlProductTypes WHERE SdlProductTypes.ProductTypeType=" + (int)ProductTypeType.Department + "))", "@DateEffective") > 0)
                {
                    output = true;
                }
                return output;
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ERROR);
                throw e;
            }
        }

        [HttpGet]
        public int GetnextValueSequence(string pSequenceName)
        {
            try
            {
                // Returns SdlSequence's next value for the named sequence.
                return SdlSequence.GetNextValue(pSequenceName);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ERROR);
                throw e;
            }
        }

        [HttpPost]
        public bool UpdateDayEndID(int pReconID, bool pIncludeAccomm, DateTime pReconDate, int pCreatedUserID, bool pDoClosingStock, int pActiveUserID, DayEndAnalysisClass.outputModel pDEnd)
        {
            try
            {
                // The day end is recorded first; the activity log entry below is written only if
                // this call does not throw.
                SdlMonthEnds.UpdateDayEndID(pReconID, pIncludeAccomm, pReconDate, pCreatedUserID, pDoClosingStock);
                // The closing-stock wording follows pDEnd.DoClosingStock, while UpdateDayEndID
                // above received pDoClosingStock. The accommodation date is pReconDate when
                // included, else the day before, e.g. 5 March prints "05 March" or "04 March".
                SdlActivityLog.AddActivity("User performed Day-end #" + pReconID.ToString() + (pDEnd.DoClosingStock ? " with a closing stock." : " without a closing stock.") +
                    " Accommodation up to the " + (pIncludeAccomm ? pReconDate.ToString("dd MMMM") : pReconDate.AddDays(-1).ToString("dd MMMM")) + " was included in the Day-end.", SdlUtils.Enums.ActivityCategory.DAYEND,
                    -1, pActiveUserID);
                return true;
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ERROR);
                throw e;
            }
        }

        [HttpGet]
        public bool DayEndhasActiveOut()
        {
            try
            {
                // True when any active reservation has CHECKEDOUT status.
                return Utils.CountRows("SdReservations", " WHERE isActive = " + DatabaseHandler.SQLBoolean(true) + " AND ReservationStatusID = " + (int)ResStatus.CHECKEDOUT) > 0;
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ERROR);
                throw e;
            }
        }

        [HttpGet]
        public bool DayEndClosePosTabs(DateTime pDate)
        {
            try
            {
                // Only counts and changes no data: true when any open tab was created on or before
                // pDate, including its time of day.
                return Utils.CountRows("SdPosTabs", pDate, "WHERE Closed=" + DatabaseHandler.SQLBoolean(false) + " AND DateCreated <= @Date", "@Date") > 0;
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ERROR);
                throw e;
            }
        }

        [HttpGet]
        public bool DayEndGenTransButton(int pActiveUserID)
        {
            try
            {
                // Returns DayEndAnalysisClass's answer for the given active user.
                return DayEndAnalysisClass.DayEndGenTransButton(pActiveUserID);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ERROR);
                throw e;
            }
        }

        [HttpGet]
        public AccountingReconStruct GetDepositLedgerReportData(int pReconID)
        {
            try
            {
                // Always passes true as the second argument, as the debtor, guest and deposit
                // print reports below also do.
                return SdlMonthEnds.GetDepositLedgerReportData(pReconID, true);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ERROR);
                throw e;
            }
        }


        /* Day-End Report ... BEGIN */
        #region Day-End Report

        [HttpGet] // Called from Day-End
        public DayEndAnalysisClass.TrailBalanceModel TrailBalanceReport(int pReconID, ReportAccountingType AccountingType)
        {
            // Builds the summary struct afresh for each request and hands it, with the same recon
            // ID and type, to DayEndAnalysisClass to produce the trial balance model.
            try
            {
                AccountingExportStruct struc = SdlMonthEnds.GetAcountingSummaryData(AccountingType, pReconID);
                return DayEndAnalysisClass.TrailBalanceReport(struc, pReconID, AccountingType);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ERROR);
                throw e;
            }
        }
        
        [HttpPost]
        public List<DayEndAnalysisClass.TrailBalanceRow> TrailBalancePrintReportSubItems(DayEndAnalysisClass.TrailBalanceRow pItem, int pReconID, ReportAccountingType AccountingType)
        {
            // The clicked TrailBalanceRow comes in the POST body; unlike TrailBalanceReport, no
            // summary struct is loaded here, so DayEndAnalysisClass works from the row, recon ID
            // and type alone.
            try
            {
                return DayEndAnalysisClass.TrailBalancePrintReportSubItems(pItem, pReconID, AccountingType);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ERROR);
                throw e;
            }
        }

        #endregion
        #region Account summary Report

        [HttpPost]
        public List<DayEndAnalysisClass.AccountingSummaryDepositsModel> AccountingSummaryDeposits(DayEndAnalysisClass.AccountingSummaryDepositsReportType pReportType, ReportAccountingType AccountingType, int pReconID, AccountingExportBalances pBalances, DateTime pDateExported)
        {
            try
            {
                AccountingExportStruct struc;
                // EXPORT takes data from SdlAccountingExports, using the balances and export date;
                // every other type ignores pBalances and pDateExported and uses the SdlMonthEnds
                // summary.
                if (AccountingType == ReportAccountingType.EXPORT)
                {
                    struc = SdlAccountingExports.GetAccountingExportData(pReconID, pBalances, pDateExported);
                }
                else
                {
                    struc = SdlMonthEnds.GetAcountingSummaryData(AccountingType, pReconID);
                }
                return DayEndAnalysisClass.AccountingSummaryDeposits(struc, pReportType, AccountingType, pReconID);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ERROR);
                throw e;
            }

        }

        [HttpPost]
        public Object AccountingSummaryDepositsExport(DayEndAnalysisClass.AccountingSummaryDepositsReportType pReportType, List<DayEndAnalysisClass.AccountingSummaryDepositsModel> pReportdata)
        {
            try
            {
                // The report is built from rows the client already holds, with no new query;
                // GetBytes' result is returned typed as Object.
                PostingDepositsReports rep = new PostingDepositsReports(pReportType, pReportdata);
                return rep.GetBytes();
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ERROR);
                throw e;
            }

        }

        [HttpGet]
        public DayEndAnalysisClass.AccountingSummaryExportModel AccountingSummaryExportPrintReport(int pReconID, ReportAccountingType AccountingType, bool pDisplayRevCentres)
        {
            try
            {
                // Same two-step pattern as TrailBalanceReport; pDisplayRevCentres only reaches the
                // shaping step, not the data load.
                AccountingExportStruct struc = SdlMonthEnds.GetAcountingSummaryData(AccountingType, pReconID);
                return DayEndAnalysisClass.AccountingSummaryExportPrintReport(struc, pReconID, AccountingType, pDisplayRevCentres);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ERROR);
                throw e;
            }
        }

        [HttpPost]
        public List<DayEndAnalysisClass.AccountingSummaryExportRow> AccountingSummaryExportPrintReportSubItems(DayEndAnalysisClass.AccountingSummaryExportRow pItem, int pReconID, ReportAccountingType AccountingType, bool pDisplayRevCentres)
        {
            try
            {
                // Expands one export row into its child rows; the revenue-centre flag is forwarded
                // so children match the parent view.
                return DayEndAnalysisClass.AccountingSummaryExportPrintReportSubItems(pItem, pReconID, AccountingType, pDisplayRevCentres);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ERROR);
                throw e;
            }
        }

        #endregion
        #region Debtor Ledger Report

        [HttpGet]
        public DayEndAnalysisClass.DebtorLedgerModel DebtorprintReport(int pReconID)
        {
            try
            {
                // Loads debtor ledger data for the recon, then DayEndAnalysisClass turns it into
                // the printable model.
                AccountingReconStruct struc = SdlMonthEnds.GetDebtorLedgerReportData(pReconID, true);
                return DayEndAnalysisClass.DebtorprintReport(struc, pReconID);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ERROR);
                throw e;
            }
        }

        [HttpPost]
        public List<DayEndAnalysisClass.DebtorLedgerRow> DebtorLedgerPrintReportSubItems(DayEndAnalysisClass.DebtorLedgerRow pItem, int pReconID)
        {
            try
            {
                // Expands the posted debtor row into its child rows for the same reconciliation.
                return DayEndAnalysisClass.DebtorLedgerPrintReportSubItems(pItem, pReconID);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ERROR);
                throw e;
            }
        }

        #endregion
        #region Guest Ledger Report

        [HttpGet]
        public DayEndAnalysisClass.GuestLedgerModel GuestLedgerPrintReport(int pReconID)
        {
            try
            {
                // Loads guest ledger data for the recon, then shapes it into the guest ledger
                // model.
                AccountingReconStruct struc = SdlMonthEnds.GetGuestLedgerReportData(pReconID, true);
                return DayEndAnalysisClass.GuestLedgerPrintReport(struc, pReconID);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ERROR);
                throw e;
            }
        }

        [HttpPost]
        public List<DayEndAnalysisClass.GuestLedgerRow> GuestLedgerPrintReportSubItems(DayEndAnalysisClass.GuestLedgerRow pItem, int pReconID)
        {
            try
            {
                // Expands the posted guest ledger row into its child rows.
                return DayEndAnalysisClass.GuestLedgerPrintReportSubItems(pItem, pReconID);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ERROR);
                throw e;
            }
        }

        #endregion
        #region Depost Ledger Report

        [HttpGet]
        public DayEndAnalysisClass.DepositLedgerModel DepositLedgerPrintReport(int pReconID)
        {
            try
            {
                // Loads the same deposit ledger struct as GetDepositLedgerReportData, but returns
                // it shaped into the printable model instead of raw.
                AccountingReconStruct struc = SdlMonthEnds.GetDepositLedgerReportData(pReconID, true);
                return DayEndAnalysisClass.DepositLedgerPrintReport(struc, pReconID);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ERROR);
                throw e;
            }
        }

        [HttpPost]
        public List<DayEndAnalysisClass.DepositLedgerRow> DepositLedgerprintReportSubItems(DayEndAnalysisClass.DepositLedgerRow pItem, int pReconID)
        {
            try
            {
                // Expands the posted deposit ledger row into its child rows.
                return DayEndAnalysisClass.DepositLedgerPrintReportSubItems(pItem, pReconID);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ERROR);
                throw e;
            }
        }
        #endregion
        /* Day-End Report ... END */

        [HttpGet]
        public ResponseStruct doCashUp(int pUserID)
        {
            try
            {
                // Unlike doCashUpCheck, this takes only the user and no cash-on-hand amount, and
                // returns Cashup.doCashUp's ResponseStruct.
                return Cashup.doCashUp(pUserID);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ERROR);
                throw e;
            }
        }

        [HttpPost]
        public List<CashupManagement.ManagementUsersData> LoadPerUserCashUp(int pUserID, string pUserDesc, DateTime pDate, List<int> pUsers)
        {
            try
            {
                // POST so the pUsers ID list can travel in the body; every argument passes
                // unchanged to CashupManagement.
                return CashupManagement.LoadPerUserCashUp(pUserID, pUserDesc, pDate, pUsers);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ERROR);
                throw e;
            }
        }

        [HttpPost]
        public List<CashupManagement.ManagementUsersData> LoadSummarizedUserCashUps(int pUserID, string pUserDesc, DateTime pFromDate, DateTime pToDate, List<int> pUsers)
        {
            try
            {
                // Same shape as LoadPerUserCashUp, but summarises over the pFromDate to pToDate
                // range instead of one date.
                return CashupManagement.LoadSummarizedUserCashUps(pUserID, pUserDesc, pFromDate, pToDate, pUsers);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ERROR);
                throw e;
            }
        }

        [HttpGet]
        public List<CashupManagement.CashUpManagementDetailedModel> loadDetailedCashUpManagement(int pcashUpID)
        {
            try
            {
                // Returns the detail lines for one cash-up ID.
                return CashupManagement.loadDetailedCashUpManagement(pcashUpID);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ERROR);
                throw e;
            }
        }
        [HttpGet]
        public List<CashupManagement.SearchUserComboModel> loadCashupManagementUsers()
        {
            try
            {
                // Backed by CashupManagement.loadCashupUsers, not by
                // Cashup.loadCashupSearchUserComboBox, which fills the cash-up screen's own user
                // list.
                return CashupManagement.loadCashupUsers();
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ERROR);
                throw e;
            }
        }

        [HttpGet]
        public List<Cashup.CashOnHandModel> PopulateCashOnHand()
        {
            try
            {
                // Returns the cash-on-hand rows Cashup builds for entry on the cash-up screen.
                return Cashup.PopulateCashOnHand();
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ERROR);
                throw e;
            }
        }

        [HttpGet]
        public bool CashupButtonEnabled(int pUserID)
        {
            try
            {
                // Returns whether Cashup allows the cash-up button for this user.
                return Cashup.CashupButtonEnabled(pUserID);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ERROR);
                throw e;
            }
        }

        [HttpGet]
        public List<Cashup.UsersModel> LoadCashUpUsers()
        {
            try
            {
                // Returns the user list Cashup builds for the cash-up screen.
                return Cashup.LoadCashUpUsers();
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ERROR);
                throw e;
            }
        }

        [HttpGet]
        public List<Cashup.SearchUserComboModel> loadCashupSearchUserComboBox()
        {
            try
            {
                // Returns the entries for the cash-up user search box.
                return Cashup.loadCashupSearchUserComboBox();
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ERROR);
                throw e;
            }
        }

        [HttpGet]
        public List<Cashup.HistoryCashupModel> LoadHistoryCashups(bool pIgnore, int pCashUpSearchID, int pUserIDSearch, DateTime pFromDate, DateTime pToDate)
        {
            try
            {
                // All five search arguments, including pIgnore, pass unchanged to
                // Cashup.LoadHistoryCashups.
                return Cashup.LoadHistoryCashups(pIgnore, pCashUpSearchID, pUserIDSearch, pFromDate, pToDate);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ERROR);
                Utils.WriteLog(e, Utils.LogType.ERROR);
                throw e;
            }
        }

        [HttpGet]
        public List<Cashup.TransactionModel> LoadCashupTransactions(int pUserID, int pCashUpID, bool pExcludeCheckBox, bool pDetailRadioButton, bool pSummaryRadioButton)
        {
            try
            {
                // The exclude, detail and summary flags are the screen's control states, passed
                // unchanged to Cashup.
                return Cashup.LoadCashupTransactions(pUserID, pCashUpID, pExcludeCheckBox, pDetailRadioButton, pSummaryRadioButton);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ERROR);
                throw e;
            }
        }

        [HttpGet]
        public SdlVenueInfo GetActiveVenue()
        {
            try
            {
                // Returns the venue held in SdlCache.ActiveVenue, as of the cache's last reload.
                return SdlCache.ActiveVenue;
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ERROR);
                throw e;
            }
        }

        [HttpGet]
        public bool AllowInvoiceCancel(int pInvoiceID)
        {
            try
            {
                // Returns whether SdhInvoice allows the invoice to be cancelled.
                return SdhInvoice.AllowCancel(pInvoiceID);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ERROR);
                throw e;
            }
        }

        [HttpGet]
        public ResponseStruct CreateCreditNoteOnInvoice(int pInvID, int pActiveUserID)
        {
            try
            {
                // Creates a credit note against invoice pInvID for the active user; the outcome
                // comes back in SdhInvoice's ResponseStruct.
                return SdhInvoice.CreateCreditNoteOnInvoice(pInvID, pActiveUserID);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ERROR);
                throw e;
            }
        }

        [HttpGet]
        public ResponseStruct RemoveAllocationOnInvoice(int pInvoiceID)
        {
            try
            {
                // Removes the invoice's allocation through SdhInvoice and returns its
                // ResponseStruct unchanged.
                return SdhInvoice.RemoveAllocationOnInvoice(pInvoiceID);
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.ERROR);
                throw e;
            }
        }
    }
}
