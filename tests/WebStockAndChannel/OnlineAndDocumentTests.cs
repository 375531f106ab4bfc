/*
 * Drives the web actions for online orders, HTML-to-PDF conversion and the exported and invoiced
 * checks through Post, seeding rows with StockProduct and Db and reading the outcome back from the
 * tables. Each test keeps to its own 1003xx IDs so its rows stay apart from those of other tests.
 */
using System;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;
using static Lordalia.Tests.POS.Pos;
using static Lordalia.Tests.WebStockAndChannel.WebData;

namespace Lordalia.Tests.WebStockAndChannel
{
    /// <summary>Online orders, documents to PDF and the export and invoice checks through WEBController.cs's actions.</summary>
    [Collection("Program")]
    public class OnlineAndDocumentTests
    {
        [Fact]
        public void OnlineOrderIsSavedAndOpenedOnceAsAPosTable()
        {
            int lLemon = StockProduct(100311, "Lemon 311", 0, 5, 3);
            JObject lOrder = new JObject() { { "CustomerName", "Lee Park" }, { "Comments", "Collect 18:00" },
                                             { "Items", new JArray(new JObject() { { "ProductID", lLemon }, { "Quantity", 3 }, { "UnitPrice", 15 }, { "Comment", "sliced" } }) } };
            int lOrderID = (int)Post("SaveOnlineOrder", "", lOrder);
            Assert.True(lOrderID > 0);
            // The order saved above returns its new ID; the same order pointing at product 199999,
            // which no test creates, is refused with -1.
            lOrder["Items"][0]["ProductID"] = 199999;
            Assert.Equal(-1, (int)Post("SaveOnlineOrder", "", lOrder));

            // The POS table is named from the order number and customer. Asking twice gives the
            // same name, and the join below finds a single transaction line, so the order is
            // opened only once.
            string lTable = (string)Post("CreateOnlineOrderPOSTable", "", new JObject() { { "OrderID", lOrderID } });
            Assert.Equal("Online #" + lOrderID + " Lee Park", lTable);
            Assert.Equal(lTable, (string)Post("CreateOnlineOrderPOSTable", "", new JObject() { { "OrderID", lOrderID } }));
            object[] lLine = Db.Rows("SELECT T.Quantity, T.Amount, T.POSComment FROM SdTransactions T INNER JOIN SdOnlineOrders O ON O.PosTabID = T.PosTabID WHERE O.OrderID = " + lOrderID).Single();
            // The line carries the order's quantity, its amount 3 × 15 = 45 and the item comment.
            Assert.Equal("3/45/sliced", lLine[0] + "/" + Convert.ToDecimal(lLine[1]).ToString("0.##") + "/" + lLine[2]);
            // An order that does not exist gives an empty name.
            Assert.Equal("", (string)Post("CreateOnlineOrderPOSTable", "", new JObject() { { "OrderID", 199999 } }));
        }

        [Fact]
        public void HtmlDocumentBecomesAPdfOfItsText()
        {
            byte[] lPdf = Convert.FromBase64String((string)Post("ConvertHTMLDocumentToPDF", "", new JObject() { { "Name", "Confirmation" },
                { "HTMLText", "<html><head><style>p{color:red}</style></head><body><h1>Booking confirmed</h1><p>Dear Ms &amp; Mr (Smith)</p></body></html>" } }));
            // Code page 1252 maps each byte to one character, so string positions equal byte
            // offsets, which the xref check below relies on.
            string lText = Encoding.GetEncoding(1252).GetString(lPdf);
            Assert.StartsWith("%PDF-1.4", lText);
            Assert.Contains("(Booking confirmed) Tj", lText);
            // The &amp; entity comes out as a plain ampersand, and the parentheses are escaped
            // with backslashes as PDF string literals require.
            Assert.Contains("(Dear Ms & Mr \\(Smith\\)) Tj", lText);
            // Text inside the style element is not drawn.
            Assert.DoesNotContain("color:red", lText);
            // Skips the nine letters of startxref and its line break to read the byte offset on
            // the next line; the cross-reference table must start at exactly that offset.
            int lXref = Int32.Parse(lText.Substring(lText.LastIndexOf("startxref") + 10).Split('\n')[0]);
            Assert.StartsWith("xref", lText.Substring(lXref));
        }

        [Fact]
        public void ExportedAndInvoicedTransactionsAreNamed()
        {
            // 100321 has an export ID; 100322 and 100323 have none.
            Db.Execute("INSERT INTO SdTransactions (TransactionID, Amount, Quantity, Pastel_ExportID) VALUES (100321, 10, 1, 7), (100322, 10, 1, NULL), (100323, 10, 1, NULL)");
            Db.Execute("INSERT INTO SdInvoices (InvoiceID, Amount, IsCancelled) VALUES (100324, 10, 0), (100325, 10, 1)");
            // 100322 is linked to the live invoice 100324, and 100323 to the cancelled invoice
            // 100325.
            Db.Execute("INSERT INTO SxInvoiceTransaction (InvoiceID, TransactionID, Amount, IsCancelled) VALUES (100324, 100322, 10, 0), (100325, 100323, 10, 0)");
            JArray lIDs = new JArray(100321, 100322, 100323);
            // Only the exported ID comes back, and only the transaction on an uncancelled invoice
            // counts as invoiced.
            Assert.Equal(new[] { 100321 }, Post("TransactionsExported", "", lIDs).Select(T => (int)T));
            Assert.Equal(new[] { 100322 }, Post("IsAllInvoiced", "", lIDs).Select(T => (int)T));
        }
    }
}
