/*
 * Builds the GL-code mapping list from SdlGLCodes. The constructor reads every row in GLCodeID
 * order and turns each into a GLCodesTableRow through fromRow. It drops rows that name no item,
 * fills each row's account description and type from the given accounts, and sorts the list with
 * DoSort. fromRow and GetCodeInfo classify an item the same way, by GLType, ID and RowFilter,
 * which lets GetCodeInfo find an item's stored row by those three values. Names and groups come
 * from the caches at the time of loading.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SdlUtils.Enums;

namespace SdlUtils
{
    /// <summary>
    /// The GL-code mapping as the web page shows it: one row per product, levy, payment type, expense type,
    /// product type or sub-category that has a GL account (SdlGLCodes), with the accounts of the accounting package.
    /// </summary>
    public partial class SdlGLCodesWeb
    {
        #region Types

        /// <summary>An account of the accounting package (e.g. a Xero account).</summary>
        public class Account
        {
            /// <summary>
            /// The constructor matches Code exactly, with case counting, against each stored row's
            /// GLAccount, and copies Name and Type into that row's description and type.
            /// </summary>
            public string Code = "";
            public string Name = "";
            public string Type = "";
        }

        /// <summary>One mapping: what is mapped (GLType and ID), and the GL account it posts to.</summary>
        public class GLCodesTableRow
        {
            /// <summary>
            /// For purchase rows of products, product types and sub-categories, " (Purchases)" is
            /// added to the name.
            /// </summary>
            public string Name = "";
            public string GLAccount = "";
            public string GLAccountDescription = "";
            public string GLAccountType = "";
            /// <summary>
            /// GLType and ID stay -1 when fromRow finds no item ID above 0; the constructor drops
            /// such rows. GetCodeInfo identifies a row by GLType, ID and RowFilter together.
            /// </summary>
            public int GLType = -1;
            public int ID = -1;
            /// <summary>
            /// Set only for sub-category rows, to the product type ID of the cached sub-category;
            /// it is -1 otherwise.
            /// </summary>
            public int CategoryID = -1;
            public string ProductTypeName = "";
            /// <summary>The group the row is listed in: 1 rooms, 2 other products and levies, 3 payment types,
            /// 4 expense types, 5 purchased products, 6/7 product types (other/rooms), 8 purchased product types,
            /// 9 sub-categories, 10 purchased sub-categories.</summary>
            public int RowFilter = -1;
        }

        #endregion

        #region Fields

        /// <summary>
        /// Holds the rows in DoSort order once the constructor has finished.
        /// </summary>
        public List<GLCodesTableRow> TableData = new List<GLCodesTableRow>();
        public List<Account> Accounts = new List<Account>();

        #endregion

        #region Constructors

        /// <summary>The stored mapping; the accounting package's accounts (if given) describe the rows' GL accounts.</summary>
        public SdlGLCodesWeb(List<Account> pAccounts)
        {
            // A null list becomes empty, so no row is described from it and each row keeps the
            // description and type stored with it.
            Accounts = pAccounts ?? new List<Account>();
            DataTable lTable = SdlData.GetTable("SELECT * FROM SdlGLCodes WITH (NOLOCK) ORDER BY GLCodeID");
            foreach (DataRow lRow in lTable.Rows)
            {
                GLCodesTableRow lCode = fromRow(lRow);
                // A row that names no item keeps the GLType of -1 that fromRow starts with, and it
                // is skipped here.
                if (lCode.GLType <= 0)
                {
                    continue;
                }
                // The first account whose code matches is used; where none matches, the stored
                // description and type stay.
                Account lAccount = Accounts.FirstOrDefault(A => A.Code == lCode.GLAccount);
                if (lAccount != null)
                {
                    lCode.GLAccountDescription = lAccount.Name;
                    lCode.GLAccountType = lAccount.Type;
                }
                TableData.Add(lCode);
            }
            // Sorting happens once, after every row has been added.
            TableData = DoSort(TableData);
        }

        #endregion

        #region Methods

        /// <summary>
        /// The mapping of one item (the one ID given that is above 0): its stored row, or a new row without a GL account.
        /// </summary>
        public GLCodesTableRow GetCodeInfo(int pProductID, int pPaymentTypeID, int pExpenseTypeID, int pLevyID, int pPurchaseProductID,
            int pProductTypeID, int pSubCategoryID, int pPurchaseProductTypeID, int pPurchaseSubCategoryID)
        {
            // The first branch whose ID is above 0 decides, in the order product, levy, payment
            // type, expense type, product type, sub-category. With no ID above 0, the returned row
            // keeps GLType, ID and RowFilter at -1.
            GLCodesTableRow lCode = new GLCodesTableRow();
            // True when any of the three purchase IDs is above 0. In each branch it then picks the
            // purchase ID and the purchase group.
            bool lPurchases = pPurchaseProductID > 0 || pPurchaseProductTypeID > 0 || pPurchaseSubCategoryID > 0;
            if (pProductID > 0 || pPurchaseProductID > 0)
            {
                lCode.GLType = (int)Enums.Enums.GlCodeType.Product;
                lCode.ID = lPurchases ? pPurchaseProductID : pProductID;
                // Must give the same group fromRow gives, or the lookup below misses the stored
                // row. For example, a purchase product gets 5, and a sales product gets 2 when the
                // cache calls it non-accommodation and 1 otherwise.
                lCode.RowFilter = lPurchases ? 5 : (SdlCache.IsNonAccommodation(lCode.ID) ? 2 : 1);
            }
            else if (pLevyID > 0)
            {
                lCode.GLType = (int)Enums.Enums.GlCodeType.Levy;
                lCode.ID = pLevyID;
                lCode.RowFilter = 2;
            }
            else if (pPaymentTypeID > 0)
            {
                lCode.GLType = (int)Enums.Enums.GlCodeType.PaymentType;
                lCode.ID = pPaymentTypeID;
                lCode.RowFilter = 3;
            }
            else if (pExpenseTypeID > 0)
            {
                lCode.GLType = (int)Enums.Enums.GlCodeType.ExpenseType;
                lCode.ID = pExpenseTypeID;
                lCode.RowFilter = 4;
            }
            else if (pProductTypeID > 0 || pPurchaseProductTypeID > 0)
            {
                lCode.GLType = (int)Enums.Enums.GlCodeType.ProductsByProductType;
                lCode.ID = lPurchases ? pPurchaseProductTypeID : pProductTypeID;
                lCode.RowFilter = lPurchases ? 8 : (SdlCache.IsTypeNonAccommodation(lCode.ID) ? 6 : 7);
            }
            else if (pSubCategoryID > 0 || pPurchaseSubCategoryID > 0)
            {
                lCode.GLType = (int)Enums.Enums.GlCodeType.ProductsBySubCategory;
                lCode.ID = lPurchases ? pPurchaseSubCategoryID : pSubCategoryID;
                lCode.RowFilter = lPurchases ? 10 : 9;
            }
            // A row matches only on all three values. A product and a product type with the same
            // number differ by GLType, and the sales and purchase rows of one product differ by
            // RowFilter.
            GLCodesTableRow lStored = TableData.FirstOrDefault(G => G.GLType == lCode.GLType && G.ID == lCode.ID && G.RowFilter == lCode.RowFilter);
            // A found row is the object held in TableData itself. Otherwise the new row is
            // returned with an empty name and GL account.
            return lStored ?? lCode;
        }

        /// <summary>The rows by group (RowFilter), then by name.</summary>
        public static List<GLCodesTableRow> DoSort(List<GLCodesTableRow> pRows)
        {
            // Returns a new list ordered by group number, then by name with case ignored; rows
            // with equal keys keep their order.
            return pRows.OrderBy(G => G.RowFilter).ThenBy(G => G.Name, StringComparer.OrdinalIgnoreCase).ToList();
        }

        private static GLCodesTableRow fromRow(DataRow pRow)
        {
            // The ID columns are tried in the order ProductID, LevyID, PaymentTypeID,
            // ExpenseTypeID, ProductTypeID, SubCategoryID, and the first above 0 decides the row's
            // kind.
            bool lPurchases = SdlData.GetBool(pRow, "IsPurchases");
            int lProductID = SdlData.GetInt(pRow, "ProductID");
            int lProductTypeID = SdlData.GetInt(pRow, "ProductTypeID");
            int lSubCategoryID = SdlData.GetInt(pRow, "SubCategoryID");
            GLCodesTableRow lCode = new GLCodesTableRow();
            // The stored account, description and type are copied whatever the kind; the
            // constructor may overwrite the last two.
            lCode.GLAccount = SdlData.GetString(pRow, "GLAccount");
            lCode.GLAccountDescription = SdlData.GetString(pRow, "GLAccountDescription");
            lCode.GLAccountType = SdlData.GetString(pRow, "GLAccountType");
            if (lProductID > 0)
            {
                lCode.GLType = (int)Enums.Enums.GlCodeType.Product;
                lCode.ID = lProductID;
                lCode.Name = SdhProducts.GetProductName(lProductID) + (lPurchases ? " (Purchases)" : "");
                lCode.ProductTypeName = SdhProducts.GetProductTypeName(lProductID);
                // For example, a purchase row of product 12 goes to group 5, and a sales row goes
                // to 2 if the cache calls product 12 non-accommodation and to 1 otherwise.
                lCode.RowFilter = lPurchases ? 5 : (SdlCache.IsNonAccommodation(lProductID) ? 2 : 1);
            }
            else if (SdlData.GetInt(pRow, "LevyID") > 0)
            {
                lCode.GLType = (int)Enums.Enums.GlCodeType.Levy;
                lCode.ID = SdlData.GetInt(pRow, "LevyID");
                lCode.Name = SdlCache.GetLevyName(lCode.ID);
                lCode.RowFilter = 2;
            }
            else if (SdlData.GetInt(pRow, "PaymentTypeID") > 0)
            {
                lCode.GLType = (int)Enums.Enums.GlCodeType.PaymentType;
                lCode.ID = SdlData.GetInt(pRow, "PaymentTypeID");
                lCode.Name = SdlCache.GetPaymentTypeName(lCode.ID);
                lCode.RowFilter = 3;
            }
            else if (SdlData.GetInt(pRow, "ExpenseTypeID") > 0)
            {
                lCode.GLType = (int)Enums.Enums.GlCodeType.ExpenseType;
                lCode.ID = SdlData.GetInt(pRow, "ExpenseTypeID");
                lCode.Name = SdlCache.GetExpenseTypeName(lCode.ID);
                lCode.RowFilter = 4;
            }
            else if (lProductTypeID > 0)
            {
                lCode.GLType = (int)Enums.Enums.GlCodeType.ProductsByProductType;
                lCode.ID = lProductTypeID;
                lCode.Name = SdlCache.GetProductTypeNameFromProductTypeID(lProductTypeID) + (lPurchases ? " (Purchases)" : "");
                lCode.RowFilter = lPurchases ? 8 : (SdlCache.IsTypeNonAccommodation(lProductTypeID) ? 6 : 7);
            }
            else if (lSubCategoryID > 0)
            {
                // A sub-category missing from the cache gives an empty name, apart from any
                // purchase suffix, and CategoryID -1.
                SubCategory lSubCategory = SdlCache.SubCategories.FirstOrDefault(S => S.SubCategoryID == lSubCategoryID);
                lCode.GLType = (int)Enums.Enums.GlCodeType.ProductsBySubCategory;
                lCode.ID = lSubCategoryID;
                lCode.Name = (lSubCategory == null ? "" : lSubCategory.Name) + (lPurchases ? " (Purchases)" : "");
                lCode.CategoryID = lSubCategory == null ? -1 : lSubCategory.ProductTypeID;
                lCode.RowFilter = lPurchases ? 10 : 9;
            }
            // With no ID column above 0, the row comes back with GLType -1.
            return lCode;
        }

        #endregion
    }
}
