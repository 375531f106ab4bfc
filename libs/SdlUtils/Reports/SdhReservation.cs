using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using System.Linq;
using SBase;
using SdlUtils.Enums;
using SdlUtils.PmsInvoice;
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
        public string GroupName = "";
        public bool IsActive = true;
        public bool NoShow;
        /// <summary>The guest's currency (SdlCurrencyCodes) and the rate of exchange the stay is quoted at, and when it was set.</summary>
        public int CurrencyNumber = -1;
        public decimal CurrencyRate = 1;
        public DateTime CurrencyDateTime;
        /// <summary>The business source (SdlReferals).</summary>
        public int ReferalID = -1;
        public decimal DepositAmount;
        public DateTime DepositDueDate;
        private List<int> mContactIDs = new List<int>();

        #endregion

        #region Constructors

        public SdhReservation()
        {
        }

        /// <summary>The reservation of the ID as stored (an unsaved one where there is none).</summary>
        public SdhReservation(int pReservationID)
        {
            // Where no row exists, Load leaves ReservationID at -1. Callers tell an unknown
            // reservation by ReservationID <= 0.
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
            GroupName = SdlData.GetString(lRow, "GroupName");
            NoShow = SdlData.GetBool(lRow, "NoShow");
            CurrencyNumber = idOrNone(lRow, "CurrencyNumber");
            // A NULL rate reads as 1, the field's default, and not as 0.
            CurrencyRate = SdlData.Column(lRow, "CurrencyRate") == DBNull.Value ? 1 : SdlData.GetDecimal(lRow, "CurrencyRate");
            CurrencyDateTime = SdlData.GetDate(lRow, "CurrencyDateTime");
            ReferalID = idOrNone(lRow, "ReferalID");
            DepositAmount = SdlData.GetDecimal(lRow, "DepositAmount");
            DepositDueDate = SdlData.GetDate(lRow, "DepositDueDate");
            foreach (DataRow lContact in SdlData.GetTable("SELECT ContactID FROM SxReservationContacts WITH (NOLOCK) WHERE ReservationID = " + pReservationID).Rows)
            {
                mContactIDs.Add(SdlData.GetInt(lContact, "ContactID"));
            }
            return true;
        }

        /// <summary>The reservations that a condition on SdReservations R (and its guest, SdContacts C) picks, by arrival.</summary>
        internal static List<SdhReservation> loadWhere(string pWhere)
        {
            // The LEFT JOINs to C and P are there only so that pWhere can test guest and product
            // columns. Each ID is then read in full through the constructor. Ordering by ID after
            // arrival keeps same-day arrivals in a stable order.
            return SdlData.GetTable("SELECT R.ReservationID FROM SdReservations R WITH (NOLOCK) LEFT JOIN " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) ON C.ContactID = R.ContactID " +
                                    "LEFT JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID = R.ProductID WHERE " + pWhere + " ORDER BY R.DateArrival, R.ReservationID")
                          .Rows.Cast<DataRow>().Select(R => new SdhReservation(SdlData.GetInt(R, "ReservationID"))).ToList();
        }

        /// <summary>Who may be charged on the reservation: its guest first, then the guests and accounts added to it (SxReservationBillAccounts).</summary>
        public static List<BillAccount> GetBillingAccounts(int pReservationID)
        {
            List<BillAccount> lAccounts = new List<BillAccount>();
            SdhReservation lReservation = new SdhReservation(pReservationID);
            // The main guest is listed only where the reservation has one. An unknown reservation
            // gives just the rows of SxReservationBillAccounts.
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
                // Where a row holds both an account and a contact, the account's name is the one
                // shown.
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
                // Nights are half-open: the arrival day counts and the departure day does not. For
                // a stay from the 1st to the 4th (nights 1–3) moved to the 2nd–4th, night 1 falls
                // out, and this returns true if night 1 has a standing invoiced line.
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
            // Only the first guest added becomes the main guest. Later additions never replace a
            // ContactID already set.
            if (ContactID <= 0)
            {
                ContactID = pContactID;
            }
        }

        /// <summary>The guests added with whether each has an account of their own on the reservation (SxReservationContacts.HaveAccount).</summary>
        private Dictionary<int, bool> mHaveAccount = new Dictionary<int, bool>();

        /// <summary>Adds a guest to the reservation, with or without an account of their own on it.</summary>
        public void AddContact(int pContactID, bool pHaveAccount)
        {
            AddContact(pContactID);
            // Adding the same guest again overwrites the flag, so the last call wins.
            mHaveAccount[pContactID] = pHaveAccount;
        }

        /// <summary>True where the reservation is a conference booking (SdReservations.IsConference).</summary>
        public static bool IsConferenceReservation(int pResID)
        {
            return Utils.CountRows("SdReservations", "WHERE IsConference = 1 AND ReservationID = " + pResID) > 0;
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
                                     ", Is24Hours = " + DatabaseHandler.SQLBoolean(SdlCache.Is24Hours(ProductID)) + ", Agent_AccountID = " + SdlBase.SdlDB.SQLSetIdStr(AgentAccountID) +
                                     ", RateNameID = " + SdlBase.SdlDB.SQLSetIdStr(RateNameID) + ", Group_ReservationID = " + SdlBase.SdlDB.SQLSetIdStr(GroupReservationID) + ", GroupName = @GroupName, ReferalID = " + SdlBase.SdlDB.SQLSetIdStr(ReferalID) +
                                     ", IsActive = " + DatabaseHandler.SQLBoolean(IsActive) + ", NoShow = " + DatabaseHandler.SQLBoolean(NoShow) + ", CurrencyNumber = " + SdlBase.SdlDB.SQLSetIdStr(CurrencyNumber) +
                                     ", CurrencyRate = @CurrencyRate, CurrencyDateTime = @CurrencyDateTime";
                    if (ReservationID > 0)
                    {
                        if (ProductID > 0)
                        {
                            // a stay moved to another room is kept for the interfaces (GetChangedRoomsInfos)
                            lDb.CreateCommand("INSERT INTO SdReservationRoomChanges (ReservationID, Old_ProductID, ProductID, UserID, DateChanged) SELECT ReservationID, ProductID, " + ProductID + ", " +
                                              SdlBase.SdlDB.SQLSetIdStr(pUserID) + ", GETDATE() FROM SdReservations WHERE ReservationID = " + ReservationID + " AND ProductID IS NOT NULL AND ProductID <> " + ProductID, null);
                            lDb.ExecuteNonQuery();
                        }
                        lDb.CreateCommand("UPDATE SdReservations SET " + lValues + ", ChangedUserID = " + pUserID + " WHERE ReservationID = " + ReservationID, null);
                        addParameters(lDb);
                        lDb.ExecuteNonQuery();
                    }
                    else
                    {
                        // A minimal row is inserted only to obtain the identity. The same lValues
                        // UPDATE then fills it, so the new and the existing paths write identical
                        // columns. ChangedUserID is set only on the existing path.
                        ReservationID = PosDb.InsertIdentity("INSERT INTO SdReservations (VenueID, DateCreated, CreatedUserID) VALUES (" + SdlCache.ActiveVenue.VenueID + ", GETDATE(), " + pUserID + ")", D => { });
                        lDb.CreateCommand("UPDATE SdReservations SET " + lValues + " WHERE ReservationID = " + ReservationID, null);
                        addParameters(lDb);
                        lDb.ExecuteNonQuery();
                    }
                    foreach (int lContactID in mContactIDs)
                    {
                        // IF NOT EXISTS makes saving again harmless for guests already linked.
                        // Guests are only added here and never taken off.
                        lDb.CreateCommand("IF NOT EXISTS (SELECT * FROM SxReservationContacts WHERE ReservationID = " + ReservationID + " AND ContactID = " + lContactID + ") " +
                                          "INSERT INTO SxReservationContacts (ReservationID, ContactID) VALUES (" + ReservationID + ", " + lContactID + ")", null);
                        lDb.ExecuteNonQuery();
                    }
                    // This runs after the contact rows exist. Every key here was also put in
                    // mContactIDs by AddContact, so each UPDATE finds its row.
                    foreach (KeyValuePair<int, bool> lContact in mHaveAccount)
                    {
                        lDb.CreateCommand("UPDATE SxReservationContacts SET HaveAccount = " + DatabaseHandler.SQLBoolean(lContact.Value) + " WHERE ReservationID = " + ReservationID + " AND ContactID = " + lContact.Key, null);
                        lDb.ExecuteNonQuery();
                    }
                }
                // False where the insert returned no ID.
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
            // The IDs are joined with commas: [12, 15] gives "12,15".
            string lIDs = String.Join(",", pResIDs.Select(R => R.ToString()).ToArray());
            bool lDone = PosDb.Execute("UPDATE SdReservations SET WebChecked = " + DatabaseHandler.SQLBoolean(true) + ", WebCheckedDate = GETDATE() WHERE ReservationID IN (" + lIDs + ")") > 0;
            // The whole batch is logged against the first ID, even where no row was updated.
            SdlActivityLog.AddActivity("Reservations " + lIDs + " checked in on the web", Enums.ActivityCategory.Reservation, pResIDs[0], pActiveUserID);
            return lDone;
        }

        /// <summary>
        /// Saves the contact's remarks (special requests, SdContacts.Comment); the reservations of the contact not departed yet
        /// whose remarks were the old special request get the new one.
        /// </summary>
        public static bool UpdateContactRemarks(SdlContact pContact, string pOldSpecReq)
        {
            // Where no contact row is updated, nothing else is touched and false is returned.
            if (PosDb.Execute("UPDATE " + SdlCache.GetSharedTableName("SdContacts") + " SET Comment = " + Utils.SQLString(pContact.Comment, false) + " WHERE ContactID = " + pContact.ContactID) <= 0)
            {
                return false;
            }
            // Only remarks still equal to the old request change (NULL counts as ""), so remarks
            // edited on a reservation are kept. DateDepart >= today includes stays departing
            // today.
            PosDb.Execute("UPDATE SdReservations SET Remarks = " + Utils.SQLString(pContact.Comment, false) + " WHERE ContactID = " + pContact.ContactID + " AND DateDepart >= " +
                          Utils.SQLString(DateTime.Today.ToString("yyyy-MM-dd"), false) + " AND ISNULL(Remarks, '') = " + Utils.SQLString(pOldSpecReq ?? "", false));
            return true;
        }

        /// <summary>
        /// Cancels a reservation: it is closed with the cancelled status, the user who cancelled it and when (as a no-show where
        /// the venue keeps cancellations on the day of arrival so, SdVenue.SaveCancelAsNoShow). A reservation whose guest
        /// has checked in or out cannot be cancelled.
        /// </summary>
        public static ResponseStruct SaveCancelledReservation(SdhReservation pRes, int pActiveUserID)
        {
            ResponseStruct lResponse = new ResponseStruct() { ID = pRes.ReservationID, MessageText = "", CaptionText = "Cancel reservation" };
            SdhReservation lRes = new SdhReservation(pRes.ReservationID);
            // Unknown, checked-in, checked-out or already cancelled reservations are refused
            // before anything is read from the venue.
            if (lRes.ReservationID <= 0 || lRes.ReservationStatusID == (int)ResStatus.CheckedIn || lRes.ReservationStatusID == (int)ResStatus.CheckedOut || lRes.ReservationStatusID == (int)ResStatus.Cancelled)
            {
                lResponse.MessageText = lRes.ReservationID <= 0 ? "Reservation " + pRes.ReservationID + " does not exist" : "Reservation " + lRes.ReservationID + " cannot be cancelled in its status";
                return lResponse;
            }
            // A SdVenue row must exist for the active venue; Rows[0] throws otherwise.
            bool lNoShow = SdlData.GetBool(SdlData.GetTable("SELECT SaveCancelAsNoShow FROM SdVenue WITH (NOLOCK) WHERE VenueID = " + SdlCache.ActiveVenue.VenueID).Rows[0], "SaveCancelAsNoShow");
            lRes.ReservationStatusID = (int)ResStatus.Cancelled;
            lRes.IsActive = false;
            // A cancellation counts as a no-show only where the venue asks for it and the arrival
            // day is today or already past. A future arrival is always a plain cancellation.
            lRes.NoShow = lNoShow && lRes.DateArrival.Date <= DateTime.Today;
            // Blank remarks from the caller keep the stored remarks.
            lRes.Remarks = String.IsNullOrEmpty(pRes.Remarks) ? lRes.Remarks : pRes.Remarks;
            // The && means the cancelling user and date are written only after the reservation
            // itself was saved.
            lResponse.Result = lRes.Save(pActiveUserID) && PosDb.Execute("UPDATE SdReservations SET Cancel_UserID = " + pActiveUserID + ", CancelDate = GETDATE() WHERE ReservationID = " + lRes.ReservationID) > 0;
            if (lResponse.Result)
            {
                SdlActivityLog.AddActivity("Reservation " + lRes.ReservationID + " cancelled" + (lRes.NoShow ? " as a no-show" : ""), ActivityCategory.Reservations, lRes.ReservationID, pActiveUserID);
                lResponse.MessageText = "Reservation " + lRes.ReservationID + " cancelled";
            }
            return lResponse;
        }

        /// <summary>
        /// Makes the reservation that the wizard gathered: the guest (a new contact where none is chosen), the payer, and
        /// the room given, or else the first of pMasterProductID's rooms that is free for the stay. ID answers the new
        /// reservation; a stay that ends before it starts, or a room that is taken, is refused with the reason.
        /// </summary>
        public static ResponseStruct CreateNewReservation(NewReservationWizardDetails pNewResDetails, int pMasterProductID, string pActiveTerminalID)
        {
            ResponseStruct lResponse = new ResponseStruct() { ID = -1, MessageText = "", CaptionText = "New reservation" };
            // Only the date parts are compared, so a same-day stay is refused even when the times
            // differ.
            if (pNewResDetails.DateDeparture.Date <= pNewResDetails.DateArrival.Date)
            {
                lResponse.MessageText = "The departure must be after the arrival";
                return lResponse;
            }
            // With no room given, the candidates are the active master product itself and its
            // active child products, in SdlCache.Products order.
            List<int> lRooms = pNewResDetails.ProductID > 0 ? new List<int>() { pNewResDetails.ProductID }
                             : SdlCache.Products.Where(P => P.IsActive && (P.ProductID == pMasterProductID || P.MasterProductID == pMasterProductID)).Select(P => P.ProductID).ToList();
            // FirstOrDefault gives 0 where no candidate is free, and 0 is refused below. -1
            // excludes no reservation from the count, because this one is not saved yet.
            int lRoomID = lRooms.FirstOrDefault(P => SdlCache.ActiveVenue.CountReservationsOnProduct(pNewResDetails.DateArrival, pNewResDetails.DateDeparture, "", "", P, -1) == 0);
            if (lRoomID <= 0)
            {
                lResponse.MessageText = "No room is free for the stay";
                return lResponse;
            }
            SdlContact lContact = new SdlContact(pNewResDetails.ContactID);
            // A new contact is created only where the given ID does not load. Null name, e-mail
            // and mobile fields become "".
            if (lContact.ContactID <= 0)
            {
                lContact.Firstname = pNewResDetails.Firstname ?? "";
                lContact.Lastname = pNewResDetails.Lastname ?? "";
                lContact.EmailAddress = pNewResDetails.EmailAddress ?? "";
                lContact.TelNumberCell = pNewResDetails.TelNumberCell ?? "";
                lContact.TitleID = SdlCache.ActiveVenue.DefaultTitleID;
                lContact.Save(pNewResDetails.ActiveUserID);
            }
            SdhReservation lRes = new SdhReservation()
            {
                ProductID = lRoomID, DateArrival = pNewResDetails.DateArrival, DateDeparture = pNewResDetails.DateDeparture, Adults = pNewResDetails.Adults,
                Child1 = pNewResDetails.Child1, Child2 = pNewResDetails.Child2, Child3 = pNewResDetails.Child3, RateNameID = pNewResDetails.RateNameID,
                ReservationStatusID = pNewResDetails.ReservationStatusID > 0 ? pNewResDetails.ReservationStatusID : (int)ResStatus.Provisional, Remarks = pNewResDetails.Remarks ?? "",
                AgentAccountID = pNewResDetails.AgentAccountID > 0 ? pNewResDetails.AgentAccountID : pNewResDetails.AccountID, GroupReservationID = pNewResDetails.GroupReservationID,
                GroupName = pNewResDetails.GroupName ?? ""
            };
            lRes.AddContact(lContact.ContactID);
            if (!lRes.Save(pNewResDetails.ActiveUserID))
            {
                lResponse.MessageText = "The reservation could not be saved";
                return lResponse;
            }
            SdlActivityLog.AddActivity("Reservation " + lRes.ReservationID + " made with the wizard" + (String.IsNullOrEmpty(pActiveTerminalID) ? "" : " at " + pActiveTerminalID),
                                       ActivityCategory.Reservations, lRes.ReservationID, pNewResDetails.ActiveUserID);
            lResponse.Result = true;
            lResponse.ID = lRes.ReservationID;
            lResponse.MessageText = "Reservation " + lRes.ReservationID + " saved";
            return lResponse;
        }

        /// <summary>Charges the stay of a reservation made with the wizard at its rate, with the levies the wizard chose; false where no night has a price.</summary>
        public static bool SaveWizardReservationTrans(int pResID, string pActiveTerminalID, NewReservationWizardDetails pResDetails)
        {
            SdhReservation lRes = new SdhReservation(pResID);
            // An unknown reservation returns false without charging anything.
            return lRes.ReservationID > 0 && new SdhTransactionGenerate(pActiveTerminalID).ChargeAccommodation(lRes, pResDetails.Levies, pResDetails.ActiveUserID).Count > 0;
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
                // SearchText is applied in memory after the query. It is a case-insensitive match
                // over the guest name and web number together.
                if (String.IsNullOrEmpty(pFilterData.SearchText) || (lRes.GuestName + " " + lRes.WebResNumber).IndexOf(pFilterData.SearchText, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    lList.Add(lRes);
                }
            }
            return lList;
        }

        #endregion

        #region Front desk lists

        /// <summary>A reservation as the month-end screen lists it.</summary>
        public class ReservationModel
        {
            public int ReservationID;
            public string GuestName = "";
            public string RoomName = "";
            public string Status = "";
            public DateTime DateArrival;
            public DateTime DateDeparture;
        }

        /// <summary>The rooms of a room type on a day: how many there are, are booked, are blocked (out of service) and are free.</summary>
        public class Availability
        {
            public DateTime Date;
            public int Rooms;
            public int Booked;
            public int Blocked;
            public int Available;
        }

        /// <summary>A reservation that the interfaces are told of: its guest and room (and the room it left, where it changed) and when.</summary>
        public class ReservationInfo
        {
            public int ReservationID;
            public int ContactID;
            public string GuestName = "";
            public int ProductID;
            public string RoomName = "";
            public int Old_ProductID = -1;
            public string OldRoomName = "";
            public DateTime DateArrival;
            public DateTime DateDeparture;
            public DateTime ActionDate;
        }

        /// <summary>What a guest of a reservation pays: the lines of the folio that stand, their charges, payments and balance.</summary>
        public class ReservationBill
        {
            public class BillLine
            {
                public int TransactionID;
                public DateTime DateEffective;
                public string Description = "";
                public int Quantity;
                public decimal Amount;
            }

            public int ReservationID;
            public int ContactID;
            public string GuestName = "";
            public string RoomName = "";
            public DateTime DateArrival;
            public DateTime DateDeparture;
            public List<BillLine> Lines = new List<BillLine>();
            public decimal Charges;
            public decimal Payments;
            public decimal Balance;
        }

        /// <summary>The reservations on a conference (SdReservations.Conf_ReservationID), the cancelled ones left out where pActiveOnly.</summary>
        public static List<SdhReservation> GetConfResers(int pConfID, bool pActiveOnly)
        {
            // The conference reservation itself is left out even where its own Conf_ReservationID
            // points to itself.
            return loadWhere("R.Conf_ReservationID = " + pConfID + " AND R.ReservationID <> " + pConfID + (pActiveOnly ? " AND R.IsActive = 1" : ""));
        }

        /// <summary>True where the conference holds back the cancelling of its rooms (SdReservations.DisableCancelRooms).</summary>
        public static bool IsDisableCancelRooms(int pConfID)
        {
            return Utils.CountRows("SdReservations", "WHERE ReservationID = " + pConfID + " AND DisableCancelRooms = 1") > 0;
        }

        /// <summary>True where the reservation stands (SdReservations.IsActive).</summary>
        public static bool GetIsActiveStatus(int pReservationID)
        {
            return Utils.CountRows("SdReservations", "WHERE ReservationID = " + pReservationID + " AND IsActive = 1") > 0;
        }

        /// <summary>
        /// The reservations that stand (blocked rooms left out) and arrive from pStartDate to pEndDate, in arrival order; where isActual only those in
        /// house (isInHouse) or checked out (isCheckedOut).
        /// </summary>
        public static List<ReservationModel> ListReservations(DateTime pStartDate, DateTime pEndDate, bool isActual, bool isInHouse = false, bool isCheckedOut = false)
        {
            List<int> lStatuses = new List<int>();
            if (isInHouse)
            {
                lStatuses.Add((int)Enums.ResStatus.CheckedIn);
            }
            if (isCheckedOut)
            {
                lStatuses.Add((int)Enums.ResStatus.CheckedOut);
            }
            // isActual with neither flag set would produce an empty IN (); an empty list is
            // returned without querying.
            if (isActual && lStatuses.Count == 0)
            {
                return new List<ReservationModel>();
            }
            return SdlData.GetTable("SELECT ReservationID, ProductID, ReservationStatusID, DateArrival, DateDepart FROM SdReservations WITH (NOLOCK) WHERE IsActive = 1 AND ReservationStatusID <> " +
                                    (int)Enums.ReservationStatusTypes.Block + " AND DateArrival >= '" +
                                    pStartDate.Date.ToString("yyyy-MM-dd") + "' AND DateArrival < '" + pEndDate.Date.AddDays(1).ToString("yyyy-MM-dd") + "'" +
                                    (isActual ? " AND ReservationStatusID IN (" + String.Join(",", lStatuses) + ")" : "") + " ORDER BY DateArrival, ReservationID").Rows.Cast<DataRow>()
                .Select(R => new ReservationModel()
                {
                    ReservationID = SdlData.GetInt(R, "ReservationID"),
                    GuestName = GetGuestName(SdlData.GetInt(R, "ReservationID")),
                    RoomName = SdhProducts.GetProductName(SdlData.GetInt(R, "ProductID")),
                    Status = (SdlCache.GetReservationStatus(SdlData.GetInt(R, "ReservationStatusID")) ?? new SdlReservationStatus()).Description,
                    DateArrival = SdlData.GetDate(R, "DateArrival"),
                    DateDeparture = SdlData.GetDate(R, "DateDepart")
                }).ToList();
        }

        /// <summary>Each day from pStartDate to pEndDate, the rooms of the room type (of every room type for 0 or less) that are booked, blocked and free.</summary>
        public static List<Availability> GetAvailability(DateTime pStartDate, DateTime pEndDate, int pProductTypeID)
        {
            // A pProductTypeID of 0 or less takes every active product whose type is
            // accommodation.
            List<int> lRooms = SdlCache.Products.Where(P => P.IsActive && (pProductTypeID > 0 ? P.ProductTypeID == pProductTypeID : SdlCache.IsTypeAccommodation(P.ProductTypeID)))
                                                .Select(P => P.ProductID).ToList();
            List<DataRow> lStays = lRooms.Count == 0 ? new List<DataRow>() :
                SdlData.GetTable("SELECT ProductID, ReservationStatusID, DateArrival, DateDepart FROM SdReservations WITH (NOLOCK) WHERE IsActive = 1 AND ProductID IN (" + String.Join(",", lRooms) +
                                 ") AND DateArrival < '" + pEndDate.Date.AddDays(1).ToString("yyyy-MM-dd") + "' AND DateDepart > '" + pStartDate.Date.ToString("yyyy-MM-dd") + "'").Rows.Cast<DataRow>().ToList();
            List<Availability> lDays = new List<Availability>();
            for (DateTime lDay = pStartDate.Date; lDay <= pEndDate.Date; lDay = lDay.AddDays(1))
            {
                // The stay overlaps this day if it arrives before the next day and departs after
                // this one. A stay from the 1st to the 3rd is counted on the 1st and the 2nd but
                // not on the 3rd.
                List<DataRow> lNight = lStays.Where(R => SdlData.GetDate(R, "DateArrival") < lDay.AddDays(1) && SdlData.GetDate(R, "DateDepart") > lDay).ToList();
                // Distinct room IDs, so two stays in the same room on one night count once. Block
                // stays count only as Blocked, all others only as Booked.
                Func<bool, int> lRoomsTaken = pBlocked => lNight.Where(R => (SdlData.GetInt(R, "ReservationStatusID") == (int)Enums.ReservationStatusTypes.Block) == pBlocked)
                                                               .Select(R => SdlData.GetInt(R, "ProductID")).Distinct().Count();
                Availability lAvailability = new Availability() { Date = lDay, Rooms = lRooms.Count, Booked = lRoomsTaken(false), Blocked = lRoomsTaken(true) };
                // A room can be both booked and blocked on the same night, so the difference can
                // go below zero. With 10 rooms, 8 booked and 3 blocked it gives 0, not -1.
                lAvailability.Available = Math.Max(0, lAvailability.Rooms - lAvailability.Booked - lAvailability.Blocked);
                lDays.Add(lAvailability);
            }
            return lDays;
        }

        /// <summary>
        /// The reservations that something was done to from pFromDate: checked in (arrived) or checked out (departed) as the
        /// ReservationActionType pActionType says.
        /// </summary>
        public static List<ReservationInfo> GetReservationInfos(int pActionType, DateTime pFromDate)
        {
            // Any action type other than CheckOut is treated as a check-in.
            bool lCheckOut = pActionType == (int)Enums.ReservationActionType.CheckOut;
            string lDate = lCheckOut ? "DateDepart" : "DateArrival";
            // Reservations already checked out count as arrivals too, since they were checked in
            // on their arrival.
            string lStatuses = lCheckOut ? ((int)Enums.ResStatus.CheckedOut).ToString() : (int)Enums.ResStatus.CheckedIn + "," + (int)Enums.ResStatus.CheckedOut;
            // pFromDate keeps its time here, unlike the day-based lists.
            return SdlData.GetTable("SELECT ReservationID, ContactID, ProductID, DateArrival, DateDepart FROM SdReservations WITH (NOLOCK) WHERE ReservationStatusID IN (" + lStatuses + ") AND " +
                                    lDate + " >= '" + pFromDate.ToString("yyyy-MM-dd HH:mm:ss") + "' ORDER BY " + lDate + ", ReservationID").Rows.Cast<DataRow>()
                .Select(R => reservationInfo(R, SdlData.GetDate(R, lCheckOut ? "DateDepart" : "DateArrival"))).ToList();
        }

        /// <summary>The reservations moved to another room from pFromDate, a change each (SdReservationRoomChanges).</summary>
        public static List<ReservationInfo> GetChangedRoomsInfos(DateTime pFromDate)
        {
            return SdlData.GetTable("SELECT R.ReservationID, R.ContactID, X.ProductID, X.Old_ProductID, R.DateArrival, R.DateDepart, X.DateChanged FROM SdReservationRoomChanges X WITH (NOLOCK) " +
                                    "INNER JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID = X.ReservationID WHERE X.DateChanged >= '" + pFromDate.ToString("yyyy-MM-dd HH:mm:ss") +
                                    "' ORDER BY X.DateChanged, X.ReservationRoomChangeID").Rows.Cast<DataRow>()
                .Select(R =>
                {
                    ReservationInfo lInfo = reservationInfo(R, SdlData.GetDate(R, "DateChanged"));
                    // The old room comes from the change row. The new room is X.ProductID, not the
                    // reservation's current room, so each change in a chain keeps its own pair.
                    lInfo.Old_ProductID = SdlData.GetInt(R, "Old_ProductID");
                    lInfo.OldRoomName = SdhProducts.GetProductName(lInfo.Old_ProductID);
                    return lInfo;
                }).ToList();
        }

        /// <summary>The bill of a guest of the reservation (of the main guest where pContactID is 0 or less): the guest's folio, its lines that stand.</summary>
        public static ReservationBill GetReservationBill(int pReservationID, int pContactID)
        {
            SdhReservation lRes = new SdhReservation(pReservationID);
            // A pContactID of 0 or less takes the main guest. For an unknown reservation this is
            // -1, and the bill comes back empty.
            int lContactID = pContactID > 0 ? pContactID : lRes.ContactID;
            ReservationBill lBill = new ReservationBill()
            {
                ReservationID = lRes.ReservationID, ContactID = lContactID, GuestName = SdlContact.GetTitleNameSurname(lContactID), RoomName = SdhProducts.GetProductName(lRes.ProductID),
                DateArrival = lRes.DateArrival, DateDeparture = lRes.DateDeparture
            };
            List<SdhTransaction> lLines = new SdhTransaction().LoadTransactions(" WHERE Cancel_TransactionID IS NULL AND ReservationID=" + pReservationID + " ORDER BY DateEffective, TransactionID");
            // Only the lines that FilterTransArray assigns to this guest's final invoice are
            // listed and summed.
            foreach (SdhTransaction lTran in SdhTransactionLayout.FilterTransArray(lLines, pReservationID, Enums.InvoiceType.Final, lContactID, -1))
            {
                lBill.Lines.Add(new ReservationBill.BillLine()
                {
                    TransactionID = lTran.TransactionID, DateEffective = lTran.DateEffective, Quantity = lTran.Quantity, Amount = lTran.Amount,
                    Description = lTran.describe()
                });
                if (lTran.PaymentTypeID > 0)
                {
                    lBill.Payments += lTran.Amount;
                }
                else
                {
                    lBill.Charges += lTran.Amount;
                }
            }
            // Payments carry negative amounts, so the sum is what is still owed. For example,
            // charges of 500 and a payment of -300 leave a balance of 200.
            lBill.Balance = lBill.Charges + lBill.Payments;
            return lBill;
        }

        /// <summary>
        /// The row must hold ReservationID, ContactID, ProductID, DateArrival and DateDepart.
        /// pActionDate is whichever time the caller reports.
        /// </summary>
        private static ReservationInfo reservationInfo(DataRow pRow, DateTime pActionDate)
        {
            int lContactID = SdlData.GetInt(pRow, "ContactID");
            return new ReservationInfo()
            {
                ReservationID = SdlData.GetInt(pRow, "ReservationID"), ContactID = lContactID, GuestName = SdlContact.GetTitleNameSurname(lContactID),
                ProductID = SdlData.GetInt(pRow, "ProductID"), RoomName = SdhProducts.GetProductName(SdlData.GetInt(pRow, "ProductID")),
                DateArrival = SdlData.GetDate(pRow, "DateArrival"), DateDeparture = SdlData.GetDate(pRow, "DateDepart"), ActionDate = pActionDate
            };
        }

        #endregion

        #region Booking (web host)

        /// <summary>
        /// Saves a reservation from the booking screen, after all its checks where pDoChecks; where pDoAutomatedEntries the
        /// nights of the stay not charged yet are charged at the venue's reservation rate. ID holds the reservation's ID.
        /// </summary>
        public static ResponseStruct Save(SdhReservation pRes, int pActiveUserID, bool pDoChecks, bool pDoAutomatedEntries)
        {
            if (pDoChecks)
            {
                ResponseStruct lChecks = pRes.DoAllChecks();
                if (!lChecks.Result)
                {
                    return lChecks;
                }
            }
            bool lNew = pRes.ReservationID <= 0;
            // The main guest is added to the guest list so that Save links them in
            // SxReservationContacts too.
            if (pRes.ContactID > 0)
            {
                pRes.AddContact(pRes.ContactID);
            }
            if (!pRes.Save(pActiveUserID))
            {
                return refused("Could not save the reservation, please try again !");
            }
            SdlActivityLog.AddActivity("User " + (lNew ? "created" : "changed") + " reservation # " + pRes.ReservationID, ActivityCategory.Reservation, pRes.ReservationID, pActiveUserID);
            if (pDoAutomatedEntries)
            {
                // The nights are charged only after the reservation is saved, so ChargeReservation
                // reads the stored stay.
                new SdhTransactionGenerate().ChargeReservation(new ChargeInfo() { ReservationID = pRes.ReservationID }, pActiveUserID, true, false);
            }
            return new ResponseStruct() { ID = pRes.ReservationID, Result = true, MessageText = "Reservation saved", CaptionText = "Reservation" };
        }

        /// <summary>The stay's checks (dates, room, guests, the room free) and then the guest details the venue enforces.</summary>
        public ResponseStruct DoAllChecks()
        {
            ResponseStruct lStay = checkStay();
            // The guest details are checked only once the stay itself passes; the first failure is
            // the one returned.
            return lStay.Result ? CheckEnforcedFields() : lStay;
        }

        /// <summary>
        /// The guest details the venue insists on (its Enforce… settings): the business source, and the main guest's
        /// telephone, mobile, address, nationality and ID or passport. ID holds the first missing one (EnforcedFieldEnum).
        /// </summary>
        public ResponseStruct CheckEnforcedFields()
        {
            SdlVenueInfo lVenue = SdlCache.ActiveVenue;
            DataTable lTable = SdlData.GetTable("SELECT * FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE ContactID = " + ContactID);
            // An unknown contact is checked against an empty row, that is, as a guest with no
            // details at all.
            DataRow lGuest = lTable.Rows.Count > 0 ? lTable.Rows[0] : lTable.NewRow();
            // A group passes where any one of its columns is filled. A home number alone satisfies
            // the telephone rule.
            Func<string[], bool> lBlank = C => C.All(N => SdlData.GetString(lGuest, N).Trim().Length == 0);
            // Either venue setting enforces the business source. The order of these checks decides
            // which missing field is reported.
            if ((lVenue.EnforceBussinessSource || lVenue.EnforceOnlineBusinessSource) && ReferalID <= 0)
            {
                return enforced(EnforcedFieldEnum.BusinessSource, "business source");
            }
            if (lVenue.EnforceOnlineTelNo && lBlank(new[] { "TelNumberWork", "TelNumberHome" }))
            {
                return enforced(EnforcedFieldEnum.TelNo, "telephone number");
            }
            if (lVenue.EnforceOnlineMobileNo && lBlank(new[] { "TelNumberCell" }))
            {
                return enforced(EnforcedFieldEnum.MobileNo, "mobile number");
            }
            if (lVenue.EnforceOnlineAddress && lBlank(new[] { "AddressHomeAddress", "AddressPostalAddress", "AddressWorkAddress" }))
            {
                return enforced(EnforcedFieldEnum.Address, "address");
            }
            if (lVenue.EnforceOnlineNationality && SdlData.GetInt(lGuest, "CountryID") <= 0)
            {
                return enforced(EnforcedFieldEnum.Nationality, "nationality");
            }
            if (lVenue.EnforceOnlineIDPassport && lBlank(new[] { "IDNo", "PassportNo" }))
            {
                return enforced(EnforcedFieldEnum.IDPassport, "ID or passport number");
            }
            return new ResponseStruct() { ID = (int)EnforcedFieldEnum.None, Result = true, MessageText = "", CaptionText = "Reservation" };
        }

        /// <summary>
        /// Moves a reservation to another room and/or other dates where the room is free then; the room's lines not yet
        /// invoiced move with it.
        /// </summary>
        public static ResponseStruct MoveReservationTo(MoveReservationStruct pMove, int pActiveUserID)
        {
            SdhReservation lRes = new SdhReservation(pMove.ReservationID);
            if (lRes.ReservationID <= 0 || lRes.ReservationStatusID == (int)ResStatus.Cancelled || lRes.ReservationStatusID == (int)ResStatus.CheckedOut)
            {
                return refused("The reservation cannot be moved.");
            }
            int lOldRoomID = lRes.ProductID;
            // A new room of 0 or less, or a date left at MinValue, keeps the reservation's current
            // value.
            lRes.ProductID = pMove.NewProductID > 0 ? pMove.NewProductID : lRes.ProductID;
            lRes.DateArrival = pMove.NewDateArrival > DateTime.MinValue ? pMove.NewDateArrival : lRes.DateArrival;
            lRes.DateDeparture = pMove.NewDateDeparture > DateTime.MinValue ? pMove.NewDateDeparture : lRes.DateDeparture;
            // checkStay excludes this reservation's own ID from the room count, so moving within
            // its own dates is not seen as a clash.
            ResponseStruct lChecks = lRes.checkStay();
            if (!lChecks.Result)
            {
                return lChecks;
            }
            if (!lRes.Save(pActiveUserID))
            {
                return refused("Could not move the reservation, please try again !");
            }
            if (lRes.ProductID != lOldRoomID)
            {
                // Only lines on the old room that stand and are not invoiced follow the
                // reservation; invoiced lines keep the old room.
                PosDb.Execute("UPDATE SdTransactions SET ProductID = " + lRes.ProductID + ", Room_ProductID = " + lRes.ProductID + ", CategoryID = " + SdlBase.SdlDB.SQLSetIdStr(SdlCache.GetProductTypeID(lRes.ProductID)) +
                              ", Comments = " + Utils.SQLString(SdhProducts.GetProductDescription(lRes.ProductID), false) +
                              " WHERE ReservationID = " + lRes.ReservationID + " AND ProductID = " + lOldRoomID + " AND Cancel_TransactionID IS NULL AND InvoiceID IS NULL");
            }
            SdlActivityLog.AddActivity("User moved reservation # " + lRes.ReservationID + " to " + SdhProducts.GetProductName(lRes.ProductID) + ", " + lRes.DateArrival.ToString("yyyy-MM-dd") +
                                       " - " + lRes.DateDeparture.ToString("yyyy-MM-dd"), ActivityCategory.Reservation, lRes.ReservationID, pActiveUserID);
            return new ResponseStruct() { ID = lRes.ReservationID, Result = true, MessageText = "Reservation moved", CaptionText = "Reservation" };
        }

        /// <summary>Stores the deposit a reservation asks for and its due day; false for a deposit below 0 or an unknown reservation.</summary>
        public static bool SaveDepositValues(ReservationDepositValues pValues)
        {
            if (pValues.DepositAmount < 0)
            {
                return false;
            }
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                lDb.CreateCommand("UPDATE SdReservations SET DepositAmount = @Amount, DepositDueDate = @Due WHERE ReservationID = " + pValues.ReservationID, null);
                lDb.AddParameter("@Amount", DbType.Decimal, pValues.DepositAmount, ParameterDirection.Input);
                // A due date left at MinValue is stored as NULL.
                lDb.AddParameter("@Due", DbType.DateTime, pValues.DepositDueDate > DateTime.MinValue ? (object)pValues.DepositDueDate : DBNull.Value, ParameterDirection.Input);
                // True only where exactly one row was updated, so an unknown ID gives false.
                return lDb.ExecuteNonQuery() == 1;
            }
        }

        /// <summary>
        /// Cancels a reservation. Its room charges are reversed (all its charges where pReverseAll). Where
        /// pProcessGuestPayment, what the guest paid is kept as a cancellation fee (the deposit deducted); else it stays on
        /// the folio as a credit to refund. False where the reservation is unknown or already cancelled.
        /// </summary>
        public static bool ProcessDeductDepositCancelation(SdhReservation pReservation, string pReason, bool pProcessGuestPayment, bool pReverseAll, int pActiveUserID)
        {
            SdhReservation lRes = new SdhReservation(pReservation == null ? -1 : pReservation.ReservationID);
            if (lRes.ReservationID <= 0 || lRes.ReservationStatusID == (int)ResStatus.Cancelled)
            {
                return false;
            }
            List<SdhTransaction> lLines = new SdhTransaction().LoadTransactions(" WHERE ReservationID = " + lRes.ReservationID + " AND Cancel_TransactionID IS NULL");
            // Payments and expenses are never reversed. Charges on other products are reversed
            // only where pReverseAll.
            foreach (SdhTransaction lCharge in lLines.Where(T => T.PaymentTypeID <= 0 && T.ExpenseTypeID <= 0 && (pReverseAll || T.ProductID == lRes.ProductID)))
            {
                lCharge.CancelTransaction("Reservation cancelled: " + pReason, pActiveUserID);
            }
            // Payment lines are negative, so their sum is negated. Payments of -200 and -100 give
            // lPaid = 300.
            decimal lPaid = -lLines.Where(T => T.PaymentTypeID > 0).Sum(T => T.Amount);
            if (pProcessGuestPayment && lPaid > 0)
            {
                // The fee equals the total paid. It is charged to the agent's account where one is
                // set.
                SdhTransaction lFee = new SdhTransaction(TransactionTypes.Sale) { Amount = lPaid, AmountInclLevies = lPaid, ContactID = lRes.ContactID, Comments = "Cancellation fee (deposit kept): " + pReason };
                lFee.SaveNew(lRes.AgentAccountID, lRes.ReservationID, -1, -1, false, pActiveUserID);
            }
            PosDb.Execute("UPDATE SdReservations SET ReservationStatusID = " + (int)ResStatus.Cancelled + ", IsActive = 0, Cancel_UserID = " + pActiveUserID + " WHERE ReservationID = " + lRes.ReservationID);
            SdlActivityLog.AddActivity("User cancelled reservation # " + lRes.ReservationID + (pProcessGuestPayment && lPaid > 0 ? ", deposit of " + lPaid.ToString("0.00") + " kept" : "") + ": " + pReason,
                                       ActivityCategory.Reservation, lRes.ReservationID, pActiveUserID);
            return true;
        }

        /// <summary>
        /// Moves a reservation (pMoveRes, with the dates it moves to) to the room pProductID, as MoveReservationTo does; where
        /// pDoRate its nights not charged yet are charged (with its rate's levies), and with pApplyTargetRate its nights not
        /// invoiced are first taken off so that all are charged at the new room's price. pErrMsg says why it did not move; pMoveRes is read again.
        /// </summary>
        public static bool MoveReservationTo(ref SdhReservation pMoveRes, int pProductID, bool pDoRate, out string pErrMsg, out string pCaptionMsg, bool pApplyTargetRate, int pActiveUserID)
        {
            ResponseStruct lMoved = MoveReservationTo(new MoveReservationStruct() { ReservationID = pMoveRes.ReservationID, NewProductID = pProductID, NewDateArrival = pMoveRes.DateArrival,
                                                                                   NewDateDeparture = pMoveRes.DateDeparture }, pActiveUserID);
            pErrMsg = lMoved.Result ? "" : lMoved.MessageText;
            pCaptionMsg = lMoved.CaptionText;
            if (lMoved.Result && pDoRate)
            {
                if (pApplyTargetRate)
                {
                    // Uninvoiced nights are taken off before charging, so ChargeReservation finds
                    // them uncharged and prices them all at the new room.
                    SdhTransaction.ReverseAccom(new SdhReservation(pMoveRes.ReservationID), "moved to " + SdhProducts.GetProductName(pProductID), pActiveUserID);
                }
                new SdhTransactionGenerate().ChargeReservation(new SdhReservation(pMoveRes.ReservationID), true, -1, pActiveUserID, true, false);
            }
            // The caller's object is replaced by a fresh read, so it always reflects what is
            // stored, whether or not the move succeeded.
            pMoveRes = new SdhReservation(pMoveRes.ReservationID);
            return lMoved.Result;
        }

        /// <summary>
        /// Sets the price of nights of a stay (a night and its price each): the night's room charge that stands takes the
        /// price, and a night not charged is charged it, with the levies of its rate on the price as a charged night has them. Refused, with nothing changed, for an unknown or cancelled
        /// reservation, a night outside the stay, or one whose charge is invoiced. ID holds the number of nights priced.
        /// </summary>
        public static ResponseStruct DoResDayRates(int pReservationID, List<ReservationRates> pDayRates, string pActiveTerminalNo, int pActiveUserID)
        {
            SdhReservation lRes = new SdhReservation(pReservationID);
            List<ReservationRates> lRates = pDayRates ?? new List<ReservationRates>();
            if (lRes.ReservationID <= 0 || lRes.ReservationStatusID == (int)ResStatus.Cancelled)
            {
                return refused("The reservation cannot be priced.");
            }
            List<DateTime> lStay = SdhTransactionGenerate.days(lRes.DateArrival, lRes.DateDeparture);
            List<SdhTransaction> lCharges = new SdhTransaction().LoadTransactions(" WHERE ReservationID = " + lRes.ReservationID + " AND ProductID = " + lRes.ProductID +
                                                                                  " AND Cancel_TransactionID IS NULL AND PaymentTypeID IS NULL AND ExpenseTypeID IS NULL ORDER BY TransactionID");
            // Every night is checked before any is changed, so one bad night refuses the whole
            // list and leaves nothing half-priced.
            foreach (ReservationRates lRate in lRates)
            {
                // Nights are matched by the date part of DateEffective; where two charges share a
                // night, the one with the lower TransactionID is taken.
                SdhTransaction lCharge = lCharges.FirstOrDefault(T => T.DateEffective.Date == lRate.RateDate.Date);
                if (!lStay.Contains(lRate.RateDate.Date) || (lCharge != null && SdhTransaction.IsInvoiced(lCharge.TransactionID)))
                {
                    return refused(lRate.RateDate.ToString("dd MMM yyyy") + (lStay.Contains(lRate.RateDate.Date) ? " is invoiced and cannot be priced again." : " is not a night of the stay."));
                }
            }
            foreach (ReservationRates lRate in lRates)
            {
                // A night with no standing room charge gets a new sale on the reservation's room.
                SdhTransaction lCharge = lCharges.FirstOrDefault(T => T.DateEffective.Date == lRate.RateDate.Date) ?? new SdhTransaction(TransactionTypes.Sale)
                {
                    ReservationID = lRes.ReservationID, ProductID = lRes.ProductID, Room_ProductID = lRes.ProductID, DateEffective = lRate.RateDate.Date,
                    Comments = SdhProducts.GetProductDescription(lRes.ProductID), IsCashSale = false
                };
                lCharge.RateNameID = lRate.RateNameID > 0 ? lRate.RateNameID : lCharge.RateNameID;
                decimal lPrice = lRate.Amount;
                // lPrice is passed by ref, so the amount stored below is whatever GenerateLevyTran
                // leaves in it, not always lRate.Amount.
                List<SdhTransaction> lLevies = SdhTransactionGenerate.GenerateLevyTran(ref lPrice, 1, lRes.ReservationID, lRes.ProductID, lCharge.DateEffective,
                                                                                       SdhLevies.getRateLevies(lCharge.RateNameID > 0 ? lCharge.RateNameID : lRes.RateNameID), pActiveTerminalNo, null, -1);
                // A quantity of 0 would divide by zero, so the whole price becomes the unit price.
                lCharge.UnitPrice = lCharge.Quantity != 0 ? lPrice / lCharge.Quantity : lPrice;
                lCharge.Amount = lPrice;
                lCharge.AmountInclLevies = lPrice + lLevies.Sum(L => L.Amount);
                lCharge.TerminalID = pActiveTerminalNo ?? "";
                // The charge is saved first so that it has a TransactionID. Its old levies are
                // then cancelled, and the new ones are saved pointing at it. Reordering these
                // steps would link the levies to -1 or cancel the new ones.
                SdhTransaction.SaveReservationTransaction(ref lCharge, pActiveUserID);
                SdhTransaction.CancelLevies(lCharge, "Night repriced", pActiveUserID);
                lLevies.ForEach(L => { L.LevySource_TransactionID = lCharge.TransactionID; SdhTransaction.SaveReservationTransaction(ref L, pActiveUserID); });
            }
            SdlActivityLog.AddActivity("User priced " + lRates.Count + " nights of reservation # " + lRes.ReservationID, ActivityCategory.Reservation, lRes.ReservationID, pActiveUserID);
            return new ResponseStruct() { ID = lRates.Count, Result = true, MessageText = lRates.Count + " nights priced", CaptionText = "Reservation" };
        }

        /// <summary>True where a POS tab that is open (not closed or deleted) holds a line of the reservation.</summary>
        public static bool ReservationHasInHouseTables(SdhReservation pReservation)
        {
            return Utils.CountRows("SdPosTabs", "WHERE Closed = 0 AND IsDeleted = 0 AND PosTabID IN (SELECT T.PosTabID FROM SdTransactions T WHERE T.Cancel_TransactionID IS NULL AND T.ReservationID = " +
                                                (pReservation == null ? -1 : pReservation.ReservationID) + ")") > 0;
        }

        /// <summary>
        /// Changes a reservation's status (ResStatus), with pEntireGroup that of every active reservation of its group, where
        /// the user's rights (pAllowedStatus) and each stay allow it: a check-in on the day of arrival or after, to a room no
        /// other guest is checked in to; a check-out of a stay checked in, its balance settled unless the user may check out
        /// with one outstanding (pActiveUserMayCheckout), and with pCheckGroup a group's reservation after its members; no
        /// cancellation of a stay checked in or out. None is changed where one may not be; pErrMsg then holds the reasons
        /// (resource keys, "," between them). pReservation is read again.
        /// </summary>
        public static bool ChangeReservationStatus(ref SdhReservation pReservation, int pChangeToStatus, bool pCheckGroup, bool pActiveUserMayCheckout, out string pErrMsg,
                                                   bool pEntireGroup, StatusChangeAllowed pAllowedStatus, int pActiveUserID)
        {
            SdhReservation lRes = new SdhReservation(pReservation == null ? -1 : pReservation.ReservationID);
            List<string> lErrors = new List<string>();
            List<SdhReservation> lChanged = new List<SdhReservation>() { lRes };
            if (lRes.ReservationID <= 0)
            {
                lErrors.Add("strResNotFound");
            }
            else if (pEntireGroup)
            {
                // The group is the master's ID, or this reservation's own ID where it is the
                // master; inactive members are not changed.
                int lGroupID = lRes.GroupReservationID > 0 ? lRes.GroupReservationID : lRes.ReservationID;
                lChanged = loadWhere("R.IsActive = 1 AND (R.ReservationID = " + lGroupID + " OR R.Group_ReservationID = " + lGroupID + ")");
            }
            // An unknown reservation adds only strResNotFound.
            foreach (SdhReservation lStay in lRes.ReservationID > 0 ? lChanged : new List<SdhReservation>())
            {
                // The IDs being changed together are passed along so that a group's check-out does
                // not fail because of members that are checked out in this same call.
                lErrors.AddRange(statusErrors(lStay, pChangeToStatus, pCheckGroup, pActiveUserMayCheckout, pAllowedStatus, lChanged.Select(R => R.ReservationID).ToList()));
            }
            // The same reason from several stays is reported once.
            lErrors = lErrors.Distinct().ToList();
            // Nothing is written unless every stay passes, so a group changes all together or not
            // at all.
            if (lErrors.Count == 0)
            {
                foreach (SdhReservation lStay in lChanged)
                {
                    // A check-out before the booked departure brings DateDepart back to today. A
                    // stay due to leave on the 10th and checked out on the 7th is stored as
                    // departing on the 7th.
                    DateTime lDeparture = pChangeToStatus == (int)ResStatus.CheckedOut && DateTime.Today < lStay.DateDeparture.Date ? DateTime.Today : lStay.DateDeparture.Date;
                    bool lCloses = pChangeToStatus == (int)ResStatus.CheckedOut || pChangeToStatus == (int)ResStatus.Cancelled;
                    PosDb.Execute("UPDATE SdReservations SET ReservationStatusID = " + pChangeToStatus + (lCloses ? ", IsActive = 0, DateDepart = '" + lDeparture.ToString("yyyy-MM-dd") + "'" : "") +
                                  (pChangeToStatus == (int)ResStatus.Cancelled ? ", Cancel_UserID = " + pActiveUserID + ", CancelDate = GETDATE()" : "") + " WHERE ReservationID = " + lStay.ReservationID);
                    SdlActivityLog.AddActivity("User changed the status of reservation # " + lStay.ReservationID + " to " + (ResStatus)pChangeToStatus, ActivityCategory.Reservation, lStay.ReservationID, pActiveUserID);
                }
            }
            pErrMsg = String.Join(",", lErrors.ToArray());
            // The caller's object is read again only where the reservation exists.
            pReservation = lRes.ReservationID > 0 ? new SdhReservation(lRes.ReservationID) : pReservation;
            return lErrors.Count == 0;
        }

        /// <summary>Why the stay may not take the status (resource keys; none where it may); pChanging are the reservations changed together.</summary>
        static List<string> statusErrors(SdhReservation pStay, int pStatus, bool pCheckGroup, bool pMayCheckout, StatusChangeAllowed pAllowed, List<int> pChanging)
        {
            Dictionary<int, StatusChangeAllowed> lRights = new Dictionary<int, StatusChangeAllowed>()
            {
                { (int)ResStatus.Provisional, StatusChangeAllowed.Provisional }, { (int)ResStatus.Confirmed, StatusChangeAllowed.Confirmed }, { (int)ResStatus.CheckedIn, StatusChangeAllowed.CheckIn },
                { (int)ResStatus.CheckedOut, StatusChangeAllowed.CheckOut }, { (int)ResStatus.Cancelled, StatusChangeAllowed.Cancel }
            };
            List<string> lErrors = new List<string>();
            bool lBooked = pStay.ReservationStatusID == (int)ResStatus.Provisional || pStay.ReservationStatusID == (int)ResStatus.Confirmed;
            // A check-out is allowed only from CheckedIn. Every other target status is allowed
            // only from Provisional or Confirmed, so a stay that is checked in cannot be cancelled
            // or checked in again. A status with no entry in lRights is always refused.
            if (!lRights.ContainsKey(pStatus) || (pStatus == (int)ResStatus.CheckedOut ? pStay.ReservationStatusID != (int)ResStatus.CheckedIn : !lBooked))
            {
                lErrors.Add("strErrStatusChange");
            }
            else if ((pAllowed & lRights[pStatus]) == 0)
            {
                lErrors.Add("strReqCorrectAuthority");
            }
            else if (pStatus == (int)ResStatus.CheckedIn)
            {
                if (pStay.DateArrival.Date > DateTime.Today)
                {
                    lErrors.Add("strErrCheckInBeforeArrival");
                }
                // Any other reservation checked in to the room blocks the check-in; this one is
                // excluded by its ID.
                if (SdlCache.ActiveVenue.CountReservationStatusOnProduct(pStay.ProductID, (int)ResStatus.CheckedIn, pStay.ReservationID) > 0)
                {
                    lErrors.Add("strErrRoomOccupied");
                }
            }
            else if (pStatus == (int)ResStatus.CheckedOut)
            {
                // An outstanding balance adds two keys, so the message also names the right that
                // would allow it.
                if (!pMayCheckout && !SdlCache.IsZero(SdhTransaction.CalcReservationBalances(pStay.ReservationID).OutstandingBalance))
                {
                    lErrors.Add("strErrNoCheckOutBalOuts");
                    lErrors.Add("strReqCorrectAuthority");
                }
                // Members being changed in the same call are excluded. pChanging always holds at
                // least the reservation itself, so the IN list is never empty.
                if (pCheckGroup && Utils.CountRows("SdReservations", "WHERE Group_ReservationID = " + pStay.ReservationID + " AND ReservationID <> " + pStay.ReservationID + " AND ReservationStatusID = " +
                                                                      (int)ResStatus.CheckedIn + " AND ReservationID NOT IN (" + String.Join(",", pChanging) + ")") > 0)
                {
                    lErrors.Add("strErrGroupInHouse");
                }
            }
            return lErrors;
        }

        /// <summary>The stay's own checks: its dates, its room, its guests within the room's maximum, the room free for the stay.</summary>
        private ResponseStruct checkStay()
        {
            SdhProduct lRoom = SdlCache.GetProduct(ProductID);
            if (lRoom == null)
            {
                return refused("The reservation has no room.");
            }
            // A same-day stay is allowed only for a 24-hour product; a departure before the
            // arrival is always refused.
            if (DateDeparture.Date < DateArrival.Date || (DateDeparture.Date == DateArrival.Date && !SdlCache.Is24Hours(ProductID)))
            {
                return refused("The departure date must be after the arrival date.");
            }
            int lGuests = Adults + Child1 + Child2 + Child3;
            // A maximum of 0 or less means the room takes any number of guests, though at least
            // one is always needed.
            int lMaxPax = SdlCache.GetMaxPax(lRoom.ProductTypeID);
            if (lGuests <= 0 || (lMaxPax > 0 && lGuests > lMaxPax))
            {
                return refused(lRoom.Name + " takes 1 to " + (lMaxPax > 0 ? lMaxPax.ToString() : "any number of") + " guests.");
            }
            // A stay held aside skips the room clash check.
            if (!IsTempStorage && SdlCache.ActiveVenue.CountReservationsOnProduct(DateArrival, DateDeparture, "", "", ProductID, ReservationID) > 0)
            {
                return refused(lRoom.Name + " is booked for these dates.");
            }
            return new ResponseStruct() { ID = ReservationID, Result = true, MessageText = "", CaptionText = "Reservation" };
        }

        /// <summary>
        /// Every refusal has ID -1 and the "Reservation" caption.
        /// </summary>
        private static ResponseStruct refused(string pMessage)
        {
            return new ResponseStruct() { ID = -1, Result = false, MessageText = pMessage, CaptionText = "Reservation" };
        }

        /// <summary>
        /// ID carries the EnforcedFieldEnum value of the missing field, so callers can tell which
        /// one is missing without parsing the text.
        /// </summary>
        private static ResponseStruct enforced(EnforcedFieldEnum pField, string pName)
        {
            return new ResponseStruct() { ID = (int)pField, Result = false, MessageText = "The venue asks for the guest's " + pName + ".", CaptionText = "Reservation" };
        }

        #endregion

        #region Invoicing the history (support)

        /// <summary>
        /// Invoices the history: each reservation checked out by pInvDate (departed on or before it) with standing lines on no
        /// invoice gets an invoice of them for each account they are charged to (and one for the guest), issued on pInvDate.
        /// pMessage says how many invoices were made and which could not be; false where any could not.
        /// </summary>
        public static bool InvoiceAllHistory(DateTime pInvDate, int pActiveUserID, out string pMessage)
        {
            // "Before the next day" makes pInvDate inclusive whatever its time.
            return invoiceHistory("ReservationStatusID = " + (int)ResStatus.CheckedOut + " AND DateDepart < " + DatabaseHandler.SQLDate(pInvDate.Date.AddDays(1)),
                                  "History of reservation ", pInvDate, pActiveUserID, out pMessage);
        }

        /// <summary>
        /// Invoices what cancelled reservations still hold (their cancellation fees), for those cancelled on or before pInvDate,
        /// as InvoiceAllHistory does; false where any could not be invoiced.
        /// </summary>
        public static bool InvoiceAllHistoryCancellationFees(DateTime pInvDate, int pActiveUserID)
        {
            string lMessage;
            // A reservation with no CancelDate is judged by its arrival.
            return invoiceHistory("ReservationStatusID = " + (int)ResStatus.Cancelled + " AND ISNULL(CancelDate, DateArrival) < " + DatabaseHandler.SQLDate(pInvDate.Date.AddDays(1)),
                                  "Cancellation of reservation ", pInvDate, pActiveUserID, out lMessage);
        }

        /// <summary>
        /// Shared by both history runs: pWhere picks the reservations, and pComment plus the ID
        /// becomes each invoice's comment.
        /// </summary>
        static bool invoiceHistory(string pWhere, string pComment, DateTime pInvDate, int pActiveUserID, out string pMessage)
        {
            int lMade = 0;
            List<string> lFailed = new List<string>();
            foreach (int lResID in SdlData.GetTable("SELECT ReservationID FROM SdReservations WITH (NOLOCK) WHERE " + pWhere + " ORDER BY ReservationID").Rows.Cast<DataRow>().Select(R => SdlData.GetInt(R, "ReservationID")))
            {
                // Lines already invoiced are left out. The rest are grouped by account, so each
                // account on a reservation gets one invoice.
                foreach (IGrouping<int, SdhTransaction> lAccount in SdhTransaction.GetResGroupTrans(lResID, false).Where(T => !SdhTransaction.IsInvoiced(T.TransactionID)).GroupBy(T => T.AccountID))
                {
                    SdhInvoice lInvoice = new SdhInvoice() { AccountID = lAccount.Key, Comments = pComment + lResID };
                    lInvoice.AddTransactions(lAccount.Select(T => T.TransactionID).ToList());
                    string lError;
                    if (lInvoice.SaveInvoice(pActiveUserID, out lError))
                    {
                        // The issue date is set after saving, so the invoice carries pInvDate
                        // rather than the day it was made.
                        PosDb.Execute("UPDATE SdInvoices SET IssueDate = " + DatabaseHandler.SQLDate(pInvDate) + " WHERE InvoiceID = " + lInvoice.InvoiceID);
                        lMade++;
                    }
                    else
                    {
                        // A failure is noted and the run goes on with the next account and
                        // reservation.
                        lFailed.Add(lResID + " (" + lError + ")");
                    }
                }
            }
            pMessage = lMade + " invoices made" + (lFailed.Count > 0 ? "; not invoiced: reservation " + String.Join(", ", lFailed.ToArray()) : "");
            return lFailed.Count == 0;
        }

        #endregion

        #region Front desk lists

        /// <summary>
        /// The guests that have not arrived: reservations not checked in (provisional or confirmed) due on pArrivalDate where
        /// pByArrivalDate, else due on or before it; with pByBalance only those that hold a balance.
        /// </summary>
        public static IEnumerable<NoShowReservations> NoShowsReservations(bool pByArrivalDate, bool pByBalance, DateTime pArrivalDate)
        {
            // The upper bound always applies. pByArrivalDate adds the lower bound, narrowing the
            // list to the one day.
            return listWhere(notArrived() + " AND R.DateArrival < " + DatabaseHandler.SQLDate(pArrivalDate.Date.AddDays(1)) +
                             (pByArrivalDate ? " AND R.DateArrival >= " + DatabaseHandler.SQLDate(pArrivalDate.Date) : ""))
                .Where(R => !pByBalance || !SdlCache.IsZero(SdlData.GetDecimal(R, "Balance")))
                .Select(R => new NoShowReservations()
                {
                    ReservationID = SdlData.GetInt(R, "ReservationID"), GuestName = SdlData.GetString(R, "GuestName"), RoomName = SdlData.GetString(R, "RoomName"),
                    DateArrival = SdlData.GetDate(R, "DateArrival"), DateDepart = SdlData.GetDate(R, "DateDepart"), Balance = SdlData.GetDecimal(R, "Balance"),
                    ReservationStatus = StatusName(SdlData.GetInt(R, "ReservationStatusID"))
                });
        }

        /// <summary>
        /// The reservations due on pArrivalDate that may be checked in: not checked in yet, their room not held by a guest in
        /// house, and the ID or passport number of their guest held (of each of their guests where pCheckAllGuests).
        /// </summary>
        public static IEnumerable<ReadyForCheckInReservations> loadReadyForCheckInReservations(DateTime pArrivalDate, bool pCheckAllGuests)
        {
            // A reservation is ready only if no other active reservation is checked in to its room
            // and none of the checked guests lacks both an ID number and a passport number.
            return listWhere(notArrived() + onDay("R.DateArrival", pArrivalDate) + " AND R.ContactID IS NOT NULL AND NOT EXISTS (SELECT O.ReservationID FROM SdReservations O WITH (NOLOCK) " +
                             "WHERE O.ProductID = R.ProductID AND O.IsActive = 1 AND O.ReservationStatusID = " + (int)ResStatus.CheckedIn + " AND O.ReservationID <> R.ReservationID) " +
                             "AND NOT EXISTS (SELECT G.ContactID FROM " + SdlCache.GetSharedTableName("SdContacts") + " G WITH (NOLOCK) WHERE (G.ContactID = R.ContactID" +
                             (pCheckAllGuests ? " OR G.ContactID IN (SELECT X.ContactID FROM SxReservationContacts X WITH (NOLOCK) WHERE X.ReservationID = R.ReservationID)" : "") +
                             ") AND ISNULL(G.IDNo, '') = '' AND ISNULL(G.PassportNo, '') = '')")
                .Select(R => new ReadyForCheckInReservations()
                {
                    ReservationID = SdlData.GetInt(R, "ReservationID"), GuestName = SdlData.GetString(R, "GuestName"), RoomName = SdlData.GetString(R, "RoomName"),
                    DateArrival = SdlData.GetDate(R, "DateArrival"), DateDepart = SdlData.GetDate(R, "DateDepart"), Guests = SdlData.GetInt(R, "Guests"), Balance = SdlData.GetDecimal(R, "Balance")
                });
        }

        /// <summary>The guests in house that depart on pDepartureDate; with pZeroBalanceIsActive only those whose folio balances.</summary>
        public static IEnumerable<ReadyForCheckOutReservations> loadReadyForCheckOutReservations(DateTime pDepartureDate, bool pZeroBalanceIsActive)
        {
            // Only active, checked-in stays leaving that day are listed. With
            // pZeroBalanceIsActive, a balance that IsZero treats as zero is required.
            return listWhere("R.IsActive = 1 AND R.ReservationStatusID = " + (int)ResStatus.CheckedIn + onDay("R.DateDepart", pDepartureDate))
                .Where(R => !pZeroBalanceIsActive || SdlCache.IsZero(SdlData.GetDecimal(R, "Balance")))
                .Select(R => new ReadyForCheckOutReservations()
                {
                    ReservationID = SdlData.GetInt(R, "ReservationID"), GuestName = SdlData.GetString(R, "GuestName"), RoomName = SdlData.GetString(R, "RoomName"),
                    DateArrival = SdlData.GetDate(R, "DateArrival"), DateDepart = SdlData.GetDate(R, "DateDepart"), Balance = SdlData.GetDecimal(R, "Balance")
                });
        }

        /// <summary>The cancelled reservations not restored yet (SdReservations.RestoredID), of stays from today on where pFutureChecked.</summary>
        public static List<CancelledReservations> GetCancelledReservationStruct(bool pFutureChecked)
        {
            // With pFutureChecked, stays arriving today are included.
            return listWhere("R.ReservationStatusID = " + (int)ResStatus.Cancelled + " AND R.RestoredID IS NULL" + (pFutureChecked ? " AND R.DateArrival >= " + DatabaseHandler.SQLDate(DateTime.Today) : ""))
                .Select(R => new CancelledReservations()
                {
                    ReservationID = SdlData.GetInt(R, "ReservationID"), GuestName = SdlData.GetString(R, "GuestName"), RoomName = SdlData.GetString(R, "RoomName"),
                    DateArrival = SdlData.GetDate(R, "DateArrival"), DateDepart = SdlData.GetDate(R, "DateDepart"), CancelDate = SdlData.GetDate(R, "CancelDate"),
                    CancelReason = SdlData.GetString(R, "CancelReason"), CancelledBy = SdlCache.UserDisplayName(SdlData.GetInt(R, "Cancel_UserID")), Balance = SdlData.GetDecimal(R, "Balance")
                }).ToList();
        }

        /// <summary>Notes on a cancelled reservation the reservation that restores it (SdReservations.RestoredID).</summary>
        public static void UpdateRestoredID(int pResID, int pRestoredID)
        {
            PosDb.Execute("UPDATE SdReservations SET RestoredID = " + pRestoredID + " WHERE ReservationID = " + pResID);
        }

        /// <summary>Takes the reservation off the automatic cancellation (pIsAutoCancel false) or puts it back on (SdReservations.AutoCancel); false for an unknown reservation.</summary>
        public static bool CancelAutoCancelDate(int pResID, bool pIsAutoCancel)
        {
            // True only where exactly one row was updated.
            return PosDb.Execute("UPDATE SdReservations SET AutoCancel = " + DatabaseHandler.SQLBoolean(pIsAutoCancel) + " WHERE ReservationID = " + pResID) == 1;
        }

        /// <summary>The name of a reservation status (SdlReservationStatuses); "" for an unknown one.</summary>
        internal static string StatusName(int pReservationStatusID)
        {
            // An unknown status gives the Description of an empty SdlReservationStatus.
            return (SdlCache.ReservationStatuses.FirstOrDefault(S => S.ReservationStatusID == pReservationStatusID) ?? new SdlReservationStatus()).Description;
        }

        /// <summary>The active reservations not checked in yet (provisional or confirmed).</summary>
        private static string notArrived()
        {
            // Shared by the front-desk lists: active and Provisional or Confirmed.
            return "R.IsActive = 1 AND R.ReservationStatusID IN (" + (int)ResStatus.Provisional + ", " + (int)ResStatus.Confirmed + ")";
        }

        /// <summary>
        /// Half-open: from midnight of pDay up to, but not including, midnight of the next day. It
        /// starts with " AND " so it can be appended to a condition.
        /// </summary>
        private static string onDay(string pColumn, DateTime pDay)
        {
            return " AND " + pColumn + " >= " + DatabaseHandler.SQLDate(pDay.Date) + " AND " + pColumn + " < " + DatabaseHandler.SQLDate(pDay.Date.AddDays(1));
        }

        /// <summary>The reservations a condition on SdReservations R picks, by arrival, with their guest's (or group's) and room's names, guests and balance.</summary>
        private static List<DataRow> listWhere(string pWhere)
        {
            return SdlData.GetTable("SELECT R.*, ISNULL(R.Adults, 0) + ISNULL(R.Child1, 0) + ISNULL(R.Child2, 0) + ISNULL(R.Child3, 0) AS Guests, P.Name AS RoomName, " +
                                    "ISNULL(NULLIF(LTRIM(ISNULL(C.Firstname, '') + ' ' + ISNULL(C.Lastname, '')), ''), R.GroupName) AS GuestName, " +
                                    "(SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) WHERE T.ReservationID = R.ReservationID AND T.Cancel_TransactionID IS NULL) AS Balance " +
                                    "FROM SdReservations R WITH (NOLOCK) LEFT JOIN " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) ON C.ContactID = R.ContactID " +
                                    "LEFT JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID = R.ProductID WHERE " + pWhere + " ORDER BY R.DateArrival, R.ReservationID").Rows.Cast<DataRow>().ToList();
        }

        #endregion

        #region Private

        /// <summary>
        /// These are the @ values of the lValues text in Save; every parameter named there must be
        /// added here.
        /// </summary>
        private void addParameters(IDatabase pDb)
        {
            pDb.AddParameter("@DateArrival", DbType.DateTime, DateArrival, ParameterDirection.Input);
            pDb.AddParameter("@DateDepart", DbType.DateTime, DateDeparture, ParameterDirection.Input);
            pDb.AddParameter("@Remarks", DbType.String, Remarks ?? "", ParameterDirection.Input);
            pDb.AddParameter("@GroupName", DbType.String, GroupName ?? "", ParameterDirection.Input);
            pDb.AddParameter("@CurrencyRate", DbType.Decimal, CurrencyRate, ParameterDirection.Input);
            // SQL's datetime cannot hold dates below SqlDateTime.MinValue. DateTime's default lies
            // below it, so an unset time is sent as null.
            pDb.AddParameter("@CurrencyDateTime", DbType.DateTime, CurrencyDateTime < System.Data.SqlTypes.SqlDateTime.MinValue.Value ? (object)null : CurrencyDateTime, ParameterDirection.Input);
        }

        private static int idOrNone(DataRow pRow, string pColumn)
        {
            // A NULL ID reads as -1, matching the -1 defaults of the fields, so "none" is always
            // tested with <= 0.
            return SdlData.Column(pRow, pColumn) == DBNull.Value ? -1 : SdlData.GetInt(pRow, pColumn);
        }

        #endregion
    }
}
