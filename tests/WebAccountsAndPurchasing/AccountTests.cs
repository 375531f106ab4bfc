/*
 * Checks the program's account and contact actions against the rows Data.Seed writes. Each test
 * calls an action through Get, reads the JSON it returns and compares the IDs with Data's
 * constants. Lists that other tests can also fill are narrowed to the seeded IDs before their
 * order is asserted. For example, C / 1000 == 900 keeps 900000 to 900999, so 900002 / 1000 = 900
 * passes.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static Lordalia.Tests.POS.Pos;
using static Lordalia.Tests.WebAccountsAndPurchasing.Data;

namespace Lordalia.Tests.WebAccountsAndPurchasing
{
    /// <summary>Debtor and company accounts with their contacts, and the lists of the merge and clean-up tool (WEBController.AccountsAndPurchasing).</summary>
    [Collection("Program")]
    public class AccountTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so Seed runs every time, and its flag limits
        /// the inserts to the first call.
        /// </summary>
        public AccountTests()
        {
            Seed();
        }

        [Fact]
        public void AccountsLoadCheckAndLinkContacts()
        {
            // kAnna is the only contact seeded with kCompany's AccountID, so she is the single
            // contact returned when contacts are requested.
            JToken lAccount = Get("LoadAccount", "pAccountID=" + kCompany + "&pLoadContacts=true");
            Assert.Equal("W17 Globex", (string)lAccount["name"]);
            Assert.Equal("4170001", (string)lAccount["VATRegNumber"]);
            Assert.Equal(new[] { kAnna }, lAccount["Contacts"].Select(C => (int)C["ContactID"]));
            Assert.Empty(Get("LoadAccount", "pAccountID=" + kCompany)["Contacts"]);
            // When called with no parameters, the account type comes back with ID -1.
            Assert.Equal(-1, (int)Get("LoadAccountType")["AccountTypeID"]);
            Assert.Equal("W17G", (string)Get("GetAccountNumber", "pAccountID=" + kCompany));

            // pAccountID=-1 checks a number for a new account. W17G belongs to kCompany, so it
            // counts as taken. When the check is for kCompany itself, its own number doesn't
            // count, and the unused W17NEW doesn't count either.
            Assert.True((bool)Get("CheckAccountExists", "pAccountID=-1&pAccountNumber=W17G"));
            Assert.False((bool)Get("CheckAccountExists", "pAccountID=" + kCompany + "&pAccountNumber=W17G"));
            Assert.False((bool)Get("CheckAccountExists", "pAccountID=-1&pAccountNumber=W17NEW"));

            // kBob is seeded with no account. Linking him to the supplier succeeds, and removing
            // him from kCompany fails because the link belongs to the supplier.
            Assert.True((bool)Get("AddAccountContact", "pAccountID=" + kSupplier + "&pContactID=" + kBob));
            Assert.Equal(new[] { kBob }, Get("LoadAccount", "pAccountID=" + kSupplier + "&pLoadContacts=true")["Contacts"].Select(C => (int)C["ContactID"]));
            Assert.False((bool)Get("RemoveAccountContact", "pAccountID=" + kCompany + "&pContactID=" + kBob));   // not the company's
            Assert.True((bool)Get("RemoveAccountContact", "pAccountID=" + kSupplier + "&pContactID=" + kBob));
            Assert.Empty(Get("LoadAccount", "pAccountID=" + kSupplier + "&pLoadContacts=true")["Contacts"]);
            // No account has ID 999999, so the link is refused.
            Assert.False((bool)Get("AddAccountContact", "pAccountID=999999&pContactID=" + kBob));
        }

        [Fact]
        public void MergeAndCleanUpLists()
        {
            // kOldCompany is seeded inactive, so hiding inactives leaves only kCompany.
            Assert.Equal(new[] { kCompany, kOldCompany }, Get("GetMergableAccounts", "pHideInactives=false").Select(A => (int)A["AccountID"]).Where(A => A == kCompany || A == kOldCompany));
            Assert.Equal(new[] { kCompany }, Get("GetMergableAccounts", "pHideInactives=true").Select(A => (int)A["AccountID"]).Where(A => A == kCompany || A == kOldCompany));

            // kAnnaToo's 'ANNA ' and 'wseventeen' differ from kAnna's names only in case and a
            // trailing space. OrderBy makes the comparison independent of the order the list comes
            // back in.
            Assert.Equal(new[] { kAnna, kAnnaToo }, Get("GetMergableContacts").Select(C => (int)C["ContactID"]).Where(C => C / 1000 == 900).OrderBy(C => C));
            Assert.DoesNotContain(Get("GetDeletableContacts"), C => (int)C["ContactID"] == kCarl || (int)C["ContactID"] == kAnna);   // on a stay, on an account
            Assert.Contains(Get("GetDeletableContacts"), C => (int)C["ContactID"] == kAnnaToo);
            JToken lCleanable = Get("GetCleanableContacts");
            // kBob's address has no dot after the @, and kAnnaToo's first name ends in a space.
            // kAnna has neither problem and is absent.
            Assert.Equal("e-mail address", (string)lCleanable.Single(C => (int)C["ContactID"] == kBob)["Reason"]);
            Assert.Equal("spaces", (string)lCleanable.Single(C => (int)C["ContactID"] == kAnnaToo)["Reason"]);
            Assert.DoesNotContain(lCleanable, C => (int)C["ContactID"] == kAnna);

            // kOldRoom is inactive, so it appears only in the full list. The expected orders match
            // the product names sorted alphabetically: W17 Room 0 before W17 Room 1, and Cocktail,
            // Juice, Syrup.
            Assert.Equal(new[] { kOldRoom, kRoom }, Get("GetMergableProducts", "pIsAccomodation=true").Select(P => (int)P["ProductID"]).Where(P => P / 1000 == 900));
            Assert.Equal(new[] { kRoom }, Get("GetMainMergableProducts", "pIsAccomodation=true").Select(P => (int)P["ProductID"]).Where(P => P / 1000 == 900));
            Assert.Equal(new[] { kCocktail, kJuice, kSyrup }, Get("GetMainMergableProducts", "pIsAccomodation=false").Select(P => (int)P["ProductID"]).Where(P => P / 1000 == 900));
        }
    }
}
