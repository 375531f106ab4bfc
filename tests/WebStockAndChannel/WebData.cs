/*
 * Inserts the fixed users, storage area, product types, agent account and rate that the web tests
 * share, once only, and adds stock products and rooms for each test on top. Every helper calls
 * Basics first, so any of them can be the first call in a test.
 */
using System;

namespace Lordalia.Tests.WebStockAndChannel
{
    /// <summary>The rows of WEBController.cs's tests that no action of the file makes: users, a storage area, categories, products, rooms, an agent and its rate.</summary>
    public static class WebData
    {
        /// <summary>
        /// IDs of the shared rows. kChef's row is named Cleo Chef, the name the stock issue log is
        /// checked for.
        /// </summary>
        public const int kBarman = 100001, kChef = 100002, kBar = 100020, kSpirits = 100010, kDouble = 100011, kAgent = 100050, kAgentRate = 100070;
        /// <summary>
        /// Set on the first Basics call in the process, so the fixed rows are inserted only once.
        /// </summary>
        static bool mReady;

        public static void Basics()
        {
            if (mReady)
            {
                return;
            }
            mReady = true;
            Db.EnsureVenue();
            Db.Execute("INSERT INTO SdUsers (UserID, Username, Firstname, Lastname, IsActive) VALUES (" + kBarman + ", 'ben', 'Ben', 'Barman', 1), (" + kChef + ", 'cleo', 'Cleo', 'Chef', 1)");
            Db.Execute("INSERT INTO SdlStorageAreas (AreaID, Name, IsActive) VALUES (" + kBar + ", 'Main bar', 1)");
            Db.Execute("INSERT INTO SdlProductTypes (ProductTypeID, Name, Description, IsActive) VALUES (" + kSpirits + ", 'Spirits', 'Spirits', 1)");
            // The double room type is flagged as accommodation, and rooms made by Room belong to
            // it.
            Db.Execute("INSERT INTO SdlProductTypes (ProductTypeID, Name, Description, IsActive, IsAccommodation, ProductTypeType, Is24Hours, MaxPax) VALUES (" + kDouble + ", 'Double', 'Double room', 1, 1, 0, 1, 2)");
            Db.Execute("INSERT INTO SdAccounts (AccountID, Name, AccountTypeID, IsActive) VALUES (" + kAgent + ", 'Sunny Tours', 2, 1)");
            Db.Execute("INSERT INTO SdlRateNames (RateNameID, Name, Description, IsActive, IsPackage) VALUES (" + kAgentRate + ", 'Agent BB', 'Agent B and B', 1, 0)");
        }

        /// <summary>A stock product of the spirits (sold by volume where pContentML is above 0) with pOnHand (ml or units) in the bar.</summary>
        public static int StockProduct(int pProductID, string pName, int pContentML, decimal pOnHand, decimal pCostPrice)
        {
            Basics();
            // MeasurementTypeID is 1 for volume products and 0 otherwise. SalesQuantity holds the
            // ml per unit, or 1 for unit products: 750 for a bottle, 1 for a lemon.
            Db.Execute("INSERT INTO SdlProducts (ProductID, Name, Description, ProductTypeID, IsActive, StockItem, MeasurementTypeID, SalesQuantity, CostPrice) VALUES (" + pProductID + ", '" + pName + "', '" +
                       pName + "', " + kSpirits + ", 1, 1, " + (pContentML > 0 ? 1 : 0) + ", " + Math.Max(pContentML, 1) + ", " + pCostPrice + ")");
            // All of the stock sits in one row in the bar.
            Db.Execute("INSERT INTO SdlGoodsOnHand (ProductID, StorageAreaID, BalanceAvail, DateTimeReceived) VALUES (" + pProductID + ", " + kBar + ", " + pOnHand + ", GETDATE())");
            return pProductID;
        }

        /// <summary>A room of the double room type.</summary>
        public static int Room(int pProductID)
        {
            Basics();
            Db.Execute("INSERT INTO SdlProducts (ProductID, Name, Description, ProductTypeID, IsActive) VALUES (" + pProductID + ", 'Room " + pProductID + "', 'Room', " + kDouble + ", 1)");
            return pProductID;
        }

        public static decimal OnHand(int pProductID)
        {
            // Sums across every storage area and row, so a product stocked in several rows reports
            // their total.
            return Convert.ToDecimal(Db.Rows("SELECT SUM(BalanceAvail) FROM SdlGoodsOnHand WHERE ProductID = " + pProductID)[0][0]);
        }
    }
}
