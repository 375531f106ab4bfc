using System;
using System.Collections.Generic;
using System.Linq;
using SBase;
using SdlUtils.Enums;

namespace SdlUtils
{
    /// <summary>
    /// The commission that a reservation's agent earns: the agent's commission percentage on the rate (SxAccountRates) of
    /// each sale on the reservation, booked as one commission line (an expense of the type Commission) on the agent's account;
    /// worked out the same way for a quote's lines, and taxed where the agent is registered for tax.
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
            // A reservation with no saved ID or no agent keeps whatever commission lines it
            // already has.
            if (pRes == null || pRes.ReservationID <= 0 || pRes.AgentAccountID <= 0)
            {
                return;
            }
            // The due comes from pTrans as passed, so pTrans must hold the reservation's current
            // sales.
            decimal lDue = commissionDue(pTrans, pRes.AgentAccountID, pRes.RateNameID);
            List<SdhTransaction> lBooked = new SdhTransaction().LoadTransactions(" WHERE ReservationID = " + pRes.ReservationID + " AND ExpenseTypeID = " + (int)ExpenseTypes.Commission +
                                                                                 " AND AccountID = " + pRes.AgentAccountID + " AND Cancel_TransactionID IS NULL");
            // Commission lines are stored negative, so their sum is negated before the comparison.
            // For example, lines of -30 and -20 match a due of 50. On a match nothing is written
            // and nothing is logged.
            if (lBooked.Sum(T => -T.Amount) == lDue)
            {
                return;
            }
            // Every open commission line is cancelled, not just the difference, so at most one
            // stays open afterwards.
            foreach (SdhTransaction lOld in lBooked)
            {
                lOld.CancelTransaction("Commission recalculated", pActiveUserID);
            }
            // A due of 0 leaves the reservation with no open commission line.
            if (lDue != 0)
            {
                SdhTransaction lCommission = new SdhTransaction(TransactionTypes.Expense)
                {
                    ExpenseTypeID = (int)ExpenseTypes.Commission, Quantity = 1, Amount = -lDue, DateEffective = pRes.DateDeparture,
                    Comments = "Commission to " + SdlAccount.GetName(pRes.AgentAccountID)
                };
                lCommission.SaveNew(pRes.AgentAccountID, pRes.ReservationID, -1, -1, false, pActiveUserID);
                // The new line goes into the caller's list as well. commissionDue skips commission
                // lines, so working over the list again gives the same due.
                pTrans.Add(lCommission);
            }
            SdlActivityLog.AddActivity("Commission of reservation " + pRes.ReservationID + " set to " + lDue.ToString("0.00"), ActivityCategory.Transactions, pRes.ReservationID, pActiveUserID);
        }

        /// <summary>The agent's commission percentage on a rate (SxAccountRates; 0 where none is set).</summary>
        public static decimal GetCommissionPercentage(int pAccountID, int pRateNameID)
        {
            // Takes the first row only, or 0 where the agent has no row for the rate.
            return PosDb.Rows("SELECT CommPerc FROM SxAccountRates WITH (NOLOCK) WHERE AccountID = " + pAccountID + " AND RateNameID = " + pRateNameID, (D, R) => D.SQLGetDecimal(R, 0)).FirstOrDefault();
        }

        /// <summary>
        /// The commission on a quote's lines (pQuoteID above 0), or else on the reservation's, whose commission line is brought
        /// in line with it (CheckCommissionForReservation). The agent and rate are the reservation's as given, else as stored;
        /// a line without a rate of its own is at the reservation's.
        /// </summary>
        public static decimal SetCommissionValues(int pQuoteID, SdhReservation pRes)
        {
            // Agent and rate from pRes win where they are above 0. A reservation not yet saved is
            // used as given.
            SdhReservation lStored = pRes.ReservationID > 0 ? new SdhReservation(pRes.ReservationID) : pRes;
            int lAgentID = pRes.AgentAccountID > 0 ? pRes.AgentAccountID : lStored.AgentAccountID;
            int lRateNameID = pRes.RateNameID > 0 ? pRes.RateNameID : lStored.RateNameID;
            if (pQuoteID > 0)
            {
                return commissionDue(SdhQuote.LoadTransactions(pQuoteID), lAgentID, lRateNameID);
            }
            List<SdhTransaction> lTrans = SdhTransaction.GetResGroupTrans(lStored.ReservationID, false);
            // The stored reservation's agent and rate drive the booked line, so the figure
            // returned can differ from the one booked where pRes carries others.
            CheckCommissionForReservation(ref lTrans, lStored, -1);
            return commissionDue(lTrans, lAgentID, lRateNameID);
        }

        /// <summary>The tax on a commission: the venue's default tax on top of the amount, where the agent is registered for tax (SdAccounts.Taxed).</summary>
        public static decimal GetQuoteCommissionTaxAmount(decimal pAmount, SdhReservation pRes)
        {
            int lAgentID = pRes.AgentAccountID > 0 ? pRes.AgentAccountID : new SdhReservation(pRes.ReservationID).AgentAccountID;
            bool lTaxed = PosDb.Rows("SELECT Taxed FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WHERE AccountID=" + lAgentID, (D, R) => D.SQLGetBoolean(R, 0)).FirstOrDefault();
            Structs.TaxInfo lTax = SdlCache.GetTaxInfo(SdlCache.GetDefaultTaxID());
            // No tax where the agent is untaxed, there is no default tax, or it is inactive.
            if (!lTaxed || lTax.mTaxID <= 0 || !lTax.mIsActive)
            {
                return 0;
            }
            // For example, 100.00 at 15% gives 15.00. Midpoints round away from zero here, unlike
            // commissionDue.
            return Math.Round(pAmount * (decimal)lTax.mPercentage / 100, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>The commission due on the sales among pTrans (a sale without a rate of its own at pRateNameID).</summary>
        static decimal commissionDue(List<SdhTransaction> pTrans, int pAgentID, int pRateNameID)
        {
            // Only sales count: lines with a product, not cancelled, and not commission, so
            // commission never earns commission. Each sale is rounded to cents before the sum,
            // with Math.Round's default banker's rounding. For example, 125.00 at 10% gives 12.50,
            // and 1.25 at 10% gives 0.12. A null list gives 0.
            return (pTrans ?? new List<SdhTransaction>()).Where(T => T.ProductID > 0 && T.Cancel_TransactionID <= 0 && T.ExpenseTypeID != (int)ExpenseTypes.Commission)
                                                          .Sum(T => Math.Round(T.Amount * GetCommissionPercentage(pAgentID, T.RateNameID > 0 ? T.RateNameID : pRateNameID) / 100, 2));
        }
    }
}
