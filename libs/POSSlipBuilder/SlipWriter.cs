using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using SdlUtils;

namespace POSSlipBuilder.Controllers
{
    /// <summary>Lays out the text of a slip for a receipt printer of a fixed width.</summary>
    public class SlipWriter
    {
        public const int kWidth = 40;
        readonly StringBuilder mText = new StringBuilder();

        public SlipWriter Centre(string pText)
        {
            string lText = cut(pText ?? "", kWidth);
            mText.Append(new string(' ', (kWidth - lText.Length) / 2)).Append(lText).Append('\n');
            return this;
        }

        public SlipWriter Line(string pText)
        {
            mText.Append(cut(pText ?? "", kWidth)).Append('\n');
            return this;
        }

        /// <summary>A text on the left and an amount on the right.</summary>
        public SlipWriter Amount(string pText, decimal pAmount)
        {
            string lAmount = pAmount.ToString("0.00", CultureInfo.InvariantCulture);
            mText.Append(cut(pText ?? "", kWidth - lAmount.Length - 1).PadRight(kWidth - lAmount.Length)).Append(lAmount).Append('\n');
            return this;
        }

        public SlipWriter Rule()
        {
            mText.Append(new string('-', kWidth)).Append('\n');
            return this;
        }

        /// <summary>The slip's heading: the venue, a title and the date.</summary>
        public SlipWriter Heading(string pTitle)
        {
            Centre(SdlCache.ActiveVenue.Name).Centre(pTitle).Centre(DateTime.Now.ToString("yyyy-MM-dd HH:mm")).Rule();
            return this;
        }

        public override string ToString()
        {
            return mText.ToString();
        }

        static string cut(string pText, int pWidth)
        {
            return pText.Length > pWidth ? pText.Substring(0, pWidth) : pText;
        }
    }
}

namespace POSSlipBuilder
{
    /// <summary>Which printer a line prints on: the terminal's printer for the line's category, else the terminal's own.</summary>
    public static class SlipPrinters
    {
        public static string ForCategory(SdhTerminal pTerminal, int pCategoryID)
        {
            if (pTerminal == null)
            {
                return "";
            }
            CategoryStoragePrinter lRow = pTerminal.CategoryStoragePrinterList.FirstOrDefault(C => C.CategoryID == pCategoryID && !String.IsNullOrEmpty(C.Printer));
            return lRow != null ? lRow.Printer : pTerminal.Printer;
        }

        /// <summary>True where the agent has the printer (any printer where it named none).</summary>
        public static bool IsInstalled(string pPrinter, List<string> pInstalledPrinters)
        {
            return pInstalledPrinters == null || pInstalledPrinters.Count == 0 || pInstalledPrinters.Any(P => String.Equals(P, pPrinter, StringComparison.OrdinalIgnoreCase));
        }
    }
}
