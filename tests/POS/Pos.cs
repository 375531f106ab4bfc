/*
 * Drives the POS part of the running program for the tests. Get and Post send a request to an
 * action under the web path of ProgramFixture.Address, turn the answer into JSON, and throw on any
 * non-success status. Basics inserts, once per process, the waiter, two product categories, two
 * products and a terminal under the fixed IDs that tests share through the constants. Tab and
 * Charge then call the POS library directly to open tabs and charge products on them, and Scalar
 * reads one cell for assertions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SdlUtils;
using StandalonePOS;

namespace Lordalia.Tests.POS
{
    /// <summary>Calls the program's POS actions over HTTP, and makes the rows that no program screen here makes.</summary>
    public static class Pos
    {
        /// <summary>
        /// Shared by all calls. Requests block on .Result, so the 180-second timeout bounds how
        /// long a test waits on one action.
        /// </summary>
        static readonly HttpClient mClient = new HttpClient() { Timeout = TimeSpan.FromSeconds(180) };
        /// <summary>
        /// Set once Basics has inserted its rows, so later calls return at once instead of
        /// inserting the same fixed IDs again.
        /// </summary>
        static bool mBasics;
        /// <summary>
        /// Fixed IDs of the rows that Basics inserts: kDrinks and kFood are product types used as
        /// categories, kCola and kBurger are products, and kTerminal is the terminal whose number
        /// is 'T1'.
        /// </summary>
        public const int kUser = 501, kDrinks = 510, kFood = 511, kCola = 1501, kBurger = 1502, kTerminal = 520;

        public static JToken Get(string pAction, string pQuery = "")
        {
            return answer(mClient.GetAsync(url(pAction, pQuery)).Result);
        }

        public static JToken Post(string pAction, string pQuery, object pBody)
        {
            // A JToken body is sent as its own compact JSON. Anything else goes through
            // JsonConvert, so anonymous objects, arrays and dictionaries become JSON objects or
            // arrays.
            return answer(mClient.PostAsync(url(pAction, pQuery), new StringContent(pBody is JToken ? ((JToken)pBody).ToString(Formatting.None) : JsonConvert.SerializeObject(pBody), Encoding.UTF8, "application/json")).Result);
        }

        static string url(string pAction, string pQuery)
        {
            // '?' is added only when the query is not empty. Callers pass the query already
            // URL-encoded, as in 'pName=Remote%20room'.
            return ProgramFixture.Address + "/LordaliaServer/WEB/" + pAction + (pQuery.Length > 0 ? "?" + pQuery : "");
        }

        static JToken answer(HttpResponseMessage pResponse)
        {
            // The body is read before the status check, so a failure's message text goes into the
            // exception.
            string lText = pResponse.Content.ReadAsStringAsync().Result;
            if (!pResponse.IsSuccessStatusCode)
            {
                throw new Exception(pResponse.StatusCode + " " + lText);
            }
            // An empty body gives null rather than a parse error. Any other body must be valid
            // JSON, so a bare number or true parses as a JValue.
            return lText.Length == 0 ? null : JToken.Parse(lText);
        }

        /// <summary>A venue, a waiter, two categories (food plate-controlled), two products, a terminal that prints them.</summary>
        public static void Basics()
        {
            if (mBasics)
            {
                return;
            }
            Db.EnsureVenue();
            // The waiter's username 'anna' is what payout listings report as UserName, and the
            // waiter starts with a float of 100.
            Db.Execute("INSERT INTO SdUsers (UserID, Username, Firstname, Lastname, IsActive, AuthApps, FloatAmount) VALUES (" + kUser + ", 'anna', 'Anna', 'Waiter', 1, 2, 100)");
            Db.Execute("INSERT INTO SdlProductTypes (ProductTypeID, Name, Description, IsActive, PlateControl) VALUES (" + kDrinks + ", 'Drinks', 'Drinks', 1, 0)");
            // Food differs from Drinks only by PlateControl 1.
            Db.Execute("INSERT INTO SdlProductTypes (ProductTypeID, Name, Description, IsActive, PlateControl) VALUES (" + kFood + ", 'Food', 'Food', 1, 1)");
            Db.Execute("INSERT INTO SdlProducts (ProductID, Name, Description, ProductTypeID, IsActive) VALUES (" + kCola + ", 'Cola', 'Cola 330ml', " + kDrinks + ", 1)");
            Db.Execute("INSERT INTO SdlProducts (ProductID, Name, Description, ProductTypeID, IsActive) VALUES (" + kBurger + ", 'Burger', 'Beef burger', " + kFood + ", 1)");
            Db.Execute("INSERT INTO SdPosTerminals (PosTerminalID, TerminalNo, TerminalName, Printer, PrintRaw) VALUES (" + kTerminal + ", 'T1', 'Bar till', 'Bar', 1)");
            // Each category is linked to storage area 1, the area that Charge draws from, and to
            // its own printer: drinks to 'Bar' and food to 'Kitchen'.
            Db.Execute("INSERT INTO SxPosTerminalCategories (PosTerminalID, CategoryID, StorageAreaID, Printer) VALUES (" + kTerminal + ", " + kDrinks + ", 1, 'Bar')");
            Db.Execute("INSERT INTO SxPosTerminalCategories (PosTerminalID, CategoryID, StorageAreaID, Printer) VALUES (" + kTerminal + ", " + kFood + ", 1, 'Kitchen')");
            // Cached lookups are cleared so the library sees the new rows.
            SdlCache.ResetAll();
            mBasics = true;
        }

        /// <summary>A new tab of the waiter (the library's CreateTable).</summary>
        public static int Tab(string pName)
        {
            Basics();
            // OpenTerminalID 'T1' is the TerminalNo of the terminal that Basics inserts.
            SdhPosTab lTab = new SdhPosTab() { Name = pName, UserID = kUser, Covers = 2, OpenTerminalID = "T1" };
            // A refusal from CreateTable surfaces as an exception carrying the library's message.
            StandalonePOS.Tables.CreateTableStruct lCreated = StandalonePOS.Tables.CreateTable(lTab, false, kUser);
            if (!lCreated.Response)
            {
                throw new Exception(lCreated.ResponseMsg);
            }
            return lCreated.Table.PosTabID;
        }

        /// <summary>Charges a product to a tab (the library's ChargePOSTransactionProduct); returns the line's ID.</summary>
        public static int Charge(int pPosTabID, int pProductID, int pQty, decimal pPrice)
        {
            // Cleared first so the product and any rows the test has inserted since are read
            // fresh.
            SdlCache.ResetAll();
            SdhProduct lProduct = SdlCache.GetProduct(pProductID);
            // The category comes from the product's own ProductTypeID. pPrice is the line's total,
            // not the unit price: the tests charge 2 colas at 60 and then pay exactly 60.
            Transactions.POSChargeResponse lCharged = Transactions.ChargePOSTransactionProduct(new Transactions.POSProductChargeStruct()
            {
                PosTabID = pPosTabID, ProductID = pProductID, CategoryID = lProduct.ProductTypeID, Product = lProduct, Qty = pQty, Price = pPrice,
                ModifierList = new List<Transactions.ModifierDetailsStruct>(), ActiveUserID = kUser, StorageAreaID = 1, TranComment = "",
                Terminal = new Terminal.POSTerminal() { RateNameID = -1, TerminalNo = "T1" }
            });
            if (!lCharged.Saved)
            {
                throw new Exception("Not charged");
            }
            // TransID is the new SdTransactions line, which tests then query, void, split or swop.
            return lCharged.TransID;
        }

        public static object Scalar(string pSQL)
        {
            List<object[]> lRows = Db.Rows(pSQL);
            // A query with no rows gives null instead of throwing; only the first column of the
            // first row is read.
            return lRows.Count == 0 ? null : lRows[0][0];
        }
    }
}
