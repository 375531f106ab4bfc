using System;
using System.Globalization;

namespace Lordalia.Tests.WebCheckInAndInterfaces
{
    /// <summary>The rows of WEBController.CheckInAndInterfaces's tests that no action of the file makes, put in by SQL (IDs 1000000–1099999).</summary>
    public static class Data
    {
        public const int kUser = 1000001, kRooms = 1000002, kRoom = 1000003, kRoom2 = 1000004, kBar = 1000005, kTax = 1000006, kRate = 1000007, kGuest = 1000008, kGuest2 = 1000009,
                         kAccount = 1000010, kPhone = 1000011, kBeer = 1000012;
        static bool mReady;

        /// <summary>A user, a room type of two rooms, a bar category taxed at 15%, a rate, two guests, an account, a telephone product and a beer.</summary>
        public static void Basics()
        {
            if (mReady)
            {
                return;
            }
            mReady = true;
            Db.EnsureVenue();
            Db.Execute("INSERT INTO SdUsers (UserID, Username, Firstname, Lastname, IsActive) VALUES (" + kUser + ", 'tumi', 'Tumi', 'Ten', 1)");
            Db.Execute("INSERT INTO SdlTaxes (TaxID, Name, Percentage, IsActive) VALUES (" + kTax + ", 'W10 VAT', 15, 1)");
            Db.Execute("INSERT INTO SdlProductTypes (ProductTypeID, Name, Description, IsActive, IsAccommodation, TaxID) VALUES (" + kRooms + ", 'W10 Rooms', 'W10 Rooms', 1, 1, " + kTax + "), (" +
                       kBar + ", 'W10 Bar', 'W10 Bar', 1, 0, " + kTax + ")");
            Db.Execute("INSERT INTO SdlProducts (ProductID, Name, Description, ProductTypeID, IsActive) VALUES (" + kRoom + ", 'W10 R1', 'W10 Room one', " + kRooms + ", 1), (" + kRoom2 + ", 'W10 R2', 'W10 Room two', " +
                       kRooms + ", 1), (" + kPhone + ", 'W10 Calls', 'W10 Telephone calls', " + kBar + ", 1), (" + kBeer + ", 'W10 Beer', 'W10 Lager', " + kBar + ", 1)");
            Db.Execute("INSERT INTO SdlRateNames (RateNameID, Name, Description, IsActive, IsPackage) VALUES (" + kRate + ", 'W10 Rack', 'W10 Rack rate', 1, 0)");
            Db.Execute("INSERT INTO SdContacts (ContactID, Firstname, Lastname, IsActive) VALUES (" + kGuest + ", 'Lerato', 'Tenguest', 1), (" + kGuest2 + ", 'Sipho', 'Tenfriend', 1)");
            Db.Execute("INSERT INTO SdAccounts (AccountID, Name, AccountNumber, IsActive, BlockPOS) VALUES (" + kAccount + ", 'W10 Acme', 'W10ACME', 1, 0)");
        }

        /// <summary>
        /// Puts the tests' stays and lines out of the other tests' way (all tests share one database): the reservations go
        /// inactive and the lines on them, on the accounts or of the products of the range go, so that no day-end check or
        /// month-end of another test takes them.
        /// </summary>
        public static void Tidy()
        {
            string lRange = " BETWEEN 1000000 AND 1099999";
            Db.Execute("DELETE FROM SdTransactions WHERE ReservationID" + lRange + " OR AccountID" + lRange + " OR ProductID" + lRange);
            Db.Execute("UPDATE SdReservations SET IsActive = 0 WHERE ReservationID" + lRange);
        }

        public static string Sql(DateTime pDate)
        {
            return "'" + pDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
        }

        public static string Query(DateTime pDate)
        {
            return pDate.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>A reservation of the guest on a room for two adults; pMore adds "Column=value".</summary>
        public static void Reservation(int pID, int pStatusID, int pRoomID, DateTime pArrival, DateTime pDeparture, string pMore = "")
        {
            Basics();
            Db.Execute("INSERT INTO SdReservations (ReservationID, ContactID, ProductID, ReservationStatusID, DateArrival, DateDepart, Adults, IsActive" + (pMore == "" ? "" : ", " + pMore.Split('=')[0]) +
                       ") VALUES (" + pID + ", " + kGuest + ", " + pRoomID + ", " + pStatusID + ", " + Sql(pArrival) + ", " + Sql(pDeparture) + ", 2, 1" + (pMore == "" ? "" : ", " + pMore.Split('=')[1]) + ")");
        }

        /// <summary>
        /// A sale of the beer (or pProductID; tax 15% held in it) on a reservation or account, effective pDate, marked "W10 line pTag";
        /// pMore adds "Column=value". The line takes the next TransactionID, as the program's own lines do; returns it.
        /// </summary>
        public static int Line(int pTag, int pResID, int pAccountID, decimal pAmount, DateTime pDate, string pMore = "", int pProductID = kBeer)
        {
            Db.Execute("INSERT INTO SdTransactions (ReservationID, AccountID, ProductID, CategoryID, Quantity, UnitPrice, Amount, Tax1ID, Tax1, Comments, DateCreated, DateEffective" +
                       (pMore == "" ? "" : ", " + pMore.Split('=')[0]) + ") VALUES (" + (pResID > 0 ? pResID.ToString() : "NULL") + ", " + (pAccountID > 0 ? pAccountID.ToString() : "NULL") + ", " +
                       pProductID + ", " + kBar + ", 1, " + dec(pAmount) + ", " + dec(pAmount) + ", " + kTax + ", " + dec(Math.Round(pAmount * 15 / 115, 2)) + ", 'W10 line " + pTag + "', " + Sql(pDate) + ", " + Sql(pDate) +
                       (pMore == "" ? "" : ", " + pMore.Split('=')[1]) + ")");
            return Convert.ToInt32(Scalar("SELECT MAX(TransactionID) FROM SdTransactions WHERE Comments = 'W10 line " + pTag + "'"));
        }

        public static string dec(decimal pValue)
        {
            return pValue.ToString(CultureInfo.InvariantCulture);
        }

        public static object Scalar(string pSQL)
        {
            return Db.Rows(pSQL)[0][0];
        }
    }
}
