using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using SBase;
using SdlUtils.Structs;

namespace SdlUtils
{
    /// <summary>A reservation (SdReservations) with its guests (SxReservationContacts).</summary>
    public partial class SdhReservation
    {
        #region Fields

        public int ReservationID = -1;
        /// <summary>The main guest: the first contact added.</summary>
        public int ContactID = -1;
        public int ProductID = -1;
        public int ReservationStatusID = -1;
        /// <summary>The agent (an account) that made the booking.</summary>
        public int AgentAccountID = -1;
        public DateTime DateArrival;
        public DateTime DateDeparture;
        public short Adults;
        public short Child1;
        public short Child2;
        public short Child3;
        public string Remarks = "";
        /// <summary>The guest was asked whether an agent made the booking.</summary>
        public bool AgentAsked;
        /// <summary>Held aside (the product is taken for the stay).</summary>
        public bool IsTempStorage;
        /// <summary>The group's master reservation where the reservation is in a group (-1 where it is none).</summary>
        public int GroupReservationID = -1;
        /// <summary>The rate that the stay is charged at (-1 for the venue's reservation rate).</summary>
        public int RateNameID = -1;
        public bool IsActive;
        private List<int> mContactIDs = new List<int>();

        #endregion

        #region Constructors

        public SdhReservation()
        {
        }

        /// <summary>The reservation of the ID as stored (an unsaved one where there is none).</summary>
        public SdhReservation(int pReservationID)
        {
            Load(pReservationID);
        }

        #endregion

        #region Public

        /// <summary>Reads the reservation of the ID; false (and the reservation left as it was) where there is none.</summary>
        public bool Load(int pReservationID)
        {
            DataTable lTable = SdlData.GetTable("SELECT * FROM SdReservations WITH (NOLOCK) WHERE ReservationID = " + pReservationID);
            if (lTable.Rows.Count == 0)
            {
                return false;
            }
            DataRow lRow = lTable.Rows[0];
            ReservationID = pReservationID;
            GroupReservationID = idOrNone(lRow, "Group_ReservationID");
            RateNameID = idOrNone(lRow, "RateNameID");
            IsActive = SdlData.GetBool(lRow, "IsActive");
            ContactID = idOrNone(lRow, "ContactID");
            ProductID = idOrNone(lRow, "ProductID");
            ReservationStatusID = idOrNone(lRow, "ReservationStatusID");
            AgentAccountID = idOrNone(lRow, "Agent_AccountID");
            DateArrival = SdlData.GetDate(lRow, "DateArrival");
            DateDeparture = SdlData.GetDate(lRow, "DateDepart");
            Adults = (short)SdlData.GetInt(lRow, "Adults");
            Child1 = (short)SdlData.GetInt(lRow, "Child1");
            Child2 = (short)SdlData.GetInt(lRow, "Child2");
            Child3 = (short)SdlData.GetInt(lRow, "Child3");
            Remarks = SdlData.GetString(lRow, "Remarks");
            AgentAsked = SdlData.GetBool(lRow, "AgentAsked");
            IsTempStorage = SdlData.GetBool(lRow, "TempStorage");
            foreach (DataRow lContact in SdlData.GetTable("SELECT ContactID FROM SxReservationContacts WITH (NOLOCK) WHERE ReservationID = " + pReservationID).Rows)
            {
                mContactIDs.Add(SdlData.GetInt(lContact, "ContactID"));
            }
            return true;
        }

        /// <summary>The reservations that a condition on SdReservations R (and its guest, SdContacts C) picks, by arrival.</summary>
        internal static List<SdhReservation> loadWhere(string pWhere)
        {
            return SdlData.GetTable("SELECT R.ReservationID FROM SdReservations R WITH (NOLOCK) LEFT JOIN " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) ON C.ContactID = R.ContactID " +
                                    "LEFT JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID = R.ProductID WHERE " + pWhere + " ORDER BY R.DateArrival, R.ReservationID")
                          .Rows.Cast<DataRow>().Select(R => new SdhReservation(SdlData.GetInt(R, "ReservationID"))).ToList();
        }

        /// <summary>Who may be charged on the reservation: its guest first, then the guests and accounts added to it (SxReservationBillAccounts).</summary>
        public static List<BillAccount> GetBillingAccounts(int pReservationID)
        {
            List<BillAccount> lAccounts = new List<BillAccount>();
            SdhReservation lReservation = new SdhReservation(pReservationID);
            if (lReservation.ContactID > 0)
            {
                lAccounts.Add(new BillAccount() { ReservationID = pReservationID, ContactID = lReservation.ContactID, Name = SdlContact.GetNameSurname(lReservation.ContactID) });
            }
            foreach (DataRow lRow in SdlData.GetTable("SELECT ReservationBillAccountID, ContactID, AccountID FROM SxReservationBillAccounts WITH (NOLOCK) WHERE ReservationID = " + pReservationID +
                                                      " ORDER BY ReservationBillAccountID").Rows)
            {
                BillAccount lAccount = new BillAccount()
                {
                    ReservationBillAccountID = SdlData.GetInt(lRow, "ReservationBillAccountID"), ReservationID = pReservationID,
                    ContactID = idOrNone(lRow, "ContactID"), AccountID = idOrNone(lRow, "AccountID")
                };
                lAccount.Name = lAccount.AccountID > 0 ? SdlCache.GetAccountName(lAccount.AccountID) : SdlContact.GetNameSurname(lAccount.ContactID);
                lAccounts.Add(lAccount);
            }
            return lAccounts;
        }

        /// <summary>
        /// True where moving the stay from pOldArrivalDate – pOldDepartDate to pNewArrivalDate – pNewDepartureDate would drop
        /// a night whose charge is on an invoice that stands (so the charge may not be taken off).
        /// </summary>
        public static bool CheckInvoiceDates1(int pReservationID, DateTime pNewArrivalDate, DateTime pNewDepartureDate, DateTime pOldArrivalDate, DateTime pOldDepartDate)
        {
            foreach (DataRow lRow in SdlData.GetTable("SELECT T.DateEffective FROM SdTransactions T WITH (NOLOCK) INNER JOIN SxInvoiceTransaction I WITH (NOLOCK) ON I.TransactionID = T.TransactionID " +
                                                      "WHERE I.IsCancelled = 0 AND T.Cancel_TransactionID IS NULL AND T.ReservationID = " + pReservationID).Rows)
            {
                DateTime lNight = SdlData.GetDate(lRow, "DateEffective").Date;
                bool lWasInStay = lNight >= pOldArrivalDate.Date && lNight < pOldDepartDate.Date;
                bool lIsInStay = lNight >= pNewArrivalDate.Date && lNight < pNewDepartureDate.Date;
                if (lWasInStay && !lIsInStay)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Adds a guest to the reservation; the first becomes the main guest.</summary>
        public void AddContact(int pContactID)
        {
            if (!mContactIDs.Contains(pContactID))
            {
                mContactIDs.Add(pContactID);
            }
            if (ContactID <= 0)
            {
                ContactID = pContactID;
            }
        }

        /// <summary>Stores the reservation (a new one gets its ID) and its guests; the user is kept as who made it or who changed it last.</summary>
        public bool Save(int pUserID)
        {
            try
            {
                using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
                {
                    string lValues = "VenueID = " + SdlCache.ActiveVenue.VenueID + ", ProductID = " + SdlBase.SdlDB.SQLSetIdStr(ProductID) + ", ContactID = " + SdlBase.SdlDB.SQLSetIdStr(ContactID) +
                                     ", ReservationStatusID = " + SdlBase.SdlDB.SQLSetIdStr(ReservationStatusID) + ", DateArrival = @DateArrival, DateDepart = @DateDepart" +
                                     ", Adults = " + Adults + ", Child1 = " + Child1 + ", Child2 = " + Child2 + ", Child3 = " + Child3 +
                                     ", Remarks = @Remarks, AgentAsked = " + DatabaseHandler.SQLBoolean(AgentAsked) + ", TempStorage = " + DatabaseHandler.SQLBoolean(IsTempStorage) +
                                     ", Is24Hours = " + DatabaseHandler.SQLBoolean(SdlCache.Is24Hours(ProductID));
                    if (ReservationID > 0)
                    {
                        lDb.CreateCommand("UPDATE SdReservations SET " + lValues + ", ChangedUserID = " + pUserID + " WHERE ReservationID = " + ReservationID, null);
                        addParameters(lDb);
                        lDb.ExecuteNonQuery();
                    }
                    else
                    {
                        ReservationID = PosDb.InsertIdentity("INSERT INTO SdReservations (VenueID, ProductID, ContactID, ReservationStatusID, DateArrival, DateDepart, Adults, Child1, Child2, Child3, Remarks, AgentAsked, TempStorage, Is24Hours, IsActive, DateCreated, CreatedUserID) " +
                                          "VALUES (" + SdlCache.ActiveVenue.VenueID + ", " + SdlBase.SdlDB.SQLSetIdStr(ProductID) + ", " + SdlBase.SdlDB.SQLSetIdStr(ContactID) + ", " +
                                          SdlBase.SdlDB.SQLSetIdStr(ReservationStatusID) + ", @DateArrival, @DateDepart, " + Adults + ", " + Child1 + ", " + Child2 + ", " + Child3 +
                                          ", @Remarks, " + DatabaseHandler.SQLBoolean(AgentAsked) + ", " + DatabaseHandler.SQLBoolean(IsTempStorage) + ", " + DatabaseHandler.SQLBoolean(SdlCache.Is24Hours(ProductID)) + ", 1, GETDATE(), " + pUserID + ")", addParameters);
                    }
                    foreach (int lContactID in mContactIDs)
                    {
                        lDb.CreateCommand("IF NOT EXISTS (SELECT * FROM SxReservationContacts WHERE ReservationID = " + ReservationID + " AND ContactID = " + lContactID + ") " +
                                          "INSERT INTO SxReservationContacts (ReservationID, ContactID) VALUES (" + ReservationID + ", " + lContactID + ")", null);
                        lDb.ExecuteNonQuery();
                    }
                }
                return ReservationID > 0;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                return false;
            }
        }

        /// <summary>Marks the reservations as checked in on the web (SdReservations.WebChecked, with the time).</summary>
        public static bool SetWebChecked(List<int> pResIDs, int pActiveUserID)
        {
            if (pResIDs == null || pResIDs.Count <= 0)
            {
                return false;
            }
            string lIDs = String.Join(",", pResIDs.Select(R => R.ToString()).ToArray());
            bool lDone = PosDb.Execute("UPDATE SdReservations SET WebChecked = " + DatabaseHandler.SQLBoolean(true) + ", WebCheckedDate = GETDATE() WHERE ReservationID IN (" + lIDs + ")") > 0;
            SdlActivityLog.AddActivity("Reservations " + lIDs + " checked in on the web", Enums.ActivityCategory.Reservation, pResIDs[0], pActiveUserID);
            return lDone;
        }

        /// <summary>
        /// Saves the contact's remarks (special requests, SdContacts.Comment); the reservations of the contact not departed yet
        /// whose remarks were the old special request get the new one.
        /// </summary>
        public static bool UpdateContactRemarks(SdlContact pContact, string pOldSpecReq)
        {
            if (PosDb.Execute("UPDATE " + SdlCache.GetSharedTableName("SdContacts") + " SET Comment = " + Utils.SQLString(pContact.Comment, false) + " WHERE ContactID = " + pContact.ContactID) <= 0)
            {
                return false;
            }
            PosDb.Execute("UPDATE SdReservations SET Remarks = " + Utils.SQLString(pContact.Comment, false) + " WHERE ContactID = " + pContact.ContactID + " AND DateDepart >= " +
                          Utils.SQLString(DateTime.Today.ToString("yyyy-MM-dd"), false) + " AND ISNULL(Remarks, '') = " + Utils.SQLString(pOldSpecReq ?? "", false));
            return true;
        }

        /// <summary>
        /// The reservations booked online (through a channel or the website: those with a web reservation number) that
        /// arrive, or were booked where ByDateCreated, in the filter's period; of one channel where ChannelID is set; the
        /// cancelled ones too where IncludeCancelled; SearchText (where given) filters guest names and web numbers.
        /// </summary>
        public static List<Structs.ReservationManagementStruct> LoadOnlineReservations(Structs.ReservationManagementFilterStruct pFilterData)
        {
            string lDate = pFilterData.ByDateCreated ? "R.DateCreated" : "R.DateArrival";
            string lSQL = "SELECT R.ReservationID, R.WebResNumber, R.ChannelID, R.ProductID, R.ReservationStatusID, R.DateArrival, R.DateDepart, R.DateCreated, R.IsActive, " +
                          "ISNULL(C.Firstname, '') + ' ' + ISNULL(C.Lastname, '') AS GuestName FROM SdReservations R WITH (NOLOCK) LEFT JOIN " + SdlCache.GetSharedTableName("SdContacts") +
                          " C ON C.ContactID = R.ContactID WHERE ISNULL(R.WebResNumber, '') <> '' AND " + lDate + " >= '" + pFilterData.FromDate.Date.ToString("yyyy-MM-dd") + "' AND " +
                          lDate + " < '" + pFilterData.ToDate.Date.AddDays(1).ToString("yyyy-MM-dd") + "'" + (pFilterData.ChannelID > 0 ? " AND R.ChannelID = " + pFilterData.ChannelID : "") +
                          (pFilterData.IncludeCancelled ? "" : " AND R.IsActive = 1") + " ORDER BY " + lDate + ", R.ReservationID";
            List<Structs.ReservationManagementStruct> lList = new List<Structs.ReservationManagementStruct>();
            foreach (DataRow lRow in SdlData.GetTable(lSQL).Rows)
            {
                Structs.ReservationManagementStruct lRes = new Structs.ReservationManagementStruct()
                {
                    ReservationID = SdlData.GetInt(lRow, "ReservationID"), WebResNumber = SdlData.GetString(lRow, "WebResNumber"), ChannelID = idOrNone(lRow, "ChannelID"),
                    GuestName = SdlData.GetString(lRow, "GuestName").Trim(), ProductName = SdhProducts.GetProductName(SdlData.GetInt(lRow, "ProductID")),
                    Status = (SdlCache.ReservationStatuses.Find(S => S.ReservationStatusID == SdlData.GetInt(lRow, "ReservationStatusID")) ?? new SdlReservationStatus()).Description,
                    DateArrival = SdlData.GetDate(lRow, "DateArrival"), DateDeparture = SdlData.GetDate(lRow, "DateDepart"), DateCreated = SdlData.GetDate(lRow, "DateCreated"),
                    IsActive = SdlData.GetBool(lRow, "IsActive")
                };
                if (String.IsNullOrEmpty(pFilterData.SearchText) || (lRes.GuestName + " " + lRes.WebResNumber).IndexOf(pFilterData.SearchText, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    lList.Add(lRes);
                }
            }
            return lList;
        }

        #endregion

        #region Private

        private void addParameters(IDatabase pDb)
        {
            pDb.AddParameter("@DateArrival", DbType.DateTime, DateArrival, ParameterDirection.Input);
            pDb.AddParameter("@DateDepart", DbType.DateTime, DateDeparture, ParameterDirection.Input);
            pDb.AddParameter("@Remarks", DbType.String, Remarks ?? "", ParameterDirection.Input);
        }

        private static int idOrNone(DataRow pRow, string pColumn)
        {
            return SdlData.Column(pRow, pColumn) == DBNull.Value ? -1 : SdlData.GetInt(pRow, pColumn);
        }

        #endregion
    }
}
