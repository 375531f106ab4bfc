/*
 * Builds reservation-list reports through one shared path: each public report fills a Selection,
 * mostly through select, which grouped and account extend, then sets grouping and conditions and
 * passes it to List. List composes a single SQL query over SdReservations and the main contact,
 * then writes a ClosedXML sheet. The sheet has optional group headings, one row per reservation,
 * optional transaction rows, group totals and a grand total, and is converted into the Report.
 * Period and List are also used by the other report classes with selections they build themselves.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.Linq;
using SdlUtils;
using SdlUtils.Enums;
using TorteBex.ReportConverter;

namespace TorteBex.Reservations
{
    public class ReservationBy
    {
        /// <summary>What a list of reservations shows: which reservations, grouped how, with which further columns and totals.</summary>
        internal class Selection
        {
            /// <summary>
            /// Used as the sheet name, the optional header above the list and the report title.
            /// </summary>
            public string Title = "";
            /// <summary>
            /// Lines handed to the converter with the report; select adds three, and callers may
            /// add or insert more.
            /// </summary>
            public List<string> Description = new List<string>();
            /// <summary>
            /// Start and end reach Period as whole days, so times of day are dropped; they also go
            /// to the converter.
            /// </summary>
            public DateTime StartDate;
            public DateTime EndDate;
            /// <summary>The column the period is on (e.g. "R.DateArrival"); "" for the reservations staying in the period; null for no period.</summary>
            public string DateColumn = "";
            /// <summary>Further conditions on R (SdReservations) and C (its main contact), each starting with " AND".</summary>
            public string Where = "";
            /// <summary>The SQL of the name the reservations are grouped under; null for one list.</summary>
            public string GroupBy;
            /// <summary>Further columns: heading, SQL, heading, SQL, …</summary>
            public string[] Extras = new string[0];
            /// <summary>Only the reservations whose transactions leave a balance.</summary>
            public bool BalancesOnly;
            /// <summary>Each reservation's transactions listed under it.</summary>
            public bool Transactions;
            /// <summary>A group booking shows as its master room, with the transactions of all its rooms.</summary>
            public bool GroupMasters;
            /// <summary>
            /// When false, List adds "R.IsConference = 0".
            /// </summary>
            public bool InclConference;
            /// <summary>
            /// When false, List drops the cancelled status; ISNULL keeps reservations that have no
            /// status.
            /// </summary>
            public bool InclCancelled;
            /// <summary>The title written above the list (the Excel file of a report).</summary>
            public bool ExcelHeader;
            /// <summary>Read from the reporting server's database (appSetting ReportServerDatabase; empty for the program's own).</summary>
            public bool UseRepServer;
            /// <summary>The sheet written.</summary>
            public ClosedXML Excel;
        }

        #region Reports

        public Report ReservationByStatusReport(DateTime pStartDate, DateTime pEndDate, int pReservationStatus, ReservationByStruct pReservationByStruct)
        {
            // The status description groups the rows, and a pReservationStatus of 0 or less leaves
            // all statuses in.
            Selection lSelection = select("Reservations by Status", "status", pStartDate, pEndDate, pReservationByStruct, false);
            lSelection.GroupBy = "(SELECT S.Description FROM SdlReservationStatuses S WITH (NOLOCK) WHERE S.ReservationStatusID = R.ReservationStatusID)";
            lSelection.Where = pReservationStatus > 0 ? " AND R.ReservationStatusID = " + pReservationStatus : "";
            // The "|=" means choosing the cancelled status pulls in cancelled reservations even
            // where the struct leaves them out, since List would otherwise return none.
            lSelection.InclCancelled |= pReservationStatus == (int)ResStatus.Cancelled;
            return List(lSelection);
        }

        public Report ReservationByVoucherReport(DateTime pStartDate, DateTime pEndDate, string pVoucher, ReservationByStruct pReservationByStruct)
        {
            Selection lSelection = select("Reservations by Voucher", "voucher", pStartDate, pEndDate, pReservationByStruct, false);
            lSelection.GroupBy = "R.Voucher";
            // An empty voucher selects every reservation with any non-blank voucher; otherwise
            // only an exact match, quoted through SQLString.
            lSelection.Where = String.IsNullOrEmpty(pVoucher) ? " AND ISNULL(R.Voucher, '') <> ''" : " AND R.Voucher = " + SBase.Utils.SQLString(pVoucher);
            return List(lSelection);
        }

        public Report ReservationListReport(DateTime pStartDate, DateTime pEndDate, ReservationByStruct pReservationByStruct)
        {
            // GroupBy stays null, so List writes one list with no group headings or group totals,
            // and the empty pBy leaves "grouped by" out of the description.
            return List(select("Reservation List", "", pStartDate, pEndDate, pReservationByStruct, false));
        }

        public Report ReservationByRateReport(DateTime pStartDate, DateTime pEndDate, int pSelectedRate, ReservationByStruct pReservationByStruct)
        {
            // Grouped by the rate name; a pSelectedRate above 0 restricts the list to that rate.
            return List(grouped("Reservations by Rate", "rate", pStartDate, pEndDate, pReservationByStruct, false, "R.RateNameID", pSelectedRate, "SdlRateNames", "RateNameID"));
        }

        public Report ReservationByReasonReport(DateTime pStartDate, DateTime pEndDate, int pResReason, ReservationByStruct pReservationByStruct)
        {
            return List(grouped("Reservations by Reservation Reason", "reservation reason", pStartDate, pEndDate, pReservationByStruct, false, "R.ReservationReasonID", pResReason, "SdlReservationReasons", "ReservationReasonID"));
        }

        /// <summary>The reservations that came from the venue's own website (its channel on the hub that is its own website).</summary>
        public Report OwnWebsiteReport(DateTime pStartDate, DateTime pEndDate, ReservationByStruct pReservationByStruct)
        {
            Selection lSelection = select("Reservations by Own Website", "", pStartDate, pEndDate, pReservationByStruct, false);
            // Reads the distinct channel IDs used by any reservation and keeps the ones
            // IsOwnWebsiteChannel accepts.
            List<int> lChannels = HelperClass.GetDataSetTable(HelperClass.GetDataSet1("SELECT DISTINCT ChannelID FROM SdReservations WITH (NOLOCK) WHERE ChannelID IS NOT NULL", ""))
                                             .Rows.Cast<DataRow>().Select(R => SdlData.GetInt(R, "ChannelID")).Where(SdlCache.IsOwnWebsiteChannel).ToList();
            // Insert(0) puts this line ahead of the three select wrote.
            lSelection.Description.Insert(0, "This report selects all reservations made on own website.");
            // With no own-website channel the IN list holds -1 rather than nothing, since an empty
            // IN list is not valid SQL.
            lSelection.Where = " AND R.ChannelID IN (" + (lChannels.Count > 0 ? String.Join(",", lChannels.Select(C => C.ToString()).ToArray()) : "-1") + ")";
            return List(lSelection);
        }

        /// <summary>The reservations by the employee (user) who made them, or where pCreatedEmployee is false who last changed them.</summary>
        public Report ReservationByEmployeeReport(DateTime pStartDate, DateTime pEndDate, int pEmployee, bool pCreatedEmployee, ReservationByStruct pResEmployeeStruct)
        {
            // The same column drives both the grouping and the filter, so created and changed
            // reports stay consistent.
            string lColumn = pCreatedEmployee ? "R.CreatedUserID" : "R.ChangedUserID";
            Selection lSelection = select("Reservations by Employee", "employee", pStartDate, pEndDate, pResEmployeeStruct, false);
            lSelection.GroupBy = "(SELECT U.Firstname + ' ' + U.Lastname FROM SdUsers U WITH (NOLOCK) WHERE U.UserID = " + lColumn + ")";
            // A pEmployee of 0 or less lists all users' reservations.
            lSelection.Where = pEmployee > 0 ? " AND " + lColumn + " = " + pEmployee : "";
            return List(lSelection);
        }

        /// <summary>The reservations by the nationality (country) of their main contact.</summary>
        public Report ReservationByNationalityReport(DateTime pStartDate, DateTime pEndDate, int pNationality, bool pUseRepServer, ReservationByStruct pReservationByStruct)
        {
            // C is the LEFT JOINed main contact, and the country table name comes from SdlCache as
            // a shared table.
            return List(grouped("Reservations by Nationality", "nationality", pStartDate, pEndDate, pReservationByStruct, pUseRepServer, "C.CountryID", pNationality, SdlCache.GetSharedTableName("SlCountries"), "CountryID"));
        }

        public Report ReservationByBusinessSourceReport(DateTime pStartDate, DateTime pEndDate, int pBusSource, bool pUseRepServer, ReservationByStruct pReservationByStruct)
        {
            return List(grouped("Reservations by Business Source", "business source", pStartDate, pEndDate, pReservationByStruct, pUseRepServer, "R.ReferalID", pBusSource, "SdlReferals", "ReferalID"));
        }

        /// <summary>The reservations by the venue's first reservation text (the reservation's market category).</summary>
        public Report ReservationByResText1Report(DateTime pStartDate, DateTime pEndDate, int pResText1, bool pUseRepServer, ReservationByStruct pReservationByStruct)
        {
            // Same fallback label as the pax list, used in the title and in the description's
            // "grouped by".
            string lText = SdlCache.ActiveVenue.ReservationText1.Trim().Length > 0 ? SdlCache.ActiveVenue.ReservationText1.Trim() : "Market Category";
            return List(grouped("Reservations by " + lText, lText, pStartDate, pEndDate, pReservationByStruct, pUseRepServer, "R.MarketCategoryID", pResText1, "SdlMarketCategories", "MarketCategoryID"));
        }

        public Report ReservationByRoomReport(DateTime pStartDate, DateTime pEndDate, int pRoom, bool pUseRepServer, ReservationByStruct pReservationByStruct)
        {
            return List(grouped("Reservations by Room", "room", pStartDate, pEndDate, pReservationByStruct, pUseRepServer, "R.ProductID", pRoom, "SdlProducts", "ProductID"));
        }

        public Report ReservationByRoomTypeReport(DateTime pStartDate, DateTime pEndDate, int pRoomType, bool pUseRepServer, ReservationByStruct pReservationByStruct)
        {
            // The room type is not on the reservation, so this subquery stands in for a column in
            // both the grouping lookup and the filter.
            string lType = "(SELECT P.ProductTypeID FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductID = R.ProductID)";
            return List(grouped("Reservations by Room Type", "room type", pStartDate, pEndDate, pReservationByStruct, pUseRepServer, lType, pRoomType, "SdlProductTypes", "ProductTypeID"));
        }

        /// <summary>The reservations by reservation type; the complimentary types only where pIncCompTypes.</summary>
        public Report ReservationByTypeReport(DateTime pStartDate, DateTime pEndDate, int pType, bool pUseRepServer, bool pIncCompTypes, ReservationByStruct pReservationByStruct)
        {
            Selection lSelection = grouped("Reservations by Type", "type", pStartDate, pEndDate, pReservationByStruct, pUseRepServer, "R.ReservationTypeID", pType, "SdlReservationTypes", "ReservationTypeID");
            if (!pIncCompTypes)
            {
                // Appended after grouped's Where so a chosen type still applies. ISNULL matters
                // because a NULL type tested with NOT IN gives unknown and would drop reservations
                // that have no type.
                lSelection.Where += " AND ISNULL(R.ReservationTypeID, 0) NOT IN (SELECT T.ReservationTypeID FROM SdlReservationTypes T WITH (NOLOCK) WHERE T.IsComplimentary = 1)";
            }
            return List(lSelection);
        }

        /// <summary>The reservations by the province of the main contact's postal address, in a country (all where 0 or less), one province (SlProvinces) where pProvince is above 0.</summary>
        public Report ReservationByProvinceReport(DateTime pStartDate, DateTime pEndDate, int pCountry, int pProvince, bool pUseRepServer, ReservationByStruct pReservationByStruct)
        {
            Selection lSelection = select("Reservations by Province / State", "province or state", pStartDate, pEndDate, pReservationByStruct, pUseRepServer);
            // Groups by the address text itself, not by a province ID.
            lSelection.GroupBy = "C.AddressPostalProv";
            // The country and province conditions combine, and either is skipped at 0 or less. A
            // chosen province matches when the contact's province text equals that province's
            // Name.
            lSelection.Where = (pCountry > 0 ? " AND C.AddressPostalCntryID = " + pCountry : "") +
                               (pProvince > 0 ? " AND C.AddressPostalProv = (SELECT P.Name FROM " + SdlCache.GetSharedTableName("SlProvinces") + " P WITH (NOLOCK) WHERE P.ProvinceID = " + pProvince + ")" : "");
            return List(lSelection);
        }

        /// <summary>The reservations by who booked them (Other_AccountID): all, the guests themselves (no account), or the accounts (one where pBookedBy is above 0).</summary>
        public Report ReservationByBookedByReport(DateTime pStartDate, DateTime pEndDate, int pBookedBy, bool pUseRepServer, bool pAll, bool pAccount, bool pCompany, bool pGuest, ReservationByStruct pResBookedByStruct)
        {
            // Account and company collapse into one accounts flag.
            return List(account("Reservations by Booked By", "booked by", "R.Other_AccountID", pStartDate, pEndDate, pBookedBy, pUseRepServer, pAll, pAccount || pCompany, pGuest, pResBookedByStruct));
        }

        /// <summary>The reservations by who pays them (Agent_AccountID): all, or the accounts (one where pBookedBy is above 0).</summary>
        public Report ReservationByPayResponsibilityReport(DateTime pStartDate, DateTime pEndDate, int pBookedBy, bool pUseRepServer, bool pAll, bool pAccount, bool pCompany, ReservationByStruct pResBookedByStruct)
        {
            // The guest flag is always false here, so only all or accounts apply.
            return List(account("Reservations by Payment Responsibility", "payment responsibility", "R.Agent_AccountID", pStartDate, pEndDate, pBookedBy, pUseRepServer, pAll, pAccount || pCompany, false, pResBookedByStruct));
        }

        #endregion

        #region The list

        /// <summary>
        /// The reservations of the selection (conferences and cancelled ones left out unless asked for), by group, arrival and folio:
        /// guest, room, stay, pax and status, the further columns, and the totals of their transactions (charges, payments, balance),
        /// with totals per group and for all.
        /// </summary>
        internal static Report List(Selection pSelection)
        {
            // With GroupMasters the set covers the master and every room pointing to it through
            // Group_ReservationID, so the sums cover the whole group; otherwise just the row's own
            // ID.
            string lSet = pSelection.GroupMasters ? "SELECT G.ReservationID FROM SdReservations G WITH (NOLOCK) WHERE G.ReservationID = R.ReservationID OR G.Group_ReservationID = R.ReservationID" : "R.ReservationID";
            // Left open after "IS " so it can be closed twice: "NULL" sums charges (no payment
            // type), "NOT NULL" sums payments. Cancelled transactions are excluded and ISNULL
            // turns no transactions into 0.
            string lSum = "ISNULL((SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) WHERE T.ReservationID IN (" + lSet + ") AND T.Cancel_TransactionID IS NULL AND T.PaymentTypeID IS ";
            // Each guest count is null-checked, so one missing child column doesn't null the pax.
            // Without GroupBy the column is an empty string, so the select list keeps the same
            // shape.
            string lSQL = "SELECT R.ReservationID, R.ProductID, R.DateArrival, R.DateDepart, ISNULL(R.Adults, 0) + ISNULL(R.Child1, 0) + ISNULL(R.Child2, 0) + ISNULL(R.Child3, 0) AS Pax, " +
                          "R.ReservationStatusID, R.GroupName, C.Firstname, C.Lastname, " + lSum + "NULL), 0) AS Charges, " + lSum + "NOT NULL), 0) AS Payments, " +
                          (pSelection.GroupBy ?? "''") + " AS GroupBy";
            // Odd indices hold the SQL, aliased by index: Extras
            // {"Group","R.GroupName","Remarks","R.Remarks"} gives Extra1 and Extra3, which the row
            // loop reads back with the same i.
            for (int i = 1; i < pSelection.Extras.Length; i += 2)
            {
                lSQL += ", " + pSelection.Extras[i] + " AS Extra" + i;
            }
            // Ordering by GroupBy first keeps each group's rows together, which the change test in
            // the loop relies on; unordered, a group would start again with its own heading and
            // totals. With GroupMasters only rows that are no group member, or are their own
            // master, remain.
            lSQL += " FROM SdReservations R WITH (NOLOCK) LEFT JOIN " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) ON C.ContactID = R.ContactID " +
                    "WHERE R.VenueID = " + SdlCache.ActiveVenue.VenueID + Period(pSelection.DateColumn, pSelection.StartDate, pSelection.EndDate) + pSelection.Where +
                    (pSelection.InclConference ? "" : " AND R.IsConference = 0") + (pSelection.InclCancelled ? "" : " AND ISNULL(R.ReservationStatusID, 0) <> " + (int)ResStatus.Cancelled) +
                    (pSelection.GroupMasters ? " AND (R.Group_ReservationID IS NULL OR R.Group_ReservationID = R.ReservationID)" : "") +
                    " ORDER BY " + (pSelection.GroupBy == null ? "" : "GroupBy, ") + "R.DateArrival, R.ReservationID";
            // A missing ReportServerDatabase setting becomes "", the program's own database.
            DataTable lReservations = HelperClass.GetDataSetTable(HelperClass.GetDataSet1(lSQL, pSelection.UseRepServer ? ConfigurationManager.AppSettings["ReportServerDatabase"] ?? "" : ""));

            // The sheet is stored on the selection so a caller can take its bytes after List
            // returns.
            ClosedXML lExcelView = pSelection.Excel = new ClosedXML(pSelection.Title);
            int lRow = pSelection.ExcelHeader ? lExcelView.setHeader(pSelection.Title) : 1;
            List<string> lHeaders = new List<string>() { "Folio", "Guest", "Room", "Arrival", "Departure", "Nights", "Pax", "Status" };
            for (int i = 0; i < pSelection.Extras.Length; i += 2)
            {
                lHeaders.Add(pSelection.Extras[i]);
            }
            // The 1-based column of Charges, taken before the amount headings go in: eight base
            // columns plus two extras gives Charges 11, Payments 12, Balance 13.
            int lAmountCol = lHeaders.Count + 1;
            lHeaders.AddRange(new[] { "Charges", "Payments", "Balance" });
            lExcelView.setColumnHeaders(lRow++, lHeaders.ToArray());
            // Columns 4 and 5 are Arrival and Departure.
            lExcelView.setColFormat(4, "dd/MM/yyyy");
            lExcelView.setColFormat(5, "dd/MM/yyyy");
            for (int c = lAmountCol; c < lAmountCol + 3; c++)
            {
                lExcelView.setColFormat(c, lExcelView.getCurrencyFormat());
            }

            // Slot 0 counts reservations, then charges, payments and balance; lGroup is per group,
            // lAll for the grand total.
            decimal[] lGroup = new decimal[4], lAll = new decimal[4];
            string lGroupName = null;
            foreach (DataRow lReservation in lReservations.Rows)
            {
                decimal lCharges = SdlData.GetDecimal(lReservation, "Charges"), lPayments = SdlData.GetDecimal(lReservation, "Payments");
                // Skipped before the group test, so a group whose balances are all zero gets no
                // heading or total and isn't counted.
                if (pSelection.BalancesOnly && SdlCache.IsZero(lCharges + lPayments))
                {
                    continue;
                }
                // lGroupName stays null while GroupBy is null, so no headings appear and no group
                // total is written after the loop.
                if (pSelection.GroupBy != null && SdlData.GetString(lReservation, "GroupBy") != lGroupName)
                {
                    // The first group has nothing before it to total.
                    if (lGroupName != null)
                    {
                        lRow = totals(lExcelView, lRow, lAmountCol, "Total :", lGroup);
                    }
                    lGroupName = SdlData.GetString(lReservation, "GroupBy");
                    lGroup = new decimal[4];
                    lExcelView.setRowFontBold(lRow);
                    // An empty group name shows as "None".
                    lExcelView.setCellValue(lRow++, 1, lGroupName.Length > 0 ? lGroupName : "None");
                }
                int lReservationID = SdlData.GetInt(lReservation, "ReservationID");
                DateTime lArrival = SdlData.GetDate(lReservation, "DateArrival"), lDeparture = SdlData.GetDate(lReservation, "DateDepart");
                string lGuest = (SdlData.GetString(lReservation, "Firstname") + " " + SdlData.GetString(lReservation, "Lastname")).Trim();
                SdlReservationStatus lStatus = SdlCache.GetReservationStatus(SdlData.GetInt(lReservation, "ReservationStatusID"));
                // Without contact names the group name stands in for the guest. Nights count
                // calendar days: arriving the 3rd and departing the 5th gives 2.
                List<object> lValues = new List<object>() { lReservationID, lGuest.Length > 0 ? lGuest : SdlData.GetString(lReservation, "GroupName"), SdhProducts.GetProductName(SdlData.GetInt(lReservation, "ProductID")),
                                                            lArrival, lDeparture, (lDeparture.Date - lArrival.Date).Days, SdlData.GetInt(lReservation, "Pax"), lStatus == null ? "" : lStatus.Description };
                for (int i = 1; i < pSelection.Extras.Length; i += 2)
                {
                    // A DBNull extra becomes null so its cell stays empty.
                    lValues.Add(SdlData.Column(lReservation, "Extra" + i) == DBNull.Value ? null : lReservation["Extra" + i]);
                }
                // The balance is charges plus payments as their sums come from the query.
                lValues.AddRange(new object[] { lCharges, lPayments, lCharges + lPayments });
                lExcelView.setRowValues(lRow++, lValues.ToArray());
                // The leading 1 makes slot 0 a reservation count.
                decimal[] lAmounts = { 1, lCharges, lPayments, lCharges + lPayments };
                for (int i = 0; i < 4; i++)
                {
                    lGroup[i] += lAmounts[i];
                    lAll[i] += lAmounts[i];
                }
                if (pSelection.Transactions)
                {
                    // For a group master the transactions of the master and each of its rooms
                    // follow in ID order, matching the set its sums used.
                    IEnumerable<int> lRooms = pSelection.GroupMasters ? HelperClass.GetDataSetTable(HelperClass.GetDataSet1("SELECT ReservationID FROM SdReservations WITH (NOLOCK) WHERE ReservationID = " + lReservationID +
                                                                                                                           " OR Group_ReservationID = " + lReservationID + " ORDER BY ReservationID", "")).Rows.Cast<DataRow>().Select(R => SdlData.GetInt(R, "ReservationID"))
                                                                      : new[] { lReservationID };
                    foreach (int lRoomID in lRooms)
                    {
                        lRow = transactions(lExcelView, lRow, lAmountCol, lRoomID);
                    }
                }
            }
            if (lGroupName != null)
            {
                lRow = totals(lExcelView, lRow, lAmountCol, "Total :", lGroup);
            }
            // Written even when no row was listed, with 0 reservation(s); it starts one row
            // further down than the row totals returned.
            totals(lExcelView, lRow + 1, lAmountCol, "Grand Total :", lAll);
            lExcelView.adjustToContents();
            return Converter.ConvertFromExcel(lExcelView, pSelection.Title, pSelection.Description, pSelection.StartDate, pSelection.EndDate);
        }

        /// <summary>The SQL condition of a period on a column ("" for the reservations staying in it, null for none).</summary>
        internal static string Period(string pDateColumn, DateTime pStartDate, DateTime pEndDate)
        {
            // The end is the last second of pEndDate's day, so the whole end day counts.
            string lFrom = SqlDate(pStartDate.Date), lTo = SqlDate(pEndDate.Date.AddDays(1).AddSeconds(-1));
            // Null adds no condition, for selections that bring their own.
            if (pDateColumn == null)
            {
                return "";
            }
            // "Staying" means arriving by the end of the last day and departing after the first
            // day starts. For a period from the 10th to the 12th, a stay leaving on the 10th is
            // out and one arriving on the 12th is in.
            return pDateColumn.Length == 0 ? " AND R.DateArrival <= " + lTo + " AND R.DateDepart > " + lFrom : " AND " + pDateColumn + " >= " + lFrom + " AND " + pDateColumn + " <= " + lTo;
        }

        internal static string SqlDate(DateTime pDate)
        {
            // Invariant culture keeps the digits and separators fixed whatever culture the thread
            // runs under; the result is a quoted SQL literal.
            return "'" + pDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
        }

        #endregion

        #region Private

        private static Selection select(string pTitle, string pBy, DateTime pStartDate, DateTime pEndDate, ReservationByStruct pReservationByStruct, bool pUseRepServer)
        {
            Selection lSelection = new Selection() { Title = pTitle, StartDate = pStartDate, EndDate = pEndDate, InclCancelled = pReservationByStruct.InclCancelled, UseRepServer = pUseRepServer };
            // Arrival wins over departure, departure over created; with none set, "" selects the
            // reservations staying in the period.
            lSelection.DateColumn = pReservationByStruct.ByArrival ? "R.DateArrival" : pReservationByStruct.ByDeparture ? "R.DateDepart" : pReservationByStruct.ByCreated ? "R.DateCreated" : "";
            lSelection.Description.Add("This report selects all reservations" + (pBy.Length > 0 ? " grouped by " + pBy : "") + " that fall within the period selected and are related to reservations only.");
            // The verb follows the same order as the date column.
            lSelection.Description.Add("Both dates are inclusive: the reservations " + (pReservationByStruct.ByArrival ? "arriving" : pReservationByStruct.ByDeparture ? "departing" : pReservationByStruct.ByCreated ? "made" : "staying") +
                                       " on or within the dates selected are listed.");
            lSelection.Description.Add("The figures displayed reflect the totals of ALL transactions recorded on reservations selected.");
            return lSelection;
        }

        /// <summary>A selection grouped by the name of a lookup row (pTable's Name, or Description) that pColumn holds the ID of; one ID where pID is above 0.</summary>
        private static Selection grouped(string pTitle, string pBy, DateTime pStartDate, DateTime pEndDate, ReservationByStruct pReservationByStruct, bool pUseRepServer,
                                         string pColumn, int pID, string pTable, string pIDColumn)
        {
            Selection lSelection = select(pTitle, pBy, pStartDate, pEndDate, pReservationByStruct, pUseRepServer);
            // The lookup's Name becomes the group name, and pColumn may be a column or a subquery.
            lSelection.GroupBy = "(SELECT L.Name FROM " + pTable + " L WITH (NOLOCK) WHERE L." + pIDColumn + " = " + pColumn + ")";
            // An ID of 0 or less keeps all values.
            lSelection.Where = pID > 0 ? " AND " + pColumn + " = " + pID : "";
            return lSelection;
        }

        private static Selection account(string pTitle, string pBy, string pColumn, DateTime pStartDate, DateTime pEndDate, int pAccountID, bool pUseRepServer, bool pAll, bool pAccounts, bool pGuest,
                                         ReservationByStruct pReservationByStruct)
        {
            Selection lSelection = select(pTitle, pBy, pStartDate, pEndDate, pReservationByStruct, pUseRepServer);
            // Reservations without an account group under "Guest".
            lSelection.GroupBy = "ISNULL((SELECT A.Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " A WITH (NOLOCK) WHERE A.AccountID = " + pColumn + "), 'Guest')";
            // pAll overrides both flags, and guest wins when both are set; with neither, no
            // condition is added.
            if (!pAll && pGuest)
            {
                lSelection.Where = " AND " + pColumn + " IS NULL";
            }
            else if (!pAll && pAccounts)
            {
                // Without a chosen account, every reservation that has one is kept.
                lSelection.Where = pAccountID > 0 ? " AND " + pColumn + " = " + pAccountID : " AND " + pColumn + " IS NOT NULL";
            }
            return lSelection;
        }

        /// <summary>A reservation's transactions under it: date, what it is, and the amount under charges or payments.</summary>
        private static int transactions(ClosedXML pExcelView, int pRow, int pAmountCol, int pReservationID)
        {
            // Cancelled transactions are left out, as in List's sums, and the rest are ordered by
            // effective date, then ID.
            foreach (DataRow lTransaction in HelperClass.GetDataSetTable(HelperClass.GetDataSet1("SELECT DateEffective, ProductID, PaymentTypeID, ExpenseTypeID, Comments, Amount FROM SdTransactions WITH (NOLOCK) " +
                                                                                                 "WHERE ReservationID = " + pReservationID + " AND Cancel_TransactionID IS NULL ORDER BY DateEffective, TransactionID", "")).Rows)
            {
                int lPaymentTypeID = SdlData.GetInt(lTransaction, "PaymentTypeID");
                // The label is the payment type, else the product, else the expense type, else the
                // comments.
                string lWhat = lPaymentTypeID > 0 ? SdlCache.GetPaymentTypeName(lPaymentTypeID) : SdlData.GetInt(lTransaction, "ProductID") > 0 ? SdhProducts.GetProductName(SdlData.GetInt(lTransaction, "ProductID"))
                             : SdlData.GetInt(lTransaction, "ExpenseTypeID") > 0 ? SdlCache.GetExpenseTypeName(SdlData.GetInt(lTransaction, "ExpenseTypeID")) : SdlData.GetString(lTransaction, "Comments");
                // The leading null leaves the Folio column empty; the date goes in column 2 and
                // the label in column 3.
                pExcelView.setRowValues(pRow, null, SdlData.GetDate(lTransaction, "DateEffective"), lWhat);
                pExcelView.setCellFormat(pRow, 2, "dd/MM/yyyy");
                // Payments go in the Payments column, one right of Charges, and everything else in
                // Charges.
                pExcelView.setCellValue(pRow++, pAmountCol + (lPaymentTypeID > 0 ? 1 : 0), SdlData.GetDecimal(lTransaction, "Amount"));
            }
            return pRow;
        }

        private static int totals(ClosedXML pExcelView, int pRow, int pAmountCol, string pText, decimal[] pAmounts)
        {
            pExcelView.setRowFontBold(pRow);
            // The text goes in the first column and the count, such as "3 reservation(s)", in the
            // second.
            pExcelView.setRowValues(pRow, pText, pAmounts[0] + " reservation(s)");
            for (int i = 1; i < 4; i++)
            {
                // Slots 1 to 3 go in Charges, Payments and Balance.
                pExcelView.setCellValue(pRow, pAmountCol + i - 1, pAmounts[i]);
            }
            // Skips a row, leaving a blank line after the totals.
            return pRow + 2;
        }

        #endregion
    }
}
