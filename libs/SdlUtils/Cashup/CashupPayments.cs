using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SBase;
using SdlUtils.Structs;

namespace SdlUtils.Structs
{
    /// <summary>An amount the user declared at a cash-up: a payment type (PaymentTypeID above 0) or a named total (below 0).</summary>
    public struct UserCashupPayments
    {
        public string Name;
        public int PaymentTypeID;
        public decimal Amount;
    }
}

namespace SdlUtils
{
    /// <summary>
    /// What users declared at their cash-ups (SXCashUps): the cash they counted (Total, entered as cash on hand) and the
    /// float they had received. Amounts are given as the transactions hold them: money taken in is negative.
    /// </summary>
    public partial class CashupPayments
    {
        #region Declared amounts

        public const int kFloatAmountID = -3;

        /// <summary>
        /// The amounts declared at a cash-up, or at the cash-ups joined in a consolidated one; null where none was declared.
        /// </summary>
        public static List<UserCashupPayments> LoadUserCashPayments(int pCashUpID, bool pIsConsolidated)
        {
            try
            {
                List<int> lCashUpIDs = pIsConsolidated ? Cashup.GetConsolidatedCashUpIDs(pCashUpID) : new List<int>() { pCashUpID };
                return LoadCashupManagementPayments(lCashUpIDs);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw new Exception("Could not load the cash-up's declared amounts", ex);
            }
        }

        /// <summary>The amounts declared at the cash-ups, added together; null where none of them was declared.</summary>
        public static List<UserCashupPayments> LoadCashupManagementPayments(List<int> pCashUpIDs)
        {
            try
            {
                if (pCashUpIDs == null || pCashUpIDs.Count == 0)
                {
                    return null;
                }
                DataTable lTable = SdlData.GetTable("SELECT COUNT(*) AS Declared, SUM(Total) AS Total, SUM(FloatReceived) AS FloatReceived FROM SXCashUps WITH (NOLOCK) " +
                                                    "WHERE CashUpNumber IN (" + String.Join(",", pCashUpIDs) + ")");
                if (lTable.Rows.Count == 0 || SdlData.GetInt(lTable.Rows[0], "Declared") == 0)
                {
                    return null;
                }
                List<UserCashupPayments> lPayments = new List<UserCashupPayments>();
                lPayments.Add(new UserCashupPayments()
                {
                    Name = SdlCache.GetPaymentTypeDescription(Cashup.kCashID),
                    PaymentTypeID = Cashup.kCashID,
                    Amount = -SdlData.GetDecimal(lTable.Rows[0], "Total")
                });
                decimal lFloat = SdlData.GetDecimal(lTable.Rows[0], "FloatReceived");
                if (!lFloat.IsZero())
                {
                    lPayments.Add(new UserCashupPayments() { Name = "Float Amount", PaymentTypeID = kFloatAmountID, Amount = -lFloat });
                }
                return lPayments;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw new Exception("Could not load the cash-ups' declared amounts", ex);
            }
        }

        #endregion
    }
}
