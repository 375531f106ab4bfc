using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using SBase;
using SdlUtils.Enums;

namespace SdlUtils
{
    /// <summary>
    /// A guest's registration for a reservation (SdReservationCheckIns): the details the guest gives (kept on the contact),
    /// a photo (an SdImages ID, PhotoString the camera's base-64 picture), made at the desk, ahead of the stay
    /// (pre-check-in) or on the e-guest form; and what the self check-in app shows (the venue's texts, the reservations to check in)
    /// and the extras it offers and books.
    /// </summary>
    public partial class SdhReservationCheckIn
    {
        public int CheckInID = -1;
        public int ReservationID = -1;
        /// <summary>The guest; a new guest of the reservation where not given.</summary>
        public int ContactID = -1;
        public string Firstname = "";
        public string Lastname = "";
        public string EmailAddress = "";
        public string TelNumberCell = "";
        public string AddressHomeAddress = "";
        public string IDNo = "";
        public string PassportNo = "";
        public int CountryID = -1;
        public int Photo = -1;
        public string PhotoString = "";

        /// <summary>
        /// Records the registration: the guest's details and photo, and at the desk (neither ahead nor on the e-guest form)
        /// the reservation is checked in. Returns the registration's ID; -1 where the reservation is unknown, cancelled or
        /// checked out, or a check-in at the desk comes before the day of arrival.
        /// </summary>
        public int Save(bool pPreCheckIn, bool pIsEGuest)
        {
            SdhReservation lRes = new SdhReservation(ReservationID);
            bool lAtDesk = !pPreCheckIn && !pIsEGuest;
            if (lRes.ReservationID <= 0 || lRes.ReservationStatusID == (int)ResStatus.Cancelled || lRes.ReservationStatusID == (int)ResStatus.CheckedOut ||
                (lAtDesk && lRes.DateArrival.Date > DateTime.Today))
            {
                return -1;
            }
            try
            {
                SdlContact lGuest = new SdlContact(ContactID);
                lGuest.Firstname = given(Firstname, lGuest.Firstname);
                lGuest.Lastname = given(Lastname, lGuest.Lastname);
                lGuest.EmailAddress = given(EmailAddress, lGuest.EmailAddress);
                lGuest.TelNumberCell = given(TelNumberCell, lGuest.TelNumberCell);
                lGuest.AddressHomeAddress = given(AddressHomeAddress, lGuest.AddressHomeAddress);
                if (!lGuest.Save(-1))
                {
                    return -1;
                }
                ContactID = lGuest.ContactID;
                using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
                {
                    lDb.CreateCommand("UPDATE " + SdlCache.GetSharedTableName("SdContacts") + " SET IDNo = ISNULL(NULLIF(@IDNo, ''), IDNo), PassportNo = ISNULL(NULLIF(@PassportNo, ''), PassportNo)" +
                                      (CountryID > 0 ? ", CountryID = " + CountryID : "") + " WHERE ContactID = " + ContactID, null);
                    lDb.AddParameter("@IDNo", DbType.String, IDNo ?? "", ParameterDirection.Input);
                    lDb.AddParameter("@PassportNo", DbType.String, PassportNo ?? "", ParameterDirection.Input);
                    lDb.ExecuteNonQuery();
                }
                lRes.AddContact(ContactID);
                if (lAtDesk)
                {
                    lRes.ReservationStatusID = (int)ResStatus.CheckedIn;
                }
                lRes.Save(-1);
                CheckInID = PosDb.InsertIdentity("INSERT INTO SdReservationCheckIns (ReservationID, ContactID, PhotoImageID, IsPreCheckIn, IsEGuest, DateCreated) VALUES (" + ReservationID + ", " + ContactID + ", " +
                                                 SdlBase.SdlDB.SQLSetIdStr(Photo) + ", " + DatabaseHandler.SQLBoolean(pPreCheckIn) + ", " + DatabaseHandler.SQLBoolean(pIsEGuest) + ", GETDATE())", D => { });
                SdlActivityLog.AddActivity((lAtDesk ? "Guest checked in" : pIsEGuest ? "E-guest registration" : "Guest pre-checked in") + " on reservation # " + ReservationID + ": " + lGuest.Firstname + " " + lGuest.Lastname,
                                           ActivityCategory.Reservation, ReservationID, -1);
                return CheckInID;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.RES);
                throw new Exception("Could not save the check-in", ex);
            }
        }

        /// <summary>
        /// Attaches to the reservation a document (HTML) of its stay and the details of its guests (those given, else all
        /// its guests) and their registrations; false where the reservation is unknown or has no guest.
        /// </summary>
        public static bool GenerateGuestDetailsDocument(int pReservationID, List<int> pContactIDs, bool pIsPreCheckIn, bool pIsEGuest)
        {
            SdhReservation lRes = new SdhReservation(pReservationID);
            List<int> lContactIDs = pContactIDs != null && pContactIDs.Count > 0 ? pContactIDs
                : SdlData.GetTable("SELECT ContactID FROM SxReservationContacts WITH (NOLOCK) WHERE ReservationID = " + pReservationID).Rows.Cast<DataRow>().Select(R => SdlData.GetInt(R, "ContactID")).ToList();
            if (lRes.ReservationID <= 0 || lContactIDs.Count == 0)
            {
                return false;
            }
            string lTitle = pIsEGuest ? "E-guest registration" : pIsPreCheckIn ? "Pre-check-in" : "Guest registration";
            StringBuilder lHtml = new StringBuilder("<html><body><h1>" + lTitle + "</h1><p>Reservation " + pReservationID + ": " + WebUtility.HtmlEncode(SdhProducts.GetProductName(lRes.ProductID)) + ", " +
                                                    lRes.DateArrival.ToString("yyyy-MM-dd") + " - " + lRes.DateDeparture.ToString("yyyy-MM-dd") + "</p>");
            foreach (DataRow lGuest in SdlData.GetTable("SELECT * FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE ContactID IN (" + String.Join(",", lContactIDs.Select(C => C.ToString()).ToArray()) + ")").Rows)
            {
                lHtml.Append("<table>");
                foreach (string lField in new[] { "Firstname", "Lastname", "IDNo", "PassportNo", "EmailAddress", "TelNumberCell", "AddressHomeAddress" })
                {
                    lHtml.Append("<tr><th>" + lField + "</th><td>" + WebUtility.HtmlEncode(SdlData.GetString(lGuest, lField)) + "</td></tr>");
                }
                DataTable lCheckIns = SdlData.GetTable("SELECT DateCreated FROM SdReservationCheckIns WITH (NOLOCK) WHERE ReservationID = " + pReservationID + " AND ContactID = " + SdlData.GetInt(lGuest, "ContactID") + " ORDER BY DateCreated DESC");
                lHtml.Append("<tr><th>Registered</th><td>" + (lCheckIns.Rows.Count > 0 ? SdlData.GetDate(lCheckIns.Rows[0], "DateCreated").ToString("yyyy-MM-dd HH:mm") : "") + "</td></tr></table>");
            }
            lHtml.Append("</body></html>");
            return SdlAttachment.Save(new SdlAttachment()
            {
                ReservationID = pReservationID, ContactID = lContactIDs[0], FileName = lTitle.Replace(" ", "") + "_" + pReservationID + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".html",
                Description = lTitle, FileData = Encoding.UTF8.GetBytes(lHtml.ToString())
            });
        }

        private static string given(string pValue, string pCurrent)
        {
            return String.IsNullOrEmpty(pValue) ? pCurrent : pValue.Trim();
        }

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

        /// <summary>The extras that the app offers (the e-guest form's where pIsEGuest, else the desk app's) of active products, in their order.</summary>
        public static List<CheckInAppProducts> GetCheckInAppProducts(bool pIsEGuest)
        {
            return PosDb.Rows("SELECT A.ProductID, A.Description, A.Price, A.DisplayOrder, P.Name FROM SdCheckInAppProducts A WITH (NOLOCK) INNER JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID = A.ProductID " +
                              "WHERE A.IsEGuest = " + DatabaseHandler.SQLBoolean(pIsEGuest) + " AND P.IsActive = " + DatabaseHandler.SQLBoolean(true) + " ORDER BY A.DisplayOrder, P.Name",
                (D, R) => new CheckInAppProducts()
                {
                    ProductID = D.SQLGetId(R, 0), Description = D.SQLGetString(R, 1) == "" ? D.SQLGetString(R, 4) : D.SQLGetString(R, 1), Price = D.SQLGetDecimal(R, 2), DisplayOrder = D.SQLGetId(R, 3)
                });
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
