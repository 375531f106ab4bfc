using System;
using System.Collections.Generic;
using System.Linq;
using SdlUtils.Enums;

namespace SdlUtils
{
    /// <summary>
    /// A reservation's (or a quote's) lines that stand, laid out for a view and a document: each line (Detail); the sales
    /// of one product, price, guest and account packed into one line (Packed); or the sales summed a category and the
    /// payments and expenses a type (Summary).
    /// </summary>
    public class SdhTransactionLayout
    {
        public List<SdhTransaction.sTransDispInfo> Transactions = new List<SdhTransaction.sTransDispInfo>();

        /// <summary>
        /// Lays out the lines of pQuoteID where it is above 0, else of pReservationID: an invoice shows no payments, a payment
        /// document only payments, the other documents all lines; pDoSort puts them in date order.
        /// </summary>
        public SdhTransactionLayout(TransactionViewConsts pTranView, int pReservationID, int pQuoteID, HTMLDocType pDocType, bool pDoSort)
        {
            List<SdhTransaction> lLines = new SdhTransaction().LoadTransactions(" WHERE Cancel_TransactionID IS NULL AND " +
                                                                                (pQuoteID > 0 ? "QuoteID = " + pQuoteID : "ReservationID = " + pReservationID) + " ORDER BY TransactionID");
            bool lIsPayment(SdhTransaction T) => T.TransactionType == TransactionTypes.EPayment || T.TransactionType == TransactionTypes.Payout;
            if (pDocType == HTMLDocType.Invoice)
            {
                lLines = lLines.Where(T => !lIsPayment(T)).ToList();
            }
            else if (pDocType == HTMLDocType.Payment)
            {
                lLines = lLines.Where(lIsPayment).ToList();
            }
            if (pDoSort)
            {
                lLines = lLines.OrderBy(T => T.DateEffective).ThenBy(T => T.TransactionID).ToList();
            }
            foreach (IGrouping<string, SdhTransaction> lGroup in lLines.GroupBy(T => groupKey(pTranView, T)))
            {
                SdhTransaction lFirst = lGroup.First();
                bool lSingle = lGroup.Count() == 1;
                SdhProductType lType = SdlCache.GetProductType(lFirst.CategoryID > 0 ? lFirst.CategoryID : SdlCache.GetProductTypeID(lFirst.ProductID));
                decimal lQuantity = lGroup.Sum(T => (decimal)T.Quantity);
                Transactions.Add(new SdhTransaction.sTransDispInfo()
                {
                    mTransactionIDs = lGroup.Select(T => T.TransactionID).ToList(),
                    mDate = lFirst.DateEffective,
                    mDescription = pTranView == TransactionViewConsts.Summary && lFirst.TransactionType == TransactionTypes.Sale && lType != null ? lType.Name
                                 : lSingle || lFirst.TransactionType != TransactionTypes.Sale ? lFirst.describe() : SdhProducts.GetProductName(lFirst.ProductID),
                    mProductID = lFirst.ProductID,
                    mProductTypeID = lType == null ? -1 : lType.ProductTypeID,
                    mQuantity = lQuantity,
                    mUnitPrice = lSingle || pTranView == TransactionViewConsts.Packed ? lFirst.UnitPrice : 0,
                    mAmount = lGroup.Sum(T => T.Amount),
                    mTax = lGroup.Sum(T => T.Tax1),
                    mContactID = lFirst.ContactID,
                    mAccountID = lFirst.AccountID,
                    mTransactionType = lFirst.TransactionType
                });
            }
        }

        /// <summary>What puts lines on one display line: nothing in the detail view; the kind of line and what the view packs it by else.</summary>
        static string groupKey(TransactionViewConsts pView, SdhTransaction pTran)
        {
            if (pView == TransactionViewConsts.Detail)
            {
                return pTran.TransactionID.ToString();
            }
            switch (pTran.TransactionType)
            {
                case TransactionTypes.Sale:
                    return pView == TransactionViewConsts.Summary ? "S" + (pTran.CategoryID > 0 ? pTran.CategoryID : SdlCache.GetProductTypeID(pTran.ProductID))
                         : "S" + pTran.ProductID + "|" + pTran.LevyID + "|" + pTran.UnitPrice + "|" + pTran.ContactID + "|" + pTran.AccountID;
                case TransactionTypes.Expense:
                    return pView == TransactionViewConsts.Summary ? "E" + pTran.ExpenseTypeID : pTran.TransactionID.ToString();
                default:
                    return pView == TransactionViewConsts.Summary ? "P" + pTran.PaymentTypeID : pTran.TransactionID.ToString();
            }
        }

        /// <summary>The lines of a guest's folio (pIsGuest) or of the billing account's folio.</summary>
        public static List<SdhTransaction> FilterTransArray(List<SdhTransaction> pTransList, int pReservationID, bool pIsGuest, int pContactID, int pAccountID)
        {
            return FilterTransArray(pTransList, pReservationID, pIsGuest ? InvoiceType.Interim : InvoiceType.OnAccount, pContactID, pAccountID);
        }

        /// <summary>
        /// The lines of the folio that an invoice of the type is made of: on account, the lines the account pAccountID pays;
        /// else the guest pContactID's lines that no account pays (the lines of no guest are the reservation's main guest's).
        /// </summary>
        public static List<SdhTransaction> FilterTransArray(List<SdhTransaction> pTransList, int pReservationID, InvoiceType pInvoiceType, int pContactID, int pAccountID)
        {
            List<SdhTransaction> lList = pTransList ?? new List<SdhTransaction>();
            if (pInvoiceType == InvoiceType.OnAccount)
            {
                return lList.Where(T => T.AccountID > 0 && T.AccountID == pAccountID).ToList();
            }
            bool lMainGuest = pContactID > 0 && new SdhReservation(pReservationID).ContactID == pContactID;
            return lList.Where(T => T.AccountID <= 0 && (T.ContactID == pContactID || (T.ContactID <= 0 && lMainGuest))).ToList();
        }
    }
}
