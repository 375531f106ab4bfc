using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using SBase;
using SdlUtils.Enums;
using SdlUtils.Structs;

namespace SdlUtils
{
    public partial class SdlActivityLog
    {
        /// <summary>
        /// The activities logged (SdActivityLog, or the archived log table pTableName), newest first: within the dates
        /// where pSearchDates, for a reservation or other linked item (pLinkID, -1 for all), a category (-1 for all) and
        /// a user (0 or less for all).
        /// </summary>
        public static List<ActivityDetails> GetActivities(DateTime pStartDate, DateTime pEndDate, int pLinkID, string pTableName, bool pSearchDates, int pCategory, int pUserID)
        {
            try
            {
                // A null or empty table name falls back to the live log table.
                string lTable = String.IsNullOrEmpty(pTableName) ? "SdActivityLog" : pTableName;
                // The "1 = 1" lets each optional filter below be appended as " AND ..." without
                // checking whether it is the first condition.
                string lSQL = "SELECT UserID, DateCreated, LinkID, Activity, CategoryID FROM " + lTable + " WITH (NOLOCK) WHERE 1 = 1";
                using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
                {
                    if (pSearchDates)
                    {
                        lSQL += " AND DateCreated >= @StartDate AND DateCreated <= @EndDate";
                    }
                    // The link and user filters apply only to values above zero, so 0 and
                    // negatives return all. The category filter applies from 0 upward, so category
                    // 0 is a real filter and only negatives return all.
                    lSQL += (pLinkID > 0 ? " AND LinkID = " + pLinkID : "") + (pCategory >= 0 ? " AND CategoryID = " + pCategory : "")
                        + (pUserID > 0 ? " AND UserID = " + pUserID : "") + " ORDER BY DateCreated DESC";
                    lDb.CreateCommand(lSQL, null);
                    // The parameters must be added exactly when the date placeholders were put
                    // into the SQL above.
                    if (pSearchDates)
                    {
                        // The start is cut to midnight, e.g. 5 March 14:30 becomes 5 March 00:00,
                        // and the end is widened to the end of its day, so both boundary days are
                        // included whole.
                        lDb.AddParameter("@StartDate", DbType.DateTime, pStartDate.Date, ParameterDirection.Input);
                        lDb.AddParameter("@EndDate", DbType.DateTime, pEndDate.ToEndOfDay(), ParameterDirection.Input);
                    }
                    DataTable lRows = new DataTable();
                    lDb.CreateAdapter().Fill(lRows);
                    return lRows.Rows.Cast<DataRow>().Select(R => new ActivityDetails()
                    {
                        UserName = SdlCache.UserDisplayName(SdlData.GetInt(R, "UserID")),
                        ActionDate = SdlData.GetDate(R, "DateCreated"),
                        Tag = SdlData.GetInt(R, "LinkID"),
                        Description = SdlData.GetString(R, "Activity"),
                        Category = SdlData.GetInt(R, "CategoryID")
                    }).ToList();
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                // The error is logged here, then rethrown wrapped, with the original as
                // InnerException.
                throw new Exception("Could not load the activity log", ex);
            }
        }

        /// <summary>A category of the activity log (ActivityCategory) as the log screen offers it.</summary>
        public class Categories
        {
            public int CategoryID;
            public string Name = "";
        }

        /// <summary>The categories that the log screen of an application offers: the point of sale its own (sales, stock, day-end, admin), the others all.</summary>
        public static List<Categories> LoadCategories(ShAppTypes pCurrentApp)
        {
            ActivityCategory[] lPOS = { ActivityCategory.Admin, ActivityCategory.POS, ActivityCategory.Transactions, ActivityCategory.System, ActivityCategory.Stock,
                                        ActivityCategory.Product, ActivityCategory.StockTakes, ActivityCategory.DAYEND };
            // Enum.GetValues lists one entry per member, so members sharing a value would repeat
            // without Distinct.
            return Enum.GetValues(typeof(ActivityCategory)).Cast<ActivityCategory>().Distinct().Where(C => pCurrentApp != ShAppTypes.POS || lPOS.Contains(C))
                       .Select(C => new Categories() { CategoryID = (int)C, Name = C.ToString() }).ToList();
        }
    }

    public partial class SdlCache
    {
        /// <summary>The security items that users may be allowed (SdlAppSecurities), by ID.</summary>
        public static List<AppSecurityInfo> AppSecurities
        {
            get
            {
                return getItem("AppSecurities", () => SdlData.GetTable("SELECT AppSecurityID, Name, Description FROM SdlAppSecurities WITH (NOLOCK) ORDER BY AppSecurityID").Rows.Cast<DataRow>()
                    .Select(R => new AppSecurityInfo() { mAppSecuretyID = SdlData.GetInt(R, "AppSecurityID"), mName = SdlData.GetString(R, "Name"), mDescription = SdlData.GetString(R, "Description") }).ToList());
            }
        }
    }
}

namespace SdlUtils.Structs
{
    /// <summary>One entry of the activity log as the reports show it.</summary>
    public class ActivityDetails
    {
        public string UserName;
        public DateTime ActionDate;
        public int Tag;
        public string Description;
        public int Category;
    }

    /// <summary>A security item that a user may be allowed.</summary>
    public struct AppSecurityInfo
    {
        public int mAppSecuretyID;
        public string mName;
        public string mDescription;
    }
}
