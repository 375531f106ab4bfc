/*
 * Builds a cash-up management report as a spreadsheet and converts it into a Report whose title
 * names either one date or a date range. For each entry in the cash-up list it writes a column of
 * labels, then writes values beside them, deleting the label rows whose values are zero. When a
 * float was received it adds a cash control block that compares the amounts the user entered with
 * sums read from SdTransactions. The private helpers build SQL, run it through HelperClass and
 * return the sums for one cash-up number or for a list of them. Grand totals, gathered only from
 * the entries that were rendered, are appended when the list holds more than one entry.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using SdlUtils;
using System.Linq;
using TorteBex.ReportConverter;
using static SdlUtils.CashupManagement;
using SdlUtils.Structs;
using ClosedXML.Excel;
using Newtonsoft.Json.Linq;
using SBase;
//using ClosedXMLHelpers;

namespace TorteBex.Cashup
{
    /// <summary>
    /// Holds no state between calls except the constant filter string, so one instance can build
    /// several reports in turn.
    /// </summary>
    public class CashupManagementSummaryReport
    {
        /// <summary>
        /// One grouped row from getAllOtherPayments: a payment type ID, its name from
        /// SdlPaymentTypes and the summed transaction amount for the cash-up or cash-ups asked for.
        /// </summary>
        struct OtherPayments
        {
            public int PaymentID;
            public string Description;
            public decimal Amount;
        }
        /// <summary>
        /// SQL fragment that excludes three expense type IDs from an SdTransactions query; it
        /// begins with " AND" so it can be appended to an existing WHERE clause.
        /// </summary>
        string mExcludeEmployeeCommissionStr = " AND SdTransactions.ExpenseTypeID NOT IN (" + (27).ToString() + "," + (28).ToString() + "," + (29).ToString() + ")";

        /// <summary>
        /// Lays out each entry's block in columns 1 and 2, moving a shared row cursor down the
        /// sheet. Each block starts where the previous one ended plus two blank rows. In summarized
        /// mode only the entries that are not sub-rows are drawn, and CashupNumberIDs supplies the
        /// comma-separated cash-up numbers that the block's queries cover. In single mode
        /// CashupNumberID identifies one cash-up. The finished sheet is handed to
        /// Converter.ConvertFromExcel along with the title list.
        /// </summary>
        public Report GetCashupManagementSummaryReport(List<ManagementUsersData> pCashupList, DateTime pCashupDate, bool pIsSummarizedCashup, DateTime pFromDate, DateTime pToDate)
        {
            List<UserCashupPayments> cashupPayments;
            // The worksheet wrapper that every later layout call writes into; it is the object the
            // converter reads at the end.
            ClosedXML xl = new ClosedXML("Cash-up management");

            // Holds a single title line, which uses pCashupDate in single mode or pFromDate and
            // pToDate in summarized mode.
            List<string> reportTitles = new List<string>();
            if (!pIsSummarizedCashup)
                reportTitles = new List<string> { "Cash-ups for " + pCashupDate.ToShortDateString() };
            else
                reportTitles = new List<string> { "Cash-ups for " + pFromDate.ToShortDateString() + " - " + pToDate.ToShortDateString() };

            // row is the sheet cursor shared by every block and by the totals section. col stays 1
            // for the whole per-entry loop and is moved only while the totals are written.
            int row = 1;
            int col = 1;
            bool first = false;

            // Set from the first entry in single mode and again from every entry by the loop after
            // the main one; no later code in this method reads them.
            int cashupID = -1, userID = -1;

            // Set only in single mode and kept across iterations. getAllOtherPayments and the cash
            // control queries use it as the one cash-up number for the current block.
            int cashupNumberID = 0;
            // startRow marks the top row of the current block, so values can be written back down
            // beside the labels that were just laid out.
            int startRow = 0;

            xl.setColWidth(1, 20);
            xl.setColWidth(2, 20);
            xl.setColWidth(3, 20);
            xl.setColAlignment(1, HorizontalAlignment.Left);
            xl.setColAlignment(2, HorizontalAlignment.Right);
            startRow = row;

            // Grand totals, added to only for entries that are actually drawn, so sub-rows in
            // summarized mode do not count twice. They feed the totals section after the loop.
            decimal totalSales = 0, totalExpenses = 0, totalReturns = 0, totalRevenue = 0, totalPosted = 0, totalPostedExpenses = 0, totalCash = 0, totalPayouts = 0, totalCashOnHand = 0, totalCreditCard = 0, totalBank = 0, totalOtherTotal = 0, totalPayments = 0, totalPostedPayments = 0, totalGratuities = 0, totalPostedGratuities = 0, totalBalance = 0, totalCommission = 0, totalFloatReceived = 0, totalCashUp = 0, totalOver =0;

            foreach (ManagementUsersData cashup in pCashupList)
            {
                // Fresh for each entry and filled only in summarized mode, from the entry's
                // comma-separated cash-up numbers.
                List<int> _CashupIDs = new List<int>();
                // In single mode every entry is drawn. In summarized mode sub-rows are skipped,
                // because their figures are assumed to be part of a parent row.
                if (!cashup.SubRow || !pIsSummarizedCashup)
                {
                    if (!pIsSummarizedCashup)
                        getCashUpDate(cashupID, false);
                    // Runs once, on the first drawn entry, to pin startRow to the current cursor.
                    if (!first)
                    {
                        first = true;
                        if (!pIsSummarizedCashup)
                        {
                            cashupID = cashup.CashupNumberID;
                            userID = cashup.UserID;
                        }
                        startRow = row;
                    }
                    // The labels go down column col, one row each, in the same order as the values
                    // written below. That order must match exactly, because any zero value deletes
                    // its label row.
                    xl.setColWidth(col, 20);
                    xl.setRowFontBold(row);
                    xl.setColAlignment(1, HorizontalAlignment.Left);
                    xl.setColAlignment(2, HorizontalAlignment.Right);
                    xl.setCellValue(row++, col, "ID:");
                    xl.setCellValue(row++, col, "Nr:");
                    // The time format is set on the Time label row before the label is written;
                    // the date and time value later gets its own format in column 2.
                    xl.setCellFormat(row, col, "HH:mm:ss");
                    xl.setCellValue(row++, col, "Time:");
                    xl.setCellValue(row++, col, "Sales");
                    xl.setCellValue(row++, col, "Expenses");
                    xl.setCellValue(row++, col, "Returns");
                    xl.setCellValue(row++, col, "Revenue");
                    xl.setCellValue(row++, col, "Total Posted Sales");
                    xl.setCellValue(row++, col, "Posted Expenses");
                    xl.setCellValue(row++, col, "Cash");
                    xl.setCellValue(row++, col, "Payout");
                    xl.setCellValue(row++, col, "Cash On Hand");
                    xl.setCellValue(row++, col, "Credit Card");
                    xl.setCellValue(row++, col, "Transfer");
                    xl.setCellValue(row++, col, "Other Total Payments");
                    xl.setCellValue(row++, col, "Total Payments");
                    xl.setCellValue(row++, col, "Posted Payments");
                    xl.setCellValue(row++, col, "Gratuities");
                    xl.setCellValue(row++, col, "Posted Gratuities");
                    xl.setCellValue(row++, col, "Balance");
                    xl.setCellValue(row++, col, "Employee Commissions");

                    // Convert.ToDecimal is used on every field, so a field that holds a value that
                    // cannot be converted throws and stops the whole report.
                    totalSales += Convert.ToDecimal(cashup.Sales);
                    totalPosted += Convert.ToDecimal(cashup.Posting);
                    totalExpenses += Convert.ToDecimal(cashup.Expenses);
                    totalReturns += Convert.ToDecimal(cashup.Returns);
                    totalRevenue += Convert.ToDecimal(cashup.Revenue);
                    totalCash += Convert.ToDecimal(cashup.Cash);
                    totalCreditCard += Convert.ToDecimal(cashup.CreditCard);
                    totalBank += Convert.ToDecimal(cashup.Transfer);
                    totalOtherTotal += Convert.ToDecimal(cashup.OtherTotalPayment);
                    totalPayouts += Convert.ToDecimal(cashup.Payout);
                    totalGratuities += Convert.ToDecimal(cashup.Grautities);
                    totalBalance += Convert.ToDecimal(cashup.Balance);
                    totalCommission += Convert.ToDecimal(cashup.EmployeeCommissions);
                    totalCashOnHand += Convert.ToDecimal(cashup.CashOnHand);
                    totalPostedExpenses += Convert.ToDecimal(cashup.PostedExpenses);
                    totalPostedGratuities += Convert.ToDecimal(cashup.GratuitiesPosted);
                    totalPostedPayments += Convert.ToDecimal(cashup.PostedPayments);
                    totalPayments += Convert.ToDecimal(cashup.TotalPayments);
                    totalFloatReceived += Convert.ToDecimal(cashup.floatReceived);
                    totalCashUp += Convert.ToDecimal(cashup.cashupTotal);
                    totalOver += Convert.ToDecimal(cashup.Over);

                    // Rewinds to the block's first label row so each value lands beside its label
                    // in column 2.
                    row = startRow;
                    xl.setColAlignment(1, HorizontalAlignment.Left);
                    xl.setColAlignment(2, HorizontalAlignment.Right);
                    xl.setColWidth(2, 20);
                    // The user name goes in the row labelled "ID:".
                    xl.setCellValue(row++, 2, cashup.User);

                    if (!pIsSummarizedCashup)
                    {
                        // In single mode the Nr row shows the one cash-up number, which is also
                        // kept for the payment queries further down.
                        xl.setCellValue(row++, 2, cashup.CashupNumberID);
                        cashupNumberID = cashup.CashupNumberID;
                    }
                    else
                    {
                        // In summarized mode the Nr row shows the raw comma list. It is then
                        // parsed into integers, for example "12,15" becomes [12, 15]; a blank or
                        // non-numeric piece makes int.Parse throw.
                        xl.setCellValue(row++, 2, cashup.CashupNumberIDs);
                        _CashupIDs = cashup.CashupNumberIDs.Split(',').ToList().Select(int.Parse).ToList();
                    }
                    xl.setCellFormat(row, 2, "dd/MM/yyyy HH:mm:ss");
                    xl.setCellValue(row++, 2, cashup.CashupDate);

                    // Zero values are hidden by deleting their label row instead of moving the
                    // cursor. The next label then moves up into the same row, and the next value
                    // is written there. For example, if Expenses is 0, the "Expenses" row is
                    // removed, "Returns" moves up into it, and row still points at that row.
                    if (!Convert.ToDecimal(cashup.Sales).IsZero())
                        xl.setCellValue(row++, 2, Convert.ToDecimal(cashup.Sales));
                    else
                        xl.DeleteRow(row);

                    if (!Convert.ToDecimal(cashup.Expenses).IsZero())
                        xl.setCellValue(row++, 2, Convert.ToDecimal(cashup.Expenses));
                    else
                        xl.DeleteRow(row);

                    if (!Convert.ToDecimal(cashup.Returns).IsZero())
                        xl.setCellValue(row++, 2, Convert.ToDecimal(cashup.Returns));
                    else
                        xl.DeleteRow(row);

                    if (!Convert.ToDecimal(cashup.Revenue).IsZero())
                        xl.setCellValue(row++, 2, Convert.ToDecimal(cashup.Revenue));
                    else
                        xl.DeleteRow(row);

                   // The Posting value belongs to the "Total Posted Sales" label, the eighth in
                   // the list.
                   if (!Convert.ToDecimal(cashup.Posting).IsZero())
                        xl.setCellValue(row++, 2, Convert.ToDecimal(cashup.Posting));
                   else
                       xl.DeleteRow(row);

                   if (!Convert.ToDecimal(cashup.PostedExpenses).IsZero())
                        xl.setCellValue(row++, 2, Convert.ToDecimal(cashup.PostedExpenses));
                   else
                       xl.DeleteRow(row);

                   if (!Convert.ToDecimal(cashup.Cash).IsZero())
                        xl.setCellValue(row++, 2, Convert.ToDecimal(cashup.Cash));
                   else
                       xl.DeleteRow(row);

                   if (!Convert.ToDecimal(cashup.Payout).IsZero())
                        xl.setCellValue(row++, 2, Convert.ToDecimal(cashup.Payout));
                   else
                       xl.DeleteRow(row);

                   // Cash On Hand is shown here only when no float was received; with a float, the
                   // cash control block below shows cash on hand instead.
                   if (!Convert.ToDecimal(cashup.CashOnHand).IsZero() && Convert.ToDecimal(cashup.floatReceived) == 0)
                        xl.setCellValue(row++, 2, Convert.ToDecimal(cashup.CashOnHand));
                   else
                       xl.DeleteRow(row);

                   if (!Convert.ToDecimal(cashup.CreditCard).IsZero())
                        xl.setCellValue(row++, 2, Convert.ToDecimal(cashup.CreditCard));
                   else
                       xl.DeleteRow(row);

                   if (!Convert.ToDecimal(cashup.Transfer).IsZero())
                       xl.setCellValue(row++, 2, Convert.ToDecimal(cashup.Transfer));
                   else
                       xl.DeleteRow(row);

                   // A non-zero other-payments total is broken down by payment type instead of
                   // being shown as one figure. The "Other Total Payments" label row is reused for
                   // the first type.
                   if (!Convert.ToDecimal(cashup.OtherTotalPayment).IsZero())
                   {
                       // Uses cashupNumberID in single mode and the parsed list in summarized
                       // mode. The helper builds and returns a new list, empty when the query
                       // finds no rows.
                       List<OtherPayments> othpay = getAllOtherPayments(cashupNumberID, pIsSummarizedCashup, _CashupIDs);
                       if (othpay != null)
                       {
                           // set a number so if this multiple payment types have an amount it will insert a new row above
                           // if it is not the first payment type.
                           bool use = true;

                           // A type is written only if it is also found in SdlCache.PaymentTypes
                           // and its summed amount is not zero, so a type missing from the cache
                           // is left out.
                           foreach (OtherPayments oth in othpay)
                           {
                               foreach (SdlPaymentType paytype in SdlCache.PaymentTypes)
                               {
                                   if (oth.PaymentID == paytype.PaymentTypeID && !(oth.Amount).IsZero())
                                   {
                                       // The first matching type overwrites the label row itself.
                                       // Each later type inserts a fresh row above the cursor,
                                       // which pushes the remaining labels down. For example,
                                       // three types fill the old label row plus two inserted
                                       // rows, and the "Total Payments" label ends up directly
                                       // below them.
                                       if (!use)
                                           xl.InsertRowsAbove((row), 1);

                                       use = false;
                                       // Here the type's description replaces the label in column
                                       // col (1), and its amount goes in the next column.
                                       xl.setCellValue(row, col, oth.Description);
                                       xl.setCellValue(row, col + 1, oth.Amount);
                                       row = row + 1;
                                   }
                               }
                           }
                       }
                   }
                   else
                       xl.DeleteRow(row);

                   if (!Convert.ToDecimal(cashup.TotalPayments).IsZero())
                        xl.setCellValue(row++, 2, Convert.ToDecimal(cashup.TotalPayments));
                    else
                        xl.DeleteRow(row);

                   if (!Convert.ToDecimal(cashup.PostedPayments).IsZero())
                        xl.setCellValue(row++, 2, Convert.ToDecimal(cashup.PostedPayments));
                    else
                        xl.DeleteRow(row);

                    if (!Convert.ToDecimal(cashup.Grautities).IsZero())
                        xl.setCellValue(row++, 2, Convert.ToDecimal(cashup.Grautities));
                    else
                        xl.DeleteRow(row);

                   if (!Convert.ToDecimal(cashup.GratuitiesPosted).IsZero())
                        xl.setCellValue(row++, 2, Convert.ToDecimal(cashup.GratuitiesPosted));
                   else
                       xl.DeleteRow(row);

                   // Balance is always written, even when it is zero. It is Revenue +
                   // TotalPayments + Gratuities - (Posting + PostedExpenses + PostedPayments +
                   // GratuitiesPosted). For example, with 500 + 200 + 30 - (100 + 20 + 50 + 10),
                   // it shows 550.
                   xl.setCellValue(row++, 2, Convert.ToDecimal(cashup.Revenue) + Convert.ToDecimal(cashup.TotalPayments) + Convert.ToDecimal(cashup.Grautities) - (Convert.ToDecimal(cashup.Posting) + Convert.ToDecimal(cashup.PostedExpenses) + Convert.ToDecimal(cashup.PostedPayments) + Convert.ToDecimal(cashup.GratuitiesPosted)));
                    
                    // The test is reversed compared with the rows above, but it has the same
                    // effect: a zero value deletes the "Employee Commissions" label row.
                    if (Convert.ToDecimal(cashup.EmployeeCommissions).IsZero())
                        xl.DeleteRow(row);
                    else
                        xl.setCellValue(row++, 2, Convert.ToDecimal(cashup.EmployeeCommissions));

                    // The cash control section appears only when a float was received. It follows
                    // directly below the last value row.
                    if (Convert.ToDecimal(cashup.floatReceived) != 0)
                    {
                        // These running totals are reset for every entry, so Total and Difference
                        // describe only the current block.
                        decimal totUserEntered = 0, totComputerEntered = 0, amount = 0;
                        if (!pIsSummarizedCashup)
                        {
                            // The list loaded here holds the amounts the user entered for this one
                            // cash-up; if the call returns null, the section is skipped.
                            cashupPayments = CashupPayments.LoadUserCashPayments(Convert.ToInt32(cashupNumberID), false);
                            if (cashupPayments != null)
                            {
                                // One blank row is left before the bold "Cash Control" heading.
                                row = row + 1;
                                xl.setRowFontBold(row);
                                xl.setCellValue(row, 1, "Cash Control");
                                row = row + 1;
                                // The float is always shown as a negative amount, whatever its
                                // stored sign; for example, 200 or -200 both show as -200.
                                if (-Math.Abs(Convert.ToDecimal(cashup.floatReceived)) != 0)
                                {
                                    xl.setCellValue(row, 1, "Float Received");
                                    xl.setCellFormat(row, 2, xl.getCurrencyFormat());
                                    xl.setCellValue(row, 2, (-Math.Abs(Convert.ToDecimal(cashup.floatReceived))));
                                    row = row + 1;
                                }
                                decimal userCashAmount, userPayoutAmount, computerCashAmount, computerPayoutAmount;
                                // Reads the user-entered cash and payout totals and the matching
                                // sums from SdTransactions for this cash-up.
                                getComputerUserValues(cashupNumberID, false, out userCashAmount, out userPayoutAmount, out computerCashAmount, out computerPayoutAmount);

                                // The user's cash on hand is cash plus payout. For example, cash
                                // 300 and payout -50 give 250.
                                decimal ukUserCash = 0;
                                if (userCashAmount != 0 || userPayoutAmount != 0)
                                {
                                    ukUserCash = userCashAmount + userPayoutAmount;
                                }
                                if (!(userCashAmount).IsZero())
                                {
                                    xl.setCellValue(row, 1, "Cash");
                                    xl.setCellFormat(row, 2, xl.getCurrencyFormat());
                                    xl.setCellValue(row, 2, userCashAmount.ToString());
                                    row = row + 1;
                                }
                                if (!(userPayoutAmount).IsZero())
                                {
                                    xl.setCellValue(row, 1, "Payout");
                                    xl.setCellFormat(row, 2, xl.getCurrencyFormat());
                                    xl.setCellValue(row, 2, userPayoutAmount.ToString());
                                    row = row + 1;
                                }
                                if (ukUserCash != 0)
                                {
                                    xl.setCellValue(row, 1, "Cash On Hand");
                                    xl.setCellFormat(row, 2, xl.getCurrencyFormat());
                                    xl.setCellValue(row, 2, ukUserCash.ToString());
                                    row = row + 1;
                                }

                                decimal computerTotal = 0;

                                if (computerCashAmount != 0 || computerPayoutAmount != 0)
                                {
                                    computerTotal = computerCashAmount + computerPayoutAmount;
                                }

                                // Compares absolute values, so signs from the different sources do
                                // not matter. For example, user 250 against a computer total of
                                // -270 gives -20, which is labelled "Short:" and written as 20; a
                                // positive difference is labelled "Over:" and written as a
                                // negative number.
                                var shortover = Math.Abs(ukUserCash) - Math.Abs(computerTotal);
                                if (shortover != 0)
                                {
                                    if (shortover < 0)
                                    {
                                        xl.setCellValue(row, 1, "Short:");
                                    }

                                    else if (shortover > 0)
                                    {
                                        xl.setCellValue(row, 1, "Over:");
                                    }
                                    xl.setCellFormat(row, 2, xl.getCurrencyFormat());
                                    xl.setCellValue(row, 2, (-shortover).ToString());
                                    row = row + 1;
                                }

                                // One blank row is left before the three-column table that
                                // compares each payment type's user-entered amount with the amount
                                // the computer summed.
                                row = row + 1;
                                xl.setRowFontBold(row);
                                xl.setCellValue(row, col, "Float Declared");
                                xl.setCellValue(row, col + 1, "User Entered");
                                xl.setCellValue(row, col + 2, "Computer");
                                row += 1;

                                // Each user-entered line becomes one table row. Lines with a
                                // positive type ID are matched against the cached payment types,
                                // and lines with a negative ID are priced by name through
                                // getClosedToAmount.
                                foreach (UserCashupPayments cashupPayment in cashupPayments)
                                {
                                    // The "Total Cash on Hand" line is left out of the table and
                                    // of the user total, because cash on hand is already shown
                                    // above.
                                    if (cashupPayment.Name != "Total Cash on Hand")
                                    {
                                        if (cashupPayment.PaymentTypeID > 0)
                                        {
                                            foreach (SdlPaymentType paytype in SdlCache.PaymentTypes)
                                            {
                                                if (cashupPayment.PaymentTypeID == paytype.PaymentTypeID)
                                                {
                                                    amount = getPaymentAmount(paytype.PaymentTypeID, Convert.ToInt32(cashupNumberID));

                                                    // A row is drawn when either side is non-zero. Only
                                                    // the computer amounts of drawn rows are added to
                                                    // the computer total.
                                                    if (!amount.IsZero() || !(cashupPayment.Amount).IsZero())
                                                    {
                                                        xl.setCellValue(row, 1, cashupPayment.Name);
                                                        xl.setCellFormat(row, 2, xl.getCurrencyFormat());
                                                        xl.setCellValue(row, 2, cashupPayment.Amount);
                                                        xl.setCellFormat(row, 3, xl.getCurrencyFormat());
                                                        xl.setCellValue(row, 3, amount);
                                                        totComputerEntered += amount;
                                                        row = row + 1;
                                                    }
                                                }
                                            }
                                        }
                                        if (cashupPayment.PaymentTypeID < 0)
                                        {
                                            // Negative IDs mark the named lines "Closed to
                                            // Account", "Closed to Reservation" and "Float
                                            // Amount"; any other name returns 0.
                                            amount = getClosedToAmount(cashupPayment.Name, Convert.ToInt32(cashupNumberID));

                                            if (!amount.IsZero() || !(cashupPayment.Amount).IsZero())
                                            {
                                                xl.setCellValue(row, 1, cashupPayment.Name);
                                                xl.setCellFormat(row, 2, xl.getCurrencyFormat());
                                                xl.setCellValue(row, 2, cashupPayment.Amount);
                                                xl.setCellFormat(row, 3, xl.getCurrencyFormat());
                                                xl.setCellValue(row, 3, amount);
                                                totComputerEntered += amount;
                                                row = row + 1;
                                            }
                                        }
                                        // Every line's amount counts toward the user total,
                                        // including lines that drew no row, such as those with
                                        // type ID 0.
                                        totUserEntered += cashupPayment.Amount;
                                    }
                                }
                                // The Total row shows both column sums. Difference, below it, is
                                // user minus computer; for example, 500 user and 480 computer show
                                // 20.
                                xl.setRowFontBold(row);
                                xl.setCellFormat(row, col + 1, xl.getCurrencyFormat());
                                xl.setCellFormat(row, col + 2, xl.getCurrencyFormat());
                                xl.setCellValue(row, col, "Total");
                                xl.setCellValue(row, col + 1, totUserEntered);
                                xl.setCellValue(row, col + 2, totComputerEntered);
                                row = row + 1;
                                xl.setRowFontBold(row);
                                xl.setCellFormat(row, col + 1, xl.getCurrencyFormat());
                                xl.setCellValue(row, col, "Difference");
                                xl.setCellValue(row, col + 1, ((totUserEntered - totComputerEntered)));
                            }
                        }
                        else
                        {
                            // In summarized mode the user-entered amounts are loaded for the whole
                            // list of cash-up numbers at once.
                            cashupPayments = CashupPayments.LoadCashupManagementPayments(_CashupIDs);
                            if (cashupPayments != null)
                            {
                                row = row + 1;
                                xl.setRowFontBold(row);
                                xl.setCellValue(row, 1, "Cash Control");
                                row = row + 1;
                                if (-Math.Abs(Convert.ToDecimal(cashup.floatReceived)) != 0)
                                {
                                    xl.setCellValue(row, 1, "Float Received");
                                    xl.setCellFormat(row, 2, xl.getCurrencyFormat());
                                    xl.setCellValue(row, 2, (-Math.Abs(Convert.ToDecimal(cashup.floatReceived))));
                                    row = row + 1;
                                }
                                // User and computer cash and payout are summed one cash-up at a
                                // time over the parsed list. The Short and Over logic after this
                                // works exactly as it does in single mode.
                                decimal userCashAmount = 0, userPayoutAmount = 0, computerCashAmount = 0, computerPayoutAmount = 0;
                                foreach (int con in _CashupIDs)
                                {
                                    decimal userCashAmountCashup, userPayoutAmountCashup, computerCashAmountCashup, computerPayoutAmountCashup;
                                    getComputerUserValues(con, false, out userCashAmountCashup, out userPayoutAmountCashup, out computerCashAmountCashup, out computerPayoutAmountCashup);

                                    userCashAmount += userCashAmountCashup;
                                    userPayoutAmount += userPayoutAmountCashup;
                                    computerCashAmount += computerCashAmountCashup;
                                    computerPayoutAmount += computerPayoutAmountCashup;
                                }
                              
                                decimal ukUserCash = 0;
                                if (userCashAmount != 0 || userPayoutAmount != 0)
                                {
                                    ukUserCash = userCashAmount + userPayoutAmount;
                                }
                                if (!(userCashAmount).IsZero())
                                {
                                    xl.setCellValue(row, 1, "Cash");
                                    xl.setCellFormat(row, 2, xl.getCurrencyFormat());
                                    xl.setCellValue(row, 2, userCashAmount.ToString());
                                    row = row + 1;
                                }
                                if (!(userPayoutAmount).IsZero())
                                {
                                    xl.setCellValue(row, 1, "Payout");
                                    xl.setCellFormat(row, 2, xl.getCurrencyFormat());
                                    xl.setCellValue(row, 2, userPayoutAmount.ToString());
                                    row = row + 1;
                                }
                                if (ukUserCash != 0)
                                {
                                    xl.setCellValue(row, 1, "Cash On Hand");
                                    xl.setCellFormat(row, 2, xl.getCurrencyFormat());
                                    xl.setCellValue(row, 2, ukUserCash.ToString());
                                    row = row + 1;
                                }

                                decimal computerTotal = 0;

                                if (computerCashAmount != 0 || computerPayoutAmount != 0)
                                {
                                    computerTotal = computerCashAmount + computerPayoutAmount;
                                }

                                var shortover = Math.Abs(ukUserCash) - Math.Abs(computerTotal);
                                if (shortover != 0)
                                {
                                    if (shortover < 0)
                                    {
                                        xl.setCellValue(row, 1, "Short:");
                                    }

                                    else if (shortover > 0)
                                    {
                                        xl.setCellValue(row, 1, "Over:");
                                    }
                                    xl.setCellFormat(row, 2, xl.getCurrencyFormat());
                                    xl.setCellValue(row, 2, (-shortover).ToString());
                                    row = row + 1;
                                }

                                row = row + 1;
                                xl.setRowFontBold(row);
                                xl.setCellValue(row, col, "Float Declared");
                                xl.setCellValue(row, col + 1, "User Entered");
                                xl.setCellValue(row, col + 2, "Computer");
                                row += 1;

                                // Unlike single mode, this table has no "Total Cash on Hand"
                                // filter, so that line is drawn and counted if it appears in the
                                // loaded list.
                                foreach (UserCashupPayments cashupPayment in cashupPayments)
                                {
                                    if (cashupPayment.PaymentTypeID > 0)
                                    {
                                        foreach (SdlPaymentType paytype in SdlCache.PaymentTypes)
                                        {
                                            if (cashupPayment.PaymentTypeID == paytype.PaymentTypeID)
                                            {
                                                // Computer amounts are queried for the whole cash-up
                                                // list with an IN clause instead of once per
                                                // cash-up.
                                                amount = getCashupManagementPaymentAmount(paytype.PaymentTypeID, _CashupIDs);

                                                if (!amount.IsZero() || !(cashupPayment.Amount).IsZero())
                                                {
                                                    xl.setCellValue(row, col, cashupPayment.Name);
                                                    xl.setCellFormat(row, col + 1, xl.getCurrencyFormat());
                                                    xl.setCellValue(row, col + 1, cashupPayment.Amount);
                                                    xl.setCellFormat(row, col + 2, xl.getCurrencyFormat());
                                                    xl.setCellValue(row, col + 2, amount);
                                                    totComputerEntered += amount;
                                                    row = row + 1;
                                                }
                                            }
                                        }
                                    }
                                    if (cashupPayment.PaymentTypeID < 0)
                                    {
                                        // Closed-to and float amounts also cover the whole list;
                                        // the name decides which query runs.
                                        amount = getCashupManagementClosedToAmount(cashupPayment.Name, _CashupIDs);

                                        if (!amount.IsZero() || !(cashupPayment.Amount).IsZero())
                                        {
                                            xl.setCellValue(row, col, cashupPayment.Name);
                                            xl.setCellFormat(row, col + 1, xl.getCurrencyFormat());
                                            xl.setCellValue(row, col + 1, cashupPayment.Amount);
                                            xl.setCellFormat(row, col + 2, xl.getCurrencyFormat());
                                            xl.setCellValue(row, col + 2, amount);
                                            totComputerEntered += amount;
                                            row = row + 1;
                                        }
                                    }
                                    totUserEntered += cashupPayment.Amount;
                                }
                                xl.setRowFontBold(row);
                                xl.setCellFormat(row, col + 1, xl.getCurrencyFormat());
                                xl.setCellFormat(row, col + 2, xl.getCurrencyFormat());
                                xl.setCellValue(row, col, "Total");
                                xl.setCellValue(row, col + 1, totUserEntered);
                                xl.setCellValue(row, col + 2, totComputerEntered);
                                row = row + 1;
                                xl.setRowFontBold(row);
                                xl.setCellFormat(row, col + 1, xl.getCurrencyFormat());
                                xl.setCellValue(row, col, "Difference");
                                xl.setCellValue(row, col + 1, ((totUserEntered - totComputerEntered)));
                            }
                        }
                    }
                    // Leaves one blank row after the block, and the next block's labels start
                    // below it.
                    row = row + 2;
                    startRow = row;
                }
            }
            // When this loop ends, cashupID and userID hold the values from the last entry in the
            // list, whether or not it was drawn.
            foreach (ManagementUsersData cashup in pCashupList)
            {
                cashupID = cashup.CashupNumberID;
                userID = cashup.UserID;
            }

            xl.setColAlignment(1, HorizontalAlignment.Left);
            xl.setColAlignment(2, HorizontalAlignment.Right);

            // The count includes sub-rows, so a summarized list with one parent and one sub-row
            // still gets a totals section.
            if (pCashupList.Count > 1)
            {
                // Each total row is written only when it is non-zero. col++ puts the label in
                // column 1 and the value in column 2, then col is set back to 1 and row moves
                // down.
                if (totalSales != 0)
                {
                    xl.setCellValue(row, col++, "Total Sales");
                    xl.setCellValue(row, col, totalSales);
                    xl.setCellFormat(row, col, xl.getCurrencyFormat());
                    xl.setRowFontBold(row);
                    col = 1;
                    row = row + 1;
                }
                if (totalPosted != 0)
                {
                    xl.setCellValue(row, col++, "Total Posting");
                    // Total Posting is shown with its sign flipped, unlike the per-entry Posting
                    // value.
                    xl.setCellValue(row, col, (-totalPosted));
                    xl.setCellFormat(row, col, xl.getCurrencyFormat());
                    xl.setRowFontBold(row);
                    col = 1;
                    row = row + 1;
                }
                if (totalExpenses != 0)
                {
                    xl.setCellValue(row, col++, "Total Expenses");
                    xl.setCellValue(row, col, totalExpenses);
                    xl.setCellFormat(row, col, xl.getCurrencyFormat());
                    xl.setRowFontBold(row);
                    col = 1;
                    row = row + 1;
                }
                if (totalReturns != 0)
                {
                    xl.setCellValue(row, col++, "Total Returns");
                    xl.setCellValue(row, col, totalReturns);
                    xl.setCellFormat(row, col, xl.getCurrencyFormat());
                    xl.setRowFontBold(row);
                    col = 1;
                    row = row + 1;
                }
                if (totalPostedExpenses != 0)
                {
                    xl.setCellValue(row, col++, "Total Posted Expenses");
                    xl.setCellValue(row, col, totalPostedExpenses);
                    xl.setCellFormat(row, col, xl.getCurrencyFormat());
                    xl.setRowFontBold(row);
                    col = 1;
                    row = row + 1;
                }
                if (totalRevenue != 0)
                {
                    xl.setCellValue(row, col++, "Total Revenue");
                    xl.setCellValue(row, col, totalRevenue);
                    xl.setCellFormat(row, col, xl.getCurrencyFormat());
                    xl.setRowFontBold(row);
                    col = 1;
                    row = row + 1;
                }
                if (totalCash != 0)
                {
                    xl.setCellValue(row, col++, "Total Cash");
                    xl.setCellValue(row, col, totalCash);
                    xl.setCellFormat(row, col, xl.getCurrencyFormat());
                    xl.setRowFontBold(row);
                    col = 1;
                    row = row + 1;
                }
                if (totalCreditCard != 0)
                {
                    xl.setCellValue(row, col++, "Total Credit Card");
                    xl.setCellValue(row, col, totalCreditCard);
                    xl.setCellFormat(row, col, xl.getCurrencyFormat());
                    xl.setRowFontBold(row);
                    col = 1;
                    row = row + 1;
                }
                if (totalOtherTotal != 0)
                {
                    xl.setCellValue(row, col++, "Other Total Payments");
                    xl.setCellValue(row, col, totalOtherTotal);
                    xl.setCellFormat(row, col, xl.getCurrencyFormat());
                    xl.setRowFontBold(row);
                    col = 1;
                    row = row + 1;
                }
                if (totalBank != 0)
                {
                    xl.setCellValue(row, col++, "Total Bank Transfer");
                    xl.setCellValue(row, col, totalBank);
                    xl.setCellFormat(row, col, xl.getCurrencyFormat());
                    xl.setRowFontBold(row);
                    col = 1;
                    row = row + 1;
                }
                if (totalPayments != 0)
                {
                    xl.setCellValue(row, col++, "Total Payments");
                    xl.setCellValue(row, col, totalPayments);
                    xl.setCellFormat(row, col, xl.getCurrencyFormat());
                    xl.setRowFontBold(row);
                    col = 1;
                    row = row + 1;
                }
                if (totalPostedPayments != 0)
                {
                    xl.setCellValue(row, col++, "Total Posted Payments");
                    xl.setCellValue(row, col, totalPostedPayments);
                    xl.setCellFormat(row, col, xl.getCurrencyFormat());
                    xl.setRowFontBold(row);
                    col = 1;
                    row = row + 1;
                }
                if (totalPayouts != 0)
                {
                    xl.setCellValue(row, col++, "Total Payouts");
                    xl.setCellValue(row, col, totalPayouts);
                    xl.setCellFormat(row, col, xl.getCurrencyFormat());
                    xl.setRowFontBold(row);
                    col = 1;
                    row = row + 1;
                }
                if (totalGratuities != 0)
                {
                    xl.setCellValue(row, col++, "Total Gratuities");
                    xl.setCellValue(row, col, totalGratuities);
                    xl.setCellFormat(row, col, xl.getCurrencyFormat());
                    xl.setRowFontBold(row);
                    col = 1;
                    row = row + 1;
                }
                if (totalPostedGratuities != 0)
                {
                    xl.setCellValue(row, col++, "Total Posted Gratuities");
                    xl.setCellValue(row, col, totalPostedGratuities);
                    xl.setCellFormat(row, col, xl.getCurrencyFormat());
                    xl.setRowFontBold(row);
                    col = 1;
                    row = row + 1;
                }
                if (totalCommission != 0)
                {
                    xl.setCellValue(row, col++, "Total Commission Due");
                    xl.setCellValue(row, col, totalCommission);
                    xl.setCellFormat(row, col, xl.getCurrencyFormat());
                    xl.setRowFontBold(row);
                    col = 1;
                    row = row + 1;
                }
                xl.setCellValue(row, col++, "Total Balance");
                // Total Balance is always written. The posted sum is taken as an absolute value
                // before it is subtracted, for example (1000 + 400 + 60) - |200 + 40 + 100 + 20| =
                // 1100; the per-entry Balance does not use the absolute value.
                xl.setCellValue(row, col, (totalRevenue + totalPayments + totalGratuities) - (Math.Abs(totalPosted + totalPostedExpenses + totalPostedPayments + totalPostedGratuities)));
                xl.setCellFormat(row, col, xl.getCurrencyFormat());
                xl.setRowFontBold(row);
            }

            // Converts the sheet into the returned Report, using the same sheet name, the title
            // list, an empty list as the fourth argument and the current time in both date
            // arguments.
            return Converter.ConvertFromExcel(xl, "Cash-up management", reportTitles, new List<string>(), DateTime.Now, DateTime.Now, false);
        }

        #region Support Methods
        /// <summary>
        /// Fills four totals for one cash-up: user-entered cash and payout come from the loaded
        /// payment lines, and computer cash and payout come from getPaymentAmount. If the loaded
        /// list is null, all four stay 0 and no transaction query runs.
        /// </summary>
        private void getComputerUserValues(int pCashUpID, bool pIsConsolidated, out decimal userCashAmount, out decimal userPayoutAmount, out decimal computerCashAmount, out decimal computerPayoutAmount)
        {
            userCashAmount = 0;
            userPayoutAmount = 0;
            computerCashAmount = 0;
            computerPayoutAmount = 0;

            List<UserCashupPayments> userEnteredPayments = CashupPayments.LoadUserCashPayments(pCashUpID, pIsConsolidated);

            if (userEnteredPayments != null)
            {
                // Only lines whose type ID equals the cash ID count here, and the payout line
                // below works the same way for the payout ID. Several matching lines are added
                // together.
                userCashAmount = userEnteredPayments.Sum(p => p.PaymentTypeID > 0 && p.PaymentTypeID == SdlUtils.Cashup.kCashID ? p.Amount : 0);
                userPayoutAmount = userEnteredPayments.Sum(p => p.PaymentTypeID > 0 && p.PaymentTypeID == SdlUtils.Cashup.kPayoutID ? p.Amount : 0);
                computerCashAmount = getPaymentAmount(SdlUtils.Cashup.kCashID, pCashUpID);
                computerPayoutAmount = getPaymentAmount(SdlUtils.Cashup.kPayoutID, pCashUpID);
            }
        }

        /// <summary>
        /// Returns the cash-up time from the first row of the query, or DateTime.Now when no row
        /// comes back. consolidated picks the table that is searched.
        /// </summary>
        private static DateTime getCashUpDate(int pCashUpID, bool consolidated)
        {
            DateTime pReportDate = DateTime.Now;
            string sql = "";

            try
            {
                if (consolidated)
                {
                    sql = "SELECT DateCashedUp FROM SxConsCashup WHERE ConsCashUpNumber=" + pCashUpID.ToString();
                }
                else
                {
                    // DISTINCT can still return several dates for one cash-up number; only the
                    // first row's value is used.
                    sql = "SELECT DISTINCT(DateCashedUp) FROM SdTransactions WHERE CashUpNumber=" + pCashUpID.ToString();
                }

                DataTable dt;
                dt = HelperClass.GetDataSetTable(HelperClass.GetDataSet1(sql, ""));
                if (dt.Rows.Count > 0)
                {
                    pReportDate = dt.Rows[0].ItemArray[0].SQLObjectGetDateTime();
                }
            }
            catch (System.Exception ex)
            {
                // Any failure while querying or converting is rethrown as a single exception, with
                // the original kept as the inner exception.
                throw new System.Exception("Could not get date", ex);
            }
            return pReportDate;
        }

        /// <summary>
        /// The list version of getClosedToAmount: it runs the same three named queries over every
        /// cash-up number in pCashupIDs, joined into an IN list by CashUpNewReport.GetCashupString.
        /// </summary>
        private decimal getCashupManagementClosedToAmount(string pName, List<int> pCashupIDs = null)
        {
            string cashups = CashUpNewReport.GetCashupString(pCashupIDs);
            decimal amount = 0;

            string strSql = "";
            if (pName == "Closed to Account")
            {
                // "Closed to Account" sums transactions that have an account and no reservation
                // and came from a POS receipt or tab, plus transactions on tabs whose SdPosTabs
                // row has an external account and no external reservation.
                strSql = "SELECT SUM(Amount) FROM SdTransactions T WITH (NOLOCK)  WHERE  CashUpNumber in (" + cashups + " ) AND ((T.AccountID IS NOT NULL AND T.ReservationID IS NULL AND (T.POSReceipt IS NOT NULL OR T.POSTabID IS NOT NULL))" +
                "OR (T.POSTabID IS NOT NULL AND T.POSTabID IN (SELECT P.POSTabID FROM SdPosTabs P WITH (NOLOCK) WHERE P.POSTabID=T.POSTabID AND P.ExternalAccountID IS NOT NULL AND P.ExternalReservationID IS NULL)))";
            }
            else if (pName == "Closed to Reservation")
            {
                // "Closed to Reservation" sums transactions that have a reservation and came from
                // a POS receipt or tab, plus transactions on tabs whose SdPosTabs row has an
                // external reservation.
                strSql = "SELECT SUM(Amount) FROM SdTransactions T WITH (NOLOCK)  WHERE  CashUpNumber in (" + cashups + " )AND ((T.ReservationID IS NOT NULL AND (T.POSReceipt IS NOT NULL OR T.POSTabID IS NOT NULL))" +
                "OR (T.POSTabID IS NOT NULL AND T.POSTabID IN (SELECT P.POSTabID FROM SdPosTabs P WITH (NOLOCK) WHERE P.POSTabID=T.POSTabID AND P.ExternalReservationID IS NOT NULL)))";
            }
            else if (pName == "Float Amount")
            {
                strSql = "SELECT SUM(FloatReceived) FROM SXCashUps  WHERE  CashUpNumber in (" + cashups + " )";
            }
            // If the name matches none of the three cases, no query runs and 0 is returned.
            if (!string.IsNullOrEmpty(strSql))
            {
                DataTable pr = HelperClass.GetDataSetTable(HelperClass.GetDataSet1(strSql, ""));
                // SUM without GROUP BY yields one row, so the loop just reads that single value.
                foreach (DataRow sdr in pr.Rows)
                {
                    amount = sdr[0].SQLObjectGetDecimal();
                }
            }

            // The float sum is negated, so a received float of 150 is returned as -150.
            if (pName == "Float Amount")
                amount *= -1;

            return amount;
        }

        /// <summary>
        /// The list version of getPaymentAmount: it sums one payment type's transactions over all
        /// the given cash-ups and applies the same sign rule.
        /// </summary>
        private decimal getCashupManagementPaymentAmount(int payTypeID, List<int> pCashupIDs = null)
        {
            string cashups = CashUpNewReport.GetCashupString(pCashupIDs);
            decimal amount = 0;

            DataTable pr = HelperClass.GetDataSetTable(HelperClass.GetDataSet1("SELECT SUM(Amount) FROM SdTransactions WHERE PaymentTypeID= " + payTypeID + "AND CashUpNumber in (" + cashups + " )", ""));
            foreach (DataRow sdr in pr.Rows)
            {
                amount = sdr[0].SQLObjectGetDecimal();
            }

            // A positive sum is made negative for every type except payout. For example, a cash
            // sum of 120 returns -120, and a payout sum of 40 stays 40. A sum that is already
            // negative is returned unchanged.
            if (amount > 0)
            {
                if (payTypeID != SdlUtils.Cashup.kPayoutID)
                    amount *= -1;
            }

            return amount;
        }

        /// <summary>
        /// Sums one payment type's transaction amounts for a single cash-up number; it is used both
        /// for table rows and for the computer cash and payout figures.
        /// </summary>
        private decimal getPaymentAmount(int payTypeID, int cashupID)
        {
            decimal amount = 0;

            DataTable pr = HelperClass.GetDataSetTable(HelperClass.GetDataSet1("SELECT SUM(Amount) FROM SdTransactions WHERE PaymentTypeID=" + payTypeID + " AND CashUpNumber=" + cashupID, ""));
            foreach (DataRow sdr in pr.Rows)
            {
                amount = sdr[0].SQLObjectGetDecimal();
            }

            // The sign rule matches the list version: positive non-payout sums are negated, and
            // payout sums and negative sums are returned as they are.
            if (amount > 0)
            {
                if (payTypeID != SdlUtils.Cashup.kPayoutID)
                    amount *= -1;
            }

            return amount;
        }

        /// <summary>
        /// Prices a named, negative-ID cash-up line for one cash-up number by choosing one of three
        /// queries from the name; unknown names give 0.
        /// </summary>
        private decimal getClosedToAmount(string pName, int cashupID)
        {
            decimal amount = 0;

            string strSql = "";
            if (pName == "Closed to Account")
            {
                strSql = "SELECT SUM(Amount) FROM SdTransactions T WITH (NOLOCK)  WHERE  CashUpNumber=" + cashupID.ToString() + " AND ((T.AccountID IS NOT NULL AND T.ReservationID IS NULL AND (T.POSReceipt IS NOT NULL OR T.POSTabID IS NOT NULL))" +
                "OR (T.POSTabID IS NOT NULL AND T.POSTabID IN (SELECT P.POSTabID FROM SdPosTabs P WITH (NOLOCK) WHERE P.POSTabID=T.POSTabID AND P.ExternalAccountID IS NOT NULL AND P.ExternalReservationID IS NULL)))";
            }
            else if (pName == "Closed to Reservation")
            {
                strSql = "SELECT SUM(Amount) FROM SdTransactions T WITH (NOLOCK)  WHERE  CashUpNumber=" + cashupID.ToString() + "AND ((T.ReservationID IS NOT NULL AND (T.POSReceipt IS NOT NULL OR T.POSTabID IS NOT NULL))" +
                "OR (T.POSTabID IS NOT NULL AND T.POSTabID IN (SELECT P.POSTabID FROM SdPosTabs P WITH (NOLOCK) WHERE P.POSTabID=T.POSTabID AND P.ExternalReservationID IS NOT NULL)))";
            }
            else if (pName == "Float Amount")
            {
                strSql = "SELECT SUM(FloatReceived) FROM SXCashUps " +
                         "WHERE CashUpNumber = " + cashupID;
            }
            if (!string.IsNullOrEmpty(strSql))
            {
                DataTable pr = HelperClass.GetDataSetTable(HelperClass.GetDataSet1(strSql, ""));
                foreach (DataRow sdr in pr.Rows)
                {
                    amount = sdr[0].SQLObjectGetDecimal();
                }
            }

            // As in the list version, the float is returned negated.
            if (pName == "Float Amount")
                amount *= -1;

            return amount;
        }

        /// <summary>
        /// Returns one OtherPayments item per payment type found in the cash-up's transactions,
        /// grouped and ordered by type ID, with the name pulled in by a subquery. Seven listed type
        /// IDs are left out. pIsSummarizedCashup chooses between the single cash-up number and the
        /// list.
        /// </summary>
        private List<OtherPayments> getAllOtherPayments(int pCashupID, bool pIsSummarizedCashup, List<int> pCashupIds)
        {
            List<OtherPayments> othpay = new List<OtherPayments>();
            int paytypeId;
            decimal amount;
            string description;

            string cashuptemplist = "";
            if (pIsSummarizedCashup)
            {
                // The list is joined as "12,15,20" for the IN clause.
                cashuptemplist = String.Join(",", pCashupIds.ToArray());
            }

            string strSql = "SELECT PaymentTypeID, SUM(Amount), (SELECT Name FROM SdlPaymentTypes PT WHERE T.PaymentTypeID = PT.PaymentTypeID) FROM SdTransactions T WITH  (NOLOCK) ";
            if (!pIsSummarizedCashup)
            {
                strSql = strSql + "WHERE CashUpNumber = " + pCashupID.ToString();
            }
            else
            {
                strSql = strSql + "WHERE CashUpNumber IN (" + cashuptemplist + ")";
            }

            // The excluded IDs are appended after whichever WHERE clause was chosen above. GROUP
            // BY gives one summed row per remaining type.
            strSql = strSql + " AND PaymentTypeID NOT IN (" + (1).ToString() + "," + (2).ToString() + "," + (17).ToString() + "," + (4).ToString() + "," + (8).ToString() + "," + (9).ToString() + "," + (20).ToString() +
                      ") GROUP BY PaymentTypeID ORDER BY PaymentTypeID";

            DataTable pr = HelperClass.GetDataSetTable(HelperClass.GetDataSet1(strSql, ""));

            // Each row is read by position: type ID, summed amount, then name. The order of the
            // SELECT columns must stay the same for this to work.
            foreach (DataRow row in pr.Rows)
            {
                paytypeId = row[0].SQLObjectGetId(); 
                amount = row[1].SQLObjectGetDecimal();
                description = row[2].SQLObjectGetString();

                OtherPayments pays = new OtherPayments();
                pays.PaymentID = paytypeId;
                pays.Amount = amount;
                pays.Description = description;
                
                othpay.Add(pays);
            }
            return othpay;
        }
        #endregion
    }
}
