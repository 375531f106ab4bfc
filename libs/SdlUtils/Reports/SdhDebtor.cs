/*
 * Builds debtor reports from SdTransactions and SdReservations: the lines of web reservations
 * billed to an account, web reservations by status with their accommodation value and what stands
 * on the account, an account's deposits, card payments by verification state, and an ageing of
 * what accounts and guests owe. Each report runs one SQL query that skips cancelled lines (those
 * with Cancel_TransactionID set) and maps the rows to report structs. Guest and account names are
 * looked up row by row through SdhReservation and SdlCache. The ageing groups lines by account or
 * by reservation and passes each group to age, which sums the amounts into brackets by their days
 * before pDate.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SBase;
using SdlUtils.Structs;

namespace SdlUtils
{
    public partial class SdhDebtor
    {
        #region Web reservations

        /// <summary>
        /// The lines that stand of the web reservations (a channel's WebResNumber) that an account pays (Agent_AccountID), by
        /// reservation; with pNotFixedOnly those not put on that account yet.
        /// </summary>
        public static List<AllResersTransactionsStruct> GetAllWebReservationTransactions(bool pNotFixedOnly)
        {
            // Rows are ordered by reservation, then effective date, then transaction ID, so a
            // reservation's lines stay together. Names are looked up once per row, so a
            // reservation with five lines costs five guest-name lookups. With pNotFixedOnly, a
            // line counts where it has no account or an account other than Agent_AccountID. The IS
            // NULL test is needed because in SQL a NULL AccountID never satisfies <>.
            return SdlData.GetTable("SELECT R.ReservationID, R.WebResNumber, R.Agent_AccountID, T.TransactionID, T.AccountID, T.Amount, T.DateEffective, T.ProductID, T.LevyID, T.PaymentTypeID, T.ExpenseTypeID " +
                                    "FROM SdReservations R WITH (NOLOCK) INNER JOIN SdTransactions T WITH (NOLOCK) ON T.ReservationID = R.ReservationID WHERE ISNULL(R.WebResNumber, '') <> '' " +
                                    "AND R.Agent_AccountID IS NOT NULL AND T.Cancel_TransactionID IS NULL" + (pNotFixedOnly ? " AND (T.AccountID IS NULL OR T.AccountID <> R.Agent_AccountID)" : "") +
                                    " ORDER BY R.ReservationID, T.DateEffective, T.TransactionID").Rows.Cast<DataRow>()
                          .Select(R => new AllResersTransactionsStruct()
                          {
                              ReservationID = SdlData.GetInt(R, "ReservationID"), WebResNumber = SdlData.GetString(R, "WebResNumber"), GuestName = SdhReservation.GetGuestName(SdlData.GetInt(R, "ReservationID")),
                              AccountID = SdlData.GetInt(R, "Agent_AccountID"), AccountName = SdlCache.GetAccountName(SdlData.GetInt(R, "Agent_AccountID")), TransactionID = SdlData.GetInt(R, "TransactionID"),
                              TransactionAccountID = SdlData.Column(R, "AccountID") == DBNull.Value ? -1 : SdlData.GetInt(R, "AccountID"), Description = SdlData.ItemName(R),
                              Amount = SdlData.GetDecimal(R, "Amount"), DateEffective = SdlData.GetDate(R, "DateEffective")
                          }).ToList();
        }

        /// <summary>
        /// The web reservations arriving from pStartDate to pEndDate that an account pays (pAccountID, any where 0 or less), of
        /// Booking.com unless pAllChannels, of a status (any where 0 or less); with pVerifyZeroValueAccom only those whose
        /// accommodation comes to nothing. Each with its accommodation value and what stands on the account.
        /// </summary>
        public static List<DebtorReservationsByStatus> GetWebResDebtorsByResStatus(bool pAllChannels, bool pVerifyZeroValueAccom, int pReservationStatusID, int pAccountID, DateTime pStartDate, DateTime pEndDate)
        {
            // This is the shared start of two correlated subqueries. Each caller appends its own
            // condition after the trailing AND, so both sums cover the standing lines of the same
            // reservation in the outer row.
            string lLines = "SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) WHERE T.ReservationID = R.ReservationID AND T.Cancel_TransactionID IS NULL AND ";
            // Arrivals are filtered as a half-open range: pEndDate plus one day is the exclusive
            // upper bound, so an arrival at any time on pEndDate still counts. The
            // zero-accommodation test runs in memory after the query, so every matching
            // reservation is read first and then dropped.
            return SdlData.GetTable("SELECT R.ReservationID, R.WebResNumber, R.Agent_AccountID, R.ReservationStatusID, R.DateArrival, R.DateDepart, (" + lLines +
                                    "T.ProductID IN (SELECT P.ProductID FROM SdlProducts P INNER JOIN SdlProductTypes PT ON PT.ProductTypeID = P.ProductTypeID WHERE PT.IsAccommodation = 1)) AS Accommodation, (" +
                                    lLines + "T.AccountID = R.Agent_AccountID) AS OnAccount FROM SdReservations R WITH (NOLOCK) WHERE ISNULL(R.WebResNumber, '') <> '' AND R.Agent_AccountID IS NOT NULL" +
                                    (pAllChannels ? "" : " AND R.ChannelID = " + (int)Enums.ChannelID.BookingCom) + (pReservationStatusID > 0 ? " AND R.ReservationStatusID = " + pReservationStatusID : "") +
                                    (pAccountID > 0 ? " AND R.Agent_AccountID = " + pAccountID : "") + " AND R.DateArrival >= '" + pStartDate.Date.ToString("yyyy-MM-dd") + "' AND R.DateArrival < '" +
                                    pEndDate.Date.AddDays(1).ToString("yyyy-MM-dd") + "' ORDER BY R.DateArrival, R.ReservationID").Rows.Cast<DataRow>()
                          .Where(R => !pVerifyZeroValueAccom || SdlCache.IsZero(SdlData.GetDecimal(R, "Accommodation")))
                          .Select(R => new DebtorReservationsByStatus()
                          {
                              ReservationID = SdlData.GetInt(R, "ReservationID"), WebResNumber = SdlData.GetString(R, "WebResNumber"), GuestName = SdhReservation.GetGuestName(SdlData.GetInt(R, "ReservationID")),
                              AccountID = SdlData.GetInt(R, "Agent_AccountID"), AccountName = SdlCache.GetAccountName(SdlData.GetInt(R, "Agent_AccountID")),
                              ReservationStatus = SdhReservation.StatusName(SdlData.GetInt(R, "ReservationStatusID")),
                              DateArrival = SdlData.GetDate(R, "DateArrival"), DateDepart = SdlData.GetDate(R, "DateDepart"), AccommodationValue = SdlData.GetDecimal(R, "Accommodation"),
                              OnAccount = SdlData.GetDecimal(R, "OnAccount")
                          }).ToList();
        }

        #endregion

        #region Deposits and payments

        /// <summary>The deposits of the account that LoadDepositTransactions read.</summary>
        public List<ResTrans> DepositTrans;

        /// <summary>
        /// Reads the deposits of an account into DepositTrans: the payments (not payouts), not cancelled, on the reservations billed to it (or
        /// made on it) that came in before the reservation's arrival.
        /// </summary>
        public void LoadDepositTransactions(int pAccountID)
        {
            // A deposit is a payment of any type but Payout, either on a reservation whose
            // Other_AccountID is the account or on a line posted to the account. Its effective
            // date must fall strictly before DateArrival, so a payment taken at or after arrival
            // is not a deposit. Columns are read by position, so the SELECT order must match
            // indexes 0 to 5.
            DepositTrans = PosDb.Rows("SELECT T.TransactionID, T.ReservationID, T.DateEffective, R.DateArrival, T.Amount, T.Comments FROM SdTransactions T WITH (NOLOCK) " +
                                      "INNER JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID = T.ReservationID WHERE T.PaymentTypeID IS NOT NULL AND T.PaymentTypeID <> " + (int)Enums.PaymentTypes.Payout + " AND T.Cancel_TransactionID IS NULL " +
                                      "AND (R.Other_AccountID = " + pAccountID + " OR T.AccountID = " + pAccountID + ") AND T.DateEffective < R.DateArrival ORDER BY T.DateEffective, T.TransactionID",
                (D, R) => new ResTrans()
                {
                    TransactionID = D.SQLGetId(R, 0), ReservationID = D.SQLGetId(R, 1), DateEffective = D.SQLGetDateTime(R, 2), DateArrival = D.SQLGetDateTime(R, 3),
                    Amount = D.SQLGetDecimal(R, 4), Description = D.SQLGetString(R, 5)
                });
            // Guest names are filled in after the query, with one lookup per deposit.
            DepositTrans.ForEach(T => T.GuestName = SdhReservation.GetGuestName(T.ReservationID));
        }

        /// <summary>
        /// The card payments (with a card reference, not cancelled) made in the period of pTransVerify (of its payment type where
        /// set) that are verified (SdTransactions.PaymentVerified) as pVerified says.
        /// </summary>
        public static List<VerifyTransactionsStruct> GetWebVerificationTransactions(bool pVerified, TransactionsVerifyStruct pTransVerify)
        {
            // A date bound applies only when it is above DateTime.MinValue. DateTo becomes the
            // start of the next day as an exclusive bound, so its whole day counts. A NULL
            // ReservationID comes back as 0, and the Select then leaves GuestName empty instead of
            // looking one up. Columns are read by position.
            return PosDb.Rows("SELECT T.TransactionID, ISNULL(T.ReservationID, 0), T.Amount, T.DateCreated, T.CreditCardReference, ISNULL(P.Description, ''), T.PaymentVerified " +
                              "FROM SdTransactions T WITH (NOLOCK) LEFT JOIN SdlPaymentTypes P WITH (NOLOCK) ON P.PaymentTypeID = T.PaymentTypeID WHERE T.PaymentTypeID IS NOT NULL " +
                              "AND T.Cancel_TransactionID IS NULL AND ISNULL(T.CreditCardReference, '') <> '' AND T.PaymentVerified = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(pVerified) +
                              (pTransVerify.PaymentTypeID > 0 ? " AND T.PaymentTypeID = " + pTransVerify.PaymentTypeID : "") +
                              (pTransVerify.DateFrom > DateTime.MinValue ? " AND T.DateCreated >= " + Utils.SQLString(pTransVerify.DateFrom.ToString("yyyy-MM-dd"), false) : "") +
                              (pTransVerify.DateTo > DateTime.MinValue ? " AND T.DateCreated < " + Utils.SQLString(pTransVerify.DateTo.Date.AddDays(1).ToString("yyyy-MM-dd"), false) : "") +
                              " ORDER BY T.DateCreated, T.TransactionID",
                (D, R) => new VerifyTransactionsStruct()
                {
                    TransactionID = D.SQLGetId(R, 0), ReservationID = D.SQLGetId(R, 1), Amount = D.SQLGetDecimal(R, 2), DateCreated = D.SQLGetDateTime(R, 3), CreditCardReference = D.SQLGetString(R, 4),
                    PaymentType = D.SQLGetString(R, 5), IsVerified = D.SQLGetBoolean(R, 6)
                }).Select(V => { V.GuestName = V.ReservationID > 0 ? SdhReservation.GetGuestName(V.ReservationID) : ""; return V; }).ToList();
        }

        #endregion

        #region Ageing

        /// <summary>
        /// What each debtor owes on pDate, aged by the transactions' effective dates: current (under 30 days, of which
        /// days7 is 7 days or less), 30, 60, 90 and 120 days or more. Debtors are the accounts (pAccounts) and the guests
        /// of reservations without an account (pGuests); pCreditsOnly keeps those in credit, pExcludeZero drops nil
        /// balances, pGroupByDateCreated ages by capture date instead of effective date.
        /// </summary>
        public static List<DebtorAgeing> GetDebtorAgeingAnalysis(bool pAccounts, DateTime pDate, bool pGuests, bool pCreditsOnly, bool pExcludeZero, bool pGroupByDateCreated)
        {
            try
            {
                // One column choice serves both for ageing and for the cut-off below, so the two
                // always agree.
                string lDateColumn = pGroupByDateCreated ? "DateCreated" : "DateEffective";
                // The cut-off is the last second of pDate, whatever time pDate carries. A pDate at
                // 09:00 still takes lines captured at 23:00 that day.
                string lAsAt = DatabaseHandlers.DatabaseHandler.SQLDate(pDate.Date.AddDays(1).AddSeconds(-1));
                List<DebtorAgeing> lDebtors = new List<DebtorAgeing>();
                if (pAccounts)
                {
                    // One query reads every standing account line up to the cut-off. Grouping
                    // happens in memory.
                    DataTable lTable = SdlData.GetTable("SELECT T.AccountID, T.Amount, T." + lDateColumn + " AS AgeDate FROM SdTransactions T WITH (NOLOCK) " +
                        "WHERE T.AccountID IS NOT NULL AND T.Cancel_TransactionID IS NULL AND T." + lDateColumn + " <= " + lAsAt);
                    foreach (IGrouping<int, DataRow> lAccount in lTable.Rows.Cast<DataRow>().GroupBy(R => SdlData.GetInt(R, "AccountID")))
                    {
                        // The account row is read once per group for its name and comments. An
                        // account with no row keeps an empty name and empty comments but still
                        // appears.
                        DataTable lName = SdlData.GetTable("SELECT * FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE AccountID = " + lAccount.Key);
                        DebtorAgeing lDebtor = age(lAccount, pDate);
                        lDebtor.accountID = lAccount.Key;
                        lDebtor.debtorName = lName.Rows.Count == 0 ? "" : SdlData.GetString(lName.Rows[0], "Name");
                        lDebtor.comments = lName.Rows.Count == 0 ? "" : SdlData.GetString(lName.Rows[0], "Comments");
                        lDebtors.Add(lDebtor);
                    }
                }
                if (pGuests)
                {
                    // Guests take only lines with no account, and accounts take only lines with
                    // one. A line is therefore never aged twice. Each reservation is its own
                    // debtor, so a guest with two reservations appears twice.
                    DataTable lTable = SdlData.GetTable("SELECT T.ReservationID, T.Amount, T." + lDateColumn + " AS AgeDate FROM SdTransactions T WITH (NOLOCK) " +
                        "WHERE T.AccountID IS NULL AND T.ReservationID IS NOT NULL AND T.Cancel_TransactionID IS NULL AND T." + lDateColumn + " <= " + lAsAt);
                    foreach (IGrouping<int, DataRow> lReservation in lTable.Rows.Cast<DataRow>().GroupBy(R => SdlData.GetInt(R, "ReservationID")))
                    {
                        DebtorAgeing lDebtor = age(lReservation, pDate);
                        // -1 marks the debtor as a guest rather than an account.
                        lDebtor.accountID = -1;
                        lDebtor.reservationID = lReservation.Key;
                        lDebtor.debtorName = SdhReservation.GetGuestName(lReservation.Key);
                        lDebtor.comments = "";
                        lDebtors.Add(lDebtor);
                    }
                }
                // Both filters act on the aged total. pExcludeZero drops balances that IsZero
                // treats as nil, and pCreditsOnly keeps only negative ones; the two may be
                // combined.
                return lDebtors.Where(D => (!pExcludeZero || !SdlCache.IsZero(D.balance)) && (!pCreditsOnly || D.balance < 0)).ToList();
            }
            catch (Exception ex)
            {
                // The failure is logged and then rethrown with its stack trace kept, so callers
                // still see it.
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }

        /// <summary>A debtor's transactions summed into the age brackets.</summary>
        private static DebtorAgeing age(IEnumerable<DataRow> pRows, DateTime pDate)
        {
            DebtorAgeing lDebtor = new DebtorAgeing();
            foreach (DataRow lRow in pRows)
            {
                decimal lAmount = SdlData.GetDecimal(lRow, "Amount");
                // Days are counted between calendar dates with times ignored. Because the caller
                // cuts off at pDate, the count is never negative here.
                int lDays = (pDate.Date - SdlData.GetDate(lRow, "AgeDate").Date).Days;
                lDebtor.balance += lAmount;
                // Brackets are tested from the oldest down, so each amount lands in one of them.
                // For example, 45 days goes to days30, 119 to days90 and 120 to days120.
                if (lDays >= 120) lDebtor.days120 += lAmount;
                else if (lDays >= 90) lDebtor.days90 += lAmount;
                else if (lDays >= 60) lDebtor.days60 += lAmount;
                else if (lDays >= 30) lDebtor.days30 += lAmount;
                else
                {
                    lDebtor.current += lAmount;
                    // days7 is a part of current, not a separate bracket. An amount 5 days old is
                    // in both, so adding up every bracket counts it twice; balance already holds
                    // the true total.
                    if (lDays <= 7) lDebtor.days7 += lAmount;
                }
            }
            return lDebtor;
        }

        #endregion
    }
}
