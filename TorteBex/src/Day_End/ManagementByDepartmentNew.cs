/*
 * Builds a management report of non-cancelled transactions, chosen either by a date period or by a
 * range of day-end or month-end numbers. Each constructor sets the title, the date range for the
 * header and two SQL filter fragments: mWhere for charges and mPayments for payments. Load runs
 * one query that applies both fragments. GetViewer groups the charge rows by Department and then
 * by category or item, totals each group with Amounts, and then lists the payments.
 * ManagementSummary reuses Load, Department and Amounts, so their results must stay consistent
 * with this report.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SdlUtils;
using TorteBex.ReportConverter;
using TorteBex.Transactions;

namespace TorteBex.Day_End
{
    /// <summary>
    /// The transactions of a period, or of a range of day-ends (month-ends), split into departments: accommodation (of
    /// reservations), conference, the point of sale per terminal, and other (accounts and casual sales); each by category,
    /// levy and expense with the amounts less tax, the tax and the amounts; then the payments by type.
    /// </summary>
    public class ManagementByDepartmentNew
    {
        /// <summary>
        /// Load appends mWhere right after "T.PaymentTypeID IS NULL" and mPayments right after "IS
        /// NOT NULL", so each fragment must begin with its own conjunction, as the " AND ..." built
        /// from recon numbers does.
        /// </summary>
        readonly string mTitle;
        readonly string mWhere;
        readonly string mPayments;
        readonly DateTime mStartDate;
        readonly DateTime mEndDate;

        /// <summary>The transactions effective (else captured) in the period; payments on their bank date where pBank.</summary>
        public ManagementByDepartmentNew(DateTime pStartDate, DateTime pEndDate, bool pEffective, bool pBank)
        {
            // The period is applied to the effective date or to the capture date, and payments
            // follow the same choice.
            string lColumn = pEffective ? "T.DateEffective" : "T.DateCreated";
            mTitle = "Manage by Department";
            mStartDate = pStartDate;
            mEndDate = pEndDate;
            mWhere = UserSelected.Period(lColumn, pStartDate, pEndDate);
            // With pBank, payments are filtered by their bank date, falling back to the chosen
            // date column where BankDate is null; otherwise payments use the same filter as
            // charges.
            mPayments = pBank ? UserSelected.Period("ISNULL(T.BankDate, " + lColumn + ")", pStartDate, pEndDate) : mWhere;
        }

        /// <summary>The transactions of the day-ends (month-ends where pIsDayEnd is false) numbered pFromReconID to pToReconID.</summary>
        public ManagementByDepartmentNew(int pFromReconID, int pToReconID, bool pIsDayEnd, bool pBank)
        {
            string lColumn = pIsDayEnd ? "T.SalesReconID" : "T.MonthEndID";
            mTitle = "Manage by Department - " + (pIsDayEnd ? "Day-end" : "Month-end") + " No: " + pFromReconID + (pToReconID != pFromReconID ? " to " + pToReconID : "");
            // MIN and MAX with no GROUP BY always return exactly one row, even when no recon lies
            // in the range, so Rows[0] exists.
            DataTable lDates = SdlData.GetTable(pIsDayEnd ? "SELECT MIN(SalesReconDate) AS FromDate, MAX(SalesReconDate) AS ToDate FROM SdSalesRecon WITH (NOLOCK) WHERE SalesReconID BETWEEN " + pFromReconID + " AND " + pToReconID
                                                          : "SELECT MIN(MonthEndDate) AS FromDate, MAX(MonthEndDate) AS ToDate FROM SdlMonthEnds WITH (NOLOCK) WHERE MonthEndID BETWEEN " + pFromReconID + " AND " + pToReconID);
            mStartDate = SdlData.GetDate(lDates.Rows[0], "FromDate");
            mEndDate = SdlData.GetDate(lDates.Rows[0], "ToDate");
            // Both filters are the same recon range here, so pBank has no effect when selecting by
            // recon number.
            mWhere = mPayments = " AND " + lColumn + " BETWEEN " + pFromReconID + " AND " + pToReconID;
        }

        public Report GetViewer()
        {
            List<DataRow> lRows = Load();
            ClosedXML lExcelView = new ClosedXML("Manage by Department");
            for (int c = 2; c <= 4; c++)
            {
                lExcelView.setColFormat(c, lExcelView.getCurrencyFormat());
            }
            int lRow = 1;
            // This holds the running totals across departments, in the order amount excluding tax,
            // tax, amount including tax, matching the three columns.
            decimal[] lAll = new decimal[3];
            // Rows whose Kind is below 3 are charges and Kind 3 rows are payments. Ordinal
            // ordering keeps the department order independent of culture.
            foreach (var lDepartment in lRows.Where(R => UserSelected.Kind(R) < 3).GroupBy(Department).OrderBy(G => G.Key, StringComparer.Ordinal))
            {
                // Kind 0 rows are grouped by the name of their CategoryID, which Load takes from
                // the transaction or else from the product's type. All other charges are grouped
                // by item name.
                var lLines = lDepartment.GroupBy(R => UserSelected.Kind(R) == 0 ? SdlCache.GetProductTypeNameFromProductTypeID(SdlData.GetInt(R, "CategoryID")) : SdlData.ItemName(R))
                                        .OrderBy(G => G.Key, StringComparer.Ordinal).Select(G => new KeyValuePair<string, decimal[]>(G.Key, Amounts(G))).ToList();
                // Lines returns the next free row, and the following part is written from that
                // row.
                lRow = UserSelected.Lines(lExcelView, lRow, lDepartment.Key, lLines, "Amount Excl", "Tax", "Amount Incl");
                decimal[] lTotal = Amounts(lDepartment);
                for (int i = 0; i < 3; i++)
                {
                    lAll[i] += lTotal[i];
                }
            }
            lRow = UserSelected.Total(lExcelView, lRow, 2, "Total Departments", lAll) + 1;
            UserSelected.Lines(lExcelView, lRow, "Payments", lRows.Where(R => UserSelected.Kind(R) == 3).GroupBy(SdlData.ItemName).OrderBy(G => G.Key, StringComparer.Ordinal)
                                                                  .Select(G => new KeyValuePair<string, decimal[]>(G.Key, Amounts(G))), "Amount Excl", "Tax", "Amount Incl");
            lExcelView.adjustToContents();
            return Converter.ConvertFromExcel(lExcelView, mTitle, new List<string>() { "All transactions of the selection split into accommodation, conference, POS (per terminal) and other departments, and the payments." },
                                              mStartDate, mEndDate);
        }

        /// <summary>The transactions selected (payments by their own selection), not cancelled.</summary>
        internal List<DataRow> Load()
        {
            // Null Tax is read as 0. The terminal name comes from MAX in a subquery, so terminals
            // that share a number give one name. IsConference is 0 where there is no reservation.
            return SdlData.GetTable("SELECT T.ReservationID, T.Conf_ReservationID, T.PosTabID, T.TerminalID, T.ProductID, ISNULL(T.CategoryID, P.ProductTypeID) AS CategoryID, T.LevyID, T.ExpenseTypeID, T.PaymentTypeID, " +
                                    "T.Amount, ISNULL(T.Tax1, 0) AS Tax, CASE WHEN R.IsConference = 1 THEN 1 ELSE 0 END AS IsConference, (SELECT MAX(S.TerminalName) FROM SdPosTerminals S WITH (NOLOCK) WHERE S.TerminalNo = T.TerminalID) AS Terminal " +
                                    "FROM SdTransactions T WITH (NOLOCK) LEFT JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID = T.ProductID LEFT JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID = T.ReservationID " +
                                    "WHERE T.Cancel_TransactionID IS NULL AND ((T.PaymentTypeID IS NULL" + mWhere + ") OR (T.PaymentTypeID IS NOT NULL" + mPayments + "))").Rows.Cast<DataRow>().ToList();
        }

        /// <summary>The department of a charge: conference, POS (its terminal), accommodation (a reservation's), else other.</summary>
        internal static string Department(DataRow pRow)
        {
            // The checks run in order: conference first, then POS, then accommodation. A
            // conference reservation's row with a POS tab therefore lands in Conference.
            if (SdlData.GetInt(pRow, "Conf_ReservationID") > 0 || SdlData.GetBool(pRow, "IsConference"))
            {
                return "Conference";
            }
            if (SdlData.GetInt(pRow, "PosTabID") > 0 || SdlData.GetString(pRow, "TerminalID").Length > 0)
            {
                string lTerminal = SdlData.GetString(pRow, "Terminal");
                // If no terminal name is found, the raw TerminalID is used, e.g. "POS - 3".
                return "POS - " + (lTerminal.Length > 0 ? lTerminal : SdlData.GetString(pRow, "TerminalID"));
            }
            return SdlData.GetInt(pRow, "ReservationID") > 0 ? "Accommodation" : "Other";
        }

        /// <summary>The amounts less tax, the tax and the amounts of rows added together.</summary>
        internal static decimal[] Amounts(IEnumerable<DataRow> pRows)
        {
            // For example, rows (Amount 115, Tax 15) and (Amount 50, Tax 0) give {150, 15, 165}.
            return new[] { pRows.Sum(R => SdlData.GetDecimal(R, "Amount") - SdlData.GetDecimal(R, "Tax")), pRows.Sum(R => SdlData.GetDecimal(R, "Tax")), pRows.Sum(R => SdlData.GetDecimal(R, "Amount")) };
        }
    }
}
