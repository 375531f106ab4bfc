using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json.Linq;
using SdlUtils;
using TorteBex;

namespace Lordalia.Tests.WebStockReports
{
    /// <summary>The rows the reports of WEBController.StockReports read (IDs from 1400000), and the sheets of the reports the program answers.</summary>
    public static class WebStockReportsData
    {
        /// <summary>
        /// IDs from 1400000 keep these rows apart from the rows of other tests in the shared
        /// database.
        /// </summary>
        public const int kRoomType = 1400001, kRoom = 1400002, kRoom2 = 1400003, kCategory = 1400004, kArea = 1400005, kClerk = 1400006, kPayment = 1400007;
        static bool mBasics;

        /// <summary>The venue, a room type with two rooms, a stock category, a storage area, a user and a payment type.</summary>
        public static void Basics()
        {
            // The rows go in once per process, since a second insert would repeat the keys.
            if (mBasics)
            {
                return;
            }
            mBasics = true;
            Db.EnsureVenue();
            Db.Execute("INSERT INTO SdlProductTypes (ProductTypeID, Name, IsActive, IsAccommodation, ProductTypeType, Is24Hours) VALUES (" + kRoomType + ", 'Suite 14', 1, 1, 0, 0), (" + kCategory + ", 'Cellar 14', 1, 0, 3, 0)");
            Db.Execute("INSERT INTO SdlProducts (ProductID, Name, Description, ProductTypeID, IsActive) VALUES (" + kRoom + ", 'Suite 14A', 'Suite', " + kRoomType + ", 1), (" + kRoom2 + ", 'Suite 14B', 'Suite', " + kRoomType + ", 1)");
            Db.Execute("INSERT INTO SdlStorageAreas (AreaID, Name, IsActive) VALUES (" + kArea + ", 'Store 14', 1)");
            Db.Execute("INSERT INTO SdUsers (UserID, Username, Firstname, Lastname, IsActive) VALUES (" + kClerk + ", 'una', 'Una', 'User', 1)");
            Db.Execute("INSERT INTO SdlPaymentTypes (PaymentTypeID, Name, IsActive) VALUES (" + kPayment + ", 'Card 14', 1)");
            // The inserts bypass SdlCache, so it is reset after them.
            SdlCache.ResetAll();
        }

        /// <summary>A stock product of the stock category.</summary>
        public static void Product(int pID, string pName, string pColumns = "", string pValues = "")
        {
            Basics();
            // pColumns and pValues each start with ", " so that they append to the lists.
            Db.Execute("INSERT INTO SdlProducts (ProductID, Name, Description, ProductTypeID, IsActive, StockItem, MeasurementTypeID, SalesQuantity" + pColumns + ") VALUES (" +
                       pID + ", '" + pName + "', '" + pName + " desc', " + kCategory + ", 1, 1, 0, 1" + pValues + ")");
            SdlCache.ResetAll();
        }

        /// <summary>A reservation (status confirmed unless pColumns sets it) of a guest of its own (the same ID) in a room; pColumns adds ", Column", pValues ", value".</summary>
        public static void Reservation(int pID, int pRoom, string pGuest, DateTime pArrival, DateTime pDeparture, string pColumns = "", string pValues = "")
        {
            Basics();
            // The contact takes the reservation's own ID, which lets tests address it by that ID.
            Db.Execute("INSERT INTO SdContacts (ContactID, Firstname, Lastname, IsActive) VALUES (" + pID + ", '" + pGuest + "', 'Guest', 1)");
            // When pColumns names ReservationStatusID, both the default column and its value 2 are
            // dropped, so the column is never named twice. The two checks must stay alike, or the
            // counts of columns and values would differ.
            Db.Execute("INSERT INTO SdReservations (ReservationID, VenueID, ProductID, ContactID, DateArrival, DateDepart, Adults, DateCreated" + (pColumns.Contains("ReservationStatusID") ? "" : ", ReservationStatusID") + pColumns +
                       ") VALUES (" + pID + ", " + SdlCache.ActiveVenue.VenueID + ", " + pRoom + ", " + pID + ", " + Sql(pArrival) + ", " + Sql(pDeparture) + ", 2, " + Sql(pArrival.AddDays(-10)) +
                       (pColumns.Contains("ReservationStatusID") ? "" : ", 2") + pValues + ")");
        }

        /// <summary>A charge of a product (pPaymentTypeID 0) or a payment on a reservation.</summary>
        public static void Transaction(int pID, int pReservationID, int pProductID, int pPaymentTypeID, decimal pAmount, DateTime pDate)
        {
            // IDs of 0 or less are written as NULL. The amount uses the invariant culture so its
            // decimal point is always ".". Both dates take pDate.
            Db.Execute("INSERT INTO SdTransactions (TransactionID, ReservationID, ProductID, PaymentTypeID, Amount, DateEffective, DateCreated) VALUES (" + pID + ", " + pReservationID + ", " +
                       (pProductID > 0 ? pProductID.ToString() : "NULL") + ", " + (pPaymentTypeID > 0 ? pPaymentTypeID.ToString() : "NULL") + ", " + pAmount.ToString(CultureInfo.InvariantCulture) + ", " + Sql(pDate) + ", " + Sql(pDate) + ")");
        }

        public static string Sql(DateTime pDate)
        {
            // Includes the quotes, ready to place in SQL.
            return "'" + pDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
        }

        public static string Period(DateTime pStartDate, DateTime pEndDate)
        {
            // Has no leading "?" or "&". Callers append further parameters with "&".
            return "pStartDate=" + pStartDate.ToString("yyyy-MM-dd") + "&pEndDate=" + pEndDate.ToString("yyyy-MM-dd");
        }

        /// <summary>The rows of the Excel file that the web host makes of a report the program answered.</summary>
        public static List<string[]> Rows(JToken pReport)
        {
            return FinanceReports.Xl.Rows(pReport.ToObject<Report>());
        }

        public static List<string[]> GetSheet(string pAction, string pQuery)
        {
            return Rows(POS.Pos.Get(pAction, pQuery));
        }

        public static List<string[]> PostSheet(string pAction, string pQuery, object pBody)
        {
            return Rows(POS.Pos.Post(pAction, pQuery, pBody));
        }
    }
}
