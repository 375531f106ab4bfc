/*
 * Imports a stock take from an uploaded spreadsheet. The first worksheet's first eight columns are
 * read into a string table, and text holding commas is split out for .csv files. Each data row is
 * matched to an active stock product by name, converted to stored units, and saved as a recording
 * for the schedule. Problems are collected in pErrorMessage, and the stock take is completed and
 * logged only when no message was produced. Any unexpected exception is logged and returns false.
 */
using System;
using System.Linq;
using ClosedXML.Excel;
using SBase;
using SdlUtils;
using SdlUtils.Enums;
using static SdlUtils.SdlAttachment;

namespace TorteBex.Imports
{
  public class StockTakeImport : ImportHelper
  {
    public static bool ImportStockTake(PostedFile pFileData, int pStockTakeScheduleID, int pStorageAreaID, int pActiveUserID, out string pErrorMessage)
    {
      pErrorMessage = "";
      try
      {
        IXLWorkbook lWorkbook = ConvertFileToWorkbook(pFileData);
        IXLWorksheet lWorksheet = lWorkbook.Worksheets.Worksheet(1);
        var lRows = lWorksheet.LastRowUsed().RowNumber();
        var lData = ReadFileToDataTable(lWorksheet.Range(1,1,lRows,8));
        if (lData != null)
        {
          var lEmpty = 0;

          // For a .csv file, the text in the second column is split on commas and spread
          // rightwards from that column. For example, "Milk, , 5" fills columns 2 to 4 with
          // "Milk", "" and "5", stopping at the table's last column.
          if (System.IO.Path.GetExtension(pFileData.FileName) == ".csv" || pFileData.FileName.EndsWith(".csv"))
          {
            for (var i=0; i<lData.Rows.Count; i++)
            {
              string[] lSplitRow = lData.Rows[i].ItemArray[1].ToString().Split(',');
              for (var j = 0; j < lSplitRow.Count() && j + 1 < lData.Columns.Count; j++)
              {
                lData.Rows[i][j + 1] = lSplitRow[j].Trim();
              }
            }
          }

          for (var i = 7; i <= lData.Rows.Count; i++)//skip first 7 rows because its headings
          {
            SdhProduct lItem = null;
            if (lEmpty == 0)
            {
              for (int j = 7; j < lData.Rows.Count; j++)
              {
                if (!string.IsNullOrEmpty(GetValue(lData.Rows[j].ItemArray[0])))
                {
                  if (!string.IsNullOrEmpty(GetValue(lData.Rows[j].ItemArray[2])) || !string.IsNullOrEmpty(GetValue(lData.Rows[j].ItemArray[3])) || !string.IsNullOrEmpty(GetValue(lData.Rows[j].ItemArray[4])) || !string.IsNullOrEmpty(GetValue(lData.Rows[j].ItemArray[5])))
                  {
                    lEmpty++;
                  }
                }
              }
            }

            try
            {
              // Rows are read by index: 0 holds the product name, 2 to 5 the quantities, 3 the
              // count, 4 a small product name and 6 its open count. A row without a name is
              // skipped.
              if (string.IsNullOrEmpty(GetValue(lData.Rows[i].ItemArray[0])))
              {
                continue;
              }

              //Skip the products without any quantities
              if (string.IsNullOrEmpty(GetValue(lData.Rows[i].ItemArray[2])) && string.IsNullOrEmpty(GetValue(lData.Rows[i].ItemArray[3])) && string.IsNullOrEmpty(GetValue(lData.Rows[i].ItemArray[4])) && string.IsNullOrEmpty(GetValue(lData.Rows[i].ItemArray[5])))
              {
                continue;
              }

              // A row needs either a count at index 3 or an open count at index 6; otherwise its
              // name is added to the messages.
              if (string.IsNullOrEmpty(GetValue(lData.Rows[i].ItemArray[3])) && string.IsNullOrEmpty(GetValue(lData.Rows[i].ItemArray[6])))
              {
                pErrorMessage += "\n" + GetValue(lData.Rows[i].ItemArray[0]) + " (Value is empty)";
                continue;
              }

              var lName = GetValue(lData.Rows[i].ItemArray[0]);
              // Takes the first active stock item whose name matches exactly, using a
              // case-sensitive string comparison.
              foreach (SdhProduct lProd in SdlCache.Products)
              {
                if (lProd.IsActive && lProd.IsStockItem && lProd.Name == lName)
                {
                  lItem = lProd;
                  break;
                }
              }

              if (lItem == null)
              {
                pErrorMessage += "\n" + lName + " (Could not find product)";
                continue;
              }

              decimal lQty = 0;

              var lCount = GetValue(lData.Rows[i].ItemArray[3]);
              if (!string.IsNullOrEmpty(lCount))
              {
                // An empty count leaves lQty at 0, so a row that has only an open small-product
                // count starts from zero.
                lQty = Convert.ToDecimal(lCount);
              }
              // Converts the count to stored units. Unit truncates, so 3.7 becomes 3. Bulk volume
              // is multiplied by 1,000,000 and bulk weight by 1,000, so 2.5 kg becomes 2,500.
              // Other volume or weight is multiplied by SalesQuantity when that is above zero, so
              // 2 at 750 becomes 1,500.
              switch ((MeasurementTypes) lItem.MeasurementTypeID)
              {
                case MeasurementTypes.Unit:
                  lQty = (int) lQty;
                  break;
                case MeasurementTypes.Volume:
                  if (lItem.IsBulkProduct)
                  {
                    lQty = lQty*1000000;
                  }
                  else if (lItem.SalesQuantity > 0)
                  {
                    lQty = lQty*lItem.SalesQuantity;
                  }
                  break;
                case MeasurementTypes.Weight:
                  //kilograms, if bulk means its stored in grams multiplyu by 1000. Else its kilograms and should always have sales quantity so needs to be converted to grams
                  if (lItem.IsBulkProduct)
                  {
                    lQty = lQty*1000;
                  }
                  else if (lItem.SalesQuantity > 0)
                  {
                    lQty = lQty*lItem.SalesQuantity;
                  }
                  break;
              }

              //Handle small product
              if (!string.IsNullOrEmpty(GetValue(lData.Rows[i].ItemArray[4])) && !string.IsNullOrEmpty(GetValue(lData.Rows[i].ItemArray[6])))
              {
                SdhProduct lSmallItem = null;
                try
                {
                  var sSmallProductName = GetValue(lData.Rows[i].ItemArray[4]);
                  // The open count is added only when an active small product with that name
                  // exists, and it is scaled by that product's SalesQuantity. For example, 1,500
                  // plus 2 open at 250 gives 2,000. A conversion failure is reported under the
                  // small product's name.
                  lSmallItem = SdlCache.Products.FirstOrDefault(p => p.IsSmallProduct && p.IsActive && p.Name == sSmallProductName);
                  if (lSmallItem != null)
                  {
                    var lOpen = Convert.ToDecimal(GetValue(lData.Rows[i].ItemArray[6]));
                    if (lSmallItem.SalesQuantity > 0)
                    {
                      lQty = lQty + (lOpen*lSmallItem.SalesQuantity);
                    }
                  }
                }
                catch (Exception lEx)
                {
                  if (lSmallItem != null)
                  {
                    pErrorMessage += "\n" + lSmallItem.Name + " (" + lEx.Message + ")";
                  }
                }
              }

              // Saving checks the whole message so far. Once any earlier row has added a message,
              // the next row that reaches this point returns false instead of saving.
              if (string.IsNullOrEmpty(pErrorMessage))
              {
                StockTakeSchedule.SaveStockTakeRecording(pStockTakeScheduleID, lItem.ProductID, pActiveUserID, DateTime.Now, lQty, pStorageAreaID);
              }
              else
              {
                return false;
              }
            }
            catch (Exception lEx)
            {
              // When the product was found, a failure removes that product from the schedule's
              // stock list and records the exception message.
              if (lItem != null)
              {
                StockTakeSchedule.RemoveProductFromStockList(pStockTakeScheduleID, lItem.ProductID);
                pErrorMessage += "\n" + lItem.Name + " (" + lEx.Message + ")";
              }
            }
          }

          // Completion and the activity log entry happen only when every row passed without adding
          // a message.
          if (string.IsNullOrEmpty(pErrorMessage))
          {
            if (StockTakeSchedule.CompleteStockTake(pStockTakeScheduleID, pActiveUserID))
            {
              SdlActivityLog.AddActivity("User completed stock take #" + pStockTakeScheduleID, ActivityCategory.StockTakes, -1, pActiveUserID);
            }
          }
          else
          {
            return false;
          }
        }
      }
      catch (Exception lEx)
      {
        Utils.WriteLog(lEx, Utils.LogType.Debug);
        return false;
      }
      return true;
    }

  }
}
