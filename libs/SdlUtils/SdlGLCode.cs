using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SBase;

namespace SdlUtils
{
    /// <summary>
    /// A mapping of an item (a product, levy, expense or payment type, revenue centre, product type or sub-category; its
    /// purchases apart where IsPurchases; none for the debtors control account) to a GL account of the accounting package (SdlGLCodes).
    /// </summary>
    public partial class SdlGLCode
    {
        public int GLCodeID = -1;
        public int ProductID = -1;
        public int LevyID = -1;
        public int ExpenseTypeID = -1;
        public int PaymentTypeID = -1;
        public int POSRevenueID = -1;
        public int ProductTypeID = -1;
        public int SubCategoryID = -1;
        public bool IsPurchases;
        public string GLAccount = "";
        public string GLAccountDescription = "";
        public string GLAccountType = "";

        /// <summary>
        /// Saves the mappings: each stands as its item's only mapping and answers its GLCodeID; one without a GL account
        /// takes its item's mapping away (GLCodeID -1).
        /// </summary>
        public static void SaveAll(ref List<SdlGLCode> pGLCodes)
        {
            foreach (SdlGLCode lCode in pGLCodes ?? new List<SdlGLCode>())
            {
                PosDb.Execute("DELETE FROM SdlGLCodes WHERE " + (lCode.GLCodeID > 0 ? "GLCodeID=" + lCode.GLCodeID + " OR " : "") + "(" + lCode.itemWhere() + ")");
                lCode.GLCodeID = -1;
                if (String.IsNullOrEmpty(lCode.GLAccount))
                {
                    continue;
                }
                lCode.GLCodeID = PosDb.InsertIdentity("INSERT INTO SdlGLCodes (VenueID, ProductID, LevyID, ExpenseTypeID, PaymentTypeID, POSRevenueID, ProductTypeID, SubCategoryID, IsPurchases, " +
                                                      "GLAccount, GLAccountDescription, GLAccountType) VALUES (" + SdlCache.ActiveVenue.VenueID + ", " + String.Join(", ", lCode.itemIDs().Select(I => Utils.SQLSetIdStr(I)).ToArray()) +
                                                      ", " + DatabaseHandlers.DatabaseHandler.SQLBoolean(lCode.IsPurchases) + ", @GLAccount, @GLAccountDescription, @GLAccountType)", D =>
                {
                    D.AddParameter("@GLAccount", DbType.String, lCode.GLAccount, ParameterDirection.Input);
                    D.AddParameter("@GLAccountDescription", DbType.String, lCode.GLAccountDescription ?? "", ParameterDirection.Input);
                    D.AddParameter("@GLAccountType", DbType.String, lCode.GLAccountType ?? "", ParameterDirection.Input);
                });
            }
        }

        /// <summary>The mappings of the revenue centres (SdlGLCodes.POSRevenueID), by GL account.</summary>
        public static List<SdlGLCode> GetRevCentreGLCodes()
        {
            return SdlData.GetTable("SELECT GLCodeID, POSRevenueID, IsPurchases, GLAccount, GLAccountDescription, GLAccountType FROM SdlGLCodes WITH (NOLOCK) WHERE POSRevenueID IS NOT NULL ORDER BY GLAccount")
                .Rows.Cast<DataRow>().Select(R => new SdlGLCode()
                {
                    GLCodeID = SdlData.GetInt(R, "GLCodeID"), POSRevenueID = SdlData.GetInt(R, "POSRevenueID"), IsPurchases = SdlData.GetBool(R, "IsPurchases"),
                    GLAccount = SdlData.GetString(R, "GLAccount"), GLAccountDescription = SdlData.GetString(R, "GLAccountDescription"), GLAccountType = SdlData.GetString(R, "GLAccountType")
                }).ToList();
        }

        int[] itemIDs()
        {
            return new[] { ProductID, LevyID, ExpenseTypeID, PaymentTypeID, POSRevenueID, ProductTypeID, SubCategoryID };
        }

        /// <summary>The SQL that picks the stored mappings of the same item.</summary>
        string itemWhere()
        {
            string[] lColumns = { "ProductID", "LevyID", "ExpenseTypeID", "PaymentTypeID", "POSRevenueID", "ProductTypeID", "SubCategoryID" };
            int[] lIDs = itemIDs();
            return String.Join(" AND ", lColumns.Select((C, i) => C + (lIDs[i] > 0 ? "=" + lIDs[i] : " IS NULL")).ToArray()) +
                   (IsPurchases ? " AND IsPurchases=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) : " AND (IsPurchases IS NULL OR IsPurchases=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + ")");
        }
    }
}
