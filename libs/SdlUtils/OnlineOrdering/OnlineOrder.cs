using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SBase;
using SdlUtils.Enums;
using SdlUtils.Structs;

namespace SdlUtils
{
    /// <summary>An order placed on the venue's online ordering site (SdOnlineOrders, its items SdOnlineOrderItems), opened as a POS table when it is taken on.</summary>
    public class OnlineOrder
    {
        /// <summary>An item ordered: Quantity of a product at the site's price a unit.</summary>
        public class OnlineOrderItem
        {
            public int ProductID;
            public int Quantity = 1;
            public decimal UnitPrice;
            public string Comment = "";
        }

        public int OrderID = -1;
        public string CustomerName = "";
        public string TelNumber = "";
        public string EmailAddress = "";
        public string Comments = "";
        public DateTime OrderDate;
        public int PosTabID = -1;
        public List<OnlineOrderItem> Items = new List<OnlineOrderItem>();

        public OnlineOrder()
        {
        }

        /// <summary>The order as saved (an empty one where there is none).</summary>
        public OnlineOrder(int pOrderID)
        {
            // Where no row is found every field keeps its default and OrderID stays -1, so a later
            // save() inserts the order as a new one.
            DataTable lTable = SdlData.GetTable("SELECT * FROM SdOnlineOrders WITH (NOLOCK) WHERE OrderID = " + pOrderID);
            if (lTable.Rows.Count == 0)
            {
                return;
            }
            DataRow lRow = lTable.Rows[0];
            OrderID = pOrderID;
            CustomerName = SdlData.GetString(lRow, "CustomerName");
            TelNumber = SdlData.GetString(lRow, "TelNumber");
            EmailAddress = SdlData.GetString(lRow, "EmailAddress");
            Comments = SdlData.GetString(lRow, "Comments");
            OrderDate = SdlData.GetDate(lRow, "OrderDate");
            // A NULL PosTabID means the order has not been opened on the POS; -1 keeps
            // ConvertToPOSTable from taking it as opened.
            PosTabID = SdlData.Column(lRow, "PosTabID") == DBNull.Value ? -1 : SdlData.GetInt(lRow, "PosTabID");
            // Items come back in OrderItemID order, which is the order save() wrote them, so the
            // tab lines keep the order of the items.
            Items = SdlData.GetTable("SELECT ProductID, Quantity, UnitPrice, Comment FROM SdOnlineOrderItems WITH (NOLOCK) WHERE OrderID = " + pOrderID + " ORDER BY OrderItemID").Rows.Cast<DataRow>()
                           .Select(R => new OnlineOrderItem() { ProductID = SdlData.GetInt(R, "ProductID"), Quantity = SdlData.GetInt(R, "Quantity"), UnitPrice = SdlData.GetDecimal(R, "UnitPrice"), Comment = SdlData.GetString(R, "Comment") })
                           .ToList();
        }

        /// <summary>Saves the order with its items (a new one gets its OrderID); false where it has no items or an item is no active product.</summary>
        public bool save()
        {
            // The order is refused before anything is written if it has no items, an item has a
            // quantity of 0 or less, or a product is not cached or is inactive.
            if (Items == null || Items.Count == 0 || Items.Any(I => I.Quantity <= 0 || SdlCache.GetProduct(I.ProductID) == null || !SdlCache.GetProduct(I.ProductID).IsActive))
            {
                return false;
            }
            try
            {
                string[] lColumns = { "CustomerName", "TelNumber", "EmailAddress", "Comments" };
                // Each value is formatted for its own column, so lValues[i] belongs to lColumns[i]
                // and both arrays must keep the same order.
                string[] lValues = new[] { CustomerName, TelNumber, EmailAddress, Comments }.Select((V, i) => Tables.SQLString("SdOnlineOrders", lColumns[i], V, true)).ToArray();
                if (OrderID <= 0)
                {
                    // The row takes the server's GETDATE(), while this field takes the local
                    // clock, and the row's date is not read back.
                    OrderDate = DateTime.Now;
                    OrderID = PosDb.InsertIdentity("INSERT INTO SdOnlineOrders (" + string.Join(", ", lColumns) + ", OrderDate) VALUES (" + string.Join(", ", lValues) + ", GETDATE())", D => { });
                }
                else
                {
                    PosDb.Execute("UPDATE SdOnlineOrders SET " + string.Join(", ", lColumns.Select((C, i) => C + " = " + lValues[i])) + " WHERE OrderID = " + OrderID);
                    // All of the order's items are deleted and then written again from Items, so
                    // once the loop ends the saved items match the list.
                    PosDb.Execute("DELETE FROM SdOnlineOrderItems WHERE OrderID = " + OrderID);
                }
                foreach (OnlineOrderItem lItem in Items)
                {
                    PosDb.InsertIdentity("INSERT INTO SdOnlineOrderItems (OrderID, ProductID, Quantity, UnitPrice, Comment) VALUES (" + OrderID + ", " + lItem.ProductID + ", " + lItem.Quantity + ", @Price, " +
                                         Tables.SQLString("SdOnlineOrderItems", "Comment", lItem.Comment, true) + ")", D => D.AddParameter("@Price", DbType.Decimal, lItem.UnitPrice, ParameterDirection.Input));
                }
                // For a new order, the ID that InsertIdentity returned decides the answer: 0 or
                // less gives false.
                return OrderID > 0;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                // The error is logged here and then rethrown wrapped, so a database failure
                // reaches the caller as an exception and not as false.
                throw new Exception("Could not save the online order", ex);
            }
        }

        /// <summary>
        /// Opens the order as a POS table named after it, each item a sale line at its price (taxed as its category is), and
        /// returns the table's name; an order opened before gives its table again; "" where there is no such order or one of its products is gone.
        /// </summary>
        public string ConvertToPOSTable()
        {
            if (OrderID <= 0)
            {
                return "";
            }
            // An order that already has a tab gets that tab's name back, and no lines are added a
            // second time.
            if (PosTabID > 0)
            {
                return SdhPosTab.GetName(PosTabID);
            }
            // This check runs before the tab is saved, so a missing product leaves no empty tab
            // behind. Inactive products pass this check.
            if (Items.Any(I => SdlCache.GetProduct(I.ProductID) == null))
            {
                return "";
            }
            // For example, order 42 with no customer name is named "Online #42".
            SdhPosTab lTab = new SdhPosTab() { Name = "Online #" + OrderID + (String.IsNullOrEmpty(CustomerName) ? "" : " " + CustomerName) };
            lTab.Save();
            foreach (OnlineOrderItem lItem in Items)
            {
                SdhProduct lProduct = SdlCache.GetProduct(lItem.ProductID);
                SdhTransaction lTran = new SdhTransaction(TransactionTypes.Sale)
                {
                    PosTabID = lTab.PosTabID, CategoryID = lProduct.ProductTypeID, SubCategoryID = lProduct.SubCategoryID, Quantity = (short)lItem.Quantity,
                    UnitPrice = lItem.UnitPrice, Amount = lItem.UnitPrice * lItem.Quantity, Comments = lProduct.Description, POSComment = lItem.Comment,
                    DateEffective = DateTime.Now, RateNameID = SdlCache.ActiveVenue.DefaultRateNameID
                };
                // This takes the first active tax of the product's category. The line is taxed
                // only where the tax found has an ID above 0.
                TaxInfo lTax = SdhTaxes.GetTaxInfos(lProduct.ProductTypeID, -1).FirstOrDefault(T => T.mIsActive);
                if (lTax.mTaxID > 0)
                {
                    lTran.Tax1ID = lTax.mTaxID;
                    lTran.Tax1 = SdlCache.CalculateTax(lTran.Amount, lTax.mTaxID);
                    lTran.Tax1Perc = lTax.mPercentage;
                }
                lTran.SaveNew(-1, -1, lItem.ProductID, -1, false, -1);
            }
            // The tab is recorded on the order only after every line has been saved.
            PosDb.Execute("UPDATE SdOnlineOrders SET PosTabID = " + lTab.PosTabID + " WHERE OrderID = " + OrderID);
            PosTabID = lTab.PosTabID;
            return lTab.Name;
        }
    }
}
