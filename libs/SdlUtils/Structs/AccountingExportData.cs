using System;

namespace SdlUtils.Structs
{
    /// <summary>A close-and-post (SdAccountingExports): up to when, when it went to the accounting package, by whom, its balances and transactions.</summary>
    public class AccountingExportData
    {
        public int ExportID;
        public DateTime CloseDate;
        public DateTime DateExported;
        public string UserName = "";
        public decimal OpeningBalance;
        public decimal ClosingBalance;
        public int Transactions;
    }
}
