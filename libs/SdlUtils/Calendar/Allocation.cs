using System;

namespace SdlUtils
{
    /// <summary>A room (product) allotted to an account (an agent or company) from DateFrom to DateTo (SdAllocations).</summary>
    public class Allocation
    {
        public int AllocationID = -1;
        public int ProductID;
        public int AccountID;
        public DateTime DateFrom;
        public DateTime DateTo;
    }
}
