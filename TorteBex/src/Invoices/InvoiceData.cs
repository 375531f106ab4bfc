using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SdlUtils;
using SdlUtils.Structs;

namespace TorteBex.Invoices
{
    /// <summary>
    /// The lines of invoices as the invoice reports read them: the invoice (dates, who, cancelling), its reservation,
    /// guest and account, and each transaction on it with its item, product type, GL code, quantity, amount and tax.
    /// </summary>
    public static class InvoiceData
    {
        /// <summary>The invoice date a report selects by: effective (issue) date, creation date or cancelling date.</summary>
        public enum ByDate
        {
            EffectiveDate,
            CreatedDate,
            Cancelled
        }

        /// <summary>The kind of a transaction: a charge (product or levy), an expense or a payment.</summary>
        public const string kKind = "CASE WHEN T.PaymentTypeID IS NOT NULL THEN 'Payments' WHEN T.ExpenseTypeID IS NOT NULL THEN 'Expenses' ELSE 'Charges' END";

        /// <summary>The name of a transaction's item: its product, levy, expense type or payment type.</summary>
        public const string kItem = "ISNULL(P.Name, ISNULL((SELECT L.Name FROM SdlLevies L WITH (NOLOCK) WHERE L.LevyID = T.LevyID), ISNULL((SELECT E.Name FROM SdlExpenseTypes E WITH (NOLOCK) WHERE E.ExpenseTypeID = T.ExpenseTypeID), " +
                                    "(SELECT Y.Name FROM SdlPaymentTypes Y WITH (NOLOCK) WHERE Y.PaymentTypeID = T.PaymentTypeID))))";

        /// <summary>The GL account that a transaction's item (product, levy, expense or payment type; else its product type) is mapped to.</summary>
        public const string kGLAccount = "ISNULL((SELECT TOP 1 G.GLAccount FROM SdlGLCodes G WITH (NOLOCK) WHERE G.GLAccount IS NOT NULL AND (G.ProductID = T.ProductID OR G.LevyID = T.LevyID " +
                                         "OR G.ExpenseTypeID = T.ExpenseTypeID OR G.PaymentTypeID = T.PaymentTypeID OR (G.ProductTypeID = P.ProductTypeID AND G.ProductID IS NULL))), '')";

        /// <summary>The invoice column that pByDate selects by (alias I).</summary>
        public static string DateColumn(int pByDate)
        {
            // Any value other than CreatedDate or Cancelled selects by issue date.
            return pByDate == (int)ByDate.CreatedDate ? "I.DateCreated" : pByDate == (int)ByDate.Cancelled ? "I.CancelDate" : "I.IssueDate";
        }

        /// <summary>The lines of the invoices whose date (pDateColumn) falls in the period, cancelled or active ones, matching pWhere.</summary>
        public static List<DataRow> Lines(DateTime pStartDate, DateTime pEndDate, string pDateColumn, bool pCancelled, string pWhere)
        {
            // Tax scales the transaction's tax to the invoiced part, so tax 15 on 115 with
            // X.Amount 46 gives 6. A zero amount gives 0 instead of dividing. Active invoices also
            // drop cancelled invoice lines. Both dates are inclusive, and pDateColumn and pWhere
            // go into the SQL as given. The guest is the invoice's contact, else the
            // reservation's. Ordering by invoice, then transaction, makes the first line of an
            // invoice its lowest transaction.
            string lSQL = "SELECT I.InvoiceID, I.IssueDate, I.DateCreated, I.CancelDate, ISNULL(I.CancelReason, '') AS CancelReason, ISNULL(I.Comments, '') AS InvoiceComments, " +
                          "ISNULL((SELECT U.Firstname + ' ' + U.Lastname FROM SdUsers U WITH (NOLOCK) WHERE U.UserID = I.UserID), '') AS UserName, " +
                          "ISNULL((SELECT U.Firstname + ' ' + U.Lastname FROM SdUsers U WITH (NOLOCK) WHERE U.UserID = I.Cancel_UserID), '') AS CancelUser, " +
                          "I.ReservationID, R.DateArrival, R.DateDepart, LTRIM(ISNULL(C.Firstname, '') + ' ' + ISNULL(C.Lastname, '')) AS Guest, ISNULL(A.Name, '') AS Account, A.AccountTypeID, " +
                          "T.TransactionID, T.ProductID, T.DateEffective, ISNULL(T.Comments, '') AS Comments, " + kKind + " AS Kind, " + kItem + " AS Item, ISNULL(PT.Name, '') AS ProductType, " +
                          kGLAccount + " AS GLAccount, T.Quantity, X.Amount, " +
                          "CASE WHEN T.Amount = 0 THEN 0 ELSE (ISNULL(T.Tax1, 0) + ISNULL(T.Tax2, 0) + ISNULL(T.Tax3, 0) + ISNULL(T.Tax4, 0) + ISNULL(T.Tax5, 0)) * X.Amount / T.Amount END AS Tax " +
                          "FROM SdInvoices I WITH (NOLOCK) " +
                          "INNER JOIN SxInvoiceTransaction X WITH (NOLOCK) ON X.InvoiceID = I.InvoiceID " +
                          "INNER JOIN SdTransactions T WITH (NOLOCK) ON T.TransactionID = X.TransactionID " +
                          "LEFT JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID = T.ProductID " +
                          "LEFT JOIN SdlProductTypes PT WITH (NOLOCK) ON PT.ProductTypeID = P.ProductTypeID " +
                          "LEFT JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID = I.ReservationID " +
                          "LEFT JOIN SdContacts C WITH (NOLOCK) ON C.ContactID = ISNULL(I.ContactID, R.ContactID) " +
                          "LEFT JOIN SdAccounts A WITH (NOLOCK) ON A.AccountID = I.AccountID " +
                          "WHERE I.IsCancelled = " + (pCancelled ? "1" : "0 AND X.IsCancelled = 0") + " AND " + pDateColumn + " >= @StartDate AND " + pDateColumn + " <= @EndDate" + pWhere +
                          " ORDER BY I.InvoiceID, T.TransactionID";
            return HelperClass.GetDataSetTable(HelperClass.GetDataSet2(lSQL, HelperClass.PeriodParams(pStartDate, pEndDate))).Rows.Cast<DataRow>().ToList();
        }

        /// <summary>The sum of the amounts of the lines of one kind (Charges, Expenses or Payments).</summary>
        public static decimal Sum(IEnumerable<DataRow> pLines, string pKind)
        {
            // Sums the invoiced part (X.Amount), not the transaction's own amount.
            return pLines.Where(L => SdlData.GetString(L, "Kind") == pKind).Sum(L => SdlData.GetDecimal(L, "Amount"));
        }

        /// <summary>
        /// Writes one row an invoice from pRow: pColumns of its first line, then its charges, expenses, payments and
        /// total (each times pSign), and a total row; answers the next row.
        /// </summary>
        public static int WriteInvoices(ClosedXML pExcel, int pRow, List<DataRow> pLines, string[] pHeadings, Func<DataRow, object[]> pColumns, int pSign)
        {
            // The four amount headings follow pHeadings, so pColumns must answer exactly
            // pHeadings.Length values.
            pRow = pExcel.setColumnHeaders(pRow, pHeadings.Concat(new[] { "Charges", "Expenses", "Payments", "Total" }).ToArray());
            decimal[] lTotals = new decimal[4];
            foreach (var lInvoice in pLines.GroupBy(L => SdlData.GetInt(L, "InvoiceID")))
            {
                // The total sums all lines as stored, so it is charges plus expenses plus payments
                // with their own signs.
                decimal[] lAmounts = { pSign * Sum(lInvoice, "Charges"), pSign * Sum(lInvoice, "Expenses"), pSign * Sum(lInvoice, "Payments"), pSign * lInvoice.Sum(L => SdlData.GetDecimal(L, "Amount")) };
                for (int i = 0; i < 4; i++)
                {
                    lTotals[i] += lAmounts[i];
                }
                pRow = pExcel.setRowValues(pRow, pColumns(lInvoice.First()).Concat(lAmounts.Cast<object>()).ToArray());
            }
            // The heading columns are padded with blanks so the totals line up under the amounts.
            pExcel.setRowValues(pRow, new object[] { "Total" }.Concat(Enumerable.Repeat((object)"", pHeadings.Length - 1)).Concat(lTotals.Cast<object>()).ToArray());
            pExcel.setRowFontBold(pRow);
            // Leaves one blank row after the total row.
            return pRow + 2;
        }

        /// <summary>
        /// Writes each invoice with its heading (number, date, who), a row per item (pGroupBy names the column lines are
        /// summed by: Item, ProductType or TransactionID for every line) and its total; answers the next row.
        /// </summary>
        public static int WriteDetailed(ClosedXML pExcel, int pRow, List<DataRow> pLines, string pGroupBy, bool pCancelled)
        {
            pRow = pExcel.setColumnHeaders(pRow, "Item", "Description", "Quantity", "Tax", "Amount");
            foreach (var lInvoice in pLines.GroupBy(L => SdlData.GetInt(L, "InvoiceID")))
            {
                DataRow lFirst = lInvoice.First();
                // The heading names the account, else the guest.
                pExcel.setCellValue(pRow, 1, "Invoice No. " + lInvoice.Key + " - " + SdlData.GetDate(lFirst, "IssueDate").ToString("dd/MM/yyyy") + " - " +
                    (SdlData.GetString(lFirst, "Account") != "" ? SdlData.GetString(lFirst, "Account") : SdlData.GetString(lFirst, "Guest")) + " - By: " + SdlData.GetString(lFirst, "UserName"));
                pExcel.setRowFontBold(pRow++);
                if (pCancelled)
                {
                    pExcel.setCellValue(pRow++, 1, "Cancelled on " + SdlData.GetDate(lFirst, "CancelDate").ToString("dd/MM/yyyy") + " - By: " + SdlData.GetString(lFirst, "CancelUser") + " - Reason: " + SdlData.GetString(lFirst, "CancelReason"));
                }
                // Lines with an empty pGroupBy value, such as those with no product type, are kept
                // apart by kind and item so they do not merge into one row.
                foreach (var lItem in lInvoice.GroupBy(L => new { Group = SdlData.GetString(L, pGroupBy), Kind = SdlData.GetString(L, pGroupBy) == "" ? SdlData.GetString(L, "Kind") : "", Item = SdlData.GetString(L, pGroupBy) == "" ? SdlData.GetString(L, "Item") : "" }))
                {
                    DataRow lLine = lItem.First();
                    // ProductType groups are labelled with the type, and all others with the first
                    // line's item. Comments show only for a group of one line.
                    pRow = pExcel.setRowValues(pRow, pGroupBy == "ProductType" && lItem.Key.Group != "" ? lItem.Key.Group : SdlData.GetString(lLine, "Item"), lItem.Count() == 1 ? SdlData.GetString(lLine, "Comments") : "",
                        lItem.Sum(L => SdlData.GetInt(L, "Quantity")), lItem.Sum(L => SdlData.GetDecimal(L, "Tax")), lItem.Sum(L => SdlData.GetDecimal(L, "Amount")));
                }
                // The total covers the whole invoice, including expenses and payments.
                pExcel.setRowValues(pRow, "Total", "", "", lInvoice.Sum(L => SdlData.GetDecimal(L, "Tax")), lInvoice.Sum(L => SdlData.GetDecimal(L, "Amount")));
                pExcel.setRowFontBold(pRow);
                pRow += 2;
            }
            return pRow;
        }
    }
}
