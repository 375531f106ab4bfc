/*
 * Lists the invoices of patron and employee accounts line by line. It picks the date column, asks
 * InvoiceData for the lines that are not cancelled and filtered by kAccounts, and has InvoiceData
 * write them to the sheet.
 */
using System;
using System.Collections.Generic;
using SdlUtils;
using TorteBex.Invoices;
using TorteBex.ReportConverter;

namespace TorteBex.Patron_and_Employee_Accounts
{
    /// <summary>The active invoices of patron and employee accounts effective (or created) in the period, line by line.</summary>
    public class DetailedActiveInvoices
    {
        /// <summary>The invoices of patron and employee accounts (alias A).</summary>
        internal static readonly string kAccounts = " AND A.AccountTypeID IN (" + (int)EnumHandler.SdlAccountTypes.PATRON_ACCOUNT + ", " + (int)EnumHandler.SdlAccountTypes.EMPLOYEE_ACCOUNT + ")";

        public Report DetailedActiveInvoicesReport(DateTime pStartDate, DateTime pEndDate, bool pEffective, bool pCreated)
        {
            ClosedXML lExcelView = new ClosedXML("Detailed Active Invoices");
            // The issue date is used unless only the created option is set. With both flags false,
            // the issue date still applies.
            string lDate = pEffective || !pCreated ? "I.IssueDate" : "I.DateCreated";
            // Both false flags are where the cancelled-invoices report passes true.
            InvoiceData.WriteDetailed(lExcelView, 1, InvoiceData.Lines(pStartDate, pEndDate, lDate, false, kAccounts), "TransactionID", false);
            lExcelView.adjustToContents();
            return Converter.ConvertFromExcel(lExcelView, "Detailed Active Invoices", new List<string>()
            {
                "All invoices whose " + (lDate == "I.IssueDate" ? "effective" : "created") + " date falls in the period, for patron and employee accounts only."
            }, pStartDate, pEndDate);
        }
    }
}
