using System;

namespace SdlUtils.Structs
{
    /// <summary>A contact whose anniversary falls in a period: the day of it in the period and the years it marks.</summary>
    public class AnniversariesStruct
    {
        public int ContactID;
        public string Name = "";
        public string EmailAddress = "";
        public string TelNumberCell = "";
        public DateTime AnniversaryDate;
        public DateTime Anniversary;
        public int Years;
    }
}
