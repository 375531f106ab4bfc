namespace SdlUtils.Structs
{
    /// <summary>
    /// A reservation's totals: its charges (with levies) before deductions, the deductions (discounts and other expenses),
    /// what is due after them, the payments (negative, as they are held) and what is still outstanding.
    /// </summary>
    public class ReservationBalances
    {
        public decimal TotalBeforeDeductions;
        public decimal Deductions;
        public decimal TotalBalanceDue;
        public decimal Payments;
        public decimal OutstandingBalance;
    }
}
