// Stand-in for the SMS gateway behind Base.SdlSMSService: an HTTP listener on loopback at the address it is given (the
// program's appSetting SMSGatewayAddress). POST <address>Send {Sender, Number, Message} keeps the message and answers its
// ID ({"MessageID": "n"}); a message without a number is refused. GET <address>Messages answers the messages kept.
// Run alone: mono SmsGatewayStandIn.exe <address>
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using Newtonsoft.Json.Linq;
using StandIns;

namespace SmsGatewayStandIn
{
    public class SmsGateway : JsonListener
    {
        public readonly List<JObject> Messages = new List<JObject>();

        public SmsGateway(string pAddress) : base(pAddress)
        {
        }

        static void Main(string[] args)
        {
            using (new SmsGateway(args[0]))
            {
                Console.WriteLine("SMS gateway stand-in on " + args[0]);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        protected override JToken answer(HttpListenerRequest pRequest, JObject pMessage, ref int pStatus)
        {
            if (pMessage == null)
            {
                return new JArray(Messages);
            }
            if (String.IsNullOrEmpty((string)pMessage["Number"]))
            {
                pStatus = 400;
                return new JObject() { { "Message", "No number" } };
            }
            pMessage["MessageID"] = (Messages.Count + 1).ToString();
            Messages.Add(pMessage);
            return new JObject() { { "MessageID", pMessage["MessageID"] } };
        }
    }
}
