using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using SdlUtils.Enums;

namespace SdlUtils
{
    /// <summary>The cache's products, stock measures, storage areas and users.</summary>
    public partial class SdlCache
    {
        #region Stock measures

        /// <summary>How the product is measured.</summary>
        public static MeasurementTypes GetProductMeasurementType(int pProductID)
        {
            SdhProduct lProduct = GetProduct(pProductID);
            // An unknown product counts as a counted unit.
            return lProduct == null ? MeasurementTypes.Unit : (MeasurementTypes)lProduct.MeasurementTypeID;
        }

        /// <summary>The name of the product's kind of measure: Units, Volume, Mass or Length.</summary>
        public static string GetProductMeasurementTypeString(SdhProduct pProduct)
        {
            // A null product or an unlisted type gives "Units".
            switch (pProduct == null ? 0 : pProduct.MeasurementTypeID)
            {
                case (int)MeasurementTypes.Volume:
                    return "Volume";
                case (int)MeasurementTypes.Weight:
                    return "Mass";
                case (int)MeasurementTypes.LINEAR:
                    return "Length";
                default:
                    return "Units";
            }
        }

        public static string GetProductMeasurementString(int pProductID)
        {
            return GetProductMeasurementString(GetProduct(pProductID));
        }

        /// <summary>
        /// What one master unit of the product holds: "Units" for a counted product, else its content (750ml, 1L,
        /// 500g, …; a litre or kilogram for a bulk product), named as the volume or weight lists name it where they do.
        /// </summary>
        public static string GetProductMeasurementString(SdhProduct pProduct)
        {
            // Measurement type IDs above LINEAR are treated as counted units.
            if (pProduct == null || pProduct.MeasurementTypeID == (int)MeasurementTypes.Unit || pProduct.MeasurementTypeID > (int)MeasurementTypes.LINEAR)
            {
                return "Units";
            }
            if (pProduct.MeasurementTypeID == (int)MeasurementTypes.LINEAR)
            {
                // A linear product's SalesQuantity is shown as millimetres.
                return pProduct.SalesQuantity.ToString("0.##") + "mm";
            }
            bool lVolume = pProduct.MeasurementTypeID == (int)MeasurementTypes.Volume;
            decimal lContent = GetMasterUnitContent(pProduct);
            if (lVolume)
            {
                // The name list is matched on exact equality, so only a content equal to a listed
                // amount takes its name. Unnamed volumes fall back: 1500 gives "1.5L", 330 gives
                // "330ml".
                ProductVolume lNamed = ProductVolumes.FirstOrDefault(V => V.AmountInML == (double)lContent);
                return lNamed != null ? lNamed.Name : lContent >= 1000 ? (lContent / 1000m).ToString("0.###") + "L" : lContent.ToString("0.##") + "ml";
            }
            ProductWeight lWeight = ProductWeights.FirstOrDefault(W => W.AmountInMG == (double)lContent);
            // Weights are in milligrams: 2500000 gives "2.5kg", 250000 gives "250g", 500 gives
            // "500mg".
            return lWeight != null ? lWeight.Name : lContent >= 1000000 ? (lContent / 1000000m).ToString("0.###") + "kg"
                : lContent >= 1000 ? (lContent / 1000m).ToString("0.##") + "g" : lContent.ToString("0.##") + "mg";
        }

        /// <summary>The named volumes (SdlProductVolumes), smallest first.</summary>
        public static List<ProductVolume> ProductVolumes
        {
            get
            {
                // The int cast drops any fraction of a stored amount.
                return getItem("ProductVolumes", () => SdlData.GetTable("SELECT * FROM SdlProductVolumes WITH (NOLOCK) ORDER BY AmountInML").Rows.Cast<DataRow>()
                    .Select(R => new ProductVolume() { VolumeID = SdlData.GetInt(R, "ProductVolumeID"), Name = SdlData.GetString(R, "Name"), AmountInML = (int)SdlData.GetDecimal(R, "AmountInML") }).ToList());
            }
        }

        /// <summary>The named weights (SdlProductWeights), lightest first.</summary>
        public static List<ProductWeight> ProductWeights
        {
            get
            {
                return getItem("ProductWeights", () => SdlData.GetTable("SELECT * FROM SdlProductWeights WITH (NOLOCK) ORDER BY AmountInMG").Rows.Cast<DataRow>()
                    .Select(R => new ProductWeight() { WeightID = SdlData.GetInt(R, "ProductWeightID"), Name = SdlData.GetString(R, "Name"), AmountInMG = (int)SdlData.GetDecimal(R, "AmountInMG") }).ToList());
            }
        }

        /// <summary>What a master unit of the product holds in its smaller units' measure: a litre or a kilogram (in ml or mg) for a bulk product, else its SalesQuantity.</summary>
        public static decimal GetMasterUnitContent(SdhProduct pProduct)
        {
            // Bulk content is 1000000 mg (1 kg) for weight. Any other bulk measure gets 1000, that
            // is 1 litre in ml.
            return pProduct.IsBulkProduct ? (pProduct.MeasurementTypeID == (int)MeasurementTypes.Weight ? 1000000m : 1000m) : pProduct.SalesQuantity;
        }

        /// <summary>
        /// Splits a quantity of a stock product into whole master units (pUnits) and the rest counted in the product's
        /// smaller units (pSmallerUnits, of pSmallerProduct). A product without smaller units keeps its quantity and
        /// gets no smaller units. For a bulk product the quantity is in litres or kilograms.
        /// </summary>
        public static void doStockProductFractionUnits(SdhProduct pProduct, ref decimal pUnits, ref decimal pSmallerUnits, ref SdhProduct pSmallerProduct)
        {
            // Only pSmallerUnits is reset. pSmallerProduct keeps whatever the caller passed on the
            // early returns, so callers start it as null.
            pSmallerUnits = 0;
            if (pProduct == null || pProduct.SmallUnitsProductID <= 0)
            {
                return;
            }
            SdhProduct lSmaller = GetProduct(pProduct.SmallUnitsProductID);
            if (lSmaller == null || lSmaller.SalesQuantity <= 0)
            {
                return;
            }
            // This is set before the content check, so a product with no content still reports its
            // smaller product, with 0 smaller units.
            pSmallerProduct = lSmaller;
            decimal lContent = GetMasterUnitContent(pProduct);
            if (lContent <= 0)
            {
                return;
            }
            // Truncate goes toward zero, so a negative balance keeps its sign in both parts: -2.5
            // bottles of 750ml with 25ml units give -2 and -15.
            decimal lWhole = Math.Truncate(pUnits);
            pSmallerUnits = Math.Round((pUnits - lWhole) * lContent / lSmaller.SalesQuantity, 2);
            pUnits = lWhole;
        }

        #endregion

        #region Storage areas and users

        /// <summary>The stock's storage areas (SdlStorageAreas), by name.</summary>
        public static List<StorageArea> StorageAreas
        {
            get
            {
                return getItem("StorageAreas", () => SdlData.GetTable("SELECT * FROM SdlStorageAreas WITH (NOLOCK) ORDER BY Name").Rows.Cast<DataRow>()
                    .Select(R => new StorageArea() { AreaID = SdlData.GetInt(R, "AreaID"), Name = SdlData.GetString(R, "Name"), IsActive = SdlData.GetBool(R, "IsActive") }).ToList());
            }
        }

        /// <summary>The name of a storage area; "" for an unknown area.</summary>
        public static string GetStorageAreaName(int pAreaID)
        {
            StorageArea lArea = StorageAreas.Find(A => A.AreaID == pAreaID);
            return lArea == null ? "" : lArea.Name;
        }

        /// <summary>True where the storage area holds no stock (SdlGoodsOnHand) and no terminal draws its stock from it (SxPosTerminalCategories).</summary>
        public static bool MayDeactivateStorageArea(int pStorageAreaID)
        {
            // Each scalar subquery yields exactly one row, so Rows[0] always exists, even for an
            // area with no stock rows.
            DataTable lTable = SdlData.GetTable("SELECT (SELECT SUM(BalanceAvail) FROM SdlGoodsOnHand WITH (NOLOCK) WHERE StorageAreaID = " + pStorageAreaID + ") AS Stock, " +
                                                "(SELECT COUNT(*) FROM SxPosTerminalCategories WITH (NOLOCK) WHERE StorageAreaID = " + pStorageAreaID + ") AS Terminals");
            return SdlData.GetDecimal(lTable.Rows[0], "Stock") == 0 && SdlData.GetInt(lTable.Rows[0], "Terminals") == 0;
        }

        #endregion

        #region Accounts and shared tables

        /// <summary>The name of an account (company, supplier, patron); "" for an unknown account.</summary>
        public static string GetAccountName(int pAccountID)
        {
            // The whole account table is read to look up one name. GetSharedTableName gives the
            // table's name.
            DataTable lAccounts = getItem("AccountNames", () => SdlData.GetTable("SELECT AccountID, Name FROM " + GetSharedTableName("SdAccounts") + " WITH (NOLOCK)"));
            DataRow lAccount = lAccounts.Rows.Cast<DataRow>().FirstOrDefault(R => SdlData.GetInt(R, "AccountID") == pAccountID);
            return lAccount == null ? "" : SdlData.GetString(lAccount, "Name");
        }

        #endregion

        #region Queries

        /// <summary>The first table of a data set; an empty table where it has none.</summary>
        public static DataTable GetDataTable(DataSet pDataSet)
        {
            // Never returns null: a null data set or one without tables gives a new empty table.
            return pDataSet != null && pDataSet.Tables.Count > 0 ? pDataSet.Tables[0] : new DataTable();
        }

        #endregion
    }

    /// <summary>A named volume (SdlProductVolumes).</summary>
    public class ProductVolume
    {
        public int VolumeID;
        public string Name;
        public int AmountInML;

        /// <summary>Stores the volume (a new one gets its ID); false without a name or a positive amount.</summary>
        public bool Save()
        {
            return saveMeasure("SdlProductVolumes", "ProductVolumeID", "AmountInML", ref VolumeID, Name, AmountInML);
        }

        /// <summary>Stores a named measure of SdlProductVolumes or SdlProductWeights.</summary>
        internal static bool saveMeasure(string pTable, string pKey, string pAmountColumn, ref int pID, string pName, int pAmount)
        {
            // A name of only spaces counts as missing.
            if (String.IsNullOrEmpty((pName ?? "").Trim()) || pAmount <= 0)
            {
                return false;
            }
            string lName = SBase.Utils.SQLString(pName.Trim(), false);
            // An update that touches no row, such as for an ID that is gone, falls through to an
            // insert. pID then takes the new row's ID.
            if (pID > 0 && PosDb.Execute("UPDATE " + pTable + " SET Name=" + lName + ", " + pAmountColumn + "=" + pAmount + " WHERE " + pKey + "=" + pID) > 0)
            {
                return true;
            }
            // The new ID replaces pID, so a failed insert is reported through pID not being
            // positive.
            pID = PosDb.InsertIdentity("INSERT INTO " + pTable + " (Name, " + pAmountColumn + ") VALUES (" + lName + ", " + pAmount + ")", D => { });
            return pID > 0;
        }
    }

    /// <summary>A named weight (SdlProductWeights).</summary>
    public class ProductWeight
    {
        public int WeightID;
        public string Name;
        public int AmountInMG;

        /// <summary>Stores the weight (a new one gets its ID); false without a name or a positive amount.</summary>
        public bool Save()
        {
            return ProductVolume.saveMeasure("SdlProductWeights", "ProductWeightID", "AmountInMG", ref WeightID, Name, AmountInMG);
        }
    }

    /// <summary>A storage area of the stock (SdlStorageAreas).</summary>
    public class StorageArea
    {
        public int AreaID;
        public string Name;
        public bool IsActive;

        /// <summary>Saves the storage area (a new one gets its AreaID).</summary>
        public bool Save()
        {
            // The returned ID replaces AreaID, and a positive one counts as saved.
            AreaID = PosDb.SaveRow("SdlStorageAreas", "AreaID", AreaID, true, new Dictionary<string, object>() { { "Name", Name ?? "" }, { "IsActive", IsActive } });
            return AreaID > 0;
        }
    }
}
