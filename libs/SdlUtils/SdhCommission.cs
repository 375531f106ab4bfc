using System;
using System.Collections.Generic;
using System.Linq;
using SBase;
using SdlUtils.Enums;

namespace SdlUtils
{
    /// <summary>
    /// The commission that a reservation's agent earns: the agent's commission percentage on the rate (SxAccountRates) of
    /// each sale on the reservation, booked as one commission line (an expense of the type Commission) on the agent's account.
    /// </summary>
    public class SdhCommission
    {
        /// <summary>
        /// Brings the reservation's commission line in line with its sales (pTrans): where the commission due differs from
        /// the line booked, that line is cancelled and the one due saved and added to pTrans. A reservation without an agent
        /// earns none.
        /// </summary>
        public static void CheckCommissionForReservation(ref List<SdhTransaction> pTrans, SdhReservation pRes, int pActiveUserID)
        {
            if (pRes == null || pRes.ReservationID <= 0 || pRes.AgentAccountID <= 0)
            {
                return;
            }
            decimal lDue = 0;
            foreach (SdhTransaction lSale in (pTrans ?? new List<SdhTransaction>()).Where(T => T.ProductID > 0 && T.Cancel_TransactionID <= 0 && T.ExpenseTypeID != (int)ExpenseTypes.Commission))
            {
                lDue += Math.Round(lSale.Amount * GetCommissionPercentage(pRes.AgentAccountID, lSale.RateNameID) / 100, 2);
            }
            List<SdhTransaction> lBooked = new SdhTransaction().LoadTransactions(" WHERE ReservationID = " + pRes.ReservationID + " AND ExpenseTypeID = " + (int)ExpenseTypes.Commission +
                                                                                 " AND AccountID = " + pRes.AgentAccountID + " AND Cancel_TransactionID IS NULL");
            if (lBooked.Sum(T => -T.Amount) == lDue)
            {
                return;
            }
            foreach (SdhTransaction lOld in lBooked)
            {
                lOld.CancelTransaction("Commission recalculated", pActiveUserID);
            }
            if (lDue != 0)
            {
                SdhTransaction lCommission = new SdhTransaction(TransactionTypes.Expense)
                {
                    ExpenseTypeID = (int)ExpenseTypes.Commission, Quantity = 1, Amount = -lDue, DateEffective = pRes.DateDeparture,
                    Comments = "Commission to " + SdlAccount.GetName(pRes.AgentAccountID)
                };
                lCommission.SaveNew(pRes.AgentAccountID, pRes.ReservationID, -1, -1, false, pActiveUserID);
                pTrans.Add(lCommission);
            }
            SdlActivityLog.AddActivity("Commission of reservation " + pRes.ReservationID + " set to " + lDue.ToString("0.00"), ActivityCategory.Transactions, pRes.ReservationID, pActiveUserID);
        }

        /// <summary>The agent's commission percentage on a rate (SxAccountRates; 0 where none is set).</summary>
        public static decimal GetCommissionPercentage(int pAccountID, int pRateNameID)
        {
            return PosDb.Rows("SELECT CommPerc FROM SxAccountRates WITH (NOLOCK) WHERE AccountID = " + pAccountID + " AND RateNameID = " + pRateNameID, (D, R) => D.SQLGetDecimal(R, 0)).FirstOrDefault();
        }
    }
}
