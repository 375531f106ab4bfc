using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using SBase;
using SdlUtils.Enums;
using SdlUtils.Structs;

namespace SdlUtils
{
    /// <summary>
    /// Goods received from suppliers (a GRV: SdlGoodsReceivedHeader and its lines SdlGoodsReceivedDetail, by order number)
    /// and goods returned to them (SdlGoodsReturnedDetail). The stock they bring is added with GoodsOnHand.
    /// </summary>
    public partial class GoodsReceived
    {
        /// <summary>A GRV's header: the supplier's invoice, the storage area received into, discount, delivery and currency.</summary>
        public partial class GoodsReceivedHeader
        {
            public string OrderNumber = "";
            public DateTime DateTimeReceived;
            public string InvoiceNumber = "";
            public decimal InvoiceAmount;
            public decimal DiscountAmount;
            public bool DiscountIncTax;
            public decimal DeliveryCost;
            public bool DeliveryCostInclTax;
            public int SupplierID = -1;
            public int StorageAreaID = -1;
            public int ReceivingUserID = -1;
            public int CurrencyNumber = -1;
            public decimal ForeignRate;
            /// <summary>The totals the GRV was captured with (excl. tax, and the tax).</summary>
            public decimal OrderTotal;
            public decimal OrderTaxTotal;

            /// <summary>
            /// Stores the header under its order number; where pOldGRVNumber names it otherwise the GRV and its lines are
            /// renamed first. False without an order number or where another GRV has the number.
            /// </summary>
            public bool Save(string pOldGRVNumber)
            {
                // A null number counts as empty. Spaces are trimmed before any check or write.
                string lNumber = (OrderNumber ?? "").Trim();
                // With no old number given, the GRV keeps its number and nothing is renamed.
                string lOld = String.IsNullOrEmpty(pOldGRVNumber) ? lNumber : pOldGRVNumber.Trim();
                // A rename onto a number that another GRV holds is refused, since its lines and
                // returns would merge with that GRV's.
                if (lNumber.Length == 0 || (lOld != lNumber && exists("SdlGoodsReceivedHeader", lNumber)))
                {
                    return false;
                }
                // The rename runs before the save below, so that the save finds the header under
                // its new number. Lines and returns follow the header.
                if (lOld != lNumber)
                {
                    PosDb.Execute("UPDATE SdlGoodsReceivedHeader SET OrderNumber = " + Utils.SQLString(lNumber, false) + " WHERE OrderNumber = " + Utils.SQLString(lOld, false));
                    PosDb.Execute("UPDATE SdlGoodsReceivedDetail SET OrderNumber = " + Utils.SQLString(lNumber, false) + " WHERE OrderNumber = " + Utils.SQLString(lOld, false));
                    PosDb.Execute("UPDATE SdlGoodsReturnedDetail SET OrderNumber = " + Utils.SQLString(lNumber, false) + " WHERE OrderNumber = " + Utils.SQLString(lOld, false));
                }
                // OrderTotal and OrderTaxTotal are not written here; UpdateOrderTotals keeps them.
                string lValues = "DateTimeReceived = @Received, InvoiceNumber = @Invoice, InvoiceAmount = @InvoiceAmount, DiscountAmount = @Discount, DiscountIncTax = " + DatabaseHandler.SQLBoolean(DiscountIncTax) +
                                 ", DeliveryCost = @Delivery, DeliveryCostInclTax = " + DatabaseHandler.SQLBoolean(DeliveryCostInclTax) + ", SupplierID = " + SdlBase.SdlDB.SQLSetIdStr(SupplierID) +
                                 ", StorageAreaID = " + SdlBase.SdlDB.SQLSetIdStr(StorageAreaID) + ", ReceivingUserID = " + SdlBase.SdlDB.SQLSetIdStr(ReceivingUserID) +
                                 ", CurrencyNumber = " + SdlBase.SdlDB.SQLSetIdStr(CurrencyNumber) + ", ForeignRate = @Rate";
                using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
                {
                    // A new GRV gets its key inserted first, then the same UPDATE as an existing
                    // one, so one list of values serves both paths.
                    lDb.CreateCommand(exists("SdlGoodsReceivedHeader", lNumber) ? "UPDATE SdlGoodsReceivedHeader SET " + lValues + " WHERE OrderNumber = @Number"
                        : "INSERT INTO SdlGoodsReceivedHeader (OrderNumber) VALUES (@Number); UPDATE SdlGoodsReceivedHeader SET " + lValues + " WHERE OrderNumber = @Number", null);
                    lDb.AddParameter("@Number", DbType.String, lNumber, ParameterDirection.Input);
                    // An unset date (DateTime.MinValue) is saved as now.
                    lDb.AddParameter("@Received", DbType.DateTime, DateTimeReceived > DateTime.MinValue ? DateTimeReceived : DateTime.Now, ParameterDirection.Input);
                    lDb.AddParameter("@Invoice", DbType.String, InvoiceNumber ?? "", ParameterDirection.Input);
                    lDb.AddParameter("@InvoiceAmount", DbType.Decimal, InvoiceAmount, ParameterDirection.Input);
                    lDb.AddParameter("@Discount", DbType.Decimal, DiscountAmount, ParameterDirection.Input);
                    lDb.AddParameter("@Delivery", DbType.Decimal, DeliveryCost, ParameterDirection.Input);
                    lDb.AddParameter("@Rate", DbType.Decimal, ForeignRate, ParameterDirection.Input);
                    lDb.ExecuteNonQuery();
                }
                // The object takes the trimmed number it was saved under.
                OrderNumber = lNumber;
                return true;
            }

            /// <summary>True where a GRV has the order number.</summary>
            public static bool IsDupplicateGRVRef(string pOrderNumber)
            {
                return exists("SdlGoodsReceivedHeader", (pOrderNumber ?? "").Trim());
            }

            /// <summary>Keeps the totals the GRV was captured with; false where there is no such GRV.</summary>
            public static bool UpdateOrderTotals(string pOrderNumber, double pOrderTotal, double pOrderTaxTotal)
            {
                // The doubles pass through decimal and invariant culture, so the SQL always has a
                // '.' as decimal point.
                return PosDb.Execute("UPDATE SdlGoodsReceivedHeader SET OrderTotal = " + sql((decimal)pOrderTotal) + ", OrderTaxTotal = " + sql((decimal)pOrderTaxTotal) +
                                     " WHERE OrderNumber = " + Utils.SQLString(pOrderNumber ?? "", false)) > 0;
            }

            /// <summary>Deletes the GRV's header (its lines and stock are DeleteGRVDetails' and GoodsOnHand.DeleteGoodsOnHand's); false where there is none.</summary>
            public static bool DeleteGRVHeader(string pOrderNumber)
            {
                return PosDb.Execute("DELETE FROM SdlGoodsReceivedHeader WHERE OrderNumber = " + Utils.SQLString(pOrderNumber ?? "", false)) > 0;
            }

            /// <summary>
            /// Gives a GRV (a copy saved under a number of its own) the reference pNewOrderNumber, its lines and returns too; false
            /// where there is no such GRV, the new reference is empty or another GRV has it.
            /// </summary>
            public static bool UpdateCopyGRVReference(string pOldOrderNumber, string pNewOrderNumber)
            {
                string lNew = (pNewOrderNumber ?? "").Trim();
                // The new reference is trimmed, but the old one is used exactly as given.
                if (lNew.Length == 0 || !exists("SdlGoodsReceivedHeader", pOldOrderNumber) || exists("SdlGoodsReceivedHeader", lNew))
                {
                    return false;
                }
                foreach (string lTable in new[] { "SdlGoodsReceivedHeader", "SdlGoodsReceivedDetail", "SdlGoodsReturnedDetail" })
                {
                    PosDb.Execute("UPDATE " + lTable + " SET OrderNumber = " + Utils.SQLString(lNew, false) + " WHERE OrderNumber = " + Utils.SQLString(pOldOrderNumber, false));
                }
                return true;
            }

            /// <summary>
            /// The GRV's header as stored; for a copy (pCopyGRV) without its number and invoice, received now. An empty header where
            /// there is no such GRV.
            /// </summary>
            public static GoodsReceivedHeader GetGRVHeaderDetails(string pOrderNumber, bool pCopyGRV)
            {
                DataTable lTable = SdlData.GetTable("SELECT * FROM SdlGoodsReceivedHeader WITH (NOLOCK) WHERE OrderNumber = " + Utils.SQLString(pOrderNumber ?? "", false));
                if (lTable.Rows.Count == 0)
                {
                    // The empty header has an OrderNumber of "". DeleteGoodsReceived reads that as
                    // "no such GRV".
                    return new GoodsReceivedHeader();
                }
                DataRow lRow = lTable.Rows[0];
                GoodsReceivedHeader lHeader = new GoodsReceivedHeader()
                {
                    OrderNumber = SdlData.GetString(lRow, "OrderNumber"), DateTimeReceived = SdlData.GetDate(lRow, "DateTimeReceived"), InvoiceNumber = SdlData.GetString(lRow, "InvoiceNumber"),
                    InvoiceAmount = SdlData.GetDecimal(lRow, "InvoiceAmount"), DiscountAmount = SdlData.GetDecimal(lRow, "DiscountAmount"), DiscountIncTax = SdlData.GetBool(lRow, "DiscountIncTax"),
                    DeliveryCost = SdlData.GetDecimal(lRow, "DeliveryCost"), DeliveryCostInclTax = SdlData.GetBool(lRow, "DeliveryCostInclTax"), SupplierID = id(lRow, "SupplierID"),
                    StorageAreaID = id(lRow, "StorageAreaID"), ReceivingUserID = id(lRow, "ReceivingUserID"), CurrencyNumber = id(lRow, "CurrencyNumber"), ForeignRate = SdlData.GetDecimal(lRow, "ForeignRate"),
                    OrderTotal = SdlData.GetDecimal(lRow, "OrderTotal"), OrderTaxTotal = SdlData.GetDecimal(lRow, "OrderTaxTotal")
                };
                if (pCopyGRV)
                {
                    // A copy keeps supplier, storage area, discount, delivery and currency. It
                    // loses its number, invoice and totals.
                    lHeader.OrderNumber = lHeader.InvoiceNumber = "";
                    lHeader.InvoiceAmount = lHeader.OrderTotal = lHeader.OrderTaxTotal = 0;
                    lHeader.DateTimeReceived = DateTime.Now;
                }
                return lHeader;
            }

            /// <summary>A new internal order number: INT and the number after the highest such of the GRVs and purchase orders.</summary>
            public static string GenerateNewInternalOrderNumber()
            {
                int lLast = 0;
                // Purchase orders are read as well, so a GRV never takes an internal number that a
                // purchase order already has.
                foreach (DataRow lRow in SdlData.GetTable("SELECT OrderNumber FROM SdlGoodsReceivedHeader WITH (NOLOCK) WHERE OrderNumber LIKE 'INT%' UNION " +
                                                          "SELECT OrderNumber FROM SdlPurchaseOrderHeader WITH (NOLOCK) WHERE OrderNumber LIKE 'INT%'").Rows)
                {
                    int lNumber;
                    // Only digits after "INT" count, and other tails are skipped. INT000041 and
                    // INT000107 lead to INT000108; past 999999 the number grows beyond six digits.
                    if (Int32.TryParse(SdlData.GetString(lRow, "OrderNumber").Substring(3), out lNumber) && lNumber > lLast)
                    {
                        lLast = lNumber;
                    }
                }
                return "INT" + (lLast + 1).ToString("000000");
            }
        }

        /// <summary>The lines of GRVs.</summary>
        public partial class GoodsReceivedDetails
        {
            /// <summary>A GRV line as the GRV screen shows it: the product, its units received and returned, the unit price excl. and incl. tax and the line's totals.</summary>
            public class GoodsTableDisplayDetails
            {
                public int GoodsReceivedDetailID = -1;
                public int ProductID;
                public string ProductName = "";
                public string Measurement = "";
                public decimal NumUnitsReceived;
                public decimal NumUnitsReturned;
                public decimal UnitPrice;
                public decimal TaxPerc;
                public decimal UnitPriceInclTax;
                public decimal LineTotal;
                public decimal LineTax;
            }

            /// <summary>The products a new GRV may receive (the active stock items, by name), each at its last cost price and the tax percentage given.</summary>
            public static List<GoodsTableDisplayDetails> GetNewGRVProducts(double pTaxPercentage)
            {
                // New lines start with no units, at each product's last cost price.
                return SdlCache.Products.Where(P => P.IsActive && P.IsStockItem).OrderBy(P => P.Name)
                               .Select(P => display(-1, P.ProductID, 0, 0, SdhProduct.GetProductLastPrice(P.ProductID), (decimal)pTaxPercentage)).ToList();
            }

            /// <summary>
            /// The GRV's lines: as stored; for a return to the supplier (pSupplierReturn) the lines with units left to return, those units
            /// received; for a copy (pCopyGRV) as new lines (no IDs, nothing returned).
            /// </summary>
            public static List<GoodsTableDisplayDetails> GetGoodsReceiveTableDetails(string pOrderNumber, bool pSupplierReturn, bool pCopyGRV)
            {
                List<GoodsTableDisplayDetails> lLines = new List<GoodsTableDisplayDetails>();
                foreach (DataRow lRow in SdlData.GetTable("SELECT GoodsReceivedDetailID, ProductID, NumUnitsReceived, ISNULL(NumUnitsReturned, 0) AS NumUnitsReturned, UnitPrice, TaxPerc FROM SdlGoodsReceivedDetail " +
                                                          "WITH (NOLOCK) WHERE OrderNumber = " + Utils.SQLString(pOrderNumber ?? "", false) + " ORDER BY GoodsReceivedDetailID").Rows)
                {
                    decimal lReceived = SdlData.GetDecimal(lRow, "NumUnitsReceived"), lReturned = SdlData.GetDecimal(lRow, "NumUnitsReturned");
                    // For a return, lines with nothing left to return are left out.
                    if (pSupplierReturn && lReceived - lReturned <= 0)
                    {
                        continue;
                    }
                    // For a return, Received shows the units still left: 10 received with 3
                    // returned shows 7. A copy's lines get ID -1 and nothing returned.
                    lLines.Add(display(pCopyGRV ? -1 : SdlData.GetInt(lRow, "GoodsReceivedDetailID"), SdlData.GetInt(lRow, "ProductID"), pSupplierReturn ? lReceived - lReturned : lReceived,
                                       pCopyGRV || pSupplierReturn ? 0 : lReturned, SdlData.GetDecimal(lRow, "UnitPrice"), SdlData.GetDecimal(lRow, "TaxPerc")));
                }
                return lLines;
            }

            /// <summary>Deletes the GRV's lines; false where it has none.</summary>
            public static bool DeleteGRVDetails(string pOrderNumber)
            {
                return PosDb.Execute("DELETE FROM SdlGoodsReceivedDetail WHERE OrderNumber = " + Utils.SQLString(pOrderNumber ?? "", false)) > 0;
            }

            /// <summary>True where some of what the GRV received (less what was returned) is no longer in stock in its storage area: it was used or moved.</summary>
            public static bool GRVHasConsumed(string pOrderNumber)
            {
                DataTable lHeader = SdlData.GetTable("SELECT StorageAreaID FROM SdlGoodsReceivedHeader WITH (NOLOCK) WHERE OrderNumber = " + Utils.SQLString(pOrderNumber ?? "", false));
                // A GRV with no header is checked against area -1.
                int lAreaID = lHeader.Rows.Count == 0 ? -1 : SdlData.GetInt(lHeader.Rows[0], "StorageAreaID");
                return SdlData.GetTable("SELECT DISTINCT ProductID FROM SdlGoodsReceivedDetail WITH (NOLOCK) WHERE OrderNumber = " + Utils.SQLString(pOrderNumber ?? "", false)).Rows.Cast<DataRow>()
                              .Select(R => SdlData.GetInt(R, "ProductID")).Any(P => GoodsOnHand.GetRemainingGRVAmmount(pOrderNumber, P, lAreaID) < GoodsOnHand.grvUnits(pOrderNumber, P));
            }

            static GoodsTableDisplayDetails display(int pDetailID, int pProductID, decimal pReceived, decimal pReturned, decimal pUnitPrice, decimal pTaxPerc)
            {
                // Math.Round rounds half to even, so 2.885 gives 2.88. Tax is worked on the
                // rounded total: 4 × 2.50 = 10.00 at 15% gives 1.50.
                decimal lTotal = Math.Round(pReceived * pUnitPrice, 2);
                return new GoodsTableDisplayDetails()
                {
                    GoodsReceivedDetailID = pDetailID, ProductID = pProductID, ProductName = SdhProducts.GetProductName(pProductID), Measurement = SdlCache.GetProductMeasurementString(pProductID),
                    NumUnitsReceived = pReceived, NumUnitsReturned = pReturned, UnitPrice = pUnitPrice, TaxPerc = pTaxPerc, UnitPriceInclTax = Math.Round(pUnitPrice * (1 + pTaxPerc / 100), 2),
                    LineTotal = lTotal, LineTax = Math.Round(lTotal * pTaxPerc / 100, 2)
                };
            }

            /// <summary>Puts the lines given in place of those of their GRVs; false where a GRV has no header or a line no product.</summary>
            public static bool Save(List<DetailsStruct> pDetails)
            {
                // Every line is checked before anything is written, so one bad line leaves the
                // stored lines as they were.
                if (pDetails == null || pDetails.Any(D => SdlCache.GetProduct(D.ProductID) == null || !exists("SdlGoodsReceivedHeader", D.OrderNumber)))
                {
                    return false;
                }
                foreach (string lOrder in pDetails.Select(D => D.OrderNumber).Distinct())
                {
                    // All stored lines of each GRV named are replaced. GRVs not named are left
                    // alone.
                    PosDb.Execute("DELETE FROM SdlGoodsReceivedDetail WHERE OrderNumber = " + Utils.SQLString(lOrder, false));
                }
                foreach (DetailsStruct lLine in pDetails)
                {
                    // Returns start at 0 here and are counted afresh below. TotUnitsReceived falls
                    // back to NumUnitsReceived where it is not above 0.
                    PosDb.Execute("INSERT INTO SdlGoodsReceivedDetail (OrderNumber, ProductID, UnitPrice, NumUnitsReceived, TotUnitsReceived, NumUnitsReturned, TaxPerc) VALUES (" + Utils.SQLString(lLine.OrderNumber, false) +
                                  ", " + lLine.ProductID + ", " + sql(lLine.UnitPrice) + ", " + sql(lLine.NumUnitsReceived) + ", " + sql(lLine.TotUnitsReceived > 0 ? lLine.TotUnitsReceived : lLine.NumUnitsReceived) +
                                  ", 0, " + sql(lLine.TaxPerc) + ")");
                }
                foreach (string lOrder in pDetails.Select(D => D.OrderNumber).Distinct())
                {
                    string lNum = Utils.SQLString(lOrder, false);
                    // Returned units are counted again from the return records. All of a product's
                    // returns go on its lowest-ID line, the line GoodsReturnedDetails.Save adds
                    // to, and its other lines keep 0.
                    PosDb.Execute("UPDATE SdlGoodsReceivedDetail SET NumUnitsReturned = ISNULL((SELECT SUM(R.NumUnitsReturned) FROM SdlGoodsReturnedDetail R WHERE R.OrderNumber = " + lNum +
                                  " AND R.ProductID = SdlGoodsReceivedDetail.ProductID), 0) WHERE OrderNumber = " + lNum + " AND GoodsReceivedDetailID IN (SELECT MIN(D.GoodsReceivedDetailID) FROM SdlGoodsReceivedDetail D WHERE D.OrderNumber = " +
                                  lNum + " GROUP BY D.ProductID)");
                }
                return true;
            }
        }

        /// <summary>The goods sent back to suppliers.</summary>
        public partial class GoodsReturnedDetails
        {
            /// <summary>
            /// Returns units of products received on GRVs: each return is recorded, counted on its GRV line and taken off the
            /// stock of its storage area (the GRV's where none is given). Nothing is returned where a product was not received
            /// on its GRV or more units go back than are left of it.
            /// </summary>
            public static bool Save(List<GoodsReturnDetailsStruct> pDetails, int pActiveUserID)
            {
                // An empty or null list returns nothing.
                if (pDetails == null || pDetails.Count == 0)
                {
                    return false;
                }
                // All returns are checked before any is written. A product's returns on one GRV
                // are summed against what is left over all its lines. With 10 received and 4 back,
                // returns of 3 and 4 make 7, which is more than the 6 left, so none is saved.
                foreach (var lProduct in pDetails.GroupBy(R => new { R.OrderNumber, R.ProductID }))
                {
                    DataTable lLeft = SdlData.GetTable("SELECT SUM(NumUnitsReceived - ISNULL(NumUnitsReturned, 0)) AS UnitsLeft FROM SdlGoodsReceivedDetail WITH (NOLOCK) WHERE OrderNumber = " +
                                                       Utils.SQLString(lProduct.Key.OrderNumber, false) + " AND ProductID = " + lProduct.Key.ProductID);
                    // A single return of zero or fewer units rejects the whole list.
                    if (lProduct.Any(R => R.NumUnitsReturned <= 0) || lProduct.Sum(R => R.NumUnitsReturned) > SdlData.GetDecimal(lLeft.Rows[0], "UnitsLeft"))
                    {
                        return false;
                    }
                }
                foreach (GoodsReturnDetailsStruct lReturn in pDetails)
                {
                    string lOrder = Utils.SQLString(lReturn.OrderNumber, false);
                    // With no area given, the GRV header's area is used. That gives 0 where there
                    // is no header.
                    int lAreaID = lReturn.StorageAreaID > 0 ? lReturn.StorageAreaID
                        : PosDb.Rows("SELECT StorageAreaID FROM SdlGoodsReceivedHeader WHERE OrderNumber = " + lOrder, (D, R) => D.SQLGetId(R, 0)).FirstOrDefault();
                    // An unset return date is saved as now, in the fixed yyyy-MM-dd HH:mm:ss form.
                    PosDb.Execute("INSERT INTO SdlGoodsReturnedDetail (OrderNumber, ProductID, DateReturned, NumUnitsReturned, UnitPrice, TaxPerc, StorageAreaID) VALUES (" + lOrder + ", " + lReturn.ProductID +
                                  ", '" + (lReturn.DateReturned > DateTime.MinValue ? lReturn.DateReturned : DateTime.Now).ToString("yyyy-MM-dd HH:mm:ss") + "', " + sql(lReturn.NumUnitsReturned) + ", " +
                                  sql(lReturn.UnitPrice) + ", " + sql(lReturn.TaxPerc) + ", " + SdlBase.SdlDB.SQLSetIdStr(lAreaID) + ")");
                    // The return is counted on the product's lowest-ID line, the same line
                    // GoodsReceivedDetails.Save puts returns on.
                    PosDb.Execute("UPDATE SdlGoodsReceivedDetail SET NumUnitsReturned = ISNULL(NumUnitsReturned, 0) + " + sql(lReturn.NumUnitsReturned) + " WHERE GoodsReceivedDetailID = " +
                                  "(SELECT MIN(GoodsReceivedDetailID) FROM SdlGoodsReceivedDetail WHERE OrderNumber = " + lOrder + " AND ProductID = " + lReturn.ProductID + ")");
                    // Units pass through GetUnitsAsDbBalance and are negated, so the stock goes
                    // down.
                    decimal lBalance = GoodsOnHand.GetUnitsAsDbBalance(SdlCache.GetProduct(lReturn.ProductID), lReturn.NumUnitsReturned);
                    SdhProduct.UpdateStockOnHand(lReturn.ProductID, lAreaID, -lBalance, -lBalance, false, pActiveUserID, lReturn.UnitPrice, lReturn.OrderNumber, "returned to the supplier");
                }
                return true;
            }
        }

        /// <summary>A GRV as the list shows it: its number, when received, the supplier, invoice and storage area, its totals and what went back.</summary>
        public class GoodsReceivedListDetails
        {
            public string OrderNumber = "";
            public DateTime DateTimeReceived;
            public int SupplierID;
            public string SupplierName = "";
            public string InvoiceNumber = "";
            public string StorageAreaName = "";
            public decimal Total;
            public decimal TaxTotal;
            public decimal ReturnedTotal;
        }

        /// <summary>
        /// The GRVs received from pStartDate to pEndDate (days), of the supplier (all for 0 or less), newest first; only those with goods
        /// returned to the supplier where pShowReturns. Totals are excl. tax, of the units received less those returned.
        /// </summary>
        public static List<GoodsReceivedListDetails> GetGoodsReceivedList(int pSupplierID, DateTime pStartDate, DateTime pEndDate, bool pShowReturns)
        {
            string lSQL = "SELECT H.OrderNumber, H.DateTimeReceived, H.SupplierID, A.Name AS SupplierName, H.InvoiceNumber, S.Name AS AreaName, " +
                          "(SELECT SUM((D.NumUnitsReceived - ISNULL(D.NumUnitsReturned, 0)) * D.UnitPrice) FROM SdlGoodsReceivedDetail D WITH (NOLOCK) WHERE D.OrderNumber = H.OrderNumber) AS Total, " +
                          "(SELECT SUM((D.NumUnitsReceived - ISNULL(D.NumUnitsReturned, 0)) * D.UnitPrice * D.TaxPerc / 100) FROM SdlGoodsReceivedDetail D WITH (NOLOCK) WHERE D.OrderNumber = H.OrderNumber) AS TaxTotal, " +
                          "(SELECT SUM(R.NumUnitsReturned * R.UnitPrice) FROM SdlGoodsReturnedDetail R WITH (NOLOCK) WHERE R.OrderNumber = H.OrderNumber) AS Returned " +
                          "FROM SdlGoodsReceivedHeader H WITH (NOLOCK) LEFT JOIN " + SdlCache.GetSharedTableName("SdAccounts") + " A WITH (NOLOCK) ON A.AccountID = H.SupplierID " +
                          "LEFT JOIN SdlStorageAreas S WITH (NOLOCK) ON S.AreaID = H.StorageAreaID WHERE H.DateTimeReceived >= " + DatabaseHandler.SQLDate(pStartDate.Date) +
                          " AND H.DateTimeReceived < " + DatabaseHandler.SQLDate(pEndDate.Date.AddDays(1)) + (pSupplierID > 0 ? " AND H.SupplierID = " + pSupplierID : "") +
                          (pShowReturns ? " AND EXISTS (SELECT * FROM SdlGoodsReturnedDetail R WITH (NOLOCK) WHERE R.OrderNumber = H.OrderNumber)" : "") + " ORDER BY H.DateTimeReceived DESC, H.OrderNumber";
            return SdlData.GetTable(lSQL).Rows.Cast<DataRow>().Select(R => new GoodsReceivedListDetails()
            {
                OrderNumber = SdlData.GetString(R, "OrderNumber"), DateTimeReceived = SdlData.GetDate(R, "DateTimeReceived"), SupplierID = SdlData.GetInt(R, "SupplierID"),
                SupplierName = SdlData.GetString(R, "SupplierName"), InvoiceNumber = SdlData.GetString(R, "InvoiceNumber"), StorageAreaName = SdlData.GetString(R, "AreaName"),
                Total = Math.Round(SdlData.GetDecimal(R, "Total"), 2), TaxTotal = Math.Round(SdlData.GetDecimal(R, "TaxTotal"), 2), ReturnedTotal = Math.Round(SdlData.GetDecimal(R, "Returned"), 2)
            }).ToList();
        }

        /// <summary>
        /// Deletes a GRV: what it brought goes out of stock and its header and lines go. False where there is no such GRV, some of its
        /// goods were used already, goods of it were returned, or the stock was closed since it was received.
        /// </summary>
        public static bool DeleteGoodsReceived(string pOrderNumber, int pActiveUserID)
        {
            GoodsReceivedHeader lHeader = GoodsReceivedHeader.GetGRVHeaderDetails(pOrderNumber, false);
            // Any return, even of a single unit, stops the delete.
            if (lHeader.OrderNumber.Length == 0 || GoodsReceivedDetails.GRVHasConsumed(pOrderNumber) || exists("SdlGoodsReturnedDetail", pOrderNumber) ||
                StockClose.StockIsClosedForDate(lHeader.DateTimeReceived))
            {
                return false;
            }
            // Stock goes out first, while the lines and header it was booked from still exist.
            GoodsOnHand.DeleteGoodsOnHand(pOrderNumber);
            GoodsReceivedDetails.DeleteGRVDetails(pOrderNumber);
            GoodsReceivedHeader.DeleteGRVHeader(pOrderNumber);
            SdlActivityLog.AddActivity("GRV " + pOrderNumber + " deleted", ActivityCategory.Stock, lHeader.SupplierID, pActiveUserID);
            return true;
        }

        /// <summary>
        /// 0 or less becomes -1, matching the -1 defaults of the header's IDs.
        /// </summary>
        static int id(DataRow pRow, string pColumn)
        {
            int lID = SdlData.GetInt(pRow, pColumn);
            return lID > 0 ? lID : -1;
        }

        /// <summary>The products' cost prices (SdlProducts.CostPrice) become the unit prices they were received at.</summary>
        public static void UpdateGRVProductCostPrices(List<DetailsStruct> pDetails)
        {
            // A null list does nothing. A product on several lines ends at the last line's price.
            foreach (DetailsStruct lLine in pDetails ?? new List<DetailsStruct>())
            {
                PosDb.Execute("UPDATE SdlProducts SET CostPrice = " + sql(lLine.UnitPrice) + " WHERE ProductID = " + lLine.ProductID);
            }
        }

        internal static bool exists(string pTable, string pOrderNumber)
        {
            // A null number counts as empty, and it is not trimmed.
            return Utils.CountRows(pTable, "WHERE OrderNumber = " + Utils.SQLString(pOrderNumber ?? "", false)) > 0;
        }

        internal static string sql(decimal pValue)
        {
            // Invariant culture keeps the decimal point a '.' whatever the machine's culture.
            return pValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
