/*
 * Loads the active void reasons or discount reasons from the database into Reason objects holding
 * an ID and a name. One flag picks both the table and its columns, so both kinds share the same
 * shape. Any failure is rethrown with the original exception as the inner exception.
 */
using System;
using System.Collections.Generic;
using SdlUtils;
using DatabaseHandlers;
using System.Data.Common;

namespace StandalonePOS
{
    public class Reason
    {
        public int ReasonID;
        public string ReasonName;
    }

    public class Reasons
    {
        /// <summary>
        /// Gets the Reasons
        /// </summary>
        /// <param name="pVoidReason">If this function is a Void Function</param>
        /// <returns></returns>
        public static List<Reason> LoadAll(bool pVoidReason)
        {
            List<Reason> Reasons = new List<Reason>();

            try
            {
                // With pVoidReason true this yields "SELECT POSVoidReasonID, POSVoidReason FROM
                // SdlPOSVoidReasons". The ID column must come first and the name second, because
                // the reader reads ordinals 0 and 1.
                string strSQL = "SELECT " + (pVoidReason ? "POSVoidReasonID, POSVoidReason" : "DiscountReasonID, DiscountReason") + " FROM " + (pVoidReason ? "SdlPOSVoidReasons" : "SdlDiscountReasons");

                // DatabaseHandler.SQLBoolean supplies the true literal, so only active rows are
                // returned.
                strSQL += " WHERE IsActive=" + DatabaseHandler.SQLBoolean(true);

                // The using blocks dispose the reader and then the database handler, even when
                // reading throws.
                using (DatabaseHandlers.DatabaseInterface.IDatabase D = DatabaseHandler.GetDatabaseHandler(""))
                {
                    D.CreateCommand(strSQL, null);

                    using (DbDataReader R = D.ExecuteReader())
                    {
                        // With no rows the loop never runs and the empty list is returned, never
                        // null.
                        if (R.HasRows)
                        {
                            while (R.Read())
                            {
                                Reason Rea = new Reason();

                                Rea.ReasonID = D.SQLGetId(R, 0);
                                Rea.ReasonName = D.SQLGetString(R, 1);

                                Reasons.Add(Rea);
                            }
                        }
                    }
                }
              
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load the reasons", ex);
            }

            return Reasons;
        }
    }
}
