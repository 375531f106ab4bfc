namespace TorteBex
{
    public partial class ClosedXML
    {
        /// <summary>Writes a cell named by its column letters ("F").</summary>
        public void setCellValue(int pRow, string pCol, object pValue)
        {
            // Column letters become the column number on the sheet written to: "F" gives 6.
            setCellValue(pRow, ActiveSheet.Column(pCol).ColumnNumber(), pValue);
        }
    }
}
