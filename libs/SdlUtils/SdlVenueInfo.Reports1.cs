using System;
using System.Data;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace SdlUtils
{
    public partial class SdlVenueInfo
    {
        private DataRow mVenueRow;

        /// <summary>The symbol of the venue's currency (SdVenue.CurrencySymbol).</summary>
        public string CurrencySymbol
        {
            get { return getText("CurrencySymbol"); }
        }

        /// <summary>A text column of the venue's SdVenue row ("" where it is empty or the table lacks it).</summary>
        private string getText(string pColumn)
        {
            DataRow lRow = getVenueRow();
            return lRow == null || !lRow.Table.Columns.Contains(pColumn) || lRow[pColumn] == DBNull.Value ? "" : Convert.ToString(lRow[pColumn]).TrimEnd();
        }

        /// <summary>The venue's SdVenue row, read once.</summary>
        private DataRow getVenueRow()
        {
            if (mVenueRow == null)
            {
                using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
                {
                    lDb.CreateCommand("SELECT * FROM SdVenue WITH (NOLOCK) WHERE VenueID = " + VenueID, null);
                    DataTable lTable = new DataTable();
                    lDb.CreateAdapter().Fill(lTable);
                    mVenueRow = lTable.Rows.Count > 0 ? lTable.Rows[0] : lTable.NewRow();
                }
            }
            return mVenueRow;
        }
    }
}
