using System;
using Newtonsoft.Json.Linq;
using Xunit;
using static Lordalia.Tests.POS.Pos;
using static Lordalia.Tests.Web02.Web02Data;

namespace Lordalia.Tests.Web02
{
    /// <summary>Issue 10: what the accounting package answers about the documents it took.</summary>
    [Collection("Program")]
    public class AccountingTests
    {
        [Fact]
        public void AccountingPackageIDsKeptOnlyForDocumentsOfTheProgram()
        {
            int lRes = Reservation(Room(7), Mar(28), Mar(29));
            int lID = (int)Post("SaveNewTransaction", "pAccountID=-1&pResID=" + lRes + "&pProductID=" + kBreakfast + "&pPaymentID=-1&pIsCashSale=false&" + kBy, Obj("Amount", 120))["TransactionID"];
            JObject lAnswer = Obj("Documents", new JArray(Obj("TransactionID", lID, "AccountingID", "XERO-210")));
            Assert.Equal("SuccessFully Updated", (string)Post("UpdateAccountingData", "", lAnswer));
            lAnswer["Documents"][0]["AccountingID"] = "XERO-210B";
            Post("UpdateAccountingData", "", lAnswer);
            Assert.Equal("XERO-210B", Scalar("SELECT AccountingID FROM SdAccountingReferences WHERE TransactionID = " + lID));
            Assert.Single(Db.Rows("SELECT AccountingID FROM SdAccountingReferences WHERE TransactionID = " + lID));
            lAnswer["Documents"][0]["TransactionID"] = 299999;
            Assert.StartsWith("Document", (string)Post("UpdateAccountingData", "", lAnswer));
            Assert.Equal("No documents were sent.", (string)Post("UpdateAccountingData", "", new JObject()));
        }
    }
}
