using System;
using System.Configuration;
using System.Data;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SBase;
using SdlUtils.Enums;
using static SdlUtils.SearchUndesirables;

namespace SdlUtils
{
    /// <summary>Reporting guests to the undesirable-guest (bilker) register that venues share, reached at the appSetting UndesirablesRegisterAddress.</summary>
    public static partial class SdhBilkers
    {
        /// <summary>Reports the guest as edited on the undesirables screen; the contact of the row is red-flagged. False where the register refuses it.</summary>
        public static bool UploadSavedBilkerInfo(DisplayUndesirableMoreInfo pBilker, int pRowContactID)
        {
            return upload(pBilker, pRowContactID, -1) > 0;
        }

        /// <summary>Reports a contact (with the reason in its Comment, else the stored one) and red-flags it; the register's ID of the entry, -1 where refused.</summary>
        public static int UploadContactBilkerInfo(SdlContact pContact, int pActiveUserID)
        {
            DataTable lTable = SdlData.GetTable("SELECT * FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE ContactID = " + pContact.ContactID);
            if (lTable.Rows.Count == 0)
            {
                return -1;
            }
            DataRow lRow = lTable.Rows[0];
            return upload(new DisplayUndesirableMoreInfo()
            {
                ContactID = pContact.ContactID, Firstname = SdlData.GetString(lRow, "Firstname"), Lastname = SdlData.GetString(lRow, "Lastname"), IDNo = SdlData.GetString(lRow, "IDNo"),
                PassportNo = SdlData.GetString(lRow, "PassportNo"), TelNumberCell = SdlData.GetString(lRow, "TelNumberCell"), EmailAddress = SdlData.GetString(lRow, "EmailAddress"),
                Reason = String.IsNullOrEmpty(pContact.Comment) ? SdlData.GetString(lRow, "Comment") : pContact.Comment
            }, pContact.ContactID, pActiveUserID);
        }

        /// <summary>
        /// The register's entry of a guest that a venue reported (pContactID, the contact as that venue pContactVenueID knows it),
        /// the latest where there are more; an empty entry (ContactID -1) where the register holds none or is not reached.
        /// </summary>
        public static DisplayUndesirableMoreInfo GetOnlineContactBilkerInfo(int pContactID, int pContactVenueID)
        {
            try
            {
                using (WebClient lClient = new WebClient() { Encoding = Encoding.UTF8 })
                {
                    string lAddress = (ConfigurationManager.AppSettings["UndesirablesRegisterAddress"] ?? "").TrimEnd('/') + "/Search?contactID=" + pContactID + "&venueID=" + pContactVenueID;
                    JArray lEntries = JArray.Parse(lClient.DownloadString(lAddress));
                    return lEntries.Count == 0 ? new DisplayUndesirableMoreInfo() : lEntries.Last.ToObject<DisplayUndesirableMoreInfo>();
                }
            }
            catch (WebException ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                return new DisplayUndesirableMoreInfo();
            }
        }

        static int upload(DisplayUndesirableMoreInfo pBilker, int pContactID, int pActiveUserID)
        {
            pBilker.VenueID = SdlCache.ActiveVenue.VenueID;
            pBilker.VenueName = SdlCache.ActiveVenue.Name;
            pBilker.DateReported = DateTime.Now;
            try
            {
                using (WebClient lClient = new WebClient() { Encoding = Encoding.UTF8 })
                {
                    lClient.Headers[HttpRequestHeader.ContentType] = "application/json";
                    string lAddress = (ConfigurationManager.AppSettings["UndesirablesRegisterAddress"] ?? "").TrimEnd('/') + "/Upload";
                    pBilker.RegisterID = (int)JObject.Parse(lClient.UploadString(lAddress, JsonConvert.SerializeObject(pBilker)))["ID"];
                }
            }
            catch (WebException ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                return -1;
            }
            if (pContactID > 0)
            {
                PosDb.Execute("UPDATE " + SdlCache.GetSharedTableName("SdContacts") + " SET RedFlag = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " WHERE ContactID = " + pContactID);
            }
            SdlActivityLog.AddActivity((pBilker.Firstname + " " + pBilker.Lastname).Trim() + " reported as undesirable (register " + pBilker.RegisterID + ")", ActivityCategory.Contact, pContactID, pActiveUserID);
            return pBilker.RegisterID;
        }
    }
}
