/*
 * Lists the transactions on reservations that have a channel and whose effective date falls in the
 * period. Accommodation charges are always included, and payments and extras are ORed into one
 * condition when requested. Each row shows the date, folio, guest, payment-type or product name
 * and amount. The rows are summed into a bold total row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SdlUtils;
using TorteBex.ReportConverter;

namespace TorteBex.Reservations
{
    public class CRSTransactions
    {
        /// <summary>
        /// The transactions effective in the period on the reservations that came from a channel (SdReservations.ChannelID): their
        /// accommodation charges, and the payments and the extras (other charges) where asked for.
        /// </summary>
        public Report CRSTransactionsReport(DateTime pStartDate, DateTime pEndDate, bool pPayments, bool pExtras)
        {
            string lTitle = "CRS Transactions";
            List<string> lDescription = new List<string>()
            {
                "This report generates a list of all accommodation transactions for reservations created by external channels, where the effective date falls between the user specified period.",
                "The option is given to include payments and extras created by these channels."
            };
            // This accommodation test is used twice: as written for charges, and negated to pick
            // out extras.
            string lAccommodation = "T.ProductID IN (SELECT P.ProductID FROM SdlProducts P WITH (NOLOCK) INNER JOIN SdlProductTypes PT WITH (NOLOCK) ON PT.ProductTypeID = P.ProductTypeID WHERE PT.IsAccommodation = 1)";
            string lSQL = "SELECT T.DateEffective, T.ReservationID, T.ProductID, T.PaymentTypeID, T.Amount FROM SdTransactions T WITH (NOLOCK) INNER JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID = T.ReservationID " +
                          "WHERE R.ChannelID IS NOT NULL AND T.Cancel_TransactionID IS NULL" + ReservationBy.Period("T.DateEffective", pStartDate, pEndDate) + " AND (" + lAccommodation +
                          (pPayments ? " OR T.PaymentTypeID IS NOT NULL" : "") + (pExtras ? " OR (T.ProductID IS NOT NULL AND NOT " + lAccommodation + ")" : "") + ") ORDER BY T.DateEffective, T.ReservationID";
            ClosedXML lExcelView = new ClosedXML(lTitle);
            int lRow = 1;
            lExcelView.setColumnHeaders(lRow++, "Date", "Folio", "Guest", "Transaction", "Amount");
            lExcelView.setColFormat(1, "dd/MM/yyyy");
            lExcelView.setColFormat(5, lExcelView.getCurrencyFormat());
            decimal lTotal = 0;
            foreach (DataRow lTransaction in HelperClass.GetDataSetTable(HelperClass.GetDataSet1(lSQL, "")).Rows)
            {
                // A line with a payment type above 0 is named by that payment type, and any other
                // line by its product.
                int lPaymentTypeID = SdlData.GetInt(lTransaction, "PaymentTypeID");
                // The total adds charges and payments with the signs they are stored with.
                lTotal += SdlData.GetDecimal(lTransaction, "Amount");
                lExcelView.setRowValues(lRow++, SdlData.GetDate(lTransaction, "DateEffective"), SdlData.GetInt(lTransaction, "ReservationID"), SdhReservation.GetGuestName(SdlData.GetInt(lTransaction, "ReservationID")),
                    lPaymentTypeID > 0 ? SdlCache.GetPaymentTypeName(lPaymentTypeID) : SdhProducts.GetProductName(SdlData.GetInt(lTransaction, "ProductID")), SdlData.GetDecimal(lTransaction, "Amount"));
            }
            // lRow already points past the last data row, so writing the total at lRow + 1 leaves
            // one blank line.
            lExcelView.setRowFontBold(lRow + 1);
            lExcelView.setRowValues(lRow + 1, null, null, null, "Total :", lTotal);
            lExcelView.adjustToContents();
            return Converter.ConvertFromExcel(lExcelView, lTitle, lDescription, pStartDate, pEndDate);
        }
    }
}
