/*
 * Contract for cashup slip data: cashup, user and terminal IDs plus the raw-print flag.
 */
namespace StandalonePOS.Slips.Interfaces
{
	public interface ICashup
	{
		int CashupID { get; set; }
		int UserID { get; set; }
		int POSTerminalID { get; set; }
		bool PrintRaw { get; set; }
	}
}
