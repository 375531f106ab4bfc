using System.Collections.Generic;
using System.Data;
using System.Linq;
using SBase;
using SdlUtils.Structs;

namespace SdlUtils
{
    /// <summary>The POS terminals' setup checks (SdPosTerminals) and the revenue centres a terminal is given.</summary>
    public class SdhPosTerminals
    {
        /// <summary>The revenue centres (SdlPOSRevenueCentres) by name.</summary>
        public static List<POSItem> LoadPOSRevenues()
        {
            return SdlData.GetTable("SELECT POSRevenueID, Name, IsActive FROM SdlPOSRevenueCentres WITH (NOLOCK) ORDER BY Name").Rows.Cast<DataRow>()
                          .Select(R => new POSItem() { ID = SdlData.GetInt(R, "POSRevenueID"), Name = SdlData.GetString(R, "Name"), IsActive = SdlData.GetBool(R, "IsActive") }).ToList();
        }

        /// <summary>The terminals set up other than pTerminalID.</summary>
        public static int CountTerminalsInDB(int pTerminalID)
        {
            return Utils.CountRows("SdPosTerminals", "WHERE PosTerminalID <> " + pTerminalID);
        }

        /// <summary>
        /// Whether the name and number of a terminal are its own: Result false (with the reason, and ID the number of terminals
        /// found) where another terminal than pPosTerminalID has the name or the number.
        /// </summary>
        public static ResponseStruct CountTerminalsInfoInDB(int pPosTerminalID, string pTerminalName, string pTerminalNo)
        {
            int lNames = Utils.CountRows("SdPosTerminals", "WHERE PosTerminalID <> " + pPosTerminalID + " AND TerminalName = " + Utils.SQLString((pTerminalName ?? "").Trim(), false));
            int lNumbers = Utils.CountRows("SdPosTerminals", "WHERE PosTerminalID <> " + pPosTerminalID + " AND TerminalNo = " + Utils.SQLString((pTerminalNo ?? "").Trim(), false));
            return new ResponseStruct()
            {
                Result = lNames + lNumbers == 0, ID = lNames + lNumbers, CaptionText = "Terminals",
                MessageText = lNames > 0 ? "Another terminal is named " + pTerminalName + "." : lNumbers > 0 ? "Another terminal has the number " + pTerminalNo + "." : ""
            };
        }
    }
}
