using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SdlUtils.Structs;

namespace SdlUtils.Structs
{
    /// <summary>A debtor's balance on a ledger.</summary>
    public class AccountingReconItem
    {
        public string Debtor = "";
        public decimal Balance;
        /// <summary>
        /// Left at 0 for a guest's item.
        /// </summary>
        public int AccountID;
        /// <summary>
        /// Left at 0 for an account's item.
        /// </summary>
        public int ReservationID;
    }

    /// <summary>A ledger's balances at a day-end: accounts, guests, and the casual sales (neither account nor guest).</summary>
    public class AccountingReconStruct
    {
        public List<AccountingReconItem> Accounts = new List<AccountingReconItem>();
        public List<AccountingReconItem> Guests = new List<AccountingReconItem>();
        /// <summary>
        /// Only the debtors ledger sets it (the casual sales). The other ledgers leave it at 0.
        /// </summary>
        public decimal ClosingBalance;
        public DateTime ReconDate;
    }

    /// <summary>A debtor's transactions by kind.</summary>
    public class DebtorTransactionsItem
    {
        public string Name = "";
        public int ReservationID;
        /// <summary>
        /// Each line falls in exactly one of these four, so together they make the debtor's
        /// balance.
        /// </summary>
        public decimal Charges;
        public decimal Expenses;
        public decimal Refunds;
        public decimal Payments;
    }
}

namespace SdlUtils.SdhDebtors
{
    /// <summary>
    /// The ledgers at a day-end (SdSalesRecon): the transactions the day-ends up to it took in; -2 for all so far. Where
    /// pIsDayEnd is false, pReconID is a month-end (SdlMonthEnds) and the month-ends up to it count.
    /// </summary>
    public static class Ledgers
    {
        /// <summary>The day-end's date (now for -2) and its transactions, each with its guest's arrival and departure.</summary>
        public static DataTable Transactions(int pReconID, out DateTime pReconDate, bool pIsDayEnd = true)
        {
            // Now stays for -2, and also where the day-end or month-end is not found.
            pReconDate = DateTime.Now;
            string lWhere = "T.Cancel_TransactionID IS NULL";
            if (pReconID != -2)
            {
                string lColumn = pIsDayEnd ? "SalesReconID" : "MonthEndID";
                DataTable lRecon = SdlData.GetTable(pIsDayEnd ? "SELECT SalesReconDate AS ReconDate FROM SdSalesRecon WITH (NOLOCK) WHERE SalesReconID = " + pReconID
                                                              : "SELECT MonthEndDate AS ReconDate FROM SdlMonthEnds WITH (NOLOCK) WHERE MonthEndID = " + pReconID);
                pReconDate = lRecon.Rows.Count == 0 ? pReconDate : SdlData.GetDate(lRecon.Rows[0], "ReconDate");
                // Takes in the lines of every day-end (or month-end) whose ID is up to pReconID.
                // Lines that none has taken in (NULL) are left out.
                lWhere += " AND T." + lColumn + " IS NOT NULL AND T." + lColumn + " <= " + pReconID;
            }
            // A left join, so lines without a reservation still come, with a NULL arrival and
            // departure.
            return SdlData.GetTable("SELECT T.TransactionID, T.AccountID, T.ReservationID, T.Amount, T.DateEffective, T.ProductID, T.LevyID, T.ExpenseTypeID, T.PaymentTypeID, " +
                                    "R.DateArrival, R.DateDepart FROM SdTransactions T WITH (NOLOCK) " +
                                    "LEFT OUTER JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID = T.ReservationID WHERE " + lWhere + " ORDER BY T.DateEffective, T.TransactionID");
        }

        /// <summary>The ledger of the rows: per account and per guest (a reservation without an account), named.</summary>
        public static AccountingReconStruct Balances(IEnumerable<DataRow> pAccountRows, IEnumerable<DataRow> pGuestRows, DateTime pReconDate)
        {
            AccountingReconStruct lLedger = new AccountingReconStruct() { ReconDate = pReconDate };
            // Accounts are ordered by name, and guests by reservation ID.
            foreach (IGrouping<int, DataRow> lAccount in pAccountRows.GroupBy(R => SdlData.GetInt(R, "AccountID")).OrderBy(G => SdlCache.GetAccountName(G.Key)))
            {
                lLedger.Accounts.Add(new AccountingReconItem() { Debtor = SdlCache.GetAccountName(lAccount.Key), AccountID = lAccount.Key, Balance = lAccount.Sum(R => SdlData.GetDecimal(R, "Amount")) });
            }
            foreach (IGrouping<int, DataRow> lGuest in pGuestRows.GroupBy(R => SdlData.GetInt(R, "ReservationID")).OrderBy(G => G.Key))
            {
                // The ID is added so guests of the same name stay apart, e.g. "name (1042)".
                lLedger.Guests.Add(new AccountingReconItem() { Debtor = SdhReservation.GetGuestName(lGuest.Key) + " (" + lGuest.Key + ")", ReservationID = lGuest.Key, Balance = lGuest.Sum(R => SdlData.GetDecimal(R, "Amount")) });
            }
            return lLedger;
        }

        /// <summary>True where the row is a payment on a stay that begins after the date (a deposit held).</summary>
        public static bool Deposit(DataRow pRow, DateTime pDate)
        {
            // Arrival strictly after the date. A payment on a stay that arrives on the date itself
            // is not a deposit.
            return SdlData.GetInt(pRow, "PaymentTypeID") > 0 && SdlData.GetInt(pRow, "ReservationID") > 0 && SdlData.GetDate(pRow, "DateArrival") > pDate;
        }

        /// <summary>True where the row's guest is still to leave on the date (in house or arriving).</summary>
        public static bool InHouse(DataRow pRow, DateTime pDate)
        {
            // A row without a reservation is never in house.
            return SdlData.GetInt(pRow, "ReservationID") > 0 && SdlData.GetDate(pRow, "DateDepart") > pDate;
        }
    }

    /// <summary>The debtors ledger at a day-end: accounts and departed guests, and the casual sales.</summary>
    public static class DebtorsClosingBalance
    {
        public static AccountingReconStruct GetReportData(int pReconID, bool pIsDayEnd = true)
        {
            DateTime lDate;
            List<DataRow> lRows = Ledgers.Transactions(pReconID, out lDate, pIsDayEnd).Rows.Cast<DataRow>().ToList();
            // Account lines go here only where their reservation's guest has left (or there is no
            // reservation). Those on stays still in house go to the guest ledger.
            AccountingReconStruct lLedger = Ledgers.Balances(lRows.Where(R => SdlData.GetInt(R, "AccountID") > 0 && !Ledgers.InHouse(R, lDate)),
                lRows.Where(R => SdlData.GetInt(R, "AccountID") <= 0 && SdlData.GetInt(R, "ReservationID") > 0 && !Ledgers.InHouse(R, lDate)), lDate);
            // Casual sales, on neither an account nor a reservation, are not listed one by one and
            // only add to ClosingBalance.
            lLedger.ClosingBalance = lRows.Where(R => SdlData.GetInt(R, "AccountID") <= 0 && SdlData.GetInt(R, "ReservationID") <= 0).Sum(R => SdlData.GetDecimal(R, "Amount"));
            return lLedger;
        }
    }

    /// <summary>The guest ledger at a day-end: guests still in house (or to arrive), and the accounts billed on their stays.</summary>
    public static class InHouseClosingBalance
    {
        public static AccountingReconStruct GetReportData(int pReconID, bool pIsDayEnd = true)
        {
            DateTime lDate;
            // InHouse needs a reservation, so casual sales never reach this ledger.
            List<DataRow> lRows = Ledgers.Transactions(pReconID, out lDate, pIsDayEnd).Rows.Cast<DataRow>().Where(R => Ledgers.InHouse(R, lDate)).ToList();
            return Ledgers.Balances(lRows.Where(R => SdlData.GetInt(R, "AccountID") > 0), lRows.Where(R => SdlData.GetInt(R, "AccountID") <= 0), lDate);
        }
    }

    /// <summary>The deposit ledger at a day-end: the payments held on stays that begin after it, per guest (or the account that paid).</summary>
    public static class DepositsClosingBalance
    {
        public static AccountingReconStruct GetReportData(int pReconID, bool pIsDayEnd = true)
        {
            DateTime lDate;
            // Deposits an account paid are listed under Accounts, and the rest under Guests.
            List<DataRow> lRows = Ledgers.Transactions(pReconID, out lDate, pIsDayEnd).Rows.Cast<DataRow>().Where(R => Ledgers.Deposit(R, lDate)).ToList();
            return Ledgers.Balances(lRows.Where(R => SdlData.GetInt(R, "AccountID") > 0), lRows.Where(R => SdlData.GetInt(R, "AccountID") <= 0), lDate);
        }
    }

    /// <summary>Each debtor's charges, expenses, refunds and payments up to a moment: accounts and departed guests.</summary>
    public static class DebtorsBasedOnTransactions
    {
        public static List<DebtorTransactionsItem> GetReportData(DateTime pUpTo)
        {
            string lUpTo = DatabaseHandlers.DatabaseHandler.SQLDate(pUpTo);
            // IsRefund is NULL for a line with no expense type. Account lines count whatever the
            // stay. Guests' lines count only once the departure is up to pUpTo.
            DataTable lTable = SdlData.GetTable("SELECT T.AccountID, T.ReservationID, T.Amount, T.ProductID, T.LevyID, T.PaymentTypeID, T.ExpenseTypeID, " +
                "(SELECT E.ShowRefund FROM SdlExpenseTypes E WITH (NOLOCK) WHERE E.ExpenseTypeID = T.ExpenseTypeID) AS IsRefund " +
                "FROM SdTransactions T WITH (NOLOCK) LEFT OUTER JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID = T.ReservationID " +
                "WHERE T.Cancel_TransactionID IS NULL AND T.DateEffective <= " + lUpTo + " AND (T.AccountID IS NOT NULL OR (T.ReservationID IS NOT NULL AND R.DateDepart <= " + lUpTo + "))");
            List<DebtorTransactionsItem> lItems = new List<DebtorTransactionsItem>();
            // The A/R prefix keeps account and reservation IDs apart: account 12 is "A12" and
            // reservation 12 is "R12". A line on an account is grouped under it even where it has
            // a reservation.
            foreach (IGrouping<string, DataRow> lDebtor in lTable.Rows.Cast<DataRow>().GroupBy(R => SdlData.GetInt(R, "AccountID") > 0 ? "A" + SdlData.GetInt(R, "AccountID") : "R" + SdlData.GetInt(R, "ReservationID")))
            {
                // The ID is read back from the key after its one-letter prefix.
                int lID = Convert.ToInt32(lDebtor.Key.Substring(1));
                DebtorTransactionsItem lItem = lDebtor.Key[0] == 'A' ? new DebtorTransactionsItem() { Name = SdlCache.GetAccountName(lID) }
                                                                     : new DebtorTransactionsItem() { Name = SdhReservation.GetGuestName(lID), ReservationID = lID };
                foreach (DataRow lRow in lDebtor)
                {
                    decimal lAmount = SdlData.GetDecimal(lRow, "Amount");
                    // The order sets the kind. A payment type wins, a refund is an expense type
                    // that ShowRefund marks, other expenses follow, and everything else (products,
                    // levies) is a charge.
                    if (SdlData.GetInt(lRow, "PaymentTypeID") > 0) lItem.Payments += lAmount;
                    else if (SdlData.GetInt(lRow, "ExpenseTypeID") > 0 && SdlData.GetBool(lRow, "IsRefund")) lItem.Refunds += lAmount;
                    else if (SdlData.GetInt(lRow, "ExpenseTypeID") > 0) lItem.Expenses += lAmount;
                    else lItem.Charges += lAmount;
                }
                lItems.Add(lItem);
            }
            return lItems.OrderBy(I => I.Name).ToList();
        }
    }
}
