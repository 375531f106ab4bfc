/*
 * Holds the notes and coins counted at a cash-up and stores them. LoadAll reads every row,
 * inactive ones too, ordered by value; Save checks the name and value, then inserts a new row or
 * updates the existing one by its ID, and only after a successful store writes an activity log
 * entry with the trimmed name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using SBase;
using SdlUtils.Enums;

namespace SdlUtils
{
    /// <summary>A note or coin counted at a cash-up (SdlCashDenominations): its name and value.</summary>
    public partial class SdlCashDenominations
    {
        /// <summary>
        /// -1 marks a denomination not yet stored; Save inserts wherever the ID is 0 or less.
        /// </summary>
        public int DenominationID = -1;
        public string Description = "";
        public decimal Value;
        public bool IsActive = true;

        /// <summary>The denominations, the inactive ones too, by value.</summary>
        public static List<SdlCashDenominations> LoadAll()
        {
            return SdlData.GetTable("SELECT DenominationID, Description, Value, IsActive FROM SdlCashDenominations WITH (NOLOCK) ORDER BY Value").Rows.Cast<DataRow>()
                          .Select(R => new SdlCashDenominations() { DenominationID = SdlData.GetInt(R, "DenominationID"), Description = SdlData.GetString(R, "Description"),
                                                                    Value = SdlData.GetDecimal(R, "Value"), IsActive = SdlData.GetBool(R, "IsActive") }).ToList();
        }

        /// <summary>Stores the denomination (a new one gets its ID); false without a name, for a value of 0 or less, or a value another active one has.</summary>
        public bool Save(int pActiveUserID)
        {
            // The duplicate check applies only to an active one and excludes the row itself:
            // saving an active 50 while another active row holds 50 fails, but an inactive 50 may
            // be stored beside it. For a new one the ID is -1, so no row is excluded.
            if (String.IsNullOrEmpty((Description ?? "").Trim()) || Value <= 0 ||
                (IsActive && Utils.CountRows("SdlCashDenominations", "WHERE IsActive = 1 AND Value = " + GoodsReceived.sql(Value) + " AND DenominationID <> " + DenominationID) > 0))
            {
                return false;
            }
            // Shared by the insert and the update; the name is trimmed, so " Fifty " is stored as
            // "Fifty".
            Action<IDatabase> lParameters = D =>
            {
                D.AddParameter("@Description", DbType.String, Description.Trim(), ParameterDirection.Input);
                D.AddParameter("@Value", DbType.Decimal, Value, ParameterDirection.Input);
            };
            bool lNew = DenominationID <= 0;
            if (lNew)
            {
                DenominationID = PosDb.InsertIdentity("INSERT INTO SdlCashDenominations (Description, Value, IsActive) VALUES (@Description, @Value, " + DatabaseHandler.SQLBoolean(IsActive) + ")", lParameters);
            }
            else
            {
                using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
                {
                    lDb.CreateCommand("UPDATE SdlCashDenominations SET Description = @Description, Value = @Value, IsActive = " + DatabaseHandler.SQLBoolean(IsActive) + " WHERE DenominationID = " + DenominationID, null);
                    lParameters(lDb);
                    // Any count other than one row, such as an ID no longer in the table, returns
                    // false before the activity is logged.
                    if (lDb.ExecuteNonQuery() != 1)
                    {
                        return false;
                    }
                }
            }
            SdlActivityLog.AddActivity("Cash denomination " + Description.Trim() + (lNew ? " added" : " changed"), ActivityCategory.Admin, DenominationID, pActiveUserID);
            // For an insert this depends on the ID that InsertIdentity returns.
            return DenominationID > 0;
        }
    }
}
