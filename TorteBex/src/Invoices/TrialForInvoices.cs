/*
 * Builds an audit-trail report of invoices not marked cancelled, for a date range.
 * GetTrailForInvoicesReport sets up a two-column sheet, and ActiveInvoices passes empty filters to
 * getInvTransactions. That method queries invoice transactions and writes them grouped by invoice,
 * with a total for each invoice. The sheet then goes to Converter.ConvertFromExcel together with a
 * title and description lines. The date range, the date choice and the row cursor live in fields
 * that must be set before the query runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using DatabaseHandlers;
using SBase;
using TorteBex.ReportConverter;
using SdlUtils.Structs;

namespace TorteBex.Invoices
{
  public class TrialForInvoices
  {
    /// <summary>
    /// The numbering follows the pByDate argument: 0 for the issue date, 1 for the created date and
    /// 2 for the cancel date.
    /// </summary>
    private enum ByDate
    {
      EffectiveDate,
      CreatedDate,
      Cancelled
    }

    private ClosedXML mExcelView;

    private DateTime mStartDate;
    private DateTime mEndDate;
    private int mByDate;

    /// <summary>
    /// One-based sheet cursors. mRow only ever increases, so each block is written below the
    /// previous one.
    /// </summary>
    private int mCol = 1;
    private int mRow = 1;

    public Report GetTrailForInvoicesReport(DateTime pStartDate, DateTime pEndDate, int pByDate)
    {
      mExcelView = new ClosedXML("Audit Trail for Invoices");

      mStartDate = pStartDate;
      mEndDate = pEndDate;
      mByDate = pByDate;

      var lDescriptions = new List<string>
      {
        "This report lists all invoices for the period selected.",
        "The effective date or creation date can be used as the selection criteria.",
        "The effective date is the date that appears on the invoice. It is set as the creation date unless altered.",
        "The report displays the detail of all transactions that appear on the invoice."
      };

      // The first column is text-formatted ("@"), 40 wide and left aligned. The second column uses
      // the currency format, is 17 wide and right aligned. Both use an 8-point font.
      mCol = 1;
      mExcelView.setColFontSize(mCol, 8);
      mExcelView.setColWidth(mCol, 40);
      mExcelView.setColFormat(mCol, "@");
      mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
      mCol++;
      mExcelView.setColFontSize(mCol, 8);
      mExcelView.setColWidth(mCol, 17);
      mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
      mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);

      ActiveInvoices();

      return Converter.ConvertFromExcel(mExcelView, "Audit Trail for Invoices", lDescriptions, pStartDate, pEndDate);
    }

    private void ActiveInvoices()
    {
      var lWhereStr = "";
      var lJoinStr = "";
      // Passing false keeps only invoices not marked cancelled, and it also drops any of their
      // transaction links that are marked cancelled.
      getInvTransactions(mStartDate, mEndDate, lWhereStr, lJoinStr, false);
    }

    private void getInvTransactions(DateTime pStartDate, DateTime pEndDate, string pWhereStr, string pJoinStr, bool pIsCancelled)
    {
      decimal lAmt;
      lAmt = 0;
      int lInvoiceID;
      lInvoiceID = -1;
      int lLastInvoiceID;
      lLastInvoiceID = 0;
      decimal lTotal = 0;

      string lByDateWhere = "";
      // Picks which invoice date column both parameters are compared against; for example, 1
      // filters on SdInvoices.DateCreated.
      if (mByDate == (int) ByDate.EffectiveDate)
        lByDateWhere = " SdInvoices.IssueDate >=@StartDate AND SdInvoices.IssueDate <=@EndDate ";
      else if (mByDate == (int) ByDate.CreatedDate)
        lByDateWhere = " SdInvoices.DateCreated >=@StartDate AND SdInvoices.DateCreated  <=@EndDate ";
      else if (mByDate == (int) ByDate.Cancelled)
        lByDateWhere = "SdInvoices.CancelDate >=@StartDate  AND SdInvoices.CancelDate <=@EndDate ";

      try
      {
        // The loop reads result columns by index in this select order: ID, invoice comments,
        // created date, creator, cancel date, canceller, reason, transaction comments, amount.
        // Sorting by InvoiceID first is what lets the loop treat consecutive rows as one invoice.
        var lSQL = "SELECT SdInvoices.InvoiceID, SdInvoices.Comments, SdInvoices.DateCreated, "
                   + " (SELECT (SdUsers.Firstname + ' ' + SdUsers.LastName) FROM SdUsers (NOLOCK) WHERE SdUsers.UserID=SdInvoices.UserID) AS UserName, SdInvoices.CancelDate, "
                   + " (SELECT (SdUsers.Firstname + ' ' + SdUsers.LastName) FROM SdUsers (NOLOCK) WHERE SdUsers.UserID=SdInvoices.Cancel_UserID) AS UserName, SdInvoices.CancelReason, "
                   + " SdTransactions.Comments, SxInvoiceTransaction.Amount "
                   + "FROM SdTransactions "
                   + " INNER JOIN SxInvoiceTransaction (NOLOCK) ON SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID"
                   + " INNER JOIN SdInvoices (NOLOCK) ON SdInvoices.InvoiceID = SxInvoiceTransaction.InvoiceID"
                   + pJoinStr
                   + " WHERE SdInvoices.IsCancelled =  " + DatabaseHandler.SQLBoolean(pIsCancelled)
                   + " AND " + lByDateWhere
                   + pWhereStr
                   + (!pIsCancelled ? " AND SxInvoiceTransaction.IsCancelled = " + DatabaseHandler.SQLBoolean(false) : "")
                   + " ORDER BY SdInvoices.InvoiceID,SdTransactions.ProductID,SdTransactions.LevyID, "
                   + "SdTransactions.ExpenseTypeID,SdTransactions.PaymentTypeID";
        // The end parameter becomes the last second of the end day (date plus one day minus one
        // second), so transactions made at any time that day are included.
        var lParams = new List<DBParam>
        {
          new DBParam{Name = "@StartDate", DBType = DbType.DateTime, Value = pStartDate.Date},
          new DBParam {Name = "@EndDate", DBType = DbType.DateTime, Value = (pEndDate.Date).AddDays(1).AddSeconds(-1)}
        };

        DataSet lDs = HelperClass.GetDataSet2(lSQL, lParams);
        DataTable lTable = HelperClass.GetDataSetTable(lDs);
        foreach (DataRow lRow in lTable.Rows)
        {
          lInvoiceID = Utils.SQLObjectGetId(lRow[0]);
          // When the invoice ID changes, the previous invoice gets its bold Total row and a spacer
          // row before the new heading is written. Starting lLastInvoiceID at 0 skips that total
          // for the first invoice.
          if (lInvoiceID != lLastInvoiceID)
          {
            if (lLastInvoiceID != 0)
            {
              //Add Last Invoice Total
              mCol = 1;
              mExcelView.setRowFontBold(mRow);
              mExcelView.setCellValue(mRow, mCol, "Total");
              mCol++;
              mExcelView.setCellValue(mRow, mCol, lTotal);
              mCol++;
              lTotal = 0; //clear the total
              mRow++;
              mRow++;
            }
            //new invoice, add blank provid inv no
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowFontSize(mRow, 9);
            mExcelView.setCellValue(mRow, mCol, "Invoice No. " + lInvoiceID);
            mRow++;
            mExcelView.setCellValue(mRow, mCol, Utils.SQLObjectGetString(lRow[1]).Trim() + " - Generated on : " + Utils.SQLObjectGetDateTime(lRow[2]).ToString("dd/MM/yyyy") + " - By: " + Utils.SQLObjectGetString(lRow[3]).Trim());
            mCol = 1;
            mRow++;
            // The cancelled-on line is added only when cancel date is the selection criterion.
            if (mByDate == (int) ByDate.Cancelled)
            {
              mCol = 1;
              mExcelView.setCellValue(mRow, mCol, "Cancelled on : " + Utils.SQLObjectGetDateTime(lRow[4]).ToString("dd/MM/yyyy") + " - By: " + Utils.SQLObjectGetString(lRow[5]).Trim() + " - Reason: " + Utils.SQLObjectGetString(lRow[6]).Trim());
              mRow++;
            }
          }
          //write invoice line
          mCol = 1;
          mExcelView.setCellValue(mRow, mCol, Utils.SQLObjectGetString(lRow[7]).Trim());
          mCol++;
          lAmt = Utils.SQLObjectGetDecimal(lRow[8]);
          mExcelView.setCellValue(mRow, mCol, lAmt);
          mCol++;
          // lTotal sums the amount column for the current invoice only; for example, 20.00 and
          // 5.25 give 25.25.
          lTotal = lTotal + Utils.SQLObjectGetDecimal(lRow[8]);
          mRow++;
          lLastInvoiceID = lInvoiceID;
        }
        //end off the final invoice total
        if (lLastInvoiceID != 0)
        {
          //Add Last Invoice Total
          mCol = 1;
          // Writes the final invoice's total, because the loop only writes a total when the next
          // invoice starts. With no rows returned, lLastInvoiceID stays 0 and nothing is added.
          mExcelView.setRowFontBold(mRow);
          mExcelView.setCellValue(mRow, mCol, "Total");
          mCol++;
          mExcelView.setCellValue(mRow, mCol, lTotal);
          mCol++;
          lTotal = 0; //clear the total
          mRow++;
          mRow++;
        }
      }
      catch (Exception ex)
      {
        // Rethrows with the original exception kept as the inner exception and its message reused.
        throw new Exception(ex.Message, ex);
      }
    }
  }
}
