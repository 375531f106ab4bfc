/*
 * Charts are queued while the sheet is being filled and only written at GetAsStreamBytes. The base
 * class first produces the workbook bytes. Those bytes are reopened with the Open XML SDK, and
 * addChart adds, for each queued chart, a chart part and an absolutely placed frame on the drawing
 * of the sheet it was queued for. A chart belongs to whichever sheet is active when CreateChart is
 * called, so select the sheet before queueing its charts. With nothing queued, the base bytes come
 * back untouched.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using SBase;
using A = DocumentFormat.OpenXml.Drawing;
using C = DocumentFormat.OpenXml.Drawing.Charts;
using Xdr = DocumentFormat.OpenXml.Drawing.Spreadsheet;

namespace TorteBex
{
    /// <summary>
    /// The reports' Excel sheet with charts: the ClosedXML sheet, plus charts over ranges of it, which are written into
    /// the saved file as DrawingML chart parts (the ClosedXML package writes no charts).
    /// </summary>
    public class ExcelApplication : ClosedXML
    {
        #region Types

        /// <summary>The chart types (named as in Excel).</summary>
        public enum ChartTypes
        {
            xl3DPie
        }

        /// <summary>
        /// One queued chart as given to CreateChart; the row numbers and column letters stay
        /// strings because they are pasted straight into the chart's range formulas.
        /// </summary>
        private struct ChartInfo
        {
            public string mSheetName;
            public int mLeft;
            public int mTop;
            public int mWidth;
            public int mHeight;
            public string mStartRow;
            public string mEndRow;
            public string mNamesCol;
            public string mValuesCol;
            public string mTitle;
            public ChartTypes mType;
        }

        #endregion

        /// <summary>
        /// Charts in the order they were queued; a chart's position in this list becomes its
        /// frame's id and name in addChart.
        /// </summary>
        private List<ChartInfo> mCharts = new List<ChartInfo>();

        public ExcelApplication(string pSheetName) : base(pSheetName)
        {
        }

        /// <summary>
        /// A chart at pLeft/pTop (points) of pWidth × pHeight points on the sheet: the names of rows pStartRow … pEndRow of
        /// column pNamesCol against their values in column pValuesCol (columns by letter).
        /// </summary>
        public void CreateChart(int pLeft, int pTop, int pWidth, int pHeight, string pStartRow, string pEndRow, string pNamesCol, string pValuesCol, string pTitle, ChartTypes pType)
        {
            mCharts.Add(new ChartInfo()
            {
                mSheetName = ActiveSheet.Name,
                mLeft = pLeft,
                mTop = pTop,
                mWidth = pWidth,
                mHeight = pHeight,
                mStartRow = pStartRow,
                mEndRow = pEndRow,
                mNamesCol = pNamesCol,
                mValuesCol = pValuesCol,
                mTitle = pTitle,
                mType = pType
            });
        }

        /// <summary>The workbook as the bytes of an .xlsx file, with its charts.</summary>
        public override byte[] GetAsStreamBytes()
        {
            byte[] lBytes = base.GetAsStreamBytes();
            if (mCharts.Count == 0)
            {
                return lBytes;
            }
            try
            {
                using (MemoryStream lStream = new MemoryStream())
                {
                    // The bytes are copied into a new, growable MemoryStream because the SDK has
                    // to enlarge the package when it adds parts, which a MemoryStream wrapped
                    // around the array could not do.
                    lStream.Write(lBytes, 0, lBytes.Length);
                    using (SpreadsheetDocument lDocument = SpreadsheetDocument.Open(lStream, true))
                    {
                        for (int i = 0; i < mCharts.Count; i++)
                        {
                            addChart(lDocument.WorkbookPart, mCharts[i], i);
                        }
                    }
                    // Read only after the document's using block has ended, since disposing the
                    // editable document is what writes its changed parts back into the stream.
                    return lStream.ToArray();
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
        }

        #region Private

        /// <summary>
        /// Drawing positions are in EMUs, 12700 to the point, so a chart 300 points wide is
        /// 3,810,000 EMUs.
        /// </summary>
        private const long EMU_PER_POINT = 12700;

        /// <summary>
        /// The sheet is found by the name saved at CreateChart, and First throws when no sheet has
        /// that name any more. The sheet's drawings part is made on its first chart, and later
        /// charts on that sheet are added to the same drawing.
        /// </summary>
        private static void addChart(WorkbookPart pWorkbookPart, ChartInfo pChart, int pIndex)
        {
            Sheet lSheet = pWorkbookPart.Workbook.Descendants<Sheet>().First(s => s.Name == pChart.mSheetName);
            WorksheetPart lSheetPart = (WorksheetPart)pWorkbookPart.GetPartById(lSheet.Id);
            DrawingsPart lDrawings = lSheetPart.DrawingsPart;
            if (lDrawings == null)
            {
                lDrawings = lSheetPart.AddNewPart<DrawingsPart>();
                lDrawings.WorksheetDrawing = new Xdr.WorksheetDrawing();
                Drawing lDrawing = new Drawing() { Id = lSheetPart.GetIdOfPart(lDrawings) };
                // A worksheet's child elements have a fixed schema order and the drawing reference
                // must come before any of these, so it is inserted ahead of the first one present,
                // or appended when there is none.
                OpenXmlElement lAfter = lSheetPart.Worksheet.ChildElements.FirstOrDefault(e => e is LegacyDrawing || e is LegacyDrawingHeaderFooter
                    || e is Picture || e is OleObjects || e is Controls || e is WebPublishItems || e is TableParts || e is WorksheetExtensionList);
                if (lAfter == null)
                {
                    lSheetPart.Worksheet.Append(lDrawing);
                }
                else
                {
                    lSheetPart.Worksheet.InsertBefore(lDrawing, lAfter);
                }
                lSheetPart.Worksheet.Save();
            }

            // The sheet name is quoted and its apostrophes doubled for use in a formula, so a
            // sheet named Q'1 gives 'Q''1'!.
            string lSheetRef = "'" + pChart.mSheetName.Replace("'", "''") + "'!";
            ChartPart lChartPart = lDrawings.AddNewPart<ChartPart>();
            // One 3D pie series tilted 30 degrees, with categories from the names column and
            // values from the values column over the same rows, both as absolute ranges. Names B,
            // values C and rows 5 to 9 give $B$5:$B$9 and $C$5:$C$9 after the sheet prefix.
            C.Chart lChart = new C.Chart(
                new C.Title(new C.ChartText(new C.RichText(new A.BodyProperties(), new A.ListStyle(),
                    new A.Paragraph(new A.Run(new A.Text(pChart.mTitle ?? ""))))), new C.Overlay() { Val = false }),
                new C.AutoTitleDeleted() { Val = false },
                new C.View3D(new C.RotateX() { Val = 30 }, new C.RotateY() { Val = 0 }, new C.RightAngleAxes() { Val = false }),
                new C.PlotArea(new C.Layout(),
                    new C.Pie3DChart(new C.VaryColors() { Val = true },
                        new C.PieChartSeries(new C.Index() { Val = 0 }, new C.Order() { Val = 0 },
                            new C.SeriesText(new C.NumericValue(pChart.mTitle ?? "")),
                            new C.CategoryAxisData(new C.StringReference(new C.Formula(lSheetRef + "$" + pChart.mNamesCol + "$" + pChart.mStartRow + ":$" + pChart.mNamesCol + "$" + pChart.mEndRow))),
                            new C.Values(new C.NumberReference(new C.Formula(lSheetRef + "$" + pChart.mValuesCol + "$" + pChart.mStartRow + ":$" + pChart.mValuesCol + "$" + pChart.mEndRow)))))),
                new C.Legend(new C.LegendPosition() { Val = C.LegendPositionValues.Right }, new C.Overlay() { Val = false }),
                new C.PlotVisibleOnly() { Val = true });
            lChartPart.ChartSpace = new C.ChartSpace(new C.EditingLanguage() { Val = "en-US" }, lChart);
            lChartPart.ChartSpace.Save();

            // Frame ids run from 2 and names from Chart 1 by queue index, across all sheets. The
            // offset and extents stay zero because the anchor below gives the place and size.
            Xdr.GraphicFrame lFrame = new Xdr.GraphicFrame(
                new Xdr.NonVisualGraphicFrameProperties(
                    new Xdr.NonVisualDrawingProperties() { Id = (UInt32Value)(uint)(pIndex + 2), Name = "Chart " + (pIndex + 1) },
                    new Xdr.NonVisualGraphicFrameDrawingProperties()),
                new Xdr.Transform(new A.Offset() { X = 0, Y = 0 }, new A.Extents() { Cx = 0, Cy = 0 }),
                new A.Graphic(new A.GraphicData(new C.ChartReference() { Id = lDrawings.GetIdOfPart(lChartPart) }) { Uri = "http://schemas.openxmlformats.org/drawingml/2006/chart" }))
            { Macro = "" };
            // An absolute anchor puts the chart at a fixed place not tied to cells: left 20 and
            // top 40 points become X 254,000 and Y 508,000 EMUs.
            lDrawings.WorksheetDrawing.Append(new Xdr.AbsoluteAnchor(
                new Xdr.Position() { X = pChart.mLeft * EMU_PER_POINT, Y = pChart.mTop * EMU_PER_POINT },
                new Xdr.Extent() { Cx = pChart.mWidth * EMU_PER_POINT, Cy = pChart.mHeight * EMU_PER_POINT },
                lFrame,
                new Xdr.ClientData()));
            lDrawings.WorksheetDrawing.Save();
        }

        #endregion
    }
}
