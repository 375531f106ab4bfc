using System;
using System.Collections.Generic;
using SdlUtils.Enums;

namespace SdlUtils.Structs
{
    /// <summary>
    /// The balances and date of an accounting summary (month-end, day-end or close-and-post): the debtors' balance at the
    /// previous close (PrevCloseDate) and at this one.
    /// </summary>
    public partial class AccountingExportBalances
    {
        public DateTime CloseDate;
        public ReportAccountingType ReportAccountingType;
        public DateTime PrevCloseDate;
        public decimal OpeningBalance;
        public decimal ClosingBalance;
    }

    /// <summary>The data of an accounting summary: its balances and the transactions it takes in.</summary>
    public partial class AccountingExportStruct
    {
        public AccountingExportBalances Balances = new AccountingExportBalances();
        public List<Line> Lines = new List<Line>();

        /// <summary>
        /// A transaction of the summary: its kind (Sales, Levies, Expenses, Payments), item, GL code, debtor and folio, dates,
        /// amount as the folio holds it (tax included), tax, and revenue centre.
        /// </summary>
        public class Line
        {
            public int TransactionID;
            public int ReservationID;
            public int AccountID;
            public string Kind = "";
            public string Description = "";
            public string GLCode = "";
            public string GLDescription = "";
            public string Debtor = "";
            public DateTime DateEffective;
            public DateTime BankDate;
            public DateTime DateCreated;
            public DateTime DateArrival;
            public decimal Amount;
            public decimal Tax;
            public decimal TaxPercentage;
            public string RevenueCentre = "";
        }
    }
}
