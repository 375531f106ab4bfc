/*
 * Builds the Retained Credits report. One query fetches unpaid negative retained-credit
 * transactions that sit on an account, have no reservation, are not cancelled and are on no live
 * invoice line. Each row is marked as a guest or company credit, and the rows are written to a
 * ClosedXML sheet in two blocks before Converter.ConvertFromExcel turns the sheet into a Report.
 * Guest rows look up their display name through getGuest, with one database round trip per row,
 * while company rows use the account name the query already returned. The sheet and the row and
 * column cursors are instance fields, so each call recreates the sheet and resets the cursors.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Windows.Forms;
using Database = DatabaseHandlers.DatabaseInterface;
using A = SClasses.SStructures;
using TorteBex.ReportConverter;

namespace TorteBex.Debtors
{
    public class RetainedCredits
    {
        /// <summary>
        /// Sheet being filled; GetRetainedCreditsReport replaces it on every call, so a second call
        /// starts from an empty workbook.
        /// </summary>
        ClosedXML mExcelView;
        /// <summary>
        /// 1-based cell cursor shared by all writing steps; each block resets mCol to 1, but mRow
        /// only grows, so the company block always lands below the guest block.
        /// </summary>
        int mCol, mRow;

        /// <summary>
        /// One query row kept in memory so the list can be walked twice, once for the guest block
        /// and once for the company block.
        /// </summary>
        private struct UnprocessedRetainedCredits
        {
            public int TransactionID;
            /// <summary>
            /// Transaction the credit was retained from; a value of 0 or less keeps the row out of
            /// the guest block.
            /// </summary>
            public int RetainedCreditSrcTransID;
            public DateTime Date;
            public string Description;
            /// <summary>
            /// Account name from the query's subquery; only the company block prints it, and guest
            /// rows show the name from getGuest instead.
            /// </summary>
            public string Guest;
            public decimal Amount;
            public bool IsGuest;
        }

        public Report GetRetainedCreditsReport()
        {
            string reportName;
            List<string> description = new List<string>();

            reportName = "Retained Credits";

            description.Add("This report displays all unprocessed Retained Credits that can still be allocated from a Debtor (venue or company) to a reservation.");

            mExcelView = new ClosedXML(reportName);

            List<UnprocessedRetainedCredits> unprocessedCredits = new List<UnprocessedRetainedCredits>();

            // The loop reads columns by position, so their order matters: 0 TransactionID, 1
            // source transaction, 2 date, 3 comments, 4 account name from the shared accounts
            // table, 5 amount, 6 AccountID. Amount < 0 keeps only credits, and the NOT IN clause
            // drops transactions that already sit on a non-cancelled invoice line.
            DataSet lDataSet = HelperClass.GetDataSet1("SELECT TransactionID, "
                                                            + " RetainedCreditSource_TransactionID, "
                                                            + " DateEffective, Comments, "
                                                            + " (SELECT Name FROM " + SdlUtils.SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE " + SdlUtils.SdlCache.GetSharedTableName("SdAccounts") + ".AccountID=SdTransactions.AccountID), "
                                                            + " Amount, AccountID "
                                                            + " FROM SdTransactions "
                                                            + " WHERE CreditNotePaid =" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false)
                                                            + "	AND Amount < 0"
                                                            + "	AND AccountID IS NOT NULL"
                                                            + "	AND Cancel_TransactionID IS NULL"
                                                            + "	AND ReservationID IS NULL"
                                                            + "	AND ExpenseTypeID = " + ((int)A.ExpenseT.RetainedCredit).ToString()
                                                            + "	AND TransactionID not in (select T.TransactionID from SxInvoiceTransaction T where T.IsCancelled = 0 and T.TransactionID = TransactionID)",
                                                            String.Empty);


            DataTable dt = HelperClass.GetDataSetTable(lDataSet);

            foreach (DataRow row in dt.Rows)
            {
                UnprocessedRetainedCredits urc = new UnprocessedRetainedCredits();
                urc.TransactionID = SBase.Utils.SQLObjectGetId(row[0]);
                urc.RetainedCreditSrcTransID = SBase.Utils.SQLObjectGetId(row[1]);
                urc.Date = SBase.Utils.SQLObjectGetDateTime(row[2]);
                urc.Description = SBase.Utils.SQLObjectGetString(row[3]);
                urc.Guest = SBase.Utils.SQLObjectGetString(row[4]);
                urc.Amount = SBase.Utils.SQLObjectGetDecimal(row[5]);

                //check if coming from a guest or company
                if (urc.RetainedCreditSrcTransID > 0
                    && SBase.Utils.SQLObjectGetId(row[6]) == SdlUtils.SdlCache.ActiveVenue.AccountID)
                {
                    // A credit is a guest credit only when it has a source transaction and is
                    // booked on the active venue's own account; for example, source 0 on the venue
                    // account, or any credit on another account, goes to the company block.
                    urc.IsGuest = true;
                }
                else
                {
                    urc.IsGuest = false;
                }

                unprocessedCredits.Add(urc);
            }

            // Separate running totals, each written on its own block's Total row.
            decimal totalGuest = 0, totalCompany = 0;

            // Layout: row 1 holds the bold Guest caption in column 1, row 2 the headers Date,
            // Description, Guest and Amount, then one row per guest credit, then a Total row.
            mRow = 1;
            mCol = 1;
            //GUESTS WITH

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol, "Guest");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mRow++;

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol, "Date");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            // Column formats set here stay in force for the company block, which reuses the same
            // four columns.
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mCol++;

            mExcelView.setColWidth(mCol, 30);
            mExcelView.setCellValue(mRow, mCol, "Description");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mCol++;

            mExcelView.setColWidth(mCol, 25);
            mExcelView.setCellValue(mRow, mCol, "Guest");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mCol++;

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol, "Amount");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mCol++;
            mRow++;

            // With no credits at all the Total row is skipped and the Company caption follows the
            // header row directly; with credits but none for guests, a Total of 0 is still
            // written.
            if (unprocessedCredits.Count > 0)
            {


                foreach (UnprocessedRetainedCredits urc in unprocessedCredits)
                {
                    if (urc.IsGuest == true)
                    {
                        // The guest name comes from the contact on the source transaction, not
                        // from the account name in the query row.
                        string guest = getGuest(urc.RetainedCreditSrcTransID);
                        mCol = 1;
                        mExcelView.setCellValue(mRow, mCol++, urc.Date);
                        mExcelView.setCellValue(mRow, mCol++, urc.Description);
                        mExcelView.setCellValue(mRow, mCol++, guest);
                        mExcelView.setCellValue(mRow, mCol++, urc.Amount);
                        mRow++;
                        totalGuest += urc.Amount;
                    }
                }

                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 3, "Total");
                // The label goes in column 3 and the sum in column 4 under Amount; the sum is
                // passed as a string, not as a decimal.
                mExcelView.setCellValue(mRow, 4, totalGuest.ToString());
                mRow++;
            }
            //COMPANIES

            mCol = 1;
            // mCol is back at 1, so the company caption and headers reuse columns 1 to 4, while
            // mRow continues from where the guest block ended.
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol, "Company");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mRow++;

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol, "Date");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mCol++;

            mExcelView.setColWidth(mCol, 30);
            mExcelView.setCellValue(mRow, mCol, "Description");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mCol++;

            mExcelView.setColWidth(mCol, 25);
            mExcelView.setCellValue(mRow, mCol, "Company");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mCol++;

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol, "Amount");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mCol++;
            mRow++;

            if (unprocessedCredits.Count > 0)
            {
                foreach (UnprocessedRetainedCredits urc in unprocessedCredits)
                {
                    if (!urc.IsGuest)
                    {
                        mCol = 1;
                        mExcelView.setCellValue(mRow, mCol++, urc.Date);
                        mExcelView.setCellValue(mRow, mCol++, urc.Description);
                        // Company rows show the account name returned by the query.
                        mExcelView.setCellValue(mRow, mCol++, urc.Guest);
                        mExcelView.setCellValue(mRow, mCol++, urc.Amount);
                        mRow++;
                        totalCompany += urc.Amount;
                    }
                }

                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 3, "Total");
                mExcelView.setCellValue(mRow, 4, totalCompany.ToString());
                mRow++;
            }

            // The report takes no date input, so DateTime.Now fills both date arguments and no
            // title list is passed.
            return Converter.ConvertFromExcel(mExcelView, reportName, null, description, DateTime.Now, DateTime.Now, true);
        }

        /// <summary>
        /// Reads the ContactID of the given transaction and returns that contact's name from
        /// SdlContact.GetNameSurname. It returns an empty string when no row matches, and it opens
        /// and disposes a database handler on each call.
        /// </summary>
        private string getGuest(int retainedCreditSrcID)
        {
            string retStr = "";
            string query = "SELECT ContactID FROM SdTransactions WHERE TransactionID = " + retainedCreditSrcID;

            using (Database.IDatabase lDatabase = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
            {
                lDatabase.CreateCommand(query);
                using (DbDataReader myReader = lDatabase.ExecuteReader())
                {
                    // Only the first row returned is used.
                    if (myReader.Read())
                        retStr = SdlUtils.SdlContact.GetNameSurname(myReader.GetInt32(0));
                }
            }

            return retStr;
        }

    }
}
