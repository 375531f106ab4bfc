/*
 * Lists debtors in credit using one SQL query with two parts. One part gives guest balances per
 * reservation contact, the other balances per debtor account, and each keeps only sums below zero.
 * Every returned row becomes a Folio, Account Name and Balance line, followed by a bold total of
 * the listed balances. The sheet is converted with the current time as both ends of its range.
 */
using System;
using System.Collections.Generic;
using ClosedXML;
using System.Windows.Forms;
using DatabaseHandlers;
using SdlUtils;
using TorteBex.ReportConverter;
using System.Data;
using Structs = SdlUtils.Structs;


namespace TorteBex.Debtors
{
    public class DebtorCreditBalance
    {
        ClosedXML mExcelView;
        int mCol;
        int mRow;
        /// <summary>
        /// Sum of the listed balances; it starts at 0 for a new instance and is only ever added to.
        /// </summary>
        decimal total;

        public Report DebtorCreditBalanceReport()
        {
            string title = "";
            List<string> Header = new List<string>();

            title = "Debtor Credit Balance Report";
            Header.Add("This report generates a list of all debtors that have a credit balance.");         
   
            mExcelView = new ClosedXML("DebtorCreditBalanceReport");
            mCol = 1;
            mRow = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol++, "Folio");

            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 17);
            mExcelView.setCellValue(mRow, mCol++, "Account Name");

            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Balance");           
            mRow++;

            try
            {
                // First part: non-cancelled reservation transactions not on an account, joined to
                // SxReservationContacts on reservation and contact, for reservations departed by
                // now, summed per reservation and contact. Second part: non-cancelled account
                // transactions with no reservation or a departed one, summed per account, with -1
                // as the reservation ID. Both keep only negative sums; ordering by ReservationID
                // puts the -1 account rows first.
                string query = @"SELECT SdTransactions.ReservationID " +
                               @",(SELECT ISNULL(Firstname, '') + ' ' + ISNULL(Lastname, '') " +
                               @"  FROM SdContacts WITH (NOLOCK) " +
                               @"  WHERE SdContacts.ContactID = SxReservationContacts.ContactID) " +
                                @",SUM(amount) " +
                                "FROM SdTransactions WITH (NOLOCK) " +
                                "INNER JOIN SxReservationContacts " +
                                    "ON SdTransactions.ReservationID = SxReservationContacts.ReservationID  " +
                                    "AND SdTransactions.ContactID = SxReservationContacts.ContactID" +
                                " WHERE SdTransactions.ReservationID IS NOT NULL " +
                                " AND Cancel_TransactionID IS NULL and AccountID IS NULL " +
                                " AND ((SELECT DateDepart FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID) <= GETDATE()) " +
                                " GROUP BY SdTransactions.ReservationID,SxReservationContacts.ContactID" +
                                " HAVING(SUM(amount) < 0.00)" +
                                " UNION ALL" +
                                " SELECT -1 " +
                                @", (SELECT name" +
                                @"   FROM SdAccounts WITH (NOLOCK) " +
                                @"   WHERE SdAccounts.AccountID = SdTransactions.AccountID)" +
                                @", SUM(amount) " +
                                @"FROM SdTransactions WHERE AccountID IS NOT NULL " +
                                @"AND Cancel_TransactionID IS NULL " +
                                @"AND ((SdTransactions.ReservationID IS NULL) " +
                                @"OR ((SdTransactions.ReservationID IS NOT NULL) " +
                                @"AND ((SELECT DateDepart FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID=SdTransactions.ReservationID) <= GETDATE()))) " +
                                @"GROUP BY SdTransactions.AccountID " +
                                @"HAVING(SUM(amount) < 0.00) " +
                                @"ORDER BY ReservationID";

                // The query takes no parameters, so this list stays empty.
                List<Structs.DBParam> parameters = new List<Structs.DBParam>();

                DataTable resTable = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(query, parameters));


                if (resTable != null)
                {
                    foreach (DataRow r in resTable.Rows)
                    {
                        // Rows whose sum IsZero treats as zero are skipped, even though HAVING
                        // already requires a negative sum.
                        if (SdlCache.IsZero(SBase.Utils.SQLObjectGetDecimal(r[2])) == false)
                        {
                            int reservationID = SBase.Utils.SQLObjectGetId(r[0]);
                            // The -1 marker from the account part becomes a blank Folio.
                            mExcelView.setCellValue(mRow, 1, (reservationID > 0) ? reservationID.ToString() : "");
                            mExcelView.setCellValue(mRow, 2, SBase.Utils.SQLObjectGetString(r[1]));
                            mExcelView.setCellValue(mRow, 3, SBase.Utils.SQLObjectGetDecimal(r[2]));
                            total += SBase.Utils.SQLObjectGetDecimal(r[2]);
                            mRow++;
                        }
                    }
                }
                // The total row goes right after the last listed row, in the name and balance
                // columns.
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 2, "Total");
                mExcelView.setCellValue(mRow, 3, total);

                return Converter.ConvertFromExcel(mExcelView, title, Header, DateTime.Now, DateTime.Now);
            }
            catch (Exception e)
            {
                throw new Exception(e.Message, e);
            }
        }
    }
}
