/*
 * Builds a one-sheet spreadsheet of marketing contacts. The constructor writes a bold header row
 * and then one row per contact, showing empty text fields as "n/a". GetBytes returns the finished
 * workbook as bytes. The mCol and mRow cursors move across and down the sheet as cells are
 * written.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using SdlUtils.Structs;

namespace TorteBex.General
{
  public class MarketingContacts
  {
    public ClosedXML mExcelView;

    /// <summary>
    /// Column and row cursors start at 1. Each setCellValue call that uses mCol++ writes its cell
    /// and then steps to the next column.
    /// </summary>
    private int mCol = 1;
    private int mRow = 1;

    public MarketingContacts(List<MarketingContact> pMarketingContacts)
    {
      mExcelView = new ClosedXML("Marketing");
      mCol = 1;
      mRow = 1;
      mExcelView.setCellValue(mRow, mCol++, "Title");
      mExcelView.setCellValue(mRow, mCol++, "Firstname");
      mExcelView.setCellValue(mRow, mCol++, "Lastname");
      mExcelView.setCellValue(mRow, mCol++, "Email");
      // mCol is 5 at this point, so the text format is set on the Mobile column before its header
      // is written.
      mExcelView.setColFormatText(mCol);
      mExcelView.setCellValue(mRow, mCol++, "Mobile");
      mExcelView.setCellValue(mRow, mCol++, "Visits");
      mExcelView.setColAlignment(mCol, HorizontalAlignment.Center);
      mExcelView.setCellValue(mRow, mCol++, "Nationality");
      mExcelView.setCellValue(mRow, mCol++, "Province");
      mExcelView.setCellValue(mRow, mCol++, "City/Town");
      mExcelView.setCellValue(mRow, mCol++, "Code");
      mExcelView.setRowFontBold(mRow);
      mExcelView.setRowFontSize(mRow, 10);
      mRow++;
      // Data starts on row 2. mCol is reset to 1 for every contact so that each row lines up under
      // the ten headers.
      foreach (MarketingContact lMarketingContact in pMarketingContacts)
      {
        mCol = 1;
        mExcelView.setCellValue(mRow, mCol++, getString(lMarketingContact.TitleName));
        mExcelView.setCellValue(mRow, mCol++, getString(lMarketingContact.FirstName));
        mExcelView.setCellValue(mRow, mCol++, getString(lMarketingContact.LastName));
        mExcelView.setCellValue(mRow, mCol++, getString(lMarketingContact.EmailAddress));
        mExcelView.setCellValue(mRow, mCol++, getString(lMarketingContact.CellNumber));
        mExcelView.setCellValue(mRow, mCol++, getString(lMarketingContact.NumberOfVisits.ToString()));
        mExcelView.setCellValue(mRow, mCol++, getString(lMarketingContact.AddressCountryName));
        mExcelView.setCellValue(mRow, mCol++, getString(lMarketingContact.AddressPostalProv));
        mExcelView.setCellValue(mRow, mCol++, getString(lMarketingContact.AddressPostalCity));
        mExcelView.setCellValue(mRow, mCol++, getString(lMarketingContact.AddressPostalCode));
        mRow++;
      }
      // This runs once, after every row has been written, so the column widths fit the longest
      // values.
      mExcelView.adjustToContents();
    }

    /// <summary>
    /// Returns "n/a" for null or empty input and otherwise returns the input unchanged, so no data
    /// cell is left blank.
    /// </summary>
    private string getString(string pString)
    {
      if (string.IsNullOrEmpty(pString))
      {
        pString = "n/a";
      }
      return pString;
    }

    public byte[] GetBytes()
    {
      return mExcelView.GetAsStreamBytes();
    }

  }
}
