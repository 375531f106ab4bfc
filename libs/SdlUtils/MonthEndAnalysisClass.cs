using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using SBase;
using SdlUtils.Enums;
using SdlUtils.Structs;

namespace SdlUtils
{
    /// <summary>The month-ends (SdlMonthEnds) and their debtors' balances.</summary>
    public partial class MonthEndAnalysisClass
    {
        #region Month-ends

        /// <summary>A month-end: its date, the debtors' opening and closing balances, and when it was posted to the general ledger ("" where not).</summary>
        public class MonthEndDataTableModel
        {
            public int MonthEndID;
            public DateTime MonthEndDate;
            public decimal OpenBalance;
            public decimal ClosingBalance;
            public string GLDateCreated = "";
        }

        /// <summary>The month-ends numbered pFrom and on, newest first.</summary>
        public static List<MonthEndDataTableModel> loadMonthEnds(int pFrom)
        {
            return SdlData.GetTable("SELECT MonthEndID, MonthEndDate, OpenBalance, ClosingBalance, GLDateCreated FROM SdlMonthEnds WITH (NOLOCK) WHERE MonthEndID >= " + pFrom +
                                    " ORDER BY MonthEndID DESC").Rows.Cast<DataRow>()
                          .Select(R => new MonthEndDataTableModel()
                          {
                              MonthEndID = SdlData.GetInt(R, "MonthEndID"),
                              MonthEndDate = SdlData.GetDate(R, "MonthEndDate"),
                              OpenBalance = SdlData.GetDecimal(R, "OpenBalance"),
                              ClosingBalance = SdlData.GetDecimal(R, "ClosingBalance"),
                              GLDateCreated = SdlData.GetString(R, "GLDateCreated")
                          }).ToList();
        }

        /// <summary>
        /// Makes the month-end of pMonthEndDate's month where pMonthEndID is 0 or less (pMonthEndID is then the new one's): it
        /// opens with the previous month-end's closing balance and takes every transaction effective up to the month's end that
        /// is in no month-end yet (month-end exclusions left out). An existing month-end is kept as it is. False where
        /// pMonthEndID names no month-end.
        /// </summary>
        public static bool doMonthEnd(ref int pMonthEndID, DateTime pMonthEndDate, bool pDetailedRadioButton, MonthEndFilter pMonthEndFilter, bool pAccountSummaryButton, int pActiveUserID)
        {
            try
            {
                if (pMonthEndID > 0)
                {
                    return Utils.CountRows("SdlMonthEnds", "WHERE MonthEndID = " + pMonthEndID) > 0;
                }
                DateTime lEnd = getMonthEndDateTime(pMonthEndDate);
                DataTable lLast = SdlData.GetTable("SELECT TOP 1 ISNULL(ClosingBalance, OpenBalance) AS Balance FROM SdlMonthEnds WITH (NOLOCK) ORDER BY MonthEndDate DESC, MonthEndID DESC");
                decimal lOpening = lLast.Rows.Count == 0 ? 0 : SdlData.GetDecimal(lLast.Rows[0], "Balance");
                pMonthEndID = PosDb.InsertIdentity("INSERT INTO SdlMonthEnds (MonthEndDate, OpenBalance) VALUES (@Date, @Balance)", lDb =>
                {
                    lDb.AddParameter("@Date", DbType.DateTime, lEnd, ParameterDirection.Input);
                    lDb.AddParameter("@Balance", DbType.Decimal, lOpening, ParameterDirection.Input);
                });
                PosDb.Execute("UPDATE SdTransactions SET MonthEndID = " + pMonthEndID + " WHERE MonthEndID IS NULL AND ExcludeMonthEnds = " + DatabaseHandler.SQLBoolean(false) +
                              " AND DateEffective <= " + DatabaseHandler.SQLDate(lEnd));
                SdlActivityLog.AddActivity("User performed Month-end #" + pMonthEndID + " for " + lEnd.ToString("MMMM yyyy", CultureInfo.InvariantCulture) +
                                           (pDetailedRadioButton ? " (detailed report: " + pMonthEndFilter + ")" : pAccountSummaryButton ? " (account summary)" : " (full summary)"),
                                           ActivityCategory.Accounts, pMonthEndID, pActiveUserID);
                return true;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw new Exception("Could not make the month-end", ex);
            }
        }

        /// <summary>Stores the closing balance of a month-end: its opening balance and its transactions (less those reversed in it).</summary>
        public static bool GenerateBalances(int pMonthEndID)
        {
            DataTable lMovement = SdlData.GetTable("SELECT SUM(CASE WHEN MonthEndID = " + pMonthEndID + " THEN Amount ELSE 0 END) - SUM(CASE WHEN Reversed_MonthEndID = " + pMonthEndID +
                                                   " THEN Amount ELSE 0 END) AS Movement FROM SdTransactions WITH (NOLOCK) WHERE ExcludeMonthEnds = " + DatabaseHandler.SQLBoolean(false) +
                                                   " AND (MonthEndID = " + pMonthEndID + " OR Reversed_MonthEndID = " + pMonthEndID + ")");
            return GenerateBalances(pMonthEndID, SdlData.GetDecimal(lMovement.Rows[0], "Movement"), false);
        }

        /// <summary>The last moment of pDate's month.</summary>
        public static DateTime getMonthEndDateTime(DateTime pDate)
        {
            return new DateTime(pDate.Year, pDate.Month, 1).AddMonths(1).AddSeconds(-1);
        }

        /// <summary>The date of the last month-end; DateTime.MinValue where none was made.</summary>
        public static DateTime GetLastMonthEndDate()
        {
            return SdlData.GetDate(SdlData.GetTable("SELECT MAX(MonthEndDate) AS LastDate FROM SdlMonthEnds WITH (NOLOCK)").Rows[0], "LastDate");
        }

        /// <summary>The end of the month due for a month-end: the month after the last month-end, or last month where none was made.</summary>
        public static DateTime getCurrentMonthEndDate()
        {
            DateTime lLast = GetLastMonthEndDate();
            return getMonthEndDateTime(lLast == DateTime.MinValue ? DateTime.Today.AddMonths(-1) : lLast.AddMonths(1));
        }

        /// <summary>
        /// Whether pCompareMonthDate's month may be closed as the dates go: it must have ended, and follow the last month-end
        /// directly. Where preCheck (the checks made before the user chose), a failed check is only told in MessageText and
        /// the Result stays true.
        /// </summary>
        public static ResponseStruct allowMonthEndPreCheckLoadData(DateTime pCompareMonthDate, bool preCheck)
        {
            DateTime lEnd = getMonthEndDateTime(pCompareMonthDate);
            DateTime lLast = GetLastMonthEndDate();
            string lMessage = "";
            if (lEnd > DateTime.Now)
            {
                lMessage = "The month of " + lEnd.ToString("MMMM yyyy", CultureInfo.InvariantCulture) + " has not ended yet.";
            }
            else if (lLast != DateTime.MinValue && lEnd <= lLast)
            {
                lMessage = "The month-end of " + lEnd.ToString("MMMM yyyy", CultureInfo.InvariantCulture) + " has been done.";
            }
            else if (lLast != DateTime.MinValue && lEnd > getMonthEndDateTime(lLast.AddMonths(1)))
            {
                lMessage = "The month-end of " + lLast.AddMonths(1).ToString("MMMM yyyy", CultureInfo.InvariantCulture) + " must be done first.";
            }
            return checkResponse(lMessage, preCheck);
        }

        /// <summary>
        /// Whether pCompareMonthDate's month may be closed as its business goes: no point-of-sale tab opened in it (or before) may
        /// still be open, and every payment or expense of a debtor's account up to its end must be on an invoice. Where preCheck, a
        /// failed check is only told in MessageText and the Result stays true.
        /// </summary>
        public static ResponseStruct allowMonthEndNotPreCheckLoadData(DateTime pCompareMonthDate, bool preCheck)
        {
            DateTime lEnd = getMonthEndDateTime(pCompareMonthDate);
            string lMessage = "";
            string lAccountID;
            if (Utils.CountRows("SdPosTabs", lEnd, "WHERE DateCreated <= @Date AND Closed = " + DatabaseHandler.SQLBoolean(false), "@Date") > 0)
            {
                lMessage = "Point-of-sale tabs of the month are still open.";
            }
            else if (SdlMonthEnds.UnallocatedPaymentsOrExpensesExist(lEnd, out lAccountID))
            {
                lMessage = "The account " + SdlCache.GetAccountName(Convert.ToInt32(lAccountID)) + " has payments or expenses that are on no invoice.";
            }
            return checkResponse(lMessage, preCheck);
        }

        static ResponseStruct checkResponse(string pMessage, bool pPreCheck)
        {
            return new ResponseStruct() { Result = pMessage == "" || pPreCheck, MessageText = pMessage, CaptionText = "Month-end" };
        }

        #endregion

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
