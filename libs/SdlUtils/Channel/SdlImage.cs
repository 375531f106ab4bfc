/*
 * Keeps venue images in SdImages, one row per image, with the picture stored as PNG bytes beside
 * its flags, tag, caption and amenity. An instance is loaded by ID through the constructor or
 * Load, and Save inserts or updates depending on ImageID. Delete removes the row, and an ImageID
 * of -1 marks an object with no row. Static helpers list and delete gallery images, build website
 * and hub-mapped images, and convert between Bitmap and PNG bytes; the base-64 extension methods
 * use these conversions too.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.IO;
using System.Linq;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using SBase;

namespace SdlUtils
{
    /// <summary>
    /// An image of the venue (SdImages): its logo, gallery images, product and room-type images, with the Booking.com photo tag,
    /// caption and amenity that the channels show.
    /// </summary>
    public partial class SdlImage
    {
        /// <summary>
        /// -1 means no row; Save inserts when this is 0 or below, and Load sets -1 when no row is
        /// found.
        /// </summary>
        public int ImageID = -1;
        public Bitmap Image;
        /// <summary>
        /// -1 where the column is null; Save writes the value as it is, so -1 is stored rather than
        /// NULL.
        /// </summary>
        public int BDCTagID = -1;
        public bool IsMain;
        public bool IsGalleryImage;
        public string Amenity = "";
        public string Caption = "";

        /// <summary>
        /// Leaves ImageID at -1, so a first Save inserts a new row.
        /// </summary>
        public SdlImage()
        {
        }

        /// <summary>Loads the image of the ID (ImageID stays -1 where there is none).</summary>
        public SdlImage(int pImageID)
        {
            Load(pImageID);
        }

        /// <summary>Loads the image of the ID; an empty image (ImageID -1) where there is none.</summary>
        public void Load(int pImageID)
        {
            // Resets ID and picture first, so a missing row leaves -1 and no picture; the other
            // fields keep whatever they held before.
            ImageID = -1;
            Image = null;
            // IDs of 0 or below are not queried at all.
            if (pImageID <= 0)
            {
                return;
            }
            try
            {
                using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
                {
                    lDb.CreateCommand("SELECT ImageID, Image, BDCTagID, IsMain, IsGalleryImage, Amenity, Caption FROM SdImages WITH (NOLOCK) WHERE ImageID=" + pImageID, null);
                    using (DbDataReader lReader = lDb.ExecuteReader())
                    {
                        if (lReader.Read())
                        {
                            ImageID = lDb.SQLGetId(lReader, 0);
                            // Stored bytes are decoded through ToBitmap; a null column gives no
                            // picture.
                            Image = lReader.IsDBNull(1) ? null : ToBitmap((byte[])lReader.GetValue(1));
                            BDCTagID = lReader.IsDBNull(2) ? -1 : lDb.SQLGetId(lReader, 2);
                            IsMain = lDb.SQLGetBoolean(lReader, 3);
                            IsGalleryImage = lDb.SQLGetBoolean(lReader, 4);
                            Amenity = lDb.SQLGetString(lReader, 5);
                            Caption = lDb.SQLGetString(lReader, 6);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.EXCEPTION);
                throw new Exception("Could not load image " + pImageID, ex);
            }
        }

        /// <summary>The images of the IDs as the website shows them (an ID with no image is left out).</summary>
        public static List<Structs.VenueImageStruct> LoadOnlineImages(List<int> pImgIDs)
        {
            // Loads each ID with its own query, drops IDs with no row, and sends the picture as
            // base-64 PNG, which is null for an image with no picture.
            return (pImgIDs ?? new List<int>()).Select(I => new SdlImage(I)).Where(I => I.ImageID > 0).Select(I => new Structs.VenueImageStruct()
            {
                ImageID = I.ImageID, FileData = I.Image.ToBase64String(), Caption = I.Caption, IsMain = I.IsMain, IsGalleryImage = I.IsGalleryImage
            }).ToList();
        }

        /// <summary>Saves the image: a new row where ImageID is not set yet (ImageID then holds the new ID).</summary>
        public bool Save()
        {
            try
            {
                using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
                {
                    if (ImageID <= 0)
                    {
                        // The INSERT and a SELECT of SCOPE_IDENTITY run as one batch, so the new
                        // ID comes back as a result row read below.
                        lDb.CreateCommand("INSERT INTO SdImages (Image, BDCTagID, IsMain, IsGalleryImage, Amenity, Caption) VALUES (@Image, @BDCTagID, @IsMain, @IsGalleryImage, @Amenity, @Caption); SELECT CAST(SCOPE_IDENTITY() AS int)", null);
                    }
                    else
                    {
                        lDb.CreateCommand("UPDATE SdImages SET Image=@Image, BDCTagID=@BDCTagID, IsMain=@IsMain, IsGalleryImage=@IsGalleryImage, Amenity=@Amenity, Caption=@Caption WHERE ImageID=" + ImageID, null);
                    }
                    // With no picture, null is passed as the value.
                    lDb.AddParameter("@Image", DbType.Binary, Image == null ? null : ToBytes(Image), ParameterDirection.Input);
                    lDb.AddParameter("@BDCTagID", DbType.Int32, BDCTagID, ParameterDirection.Input);
                    lDb.AddParameter("@IsMain", DbType.Boolean, IsMain, ParameterDirection.Input);
                    lDb.AddParameter("@IsGalleryImage", DbType.Boolean, IsGalleryImage, ParameterDirection.Input);
                    // Null caption and amenity are stored as empty text.
                    lDb.AddParameter("@Amenity", DbType.String, Amenity ?? "", ParameterDirection.Input);
                    lDb.AddParameter("@Caption", DbType.String, Caption ?? "", ParameterDirection.Input);
                    if (ImageID <= 0)
                    {
                        using (DbDataReader lReader = lDb.ExecuteReader())
                        {
                            // The single row of the identity SELECT becomes ImageID, so a second
                            // Save updates this row instead of inserting again.
                            lReader.Read();
                            ImageID = lDb.SQLGetId(lReader, 0);
                        }
                    }
                    else
                    {
                        lDb.ExecuteNonQuery();
                    }
                }
                // Returns true or throws; this method never returns false.
                return true;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.EXCEPTION);
                throw new Exception("Could not save image", ex);
            }
        }

        /// <summary>Deletes the image.</summary>
        public bool Delete()
        {
            // An image never saved has nothing to delete and counts as done.
            if (ImageID <= 0)
            {
                return true;
            }
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                lDb.CreateCommand("DELETE FROM SdImages WHERE ImageID=" + ImageID, null);
                lDb.ExecuteNonQuery();
            }
            // Marks the object unsaved, so saving it again inserts a new row.
            ImageID = -1;
            return true;
        }

        /// <summary>The picture of an image (null where there is none).</summary>
        public static Bitmap GetBitmap(int pImageID)
        {
            return pImageID <= 0 ? null : new SdlImage(pImageID).Image;
        }

        /// <summary>The picture made small (at most 150 pixels each way) for lists.</summary>
        public Bitmap ImageThumb
        {
            get
            {
                if (Image == null)
                {
                    return null;
                }
                // Scales the longer side down to 150 and never enlarges: 600x300 gives 0.25 and
                // 150x75, while 100x80 stays 100x80. Each read builds a new Bitmap.
                double lScale = Math.Min(1.0, 150.0 / Math.Max(Image.Width, Image.Height));
                // Math.Max keeps thin pictures visible: 3000x10 scales to 150x0, which becomes
                // 150x1.
                return new Bitmap(Image, Math.Max(1, (int)(Image.Width * lScale)), Math.Max(1, (int)(Image.Height * lScale)));
            }
        }

        /// <summary>The venue's gallery images.</summary>
        public static List<SdlImage> LoadGalleryImages()
        {
            // IDs are collected first and each image is loaded afterwards with its own query, once
            // this connection is closed.
            List<int> lIDs = new List<int>();
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                lDb.CreateCommand("SELECT ImageID FROM SdImages WITH (NOLOCK) WHERE IsGalleryImage=" + DatabaseHandler.SQLBoolean(true) + " ORDER BY ImageID", null);
                using (DbDataReader lReader = lDb.ExecuteReader())
                {
                    while (lReader.Read())
                    {
                        lIDs.Add(lDb.SQLGetId(lReader, 0));
                    }
                }
            }
            return lIDs.ConvertAll(I => new SdlImage(I));
        }

        /// <summary>Deletes the venue's gallery images.</summary>
        public static void DeleteGalleryImages()
        {
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                lDb.CreateCommand("DELETE FROM SdImages WHERE IsGalleryImage=" + DatabaseHandler.SQLBoolean(true), null);
                lDb.ExecuteNonQuery();
            }
        }

        /// <summary>An image as the channel hub holds it.</summary>
        public static SdlImage Map(SPMS2CRS.SdlImage.ImageStruct pImage)
        {
            // The hub's TagID becomes the local image ID and Tag2ID the photo tag; an image with
            // no TableName counts as a gallery image.
            return new SdlImage
            {
                ImageID = pImage.TagID,
                Image = pImage.Image,
                BDCTagID = pImage.Tag2ID,
                IsMain = pImage.IsMain,
                IsGalleryImage = String.IsNullOrEmpty(pImage.TableName),
                Amenity = pImage.Amenity,
                Caption = pImage.Caption
            };
        }

        public static byte[] ToBytes(Bitmap pImage)
        {
            using (MemoryStream lStream = new MemoryStream())
            {
                pImage.Save(lStream, System.Drawing.Imaging.ImageFormat.Png);
                return lStream.ToArray();
            }
        }

        public static Bitmap ToBitmap(byte[] pBytes)
        {
            using (MemoryStream lStream = new MemoryStream(pBytes))
            {
                // A Bitmap read from a stream needs that stream to stay open, so it is copied into
                // a second Bitmap before the stream is disposed.
                return new Bitmap(new Bitmap(lStream));
            }
        }
    }
}
