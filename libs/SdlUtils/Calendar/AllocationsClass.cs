/*
 * Keeps the allotments of rooms to accounts in SdAllocations, each covering DateFrom up to but not
 * including DateTo. SaveAllocations checks the whole list before it writes anything, then updates
 * or inserts each allocation and logs an activity for it. GetAllocationAccount reads back the
 * allotment that holds a room on an arrival date, and RemoveAllocations deletes allotments by
 * their IDs and logs each one it removed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DatabaseHandlers;
using SBase;
using SdlUtils.Enums;
using SdlUtils.Structs;

namespace SdlUtils
{
    /// <summary>The allotments of rooms to accounts on the calendar (SdAllocations).</summary>
    public class AllocationsClass
    {
        /// <summary>
        /// Saves the allocations (new ones where AllocationID is not set). False, with nothing saved, where one names no
        /// room or account, ends before it starts, or overlaps the room's allotment to another account.
        /// </summary>
        public static bool SaveAllocations(List<Allocation> pAllocations, int pActiveUserID)
        {
            // A null list counts as empty, so the method returns true and saves nothing.
            List<Allocation> lAllocations = pAllocations ?? new List<Allocation>();
            // This pass runs before any write, so an allocation that fails partway down the list
            // leaves all of the list unsaved.
            foreach (Allocation lAllocation in lAllocations)
            {
                // Ranges count as half-open: an existing row clashes when its DateFrom is before
                // the new DateTo and its DateTo is after the new DateFrom. For example, 1–5 and
                // 5–8 do not clash, because 5 > 5 is false. Rows of the same account and the
                // allocation's own row are left out. A new allocation has the ID -1, so it
                // excludes no row.
                if (SdlCache.GetProduct(lAllocation.ProductID) == null || lAllocation.AccountID <= 0 || lAllocation.DateTo.Date <= lAllocation.DateFrom.Date ||
                    SdlData.GetTable("SELECT AllocationID FROM SdAllocations WITH (NOLOCK) WHERE ProductID = " + lAllocation.ProductID + " AND AccountID <> " + lAllocation.AccountID +
                                     " AND AllocationID <> " + lAllocation.AllocationID + " AND DateFrom < " + DatabaseHandler.SQLDate(lAllocation.DateTo.Date) + " AND DateTo > " + DatabaseHandler.SQLDate(lAllocation.DateFrom.Date)).Rows.Count > 0)
                {
                    return false;
                }
            }
            foreach (Allocation lAllocation in lAllocations)
            {
                string lValues = lAllocation.ProductID + ", " + lAllocation.AccountID + ", " + DatabaseHandler.SQLDate(lAllocation.DateFrom.Date) + ", " + DatabaseHandler.SQLDate(lAllocation.DateTo.Date) + ", " + Utils.SQLSetIdStr(pActiveUserID);
                // The || short-circuits, so an allocation with no ID skips the UPDATE and is
                // inserted. An UPDATE that matches no row falls through to the insert too, which
                // gives the allocation a new ID. The UPDATE leaves UserID as it was.
                if (lAllocation.AllocationID <= 0 ||
                    PosDb.Execute("UPDATE SdAllocations SET ProductID = " + lAllocation.ProductID + ", AccountID = " + lAllocation.AccountID + ", DateFrom = " + DatabaseHandler.SQLDate(lAllocation.DateFrom.Date) +
                                  ", DateTo = " + DatabaseHandler.SQLDate(lAllocation.DateTo.Date) + " WHERE AllocationID = " + lAllocation.AllocationID) == 0)
                {
                    // The new identity is written back into the caller's object, so the caller can
                    // use the saved IDs afterwards.
                    lAllocation.AllocationID = PosDb.InsertIdentity("INSERT INTO SdAllocations (ProductID, AccountID, DateFrom, DateTo, UserID) VALUES (" + lValues + ")", D => { });
                }
                SdlActivityLog.AddActivity("Room " + SdhProducts.GetProductName(lAllocation.ProductID) + " allocated to " + SdlAccount.GetName(lAllocation.AccountID) + " from " +
                                           lAllocation.DateFrom.ToString("dd/MM/yyyy") + " to " + lAllocation.DateTo.ToString("dd/MM/yyyy"), ActivityCategory.Reservations, lAllocation.AllocationID, pActiveUserID);
            }
            return true;
        }

        /// <summary>The account the room is allotted to on the arrival date (none where no allocation holds the room then).</summary>
        public static AllocationAccountStruct GetAllocationAccount(int pProductID, DateTime pArrivalDate)
        {
            // Because DateTo is exclusive, an allotment of 1–5 does not hold the room for an
            // arrival on the 5th. Overlaps by one account are allowed, so several rows can match,
            // and the DESC order picks the one that started last.
            DataTable lTable = SdlData.GetTable("SELECT AllocationID, AccountID, DateFrom, DateTo FROM SdAllocations WITH (NOLOCK) WHERE ProductID = " + pProductID +
                                                " AND DateFrom <= " + DatabaseHandler.SQLDate(pArrivalDate.Date) + " AND DateTo > " + DatabaseHandler.SQLDate(pArrivalDate.Date) + " ORDER BY DateFrom DESC");
            if (lTable.Rows.Count == 0)
            {
                // DateFrom and DateTo keep their default values here.
                return new AllocationAccountStruct() { AllocationID = -1, AccountID = -1, AccountName = "" };
            }
            DataRow lRow = lTable.Rows[0];
            return new AllocationAccountStruct()
            {
                AllocationID = SdlData.GetInt(lRow, "AllocationID"), AccountID = SdlData.GetInt(lRow, "AccountID"), AccountName = SdlAccount.GetName(SdlData.GetInt(lRow, "AccountID")),
                DateFrom = SdlData.GetDate(lRow, "DateFrom"), DateTo = SdlData.GetDate(lRow, "DateTo")
            };
        }

        /// <summary>Releases the allocations; false where one of them was not held.</summary>
        public static bool RemoveAllocations(List<Allocation> pAllocations, int pActiveUserID)
        {
            // The loop keeps going after a miss so that the other allocations are still removed. A
            // null list gives true.
            bool lRemoved = true;
            foreach (Allocation lAllocation in pAllocations ?? new List<Allocation>())
            {
                // Only AllocationID chooses the row to delete; ProductID is used just for the log
                // text.
                if (PosDb.Execute("DELETE FROM SdAllocations WHERE AllocationID = " + lAllocation.AllocationID) == 0)
                {
                    lRemoved = false;
                    continue;
                }
                SdlActivityLog.AddActivity("Allocation of room " + SdhProducts.GetProductName(lAllocation.ProductID) + " removed", ActivityCategory.Reservations, lAllocation.AllocationID, pActiveUserID);
            }
            return lRemoved;
        }
    }
}
