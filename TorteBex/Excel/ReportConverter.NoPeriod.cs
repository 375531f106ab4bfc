using System;
using System.Collections.Generic;

namespace TorteBex.ReportConverter
{
    public static partial class Converter
    {
        /// <summary>A report of the sheet with sub-headings and description, for no period (no dates shown).</summary>
        public static Report ConvertFromExcel(ClosedXML pExcel, string pTitle, List<string> pSubHeadings, List<string> pDescription)
        {
            // Both dates are MinValue and ShowPeriod is false, so no dates are ever written.
            return ConvertFromExcel(pExcel, pTitle, pSubHeadings, pDescription, DateTime.MinValue, DateTime.MinValue, false);
        }
    }
}
