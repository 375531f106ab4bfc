/*
 * Saves the given Google Hotel settings on the active venue and then copies them into the hub's
 * copy of the same venue. It downloads that copy as bytes, deserializes it, applies the same three
 * values and serializes it again before uploading. Only a successful upload marks the venue
 * CRS-active and returns a successful response.
 */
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
            // The default failure response is returned unchanged if the download or the upload
            // reports false.
            ResponseStruct response;
            response = new ResponseStruct
            {
                Result = false,
                MessageText = "Could not upload Google Hotel Settings, please try again !"
            };
            try
            {
                SdlVenueInfo venue = SdlCache.ActiveVenueFromDB;
                venue.GoogleHotelPropertyName = pData.GoogleHotelPropertyName;
                venue.GoogleHotelActivated = pData.GoogleHotelActivated;
                // Linked is kept only while activated; for example, Activated=false with
                // Linked=true stores Linked=false.
                venue.GoogleHotelLinked = pData.GoogleHotelActivated ? pData.GoogleHotelLinked : false;
                // The local save runs before any hub call, so a failed download or upload still
                // leaves the local venue changed.
                venue.Save();

                byte[] downloadedData = null;
                SPMS2CRS.SdlVenue hubVenue = new SPMS2CRS.SdlVenue();

                // DownloadVenue fills the out buffer; a false result returns the failure response
                // at once.
                if (SdlCache.PMS2WEB.DownloadVenue(venue.VenueID, out downloadedData))
                {
                    using (MemoryStream stream = new MemoryStream(downloadedData))
                    {
                        // Deserialization maps types through HubTypesBinder.Instance, while
                        // serializing at 71 uses no binder.
                        BinaryFormatter formatter = new BinaryFormatter() { Binder = HubTypesBinder.Instance };
                        hubVenue = (SPMS2CRS.SdlVenue)formatter.Deserialize(stream);
                    }
                }
                else
                {
                    return response;
                }

                // The same values are applied to the hub copy, with the same linked rule.
                hubVenue.GoogleHotelPropertyName = pData.GoogleHotelPropertyName;
                hubVenue.GoogleHotelActivated = pData.GoogleHotelActivated;
                hubVenue.GoogleHotelLinked = pData.GoogleHotelActivated ? pData.GoogleHotelLinked : false;

                byte[] uploadData;
                using (MemoryStream stream = new MemoryStream())
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    formatter.Serialize(stream, hubVenue);
                    uploadData = stream.ToArray();
                }
                if (SdlCache.PMS2WEB.UploadVenueInfoNew(uploadData))
                {
                    // CRS is marked active only after the upload reports success.
                    venue.UpdateCRSActive(true);
                    response = new ResponseStruct
                    {
                        Result = true,
                        MessageText = ""
                    };
                }
            }
            catch (Exception e)
            {
                // Errors are logged under the Crs log type and then rethrown wrapped, so callers
                // get an exception rather than the failure response.
                Utils.WriteLog(e, Utils.LogType.Crs);
                throw new Exception("Could not upload Google Hotel Settings", e);
            }
            return response;
        }
    }
}
