using System;
using System.Collections.Generic;
using System.Linq;
using SdlUtils;
using TorteBex.ReportConverter;
using TorteBex.Transactions;

namespace TorteBex.Day_End
{
    /// <summary>The debtors ledger of a day-end as the day-end screen shows it (accounts and departed guests, casual sales), printed.</summary>
    public class DebtorsLedger
    {
        public Report doDebtorLedgerPrint(DayEndAnalysisClass.DebtorLedgerPrintingData pDebtorLedgerPrintingData)
        {
            return Print("Debtors Ledger", pDebtorLedgerPrintingData.ReconID, pDebtorLedgerPrintingData.itemData);
        }

        /// <summary>A ledger of a day-end: a line a debtor (folio where a stay's, and its balance), the casual sales and the total.</summary>
        internal static Report Print<TRow>(string pTitle, int pReconID, DayEndAnalysisClass.LedgerModel<TRow> pLedger) where TRow : DayEndAnalysisClass.LedgerRow
        {
            ClosedXML lExcelView = new ClosedXML(pTitle);
            lExcelView.setColumnHeaders(1, "Debtor", "Folio", "Balance");
            lExcelView.setColFormat(3, lExcelView.getCurrencyFormat());
            int lRow = 2;
            foreach (TRow lLine in pLedger.Rows)
            {
                // A folio shows only for a line with no account (ID zero or less) but a
                // reservation; otherwise the cell is empty. The object cast lets the int and null
                // branches share one type.
                lExcelView.setRowValues(lRow++, lLine.Debtor, lLine.AccountID <= 0 && lLine.ReservationID > 0 ? (object)lLine.ReservationID : null, lLine.Balance);
            }
            lExcelView.setRowValues(lRow++, "Casual Sales", null, pLedger.CasualSales);
            // Totals the debtors' balances plus casual sales: balances 100 and -40 with casual
            // sales 25 give 85.
            UserSelected.Total(lExcelView, lRow, 3, "Total", pLedger.Rows.Sum(R => R.Balance) + pLedger.CasualSales);
            lExcelView.adjustToContents();
            return Converter.ConvertFromExcel(lExcelView, pTitle + " - Day-end No: " + pReconID, new List<string>(), pLedger.ReconDate, pLedger.ReconDate);
        }
    }
}
