/*
 * Reads the stored online-ordering hours and builds one OperatingDay for each DayOfWeek value,
 * matching stored rows by their day number. A day without a stored row comes out closed, with
 * empty opening and closing times. A failure is logged and rethrown inside a new exception.
 */
using System;
using System.Data;
using System.Linq;
using SBase;
using SdlUtils.Structs;

namespace SdlUtils
{
    /// <summary>The venue's online-ordering setup: the hours in which orders are taken (SdlOnlineOrderingHours).</summary>
    public partial class OnlineOrderingSetup
    {
        /// <summary>The hours kept for each day of the week; a day without hours kept takes no orders.</summary>
        public static OnlineOrderingOperatingHours LoadExistingOperatingHours()
        {
            try
            {
                DataTable lTable = SdlData.GetTable("SELECT DayOfWeek, IsOpen, OpenTime, CloseTime FROM SdlOnlineOrderingHours WITH (NOLOCK)");
                OnlineOrderingOperatingHours lHours = new OnlineOrderingOperatingHours();
                // Enum.GetValues yields the seven days in value order, so the list runs from
                // Sunday (0) to Saturday (6).
                foreach (DayOfWeek lDay in Enum.GetValues(typeof(DayOfWeek)))
                {
                    // Where several rows share a day number, the first one read is used.
                    DataRow lRow = lTable.Rows.Cast<DataRow>().FirstOrDefault(R => SdlData.GetInt(R, "DayOfWeek") == (int)lDay);
                    lHours.Days.Add(new OnlineOrderingOperatingHours.OperatingDay()
                    {
                        DayOfWeek = (int)lDay,
                        Day = lDay.ToString(),
                        IsOpen = lRow != null && SdlData.GetBool(lRow, "IsOpen"),
                        OpenTime = lRow == null ? "" : SdlData.GetString(lRow, "OpenTime"),
                        CloseTime = lRow == null ? "" : SdlData.GetString(lRow, "CloseTime")
                    });
                }
                return lHours;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw new Exception("Could not load the online ordering hours", ex);
            }
        }
    }
}
