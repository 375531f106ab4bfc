using System;
using System.Collections.Generic;
using System.Drawing;

namespace SPMS2CRS
{
    /// <summary>A language that the hub supports (with its Airbnb locale).</summary>
    [Serializable]
    public partial class SdlLanguage
    {
        public int LanguageID { get; set; }
        public String Name { get; set; }
        public String Alpha2Code { get; set; }
        public String Alpha3Code { get; set; }
        public string AirbnbLocale { get; set; }
    }
}
