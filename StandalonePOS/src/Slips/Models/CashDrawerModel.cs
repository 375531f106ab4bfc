namespace StandalonePOS.Slips.Models
{
	/// <summary>
	/// Used to request to open till only for printers that support cash drawers
	/// </summary>
	public class CashDrawerModel
	{
		/// <summary>
		/// Unlike CashupPrintingModel, this implements no Slips interface and has no PrintRaw flag.
		/// </summary>
		public int UserID { get; set; }
		public int POSTerminalID { get; set; }
	}
}
