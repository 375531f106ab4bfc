/*
 * Lists each active recipe with its ingredient cost, today's default-rate selling price and GP %,
 * with each ingredient on its own row beneath it. Default-rate prices are loaded once. Each
 * recipe's ingredient costs are computed in a list whose order matches the ingredients, so the sum
 * feeds the recipe row and each entry feeds its ingredient row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SdlUtils;
using SdlUtils.Structs;
using TorteBex.ReportConverter;

namespace TorteBex.POS_And_Stock
{
    public class RecipeProducts
    {
        private ClosedXML mExcelView;
        private int mRow;

        /// <summary>
        /// Each active recipe with its cost (the units of each ingredient at the ingredient's recipe cost price, else its last
        /// cost price), its selling price on the default rate today and the gross profit %, and under it its ingredients.
        /// </summary>
        public Report RecipeProductsReport()
        {
            string lTitle = "Recipe Products";
            List<string> lDescription = new List<string>() { "This report displays a list of each recipe with the Cost Price, Selling Price and GP%.", "Along with any products linked to that recipe." };
            mExcelView = new ClosedXML(lTitle);
            mRow = 1;
            mExcelView.setColumnHeaders(mRow++, "Recipe", "Product", "Units", "Cost Price", "Selling Price", "GP %");
            mExcelView.setColFormat(4, mExcelView.getCurrencyFormat());
            mExcelView.setColFormat(5, mExcelView.getCurrencyFormat());
            // Prices are loaded once for the default rate and the current month, then reused for
            // every recipe.
            SdhMonthRates lRates = new SdhMonthRates();
            lRates.Load(SdlCache.ActiveVenue.DefaultRateNameID, DateTime.Today.Month, DateTime.Today.Year);
            foreach (SdhProduct lRecipe in SdlCache.Products.Where(P => P.IsRecipe && P.IsActive).OrderBy(P => P.Name))
            {
                List<RecipeProductDetails> lIngredients = Recipes.Load(lRecipe.ProductID, DateTime.Today).Products;
                // Each ingredient costs its units times its recipe cost price, or its last cost
                // price where the recipe cost is zero or less. For example, 0.5 units at 12 gives
                // 6.
                List<decimal> lCosts = lIngredients.Select(I => I.Units * (I.CostPrice > 0 ? I.CostPrice : SdhProduct.GetProductLastPrice(I.ProductId))).ToList();
                decimal lPrice = lRates.GetProductPrice(lRecipe.ProductID, DateTime.Today);
                SdhProductType lCategory = SdlCache.GetProductType(lRecipe.ProductTypeID);
                // GP is derived from the tax-inclusive price, the summed ingredient cost and the
                // category's tax percentage. A recipe without a category uses tax info for ID 0.
                SdlCache.CalculationType lProfit = SdlCache.CalculateAmountsFromPriceIncl(lPrice, lCosts.Sum(), (decimal)SdlCache.GetTaxInfo(lCategory == null ? 0 : lCategory.TaxID).mPercentage, false);
                // Only the recipe row is bold, which sets it apart from the plain ingredient rows
                // under it.
                mExcelView.setRowFontBold(mRow);
                mExcelView.setRowValues(mRow++, lRecipe.Name, null, null, lCosts.Sum(), lPrice, lProfit.mGpPercentage);
                for (int i = 0; i < lIngredients.Count; i++)
                {
                    mExcelView.setRowValues(mRow++, null, SdhProducts.GetProductName(lIngredients[i].ProductId), lIngredients[i].Units, lCosts[i]);
                }
            }
            mExcelView.adjustToContents();
            return Converter.ConvertFromExcel(mExcelView, lTitle, lDescription, DateTime.Today, DateTime.Today);
        }
    }
}
