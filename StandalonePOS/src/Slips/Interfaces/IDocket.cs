/*
 * Contract for docket slip data: tab, reservation and invoice IDs, account and room names, user
 * and supervisor identity, terminal, and raw-print and deleted-table flags; QueueItem implements
 * it.
 */
namespace StandalonePOS.Slips.Interfaces
{
	public interface IDocket
	{
		int PosTabID { get; set; }
		int ReservationID { get; set; }
		string AccountName { get; set; }
		string RoomName { get; set; }
		int POSTerminalID { get; set; }
		bool PrintRaw { get; set; }
		int UserID { get; set; }
		string UserFirstName { get; set; }
		string UserLastName { get; set; }
		int SupervisorID { get; set; }
		bool ShowDeletedTables { get; set; }
		int InvoiceID { get; set; }
	}
}
