/*
 * Loads every kind of stock movement of one product in a storage area over a date range into a new
 * StockMovement. GetStockMovementDetails runs one SQL query per kind of movement and maps each row
 * into a struct, which it appends to the matching public list. It builds the shared query pieces
 * once and reuses them across the queries: quoted date literals from sqlDate, the product-ID list,
 * the storage-area condition and the tax-excluded amount. Rows of the product's smaller unit are
 * converted through toMasterUnits. Any failure is logged and rethrown wrapped, so a caller gets
 * either a fully loaded object or an exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SBase;
using SdlUtils.Enums;

namespace SdlUtils
{
    /// <summary>
    /// What moved a stock product in and out of a storage area over a period, in the product's master units: goods
    /// received (SdlGoodsReceivedHeader/Detail), sales (SdTransactions; its smaller unit's sales counted in master units),
    /// transfers between areas (SdlStockTransfers), stock-take variances (SdlStockTake of takes whose stock was updated),
    /// stock issued (SdlIssuedStock), stock lost (SdlStockLoss) and POS returns (SdTransactions.ReturnedDate).
    /// </summary>
    public partial class StockMovement
    {
        #region Structs

        /// <summary>
        /// A goods-received line: Quantitiy is the units received less any returned on that line,
        /// and CostPrice is the line's UnitPrice. Only the product itself is loaded here, never its
        /// smaller unit.
        /// </summary>
        public struct GoodsRecievedStruct
        {
            public string OrderNumber;
            public int ProductID;
            public int SupplierID;
            public DateTime DateRecieved;
            public decimal Quantitiy;
            public decimal CostPrice;
        }

        /// <summary>A sale: Units in master units, CostPrice and SalesPrice (excl. tax) a unit sold.</summary>
        public struct SalesStruct
        {
            public int TransactionID;
            public int ProductID;
            public DateTime DateCreated;
            public decimal Units;
            public decimal CostPrice;
            public decimal SalesPrice;
        }

        /// <summary>
        /// One transfer row as stored, with both area IDs kept so a caller can tell the direction.
        /// The same value may sit in both Transfers lists.
        /// </summary>
        public struct TransferedStruct
        {
            public int ProductID;
            public int FromStorageAreaID;
            public int ToStorageAreaID;
            public DateTime TransferDate;
            public decimal Quantitiy;
            public decimal CostPrice;
        }

        /// <summary>The transfers into the area (In) and out of it (Out).</summary>
        public struct TransfersStruct
        {
            public List<TransferedStruct> In;
            public List<TransferedStruct> Out;
        }

        /// <summary>A stock take's variance: the units counted less the balance it found.</summary>
        public struct VarianceStruct
        {
            public int ScheduleID;
            public int ProductID;
            public DateTime DateCreated;
            public decimal Variance;
            public decimal CostPrice;
            public string Reason;
        }

        /// <summary>
        /// A stock issue: Quantitiy is read as stored, with no conversion to master units.
        /// </summary>
        public struct IssuedStruct
        {
            public int ProductID;
            public DateTime DateIssued;
            public decimal Quantitiy;
            public decimal CostPrice;
            public string Reason;
        }

        /// <summary>
        /// A stock loss: Quantitiy is in master units, and CostPrice is 0 where no sale transaction
        /// is linked to the loss.
        /// </summary>
        public struct LossStruct
        {
            public int ProductID;
            public DateTime DateCreated;
            public decimal Quantitiy;
            public decimal CostPrice;
            public string Reason;
        }

        /// <summary>A POS return: Units (master units) are those brought back into stock, 0 where the stock was written off.</summary>
        public struct ReturnsStruct
        {
            public int TransactionID;
            public int ProductID;
            public DateTime ReturnedDate;
            public decimal Units;
            public bool StockReturned;
            public decimal CostPrice;
            public decimal SalesPrice;
            public string ReturnedReason;
        }

        #endregion

        #region Fields

        /// <summary>
        /// The lists start empty rather than null, so a kind of movement with no rows in the period
        /// leaves an empty list.
        /// </summary>
        public List<GoodsRecievedStruct> GoodsRecieved = new List<GoodsRecievedStruct>();
        public List<SalesStruct> Sales = new List<SalesStruct>();
        /// <summary>
        /// Both transfer lists are created here, so callers can read In and Out without null
        /// checks.
        /// </summary>
        public TransfersStruct Transfers = new TransfersStruct() { In = new List<TransferedStruct>(), Out = new List<TransferedStruct>() };
        public List<VarianceStruct> Variances = new List<VarianceStruct>();
        public List<IssuedStruct> Issues = new List<IssuedStruct>();
        public List<LossStruct> Losses = new List<LossStruct>();
        public List<ReturnsStruct> Returns = new List<ReturnsStruct>();

        #endregion

        #region Load

        /// <summary>
        /// The movements of a product in a storage area (all areas for -1) from pFromDate to pToDate. Sales are those
        /// of the POS and other counters, or (pSoldViaResConf) those charged to a reservation or conference without a tab.
        /// </summary>
        public static StockMovement GetStockMovementDetails(int pProductID, int pStorageAreaID, DateTime pFromDate, DateTime pToDate, bool pSoldViaResConf)
        {
            try
            {
                StockMovement lMovement = new StockMovement();
                SdhProduct lProduct = SdlCache.GetProduct(pProductID);
                // Dates go into the SQL text as quoted literals, so they are built once and reused
                // by every query below.
                string lFrom = sqlDate(pFromDate), lTo = sqlDate(pToDate);
                // Adds the smaller unit's ID when there is one, so sales, losses and returns of
                // either product are found. For example, product 12 with smaller unit 34 gives
                // "(12, 34)", and without one it gives "(12)".
                string lProducts = "(" + pProductID + (lProduct != null && lProduct.SmallUnitsProductID > 0 ? ", " + lProduct.SmallUnitsProductID : "") + ")";
                // For -1 (any value of 0 or less), every area matches, but rows with no storage
                // area set are still left out.
                string lArea = pStorageAreaID > 0 ? " = " + pStorageAreaID : " IS NOT NULL";
                // This is the line amount less its five taxes, each taken as an absolute value, so
                // a negative line still gives a positive tax-excluded amount. For example, an
                // Amount of 115 with a Tax1 of 15 gives 100.
                string lExcl = "(ABS(Amount) - ABS(ISNULL(Tax1, 0)) - ABS(ISNULL(Tax2, 0)) - ABS(ISNULL(Tax3, 0)) - ABS(ISNULL(Tax4, 0)) - ABS(ISNULL(Tax5, 0)))";

                foreach (DataRow lRow in SdlData.GetTable("SELECT h.OrderNumber, d.ProductID, h.SupplierID, h.DateTimeReceived, d.NumUnitsReceived - ISNULL(d.NumUnitsReturned, 0) AS Units, d.UnitPrice " +
                    "FROM SdlGoodsReceivedDetail d WITH (NOLOCK) INNER JOIN SdlGoodsReceivedHeader h WITH (NOLOCK) ON h.OrderNumber = d.OrderNumber WHERE d.ProductID = " + pProductID +
                    " AND h.StorageAreaID" + lArea + " AND h.DateTimeReceived >= " + lFrom + " AND h.DateTimeReceived <= " + lTo + " ORDER BY h.DateTimeReceived").Rows)
                {
                    lMovement.GoodsRecieved.Add(new GoodsRecievedStruct()
                    {
                        OrderNumber = SdlData.GetString(lRow, "OrderNumber"), ProductID = pProductID, SupplierID = SdlData.GetInt(lRow, "SupplierID"),
                        DateRecieved = SdlData.GetDate(lRow, "DateTimeReceived"), Quantitiy = SdlData.GetDecimal(lRow, "Units"), CostPrice = SdlData.GetDecimal(lRow, "UnitPrice")
                    });
                }

                // The two conditions are exact opposites. A line on a tab, or one with neither a
                // reservation nor a conference reservation, counts as a counter sale, and every
                // other line counts as a reservation or conference sale. Each sale therefore falls
                // on exactly one side of pSoldViaResConf.
                string lSoldVia = pSoldViaResConf ? " AND ISNULL(PosTabID, 0) <= 0 AND (ISNULL(ReservationID, 0) > 0 OR ISNULL(Conf_ReservationID, 0) > 0)"
                                                  : " AND (ISNULL(PosTabID, 0) > 0 OR (ISNULL(ReservationID, 0) <= 0 AND ISNULL(Conf_ReservationID, 0) <= 0))";
                // Returned lines are left out here and loaded as returns below. Excluding zero
                // quantities keeps the price division below from dividing by zero.
                foreach (DataRow lRow in SdlData.GetTable("SELECT TransactionID, ProductID, DateCreated, Quantity, CostPrice, " + lExcl + " AS AmountExcl FROM SdTransactions WITH (NOLOCK) " +
                    "WHERE ProductID IN " + lProducts + " AND StorageAreaID" + lArea + " AND Cancel_TransactionID IS NULL AND Quantity <> 0 AND ReturnedDate <= '1900-01-01'" +
                    " AND DateCreated >= " + lFrom + " AND DateCreated <= " + lTo + lSoldVia + " ORDER BY DateCreated").Rows)
                {
                    int lSoldID = SdlData.GetInt(lRow, "ProductID");
                    lMovement.Sales.Add(new SalesStruct()
                    {
                        TransactionID = SdlData.GetInt(lRow, "TransactionID"), ProductID = lSoldID, DateCreated = SdlData.GetDate(lRow, "DateCreated"),
                        Units = toMasterUnits(lProduct, lSoldID, SdlData.GetDecimal(lRow, "Quantity")), CostPrice = SdlData.GetDecimal(lRow, "CostPrice"), SalesPrice = SdlData.GetDecimal(lRow, "AmountExcl") / Math.Abs(SdlData.GetDecimal(lRow, "Quantity"))
                    });
                }

                foreach (DataRow lRow in SdlData.GetTable("SELECT FromStorageAreaID, ToStorageAreaID, TransferDate, Quantity, CostPrice FROM SdlStockTransfers WITH (NOLOCK) WHERE ProductID = " + pProductID +
                    " AND TransferDate >= " + lFrom + " AND TransferDate <= " + lTo + (pStorageAreaID > 0 ? " AND (FromStorageAreaID = " + pStorageAreaID + " OR ToStorageAreaID = " + pStorageAreaID + ")" : "") +
                    " ORDER BY TransferDate").Rows)
                {
                    TransferedStruct lTransfer = new TransferedStruct()
                    {
                        ProductID = pProductID, FromStorageAreaID = SdlData.GetInt(lRow, "FromStorageAreaID"), ToStorageAreaID = SdlData.GetInt(lRow, "ToStorageAreaID"),
                        TransferDate = SdlData.GetDate(lRow, "TransferDate"), Quantitiy = SdlData.GetDecimal(lRow, "Quantity"), CostPrice = SdlData.GetDecimal(lRow, "CostPrice")
                    };
                    // With all areas selected, every transfer goes into both Out and In, so
                    // transfers net to zero across the whole stock.
                    if (pStorageAreaID <= 0 || lTransfer.FromStorageAreaID == pStorageAreaID)
                    {
                        lMovement.Transfers.Out.Add(lTransfer);
                    }
                    // This is not an else branch, so a transfer whose source and destination are
                    // the same chosen area is listed both ways.
                    if (pStorageAreaID <= 0 || lTransfer.ToStorageAreaID == pStorageAreaID)
                    {
                        lMovement.Transfers.In.Add(lTransfer);
                    }
                }

                // a take's variance moves the stock when its stock is updated; one updated at the start of the period is in the opening balance
                foreach (DataRow lRow in SdlData.GetTable("SELECT t.ScheduleID, s.DateStockUpdated, t.UnitsRecorded - t.BalanceAvailable AS Variance, t.CostPrice, t.Reason FROM SdlStockTake t WITH (NOLOCK) " +
                    "INNER JOIN SdlStockSchedule s WITH (NOLOCK) ON s.ScheduleID = t.ScheduleID WHERE t.ProductID = " + pProductID + " AND t.StorageAreaID" + lArea +
                    " AND s.DateStockUpdated > " + lFrom + " AND s.DateStockUpdated <= " + lTo + " ORDER BY s.DateStockUpdated").Rows)
                {
                    // Variance is the count less the balance found. For example, 8 counted against
                    // 10 on record gives -2, and 12 counted gives +2.
                    lMovement.Variances.Add(new VarianceStruct()
                    {
                        ScheduleID = SdlData.GetInt(lRow, "ScheduleID"), ProductID = pProductID, DateCreated = SdlData.GetDate(lRow, "DateStockUpdated"),
                        Variance = SdlData.GetDecimal(lRow, "Variance"), CostPrice = SdlData.GetDecimal(lRow, "CostPrice"), Reason = SdlData.GetString(lRow, "Reason")
                    });
                }

                foreach (DataRow lRow in SdlData.GetTable("SELECT DateIssued, Quantity, CostPrice, Reason FROM SdlIssuedStock WITH (NOLOCK) WHERE ProductID = " + pProductID + " AND StorageAreaID" + lArea +
                    " AND DateIssued >= " + lFrom + " AND DateIssued <= " + lTo + " ORDER BY DateIssued").Rows)
                {
                    lMovement.Issues.Add(new IssuedStruct()
                    {
                        ProductID = pProductID, DateIssued = SdlData.GetDate(lRow, "DateIssued"), Quantitiy = SdlData.GetDecimal(lRow, "Quantity"),
                        CostPrice = SdlData.GetDecimal(lRow, "CostPrice"), Reason = SdlData.GetString(lRow, "Reason")
                    });
                }

                // The LEFT JOIN keeps losses that have no matching transaction, with their cost
                // set to 0 by ISNULL.
                foreach (DataRow lRow in SdlData.GetTable("SELECT l.ProductID, l.DateCreated, l.Quantity, ISNULL(t.CostPrice, 0) AS CostPrice, l.Reason FROM SdlStockLoss l WITH (NOLOCK) " +
                    "LEFT JOIN SdTransactions t WITH (NOLOCK) ON t.TransactionID = l.TransactionID WHERE l.ProductID IN " + lProducts + " AND l.StorageAreaID" + lArea +
                    " AND l.DateCreated >= " + lFrom + " AND l.DateCreated <= " + lTo + " ORDER BY l.DateCreated").Rows)
                {
                    int lLostID = SdlData.GetInt(lRow, "ProductID");
                    lMovement.Losses.Add(new LossStruct()
                    {
                        ProductID = lLostID, DateCreated = SdlData.GetDate(lRow, "DateCreated"), Quantitiy = toMasterUnits(lProduct, lLostID, SdlData.GetDecimal(lRow, "Quantity")),
                        CostPrice = SdlData.GetDecimal(lRow, "CostPrice"), Reason = SdlData.GetString(lRow, "Reason")
                    });
                }

                // a returned line brought back into stock has its stock updated and no stock loss (DoPOSReturns)
                foreach (DataRow lRow in SdlData.GetTable("SELECT TransactionID, ProductID, ReturnedDate, Quantity, CostPrice, " + lExcl + " AS AmountExcl, ReturnedReason, " +
                    "CASE WHEN StockUpdated = 1 AND NOT EXISTS (SELECT 1 FROM SdlStockLoss l WITH (NOLOCK) WHERE l.TransactionID = SdTransactions.TransactionID) THEN 1 ELSE 0 END AS StockReturned " +
                    "FROM SdTransactions WITH (NOLOCK) WHERE ProductID IN " + lProducts + " AND StorageAreaID" + lArea + " AND Cancel_TransactionID IS NULL" +
                    " AND ReturnedDate > '1900-01-01' AND ReturnedDate >= " + lFrom + " AND ReturnedDate <= " + lTo + " ORDER BY ReturnedDate").Rows)
                {
                    int lReturnedID = SdlData.GetInt(lRow, "ProductID");
                    // A line counts as returned to stock only where its stock was updated and no
                    // stock loss points at its transaction. A written-off line keeps its prices
                    // and reason but moves no units.
                    bool lReturned = SdlData.GetInt(lRow, "StockReturned") == 1;
                    lMovement.Returns.Add(new ReturnsStruct()
                    {
                        TransactionID = SdlData.GetInt(lRow, "TransactionID"), ProductID = lReturnedID, ReturnedDate = SdlData.GetDate(lRow, "ReturnedDate"), StockReturned = lReturned,
                        Units = lReturned ? toMasterUnits(lProduct, lReturnedID, Math.Abs(SdlData.GetDecimal(lRow, "Quantity"))) : 0,
                        CostPrice = SdlData.GetDecimal(lRow, "CostPrice"), SalesPrice = SdlData.GetDecimal(lRow, "AmountExcl"), ReturnedReason = SdlData.GetString(lRow, "ReturnedReason")
                    });
                }

                return lMovement;
            }
            catch (Exception ex)
            {
                // The error is logged before it is wrapped, so the log keeps the original
                // exception while the caller sees the product ID with it as the inner exception.
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw new Exception("Could not load the stock movement of product " + pProductID, ex);
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// A quantity of the product, or of its smaller unit, in the product's master units: a smaller unit holds its
        /// SalesQuantity of the master's content (SalesQuantity, or a litre or kilogram for a bulk product).
        /// </summary>
        private static decimal toMasterUnits(SdhProduct pProduct, int pProductID, decimal pQuantity)
        {
            // Rows of the product itself, or any row when the product is not in the cache, are
            // returned unchanged.
            if (pProduct == null || pProductID == pProduct.ProductID)
            {
                return pQuantity;
            }
            SdhProduct lSmaller = SdlCache.GetProduct(pProductID);
            decimal lContent = SdlCache.GetMasterUnitContent(pProduct);
            // If the smaller product is missing or either size is zero or less, the quantity is
            // returned unconverted rather than divided by zero.
            if (lSmaller == null || lSmaller.SalesQuantity <= 0 || lContent <= 0)
            {
                return pQuantity;
            }
            // For example, with a master content of 750 and a smaller unit whose SalesQuantity is
            // 25, selling 3 gives 3 × 25 / 750 = 0.1 master units.
            return pQuantity * lSmaller.SalesQuantity / lContent;
        }

        private static string sqlDate(DateTime pDate)
        {
            // The invariant culture keeps the separators fixed whatever the machine's locale is.
            // Milliseconds are kept, so the inclusive upper bounds in the queries compare to the
            // exact moment.
            return "'" + pDate.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture) + "'";
        }

        #endregion
    }
}
