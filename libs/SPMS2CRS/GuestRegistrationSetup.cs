namespace SPMS2CRS
{
    /// <summary>What the online registration (check-in) form of a venue asks its guests, and the texts it shows them.</summary>
    public class GuestRegistrationSetup
    {
        public int VenueID { get; set; }
        public bool AskIDNumber { get; set; }
        public bool AskAddress { get; set; }
        public bool AskNationality { get; set; }
        public bool AskVehicleRegistration { get; set; }
        public bool RequireSignature { get; set; }
        public string WelcomeText { get; set; }
        public string TermsText { get; set; }
    }
}
