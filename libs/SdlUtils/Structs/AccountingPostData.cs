using System;

namespace SdlUtils.Structs
{
    /// <summary>A close-and-post to make: the transactions effective up to CloseDate and captured up to DateExported, by the user.</summary>
    public struct AccountingPostData
    {
        public DateTime CloseDate;
        public DateTime DateExported;
        public int ActiveUserID;
    }
}
