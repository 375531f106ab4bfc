using System;
using System.Collections.Generic;
using System.Linq;
using SdlUtils.Structs;

namespace SdlUtils
{
    /// <summary>
    /// The commission that the account paying a booking (its agent) earns: the account's percentage for the booking's
    /// rate (SxAccountRates) of the accommodation charged, and the tax on it where the agent is registered for tax.
    /// </summary>
    public partial class SdhCommission
    {
        /// <summary>
        /// The commission on a quote's lines (pQuoteID above 0) or else on the reservation's; a reservation's is kept in
        /// SdReservations.Commission. The agent and rate are the reservation's as given, else as stored.
        /// </summary>
        public static decimal SetCommissionValues(int pQuoteID, SdhReservation pRes)
        {
            SdhReservation lStored = pRes.ReservationID > 0 ? new SdhReservation(pRes.ReservationID) : pRes;
            int lAgentID = pRes.AgentAccountID > 0 ? pRes.AgentAccountID : lStored.AgentAccountID;
            int lRateNameID = pRes.RateNameID > 0 ? pRes.RateNameID : lStored.RateNameID;
            List<SdhTransaction> lLines = pQuoteID > 0 ? SdhQuote.LoadTransactions(pQuoteID) : SdhTransaction.GetResGroupTrans(lStored.ReservationID, false);
            decimal lAccommodation = lLines.Where(T => T.ProductID > 0 && SdlCache.IsAccommodation(T.ProductID)).Sum(T => T.Amount);
            decimal lCommission = Math.Round(lAccommodation * SdhAccountRates.GetCommissionPerc(lAgentID, lRateNameID) / 100, 2, MidpointRounding.AwayFromZero);
            if (pQuoteID <= 0 && lStored.ReservationID > 0)
            {
                PosDb.Execute("UPDATE SdReservations SET Commission=" + lCommission.ToString(System.Globalization.CultureInfo.InvariantCulture) + " WHERE ReservationID=" + lStored.ReservationID);
            }
            return lCommission;
        }

        /// <summary>The tax on a commission: the venue's default tax on top of the amount, where the agent is registered for tax (SdAccounts.Taxed).</summary>
        public static decimal GetQuoteCommissionTaxAmount(decimal pAmount, SdhReservation pRes)
        {
            int lAgentID = pRes.AgentAccountID > 0 ? pRes.AgentAccountID : new SdhReservation(pRes.ReservationID).AgentAccountID;
            bool lTaxed = PosDb.Rows("SELECT Taxed FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WHERE AccountID=" + lAgentID, (D, R) => D.SQLGetBoolean(R, 0)).FirstOrDefault();
            TaxInfo lTax = SdlCache.GetTaxInfo(SdlCache.GetDefaultTaxID());
            if (!lTaxed || lTax.mTaxID <= 0 || !lTax.mIsActive)
            {
                return 0;
            }
            return Math.Round(pAmount * (decimal)lTax.mPercentage / 100, 2, MidpointRounding.AwayFromZero);
        }
    }
}
