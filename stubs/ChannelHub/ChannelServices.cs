// Stand-ins for two services of the maker beside the channel hub: the channel contracts (the contract a venue accepts before
// a channel sells its rooms) and the reservation sync (SRS) that sends the venue's reservations to the hub.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using System.Linq;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace SPMS2CRS
{
    /// <summary>The contracts of the channels.</summary>
    public partial class ChannelContracts
    {
        public struct ContractDetailsStruct
        {
            public int VenueID;
            public int ChannelID;
        }

        /// <summary>
        /// Where the contract of a channel is read: on the hub (appSetting ChannelHubAddress) under Contracts/ and the channel's ID;
        /// "" where no venue has the channel on the hub.
        /// </summary>
        public static string GetContractUrl(int pChannelID)
        {
            string lAddress = ConfigurationManager.AppSettings["ChannelHubAddress"];
            if (String.IsNullOrEmpty(lAddress) || ChannelHub.HubStore.Rows<SPMS2CRS.VenueChannelInfo>("VenueChannel", -1, pChannelID).Count == 0)
            {
                return "";
            }
            return lAddress.TrimEnd('/') + "/Contracts/" + pChannelID;
        }
    }
}

namespace SdlUtils
{
    /// <summary>The reservation sync: sends the venue's reservations that the hub does not hold yet (no CRSID).</summary>
    public partial class SRSInterface
    {
        public static void ResendSRSReservations()
        {
            List<object[]> lReservations = new List<object[]>();
            int lVenueID = 0;
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                lDb.CreateCommand("SELECT TOP 1 VenueID FROM SdVenue ORDER BY VenueID", null);
                using (DbDataReader lReader = lDb.ExecuteReader())
                {
                    if (lReader.Read())
                    {
                        lVenueID = lDb.SQLGetId(lReader, 0);
                    }
                }
                lDb.CreateCommand("SELECT ReservationID, ProductID, DateArrival, DateDepart, ReservationStatusID FROM SdReservations WHERE CRSID IS NULL ORDER BY ReservationID", null);
                using (DbDataReader lReader = lDb.ExecuteReader())
                {
                    while (lReader.Read())
                    {
                        lReservations.Add(new object[] { lDb.SQLGetId(lReader, 0), lDb.SQLGetId(lReader, 1), lDb.SQLGetDateTime(lReader, 2), lDb.SQLGetDateTime(lReader, 3), lDb.SQLGetId(lReader, 4) });
                    }
                }
            }
            ChannelHub.PMS2WEBClient lHub = new ChannelHub.PMS2WEBClient();
            foreach (object[] lReservation in lReservations)
            {
                if (lHub.UploadReservation(lVenueID, (int)lReservation[0], ChannelHub.HubStore.Serialize(lReservation)))
                {
                    using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
                    {
                        lDb.CreateCommand("UPDATE SdReservations SET CRSID='" + lReservation[0] + "' WHERE ReservationID=" + lReservation[0], null);
                        lDb.ExecuteNonQuery();
                    }
                }
            }
        }
    }
}
