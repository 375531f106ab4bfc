/*
 * Reads, charges, edits, voids, returns and transfers point-of-sale rows of a tab (PosTabID) in
 * SdTransactions through static methods. Most charges build an SdhTransaction, set amount, tax and
 * user fields, and go through SaveNewTransaction, which lets a payment device approve the amount
 * first when one is set. GetTransactions turns a tab's rows into display Transaction objects,
 * folds levy rows into their source rows and adds comment, separator and allocation rows with
 * negative IDs. Modifier rows point at their parent through Modifier_TransactionID or
 * ModifierExpenseTranID, and the void methods follow these links to cancel children with their
 * parents.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Linq;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using SBase;
using SdlUtils;
using SdlUtils.Conversion;
using SdlUtils.Enums;
using SdlUtils.Services;
using SdlUtils.Structs;

namespace StandalonePOS
{
    /// <summary>
    /// Holds no instance state: every member is static, and the methods that query open their own
    /// database handler, so they can be called in any order.
    /// </summary>
    public class Transactions
    {
        #region constants
        
        /// <summary>
        /// One row from getTranIDs: the transaction ID, the room reservation it is allocated to
        /// (Room_ProductID) and the reservation it is already linked to (ReservationID).
        /// </summary>
        private struct tranTag
        {
            public int TranID;
            public int ResID;
            /// <summary>
            /// A positive value means the row already sits on a reservation; TransferPOSTransToRoom
            /// skips such rows when closing to a reservation, and TransferPOSTransDirectlyToRoom
            /// always skips them.
            /// </summary>
            public int AlreadyLinkResID;
        }

        /// <summary>
        /// A modifier line chosen with a product charge. ChargePOSTransactionProduct zeroes
        /// positive Price values when the main product is charged at zero but has a rate price, and
        /// hands the list back in POSChargeResponse.ModifierList.
        /// </summary>
        public struct ModifierDetailsStruct
        {
            public int ProductID;
            public int ModifierID;
            public int Quantity;
            public Decimal Price;
            public int StorageAreaID;
            public int RoomProductID;

            public int ModifierProductID;
        }

        /// <summary>
        /// Input to AddPOSRefund. Amount is saved with the sign it is given, and a zero Amount
        /// saves nothing.
        /// </summary>
        public struct POSRefundStruct
        {
            public int ExpenseTypeID;
            public int ActiveUserID;
            public Decimal Amount;
            public int PosTabID;
            public string PosTerminalID;

            public string TerminalID;
        }

        /// <summary>
        /// Everything ChargePOSTransactionProduct needs to charge one product line. Price is a line
        /// price: it is doubled for doubles, replaced by the staff price when TableAccountID is
        /// set, and negated when ReturnedType is not None.
        /// </summary>
        public struct POSProductChargeStruct
        {
            /// <summary>
            /// When true, quantity and price are doubled and the row is flagged IsPOSDouble;
            /// EditPOSTransactions then skips such rows when a quantity edit sets the value to zero
            /// or below.
            /// </summary>
            public bool ChargeAsDouble;
            public int PosRateRuleID;
            public int Qty;
            public Decimal Price;
            public int PosTabID;
            /// <summary>
            /// A positive value switches Price to EmployeeAccounts.GetStaffAmount before the
            /// transaction is built.
            /// </summary>
            public int TableAccountID;
            public List<ModifierDetailsStruct> ModifierList;
            public int ProductID;
            public int CategoryID;

            public int ModifierID;
            public string Barcode;
            public int POSRateRuleLinkID;
            public int ModifierProdID;
            /// <summary>
            /// Copied to Modifier_TransactionID of the new row, which links it under a parent
            /// product line.
            /// </summary>
            public int ModifierTranID;
            /// <summary>
            /// Copied to Room_ProductID. A positive value marks the charge as allocated to that
            /// reservation for the direct room transfer methods.
            /// </summary>
            public int RoomProductID;
            public int ActiveUserID;
            /// <summary>
            /// Pre-built modifier rows. Each one is saved after the main row, with
            /// ModifierExpenseTranID set to the new row's ID.
            /// </summary>
            public List<SdhTransaction> Trans;
            /// <summary>
            /// Its Description becomes the row's comment unless a matching selling option comment
            /// replaces it.
            /// </summary>
            public SdhProduct Product;
            public int StorageAreaID;
            public Terminal.POSTerminal Terminal;
            /// <summary>
            /// Stored as POSComment. Each non-empty line comes back in the response as a comment
            /// row.
            /// </summary>
            public string TranComment;
            public int SubCategoryID;
            public int PosTabTypeID;
            /// <summary>
            /// Appended verbatim to the row's Comments after the product or modifier text.
            /// </summary>
            public string AddedComment;
            public ReturnedTypes ReturnedType;
            public bool RateRuleApplied;
        }

        /// <summary>
        /// Result of ChargePOSTransactionProduct. When the main row fails to save, Saved stays
        /// false, TransID stays -1 and Transactions stays empty.
        /// </summary>
        public struct POSChargeResponse
        {
            public List<ModifierDetailsStruct> ModifierList;
            public int TransID;
            public List<Transaction> Transactions;
            public bool Saved;
        }

        /// <summary>
        /// One ProcessMessage update for UpdatePOSTransProcessMessage.
        /// </summary>
        public struct POSProccessMessageStruct
        {
            public int TransactionID;
            public string Message;
        }

        /// <summary>
        /// Display row produced by GetTransactions and mapChargeTransaction. Not every row is a
        /// database transaction, as the sentinel values of TransactionID show.
        /// </summary>
        public class Transaction
        {
            /// <summary>
            /// Positive for real rows, -1 for the "Allocated To" summary rows, and -2 for comment
            /// and separator lines, which carry only a Description.
            /// </summary>
            public int TransactionID { get; set; }
            public string Description { get; set; }
            public int Quantity { get; set; }
            /// <summary>
            /// Derived as Total divided by Quantity when Quantity exceeds 1, otherwise equal to
            /// Total. For allocation rows it is the negated sum of unit prices.
            /// </summary>
            public Decimal UnitPrice { get; set; }
            /// <summary>
            /// The row's amount plus the amounts of all rows whose LevySource_TransactionID points
            /// at it.
            /// </summary>
            public Decimal Total { get; set; }
            public DateTime DateCreated { get; set; }
            public bool IsPOSPrinted { get; set; }
            public int Modifier_TransactionID { get; set; }
            /// <summary>
            /// GetTransactions fills it from the product type's PlateControl flag;
            /// mapChargeTransaction always sets it false.
            /// </summary>
            public bool PlateControlled { get; set; }
            public bool HasBeenPlated { get; set; }
            public int PaymentTypeID { get; set; }
            public int ExpenseTypeID { get; set; }
            public int LevyID { get; set; }
            public string SellingOptions { get; set; }
            public int PosRateRuleID { get; set; }
            public string ProcessMessage { get; set; }
            /// <summary>
            /// Cast from the raw byte column read at ordinal 21.
            /// </summary>
            public ReturnedTypes ReturnedType { get; set; }
        }

        #endregion constants

        #region get

        /// <summary>
        /// Builds a tab's display list from one batch of three SELECTs, read in order: line items,
        /// then allocation totals per reservation and account, then account-only allocation totals.
        /// pClosedTable widens the second query to take in the tab's external account and
        /// reservation and adds a tab-name column. A non-empty pSeparatorText inserts separator
        /// rows at the tab's stored SeparatorIndexes.
        /// </summary>
        public static List<Transaction> GetTransactions(int pPosTabID, bool pClosedTable, string pSeparatorText)
        {
            List<Transaction> _resultList = new List<Transaction>();
            // Account names live in a shared table. Its name comes from the cache and is spliced
            // into the SQL text.
            string mSharedAccounts = SdlCache.GetSharedTableName("SdAccounts");
            SdhPosTab _posTab = new SdhPosTab();
            // The tab is loaded only when separators are requested, because SeparatorIndexes is
            // read only in that case.
            if (!string.IsNullOrEmpty(pSeparatorText))
            { _posTab.Load(pPosTabID); }
            // Column order matters because the reader below works by ordinal: Quantity is at 2,
            // TransactionID at 5, POSComment at 7 and ReturnedType at 21. Inserting or removing a
            // column shifts every later index. ProcessMessage appears twice, and the reader uses
            // the copy at 20.
            string _query =
            " SELECT Comments " +
            " ,(SELECT ProductID FROM SdReservations (NOLOCK) WHERE ReservationId = Room_ProductID) AS ProductID " +
            " ,Quantity " +
            " ,UnitPrice " +
            " ,Amount " +
            " ,TransactionID " +
            " ,IsPOSPrinted " +
            " ,POSComment " +
            " ,DateCreated " +
            " ,(SELECT SellingOptions FROM SdlProducts P (NOLOCK) WHERE P.ProductID=SdTransactions.ProductID) " +
            " AS SellingOptions " +
            " ,ReservationID " +
            " ,LevyID " +
            " ,CategoryID " +
            " ,HasBeenPlated " +
            " ,Modifier_TransactionID " +
            " ,(SELECT PT.PlateControl FROM SdlProductTypes PT (NOLOCK) WHERE PT.ProductTypeID=SdTransactions.CategoryID) " +
            " AS PlateControlled " +
            " ,PosRateRuleID " +
            " ,ProcessMessage " +
            " ,PaymentTypeID " +
            " ,ExpenseTypeID " +
            " ,ProcessMessage " +
            " ,ReturnedType " +
            " FROM SdTransactions (NOLOCK) WHERE PosTabID=@PosTabID AND Cancel_TransactionID IS NULL " +
            " ORDER BY DateCreated";
            // The closed-table variant also counts rows when the tab itself has an external
            // reservation. It returns PosTabName as column 5, which the reader uses to skip tabs
            // whose name ends in "(CN)".
            if (pClosedTable)
            {
                _query +=
                    " SELECT " +
                    " AccountID " +
                    " ,ReservationID " +
                    " ,SUM(UnitPrice) " +
                    " ,SUM(Amount) " +
                    " ,(CASE WHEN SdTransactions.AccountID IS NOT NULL " +
                    " OR (((SELECT SdPosTabs.ExternalAccountID FROM SdPosTabs WHERE SdPosTabs.PosTabID=@PosTabID) IS NOT NULL))" +
                    " THEN (SELECT A.Name FROM " + mSharedAccounts + " A (NOLOCK) WHERE A.AccountID=SdTransactions.AccountID " +
                    " )" +
                    " END) AS AccountName " +
                    " ,(SELECT Name FROM SdPosTabs WHERE SdPosTabs.PosTabID=@PosTabID)  AS PosTabName" +
                    " FROM SdTransactions (NOLOCK) " +
                    " WHERE " +
                    "(ReservationID IS NOT NULL OR ((SELECT SdPosTabs.ExternalReservationID FROM SdPosTabs WHERE SdPosTabs.PosTabID=@PosTabID)" +
                    " IS NOT NULL)) " +
                    " AND PosTabID=@PosTabID AND IsTransferred=" + DatabaseHandler.SQLBoolean(false) + " AND" +
                    " Cancel_TransactionID IS NULL" +
                    " GROUP BY ReservationID,AccountID"; 
            }
            else
            {
                // The open-table variant returns only columns 0 to 4 and requires the reservation
                // on the row itself.
                _query +=
                    " SELECT " +
                    " AccountID " +
                    " ,ReservationID " +
                    " ,SUM(UnitPrice) " +
                    " ,SUM(Amount) " +
                    " ,(CASE WHEN SdTransactions.AccountID IS NOT NULL " +
                    " THEN (SELECT A.Name FROM " + mSharedAccounts + " A (NOLOCK) WHERE A.AccountID=SdTransactions.AccountID) " +
                    " END) AS AccountName" +
                    " FROM SdTransactions (NOLOCK) " +
                    " WHERE ReservationID IS NOT NULL AND PosTabID=@PosTabID AND IsTransferred=" + DatabaseHandler.SQLBoolean(false) + " AND Cancel_TransactionID IS NULL" +
                    " GROUP BY ReservationID,AccountID";
            }
            // Third result set: rows allocated to an account but not to a reservation, grouped per
            // account. It returns nothing when the tab has an external reservation or a
            // CNOrigPosTabID. Column 4 is the tab's external account ID.
            _query +=
                " SELECT " +
                    " (SELECT A.Name FROM " + mSharedAccounts + " A (NOLOCK) WHERE A.AccountID=SdTransactions.AccountID) " +
                    " ,SUM(UnitPrice) " +
                    " ,SUM(Amount) " +
                    " ,(SELECT Name FROM SdPosTabs WHERE SdPosTabs.PosTabID=@PosTabID)  AS PosTabName" +
                    " ,(SELECT SdPosTabs.ExternalAccountID FROM SdPosTabs WHERE SdPosTabs.PosTabID=@PosTabID) " +
                    " FROM SdTransactions (NOLOCK) " +
                    " WHERE (ReservationID IS NULL AND ((SELECT SdPosTabs.ExternalReservationID FROM SdPosTabs " +
                    " WHERE SdPosTabs.PosTabID=@PosTabID) IS NULL)) AND (AccountID IS NOT NULL OR ((SELECT SdPosTabs.ExternalAccountID FROM SdPosTabs WHERE SdPosTabs.PosTabID=@PosTabID) IS NOT NULL))" +
                    " AND PosTabID=@PosTabID AND IsTransferred=" + DatabaseHandler.SQLBoolean(false) + " AND Cancel_TransactionID IS NULL AND ((SELECT SdPosTabs.CNOrigPosTabID FROM SdPosTabs WHERE SdPosTabs.PosTabID=@PosTabID) IS NULL) GROUP BY AccountID";
            // The three result sets are walked with NextResult, and each block runs only when its
            // result set exists.
            using (var _dbman = DatabaseHandler.GetDatabaseHandler(""))
            {
                // Only @PosTabID is a parameter, and every statement in the batch shares it.
                _dbman.CreateCommand(_query, null);
                _dbman.AddParameter("@PosTabID", DbType.Int32, pPosTabID, ParameterDirection.Input);
                using (DbDataReader _reader = _dbman.ExecuteReader())
                {
                    while (_reader.Read())
                    {
                        var _result = new Transaction();
                        _result.Description = _dbman.SQLGetString(_reader, 0);
                        // GetInt16 needs Quantity to be a non-null smallint; any other column type
                        // throws InvalidCastException.
                        _result.Quantity = _reader.GetInt16(2);
                        _result.TransactionID = _dbman.SQLGetId(_reader, 5);
                        // Levies are added before the unit price is derived. For example, a row of
                        // 30 with levy rows of 1.5 and 1.5 and quantity 3 shows Total 33 and
                        // UnitPrice 11.
                        _result.Total = addLevyAmountToTotal(_result.TransactionID, _dbman.SQLGetDecimal(_reader, 4));
                        _result.UnitPrice = _result.Quantity > 1 ? _result.Total / _result.Quantity : _result.Total;
                        _result.DateCreated = _dbman.SQLGetDateTime(_reader, 8);
                        _result.IsPOSPrinted = _dbman.SQLGetBoolean(_reader, 6);
                        _result.PosRateRuleID = _dbman.SQLGetId(_reader, 16);
                        _result.SellingOptions = _dbman.SQLGetString(_reader, 9);
                        _result.LevyID = _dbman.SQLGetId(_reader, 11);
                        _result.Modifier_TransactionID = _dbman.SQLGetId(_reader, 14);
                        _result.PlateControlled = _dbman.SQLGetBoolean(_reader, 15);
                        _result.HasBeenPlated = _dbman.SQLGetBoolean(_reader, 13);
                        _result.PaymentTypeID = _dbman.SQLGetId(_reader, 18);
                        _result.ExpenseTypeID = _dbman.SQLGetId(_reader, 19);
                        _result.ProcessMessage = _dbman.SQLGetString(_reader, 20);
                        // GetByte needs a non-null tinyint, so a NULL ReturnedType throws.
                        var _returnedType = _reader.GetByte(21);
                        _result.ReturnedType = (ReturnedTypes)_returnedType;
                        // Levy rows are not listed on their own, because addLevyAmountToTotal has
                        // already folded their amounts into their source row.
                        if (_result.LevyID > 0) continue;/*dont add levies here*/
                        _resultList.Add(_result);/*add primary*/
                        // POSComment lines are emitted right after their item as ID -2 rows. Empty
                        // lines, such as the one left by a trailing "\n", are dropped.
                        foreach (string mComment in _dbman.SQLGetString(_reader, 7).Split('\n'))
                        {
                            if (!string.IsNullOrEmpty(mComment))
                            {
                                var _commentLine = new Transaction();
                                _commentLine.TransactionID = -2;
                                _commentLine.Description = mComment;
                                _resultList.Add(_commentLine);/*add comments*/
                            }
                        }

                        // SeparatorIndexes holds list positions, and the check uses the count
                        // after the item and its comments are added. An index of 3 after an item
                        // with two comment lines therefore places the separator fourth.
                        if (!string.IsNullOrEmpty(pSeparatorText) && _posTab.SeparatorIndexes.Contains(_resultList.Count))
                        {
                            var _separator = new Transaction();
                            _separator.TransactionID = -2;
                            _separator.Description = pSeparatorText;
                            _resultList.Add(_separator);/*add separator*/
                        }
                    }

                    // Second result set: one row per reservation and account pair, shown as a
                    // single negative line so the allocated total offsets the items above it.
                    if (_reader.NextResult())
                    {
                        while (_reader.Read())
                        {
                            int mAccountID = _dbman.SQLGetId(_reader, 0);
                            int mResID = _dbman.SQLGetId(_reader, 1);
                            // The pClosedTable test must come first, because the open-table query
                            // has no column 5 to read.
                            if (pClosedTable && _dbman.SQLGetString(_reader, 5).EndsWith("(CN)"))
                            { continue; }/*skip CN's for allocated transactions*/
                            // The name shown is chosen in order: the account name when an account
                            // is set, else the reservation's guest name, else column 5, the tab
                            // name, which only the closed-table query returns.
                            string mDescription = "Allocated To : ";
                            if (mAccountID > 0)
                            { mDescription += _dbman.SQLGetString(_reader, 4); }
                            else if (mResID > 0)
                            { mDescription += SdhReservation.GetGuestName(mResID); }
                            else
                            { mDescription += _dbman.SQLGetString(_reader, 5); }
                            var _transResult = new Transaction();
                            _transResult.TransactionID = -1;
                            _transResult.Description = mDescription;
                            _transResult.Quantity = 1;
                            // Both sums are negated, so 45.00 allocated appears as -45.00.
                            _transResult.UnitPrice = _dbman.SQLGetDecimal(_reader, 2) * -1;
                            _transResult.Total = _dbman.SQLGetDecimal(_reader, 3) * -1;
                            _transResult.IsPOSPrinted = true;
                            _resultList.Add(_transResult);/*add account allocated transactions*/
                        }
                    }
                    // Third result set: account-only allocations, labelled either from the tab's
                    // external account or from the local account name.
                    if (_reader.NextResult())
                    {
                        while (_reader.Read())
                        {

                            var mExternalAccountID = _dbman.SQLGetId(_reader, 4);
                            // A positive external account ID means the tab is linked to a remote
                            // account. Its name is looked up only when the configured remote
                            // reservation type matches and is active; otherwise the text stays
                            // "Allocated To Remote Account".
                            var mLinkedToAccount = mExternalAccountID > 0;
                            string mAccountName = _dbman.SQLGetString(_reader, 0);
                            string mDescription = "Allocated To : ";
                            if (mLinkedToAccount)
                            {
                                mDescription = "Allocated To Remote Account";
                                var _remoteReservations =
                               RemoteReservations.RemoteReservationsWrapper.GetRemoteReservations();
                                if (_remoteReservations.SystemType == RemoteReservations.RemoteResTypeEnum.Semper && _remoteReservations.IsActive())
                                {
                                    var mRemoteAccounts = new List<POSRemoteResAccount>();
                                    if (mRemoteAccounts.Count <= 0)
                                        mRemoteAccounts = new RemoteReservations.LordaliaRemoteReservations().GetRemoteAccounts<POSRemoteResAccount>();
                                    if (mRemoteAccounts != null && mRemoteAccounts.Count > 0)
                                    {
                                        // Accounts are matched by comparing AccountNumber with the
                                        // external ID's string form, so "123" matches 123 only
                                        // without padding or leading zeros.
                                        var mAccount = mRemoteAccounts.FirstOrDefault(A => A.AccountNumber == mExternalAccountID.ToString());
                                        if (!string.IsNullOrEmpty(mAccount.AccountNumber?.Trim()))
                                            mDescription = "Allocated To : " + mAccount.AccountName;
                                    }
                                }
                            }
                            else
                            {
                                // Local accounts whose name ends in "(CN)" produce no allocation
                                // row.
                                if (mAccountName.EndsWith("(CN)")) { continue; }/*skip CN's for allocated transactions*/
                                mDescription += mAccountName;
                            }

                            var _transResult = new Transaction();
                            _transResult.TransactionID = -1;
                            _transResult.Description = mDescription;
                            _transResult.Quantity = 1;
                            _transResult.UnitPrice = _dbman.SQLGetDecimal(_reader, 1) * -1;
                            _transResult.Total = _dbman.SQLGetDecimal(_reader, 2) * -1;
                            _transResult.IsPOSPrinted = true;
                            _resultList.Add(_transResult);/*add account allocated transactions*/
                        }
                    }
                }
            }
            return _resultList;
        }

        #endregion get

        #region charge

        /// <summary>
        /// Records a tender as a payment row of Tendered minus Change: Tendered 100 and Change 20
        /// save -80 with CashChangeAmount 20. For a card device the card transaction is started
        /// first, and a failure there returns before anything is saved. Result stays true unless a
        /// step fails, and ResponseMessage then says which step failed.
        /// </summary>
        public static POSResponseStruct AddPOSPayment(POSPaymentStruct pPayment, int pActiveUserID)
        {
            var mResult = new POSResponseStruct();
            mResult.Result = true;
            mResult.ResponseMessage = "";
            var mAmount = pPayment.Tendered - pPayment.Change;
            var mTran = new SdhTransaction();
            mTran.Initialise(TransactionTypes.EPayment);
            mTran.Comments = SdlCache.GetPaymentTypeDescription(pPayment.PaymentTypeID);
            mTran.PaymentTypeID = pPayment.PaymentTypeID;
            // Positive amounts are negated so that payments reduce the tab balance; zero or
            // negative amounts are stored unchanged.
            mTran.Amount = mAmount <= 0 ? mAmount : mAmount * -1;
            mTran.CashChangeAmount = pPayment.Change;
            mTran.PosTabID = pPayment.PosTabID;
            mTran.DateEffective = DateTime.Now;
            mTran.IsPOSPrinted = true;
            mTran.POSTerminalID = pPayment.PosTerminalID;
            // The device ID is kept only for credit-card payments that name a device; otherwise
            // the new PaymentDevice's default DeviceID is used.
            var mPaymentDevice = new PaymentDevice();
            if (pPayment.PaymentTypeID == (int)PaymentTypes.CreditCard && pPayment.PaymentDeviceID > 0)
            {
                mPaymentDevice.DeviceID = pPayment.PaymentDeviceID;
            }
            mTran.PaymentDeviceID = mPaymentDevice.DeviceID;
            var mGratuity = 0.0M;
            // A card-type device is charged before saving, and an empty reference stops the method
            // with Result false and no row written.
            if (PayBayInterface.GetPaymentDeviceType(mTran.PaymentDeviceID) == (int)PayBayDeviceType.CreditCard)
            {
                var mCCRef = PayBayInterface.StartTransaction(mTran.PaymentDeviceID, PayBayTransactionType.ePayment, mAmount, pActiveUserID);
                if (!string.IsNullOrEmpty(mCCRef))
                {
                    // With mAmount 80 the stored amount is -80, so mAmount is not below it and the
                    // amount is set to -80 again. The gratuity branch instead sets mGratuity to
                    // mTran.Amount minus mAmount.
                    if (mAmount < mTran.Amount)
                    { mGratuity = (mAmount - mTran.Amount) * -1; }
                    else
                    { mTran.Amount = -mAmount; }
                    mTran.CreditCardReference = mCCRef;
                }
                else
                {
                    mResult.Result = false;
                    mResult.ResponseMessage = "Could not process credit card transaction !";
                    return mResult;
                }
            }

            // The venue setting decides whose takings the payment counts under: the tab's user or
            // the user at the terminal.
            var mUserID = SdlCache.ActiveVenue.AllocateSupervisorPaymentsToWaiter ? pPayment.PosTabUserID : pActiveUserID;

            // SaveNewTransaction may route the save through a socket payment device. On failure,
            // the card message is used only when a device ID is set.
            if (!SaveNewTransaction(ref mTran, -1, -1, -1, mTran.PaymentTypeID, true, mUserID))
            {
                if (mTran.PaymentDeviceID > 0)
                {
                    mResult.Result = false;
                    mResult.ResponseMessage = "Could not process credit card transaction !";
                }
                else
                {
                    mResult.Result = false;
                    mResult.ResponseMessage = "Could not add a payment !";
                }
            }
            else
            {
                /*need to add gratuity from change given, and also enter users inputted gratuity*/
                if (mGratuity > 0)
                {
                    // Gratuities are recorded only after the payment has saved. The card-derived
                    // gratuity and the user-entered one each get their own row.
                    addPaymentGratuity(mTran, mGratuity, pPayment.PosTabUserID, pPayment.BuyerLPONumber, pPayment.TipUserID, pPayment.TipAccountID);
                }
                // A user-entered gratuity is added even when the card step produced one, so both
                // rows can exist.
                if (pPayment.Gratuity > 0)
                {
                    addPaymentGratuity(mTran, pPayment.Gratuity, pPayment.PosTabUserID, pPayment.BuyerLPONumber, pPayment.TipUserID, pPayment.TipAccountID);
                }
            }

            return mResult;
        }

        /// <summary>
        /// Rewrites the given payment transaction into an expense of pAmount under expense type 26
        /// and saves it as a new row, with TransactionID reset to -1. The tip goes to pTipUserID,
        /// else to pTipAccountID, else to the tab's user, and the same ID is passed as the saving
        /// user.
        /// </summary>
        private static bool addPaymentGratuity(SdhTransaction pTran, Decimal pAmount, int pPosTabUserID, string pBuyerLPONumber, int pTipUserID, int pTipAccountID)
        {
            var mNewGratuity = pTran;
            mNewGratuity.Tip_UserID = -1;
            mNewGratuity.Tip_AccountID = -1;
            // The tip user wins over the tip account when both are set.
            if (pTipUserID > 0 || pTipAccountID > 0)
            {
                if (pTipUserID > 0)
                {
                    mNewGratuity.Tip_UserID = pTipUserID;
                }
                else if (pTipAccountID > 0)
                {
                    mNewGratuity.Tip_AccountID = Convert.ToInt32(pTipAccountID);
                }
            }
            else
            {
                mNewGratuity.Tip_UserID = pPosTabUserID;
            }

            mNewGratuity.TransactionType = TransactionTypes.Expense;
            mNewGratuity.Comments = SdlCache.GetExpenseTypeDescription(26);
            mNewGratuity.TransactionID = -1;
            // Clears the product, levy and payment links carried over from the payment, so the row
            // saves as a plain expense.
            mNewGratuity.ProductID = mNewGratuity.LevyID = mNewGratuity.PaymentTypeID = -1;
            mNewGratuity.ExpenseTypeID = 26;
            mNewGratuity.AmountInclLevies = 0;
            mNewGratuity.Amount = pAmount;
            mNewGratuity.Quantity = 1;
            mNewGratuity.DateEffective = DateTime.Now;
            mNewGratuity.IsPOSPrinted = true;
            // Only the first tax info is used, and only when it is active; later entries are
            // ignored.
            var mTaxInfos = SdlCache.GetExpenseTaxInfos(26);
            if (mTaxInfos != null)
            {
                for (var i = 0; i < mTaxInfos.Count; i++)
                {
                    if (i == 0 && mTaxInfos[i].mIsActive)
                    {
                        mNewGratuity.Tax1ID = mTaxInfos[i].mTaxID;
                        bool mIsLongStay;
                        var mTaxLabel = mNewGratuity.TaxLabel;
                        mNewGratuity.Tax1 = SdlCache.CalculateTax(out mIsLongStay, mNewGratuity.Amount, mTaxInfos[i].mTaxID, mNewGratuity.ProductID, DateTime.Now.Date, ref mTaxLabel, mNewGratuity.Quantity, false);
                        mNewGratuity.Tax1Perc = mTaxInfos[i].mPercentage;
                        mNewGratuity.IsLongStay = mIsLongStay;
                        mNewGratuity.TaxLabel = mTaxLabel;
                        // With a buyer LPO number and ESD device ID 2, the tax is taken out of the
                        // amount and the row is saved tax free. For example, 10.00 with Tax1 1.30
                        // becomes 8.70 with no tax.
                        if (!string.IsNullOrEmpty(pBuyerLPONumber) && SdlCache.Interfaces.ESDDeviceID == 2)
                        {
                            mNewGratuity.Amount -= mNewGratuity.Tax1;
                            mNewGratuity.Tax1 = 0.0m;
                            mNewGratuity.Tax1Perc = 0.0;
                            mNewGratuity.TaxLabel = TaxLabels.TAX_FREE.ToString();
                        }
                    }
                }
            }
            return SaveNewTransaction(ref mNewGratuity, -1, -1, -1, -1, true, (mNewGratuity.Tip_UserID != -1) ? mNewGratuity.Tip_UserID : mNewGratuity.Tip_AccountID);
        }

        /// <summary>
        /// Adds an expense of type 26 to the tab, either from a fixed amount or from a percentage
        /// of the tab balance. It is saved with pActiveUserID as the saving user, while the tip
        /// goes to the chosen tip user, tip account or tab user.
        /// </summary>
        public static bool AddPOSGratuity(POSTenderedStruct pTendered, int pPosTabID, string pPosTerminalNo, int pActiveUserID)
        {
            try
            {
                var _tran = new SdhTransaction();
                _tran.Initialise(TransactionTypes.Expense);
                _tran.Comments = SdlCache.GetExpenseTypeDescription(26);
                _tran.ExpenseTypeID = 26;
                if (pTendered.Amount > 0)
                {
                    _tran.Amount = pTendered.Amount;
                }
                else
                {
                    // A zero or negative Amount switches to the percentage: 10 percent of a
                    // balance of 250 gives 25.
                    _tran.Amount = getPercentageBalance(pTendered.Percentage, pPosTabID);
                }
                // Rounding is away from zero, so 12.345 becomes 12.35.
                _tran.Amount = Math.Round(_tran.Amount, 2, MidpointRounding.AwayFromZero);
                _tran.PosTabID = pPosTabID;
                _tran.DateEffective = System.DateTime.Now;
                var mTaxInfos = SdlCache.GetExpenseTaxInfos(26);
                if (mTaxInfos != null)
                {
                    for (var i = 0; i < mTaxInfos.Count; i++)
                    {
                        if (i == 0 && mTaxInfos[i].mIsActive)
                        {
                            _tran.Tax1ID = mTaxInfos[i].mTaxID;
                            bool _isLongStay;
                            var _taxLabel = _tran.TaxLabel;
                            _tran.Tax1 = SdlCache.CalculateTax(out _isLongStay, _tran.Amount, mTaxInfos[i].mTaxID, _tran.ProductID, DateTime.Now.Date, ref _taxLabel, _tran.Quantity, false, _tran.RateNameID);
                            _tran.Tax1Perc = mTaxInfos[i].mPercentage;
                            _tran.IsLongStay = _isLongStay;
                            _tran.TaxLabel = _taxLabel;
                        }
                    }
                }
                // Called before the tip fields are set, so that its return value, the tab's user,
                // can serve as the default tip recipient.
                var mChargeByUserID = SetChargedByUserID(ref _tran, pPosTabID, pActiveUserID);
                _tran.IsPOSPrinted = true;

               
                _tran.Tip_UserID = -1;
                _tran.Tip_AccountID = -1;
                // Priority is the explicit tip user, then the tip account, then the tab's user.
                if (pTendered.TipUserID > 0)
                {
                    _tran.Tip_UserID = pTendered.TipUserID;
                }
                else if (pTendered.TipAccountID > 0)
                {
                    _tran.Tip_AccountID = pTendered.TipAccountID;
             }
                else
                {
                    _tran.Tip_UserID = mChargeByUserID;
                }
                _tran.POSTerminalID = pPosTerminalNo;
              
                return SaveNewTransaction(ref _tran, -1, -1, -1, -1, true, pActiveUserID);
            }
            catch (Exception Ex)
            {
                throw new Exception("Could not add POS gratuity", Ex);
            }
        }

        #endregion charge

        #region update

        /// <summary>
        /// Writes each message to its transaction in list order and stops at the first update that
        /// touches no row. Returns true only when every item was updated; an empty list also
        /// returns true.
        /// </summary>
        public static bool UpdatePOSTransProcessMessage(List<POSProccessMessageStruct> pProccessList)
        {
            int _updatedCount = 0;
            try
            {
                string _query = "UPDATE SdTransactions SET ProcessMessage=@ProcessMessage" +
                                " WHERE TransactionID=@TransactionID";
                using (var _dbman = DatabaseHandler.GetDatabaseHandler(""))
                {
                    if (pProccessList != null && pProccessList.Count > 0)
                    {
                        for (var i = 0; i < pProccessList.Count; i++)
                        {
                            _dbman.CreateCommand(_query, null);
                            // The message passes through SQLStringPar before it is bound.
                            _dbman.AddParameter("@ProcessMessage", DbType.String, pProccessList[i].Message.SQLStringPar(true), ParameterDirection.Input);
                            _dbman.AddParameter("@TransactionID", DbType.String, pProccessList[i].TransactionID, ParameterDirection.Input);
                            // A zero row count ends the loop, so later items are not written and
                            // the method returns false.
                            if (_dbman.ExecuteNonQuery() > 0) { _updatedCount++; continue; }
                            break;
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                throw new Exception("Could not update pos trans process messages", Ex);
            }
            return _updatedCount == pProccessList.Count;
        }

        /// <summary>
        /// Adds a discount expense of type 5 whose amount always ends up zero or negative, then
        /// marks the tab's rows printed. Returns false when the save fails; errors are wrapped and
        /// rethrown.
        /// </summary>
        public static bool AddPOSDiscount(POSTenderedStruct pTendered, int pPosTabID, string pPosTerminalNo, int pActiveUserID, string pReason)
        {
            bool _result = false;
            try
            {
                var mTran = new SdhTransaction(TransactionTypes.Expense);
                // A non-empty reason replaces the expense type's description as the row text.
                mTran.Comments = !string.IsNullOrEmpty(pReason) ? pReason :
                                 SdlCache.GetExpenseTypeDescription(5);
                mTran.ExpenseTypeID = 5;
                // Always overwritten by one of the two branches below.
                mTran.Amount = pTendered.Amount * -1;
                if (pTendered.Amount > 0)
                {
                    mTran.Amount = pTendered.Amount;
                }
                else
                {
                    mTran.Amount = getPercentageBalance(pTendered.Percentage, pPosTabID);
                }
                // Forces the amount negative, so a fixed 15 or a computed 20 end up as -15 and
                // -20.
                if (mTran.Amount > 0)
                {
                    mTran.Amount = mTran.Amount * -1;
                }
                // Rounding away from zero turns -12.345 into -12.35.
                mTran.Amount = Math.Round(mTran.Amount, 2, MidpointRounding.AwayFromZero);
                mTran.PosTabID = pPosTabID;
                mTran.DateEffective = System.DateTime.Now;
                // Tax is worked out only for a non-zero discount whose expense type is taxable and
                // has tax infos, and only from the first entry when it is active.
                if (mTran.Amount != 0)
                {
                    if (SdlCache.ExpenseTypes != null)
                    {
                        // The loop breaks after the first matching expense type, so duplicate
                        // entries in the cache are ignored.
                        foreach (var _exp in SdlCache.ExpenseTypes.Where(a => a.ExpenseTypeID == mTran.ExpenseTypeID).ToList())
                        {
                            var mTaxInfos = SdlCache.GetExpenseTaxInfos(mTran.ExpenseTypeID);
                            if (!_exp.IsTaxable || mTaxInfos == null)
                            { break; }
                            for (var j = 0; j < mTaxInfos.Count; j++)
                            {
                                if (mTaxInfos[j].mIsActive && j == 0)
                                {
                                    mTran.Tax1ID = mTaxInfos[j].mTaxID;
                                    mTran.Tax1 = SdlCache.CalculateTax(mTran.Amount, mTaxInfos[j].mTaxID);
                                    mTran.Tax1Perc = mTaxInfos[j].mPercentage;
                                }
                            }
                            break;
                        }
                    }
                }
                mTran.POSTerminalID = pPosTerminalNo;
                var mChargeByUserID = SetChargedByUserID(ref mTran, pPosTabID, pActiveUserID);
                // The tab's rows are flagged printed only after a successful save, and the method
                // returns that update's result.
                if (SaveNewTransaction(ref mTran, -1, -1, -1, mTran.PaymentTypeID, true, mChargeByUserID))
                { _result = UpdateNonProductPOSPrinted(pPosTabID); }
            }
            catch (Exception Ex)
            {
                throw new Exception("Could not add POS discount", Ex);
            }
            return _result;
        }

        /// <summary>
        /// Returns the given percentage of the tab's stored balance without rounding; callers round
        /// it. For example, a balance of 180 at 12.5 percent gives 22.5.
        /// </summary>
        private static decimal getPercentageBalance(decimal pPercentage, int pPosTabID)
        {
            var _tabBalance = Tables.GetTabBalanceFromDatabase(pPosTabID);
            var _amountTender = _tabBalance * pPercentage / 100;/*calculate total amount*/
            return _amountTender;
        }

        /// <summary>
        /// Looks up the tab's owning user and returns it, falling back to pActiveUserID when the
        /// tab has none. When the owner differs from the active user, it also sets
        /// refTran.ChargedByUserID: to the owner when cancelling, otherwise to the active user.
        /// With owner 7 and active user 9, not cancelling sets 9 and cancelling sets 7, and 7 is
        /// returned either way.
        /// </summary>
        public static int SetChargedByUserID(ref SdhTransaction refTran, int pPosTabID, int pActiveUserID, bool pIsCancelling = false)
        {
            /*charge waiters can charge for other spousal waiters*/
            int _chargeByUserID = -1;
            try
            {
                // The ID is an int and is formatted straight into the SQL text.
                string userId = "SELECT UserID FROM SdPosTabs WHERE PosTabID=" + pPosTabID.ToString();
                using (var _dbman = DatabaseHandler.GetDatabaseHandler(""))
                {
                    _dbman.CreateCommand(userId, null);
                    using (DbDataReader _reader = _dbman.ExecuteReader())
                    {
                        if (_reader.Read())
                            _chargeByUserID = _dbman.SQLGetId(_reader, 0);
                        // Covers both a tab that is not found and a tab that has no user.
                        if (_chargeByUserID <= 0)
                            _chargeByUserID = pActiveUserID;
                    }
                }
                // Equal IDs leave ChargedByUserID as it was.
                if (pActiveUserID != _chargeByUserID)
                {
                    if (pIsCancelling)
                        refTran.ChargedByUserID = _chargeByUserID;
                    else
                        refTran.ChargedByUserID = pActiveUserID;
                }
            }
            catch (Exception Ex)
            {
                throw new Exception("Could not set charged by user", Ex);
            }
            return _chargeByUserID;
        }

        /// <summary>
        /// Applies a price and/or quantity change to every listed transaction. The new price comes
        /// from Tendered.Amount, and the new quantity from Tendered.Percentage truncated to short;
        /// a quantity of 0 keeps the existing one. Returns the result of the last edit attempted
        /// and logs one activity entry with the last reason.
        /// </summary>
        public static bool EditPOSTransactions(POSEditTransStruct pTendered, bool pUpdateStock, int pActiveUserID)
        {
            string mEditReason = "";
            decimal _newPrice = 0;
            decimal _qty = 0;
            bool mResult = false;

            try
            {
                if (pTendered.TranIDs.Count > 0)
                {
                    foreach (var mTranID in pTendered.TranIDs)
                    {
                        _newPrice = pTendered.Tendered.Amount;
                        _qty = pTendered.Tendered.Percentage;

                        // A quantity edit to zero or below skips double rows rather than zeroing
                        // them.
                        if (pTendered.IsQty && pTendered.NewVal <= 0)
                        {
                            if (IsPOSDouble(mTranID))
                            { continue; }
                        }

                        var mTran = new SdhTransaction();
                        mTran.Load(mTranID);
                        // For a normal row, both fields negative ends the whole loop, leaving
                        // later IDs unedited. A returned row has the new price negated instead.
                        if (mTran.ReturnedType == ReturnedTypes.None) { if (pTendered.Tendered.Amount < 0 && pTendered.Tendered.Percentage < 0) break; }
                        else { _newPrice = -_newPrice; }
                        var mQuantity = mTran.Quantity;
                        // The current unit price includes levies when AmountInclLevies is
                        // positive, so 33 over a quantity of 3 gives 11.
                        var mUnitPrice = mTran.AmountInclLevies <= 0 ? mTran.UnitPrice : mTran.AmountInclLevies / mTran.Quantity;
                        var mIsNegative = mUnitPrice < 0 ? true : false;
                        if (!pTendered.IsQty) { mUnitPrice = _newPrice; }
                        if ((short)_qty != 0)
                        { mTran.Quantity = (short)_qty; }
                        // The sign of the old unit price is kept: a -10 line edited to 12 stores
                        // -12. A positive normal line edited to -12 stores 12.
                        if (mIsNegative && mUnitPrice > 0)
                        { mUnitPrice = mUnitPrice * -1; } else if (!mIsNegative && mUnitPrice < 0 && mTran.ReturnedType == ReturnedTypes.None) { mUnitPrice = mUnitPrice * -1; }
                        // Amount and tax are recalculated from the new values, so quantity 3 at 11
                        // gives 33 with tax on 33.
                        mTran.Amount = (mTran.Quantity * mUnitPrice);
                        mTran.UnitPrice = mUnitPrice;
                        mTran.Tax1 = SdlCache.CalculateTax(mTran.Amount, mTran.Tax1ID);
                        // Exchanged rows carry the negated unit price as their cost.
                        if (mTran.ReturnedType == ReturnedTypes.Exchanged) { mTran.CostPrice = mUnitPrice * -1; }
                        if (pTendered.IsQtyAndPrice)
                        { mEditReason = " - Price and Qty changed"; }
                        else if (pTendered.IsQty)
                        { mEditReason = " - Qty changed"; }
                        else
                        { mEditReason = " - Price Override"; }
                        /*this part is only processed if transaction has been previously charged*/
                        if (!mTran.IsPOSPrinted)
                        {
                            // Both branches call SetChargedByUserID in cancelling mode, so
                            // ChargedByUserID becomes the tab's user whenever that user differs
                            // from the editor.
                            SetChargedByUserID(ref mTran, pTendered.PosTabID, pActiveUserID, true);
                            mResult = mTran.EditTransaction(mEditReason, pActiveUserID, false, pTendered.SupervisorUserID);
                        }
                        else
                        {
                            SetChargedByUserID(ref mTran, pTendered.PosTabID, pActiveUserID, true);
                            if (mTran.EditTransaction(mEditReason, pActiveUserID, false, pTendered.SupervisorUserID))
                            {
                                mResult = true;
                                if (mTran.IsPOSPrinted)
                                {
                                    // Stock moves only for printed product rows whose quantity was
                                    // part of the edit. The difference old minus new is passed, so
                                    // changing 2 to 3 passes -1.
                                    if ((pTendered.IsQtyAndPrice || pTendered.IsQty) && mTran.ProductID > 0)
                                    {
                                        // When pUpdateStock is false, the new quantity is recorded
                                        // as stock loss instead of adjusting stock on hand.
                                        if (pUpdateStock)
                                        { SdhProduct.UpdateStockOnHand(mTran.ProductID, mTran.StorageAreaID, (mQuantity - mTran.Quantity), (mQuantity - mTran.Quantity), false, pActiveUserID); }
                                        else/*service plate control*/
                                        { StockLoss.Save(mTran.TransactionID, mTran.ProductID, mTran.StorageAreaID, mTran.SalesDepartmentID, mTran.PosTabID, mTran.Quantity, mEditReason); }
                                    }
                                }
                            }
                        }
                    }
                    // Runs once after the loop, with the reason of the last row processed.
                    ActivityLog.AddPosActivity(mEditReason, pTendered.PosTabID, pActiveUserID);
                }
            }
            catch (Exception Ex)
            {
                throw new Exception("Could not edit POS transactions", Ex);
            }
            return mResult;
        }

        /// <summary>
        /// Reads the IsPOSDouble flag; an unknown ID returns false.
        /// </summary>
        public static bool IsPOSDouble(int pTranID)
        {
            bool mIsDouble = false;
            try
            {
                string mQuery = "SELECT IsPOSDouble FROM SdTransactions (NOLOCK) WHERE TransactionID=" + pTranID.ToString();
                using (var _dbman = DatabaseHandler.GetDatabaseHandler(""))
                {
                    _dbman.CreateCommand(mQuery, null);
                    using (DbDataReader _reader = _dbman.ExecuteReader())
                    {
                        if (_reader.Read())
                            mIsDouble = _dbman.SQLGetBoolean(_reader, 0);
                    }
                }
            }
            catch (Exception Ex)
            {
                throw new Exception("Could not check pos double", Ex);
            }
            return mIsDouble;
        }

        #endregion update

        #region close

        /// <summary>
        /// Closes a tab to a reservation or to an account. All non-prepaid, uncancelled rows are
        /// transferred first, then the table is closed with a reason naming the folio or the
        /// account. Returns true only when CloseTable succeeds, and the table is closed even when
        /// there was nothing to transfer.
        /// </summary>
        public static bool TransferPOSTransToRoom(int pPosTabID, int pActiveUserID, ReserTagInfo pReserTag)
        {
            try
            {
                var _idList = getTranIDs(pPosTabID, true);
                var _completeIDList = new List<int>();
                foreach (var _tran in _idList)
                {

                    if (_tran.TranID <= 0) continue;
                    // When closing to a reservation, rows already linked to a reservation stay
                    // where they are; when closing to an account, every row moves.
                    if(!(pReserTag.ResID > 0 && _tran.AlreadyLinkResID > 0))
                        _completeIDList.Add(_tran.TranID);
                }
                string mCloseType = "";
                // Reservation closes use "Conf" for conferences and "Acc" otherwise. Account
                // closes use "Conf" only on devices allowed delivery-and-collection but not point
                // of sale.
                if (pReserTag.ResID > 0)
                {
                    mCloseType = pReserTag.IsConference ? "Conf" : "Acc";
                }
                else
                {
                    mCloseType = (SdlUtils.Devices.MayExecuteApp((int)ProgramTypes.DeliveryAndCollection) && !SdlUtils.Devices.MayExecuteApp((int)ProgramTypes.PointOfSale)) ? "Conf" : "Acc";
                }
               
                if (_completeIDList.Count > 0)
                {
                    if (pReserTag.ResID > 0)
                    {
                        // An account on the reservation tag takes precedence over its contact.
                        if (pReserTag.AccountID > 0)
                        {
                            SdhTransaction.TransferPOSTrans(_completeIDList, -1, pReserTag.AccountID, pReserTag.ResID, pActiveUserID, false, -1, mCloseType);
                        }
                        else
                        {
                            SdhTransaction.TransferPOSTrans(_completeIDList, pReserTag.ContactID, -1, pReserTag.ResID, pActiveUserID, false, -1, mCloseType);
                        }
                    }
                    else
                    {
                        SdhTransaction.TransferToAccount(_completeIDList, pReserTag.AccountID, pActiveUserID, false, false, -1, mCloseType);
                    }
                }
                var _posTab = new SdhPosTab();
                _posTab.Load(pPosTabID);
                string _reason = "Closed to reservation";
                if (pReserTag.ResID > 0)
                {
                    _reason = "Closed to reservation : folio# " + pReserTag.ResID.ToString();
                }
                else
                {
                    _reason = "Closed to account : " + pReserTag.Name.Trim();
                }
                if (Tables.CloseTable(_posTab, pActiveUserID, _reason))
                    return true;
            }
            catch (Exception Ex)
            {
                throw new Exception("Could not close to reservation", Ex);
            }
            return false;
        }

        /// <summary>
        /// Lists a tab's uncancelled rows with their allocation links. A pTag of zero or below
        /// returns an empty list without querying, and ExludePrePaid adds a filter on IsPrePaid.
        /// </summary>
        private static List<tranTag> getTranIDs(int pTag, bool ExludePrePaid)
        {
            List<tranTag> _idList = new List<tranTag>();
            try
            {
                if (pTag > 0)
                {
                    string _getQuery = "SELECT TransactionID,Room_ProductID,ReservationID FROM SdTransactions " +
                     "WHERE PosTabID=" + pTag.ToString() + " AND Cancel_TransactionID IS NULL";
                    if (ExludePrePaid)
                    { _getQuery += " AND IsPrePaid=" + DatabaseHandler.SQLBoolean(false); }
                    using (var _dbman = DatabaseHandler.GetDatabaseHandler(""))
                    {
                        _dbman.CreateCommand(_getQuery, null);
                        using (DbDataReader _reader = _dbman.ExecuteReader())
                        {
                            while (_reader.Read())
                            {
                                // All three fields are assigned before Add, as a struct local
                                // requires.
                                tranTag mSet;
                                mSet.TranID = _dbman.SQLGetId(_reader, 0);
                                mSet.ResID = _dbman.SQLGetId(_reader, 1);
                                mSet.AlreadyLinkResID = _dbman.SQLGetId(_reader, 2);
                                _idList.Add(mSet);
                            }
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                throw new Exception("Could not load the transactions", Ex);
            }
            return _idList;
        }

        /// <summary>
        /// Turns each listed sale into an exchangeable return: the amount is negated, " (R)" is
        /// appended and the row is priced at the product's last price. Products that are missing or
        /// that are recipes are skipped. Returns true when at least one edit saved.
        /// </summary>
        public static bool MarkTransactionsAsReturns(List<int> pTransIDs, int pActiveUserID)
        {
            bool _result = false;
            if (pTransIDs == null || pTransIDs.Count <= 0)
            { return _result; }
            try
            {
                foreach (var tranID in pTransIDs)
                {
                    var tran = new SdhTransaction();
                    tran.Load(tranID);
                    var _product = SdlCache.GetProduct(tran.ProductID);
                    if (_product == null || _product.IsRecipe) continue;
                    tran.Amount = -tran.Amount;
                    tran.ReturnedType = ReturnedTypes.EXCHANGEABLE;
                    tran.ReturnedDate = DateTime.Now;
                    // Cleared so the return shows as unprocessed on the tab.
                    tran.IsPOSPrinted = false;
                    tran.ReturnedReason = "";
                    tran.Comments = tran.Comments + " (R)";
                    tran.CostPrice = SdhProduct.GetProductLastPrice(tran.ProductID);
                    if (!tran.EditTransaction(" - Marked as Returned", pActiveUserID)) continue;
                    _result = true;
                }
            }
            catch (Exception Ex)
            {
                throw new Exception("Could not mark return transactions", Ex);
            }
            return _result;
        }

        /// <summary>
        /// Moves each row to the reservation held in its own Room_ProductID, then closes the tab.
        /// Rows without an allocation or already linked are skipped. Returns true only when the tab
        /// was open and CloseTable succeeds, so a tab that was already closed returns false after
        /// its rows are transferred.
        /// </summary>
        public static bool TransferPOSTransDirectlyToRoom(int pPosTabID, int pActiveUserID)
        {
            if (pPosTabID <= 0) return false;
            try
            {
                var _posTab = new SdhPosTab();
                _posTab.Load(pPosTabID);
                var _idList = getTranIDs(pPosTabID, true);
                foreach (var _tran in _idList)
                {
                    if (_tran.TranID <= 0) continue;
                    if (_tran.ResID <= 0) continue;
                    if (_tran.AlreadyLinkResID > 0) continue;
                    SdhTransaction.TransferToReservation(_tran.TranID, _tran.ResID, pActiveUserID, -1);
                }
                if (!_posTab.Closed && Tables.CloseTable(_posTab, pActiveUserID, "Closed to multiple reservations"))/*close table*/
                {
                    return true;
                }
            }
            catch (Exception Ex)
            {
                throw new Exception("Could not transfer transactions to multiple reservations", Ex);
            }
            return false;
        }

        #endregion close

        #region cancel/void/refund/credit/modifiers

        /// <summary>
        /// Loads a tab's uncancelled rows, or only its unprinted ones. A non-positive tab ID
        /// returns an empty list without querying.
        /// </summary>
        public static List<SdhTransaction> GetPosUnprocessedTransactions(bool pOnlyUnProcessed, int pPosTabID)
        {
            var mResult = new List<SdhTransaction>();
            if (pPosTabID <= 0) { return mResult; }
            try
            {
                string _where = "WHERE PosTabID=" + pPosTabID.ToString() + " AND Cancel_TransactionID IS NULL";
                if (pOnlyUnProcessed)
                { _where += " AND IsPOSPrinted=" + DatabaseHandler.SQLBoolean(false); }
                /*load transactions for table*/
                mResult = new SdhTransaction(TransactionTypes.EPayment).LoadTransactions(_where, 0);
            }
            catch (Exception Ex)
            {
                throw new Exception("Could not get pos unprecessed transactions", Ex);
            }
            return mResult;
        }

        /// <summary>
        /// True when no uncancelled row lacks a Room_ProductID, which also holds for a tab with no
        /// rows. A non-positive ID returns false.
        /// </summary>
        public static bool AllPOSTransactionsAllocated(int pPosTabID)
        {
            if (pPosTabID <= 0) { return false; }
            try
            {
                string mWhere = "WHERE PosTabID=" + pPosTabID.ToString() + " AND Cancel_TransactionID IS NULL AND Room_ProductID IS NULL";
                return Utils.CountRows("SdTransactions", mWhere) > 0 ? false : true;
            }
            catch (Exception Ex)
            {
                throw new Exception("Could not check if pos transactions were allocated", Ex);
            }
        }

        /// <summary>
        /// Allocates every unallocated, uncancelled row of the tab to reservation pResID by setting
        /// Room_ProductID. Returns false for non-positive IDs or a tentative reservation. Otherwise
        /// it returns true once the loop ends, whatever each EditTransaction returned.
        /// </summary>
        public static bool AllocateTransDirectlyToRoom(int pResID, int pPosTabID, int pActiveUserID)
        {
            if (pResID <= 0) { return false; }
            try
            {
                if (Reservations.IsTableReservationsTentative(new List<int> { pResID }))
                { return false; }
                if (pPosTabID <= 0) { return false; }
                string mWhere = "WHERE PosTabID=" + pPosTabID.ToString() + " AND Cancel_TransactionID IS NULL AND Room_ProductID IS NULL";
                List<SdhTransaction> mList = new SdhTransaction(TransactionTypes.EPayment).LoadTransactions(mWhere, 0);
                foreach (var tran in mList)
                {
                    tran.Room_ProductID = pResID;
                    tran.EditTransaction("Allocated to room", pActiveUserID);
                }
            }
            catch (Exception Ex)
            {
                throw new Exception("Could not allocate pos transactions to room", Ex);
            }
            return true;
        }

        /// <summary>
        /// A row has modifiers when its POSComment starts with "*", the prefix buildModifierStr
        /// writes, or when any uncancelled row names it in Modifier_TransactionID.
        /// </summary>
        public static bool TransactionHasModifiers(SdhTransaction pTran)
        {
            if (pTran.POSComment.StartsWith("*"))
            { return true; }
            return Utils.CountRows("SdTransactions",
                                   "WHERE Cancel_TransactionID IS NULL AND Modifier_TransactionID=" +
                                   pTran.TransactionID.SQLSetIdStr()) > 0;
        }

        /// <summary>
        /// Saves a quantity already changed on a repeated row. ChargedByUserID is set in cancelling
        /// mode, so it becomes the tab's user when the editor differs.
        /// </summary>
        public static bool EditRepeatTransaction(SdhTransaction pTran, int pPosTabID, int pActiveUserID)
        {
            bool mResult = false;
            try
            {
                SetChargedByUserID(ref pTran, pPosTabID, pActiveUserID, true);
                mResult = pTran.EditTransaction("Qty changed", pActiveUserID);
            }
            catch (Exception Ex)
            {
                throw new Exception("Could not edit a repeat transaction", Ex);
            }
            return mResult;
        }

        /// <summary>
        /// For each return, either puts the stock back (BringBack) or books it as stock loss, then
        /// flags the row StockUpdated and IsStockProcessed. Returns true when the whole list ran; a
        /// null or empty list returns false.
        /// </summary>
        public static bool DoPOSReturns(List<POSReturnStock> pReturns, int pActiveUserID, int pPosTerminalID)
        {
            bool mReturned = false;
            if (pReturns == null || pReturns.Count <= 0)
            { return mReturned; }
            try
            {
                foreach (var mReturn in pReturns)
                {
                    var mTran = new SdhTransaction(TransactionTypes.EPayment);
                    mTran.Load(mReturn.TransID);
                    if (mReturn.BringBack)
                    {
                        var mProduct = SdlCache.GetProduct(mTran.ProductID);
                        if (mProduct != null)
                        {
                            // Recipes restore each component through UpdateRecipeStockOnHand;
                            // other products restore their own stock at the row's cost price.
                            if (mProduct.IsRecipe)
                            { UpdateRecipeStockOnHand(mTran.StorageAreaID, mTran.Quantity, mProduct.ProductID, false, pActiveUserID, pPosTerminalID); }
                            else
                            { SdhProduct.UpdateStockOnHand(mTran.ProductID, mTran.StorageAreaID, mTran.Quantity, mTran.Quantity, false, pActiveUserID, mTran.CostPrice, "", "", mTran.TransactionID); }
                            // The return reason is saved only when stock came back for a known
                            // product.
                            updateTransactionReturnReason(mTran.TransactionID, mReturn.ReturnReason);
                        }
                    }
                    else
                    { SdlUtils.StockLoss.Save(mTran.TransactionID, mTran.ProductID, mTran.StorageAreaID, mTran.SalesDepartmentID, mTran.PosTabID, mTran.Quantity, "Returned"); }
                    // Runs for every return, including those whose product was not found.
                    SdlCache.GetDataSet("UPDATE SdTransactions SET StockUpdated=" + DatabaseHandler.SQLBoolean(true) + ", IsStockProcessed=" + DatabaseHandler.SQLBoolean(true) + " WHERE TransactionID=" + mTran.TransactionID.ToString());
                }
                mReturned = true;
            }
            catch (Exception Ex)
            {
                throw new Exception("Could not do returns", Ex);
            }
            return mReturned;
        }

        /// <summary>
        /// Stores the return reason, saving null as an empty string. Returns true when a row was
        /// updated.
        /// </summary>
        private static bool updateTransactionReturnReason(int pTranID, string pReason)
        {
            bool mResult = false;
            try
            {
                string _updateTran;
                using (var _dbman = DatabaseHandler.GetDatabaseHandler(""))
                {
                    _updateTran = "UPDATE SdTransactions SET ReturnedReason = @ReturnedReason WHERE TransactionID = " + pTranID.ToString();
                    _dbman.CreateCommand(_updateTran, null);
                    _dbman.AddParameter("@ReturnedReason", DbType.String, pReason ?? "", ParameterDirection.Input);
                    if (_dbman.ExecuteNonQuery() > 0)
                    { mResult = true; }
                }
            }
            catch (Exception Ex)
            {
                throw new Exception("Could not update transaction returned description", Ex);
            }
            return mResult;
        }

        /// <summary>
        /// Saves an expense row for the refund amount through SaveNewRefund. A zero amount saves
        /// nothing and returns false.
        /// </summary>
        public static bool AddPOSRefund(POSRefundStruct pRefund)
        {
            var mResult = false;
            try
            {
                if (pRefund.Amount != 0)
                {
                    var refund = new SdhTransaction(TransactionTypes.Expense)
                    {
                        Amount = pRefund.Amount,
                        PosTabID = pRefund.PosTabID,
                        POSTerminalID = pRefund.PosTerminalID,
                        IsPOSPrinted = true,
                        ExpenseTypeID = pRefund.ExpenseTypeID,
                        DateEffective = DateTime.Now,
                        DateCreated = DateTime.Now,
                        TerminalID = pRefund.TerminalID,
                        IsExpense = true,
                        Comments = SdlExpenseTypes.GetExpenseTypeDescription(pRefund.ExpenseTypeID)
                    };
                    mResult = refund.SaveNewRefund(-1, -1, -1, -1, true, pRefund.ActiveUserID);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not do returns", ex);
            }
            return mResult;
        }

        /// <summary>
        /// Builds one unsaved discount row per rule for a product, under expense type 5 with no
        /// tax. An AddAmountToBalance rule discounts ReplaceValueY as a fixed amount. Any other
        /// rule treats ReplaceValueY as a percentage of the product's rate price: a price of 50
        /// with 10 gives -5.
        /// </summary>
        public static List<SdhTransaction> ChargeRateRuleDiscount(List<SdlModifierRules> pRules, int pProductID, int pRateNameID, int pPosTabID, string pTerminalNo, int pActiveUserID)
        {
            List<SdhTransaction> mTranList = new List<SdhTransaction>();
            try
            {
                // The rate name falls back to the venue default when pRateNameID is not positive.
                var mRateNameId = pRateNameID > 0 ? pRateNameID : SdlCache.ActiveVenue.DefaultRateNameID;
                for (int i = 0; i < pRules.Count; i++)
                {
                    SdhTransaction mTran = new SdhTransaction(TransactionTypes.Expense);
                    mTran.ExpenseTypeID = 5;/*hard coded - Discount*/
                    mTran.DateEffective = DateTime.Now;
                    mTran.Comments = "Discount on modifiers";
                    mTran.ModifierRuleID = pRules[i].ModifierRuleID;
                    mTran.PosTabID = pPosTabID;
                    mTran.POSTerminalID = pTerminalNo;
                    mTran.IsPOSPrinted = true;
                    mTran.Quantity=1;
                    if (pRules[i].ModifierRuleID == (int)ModifierRuleValues.AddAmountToBalance)
                    {
                        // A fixed rule with ReplaceValueY 5 gives an amount of -5.
                        mTran.Amount = -1 * Convert.ToDecimal(pRules[i].ReplaceValueY);
                    }
                    else
                    {
                        decimal mPrice = getProductPrice(pProductID, mRateNameId);
                        mTran.Amount = -1 * mPrice * Convert.ToDecimal(pRules[i].ReplaceValueY) / 100;
                    }
                    mTran.Tax1 = 0;
                    mTran.Tax1Perc = 0;
                    // Sets ChargedByUserID when the active user is not the tab's user.
                    var mChargeToUsrID = SetChargedByUserID(ref mTran, pPosTabID, pActiveUserID);
                    mTranList.Add(mTran);

                }
            }
            catch (Exception Ex)
            {

                throw new Exception("Could not charge rate rule discounts", Ex);
            }
            return mTranList;
        }

        /// <summary>
        /// Charges one product line to a tab, together with any prepared modifier rows. It settles
        /// quantity, price, sign, comment text, promotional value and tax, saves the main row, then
        /// saves each entry of Trans linked to it through ModifierExpenseTranID. The response lists
        /// the mapped main row, its comment lines and each modifier row saved. When the main row
        /// fails, no modifiers are saved.
        /// </summary>
        public static POSChargeResponse ChargePOSTransactionProduct(POSProductChargeStruct pProductChargeStruct)
        {
            var mResponse = new POSChargeResponse();
            mResponse.ModifierList = new List<ModifierDetailsStruct>();
            mResponse.TransID = -1;
            mResponse.Transactions = new List<Transaction>();
            mResponse.Saved = false;

            var mTran = new SdhTransaction(TransactionTypes.EPayment);
            try
            {
                // The terminal's rate name wins over the venue default. It is later stored as
                // PackageID or as RateNameID, depending on whether it is a package.
                int mRateNameId = pProductChargeStruct.Terminal.RateNameID > 0
                    ? pProductChargeStruct.Terminal.RateNameID
                    : SdlCache.ActiveVenue.DefaultRateNameID;
                mTran.POSComment = pProductChargeStruct.TranComment;
                // A quantity of zero or less charges one.
                mTran.Quantity = (pProductChargeStruct.Qty <= 0) ? (short)1 : (short)pProductChargeStruct.Qty;
                mTran.SubCategoryID = pProductChargeStruct.SubCategoryID;
                if (pProductChargeStruct.ChargeAsDouble)
                {
                    // Doubles double both quantity and price. Under rate rule 2 with more than one
                    // ordered, the quantity is first halved by integer division: 3 becomes 1 then
                    // 2, and 4 becomes 2 then 4. Otherwise 3 becomes 6.
                    if (pProductChargeStruct.PosRateRuleID == 2
                        && pProductChargeStruct.Qty > 1)
                    {/*dont charge other than the first 1 double*/
                        mTran.Quantity = (short)(mTran.Quantity / 2);
                    }
                    mTran.Quantity = (short)(mTran.Quantity * 2);
                    mTran.IsPOSDouble = true;
                    pProductChargeStruct.Price = pProductChargeStruct.Price * 2;
                }
                // A non-zero price goes through the staff-account check; a zero price may instead
                // zero the modifier prices.
                if (pProductChargeStruct.Price != 0)
                {
                    if (pProductChargeStruct.TableAccountID > 0)
                    {
                        // Staff accounts replace the line price with the staff amount for the
                        // final quantity.
                        var mFoodPrice = EmployeeAccounts.GetStaffAmount(pProductChargeStruct.ProductID, pProductChargeStruct.Price, mTran.Quantity,
                                                        pProductChargeStruct.PosTabID, mTran.StorageAreaID);
                        pProductChargeStruct.Price = mFoodPrice;
                    }
                }
                else if (pProductChargeStruct.ModifierList != null && pProductChargeStruct.ModifierList.Count > 0
                    && getProductPrice(pProductChargeStruct.ProductID, mRateNameId) != 0)
                {
                    // When the main product is charged at zero but has a rate price, positive
                    // modifier prices are zeroed. The changed struct copy is written back, because
                    // elements of a list of structs cannot be changed in place.
                    for (int x = 0; x < pProductChargeStruct.ModifierList.Count; x++)
                    {
                        if (pProductChargeStruct.ModifierList[x].Price > 0)
                        {
                            ModifierDetailsStruct _mod = pProductChargeStruct.ModifierList[x];
                            _mod.Price = 0;
                            pProductChargeStruct.ModifierList[x] = _mod;
                        }
                    }
                }
                // Returned lines are stored negative, so a returned 12.00 line saves -12.00.
                mTran.Amount = pProductChargeStruct.ReturnedType != ReturnedTypes.None ? -pProductChargeStruct.Price : pProductChargeStruct.Price;
                // Non-returned rows get SqlDateTime.MinValue, the smallest value a SQL Server
                // datetime column accepts, rather than DateTime.MinValue.
                mTran.ReturnedDate = pProductChargeStruct.ReturnedType == ReturnedTypes.None ? SqlDateTime.MinValue.Value : DateTime.Now;
                mTran.ReturnedType = pProductChargeStruct.ReturnedType;
                mTran.ProductID = pProductChargeStruct.ProductID;
                mTran.CategoryID = pProductChargeStruct.CategoryID;
                mTran.Barcode = pProductChargeStruct.Barcode;
                mTran.POSRateRuleID = pProductChargeStruct.PosRateRuleID;
                mTran.POSRateRuleLinkID = pProductChargeStruct.POSRateRuleLinkID;
                mTran.PosRateRuleApplied = pProductChargeStruct.RateRuleApplied;
                /*getting promotional pricing value*/
                if (mTran.POSRateRuleID > 0)
                {
                    // The promotional value is the unit price of the latest uncancelled row of the
                    // same product on this tab charged without a rate rule. Nothing is set when
                    // there is no such row.
                    string mSQL =
                           "SELECT TOP 1 UnitPrice FROM SdTransactions (NOLOCK) " +
                            "WHERE PosTabID=" +
                            pProductChargeStruct.PosTabID.ToString() + " AND Cancel_TransactionID IS NULL " +
                            "AND ProductID=" + pProductChargeStruct.ProductID.ToString() +
                            " AND POSRateRuleID IS NULL ORDER BY DateCreated DESC";
                    using (var _dbman = DatabaseHandler.GetDatabaseHandler(""))
                    {
                        _dbman.CreateCommand(mSQL, null);
                        using (DbDataReader _reader = _dbman.ExecuteReader())
                        {
                            if (_reader.Read())
                            {
                                mTran.PromotionalValue = Convert.ToDecimal(_dbman.SQLGetDecimal(_reader, 0));
                            }
                        }
                    }
                }
                if (pProductChargeStruct.ModifierProdID > 0)
                {
                    // The modifier text is the selling option comment whose CommentID matches
                    // ModifierID, or the product description when none matches. buildModifierStr
                    // then gives it a "*" prefix and a trailing newline.
                    var mSelOption = SdlCache.SellingOptions.FirstOrDefault(a => a.CommentID == pProductChargeStruct.ModifierID);
                    mTran.Comments = buildModifierStr(0, mSelOption != null ? mSelOption.Comment : pProductChargeStruct.Product.Description,
                                                       SdlCache.GetProduct(pProductChargeStruct.ModifierProdID).Name, true);
                }
                else
                {
                    mTran.Comments = pProductChargeStruct.Product.Description;
                }
                mTran.Modifier_TransactionID = pProductChargeStruct.ModifierTranID;
                if (!string.IsNullOrEmpty(pProductChargeStruct.AddedComment))
                {/*added comment e.g. (O)*/
                    mTran.Comments += pProductChargeStruct.AddedComment;
                }
                // Exchanged lines are marked " (E)" and carry the line price as their cost.
                if (pProductChargeStruct.ReturnedType == ReturnedTypes.Exchanged)
                {
                    mTran.Comments += " (E)";
                    mTran.CostPrice = pProductChargeStruct.Price;
                }
                // Tax comes from the first tax info of the category, and only when that entry is
                // active.
                var mTaxInfos = SdhTaxes.GetTaxInfos(pProductChargeStruct.CategoryID, -1);
                if (mTaxInfos != null)
                {
                    for (var i = 0; i < mTaxInfos.Count; i++)
                    {
                        if (i == 0 && mTaxInfos[i].mIsActive)
                        {
                            mTran.Tax1ID = mTaxInfos[i].mTaxID;
                            bool mIsLongStay;
                            var mTaxLabel = mTran.TaxLabel;
                            mTran.Tax1 = SdlCache.CalculateTax(out mIsLongStay, mTran.Amount, mTaxInfos[i].mTaxID, mTran.ProductID, DateTime.Now.Date, ref mTaxLabel, mTran.Quantity, false, mTran.RateNameID);
                            mTran.Tax1Perc = mTaxInfos[i].mPercentage;
                            mTran.IsLongStay = mIsLongStay;
                            mTran.TaxLabel = mTaxLabel;
                        }
                    }
                }

                mTran.PosTabID = pProductChargeStruct.PosTabID;
                mTran.DateEffective = DateTime.Now;
                // New charges start unprinted, while modifier rows in Trans are saved as they were
                // built.
                mTran.IsPOSPrinted = false;
                // A package rate name fills PackageID and leaves RateNameID unset.
                if (SdhRateNames.IsPackageFromDB(mRateNameId))
                {
                    mTran.PackageID = mRateNameId;
                }
                else
                {
                    mTran.RateNameID = mRateNameId;
                }

                mTran.POSTerminalID = pProductChargeStruct.Terminal.TerminalNo;
                mTran.StorageAreaID = pProductChargeStruct.StorageAreaID;
                // Stock is not touched at charge time: the row is saved with StockUpdated false
                // and StockExcluded true.
                mTran.StockUpdated = false;
                mTran.StockExcluded = true;
                mTran.Room_ProductID = pProductChargeStruct.RoomProductID;
                var mActiveUserID = pProductChargeStruct.ActiveUserID;

                if (SaveNewTransaction(ref mTran, -1, -1, pProductChargeStruct.ProductID, -1, true, mActiveUserID))
                {
                    mResponse.Saved = true;
                    mResponse.TransID = mTran.TransactionID;
                    var mTransaction = mapChargeTransaction(mTran);
                    if (mTransaction != null)
                        mResponse.Transactions.Add(mTransaction);/*add primary transaction*/
                    // POSComment lines follow the main row as ID -2 rows, as in GetTransactions.
                    foreach (var mComment in mTran.POSComment.Split('\n'))
                    {
                        if (!string.IsNullOrEmpty(mComment))
                        {
                            var _commentLine = new Transaction();
                            _commentLine.TransactionID = -2;
                            _commentLine.Description = mComment;
                            mResponse.Transactions.Add(_commentLine);/*add comments*/
                        }
                    }
                    // The possibly zeroed modifier list is returned only when it has entries;
                    // otherwise the empty list set at the start stays.
                    if (pProductChargeStruct.ModifierList != null && pProductChargeStruct.ModifierList.Count > 0)
                        mResponse.ModifierList = pProductChargeStruct.ModifierList;
                    if (pProductChargeStruct.Trans != null && pProductChargeStruct.Trans.Count > 0)
                    {
                        for (int x = 0; x < pProductChargeStruct.Trans.Count; x++)
                        {
                            var mModifierTran = pProductChargeStruct.Trans[x];
                            // Linking each modifier to the new row lets VoidModifierTransactions
                            // find it through ModifierExpenseTranID when the parent is voided.
                            mModifierTran.ModifierExpenseTranID = mTran.TransactionID;
                            if (SaveNewTransaction(ref mModifierTran, -1, -1, -1, -1, true, mActiveUserID))
                            {
                                var mTran2 = mapChargeTransaction(mModifierTran);
                                if (mTran2 != null)
                                    mResponse.Transactions.Add(mTran2);/*add modifier transaction if exists*/
                            }
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                throw new Exception("Could not charge product transactions", Ex);
            }
            return mResponse;
        }

        /// <summary>
        /// Maps a saved SdhTransaction to a display row, with levies added to the total and the
        /// unit price derived from that total as in GetTransactions. Null input returns null.
        /// </summary>
        private static Transaction mapChargeTransaction(SdhTransaction pTran)
        {
            try
            {
                if (pTran != null)
                {
                    var mReturn = new Transaction();
                    var mTranAmount = addLevyAmountToTotal(pTran.TransactionID, pTran.Amount);
                    mReturn.Description = pTran.Comments;
                    mReturn.Quantity = pTran.Quantity;
                    mReturn.Total = mTranAmount;
                    mReturn.UnitPrice = pTran.Quantity > 1 ? mTranAmount / pTran.Quantity : mTranAmount;
                    mReturn.TransactionID = pTran.TransactionID;
                    mReturn.DateCreated = pTran.DateCreated;
                    mReturn.IsPOSPrinted = pTran.IsPOSPrinted;
                    mReturn.LevyID = pTran.LevyID;
                    mReturn.Modifier_TransactionID = pTran.Modifier_TransactionID;
                    mReturn.PlateControlled = false;
                    mReturn.HasBeenPlated = pTran.HasBeenPlated;
                    mReturn.PaymentTypeID = pTran.PaymentTypeID;
                    mReturn.ReturnedType = pTran.ReturnedType;
                    mReturn.ExpenseTypeID = pTran.ExpenseTypeID;
                    return mReturn;
                }
            }
            catch (Exception Ex)
            {
                throw new Exception("Could not map POS Transaction Class", Ex);
            }
            return null;
        }

        /*really only levies are added to the transaction total*/
        private static decimal addLevyAmountToTotal(int pTranID, decimal pAmount)
        {
            // Non-positive IDs, such as comment rows or unsaved rows, are returned unchanged
            // without a query.
            if (pTranID <= 0) { return pAmount; }
            try
            {
                // Every row that points at this transaction through LevySource_TransactionID is
                // added, so 30 plus 1.50 and 1.50 gives 33.
                var mList = new SdhTransaction(TransactionTypes.EPayment).LoadTransactions(" WHERE LevySource_TransactionID=" + pTranID.ToString(), 0);
                if (mList != null && mList.Count > 0)
                {
                    foreach (var mLevy in mList)
                    { pAmount += mLevy.Amount; }
                }
            }
            catch (Exception Ex)
            {
                throw new Exception("Could not add POS levy amount to total", Ex);
            }
            return pAmount;
        }

        /// <summary>
        /// Produces "*" followed by the text when the modifier has a product ID, otherwise "**",
        /// and a positive quantity inserts "N X ". For example, (2, "No ice", ...) gives "**2 X No
        /// ice\n" and (0, "Lemon", ..., true) gives "*Lemon\n". TransactionHasModifiers recognises
        /// the "*" prefix.
        /// </summary>
        private static string buildModifierStr(decimal pQty, string pModifierText, string pProductName, bool pModifierHasProductID = false)
        {/*build comment string that wont display on pos app*/
            string _result = pModifierHasProductID ? "*" : "**";
            _result += pQty > 0 ? pQty.ToString() + " X " : "";
            _result += pModifierText + "\n";
            return _result;
        }

        /// <summary>
        /// Reads this month's rates for the rate name and sums today's value over every rate entry
        /// of the product. Per-person rates take the first positive value among adult, child 1,
        /// child 2 and child 3; other rate types take the unit value. Returns 0 when no entry
        /// matches.
        /// </summary>
        private static decimal getProductPrice(int pProductID, int pRateNameID)
        {
            decimal mResult = 0;
            var rateType = RateTypeConsts.PER_UNIT;
            var mMonthRate = new SdhMonthRates();
            // Rates are stored per month, so the current month and year are loaded.
            mMonthRate.Load(pRateNameID, DateTime.Now.Month, DateTime.Now.Year);
            rateType = getRateType(mMonthRate, pProductID);
            if (mMonthRate != null && mMonthRate.mRateVals != null)
            {
                var mDate = DateTime.Now;
                foreach (var rate in mMonthRate.mRateVals)
                {
                    if (rate.mProductID == pProductID)
                    {
                        if (rateType == RateTypeConsts.PER_PERSON)
                        {/*adults is priority e.g. for B&B or no rates*/
                            // The arrays are indexed by day of month minus one, so the 15th reads
                            // index 14.
                            if (rate.mAdultpp[mDate.Day - 1] > 0)
                            { mResult += rate.mAdultpp[mDate.Day - 1]; }
                            else if (rate.mChild1pp[mDate.Day - 1] > 0)
                            { mResult += rate.mChild1pp[mDate.Day - 1]; }
                            else if (rate.mChild2pp[mDate.Day - 1] > 0)
                            { mResult += rate.mChild2pp[mDate.Day - 1]; }
                            else if (rate.mChild3pp[mDate.Day - 1] > 0)
                            { mResult += rate.mChild3pp[mDate.Day - 1]; }
                        }
                        else
                        {
                            mResult += rate.mUnit[mDate.Day - 1];
                        }
                    }
                }
            }
            return mResult;
        }
        private static decimal GetProductPriceForDate(int pProductID, int pRateNameID)
        {
            return 0m;
        }

        /// <summary>
        /// Starts at PER_PACKAGE, which is also the result when there are no rate values.
        /// Accommodation products take the rate type of the first entry with their product type.
        /// Other products default to PER_UNIT and take the type of the first entry with their
        /// product ID.
        /// </summary>
        private static RateTypeConsts getRateType(SdhMonthRates pMonthRate, int pProductID)
        {
            var _rateType = RateTypeConsts.PER_PACKAGE;
            if (pMonthRate.mRateVals != null && pMonthRate.mRateVals.Count > 0)
            {
                bool mAccommodation = !SdlCache.IsNonAccommodation(pProductID);
                for (int i = 0; i < pMonthRate.mRateVals.Count; i++)
                {
                    if (mAccommodation)
                    {
                        if (pMonthRate.mRateVals[i].mProductTypeID > 0 && pMonthRate.mRateVals[i].mProductTypeID == SdlCache.GetProductTypeID(pProductID))
                        {
                            _rateType = (RateTypeConsts)pMonthRate.mRateVals[i].mRateType;
                            break;
                        }
                    }
                    else
                    {
                        _rateType = RateTypeConsts.PER_UNIT;
                        if (pMonthRate.mRateVals[i].mProductID > 0 && pMonthRate.mRateVals[i].mProductID == pProductID)
                        {/*pos app standalone will always charge per unit?*/
                            _rateType = (RateTypeConsts)pMonthRate.mRateVals[i].mRateType;
                            break;
                        }
                    }
                }
            }
            return _rateType;
        }

        #endregion cancel/void/refund/credit/modifiers

        /// <summary>
        /// Cancels every listed row that has not been printed yet, along with its modifier links,
        /// and returns the printed rows in Trans instead of cancelling them. Rows with non-positive
        /// IDs are ignored. The activity log entry is written only when no printed rows remain.
        /// </summary>
        public static POSVoidResponseStruct VoidPOSUnprocessed(List<SdhTransaction> pTrans,
            int pPosTabID, int pActiveUserID, int pSupervisorUserID)
        {
            var mResult = new POSVoidResponseStruct();
            mResult.VoidLog = "";
            mResult.Trans = new List<SdhTransaction>();
            var mModifiers = new List<SdhTransaction>();
            if (pTrans == null || pTrans.Count <= 0)
            { return mResult; }
            foreach (var _tran in pTrans)
            {
                if (_tran.TransactionID <= 0) continue;
                if (!_tran.IsPOSPrinted)
                {
                    mResult.VoidLog += _tran.Comments + " ,";
                    _tran.CancelTransaction("Cancelled (Unprocessed)", pActiveUserID);
                    // A row with a parent passes the parent ID to
                    // CancelModifierExpenseTransaction; a row without one cancels the rows linked
                    // to it through VoidModifierTransactions.
                    if (_tran.Modifier_TransactionID > 0)
                    {
                        var _expModifiers =
                            SdhTransaction.CancelModifierExpenseTransaction(_tran.Modifier_TransactionID,
                                                                            "Cancelled (Unprocessed)",
                                                                            pActiveUserID);
                        if (_expModifiers != null && _expModifiers.Count > 0)
                        {
                            mModifiers.AddRange(_expModifiers.ToArray());
                        }
                    }
                    else
                    {
                        VoidModifierTransactions(_tran.TransactionID, "Cancelled (Unprocessed)", ref mModifiers, pActiveUserID, pSupervisorUserID);
                    }
                }
                else
                {
                    mResult.Trans.Add(_tran);
                }
            }
            if (mResult.Trans.Count <= 0)
            {
                if (mModifiers != null && mModifiers.Count > 0)
                {
                    foreach (var mod in mModifiers)
                    {
                        mResult.VoidLog += mod.Comments + ", ";
                    }
                }
                // Remove strips the last two characters, the trailing separator, so "Burger ,"
                // becomes "Burger". A log of two characters or fewer adds no text.
                ActivityLog.AddPosActivity("- Void Unprocessed Transaction(s)" + (mResult.VoidLog.Length > 2 ? ": " + mResult.VoidLog.Remove(mResult.VoidLog.Length - 2) : ""), pPosTabID, pActiveUserID);
                return mResult;
            }
            return mResult;
        }

        /// <summary>
        /// Cancels every uncancelled row linked to pTranID through Modifier_TransactionID or
        /// ModifierExpenseTranID and adds each one to pModefiers. The cancel is recorded under the
        /// supervisor when one is given, else under the active user.
        /// </summary>
        public static void VoidModifierTransactions(int pTranID, string pReason, ref List<SdhTransaction> pModefiers, int pActiveUserID, int pSupervisorUserID)
        {
            try
            {
                var mSQL = "SELECT TransactionID FROM SdTransactions " +
                           "WHERE Cancel_TransactionID IS NULL AND (Modifier_TransactionID=" + pTranID.SQLSetIdStr() + " OR ModifierExpenseTranID = " + pTranID.SQLSetIdStr() + ")";
                using (var _dbman = DatabaseHandler.GetDatabaseHandler(""))
                {
                    _dbman.CreateCommand(mSQL, null);
                    using (DbDataReader _reader = _dbman.ExecuteReader())
                    {
                        while (_reader.Read())
                        {
                            var mTranID = _dbman.SQLGetId(_reader, 0);
                            var mTran = new SdhTransaction(TransactionTypes.EPayment);
                            mTran.Load(mTranID);
                            pModefiers.Add(mTran);
                            mTran.CancelTransaction(pReason, pSupervisorUserID > 0 ? pSupervisorUserID : pActiveUserID);
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                throw new Exception("Could not void modifiers transactions", Ex);
            }
        }

        /// <summary>
        /// True when at least one row's product goes back to stock: a stock item, recipe or small
        /// product with no recipe-exclusion credit row. A null or empty list returns false.
        /// </summary>
        public static bool ReEnterIntoStock(List<SdhTransaction> pTransList)
        {
            if (pTransList == null || pTransList.Count <= 0)
            { return false; }
            // Any stops at the first match.
            if (pTransList.Any(T => reEnterStock(T.TransactionID, T.ProductID))) return true;
            return false;
        }

        private static bool reEnterStock(int pTransactionID, int pProductID)
        {
            if (pProductID <= 0) return false;
            var mProd = SdlCache.GetProduct(pProductID);
            if (mProd == null) return false;
            if (isRecipeExclusionCreditTran(pTransactionID)) return false;
            return (mProd.IsStockItem || mProd.IsRecipe || mProd.IsSmallProduct);
        }

        /// <summary>
        /// A row counts as a recipe-exclusion credit when some row names it in
        /// RecipeCredit_TransactionID.
        /// </summary>
        private static bool isRecipeExclusionCreditTran(int pTransactionID)
        {
            return Utils.CountRows("SdTransactions", "WHERE RecipeCredit_TransactionID=" + pTransactionID.ToString()) > 0;
        }

        #region void/cancel

        /// <summary>
        /// Cancels each listed row and its modifiers, then returns their stock or books it as loss.
        /// Rows already cancelled as a modifier of an earlier row are skipped. Trans holds the
        /// listed rows that are neither expense nor payment, plus all modifiers without duplicates,
        /// and VoidLog holds the logged text.
        /// </summary>
        public static POSVoidResponseStruct VoidPOSTransactions(List<SdhTransaction> pTransList,
            string pTransLog, string pReason, bool pUpdateStock, int pPosTabID, int pPosTabUserID,
            int pPosTerminalID, int pActiveUserID, int pSuperVisorUserID)
        {
            var mResult = new POSVoidResponseStruct();
            mResult.VoidLog = "";
            mResult.Trans = new List<SdhTransaction>();
            if (pTransList == null || pTransList.Count <= 0)
            { return mResult; }
            var mModifiers = new List<SdhTransaction>();
            try
            {
                foreach (var tran in pTransList)
                {
                    if (mModifiers.Any(T => T.TransactionID == tran.TransactionID)) continue;
                    // Both flags are set before cancelling.
                    tran.StockUpdated = true;
                    tran.StockExcluded = true;
                    pTransLog += tran.Comments + ", ";
                    // The cancel is attributed to the tab's user when someone else voids.
                    if (pActiveUserID != pPosTabUserID)
                    { tran.ChargedByUserID = pPosTabUserID; }
                    if (tran.CancelTransaction(pReason, pActiveUserID, pSuperVisorUserID))
                    {
                        if (tran.Modifier_TransactionID > 0)
                        {
                            var _expModifiers =
                                SdhTransaction.CancelModifierExpenseTransaction(tran.Modifier_TransactionID,
                                                                                "Cancelled (Unprocessed)",
                                                                                pActiveUserID);
                            if (_expModifiers != null && _expModifiers.Count > 0)
                            { mModifiers.AddRange(_expModifiers.ToArray()); }
                        }
                        else
                        {
                            VoidModifierTransactions(tran.TransactionID, pReason, ref mModifiers, pActiveUserID, pSuperVisorUserID);
                        }
                        // Rows without a product, rows with expense type 26 and the product ID
                        // named in the comment are left out of stock moves.
                        if (tran.ProductID > 0/*ignore management tabs*/ && tran.ProductID != 2 && tran.ExpenseTypeID != 26)
                        {
                            // Recipes restore their components, and other products restore their
                            // own quantity at cost price. With pUpdateStock false the quantity is
                            // booked as stock loss with the void reason.
                            if (pUpdateStock)
                            {
                                var mProd = SdlCache.GetProduct(tran.ProductID);
                                if (mProd != null)
                                {
                                    if (mProd.IsRecipe)
                                    { UpdateRecipeStockOnHand(tran.StorageAreaID, tran.Quantity, mProd.ProductID, false, pActiveUserID, pPosTerminalID); }
                                    else
                                    { SdhProduct.UpdateStockOnHand(tran.ProductID, tran.StorageAreaID, tran.Quantity, tran.Quantity, false, pActiveUserID, tran.CostPrice, "", "", -1); }
                                }
                            }
                            else
                            { SdlUtils.StockLoss.Save(tran.TransactionID, tran.ProductID, tran.StorageAreaID, tran.SalesDepartmentID, tran.PosTabID, tran.Quantity, pReason); }
                        }
                    }
                }
                // Taken from the input list: the rows with neither an expense type nor a payment
                // type.
                mResult.Trans = pTransList.Where(T => T.ExpenseTypeID <= 0 && T.PaymentTypeID <= 0).ToList();
                pSuperVisorUserID = 0;/*dont allow another void*/
                if (mModifiers != null && mModifiers.Count > 0)
                {
                    // Modifier stock follows the same rules as the main rows, but without a cost
                    // price.
                    foreach (var mod in mModifiers)
                    {
                        if (mod.ProductID > 0 && mod.ProductID != 2/*ignore management tabs*/ && mod.ExpenseTypeID != 26)
                        {
                            if (pUpdateStock)
                            {
                                var mProd = SdlCache.GetProduct(mod.ProductID);
                                if (mProd != null)
                                {
                                    if (mProd.IsRecipe)
                                    { UpdateRecipeStockOnHand(mod.StorageAreaID, mod.Quantity, mProd.ProductID, false, pActiveUserID, pPosTerminalID); }
                                    else
                                    { SdhProduct.UpdateStockOnHand(mod.ProductID, mod.StorageAreaID, mod.Quantity, mod.Quantity, false, pActiveUserID); }
                                }
                            }
                            else
                            { SdlUtils.StockLoss.Save(mod.TransactionID, mod.ProductID, mod.StorageAreaID, mod.SalesDepartmentID, mod.PosTabID, mod.Quantity, pReason); }
                        }
                    }
                }
                if (mModifiers != null && mModifiers.Count > 0)
                {
                    foreach (var M in mModifiers)
                    {
                        pTransLog += M.Comments + ", ";/*add modifiers to log comment*/
                        // A modifier already in the result is not added twice.
                        if (!mResult.Trans.Any(T => T.TransactionID == M.TransactionID))
                        { mResult.Trans.Add(M); }
                    }
                }
                // The trailing ", " is stripped, so "Burger, Cheese, " logs "- Void Transaction(s)
                // : Burger, Cheese".
                var _logComment = "- Void Transaction(s)" + (pTransLog.Length <= 2 ? "" : " : " + pTransLog.Remove(pTransLog.Length - 2));
                ActivityLog.AddPosActivity(_logComment, pPosTabID, pActiveUserID);
                mResult.VoidLog = _logComment;
            }
            catch (Exception Ex)
            {
                throw new Exception("Could not void pos app transactions", Ex);
            }
            return mResult;
        }

        /// <summary>
        /// Moves stock for each component of a recipe: the quantity per recipe times pQty, negative
        /// when deducting. For example, a component used 4 times with SalesQuantity 2 counts 2 per
        /// recipe, so 3 recipes move 6.
        /// </summary>
        public static void UpdateRecipeStockOnHand(int pStorageAreaID, int pQty, int pProductID, bool pIsDeductStock, int pActiveUserID, int pPosTerminalID)
        {
            int _storageAreaID = pStorageAreaID;
            List<int> mRecipeProducts = Recipes.GetRecipeProductIDs(pProductID, DateTime.Now);
            foreach (var mProductId in mRecipeProducts)
            {
                SdhProduct recipeProduct = SdlCache.GetProduct(mProductId);
                var mRecipeProdQty = Recipes.GetRecipeProductQty(pProductID, mProductId, DateTime.Now);
                // Reset for each component, so one component's storage override does not carry
                // over to the next.
                _storageAreaID = pStorageAreaID;
                // The component quantity is converted to sales units: divided by SalesQuantity
                // when set, else for bulk products divided by 1000 for volume and by 1000000 for
                // weight.
                if (recipeProduct.SalesQuantity > 0)
                { mRecipeProdQty = mRecipeProdQty / recipeProduct.SalesQuantity; }
                else if (recipeProduct.IsBulkProduct)
                {
                    if (recipeProduct.MeasurementTypeID == (int)MeasurementTypes.Volume)
                    { mRecipeProdQty = mRecipeProdQty / 1000; }
                    else if (recipeProduct.MeasurementTypeID == (int)MeasurementTypes.Weight)
                    { mRecipeProdQty = mRecipeProdQty / 1000000; }
                }
                if (recipeProduct != null)
                {
                    var _terminal = SdhTerminals.Load(pPosTerminalID);
                    // The terminal's storage area for the component's product type overrides the
                    // given one; when several match, the last one wins.
                    foreach (CategoryStoragePrinter _catStore in _terminal.CategoryStoragePrinterList.Where(a => a.CategoryID == recipeProduct.ProductTypeID))
                    {
                        _storageAreaID = _catStore.StorageAreaID;
                    }
                    // The same signed quantity is passed for both quantity arguments.
                    SdhProduct.UpdateStockOnHand(recipeProduct.ProductID, _storageAreaID, pQty * mRecipeProdQty * (pIsDeductStock ? -1 : 1), pQty * mRecipeProdQty * (pIsDeductStock ? -1 : 1), false, pActiveUserID);
                }
            }
        }
        #endregion void/cancel

        #region payment
        /// <summary>
        /// Changes a payment row's type and description, writes only the payment type column
        /// through UpdateID, and logs the old and new descriptions taken from Comments.
        /// </summary>
        public static bool EditPosPaymentTransaction(int pTranID, int pPaymentTypeID, int pPosTabID, int pActiveUserID)
        {
            bool mResult = false;
            try
            {
                SdhTransaction mTran = new SdhTransaction();
                mTran.Load(pTranID);
                string mPrevPaymentType = mTran.Comments;
                // List.Find returns null for an unknown payment type, so reading Description
                // throws and the error is wrapped.
                mTran.Comments = SdlCache.PaymentTypes.Find(PT => PT.PaymentTypeID == pPaymentTypeID).Description;
                var mLog = @"User changed payment type from " + mPrevPaymentType + @" to " + mTran.Comments;
                mTran.PaymentTypeID = pPaymentTypeID;
                // The method returns only the update's result; the activity log is written whether
                // or not the update succeeded.
                mResult = SdhTransaction.UpdateID(SdhTransaction.UpdateType.PaymentType, mTran.TransactionID, mTran.PaymentTypeID, mTran.OriginalReservationID);
                ActivityLog.AddPosActivity(mLog, pPosTabID, pActiveUserID);
            }
            catch (Exception Ex)
            {
                throw new Exception("Could not update pos payment type", Ex);
            }
            return mResult;
        }

        #endregion payment

        #region save new transaction

        /// <summary>
        /// Saves a new transaction, routing payments through a device when needed. A row with both
        /// a device and a payment type saves directly for card-type devices. For other devices it
        /// runs the transaction on every connected socket whose DeviceID matches, saves with the
        /// amount and reference the device returns, and adds any gratuity afterwards. Everything
        /// else clears CreditCardReference and saves. Returns false when nothing was saved.
        /// </summary>
        public static bool SaveNewTransaction(ref SdhTransaction pTran, int pAccountID, int pResID, int pProductID, int pPaymentID, bool pIsCashSale, int pActiveUserID)
        {
            bool _result = false;
            if (pTran.PaymentDeviceID > 0 && pTran.PaymentTypeID > 0)
            {
                if (SdlCache.GetPaymentDeviceType(pTran.PaymentDeviceID) == (int)SdlUtils.Enums.PayBayDeviceType.CreditCard)
                {
                    _result = pTran.SaveNew(pAccountID, pResID, pProductID, pPaymentID, pIsCashSale, pActiveUserID);
                }
                else
                {
                    String _mBuyerLPONumber = String.Empty;
                    if (SdlCache.SocketConnections != null && SdlCache.SocketConnections.Count > 0)
                    {
                        for (int i = 0; i < SdlCache.SocketConnections.Count; i++)
                        {
                            if (SdlCache.SocketConnections[i].DeviceID == pTran.PaymentDeviceID)
                            {
                                if (SdlCache.SocketConnections[i].Handler.Connected)
                                {
                                    // On success, the device's amount replaces the row amount and
                                    // its reference is stored in CreditCardReference.
                                    var mSuhPayBayInterface = new SdlUtils.SuhPayBayInterface(SdlCache.SocketConnections[i].Handler);
                                    decimal mAmount, mGratuity;
                                    if (mSuhPayBayInterface.startTransaction(PayBayTransactionType.ePayment, pTran, out _mBuyerLPONumber, out mAmount, out mGratuity))
                                    {
                                        pTran.Amount = mAmount;
                                        pTran.CreditCardReference = _mBuyerLPONumber;
                                        
                                        _result = pTran.SaveNew(pAccountID, pResID, pProductID, pPaymentID, pIsCashSale, pActiveUserID);
                                        if (_result && mGratuity > 0)
                                        {
                                            SdhTransaction.AddGratuity(pTran, mGratuity);
                                        }
                                    }
                                    else
                                    {
                                        // A failed transaction restarts the connection only if it
                                        // has dropped.
                                        Utils.WriteLog("Trans Failed", Utils.LogType.E_REMOTESOCKET);
                                        if (!mSuhPayBayInterface.Handler.Connected)
                                        {
                                            SdlCache.RestartSocketConection(SdlCache.SocketConnections[i]);
                                        }
                                    }
                                }
                                else
                                {
                                    // A disconnected handler is restarted, and nothing is saved in
                                    // this call.
                                    Utils.WriteLog("Handler NOT Connected", Utils.LogType.E_REMOTESOCKET);
                                    SdlCache.RestartSocketConection(SdlCache.SocketConnections[i]);
                                }
                            }
                        }
                    }
                    else
                    {
                        Utils.WriteLog("NO Socket Connections", Utils.LogType.E_REMOTESOCKET);
                    }
                }
            }
            else
            {
                // Rows without both a device and a payment type never keep a card reference.
                pTran.CreditCardReference = string.Empty;
                _result = pTran.SaveNew(pAccountID, pResID, pProductID, pPaymentID, pIsCashSale, pActiveUserID);
            }

            return _result;
        }

        #endregion

        /// <summary>
        /// Marks the tab's rows printed through SdhTransaction.UpdatePOSPrinted and returns true
        /// unless that call throws.
        /// </summary>
        public static bool UpdateNonProductPOSPrinted(int pPosTabID)
        {
            bool _result = false;
            try
            {
                SdhTransaction.UpdatePOSPrinted(pPosTabID, true);
                _result = true;
            }
            catch (Exception Ex)
            {
                throw new Exception("Could not update POS Table Name", Ex);
            }
            return _result;
        }
    }
}
