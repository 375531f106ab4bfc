using System;

namespace SdlUtils.Structs
{
    /// <summary>The account a room is allotted to on a day (its allocation; AllocationID and AccountID -1 where it is allotted to none).</summary>
    public struct AllocationAccountStruct
    {
        public int AllocationID;
        public int AccountID;
        public string AccountName;
        public DateTime DateFrom;
        public DateTime DateTo;
    }
}
