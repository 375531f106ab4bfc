using System;
using System.Collections.Generic;
using SBase;
using SdlUtils.Enums;

namespace SdlUtils
{
    /// <summary>The self check-in app (and the e-guest form): the venue's texts and the reservations that may be checked in.</summary>
    public class SdhReservationCheckIn
    {
        /// <summary>What the app shows the guest of the venue's terms and times.</summary>
        public struct CheckInTextsStruct
        {
            public string mVenueName;
            public string mTermsAndConditions;
            public string mTimeArrive;
            public string mTimeDepart;
            public string mChildPolicy;
            public string mPetsPolicy;
        }

        /// <summary>The venue's terms, arrival and departure times and policies (SdVenue).</summary>
        public static CheckInTextsStruct GetCheckInTexts()
        {
            SdlVenueInfo lVenue = new SdlVenueInfo(SdlCache.ActiveVenue.VenueID);
            return new CheckInTextsStruct()
            {
                mVenueName = SdlCache.ActiveVenue.Name,
                mTermsAndConditions = lVenue.TermsAndConditions,
                mTimeArrive = lVenue.TimeArrive,
                mTimeDepart = lVenue.TimeDepart,
                mChildPolicy = lVenue.ChildPolicy,
                mPetsPolicy = lVenue.PetsPolicy
            };
        }

        /// <summary>
        /// The active reservations not yet checked in (provisional or confirmed) and not yet departed whose number, channel
        /// reference (CRSID), guest's name or e-mail address is pSearchString; none for an empty search.
        /// </summary>
        public static List<SdhReservation> Search(string pSearchString)
        {
            string lSearch = (pSearchString ?? "").Trim();
            if (lSearch.Length == 0)
            {
                return new List<SdhReservation>();
            }
            int lNumber;
            string lLike = Utils.SQLString("%" + lSearch + "%", false);
            return SdhReservation.loadWhere(notCheckedIn() + " AND R.DateDepart >= '" + DateTime.Today.ToString("yyyy-MM-dd") + "' AND (" +
                                            (Int32.TryParse(lSearch, out lNumber) ? "R.ReservationID = " + lNumber + " OR " : "") + "R.CRSID = " + Utils.SQLString(lSearch, false) +
                                            " OR C.Firstname LIKE " + lLike + " OR C.Lastname LIKE " + lLike + " OR C.EmailAddress = " + Utils.SQLString(lSearch, false) + ")");
        }

        /// <summary>The active reservations not yet checked in that arrive on the date.</summary>
        public static List<SdhReservation> GetArrivals(DateTime pDate)
        {
            return SdhReservation.loadWhere(notCheckedIn() + " AND R.DateArrival >= '" + pDate.ToString("yyyy-MM-dd") + "' AND R.DateArrival < '" + pDate.AddDays(1).ToString("yyyy-MM-dd") + "'");
        }

        static string notCheckedIn()
        {
            return "R.IsActive = 1 AND R.ReservationStatusID IN (" + (int)ResStatus.Provisional + ", " + (int)ResStatus.Confirmed + ")";
        }
    }
}
