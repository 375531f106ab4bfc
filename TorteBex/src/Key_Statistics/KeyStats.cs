/*
 * Builds a Key Statistics spreadsheet of accommodation figures for one venue over a date range,
 * then turns it into a Report. KeyStatsReport fills the selected product types and the overall
 * revenue total first, then writes one section per chosen grouping (nationality, business source,
 * reservation type, pax per room, booked-by account, paying account and market category). Each
 * grouping method calls printSource once per group value; printSource runs the SQL helpers for
 * room nights, bed nights, availability, pax, return guests and amount, and writes one row. A
 * single cursor (mRow, mCol) and the running totals are shared across all methods, so header, rows
 * and totals must be written in that order and the totals cleared before the next section.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Data;
using TorteBex.ReportConverter;
using SBase;
using DatabaseHandlers;
//using SHDClasses;
using SdlUtils;
using SdlUtils.Enums;
using DBParam = SdlUtils.Structs.DBParam;

namespace TorteBex.Key_Statistics
{
   /// <summary>
   /// Holds the cell cursor, the date window and the per-section running totals as instance state,
   /// so one instance should produce one report at a time.
   /// </summary>
   public class KeyStats
    {
        #region Members
        /// <summary>
        /// Filled by getDates with one entry per day from mStartDate onwards; nothing else in the
        /// class reads it.
        /// </summary>
        private DateTime[] mDateArray;
        private DateTime mStartDate;
        /// <summary>
        /// Set in KeyStatsReport to the last second of the chosen end day, so comparisons that use
        /// the full value include the whole end day.
        /// </summary>
        private DateTime mEndDate;
        /// <summary>
        /// The cached product types whose IDs were selected; getProductType searches only this
        /// list, so it must be set before getSelectedParametersString runs.
        /// </summary>
        private List<SdhProductType> mProductTypes;
        private ClosedXML mExcelView;
        /// <summary>
        /// Column cursor into mExcelView, 1-based; header, row and totals writers each reset or
        /// move it.
        /// </summary>
        private int mCol;
        /// <summary>
        /// Row cursor into mExcelView, 1-based; it only ever moves forward as sections are written.
        /// </summary>
        private int mRow;
        /// <summary>
        /// Number of days computed by getDates; stays -1 until getDates has run.
        /// </summary>
        private int mPeriod = -1;
        /// <summary>
        /// Comma-separated, quoted list of the days in the window, built by getDates.
        /// </summary>
        private string mDateArrayString;
        /// <summary>
        /// The fields from here to mTotalReturnBN sum the values of each printed row in the current
        /// section; printKeyStatTotals writes them and sets them back to zero.
        /// </summary>
        private int mTotalBedNights;
        private int mTotalRoomNights;
        private decimal mTotalStatsAmount;
        private int mTotalAdults;
        private int mTotalChild1;
        private int mTotalChild2;
        private int mTotalChild3;
        private decimal mTotalReturnBN;
        /// <summary>
        /// Total accommodation revenue over the whole selection, worked out once before any
        /// section; printSource divides each row's amount by it for the Revenue % column.
        /// </summary>
        private decimal mPreTotalRevenue = 0;
        /// <summary>
        /// Sum of the row revenue percentages in the current section, written on the totals row.
        /// </summary>
        private decimal mTotalRevenuePerc = 0;
        /// <summary>
        /// Sum of the row room-night percentages in the current section, written on the totals row.
        /// </summary>
        private decimal mTotalRoomNightsPerc=0;
        private bool mIncludeConf = true;
        #endregion
           
        /// <summary>
        /// Writes each selected section in a fixed order (Nationality, Business Source, Reservation
        /// Types, Reservation Adult Pax, Booked By, Payment Responsibility, then the venue's first
        /// reservation text category) and converts the sheet to a Report. Each flag only adds or
        /// leaves out its section. pProductTypes sets which accommodation products count;
        /// pShowGhostRooms and pIncludeCompTypes widen that filter. pShowAmountVatIncl chooses
        /// gross or net amounts.
        /// </summary>
        public Report KeyStatsReport(DateTime pStartDate, DateTime pEndDate, bool pShowAmountVatIncl, bool pIncludeCompTypes, bool pBookedBy,
            bool pPayResp, bool pResPax, bool pResText1, bool pResType, bool pBusSource, bool pNationality, bool pShowGhostRooms, List<SdlUtils.Structs.TypeStruct> pProductTypes)
        {
            string reportName;
            List<string> reportDescriptionLines = new List<string>();
            // Must run before any getSelectedParametersString call, because that method matches
            // products through getProductType, which reads mProductTypes.
            mProductTypes = getProductTypes(pProductTypes);
            reportName = "Key Statistics";
            reportDescriptionLines.Add("Key Statistics");
            reportDescriptionLines.Add("This reports selects all reservations where any part of the reservation falls within the start and end date to determine if it is included in the statistics.");
            reportDescriptionLines.Add("The bed nights is calculated by the number of adults  +  number of children * the number of nights of the reservation.");
            reportDescriptionLines.Add("Only those days that fall within the period selected will be calculated.");
            reportDescriptionLines.Add("The Return Guests column gets calculated by adding the bed nights for all reservations where the main guest has visited the venue on at least one previous occasion.");
            reportDescriptionLines.Add("The accommodation total displayed can either be displayed inclusive (default) or exclusive of tax depending whether the tax inclusive is selected or not.");
            // The whole report is built in this one ClosedXML sheet; every print method writes
            // into it through mRow and mCol.
            mExcelView = new ClosedXML("Key Statistics");
            mCol = 1;
            mRow = 1;
            mStartDate = pStartDate;
            // Moves the end to 23:59:59 of the chosen end day; for example an end of 31 March
            // becomes 31 March 23:59:59, so reservations arriving late on that day still count.
            mEndDate = pEndDate.AddDays(1).AddSeconds(-1);
            // Starts empty and is filled at most once by the first section that runs; later
            // sections reuse the same filter text.
            string selectedParametersString = string.Empty;
            // Computed before any row is written because every row's Revenue % divides by this
            // value; it uses the same product and complimentary filter the rows use.
            mPreTotalRevenue = preCalcualteTotalRevenueAmount(getSelectedParametersString("SdReservations", pIncludeCompTypes, pShowGhostRooms, pProductTypes), pShowAmountVatIncl);
            if (pNationality)
            {
                if (string.IsNullOrEmpty(selectedParametersString))
                {
                    selectedParametersString = getSelectedParametersString("SdReservations", pIncludeCompTypes, pShowGhostRooms, pProductTypes);
                }
                mCol = 1;
                // Each section follows the same three steps: the header writes the column titles
                // and moves to the next row, the print method writes one row per group that has
                // room nights, and printKeyStatTotals writes the bold totals row and clears the
                // running totals.
                printStatsDetailedHeader("Nationality");
                printNationality(selectedParametersString, pIncludeCompTypes, pShowGhostRooms, pProductTypes, pShowAmountVatIncl);
                printKeyStatTotals();
                mRow++;
                mCol = 1;
            }
            if (pBusSource)
            {
                if (string.IsNullOrEmpty(selectedParametersString))
                {
                    selectedParametersString = getSelectedParametersString("SdReservations", pIncludeCompTypes, pShowGhostRooms, pProductTypes);
                }
                mCol = 1;
                printStatsDetailedHeader("Business Source");
                printReferal(selectedParametersString, pIncludeCompTypes, pShowGhostRooms, pProductTypes, pShowAmountVatIncl);
                printKeyStatTotals();
                mRow++;
                mCol = 1;
            }
            if (pResType)
            {
                if (string.IsNullOrEmpty(selectedParametersString))
                {
                    selectedParametersString = getSelectedParametersString("SdReservations", pIncludeCompTypes, pShowGhostRooms, pProductTypes);
                }
                printStatsDetailedHeader("Reservation Types");
                printReservationType(selectedParametersString, pIncludeCompTypes, pShowGhostRooms, pProductTypes, pShowAmountVatIncl);
                printKeyStatTotals();
                mRow++;
                mCol = 1;
            }
            if (pResPax)
            {
                if (string.IsNullOrEmpty(selectedParametersString))
                {
                    selectedParametersString = getSelectedParametersString("SdReservations", pIncludeCompTypes, pShowGhostRooms, pProductTypes);
                }
                printStatsDetailedHeader("Reservation Adult Pax");
                printReservationPax(selectedParametersString, pIncludeCompTypes, pShowGhostRooms, pProductTypes, pShowAmountVatIncl);
                printKeyStatTotals();
                mRow++;
                mCol = 1;
            }
            if (pBookedBy)
            {
                if (string.IsNullOrEmpty(selectedParametersString))
                {
                    selectedParametersString = getSelectedParametersString("SdReservations", pIncludeCompTypes, pShowGhostRooms, pProductTypes);
                }
                printStatsDetailedHeader("Booked By");
                printBookedBy(selectedParametersString, pIncludeCompTypes, pShowGhostRooms, pProductTypes, pShowAmountVatIncl);
                printKeyStatTotals();
                mRow++;
                mCol = 1;
            }
            if (pPayResp)
            {
                if (string.IsNullOrEmpty(selectedParametersString))
                {
                    selectedParametersString = getSelectedParametersString("SdReservations", pIncludeCompTypes, pShowGhostRooms, pProductTypes);
                }
                printStatsDetailedHeader("Payment Responsibility");
                printPayResponsibility(selectedParametersString, pIncludeCompTypes, pShowGhostRooms, pProductTypes, pShowAmountVatIncl);
                printKeyStatTotals();
                mRow++;
                mCol = 1;
            }
            if (pResText1)
            {
                if (string.IsNullOrEmpty(selectedParametersString))
                {
                    selectedParametersString = getSelectedParametersString("SdReservations", pIncludeCompTypes, pShowGhostRooms, pProductTypes);
                }
                // The section title is the venue's own label for its first reservation text field;
                // the rows come from the market categories.
                printStatsDetailedHeader(SdlCache.ActiveVenue.ReservationText1);
                printUserCats(selectedParametersString, pIncludeCompTypes, pShowGhostRooms, pProductTypes, pShowAmountVatIncl);
                printKeyStatTotals();
                mRow++;
                mCol = 1;
            }
            // The report title, the description lines and the chosen dates go to the converter;
            // the dates are passed as given, not the widened mEndDate.
            return Converter.ConvertFromExcel(mExcelView, reportName, reportDescriptionLines, pStartDate, pEndDate);
        }

        /// <summary>
        /// Returns the sum of accommodation transaction amounts dated in the window, limited to
        /// active, shown-up, not-cancelled reservations of the active venue that match pWhereStr.
        /// When pShowAmountVatIncl is false, the tax from returnAmountExclVat is taken off the sum.
        /// The result is the denominator for every row's Revenue %.
        /// </summary>
        private decimal preCalcualteTotalRevenueAmount(string pWhereStr,bool pShowAmountVatIncl)
        {
            decimal totalRevenueAmount = 0;
            try
            {
                // These reservation conditions are added to the ones getAccomAmountSumSQLStr
                // already applies; pWhereStr starts with " AND", so it can be appended directly.
                string accomAmountWhereStr = " AND SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND SdReservations.NoShow=" + DatabaseHandler.SQLBoolean(false) +
                    " AND SdReservations.ReservationStatusID <> " + ((int)ResStatus.Cancelled).ToString() + " AND SdReservations.VenueID=" + SdlCache.ActiveVenue.VenueID.ToString() +
                    (string.IsNullOrEmpty(pWhereStr) ? "" : pWhereStr);
                string sqlStr = getAccomAmountSumSQLStr(mStartDate, mEndDate, accomAmountWhereStr, false);
                List<DBParam> paramList = new List<DBParam>();
                DBParam param = new DBParam();
                param.Name = "@StartDate";
                param.DBType = DbType.DateTime;
                // Only the date parts are sent, so @EndDate is midnight at the start of the end
                // day, and the query's DateEffective <= @EndDate test compares against that
                // midnight value.
                param.Value = mStartDate.Date;
                paramList.Add(param);
                param = new DBParam();
                param.Name = "@EndDate";
                param.DBType = DbType.DateTime;
                param.Value = mEndDate.Date;
                paramList.Add(param);
                DataSet ds = HelperClass.GetDataSet2(sqlStr, paramList);
                DataTable summaryTable = HelperClass.GetDataSetTable(ds);
                foreach (DataRow row in summaryTable.Rows)
                {
                    // A SUM over no rows gives NULL, so a NULL cell counts as zero instead of
                    // failing the conversion.
                    totalRevenueAmount += row[0] == DBNull.Value ? decimal.Zero : Utils.SQLObjectGetDecimal(row[0]);
                }
            }
            catch (Exception e)
            {
                // Any failure is rethrown as a plain Exception that keeps the message and has the
                // original as its inner exception.
                throw new Exception(e.Message, e);
            }

            if (!pShowAmountVatIncl)
            {
                returnAmountExclVat(ref totalRevenueAmount);
            }
            return totalRevenueAmount;
        }

        /// <summary>
        /// Builds the SQL filter text that limits reservations to the selected accommodation
        /// products and, unless pIncludeCompTypes is set, leaves out complimentary reservations.
        /// For example, with alias SdReservations, products 5 and 7 and comps excluded, the result
        /// is " AND (SdReservations.ProductID = 5 OR SdReservations.ProductID = 7) AND
        /// SdReservations.ReservationTypeID &lt;&gt;" followed by the complimentary type number.
        /// The text always begins with " AND", so callers append it to an existing condition.
        /// </summary>
        private string getSelectedParametersString(string pTableAlias, bool pIncludeCompTypes, bool pShowGhostRooms, List<SdlUtils.Structs.TypeStruct> pProductTypes)
        {
            string extraWhereStr = "";
            // An alias made only of spaces gets no dot, so the column names are written without a
            // prefix.
            if (!string.IsNullOrEmpty(pTableAlias.Trim()))
            {
                pTableAlias = pTableAlias + ".";
            }
            // With no product types selected the loop is skipped, and the method falls through to
            // the ProductID IS NULL branch below.
            if (pProductTypes.Count > 0)
            {
                foreach (SdhProduct P in SdlCache.Products)
                {
                    SdhProductType tempPT = getProductType(P.ProductTypeID);
                    // A product counts only if its type is among the selected types, it is active
                    // and accommodation, its type is 24-hour, and the type is not a conference
                    // room or conference; ghost-room types are added only when pShowGhostRooms is
                    // set.
                    if (tempPT != null && P.IsActive && SdlCache.IsTypeAccommodation(P.ProductTypeID) && tempPT.Is24Hours && !tempPT.IsConferenceRoom && !tempPT.IsConference)
                    {
                        if (pShowGhostRooms)
                        {
                            extraWhereStr += pTableAlias + "ProductID = " + P.ProductID.ToString() + " OR ";
                        }
                        else
                        {
                            if (!tempPT.IsGhostRoom)
                            {
                                extraWhereStr += pTableAlias + "ProductID = " + P.ProductID.ToString() + " OR ";
                            }
                        }
                    }
                }
            }
            if (!string.IsNullOrEmpty(extraWhereStr.Trim()))
            {
                // Cuts the four characters of the final " OR " before the terms are wrapped in
                // parentheses, so the OR chain binds as one condition with the AND.
                extraWhereStr = extraWhereStr.Substring(0, extraWhereStr.Length - 4);
                extraWhereStr = " AND (" + extraWhereStr + ")";
            }
            else
            {
                // When no product qualifies, the filter asks for reservations with no product,
                // which makes the section rows come out empty instead of listing every
                // reservation.
                extraWhereStr = " AND " + pTableAlias + "ProductID IS NULL";//return no values
            }
            // The complimentary exclusion is added only when the alias is not SdTransactions; the
            // callers in this class pass SdReservations or R.
            if (!pIncludeCompTypes && !pTableAlias.Contains("SdTransactions"))
            {
                extraWhereStr = extraWhereStr + " AND " + pTableAlias + "ReservationTypeID <>" + ((int)SdlUtils.Enums.ReservationTypes.Complimentary).ToString();
            }
                return extraWhereStr;
        }

        /// <summary>
        /// Writes the bold header row of a section at mRow and sets each column's width, alignment
        /// and number format, then moves the cursor to column 1 of the next row. The layout is: 1
        /// group name, 2 account number, 3 room nights, 4 room nights %, 5 bed nights, 6 adults, 7
        /// to 9 the venue's three child labels, 10 return guests, 11 amount, 12 revenue %.
        /// printSource and printKeyStatTotals write their cells to the same columns.
        /// </summary>
        private void printStatsDetailedHeader(string pSourceHeader)
        {
            // Only columns 1 to 8 get the smaller font; columns 9 to 12 keep the sheet default.
            for (int c = 1; c <= 8; c++)
            {
                mExcelView.setColFontSize(c, 8);
            }
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);

            mExcelView.setColWidth(mCol, 25);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellFormatText(mRow, mCol);
            mExcelView.setCellValue(mRow, mCol, pSourceHeader);
            mCol++;

            // The account number title is written only when the header text equals one of these
            // two literals, so renaming either section title in KeyStatsReport would drop it;
            // column 2 is skipped either way to keep the layout.
            if (pSourceHeader == "Booked By" || pSourceHeader == "Payment Responsibility")
            {
                mExcelView.setColWidth(mCol, 12);
                mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "Account Number");
                mCol++;
            }
            else
            {
                mCol++;
            }

            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Room Nights");
            mCol++;
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            // The percentage format expects fractions, so printSource writes 0.2 to show 20.0%.
            mExcelView.setColFormat(mCol, "0.0%");
            mExcelView.setCellValue(mRow, mCol, "Room Nights %");
            mCol++;

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Bed Nights");
            mCol++;
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol, "Adults");
            mCol++;

            mExcelView.setColWidth(mCol, 10);
            // Columns 7 to 10 are formatted as text, and the child labels are written into
            // text-formatted cells, so they show exactly as the venue defines them.
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Center);
            mExcelView.setCellFormatText(mRow, mCol);
            mExcelView.setCellValue(mRow, mCol, SdlCache.ActiveVenue.Child1Text);
            mCol++;
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormatText(mCol);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Center);
            mExcelView.setCellFormatText(mRow, mCol);
            mExcelView.setCellValue(mRow, mCol, SdlCache.ActiveVenue.Child2Text);
            mCol++;
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Center);
            mExcelView.setCellFormatText(mRow, mCol);
            mExcelView.setCellValue(mRow, mCol, SdlCache.ActiveVenue.Child3Text);
            mCol++;
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol, "Return Guests");
            mCol++;
            
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            // The currency format comes from the sheet object, so the amount column follows
            // whatever format mExcelView supplies.
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol, "Amount");
            mCol++;
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, "0.0%");
            mExcelView.setCellValue(mRow, mCol, "Revenue %");
            mCol++;
            
            mRow++;
            mCol = 1;
        }

        /// <summary>
        /// Writes one row per country found among the main contacts of reservations in the window.
        /// For each country it collects the matching reservation IDs and passes them to printSource
        /// as an IN list, so the country test on the shared contacts table is done once here
        /// instead of inside every statistics query. Countries with no matching reservations get no
        /// row.
        /// </summary>
        private void printNationality(string pSelectedParametersString, bool pIncludeCompTypes, bool pShowGhostRooms, List<SdlUtils.Structs.TypeStruct> pProductTypes,bool pShowAmountVatIncl)
        {
            string tempWhere = "";

            List<int> IDs = null;
            string tempIDString = "";
            CountryStruct[] countries = selectDistinctCountries(mStartDate, mEndDate);
            for (int countryCntr = 0; countryCntr < countries.Length; countryCntr++)
            {
                IDs = null;
                tempIDString = "";
                // Joins the country test to the product and complimentary filter; the filter is
                // rebuilt here only if the caller passed none.
                tempWhere = " AND " + SdlCache.GetSharedTableName("SdContacts") + ".CountryID = " + countries[countryCntr].CountryID.ToString()
                    +(string.IsNullOrEmpty(pSelectedParametersString) ? getSelectedParametersString("SdReservations", pIncludeCompTypes,pShowGhostRooms, pProductTypes) : pSelectedParametersString);

                IDs = getFoliosFromRes(mStartDate, mEndDate, true, tempWhere, false);
                if (IDs != null)
                {
                    foreach (int i in IDs)
                    {
                        // Builds the comma list, for example IDs 12 and 15 give "12,15," before
                        // the last comma is removed below.
                        tempIDString += i.ToString() + ",";
                    }
                }
                // An empty list would make invalid SQL ("in ( )"), so the country is skipped
                // instead.
                if (!string.IsNullOrEmpty(tempIDString.Trim()))
                {
                    tempIDString = tempIDString.Remove(tempIDString.Length - 1, 1);
                    printSource(false, pIncludeCompTypes, pShowGhostRooms, pProductTypes,pShowAmountVatIncl, "", "", countries[countryCntr].CountryName,
                                        " AND SdReservations.ReservationID in ( " + tempIDString + " )", pSelectedParametersString);
                }
            }
        }

        /// <summary>
        /// Returns the distinct country ID and name pairs of the main contacts of active,
        /// non-cancelled reservations of the active venue that overlap the window. No product
        /// filter is applied here; countries with no matching product reservations are dropped
        /// later in printNationality.
        /// </summary>
        private CountryStruct[] selectDistinctCountries(DateTime pStartDate, DateTime pEndDate)
        {
            List<CountryStruct> countryList = new List<CountryStruct>();
            string tableName = SdlCache.GetSharedTableName("SdContacts");
            string tempSQL;
            // The contacts table name is resolved through SdlCache.GetSharedTableName, so the same
            // query works wherever that table is kept; the overlap test keeps stays that depart
            // after the start day and arrive no later than the end.
            tempSQL = " FROM " + tableName +"  WITH (NOLOCK) INNER JOIN " +
                       "SdReservations WITH (NOLOCK) ON  " + tableName + ".ContactID = SdReservations.ContactID INNER JOIN SlCountries WITH (NOLOCK) ON " + tableName + ".CountryID = SlCountries.CountryID WHERE  " +
                       " DateDepart > @DateArrival AND DateArrival<= @DateDepart  AND SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) +
                       " AND SdReservations.ReservationStatusID <> " + ((int)ResStatus.Cancelled).ToString() + " AND SdReservations.VenueID=" + SdlCache.ActiveVenue.VenueID.ToString();
            string sqlStr = "SELECT DISTINCT " + tableName + ".CountryID,SlCountries.Name " + tempSQL ;

            try
            {
                List<DBParam> paramList = new List<DBParam>();
                DBParam param = new DBParam();
                param.Name = "@DateArrival";
                param.DBType = DbType.DateTime;
                param.Value = pStartDate.Date;
                paramList.Add(param);
                param = new DBParam();
                param.Name = "@DateDepart";
                param.DBType = DbType.DateTime;
                // The full end timestamp is sent, so arrivals at any time on the last day are
                // included.
                param.Value = pEndDate;
                paramList.Add(param);
                DataSet ds = HelperClass.GetDataSet2(sqlStr, paramList);
                DataTable tempTable = HelperClass.GetDataSetTable(ds);
                foreach (DataRow row in tempTable.Rows)
                {
                    countryList.Add(new CountryStruct() { CountryID = Utils.SQLObjectGetId(row[0]), CountryName = Utils.SQLObjectGetString(row[1]) });
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.Message, e);
            }
          
            return countryList.ToArray();
        }
        /// <summary>
        /// Pairs a country ID with its display name for printNationality.
        /// </summary>
        struct CountryStruct
        {
            public int CountryID;
            public string CountryName;
        }
        /// <summary>
        /// Returns the IDs of reservations at the active venue that are active as pIsActive says,
        /// not conference rooms, not no-shows, not in temporary storage and not cancelled, and that
        /// match pWhereStr. By default it keeps stays that overlap the window. With pDateEffective
        /// set it instead keeps reservations that have transactions dated in the window. An empty
        /// list means no match.
        /// </summary>
        private List<int> getFoliosFromRes(DateTime pStartDate, DateTime pEndDate, bool pIsActive, string pWhereStr, bool pDateEffective)
        {
            // The end is moved to 23:59:59 of its own day whatever time it had, so the window
            // always covers the full last day.
            DateTime endDate = pEndDate.Date;
            endDate = endDate.AddDays(1);
            pEndDate = endDate.AddSeconds(-1);
            List<int> resIDs = new List<int>();
            string sqlStr = "SELECT SdReservations.ReservationID FROM SdReservations  WITH (NOLOCK) INNER JOIN "+ SdlCache.GetSharedTableName("SdContacts")+" WITH (NOLOCK) ON  " +
                SdlCache.GetSharedTableName("SdContacts") + ".ContactID = SdReservations.ContactID";
            // The transaction join can give one row per transaction; the GROUP BY added below for
            // this mode returns each reservation once.
            if (pDateEffective) sqlStr += " INNER JOIN SdTransactions WITH (NOLOCK) ON SdTransactions.ReservationID=SdReservations.ReservationID ";
            sqlStr += " WHERE ";
            if (pDateEffective)
            {
                sqlStr += " SdTransactions.DateEffective >= @DateArrival  AND SdTransactions.DateEffective<= @DateDepart ";
            }
            else
            {
                sqlStr += " DateDepart > @DateArrival  AND DateArrival<= @DateDepart ";
            }
            // pWhereStr is appended as given, so it must start with " AND" or be empty.
            sqlStr += " AND SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(pIsActive) + " AND IsConfRoom=" + DatabaseHandler.SQLBoolean(false) +
                " AND SdReservations.NoShow=" + DatabaseHandler.SQLBoolean(false) + " AND SdReservations.TempStorage=" + DatabaseHandler.SQLBoolean(false) +" AND SdReservations.VenueID=" +
                SdlCache.ActiveVenue.VenueID.ToString() + " AND SdReservations.ReservationStatusID <> " + ((int)ResStatus.Cancelled).ToString() + " " + pWhereStr;

            if (pDateEffective) sqlStr += " GROUP BY SdReservations.ReservationID";
            try
            {
                List<DBParam> paramList = new List<DBParam>();
                DBParam param = new DBParam();
                param.Name = "@DateArrival";
                param.DBType = DbType.DateTime;
                param.Value = pStartDate.Date;
                paramList.Add(param);
                param = new DBParam();
                param.Name = "@DateDepart";
                param.DBType = DbType.DateTime;
                param.Value = pEndDate;
                paramList.Add(param);
                DataSet ds = HelperClass.GetDataSet2(sqlStr, paramList);
                DataTable summaryTable = HelperClass.GetDataSetTable(ds);
                foreach (DataRow row in summaryTable.Rows)
                {
                    resIDs.Add(Utils.SQLObjectGetId(row[0]));
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.Message, e);
            }
            return resIDs;
        }

        /// <summary>
        /// Writes one statistics row for the reservations matched by either pWhere or, when pWhere
        /// is empty, "SdReservations.pFieldDBName = pFieldID", both joined with the product filter.
        /// It returns false and writes nothing when the group has no room nights in the window.
        /// Otherwise it fills the row from getRNBN, getTotalAvailabaleRNBN and getSourceDetails and
        /// adds the values to the section totals. Every call in this class passes false for
        /// pIsYearlyReport, so the full twelve-column row is written.
        /// </summary>
        private bool printSource(bool pIsYearlyReport, bool pIncludeCompTypes, bool pShowGhostRooms, List<SdlUtils.Structs.TypeStruct> pProductTypes, bool pShowAmountVatIncl, string pFieldID, string pFieldDBName, string pFieldName, string pWhere, string pAmountWhere, string pSelectedParametersString = "")
        {
            bool haveData = false;
            int roomNights = 0, bedNights = 0;
            int adults = 0, child1 = 0, child2 = 0, child3 = 0, returnBN = 0;
            int availableBN, availableRN;
            decimal amount = 0;
            decimal tempTotalTax = 0;
            decimal roomNightsPerc = 0;
            decimal revenuePerc = 0;
            // Called with the current fields, so the window stays the same; it refreshes mPeriod,
            // mDateArray and mDateArrayString.
            getDates(mStartDate, mEndDate);
            string sqlWhereStr = " SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND SdReservations.NoShow=" + DatabaseHandler.SQLBoolean(false) +
                " AND SdReservations.ReservationStatusID <> " + ((int)ResStatus.Cancelled).ToString() + " AND SdReservations.VenueID=" + SdlCache.ActiveVenue.VenueID.ToString();
            if (pWhere.Length <= 0)
            {
                // When no selection string is passed, as in the Guest rows, the product filter is
                // built again here from the flags.
                sqlWhereStr += " AND SdReservations." + pFieldDBName + " = " + pFieldID + (string.IsNullOrEmpty(pSelectedParametersString) ? getSelectedParametersString("SdReservations", pIncludeCompTypes, pShowGhostRooms, pProductTypes) : pSelectedParametersString);
            }
            else
            {
                sqlWhereStr += " " + pWhere + (string.IsNullOrEmpty(pSelectedParametersString) ? getSelectedParametersString("SdReservations", pIncludeCompTypes, pShowGhostRooms, pProductTypes) : pSelectedParametersString);
            }
           
            getRNBN(sqlWhereStr, out bedNights, out roomNights);

            // Availability depends only on the selected products and the window, not on the group,
            // so each row gets the same denominator for its room-night percentage.
            getTotalAvailabaleRNBN(pProductTypes,pIncludeCompTypes,pShowGhostRooms,out availableBN, out availableRN);
         
            if (roomNights > 0)
            {
                haveData = true;
                // Three forms of the same filter: the amount query adds it as an AND, the
                // return-guest query adds it with the stay-overlap test, and the pax sums use it
                // as a full WHERE clause.
                getSourceDetails(" AND " + sqlWhereStr,
                    " AND " + sqlWhereStr + " AND (DateDepart > @DateArrival AND DateArrival<= @DateDepart)",
                    "WHERE " + sqlWhereStr + " AND (DateDepart > @DateArrival AND DateArrival<= @DateDepart)",
                      pIsYearlyReport, out adults, out child1, out child2, out child3, out returnBN, out amount, out tempTotalTax);

                if (!pShowAmountVatIncl)
                {
                    // Net amounts subtract the Tax1 sum of the same transactions, so each row's
                    // tax matches its own transactions.
                    amount = amount - tempTotalTax;
                }
                if (!pIsYearlyReport)
                {
                    mCol = 1;
                    mExcelView.setCellValue(mRow, mCol, pFieldName);
                    mCol++;
                }
                // Only the two account groupings show an account number; for their Guest rows
                // pFieldID is " IS NULL ", which getAccountNumber turns into an empty cell.
                if (pFieldDBName == "Other_AccountID" || pFieldDBName == "Agent_AccountID")
                {
                    mExcelView.setCellFormatText(mRow, mCol);
                    mExcelView.setCellValue(mRow, mCol, getAccountNumber(pFieldID));
                }
                else
                {
                    mExcelView.setCellValue(mRow, mCol, string.Empty);
                }
                mCol++;

                mExcelView.setCellValue(mRow, mCol, roomNights);
                mCol++;
                if (!pIsYearlyReport)
                {
                    // Share of sellable room nights, for example 62 room nights out of 310
                    // available gives 0.2; zero availability gives 0 instead of dividing by zero.
                    roomNightsPerc = availableRN != 0 ? (((decimal)roomNights) / ((decimal)availableRN)) : decimal.Zero;
                    mExcelView.setCellValue(mRow, mCol, roomNightsPerc);
                    mCol++;
                }
                mExcelView.setCellValue(mRow, mCol, bedNights);
                mCol++;

                if (!pIsYearlyReport)
                {
                    mExcelView.setCellValue(mRow, mCol, adults);
                    mCol++;
                    mExcelView.setCellValue(mRow, mCol, child1);
                    mCol++;
                    mExcelView.setCellValue(mRow, mCol, child2);
                    mCol++;
                    mExcelView.setCellValue(mRow, mCol, child3);
                    mCol++;
                    mExcelView.setCellValue(mRow, mCol, returnBN);
                    mCol++;
                }

                mExcelView.setCellValue(mRow, mCol, amount);
                mCol++;
                if (!pIsYearlyReport)
                {
                    // Share of the total computed in preCalcualteTotalRevenueAmount, for example
                    // 1,500 of 6,000 gives 0.25; the section's Revenue % totals add up these
                    // fractions.
                    revenuePerc = mPreTotalRevenue != decimal.Zero ? amount / mPreTotalRevenue : decimal.Zero;
                    mExcelView.setCellValue(mRow, mCol++, revenuePerc);
                    
                }
                if (!pIsYearlyReport)
                {
                    // The row advances only after a row has been written, so groups with no room
                    // nights leave no blank lines.
                    mRow++;
                }

                mTotalBedNights = mTotalBedNights + bedNights;
                mTotalRoomNights = mTotalRoomNights + roomNights;
                if (!pIsYearlyReport)
                {
                    mTotalAdults = mTotalAdults + adults;
                    mTotalChild1 = mTotalChild1 + child1;
                    mTotalChild2 = mTotalChild2 + child2;
                    mTotalChild3 = mTotalChild3 + child3;
                    mTotalRevenuePerc = mTotalRevenuePerc + revenuePerc;
                    mTotalRoomNightsPerc = mTotalRoomNightsPerc + roomNightsPerc;
                    
                }
                mTotalStatsAmount = mTotalStatsAmount + amount;
                mTotalReturnBN = mTotalReturnBN + returnBN;
               
            }
            return haveData;
        }

        /// <summary>
        /// Stores the window and sets mPeriod to the inclusive day count; for 1 to 3 March (end at
        /// 23:59:59) the difference between 3 March and 29 February is 3 days. It then fills
        /// mDateArray with each day from the start and mDateArrayString with the days in culture
        /// short-date form, quoted and comma separated. A zero period holds only the start date,
        /// and a negative period leaves the array as it was.
        /// </summary>
        private void getDates(DateTime pStartDate, DateTime pEndDate)
        {
            mDateArrayString = "";
            mStartDate = pStartDate;
            mEndDate = pEndDate;
            mPeriod = (mEndDate.Date - mStartDate.AddDays(-1).Date).Days;
            if (mPeriod >= 0)
            {
                if (mPeriod == 0)
                {
                    mDateArray = new DateTime[1];
                    mDateArray[0] = mStartDate.Date;
                    mDateArrayString = mStartDate.ToString("dd/MM/yyyy");
                }
                else
                {
                    mDateArray = new DateTime[mPeriod];
                    for (int date = 0; date < mPeriod; date++)
                    {
                        mDateArray[date] = mStartDate.AddDays(date).Date;
                        mDateArrayString = mDateArrayString + "'" + mDateArray[date].ToShortDateString() + "',";
                    }
                }
            }
            // Removes the trailing comma left by the loop.
            if (mDateArrayString.Length > 1)
            {
                mDateArrayString = mDateArrayString.Remove(mDateArrayString.Length - 1, 1);
            }
        }

        /// <summary>
        /// Counts, for each day in the window, the reservations staying that night (arrived on or
        /// before the day and departing after it) and the people on them, and adds them up across
        /// all days. For example a stay of 2 adults and 1 child from 1 to 4 June, with a window
        /// from 2 to 10 June, adds 2 room nights (2 and 3 June) and 6 bed nights. Conference
        /// reservations are left out, and pWhereStr must be a complete condition with no leading
        /// AND.
        /// </summary>
        private void getRNBN(string pWhereStr, out int bedNights, out int roomNights)
        {
            roomNights = bedNights = 0;
            try
            {
                List<DBParam> paramList = new List<DBParam>();
                DBParam param = new DBParam();
                param.Name = "@StartDate";
                param.DBType = DbType.DateTime;
                param.Value = mStartDate.Date;
                paramList.Add(param);
                param = new DBParam();
                param.Name = "@EndDate";
                param.DBType = DbType.DateTime;
                param.Value = mEndDate.Date;
                paramList.Add(param);
                // The day list comes from a recursive CTE, which SQL Server limits to 100
                // recursion steps by default, so the loop builds the range in blocks of at most
                // 101 days; each block returns its own result set with one row per day.
                string sqlStr = "DECLARE @Date AS DATETIME; SET @Date = @StartDate; DECLARE @ToDate AS DATETIME;IF(@EndDate > DATEADD(DAY, 100, @StartDate)) set @ToDate = DATEADD(DAY, 100, @StartDate); ELSE set @ToDate = @EndDate;WHILE(@Date <= @EndDate) BEGIN; WITH mycte AS (\tSELECT CAST(@Date AS DATETIME) DateValue UNION ALL SELECT DATEADD(DAY,1,DateValue) FROM mycte WHERE DATEADD(DAY,1,DateValue) <= @ToDate) SELECT " +
                "(SELECT SUM( Adults + Child1 + Child2 + Child3 ) FROM SdReservations WITH (NOLOCK) WHERE " + pWhereStr +
                " AND SdReservations.IsConference=" + DatabaseHandler.SQLBoolean(false) + " AND DateDepart> DateValue AND DateArrival<= DateValue),(SELECT COUNT(*)  From SdReservations WITH (NOLOCK) WHERE  DateDepart> DateValue AND DateArrival<= DateValue AND  " +
                "IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND NoShow=" + DatabaseHandler.SQLBoolean(false) + " AND VenueID=" + SdlCache.ActiveVenue.VenueID.ToString() +
                " AND " + pWhereStr + " AND SdReservations.IsConference=" + DatabaseHandler.SQLBoolean(false) + " AND SdReservations.ReservationStatusID <> " + ((int)ResStatus.Cancelled).ToString() + ") FROM mycte; " +
                "SET @Date = (@ToDate + 1); IF(@EndDate > DATEADD(DAY, 100, @Date)) set @ToDate = DATEADD(DAY, 100, @Date); ELSE set @ToDate = @EndDate; END;";
                DataSet ds = HelperClass.GetDataSet2(sqlStr, paramList);
                if (ds != null && ds.Tables != null && ds.Tables.Count > 0)
                {
                    // Because each day block is a separate result set, the rows of every table in
                    // the DataSet must be summed, not just the first.
                    foreach (DataTable tempDataTable in ds.Tables)
                    {
                        foreach (DataRow row in tempDataTable.Rows)
                        {
                            bedNights = bedNights + (row[0] == DBNull.Value ? 0 : Convert.ToInt32(row[0]));
                            roomNights = roomNights + (row[1] == DBNull.Value ? 0 : Convert.ToInt32(row[1]));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.Message, e);
            }
        }

        /// <summary>
        /// Works out sellable room nights and bed nights for the window. It counts the active,
        /// 24-hour, non-conference accommodation products of the active venue whose type is
        /// selected, adding each type's MaxPax for bed capacity, and multiplies both by the
        /// inclusive day count. It then subtracts the nights held by reservations with block
        /// status. For example 10 rooms of 2 pax over 31 days gives 310 room nights and 620 bed
        /// nights before the blocked nights are taken off.
        /// </summary>
        private void getTotalAvailabaleRNBN(List<SdlUtils.Structs.TypeStruct> pProductTypes, bool pIncludeCompTypes, bool pShowGhostRooms, out int totAvailableBN, out int totAvailableRN)
        {
            totAvailableBN = totAvailableRN = 0;
            try
            {
                foreach (SdhProduct P in SdlCache.Products)
                {
                    if (P.IsActive && (P.VenueID == SdlCache.ActiveVenue.VenueID) && (SdlCache.IsAccommodation(P.ProductID)) &&
                                    (pProductTypes.Count(PT => PT.TypeID == P.ProductTypeID) > 0) && (SdlCache.IsType24Hours(P.ProductTypeID)) &&
                                    !SdlCache.IsConference(P.ProductTypeID))
                    {
                        totAvailableRN++;

                        // Bed capacity uses the first matching type that is not a conference room;
                        // a product whose type is a conference room still adds a room but no beds.
                        foreach (SdhProductType PT in SdlCache.ProductTypes)
                        {
                            if (P.ProductTypeID == PT.ProductTypeID && !PT.IsConferenceRoom)
                            {
                                totAvailableBN = totAvailableBN + PT.MaxPax;
                                break;
                            }
                        }
                    }
                }
                totAvailableRN = totAvailableRN * ((mEndDate.Date - mStartDate.Date).Days + 1);
                totAvailableBN = totAvailableBN * ((mEndDate.Date - mStartDate.Date).Days + 1);
                // For each blocked reservation, the CASE chain clips its nights to the window: a
                // stay fully inside counts departure minus arrival; a stay covering the whole
                // window counts the window days; a stay starting inside counts arrival to end plus
                // one; and one starting before the window counts start to departure. For example a
                // block from 28 March to 3 April against a 1 to 30 April window counts 2 nights,
                // and bed nights multiply each count by the reservation's pax.
                string sqlStr = "SELECT ISNULL(SUM(singleRN),0) AS totalRNBlocked,ISNULL(SUM(singleBN),0) AS totalBNBlocked FROM SdReservations AS R (NOLOCK) INNER JOIN " +
                    "(SELECT rnR.ReservationID,CASE WHEN ((@StartDate <= rnR.DateArrival) AND (@EndDate >= rnR.DateDepart)) THEN SUM(DATEDIFF(DAY, rnR.DateArrival, rnR.DateDepart)) " +
                    "ELSE CASE WHEN ((@StartDate > rnR.DateArrival) AND (@EndDate < rnR.DateDepart)) THEN SUM(DATEDIFF(DAY, @StartDate, @EndDate) + 1) " +
                    "ELSE CASE WHEN (@StartDate <= rnR.DateArrival) THEN SUM(DATEDIFF(DAY, rnR.DateArrival, @EndDate) + 1) " +
                    "ELSE CASE WHEN (@EndDate >= rnR.DateArrival) THEN SUM(DATEDIFF(DAY, @StartDate, rnR.DateDepart)) " +
                    "ELSE SUM(DATEDIFF(DAY, rnR.DateArrival, rnR.DateDepart)) " +
                    "END END END END " +
                    "AS singleRN,CASE WHEN ((@StartDate <= rnR.DateArrival) AND (@EndDate >= rnR.DateDepart)) THEN " +
                    "SUM((rnR.Adults + rnR.Child1 + rnR.Child2 + rnR.Child3) * DATEDIFF(DAY, rnR.DateArrival, rnR.DateDepart)) " +
                    "ELSE CASE WHEN ((@StartDate > rnR.DateArrival) AND (@EndDate < rnR.DateDepart)) THEN " +
                    "SUM((rnR.Adults + rnR.Child1 + rnR.Child2 + rnR.Child3) * (DATEDIFF(DAY, @StartDate, @EndDate) + 1)) " +
                    "ELSE CASE WHEN (@StartDate <= rnR.DateArrival) THEN SUM((rnR.Adults + rnR.Child1 + rnR.Child2 + rnR.Child3) * (DATEDIFF(DAY, rnR.DateArrival, @EndDate) + 1)) " +
                    "ELSE CASE WHEN (@EndDate >= rnR.DateArrival) THEN SUM((rnR.Adults + rnR.Child1 + rnR.Child2 + rnR.Child3) * DATEDIFF(DAY, @StartDate, rnR.DateDepart)) " +
                    "ELSE SUM((rnR.Adults + rnR.Child1 + rnR.Child2 + rnR.Child3) * DATEDIFF(DAY, rnR.DateArrival, rnR.DateDepart)) " +
                    "END END END END AS singleBN FROM SdReservations AS rnR (NOLOCK)" +
                    " INNER JOIN (SELECT P.ProductID, (SELECT PT.MaxPax FROM SdlProductTypes AS PT (NOLOCK) WHERE PT.ProductTypeID=P.ProductTypeID) AS maxPax FROM SdlProducts P (NOLOCK)) P ON rnR.ProductID = P.ProductID" +
                    " GROUP BY rnR.DateArrival, rnR.DateDepart, rnR.ReservationID) rnR ON rnR.ReservationID=R.ReservationID " +
                    "WHERE R.DateArrival <= @EndDate AND R.DateDepart >=@StartDate AND R.ReservationStatusID = " + ((int)ReservationStatusTypes.Block).ToString() + " AND R.IsConfRoom = " + DatabaseHandler.SQLBoolean(false) +
                    " AND R.IsConference = " + DatabaseHandler.SQLBoolean(false) + " AND R.IsActive = " + DatabaseHandler.SQLBoolean(true) + getSelectedParametersString("R", pIncludeCompTypes, pShowGhostRooms, pProductTypes);
                List<DBParam> paramList = new List<DBParam>();
                DBParam param = new DBParam();
                param.Name = "@StartDate";
                param.DBType = DbType.DateTime;
                param.Value = mStartDate.Date;
                paramList.Add(param);
                param = new DBParam();
                param.Name = "@EndDate";
                param.DBType = DbType.DateTime;
                // The full end timestamp is sent here, but DATEDIFF by day counts day boundaries
                // only, so the time of day does not change the night counts.
                param.Value = mEndDate;
                paramList.Add(param);
                DataTable ds = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(sqlStr, paramList));
                int roomNightBlocked = 0;
                int bedNightBlocked = 0;
                // The aggregate query returns a single row; ISNULL makes it 0 and 0 when no block
                // matches.
                foreach (DataRow row in ds.Rows)
                {
                    roomNightBlocked = Convert.ToInt32(row[0]);
                    bedNightBlocked = Convert.ToInt32(row[1]);
                }
                totAvailableRN = totAvailableRN - roomNightBlocked;
                totAvailableBN = totAvailableBN - bedNightBlocked;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message, e);
            }
        }

        /// <summary>
        /// Runs one single-row query that returns the group's accommodation amount, its Tax1 total
        /// and its return-guest bed nights, and, when not yearly, the adult and child sums. The pax
        /// sums count each overlapping reservation once, not per night. Results come back through
        /// the out parameters, each starting at zero so an empty or NULL result leaves zero.
        /// </summary>
        private void getSourceDetails(string paccomAmountSumWhereStr, string pReturnBNWhere, string pPaxAllWhere, bool pIsYearlyReport,
            out int pAdults, out int pChild1, out int pChild2, out int pChild3, out int pReturnBN, out decimal pAmount, out decimal pTotalTax)
        {
            pAdults = pChild1 = pChild2 = pChild3 = pReturnBN = 0;
            pAmount = pTotalTax = decimal.Zero;
            string accomAmountSumSQLStr = getAccomAmountSumSQLStr(mStartDate, mEndDate, paccomAmountSumWhereStr, false);
            // The tax query is the amount query with its SUM text swapped, so the "SUM(Amount)"
            // text in getAccomAmountSumSQLStr must stay exactly as written or this replacement
            // does nothing and the tax equals the amount.
            string totalTaxSQLStr = accomAmountSumSQLStr.Replace("SUM(Amount)", "SUM(SdTransactions.Tax1)");
            string returnBNSQLStr = getReturnBNSQLStr(pReturnBNWhere);
             
            try
            {
                // The return-guest and pax filters use @DateArrival and @DateDepart while the
                // amount queries use @StartDate and @EndDate, so all four names are bound to the
                // same dates.
                List<DBParam> paramList = new List<DBParam>();
                DBParam param = new DBParam();
                param.Name = "@DateArrival";
                param.DBType = DbType.DateTime;
                param.Value = mStartDate.Date;
                paramList.Add(param);
                param = new DBParam();
                param.Name = "@DateDepart";
                param.DBType = DbType.DateTime;
                param.Value = mEndDate.Date;
                paramList.Add(param);
                param = new DBParam();
                param.Name = "@StartDate";
                param.DBType = DbType.DateTime;
                param.Value = mStartDate.Date;
                paramList.Add(param);
                param = new DBParam();
                param.Name = "@EndDate";
                param.DBType = DbType.DateTime;
                param.Value = mEndDate.Date;
                paramList.Add(param);
                // Each part is a scalar subquery, so the SELECT without a FROM yields exactly one
                // row with a column per figure.
                string sqlStr = "Select (" + accomAmountSumSQLStr + "),(" + totalTaxSQLStr + "),(" + returnBNSQLStr + ")";
                if (!pIsYearlyReport)
                {
                    sqlStr = sqlStr + ",(SELECT SUM(Adults) FROM SdReservations WITH (NOLOCK) " + pPaxAllWhere + "),(SELECT SUM(Child1) FROM SdReservations WITH (NOLOCK) " +
                              pPaxAllWhere + "),(SELECT SUM(Child2) FROM SdReservations WITH (NOLOCK) " + pPaxAllWhere + "),(SELECT SUM(Child3) FROM SdReservations WITH (NOLOCK) " + pPaxAllWhere + ")";
                }
                DataSet ds = HelperClass.GetDataSet2(sqlStr, paramList);
                DataTable summaryTable = HelperClass.GetDataSetTable(ds);
                foreach (DataRow row in summaryTable.Rows)
                {
                    pAmount = pAmount + (row[0] == DBNull.Value ? decimal.Zero : Utils.SQLObjectGetDecimal(row[0]));
                    pTotalTax = pTotalTax + (row[1] == DBNull.Value ? decimal.Zero : Utils.SQLObjectGetDecimal(row[1]));
                    pReturnBN = pReturnBN + (row[2] == DBNull.Value ? 0 : Convert.ToInt32(row[2]));

                    if (!pIsYearlyReport)
                    {
                        pAdults = pAdults + (row[3] == DBNull.Value ? 0 : Convert.ToInt32(row[3]));
                        pChild1 = pChild1 + (row[4] == DBNull.Value ? 0 : Convert.ToInt32(row[4]));
                        pChild2 = pChild2 + (row[5] == DBNull.Value ? 0 : Convert.ToInt32(row[5]));
                        pChild3 = pChild3 + (row[6] == DBNull.Value ? 0 : Convert.ToInt32(row[6]));
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.Message, e);
            }
        }

        public static string getAccomAmountSumSQLStr(DateTime pStartDate, DateTime pEndDate, string pWhereStr, bool pEffectiveDate)
        {
            string sqlStr = "SELECT SUM(Amount) FROM SdTransactions  WITH (NOLOCK) INNER JOIN " +
                "SdReservations WITH (NOLOCK) ON SdTransactions.TransferedFrom_ReservationID =SdReservations.ReservationID  INNER JOIN SdlProducts WITH (NOLOCK) ON " +
                "SdTransactions.ProductID=SdlProducts.ProductID INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID " +
                "WHERE SdlProductTypes.ProductTypeType <> " + ((int)Kitchen_Types.PreparationArea).ToString() + " AND SdTransactions.TransferedFrom_ReservationID IS NOT NULL AND SdTransactions.ProductID IS NOT NULL" +
                " AND SdTransactions.ProductID>1 AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.VenueID=" + SdlCache.ActiveVenue.VenueID.ToString() +
                  " AND SdReservations.ReservationStatusID <> " + ((int)ResStatus.Cancelled).ToString() + " " + pWhereStr;
            sqlStr += " AND SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate";

            return sqlStr;
        }
       
        private string getReturnBNSQLStr(string pWhere)
        {
            string temp = " WHERE R.IsActive=" + DatabaseHandler.SQLBoolean(true) +
                   " AND R.ReservationStatusID <> " + ((int)ResStatus.Cancelled).ToString() + " AND R.VenueID=" + SdlCache.ActiveVenue.VenueID.ToString() +
                   " AND R.DateDepart > @DateArrival AND R.DateArrival <= @DateDepart " + pWhere.Replace("SdReservations.", "R.");

            string ReturnBNSQL = "SELECT ISNULL(SUM((R.Adults + R.Child1 + R.Child2 + R.Child3) * DATEDIFF(day, CASE WHEN R.DateArrival > @DateArrival THEN R.DateArrival ELSE @DateArrival END, " +
            "CASE WHEN R.DateDepart < DATEADD(day, 1, @DateDepart) THEN R.DateDepart ELSE DATEADD(day, 1, @DateDepart) END)), 0) FROM SdReservations R WITH (NOLOCK)" + temp +
            " AND EXISTS (SELECT 1 FROM SxReservationContacts RC WITH (NOLOCK) INNER JOIN SdReservations R2 ON R2.ReservationID = RC.ReservationID WHERE RC.ContactID = R.ContactID AND R2.ReservationID <> R.ReservationID" +
            " AND R2.DateArrival < R.DateArrival AND R2.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND R2.ReservationStatusID <> " + ((int)ResStatus.Cancelled).ToString() + " AND R2.VenueID=" + SdlCache.ActiveVenue.VenueID.ToString() + ")";
            return ReturnBNSQL;
        }

        /// <summary>
        /// Returns one query for all four pax sums; pWhereStr must include its own WHERE keyword.
        /// </summary>
        private string getPaxAllSQLStr(string pWhereStr)
        {
            return "SELECT SUM(Adults),SUM(Child1),SUM(Child2),SUM(Child3) FROM SdReservations WITH (NOLOCK) " + pWhereStr;
        }

        /// <summary>
        /// Takes off the tax of the first tax entry for ID 2, and only if that entry is active;
        /// with no entries, or a first entry that is not active, the amount is left as it was. The
        /// amount is changed in place through the ref parameter.
        /// </summary>
        private void returnAmountExclVat(ref decimal pAmountInclVat)
        {
            List<SdlUtils.Structs.TaxInfo> expenseTaxInfo = SdlCache.GetExpenseTaxInfos(2);
            decimal taxAmount = 0;
            if (expenseTaxInfo != null)
            {
                for (int c = 0; c < expenseTaxInfo.Count; c++)
                {
                    // The c == 0 test means only index 0 is ever looked at; later entries are
                    // never used even when active.
                    if (expenseTaxInfo[c].mIsActive && c == 0)
                    {
                        taxAmount = SdlCache.CalculateTax(pAmountInclVat, expenseTaxInfo[c].mTaxID);
                        break;
                    }
                }
            }
            pAmountInclVat = pAmountInclVat - taxAmount;
        }

        /// <summary>
        /// Looks up the account number for an account ID given as text. It returns an empty string
        /// for null or empty text, for " IS NULL " as used by the Guest rows, and for anything that
        /// is not an integer, so only a parsed number ever reaches the SQL text. If the query
        /// returns several rows, the last one wins.
        /// </summary>
        public static string getAccountNumber(string pAccountID)
        {
            string accountNumber = string.Empty;
            if (string.IsNullOrEmpty(pAccountID)|| pAccountID.Trim()=="IS NULL")
            {
                return accountNumber;
            }
            int accountID;
            if (!int.TryParse(pAccountID.Trim(), out accountID))
            {
                return accountNumber;
            }
            string sqlStr = "SELECT " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountNumber FROM " + SdlCache.GetSharedTableName("SdAccounts") + 
                " (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID=" + accountID.ToString();
            try
            {
                DataTable table = HelperClass.GetDataSetTable(HelperClass.GetDataSet1(sqlStr, ""));
                if (table != null && table.Rows != null && table.Rows.Count > 0)
                {
                    foreach (DataRow row in table.Rows)
                    {
                        accountNumber = Utils.SQLObjectGetString(row[0]);
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.Message, e);
            }
            return accountNumber;
        }

        /// <summary>
        /// Writes the bold totals row of the current section from column 3, in the same columns as
        /// printSource, then sets every running total back to zero and leaves one blank row before
        /// the next section. It must be called once after each section's rows, or the next
        /// section's totals would include this one.
        /// </summary>
        private void printKeyStatTotals()
        {          
            mCol = 3;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, mTotalRoomNights);
            mCol++; 
            mExcelView.setCellValue(mRow, mCol, mTotalRoomNightsPerc);
            mCol++;
            mExcelView.setCellValue(mRow, mCol, mTotalBedNights);
            mCol++;
            mExcelView.setCellValue(mRow, mCol, mTotalAdults);
            mCol++;
            mExcelView.setCellValue(mRow, mCol, mTotalChild1);
            mCol++;
            mExcelView.setCellValue(mRow, mCol, mTotalChild2);
            mCol++;
            mExcelView.setCellValue(mRow, mCol, mTotalChild3);
            mCol++;
            mExcelView.setCellValue(mRow, mCol, mTotalReturnBN);
            mCol++;
            mExcelView.setCellValue(mRow, mCol, mTotalStatsAmount);
            mCol++;
            mExcelView.setCellValue(mRow, mCol, mTotalRevenuePerc);
            mTotalBedNights = mTotalRoomNights = mTotalAdults = mTotalChild1 = mTotalChild2 = mTotalChild3 = 0;
            mTotalReturnBN = 0;
            mTotalStatsAmount = 0;
            mTotalRevenuePerc = mTotalRoomNightsPerc = 0;
            mRow++;
            mRow++;
            mCol = 1;
        }

        /// <summary>
        /// One row per business source in the cache, matched on ReferalID; sources with no room
        /// nights produce no row.
        /// </summary>
        private void printReferal(string pSelectedParametersString, bool pIncludeCompTypes, bool pShowGhostRooms, List<SdlUtils.Structs.TypeStruct> pProductTypes, bool pShowAmountVatIncl)
        {
            for (int r = 0; r < SdlCache.Referals.Count; r++)
            {
                printSource(false, pIncludeCompTypes, pShowGhostRooms, pProductTypes,pShowAmountVatIncl, SdlCache.Referals[r].ReferalID.ToString(), "ReferalID", SdlCache.Referals[r].Name, "", "", pSelectedParametersString);
            }
        }

        /// <summary>
        /// One row per cached reservation type, labelled by its code and matched on
        /// ReservationTypeID.
        /// </summary>
        private void printReservationType(string pSelectedParametersString, bool pIncludeCompTypes,bool pShowGhostRooms, List<SdlUtils.Structs.TypeStruct> pProductTypes, bool pShowAmountVatIncl)
        {
            for (int rt = 0; rt < SdlCache.ResTypes.Count; rt++)
            {
                printSource(false, pIncludeCompTypes, pShowGhostRooms, pProductTypes,pShowAmountVatIncl, SdlCache.ResTypes[rt].ReservationTypeID.ToString(), "ReservationTypeID", SdlCache.ResTypes[rt].Code, "", "", pSelectedParametersString);
            }
        }

        /// <summary>
        /// Groups reservations by total guests per room: six rows for exactly 0 to 5 guests, then
        /// one row for 6 or more. The same comparison text is passed as both the filter and the
        /// amount filter.
        /// </summary>
        private void printReservationPax(string pSelectedParametersString, bool pIncludeCompTypes, bool pShowGhostRooms, List<SdlUtils.Structs.TypeStruct> pProductTypes, bool pShowAmountVatIncl)
        {
            int pax;
            string wherePart = " AND (SdReservations.Adults + SdReservations.Child1 + SdReservations.Child2 + SdReservations.Child3)";
            for (pax = 0; pax < 6; pax++)
            {
                printSource(false, pIncludeCompTypes, pShowGhostRooms, pProductTypes,pShowAmountVatIncl, "", "", "Pax per Room = " + pax.ToString(), wherePart + " = " + pax.ToString(), wherePart + " = " + pax.ToString(), pSelectedParametersString);
            }
            // After the loop pax is 6, so the last row covers totals of 6 and above.
            printSource(false, pIncludeCompTypes, pShowGhostRooms, pProductTypes,pShowAmountVatIncl, "", "", "Pax per Room >= " + pax.ToString(), wherePart + " >= " + pax.ToString(), wherePart + " >= " + pax.ToString(), pSelectedParametersString);
        }

        /// <summary>
        /// First a Guest row for reservations with no agent account, then one row per cached
        /// account with a positive ID, matched on Agent_AccountID. The Guest call passes no
        /// selection string, so printSource builds the product filter itself.
        /// </summary>
        private void printPayResponsibility(string pSelectedParametersString, bool pIncludeCompTypes, bool pShowGhostRooms, List<SdlUtils.Structs.TypeStruct> pProductTypes, bool pShowAmountVatIncl)
        {
            printSource(false, pIncludeCompTypes, pShowGhostRooms, pProductTypes,pShowAmountVatIncl, " IS NULL ", "Agent_AccountID", "Guest", "AND SdReservations.Agent_AccountID IS NULL", "AND SdReservations.Agent_AccountID IS NULL");
            for (int c = 0; c < SdlCache.Accounts.Count; c++)
            {
                if (SdlCache.Accounts[c].mAccountID > 0)
                {
                    printSource(false, pIncludeCompTypes, pShowGhostRooms, pProductTypes,pShowAmountVatIncl,
                            SdlCache.Accounts[c].mAccountID.ToString(), "Agent_AccountID", SdlCache.Accounts[c].mName, "", "", pSelectedParametersString);
                }
            }
        }

        /// <summary>
        /// Same layout as printPayResponsibility, but grouped on Other_AccountID: a Guest row for
        /// reservations with no such account, then one row per account with a positive ID.
        /// </summary>
        private void printBookedBy(string pSelectedParametersString, bool pIncludeCompTypes, bool pShowGhostRooms, List<SdlUtils.Structs.TypeStruct> pProductTypes, bool pShowAmountVatIncl)
        {
            printSource(false, pIncludeCompTypes, pShowGhostRooms, pProductTypes,pShowAmountVatIncl, " IS NULL ", "Other_AccountID", "Guest", "AND SdReservations.Other_AccountID IS NULL", "AND SdReservations.Other_AccountID IS NULL");
            for (int c = 0; c < SdlCache.Accounts.Count; c++)
            {
                if (SdlCache.Accounts[c].mAccountID > 0)
                {
                    printSource(false, pIncludeCompTypes, pShowGhostRooms, pProductTypes,pShowAmountVatIncl, 
                        SdlCache.Accounts[c].mAccountID.ToString(), "Other_AccountID", SdlCache.Accounts[c].mName, "", "",pSelectedParametersString);
                }
            }
        }
        
        /// <summary>
        /// One row per market category, matched on MarketCategoryID; nothing is written when the
        /// cache has no category list.
        /// </summary>
        private void printUserCats(string pSelectedParametersString, bool pIncludeCompTypes, bool pShowGhostRooms, List<SdlUtils.Structs.TypeStruct> pProductTypes, bool pShowAmountVatIncl)
        {
            if (SdlCache.MarketCategories != null)
            {
                for (int u = 0; u < SdlCache.MarketCategories.Count; u++)
                {
                    printSource(false, pIncludeCompTypes, pShowGhostRooms, pProductTypes,pShowAmountVatIncl,
                        SdlCache.MarketCategories[u].MarketCategoryID.ToString(), "MarketCategoryID", SdlCache.MarketCategories[u].Name, "", "",
                        pSelectedParametersString);
                }
            }
        }

        /// <summary>
        /// Keeps the cached product types whose IDs appear in the selection, in the cache's order;
        /// IDs not in the cache are dropped.
        /// </summary>
        private List<SdhProductType> getProductTypes(List<SdlUtils.Structs.TypeStruct> pProductTypes)
        {
            return SdlCache.ProductTypes.Where(a => pProductTypes.Any(b => b.TypeID == a.ProductTypeID)).ToList();
        }

        /// <summary>
        /// Linear search of the selected types only; returns null when the type was not selected,
        /// which getSelectedParametersString treats as leaving the product out.
        /// </summary>
        private SdhProductType getProductType(int pProductTypeID)
        {
            foreach (SdhProductType PT in mProductTypes)
            {
                if (PT.ProductTypeID == pProductTypeID) {
                    return PT;
                }
            }
            return null;
        }
    }
}
