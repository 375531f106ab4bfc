using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using SBase;
using SdlUtils.Structs;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace SdlUtils
{
    /// <summary>The venue (property) that the database belongs to: one row of SdVenue.</summary>
    public partial class SdlVenueInfo
    {
        public int VenueID;
        public string Name;

        /// <summary>Puts the guest fields of the check-in app (the e-guest form's where pIsEGuest) in place of those it had.</summary>
        public static void SaveCheckInAppFieldsData(List<CheckInAppFieldsData> pFieldsData, bool pIsEGuest)
        {
            PosDb.Execute("DELETE FROM SdCheckInAppFields WHERE IsEGuest=" + DatabaseHandler.SQLBoolean(pIsEGuest));
            foreach (CheckInAppFieldsData lField in (pFieldsData ?? new List<CheckInAppFieldsData>()).Where(F => !String.IsNullOrEmpty(F.FieldName)))
            {
                PosDb.Execute("INSERT INTO SdCheckInAppFields (FieldName, IsEGuest, Caption, IsVisible, IsRequired, DisplayOrder) VALUES (" + SBase.Utils.SQLString(lField.FieldName, false) + ", " +
                              DatabaseHandler.SQLBoolean(pIsEGuest) + ", " + SBase.Utils.SQLString(lField.Caption, false) + ", " + DatabaseHandler.SQLBoolean(lField.IsVisible) + ", " +
                              DatabaseHandler.SQLBoolean(lField.IsRequired) + ", " + lField.DisplayOrder + ")");
            }
        }

        /// <summary>
        /// Saves an image uploaded for the website (in place of the image of its ID where it has one); a main image becomes the
        /// venue's main image (SdVenue.MainImageID). Returns the image's ID.
        /// </summary>
        public static int SaveWebVenueImages(Structs.VenueImageSaveStruct pSavedImage)
        {
            SdlImage lImage = new SdlImage();
            lImage.Load(pSavedImage.ImageID);
            lImage.Image = SdlImage.ToBitmap(Convert.FromBase64String(pSavedImage.FileData ?? ""));
            lImage.Caption = pSavedImage.Caption ?? "";
            lImage.IsMain = pSavedImage.IsMain;
            lImage.IsGalleryImage = pSavedImage.IsGalleryImage;
            lImage.Save();
            if (pSavedImage.IsMain)
            {
                PosDb.Execute("UPDATE SdVenue SET MainImageID = " + lImage.ImageID + " WHERE VenueID = " + SdlCache.ActiveVenue.VenueID);
            }
            return lImage.ImageID;
        }

        /// <summary>The venue row of this database, or an empty venue where there is none yet.</summary>
        public static SdlVenueInfo LoadActiveVenue()
        {
            SdlVenueInfo lVenue = new SdlVenueInfo() { Name = "" };
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                lDb.CreateCommand("SELECT TOP 1 VenueID, Name FROM SdVenue WITH (NOLOCK) ORDER BY VenueID", null);
                using (DbDataReader lReader = lDb.ExecuteReader())
                {
                    if (lReader.Read())
                    {
                        lVenue.VenueID = lDb.SQLGetId(lReader, 0);
                        lVenue.Name = lDb.SQLGetString(lReader, 1);
                    }
                }
            }
            return lVenue;
        }

        /// <summary>Keeps the text the eGuest app shows the venue's guests (SdVenue.EGuestText); false where there is no such venue.</summary>
        public static bool SaveEGuestTextSemper(int pVenueID, string pText)
        {
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                lDb.CreateCommand("UPDATE SdVenue SET EGuestText = @EGuestText WHERE VenueID = " + pVenueID, null);
                lDb.AddParameter("@EGuestText", System.Data.DbType.String, pText ?? "", System.Data.ParameterDirection.Input);
                return lDb.ExecuteNonQuery() > 0;
            }
        }

        #region Front desk

        /// <summary>The basic settings of a venue that the screens read at start (its SdVenue row).</summary>
        public struct ActiveVenueInfoStruct
        {
            public int mVenueID;
            public string mName;
            public string mCurrencySymbol;
            public string mVATRegNo;
            public string mTelBusiness;
            public string mEmailManager;
            public string mWebSite;
            public int mDefaultRateNameID;
            public int mDefaultReservationRateNameID;
            public string mSharedDatabase;
            public bool mCRSActive;
        }

        /// <summary>A field of the guest's details that the check-in app (or the e-guest form) asks for (SdCheckInAppFields).</summary>
        public class CheckInAppFieldsData
        {
            public string FieldName = "";
            public string Caption = "";
            public bool IsVisible;
            public bool IsRequired;
            public int DisplayOrder;
        }

        /// <summary>The venue's settings as its SdVenue row holds them now; a venue ID of 0 where there is no such venue.</summary>
        public static ActiveVenueInfoStruct GetActiveVenueInfoFromDB(int pVenueID)
        {
            DataRow lRow = SdlData.GetTable("SELECT * FROM SdVenue WITH (NOLOCK) WHERE VenueID = " + pVenueID).Rows.Cast<DataRow>().FirstOrDefault();
            if (lRow == null)
            {
                return new ActiveVenueInfoStruct() { mName = "" };
            }
            return new ActiveVenueInfoStruct()
            {
                mVenueID = SdlData.GetInt(lRow, "VenueID"),
                mName = SdlData.GetString(lRow, "Name"),
                mCurrencySymbol = SdlData.GetString(lRow, "CurrencySymbol"),
                mVATRegNo = SdlData.GetString(lRow, "VATRegNo"),
                mTelBusiness = SdlData.GetString(lRow, "TelBusiness"),
                mEmailManager = SdlData.GetString(lRow, "EmailManager"),
                mWebSite = SdlData.GetString(lRow, "WebSite"),
                mDefaultRateNameID = SdlData.GetInt(lRow, "DefaultRateNameID"),
                mDefaultReservationRateNameID = SdlData.GetInt(lRow, "DefaultReservationRateNameID"),
                mSharedDatabase = SdlData.GetString(lRow, "SharedDatabase"),
                mCRSActive = SdlData.GetBool(lRow, "CRSActive")
            };
        }

        /// <summary>The venue's deposit terms (an empty set where there is no such venue).</summary>
        public static VenueDepositDetails GetVenueDepositDetails(int pVenueID)
        {
            DataRow lRow = SdlData.GetTable("SELECT * FROM SdVenue WITH (NOLOCK) WHERE VenueID = " + pVenueID).Rows.Cast<DataRow>().FirstOrDefault();
            if (lRow == null)
            {
                return new VenueDepositDetails();
            }
            return new VenueDepositDetails()
            {
                SecurityDeposit = SdlData.GetBool(lRow, "SecurityDeposit"),
                SecurityDepositAmount = SdlData.GetDecimal(lRow, "SecurityDepositAmount"),
                PayBeforeStay = SdlData.GetBool(lRow, "PayBeforeStay"),
                CancellationPolicy = SdlData.GetString(lRow, "WebCancellationPolicy"),
                CurrencySymbol = SdlData.GetString(lRow, "CurrencySymbol")
            };
        }

        /// <summary>The fields that the check-in app (pIsEGuest: the e-guest form) shows, in their order.</summary>
        public static List<CheckInAppFieldsData> GetCheckInAppFieldsData(bool pIsEGuest)
        {
            return SdlData.GetTable("SELECT FieldName, Caption, IsVisible, IsRequired, DisplayOrder FROM SdCheckInAppFields WITH (NOLOCK) WHERE IsEGuest = " +
                                    DatabaseHandler.SQLBoolean(pIsEGuest) + " ORDER BY DisplayOrder, FieldName").Rows.Cast<DataRow>()
                          .Select(R => new CheckInAppFieldsData()
                          {
                              FieldName = SdlData.GetString(R, "FieldName"),
                              Caption = SdlData.GetString(R, "Caption"),
                              IsVisible = SdlData.GetBool(R, "IsVisible"),
                              IsRequired = SdlData.GetBool(R, "IsRequired"),
                              DisplayOrder = SdlData.GetInt(R, "DisplayOrder")
                          }).ToList();
        }

        /// <summary>The reasons a POS void may be given (SdlPOSVoidReasons), the active ones, by name.</summary>
        public static List<string> LoadAllVoidReasons()
        {
            return SdlData.GetTable("SELECT POSVoidReason FROM SdlPOSVoidReasons WITH (NOLOCK) WHERE IsActive = 1 ORDER BY POSVoidReason").Rows.Cast<DataRow>().Select(R => SdlData.GetString(R, "POSVoidReason")).ToList();
        }

        /// <summary>
        /// The venue's automatic transactions for a reservation that was saved: where the venue has them on
        /// (SdVenue.AutomateTransactions) the stay's nights not charged yet are charged (with its rate's levies).
        /// </summary>
        public static Enums.AutomateTransConsts AutomateTransactions(SdhReservation pRes, int pVenueID)
        {
            DataRow lVenue = SdlData.GetTable("SELECT AutomateTransactions FROM SdVenue WITH (NOLOCK) WHERE VenueID = " + pVenueID).Rows.Cast<DataRow>().FirstOrDefault();
            if (lVenue == null || !SdlData.GetBool(lVenue, "AutomateTransactions") || pRes == null)
            {
                return Enums.AutomateTransConsts.NotAutomated;
            }
            SdhReservation lRes = new SdhReservation(pRes.ReservationID);
            return new SdhTransactionGenerate().ChargeReservation(lRes, true, lRes.RateNameID, SdlCache.ActiveVenue.InterfaceUserID, true, false).Count > 0
                   ? Enums.AutomateTransConsts.Charged : Enums.AutomateTransConsts.NothingToCharge;
        }

        /// <summary>The active reservations of a status on a product, other than pIgnoreResID.</summary>
        public int CountReservationStatusOnProduct(int pProductID, int pResStatusID, int pIgnoreResID)
        {
            return Utils.CountRows("SdReservations", "WHERE IsActive = 1 AND ProductID = " + pProductID + " AND ReservationStatusID = " + pResStatusID + " AND ReservationID <> " + pIgnoreResID);
        }

        /// <summary>Asks the maker's licence server whether the venue's support agreement stands; pErrMsg holds its answer.</summary>
        public bool CheckSupportAgreement(out string pErrMsg)
        {
            return SupportAgreement.LicenceServer.ConfirmSupportAgreement(VenueID, Name, out pErrMsg);
        }

        #endregion
    }
}
