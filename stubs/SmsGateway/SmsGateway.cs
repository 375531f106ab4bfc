// Stand-in for the SMS gateway behind Base.SdlSMSService: an HTTP listener on loopback at the address it is given (the
// program's appSetting SMSGatewayAddress). POST <address>Send {Sender, Number, Message} keeps the message and answers its
// ID ({"MessageID": "n"}); a message without a number is refused. GET <address>Messages answers the messages kept.
// Run alone: mono SmsGatewayStandIn.exe <address>
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SmsGatewayStandIn
{
    public class SmsGateway : IDisposable
    {
        public readonly List<JObject> Messages = new List<JObject>();
        readonly HttpListener mListener = new HttpListener();

        public SmsGateway(string pAddress)
        {
            mListener.Prefixes.Add(pAddress.TrimEnd('/') + "/");
            mListener.Start();
            new Thread(serve) { IsBackground = true }.Start();
        }

        static void Main(string[] args)
        {
            using (new SmsGateway(args[0]))
            {
                Console.WriteLine("SMS gateway stand-in on " + args[0]);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        void serve()
        {
            while (mListener.IsListening)
            {
                HttpListenerContext lContext;
                try
                {
                    lContext = mListener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                int lStatus = 200;
                string lAnswer;
                lock (Messages)
                {
                    if (lContext.Request.HttpMethod == "GET")
                    {
                        lAnswer = new JArray(Messages).ToString(Formatting.None);
                    }
                    else
                    {
                        JObject lMessage = JObject.Parse(new StreamReader(lContext.Request.InputStream, Encoding.UTF8).ReadToEnd());
                        if (String.IsNullOrEmpty((string)lMessage["Number"]))
                        {
                            lStatus = 400;
                            lAnswer = new JObject() { { "Message", "No number" } }.ToString(Formatting.None);
                        }
                        else
                        {
                            lMessage["MessageID"] = (Messages.Count + 1).ToString();
                            Messages.Add(lMessage);
                            lAnswer = new JObject() { { "MessageID", lMessage["MessageID"] } }.ToString(Formatting.None);
                        }
                    }
                }
                byte[] lBytes = Encoding.UTF8.GetBytes(lAnswer);
                lContext.Response.StatusCode = lStatus;
                lContext.Response.ContentType = "application/json";
                lContext.Response.OutputStream.Write(lBytes, 0, lBytes.Length);
                lContext.Response.Close();
            }
        }

        public void Dispose()
        {
            mListener.Stop();
        }
    }
}
