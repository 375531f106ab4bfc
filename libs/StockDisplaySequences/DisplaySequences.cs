/*
 * Keeps the order in which a terminal shows its categories, sub-categories and products, as rows
 * of SdDisplaySequences. Each ordered list is keyed by terminal, sequence type, category and
 * sub-category: category lists use 0 for both ids, sub-category lists use 0 for the sub-category,
 * and product lists turn a negative sub-category into 0 so that reading and saving meet the same
 * key. The three public classes pick their items from SdlCache, Sequences.Order sorts them by the
 * stored places, and Sequences.Save rewrites whole lists at a time.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using SdlUtils;
using StockDisplaySequences.Enums;

namespace StockDisplaySequences.Enums
{
    /// <summary>What a row of SdDisplaySequences orders.</summary>
    public enum SequenceTypes
    {
        /// <summary>
        /// These numbers are written to and matched against the SequenceType column, so renumbering
        /// them would leave the stored rows unmatched.
        /// </summary>
        Category = 1,
        SubCategory = 2,
        Product = 3
    }
}

namespace StockDisplaySequences
{
    /// <summary>
    /// The order in which a terminal shows its categories, sub-categories and products (SdDisplaySequences: per terminal, kind,
    /// category and sub-category, the item's place). Items without a place follow, by name.
    /// </summary>
    static class Sequences
    {
        public static List<T> Order<T>(List<T> pItems, Func<T, int> pID, Func<T, string> pName, int pTerminalID, SequenceTypes pType, int pCategoryID, int pSubCategoryID)
        {
            // Maps an item's ID to its stored place in the list being read.
            Dictionary<int, int> lPlaces = new Dictionary<int, int>();
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                lDb.CreateCommand("SELECT ItemID, Sequence FROM SdDisplaySequences WITH (NOLOCK) WHERE PosTerminalID=" + pTerminalID + " AND SequenceType=" + (int)pType +
                                  " AND CategoryID=" + pCategoryID + " AND SubCategoryID=" + pSubCategoryID, null);
                using (DbDataReader lReader = lDb.ExecuteReader())
                {
                    while (lReader.Read())
                    {
                        // Assigning by index rather than Add means that a repeated ItemID among
                        // the stored rows overwrites the earlier place instead of throwing.
                        lPlaces[lDb.SQLGetId(lReader, 0)] = lDb.SQLGetId(lReader, 1);
                    }
                }
            }
            // Items with a place come first, ordered by place; the rest follow by name, and the
            // name also breaks ties between equal places. Example: with places {3:1, 7:2} and
            // items 3 "C", 5 "A", 7 "B", the order is 3, 7, 5.
            return pItems.OrderBy(I => lPlaces.ContainsKey(pID(I)) ? 0 : 1).ThenBy(I => lPlaces.ContainsKey(pID(I)) ? lPlaces[pID(I)] : 0).ThenBy(I => pName(I)).ToList();
        }

        /// <summary>
        /// Saves the places of items (ID, place) of a kind: the places of each list (terminal, category, sub-category) that
        /// the items name are replaced by theirs.
        /// </summary>
        public static bool Save<T>(List<T> pItems, SequenceTypes pType, Func<T, int[]> pList, Func<T, int> pID, Func<T, int> pSequence)
        {
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                // Items are grouped by their list key joined as text (for example "4,0,0"), so
                // each list is cleared and refilled once; a null list saves nothing and still
                // returns true.
                foreach (IGrouping<string, T> lList in (pItems ?? new List<T>()).GroupBy(I => string.Join(",", pList(I))))
                {
                    int[] lKey = pList(lList.First());
                    string lWhere = " WHERE PosTerminalID=" + lKey[0] + " AND SequenceType=" + (int)pType + " AND CategoryID=" + lKey[1] + " AND SubCategoryID=" + lKey[2];
                    // The whole list is deleted before it is refilled, so an item that is left out
                    // of the saved list loses its place and falls to the by-name tail. Lists that
                    // none of the items name are not touched.
                    lDb.CreateCommand("DELETE FROM SdDisplaySequences" + lWhere, null);
                    lDb.ExecuteNonQuery();
                    foreach (T lItem in lList)
                    {
                        lDb.CreateCommand("INSERT INTO SdDisplaySequences (PosTerminalID, SequenceType, CategoryID, SubCategoryID, ItemID, Sequence) VALUES (" + lKey[0] + ", " + (int)pType + ", " +
                                          lKey[1] + ", " + lKey[2] + ", " + pID(lItem) + ", " + pSequence(lItem) + ")", null);
                        lDb.ExecuteNonQuery();
                    }
                }
            }
            // This method has no path that returns false; it returns true whenever it completes.
            return true;
        }
    }

    public class CategorySequences
    {
        /// <summary>The active categories that the terminal sells (its category/storage/printer rows).</summary>
        public static List<SdhProductType> GetCategories(int pTerminalID)
        {
            SdhTerminal lTerminal = SdhTerminals.Load(pTerminalID);
            // Only active categories that appear in the terminal's ProductTypes are kept.
            return SdlCache.ProductTypes.Where(T => T.IsActive && lTerminal.ProductTypes.Contains(T.ProductTypeID)).ToList();
        }

        public static List<SdhProductType> OrderBySequence(int pTerminalID, List<SdhProductType> pCategories)
        {
            // Category lists are stored under category 0 and sub-category 0.
            return Sequences.Order(pCategories, T => T.ProductTypeID, T => T.Name, pTerminalID, SequenceTypes.Category, 0, 0);
        }

        public static bool SaveDisplaySequences(List<CategorySequence> pCategorySequence)
        {
            return Sequences.Save(pCategorySequence, SequenceTypes.Category, S => new[] { S.PosTerminalID, 0, 0 }, S => S.CategoryID, S => S.Sequence);
        }
    }

    public class SubCategorySequences
    {
        /// <summary>The sub-categories of a category.</summary>
        public static List<SubCategory> GetSubCategories(int pTerminalID, int pCategoryID)
        {
            return SdlCache.SubCategories.Where(S => S.ProductTypeID == pCategoryID).ToList();
        }

        public static List<SubCategory> OrderBySequence(int pTerminalID, int pCategoryID, List<SubCategory> pSubCategories)
        {
            return Sequences.Order(pSubCategories, S => S.SubCategoryID, S => S.Name, pTerminalID, SequenceTypes.SubCategory, pCategoryID, 0);
        }

        public static bool SaveDisplaySequences(List<SubCategorySequence> pSubCategorySequence)
        {
            return Sequences.Save(pSubCategorySequence, SequenceTypes.SubCategory, S => new[] { S.PosTerminalID, S.CategoryID, 0 }, S => S.SubCategoryID, S => S.Sequence);
        }
    }

    public class ProductSequences
    {
        /// <summary>The products of a category (any of a product's five categories), and of a sub-category where given.</summary>
        public static List<SdhProduct> GetProducts(int pTerminalID, int pCategoryID, int pSubCategoryID)
        {
            // A product matches when any of its five category slots equals pCategoryID; a
            // sub-category of 0 or less means that any sub-category matches.
            return SdlCache.Products.Where(P => new[] { P.ProductTypeID, P.CategoryID2, P.CategoryID3, P.CategoryID4, P.CategoryID5 }.Contains(pCategoryID)
                                              && (pSubCategoryID <= 0 || new[] { P.SubCategoryID, P.SubCategoryID2, P.SubCategoryID3, P.SubCategoryID4, P.SubCategoryID5 }.Contains(pSubCategoryID))).ToList();
        }

        public static List<SdhProduct> OrderBySequence(int pTerminalID, int pCategoryID, int pSubCategoryID, List<SdhProduct> pProducts)
        {
            // Math.Max turns a sub-category of "none" (0 or less) into the key 0, the same key
            // that SaveDisplaySequences writes.
            return Sequences.Order(pProducts, P => P.ProductID, P => P.Name, pTerminalID, SequenceTypes.Product, pCategoryID, Math.Max(pSubCategoryID, 0));
        }

        public static bool SaveDisplaySequences(List<ProductSequence> pProductsSequence)
        {
            // This clamp must stay the same as the one in OrderBySequence, or saved places would
            // not be found again.
            return Sequences.Save(pProductsSequence, SequenceTypes.Product, S => new[] { S.PosTerminalID, S.CategoryID, Math.Max(S.SubCategoryID, 0) }, S => S.ProductID, S => S.Sequence);
        }
    }
}
