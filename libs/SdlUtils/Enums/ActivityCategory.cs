/*
 * Numbers the program areas that an activity-log entry is filed under, by its stored category ID.
 */
namespace SdlUtils.Enums
{
    /// <summary>The area of the program that an activity-log entry (SdActivityLog.CategoryID) belongs to.</summary>
    public enum ActivityCategory
    {
        Admin = 0,
        Channel = 1,
        ChannelManagemant = 2,
        /// <summary>
        /// An alias of value 2: both names store and read back the same number.
        /// </summary>
        ChannelManagement = ChannelManagemant,
        Reservations = 3,
        Update = 4,
        POS = 5,
        Transactions = 6,
        /// <summary>
        /// The aliases add no new numbers; Financial, for example, is 6, like Transactions.
        /// </summary>
        Reservation = Reservations,
        Transaction = Transactions,
        Financial = Transactions,
        System = 7,
        Contact = 8,
        Conference = 9,
        Stock = 10,
        Invoice = 11,
        Rates = 12,
        Accounts = 13,
        Reviews = 14,
        Housekeeping = 15,
        AutoMail = 16,
        Document = 17,
        Product = 18,
        StockTakes = 19,
        DAYEND = 20,
        RateLevies = Rates,
        Invoicing = Invoice
    }
}
