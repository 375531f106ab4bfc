using System;

namespace SdlUtils.Structs
{
    /// <summary>A refund paid back on a reservation: a line of a refund type (SdlExpenseTypes.ShowRefund), with the card gateway's refund where one was made.</summary>
    public class RefundTransactions
    {
        public int TransactionID;
        public int ReservationID;
        public int AccountID = -1;
        public string RefundType = "";
        public decimal Amount;
        public DateTime DateCreated;
        public string UserName = "";
        public string TerminalID = "";
        public int BPayRefundID = -1;
    }
}
