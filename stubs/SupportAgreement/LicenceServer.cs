// Stand-in for the maker's licence server, which confirms that a venue's support agreement (its licence) stands; the program
// asks it through SdlVenueInfo.CheckSupportAgreement. The server can't be had here and no key is made for it: this stand-in
// always refuses, and says so.
namespace SupportAgreement
{
    public static class LicenceServer
    {
        /// <summary>Asks whether the venue's support agreement stands; refused, with the reason in pMessage.</summary>
        public static bool ConfirmSupportAgreement(int pVenueID, string pVenueName, out string pMessage)
        {
            pMessage = "The support agreement of " + pVenueName + " (venue " + pVenueID + ") is not confirmed: the licence server refused it.";
            return false;
        }
    }
}
