using System.Collections.Generic;
using SdlUtils.Structs;

namespace SdlUtils
{
    /// <summary>The day-end and accounting-summary analysis: the rows that the summary reports print.</summary>
    public partial class DayEndAnalysisClass
    {
        #region Deposits

        public enum AccountingSummaryDepositsReportType
        {
            DepositsApplied,
            DepositsOnHand,
            DepositsOnHandSummary
        }

        /// <summary>A line of the deposits reports, as shown (texts); a line whose Folio is "Total" is a total.</summary>
        public class AccountingSummaryDepositsModel
        {
            public string Folio = "";
            public string EffectiveDate = "";
            public string BankDate = "";
            public string CaptureDate = "";
            public string PaymentDescription = "";
            public string GuestName = "";
            public string CompanyName = "";
            public string Amount = "";
        }

        #endregion

        #region Sales summary

        /// <summary>A posting line of the sales summary, as shown, with its tax lines.</summary>
        public class AccountingSummaryExportRow
        {
            public string Debtor;
            public string GLCode;
            public string GLDescription;
            public string Folio;
            public string EffectiveDate;
            public string BankDate;
            public string CaptureDate;
            public decimal? ExclTax;
            public decimal? Tax;
            public decimal? InclTax;
            public string TaxPercentage;
            public decimal? TotalCredit;
            public bool FontBold;
            public List<AccountingSummaryExportRow> SubRows = new List<AccountingSummaryExportRow>();
        }

        /// <summary>A sales summary: its accounting data and posting lines.</summary>
        public class AccountingSummaryExportModel
        {
            public AccountingExportStruct ReportData = new AccountingExportStruct();
            public List<AccountingSummaryExportRow> Rows = new List<AccountingSummaryExportRow>();
        }

        /// <summary>A sales summary sent to print.</summary>
        public class AccountingSummaryExportPrintingData
        {
            public AccountingSummaryExportModel itemData = new AccountingSummaryExportModel();
        }

        #endregion
    }
}
