/*
 * Serves the front-desk, invoice, key-statistics, marketing, month-end and account reports as Web
 * API actions on the partial WEBController. Each action creates a new TorteBex report object for
 * the request, passes the request's parameters through to it, and returns what the report method
 * produces as the response body, so these actions keep no state of their own between calls. On
 * failure, some actions log the exception as fatal and rethrow the same object. Others log it and
 * throw a new Exception that carries over only the message and inner exception. Every action
 * taking a list or struct argument is a POST, so that argument can be read from the request body.
 */
using System;
using SBase;
using System.Text;
using System.Net.Http;
using System.Data.Common;
using System.ServiceModel;
using SBase.Security.RSA;
using System.ServiceModel.Channels;
using System.Collections.Generic;
using SdlUtils;
using SdlUtils.Structs;
using System.Net.Http.Headers;
using WEBHOST.Attributes;
using System.Web.Http;

namespace WEBHOST
{
    public partial class WEBController : ApiController
    {
        #region BookingsAndCancellations

        /// <summary>
        /// Builds the bookings and cancellations report for pStartDate to pEndDate. pFilter is
        /// forwarded unchanged, so its effect is decided by
        /// BookingsAndCancellations.BookingsAndCancellationsReport. All three parameters are simple
        /// types, so Web API binds them from the URI.
        /// </summary>
        [HttpGet]
        public object GenerateBookingsAndCancellationsReport(DateTime pStartDate, DateTime pEndDate, bool pFilter)
        {
            try
            {
                return new TorteBex.FrontDesk.BookingsAndCancellations().BookingsAndCancellationsReport(pStartDate, pEndDate, pFilter);
            }
            catch (Exception ex)
            {
                // The exception is logged before it leaves this method, so the fatal entry holds
                // the stack trace as raised inside the report class. Rethrowing with throw ex
                // restarts the trace at this method for anything further up the call chain.
                Utils.WriteLog(ex, Utils.LogType.Fatal);
                throw ex;
            }
        }

        #endregion

        #region AvailabilityByProductType

        /// <summary>
        /// Returns availability per product type across the range. pHighlightDate, pHighlightDiff
        /// and pAvailable go straight into AvailabilityByProductTypeReport in this order, and no
        /// check is made here that the highlight date falls inside the range.
        /// </summary>
        [HttpGet]
        public object GetAvailabilityByProductTypeReport(DateTime pStartDate, DateTime pEndDate, DateTime pHighlightDate, bool pHighlightDiff, bool pAvailable)
        {
            try
            {
                return new TorteBex.FrontDesk.AvailabilityByProductType().AvailabilityByProductTypeReport(pStartDate, pEndDate, pHighlightDate, pHighlightDiff, pAvailable);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Fatal);
                throw ex;
            }
        }

        #endregion

        #region CateringForecast

        /// <summary>
        /// Catering forecast over the range. Only the two dates are forwarded, so any filtering
        /// beyond the range happens inside CateringForecast.
        /// </summary>
        [HttpGet]
        public object GenerateCateringForecastReport(DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                return new TorteBex.FrontDesk.CateringForecast().CateringForecastReport(pStartDate, pEndDate);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Fatal);
                throw ex;
            }
        }

        #endregion

        #region AvailabilityByProduct

        /// <summary>
        /// Takes the same highlight inputs as the product-type availability action but without
        /// pAvailable, forwarded positionally to AvailabilityByProduct. Swapping two DateTime or
        /// bool arguments here would still compile, so the order must be kept when editing.
        /// </summary>
        [HttpGet]
        public object GetAvailabilityByProductReport(DateTime pStartDate, DateTime pEndDate, DateTime pHighlightDate, bool pHighlightDiff)
        {
            try
            {
                return new TorteBex.FrontDesk.AvailabilityByProduct().AvailabilityByProductReport(pStartDate, pEndDate, pHighlightDate, pHighlightDiff);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Fatal);
                throw ex;
            }
        }

        #endregion

        #region ReservationByProductType

        /// <summary>
        /// Reservation report by product type. pExclude is passed through as received, and the
        /// report class alone decides what it leaves out.
        /// </summary>
        [HttpGet]
        public object GetReservationByProductType(DateTime pStartDate, DateTime pEndDate, bool pExclude)
        {
            try
            {
                return new TorteBex.FrontDesk.ReservationByProductType().ReservationByProductTypeReport(pStartDate, pEndDate, pExclude);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Fatal);
                throw ex;
            }
        }

        #endregion

        #region RoomingList

        /// <summary>
        /// POST because pProductTypes is a complex type. Web API binds simple types such as
        /// pStartDate from the URI and reads at most one complex parameter from the body. Only a
        /// start date is taken, so RoomingListCustom1 chooses the span it covers.
        /// </summary>
        [HttpPost]
        public object GetRoomingListCustom1Report(DateTime pStartDate, List<TypeStruct> pProductTypes)
        {
            try
            {
                return new TorteBex.FrontDesk.RoomingListCustom1().RoomingListCustom1Report(pStartDate, pProductTypes);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Fatal);
                throw ex;
            }
        }

        #endregion

        #region RoomingListSummarised

        /// <summary>
        /// Summarised rooming list built from the same two inputs as the custom rooming list above,
        /// but by RoomingListSummarised. The product-type list again arrives in the body.
        /// </summary>
        [HttpPost]
        public object GetRoomingListSummarisedReport(DateTime pStartDate, List<TypeStruct> pProductTypes)
        {
            try
            {
                return new TorteBex.FrontDesk.RoomingListSummarised().RoomingListSummarisedReport(pStartDate, pProductTypes);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Fatal);
                throw ex;
            }
        }

        #endregion

        #region RoomingListCustom2

        /// <summary>
        /// This custom rooming list takes only a start date and no product-type list, so every
        /// input fits in the URI and the action stays a GET.
        /// </summary>
        [HttpGet]
        public object GetRoomingListCustom2Report(DateTime pStartDate)
        {
            try
            {
                return new TorteBex.FrontDesk.RoomingListCustom2().RoomingListCustom2Report(pStartDate);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Fatal);
                throw ex;
            }
        }

        #endregion

        #region QuoteEmails

        /// <summary>
        /// Quote emails within the date range, returned as produced by
        /// QuoteEmails.QuoteEmailsReport.
        /// </summary>
        [HttpGet]
        public object GenerateQuoteEmailsReport(DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                return new TorteBex.FrontDesk.QuoteEmails().QuoteEmailsReport(pStartDate, pEndDate);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Fatal);
                throw ex;
            }
        }

        #endregion

        #region Quotes

        /// <summary>
        /// Quotes in the range. pInactive is forwarded to QuotesReport unchanged.
        /// </summary>
        [HttpGet]
        public object GenerateQuotesReport(DateTime pStartDate, DateTime pEndDate, bool pInactive)
        {
            try
            {
                return new TorteBex.FrontDesk.Quotes().QuotesReport(pStartDate, pEndDate, pInactive);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Fatal);
                throw ex;
            }
        }

        #endregion

        #region GuestOnlineComments

        /// <summary>
        /// Guest online comments for the range. Only the two dates are forwarded.
        /// </summary>
        [HttpGet]
        public object GenerateGuestOnlineCommentsReport(DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                return new TorteBex.FrontDesk.GuestOnlineComments().GuestOnlineCommentsReport(pStartDate, pEndDate);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Fatal);
                throw ex;
            }
        }

        #endregion

        #region UserTracking

        /// <summary>
        /// Activity report for one employee over the range. pEmployeeID is forwarded as given, so
        /// handling of zero or unknown IDs is left to UserTracking. The four bool flags are passed
        /// in the fixed order pNewRes, pNewTrans, pCancelledRes, pCancelledTrans.
        /// </summary>
        [HttpGet]
        public object GenerateUserTrackingReport(DateTime pStartDate, DateTime pEndDate, int pEmployeeID, bool pNewRes, bool pNewTrans, bool pCancelledRes, bool pCancelledTrans)
        {
            try
            {
                return new TorteBex.FrontDesk.UserTracking().UserTrackingReport(pStartDate, pEndDate, pEmployeeID, pNewRes, pNewTrans, pCancelledRes, pCancelledTrans);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Fatal);
                throw ex;
            }
        }

        #endregion

        #region MealPlan

        /// <summary>
        /// Meal plan report for the range. pDetailed is forwarded to MealPlanReport.
        /// </summary>
        [HttpGet]
        public object GenerateMealPlanReport(DateTime pStartDate, DateTime pEndDate, bool pDetailed)
        {
            try
            {
                return new TorteBex.FrontDesk.MealPlan().MealPlanReport(pStartDate, pEndDate, pDetailed);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Fatal);
                throw ex;
            }
        }

        #endregion

        #region MealPlanCustomLayout1

        /// <summary>
        /// Uses the same MealPlan class as the action above but calls its
        /// MealPlanReportCustomLayout1 method. pTranDate and pResDate are forwarded in that order,
        /// and both may arrive true or false together, since nothing here requires exactly one of
        /// them.
        /// </summary>
        [HttpGet]
        public object GenerateMealPlanCustomLayout1Report(DateTime pStartDate, DateTime pEndDate, bool pTranDate, bool pResDate)
        {
            try
            {
                return new TorteBex.FrontDesk.MealPlan().MealPlanReportCustomLayout1(pStartDate, pEndDate, pTranDate, pResDate);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion

        #region ArrivalsDeparturesCustom

        /// <summary>
        /// Custom arrivals and departures report. pResStatus, pArrivals and pDepartures are
        /// forwarded in this order alongside the range. Nothing here rejects the case where both
        /// pArrivals and pDepartures are false.
        /// </summary>
        [HttpGet]
        public object GenerateArrivalsDeparturesCustomReport(DateTime pStartDate, DateTime pEndDate, bool pResStatus, bool pArrivals, bool pDepartures)
        {
            try
            {
                return new TorteBex.FrontDesk.ArrivalsDeparturesCustom().ArrivalsDeparturesCustomReport(pStartDate, pEndDate, pResStatus, pArrivals, pDepartures);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Fatal);
                throw ex;
            }
        }

        #endregion

        #region GroupPaxList

        /// <summary>
        /// Group pax list for the range, built by GroupPaxList.GroupPaxListReport.
        /// </summary>
        [HttpGet]
        public object GenerateGroupPaxListReport(DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                return new TorteBex.FrontDesk.GroupPaxList().GroupPaxListReport(pStartDate, pEndDate);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Fatal);
                throw ex;
            }
        }

        #endregion

        #region SMS

        /// <summary>
        /// SMS report for the range. Only the two dates are forwarded.
        /// </summary>
        [HttpGet]
        public object GenerateSMSReport(DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                return new TorteBex.FrontDesk.SMS().SMSReport(pStartDate, pEndDate);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Fatal);
                throw ex;
            }
        }

        #endregion

        #region PaxList

        /// <summary>
        /// Pax list for the range. The report class's own method is also named GetPaxListReport,
        /// and this action passes only the two dates to it.
        /// </summary>
        [HttpGet]
        public object GetPaxListReport(DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                return new TorteBex.FrontDesk.PaxList().GetPaxListReport(pStartDate, pEndDate);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Fatal);
                throw ex;
            }
        }

        #endregion

        #region DetailedHouseKeeping

        /// <summary>
        /// Housekeeping detail for a single day, since only pStartDate is taken. The five flags are
        /// forwarded in the fixed order arrivals, rooming list, departures, available products,
        /// check reservation status. The three housekeeping actions below share this six-argument
        /// shape, each sending it to its own report class.
        /// </summary>
        [HttpGet]
        public object GenerateHousekeepDetailedReport(DateTime pStartDate, bool pArrivals, bool pRoomingList, bool pDepartures, bool pAvailableProducts, bool pCheckResStatus)
        {
            try
            {
                return new TorteBex.FrontDesk.DetailedHouseKeeping().DetailedHouseKeepingReport(pStartDate, pArrivals,
                pRoomingList, pDepartures, pAvailableProducts, pCheckResStatus);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Fatal);
                throw ex;
            }
        }


        #endregion

        #region DetailedHouseKeepingCustom

        /// <summary>
        /// Custom housekeeping layout with parameters identical to the detailed housekeeping
        /// action, handled by DetailedHouseKeepingCustom.DetailedHouseKeepingCustomReport.
        /// </summary>
        [HttpGet]
        public object GenerateHousekeepDetailedCustomReport(DateTime pStartDate, bool pArrivals, bool pRoomingList, bool pDepartures, bool pAvailableProducts, bool pCheckResStatus)
        {
            try
            {
                return new TorteBex.FrontDesk.DetailedHouseKeepingCustom().DetailedHouseKeepingCustomReport(pStartDate, pArrivals,
                pRoomingList, pDepartures, pAvailableProducts, pCheckResStatus);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Fatal);
                throw ex;
            }
        }


        #endregion

        #region DetailedHouseKeepingRemarks

        /// <summary>
        /// Remarks variant of the housekeeping report. It takes the same day and five flags in the
        /// same order, handled by DetailedHouseKeepingRemarks.
        /// </summary>
        [HttpGet]
        public object GenerateDetailedHouseKeepingRemarksReport(DateTime pStartDate, bool pArrivals, bool pRoomingList, bool pDepartures, bool pAvailableProducts, bool pCheckResStatus)
        {
            try
            {
                return new TorteBex.FrontDesk.DetailedHouseKeepingRemarks().DetailedHouseKeepingRemarksReport(pStartDate, pArrivals,
                pRoomingList, pDepartures, pAvailableProducts, pCheckResStatus);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Fatal);
                throw ex;
            }
        }


        #endregion

        #region HouseKeepingSummarised

        /// <summary>
        /// Summarised housekeeping report. It takes the same day and flags as the three actions
        /// above, in the same order, and is built by HouseKeepingSummarised.
        /// </summary>
        [HttpGet]
        public object GenerateHouseKeepingSummarisedReport(DateTime pStartDate, bool pArrivals, bool pRoomingList,
        bool pDepartures, bool pAvailableProducts, bool pCheckResStatus)
        {

            try
            {
                return new TorteBex.FrontDesk.HouseKeepingSummarised().HouseKeepingSummarisedReport(pStartDate, pArrivals,
                pRoomingList, pDepartures, pAvailableProducts, pCheckResStatus);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Fatal);
                throw ex;
            }
        }


        #endregion

        #region AllInvoices

        /// <summary>
        /// POST because pInvoiceInfo is a struct bound from the request body, while the two dates
        /// come from the URI. The selection struct is nested in AlInvoices, the same class that
        /// builds the report, so changes to its fields affect both sides.
        /// </summary>
        [HttpPost]
        public object GetAllInvoicesReport(DateTime pStartDate, DateTime pEndDate, TorteBex.Invoices.AlInvoices.AllInvoicesSelectionStruct pInvoiceInfo)
        {
            try
            {
                return new TorteBex.Invoices.AlInvoices().GetAllInvoicesReport(pStartDate, pEndDate, pInvoiceInfo);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Fatal);
                // The new Exception copies only the message and the original's inner exception.
                // Callers get a plain Exception whose InnerException is the original's inner one,
                // or null if it had none. The original type and stack trace therefore survive only
                // in the log entry written just above.
                throw new Exception(ex.Message, ex.InnerException);
            }
        }

        #endregion

        #region InvoicesByProdType

        /// <summary>
        /// Invoices grouped by product type. pByEffective is forwarded to
        /// GetInvoicesByProdTypeReport unchanged.
        /// </summary>
        [HttpGet]
        public object GetInvoicesByProdTypeReport(DateTime pStartDate, DateTime pEndDate, bool pByEffective)
        {
            try
            {
                return new TorteBex.Invoices.InvoicesByProdType().GetInvoicesByProdTypeReport(pStartDate, pEndDate, pByEffective);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Fatal);
                throw new Exception(ex.Message, ex.InnerException);
            }
        }

        #endregion

        #region InvoicesByProd

        /// <summary>
        /// Forwards the same range and pByEffective flag as the product-type action above, but to
        /// InvoicesByProd.InvoicesByProdReport.
        /// </summary>
        [HttpGet]
        public object GetDailyInvoicesByProductReport(DateTime pStartDate, DateTime pEndDate, bool pByEffective)
        {
            try
            {
                return new TorteBex.Invoices.InvoicesByProd().InvoicesByProdReport(pStartDate, pEndDate, pByEffective);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Fatal);
                throw new Exception(ex.Message, ex.InnerException);
            }
        }

        #endregion

        #region CancelledInvoiceDetails

        /// <summary>
        /// pByDate is an int, not a bool, so any integer the caller sends reaches
        /// CancelledInvoiceDetails unchecked. That class alone interprets it.
        /// </summary>
        [HttpGet]
        public object GetCancelledInvoiceDetailsReport(DateTime pStartDate, DateTime pEndDate, int pByDate)
        {
            try
            {
                return new TorteBex.Invoices.CancelledInvoiceDetails().GetCancelledInvoiceDetailsReport(pStartDate, pEndDate, pByDate);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Fatal);
                throw new Exception(ex.Message, ex.InnerException);
            }
        }

        #endregion

        #region CreditNoteDetails

        /// <summary>
        /// Credit note details for the range. Only the two dates are forwarded.
        /// </summary>
        [HttpGet]
        public object GetCreditNotesDetailsReport(DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                return new TorteBex.Invoices.CreditNoteDetails().GetCreditNotesDetailsReport(pStartDate, pEndDate);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Fatal);
                throw new Exception(ex.Message, ex.InnerException);
            }
        }

        #endregion

        #region TrialForCancelledInvoices

        /// <summary>
        /// Forwards the range and the int pByDate to
        /// TrialForCancelledInvoices.GetTrailForCancelledInvoicesReport. Failures are wrapped the
        /// same way as in the other invoice actions.
        /// </summary>
        [HttpGet]
        public object GetTrailForCancelledInvoicesReport(DateTime pStartDate, DateTime pEndDate, int pByDate)
        {
            try
            {
                return new TorteBex.Invoices.TrialForCancelledInvoices().GetTrailForCancelledInvoicesReport(pStartDate, pEndDate, pByDate);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Fatal);
                throw new Exception(ex.Message, ex.InnerException);
            }
        }

        #endregion

        #region TrialForInvoices

        /// <summary>
        /// Counterpart of the cancelled-invoice trail above, using TrialForInvoices with the same
        /// three inputs.
        /// </summary>
        [HttpGet]
        public object GetTrailForInvoicesReport(DateTime pStartDate, DateTime pEndDate, int pByDate)
        {
            try
            {
                return new TorteBex.Invoices.TrialForInvoices().GetTrailForInvoicesReport(pStartDate, pEndDate, pByDate);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Fatal);
                throw new Exception(ex.Message, ex.InnerException);
            }
        }

        #endregion

        #region InvoiceTransByGLCode

        /// <summary>
        /// Invoice transactions grouped by GL code. The range and the int pByDate are forwarded
        /// unchanged.
        /// </summary>
        [HttpGet]
        public object GetInvoiceTransByGLCodeReport(DateTime pStartDate, DateTime pEndDate, int pByDate)
        {
            try
            {
                return new TorteBex.Invoices.InvoiceTransByGLCode().GetInvoiceTransByGLCodeReport(pStartDate, pEndDate, pByDate);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Fatal);
                throw new Exception(ex.Message, ex.InnerException);
            }
        }

        #endregion

        #region DepartmentalIncome

        /// <summary>
        /// Departmental income report. pEntity and pEffective are ints passed straight to
        /// DepartmentalInvoices.GetDepartmentalIncomeForAllReport, with no range checks here.
        /// </summary>
        [HttpGet]
        public object GetDepartmentalIncomeForAllReport(DateTime pStartDate, DateTime pEndDate, int pEntity, int pEffective)
        {
            try
            {
                return new TorteBex.Invoices.DepartmentalInvoices().GetDepartmentalIncomeForAllReport(pStartDate, pEndDate, pEntity, pEffective);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Fatal);
                throw new Exception(ex.Message, ex.InnerException);
            }
        }

        #endregion

        #region InvoiceDetails

        /// <summary>
        /// Invoice details for the range. pByDate is forwarded as an int, as in the other invoice
        /// actions.
        /// </summary>
        [HttpGet]
        public object GetInvoiceDetailsReport(DateTime pStartDate, DateTime pEndDate, int pByDate)
        {
            try
            {
                return new TorteBex.Invoices.InvoiceDetails().GetInvoiceDetailsReport(pStartDate, pEndDate, pByDate);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Fatal);
                throw new Exception(ex.Message, ex.InnerException);
            }
        }

        #endregion

        #region KeyStats

        /// <summary>
        /// POST so pProductTypes can come from the body. Ten bool switches follow the dates, with
        /// pShowAmountVatIncl first and pShowGhostRooms last. KeyStatsReport receives them in
        /// exactly this order.
        /// </summary>
        [HttpPost]
        public object GenerateKeyStatisticsReport(DateTime pStartDate, DateTime pEndDate, bool pShowAmountVatIncl,
        bool pIncludeCompTypes, bool pBookedBy, bool pPayResp, bool pResPax, bool pResText1, bool pResType,
        bool pBusSource, bool pNationality, bool pShowGhostRooms, List<TypeStruct> pProductTypes)
        {
            try
            {
                return new TorteBex.Key_Statistics.KeyStats().KeyStatsReport(pStartDate, pEndDate,
                pShowAmountVatIncl, pIncludeCompTypes, pBookedBy, pPayResp, pResPax, pResText1, pResType,
                pBusSource, pNationality, pShowGhostRooms, pProductTypes);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Fatal);
                throw new Exception(ex.Message, ex.InnerException);
            }
        }

        #endregion

        #region KeyStatsGraphs

        /// <summary>
        /// Returns raw bytes rather than a report object. KeyStatsGraphs is given every input
        /// through its constructor, and GetBytes then produces the result, so all inputs must be
        /// set before GetBytes runs. Its ten bools are in a different order from the key statistics
        /// action above: pShowAmountVatIncl is ninth here, not first. This matters when copying
        /// argument lists between the two.
        /// </summary>
        [HttpPost]
        public byte[] GenerateKeyStatisticsGraphsReport(DateTime pStartDate, DateTime pEndDate, bool pIncludeCompTypes, bool pBookedBy,
        bool pPayResp, bool pResPax, bool pResText1, bool pResType, bool pBusSource, bool pNationality, bool pShowAmountVatIncl,
        bool pShowGhostRooms, List<TypeStruct> pProductTypes)
        {
            byte[] stream;

            try
            {
                TorteBex.Key_Statistics.KeyStatsGraphs keyGraph = new TorteBex.Key_Statistics.KeyStatsGraphs(pStartDate, pEndDate, pIncludeCompTypes,
                pBookedBy, pPayResp, pResPax, pResText1, pResType, pBusSource, pNationality, pShowAmountVatIncl, pShowGhostRooms, pProductTypes);

                // The array from GetBytes is returned as is, so its length and content are
                // whatever KeyStatsGraphs produced.
                stream = keyGraph.GetBytes();
                return stream;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Fatal);
                throw ex;
            }
        }

        #endregion

        #region OccupancyGraph

        /// <summary>
        /// Returns the same struct type it receives. The dates and pOccGraphStruct are passed both
        /// to the OccupancyGraph constructor and again to CalcOccupancyGraph, and that call's
        /// result is sent back. The struct arrives in the body, hence POST.
        /// </summary>
        [HttpPost]
        public TorteBex.Key_Statistics.OccupancyGraph.OccGraphStruct CalculateOccupancyGraph(DateTime pStartDate, DateTime pEndDate,
        TorteBex.Key_Statistics.OccupancyGraph.OccGraphStruct pOccGraphStruct)
        {
            try
            {
                return new TorteBex.Key_Statistics.OccupancyGraph(pStartDate, pEndDate, pOccGraphStruct).CalcOccupancyGraph(pStartDate, pEndDate, pOccGraphStruct);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Fatal);
                throw ex;
            }
        }

        #endregion

        #region ReservationAnalysis

        /// <summary>
        /// Reservation analysis for the range. pComplimentary and the body-bound product-type list
        /// are forwarded to ReservationAnalysisReport.
        /// </summary>
        [HttpPost]
        public object GenerateReservationAnalysisReport(DateTime pStartDate, DateTime pEndDate, bool pComplimentary,
        List<TypeStruct> pProductTypes)
        {
            try
            {
                return new TorteBex.Key_Statistics.ReservationAnalysis().ReservationAnalysisReport(pStartDate, pEndDate, pComplimentary, pProductTypes);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Fatal);
                throw new Exception(ex.Message, ex.InnerException);
            }
        }

        #endregion

        #region KeyStatsYearly

        /// <summary>
        /// Takes no dates at all, so KeyStatisticsYearly fixes the period itself. Only the three
        /// flags and the product-type list are forwarded.
        /// </summary>
        [HttpPost]
        public object GetKeyStatsYearlyReport(bool pComplimentary, bool pShowAmountVatIncl, bool pShowGhostRooms, List<TypeStruct> pProductTypes)
        {
            try
            {
                return new TorteBex.Key_Statistics.KeyStatisticsYearly().KeyStatisticsYearlyReport(pComplimentary, pShowAmountVatIncl, pShowGhostRooms, pProductTypes);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Fatal);
                throw new Exception(ex.Message, ex.InnerException);
            }
        }

        #endregion

        #region ManagementStatistics

        /// <summary>
        /// Management statistics for the range. Unlike most statistics actions, this one rethrows
        /// the original exception rather than wrapping it, so callers see its real type.
        /// </summary>
        [HttpGet]
        public object GenerateManagementStatisticsReport(DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                return new TorteBex.Key_Statistics.ManagementStatistics().ManagementStatisticsReport(pStartDate, pEndDate);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Fatal);
                throw ex;
            }
        }

        #endregion

        #region OccupancyMonthly

        /// <summary>
        /// Only a start date is taken, so OccupancyYearly decides how far the report runs. pType is
        /// an int forwarded unchecked, together with the three flags and the product types.
        /// </summary>
        [HttpPost]
        public object GenerateOccupancyYearlyReport(DateTime pStartDate, int pType, bool pComplimentary,
        bool pGhostRoom, bool pExclProvBookings, List<TypeStruct> pProductTypes)
        {
            try
            {
                return new TorteBex.Key_Statistics.OccupancyYearly().OccupancyYearlyReport(pStartDate, pType, pComplimentary, pGhostRoom, pExclProvBookings, pProductTypes);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Fatal);
                throw new Exception(ex.Message, ex.InnerException);
            }
        }

        #endregion

        #region KeyStatisticsYearlyMonth

        /// <summary>
        /// Uses KeyStatsYearly, a different class from the KeyStatisticsYearly used by
        /// GetKeyStatsYearlyReport. It takes a start date and eight bool switches, without the VAT
        /// or ghost-room flags of the date-range statistics actions.
        /// </summary>
        [HttpPost]
        public object GenerateKeyStatisticsYearlyMonthReport(DateTime pStartDate, bool pIncludeCompTypes, bool pBookedBy,
        bool pPayResp, bool pResPax, bool pResText1, bool pResType, bool pBusSource, bool pNationality, List<TypeStruct> pProductTypes)
        {
            try
            {
                return new TorteBex.Key_Statistics.KeyStatsYearly().KeyStatsYearlyReport(pStartDate,
                pIncludeCompTypes, pBookedBy, pPayResp, pResPax, pResText1, pResType,pBusSource, pNationality, pProductTypes);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Fatal);
                throw new Exception(ex.Message, ex.InnerException);
            }
        }

        #endregion

        #region BookedBy

        /// <summary>
        /// Booked-by marketing report. pComplimentary and pDetailed are forwarded with the
        /// body-bound product types.
        /// </summary>
        [HttpPost]
        public object GenerateBookedByReport(DateTime pStartDate, DateTime pEndDate, bool pComplimentary, bool pDetailed,
        List<TypeStruct> pProductTypes)
        {
            try
            {
                return new TorteBex.Marketing.BookedBy().BookedByReport(pStartDate, pEndDate, pComplimentary, pDetailed, pProductTypes);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Fatal);
                throw new Exception(ex.Message, ex.InnerException);
            }
        }

        #endregion

        #region TourOperator

        /// <summary>
        /// Shares the BookedBy class and the exact parameter list of the booked-by action above,
        /// but calls its TourOperatorReport method instead.
        /// </summary>
        [HttpPost]
        public object GetTourOperatorReport(DateTime pStartDate, DateTime pEndDate, bool pComplimentary, bool pDetailed,
        List<TypeStruct> pProductTypes)
        {
            try
            {
                return new TorteBex.Marketing.BookedBy().TourOperatorReport(pStartDate, pEndDate, pComplimentary, pDetailed, pProductTypes);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Fatal);
                throw new Exception(ex.Message, ex.InnerException);
            }
        }

        #endregion

        #region OccupancyRate

        /// <summary>
        /// Occupancy rate for one account from a start date. pAccountID is forwarded without
        /// validation, and the wrapped-exception pattern applies on failure.
        /// </summary>
        [HttpGet]
        public object GetOccRateReport(DateTime pStartDate, int pAccountID)
        {
            try
            {
                return new TorteBex.Marketing.OccupancyRate().OccupancyRateReport(pStartDate, pAccountID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Fatal);
                throw new Exception(ex.Message, ex.InnerException);
            }
        }

        #endregion

        #region MonthEndSummarisedByGlCodes

        /// <summary>
        /// Selected by month-end ID rather than dates. Although this is a POST, both parameters are
        /// simple types, so Web API still binds them from the URI.
        /// </summary>
        [HttpPost]
        public object GetMonthEndSummarisedByGlCodesReport(int pMonthEndID, bool pSummarised)
        {
            try
            {
                return new TorteBex.Month_End.MonthEndSummarisedByGlCodes().GetMonthEndSummarisedByGlCodesReport(pMonthEndID, pSummarised);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Fatal);
                throw ex;
            }
        }

        #endregion

        #region ExportSelected/ExportSelectedDayEnd

        /// <summary>
        /// Both export actions build ExportSelected and call doExportMonthEnd. They differ only in
        /// the accounting type passed to the constructor beside the ID: ReportAccountingType.Month
        /// here.
        /// </summary>
        [HttpPost]
        public object GeneratePostingExportReport(int pMonthEndID)
        {
            try
            {
                return new TorteBex.Month_End.ExportSelected(pMonthEndID, Enums.ReportAccountingType.Month).doExportMonthEnd();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Fatal);
                throw ex;
            }
        }

        /// <summary>
        /// Day-end variant: pDayEndReconID goes into the same constructor slot as the month-end ID
        /// above, paired with ReportAccountingType.DayEnd, and the same doExportMonthEnd method
        /// runs.
        /// </summary>
        [HttpPost]
        public object GeneratePostingExportReportDayEnd(int pDayEndReconID)
        {
            try
            {
                return new TorteBex.Month_End.ExportSelected(pDayEndReconID, Enums.ReportAccountingType.DayEnd).doExportMonthEnd();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Fatal);
                throw ex;
            }
        }

        #endregion

        #region ViewSelected

        /// <summary>
        /// The fifth argument to ViewSelectedReport is fixed to false, so callers of this action
        /// cannot set it. pMonthEndFilter is an int passed through unchanged.
        /// </summary>
        [HttpGet]
        public object GenerateViewSelectedMonthEndReport(int pMonthEndID, bool pSummarise, bool pGroupAccounts, int pMonthEndFilter)
        {
            try
            {
                return new TorteBex.Month_End.ViewSelected().ViewSelectedReport(pMonthEndID, pSummarise, pGroupAccounts, pMonthEndFilter, false);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Fatal);
                throw ex;
            }
        }

        #endregion

        #region IncomeAnalysis

        /// <summary>
        /// Income analysis for one month end, keyed only by pMonthEndID.
        /// </summary>
        [HttpPost]
        public object GenerateIncomeAnalysisReport(int pMonthEndID)
        {
            try
            {
                return new TorteBex.Month_End.IncomeAnalysis().IncomeAnalysisReport(pMonthEndID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Fatal);
                throw ex;
            }
        }

        #endregion

        #region InvoicesForTaxReturn

        /// <summary>
        /// Invoices for a tax return over the range. pEffective and pCreated are forwarded in that
        /// order, and both may be sent true or both false.
        /// </summary>
        [HttpPost]
        public object GenerateInvoicesForTaxReturnReport(DateTime pStartDate, DateTime pEndDate, bool pEffective, bool pCreated)
        {
            try
            {
                return new TorteBex.Month_End.InvoicesForTaxReturn().GenerateInvoicesForTaxReturnReport(pStartDate, 
                        pEndDate, pEffective, pCreated);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Fatal);
                throw ex;
            }
        }

        #endregion

        #region MonthEndBalances

        /// <summary>
        /// Unlike the neighbouring month-end actions, this one takes a date range rather than a
        /// month-end ID.
        /// </summary>
        [HttpPost]
        public object GetMonthEndBalanceReport(DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                return new TorteBex.Month_End.MonthEndBalances().GetMonthEndBalanceReport(pStartDate, pEndDate);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Fatal);
                throw ex;
            }
        }

        #endregion

        #region MonthEndCashflowSummary

        /// <summary>
        /// Cashflow summary for one month end. It pairs with the detailed cashflow action below,
        /// which takes the same ID.
        /// </summary>
        [HttpPost]
        public object GetMonthEndCashflowSummaryReport(int pMonthEndID)
        {
            try
            {
                return new TorteBex.Month_End.MonthEndCashflowSummary().GetMonthEndCashflowSummaryReport(pMonthEndID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Fatal);
                throw ex;
            }
        }

        #endregion

        #region MonthEndCashflowDetailed

        /// <summary>
        /// Detailed cashflow for the same month-end ID that the summary action takes.
        /// </summary>
        [HttpPost]
        public object GetMonthEndCashflowDetailedReport(int pMonthEndID)
        {
            try
            {
                return new TorteBex.Month_End.MonthEndCashflowDetailed().GetMonthEndCashflowDetailedReport(pMonthEndID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Fatal);
                throw ex;
            }
        }

        #endregion

        #region DebtorMonthlyMovement

        /// <summary>
        /// Debtor movement for one month end. The month-end ID is forwarded to
        /// DebtorMonthlyMovement unchanged.
        /// </summary>
        [HttpPost]
        public object GetMonthEndMovementReport(int pMonthEndID)
        {
            try
            {
                return new TorteBex.Month_End.DebtorMonthlyMovement().GetMonthEndMovementReport(pMonthEndID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Fatal);
                throw ex;
            }
        }

        #endregion

        #region MonthEndOutstandingAllocations

        /// <summary>
        /// Takes no parameters, so MonthEndOutstandingAllocations alone decides which allocations
        /// the report covers.
        /// </summary>
        [HttpPost]
        public object GetMonthOutstandingAllocationsReport()
        {
            try
            {
                return new TorteBex.Month_End.MonthEndOutstandingAllocations().GetMonthOutstandingAllocationsReport();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Fatal);
                throw ex;
            }
        }

        #endregion

        #region AccountDepositsApplied

        /// <summary>
        /// Account deposits applied within the range. Failures are wrapped like the other account
        /// actions, so callers receive a plain Exception.
        /// </summary>
        [HttpGet]
        public object GetAccountDepositsAppliedReport(DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                return new TorteBex.Patron_and_Employee_Accounts.AccountDepositsApplied().AccountDepositsAppliedReport(pStartDate, pEndDate);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Fatal);
                throw new Exception(ex.Message, ex.InnerException);
            }
        }

        #endregion

        #region AccountDepositsReceived

        /// <summary>
        /// Account deposits received within the range, built by AccountDepositsReceived.
        /// </summary>
        [HttpGet]
        public object GetAccountDepositsReceivedReport(DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                return new TorteBex.Patron_and_Employee_Accounts.AccountDepositsReceived().AccountDepositsReceivedReport(pStartDate, pEndDate);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Fatal);
                throw new Exception(ex.Message, ex.InnerException);
            }
        }

        #endregion

        #region PaymentsReceived

        /// <summary>
        /// Payments received on accounts within the range, built by
        /// PaymentsReceived.PaymentsReceivedReport.
        /// </summary>
        [HttpGet]
        public object GetAccountPaymentsReceivedReport(DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                return new TorteBex.Patron_and_Employee_Accounts.PaymentsReceived().PaymentsReceivedReport(pStartDate, pEndDate);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Fatal);
                throw new Exception(ex.Message, ex.InnerException);
            }
        }

        #endregion

        #region DetailedActiveInvoices

        /// <summary>
        /// Active invoices in the range. pEffective and pCreated are forwarded in the same order as
        /// in the tax return action.
        /// </summary>
        [HttpGet]
        public object GetDetailedActiveInvoicesReport(DateTime pStartDate, DateTime pEndDate, bool pEffective, bool pCreated)
        {
            try
            {
                return new TorteBex.Patron_and_Employee_Accounts.DetailedActiveInvoices().DetailedActiveInvoicesReport(pStartDate, pEndDate, pEffective, pCreated);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Fatal);
                throw new Exception(ex.Message, ex.InnerException);
            }
        }

        #endregion

        #region DetailedCancelledInvoices

        /// <summary>
        /// Adds pCancelled to the two flags of the active-invoice action. All three are forwarded
        /// in order to DetailedCancelledInvoices.
        /// </summary>
        [HttpGet]
        public object GetDetailedCancelledInvoicesReport(DateTime pStartDate, DateTime pEndDate, bool pEffective,
        bool pCreated, bool pCancelled)
        {
            try
            {
                return new TorteBex.Patron_and_Employee_Accounts.DetailedCancelledInvoices().DetailedCancelledInvoicesReport(pStartDate, pEndDate, pEffective, pCreated, pCancelled);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Fatal);
                throw new Exception(ex.Message, ex.InnerException);
            }
        }
        #endregion

        #region UninvoicedTransactionsAccounts

        /// <summary>
        /// Uninvoiced account transactions in the range. pCharges, pExpenses and pPayments are
        /// forwarded in that order. Nothing here rejects a request where all three are false.
        /// </summary>
        [HttpGet]
        public object GetUninvoicedTransAccountsReport(DateTime pStartDate, DateTime pEndDate, bool pCharges, bool pExpenses, bool pPayments)
        {
            try
            {
                return new TorteBex.Patron_and_Employee_Accounts.UninvoicedTransactionsAccounts().UninvoicedTransactionsAccountsReport(pStartDate, pEndDate, pCharges, pExpenses, pPayments);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Fatal);
                throw new Exception(ex.Message, ex.InnerException);
            }
        }
        #endregion
    }
}
