/*
 * Finds invoices by building SQL filters from a criteria object, loading each matched ID as an
 * SdhInvoice and, where a name is asked for, filtering in memory by the name that name() derives.
 * Casual invoices come from one query that drops any invoice tied to an account or reservation,
 * directly or through its transactions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DatabaseHandlers;
using SBase;
using SdlUtils.Structs;

namespace SdlUtils
{
    /// <summary>Finding invoices (SdInvoices) and listing them.</summary>
    public partial class SdhInvoiceSearch
    {
        /// <summary>The invoices that the criteria pick, newest first, each with its transactions.</summary>
        public static List<SdhInvoice> SearchInvoices(Criteria pCriteria)
        {
            // A null criteria is replaced by a default one, so the filters below see its default
            // values.
            Criteria lCriteria = pCriteria ?? new Criteria();
            List<string> lWhere = new List<string>();
            if (lCriteria.InvoiceID > 0) lWhere.Add("I.InvoiceID = " + lCriteria.InvoiceID);
            if (lCriteria.AccountID > 0) lWhere.Add("I.AccountID = " + lCriteria.AccountID);
            // Contact and reservation match the invoice itself or any transaction linked to it
            // through SxInvoiceTransaction, which is why the query below left-joins the
            // transactions.
            if (lCriteria.ContactID > 0) lWhere.Add("(I.ContactID = " + lCriteria.ContactID + " OR T.ContactID = " + lCriteria.ContactID + ")");
            if (lCriteria.ReservationID > 0) lWhere.Add("(I.ReservationID = " + lCriteria.ReservationID + " OR T.ReservationID = " + lCriteria.ReservationID + ")");
            if (lCriteria.DateFrom > DateTime.MinValue) lWhere.Add("I.DateCreated >= " + Utils.SQLString(lCriteria.DateFrom.ToString("yyyy-MM-dd"), false));
            // The end day counts in full: one day is added to its date and the comparison is
            // strict, so a DateTo on the 5th at any hour keeps invoices created before the 6th.
            if (lCriteria.DateTo > DateTime.MinValue) lWhere.Add("I.DateCreated < " + Utils.SQLString(lCriteria.DateTo.Date.AddDays(1).ToString("yyyy-MM-dd"), false));
            if (!lCriteria.IncludeCancelled) lWhere.Add("I.IsCancelled = " + DatabaseHandler.SQLBoolean(false));
            // DISTINCT is needed because the joins give one row per linked transaction; without it
            // an invoice would repeat once per transaction.
            List<int> lIDs = PosDb.Rows("SELECT DISTINCT I.InvoiceID FROM SdInvoices I WITH (NOLOCK) LEFT JOIN SxInvoiceTransaction X WITH (NOLOCK) ON X.InvoiceID = I.InvoiceID " +
                                        "LEFT JOIN SdTransactions T WITH (NOLOCK) ON T.TransactionID = X.TransactionID" + (lWhere.Count > 0 ? " WHERE " + String.Join(" AND ", lWhere) : ""),
                                        (D, R) => D.SQLGetId(R, 0));
            List<SdhInvoice> lInvoices = lIDs.OrderByDescending(I => I).Select(I => new SdhInvoice(I)).ToList();
            // The name filter is a case-insensitive substring match on the name that name()
            // derives, not a column, so it runs after every invoice is loaded.
            return String.IsNullOrEmpty(lCriteria.Name) ? lInvoices : lInvoices.Where(I => name(I).IndexOf(lCriteria.Name, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
        }

        /// <summary>
        /// The casual invoices (sales to walk-in guests: the invoice and its transactions are of neither an account nor a reservation)
        /// made from pStartDate to pEndDate (days), newest first.
        /// </summary>
        public static List<SdhInvoice> SearchCasualInvoices(DateTime pStartDate, DateTime pEndDate)
        {
            // NOT EXISTS drops an invoice if any linked transaction carries a reservation or an
            // account, even when the invoice itself has neither.
            return PosDb.Rows("SELECT I.InvoiceID FROM SdInvoices I WITH (NOLOCK) WHERE I.AccountID IS NULL AND I.ReservationID IS NULL AND I.DateCreated >= " + DatabaseHandler.SQLDate(pStartDate.Date) +
                              " AND I.DateCreated < " + DatabaseHandler.SQLDate(pEndDate.Date.AddDays(1)) + " AND NOT EXISTS (SELECT * FROM SxInvoiceTransaction X WITH (NOLOCK) INNER JOIN SdTransactions T " +
                              "WITH (NOLOCK) ON T.TransactionID = X.TransactionID WHERE X.InvoiceID = I.InvoiceID AND (T.ReservationID IS NOT NULL OR T.AccountID IS NOT NULL)) ORDER BY I.InvoiceID DESC",
                              (D, R) => new SdhInvoice(D.SQLGetId(R, 0)));
        }

        /// <summary>The invoices as the search lists them.</summary>
        public static List<SearchInvoicesStruct> GetSearchInvoicesStruct(List<SdhInvoice> pInvoices)
        {
            return (pInvoices ?? new List<SdhInvoice>()).Select(I => new SearchInvoicesStruct()
            {
                InvoiceID = I.InvoiceID, DateCreated = I.DateCreated, Name = name(I), Amount = I.Amount, IsCancelled = I.IsCancelled, Comments = I.Comments
            }).ToList();
        }

        /// <summary>Whom an invoice is for: its account, else the guest of its first transaction's reservation or its contact.</summary>
        static string name(SdhInvoice pInvoice)
        {
            if (pInvoice.AccountID > 0)
            {
                return SdlCache.GetAccountName(pInvoice.AccountID);
            }
            SdhTransaction lFirst = pInvoice.Transactions.FirstOrDefault();
            // Only the first transaction counts: its reservation's guest, else its contact, else
            // an empty string, which an invoice with no transactions also gets.
            return lFirst == null ? "" : lFirst.ReservationID > 0 ? SdhReservation.GetGuestName(lFirst.ReservationID) : lFirst.ContactID > 0 ? SdlContact.GetNameSurname(lFirst.ContactID) : "";
        }
    }
}
