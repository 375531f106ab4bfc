using System.Collections.Generic;
using System.Linq;

namespace SdlUtils
{
    /// <summary>The profile of contacts: the instances (a golfer, a vegetarian) each contact has (SxContactProfileInstance).</summary>
    public partial class SdlProfiles
    {
        /// <summary>Gives the contact the new instances in place of the old: an old one not among the new goes, a new one not held is added.</summary>
        public static bool SaveInstanceValues(int pContactID, List<int> pOldInstances, List<int> pNewInstances)
        {
            List<int> lNew = pNewInstances ?? new List<int>();
            foreach (int lInstance in (pOldInstances ?? new List<int>()).Except(lNew))
            {
                PosDb.Execute("DELETE FROM SxContactProfileInstance WHERE ContactID=" + pContactID + " AND ProfileInstanceID=" + lInstance);
            }
            foreach (int lInstance in lNew.Distinct())
            {
                PosDb.Execute("IF NOT EXISTS (SELECT * FROM SxContactProfileInstance WHERE ContactID=" + pContactID + " AND ProfileInstanceID=" + lInstance + ") " +
                              "INSERT INTO SxContactProfileInstance (ContactID, ProfileInstanceID) VALUES (" + pContactID + ", " + lInstance + ")");
            }
            return true;
        }
    }
}
