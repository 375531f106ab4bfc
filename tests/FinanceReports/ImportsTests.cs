/*
 * Imports a stock-take sheet into a new stock schedule and checks the recorded count and the
 * completed take. A sheet naming an unknown product must fail with an error that names the
 * product. A second schedule then takes a CSV-named file whose fields are packed into one cell.
 */
using System;
using System.Collections.Generic;
using SdlUtils;
using TorteBex.Imports;
using Xunit;

namespace Lordalia.Tests.FinanceReports
{
    [Collection("Program")]
    public class ImportsTests
    {
        [Fact]
        public void StockTakeImportRecordsTheCountsOfTheSheetAndCompletesTheTake()
        {
            Db.Execute("INSERT INTO SdlStockSchedule (StockListCreatedDateTime) VALUES (GETDATE())");
            int lSchedule = Convert.ToInt32(Db.Rows("SELECT MAX(ScheduleID) FROM SdlStockSchedule")[0][0]);
            Db.Execute("INSERT INTO SdlProducts (ProductID, Name, Description, ProductTypeID, IsActive, StockItem, MeasurementTypeID) VALUES (94711, 'Tonic 94711', 'Tonic', 1, 1, 1, 0)");
            SdlCache.ResetAll();

            List<object[]> lRows = new List<object[]>();
            // The seven heading rows place the count row at index 7, which the later steps replace
            // in turn.
            for (int i = 0; i < 7; i++)
            {
                lRows.Add(new object[] { "Heading " + i });
            }
            lRows.Add(new object[] { "Tonic 94711", "Storeroom", "", 24, "", "", "" });
            // A row with no count after it must not stop the import from succeeding.
            lRows.Add(new object[] { "Nothing counted", "", "", "", "", "", "" });
            SdlAttachment.PostedFile lFile = new SdlAttachment.PostedFile() { FileName = "count.xlsx", Data = Xl.Workbook(lRows.ToArray()) };

            string lError;
            // lError is passed as the assertion message, so a failure shows the import's own error
            // text.
            Assert.True(StockTakeImport.ImportStockTake(lFile, lSchedule, -1, 1, out lError), lError);
            Assert.Equal(24m, Convert.ToDecimal(Db.Rows("SELECT UnitsRecorded FROM SdlStockTake WHERE ScheduleID = " + lSchedule + " AND ProductID = 94711")[0][0]));
            Assert.NotEmpty(Db.Rows("SELECT ScheduleID FROM SdlStockSchedule WHERE ScheduleID = " + lSchedule + " AND StockTakenDateTime IS NOT NULL"));

            lRows[7] = new object[] { "No such product", "", "", 5, "", "", "" };
            Assert.False(StockTakeImport.ImportStockTake(new SdlAttachment.PostedFile() { FileName = "count.xlsx", Data = Xl.Workbook(lRows.ToArray()) }, lSchedule, -1, 1, out lError));
            // The error is expected to name the product, followed by "(Could not find product)".
            Assert.Contains("No such product (Could not find product)", lError);

            // A fresh schedule is used because the first one has already been completed.
            Db.Execute("INSERT INTO SdlStockSchedule (StockListCreatedDateTime) VALUES (GETDATE())");
            int lCsvSchedule = Convert.ToInt32(Db.Rows("SELECT MAX(ScheduleID) FROM SdlStockSchedule")[0][0]);
            // The remaining fields are packed into one comma-separated cell and the file is named
            // .csv; the import is expected to split it and record 12.
            lRows[7] = new object[] { "Tonic 94711", "Storeroom, , 12, , ," };
            Assert.True(StockTakeImport.ImportStockTake(new SdlAttachment.PostedFile() { FileName = "count.csv", Data = Xl.Workbook(lRows.ToArray()) }, lCsvSchedule, -1, 1, out lError), lError);
            Assert.Equal(12m, Convert.ToDecimal(Db.Rows("SELECT UnitsRecorded FROM SdlStockTake WHERE ScheduleID = " + lCsvSchedule + " AND ProductID = 94711")[0][0]));
        }
    }
}
