/*
 * Lists payments on patron and employee accounts for a period whose date column and deposit filter
 * are chosen by the caller; this file's report uses the effective date with deposits only.
 * payments selects payment lines that are not cancelled and shows each amount with its sign
 * reversed. It writes each account's payments followed by a bold total for that account, then a
 * bold grand total.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SdlUtils;
using TorteBex.ReportConverter;

namespace TorteBex.Patron_and_Employee_Accounts
{
    /// <summary>
    /// The deposits applied in the period on patron and employee accounts: payments paid ahead of the date they take
    /// effect, whose effective date falls in the period.
    /// </summary>
    public class AccountDepositsApplied
    {
        /// <summary>
        /// The period is tested on T.DateEffective, so deposits are listed when they apply, not
        /// when they were received.
        /// </summary>
        public Report AccountDepositsAppliedReport(DateTime pStartDate, DateTime pEndDate)
        {
            return payments(pStartDate, pEndDate, "Deposit Applied", "T.DateEffective", true,
                "All deposits applied during the period (their effective date falls in it) that apply to patron or employee accounts.");
        }

        /// <summary>
        /// The payments (deposits only: paid before the day they take effect) on patron and employee accounts whose
        /// pDateColumn falls in the period, per account, with totals.
        /// </summary>
        internal static Report payments(DateTime pStartDate, DateTime pEndDate, string pTitle, string pDateColumn, bool pDepositsOnly, string pDescription)
        {
            ClosedXML lExcelView = new ClosedXML(pTitle);
            // Rows are written straight from ItemArray, so the order of the selected columns must
            // match the seven headers.
            List<DataRow> lPayments = HelperClass.GetDataSetTable(HelperClass.GetDataSet2("SELECT A.Name AS Account, ISNULL(AT.Name, '') AS AccountType, T.DateEffective, ISNULL(T.BankDate, T.DateCreated) AS Received, " +
                "(SELECT Y.Name FROM SdlPaymentTypes Y WITH (NOLOCK) WHERE Y.PaymentTypeID = T.PaymentTypeID) AS PaymentType, ISNULL(T.Comments, '') AS Comments, -T.Amount AS Amount " +
                "FROM SdTransactions T WITH (NOLOCK) INNER JOIN SdAccounts A WITH (NOLOCK) ON A.AccountID = T.AccountID LEFT JOIN SdlAccountTypes AT WITH (NOLOCK) ON AT.AccountTypeID = A.AccountTypeID " +
                "WHERE T.PaymentTypeID IS NOT NULL AND T.Cancel_TransactionID IS NULL AND A.AccountTypeID IN (" + (int)EnumHandler.SdlAccountTypes.PATRON_ACCOUNT + ", " + (int)EnumHandler.SdlAccountTypes.EMPLOYEE_ACCOUNT + ") " +
                "AND " + pDateColumn + " >= @StartDate AND " + pDateColumn + " <= @EndDate" + (pDepositsOnly ? " AND CAST(T.DateEffective AS DATE) > CAST(ISNULL(T.BankDate, T.DateCreated) AS DATE)" : "") +
                " ORDER BY A.Name, T.DateEffective, T.TransactionID", HelperClass.PeriodParams(pStartDate, pEndDate))).Rows.Cast<DataRow>().ToList();
            // setColumnHeaders returns the next free row, which is then used for the first
            // payment.
            int lRow = lExcelView.setColumnHeaders(1, "Account", "Account Type", "Effective", "Received", "Payment Type", "Comments", "Amount");
            foreach (var lAccount in lPayments.GroupBy(P => SdlData.GetString(P, "Account")))
            {
                foreach (DataRow lPayment in lAccount)
                {
                    lRow = lExcelView.setRowValues(lRow, lPayment.ItemArray);
                }
                // setRowValues returns the row after the one it wrote, so the account total just
                // written is at lRow - 1.
                lRow = lExcelView.setRowValues(lRow, "Total " + lAccount.Key, "", "", "", "", "", lAccount.Sum(P => SdlData.GetDecimal(P, "Amount")));
                lExcelView.setRowFontBold(lRow - 1);
            }
            // With no payments the sheet holds only the headers and a zero grand total.
            lExcelView.setRowValues(lRow, "Total", "", "", "", "", "", lPayments.Sum(P => SdlData.GetDecimal(P, "Amount")));
            lExcelView.setRowFontBold(lRow);
            lExcelView.adjustToContents();
            return Converter.ConvertFromExcel(lExcelView, pTitle, new List<string>() { pDescription }, pStartDate, pEndDate);
        }
    }
}
