/*
 * Plain IDocket implementation with no constructor, so unset ints start at 0 and strings at null,
 * unlike QueueItem, which starts IDs at -1 and strings empty.
 */
using StandalonePOS.Slips.Interfaces;

namespace StandalonePOS.Slips.Models
{
	public class DocketModel : IDocket
	{
		public int ReservationID { get; set; }
		public string AccountName { get; set; }
		public string RoomName { get; set; }
		public int POSTerminalID { get; set; }
		public bool PrintRaw { get; set; }
		public int UserID { get; set; }
		public string UserFirstName { get; set; }
		public string UserLastName { get; set; }
		public int SupervisorID { get; set; }
		public bool ShowDeletedTables { get; set; }
		public int PosTabID { get; set; }
		public int InvoiceID { get; set; }
	}
}
