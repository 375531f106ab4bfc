/*
 * Converts language records between this class and SPMS2CRS.SdlLanguage, with one Map overload for
 * each direction.
 */
using System;

namespace ChannelManagement.Classes
{
	/// <summary>
	/// This is for the bare bones of SdlLanguage
	/// </summary>
	public class SdlLanguage
	{
        public int LanguageID { get; set; }
        public String Name { get; set; }
        public String Alpha2Code { get; set; }
        public String Alpha3Code { get; set; }
        public string AirbnbLocale { get; set; }

        /// <summary>
        /// Both overloads copy all five properties one to one, so converting there and back returns
        /// the same values.
        /// </summary>
        public static SdlLanguage Map(SPMS2CRS.SdlLanguage pLanguage)
        {
            return new SdlLanguage
            {
                Alpha2Code = pLanguage.Alpha2Code,
                Alpha3Code = pLanguage.Alpha3Code,
                LanguageID = pLanguage.LanguageID,
                AirbnbLocale = pLanguage.AirbnbLocale,
                Name = pLanguage.Name
            };
        }

        /// <summary>
        /// A null pLanguage throws NullReferenceException in either direction, since no argument is
        /// checked before its properties are read.
        /// </summary>
        public static SPMS2CRS.SdlLanguage Map(SdlLanguage pLanguage)
        {
            return new SPMS2CRS.SdlLanguage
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
