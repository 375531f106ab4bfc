using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SBase;

namespace SdlUtils
{
    /// <summary>
    /// A quote: what a stay or conference would cost an account. Its lines (SdQuoteTransactions) are held apart from the
    /// transactions, so that they count nowhere until the quote is taken up.
    /// </summary>
    public class SdhQuote
    {
        /// <summary>
        /// Saves a line of a quote for an account: a new line (TransactionID -1) is added and gets its ID in TransactionID,
        /// a stored one is written back. The tax of its product is worked out as for a transaction.
        /// </summary>
        public static bool SaveTransaction(SdhTransaction pTran, int pQuoteID, int pAccountID, int pActiveUserID)
        {
            if (pQuoteID <= 0)
            {
                return false;
            }
            pTran.setTax();
            Action<DatabaseHandlers.DatabaseInterface.IDatabase> lParameters = D =>
            {
                D.AddParameter("@Comments", DbType.String, pTran.Comments ?? "", ParameterDirection.Input);
                D.AddParameter("@DateEffective", DbType.DateTime, pTran.DateEffective, ParameterDirection.Input);
                D.AddParameter("@DateCreated", DbType.DateTime, pTran.DateCreated, ParameterDirection.Input);
            };
            string lValues = "QuoteID=" + pQuoteID + ", AccountID=" + Utils.SQLSetIdStr(pAccountID) + ", ProductID=" + Utils.SQLSetIdStr(pTran.ProductID) + ", LevyID=" + Utils.SQLSetIdStr(pTran.LevyID) +
                             ", RateNameID=" + Utils.SQLSetIdStr(pTran.RateNameID) + ", Quantity=" + pTran.Quantity + ", UnitPrice=" + sqlAmount(pTran.UnitPrice) + ", Amount=" + sqlAmount(pTran.Amount) +
                             ", Tax1=" + sqlAmount(pTran.Tax1) + ", Comments=@Comments, DateEffective=@DateEffective, DateCreated=@DateCreated, UserID=" + pActiveUserID;
            if (pTran.TransactionID <= 0)
            {
                pTran.TransactionID = PosDb.InsertIdentity("INSERT INTO SdQuoteTransactions (QuoteID) VALUES (" + pQuoteID + ")", D => { });
            }
            using (var lDb = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
            {
                lDb.CreateCommand("UPDATE SdQuoteTransactions SET " + lValues + " WHERE QuoteTransactionID=" + pTran.TransactionID, null);
                lParameters(lDb);
                return lDb.ExecuteNonQuery() > 0;
            }
        }

        /// <summary>The lines of a quote, as transactions whose TransactionID is the line's ID.</summary>
        public static List<SdhTransaction> LoadTransactions(int pQuoteID)
        {
            return PosDb.Rows("SELECT QuoteTransactionID, AccountID, ProductID, LevyID, RateNameID, Quantity, UnitPrice, Amount, Tax1, Comments, DateEffective, DateCreated " +
                              "FROM SdQuoteTransactions WITH (NOLOCK) WHERE QuoteID=" + pQuoteID + " ORDER BY DateEffective, QuoteTransactionID",
                (D, R) => new SdhTransaction()
                {
                    TransactionID = D.SQLGetId(R, 0), AccountID = R.IsDBNull(1) ? -1 : D.SQLGetId(R, 1), ProductID = R.IsDBNull(2) ? -1 : D.SQLGetId(R, 2),
                    LevyID = R.IsDBNull(3) ? -1 : D.SQLGetId(R, 3), RateNameID = R.IsDBNull(4) ? -1 : D.SQLGetId(R, 4), Quantity = (short)D.SQLGetId(R, 5),
                    UnitPrice = D.SQLGetDecimal(R, 6), Amount = D.SQLGetDecimal(R, 7), Tax1 = D.SQLGetDecimal(R, 8), Comments = D.SQLGetString(R, 9),
                    DateEffective = D.SQLGetDateTime(R, 10), DateCreated = D.SQLGetDateTime(R, 11), IsCashSale = false
                });
        }

        /// <summary>Takes lines off their quotes; false where none of them was there.</summary>
        public static bool DeleteTransaction(List<int> pIDs)
        {
            if (pIDs == null || pIDs.Count == 0)
            {
                return false;
            }
            return PosDb.Execute("DELETE FROM SdQuoteTransactions WHERE QuoteTransactionID IN (" + String.Join(",", pIDs.Select(I => I.ToString()).ToArray()) + ")") > 0;
        }

        static string sqlAmount(decimal pAmount)
        {
            return pAmount.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>A room that a quote may offer.</summary>
        public class SdhQuoteAccommRoom
        {
            public int ProductID;
            public string Name = "";
            public int ProductTypeID;
            public string ProductTypeName = "";
            public int MaxPax;
        }

        /// <summary>
        /// The active rooms that are not hidden of the active room types that are not ghost rooms, let by the night (24 hours)
        /// where p24HourRooms, else by the hour; by type and name.
        /// </summary>
        public static List<SdhQuoteAccommRoom> GetQuoteAccommodationRooms(bool p24HourRooms)
        {
            return (from T in SdlCache.ProductTypes
                    where T.IsActive && T.IsAccommodation && !T.IsGhostRoom && T.Is24Hours == p24HourRooms
                    from P in SdlCache.Products
                    where P.ProductTypeID == T.ProductTypeID && P.IsActive && !P.IsHidden
                    orderby T.Name, P.Name
                    select new SdhQuoteAccommRoom() { ProductID = P.ProductID, Name = P.Name, ProductTypeID = T.ProductTypeID, ProductTypeName = T.Name, MaxPax = T.MaxPax }).ToList();
        }
    }
}
