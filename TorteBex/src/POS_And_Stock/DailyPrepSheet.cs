/*
 * Builds a spreadsheet report, split by storage area, of the stock, small and recipe products sold
 * through POS tabs or mini-bar categories in a date range, and converts it to a Report.
 * DailyPrepSheetReport writes the header row and then, for each active storage area in SdlCache,
 * runs one grouped query. It hands each result row to insertValues, which writes one product line
 * and advances the shared row counter. A recipe line is followed by one indented line per
 * component, scaled by the recipe's sold quantity, and those lines are grouped beneath it.
 * mExcelView, mRow and mCol are reset at the start of each report call, so one instance builds one
 * report at a time.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using DatabaseHandlers;
using SBase;
using SdlUtils;
using SdlUtils.Structs;
using Utils = SBase.Utils;

#endregion

namespace TorteBex.POS_And_Stock
{
	public class DailyPrepSheet
	{
		private ClosedXML mExcelView; //A ClosedXML instance
		/// <summary>
		/// 1-based row and column cursors into mExcelView; insertValues advances mRow through its
		/// ref parameter.
		/// </summary>
		private int mRow;
		private int mCol;

		/// <summary>
		/// Keeps transactions whose DateEffective lies between pStartDate and pEndDate inclusive;
		/// both bounds are bound exactly as given, so their time parts matter.
		/// </summary>
		public Report DailyPrepSheetReport(DateTime pStartDate, DateTime pEndDate)
		{
			string title;
			var description = new List<string>();

			title = "Daily Prep Sheet";

			description.Add("This report displays a list of all stock products sold either via the POS system or mini bar" +
				" in each storage area to determine which products need to be replaced and where.");
			description.Add("Products that have reached their re-order levels will be indicated on the report.");
			description.Add("The following is displayed: Quantities sold and the remaining stock on hand in the specific" +
				" storage area.");

			mExcelView = new ClosedXML("Daily Prep Sheet");

			mRow = 1;
			mCol = 1;

			// Row 1 is registered as the column headers range; insertValues writes by column
			// number into the layout set up below (3 qty sold, 4 its unit, 5 stock on hand, 6 its
			// unit, 7 re-order level, 8 comment).
			mExcelView.addRowToColumnHeadersRange(mRow);
			mExcelView.setRowFontBold(mRow);

			//Product
			mExcelView.setColWidth(mCol, 12);
			mExcelView.setColFontSize(mCol, 8);
			mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
			mExcelView.setCellValue(mRow, mCol, "Product");
			mCol++;

			//Transactions Amount
			mExcelView.setColWidth(mCol, 16);
			mExcelView.setColFontSize(mCol, 8);
			mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
			mExcelView.setCellValue(mRow, mCol, "Transactions Amount");
			mCol++;

			//Qty Sold
			mExcelView.setColWidth(mCol, 9);
			mExcelView.setColFontSize(mCol, 8);
			mExcelView.setColAlignment(mCol, HorizontalAlignment.Center);
			mExcelView.setCellValue(mRow, mCol, "Qty Sold");
			mCol++;

			//Qty Label
			mExcelView.setColWidth(mCol, 9);
			mExcelView.setColFontSize(mCol, 8);
			mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
			// Columns 4 and 6 have blank headers because they hold the measurement string for the
			// quantity to their left.
			mExcelView.setCellValue(mRow, mCol, "");
			mCol++;

			//Stock On Hand
			mExcelView.setColWidth(mCol, 10);
			mExcelView.setColFontSize(mCol, 8);
			mExcelView.setColAlignment(mCol, HorizontalAlignment.Center);
			mExcelView.setCellValue(mRow, mCol, "Stock on Hand");
			mCol++;

			//Stock Label
			mExcelView.setColWidth(mCol, 9);
			mExcelView.setColFontSize(mCol, 8);
			mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
			mExcelView.setCellValue(mRow, mCol, "");
			mCol++;

			//Re-Order Level
			mExcelView.setColWidth(mCol, 10);
			mExcelView.setColFontSize(mCol, 8);
			mExcelView.setColAlignment(mCol, HorizontalAlignment.Center);
			mExcelView.setCellValue(mRow, mCol, "Re-Order Level");
			mCol++;

			//Comment
			mExcelView.setColWidth(mCol, 8);
			mExcelView.setColFontSize(mCol, 8);
			mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
			mExcelView.setCellValue(mRow, mCol, "Comment");

			// Two increments leave a blank row between the header and the first storage area.
			mRow++;
			mRow++;

			mCol = 1;

			foreach(var storageArea in SdlCache.StorageAreas)
			{
				// Inactive areas write nothing, not even a heading row.
				if(storageArea.IsActive)
				{
					mExcelView.setRowFontBold(mRow);

					// Column 1's width becomes 17 here, replacing the 12 set for the header.
					mExcelView.setColWidth(mCol, 17);
					mExcelView.setColFontSize(mCol, 8);
					mExcelView.setCellColor(mRow, mCol, Color.LightGray);
					mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
					mExcelView.setCellValue(mRow, mCol, storageArea.Name);

					mRow++;
					mCol = 1;

					//#SD-623
					var query =
	@"SELECT SdTransactions.ProductID,
SUM(Amount) AS TotalAmount,
SUM(Quantity) AS QuantitySold,
(SELECT SUM(Quantity) 
FROM SdTransactions T 
INNER JOIN SdlProducts ON T.ProductID=SdlProducts.ProductID 
WHERE PosTabId IS NOT NULL 
AND T.StorageAreaID=" + Utils.SQLSetIdStr(storageArea.AreaID) + @" 
AND (StockItem = " + DatabaseHandler.SQLBoolean(true) + @"
OR IsSmallProduct = " + DatabaseHandler.SQLBoolean(true) + @"
OR IsRecipe=" + DatabaseHandler.SQLBoolean(true) + @") 
AND T.Cancel_TransactionID IS NULL 
AND T.DateEffective>=@StartDate
AND T.DateEffective<=@EndDate 
AND T.ProductID=SdTransactions.ProductID 
AND T.StockUpdated=" + DatabaseHandler.SQLBoolean(false) + @") AS UnProcessesQuantity 
FROM SdTransactions 
INNER JOIN SdlProducts ON SdTransactions.ProductID=SdlProducts.ProductID 
WHERE StorageAreaID=" + Utils.SQLSetIdStr(storageArea.AreaID) + @" 
AND (StockItem = " + DatabaseHandler.SQLBoolean(true) + @" 
OR IsSmallProduct = " + DatabaseHandler.SQLBoolean(true) + @" 
OR IsRecipe = " + DatabaseHandler.SQLBoolean(true) + @") 
AND (PosTabID IS NOT NULL 
OR (SELECT IsMiniBar FROM SdlProductTypes WHERE SdlProductTypes.ProductTypeID=SdTransactions.CategoryID) = " + DatabaseHandler.SQLBoolean(true) + @")
AND (Cancel_TransactionID IS NULL 
OR SdTransactions.TransactionID IN (SELECT TransactionID FROM SdlStockLoss S WHERE S.TransactionID=SdTransactions.TransactionID))
AND SdTransactions.DateEffective>=@StartDate 
AND SdTransactions.DateEffective<=@EndDate 
GROUP BY SdTransactions.ProductID";

					// The query above groups, by product, the amount and quantity of this area's
					// transactions on stock, small or recipe products that came from a POS tab or
					// a mini-bar category, are not cancelled unless logged as stock loss, and fall
					// within the dates. Its fourth column is the POS-tab quantity whose stock is
					// not yet updated. Only the dates are bound as parameters; the area ID and
					// boolean literals are inlined.
					var param = new List<DBParam>();
					var p = new DBParam();
					p.Name = "@StartDate";
					p.DBType = DbType.DateTime;
					p.Value = pStartDate;
					param.Add(p);
					p = new DBParam();
					p.Name = "@EndDate";
					p.DBType = DbType.DateTime;
					p.Value = pEndDate;
					param.Add(p);

					// Result columns by index: 0 ProductID, 1 TotalAmount, 2 QuantitySold, 3
					// unprocessed quantity.
					var dref = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(query, param));
					foreach(DataRow dr in dref.Rows)
					{
						var product = SdlCache.GetProduct(Utils.SQLObjectGetId(dr[0]));
						SdhProduct measurement = null;
						int id = product.ProductID;
						// Convert.ToInt32 rounds the summed quantity to a whole number before it
						// is held as decimal, e.g. 3.4 becomes 3.
						decimal qtySold = Convert.ToInt32(dr[2]);
						decimal unprocessedQty = Utils.SQLObjectGetDecimal(dr[3]);

						// A small product with a master reads its balance from the master: id
						// switches to the master's ProductID while the line still shows the small
						// product's name.
						if(product.IsSmallProduct && product.MasterProductID > 0)
						{
							measurement = SdlCache.GetProduct(product.MasterProductID);
							if(measurement != null) id = measurement.ProductID;
						}

						if(product.IsRecipe)
						{
							List<int> productIDs = Recipes.GetRecipeProductIDs(product.ProductID, pStartDate); //#SD-2451

							// The recipe line is written first, so recipeRow points at the line
							// where the first component will go.
							insertValues(ref mRow, dr, product, qtySold, unprocessedQty, id, storageArea.AreaID); //#SD -2242

							int recipeRow = mRow;

							foreach(var productID in productIDs)
							{
								//#SD-959
								var component = SdlCache.GetProduct(productID);
								var initialId = component.ProductID;
								// Converts the per-recipe component quantity into stock units:
								// bulk type 1 divides by 1000, bulk type 2 by 1000000, otherwise
								// by a positive SalesQuantity. E.g. 250 of a bulk gram product
								// becomes 0.25; 2 of a product with SalesQuantity 4 becomes 0.5.
								decimal componentQtySold = Recipes.GetRecipeProductQty(product.ProductID, component.ProductID, pStartDate);

								if(component.IsBulkProduct)
								{
									if(component.MeasurementTypeID == 1) //grams
										componentQtySold = componentQtySold/1000;
									else if(component.MeasurementTypeID == 2) //mililitres
										componentQtySold = componentQtySold/1000000;
								}
								else if(component.SalesQuantity > 0)
								{
									componentQtySold = componentQtySold/component.SalesQuantity;
								}

								// Per-recipe amounts are multiplied by the recipe's counts: 0.25
								// per recipe times 8 sold gives 2.
								decimal componentSoldQty = componentQtySold*qtySold;
								decimal componentQtyUnprocessed = componentQtySold*unprocessedQty;
								

								if(component.IsSmallProduct && component.MasterProductID > 0)
								{
									var d = SdlCache.GetProduct(component.MasterProductID);

									if(d != null)
										initialId = d.ProductID;
								}

								// A null DataRow makes insertValues indent the component's name
								// and leave the amount column empty.
								insertValues(ref mRow, null, component, componentSoldQty, componentQtyUnprocessed, initialId, storageArea.AreaID);
							}

							// Groups the component lines under their recipe line.
							mExcelView.group(recipeRow, mRow - 1);
						}
						else
						{
							insertValues(ref mRow, dr, product, qtySold, unprocessedQty, id, storageArea.AreaID); //#SD -2242
						}
					}

					// A blank row separates storage areas.
					mRow++;
				}
			}

			return ReportConverter.Converter.ConvertFromExcel(mExcelView,title,description,pStartDate,pEndDate);
		}

		/// <summary>
		/// Writes one product line at pRow and advances pRow by one. pID is the product whose
		/// balance is read in storage area SAID (the master for a small product), pD is the query
		/// row or null for a recipe component, and pQtySold is already in stock units.
		/// </summary>
		private void insertValues(ref int pRow, DataRow pD, SdhProduct pProduct, decimal pQtySold, decimal pUnprocessedSty, int pID, int SAID)
		{

			var balance = SdhProducts.GetCurrentBalanceInStorageArea(pID, SAID);
			// Puts the stored balance in the same units as the quantities, e.g. 5000 for a bulk
			// gram product becomes 5.
			balance = calculateBalance(pProduct, balance);

			var remainingBalance = balance + pQtySold;
			decimal unprocessedQty;
			unprocessedQty = 0;

			string mod = "";

			string bal2Mod="";
			
			mExcelView.setCellAlignment(pRow, 3, HorizontalAlignment.Center);
			mExcelView.setCellAlignment(pRow, 5, HorizontalAlignment.Center);
			mExcelView.setCellAlignment(pRow, 7, HorizontalAlignment.Center);

			if(pProduct.IsRecipe)
			{
				mExcelView.setRowFontBold(pRow);
			}

			// Component lines (null pD) are indented by three spaces.
			mExcelView.setCellValue(pRow, 1, pD != null ? pProduct.Name : "   " + pProduct.Name);

			if(pD != null)
			{
				// The amount is written only for lines that came from the query.
				mExcelView.setColFormat(2, mExcelView.getCurrencyFormat());
				mExcelView.setCellValue(pRow, 2, Convert.ToDecimal(pD[1]));
			}

			//Sold Quantity
			SdhProduct convertedProduct = null;
			string measurementString = SdlCache.GetProductMeasurementString(pProduct);
			// The quantity is passed by ref to SdlCache.doStockProductFractionUnits, so column 3
			// shows whatever that call leaves in pQtySold; unprocessedQty and convertedProduct
			// carry over through the next two calls.
			SdlCache.doStockProductFractionUnits(pProduct, ref pQtySold, ref unprocessedQty, ref convertedProduct);
			mExcelView.setCellValue(pRow, 3, pQtySold);
			mExcelView.setCellValue(pRow, 4, measurementString);

			//Stock on Hand
			SdlCache.doStockProductFractionUnits(pProduct, ref remainingBalance, ref unprocessedQty, ref convertedProduct);
			SdlCache.doStockProductFractionUnits(pProduct, ref balance, ref unprocessedQty, ref convertedProduct);
			mod = "";
			bal2Mod= Convert.ToString(balance);
			// For unit-measured products the balance text is cut at the decimal point without
			// rounding, so "3.75" shows as "3"; other measurements keep the full text.
			if(measurementString.Trim().ToUpper() == "UNITS")
			{
				if(bal2Mod.Contains("."))
				{
					mod = bal2Mod.Substring(0, bal2Mod.IndexOf("."));
				}
				else
				{
					mod = bal2Mod;
				}
			}
			else
				mod = bal2Mod;

			//#SD-1505
			mExcelView.setCellValue(pRow, 5, !pProduct.IsRecipe ? mod : "n/a");
			mExcelView.setCellValue(pRow, 6, !pProduct.IsRecipe ? measurementString : "n/a");
			mExcelView.setCellValue(pRow, 7, !pProduct.IsRecipe && !pProduct.IsSmallProduct ? pProduct.ReOrderLevel.ToString() : "n/a");

			if(!pProduct.IsRecipe && !pProduct.IsSmallProduct)
			{
				decimal unproStock;

				unproStock = 0;
				// When a converted product came back, the leftover unprocessedQty is scaled by its
				// SalesQuantity and divided by this product's SalesQuantity, or by 1000 or 1000000
				// for types 1 and 2, or by 1. E.g. 2 × 6 / 12 adds 1.
				if(convertedProduct != null)
				{
					unproStock = unproStock +
					             Convert.ToDecimal(unprocessedQty) * convertedProduct.SalesQuantity /
					             (pProduct.SalesQuantity > 0
						             ? pProduct.SalesQuantity
						             : pProduct.MeasurementTypeID == 1
							             ? 1000
							             : pProduct.MeasurementTypeID == 2 ? 1000000 : 1);
				}

				// Reaching or falling below ReOrderLevel flags the line: balance 4 with level 5
				// shows Re-Order, 6 does not.
				if(balance + unproStock <= pProduct.ReOrderLevel)
				{
					mExcelView.setCellFontColor(pRow, 8, Color.Red);
					mExcelView.setCellValue(pRow, 8, "Re-Order");
				}
			}

			pRow++;
		}

		/// <summary>
		/// Converts a raw balance into stock units by measurement type: bulk products divide by
		/// 1000 for type 1 and 1000000 for type 2, others divide by a positive SalesQuantity; any
		/// other type or a zero SalesQuantity returns the value unchanged.
		/// </summary>
		private decimal calculateBalance(SdhProduct pProduct, decimal pRemainBalance)
		{
			switch(pProduct.MeasurementTypeID)
			{
				case 1: //grams
					if(pProduct.IsBulkProduct)
						pRemainBalance = pRemainBalance/1000;
					else if(pProduct.SalesQuantity > 0)
						pRemainBalance = pRemainBalance/pProduct.SalesQuantity;
					break;

				case 2: //mililitres
					if(pProduct.IsBulkProduct)
						pRemainBalance = pRemainBalance/1000000;
					else if(pProduct.SalesQuantity > 0)
						pRemainBalance = pRemainBalance/pProduct.SalesQuantity;
					break;
			}
			return pRemainBalance;
		}
	}
}
