namespace SdlUtils.Structs
{
    /// <summary>
    /// Who may be charged on a reservation: its guest, or a guest or account added to it (SxReservationBillAccounts);
    /// an ID of -1 is none.
    /// </summary>
    public class BillAccount
    {
        public int ReservationBillAccountID = -1;
        public int ReservationID = -1;
        public int ContactID = -1;
        public int AccountID = -1;
        public string Name = "";
    }
}
