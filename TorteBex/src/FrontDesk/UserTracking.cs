/*
 * Gives the activity of the period, for one user or for all, as up to four sheets: new
 * reservations, new transactions, cancelled reservations and cancelled transactions. The report
 * method builds each list's SQL and hands it to print. print creates the workbook on its first
 * call and adds a sheet on each later call, then keeps a running sheet count so the new sheet is
 * the one written. If no list is chosen, an empty workbook is created before the Report is made.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SdlUtils;
using SdlUtils.Enums;
using SdlUtils.Structs;
using TorteBex.ReportConverter;

namespace TorteBex.FrontDesk
{
    /// <summary>
    /// Who did what in the period: new reservations, new transactions, cancelled reservations and cancelled (reversed)
    /// transactions, each list on a sheet of its own, of one employee (pEmployeeID above 0) or of all.
    /// </summary>
    public class UserTracking
    {
        /// <summary>
        /// The workbook shared between the report method and print. It is null until the first
        /// sheet is written.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// The number of sheets added so far, used as the index of the sheet to activate.
        /// </summary>
        private int mSheets;

        /// <summary>
        /// A subquery giving a user's full name; {0} is replaced with the column holding the user
        /// id.
        /// </summary>
        private const string kUser = "(SELECT U.Firstname + ' ' + U.Lastname FROM SdUsers U WITH (NOLOCK) WHERE U.UserID = {0})";
        /// <summary>
        /// A transaction's item name, taking the first found of its product, expense type, payment
        /// type or levy name.
        /// </summary>
        private const string kItem = "ISNULL((SELECT P.Name FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductID = T.ProductID), ISNULL((SELECT E.Name FROM SdlExpenseTypes E WITH (NOLOCK) WHERE E.ExpenseTypeID = T.ExpenseTypeID), " +
                                     "ISNULL((SELECT Y.Name FROM SdlPaymentTypes Y WITH (NOLOCK) WHERE Y.PaymentTypeID = T.PaymentTypeID), (SELECT L.Name FROM SdlLevies L WITH (NOLOCK) WHERE L.LevyID = T.LevyID))))";

        public Report UserTrackingReport(DateTime pStartDate, DateTime pEndDate, int pEmployeeID, bool pNewRes, bool pNewTrans, bool pCancelledRes, bool pCancelledTrans)
        {
            List<DBParam> lParams = HelperClass.PeriodParams(pStartDate, pEndDate);
            // {0} takes the user subquery. The string ends in "WHERE ", so each caller appends the
            // full condition.
            string lReservations = "SELECT R.DateCreated, R.ReservationID, LTRIM(ISNULL(C.Firstname, '') + ' ' + ISNULL(C.Lastname, '')) AS Guest, R.DateArrival, R.DateDepart, {0} AS UserName " +
                                   "FROM SdReservations R WITH (NOLOCK) LEFT JOIN SdContacts C WITH (NOLOCK) ON C.ContactID = R.ContactID WHERE ";
            // Already holds the period and optional user conditions, so further conditions must
            // begin with " AND".
            string lTransactions = "SELECT T.DateCreated, T.ReservationID, " + kItem + " AS Item, T.Comments, T.Amount, " + String.Format(kUser, "T.UserID") + " AS UserName " +
                                   "FROM SdTransactions T WITH (NOLOCK) WHERE T.DateCreated >= @StartDate AND T.DateCreated <= @EndDate" + (pEmployeeID > 0 ? " AND T.UserID = " + pEmployeeID : "");
            if (pNewRes)
            {
                print("New Reservations", new[] { "Created", "Folio", "Guest", "Arrival", "Departure", "User" }, String.Format(lReservations, String.Format(kUser, "R.CreatedUserID")) +
                    "R.DateCreated >= @StartDate AND R.DateCreated <= @EndDate" + (pEmployeeID > 0 ? " AND R.CreatedUserID = " + pEmployeeID : "") + " ORDER BY R.DateCreated", lParams);
            }
            if (pNewTrans)
            {
                // Keeps transactions that are not cancelled, or that point to a cancelling
                // transaction with a higher id. For example, 100 with Cancel_TransactionID 105 is
                // listed here.
                print("New Transactions", new[] { "Created", "Folio", "Item", "Description", "Amount", "User" },
                    lTransactions + " AND (T.Cancel_TransactionID IS NULL OR T.Cancel_TransactionID > T.TransactionID) ORDER BY T.DateCreated", lParams);
            }
            if (pCancelledRes)
            {
                // Replace swaps the first column to the cancel date. The user subquery reads the
                // cancelling user instead of the creator.
                print("Cancelled Reservations", new[] { "Cancelled", "Folio", "Guest", "Arrival", "Departure", "User" }, String.Format(lReservations.Replace("R.DateCreated,", "R.CancelDate,"), String.Format(kUser, "R.Cancel_UserID")) +
                    "R.ReservationStatusID = " + (int)ResStatus.Cancelled + " AND R.CancelDate >= @StartDate AND R.CancelDate <= @EndDate" + (pEmployeeID > 0 ? " AND R.Cancel_UserID = " + pEmployeeID : "") + " ORDER BY R.CancelDate", lParams);
            }
            if (pCancelledTrans)
            {
                // Keeps transactions whose Cancel_TransactionID is lower than their own id. For
                // example, 105 pointing to 100 is listed here, not among the new ones.
                print("Cancelled Transactions", new[] { "Cancelled", "Folio", "Item", "Reason", "Amount", "User" },
                    lTransactions + " AND T.Cancel_TransactionID < T.TransactionID ORDER BY T.DateCreated", lParams);
            }
            // When no flag was set, print never ran, so a workbook is created here to give the
            // Report something to convert.
            if (mExcelView == null)
            {
                mExcelView = new ClosedXML("User Tracking");
            }
            return Converter.ConvertFromExcel(mExcelView, "User Tracking", new List<string>()
            {
                "New reservations, new transactions, cancelled reservations and cancelled transactions of the period and the user who made them, each list on its own sheet."
            }, pStartDate, pEndDate);
        }

        /// <summary>A sheet of the rows of pSQL under pHeadings (the columns of the query in order), with their count.</summary>
        private void print(string pSheet, string[] pHeadings, string pSQL, List<DBParam> pParams)
        {
            // The first sheet is named when the workbook is created; later sheets are added under
            // their own names.
            if (mExcelView == null)
            {
                mExcelView = new ClosedXML(pSheet);
            }
            else
            {
                mExcelView.addSheet(pSheet);
            }
            // Increments before use, so the first sheet is activated as 1, the second as 2, and so
            // on.
            mExcelView.setActiveSheet(++mSheets);
            DataTable lTable = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(pSQL, pParams));
            int lRow = mExcelView.setColumnHeaders(1, pHeadings);
            foreach (DataRow lData in lTable.Rows)
            {
                lRow = mExcelView.setRowValues(lRow, lData.ItemArray);
            }
            // The row count goes in the second column and is bolded below the list.
            mExcelView.setRowValues(lRow, "Total", lTable.Rows.Count);
            mExcelView.setRowFontBold(lRow);
            mExcelView.adjustToContents();
        }
    }
}
