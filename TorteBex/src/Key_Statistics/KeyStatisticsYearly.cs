/*
 * Builds a yearly key-statistics spreadsheet of room nights (RN), bed nights (BN) and
 * accommodation amount for the twelve calendar months before the current one. It has six sections:
 * nationality, business source, reservation type, pax per room, booked-by account and
 * payment-responsibility account. KeyStatisticsYearlyReport moves a shared cell cursor (mRow,
 * mCol) and, for every category row and month, stores the month window in mStartDate/mEndDate and
 * calls printSource. printSource queries through getRNBN and getSourceDetails, writes three cells
 * and adds into the mTotal fields, which the caller folds into per-month totals and then resets.
 * mProductTypes must be filled before any SQL filter is built.
 */
using ClosedXML.Excel;
using DatabaseHandlers;
using SBase;
using SdlUtils;
using SdlUtils.Enums;
using SdlUtils.Structs;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace TorteBex.Key_Statistics
{
    public class KeyStatisticsYearly
    {
        /// <summary>
        /// Pairs a country ID with its SlCountries name, so the nationality section can label a row
        /// and filter reservations by the contact's country.
        /// </summary>
        private struct CountryStruct
        {
            public int CountryID;
            public string CountryName;
        }

        /// <summary>
        /// The cell cursor is 1-based. Column 1 holds row labels and data starts in column 2, with
        /// three columns per month. Every writer advances mCol itself, so callers reset it before
        /// each row and each header.
        /// </summary>
        int mCol = 1;
        int mRow = 1;

        /// <summary>
        /// The workbook being filled. Each KeyStatisticsYearlyReport call creates it anew and hands
        /// it to the report converter at the end.
        /// </summary>
        private ClosedXML mExcelView;

        private bool mIncludeConf;
        
        /// <summary>
        /// When false, printSource subtracts the Tax1 sum from each amount, so the Amount column
        /// shows values without VAT.
        /// </summary>
        bool mShowAmountVatIncl = true;

        /// <summary>
        /// Holds the selected product types resolved from the cache. getProductType searches this
        /// list, so it must be set before getSelectedParametersString is called.
        /// </summary>
        List<SdhProductType> mProductTypes;

        private DateTime mStartDate;
        private DateTime mEndDate;

        /// <summary>
        /// The day list and its text for the current window, rebuilt by getDates on every
        /// printSource call.
        /// </summary>
        private string mDateArrayString;
        private DateTime[] mDateArray;

        /// <summary>
        /// Running totals that printSource adds to after each successful query. The yearly loop
        /// copies the RN, BN and amount values into its per-month arrays and zeroes them after
        /// every cell, so they never span two months. The pax fields change only when printSource
        /// runs outside yearly mode.
        /// </summary>
        private int mTotalBedNights;
        private int mTotalRoomNights;
        private int mTotalAdults;
        private int mTotalChild1;
        private int mTotalChild2;
        private int mTotalChild3;

        private decimal mTotalStatsAmount;
        private decimal mTotalReturnBN;

        /// <summary>
        /// Inclusive day count of the window set by getDates; it is -1 until the first call.
        /// </summary>
        int mPeriod = -1;

        /// <summary>
        /// Builds every section in a fixed order and returns the converted report. Each section
        /// prints the month headers, the RN/BN/Amount header, one row per category found and a
        /// Totals row, then leaves a blank row. pComplimentary and pShowGhostRooms feed
        /// getSelectedParametersString, and pShowAmountVatIncl decides whether tax stays in the
        /// amounts.
        /// </summary>
        public Report KeyStatisticsYearlyReport(bool pComplimentary, bool pShowAmountVatIncl, bool pShowGhostRooms, List<TypeStruct> pProductTypes)
        {
            // This must run first, because getSelectedParametersString looks products up through
            // getProductType, which reads mProductTypes.
            this.mProductTypes = getProductTypes(pProductTypes);
            this.mShowAmountVatIncl = pShowAmountVatIncl;

            DateTime EndDate;
            DateTime StartDate;
            // roomNights starts empty and is later reused to hold distinct IDs from
            // getDistinctIDs. The other three arrays hold one total per month, with index 0 being
            // the oldest month.
            int[] roomNights = new Int32[0];
            int[] bedNights = new Int32[12];
            int[] totRoomNights = new int[12];
            decimal[] totAmount = new decimal[12];
            string reportName;
            List<string> selections = new List<string>();

            // The span runs from this day one year ago to today. The month columns use
            // StartDate.AddMonths(0..11) widened to whole months, so they cover the twelve
            // calendar months before the current one, while the category lookups below use
            // StartDate..today.
            EndDate = DateTime.Today;
            StartDate = EndDate.AddYears(-1);

            reportName = "Key Statistics (Yearly)";
            selections.Add("Statistics are of past year");
            selections.Add("Statistics that includes pax information, bed nights, room nights and accommodation values for the user selection.");

            this.mExcelView = new ClosedXML("Key Statistics (Yearly)");
            // Month headers start in column 2 because column 1 holds the category labels.
            this.mCol = 2;
            this.mRow = 1;

            string mInclausJNStr;
            string mReturnBNstr;
            List<int> result;
            string foliosIDS;
            CountryStruct[] countries;

            // The first section's headers show the abbreviated month name and the four-digit year;
            // later sections print the full month name only.
            for (int a = 0; a < 12; a++)
            {
                this.printMonthHeader(StartDate.AddMonths(a).ToString("MMM") + StartDate.AddMonths(a).ToString(" yyyy"));
            }

            // The second header row puts RN, BN and Amount under each month and also sets width,
            // number format and alignment for all 36 data columns.
            this.mRow++;
            this.mCol = 2;
            this.printYearlyStatsHeader();

            this.mRow++;
            // Per-month totals are zeroed at the start of every section, so each Totals row covers
            // only that section's rows.
            for (int a = 0; a < 12; a++)
            {
                totRoomNights[a] = bedNights[a] = 0;
                totAmount[a] = 0;
            }

            mInclausJNStr = "";
            mReturnBNstr = "";
            result = null;
            foliosIDS = "";

            // *** Nationality
            this.mExcelView.setRowFontBold(this.mRow - 1);
            // The section title goes on the RN/BN header row (mRow - 1), because mRow was already
            // advanced past it.
            this.mExcelView.setCellValue(this.mRow - 1, 1, "Nationality");
            bool success = false;


            // Built once per report and reused by every query: a product filter plus, when
            // complimentary stays are excluded, a reservation-type filter. For example, with
            // products 5 and 9 selected it reads ' AND (SdReservations.ProductID = 5 OR
            // SdReservations.ProductID = 9) AND SdReservations.ReservationTypeID <>' followed by
            // the complimentary type number.
            var accWhereStr = getSelectedParametersString("SdReservations", pComplimentary, pShowGhostRooms, pProductTypes);
            // Countries come back in database order. Only those with an active, non-cancelled
            // reservation overlapping StartDate..today get a row.
            countries = selectDistinctCountries(StartDate, EndDate, accWhereStr);
            for (int a = 0; a < countries.Length; a++)
            {
                // Each row writes its label into column 1 and its data from column 2. mCol then
                // advances three columns per month, either inside printSource or in the
                // zero-filling branches.
                this.mCol = 1;
                this.mExcelView.setCellValue(this.mRow, 1, countries[a].CountryName);
                this.mCol++;
                //print nationalitySource for all months
                for (int b = 0; b < 12; b++)
                {
                    result = null;
                    foliosIDS = "";

                    // printSource reads only SdReservations. The country restriction needs the
                    // contacts join, so it is applied here through getFoliosFromRes and passed on
                    // as a list of reservation IDs.
                    mInclausJNStr = " AND " + SdlCache.GetSharedTableName("SdContacts") + ".CountryID = " + countries[a].CountryID.ToString() + accWhereStr;
                    DateTime d = StartDate.AddMonths(b);
                    // Sets the month window from the first to the last day of month b. For a
                    // 30-day month this gives the 1st and the 30th, because
                    // AddMonths(1).AddDays(-1) steps back from the next month's 1st.
                    this.mStartDate = new DateTime(d.Year, d.Month, 1);
                    this.mEndDate = new DateTime(d.Year, d.Month, 1).AddMonths(1).AddDays(-1);

                    result = getFoliosFromRes(mStartDate, mEndDate, true, mInclausJNStr, false);
                    if (result.Count > 0)
                    {
                        foreach (int val in result)
                        {
                            foliosIDS = foliosIDS + val.ToString() + ",";
                        }
                    }
                    // A country with no stays in this month leaves the list empty and goes to the
                    // zero-filling else branch, so no empty IN () clause is ever sent.
                    if (!string.IsNullOrEmpty(foliosIDS.Trim()))
                    {
                        // Drops the trailing comma: IDs 12 and 40 build '12,40,', which becomes
                        // '12,40'.
                        foliosIDS = foliosIDS.Remove(foliosIDS.Length - 1, 1);

                        // Because pWhere is non-empty, printSource filters on this ID list and
                        // ignores the empty field ID. accWhereStr is passed as the selection
                        // string so it is not rebuilt for every cell.
                        success = printSource(pComplimentary, pShowGhostRooms, pProductTypes, true, "", "", countries[a].CountryName, " AND SdReservations.ReservationID in ( " + foliosIDS + " )", "", accWhereStr);
                        // A false result means no room nights and no cells written, so three zeros
                        // keep this month's RN, BN and Amount columns aligned with the headers.
                        if (!success)
                        {
                            for (int c = 0; c < 3; c++)
                            {
                                this.mExcelView.setCellValue(this.mRow, this.mCol, 0);
                                this.mCol++;
                            }
                        }

                        // printSource added this cell's values into the mTotal fields; they are
                        // moved into the month's slot and cleared so the next cell starts from
                        // zero. After a failed call the fields are still zero from the previous
                        // reset.
                        bedNights[b] = bedNights[b] + this.mTotalBedNights;
                        totRoomNights[b] = totRoomNights[b] + this.mTotalRoomNights;
                        totAmount[b] = totAmount[b] + this.mTotalStatsAmount;
                        this.mTotalRoomNights = this.mTotalBedNights = 0;
                        this.mTotalStatsAmount = 0;
                    }
                    else
                    {
                        for (int c = 0; c < 3; c++)
                        {
                            this.mExcelView.setCellValue(this.mRow, this.mCol, 0);
                            this.mCol++;
                        }
                    }
                } // The End for each month
                this.mRow++;
            }

            // The Totals row sits directly under the last category row, and the two increments
            // leave one blank row before the next section.
            this.printYKeyStatTotals(bedNights, totRoomNights, totAmount);
            this.mRow++;
            this.mRow++;

            // *** Business Source
            this.mCol = 2;
            for (int a = 0; a < 12; a++)
            {
                DateTime d = StartDate.AddMonths(a);
                this.printMonthHeader(d.ToString("MMMM"));
            }
            this.mRow++;
            this.mCol = 2;
            this.printYearlyStatsHeader();

            this.mRow++;
            for (int a = 0; a < 12; a++)
            {
                totRoomNights[a] = bedNights[a] = 0;
                totAmount[a] = 0;
            }

            // Gets the distinct referral IDs found between StartDate and today. Rows follow the
            // order of SdlCache.Referals, and referrals absent from this array get no row.
            roomNights = getDistinctIDs(StartDate, EndDate, "SdReservations.ReferalID", accWhereStr);
            this.mExcelView.setRowFontBold(this.mRow - 1);
            this.mExcelView.setCellValue(this.mRow - 1, 1, "Business Source");
            // *** ReferalID ***
            success = false;

            if (roomNights != null)
            {
                foreach (SdlReferal ss in SdlCache.Referals)
                {
                    if (roomNights.Contains(ss.ReferalID))
                    {
                        this.mCol = 1;
                        this.mExcelView.setCellValue(this.mRow, 1, ss.Name);
                        this.mCol++;
                        for (int b = 0; b < 12; b++)
                        {
                            DateTime d = StartDate.AddMonths(b);
                            this.mStartDate = new DateTime(d.Year, d.Month, 1);
                            this.mEndDate = new DateTime(d.Year, d.Month, 1).AddMonths(1).AddDays(-1);

                            // Because pWhere is empty, printSource filters on ' AND
                            // SdReservations.ReferalID = ' followed by this ID.
                            success = printSource(pComplimentary, pShowGhostRooms, pProductTypes, true, ss.ReferalID.ToString(), "ReferalID", ss.Name, "", "", accWhereStr);
                            if (!success)
                            {
                                for (int c = 0; c < 3; c++)
                                {
                                    this.mExcelView.setCellValue(this.mRow, this.mCol, 0);
                                    this.mCol++;
                                }
                            }

                            bedNights[b] = bedNights[b] + this.mTotalBedNights;
                            totRoomNights[b] = totRoomNights[b] + this.mTotalRoomNights;
                            totAmount[b] = totAmount[b] + this.mTotalStatsAmount;
                            this.mTotalRoomNights = this.mTotalBedNights = 0;
                            this.mTotalStatsAmount = 0;
                        } // The End for each month
                        this.mRow++;
                    }
                }
            }

            this.printYKeyStatTotals(bedNights, totRoomNights, totAmount);
            this.mRow++;
            this.mRow++;

            // *** Reservation Type ***
            this.mCol = 2;
            for (int a = 0; a < 12; a++)
            {
                DateTime d = StartDate.AddMonths(a);
                this.printMonthHeader(d.ToString("MMMM"));
            }
            this.mRow++;
            this.mCol = 2;
            this.printYearlyStatsHeader();

            this.mRow++;
            for (int a = 0; a < 12; a++)
            {
                totRoomNights[a] = bedNights[a] = 0;
                totAmount[a] = 0;
            }

            // Gets the distinct reservation type IDs in the span; each type found gets a row
            // labelled with its code, in cache order.
            roomNights = getDistinctIDs(StartDate, EndDate, "SdReservations.ReservationTypeID", accWhereStr);
            this.mExcelView.setRowFontBold(this.mRow - 1);
            this.mExcelView.setCellValue(this.mRow - 1, 1, "Reservation Type");
            foreach (SdlReservationType rt in SdlCache.ResTypes)
            {
                // *** RES TYPE ***
                if (roomNights != null && roomNights.Contains(rt.ReservationTypeID))
                {
                    this.mCol = 1;
                    this.mExcelView.setCellValue(this.mRow, 1, rt.Code);
                    this.mCol++;
                    //print resType for all months
                    for (int b = 0; b < 12; b++)
                    {
                        DateTime d = StartDate.AddMonths(b);
                        this.mStartDate = new DateTime(d.Year, d.Month, 1);
                        this.mEndDate = new DateTime(d.Year, d.Month, 1).AddMonths(1).AddDays(-1);

                        // Filters on SdReservations.ReservationTypeID equal to this type's ID.
                        success = printSource(pComplimentary, pShowGhostRooms, pProductTypes, true, rt.ReservationTypeID.ToString(), "ReservationTypeID", rt.Code, "", "", accWhereStr);
                        if (!success)
                        {
                            for (int c = 0; c < 3; c++)
                            {
                                this.mExcelView.setCellValue(this.mRow, this.mCol, 0);
                                this.mCol++;
                            }
                        }

                        bedNights[b] = bedNights[b] + this.mTotalBedNights;
                        totRoomNights[b] = totRoomNights[b] + this.mTotalRoomNights;
                        totAmount[b] = totAmount[b] + this.mTotalStatsAmount;
                        this.mTotalRoomNights = this.mTotalBedNights = 0;
                        this.mTotalStatsAmount = 0;
                    } // The End for each month
                    this.mRow++;
                }
            }
            this.printYKeyStatTotals(bedNights, totRoomNights, totAmount);
            this.mRow++;
            this.mRow++;

            // *** Reservation Pax ***
            this.mCol = 2;
            for (int a = 0; a < 12; a++)
            {
                DateTime d = StartDate.AddMonths(a);
                this.printMonthHeader(d.ToString("MMMM"));
            }
            this.mRow++;
            this.mCol = 2;
            this.printYearlyStatsHeader();

            this.mRow++;
            for (int a = 0; a < 12; a++)
            {
                totRoomNights[a] = bedNights[a] = 0;
                totAmount[a] = 0;
            }

            this.mExcelView.setRowFontBold(this.mRow - 1);
            this.mExcelView.setCellValue(this.mRow - 1, 1, "Reservation Pax");

            success = false;
            // Builds rows for exactly 0 to 5 guests, counting adults plus the three child columns;
            // six or more guests share the single row after this loop.
            for (int a = 0; a < 6; a++)
            {
                this.mCol = 1;
                this.mExcelView.setCellValue(this.mRow, 1, "Pax per Room  = " + a.ToString());
                this.mCol++;
                for (int b = 0; b < 12; b++)
                {
                    DateTime d = StartDate.AddMonths(b);
                    this.mStartDate = new DateTime(d.Year, d.Month, 1);
                    this.mEndDate = new DateTime(d.Year, d.Month, 1).AddMonths(1).AddDays(-1);

                    // The pax condition is passed as pWhere, so the empty field ID and name play
                    // no part in filtering.
                    mReturnBNstr = " AND (SdReservations.Adults + SdReservations.Child1 + SdReservations.Child2 + SdReservations.Child3)  = " + a.ToString();
                    success = printSource(pComplimentary, pShowGhostRooms, pProductTypes, true, "", "", "Pax per Room  = " + a.ToString(), mReturnBNstr, mReturnBNstr, accWhereStr);

                    if (!success)
                    {
                        for (int c = 0; c < 3; c++)
                        {
                            this.mExcelView.setCellValue(this.mRow, this.mCol, 0);
                            this.mCol++;
                        }
                    }

                    bedNights[b] = bedNights[b] + this.mTotalBedNights;
                    totRoomNights[b] = totRoomNights[b] + this.mTotalRoomNights;
                    totAmount[b] = totAmount[b] + this.mTotalStatsAmount;
                    this.mTotalRoomNights = this.mTotalBedNights = 0;
                    this.mTotalStatsAmount = 0;
                } // The End for each month
                this.mRow++;
            }

            this.mCol = 1;
            // A catch-all row for reservations with six or more guests in total.
            this.mExcelView.setCellValue(this.mRow, 1, "Pax per Room  >= 6");
            this.mCol++;
            for (int b = 0; b < 12; b++)
            {
                DateTime d = StartDate.AddMonths(b);
                this.mStartDate = new DateTime(d.Year, d.Month, 1);
                this.mEndDate = new DateTime(d.Year, d.Month, 1).AddMonths(1).AddDays(-1);

                mReturnBNstr = " AND (SdReservations.Adults + SdReservations.Child1 + SdReservations.Child2 + SdReservations.Child3) >= 6";
                success = printSource(pComplimentary, pShowGhostRooms, pProductTypes, true, "", "", "Pax per Room >= 6", mReturnBNstr, mReturnBNstr, accWhereStr);

                if (!success)
                {
                    for (int c = 0; c < 3; c++)
                    {
                        this.mExcelView.setCellValue(this.mRow, this.mCol, 0);
                        this.mCol++;
                    }
                }

                bedNights[b] = bedNights[b] + this.mTotalBedNights;
                totRoomNights[b] = totRoomNights[b] + this.mTotalRoomNights;
                totAmount[b] = totAmount[b] + this.mTotalStatsAmount;
                this.mTotalRoomNights = this.mTotalBedNights = 0;
                this.mTotalStatsAmount = 0;
            } // The End for each month
            // This row's increment comes before the totals, matching the per-row increment inside
            // the loop above.
            this.mRow++;
            this.printYKeyStatTotals(bedNights, totRoomNights, totAmount);
            this.mRow++;
            this.mRow++;

            // *** Booked by ***
            this.mCol = 2;
            for (int a = 0; a < 12; a++)
            {
                DateTime d = StartDate.AddMonths(a);
                this.printMonthHeader(d.ToString("MMMM"));
            }
            this.mRow++;
            this.mCol = 2;
            this.printYearlyStatsHeader();

            this.mRow++;
            for (int a = 0; a < 12; a++)
            {
                totRoomNights[a] = bedNights[a] = 0;
                totAmount[a] = 0;
            }

            this.mCol = 1;
            this.mExcelView.setRowFontBold(this.mRow - 1);
            this.mExcelView.setCellValue(this.mRow - 1, 1, "Booked By");

            // The Guest row counts reservations that have no Other_AccountID.
            this.mExcelView.setCellValue(this.mRow, 1, "Guest");
            this.mCol++;
            for (int b = 0; b < 12; b++)
            {
                DateTime d = StartDate.AddMonths(b);
                this.mStartDate = new DateTime(d.Year, d.Month, 1);
                this.mEndDate = new DateTime(d.Year, d.Month, 1).AddMonths(1).AddDays(-1);

                // pFieldID ' IS NULL ' is never used as an ID here. pWhere carries the IS NULL
                // filter, and getAccountNumber returns an empty string for that text.
                success = printSource(pComplimentary, pShowGhostRooms, pProductTypes, true, " IS NULL ", "Other_AccountID", "Guest", "AND SdReservations.Other_AccountID IS NULL", "AND SdReservations.Other_AccountID IS NULL", accWhereStr);
                if (!success)
                {
                    for (int c = 0; c < 3; c++)
                    {
                        this.mExcelView.setCellValue(this.mRow, this.mCol, 0);
                        this.mCol++;
                    }
                }

                bedNights[b] = bedNights[b] + this.mTotalBedNights;
                totRoomNights[b] = totRoomNights[b] + this.mTotalRoomNights;
                totAmount[b] = totAmount[b] + this.mTotalStatsAmount;
                this.mTotalRoomNights = this.mTotalBedNights = 0;
                this.mTotalStatsAmount = 0;
            } // The End for each month

            this.mRow++;

            // getDistinctIDs returns an empty array rather than null when nothing matches, so the
            // Contains call below always has an array.
            roomNights = getDistinctIDs(StartDate, EndDate, "SdReservations.Other_AccountID", accWhereStr);

            // Walks every cached account and keeps those with a positive ID that appear on a
            // reservation in the span. Rows follow cache order and are labelled with the account
            // name.
            for (int a = 0; a < SdlCache.Accounts.Count; a++)
            {
                // *** details ***
                if (SdlCache.Accounts[a].mAccountID > 0 && roomNights.Contains(SdlCache.Accounts[a].mAccountID))
                {
                    this.mCol = 1;
                    this.mExcelView.setCellValue(this.mRow, 1, SdlCache.Accounts[a].mName);
                    this.mCol++;
                    for (int b = 0; b < 12; b++)
                    {
                        DateTime d = StartDate.AddMonths(b);
                        this.mStartDate = new DateTime(d.Year, d.Month, 1);
                        this.mEndDate = new DateTime(d.Year, d.Month, 1).AddMonths(1).AddDays(-1);

                        // Filters on SdReservations.Other_AccountID equal to this account's ID.
                        success = printSource(pComplimentary, pShowGhostRooms, pProductTypes, true, SdlCache.Accounts[a].mAccountID.ToString(), "Other_AccountID", SdlCache.Accounts[a].mName, "", "", accWhereStr);
                        if (!success)
                        {
                            for (int c = 0; c < 3; c++)
                            {
                                this.mExcelView.setCellValue(this.mRow, this.mCol, 0);
                                this.mCol++;
                            }
                        }

                        bedNights[b] = bedNights[b] + this.mTotalBedNights;
                        totRoomNights[b] = totRoomNights[b] + this.mTotalRoomNights;
                        totAmount[b] = totAmount[b] + this.mTotalStatsAmount;
                        this.mTotalRoomNights = this.mTotalBedNights = 0;
                        this.mTotalStatsAmount = 0;
                    } // The End for each month
                    this.mRow++;
                }
            }

            this.printYKeyStatTotals(bedNights, totRoomNights, totAmount);
            this.mRow++;
            this.mRow++;

            // *** Payment Responibility ***
            this.mCol = 2;
            for (int a = 0; a < 12; a++)
            {
                DateTime d = StartDate.AddMonths(a);
                this.printMonthHeader(d.ToString("MMMM"));
            }
            this.mRow++;
            this.mCol = 2;
            this.printYearlyStatsHeader();

            this.mRow++;
            for (int a = 0; a < 12; a++)
            {
                totRoomNights[a] = bedNights[a] = 0;
                totAmount[a] = 0;
            }

            this.mCol = 1;
            this.mExcelView.setRowFontBold(this.mRow - 1);
            this.mExcelView.setCellValue(this.mRow - 1, 1, "Payment Responsibility");

            // The Guest row here counts reservations that have no Agent_AccountID.
            this.mExcelView.setCellValue(this.mRow, 1, "Guest");
            this.mCol++;
            for (int b = 0; b < 12; b++)
            {
                DateTime d = StartDate.AddMonths(b);
                this.mStartDate = new DateTime(d.Year, d.Month, 1);
                this.mEndDate = new DateTime(d.Year, d.Month, 1).AddMonths(1).AddDays(-1);

                // As in the booked-by section, pWhere supplies the IS NULL filter and ' IS NULL '
                // yields no account number.
                success = printSource(pComplimentary, pShowGhostRooms, pProductTypes, true, " IS NULL ", "Agent_AccountID", "Guest", "AND SdReservations.Agent_AccountID IS NULL", "AND SdReservations.Agent_AccountID IS NULL", accWhereStr);
                if (!success)
                {
                    for (int c = 0; c < 3; c++)
                    {
                        this.mExcelView.setCellValue(this.mRow, this.mCol, 0);
                        this.mCol++;
                    }
                }

                bedNights[b] = bedNights[b] + this.mTotalBedNights;
                totRoomNights[b] = totRoomNights[b] + this.mTotalRoomNights;
                totAmount[b] = totAmount[b] + this.mTotalStatsAmount;
                this.mTotalRoomNights = this.mTotalBedNights = 0;
                this.mTotalStatsAmount = 0;
            } // The End for each month
            this.mRow++;

            // Gets the distinct agent account IDs in the span; an empty array simply produces no
            // account rows.
            roomNights = getDistinctIDs(StartDate, EndDate, "SdReservations.Agent_AccountID", accWhereStr);

            for (int a = 0; a < SdlCache.Accounts.Count; a++)
            {
                // *** details ***
                if (SdlCache.Accounts[a].mAccountID > 0 && roomNights.Contains(SdlCache.Accounts[a].mAccountID))
                {
                    this.mCol = 1;
                    this.mExcelView.setCellValue(this.mRow, 1, SdlCache.Accounts[a].mName);
                    this.mCol++;
                    for (int b = 0; b < 12; b++)
                    {
                        DateTime d = StartDate.AddMonths(b);
                        this.mStartDate = new DateTime(d.Year, d.Month, 1);
                        this.mEndDate = new DateTime(d.Year, d.Month, 1).AddMonths(1).AddDays(-1);

                        // Filters on SdReservations.Agent_AccountID equal to this account's ID.
                        success = printSource(pComplimentary, pShowGhostRooms, pProductTypes, true, SdlCache.Accounts[a].mAccountID.ToString(), "Agent_AccountID", SdlCache.Accounts[a].mName, "", "", accWhereStr);
                        if (!success)
                        {
                            for (int c = 0; c < 3; c++)
                            {
                                this.mExcelView.setCellValue(this.mRow, this.mCol, 0);
                                this.mCol++;
                            }
                        }

                        bedNights[b] = bedNights[b] + this.mTotalBedNights;
                        totRoomNights[b] = totRoomNights[b] + this.mTotalRoomNights;
                        totAmount[b] = totAmount[b] + this.mTotalStatsAmount;
                        this.mTotalRoomNights = this.mTotalBedNights = 0;
                        this.mTotalStatsAmount = 0;
                    } // The End for each month
                    this.mRow++;
                }
            }

            // The last section's totals; no blank rows follow.
            this.printYKeyStatTotals(bedNights, totRoomNights, totAmount);

            // StartDate and EndDate here are the one-year span, not a month window.
            return TorteBex.ReportConverter.Converter.ConvertFromExcel(this.mExcelView, reportName, selections, StartDate, EndDate);
        }
        /// <summary>
        /// Writes a bold month label at the cursor, sets the column width to 10 and formats the
        /// cell as text, then moves three columns right to the next month. Starting from column 2
        /// the labels land in columns 2, 5, ... 35; at 35 the guard stops the move, and callers
        /// reset mCol afterwards.
        /// </summary>
        private void printMonthHeader(string pMonth)
        {
            this.mExcelView.setRowFontBold(this.mRow);

            this.mExcelView.setColWidth(this.mCol, 10);

            this.mExcelView.setCellFormatText(this.mRow, this.mCol);
            this.mExcelView.setCellValue(this.mRow, this.mCol, pMonth);
            if (this.mCol < 35)
            {
                this.mCol++;
                this.mCol++;
                this.mCol++;
            }
        }
        /// <summary>
        /// Writes RN, BN and Amount for twelve months from the current mCol. RN and BN get a
        /// whole-number format and left alignment, and Amount gets the workbook's currency format.
        /// mCol ends 36 columns to the right, and every section repeats these settings on the same
        /// columns.
        /// </summary>
        private void printYearlyStatsHeader()
        {
            for (int b = 0; b < 12; b++)
            {
                this.mExcelView.setColWidth(this.mCol, 8);
                this.mExcelView.setColFormat(this.mCol, "0");
                this.mExcelView.setColAlignment(this.mCol, HorizontalAlignment.Left);
                this.mExcelView.setCellValue(this.mRow, this.mCol++, "RN");

                this.mExcelView.setColWidth(this.mCol, 8);
                this.mExcelView.setColFormat(this.mCol, "0");
                this.mExcelView.setColAlignment(this.mCol, HorizontalAlignment.Left);
                this.mExcelView.setCellValue(this.mRow, this.mCol++, "BN");

                this.mExcelView.setColWidth(this.mCol, 12);
                this.mExcelView.setColFormat(this.mCol, this.mExcelView.getCurrencyFormat());
                this.mExcelView.setColAlignment(this.mCol, HorizontalAlignment.Right);
                this.mExcelView.setCellValue(this.mRow, this.mCol++, "Amount");
            }
        }

        /// <summary>
        /// Returns each distinct contact country found on an active, non-cancelled reservation of
        /// the active venue whose stay overlaps the range. pWhere is appended unchanged, so it must
        /// be empty or begin with AND. A stay is kept when it departs after the start and arrives
        /// on or before the end, so one arriving on the 30th and departing on the 2nd counts in
        /// both months.
        /// </summary>
        private CountryStruct[] selectDistinctCountries(DateTime pStartDate, DateTime pEndDate, string pWhere)
        {
            var countryStructList = new List<CountryStruct>();
            string ContactsTBName = SdlCache.GetSharedTableName("SdContacts");
            // Inner joins mean a contact whose CountryID has no SlCountries row, or a reservation
            // with no contact row, drops out of the list.
            string str1 = " FROM " + ContactsTBName + "  WITH (NOLOCK) INNER JOIN SdReservations WITH (NOLOCK) ON  " + ContactsTBName + ".ContactID = SdReservations.ContactID" + " INNER JOIN SlCountries WITH (NOLOCK) ON " + ContactsTBName + ".CountryID = SlCountries.CountryID" + " WHERE  DateDepart > @DateArrival AND DateArrival<= @DateDepart " + " AND SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND SdReservations.ReservationStatusID <> " + ((int)ResStatus.Cancelled).ToString() + " AND SdReservations.VenueID=" + SdlCache.ActiveVenue.VenueID;
            str1 += pWhere;
            string str2 = "SELECT DISTINCT " + ContactsTBName + ".CountryID,SlCountries.Name " + str1;

            try
            {
                List<DBParam> parameterList = new List<DBParam>();
                // Only the date part is sent, so both bounds are midnight values.
                parameterList.Add(new DBParam() { Name = "@DateArrival", DBType = DbType.DateTime, Value = pStartDate.Date });
                parameterList.Add(new DBParam() { Name = "@DateDepart", DBType = DbType.DateTime, Value = pEndDate.Date });
                foreach (DataRow dataRow in HelperClass.GetDataSetTable(HelperClass.GetDataSet2(str2, parameterList)).Rows)
                {
                    countryStructList.Add(new CountryStruct()
                    {
                        CountryID = Utils.SQLObjectGetId(dataRow[0]),
                        CountryName = Utils.SQLObjectGetString(dataRow[1])
                    });
                }
            }
            catch (Exception ex)
            {
                // Rethrows with the same message and keeps the caught exception as the inner
                // exception; the other query methods do the same.
                throw new Exception(ex.Message, ex);
            }

            return countryStructList.ToArray();
        }
        /// <summary>
        /// Builds the SQL fragment appended to every reservation query. It holds an OR list of
        /// product IDs for active, 24-hour, non-conference accommodation products whose type was
        /// selected, leaving out ghost-room types unless asked, plus an optional complimentary
        /// exclusion. The result always starts with ' AND '.
        /// </summary>
        string getSelectedParametersString(string pTableAlias, bool pComplimentary, bool pShowGhostRooms, List<TypeStruct> pProductTypes)
        {
            string result = "";
            if (!string.IsNullOrEmpty(pTableAlias.Trim()))
            {
                // A non-empty alias gets its dot here, so later parts can be written as alias plus
                // column name.
                pTableAlias = pTableAlias + ".";
            }
            if (pProductTypes.Count > 0)
            {
                foreach (SdhProduct item in SdlCache.Products)
                {
                    SdhProductType stProdType = getProductType(item.ProductTypeID);
                    // getProductType returns null for types not in mProductTypes, so products of
                    // unselected types drop out at the first test.
                    if (stProdType != null && item.IsActive && SdlCache.IsTypeAccommodation(item.ProductTypeID) && stProdType.Is24Hours == true && stProdType.IsConferenceRoom == false && pProductTypes.Exists(PT => PT.TypeID == stProdType.ProductTypeID))
                    {
                        if (pShowGhostRooms)
                        {
                            result = result + pTableAlias + "ProductID = " + item.ProductID + " OR ";
                        }
                        else
                        {
                            if (stProdType.IsGhostRoom == false)
                            {
                                result = result + pTableAlias + "ProductID = " + item.ProductID + " OR ";
                            }
                        }
                    }
                }
            }
            // Removes the final ' OR ' (four characters) and wraps the list in parentheses so it
            // binds as one condition after AND.
            if (!string.IsNullOrEmpty(result.Trim()))
            {
                result = result.Substring(0, result.Length - 4);
                result = " AND (" + result + ")";
            }
            else
            {
                // With no matching product the filter becomes ProductID IS NULL, so queries then
                // count only reservations without a product rather than every reservation.
                result = " AND " + pTableAlias + "ProductID IS NULL";
            }

            // The complimentary exclusion is skipped for an SdTransactions alias. When
            // pComplimentary is true, complimentary reservations stay in.
            if (!pComplimentary && !pTableAlias.Contains("SdTransactions"))
            {
                result = result + " AND " + pTableAlias + "ReservationTypeID <>" + ((int)ReservationTypes.Complimentary).ToString();
            }
            return result;
        }
        /// <summary>
        /// Returns IDs of reservations that match pIsActive, are not conference rooms, no-shows,
        /// temp storage or cancelled, belong to the active venue and satisfy pWhereStr, which may
        /// use the joined contacts table. With pDateEffective the period test uses transaction
        /// effective dates, and GROUP BY removes the duplicates that the transaction join produces;
        /// otherwise it uses the stay-overlap test.
        /// </summary>
        List<int> getFoliosFromRes(DateTime pStartDate, DateTime pEndDate, bool pIsActive, string pWhereStr, bool pDateEffective)
        {
            pEndDate = pEndDate.Date.AddDays(1);
            pEndDate = pEndDate.AddSeconds(-1);

            List<int> result = new List<int>();
            // The contacts table is always inner joined, so reservations whose ContactID has no
            // contact row are never returned.
            string str = "SELECT SdReservations.ReservationID FROM SdReservations  WITH (NOLOCK) INNER JOIN " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) ON  " + SdlCache.GetSharedTableName("SdContacts") + ".ContactID = SdReservations.ContactID";
            if (pDateEffective)
            {
                str += " INNER JOIN SdTransactions WITH (NOLOCK) ON SdTransactions.ReservationID=SdReservations.ReservationID";
            }
            str += " WHERE ";
            if (pDateEffective)
            {
                str += " SdTransactions.DateEffective > @DateArrival  AND SdTransactions.DateEffective<= @DateDepart ";
            }
            else
            {
                str += " DateDepart > @DateArrival  AND DateArrival<= @DateDepart ";
            }
            // pWhereStr is appended last and must start with AND.
            str += " AND SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(pIsActive) + " AND IsConfRoom=" + DatabaseHandler.SQLBoolean(false) + " AND SdReservations.NoShow=" + DatabaseHandler.SQLBoolean(false) + " AND SdReservations.TempStorage=" + DatabaseHandler.SQLBoolean(false) + " AND SdReservations.VenueID=" + SdlCache.ActiveVenue.VenueID + " AND SdReservations.ReservationStatusID <> " + ((int)ResStatus.Cancelled).ToString() + " " + pWhereStr;
            if (pDateEffective)
            {
                str += " GROUP BY SdReservations.ReservationID";
            }
            try
            {
                List<DBParam> parameterList = new List<DBParam>();
                parameterList.Add(new DBParam() { Name = "@DateArrival", DBType = DbType.DateTime, Value = pStartDate.Date });
                parameterList.Add(new DBParam() { Name = "@DateDepart", DBType = DbType.DateTime, Value = pEndDate.Date });
                foreach (DataRow dataRow in HelperClass.GetDataSetTable(HelperClass.GetDataSet2(str, parameterList)).Rows)
                {
                    result.Add(Utils.SQLObjectGetId(dataRow[0]));
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
            return result;
        }
        /// <summary>
        /// Fills one month's cell group for the window in mStartDate/mEndDate. It builds a
        /// reservation filter and gets RN and BN from getRNBN; only when RN is above zero does it
        /// fetch amount and returning bed nights from getSourceDetails, write RN, BN and Amount,
        /// and add to the mTotal fields. It returns false and writes nothing when RN is zero. In
        /// yearly mode mCol advances by exactly three and mRow stays put.
        /// </summary>
        bool printSource(bool pComplimentary, bool pShowGhostRooms, List<TypeStruct> pProductTypes, bool pIsYearlyReport, string pFieldID, string pFieldDBName, string pFieldName, string pWhere, string pAmountWhere, string pSelectedParametersString = "")
        {
            bool result = false;
            int resRN = 0;
            int resBN = 0;
            int resAdults = 0;
            int resChild1 = 0;
            int resChild2 = 0;
            int resChild3 = 0;
            decimal resAmount = 0;
            decimal resTotalVat = 0;
            int resReturnBN = 0;


            // Refreshes mPeriod and the day list for the window; the window itself is passed back
            // unchanged.
            getDates(mStartDate, mEndDate);


            // The base filter, written as a bare condition because getRNBN places it right after
            // WHERE.
            string whereStr = " SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND SdReservations.IsConfRoom=" + DatabaseHandler.SQLBoolean(false) + " AND SdReservations.NoShow=" + DatabaseHandler.SQLBoolean(false) + " AND SdReservations.TempStorage=" +
                                                DatabaseHandler.SQLBoolean(false) + " AND SdReservations.ReservationStatusID <> " + ((int)ResStatus.Cancelled).ToString() + " AND SdReservations.VenueID=" + SdlCache.ActiveVenue.VenueID;
            // An empty pWhere means a field filter: pFieldDBName ReferalID with pFieldID 7 gives '
            // AND SdReservations.ReferalID = 7'. Otherwise pWhere is used as given. The selection
            // string is rebuilt only when none was passed.
            if (pWhere.Length <= 0)
            {
                whereStr = whereStr + " AND SdReservations." + pFieldDBName + " = " + pFieldID + (string.IsNullOrEmpty(pSelectedParametersString) ? getSelectedParametersString("SdReservations", pComplimentary, pShowGhostRooms, pProductTypes) : pSelectedParametersString);
            }
            else
            {
                whereStr = whereStr + " " + pWhere + (string.IsNullOrEmpty(pSelectedParametersString) ? getSelectedParametersString("SdReservations", pComplimentary, pShowGhostRooms, pProductTypes) : pSelectedParametersString);
            }

            // getRNBN's first out parameter is bed nights and the second is room nights, so the
            // order here matters.
            getRNBN(whereStr, out resBN, out resRN);
            // A category-month with no room nights writes nothing and skips the amount query, even
            // when transactions exist for it.
            if (resRN > 0)
            {
                result = true;

                // Passes three forms of the same filter: with a leading AND for the amount query,
                // with the stay-overlap test added for the returning-guest count, and as a full
                // WHERE clause for the pax sums.
                getSourceDetails(" AND " + whereStr, " AND " + whereStr + " AND (DateDepart > @DateArrival AND DateArrival<= @DateDepart)", "WHERE " + whereStr + " AND (DateDepart > @DateArrival AND DateArrival<= @DateDepart)", pIsYearlyReport, out resAdults, out resChild1, out resChild2, out resChild3, out resReturnBN, out resAmount, out resTotalVat);

                if (!this.mShowAmountVatIncl)
                {
                    // The Tax1 sum comes from the same transaction set as the amount, so this
                    // leaves the net amount.
                    resAmount = resAmount - resTotalVat;
                }

                // Outside yearly mode the row gets its own label in column 1; the yearly report
                // writes its labels itself.
                if (!pIsYearlyReport)
                {
                    this.mCol = 1;
                    this.mExcelView.setCellValue(this.mRow, this.mCol, pFieldName);
                    this.mCol++;
                }

                if (pFieldDBName == "Other_AccountID" || pFieldDBName == "Agent_AccountID")
                {
                    this.mExcelView.setCellFormatText(this.mRow, this.mCol);
                    this.mExcelView.setCellValue(this.mRow, this.mCol, getAccountNumber(pFieldID));
                }
                else
                    this.mExcelView.setCellValue(this.mRow, this.mCol, string.Empty);

                // RN, BN and Amount land in three consecutive columns, in header order.
                this.mExcelView.setCellValue(this.mRow, this.mCol, resRN);
                this.mCol++;
                this.mExcelView.setCellValue(this.mRow, this.mCol, resBN);
                this.mCol++;

                if (!pIsYearlyReport)
                {
                    this.mExcelView.setCellValue(this.mRow, this.mCol, resAdults);
                    this.mCol++;
                    this.mExcelView.setCellValue(this.mRow, this.mCol, resChild1);
                    this.mCol++;
                    this.mExcelView.setCellValue(this.mRow, this.mCol, resChild2);
                    this.mCol++;
                    this.mExcelView.setCellValue(this.mRow, this.mCol, resChild3);
                    this.mCol++;
                    this.mExcelView.setCellValue(this.mRow, this.mCol, resReturnBN);
                    this.mCol++;
                }

                this.mExcelView.setCellValue(this.mRow, this.mCol, resAmount);

                this.mCol++;

                // Outside yearly mode each call fills a whole row, so the row advances here.
                if (!pIsYearlyReport)
                {
                    this.mRow++;
                }

                // The yearly caller reads and clears the RN, BN and amount totals after each call.
                this.mTotalBedNights = this.mTotalBedNights + resBN;
                this.mTotalRoomNights = this.mTotalRoomNights + resRN;
                if (!pIsYearlyReport)
                {
                    this.mTotalAdults = this.mTotalAdults + resAdults;
                    this.mTotalChild1 = this.mTotalChild1 + resChild1;
                    this.mTotalChild2 = this.mTotalChild2 + resChild2;
                    this.mTotalChild3 = this.mTotalChild3 + resChild3;
                }
                this.mTotalStatsAmount = this.mTotalStatsAmount + resAmount;
                this.mTotalReturnBN = this.mTotalReturnBN + resReturnBN;
            }

            return result;
        }
        /// <summary>
        /// Runs one SELECT of scalar subqueries for the current window: the accommodation amount
        /// sum, the Tax1 sum over the same rows, the returning-guest count and, outside yearly
        /// mode, the four pax sums. A SUM over no rows gives NULL, which is read as zero.
        /// </summary>
        void getSourceDetails(string paccomAmountSumWhereStr, string pReturnBNWhere, string pPaxAllWhere, bool pIsYearlyReport, out int pAdults, out int pChild1, out int pChild2, out int pChild3, out int pReturnBN, out decimal pAmount, out decimal pTotalTax)
        {
            pAdults = pChild1 = pChild2 = pChild3 = pReturnBN = 0;
            pAmount = pTotalTax = 0;

            var accomAmountSumSQL = getAccomAmountSumSQLStr(mStartDate, mEndDate, paccomAmountSumWhereStr, false);
            // The tax query is derived by text replacement, so the amount SQL must keep the exact
            // text 'SUM(Amount)'. If that text changes, the replace does nothing and tax comes
            // back equal to the amount.
            var accomAmountSumSQL_Tax = accomAmountSumSQL.Replace("SUM(Amount)", "SUM(SdTransactions.Tax1)");
            var returnBNSQLstr = getReturnBNSQLStr(pReturnBNWhere);

            try
            {
                // Both parameter pairs carry the same month bounds: @StartDate/@EndDate serve the
                // amount queries and @DateArrival/@DateDepart serve the overlap tests.
                List<DBParam> parameterList = new List<DBParam>();
                parameterList.Add(new DBParam() { Name = "@DateArrival", DBType = DbType.DateTime, Value = mStartDate.Date });
                parameterList.Add(new DBParam() { Name = "@DateDepart", DBType = DbType.DateTime, Value = mEndDate.Date });
                parameterList.Add(new DBParam() { Name = "@StartDate", DBType = DbType.DateTime, Value = mStartDate.Date });
                parameterList.Add(new DBParam() { Name = "@EndDate", DBType = DbType.DateTime, Value = mEndDate.Date });

                // Each subquery yields a single value, so the outer SELECT returns one row with
                // three columns in yearly mode and seven otherwise.
                string sqlStr = "Select (" + accomAmountSumSQL + "),(" + accomAmountSumSQL_Tax + "),(" + returnBNSQLstr + ")";
                if (!pIsYearlyReport)
                {
                    sqlStr += ",(SELECT SUM(Adults) FROM SdReservations WITH (NOLOCK) " + pPaxAllWhere + "),(SELECT SUM(Child1) FROM SdReservations WITH (NOLOCK) " + pPaxAllWhere + "),(SELECT SUM(Child2) FROM SdReservations WITH (NOLOCK) " + pPaxAllWhere + "),(SELECT SUM(Child3) FROM SdReservations WITH (NOLOCK) " + pPaxAllWhere + ")";
                }

                // The loop adds to the out parameters, which start from the zeros set above.
                foreach (DataRow dr in HelperClass.GetDataSetTable(HelperClass.GetDataSet2(sqlStr, parameterList)).Rows)
                {
                    pAmount = pAmount + (dr[0] == DBNull.Value ? 0 : Utils.SQLObjectGetDecimal(dr[0]));
                    pTotalTax = pTotalTax + (dr[1] == DBNull.Value ? 0 : Utils.SQLObjectGetDecimal(dr[1]));
                    pReturnBN = pReturnBN + (dr[2] == DBNull.Value ? 0 : Convert.ToInt32(dr[2]));

                    if (!pIsYearlyReport)
                    {
                        pAdults = pAdults + (dr[3] == DBNull.Value ? 0 : Convert.ToInt32(dr[3]));
                        pChild1 = pChild1 + (dr[4] == DBNull.Value ? 0 : Convert.ToInt32(dr[4]));
                        pChild2 = pChild2 + (dr[5] == DBNull.Value ? 0 : Convert.ToInt32(dr[5]));
                        pChild3 = pChild3 + (dr[6] == DBNull.Value ? 0 : Convert.ToInt32(dr[6]));
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Stores the window and derives mPeriod as its inclusive day count: the 1st to the 30th
        /// gives 30 - (-1 day offset) = 30 days, so mDateArray holds those 30 dates. The quoted
        /// list uses ToShortDateString, so its text follows the current culture. A negative period
        /// leaves mDateArray as it was and the string empty.
        /// </summary>
        void getDates(DateTime pStartDate, DateTime pEndDate)
        {
            this.mDateArrayString = "";
            this.mStartDate = pStartDate;
            this.mEndDate = pEndDate;
            this.mPeriod = (mEndDate.Date - this.mStartDate.AddDays(-1).Date).Days;
            if (this.mPeriod >= 0)
            {
                if (this.mPeriod == 0)
                {
                    this.mDateArray = new DateTime[1];
                    this.mDateArray[0] = this.mStartDate.Date;
                    mDateArrayString = mStartDate.ToString("dd/MM/yyyy");
                }
                else
                {
                    this.mDateArray = new DateTime[this.mPeriod];
                    for (int a = 0; a < this.mPeriod; a++)
                    {
                        this.mDateArray[a] = this.mStartDate.AddDays(a).Date;
                        mDateArrayString = mDateArrayString + "'" + this.mDateArray[a].ToShortDateString() + "',";
                    }
                }
            }
            if (mDateArrayString.Length > 1)
            {
                mDateArrayString = mDateArrayString.Remove(mDateArrayString.Length - 1, 1);
            }
        }
        /// <summary>
        /// Returns, for the current window, room nights as the count of reservations occupying each
        /// night and bed nights as the guests in them, summed over all nights. A stay arriving on
        /// the 3rd and leaving on the 6th with two adults covers nights 3, 4 and 5, giving 3 RN and
        /// 6 BN. pWhereStr is inserted after WHERE and AND, so it must be a bare condition.
        /// </summary>
        void getRNBN(string pWhereStr, out int bedNights, out int roomNights)
        {
            roomNights = bedNights = 0;

            try
            {
                List<DBParam> parameterList = new List<DBParam>();
                parameterList.Add(new DBParam() { Name = "@StartDate", DBType = DbType.DateTime, Value = mStartDate.Date });
                parameterList.Add(new DBParam() { Name = "@EndDate", DBType = DbType.DateTime, Value = mEndDate.Date });

                // Days are generated by a recursive CTE in chunks of at most 101 days (@Date to
                // @Date + 100), which keeps each CTE within SQL Server's default recursion limit
                // of 100. The WHILE loop moves @Date past each chunk until it passes @EndDate. The
                // semicolon after BEGIN is needed because the statement before a WITH must be
                // terminated.
                string sqlStr = "DECLARE @Date AS DATETIME; " +
                                        "SET @Date = @StartDate; " +
                                        "DECLARE @ToDate AS DATETIME;" +
                                        "IF(@EndDate > DATEADD(DAY, 100, @StartDate)) " +
                                            "set @ToDate = DATEADD(DAY, 100, @StartDate); " +
                                        "ELSE set @ToDate = @EndDate;" +
                                        "WHILE(@Date <= @EndDate) BEGIN; " +
                                            "WITH mycte AS " +
                                            "(" +
                                                "SELECT  " +
                                                "      CAST(@Date AS DATETIME) DateValue" +
                                                " UNION ALL" +
                                                " SELECT" +
                                                "      DATEADD(DAY,1,DateValue)" +
                                                " FROM    mycte" +
                                                " WHERE   DATEADD(DAY,1,DateValue) <= @ToDate" +
                                            ") " +
                                        " SELECT (SELECT SUM( Adults + Child1 + Child2 + Child3 ) FROM SdReservations WITH (NOLOCK) WHERE " + pWhereStr + " AND SdReservations.IsConference=" + DatabaseHandler.SQLBoolean(false) + " AND DateDepart> DateValue AND DateArrival<= DateValue )," +
                                    "(SELECT COUNT(*)  From SdReservations WITH (NOLOCK) WHERE  DateDepart> DateValue AND DateArrival<= DateValue AND  IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND NoShow=" + DatabaseHandler.SQLBoolean(false) + " AND VenueID=" + SdlCache.ActiveVenue.VenueID + " AND " + pWhereStr + " AND SdReservations.IsConference=" + DatabaseHandler.SQLBoolean(false) + " AND SdReservations.ReservationStatusID <> " + ((int)ResStatus.Cancelled).ToString() + ") " +
                                "FROM mycte;" +
                                     "SET @Date = (@ToDate + 1); " +
                                    "IF(@EndDate > DATEADD(DAY, 100, @Date)) " +
                                        "set @ToDate = DATEADD(DAY, 100, @Date); " +
                                    "ELSE set @ToDate = @EndDate; " +
                                "END;";

                // Each WHILE pass returns its own result set with one row per day, so every table
                // and row is summed. A month window fits in a single chunk.
                var ds = HelperClass.GetDataSet2(sqlStr, parameterList);
                if (ds != null && ds.Tables != null && ds.Tables.Count > 0)
                {
                    foreach (DataTable dt in ds.Tables)
                    {                        
                        foreach (DataRow dr in dt.Rows)
                        {
                            bedNights = bedNights + (dr[0] == DBNull.Value ? 0 : Convert.ToInt32(dr[0]));
                            roomNights = roomNights + (dr[1] == DBNull.Value ? 0 : Convert.ToInt32(dr[1]));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
        }

        public static string getAccomAmountSumSQLStr(DateTime pStartDate, DateTime pEndDate, string pWhereStr, bool pEffectiveDate)
        {
            string tStr = " AND SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate";

            return "SELECT SUM(Amount) FROM SdTransactions  WITH (NOLOCK) INNER JOIN SdReservations WITH (NOLOCK) ON SdTransactions.TransferedFrom_ReservationID =SdReservations.ReservationID " +
                " INNER JOIN SdlProducts WITH (NOLOCK)  ON SdTransactions.ProductID=SdlProducts.ProductID" +
                " INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID " +
                " WHERE SdlProductTypes.ProductTypeType <> " + ((int)ProductTypeTypes.Dummy).ToString() + " AND SdTransactions.TransferedFrom_ReservationID IS NOT NULL AND SdTransactions.ProductID IS NOT NULL AND SdTransactions.ProductID>1 AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.VenueID=" + SdlCache.ActiveVenue.VenueID + " AND SdReservations.ReservationStatusID <> " + ((int)ResStatus.Cancelled).ToString() + " " + pWhereStr + tStr;

        }
        /// <summary>
        /// Returns SQL counting reservation-contact links for reservations in the window whose
        /// contact appears in more than one SxReservationContacts row overall. pWhere is rewritten
        /// from 'SdReservations.' to the alias 'R.': ' AND SdReservations.ReferalID = 7' becomes '
        /// AND R.ReferalID = 7', and unprefixed column names are kept as they are.
        /// </summary>
        string getReturnBNSQLStr(string pWhere)
        {
            string whereStr = " WHERE R.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND R.ReservationStatusID <> " + ((int)ResStatus.Cancelled).ToString() + " AND R.VenueID=" + SdlCache.ActiveVenue.VenueID + " AND R.DateDepart > @DateArrival AND R.DateArrival <= @DateDepart " + pWhere.Replace("SdReservations.", "R.");
            return "SELECT COUNT(*) FROM SxReservationContacts RC WITH (NOLOCK) INNER JOIN SdReservations R ON R.ReservationID = RC.ReservationID"
                + whereStr + " AND ((SELECT COUNT(*) FROM SxReservationContacts WHERE SxReservationContacts.ContactID=RC.ContactID) > 1)";

        }
        /// <summary>
        /// Returns one query for the four pax sums. pWhereStr follows the table hint directly, so
        /// it must carry its own WHERE keyword.
        /// </summary>
        string getPaxAllSQLStr(string pWhereStr)
        {
            return "SELECT SUM(Adults),SUM(Child1),SUM(Child2),SUM(Child3) FROM SdReservations WITH (NOLOCK) " + pWhereStr;
        }
        /// <summary>
        /// Looks up an account number by account ID. Null, empty or non-integer input, and the ' IS
        /// NULL ' marker used by the guest rows, all return an empty string without running a
        /// query. The parsed integer, not the raw text, goes into the SQL. If several rows come
        /// back the last one wins; no rows give an empty string.
        /// </summary>
        public static string getAccountNumber(string pAccountID)
        {
            string result = string.Empty;
            if (string.IsNullOrEmpty(pAccountID) || pAccountID.Trim() == "IS NULL")
            {
                return result;
            }
            int accountID;
            if (!int.TryParse(pAccountID.Trim(), out accountID))
            {
                return result;
            }
            string sqlStr = "SELECT " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountNumber FROM " + SdlCache.GetSharedTableName("SdAccounts") + " (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID=" + accountID.ToString();

            try
            {
                var ds = HelperClass.GetDataSetTable(HelperClass.GetDataSet1(sqlStr, ""));
                if (ds != null && ds.Rows != null && ds.Rows.Count > 0)
                {
                    foreach (DataRow dr in ds.Rows)
                    {
                        result = Utils.SQLObjectGetString(dr[0]);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
            return result;
        }

        /// <summary>
        /// Writes a bold Totals row starting in column 1. The parameters arrive as bed nights, room
        /// nights, amount, but the cells are written RN, BN, Amount to match the header order; each
        /// array needs 12 entries.
        /// </summary>
        void printYKeyStatTotals(int[] pTotalBedNights, int[] pTotalRoomNights, decimal[] pTotalStatsAmount)
        {
            this.mCol = 1;
            this.mExcelView.setRowFontBold(this.mRow);
            this.mExcelView.setCellValue(this.mRow, this.mCol, "Totals");
            this.mCol++;

            for (int y = 0; y < 12; y++)
            {
                this.mExcelView.setCellValue(this.mRow, this.mCol, pTotalRoomNights[y]);
                this.mCol++;
                this.mExcelView.setCellValue(this.mRow, this.mCol, pTotalBedNights[y]);
                this.mCol++;
                this.mExcelView.setCellValue(this.mRow, this.mCol, pTotalStatsAmount[y]);
                this.mCol++;
            }
        }

        /// <summary>
        /// Returns distinct non-null values of pFieldName on active, non-cancelled reservations of
        /// the active venue that overlap the range, with pWhere appended (it starts with AND).
        /// pFieldName goes into the SQL text as is, and the report only passes fixed column names.
        /// The result is never null; no matches give an empty array.
        /// </summary>
        int[] getDistinctIDs(DateTime pDate1, DateTime pDate2, string pFieldName, string pWhere)
        {
            List<int> result = new List<int>();
            string sqlStr = "SELECT  DISTINCT " + pFieldName +
                            " FROM SdReservations  WITH (NOLOCK) WHERE SdReservations.VenueID=" + SdlCache.ActiveVenue.VenueID +
                                " AND SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) +
                                " AND SdReservations.DateDepart > @DateArrival" +
                                " AND SdReservations.DateArrival <= @DateDepart AND SdReservations.ReservationStatusID <> " + (int)ResStatus.Cancelled +
                                " AND " + pFieldName + " IS NOT NULL ";
            sqlStr = sqlStr + pWhere;
            try
            {
                List<DBParam> parameterList = new List<DBParam>();
                parameterList.Add(new DBParam() { Name = "@DateArrival", DBType = DbType.DateTime, Value = pDate1.Date });
                parameterList.Add(new DBParam() { Name = "@DateDepart", DBType = DbType.DateTime, Value = pDate2.Date });

                foreach (DataRow dr in HelperClass.GetDataSetTable(HelperClass.GetDataSet2(sqlStr, parameterList)).Rows)
                {
                    // Checks the boxed type, so values that are not Int32 are skipped rather than
                    // converted.
                    if (dr[0].GetType() == typeof(Int32))
                    {
                        result.Add(Utils.SQLObjectGetId(dr[0]));
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
            return result.ToArray();
        }

        /// <summary>
        /// Keeps the cached product types whose ID matches a selected TypeID, in cache order.
        /// Selected IDs that are missing from the cache are dropped.
        /// </summary>
        List<SdhProductType> getProductTypes(List<TypeStruct> pProductTypes)
        {
            return SdlCache.ProductTypes.Where(a => pProductTypes.Any(b => b.TypeID == a.ProductTypeID)).ToList();
        }
        /// <summary>
        /// A linear search of mProductTypes that returns null for types that were not selected. It
        /// throws if called before mProductTypes is set, because the foreach would run over null.
        /// </summary>
        SdhProductType getProductType(int pProductTypeID)
        {
            foreach (SdhProductType item in mProductTypes)
            {
                if (item.ProductTypeID == pProductTypeID)
                {
                    return item;
                }
            }
            return null;
        }
    }
}
