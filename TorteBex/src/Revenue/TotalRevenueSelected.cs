using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SdlUtils;
using SdlUtils.Enums;
using TorteBex.ReportConverter;
using TorteBex.Reservations;
using TorteBex.Transactions;

namespace TorteBex.Revenue
{
    /// <summary>
    /// All transactions of a period (payments on their bank date, the others on their effective date) by where they come from:
    /// reservations, accounts (company sales), the point of sale, casual sales, other.
    /// </summary>
    public class TotalRevenueSelected
    {
        /// <summary>
        /// The order here fixes the column order, and source() returns entries of this array by
        /// index 0 to 4.
        /// </summary>
        internal static readonly string[] kSources = { "Reservations", "Accounts", "POS", "Casual Sales", "Other" };

        public Report TotalRevenueSelectedReport(DateTime pStartDate, DateTime pEndDate, ReservationByStruct pReservationByStruct)
        {
            return Total("Total Revenue for a Selected Period", pStartDate, pEndDate, pReservationByStruct, false);
        }

        /// <summary>
        /// The transactions of the period; those of reservations not of cancelled reservations unless asked, and on the reservation's
        /// arrival, departure or creation date where the selection says so. A part a kind (products by category, levies, expenses,
        /// payments) with a column a source, or where pBySource a part a source with the amounts less tax, the tax and the amounts.
        /// </summary>
        internal static Report Total(string pTitle, DateTime pStartDate, DateTime pEndDate, ReservationByStruct pReservationByStruct, bool pBySource)
        {
            // Only one reservation date applies, checked as arrival, then departure, then
            // creation. If none is chosen, every transaction goes by its own date.
            string lReservationDate = pReservationByStruct.ByArrival ? "R.DateArrival" : pReservationByStruct.ByDeparture ? "R.DateDepart" : pReservationByStruct.ByCreated ? "R.DateCreated" : null;
            // Payments go by bank date, falling back to the effective date when no bank date is
            // set. Everything else goes by effective date.
            string lOwnDate = "(CASE WHEN T.PaymentTypeID IS NULL THEN T.DateEffective ELSE ISNULL(T.BankDate, T.DateEffective) END)";
            // The category falls back to the product's type. Rows without a reservation pass the
            // cancelled filter through R.ReservationID IS NULL. When a reservation date is chosen,
            // reservation transactions are filtered on that date instead of their own.
            string lSQL = "SELECT T.ReservationID, T.AccountID, T.PosTabID, T.ProductID, ISNULL(T.CategoryID, P.ProductTypeID) AS CategoryID, T.LevyID, T.ExpenseTypeID, T.PaymentTypeID, T.Amount, ISNULL(T.Tax1, 0) AS Tax " +
                          "FROM SdTransactions T WITH (NOLOCK) LEFT JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID = T.ProductID LEFT JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID = T.ReservationID " +
                          "WHERE T.Cancel_TransactionID IS NULL" + (pReservationByStruct.InclCancelled ? "" : " AND (R.ReservationID IS NULL OR ISNULL(R.ReservationStatusID, 0) <> " + (int)ResStatus.Cancelled + ")") +
                          (lReservationDate == null ? UserSelected.Period(lOwnDate, pStartDate, pEndDate)
                                                    : " AND ((T.ReservationID IS NULL" + UserSelected.Period(lOwnDate, pStartDate, pEndDate) + ") OR (T.ReservationID IS NOT NULL" + UserSelected.Period(lReservationDate, pStartDate, pEndDate) + "))");
            List<DataRow> lRows = SdlData.GetTable(lSQL).Rows.Cast<DataRow>().ToList();
            // Kind 0 is named by its category; the other kinds by their item name.
            Func<DataRow, string> lItem = R => UserSelected.Kind(R) == 0 ? SdlCache.GetProductTypeNameFromProductTypeID(SdlData.GetInt(R, "CategoryID")) : SdlData.ItemName(R);

            ClosedXML lExcelView = new ClosedXML(pTitle);
            // Columns 2 to 7 are the five sources plus a total. The by-source layout fills only
            // columns 2 to 4.
            for (int c = 2; c <= kSources.Length + 2; c++)
            {
                lExcelView.setColFormat(c, lExcelView.getCurrencyFormat());
            }
            int lRow = 1;
            if (pBySource)
            {
                foreach (string lSource in kSources)
                {
                    // Excl is amount less tax: amount 115 with tax 15 gives 100, 15, 115.
                    var lLines = lRows.Where(R => source(R) == lSource).GroupBy(R => UserSelected.kKinds[UserSelected.Kind(R)] + ": " + lItem(R)).OrderBy(G => G.Key, StringComparer.Ordinal)
                                      .Select(G => new KeyValuePair<string, decimal[]>(G.Key, new[] { G.Sum(R => SdlData.GetDecimal(R, "Amount") - SdlData.GetDecimal(R, "Tax")), G.Sum(R => SdlData.GetDecimal(R, "Tax")), G.Sum(R => SdlData.GetDecimal(R, "Amount")) }));
                    lRow = UserSelected.Lines(lExcelView, lRow, lSource, lLines, "Amount Excl", "Tax", "Amount Incl");
                }
            }
            else
            {
                // Only kinds 0 to 3 get a part in this layout.
                for (int lKind = 0; lKind < 4; lKind++)
                {
                    // Every row has exactly one source, so the Total column equals the sum of the
                    // five source columns.
                    var lLines = lRows.Where(R => UserSelected.Kind(R) == lKind).GroupBy(lItem).OrderBy(G => G.Key, StringComparer.Ordinal)
                                      .Select(G => new KeyValuePair<string, decimal[]>(G.Key, kSources.Select(S => G.Where(R => source(R) == S).Sum(R => SdlData.GetDecimal(R, "Amount"))).Concat(new[] { G.Sum(R => SdlData.GetDecimal(R, "Amount")) }).ToArray()));
                    lRow = UserSelected.Lines(lExcelView, lRow, lKind == 0 ? "Categories" : UserSelected.kKinds[lKind], lLines, kSources.Concat(new[] { "Total" }).ToArray());
                }
            }
            lExcelView.adjustToContents();
            return Converter.ConvertFromExcel(lExcelView, pTitle, new List<string>() { "All transactions effective within the period selected (payments on their bank date), both dates inclusive: reservations related, POS, casual sales, company sales and others." },
                                              pStartDate, pEndDate);
        }

        /// <summary>Where a transaction comes from: a reservation, an account, a point-of-sale tab, a casual sale (a product sold to neither), else other.</summary>
        static string source(DataRow pRow)
        {
            // Precedence runs reservation, then account, then POS tab. A casual sale needs kind 0
            // and a product. Everything left over is Other.
            int lIndex = SdlData.GetInt(pRow, "ReservationID") > 0 ? 0 : SdlData.GetInt(pRow, "AccountID") > 0 ? 1 : SdlData.GetInt(pRow, "PosTabID") > 0 ? 2 : UserSelected.Kind(pRow) == 0 && SdlData.GetInt(pRow, "ProductID") > 0 ? 3 : 4;
            return kSources[lIndex];
        }
    }
}
