using System.Collections.Generic;
using SdlUtils;

namespace StandalonePOS
{
    /// <summary>The POS terminal as a charge names it.</summary>
    public class Terminal
    {
        /// <summary>The terminal's number and the rate name it sells at (-1 for the venue's default).</summary>
        public struct POSTerminal
        {
            /// <summary>
            /// A value of zero or less makes a product charge fall back to the venue's
            /// DefaultRateNameID.
            /// </summary>
            public int RateNameID;
            public string TerminalNo;
        }

        /// <summary>The venue's POS terminals with the categories each sells.</summary>
        public static List<SdhTerminal> GetPOSTerminals()
        {
            return SdlCache.Terminals;
        }
    }
}
