using System;
using System.Data;
using SdlUtils.Enums;

namespace SdlUtils
{
    /// <summary>
    /// The Sage Pastel general-journal file of an accounting export, zipped: a close-and-post, or a month-end or day-end
    /// (pAccountingType, a ReportAccountingType), in detail or summed by GL account. The debtors are posted per account.
    /// </summary>
    public partial class SdlPastelSageExport
    {
        SdlPastelExport mExport;

        public SdlPastelSageExport(int pAccountingExportID) : this(pAccountingExportID, (int)ReportAccountingType.ClosePost)
        {
        }

        /// <summary>The export, dated at its month-end or day-end, or at the last effective date of a close-and-post's transactions.</summary>
        public SdlPastelSageExport(int pAccountingExportID, int pAccountingType)
        {
            ReportAccountingType lType = (ReportAccountingType)pAccountingType;
            DataTable lDate = SdlData.GetTable((lType == ReportAccountingType.MonthEnd ? "SELECT MonthEndDate FROM SdlMonthEnds WITH (NOLOCK) WHERE MonthEndID = " :
                                                lType == ReportAccountingType.DayEnd ? "SELECT SalesReconDate FROM SdSalesRecon WITH (NOLOCK) WHERE SalesReconID = " :
                                                "SELECT MAX(DateEffective) FROM SdTransactions WITH (NOLOCK) WHERE Pastel_ExportID = ") + pAccountingExportID);
            DateTime lExportDate = lDate.Rows.Count > 0 && lDate.Rows[0][0] != DBNull.Value ? Convert.ToDateTime(lDate.Rows[0][0]) : DateTime.Today;
            mExport = new SdlPastelExport(pAccountingExportID, lExportDate, lType);
        }

        /// <summary>Makes the file with a line per transaction; false where a transaction has no GL code (it is left out).</summary>
        public bool DoExport()
        {
            string lError = "";
            return mExport.Export(false, true, ref lError, true);
        }

        /// <summary>Makes the file with a line per GL account; false where a transaction has no GL code (it is left out).</summary>
        public bool DoExportSummary()
        {
            string lError = "";
            return mExport.Export(true, true, ref lError, true);
        }

        public byte[] DownloadZipFile()
        {
            return mExport.GetExportAsZipFileBytes();
        }
    }
}
