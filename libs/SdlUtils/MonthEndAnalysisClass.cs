using System;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using SBase;

namespace SdlUtils
{
    /// <summary>The month-ends (SdlMonthEnds) and their debtors' balances.</summary>
    public partial class MonthEndAnalysisClass
    {
        /// <summary>
        /// Stores a balance of a month-end: the opening balance where pIsOpenBalance, else pBalance is the month's
        /// movement and the closing balance (opening plus movement) is stored, and carried to the next month-end as its
        /// opening balance.
        /// </summary>
        public static bool GenerateBalances(int pMonthEndID, decimal pBalance, bool pIsOpenBalance)
        {
            try
            {
                using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
                {
                    if (pIsOpenBalance)
                    {
                        lDb.CreateCommand("UPDATE SdlMonthEnds SET OpenBalance = @Balance WHERE MonthEndID = @MonthEndID", null);
                        lDb.AddParameter("@Balance", System.Data.DbType.Decimal, pBalance, System.Data.ParameterDirection.Input);
                        lDb.AddParameter("@MonthEndID", System.Data.DbType.Int32, pMonthEndID, System.Data.ParameterDirection.Input);
                        return lDb.ExecuteNonQuery() > 0;
                    }
                    lDb.CreateCommand("UPDATE SdlMonthEnds SET ClosingBalance = ISNULL(OpenBalance, 0) + @Balance WHERE MonthEndID = @MonthEndID", null);
                    lDb.AddParameter("@Balance", System.Data.DbType.Decimal, pBalance, System.Data.ParameterDirection.Input);
                    lDb.AddParameter("@MonthEndID", System.Data.DbType.Int32, pMonthEndID, System.Data.ParameterDirection.Input);
                    if (lDb.ExecuteNonQuery() == 0)
                    {
                        return false;
                    }
                    lDb.CreateCommand("UPDATE SdlMonthEnds SET OpenBalance = (SELECT M.ClosingBalance FROM SdlMonthEnds M WHERE M.MonthEndID = @MonthEndID) " +
                        "WHERE MonthEndID = (SELECT MIN(N.MonthEndID) FROM SdlMonthEnds N WHERE N.MonthEndID > @MonthEndID)", null);
                    lDb.AddParameter("@MonthEndID", System.Data.DbType.Int32, pMonthEndID, System.Data.ParameterDirection.Input);
                    lDb.ExecuteNonQuery();
                    return true;
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw new Exception("Could not save the month-end balance", ex);
            }
        }
    }
}
