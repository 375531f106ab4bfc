/*
 * Contract for order slip data: tab, user and terminal IDs, transaction IDs, products grouped per
 * printer, order lines, and void and raw-print flags.
 */
using System.Collections.Generic;
using SdlUtils.Structs;

namespace StandalonePOS.Slips.Interfaces
{
	public interface IOrder
	{
		int PosTabID { get; set; }
		int UserID { get; set; }
		int POSTerminalID { get; set; }
		List<int> TransactionIDs { get; set; }
		List<POSProductsPerPrinter> ProductsPerPrinterList { get; set; }
		List<PosTransactionListViewDetails> OrderItems { get; set; }
		bool IsVoid { get; set; }
		bool PrintRaw { get; set; }
	}
}
