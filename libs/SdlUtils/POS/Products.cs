using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using SBase;
using SdlUtils.Enums;
using SdlUtils.Structs;

namespace SdlUtils
{
    /// <summary>A product (SdlProducts) as the point of sale sells it.</summary>
    public partial class SdhProduct
    {
        public int ProductID;
        public string Name = "";
        public string Description = "";
        public int ProductTypeID;
        public int CategoryID2;
        public int CategoryID3;
        public int CategoryID4;
        public int CategoryID5;
        public int SubCategoryID;
        public int SubCategoryID2;
        public int SubCategoryID3;
        public int SubCategoryID4;
        public int SubCategoryID5;
        public bool IsActive;
        public bool NeverSold;
        public bool IsSmallProduct;
        public bool OnlySoldSmallerUnits;
        public bool IsRecipe;
        public bool IsStockItem;
        public bool IsPortioned;
        public int PortionedProductID;
        public bool SoldViaScale;
        public int SmallUnitsProductID;
        public bool IsBulkProduct;
        public int MeasurementTypeID;
        public decimal SalesQuantity;
        public int ScaleProductID;
        public decimal RRP;
        public decimal StaffPrice;
        public List<int> SellingOptions = new List<int>();
        public bool CanBeSoldAsDouble;
        public string BarCode = "";
        public int MasterProductID;

        /// <summary>Adds pQuantity to the stock on hand of the product in a storage area (a stock take sets it instead).</summary>
        public static bool UpdateStockOnHand(int pProductID, int pStorageAreaID, decimal pQuantity, decimal pSalesQuantity, bool pIsStockTake, int pActiveUserID,
                                             decimal pCostPrice = 0, string pReference = "", string pComment = "", int pTransactionID = -1)
        {
            try
            {
                string lWhere = " WHERE ProductID=" + pProductID.ToString() + " AND StorageAreaID=" + pStorageAreaID.ToString();
                string lQty = pQuantity.ToString(System.Globalization.CultureInfo.InvariantCulture);
                if (pIsStockTake)
                {
                    PosDb.Execute("UPDATE SdlGoodsOnHand SET BalanceAvail=0" + lWhere);
                }
                // the change goes on the latest received row of the product in the area (SdlGoodsOnHand holds a row per receipt)
                if (PosDb.Execute("UPDATE SdlGoodsOnHand SET BalanceAvail=BalanceAvail+" + lQty + lWhere + " AND GoodsOnHandID=(SELECT MAX(GoodsOnHandID) FROM SdlGoodsOnHand" + lWhere + ")") <= 0)
                {
                    PosDb.Execute("INSERT INTO SdlGoodsOnHand (ProductID, StorageAreaID, BalanceAvail, DateTimeReceived) VALUES (" + pProductID + ", " + pStorageAreaID + ", " + lQty + ", GETDATE())");
                }
                SdlActivityLog.AddActivity("Stock of product " + pProductID + " in storage area " + pStorageAreaID + (pIsStockTake ? " set to " : " changed by ") + lQty +
                                           (pTransactionID > 0 ? " (transaction " + pTransactionID + ")" : "") + (String.IsNullOrEmpty(pComment) ? "" : " " + pComment),
                                           ActivityCategory.Transactions, pProductID, pActiveUserID);
                return true;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.EXCEPTION);
                throw new Exception("Could not update stock on hand", ex);
            }
        }

        /// <summary>
        /// Saves the product as the product screen edits it (pProduct, a new one gets its ID) with its price, cost price and
        /// re-order level, and returns its ID.
        /// </summary>
        public int SaveWebProduct(SdhProduct pProduct, int pActiveUserID)
        {
            Func<int, object> lID = I => I > 0 ? (object)I : null;
            pProduct.ProductID = PosDb.SaveRow("SdlProducts", "ProductID", pProduct.ProductID, true, new Dictionary<string, object>()
            {
                { "Name", pProduct.Name ?? "" }, { "Description", pProduct.Description ?? "" }, { "ProductTypeID", lID(pProduct.ProductTypeID) }, { "SubCategoryID", lID(pProduct.SubCategoryID) },
                { "IsActive", pProduct.IsActive }, { "NeverSold", pProduct.NeverSold }, { "IsSmallProduct", pProduct.IsSmallProduct }, { "OnlySoldSmallerUnits", pProduct.OnlySoldSmallerUnits },
                { "IsRecipe", pProduct.IsRecipe }, { "StockItem", pProduct.IsStockItem }, { "IsBulkProduct", pProduct.IsBulkProduct }, { "SoldViaScale", pProduct.SoldViaScale },
                { "SmallUnitsProductID", lID(pProduct.SmallUnitsProductID) }, { "MeasurementTypeID", pProduct.MeasurementTypeID }, { "SalesQuantity", pProduct.SalesQuantity },
                { "RRP", pProduct.RRP }, { "StaffPrice", pProduct.StaffPrice }, { "SellingOptions", String.Join(",", (pProduct.SellingOptions ?? new List<int>()).Select(O => O.ToString()).ToArray()) },
                { "CanBeSoldAsDouble", pProduct.CanBeSoldAsDouble }, { "BarCode", pProduct.BarCode ?? "" }, { "MasterProductID", lID(pProduct.MasterProductID) },
                { "Price", pProduct.Price }, { "CostPrice", pProduct.CostPrice }, { "ReOrderLevel", pProduct.ReOrderLevel }, { "VenueID", SdlCache.ActiveVenue.VenueID }
            });
            SdlActivityLog.AddActivity("Product " + pProduct.Name + " saved", ActivityCategory.Stock, pProduct.ProductID, pActiveUserID);
            return pProduct.ProductID;
        }

        /// <summary>
        /// True where the product may be made inactive: it has no stock on hand, is on no open POS tab and no reservation
        /// that has not departed yet.
        /// </summary>
        public bool MayDeactivate()
        {
            return SdhProducts.GetCurrentBalanceInAllStorageAreas(ProductID) <= 0 &&
                   Utils.CountRows("SdTransactions T INNER JOIN SdPosTabs P ON P.PosTabID = T.PosTabID", "WHERE T.ProductID = " + ProductID + " AND P.Closed = " +
                                   DatabaseHandler.SQLBoolean(false) + " AND T.Cancel_TransactionID IS NULL") == 0 &&
                   Utils.CountRows("SdReservations", "WHERE ProductID = " + ProductID + " AND IsActive = " + DatabaseHandler.SQLBoolean(true) + " AND DateDepart >= " +
                                   Utils.SQLString(DateTime.Today.ToString("yyyy-MM-dd"), false)) == 0;
        }

        /// <summary>The product's last cost price: the unit price excl. tax of its latest goods received (0 where never received).</summary>
        public static decimal GetProductLastPrice(int pProductID)
        {
            return PosDb.Rows("SELECT TOP 1 d.UnitPrice FROM SdlGoodsReceivedDetail d WITH (NOLOCK) INNER JOIN SdlGoodsReceivedHeader h WITH (NOLOCK) ON h.OrderNumber=d.OrderNumber " +
                              "WHERE d.ProductID=" + pProductID.ToString() + " ORDER BY h.DateTimeReceived DESC, d.GoodsReceivedDetailID DESC",
                              (D, R) => D.SQLGetDecimal(R, 0)).FirstOrDefault();
        }
    }

    public partial class SdhProducts
    {
        public static List<SdhProduct> LoadAll()
        {
            return PosDb.Rows("SELECT ProductID, Name, Description, ProductTypeID, CategoryID2, CategoryID3, CategoryID4, CategoryID5, SubCategoryID, SubCategoryID2, SubCategoryID3, SubCategoryID4, SubCategoryID5, " +
                              "IsActive, NeverSold, IsSmallProduct, OnlySoldSmallerUnits, IsRecipe, StockItem, IsPortioned, PortionedProductID, SoldViaScale, SmallUnitsProductID, IsBulkProduct, " +
                              "MeasurementTypeID, SalesQuantity, ScaleProductID, RRP, StaffPrice, SellingOptions, CanBeSoldAsDouble, BarCode, MasterProductID FROM SdlProducts WITH (NOLOCK)",
                (D, R) =>
                {
                    int i = 0;
                    SdhProduct P = new SdhProduct();
                    P.ProductID = D.SQLGetId(R, i++); P.Name = D.SQLGetString(R, i++); P.Description = D.SQLGetString(R, i++); P.ProductTypeID = D.SQLGetId(R, i++);
                    P.CategoryID2 = D.SQLGetId(R, i++); P.CategoryID3 = D.SQLGetId(R, i++); P.CategoryID4 = D.SQLGetId(R, i++); P.CategoryID5 = D.SQLGetId(R, i++);
                    P.SubCategoryID = D.SQLGetId(R, i++); P.SubCategoryID2 = D.SQLGetId(R, i++); P.SubCategoryID3 = D.SQLGetId(R, i++); P.SubCategoryID4 = D.SQLGetId(R, i++); P.SubCategoryID5 = D.SQLGetId(R, i++);
                    P.IsActive = D.SQLGetBoolean(R, i++); P.NeverSold = D.SQLGetBoolean(R, i++); P.IsSmallProduct = D.SQLGetBoolean(R, i++); P.OnlySoldSmallerUnits = D.SQLGetBoolean(R, i++);
                    P.IsRecipe = D.SQLGetBoolean(R, i++); P.IsStockItem = D.SQLGetBoolean(R, i++); P.IsPortioned = D.SQLGetBoolean(R, i++); P.PortionedProductID = D.SQLGetId(R, i++);
                    P.SoldViaScale = D.SQLGetBoolean(R, i++); P.SmallUnitsProductID = D.SQLGetId(R, i++); P.IsBulkProduct = D.SQLGetBoolean(R, i++); P.MeasurementTypeID = D.SQLGetId(R, i++);
                    P.SalesQuantity = D.SQLGetDecimal(R, i++); P.ScaleProductID = D.SQLGetId(R, i++); P.RRP = D.SQLGetDecimal(R, i++); P.StaffPrice = D.SQLGetDecimal(R, i++);
                    string lOptions = D.SQLGetString(R, i++);
                    P.SellingOptions = lOptions.Length > 0 ? lOptions.Split(',').Select(Int32.Parse).ToList() : new List<int>();
                    P.CanBeSoldAsDouble = D.SQLGetBoolean(R, i++); P.BarCode = D.SQLGetString(R, i++); P.MasterProductID = D.SQLGetId(R, i++);
                    return P;
                });
        }

        public static SdhProduct GetProduct(int pProductID)
        {
            return SdlCache.GetProduct(pProductID);
        }

        /// <summary>The stock on hand of a product in a storage area.</summary>
        public static decimal GetCurrentBalanceInStorageArea(int pProductID, int pStorageAreaID)
        {
            return PosDb.Rows("SELECT SUM(BalanceAvail) FROM SdlGoodsOnHand WITH (NOLOCK) WHERE ProductID=" + pProductID.ToString() + " AND StorageAreaID=" + pStorageAreaID.ToString(),
                              (D, R) => D.SQLGetDecimal(R, 0)).FirstOrDefault();
        }

        /// <summary>The stock of a product sold in smaller units: its master's stock times the units in one master.</summary>
        public static decimal GetCurrentBalanceInStorageAreaForSmaillerUnit(int pProductID, int pStorageAreaID)
        {
            SdhProduct lProduct = GetProduct(pProductID);
            SdhProduct lMaster = lProduct == null ? null : GetProduct(lProduct.MasterProductID);
            if (lMaster == null)
            {
                return 0;
            }
            return GetCurrentBalanceInStorageArea(lMaster.ProductID, pStorageAreaID) * (lMaster.SalesQuantity > 0 ? lMaster.SalesQuantity : 1);
        }
    }

    /// <summary>A product category (SdlProductTypes).</summary>
    public partial class SdhProductType
    {
        public int ProductTypeID;
        public string Name = "";
        public string Description = "";
        public bool IsActive;
        public bool PlateControl;
        public bool BlockPOS;
        public bool IsReturnedCategory;
        public bool IsAccommodation;
        public int TaxID;

        /// <summary>Saves the category as the settings screen edits it (a new one gets its ID) and returns its ID.</summary>
        public int SaveWebProductType(int pActiveUserID)
        {
            ProductTypeID = PosDb.SaveRow("SdlProductTypes", "ProductTypeID", ProductTypeID, true, new Dictionary<string, object>()
            {
                { "Name", Name ?? "" }, { "Description", Description ?? "" }, { "IsActive", IsActive }, { "PlateControl", PlateControl }, { "BlockPOS", BlockPOS },
                { "IsReturnedCategory", IsReturnedCategory }, { "IsAccommodation", IsAccommodation }, { "TaxID", TaxID > 0 ? (object)TaxID : null },
                { "MaxPax", MaxPax }, { "InternetDescription", InternetDescription ?? "" }, { "VenueID", SdlCache.ActiveVenue.VenueID }
            });
            SdlActivityLog.AddActivity("Category " + Name + " saved", ActivityCategory.Stock, ProductTypeID, pActiveUserID);
            return ProductTypeID;
        }
    }

    public partial class SdhProductTypes
    {
        /// <summary>The categories as the cache holds them.</summary>
        public static List<SdhProductType> GetProductTypes()
        {
            return SdlCache.ProductTypes;
        }

        /// <summary>Reads the categories into the cache again.</summary>
        public static bool Reload()
        {
            SdlCache.ProductTypes = LoadAll();
            return true;
        }

        public static List<SdhProductType> LoadAll()
        {
            return PosDb.Rows("SELECT ProductTypeID, Name, Description, IsActive, PlateControl, BlockPOS, IsReturnedCategory, IsAccommodation, TaxID FROM SdlProductTypes WITH (NOLOCK)",
                (D, R) => new SdhProductType()
                {
                    ProductTypeID = D.SQLGetId(R, 0), Name = D.SQLGetString(R, 1), Description = D.SQLGetString(R, 2), IsActive = D.SQLGetBoolean(R, 3), PlateControl = D.SQLGetBoolean(R, 4),
                    BlockPOS = D.SQLGetBoolean(R, 5), IsReturnedCategory = D.SQLGetBoolean(R, 6), IsAccommodation = D.SQLGetBoolean(R, 7), TaxID = D.SQLGetId(R, 8)
                });
        }

        /// <summary>
        /// The active room types (accommodation let as rooms) by name: only those with an active room where hasActiveRooms, and
        /// without the ghost-room types (bookings held without a room) where excludeNoRoomTypes.
        /// </summary>
        public static List<SdhProductType> GetProductTypes(bool hasActiveRooms, bool excludeNoRoomTypes)
        {
            return SdlCache.ProductTypes.Where(T => T.IsActive && T.IsAccommodation && T.ProductTypeType == ProductTypeTypes.Room && (!excludeNoRoomTypes || !T.IsGhostRoom) &&
                                                    (!hasActiveRooms || SdlCache.Products.Any(P => P.IsActive && P.ProductTypeID == T.ProductTypeID)))
                                        .OrderBy(T => T.Name).ToList();
        }

        /// <summary>The category (an empty one where there is none).</summary>
        public static SdhProductType getProductType(int pProductTypeID)
        {
            return SdlCache.GetProductType(pProductTypeID) ?? new SdhProductType() { ProductTypeID = pProductTypeID };
        }

        /// <summary>
        /// The measures a product's master unit may hold: units; a named volume or weight (SdlProductVolumes, SdlProductWeights;
        /// a bulk product a litre or a kilogram); a length in millimetres.
        /// </summary>
        public static List<Measurements> loadMeasurements(MeasurementTypes pMeasurementType, bool pIsBulk)
        {
            switch (pMeasurementType)
            {
                case MeasurementTypes.Volume:
                    return pIsBulk ? new List<Measurements>() { new Measurements() { Name = "1L", Amount = 1000 } }
                                   : SdlCache.ProductVolumes.Select(V => new Measurements() { MeasurementID = V.VolumeID, Name = V.Name, Amount = V.AmountInML }).ToList();
                case MeasurementTypes.Weight:
                    return pIsBulk ? new List<Measurements>() { new Measurements() { Name = "1kg", Amount = 1000000 } }
                                   : SdlCache.ProductWeights.Select(W => new Measurements() { MeasurementID = W.WeightID, Name = W.Name, Amount = W.AmountInMG }).ToList();
                case MeasurementTypes.LINEAR:
                    return new List<Measurements>() { new Measurements() { Name = "mm", Amount = 1 } };
                default:
                    return new List<Measurements>() { new Measurements() { Name = "Units", Amount = 1 } };
            }
        }

        /// <summary>The categories named (the main one first; those above 0), each with its active sub-categories by name.</summary>
        public static ProductCategories GetAllMainAndSubCategories(int pProductTypeID, int pCategoryID2, int pCategoryID3, int pCategoryID4, int pCategoryID5)
        {
            ProductCategories lCategories = new ProductCategories();
            foreach (SdhProductType lType in new[] { pProductTypeID, pCategoryID2, pCategoryID3, pCategoryID4, pCategoryID5 }.Where(I => I > 0).Select(SdlCache.GetProductType).Where(T => T != null))
            {
                lCategories.Categories.Add(new ProductCategories.Category()
                {
                    ProductTypeID = lType.ProductTypeID, Name = lType.Name,
                    SubCategories = SdlCache.SubCategories.Where(S => S.ProductTypeID == lType.ProductTypeID && S.IsActive).OrderBy(S => S.Name).ToList()
                });
            }
            return lCategories;
        }
    }

    /// <summary>Which storage area and printer a terminal uses for a category (SxPosTerminalCategories).</summary>
    public partial class CategoryStoragePrinter
    {
        public int CategoryID;
        public int StorageAreaID;
        public string Printer = "";
    }

    /// <summary>A POS terminal (SdPosTerminals) with its categories.</summary>
    public partial class SdhTerminal
    {
        public int PosTerminalID = -1;
        public string TermNo = "";
        public string TerminalName = "";
        public string Printer = "";
        public bool PrintRaw = true;
        public bool ExcludeResSystem;
        public int RateNameID = -1;
        public List<int> ProductTypes = new List<int>();
        public List<CategoryStoragePrinter> CategoryStoragePrinterList = new List<CategoryStoragePrinter>();
    }

    public partial class SdhTerminals
    {
        public static List<SdhTerminal> LoadAll()
        {
            List<SdhTerminal> lTerminals = PosDb.Rows("SELECT PosTerminalID, TerminalNo, TerminalName, Printer, PrintRaw, ExcludeResSystem, RateNameID FROM SdPosTerminals WITH (NOLOCK)",
                (D, R) => new SdhTerminal()
                {
                    PosTerminalID = D.SQLGetId(R, 0), TermNo = D.SQLGetString(R, 1), TerminalName = D.SQLGetString(R, 2), Printer = D.SQLGetString(R, 3),
                    PrintRaw = D.SQLGetBoolean(R, 4), ExcludeResSystem = D.SQLGetBoolean(R, 5), RateNameID = R.IsDBNull(6) ? -1 : D.SQLGetId(R, 6)
                });
            foreach (var lRow in PosDb.Rows("SELECT PosTerminalID, CategoryID, StorageAreaID, Printer FROM SxPosTerminalCategories WITH (NOLOCK)",
                (D, R) => new KeyValuePair<int, CategoryStoragePrinter>(D.SQLGetId(R, 0), new CategoryStoragePrinter() { CategoryID = D.SQLGetId(R, 1), StorageAreaID = D.SQLGetId(R, 2), Printer = D.SQLGetString(R, 3) })))
            {
                SdhTerminal lTerminal = lTerminals.FirstOrDefault(T => T.PosTerminalID == lRow.Key);
                if (lTerminal != null)
                {
                    lTerminal.CategoryStoragePrinterList.Add(lRow.Value);
                    if (!lTerminal.ProductTypes.Contains(lRow.Value.CategoryID))
                    {
                        lTerminal.ProductTypes.Add(lRow.Value.CategoryID);
                    }
                }
            }
            return lTerminals;
        }

        /// <summary>
        /// Saves the terminal (a new one gets its ID in pTerminal) with the storage area and printer of each of its categories
        /// (a category of ProductTypes without an entry of its own gets the terminal's printer and no storage area).
        /// </summary>
        public static bool Save(ref SdhTerminal pTerminal)
        {
            pTerminal.PosTerminalID = PosDb.SaveRow("SdPosTerminals", "PosTerminalID", pTerminal.PosTerminalID, true, new Dictionary<string, object>()
            {
                { "TerminalNo", pTerminal.TermNo ?? "" }, { "TerminalName", pTerminal.TerminalName ?? "" }, { "Printer", pTerminal.Printer ?? "" }, { "PrintRaw", pTerminal.PrintRaw },
                { "ExcludeResSystem", pTerminal.ExcludeResSystem }, { "RateNameID", pTerminal.RateNameID > 0 ? (object)pTerminal.RateNameID : null }
            });
            if (pTerminal.PosTerminalID <= 0)
            {
                return false;
            }
            List<CategoryStoragePrinter> lCategories = (pTerminal.CategoryStoragePrinterList ?? new List<CategoryStoragePrinter>()).ToList();
            string lPrinter = pTerminal.Printer;
            lCategories.AddRange((pTerminal.ProductTypes ?? new List<int>()).Where(C => !lCategories.Any(L => L.CategoryID == C))
                                                                             .Select(C => new CategoryStoragePrinter() { CategoryID = C, StorageAreaID = -1, Printer = lPrinter }));
            PosDb.Execute("DELETE FROM SxPosTerminalCategories WHERE PosTerminalID = " + pTerminal.PosTerminalID);
            foreach (CategoryStoragePrinter lCategory in lCategories)
            {
                PosDb.Execute("INSERT INTO SxPosTerminalCategories (PosTerminalID, CategoryID, StorageAreaID, Printer) VALUES (" + pTerminal.PosTerminalID + ", " + lCategory.CategoryID + ", " +
                              SdlBase.SdlDB.SQLSetIdStr(lCategory.StorageAreaID) + ", " + Utils.SQLString(lCategory.Printer, false) + ")");
            }
            return true;
        }

        /// <summary>The terminal (an empty one where there is none).</summary>
        public static SdhTerminal Load(int pPosTerminalID)
        {
            return SdlCache.Terminals.FirstOrDefault(T => T.PosTerminalID == pPosTerminalID) ?? new SdhTerminal();
        }

        /// <summary>The printers that the terminals and their categories print to (SdPosTerminals, SxPosTerminalCategories), by name.</summary>
        public static List<string> loadTerminalPrinters()
        {
            return SdlData.GetTable("SELECT Printer FROM SdPosTerminals WITH (NOLOCK) UNION SELECT Printer FROM SxPosTerminalCategories WITH (NOLOCK)").Rows.Cast<DataRow>()
                          .Select(R => SdlData.GetString(R, "Printer")).Where(P => P.Length > 0).Distinct().OrderBy(P => P).ToList();
        }

        /// <summary>
        /// True where each terminal that took transactions of a close (a day-end, month-end or close-and-post numbered pReconID;
        /// the one still to make where it is 0 or less) has a revenue centre (SdPosTerminals.RevGroup); pErrMsg names those without.
        /// </summary>
        public static bool TerminalsHasRevenueCentre(ReportAccountingType pReportType, int pReconID, out string pErrMsg)
        {
            string lColumn = pReportType == ReportAccountingType.MonthEnd ? "MonthEndID" : pReportType == ReportAccountingType.DayEnd ? "SalesReconID" : "Pastel_ExportID";
            List<string> lTerminals = SdlData.GetTable("SELECT P.TerminalName FROM SdPosTerminals P WITH (NOLOCK) WHERE NOT EXISTS (SELECT RC.POSRevenueID FROM SdlPOSRevenueCentres RC WITH (NOLOCK) " +
                                                       "WHERE RC.POSRevenueID = P.RevGroup) AND P.TerminalNo IN (SELECT T.POSTerminalIDs FROM SdTransactions T WITH (NOLOCK) WHERE T." + lColumn +
                                                       (pReconID > 0 ? " = " + pReconID : " IS NULL") + ") ORDER BY P.TerminalName").Rows.Cast<DataRow>().Select(R => SdlData.GetString(R, "TerminalName")).ToList();
            pErrMsg = lTerminals.Count == 0 ? "" : "These terminals have no revenue centre: " + String.Join(", ", lTerminals.ToArray());
            return lTerminals.Count == 0;
        }
    }

    /// <summary>A recipe: the ingredients that one unit of a product uses (SdRecipeProducts).</summary>
    public partial class SdhRecipe
    {
        public int RecipeID;
        public List<RecipeProductDetails> Products = new List<RecipeProductDetails>();
    }

    public partial class Recipes
    {
        public static SdhRecipe Load(int pRecipeID, DateTime pDate)
        {
            return new SdhRecipe()
            {
                RecipeID = pRecipeID,
                Products = PosDb.Rows("SELECT ProductID, Units, CostPrice FROM SdRecipeProducts WITH (NOLOCK) WHERE RecipeID=" + pRecipeID.ToString(),
                                      (D, R) => new RecipeProductDetails() { ProductId = D.SQLGetId(R, 0), Units = D.SQLGetDecimal(R, 1), CostPrice = D.SQLGetDecimal(R, 2) })
            };
        }

        /// <summary>The products that are recipes (the active ones where pOnlyActive), by name, each with the ingredients one unit uses on the date.</summary>
        public static List<RecipeStruct> LoadAll(bool pOnlyActive, DateTime pForDate)
        {
            return SdlCache.Products.Where(P => P.IsRecipe && (P.IsActive || !pOnlyActive)).OrderBy(P => P.Name)
                                    .Select(P => new RecipeStruct() { RecipeID = P.ProductID, Name = P.Name, Products = Load(P.ProductID, pForDate).Products }).ToList();
        }

        /// <summary>Saves each recipe as SaveRecipe does; false where one of them is refused.</summary>
        public static bool SaveAllRecipes(List<RecipeStruct> pRecipes)
        {
            bool lAll = pRecipes != null;
            foreach (RecipeStruct lRecipe in pRecipes ?? new List<RecipeStruct>())
            {
                lAll = SaveRecipe(lRecipe) && lAll;
            }
            return lAll;
        }

        public static List<int> GetRecipeProductIDs(int pRecipeID, DateTime pDate)
        {
            return Load(pRecipeID, pDate).Products.Select(P => P.ProductId).ToList();
        }

        public static decimal GetRecipeProductQty(int pRecipeID, int pProductID, DateTime pDate)
        {
            return Load(pRecipeID, pDate).Products.Where(P => P.ProductId == pProductID).Sum(P => P.Units);
        }

        /// <summary>The products whose recipe uses the product, by name (a recipe holds its ingredients as they stand, whatever pForDate).</summary>
        public static List<SdhProduct> LoadRecipeProductsContainingProduct(int pProductID, DateTime pForDate)
        {
            return PosDb.Rows("SELECT DISTINCT RecipeID FROM SdRecipeProducts WITH (NOLOCK) WHERE ProductID = " + pProductID, (D, R) => SdlCache.GetProduct(D.SQLGetId(R, 0)))
                        .Where(P => P != null).OrderBy(P => P.Name).ToList();
        }

        /// <summary>
        /// Stores a recipe: its ingredients take the place of those it had, each at its current cost a unit, and its product
        /// is marked a recipe. False where the product is unknown, or an ingredient is unknown, the recipe itself, or has no units.
        /// </summary>
        public static bool SaveRecipe(RecipeStruct pRecipe)
        {
            List<RecipeProductDetails> lProducts = pRecipe.Products ?? new List<RecipeProductDetails>();
            if (SdlCache.GetProduct(pRecipe.RecipeID) == null || lProducts.Count == 0 ||
                lProducts.Any(P => P.ProductId == pRecipe.RecipeID || P.Units <= 0 || SdlCache.GetProduct(P.ProductId) == null))
            {
                return false;
            }
            PosDb.Execute("DELETE FROM SdRecipeProducts WHERE RecipeID=" + pRecipe.RecipeID);
            foreach (RecipeProductDetails lProduct in lProducts)
            {
                decimal lCost = SdhProduct.GetProductCurrentCostPrice(SdlCache.GetProduct(lProduct.ProductId), 1, -1);
                PosDb.Execute("INSERT INTO SdRecipeProducts (RecipeID, ProductID, Units, CostPrice) VALUES (" + pRecipe.RecipeID + ", " + lProduct.ProductId + ", " + GoodsReceived.sql(lProduct.Units) + ", " + GoodsReceived.sql(lCost) + ")");
            }
            PosDb.Execute("UPDATE SdlProducts SET IsRecipe=" + DatabaseHandler.SQLBoolean(true) + " WHERE ProductID=" + pRecipe.RecipeID);
            return true;
        }

        /// <summary>
        /// What each recipe costs (its ingredients, those given or else those stored, at their current cost) and sells for
        /// today under the venue's rate, with the gross profit on the selling price excl. tax.
        /// </summary>
        public static List<RecipeCostingsStruct> GetRecipeCostingsData(List<RecipeStruct> pRecipes)
        {
            List<RecipeCostingsStruct> lCostings = new List<RecipeCostingsStruct>();
            int lRateNameID = SdlCache.ActiveVenue.DefaultRateNameID;
            foreach (RecipeStruct lRecipe in pRecipes ?? new List<RecipeStruct>())
            {
                SdhProduct lProduct = SdlCache.GetProduct(lRecipe.RecipeID);
                List<RecipeProductDetails> lIngredients = lRecipe.Products != null && lRecipe.Products.Count > 0 ? lRecipe.Products : Load(lRecipe.RecipeID, DateTime.Today).Products;
                decimal lCost = Math.Round(lIngredients.Sum(I => I.Units * SdhProduct.GetProductCurrentCostPrice(SdlCache.GetProduct(I.ProductId), 1, -1)), 2);
                decimal lPrice = SdhMonthRates.GetProductPriceForDate(lRateNameID, lRecipe.RecipeID, DateTime.Today);
                SdhProductType lType = lProduct == null ? null : SdlCache.GetProductType(lProduct.ProductTypeID);
                decimal lExclusive = lPrice - (lType == null ? 0 : SdlCache.CalculateTax(lPrice, lType.TaxID));
                lCostings.Add(new RecipeCostingsStruct()
                {
                    RecipeID = lRecipe.RecipeID, Name = lProduct == null ? lRecipe.Name : lProduct.Name, RateNameID = lRateNameID, EffectiveDate = DateTime.Today, CostPrice = lCost,
                    SellingPrice = lPrice, NewSellingPrice = lPrice, GrossProfit = lExclusive - lCost, GPPercentage = lExclusive > 0 ? Math.Round((lExclusive - lCost) / lExclusive * 100, 2) : 0
                });
            }
            return lCostings;
        }

        /// <summary>
        /// Puts each recipe's new selling price into its rate name's table (per unit) for every day from its effective date
        /// to the end of that month, and for the later days the table already prices.
        /// </summary>
        public static List<RecipeCostingsResult> UpdateRecipesRateTable(List<RecipeCostingsStruct> pRecipes)
        {
            List<RecipeCostingsResult> lResults = new List<RecipeCostingsResult>();
            foreach (RecipeCostingsStruct lCosting in pRecipes ?? new List<RecipeCostingsStruct>())
            {
                SdhProduct lProduct = SdlCache.GetProduct(lCosting.RecipeID);
                if (lProduct == null || lCosting.RateNameID <= 0 || lCosting.NewSellingPrice < 0)
                {
                    lResults.Add(new RecipeCostingsResult() { RecipeID = lCosting.RecipeID, Updated = false, Message = lProduct == null ? "Unknown recipe" : lCosting.RateNameID <= 0 ? "No rate name" : "The price is below 0" });
                    continue;
                }
                DateTime lFrom = (lCosting.EffectiveDate > DateTime.MinValue ? lCosting.EffectiveDate : DateTime.Today).Date;
                string lPrice = GoodsReceived.sql(lCosting.NewSellingPrice);
                string lRow = " WHERE RateNameID=" + lCosting.RateNameID + " AND ProductID=" + lCosting.RecipeID;
                PosDb.Execute("UPDATE SdRateValues SET RateType=" + (int)RateTypeConsts.PER_UNIT + ", Unit=" + lPrice + lRow + " AND RateDate>='" + lFrom.ToString("yyyy-MM-dd") + "'");
                for (DateTime lDay = lFrom; lDay.Month == lFrom.Month; lDay = lDay.AddDays(1))
                {
                    if (Utils.CountRows("SdRateValues", lRow + " AND RateDate='" + lDay.ToString("yyyy-MM-dd") + "'") == 0)
                    {
                        PosDb.Execute("INSERT INTO SdRateValues (RateNameID, ProductID, ProductTypeID, RateType, RateDate, Unit) VALUES (" + lCosting.RateNameID + ", " + lCosting.RecipeID + ", " +
                                      lProduct.ProductTypeID + ", " + (int)RateTypeConsts.PER_UNIT + ", '" + lDay.ToString("yyyy-MM-dd") + "', " + lPrice + ")");
                    }
                }
                lResults.Add(new RecipeCostingsResult() { RecipeID = lCosting.RecipeID, Updated = true, Message = "" });
            }
            return lResults;
        }

        /// <summary>The recipe's product is no longer a recipe (its ingredients stay on record); false where it is no recipe.</summary>
        public static bool DeactivateRecipe(int pRecipeID)
        {
            return PosDb.Execute("UPDATE SdlProducts SET IsRecipe=" + DatabaseHandler.SQLBoolean(false) + " WHERE ProductID=" + pRecipeID + " AND IsRecipe=" + DatabaseHandler.SQLBoolean(true)) > 0;
        }
    }

    /// <summary>Stock written off (SdlStockLoss): sold lines whose stock does not come back.</summary>
    public partial class StockLoss
    {
        public static bool Save(int pTransactionID, int pProductID, int pStorageAreaID, int pSalesDepartmentID, int pPosTabID, decimal pQuantity, string pReason)
        {
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                lDb.CreateCommand("INSERT INTO SdlStockLoss (TransactionID, ProductID, StorageAreaID, SalesDepartmentID, PosTabID, Quantity, Reason, DateCreated) " +
                                  "VALUES (@TransactionID, @ProductID, @StorageAreaID, @SalesDepartmentID, @PosTabID, @Quantity, @Reason, GETDATE())", null);
                lDb.AddParameter("@TransactionID", DbType.Int32, pTransactionID, ParameterDirection.Input);
                lDb.AddParameter("@ProductID", DbType.Int32, pProductID, ParameterDirection.Input);
                lDb.AddParameter("@StorageAreaID", DbType.Int32, pStorageAreaID, ParameterDirection.Input);
                lDb.AddParameter("@SalesDepartmentID", DbType.Int32, pSalesDepartmentID, ParameterDirection.Input);
                lDb.AddParameter("@PosTabID", DbType.Int32, pPosTabID, ParameterDirection.Input);
                lDb.AddParameter("@Quantity", DbType.Decimal, pQuantity, ParameterDirection.Input);
                lDb.AddParameter("@Reason", DbType.String, pReason ?? "", ParameterDirection.Input);
                return lDb.ExecuteNonQuery() == 1;
            }
        }
    }

    /// <summary>Staff (employee account) pricing.</summary>
    public partial class PosEmployeeAccount
    {
        /// <summary>True where the user has an active employee account (SdAccounts.UserID).</summary>
        public static bool AllowEmployeeAccount(int pUserID)
        {
            return Utils.CountRows(SdlCache.GetSharedTableName("SdAccounts"), "WHERE UserID=" + pUserID.ToString() + " AND AccountTypeID=" + ((int)AccountTypes.Employee).ToString() +
                                   " AND IsActive=" + DatabaseHandler.SQLBoolean(true)) > 0;
        }

        public static bool IsStaffAcc(int pAccountID)
        {
            return SdlCache.Accounts.Any(A => A.mAccountID == pAccountID && A.mAccountTypeID == (int)AccountTypes.Employee);
        }

        /// <summary>The staff price of pQty units: the product's staff price where it has one, else the price asked.</summary>
        public static decimal GetStaffAmount(SdhProduct pProduct, decimal pAmountPrice, int pQty, int pPOSTabID, int pStorageAreaID, int pAccountID)
        {
            if (pProduct == null || pProduct.StaffPrice <= 0)
            {
                return pAmountPrice;
            }
            return pProduct.StaffPrice * (pQty > 0 ? pQty : 1);
        }

        /// <summary>Reprices the tab's open sale lines at staff prices.</summary>
        public static bool ApplyStaffAmountToTable(SdhPosTab pTab, int pActiveUserID)
        {
            bool lChanged = false;
            foreach (SdhTransaction lTran in new SdhTransaction().LoadTransactions(" WHERE PosTabID=" + pTab.PosTabID.ToString() + " AND Cancel_TransactionID IS NULL AND ProductID IS NOT NULL"))
            {
                decimal lAmount = GetStaffAmount(SdlCache.GetProduct(lTran.ProductID), lTran.Amount, lTran.Quantity, pTab.PosTabID, lTran.StorageAreaID, pTab.AccountID);
                if (lAmount != lTran.Amount)
                {
                    lTran.Amount = lAmount;
                    lTran.UnitPrice = lTran.Quantity != 0 ? lAmount / lTran.Quantity : lAmount;
                    lTran.Tax1 = SdlCache.CalculateTax(lAmount, lTran.Tax1ID);
                    lChanged = lTran.EditTransaction(" - Staff price", pActiveUserID) || lChanged;
                }
            }
            return lChanged;
        }
    }

    /// <summary>Display helpers.</summary>
    public static partial class SdlExtensions
    {
        /// <summary>An amount with the venue's currency symbol and two decimals.</summary>
        public static string CurrenceyFormat(this decimal pValue)
        {
            return SdlCache.ActiveVenue.CurrencySymbol + pValue.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}

namespace SdlUtils.Conversion
{
    /// <summary>Values made ready for SQL.</summary>
    public static class ConversionExtensions
    {
        /// <summary>A text value for a parameter: never null, trimmed where pTrim.</summary>
        public static string SQLStringPar(this string pValue, bool pTrim)
        {
            string lValue = pValue ?? "";
            return pTrim ? lValue.Trim() : lValue;
        }

        /// <summary>An ID written into SQL: NULL where there is none.</summary>
        public static string SQLSetIdStr(this int pID)
        {
            return SdlBase.SdlDB.SQLSetIdStr(pID);
        }
    }
}
