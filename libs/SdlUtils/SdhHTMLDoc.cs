using System;
using SBase;

namespace SdlUtils
{
    /// <summary>An HTML document of the venue (a confirmation, an invoice, a statement) as the program sends it.</summary>
    public class SdhHTMLDoc
    {
        public int HTMLDocID = -1;
        public string Name = "";
        public string HTMLText = "";

        /// <summary>The document as a PDF.</summary>
        public byte[] ConvertToPDF()
        {
            try
            {
                return HtmlToPdf.HtmlToPdfConverter.Convert(HTMLText, Name);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw new Exception("Could not convert the document " + Name + " to PDF", ex);
            }
        }
    }
}
