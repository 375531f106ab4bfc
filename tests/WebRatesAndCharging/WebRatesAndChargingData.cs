using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using SdlUtils;
using static Lordalia.Tests.POS.Pos;

namespace Lordalia.Tests.WebRatesAndCharging
{
    /// <summary>
    /// The rows of the tests that no action of WEBController.RatesAndCharging.cs makes: users, taxes, a room category and six rooms,
    /// meals, a rate priced each night of April 2053 (a room 1000, breakfast 120 an adult) with a levy of 1%, guests, accounts,
    /// storage areas and security items. Reservations are made through SaveReservation, their lines by the program.
    /// </summary>
    public static class WebRatesAndChargingData
    {
        /// <summary>
        /// IDs in the 5000xx block keep these rows apart from other tests' rows; rooms take 500031
        /// to 500036.
        /// </summary>
        public const int kClerk = 500001, kSam = 500002, kVat = 500010, kTourism = 500011, kDouble = 500020, kMeals = 500021, kBreakfast = 500040, kWine = 500041;
        public const int kRack = 500050, kWinter = 500051, kAnn = 500060, kBob = 500061, kAcme = 500070, kBeta = 500071, kLevy = 500080, kStore = 500120, kBar = 500121;
        /// <summary>
        /// The user passed as the acting user is kClerk.
        /// </summary>
        public const string kBy = "pActiveUserID=500001";
        /// <summary>
        /// Static, so the rows below are inserted once per process; inserting them again would
        /// repeat their fixed IDs.
        /// </summary>
        static bool mReady;

        public static void Ready()
        {
            if (mReady)
            {
                return;
            }
            // This is set before the inserts, so an insert that throws is not retried by later
            // tests.
            mReady = true;
            Db.EnsureVenue();
            Db.Execute("INSERT INTO SdUsers (UserID, Username, Firstname, Lastname, IsActive) VALUES (500001, 'dora', 'Dora', 'Desk', 1), (500002, 'sam', 'Sam', 'Staff', 1)");
            Db.Execute("INSERT INTO SdlTaxes (TaxID, Name, Percentage, IsActive) VALUES (500010, 'W05 VAT', 15, 1), (500011, 'W05 Tourism', 1, 1)");
            Db.Execute("INSERT INTO SdlProductTypes (ProductTypeID, Name, Description, IsActive, IsAccommodation, ProductTypeType, MaxPax, TaxID) VALUES " +
                       "(500020, 'W05 Double', 'Double room', 1, 1, 0, 2, 500010), (500021, 'W05 Meals', 'Meals', 1, 0, 1, 0, 500010)");
            for (int i = 1; i <= 6; i++)
            {
                Db.Execute("INSERT INTO SdlProducts (ProductID, Name, Description, ProductTypeID, IsActive) VALUES (" + Room(i) + ", 'W05 Room " + i + "', 'Double room " + i + "', 500020, 1)");
            }
            Db.Execute("INSERT INTO SdlProducts (ProductID, Name, Description, ProductTypeID, IsActive, StockItem) VALUES (500040, 'W05 Breakfast', 'Full breakfast', 500021, 1, 0), (500041, 'W05 Wine', 'House wine', 500021, 1, 1)");
            Db.Execute("INSERT INTO SdlRateNames (RateNameID, Name, Description, IsActive, IsPackage) VALUES (500050, 'W05 Rack', 'Rack rate', 1, 0), (500051, 'W05 Winter', 'Winter rate', 1, 0)");
            // There is one rate row per day of April, 1 to 30, so nights can be charged on any of
            // those days: a room at 1000 a unit, breakfast at 120 an adult and 60 a child.
            for (int i = 1; i <= 30; i++)
            {
                Db.Execute("INSERT INTO SdRateValues (RateNameID, ProductTypeID, RateType, RateDate, Unit) VALUES (500050, 500020, 0, '" + Day(i) + "', 1000)");
                Db.Execute("INSERT INTO SdRateValues (RateNameID, ProductID, ProductTypeID, RateType, RateDate, Adultpp, Child1pp) VALUES (500050, 500040, 500021, 1, '" + Day(i) + "', 120, 60)");
            }
            Db.Execute("INSERT INTO SdContacts (ContactID, Firstname, Lastname, IsActive, EmailAddress, IDNo) VALUES (500060, 'Ann', 'Wfive', 1, 'ann@w05.example', '5300101'), (500061, 'Bob', 'Wbooker', 1, 'bob@w05.example', '')");
            Db.Execute("INSERT INTO SdAccounts (AccountID, AccountNumber, Name, AccountTypeID, IsActive, IsDebtor) VALUES (500070, 'W05A', 'W05 Acme Tours', 1, 1, 1), (500071, 'W05B', 'W05 Beta Travel', 1, 1, 1)");
            Db.Execute("INSERT INTO SdlLevies (LevyID, Name, Description, Percentage, IsActive, AccomOnly) VALUES (500080, 'W05 Levy', 'Tourism levy', 1, 1, 1)");
            // The rack rate carries the 1% levy as not inclusive, so it is added on top: a 1000
            // night adds a 10 levy line.
            Db.Execute("INSERT INTO SxRateLevies (RateNameID, LevyID, Percentage, IsInclusive) VALUES (500050, 500080, 1, 0)");
            Db.Execute("INSERT INTO SdlStorageAreas (AreaID, Name, IsActive) VALUES (500120, 'W05 Store', 1), (500121, 'W05 Bar', 1)");
            Db.Execute("INSERT INTO SdlAppSecurities (AppSecurityID, Name, Description) VALUES (500100, 'W05 Refunds', 'May refund'), (500101, 'W05 Rates', 'May change rates')");
            // The cache is reset so the program sees rows inserted straight into the database.
            SdlCache.ResetAll();
        }

        /// <summary>Room i (1 to 6); each test keeps to rooms of its own.</summary>
        public static int Room(int i)
        {
            // Room(1) is 500031 and Room(6) is 500036.
            return 500030 + i;
        }

        /// <summary>Day pDay of April 2053, as SQL and JSON take it.</summary>
        public static string Day(int pDay)
        {
            // Day(5) gives "2053-04-05"; a pDay outside 1 to 30 throws
            // ArgumentOutOfRangeException.
            return new DateTime(2053, 4, pDay).ToString("yyyy-MM-dd");
        }

        /// <summary>A JSON object of name, value pairs.</summary>
        public static JObject Obj(params object[] pPairs)
        {
            JObject lObject = new JObject();
            // Names are at even positions and values at odd ones; an odd count throws at pPairs[i
            // + 1].
            for (int i = 0; i < pPairs.Length; i += 2)
            {
                // A JToken, such as a JArray, goes in as it is; any other value, null included, is
                // wrapped in a JValue.
                lObject[(string)pPairs[i]] = pPairs[i + 1] as JToken ?? new JValue(pPairs[i + 1]);
            }
            return lObject;
        }

        /// <summary>A reservation saved through SaveReservation (its checks done, nights not charged), at the rack rate; returns its ID.</summary>
        public static int Stay(int pRoom, string pArrival, string pDeparture, int pContactID = kAnn)
        {
            // Stay calls Ready itself, so it also works where no test constructor has run.
            Ready();
            // With pDoAutomatedEntries=false, saving writes no lines; Charge writes the nights.
            JToken lSaved = Post("SaveReservation", kBy + "&pDoChecks=true&pDoAutomatedEntries=false",
                                 Obj("ProductID", pRoom, "ContactID", pContactID, "DateArrival", pArrival, "DateDeparture", pDeparture, "Adults", 2, "ReservationStatusID", 2, "RateNameID", kRack));
            // A refused save throws with the program's own message, so the test fails there.
            if (!(bool)lSaved["Result"])
            {
                throw new Exception((string)lSaved["MessageText"]);
            }
            return (int)lSaved["ID"];
        }

        /// <summary>A stay's nights charged through ChargeReservation2 (saved, with the rate's levies).</summary>
        public static JToken Charge(int pReservationID)
        {
            return Post("ChargeReservation2", "pDoSave=true&" + kBy + "&pActiveTerminalID=DESK&pNoLongStay=false", Obj("ReservationID", pReservationID));
        }

        /// <summary>The lines of SdTransactions that stand (ID, product, levy, day, amount, account, reservation), by ID.</summary>
        public static List<object[]> Lines(string pWhere)
        {
            // Cancelled lines (those with a Cancel_TransactionID) are left out. pWhere is pasted
            // into the SQL as it stands. Column indexes: 0 ID, 2 levy, 3 day, 4 amount.
            return Db.Rows("SELECT TransactionID, ProductID, LevyID, DateEffective, Amount, AccountID, ReservationID FROM SdTransactions WHERE Cancel_TransactionID IS NULL AND " + pWhere + " ORDER BY TransactionID");
        }

        public static decimal Sum(string pWhere)
        {
            // Adds up the amount column; with no rows the sum is 0.
            return Lines(pWhere).Sum(L => Convert.ToDecimal(L[4]));
        }
    }
}
