// Stand-in for the Zapper interface library (Zapper QR-code payments), which the payment settings ask for the currencies that
// Zapper takes. Zapper can't be reached here: the currencies are those the setting ZapperCurrencies lists ("numeric code:ISO code"
// pairs, comma separated), as Zapper would serve them to this site.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using SdlUtils.Structs;

namespace ZapperInterface
{
    public static class SuhZapperInterFace
    {
        /// <summary>The currencies Zapper takes: each with its ISO numeric code as ID and its ISO code as text.</summary>
        public static List<ComboStruct> getZapperCurrencies()
        {
            return (ConfigurationManager.AppSettings["ZapperCurrencies"] ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(C => C.Split(':')).Where(C => C.Length == 2)
                .Select(C => new ComboStruct() { ID = Int32.Parse(C[0].Trim()), Text = C[1].Trim() }).ToList();
        }
    }
}
