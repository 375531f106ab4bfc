/*
 * Carries a product's details for the POS as plain data with no behaviour. It covers category
 * links, stock, unit and scale options, pricing and a nested struct with the fields used for
 * display.
 */
using System.Collections.Generic;
using SdlUtils.Enums;

namespace StandalonePOS
{
    public class Product
    {
        public int ProductID { get; set; }
        public int SubCategoryID { get; set; }
        public int SubCategoryID2 { get; set; }
        public int SubCategoryID3 { get; set; }
        public int SubCategoryID4 { get; set; }
        public int SubCategoryID5 { get; set; }
        public int ProductTypeID { get; set; }
        public int SelectedProductTypeID { get; set; }
        public bool IsStockItem { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public decimal StockOnHand { get; set; }
        public bool IsSmallProduct { get; set; }
        public bool NeverSold { get; set; }
        public bool IsRecipe { get; set; }
        public bool OnlySoldSmallerUnits { get; set; }
        public int MasterProductID { get; set; }
        public int CategoryID2 { get; set; }
        public int CategoryID3 { get; set; }
        public int CategoryID4 { get; set; }
        public int CategoryID5 { get; set; }
        public bool IsPortioned { get; set; }
        public int PortionedProductID { get; set; }
        public bool SoldViaScale { get; set; }
        public int SmallUnitsProductID { get; set; }
        public bool IsBulkProduct { get; set; }
        public int MeasurementTypeID { get; set; }
        public decimal SalesQuantity { get; set; }
        public int ScaleProductID { get; set; }
        public decimal RRP { get; set; }
        /// <summary>
        /// Stays null until assigned, so callers must check it before enumerating.
        /// </summary>
        public List<int> SellingOptions { get; set; }
        public bool CanBeSoldAsDouble { get; set; }
        public RateTypeConsts RateType { get; set; }
        public decimal Price { get; set; }
        public ReturnedTypes ReturnedType { get; set; }
        public string PriceText { get; set; }
        public string BarCode { get; set; }
        /// <summary>
        /// Because ProductDisplayStruct is a struct, reading this property returns a copy.
        /// Assigning one field through the property does not compile, so the whole struct has to be
        /// assigned.
        /// </summary>
        public ProductDisplayStruct ProductDisplay { get; set; }

        /// <summary>
        /// Assigning a value of this struct copies all six fields, so changing one copy leaves the
        /// others unchanged.
        /// </summary>
        public struct ProductDisplayStruct
        {
            public string Name;
            public int StorageAreaID;
            public bool IsStockItem;
            public decimal StockOnHand;
            public string PriceText;
            public string Barcode;
        }
    }
}
