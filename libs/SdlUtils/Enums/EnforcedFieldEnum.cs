namespace SdlUtils.Enums
{
    /// <summary>The guest details a venue may insist on before a reservation is saved (SdVenue.Enforce… settings).</summary>
    public enum EnforcedFieldEnum
    {
        None = 0,
        BusinessSource = 1,
        TelNo = 2,
        MobileNo = 3,
        Address = 4,
        Nationality = 5,
        IDPassport = 6
    }
}
