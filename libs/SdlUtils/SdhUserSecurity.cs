using System.Collections.Generic;
using System.Linq;

namespace SdlUtils
{
    /// <summary>The security items (SdlAppSecurities) that each user is allowed (SxUserAppSecurity).</summary>
    public class SdhUserSecurity
    {
        /// <summary>Gives the user the security items listed in place of those they had; false for an unknown user or item.</summary>
        public static bool PutUsersSecurityIDValues(int pUserID, List<int> pSecurities)
        {
            List<int> lSecurities = (pSecurities ?? new List<int>()).Distinct().ToList();
            if (!SdlCache.Users.Any(U => U.UserID == pUserID) || lSecurities.Any(S => !SdlCache.AppSecurities.Any(A => A.mAppSecuretyID == S)))
            {
                return false;
            }
            PosDb.Execute("DELETE FROM SxUserAppSecurity WHERE UserID = " + pUserID);
            lSecurities.ForEach(S => PosDb.Execute("INSERT INTO SxUserAppSecurity (UserID, AppSecuretyID) VALUES (" + pUserID + ", " + S + ")"));
            return true;
        }
    }
}
