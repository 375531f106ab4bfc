namespace StandalonePOS
{
    /// <summary>The POS terminal as a charge names it.</summary>
    public class Terminal
    {
        /// <summary>The terminal's number and the rate name it sells at (-1 for the venue's default).</summary>
        public struct POSTerminal
        {
            public int RateNameID;
            public string TerminalNo;
        }
    }
}
