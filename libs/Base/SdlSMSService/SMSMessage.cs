using System.Collections.Generic;

namespace Base.SdlSMSService
{
    /// <summary>A text message of the SMS service: who it is from, its text and the numbers it goes to; MessageID is the gateway's ID once sent.</summary>
    public class SMSMessage
    {
        public string Sender = "";
        public string Message = "";
        public List<string> Numbers = new List<string>();
        public string MessageID = "";
    }
}
