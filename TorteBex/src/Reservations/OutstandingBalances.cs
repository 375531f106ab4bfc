using System;
using SdlUtils.Enums;

namespace TorteBex.Reservations
{
    public class OutstandingBalances
    {
        private ClosedXML mExcelView;

        /// <summary>The reservations staying in the period (of a status, all where 0 or less) whose transactions leave a balance; the title above the list for the Excel file.</summary>
        public Report OutstandingBalancesReport(DateTime pStartDate, DateTime pEndDate, int pReservationStatus, bool pExcel)
        {
            // DateColumn keeps its default of "", which means staying in the period: arriving by
            // the last day and departing after the first day starts.
            ReservationBy.Selection lSelection = new ReservationBy.Selection()
            {
                Title = "Outstanding Balances", StartDate = pStartDate, EndDate = pEndDate, BalancesOnly = true, ExcelHeader = pExcel,
                Where = pReservationStatus > 0 ? " AND R.ReservationStatusID = " + pReservationStatus : "", InclCancelled = pReservationStatus == (int)ResStatus.Cancelled
            };
            lSelection.Description.Add("This report creates a list of all reservations that fall between a user specified time period that have outstanding balances due.");
            Report lReport = ReservationBy.List(lSelection);
            // This keeps the sheet List wrote so that GetBytes can return it.
            mExcelView = lSelection.Excel;
            return lReport;
        }

        public byte[] GetBytes()
        {
            // Call this only after OutstandingBalancesReport has run; until then mExcelView is
            // null.
            return mExcelView.GetAsStreamBytes();
        }
    }
}
