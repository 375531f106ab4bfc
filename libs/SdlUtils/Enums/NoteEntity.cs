namespace SdlUtils.Enums
{
    /// <summary>What a note is kept on (SdNotes.NoteEntity); SdNotes.EntityID is the ID of that item.</summary>
    public enum NoteEntity
    {
        Reservation = 1,
        GroupReservation = 2,
        Contact = 3,
        Account = 4
    }
}
