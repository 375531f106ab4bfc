using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DatabaseHandlers;
using SBase;
using SdlUtils.Enums;

namespace SdlUtils
{
    /// <summary>
    /// The maker's support tools (Semper, the product's other name), checks and clean-ups run on a site's data: checking the
    /// agents' commissions, clearing old history, stock history and stock on hand, and reversing the last day-end, month-end,
    /// stock close or month-end GL file.
    /// </summary>
    public static partial class SemperSupport
    {
        /// <summary>Brings the commission of each reservation of an agent that departs from pStartDate to pEndDate in line with its sales (SdhCommission).</summary>
        public static bool VerifyCommisions(DateTime pStartDate, DateTime pEndDate, int pActiveUser)
        {
            foreach (DataRow lRow in SdlData.GetTable("SELECT ReservationID FROM SdReservations WITH (NOLOCK) WHERE IsActive = 1 AND Agent_AccountID IS NOT NULL AND ReservationStatusID <> " +
                                                      (int)ResStatus.Cancelled + " AND DateDepart >= " + DatabaseHandler.SQLDate(pStartDate.Date) + " AND DateDepart < " +
                                                      DatabaseHandler.SQLDate(pEndDate.Date.AddDays(1))).Rows)
            {
                SdhReservation lRes = new SdhReservation(SdlData.GetInt(lRow, "ReservationID"));
                List<SdhTransaction> lTrans = SdhTransaction.GetResGroupTrans(lRes.ReservationID, false);
                SdhCommission.CheckCommissionForReservation(ref lTrans, lRes, pActiveUser);
            }
            SdlActivityLog.AddActivity("Commissions verified for departures " + pStartDate.ToString("yyyy-MM-dd") + " to " + pEndDate.ToString("yyyy-MM-dd"), ActivityCategory.Transactions, -1, pActiveUser);
            return true;
        }

        /// <summary>
        /// Deletes the history before pHistoryDate: the reservations that ended before it (checked out or cancelled) whose lines
        /// are all in a month-end, with their lines, guests, billing accounts and the invoices left empty; and the activity log
        /// before it. False for a date that is not in the past.
        /// </summary>
        public static bool ClearHistory(DateTime pHistoryDate, int pActiveUserID)
        {
            if (pHistoryDate.Date >= DateTime.Today)
            {
                return false;
            }
            string lDate = DatabaseHandler.SQLDate(pHistoryDate.Date);
            string lStays = "SELECT R.ReservationID FROM SdReservations R WHERE R.ReservationStatusID IN (" + (int)ResStatus.CheckedOut + ", " + (int)ResStatus.Cancelled + ") AND R.DateDepart < " + lDate +
                            " AND NOT EXISTS (SELECT 1 FROM SdTransactions T WHERE T.ReservationID = R.ReservationID AND T.MonthEndID IS NULL)";
            List<int> lIDs = SdlData.GetTable(lStays).Rows.Cast<DataRow>().Select(R => SdlData.GetInt(R, "ReservationID")).ToList();
            if (lIDs.Count > 0)
            {
                string lList = String.Join(",", lIDs.Select(I => I.ToString()).ToArray());
                PosDb.Execute("DELETE FROM SxInvoiceTransaction WHERE TransactionID IN (SELECT TransactionID FROM SdTransactions WHERE ReservationID IN (" + lList + "))");
                PosDb.Execute("DELETE FROM SdInvoices WHERE NOT EXISTS (SELECT 1 FROM SxInvoiceTransaction X WHERE X.InvoiceID = SdInvoices.InvoiceID) AND InvoiceID IN " +
                              "(SELECT InvoiceID FROM SdTransactions WHERE ReservationID IN (" + lList + "))");
                PosDb.Execute("DELETE FROM SdTransactions WHERE ReservationID IN (" + lList + ")");
                PosDb.Execute("DELETE FROM SxReservationContacts WHERE ReservationID IN (" + lList + ")");
                PosDb.Execute("DELETE FROM SxReservationBillAccounts WHERE ReservationID IN (" + lList + ")");
                PosDb.Execute("DELETE FROM SdReservations WHERE ReservationID IN (" + lList + ")");
            }
            PosDb.Execute("DELETE FROM SdActivityLog WHERE DateCreated < " + lDate);
            SdlActivityLog.AddActivity("History before " + pHistoryDate.ToString("yyyy-MM-dd") + " cleared: " + lIDs.Count + " reservations", ActivityCategory.System, -1, pActiveUserID);
            return true;
        }

        /// <summary>
        /// Deletes the stock history before pHistoryDate: goods received and returned, issues, transfers, stock losses, stock
        /// takes, stock closes and the batches on hand that are used up. False for a date that is not in the past.
        /// </summary>
        public static bool ClearStockHistory(DateTime pHistoryDate, int pActiveUserID)
        {
            if (pHistoryDate.Date >= DateTime.Today)
            {
                return false;
            }
            string lDate = DatabaseHandler.SQLDate(pHistoryDate.Date);
            PosDb.Execute("DELETE FROM SdlGoodsReceivedDetail WHERE OrderNumber IN (SELECT OrderNumber FROM SdlGoodsReceivedHeader WHERE DateTimeReceived < " + lDate + ")");
            PosDb.Execute("DELETE FROM SdlGoodsReceivedHeader WHERE DateTimeReceived < " + lDate);
            PosDb.Execute("DELETE FROM SdlGoodsReturnedDetail WHERE DateReturned < " + lDate);
            PosDb.Execute("DELETE FROM SdlIssuedStock WHERE DateIssued < " + lDate);
            PosDb.Execute("DELETE FROM SdlStockTransfers WHERE TransferDate < " + lDate);
            PosDb.Execute("DELETE FROM SdlStockLoss WHERE DateCreated < " + lDate);
            PosDb.Execute("DELETE FROM SdlStockTake WHERE ScheduleID IN (SELECT ScheduleID FROM SdlStockSchedule WHERE StockListCreatedDateTime < " + lDate + ")");
            PosDb.Execute("DELETE FROM SdlStockSchedule WHERE StockListCreatedDateTime < " + lDate);
            PosDb.Execute("DELETE FROM SdClosingStockOnHand WHERE ClosingStockListID IN (SELECT ClosingStockListID FROM SdClosingStockList WHERE CloseDate < " + lDate + ")");
            PosDb.Execute("DELETE FROM SdClosingStockList WHERE CloseDate < " + lDate);
            PosDb.Execute("DELETE FROM SdlGoodsOnHand WHERE BalanceAvail = 0 AND DateTimeReceived < " + lDate);
            SdlActivityLog.AddActivity("Stock history before " + pHistoryDate.ToString("yyyy-MM-dd") + " cleared", ActivityCategory.Stock, -1, pActiveUserID);
            return true;
        }

        /// <summary>Reverses the last day-end: its transactions are in none again. Its number, or -1 where there is none.</summary>
        public static int ReverseLastDayEnd()
        {
            int lID = last("SELECT MAX(SalesReconID) FROM SdSalesRecon");
            if (lID > 0)
            {
                PosDb.Execute("UPDATE SdTransactions SET SalesReconID = NULL WHERE SalesReconID = " + lID);
                PosDb.Execute("DELETE FROM SdSalesRecon WHERE SalesReconID = " + lID);
            }
            return lID;
        }

        /// <summary>Reverses the last month-end: its transactions (and the reversals booked in it) are in none again. Its number, or -1 where there is none.</summary>
        public static int ReverseLastMonthEnd()
        {
            int lID = last("SELECT MAX(MonthEndID) FROM SdlMonthEnds");
            if (lID > 0)
            {
                PosDb.Execute("UPDATE SdTransactions SET MonthEndID = NULL WHERE MonthEndID = " + lID);
                PosDb.Execute("UPDATE SdTransactions SET Reversed_MonthEndID = NULL WHERE Reversed_MonthEndID = " + lID);
                PosDb.Execute("DELETE FROM SdlMonthEnds WHERE MonthEndID = " + lID);
            }
            return lID;
        }

        /// <summary>Reverses the last stock close: the stock it recorded goes. Its number, or -1 where there is none.</summary>
        public static int ReverseLastStockClose()
        {
            int lID = last("SELECT MAX(ClosingStockListID) FROM SdClosingStockList");
            if (lID > 0)
            {
                PosDb.Execute("DELETE FROM SdClosingStockOnHand WHERE ClosingStockListID = " + lID);
                PosDb.Execute("DELETE FROM SdClosingStockList WHERE ClosingStockListID = " + lID);
            }
            return lID;
        }

        /// <summary>Reverses the last month-end's GL file: the month-end waits for one again (GLDateCreated). Its number, or -1 where none has one.</summary>
        public static int ReverseLastGLRecon()
        {
            int lID = last("SELECT MAX(MonthEndID) FROM SdlMonthEnds WHERE GLDateCreated IS NOT NULL");
            if (lID > 0)
            {
                PosDb.Execute("UPDATE SdlMonthEnds SET GLDateCreated = NULL WHERE MonthEndID = " + lID);
            }
            return lID;
        }

        static int last(string pSQL)
        {
            int lID = PosDb.Rows(pSQL, (D, R) => D.SQLGetId(R, 0)).FirstOrDefault();
            return lID > 0 ? lID : -1;
        }

        /// <summary>True where the last close-and-post (SdAccountingExports) has been exported to the accounting package (its DateExported).</summary>
        public static bool LastCloseHasExportDate()
        {
            DataTable lLast = SdlData.GetTable("SELECT TOP 1 DateExported FROM SdAccountingExports WITH (NOLOCK) ORDER BY ExportID DESC");
            return lLast.Rows.Count > 0 && SdlData.GetDate(lLast.Rows[0], "DateExported") != DateTime.MinValue;
        }

        /// <summary>Clears the stock on hand of every product in every storage area (SdlGoodsOnHand; the receipts stay), for a fresh count.</summary>
        public static bool ClearStock()
        {
            int lRows = PosDb.Execute("UPDATE SdlGoodsOnHand SET BalanceAvail = 0 WHERE BalanceAvail <> 0");
            SdlActivityLog.AddActivity("Stock on hand cleared: " + lRows + " balances set to nil", ActivityCategory.Stock, -1, -1);
            return true;
        }
    }
}
