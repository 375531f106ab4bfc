using System;
using System.Collections.Generic;

namespace TorteBex
{
    /// <summary>
    /// A report as the report viewer shows it and as it goes to Excel: a title, sub-headings, description lines, the
    /// period, and sections of columns and rows of cells (one section per sheet).
    /// </summary>
    public class Report
    {
        #region Types

        /// <summary>What a row or cell stands for (the viewer opens it).</summary>
        public enum EntityTypeEnum
        {
            /// <summary>
            /// The only member; readSheet sets it on every row and cell it reads.
            /// </summary>
            None
        }

        /// <summary>
        /// One sheet of the Excel file. ConvertToExcel names the sheet after Name, or after the
        /// report's Title when Name is empty.
        /// </summary>
        public class Section
        {
            public string Name = "";
            public bool Landscape;
            public List<Column> Columns = new List<Column>();
            public List<Row> Rows = new List<Row>();
        }

        public class Column
        {
            public string Header = "";
            public bool Bold;
            public bool Italic;
            public string BackColor = "";
            public string ForeColor = "";
            public int FontSize;
            public int Indent;
            /// <summary>In pixels.</summary>
            public int Width;
            /// <summary>
            /// Above 1, the header cell is merged across this many columns, starting at this one.
            /// </summary>
            public int ColSpan;
            public ReportBuilder.HorizontalAlignment Alignment;
            /// <summary>
            /// Used for a row's cell only when the cell has no NumberFormat of its own.
            /// </summary>
            public string NumberFormat = "";
            public bool Hidden;
        }

        public class Row
        {
            public int EntityID;
            public EntityTypeEnum EntityType;
            public bool Bold;
            public bool Italic;
            public string BackColor = "";
            public string ForeColor = "";
            public int FontSize;
            /// <summary>In points; 0 for the default.</summary>
            public int Height;
            /// <summary>A row of column headings.</summary>
            public bool IsHeader;
            /// <summary>Outline (group) level, 0 for none.</summary>
            public int OutlineLevel;
            public List<Cell> Cells = new List<Cell>();
        }

        /// <summary>
        /// Value may be a JValue, null or DBNull as well as a plain value; setValue unwraps the
        /// JValue and leaves null and DBNull as an empty cell.
        /// </summary>
        public class Cell
        {
            public object Value;
            public int EntityID;
            public EntityTypeEnum EntityType;
            public bool Bold;
            public bool Italic;
            public string BackColor = "";
            public string ForeColor = "";
            public int FontSize;
            /// <summary>Columns the cell spans (merged), 0 or 1 for one.</summary>
            public int ColSpan;
            public ReportBuilder.HorizontalAlignment Alignment;
            public string NumberFormat = "";
        }

        #endregion

        #region Fields

        public string Title = "";
        public List<string> SubHeadings = new List<string>();
        public List<string> Description = new List<string>();
        public DateTime StartDate;
        public DateTime EndDate;
        /// <summary>Show the period (StartDate – EndDate) under the headings.</summary>
        public bool ShowPeriod;
        public List<Section> Sections = new List<Section>();

        #endregion

        #region Constructors

        public Report()
        {
        }

        /// <summary>
        /// A null title or list becomes empty, so later code can read them without null checks.
        /// </summary>
        public Report(string pTitle, List<string> pSubHeadings, List<string> pDescription, DateTime pStartDate, DateTime pEndDate, bool pShowPeriod)
        {
            Title = pTitle ?? "";
            SubHeadings = pSubHeadings ?? new List<string>();
            Description = pDescription ?? new List<string>();
            StartDate = pStartDate;
            EndDate = pEndDate;
            ShowPeriod = pShowPeriod;
        }

        #endregion

        /// <summary>
        /// Sections keep the order they were added in, which is also the order of the sheets in
        /// ConvertToExcel.
        /// </summary>
        public void AddSection(Section pSection)
        {
            Sections.Add(pSection);
        }
    }
}
