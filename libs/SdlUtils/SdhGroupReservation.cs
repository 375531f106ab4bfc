using System;
using System.Collections.Generic;
using System.Linq;
using DatabaseHandlers;
using SBase;
using SdlUtils.Enums;
using SdlUtils.Structs;
using SdlUtils.Structs;

namespace SdlUtils
{
    /// <summary>A group booking: the group's reservation and its members (SdReservations.Group_ReservationID).</summary>
    public partial class SdhGroupReservation
    {
        /// <summary>
        /// Marks the reservation tentative (held, not yet firm) or not; where the group's status changed (pStatusChanged) the
        /// group's reservation and all its active members take the same mark. True where a reservation was changed.
        /// </summary>
        public static bool ChangeGroupTentative(int pResID, int pGroupResID, bool pIsTentative, bool pStatusChanged)
        {
            try
            {
                string lWhere = "ReservationID=" + pResID;
                if (pStatusChanged && pGroupResID > 0)
                {
                    lWhere += " OR ReservationID=" + pGroupResID + " OR (Group_ReservationID=" + pGroupResID + " AND IsActive=" + DatabaseHandler.SQLBoolean(true) + ")";
                }
                bool lChanged = PosDb.Execute("UPDATE SdReservations SET IsTentative=" + DatabaseHandler.SQLBoolean(pIsTentative) + " WHERE " + lWhere) > 0;
                if (lChanged)
                {
                    SdlActivityLog.AddActivity("Reservation " + pResID + (pStatusChanged && pGroupResID > 0 ? " and its group " + pGroupResID : "") +
                                               (pIsTentative ? " marked tentative" : " no longer tentative"), ActivityCategory.Reservations, pResID, -1);
                }
                return lChanged;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw new Exception("Could not change the group's tentative status", ex);
            }
        }

        /// <summary>
        /// Sets a value (pField, a column of SdReservations; an ID of 0 or less is none) on the reservation and, where pChange,
        /// on the group's reservation and all its active rooms. True where a reservation was changed; false for a column that
        /// SdReservations does not have.
        /// </summary>
        public static bool ChangeGroupVals(int pResID, int pGroupResID, string pField, int pVal, bool pChange, int pActiveUserID)
        {
            try
            {
                string lColumn = PosDb.Rows("SELECT COLUMN_NAME FROM INFORMATION_SCHEMA.COLUMNS WHERE LOWER(TABLE_NAME)='sdreservations' AND LOWER(COLUMN_NAME)=" +
                                            Utils.SQLString((pField ?? "").Trim().ToLowerInvariant(), false), (D, R) => D.SQLGetString(R, 0)).FirstOrDefault();
                if (lColumn == null || lColumn.Equals("ReservationID", StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
                string lWhere = "ReservationID=" + pResID;
                if (pChange && pGroupResID > 0)
                {
                    lWhere += " OR ReservationID=" + pGroupResID + " OR (Group_ReservationID=" + pGroupResID + " AND IsActive=" + DatabaseHandler.SQLBoolean(true) + ")";
                }
                string lValue = lColumn.EndsWith("ID", StringComparison.OrdinalIgnoreCase) ? Utils.SQLSetIdStr(pVal) : pVal.ToString();
                bool lChanged = PosDb.Execute("UPDATE SdReservations SET " + lColumn + "=" + lValue + " WHERE " + lWhere) > 0;
                if (lChanged)
                {
                    SdlActivityLog.AddActivity("Reservation " + pResID + (pChange && pGroupResID > 0 ? " and its group " + pGroupResID : "") + ": " + lColumn + " set to " + lValue,
                                               ActivityCategory.Reservations, pResID, pActiveUserID);
                }
                return lChanged;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw new Exception("Could not change the group's values", ex);
            }
        }

        /// <summary>
        /// Adds a member to the group of GroupReservationID (a member's ID names its group): a reservation made as the
        /// wizard does, under the group's name, and its payer and rate where the details give none, with its stay charged.
        /// </summary>
        public static bool AddGroupMember(NewReservationWizardDetails pNewResDetails, string pActiveTerminalID)
        {
            SdhReservation lGroup = new SdhReservation(pNewResDetails.GroupReservationID);
            if (lGroup.ReservationID > 0 && lGroup.GroupReservationID > 0)
            {
                lGroup = new SdhReservation(lGroup.GroupReservationID);
            }
            if (lGroup.ReservationID <= 0)
            {
                return false;
            }
            pNewResDetails.GroupReservationID = lGroup.ReservationID;
            pNewResDetails.GroupName = lGroup.GroupName;
            pNewResDetails.AgentAccountID = pNewResDetails.AgentAccountID > 0 ? pNewResDetails.AgentAccountID : lGroup.AgentAccountID;
            pNewResDetails.RateNameID = pNewResDetails.RateNameID > 0 ? pNewResDetails.RateNameID : lGroup.RateNameID;
            ResponseStruct lMade = SdhReservation.CreateNewReservation(pNewResDetails, pNewResDetails.ProductID, pActiveTerminalID);
            if (lMade.Result)
            {
                SdhReservation.SaveWizardReservationTrans(lMade.ID, pActiveTerminalID, pNewResDetails);
            }
            return lMade.Result;
        }

        /// <summary>
        /// Saves a group's rooming list: each member reservation takes its room (where one is given) and its guest (a contact,
        /// or a new contact of the names given). Result is false where an item was not saved; Messages say why.
        /// </summary>
        public static MessagesResponseStruct SaveRoomingListData(RoomingListSaveData pRoomingListData)
        {
            MessagesResponseStruct lResponse = new MessagesResponseStruct() { Result = true, Messages = new List<string>() };
            foreach (RoomingListSaveData.RoomingListItem lItem in pRoomingListData.Items ?? new List<RoomingListSaveData.RoomingListItem>())
            {
                SdhReservation lRes = new SdhReservation(lItem.ReservationID);
                string lProblem = lRes.ReservationID <= 0 || (lRes.GroupReservationID != pRoomingListData.GroupReservationID && lRes.ReservationID != pRoomingListData.GroupReservationID)
                                  ? "Reservation " + lItem.ReservationID + " is not in the group"
                                  : lItem.ContactID <= 0 && (lItem.Firstname + lItem.Lastname).Trim().Length == 0 ? "Reservation " + lItem.ReservationID + " has no guest"
                                  : lItem.ProductID > 0 && lItem.ProductID != lRes.ProductID && SdlCache.ActiveVenue.CountReservationsOnProduct(lRes.DateArrival, lRes.DateDeparture, "", "", lItem.ProductID, lRes.ReservationID) > 0
                                  ? SdhProducts.GetProductName(lItem.ProductID) + " is booked for the dates of reservation " + lItem.ReservationID : "";
                if (lProblem.Length == 0)
                {
                    lRes.ProductID = lItem.ProductID > 0 ? lItem.ProductID : lRes.ProductID;
                    int lContactID = lItem.ContactID > 0 ? lItem.ContactID : PosDb.InsertIdentity("INSERT INTO " + SdlCache.GetSharedTableName("SdContacts") + " (Firstname, Lastname, IsActive, DateCreated) VALUES (" +
                                                                                               Utils.SQLString((lItem.Firstname ?? "").Trim(), false) + ", " + Utils.SQLString((lItem.Lastname ?? "").Trim(), false) + ", 1, GETDATE())", D => { });
                    lRes.ContactID = -1;
                    lRes.AddContact(lContactID);
                    ResponseStruct lSaved = SdhReservation.Save(lRes, pRoomingListData.ActiveUserID, false, false);
                    lProblem = lSaved.Result ? "" : "Reservation " + lItem.ReservationID + ": " + lSaved.MessageText;
                }
                if (lProblem.Length > 0)
                {
                    lResponse.Result = false;
                    lResponse.Messages.Add(lProblem);
                }
            }
            return lResponse;
        }

        /// <summary>
        /// Passes the group's details (those given: a name, IDs above 0) on to the group's reservation and its active members;
        /// false where pGroupResID is no group's reservation.
        /// </summary>
        public static bool SaveGroupDetailsToMembers(int pGroupResID, int pActiveUserID, GroupDetailsSaveData pGroupDetails)
        {
            GroupDetailsSaveData lDetails = pGroupDetails ?? new GroupDetailsSaveData();
            List<string> lValues = new List<string>();
            if (!String.IsNullOrEmpty((lDetails.GroupName ?? "").Trim()))
            {
                lValues.Add("GroupName = " + Utils.SQLString(lDetails.GroupName.Trim(), false));
            }
            foreach (var lID in new[] { new { Column = "RateNameID", ID = lDetails.RateNameID }, new { Column = "ReferalID", ID = lDetails.ReferalID }, new { Column = "Agent_AccountID", ID = lDetails.AgentAccountID },
                                        new { Column = "MarketCategoryID", ID = lDetails.MarketCategoryID }, new { Column = "ReservationTypeID", ID = lDetails.ReservationTypeID } }.Where(I => I.ID > 0))
            {
                lValues.Add(lID.Column + " = " + lID.ID);
            }
            if (Utils.CountRows("SdReservations", "WHERE Group_ReservationID = " + pGroupResID + " AND ReservationID <> " + pGroupResID) == 0 || lValues.Count == 0)
            {
                return false;
            }
            int lSaved = PosDb.Execute("UPDATE SdReservations SET " + String.Join(", ", lValues.ToArray()) + ", ChangedUserID = " + pActiveUserID + " WHERE ReservationID = " + pGroupResID +
                                       " OR (Group_ReservationID = " + pGroupResID + " AND IsActive = 1)");
            SdlActivityLog.AddGroupActivity("Group details passed on to the members (" + String.Join(", ", lValues.ToArray()) + ")", ActivityCategory.Reservations, pGroupResID, pActiveUserID);
            return lSaved > 0;
        }

        /// <summary>True where a member of the group (not the master) has checked out.</summary>
        public static bool GroupMemberHasCheckedOut(int pGroupResID)
        {
            return Utils.CountRows("SdReservations", "WHERE Group_ReservationID = " + pGroupResID + " AND ReservationID <> " + pGroupResID +
                                                     " AND ReservationStatusID = " + (int)ResStatus.CheckedOut) > 0;
        }
    }
}
