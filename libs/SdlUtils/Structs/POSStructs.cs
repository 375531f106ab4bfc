using System;
using System.Collections.Generic;
using SdlUtils.Enums;

namespace SdlUtils.Structs
{
    /// <summary>The rate rules to check or charge for a tab, with the charge that triggers them.</summary>
    public struct PosRateRulesStruct
    {
        public List<SdlPOSRateRules> PosRateRules;
        public string TerminalNo;
        public int PosTabID;
        public DateTime ChargeDate;
        public int ActiveUserID;
    }

    /// <summary>What a tab holds for one rate rule: its special line, the qualifying quantity and the tab's sales total.</summary>
    public struct PosRulesTabDetails
    {
        public int TransactionID;
        public int CountChargedProducts;
        public decimal Amount;
        public List<int> DiscountsApplied;
    }

    /// <summary>A reservation (or one of its accounts or contacts) that a tab may be charged to.</summary>
    public class ReserTagInfo
    {
        public int ResID;
        public bool IsConference;
        public string Room;
        public DateTime Arrival;
        public DateTime Departure;
        public int ContactID;
        public int AccountID;
        public string Name;
        public int ProductCount;
    }

    /// <summary>A product pre-charged to a reservation that the POS has not processed yet.</summary>
    public class ReservationProductDetails
    {
        public int TransactionID;
        public int ReservationID;
        public int AccountID;
        public int ContactID;
        public int ProductID;
        public string ProductName;
        public int Quantity;
        public decimal Amount;
        public bool IsPOSPrinted;
        public bool BlockPOS;
    }

    /// <summary>A room in house on NightsBridge that a tab may be posted to.</summary>
    public class POSNightsBridgeInHouseRoom
    {
        public int BookingID;
        public string RoomName;
        public string GuestName;
    }

    /// <summary>A guest in house on the remote Lordalia PMS.</summary>
    public class POSRemoteResInHouseGuests
    {
        public int ReservationID;
        public int ContactID;
        public int AccountID;
        public string RoomName;
        public string GuestName;
    }

    /// <summary>A house account on the remote Lordalia PMS.</summary>
    public struct POSRemoteResAccount
    {
        public string AccountNumber;
        public string AccountName;
    }

    /// <summary>Where the remote Lordalia PMS listens (SdVenue.POSRemoteResIPAddress, POSRemoteResIPPort).</summary>
    public class POSRemoteRes
    {
        public string IPAddressString;
        public int IPPort;
    }

    /// <summary>The answer of a POS call: whether it worked and the message for the user.</summary>
    public struct POSResponseStruct
    {
        public bool Result;
        public string ResponseMessage;
    }

    /// <summary>A payment tendered on a tab.</summary>
    public struct POSPaymentStruct
    {
        public int PosTabID;
        public int PosTabUserID;
        public string PosTerminalID;
        public int PaymentTypeID;
        public int PaymentDeviceID;
        public decimal Tendered;
        public decimal Change;
        public decimal Gratuity;
        public int TipUserID;
        public int TipAccountID;
        public string BuyerLPONumber;
    }

    /// <summary>An amount or a percentage of the balance (gratuity, discount), or a new price and quantity.</summary>
    public struct POSTenderedStruct
    {
        public decimal Amount;
        public decimal Percentage;
        public int TipUserID;
        public int TipAccountID;
    }

    /// <summary>A change of price or quantity on some lines of a tab.</summary>
    public struct POSEditTransStruct
    {
        public List<int> TranIDs;
        public POSTenderedStruct Tendered;
        public bool IsQty;
        public bool IsQtyAndPrice;
        public decimal NewVal;
        public int PosTabID;
        public int SupervisorUserID;
    }

    /// <summary>The lines a void left for stock handling, and the log text.</summary>
    public struct POSVoidResponseStruct
    {
        public List<SdhTransaction> Trans;
        public string VoidLog;
    }

    /// <summary>A returned line: whether its stock comes back, and why.</summary>
    public struct POSReturnStock
    {
        public int TransID;
        public bool BringBack;
        public string ReturnReason;
    }

    /// <summary>Which printer prints which products of an order, with the kitchen comment.</summary>
    public class POSProductsPerPrinter
    {
        public string mPrinter;
        public List<int> mProductIDs;
        public List<int> mCategoryIDs;
        public string mComment;
    }

    /// <summary>A line of an order as the POS showed it.</summary>
    public class PosTransactionListViewDetails
    {
        public int TransactionID;
        public string Description;
        public int Quantity;
        public decimal Amount;
        public string Comment;
    }

    /// <summary>A debtor's balance owed.</summary>
    public partial struct DebtorAgeing
    {
        public int accountID;
        public decimal balance;
    }

    /// <summary>A tax that applies to a category or expense type.</summary>
    public struct TaxInfo
    {
        public int mTaxID;
        public string mName;
        public double mPercentage;
        public bool mIsActive;
    }

    /// <summary>An ingredient of a recipe.</summary>
    public struct RecipeProductDetails
    {
        public int ProductId;
        public decimal Units;
        public decimal CostPrice;
    }

    /// <summary>A levy (SdlLevies).</summary>
    public struct LevyInfo
    {
        public int mLevyID;
        public string mName;
        public decimal mPercentage;
        public bool mIsActive;
        public bool mAccomOnly;
        public string mDescription;
        public bool mTransExist;
    }

    /// <summary>A debtor or house account (SdAccounts).</summary>
    public struct AccountsStruct
    {
        public int mAccountID;
        public string mAccountNumber;
        public string mName;
        public int mAccountTypeID;
        public bool mIsActive;
    }
}
