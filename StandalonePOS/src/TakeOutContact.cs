/*
 * Plain struct for a takeout contact: contact and title IDs, names, CellNo, email and PersonalAuth
 * flag.
 */
namespace StandalonePOS
{
	public struct TakeOutContact
	{
		public int ContactID;
		public int TitleID;
		public string FirstName;
		public string LastName;
		public string CellNo;
		public string Email;
		public bool PersonalAuth;
	}
}
