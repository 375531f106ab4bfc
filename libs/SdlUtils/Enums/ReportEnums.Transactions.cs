namespace SdlUtils.Enums
{
    /// <summary>What a month-end report shows (0: everything).</summary>
    public enum ReportingFilter
    {
        /// <summary>
        /// 0 shows every kind. The others narrow the report to one kind.
        /// </summary>
        All = 0,
        SalesCharges = 1,
        Levies = 2,
        Expenses = 3,
        Payments = 4,
        Corrections = 5
    }

    /// <summary>The expense types that the program keeps for events (SdlExpenseTypes.ExpenseTypeID).</summary>
    public enum ExpenseTypes
    {
        /// <summary>
        /// These values are stored expense type IDs, so renumbering them would point at other rows.
        /// </summary>
        Commission = 6,
        EventDeposit = 11,
        EventCharge = 12
    }
}

namespace SdlUtils
{
    /// <summary>The product types whose products are stocked and sold: products, services and raw materials.</summary>
    public enum ProductType
    {
        /// <summary>
        /// The value follows ProductTypeTypes.Inventoried, so changing that changes this.
        /// </summary>
        ProductsServicesRawMaterials = (int)Enums.ProductTypeTypes.Inventoried
    }
}

namespace SdlUtils.Enums
{
    /// <summary>The kinds of POS table (SdPosTabs.TableTypeID).</summary>
    public enum PosTableType
    {
        SitDown = 1,
        Sale = 2,
        TakeOut = 3,
        Delivery = 4,
        POSCashier = 5
    }
}

namespace SdlUtils.Enums
{
    /// <summary>The expense types that refund a levy or a payment (SdlExpenseTypes.ExpenseTypeID).</summary>
    public enum ExpenseTypeTypes
    {
        /// <summary>
        /// These values are stored expense type IDs and must keep their numbers.
        /// </summary>
        Refund_Levy = 21,
        Refund_Payment = 22,
        Payment_Refund = 23,
        Levy_Refund = 24
    }

    /// <summary>Reservation statuses the income reports single out: a block (out of service) holds a room unsold.</summary>
    public enum ReservationStatusTypes
    {
        Block = 6,
        /// <summary>
        /// OutOfService is Block under a second name. Converting 6 to text gives one of the two
        /// names, and which one is not fixed.
        /// </summary>
        OutOfService = Block
    }
}
