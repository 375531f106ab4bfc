using System;
using System.Data;
using System.Linq;
using SBase;
using SdlUtils.Enums;

namespace SdlUtils
{
    /// <summary>
    /// An HTML document of the venue (a confirmation, an invoice, a statement; SdHTMLDocs) as the program sends it. Its text
    /// and subject may hold variables ([FirstName], [LastName], [ReservationID], [Arrival], [Departure], [VenueName]) that a
    /// reservation's values take the place of.
    /// </summary>
    public partial class SdhHTMLDoc
    {
        public int HTMLDocID = -1;
        public string Name = "";
        public string HTMLText = "";
        public string Subject = "";
        public HTMLDocType HTMLDocType;

        public SdhHTMLDoc()
        {
        }

        /// <summary>The document of the ID (HTMLDocID stays -1 where there is none).</summary>
        public SdhHTMLDoc(int pHTMLDocID)
        {
            DataRow lRow = SdlData.GetTable("SELECT * FROM SdHTMLDocs WITH (NOLOCK) WHERE HTMLDocID = " + pHTMLDocID).Rows.Cast<DataRow>().FirstOrDefault();
            if (lRow != null)
            {
                HTMLDocID = pHTMLDocID;
                Name = SdlData.GetString(lRow, "Name");
                HTMLText = SdlData.GetString(lRow, "HTMLText");
                Subject = SdlData.GetString(lRow, "Subject");
                HTMLDocType = (HTMLDocType)SdlData.GetInt(lRow, "HTMLDocType");
            }
        }

        /// <summary>The document as a PDF.</summary>
        public byte[] ConvertToPDF()
        {
            try
            {
                return HtmlToPdf.HtmlToPdfConverter.Convert(HTMLText, Name);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw new Exception("Could not convert the document " + Name + " to PDF", ex);
            }
        }

        /// <summary>The text with the reservation's values (its guest's name, number, dates, the venue) in place of the variables.</summary>
        public static string FillVariables(string pText, int pReservationID)
        {
            SdhReservation lRes = new SdhReservation(pReservationID);
            SdlContact lGuest = new SdlContact(lRes.ContactID);
            return (pText ?? "").Replace("[FirstName]", lGuest.Firstname).Replace("[LastName]", lGuest.Lastname).Replace("[ReservationID]", pReservationID.ToString())
                                .Replace("[Arrival]", lRes.DateArrival.ToString("yyyy-MM-dd")).Replace("[Departure]", lRes.DateDeparture.ToString("yyyy-MM-dd"))
                                .Replace("[VenueName]", SdlCache.ActiveVenue.Name);
        }

        /// <summary>
        /// Notes what happened to a document of the kind sent to the contact about the reservation (SdEmailedHTMLDocs): e-mailed (a new
        /// entry, also written to the reservation's correspondence log), opened or accepted (on the last one e-mailed). False where
        /// a document opened or accepted was never e-mailed.
        /// </summary>
        public static bool UpdateEmailedHTMLDocFields(int pContactID, int pReservationID, HTMLDocType pHTMLDocType, UpdateDocsFieldsEnums pDocUpdateField, int pActiveUserID, SdhHTMLDoc pHTMLDoc)
        {
            SdhHTMLDoc lDoc = pHTMLDoc ?? new SdhHTMLDoc();
            string lWhere = "WHERE ReservationID = " + pReservationID + " AND ContactID = " + pContactID + " AND HTMLDocType = " + (int)pHTMLDocType;
            int lID = PosDb.Rows("SELECT MAX(EmailedDocID) FROM SdEmailedHTMLDocs " + lWhere, (D, R) => R.IsDBNull(0) ? -1 : D.SQLGetId(R, 0)).FirstOrDefault();
            if (pDocUpdateField == UpdateDocsFieldsEnums.Emailed)
            {
                lID = PosDb.InsertIdentity("INSERT INTO SdEmailedHTMLDocs (ReservationID, ContactID, HTMLDocType, HTMLDocID, DocName, UserID) VALUES (" + pReservationID + ", " + pContactID + ", " +
                                           (int)pHTMLDocType + ", " + SdlBase.SdlDB.SQLSetIdStr(lDoc.HTMLDocID) + ", " + Utils.SQLString(lDoc.Name, false) + ", " + pActiveUserID + ")", D => { });
                ReservationsCorrespondenceLog.AddCorrospondenceLog(pReservationID, pActiveUserID, lDoc.Name, CorrespondenceMethod.Email, lDoc.HTMLText, new SdlContact(pContactID).EmailAddress);
            }
            if (lID <= 0)
            {
                return false;
            }
            string lColumn = pDocUpdateField == UpdateDocsFieldsEnums.Emailed ? "DateEmailed" : pDocUpdateField == UpdateDocsFieldsEnums.Opened ? "DateOpened" : "DateAccepted";
            return PosDb.Execute("UPDATE SdEmailedHTMLDocs SET " + lColumn + " = GETDATE() WHERE EmailedDocID = " + lID) > 0;
        }
    }
}
