using System;
using System.Collections.Generic;
using System.Linq;
using SBase;
using SdlUtils.Enums;

namespace SdlUtils
{
    /// <summary>Messages to guests: text messages through the SMS service.</summary>
    public partial class GuestOnlineAccount
    {
        /// <summary>
        /// Sends the message to pNumber (to each of its Numbers where pNumber is empty), each sending written to the activity
        /// log; false where there was no number or the gateway did not take a message.
        /// </summary>
        public static bool SendSMS(Base.SdlSMSService.SMSMessage pMessage, int pActiveUserID, string pName, string pNumber)
        {
            List<string> lNumbers = String.IsNullOrEmpty(pNumber) ? (pMessage.Numbers ?? new List<string>()).Where(N => !String.IsNullOrEmpty(N)).ToList() : new List<string>() { pNumber };
            bool lSent = lNumbers.Count > 0;
            foreach (string lNumber in lNumbers)
            {
                try
                {
                    pMessage.MessageID = new Base.SdlSMSService.SdlSMSServiceClient().SendSMS(pMessage, lNumber);
                    SdlActivityLog.AddActivity("SMS " + pMessage.MessageID + " sent to " + ((pName ?? "") + " " + lNumber).Trim(), ActivityCategory.Contact, -1, pActiveUserID);
                }
                catch (System.Net.WebException ex)
                {
                    Utils.WriteLog(ex, Utils.LogType.Error);
                    lSent = false;
                }
            }
            return lSent;
        }
    }
}
