/*
 * Adds the import-related parts of several partial classes. Product, product type and sub-category
 * inserts take the new identity as the object's ID and set IsActive from it. The loaders for
 * products, levies, expense types and payment types filter by IsActive and flag whether
 * transactions exist on each item. The rate name Save finds products of ProductIDs with no rates
 * yet and calls AddNewProductRates for each, which replaces a product's rate rows day by day. The
 * try/catch methods log exceptions and return false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using SBase;
using SdlUtils.Enums;
using SdlUtils.Structs;

namespace SdlUtils
{
    /// <summary>Saving a new product, and what the GL-code import reads of products (database imports).</summary>
    public partial class SdhProduct
    {
        #region Fields

        /// <summary>The product may be bought in (goods received).</summary>
        public bool CanBePurchased;
        /// <summary>The product is never issued from stock.</summary>
        public bool NeverIssued = true;
        /// <summary>The named volume or weight (SdlProductVolumes / SdlProductWeights) of the product's measure.</summary>
        public int MeasurementID = -1;
        /// <summary>Transactions exist on the product.</summary>
        public bool TransExist;
        /// <summary>The product was received (goods received) at least once.</summary>
        public bool Purchased;

        #endregion

        #region Saving

        /// <summary>Stores a new product (SdlProducts) and gives it its ID.</summary>
        bool insertProduct()
        {
            // If the insert throws, ProductID is left as it was and false is returned after the
            // error is logged.
            try
            {
                // Texts and decimals go in as parameters, while the IDs, flags, measurement type
                // and active venue are written into the SQL text. A new product is always inserted
                // with IsActive 1.
                ProductID = PosDb.InsertIdentity("INSERT INTO SdlProducts (Name, Description, ProductTypeID, SubCategoryID, IsActive, NeverSold, IsRecipe, StockItem, IsBulkProduct, " +
                    "MeasurementTypeID, MeasurementID, SalesQuantity, Price, CostPrice, ReOrderLevel, CanBePurchased, NeverIssued, BarCode, VenueID) VALUES (@Name, @Description, " +
                    SdlBase.SdlDB.SQLSetIdStr(ProductTypeID) + ", " + SdlBase.SdlDB.SQLSetIdStr(SubCategoryID) + ", 1, " + DatabaseHandler.SQLBoolean(NeverSold) + ", " +
                    DatabaseHandler.SQLBoolean(IsRecipe) + ", " + DatabaseHandler.SQLBoolean(IsStockItem) + ", " + DatabaseHandler.SQLBoolean(IsBulkProduct) + ", " + MeasurementTypeID + ", " +
                    SdlBase.SdlDB.SQLSetIdStr(MeasurementID) + ", @SalesQuantity, @Price, @CostPrice, @ReOrderLevel, " + DatabaseHandler.SQLBoolean(CanBePurchased) + ", " +
                    DatabaseHandler.SQLBoolean(NeverIssued) + ", @BarCode, " + SdlCache.ActiveVenue.VenueID + ")",
                    D =>
                    {
                        // Null name, description and bar code are stored as empty strings.
                        D.AddParameter("@Name", DbType.String, Name ?? "", ParameterDirection.Input);
                        D.AddParameter("@Description", DbType.String, Description ?? "", ParameterDirection.Input);
                        D.AddParameter("@SalesQuantity", DbType.Decimal, SalesQuantity, ParameterDirection.Input);
                        D.AddParameter("@Price", DbType.Decimal, Price, ParameterDirection.Input);
                        D.AddParameter("@CostPrice", DbType.Decimal, CostPrice, ParameterDirection.Input);
                        D.AddParameter("@ReOrderLevel", DbType.Decimal, ReOrderLevel, ParameterDirection.Input);
                        D.AddParameter("@BarCode", DbType.String, BarCode ?? "", ParameterDirection.Input);
                    });
                // The product counts as active only when the returned ID is above 0.
                IsActive = ProductID > 0;
                return ProductID > 0;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                return false;
            }
        }

        #endregion
    }

    public partial class SdhProducts
    {
        /// <summary>The products (the inactive ones too where pInclInactive), with what the GL-code mapping reads of each.</summary>
        public static List<SdhProduct> LoadAll(bool pInclInactive)
        {
            // The parameterless LoadAll is filtered by IsActive unless pInclInactive is set.
            List<SdhProduct> lProducts = LoadAll().FindAll(P => pInclInactive || P.IsActive);
            // A single query reads, for every product, the extra flags plus counts of its
            // transactions and goods-received lines. Because of NOLOCK, these counts are read
            // without waiting on locks.
            DataTable lTable = SdlData.GetTable("SELECT P.ProductID, P.CanBePurchased, P.NeverIssued, P.MeasurementID, " +
                "(SELECT COUNT(*) FROM SdTransactions T WITH (NOLOCK) WHERE T.ProductID = P.ProductID) AS TransCount, " +
                "(SELECT COUNT(*) FROM SdlGoodsReceivedDetail G WITH (NOLOCK) WHERE G.ProductID = P.ProductID) AS ReceivedCount FROM SdlProducts P WITH (NOLOCK)");
            foreach (DataRow lRow in lTable.Rows)
            {
                // The query covers all products, including those filtered out above; their rows
                // find no match and are skipped.
                SdhProduct lProduct = lProducts.Find(P => P.ProductID == SdlData.GetInt(lRow, "ProductID"));
                if (lProduct == null)
                {
                    continue;
                }
                lProduct.CanBePurchased = SdlData.GetBool(lRow, "CanBePurchased");
                lProduct.NeverIssued = SdlData.GetBool(lRow, "NeverIssued");
                lProduct.MeasurementID = SdlData.GetInt(lRow, "MeasurementID");
                // The counts become flags: a TransCount of 3 gives TransExist true, and 0 gives
                // false. ReceivedCount sets Purchased in the same way.
                lProduct.TransExist = SdlData.GetInt(lRow, "TransCount") > 0;
                lProduct.Purchased = SdlData.GetInt(lRow, "ReceivedCount") > 0;
            }
            return lProducts;
        }
    }

    public partial class SdhProductType
    {
        public int VenueID = -1;

        /// <summary>Stores a new product type (SdlProductTypes) and gives it its ID.</summary>
        bool insertProductType()
        {
            try
            {
                // The product type's VenueID field is written into the insert.
                ProductTypeID = PosDb.InsertIdentity("INSERT INTO SdlProductTypes (Name, Description, IsActive, VenueID) VALUES (@Name, @Description, 1, " + SdlBase.SdlDB.SQLSetIdStr(VenueID) + ")",
                    D =>
                    {
                        D.AddParameter("@Name", DbType.String, Name ?? "", ParameterDirection.Input);
                        D.AddParameter("@Description", DbType.String, Description ?? "", ParameterDirection.Input);
                    });
                // As with products, the type counts as active only when the returned ID is above
                // 0.
                IsActive = ProductTypeID > 0;
                return ProductTypeID > 0;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                return false;
            }
        }
    }

    public partial class SubCategory
    {
        /// <summary>Stores a new sub-category (SdlSubCategories) of its product type and gives it its ID.</summary>
        public bool Save()
        {
            try
            {
                // An existing sub-category (ID above 0) is updated, and the result is true only
                // when exactly one row changed. Otherwise a new row is inserted.
                if (SubCategoryID > 0)
                {
                    // The update leaves IsActive as stored.
                    return PosDb.Execute("UPDATE SdlSubCategories SET Name = " + Utils.SQLString(Name ?? "", false) + ", Description = " + Utils.SQLString(Description ?? "", false) +
                                         ", ProductTypeID = " + SdlBase.SdlDB.SQLSetIdStr(ProductTypeID) + " WHERE SubCategoryID = " + SubCategoryID) == 1;
                }
                SubCategoryID = PosDb.InsertIdentity("INSERT INTO SdlSubCategories (ProductTypeID, Name, Description, IsActive) VALUES (" + SdlBase.SdlDB.SQLSetIdStr(ProductTypeID) + ", @Name, @Description, 1)",
                    D =>
                    {
                        D.AddParameter("@Name", DbType.String, Name ?? "", ParameterDirection.Input);
                        D.AddParameter("@Description", DbType.String, Description ?? "", ParameterDirection.Input);
                    });
                // The sub-category counts as active only when the insert returned an ID above 0.
                IsActive = SubCategoryID > 0;
                return SubCategoryID > 0;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                return false;
            }
        }
    }

    public partial class SubCategory
    {
        /// <summary>Saves the sub-category as the settings screen edits it (a new one gets its ID), with an activity-log entry.</summary>
        public bool SaveWebCategory(int pActiveUserID)
        {
            // A ProductTypeID of 0 or below is passed as null. The ID that SaveRow returns
            // replaces SubCategoryID.
            SubCategoryID = PosDb.SaveRow("SdlSubCategories", "SubCategoryID", SubCategoryID, true, new Dictionary<string, object>()
            {
                { "ProductTypeID", ProductTypeID > 0 ? (object)ProductTypeID : null }, { "Name", Name ?? "" }, { "Description", Description ?? "" },
                { "OnlineOrderingDisplayIndex", OnlineOrderingDisplayIndex }, { "IsActive", IsActive }
            });
            SdlActivityLog.AddActivity("Sub-category " + Name + " saved", ActivityCategory.Stock, SubCategoryID, pActiveUserID);
            // The return value is true only when the saved row has an ID above 0.
            return SubCategoryID > 0;
        }
    }

    /// <summary>The sub-categories of products (SdlSubCategories).</summary>
    public partial class SubCategories
    {
        /// <summary>
        /// Passes the call on to SubCategory.LoadAll.
        /// </summary>
        public static List<SubCategory> LoadAll()
        {
            return SubCategory.LoadAll();
        }
    }

    public partial class SdhRateName
    {
        /// <summary>
        /// Stays null until ProductIDs is first read.
        /// </summary>
        List<int> mProductIDs;

        /// <summary>The products the rate name prices (SdRateValues).</summary>
        public List<int> ProductIDs
        {
            get
            {
                // The list is loaded once on first read; later reads return the same list. IDs a
                // caller adds to it are therefore kept until Save compares them with the stored
                // rates.
                return mProductIDs ?? (mProductIDs = PosDb.Rows("SELECT DISTINCT ProductID FROM SdRateValues WITH (NOLOCK) WHERE RateNameID = " + RateNameID + " AND ProductID IS NOT NULL",
                                                                (D, R) => D.SQLGetId(R, 0)));
            }
        }

        /// <summary>
        /// Stores the rate name (SdlRateNames); a product of ProductIDs that it does not price yet is priced at its own price
        /// (SdlProducts.Price) for today, so that the rate name offers it.
        /// </summary>
        public bool Save()
        {
            try
            {
                // Only an existing SdlRateNames row is updated; no row is inserted here.
                PosDb.Execute("UPDATE SdlRateNames SET Name = " + Utils.SQLString(Name ?? "", false) + ", Description = " + Utils.SQLString(Description ?? "", false) +
                              ", IsActive = " + DatabaseHandler.SQLBoolean(IsActive) + " WHERE RateNameID = " + RateNameID);
                // The priced set is read fresh, so the difference is the products to price. For
                // example, with ProductIDs {4, 9} and priced {4}, only product 9 gets rates.
                List<int> lPriced = PosDb.Rows("SELECT DISTINCT ProductID FROM SdRateValues WITH (NOLOCK) WHERE RateNameID = " + RateNameID + " AND ProductID IS NOT NULL", (D, R) => D.SQLGetId(R, 0));
                foreach (int lProductID in ProductIDs.Where(P => !lPriced.Contains(P)))
                {
                    // A month count of 0 gives one rate row dated today, and -1 passes no product
                    // type.
                    new SdhMonthRates().AddNewProductRates(lProductID, -1, RateNameID, 0, new SdhProduct() { ProductID = lProductID }.Price);
                }
                return true;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                return false;
            }
        }
    }

    public partial class SdhMonthRates
    {
        /// <summary>
        /// Prices a product (or a room category) under a rate name at pPrice a unit for every day from today for pMonths months
        /// (today only where pMonths is 0), in place of the prices it had on those days.
        /// </summary>
        public bool AddNewProductRates(int pProductID, int pProductTypeID, int pRateNameID, int pMonths, decimal pPrice)
        {
            try
            {
                // Today at midnight is the first rate date.
                DateTime lFrom = DateTime.Today;
                // The end date is exclusive. pMonths 2 from day D covers D up to, but not
                // including, the same day two months later; 0 or a negative count covers D only.
                DateTime lTo = pMonths > 0 ? lFrom.AddMonths(pMonths) : lFrom.AddDays(1);
                // An ID above 0 is matched exactly and otherwise by IS NULL, so rates for a
                // product do not touch rates for a category, and rates for a category do not touch
                // rates for a product.
                string lWhere = " WHERE RateNameID = " + pRateNameID + " AND ProductID " + (pProductID > 0 ? "= " + pProductID : "IS NULL") +
                                " AND ProductTypeID " + (pProductTypeID > 0 ? "= " + pProductTypeID : "IS NULL");
                // Deleting the range first makes the insert replace the existing days instead of
                // duplicating them.
                PosDb.Execute("DELETE FROM SdRateValues" + lWhere + " AND RateDate >= '" + lFrom.ToString("yyyy-MM-dd") + "' AND RateDate < '" + lTo.ToString("yyyy-MM-dd") + "'");
                // The invariant culture always writes a decimal point: 12.5 becomes "12.5", not
                // "12,5", which would split the value in the SQL list.
                string lPrice = pPrice.ToString(CultureInfo.InvariantCulture);
                StringBuilder lValues = new StringBuilder();
                for (DateTime lDay = lFrom; lDay < lTo; lDay = lDay.AddDays(1))
                {
                    // Each day adds one per-unit tuple, with the price in Unit and the four
                    // per-person columns set to 0.
                    lValues.Append((lValues.Length > 0 ? ", " : "") + "(" + pRateNameID + ", " + SdlBase.SdlDB.SQLSetIdStr(pProductID) + ", " + SdlBase.SdlDB.SQLSetIdStr(pProductTypeID) + ", " +
                                   (int)RateTypeConsts.PER_UNIT + ", '" + lDay.ToString("yyyy-MM-dd") + "', " + lPrice + ", 0, 0, 0, 0)");
                }
                // Keeps an empty VALUES list out of the insert.
                if (lValues.Length > 0)
                {
                    // All days are inserted in one statement.
                    PosDb.Execute("INSERT INTO SdRateValues (RateNameID, ProductID, ProductTypeID, RateType, RateDate, Unit, Adultpp, Child1pp, Child2pp, Child3pp) VALUES " + lValues);
                }
                return true;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                return false;
            }
        }
    }

    public static partial class SdhLevies
    {
        /// <summary>The levies (the inactive ones too where pInclInactive), each saying whether transactions exist on it.</summary>
        public static List<LevyInfo> LoadAll(bool pInclInactive)
        {
            // The IDs of levies used in transactions are read once, and each levy is then checked
            // against this list.
            List<int> lUsed = PosDb.Rows("SELECT DISTINCT LevyID FROM SdTransactions WITH (NOLOCK) WHERE LevyID IS NOT NULL", (D, R) => D.SQLGetId(R, 0));
            // Select sets mTransExist on each levy object and returns that same object, and ToList
            // runs it for every levy kept.
            return SdlLevies.LoadAll().Where(L => pInclInactive || L.mIsActive)
                                      .Select(L => { L.mTransExist = lUsed.Contains(L.mLevyID); return L; }).ToList();
        }
    }

    public partial class SdlExpenseType
    {
        public bool IsActive = true;
        public bool TransExist;
    }

    public partial class SdlExpenseTypes
    {
        /// <summary>The expense types (the inactive ones too where pInclInactive), each saying whether transactions exist on it.</summary>
        public static List<SdlExpenseType> LoadAll(bool pInclInactive)
        {
            // A single query reads every expense type's IsActive and transaction count.
            DataTable lTable = SdlData.GetTable("SELECT E.ExpenseTypeID, E.IsActive, (SELECT COUNT(*) FROM SdTransactions T WITH (NOLOCK) WHERE T.ExpenseTypeID = E.ExpenseTypeID) AS TransCount FROM SdlExpenseTypes E WITH (NOLOCK)");
            List<SdlExpenseType> lTypes = LoadAll();
            foreach (SdlExpenseType lType in lTypes)
            {
                // A type with no matching row becomes inactive with no transactions, so it is
                // dropped unless pInclInactive is set.
                DataRow lRow = lTable.Rows.Cast<DataRow>().FirstOrDefault(R => SdlData.GetInt(R, "ExpenseTypeID") == lType.ExpenseTypeID);
                lType.IsActive = lRow != null && SdlData.GetBool(lRow, "IsActive");
                lType.TransExist = lRow != null && SdlData.GetInt(lRow, "TransCount") > 0;
            }
            // The filter runs after the flags are set, because IsActive is taken from the query.
            return lTypes.FindAll(E => pInclInactive || E.IsActive);
        }
    }

    public partial class SdlPaymentType
    {
        public bool TransExist;
    }

    public static partial class SdlPaymentTypes
    {
        /// <summary>The payment types (the inactive ones too where pInclInactive), each saying whether transactions exist on it.</summary>
        public static List<SdlPaymentType> LoadAll(bool pInclInactive)
        {
            // The IDs of payment types used in transactions are read once.
            List<int> lUsed = PosDb.Rows("SELECT DISTINCT PaymentTypeID FROM SdTransactions WITH (NOLOCK) WHERE PaymentTypeID IS NOT NULL", (D, R) => D.SQLGetId(R, 0));
            List<SdlPaymentType> lTypes = SdlPaymentType.LoadAll().FindAll(P => pInclInactive || P.IsActive);
            // The flag is set on the objects that are returned.
            lTypes.ForEach(P => P.TransExist = lUsed.Contains(P.PaymentTypeID));
            return lTypes;
        }
    }
}
