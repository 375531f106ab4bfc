/*
 * Lists the debtor accounts that can be charged at the POS and works out how much credit each one
 * has left. GetAccounts builds one SQL query from the filters and search terms, loads the debtor
 * ageing list, then reads each row into an Account and sets its credit figures from the matching
 * ageing entry. GetAccountCreditLimit hands the limit check to SdlAccount. Both methods are static
 * and share no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using SdlUtils;
using System.Data.Common;

namespace StandalonePOS
{
    public class Accounts
    {
        /// <summary>
        /// pStaffOnly takes precedence: when it is set, pAccTypeFilter is ignored and only
        /// Employee-type accounts are returned.
        /// </summary>
        public static List<Account> GetAccounts(List<string> pSearchVals, int pAccTypeFilter, bool pStaffOnly)
        {
            List<Account> lAccounts = new List<Account>();

            try
            {
                string sql = "SELECT AccountNumber,Name,AccountID,CreditLimit,HasCreditLimit FROM " +
                      SdlUtils.SdlCache.GetSharedTableName("SdAccounts") +
                      " WHERE BlockPos=" + DatabaseHandler.SQLBoolean(false);
                sql += " AND IsDebtor=" + DatabaseHandler.SQLBoolean(true);
                sql += " AND IsActive=" + DatabaseHandler.SQLBoolean(true);
                if (pStaffOnly)
                {
                    sql += " AND AccountTypeID=" + ((int)SdlUtils.Enums.AccountTypes.Employee).ToString();
                }
                else
                {
                    // A filter of -1 means any account type.
                    if (pAccTypeFilter != -1)
                    {
                        sql += " AND AccountTypeID=" + pAccTypeFilter.ToString();
                    }

                    // Internal accounts are excluded only in the non-staff branch, even when
                    // pAccTypeFilter names a type.
                    sql += " AND AccountTypeID <> " + ((int)SdlUtils.Enums.AccountTypes.Internal).ToString();
                }

                if (pSearchVals != null && pSearchVals.Count > 0)
                {
                    sql += " AND (";
                    for (int i = 0; i < pSearchVals.Count; i++)
                    {
                        // A null term becomes an empty string, which matches every row. Single
                        // quotes are doubled so that a term such as O'Neil stays inside the SQL
                        // string literal.
                        string lSearch = (pSearchVals[i] ?? "").Replace("'", "''");
                        // Every term is OR-ed against both columns. For the terms "ab" and "cd"
                        // this gives " AND ( Name LIKE '%ab%' OR AccountNumber LIKE '%ab%' OR Name
                        // LIKE '%cd%' OR AccountNumber LIKE '%cd%')".
                        sql += ((i == 0) ? "" : " OR") + " Name LIKE '%" + lSearch + "%' OR AccountNumber LIKE '%" + lSearch + "%'";
                    }
                    sql += ")";
                }
                sql += " ORDER BY Name";

                // The ageing list is loaded once, before the reader opens, and is searched in
                // memory for each row.
                List<SdlUtils.Structs.DebtorAgeing> lDebtorAgeing = SdlUtils.SdhDebtor.GetDebtorAgeingDebtors();

                using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler(""))
                {
                    lDb.CreateCommand(sql);
                    using (DbDataReader lReader = lDb.ExecuteReader())
                    {
                        while (lReader.Read())
                        {
                            Account lAcc = new Account();
                            lAcc.AccountNumber = lDb.SQLGetString(lReader, 0).Trim();
                            lAcc.Name = lDb.SQLGetString(lReader, 1);
                            lAcc.AccountID = lDb.SQLGetId(lReader, 2);
                            lAcc.CreditLimit = lDb.SQLGetDecimal(lReader, 3);
                            lAcc.HasCreditLimit = lDb.SQLGetBoolean(lReader, 4);

                            if (lAcc.HasCreditLimit && lDebtorAgeing != null && lDebtorAgeing.Count > 0)
                            {
                                SdlUtils.Structs.DebtorAgeing lDebtorPayment = lDebtorAgeing.FirstOrDefault(D => D.accountID == lAcc.AccountID);
                                // An unmatched lookup gives the default value, whose accountID is
                                // not above zero, so BalanceAvail stays at its initial value.
                                if (lDebtorPayment.accountID > 0)
                                {
                                    lAcc.BalanceAvail = lDebtorPayment.balance;
                                }
                            }

                            if (lAcc.HasCreditLimit)
                            {
                                // For example, a limit of 5000 and a balance of 1200 give
                                // TotalAvail 3800.
                                lAcc.TotalAvail = lAcc.CreditLimit - lAcc.BalanceAvail;
                            }
                            else
                            {
                                // Accounts without a credit limit always report zero for all three
                                // credit figures.
                                lAcc.CreditLimit = 0;
                                lAcc.BalanceAvail = 0;
                                lAcc.TotalAvail = 0;
                            }

                            lAccounts.Add(lAcc);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load Employee Accounts", ex);
            }

            return lAccounts;
        }

        /// <summary>
        /// Returns true only when the ID is positive and SdlAccount.CreditLimitExceeded returns
        /// true for pTotal. For an ID of zero or below it returns false without making the call.
        /// </summary>
        public static bool GetAccountCreditLimit(int pAccountID, decimal pTotal = 0)
        {
            return pAccountID > 0 && SdlAccount.CreditLimitExceeded(pAccountID, pTotal);
        }
    }
}
