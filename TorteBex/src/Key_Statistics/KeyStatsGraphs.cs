/*
 * Builds a key-statistics report for the active venue over a date range. It produces either an
 * Excel workbook with pie charts or plain table and graph data. Each selected grouping
 * (nationality, business source, reservation type, pax per room, booked-by account, paying
 * account, market category) is walked item by item, and printSource runs per-night and
 * whole-period SQL aggregates for that item and appends a KeyStatsGraphTableItem to the static
 * mTableItems list. Dates, flags and the selected product types live in static fields, so they
 * must be set before any query helper runs, and they are shared by every instance and by
 * GetKeyStatsGraphData. The Excel path lays each section out below the previous one with the
 * mRow/mCol cursor and mShift, then charts that section's rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows.Forms;
using DatabaseHandlers;
using SdlUtils;
using SdlUtils.Structs;
using Enums = SdlUtils.Enums;

namespace TorteBex.Key_Statistics
{
  public class KeyStatsGraphs
  {
   
    #region Private Member Variables
    /// <summary>
    /// The workbook being written; it is created in the constructor and read out by GetBytes.
    /// </summary>
    private  ExcelApplication mExcelView;
    /// <summary>
    /// One-based cursor into the sheet. Print methods write at mRow/mCol and advance it, so the
    /// order of calls decides where each block lands.
    /// </summary>
    private  int mCol = 1;
    private  int mRow = 1;
    /// <summary>
    /// Last item row of the previous section, set by printGraph. The next section starts at row 64
    /// + mShift, and its charts move 15 units further per row of mShift.
    /// </summary>
    private  int mShift;

    private const string mNamesCol = "A";
    private const string mKeyStatsRoomCol = "B";
    private const string mKeyStatsAccAmountCol = "I";
  
    /// <summary>
    /// Static, so every query helper reads them without parameters. mEndDate holds 23:59:59 of the
    /// last chosen day, although most queries pass only its Date part.
    /// </summary>
    private static DateTime mStartDate;
    private static DateTime mEndDate;

    /// <summary>
    /// When false, getSelectedParametersString adds a condition that drops complimentary
    /// reservation types.
    /// </summary>
    private static bool mCheckBoxInclCompTypesChecked = false;

    /// <summary>
    /// Number of days held in mDateArray; set by getDates.
    /// </summary>
    private static int mPeriod = -1;

    /// <summary>
    /// Section totals written by printKeyStatTotals, which resets them to zero after each section.
    /// </summary>
    private static int mTotalBedNights = 0;
    private static int mTotalRoomNights = 0;
    private static int mTotalAdults = 0;
    private static int mTotalChild1 = 0;
    private static int mTotalChild2 = 0;
    private static int mTotalChild3 = 0;
    private static decimal mTotalStatsAmount = 0;
    private static decimal mTotalReturnBN = 0;
    /// <summary>
    /// Rows collected by printSource across all sections. GetKeyStatsGraphData clears the list
    /// first; the constructor does not.
    /// </summary>
    private static List<KeyStatsGraphTableItem> mTableItems = new List<KeyStatsGraphTableItem>();
    /// <summary>
    /// When true, products whose type is a ghost room stay in the product filter.
    /// </summary>
    private static bool mShowGhostRooms = false;
    private static bool mShowAmountVatIncl = false;
    

    /// <summary>
    /// One entry per day of the period. getDates rebuilds it on every printSource call, and it is
    /// used to count room and bed nights night by night.
    /// </summary>
    private static DateTime[] mDateArray;
    /// <summary>
    /// Product types chosen by the caller, resolved from the cache. getProductType searches only
    /// this list, so it must be set before getSelectedParametersString runs.
    /// </summary>
    private static List<SdhProductType> mProductTypes;
    #endregion

    #region Private Static Properties
    /// <summary>
    /// Quoted, comma-separated short dates of the period, rebuilt by getDates.
    /// </summary>
    private static string mDateArrayString;
    #endregion

    #region Constructors
    /// <summary>
    /// Writes the intro rows, then one section for each flag that is true, in a fixed order:
    /// nationality, business source, reservation types, adult pax, booked by, payment
    /// responsibility and the venue's ReservationText1 category. Each section writes venue and
    /// title rows, a column header, the item rows and a totals row. It then adds two pie charts
    /// over the rows between the header and the totals.
    /// </summary>
    public KeyStatsGraphs(DateTime pStartDate, DateTime pEndDate, bool pIncludeCompTypes, bool pBookedBy, bool pPayResp, bool pResPax, bool pResText1, bool pResType, bool pBusSource, bool pNationality, bool pShowAmountVatIncl, bool pShowGhostRooms, List<TypeStruct> pProductTypes)
    {
      mExcelView = new ExcelApplication("Key Statistics");
      // Resolved first because getProductType reads mProductTypes inside every later query filter.
      mProductTypes = getProductTypes(pProductTypes);

      mCol = 1;
      mRow = 1;
      mStartDate = pStartDate;
      // Makes the end cover the whole last day: an end at midnight becomes 23:59:59 on that same
      // day.
      mEndDate = pEndDate.AddDays(1).AddSeconds(-1);
      mCheckBoxInclCompTypesChecked = pIncludeCompTypes;
      mShowGhostRooms = pShowGhostRooms;
      mShowAmountVatIncl = pShowAmountVatIncl;

      int startRow = 0;
      int endRow = 0;



      printEstHeaderInfo();
      printReportName("Key Statistics for " + pStartDate.ToString("dd/MM/yyyy") + " to " + pEndDate.ToString("dd/MM/yyyy"));

      mExcelView.setCellValue(mRow++, mCol, "This report generates graphs that show the statistics of room occupancy as well as accommodation value grouped by user specified criteria, between the user specified time period.");
      mExcelView.setCellValue(mRow++, mCol, "Statistics on the report includes pax information, bed nights, room nights and accommodation values per nationality.");
      mExcelView.setCellValue(mRow++, mCol, "The bed nights is calculated by the number of adults + number of children * the number of nights of the reservation.");
      mExcelView.setCellValue(mRow++, mCol, "Only those days that fall within the period selected will be calculated.");
      mExcelView.setCellValue(mRow++, mCol, "The Return Guests column gets calculated by adding the bed nights for all reservations where the main guest has visited the venue on at least one previous occasion.");
      mExcelView.setCellValue(mRow++, mCol, "The amount displayed is the accommodation total of all reservations and excludes taxes.");
      mRow++;

      // The first section starts at row 64. Its venue row, two title rows and a blank row take
      // rows 64-67 and the header takes row 68, so startRow becomes 69.
      if (pNationality)
      {
        //Print Nat graph

        mRow = 64;
        printEstHeaderInfo();
        printReportName("Nationality for " + pStartDate.ToString("dd/MM/yyyy") + " to " + pEndDate.ToString("dd/MM/yyyy"));
        printStatsDetailedHeader("Nationality");


        startRow = mRow;
        printNationality(pProductTypes);

        printKeyStatTotals();

        // printKeyStatTotals leaves mRow two rows past the totals row, so mRow - 3 is the last
        // item row. For example, items in rows 69-74 put totals in 75 and leave mRow at 77, giving
        // endRow 74 and keeping the totals out of the charts.
        endRow = mRow - 3;
        // printGraph also stores endRow in mShift, which positions the next section.
        printGraph("Nationality", startRow, endRow);
        mRow++;
        mCol = 1;
      }
      #region Print Business Source

      if (pBusSource)
      {
        // Starts below the previous section using the endRow stored in mShift. When no earlier
        // section ran, mShift is 0 and this section starts at row 64.
        mRow = 64 + mShift;
        printEstHeaderInfo();
        printReportName("Business Source for " + mStartDate.ToString("dd/MM/yyyy") + " to " + mEndDate.ToString("dd/MM/yyyy"));
        printStatsDetailedHeader("Business Source");

        startRow = mRow;
        printReferal(pProductTypes);

        printKeyStatTotals();

        endRow = mRow - 3;
        printGraph("Business Source", startRow, endRow);
        mRow++;
        mCol = 1;
      }
      #endregion

      #region Print Reservation Types

      if (pResType)
      {
        mRow = 64 + mShift;
        printEstHeaderInfo();
        printReportName("Reservation Types for " + mStartDate.ToString("dd/MM/yyyy") + " to " + mEndDate.ToString("dd/MM/yyyy"));
        printStatsDetailedHeader("Reservation Types");

        startRow = mRow;
        printReservationType(pProductTypes);

        printKeyStatTotals();

        endRow = mRow - 3;
        printGraph("Reservation Types", startRow, endRow);
        mRow++;
        mCol = 1;
      }
      #endregion

      #region Print Adult Pax

      if (pResPax)
      {
        mRow = 64 + mShift;
        printEstHeaderInfo();
        printReportName("Reservation Adult Pax for " + mStartDate.ToString("dd/MM/yyyy") + " to " + mEndDate.ToString("dd/MM/yyyy"));
        printStatsDetailedHeader("Reservation Adult Pax");
        startRow = mRow;

        printReservationPax(pProductTypes);

        printKeyStatTotals();
        endRow = mRow - 3;

        printGraph("Reservation Adult Pax", startRow, endRow);
        mRow++;
        mCol = 1;
      }
      #endregion

      #region Print Booked By

      if (pBookedBy)
      {

        mRow = 64 + mShift;
        printEstHeaderInfo();
        printReportName("Booked By for " + mStartDate.ToString("dd/MM/yyyy") + " to " + mEndDate.ToString("dd/MM/yyyy"));
        printStatsDetailedHeader("Booked By");
        startRow = mRow;

        printBookedBy(pProductTypes);

        printKeyStatTotals();

        endRow = mRow - 3;
        printGraph("Booked By", startRow, endRow);
        mRow++;
        mCol = 1;

      }
      #endregion

      #region Print Pay Responsibility

      if (pPayResp)
      {
        mRow = 64 + mShift;
        printEstHeaderInfo();
        printReportName("Payment Responsibility for " + mStartDate.ToString("dd/MM/yyyy") + " to " + mEndDate.ToString("dd/MM/yyyy"));
        printStatsDetailedHeader("Payment Responsibility");
        startRow = mRow;

        printPayResponsibility(pProductTypes);
        printKeyStatTotals();
        endRow = mRow - 3;
        printGraph("Payment Responsibility", startRow, endRow);
        mRow++;
        mCol = 1;

      }
      #endregion

      #region Print User Cats

      if (pResText1)
      {
        mRow = 64 + mShift;
        printEstHeaderInfo();
        // The title and header use the venue's configured label for ReservationText1, while the
        // rows come from the cached market categories.
        printReportName(SdlCache.ActiveVenue.ReservationText1.Trim() + " for " + mStartDate.ToString("dd/MM/yyyy") + " to " + mEndDate.ToString("dd/MM/yyyy"));
        printStatsDetailedHeader(SdlCache.ActiveVenue.ReservationText1.Trim());

        startRow = mRow;
        printUserCats(pProductTypes);

        printKeyStatTotals();
        endRow = mRow - 3;

        printGraph(SdlCache.ActiveVenue.ReservationText1.Trim(), startRow, endRow);
        mRow++;
        mCol = 1;
      }
      #endregion
    }
    #endregion

    #region Private Function
    /// <summary>
    /// Writes the venue name as a bold size-10 row in column 1 and moves down one row.
    /// </summary>
    private void printEstHeaderInfo()
    {
      mCol = 1;
      mExcelView.setRowFontBold(mRow);
      mExcelView.setRowFontSize(mRow, 10);
      mExcelView.setCellValue(mRow, mCol, SdlCache.ActiveVenue.Name);
      mRow++;
    }

    /// <summary>
    /// Writes the title and a timestamp row, both bold, then leaves one blank row, so the cursor
    /// ends three rows lower.
    /// </summary>
    private void printReportName(string pReportString)
    {
      mCol = 1;
      mExcelView.setRowFontBold(mRow);
      mExcelView.setCellValue(mRow++, mCol, pReportString);
      mExcelView.setRowFontBold(mRow);
      mExcelView.setCellValue(mRow++, mCol, "Generated on " + DateTime.Now.ToString("dd/MM/yyyy  HH:mm:ss"));
      mRow++;
    }

    /// <summary>
    /// Writes the nine column headings: name, room nights, bed nights, adults, the venue's three
    /// child labels, return guests and amount. It sets widths, alignment and formats for those
    /// columns, then returns the cursor to column 1 of the next row.
    /// </summary>
    private void printStatsDetailedHeader(string pSourceHeader)
    {
      // Only columns 1 to 8 get size 8; the amount column 9 keeps its font size.
      for (int i = 1; i <= 8; i++)
      {
        mExcelView.setColFontSize(i, 8);
      }

      mExcelView.setRowFontBold(mRow);

      mExcelView.setColWidth(mCol, 25);
      mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
      mExcelView.setCellFormatText(mRow, mCol);//reservation type columns must be text
      mExcelView.setCellValue(mRow, mCol++, pSourceHeader);
      mExcelView.setColWidth(mCol, 12);
      mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
      mExcelView.setCellValue(mRow, mCol++, "Room Nights");

      mExcelView.setColWidth(mCol, 10);
      mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
      mExcelView.setCellValue(mRow, mCol++, "Bed Nights");
      mExcelView.setColWidth(mCol, 10);
      mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
      mExcelView.setCellValue(mRow, mCol++, "Adults");

      mExcelView.setColWidth(mCol, 10);
      mExcelView.setColFormatText(mCol);
      mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
      mExcelView.setCellValue(mRow, mCol++, SdlCache.ActiveVenue.Child1Text);
      mExcelView.setCellFormatText(mRow, mCol);
      mExcelView.setCellValue(mRow, mCol++, SdlCache.ActiveVenue.Child2Text);
      mExcelView.setColWidth(mCol, 10);
      mExcelView.setColFormatText(mCol);
      mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
      mExcelView.setColWidth(mCol, 10);
      mExcelView.setColFormatText(mCol);
      mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
      mExcelView.setCellValue(mRow, mCol++, SdlCache.ActiveVenue.Child3Text);
      mExcelView.setColWidth(mCol, 10);
      // "@" is Excel's text number format.
      mExcelView.setColFormat(mCol, "@");
      mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
      mExcelView.setCellValue(mRow, mCol++, "Return Guests");

      mExcelView.setColWidth(mCol, 12);
      mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
      // The amount column uses the workbook's currency format and right alignment, unlike the
      // left-aligned count columns.
      mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
      mExcelView.setCellValue(mRow, mCol++, "Amount");

      mRow++;
      mCol = 1;
    }
    #region Print Stats Functions

    /// <summary>
    /// For each country with an overlapping reservation, collects the matching reservation IDs and
    /// calls printSource once with an IN list of those IDs. The row is labelled with the country
    /// name from the cache.
    /// </summary>
    private void printNationality(List<TypeStruct> pProductTypes)
    {
      string whereString = "";
      List<int> foliosList = null;
      string inString = "";
      string lNatName = "";

      // Country IDs come from the contact on each active, non-cancelled reservation that overlaps
      // the period.
      int[] lCountryIDs = selectDistinctCountryIDs(mStartDate, mEndDate);
      for (int i = 0; i < lCountryIDs.Length; i++)
      {
        foliosList = null;
        inString = "";
        // Combines the country match with the product and complimentary filters, so only
        // reservations passing both are collected.
        whereString = " AND " + SdlCache.GetSharedTableName("SdContacts") + ".CountryID = " + lCountryIDs[i] + getSelectedParametersString("SdReservations", pProductTypes);
        foliosList = getFoliosFromRes(mStartDate, mEndDate, true, whereString);
        if (foliosList != null)
        {
          foreach (int reservationID in foliosList)
            inString += reservationID.ToString() + ",";

          if (!String.IsNullOrEmpty(inString.Trim()))
          {
            // Drops the trailing comma, so IDs 5 and 9 give "5,9" for the IN clause.
            inString = inString.Remove(inString.Length - 1, 1);
            // Linear search of the cached countries; the first match supplies the name.
            for (int j = 0; j < SdlCache.Countries.Count; j++)
            {
              if (lCountryIDs[i] == SdlCache.Countries[j].ID)
              {
                lNatName = SdlCache.Countries[j].Name;
                break;
              }
            }
            printSource(false, "", "", lNatName,
                       " AND SdReservations.ReservationID in ( " + inString + " )", pProductTypes);
          }
        }
      }
    }

    /// <summary>
    /// Returns the distinct CountryID values of contacts linked to active, non-cancelled
    /// reservations of the active venue that overlap the period. When nothing matches, it returns
    /// an empty array.
    /// </summary>
    private static int[] selectDistinctCountryIDs(DateTime pStartDate, DateTime pEndDate)
    {

      int ctr = 0;
      int[] lCountryIDs = {};
      string lQueryString = "";

      // Overlap test: the reservation departs after the start date and arrives on or before the
      // end date, so a stay departing on the first day is excluded.
      string lFromToSQLStr = " FROM " + SdlCache.GetSharedTableName("SdContacts") + "  INNER JOIN SdReservations ON  " + SdlCache.GetSharedTableName("SdContacts") + ".ContactID = SdReservations.ContactID WHERE  DateDepart > @DateArrival AND DateArrival<= @DateDepart " +
                                        " AND SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND SdReservations.ReservationStatusID <> " + ((int)Enums.ResStatus.Cancelled).ToString() +
                                        " AND SdReservations.VenueID=" + SdlCache.ActiveVenue.VenueID.ToString();

      lQueryString = "SELECT DISTINCT " + SdlCache.GetSharedTableName("SdContacts") + ".CountryID " + lFromToSQLStr;

      try
      {
        List<DBParam> sqlParamaters = new List<DBParam>();
        sqlParamaters.Add(new DBParam { Name = "@DateArrival", DBType = DbType.DateTime, Value = pStartDate.Date });
        sqlParamaters.Add(new DBParam { Name = "@DateDepart", DBType = DbType.DateTime, Value = pEndDate.Date });

        DataTable lResultTable = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(lQueryString, sqlParamaters));
        if (lResultTable.Rows.Count > 0)
        {
          lCountryIDs = new int[lResultTable.Rows.Count];
          foreach (DataRow sqlDRow in lResultTable.Rows)
          {
            lCountryIDs[ctr] = SBase.Utils.SQLObjectGetId(sqlDRow[0]);
            ++ctr;
          }
        }
      }
      catch (Exception Ex)
      {
        // Wraps any failure in a new Exception that keeps the same message and holds the original
        // as inner exception.
        throw new Exception(Ex.Message, Ex);
      }
      return lCountryIDs;
    }

    /// <summary>
    /// Builds the SQL fragment that limits rows to the selected products. Unless complimentary
    /// types are included, it also excludes complimentary reservation types. The result always
    /// begins with " AND ", so callers append it straight after another condition.
    /// </summary>
    private static string getSelectedParametersString(string pTableAlias, List<TypeStruct> pProductTypes)
    {
      string lRetStr = "";

      // The dot is added only for a non-blank alias; an empty alias yields unqualified column
      // names.
      if (!String.IsNullOrEmpty(pTableAlias.Trim())) pTableAlias += ".";

      // Product Type
      if(pProductTypes.Count > 0)
      {
        // A product is kept only if it is active, its type is among the selected types, and it is
        // accommodation or conference. Its type must also be 24-hour, not a conference room and
        // not a day booking. Ghost-room types are kept only when mShowGhostRooms is set.
        foreach (SdhProduct lProduct in SdlCache.Products.ToList())
        {
          SdhProductType lProductType = getProductType(lProduct.ProductTypeID);
          if(lProductType != null && lProduct.IsActive)
          {
            if (SdlCache.IsAccommodation(lProduct.ProductID) || SdlCache.IsConference(lProduct.ProductID))
            {
              //Product type needs to be 24H and not confernece rm and also nteither spaces nor day bookings to avoid
              //incorrect stat calculation.
              if (lProductType.Is24Hours && !lProductType.IsConferenceRoom && lProductType.ProductTypeType != Enums.ProductTypeTypes.DayBooking)
              {
                //dont evaluate ghost rooms...
                if (mShowGhostRooms)
                  lRetStr += pTableAlias + "ProductID = " + lProduct.ProductID.ToString() + " OR ";
                else if(!lProductType.IsGhostRoom)
                  lRetStr += pTableAlias + "ProductID = " + lProduct.ProductID.ToString() + " OR ";
              }
            }
          }
        }
      }

      // product cleanup
      if (!String.IsNullOrEmpty(lRetStr.Trim()))
      {
        // Removes the last " OR " (four characters) and brackets the list. Products 5 and 7, for
        // example, give " AND (SdReservations.ProductID = 5 OR SdReservations.ProductID = 7)".
        // When nothing matched, the else branch limits rows to those with no ProductID.
        lRetStr = lRetStr.Substring(0, lRetStr.Length - 4);
        lRetStr = " AND (" + lRetStr + ")";
      }
      else
        lRetStr = " AND " + pTableAlias + "ProductID IS NULL";


      // Reservation Type
      if (!mCheckBoxInclCompTypesChecked && !pTableAlias.Contains("SdTransactions"))
        lRetStr += " AND " + pTableAlias + "ReservationTypeID <>" + ((int)SdlUtils.Enums.ReservationTypes.Complimentary).ToString();


      // The complimentary condition above is added only when the alias does not mention
      // SdTransactions.
      return lRetStr;
    }

    /// <summary>
    /// Returns the IDs of reservations of the active venue that overlap the period and are active,
    /// not cancelled, not conference rooms, not no-shows and not temporary, narrowed further by
    /// pWhereStr. pWhereStr must start with " AND ". An empty result gives an empty list.
    /// </summary>
    private static List<int> getFoliosFromRes(DateTime pStartDate, DateTime pEndDate, bool pIsActive, string pWhereStr)
    {
      pEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);

      List<int> lFolios = new List<int>();
      // Unlike the other overlap tests here, DateDepart >= start keeps stays that depart on the
      // first day. printSource's own date conditions then decide what those stays contribute.
      string lWhereSQL = "SELECT ReservationID FROM SdReservations" +
                         "  INNER JOIN " + SdlCache.GetSharedTableName("SdContacts") + " ON  " + SdlCache.GetSharedTableName("SdContacts") + ".ContactID = SdReservations.ContactID" +
                         " WHERE  DateDepart >= @DateArrival  AND DateArrival<= @DateDepart " +
                         " AND SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(pIsActive) + " AND IsConfRoom=" + DatabaseHandler.SQLBoolean(false) +
                         " AND SdReservations.NoShow=" + DatabaseHandler.SQLBoolean(false) + " AND SdReservations.TempStorage=" + DatabaseHandler.SQLBoolean(false) +
                         " AND SdReservations.VenueID=" + SdlCache.ActiveVenue.VenueID.ToString() +
                         " AND SdReservations.ReservationStatusID <> " + ((int)Enums.ResStatus.Cancelled).ToString() + " " + pWhereStr;
      try
      {
        List<DBParam> sqlParamaters = new List<DBParam>();
        // Both bounds are passed as dates only, so the end-of-day time computed above does not
        // reach the query.
        sqlParamaters.Add(new DBParam { Name = "@DateArrival", DBType = DbType.DateTime, Value = pStartDate.Date });
        sqlParamaters.Add(new DBParam { Name = "@DateDepart", DBType = DbType.DateTime, Value = pEndDate.Date });

        DataTable lResultTable = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(lWhereSQL, sqlParamaters));
        foreach (DataRow lRow in lResultTable.Rows)
        {
          lFolios.Add(SBase.Utils.SQLObjectGetId(lRow[0]));
        }
      }
      catch (Exception Ex)
      {
        throw new Exception(Ex.Message, Ex);
      }
      return lFolios;
    }

    /// <summary>
    /// Computes the statistics for one report item. When the item has at least one room night, it
    /// appends them to mTableItems and returns true; otherwise nothing is added and it returns
    /// false. With an empty pWhere the item is matched by pFieldDBName = pFieldID; otherwise pWhere
    /// is used as given.
    /// </summary>
    private static bool printSource(bool pIsYearlyReport, string pFieldID, string pFieldDBName, string pFieldName, string pWhere, List<TypeStruct> pProductTypes)
    {
      KeyStatsGraphTableItem lTableItem = new KeyStatsGraphTableItem();

      bool lDataWasFound = false;
      int lRoomNights, lBedNights, lAdult, lChild1, lChild2, lChild3 = 0;

      decimal lAccValue, lAccVAT;
      lAccValue = 0;
      lAccVAT = 0;
      int lPeriod = 0;
      int lReturnBN = 0;


      /* The Bed Nights will take into account the Room Nights * Nr of Pax
      */
      lRoomNights = 0;
      lBedNights = 0;
      lAdult = 0;
      lChild1 = 0;
      lChild2 = 0;
      lChild3 = 0;

      // Rebuilds mDateArray from the current period before the night-by-night loop.
      getDates(mStartDate, mEndDate);

      // Base filter shared by every aggregate below: active, not a no-show, not cancelled, active
      // venue.
      string lWhere = " SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND SdReservations.NoShow=" + DatabaseHandler.SQLBoolean(false) +
                      " AND SdReservations.ReservationStatusID <> " + ((int)Enums.ResStatus.Cancelled).ToString() +
                      " AND SdReservations.VenueID=" + SdlCache.ActiveVenue.VenueID.ToString();

      if (pWhere.Length <= 0)
        lWhere += " AND SdReservations." + pFieldDBName + " = " + pFieldID + getSelectedParametersString("SdReservations", pProductTypes);
      else
        lWhere += " " + pWhere + getSelectedParametersString("SdReservations", pProductTypes);

      DateTime lDate;
      // Counts each night separately: passing the same day as start and end turns the overlap test
      // into "in house that night". A stay of 2 adults and 1 child from day 1 to day 4, over a
      // period of days 2-3, is counted on both days, giving 6 bed nights and 2 room nights.
      for (int i = 0; i < mDateArray.Length; i++)
      {
        // For all the days
        lDate = mDateArray[i];
        // Bed nights for a day are the summed pax of non-conference reservations in house that
        // night.
        lBedNights += getPax("Adults + Child1 + Child2 + Child3", lDate, lDate, " WHERE " + lWhere + " AND SdReservations.IsConference=0" +
                                                                                                                 " AND DateDepart> @DateArrival AND DateArrival<= @DateDepart");
        // Room nights for a day are the count of those reservations. getRoomNight adds its own
        // date, active, no-show and venue conditions in front of this fragment.
        lRoomNights += getRoomNight("SdReservations", lDate, lDate, true, " AND " + lWhere + " AND SdReservations.IsConference=0" +
                                                                                           " AND SdReservations.ReservationStatusID <> " + ((int)Enums.ResStatus.Cancelled).ToString());
      }
      // Items with no room nights produce no row, so categories with nothing in house are left out
      // of tables and charts.
      if (lRoomNights > 0)
      {
        // Guest counts are sums over every reservation overlapping the whole period, each
        // reservation counted once whatever its length of stay.
        lAdult = getPax("Adults", mStartDate, mEndDate, " WHERE " + lWhere + " AND (DateDepart > @DateArrival AND DateArrival<= @DateDepart)");
        lChild1 = getPax("Child1", mStartDate, mEndDate, " WHERE " + lWhere + " AND (DateDepart > @DateArrival AND DateArrival<= @DateDepart)");
        lChild2 = getPax("Child2", mStartDate, mEndDate, " WHERE " + lWhere + " AND (DateDepart > @DateArrival AND DateArrival<= @DateDepart)");
        lChild3 = getPax("Child3", mStartDate, mEndDate, " WHERE " + lWhere + " AND (DateDepart > @DateArrival AND DateArrival<= @DateDepart)");

        // getReturnBN rewrites this clause to its R alias.
        lReturnBN = getReturnBN(mStartDate, mEndDate, " AND " + lWhere + " AND (DateDepart > @DateArrival AND DateArrival<= @DateDepart)");
        
        // Amounts come from transactions transferred from matching reservations and effective
        // within the period. Tax1 is summed the same way and subtracted unless amounts are shown
        // VAT-inclusive.
        lAccValue = getAccomAmountSum(mStartDate, mEndDate, " AND " + lWhere, false);
        lAccVAT = getAccommodationTaxAmountSum(mStartDate, mEndDate, " AND " + lWhere);

        if(!mShowAmountVatIncl)
          lAccValue -= lAccVAT;

        lTableItem.ReportType = pFieldName;
        lTableItem.RoomNights = lRoomNights;
        lTableItem.BedNights = lBedNights;
        lTableItem.AdultsPerNight = lAdult;
        lTableItem.Child1PerNight = lChild1;
        lTableItem.Child2PerNight = lChild2;
        lTableItem.Child3PerNight = lChild3;
        lTableItem.ReturnGuest = lReturnBN;
        lTableItem.AccValue = lAccValue;
       
       mTableItems.Add(lTableItem);

       lDataWasFound = true;

      }
      return lDataWasFound;
    }

    /// <summary>
    /// Sets mStartDate, mEndDate, mPeriod, mDateArray and mDateArrayString from the given range.
    /// mPeriod counts calendar days inclusively: start and end on the same day give 1, and the
    /// first to the third of a month give 3 entries.
    /// </summary>
    private static void getDates(DateTime pStartDate, DateTime pEndDate)
    {
      mDateArrayString = "";

      mStartDate = pStartDate;
      mEndDate = pEndDate;

      mPeriod = (mEndDate.Date - mStartDate.AddDays(-1).Date).Days;
      if (mPeriod >= 0)
      {
        // mPeriod is 0 only when the end date is the day before the start, and that case still
        // yields a single entry for the start date. A negative period leaves mDateArray unchanged
        // and mDateArrayString empty.
        if (mPeriod == 0)
        {
          mDateArray = new DateTime[1];
          mDateArray[0] = mStartDate.Date;

          mDateArrayString = mStartDate.ToString("dd/MM/yyyy");
        }
        else
        {
          mDateArray = new DateTime[mPeriod];
          for (int i = 0; i < mPeriod; i++)
          {
            mDateArray[i] = mStartDate.AddDays(i).Date;
            mDateArrayString += "'" + mDateArray[i].ToShortDateString() + "',";
          }
        }
      }
      // Removes the trailing comma from the quoted list.
      if (mDateArrayString.Length > 1)
        mDateArrayString = mDateArrayString.Remove(mDateArrayString.Length - 1, 1);
    }

    private static int getPax(string pDBFieldName, DateTime pStartDate, DateTime pEndDate, string pWhereStr)
    {
      int retVal = 0;

      try
      {
        string whereSQL = "SELECT SUM( " + pDBFieldName + " ) FROM SdReservations (NOLOCK) " +
                          pWhereStr;

        List<DBParam> sqlParamaters = new List<DBParam>();
        sqlParamaters.Add(new DBParam { Name = "@DateArrival", DBType = DbType.DateTime, Value = pStartDate.Date });
        sqlParamaters.Add(new DBParam { Name = "@DateDepart", DBType = DbType.DateTime, Value = pEndDate.Date });

        DataTable lResultTable = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(whereSQL, sqlParamaters));
        foreach (DataRow lRow in lResultTable.Rows)
        {
          // The cast relies on the sum coming back as an int, as SQL Server returns for SUM over
          // int columns.
          if (lRow[0] != System.DBNull.Value)
            retVal = (int)lRow[0];
        }
      }
      catch (Exception Ex)
      {
        throw new Exception(Ex.Message, Ex);
      }
      return retVal;
    }

    /// <summary>
    /// Counts the rows of pTableName that overlap the dates, match pIsActive, are not no-shows and
    /// belong to the active venue, narrowed further by pWhere. pWhere must start with " AND ". For
    /// a single day this is the number of reservations in house that night.
    /// </summary>
    private static int getRoomNight(string pTableName, DateTime pStartDate, DateTime pEndDate, bool pIsActive, string pWhere)
    {
      int lRoomNights = 0;
      string whereSQL = "";
      
      whereSQL = "SELECT COUNT(*)  From " + pTableName + " (NOLOCK) WHERE " +
                 " DateDepart> @DateArrival AND DateArrival<= @DateDepart AND " +
                 " IsActive=" + DatabaseHandler.SQLBoolean(pIsActive) + " AND NoShow=" + DatabaseHandler.SQLBoolean(false) +
                 " AND VenueID=" + SdlCache.ActiveVenue.VenueID.ToString() + pWhere;
      try
      {
        List<DBParam> sqlParamaters = new List<DBParam>();
        sqlParamaters.Add(new DBParam { Name = "@DateArrival", DBType = DbType.DateTime, Value = pStartDate.Date });
        // Only the start bound is truncated to a date here; printSource passes days that are
        // already truncated, so both bounds match.
        sqlParamaters.Add(new DBParam { Name = "@DateDepart", DBType = DbType.DateTime, Value = pEndDate });

        DataTable lResultTable = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(whereSQL, sqlParamaters));
        foreach (DataRow lRow in lResultTable.Rows)
        {
          // Any non-int result leaves the count at 0.
          if (lRow[0].GetType() == typeof(int))
            lRoomNights = (int)lRow[0];
        }
      }
      catch (Exception Ex)
      {
        throw new Exception(Ex.Message, Ex);
      }
      return lRoomNights;
    }

    /// <summary>
    /// Returns the bed nights, inside the period, of reservations whose contact is linked through
    /// SxReservationContacts to another active, non-cancelled reservation at this venue that
    /// arrived earlier. pWhere must start with " AND " and may use the SdReservations. prefix,
    /// which is rewritten to the R alias.
    /// </summary>
    private static int getReturnBN(DateTime pStartDate, DateTime pEndDate, string pWhere)
    {
      int lReturnBNs = 0;

      string whereSQL = "";
      string subWhereSQL = "WHERE R.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND R.ReservationStatusID <> " + ((int)Enums.ResStatus.Cancelled).ToString() +
                      " AND R.VenueID=" + SdlCache.ActiveVenue.VenueID.ToString() +
                      " AND R.DateDepart > @DateArrival" +
                      " AND R.DateArrival <= @DateDepart " + pWhere.Replace("SdReservations.", "R.");

      // Nights are clipped to the period: from the later of arrival and start, to the earlier of
      // departure and the day after the end, multiplied by the pax. A stay from day 28 of one
      // month to day 4 of the next, over a period of days 1-2, runs from day 1 to day 3, which is
      // 2 nights; with 3 pax that adds 6. ISNULL turns an empty sum into 0.
      whereSQL = "SELECT ISNULL(SUM((R.Adults + R.Child1 + R.Child2 + R.Child3) * DATEDIFF(day, CASE WHEN R.DateArrival > @DateArrival THEN R.DateArrival ELSE @DateArrival END, " +
                 "CASE WHEN R.DateDepart < DATEADD(day, 1, @DateDepart) THEN R.DateDepart ELSE DATEADD(day, 1, @DateDepart) END)), 0) FROM SdReservations R WITH (NOLOCK) " +
                 subWhereSQL + " AND EXISTS (SELECT 1 FROM SxReservationContacts RC WITH (NOLOCK) INNER JOIN SdReservations R2 ON R2.ReservationID = RC.ReservationID" +
                 " WHERE RC.ContactID = R.ContactID AND R2.ReservationID <> R.ReservationID AND R2.DateArrival < R.DateArrival" +
                 " AND R2.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND R2.ReservationStatusID <> " + ((int)Enums.ResStatus.Cancelled).ToString() +
                 " AND R2.VenueID=" + SdlCache.ActiveVenue.VenueID.ToString() + ")";

      try
      {
        List<DBParam> sqlParamaters = new List<DBParam>();
        sqlParamaters.Add(new DBParam { Name = "@DateArrival", DBType = DbType.DateTime, Value = pStartDate.Date });
        sqlParamaters.Add(new DBParam { Name = "@DateDepart", DBType = DbType.DateTime, Value = pEndDate.Date });

        DataTable lResultTable = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(whereSQL, sqlParamaters));
        foreach (DataRow lRow in lResultTable.Rows)
        {
          lReturnBNs += Convert.ToInt32(lRow[0]);
        }
      }
      catch (Exception Ex)
      {
        throw new Exception(Ex.Message, Ex);
      }
      return lReturnBNs;
    }

    /// <summary>
    /// Sums Amount over transactions that meet all of these conditions: not cancelled, in the
    /// active venue, transferred from a non-cancelled reservation, and carrying a ProductID above 1
    /// whose type is not Dummy. Their DateEffective must also lie between the start and end dates.
    /// pWhereStr must start with " AND " and may filter on SdReservations columns.
    /// </summary>
    public static decimal getAccomAmountSum(DateTime pStartDate, DateTime pEndDate, string pWhereStr,  bool pEffectiveDate)
    {
      decimal lRetVal = 0;
      string whereStr = "";

      whereStr = "SELECT SUM(Amount) FROM SdTransactions (NOLOCK) " +
                 " INNER JOIN SdReservations (NOLOCK) ON SdTransactions.TransferedFrom_ReservationID =SdReservations.ReservationID " +
                 " INNER JOIN SdlProducts (NOLOCK) ON SdTransactions.ProductID=SdlProducts.ProductID" +
                 " INNER JOIN SdlProductTypes (NOLOCK) ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID" +
                 " WHERE SdlProductTypes.ProductTypeType <> " + ((int)Enums.ProductTypeTypes.Dummy).ToString() +
                 " AND SdTransactions.TransferedFrom_ReservationID IS NOT NULL AND SdTransactions.ProductID IS NOT NULL AND SdTransactions.ProductID>1" +
                 " AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.VenueID=" + SdlCache.ActiveVenue.VenueID.ToString() +
                 " AND SdReservations.ReservationStatusID <> " + ((int)Enums.ResStatus.Cancelled).ToString() + " " + pWhereStr;

      // Both bounds are dates only, so the end bound is midnight at the start of the last day.
      whereStr += " AND SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate";

      try
      {
        List<DBParam> sqlParamaters = new List<DBParam>();
        sqlParamaters.Add(new DBParam { Name = "@StartDate", DBType = DbType.DateTime, Value = pStartDate.Date });
        sqlParamaters.Add(new DBParam { Name = "@EndDate", DBType = DbType.DateTime, Value = pEndDate.Date });

        DataTable lResultTable = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(whereStr, sqlParamaters));
        foreach (DataRow lRow in lResultTable.Rows)
        {
          lRetVal += SBase.Utils.SQLObjectGetDecimal(lRow[0]);
        }
      }
      catch (Exception Ex)
      {
        throw new Exception(Ex.Message, Ex);
      }
      return lRetVal;
    }

    /// <summary>
    /// Uses the same joins and filters as getAccomAmountSum but sums Tax1, giving the tax that
    /// printSource subtracts for VAT-exclusive amounts.
    /// </summary>
    private static decimal getAccommodationTaxAmountSum(DateTime pStartDate, DateTime pEndDate, string pWhereStr)
    {
      decimal lRetVal = 0;

      string whereStr = "SELECT SUM" +
                          "(SdTransactions.Tax1) FROM SdTransactions (NOLOCK) " +
      " INNER JOIN SdReservations (NOLOCK) ON SdTransactions.TransferedFrom_ReservationID =SdReservations.ReservationID "+
      " INNER JOIN SdlProducts (NOLOCK) ON SdTransactions.ProductID=SdlProducts.ProductID"+
      " INNER JOIN SdlProductTypes (NOLOCK) ON SdlProducts.ProductTypeID=SdlProductTypes.ProductTypeID"+
      " WHERE SdlProductTypes.ProductTypeType <> " + ((int)Enums.ProductTypeTypes.Dummy).ToString() +
      " AND SdTransactions.TransferedFrom_ReservationID IS NOT NULL AND SdTransactions.ProductID IS NOT NULL AND SdTransactions.ProductID>1" +
      " AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.VenueID=" + SdlCache.ActiveVenue.VenueID.ToString() +
      " AND SdReservations.ReservationStatusID <> " + ((int)Enums.ResStatus.Cancelled).ToString() + " " + pWhereStr;

      whereStr += " AND SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate";

      try
      {
        List<DBParam> sqlParamaters = new List<DBParam>();
        sqlParamaters.Add(new DBParam { Name = "@StartDate", DBType = DbType.DateTime, Value = pStartDate.Date });
        sqlParamaters.Add(new DBParam { Name = "@EndDate", DBType = DbType.DateTime, Value = pEndDate.Date });

        DataTable lResultTable = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(whereStr, sqlParamaters));
        foreach (DataRow lRow in lResultTable.Rows)
        {
          // A NULL sum counts as 0.
          lRetVal += lRow[0] == System.DBNull.Value ? 0 : SBase.Utils.SQLObjectGetDecimal(lRow[0]);
        }
      }
      catch (Exception Ex)
      {
        throw new Exception(Ex.Message, Ex);
      }
      return lRetVal;
    }
    #endregion

    /// <summary>
    /// Writes the section totals in bold across columns 2 to 9 of the current row, formatting the
    /// amount with the venue currency symbol and two decimals. It then zeroes the totals and moves
    /// the cursor two rows down to column 1.
    /// </summary>
    private void printKeyStatTotals()
    {
      mCol = 2;
      mExcelView.setRowFontBold(mRow);
      mExcelView.setCellValue(mRow, mCol, mTotalRoomNights);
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
      mExcelView.setCellValue(mRow, mCol, mTotalStatsAmount.ToString(SdlCache.ActiveVenue.CurrencySymbol + " ##,###0.00"));
      mCol++;

      // Reset so the next section's totals start from zero.
      mTotalChild3 =  mTotalChild2 = mTotalChild1 = mTotalAdults = mTotalRoomNights = mTotalBedNights = 0;

      mTotalReturnBN = 0;
      mTotalStatsAmount = 0;

      // The blank row left after the totals is why callers compute endRow as mRow - 3.
      mRow++;
      mRow++;
      mCol = 1;

    }

    /// <summary>
    /// One printSource call per cached referral, matched on SdReservations.ReferalID.
    /// </summary>
    private void printReferal(List<TypeStruct> pProductTypes)
    {
      foreach (SdlReferal referal in SdlCache.Referals)
      {
        printSource(false, referal.ReferalID.ToString(),
          "ReferalID",
          referal.Name, "", pProductTypes);
      }
    }

    /// <summary>
    /// One printSource call per cached reservation type, labelled with its code.
    /// </summary>
    private void printReservationType(List<TypeStruct> pProductTypes)
    {
      foreach (SdlReservationType resType in SdlCache.ResTypes)
      {
        printSource(false, resType.ReservationTypeID.ToString(),
                     "ReservationTypeID",
                     resType.Code, "", pProductTypes);
      }
    }

    /// <summary>
    /// Seven buckets of total pax (adults plus the three child columns): exactly 0 to 5, then 6 or
    /// more.
    /// </summary>
    private void printReservationPax(List<TypeStruct> pProductTypes)
    {
      //Maximum of 6 pax per room. If more just show all rooms.
      for (int i = 0; i < 6; i++)
      {
        printSource(false, "", "", "Pax per Room = " + i.ToString(),
                           " AND (SdReservations.Adults + SdReservations.Child1 + SdReservations.Child2 + SdReservations.Child3) = " + i.ToString(), pProductTypes);

      }
      printSource(false, "", "", "Pax per Room >= " + (6).ToString(),
                         " AND (SdReservations.Adults + SdReservations.Child1 + SdReservations.Child2 + SdReservations.Child3) >= " + (6).ToString(), pProductTypes);
    }

    /// <summary>
    /// Prints a "Guest" row for reservations with no Other_AccountID first, then one row per cached
    /// account whose ID is above 0.
    /// </summary>
    private void printBookedBy(List<TypeStruct> pProductTypes)
    {
      // Because pWhere is not empty, its IS NULL clause is used and pFieldID is ignored.
      printSource(false, " IS NULL ", "Other_AccountID",
                       "Guest", "AND SdReservations.Other_AccountID IS NULL", pProductTypes);
      for (int i = 0; i < SdlCache.Accounts.Count; i++)
      {
        if (SdlCache.Accounts[i].mAccountID > 0)
        {
          bool lYearlyReport = false;
          AccountsStruct lAccount = SdlCache.Accounts[i];
          printSource(lYearlyReport, lAccount.mAccountID.ToString(),
                       "Other_AccountID", SdlCache.Accounts[i].mName, "", pProductTypes);

        }
      }
    }

    /// <summary>
    /// Follows the same scheme as printBookedBy, but on Agent_AccountID.
    /// </summary>
    private void printPayResponsibility(List<TypeStruct> pProductTypes)
    {
      printSource(false, " IS NULL ", "Agent_AccountID",
                       "Guest", "AND SdReservations.Agent_AccountID IS NULL", pProductTypes);
      for (int i = 0; i < SdlCache.Accounts.Count; i++)
      {
        if (SdlCache.Accounts[i].mAccountID > 0)
        {
          bool lYearlyReport = false;
          AccountsStruct lAccount = SdlCache.Accounts[i];
          printSource(lYearlyReport, lAccount.mAccountID.ToString(),
                       "Agent_AccountID",
                       SdlCache.Accounts[i].mName, "", pProductTypes);

        }
      }
    }

    /// <summary>
    /// Nothing is printed when the cache holds no market category list.
    /// </summary>
    private void printUserCats(List<TypeStruct> pProductTypes)
    {
      if (SdlCache.MarketCategories != null)
      {
        foreach (SdlMarketCategory marketCat in SdlCache.MarketCategories)
        {
          printSource(false, marketCat.MarketCategoryID.ToString(),
            "MarketCategoryID",
            marketCat.Name, "", pProductTypes);
        }
      }
    }

    /// <summary>
    /// Adds two 3D pie charts over rows pStartRow to pEndRow, taking names from column A and values
    /// from column B (room nights) and column I (amount). The second CreateChart argument is 120 or
    /// 400 plus 15 per row of mShift, so the amount chart sits 280 beyond the room-night chart.
    /// </summary>
    private void printGraph(string pString, int pStartRow, int pEndRow)
    {
      mExcelView.CreateChart(1, 120 + mShift * 15, 475, 300, pStartRow.ToString(), pEndRow.ToString(), mNamesCol, mKeyStatsRoomCol,
                            "Room Occupancy for " + mStartDate.ToString("dd MMMM yyyy") + " - " + mEndDate.ToString("dd MMMM yyyy") + " grouped by " + pString,
                             ExcelApplication.ChartTypes.xl3DPie);

      mExcelView.CreateChart(1, 400 + mShift * 15, 475, 300, pStartRow.ToString(), pEndRow.ToString(), mNamesCol, mKeyStatsAccAmountCol,
                            "Accommodation Value for " + mStartDate.ToString("dd MMMM yyyy") + " - " + mEndDate.ToString("dd MMMM yyyy") + " grouped by " + pString,
                             ExcelApplication.ChartTypes.xl3DPie);
      // Stored so the next section and its charts start below this one.
      mShift = pEndRow;
    }
    #endregion

    #region Public Functions
    /// <summary>
    /// Returns the workbook the constructor wrote as a byte array.
    /// </summary>
    public byte[] GetBytes()
    {
      return mExcelView.GetAsStreamBytes();
    }
    #endregion


    #region Private Generic Functions
    /// <summary>
    /// Keeps the cached product types whose ID appears in the selection; an empty selection gives
    /// an empty list.
    /// </summary>
    private static List<SdhProductType> getProductTypes(List<TypeStruct> pProductTypes)
    {
      return SdlCache.ProductTypes.Where(a => pProductTypes.Any(b => b.TypeID == a.ProductTypeID)).ToList();
    }

    /// <summary>
    /// Returns the selected product type with this ID, or null when that type is not selected.
    /// </summary>
    private static SdhProductType getProductType(int pProductTypeID)
    {
      foreach(SdhProductType lProductType in mProductTypes)
      {
        if (lProductType.ProductTypeID == pProductTypeID)
          return lProductType; 
      }

      return null;
    }

    private static void returnAmountExclVat(ref decimal pAmountInclVat)
    {
      List<TaxInfo> accessTaxInfos = SdlCache.GetExpenseTaxInfos(2);
      decimal _tax = 0m;
      if (accessTaxInfos != null)
      {
        for (int idxInfos = 0; idxInfos < accessTaxInfos.Count; idxInfos++)
        {
          if (accessTaxInfos[idxInfos].mIsActive)
          {
            if (idxInfos == 0)
            {
              _tax = SdlCache.CalculateTax(pAmountInclVat, accessTaxInfos[idxInfos].mTaxID);
              break;
            }
          }
        }
      }
      pAmountInclVat = pAmountInclVat - _tax;
    }

    /// <summary>
    /// Produces the same per-item statistics as the constructor without building a workbook. It
    /// returns the table rows plus two graph series: room nights and accommodation value per item.
    /// Sections run in the same order and use the same queries.
    /// </summary>
    public static KeyStatsGraphReportData GetKeyStatsGraphData(DateTime pStartDate, DateTime pEndDate, bool pIncludeCompTypes, bool pBookedBy, bool pPayResp, bool pResPax, bool pResText1, bool pResType, bool pBusSource, bool pNationality, bool pShowAmountVatIncl, bool pShowGhostRooms, List<TypeStruct> pProductTypes)
    {
      KeyStatsGraphReportData reportData = new KeyStatsGraphReportData();

      // The start is truncated to midnight and the end set to 23:59:59 of the last day; every
      // helper below reads these static values.
      mStartDate = pStartDate.Date;
      mEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);
      mProductTypes = getProductTypes(pProductTypes);

      mShowAmountVatIncl = pShowAmountVatIncl;
      mCheckBoxInclCompTypesChecked = pIncludeCompTypes;
      mShowGhostRooms = pShowGhostRooms;
      // Cleared so rows from an earlier call or from the constructor are not returned again.
      mTableItems.Clear();

      if (pNationality)
      {
        //Print Nat graph
        string whereString = "";
        List<int> foliosList = null;
        string inString = "";
        string lNatName = "";

        // Follows the same nationality steps as printNationality.
        int[] lCountryIDs = selectDistinctCountryIDs(mStartDate, mEndDate);
        for (int i = 0; i < lCountryIDs.Length; i++)
        {
          foliosList = null;
          inString = "";
          whereString = " AND " + SdlCache.GetSharedTableName("SdContacts") + ".CountryID = " + lCountryIDs[i] + getSelectedParametersString("SdReservations", pProductTypes);
          foliosList = getFoliosFromRes(mStartDate, mEndDate, true, whereString);
          if (foliosList != null)
          {
            foreach (int reservationID in foliosList)
              inString += reservationID.ToString() + ",";

            if (!String.IsNullOrEmpty(inString.Trim()))
            {
              inString = inString.Remove(inString.Length - 1, 1);
              for (int j = 0; j < SdlCache.Countries.Count; j++)
              {
                if (lCountryIDs[i] == SdlCache.Countries[j].ID)
                {
                  lNatName = SdlCache.Countries[j].Name;
                  break;
                }
              }
              printSource(false, "", "", lNatName, " AND SdReservations.ReservationID in ( " + inString + " )", pProductTypes);
            }
          }
        }
      }

      if (pBusSource)
      {
        foreach (SdlReferal referal in SdlCache.Referals)
        {
          printSource(false, referal.ReferalID.ToString(),
                       "ReferalID", referal.Name, "", pProductTypes);
        }
      }

      if (pResType)
      {
        foreach (SdlReservationType resType in SdlCache.ResTypes)
        {
          printSource(false, resType.ReservationTypeID.ToString(),
                       "ReservationTypeID",
                       resType.Code, "", pProductTypes);
        }
      }

      if (pResPax)
      {
        //Maximum of 6 pax per room. If more just show all rooms.
        for (int i = 0; i < 6; i++)
        {
          printSource(false, "", "", "Pax per Room = " + i.ToString(),
                             " AND (SdReservations.Adults + SdReservations.Child1 + SdReservations.Child2 + SdReservations.Child3) = " + i.ToString(), pProductTypes);

        }
        printSource(false, "", "", "Pax per Room >= " + (6).ToString(),
                           " AND (SdReservations.Adults + SdReservations.Child1 + SdReservations.Child2 + SdReservations.Child3) >= " + (6).ToString(), pProductTypes);
      }

      if (pBookedBy)
      {
        printSource(false, " IS NULL ", "Other_AccountID",
                        "Guest", "AND SdReservations.Other_AccountID IS NULL", pProductTypes);
        for (int i = 0; i < SdlCache.Accounts.Count; i++)
        {
          if (SdlCache.Accounts[i].mAccountID > 0)
          {
            bool lYearlyReport = false;
            AccountsStruct lAccount = SdlCache.Accounts[i];
            printSource(lYearlyReport, lAccount.mAccountID.ToString(),
                         "Other_AccountID", SdlCache.Accounts[i].mName, "", pProductTypes);
          }
        }
      }

      if (pPayResp)
      {
        printSource(false, " IS NULL ", "Agent_AccountID",
                         "Guest", "AND SdReservations.Agent_AccountID IS NULL", pProductTypes);
        for (int i = 0; i < SdlCache.Accounts.Count; i++)
        {
          if (SdlCache.Accounts[i].mAccountID > 0)
          {
            bool lYearlyReport = false;
            AccountsStruct lAccount = SdlCache.Accounts[i];
            printSource(lYearlyReport, lAccount.mAccountID.ToString(),
                         "Agent_AccountID",
                         SdlCache.Accounts[i].mName, "", pProductTypes);
          }
        }
      }

      if (pResText1)
      {
        if (SdlCache.MarketCategories != null)
        {
          foreach (SdlMarketCategory marketCat in SdlCache.MarketCategories)
          {
            printSource(false, marketCat.MarketCategoryID.ToString(),
              "MarketCategoryID",
              marketCat.Name, "", pProductTypes);
          }
        }
      }

      reportData.TableItems = mTableItems;
      if (reportData.TableItems.Count > 0)
      {
        List<KeyStatsGraphItem> lRoomNightGraphItems = new List<KeyStatsGraphItem>();
        List<KeyStatsGraphItem> lAccAmountGraphItems = new List<KeyStatsGraphItem>();

        foreach (KeyStatsGraphTableItem tableItem in reportData.TableItems)
        {
          KeyStatsGraphItem lRoomNightItem = new KeyStatsGraphItem();
          KeyStatsGraphItem lAccAmountItem = new KeyStatsGraphItem();

          lRoomNightItem.Name = tableItem.ReportType;
          lAccAmountItem.Name = tableItem.ReportType;
          lRoomNightItem.Amount = tableItem.RoomNights;
          lAccAmountItem.Amount = tableItem.AccValue;

          // A graph item needs a name and a positive room-night count or value. Items that have
          // neither stay in the table but are left out of both graphs.
          if (!String.IsNullOrEmpty(tableItem.ReportType))
          {
            if(tableItem.RoomNights>0 || tableItem.AccValue>0)
            {
              lRoomNightGraphItems.Add(lRoomNightItem);
              lAccAmountGraphItems.Add(lAccAmountItem);
            }
          }
        }

        reportData.Graph1Items = lRoomNightGraphItems;
        reportData.Graph2Items = lAccAmountGraphItems;
      }

      return reportData;
    }
    #endregion
  }
}
