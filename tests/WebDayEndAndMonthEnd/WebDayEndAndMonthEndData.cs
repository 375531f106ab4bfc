/*
 * Seeds the rows the day-end and month-end tests need by raw SQL and formats dates for SQL and
 * query strings. The static constructor runs once, before the first method of Data is used. It
 * makes sure a venue exists, then inserts a bar type with a cola product, an accommodation type
 * with a room product, and a guest contact. Transaction and Reservation build INSERT statements
 * from "Column=value" text. DayEnd runs a real day-end through the POS Post helper under the next
 * free recon number.
 */
using System;
using System.Globalization;
using System.Linq;

namespace Lordalia.Tests.WebDayEndAndMonthEnd
{
    /// <summary>Rows that no action of WEBController.DayEndAndMonthEnd makes, put in by SQL (IDs 600000–699999), and the venue the program reads.</summary>
    public static class Data
    {
        /// <summary>
        /// Reading these constants alone does not run the static constructor, because a const is
        /// compiled in where it is used; the rows exist only once a method of Data has been called.
        /// </summary>
        public const int kBar = 600010, kCola = 600011, kRoomType = 600020, kRoom = 600021, kGuest = 600030;

        static Data()
        {
            Db.EnsureVenue();
            Db.Execute("INSERT INTO SdlProductTypes (ProductTypeID, Name, Description, IsActive, ProductTypeType, IsMiniBar) VALUES (" + kBar + ", 'W6 Bar', 'W6 Bar', 1, 3, 0)");
            Db.Execute("INSERT INTO SdlProducts (ProductID, Name, Description, ProductTypeID, IsActive, StockItem) VALUES (" + kCola + ", 'W6 Cola', 'W6 Cola', " + kBar + ", 1, 1)");
            Db.Execute("INSERT INTO SdlProductTypes (ProductTypeID, Name, Description, IsActive, ProductTypeType, IsAccommodation) VALUES (" + kRoomType + ", 'W6 Rooms', 'W6 Rooms', 1, 0, 1)");
            Db.Execute("INSERT INTO SdlProducts (ProductID, Name, Description, ProductTypeID, IsActive) VALUES (" + kRoom + ", 'W6 Room', 'W6 Room', " + kRoomType + ", 1)");
            Db.Execute("INSERT INTO SdContacts (ContactID, Firstname, Lastname) VALUES (" + kGuest + ", 'Gus', 'Sixguest')");
        }

        public static string Sql(DateTime pDate)
        {
            // Quoted for SQL, e.g. 22:00 on 10 Feb 1971 → '1971-02-10 22:00:00'; the invariant
            // culture keeps the separators fixed.
            return "'" + pDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
        }

        public static string Query(DateTime pDate)
        {
            // Unquoted, with a T, for query strings, e.g. 1971-02-10T22:00:00.
            return pDate.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
        }

        public static void User(int pUserID, string pLastname, bool pFloatControl = false)
        {
            // The username is "u" plus the ID. pLastname goes in unescaped, so it must not contain
            // a single quote. Float control gives 1 and 200, otherwise 0 and 0.
            Db.Execute("INSERT INTO SdUsers (UserID, Username, Firstname, Lastname, IsActive, AuthApps, FloatControl, FloatAmount) VALUES (" + pUserID + ", 'u" + pUserID +
                       "', 'Sam', '" + pLastname + "', 1, 2, " + (pFloatControl ? "1, 200" : "0, 0") + ")");
        }

        /// <summary>A transaction dated pDate; pColumns adds "Column=value" pairs (values as SQL).</summary>
        public static void Transaction(int pID, decimal pAmount, DateTime pDate, params string[] pColumns)
        {
            // Each pair is split on '='; only the parts before and after the first '=' are used,
            // so a value must not contain '='. E.g. "ProductID=600011" adds ", ProductID" and ",
            // 600011".
            string lNames = "TransactionID, Amount, Quantity, DateCreated, DateEffective" + String.Concat(pColumns.Select(C => ", " + C.Split('=')[0]));
            // Quantity is always 1, and both DateCreated and DateEffective are pDate.
            string lValues = pID + ", " + pAmount.ToString(CultureInfo.InvariantCulture) + ", 1, " + Sql(pDate) + ", " + Sql(pDate) + String.Concat(pColumns.Select(C => ", " + C.Split('=')[1]));
            Db.Execute("INSERT INTO SdTransactions (" + lNames + ") VALUES (" + lValues + ")");
        }

        public static void Reservation(int pID, int pStatusID, DateTime pArrival, DateTime pDeparture, string pMore = "")
        {
            // pMore adds at most one "Column=value" pair; an empty string adds none. Every
            // reservation uses the seeded guest and room and is active.
            Db.Execute("INSERT INTO SdReservations (ReservationID, ContactID, ProductID, ReservationStatusID, DateArrival, DateDepart, IsActive" + (pMore == "" ? "" : ", " + pMore.Split('=')[0]) +
                       ") VALUES (" + pID + ", " + kGuest + ", " + kRoom + ", " + pStatusID + ", " + Sql(pArrival) + ", " + Sql(pDeparture) + ", 1" + (pMore == "" ? "" : ", " + pMore.Split('=')[1]) + ")");
        }

        public static object Scalar(string pSQL)
        {
            // The first column of the first row; it throws if the query returns no rows.
            return Db.Rows(pSQL)[0][0];
        }

        /// <summary>Makes a day-end at pDate through the program, under the next number; returns it.</summary>
        public static int DayEnd(DateTime pDate, bool pIncludeAccomm, int pUserID)
        {
            // One more than the highest recon, or 1 on an empty table via COALESCE.
            int lReconID = 1 + Convert.ToInt32(Scalar("SELECT COALESCE(MAX(SalesReconID), 0) FROM SdSalesRecon"));
            // The bool becomes "True" or "False" in the query. The same user is sent as creator
            // and as active user.
            POS.Pos.Post("UpdateDayEndID", "pReconID=" + lReconID + "&pIncludeAccomm=" + pIncludeAccomm + "&pReconDate=" + Query(pDate) + "&pCreatedUserID=" + pUserID +
                         "&pDoClosingStock=true&pActiveUserID=" + pUserID, new { DoClosingStock = true });
            return lReconID;
        }
    }
}
