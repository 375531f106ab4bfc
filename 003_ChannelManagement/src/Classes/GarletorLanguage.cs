using System;

namespace ChannelManagement.Classes
{
	/// <summary>
	/// This is for the bare bones of GarletorLanguage
	/// </summary>
	public class GarletorLanguage
	{
        public int LanguageID { get; set; }
        public String Name { get; set; }
        public String Alpha2Code { get; set; }
        public String Alpha3Code { get; set; }
        public string AirbnbLocale { get; set; }

        public static GarletorLanguage Map(SPMS2CRS.GarletorLanguage pLanguage)
        {
            return new GarletorLanguage
            {
                Alpha2Code = pLanguage.Alpha2Code,
                Alpha3Code = pLanguage.Alpha3Code,
                LanguageID = pLanguage.LanguageID,
                AirbnbLocale = pLanguage.AirbnbLocale,
                Name = pLanguage.Name
            };
        }

        public static SPMS2CRS.GarletorLanguage Map(GarletorLanguage pLanguage)
        {
            return new SPMS2CRS.GarletorLanguage
            {
                Alpha2Code = pLanguage.Alpha2Code,
                Alpha3Code = pLanguage.Alpha3Code,
                LanguageID = pLanguage.LanguageID,
                AirbnbLocale = pLanguage.AirbnbLocale,
                Name = pLanguage.Name
            };
        }
	}
}
