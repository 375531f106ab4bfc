/*
 * Runs an SdlPastelExport for one month-end or one day-end as soon as the object is built, and
 * then hands the result back as zip bytes. The constructor first looks up the period date in the
 * table that matches the kind of period. It then passes that date and the ID to SdlPastelExport
 * and calls Export. DownloadZipFile only reads from that same export object, so it depends on the
 * constructor having finished without throwing.
 */
using System;
using DatabaseHandlers;
using SBase;
using SdlUtils;
using SdlUtils.Structs;
using System.Data;
using Newtonsoft.Json;
using System.Windows.Forms;

namespace TorteBex.Month_End
{
    public class ExportToPastel
    {
        private SdlPastelExport mExport;

        //constructor
        public ExportToPastel(int pPastelExportID, bool pSummarise, bool pGroupAccounts, int pMonthEndFilter, bool pIsDayEnd)
        {
            // The same ID is read as a SdSalesRecon ID for a day-end and as a SdlMonthEnds ID
            // otherwise. Either lookup returns the current time when no row matches, and the
            // export then runs with that date.
            DateTime lExportDate = pIsDayEnd?getDayEndDate(pPastelExportID):getMonthEndDate(pPastelExportID);
            
            mExport = new SdlPastelExport(pPastelExportID, lExportDate, pIsDayEnd);
            string lErrMsg = "";
            // The error text that Export writes into lErrMsg is not read here. A failure shows
            // only if Export throws.
            mExport.Export(pSummarise, pGroupAccounts, ref lErrMsg, true);
        }

        private DateTime getMonthEndDate(int pMonthEndID)
        {
            DateTime lMonthEndDate = DateTime.Now;

            try
            {
                DataTable lData = HelperClass.GetDataSetTable(HelperClass.GetDataSet1("SELECT MonthEndDate FROM SdlMonthEnds (NOLOCK) WHERE MonthEndID=" + pMonthEndID.ToString(), ""));
                foreach (DataRow lRow in lData.Rows)
                {
                    lMonthEndDate = Utils.SQLObjectGetDateTime(lRow[0]);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get Month-end Date", ex);
            }

            return lMonthEndDate;
        }

        private DateTime getDayEndDate(int pReconID)
        {
            DateTime lMonthEndDate = DateTime.Now;

            try
            {
                DataTable lData = HelperClass.GetDataSetTable(HelperClass.GetDataSet1("SELECT SalesReconDate FROM SdSalesRecon WHERE SalesReconID=" + pReconID.ToString(), ""));
                foreach (DataRow lRow in lData.Rows)
                {
                    lMonthEndDate = Utils.SQLObjectGetDateTime(lRow[0]);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get Day-end Date", ex);
            }

            return lMonthEndDate;
        }

        /// <summary>
        /// Returns what the export built during construction; no new export runs here.
        /// </summary>
        public byte[] DownloadZipFile()
        {
            return mExport.GetExportAsZipFileBytes();
        }
    }
}
