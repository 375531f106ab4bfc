using System;
using System.Collections.Generic;
using SdlUtils;
using SdlUtils.Structs;

namespace POSSlipBuilder.Models
{
    /// <summary>A slip ready to print: its text, the printer it goes to, and whether it prints raw.</summary>
    public class SlipData
    {
        public int SlipQueueID { get; set; }
        public string PrinterName { get; set; }
        public bool PrintRaw { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
    }

    /// <summary>A line of a formatted docket.</summary>
    public class DocketLine
    {
        public string Description { get; set; }
        public int Quantity { get; set; }
        public decimal Amount { get; set; }
    }

    /// <summary>A docket (bill) that the POS client lays out itself.</summary>
    public class DocketConstructionData
    {
        public int SlipQueueID { get; set; }
        public string PrinterName { get; set; }
        public string VenueName { get; set; }
        public string TableName { get; set; }
        public string UserName { get; set; }
        public string RoomName { get; set; }
        public int ReservationID { get; set; }
        public int InvoiceID { get; set; }
        public DateTime Date { get; set; }
        public List<DocketLine> Lines { get; set; }
        public decimal Total { get; set; }
        public decimal Tax { get; set; }
        public decimal Paid { get; set; }
        public decimal Balance { get; set; }
        public string ZapperSiteID { get; set; }
        public bool ShowSignature { get; set; }
    }

    /// <summary>A cash drawer to open, on the printer it hangs on.</summary>
    public class CashDrawerConstructionData
    {
        public string PrinterName { get; set; }
        public int SlipQueueID { get; set; }
    }

    /// <summary>What the print agent receives when it polls: slips, formatted dockets and drawers to open.</summary>
    public class PrintingData
    {
        public List<SlipData> SlipData { get; set; }
        public List<DocketConstructionData> DocketData { get; set; }
        public List<CashDrawerConstructionData> CashDrawerData { get; set; }
    }

    /// <summary>An order to print in the kitchen and bar.</summary>
    public class POSPrintDetails
    {
        public int PosTabId { get; set; }
        public int PosTerminalID { get; set; }
        public SdhTerminal PosTerminal { get; set; }
        public List<SdhTransaction> Trans { get; set; }
        public bool IsVoid { get; set; }
        public bool ProcessWithMessage { get; set; }
        public List<POSProductsPerPrinter> PosProductsPerPrinterList { get; set; }
        public string TableName { get; set; }
        public int UserId { get; set; }
        public int ActiveUserID { get; set; }
        public string CombinedPrinter { get; set; }
        public List<PosTransactionListViewDetails> TransactionListViewDetails { get; set; }
        public bool EnablePlateControl { get; set; }
        public bool UsingLocalPrinting { get; set; }
        public List<POSReturnStock> ReturnsStruct { get; set; }
    }

    /// <summary>The plate-controlled lines of a tab to call ("plate now").</summary>
    public class PosPlateDetails
    {
        public int PosTabID { get; set; }
        public List<SdhTransaction> TransToPlate { get; set; }
        public List<SdhTransaction> AllTrans { get; set; }
        public SdhTerminal PosTerminal { get; set; }
        public int ActiveUserID { get; set; }
    }
}
