using System;
using System.Collections.Generic;
using System.Linq;

namespace SdlUtils
{
    /// <summary>The documents sent to guests by the days from their arrival (SdAutomateEntries).</summary>
    public partial class AutomateCorrespondence
    {
        /// <summary>The entries by the days from arrival.</summary>
        public static List<AutomateEntry> LoadAutomateEntries()
        {
            return PosDb.Rows("SELECT EntryID, Description, HTMLDocID, DaysFromArrival, IsActive FROM SdAutomateEntries WITH (NOLOCK) ORDER BY DaysFromArrival, EntryID", (D, R) => new AutomateEntry()
            {
                EntryID = D.SQLGetId(R, 0), Description = D.SQLGetString(R, 1), HTMLDocID = D.SQLGetId(R, 2), DaysFromArrival = R.GetInt32(3), IsActive = D.SQLGetBoolean(R, 4)
            });
        }

        /// <summary>Puts the entries in place of those there were (each new one gets its ID); false where an entry names no document.</summary>
        public static bool SaveAutomateEntries(List<AutomateEntry> pAutomateEntries)
        {
            List<AutomateEntry> lEntries = pAutomateEntries ?? new List<AutomateEntry>();
            if (lEntries.Any(E => E.HTMLDocID <= 0))
            {
                return false;
            }
            PosDb.Execute("DELETE FROM SdAutomateEntries" + (lEntries.Any(E => E.EntryID > 0) ? " WHERE EntryID NOT IN (" + String.Join(",", lEntries.Where(E => E.EntryID > 0).Select(E => E.EntryID.ToString()).ToArray()) + ")" : ""));
            foreach (AutomateEntry lEntry in lEntries)
            {
                lEntry.EntryID = PosDb.SaveRow("SdAutomateEntries", "EntryID", lEntry.EntryID, true, new Dictionary<string, object>()
                {
                    { "Description", lEntry.Description ?? "" }, { "HTMLDocID", lEntry.HTMLDocID }, { "DaysFromArrival", lEntry.DaysFromArrival }, { "IsActive", lEntry.IsActive }
                });
            }
            return true;
        }
    }
}
