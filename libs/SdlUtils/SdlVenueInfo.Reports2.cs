using System;
using System.Data;

namespace SdlUtils
{
    public partial class SdlVenueInfo
    {
        /// <summary>The last month (1-12) of the venue's financial year (SdVenue.YearEnd); December where it is not set.</summary>
        public int YearEnd
        {
            get
            {
                int lMonth = getNumber("YearEnd");
                return lMonth >= 1 && lMonth <= 12 ? lMonth : 12;
            }
        }

        /// <summary>The rate name that the venue prices by default (SdVenue.DefaultRateNameID).</summary>
        public int DefaultRateNameID
        {
            get { return getNumber("DefaultRateNameID"); }
        }

        /// <summary>A number column of the venue's SdVenue row (0 where it is empty or the table lacks it).</summary>
        private int getNumber(string pColumn)
        {
            DataRow lRow = getVenueRow();
            return lRow == null || !lRow.Table.Columns.Contains(pColumn) || lRow[pColumn] == DBNull.Value ? 0 : Convert.ToInt32(lRow[pColumn]);
        }
    }
}
