/*
 * Contract for payout slip data: user and terminal IDs, transaction IDs and the raw-print flag.
 */
using System.Collections.Generic;

namespace StandalonePOS.Slips.Interfaces
{
	public interface IPayout
	{
		int UserID { get; set; }
		int POSTerminalID { get; set; }
		List<int> TransactionIDs { get; set; }
		bool PrintRaw { get; set; }
	}
}
