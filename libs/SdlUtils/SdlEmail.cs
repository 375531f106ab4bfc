using System;
using System.Configuration;
using System.IO;
using System.Net.Configuration;
using System.Net.Mail;

namespace SdlUtils
{
    /// <summary>
    /// Sends e-mail through System.Net.Mail as the program's mailSettings say (server, or a pickup directory, taken beside the
    /// program where the setting names it relatively), from the venue's manager address or else the settings' sender.
    /// </summary>
    public static class SdlEmail
    {
        public static void Send(string pTo, string pSubject, string pHtmlBody)
        {
            SmtpSection lSettings = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
            string lFrom = new SdlVenueInfo(SdlCache.ActiveVenue.VenueID).EmailManager;
            using (MailMessage lMessage = new MailMessage(String.IsNullOrEmpty(lFrom) ? lSettings.From : lFrom, pTo, pSubject ?? "", pHtmlBody ?? "") { IsBodyHtml = true })
            using (SmtpClient lClient = new SmtpClient())
            {
                // Mono's client leaves the settings' delivery method aside: it is set here
                if (lSettings.DeliveryMethod == SmtpDeliveryMethod.SpecifiedPickupDirectory)
                {
                    lClient.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
                    lClient.PickupDirectoryLocation = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, lSettings.SpecifiedPickupDirectory.PickupDirectoryLocation ?? "mail");
                    Directory.CreateDirectory(lClient.PickupDirectoryLocation);
                }
                lClient.Send(lMessage);
            }
        }
    }
}
