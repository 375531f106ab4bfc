/*
 * Sums one calendar month of transactions into sections of a single sheet. One query fetches the
 * uncancelled lines of the month, taking charges on their effective date and payments on their
 * capture date. These rows are grouped into sales by category, then levies, expenses and payments,
 * and optionally accommodation and conference income. A second query fetches the deposits that
 * matter to the month, and each chosen deposit part filters them. lRow is threaded through every
 * UserSelected.Lines call, and each call answers the row after a blank one, so the sections follow
 * in the order written.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SdlUtils;
using TorteBex.ReportConverter;

namespace TorteBex.Transactions
{
    /// <summary>
    /// A month's income: sales by category, levies and expenses at their effective date, payments at their capture date,
    /// the accommodation and conference income, and the deposits held brought forward, received, applied and held carried
    /// forward (a deposit: a payment captured before its reservation's arrival). The options choose the parts shown.
    /// </summary>
    public class MonthlyAnalysis
    {
        public Report MonthlyAnalysisReport(DateTime pStartDate, bool pHeldBF, bool pReceived, bool pApplied, bool pHeldCF, bool pAccomIncome)
        {
            // Any day of a month maps to that month's 1st, and lNext is the 1st of the next month.
            // Passing lNext.AddDays(-1) to Period gives the bound "< lNext", so for a 30-day month
            // the range is the 1st up to but not including the next month's 1st.
            DateTime lMonth = new DateTime(pStartDate.Year, pStartDate.Month, 1), lNext = lMonth.AddMonths(1);
            // Payment rows are filtered on DateCreated and all other rows on DateEffective. The
            // LEFT JOINs keep lines that have no product or no reservation. A line counts as
            // conference when it carries a Conf_ReservationID or its reservation is flagged as a
            // conference.
            string lSQL = "SELECT T.ProductID, T.LevyID, T.ExpenseTypeID, T.PaymentTypeID, T.Amount, P.ProductTypeID, CASE WHEN PT.IsAccommodation = 1 THEN 1 ELSE 0 END AS IsAccommodation, " +
                          "CASE WHEN T.Conf_ReservationID IS NOT NULL OR R.IsConference = 1 THEN 1 ELSE 0 END AS IsConference " +
                          "FROM SdTransactions T WITH (NOLOCK) LEFT JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID = T.ProductID LEFT JOIN SdlProductTypes PT WITH (NOLOCK) ON PT.ProductTypeID = P.ProductTypeID " +
                          "LEFT JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID = T.ReservationID WHERE T.Cancel_TransactionID IS NULL AND ((T.PaymentTypeID IS NULL" +
                          UserSelected.Period("T.DateEffective", lMonth, lNext.AddDays(-1)) + ") OR (T.PaymentTypeID IS NOT NULL" + UserSelected.Period("T.DateCreated", lMonth, lNext.AddDays(-1)) + "))";
            List<DataRow> lRows = SdlData.GetTable(lSQL).Rows.Cast<DataRow>().ToList();
            ClosedXML lExcelView = new ClosedXML("Monthly Analysis");
            lExcelView.setColFormat(2, lExcelView.getCurrencyFormat());
            int lRow = 1;
            // Kind 0 covers every row that has no payment, expense or levy ID above 0. Sales are
            // grouped under the name of the product's type.
            lRow = UserSelected.Lines(lExcelView, lRow, "Sales", sums(lRows.Where(R => UserSelected.Kind(R) == 0), R => SdlCache.GetProductTypeNameFromProductTypeID(SdlData.GetInt(R, "ProductTypeID"))), "Amount");
            for (int lKind = 1; lKind <= 3; lKind++)
            {
                // The lambda captures lKind, which is a single variable for the whole loop. This
                // is correct only because Lines enumerates the deferred query before the next
                // iteration changes lKind.
                lRow = UserSelected.Lines(lExcelView, lRow, UserSelected.kKinds[lKind], sums(lRows.Where(R => UserSelected.Kind(R) == lKind), SdlData.ItemName), "Amount");
            }
            if (pAccomIncome)
            {
                // The income section is a subset of the sales rows. Rows flagged as neither
                // conference nor accommodation are dropped, so its total need not equal the sales
                // total.
                IEnumerable<DataRow> lCharges = lRows.Where(R => UserSelected.Kind(R) == 0);
                // A row flagged as both conference and accommodation counts as Conference.
                lRow = UserSelected.Lines(lExcelView, lRow, "Accommodation and Conference Income", sums(lCharges.Where(R => SdlData.GetBool(R, "IsConference") || SdlData.GetBool(R, "IsAccommodation")),
                                                                                                    R => SdlData.GetBool(R, "IsConference") ? "Conference" : "Accommodation"), "Amount");
            }

            // Deposits are uncancelled payments captured before their reservation's arrival, where
            // the arrival is on or after the month's 1st and the capture is no later than the
            // month's last day, with no lower bound on capture. Each row then falls in exactly one
            // of B/F or Received, split on capture, and in exactly one of Applied or C/F, split on
            // arrival. So B/F plus Received always equals Applied plus C/F.
            List<DataRow> lDeposits = SdlData.GetTable("SELECT T.PaymentTypeID, T.Amount, T.DateCreated, R.DateArrival FROM SdTransactions T WITH (NOLOCK) INNER JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID = T.ReservationID " +
                                                       "WHERE T.PaymentTypeID IS NOT NULL AND T.Cancel_TransactionID IS NULL AND T.DateCreated < R.DateArrival AND R.DateArrival >= " +
                                                       DatabaseHandlers.DatabaseHandler.SQLDate(lMonth) + UserSelected.Period("T.DateCreated", DateTime.MinValue, lNext.AddDays(-1)))
                                                       .Rows.Cast<DataRow>().ToList();
            Func<DataRow, DateTime> lCaptured = R => SdlData.GetDate(R, "DateCreated"), lArrival = R => SdlData.GetDate(R, "DateArrival");
            // Each entry pairs the option that shows a part with its heading and its row filter.
            // Applied needs only "arrival < lNext" because the query already keeps arrivals on or
            // after lMonth.
            Tuple<bool, string, Func<DataRow, bool>>[] lParts =
            {
                Tuple.Create(pHeldBF, "Deposits Held B/F", (Func<DataRow, bool>)(R => lCaptured(R) < lMonth)),
                Tuple.Create(pReceived, "Deposits Received", (Func<DataRow, bool>)(R => lCaptured(R) >= lMonth)),
                Tuple.Create(pApplied, "Deposits Applied", (Func<DataRow, bool>)(R => lArrival(R) < lNext)),
                Tuple.Create(pHeldCF, "Deposits Held C/F", (Func<DataRow, bool>)(R => lArrival(R) >= lNext))
            };
            // Only the chosen parts are written, in the fixed order of lParts. The same deposit
            // can appear in two of them, for example when it is received and applied in the same
            // month.
            foreach (Tuple<bool, string, Func<DataRow, bool>> lPart in lParts.Where(P => P.Item1))
            {
                lRow = UserSelected.Lines(lExcelView, lRow, lPart.Item2, sums(lDeposits.Where(lPart.Item3), SdlData.ItemName), "Amount");
            }
            lExcelView.adjustToContents();
            // The period handed to the converter runs from the month's 1st to its last day.
            return Converter.ConvertFromExcel(lExcelView, "Monthly Analysis", new List<string>() { "Income and sales of " + lMonth.ToString("MMMM yyyy") +
                                              ": charges at their effective date, receipts at their capture date, with the deposits chosen." }, lMonth, lNext.AddDays(-1));
        }

        /// <summary>The amounts of the rows added together per name, by name.</summary>
        static IEnumerable<KeyValuePair<string, decimal[]>> sums(IEnumerable<DataRow> pRows, Func<DataRow, string> pName)
        {
            // Groups are sorted by ordinal comparison, so upper-case names come before lower-case
            // ones. Each value is a one-element array, which matches the single "Amount" column
            // that Lines reads by index. Empty input yields no lines, and Lines then writes a
            // total of 0.
            return pRows.GroupBy(pName).OrderBy(G => G.Key, StringComparer.Ordinal).Select(G => new KeyValuePair<string, decimal[]>(G.Key, new[] { G.Sum(R => SdlData.GetDecimal(R, "Amount")) }));
        }
    }
}
