namespace SdlUtils.Structs
{
    public partial struct DebtorAgeing
    {
        /// <summary>The guest's reservation where the debtor is a guest (no account), else 0.</summary>
        public int reservationID;
        /// <summary>
        /// In a default DebtorAgeing, debtorName and comments are null and every amount and
        /// reservationID is 0.
        /// </summary>
        public string debtorName;
        public string comments;
        /// <summary>Owed for less than 30 days.</summary>
        public decimal current;
        /// <summary>The part of current owed for 7 days or less.</summary>
        public decimal days7;
        public decimal days30;
        public decimal days60;
        public decimal days90;
        /// <summary>Owed for 120 days or more.</summary>
        public decimal days120;
    }
}
