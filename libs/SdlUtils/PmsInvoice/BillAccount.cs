namespace SdlUtils.PmsInvoice
{
    /// <summary>A billing account of a reservation (SxReservationBillAccounts): the account or contact that a share of its folio is billed to.</summary>
    public partial class BillAccount
    {
        public int ReservationBillAccountID = -1;
        public int ReservationID = -1;
        public int AccountID = -1;
        public int ContactID = -1;
    }
}
