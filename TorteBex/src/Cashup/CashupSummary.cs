using System;
using System.Collections.Generic;
using System.Linq;
using SdlUtils;
using TorteBex.ReportConverter;
using TorteBex.Transactions;

namespace TorteBex.Cashup
{
    /// <summary>
    /// A cash-up summarised: its sales, expenses and payments a line an item (quantity and amount) with their totals, and the
    /// cash control of each cash-up in it (cash counted, float received, cash taken, over or short).
    /// </summary>
    public class CashupSummary
    {
        /// <summary>
        /// Loads the cash-up's transactions and its history cash-ups, then lays them out through
        /// Write.
        /// </summary>
        public Report GetCashupSummaryReport(int pUserID, int pCashUpID, bool pExcludeChecked, int pActiveUserID)
        {
            return Write("Cash-up Summary", pCashUpID, SdlUtils.Cashup.LoadCashupTransactions(pUserID, pCashUpID, pExcludeChecked, false, true),
                         SdlUtils.Cashup.LoadHistoryCashups(true, pCashUpID, pUserID, DateTime.MinValue, DateTime.MinValue), pActiveUserID);
        }

        /// <summary>
        /// The report of a cash-up's lines, a part a kind (sales, expenses, payments; each line's date where the lines are
        /// transactions), the cash control of its cash-ups and their total, and who printed it where pActiveUserID is above 0.
        /// </summary>
        internal static Report Write(string pTitle, int pCashUpID, List<SdlUtils.Cashup.TransactionModel> pLines, List<SdlUtils.Cashup.HistoryCashupModel> pCashups, int pActiveUserID)
        {
            ClosedXML lExcelView = new ClosedXML(pTitle);
            // Column 3 holds the amount of each line, so it carries the currency format before any
            // rows are written.
            lExcelView.setColFormat(3, lExcelView.getCurrencyFormat());
            int lRow = 1;
            foreach (string lKind in new[] { "Sales", "Expenses", "Payments" })
            {
                // Each kind gets its own block, and the returned row is where the next block
                // starts. A line with a TransactionID above 0 is prefixed with its effective date
                // and time.
                lRow = UserSelected.Lines(lExcelView, lRow, lKind, pLines.Where(L => L.Kind == lKind).Select(L => new KeyValuePair<string, decimal[]>(
                                              (L.TransactionID > 0 ? L.DateEffective.ToString("yyyy-MM-dd HH:mm") + " " : "") + L.Description, new[] { L.Quantity, L.Amount })), "Qty", "Amount");
            }
            // The balance sums every line in pLines, whatever its Kind.
            UserSelected.Total(lExcelView, lRow, 3, "Balance", pLines.Sum(L => L.Amount));
            lRow += 2;
            lExcelView.setColumnHeaders(lRow++, "Cash-up", "User", "Cash Counted", "Float Received", "Cash Taken", "Over / Short");
            for (int c = 3; c <= 6; c++)
            {
                lExcelView.setColFormat(c, lExcelView.getCurrencyFormat());
            }
            foreach (SdlUtils.Cashup.HistoryCashupModel lCashup in pCashups.OrderBy(C => C.CashUpID))
            {
                // Cash is negated so that cash taken shows as an outflow; for example, Cash of 500
                // prints as -500.
                lExcelView.setRowValues(lRow++, lCashup.CashUpID, lCashup.UserName, lCashup.CashCounted, lCashup.FloatReceived, -lCashup.Cash, lCashup.Over);
            }
            UserSelected.Total(lExcelView, lRow, 3, "Total", pCashups.Sum(C => C.CashCounted), pCashups.Sum(C => C.FloatReceived), -pCashups.Sum(C => C.Cash), pCashups.Sum(C => C.Over));
            if (pActiveUserID > 0)
            {
                lExcelView.setCellValue(lRow + 2, 1, "Printed by " + SdlCache.UserDisplayName(pActiveUserID));
            }
            lExcelView.adjustToContents();
            // The report period is the latest cash-up date. With no cash-ups it falls back to
            // today.
            DateTime lDate = pCashups.Count > 0 ? pCashups.Max(C => C.DateCashedUp) : DateTime.Today;
            return Converter.ConvertFromExcel(lExcelView, pTitle + " - Cash-up No: " + pCashUpID, new List<string>(), lDate, lDate);
        }
    }
}
