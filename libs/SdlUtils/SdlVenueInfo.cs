using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace SdlUtils
{
    /// <summary>The venue (property) that the database belongs to: one row of SdVenue.</summary>
    public partial class SdlVenueInfo
    {
        public int VenueID;
        public string Name;

        /// <summary>A guest field of the check-in app (SdCheckInAppFields): whether it shows and must be filled in, and where.</summary>
        public class CheckInAppFieldsData
        {
            public string FieldName = "";
            public string Caption = "";
            public bool IsVisible;
            public bool IsRequired;
            public int DisplayOrder;
        }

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
    }
}
