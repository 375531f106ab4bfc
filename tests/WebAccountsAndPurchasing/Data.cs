/*
 * Seed writes the fixed rows that the accounts-and-purchasing tests read, once per process. The
 * mDone flag makes later calls return at once, and it is set only after the last insert, so an
 * exception leaves it false. The inserts run in the order their rows refer to each other: taxes
 * before product types, types before subcategories and products, products before recipe lines and
 * rates, accounts before contacts, and the room and contact before the stay. VenueID reads the
 * smallest venue ID; Seed makes sure at least one venue exists.
 */
using System;
using SdlUtils;

namespace Lordalia.Tests.WebAccountsAndPurchasing
{
    /// <summary>
    /// The rows of WEBController.AccountsAndPurchasing's tests (IDs 900000–999999) that no action of the file makes, by plain inserts: a clerk,
    /// accounts and contacts (two alike, one with a bad e-mail address, one on a stay), two storage areas, stock items, a recipe,
    /// rooms, a tax of its own. Transactions take their keys from the table's identity.
    /// </summary>
    public static class Data
    {
        /// <summary>
        /// Several constants share the value 900001 because they key different tables; a constant
        /// is unique only together with its table.
        /// </summary>
        public const int kClerk = 900001, kTax = 900001, kDrinks = 900001, kRooms = 900002, kBar = 900001, kStore = 900002;
        public const int kJuice = 900001, kSyrup = 900002, kCocktail = 900003, kRoom = 900011, kOldRoom = 900012;
        public const int kCompany = 900001, kSupplier = 900002, kOldCompany = 900003;
        public const int kAnna = 900001, kAnnaToo = 900002, kBob = 900003, kCarl = 900004, kStay = 900001, kRack = 900001, kAgent = 900004;
        static bool mDone;

        public static void Seed()
        {
            if (mDone)
            {
                return;
            }
            // An existing venue is kept. A venue, with its currency symbol, is added only when the
            // table is empty.
            if (Db.Rows("SELECT VenueID FROM SdVenue").Count == 0)
            {
                Db.Execute("INSERT INTO SdVenue (Name, CurrencySymbol) VALUES ('Test Venue', 'R')");
            }
            Db.Execute("INSERT INTO SdUsers (UserID, Username, Firstname, Lastname, IsActive) VALUES (" + kClerk + ", 'w17', 'Wanda', 'Seventeen', 1)");
            Db.Execute("INSERT INTO SdlTaxes (TaxID, Name, Percentage, IsActive) VALUES (" + kTax + ", 'W17 VAT', 17.35, 1)");
            Db.Execute("INSERT INTO SdlStorageAreas (AreaID, Name, IsActive) VALUES (" + kBar + ", 'W17 Bar', 1), (" + kStore + ", 'W17 Store', 1)");
            // IsAccommodation separates kRooms from kDrinks, and the merge lists select on it
            // through pIsAccomodation.
            Db.Execute("INSERT INTO SdlProductTypes (ProductTypeID, Name, Description, IsActive, IsAccommodation, ProductTypeType, TaxID) VALUES (" + kDrinks + ", 'W17 Drinks', 'Drinks', 1, 0, 3, " + kTax + "), " +
                       "(" + kRooms + ", 'W17 Rooms', 'Rooms', 1, 1, 0, " + kTax + ")");
            Db.Execute("INSERT INTO SdlSubCategories (SubCategoryID, ProductTypeID, Name, IsActive) VALUES (900001, " + kDrinks + ", 'W17 Juices', 1)");
            // Only kJuice gets a subcategory, so kSyrup reads back as -1. kJuice and kSyrup are
            // stock items, kCocktail is the recipe, and kOldRoom is inactive.
            Db.Execute("INSERT INTO SdlProducts (ProductID, Name, Description, ProductTypeID, SubCategoryID, IsActive, StockItem, IsRecipe, MeasurementTypeID) VALUES " +
                       "(" + kJuice + ", 'W17 Juice', 'Orange juice', " + kDrinks + ", 900001, 1, 1, 0, 0), (" + kSyrup + ", 'W17 Syrup', 'Sugar syrup', " + kDrinks + ", NULL, 1, 1, 0, 0), " +
                       "(" + kCocktail + ", 'W17 Cocktail', 'Juice and syrup', " + kDrinks + ", NULL, 1, 0, 1, 0), (" + kRoom + ", 'W17 Room 1', 'Room', " + kRooms + ", NULL, 1, 0, 0, 0), " +
                       "(" + kOldRoom + ", 'W17 Room 0', 'Old room', " + kRooms + ", NULL, 0, 0, 0, 0)");
            // Each cocktail takes two units of juice and half a unit of syrup; these are the Units
            // the recipe tree reports.
            Db.Execute("INSERT INTO SdRecipeProducts (RecipeID, ProductID, Units, CostPrice) VALUES (" + kCocktail + ", " + kJuice + ", 2, 10), (" + kCocktail + ", " + kSyrup + ", 0.5, 4)");
            Db.Execute("INSERT INTO SdAccounts (AccountID, AccountNumber, Name, AccountTypeID, IsActive, VATRegNumber, EmailAddress) VALUES (" + kCompany + ", 'W17G', 'W17 Globex', 1, 1, '4170001', 'acc@w17.example'), " +
                       "(" + kSupplier + ", 'W17S', 'W17 Fresh Supplies', 3, 1, NULL, NULL), (" + kOldCompany + ", 'W17O', 'W17 Globex Old', 1, 0, NULL, NULL), (" + kAgent + ", 'W17T', 'W17 Travel', 4, 1, NULL, NULL)");
            Db.Execute("INSERT INTO SdlRateNames (RateNameID, Name, Description, IsActive, IsPackage, ShowInPOS, ConfOnlyRate) VALUES (" + kRack + ", 'W17 Rack', 'Rack rate', 1, 0, 1, 0)");
            // The juice's only rate value is 30, set on a single day. The price tests read 0 on
            // the following day.
            Db.Execute("INSERT INTO SdRateValues (RateNameID, ProductID, ProductTypeID, RateType, RateDate, Unit) VALUES (" + kRack + ", " + kJuice + ", " + kDrinks + ", 0, '2034-05-10', 30)");
            // Only kAnna is linked to an account. The other three contacts are the ones the merge,
            // clean-up and delete lists tell apart.
            Db.Execute("INSERT INTO SdContacts (ContactID, Firstname, Lastname, EmailAddress, IsActive, AccountID, DateCreated) VALUES (" + kAnna + ", 'Anna', 'Wseventeen', 'anna@w17.example', 1, " + kCompany + ", GETDATE()), " +
                       "(" + kAnnaToo + ", 'ANNA ', 'wseventeen', 'anna.too@w17.example', 1, NULL, GETDATE()), (" + kBob + ", 'Bob', 'Wseventeenbad', 'bob@w17', 1, NULL, GETDATE()), " +
                       "(" + kCarl + ", 'Carl', 'Wseventeenstay', 'carl@w17.example', 1, NULL, GETDATE())");
            // The stay links kCarl to kRoom, which keeps kCarl off the deletable contacts.
            Db.Execute("INSERT INTO SdReservations (ReservationID, VenueID, ProductID, ContactID, ReservationStatusID, DateArrival, DateDepart, Adults, IsActive) VALUES (" + kStay + ", 1, " + kRoom + ", " +
                       kCarl + ", 2, '2034-05-10', '2034-05-12', 1, 1)");
            // Resets SdlCache in this test process once all the inserts have run.
            SdlCache.ResetAll();
            mDone = true;
        }

        public static int VenueID
        {
            // Seed guarantees at least one venue, so the first row holds a value here.
            get { return Convert.ToInt32(Db.Rows("SELECT MIN(VenueID) FROM SdVenue")[0][0]); }
        }
    }
}
