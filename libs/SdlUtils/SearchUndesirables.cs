using System;

namespace SdlUtils
{
    /// <summary>The undesirable guests (bilkers) of the register that venues share.</summary>
    public partial class SearchUndesirables
    {
        /// <summary>A guest on the register, with why and by which venue they were reported; RegisterID is the register's ID of the entry.</summary>
        public class DisplayUndesirableMoreInfo
        {
            public int RegisterID = -1;
            public int ContactID = -1;
            public string Firstname = "";
            public string Lastname = "";
            public string IDNo = "";
            public string PassportNo = "";
            public string TelNumberCell = "";
            public string EmailAddress = "";
            public string Reason = "";
            public string VenueName = "";
            public DateTime DateReported;
        }
    }
}
