using System;
using System.Configuration;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Base.SdlSMSService
{
    /// <summary>The client of the SMS gateway, reached at the appSetting SMSGatewayAddress: it sends one message to one number.</summary>
    public class SdlSMSServiceClient
    {
        readonly string mAddress = ConfigurationManager.AppSettings["SMSGatewayAddress"] ?? "";

        /// <summary>Sends the message to the number; the gateway's ID of the message.</summary>
        public string SendSMS(SMSMessage pMessage, string pNumber)
        {
            using (WebClient lClient = new WebClient() { Encoding = Encoding.UTF8 })
            {
                lClient.Headers[HttpRequestHeader.ContentType] = "application/json";
                string lAnswer = lClient.UploadString(new Uri(new Uri(mAddress.TrimEnd('/') + "/"), "Send"),
                    new JObject() { { "Sender", pMessage.Sender }, { "Number", pNumber }, { "Message", pMessage.Message } }.ToString(Formatting.None));
                return (string)JObject.Parse(lAnswer)["MessageID"] ?? "";
            }
        }
    }
}
