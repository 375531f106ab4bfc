using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DatabaseHandlers;
using SBase;
using SdlUtils.Enums;

namespace SdlUtils
{
    /// <summary>The self check-in app (and the e-guest form): the venue's texts, the reservations that may be checked in, and the extras it offers and books.</summary>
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

        /// <summary>An extra that the check-in app offers (SdCheckInAppProducts), and how many of it a guest chose.</summary>
        public class CheckInAppProducts
        {
            public int ProductID;
            public string Description = "";
            public decimal Price;
            public int DisplayOrder;
            public int Quantity;
        }

        /// <summary>Puts the extras that the app offers (the e-guest form's where pIsEGuest, else the desk app's) in place of those it offered.</summary>
        public static bool SaveCheckInAppProducts(List<CheckInAppProducts> pCheckInAppProducts, bool pIsEGuest)
        {
            PosDb.Execute("DELETE FROM SdCheckInAppProducts WHERE IsEGuest=" + DatabaseHandler.SQLBoolean(pIsEGuest));
            foreach (CheckInAppProducts lProduct in (pCheckInAppProducts ?? new List<CheckInAppProducts>()).Where(P => P.ProductID > 0))
            {
                PosDb.Execute("INSERT INTO SdCheckInAppProducts (ProductID, IsEGuest, Description, Price, DisplayOrder) VALUES (" + lProduct.ProductID + ", " + DatabaseHandler.SQLBoolean(pIsEGuest) + ", " +
                              SBase.Utils.SQLString(lProduct.Description, false) + ", " + lProduct.Price.ToString(CultureInfo.InvariantCulture) + ", " + lProduct.DisplayOrder + ")");
            }
            return true;
        }

        /// <summary>
        /// Charges the extras a guest chose (those of a quantity above 0) to the reservation, each at its price a unit with its
        /// category's tax; false where there is no such reservation.
        /// </summary>
        public static bool SaveCheckInAppProductsToReservation(List<CheckInAppProducts> pCheckInAppProducts, int pResID)
        {
            SdhReservation lRes = new SdhReservation(pResID);
            if (lRes.ReservationID <= 0)
            {
                return false;
            }
            bool lSaved = true;
            foreach (CheckInAppProducts lProduct in (pCheckInAppProducts ?? new List<CheckInAppProducts>()).Where(P => P.Quantity > 0))
            {
                SdhProduct lInfo = SdlCache.GetProduct(lProduct.ProductID);
                if (lInfo == null)
                {
                    lSaved = false;
                    continue;
                }
                SdhProductType lType = SdlCache.GetProductType(lInfo.ProductTypeID);
                SdhTransaction lTran = new SdhTransaction(TransactionTypes.Sale)
                {
                    CategoryID = lInfo.ProductTypeID, SubCategoryID = lInfo.SubCategoryID, ContactID = lRes.ContactID, Quantity = (short)lProduct.Quantity,
                    UnitPrice = lProduct.Price, Amount = lProduct.Price * lProduct.Quantity, Tax1ID = lType == null ? -1 : lType.TaxID,
                    Comments = String.IsNullOrEmpty(lProduct.Description) ? lInfo.Name : lProduct.Description, TerminalID = "CheckInApp"
                };
                lTran.Tax1 = SdlCache.CalculateTax(lTran.Amount, lTran.Tax1ID);
                lSaved = lTran.SaveNew(-1, pResID, lProduct.ProductID, -1, false, -1) && lSaved;
            }
            return lSaved;
        }

        static string notCheckedIn()
        {
            return "R.IsActive = 1 AND R.ReservationStatusID IN (" + (int)ResStatus.Provisional + ", " + (int)ResStatus.Confirmed + ")";
        }
    }
}
