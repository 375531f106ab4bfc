using System;
using System.Collections.Generic;
using System.Linq;
using DatabaseHandlers;
using SdlUtils.Structs;

namespace SdlUtils
{
    /// <summary>Finding invoices (SdInvoices) and listing them.</summary>
    public partial class SdhInvoiceSearch
    {
        /// <summary>
        /// The casual invoices (sales to walk-in guests: the invoice and its transactions are of neither an account nor a reservation)
        /// made from pStartDate to pEndDate (days), newest first.
        /// </summary>
        public static List<SdhInvoice> SearchCasualInvoices(DateTime pStartDate, DateTime pEndDate)
        {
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
            return lFirst == null ? "" : lFirst.ReservationID > 0 ? SdhReservation.GetGuestName(lFirst.ReservationID) : lFirst.ContactID > 0 ? SdlContact.GetNameSurname(lFirst.ContactID) : "";
        }
    }
}
