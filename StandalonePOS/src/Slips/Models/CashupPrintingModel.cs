/*
 * Plain ICashup implementation carrying the cashup, user and terminal IDs and the raw-print flag.
 */
using StandalonePOS.Slips.Interfaces;

namespace StandalonePOS.Slips.Models
{
	public class CashupPrintingModel : ICashup
	{
		public int CashupID { get; set; }
		public int UserID { get; set; }
		public int POSTerminalID { get; set; }
		public bool PrintRaw { get; set; }
	}
}
