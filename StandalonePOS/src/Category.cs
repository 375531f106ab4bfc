/*
 * Builds the category lists for a POS terminal from the cached product types and the terminal's
 * category/storage/printer rows. One entry is made per distinct pair of category and storage area.
 * LoadAll takes every active category in name order. GetCategories uses the terminal's own
 * sequence order, skips categories blocked for POS, and keeps only categories that have at least
 * one sellable product. Both methods wrap any failure in an exception with their own message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using SdlUtils;
using StockDisplaySequences;

namespace StandalonePOS
{
    public class Category
    {
        public int ProductTypeID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int StorageAreaID { get; set; }
        public bool PlateControl { get; set; }
    }

    public class Categories
    {
        public static List<Category> LoadAll(int pPOSTerminalID)
        {
            try
            {
                List<Category> lList = new List<Category>();

                SdlUtils.SdhTerminal pTerm = SdlUtils.SdhTerminals.Load(pPOSTerminalID);

                // Returns an empty list unless the terminal has a terminal number, the product
                // type cache is not empty and the terminal's ProductTypes is not null.
                if (!string.IsNullOrEmpty(pTerm.TermNo) && SdlCache.ProductTypes.Count > 0 && pTerm.ProductTypes != null)
                {
                    var sortedCategories = SdlCache.ProductTypes.OrderBy(a => a.Name).ToList();

                    foreach (var lPT in sortedCategories)
                    {
                        if (lPT.IsActive)
                        {
                            // Candidates come only from the terminal's configured rows for this
                            // category, so a category with no rows is left out entirely.
                            foreach (var CSP in pTerm.CategoryStoragePrinterList.Where(a => a.CategoryID == lPT.ProductTypeID).ToList())
                            {
                                Category lNewCategory = new Category()
                                {
                                    ProductTypeID = lPT.ProductTypeID,
                                    Name = lPT.Name,
                                    Description = lPT.Description,
                                    PlateControl = lPT.PlateControl
                                };

                                // A storage area of zero or below leaves StorageAreaID at 0. Rows
                                // with storage areas 0 and -1 therefore both become 0, and the
                                // duplicate check below keeps only one of them.
                                if (CSP.StorageAreaID > 0)
                                {
                                    lNewCategory.StorageAreaID = CSP.StorageAreaID;
                                }

                                // The check for an existing pair keeps the list unique on
                                // (ProductTypeID, StorageAreaID). It is a linear scan over the
                                // list built so far.
                                if (!lList.Any(c => c.ProductTypeID == lNewCategory.ProductTypeID && c.StorageAreaID == lNewCategory.StorageAreaID))
                                {
                                    lList.Add(lNewCategory);
                                }
                            }
                        }
                    }
                }
                return lList;
            }
            catch (Exception ex)
            {
                throw new Exception("Could not Load Categories", ex);
            }
        }

        public static List<Category> GetCategories(int pPOSTerminalID)
        {
            try
            {
                List<Category> lList = new List<Category>();

                // A terminal ID of zero or below returns an empty list without loading anything.
                if (pPOSTerminalID <= 0)
                {
                    return lList;
                }

                List<SdlUtils.SdhProductType> prodTypes = CategorySequences.GetCategories(pPOSTerminalID);
                // The list keeps the order returned by OrderBySequence, not name order.
                List<SdlUtils.SdhProductType> prodTypes1 = CategorySequences.OrderBySequence(pPOSTerminalID, prodTypes);

                SdlUtils.SdhTerminal pTerm = SdlUtils.SdhTerminals.Load(pPOSTerminalID);

                foreach (var lPT in prodTypes1)
                {
                    if (lPT.IsActive && !lPT.BlockPOS)
                    {
                        foreach (var CSP in pTerm.CategoryStoragePrinterList.Where(a => a.CategoryID == lPT.ProductTypeID).ToList())
                        {
                            // This scans the whole product cache and runs again for each
                            // configured row of the same category.
                            if (categoryHasSomethingToSell(lPT.ProductTypeID))
                            {
                                Category lNewCategory = new Category()
                                {
                                    ProductTypeID = lPT.ProductTypeID,
                                    Name = lPT.Name,
                                    Description = lPT.Description,
                                    PlateControl = lPT.PlateControl
                                };

                                if (CSP.StorageAreaID > 0)
                                {
                                    lNewCategory.StorageAreaID = CSP.StorageAreaID;
                                }

                                if (!lList.Any(c => c.ProductTypeID == lNewCategory.ProductTypeID && c.StorageAreaID == lNewCategory.StorageAreaID))
                                {
                                    lList.Add(lNewCategory);
                                }
                            }
                        }
                    }
                }

                return lList;
            }
            catch (Exception ex)
            {
                throw new Exception("Could not Get Categories", ex);
            }
        }

        /// <summary>
        /// Linear scan that returns true at the first active, not NeverSold product that has
        /// pProductTypeID as its main category or as any of CategoryID2 to CategoryID5. For
        /// example, a product with ProductTypeID 3 and CategoryID4 7 makes both category 3 and
        /// category 7 count as sellable. An empty cache gives false.
        /// </summary>
        private static bool categoryHasSomethingToSell(int pProductTypeID)
        {
            if (SdlCache.Products.Count > 0)
            {
                var sortedProducts = SdlCache.Products.ToList();
                foreach (var prod in sortedProducts)
                {
                    if (prod.IsActive)
                    {
                        if (prod.ProductTypeID == pProductTypeID || prod.CategoryID2 == pProductTypeID || prod.CategoryID3 == pProductTypeID || prod.CategoryID4 == pProductTypeID || prod.CategoryID5 == pProductTypeID)
                        {
                            if (!prod.NeverSold)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }
    }
}
