/*
 * Holds a company account's details and writes them to the accounts table that
 * SdlCache.GetSharedTableName gives for "SdAccounts". Save updates the row where the account has
 * an ID above 0 and inserts it otherwise, and a new row's identity becomes the account's ID. The
 * ID columns and Taxed are written into the SQL text, while every text field is bound through
 * addParameters, so both statements depend on the same parameter names. Two static checks count
 * rows of the same table: one for a name already used by another account, one for the red flag.
 */
using System;
using System.Collections.Generic;
using System.Data;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using SBase;

namespace SdlUtils
{
    /// <summary>The details of a company account and its saving (the account import).</summary>
    public partial class SdlAccount
    {
        #region Fields

        /// <summary>
        /// ID fields start at -1 and text fields at "". addParameters sends any text field set to
        /// null as "", so the text columns get empty strings rather than null.
        /// </summary>
        public int countryID = -1;
        public string AccountNumber = "";
        public string VATRegNumber = "";
        public bool Taxed;
        public string telNo = "";
        public string faxNo = "";
        public string emailAddress = "";
        public int AddressPostalCntryID = -1;
        public string AddressPostalProv = "";
        public string AddressPostalCity = "";
        public string AddressPostalAddress = "";
        public string AddressPostalCode = "";
        public int AddressWorkCntryID = -1;
        public string AddressWorkProv = "";
        public string AddressWorkCity = "";
        public string AddressWorkAddress = "";
        public string AddressWorkCode = "";
        public bool IsActive;
        public List<SdlContact> Contacts = new List<SdlContact>();

        #endregion

        #region Saving

        /// <summary>Stores the account (a new one gets its ID); pResult holds the account ID.</summary>
        public bool Save(int pUserID, out object pResult)
        {
            // pResult is set before anything runs, so a failed save or an exception still hands
            // back the ID the account had; for an update this is already the final value.
            pResult = accountID;
            try
            {
                string lTable = SdlCache.GetSharedTableName("SdAccounts");
                string lIDs = "AccountTypeID = " + SdlBase.SdlDB.SQLSetIdStr(accountTypeID) + ", CountryID = " + SdlBase.SdlDB.SQLSetIdStr(countryID) +
                              ", AddressPostalCntryID = " + SdlBase.SdlDB.SQLSetIdStr(AddressPostalCntryID) + ", AddressWorkCntryID = " + SdlBase.SdlDB.SQLSetIdStr(AddressWorkCntryID) +
                              ", Taxed = " + DatabaseHandler.SQLBoolean(Taxed) + ", UserID = " + SdlBase.SdlDB.SQLSetIdStr(pUserID);
                // An ID above 0 is taken to mean the row exists and is updated in place; 0 or less
                // means a new account that is inserted.
                if (accountID > 0)
                {
                    using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
                    {
                        // The ID columns and Taxed come from lIDs inside the SQL text, and the
                        // text columns are placeholders; the command must be created before
                        // addParameters binds values to it.
                        lDb.CreateCommand("UPDATE " + lTable + " SET " + lIDs + ", Name = @Name, AccountNumber = @AccountNumber, VATRegNumber = @VATRegNumber, TelNo = @TelNo, FaxNo = @FaxNo, " +
                                          "EmailAddress = @EmailAddress, AddressPostalProv = @AddressPostalProv, AddressPostalCity = @AddressPostalCity, AddressPostalAddress = @AddressPostalAddress, " +
                                          "AddressPostalCode = @AddressPostalCode, AddressWorkProv = @AddressWorkProv, AddressWorkCity = @AddressWorkCity, AddressWorkAddress = @AddressWorkAddress, " +
                                          "AddressWorkCode = @AddressWorkCode WHERE AccountID = " + accountID, null);
                        addParameters(lDb);
                        // Success needs exactly one row changed, so an ID that matches no row
                        // gives false.
                        return lDb.ExecuteNonQuery() == 1;
                    }
                }
                // InsertIdentity is handed addParameters to bind the same named values the update
                // uses. A new account is stored with IsActive 1 and IsDebtor 1, and the returned
                // identity becomes accountID.
                accountID = PosDb.InsertIdentity("INSERT INTO " + lTable + " (AccountTypeID, CountryID, AddressPostalCntryID, AddressWorkCntryID, Taxed, UserID, Name, AccountNumber, VATRegNumber, " +
                                                 "TelNo, FaxNo, EmailAddress, AddressPostalProv, AddressPostalCity, AddressPostalAddress, AddressPostalCode, AddressWorkProv, AddressWorkCity, " +
                                                 "AddressWorkAddress, AddressWorkCode, IsActive, IsDebtor) VALUES (" + SdlBase.SdlDB.SQLSetIdStr(accountTypeID) + ", " + SdlBase.SdlDB.SQLSetIdStr(countryID) + ", " +
                                                 SdlBase.SdlDB.SQLSetIdStr(AddressPostalCntryID) + ", " + SdlBase.SdlDB.SQLSetIdStr(AddressWorkCntryID) + ", " + DatabaseHandler.SQLBoolean(Taxed) + ", " +
                                                 SdlBase.SdlDB.SQLSetIdStr(pUserID) + ", @Name, @AccountNumber, @VATRegNumber, @TelNo, @FaxNo, @EmailAddress, @AddressPostalProv, @AddressPostalCity, " +
                                                 "@AddressPostalAddress, @AddressPostalCode, @AddressWorkProv, @AddressWorkCity, @AddressWorkAddress, @AddressWorkCode, 1, 1)", addParameters);
                pResult = accountID;
                // An insert that returns no ID above 0 counts as failed, and that same value is
                // what pResult carries.
                return accountID > 0;
            }
            catch (Exception ex)
            {
                // A failure in either statement is logged and reported only through the false
                // result; it is not rethrown.
                Utils.WriteLog(ex, Utils.LogType.Error);
                return false;
            }
        }

        /// <summary>
        /// Binds the fourteen text parameters that both Save statements name; each @ name here must
        /// match a placeholder there.
        /// </summary>
        private void addParameters(IDatabase pDb)
        {
            pDb.AddParameter("@Name", DbType.String, name ?? "", ParameterDirection.Input);
            pDb.AddParameter("@AccountNumber", DbType.String, AccountNumber ?? "", ParameterDirection.Input);
            pDb.AddParameter("@VATRegNumber", DbType.String, VATRegNumber ?? "", ParameterDirection.Input);
            pDb.AddParameter("@TelNo", DbType.String, telNo ?? "", ParameterDirection.Input);
            pDb.AddParameter("@FaxNo", DbType.String, faxNo ?? "", ParameterDirection.Input);
            pDb.AddParameter("@EmailAddress", DbType.String, emailAddress ?? "", ParameterDirection.Input);
            pDb.AddParameter("@AddressPostalProv", DbType.String, AddressPostalProv ?? "", ParameterDirection.Input);
            pDb.AddParameter("@AddressPostalCity", DbType.String, AddressPostalCity ?? "", ParameterDirection.Input);
            pDb.AddParameter("@AddressPostalAddress", DbType.String, AddressPostalAddress ?? "", ParameterDirection.Input);
            pDb.AddParameter("@AddressPostalCode", DbType.String, AddressPostalCode ?? "", ParameterDirection.Input);
            pDb.AddParameter("@AddressWorkProv", DbType.String, AddressWorkProv ?? "", ParameterDirection.Input);
            pDb.AddParameter("@AddressWorkCity", DbType.String, AddressWorkCity ?? "", ParameterDirection.Input);
            pDb.AddParameter("@AddressWorkAddress", DbType.String, AddressWorkAddress ?? "", ParameterDirection.Input);
            pDb.AddParameter("@AddressWorkCode", DbType.String, AddressWorkCode ?? "", ParameterDirection.Input);
        }

        #endregion

        #region Checks

        /// <summary>True where another account than pAccountID already has the name (spaces and case aside).</summary>
        public static bool CheckIfAccountNameExist(string pAccountName, int pAccountID)
        {
            // Both sides are trimmed and upper-cased before they are compared, so " acme " and
            // "Acme" match. The AccountID condition leaves out the given account, so passing an
            // account's own ID while editing it does not flag its unchanged name.
            return Utils.CountRows(SdlCache.GetSharedTableName("SdAccounts"), "WHERE UPPER(LTRIM(RTRIM(Name))) = " + Utils.SQLString((pAccountName ?? "").Trim().ToUpperInvariant(), false) +
                                   " AND AccountID <> " + pAccountID) > 0;
        }

        /// <summary>True where the account is flagged red (SdAccounts.RedFlag): the front desk warns before it is billed.</summary>
        public static bool IsRedFlag(int pAccountID)
        {
            // True only when the row with this ID has RedFlag 1; an ID that matches no row gives
            // false.
            return Utils.CountRows(SdlCache.GetSharedTableName("SdAccounts"), "WHERE RedFlag = 1 AND AccountID = " + pAccountID) > 0;
        }

        #endregion
    }
}
