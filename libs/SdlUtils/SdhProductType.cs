using System;
using System.Data;

namespace SdlUtils
{
    /// <summary>What the reports read of a product type (room types: kind, size, ghost, conference), from its SdlProductTypes row.</summary>
    public partial class SdhProductType
    {
        DataRow mReportRow;

        public bool IsGhostRoom { get { return SdlData.GetBool(reportRow(), "IsGhostRoom"); } }
        public bool IsConference { get { return SdlData.GetBool(reportRow(), "IsConference"); } }
        public bool IsConferenceRoom { get { return SdlData.GetBool(reportRow(), "IsConferenceRoom"); } }
        public bool IsMiniBar { get { return SdlData.GetBool(reportRow(), "IsMiniBar"); } }

        /// <summary>The type's SdlProductTypes row, read on first use.</summary>
        DataRow reportRow()
        {
            if (mReportRow == null)
            {
                DataTable lTable = SdlData.GetTable("SELECT * FROM SdlProductTypes WITH (NOLOCK) WHERE ProductTypeID = " + ProductTypeID);
                // An unknown type gets a detached blank row rather than failing. That row is kept,
                // so the query runs only once and the flags read from an empty row.
                mReportRow = lTable.Rows.Count > 0 ? lTable.Rows[0] : lTable.NewRow();
            }
            return mReportRow;
        }
    }
}
