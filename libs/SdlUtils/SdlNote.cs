using System;
using SdlUtils.Enums;

namespace SdlUtils
{
    /// <summary>Notes kept on reservations, groups, contacts and accounts (SdNotes), with reminders for users.</summary>
    public class SdlNote
    {
        public int NoteID = -1;
        public NoteEntity NoteEntity;
        public int EntityID = -1;
        public int UserID = -1;
        public string Note = "";
        public bool IsComplete;
        public DateTime ReminderDate;
        public bool IsDailyReminder;
        public DateTime DateCreated;

        public SdlNote()
        {
        }

        /// <summary>The note of the ID as stored (NoteID -1 where there is none).</summary>
        public SdlNote(int pNoteID)
        {
            System.Data.DataTable lTable = SdlData.GetTable("SELECT * FROM SdNotes WITH (NOLOCK) WHERE NoteID = " + pNoteID);
            if (lTable.Rows.Count == 0)
            {
                return;
            }
            System.Data.DataRow lRow = lTable.Rows[0];
            NoteID = pNoteID;
            NoteEntity = (NoteEntity)SdlData.GetInt(lRow, "NoteEntity");
            EntityID = SdlData.GetInt(lRow, "EntityID");
            UserID = SdlData.Column(lRow, "UserID") == DBNull.Value ? -1 : SdlData.GetInt(lRow, "UserID");
            Note = SdlData.GetString(lRow, "Note");
            IsComplete = SdlData.GetBool(lRow, "IsComplete");
            ReminderDate = SdlData.GetDate(lRow, "ReminderDate");
            IsDailyReminder = SdlData.GetBool(lRow, "IsDailyReminder");
            DateCreated = SdlData.GetDate(lRow, "DateCreated");
        }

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

        /// <summary>
        /// Stores the note (a new one gets its ID, and is the active user's where it names no user); false for a note
        /// without text or item, or one that is not stored.
        /// </summary>
        public bool Save(int pActiveUserID)
        {
            if (String.IsNullOrEmpty((Note ?? "").Trim()) || EntityID <= 0)
            {
                return false;
            }
            UserID = UserID > 0 ? UserID : pActiveUserID;
            string lReminder = ReminderDate > DateTime.MinValue ? "'" + ReminderDate.ToString("yyyy-MM-dd HH:mm:ss") + "'" : "NULL";
            string lValues = "NoteEntity = " + (int)NoteEntity + ", EntityID = " + EntityID + ", UserID = " + UserID + ", Note = " + SBase.Utils.SQLString(Note, false) +
                             ", IsComplete = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(IsComplete) + ", ReminderDate = " + lReminder + ", IsDailyReminder = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(IsDailyReminder);
            if (NoteID > 0)
            {
                return PosDb.Execute("UPDATE SdNotes SET " + lValues + " WHERE NoteID = " + NoteID) > 0;
            }
            NoteID = PosDb.InsertIdentity("INSERT INTO SdNotes (NoteEntity, EntityID, UserID, Note, IsComplete, ReminderDate, IsDailyReminder, DateCreated) VALUES (" + (int)NoteEntity + ", " + EntityID + ", " +
                                          UserID + ", " + SBase.Utils.SQLString(Note, false) + ", " + DatabaseHandlers.DatabaseHandler.SQLBoolean(IsComplete) + ", " + lReminder + ", " +
                                          DatabaseHandlers.DatabaseHandler.SQLBoolean(IsDailyReminder) + ", GETDATE())", D => { });
            return NoteID > 0;
        }
    }
}
