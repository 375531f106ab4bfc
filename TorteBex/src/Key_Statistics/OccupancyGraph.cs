/*
 * Works out accommodation occupancy for a date range by running two SQL queries for each day. One
 * counts the in-house reservations on that day and sums their adults and children; the other sums
 * the accommodation transaction amounts effective on that day. Both queries are built from the
 * filter values in OccGraphStruct, through getResSQLString, getTransSQLString and an inline
 * reservation filter, and the capacity comes from getTotalRooms counting matching products in
 * SdlCache. CalcOccupancyGraph runs the daily pass through printOccInfo and getOccInfo, then
 * viewOccDetails adds the days into totals and percentages that CalcOccupancyGraph returns. The
 * static GetOccGraphData runs the same daily pass without instance state and returns per-day table
 * rows plus room and bed occupancy points.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using DatabaseHandlers;
using SBase;
using SdlUtils;
using SdlUtils.Enums;
using SdlUtils.Structs;

namespace TorteBex.Key_Statistics
{
    /// <summary>
    /// Instances hold state between steps: CalcOccupancyGraph sets mStartDate, mEndDate and
    /// mViewOnly, and getOccInfo sets mDays, before viewOccDetails reads them. Calls on one
    /// instance must therefore not overlap.
    /// </summary>
    public class OccupancyGraph
    {
        private DateTime mStartDate;
        /// <summary>
        /// Holds the last second of the end day, so a range given as 1 to 3 January ends at 3
        /// January 23:59:59.
        /// </summary>
        private DateTime mEndDate;
        /// <summary>
        /// When true, getOccInfo hands its daily items to viewOccDetails, which is the only place
        /// mRefreshCalculateViewData gets totals. The constructor sets it false and
        /// CalcOccupancyGraph sets it true.
        /// </summary>
        private bool mViewOnly; 

        /// <summary>
        /// Refresh and view only shows the data.
        /// Calculate and view only can change data
        /// </summary>
        private OccGraphStruct mRefreshCalculateViewData;

        private int mCol = 1;
        private int mRow = 1;
        /// <summary>
        /// Number of days in the current range, set by getOccInfo and used by viewOccDetails to
        /// turn a room or bed count into a capacity for the whole range.
        /// </summary>
        private int mDays = 1;

        /// <summary>
        /// Carries the filters in and the totals out. For the integer filters, -1 means no filter
        /// and any value of 0 or more selects that id.
        /// </summary>
        public struct OccGraphStruct
        {
            /// <summary>
            /// TotalRooms through BedOcc are outputs written by viewOccDetails; the fields after
            /// them are inputs read by the SQL builders and getTotalRooms.
            /// </summary>
            public int TotalRooms;
            public int AdultNight;
            public int ChildrenNight;
            public int TotalBeds;
            public int RoomNights;
            public int BedNights;
            public decimal AccValue;
            public decimal RoomOcc;
            public decimal BedOcc;
            /// <summary>
            /// When true and Room is 0 or more, only that single product is counted in capacity,
            /// reservations and transactions. Otherwise the ProductTypes list decides.
            /// </summary>
            public bool Product;
            /// <summary>
            /// False excludes complimentary reservation types from the counts and also takes
            /// complimentary stays out of each day's capacity. True counts all reservation types
            /// against the full capacity.
            /// </summary>
            public bool Complimentary;
            /// <summary>
            /// False makes the revenue query subtract SUM(Tax1) from SUM(Amount).
            /// </summary>
            public bool IncludingTax;
            public int Type;
            public int BusSource;
            public int Nationality;
            public int ReservationStatus;
            /// <summary>
            /// BookedBy and PayResp have three states: -1 adds no filter, 0 or more matches that
            /// account id, and any value below -1 matches reservations where the account column IS
            /// NULL.
            /// </summary>
            public int BookedBy;
            public int PayResp;
            /// <summary>
            /// Compared against the contact's MarketCategoryID in the SQL filters.
            /// </summary>
            public int ResText1;
            public int Room;
            /// <summary>
            /// Product types whose products make up capacity and whose ProductIDs restrict
            /// reservations and transactions. An empty list adds no product restriction to the SQL
            /// and gives zero capacity.
            /// </summary>
            public List<TypeStruct> ProductTypes;
        }

        /// <summary>
        /// One day's figures, filled by the per-day loop in getOccInfo or GetOccGraphData.
        /// </summary>
        public struct OccItem
        {
            public int mAdults;
            public int mChild1;
            public int mChild2;
            public int mChild3;
            public int mRooms;
            /// <summary>
            /// Capacity for this day. When complimentary stays are excluded, this is the full
            /// product count or bed total minus the rooms or beds those stays take.
            /// </summary>
            public int mMaxRooms;
            public int mMaxPax;
            /// <summary>
            /// Revenue from the transaction query for this day, with or without tax according to
            /// IncludingTax.
            /// </summary>
            public decimal mAccValue;
        }

        /// <summary> 
        /// OccupancyGraph constructor, start date and end date are needed to get the data for the reservation
        /// for the dates that are selected.
        /// </summary>
        /// <param name="pStartDate">Start Date</param>
        /// <param name="pEndDate">End Date</param>
        /// <param name="pOccGraphStruct">The selected filters</param>
        public OccupancyGraph(DateTime pStartDate, DateTime pEndDate, OccGraphStruct pOccGraphStruct)
        {
            mStartDate = pStartDate;
            // Unlike CalcOccupancyGraph, the dates are not truncated to midnight here, so the end
            // is one day minus one second after whatever time pEndDate carries.
            mEndDate = pEndDate.AddDays(1).AddSeconds(-1);
            mCol = mRow = 1;

            List<string> lHeaders = new List<string>();
            lHeaders.Add("Occupancy Graph");
            // With mViewOnly false, getOccInfo runs all the daily queries but does not call
            // viewOccDetails, so mRefreshCalculateViewData keeps its default value after
            // construction.
            mViewOnly = false;
            printOccInfo(pOccGraphStruct.ProductTypes, pOccGraphStruct);
        }

        /// <summary>
        /// Calculates the occupancy totals for the date range and filters
        /// </summary>
        /// <param name="pStartDate">Start date</param>
        /// <param name="pEndDate">End date</param>
        /// <param name="pOccGraphStruct">The selected filters</param>
        /// <returns>The filters with the calculated occupancy totals</returns>
        public OccGraphStruct CalcOccupancyGraph(DateTime pStartDate, DateTime pEndDate, OccGraphStruct pOccGraphStruct)
        {
            // Truncating both dates makes the day count in getOccInfo equal the number of calendar
            // days selected, whatever times the caller passes.
            mStartDate = pStartDate.Date;
            mEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);
            mViewOnly = true;
            // Seeds the field with the caller's filters. viewOccDetails then replaces it with its
            // own copy of the struct, which holds the same filters plus the totals.
            mRefreshCalculateViewData = pOccGraphStruct;
            printOccInfo(pOccGraphStruct.ProductTypes, pOccGraphStruct);
            // OccGraphStruct is a struct, so the caller receives a copy. Later calls on this
            // instance do not change it.
            return mRefreshCalculateViewData;
        }

        /// <summary>
        /// Gets the occupancy information for the date range using the filter options.
        /// </summary>
        /// <param name="pProductTypes">The product types to include</param>
        /// <param name="pOccGraphStruct">The selected filters</param>
        private void printOccInfo(List<TypeStruct> pProductTypes, OccGraphStruct pOccGraphStruct)
        {
            // Both filter strings are built once here and reused for every day of the range inside
            // getOccInfo.
            getOccInfo(mStartDate, mEndDate, getResSQLString(pProductTypes, pOccGraphStruct), getTransSQLString(pProductTypes, pOccGraphStruct), pProductTypes, pOccGraphStruct);
        }

        /// <summary>
        /// Gets the data for the Occupancy Graph Grid.
        /// </summary>
        /// <param name="pStartDate">Start Date</param>
        /// <param name="pEndDate">End Date</param>
        /// <param name="pResWhereStr">Where string for the reservation filters</param>
        /// <param name="pTransWhereStr">Where string for the transaction filters</param>
        private void getOccInfo(DateTime pStartDate, DateTime pEndDate, string pResWhereStr, string pTransWhereStr, List<TypeStruct> pProductTypes, OccGraphStruct pOccGraphStruct)
        {
            // The span is one day minus one second short of whole days, so Days rounds down and
            // the +1 adds the last day back. Example: 1 Jan 00:00 to 3 Jan 23:59:59 is 2 days
            // 23:59:59, so Days is 2 and there are 3 items.
            OccItem[] lCalcItemArray = new OccItem[(pEndDate - pStartDate).Days+1];
            mDays = (pEndDate - pStartDate).Days + 1;
            String lSqlString, lTransSQLString;

            int lIndex = 0;
            DateTime lDate = pStartDate.Date;
            int lMaxRooms;
            int lMaxPax;

            mCol = 1;
            
            // Capacity is read from the cache once and used as the starting capacity for every
            // day; the daily loop only subtracts complimentary stays from it.
            getTotalRooms(out lMaxRooms, out lMaxPax, pProductTypes, pOccGraphStruct);

            try
            {
                for (int i = 0; i < lCalcItemArray.Length; i++)
                {
                    // Sums the amounts of transactions effective on @Date that are not cancelled
                    // and are tied to both a product and a reservation. When tax is excluded, the
                    // total tax is subtracted from the total amount.
                    lTransSQLString = "SELECT SUM(Amount)" + (pOccGraphStruct.IncludingTax ? "" : " - SUM(Tax1)") + " FROM SdTransactions (NOLOCK) WHERE Cancel_TransactionID IS NULL AND DateEffective=@Date" +
                                    " AND ProductID IS NOT NULL AND ReservationID IS NOT NULL";

                    // Unlike getResSQLString, this filter is built without a leading AND so it can
                    // stand alone after WHERE in the subquery. Each later clause adds " AND" only
                    // if something came before it.
                    string lWhereStr = string.Empty;
                    if (pOccGraphStruct.Nationality > -1) { lWhereStr += " SdReservations.ContactID IN (SELECT ContactID FROM " + SdlCache.GetSharedTableName("SdContacts") + " (NOLOCK) LEFT OUTER JOIN " + SdlCache.GetSharedTableName("SlCountries") + " (NOLOCK) ON " + SdlCache.GetSharedTableName("SdContacts") + ".CountryID = " + SdlCache.GetSharedTableName("SlCountries") + ".CountryID WHERE " + SdlCache.GetSharedTableName("SdContacts") + ".CountryID = " + pOccGraphStruct.Nationality.ToString() + " )"; }
                    if (pOccGraphStruct.Type > -1) { if (!string.IsNullOrEmpty(lWhereStr)) { lWhereStr += " AND"; } lWhereStr += " SdReservations.ReservationTypeID = " + pOccGraphStruct.Type.ToString(); }
                    if (pOccGraphStruct.ReservationStatus > -1) { if (!string.IsNullOrEmpty(lWhereStr)) { lWhereStr += " AND"; } lWhereStr += " SdReservations.ReservationStatusID = " + pOccGraphStruct.ReservationStatus.ToString(); }
                    if (pOccGraphStruct.ResText1 > -1) { if (!string.IsNullOrEmpty(lWhereStr)) { lWhereStr += " AND"; } lWhereStr += " SdReservations.ContactID IN (SELECT ContactID FROM " + SdlCache.GetSharedTableName("SdContacts") + " (NOLOCK) LEFT OUTER JOIN SdlMarketCategories (NOLOCK) ON " + SdlCache.GetSharedTableName("SdContacts") + ".MarketCategoryID = SdlMarketCategories.MarketCategoryID WHERE " + SdlCache.GetSharedTableName("SdContacts") + ".MarketCategoryID= " + pOccGraphStruct.ResText1.ToString() + " )"; }
                    if (pOccGraphStruct.BusSource > -1) { if (!string.IsNullOrEmpty(lWhereStr)) { lWhereStr += " AND"; } lWhereStr += " SdReservations.ReferalID = " + pOccGraphStruct.BusSource.ToString(); }
                    // Any value below -1 takes the else branch and matches reservations with no
                    // booking account, the same rule getResSQLString applies.
                    if (pOccGraphStruct.BookedBy != -1) { if (!string.IsNullOrEmpty(lWhereStr)) { lWhereStr += " AND"; } if (pOccGraphStruct.BookedBy > -1) { lWhereStr += " SdReservations.Other_AccountID = " + pOccGraphStruct.BookedBy.ToString(); } else { lWhereStr += " SdReservations.Other_AccountID IS NULL"; } }
                    if (pOccGraphStruct.PayResp != -1) { if (!string.IsNullOrEmpty(lWhereStr)) { lWhereStr += " AND"; } if (pOccGraphStruct.PayResp > -1) { lWhereStr += " SdReservations.Agent_AccountID = " + pOccGraphStruct.PayResp.ToString(); } else { lWhereStr += " SdReservations.Agent_AccountID IS NULL"; } } 

                    // The subquery is added only when at least one filter is set, because an empty
                    // lWhereStr would leave a bare WHERE.
                    if (!string.IsNullOrEmpty(lWhereStr)) { lTransSQLString += " AND ReservationID IN (SELECT ReservationID FROM SdReservations WITH (NOLOCK) WHERE " + lWhereStr + ")";}

                    // Adds the no-show exclusion and the product filter from getTransSQLString,
                    // whose clauses all begin with AND.
                    lTransSQLString += pTransWhereStr;

                    // Columns 0 to 4 are the reservation count and the sums of Adults, Child1,
                    // Child2 and Child3; the read loop below relies on this order.
                    lSqlString = " SELECT COUNT(*),SUM(SdReservations.Adults),SUM(SdReservations.Child1),SUM(SdReservations.Child2),SUM(SdReservations.Child3)";

                    // Only in this case do columns 5 and 6 exist: the number of complimentary
                    // stays in house that day and the sum of their product types' MaxPax. The read
                    // loop reads them only when Complimentary is false.
                    if (!pOccGraphStruct.Complimentary)
                    {
                        // The shared filter names SdReservations columns, so Replace points them
                        // at the subR alias. Without it, the subquery would compare against the
                        // outer query's row instead of its own.
                        lSqlString = lSqlString + ",(SELECT COUNT(*)" +
                                    " FROM SdReservations AS subR (NOLOCK)" +
                                    " WHERE ((subR.DateDepart>@Date AND subR.DateArrival<=@Date) OR (subR.DateDepart=@Date AND subR.DateArrival=@Date)) AND subR.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND subR.VenueID=" + SdlCache.ActiveVenue.VenueID + " AND subR.NoShow=" + DatabaseHandler.SQLBoolean(false) + " AND subR.ReservationStatusID<>" + (int)ResStatus.Cancelled + "" + pResWhereStr.Replace("SdReservations.", "subR.") + " AND subR.ReservationTypeID IN (SELECT SdlReservationTypes.ReservationTypeID FROM SdlReservationTypes (NOLOCK) WHERE SdlReservationTypes.IsComplimentary=" + DatabaseHandler.SQLBoolean(true) + " AND SdlReservationTypes.IsActive=" + DatabaseHandler.SQLBoolean(true) + ")" +
                                    "),(SELECT SUM(maxBN) FROM (SELECT (SELECT MaxPax FROM SdlProductTypes (NOLOCK) WHERE ProductTypeID = (SELECT p.ProductTypeID FROM SdlProducts AS p (NOLOCK) WHERE p.ProductID = subR.ProductID)) AS maxBN" +
                                    "  FROM SdReservations AS subR (NOLOCK)" +
                                    " WHERE ((subR.DateDepart>@Date AND subR.DateArrival<=@Date) OR (subR.DateDepart=@Date AND subR.DateArrival=@Date)) AND subR.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND subR.VenueID=" + SdlCache.ActiveVenue.VenueID+ " AND subR.NoShow=" + DatabaseHandler.SQLBoolean(false) + " AND subR.ReservationStatusID<>" + (int)ResStatus.Cancelled + "" + pResWhereStr.Replace("SdReservations.", "subR.") +
                                    " AND subR.ReservationTypeID IN (SELECT SdlReservationTypes.ReservationTypeID FROM SdlReservationTypes (NOLOCK) WHERE SdlReservationTypes.IsComplimentary=" + DatabaseHandler.SQLBoolean(true) + " AND SdlReservationTypes.IsActive=" + DatabaseHandler.SQLBoolean(true) + ")) AS bedsData)";
                    }

                    // A reservation is in house on @Date when it arrived on or before that day and
                    // departs after it, or when it arrives and departs on that same day. Example:
                    // arrival on the 1st and departure on the 3rd counts on the 1st and 2nd but
                    // not on the 3rd.
                    lSqlString = lSqlString +
                                " FROM SdReservations (NOLOCK)" +
                                " WHERE ((SdReservations.DateDepart>@Date AND SdReservations.DateArrival<=@Date) OR (SdReservations.DateDepart=@Date AND SdReservations.DateArrival=@Date)) AND SdReservations.VenueID=" + SdlCache.ActiveVenue.VenueID +
                                " AND SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND SdReservations.ReservationStatusID<>" + (int)ResStatus.Cancelled + " AND SdReservations.NoShow=" + DatabaseHandler.SQLBoolean(false) +
                                " AND (SdReservations.ProductID IN (SELECT ProductID FROM SdlProducts WHERE ProductTypeID in (SELECT ProductTypeID FROM SdlProductTypes WHERE SdlProductTypes.IsConferenceRoom =" + DatabaseHandler.SQLBoolean(false) + "))) AND SdReservations.Is24Hours=" + DatabaseHandler.SQLBoolean(true) + pResWhereStr;

                    if (!pOccGraphStruct.Complimentary)
                    {
                        // Keeps only reservation types marked not complimentary and active.
                        // Together with the subtraction of columns 5 and 6, this keeps
                        // complimentary stays out of both the numerator and the denominator.
                        lSqlString = lSqlString + " AND SdReservations.ReservationTypeID IN (SELECT SdlReservationTypes.ReservationTypeID FROM SdlReservationTypes (NOLOCK) WHERE SdlReservationTypes.IsComplimentary=" + DatabaseHandler.SQLBoolean(false) + " AND SdlReservationTypes.IsActive=" + DatabaseHandler.SQLBoolean(true) + ")";
                    }

                    // Venue and IsActive are fixed by the WHERE, so this yields at most one row.
                    // It yields no row at all when nothing matches, which leaves the defaults set
                    // below.
                    lSqlString = lSqlString + " GROUP BY SdReservations.IsActive,SdReservations.VenueID";

                    List<DBParam> lDBParams = new List<DBParam>();
                    DBParam lDBParam = default(DBParam);
                    lDBParam.Name = "@Date";
                    lDBParam.DBType = DbType.DateTime;
                    // Day i of the range, at midnight. It is used for both the in-house test and
                    // the DateEffective match.
                    lDBParam.Value = lDate.AddDays(i);
                    lDBParams.Add(lDBParam);
                    
                    // Each day costs two database round trips, so a 31-day range runs 62 queries.
                    DataTable dt = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(lSqlString, lDBParams));
                    DataTable lDTChildren = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(lTransSQLString, lDBParams));
                    
                    // Zeros and full capacity are the values kept when a query returns no rows.
                    lCalcItemArray[lIndex].mRooms = 0;
                    lCalcItemArray[lIndex].mAdults = 0;
                    lCalcItemArray[lIndex].mChild1 = 0;
                    lCalcItemArray[lIndex].mChild2 = 0;
                    lCalcItemArray[lIndex].mChild3 = 0;
                    lCalcItemArray[lIndex].mAccValue = 0;
                    lCalcItemArray[lIndex].mMaxRooms = lMaxRooms;
                    lCalcItemArray[lIndex].mMaxPax = lMaxPax;

                    if (dt.Rows.Count>0)
                    {
                        foreach (System.Data.DataRow lDataRow in dt.Rows)
                        {
                            // A -1 from Utils.SQLObjectGetId is taken as no value and counted as
                            // zero; otherwise the column is converted to an int.
                            lCalcItemArray[lIndex].mRooms = Utils.SQLObjectGetId(lDataRow[0]) == -1 ? 0 : System.Convert.ToInt32(lDataRow[0]);
                            lCalcItemArray[lIndex].mAdults = Utils.SQLObjectGetId(lDataRow[1]) == -1 ? 0 : System.Convert.ToInt32(lDataRow[1]);
                            lCalcItemArray[lIndex].mChild1 = Utils.SQLObjectGetId(lDataRow[2]) == -1 ? 0 : System.Convert.ToInt32(lDataRow[2]);
                            lCalcItemArray[lIndex].mChild2 = Utils.SQLObjectGetId(lDataRow[3]) == -1 ? 0 : System.Convert.ToInt32(lDataRow[3]);
                            lCalcItemArray[lIndex].mChild3 = Utils.SQLObjectGetId(lDataRow[4]) == -1? 0 : System.Convert.ToInt32(lDataRow[4]);
                            // Example: with 20 rooms in capacity and 2 complimentary stays on the
                            // day, the day's capacity becomes 18. With Complimentary true, nothing
                            // is subtracted and columns 5 and 6 are never read.
                            lCalcItemArray[lIndex].mMaxRooms = lMaxRooms - (pOccGraphStruct.Complimentary ? 0 : Utils.SQLObjectGetId(lDataRow[5]) == -1 ? 0 : System.Convert.ToInt32(lDataRow[5]));
                            lCalcItemArray[lIndex].mMaxPax = lMaxPax - (pOccGraphStruct.Complimentary ? 0 : Utils.SQLObjectGetId(lDataRow[6]) == -1 ? 0 : System.Convert.ToInt32(lDataRow[6]));
                        }
                    }
                    if (lDTChildren.Rows.Count > 0)
                    {
                        foreach (System.Data.DataRow lDataRow in lDTChildren.Rows)
                        {
                            // The revenue query has no GROUP BY, so it yields one row, and that
                            // row's sum becomes the day's value.
                            lCalcItemArray[lIndex].mAccValue = Utils.SQLObjectGetDecimal(lDataRow[0]);
                        }
                    }

                    // lIndex moves in step with i, so item i always describes pStartDate plus i
                    // days.
                    lIndex++;
                }
                // This summary step is skipped for the constructor's call, where mViewOnly is
                // false.
                if (mViewOnly == true)
                {
                    viewOccDetails(lCalcItemArray, pProductTypes, pOccGraphStruct);
                }
            }
            catch (Exception lEx)
            {
                // Rethrows as a plain Exception with the same message and the original as
                // InnerException, so callers catching a specific exception type must look at
                // InnerException.
                throw new Exception(lEx.Message, lEx);
            }
        }

        /// <summary>
        /// Gets the sql where statement filter string for the reservation sql query
        /// </summary>
        /// <param name="pProductTypes">The product types to include</param>
        /// <param name="pOccGraphStruct">The selected filters</param>
        private static string getResSQLString(List<TypeStruct> pProductTypes, OccGraphStruct pOccGraphStruct)
        {
            // Every clause starts with " AND", so the result is only valid when appended to a
            // WHERE that already has a condition. An empty result means no extra filters.
            string returnStr = "";

            //Apply Nationality filter
            if (pOccGraphStruct.Nationality > -1)
            {
                // Keeps reservations whose contact's CountryID equals the Nationality value.
                returnStr += " AND SdReservations.ContactID IN (SELECT ContactID FROM " + SdlCache.GetSharedTableName("SdContacts") + " (NOLOCK) LEFT OUTER JOIN " + SdlCache.GetSharedTableName("SlCountries") + " (NOLOCK) ON " + SdlCache.GetSharedTableName("SdContacts") + ".CountryID = " + SdlCache.GetSharedTableName("SlCountries") + ".CountryID WHERE " + SdlCache.GetSharedTableName("SdContacts") + ".CountryID = " + pOccGraphStruct.Nationality.ToString() + " )";
            }
            //Apply Type filter
            if (pOccGraphStruct.Type > -1)
            {
                returnStr += " AND SdReservations.ReservationTypeID = " + pOccGraphStruct.Type.ToString();
            }
            //Apply ReservationStatus filter
            if (pOccGraphStruct.ReservationStatus > -1)
            {
                returnStr += " AND SdReservations.ReservationStatusID = " + pOccGraphStruct.ReservationStatus.ToString();
            }
            //Apply MarketCategory
            if (pOccGraphStruct.ResText1 > -1)
            {
                returnStr += " AND SdReservations.ContactID IN (SELECT ContactID FROM " + SdlCache.GetSharedTableName("SdContacts") + " (NOLOCK) LEFT OUTER JOIN SdlMarketCategories (NOLOCK) ON " + SdlCache.GetSharedTableName("SdContacts") + ".MarketCategoryID = SdlMarketCategories.MarketCategoryID WHERE " + SdlCache.GetSharedTableName("SdContacts") + ".MarketCategoryID= " + pOccGraphStruct.ResText1.ToString() + " )";
            }
            //Apply Bussiness source filter
            if (pOccGraphStruct.BusSource > -1)
            {
                returnStr += " AND SdReservations.ReferalID = " + pOccGraphStruct.BusSource.ToString();
            }
            //Apply Booked by filter
            if (pOccGraphStruct.BookedBy > -1)
            {
                // Values of 0 or more match that booking account; exactly -1 falls through both
                // branches and adds nothing.
                returnStr += " AND SdReservations.Other_AccountID = " + pOccGraphStruct.BookedBy.ToString();
            }
            else if (pOccGraphStruct.BookedBy < -1)
            {
                returnStr += " AND SdReservations.Other_AccountID IS NULL";
            }

            //Apply payment responsibility filter
            if (pOccGraphStruct.PayResp > -1)
            {
                // Same three-way rule as BookedBy, applied to Agent_AccountID.
                returnStr += " AND SdReservations.Agent_AccountID = " + pOccGraphStruct.PayResp.ToString();
            }
            else if (pOccGraphStruct.PayResp < -1)
            {
                returnStr += " AND SdReservations.Agent_AccountID IS NULL";
            }

            //Apply Product filter
            if (pOccGraphStruct.Product)
            {
                // A selected single product takes the place of the product-type list entirely.
                if (pOccGraphStruct.Room > -1) { returnStr+=(" AND SdReservations.ProductID = " + pOccGraphStruct.Room.ToString()); } else {
                    // Builds one OR group. For types 3 and 5 it gives " AND
                    // (SdReservations.ProductID IN (...TypeID = 3) OR SdReservations.ProductID IN
                    // (...TypeID = 5))", and the outer parentheses keep the OR from escaping the
                    // AND chain.
                    for (int i = 0; i < pProductTypes.Count; i++)
                    {
                        if (i == 0)
                            returnStr += (" AND (SdReservations.ProductID IN (SELECT ProductID From SdlProducts (NOLOCK) WHERE ProductTypeID = " + pProductTypes[i].TypeID.ToString() + ")");
                        else
                            returnStr += (" OR SdReservations.ProductID IN (SELECT ProductID From SdlProducts (NOLOCK) WHERE ProductTypeID = " + pProductTypes[i].TypeID.ToString() + ")");
                        // The group is closed only after the last type. An empty list never opens
                        // it, so no product restriction is added.
                        if (i == pProductTypes.Count - 1)
                            returnStr += ")";
                    }
                }
            }
            else
            {
                // Same OR group as above, used whenever Product is false.
                for (int i = 0; i < pProductTypes.Count; i++)
                {
                    if (i == 0)
                        returnStr += (" AND (SdReservations.ProductID IN (SELECT ProductID From SdlProducts (NOLOCK) WHERE ProductTypeID = " + pProductTypes[i].TypeID.ToString() + ")");
                    else
                        returnStr += (" OR SdReservations.ProductID IN (SELECT ProductID From SdlProducts (NOLOCK) WHERE ProductTypeID = " + pProductTypes[i].TypeID.ToString() + ")");
                    if (i == pProductTypes.Count - 1)
                        returnStr += ")";
                }
            }

            return returnStr;
        }
        /// <summary>
        /// Gets the sql where statement string for the product filter for transactions
        /// </summary>
        /// <param name="pProductTypes">The product types to include</param>
        /// <param name="pOccGraphStruct">The selected filters</param>
        private static String getTransSQLString(List<TypeStruct> pProductTypes, OccGraphStruct pOccGraphStruct)
        {
            string returnStr = "";

            // Always restricts transactions to reservations not marked as no-show, so the result
            // is never empty and always begins with AND.
            returnStr+=(" AND ReservationID IN (SELECT ReservationID FROM SdReservations (NOLOCK) WHERE NoShow="+DatabaseHandler.SQLBoolean(false)+")");

            if (pOccGraphStruct.Product)
            {
                // ProductID here is unqualified and refers to the SdTransactions column, which is
                // why this is built apart from getResSQLString.
                if (pOccGraphStruct.Room > -1) { returnStr += (" AND ProductID = " + pOccGraphStruct.Room.ToString()); } 
                else
                {
                    for (int i = 0; i < pProductTypes.Count; i++)
                    {
                        if (i == 0)
                            returnStr += (" AND (ProductID IN (SELECT ProductID From SdlProducts (NOLOCK) WHERE ProductTypeID = " + pProductTypes[i].TypeID.ToString() + ")");
                        else
                            returnStr += (" OR ProductID IN (SELECT ProductID From SdlProducts (NOLOCK) WHERE ProductTypeID = " + pProductTypes[i].TypeID.ToString() + ")");
                        if (i == pProductTypes.Count - 1)
                            returnStr += ")";
                    }
                }
            }
            else
            {
                for (int i = 0; i < pProductTypes.Count; i++)
                {
                    if (i == 0)
                        returnStr += (" AND (ProductID IN (SELECT ProductID From SdlProducts (NOLOCK) WHERE ProductTypeID = " + pProductTypes[i].TypeID.ToString() + ")");
                    else
                        returnStr += (" OR ProductID IN (SELECT ProductID From SdlProducts (NOLOCK) WHERE ProductTypeID = " + pProductTypes[i].TypeID.ToString() + ")");
                    if (i == pProductTypes.Count - 1)
                        returnStr += ")";
                }
            }
            return returnStr;
        }

        /// <summary>
        /// Gets the total rooms and beds based on the filters used.
        /// </summary>
        /// <param name="totalRooms">total rooms</param>
        /// <param name="totalMaxPax">total beds</param>
        /// <param name="pProductTypes">The product types to include</param>
        /// <param name="pOccGraphStruct">The selected filters</param>
        private static void getTotalRooms(out int totalRooms, out int totalMaxPax, List<TypeStruct> pProductTypes, OccGraphStruct pOccGraphStruct)
        {
            // Both outputs stay zero when the cache has no products or the list is empty.
            totalRooms = 0;
            totalMaxPax = 0;

            if (SdlCache.Products != null)
            {
                // The outer loop runs over the requested types, so a type listed twice counts its
                // products twice.
                foreach (TypeStruct pPT in pProductTypes)
                {
                    foreach (SdhProduct P in SdlCache.Products)
                    {
                        // A product counts only if it is active, belongs to the current type, is
                        // accommodation, is neither a conference nor a conference room, and is a
                        // 24-hour product, matching the reservation query's conditions.
                        if (P.IsActive && P.ProductTypeID == pPT.TypeID && SdlUtils.SdlCache.IsAccommodation(P.ProductID) && !SdlUtils.SdhProducts.IsConference(P.ProductID) && !SdlUtils.SdhProducts.IsConferenceRoom(P.ProductID) && SdlUtils.SdlCache.Is24Hours(P.ProductID))
                        {
                            // The first test skips every product except the selected Room. In the
                            // second, P's type already equals pPT.TypeID, so Find returns an entry
                            // with that same id, and the test skips products only when the type id
                            // is below 1.
                            if ((pOccGraphStruct.Product && (pOccGraphStruct.Room > -1) && (P.ProductID != pOccGraphStruct.Room)) ||
                                (!pOccGraphStruct.Product && pProductTypes.Find(delegate(TypeStruct PT) { return (PT.TypeID == P.ProductTypeID); }).TypeID < 1))
                            {
                                continue;
                            }
                            totalRooms++;

                            // Adds the MaxPax of the first active matching product type. If that
                            // type is inactive, the room is still counted but adds no beds.
                            foreach (SdhProductType pType in SdlCache.ProductTypes)
                            {
                                if (pType.ProductTypeID == P.ProductTypeID && pType.IsActive==true)
                                {
                                    totalMaxPax += pType.MaxPax;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the daily items into range totals and percentages on its own copy of the filters,
        /// then stores that copy in mRefreshCalculateViewData for CalcOccupancyGraph to return.
        /// </summary>
        private void viewOccDetails(OccItem[] pItemArray, List<TypeStruct> pProductTypes, OccGraphStruct pOccGraphStruct)
        {
            int lAdults = 0, lChildrenOne = 0, lChildrenTwo = 0, lChildrenThree = 0, lRooms =0,lBeds=0;
            decimal lAccVal=0;
            decimal lOcc =0;
            int lChildren=0;
            int lSize = 0, lMaxPax = 0;
            int lMaxRooms = 0, lMaxBn = 0;
            
            // Recomputes the undeducted capacity for the whole range. It also gates the
            // percentages: with no rooms or no beds, each percentage is set to zero.
            getTotalRooms(out lSize, out lMaxPax, pProductTypes, pOccGraphStruct);

            for (int i = 0; i < pItemArray.Length; i++)
            {
                OccItem lCalcValues = pItemArray[i];
                lAdults += lCalcValues.mAdults;
                lChildrenOne += lCalcValues.mChild1;
                lChildrenTwo += lCalcValues.mChild2;
                lChildrenThree += lCalcValues.mChild3;
                lRooms += lCalcValues.mRooms;
                // Bed nights count people, adults plus the three child groups, not the beds
                // allocated.
                lBeds += (lCalcValues.mAdults + lCalcValues.mChild1 + lCalcValues.mChild2 + lCalcValues.mChild3);
                lAccVal += lCalcValues.mAccValue;
                lMaxRooms += lCalcValues.mMaxRooms;
                lMaxBn += lCalcValues.mMaxPax;
                lChildren += lCalcValues.mChild1 + lCalcValues.mChild2 + lCalcValues.mChild3;
            }

            //ADULT NIGHTS, CHILDREN NIGHTS
            pOccGraphStruct.AdultNight = lAdults;
            pOccGraphStruct.ChildrenNight = lChildren;

            //ACCOMODATION REVENUE
            pOccGraphStruct.AccValue = lAccVal;

            //ROOM NIGHTS, BED NIGHTS
            pOccGraphStruct.RoomNights = lRooms;
            pOccGraphStruct.BedNights = lBeds;

            //TOTAL ROOMS, BEDS
            pOccGraphStruct.TotalRooms = lSize * mDays;
            // Example: 20 rooms with 60 beds over 7 days gives TotalRooms 140 and TotalBeds 420.
            // These totals are not reduced by complimentary stays, while the percentages use the
            // reduced daily capacities.
            pOccGraphStruct.TotalBeds = lMaxPax * mDays;

            //OCCUPANCY PERCENTAGE
            if (lSize > 0)
            {
                // Example: 70 room nights over 7 days of 20 rooms with no complimentary stays
                // gives 100 × 70 / 140 = 50. A zero denominator is replaced by 1 to avoid division
                // by zero.
                lOcc = 100M * (decimal)lRooms / (decimal)(lMaxRooms == 0 ? 1 : lMaxRooms);
                pOccGraphStruct.RoomOcc = lOcc;
            }
            else
            {
                pOccGraphStruct.RoomOcc = 0.00M;
            }
            if (lMaxPax > 0)
            {
                // Bed occupancy uses the sum of daily bed capacities, reduced by complimentary
                // stays' MaxPax when those are excluded, with the same zero guard.
                lOcc = 100M * (decimal)lBeds / (decimal)(lMaxBn == 0 ? 1 : lMaxBn);
                pOccGraphStruct.BedOcc = lOcc;
            }
            else
            {
                pOccGraphStruct.BedOcc = 0.00M;
            }
            mRefreshCalculateViewData = pOccGraphStruct;
        }

        /// <summary>
        /// This function returns the data required to generate the Occupancy Graph Grid
        /// </summary>
        /// <param name="pStartDate">The start date in the grid</param>
        /// <param name="pEndDate">The end date in the grid</param>
        /// <param name="pOccGraphStruct">The selected filters</param>
        public static OccGraphReportData GetOccGraphData(DateTime pStartDate, DateTime pEndDate, OccGraphStruct pOccGraphStruct)
        {
            // Truncates both dates and moves the end to the last second of its day, as
            // CalcOccupancyGraph does, so the item count equals the number of calendar days.
            pStartDate = pStartDate.Date;
            pEndDate = pEndDate.Date;
            pEndDate = pEndDate.AddDays(1);
            pEndDate = pEndDate.AddSeconds(-1);
            OccGraphReportData returnOccData = new OccGraphReportData();

            OccItem[] lCalcItemArray = new OccItem[(pEndDate - pStartDate).Days+1];
            string lSqlString, lTransSQLString;

            int lIndex = 0;
            DateTime lDate = pStartDate.Date;
            string getOccFilterStr, getOccTransFilterStr;
            int lMaxRooms;
            int lMaxPax;

            // Filter strings are built once before the loop, and getTotalRooms gives the starting
            // capacity used for every day.
            getOccFilterStr = getResSQLString(pOccGraphStruct.ProductTypes, pOccGraphStruct);
            getOccTransFilterStr = getTransSQLString(pOccGraphStruct.ProductTypes, pOccGraphStruct);

            getTotalRooms(out lMaxRooms, out lMaxPax, pOccGraphStruct.ProductTypes, pOccGraphStruct);
            try
            {
                for (int i = 0; i < lCalcItemArray.Length; i++)
                {
                    // Same revenue query and inline reservation filter as in getOccInfo. Keep the
                    // two copies in step when a filter changes.
                    lTransSQLString = "SELECT SUM(Amount)" + (pOccGraphStruct.IncludingTax ? "" : " - SUM(Tax1)") + " FROM SdTransactions (NOLOCK) WHERE Cancel_TransactionID IS NULL AND DateEffective=@Date" +
                                    " AND ProductID IS NOT NULL AND ReservationID IS NOT NULL";
                    string lWhereStr = string.Empty;
                    if (pOccGraphStruct.Nationality > -1) { lWhereStr += " SdReservations.ContactID IN (SELECT ContactID FROM " + SdlCache.GetSharedTableName("SdContacts") + " (NOLOCK) LEFT OUTER JOIN " + SdlCache.GetSharedTableName("SlCountries") + " (NOLOCK) ON " + SdlCache.GetSharedTableName("SdContacts") + ".CountryID = " + SdlCache.GetSharedTableName("SlCountries") + ".CountryID WHERE " + SdlCache.GetSharedTableName("SdContacts") + ".CountryID = " + pOccGraphStruct.Nationality.ToString() + " )"; }
                    if (pOccGraphStruct.Type > -1) { if (!string.IsNullOrEmpty(lWhereStr)) { lWhereStr += " AND"; } lWhereStr += " SdReservations.ReservationTypeID = " + pOccGraphStruct.Type.ToString(); }
                    if (pOccGraphStruct.ReservationStatus > -1) { if (!string.IsNullOrEmpty(lWhereStr)) { lWhereStr += " AND"; } lWhereStr += " SdReservations.ReservationStatusID = " + pOccGraphStruct.ReservationStatus.ToString(); }
                    if (pOccGraphStruct.ResText1 > -1) { if (!string.IsNullOrEmpty(lWhereStr)) { lWhereStr += " AND"; } lWhereStr += " SdReservations.ContactID IN (SELECT ContactID FROM " + SdlCache.GetSharedTableName("SdContacts") + " (NOLOCK) LEFT OUTER JOIN SdlMarketCategories (NOLOCK) ON " + SdlCache.GetSharedTableName("SdContacts") + ".MarketCategoryID = SdlMarketCategories.MarketCategoryID WHERE " + SdlCache.GetSharedTableName("SdContacts") + ".MarketCategoryID= " + pOccGraphStruct.ResText1.ToString() + " )"; }
                    if (pOccGraphStruct.BusSource > -1) { if (!string.IsNullOrEmpty(lWhereStr)) { lWhereStr += " AND"; } lWhereStr += " SdReservations.ReferalID = " + pOccGraphStruct.BusSource.ToString(); }
                    if (pOccGraphStruct.BookedBy != -1) { if (!string.IsNullOrEmpty(lWhereStr)) { lWhereStr += " AND"; } if (pOccGraphStruct.BookedBy > -1) { lWhereStr += " SdReservations.Other_AccountID = " + pOccGraphStruct.BookedBy.ToString(); } else { lWhereStr += " SdReservations.Other_AccountID IS NULL"; } }
                    if (pOccGraphStruct.PayResp != -1) { if (!string.IsNullOrEmpty(lWhereStr)) { lWhereStr += " AND"; } if (pOccGraphStruct.PayResp > -1) { lWhereStr += " SdReservations.Agent_AccountID = " + pOccGraphStruct.PayResp.ToString(); } else { lWhereStr += " SdReservations.Agent_AccountID IS NULL"; } } 

                    if (!string.IsNullOrEmpty(lWhereStr)) { lTransSQLString += " AND ReservationID IN (SELECT ReservationID FROM SdReservations WITH (NOLOCK) WHERE " + lWhereStr + ")"; }

                    lTransSQLString += getOccTransFilterStr;

                    // Same reservation query as in getOccInfo, including columns 5 and 6 only when
                    // complimentary stays are excluded.
                    lSqlString = " SELECT COUNT(*),SUM(SdReservations.Adults),SUM(SdReservations.Child1),SUM(SdReservations.Child2),SUM(SdReservations.Child3)";

                    if (!pOccGraphStruct.Complimentary)
                    {
                        lSqlString = lSqlString + ",(SELECT COUNT(*)" +
                                    " FROM SdReservations AS subR (NOLOCK)" +
                                    " WHERE ((subR.DateDepart>@Date AND subR.DateArrival<=@Date) OR (subR.DateDepart=@Date AND subR.DateArrival=@Date)) AND subR.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND subR.VenueID=" + SdlCache.ActiveVenue.VenueID + " AND subR.NoShow=" + DatabaseHandler.SQLBoolean(false) + " AND subR.ReservationStatusID<>" + (int)ResStatus.Cancelled + "" + getOccFilterStr.Replace("SdReservations.", "subR.") + " AND subR.ReservationTypeID IN (SELECT SdlReservationTypes.ReservationTypeID FROM SdlReservationTypes (NOLOCK) WHERE SdlReservationTypes.IsComplimentary=" + DatabaseHandler.SQLBoolean(true) + " AND SdlReservationTypes.IsActive=" + DatabaseHandler.SQLBoolean(true) + ")" +
                                    "),(SELECT SUM(maxBN) FROM (SELECT (SELECT MaxPax FROM SdlProductTypes (NOLOCK) WHERE ProductTypeID = (SELECT p.ProductTypeID FROM SdlProducts AS p (NOLOCK) WHERE p.ProductID = subR.ProductID)) AS maxBN" +
                                    "  FROM SdReservations AS subR (NOLOCK)" +
                                    " WHERE ((subR.DateDepart>@Date AND subR.DateArrival<=@Date) OR (subR.DateDepart=@Date AND subR.DateArrival=@Date)) AND subR.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND subR.VenueID=" + SdlCache.ActiveVenue.VenueID + " AND subR.NoShow=" + DatabaseHandler.SQLBoolean(false) + " AND subR.ReservationStatusID<>" + (int)ResStatus.Cancelled + "" + getOccFilterStr.Replace("SdReservations.", "subR.") +
                                    " AND subR.ReservationTypeID IN (SELECT SdlReservationTypes.ReservationTypeID FROM SdlReservationTypes (NOLOCK) WHERE SdlReservationTypes.IsComplimentary=" + DatabaseHandler.SQLBoolean(true) + " AND SdlReservationTypes.IsActive=" + DatabaseHandler.SQLBoolean(true) + ")) AS bedsData)";
                    }

                    lSqlString = lSqlString +
                                " FROM SdReservations (NOLOCK)" +
                                " WHERE ((SdReservations.DateDepart>@Date AND SdReservations.DateArrival<=@Date) OR (SdReservations.DateDepart=@Date AND SdReservations.DateArrival=@Date)) AND SdReservations.VenueID=" + SdlCache.ActiveVenue.VenueID +
                                " AND SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND SdReservations.ReservationStatusID<>" + (int)ResStatus.Cancelled + " AND SdReservations.NoShow=" + DatabaseHandler.SQLBoolean(false) +
                                " AND (SdReservations.ProductID IN (SELECT ProductID FROM SdlProducts WHERE ProductTypeID in (SELECT ProductTypeID FROM SdlProductTypes WHERE SdlProductTypes.IsConferenceRoom =" + DatabaseHandler.SQLBoolean(false) + "))) AND SdReservations.Is24Hours=" + DatabaseHandler.SQLBoolean(true) + getOccFilterStr;
                    if (!pOccGraphStruct.Complimentary)
                    {
                        lSqlString = lSqlString + " AND SdReservations.ReservationTypeID IN (SELECT SdlReservationTypes.ReservationTypeID FROM SdlReservationTypes (NOLOCK) WHERE SdlReservationTypes.IsComplimentary=" + DatabaseHandler.SQLBoolean(false) + " AND SdlReservationTypes.IsActive=" + DatabaseHandler.SQLBoolean(true) + ")";
                    }

                    lSqlString = lSqlString + " GROUP BY SdReservations.IsActive,SdReservations.VenueID";

                    List<DBParam> lDBParams = new List<DBParam>();
                    DBParam lDBParam = default(DBParam);
                    lDBParam.Name = "@Date";
                    lDBParam.DBType = DbType.DateTime;
                    // pStartDate is already truncated, so each @Date is midnight of day i.
                    lDBParam.Value = lDate.AddDays(i);
                    lDBParams.Add(lDBParam);
                    
                    DataTable dt = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(lSqlString, lDBParams));
                    DataTable lDTChildren = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(lTransSQLString, lDBParams));
                    
                    // Defaults kept for days whose queries return no rows: zero counts and full
                    // capacity.
                    lCalcItemArray[lIndex].mRooms = 0;
                    lCalcItemArray[lIndex].mAdults = 0;
                    lCalcItemArray[lIndex].mChild1 = 0;
                    lCalcItemArray[lIndex].mChild2 = 0;
                    lCalcItemArray[lIndex].mChild3 = 0;
                    lCalcItemArray[lIndex].mAccValue = 0;
                    lCalcItemArray[lIndex].mMaxRooms = lMaxRooms;
                    lCalcItemArray[lIndex].mMaxPax = lMaxPax;

                    if (dt.Rows.Count > 0)
                    {
                        foreach (System.Data.DataRow lDataRow in dt.Rows)
                        {
                            lCalcItemArray[lIndex].mRooms = Utils.SQLObjectGetId(lDataRow[0]) == -1 ? 0 : System.Convert.ToInt32(lDataRow[0]);
                            lCalcItemArray[lIndex].mAdults = Utils.SQLObjectGetId(lDataRow[1]) == -1 ? 0 : System.Convert.ToInt32(lDataRow[1]);
                            lCalcItemArray[lIndex].mChild1 = Utils.SQLObjectGetId(lDataRow[2]) == -1 ? 0 : System.Convert.ToInt32(lDataRow[2]);
                            lCalcItemArray[lIndex].mChild2 = Utils.SQLObjectGetId(lDataRow[3]) == -1 ? 0 : System.Convert.ToInt32(lDataRow[3]);
                            lCalcItemArray[lIndex].mChild3 = Utils.SQLObjectGetId(lDataRow[4]) == -1? 0 : System.Convert.ToInt32(lDataRow[4]);
                            // Takes complimentary stays out of the day's capacity, as in
                            // getOccInfo.
                            lCalcItemArray[lIndex].mMaxRooms = lMaxRooms - (pOccGraphStruct.Complimentary ? 0 : Utils.SQLObjectGetId(lDataRow[5]) == -1 ? 0 : System.Convert.ToInt32(lDataRow[5]));
                            lCalcItemArray[lIndex].mMaxPax = lMaxPax - (pOccGraphStruct.Complimentary ? 0 : Utils.SQLObjectGetId(lDataRow[6]) == -1 ? 0 : System.Convert.ToInt32(lDataRow[6]));
                        }
                    }
                    if (lDTChildren.Rows.Count>0)
                    {
                        foreach (System.Data.DataRow lDataRow in lDTChildren.Rows)
                        {
                            lCalcItemArray[lIndex].mAccValue = Utils.SQLObjectGetDecimal(lDataRow[0]);
                        }
                    }

                    lIndex++;
                }

                // The three lists are parallel, each holding one entry per day in date order
                // starting from pStartDate.
                List<OccGraphTableItem> lOccTableItems = new List<OccGraphTableItem>();
                List<OccGraphItem> lOccItemList = new List<OccGraphItem>();
                List<OccGraphItem> lOccBedItemList = new List<OccGraphItem>();
                for (int i = 0; i < lCalcItemArray.Length; i++)
                {
                    int lAdults = lCalcItemArray[i].mAdults;
                    int lChildren = lCalcItemArray[i].mChild1 + lCalcItemArray[i].mChild2 + lCalcItemArray[i].mChild3;
                    int lBeds = lAdults + lChildren;

                    OccGraphTableItem lOccTableItem = new OccGraphTableItem();
                    lDate = pStartDate.AddDays(i);
                    // Dates in the table are formatted as day/month/year with a four-digit year.
                    lOccTableItem.Date = lDate.ToString("dd/MM/yyyy");
                    lOccTableItem.RoomNights = lCalcItemArray[i].mRooms;
                    lOccTableItem.BedNights = lCalcItemArray[i].mAdults + lCalcItemArray[i].mChild1 + lCalcItemArray[i].mChild2 + lCalcItemArray[i].mChild3;
                    lOccTableItem.AdultsPerNight = lCalcItemArray[i].mAdults;
                    lOccTableItem.Child1PerNight = lCalcItemArray[i].mChild1;
                    lOccTableItem.Child2PerNight = lCalcItemArray[i].mChild2;
                    lOccTableItem.Child3PerNight = lCalcItemArray[i].mChild3;
                    // Example: 9 rooms sold against a day capacity of 18 gives "50.00". A zero
                    // capacity is replaced by 1, so a day with sales but no capacity shows the raw
                    // count times 100.
                    lOccTableItem.RoomNightsPerc = ((double)lCalcItemArray[i].mRooms / (double)(lCalcItemArray[i].mMaxRooms == 0 ? 1 : lCalcItemArray[i].mMaxRooms) * 100).ToString("0.00");
                    lOccTableItem.BedNightsPerc = ((double)lBeds / (double)(lCalcItemArray[i].mMaxPax == 0 ? 1 : lCalcItemArray[i].mMaxPax) * 100).ToString("0.00");
                    lOccTableItem.AccValue = lCalcItemArray[i].mAccValue;
                    // Unlike viewOccDetails, the table reports each day's capacity after
                    // complimentary stays are taken out.
                    lOccTableItem.TotalRooms = lCalcItemArray[i].mMaxRooms;
                    lOccTableItem.TotalPax = lCalcItemArray[i].mMaxPax;
                    lOccTableItems.Add(lOccTableItem);

                    OccGraphItem lOccRoomItem = new OccGraphItem();
                    OccGraphItem lOccBedItem = new OccGraphItem();
                    lOccRoomItem.Date = pStartDate.AddDays(i);
                    // The graph points keep the unrounded double values; only the table receives
                    // strings rounded to two decimals.
                    lOccRoomItem.OccupancyPercentage = ((double)lCalcItemArray[i].mRooms / (double)(lCalcItemArray[i].mMaxRooms == 0 ? 1 : lCalcItemArray[i].mMaxRooms) * 100);
                    lOccBedItem.Date = pStartDate.AddDays(i);
                    lOccBedItem.OccupancyPercentage = ((double)lBeds / (double)(lCalcItemArray[i].mMaxPax == 0 ? 1 : lCalcItemArray[i].mMaxPax) * 100);
                    lOccItemList.Add(lOccRoomItem);
                    lOccBedItemList.Add(lOccBedItem);
                }
                returnOccData.TableItems=lOccTableItems;
                returnOccData.RoomItems=lOccItemList;
                returnOccData.BedItems=lOccBedItemList;
            }
            catch (Exception lEx)
            {
                // Wraps any failure in a plain Exception with the original kept as InnerException,
                // as getOccInfo does.
                throw new Exception(lEx.Message, lEx);
            }
            // Only reached on success; the lists are all set inside the try block.
            return returnOccData;
        }
    }
}
