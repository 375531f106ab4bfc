using System.Linq;

namespace SdlUtils
{
    /// <summary>The rates an account (an agent or a company) books at (SxAccountRates): the commission each earns, and whether it is deducted.</summary>
    public partial class SdhAccountRates
    {
        /// <summary>True where the account's commission on the rate is deducted from what it pays (SxAccountRates.CommDeducted).</summary>
        public static bool GetCommDeducted(int pAccountID, int pRateNameID)
        {
            return PosDb.Rows("SELECT CommDeducted FROM SxAccountRates WITH (NOLOCK) WHERE AccountID=" + pAccountID + " AND RateNameID=" + pRateNameID, (D, R) => D.SQLGetBoolean(R, 0)).FirstOrDefault();
        }
    }
}
