namespace SdlUtils.Structs
{
    /// <summary>
    /// The money side of cancelling a reservation: its charges not yet invoiced are reversed, and the fee (where
    /// above 0) is charged with the fee product.
    /// </summary>
    public class ProcessCancellationStruct
    {
        public int ReservationID = -1;
        public decimal CancellationFee;
        public int FeeProductID = -1;
        public string Reason = "";
        public string TerminalID = "";
        public int ActiveUserID = -1;
    }
}
