using System;
using SdlUtils.Enums;

namespace SdlUtils
{
    /// <summary>Notes kept on reservations, groups, contacts and accounts (SdNotes), with reminders for users.</summary>
    public class SdlNote
    {
        /// <summary>
        /// The open (not completed) notes on the item. With pReminded only the user's reminders that are due by pDate (now where
        /// it is null), and with pDailyReminder also the user's daily reminders.
        /// </summary>
        public static int CountNotes(int pUserID, bool pReminded, bool pDailyReminder, NoteEntity pNoteEntityEnum, int pNoteEntityID, DateTime? pDate)
        {
            string lWhere = "WHERE IsComplete = 0 AND NoteEntity = " + (int)pNoteEntityEnum + " AND EntityID = " + pNoteEntityID;
            if (pReminded)
            {
                lWhere += " AND UserID = " + pUserID + " AND (ReminderDate <= '" + (pDate ?? DateTime.Now).ToString("yyyy-MM-dd HH:mm:ss") + "'" + (pDailyReminder ? " OR IsDailyReminder = 1" : "") + ")";
            }
            return SBase.Utils.CountRows("SdNotes", lWhere);
        }
    }
}
