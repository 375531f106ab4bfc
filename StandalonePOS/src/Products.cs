/*
 * Builds the product list a POS terminal shows for a category, and handles modifier rules, recipe
 * exclusions and product swops for reservations. GetProducts takes the sequenced products for a
 * terminal, keeps those that pass the sale rules in mayShow, and maps each one to a Product with
 * its current price. CreateRecipeExclusions writes the chosen excluded ingredients onto an
 * existing transaction and, when asked, first saves a negative credit transaction costed from the
 * recipe. SwopPosProducts moves POS sale transactions onto a reservation's charge and then cancels
 * the reservation transaction. All methods are static and read shared data through SdlCache and
 * the SdlUtils helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using SdlUtils;
using SBase;
using POSSlipBuilder;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using StockDisplaySequences;
using StockDisplaySequences.Enums;

namespace StandalonePOS
{
    /// <summary>
    /// Static helpers that sit between the POS screens and the product, recipe, rate and
    /// transaction data.
    /// </summary>
    public class Products
    {
        /// <summary>
        /// Get the products for a given catetory and storage area adhearing to all the business rules for selling a product
        /// </summary>
        public static List<Product> GetProducts(int pTerminalID, int pCategoryID, int pSubCategoryID, int pStorageAreaID, int pRateNameID)
        {
            // Products that are filtered out or a category with no products give an empty list,
            // not null.
            List<Product> result = new List<Product>();
            try
            {
                List<SdhProduct> lProducts = ProductSequences.GetProducts(pTerminalID, pCategoryID, pSubCategoryID);
                // Ordering happens before filtering, so the shown products keep the terminal's
                // sequence.
                List<SdhProduct> lOrdered = ProductSequences.OrderBySequence(pTerminalID, pCategoryID, pSubCategoryID, lProducts);
                decimal avail;
                if (lOrdered.Count > 0)
                {
                    foreach (SdhProduct p in lOrdered)
                    {
                        if (p.IsActive)
                        {
                            // Stock checking is passed as false, so avail stays 0 and every
                            // product mapped here gets a stock on hand of 0.
                            if (mayShow(p, pStorageAreaID, false, out avail))
                                result.Add(mapToClass(p, avail, getProductPriceText(p, pRateNameID), pRateNameID, pCategoryID));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in lookup, ordering or mapping is rethrown with the original
                // exception kept as the inner exception.
                throw new Exception("Could not Get Products", ex);
            }

            return result;
        }

        /// <summary>
        /// Applies the sale rules in a fixed order and returns at the first rule that decides.
        /// Products that are portioned, only sold in smaller units, or never sold unless sold via a
        /// scale are always hidden. A small product with no master is also hidden.
        /// </summary>
        private static bool mayShow(SdhProduct pProduct, int pStorageAreaID, bool pDoStockCheck, out decimal pAvail)
        {
            pAvail = 0;
            if (pProduct.IsPortioned) return false;
            if (pProduct.NeverSold && !pProduct.SoldViaScale) return false;
            if (pProduct.OnlySoldSmallerUnits) return false;
            if (pProduct.IsSmallProduct && pProduct.MasterProductID <= 0) return false;
            // Recipes are shown without the master check or any stock count, so pAvail stays 0 for
            // them.
            if (pProduct.IsRecipe) return true;
            // A product with a master is shown only when that master lists it as its small-units
            // or portioned product. A product whose master points elsewhere is hidden.
            if (pProduct.MasterProductID > 0)
            {
                SdhProduct pMaster = SdlCache.GetProduct(pProduct.MasterProductID);
                if (pMaster.SmallUnitsProductID != pProduct.ProductID && pMaster.PortionedProductID != pProduct.ProductID) return false;
            }
            // Stock is counted only for stock items, or for small products that have a master.
            // Every other product keeps an availability of 0.
            if (pDoStockCheck)
            {
                if (pProduct.IsStockItem)
                    pAvail = getStockUnits(pProduct, pStorageAreaID);
                else
                {
                    if (pProduct.IsSmallProduct && pProduct.MasterProductID > 0)
                        pAvail = getStockUnits(pProduct, pStorageAreaID);
                }
            }
            return true;
        }

        private static string getProductPriceText(SdhProduct pProduct, int pRateNameID)
        {
            return SdhMonthRates.GetProductPriceForDate(pRateNameID, pProduct.ProductID, DateTime.Now).CurrenceyFormat();
        }

        /// <summary>
        /// Converts the storage area balance into whole sellable units. Small products read the
        /// smaller-unit balance and are not divided. Bulk products are divided by 1000 or 1000000
        /// depending on the measurement type: a balance of 2500 with type 1 gives 2.5, which floors
        /// to 2. Other products are divided by SalesQuantity when it is above zero: 20 with a
        /// SalesQuantity of 6 gives 3.33, which floors to 3.
        /// </summary>
        private static decimal getStockUnits(SdhProduct pProduct, int pStorageAreaID)
        {
            decimal toReturn;
            toReturn = 0;
            if (pProduct.IsSmallProduct)
                toReturn = SdhProducts.GetCurrentBalanceInStorageAreaForSmaillerUnit(pProduct.ProductID, pStorageAreaID);
            else
                toReturn = SdhProducts.GetCurrentBalanceInStorageArea(pProduct.ProductID, pStorageAreaID);

            if (pProduct.IsBulkProduct)
            {
                if (pProduct.MeasurementTypeID == 1)
                    toReturn = toReturn / 1000;   
                else if (pProduct.MeasurementTypeID == 2)
                    toReturn = toReturn / 1000000;
            }
            else if (pProduct.SalesQuantity>0 && !pProduct.IsSmallProduct)
                toReturn = toReturn / pProduct.SalesQuantity;

            // Math.Floor rounds toward negative infinity, so a negative balance of -2.5 becomes
            // -3.
            return Math.Floor(toReturn);
        }

        /// <summary>
        /// Returns an empty list when the cached selling options are empty. If the cache property
        /// is null, Count throws and the error comes back wrapped.
        /// </summary>
        public static List<SellingOptions> GetModifierOptions()
        {
            List<SellingOptions> lToReturn = new List<SellingOptions>();

            try
            {
                if (SdlCache.SellingOptions.Count > 0)
                    lToReturn = SdlCache.SellingOptions;
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get modifiers options", ex);
            }

            return lToReturn;
        }

        /// <summary>
        /// Loads every rule and keeps only those that modifierRuleValid accepts for this product at
        /// the current time. A null load gives an empty list.
        /// </summary>
        public static List<SdlModifierRules> GetValidModifierRules(int pProductID, bool pInclInActive = false)
        {
            List<SdlModifierRules> lToReturn = new List<SdlModifierRules>();

            try
            {
                List<SdlModifierRules> lModifiers = SdlModifierRules.LoadAll(-1, pInclInActive);
                lToReturn = (lModifiers == null) ? new List<SdlModifierRules>() : lModifiers.Where(R => modifierRuleValid(R, pProductID)).ToList();
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get modifiers rules", ex);
            }

            return lToReturn;
        }

        /// <summary>
        /// Lists each ingredient of the recipe as it stands today, with Exclude and Credit both
        /// false so the caller can set them. UnitPrice is cost times units: a cost of 2.50 over 3
        /// units gives 7.50.
        /// </summary>
        public static List<RecipeExclusionsStruct> LoadRecipeExclusionsList(int pRecipeID)
        {
            List<RecipeExclusionsStruct> lToReturn = new List<RecipeExclusionsStruct>();

            try
            {
                SdhRecipe lRecipe = SdlUtils.Recipes.Load(pRecipeID, DateTime.Now);

                foreach (SdlUtils.Structs.RecipeProductDetails structTmp in lRecipe.Products)
                {
                    RecipeExclusionsStruct structToAdd;
                    structToAdd = new RecipeExclusionsStruct();
                    // The product name comes from the cache, so a product ID missing from it would
                    // throw here.
                    SdhProduct lProd = SdlCache.GetProduct(structTmp.ProductId);

                    structToAdd.ProductID = structTmp.ProductId;
                    structToAdd.Exclude = false;
                    structToAdd.Credit = false;
                    structToAdd.CostPrice = structTmp.CostPrice;
                    structToAdd.Product = lProd.Name;
                    structToAdd.UnitPrice = structTmp.CostPrice * structTmp.Units;

                    lToReturn.Add(structToAdd);
                }                
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get recipe exclusions list", ex);
            }

            return lToReturn;
        }

        /// <summary>
        /// Turns the given transactions into swop candidates. Transactions with a product ID below
        /// 1000 are dropped, and so are transactions whose product cannot be found, is inactive or
        /// is never sold. Already consumed transactions are dropped as well.
        /// </summary>
        public static List<PosSwopDetails> loadPosSwopProducts(List<SdhTransaction> pTrans)
        {
            List<PosSwopDetails> lToReturn = new List<PosSwopDetails>();

            try
            {
                if (pTrans == null || pTrans.Count <= 0)
                    return lToReturn;

                pTrans = pTrans.Where(a => a.ProductID >= 1000).ToList();

                if (pTrans.Count <= 0)
                    return lToReturn;

                foreach (SdhTransaction tran in pTrans)
                {
                    SdhProduct lProd = SdlUtils.SdhProducts.GetProduct(tran.ProductID);

                    if (lProd != null)
                    {
                        if (lProd.IsActive && !lProd.NeverSold && !tran.ConsumedIndicator)
                        {
                            PosSwopDetails toAdd;
                            toAdd = new PosSwopDetails();

                            toAdd.ProductID = lProd.ProductID;
                            toAdd.Name = lProd.Name;
                            toAdd.Qty = tran.Quantity;
                            toAdd.UnitPrice = tran.UnitPrice;
                            toAdd.Amount = tran.Amount;
                            toAdd.TransactionID = tran.TransactionID;

                            lToReturn.Add(toAdd);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get pos swop products", ex);
            }

            return lToReturn;
        }

        /// <summary>
        /// Assigns each listed POS transaction to the reservation transaction, then cancels that
        /// reservation transaction. The method returns the result of the cancel, and edit failures
        /// are not collected.
        /// </summary>
        public static bool SwopPosProducts(List<PosSwopDetails> pPosProducts, int pResTransactionsID, bool pDoAutoAdjust, int pActiveUserID)
        {
            bool boolToReturn = false;

            try
            {
                SdhTransaction resTran = new SdhTransaction();
                resTran.Load(pResTransactionsID);

                // One transaction instance is reloaded for each swop entry.
                SdhTransaction tranSwop = new SdhTransaction();
                // The line total is used to split the reservation amount in proportion when auto
                // adjust is on.
                decimal lTotal = pPosProducts.Sum(P => P.Qty * P.UnitPrice);
                foreach (PosSwopDetails swop in pPosProducts)
                {
                    tranSwop.Load(swop.TransactionID);

                    tranSwop.ConsumedIndicator = true;
                    tranSwop.PackageID = resTran.PackageID;
                    tranSwop.ReservationID = resTran.ReservationID;
                    tranSwop.ConfResID = resTran.ConfResID;

                    // A conference reservation ID, or a device allowed app 128 but not app 2,
                    // marks the swopped transaction as "Conf". Any other case marks it as "Acc".
                    if (resTran.ConfResID > 0)
                        tranSwop.TerminalID = "Conf";
                    else if (SdlUtils.Devices.MayExecuteApp(128) && !SdlUtils.Devices.MayExecuteApp(2))
                        tranSwop.TerminalID = "Conf";
                    else
                        tranSwop.TerminalID = "Acc";

                    tranSwop.AccountID = resTran.AccountID;
                    tranSwop.ContactID = resTran.ContactID;
                    tranSwop.DateEffective = resTran.DateEffective;
                    tranSwop.IsCashSale = false;

                    if (pDoAutoAdjust)
                    {
                        // The reservation amount is shared out by each line's share of the total.
                        // With a reservation of 100, a line of 2 x 10 and a line of 1 x 30, the
                        // total is 50, so the lines get 40 and 60. When the total is 0, the amount
                        // is split equally across the lines.
                        tranSwop.Amount = lTotal != 0 ? resTran.Amount * swop.Qty * swop.UnitPrice / lTotal : resTran.Amount / pPosProducts.Count;
                        // The unit price uses the loaded transaction's Quantity, not swop.Qty. A
                        // quantity of zero or less divides by 1.
                        tranSwop.UnitPrice = tranSwop.Amount / ((tranSwop.Quantity > 0) ? tranSwop.Quantity : 1);
                    }
                    else
                    {
                        tranSwop.Amount = swop.Qty * swop.UnitPrice;
                        tranSwop.UnitPrice = swop.UnitPrice;
                    }

                    List<SdlUtils.Structs.TaxInfo> lTaxInfo = null;

                    // The tax lookup uses the transaction's category when it has one, and
                    // otherwise the product's type.
                    lTaxInfo = SdhTaxes.GetTaxInfos(tranSwop.CategoryID > 0 ? tranSwop.CategoryID : SdlCache.GetProductTypeID(tranSwop.ProductID), tranSwop.ReservationID);

                    if (lTaxInfo != null)
                    {
                        for (int i = 0; i < lTaxInfo.Count; i++)
                        {
                            // Only the first tax entry is applied, and only when it is active. An
                            // inactive first entry leaves the tax fields as loaded.
                            if (i == 0 && lTaxInfo[i].mIsActive)
                            {
                                bool isLongStay;
                                string taxLabel = tranSwop.TaxLabel;

                                tranSwop.Tax1ID = lTaxInfo[i].mTaxID;
                                tranSwop.Tax1 = SdlCache.CalculateTax(out isLongStay, tranSwop.Amount, lTaxInfo[i].mTaxID, tranSwop.ProductID, tranSwop.DateEffective, ref taxLabel, tranSwop.Quantity, false, tranSwop.RateNameID);
                                tranSwop.Tax1Perc = lTaxInfo[i].mPercentage;
                                tranSwop.IsLongStay = isLongStay;
                                tranSwop.TaxLabel = taxLabel;
                            }
                        }
                    }

                    tranSwop.EditTransaction("Swopped for Pre-Charged Reservation Product", pActiveUserID, false, -1);
                }

                // Cancelling runs only after every swopped transaction has been edited. An
                // exception part way through leaves the earlier edits saved and the reservation
                // transaction uncancelled.
                boolToReturn = resTran.CancelTransaction("Replaced Product in POS", pActiveUserID, -1);
            }
            catch (Exception ex)
            {
                throw new Exception("Could not swop pos products", ex);
            }

            return boolToReturn;
        }

        /// <summary>
        /// Records which recipe ingredients were left out of a sold recipe transaction. A credit
        /// transaction is created first if any excluded ingredient is flagged for credit. The
        /// method returns false when nothing is excluded or when the credit could not be saved, and
        /// in both cases the transaction is not edited.
        /// </summary>
        public static bool CreateRecipeExclusions(List<RecipeExclusionsStruct> pRecipeList, int pProductID, int pTranID, int pActiveUserID, string pTerminalNo)
        {
            bool boolToReturn = false;
            List<int> lProducts = new List<int>();
            int recipeTranID = -1;
            bool createCredit = false;
            SdhTransaction tran = new SdhTransaction(default(SdlUtils.Enums.TransactionTypes));
            // Loading happens outside the try block, so a load failure is not wrapped like the
            // other errors.
            tran.Load(pTranID);

            if (tran == null)
                return boolToReturn;

            try
            {
                foreach (RecipeExclusionsStruct structTmp in pRecipeList)
                {
                    // Entries marked Credit count only when they are also excluded and have a
                    // positive product ID.
                    if (structTmp.ProductID > 0 && structTmp.Exclude)
                    {
                        lProducts.Add(structTmp.ProductID);
                        if (structTmp.Credit)
                            createCredit = true;
                    }
                }

                if (lProducts.Count > 0)
                {
                    if (createCredit)
                        recipeTranID = createCreditTransaction(pRecipeList, pProductID, tran, pActiveUserID, pTerminalNo);

                    // A credit that fails to save stops the method before the exclusions are
                    // written. This keeps RecipeCredit_TransactionID from pointing at a
                    // transaction that does not exist.
                    if (createCredit && recipeTranID <= 0)
                        return false;

                    if (createCredit)
                        tran.RecipeCredit_TransactionID = recipeTranID;

                    tran.RecipeExclusions = lProducts;

                    boolToReturn = tran.EditTransaction("User added recipe exclusions", pActiveUserID);
                }                
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get modifiers options", ex);
            }

            return boolToReturn;
        }

        /// <summary>
        /// Builds a quantity-1 credit that copies the original transaction's tab, product,
        /// category, storage area, account and contact. It is marked as printed and as already
        /// stock-processed with stock excluded. The amount is costed from the recipe that
        /// pProductID identifies. The new TransactionID is returned after saving.
        /// </summary>
        private static int createCreditTransaction(List<RecipeExclusionsStruct> pRecipeList, int pProductID, SdhTransaction pTran, int pActiveUserID, string pTerminalNo)
        {
            SdhTransaction creditTran = null;
            creditTran = new SdhTransaction(default(SdlUtils.Enums.TransactionTypes));
            creditTran.Quantity = 1;
            creditTran.Comments = "(CR) "+ pTran.Comments;
            creditTran.IsPOSPrinted = true;
            creditTran.POSTerminalID = pTerminalNo;
            creditTran.DateEffective = DateTime.Now;
            creditTran.PosTabID = pTran.PosTabID;
            creditTran.ProductID = pTran.ProductID;
            creditTran.CategoryID = pTran.CategoryID;
            creditTran.StorageAreaID = pTran.StorageAreaID;
            creditTran.Room_ProductID = pTran.Room_ProductID;
            creditTran.AccountID = pTran.AccountID;
            creditTran.ContactID = pTran.ContactID;
            creditTran.StockUpdated = false;
            creditTran.StockExcluded = true;
            creditTran.IsStockProcessed = true;

            foreach (RecipeExclusionsStruct structTmp in pRecipeList)
            {
                if (structTmp.Exclude && structTmp.Credit)
                {
                    // The recipe is loaded again for each credited ingredient, so costs reflect
                    // the recipe as it stands now and not the list's values.
                    SdlUtils.Structs.RecipeProductDetails? lRecipeProduct = getRecipeProduct(pProductID, structTmp.ProductID);

                    if (lRecipeProduct != null)
                    {
                        SdlUtils.Structs.RecipeProductDetails lExclProd = (SdlUtils.Structs.RecipeProductDetails)lRecipeProduct;

                        creditTran.Amount += (lExclProd.CostPrice * lExclProd.Units);
                    }
                }
            }                    
            // The sum is forced negative and rounded to two places away from zero: 3.455 becomes
            // -3.46. A sum of zero still produces a transaction that is saved.
            creditTran.Amount = (Math.Abs(creditTran.Amount) * -1);
            creditTran.Amount = Math.Round(creditTran.Amount, 2, MidpointRounding.AwayFromZero);
            
            if(creditTran.Amount != 0)
            {
                if (SdlCache.ExpenseTypes != null)
                {
                    // Only the first expense type matching the credit's ExpenseTypeID is used,
                    // because of the break. Its first tax entry is applied only when the type is
                    // taxable and that entry is active.
                    foreach (SdlExpenseType item in SdlCache.ExpenseTypes.Where(a => a.ExpenseTypeID == creditTran.ExpenseTypeID).ToList())
                    {
                        List<SdlUtils.Structs.TaxInfo> lExpenseTax = SdlCache.GetExpenseTaxInfos(creditTran.ExpenseTypeID);
                        if (item.IsTaxable && lExpenseTax != null)
                        {
                            for (int j = 0; j < lExpenseTax.Count; j++)
                            {
                                if (lExpenseTax[j].mIsActive && j == 0)
                                {
                                    creditTran.Tax1ID = lExpenseTax[j].mTaxID;
                                    creditTran.Tax1 = SdlCache.CalculateTax(creditTran.Amount, lExpenseTax[j].mTaxID);
                                    creditTran.Tax1Perc = lExpenseTax[j].mPercentage;
                                }
                            }
                        }

                        break;
                    }
                }
            }

            // The charged-by user is set on the credit before saving and is also passed to the
            // save.
            int chargedToUserID = Transactions.SetChargedByUserID(ref creditTran, pTran.PosTabID, pActiveUserID, false);

            Transactions.SaveNewTransaction(ref creditTran, -1, -1, creditTran.ProductID, -1, true, chargedToUserID);
            
            return creditTran.TransactionID;
        }

        /// <summary>
        /// Returns the first ingredient of the recipe whose product ID matches, or null when the
        /// recipe does not contain it.
        /// </summary>
        private static SdlUtils.Structs.RecipeProductDetails? getRecipeProduct(int pRecipeID, int pProductID)
        {
            SdlUtils.Structs.RecipeProductDetails? lRecipeProduct = null;
            SdhRecipe lRecipe = SdlUtils.Recipes.Load(pRecipeID, DateTime.Now);

            foreach (SdlUtils.Structs.RecipeProductDetails structTmp in lRecipe.Products)
            {
                if (pProductID == structTmp.ProductId)
                {
                    lRecipeProduct = structTmp;
                    break;
                }
            }

            return lRecipeProduct;
        }

        /// <summary>
        /// Copies the product into the POS Product class together with a display struct. The
        /// display struct's storage area is fixed at -1.
        /// </summary>
        private static Product mapToClass(SdhProduct pProduct, decimal pStockOnHand, string pPriceText, int pRateNameID, int pCategoryID)
        {
            Product.ProductDisplayStruct productDisplay;
            productDisplay = new Product.ProductDisplayStruct();
            productDisplay.Name = pProduct.Name;
            productDisplay.StorageAreaID = -1;
            // Small products count as stock items for display even when IsStockItem is false.
            productDisplay.IsStockItem = (pProduct.IsStockItem || pProduct.IsSmallProduct);
            productDisplay.StockOnHand = pStockOnHand;
            productDisplay.PriceText = pPriceText;
            productDisplay.Barcode = pProduct.BarCode;
            // Price is read from the rates again as a number, alongside the formatted PriceText
            // that was passed in. SelectedProductTypeID holds the category that was browsed, which
            // can differ from the product's own type.
            return new Product()
            {
                ProductID = pProduct.ProductID,
                ProductTypeID = pProduct.ProductTypeID,
                SelectedProductTypeID = pCategoryID,
                Name = pProduct.Name,
                Description = pProduct.Description,
                SubCategoryID = pProduct.SubCategoryID,
                SubCategoryID2 = pProduct.SubCategoryID2,
                SubCategoryID3 = pProduct.SubCategoryID3,
                SubCategoryID4 = pProduct.SubCategoryID4,
                SubCategoryID5 = pProduct.SubCategoryID5,
                IsStockItem = (pProduct.IsStockItem || pProduct.IsSmallProduct),
                StockOnHand = pStockOnHand,
                NeverSold = pProduct.NeverSold,
                IsSmallProduct = pProduct.IsSmallProduct,
                IsRecipe = pProduct.IsRecipe,
                OnlySoldSmallerUnits = pProduct.OnlySoldSmallerUnits,
                MasterProductID = pProduct.MasterProductID,
                CategoryID2 = pProduct.CategoryID2,
                CategoryID3 = pProduct.CategoryID3,
                CategoryID4 = pProduct.CategoryID4,
                CategoryID5 = pProduct.CategoryID5,
                IsPortioned = pProduct.IsPortioned,
                PortionedProductID = pProduct.PortionedProductID,
                SoldViaScale = pProduct.SoldViaScale,
                SmallUnitsProductID = pProduct.SmallUnitsProductID,
                IsBulkProduct = pProduct.IsBulkProduct,
                MeasurementTypeID = pProduct.MeasurementTypeID,
                SalesQuantity = pProduct.SalesQuantity,
                ScaleProductID = pProduct.ScaleProductID,
                RRP = pProduct.RRP,
                SellingOptions = pProduct.SellingOptions,
                CanBeSoldAsDouble = pProduct.CanBeSoldAsDouble,
                PriceText = pPriceText,
                BarCode = pProduct.BarCode,
                ProductDisplay = productDisplay,
                RateType = SdhMonthRates.GetRateType(pProduct.ProductID, pRateNameID, DateTime.Now),
                Price = SdhMonthRates.GetProductPriceForDate(pRateNameID, pProduct.ProductID, DateTime.Now),
                ReturnedType = SdhProductTypes.getProductType(pProduct.ProductTypeID).IsReturnedCategory ? SdlUtils.Enums.ReturnedTypes.Returned : SdlUtils.Enums.ReturnedTypes.NONE
            };
        }

        /// <summary>
        /// A rule is valid only when it belongs to this product and has a WeekDays list of exactly
        /// 7 comma-separated entries. Today's entry, indexed by DayOfWeek with Sunday as 0, must be
        /// "1": with "0,1,1,1,1,1,0", a Wednesday reads index 3 and matches. An empty WeekDays
        /// never matches.
        /// </summary>
        private static bool modifierRuleValid(SdlModifierRules pModifierRule, int pProductID)
        {
            bool boolToReturn = false;

            try
            {
                if (pModifierRule.ProductID != pProductID)
                    return false;

                DateTime lNow = DateTime.Now;

                if (!string.IsNullOrEmpty(pModifierRule.WeekDays))
                {
                    int DoW = (int)lNow.DayOfWeek;
                    if (DoW >= 0)
                    {
                        string[] WDs = pModifierRule.WeekDays.Split(',');
                        if (WDs != null)
                        {
                            if (WDs.Length == 7)
                            {
                                if (WDs[DoW].Trim() == "1")
                                {
                                    // A time window applies only when both ends are set; if either
                                    // one is missing, the rule holds all day. Only hours and
                                    // minutes are compared, and both ends are inclusive: with
                                    // 08:00 to 17:30, the rule matches at 17:30 but not at 17:31.
                                    // If either value fails to parse, the rule is invalid.
                                    if (!string.IsNullOrEmpty(pModifierRule.ValueFrom) && !string.IsNullOrEmpty(pModifierRule.ValueTo))
                                    {
                                        DateTime FromTime = DateTime.MinValue;
                                        DateTime ToTime = DateTime.MinValue;
                                        if (DateTime.TryParse(pModifierRule.ValueFrom, out FromTime) && DateTime.TryParse(pModifierRule.ValueTo, out ToTime)
                                            && (lNow.Hour > FromTime.Hour || (lNow.Hour == FromTime.Hour && lNow.Minute >= FromTime.Minute))
                                            && (lNow.Hour < ToTime.Hour || (lNow.Hour == ToTime.Hour && lNow.Minute <= ToTime.Minute)))
                                        {
                                            boolToReturn = true;
                                        }
                                    }
                                    else
                                        boolToReturn = true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get modifiers options", ex);
            }

            return boolToReturn;
        }

        /// <summary>
        /// One candidate line for a swop, built by loadPosSwopProducts from a POS transaction.
        /// TransactionID is the transaction that SwopPosProducts reloads and edits.
        /// </summary>
        public struct PosSwopDetails
        {
            public int ProductID;
            public string Name;
            public int Qty;
            public decimal UnitPrice;
            public decimal Amount;
            public int TransactionID;
        }

        /// <summary>
        /// One recipe ingredient row for the exclusion screen. Exclude and Credit drive
        /// CreateRecipeExclusions, and UnitPrice holds cost times units as set by
        /// LoadRecipeExclusionsList.
        /// </summary>
        public struct RecipeExclusionsStruct
        {
            public int ProductID;
            public bool Exclude;
            public bool Credit;
            public string Product;
            public decimal UnitPrice;
            public decimal CostPrice;
        }
    }
}
