using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SdlUtils.Enums;
using SdlUtils.Controls;
using SdlUtils.Structs;

namespace SdlUtils
{
    /// <summary>Product lookups and stock balances over the cache's products and SdlGoodsOnHand.</summary>
    public partial class SdhProducts
    {
        /// <summary>The product's name; "" for an unknown product.</summary>
        public static string GetProductName(int pProductID)
        {
            SdhProduct lProduct = SdlCache.GetProduct(pProductID);
            return lProduct == null ? "" : lProduct.Name;
        }

        /// <summary>The product's description; "" for an unknown product.</summary>
        public static string GetProductDescription(int pProductID)
        {
            SdhProduct lProduct = SdlCache.GetProduct(pProductID);
            return lProduct == null ? "" : lProduct.Description;
        }

        /// <summary>The category of the product; -1 for an unknown product.</summary>
        public static int GetProductTypeID(int pProductID)
        {
            return SdlCache.GetProductTypeID(pProductID);
        }

        /// <summary>The description of the product's category; "" for an unknown product.</summary>
        public static string GetProductTypeDescription(int pProductID)
        {
            return SdhProductTypes.getDescription(SdlCache.GetProductTypeID(pProductID));
        }

        /// <summary>
        /// The booking wizard's room types: the active room types that are not ghost rooms, let by the night (24 hours) where
        /// p24HourRooms, else by the hour, each with its active rooms that no active reservation holds from pStartDate to
        /// pEndDate; the types with a free room only, by name.
        /// </summary>
        public static List<WizardRoomTypeSelect> GetWizardAccommodationProducts(bool p24HourRooms, DateTime pStartDate, DateTime pEndDate)
        {
            // A reservation holds a room where it arrives before pEndDate and departs after
            // pStartDate. A stay departing at 10:00 leaves the room free for a start at 10:00.
            // Checked-out and cancelled reservations never hold a room; a null status counts as 0
            // and does hold it.
            List<int> lTaken = SdlData.GetTable("SELECT DISTINCT ProductID FROM SdReservations WITH (NOLOCK) WHERE IsActive = 1 AND ProductID IS NOT NULL AND ISNULL(ReservationStatusID, 0) NOT IN (" +
                                                (int)ResStatus.CheckedOut + ", " + (int)ResStatus.Cancelled + ") AND DateArrival < '" + pEndDate.ToString("yyyy-MM-dd HH:mm:ss") +
                                                "' AND DateDepart > '" + pStartDate.ToString("yyyy-MM-dd HH:mm:ss") + "'").Rows.Cast<DataRow>().Select(R => SdlData.GetInt(R, "ProductID")).ToList();
            List<WizardRoomTypeSelect> lTypes = new List<WizardRoomTypeSelect>();
            // p24HourRooms must equal Is24Hours exactly, so a call lists either the nightly types
            // or the hourly ones, never both.
            foreach (SdhProductType lType in SdlCache.ProductTypes.Where(T => T.IsActive && T.IsAccommodation && !T.IsGhostRoom && T.Is24Hours == p24HourRooms).OrderBy(T => T.Name))
            {
                List<int> lFree = SdlCache.Products.Where(P => P.ProductTypeID == lType.ProductTypeID && P.IsActive && !lTaken.Contains(P.ProductID)).OrderBy(P => P.Name).Select(P => P.ProductID).ToList();
                // A type whose rooms are all taken, or that has no active rooms, is left out
                // rather than listed with an empty FreeProductIDs.
                if (lFree.Count > 0)
                {
                    lTypes.Add(new WizardRoomTypeSelect() { ProductTypeID = lType.ProductTypeID, Name = lType.Name, MaxPax = lType.MaxPax, FreeProductIDs = lFree });
                }
            }
            return lTypes;
        }

        /// <summary>True where the venue has an active room that is not hidden of an active room type let by the hour (not 24 hours).</summary>
        public static bool HasVisibleNon24HourRooms()
        {
            // Ghost room types count here, unlike in the wizard list; one active, unhidden room of
            // any matching type is enough.
            return SdlCache.ProductTypes.Where(T => T.IsActive && T.IsAccommodation && !T.Is24Hours)
                                        .Any(T => SdlCache.Products.Any(P => P.ProductTypeID == T.ProductTypeID && P.IsActive && !P.IsHidden));
        }

        /// <summary>What kind of product type (room, extra, conference, inventoried, …) a product type is.</summary>
        public static ProductTypeTypes GetProductTypesType(int pProductTypeID)
        {
            SdhProductType lType = SdlCache.GetProductType(pProductTypeID);
            // An unknown type ID gives Dummy rather than null.
            return lType == null ? ProductTypeTypes.Dummy : lType.ProductTypeType;
        }

        /// <summary>The stock of a product on hand in all storage areas (SdlGoodsOnHand, as GetCurrentBalanceInStorageArea reads it).</summary>
        public static decimal GetCurrentBalanceInAllStorageAreas(int pProductID)
        {
            DataTable lTable = SdlData.GetTable("SELECT SUM(BalanceAvail) FROM SdlGoodsOnHand WITH (NOLOCK) WHERE ProductID = " + pProductID);
            // SUM over no matching rows still returns one row holding NULL. Both that and an empty
            // table give 0.
            return lTable.Rows.Count == 0 || lTable.Rows[0][0] == DBNull.Value ? 0 : Convert.ToDecimal(lTable.Rows[0][0]);
        }

        /// <summary>
        /// The product's stock in each active storage area, with the units of it that the GRV received into the area (only
        /// its lines at pMatchUnitPrice where that is given).
        /// </summary>
        public static List<UnitsInStorageAreaStruct> GetGRVProductUnitsInAllStorageAreas(int pProductID, string pOrderNumber, decimal? pMatchUnitPrice)
        {
            // A null order number matches as an empty string. The price is written with the
            // invariant culture so the decimal separator is always '.', whatever the machine's
            // culture.
            DataTable lReceived = SdlData.GetTable("SELECT H.StorageAreaID, SUM(D.NumUnitsReceived) AS Units FROM SdlGoodsReceivedDetail D WITH (NOLOCK) INNER JOIN SdlGoodsReceivedHeader H WITH (NOLOCK) " +
                "ON H.OrderNumber = D.OrderNumber WHERE D.OrderNumber = " + SBase.Utils.SQLString(pOrderNumber ?? "", false) + " AND D.ProductID = " + pProductID +
                (pMatchUnitPrice.HasValue ? " AND D.UnitPrice = " + pMatchUnitPrice.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) : "") + " GROUP BY H.StorageAreaID");
            // Only active areas are listed, even where an inactive one holds stock. An area with
            // no received lines gets UnitsReceived 0, because the sum of nothing is 0.
            return SdlCache.StorageAreas.Where(A => A.IsActive).Select(A => new UnitsInStorageAreaStruct()
            {
                StorageAreaID = A.AreaID,
                StorageAreaName = A.Name,
                UnitsOnHand = GetCurrentBalanceInStorageArea(pProductID, A.AreaID),
                UnitsReceived = lReceived.Rows.Cast<DataRow>().Where(R => SdlData.GetInt(R, "StorageAreaID") == A.AreaID).Sum(R => SdlData.GetDecimal(R, "Units"))
            }).ToList();
        }

        /// <summary>
        /// What is no longer active, of the kinds asked for: products (not smaller units), categories, sub-categories and
        /// smaller units, each kind by name, for the screen that restores them.
        /// </summary>
        public static List<DeletedProductsList> LoadDeletedProductsListStruct(bool pProduct, bool pCategory, bool pSubCategory, bool pIsSmallerUnits)
        {
            List<DeletedProductsList> lList = new List<DeletedProductsList>();
            Func<int, string> lCategory = I => SdhProductTypes.getName(I);
            if (pProduct || pIsSmallerUnits)
            {
                // Each product falls under exactly one flag by IsSmallProduct. Ordering false
                // first lists products before smaller units, each by name.
                lList.AddRange(SdlCache.Products.Where(P => !P.IsActive && (P.IsSmallProduct ? pIsSmallerUnits : pProduct)).OrderBy(P => P.IsSmallProduct).ThenBy(P => P.Name)
                    .Select(P => new DeletedProductsList() { ID = P.ProductID, Kind = P.IsSmallProduct ? "Smaller unit" : "Product", Name = P.Name, Description = P.Description, CategoryName = lCategory(P.ProductTypeID) }));
            }
            if (pCategory)
            {
                // Categories carry no CategoryName of their own.
                lList.AddRange(SdlCache.ProductTypes.Where(T => !T.IsActive).OrderBy(T => T.Name)
                    .Select(T => new DeletedProductsList() { ID = T.ProductTypeID, Kind = "Category", Name = T.Name, Description = T.Description }));
            }
            if (pSubCategory)
            {
                lList.AddRange(SdlCache.SubCategories.Where(S => !S.IsActive).OrderBy(S => S.Name)
                    .Select(S => new DeletedProductsList() { ID = S.SubCategoryID, Kind = "Sub-category", Name = S.Name, Description = S.Description, CategoryName = lCategory(S.ProductTypeID) }));
            }
            return lList;
        }

        /// <summary>
        /// The products of a category and sub-category (-1 or 0 for all) with their category names and flags, the
        /// inactive ones too where pIncludeInactive; pSearch (where given) filters names and descriptions.
        /// </summary>
        public static List<ProductsList> LoadProductsListStruct(int pCategoryID, int pSubCategoryID, bool pIncludeInactive, string pSearch)
        {
            // All sub-category names are read once and looked up per product below, rather than
            // queried per product.
            DataTable lSubCategories = SdlData.GetTable("SELECT SubCategoryID, Name FROM SdlSubCategories WITH (NOLOCK)");
            // The rows supply Sell, Purchase and Issue, which are read from the table rather than
            // the cache. The cached product supplies everything else.
            DataTable lRows = SdlData.GetTable("SELECT * FROM SdlProducts WITH (NOLOCK) ORDER BY Name");
            List<ProductsList> lList = new List<ProductsList>();
            foreach (DataRow lRow in lRows.Rows)
            {
                SdhProduct lProduct = SdlCache.GetProduct(SdlData.GetInt(lRow, "ProductID"));
                // A row the cache does not know is skipped.
                if (lProduct == null)
                {
                    continue;
                }
                // Any ID of 0 or less means all. The search runs on name + " " + description:
                // "Coke Zero" matches name "Coke" with description "Zero can".
                if ((pCategoryID > 0 && lProduct.ProductTypeID != pCategoryID) || (pSubCategoryID > 0 && lProduct.SubCategoryID != pSubCategoryID)
                    || (!pIncludeInactive && !lProduct.IsActive)
                    || (!String.IsNullOrEmpty(pSearch) && (lProduct.Name + " " + lProduct.Description).IndexOf(pSearch, StringComparison.OrdinalIgnoreCase) < 0))
                {
                    continue;
                }
                SdhProductType lType = SdlCache.GetProductType(lProduct.ProductTypeID);
                DataRow lSub = lSubCategories.Rows.Cast<DataRow>().FirstOrDefault(R => SdlData.GetInt(R, "SubCategoryID") == lProduct.SubCategoryID);
                lList.Add(new ProductsList()
                {
                    ProductID = lProduct.ProductID,
                    MasterProductID = lProduct.MasterProductID,
                    Name = lProduct.Name,
                    Description = lProduct.Description,
                    CategoryName = lType == null ? "" : lType.Name,
                    SubCategoryName = lSub == null ? "" : SdlData.GetString(lSub, "Name"),
                    Sell = SdlData.GetBool(lRow, "Sell"),
                    Purchase = SdlData.GetBool(lRow, "Purchase"),
                    Issue = SdlData.GetBool(lRow, "Issue"),
                    Stock = lProduct.IsStockItem,
                    Bulk = lProduct.IsBulkProduct,
                    Recipe = lProduct.IsRecipe,
                    IsSmallProduct = lProduct.IsSmallProduct,
                    IsActive = lProduct.IsActive
                });
            }
            return lList;
        }

        /// <summary>The products a product selection offers (ProductSelectParamStruct), by category and name.</summary>
        public static List<ProductInfo> GetProductsForProductSelect(ProductSelectParamStruct pData)
        {
            // A null parameter and a null type list both mean no restriction: an empty type list
            // takes every category.
            ProductSelectParamStruct lData = pData ?? new ProductSelectParamStruct();
            List<int> lTypes = lData.ProductTypeIDs ?? new List<int>();
            // The order is applied after projection, by category name, then product name.
            return SdlCache.Products.Where(P => (lTypes.Count == 0 || lTypes.Contains(P.ProductTypeID)) && (lData.IncludeInactive || P.IsActive) && (!lData.StockItemsOnly || P.IsStockItem)
                                                && (!lData.AccommodationOnly || SdlCache.IsTypeAccommodation(P.ProductTypeID))
                                                && (String.IsNullOrEmpty(lData.SearchText) || (P.Name + " " + P.Description).IndexOf(lData.SearchText, StringComparison.OrdinalIgnoreCase) >= 0))
                                    .Select(P => new ProductInfo()
                                    {
                                        ProductID = P.ProductID, Name = P.Name, Description = P.Description, ProductTypeID = P.ProductTypeID,
                                        ProductTypeName = SdlCache.GetProductTypeNameFromProductTypeID(P.ProductTypeID), IsActive = P.IsActive
                                    })
                                    .OrderBy(P => P.ProductTypeName).ThenBy(P => P.Name).ToList();
        }

        /// <summary>
        /// The active products that are not rooms, for the label scale's setup: whether the scale sells each, its PLU and its
        /// price today under the venue's default rate.
        /// </summary>
        public static List<ScaleSetupListItem> LoadScaleSetupStruct()
        {
            SdhMonthRates lRates = new SdhMonthRates();
            // Rates are loaded for the current month only. The price below is today's day of that
            // month.
            lRates.Load(SdlCache.ActiveVenue.DefaultRateNameID, DateTime.Today.Month, DateTime.Today.Year);
            return SdlCache.Products.Where(P => P.IsActive && !SdlCache.IsAccommodation(P.ProductID)).OrderBy(P => P.Name).Select(P =>
            {
                SdhProductType lType = SdlCache.GetProductType(P.ProductTypeID);
                // A product without a rate entry gets price 0.
                SdhMonthRates.kRateVals lVals = lRates.mRateVals.FirstOrDefault(V => V.mProductID == P.ProductID);
                return new ScaleSetupListItem()
                {
                    ProductID = P.ProductID,
                    ProductName = P.Name,
                    Description = P.Description,
                    CategoryName = lType == null ? "" : lType.Name,
                    SoldViaScale = P.SoldViaScale,
                    PLU = P.ScaleProductID > 0 ? P.ScaleProductID : 0,
                    Price = lVals == null ? 0 : lVals.mUnit[DateTime.Today.Day - 1]
                };
            }).ToList();
        }

        /// <summary>
        /// The stock products' balances in a storage area (all for 0 or less), of a category and sub-category (all for 0 or
        /// less) whose name or description holds pSearchStr; bulk products only where pShowBulkProduct.
        /// </summary>
        public static List<StockOnHandListItem> LoadStockOnHandListStruct(int pStorageAreaID, int pCategoryID, int pSubCategoryID, string pSearchStr, bool pShowBulkProduct)
        {
            List<StockOnHandListItem> lList = new List<StockOnHandListItem>();
            foreach (SdhProduct lProduct in SdlCache.Products.Where(P => P.IsActive && P.IsStockItem && (pShowBulkProduct || !P.IsBulkProduct) &&
                                                                        (pCategoryID <= 0 || P.ProductTypeID == pCategoryID) && (pSubCategoryID <= 0 || P.SubCategoryID == pSubCategoryID) &&
                                                                        (String.IsNullOrEmpty(pSearchStr) || (P.Name + " " + P.Description).IndexOf(pSearchStr, StringComparison.OrdinalIgnoreCase) >= 0))
                                                     .OrderBy(P => P.Name))
            {
                // An area of 0 or less sums every storage area.
                decimal lUnits = pStorageAreaID > 0 ? GetCurrentBalanceInStorageArea(lProduct.ProductID, pStorageAreaID) : GetCurrentBalanceInAllStorageAreas(lProduct.ProductID);
                // The cost is taken from the full quantity. It must come before the split below,
                // which cuts lUnits down to whole units.
                decimal lCost = SdhProduct.GetProductCurrentCostPrice(lProduct, lUnits, pStorageAreaID);
                decimal lSmallerUnits = 0;
                SdhProduct lSmaller = null;
                // After this, lUnits holds whole master units and lSmallerUnits holds the rest.
                // 2.5 bottles of 750ml with a 25ml smaller unit give 2 and 15.
                SdlCache.doStockProductFractionUnits(lProduct, ref lUnits, ref lSmallerUnits, ref lSmaller);
                SdhProductType lType = SdlCache.GetProductType(lProduct.ProductTypeID);
                SubCategory lSub = SubCategory.GetSubCategory(lProduct.SubCategoryID);
                lList.Add(new StockOnHandListItem()
                {
                    ProductID = lProduct.ProductID,
                    ProductName = lProduct.Name,
                    Description = lProduct.Description,
                    CategoryName = lType == null ? "" : lType.Name,
                    SubCategoryName = lSub == null ? "" : lSub.Name,
                    Units = lUnits,
                    SmallerUnits = lSmallerUnits,
                    SmallerProductName = lSmaller == null ? "" : lSmaller.Name,
                    ReOrderLevel = lProduct.ReOrderLevel,
                    CostValue = Math.Round(lCost, 2)
                });
            }
            return lList;
        }

        /// <summary>
        /// The product's stock in all storage areas as it stands without the GRV pOrderNumber (its units of the product, less
        /// those returned), in master units: what a changed GRV line is checked against.
        /// </summary>
        public static decimal GetGRVProductBalanceInAllStorageAreas(int pProductID, string pOrderNumber)
        {
            // The balance is turned into master units before the GRV's units are taken off, so
            // both sides are in the same measure.
            return GoodsOnHand.GetDbBalanceAsUnits(SdlCache.GetProduct(pProductID), GetCurrentBalanceInAllStorageAreas(pProductID)) - GoodsOnHand.grvUnits(pOrderNumber, pProductID);
        }

        /// <summary>The sub-category of the product; -1 for an unknown product or one without.</summary>
        public static int GetProductSubCategory(int pProductID)
        {
            SdhProduct lProduct = SdlCache.GetProduct(pProductID);
            // A sub-category ID of 0 or below counts as none.
            return lProduct == null || lProduct.SubCategoryID <= 0 ? -1 : lProduct.SubCategoryID;
        }

        /// <summary>The products a recipe may use: the active stock items that are no recipes themselves, by name, with their measure and average cost a master unit.</summary>
        public static List<RecipeProdListStruct> GetRecipeProductsList()
        {
            List<SdhProduct> lItems = SdlCache.Products.Where(P => P.IsActive && P.IsStockItem && !P.IsRecipe).OrderBy(P => P.Name).ToList();
            // Every listed product must have an entry in lCosts, or the indexer below throws.
            Dictionary<int, ProductCostPrices> lCosts = GoodsOnHand.GetCostPricesForProducts(lItems.Select(P => P.ProductID).ToList(), -1);
            return lItems.Select(P => new RecipeProdListStruct()
            {
                ProductID = P.ProductID, Name = P.Name, CategoryName = SdlCache.GetProductTypeNameFromProductTypeID(P.ProductTypeID), Measurement = SdlCache.GetProductMeasurementString(P),
                CostPrice = lCosts[P.ProductID].AverageCostPrice
            }).ToList();
        }

        /// <summary>The products of the rooms (pIsAccomodation) or of the other categories that may be merged into another, the inactive ones too, by name.</summary>
        public static List<MergedProducts> GetMergableProducts(bool pIsAccomodation)
        {
            return mergable(pIsAccomodation, false);
        }

        /// <summary>The products that others may be merged into: the active ones of the rooms (pIsAccomodation) or of the other categories, by name.</summary>
        public static List<MergedProducts> GetMainMergableProducts(bool pIsAccomodation)
        {
            return mergable(pIsAccomodation, true);
        }

        static List<MergedProducts> mergable(bool pIsAccomodation, bool pActiveOnly)
        {
            // ProductID breaks ties between equal names, so the order is the same on every call.
            // pActiveOnly false takes inactive products too.
            return SdlCache.Products.Where(P => SdlCache.IsAccommodation(P.ProductID) == pIsAccomodation && (P.IsActive || !pActiveOnly)).OrderBy(P => P.Name).ThenBy(P => P.ProductID)
                                    .Select(P => new MergedProducts() { ProductID = P.ProductID, Name = P.Name }).ToList();
        }
    }
}
