using System.Data;
using System.Linq;

namespace SdlUtils
{
    /// <summary>The reservation calendar (tape chart), and each user's settings of it (SdUserCalendarProperties).</summary>
    public partial class CalendarClass
    {
        /// <summary>How a user has the calendar: the days it shows, a day's width, and whether room types and held-aside stays show.</summary>
        public class CalendarProperties
        {
            public int UserID;
            public int DaysShown = 14;
            public int CellWidth = 40;
            public bool ShowRoomTypes = true;
            public bool ShowTempStorage = true;
        }

        /// <summary>A user's calendar settings; the defaults where the user has kept none.</summary>
        public static CalendarProperties GetUsersCalendarProperties(int pUserID)
        {
            DataRow lRow = SdlData.GetTable("SELECT * FROM SdUserCalendarProperties WITH (NOLOCK) WHERE UserID = " + pUserID).Rows.Cast<DataRow>().FirstOrDefault();
            if (lRow == null)
            {
                return new CalendarProperties() { UserID = pUserID };
            }
            return new CalendarProperties()
            {
                UserID = pUserID,
                DaysShown = SdlData.GetInt(lRow, "DaysShown"),
                CellWidth = SdlData.GetInt(lRow, "CellWidth"),
                ShowRoomTypes = SdlData.GetBool(lRow, "ShowRoomTypes"),
                ShowTempStorage = SdlData.GetBool(lRow, "ShowTempStorage")
            };
        }
    }
}
