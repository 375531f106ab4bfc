/*
 * Contract for plate control slip data: tab, user and terminal IDs, the transactions to plate
 * alongside all transactions, and the raw-print flag.
 */
using System.Collections.Generic;

namespace StandalonePOS.Slips.Interfaces
{
	public interface IPlateControl
	{
		int PosTabID { get; set; }
		int POSTerminalID { get; set; }
		List<int> TransactionsToPlate { get; set; }
		List<int> AllTransactions { get; set; }
		int UserID { get; set; }
		bool PrintRaw { get; set; }
	}
}
