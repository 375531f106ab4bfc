using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using DatabaseHandlers;
using SdlUtils;
using TorteBex.ReportConverter;

namespace TorteBex.Transactions
{
    /// <summary>
    /// The transactions the user chose to see (kinds, the date they are taken on, one user's), and the list of transactions
    /// that the other transaction reports show their selections with.
    /// </summary>
    public class UserSelected
    {
        /// <summary>The user's choice: which kinds of transactions (all where none is chosen), on the date captured instead of effective, one user's (all where 0 or less), cancelled ones too.</summary>
        public struct UserSelectedStruct
        {
            public bool mProducts;
            public bool mLevies;
            public bool mExpenses;
            public bool mPayments;
            public bool mByDateCreated;
            public int mUserID;
            public bool mInclCancelled;
        }

        /// <summary>What a list of transactions (T, SdTransactions) shows.</summary>
        internal class Listing
        {
            public string Title = "";
            public List<string> Description = new List<string>();
            public DateTime StartDate;
            public DateTime EndDate;
            /// <summary>The column the period is on; from the start of time where StartDate is DateTime.MinValue.</summary>
            public string DateColumn = "T.DateEffective";
            /// <summary>Further conditions on T, each starting with " AND".</summary>
            public string Where = "";
            /// <summary>The SQL of the name the lines are grouped under; null for their kind (products, levies, expenses, payments).</summary>
            public string GroupBy;
            /// <summary>Cancelled lines and those that reverse them too, in red and left out of the totals.</summary>
            public bool InclCancelled;
            /// <summary>Only the lines that reverse (cancel) others.</summary>
            public bool Reversals;
        }

        internal static readonly string[] kKinds = { "Products", "Levies", "Expenses", "Payments" };

        public Report GetUsersSelectedReport(DateTime pStartDate, DateTime pEndDate, UserSelectedStruct pUserInfo)
        {
            Listing lListing = new Listing() { Title = "User selected", StartDate = pStartDate, EndDate = pEndDate, InclCancelled = pUserInfo.mInclCancelled };
            lListing.DateColumn = pUserInfo.mByDateCreated ? "T.DateCreated" : "T.DateEffective";
            List<string> lKinds = new List<string>();
            // Choosing no kind means all kinds. Then no kind condition is added at all, so a row
            // with none of the four IDs still shows, under Products by Kind.
            bool lAll = !(pUserInfo.mProducts || pUserInfo.mLevies || pUserInfo.mExpenses || pUserInfo.mPayments);
            if (lAll || pUserInfo.mProducts)
            {
                // A product line has a product and none of the other three IDs. A row with a
                // product and a levy falls under the levy condition only.
                lKinds.Add("(T.ProductID IS NOT NULL AND T.LevyID IS NULL AND T.ExpenseTypeID IS NULL AND T.PaymentTypeID IS NULL)");
            }
            if (lAll || pUserInfo.mLevies)
            {
                lKinds.Add("T.LevyID IS NOT NULL");
            }
            if (lAll || pUserInfo.mExpenses)
            {
                lKinds.Add("T.ExpenseTypeID IS NOT NULL");
            }
            if (lAll || pUserInfo.mPayments)
            {
                lKinds.Add("T.PaymentTypeID IS NOT NULL");
            }
            // The kind conditions are joined with OR inside one bracket so that they stay apart
            // from the period and user conditions. For products and payments: " AND ((T.ProductID
            // ...) OR T.PaymentTypeID IS NOT NULL)".
            lListing.Where = (lAll ? "" : " AND (" + String.Join(" OR ", lKinds) + ")") + (pUserInfo.mUserID > 0 ? " AND T.UserID = " + pUserInfo.mUserID : "");
            lListing.Description.Add("This report lists the transactions " + (pUserInfo.mByDateCreated ? "captured" : "effective") + " within the period selected (both dates inclusive)" +
                                     (pUserInfo.mUserID > 0 ? " by " + SdlCache.UserDisplayName(pUserInfo.mUserID) : "") + ", of the kinds chosen.");
            return List(lListing);
        }

        /// <summary>The kind of a transaction row: 0 product, 1 levy, 2 expense, 3 payment.</summary>
        internal static int Kind(DataRow pRow)
        {
            // Checked payment first, then expense, then levy, so a row with more than one of these
            // IDs takes the first that is set. A row with none of them counts as a product. These
            // numbers index kKinds.
            return SdlData.GetInt(pRow, "PaymentTypeID") > 0 ? 3 : SdlData.GetInt(pRow, "ExpenseTypeID") > 0 ? 2 : SdlData.GetInt(pRow, "LevyID") > 0 ? 1 : 0;
        }

        /// <summary>The SQL condition of a period on a column (from the start of time where pStartDate is DateTime.MinValue; both dates whole days).</summary>
        internal static string Period(string pColumn, DateTime pStartDate, DateTime pEndDate)
        {
            // Both dates lose their time, and the end is moved to the next midnight with a strict
            // "<". So 1 Mar to 31 Mar becomes ">= 1 Mar AND < 1 Apr", which keeps any time on 31
            // Mar.
            return (pStartDate == DateTime.MinValue ? "" : " AND " + pColumn + " >= " + DatabaseHandler.SQLDate(pStartDate.Date)) + " AND " + pColumn + " < " + DatabaseHandler.SQLDate(pEndDate.Date.AddDays(1));
        }

        /// <summary>
        /// The transactions of the listing, by group, date and number: date, folio, guest or account, item, comments, user,
        /// quantity and amount, with totals per group and for all.
        /// </summary>
        internal static Report List(Listing pListing)
        {
            // ISNULL keeps a missing first or last name from blanking the whole guest name. The
            // lone space left then is trimmed where the name is written.
            string lSQL = "SELECT T.TransactionID, " + pListing.DateColumn + " AS ListDate, T.ReservationID, T.AccountID, T.ProductID, T.LevyID, T.ExpenseTypeID, T.PaymentTypeID, T.Quantity, T.Amount, " +
                          "T.Comments, T.UserID, T.Cancel_TransactionID, " + (pListing.GroupBy ?? "''") + " AS GroupBy, (SELECT ISNULL(C.Firstname, '') + ' ' + ISNULL(C.Lastname, '') FROM SdReservations R WITH (NOLOCK) " +
                          "INNER JOIN " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) ON C.ContactID = R.ContactID WHERE R.ReservationID = T.ReservationID) AS Guest " +
                          "FROM SdTransactions T WITH (NOLOCK) WHERE 1 = 1" + Period(pListing.DateColumn, pListing.StartDate, pListing.EndDate) + pListing.Where +
                          (pListing.Reversals ? " AND T.Cancel_TransactionID IS NOT NULL AND T.TransactionID > T.Cancel_TransactionID" : pListing.InclCancelled ? "" : " AND T.Cancel_TransactionID IS NULL");
            // Rows are sorted here, not in SQL, because the kind is worked out in code. The kind
            // number is sorted as text (0 to 3 in kKinds order). The loop below needs the lines of
            // one group to lie next to each other.
            List<DataRow> lRows = SdlData.GetTable(lSQL).Rows.Cast<DataRow>()
                                         .OrderBy(R => pListing.GroupBy == null ? Kind(R).ToString() : SdlData.GetString(R, "GroupBy"), StringComparer.Ordinal)
                                         .ThenBy(R => SdlData.GetDate(R, "ListDate")).ThenBy(R => SdlData.GetInt(R, "TransactionID")).ToList();

            ClosedXML lExcelView = new ClosedXML(pListing.Title);
            int lRow = 1;
            lExcelView.setColumnHeaders(lRow++, "Date", "Folio", "Guest / Account", "Item", "Comments", "User", "Qty", "Amount");
            lExcelView.setColFormat(1, "dd/MM/yyyy");
            lExcelView.setColFormat(8, lExcelView.getCurrencyFormat());
            decimal lGroupTotal = 0, lTotal = 0;
            string lGroup = null;
            foreach (DataRow lLine in lRows)
            {
                // kKinds must stay in the order of Kind's numbers.
                string lName = pListing.GroupBy == null ? kKinds[Kind(lLine)] : SdlData.GetString(lLine, "GroupBy");
                if (lName != lGroup)
                {
                    // Before the next heading, the previous group's total is written, then a blank
                    // row.
                    if (lGroup != null)
                    {
                        lRow = Total(lExcelView, lRow, 8, "Total " + lGroup, lGroupTotal) + 1;
                    }
                    lGroup = lName;
                    lGroupTotal = 0;
                    lExcelView.setRowFontBold(lRow);
                    // An empty group name is shown as "None".
                    lExcelView.setCellValue(lRow++, 1, lName.Length > 0 ? lName : "None");
                }
                int lAccountID = SdlData.GetInt(lLine, "AccountID");
                decimal lAmount = SdlData.GetDecimal(lLine, "Amount");
                // Red and left out of the totals only where InclCancelled is set. With Reversals
                // alone, the reversing lines are black and counted.
                bool lCancelled = pListing.InclCancelled && SdlData.GetInt(lLine, "Cancel_TransactionID") > 0;
                lExcelView.setRowValues(lRow, SdlData.GetDate(lLine, "ListDate"), SdlData.GetInt(lLine, "ReservationID") > 0 ? (object)SdlData.GetInt(lLine, "ReservationID") : null,
                                        lAccountID > 0 ? SdlCache.GetAccountName(lAccountID) : SdlData.GetString(lLine, "Guest").Trim(), SdlData.ItemName(lLine), SdlData.GetString(lLine, "Comments"),
                                        SdlCache.UserDisplayName(SdlData.GetInt(lLine, "UserID")), SdlData.GetInt(lLine, "Quantity"), lAmount);
                if (lCancelled)
                {
                    lExcelView.setRowFontColor(lRow, Color.Red);
                }
                lRow++;
                if (!lCancelled)
                {
                    lGroupTotal += lAmount;
                    lTotal += lAmount;
                }
            }
            // With no rows there is no group total, only a Grand Total of 0.
            if (lGroup != null)
            {
                lRow = Total(lExcelView, lRow, 8, "Total " + lGroup, lGroupTotal) + 1;
            }
            Total(lExcelView, lRow, 8, "Grand Total", lTotal);
            lExcelView.adjustToContents();
            // Where the period runs from the start of time, the report is dated from its end date.
            return Converter.ConvertFromExcel(lExcelView, pListing.Title, pListing.Description, pListing.StartDate == DateTime.MinValue ? pListing.EndDate : pListing.StartDate, pListing.EndDate);
        }

        /// <summary>
        /// A part of a summary: a header row (pHeading and the columns' headings), a row a line (its name and amounts) in the
        /// order given, and a total row; answers the row after a blank one.
        /// </summary>
        internal static int Lines(ClosedXML pExcelView, int pRow, string pHeading, IEnumerable<KeyValuePair<string, decimal[]>> pLines, params string[] pColumns)
        {
            pExcelView.setColumnHeaders(pRow++, new[] { pHeading }.Concat(pColumns).ToArray());
            // The column count drives the loop. Each line needs at least that many amounts, and
            // any extra amounts are ignored.
            decimal[] lTotal = new decimal[pColumns.Length];
            foreach (KeyValuePair<string, decimal[]> lLine in pLines)
            {
                pExcelView.setCellValue(pRow, 1, lLine.Key);
                for (int i = 0; i < lTotal.Length; i++)
                {
                    pExcelView.setCellValue(pRow, i + 2, lLine.Value[i]);
                    lTotal[i] += lLine.Value[i];
                }
                pRow++;
            }
            // Totals start in column 2, under the first amount column. The extra 1 leaves a blank
            // row.
            return Total(pExcelView, pRow, 2, "Total " + pHeading, lTotal) + 1;
        }

        /// <summary>A bold total row: its text in the first column, the amounts from column pCol; answers the next row.</summary>
        internal static int Total(ClosedXML pExcelView, int pRow, int pCol, string pText, params decimal[] pAmounts)
        {
            pExcelView.setRowFontBold(pRow);
            pExcelView.setCellValue(pRow, 1, pText);
            for (int i = 0; i < pAmounts.Length; i++)
            {
                pExcelView.setCellValue(pRow, pCol + i, pAmounts[i]);
            }
            // The caller adds 1 where a blank row must follow.
            return pRow + 1;
        }
    }
}
