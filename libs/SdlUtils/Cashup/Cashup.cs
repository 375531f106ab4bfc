using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using SBase;

namespace SdlUtils
{
    /// <summary>
    /// Cash-ups: a user closes the transactions taken since the last cash-up under a new cash-up number
    /// (SdTransactions.CashUpNumber, DateCashedUp) and declares the cash counted (SXCashUps); cash-ups may be joined under a
    /// consolidated number (SxConsCashup).
    /// </summary>
    public partial class Cashup
    {
        #region Constants

        public const int kCashID = 1;
        public const int kCreditCardID = 2;
        public const int kTransferID = 4;
        public const int kPayoutID = 20;

        #endregion

        #region Models

        /// <summary>A line of a cash-up: the transactions of one product, expense type or payment type added together.</summary>
        public struct CashUpLine
        {
            public string mDescription;
            public decimal mQuantity;
            public decimal mAmount;
        }

        /// <summary>What a cash-up holds: its sales, expenses and payments.</summary>
        public class CashUpContentModel
        {
            public int mCashUpID = -1;
            public bool mIsConsolidated;
            public int mUserID = -1;
            public string mUserName = "";
            public DateTime mDateCashedUp;
            public List<CashUpLine> mSales = new List<CashUpLine>();
            public List<CashUpLine> mExpenses = new List<CashUpLine>();
            public List<CashUpLine> mPayments = new List<CashUpLine>();
        }

        #endregion

        #region Consolidated cash-ups

        /// <summary>The cash-ups joined under a consolidated cash-up number.</summary>
        public static List<int> GetConsolidatedCashUpIDs(int pConsCashUpID)
        {
            return SdlData.GetTable("SELECT CashUpNumber FROM SxConsCashup WITH (NOLOCK) WHERE ConsCashUpNumber=" + pConsCashUpID + " ORDER BY CashUpNumber").Rows
                          .Cast<DataRow>().Select(R => R[0].SQLObjectGetId()).ToList();
        }

        #endregion

        #region Cash-up content

        /// <summary>
        /// The sales, expenses and payments of a cash-up (of the user where pUserID is above 0), or of the cash-ups joined in a
        /// consolidated one, each line the transactions of one product, expense type or payment type added together.
        /// </summary>
        public static CashUpContentModel LoadCashUpTransNew(int pUserID, int pCashUpID, bool pIsConsolidated)
        {
            try
            {
                CashUpContentModel lModel = new CashUpContentModel() { mCashUpID = pCashUpID, mIsConsolidated = pIsConsolidated, mUserID = pUserID };
                List<int> lCashUpIDs = pIsConsolidated ? GetConsolidatedCashUpIDs(pCashUpID) : new List<int>() { pCashUpID };
                if (lCashUpIDs.Count == 0)
                {
                    return lModel;
                }
                string lSQL = "SELECT ProductID, ExpenseTypeID, PaymentTypeID, SUM(Quantity) AS Qty, SUM(Amount) AS Amount, MAX(DateCashedUp) AS DateCashedUp, MIN(UserID) AS UserID " +
                              "FROM SdTransactions WITH (NOLOCK) WHERE CashUpNumber IN (" + String.Join(",", lCashUpIDs) + ")";
                if (pUserID > 0)
                {
                    lSQL += " AND UserID=" + pUserID;
                }
                lSQL += " GROUP BY ProductID, ExpenseTypeID, PaymentTypeID ORDER BY ProductID, ExpenseTypeID, PaymentTypeID";
                foreach (DataRow lRow in SdlData.GetTable(lSQL).Rows)
                {
                    int lProductID = lRow["ProductID"].SQLObjectGetId();
                    int lExpenseTypeID = lRow["ExpenseTypeID"].SQLObjectGetId();
                    int lPaymentTypeID = lRow["PaymentTypeID"].SQLObjectGetId();
                    CashUpLine lLine = new CashUpLine() { mQuantity = lRow["Qty"].SQLObjectGetDecimal(), mAmount = lRow["Amount"].SQLObjectGetDecimal() };
                    DateTime lCashedUp = SdlData.GetDate(lRow, "DateCashedUp");
                    if (lCashedUp > lModel.mDateCashedUp)
                    {
                        lModel.mDateCashedUp = lCashedUp;
                    }
                    if (lModel.mUserID <= 0 && !pIsConsolidated)
                    {
                        lModel.mUserID = lRow["UserID"].SQLObjectGetId();
                    }
                    if (lPaymentTypeID > 0)
                    {
                        lLine.mDescription = SdlCache.GetPaymentTypeDescription(lPaymentTypeID);
                        lModel.mPayments.Add(lLine);
                    }
                    else if (lExpenseTypeID > 0)
                    {
                        lLine.mDescription = SdlCache.GetExpenseTypeDescription(lExpenseTypeID);
                        lModel.mExpenses.Add(lLine);
                    }
                    else
                    {
                        SdhProduct lProduct = lProductID > 0 ? SdlCache.GetProduct(lProductID) : null;
                        lLine.mDescription = lProduct == null ? "" : lProduct.Name;
                        lModel.mSales.Add(lLine);
                    }
                }
                lModel.mUserName = pIsConsolidated ? "" : SdlCache.UserDisplayName(lModel.mUserID);
                return lModel;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw new Exception("Could not load the cash-up", ex);
            }
        }

        #endregion
    }
}
