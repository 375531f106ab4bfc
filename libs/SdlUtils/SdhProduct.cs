using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using DatabaseHandlers;
using SBase;
using System.Reflection;
using SdlUtils.Enums;
using SdlUtils.Structs;

namespace SdlUtils
{
    /// <summary>
    /// The stock side of a product. A stock product is counted in master units (a bottle, a case, or for a
    /// bulk product a litre or kilogram); SalesQuantity is the master unit's content in its measure (units, ml or mg),
    /// and SmallUnitsProductID names the smaller product (a tot, a slice) that it is sold in.
    /// </summary>
    public partial class SdhProduct
    {
        /// <summary>
        /// Its own copy of the SdlProducts row, apart from the channel settings' copy. Neither sees
        /// values set on the other.
        /// </summary>
        DataRow mStockRow;

        /// <summary>A product's place in the order the products are shown in, as the settings screen's list sets it.</summary>
        public class MultiSelectSequenceModel
        {
            public int ID;
            public int Sequence;
        }

        public SdhProduct()
        {
        }

        /// <summary>The product of the ID as the cache holds it, or a new active product of the category pProductTypeID where there is none.</summary>
        public SdhProduct(int pProductTypeID, int pProductID)
        {
            SdhProduct lProduct = SdlCache.GetProduct(pProductID);
            if (lProduct == null)
            {
                // -1 marks a product not stored yet; Save inserts where the ID is 0 or below.
                ProductID = -1;
                ProductTypeID = pProductTypeID;
                IsActive = true;
                return;
            }
            // The copy is shallow: reference fields, the cached rows mStockRow and mChannelRow
            // among them, are shared with the cached product, so values set through one are seen
            // through the other.
            foreach (FieldInfo lField in typeof(SdhProduct).GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                lField.SetValue(this, lField.GetValue(lProduct));
            }
        }

        /// <summary>True where a product (an active one) is of the category.</summary>
        public static bool CheckProductsOnProductType(int pProductTypeID)
        {
            // Only active products count; a category holding only inactive ones gives false.
            return SdlCache.Products.Any(P => P.IsActive && P.ProductTypeID == pProductTypeID);
        }

        /// <summary>The active products in the order they are shown in (SdlProducts.DisplaySequence), by category.</summary>
        public static List<ProductDisplaySequence> GetProductDisplaySequences()
        {
            // The LEFT JOIN keeps products whose category row is gone. Their NULL category name
            // sorts first, as NULLs do in ascending order.
            return SdlData.GetTable("SELECT P.ProductID, P.Name, P.ProductTypeID, T.Name AS ProductType, P.DisplaySequence FROM SdlProducts P WITH (NOLOCK) " +
                                    "LEFT JOIN SdlProductTypes T WITH (NOLOCK) ON T.ProductTypeID = P.ProductTypeID WHERE P.IsActive = 1 ORDER BY T.Name, P.DisplaySequence, P.Name").Rows.Cast<DataRow>()
                          .Select(R => new ProductDisplaySequence()
                          {
                              ProductID = SdlData.GetInt(R, "ProductID"), Name = SdlData.GetString(R, "Name"), ProductTypeID = SdlData.GetInt(R, "ProductTypeID"),
                              ProductType = SdlData.GetString(R, "ProductType"), DisplaySequence = SdlData.GetInt(R, "DisplaySequence")
                          }).ToList();
        }

        /// <summary>Gives each product of the list its place (SdlProducts.DisplaySequence); false where one names no product.</summary>
        public static bool SetProductSequence(List<MultiSelectSequenceModel> pParam)
        {
            // An empty or null list gives false even though nothing failed.
            bool lAll = pParam != null && pParam.Count > 0;
            foreach (MultiSelectSequenceModel lItem in pParam ?? new List<MultiSelectSequenceModel>())
            {
                // Execute is left of the && so every item is still updated after one fails. An ID
                // that matches no row affects 0 rows and makes the result false.
                lAll = PosDb.Execute("UPDATE SdlProducts SET DisplaySequence = " + lItem.Sequence + " WHERE ProductID = " + lItem.ID) == 1 && lAll;
            }
            return lAll;
        }

        /// <summary>The cost price captured on the product (SdlProducts.CostPrice).</summary>
        public decimal CostPrice
        {
            get { return SdlData.GetDecimal(stockRow(), "CostPrice"); }
            set { stockRow()["CostPrice"] = value; }
        }

        /// <summary>The stock level at which the product is re-ordered (SdlProducts.ReOrderLevel).</summary>
        public decimal ReOrderLevel
        {
            get { return SdlData.GetDecimal(stockRow(), "ReOrderLevel"); }
            set { stockRow()["ReOrderLevel"] = value; }
        }

        /// <summary>The product's SdlProducts row, read on first use.</summary>
        DataRow stockRow()
        {
            if (mStockRow == null)
            {
                DataTable lTable = SdlData.GetTable("SELECT * FROM SdlProducts WITH (NOLOCK) WHERE ProductID = " + ProductID);
                // An unknown ID gives a new empty row that is not added to the table, so its
                // columns read as empty.
                mStockRow = lTable.Rows.Count > 0 ? lTable.Rows[0] : lTable.NewRow();
            }
            return mStockRow;
        }

        /// <summary>
        /// What pUnits master units of the product cost now: the received prices (of the storage area, -1 for all)
        /// averaged over the units received, else the cost price captured on the product.
        /// </summary>
        public static decimal GetProductCurrentCostPrice(SdhProduct pProduct, decimal pUnits, int pStorageAreaID)
        {
            if (pProduct == null)
            {
                return 0;
            }
            // A weighted average over positive receipts only. Example: 10 received at 5 and 30 at
            // 7 give (50 + 210) / 40 = 6.5 a unit, so 2 units cost 13. A storage area of 0 or
            // below means all areas.
            DataTable lTable = SdlData.GetTable("SELECT SUM(D.UnitPrice * D.NumUnitsReceived), SUM(D.NumUnitsReceived) " +
                "FROM SdlGoodsReceivedDetail D WITH (NOLOCK) INNER JOIN SdlGoodsReceivedHeader H WITH (NOLOCK) ON H.OrderNumber = D.OrderNumber " +
                "WHERE D.ProductID = " + pProduct.ProductID + " AND D.NumUnitsReceived > 0" + (pStorageAreaID > 0 ? " AND H.StorageAreaID = " + pStorageAreaID : ""));
            // SUM over no rows still gives one row of NULLs; the check also keeps the division off
            // zero.
            if (lTable.Rows.Count > 0 && lTable.Rows[0][1] != DBNull.Value && Convert.ToDecimal(lTable.Rows[0][1]) > 0)
            {
                // Rounded to 4 places. The fallback to the captured cost price below is not
                // rounded.
                return Math.Round(Convert.ToDecimal(lTable.Rows[0][0]) / Convert.ToDecimal(lTable.Rows[0][1]) * pUnits, 4);
            }
            return pProduct.CostPrice * pUnits;
        }

        /// <summary>Sets the product's stock on hand to nothing in every storage area that holds it; false where there is no such product.</summary>
        public static bool ClearProductStock(int pProductID, int pActiveUserID)
        {
            if (SdlCache.GetProduct(pProductID) == null)
            {
                return false;
            }
            // Only areas that have a SdlGoodsOnHand row for the product are cleared. True is
            // returned even where there are none.
            foreach (int lAreaID in PosDb.Rows("SELECT DISTINCT StorageAreaID FROM SdlGoodsOnHand WITH (NOLOCK) WHERE ProductID = " + pProductID, (D, R) => D.SQLGetId(R, 0)))
            {
                UpdateStockOnHand(pProductID, lAreaID, 0, 0, true, pActiveUserID, 0, "", "cleared");
            }
            return true;
        }
    }

    public partial class SdhProduct
    {
        #region Product maintenance

        /// <summary>The active smaller units (products sold as part of another's master unit) measured as pMeasurementTypeID, by name.</summary>
        public static List<SdhProduct> LoadSmallerUnitProductsList(int pMeasurementTypeID)
        {
            return SdlCache.Products.Where(P => P.IsActive && P.IsSmallProduct && P.MeasurementTypeID == pMeasurementTypeID).OrderBy(P => P.Name).ToList();
        }

        /// <summary>The active stock items measured as pMeasurementTypeID that may be sold in smaller units (not smaller units themselves), by name.</summary>
        public static List<SdhProduct> LoadChooseMasterProductList(int pMeasurementTypeID)
        {
            // A master must not itself be a smaller unit, so no chain of smaller units is offered.
            return SdlCache.Products.Where(P => P.IsActive && P.IsStockItem && !P.IsSmallProduct && P.MeasurementTypeID == pMeasurementTypeID).OrderBy(P => P.Name).ToList();
        }

        /// <summary>
        /// Moves a sub-category of category pOriginalProductTypeID (named pSubCategoryName where that is given) to category
        /// pProductTypeID, with its products of the original category. False where the sub-category is not of the original
        /// category or the new category is unknown.
        /// </summary>
        public static bool UpdateProductCategory(int pOriginalProductTypeID, int pProductTypeID, int pSubCategoryID, string pSubCategoryName, int pActiveUser)
        {
            // The sub-category must belong to the original category; one from another category is
            // refused, not moved.
            SubCategory lSub = SdlCache.SubCategories.FirstOrDefault(S => S.SubCategoryID == pSubCategoryID && S.ProductTypeID == pOriginalProductTypeID);
            if (lSub == null || SdlCache.GetProductType(pProductTypeID) == null)
            {
                return false;
            }
            // A given name is trimmed. A null or empty one keeps the current name.
            string lName = String.IsNullOrEmpty(pSubCategoryName) ? lSub.Name : pSubCategoryName.Trim();
            PosDb.Execute("UPDATE SdlSubCategories SET ProductTypeID = " + pProductTypeID + ", Name = " + Utils.SQLString(lName, false) + " WHERE SubCategoryID = " + pSubCategoryID);
            // Only products still in the original category move; the count affected goes into the
            // activity log.
            int lMoved = PosDb.Execute("UPDATE SdlProducts SET ProductTypeID = " + pProductTypeID + " WHERE SubCategoryID = " + pSubCategoryID + " AND ProductTypeID = " + pOriginalProductTypeID);
            SdlActivityLog.AddActivity("Sub-category " + lName + " moved from " + SdhProductTypes.getName(pOriginalProductTypeID) + " to " + SdhProductTypes.getName(pProductTypeID) +
                                       " with " + lMoved + " products", ActivityCategory.Product, pSubCategoryID, pActiveUser);
            return true;
        }

        /// <summary>True where a product other than pProductID has the scale's product number pScaleProdID.</summary>
        public static bool ScaleProdIDExist(int pScaleProdID, int pProductID)
        {
            // The product's own row is left out so re-saving it does not clash with itself.
            return Utils.CountRows("SdlProducts", "WHERE ScaleProductID = " + pScaleProdID + " AND ProductID <> " + pProductID) > 0;
        }

        /// <summary>The scale's next free product number: one above the highest a product has ("1" where none has one).</summary>
        public static string GetNextScaleProdID()
        {
            // Example: highest number 41 gives "42". Invariant culture keeps the text free of
            // group separators.
            return (PosDb.Rows("SELECT MAX(ScaleProductID) FROM SdlProducts WITH (NOLOCK)", (D, R) => D.SQLGetId(R, 0)).FirstOrDefault() + 1).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>How many active products are sold on the venue's own website at a price of their own (SdlProducts.OwnWebsiteProduct, Price).</summary>
        public static int CountInternetRatesOnProduct()
        {
            return Utils.CountRows("SdlProducts", "WHERE OwnWebsiteProduct = " + DatabaseHandler.SQLBoolean(true) + " AND IsActive = " + DatabaseHandler.SQLBoolean(true));
        }

        /// <summary>
        /// Takes a smaller unit off the products sold in it; it stays a product of its own, active or not as pIsActive says.
        /// False where it is no smaller unit.
        /// </summary>
        public static bool RemoveSmallerUnitFromProduct(bool pIsActive, int pSmallUnitProductID)
        {
            SdhProduct lSmall = SdlCache.GetProduct(pSmallUnitProductID);
            if (lSmall == null || !lSmall.IsSmallProduct)
            {
                return false;
            }
            // Every master product sold in this smaller unit is unlinked first, then the smaller
            // unit's own active flag is set.
            PosDb.Execute("UPDATE SdlProducts SET SmallUnitsProductID = NULL WHERE SmallUnitsProductID = " + pSmallUnitProductID);
            PosDb.Execute("UPDATE SdlProducts SET IsActive = " + DatabaseHandler.SQLBoolean(pIsActive) + " WHERE ProductID = " + pSmallUnitProductID);
            return true;
        }

        /// <summary>What one of the product's smaller units costs: its share of the master unit's current cost; 0 where it is sold in none.</summary>
        public static decimal GetSmallerUnitPrice(int pProductID)
        {
            SdhProduct lProduct = SdlCache.GetProduct(pProductID);
            SdhProduct lSmall = lProduct == null ? null : SdlCache.GetProduct(lProduct.SmallUnitsProductID);
            // Guarded below, so an unknown or empty master content never divides by zero.
            decimal lContent = lProduct == null ? 0 : SdlCache.GetMasterUnitContent(lProduct);
            if (lSmall == null || lContent <= 0)
            {
                return 0;
            }
            // Example: a 750 ml bottle costing 150 with a 25 ml tot gives 150 * 25 / 750 = 5.
            return Math.Round(GetProductCurrentCostPrice(lProduct, 1, -1) * lSmall.SalesQuantity / lContent, 4);
        }

        /// <summary>The percentage of the category's tax ("0" where it has none).</summary>
        public static string GetProductTaxPerc(int pProductTypeID)
        {
            SdhProductType lType = SdlCache.GetProductType(pProductTypeID);
            // An unknown category gives an empty TaxInfo whose ID is 0, so "0" is returned.
            Structs.TaxInfo lTax = lType == null ? new Structs.TaxInfo() : SdlCache.GetTaxInfo(lType.TaxID);
            // "0.##" drops trailing zeros: 15 gives "15", 12.5 gives "12.5".
            return lTax.mTaxID > 0 ? lTax.mPercentage.ToString("0.##", CultureInfo.InvariantCulture) : "0";
        }

        /// <summary>True where the product's stock has moved: received, counted, issued, transferred or held in a storage area.</summary>
        public static bool IsStockPerformedOnProduct(Int32 pProductID)
        {
            string lWhere = "WHERE ProductID = " + pProductID;
            // Stops at the first table that holds a row for the product.
            return new[] { "SdlGoodsReceivedDetail", "SdlStockTake", "SdlIssuedStock", "SdlStockTransfers", "SdlGoodsOnHand" }.Any(T => Utils.CountRows(T, lWhere) > 0);
        }

        /// <summary>True where a rate prices the product itself (SdRateValues).</summary>
        public static bool IsProductLinkedToRate(Int32 pProductID)
        {
            return Utils.CountRows("SdRateValues", "WHERE ProductID = " + pProductID) > 0;
        }

        /// <summary>
        /// Prices the product at pPrice a unit under every active rate that is no package, from today for a year (in place of
        /// the prices it had on those days), and makes pPrice its own price. False for an unknown product or a price below 0.
        /// </summary>
        public static bool DoProductRates(int pProductID, decimal pPrice)
        {
            if (SdlCache.GetProduct(pProductID) == null || pPrice < 0)
            {
                return false;
            }
            // All stops at the first rate that fails, leaving later rates unpriced; the product's
            // own price below is still set.
            bool lDone = SdlCache.RateNames.Where(N => N.IsActive && !N.IsPackage).ToList().All(N => new SdhMonthRates().AddNewProductRates(pProductID, -1, N.RateNameID, 12, pPrice));
            // Invariant culture writes the decimal point as "." whatever the server's culture.
            PosDb.Execute("UPDATE SdlProducts SET Price = " + pPrice.ToString(CultureInfo.InvariantCulture) + " WHERE ProductID = " + pProductID);
            return lDone;
        }

        /// <summary>The product's price today under the rate name (0 where the rate has none).</summary>
        public static decimal GetProductPrice(int pProductID, int pRateNameID)
        {
            return SdhMonthRates.GetProductPriceForDate(pRateNameID, pProductID, DateTime.Today);
        }

        #endregion
    }

    /// <summary>The variances of a stock take (the units counted less the balance listed), their reasons and costs, and their posting to the stock on hand.</summary>
    public partial class StockTakeVariance
    {
        /// <summary>A product's count as corrected on the variance screen (master units and smaller units), with the variance's reason.</summary>
        public class StockTakeVarianceProduct
        {
            public int ProductID;
            public decimal UnitsRecorded;
            public decimal SmallerUnitsRecorded;
            public string Reason = "";
            public string ProductName = "";
            public int StorageAreaID;
            /// <summary>The master units that the take listed as on hand, the variance in master units and what it costs.</summary>
            public decimal UnitsAvailable;
            public decimal VarianceUnits;
            public decimal VarianceCost;
        }

        /// <summary>
        /// The products of a stock take (of one storage area where pStorageAreaID is given) with their counts (in master units
        /// and smaller units), the balances listed, the variances costed at each line's cost, and their reasons; by name.
        /// </summary>
        public static List<StockTakeVarianceProduct> GetStockTakeVarianceProducts(int pScheduleID, int pStorageAreaID)
        {
            List<StockTakeVarianceProduct> lList = new List<StockTakeVarianceProduct>();
            foreach (DataRow lRow in SdlData.GetTable("SELECT ProductID, StorageAreaID, BalanceAvailable, UnitsRecorded, CostPrice, Reason FROM SdlStockTake WITH (NOLOCK) WHERE ProductID IS NOT NULL AND ScheduleID = " +
                                                      pScheduleID + (pStorageAreaID > 0 ? " AND StorageAreaID = " + pStorageAreaID : "")).Rows)
            {
                SdhProduct lProduct = SdlCache.GetProduct(SdlData.GetInt(lRow, "ProductID"));
                StockTakeVarianceProduct lItem = new StockTakeVarianceProduct()
                {
                    ProductID = SdlData.GetInt(lRow, "ProductID"),
                    ProductName = lProduct == null ? "" : lProduct.Name,
                    StorageAreaID = SdlData.GetInt(lRow, "StorageAreaID"),
                    Reason = SdlData.GetString(lRow, "Reason"),
                    UnitsAvailable = GoodsOnHand.GetDbBalanceAsUnits(lProduct, SdlData.GetDecimal(lRow, "BalanceAvailable")),
                    UnitsRecorded = GoodsOnHand.GetDbBalanceAsUnits(lProduct, SdlData.GetDecimal(lRow, "UnitsRecorded"))
                };
                // Example: 8 counted against 10 listed gives -2, a loss.
                lItem.VarianceUnits = lItem.UnitsRecorded - lItem.UnitsAvailable;
                // The counts are already in master units here, so 0 smaller units are passed.
                lItem.VarianceCost = GetTotalVarianceCost(lItem.VarianceUnits, 0, lProduct, lItem.StorageAreaID, SdlData.GetDecimal(lRow, "CostPrice"));
                SdhProduct lSmaller = null;
                // Split into master and smaller units only after the variance is costed, so the
                // variance uses the whole count.
                SdlCache.doStockProductFractionUnits(lProduct, ref lItem.UnitsRecorded, ref lItem.SmallerUnitsRecorded, ref lSmaller);
                lList.Add(lItem);
            }
            // Products missing from the cache have an empty name and sort first.
            return lList.OrderBy(P => P.ProductName).ToList();
        }

        /// <summary>Corrects the counts of products in a storage area, costing each variance; false where the take's stock was updated.</summary>
        public static bool UpdateVariances(int pScheduleID, int pStorageAreaID, int pActiveUserID, List<StockTakeVarianceProduct> pProductsList)
        {
            // A take that is not open saves nothing.
            if (!StockTakeSchedule.IsOpen(pScheduleID))
            {
                return false;
            }
            foreach (StockTakeVarianceProduct lItem in pProductsList ?? new List<StockTakeVarianceProduct>())
            {
                StockTakeSchedule.SaveStockTakeCount(pScheduleID, pStorageAreaID, lItem.ProductID, lItem.UnitsRecorded, lItem.SmallerUnitsRecorded, DateTime.Now, pActiveUserID);
                // Only this product's line in this area is re-costed, right after its count is
                // saved.
                costVariances(pScheduleID, " AND ProductID = " + lItem.ProductID + " AND StorageAreaID = " + pStorageAreaID);
                SdlActivityLog.AddActivity("Stock take #" + pScheduleID + ": count of " + SdhProducts.GetProductName(lItem.ProductID) + " altered to " + lItem.UnitsRecorded.ToString("0.####"),
                                           ActivityCategory.StockTakes, pScheduleID, pActiveUserID);
            }
            return true;
        }

        /// <summary>Saves the reasons for the products' variances; false where none of them is on the take.</summary>
        public static bool SaveVarianceReasons(int pScheduleID, List<StockTakeVarianceProduct> pProducts)
        {
            // The result counts rows changed. A line without a storage area updates the product in
            // every area of the take.
            int lSaved = 0;
            foreach (StockTakeVarianceProduct lItem in pProducts ?? new List<StockTakeVarianceProduct>())
            {
                lSaved += PosDb.Execute("UPDATE SdlStockTake SET Reason = " + Tables.SQLString("SdlStockTake", "Reason", lItem.Reason, true) + " WHERE ScheduleID = " + pScheduleID + " AND ProductID = " + lItem.ProductID +
                                        (lItem.StorageAreaID > 0 ? " AND StorageAreaID = " + lItem.StorageAreaID : ""));
            }
            return lSaved > 0;
        }

        /// <summary>
        /// Posts a counted stock take: each product's count (of the storage area given, else of each area) becomes its
        /// stock on hand there, its variance costed, and the take is stamped as updated once all its counts are posted.
        /// False where the take is not counted yet or its stock was updated already.
        /// </summary>
        public static bool UpdateStock(Structs.UpdateStockVairanceData pStockTakeData)
        {
            StockTakeSchedule lSchedule = StockTakeSchedule.Load(pStockTakeData.ScheduleID);
            // The take must be counted (StockTakenDate set) and not yet posted (DateStockUpdated
            // unset).
            if (lSchedule == null || lSchedule.StockTakenDate == DateTime.MinValue || lSchedule.DateStockUpdated > DateTime.MinValue)
            {
                return false;
            }
            // Only lines not yet posted are picked, so running this again or for a second area
            // never posts a line twice.
            string lWhere = " AND StorageAreaID " + (pStockTakeData.StorageAreaID > 0 ? "= " + pStockTakeData.StorageAreaID : "> 0") + " AND (IsTransCreated IS NULL OR IsTransCreated = 0)";
            // Variances are costed before the counts overwrite the stock on hand, on the same
            // lines as are posted.
            costVariances(pStockTakeData.ScheduleID, lWhere);
            foreach (DataRow lRow in SdlData.GetTable("SELECT ProductID, StorageAreaID, UnitsRecorded, CostPrice FROM SdlStockTake WITH (NOLOCK) WHERE ScheduleID = " + pStockTakeData.ScheduleID + lWhere).Rows)
            {
                decimal lUnits = SdlData.GetDecimal(lRow, "UnitsRecorded");
                SdhProduct.UpdateStockOnHand(SdlData.GetInt(lRow, "ProductID"), SdlData.GetInt(lRow, "StorageAreaID"), lUnits, lUnits, true, pStockTakeData.ActiveUserID,
                                             SdlData.GetDecimal(lRow, "CostPrice"), "", "stock take #" + pStockTakeData.ScheduleID);
            }
            // Lines are marked posted only after their stock was written, using the same condition
            // that picked them.
            PosDb.Execute("UPDATE SdlStockTake SET IsTransCreated = 1 WHERE ScheduleID = " + pStockTakeData.ScheduleID + lWhere);
            // The take is stamped only when no line is left unposted, so posting one area at a
            // time keeps it open until the last area is done.
            PosDb.Execute("UPDATE SdlStockSchedule SET DateStockUpdated = GETDATE() WHERE ScheduleID = " + pStockTakeData.ScheduleID +
                          " AND NOT EXISTS (SELECT 1 FROM SdlStockTake WITH (NOLOCK) WHERE ScheduleID = " + pStockTakeData.ScheduleID + " AND (IsTransCreated IS NULL OR IsTransCreated = 0))");
            SdlActivityLog.AddActivity("User updated the stock of stock take #" + pStockTakeData.ScheduleID, ActivityCategory.StockTakes, pStockTakeData.ScheduleID, pStockTakeData.ActiveUserID);
            return true;
        }

        /// <summary>Costs the variances of a take's lines (those the condition picks): the units counted less the balance listed, in master units, at the line's cost.</summary>
        private static void costVariances(int pScheduleID, string pWhere)
        {
            foreach (DataRow lRow in SdlData.GetTable("SELECT StockTakeID, ProductID, StorageAreaID, BalanceAvailable, UnitsRecorded, CostPrice FROM SdlStockTake WITH (NOLOCK) WHERE ScheduleID = " + pScheduleID + pWhere).Rows)
            {
                SdhProduct lProduct = SdlCache.GetProduct(SdlData.GetInt(lRow, "ProductID"));
                // The difference is taken in stored units first, then turned into master units.
                decimal lVariance = GoodsOnHand.GetDbBalanceAsUnits(lProduct, SdlData.GetDecimal(lRow, "UnitsRecorded") - SdlData.GetDecimal(lRow, "BalanceAvailable"));
                decimal lCost = GetTotalVarianceCost(lVariance, 0, lProduct, SdlData.GetInt(lRow, "StorageAreaID"), SdlData.GetDecimal(lRow, "CostPrice"));
                PosDb.Execute("UPDATE SdlStockTake SET VarianceCost = " + lCost.ToString(System.Globalization.CultureInfo.InvariantCulture) + " WHERE StockTakeID = " + SdlData.GetInt(lRow, "StockTakeID"));
            }
        }

        /// <summary>
        /// The cost of a variance of pUnits master units and pSmallerUnits of the product's smaller units: at pCostPrice
        /// a master unit where it is given, else at the product's current cost in the storage area.
        /// </summary>
        public static decimal GetTotalVarianceCost(decimal pUnits, decimal pSmallerUnits, SdhProduct pProduct, int pStorageAreaID, decimal pCostPrice = -1)
        {
            if (pProduct == null)
            {
                return 0;
            }
            // Smaller units are folded into master units, so the cost is applied once.
            decimal lUnits = GoodsOnHand.GetUnitsWithSmallerUnits(pProduct, pUnits, pSmallerUnits);
            // Any pCostPrice of 0 or more is used as given, 0 too. Only a negative one (the
            // default -1) looks up the current cost. Example: 2.5 units at 40 cost 100.
            decimal lCost = pCostPrice >= 0 ? pCostPrice : SdhProduct.GetProductCurrentCostPrice(pProduct, 1, pStorageAreaID);
            return Math.Round(lUnits * lCost, 4);
        }
    }
}
