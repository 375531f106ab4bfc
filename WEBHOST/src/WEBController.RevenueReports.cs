/*
 * Exposes report generation, day-end printing, cash-up reports and point-of-sale lookups as Web
 * API actions on a partial controller. Each action forwards its parameters unchanged to a report
 * class from the TorteBex namespaces or to a static helper in SdlUtils or StandalonePOS, and
 * returns what that call produces. The report object is created inside the action, so no report
 * instance is kept from one request to the next. Every action wraps its call in a try/catch that
 * writes the exception to the error log through SBase.Utils.WriteLog before rethrowing. Only the
 * two byte-array exports and the per-unit price lookup add steps of their own.
 */
using System;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Script.Serialization;
using System.Web.UI;

namespace WEBHOST
{
    using System.Collections.Generic;
    using System.Net.Http.Headers;
using System.Web.Http;

    using Newtonsoft.Json;

    using SBase;

    using TorteBex.Reservations;
    using TorteBex.Revenue;
    using TorteBex.Day_End;
    using TorteBex.SystemReports;
    using TorteBex.Transactions;

    using SdlUtils;


    public partial class WEBController : ApiController
    {
        #region ProcessRequest
        /// <summary>
        /// Routes a POST to ReservationBy.ReservationByRoomTypeReport. Under Web API's default
        /// binding, the dates, room type id and report-server flag come from the URI, and the
        /// ReservationByStruct comes from the request body.
        /// </summary>
        [HttpPost]
        public object GenerateReservationByRoomTypeReport(
            DateTime pStartDate
            , DateTime pEndDate
            , int pRoomType
            , bool pUseRepServer
            , ReservationByStruct pReservationByStruct)
        {
            // The catch below logs at error level and then rethrows the same exception object, so
            // the caller still sees its original type. The actions that use throw ex all follow
            // this pattern.
            try
            {
                // A new ReservationBy is built for this call only. Its result is returned as
                // object, so the serializer emits whatever runtime type the report class gives
                // back.
                return new TorteBex.Reservations.ReservationBy().ReservationByRoomTypeReport(pStartDate, pEndDate, pRoomType, pUseRepServer, pReservationByStruct);
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw ex;
            }
        }

        /// <summary>
        /// Differs from the room-type action only by the pIncCompTypes flag. The arguments reach
        /// ReservationByTypeReport in the same order as this signature.
        /// </summary>
        [HttpPost]
        public object GenerateReservationByTypeReport(
            DateTime pStartDate
            , DateTime pEndDate
            , int pType
            , bool pUseRepServer
            , bool pIncCompTypes
            , ReservationByStruct pReservationByStruct)
        {
            try
            {
                // The type id is forwarded without a range check. How zero or a missing id is
                // handled depends on ReservationByTypeReport, not on this action.
                return new TorteBex.Reservations.ReservationBy().ReservationByTypeReport(pStartDate, pEndDate, pType, pUseRepServer, pIncCompTypes, pReservationByStruct);
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw ex;
            }
        }

        /// <summary>
        /// Country and province ids both go through unchanged. No check is made here that the
        /// province belongs to the country.
        /// </summary>
        [HttpPost]
        public object GenerateReservationByProvinceReport(
            DateTime pStartDate
            , DateTime pEndDate
            , int pCountry
            , int pProvince
            , bool pUseRepServer
            , ReservationByStruct pReservationByStruct)
        {
            try
            {
                return new TorteBex.Reservations.ReservationBy().ReservationByProvinceReport(pStartDate, pEndDate, pCountry, pProvince, pUseRepServer, pReservationByStruct);
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw ex;
            }
        }

        /// <summary>
        /// The four booleans pAll, pAccount, pCompany and pGuest are forwarded exactly as sent,
        /// with no check that they agree. A caller can set several at once and the report class
        /// decides how to treat them.
        /// </summary>
        [HttpPost]
        public object GenerateReservationByBookedByReport(
            DateTime pStartDate
            , DateTime pEndDate
            , int pBookedBy
            , bool pUseRepServer
            , bool pAll
            , bool pAccount
            , bool pCompany
            , bool pGuest
            , ReservationByStruct pResBookedByStruct)
        {
            try
            {
                // The struct parameter is named pResBookedByStruct here, but it has the same
                // ReservationByStruct type as the other reservation actions and lands in the last
                // argument position.
                return new TorteBex.Reservations.ReservationBy().ReservationByBookedByReport(pStartDate, pEndDate, pBookedBy, pUseRepServer, pAll, pAccount, pCompany, pGuest, pResBookedByStruct);
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw ex;
            }
        }

        /// <summary>
        /// Same shape as the booked-by action without the guest flag. The id parameter is still
        /// pBookedBy and goes to ReservationByPayResponsibilityReport as its third argument.
        /// </summary>
        [HttpPost]
        public object GenerateReservationByPayResponsibilityReport(
            DateTime pStartDate
            , DateTime pEndDate
            , int pBookedBy
            , bool pUseRepServer
            , bool pAll
            , bool pAccount
            , bool pCompany
            , ReservationByStruct pResBookedByStruct)
        {
            try
            {
                return new TorteBex.Reservations.ReservationBy().ReservationByPayResponsibilityReport(pStartDate, pEndDate, pBookedBy, pUseRepServer, pAll, pAccount, pCompany, pResBookedByStruct);
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw ex;
            }
        }

        /// <summary>
        /// Shows the revenue vs budget report.
        /// </summary>
        [HttpGet]
        public object GetRevenueCompareReport(int pRevenueID, DateTime pStartDate)
        {
            try
            {
                // Only a revenue id and one start date are given. Any period the comparison covers
                // is worked out inside RevenueCompare, because no end date reaches it.
                return new TorteBex.Revenue.RevenueCompare().GetRevenueCompareReport(pRevenueID, pStartDate);
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw ex;
            }
        }

        /// <summary>
        /// Because this is a GET, all five filters are bound from the query string. Revenue centre,
        /// category and product ids go to IncomeByRevenueCentreReport in that order.
        /// </summary>
        [HttpGet]
        public object GetIncomeRevCentreReport(
                                DateTime pStartDate,
                                DateTime pEndDate,
                                int pRevenueCentreID,
                                int pCategoryID,
                                int pProductID)
        {
            try
            {

                return new IncomeByRevenueCentre().IncomeByRevenueCentreReport(pStartDate, pEndDate, pRevenueCentreID, pCategoryID, pProductID);

            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw ex;
            }
        }

        [HttpGet]
        /// <summary>
        /// Gets the revenue budgets day ends.
        /// </summary>
        public List<DailyRevenueVSBudget.DayEndDetails> GetRevenueBudgetsDayEnds()
        {
            try
            {

                // The list from LoadDayEnds is returned with its declared element type, not as
                // object. Clients therefore receive DayEndDetails items serialized directly.
                return new DailyRevenueVSBudget().LoadDayEnds();

            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw ex;
            }
        }

        /// <summary>
        /// DailyRevenueDetails is a complex type, so it is read from the request body. It is the
        /// only input printRevenueVSBudget receives.
        /// </summary>
        [HttpPost]
        public object GetRevenueVSBudget(DailyRevenueVSBudget.DailyRevenueDetails pDailyRevenueDetails)
        {
            try
            {
                return new DailyRevenueVSBudget().printRevenueVSBudget(pDailyRevenueDetails);
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw ex;
            }
        }

        /// <summary>
        /// From this action on, most actions rethrow differently from the reservation ones. They
        /// wrap the error instead of rethrowing the caught object.
        /// </summary>
        [HttpPost]
        public object GenerateIncomeCompProductTypeReport(IncomeCompProductType.ReportParams pParams)
        {
            try
            {
                return new TorteBex.Revenue.IncomeCompProductType().IncomeCompProductTypeReport(pParams);
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                // The caller gets a new plain Exception holding the original message and the
                // original's inner exception, not the caught exception itself, so its specific
                // type and stack are not visible above this action. The log entry written just
                // before still records the full original exception.
                throw new Exception(ex.Message, ex.InnerException);

            }

        }

        /// <summary>
        /// pProductTypes is a list, so it binds from the body, while the two dates and the
        /// complimentary flag bind from the URI.
        /// </summary>
        [HttpPost]
        public object GenerateRevenueForecastReport(DateTime pStartDate, DateTime pEndDate, bool pComplimentary, List<SdlUtils.Structs.TypeStruct> pProductTypes)
        {
            try
            {
                // Forecast receives the product-type list as sent. An empty list is passed through
                // rather than rejected here.
                return new TorteBex.Revenue.Forecast().RevenueForecastReport(pStartDate, pEndDate, pComplimentary, pProductTypes);
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw new Exception(ex.Message, ex.InnerException);
            }
        }

        /// <summary>
        /// Takes the report's own nested ReportParams type as a single body parameter, so every
        /// filter for the monthly product-type comparison arrives in one object.
        /// </summary>
        [HttpPost]
        public object GenerateIncomeCompProductTypeMonthlyReport(IncomeCompProductTypeMonthly.ReportParams pParams)
        {
            try
            {
                return new TorteBex.Revenue.IncomeCompProductTypeMonthly().IncomeCompProductTypeMonthlyReport(pParams);
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw new Exception(ex.Message, ex.InnerException);
            }
        }

        /// <summary>
        /// Same single-parameter pattern with IncomeCompProductMonthly.ReportParams. The nested
        /// type belongs to that report class, not to the product-type variant above.
        /// </summary>
        [HttpPost]
        public object GetIncomeCompProductMonthlyReport(IncomeCompProductMonthly.ReportParams pParams)
        {
            try
            {
                return new TorteBex.Revenue.IncomeCompProductMonthly().IncomeCompProductMonthlyReport(pParams);
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw new Exception(ex.Message, ex.InnerException);
            }
        }

        /// <summary>
        /// Non-monthly product comparison. All its options travel inside
        /// IncomeCompProduct.ReportParams.
        /// </summary>
        [HttpPost]
        public object GetIncomeCompProductReport(IncomeCompProduct.ReportParams pParams)
        {
            try
            {
                return new TorteBex.Revenue.IncomeCompProduct().IncomeCompProductReport(pParams);
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw new Exception(ex.Message, ex.InnerException);
            }
        }

        /// <summary>
        /// Date range plus product-type list go to RoomIncomeIncludingRes. The list binds from the
        /// body, as in the forecast action.
        /// </summary>
        [HttpPost]
        public object GetRoomIncomeIclResReport(DateTime pStartDate, DateTime pEndDate, List<SdlUtils.Structs.TypeStruct> pProductTypes)
        {
            try
            {
                return new TorteBex.Revenue.RoomIncomeIncludingRes().RoomIncomeIncludingResReport(pStartDate, pEndDate, pProductTypes);
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw new Exception(ex.Message, ex.InnerException);
            }
        }

        /// <summary>
        /// Same inputs as the room-income action above, but sent to RoomIncomeSummarisedByRoom,
        /// which groups the output per room.
        /// </summary>
        [HttpPost]
        public object GetRoomIncomeSummarisedByRoomReport(DateTime pStartDate, DateTime pEndDate, List<SdlUtils.Structs.TypeStruct> pProductTypes)
        {
            try
            {
                return new TorteBex.Revenue.RoomIncomeSummarisedByRoom().RoomIncomeSummarisedByRoomReport(pStartDate, pEndDate, pProductTypes);
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw new Exception(ex.Message, ex.InnerException);
            }
        }

        /// <summary>
        /// Reuses the ReservationByStruct from the reservation reports, so a filter built for those
        /// can be sent here unchanged.
        /// </summary>
        [HttpPost]
        public object GenerateTotalRevSelectedPeriodReport(DateTime pStartDate, DateTime pEndDate, TorteBex.Reservations.ReservationByStruct pReservationByStruct)
        {
            try
            {
                return new TorteBex.Revenue.TotalRevenueSelected().TotalRevenueSelectedReport(pStartDate, pEndDate, pReservationByStruct);
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw new Exception(ex.Message, ex.InnerException);
            }
        }

        /// <summary>
        /// Uses the ManagementByDepartmentNew constructor overload that takes two dates and a flag.
        /// The report is produced by GetViewer, not by a method that takes arguments.
        /// </summary>
        [HttpPost]
        public object GenerateManageByDepartmentReport(DateTime pStartDate, DateTime pEndDate, bool pEffective, bool pBank)
        {
            try
            {
                // pEffective goes in as the third constructor argument, and the fourth argument is
                // the literal false. The recon-id form in the Day End region does the same.
                return new TorteBex.Day_End.ManagementByDepartmentNew(pStartDate, pEndDate, pEffective, false).GetViewer();
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw new Exception(ex.Message, ex.InnerException);
            }
        }

        [HttpGet]      
        public object GenerateRevenueByProductTypeReport(DateTime pStartDate)
        {
            try
            {
                // A single start date is the only input. The span the product-type revenue covers
                // is decided by ByProductType.
                return new TorteBex.Revenue.ByProductType().ByProductTypeReport(pStartDate);
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw new Exception(ex.Message, ex.InnerException);
            }
        }

        [HttpGet]
        public object GetIncomeAnalRoomReport(DateTime pStartDate, bool pComplimentary, bool pGhostHouse, bool pHourly, bool pTaxInclusive)
        {
            try
            {
                // Four display flags are forwarded in order after the date: complimentary, ghost
                // house, hourly and tax inclusive. Swapping their order in the call would silently
                // change the report's meaning.
                return new TorteBex.Revenue.IncomeAnalByRoom().IncomeAnalByRoomReport(pStartDate, pComplimentary, pGhostHouse, pHourly, pTaxInclusive);
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw new Exception(ex.Message, ex.InnerException);
            }
        }

        [HttpGet]
        public object GetCashFlowForecastReport(DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                // Forwards the date range to CashFlowForecast. No check is made that pEndDate is
                // not before pStartDate.
                return new TorteBex.Revenue.CashFlowForecast().CashFlowForecastReport(pStartDate, pEndDate);
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw new Exception(ex.Message, ex.InnerException);
            }
        }

        [HttpGet]
        public object GetRevByProductReport(DateTime pStartDate)
        {
            try
            {
                // Start date only, like the product-type revenue report.
                return new TorteBex.Revenue.RevenueByProduct().RevenueByProductReport(pStartDate);
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw new Exception(ex.Message, ex.InnerException);
            }
        }

        [HttpPost]
        public object GetTotalRevAlternativeDisplayReport(DateTime pStartDate, DateTime pEndDate, TorteBex.Reservations.ReservationByStruct pReservationByStruct)
        {
            try
            {
                // Takes the same inputs as GenerateTotalRevSelectedPeriodReport, but goes to the
                // alternative-display class. Unlike that action, it rethrows the original
                // exception.
                return new TorteBex.Revenue.TotalRevenueSelectedAltDisp().TotalRevenueSelectedAltDispReport(pStartDate, pEndDate, pReservationByStruct);
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw ex;
            }
        }

        [HttpGet]
        public object GenerateRevenueProjectionsReport(DateTime pStartDate)
        {
            try
            {
                // Projections are driven from a single start date, forwarded unchanged.
                return new TorteBex.Revenue.IncomeProjections().IncomeProjectionsReport(pStartDate);
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw new Exception(ex.Message, ex.InnerException);
            }
        }

        /// <summary>
        /// The optional parameters let a caller omit the last three values. Web API then fills in
        /// the declared defaults: date search on, user id -1 and the empty table name.
        /// </summary>
        [HttpPost]
        public object GenerateEmployeeActivityLogReport(DateTime pStartDate, DateTime pEndDate, string pResID, int pSelectedCategory, bool pSearchDates = true, int pUserID = -1, string pTableName = "")
        {
            try
            {
                // pResID is a string and is forwarded as is. It is not parsed to a number here.
                return new TorteBex.SystemReports.EmployeeActivityLog().EmployeeActivityLogReport(pStartDate, pEndDate, pResID, pSelectedCategory, pSearchDates, pUserID, pTableName);
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw ex;
            }
        }

        [HttpPost]
        public object GenerateGRVCompareReport(string pOrderNumber, DateTime pDateReceived, string pSupplierName, bool pForSupplier)
        {
            try
            {
                // The order number, date received and supplier name identify the goods-received
                // record. pForSupplier is passed as the last argument.
                return new TorteBex.SystemReports.GRVComparison().GRVCompareReport(pOrderNumber, pDateReceived, pSupplierName, pForSupplier);
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw ex;
            }
        }

        [HttpGet]
        public object GenerateGratuityReport(DateTime pStartDate, DateTime pEndDate, bool pPaidGratuities)
        {
            try
            {
                // pPaidGratuities is forwarded as the only filter beyond the date range.
                return new TorteBex.Transactions.GratuitiesReport().GetGratuityReport(pStartDate, pEndDate, pPaidGratuities);
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw ex;
            }
        }

        [HttpGet]
        public object GetPerDayByProductReport(DateTime pStartDate, DateTime pEndDate, bool pIncInActive)
        {
            try
            {
                // pIncInActive decides in PerDayByProduct whether inactive products appear. This
                // action only passes it on.
                return new PerDayByProduct().PerDayByProductReport(pStartDate, pEndDate, pIncInActive);
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw ex;
            }
        }

        [HttpGet]
        public object GetSummarisedByResReport(DateTime pStartDate, DateTime pEndDate, bool pDeparture)
        {
            try
            {
                // pDeparture is forwarded after the date range to SummarisedByResDateReport. That
                // method decides which reservation date it selects on.
                return new SummarisedByResDate().SummarisedByResDateReport(pStartDate, pEndDate, pDeparture);
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw ex;
            }
        }

        [HttpGet]
        public object GetMontlhyAnalysisReport(DateTime pStartDate, bool pHeldBF, bool pReceived, bool pApplied, bool pHeldCF, bool pAccomIncome)
        {
            try
            {
                // The five booleans select the sections of the monthly analysis. They are passed
                // in declaration order, so the order here must match MonthlyAnalysisReport's
                // parameters.
                return new MonthlyAnalysis().MonthlyAnalysisReport(pStartDate, pHeldBF, pReceived, pApplied, pHeldCF, pAccomIncome);
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw ex;
            }
        }

        [HttpGet]
        public object GetReversedTransactionsReport(DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                // Forwards the date range to ReversedTransactions, which lists reversed
                // transactions for that period.
                return new ReversedTransactions().GetReversedTransactionsReport(pStartDate, pEndDate);
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw ex;
            }
        }

        [HttpGet]
        public object GetInhouseReservationsReport(DateTime pStartDate)
        {
            try
            {
                // The in-house report takes one date.
                return new InHouseReservation().InHouseReport(pStartDate);
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw ex;
            }
        }

        [HttpGet]
        public object GetTransactionLogReport(DateTime pStartDate, DateTime pEndDate, int pAccountID)
        {
            try
            {
                // The account id narrows the transaction log. Its meaning for zero or negative
                // values lies in TransactionsLog.
                return new TransactionsLog().GetTransactionLogReport(pStartDate, pEndDate, pAccountID);
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw ex;
            }
        }

        [HttpGet]
        public object GetPostedToReservationReport(DateTime pStartDate, DateTime pEndDate, int pUserID)
        {
            try
            {
                // pUserID filters postings to reservations by the user who made them, as decided
                // in PostedToReservations.
                return new PostedToReservations().GetPostedToReservationReport(pStartDate, pEndDate, pUserID);
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw ex;
            }
        }

        [HttpGet]
        public object GetPostedToAccountsReport(DateTime pStartDate, DateTime pEndDate, int pUserID)
        {
            try
            {
                // Mirrors the reservation-posting action, but for postings to accounts.
                return new PostedToAccounts().GetPostedToAccountsReport(pStartDate, pEndDate, pUserID);
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw ex;
            }
        }

        [HttpGet]
        public object GetCasualSalesReport(DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                // Forwards the date range to CasualSales.
                return new CasualSales().GetCasualSalesReport(pStartDate, pEndDate);
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw ex;
            }
        }

        [HttpGet]
        public object GetSummarisedByProdTypeReport(DateTime pStartDate, DateTime pEndDate, bool pMainCategory)
        {
            try
            {
                // pMainCategory is forwarded with the dates. It controls grouping inside
                // SummarisedByProdType.
                return new SummarisedByProdType().GetSummarisedByProdTypeReport(pStartDate, pEndDate,pMainCategory);
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw ex;
            }
        }

        [HttpGet]
        public object GetSummarisedByProductReport(DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                // Forwards the date range to SummarisedByProduct, with no extra filters.
                return new SummarisedByProduct().GetSummarisedByProductReport(pStartDate, pEndDate);
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw ex;
            }
        }

        [HttpGet]
        public object GetPerDayProdTypeReport(DateTime pStartDate, DateTime pEndDate, bool pIncludeInActive,bool pMainCategory)
        {
            try
            {
                // Takes both the inactive-product flag and the main-category flag, combining the
                // options of the per-day and summarised product-type reports.
                return new ByProductTypePerDay().GetPerDayProdTypeReport(pStartDate, pEndDate, pIncludeInActive, pMainCategory);
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw ex;
            }
        }

        [HttpPost]
        public object GetUsersSelectedReport(DateTime pStartDate, DateTime pEndDate,UserSelected.UserSelectedStruct pUserInfo)
        {
            try
            {
                // UserSelectedStruct binds from the body and describes the users to report on. The
                // dates bind from the URI.
                return new UserSelected().GetUsersSelectedReport(pStartDate,pEndDate,pUserInfo);
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw ex;
            }
        }

        #region Day End
        /// <summary>
        /// Uses the ManagementByDepartmentNew overload that takes two reconciliation ids instead of
        /// dates. pIsDayEnd sits where pEffective goes in the date form.
        /// </summary>
        [HttpPost]
        public object GetManageByDepartmentReportDayEnd(int pFromReconID, int pToReconID,bool pIsDayEnd)
        {
            try
            {
                return new TorteBex.Day_End.ManagementByDepartmentNew(pFromReconID, pToReconID, pIsDayEnd, false).GetViewer();
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw ex;
            }
        }

        [HttpGet]
        public object GenerateManagementBySummaryReport(string pReconID)
        {
            try
            {
                // pReconID is handed over as a string, not converted, unlike the day-end report
                // below.
                return new TorteBex.Day_End.ManagementSummary().GetManagementBySummaryReport(pReconID);
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw ex;
            }
        }

        [HttpPost]
        public object GenerateDayEndReport(string pReconID, bool pSummarised)
        {
            try
            {
                // Convert.ToInt32 turns the string id into an int, so "42" becomes 42. A null
                // string becomes 0, and a non-numeric or out-of-range value throws, which is then
                // logged and rethrown.
                return new TorteBex.Day_End.DayEnd().doDayEnd(Convert.ToInt32(pReconID), pSummarised);
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw ex;
            }
        }
        /// <summary>
        /// Each ledger print action takes a printing-data object from SdlUtils.DayEndAnalysisClass
        /// in the body. It returns what the matching ledger class's print method produces.
        /// </summary>
        [HttpPost]
        public object DepositLedgerPrintReportClick(SdlUtils.DayEndAnalysisClass.DepositLedgerPrintingData pDepositLedgerPrintingData)
        {
            try
            {
                return new DepositLedger().doDepositLedgerPrint(pDepositLedgerPrintingData);
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex,SBase.Utils.LogType.Error);
                throw ex;
            }
            
        }

        /// <summary>
        /// Debtors ledger counterpart of the deposit ledger print, fed by DebtorLedgerPrintingData.
        /// </summary>
        [HttpPost]
        public object DebtorLedgerPrintReportClick(SdlUtils.DayEndAnalysisClass.DebtorLedgerPrintingData pDebtorLedgerPrintingData)
        {
            try
            {
                return new DebtorsLedger().doDebtorLedgerPrint(pDebtorLedgerPrintingData);
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw ex;
            }
        }

        /// <summary>
        /// Guest ledger counterpart, fed by GuestLedgerPrintingData.
        /// </summary>
        [HttpPost]
        public object GuestLedgerPrintReportClick(SdlUtils.DayEndAnalysisClass.GuestLedgerPrintingData pGuestLedgerPrintingData)
        {
            try
            {
                return new GuestLedger().doGuestLedgerPrint(pGuestLedgerPrintingData);
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw ex;
            }
        }

        /// <summary>
        /// Trial-balance export uses ExportTrailBalancePrintingData and
        /// TrailBalance.doTrailBalanceExportPrint.
        /// </summary>
        [HttpPost]
        public object ExportTrailBalancePrintReportClick(SdlUtils.DayEndAnalysisClass.ExportTrailBalancePrintingData pExportTrailBalancePrintingData)
        {
            try
            {
                return new TrailBalance().doTrailBalanceExportPrint(pExportTrailBalancePrintingData);
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw ex;
            }
            
        }

        #endregion
        
        
        /// <summary>
        /// Returns raw bytes instead of an object, so the client receives the generated file
        /// content.
        /// </summary>
        [HttpPost]
        public byte[] ExportStockPlanner(int pActiveUserID, List<TorteBex.Other.ExportStockPlanner.StockPlannerProductList> pStockPlannerList)
        {
            try
            {
                // One instance carries the work from generation to output. GenerateStockPlanner
                // must run on it before GetBytes reads from that same instance.
                TorteBex.Other.ExportStockPlanner lStockPlanner = new TorteBex.Other.ExportStockPlanner();
                lStockPlanner.GenerateStockPlanner(pActiveUserID, pStockPlannerList);
                // The bytes come from this instance's state after generation, not from a value
                // returned by GenerateStockPlanner.
                return lStockPlanner.GetBytes();
                
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw ex;
            }

        }

        /// <summary>
        /// Unlike GetNewCashupReport, the cash-up data is loaded on the server from the user,
        /// cash-up id and consolidated flag. It is not supplied by the caller.
        /// </summary>
        [HttpPost]
        public byte[] DownloadNewCashupReport(int pUserID,int pCashUpID,bool pIsConsolidated)
        {
            try
            {
                // LoadCashUpTransNew gets the same three identifiers the report receives, so the
                // data and the report heading stay consistent.
                SdlUtils.Cashup.CashUpContentModel lCashUpData = SdlUtils.Cashup.LoadCashUpTransNew(pUserID, pCashUpID, pIsConsolidated);
                TorteBex.Cashup.CashUpNewReport lCashupReport = new TorteBex.Cashup.CashUpNewReport();
                // The last argument is true here and false in GetNewCashupReport. This call's
                // return value is ignored, and the result is read through GetBytes afterwards.
                lCashupReport.CashupReportNewView(pUserID, pCashUpID, pIsConsolidated, lCashUpData,true);
                return lCashupReport.GetBytes();
                
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw ex;
            }

        }

        [HttpPost]
        public object GetNewCashupReport(int pUserID, int pCashUpID, bool pIsConsolidated, SdlUtils.Cashup.CashUpContentModel pCashupData)
        {
            try
            {
                // Here the caller supplies the CashUpContentModel in the body, and the report's
                // own return value is sent back, with the final flag false.
                return new TorteBex.Cashup.CashUpNewReport().CashupReportNewView(pUserID, pCashUpID, pIsConsolidated, pCashupData, false);

            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw ex;
            }

        }

        [HttpGet]
        public object GetCashupSummaryReport(int pUserID, int pCashUpID, bool pExcludeChecked, int pActiveUserID)
        {
            try
            {
                // The summary variant is the only cash-up report that also takes pActiveUserID,
                // forwarded as the last argument.
                return new TorteBex.Cashup.CashupSummary().GetCashupSummaryReport(pUserID, pCashUpID, pExcludeChecked, pActiveUserID);
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw ex;
            }
            
        }

        [HttpGet]
        public object GetCashupDetailedReport(int pUserID, int pCashUpID, bool pExcludeChecked)
        {
            try
            {
                // Detailed cash-up report, with the same user, cash-up and exclude-checked inputs
                // as the consolidated one.
                return new TorteBex.Cashup.CashupDetailed().GetCashupDetailedReport(pUserID, pCashUpID, pExcludeChecked);
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw ex;
            }
            
        }

        [HttpGet]
        public object GetCashupConsolidatedReport(int pUserID, int pCashUpID, bool pExcludeChecked)
        {
            try
            {
                // Consolidated cash-up report, built from the same three inputs as the detailed
                // one.
                return new TorteBex.Cashup.CashupConsolidated().GetCashupConsolidatedReport(pUserID, pCashUpID, pExcludeChecked);
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw ex;
            }
            
        }

        /// <summary>
        /// The list of management user data binds from the body. The cash-up date, summarized flag
        /// and from/to dates bind from the URI.
        /// </summary>
        [HttpPost]
        public object GetCashupManagementSummaryReport(List<SdlUtils.CashupManagement.ManagementUsersData> pCashupList, DateTime pCashupDate, bool pIsSummarizedCashup, DateTime pFromDate, DateTime pToDate)
        {
            try
            {
                return new TorteBex.Cashup.CashupManagementSummaryReport().GetCashupManagementSummaryReport(pCashupList, pCashupDate, pIsSummarizedCashup, pFromDate, pToDate);
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw ex;
            }
        }

        [HttpPost]
        public object GenerateEmployeeSettingsReport(int pUserID, List<int> pSecurities)
        {
            try
            {
                // pSecurities is a list of ints read from the body and passed with the user id to
                // EmployeeSettingsReport.
                return new TorteBex.Other.EmployeeSettingsReport().GetEmployeeReport(pUserID, pSecurities);
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw ex;
            }
        }

        /// <summary>
        /// Returns a decimal price directly rather than a report object.
        /// </summary>
        [HttpGet]
        public decimal GetPosPerUnitPrice(int pRateNameID, int pProductID, DateTime pEffectiveDate, decimal pRepeatPrice)
        {
            // Starts at zero only so the variable is assigned. Each successful path overwrites it,
            // and a failure throws.
            decimal lReturnValue = default(decimal);
            try
            {
                // The rate lookup always runs first, even when a repeat price is supplied, so a
                // failing lookup throws before the override is considered.
                lReturnValue = SdlUtils.SdhMonthRates.GetProductPriceForDate(pRateNameID, pProductID, pEffectiveDate);
                // A non-negative repeat price replaces the looked-up price. For example, a repeat
                // price of -1 returns the lookup value, while 0 or 12.50 is returned as given.
                if (pRepeatPrice >= 0)
                    lReturnValue = pRepeatPrice;

            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw ex;
            }

            return lReturnValue;
        }

        [HttpPost]
        public bool UpdatePOSTransProcessMessage(List<StandalonePOS.Transactions.POSProccessMessageStruct> pProccessList)
        {
            try
            {
                // Sends the whole list of process messages to StandalonePOS.Transactions and
                // returns its boolean result unchanged.
                return StandalonePOS.Transactions.UpdatePOSTransProcessMessage(pProccessList);
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw ex;
            }
            
        }

        [HttpGet]
        public List<StandalonePOS.Category> GetPOSCategories(int pTerminalID)
        {
            try
            {
                // Categories are scoped to the terminal id.
                return StandalonePOS.Categories.GetCategories(pTerminalID);
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw ex;
            }
        }

        [HttpGet]
        public List<StandalonePOS.SubCategory> GetPOSSubCategories(int pTerminalID, int pCategoryID)
        {
            try
            {
                // Subcategories depend on both the terminal and the chosen category.
                return StandalonePOS.SubCategories.GetSubCategories(pTerminalID, pCategoryID);
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw ex;
            }
        }

        [HttpGet]
        public List<StandalonePOS.Product> GetPOSProducts(int pTerminalID, int pCategoryID, int pSubCategoryID, int pStorageAreaID, int pRateNameID)
        {
            try
            {
                // The product query narrows by terminal, category, subcategory, storage area and
                // rate name, passed in that order.
                return StandalonePOS.Products.GetProducts(pTerminalID, pCategoryID, pSubCategoryID, pStorageAreaID, pRateNameID);
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw ex;
            }
        }

        [HttpGet]
        public List<StandalonePOS.Reason> GetPOSReasons(bool pVoidReason)
        {
            try
            {
                // pVoidReason selects which set of reasons LoadAll returns.
                return StandalonePOS.Reasons.LoadAll(pVoidReason);
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw ex;
            }
            
        }

        [HttpGet]
        public StandalonePOS.ActiveVenue GetPOSActiveVenue()
        {
            try
            {
                // Takes no input and returns the active venue from
                // StandalonePOS.ActiveVenue.GetPOSVenue.
                return StandalonePOS.ActiveVenue.GetPOSVenue();
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw ex;
            }
            
        }

        [HttpGet]
        public List<SdlUtils.SdhTerminal> GetPOSTerminals()
        {
            try
            {
                // Returns SdlUtils.SdhTerminal items even though the lookup lives in
                // StandalonePOS.
                return StandalonePOS.Terminal.GetPOSTerminals();
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw ex;
            }
            
        }

        [HttpGet]
        public List<SdlUtils.SdhRateName> GetPOSRates()
        {
            try
            {
                // Rate names come back as SdlUtils.SdhRateName, loaded without filters.
                return StandalonePOS.Rates.LoadAll();
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw ex;
            }
            

        }

        [HttpGet]
        public List<StandalonePOS.Device> GetPOSPaymentDevices()
        {
            try
            {
                // Lists payment devices through Devices.LoadAll, with no terminal filter applied
                // here.
                return StandalonePOS.Devices.LoadAll();
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
                throw ex;
            }
            
        }

        #endregion ProcessRequest



    }}
