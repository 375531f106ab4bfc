/*
 * Supplies the POS with a flat copy of the cached active venue's settings. GetPOSVenue copies the
 * cached SdlVenueInfo through mapToClass, or returns a default instance when nothing is cached.
 * Any exception is wrapped with a POS-specific message.
 */
using System;

namespace StandalonePOS
{
    public class ActiveVenue
    {
        public int VenueID { get; set; }
        public bool PromptReason { get; set; }
        public bool AllocateSupervisorPaymentsToWaiter { get; set; }
        public string CurrencySymbol { get; set; }
        public int DefaultScaleProductID { get; set; }
        public int DefaultRateNameID { get; set; }
        public string Child1Text { get; set; }
        public string Child2Text { get; set; }
        public string Child3Text { get; set; }
        public bool AutoInvPostedDebtorsFromPOS { get; set; }
        public int ScaleEANCode { get; set; }

        /// <summary>
        /// Never returns null. When SdlCache.ActiveVenue is null, the caller gets an instance with
        /// all fields at their defaults, so VenueID is 0 and the strings are null.
        /// </summary>
        public static ActiveVenue GetPOSVenue()
        {
            try
            {
                ActiveVenue lVenue = new ActiveVenue();
                if (SdlUtils.SdlCache.ActiveVenue != null)
                {
                    lVenue = mapToClass(SdlUtils.SdlCache.ActiveVenue);
                }
                return lVenue;
            }
            catch (Exception ex)
            {
                throw new Exception("Could not Load POS Active venue", ex);
            }
        }

        /// <summary>
        /// Copies each field straight from the venue, except DefaultScaleProductID, which comes
        /// from SdlCache and not from pVenue.
        /// </summary>
        private static ActiveVenue mapToClass(SdlUtils.SdlVenueInfo pVenue)
        {
            return new ActiveVenue()
            {
                VenueID = pVenue.VenueID,
                PromptReason = pVenue.PromptReason,
                AllocateSupervisorPaymentsToWaiter = pVenue.AllocateSupervisorPaymentsToWaiter,
                CurrencySymbol = pVenue.CurrencySymbol,
                DefaultScaleProductID = SdlUtils.SdlCache.DefaultScaleProductID,
                DefaultRateNameID = pVenue.DefaultRateNameID,
                Child1Text = pVenue.Child1Text,
                Child2Text = pVenue.Child2Text,
                Child3Text = pVenue.Child3Text,
                AutoInvPostedDebtorsFromPOS = pVenue.AutoInvPostedDebtorsFromPOS,
                ScaleEANCode = pVenue.ScaleEANCode
            };
        }
    }
}
