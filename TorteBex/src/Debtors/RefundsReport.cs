/*
 * Builds a two-column refunds report of description and amount, grouped by reservation under a
 * Guest section, a Company section and a grand total. For unprocessed refunds the reservation list
 * comes from SdhReservation.GetRefundReservations. For processed refunds it comes from a SQL query
 * over invoiced transactions of inactive reservations in the chosen period, keeping reservations
 * whose amounts sum to zero. For each listed reservation, the non-cancelled transactions are
 * queried, and lines are written where the payer name matches the guest or account. The shared
 * mRow cursor places each section below the previous one, and the sheet is then converted into a
 * Report.
 */
using DatabaseHandlers;
//using TorteBex.ReportBuilder;
using TorteBex.ReportConverter;
using SdlUtils;
using SdlUtils.Structs;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
//using static SdlUtils.MultiCurrency;

namespace TorteBex.Debtors
{
    public class RefundsReport
    {
        /// <summary>
        /// Workbook for the report being built, created on each call; column 1 carries descriptions
        /// and labels, column 2 amounts.
        /// </summary>
        private ClosedXML mExcelView;
        private int mCol;
        /// <summary>
        /// Next row to write; every section reads and advances it, so the order of sections fixes
        /// the layout.
        /// </summary>
        private int mRow;
        /// <summary>
        /// Period bounds for the processed-refunds query, set only in that branch.
        /// </summary>
        private DateTime mStartDate;
        private DateTime mEndDate;

        /// <summary>
        /// pProcessed and pUnprocessed pick the data source; pGuest, pCompany, pAccount and pAll
        /// pick sections. pPayBy selects one paying account and pRefunds one expense type, and in
        /// the queries built here -1 means no filter for either.
        /// </summary>
        public Report GetRefundsReport(DateTime pStartDate, DateTime pEndDate, bool pProcessed, bool pUnprocessed, bool pAll,
                                       bool pAccount, bool pCompany, bool pGuest, int pPayBy, int pRefunds)
        {
            string lSql = "";
            string lSelectionCriteria;
            string lSql2;
            List<string> lSelection = new List<string>();

            int lReservationID;
            int lConferenceID;
            int lAccountID;
            int lContactID;

            decimal lInvCurrTotal = 0;
            decimal lAccountTotal = 0;
            decimal lGuestTotal = 0;
            decimal lGrandTotal = 0;

            string lDescription = "";
            string lGuest = "";
            string lCompany = "";
            decimal lCurrAmount = 0;
            bool lDisplayName = true;
            bool lReservationWith = false;

            // Starts empty, so if the source yields nothing each chosen section prints only its
            // heading and a zero total.
            List<RefundReservations> lReport = new List<RefundReservations>();
            SdlAccount lAccount = null;

            lSelectionCriteria = "Refunds";
            lSelection.Add("Refunds - " + (pUnprocessed ? "Unprocessed" : "Processed" ));
            lSelection.Add("This report displays all unprocessed refunds based off current information that need to be processed or all refunds processed between the user selected period depending on the display option selected.");
            lSelection.Add("Note: these are all unprocessed/ processed refunds under the Refund Management Function.");

            mExcelView = new ClosedXML("Refunds");

            // Column 1 is left-aligned at width 30; column 2 is right-aligned at width 15 with the
            // currency format.
            mExcelView.setColAlignment(1, HorizontalAlignment.Left);
            mExcelView.setColAlignment(2, HorizontalAlignment.Right);

            mExcelView.setColWidth(1, 30);
            mExcelView.setColWidth(2, 15);
            mExcelView.setColFormat(2, mExcelView.getCurrencyFormat());

            if (pUnprocessed)
            {
                // Unprocessed refunds come from SdhReservation, given the same flags and payer.
                lReport = SdhReservation.GetRefundReservations(pProcessed, pGuest, pCompany, pAccount, pPayBy);
            } 
            else
            {
                // Returns one row per reservation: the summed transaction amount, the reservation
                // ID, the conference reservation ID or -1 when it is not a conference, the contact
                // ID and the agent account ID. Only non-cancelled transactions of inactive
                // reservations are counted, and their invoice must be uncancelled and created
                // within @StartDate..@EndDate.
                lSql = "SELECT SUM(SdTransactions.Amount),(SELECT R.ReservationID FROM SdReservations R " +
                    "WHERE (R.ReservationID = SdTransactions.ReservationID)),(SELECT case when R.IsConference = 1 then R.Conf_ReservationID else -1 end " +
                    "FROM SdReservations R WHERE(R.ReservationID = SdTransactions.ReservationID)),(SELECT R.ContactID FROM SdReservations R " +
                    "WHERE (R.ReservationID = SdTransactions.ReservationID))," +
                    "(SELECT R.Agent_AccountID FROM SdReservations R WHERE (R.ReservationID = SdTransactions.ReservationID))" +
                    " FROM SdTransactions INNER JOIN SdReservations AS SdReservations ON " +
                    "SdReservations.ReservationID=SdTransactions.ReservationID" +
                    "\tINNER JOIN SxInvoiceTransaction AS SxInvoiceTransaction ON " +
                    "SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID" +
                    "  WHERE SdTransactions.Cancel_TransactionID IS NULL AND SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(false) +
                    " AND SxInvoiceTransaction.DateCreated>=@StartDate AND SxInvoiceTransaction.DateCreated<=@EndDate" +
                    " AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false);

                // Guest selection keeps reservations with no agent account. Company or account
                // selection restricts to one agent account only when pPayBy is not -1; otherwise
                // it adds no filter.
                if (pGuest)
                {
                    lSql = lSql + " AND SdReservations.Agent_AccountID IS NULL";
                }
                else if (pCompany || pAccount)
                {
                    if (pPayBy != -1)
                    {
                        lSql = lSql + " AND SdReservations.Agent_AccountID = " + pPayBy.ToString();
                    }
                }

                // Grouping by reservation is what makes column 0 a per-reservation sum.
                lSql = lSql + " GROUP BY SdTransactions.ReservationID";

                // The period runs from midnight on the start date to one second before the
                // following midnight after the end date, so the whole end day is included, up to
                // 23:59:59.
                this.mStartDate = pStartDate.Date;
                this.mEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);

                // Both bounds are passed as DateTime parameters to GetDataSet2.
                List<DBParam> lParameters = new List<DBParam>();
                DBParam lParameter = new DBParam();

                lParameter.Name = "@StartDate";
                lParameter.DBType = DbType.DateTime;
                lParameter.Value = this.mStartDate;

                lParameters.Add(lParameter);

                lParameter = new DBParam();
                lParameter.Name = "@EndDate";
                lParameter.DBType = DbType.DateTime;
                lParameter.Value = this.mEndDate;

                lParameters.Add(lParameter);

                DataTable lOccurrences = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(lSql, lParameters));

                foreach (DataRow lRow in lOccurrences.Rows)
                {
                    RefundReservations lEntry = new RefundReservations();
                    lInvCurrTotal = SBase.Utils.SQLObjectGetDecimal(lRow[0]);
                    // Only reservations whose amounts net to exactly zero are listed, so Balance
                    // is 0 for every entry from this branch.
                    if (lInvCurrTotal == 0)
                    {
                        // Positions follow the SELECT list: 1 reservation, 2 conference, 3
                        // contact, 4 agent account.
                        lReservationID = SBase.Utils.SQLObjectGetId(lRow[1]);
                        lConferenceID = SBase.Utils.SQLObjectGetId(lRow[2]);
                        lContactID = SBase.Utils.SQLObjectGetId(lRow[3]);
                        lAccountID = SBase.Utils.SQLObjectGetId(lRow[4]);

                        lEntry.ReservationID = lReservationID;
                        lEntry.ConferenceID = lConferenceID;
                        lEntry.AccountID = lAccountID;
                        lEntry.ContactID = lContactID;

                        // PaymentBy is the account name when an agent account exists, otherwise
                        // the contact's title, name and surname. Both sections below compare names
                        // against this text.
                        if (lAccountID > 0)
                        {
                            lEntry.PaymentBy = SdlCache.GetAccountName(lAccountID);
                        }
                        else
                        {
                            lEntry.PaymentBy = SdlContact.GetTitleNameSurname(lContactID);
                        }

                        lEntry.Balance = lInvCurrTotal;

                        lReport.Add(lEntry);
                    }
                }
            }

            //Add the details to a report
            mRow = 1;
            decimal lTotalGuestAmount;
            decimal lTotalAmountHeader;

            //First the Guest Refunds if required
            if (pGuest || pAll)
            {
                // Guest heading; when this section runs it is row 1, and mRow then points at row
                // 2.
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Guest");
                mRow++;

                foreach (RefundReservations lReserv in lReport)
                {
                    lTotalGuestAmount = 0;
                    // Only reservations with a contact take part here; an entry that also has an
                    // account is checked again in the Company section.
                    if (lReserv.ContactID > 0)
                    {
                        lDisplayName = true;
                        lReservationWith = false;

                        //Get the refund descriptions and their amount
                        lSql2 = "SELECT Comments,Amount FROM SdTransactions WHERE ReservationID = " + lReserv.ReservationID;
                        // A pRefunds other than -1 limits lines to that expense type; lines are
                        // ordered by comment text.
                        if (pRefunds != -1)
                        {
                            lSql2 = lSql2 + " AND ExpenseTypeID = " + pRefunds;
                        }
                        lSql2 = lSql2 + " AND Cancel_TransactionID IS NULL ORDER BY Comments";

                        DataTable lOccurrence2 = HelperClass.GetDataSetTable(HelperClass.GetDataSet1(lSql2, ""));
                        foreach (DataRow lRow2 in lOccurrence2.Rows)
                        {
                            lGuest = SdlContact.GetTitleNameSurname(lReserv.ContactID);
                            // A line is written only when the payer name equals the guest's name.
                            // A reservation paid by an account therefore adds nothing here, though
                            // its transactions are still fetched.
                            if (lReserv.PaymentBy == lGuest)
                            {
                                lDescription = SBase.Utils.SQLObjectGetString(lRow2[0]);
                                lCurrAmount = SBase.Utils.SQLObjectGetDecimal(lRow2[1]);

                                // Before the first written line of a reservation, a blank row, a
                                // bold "name-reservationID" heading and a Description/Amount
                                // header are written. lDisplayName then turns false so they appear
                                // once.
                                if (lDisplayName)
                                {
                                    mRow++;
                                    mExcelView.setRowFontBold(mRow);
                                    mExcelView.setCellValue(mRow, 1, lGuest + "-" + lReserv.ReservationID.ToString());
                                    mRow++;
                                    mExcelView.setRowFontBold(mRow);
                                    mExcelView.setCellValue(mRow, 1, "Description");
                                    mExcelView.setCellValue(mRow, 2, "Amount");
                                    mRow++;
                                }
                                mExcelView.setCellValue(mRow, 1, lDescription);
                                mExcelView.setCellValue(mRow, 2, lCurrAmount);

                                // Running total for this reservation, used for its Total line and
                                // then added to lGuestTotal.
                                lTotalGuestAmount = lTotalGuestAmount + lCurrAmount;
                                mRow++;
                                
                                lDisplayName = false;
                               lReservationWith = true ;
                            }
                        }
                        //Display the total amount (unprocessed)
                        if (pUnprocessed && lReservationWith) //we added a total at the end so no need if we dont add to it
                        { 
                            // A per-reservation Total line is added only for unprocessed reports,
                            // and only when at least one line was written.
                            mExcelView.setCellAlignment(mRow, 1, HorizontalAlignment.Right);
                            mExcelView.setRowFontBold(mRow);
                            mExcelView.setCellValue(mRow, 1, "Total");
                            mExcelView.setCellValue(mRow, 2, lTotalGuestAmount);
                            mRow++;
                        }
                        //to hold the total guest refund amount
                        lGuestTotal = lGuestTotal + lTotalGuestAmount;
                    }
                }

                //Display grand total amount
                mExcelView.setCellAlignment(mRow, 1, HorizontalAlignment.Right);
                // Total Guests goes on the current row without advancing mRow; the Company
                // section's first increment moves past it.
                mExcelView.setCellValue(mRow, 1, "Total Guests");
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 2, lGuestTotal);
            }

            //Then the Account Refunds
            if (pAccount || pCompany || pAll)
            {
                // When the guest section was skipped mRow is still 1, so this leaves row 1 empty
                // and puts the heading in row 2.
                mRow++;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Company");
                mRow++;
                foreach (RefundReservations lReserv in lReport)
                {
                    lTotalAmountHeader = 0;
                    // Only reservations with an agent account take part here.
                    if (lReserv.AccountID > 0)
                    {
                        lDisplayName = true;

                        //Get the comments and amount for the reservation
                        lSql2 = "SELECT Comments,Amount FROM SdTransactions WHERE ReservationID = " + lReserv.ReservationID;
                        // As in the guest section, a pRefunds other than -1 limits lines to one
                        // expense type.
                        if (pRefunds != -1)
                        {
                            lSql2 = lSql2 + " AND ExpenseTypeID = " + pRefunds;
                        }
                        lSql2 = lSql2 + " AND Cancel_TransactionID IS NULL ORDER BY Comments";

                        DataTable lOccurrence3 = HelperClass.GetDataSetTable(HelperClass.GetDataSet1(lSql2, ""));
                        foreach (DataRow lRow3 in lOccurrence3.Rows)
                            { 
                            // Cleared at the start of each fetched line and set again only if that
                            // line is written.
                            lReservationWith = false;
                            lDescription = SBase.Utils.SQLObjectGetString(lRow3[0]);
                            lCurrAmount = SBase.Utils.SQLObjectGetDecimal(lRow3[1]);

                            lCompany = SdlCache.GetAccountName(lReserv.AccountID);
                            lAccount = new SdlAccount(lReserv.AccountID);
                            // For processed reports the line is filtered by account type. With
                            // pCompany, Patron and Staff accounts are skipped; with pAccount, only
                            // Patron and Staff accounts are kept.
                            if (pProcessed && (pCompany || pAccount))
                            {
                                if ((pCompany && (lAccount.accountTypeID == (int)StructUtils.eAccountType.Patron || lAccount.accountTypeID == (int)StructUtils.eAccountType.Staff)) || (pAccount && lAccount.accountTypeID != (int)StructUtils.eAccountType.Patron && lAccount.accountTypeID != (int)StructUtils.eAccountType.Staff))
                                {
                                    continue;
                                }
                            }
                           
                            // A line is written only when the payer name equals this account's
                            // name.
                            if (lReserv.PaymentBy == lCompany)
                            {
                                // Before the first written line of a reservation, a blank row, a
                                // bold "account-reservationID" heading and a column header are
                                // written; lDisplayName then stops them repeating.
                                if (lDisplayName)
                                {
                                    mRow++;

                                    mExcelView.setRowFontBold(mRow);
                                    mExcelView.setCellValue(mRow, 1, lCompany + "-" + lReserv.ReservationID.ToString());
                                    mRow++;
                                    mExcelView.setRowFontBold(mRow);
                                    mExcelView.setCellValue(mRow, 1, "Description");
                                    mExcelView.setCellValue(mRow, 2, "Amount");
                                    mRow++;
                                }
                                mExcelView.setCellValue(mRow, 1, lDescription);
                                mExcelView.setCellValue(mRow, 2, lCurrAmount);

                                lTotalAmountHeader = lTotalAmountHeader + lCurrAmount;
                                mRow++;
                                
                                lDisplayName = false;
                                lReservationWith = true;
                            }

                        }

                        //display the total amount (unprocessed)
                        if (pUnprocessed && lReservationWith) //we added a total at the end so no need if we dont add to it
                        {
                            // Per-reservation Total line, only for unprocessed reports when the
                            // flag is set after the line loop.
                            mExcelView.setCellAlignment(mRow, 1, HorizontalAlignment.Right);
                            mExcelView.setRowFontBold(mRow);
                            mExcelView.setCellValue(mRow, 1, "Total");
                            mExcelView.setCellValue(mRow, 2, lTotalAmountHeader);
                            mRow++;
                        }
                        //to hold the total company refund amount
                        lAccountTotal = lAccountTotal + lTotalAmountHeader;
                    }
                }
            
                //Display grand total
                mExcelView.setCellAlignment(mRow, 1, HorizontalAlignment.Right);
                // Total Company goes on the current row, and mRow is then advanced, unlike after
                // Total Guests.
                mExcelView.setCellValue(mRow, 1, "Total Company");
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 2, lAccountTotal);
                mRow++;
            }
            //conslidated grand total
            mRow++;
            // The increment above leaves one blank row before Grand Total.
            mExcelView.setCellAlignment(mRow, 1, HorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, 1, "Grand Total");
            mExcelView.setRowFontBold(mRow);

            // Adds both section totals; a skipped section contributes 0.
            lGrandTotal = lAccountTotal + lGuestTotal;

            mExcelView.setCellValue(mRow, 2, lGrandTotal);


            // Unprocessed reports stamp both period ends with the current time. Processed reports
            // use the start date at midnight and pEndDate as passed, not the widened end used in
            // the query.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, lSelectionCriteria, lSelection, pUnprocessed ? DateTime.Now : pStartDate.Date, pUnprocessed ? DateTime.Now : pEndDate);
        }
    }
}
