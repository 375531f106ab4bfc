/*
 * Builds a three-sheet reservation analysis workbook and converts it into a Report; the sheets
 * group reservations in a date window by account name, referral name and contact country. For each
 * sheet the entry method calls getData, which builds one SQL query with date parameters and turns
 * each returned row into a ReportDetails. It then calls generateReport, which writes the header,
 * one row per reservation, a subtotal row whenever the group name changes, and a grand-total row.
 * The methods share the mRow/mCol cursor on mExcelView, the date window and complimentary flag set
 * by the entry method, and grand-total fields filled once per instance. Current bed nights are
 * compared with the same window shifted back one and two years, and total rows carry
 * percentage-change formulas over those figures.
 */
using ClosedXML.Excel;
using DatabaseHandlers;
//using SHDClasses;
using Newtonsoft.Json;
using TorteBex.ReportConverter;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using SdlUtils.Enums;
//using SdlUtils.DBReports;
using SdlUtils;
using SdlUtils.Structs;
using SBase;
using System.Linq;
//using SdlUtils.Classes;

namespace TorteBex.Key_Statistics
{
    /// <summary>
    /// Holds per-run state in fields, so one instance should serve one report at a time.
    /// ReservationAnalysisReport must be the first call, because the other methods read the dates
    /// and flag it stores.
    /// </summary>
    public class ReservationAnalysis
    {
        /// <summary>
        /// Workbook being written. Every print method writes through it at the mRow/mCol cursor.
        /// </summary>
        ClosedXML mExcelView;
        /// <summary>
        /// Column cursor. Each writer resets it to 1 at the start of a row and post-increments it
        /// after each cell.
        /// </summary>
        int mCol;
        /// <summary>
        /// Row cursor shared by all print methods. printReportHeader leaves it at 2, and each
        /// detail or total row first increments it.
        /// </summary>
        int mRow;
        /// <summary>
        /// Set false after the first accumulation and not set back anywhere in this class. The
        /// grand-total fields therefore keep the figures of the first non-empty list summed by this
        /// instance, and later sheets reuse them.
        /// </summary>
        bool mDoGrandTotals = true;
        private DateTime mStartDate;
        private DateTime mEndDate;
        private bool checkBoxInclCompTypes;
        /// <summary>
        /// Summed from one list in generateReport and written as-is on every grand-total row.
        /// </summary>
        private int mGrandTotalBedNights;
        private int mGrandTotalRoomNights;
        /// <summary>
        /// Used both as the grand-total nett and as the divisor for each row's "% of Nett". When it
        /// is zero or negative, 1 is used as the divisor instead.
        /// </summary>
        private decimal mGrandTotalNetAmount;

        #region GetData -> Report

        /// <summary>
        /// Fills the sheets in a fixed order: Booked By, then Business Source, then Nationality.
        /// Because of this order, the grand totals shown on all three sheets come from the Booked
        /// By data when that list has rows.
        /// </summary>
        public Report ReservationAnalysisReport(DateTime pStartDate, DateTime pEndDate, bool pComplimentary, List<TypeStruct> pProductTypes)
        {
            // These three fields must be set before getData runs. They feed the SQL date
            // parameters, the day count for capacity and the complimentary filter.
            mStartDate = pStartDate;
            mEndDate = pEndDate;
            checkBoxInclCompTypes = pComplimentary;

            string lReportSubtitle = "Reservation Analysis";
            List<string> lReportDescriptors = new List<string>();
            lReportDescriptors.Add("This report produces a summary of reservation statistics for a user specified time period and compares the statistics to 2 previous years.");
            lReportDescriptors.Add("Analysis is grouped by Booked By and shows number of bed nights, bed nights %, nett amount and fluctuation per booked by.");

            // The constructor argument is the first sheet's name. The later sheets are added and
            // selected by index (2, then 3), so the add/activate pairs must stay in this order.
            mExcelView = new ClosedXML("Booked By");

            List<SdlUtils.Structs.ReportDetails> lReservationAnalysisBookedBy = getData(SuReservationAnalysisReportType.ReservationAnalysisBookedBy, pProductTypes);
            generateReport(lReservationAnalysisBookedBy, SuReservationAnalysisReportType.ReservationAnalysisBookedBy, pProductTypes);

            // The new sheet must be made active before generateReport, because every cell write
            // goes to the active sheet.
            mExcelView.addSheet("BusinessSource");
            mExcelView.setActiveSheet(2);

            List<SdlUtils.Structs.ReportDetails> lReservationAnalysisBusinessSource = getData(SuReservationAnalysisReportType.ReservationAnalysisBusinessSource, pProductTypes);
            generateReport(lReservationAnalysisBusinessSource, SuReservationAnalysisReportType.ReservationAnalysisBusinessSource, pProductTypes);

            mExcelView.addSheet("Nationality");
            mExcelView.setActiveSheet(3);

            List<SdlUtils.Structs.ReportDetails> lReservationAnalysisNationality = getData(SuReservationAnalysisReportType.ReservationAnalysisNationality, pProductTypes);
            generateReport(lReservationAnalysisNationality, SuReservationAnalysisReportType.ReservationAnalysisNationality, pProductTypes);

            // Reselects the first sheet before conversion, so the workbook opens on Booked By.
            mExcelView.setActiveSheet(1);

            return Converter.ConvertFromExcel(mExcelView, lReportSubtitle, lReportDescriptors, pStartDate, pEndDate);
        }

        #endregion

        #region Generate Report

        /// <summary>
        /// Writes one sheet. Rows arrive sorted by group name, and a subtotal is emitted each time
        /// Description changes from the previous row. A subtotal is also written after the last
        /// row, followed by a grand total. Output columns: 1 group name, 2 room nights, 3 bed
        /// nights, 4 % of capacity, 5 nett, 6 % of grand nett, 7–11 comparison figures (totals
        /// only), 12 reservation ID, 13 product name.
        /// </summary>
        private void generateReport(List<SdlUtils.Structs.ReportDetails> repInfo, SuReservationAnalysisReportType pType, List<TypeStruct> pProductTypes)
        {
            if (pType == SuReservationAnalysisReportType.ReservationAnalysisBookedBy)
            {
                printReportHeader("Booked By");
            }
            else if (pType == SuReservationAnalysisReportType.ReservationAnalysisBusinessSource)
            {
                printReportHeader("Business Source");
            }
            else if (pType == SuReservationAnalysisReportType.ReservationAnalysisNationality)
            {
                printReportHeader("Nationality");
            }

            // A null list (unknown report type) or an empty list leaves the sheet with only its
            // header. No totals are written in that case, and the grand-total fields are not
            // filled from this list.
            if (repInfo == null)
            {
                return;
            }

            if (repInfo.Count <= 0)
            {
                return;
            }

            bool FirstLine = true;
            // First data row of the sheet. printReportHeader leaves mRow at 2, so this is row 3.
            // printTotals uses it as the start of the grand-total sum range for the previous-year
            // columns.
            int lStartRow = mRow + 1;
            // Start row of the current group. The subtotal call moves it past each subtotal row
            // through the ref parameter.
            int lStartRow2 = 1;
            int lMaxBedNights = 0;
            // Inclusive day count. A window from the 1st to the 31st of a month gives 30 + 1 = 31
            // days.
            int lTotalDays = (mEndDate - mStartDate).Days + 1;

            #region Get total available bednights

            // Capacity in bed nights. It sums MaxPax over every active, non-hidden product whose
            // type is selected, active and accommodation, skipping conference rooms and keeping
            // only 24-hour products. The sum is then multiplied by the day count; for example, 10
            // qualifying products of MaxPax 2 over 31 days give 620.
            foreach (SdhProduct P in SdlCache.Products)
            {
                if (P.IsActive && !P.IsHidden)
                {
                    // Keeps the cached types that match this product's type and also appear in the
                    // caller's selection.
                    List<SdhProductType> productTypes = SdlCache.ProductTypes.Where(PT => P.ProductTypeID == PT.ProductTypeID && pProductTypes.Exists(pPT => pPT.TypeID == PT.ProductTypeID)).ToList();

                    foreach (SdhProductType PT in productTypes)
                    {
                        if (PT.IsActive && PT.IsAccommodation)
                        {
                            if (!SdhProducts.IsConferenceRoom(P.ProductID) && SdlCache.Is24Hours(P.ProductID))
                            {
                                lMaxBedNights += PT.MaxPax;
                            }
                        }
                    }
                }
            }
            // printTotals repeats this same calculation for the grand-total row.
            lMaxBedNights = lMaxBedNights * lTotalDays;

            #endregion

            SdlUtils.Structs.ReportDetails chartReportDetails = new SdlUtils.Structs.ReportDetails();

            // Totals are taken from the whole list before any rows are printed. The per-row "% of
            // Nett" formulas need the grand nett while the list is still being written.
            if (mDoGrandTotals)
            {
                foreach (SdlUtils.Structs.ReportDetails R in repInfo)
                {
                    mGrandTotalBedNights = mGrandTotalBedNights + R.BedNights;
                    mGrandTotalNetAmount = mGrandTotalNetAmount + R.NetAmount;
                    mGrandTotalRoomNights = mGrandTotalRoomNights + R.RoomNights;
                }
                mDoGrandTotals = false;
            }

            // Relies on getData's ORDER BY to keep each group's rows together. Without that
            // ordering, one group would break into several subtotals.
            foreach (SdlUtils.Structs.ReportDetails R in repInfo)
            {
                // A change of Description closes the previous group. chartReportDetails still
                // holds that group's last row, and its previous-year figures feed the subtotal.
                if (!FirstLine)
                {
                    if (R.Description != chartReportDetails.Description)
                    {
                        printTotals(ref lStartRow2, chartReportDetails, false, pProductTypes);
                    }
                }
                else
                {
                    FirstLine = false;
                    // The first row fixes where the first group's subtotal sums begin.
                    lStartRow2 = mRow + 1;
                }

                mRow++;
                mCol = 1;

                // Room and bed nights are written as text, unlike the numeric values written on
                // total rows.
                mExcelView.setCellValue(mRow, mCol++, R.Description);
                mExcelView.setCellValue(mRow, mCol++, R.RoomNights.ToString());
                mExcelView.setCellValue(mRow, mCol++, R.BedNights.ToString());
                // Column 4 is capacity share: bed nights divided by capacity, with a divisor of 1
                // when capacity is zero. For example, 62 bed nights against 620 gives 10.00%.
                mExcelView.setColFormat(mCol, "0.00%");
                mExcelView.setCellFormula1(mRow, mCol, "=" + R.BedNights + "/" + (lMaxBedNights <= 0 ? 1 : lMaxBedNights));
                mCol++;
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol++, R.NetAmount);
                mExcelView.setColFormat(mCol, "0.00%");
                // Column 6 divides the nett cell just written by the grand nett. Invariant culture
                // keeps the decimal point a '.', so the formula text parses whatever the current
                // culture's separator is.
                mExcelView.setCellFormula1(mRow, mCol, "=" + mExcelView.getCellName(mRow, mCol - 1) + "/" + (mGrandTotalNetAmount <= 0 ? 1 : mGrandTotalNetAmount).ToString(CultureInfo.InvariantCulture));
                // Skips columns 7 to 11. Detail rows leave the comparison columns empty; only
                // subtotal and grand-total rows fill them.
                mCol++;
                mCol++;
                mCol++;
                mCol++;
                mCol++;
                mCol++;
                // Column 12 (headed "Folio") holds the reservation ID, and column 13 holds the
                // product name.
                mExcelView.setCellValue(mRow, mCol++, R.ReservationID);
                mExcelView.setCellValue(mRow, mCol++, SdhProducts.GetProductName(R.ProductID));

                // Remembered so the next row can detect a group change and the following subtotal
                // can use this row's previous-year figures.
                chartReportDetails = R;
            }

            // Closes the last group. The list is non-empty here, so chartReportDetails holds a
            // real row.
            printTotals(ref lStartRow2, chartReportDetails, false, pProductTypes);

            // Passes the first data row as the start of the grand-total range. Only the
            // previous-year columns use that range.
            printTotals(ref lStartRow, chartReportDetails, true, pProductTypes);
        }

        #endregion

        #region Printing (Report Formatting)

        /// <summary>
        /// Writes the two header rows and the column formats, widths and alignments for columns 1
        /// to 13. Row 1 carries the merged "BN" and "Fluctuation" captions, and row 2 carries the
        /// per-column titles. Ends with mRow at 2, which generateReport depends on.
        /// </summary>
        private void printReportHeader(string pTypeName)
        {
            int lDayVal = 0;

            DateTime lStart = mStartDate;

            // Only the year of this date is used. Clamping the day keeps the constructor valid
            // when the start day does not exist two years earlier, such as the 29th of February.
            DateTime lPrevYearStart = new DateTime(lStart.Year - 2, lStart.Month, Math.Min(lStart.Day, DateTime.DaysInMonth(lStart.Year - 2, lStart.Month)));

            mCol = 1;
            // Every sheet restarts at row 1, so each sheet gets its own header and data layout.
            mRow = 1;

            mExcelView.setRowFontBold(mRow);
            mRow++;
            mExcelView.setRowFontBold(mRow);

            // Marks row 2 as the column-header row for the workbook helper.
            mExcelView.addRowToColumnHeadersRange(mRow);

            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, System.Windows.Forms.HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol++, pTypeName);

            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, System.Windows.Forms.HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol++, "Room Nights");

            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, System.Windows.Forms.HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol++, "Bed Nights");

            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, System.Windows.Forms.HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol++, "% of BN");

            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, System.Windows.Forms.HorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setCellValue(mRow, mCol++, "Nett Amount");

            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, System.Windows.Forms.HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol++, "% of Nett");

            // Steps up to row 1 to place the "BN" caption over the two previous-year columns (7
            // and 8), then returns to row 2.
            mRow--;
            mExcelView.setCellValue(mRow, mCol, "BN");
            mRow++;

            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, System.Windows.Forms.HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            // Columns 7 and 8 are labelled with the years two and one before the start year. They
            // match PreviousYearsBedNights[0] and [1].
            mExcelView.setCellValue(mRow, mCol++, lPrevYearStart.Year.ToString());

            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, System.Windows.Forms.HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol++, (lPrevYearStart.Year + 1).ToString());

            // Places the "Fluctuation" caption above columns 9 and 10 in row 1.
            mRow--;
            mExcelView.setCellValue(mRow, mCol, "Fluctuation");
            mRow++;

            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, System.Windows.Forms.HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            lDayVal = lPrevYearStart.Year;
            // Label format is the year, a slash, then the last two digits of the next year. The
            // Substring keeps the final two characters because both years have the same digit
            // count.
            mExcelView.setCellValue(mRow, mCol++, lDayVal.ToString() + "/" + (lDayVal + 1).ToString().Substring(lDayVal.ToString().Length - 2));

            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, System.Windows.Forms.HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            lDayVal = lPrevYearStart.Year + 1;
            mExcelView.setCellValue(mRow, mCol++, lDayVal.ToString() + "/" + (lDayVal + 1).ToString().Substring(lDayVal.ToString().Length - 2));

            mExcelView.setColFormatText(mCol);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, System.Windows.Forms.HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            // Column 11 is labelled with the span from two years back to the start year. It holds
            // the sum of the two change columns.
            mExcelView.setCellValue(mRow, mCol++, lPrevYearStart.Year + "-" + lStart.Year);

            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, System.Windows.Forms.HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol++, "Folio");

            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, System.Windows.Forms.HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol++, "Product");

            // Merges row 1 over columns 9–10 and over columns 7–8, so each caption spans its pair
            // of columns.
            mExcelView.mergeAndAlign(1, 9, 1, 10, System.Windows.Forms.HorizontalAlignment.Center, System.Windows.Forms.VisualStyles.VerticalAlignment.Center);
            mExcelView.mergeAndAlign(1, 7, 1, 8, System.Windows.Forms.HorizontalAlignment.Center, System.Windows.Forms.VisualStyles.VerticalAlignment.Center);
        }

        #endregion

        #region getData

        /// <summary>
        /// Builds and runs one query that returns one row per in-window reservation. Result columns
        /// by position: 0 reservation, 1 product, 2 group name, 3 bed nights, 4–6 three amount
        /// parts, 7–8 bed nights for the group in the two comparison windows, 9 room nights.
        /// Returns null for an unhandled type and throws if the query fails.
        /// </summary>
        private List<SdlUtils.Structs.ReportDetails> getData(SuReservationAnalysisReportType pType, List<TypeStruct> pProductTypes)
        {
            List<SdlUtils.Structs.ReportDetails> retVal = new List<SdlUtils.Structs.ReportDetails>();

            DateTime lStart = mStartDate;
            DateTime lEnd = mEndDate;

            // Shifts the window back two years, clamping the day to the month length. In a leap
            // year, the 29th of February becomes the 28th.
            int daysInMonth = DateTime.DaysInMonth(lStart.Year - 2, lStart.Month);
            DateTime lPreviousYearStart = new DateTime(lStart.Year - 2, lStart.Month, daysInMonth < lStart.Day ? daysInMonth : lStart.Day);

            daysInMonth = DateTime.DaysInMonth(lEnd.Year - 2, lEnd.Month);
            DateTime lPreviousYearEnd = new DateTime(lEnd.Year - 2, lEnd.Month, daysInMonth < lEnd.Day ? daysInMonth : lEnd.Day);

            // Correlated subqueries that return the group name for reservation alias y. They are
            // reused both as the selected column and as the value the comparison-year rows must
            // equal.
            string lGetNationality = "(SELECT " + SdlCache.GetSharedTableName("SlCountries") + ".Name FROM " + SdlCache.GetSharedTableName("SlCountries") + " (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SlCountries") + ".CountryID = (SELECT TOP 1 " + SdlCache.GetSharedTableName("SdContacts") + ".CountryID FROM " + SdlCache.GetSharedTableName("SdContacts") + " (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdContacts") + ".ContactID = y.ContactID and " + SdlCache.GetSharedTableName("SdContacts") + ".ContactID IS NOT NULL))";
            string lGetBusinessSource = "(SELECT SdlReferals.Name FROM SdlReferals (NOLOCK) WHERE SdlReferals.ReferalID = y.ReferalID AND y.ReferalID IS NOT NULL)";
            string lGetBookedBy = "(SELECT " + SdlCache.GetSharedTableName("SdAccounts") + ".Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID = y.Other_AccountID)";

            // The group-name column is always third in the select list, which the reader below
            // depends on (dr[2]).
            string lGetData = "SELECT y.ReservationID,y.ProductID";
            if (pType == SuReservationAnalysisReportType.ReservationAnalysisNationality)
            {
                lGetData = lGetData + "," + lGetNationality + " AS Nationality";
            }
            else if (pType == SuReservationAnalysisReportType.ReservationAnalysisBusinessSource)
            {
                lGetData = lGetData + "," + lGetBusinessSource + " AS BusinessSource";
            }
            else if (pType == SuReservationAnalysisReportType.ReservationAnalysisBookedBy)
            {
                lGetData = lGetData + "," + lGetBookedBy + " AS BookedBy";
            }
            else
            {
                return null;
            }

            // Bed nights are pax (adults plus the three child columns) times the nights inside the
            // window, with the end date counted inclusively. For a window of days 1–10, a stay
            // from day 8 to day 14 takes the third branch: (10 − 8 + 1) = 3 nights. A stay from
            // before day 1 to day 4 takes the fourth branch: 4 − 1 = 3 nights.
            lGetData = lGetData + ",CASE WHEN ((@startDate <= y.DateArrival) AND (@endDate >= y.DateDepart)) THEN SUM((y.Adults + y.Child1 + y.Child2 + y.Child3) * DATEDIFF(DAY, y.DateArrival, y.DateDepart)) ELSE CASE WHEN ((@startDate > y.DateArrival) AND (@endDate < y.DateDepart)) THEN SUM((y.Adults + y.Child1 + y.Child2 + y.Child3) * (DATEDIFF(DAY, @startDate, @endDate) + 1)) ELSE CASE WHEN (@startDate <= y.DateArrival) THEN SUM((y.Adults + y.Child1 + y.Child2 + y.Child3) * (DATEDIFF(DAY, y.DateArrival, @endDate) + 1)) ELSE CASE WHEN (@endDate >= y.DateArrival) THEN SUM((y.Adults + y.Child1 + y.Child2 + y.Child3) * DATEDIFF(DAY, @startDate, y.DateDepart)) ELSE SUM((y.Adults + y.Child1 + y.Child2 + y.Child3) * DATEDIFF(DAY, y.DateArrival, y.DateDepart)) end end end end AS BedNights";
            // Sums uncancelled transactions on room-type products for the reservation. For any row
            // that passes the outer WHERE, the first WHEN holds, so all such transactions count
            // regardless of their effective date.
            lGetData = lGetData + ",(SELECT SUM(transAmount) FROM (SELECT CASE WHEN(" +
                                  "(y.DateDepart >= @startDate) AND (y.DateArrival <= @endDate)) \r\n    THEN SdTrans.Amount " +
                                  " WHEN(SdTrans.ReservationID in " +
                                  "(SELECT R.Group_ReservationID FROM SdReservations R)) THEN SdTrans.Amount ELSE 0 end " +
                                  " AS transAmount FROM SdTransactions AS SdTrans \r\n\t\tWHERE SdTrans.Cancel_TransactionID IS NULL AND ProductID IS NOT NULL AND ProductID IN(SELECT ProductID FROM SdlProducts (NOLOCK) WHERE ProductTypeID IN (SELECT ProductTypeID FROM SdlProductTypes (NOLOCK) WHERE ProductTypeType = " + ((int)ProductTypeTypes.Room).ToString() + ")) AND SdTrans.ReservationID = y.ReservationID) AS innerTrans) AS Accom";
            // Conference-type product transactions for the reservation count only when their
            // effective date falls inside the window.
            lGetData = lGetData + ",(SELECT SUM(transAmount) FROM (SELECT CASE WHEN((SdTrans.DateEffective >= @startDate) AND (SdTrans.DateEffective <= @endDate)) \r\n\t\tTHEN SdTrans.Amount\tELSE 0 end AS transAmount FROM SdTransactions AS SdTrans \r\n\t\tWHERE SdTrans.Cancel_TransactionID IS NULL AND ProductID IS NOT NULL AND ProductID IN(SELECT ProductID FROM SdlProducts (NOLOCK) WHERE ProductTypeID IN (SELECT ProductTypeID FROM SdlProductTypes (NOLOCK) WHERE ProductTypeType = " + ((int)ProductTypeTypes.Conference).ToString() + ")) AND SdTrans.ReservationID = y.ReservationID) AS innerTrans) AS Conf";
            // Adds uncancelled transactions with ExpenseTypeID 2 that fall inside the window.
            // These have no product-type condition.
            lGetData = lGetData + ",(SELECT SUM(transAmount) FROM "+
                                  "(SELECT CASE WHEN((SdTrans.DateEffective >= @startDate) AND (SdTrans.DateEffective <= @endDate)) \r\n"+
                                  "\t\t\t\t\tTHEN SdTrans.Amount\tELSE 0 end AS transAmount FROM SdTransactions AS SdTrans (NOLOCK)"+
                                  " WHERE SdTrans.Cancel_TransactionID IS NULL AND "+
                                  "SdTrans.ExpenseTypeID=2" + 
                                  " AND SdTrans.ReservationID = y.ReservationID) AS innerTrans) AS Comm";
            // Bed nights in the first comparison window, using the same banding as the current
            // figure. The correlation below matches on the group value rather than on the
            // reservation, so every row of one group carries that group's total for the year.
            lGetData = lGetData + ",(SELECT SUM(BedNights1) AS TotalBedNights1 FROM \r\n"+
                                                              "\t\t\t\t\t  (SELECT CASE WHEN ((@compareYear1Start <= Year1Res.DateArrival) AND (@compareYear1End >= Year1Res.DateDepart))\r\n"+
                                                              "\t\t\t\t\t\t\t\t THEN (SUM((Year1Res.Adults + Year1Res.Child1 + Year1Res.Child2 + Year1Res.Child3) * DATEDIFF(DAY, Year1Res.DateArrival, Year1Res.DateDepart)))\r\n"+
                                                              "\t\t\t\t\t\t\t\t ELSE CASE WHEN ((@compareYear1Start > Year1Res.DateArrival) AND (@compareYear1End < Year1Res.DateDepart))\r\n"+
                                                              "\t\t\t\t\t\t\t\t THEN (SUM((Year1Res.Adults + Year1Res.Child1 + Year1Res.Child2 + Year1Res.Child3) * (DATEDIFF(DAY, @compareYear1Start, @compareYear1End) + 1)))\r\n"+
                                                              "\t\t\t\t\t\t\t\t ELSE CASE WHEN (@compareYear1Start <= Year1Res.DateArrival)\r\n"+
                                                              "\t\t\t\t\t\t\t\t THEN (SUM((Year1Res.Adults + Year1Res.Child1 + Year1Res.Child2 + Year1Res.Child3) * (DATEDIFF(DAY, Year1Res.DateArrival, @compareYear1End) + 1)))\r\n"+
                                                              "\t\t\t\t\t\t\t\t ELSE CASE WHEN (@compareYear1End >= Year1Res.DateArrival)\r\n"+
                                                              "\t\t\t\t\t\t\t\t THEN (SUM((Year1Res.Adults + Year1Res.Child1 + Year1Res.Child2 + Year1Res.Child3) * DATEDIFF(DAY, @compareYear1Start, Year1Res.DateDepart)))\r\n"+
                                                              "\t\t\t\t\t\t\t\t ELSE (SUM((Year1Res.Adults + Year1Res.Child1 + Year1Res.Child2 + Year1Res.Child3) * DATEDIFF(DAY, Year1Res.DateArrival, Year1Res.DateDepart)))\r\n"+
                                                              "\t\t\t\t\t\t\t\t end end end end AS BedNights1\r\n"+
                                                              "\t\t\t\t\t\tFROM SdReservations AS Year1Res (NOLOCK)\r\n"+
                                                              "\t\t\t\t\t\tWHERE ((Year1Res.DateDepart > @compareYear1Start) AND (Year1Res.DateArrival <= @compareYear1End))\r\n"+
                                                              "\t\t\t\t\t\tAND (Year1Res.IsConference = 0)\r\n"+
                                                              "\t\t\t\t\t\tAND (Year1Res.IsActive = 1) \r\n"+
                                                              "\t\t\t\t\t\tAND (Year1Res.NoShow = " + DatabaseHandler.SQLBoolean(false) + ") AND (Year1Res.TempStorage = " + DatabaseHandler.SQLBoolean(false) + ") AND (Year1Res.VenueID = " + SdlCache.ActiveVenue.VenueID.ToString() + ")\r\n"+
                                                              "\t\t\t\t\t\tAND (Year1Res.ReservationStatusID <> " + ((int)ResStatus.Cancelled).ToString() +
                                                              ") AND (Year1Res.IsConfRoom = 0)";

            // Comparison reservations count only when their group name equals this row's group
            // name. The names are compared as strings.
            if (pType == SuReservationAnalysisReportType.ReservationAnalysisNationality)
            {
                lGetData = lGetData + " AND (SELECT " + SdlCache.GetSharedTableName("SlCountries") +
                   ".Name FROM " + SdlCache.GetSharedTableName("SlCountries") + " (NOLOCK) WHERE " +
                   SdlCache.GetSharedTableName("SlCountries") + ".CountryID = (SELECT TOP 1 " +
                   SdlCache.GetSharedTableName("SdContacts") + ".CountryID FROM " +
                   SdlCache.GetSharedTableName("SdContacts") + " (NOLOCK) WHERE " +
                   SdlCache.GetSharedTableName("SdContacts") + ".ContactID = Year1Res.ContactID and " +
                   SdlCache.GetSharedTableName("SdContacts") + ".ContactID IS NOT NULL)) = " + lGetNationality;
            }
            else if (pType == SuReservationAnalysisReportType.ReservationAnalysisBusinessSource)
            {
                lGetData = lGetData + " AND (SELECT SdlReferals.Name FROM SdlReferals (NOLOCK) WHERE SdlReferals.ReferalID = Year1Res.ReferalID AND Year1Res.ReferalID IS NOT NULL) = " + lGetBusinessSource;
            }
            else if (pType == SuReservationAnalysisReportType.ReservationAnalysisBookedBy)
            {
                // Booked By matches on account ID instead of name. ISNULL(…, −1) makes
                // reservations without an account match each other.
                lGetData = lGetData + "AND (ISNULL(y.Other_AccountID, -1) = ISNULL(Year1Res.Other_AccountID, -1))";
            }

            // The comparison rows get the same product and complimentary filters as the main rows.
            // They are grouped per reservation so the inner CASE can read each stay's dates.
            lGetData = lGetData + getSelectedParametersString("Year1Res", pProductTypes) + " GROUP BY Year1Res.ReservationID,Year1Res.DateArrival, Year1Res.DateDepart) AS Sub1) AS Year1";

            // Identical to the first comparison block, but run against the second window (one year
            // before the start).
            lGetData = lGetData + ",(SELECT SUM(BedNights2) AS TotalBedNights2 FROM \r\n" +
                                                            "\t\t\t\t\t\t\t(SELECT CASE WHEN ((@compareYear2Start <= Year2Res.DateArrival) AND (@compareYear2End >= Year2Res.DateDepart))\r\n" +
                                                            "\t\t\t\t\t\t\t\t THEN (SUM((Year2Res.Adults + Year2Res.Child1 + Year2Res.Child2 + Year2Res.Child3) * DATEDIFF(DAY, Year2Res.DateArrival, Year2Res.DateDepart)))\r\n" +
                                                            "\t\t\t\t\t\t\t\t ELSE CASE WHEN ((@compareYear2Start > Year2Res.DateArrival) AND (@compareYear2End < Year2Res.DateDepart))\r\n" +
                                                            "\t\t\t\t\t\t\t\t THEN (SUM((Year2Res.Adults + Year2Res.Child1 + Year2Res.Child2 + Year2Res.Child3) * (DATEDIFF(DAY, @compareYear2Start, @compareYear2End) + 1)))\r\n" +
                                                            "\t\t\t\t\t\t\t\t ELSE CASE WHEN (@compareYear2Start <= Year2Res.DateArrival)\r\n" +
                                                            "\t\t\t\t\t\t\t\t THEN (SUM((Year2Res.Adults + Year2Res.Child1 + Year2Res.Child2 + Year2Res.Child3) * (DATEDIFF(DAY, Year2Res.DateArrival, @compareYear2End) + 1)))\r\n" +
                                                            "\t\t\t\t\t\t\t\t ELSE CASE WHEN (@compareYear2End >= Year2Res.DateArrival)\r\n" +
                                                            "\t\t\t\t\t\t\t\t THEN (SUM((Year2Res.Adults + Year2Res.Child1 + Year2Res.Child2 + Year2Res.Child3) * DATEDIFF(DAY, @compareYear2Start, Year2Res.DateDepart)))\r\n" +
                                                            "\t\t\t\t\t\t\t\t ELSE (SUM((Year2Res.Adults + Year2Res.Child1 + Year2Res.Child2 + Year2Res.Child3) * DATEDIFF(DAY, Year2Res.DateArrival, Year2Res.DateDepart)))\r\n" +
                                                            "\t\t\t\t\t\t\t\t end end end end AS BedNights2\r\n" +
                                                            "\t\t\t\t\t\t\tFROM SdReservations AS Year2Res (NOLOCK)\r\n" +
                                                            "\t\t\t\t\t\t\tWHERE ((Year2Res.DateDepart > @compareYear2Start) AND (Year2Res.DateArrival <= @compareYear2End))\r\n" +
                                                            "\t\t\t\t\t\t\tAND (Year2Res.IsConference = 0)\r\n" +
                                                            "\t\t\t\t\t\t\tAND (Year2Res.IsActive = 1) \r\n" +
                                                            "\t\t\t\t\t\t\tAND (Year2Res.NoShow = " + DatabaseHandler.SQLBoolean(false) + ") AND (Year2Res.TempStorage = " + DatabaseHandler.SQLBoolean(false) + ") AND (Year2Res.VenueID = " + SdlCache.ActiveVenue.VenueID.ToString() + ")\r\n" +
                                                            "\t\t\t\t\t\tAND (Year2Res.ReservationStatusID <> " + ((int)ResStatus.Cancelled).ToString() +
                                                            ") AND (Year2Res.IsConfRoom = 0)";

            if (pType == SuReservationAnalysisReportType.ReservationAnalysisNationality)
            {
                lGetData = lGetData + " AND (SELECT " +
                    SdlCache.GetSharedTableName("SlCountries") + ".Name FROM " +
                    SdlCache.GetSharedTableName("SlCountries") + " (NOLOCK) WHERE " +
                    SdlCache.GetSharedTableName("SlCountries") + ".CountryID = (SELECT TOP 1 " +
                    SdlCache.GetSharedTableName("SdContacts") + ".CountryID FROM " +
                    SdlCache.GetSharedTableName("SdContacts") + " (NOLOCK) WHERE " +
                    SdlCache.GetSharedTableName("SdContacts") + ".ContactID = Year2Res.ContactID and " +
                    SdlCache.GetSharedTableName("SdContacts") + ".ContactID IS NOT NULL)) = " + lGetNationality;
            }
            else if (pType == SuReservationAnalysisReportType.ReservationAnalysisBusinessSource)
            {
                lGetData = lGetData + " AND (SELECT SdlReferals.Name FROM SdlReferals (NOLOCK) WHERE SdlReferals.ReferalID = Year2Res.ReferalID AND Year2Res.ReferalID IS NOT NULL) = " + lGetBusinessSource;
            }
            else if (pType == SuReservationAnalysisReportType.ReservationAnalysisBookedBy)
            {
                lGetData = lGetData + "AND (ISNULL(y.Other_AccountID, -1) = ISNULL(Year2Res.Other_AccountID, -1))";
            }

            lGetData = lGetData + getSelectedParametersString("Year2Res", pProductTypes) + " GROUP BY Year2Res.ReservationID,Year2Res.DateArrival, Year2Res.DateDepart) AS Sub1) AS Year2";

            // Room nights use the same banding as bed nights without the pax factor. In the day
            // 8–14 example above, it gives 3.
            lGetData = lGetData + ",CASE WHEN ((@startDate <= y.DateArrival) AND (@endDate >= y.DateDepart)) THEN DATEDIFF(DAY, y.DateArrival, y.DateDepart) ELSE CASE WHEN ((@startDate > y.DateArrival) AND (@endDate < y.DateDepart)) THEN (DATEDIFF(DAY, @startDate, @endDate) + 1) ELSE CASE WHEN (@startDate <= y.DateArrival) THEN (DATEDIFF(DAY, y.DateArrival, @endDate) + 1) ELSE CASE WHEN (@endDate >= y.DateArrival) THEN DATEDIFF(DAY, @startDate, y.DateDepart) ELSE DATEDIFF(DAY, y.DateArrival, y.DateDepart) end end end end AS RoomNights";

            // Selects stays that overlap the window: departure after the start and arrival on or
            // before the end. Active, non-conference, non-no-show, non-temporary, non-cancelled
            // stays of the active venue are kept. Venue, status and product IDs are written into
            // the text as literals; only the dates are bound as parameters.
            lGetData = lGetData + " FROM SdReservations AS y (NOLOCK) WHERE \r\n\t\t\t\t\t\t" +
                                  "((y.DateDepart > @startDate) AND (y.DateArrival <= @endDate)) AND y.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND y.IsConference=" 
                                  + DatabaseHandler.SQLBoolean(false) + " AND y.IsConfRoom=" + 
                                  DatabaseHandler.SQLBoolean(false) + " AND y.Conf_ReservationID IS NULL AND y.NoShow=" + DatabaseHandler.SQLBoolean(false) + " AND y.TempStorage=" + DatabaseHandler.SQLBoolean(false) + " AND y.VenueID=" + SdlCache.ActiveVenue.VenueID.ToString() + " AND y.ReservationStatusID <> " + ((int)ResStatus.Cancelled).ToString() + getSelectedParametersString("y", pProductTypes) + " GROUP BY y.ReservationID, y.ProductID, y.DateArrival, y.DateDepart,";

            // Each branch adds the group key to GROUP BY, plus ReservationTypeID when
            // complimentary types are excluded. Ordering by the group name gives generateReport
            // the contiguous groups it breaks on.
            if (pType == SuReservationAnalysisReportType.ReservationAnalysisNationality)
            {
                lGetData = lGetData + " y.ContactID" + (checkBoxInclCompTypes?"":", y.ReservationTypeID") + " ORDER BY Nationality";
            }
            else if (pType == SuReservationAnalysisReportType.ReservationAnalysisBusinessSource)
            {
                lGetData = lGetData + " y.ReferalID" + (checkBoxInclCompTypes ? "" : ", y.ReservationTypeID") + " ORDER BY BusinessSource";
            }
            else if (pType == SuReservationAnalysisReportType.ReservationAnalysisBookedBy)
            {
                lGetData = lGetData + " y.Other_AccountID" + (checkBoxInclCompTypes?"":", y.ReservationTypeID") + " ORDER BY BookedBy";
            }

            // Turns the line breaks and tabs used for layout into spaces, so the query reaches the
            // database as one line with its tokens still separated.
            lGetData = lGetData.Replace("\n", " ");
            lGetData = lGetData.Replace("\t", " ");
            lGetData = lGetData.Replace("\r", " ");
           
            try
            {
                List<DBParam> parameters = new List<DBParam>();
                DBParam dbParam = new DBParam();
                dbParam.Name = "@startDate";
                dbParam.DBType = DbType.DateTime;
                dbParam.Value = lStart;
                parameters.Add(dbParam);
                dbParam = new DBParam();
                dbParam.Name = "@endDate";
                dbParam.DBType = DbType.DateTime;
                dbParam.Value = lEnd;
                parameters.Add(dbParam);

                // Rebuilds the first comparison window from the already clamped dates. The second
                // window, set further down, is that window moved forward one year with the day
                // clamped again.
                daysInMonth = DateTime.DaysInMonth(lPreviousYearStart.Year, lPreviousYearStart.Month);
                DateTime dt =  new DateTime(lPreviousYearStart.Year, lPreviousYearStart.Month, daysInMonth < lPreviousYearStart.Day ? daysInMonth : lPreviousYearStart.Day);
                dbParam = new DBParam();
                dbParam.Name = "@compareYear1Start";
                dbParam.DBType = DbType.DateTime;
                dbParam.Value = dt;
                parameters.Add(dbParam);
                daysInMonth = DateTime.DaysInMonth(lPreviousYearEnd.Year, lPreviousYearEnd.Month);
                dt = new DateTime(lPreviousYearEnd.Year, lPreviousYearEnd.Month, daysInMonth < lPreviousYearEnd.Day ? daysInMonth : lPreviousYearEnd.Day);
                dbParam = new DBParam();
                dbParam.Name = "@compareYear1End";
                dbParam.DBType = DbType.DateTime;
                dbParam.Value = dt;
                parameters.Add(dbParam);

                daysInMonth = DateTime.DaysInMonth(lPreviousYearStart.Year + 1, lPreviousYearStart.Month);
                dt = new DateTime(lPreviousYearStart.Year + 1, lPreviousYearStart.Month, daysInMonth < lPreviousYearStart.Day ? daysInMonth : lPreviousYearStart.Day);
                dbParam = new DBParam();
                dbParam.Name = "@compareYear2Start";
                dbParam.DBType = DbType.DateTime;
                dbParam.Value = dt;
                parameters.Add(dbParam);
                daysInMonth = DateTime.DaysInMonth(lPreviousYearEnd.Year + 1, lPreviousYearEnd.Month);
                dt = new DateTime(lPreviousYearEnd.Year + 1, lPreviousYearEnd.Month, daysInMonth < lPreviousYearEnd.Day ? daysInMonth : lPreviousYearEnd.Day);
                dbParam = new DBParam();
                dbParam.Name = "@compareYear2End";
                dbParam.DBType = DbType.DateTime;
                dbParam.Value = dt;
                parameters.Add(dbParam);

                // HelperClass runs the text with the six date parameters. The first table of the
                // result is read.
                DataSet reservationData = HelperClass.GetDataSet2(lGetData, parameters);
                DataTable dataTable = HelperClass.GetDataSetTable(reservationData);

                foreach (DataRow dr in dataTable.Rows)
                {
                    SdlUtils.Structs.ReportDetails rD = new SdlUtils.Structs.ReportDetails();

                    // Reads columns by position, so adding or reordering a select item in the
                    // query means updating every index here.
                    rD.ReservationID = dr[0].SQLObjectGetId();
                    rD.ProductID = dr[1].SQLObjectGetId();
                    rD.Description = dr[2].SQLObjectGetString();
                    if (pType == SuReservationAnalysisReportType.ReservationAnalysisBookedBy)
                    {
                        // An empty account name (a reservation with no booking account) is shown
                        // as "Guest".
                        if (rD.Description.Trim() == "") rD.Description = "Guest";
                    }

                    // A −1 from SQLObjectGetId is treated as no value and stored as 0. The same
                    // rule applies to columns 7, 8 and 9 below.
                    rD.BedNights = dr[3].SQLObjectGetId() == -1 ? 0 : Convert.ToInt32(dr[3]);

                    decimal netAmountAccom = dr[4].SQLObjectGetDecimal();
                    decimal netAmountConf = dr[5].SQLObjectGetDecimal();
                    decimal netAmountComm = dr[6].SQLObjectGetDecimal();

                    // Nett is the sum of the room, conference and ExpenseTypeID-2 parts.
                    rD.NetAmount = netAmountAccom + netAmountConf + netAmountComm;

                    rD.PreviousYearsBedNights = new List<PreviousBedNightDetails>();

                    // Element 0 is two years back and element 1 is one year back. printTotals
                    // reads them by these indexes for columns 7 and 8.
                    PreviousBedNightDetails lPreviousBedNightDetails = new PreviousBedNightDetails();
                    lPreviousBedNightDetails.Year = lPreviousYearStart.Year;
                    lPreviousBedNightDetails.BedNights = dr[7].SQLObjectGetId() == -1 ? 0 : Convert.ToInt32(dr[7]);
                    rD.PreviousYearsBedNights.Add(lPreviousBedNightDetails);

                    lPreviousBedNightDetails = new PreviousBedNightDetails();
                    lPreviousBedNightDetails.Year = lPreviousYearStart.Year + 1;
                    lPreviousBedNightDetails.BedNights = dr[8].SQLObjectGetId() == -1 ? 0 : Convert.ToInt32(dr[8]);
                    rD.PreviousYearsBedNights.Add(lPreviousBedNightDetails);

                    rD.RoomNights = dr[9].SQLObjectGetId() == -1 ? 0 : Convert.ToInt32(dr[9]);

                    retVal.Add(rD);
                }
            }
            catch (Exception e)
            {
                // Rethrows with the same message and keeps the original as the inner exception.
                throw new Exception(e.Message, e);
            }

            return retVal;
        }

        #endregion

        #region Misc

        /// <summary>
        /// Returns a SQL fragment with a leading space, ready to append to a WHERE clause, using
        /// the given table alias. Selected types map to an OR list of product IDs, for example "
        /// AND (y.ProductID = 5 OR y.ProductID = 7)". The complimentary exclusion is added when
        /// that flag is off.
        /// </summary>
        string getSelectedParametersString(string pTableAlias, List<TypeStruct> pProductTypes)
        {
            string lRetval = "";

            // Only active accommodation or conference products are considered. Each one is
            // included when the entry that Find returns for its type has a TypeID above zero.
            if (pProductTypes.Count > 0)
            {
                foreach (SdhProduct Prod in SdlCache.Products)
                {
                    if (Prod.IsActive)
                    {
                        if (SdlCache.IsAccommodation(Prod.ProductID) || SdlCache.IsConference(Prod.ProductID))

                        {
                            int cnt = pProductTypes.Find(PT => PT.TypeID == Prod.ProductTypeID).TypeID;
                            if (cnt > 0)
                            {
                                lRetval += pTableAlias + ".ProductID = " + Prod.ProductID.ToString() + " OR ";
                            }
                        }
                    }
                }
            }

            if (!string.IsNullOrEmpty(lRetval.Trim()))
            {
                // Strips the trailing " OR " (4 characters) before wrapping the list in
                // parentheses.
                lRetval = lRetval.Substring(0, lRetval.Length - 4);
                lRetval = " AND (" + lRetval + ")";
            }
            else
            {
                // With no matching product, the fragment restricts rows to those with a null
                // ProductID instead of leaving products unfiltered.
                lRetval = " AND " + pTableAlias + ".ProductID IS NULL";
            }

            if (!checkBoxInclCompTypes)
            {
                // Runs after the product condition, so both are joined by AND.
                lRetval += " AND " + pTableAlias + ".ReservationTypeID <>" + ((int)ReservationTypes.Complimentary).ToString();
            }
            return lRetval;
        }

        /// <summary>
        /// Writes one bold total row. Subtotals sum columns 2–6 from startRow to the row above,
        /// take columns 7–8 from the group's last row, then reset startRow past themselves. The
        /// grand total writes the stored grand figures into columns 2–6 and sums columns 7–8 over
        /// the whole data area. Both kinds finish with the same three change formulas in columns
        /// 9–11.
        /// </summary>
        private void printTotals(ref int startRow, SdlUtils.Structs.ReportDetails R, bool pIsGrandTotal, List<TypeStruct> pProductTypes)
        {
            int lMaxBedNights = 0;
            int TotalDays = (mEndDate - mStartDate).Days + 1;

            #region Get total available bednights

            // Same capacity calculation as in generateReport. Only the grand-total branch uses it.
            foreach (SdhProduct P in SdlCache.Products)
            {
                if (P.IsActive && !P.IsHidden)
                {
                    List<SdhProductType> productTypes = SdlCache.ProductTypes.Where(PT => P.ProductTypeID == PT.ProductTypeID && pProductTypes.Exists(pPT => pPT.TypeID == PT.ProductTypeID)).ToList();

                    foreach (SdhProductType PT in productTypes)
                    {
                        if (PT.IsActive && PT.IsAccommodation)
                        {
                            if (!SdhProducts.IsConferenceRoom(P.ProductID) && SdlCache.Is24Hours(P.ProductID))
                            {
                                lMaxBedNights += PT.MaxPax;
                            }
                        }
                    }
                }
            }
            lMaxBedNights = lMaxBedNights * TotalDays;

            #endregion

            string R1C1Formula;

            // Moves to a fresh row below the last written row, either a detail row or the previous
            // subtotal.
            mRow++;
            mCol = 1;
            mExcelView.setRowFontBold(mRow);

            if (pIsGrandTotal)
            {
                mExcelView.setCellValue(mRow, mCol++, "Grand Total");
            }
            else
            {
                mExcelView.setCellValue(mRow, mCol++, R.Description);
            }

            if (pIsGrandTotal)
            {
                // Grand figures come from the fields filled once per instance, not from the rows
                // on this sheet.
                mExcelView.setCellValue(mRow, mCol++, mGrandTotalRoomNights);
                mExcelView.setCellValue(mRow, mCol++, mGrandTotalBedNights);
                mExcelView.setColFormat(mCol, "0.00%");
                mExcelView.setCellFormula1(mRow, mCol, "="+mGrandTotalBedNights+"/"+(lMaxBedNights <= 0 ? 1 : lMaxBedNights));
                mCol++;
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol++, mGrandTotalNetAmount);
                mExcelView.setColFormat(mCol, "0.00%");
                // Nett divided by the grand nett. When the grand nett is positive this is the same
                // number divided by itself, so the row shows 100%.
                mExcelView.setCellFormula1(mRow, mCol, "=" + mExcelView.getCellName(mRow, mCol - 1) + "/" + (mGrandTotalNetAmount <= 0 ? 1 : mGrandTotalNetAmount).ToString(CultureInfo.InvariantCulture));
                mCol++;
            }
            else
            {
                // Sums the same column from the group's first row to the row above, covering room
                // nights, bed nights, both percentage columns and nett. Group shares therefore add
                // up; for example, rows at 4% and 6% give 10%.
                mExcelView.setCellSumFormula(mRow, mCol, startRow, mCol, mRow - 1, mCol,0);
                mCol++;
                mExcelView.setCellSumFormula(mRow, mCol, startRow, mCol, mRow - 1, mCol,0);
                mCol++;
                mExcelView.setCellSumFormula(mRow, mCol, startRow, mCol, mRow - 1, mCol, 0);
                mCol++;
                mExcelView.setCellSumFormula(mRow, mCol, startRow, mCol, mRow - 1, mCol, 0);
                mCol++;
                mExcelView.setCellSumFormula(mRow, mCol, startRow, mCol, mRow - 1, mCol, 0);
                mCol++;

                // The next group's rows start just below this subtotal. The updated value is
                // handed back to generateReport through ref.
                startRow = mRow + 1;
            }

            string cellPum;

            if (!pIsGrandTotal)
            {
                // Every row in a group carries the same comparison totals from the query, so the
                // last row's values stand for the group.
                mExcelView.setCellValue(mRow, mCol++, R.PreviousYearsBedNights[0].BedNights);
                mExcelView.setCellValue(mRow, mCol++, R.PreviousYearsBedNights[1].BedNights);

                // Column 9 is the change from two years back to one year back. It divides by the
                // older figure, falls back to the newer one when the older is zero or negative,
                // and falls back to 1 when both are. For example, 100 then 120 gives 20%.
                mExcelView.setColFormat(mCol, "0.00%");

                cellPum = mExcelView.getCellName(mRow, mCol - 2);
                R1C1Formula = "=(+" + mExcelView.getCellName(mRow, mCol - 1) + "-" + cellPum + ")/";
                R1C1Formula += "IF(" + cellPum + "<=0,IF(" + mExcelView.getCellName(mRow, mCol - 1) + "<=0,1," + mExcelView.getCellName(mRow, mCol - 1) + ")," + cellPum + ")";
                mExcelView.setCellFormulaR1C1(mRow, mCol, R1C1Formula);
                mCol++;

                // Column 10 is the change from one year back (column 8) to the current bed nights
                // (column 3, seven columns left). For example, 120 then 150 gives 25%.
                mExcelView.setColFormat(mCol, "0.00%");
                cellPum = mExcelView.getCellName(mRow, mCol - 2);
                R1C1Formula = "=(+" + mExcelView.getCellName(mRow, mCol - 7) + "-" + cellPum + ")/";
                R1C1Formula += "IF(" + cellPum + "<=0,IF(" + mExcelView.getCellName(mRow, mCol - 7) + "<=0,1," + mExcelView.getCellName(mRow, mCol - 7) + ")," + cellPum + ")";
                mExcelView.setCellFormulaR1C1(mRow, mCol, R1C1Formula);
                mCol++;

                mExcelView.setColFormat(mCol, "0.00%");
                // Column 11 adds the two change rates rather than compounding them. With the
                // figures above, 20% + 25% gives 45%.
                mExcelView.setCellFormulaR1C1(mRow, mCol, "=" + mExcelView.getCellName(mRow, mCol - 2) + "+" + mExcelView.getCellName(mRow, mCol - 1));
                mCol++;
            }            
            else
            {
                // Detail rows leave columns 7 and 8 empty, so summing from the first data row down
                // picks up only the subtotal values.
                mExcelView.setCellSumFormula(mRow, mCol, startRow, mCol, mRow - 1, mCol, 0);
                mCol++;
                mExcelView.setCellSumFormula(mRow, mCol, startRow, mCol, mRow - 1, mCol, 0);
                mCol++;

                mExcelView.setColFormat(mCol, "0.00%");
                cellPum = mExcelView.getCellName(mRow, mCol - 2);
                R1C1Formula = "=(+" + mExcelView.getCellName(mRow, mCol - 1) + "-" + cellPum + ")/";
                R1C1Formula += "IF(" + cellPum + "<=0,IF(" + mExcelView.getCellName(mRow, mCol - 1) + "<=0,1," + mExcelView.getCellName(mRow, mCol - 1) + ")," + cellPum + ")";
                mExcelView.setCellFormulaR1C1(mRow, mCol, R1C1Formula);
                mCol++;

                mExcelView.setColFormat(mCol, "0.00%");
                cellPum = mExcelView.getCellName(mRow, mCol - 2);
                R1C1Formula = "=(+" + mExcelView.getCellName(mRow, mCol - 7) + "-" + cellPum + ")/";
                R1C1Formula += "IF(" + cellPum + "<=0,IF(" + mExcelView.getCellName(mRow, mCol - 7) + "<=0,1," + mExcelView.getCellName(mRow, mCol - 7) + ")," + cellPum + ")";
                mExcelView.setCellFormulaR1C1(mRow, mCol, R1C1Formula);
                mCol++;

                // Same column 9–11 change formulas as the subtotal branch, applied to the grand
                // figures.
                mExcelView.setColFormat(mCol, "0.00%");
                mExcelView.setCellFormulaR1C1(mRow, mCol, "=" + mExcelView.getCellName(mRow, mCol-2) + "+" + mExcelView.getCellName(mRow, mCol - 1));
                mCol++;
            }
        }

        #endregion
    }
}
