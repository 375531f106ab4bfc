using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using SdlUtils;
using SPMS2CRS;
using SdlUtils.Enums;
using SdlUtils.Structs;
using Utils = SBase.Utils;

namespace ChannelManagement
{
    public class GoogleHotels
    {
        /// <summary>
        /// Data needed to be displayed for Lordalia Google Hotel Settings
        /// </summary>
        public struct LordaliaGoogleHotelSettings
        {
            public string GoogleHotelPropertyName;
            public bool GoogleHotelActivated;
            public bool GoogleHotelLinked;
        }

        /// <summary>
        /// Uploads Google Hotel Settings information for the specified venue to SPMS
        /// </summary>
        /// <param name="pData"></param>
        /// <param name="pActiveUserID"></param>
        /// <returns></returns>
        public static ResponseStruct UploadLordaliaGoogleHotelSettings(LordaliaGoogleHotelSettings pData, int pActiveUserID)
        {
            ResponseStruct df;
            df = new ResponseStruct
            {
                Result = false,
                MessageText = "Could not upload Google Hotel Settings, please try again !"
            };
            try
            {
                SdlVenueInfo df2 = SdlCache.ActiveVenueFromDB;
                df2.GoogleHotelPropertyName = pData.GoogleHotelPropertyName;
                df2.GoogleHotelActivated = pData.GoogleHotelActivated;
                df2.GoogleHotelLinked = pData.GoogleHotelActivated ? pData.GoogleHotelLinked : false;
                df2.Save();

                byte[] rrt = null;
                SPMS2CRS.SdlVenue df3 = new SPMS2CRS.SdlVenue();

                if (SdlCache.PMS2WEB.DownloadVenue(df2.VenueID, out rrt))
                {
                    using (MemoryStream lkn = new MemoryStream(rrt))
                    {
                        BinaryFormatter dfs = new BinaryFormatter();
                        df3 = (SPMS2CRS.SdlVenue)dfs.Deserialize(lkn);
                    }
                }
                else
                {
                    return df;
                }

                df3.GoogleHotelPropertyName = pData.GoogleHotelPropertyName;
                df3.GoogleHotelActivated = pData.GoogleHotelActivated;
                df3.GoogleHotelLinked = pData.GoogleHotelActivated ? pData.GoogleHotelLinked : false;

                byte[] rte;
                using (MemoryStream lkn = new MemoryStream())
                {
                    BinaryFormatter dfs = new BinaryFormatter();
                    dfs.Serialize(lkn, df3);
                    rte = lkn.ToArray();
                }
                if (SdlCache.PMS2WEB.UploadVenueInfoNew(rte))
                {
                    df2.UpdateCRSActive(true);
                    df = new ResponseStruct
                    {
                        Result = true,
                        MessageText = ""
                    };
                }
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.Crs);
                throw new Exception("Could not upload Google Hotel Settings", e);
            }
            return df;
        }
    }
}
