using System;

namespace SdlUtils.Structs
{
    /// <summary>What an application's terminal is told about the server and venue it works with.</summary>
    public class ActiveTerminalInfo
    {
        public Enums.ShAppTypes AppType;
        public int VenueID;
        public string VenueName = "";
        public string ServerName = "";
        public DateTime ServerDateTime;
        public string CurrencySymbol = "";
        /// <summary>The rate the application charges at where none is chosen: the venue's POS rate for the point of sale, else its reservation rate.</summary>
        public int DefaultRateNameID;
    }
}
