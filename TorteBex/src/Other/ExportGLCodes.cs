/*
 * Writes a list of GL code mappings to a single-sheet workbook and hands it back as bytes. The
 * constructor does all the work at once: it writes a header row in row 1, then one row per
 * TableData entry from row 2 down. GetBytes only serialises what was already written. isAllNumbers
 * decides which text values are stored with a leading single quote.
 */
using System;
using System.Windows.Forms;
using SdlUtils;

namespace TorteBex.Other
{
    public class ExportGLCodes
    {
        /// <summary>
        /// Public, so callers can reach the workbook directly; it is already filled by the time the
        /// constructor returns.
        /// </summary>
        public ClosedXML mExcelView;

        private int mRow = 1;
        private int mCol = 1;

        public ExportGLCodes(SdlGLCodesWeb pData)
        {
            mExcelView = new ClosedXML("GlCodes");
            mRow = 1;
            mCol = 1;

            exportGLCodesToExcel(pData);
        }

        /// <summary>
        /// mCol++ sits on the alignment call, so width and alignment both apply to the same column
        /// before the cursor moves on. Any exception, including a null field reaching isAllNumbers,
        /// is logged and swallowed. That leaves a partly filled sheet, which GetBytes still
        /// returns.
        /// </summary>
        private void exportGLCodesToExcel(SdlGLCodesWeb pData)
        {
            try
            {
                mExcelView.setCellValue(mRow, mCol, "Semper Product Code");
                mExcelView.setColWidth(mCol, 35);
                mExcelView.setColAlignment(mCol++, HorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "GL Account Code");
                mExcelView.setColWidth(mCol, 20);
                mExcelView.setColAlignment(mCol++, HorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "GL Account Description");
                mExcelView.setColWidth(mCol, 20);
                mExcelView.setColAlignment(mCol++, HorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "Accounting Account Type");
                mExcelView.setColWidth(mCol, 20);
                mExcelView.setColAlignment(mCol++, HorizontalAlignment.Center);
                mExcelView.setCellValue(mRow, mCol, "GL Account Type");
                mExcelView.setColWidth(mCol, 10);
                mExcelView.setColAlignment(mCol++, HorizontalAlignment.Center);

                for (int i = 0; i < pData.TableData.Count; i++)
                {
                    // Each entry resets to column 1 and moves down one row, so entry i lands on
                    // row i + 2.
                    mCol = 1;
                    mRow++;

                    if (isAllNumbers(pData.TableData[i].Name))
                    {
                        mExcelView.setCellValue(mRow, mCol++, "'" + pData.TableData[i].Name);
                    }
                    else
                    {
                        // Non-numeric names of ProductsBySubCategory entries get ten leading
                        // spaces, which indents them in the name column.
                        mExcelView.setCellValue(mRow, mCol++, ((pData.TableData[i].GLType == (int)SdlUtils.Enums.Enums.GlCodeType.ProductsBySubCategory) ? "          " : "") + pData.TableData[i].Name);        
                    }

                    if (isAllNumbers(pData.TableData[i].GLAccount))
                    {
                        mExcelView.setCellValue(mRow, mCol++, "'" + pData.TableData[i].GLAccount);
                    }
                    else
                    {
                        mExcelView.setCellValue(mRow, mCol++, pData.TableData[i].GLAccount);
                    }

                    if (isAllNumbers(pData.TableData[i].GLAccountDescription))
                    {
                        mExcelView.setCellValue(mRow, mCol++, "'" + pData.TableData[i].GLAccountDescription);
                    }
                    else
                    {
                        mExcelView.setCellValue(mRow, mCol++, pData.TableData[i].GLAccountDescription);
                    }
                    
                    mExcelView.setCellValue(mRow, mCol++, pData.TableData[i].GLAccountType);
                    mExcelView.setCellValue(mRow, mCol++, pData.TableData[i].GLType);
                }
            }
            catch(Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);
            }
        }

        /// <summary>
        /// Returns true when every character is a space or a Unicode numeric character, so "00123"
        /// and "12 34" give true and "A12" gives false. An empty string gives true and is written
        /// as just the quote. A null value throws.
        /// </summary>
        private bool isAllNumbers(string pValue)
        {
            char[] mArray = pValue.ToCharArray();
            bool mReturn = true;

            for (int i = 0; i < mArray.Length; i++)
            {
                if (mArray[i] != ' ' && !char.IsNumber(mArray[i]))
                {
                    mReturn = false;
                    break;
                }
            }

            return mReturn;
        }

        public byte[] GetBytes()
        {
            return mExcelView.GetAsStreamBytes();
        }
    }
}
