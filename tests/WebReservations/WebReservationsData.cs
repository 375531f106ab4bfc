using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Newtonsoft.Json.Linq;
using SdlUtils;
using static Lordalia.Tests.POS.Pos;

namespace Lordalia.Tests.WebReservations
{
    /// <summary>
    /// The rows of the tests that no action of WEBController.Reservations.cs makes: a user, a tax, twin rooms, extras, a rate
    /// for March 2041 (a twin 1000 a night, 800 for one adult; breakfast 120 an adult, 60 a child), guests (Ann and Bob
    /// with every detail a venue may enforce, Cal with none), an account and two storage areas.
    /// </summary>
    public static class WebReservationsData
    {
        /// <summary>
        /// The IDs Ready inserts, all in the 210000s so they keep clear of the rows of other tests;
        /// kClerk is the user that kBy names.
        /// </summary>
        public const int kClerk = 210001, kRate = 210020, kPayment = 210030, kRoomType = 210010, kBreakfast = 210201, kWine = 210202, kSangria = 210204;
        public const int kAnn = 210301, kBob = 210302, kCal = 210303, kAcme = 210401, kStore = 210501, kBar = 210502;
        /// <summary>
        /// Every action these tests call is made as the clerk, passed as pActiveUserID on the query
        /// string.
        /// </summary>
        public const string kBy = "pActiveUserID=210001";
        public static readonly DateTime kMarch = new DateTime(2041, 3, 1);
        static bool mReady;

        public static void Ready()
        {
            if (mReady)
            {
                return;
            }
            // The flag is set before the inserts, so if one of them throws, later calls return at
            // once and do not insert again.
            mReady = true;
            // The venue must exist before any row here is inserted.
            Db.EnsureVenue();
            // the identity of SdTransactions moves past a key inserted (the stand-in does as SQL Server does): the lines these
            // tests' actions make then keep clear of the keys that FinanceReports' Seed takes from SdSequences
            Db.Execute("INSERT INTO SdTransactions (TransactionID, Amount) VALUES (210000, 0)");
            Db.Execute("DELETE FROM SdTransactions WHERE TransactionID = 210000");
            Db.Execute("INSERT INTO SdUsers (UserID, Username, Firstname, Lastname, IsActive) VALUES (210001, 'tess', 'Tess', 'Desk', 1)");
            Db.Execute("INSERT INTO SdlTaxes (TaxID, Name, Percentage, IsActive) VALUES (210002, 'VAT', 15, 1)");
            Db.Execute("INSERT INTO SdlProductTypes (ProductTypeID, Name, Description, IsActive, IsAccommodation, ProductTypeType, MaxPax, TaxID) VALUES " +
                       "(210010, 'Twin', 'Twin room', 1, 1, 0, 2, 210002), (210011, 'Kitchen', 'Kitchen', 1, 0, 1, 0, 210002)");
            // Rooms 210101 to 210108, as Room gives them.
            for (int i = 1; i <= 8; i++)
            {
                Db.Execute("INSERT INTO SdlProducts (ProductID, Name, Description, ProductTypeID, IsActive) VALUES (" + Room(i) + ", 'Twin " + i + "', 'Twin room " + i + "', 210010, 1)");
            }
            Db.Execute("INSERT INTO SdlProducts (ProductID, Name, Description, ProductTypeID, IsActive, StockItem) VALUES (210201, 'Breakfast', 'Full breakfast', 210011, 1, 0), " +
                       "(210202, 'Wine', 'House wine', 210011, 1, 1), (210204, 'Sangria', 'Sangria jug', 210011, 1, 0)");
            Db.Execute("INSERT INTO SdlRateNames (RateNameID, Name, Description, IsActive, IsPackage) VALUES (210020, 'Rack', 'Rack rate', 1, 0)");
            // With i from 0 to 30, M(i) runs from March 1 to March 31, so there is a rate for
            // every night of March.
            for (int i = 0; i < 31; i++)
            {
                // A twin costs 1000 a unit a night, 800 with one adult and 1000 with two.
                Db.Execute("INSERT INTO SdRateValues (RateNameID, ProductTypeID, RateType, RateDate, Unit, Adult1, Adult2) VALUES (210020, 210010, 0, '" + M(i) + "', 1000, 800, 1000)");
                // RateType 1 prices breakfast per person: 120 an adult, 60 a child.
                Db.Execute("INSERT INTO SdRateValues (RateNameID, ProductID, ProductTypeID, RateType, RateDate, Adultpp, Child1pp) VALUES (210020, 210201, 210011, 1, '" + M(i) + "', 120, 60)");
            }
            Db.Execute("INSERT INTO SdlPaymentTypes (PaymentTypeID, Name, Description, IsActive) VALUES (210030, 'Card', 'Card', 1)");
            Db.Execute("INSERT INTO SdContacts (ContactID, Firstname, Lastname, IsActive, TelNumberWork, TelNumberCell, AddressHomeAddress, CountryID, IDNo) VALUES " +
                       "(210301, 'Ann', 'Guest', 1, '021', '082', '1 Main Rd', 1, '800101'), (210302, 'Bob', 'Payer', 1, '021', '083', '2 Main Rd', 1, '800102'), (210303, 'Cal', 'Nodetails', 1, '', '', '', NULL, '')");
            Db.Execute("INSERT INTO SdlReferals (ReferalID, Name, IsActive) VALUES (210040, 'Walk-in', 1)");
            Db.Execute("INSERT INTO SdAccounts (AccountID, AccountNumber, Name, AccountTypeID, IsActive, IsDebtor) VALUES (210401, 'ACM10', 'Acme Travel', 1, 1, 1)");
            Db.Execute("INSERT INTO SdlStorageAreas (AreaID, Name, IsActive) VALUES (210501, 'Store 10', 1), (210502, 'Bar 10', 1)");
            // The caches are reset last, so the program reads the rows inserted above and not
            // lookups it loaded earlier.
            SdlCache.ResetAll();
        }

        /// <summary>Twin room i (1 to 8); each test keeps to rooms of its own.</summary>
        public static int Room(int i)
        {
            // Room(1) is 210101 and Room(8) is 210108.
            return 210100 + i;
        }

        public static DateTime Mar(int pDay)
        {
            // pDay counts days after the first: Mar(0) is March 1 and Mar(5) is March 6.
            return kMarch.AddDays(pDay);
        }

        public static string Day(DateTime pDate)
        {
            return pDate.ToString("yyyy-MM-dd");
        }

        /// <summary>Day pDay of March 2041 after the first, as JSON takes it.</summary>
        public static string M(int pDay)
        {
            return Day(Mar(pDay));
        }

        /// <summary>A JSON object of name, value pairs.</summary>
        public static JObject Obj(params object[] pPairs)
        {
            JObject lObject = new JObject();
            // Arguments alternate name and value; an odd count makes pPairs[i + 1] throw.
            for (int i = 0; i < pPairs.Length; i += 2)
            {
                // A JToken goes in as it is and any other value is wrapped in a JValue; a repeated
                // name keeps its last value.
                lObject[(string)pPairs[i]] = pPairs[i + 1] as JToken ?? new JValue(pPairs[i + 1]);
            }
            return lObject;
        }

        /// <summary>The bool an action answers, or the Result of its ResponseStruct.</summary>
        public static bool Bool(string pAction, string pQuery, object pBody)
        {
            JToken lAnswer = Post(pAction, pQuery, pBody);
            // Some actions answer a plain bool and others an object with Result.
            return lAnswer.Type == JTokenType.Boolean ? (bool)lAnswer : (bool)lAnswer["Result"];
        }

        /// <summary>The UPDATE that puts these settings (columns of SdVenue) back as they are now.</summary>
        public static string VenueSettings(string[] pColumns)
        {
            // Only the first row of SdVenue is read.
            DataRow lRow = SdlData.GetTable("SELECT " + String.Join(", ", pColumns) + " FROM SdVenue").Rows[0];
            // DBNull becomes NULL, a bool becomes 1 or 0, and anything else is quoted text; the
            // UPDATE has no WHERE, so it sets every venue row.
            return "UPDATE SdVenue SET " + String.Join(", ", pColumns.Select(C => C + " = " + (lRow[C] is DBNull ? "NULL" : lRow[C] is bool ? ((bool)lRow[C] ? "1" : "0") : "'" + lRow[C] + "'")).ToArray());
        }

        public static decimal Dec(string pSQL)
        {
            return Convert.ToDecimal(Scalar(pSQL));
        }

        public static int Int(string pSQL)
        {
            return Convert.ToInt32(Scalar(pSQL));
        }

        /// <summary>A reservation saved through SaveReservation (checks done, nights not charged); returns its ID.</summary>
        public static int Reservation(int pRoom, DateTime pArrival, DateTime pDeparture, int pContactID = kAnn, short pAdults = 2)
        {
            Ready();
            // The checks run, but no automated entries are made, so the nights are not charged.
            JToken lSaved = Post("SaveReservation", kBy + "&pDoChecks=true&pDoAutomatedEntries=false", Stay(pRoom, pArrival, pDeparture, pContactID, pAdults));
            if (!(bool)lSaved["Result"])
            {
                // A refused save fails the test with the program's own message.
                throw new Exception((string)lSaved["MessageText"]);
            }
            return (int)lSaved["ID"];
        }

        public static JObject Stay(int pRoom, DateTime pArrival, DateTime pDeparture, int pContactID = kAnn, short pAdults = 2)
        {
            // Status 2, with the walk-in referral (210040) that Ready inserts.
            return Obj("ProductID", pRoom, "ContactID", pContactID, "DateArrival", Day(pArrival), "DateDeparture", Day(pDeparture), "Adults", pAdults, "ReservationStatusID", 2, "ReferalID", 210040);
        }

        /// <summary>The lines of SdTransactions not cancelled (ID, product, payment type, amount, day, account, reservation, original reservation).</summary>
        public static List<object[]> Lines(string pWhere)
        {
            // pWhere is joined with AND, so it must be a whole condition; lines come in order of
            // their ID.
            return Db.Rows("SELECT TransactionID, ProductID, PaymentTypeID, Amount, DateEffective, AccountID, ReservationID, OriginalReservationID FROM SdTransactions WHERE Cancel_TransactionID IS NULL AND " + pWhere + " ORDER BY TransactionID");
        }
    }
}
