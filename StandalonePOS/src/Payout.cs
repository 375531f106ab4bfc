/*
 * Plain struct for one payout: transaction and user, creation time, amount, reason, table name and
 * Closed flag.
 */
using System;
using DatabaseHandlers.DatabaseInterface;

namespace StandalonePOS
{
	public struct Payout
	{
		public int TransactionID;
		public int UserID;
		public string UserName;
		public DateTime DateCreated;
		public decimal Amount;
		public string PayoutReason;
		public string TableName;
		public bool Closed;
	}
}
