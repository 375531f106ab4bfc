using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using SBase;
using SdlUtils.Enums;
using SdlUtils.PmsInvoice;
using SdlUtils.Structs;

namespace SdlUtils
{
    /// <summary>
    /// A quote, or a waitlist entry (SdQuotes): rooms (products) asked for a stay, for a contact or an account, priced
    /// under a rate name. Its charges are lines of SdTransactions that name the quote (QuoteID); when the quote becomes
    /// a reservation (one a room, a group where there are more), they move to its folio.
    /// </summary>
    public partial class SdhQuote
    {
        public int QuoteID = -1;
        public bool IsWaitlist;
        public int ContactID = -1;
        public int AccountID = -1;
        public int RateNameID = -1;
        public DateTime DateArrival;
        public DateTime DateDeparture;
        public short Adults;
        public short Child1;
        public short Child2;
        public short Child3;
        public List<int> ProductIDs = new List<int>();
        public string GroupName = "";
        public string Remarks = "";
        /// <summary>The reservation the quote became (the group's master), -1 while it is a quote.</summary>
        public int ReservationID = -1;

        public SdhQuote()
        {
        }

        /// <summary>The quote of the ID (QuoteID stays -1 where there is none).</summary>
        public SdhQuote(int pQuoteID)
        {
            DataTable lTable = SdlData.GetTable("SELECT * FROM SdQuotes WITH (NOLOCK) WHERE QuoteID = " + pQuoteID);
            if (lTable.Rows.Count == 0)
            {
                return;
            }
            DataRow lRow = lTable.Rows[0];
            QuoteID = pQuoteID;
            IsWaitlist = SdlData.GetBool(lRow, "IsWaitlist");
            ContactID = idOrNone(lRow, "ContactID");
            AccountID = idOrNone(lRow, "AccountID");
            RateNameID = idOrNone(lRow, "RateNameID");
            DateArrival = SdlData.GetDate(lRow, "DateArrival");
            DateDeparture = SdlData.GetDate(lRow, "DateDepart");
            Adults = (short)SdlData.GetInt(lRow, "Adults");
            Child1 = (short)SdlData.GetInt(lRow, "Child1");
            Child2 = (short)SdlData.GetInt(lRow, "Child2");
            Child3 = (short)SdlData.GetInt(lRow, "Child3");
            string lProducts = SdlData.GetString(lRow, "ProductIDs");
            ProductIDs = lProducts.Length > 0 ? lProducts.Split(',').Select(Int32.Parse).ToList() : new List<int>();
            GroupName = SdlData.GetString(lRow, "GroupName");
            Remarks = SdlData.GetString(lRow, "Remarks");
            ReservationID = idOrNone(lRow, "ReservationID");
        }

        /// <summary>The quote of the ID as the application pCurrentApp (the front desk or conferences) reads it: both read the same quote.</summary>
        public SdhQuote(int pQuoteID, ShAppTypes pCurrentApp) : this(pQuoteID)
        {
        }

        /// <summary>Stores the quote (a new one gets its ID); false where it has no room, no guest or account, or its departure is before its arrival.</summary>
        public bool Save()
        {
            if (ProductIDs == null || ProductIDs.Count == 0 || (ContactID <= 0 && AccountID <= 0) || DateDeparture.Date < DateArrival.Date)
            {
                return false;
            }
            try
            {
                string lIDs = SdlBase.SdlDB.SQLSetIdStr(ContactID) + ", " + SdlBase.SdlDB.SQLSetIdStr(AccountID) + ", " + SdlBase.SdlDB.SQLSetIdStr(RateNameID);
                if (QuoteID > 0)
                {
                    using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
                    {
                        lDb.CreateCommand("UPDATE SdQuotes SET IsWaitlist = " + DatabaseHandler.SQLBoolean(IsWaitlist) + ", ContactID = " + SdlBase.SdlDB.SQLSetIdStr(ContactID) +
                                          ", AccountID = " + SdlBase.SdlDB.SQLSetIdStr(AccountID) + ", RateNameID = " + SdlBase.SdlDB.SQLSetIdStr(RateNameID) +
                                          ", DateArrival = @DateArrival, DateDepart = @DateDepart, Adults = " + Adults + ", Child1 = " + Child1 + ", Child2 = " + Child2 + ", Child3 = " + Child3 +
                                          ", ProductIDs = @ProductIDs, GroupName = @GroupName, Remarks = @Remarks, ReservationID = " + SdlBase.SdlDB.SQLSetIdStr(ReservationID) +
                                          ", IsActive = " + DatabaseHandler.SQLBoolean(ReservationID <= 0) + " WHERE QuoteID = " + QuoteID, null);
                        addParameters(lDb);
                        return lDb.ExecuteNonQuery() == 1;
                    }
                }
                QuoteID = PosDb.InsertIdentity("INSERT INTO SdQuotes (IsWaitlist, ContactID, AccountID, RateNameID, DateArrival, DateDepart, Adults, Child1, Child2, Child3, ProductIDs, GroupName, Remarks) VALUES (" +
                                               DatabaseHandler.SQLBoolean(IsWaitlist) + ", " + lIDs + ", @DateArrival, @DateDepart, " + Adults + ", " + Child1 + ", " + Child2 + ", " + Child3 +
                                               ", @ProductIDs, @GroupName, @Remarks)", addParameters);
                return QuoteID > 0;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.EXCEPTION);
                throw new Exception("Could not save the quote", ex);
            }
        }

        /// <summary>
        /// Makes the quote a reservation: one a room (a group under the first where there are more), each free for the stay.
        /// The quote's lines move to each room's reservation (all to the group's master where pChargeMaster); a room the
        /// quote has not charged has its stay charged now. Returns the (master) reservation's ID; -1 where the quote is unknown,
        /// already a reservation, or a room is taken.
        /// </summary>
        public static int ConvertToReservation(SdhQuote pQuote, int pActiveUserID, string pActiveTerminalID, bool pChargeMaster)
        {
            SdhQuote lQuote = pQuote == null || pQuote.QuoteID <= 0 ? null : new SdhQuote(pQuote.QuoteID);
            if (lQuote == null || lQuote.QuoteID <= 0 || lQuote.ReservationID > 0 || lQuote.ProductIDs.Count == 0 ||
                lQuote.ProductIDs.Any(P => SdlCache.ActiveVenue.CountReservationsOnProduct(lQuote.DateArrival, lQuote.DateDeparture, "", "", P, -1) > 0))
            {
                return -1;
            }
            int lMasterID = -1;
            foreach (int lProductID in lQuote.ProductIDs)
            {
                SdhReservation lRes = new SdhReservation()
                {
                    ProductID = lProductID, DateArrival = lQuote.DateArrival, DateDeparture = lQuote.DateDeparture, Adults = lQuote.Adults, Child1 = lQuote.Child1, Child2 = lQuote.Child2,
                    Child3 = lQuote.Child3, ReservationStatusID = (int)ResStatus.Confirmed, Remarks = lQuote.Remarks, AgentAccountID = lQuote.AccountID,
                    GroupName = lQuote.ProductIDs.Count > 1 ? lQuote.GroupName : "", GroupReservationID = lMasterID
                };
                if (lQuote.ContactID > 0)
                {
                    lRes.AddContact(lQuote.ContactID);
                }
                if (!lRes.Save(pActiveUserID))
                {
                    return -1;
                }
                if (lMasterID <= 0)
                {
                    lMasterID = lRes.ReservationID;
                    if (lQuote.ProductIDs.Count > 1)
                    {
                        lRes.GroupReservationID = lMasterID;
                        lRes.Save(pActiveUserID);
                    }
                }
                int lFolioID = pChargeMaster ? lMasterID : lRes.ReservationID;
                string lOriginal = lFolioID != lRes.ReservationID ? lRes.ReservationID.ToString() : "NULL";
                if (PosDb.Execute("UPDATE SdTransactions SET ReservationID = " + lFolioID + ", OriginalReservationID = " + lOriginal + " WHERE QuoteID = " + lQuote.QuoteID +
                                  " AND ReservationID IS NULL AND (ProductID = " + lProductID + " OR Room_ProductID = " + lProductID + ")") == 0)
                {
                    new SdhTransactionGenerate(pActiveTerminalID).ChargeReservation(new ChargeInfo() { ReservationID = lRes.ReservationID, RateNameID = lQuote.RateNameID }, pActiveUserID, true, false);
                    PosDb.Execute("UPDATE SdTransactions SET ReservationID = " + lFolioID + ", OriginalReservationID = " + lOriginal + " WHERE ReservationID = " + lRes.ReservationID + " AND Cancel_TransactionID IS NULL");
                }
            }
            PosDb.Execute("UPDATE SdTransactions SET ReservationID = " + lMasterID + " WHERE QuoteID = " + lQuote.QuoteID + " AND ReservationID IS NULL");
            lQuote.ReservationID = lMasterID;
            lQuote.Save();
            SdlActivityLog.AddActivity("User converted " + (lQuote.IsWaitlist ? "waitlist" : "quote") + " # " + lQuote.QuoteID + " to reservation # " + lMasterID, ActivityCategory.Reservation, lMasterID, pActiveUserID);
            return lMasterID;
        }

        /// <summary>Puts another product in the place of one on the quote: its rooms and its lines not cancelled; false where the quote has no such product.</summary>
        public static bool ChangeQuoteTransID(int pQuoteID, int pOldProductID, int pNewProductID)
        {
            SdhQuote lQuote = new SdhQuote(pQuoteID);
            SdhProduct lNew = SdlCache.GetProduct(pNewProductID);
            if (lQuote.QuoteID <= 0 || lNew == null)
            {
                return false;
            }
            int lLines = PosDb.Execute("UPDATE SdTransactions SET ProductID = " + pNewProductID + ", CategoryID = " + lNew.ProductTypeID + ", Comments = " + Utils.SQLString(lNew.Description, false) +
                                       " WHERE QuoteID = " + pQuoteID + " AND ProductID = " + pOldProductID + " AND Cancel_TransactionID IS NULL");
            PosDb.Execute("UPDATE SdTransactions SET Room_ProductID = " + pNewProductID + " WHERE QuoteID = " + pQuoteID + " AND Room_ProductID = " + pOldProductID);
            if (lQuote.ProductIDs.Contains(pOldProductID))
            {
                lQuote.ProductIDs[lQuote.ProductIDs.IndexOf(pOldProductID)] = pNewProductID;
                lQuote.Save();
                return true;
            }
            return lLines > 0;
        }

        /// <summary>
        /// Saves a line of a quote (pQuoteID) for an account: a transaction of the quote, on no folio until the quote becomes a
        /// reservation. A new line (TransactionID -1) is added, a stored one written back; its tax is its product's.
        /// </summary>
        public static bool SaveTransaction(SdhTransaction pTran, int pQuoteID, int pAccountID, int pActiveUserID)
        {
            if (pQuoteID <= 0)
            {
                return false;
            }
            pTran.QuoteID = pQuoteID;
            pTran.ReservationID = -1;
            pTran.setTax();
            if (pTran.TransactionID > 0)
            {
                pTran.AccountID = pAccountID;
                return pTran.EditTransaction("", pActiveUserID);
            }
            return pTran.SaveNew(pAccountID, -1, -1, -1, false, pActiveUserID);
        }

        /// <summary>The lines of a quote that stand and are on no folio yet.</summary>
        public static List<SdhTransaction> LoadTransactions(int pQuoteID)
        {
            return new SdhTransaction().LoadTransactions(" WHERE QuoteID = " + pQuoteID + " AND ReservationID IS NULL AND Cancel_TransactionID IS NULL ORDER BY DateEffective, TransactionID");
        }

        /// <summary>Takes lines off their quotes (those on no folio yet); false where none of them was there.</summary>
        public static bool DeleteTransaction(List<int> pIDs)
        {
            if (pIDs == null || pIDs.Count == 0)
            {
                return false;
            }
            return PosDb.Execute("DELETE FROM SdTransactions WHERE QuoteID IS NOT NULL AND ReservationID IS NULL AND TransactionID IN (" + String.Join(",", pIDs.Select(I => I.ToString()).ToArray()) + ")") > 0;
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

        private void addParameters(IDatabase pDb)
        {
            pDb.AddParameter("@DateArrival", DbType.DateTime, DateArrival, ParameterDirection.Input);
            pDb.AddParameter("@DateDepart", DbType.DateTime, DateDeparture, ParameterDirection.Input);
            pDb.AddParameter("@ProductIDs", DbType.String, String.Join(",", (ProductIDs ?? new List<int>()).Select(P => P.ToString()).ToArray()), ParameterDirection.Input);
            pDb.AddParameter("@GroupName", DbType.String, GroupName ?? "", ParameterDirection.Input);
            pDb.AddParameter("@Remarks", DbType.String, Remarks ?? "", ParameterDirection.Input);
        }

        private static int idOrNone(DataRow pRow, string pColumn)
        {
            return SdlData.Column(pRow, pColumn) == DBNull.Value ? -1 : SdlData.GetInt(pRow, pColumn);
        }
    }
}
