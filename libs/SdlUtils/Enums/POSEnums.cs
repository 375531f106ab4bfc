using System;

namespace SdlUtils.Enums
{
    /// <summary>The kinds of slip in the print queue (SlipQueue.SlipType). Producers and the poller name some kinds twice.</summary>
    public enum SlipTypes
    {
        Order = 0,
        SaleOrder = Order,
        Docket = 1,
        Cashup = 2,
        CashUp = Cashup,
        Payout = 3,
        PayOut = Payout,
        PlateControl = 4,
        CashDrawer = 5
    }

    /// <summary>What a transaction line is: a sale, a payment, an expense (discount, gratuity, refund) or a payout.</summary>
    public enum TransactionTypes
    {
        Error = 0,
        Sale = 1,
        EPayment = 2,
        Expense = 3,
        Payout = 4
    }

    /// <summary>Payment types (SdlPaymentTypes.PaymentTypeID) that the code names.</summary>
    public enum PaymentTypes
    {
        Cash = 1,
        CreditCard = 2,
        Supplier = 8,
        Payout = 9
    }

    /// <summary>Whether a sold line was returned (SdTransactions.ReturnedType).</summary>
    public enum ReturnedTypes : byte
    {
        None = 0,
        NONE = None,
        EXCHANGEABLE = 1,
        Exchanged = 2,
        Returned = 3
    }

    /// <summary>How a rate is charged (SdlRateValues.RateType).</summary>
    public enum RateTypeConsts
    {
        PER_UNIT = 0,
        PER_PERSON = 1,
        PER_PACKAGE = 2
    }

    /// <summary>The kind of rate name asked for.</summary>
    public enum RateConsts
    {
        Rate = 0,
        Package = 1
    }

    /// <summary>Reservation status (SdReservations.ReservationStatusID).</summary>
    public enum ResStatus
    {
        Provisional = 1,
        Confirmed = 2,
        CheckedIn = 3,
        CheckedOut = 4,
        Cancelled = 5,
        PROVISIONAL = Provisional,
        CHECKEDIN = CheckedIn,
        CHECKEDOUT = CheckedOut
    }

    /// <summary>The applications a user may open (SdUsers.AuthApps, a bit set).</summary>
    [Flags]
    public enum AuthApp
    {
        None = 0,
        Reservations = 1,
        Accounting = 2,
        Conferences = 4
    }

    /// <summary>Account types (SdAccounts.AccountTypeID) that the code names.</summary>
    public enum AccountTypes
    {
        Debtor = 1,
        Employee = 7,
        Internal = 11
    }

    /// <summary>POS rights a user may hold (SxUserRights.RightID).</summary>
    public enum POSAuthApps
    {
        RemovePlateListItems = 101
    }

    /// <summary>Privilege levels a user may hold (SxUserRights.RightID).</summary>
    public enum PrivLevelsEnum
    {
        SeeOtherUsersTab = 201
    }

    /// <summary>The programs of the suite that a licence lets a site run (bit values).</summary>
    public enum ProgramTypes
    {
        PointOfSale = 2,
        DeliveryAndCollection = 128
    }

    /// <summary>The kind of a PayBay payment device (SdlPaymentDevices.DeviceType).</summary>
    public enum PayBayDeviceType
    {
        None = 0,
        CreditCard = 1,
        Socket = 2
    }

    /// <summary>The transaction a PayBay device is asked to run.</summary>
    public enum PayBayTransactionType
    {
        ePayment = 0,
        eRefund = 1
    }

    /// <summary>Tax labels on a line.</summary>
    public enum TaxLabels
    {
        TAXED = 0,
        TAX_FREE = 1
    }

    /// <summary>Modifier rules (SdlModifierRules.ModifierRuleID).</summary>
    public enum ModifierRuleValues
    {
        PercentageOff = 1,
        AddAmountToBalance = 2
    }

    /// <summary>What a change of a transaction's linked ID changes.</summary>
    public enum UpdateTypes
    {
        PaymentType = 0,
        Reservation = 1
    }
}
