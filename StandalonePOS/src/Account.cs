/*
 * Plain struct holding an account's number, name, ID, credit limit, available amounts and
 * HasCreditLimit flag.
 */
using DatabaseHandlers.DatabaseInterface;
using SdlUtils;

namespace StandalonePOS
{
	public struct Account
	{
		public string AccountNumber;
		public string Name;
		public int AccountID;
		public decimal CreditLimit;
		public decimal BalanceAvail;
		public decimal TotalAvail;
		public bool HasCreditLimit;
	}
}
