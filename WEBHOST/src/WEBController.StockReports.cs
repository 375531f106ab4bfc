/*
 * Serves stock, point-of-sale and reservation reports as Web API actions on one partial controller
 * class. Each action creates a new report object from the TorteBex namespaces, passes its request
 * parameters on unchanged and returns what that object gives back, so no report instance is shared
 * between requests. Two report types need two calls on the same instance. GenerateExcel runs
 * first, and then ToReport or GetBytes, which take no arguments. Most actions log through
 * Utils.WriteLog and rethrow the caught exception. Some instead throw a new Exception built from
 * the message and inner exception, and a few of those skip logging.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Http;
using SBase;

namespace WEBHOST
{
    public partial class WEBController : ApiController
    {
        #region POS_And_Stock

        #region Stock

        /// <summary>
        /// Needs two calls in a fixed order on one instance. GenerateExcel is the only call that
        /// receives the schedule, storage area and zero-variance flag, because the constructor
        /// takes nothing. ToReport, which has no arguments, must therefore come after it on the
        /// same object. Making a new StockTakeVariance per request keeps one caller's generated
        /// data apart from another's.
        /// </summary>
        [HttpGet]
        public object StockTakeVarianceReport(int pScheduleID, int pStorageAreaID, bool pInclZeroVariances)
        {
            try
            {
                TorteBex.POS_And_Stock.StockTakeVariance mPOSCombined = new TorteBex.POS_And_Stock.StockTakeVariance();
                mPOSCombined.GenerateExcel(pScheduleID, pStorageAreaID, pInclZeroVariances);
                return mPOSCombined.ToReport();
            }
            catch (Exception Ex)
            {
                // The log entry is written before the rethrow, so it exists whatever the caller
                // later does with the exception. throw Ex passes on the same exception object
                // rather than a wrapper.
                Utils.WriteLog(Ex, Utils.LogType.Error);
                throw Ex;
            }
        }

        /// <summary>
        /// Uses the same GenerateExcel-then-ToReport order as the variance action. pOrderBy is an
        /// enum, which Web API treats as a simple type and binds from the query string. It reaches
        /// GenerateExcel unchanged, and the ordering it picks is settled there.
        /// </summary>
        [HttpGet]
        public object StockTakeItemListReport(int pScheduleID, int pStorageAreaID, TorteBex.POS_And_Stock.StockTakeList.OrderByType pOrderBy)
        {
            try
            {
                TorteBex.POS_And_Stock.StockTakeList mPOSCombined = new TorteBex.POS_And_Stock.StockTakeList();
                mPOSCombined.GenerateExcel(pScheduleID, pStorageAreaID, pOrderBy);
                return mPOSCombined.ToReport();
            }
            catch (Exception Ex)
            {
                Utils.WriteLog(Ex, Utils.LogType.Error);
                throw Ex;
            }
        }

        /// <summary>
        /// Marked for POST although every parameter is a simple type. Under Web API's default
        /// binding, the dates and IDs are therefore still read from the query string, not the body.
        /// pGroupBy is an int handed on as received, and its meaning lives in IncomeAnalysisReport.
        /// </summary>
        [HttpPost]
        public object GetIncomeAnalReport(DateTime pStartDate, DateTime pEndDate, int pCategoryID, int pSubCategoryID, int pGroupBy)
        {
            try
            {
                TorteBex.POS_And_Stock.IncomeAnalysis mIncomeAnalysis = new TorteBex.POS_And_Stock.IncomeAnalysis();
                return mIncomeAnalysis.IncomeAnalysisReport(pStartDate, pEndDate, pCategoryID, pSubCategoryID, pGroupBy);
            }
            catch (Exception Ex)
            {
                Utils.WriteLog(Ex, Utils.LogType.Error);
                // Throws a new plain Exception with the caught message and the caught exception's
                // InnerException. The caught exception's own type is not passed on, so a caller
                // cannot catch it by that type.
                throw new Exception(Ex.Message, Ex.InnerException);
            }
        }

        /// <summary>
        /// Has no verb attribute, so Web API picks the verb from the method name prefix and treats
        /// this Get-named action as GET. The storage area, category and all-products flag go to
        /// StockMarginsReport in that order.
        /// </summary>
        public object GetStockMarginsReport(int pStorageAreaID, int pCategoryID, bool pIsAllProducts)
        {
            try
            {
                TorteBex.POS_And_Stock.StockMargins mStockMargins = new TorteBex.POS_And_Stock.StockMargins();
                return mStockMargins.StockMarginsReport(pStorageAreaID, pCategoryID, pIsAllProducts);
            }
            catch (Exception Ex)
            {
                // Unlike the logged actions, this catch writes nothing through Utils.WriteLog
                // before throwing the rebuilt Exception.
                throw new Exception(Ex.Message, Ex.InnerException);
            }
        }

        /// <summary>
        /// The only parameter is the complex StorageAreaVarianceStruct, which Web API's default
        /// binding reads from the request body, so the call arrives as POST. The struct goes to
        /// StorageAreaVarianceReport as received.
        /// </summary>
        [HttpPost]
        public object GetStorageAreaVarianceReport(TorteBex.POS_And_Stock.StorageAreaVariance.StorageAreaVarianceStruct pSelected)
        {
            try
            {
                TorteBex.POS_And_Stock.StorageAreaVariance mStorageAreaVariance = new TorteBex.POS_And_Stock.StorageAreaVariance();
                return mStorageAreaVariance.StorageAreaVarianceReport(pSelected);
            }
            catch (Exception Ex)
            {
                // Failures here leave no log entry from this controller; the rebuilt Exception is
                // all the caller gets.
                throw new Exception(Ex.Message, Ex.InnerException);
            }
        }

        /// <summary>
        /// Answers GET by the same name-prefix rule as the other attribute-less Get actions. The
        /// storage area, category, subcategory and bulk-products flag pass through without any
        /// check here, so zero or negative IDs reach StockOnHandReport as sent.
        /// </summary>
        public object GetStockOnHandReport(int pStorageAreaID, int pCategoryID, int pSubCategoryID, bool pShowBulkProducts)
        {
            try
            {
                TorteBex.POS_And_Stock.StockOnHand mStockOnHand = new TorteBex.POS_And_Stock.StockOnHand();
                return mStockOnHand.StockOnHandReport(pStorageAreaID, pCategoryID, pSubCategoryID, pShowBulkProducts);
            }
            catch (Exception Ex)
            {
                throw new Exception(Ex.Message, Ex.InnerException);
            }
        }

        /// <summary>
        /// The date range and storage area go straight to IssuedStockStorageAreaReport. The
        /// controller does not compare pStartDate with pEndDate, so the report class sees whatever
        /// order the caller gave.
        /// </summary>
        public object GetIssuedStockStorageAreaReport(DateTime pStartDate, DateTime pEndDate, int pStorageAreaID)
        {
            try
            {
                TorteBex.POS_And_Stock.IssuedStockStorageArea mIssuedStockStorageArea = new TorteBex.POS_And_Stock.IssuedStockStorageArea();
                return mIssuedStockStorageArea.IssuedStockStorageAreaReport(pStartDate, pEndDate, pStorageAreaID);
            }
            catch (Exception Ex)
            {
                throw new Exception(Ex.Message, Ex.InnerException);
            }
        }

        /// <summary>
        /// Forwards seven filters in the order StockTransferReport takes them. Five of them are
        /// ints, so a swapped pair would still compile. Keep this call aligned with that signature
        /// whenever either one changes.
        /// </summary>
        public object GetStockTransferReport(DateTime pStartDate, DateTime pEndDate, int pFromStorageAreaID, int pToStorageAreaID, int pProductID, int pCategoryID, int pSubCategoryID)
        {
            try
            {
                TorteBex.POS_And_Stock.StockTransfer mStockTransfer = new TorteBex.POS_And_Stock.StockTransfer();
                return mStockTransfer.StockTransferReport(pStartDate, pEndDate, pFromStorageAreaID, pToStorageAreaID, pProductID, pCategoryID, pSubCategoryID);
            }
            catch (Exception Ex)
            {
                throw new Exception(Ex.Message, Ex.InnerException);
            }
        }

        /// <summary>
        /// pStatusID is forwarded unchanged to IncomeBySalesTypeReport. Errors come back as a
        /// rebuilt Exception with no log entry.
        /// </summary>
        public object GetIncomeSalesTypeReport(DateTime pStartDate, DateTime pEndDate, int pStatusID)
        {
            try
            {
                TorteBex.POS_And_Stock.IncomeBySalesType mIncomeBySalesType = new TorteBex.POS_And_Stock.IncomeBySalesType();
                return mIncomeBySalesType.IncomeBySalesTypeReport(pStartDate, pEndDate, pStatusID);
            }
            catch (Exception Ex)
            {
                throw new Exception(Ex.Message, Ex.InnerException);
            }
        }

        /// <summary>
        /// Category and product IDs go to PromotionalLossReport in that order. Both are ints, so
        /// reversing them would compile and silently filter on the wrong value.
        /// </summary>
        public object GetPromotionalLossReport(DateTime pStartDate, DateTime pEndDate, int pCategoryID, int pProductID)
        {
            try
            {
                TorteBex.POS_And_Stock.PromotionalLoss mPromotionalLoss = new TorteBex.POS_And_Stock.PromotionalLoss();
                return mPromotionalLoss.PromotionalLossReport(pStartDate, pEndDate, pCategoryID, pProductID);
            }
            catch (Exception Ex)
            {
                throw new Exception(Ex.Message, Ex.InnerException);
            }
        }

        /// <summary>
        /// One of the few actions that both logs and rebuilds the exception. pInclSemperVariance
        /// and pCategoryID pass through after the date range.
        /// </summary>
        public object GetGoodsReceivedByCatReport(DateTime pStartDate, DateTime pEndDate, bool pInclSemperVariance, int pCategoryID)
        {
            try
            {
                TorteBex.POS_And_Stock.GoodsReceivedPerCat mGoodsReceivedPerCat = new TorteBex.POS_And_Stock.GoodsReceivedPerCat();
                return mGoodsReceivedPerCat.GoodsReceivedPerCatReport(pStartDate, pEndDate, pInclSemperVariance, pCategoryID);
            }
            catch (Exception Ex)
            {
                Utils.WriteLog(Ex, Utils.LogType.Error);
                throw new Exception(Ex.Message, Ex.InnerException);
            }
        }

        /// <summary>
        /// Shaped like the per-category goods-received action but filtered by pSupplierID. Its
        /// catch rebuilds the exception without logging.
        /// </summary>
        public object GetGoodsReceivedBySupplierReport(DateTime pStartDate, DateTime pEndDate, bool pInclSemperVariance, int pSupplierID)
        {
            try
            {
                TorteBex.POS_And_Stock.GoodsReceivedPerSupplier mGoodsReceivedPerSupplier = new TorteBex.POS_And_Stock.GoodsReceivedPerSupplier();
                return mGoodsReceivedPerSupplier.GoodsReceivedPerSupplierReport(pStartDate, pEndDate, pInclSemperVariance, pSupplierID);
            }
            catch (Exception Ex)
            {
                throw new Exception(Ex.Message, Ex.InnerException);
            }
        }

        /// <summary>
        /// pByCreated is forwarded as received; the controller gives it no meaning of its own. The
        /// same three-argument shape recurs in the top-twenty, bottom-movers and highest-profit
        /// actions.
        /// </summary>
        [HttpGet]
        public object GetGrossProfitReport(DateTime pStartDate, DateTime pEndDate, bool pByCreated)
        {
            try
            {
                TorteBex.POS_And_Stock.GrossProfit mGrossProfit = new TorteBex.POS_And_Stock.GrossProfit();
                return mGrossProfit.GrossProfitReport(pStartDate, pEndDate, pByCreated);
            }
            catch (Exception Ex)
            {
                Utils.WriteLog(Ex, Utils.LogType.Error);
                throw Ex;
            }
        }

        /// <summary>
        /// No count is passed, so how many products come back is fixed inside TopTwentyProducts,
        /// not chosen by the caller.
        /// </summary>
        [HttpGet]
        public object TopTwentyProductsReport(DateTime pStartDate, DateTime pEndDate, bool pByCreated)
        {
            try
            {
                TorteBex.POS_And_Stock.TopTwentyProducts mTopProducts = new TorteBex.POS_And_Stock.TopTwentyProducts();
                return mTopProducts.TopTwentyProductsReport(pStartDate, pEndDate, pByCreated);
            }
            catch (Exception Ex)
            {
                Utils.WriteLog(Ex, Utils.LogType.Error);
                throw Ex;
            }
        }

        /// <summary>
        /// Unlike the top-twenty action, the caller supplies the product count pProducts, forwarded
        /// with pCategoryID. Neither is range-checked here, so a zero or negative count reaches
        /// BottomMoversReport as given.
        /// </summary>
        [HttpGet]
        public object GetBottomMoversReport(DateTime pStartDate, DateTime pEndDate, bool pByCreated, int pProducts, int pCategoryID)
        {
            try
            {
                TorteBex.POS_And_Stock.BottomMovers mBottomProducts = new TorteBex.POS_And_Stock.BottomMovers();
                return mBottomProducts.BottomMoversReport(pStartDate, pEndDate, pByCreated, pProducts, pCategoryID);
            }
            catch (Exception Ex)
            {
                Utils.WriteLog(Ex, Utils.LogType.Error);
                throw Ex;
            }
        }

        /// <summary>
        /// pProducts is passed through with no category filter. As with bottom movers, no bounds
        /// check happens in the controller.
        /// </summary>
        [HttpGet]
        public object GetHighestProfitItemsReport(DateTime pStartDate, DateTime pEndDate, bool pByCreated, int pProducts)
        {
            try
            {
                TorteBex.POS_And_Stock.HighestProfitItems mHighestProfitItems = new TorteBex.POS_And_Stock.HighestProfitItems();
                return mHighestProfitItems.HighestProfitItemsReport(pStartDate, pEndDate, pByCreated, pProducts);
            }
            catch (Exception Ex)
            {
                Utils.WriteLog(Ex, Utils.LogType.Error);
                throw Ex;
            }
        }

        /// <summary>
        /// pByDate and pSemperVariance are adjacent bools ahead of pEmployee. If
        /// GoodsReceivedReport reorders its parameters, a swap here would compile unnoticed.
        /// </summary>
        [HttpGet]
        public object GetGoodsReceivedReport(DateTime pStartDate, DateTime pEndDate, bool pByDate, bool pSemperVariance, int pEmployee)
        {
            try
            {
                TorteBex.POS_And_Stock.GoodsReceived mGoodsReceived = new TorteBex.POS_And_Stock.GoodsReceived();
                return mGoodsReceived.GoodsReceivedReport(pStartDate, pEndDate, pByDate, pSemperVariance, pEmployee);
            }
            catch (Exception Ex)
            {
                Utils.WriteLog(Ex, Utils.LogType.Error);
                throw Ex;
            }
        }

        /// <summary>
        /// Same shape as the goods-received action, without the variance flag. pByDate and
        /// pEmployee follow the date range.
        /// </summary>
        [HttpGet]
        public object GetGoodsReturnedReport(DateTime pStartDate, DateTime pEndDate, bool pByDate, int pEmployee)
        {
            try
            {
                TorteBex.POS_And_Stock.GoodsReturned mGoodsReturned = new TorteBex.POS_And_Stock.GoodsReturned();
                return mGoodsReturned.GoodsReturnedReport(pStartDate, pEndDate, pByDate, pEmployee);
            }
            catch (Exception Ex)
            {
                Utils.WriteLog(Ex, Utils.LogType.Error);
                throw Ex;
            }
        }

        /// <summary>
        /// The date range and employee ID go to IssuedStockReport; the employee value is not
        /// validated here.
        /// </summary>
        [HttpGet]
        public object GetIssuedStockReport(DateTime pStartDate, DateTime pEndDate, int pEmployee)
        {
            try
            {
                TorteBex.POS_And_Stock.IssuedStock mIssuedStock = new TorteBex.POS_And_Stock.IssuedStock();
                return mIssuedStock.IssuedStockReport(pStartDate, pEndDate, pEmployee);
            }
            catch (Exception Ex)
            {
                Utils.WriteLog(Ex, Utils.LogType.Error);
                throw Ex;
            }
        }

        /// <summary>
        /// Takes no dates. The rate ID and the on-hand-only flag are the whole filter handed to
        /// PricelistReport.
        /// </summary>
        [HttpGet]
        public object GetPricelistReport(int pRateID, bool pStockOnHandOnly)
        {
            try
            {
                TorteBex.POS_And_Stock.Pricelist mPricelist = new TorteBex.POS_And_Stock.Pricelist();
                return mPricelist.PricelistReport(pRateID, pStockOnHandOnly);
            }
            catch (Exception Ex)
            {
                Utils.WriteLog(Ex, Utils.LogType.Error);
                throw Ex;
            }
        }

        /// <summary>
        /// Takes only a date range, which CoversReport receives unchanged.
        /// </summary>
        [HttpGet]
        public object GetCoversReport(DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                TorteBex.POS_And_Stock.Covers mCovers = new TorteBex.POS_And_Stock.Covers();
                return mCovers.CoversReport(pStartDate, pEndDate);
            }
            catch (Exception Ex)
            {
                Utils.WriteLog(Ex, Utils.LogType.Error);
                throw Ex;
            }
        }

        /// <summary>
        /// Also date-range only, logging and rethrowing on failure like the rest of this group.
        /// </summary>
        [HttpGet]
        public object GetStockLossReport(DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                TorteBex.POS_And_Stock.StockLoss mStockLoss = new TorteBex.POS_And_Stock.StockLoss();
                return mStockLoss.StockLossReport(pStartDate, pEndDate);
            }
            catch (Exception Ex)
            {
                Utils.WriteLog(Ex, Utils.LogType.Error);
                throw Ex;
            }
        }

        /// <summary>
        /// Has no parameters, so every call requests the same unfiltered report from a newly built
        /// StockOnHandPerProduct.
        /// </summary>
        [HttpGet]
        public object GetStockOnHandPerProductReport()
        {
            try
            {
                TorteBex.POS_And_Stock.StockOnHandPerProduct mStockOnHand = new TorteBex.POS_And_Stock.StockOnHandPerProduct();
                return mStockOnHand.StockOnHandPerProductReport();
            }
            catch (Exception Ex)
            {
                Utils.WriteLog(Ex, Utils.LogType.Error);
                throw Ex;
            }
        }

        /// <summary>
        /// Parameterless like the per-product stock report; each request builds its own
        /// RecipeProducts.
        /// </summary>
        [HttpGet]
        public object GetRecipeProductReport()
        {
            try
            {
                TorteBex.POS_And_Stock.RecipeProducts mRecipeProducts = new TorteBex.POS_And_Stock.RecipeProducts();
                return mRecipeProducts.RecipeProductsReport();
            }
            catch (Exception Ex)
            {
                Utils.WriteLog(Ex, Utils.LogType.Error);
                throw Ex;
            }
        }

        /// <summary>
        /// Takes the date range only. Category grouping happens inside IncomeAnalByCategory, since
        /// no category ID is passed.
        /// </summary>
        [HttpGet]
        public object GetIncomeAnalCatReport(DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                TorteBex.POS_And_Stock.IncomeAnalByCategory mIncomeAnalCategory = new TorteBex.POS_And_Stock.IncomeAnalByCategory();
                return mIncomeAnalCategory.IncomeAnalByCategoryReport(pStartDate, pEndDate);
            }
            catch (Exception Ex)
            {
                Utils.WriteLog(Ex, Utils.LogType.Error);
                throw Ex;
            }
        }

        /// <summary>
        /// Forwards the date range to VoidedPOSTransactionsReport with no other filter.
        /// </summary>
        [HttpGet]
        public object GetVoidedPOSTransactionsReport(DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                TorteBex.POS_And_Stock.VoidedPOSTransactions mVoidedPosTransactions = new TorteBex.POS_And_Stock.VoidedPOSTransactions();
                return mVoidedPosTransactions.VoidedPOSTransactionsReport(pStartDate, pEndDate);
            }
            catch (Exception Ex)
            {
                Utils.WriteLog(Ex, Utils.LogType.Error);
                throw Ex;
            }
        }

        /// <summary>
        /// Per-user grouping is done by IssuedStockPerUser; the action supplies only dates, with no
        /// employee filter, unlike GetIssuedStockReport.
        /// </summary>
        [HttpGet]
        public object GetIssuedStockUserReport(DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                TorteBex.POS_And_Stock.IssuedStockPerUser mIssuedStockPerUser = new TorteBex.POS_And_Stock.IssuedStockPerUser();
                return mIssuedStockPerUser.IssuedStockPerUserReport(pStartDate, pEndDate);
            }
            catch (Exception Ex)
            {
                Utils.WriteLog(Ex, Utils.LogType.Error);
                throw Ex;
            }
        }

        /// <summary>
        /// pReason is the only string filter in the stock actions. It is forwarded without trimming
        /// or checking.
        /// </summary>
        [HttpGet]
        public object GetIssuedStockReasonReport(DateTime pStartDate, DateTime pEndDate, string pReason)
        {
            try
            {
                TorteBex.POS_And_Stock.IssuedStockByReasons mIssuedStockByReasons = new TorteBex.POS_And_Stock.IssuedStockByReasons();
                return mIssuedStockByReasons.IssuedStockByReasonsReport(pStartDate, pEndDate, pReason);
            }
            catch (Exception Ex)
            {
                Utils.WriteLog(Ex, Utils.LogType.Error);
                throw Ex;
            }
        }

        /// <summary>
        /// Two adjacent bools, pNotActive and pByProduct, come before the category and subcategory
        /// IDs. The order must match ProductListReport because the compiler cannot catch a swap.
        /// </summary>
        [HttpGet]
        public object GetProductListReport(bool pNotActive, bool pByProduct, int pCategoryID, int pSubCategoryID)
        {
            try
            {
                TorteBex.POS_And_Stock.ProductList mProductList = new TorteBex.POS_And_Stock.ProductList();
                return mProductList.ProductListReport(pNotActive, pByProduct, pCategoryID, pSubCategoryID);
            }
            catch (Exception Ex)
            {
                Utils.WriteLog(Ex, Utils.LogType.Error);
                throw Ex;
            }
        }

        /// <summary>
        /// Takes a date range only; no type filter is passed, so IncomeByType decides the
        /// breakdown.
        /// </summary>
        [HttpGet]
        public object GetIncomeTypeReport(DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                TorteBex.POS_And_Stock.IncomeByType mIncomeByType = new TorteBex.POS_And_Stock.IncomeByType();
                return mIncomeByType.IncomeByTypeReport(pStartDate, pEndDate);
            }
            catch (Exception Ex)
            {
                Utils.WriteLog(Ex, Utils.LogType.Error);
                throw Ex;
            }
        }

        /// <summary>
        /// The date range is handed to DailyPrepSheetReport unchanged.
        /// </summary>
        [HttpGet]
        public object GetDailyPrepSheetReport(DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                TorteBex.POS_And_Stock.DailyPrepSheet mDailyPrepSheet = new TorteBex.POS_And_Stock.DailyPrepSheet();
                return mDailyPrepSheet.DailyPrepSheetReport(pStartDate, pEndDate);
            }
            catch (Exception Ex)
            {
                Utils.WriteLog(Ex, Utils.LogType.Error);
                throw Ex;
            }
        }

        /// <summary>
        /// Calls GenerateExcel with a final argument of false and then returns ToReport. The Excel
        /// action below passes true and returns GetBytes. The two actions differ only in that flag
        /// and in which reader follows GenerateExcel. All five IDs are simple types, so despite
        /// POST they bind from the query string.
        /// </summary>
        [HttpPost]
        public object GetProductMovementAnalysisReport(int pStockCloseID, int pStockScheduleID, int pStockOtherID, int pProductID, int pStorageAreaID)
        {
            try
            {
                TorteBex.POS_And_Stock.ProductMovementAnalysis mProductMovementAnalysis = new TorteBex.POS_And_Stock.ProductMovementAnalysis();
                mProductMovementAnalysis.GenerateExcel(pStockCloseID, pStockScheduleID, pStockOtherID, pProductID, pStorageAreaID, false);
                return mProductMovementAnalysis.ToReport();
            }
            catch (Exception Ex)
            {
                Utils.WriteLog(Ex, Utils.LogType.Error);
                throw Ex;
            }
        }

        /// <summary>
        /// Returns raw bytes instead of a report object. GetBytes takes no arguments, so it must
        /// run after GenerateExcel on this same instance, which is the only call that received the
        /// five IDs.
        /// </summary>
        [HttpPost]
        public byte[] GetProductMovementAnalysisReportExcel(int pStockCloseID, int pStockScheduleID, int pStockOtherID, int pProductID, int pStorageAreaID)
        {
            try
            {
                TorteBex.POS_And_Stock.ProductMovementAnalysis mProductMovementAnalysis = new TorteBex.POS_And_Stock.ProductMovementAnalysis();
                mProductMovementAnalysis.GenerateExcel(pStockCloseID, pStockScheduleID, pStockOtherID, pProductID, pStorageAreaID, true);
                return mProductMovementAnalysis.GetBytes();
            }
            catch (Exception Ex)
            {
                Utils.WriteLog(Ex, Utils.LogType.Error);
                throw Ex;
            }
        }

        #endregion

        #endregion

        #region Reservations

        /// <summary>
        /// The product-type list is the one complex parameter, so Web API reads it from the request
        /// body while the dates come from the query string. The list is passed on without any check
        /// for null or empty.
        /// </summary>
        [HttpPost]
        public object GetActivityScheduleReport(DateTime pStartDate, DateTime pEndDate, List<SdlUtils.Structs.TypeStruct> pProductTypes)
        {
            try
            {
                TorteBex.Reservations.ActivitySchedule mActivitySchedule = new TorteBex.Reservations.ActivitySchedule();
                return mActivitySchedule.ActivityScheduleReport(pStartDate, pEndDate, pProductTypes);
            }
            catch (Exception Ex)
            {
                Utils.WriteLog(Ex, Utils.LogType.Error);
                // Logs first, then throws a new Exception from the caught message and inner
                // exception, like the income-analysis action.
                throw new Exception(Ex.Message, Ex.InnerException);
            }
        }

        /// <summary>
        /// Takes a date range only and forwards it to NoShowsReport.
        /// </summary>
        [HttpGet]
        public object GenerateNoShowsReport(DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                TorteBex.Reservations.NoShows mNoShows = new TorteBex.Reservations.NoShows();
                return mNoShows.NoShowsReport(pStartDate, pEndDate);
            }
            catch (Exception Ex)
            {
                Utils.WriteLog(Ex, Utils.LogType.Error);
                throw Ex;
            }
        }

        /// <summary>
        /// Only a start date is taken. The span the monthly report covers is worked out inside
        /// ReservationMonthly.
        /// </summary>
        [HttpGet]
        public object GetReservationMonthlyReport(DateTime pStartDate)
        {
            try
            {
                TorteBex.Reservations.ReservationMonthly mReservationMonthly = new TorteBex.Reservations.ReservationMonthly();
                return mReservationMonthly.ReservationMonthlyReport(pStartDate);
            }
            catch (Exception Ex)
            {
                Utils.WriteLog(Ex, Utils.LogType.Error);
                throw Ex;
            }
        }

        /// <summary>
        /// The start date is followed by two flags, pInclRemarks and pGroupNameAndPax, forwarded in
        /// that order. Neither flag is interpreted here.
        /// </summary>
        [HttpGet]
        public object GetReservationWeeklyReport(DateTime pStartDate, bool pInclRemarks, bool pGroupNameAndPax)
        {
            try
            {
                TorteBex.Reservations.ReservationWeekly mReservationWeekly = new TorteBex.Reservations.ReservationWeekly();
                return mReservationWeekly.ReservationWeeklyReport(pStartDate, pInclRemarks, pGroupNameAndPax);
            }
            catch (Exception Ex)
            {
                Utils.WriteLog(Ex, Utils.LogType.Error);
                throw Ex;
            }
        }

        /// <summary>
        /// Passes the date range straight to HospitalityReport.
        /// </summary>
        [HttpGet]
        public object GetHospitalityReport(DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                TorteBex.Reservations.Hospitality mHospitalityReport = new TorteBex.Reservations.Hospitality();
                return mHospitalityReport.HospitalityReport(pStartDate, pEndDate);
            }
            catch (Exception Ex)
            {
                Utils.WriteLog(Ex, Utils.LogType.Error);
                throw Ex;
            }
        }

        /// <summary>
        /// Passes the date range straight to GroupForecastReport.
        /// </summary>
        [HttpGet]
        public object GetGroupForecastReport(DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                TorteBex.Reservations.GroupForecast mGroupForecastReport = new TorteBex.Reservations.GroupForecast();
                return mGroupForecastReport.GroupForecastReport(pStartDate, pEndDate);
            }
            catch (Exception Ex)
            {
                Utils.WriteLog(Ex, Utils.LogType.Error);
                throw Ex;
            }
        }

        /// <summary>
        /// Has no Report suffix, unlike its neighbours, but follows the same pattern: a new
        /// ResText1PaxList and a pass-through date range.
        /// </summary>
        [HttpGet]
        public object GetResText1PaxList(DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                TorteBex.Reservations.ResText1PaxList mResText1PaxListReport = new TorteBex.Reservations.ResText1PaxList();
                return mResText1PaxListReport.ResText1PaxListReport(pStartDate, pEndDate);
            }
            catch (Exception Ex)
            {
                Utils.WriteLog(Ex, Utils.LogType.Error);
                throw Ex;
            }
        }
        #endregion

        /// <summary>
        /// Passes false as the last argument and returns the report object. The Excel action below
        /// passes true, discards the return value and reads GetBytes instead.
        /// </summary>
        [HttpPost]
        public object GenerateOutstandingBalancesReport(DateTime pStartDate, DateTime pEndDate, int pReservationStatus)
        {
            try
            {
                TorteBex.Reservations.OutstandingBalances mOutstandingBalances = new TorteBex.Reservations.OutstandingBalances();
                return mOutstandingBalances.OutstandingBalancesReport(pStartDate, pEndDate, pReservationStatus, false);
            }
            catch (Exception Ex)
            {
                Utils.WriteLog(Ex, Utils.LogType.Error);
                throw Ex;
            }
        }

        /// <summary>
        /// OutstandingBalancesReport is called with true and its result thrown away. The bytes come
        /// from GetBytes on the same instance, so the two calls must stay in this order.
        /// </summary>
        [HttpPost]
        public byte[] GetOutstandingBalancesReportExcel(DateTime pStartDate, DateTime pEndDate, int pReservationStatus)
        {
            try
            {
                TorteBex.Reservations.OutstandingBalances mOutstandingBalances = new TorteBex.Reservations.OutstandingBalances();
                mOutstandingBalances.OutstandingBalancesReport(pStartDate, pEndDate, pReservationStatus, true);
                return mOutstandingBalances.GetBytes();
            }
            catch (ApplicationException Ex)
            {
                // Only ApplicationException is caught and logged here. Any other exception type
                // leaves this action without a log entry from this method.
                Utils.WriteLog(Ex, Utils.LogType.Error);
                throw Ex;
            }
        }

        /// <summary>
        /// Marked POST, but both parameters are dates, so they still bind from the query string
        /// under Web API defaults.
        /// </summary>
        [HttpPost]
        public object GenerateReservationContactReport(DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                TorteBex.Reservations.ReservationContact mReservationContact = new TorteBex.Reservations.ReservationContact();
                return mReservationContact.ReservationContactReport(pStartDate, pEndDate);
            }
            catch (Exception Ex)
            {
                Utils.WriteLog(Ex, Utils.LogType.Error);
                throw Ex;
            }
        }

        /// <summary>
        /// mPayments and mExtras are bound from the query string like the dates. They reach
        /// CRSTransactionsReport in that order.
        /// </summary>
        [HttpGet]
        public object GenerateCRSTransactionsReport(DateTime pStartDate, DateTime pEndDate, bool mPayments, bool mExtras)
        {
            try
            {
                TorteBex.Reservations.CRSTransactions mCRSTransactions = new TorteBex.Reservations.CRSTransactions();
                return mCRSTransactions.CRSTransactionsReport(pStartDate, pEndDate, mPayments, mExtras);
            }
            catch (Exception Ex)
            {
                Utils.WriteLog(Ex, Utils.LogType.Error);
                throw Ex;
            }
        }

        /// <summary>
        /// ReservationBy backs several actions in this class. Each one calls a different method on
        /// its own new instance. This one adds the status int, and the complex ReservationByStruct
        /// is read from the body.
        /// </summary>
        [HttpPost]
        public object GenerateReservationByStatusReport(DateTime pStartDate, DateTime pEndDate, int pReservationStatus, TorteBex.Reservations.ReservationByStruct pReservationByStruct)
        {
            try
            {
                TorteBex.Reservations.ReservationBy mReservationByStatus = new TorteBex.Reservations.ReservationBy();
                return mReservationByStatus.ReservationByStatusReport(pStartDate, pEndDate, pReservationStatus, pReservationByStruct);
            }
            catch (Exception Ex)
            {
                Utils.WriteLog(Ex, Utils.LogType.Error);
                throw Ex;
            }
        }

        /// <summary>
        /// Same list-in-body pattern as the activity schedule action, and it also logs before
        /// throwing the rebuilt Exception.
        /// </summary>
        [HttpPost]
        public object GenerateReservationRevenueReport(DateTime pStartDate, DateTime pEndDate, List<SdlUtils.Structs.TypeStruct> pProductTypes)
        {
            try
            {
                TorteBex.Reservations.ReservationsRevenue mReservationRevenue = new TorteBex.Reservations.ReservationsRevenue();
                return mReservationRevenue.ReservationsRevenueReport(pStartDate, pEndDate, pProductTypes);
            }
            catch (Exception Ex)
            {
                Utils.WriteLog(Ex, Utils.LogType.Error);
                throw new Exception(Ex.Message, Ex.InnerException);
            }
        }

        /// <summary>
        /// Takes no parameters; every request builds a new InHouseGuestBalance and returns its
        /// report.
        /// </summary>
        [HttpGet]
        public object GenerateInHouseGuestBalanceReport()
        {
            try
            {
                TorteBex.Reservations.InHouseGuestBalance mInHouseGuestBalance = new TorteBex.Reservations.InHouseGuestBalance();
                return mInHouseGuestBalance.InHouseGuestBalanceReport();
            }
            catch (Exception Ex)
            {
                Utils.WriteLog(Ex, Utils.LogType.Error);
                throw Ex;
            }
        }

        /// <summary>
        /// Forwards the date range to ActiveReservationsReport.
        /// </summary>
        [HttpGet]
        public object GenerateActiveReservationsReport(DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                TorteBex.Reservations.ActiveReservations mActiveReservations = new TorteBex.Reservations.ActiveReservations();
                return mActiveReservations.ActiveReservationsReport(pStartDate, pEndDate);
            }
            catch (Exception Ex)
            {
                Utils.WriteLog(Ex, Utils.LogType.Error);
                throw Ex;
            }
        }

        /// <summary>
        /// Takes only the reservation status and no dates, unlike
        /// GenerateOutstandingBalancesReport, which also needs a date range.
        /// </summary>
        [HttpGet]
        public object GenerateAllOutstandingBalancesReport(int pReservationStatus)
        {
            try
            {
                TorteBex.Reservations.AllOutstandingBalances mAllOutstandingBalances = new TorteBex.Reservations.AllOutstandingBalances();
                return mAllOutstandingBalances.AllOutstandingBalancesReport(pReservationStatus);
            }
            catch (Exception Ex)
            {
                Utils.WriteLog(Ex, Utils.LogType.Error);
                throw Ex;
            }
        }

        /// <summary>
        /// Forwards the date range to CancelledReservationsReport.
        /// </summary>
        [HttpGet]
        public object GenerateCancelledReservationsReport(DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                TorteBex.Reservations.CancelledReservations mCancelledReservations = new TorteBex.Reservations.CancelledReservations();
                return mCancelledReservations.CancelledReservationsReport(pStartDate, pEndDate);
            }
            catch (Exception Ex)
            {
                Utils.WriteLog(Ex, Utils.LogType.Error);
                throw Ex;
            }
        }

        /// <summary>
        /// pByArrival and pByCancelled are two adjacent bools passed in that order. The controller
        /// does not stop both from being true or both false; DetailedCancelledReservations receives
        /// them as sent.
        /// </summary>
        [HttpGet]
        public object GenerateDetailedCancelledTransactionsReport(DateTime pStartDate, DateTime pEndDate, bool pByArrival, bool pByCancelled)
        {
            try
            {
                TorteBex.Reservations.DetailedCancelledReservations mCancelledReservations = new TorteBex.Reservations.DetailedCancelledReservations();
                return mCancelledReservations.DetailedCancelledReservationsReport(pStartDate, pEndDate, pByArrival, pByCancelled);
            }
            catch (Exception Ex)
            {
                Utils.WriteLog(Ex, Utils.LogType.Error);
                throw Ex;
            }
        }

        /// <summary>
        /// Forwards the date range to CancelledPercentageReservationsReport.
        /// </summary>
        [HttpGet]
        public object GenerateCancelledPercentageReservationsReport(DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                TorteBex.Reservations.CancelledPercentageReservations mCancelledPercentageReservations = new TorteBex.Reservations.CancelledPercentageReservations();
                return mCancelledPercentageReservations.CancelledPercentageReservationsReport(pStartDate, pEndDate);
            }
            catch (Exception Ex)
            {
                Utils.WriteLog(Ex, Utils.LogType.Error);
                throw Ex;
            }
        }

        /// <summary>
        /// Forwards the date range to NewlyCreatedReport.
        /// </summary>
        [HttpGet]
        public object GenerateNewlyCreatedReport(DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                TorteBex.Reservations.NewlyCreated mNewlyCreated = new TorteBex.Reservations.NewlyCreated();
                return mNewlyCreated.NewlyCreatedReport(pStartDate, pEndDate);
            }
            catch (Exception Ex)
            {
                Utils.WriteLog(Ex, Utils.LogType.Error);
                throw Ex;
            }
        }

        /// <summary>
        /// Month and year arrive as separate ints with pPackage between them. No range check is
        /// made here, so a month of 0 or 13 reaches ThreeMonthForecastReport unchanged.
        /// </summary>
        [HttpGet]
        public object GenerateThreeMonthForecastReport(int pMonthID, bool pPackage, int pYear)
        {
            try
            {
                TorteBex.Reservations.ThreeMonthForecast mThreeMonthForecast = new TorteBex.Reservations.ThreeMonthForecast();
                return mThreeMonthForecast.ThreeMonthForecastReport(pMonthID, pPackage, pYear);
            }
            catch (Exception Ex)
            {
                Utils.WriteLog(Ex, Utils.LogType.Error);
                throw Ex;
            }
        }

        /// <summary>
        /// pVoucher is a string from the query string, while the ReservationByStruct comes from the
        /// body. It uses a new ReservationBy, as the status action does.
        /// </summary>
        [HttpPost]
        public object GenerateReservationByVoucherReport(DateTime pStartDate, DateTime pEndDate, string pVoucher, TorteBex.Reservations.ReservationByStruct pReservationByStruct)
        {
            try
            {
                TorteBex.Reservations.ReservationBy mReservationByVoucher = new TorteBex.Reservations.ReservationBy();
                return mReservationByVoucher.ReservationByVoucherReport(pStartDate, pEndDate, pVoucher, pReservationByStruct);
            }
            catch (Exception Ex)
            {
                Utils.WriteLog(Ex, Utils.LogType.Error);
                throw Ex;
            }
        }

        /// <summary>
        /// mInclConfRes is forwarded unchanged after the dates to ReservationByPayPercentageReport.
        /// </summary>
        [HttpGet]
        public object GenerateReservationByPayPercentageReport(DateTime pStartDate, DateTime pEndDate, bool mInclConfRes)
        {
            try
            {
                TorteBex.Reservations.ReservationByPayPercentage mReservationByPayPercentage = new TorteBex.Reservations.ReservationByPayPercentage();
                return mReservationByPayPercentage.ReservationByPayPercentageReport(pStartDate, pEndDate, mInclConfRes);
            }
            catch (Exception Ex)
            {
                Utils.WriteLog(Ex, Utils.LogType.Error);
                throw Ex;
            }
        }

        /// <summary>
        /// pRoomType, pExcludeProvisional and pInclGhost go through in that order. The room-type
        /// lookup action below also takes a ghost flag, which it passes to its own loader.
        /// </summary>
        [HttpGet]
        public object GenerateRoomTypeHistoryForecastReport(DateTime pStartDate, DateTime pEndDate, int pRoomType, bool pExcludeProvisional, bool pInclGhost)
        {
            try
            {
                TorteBex.Reservations.RoomTypeHistoryForecast mRoomTypeHistoryForecast = new TorteBex.Reservations.RoomTypeHistoryForecast();
                return mRoomTypeHistoryForecast.RoomTypeHistoryForecastReport(pStartDate, pEndDate, pRoomType, pExcludeProvisional, pInclGhost);
            }
            catch (Exception Ex)
            {
                Utils.WriteLog(Ex, Utils.LogType.Error);
                throw Ex;
            }
        }

        /// <summary>
        /// The only action here that returns lookup data instead of a report. It calls the static
        /// SdlUtils.TableSetup method directly, without creating any object.
        /// </summary>
        [HttpGet]
        public List<SdlUtils.Structs.TypeStruct> LoadRoomTypesExclHourlyConf(bool pInclGhostRoom)
        {
            try
            {
                return (SdlUtils.TableSetup.LoadRoomTypesExclHourlyConf(pInclGhostRoom));
            }
            catch (Exception Ex)
            {
                Utils.WriteLog(Ex, Utils.LogType.Error);
                throw Ex;
            }
        }

        /// <summary>
        /// Uses a new ReservationBy with only dates and the body struct; no extra filter value is
        /// passed.
        /// </summary>
        [HttpPost]
        public object GenerateReservationListReport(DateTime pStartDate, DateTime pEndDate, TorteBex.Reservations.ReservationByStruct pReservationByStruct)
        {
            try
            {
                TorteBex.Reservations.ReservationBy mReservationList = new TorteBex.Reservations.ReservationBy();
                return mReservationList.ReservationListReport(pStartDate, pEndDate, pReservationByStruct);
            }
            catch (Exception Ex)
            {
                Utils.WriteLog(Ex, Utils.LogType.Error);
                throw Ex;
            }
        }

        /// <summary>
        /// pSelectedRate is an int forwarded between the dates and the body struct.
        /// </summary>
        [HttpPost]
        public object GenerateReservationByRateReport(DateTime pStartDate, DateTime pEndDate, int pSelectedRate, TorteBex.Reservations.ReservationByStruct pReservationByStruct)
        {
            try
            {
                TorteBex.Reservations.ReservationBy mReservationByRate = new TorteBex.Reservations.ReservationBy();
                return mReservationByRate.ReservationByRateReport(pStartDate, pEndDate, pSelectedRate, pReservationByStruct);
            }
            catch (Exception Ex)
            {
                Utils.WriteLog(Ex, Utils.LogType.Error);
                throw Ex;
            }
        }

        /// <summary>
        /// pResReason is forwarded in the same slot the rate action uses for its rate.
        /// </summary>
        [HttpPost]
        public object GenerateReservationByReasonReport(DateTime pStartDate, DateTime pEndDate, int pResReason, TorteBex.Reservations.ReservationByStruct pReservationByStruct)
        {
            try
            {
                TorteBex.Reservations.ReservationBy mReservationByReason = new TorteBex.Reservations.ReservationBy();
                return mReservationByReason.ReservationByReasonReport(pStartDate, pEndDate, pResReason, pReservationByStruct);
            }
            catch (Exception Ex)
            {
                Utils.WriteLog(Ex, Utils.LogType.Error);
                throw Ex;
            }
        }

        /// <summary>
        /// Only the dates and the body struct are forwarded to OwnWebsiteReport.
        /// </summary>
        [HttpPost]
        public object GenerateOwnWebsiteReport(DateTime pStartDate, DateTime pEndDate, TorteBex.Reservations.ReservationByStruct pReservationByStruct)
        {
            try
            {
                TorteBex.Reservations.ReservationBy mOwnWebsite = new TorteBex.Reservations.ReservationBy();
                return mOwnWebsite.OwnWebsiteReport(pStartDate, pEndDate, pReservationByStruct);
            }
            catch (Exception Ex)
            {
                Utils.WriteLog(Ex, Utils.LogType.Error);
                throw Ex;
            }
        }

        /// <summary>
        /// pEmployee and pCreatedEmployee are forwarded together. The struct parameter has a
        /// different name here but the same ReservationByStruct type, and it still binds from the
        /// body.
        /// </summary>
        [HttpPost]
        public object GenerateReservationByEmployeeReport(DateTime pStartDate, DateTime pEndDate, int pEmployee, bool pCreatedEmployee, TorteBex.Reservations.ReservationByStruct pResEmployeeStruct)
        {
            try
            {
                TorteBex.Reservations.ReservationBy mReservationByEmployee = new TorteBex.Reservations.ReservationBy();
                return mReservationByEmployee.ReservationByEmployeeReport(pStartDate, pEndDate, pEmployee, pCreatedEmployee, pResEmployeeStruct);
            }
            catch (Exception Ex)
            {
                Utils.WriteLog(Ex, Utils.LogType.Error);
                throw Ex;
            }
        }

        /// <summary>
        /// pUseRepServer is passed through; the controller does not choose a server itself. The
        /// nationality ID goes first, as ReservationByNationalityReport expects.
        /// </summary>
        [HttpPost]
        public object GenerateReservationByNationalityReport(DateTime pStartDate, DateTime pEndDate, int pNationality, bool pUseRepServer, TorteBex.Reservations.ReservationByStruct pReservationByStruct)
        {
            try
            {
                TorteBex.Reservations.ReservationBy mReservationByNationality = new TorteBex.Reservations.ReservationBy();
                return mReservationByNationality.ReservationByNationalityReport(pStartDate, pEndDate, pNationality, pUseRepServer, pReservationByStruct);
            }
            catch (Exception Ex)
            {
                Utils.WriteLog(Ex, Utils.LogType.Error);
                throw Ex;
            }
        }

        /// <summary>
        /// Same shape as the nationality action, with the business-source ID in the filter slot.
        /// </summary>
        [HttpPost]
        public object GenerateReservationByBusinessSourceReport(DateTime pStartDate, DateTime pEndDate, int pBusSource, bool pUseRepServer, TorteBex.Reservations.ReservationByStruct pReservationByStruct)
        {
            try
            {
                TorteBex.Reservations.ReservationBy mReservationByBusinessSource = new TorteBex.Reservations.ReservationBy();
                return mReservationByBusinessSource.ReservationByBusinessSourceReport(pStartDate, pEndDate, pBusSource, pUseRepServer, pReservationByStruct);
            }
            catch (Exception Ex)
            {
                Utils.WriteLog(Ex, Utils.LogType.Error);
                throw Ex;
            }
        }

        /// <summary>
        /// Same shape again, with pResText1 as the filter value and pUseRepServer forwarded
        /// untouched.
        /// </summary>
        [HttpPost]
        public object GenerateReservationByResText1Report(DateTime pStartDate, DateTime pEndDate, int pResText1, bool pUseRepServer, TorteBex.Reservations.ReservationByStruct pReservationByStruct)
        {
            try
            {
                TorteBex.Reservations.ReservationBy mReservationByResText1 = new TorteBex.Reservations.ReservationBy();
                return mReservationByResText1.ReservationByResText1Report(pStartDate, pEndDate, pResText1, pUseRepServer, pReservationByStruct);
            }
            catch (Exception Ex)
            {
                Utils.WriteLog(Ex, Utils.LogType.Error);
                throw Ex;
            }
        }

        /// <summary>
        /// The last ReservationBy action. pRoom fills the filter slot, and errors are logged and
        /// rethrown like its neighbours.
        /// </summary>
        [HttpPost]
        public object GenerateReservationByRoomReport(DateTime pStartDate, DateTime pEndDate, int pRoom, bool pUseRepServer, TorteBex.Reservations.ReservationByStruct pReservationByStruct)
        {
            try
            {
                TorteBex.Reservations.ReservationBy mReservationByRoom = new TorteBex.Reservations.ReservationBy();
                return mReservationByRoom.ReservationByRoomReport(pStartDate, pEndDate, pRoom, pUseRepServer, pReservationByStruct);
            }
            catch (Exception Ex)
            {
                Utils.WriteLog(Ex, Utils.LogType.Error);
                throw Ex;
            }
        }
    }
}
