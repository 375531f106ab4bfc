/*
 * Builds one spreadsheet of everything posted in a single accounting export and hands it to the
 * report converter for display. DisplayAsPostedReport runs a fixed series of sections: invoiced
 * sales with retained credits, deposit and other payments, refunds, gratuities, commission,
 * allocated expenses, credit notes and supplier invoices. Each section loads JSON objects from
 * SdlAccountingExports and filters them through mayShow. The write position lives in the mRow/mCol
 * fields, which every section advances and getPayments moves by reference, so the sections must
 * run in this order and each one starts from where the previous one stopped. Amounts from every
 * section except supplier invoices feed one running total, which becomes the grand total and, with
 * the opening balance added, the closing balance.
 */
using Newtonsoft.Json.Linq;
using TorteBex.ReportConverter;
using SdlUtils;
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Linq;
using System.Windows.Forms;

namespace TorteBex.Accounting_Close_and_Post
{
    /// <summary>
    /// Holds its worksheet and write cursor in fields, so one instance builds one report at a time.
    /// Each call to DisplayAsPostedReport replaces the worksheet and resets the cursor, so two
    /// overlapping calls on the same instance would write over each other's rows.
    /// </summary>
    public class DisplayAsPosted
    {
        /// <summary>
        /// Worksheet the current report is written into. It is created fresh at the start of each
        /// report and is handed to the converter once all sections are written.
        /// </summary>
        ClosedXML excelView;
        /// <summary>
        /// Column part of the write cursor. Sections set it back to 1 at the start of each row, and
        /// totals rows step it back from the last column written.
        /// </summary>
        int mCol;
        /// <summary>
        /// Row part of the write cursor. It only moves forward, and blank rows between sections
        /// come from extra increments.
        /// </summary>
        int mRow;
        /// <summary>
        /// Layout choice for the invoice and credit sections. Summary uses the invoice or credit
        /// date and has no Effective Date column; the other values add that column and use per-line
        /// dates.
        /// </summary>
        enum reportType
        {
            Detailed = 0,
            Summary = 1,
            Selected = 2
        }

        /// <summary>
        /// Tells addDebtor how to name and merge debtor entries: All folds every guest into one
        /// "Guest Control" entry, and Guests keeps one entry per reservation.
        /// </summary>
        enum debtorType
        {
            All = 0,
            Guests = 1
        }

        /// <summary>
        /// Returns the finished report viewer for export pExportId. Export 1 is treated as the
        /// first close: the period reads "Up until" the close date and GL codes are left blank in
        /// several sections. pSummarise collapses invoices to one row each and retained credits to
        /// one row per debtor. pGuestOnly limits every section to reservation records without an
        /// account. pCloseDate splits deposits from other payments, and pOpenBal is added to the
        /// grand total to give the closing balance.
        /// </summary>
        public Report DisplayAsPostedReport(int pExportId, bool pSummarise, bool pGuestOnly, DateTime pCloseDate, DateTime pPrevCloseDate, decimal pOpenBal)
        {
            // Fixed at Summary in this method, so every test of printType below takes its Summary
            // branch: the first header reads "Issue Date", no Effective Date column is added, and
            // invoice rows take their date from DueDate.
            reportType printType = reportType.Summary;

            int exportId = pExportId; 
            string excelTitle = "Accounting Exports Report";
            string formName = "Accounting Exports Report";
            // Lines of text passed to the converter with the worksheet: a description sentence and
            // the period covered.
            List<string> cols = new List<string>();

            cols.Add("This report shows all the data that was exported to your accounting system for the selected period that was closed off");
            // For export 1 the period has no start ("Up until" the close). Otherwise it runs from
            // one second after the previous close to this close, so the previous period's last
            // instant is not shown as part of this one.
            cols.Add("Period Closed Off : " + (exportId == 1 ? "Up until " + pCloseDate.ToString() : (pPrevCloseDate.AddSeconds(1).ToString() + " to " + pCloseDate.ToString())));

            // New worksheet for this report; any worksheet left in the field by an earlier call is
            // replaced here.
            excelView = new ClosedXML(formName);

            mCol = 1;
            mRow = 1;
            excelView.setRowFontBold(mRow);
            // The export id sits alone in row 1. The two increments that follow leave row 2 blank,
            // so the sales section title lands on row 3 and its header on row 4.
            excelView.setCellValue(mRow, mCol, "Export ID : " + exportId.ToString());
            mRow++;
            mRow++;
            // total1, excl1 and tax1 are scratch totals reused and reset by each later section.
            // The report* values accumulate across sections, and suppGrandTotal is kept apart from
            // them.
            decimal total1 = 0;
            decimal excl1 = 0;
            decimal tax1 = 0;
            decimal reportCollected = 0;
            decimal reportExcl = 0;
            decimal reportTax = 0;
            decimal suppGrandTotal = 0;
            int resId;

            String error;
            // main report
            try
            {
                excelView.setRowFontBold(mRow);
                // Section title on its own bold row; the post-increment moves the cursor to the
                // header row, which is also made bold.
                excelView.setCellValue(mRow++, mCol, "Invoiced Sales");
                excelView.setRowFontBold(mRow);
                excelView.setColWidth(mCol, 10);
                excelView.setColFontSize(mCol, 8);
                // The first column gets a date format, but the date cells in this column are
                // written as strings already formatted as dd/MM/yyyy.
                excelView.setColFormat(mCol, "dd/MM/yyyy");
                excelView.setColAlignment(mCol, System.Windows.Forms.HorizontalAlignment.Left);
                // With the Summary layout the header columns are: 1 Issue Date, 2 Invoice Nr, 3
                // Folio Nr, 4 Debtor, 5 GL Code, 6 GL Description, 7 Comments, 8 Quantity, 9 Tax,
                // 10 Amount (Excl), 11 Amount (Incl).
                excelView.setCellValue(mRow, mCol++, printType == reportType.Summary ? "Issue Date" : "Created Date");

                //if the visitor wants the transactions
                if (printType != reportType.Summary)
                {
                    excelView.setColWidth(mCol, 10);
                    excelView.setColFontSize(mCol, 8);
                    excelView.setColAlignment(mCol, System.Windows.Forms.HorizontalAlignment.Left);
                    excelView.setCellValue(mRow, mCol++, "Effective Date");
                }

                excelView.setColWidth(mCol, 10);
                excelView.setColFontSize(mCol, 8);
                excelView.setColAlignment(mCol, System.Windows.Forms.HorizontalAlignment.Right);
                excelView.setCellValue(mRow, mCol++, "Invoice Nr");
                excelView.setColWidth(mCol, 11);
                excelView.setColFontSize(mCol, 8);
                excelView.setColAlignment(mCol, System.Windows.Forms.HorizontalAlignment.Right);
                excelView.setCellValue(mRow, mCol++, "Folio Nr");
                excelView.setColWidth(mCol, 24);
                excelView.setColFontSize(mCol, 8);
                excelView.setColAlignment(mCol, System.Windows.Forms.HorizontalAlignment.Left);
                excelView.setCellValue(mRow, mCol++, "Debtor");
                excelView.setColWidth(mCol, 20);
                excelView.setColFontSize(mCol, 8);
                excelView.setColAlignment(mCol, System.Windows.Forms.HorizontalAlignment.Left);
                excelView.setCellValue(mRow, mCol++, "GL Code");
                excelView.setColWidth(mCol, 26);
                excelView.setColFontSize(mCol, 8);
                excelView.setColAlignment(mCol, System.Windows.Forms.HorizontalAlignment.Left);
                excelView.setCellValue(mRow, mCol++, "GL Description");
                excelView.setColWidth(mCol, 26);
                excelView.setColFontSize(mCol, 8);
                excelView.setColAlignment(mCol, System.Windows.Forms.HorizontalAlignment.Left);
                excelView.setCellValue(mRow, mCol++, "Comments");
                excelView.setColWidth(mCol, 11);
                excelView.setColFontSize(mCol, 8);
                excelView.setColAlignment(mCol, System.Windows.Forms.HorizontalAlignment.Center);
                excelView.setCellValue(mRow, mCol++, "Quantity");
                excelView.setColWidth(mCol, 20);
                excelView.setColFontSize(mCol, 8);
                // Tax, Amount (Excl) and Amount (Incl) get the worksheet's currency format for the
                // whole column, so the decimals written into them later display as money.
                excelView.setColFormat(mCol, excelView.getCurrencyFormat());
                excelView.setColAlignment(mCol, System.Windows.Forms.HorizontalAlignment.Right);
                excelView.setCellValue(mRow, mCol++, "Tax");
                excelView.setColWidth(mCol, 20);
                excelView.setColFontSize(mCol, 8);
                excelView.setColFormat(mCol, excelView.getCurrencyFormat());
                excelView.setColAlignment(mCol, System.Windows.Forms.HorizontalAlignment.Right);
                excelView.setCellValue(mRow, mCol++, "Amount (Excl)");
                excelView.setColWidth(mCol, 20);
                excelView.setColFontSize(mCol, 8);
                excelView.setColFormat(mCol, excelView.getCurrencyFormat());
                excelView.setColAlignment(mCol, System.Windows.Forms.HorizontalAlignment.Right);
                // No increment here: mCol is left on the Amount (Incl) column (11 in the Summary
                // layout). The invoice and credit rows also finish on this column, and the sales
                // totals row works back from it.
                excelView.setCellValue(mRow, mCol, "Amount (Incl)");
                // Columns 12 to 14 get width, size and currency format in advance. The payment
                // sections are three columns wider (14 columns) and their amounts fall into these
                // columns.
                excelView.setColWidth(mCol + 1, 20);
                excelView.setColFontSize(mCol + 1, 8);
                excelView.setColFormat(mCol + 1, excelView.getCurrencyFormat());
                excelView.setColAlignment(mCol + 1, System.Windows.Forms.HorizontalAlignment.Right);
                excelView.setColWidth(mCol + 2, 20);
                excelView.setColFontSize(mCol + 2, 8);
                excelView.setColFormat(mCol + 2, excelView.getCurrencyFormat());
                excelView.setColAlignment(mCol + 2, System.Windows.Forms.HorizontalAlignment.Right);
                excelView.setColWidth(mCol + 3, 20);
                excelView.setColFontSize(mCol + 3, 8);
                excelView.setColFormat(mCol + 3, excelView.getCurrencyFormat());
                excelView.setColAlignment(mCol + 3, System.Windows.Forms.HorizontalAlignment.Right);
                //get the invoices
                error = "";
                List<string> segments = new List<string>();
                List<JObject> objList = new List<JObject>();
                // Fills objList with the invoice objects for this one export; both range bounds
                // are exportId. The third argument is the negation of pSummarise. Each object
                // carries header fields (ResID, InvoiceID, DueDate, Debtor, Reference) and a Lines
                // array of amounts.
                SdlAccountingExports.TaxInvoices(false, ref objList, !pSummarise, exportId, exportId, out error, -1);

                segments.AddRange(from obj in segments
                                  select obj.ToString());

                // Summary rows need both the Summary layout and the caller's pSummarise flag. With
                // printType fixed at Summary, this follows pSummarise alone.
                bool doingSummary = printType == reportType.Summary && pSummarise == true;

                foreach (JObject obj in objList)
                {
                    //check whether according to the agruments passed that the record may be shown
                    if (mayShow(obj, pGuestOnly))
                    {
                        // A ResID of 0 or less means the invoice is not tied to a folio, and the
                        // Folio Nr cell is left empty.
                        resId = (int)obj["ResID"];
                        // Loops over lines, but in summary mode it leaves after the first line has
                        // been used to write a row holding the totals of the whole invoice.
                        foreach (JToken line in obj["Lines"])
                        {
                            mCol = 1;
                            mRow++;
                            if (doingSummary)
                            {
                                decimal oneTax = 0;
                                decimal oneExcl = 0;
                                decimal oneTotal = 0;
                                // Sums every line of the invoice, not just the current one. For
                                // example, lines with Total 115 and 57.50 give a single row
                                // showing 172.50.
                                getOneLine(obj["Lines"], out oneTax, out oneExcl, out oneTotal);
                                // When the line has no Created value the row uses the invoice
                                // DueDate. In the detailed layouts the skipped mCol keeps the
                                // blank Effective Date column so later cells stay aligned.
                                if (line["Created"] == null)
                                {
                                    excelView.setCellValue(mRow, mCol++, ((DateTime)obj["DueDate"]).ToString("dd/MM/yyyy"));
                                    if (printType != reportType.Summary)
                                    { mCol++; }
                                }
                                else
                                {
                                    excelView.setCellValue(mRow, mCol++, printType == reportType.Summary ? ((DateTime)obj["DueDate"]).ToString("dd/MM/yyyy") : ((DateTime)line["Created"]).ToString("dd/MM/yyyy"));
                                    if (printType != reportType.Summary)
                                    {
                                        excelView.setCellValue(mRow, mCol++, ((DateTime)line["Effective"]).ToString("dd/MM/yyyy"));
                                    }
                                }

                                // "@" is the Excel text format, so the invoice number is kept as
                                // text and not reformatted as a number.
                                excelView.setCellFormat(mRow, mCol, "@");
                                excelView.setCellValue(mRow, mCol++, (int)obj["InvoiceID"]);
                                excelView.setCellFormat(mRow, mCol, "@");
                                excelView.setCellValue(mRow, mCol++, resId > 0 ? resId.ToString() : "");
                                // The debtor name is written inside literal double quotes, and an
                                // empty debtor shows as "Casual Sale".
                                excelView.setCellValue(mRow, mCol++, "\"" + getDebtor(obj["Debtor"].ToString()) + "\"");
                                // GL Code, GL Description, Comments and Quantity are left blank
                                // because one summary row stands for all lines of the invoice.
                                excelView.setCellValue(mRow, mCol++, "");
                                excelView.setCellValue(mRow, mCol++, "");
                                excelView.setCellValue(mRow, mCol++, "");
                                excelView.setCellValue(mRow, mCol++, "");
                                excelView.setCellValue(mRow, mCol++, oneTax);
                                excelView.setCellValue(mRow, mCol++, oneExcl);
                                excelView.setCellValue(mRow, mCol, oneTotal);
                                // Summary totals feed the report-wide totals that the sales totals
                                // row and the grand total use.
                                reportCollected = reportCollected + oneTotal; //grand total
                                reportTax = reportTax + oneTax;
                                reportExcl = reportExcl + oneExcl;
                                // Ends the line loop after one row per invoice. Without it, each
                                // further line would write another row with the whole invoice
                                // total and count that total again.
                                break;
                            }
                            else
                            {

                                // Detailed path: one row per invoice line, each with its own GL
                                // code, description and amounts.
                                if (line["Created"] == null)
                                {
                                    excelView.setCellValue(mRow, mCol++, ((DateTime)obj["DueDate"]).ToString("dd/MM/yyyy"));
                                    if (printType != reportType.Summary)
                                    { mCol++; }
                                }
                                else
                                {
                                    excelView.setCellValue(mRow, mCol++, printType == reportType.Summary ? ((DateTime)obj["DueDate"]).ToString("dd/MM/yyyy") : ((DateTime)line["Created"]).ToString("dd/MM/yyyy"));
                                    if (printType != reportType.Summary)
                                    {
                                        excelView.setCellValue(mRow, mCol++, ((DateTime)line["Effective"]).ToString("dd/MM/yyyy"));
                                    }
                                }


                                excelView.setCellFormat(mRow, mCol, "@");
                                excelView.setCellValue(mRow, mCol++, (int)obj["InvoiceID"]);
                                excelView.setCellFormat(mRow, mCol, "@");
                                excelView.setCellValue(mRow, mCol++, resId > 0 ? resId.ToString() : "");
                                excelView.setCellValue(mRow, mCol++, "\"" + getDebtor(obj["Debtor"].ToString()) + "\"");
                                // GL Code is left blank for export 1.
                                excelView.setCellValue(mRow, mCol++, exportId == 1 ? "" : "\"" + line["Code"] + "\"");
                                excelView.setCellValue(mRow, mCol++, "\"" + line["Description"] + "\"");
                                // In the Summary layout the Comments column shows the invoice
                                // Reference. In other layouts it shows the line's Comments, which
                                // are blank for export 1.
                                excelView.setCellValue(mRow, mCol++, printType != reportType.Summary ? exportId == 1 ? "" : "\"" + line["Comments"] + "\"" : "\"" + obj["Reference"] + "\"");
                                excelView.setCellValue(mRow, mCol++, (int)line["Quantity"]);
                                excelView.setCellValue(mRow, mCol++, (decimal)line["Tax"]);
                                excelView.setCellValue(mRow, mCol++, (decimal)line["Exclusive"]);
                                excelView.setCellValue(mRow, mCol, (decimal)line["Total"]);

                                // Line amounts are added to the running totals as stored, with no
                                // change of sign.
                                reportCollected = reportCollected + (decimal)line["Total"]; //grand total
                                reportTax = reportTax + (decimal)line["Tax"];
                                reportExcl = reportExcl + (decimal)line["Exclusive"];
                            }

                        }
                    }
                }

                //report on credit notes
                error = "";
                segments = new List<string>();
                objList = new List<JObject>();
                // Retained credits go into a fresh list and their rows continue directly under the
                // invoice rows in the same columns, so both share one totals row.
                SdlAccountingExports.RetainedCredits(false, ref objList, exportId, exportId, out error, -1);

                segments.AddRange(from obj in segments
                           select obj.ToString());

                // Debtor names that already have a summary row in this section. A later credit for
                // the same debtor is skipped because its amounts were already summed into the
                // first row.
                List<string> creditNotesDateEffective = new List<string>();

                foreach (JObject obj in objList)
                {
                    //check whether according to the agruments passed that the record may be shown
                    if (mayShow(obj, pGuestOnly))
                    {
                        resId = (int)obj["ResID"];

                        //get the total of all the credit notes for this debtor for the allocated invoice
                        mCol = 1;
                        // The new row is claimed before the duplicate check below, so a debtor
                        // that is skipped still uses up a row.
                        mRow++;
                        //if doing a summary, need to group by debtor
                        if (doingSummary)
                        {
                            decimal oneTax = 0;
                            decimal oneExcl = 0;
                            decimal oneTotal = 0;
                            string debtor = getDebtor(obj["Debtor"].ToString());
                            // The first credit seen for a debtor writes the row; any later credit
                            // for that debtor is skipped.
                            if (creditNotesDateEffective.Contains(debtor))
                            {
                                continue;
                            }
                            else
                            {
                                creditNotesDateEffective.Add(debtor);
                            }

                            // Sums every record in the whole list with the same debtor name. For
                            // example, ReportTotal 115 with ReportTax 15, and ReportTotal 230 with
                            // ReportTax 30, give tax 45, excl 300 and total 345.
                            foreach (JObject debCred in objList)
                            {
                                //dont count this record if this has a different debtor
                                if (getDebtor(debCred["Debtor"].ToString()) != debtor)
                                {
                                    continue;
                                }

                                oneTax += (decimal)debCred["ReportTax"];
                                // The exclusive amount is derived, not read: ReportTotal minus
                                // ReportTax, so 115 total with 15 tax gives 100.
                                oneExcl += (decimal)debCred["ReportTotal"] - (decimal)debCred["ReportTax"];
                                oneTotal += (decimal)debCred["ReportTotal"];

                            }
                            // Uses the credit's Date when DateCreated is missing. In the Summary
                            // layout the conditional below also picks Date.
                            if (obj["DateCreated"] == null)
                            {
                                excelView.setCellValue(mRow, mCol++, ((DateTime)obj["Date"]).ToString("dd/MM/yyyy"));
                                if (printType != reportType.Summary)
                                { mCol++; }
                            }
                            else
                            {
                                excelView.setCellValue(mRow, mCol++, printType != reportType.Summary ? ((DateTime)obj["DateCreated"]).ToString("dd/MM/yyyy") : ((DateTime)obj["Date"]).ToString("dd/MM/yyyy"));
                                if (printType != reportType.Summary)
                                {
                                    excelView.setCellValue(mRow, mCol++, ((DateTime)obj["DateEffective"]).ToString("dd/MM/yyyy"));
                                }
                            }

                            excelView.setCellFormat(mRow, mCol, "@");
                            // The Invoice Nr shown is the one from the first credit found for this
                            // debtor, even when the row totals several credits.
                            excelView.setCellValue(mRow, mCol++, (int)obj["InvoiceID"]);
                            excelView.setCellFormat(mRow, mCol, "@");
                            excelView.setCellValue(mRow, mCol++, resId > 0 ? resId.ToString() : "");
                            excelView.setCellValue(mRow, mCol++, "\"" + debtor + "\"");
                            // Per-line detail is left blank because the row is a total for the
                            // debtor.
                            excelView.setCellValue(mRow, mCol++, "");
                            excelView.setCellValue(mRow, mCol++, "");
                            excelView.setCellValue(mRow, mCol++, "");
                            excelView.setCellValue(mRow, mCol++, "");
                            excelView.setCellValue(mRow, mCol++, oneTax);
                            excelView.setCellValue(mRow, mCol++, oneExcl);
                            excelView.setCellValue(mRow, mCol, oneTotal);

                            // Credits are added with the sign they are stored with, unlike the
                            // Credit Notes section further down, which negates its amounts.
                            reportCollected = reportCollected + oneTotal; //grand total
                            reportTax = reportTax + oneTax;
                            reportExcl = reportExcl + oneExcl;
                        }
                        else//not doing a  summary
                        {

                            // Detailed path: one row per retained credit, with its GL code,
                            // description and quantity.
                            if (obj["DateCreated"] == null)
                            {
                                excelView.setCellValue(mRow, mCol++, ((DateTime)obj["Date"]).ToString("dd/MM/yyyy"));
                                if (printType != reportType.Summary)
                                { mCol++; }
                            }
                            else
                            {
                                excelView.setCellValue(mRow, mCol++, printType != reportType.Summary ? ((DateTime)obj["DateCreated"]).ToString("dd/MM/yyyy") : ((DateTime)obj["Date"]).ToString("dd/MM/yyyy"));
                                if (printType != reportType.Summary)
                                {
                                    excelView.setCellValue(mRow, mCol++, ((DateTime)obj["DateEffective"]).ToString("dd/MM/yyyy"));
                                }
                            }


                            excelView.setCellFormat(mRow, mCol, "@");
                            excelView.setCellValue(mRow, mCol++, (int)obj["InvoiceID"]);
                            excelView.setCellFormat(mRow, mCol, "@");
                            excelView.setCellValue(mRow, mCol++, resId > 0 ? resId.ToString() : "");
                            excelView.setCellValue(mRow, mCol++, "\"" + getDebtor(obj["Debtor"].ToString()) + "\"");
                            // GL Code is left blank for export 1.
                            excelView.setCellValue(mRow, mCol++, exportId == 1 ? "" : "\"" + obj["GLCode"] + "\"");
                            excelView.setCellValue(mRow, mCol++, "\"" + obj["Description"] + "\"");
                            excelView.setCellValue(mRow, mCol++, printType != reportType.Summary ? exportId == 1 ? "" : "\"" + obj["Comments"] + "\"" : "\"" + obj["Reference"] + "\"");
                            excelView.setCellValue(mRow, mCol++, (int)obj["Qty"]);

                            excelView.setCellValue(mRow, mCol++, (decimal)obj["ReportTax"]);
                            // Exclusive is derived as ReportTotal minus ReportTax, the same as in
                            // the summary path.
                            excelView.setCellValue(mRow, mCol++, (decimal)obj["ReportTotal"] - (decimal)obj["ReportTax"]);
                            excelView.setCellValue(mRow, mCol, (decimal)obj["ReportTotal"]);

                            reportCollected = reportCollected + (decimal)obj["ReportTotal"]; //grand total
                            reportTax = reportTax + (decimal)obj["ReportTax"];
                            // Adds the derived exclusive amount to reportExcl, the same value
                            // written in the row above.
                            reportExcl = reportExcl + (decimal)obj["ReportTotal"] - (decimal)obj["ReportTax"];
                        }

                    }
                }

                // Totals row for invoices and retained credits. mCol sits on the Amount (Incl)
                // column (11 in the Summary layout), so stepping back 3 puts "Total" in Quantity
                // (8), with tax, excl and incl totals in columns 9, 10 and 11.
                mRow++;
                mCol = mCol - 3;
                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow, mCol++, "Total");
                excelView.setCellValue(mRow, mCol++, reportTax);
                excelView.setCellValue(mRow, mCol++, reportExcl);
                excelView.setCellValue(mRow, mCol, reportCollected);
                // Three increments leave two blank rows before the next section's title.
                mRow++;
                mRow++;
                mRow++;

                // get the invoiced actual payments
                error = "";
                segments = new List<string>();
                objList = new List<JObject>();
                // This payments list is used by the two payment sections and then by the refund,
                // gratuity and commission loops. objList must not be replaced until the commission
                // section is done.
                SdlAccountingExports.Payments(false, ref objList, exportId, exportId, out error, -1);
                segments.AddRange(from obj in segments
                           select obj.ToString());

                // Deposits first. Row, column and reportCollected go in by reference, so the
                // cursor and grand total come back advanced by that section.
                getPayments(true, ref mRow, ref mCol, excelView, objList, ref reportCollected, pCloseDate, pGuestOnly);
                mRow++;
                mRow++;
                mRow++;
                // Other payments use the same list with the opposite filter. Together the two
                // calls cover each payment once: deposits are folio payments dated after the
                // close, and everything else goes here.
                getPayments(false, ref mRow, ref mCol, excelView, objList, ref reportCollected, pCloseDate, pGuestOnly);

                mRow++;
                mRow++;
                mRow++;


                // Every following section starts a fresh header at the first column.
                mCol = 1;

                //REFUNDS
                excelView.setRowFontBold(mRow);
                // Refund section: 12 columns, ending with Amount (Incl) in column 12. Only the
                // inclusive amount is filled in on its rows.
                excelView.setCellValue(mRow++, mCol, "Refunds");
                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow, mCol++, "Created Date");
                excelView.setCellValue(mRow, mCol++, "Effective Date");
                excelView.setCellValue(mRow, mCol++, "Invoice Nr");
                excelView.setCellValue(mRow, mCol++, "Folio Nr");
                excelView.setCellValue(mRow, mCol++, "Debtor");
                excelView.setCellValue(mRow, mCol++, "GL Code");
                excelView.setCellValue(mRow, mCol++, "GL Description");
                excelView.setCellValue(mRow, mCol++, "Comments");
                excelView.setCellValue(mRow, mCol++, "Quantity");
                excelView.setCellValue(mRow, mCol++, "Tax");
                excelView.setCellValue(mRow, mCol++, "Amount (Excl)");
                excelView.setCellValue(mRow, mCol, "Amount (Incl)");


                // Holds the current record's expense type; it is overwritten for every record in
                // the three sections that scan the payments list.
                int expId = -1;
                total1 = 0;
                excl1 = 0;
                tax1 = 0;
                foreach (JObject obj in objList)
                {
                    //check whether according to the agruments passed that the record may be shown
                    if (mayShow(obj, pGuestOnly))
                    {
                        // ExpenseTypeID is read for every shown record, so each payment object is
                        // expected to carry it.
                        expId = (int)obj["ExpenseTypeID"];
                        // if no payment type then its a refund
                        if ((int)obj["PaymentTypeID"] <= 0 && SdlCache.IsRefund(expId))
                        {
                            mRow++;
                            mCol = 1;
                            resId = (int)obj["ResID"];
                            excelView.setCellValue(mRow, mCol++, ((DateTime)obj["DateCreated"]).ToString("dd/MM/yyyy"));
                            // The date format is applied to the Effective Date cell, but the value
                            // written is an already formatted string.
                            excelView.setCellFormat(mRow, mCol, "dd/MM/yyyy");
                            excelView.setCellValue(mRow, mCol++, ((DateTime)obj["DateEffective"]).ToString("dd/MM/yyyy"));
                            // Invoice Nr is left blank for refunds, and the text format keeps the
                            // Folio Nr that follows as text.
                            excelView.setCellFormatText(mRow, mCol);
                            excelView.setCellValue(mRow, mCol++, "");
                            excelView.setCellFormatText(mRow, mCol);
                            excelView.setCellValue(mRow, mCol++, resId > 0 ? resId.ToString() : "");
                            excelView.setCellValue(mRow, mCol++, "\"" + getDebtor(obj["Debtor"].ToString()) + "\"");
                            excelView.setCellValue(mRow, mCol++, "\"" + obj["GLCode"] + "\"");
                            excelView.setCellValue(mRow, mCol++, "\"" + obj["GLDesc"] + "\"");
                            excelView.setCellValue(mRow, mCol++, "\"" + obj["Reference"] + "\"");
                            excelView.setCellValue(mRow, mCol++, (int)obj["Qty"]);
                            // Tax and Amount (Excl) are left blank for refunds.
                            excelView.setCellValue(mRow, mCol++, "");
                            excelView.setCellValue(mRow, mCol++, "");

                            // Refund totals are negated for display and for the section total, so
                            // a stored -80 shows as 80.
                            excelView.setCellValue(mRow, mCol, (decimal)obj["Total"] * -1);

                            total1 = total1 + (decimal)obj["Total"] * -1;
                        }
                    }
                }
                // The refund section total joins the grand total.
                reportCollected = reportCollected + total1;

                // Refund rows end on column 12, so the totals row puts "Total" in column 11 and
                // the amount in column 12. The cursor is left on column 12.
                mRow++;
                mCol--;
                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow, mCol++, "Total");
                excelView.setCellValue(mRow, mCol, total1);
                mRow++;
                mRow++;
                mRow++;

                //-----------------------GRATUITIES---------------------------------------
                total1 = 0;
                // The gratuity title and header are written only when the first matching record is
                // found. If there is none, the section shows only its totals row.
                bool firstTime = false;
                foreach (JObject obj in objList)
                {
                    //check whether according to the agruments passed that the record may be shown
                    if (mayShow(obj, pGuestOnly))
                    {
                        expId = (int)obj["ExpenseTypeID"];
                        // no payment type & a gratuity expense type
                        if ((int)obj["PaymentTypeID"] <= 0)
                        {
                            // Records with no payment type and ExpenseTypeID 17, 18 or 19 belong
                            // to this section.
                            if (expId == 18 
                                || expId == 19 
                                || expId == 17)
                            {
                                // Written once; the header row is the row the cursor is on, and
                                // the first data row goes below it.
                                if (!firstTime)
                                {
                                    firstTime = true;
                                    mCol = 1;
                                    //create a row title
                                    excelView.setRowFontBold(mRow);
                                    excelView.setCellValue(mRow++, mCol, "Gratuity Paid");
                                    excelView.setRowFontBold(mRow);
                                    excelView.setCellValue(mRow, mCol++, "Created Date");
                                    excelView.setCellValue(mRow, mCol++, "Effective Date");
                                    excelView.setCellValue(mRow, mCol++, "Invoice Nr");
                                    excelView.setCellValue(mRow, mCol++, "Folio Nr");
                                    excelView.setCellValue(mRow, mCol++, "Debtor");
                                    excelView.setCellValue(mRow, mCol++, "GL Code");
                                    excelView.setCellValue(mRow, mCol++, "GL Description");
                                    excelView.setCellValue(mRow, mCol++, "Comments");
                                    excelView.setCellValue(mRow, mCol++, "Quantity");
                                    excelView.setCellValue(mRow, mCol++, "Tax");
                                    excelView.setCellValue(mRow, mCol++, "Amount (Excl)");
                                    excelView.setCellValue(mRow, mCol, "Amount (Incl)");
                                }
                                // Gratuity rows use the same 12-column layout as refunds.
                                mRow++;
                                mCol = 1;
                                resId = (int)obj["ResID"];
                                excelView.setCellValue(mRow, mCol++, ((DateTime)obj["DateCreated"]).ToString("dd/MM/yyyy"));
                                excelView.setCellFormat(mRow, mCol, "dd/MM/yyyy");
                                excelView.setCellValue(mRow, mCol++, ((DateTime)obj["DateEffective"]).ToString("dd/MM/yyyy"));
                                excelView.setCellFormatText(mRow, mCol);
                                excelView.setCellValue(mRow, mCol++, "");
                                excelView.setCellFormatText(mRow, mCol);
                                excelView.setCellValue(mRow, mCol++, resId > 0 ? resId.ToString() : "");
                                excelView.setCellValue(mRow, mCol++, "\"" + getDebtor(obj["Debtor"].ToString()) + "\"");
                                excelView.setCellValue(mRow, mCol++, "\"" + obj["GLCode"] + "\"");
                                excelView.setCellValue(mRow, mCol++, "\"" + obj["GLDesc"] + "\"");
                                excelView.setCellValue(mRow, mCol++, "\"" + obj["Reference"] + "\"");
                                excelView.setCellValue(mRow, mCol++, (int)obj["Qty"]);
                                excelView.setCellValue(mRow, mCol++, "");
                                excelView.setCellValue(mRow, mCol++, "");

                                // Negated the same way as refunds.
                                excelView.setCellValue(mRow, mCol, (decimal)obj["Total"] * -1);

                                total1 = total1 + (decimal)obj["Total"] * -1;
                            }
                        }
                    }
                }

                // Added to the grand total even when no gratuity rows were written, in which case
                // it adds zero.
                reportCollected = reportCollected + total1;
                mRow++;
                // The cursor is still on column 12 from either a gratuity row or the refund total,
                // so the totals land in columns 11 and 12 either way.
                mCol--;
                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow, mCol++, "Total");
                excelView.setCellValue(mRow, mCol, total1);
                mRow++;
                mRow++;
                mRow++;
                //-------------------------COMMISION PAID ----------------------

                mCol = 1;
                excelView.setRowFontBold(mRow);
                // Commission section: always has its title and header, even when there are no
                // rows.
                excelView.setCellValue(mRow++, mCol, "Commission Paid");
                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow, mCol++, "Created Date");
                excelView.setCellValue(mRow, mCol++, "Effective Date");
                excelView.setCellValue(mRow, mCol++, "Invoice Nr");
                excelView.setCellValue(mRow, mCol++, "Folio Nr");
                excelView.setCellValue(mRow, mCol++, "Debtor");
                excelView.setCellValue(mRow, mCol++, "GL Code");
                excelView.setCellValue(mRow, mCol++, "GL Description");
                excelView.setCellValue(mRow, mCol++, "Comments");
                excelView.setCellValue(mRow, mCol++, "Quantity");
                excelView.setCellValue(mRow, mCol++, "Tax");
                excelView.setCellValue(mRow, mCol++, "Amount (Excl)");
                excelView.setCellValue(mRow, mCol, "Amount (Incl)");


                total1 = 0;
                foreach (JObject obj in objList)
                {
                    //check whether according to the agruments passed that the record may be shown
                    if (mayShow(obj, pGuestOnly))
                    {
                        expId = (int)obj["ExpenseTypeID"];
                        // no payment type & expType == commissions
                        if ((int)obj["PaymentTypeID"] <= 0)
                        {
                            // Records with no payment type and ExpenseTypeID 6 belong to this
                            // section.
                            if (expId == 6)
                            {
                                mRow++;
                                mCol = 1;
                                resId = (int)obj["ResID"];
                                excelView.setCellValue(mRow, mCol++, ((DateTime)obj["DateCreated"]).ToString("dd/MM/yyyy"));
                                excelView.setCellFormat(mRow, mCol, "dd/MM/yyyy");
                                excelView.setCellValue(mRow, mCol++, ((DateTime)obj["DateEffective"]).ToString("dd/MM/yyyy"));
                                excelView.setCellFormatText(mRow, mCol);
                                excelView.setCellValue(mRow, mCol++, "");
                                excelView.setCellFormatText(mRow, mCol);
                                excelView.setCellValue(mRow, mCol++, resId > 0 ? resId.ToString() : "");
                                excelView.setCellValue(mRow, mCol++, "\"" + getDebtor(obj["Debtor"].ToString()) + "\"");
                                excelView.setCellValue(mRow, mCol++, "\"" + obj["GLCode"] + "\"");
                                excelView.setCellValue(mRow, mCol++, "\"" + obj["GLDesc"] + "\"");
                                excelView.setCellValue(mRow, mCol++, "\"" + obj["Reference"] + "\"");
                                excelView.setCellValue(mRow, mCol++, (int)obj["Qty"]);
                                excelView.setCellValue(mRow, mCol++, "");
                                excelView.setCellValue(mRow, mCol++, "");

                                // Commission amounts are negated like refunds and gratuities.
                                excelView.setCellValue(mRow, mCol, (decimal)obj["Total"] * -1);

                                total1 = total1 + (decimal)obj["Total"] * -1;
                            }
                        }
                    }
                }
                // This is the last use of the payments list; objList is replaced in the next
                // section.
                reportCollected = reportCollected + total1;
                mRow++;
                mCol--;
                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow, mCol++, "Total");
                excelView.setCellValue(mRow, mCol, total1);
                mRow++;
                mRow++;
                mRow++;

                //----------------Expense Allocations----------------------
                mCol = 1;
                excelView.setRowFontBold(mRow);
                // Expense allocation section: 7 columns, ending with Amount (Incl) in column 7.
                excelView.setCellValue(mRow++, mCol, "Allocated Expenses from previous closes");
                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow, mCol++, "Created Date");
                excelView.setCellValue(mRow, mCol++, "Invoice Nr");
                excelView.setCellValue(mRow, mCol++, "Folio Nr");
                excelView.setCellValue(mRow, mCol++, "Debtor");
                excelView.setCellValue(mRow, mCol++, "GL Code");
                excelView.setCellValue(mRow, mCol++, "GL Description");
                excelView.setCellValue(mRow, mCol, "Amount (Incl)");

                error = "";
                segments = new List<string>();
                objList = new List<JObject>();

                // Replaces objList with the expense allocations for this export.
                SdlAccountingExports.ExpenseAllocations(false, ref objList, exportId, exportId, out error, -1);

                segments.AddRange(from obj in segments
                           select obj.ToString());

                total1 = 0;
                foreach (JObject obj in objList)
                {
                    //check whether according to the agruments passed that the record may be shown
                    if (mayShow(obj, pGuestOnly))
                    {
                        resId = (int)obj["ResID"];
                        mRow++;
                        mCol = 1;
                        // The allocation Date fills the Created Date column.
                        excelView.setCellValue(mRow, mCol++, ((DateTime)obj["Date"]).ToString("dd/MM/yyyy"));
                        excelView.setCellFormatText(mRow, mCol);
                        // Invoice Nr is written as an integer into a cell formatted as text.
                        excelView.setCellValue(mRow, mCol++, (int)obj["InvoiceID"]);
                        excelView.setCellFormatText(mRow, mCol);
                        excelView.setCellValue(mRow, mCol++, resId > 0 ? resId.ToString() : "");
                        excelView.setCellValue(mRow, mCol++, "\"" + getDebtor(obj["Debtor"].ToString()) + "\"");
                        // GL Code and GL Description are both left blank for export 1.
                        excelView.setCellValue(mRow, mCol++, exportId == 1 ? "" : "\"" + obj["GLCode"] + "\"");
                        excelView.setCellValue(mRow, mCol++, exportId == 1 ? "" : "\"" + obj["GLDesc"] + "\"");
                        // Allocation totals keep the sign they are stored with.
                        excelView.setCellValue(mRow, mCol, (decimal)obj["Total"]);
                        total1 = total1 + (decimal)obj["Total"];
                    }
                }
                reportCollected = reportCollected + total1;
                // Rows end on column 7, so the totals row puts "Total" in column 6 and the amount
                // in column 7.
                mRow++;
                mCol--;
                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow, mCol++, "Total");
                excelView.setCellValue(mRow, mCol, total1);
                // Six increments leave five blank rows before the credit notes.
                mRow++;
                mRow++;
                mRow++;
                mRow++;
                mRow++;
                mRow++;

                //-------------CREDIT NOTES----------------
                mCol = 1;
                excelView.setRowFontBold(mRow);
                // Credit notes section: the same 12-column layout as refunds, with tax and
                // exclusive amounts filled in.
                excelView.setCellValue(mRow++, mCol, "Credit Notes");
                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow, mCol++, "Created Date");
                excelView.setCellValue(mRow, mCol++, "Effective Date");
                excelView.setCellValue(mRow, mCol++, "Invoice Nr");
                excelView.setCellValue(mRow, mCol++, "Folio Nr");
                excelView.setCellValue(mRow, mCol++, "Debtor");
                excelView.setCellValue(mRow, mCol++, "GL Code");
                excelView.setCellValue(mRow, mCol++, "GL Description");
                excelView.setCellValue(mRow, mCol++, "Comments");
                excelView.setCellValue(mRow, mCol++, "Quantity");
                excelView.setCellValue(mRow, mCol++, "Tax");
                excelView.setCellValue(mRow, mCol++, "Amount (Excl)");
                excelView.setCellValue(mRow, mCol, "Amount (Incl)");


                error = "";
                segments = new List<string>();
                List<JObject> invObj = new List<JObject>();
                List<string> invSeg = new List<string>();
                objList = new List<JObject>();
                // Fills objList with credit note objects, each with a Lines array, and also fills
                // invObj; only objList supplies the rows below.
                SdlAccountingExports.CreditNotes(false, ref objList, ref invObj, true, exportId, exportId, out error, -1);

                segments.AddRange(from obj in segments
                           select obj.ToString());

                invSeg.AddRange(from obj in invObj
                          select obj.ToString());

                total1 = 0;
                foreach (JObject obj in objList)
                {
                    if (mayShow(obj, pGuestOnly))
                    {
                        // One row per credit note line, whatever pSummarise is set to.
                        foreach (JToken line in obj["Lines"])
                        {
                            resId = (int)obj["ResID"];
                            mCol = 1;
                            mRow++;
                            // In the Summary layout the credit note Date is used and the Effective
                            // Date cell is left empty; other layouts use the line's Created and
                            // Effective dates.
                            excelView.setCellValue(mRow, mCol++, printType != reportType.Summary ? ((DateTime)line["Created"]).ToString("dd/MM/yyyy") : ((DateTime)obj["Date"]).ToString("dd/MM/yyyy"));
                            excelView.setCellFormat(mRow, mCol, "dd/MM/yyyy");
                            excelView.setCellValue(mRow, mCol++, printType != reportType.Summary ? ((DateTime)line["Effective"]).ToString("dd/MM/yyyy") : "");
                            excelView.setCellFormatText(mRow, mCol);
                            excelView.setCellValue(mRow, mCol++, (int)obj["InvoiceID"]);
                            excelView.setCellFormatText(mRow, mCol);
                            excelView.setCellValue(mRow, mCol++, resId > 0 ? resId.ToString() : "");
                            excelView.setCellValue(mRow, mCol++, "\"" + getDebtor(obj["Debtor"].ToString()) + "\"");
                            excelView.setCellValue(mRow, mCol++, "\"" + line["Code"] + "\"");
                            excelView.setCellValue(mRow, mCol++, "\"" + line["Description"] + "\"");
                            excelView.setCellValue(mRow, mCol++, "\"" + line["Comments"] + "\"");
                            excelView.setCellValue(mRow, mCol++, (int)line["Quantity"]);
                            // Tax, exclusive and total are all negated. A line stored with Total
                            // 115 shows as -115 if stored positive, or 115 if stored negative.
                            excelView.setCellValue(mRow, mCol++, (decimal)line["Tax"] * -1);
                            excelView.setCellValue(mRow, mCol++, (decimal)line["Exclusive"] * -1);

                            excelView.setCellValue(mRow, mCol, (decimal)line["Total"] * -1);

                            total1 = total1 + (decimal)line["Total"] * -1;
                        }
                    }
                }
                // Credit notes join the grand total with their negated sign.
                reportCollected = reportCollected + total1;
                mRow++;
                mCol--;
                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow, mCol++, "Total");
                excelView.setCellValue(mRow, mCol, total1);
                mRow++;
                mRow++;
                mRow++;

                //REPORT ON THE SUPPLIERS---------------------------------
                mCol = 1;
                excelView.setRowFontBold(mRow);
                // Supplier invoices: 11 columns, with a blank third column where the others have
                // Folio Nr.
                excelView.setCellValue(mRow++, mCol, "Supplier Invoices");

                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow, mCol++, "Created Date");
                excelView.setCellValue(mRow, mCol++, "Order Number");
                excelView.setCellValue(mRow, mCol++, "");
                excelView.setCellValue(mRow, mCol++, "Supplier Name");
                excelView.setCellValue(mRow, mCol++, "GL Code");
                excelView.setCellValue(mRow, mCol++, "GL Description");
                excelView.setCellValue(mRow, mCol++, "Comments");
                excelView.setCellValue(mRow, mCol++, "Quantity");
                excelView.setCellValue(mRow, mCol++, "Tax");
                excelView.setCellValue(mRow, mCol++, "Amount (Excl)");
                excelView.setCellValue(mRow, mCol, "Amount (Incl)");

                error = "";
                segments = new List<string>();
                objList = new List<JObject>();

                // Replaces objList with supplier invoices; each object has a Lines array that is
                // summed per invoice.
                SdlAccountingExports.SupplierInvoices(false, ref objList, exportId, exportId, out error, -1);

                segments.AddRange(from obj in segments
                           select obj.ToString());

                total1 = 0;
                foreach (JObject obj in objList)
                {
                    if (mayShow(obj, pGuestOnly))
                    {
                        mRow++;
                        mCol = 1;
                        // The scratch totals are reset for each supplier invoice, so each row
                        // shows only that invoice's line sums. suppGrandTotal carries the running
                        // sum across invoices.
                        total1 = 0;
                        excl1 = 0;
                        tax1 = 0;
                        // For example, lines of 100 + 15 tax and 50 + 7.50 tax give tax 22.50,
                        // excl 150 and total 172.50 on one row.
                        foreach (JToken line in obj["Lines"])
                        {
                            total1 = total1 + (decimal)line["Total"];
                            excl1 = excl1 + (decimal)line["Exclusive"];
                            tax1 = tax1 + (decimal)line["Tax"];
                        }

                        excelView.setCellValue(mRow, mCol++, ((DateTime)obj["Date"]).ToString("dd/MM/yyyy"));
                        excelView.setCellFormatText(mRow, mCol);
                        excelView.setCellValue(mRow, mCol++, "\"" + obj["OrderNumber"] + "\"");
                        excelView.setCellFormatText(mRow, mCol);
                        excelView.setCellValue(mRow, mCol++, "");
                        excelView.setCellValue(mRow, mCol++, "\"" + obj["SupplierName"] + "\"");
                        excelView.setCellValue(mRow, mCol++, "");
                        excelView.setCellValue(mRow, mCol++, "");
                        excelView.setCellValue(mRow, mCol++, "");
                        excelView.setCellValue(mRow, mCol++, "");
                        excelView.setCellValue(mRow, mCol++, tax1);
                        excelView.setCellValue(mRow, mCol++, excl1);
                        excelView.setCellValue(mRow, mCol, total1);
                        // Supplier amounts go only to suppGrandTotal and never to reportCollected,
                        // so they stay out of the grand total and the closing balance.
                        suppGrandTotal = suppGrandTotal + total1;
                    }
                }
                mRow++;
                // Rows end on column 11, so "Total" goes in column 10 and the amount in column 11.
                // mCol is not advanced, so the summary rows below also use columns 10 and 11.
                mCol--;
                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow, mCol, "Total");
                excelView.setCellValue(mRow, mCol + 1, suppGrandTotal);
                mRow++;
                mRow++;
                mRow++;

                excelView.setRowFontBold(mRow);
                // The grand total is the sum of every customer-side section total.
                excelView.setCellValue(mRow, mCol, "Grand Total");
                excelView.setCellValue(mRow++, mCol + 1, reportCollected);
                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow, mCol, "Closing Balance");
                // Closing balance is the opening balance plus the grand total; an opening balance
                // of 1000 with a grand total of -250 gives 750.
                excelView.setCellValue(mRow++, mCol + 1, (pOpenBal + reportCollected));
                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow, mCol, "Suppliers Total");
                excelView.setCellValue(mRow, mCol + 1, suppGrandTotal);


            }
            catch (Exception ex)
            {
                // Any failure while reading the exported objects or writing cells is rethrown with
                // this message, and the original exception is kept as the inner exception.
                throw new Exception("Could not generate report", ex);
            }

            // Passes the two text lines in cols and pCloseDate as both date arguments, then
            // returns the viewer the converter builds from the finished worksheet.
            ReportConverter.FromExcelReport convertReportObject = new ReportConverter.FromExcelReport(excelView, excelTitle, new List<String>(), cols, pCloseDate, pCloseDate, false);
            return convertReportObject.GetReportViewer();

        }

        /// <summary>
        /// Decides whether an exported record appears in a section. A missing AccID or ResID counts
        /// as -1.
        /// </summary>
        private bool mayShow(JObject pObj, bool pGuestOnly)
        {
            int reservationId = -1;
            int actualResId = -1;
            int actualAccId = -1;

            // AccID is read whenever it is present; only the guest filter uses it.
            if (pObj["AccID"] != null)
            {
                actualAccId = (int)pObj["AccID"];
            }

            // Guest-only mode keeps reservation records with no account. ResID 12 with AccID 0 is
            // shown, ResID 12 with AccID 5 is hidden, and ResID 0 is hidden.
            if (pGuestOnly)
            {
                if (pObj["ResID"] != null)
                {
                    actualResId = (int)pObj["ResID"];
                }
                if (actualResId <= 0 || actualAccId > 0)
                {
                    return false;
                }
            }

            // A record that passes the guest check is shown, and so is every record when
            // pGuestOnly is false.
            if (reservationId <= 0)
            {
                return true;
            }
            return reservationId == actualAccId;
        }

        /// <summary>
        /// Adds up Tax, Exclusive and Total over every line in pLines. An empty array gives three
        /// zeros.
        /// </summary>
        private void getOneLine(JToken pLines, out decimal tax, out decimal excl, out decimal total)
        {
            tax = 0;
            excl = 0;
            total = 0;
            foreach (JToken line in pLines)
            {
                tax = tax + (decimal)line["Tax"];
                excl = excl + (decimal)line["Exclusive"];
                total = total + (decimal)line["Total"];
            }
        }

        /// <summary>
        /// An empty or null debtor name is shown as "Casual Sale"; any other name is returned
        /// unchanged.
        /// </summary>
        private string getDebtor(string pDebtor)
        {
            if (string.IsNullOrEmpty(pDebtor))
            {
                return "Casual Sale";
            }
            return pDebtor;
        }

        /// <summary>
        /// Convenience overload: starts an empty debtor list and uses debtorType.All, then runs the
        /// full payment section.
        /// </summary>
        private void getPayments(bool pIsDeposit, ref int pRow, ref int pCol, ClosedXML pExcelView, List<JObject> pObjList, 
            ref decimal pAccGrandTotal, DateTime pCloseDate, bool pGuestOnly)
        {
            List<Debtor> listDebtors = new List<Debtor>();
            getPayments(pIsDeposit, ref pRow, ref pCol, pExcelView, pObjList,
                ref pAccGrandTotal, ref listDebtors, debtorType.All, pCloseDate, pGuestOnly);
        }

        /// <summary>
        /// Writes one payment section and adds its total to pAccGrandTotal. The same scan also
        /// merges each payment into pDebtors through addDebtor. With a null pExcelView nothing is
        /// written, but totals and debtors are still built.
        /// </summary>
        private void getPayments(bool pIsDeposit, ref int pRow, ref int pCol, ClosedXML pExcelView, List<JObject> pObjList, 
            ref decimal pAccGrandTotal, ref List<Debtor> pDebtors, debtorType pDebtorType, DateTime pCloseDate, bool pGuestOnly)
        {
            

            // The header has 14 columns, from Created Date to Amount (Incl), so pCol ends on
            // column 14.
            if (pExcelView != null)
            {
                pCol = 1;
                pExcelView.setRowFontBold(pRow);
                // The title reads "Deposit Payments Received" or "Other Payments Received".
                pExcelView.setCellValue(pRow++, pCol, (pIsDeposit ? "Deposit" : "Other") + " Payments Received");    
                pExcelView.setRowFontBold(pRow);
                pExcelView.setCellValue(pRow, pCol++, "Created Date");
                pExcelView.setCellValue(pRow, pCol++, "Effective Date");
                pExcelView.setCellValue(pRow, pCol++, "Bank Date");
                pExcelView.setCellValue(pRow, pCol++, "Invoice Date");
                pExcelView.setCellValue(pRow, pCol++, "Invoice Nr");
                pExcelView.setCellValue(pRow, pCol++, "Folio Nr");
                pExcelView.setCellValue(pRow, pCol++, "Debtor");
                pExcelView.setCellValue(pRow, pCol++, "GL Code");
                pExcelView.setCellValue(pRow, pCol++, "GL Description");
                pExcelView.setCellValue(pRow, pCol++, "Comments");
                pExcelView.setCellValue(pRow, pCol++, "Quantity");
                pExcelView.setCellValue(pRow, pCol++, "Tax");
                // Columns 13 and 14 are widened to 20 for the amount headers.
                pExcelView.setColWidth(pCol, 20);
                pExcelView.setCellValue(pRow, pCol++, "Amount (Excl)");
                pExcelView.setColWidth(pCol, 20);
                pExcelView.setCellValue(pRow, pCol, "Amount (Incl)");
            }
            decimal total = 0;
            int invId;
            int resId;
            DateTime bankDate;
            Debtor d;

            
            // The whole list is scanned, but the break below stops the section at the first shown
            // record without a payment type.
            foreach (JObject obj in pObjList)
            {
                if (mayShow(obj, pGuestOnly))
                {
                    //GL LIST ORDERED ON PAYMENT TYPE - IF NOT A PAYMENT TYPE THEN STOP (COULD BE A GIRO EXPENSE),
                    if ((int)obj["PaymentTypeID"] <= 0)
                    {
                        // Depends on the list ordering described above: every shown record after
                        // the first one with PaymentTypeID <= 0 is left out of both payment
                        // sections. The refund, gratuity and commission loops pick those records
                        // up later from the same list.
                        break;
                    }

                    // DateEffective is the date compared with the close date when deciding between
                    // deposits and other payments.
                    bankDate = (DateTime)obj["DateEffective"];

                    resId = (int)obj["ResID"];
                    //DEPOSITS ARE LINKED TO RESERVATIONS
                    //ALL OTHER PAYMENTS ARE LINKED TO CASUAL SALES OR TO ACCOUNTS
                    if (pIsDeposit)
                    {
                        // Deposits need a folio: records with ResID 0 or less never appear here.
                        if (resId <= 0)
                        {
                            continue;
                        }
                        // A folio payment dated on or before the close is left to the other
                        // section. For example, ResID 7 dated after the close is a deposit, and
                        // ResID 7 dated on the close date is not.
                        if (bankDate <= Convert.ToDateTime(pCloseDate))
                        {
                            continue;
                        }
                    }
                    else    //if not a deposit report all resIds for C/S and ignore dep later than closedate
                    {
                        // Skips only the folio payments dated after the close, which are the
                        // deposits. Payments with no folio appear here whatever their date.
                        if ((resId > 0) && (bankDate > Convert.ToDateTime(pCloseDate)))
                        {
                            continue;
                        }
                    }
                    invId = (int)obj["InvoiceID"];
                    if (pExcelView != null)
                    {
                        pRow++;
                        pCol = 1;
                        pExcelView.setCellValue(pRow, pCol++, ((DateTime)obj["DateCreated"]).ToString("dd/MM/yyyy"));
                        pExcelView.setCellFormat(mRow, mCol, "dd/MM/yyyy");
                        pExcelView.setCellValue(pRow, pCol++, ((DateTime)obj["DateEffective"]).ToString("dd/MM/yyyy"));
                        pExcelView.setCellFormat(mRow, mCol, "dd/MM/yyyy");
                        pExcelView.setCellValue(pRow, pCol++, ((DateTime)obj["Date"]).ToString("dd/MM/yyyy"));
                        // IssueDateString is written as it comes from the record, without date
                        // parsing or formatting.
                        pExcelView.setCellValue(pRow, pCol++, obj["IssueDateString"]);
                        pExcelView.setCellFormatText(pRow, pCol);
                        // An InvoiceID of 0 or less leaves the Invoice Nr cell empty.
                        pExcelView.setCellValue(pRow, pCol++, invId > 0 ? invId.ToString() : "");
                        pExcelView.setCellFormatText(pRow, pCol);
                        pExcelView.setCellValue(pRow, pCol++, resId > 0 ? resId.ToString() : "");
                        pExcelView.setCellValue(pRow, pCol++, "\"" + getDebtor(obj["Debtor"].ToString()) + "\"");
                        pExcelView.setCellValue(pRow, pCol++, "\"" + obj["GLCode"] + "\"");
                        pExcelView.setCellValue(pRow, pCol++, "\"" + obj["GLDesc"] + "\"");
                        pExcelView.setCellValue(pRow, pCol++, "\"" + obj["Reference"] + "\"");
                        // Qty is written as the JSON token it comes as, without a cast to int.
                        pExcelView.setCellValue(pRow, pCol++, obj["Qty"]);
                        pExcelView.setCellValue(pRow, pCol++, "");
                        pExcelView.setCellValue(pRow, pCol++, "");
                        // Only the inclusive amount cell is given the currency format; Tax and
                        // Excl stay blank.
                        pExcelView.setCellFormat(pRow, pCol, pExcelView.getCurrencyFormat());
                        pExcelView.setCellValue(pRow, pCol, (decimal)obj["Total"] * -1);
                    }

                    // Payment totals are negated; a stored -500 shows as 500 and adds 500 to the
                    // section total.
                    total = total + (decimal)obj["Total"] * -1; //negatives

                    // Every written payment also becomes a Debtor entry carrying the negated
                    // amount, so addDebtor can merge balances by account, guest or casual sale.
                    d = new Debtor();
                    d.Balance = (decimal)obj["Total"] * -1;
                    d.Name = getDebtor(obj["Debtor"].ToString());
                    d.ReservationID = (int)obj["ResID"];
                    d.AccountID = (int)obj["AccID"];
                    addDebtor(ref pDebtors, d, pDebtorType);
                }
            }

            // The section total is added to the caller's grand total through the ref parameter.
            pAccGrandTotal = pAccGrandTotal + total;

            //only write out the totals for the details
            if (pExcelView != null)
            {
                pRow++;
                // The cursor is on column 14, so "Total" goes in column 13 and the amount in
                // column 14.
                pCol--;
                pExcelView.setRowFontBold(pRow);
                pExcelView.setCellValue(pRow, pCol++, "Total");
                // The total is written as a two-decimal string, unlike the other sections, which
                // write decimal values.
                pExcelView.setCellValue(pRow, pCol, total.ToString("0.00"));
            }
        }


        /// <summary>
        /// Merges one payment's debtor into pDebtors, adding its balance to an existing matching
        /// entry or appending it as a new entry. Naming and matching depend on pDebtorType.
        /// </summary>
        private void addDebtor(ref List<Debtor> pDebtors, Debtor pDebtor, debtorType pDebtorType)
        {
            // Guests mode keeps only reservation debtors without an account and adds the
            // reservation id to the name. For example, "Smith" with reservation 42 becomes "Smith
            // - 42".
            if (pDebtorType == debtorType.Guests)
            {
                if (pDebtor.AccountID > 0 || pDebtor.ReservationID <= 0)
                {
                    return;
                }
                pDebtor.Name = pDebtor.Name + " - " + pDebtor.ReservationID;
            }
            else if (pDebtorType == debtorType.All)
            {
                // All mode renames entries with no account: those without a reservation become
                // "Casual Sales", and those with one become "Guest Control", so all guests share
                // one entry.
                if (pDebtor.AccountID <= 0 && pDebtor.ReservationID <= 0)
                {
                    pDebtor.Name = "Casual Sales";
                }
                else if (pDebtor.AccountID <= 0 && pDebtor.ReservationID > 0)
                {
                    pDebtor.Name = "Guest Control";
                }
            }

            // The list is created here if the caller passed null; the ref parameter hands the new
            // list back.
            if (pDebtors == null)
            {
                pDebtors = new List<Debtor>();
            }

            // The first debtor goes straight into an empty list.
            if (pDebtors.Count <= 0)
            {
                pDebtors.Add(pDebtor);
                return;
            }

            //find creditor - if yes add to current balance
            bool found = false;
            Debtor d;
            // Match rules: an account debtor matches the same AccountID. A guest matches the
            // "Guest Control" entry in All mode or the same ReservationID in Guests mode. A casual
            // sale matches an entry with neither an account nor a reservation.
            for (int i = 0; i < pDebtors.Count; i++)
            {
                if (pDebtor.AccountID > 0)
                {
                    if (pDebtors[i].AccountID != pDebtor.AccountID)
                    {
                        continue;
                    }
                }
                else if (pDebtor.ReservationID > 0)
                {
                    if (pDebtorType == debtorType.All)
                    {
                        if (pDebtors[i].Name != "Guest Control")
                        {
                            continue;
                        }
                    }
                    else
                    {
                        if (pDebtors[i].ReservationID != pDebtor.ReservationID)
                        {
                            continue;
                        }
                    }
                }
                else
                {
                    // Casual sales only merge with entries that have neither an account nor a
                    // reservation.
                    if (pDebtors[i].AccountID > 0 || pDebtors[i].ReservationID > 0)
                    {
                        continue;
                    }   
                }

                // Reads the matching entry, adds the new balance and stores the entry back in its
                // slot. For example, Guest Control at 200 plus a guest payment of 50 becomes 250.
                d = pDebtors[i];
                found = true;

                d.Balance = d.Balance + pDebtor.Balance;
                pDebtors[i] = d;
                break;
            }

            // No matching entry was found, so the debtor is added as a new entry with its own
            // balance.
            if (!found)
            {
                pDebtors.Add(pDebtor);
            }
        }
    }
}
