using System.Collections.Generic;
using System.Linq;
using SdlUtils.Enums;

namespace SdlUtils
{
    /// <summary>
    /// An entry of the automated correspondence (SdAutomateWebCorrespondence): a document that goes out by e-mail or SMS when a
    /// reservation is made, reaches a status or gets a payment, to its guest and to further addresses; only for reservations at
    /// one of its rates (SxAutomateWebCorrRates; all where it names none) and not for the companies it excludes (SxAutomateWebCorrAccounts).
    /// </summary>
    public partial class AutomateWebCorrespondence
    {
        /// <summary>What makes the document go out.</summary>
        public enum TriggerTypes
        {
            NewReservation = 1,
            StatusChanged = 2,
            PaymentReceived = 3
        }

        public int EntryID = -1;
        public string Description = "";
        public AutomatedCorrespondenceType AutomatedType = AutomatedCorrespondenceType.Email;
        public TriggerTypes Trigger = TriggerTypes.NewReservation;
        /// <summary>The status a reservation reaches that sends the document (StatusChanged; -1 for any).</summary>
        public int ReservationStatusID = -1;
        public int HTMLDocID = -1;
        public bool SendToGuest = true;
        /// <summary>Further e-mail addresses (or cell numbers for SMS), separated by commas.</summary>
        public string SendTo = "";
        public bool IsActive = true;
        public List<int> RateNameIDs = new List<int>();
        public List<int> ExcludedAccountIDs = new List<int>();

        /// <summary>The entries that go out the one way, by description.</summary>
        public static List<AutomateWebCorrespondence> LoadAll(AutomatedCorrespondenceType pAutomatedType)
        {
            return load("WHERE AutomatedType = " + (int)pAutomatedType + " ORDER BY Description, EntryID");
        }

        /// <summary>Deletes an entry with its rates and excluded companies; false for an unknown entry.</summary>
        public static bool DeleteAutomateCorrespondenceEntry(int pEntryID)
        {
            PosDb.Execute("DELETE FROM SxAutomateWebCorrRates WHERE EntryID = " + pEntryID);
            PosDb.Execute("DELETE FROM SxAutomateWebCorrAccounts WHERE EntryID = " + pEntryID);
            return PosDb.Execute("DELETE FROM SdAutomateWebCorrespondence WHERE EntryID = " + pEntryID) > 0;
        }

        /// <summary>The names of the companies the entry leaves out, by name.</summary>
        public static List<string> GetEntryExcludedCompanies(int pEntryID)
        {
            return PosDb.Rows("SELECT AccountID FROM SxAutomateWebCorrAccounts WITH (NOLOCK) WHERE EntryID = " + pEntryID, (D, R) => SdlAccount.GetName(D.SQLGetId(R, 0))).OrderBy(N => N).ToList();
        }

        /// <summary>The names of the rates the entry is for (none: all rates), by name.</summary>
        public static List<string> GetEntryAppliedRates(int pEntryID)
        {
            return PosDb.Rows("SELECT N.Name FROM SxAutomateWebCorrRates X WITH (NOLOCK) INNER JOIN SdlRateNames N WITH (NOLOCK) ON N.RateNameID = X.RateNameID WHERE X.EntryID = " + pEntryID + " ORDER BY N.Name",
                              (D, R) => D.SQLGetString(R, 0));
        }

        static List<AutomateWebCorrespondence> load(string pWhere)
        {
            List<AutomateWebCorrespondence> lEntries = PosDb.Rows("SELECT EntryID, Description, AutomatedType, TriggerType, ReservationStatusID, HTMLDocID, SendToGuest, SendTo, IsActive FROM SdAutomateWebCorrespondence WITH (NOLOCK) " + pWhere,
                (D, R) => new AutomateWebCorrespondence()
                {
                    EntryID = D.SQLGetId(R, 0), Description = D.SQLGetString(R, 1), AutomatedType = (AutomatedCorrespondenceType)D.SQLGetId(R, 2), Trigger = (TriggerTypes)D.SQLGetId(R, 3),
                    ReservationStatusID = D.SQLGetId(R, 4), HTMLDocID = D.SQLGetId(R, 5), SendToGuest = D.SQLGetBoolean(R, 6), SendTo = D.SQLGetString(R, 7), IsActive = D.SQLGetBoolean(R, 8)
                });
            foreach (AutomateWebCorrespondence lEntry in lEntries)
            {
                lEntry.RateNameIDs = PosDb.Rows("SELECT RateNameID FROM SxAutomateWebCorrRates WITH (NOLOCK) WHERE EntryID = " + lEntry.EntryID, (D, R) => D.SQLGetId(R, 0));
                lEntry.ExcludedAccountIDs = PosDb.Rows("SELECT AccountID FROM SxAutomateWebCorrAccounts WITH (NOLOCK) WHERE EntryID = " + lEntry.EntryID, (D, R) => D.SQLGetId(R, 0));
            }
            return lEntries;
        }
    }
}
