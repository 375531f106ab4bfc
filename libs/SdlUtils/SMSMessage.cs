using System;
using System.Collections.Generic;
using System.Linq;

namespace SdlUtils
{
    /// <summary>Makes the text messages that the program sends to guests.</summary>
    public partial class SMSMessage
    {
        /// <summary>
        /// A message from the venue with the text pBody for the contact of pContactID (its [FirstName] and [LastName] filled in)
        /// and the contacts of pContacts: their cell numbers are the numbers it goes to.
        /// </summary>
        public static Base.SdlSMSService.SMSMessage GetSMSMessage(int pActiveUserID, string pBody, int pContactID, List<SdlContact> pContacts)
        {
            string lVenue = SdlCache.ActiveVenue.Name ?? "";
            Base.SdlSMSService.SMSMessage lMessage = new Base.SdlSMSService.SMSMessage() { Sender = lVenue.Length > 11 ? lVenue.Substring(0, 11) : lVenue, Message = pBody ?? "" };
            List<SdlContact> lContacts = (pContacts ?? new List<SdlContact>()).ToList();
            if (pContactID > 0)
            {
                SdlContact lContact = new SdlContact(pContactID);
                lMessage.Message = lMessage.Message.Replace("[FirstName]", lContact.Firstname).Replace("[LastName]", lContact.Lastname);
                lContacts.Insert(0, lContact);
            }
            foreach (SdlContact lContact in lContacts)
            {
                string lNumber = String.IsNullOrEmpty(lContact.TelNumberCell) && lContact.ContactID > 0 ? new SdlContact(lContact.ContactID).TelNumberCell : lContact.TelNumberCell;
                if (!String.IsNullOrEmpty(lNumber) && !lMessage.Numbers.Contains(lNumber))
                {
                    lMessage.Numbers.Add(lNumber);
                }
            }
            return lMessage;
        }
    }
}
