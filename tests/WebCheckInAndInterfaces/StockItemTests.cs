using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static Lordalia.Tests.POS.Pos;

namespace Lordalia.Tests.WebCheckInAndInterfaces
{
    /// <summary>WEBController.CheckInAndInterfaces's stock item maintenance: smaller units and masters, scale numbers, categories and measures, prices and rates, stock, recipes.</summary>
    [Collection("Program")]
    public class StockItemTests
    {
        static void product(int pID, string pName, int pTypeID, string pMore = "")
        {
            Data.Basics();
            Db.Execute("INSERT INTO SdlProducts (ProductID, Name, Description, ProductTypeID, IsActive" + (pMore == "" ? "" : ", " + pMore.Split('=')[0]) + ") VALUES (" + pID + ", '" + pName + "', '" + pName + "', " +
                       pTypeID + ", 1" + (pMore == "" ? "" : ", " + pMore.Split('=')[1]) + ")");
        }

        static int[] ids(JToken pProducts)
        {
            return pProducts.Select(P => (int)P["ProductID"]).Where(I => I >= 1000200 && I < 1000300).ToArray();
        }

        [Fact]
        public void SmallerUnitsTheirMastersScaleNumbersCategoriesAndMeasures()
        {
            product(1000201, "W10 Gin", Data.kBar, "StockItem, MeasurementTypeID, SalesQuantity, SmallUnitsProductID, CostPrice=1, 1, 750, 1000202, 150");
            product(1000202, "W10 Gin tot", Data.kBar, "IsSmallProduct, MeasurementTypeID, SalesQuantity, ScaleProductID=1, 1, 25, 1000203");
            Assert.Equal(new[] { 1000202 }, ids(Get("LoadSmallerUnitProductsList", "pMeasurementTypeID=1")));
            Assert.Equal(new[] { 1000201 }, ids(Get("LoadChooseMasterProductList", "pMeasurementTypeID=1")));
            Assert.Equal(5m, (decimal)Get("GetSmallerUnitPrice", "pProductID=1000201"));
            Assert.True((bool)Get("ScaleProdIDExist", "pScaleProdID=1000203&pProductID=1000201"));
            Assert.False((bool)Get("ScaleProdIDExist", "pScaleProdID=1000203&pProductID=1000202"));
            Assert.Equal((1 + Convert.ToInt32(Data.Scalar("SELECT MAX(ScaleProductID) FROM SdlProducts"))).ToString(), (string)Get("GetNextScaleProdID"));

            Assert.False((bool)Get("RemoveSmallerUnitFromProduct", "pIsActive=false&pSmallUnitProductID=1000201"));
            Assert.True((bool)Get("RemoveSmallerUnitFromProduct", "pIsActive=false&pSmallUnitProductID=1000202"));
            Assert.Equal(DBNull.Value, Data.Scalar("SELECT SmallUnitsProductID FROM SdlProducts WHERE ProductID = 1000201"));
            Assert.Equal("Smaller unit", (string)Get("LoadDeletedProductsListStruct", "pProduct=true&pCategory=false&pSubCategory=false&pIsSmallerUnits=true").Single(D => (int)D["ID"] == 1000202)["Kind"]);

            Db.Execute("INSERT INTO SdlProductTypes (ProductTypeID, Name, Description, IsActive, TaxID) VALUES (1000204, 'W10 Cellar', 'W10 Cellar', 1, NULL)");
            Db.Execute("INSERT INTO SdlSubCategories (SubCategoryID, ProductTypeID, Name, IsActive) VALUES (1000205, " + Data.kBar + ", 'W10 Spirits', 1), (1000206, " + Data.kBar + ", 'W10 Old', 0)");
            Db.Execute("UPDATE SdlProducts SET SubCategoryID = 1000205 WHERE ProductID = 1000201");
            Assert.Equal("W10 Spirits", (string)Get("GetSubCategory", "pSubCategoryID=1000205")["Name"]);
            JToken lCategories = Get("GetAllMainAndSubCategories", "pProductTypeID=" + Data.kBar + "&pCategoryID2=1000204&pCategoryID3=0&pCategoryID4=0&pCategoryID5=0")["Categories"];
            Assert.Equal("W10 Bar:W10 Spirits,W10 Cellar:", String.Join(",", lCategories.Select(C => C["Name"] + ":" + String.Join("/", C["SubCategories"].Select(S => (string)S["Name"])))));
            Assert.True((bool)Get("UpdateProductCategory", "pOriginalProductTypeID=" + Data.kBar + "&pProductTypeID=1000204&pSubCategoryID=1000205&pSubCategoryName=W10%20Strong&pActiveUser=" + Data.kUser));
            Assert.Equal(1000204, Convert.ToInt32(Data.Scalar("SELECT ProductTypeID FROM SdlProducts WHERE ProductID = 1000201")));
            Assert.False((bool)Get("UpdateProductCategory", "pOriginalProductTypeID=" + Data.kBar + "&pProductTypeID=1000204&pSubCategoryID=1000205&pSubCategoryName=&pActiveUser=" + Data.kUser));
            Assert.Equal("15", (string)Get("GetProductTaxPerc", "pProductTypeID=" + Data.kBar));
            Assert.Equal("0", (string)Get("GetProductTaxPerc", "pProductTypeID=1000204"));

            Db.Execute("INSERT INTO SdlProductVolumes (ProductVolumeID, Name, AmountInML) VALUES (1000207, 'W10 Magnum', 1500)");
            Assert.Contains("W10 Magnum", Get("loadMeasurements", "pMeasurementType=Volume&pIsBulk=false").Select(M => (string)M["Name"]));
            Assert.Equal("1L", (string)Get("loadMeasurements", "pMeasurementType=Volume&pIsBulk=true").Single()["Name"]);
        }

        [Fact]
        public void PricesUnderTheRatesStockOnHandAndRecipes()
        {
            product(1000211, "W10 Cider", Data.kBar);
            product(1000212, "W10 Shandy", Data.kBar, "IsRecipe=1");
            Db.Execute("INSERT INTO SdRecipeProducts (RecipeID, ProductID, Units, CostPrice) VALUES (1000212, 1000211, 0.5, 10)");
            Assert.False((bool)Get("IsProductLinkedToRate", "pProductID=1000211"));
            Assert.False((bool)Get("DoProductRates", "pProductID=1099999&pPrice=45"));
            Assert.True((bool)Get("DoProductRates", "pProductID=1000211&pPrice=45"));
            Assert.True((bool)Get("IsProductLinkedToRate", "pProductID=1000211"));
            Assert.Equal(45m, (decimal)Get("GetProductPriceWeb", "pRateNameID=" + Data.kRate + "&pProductID=1000211"));

            int lOnline = (int)Get("CountInternetRatesOnProduct");
            Db.Execute("UPDATE SdlProducts SET OwnWebsiteProduct = 1 WHERE ProductID = 1000211");
            Assert.Equal(lOnline + 1, (int)Get("CountInternetRatesOnProduct"));

            Assert.False((bool)Get("IsStockPerformedOnProduct", "pProductID=1000211"));
            Db.Execute("INSERT INTO SdlGoodsOnHand (ProductID, StorageAreaID, BalanceAvail, DateTimeReceived) VALUES (1000211, 1, 6, '1901-10-01')");
            Assert.True((bool)Get("IsStockPerformedOnProduct", "pProductID=1000211"));
            Assert.Equal(6m, (decimal)Get("GetProductBalanceInAllStorageAreas", "pProductID=1000211"));
            Db.Execute("INSERT INTO SdlGoodsReceivedHeader (OrderNumber, DateTimeReceived) VALUES ('W10-GRV1', '1901-10-01')");
            Db.Execute("INSERT INTO SdlGoodsReceivedDetail (OrderNumber, ProductID, UnitPrice, NumUnitsReceived) VALUES ('W10-GRV1', 1000211, 19.5, 6)");
            Assert.Equal(19.5m, (decimal)Get("GetProductLastPrice", "pProductID=1000211"));
            Assert.Contains(1000211, ids(Get("LoadProductsListStruct", "pCategoryID=" + Data.kBar + "&pSubCategoryID=0&pShowSmallerUnits=false&pSearchStr=W10%20Ci")));

            JToken lRecipe = Get("LoadRecipes", "pOnlyActive=true&pForDate=1901-10-01").Single(R => (int)R["RecipeID"] == 1000212);
            Assert.Equal("W10 Shandy:1000211x0.5", lRecipe["Name"] + ":" + String.Join(",", lRecipe["Products"].Select(P => P["ProductId"] + "x" + (decimal)P["Units"])));
            Assert.Equal(new[] { 1000211 }, Get("GetRecipeProducts", "pRecipeID=1000212&pForDate=1901-10-01").Select(I => (int)I));
        }
    }
}
