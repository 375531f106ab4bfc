/*
 * Seeds the rows the wizard tests depend on and wraps the actions they repeat. Seed inserts
 * fixed-ID users, a 15 percent tax, a 1 percent levy, room and drinks types, two rooms, three bar
 * products, rack and member rates, an agent with 10 percent rack commission and a storage area.
 * Prices, Res and VenueSetting call Seed first, so tests can use them without seeding themselves.
 * Prices, Res and Line go through the server's own actions, while Details only builds the JSON
 * body that Res and the tests post.
 */
using System;
using Newtonsoft.Json.Linq;
using SdlUtils;
using static Lordalia.Tests.POS.Pos;

namespace Lordalia.Tests.WebReservationWizard
{
    /// <summary>The rows of the tests that no action here makes: users, a tax and levy, rooms and bar products, rates, an agent.</summary>
    public static class WebReservationWizardData
    {
        /// <summary>
        /// Fixed IDs in the 400000s, used both for the seeded rows and in the tests' queries; the
        /// tests use 499999 for an ID outside this set.
        /// </summary>
        public const int kAda = 400001, kClerk = 400002, kRooms = 400010, kBar = 400011, kRack = 400020, kMember = 400021, kTax = 400030, kLevy = 400040, kAgent = 400050,
                         kArea = 400060, kRoom1 = 400100, kRoom2 = 400101, kBeer = 400110, kFee = 400111, kQuad = 400112;
        /// <summary>
        /// Static, and set before any insert, so Seed does its work at most once per run, even if
        /// an insert throws partway.
        /// </summary>
        static bool mReady;

        public static void Seed()
        {
            if (mReady)
            {
                return;
            }
            mReady = true;
            Db.EnsureVenue();
            // The two passwords differ, which the PasswordExists checks rely on.
            Db.Execute("INSERT INTO SdUsers (UserID, Username, Firstname, Lastname, IsActive, LoginPassword, AuthApps, FloatAmount) VALUES (" + kAda + ", 'w4ada', 'Ada', 'Admin', 1, 'w4secret', 1, 0), (" +
                       kClerk + ", 'w4bob', 'Bob', 'Clerk', 1, 'w4other', 1, 0)");
            Db.Execute("INSERT INTO SdlTaxes (TaxID, Name, Percentage, IsActive) VALUES (" + kTax + ", 'VAT w4', 15, 1)");
            Db.Execute("INSERT INTO SdlLevies (LevyID, Name, Description, IsActive, Percentage, AccomOnly) VALUES (" + kLevy + ", 'Tourism levy w4', 'Tourism levy', 1, 1, 1)");
            Db.Execute("INSERT INTO SdlProductTypes (ProductTypeID, Name, Description, IsActive, IsAccommodation, TaxID, ProductTypeType, IsMiniBar) VALUES (" + kRooms + ", 'Rooms w4', 'Rooms', 1, 1, " + kTax + ", 0, 0), (" +
                       kBar + ", 'Drinks w4', 'Drinks', 1, 0, " + kTax + ", 3, 0)");
            // Room 2 has room 1 as its MasterProductID, which lets the wizard put a guest in room
            // 2 when room 1 is taken. Beer is the only stock item.
            Db.Execute("INSERT INTO SdlProducts (ProductID, Name, Description, ProductTypeID, IsActive, StockItem, MasterProductID) VALUES (" + kRoom1 + ", 'Room w4-1', 'Double', " + kRooms + ", 1, 0, NULL), (" +
                       kRoom2 + ", 'Room w4-2', 'Double', " + kRooms + ", 1, 0, " + kRoom1 + "), (" + kBeer + ", 'Beer w4', 'Lager', " + kBar + ", 1, 1, NULL), (" + kFee + ", 'Fee w4', 'Fee', " + kBar +
                       ", 1, 0, NULL), (" + kQuad + ", 'Quad biking w4', 'Activity', " + kBar + ", 1, 0, NULL)");
            Db.Execute("INSERT INTO SdlRateNames (RateNameID, Name, Description, IsActive, IsPackage) VALUES (" + kRack + ", 'Rack w4', 'Rack', 1, 0), (" + kMember + ", 'Member w4', 'Member', 1, 0)");
            // The member rate derives from rack at 90 percent, with no fixed amount.
            Db.Execute("UPDATE SdlRateNames SET ParentRateNameID = " + kRack + ", ParentPercentage = 90, ParentAmount = 0 WHERE RateNameID = " + kMember);
            Db.Execute("INSERT INTO SdAccounts (AccountID, AccountNumber, Name, AccountTypeID, IsActive, IsDebtor, Taxed) VALUES (" + kAgent + ", 'W4AGT', 'Sunny Travel w4', 1, 1, 1, 1)");
            // 10 percent commission on rack, not deducted, which produces the 212 and 333
            // commission figures in the tests.
            Db.Execute("INSERT INTO SxAccountRates (AccountID, RateNameID, CommPerc, CommDeducted) VALUES (" + kAgent + ", " + kRack + ", 10, 0)");
            Db.Execute("INSERT INTO SdlStorageAreas (AreaID, Name, IsActive) VALUES (" + kArea + ", 'Bar store w4', 1)");
            SdlCache.ResetAll();
        }

        /// <summary>Room prices of the rack rate for the days of a month (through the action that saves calculated rates).</summary>
        public static void Prices(int pProductID, DateTime pMonth, decimal pUnit)
        {
            Seed();
            // Posts one calculated rack row from the first of pMonth to its last day: 2047-03-01
            // gives 2047-03-31 (one month on, one day back). The reply is not checked.
            Post("SaveCalculateAllRatesData", "pRateNameID=" + kRack + "&pActiveUserID=" + kAda, new JArray(new JObject() { { "ProductID", pProductID }, { "RateType", 0 }, { "StartDate", pMonth },
                 { "EndDate", pMonth.AddMonths(1).AddDays(-1) }, { "Unit", pUnit } }));
        }

        /// <summary>A reservation made with the wizard for a new guest (paid by the agent at the rack rate); its ID.</summary>
        public static int Res(int pRoomID, string pArrival, int pNights, string pLastname)
        {
            Seed();
            JObject lDetails = Details(pRoomID, pArrival, pNights, pLastname);
            JToken lMade = Post("SaveWizardReservation", "pMasterProductID=" + pRoomID + "&pActiveTerminalID=W4", lDetails);
            // A refused reservation is turned into an exception carrying the server's message, so
            // the test fails at the point of setup.
            if (!(bool)lMade["Result"])
            {
                throw new Exception((string)lMade["MessageText"]);
            }
            return (int)lMade["ID"];
        }

        public static JObject Details(int pRoomID, string pArrival, int pNights, string pLastname)
        {
            DateTime lArrival = DateTime.Parse(pArrival);
            // Departure is arrival plus pNights (2047-03-10 with 2 gives the 12th). Each guest has
            // two adults, the rack rate and the agent, and the tests pass a pRoomID of -1 to let
            // the wizard choose the room.
            return new JObject() { { "ProductID", pRoomID }, { "Firstname", "Guest" }, { "Lastname", pLastname }, { "EmailAddress", pLastname.ToLower() + "@example.org" }, { "DateArrival", lArrival },
                                   { "DateDeparture", lArrival.AddDays(pNights) }, { "Adults", 2 }, { "RateNameID", kRack }, { "AgentAccountID", kAgent }, { "ActiveUserID", kAda } };
        }

        /// <summary>Runs pCheck with a venue-wide setting (a column of SdVenue) set, and puts the setting back.</summary>
        public static void VenueSetting(string pColumn, object pValue, Action pCheck)
        {
            Seed();
            // Renders a value as SQL: DBNull as NULL, strings quoted with apostrophes doubled, and
            // anything else by ToString.
            Func<object, string> lSql = V => V is DBNull ? "NULL" : V is string ? "'" + ((string)V).Replace("'", "''") + "'" : V.ToString();
            // The old value is read from the first venue by VenueID, but the update sets the
            // column on every SdVenue row.
            object lOld = Db.Rows("SELECT " + pColumn + " FROM SdVenue ORDER BY VenueID")[0][0];
            Db.Execute("UPDATE SdVenue SET " + pColumn + "=" + lSql(pValue));
            try
            {
                pCheck();
            }
            finally
            {
                // Restored in finally, so the setting is put back even when the check throws.
                Db.Execute("UPDATE SdVenue SET " + pColumn + "=" + lSql(lOld));
            }
        }

        /// <summary>A transaction saved through the action that saves a reservation's line; its ID.</summary>
        public static int Line(int pResID, JObject pLine)
        {
            // Sets ReservationID on the caller's own object, then returns the new transaction's ID
            // from the reply.
            pLine["ReservationID"] = pResID;
            return (int)Post("SaveReservationTransaction", "pActiveUserID=" + kAda, pLine);
        }
    }
}
