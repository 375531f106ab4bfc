/*
 * Holds the channel-side data that the venue keeps and passes between its database and the channel
 * hub. Fee policies are read from SdFeePolicies, saved by updating each row and inserting it when
 * no row is updated, and uploaded to the hub as binary-serialized lists, one call per channel
 * property. Booking.com guest reviews are fetched from the hub and written onto matching
 * reservations as online comments and guest surveys, with the built comment text keeping each
 * review from being stored twice. The file also clears reservation CRS IDs and converts pictures
 * and colours for the channel screens.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using SBase;

namespace SdlUtils
{
    /// <summary>The channels that the code treats apart, by their channel IDs on the hub.</summary>
    public partial class Bookings_Manager
    {
        /// <summary>
        /// RetrieveBDCGuestReviews uses this ID twice: as the channel whose reviews are fetched,
        /// and as the ChannelID stored on each survey row.
        /// </summary>
        public const int BOOKING_COM_ID = 84;
        public const int AIRBNB_ID = 545;
    }

    /// <summary>A fee policy of a channel property (SdFeePolicies): a charge Booking.com shows (city tax, cleaning, …).</summary>
    public partial class SdlFeePolicies
    {
        /// <summary>
        /// Zero or less marks a policy not yet stored; SaveVenueFeePolicies then inserts it and
        /// writes the new identity back here.
        /// </summary>
        public int FeePolicyID;
        public int ChannelPropertyID;
        public string Code = "";
        public string Description = "";
        /// <summary>
        /// Written to SQL in invariant culture, so 12.5 goes out as 12.5 whatever the machine's
        /// decimal separator.
        /// </summary>
        public decimal Amount;
        public string ChargeFrequency = "";
        public string Condition = "";
        public string Coverage = "";
        public string PolicyType = "";
        public string Reserve = "";
        public string Type = "";

        /// <summary>The fee policies of a channel property.</summary>
        public static List<SdlFeePolicies> LoadAll(int pChannelPropertyID)
        {
            // An empty list is returned when the property has no policies.
            List<SdlFeePolicies> lPolicies = new List<SdlFeePolicies>();
            try
            {
                using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
                {
                    // The SELECT column order must match the order of the i++ reads below, since
                    // each field is read by position.
                    lDb.CreateCommand("SELECT FeePolicyID, ChannelPropertyID, Code, Description, Amount, ChargeFrequency, Condition, Coverage, PolicyType, Reserve, Type " +
                                      "FROM SdFeePolicies WITH (NOLOCK) WHERE ChannelPropertyID=" + pChannelPropertyID + " ORDER BY Code", null);
                    using (DbDataReader lReader = lDb.ExecuteReader())
                    {
                        while (lReader.Read())
                        {
                            // The position counter restarts at 0 for every row.
                            int i = 0;
                            lPolicies.Add(new SdlFeePolicies()
                            {
                                FeePolicyID = lDb.SQLGetId(lReader, i++), ChannelPropertyID = lDb.SQLGetId(lReader, i++), Code = lDb.SQLGetString(lReader, i++),
                                Description = lDb.SQLGetString(lReader, i++), Amount = lDb.SQLGetDecimal(lReader, i++), ChargeFrequency = lDb.SQLGetString(lReader, i++),
                                Condition = lDb.SQLGetString(lReader, i++), Coverage = lDb.SQLGetString(lReader, i++), PolicyType = lDb.SQLGetString(lReader, i++),
                                Reserve = lDb.SQLGetString(lReader, i++), Type = lDb.SQLGetString(lReader, i++)
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.EXCEPTION);
                // The error is logged, then rethrown wrapped, so callers get either the full list
                // or an exception and never a partial list.
                throw new Exception("Could not load fee policies", ex);
            }
            return lPolicies;
        }

        /// <summary>Saves the fee policies of their channel properties (new ones, FeePolicyID not set, are added); false where one has no code or property.</summary>
        public static bool SaveVenueFeePolicies(List<SdlFeePolicies> pFeePolicies)
        {
            // A null list counts as empty, and the method returns true without writing anything.
            List<SdlFeePolicies> lPolicies = pFeePolicies ?? new List<SdlFeePolicies>();
            // All policies are checked before any write, so one invalid policy stops the whole
            // batch and nothing is saved.
            if (lPolicies.Any(P => P.ChannelPropertyID <= 0 || String.IsNullOrEmpty(P.Code)))
            {
                return false;
            }
            foreach (SdlFeePolicies lPolicy in lPolicies)
            {
                // lColumns and lValues are parallel arrays: index i pairs a column name with its
                // value, both in the UPDATE and in the INSERT.
                string[] lColumns = { "Code", "Description", "ChargeFrequency", "Condition", "Coverage", "PolicyType", "Reserve", "Type" };
                string[] lValues = new[] { lPolicy.Code, lPolicy.Description, lPolicy.ChargeFrequency, lPolicy.Condition, lPolicy.Coverage, lPolicy.PolicyType, lPolicy.Reserve, lPolicy.Type }
                                   .Select((V, i) => Tables.SQLString("SdFeePolicies", lColumns[i], V, false)).ToArray();
                string lAmount = lPolicy.Amount.ToString(System.Globalization.CultureInfo.InvariantCulture);
                // With an ID of 0 or less the UPDATE is skipped. Otherwise the policy is inserted
                // only if the UPDATE touches no row. For example, ID 7 whose row was deleted gets
                // a fresh row and a new ID.
                if (lPolicy.FeePolicyID <= 0 || PosDb.Execute("UPDATE SdFeePolicies SET ChannelPropertyID = " + lPolicy.ChannelPropertyID + ", Amount = " + lAmount + ", " +
                                                              string.Join(", ", lColumns.Select((C, i) => C + " = " + lValues[i])) + " WHERE FeePolicyID = " + lPolicy.FeePolicyID) == 0)
                {
                    // The new identity is stored on the object, so saving the same object again
                    // updates the row instead of inserting a second one.
                    lPolicy.FeePolicyID = PosDb.InsertIdentity("INSERT INTO SdFeePolicies (ChannelPropertyID, Amount, " + string.Join(", ", lColumns) + ") VALUES (" + lPolicy.ChannelPropertyID + ", " +
                                                               lAmount + ", " + string.Join(", ", lValues) + ")", D => { });
                }
            }
            return true;
        }

        /// <summary>Sends the fee policies of each of their channel properties to the channel through the hub.</summary>
        public static bool UploadVenueFeePolicies(List<SdlFeePolicies> pFeePolicies, int pChannelID, out string pMessage)
        {
            // Stays empty when there is nothing to upload; otherwise it holds the last hub call's
            // message.
            pMessage = string.Empty;
            // One upload per channel property. Policies for properties 3, 3 and 5 make two calls:
            // one with two policies and one with a single policy.
            foreach (IGrouping<int, SdlFeePolicies> lProperty in (pFeePolicies ?? new List<SdlFeePolicies>()).GroupBy(P => P.ChannelPropertyID))
            {
                // FeePolicyID, ChannelPropertyID and Description are not copied; the property goes
                // separately as the grouping key.
                List<SPMS2CRS.SdlFeePolicy> lPolicies = lProperty.Select(P => new SPMS2CRS.SdlFeePolicy()
                {
                    Code = P.Code, Amount = P.Amount, ChargeFrequency = P.ChargeFrequency, Condition = P.Condition, Coverage = P.Coverage, PolicyType = P.PolicyType, Reserve = P.Reserve, Type = P.Type
                }).ToList();
                using (MemoryStream lData = new MemoryStream())
                {
                    new BinaryFormatter().Serialize(lData, lPolicies);
                    // Stops at the first failed upload, returning that call's message; properties
                    // uploaded before it stay uploaded.
                    if (!SdlCache.PMS2WEB.UploadFeePolicies(lData.ToArray(), lProperty.Key, pChannelID, out pMessage))
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }

    /// <summary>A travel agent (an account of the venue) that books on the own website at its rate.</summary>
    [Serializable]
    public partial class SdlAgent
    {
        public int AccountID;
        public string Name = "";
        /// <summary>
        /// The rate this agent books at.
        /// </summary>
        public int RateNameID;
    }

    /// <summary>The venue's restaurant as the channels list it.</summary>
    public partial class SdlRestaurant
    {
        public string Name = "";
        public string CuisineType = "";
        public string Description = "";
        public bool ReservationsRequired;

        /// <summary>
        /// Copies the four listing fields from the hub type.
        /// </summary>
        public static SdlRestaurant Map(SPMS2CRS.SdlRestaurant pRestaurant)
        {
            return new SdlRestaurant() { Name = pRestaurant.Name, CuisineType = pRestaurant.CuisineType, Description = pRestaurant.Description, ReservationsRequired = pRestaurant.ReservationsRequired };
        }

        /// <summary>
        /// Adds the venue ID, which the local type does not hold, because the hub type needs it.
        /// </summary>
        public static SPMS2CRS.SdlRestaurant Map(SdlRestaurant pRestaurant, int pVenueID)
        {
            return new SPMS2CRS.SdlRestaurant() { VenueID = pVenueID, Name = pRestaurant.Name, CuisineType = pRestaurant.CuisineType, Description = pRestaurant.Description, ReservationsRequired = pRestaurant.ReservationsRequired };
        }
    }

    /// <summary>An attraction near the venue.</summary>
    public partial class SdlAttractions
    {
        public int VenueID;
        public string Name = "";
        public string Distance = "";

        /// <summary>
        /// Copies the three fields into the hub type; there is no reverse mapping here.
        /// </summary>
        public static SPMS2CRS.SdlAttractions Map(SdlAttractions pAttraction)
        {
            return new SPMS2CRS.SdlAttractions() { VenueID = pAttraction.VenueID, Name = pAttraction.Name, Distance = pAttraction.Distance };
        }
    }

    public partial class SdlContact
    {
        /// <summary>
        /// Takes the guest reviews that Booking.com holds on the hub for the venue onto the guests' reservations (by the channel's
        /// reservation number) as online comments (SdGuestOnlineComments) and guest surveys (SdGuestSurveys), each once; pErrMsg
        /// says how many were new. False where the venue is not on Booking.com.
        /// </summary>
        public static bool RetrieveBDCGuestReviews(out string pErrMsg)
        {
            byte[] lData;
            // On failure the hub's message is passed back in pErrMsg unchanged.
            if (!SdlCache.PMS2WEB.GetGuestReviews(SdlCache.ActiveVenue.VenueID, Bookings_Manager.BOOKING_COM_ID, out lData, out pErrMsg))
            {
                return false;
            }
            int lNew = 0;
            List<SPMS2CRS.BDCGuestReview> lReviews = (List<SPMS2CRS.BDCGuestReview>)ChannelHub.HubStore.Deserialize(lData, HubTypesBinder.Instance);
            foreach (SPMS2CRS.BDCGuestReview lReview in lReviews)
            {
                // The score is written with at most one decimal. Score 8.5 with comment "Nice"
                // gives "Booking.com 8.5: Nice"; score 9.0 gives "Booking.com 9: …".
                string lComment = "Booking.com " + lReview.Score.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture) + ": " + lReview.Comment;
                // Only the first reservation with the review's WebResNumber is used.
                System.Data.DataRow lRes = SdlData.GetTable("SELECT ReservationID, ContactID FROM SdReservations WITH (NOLOCK) WHERE WebResNumber = " + Utils.SQLString(lReview.WebResNumber, false)).Rows
                                                  .Cast<System.Data.DataRow>().FirstOrDefault();
                // A review is skipped if its reservation is not found or the same built comment
                // already exists on it. Because the survey insert follows only a new comment, this
                // one check also keeps surveys from being stored twice.
                if (lRes == null || Utils.CountRows("SdGuestOnlineComments", "WHERE ReservationID = " + SdlData.GetInt(lRes, "ReservationID") + " AND Comment = " + Utils.SQLString(lComment, false)) > 0)
                {
                    continue;
                }
                // The comment and review date go in as parameters. The reservation's ContactID is
                // written through SQLSetIdStr.
                PosDb.InsertIdentity("INSERT INTO SdGuestOnlineComments (ReservationID, ContactID, Comment, IsActive, DateCreated) VALUES (" + SdlData.GetInt(lRes, "ReservationID") + ", " +
                                     SdlBase.SdlDB.SQLSetIdStr(SdlData.GetInt(lRes, "ContactID")) + ", @Comment, 1, @Date)", D =>
                {
                    D.AddParameter("@Comment", System.Data.DbType.String, lComment, System.Data.ParameterDirection.Input);
                    D.AddParameter("@Date", System.Data.DbType.DateTime, lReview.ReviewDate, System.Data.ParameterDirection.Input);
                });
                // The survey keeps the raw score at full precision and the review text without the
                // "Booking.com" prefix, plus the channel's review ID.
                PosDb.Execute("INSERT INTO SdGuestSurveys (ReservationID, ContactID, ChannelID, ExternalReviewID, SurveyDate, Score, Positive) VALUES (" + SdlData.GetInt(lRes, "ReservationID") + ", " +
                              SdlBase.SdlDB.SQLSetIdStr(SdlData.GetInt(lRes, "ContactID")) + ", " + Bookings_Manager.BOOKING_COM_ID + ", " + Utils.SQLString(lReview.ReviewID, false) + ", " + DatabaseHandler.SQLDate(lReview.ReviewDate) + ", " +
                              lReview.Score.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", " + Utils.SQLString(lReview.Comment, false) + ")");
                lNew++;
            }
            // For example, 10 reviews fetched and 3 stored gives "10 Booking.com reviews read, 3
            // new".
            pErrMsg = lReviews.Count + " Booking.com reviews read, " + lNew + " new";
            return true;
        }
    }

    public partial class SdhReservation
    {
        /// <summary>Clears the CRS (channel hub) IDs of the reservations (those a WHERE clause picks, all where it is empty).</summary>
        public static void ResetCRSIDs(string pWhere)
        {
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                // pWhere is appended right after SET CRSID=NULL, so it must carry its own WHERE
                // keyword, e.g. "WHERE ReservationID = 5"; an empty string clears CRSID on every
                // reservation.
                lDb.CreateCommand("UPDATE SdReservations SET CRSID=NULL " + pWhere, null);
                lDb.ExecuteNonQuery();
            }
        }
    }

    /// <summary>Conversions the channel screens use for images and colours.</summary>
    public static partial class ExtensionMethods
    {
        /// <summary>The picture as base-64 PNG text (null where there is none).</summary>
        public static string ToBase64String(this Bitmap pImage)
        {
            // The bytes come from SdlImage.ToBytes.
            return pImage == null ? null : Convert.ToBase64String(SdlImage.ToBytes(pImage));
        }

        /// <summary>The picture that base-64 text holds (null where the text is empty).</summary>
        public static Bitmap Base64StringToBitmap(this string pText)
        {
            // The text is base-64 decoded and the bytes are turned into a picture by
            // SdlImage.ToBitmap.
            return String.IsNullOrEmpty(pText) ? null : SdlImage.ToBitmap(Convert.FromBase64String(pText));
        }

        /// <summary>
        /// Not an extension, as it has no this parameter. ColorTranslator gives a name for named
        /// colours such as Red, and #RRGGBB hex otherwise.
        /// </summary>
        public static string ToHtmlColor(Color pColor)
        {
            return ColorTranslator.ToHtml(pColor);
        }
    }
}
