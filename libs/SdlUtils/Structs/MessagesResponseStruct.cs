using System.Collections.Generic;

namespace SdlUtils.Structs
{
    /// <summary>Whether a job went through, and what it has to tell the user (one message a line).</summary>
    public struct MessagesResponseStruct
    {
        public bool Result;
        public List<string> Messages;
    }
}
