// Stand-in for the HTML-to-PDF converter that SdlUtils.SdhHTMLDoc.ConvertToPDF hands its document to (no converter
// that runs under Mono is served): it writes a valid PDF 1.4 of A4 pages that holds the document's text (tags dropped,
// block elements as line breaks, entities decoded, long lines wrapped), in the Helvetica base font. Layout, images and
// styles are not rendered.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace HtmlToPdf
{
    public static class HtmlToPdfConverter
    {
        const int kLinesPerPage = 60;
        const int kCharsPerLine = 95;

        /// <summary>The PDF of an HTML document's text, titled pTitle.</summary>
        public static byte[] Convert(string pHtml, string pTitle)
        {
            List<string> lLines = wrap(toText(pHtml ?? ""));
            List<string> lObjects = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>", null, "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
                                                       "<< /Title (" + escape(pTitle ?? "") + ") /Producer (Lordalia) >>" };
            List<string> lKids = new List<string>();
            for (int lStart = 0; lStart == 0 || lStart < lLines.Count; lStart += kLinesPerPage)
            {
                StringBuilder lContent = new StringBuilder("BT /F1 10 Tf 12 TL 40 800 Td\n");
                for (int i = lStart; i < Math.Min(lStart + kLinesPerPage, lLines.Count); i++)
                {
                    lContent.Append("(" + escape(lLines[i]) + ") Tj T*\n");
                }
                lContent.Append("ET");
                lObjects.Add("<< /Length " + Encoding.GetEncoding(1252).GetByteCount(lContent.ToString()) + " >>\nstream\n" + lContent + "\nendstream");
                lObjects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (lObjects.Count) + " 0 R >>");
                lKids.Add(lObjects.Count + " 0 R");
            }
            lObjects[1] = "<< /Type /Pages /Kids [" + string.Join(" ", lKids) + "] /Count " + lKids.Count + " >>";

            Encoding lEncoding = Encoding.GetEncoding(1252);
            using (MemoryStream lPdf = new MemoryStream())
            {
                List<long> lOffsets = new List<long>();
                Action<string> lWrite = T => { byte[] lBytes = lEncoding.GetBytes(T); lPdf.Write(lBytes, 0, lBytes.Length); };
                lWrite("%PDF-1.4\n");
                for (int i = 0; i < lObjects.Count; i++)
                {
                    lOffsets.Add(lPdf.Position);
                    lWrite((i + 1) + " 0 obj\n" + lObjects[i] + "\nendobj\n");
                }
                long lXref = lPdf.Position;
                StringBuilder lTable = new StringBuilder("xref\n0 " + (lObjects.Count + 1) + "\n0000000000 65535 f \n");
                foreach (long lOffset in lOffsets)
                {
                    lTable.Append(lOffset.ToString("0000000000", CultureInfo.InvariantCulture) + " 00000 n \n");
                }
                lWrite(lTable + "trailer\n<< /Size " + (lObjects.Count + 1) + " /Root 1 0 R /Info 4 0 R >>\nstartxref\n" + lXref + "\n%%EOF\n");
                return lPdf.ToArray();
            }
        }

        /// <summary>The text of the HTML: head, scripts and styles dropped, block elements and breaks as new lines.</summary>
        static string toText(string pHtml)
        {
            string lText = Regex.Replace(pHtml, @"<(head|script|style)[^>]*>.*?</\1\s*>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            lText = Regex.Replace(lText, @"\s+", " ");
            lText = Regex.Replace(lText, @"<\s*(br|/p|/div|/tr|/h[1-6]|/li|/table)[^>]*>", "\n", RegexOptions.IgnoreCase);
            lText = Regex.Replace(lText, @"<\s*/t[dh]\s*>", "  ", RegexOptions.IgnoreCase);
            lText = WebUtility.HtmlDecode(Regex.Replace(lText, "<[^>]*>", ""));
            return Regex.Replace(lText, @"[ \t]*\n[ \t]*", "\n").Trim();
        }

        static List<string> wrap(string pText)
        {
            List<string> lLines = new List<string>();
            foreach (string lLine in pText.Split('\n'))
            {
                string lRest = lLine;
                while (lRest.Length > kCharsPerLine)
                {
                    int lCut = lRest.LastIndexOf(' ', kCharsPerLine);
                    lCut = lCut > 0 ? lCut : kCharsPerLine;
                    lLines.Add(lRest.Substring(0, lCut));
                    lRest = lRest.Substring(lCut).TrimStart();
                }
                lLines.Add(lRest);
            }
            return lLines;
        }

        /// <summary>Text as a PDF string literal's content: the delimiters escaped, characters outside WinAnsi as '?'.</summary>
        static string escape(string pText)
        {
            StringBuilder lText = new StringBuilder();
            foreach (char lChar in pText)
            {
                lText.Append(lChar == '(' || lChar == ')' || lChar == '\\' ? "\\" + lChar : lChar < 32 || lChar > 255 ? "?" : lChar.ToString());
            }
            return lText.ToString();
        }
    }
}
