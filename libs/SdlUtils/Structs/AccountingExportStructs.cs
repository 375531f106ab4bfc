using System;
using SdlUtils.Enums;

namespace SdlUtils.Structs
{
    /// <summary>The balances and date of an accounting summary (month-end, day-end or close-and-post).</summary>
    public partial class AccountingExportBalances
    {
        public DateTime CloseDate;
        public ReportAccountingType ReportAccountingType;
    }

    /// <summary>The data of an accounting summary.</summary>
    public partial class AccountingExportStruct
    {
        public AccountingExportBalances Balances = new AccountingExportBalances();
    }
}
