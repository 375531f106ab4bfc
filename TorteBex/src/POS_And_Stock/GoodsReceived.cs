/*
 * Builds a goods-received spreadsheet for a date range and converts it to a Report. A header query
 * returns one row per delivery, joined to its supplier account, optionally limited to one
 * receiving user and sorted by receive date or supplier name. A second query reads every detail
 * line once, with returned units summed. For each delivery that has detail lines, the loop writes
 * a grey header block, a values row and a product header, then scans the whole detail table for
 * lines with the same order number. excelView, row and col are reset on each call.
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
	public class GoodsReceived
	{
		private ClosedXML excelView;	//A ClosedXML instance
		/// <summary>
		/// 1-based cursors; col restarts at 1 for each header block while row only moves down.
		/// </summary>
		private int row;
		private int col;
		
		/// <summary>
		/// pEmployee above zero limits to one receiving user, otherwise all users are shown;
		/// pByDate sorts by receive date, otherwise by supplier name.
		/// </summary>
		public Report GoodsReceivedReport(DateTime pStartDate, DateTime pEndDate, bool pByDate, bool pLordaliaVariance, int pEmployee)
		{
			string title;
			var description = new List<string>();
			
			title ="Goods Received";
			
			description.Add("This report displays a list of all stock received within the user specified time period.");
			description.Add("The report can be sorted according to names of suppliers or receival dates. The option is given "
			                  +"to show only goods received entries logged for a certain user or for all users.");
			excelView = new ClosedXML("Goods Received");
			row = 1;
			col = 1;
			// The accounts table name comes from SdlCache and is spliced into both the join and
			// the supplier-name sort.
			var accounts = SdlCache.GetSharedTableName("SdAccounts");
			string query = @"SELECT G.DateTimeReceived,G.OrderNumber,G.InvoiceNumber,G.DiscountAmount,G.DeliveryCost,G.SupplierID,G.StorageAreaID,
                            G.ReceivingUserID,G.InvoiceAmount,(SELECT COUNT(*) FROM SdlGoodsReceivedDetail 
                            WHERE SdlGoodsReceivedDetail.OrderNumber=G.OrderNumber),G.DiscountIncTax,G.DeliveryCostInclTax,G.DeliveryCostInclTax,G.CurrencyNumber,G.ForeignRate
                            FROM SdlGoodsReceivedHeader G 
                            INNER JOIN " + accounts + " ON G.SupplierID=" + accounts + @".AccountID 
                            WHERE G.DateTimeReceived>=@StartDate AND G.DateTimeReceived<=@EndDate";
			
			// Exclude internal GoodsReceived 'LORDALIA VARIANCE' if not selected
			if(!pLordaliaVariance)
			{
				// The detail query below applies the same prefix filter, so excluded orders lose
				// both header and lines.
				query += " AND G.OrderNumber NOT LIKE 'LORDALIA VARIANCE%'";
			}
			if(pEmployee > 0)
			{
				query +=" AND G.ReceivingUserID=" + Utils.SQLSetIdStr(pEmployee);
			}
			if(pByDate)
			{
				query += " ORDER BY G.DateTimeReceived";
			}
			else
			{
				query +=" ORDER BY " + accounts + ".Name";
			}
			
			// Header columns by index: 0 received date, 1 order number, 2 invoice number, 3
			// discount, 4 delivery cost, 5 supplier, 6 storage area, 7 user, 8 invoice amount, 9
			// detail line count, 10 discount-inclusive flag, 11 delivery-inclusive flag, 13
			// currency number, 14 foreign rate; 12 is not read.
			var param = new DBParam();
			var con = new List<DBParam>();
			param.Name = "@StartDate";
			param.DBType = DbType.DateTime;
			param.Value = pStartDate.Date;
			con.Add(param);
			param = new DBParam();
			param.Name = "@EndDate";
			param.DBType = DbType.DateTime;
			// The range runs from midnight on the start day to 23:59:59 on the end day, so a start
			// and end on the same day cover that whole day.
			param.Value = pEndDate.Date.AddDays(1).AddSeconds(-1);
			con.Add(param);
			
			var dref = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(query,con));
			
			query = @"SELECT OrderNumber,ProductID,NumUnitsReceived,UnitPrice,TaxPerc,SUM(ISNULL(NumUnitsReturned,0)) AS NumUnitsReturned 
                    FROM SdlGoodsReceivedDetail";
			// Exclude 'LORDALIA VARIANCE' if not selected
			if(!pLordaliaVariance)
			{
				// Detail columns: 0 order number, 1 product, 2 units received, 3 unit price, 4 tax
				// percent, 5 units returned with nulls counted as 0. There is no date filter, so
				// lines of every order are read.
				query += " WHERE OrderNumber NOT LIKE 'LORDALIA VARIANCE%'";
			}
			query += " GROUP BY OrderNumber,ProductID,NumUnitsReceived,UnitPrice,TaxPerc,NumUnitsReceived";
			
			var dre = HelperClass.GetDataSetTable(HelperClass.GetDataSet1(query, ""));
			// Filled from SdlCache on the first foreign-currency delivery and reused for later
			// ones.
			List<SdhCurrency> currencies = null;
			foreach(DataRow dr in dref.Rows)
			{
				// Deliveries without detail lines are skipped entirely.
				if(Convert.ToInt32(dr[9]) > 0)
				{
					col = 1;
					excelView.setRowFontBold(row);
					excelView.setColWidth(col,15);
					excelView.setColFontSize(col,8);
					excelView.setCellColor(row,col,Color.LightGray);
					excelView.setCellAlignment(row,col,HorizontalAlignment.Left);
					excelView.setColFormat(col,"dd/MM/yyyy HH:mm");
					excelView.setCellValue(row,col,"Delivery");
					
					col++;
					excelView.setColWidth(col,14);
					excelView.setColFontSize(col,8);
					excelView.setCellColor(row,col,Color.LightGray);
					excelView.setCellAlignment(row,col,HorizontalAlignment.Left);
					excelView.setCellValue(row,col,"Order Number");
					
					col++;
					excelView.setColWidth(col,14);
					excelView.setColFontSize(col,8);
					excelView.setCellColor(row,col,Color.LightGray);
					excelView.setCellAlignment(row,col,HorizontalAlignment.Left);
					excelView.setCellValue(row,col,"Invoice Number");
					
					col++;
					excelView.setColWidth(col,16);
					excelView.setColFontSize(col,8);
					excelView.setCellColor(row,col,Color.LightGray);
					excelView.setCellAlignment(row,col,HorizontalAlignment.Right);
					excelView.setCellValue(row,col,"Discount Amount");
					
					col++;
					excelView.setColWidth(col,16);
					excelView.setColFontSize(col,8);
					excelView.setCellColor(row,col,Color.LightGray);
					excelView.setCellAlignment(row,col,HorizontalAlignment.Right);
					excelView.setCellValue(row,col,"Discount Tax");
					
					col++;
					excelView.setColWidth(col,16);
					excelView.setColFontSize(col,8);
					excelView.setCellColor(row,col,Color.LightGray);
					excelView.setCellAlignment(row,col,HorizontalAlignment.Right);
					excelView.setCellValue(row,col,"Delivery Charges");
					
					col++;
					excelView.setColWidth(col,16);
					excelView.setColFontSize(col,8);
					excelView.setCellColor(row,col,Color.LightGray);
					excelView.setCellAlignment(row,col,HorizontalAlignment.Right);
					excelView.setCellValue(row, col,"Delivery Tax");
					
					col++;
					excelView.setColWidth(col,15);
					excelView.setColFontSize(col,8);
					excelView.setCellColor(row,col,Color.LightGray);
					excelView.setCellAlignment(row,col,HorizontalAlignment.Left);
					excelView.setCellValue(row,col, "Supplier");
					
					col++;
					excelView.setColWidth(col,12);
					excelView.setColFontSize(col,8);
					excelView.setCellColor(row,col,Color.LightGray);
					excelView.setCellAlignment(row,col,HorizontalAlignment.Left);
					excelView.setCellValue(row,col, "Storage Area");
					
					col++;
					excelView.setColWidth(col,15);
					excelView.setColFontSize(col,8);
					excelView.setCellColor(row,col,Color.LightGray);
					excelView.setCellAlignment(row,col,HorizontalAlignment.Left);
					excelView.setCellValue(row,col, "Receiving User");
					
					col++;
					excelView.setColWidth(col,16);
					excelView.setColFontSize(col,8);
					excelView.setCellColor(row,col,Color.LightGray);
					excelView.setCellAlignment(row,col,HorizontalAlignment.Right);
					excelView.setCellValue(row,col,"Invoice Total (Incl.)");
					
					col++;
					// A null currency number becomes -1; a positive number matching a cached
					// currency adds an extra header column, and that currency's symbol replaces
					// the venue's.
					int currency = dr[13] == System.DBNull.Value ? -1 : Convert.ToInt32(dr[13]);
					string symbol = SdlCache.ActiveVenue.CurrencySymbol;
					if(currency > 0)
					{
						if(currencies == null)
						{
							currencies = SdlCache.Currencies;
						}
						if(!SdlCache.ListIsNullOrEmpty(currencies))
						{
							for(int i=0;i<currencies.Count;i++)
							{
								if(currencies[i].CurrencyNumber == currency)
								{
									excelView.setColWidth(col,16);
									excelView.setColFontSize(col,8);
									excelView.setCellColor(row,col,Color.LightGray);
									excelView.setCellAlignment(row,col,HorizontalAlignment.Right);
									excelView.setCellValue(row,col,"Invoice Total (Incl.)("+currencies[i].Symbol+")");
									symbol = currencies[i].Symbol;
									col++;
									break;
								}
							}
						}
					}

					row++;
					// Right-aligns the money and inclusive/exclusive cells of the values row.
					excelView.setCellAlignment(row,4,HorizontalAlignment.Right);
					excelView.setCellAlignment(row,5,HorizontalAlignment.Right);
					excelView.setCellAlignment(row,6,HorizontalAlignment.Right);
					excelView.setCellAlignment(row,7,HorizontalAlignment.Right);
					excelView.setCellAlignment(row,11,HorizontalAlignment.Right);
					excelView.setCellAlignment(row,12,HorizontalAlignment.Right);

					excelView.setCellValue(row, 1, Utils.SQLObjectGetDateTime(dr[0]).ToString());
					excelView.setCellValue(row, 2, Utils.SQLObjectGetString(dr[1]));
					// An invoice number of "?" is shown blank.
					excelView.setCellValue(row, 3, Utils.SQLObjectGetString(dr[2]) == "?" ? "" : Utils.SQLObjectGetString(dr[2]));
					excelView.setColFormat(4,excelView.getCurrencyFormat());
					// The discount is always shown negative: 12.50 and -12.50 both display as
					// -12.50.
					excelView.setCellValue(row, 4, - Math.Abs(Utils.SQLObjectGetDecimal(dr[3])));
					// Columns 5 and 7, headed Discount Tax and Delivery Tax, show whether the
					// discount and delivery cost include tax.
					excelView.setCellValue(row, 5, Utils.SQLGetObjectBoolean(dr[10]) ? "Inclusive" : "Exclusive");
					excelView.setColFormat(6,excelView.getCurrencyFormat());
					excelView.setCellValue(row, 6, Utils.SQLObjectGetDecimal(dr[4]));
					excelView.setCellValue(row, 7, Utils.SQLGetObjectBoolean(dr[11]) ? "Inclusive" : "Exclusive");
					excelView.setCellValue(row, 8, SdlCache.GetAccountName(Utils.SQLObjectGetId(dr[5])));
					excelView.setCellValue(row, 9, SdlCache.GetStorageAreaName(Utils.SQLObjectGetId(dr[6])));
					excelView.setCellValue(row, 10, SdlCache.UserDisplayName(Utils.SQLObjectGetId(dr[7])));
					excelView.setColFormat(11,excelView.getCurrencyFormat());
					excelView.setCellValue(row, 11, Utils.SQLObjectGetDecimal(dr[8]));
					if(currency > 0)
					{
						// Foreign total is invoice amount × ForeignRate, e.g. 100 × 0.5 = 50; if
						// no cached currency matched, symbol is still the venue's.
						excelView.setColFormat(12,excelView.getCurrencyFormat(symbol));
						excelView.setCellValue(row, 12, Utils.SQLObjectGetDecimal(dr[8]) * Utils.SQLObjectGetDecimal(dr[14]));
					}
					// Two increments leave a blank row before the product header.
					row++;
					row++;
					
					col = 1;
					excelView.setRowFontBold(row);
					excelView.setColFontSize(col,8);
					excelView.setCellAlignment(row,col,HorizontalAlignment.Left);
					excelView.setCellValue(row, col, "Product");
					col++;
					excelView.setColFontSize(col,8);
					excelView.setCellAlignment(row,col,HorizontalAlignment.Left);
					excelView.setCellValue(row, col, "Units Received");
					col++;
					excelView.setColFontSize(col,8);
					excelView.setCellValue(row,col,"");
					col++;
					excelView.setColFontSize(col,8);
					excelView.setCellAlignment(row,col,HorizontalAlignment.Right);
					excelView.setCellValue(row, col, "Unit Price");
					col++;
					excelView.setColFontSize(col,8);
					excelView.setCellAlignment(row,col,HorizontalAlignment.Right);
					excelView.setCellValue(row, col, "Tax Percentage");
					col++;
					excelView.setColFontSize(col,8);
					excelView.setCellAlignment(row,col,HorizontalAlignment.Right);
					excelView.setCellValue(row, col, "Tax Amount");
					col++;
					excelView.setColFontSize(col,8);
					excelView.setCellAlignment(row,col,HorizontalAlignment.Right);
					excelView.setCellValue(row, col, "Total (Excl.)");
					col++;
					excelView.setColFontSize(col,8);
					excelView.setCellAlignment(row,col,HorizontalAlignment.Left);
					excelView.setCellValue(row, col, "Units Returned");
					row++;
					// Lines are matched on order number compared as text, scanning every detail
					// row for each delivery.
					foreach(DataRow dr1 in dre.Rows)
					{
						if(dr[1].ToString() == dr1[0].ToString())
						{
							var p = SdlCache.GetProduct(Utils.SQLObjectGetId(dr1[1]));
			    			
							// Excl. line total from the raw data: unit price × units received,
							// e.g. 4.00 × 3 = 12.00, taken before any unit conversion.
							decimal tot = Utils.SQLObjectGetDecimal(dr1[3]) * Convert.ToDecimal(dr1[2]);
							
							excelView.setCellAlignment(row,5,HorizontalAlignment.Right);
							excelView.setCellAlignment(row,6,HorizontalAlignment.Right);
							excelView.setCellAlignment(row,7,HorizontalAlignment.Right);
							excelView.setCellAlignment(row,8,HorizontalAlignment.Left);
							excelView.setCellValue(row,1,p.Name);
							//Noof Units Received
							decimal productUnusedStockBalance;
							productUnusedStockBalance = 0;
							var unusedProduct = (SdhProduct)null;
							decimal units = Convert.ToDecimal(dr1[2]);
							// units is passed by ref; a positive leftover and its product, if any,
							// go into column 3 as "qty x measurement", otherwise it stays blank.
							SdlCache.doStockProductFractionUnits(p, ref units, ref productUnusedStockBalance, ref unusedProduct);
							excelView.setCellValue(row, 2, units.ToString() + " x " + SdlCache.GetProductMeasurementString(p));
							excelView.setCellValue(row, 3, productUnusedStockBalance > 0 
							                       ? productUnusedStockBalance.ToString() 
							                       + (unusedProduct != null 
							                          ? " x " + SdlCache.GetProductMeasurementString(unusedProduct) : "") 
							                       : "");
							
							//Unit Price
							decimal vatPerc = Utils.SQLObjectGetDecimal(dr1[4]);
							excelView.setColFormat(4,excelView.getCurrencyFormat());
							excelView.setCellValue(row, 4, Utils.SQLObjectGetDecimal(dr1[3]));
							excelView.setCellValue(row, 5, vatPerc.ToString() + "%");
							excelView.setColFormat(6,excelView.getCurrencyFormat());
							// Tax is total × percent / 100, e.g. 12.00 at 15 gives 1.80; a zero or
							// negative percent gives 0.
							excelView.setCellValue(row, 6,tot * (vatPerc > 0 ? vatPerc/100 : 0));
							excelView.setColFormat(7,excelView.getCurrencyFormat());
							excelView.setCellValue(row, 7, tot);
							
							decimal unusedStockBalance = Convert.ToDecimal(dr1[5]);
							
							// Returned units are the raw summed count with the product's
							// measurement string, without the fraction conversion used for
							// received units.
							excelView.setCellValue(row, 8, unusedStockBalance.ToString() + " x " + SdlCache.GetProductMeasurementString(p));
							excelView.setColAlignment(4,HorizontalAlignment.Right);
							row++;
						}
					}
					// Two blank rows separate deliveries.
					row++;
					row++;
				}
			}
				
			return ReportConverter.Converter.ConvertFromExcel(excelView,title,description,pStartDate,pEndDate);
		}
	}
}
