using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SdlUtils.Structs;

namespace SdlUtils
{
    public partial class SdlVenueInfo
    {
        #region Venue settings

        /// <summary>The venue's own account, which holds the credits retained from guests (SdVenue.AccountID).</summary>
        public int AccountID
        {
            // Each venue setting reads the SdVenue row afresh on every call.
            get { return SdlData.GetInt(venueRow(), "AccountID"); }
        }

        /// <summary>The caption of the venue's first free reservation text (SdVenue.ReservationText1).</summary>
        public string ReservationText1
        {
            get { return SdlData.GetString(venueRow(), "ReservationText1"); }
        }

        /// <summary>The captions of the venue's other free reservation texts and of its free contact texts (SdVenue).</summary>
        public string ReservationText2 { get { return SdlData.GetString(venueRow(), "ReservationText2"); } }
        public string ReservationText3 { get { return SdlData.GetString(venueRow(), "ReservationText3"); } }
        public string ReservationText4 { get { return SdlData.GetString(venueRow(), "ReservationText4"); } }
        public string ContactText1 { get { return SdlData.GetString(venueRow(), "ContactText1"); } }
        public string ContactText2 { get { return SdlData.GetString(venueRow(), "ContactText2"); } }

        /// <summary>The title given to contacts without one (SdVenue.DefaultTitleID).</summary>
        public int DefaultTitleID
        {
            get { return SdlData.GetInt(venueRow(), "DefaultTitleID"); }
        }

        /// <summary>True where the database is a replication (SymmetricDS) slave of another venue's (SdVenue.IsSymDSSlave).</summary>
        public bool IsSymDSSlave
        {
            get { return SdlData.GetBool(venueRow(), "IsSymDSSlave"); }
        }

        /// <summary>The database that holds the venue's contacts: the shared database where the venue names one, else its own ("").</summary>
        public string ContactDatabaseName
        {
            // This is the same value as SharedDatabase.
            get { return SharedDatabase; }
        }

        /// <summary>
        /// The active reservations (other than pReservationID) on a product that overlap the stay pArrival – pDeparture,
        /// optionally from pStartTime to pEndTime ("HH:mm") on those days for hourly products.
        /// </summary>
        public int CountReservationsOnProduct(DateTime pArrival, DateTime pDeparture, string pStartTime, string pEndTime, int pProductID, int pReservationID)
        {
            // COUNT(*) always returns exactly one row, so Rows[0] exists even when nothing
            // overlaps.
            DataTable lTable = SdlData.GetTable("SELECT COUNT(*) AS Reservations FROM SdReservations WITH (NOLOCK) WHERE IsActive = 1 AND ProductID = " + pProductID +
                                                " AND ReservationID <> " + pReservationID + overlapping(pArrival, pDeparture, pStartTime, pEndTime));
            return SdlData.GetInt(lTable.Rows[0], "Reservations");
        }

        /// <summary>The products that hold an active reservation (other than pIgnoreResID) overlapping the stay, read as CountReservationsOnProduct reads it.</summary>
        public List<int> CountReservationsOnAllProducts(DateTime pArrival, DateTime pDeparture, string pStartTime, string pEndTime, int pIgnoreResID)
        {
            // ProductID IS NOT NULL keeps GetInt from meeting an empty product. DISTINCT lists a
            // product once, however many reservations it holds.
            return SdlData.GetTable("SELECT DISTINCT ProductID FROM SdReservations WITH (NOLOCK) WHERE IsActive = 1 AND ProductID IS NOT NULL AND ReservationID <> " + pIgnoreResID +
                                    overlapping(pArrival, pDeparture, pStartTime, pEndTime) + " ORDER BY ProductID").Rows.Cast<DataRow>().Select(R => SdlData.GetInt(R, "ProductID")).ToList();
        }

        /// <summary>The condition on SdReservations that a reservation overlaps the stay pArrival – pDeparture (from pStartTime to pEndTime, "HH:mm", where given).</summary>
        private static string overlapping(DateTime pArrival, DateTime pDeparture, string pStartTime, string pEndTime)
        {
            // Both ends start at midnight. A time is added only where it parses; an empty or
            // unparsable time leaves that end at midnight.
            DateTime lFrom = pArrival.Date;
            DateTime lTo = pDeparture.Date;
            TimeSpan lTime;
            if (!String.IsNullOrEmpty(pStartTime) && TimeSpan.TryParse(pStartTime, out lTime))
            {
                lFrom = lFrom.Add(lTime);
            }
            if (!String.IsNullOrEmpty(pEndTime) && TimeSpan.TryParse(pEndTime, out lTime))
            {
                lTo = lTo.Add(lTime);
            }
            // Both comparisons are strict, so a stay that departs at the moment another arrives
            // does not overlap it. For example, times "09:00" and "17:00" on a one-day stay match
            // a reservation only if it arrives before 17:00 and departs after 09:00 that day.
            return " AND DateArrival < '" + lTo.ToString("yyyy-MM-dd HH:mm:ss") + "' AND DateDepart > '" + lFrom.ToString("yyyy-MM-dd HH:mm:ss") + "'";
        }

        /// <summary>The active reservations on each product that overlap the stay pArrival – pDeparture.</summary>
        public Dictionary<int, int> CountReservationsOnProduct(List<int> pProductIDs, DateTime pArrival, DateTime pDeparture)
        {
            Dictionary<int, int> lCounts = new Dictionary<int, int>();
            // A null list gives an empty dictionary. A repeated ID is counted again and overwrites
            // its own entry.
            foreach (int lProductID in pProductIDs ?? new List<int>())
            {
                // This runs one query per product. It passes -1 as the reservation to leave out
                // and gives no times, so whole days are compared.
                lCounts[lProductID] = CountReservationsOnProduct(pArrival, pDeparture, "", "", lProductID, -1);
            }
            return lCounts;
        }

        /// <summary>The venue's SdVenue row.</summary>
        private DataRow venueRow()
        {
            DataTable lTable = SdlData.GetTable("SELECT * FROM SdVenue WITH (NOLOCK) WHERE VenueID = " + VenueID);
            // Where the venue has no row, a new empty row is returned, so each setting reads an
            // empty field instead of failing on Rows[0].
            return lTable.Rows.Count == 0 ? lTable.NewRow() : lTable.Rows[0];
        }

        #endregion
    }
}
