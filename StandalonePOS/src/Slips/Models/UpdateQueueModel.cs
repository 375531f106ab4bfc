namespace StandalonePOS.Slips.Models
{
	/// <summary>
	/// Queue itemds that should be updated after printing
	/// </summary>
	public class UpdateQueueModel
	{
		public int QueueID { get; set; }
		/// <summary>
		/// Printed and FailureReason are independent; neither property checks or sets the other.
		/// </summary>
		public bool Printed { get; set; }
		public string FailureReason { get; set; }
	}
}
