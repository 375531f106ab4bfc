using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SdlUtils
{
    /// <summary>
    /// Quotes a stay in the guest's currency: the rate of exchange (local money for one unit of the currency) is set on the
    /// reservation, or on its whole group, and the foreign amounts of their standing lines follow it.
    /// </summary>
    public partial class ApplyExchangeRate
    {
        public class UpdateResExchangeRateResponse
        {
            public bool Saved;
            public int CurrencyNumber;
            public decimal CurrencyRate;
            public DateTime CurrencyDateTime;
        }

        /// <summary>
        /// Sets the rate of exchange of the reservation's currency (as given, else as stored); pRes answers the currency, rate
        /// and time set. False where the reservation, its currency or a rate above 0 is missing.
        /// </summary>
        public static bool UpdateReservationExchangeRate(ref SdhReservation pRes, bool pWholeGroup, decimal pExchangeRate)
        {
            SdhReservation lRes = new SdhReservation(pRes.ReservationID);
            int lCurrency = pRes.CurrencyNumber > 0 ? pRes.CurrencyNumber : lRes.CurrencyNumber;
            string lSymbol = SdlCache.CurrencyCodes.CurrCodes.Where(C => C.mNumber == lCurrency).Select(C => C.mSymbol).FirstOrDefault();
            if (lRes.ReservationID <= 0 || pExchangeRate <= 0 || lSymbol == null)
            {
                return false;
            }
            int lGroupID = lRes.GroupReservationID > 0 ? lRes.GroupReservationID : lRes.ReservationID;
            List<int> lIDs = pWholeGroup ? PosDb.Rows("SELECT ReservationID FROM SdReservations WHERE ReservationID = " + lGroupID + " OR Group_ReservationID = " + lGroupID, (D, R) => D.SQLGetId(R, 0))
                                         : new List<int>() { lRes.ReservationID };
            DateTime lNow = DateTime.Now;
            string lRate = pExchangeRate.ToString(CultureInfo.InvariantCulture);
            string lIDList = String.Join(",", lIDs.Select(I => I.ToString()).ToArray());
            PosDb.Execute("UPDATE SdReservations SET CurrencyNumber = " + lCurrency + ", CurrencyRate = " + lRate + ", CurrencyDateTime = '" + lNow.ToString("yyyy-MM-dd HH:mm:ss") +
                          "' WHERE ReservationID IN (" + lIDList + ")");
            PosDb.Execute("UPDATE SdTransactions SET ForexAmount = ROUND(Amount / " + lRate + ", 2), ForexSymbol = " + SBase.Utils.SQLString(lSymbol, false) +
                          " WHERE ReservationID IN (" + lIDList + ") AND Cancel_TransactionID IS NULL");
            pRes.CurrencyNumber = lCurrency;
            pRes.CurrencyRate = pExchangeRate;
            pRes.CurrencyDateTime = lNow;
            return true;
        }
    }
}
