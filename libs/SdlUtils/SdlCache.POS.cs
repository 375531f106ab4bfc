/*
 * Gives the point of sale its cached lists and the lookups built on them. Each list property reads
 * through getItem under its own key, so the first read loads it from the database and later reads
 * get the same object until ResetAll clears the cache; the setters put a given list in its place
 * through setItem. Most lookups search these cached lists and, where nothing matches, return an
 * empty string, 0, -1, false or a placeholder; GetProduct and GetProductType return null. The tax
 * calculations read the taxes through SdhTaxes.LoadAll on every call rather than through the
 * cache.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Net.Sockets;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using SBase;
using SdlUtils.Structs;

namespace SdlUtils
{
    /// <summary>The cached lists and lookups that the point of sale reads.</summary>
    public partial class SdlCache
    {
        #region Lists

        public static List<SdlUser> Users
        {
            get { return getItem("Users", SdlUsers.LoadAll); }
            // Replaces the cached list, so later reads get the given list without going to the
            // database.
            set { setItem("Users", value); }
        }

        public static List<AccountsStruct> Accounts
        {
            get { return getItem("Accounts", SdlAccount.LoadAll); }
        }

        /// <summary>The kinds of account (SdlAccountTypes), by name.</summary>
        public static List<SdlAccountType> LuAccountTypes
        {
            get { return getItem("LuAccountTypes", SdlAccountType.LoadAll); }
        }

        /// <summary>The kinds of contact (SdlContactTypes), by name.</summary>
        public static List<SdlContactType> LuContactTypes
        {
            get { return getItem("LuContactTypes", SdlContactType.LoadAll); }
        }

        public static List<SdlExpenseType> ExpenseTypes
        {
            get { return getItem("ExpenseTypes", SdlExpenseTypes.LoadAll); }
        }

        public static List<SdlPaymentType> PaymentTypes
        {
            get { return getItem("PaymentTypes", SdlPaymentType.LoadAll); }
        }

        public static List<SdlPaymentDevices> PaymentDevices
        {
            get { return getItem("PaymentDevices", SdlPaymentDevices.LoadAll); }
        }

        public static List<SdhProduct> Products
        {
            get { return getItem("Products", SdhProducts.LoadAll); }
            set { setItem("Products", value); }
        }

        public static List<SdhProductType> ProductTypes
        {
            get { return getItem("ProductTypes", SdhProductTypes.LoadAll); }
            set { setItem("ProductTypes", value); }
        }

        public static List<SubCategory> SubCategories
        {
            get { return getItem("SubCategories", SubCategory.LoadAll); }
            set { setItem("SubCategories", value); }
        }

        public static List<LevyInfo> Levies
        {
            get { return getItem("Levies", SdlLevies.LoadAll); }
        }

        public static List<SdhTerminal> Terminals
        {
            get { return getItem("Terminals", SdhTerminals.LoadAll); }
        }

        public static List<SdhRateName> RateNames
        {
            get { return getItem("RateNames", SdhRateNames.LoadAll); }
        }

        public static List<SellingOptions> SellingOptions
        {
            get { return getItem("SellingOptions", SdlUtils.SellingOptions.LoadAll); }
        }

        public static List<SdlPOSRateRules> PosRateRules
        {
            // The loader's arguments are fixed, so the cache holds what that one call returns
            // until the setter or ResetAll replaces it.
            get { return getItem("PosRateRules", () => SdlPOSRateRules.LoadAll(-1, true, false, "")); }
            set { setItem("PosRateRules", value); }
        }

        public static List<PredefinedTable> PredefinedTables
        {
            get { return getItem("PredefinedTables", SdlUtils.PredefinedTables.LoadAll); }
            set { setItem("PredefinedTables", value); }
        }

        /// <summary>The notes and coins counted at a cash-up (SdlCashDenominations), by value.</summary>
        public static List<SdlCashDenominations> CashDenominations
        {
            get { return getItem("CashDenominations", SdlCashDenominations.LoadAll); }
        }

        public static SdlInterfaces Interfaces
        {
            get { return getItem("Interfaces", SdlInterfaces.Load); }
        }

        /// <summary>The PayBay devices reached over a socket, each with its open connection.</summary>
        public static List<SocketConnection> SocketConnections
        {
            // ConnectAll runs on the first read after the cache is cleared, so clearing the cache
            // leads to connecting again on the next read.
            get { return getItem("SocketConnections", SocketConnection.ConnectAll); }
        }

        /// <summary>The product that a scale sells where its barcode names none (SdVenue.DefaultScaleProductID).</summary>
        public static int DefaultScaleProductID
        {
            // Read from the cached venue, so a change to SdVenue shows here only once the cache is
            // reset.
            get { return ActiveVenue.DefaultScaleProductID; }
        }

        /// <summary>
        /// Writes under the same lock as getItem and ResetAll, so a reader on another thread never
        /// sees the dictionary half-changed.
        /// </summary>
        static void setItem(string pKey, object pValue)
        {
            lock (mItems)
            {
                mItems[pKey] = pValue;
            }
        }

        #endregion

        #region Lookups

        public static bool ListIsNullOrEmpty<T>(List<T> pList)
        {
            // Null is checked first so Count is never read on a null list.
            return pList == null || pList.Count <= 0;
        }

        /// <summary>
        /// The name of a table that venues may share (contacts, accounts): in the shared database where the venue names one
        /// (SdVenue.SharedDatabase), else the venue's own table.
        /// </summary>
        public static string GetSharedTableName(string pTable)
        {
            string lShared = ActiveVenue.SharedDatabase;
            // Example: with SharedDatabase "HQ", "SdlContactTypes" becomes
            // "HQ.dbo.SdlContactTypes"; with null or "" the name comes back unchanged.
            return String.IsNullOrEmpty(lShared) ? pTable : lShared + ".dbo." + pTable;
        }

        public static SdhProduct GetProduct(int pProductID)
        {
            return Products.FirstOrDefault(P => P.ProductID == pProductID);
        }

        public static SdhProductType GetProductType(int pProductTypeID)
        {
            return ProductTypes.FirstOrDefault(P => P.ProductTypeID == pProductTypeID);
        }

        public static int GetProductTypeID(int pProductID)
        {
            SdhProduct lProduct = GetProduct(pProductID);
            // -1 marks an unknown product; IsNonAccommodation passes it straight on to
            // GetProductType.
            return lProduct == null ? -1 : lProduct.ProductTypeID;
        }

        /// <summary>True where the product is not a room (its category is not accommodation).</summary>
        public static bool IsNonAccommodation(int pProductID)
        {
            // An unknown product (type ID -1) or a type not in the list gives null unless a type
            // has that ID, and null counts as not a room; IsAccommodation negates this, so it
            // reports unknown products as not rooms either.
            SdhProductType lType = GetProductType(GetProductTypeID(pProductID));
            return lType == null || !lType.IsAccommodation;
        }

        public static SdlUser GetUserFromUserID(int pUserID)
        {
            // An unknown ID gives a new user with that ID and empty names instead of null; that
            // user is not added to the list.
            return Users.FirstOrDefault(U => U.UserID == pUserID) ?? new SdlUser() { UserID = pUserID, Firstname = "", Lastname = "" };
        }

        public static string UserDisplayName(int pUserID)
        {
            SdlUser lUser = Users.FirstOrDefault(U => U.UserID == pUserID);
            // Trim drops the space where a name part is empty: "Ann" and "" give "Ann"; an unknown
            // user gives "".
            return lUser == null ? "" : (lUser.Firstname + " " + lUser.Lastname).Trim();
        }

        public static string GetUserFirstLastName(int pUserID)
        {
            return UserDisplayName(pUserID);
        }

        /// <summary>True where the user is a superuser or holds the right (SxUserRights).</summary>
        public static bool UserMayExecute(int pUserID, int pRightID)
        {
            SdlUser lUser = Users.FirstOrDefault(U => U.UserID == pUserID);
            // An unknown user may do nothing; a superuser may do everything without any right
            // being checked.
            return lUser != null && (lUser.IsSuperUser || lUser.Rights.Contains(pRightID));
        }

        public static bool UserMayExecute(int pUserID, Enums.POSAuthApps pRight)
        {
            // The enum value is used as the right ID.
            return UserMayExecute(pUserID, (int)pRight);
        }

        public static string GetPaymentTypeDescription(int pPaymentTypeID)
        {
            SdlPaymentType lType = PaymentTypes.FirstOrDefault(P => P.PaymentTypeID == pPaymentTypeID);
            return lType == null ? "" : lType.Description;
        }

        public static int GetPaymentDeviceType(int pPaymentDeviceID)
        {
            SdlPaymentDevices lDevice = PaymentDevices.FirstOrDefault(D => D.PaymentDeviceID == pPaymentDeviceID);
            // 0 stands for an unknown device.
            return lDevice == null ? 0 : lDevice.DeviceType;
        }

        public static string GetExpenseTypeDescription(int pExpenseTypeID)
        {
            SdlExpenseType lType = ExpenseTypes.FirstOrDefault(E => E.ExpenseTypeID == pExpenseTypeID);
            return lType == null ? "" : lType.Description;
        }

        /// <summary>The taxes on an expense type (none where it is not taxable).</summary>
        public static List<TaxInfo> GetExpenseTaxInfos(int pExpenseTypeID)
        {
            SdlExpenseType lType = ExpenseTypes.FirstOrDefault(E => E.ExpenseTypeID == pExpenseTypeID);
            // An unknown expense type is treated like a non-taxable one.
            if (lType == null || !lType.IsTaxable)
            {
                return new List<TaxInfo>();
            }
            // Holds each loaded tax whose ID equals the type's TaxID; empty where none does.
            return SdhTaxes.LoadAll().Where(T => T.mTaxID == lType.TaxID).ToList();
        }

        /// <summary>The tax held in a tax-inclusive amount.</summary>
        public static decimal CalculateTax(decimal pAmount, int pTaxID)
        {
            TaxInfo lTax = SdhTaxes.LoadAll().FirstOrDefault(T => T.mTaxID == pTaxID);
            // A tax with an ID of 0 or less, an inactive tax or a rate of 0% gives no tax.
            if (lTax.mTaxID <= 0 || !lTax.mIsActive || lTax.mPercentage == 0)
            {
                return 0;
            }
            decimal lPercentage = (decimal)lTax.mPercentage;
            // Takes the tax share out of the gross: 115.00 at 15% gives 115 × 15 / 115 = 15.00;
            // 100.00 at 15% gives 1500 / 115 = 13.0434…, rounded to 13.04, with a half cent
            // rounded away from zero.
            return Math.Round(pAmount * lPercentage / (100 + lPercentage), 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// The tax held in a tax-inclusive amount of a product on a date, with the label to print; a room sold for a long
        /// stay (SdVenue.LongStayNights nights or more) is free of tax.
        /// </summary>
        public static decimal CalculateTax(out bool pIsLongStay, decimal pAmount, int pTaxID, int pProductID, DateTime pDate, ref string pTaxLabel, int pQuantity, bool pIsPackage, int pRateNameID = -1)
        {
            int lLongStay = ActiveVenue.LongStayNights;
            // Only a room counts as a long stay, and only where the venue sets LongStayNights
            // above 0: with 28 set, a quantity of 28 or 30 is a long stay and 27 is not.
            pIsLongStay = !IsNonAccommodation(pProductID) && lLongStay > 0 && pQuantity >= lLongStay;
            TaxInfo lTax = SdhTaxes.LoadAll().FirstOrDefault(T => T.mTaxID == pTaxID);
            // A long stay or an unusable tax sets the label to TAX_FREE and returns 0; an active
            // tax at 0% is not caught here, so it keeps its own name as label and gets 0 from the
            // other overload.
            if (pIsLongStay || lTax.mTaxID <= 0 || !lTax.mIsActive)
            {
                pTaxLabel = Enums.TaxLabels.TAX_FREE.ToString();
                return 0;
            }
            pTaxLabel = lTax.mName;
            // The other overload loads the tax again and also checks for a 0% rate.
            return CalculateTax(pAmount, pTaxID);
        }

        /// <summary>Runs a query and returns what it selects (an update returns an empty set).</summary>
        public static DataSet GetDataSet(string pSQL)
        {
            DataSet lSet = new DataSet();
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                lDb.CreateCommand(pSQL, null);
                using (DbDataAdapter lAdapter = lDb.CreateAdapter())
                {
                    // Fill adds one table per result set the command returns (Table, Table1, …); a
                    // command that returns none leaves the set without tables.
                    lAdapter.Fill(lSet);
                }
            }
            return lSet;
        }

        /// <summary>Closes a PayBay socket connection and opens it again.</summary>
        public static void RestartSocketConection(SocketConnection pConnection)
        {
            pConnection.Restart();
        }

        #endregion
    }
}

namespace SdlUtils
{
    public partial class SdlCache
    {
        internal static List<TaxInfo> Taxes
        {
            // Cached under its own key, apart from the SdhTaxes.LoadAll calls that the tax lookups
            // make.
            get { return getItem("Taxes", SdhTaxes.load); }
        }
    }
}
