using System;

namespace SdlUtils.Structs
{
    /// <summary>A contact whose birthday falls in a period: the day of it in the period and the age the contact turns.</summary>
    public class BirthdaysStruct
    {
        public int ContactID;
        public string Name = "";
        public string EmailAddress = "";
        public string TelNumberCell = "";
        public DateTime Birthdate;
        public DateTime Birthday;
        public int Age;
    }
}
