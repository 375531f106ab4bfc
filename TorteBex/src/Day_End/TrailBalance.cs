/*
 * Prints a trial balance model that has already been computed. It writes one row per model line
 * with its kind, GL code, description, debit and credit, in bold where the line is flagged. The
 * totals come from the model rather than being summed here.
 */
using System;
using System.Collections.Generic;
using SdlUtils;
using SdlUtils.Enums;
using TorteBex.ReportConverter;
using TorteBex.Transactions;

namespace TorteBex.Day_End
{
    /// <summary>The trial balance of an accounting summary as the screen shows it (DayEndAnalysisClass.TrailBalanceReport), printed: a line a GL account, debit or credit, and the totals.</summary>
    public class TrailBalance
    {
        public Report doTrailBalanceExportPrint(DayEndAnalysisClass.ExportTrailBalancePrintingData pExportTrailBalancePrintingData)
        {
            DayEndAnalysisClass.TrailBalanceModel lModel = pExportTrailBalancePrintingData.itemData;
            ClosedXML lExcelView = new ClosedXML("Trial Balance");
            lExcelView.setColumnHeaders(1, "Kind", "GL Code", "Description", "Debit", "Credit");
            lExcelView.setColFormat(4, lExcelView.getCurrencyFormat());
            lExcelView.setColFormat(5, lExcelView.getCurrencyFormat());
            int lRow = 2;
            foreach (DayEndAnalysisClass.TrailBalanceRow lLine in lModel.Rows)
            {
                lExcelView.setRowValues(lRow, lLine.Kind, lLine.GLCode, lLine.GLDescription, lLine.Debit, lLine.Credit);
                if (lLine.FontBold)
                {
                    lExcelView.setRowFontBold(lRow);
                }
                lRow++;
            }
            // The totals are the model's own TotalDebit and TotalCredit, so they may differ from
            // the sum of the printed rows.
            UserSelected.Total(lExcelView, lRow, 4, "Total", lModel.TotalDebit, lModel.TotalCredit);
            lExcelView.adjustToContents();
            // Any accounting type other than DayEnd or Month is labelled "Close and Post".
            string lKind = pExportTrailBalancePrintingData.AccountingType == ReportAccountingType.DayEnd ? "Day-end" : pExportTrailBalancePrintingData.AccountingType == ReportAccountingType.Month ? "Month-end" : "Close and Post";
            // The model's close date is used as both the start and the end date of the report.
            return Converter.ConvertFromExcel(lExcelView, "Trial Balance - " + lKind + " No: " + pExportTrailBalancePrintingData.ReconID, new List<string>(), lModel.Balances.CloseDate, lModel.Balances.CloseDate);
        }
    }
}
