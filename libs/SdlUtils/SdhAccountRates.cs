using System;
using System.Collections.Generic;
using System.Linq;
using SBase;

namespace SdlUtils
{
    /// <summary>
    /// The rates an account (an agent or a company) books at (SxAccountRates): for each rate name, the commission it
    /// earns (a percentage of the accommodation) and whether that is deducted from what it pays.
    /// </summary>
    public partial class SdhAccountRates
    {
        public class AccountRateVals
        {
            public int AccountID = -1;
            public int RateNameID = -1;
            public decimal CommPerc;
            public bool CommDeducted;
        }

        public int AccountID = -1;
        public List<AccountRateVals> Rates = new List<AccountRateVals>();

        /// <summary>Replaces the account's rates with Rates; false where the account or a rate name is not known.</summary>
        public bool Save()
        {
            List<AccountRateVals> lRates = Rates ?? new List<AccountRateVals>();
            if (String.IsNullOrEmpty(SdlAccount.GetName(AccountID)) || lRates.Any(R => !SdlCache.RateNames.Any(N => N.RateNameID == R.RateNameID)))
            {
                return false;
            }
            PosDb.Execute("DELETE FROM SxAccountRates WHERE AccountID=" + AccountID);
            foreach (AccountRateVals lRate in lRates)
            {
                PosDb.Execute("INSERT INTO SxAccountRates (AccountID, RateNameID, CommPerc, CommDeducted) VALUES (" + AccountID + ", " + lRate.RateNameID + ", " +
                              lRate.CommPerc.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", " + DatabaseHandlers.DatabaseHandler.SQLBoolean(lRate.CommDeducted) + ")");
            }
            return true;
        }

        /// <summary>
        /// The accounts that book at a rate (the rate's rows of SxAccountRates), in place of those it had; refused (an
        /// ApplicationException, nothing saved) where the rate or an account is not known.
        /// </summary>
        public static void SaveAccountRatesList(List<AccountRateVals> pAccountRates, int pRateNameID, int pActiveUserID)
        {
            List<AccountRateVals> lRates = (pAccountRates ?? new List<AccountRateVals>()).GroupBy(R => R.AccountID).Select(G => G.Last()).ToList();
            AccountRateVals lUnknown = lRates.FirstOrDefault(R => String.IsNullOrEmpty(SdlAccount.GetName(R.AccountID)));
            if (!SdlCache.RateNames.Any(N => N.RateNameID == pRateNameID) || lUnknown != null)
            {
                throw new ApplicationException(lUnknown != null ? "Account " + lUnknown.AccountID + " does not exist" : "Rate " + pRateNameID + " does not exist");
            }
            PosDb.Execute("DELETE FROM SxAccountRates WHERE RateNameID=" + pRateNameID);
            foreach (AccountRateVals lRate in lRates)
            {
                PosDb.Execute("INSERT INTO SxAccountRates (AccountID, RateNameID, CommPerc, CommDeducted) VALUES (" + lRate.AccountID + ", " + pRateNameID + ", " +
                              lRate.CommPerc.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", " + DatabaseHandlers.DatabaseHandler.SQLBoolean(lRate.CommDeducted) + ")");
            }
            SdlActivityLog.AddActivity("The accounts of rate " + pRateNameID + " saved (" + lRates.Count + ")", Enums.ActivityCategory.Rates, pRateNameID, pActiveUserID);
        }

        /// <summary>True where the account's commission on the rate is deducted from what it pays (SxAccountRates.CommDeducted).</summary>
        public static bool GetCommDeducted(int pAccountID, int pRateNameID)
        {
            return PosDb.Rows("SELECT CommDeducted FROM SxAccountRates WITH (NOLOCK) WHERE AccountID=" + pAccountID + " AND RateNameID=" + pRateNameID, (D, R) => D.SQLGetBoolean(R, 0)).FirstOrDefault();
        }
    }
}
