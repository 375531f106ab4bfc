/*
 * Builds a spreadsheet report of active contacts and returns it as a Report. GetContactsReport
 * resets the shared row and column cursors, formats the sheet and calls getContacts. getContacts
 * turns the ContactReportModel flags into SQL JOIN and WHERE fragments and passes them to
 * printContacts. printContacts writes the header row, runs one grouped query and writes one sheet
 * row per result. Every step writes through the same mExcelView, mRow and mCol fields, so the
 * steps must run in this order on a fresh sheet, and the instance should not build two reports at
 * once.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Windows.Forms;
using DatabaseHandlers;
using SBase;
using TorteBex.ReportConverter;
using SdlUtils;
using SdlUtils.Structs;

namespace TorteBex.Contact_And_Accounts
{
    public class Contacts
    {
        /// <summary>
        /// Filter choices for the report. Arrival and Departure pick the date-based reservation
        /// filter, the contact type flags pick which ContactTypeIDs survive, and IDs greater than
        /// zero add equality or subquery filters.
        /// </summary>
        public struct ContactReportModel
        {
            public bool CustomerCheckBox;
            public bool EmployeeCheckBox;
            public bool CountryCheckBox;
            /// <summary>
            /// Read only when CountryCheckBox is set. Any value of 0 or above filters to that exact
            /// country. A negative value such as -1 keeps every contact that has a postal country.
            /// </summary>
            public int CountryID;
            public bool ArrivalRadioButton;
            public bool DepartureRadioButton;
            public bool PayRespRadioButton;
            public bool BookedByRadioButton;
            public bool TravelAgentCheckBox;
            public bool TourOperatorCheckBox;
            public bool IntTourOperatorCheckBox;
            public bool CompanyCheckBox;
            public bool OtherCheckBox;
            public bool PCOCheckBox;
            public bool SupplierCheckBox;
            public bool InternetChannelCheckBox;
            public bool ReservationCheckBox;
            public int ContactText1ID;
            public int ContactText2ID;
            public int InstanceID;
            public int ClassID;
            public bool checkBoxBL;
        }

        /// <summary>
        /// Cursors into the sheet, 1-based. mRow moves down as rows are written. mCol is reset to 1
        /// at the start of each row and advanced by each cell write.
        /// </summary>
        private int mCol = 1;
        private int mRow = 1;
        private DateTime mStartDate;
        private DateTime mEndDate;
        /// <summary>
        /// The sheet every method writes to. GetContactsReport replaces it on each call, so the
        /// other methods must not run before it is set.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Explanatory lines that printContactHeader adds and the converter shows with the report.
        /// The list is created with the instance and is only ever added to.
        /// </summary>
        private List<string> description = new List<string>();

        /// <summary>
        /// Builds the whole report. When a date filter is chosen, pStartDate and pEndDate become an
        /// inclusive whole-day range. Otherwise they are not used.
        /// </summary>
        public Report GetContactsReport(DateTime pStartDate, DateTime pEndDate, ContactReportModel pParams)
        {
            mExcelView = new ClosedXML("Contacts");
                // Restarts at the top-left cell, so the header lands on row 1 and data starts on
                // row 2.
                mCol = mRow = 1;
                if (pParams.ArrivalRadioButton || pParams.DepartureRadioButton)
                {
                    mStartDate = pStartDate.Date;
                    // Pushes the end to the last second of its day. For example, a day D at 14:30
                    // becomes D 00:00:00 to D 23:59:59, so every reservation on the end date
                    // matches.
                    mEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);
                }
                // Passed to the converter empty. The column captions are written into the sheet's
                // header row instead.
                var ColumnTitles = new List<string>();
                // Must run after mExcelView is created and before any data is written, because it
                // sets per-column formats on the new sheet.
                setFormatting();
                getContacts(pParams);
            // Both timestamp arguments are the current time, not the filter range.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, "Contacts", ColumnTitles, description, DateTime.Now, DateTime.Now, true);
        }

        /// <summary>
        /// Builds the JOIN text and WHERE text from the filters, then picks the printContacts
        /// overload that matches whether a date range applies.
        /// </summary>
        private void getContacts(ContactReportModel pParams)
        {
            var IsDatePeriodSelected = false;
            var DatesWhereStr = "";
            var WhereStr = "";
            // Every run excludes ContactID 1 and contacts whose last name is 'Out of Service'.
            // Each later clause starts with " AND " so it can be appended straight after the
            // IsActive condition in printContacts.
            WhereStr = " AND " + SdlCache.GetSharedTableName("SdContacts") + ".ContactID != " + 1.ToString() + " AND " + SdlCache.GetSharedTableName("SdContacts") + ".Lastname != 'Out of Service'";
            if (pParams.ArrivalRadioButton || pParams.DepartureRadioButton)
            {
                IsDatePeriodSelected = true;
                // The joins repeat a contact once per linked reservation. The GROUP BY in
                // printContacts folds those repeats back into one row.
                DatesWhereStr = " INNER JOIN SxReservationContacts ON SxReservationContacts.ContactID = " + SdlCache.GetSharedTableName("SdContacts") + ".ContactID INNER JOIN SdReservations ON SdReservations.ReservationID = SxReservationContacts.ReservationID";
                // Only active reservations at the active venue count toward the date filter.
                WhereStr = WhereStr + " AND SdReservations.IsActive = " + DatabaseHandler.SQLBoolean(true) + " AND SdReservations.VenueID = " + SdlCache.ActiveVenue.VenueID.ToString();
                // Arrival takes priority. Departure dates are tested only when ArrivalRadioButton
                // is false, which here means DepartureRadioButton was set.
                if (pParams.ArrivalRadioButton)
                {
                    WhereStr += " AND SdReservations.DateArrival >= @StartDate AND SdReservations.DateArrival <= @EndDate";
                }
                else
                {
                    WhereStr += " AND SdReservations.DateDepart >= @StartDate AND SdReservations.DateDepart <= @EndDate";
                }
            }
            // Zero or a negative value means no filter on this text ID. The same rule holds for
            // ContactText2ID and InstanceID.
            if (pParams.ContactText1ID > 0)
            {
                WhereStr = WhereStr + " AND " + SdlCache.GetSharedTableName("SdContacts") + ".ContactText1ID = " + pParams.ContactText1ID.ToString();
            }
            if (pParams.ContactText2ID > 0)
            {
                WhereStr = WhereStr + " AND " + SdlCache.GetSharedTableName("SdContacts") + ".ContactText2ID	 = " + pParams.ContactText2ID.ToString();
            }
            // Keeps contacts linked to the chosen profile instance through the shared link table.
            if (pParams.InstanceID > 0)
            {
                WhereStr = WhereStr + " AND " + SdlCache.GetSharedTableName("SdContacts") + ".ContactID IN (SELECT ContactID FROM " + SdlCache.GetSharedTableName("SxContactProfileInstance") + " (NOLOCK) WHERE ProfileInstanceID = " + pParams.InstanceID.ToString() + ")";
            }
            // With the checkbox set, contacts with no postal country are always dropped, whatever
            // CountryID holds.
            if (pParams.CountryCheckBox)
            {
                WhereStr = WhereStr + " AND " + SdlCache.GetSharedTableName("SdContacts") + ".AddressPostalCntryID IS NOT NULL";
                if (pParams.CountryID >= 0)
                {
                    WhereStr = WhereStr + " AND " + SdlCache.GetSharedTableName("SdContacts") + ".AddressPostalCntryID = " + pParams.CountryID.ToString();
                }
            }
            // Keeps only flagged contacts. The column name is unqualified, so it must resolve
            // without ambiguity across the joined tables.
            if (pParams.checkBoxBL)
            {
                WhereStr = WhereStr + " AND RedFlag = " + DatabaseHandler.SQLBoolean(true);
            }
            // The type filter works by exclusion, and only when at least one of these eight flags
            // is set. If none is set, every contact type is kept.
            if ((((((pParams.CustomerCheckBox || pParams.EmployeeCheckBox) || pParams.TravelAgentCheckBox) || pParams.TourOperatorCheckBox) || pParams.IntTourOperatorCheckBox) || pParams.CompanyCheckBox) || pParams.OtherCheckBox || pParams.PCOCheckBox)
            {
                // Each unticked flag removes its ContactTypeID. For example, with only Customer
                // ticked, types 2, 3, 4, 10, 5, 6 and 8 are excluded. Type IDs that none of these
                // clauses name, such as 7 or 9, still pass.
                if (!pParams.CustomerCheckBox)
                {
                    WhereStr = WhereStr + " AND " + SdlCache.GetSharedTableName("SdContacts") + ".ContactTypeID <> " + 1.ToString();
                }
                if (!pParams.EmployeeCheckBox)
                {
                    WhereStr = WhereStr + " AND " + SdlCache.GetSharedTableName("SdContacts") + ".ContactTypeID <> " + 2.ToString();
                }
                if (!pParams.TravelAgentCheckBox)
                {
                    WhereStr = WhereStr + " AND " + SdlCache.GetSharedTableName("SdContacts") + ".ContactTypeID <> " + 3.ToString();
                }
                if (!pParams.TourOperatorCheckBox)
                {
                    WhereStr = WhereStr + " AND " + SdlCache.GetSharedTableName("SdContacts") + ".ContactTypeID <> " + 4.ToString();
                }
                if (!pParams.IntTourOperatorCheckBox)
                {
                    WhereStr = WhereStr + " AND " + SdlCache.GetSharedTableName("SdContacts") + ".ContactTypeID <> " + 10.ToString();
                }
                if (!pParams.CompanyCheckBox)
                {
                    WhereStr = WhereStr + " AND " + SdlCache.GetSharedTableName("SdContacts") + ".ContactTypeID <> " + 5.ToString();
                }
                if (!pParams.OtherCheckBox)
                {
                    WhereStr = WhereStr + " AND " + SdlCache.GetSharedTableName("SdContacts") + ".ContactTypeID <> " + 6.ToString();
                }
                if (!pParams.PCOCheckBox)
                {
                    WhereStr = WhereStr + " AND " + SdlCache.GetSharedTableName("SdContacts") + ".ContactTypeID <> " + 8.ToString();
                }
            }
            // The date bounds are bound as parameters only on this path. The WHERE text refers to
            // @StartDate and @EndDate only when the date join was added.
            if (IsDatePeriodSelected)
            {
                printContacts(mStartDate, mEndDate, DatesWhereStr, WhereStr, true, pParams);
            }
            else
            {
                printContacts(WhereStr, true, pParams);
            }
        }

        /// <summary>
        /// Runs the report with no date range. SqlDateTime.MinValue acts as the sentinel that tells
        /// the main overload to add no parameters.
        /// </summary>
        private void printContacts(String pWhereStr, Boolean pIsActive, ContactReportModel pParams)
        {
            printContacts(SqlDateTime.MinValue.Value, SqlDateTime.MinValue.Value, "", pWhereStr, pIsActive, pParams);
        }

        /// <summary>
        /// Writes the header, runs the grouped query and fills one sheet row per result. It also
        /// writes a notice when the query returns no rows.
        /// </summary>
        private void printContacts(DateTime pStartDate, DateTime pEndDate, String pJoinStr, String pWhereStr, Boolean pIsActive, ContactReportModel pParams)
        {
            // Holds the first data row. If mRow still equals it after the loop, nothing was
            // written.
            int RecordSetCountBefore = 0;

            try
            {
                // Column order here decides the reader indexes used below: 0 ContactID, 1 title, 2
                // to 3 names, 4 to 5 dates, 6 to 11 contact details and comment, 12 to 14 account,
                // type and country lookups, 15 DateCreated, 16 to 18 cities and province, 19 visit
                // count, 20 to 21 ID and passport, 22 GuestConsent. Rows with the same first name,
                // last name, email, cell number, country and consent collapse into one row, which
                // shows the largest ContactID. Visits counts active, non-no-show reservations for
                // that ContactID.
                string sql = "SELECT MAX(" + SdlCache.GetSharedTableName("SdContacts") + ".ContactID),"
                               + "MAX(" + SdlCache.GetSharedTableName("SdlTitles") + ".Name),"
                               + "MAX(Firstname) AS Firstname,"
                               + "ISNULL(Lastname, '') AS Lastname,"
                               + "MAX(AnniversaryDate),"
                               + "MAX(Birthdate),"
                               + "ISNULL(EmailAddress, '') AS EmailAddress,"
                               + "MAX(TelNumberWork),"
                               + "MAX(FaxNumberWork),"
                               + "MAX(" + SdlCache.GetSharedTableName("SdContacts") + ".AddressWorkAddress),"
                               + "ISNULL(TelNumberCell, '') AS TelNumberCell,"
                               + "MAX(Comment),"
                               + "(SELECT TOP 1 Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID=MAX(" + SdlCache.GetSharedTableName("SdContacts") + ".AccountID)),"
                               + "(SELECT TOP 1 Name FROM " + SdlCache.GetSharedTableName("SdlContactTypes") + " (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdlContactTypes") + ".ContactTypeID=MAX(" + SdlCache.GetSharedTableName("SdContacts") + ".ContactTypeID)),"
                               + "(SELECT TOP 1 " + SdlCache.GetSharedTableName("SlCountries") + ".Name FROM " + SdlCache.GetSharedTableName("SlCountries") + " (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SlCountries") + ".CountryID = SdContacts.CountryID)"

                               + ",MAX(" + SdlCache.GetSharedTableName("SdContacts") + ".DateCreated),"
                               + "MAX(AddressHomeCity),"
                               + "MAX(AddressPostalCity),"
                               + "MAX(AddressPostalProv),"
                               + "(SELECT COUNT(*) FROM SxReservationContacts (NOLOCK) WHERE SxReservationContacts.ContactID=MAX(" + SdlCache.GetSharedTableName("SdContacts") + ".ContactID) AND SxReservationContacts.ReservationID IN (SELECT ReservationID FROM SdReservations (NOLOCK) WHERE SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND NoShow=" + DatabaseHandler.SQLBoolean(false) + ")),"
                               + "MAX(IDNo),"
                               + "MAX(PassportNo),"
                               + "GuestConsent"

                               + " FROM " + SdlCache.GetSharedTableName("SdContacts") + " INNER JOIN " + SdlCache.GetSharedTableName("SdlTitles") + " (NOLOCK) ON " + SdlCache.GetSharedTableName("SdlTitles") + ".TitleID=" + SdlCache.GetSharedTableName("SdContacts") + ".TitleID "
                               + pJoinStr
                               + " WHERE " + SdlCache.GetSharedTableName("SdContacts") + ".IsActive=" + DatabaseHandler.SQLBoolean(pIsActive)
                               + pWhereStr
                               + " GROUP BY ISNULL(Firstname, ''), ISNULL(Lastname, ''), ISNULL(EmailAddress, ''), ISNULL(TelNumberCell, ''), SdContacts.CountryID, GuestConsent ORDER BY Firstname,Lastname ";


                  
                var ObjParams = new List<DBParam>();
                // Parameters are added only when both bounds differ from the sentinel. Otherwise
                // the list stays empty for the no-date query.
                if (pStartDate != SqlDateTime.MinValue.Value && pEndDate != SqlDateTime.MinValue.Value)
                {
                    // Repeats the end-of-day step. Values that are already 23:59:59 come out
                    // unchanged, because .Date first drops the time back to midnight.
                    pEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);

                    DBParam ParamStartDate = new DBParam();
                    ParamStartDate.Name = "@StartDate";
                    ParamStartDate.DBType = DbType.DateTime;
                    ParamStartDate.Value = pStartDate.Date;
                    ObjParams.Add(ParamStartDate);

                    DBParam ParamEndDate = new DBParam();
                    ParamEndDate.Name = "@EndDate";
                    ParamEndDate.DBType = DbType.DateTime;
                    ParamEndDate.Value = pEndDate;
                    ObjParams.Add(ParamEndDate);
                }
                // Writes the header on the current row and advances mRow. That must happen before
                // RecordSetCountBefore is read, so the first data row is the row after the header.
                printContactHeader();
                RecordSetCountBefore = mRow;
                // Runs the query with the date parameters, if any, and takes its result table.
                DataTable Contacts = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(sql, ObjParams));
                foreach (DataRow reader in Contacts.Rows)
                {
                    // Each data row restarts at column 1, so the cells line up with the header
                    // captions.
                    mCol = 1;
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetId(reader[0]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(reader[1]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(reader[2]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(reader[3]));
                        // A date equal to SqlDateTime.MinValue is skipped by advancing mCol. The
                        // cell stays blank, and later values stay under their own headers.
                        if (Utils.SQLObjectGetDateTime(reader[4]) == SqlDateTime.MinValue)
                        {
                            mCol += 1;
                        }
                        else
                        {
                            mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDateTime(reader[4]).ToString("dd/MM/yyyy"));
                        }
                        if (Utils.SQLObjectGetDateTime(reader[5]) == SqlDateTime.MinValue)
                        {
                            mCol += 1;
                        }
                        else
                        {
                            mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDateTime(reader[5]).ToString("dd/MM/yyyy"));
                        }
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(reader[6]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(reader[7]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(reader[8]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(reader[9]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(reader[10]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(reader[11]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(reader[12]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(reader[13]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(reader[14]));
                        // Reader index 15 (DateCreated) is skipped here and written after Visits.
                        // That matches the header order, with Home City next and Date Created at
                        // column 20.
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(reader[16]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(reader[17]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(reader[18]));
                        // The visit count is written as an integer rather than a string. It is the
                        // only numeric cell in the row.
                        mExcelView.setCellValue(mRow, mCol++, Convert.ToInt32(reader[19]));
                        if (Utils.SQLObjectGetDateTime(reader[15]) == SqlDateTime.MinValue)
                        {
                            mCol += 1;
                        }
                        else
                        {
                            mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDateTime(reader[15]).ToString("dd/MM/yyyy"));
                        }
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(reader[20]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(reader[21]));
                        // Shows the consent flag as Yes or No in column 23.
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLGetObjectBoolean(reader[22])? "Yes" : "No");

                    // Moves to the next sheet row. The loop count is the number of grouped query
                    // rows, not the number of contacts matched before grouping.
                    mRow += 1;
                    
                }
                // With no data rows, the notice goes into column 1 of the row just below the
                // header.
                if (RecordSetCountBefore == mRow)
                {
                    mExcelView.setCellValue(mRow, 1, "No results were found!");
                }
            }
            catch (Exception exception)
            {
                // Wraps any failure in a new Exception with the same message and the original as
                // its InnerException, so callers see one exception type.
                throw new Exception(exception.Message, exception);
            }
        }


        /// <summary>
        /// Adds the report description lines and writes the 23 bold column captions on mRow. It
        /// marks that row as the header range, then moves mRow down one.
        /// </summary>
        private void printContactHeader()
        {
            // Runs on every call, so each report built with this instance appends four more lines
            // to the same description list.
            description.Add("This report generates a list of contacts and gives the user the option of specifying which contact type the report should display (eg.companies/agents/employees), if not all.");
            description.Add("To only show contacts from a specific country, user is given the option of specifying which countries contacts to display.");
            description.Add("The option is given for users to only display contacts where the arrival or departure dates fall between the user specified time period.");
            description.Add("The contacts are listed in numerical order according to the contact IDs.");

            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            // Registers this row as the sheet's column header, alongside making it bold.
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setCellValue(mRow, mCol++, "Contact ID");
            mExcelView.setCellValue(mRow, mCol++, "Title");
            mExcelView.setCellValue(mRow, mCol++, "First Name");
            mExcelView.setCellValue(mRow, mCol++, "Last Name");
            mExcelView.setCellValue(mRow, mCol++, "Anniversary");
            mExcelView.setCellValue(mRow, mCol++, "Birthday");
            mExcelView.setCellValue(mRow, mCol++, "Email Address");
            mExcelView.setCellValue(mRow, mCol++, "Work Tel. No.");
            mExcelView.setCellValue(mRow, mCol++, "Work Fax. No.");
            mExcelView.setCellValue(mRow, mCol++, "Work Address");
            mExcelView.setCellValue(mRow, mCol++, "Mobile");
            mExcelView.setCellValue(mRow, mCol++, "Special Requirement");
            mExcelView.setCellValue(mRow, mCol++, "Company Name");
            mExcelView.setCellValue(mRow, mCol++, "Contact Type");
            mExcelView.setCellValue(mRow, mCol++, "Nationality");
            mExcelView.setCellValue(mRow, mCol++, "Home City");
            mExcelView.setCellValue(mRow, mCol++, "Postal City");
            mExcelView.setCellValue(mRow, mCol++, "Province");
            mExcelView.setCellValue(mRow, mCol++, "Visits");
            mExcelView.setCellValue(mRow, mCol++, "Date Created");
            mExcelView.setCellValue(mRow, mCol++, "ID Number");
            mExcelView.setCellValue(mRow, mCol++, "Passport");
            mExcelView.setCellValue(mRow, mCol++, "Guest Consent");
            mRow += 1;
            // Calls setColWidthHidden on column 1, the Contact ID column, after the captions are
            // written.
            mExcelView.setColWidthHidden(1);
            mCol = 1;
        }

        /// <summary>
        /// Sets the page orientation and per-column format, 8-point font, left alignment and width
        /// for columns 1 to 22. The order of the blocks must follow the caption order in
        /// printContactHeader, because each block advances mCol by one.
        /// </summary>
        private void setFormatting()
        {
            mCol = 1;
            mExcelView.setPageOrientation(true);
            // "@" is the spreadsheet text format, so values such as IDs and names are kept as
            // typed.
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 10);

            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 8);

            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 10);

            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 15);

            // Columns 5 and 6 (Anniversary and Birthday) get a day/month/year format to match the
            // strings written for them.
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 10);

            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 10);

            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 35);

            // Work telephone and fax numbers use setColFormatText, which keeps digits such as
            // leading zeros from being read as numbers.
            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 16);

            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 16);

            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 30);

            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 20);

            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 30);

            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 15);

            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 15);

            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 15);

            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 10);

            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 13);

            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 12);

            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            // Column 19 holds the visit count, so it gets the narrowest width.
            mExcelView.setColWidth(mCol++, 5);

            // Column 20 is Date Created, matching the position of reader index 15 in the data
            // rows.
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 11);

            // Columns 21 and 22 (ID Number and Passport) use text format, so long digit strings
            // are not shown as numbers.
            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 15);
            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 15);

        }

    }
}
