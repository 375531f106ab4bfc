using System;
using System.Collections.Generic;
using System.Data;
using SdlUtils;
using TorteBex.ReportConverter;

namespace TorteBex.Invoices
{
    /// <summary>
    /// All invoices with an effective or creation date in the period, of guests, of one account, of companies or of
    /// all, each with its charges, expenses and payments in detail or summarised by product or product type.
    /// </summary>
    public class AlInvoices
    {
        /// <summary>Whose invoices the report lists.</summary>
        public enum InvoicesOf
        {
            All,
            Guests,
            Account,
            Companies
        }

        /// <summary>How an invoice's lines are shown.</summary>
        public enum SummariseBy
        {
            None,
            Product,
            ProductType
        }

        /// <summary>The selection: by effective or creation date, whose invoices (mAccountID for one account) and how summarised.</summary>
        public struct AllInvoicesSelectionStruct
        {
            public bool mByEffectiveDate;
            public InvoicesOf mInvoicesOf;
            public int mAccountID;
            public SummariseBy mSummariseBy;
        }

        /// <summary>
        /// Writes each invoice in detail, then the sums of charges, expenses and payments over all
        /// listed lines.
        /// </summary>
        public Report GetAllInvoicesReport(DateTime pStartDate, DateTime pEndDate, AllInvoicesSelectionStruct pInvoiceInfo)
        {
            ClosedXML lExcelView = new ClosedXML("All Invoices");
            // Guests are invoices with no account, and Companies those whose account is a debtor.
            // mAccountID is written into the SQL text as a number.
            string lWhere = pInvoiceInfo.mInvoicesOf == InvoicesOf.Guests ? " AND I.AccountID IS NULL"
                : pInvoiceInfo.mInvoicesOf == InvoicesOf.Account ? " AND I.AccountID = " + pInvoiceInfo.mAccountID
                : pInvoiceInfo.mInvoicesOf == InvoicesOf.Companies ? " AND A.AccountTypeID = " + (int)SClasses.SStructures.AccountT.Debtor : "";
            List<DataRow> lLines = InvoiceData.Lines(pStartDate, pEndDate, pInvoiceInfo.mByEffectiveDate ? "I.IssueDate" : "I.DateCreated", false, lWhere);
            // TransactionID keeps one row per transaction, while Item or ProductType sums an
            // invoice's lines by that name.
            int lRow = InvoiceData.WriteDetailed(lExcelView, 1, lLines, pInvoiceInfo.mSummariseBy == SummariseBy.Product ? "Item" : pInvoiceInfo.mSummariseBy == SummariseBy.ProductType ? "ProductType" : "TransactionID", false);
            // The three totals take consecutive rows after the last invoice, and only the first is
            // bolded.
            lExcelView.setRowValues(lRow, "Charges", "", "", "", InvoiceData.Sum(lLines, "Charges"));
            lExcelView.setRowValues(lRow + 1, "Expenses", "", "", "", InvoiceData.Sum(lLines, "Expenses"));
            lExcelView.setRowValues(lRow + 2, "Payments", "", "", "", InvoiceData.Sum(lLines, "Payments"));
            lExcelView.setRowFontBold(lRow);
            lExcelView.adjustToContents();
            return Converter.ConvertFromExcel(lExcelView, "All Invoices", new List<string>()
            {
                "All invoices with an " + (pInvoiceInfo.mByEffectiveDate ? "effective" : "creation") + " date in the period. The effective date is the date that appears on the invoice.",
                "All sales (charges), expenses and payments are detailed for each invoice."
            }, pStartDate, pEndDate);
        }
    }
}
