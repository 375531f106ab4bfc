/*
 * Contract for a cash drawer request: the target printer name and its queue entry ID.
 */
namespace StandalonePOS.Slips.Interfaces
{
	public interface ICashDrawer
	{
		string PrinterName { get; set; }
		int SlipQueueID { get; set; }
	}
}
