/*
 * Lists payments and expenses on debtor accounts that are not yet allocated to a live invoice,
 * grouped by account, with a subtotal per account and a grand total. A transaction counts as
 * allocated only through a link whose link and invoice are both uncancelled, so a cancelled
 * invoice or link makes it outstanding again. Cancelled transactions are left out.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SdlUtils;
using TorteBex.Invoices;
using TorteBex.ReportConverter;

namespace TorteBex.Month_End
{
    /// <summary>The payments and expenses recorded on debtor accounts and not allocated to an invoice, per account.</summary>
    public class MonthEndOutstandingAllocations
    {
        public Report GetMonthOutstandingAllocationsReport()
        {
            ClosedXML lExcelView = new ClosedXML("Outstanding Allocations");
            // The inner join to SdAccounts leaves out transactions with no account. Ordering by
            // account name makes the groups below come out in alphabetical order.
            List<DataRow> lOpen = HelperClass.GetDataSetTable(HelperClass.GetDataSet1("SELECT A.Name AS Account, T.DateEffective, " + InvoiceData.kKind + " AS Kind, " + InvoiceData.kItem + " AS Item, " +
                "ISNULL(T.Comments, '') AS Comments, T.Amount FROM SdTransactions T WITH (NOLOCK) INNER JOIN SdAccounts A WITH (NOLOCK) ON A.AccountID = T.AccountID " +
                "LEFT JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID = T.ProductID " +
                "WHERE (T.PaymentTypeID IS NOT NULL OR T.ExpenseTypeID IS NOT NULL) AND T.Cancel_TransactionID IS NULL AND NOT EXISTS (SELECT * FROM SxInvoiceTransaction X WITH (NOLOCK) " +
                "INNER JOIN SdInvoices I WITH (NOLOCK) ON I.InvoiceID = X.InvoiceID WHERE X.TransactionID = T.TransactionID AND X.IsCancelled = 0 AND I.IsCancelled = 0) " +
                "ORDER BY A.Name, T.DateEffective, T.TransactionID", "")).Rows.Cast<DataRow>().ToList();
            int lRow = lExcelView.setColumnHeaders(1, "Account", "Effective", "Type", "Item", "Comments", "Amount");
            foreach (var lAccount in lOpen.GroupBy(R => SdlData.GetString(R, "Account")))
            {
                foreach (DataRow lTransaction in lAccount)
                {
                    // The selected columns match the headers in order, so ItemArray fills the row
                    // directly.
                    lRow = lExcelView.setRowValues(lRow, lTransaction.ItemArray);
                }
                lRow = lExcelView.setRowValues(lRow, "Total " + lAccount.Key, "", "", "", "", lAccount.Sum(R => SdlData.GetDecimal(R, "Amount")));
                // lRow - 1 is the account subtotal row just written.
                lExcelView.setRowFontBold(lRow - 1);
            }
            // The grand total sits on the row right after the last subtotal.
            lExcelView.setRowValues(lRow, "Total", "", "", "", "", lOpen.Sum(R => SdlData.GetDecimal(R, "Amount")));
            lExcelView.setRowFontBold(lRow);
            lExcelView.adjustToContents();
            return Converter.ConvertFromExcel(lExcelView, "All Outstanding Debtor Allocations", new List<string>(),
                new List<string>() { "All payments and expenses that have been recorded on a debtor account and not allocated to invoices." });
        }
    }
}
