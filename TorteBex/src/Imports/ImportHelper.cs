/*
 * Static helpers shared by the spreadsheet imports. They turn uploaded bytes into a workbook, copy
 * a cell range into a DataTable of strings, and turn possibly null objects into strings.
 */
using System.Data;
using System.IO;
using ClosedXML.Excel;
using SdlUtils;
using static SdlUtils.SdlAttachment;

namespace TorteBex.Imports
{
  public class ImportHelper
  {
    public static XLWorkbook ConvertFileToWorkbook(PostedFile pFileData)
    {
      var lStream = new MemoryStream();
      lStream.Write(pFileData.Data, 0, pFileData.Data.Length);
      // Rewinds the stream to its start, because the workbook reads from the current position,
      // which is the end of the stream after Write.
      lStream.Seek(0, SeekOrigin.Begin);
      return new XLWorkbook(lStream);
    }

    public static DataTable ReadFileToDataTable(IXLRange pRange)
    {
      var lDataTable = new DataTable();

      // Columns are named "1", "2" and so on, one per range column. Rows are then filled by
      // zero-based position, with each cell stored as the text of its Value.
      var lColumnCount = 1;
      foreach (IXLRangeColumn lColumn in pRange.Columns())
      {
        lDataTable.Columns.Add(lColumnCount.ToString());
        lColumnCount++;
      }
      foreach (IXLRangeRow lRow in pRange.Rows())
      {
        lDataTable.Rows.Add();
        lColumnCount = 0;
        foreach (IXLCell lCell in lRow.Cells())
        {
          lDataTable.Rows[lDataTable.Rows.Count - 1][lColumnCount] = lCell.Value.ToString();
          lColumnCount++;
        }
      }
      return lDataTable;
    }

    public static string GetValue(object pObject)
    {
      if (pObject != null)
      {
        return pObject.ToString();
      }
      
      return "";
    }
  
  }
}
