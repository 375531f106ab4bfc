using System.Collections.Generic;
using System.Linq;
using SdlUtils.Structs;

namespace SdlUtils
{
    /// <summary>The reports a user keeps as favourites (SdUserReportFavorites), in their order.</summary>
    public class SdlReportFavorites
    {
        public int UserID;
        public List<ReportStruct> ReportFavorites = new List<ReportStruct>();

        /// <summary>The user's favourite reports as stored.</summary>
        public SdlReportFavorites(int pUserID)
        {
            UserID = pUserID;
            ReportFavorites = PosDb.Rows("SELECT ReportID, Name, Header FROM SdUserReportFavorites WITH (NOLOCK) WHERE UserID = " + pUserID + " ORDER BY DisplayOrder",
                                         (D, R) => new ReportStruct() { ReportID = D.SQLGetId(R, 0), Name = D.SQLGetString(R, 1), Header = D.SQLGetString(R, 2) });
        }

        /// <summary>Stores ReportFavorites as the user's favourites in place of those they had (a report once); false for an unknown user.</summary>
        public bool SaveAll(int pUserID)
        {
            if (!SdlCache.Users.Any(U => U.UserID == pUserID))
            {
                return false;
            }
            PosDb.Execute("DELETE FROM SdUserReportFavorites WHERE UserID = " + pUserID);
            int lOrder = 0;
            foreach (ReportStruct lReport in (ReportFavorites ?? new List<ReportStruct>()).GroupBy(R => R.ReportID).Select(G => G.First()))
            {
                PosDb.Execute("INSERT INTO SdUserReportFavorites (UserID, ReportID, Name, Header, DisplayOrder) VALUES (" + pUserID + ", " + lReport.ReportID + ", " +
                              SBase.Utils.SQLString(lReport.Name ?? "", false) + ", " + SBase.Utils.SQLString(lReport.Header ?? "", false) + ", " + lOrder++ + ")");
            }
            return true;
        }
    }
}
