using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using DatabaseHandlers;
using SBase;
using SdlUtils.Enums;

namespace SdlUtils
{
    /// <summary>
    /// An entry of the automated correspondence (SdAutomateWebCorrespondence): a document that goes out by e-mail or SMS when a
    /// reservation is made, reaches a status or gets a payment, to its guest and to further addresses; only for reservations at
    /// one of its rates (SxAutomateWebCorrRates: the reservation's rate or its charges; all where it names none) and not for the companies it excludes (SxAutomateWebCorrAccounts).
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

        /// <summary>Saves the entry (a new one gets its ID) with its rates and excluded companies; false where it names no document.</summary>
        public static bool SaveAutomatedCorrespondenceEntry(AutomateWebCorrespondence pEntry)
        {
            if (pEntry.HTMLDocID <= 0)
            {
                return false;
            }
            pEntry.EntryID = PosDb.SaveRow("SdAutomateWebCorrespondence", "EntryID", pEntry.EntryID, true, new Dictionary<string, object>()
            {
                { "Description", pEntry.Description ?? "" }, { "AutomatedType", (int)pEntry.AutomatedType }, { "TriggerType", (int)pEntry.Trigger }, { "ReservationStatusID", pEntry.ReservationStatusID },
                { "HTMLDocID", pEntry.HTMLDocID }, { "SendToGuest", pEntry.SendToGuest }, { "SendTo", pEntry.SendTo ?? "" }, { "IsActive", pEntry.IsActive }
            });
            PosDb.Execute("DELETE FROM SxAutomateWebCorrRates WHERE EntryID = " + pEntry.EntryID);
            PosDb.Execute("DELETE FROM SxAutomateWebCorrAccounts WHERE EntryID = " + pEntry.EntryID);
            (pEntry.RateNameIDs ?? new List<int>()).Distinct().ToList().ForEach(R => PosDb.Execute("INSERT INTO SxAutomateWebCorrRates (EntryID, RateNameID) VALUES (" + pEntry.EntryID + ", " + R + ")"));
            (pEntry.ExcludedAccountIDs ?? new List<int>()).Distinct().ToList().ForEach(A => PosDb.Execute("INSERT INTO SxAutomateWebCorrAccounts (EntryID, AccountID) VALUES (" + pEntry.EntryID + ", " + A + ")"));
            return true;
        }

        /// <summary>
        /// Sends the documents of the active entries of the kind that the change sets off: a reservation made (pOldRes has no ID),
        /// one whose status changed, a payment (pTrans). A document already sent the same way about the reservation is sent again
        /// only where pResend. Each sending is written to the reservation's correspondence log.
        /// </summary>
        public static void DoAutomatedCorrespondence(AutomatedCorrespondenceType pAutomatedType, SdhReservation pOldRes, SdhReservation pNewRes, SdhTransaction pTrans, bool pResend)
        {
            if (pNewRes == null || pNewRes.ReservationID <= 0)
            {
                return;
            }
            int lResID = pNewRes.ReservationID;
            bool lNew = pOldRes == null || pOldRes.ReservationID <= 0;
            bool lStatus = !lNew && pOldRes.ReservationStatusID != pNewRes.ReservationStatusID;
            bool lPayment = pTrans != null && pTrans.PaymentTypeID > 0;
            SdhReservation lRes = new SdhReservation(lResID);
            List<int> lRates = PosDb.Rows("SELECT DISTINCT RateNameID FROM SdTransactions WITH (NOLOCK) WHERE RateNameID IS NOT NULL AND ReservationID = " + lResID, (D, R) => D.SQLGetId(R, 0));
            lRates.Add(lRes.RateNameID);
            List<int> lAccounts = PosDb.Rows("SELECT ISNULL(Other_AccountID, 0), ISNULL(Agent_AccountID, 0) FROM SdReservations WITH (NOLOCK) WHERE ReservationID = " + lResID,
                                             (D, R) => new[] { D.SQLGetId(R, 0), D.SQLGetId(R, 1) }).SelectMany(A => A).Where(A => A > 0).ToList();
            SdlContact lGuest = new SdlContact(lRes.ContactID);
            foreach (AutomateWebCorrespondence lEntry in load("WHERE IsActive = " + DatabaseHandler.SQLBoolean(true) + " AND AutomatedType = " + (int)pAutomatedType))
            {
                bool lFires = lEntry.Trigger == TriggerTypes.NewReservation ? lNew
                            : lEntry.Trigger == TriggerTypes.StatusChanged ? lStatus && (lEntry.ReservationStatusID <= 0 || lEntry.ReservationStatusID == pNewRes.ReservationStatusID)
                            : lPayment;
                SdhHTMLDoc lDoc = new SdhHTMLDoc(lEntry.HTMLDocID);
                bool lEmail = pAutomatedType == AutomatedCorrespondenceType.Email;
                CorrespondenceMethod lMethod = lEmail ? CorrespondenceMethod.Email : CorrespondenceMethod.SMS;
                if (!lFires || lDoc.HTMLDocID <= 0 || (lEntry.RateNameIDs.Count > 0 && !lEntry.RateNameIDs.Intersect(lRates).Any()) || lEntry.ExcludedAccountIDs.Intersect(lAccounts).Any() ||
                    (!pResend && Utils.CountRows("SdReservationCorrespondence", "WHERE ReservationID = " + lResID + " AND Method = " + (int)lMethod + " AND DocumentName = " + Utils.SQLString(lDoc.Name, false)) > 0))
                {
                    continue;
                }
                List<string> lTo = (lEntry.SendTo ?? "").Split(',').Select(T => T.Trim()).ToList();
                lTo.Insert(0, lEntry.SendToGuest ? (lEmail ? lGuest.EmailAddress : lGuest.TelNumberCell) : "");
                string lBody = SdhHTMLDoc.FillVariables(lDoc.HTMLText, lResID);
                foreach (string lAddress in lTo.Where(T => T.Length > 0).Distinct())
                {
                    if (lEmail)
                    {
                        Utils.SendMail(lAddress, WebUtility.HtmlDecode(SdhHTMLDoc.FillVariables(String.IsNullOrEmpty(lDoc.Subject) ? lDoc.Name : lDoc.Subject, lResID)), lBody, true);
                    }
                    else if (!GuestOnlineAccount.SendSMS(new Base.SdlSMSService.SMSMessage() { Sender = SdlCache.ActiveVenue.Name, Message = WebUtility.HtmlDecode(Regex.Replace(lBody, "<[^>]*>", "")).Trim() }, -1, "", lAddress))
                    {
                        continue;
                    }
                    ReservationsCorrespondenceLog.AddCorrospondenceLog(lResID, -1, lDoc.Name, lMethod, lBody, lAddress);
                }
            }
        }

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
