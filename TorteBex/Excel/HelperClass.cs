using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using SBase;
using SdlUtils.Structs;

namespace TorteBex
{
    /// <summary>The reports' database helper: runs a query (or stored procedure) and answers its result as a DataSet.</summary>
    public static class HelperClass
    {
        /// <summary>Runs pSQL on the named database ("" for the program's own) without parameters.</summary>
        public static DataSet GetDataSet1(string pSQL, string pDatabaseName)
        {
            return fill(pSQL, null, CommandType.Text, pDatabaseName);
        }

        /// <summary>Runs pSQL on the program's database with the parameters.</summary>
        public static DataSet GetDataSet2(string pSQL, List<DBParam> pParameters)
        {
            return fill(pSQL, pParameters, CommandType.Text, "");
        }

        /// <summary>Runs a stored procedure on the program's database with the parameters.</summary>
        public static DataSet GetDataSetStoredProcedure2(string pProcedure, List<DBParam> pParameters)
        {
            return fill(pProcedure, pParameters, CommandType.StoredProcedure, "");
        }

        /// <summary>
        /// The room types that the income comparison reports may be run for (their active room and conference types), by name:
        /// without the ghost rooms unless pInclGhostRooms, and without the types not let by the night (24 hours) unless pInclHourlyRooms,
        /// as the reports pick their selected types.
        /// </summary>
        public static List<TypeStruct> GetIncomeCompReportRoomTypes(bool pInclGhostRooms, bool pInclHourlyRooms)
        {
            return Revenue.IncomeCompProduct.GetAllRoomProductTypes().Where(T => (pInclGhostRooms || !T.IsGhostRoom) && (pInclHourlyRooms || T.Is24Hours))
                          .OrderBy(T => T.Name).Select(T => new TypeStruct() { TypeID = T.ProductTypeID, Name = T.Name }).ToList();
        }

        /// <summary>The first table of a DataSet; an empty table where it has none.</summary>
        public static DataTable GetDataSetTable(DataSet pDataSet)
        {
            if (pDataSet == null || pDataSet.Tables.Count == 0)
            {
                return new DataTable();
            }
            return pDataSet.Tables[0];
        }

        /// <summary>@StartDate and @EndDate of a period of whole days: from the start of pStartDate to the last second of pEndDate.</summary>
        public static List<DBParam> PeriodParams(DateTime pStartDate, DateTime pEndDate)
        {
            // Times of day are dropped. A start at 14:30 becomes 00:00:00 of its day and an end at
            // 09:00 becomes 23:59:59 of its day, so the whole end day is included.
            return new List<DBParam>()
            {
                new DBParam() { Name = "@StartDate", DBType = DbType.DateTime, Value = pStartDate.Date },
                new DBParam() { Name = "@EndDate", DBType = DbType.DateTime, Value = pEndDate.Date.AddDays(1).AddSeconds(-1) }
            };
        }

        private static DataSet fill(string pSQL, List<DBParam> pParameters, CommandType pType, string pDatabaseName)
        {
            try
            {
                // A null database name is taken as "", the program's own database.
                using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler(pDatabaseName ?? ""))
                {
                    lDb.CreateCommand(pSQL, null);
                    lDb.SetCommandType(pType);
                    lDb.SetCommandTimeout(0);
                    // Every parameter is an input one; a null list runs the command without
                    // parameters.
                    if (pParameters != null)
                    {
                        foreach (DBParam lParameter in pParameters)
                        {
                            lDb.AddParameter(lParameter.Name, lParameter.DBType, lParameter.Value, ParameterDirection.Input);
                        }
                    }
                    DataSet lDataSet = new DataSet();
                    DbDataAdapter lAdapter = lDb.CreateAdapter();
                    // Each result set of the command becomes one table of the DataSet, in order.
                    lAdapter.Fill(lDataSet);
                    return lDataSet;
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                // The SQL text is logged after the error so the failing query can be found; the
                // exception then goes on to the caller.
                Utils.WriteLog(pSQL, Utils.LogType.Error);
                throw;
            }
        }
    }
}
