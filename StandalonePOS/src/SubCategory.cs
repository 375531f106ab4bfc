/*
 * Provides POS subcategory lists mapped from SdlUtils.SubCategory. LoadAll returns every active
 * cached subcategory in name order. GetSubCategories returns the active subcategories of one
 * category in the order configured for that terminal. Both share mapToClass and wrap failures in
 * their own exception message.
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
    public class SubCategory
    {
        public int SubCategoryID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int ProductTypeID { get; set; }
        public int OnlineOrderingDisplayIndex { get; set; }
    }

    public class SubCategories
    {
        public static List<SubCategory> LoadAll()
        {
            try
            {
                List<SubCategory> lList = new List<SubCategory>();

                if (SdlUtils.SdlCache.SubCategories.Count > 0)
                {
                    // Sorting comes before filtering, and Where keeps the sorted order, so the
                    // result is the active subcategories by name.
                    lList = SdlUtils.SdlCache.SubCategories
                        .OrderBy(a => a.Name)
                            .ToList()
                                .Where(U => U.IsActive)
                                    .ToList()
                                        .Select(U => mapToClass(U))
                                            .ToList();
                }

                return lList;
            }
            catch (Exception ex)
            {
                throw new Exception("Could not Load Sub Categories", ex);
            }
        }

        public static List<SubCategory> GetSubCategories(int pTerminalID, int pCategoryID)
        {
            List<SubCategory> lList = new List<SubCategory>();

            try
            {
                // The fetched subcategories are then reordered by the sequence for this terminal
                // and category, and that order is kept in the result.
                List<SdlUtils.SubCategory> subCats = SubCategorySequences.GetSubCategories(pTerminalID, pCategoryID);
                List<SdlUtils.SubCategory> lList1 = SubCategorySequences.OrderBySequence(pTerminalID, pCategoryID, subCats);

                // When the sequenced list is empty, the empty list created above is returned.
                if (lList1.Count > 0)
                {
                    lList = lList1
                              .Where(U => U.IsActive)
                                  .Select(U => mapToClass(U))
                                      .ToList();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not Get Sub Categories", ex);
            }

            return lList;
        }

        /// <summary>
        /// Copies the ID, parent category, name, description and online ordering index field for
        /// field.
        /// </summary>
        private static SubCategory mapToClass(SdlUtils.SubCategory pSubCategory)
        {
            return new SubCategory()
            {
                SubCategoryID = pSubCategory.SubCategoryID,
                ProductTypeID = pSubCategory.ProductTypeID,
                Name = pSubCategory.Name,
                Description = pSubCategory.Description,
                OnlineOrderingDisplayIndex = pSubCategory.OnlineOrderingDisplayIndex
            };
        }
    }
}
