/*
 * Builds the employee activity log as a spreadsheet and converts it into a Report.
 * EmployeeActivityLogReport creates the ClosedXML view, parses the optional reservation ID,
 * fetches activities from SdlActivityLog and hands them to GenerateReport, then converts the
 * filled view. GenerateReport writes a header row through generateHeader, then a bold title row
 * for each category from getSubHeaders, followed by that category's activities. The three methods
 * share mExcelView, mRow and mCol, so GenerateReport may run only after mExcelView has been
 * created.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SBase;
using TorteBex.ReportConverter;
using SdlUtils;
using SdlUtils.Structs;
using SdlUtils.Enums;

namespace TorteBex.SystemReports
{
    public class EmployeeActivityLog
    {
        #region Local variables
        /// <summary>
        /// Descriptions are cut to this many characters before being written, since an Excel cell
        /// holds at most 32,767 characters.
        /// </summary>
        private readonly int mMaxLength = 32766;

        /// <summary>
        /// The worksheet being filled; a new one is created on every EmployeeActivityLogReport
        /// call.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// The next column to write in the current row; it is reset to 1 at the start of each row.
        /// </summary>
        private int mCol;
        /// <summary>
        /// The current worksheet row, advanced as category titles and activity rows are written.
        /// </summary>
        private int mRow;
        #endregion

        #region Local methods

        /// <summary>
        /// Returns the converted report for the given dates. pResID is optional text, and
        /// pTableName, pSearchDates, pSelectedCategory and pUserID go unchanged to the activity
        /// query.
        /// </summary>
        public Report EmployeeActivityLogReport(DateTime pStartDate, DateTime pEndDate, string pResID, int pSelectedCategory, bool pSearchDates, int pUserID, string pTableName)
        {
            string reportName;
            List<string> Filters = new List<string>();
            reportName = "Employee Activity Log";
            Filters.Add("Generates a log of all active employee(s) activities for user specified dates.");
            Filters.Add("Log is divided into the categories: Reservation, System, Transaction, Conference & Stock.");

            mExcelView = new ClosedXML("Employee Activity Log");
            mCol = 1;
            mRow = 1;

            //get activities
            int resID = -1;

            try
            {
                // An empty or null pResID keeps -1. Text that is not an integer makes
                // Convert.ToInt32 throw, and the catch also falls back to -1, so "12" gives 12 but
                // "R12" gives -1.
                if(!string.IsNullOrEmpty(pResID))
                    resID = Convert.ToInt32(pResID);
            }
            catch
            {
                resID = -1;
            }

            // The query result goes straight to GenerateReport; a null list leaves the sheet
            // empty, without even the header row.
            GenerateReport(SdlActivityLog.GetActivities(pStartDate, pEndDate, resID, pTableName, pSearchDates, pSelectedCategory, pUserID));

            // Converts the filled view together with the report name, the two filter lines and the
            // requested date range.
            return Converter.ConvertFromExcel(mExcelView, reportName, Filters, pStartDate, pEndDate);
        }

        /// <summary>
        /// Writes pActivities into mExcelView, which must already exist. Each activity appears
        /// once, under the title of its own category, and the categories follow the alphabetical
        /// order of their titles.
        /// </summary>
        public void GenerateReport(List<ActivityDetails> pActivities)
        {
            if (pActivities == null)
            {
                return;
            }

            // Create column headers
            generateHeader();

            // getSubHeaders returns a SortedDictionary, so the groups come out in title order, not
            // in category-number order.
            foreach (KeyValuePair<string,int> catgory in getSubHeaders(pActivities))
            {
                // The two increments leave one blank row before each title. With the header in row
                // 1, the first title lands in row 3 and its first activity in row 4.
                mRow++;
                mRow++;
                mExcelView.setRowFontBold(mRow);
                // Column 1 gets the text format "@", so titles and user names are never
                // reinterpreted as numbers or dates.
                mExcelView.setColFormat(1, "@");
                mExcelView.setColFontSize(1, 8);
                mExcelView.setColAlignment(1, HorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, 1, catgory.Key);

                foreach (ActivityDetails activity in pActivities)
                {
                    if (catgory.Value < 0 && activity.Category > 0)
                        continue;

                    // Only activities of this title's category are written here, so the whole list
                    // is scanned once per category.
                    if (activity.Category == catgory.Value)
                    {
                        mRow++;
                        // Each activity row restarts at column 1 and fills five columns in the
                        // header's order: user, date, reference, category and description.
                        mCol = 1;
                        mExcelView.setColFormat(mCol, "@");
                        mExcelView.setColFontSize(mCol, 8);
                        mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                        mExcelView.setCellValue(mRow, mCol++, activity.UserName);

                        mExcelView.setColFormat(mCol, "dd/MM/yyyy HH:mm:ss AM/PM");
                        mExcelView.setColFontSize(mCol, 8);
                        mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                        // The date is written as text in day/month/year form with a 24-hour time.
                        mExcelView.setCellValue(mRow, mCol++, activity.ActionDate.ToString("dd/MM/yyyy HH:mm:ss"));

                        mExcelView.setColFormat(mCol, "@");
                        mExcelView.setColFontSize(mCol, 8);
                        mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                        // A Tag of zero or less leaves the Reference cell blank.
                        mExcelView.setCellValue(mRow, mCol++, activity.Tag > 0 ? activity.Tag.ToString() : "");

                        mExcelView.setColFormat(mCol, "@");
                        mExcelView.setColFontSize(mCol, 8);
                        mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                        // The category cell repeats the group title, including any numeric suffix
                        // that getSubHeaders added.
                        mExcelView.setCellValue(mRow, mCol++, catgory.Key);

                        mExcelView.setColFormat(mCol, "@");
                        mExcelView.setColFontSize(mCol, 8);
                        mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                        // Truncate keeps a single cell within Excel's character limit.
                        string str = activity.Description.Truncate(mMaxLength);
                        mExcelView.setCellValue(mRow, mCol++, str);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the five column titles in row 1 and sets the format, font size, alignment and
        /// width of each column; row 1 is also registered as the column-header range. It resets
        /// mRow and mCol, so it must run before any data rows.
        /// </summary>
        private void generateHeader()
        {
            mCol = 1;
            mRow = 1;

            mExcelView.addRowToColumnHeadersRange(mRow);

            // Username
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol++, "Username");

            // Date
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 18);
            mExcelView.setCellValue(mRow, mCol++, "Activity Date");

            // Reservation Tag
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol++, "Reference");

            //Category
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 14);
            mExcelView.setCellValue(mRow, mCol++, "Category");

            // Description
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 60);
            mExcelView.setCellValue(mRow, mCol++, "Description");
        }

        /// <summary>
        /// Maps a display title to each distinct category number found in pActivities. Any number
        /// that is not one of the listed ActivityCategory values gets the title Unknown.
        /// </summary>
        private IDictionary<string,int> getSubHeaders(List<ActivityDetails> pActivities)
        {
            SortedDictionary<string, int> subHeaders = new SortedDictionary<string, int>();

            foreach (ActivityDetails activity in pActivities)
            {
                string category = "";
                switch ((ActivityCategory) activity.Category)
                {
                    case ActivityCategory.POS:
                        category = "POS";
                        break;
                    case ActivityCategory.Reservation:
                        category = "Reservation";
                        break;
                    case ActivityCategory.System:
                        category = "System";
                        break;
                    case ActivityCategory.Transaction:
                        category = "Transaction";
                        break;
                    case ActivityCategory.Contact:
                        category = "Contact";
                        break;
                    case ActivityCategory.Conference:
                        category = "Conference";
                        break;
                    case ActivityCategory.Stock:
                        category = "Stock";
                        break;
                    case ActivityCategory.Invoice:
                        category = "Invoice";
                        break;
                    case ActivityCategory.Rates:
                        category = "Rates";
                        break;
                    case ActivityCategory.Accounts:
                        category = "Accounts";
                        break;
                    case ActivityCategory.Reviews:
                        category = "Reviews";
                        break;
                    case ActivityCategory.Housekeeping:
                        category = "Housekeeping";
                        break;
                    case ActivityCategory.AutoMail:
                        category = "Automated Correspondence";
                        break;
                    case ActivityCategory.Document:
                        category = "Custom Documents";
                        break;
                    case ActivityCategory.Product:
                        category = "Products";
                        break;
                    default:
                        category = "Unknown";
                        break;
                }
                // ContainsValue keeps one entry per category number, wherever in the list that
                // number first appears.
                if (!subHeaders.ContainsValue(activity.Category))
                {
                    // When a second number yields a title that is already taken, as two
                    // unrecognised numbers both yielding Unknown do, the number is appended in
                    // brackets. This keeps Add from throwing on a duplicate key.
                    subHeaders.Add(subHeaders.ContainsKey(category) ? category + " (" + activity.Category + ")" : category,activity.Category);
                }

            }

            return subHeaders;
        }

        #endregion
    }
}
