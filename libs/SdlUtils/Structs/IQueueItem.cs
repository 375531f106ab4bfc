using System;
using SdlUtils.Enums;

namespace SdlUtils.Structs
{
    /// <summary>A slip waiting in the print queue (SlipQueue): what it is, when it was queued, and why it last failed to print.</summary>
    public interface IQueueItem
    {
        int QueueID { get; set; }
        SlipTypes SlipType { get; set; }
        DateTime DateQueued { get; set; }
        int POSTerminalID { get; set; }
        bool PrintRaw { get; set; }
        string FailureReason { get; set; }
        bool Save();
        bool Load(int pQueueID);
    }
}
