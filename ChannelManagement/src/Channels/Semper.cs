/*
 * Copies a venue's Semper channel setup between the local data and the SdlCache.PMS2WEB service:
 * room types, extra products, specials, the logo and gallery images, guest field settings and
 * agents. The Get methods download a byte array, binary-deserialize it with
 * HubTypesBinder.Instance as the binder, and map the result into the local structures. The Upload
 * methods fill service objects, binary-serialize them and send them back, and often also save the
 * matching local products, product types, images or venue. Outcomes are reported in a
 * ResponseStruct that is replaced when a step fails. Most methods log and rethrow unexpected
 * exceptions wrapped in a new Exception, while GetAllRoomTypeFacilities and GetLanguages only log
 * them and return what they have.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ChannelManagement.Classes;
using static ChannelManagement.ChannelManagementStructs;
using SBase;
using SdlUtils;
using SdlUtils.Structs;
using SPMS2CRS;
using SdlChannelVenueSpecial = SPMS2CRS.SdlChannelVenueSpecial;
using SdlImage = SdlUtils.SdlImage;

namespace ChannelManagement.Channels
{
    /// <summary>
    /// Only GetAgents and UploadAgents are instance methods and need the venue and channel IDs
    /// given to the constructor; every other member is static and takes its IDs as parameters.
    /// </summary>
    public class Semper
    {
        #region Data Members

        /// <summary>
        /// The venue's channel entry whose ChannelID matches the constructor's channel, or null
        /// when the venue has no such channel, because FirstOrDefault returns null rather than
        /// throwing.
        /// </summary>
        SPMS2CRS.VenueChannelInfo mVenueChannelInfo;
        /// <summary>
        /// Venue ID that GetAgents and UploadAgents pass to the service and to Rates.
        /// </summary>
        int mVenueID;
        /// <summary>
        /// Channel ID that GetAgents and UploadAgents pass to the service and to Rates.
        /// </summary>
        int mChannelID;

        #endregion

        #region Structures

        /// <summary>
        /// One editable non-accommodation product. It is built by GetExtraProducts and consumed by
        /// UploadExtraProducts.
        /// </summary>
        public struct ExtraProductDetails
        {
            public int    ProductID;
            /// <summary>
            /// GetExtraProducts sets this to -1. UploadExtraProducts fills it from
            /// UploadProductInfo before uploading that product's images.
            /// </summary>
            public int    CRS_ProductID;
            public string Name;
            public string Description;
            public decimal UnitPrice;
            public int    MaxQuantity;
            /// <summary>
            /// Image1 to Image4 hold base64 bitmaps. On upload, a null or empty slot deletes that
            /// image from the service and from local storage.
            /// </summary>
            public string Image1;
            public string Image2;
            public string Image3;
            public string Image4;
        }

        /// <summary>
        /// One room type as shown for editing. GetRoomTypes builds these, and UploadRoomTypes
        /// writes them to the service room types and to the local product types.
        /// </summary>
        public struct RoomTypeDetails
        {
            public int      ProductTypeID;
            public string   Name;
            public string   Description;
            public string   ChildPolicy;
            /// <summary>
            /// GetRoomTypes always sets this to 0. UploadRoomTypes sends a room type to the service
            /// only when the count is above 0.
            /// </summary>
            public int      RoomCount;
            public int      MaxGuests;
            public int      MaxAdults;
            public int      MaxChildren;
            public int      MaxChild1;
            public int      MaxChild2;
            public int      MaxChild3;
            /// <summary>
            /// Image1 to Image4 are uploaded only when the matching Changed flag is true. If a flag
            /// is true and the string is empty, an SdlImage with no bitmap assigned is uploaded for
            /// that slot.
            /// </summary>
            public string   Image1;
            public bool     Image1Changed;
            public string   Image2;
            public bool     Image2Changed;
            public string   Image3;
            public bool     Image3Changed;
            public string   Image4;
            public bool     Image4Changed;
            public string   VideoLink;
            /// <summary>
            /// Only the time of day reaches the service room type, formatted as HH:mm. The full
            /// value is saved on the local product type.
            /// </summary>
            public DateTime DisplayDateTime;
            public int      DisplaySequence;
            public bool     AlwaysVisible;
            public bool     Smoking;
            public double   FloorSize;
            public List<SdlRoomType.RoomTypeFacility> Facilities;
        }

        /// <summary>
        /// Venue logo plus gallery images, exchanged by GetImages and UploadImages.
        /// </summary>
        public struct SemperChannelImages
        {
            public ImageStruct LogoImage;
            /// <summary>
            /// GetImages pads this list to at least 16 entries with blank ones (ImageID -1, empty
            /// Base64Image). UploadImages skips the blank entries.
            /// </summary>
            public List<ImageStruct> GalleryImages;
        }

        /// <summary>
        /// Guest-form and booking options, written both to the local venue and to the service venue
        /// by UploadEnforcedFieldSettings.
        /// </summary>
        public struct SemperGuestFieldSettings
        {
            public bool EnforceModeOfTravel;
            public bool ShowModeOfTravel;
            public bool EnforceBusinessSource;
            public bool ShowBusinessSource;
            public bool EnforceTelNo;
            public bool ShowTelNo;
            public bool EnforceMobileNo;
            public bool ShowMobileNo;
            public bool EnforceAddress;
            public bool ShowAddress;
            public bool EnforceNationality;
            public bool ShowNationality;
            public bool EnforceIDPassport;
            public bool ShowIDPassport;
            public bool ShowAvailability;
            public bool AllowPayLater;
            public bool DisplayUnitsLeft;
            public bool SendGuestConfirmationSMS;
            public bool SendVenueConfirmationSMS;
            /// <summary>
            /// Passed through unchanged to both the local venue and the service venue.
            /// </summary>
            public string SMSConfNumbers;
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Resolves the venue's channel entry and keeps both IDs for the instance methods.
        /// </summary>
        public Semper(int pVenueID, int pChannelID)
        {
            // A channel ID the venue does not have leaves mVenueChannelInfo null without an
            // exception.
            mVenueChannelInfo = VenueChannels.GetVenueChannels(pVenueID).FirstOrDefault(C => C.mChannel.ChannelID == pChannelID);
            mVenueID = pVenueID;
            mChannelID = pChannelID;
        }

        #endregion

        #region Get

        /// <summary>
        /// Returns an empty list when the service call fails or returns null bytes. Otherwise it
        /// returns the deserialized agents.
        /// </summary>
        public List<SdlAgent> GetAgents()
        {
            List<SdlAgent> O = new List<SdlAgent>();
            if (SdlCache.PMS2WEB.GetSemperChannelAgents(mVenueID, mChannelID, out byte[] bytes) && bytes != null)
            {
                using (MemoryStream ms = new MemoryStream(bytes))
                {
                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter b = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter() { Binder = HubTypesBinder.Instance };

                    // The result is ordered by Name with the default string comparer.
                    O = ((List<SdlAgent>)b.Deserialize(ms)).OrderBy(A => A.Name).ToList();
                }
            }
            return O;
        }

        #endregion

        #region Upload

        /// <summary>
        /// Sends the venue's active specials to the service in a single call. For each special, a
        /// linked PMS product is uploaded first and its returned ID replaces ProductID. A linked
        /// rate is uploaded next, and for a package rate its products go up before the rate. Only
        /// specials whose product and rate steps succeed go into the final array.
        /// </summary>
        public static ResponseStruct UploadSpecials(List<LordaliaActiveSpecial> pSpecials, int pVenueID, int pChannelID, int pActiveUserID)
        {
            // Starts as success. It is replaced by the package error text, and then by the upload
            // failure message when the final call fails.
            ResponseStruct O = new ResponseStruct { Result = true, MessageText = "Specials uploaded successfully !" };

            try
            {
                // Collects one line per package special that has missing products, so the user
                // sees every failure at once.
                string PackageError = string.Empty;
                List<SdlChannelVenueSpecial> Specials = new List<SdlChannelVenueSpecial>();
                Rates rates = new Rates(pVenueID, pChannelID, -1);
                Products products = new Products(pVenueID, pChannelID, -1);
                // Web products are loaded once and passed by ref to UploadProducts, which may
                // replace the array, so later specials see the updated list.
                SdlProduct[] SPMSProducts = Products.LoadProductsFromWeb(pVenueID);

                foreach (LordaliaActiveSpecial S in pSpecials)
                {
                    // Every mapped special gets ChannelID -1 and ChannelVenueSpecialID -1. That
                    // ChannelID of -1 is also the first channel argument passed to UploadProducts
                    // and UploadPackageProducts below.
                    SdlChannelVenueSpecial special = new SdlChannelVenueSpecial
                    {
                        VenueID   = pVenueID,
                        ChannelID = -1,
                        ChannelVenueSpecialID = -1,
                        SpecialID = S.SpecialID,
                        Description = S.Description,
                        StartDate = S.StartDate,
                        EndDate   = S.EndDate,
                        Value1    = S.Value1,
                        Value2    = S.Value2,
                        Value3    = S.Value3,
                        Value4    = S.Value4,
                        Value5    = S.Value5,
                        ProductID = S.ProductID,
                        PMSProductID = S.PMSProductID,
                        RoomTypeIDs  = S.RoomTypeIDs,
                        Voucher      = S.Voucher,
                        RateNameID   = S.RateNameID
                    };

                    // A special tied to a PMS product needs that product on the service first, so
                    // it can point at the service's product ID.
                    if (special.PMSProductID > 0)
                    {
                        string type = SdlCache.GetProductTypeNameFromProductID(special.PMSProductID);
                        List<int> pmsProductIDs = new List<int> { special.PMSProductID };
                        List<int> crsProductIDs = new List<int>();

                        // Success requires both a true Result and at least one returned service
                        // product ID.
                        if (products.UploadProducts(pmsProductIDs, ref SPMSProducts, special.ChannelID, pChannelID, out crsProductIDs).Result && crsProductIDs.Count > 0)
                        {
                            // Only the first returned ID is used, since exactly one PMS product ID
                            // was sent.
                            special.ProductID = crsProductIDs[0];
                            //  Refresh
                            if (SPMSProducts == null || SPMSProducts.Any(W => W.ProductID == special.ProductID) == false)
                            {
                                // Reloads when the list is null or lacks the new ID, so the lookup
                                // for later specials that carry only a ProductID can find this
                                // product.
                                SPMSProducts = Products.LoadProductsFromWeb(pVenueID);
                            }
                        }
                        else
                        {
                            // The special is left out of the upload, and nothing is added to
                            // PackageError for it.
                            continue; // Oops !!!
                        }
                    }
                    else if (special.ProductID > 0 && SPMSProducts != null )
                    {
                        SdlProduct WP = SPMSProducts.FirstOrDefault(W => W.ProductID == special.ProductID);
                        if (WP != null && WP.PMSProductID > 0)
                        {
                            special.PMSProductID = WP.PMSProductID;
                        }
                    }

                    // A special with a rate is included only if that rate uploads. Specials
                    // without a rate are included as they are.
                    if (special.RateNameID > 0)
                    {
                        //  package ???
                        if (SdlCache.GetRateIsPackage(special.RateNameID) == true)
                        {
                            string MissingProductNames = string.Empty;
                            // Returns the package's product IDs and the names of any products it
                            // cannot resolve.
                            List<int> productIDs = rates.GetPackageProducts(special.RateNameID, out MissingProductNames);
                            // Example: a special described as Winter Deal whose package lacks a
                            // product named Breakfast adds the line "'Winter Deal' could not be
                            // uploaded as 'Breakfast'" followed by a newline.
                            if (productIDs == null || string.IsNullOrEmpty(MissingProductNames) == false)
                            {
                                PackageError += "'" + special.Description + "' could not be uploaded as '" + MissingProductNames + "'\n";
                            }
                            else
                            {
                                // A package with no products leaves the special out, and no
                                // message is added.
                                if (productIDs.Count > 0)
                                {
                                    // Package products must upload before the rate does. The
                                    // special is added only if both steps succeed.
                                    if (rates.UploadPackageProducts(productIDs, special.ChannelID, pChannelID).Result == true)
                                    {
                                        if (rates.UploadRate(special.RateNameID) == true)
                                        {
                                            Specials.Add(special);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (rates.UploadRate(special.RateNameID) == true)
                            {
                                Specials.Add(special);
                            }
                        }
                    }
                    else
                    {
                        Specials.Add(special);
                    }
                }

                // Package errors mark the result as failed, but the upload below still runs with
                // the specials that passed.
                if (string.IsNullOrEmpty(PackageError) == false)
                {
                    O = new ResponseStruct { Result = false, MessageText = PackageError };
                }

                // Upload
                byte[] bytes;
                using (MemoryStream ms = new MemoryStream())
                {
                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    // The specials are serialized as an array, not a List.
                    formatter.Serialize(ms, Specials.ToArray());
                    bytes = ms.ToArray();
                }
                // A failed upload replaces any package error text with its own message.
                if (SdlCache.PMS2WEB.UploadChannelVenueSpecials(-1, pVenueID, bytes) == false)
                {
                    O = new ResponseStruct { Result = false, MessageText = "Could not upload specials !" };
                }

                // Log

                if (O.Result == true)
                {
                    // Logged only when neither package errors nor the upload failed.
                    SdlActivityLog.AddActivity("User successfully uploaded specials", SdlUtils.Enums.ActivityCategory.ChannelManagemant, -1, pActiveUserID);
                }
            }
            catch (Exception e)
            {
                // Logged locally, then rethrown wrapped with the original exception as the inner
                // exception.
                Utils.WriteLog(e, Utils.LogType.Error);
                throw new Exception("Could not upload Specials for semper channel", e);
            }

            return O;
        }

        /// <summary>
        /// First clears all of the venue's products on the service, then re-uploads each extra
        /// product with ProductID above 0, one at a time. Each product's four image slots are
        /// synced to both the service and the local product, and the local product is saved. The
        /// first failure stops the loop, so products after it are not re-uploaded.
        /// </summary>
        public static ResponseStruct UploadExtraProducts(List<ExtraProductDetails> pExtraProducts, int pVenueID, int pActiveUserID)
        {
            ResponseStruct O = new ResponseStruct { Result = true, MessageText = "Extra Products details uploaded successfully !" };

            try
            {
                // Deletion must succeed before anything is uploaded. If it fails, nothing is sent
                // and the generic failure message is returned.
                if (SdlCache.PMS2WEB.DeleteVenueProducts(pVenueID))
                {
                    for (int X = 0; X < pExtraProducts.Count; X++)
                    {
                        // epd is a copy of the struct, so setting CRS_ProductID below changes only
                        // this copy and not the caller's list.
                        ExtraProductDetails epd = pExtraProducts[X];

                        // Entries without a local product ID are skipped silently.
                        if (epd.ProductID > 0)
                        {
                            SdlProduct product = new SdlProduct();

                            product.VenueID = pVenueID;
                            // Code is set to the local product name. GetExtraProducts later
                            // matches web products to local ones by this Code.
                            product.Code = SdhProducts.GetProductName(epd.ProductID);
                            product.Type = SdhProducts.GetProductTypeName(epd.ProductID);
                            // A null or empty description is not assigned, so the new SdlProduct's
                            // own default is kept. Other descriptions are trimmed.
                            if (!string.IsNullOrEmpty(epd.Description))
                            {
                                product.Description = epd.Description.Trim();
                            }
                            product.Price = epd.UnitPrice;
                            product.MaxQuantity = epd.MaxQuantity;

                            byte[] bytes;
                            using (MemoryStream ms = new MemoryStream())
                            {
                                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bin = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

                                bin.Serialize(ms, product);
                                bytes = ms.ToArray();
                            }
                            int productID = -1;
                            // The out productID is the service-side ID. The image uploads below
                            // are keyed on it.
                            if (!SdlCache.PMS2WEB.UploadProductInfo(bytes, out productID))
                            {
                                O = new ResponseStruct { Result = false, MessageText = "Could not upload extra products, Failed while Uploading Extra" + product.Code + ", please try again !" };
                            }
                            else
                            {
                                epd.CRS_ProductID = productID;
                            }

                            // Stops before touching images when the product itself failed to
                            // upload.
                            if (!O.Result)
                            {
                                break; // Oops !!
                            }

                            if (O.Result)
                            {
                                //  Upload images
                                SdhProduct P = SdhProducts.GetProduct(epd.ProductID);

                                // An empty slot removes the service image, deletes the local image
                                // when one exists, and sets the product's slot ID to -1.
                                if (string.IsNullOrEmpty(epd.Image1))
                                {
                                    SdlCache.PMS2WEB.DeleteImageInfo("SdProducts", "Image1", pVenueID, epd.CRS_ProductID, "ProductID");
                                    if (P.Image1ID > 0)
                                    {
                                        new SdlImage(P.Image1ID).Delete();
                                        P.Image1ID = -1;
                                    }
                                }
                                else
                                {
                                    // The base64 string is decoded to a bitmap, which is then
                                    // binary-serialized for the service.
                                    using (MemoryStream ms = new MemoryStream())
                                    {
                                        System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bin = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

                                        bin.Serialize(ms, epd.Image1.Base64StringToBitmap());

                                        bytes = ms.ToArray();
                                    }
                                    // A failure records the error, but the local image is still
                                    // saved and the remaining slots are still processed. The loop
                                    // stops at the check after P.Save.
                                    if (!SdlCache.PMS2WEB.UploadImageInfo(bytes, "SdProducts", "Image1", pVenueID, epd.CRS_ProductID, "ProductID"))
                                    {
                                        O = new ResponseStruct { Result = false, MessageText = "Could not upload extra product, " + epd.Name + " image 1, please try again !" };
                                    }
                                    // Opens the product's current image record by ID, replaces its
                                    // bitmap and saves it. The product then takes whatever ImageID
                                    // the SdlImage holds after Save.
                                    SdlImage Im = new SdlImage(P.Image1ID);
                                    Im.Image = epd.Image1.Base64StringToBitmap();
                                    Im.Save();

                                    P.Image1ID = Im.ImageID;
                                }

                                // Slot 2 follows the same remove-or-replace steps as slot 1.
                                if (string.IsNullOrEmpty(epd.Image2))
                                {
                                    SdlCache.PMS2WEB.DeleteImageInfo("SdProducts", "Image2", pVenueID, epd.CRS_ProductID, "ProductID");
                                    if (P.Image2ID > 0)
                                    {
                                        new SdlImage(P.Image2ID).Delete();
                                        P.Image2ID = -1;
                                    }
                                }
                                else
                                {
                                    using (MemoryStream ms = new MemoryStream())
                                    {
                                        System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bin = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

                                        bin.Serialize(ms, epd.Image2.Base64StringToBitmap());

                                        bytes = ms.ToArray();
                                    }
                                    // A failure for slot 2 overwrites any earlier slot error
                                    // message.
                                    if (!SdlCache.PMS2WEB.UploadImageInfo(bytes, "SdProducts", "Image2", pVenueID, epd.CRS_ProductID, "ProductID"))
                                    {
                                        O = new ResponseStruct { Result = false, MessageText = "Could not upload extra product, " + epd.Name + " image 2, please try again !" };
                                    }
                                    SdlImage Im = new SdlImage(P.Image2ID)
                                    {
                                        Image = epd.Image2.Base64StringToBitmap()
                                    };
                                    Im.Save();
                                    P.Image2ID = Im.ImageID;
                                }

                                // Slot 3 follows the same remove-or-replace steps as slot 1.
                                if (string.IsNullOrEmpty(epd.Image3))
                                {
                                    SdlCache.PMS2WEB.DeleteImageInfo("SdProducts", "Image3", pVenueID, epd.CRS_ProductID, "ProductID");
                                    if (P.Image3ID > 0)
                                    {
                                        new SdlImage(P.Image3ID).Delete();
                                        P.Image3ID = -1;
                                    }
                                }
                                else
                                {
                                    using (MemoryStream ms = new MemoryStream())
                                    {
                                        System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bin = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

                                        bin.Serialize(ms, epd.Image3.Base64StringToBitmap());

                                        bytes = ms.ToArray();
                                    }
                                    if (!SdlCache.PMS2WEB.UploadImageInfo(bytes, "SdProducts", "Image3", pVenueID, epd.CRS_ProductID, "ProductID"))
                                    {
                                        O = new ResponseStruct { Result = false, MessageText = "Could not upload extra product, " + epd.Name + " image 3, please try again !" };
                                    }
                                    SdlImage Im = new SdlImage(P.Image3ID)
                                    {
                                        Image = epd.Image3.Base64StringToBitmap()
                                    };
                                    Im.Save();
                                    P.Image3ID = Im.ImageID;
                                }

                                // Slot 4 follows the same remove-or-replace steps as slot 1.
                                if (string.IsNullOrEmpty(epd.Image4))
                                {
                                    SdlCache.PMS2WEB.DeleteImageInfo("SdProducts", "Image4", pVenueID, epd.CRS_ProductID, "ProductID");
                                    if (P.Image4ID > 0)
                                    {
                                        new SdlImage(P.Image4ID).Delete();
                                        P.Image4ID = -1;
                                    }
                                }
                                else
                                {
                                    using (MemoryStream ms = new MemoryStream())
                                    {
                                        System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bin = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

                                        bin.Serialize(ms, epd.Image4.Base64StringToBitmap());

                                        bytes = ms.ToArray();
                                    }
                                    if (!SdlCache.PMS2WEB.UploadImageInfo(bytes, "SdProducts", "Image4", pVenueID, epd.CRS_ProductID, "ProductID"))
                                    {
                                        O = new ResponseStruct { Result = false, MessageText = "Could not upload extra product, " + epd.Name + " image 4, please try again !" };
                                    }
                                    SdlImage Im = new SdlImage(P.Image4ID)
                                    {
                                        Image = epd.Image4.Base64StringToBitmap()
                                    };
                                    Im.Save();
                                    P.Image4ID = Im.ImageID;
                                }

                                // Persists the image IDs changed above, including the -1 set for
                                // cleared slots.
                                P.Save();
                            }

                            // Any image failure for this product ends the loop after its local
                            // save.
                            if (!O.Result)
                            {
                                break; // Oops !!
                            }
                        }
                    }
                }
                else
                {
                    // Reached only when the initial service delete fails.
                    O = new ResponseStruct { Result = false, MessageText = "Could not upload extra products, please try again !" };
                }

                // Log

                if (O.Result)
                {
                    // Logged only when every product and image succeeded.
                    SdlActivityLog.AddActivity("User successfully uploaded extra products details (Internet)", SdlUtils.Enums.ActivityCategory.ChannelManagemant, -1, pActiveUserID);
                }
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.Error);
                throw new Exception("Could not upload Extra Products for semper channel", e);
            }

            return O;
        }

        /// <summary>
        /// Runs two passes over the same list. The first sends each room type with a positive
        /// RoomCount to the service. The second updates each local product type and its changed
        /// images. The second pass runs whether or not the first failed, and either pass stops at
        /// its first failure. An empty MessageText means success.
        /// </summary>
        public static ResponseStruct UploadRoomTypes(List<RoomTypeDetails> pRoomTypes, int pVenueID, int pChannelID)
        {
            ResponseStruct O = new ResponseStruct { Result = true, MessageText = "" };
            try
            {
                // The venue's service room types are loaded once (channel -1). An existing entry
                // is updated in place, so fields not set below keep their service values.
                List<SdlRoomType> roomTypes = Rooms.GetRoomTypesFromWeb(pVenueID, -1).ToList();

                foreach (RoomTypeDetails rt in pRoomTypes)
                {
                    if (rt.ProductTypeID > 0 && rt.RoomCount > 0)
                    {
                        // Scans every cached product, but at most one upload happens per room
                        // type: the first product with a matching ProductTypeID ends the scan
                        // whether the upload succeeds or fails.
                        foreach (SdhProduct P in SdlCache.Products)
                        {
                            // Add each product room
                            if (rt.ProductTypeID == P.ProductTypeID)
                            {
                                if (rt.RoomCount <= 0)
                                {
                                    break; // fully loaded
                                }
                                // Falls back to a new SdlRoomType when the service has no record
                                // for this product type.
                                SdlRoomType room = roomTypes.Find(RT => RT.ProductTypeID == P.ProductTypeID);
                                if (room == null)
                                {
                                    room = new SdlRoomType();
                                }
                                room.DisplaySequence = rt.DisplaySequence;
                                room.ProductTypeID = rt.ProductTypeID;
                                room.ProductTypeName = SdhProductTypes.getName(rt.ProductTypeID);
                                room.ChildPolicy = rt.ChildPolicy;
                                room.MaxPax = rt.MaxGuests;
                                room.MaxPaxAdults = rt.MaxAdults;
                                room.MaxPaxChildren = rt.MaxChildren;
                                room.MaxPaxChild1 = rt.MaxChild1;
                                room.MaxPaxChild2 = rt.MaxChild2;
                                room.MaxPaxChild3 = rt.MaxChild3;
                                // Only hours and minutes in 24-hour form are sent. For example,
                                // 2:30 PM becomes "14:30".
                                room.DisplayTime = rt.DisplayDateTime.ToString("HH:mm");
                                room.AlwaysVisible = rt.AlwaysVisible;
                                room.ProductTypeDescription = rt.Description;
                                room.VideoLink = rt.VideoLink;
                                room.VenueID = pVenueID;
                                room.Smoking = rt.Smoking;
                                room.FloorSize = rt.FloorSize;
                                //  Add amenities here
                                room.Facilities = rt.Facilities;

                                byte[] array;
                                using (MemoryStream ms = new MemoryStream())
                                {
                                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter b = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                                    b.Serialize(ms, room);
                                    array = ms.ToArray();
                                }
                                // Sent with the caller's channel ID and -1 as the last argument.
                                if (SdlCache.PMS2WEB.UploadRoomTypeInfo1(array, pChannelID, -1))
                                {
                                    break; // fully loaded
                                }
                                O = new ResponseStruct { Result = false, MessageText = "Could not upload room types, please try again !" };
                                break;
                            }
                        }
                    }
                    // Stops processing further room types after a failed upload.
                    if (!O.Result)
                    {
                        break;
                    }
                }

                // Local product types are updated for every room type with an ID, including those
                // whose RoomCount of 0 kept them out of the service upload.
                foreach (RoomTypeDetails rt in pRoomTypes)
                {
                    if (rt.ProductTypeID > 0)
                    {
                        SdhProductType pt = SdhProductTypes.getProductType(rt.ProductTypeID);
                        // Guest limit, description, display time, visibility, child policy and
                        // video link are copied to the local product type. The per-age limits,
                        // smoking flag, floor size and facilities are not.
                        pt.MaxPax = rt.MaxGuests;
                        pt.InternetDescription = rt.Description;
                        pt.DisplayDateTime = rt.DisplayDateTime;
                        pt.AlwaysVisible = rt.AlwaysVisible;
                        pt.ChildPolicy = rt.ChildPolicy;
                        pt.VideoLink = rt.VideoLink;

                        //  Update images
                        if (rt.Image1Changed == true)
                        {
                            // A new SdlImage is used for each changed slot, and the slot number (1
                            // to 4) tells UploadRoomTypeImage which image to replace. An empty
                            // string leaves the bitmap unset.
                            SdlImage I1 = new SdlImage();
                            if (!string.IsNullOrEmpty(rt.Image1))
                            {
                                I1.Image = rt.Image1.Base64StringToBitmap();
                            }
                            // Slot 1 is sent for this venue, channel and product type.
                            if (!ChannelProperty.UploadRoomTypeImage(I1, pVenueID, pChannelID, rt.ProductTypeID, 1))
                            {
                                O = new ResponseStruct { Result = false, MessageText = "Could not upload room type, " + rt.Name + " image 1, please try again !" };
                                // This break leaves the whole second loop, so this product type is
                                // not saved and later room types are not processed.
                                break;
                            }
                        }

                        if (rt.Image2Changed == true)
                        {
                            SdlImage I = new SdlImage();
                            if (!string.IsNullOrEmpty(rt.Image2))
                            {
                                I.Image = rt.Image2.Base64StringToBitmap();
                            }
                            // Slot 2 is uploaded the same way as slot 1, and a failure ends the
                            // loop in the same way.
                            if (!ChannelProperty.UploadRoomTypeImage(I, pVenueID, pChannelID, rt.ProductTypeID, 2))
                            {
                                O = new ResponseStruct { Result = false, MessageText = "Could not upload room type, " + rt.Name + " image 2, please try again !" };
                                break;
                            }
                        }

                        if (rt.Image3Changed == true)
                        {
                            SdlImage I = new SdlImage();
                            if (!string.IsNullOrEmpty(rt.Image3))
                            {
                                I.Image = rt.Image3.Base64StringToBitmap();
                            }
                            // Slot 3 is uploaded the same way as slot 1.
                            if (!ChannelProperty.UploadRoomTypeImage(I, pVenueID, pChannelID, rt.ProductTypeID, 3))
                            {
                                O = new ResponseStruct { Result = false, MessageText = "Could not upload room type, " + rt.Name + " image 3, please try again !" };
                                break;
                            }
                        }

                        if (rt.Image4Changed == true)
                        {
                            SdlImage I = new SdlImage();
                            if (!string.IsNullOrEmpty(rt.Image4))
                            {
                                I.Image = rt.Image4.Base64StringToBitmap();
                            }
                            // Slot 4 is uploaded the same way as slot 1.
                            if (!ChannelProperty.UploadRoomTypeImage(I, pVenueID, pChannelID, rt.ProductTypeID, 4))
                            {
                                O = new ResponseStruct { Result = false, MessageText = "Could not upload room type, " + rt.Name + " image 4, please try again !" };
                                break;
                            }
                        }

                        // Saved only after all changed images for this room type uploaded.
                        pt.Save();
                    }
                }
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.Error);
                throw new Exception("Could not upload Room Types semper channel", e);
            }
            return O;
        }

        /// <summary>
        /// Removes a room type's image field from the service table SdRoomTypes, keyed by
        /// ProductTypeID. It then deletes the local image when pImageID is above 0. It returns true
        /// whenever no exception occurs.
        /// </summary>
        private static bool deleteRoomTypeImage(int pVenueID, int pProductTypeID, string pImageField, int pImageID)
        {
            try
            {
                SdlCache.PMS2WEB.DeleteImageInfo("SdRoomTypes", pImageField, pVenueID, pProductTypeID, "ProductTypeID");

                if (pImageID > 0)
                {
                    new SdlImage(pImageID).Delete();
                }
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.Error);
                throw new Exception("Could not delete Room Type image semper channel", e);
            }
            return true;
        }

        /// <summary>
        /// Syncs the venue logo first, then replaces the whole gallery. The gallery step runs only
        /// when the logo step left the result successful.
        /// </summary>
        public static ResponseStruct UploadImages(SemperChannelImages pImages, int pVenueID)
        {
            ResponseStruct O = new ResponseStruct { Result = true, MessageText = "Images Uploaded Successfully !" };
            try
            {
                // The logo ID is read from and saved to the active venue record. pVenueID is used
                // only for the service calls.
                SdlVenueInfo venue = SdlCache.ActiveVenueFromDB;

                //  First Logo image
                if (string.IsNullOrEmpty(pImages.LogoImage.Base64Image) == false)
                {
                    // The given ImageID is reused, so an existing logo record is overwritten
                    // rather than duplicated.
                    SdlImage I = new SdlImage(pImages.LogoImage.ImageID);
                    I.Image = pImages.LogoImage.Base64Image.Base64StringToBitmap();
                    I.Save();
                    venue.MainImageID = I.ImageID;

                    // This stream is closed before ToArray is called. MemoryStream still returns
                    // its contents after Close.
                    MemoryStream mem = new MemoryStream();
                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter binForm = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

                    binForm.Serialize(mem, I.Image);
                    mem.Close();
                    if (!SdlCache.PMS2WEB.UploadImageInfo(mem.ToArray(), "SdVenues", "MainImage", pVenueID, -1, ""))
                    {
                        O = new ResponseStruct { Result = false, MessageText = "Could not upload main image, please try again !" };
                    }
                }
                else if (venue.MainImageID > 0)
                {
                    // With no new logo, an existing one is deleted locally and on the service, and
                    // the venue's MainImageID is set to -1.
                    SdlImage I = new SdlImage(venue.MainImageID);
                    I.Delete();
                    venue.MainImageID = -1;

                    SdlCache.PMS2WEB.DeleteImageInfo("SdVenues", "MainImage", pVenueID, -1, "");
                }
                // The venue is saved on every path, including after a failed logo upload.
                venue.Save();

                //  Now Gallery
                if (O.Result == true)
                {
                    // All gallery images are cleared on the service and locally, so the gallery
                    // afterwards holds only the non-blank entries uploaded below.
                    SdlCache.PMS2WEB.DeleteGalleryImageInfo(pVenueID, -1);
                    SdlImage.DeleteGalleryImages();
                    foreach (ImageStruct I in pImages.GalleryImages)
                    {
                        // Blank entries, such as the padding added by GetImages, are skipped.
                        if (string.IsNullOrEmpty(I.Base64Image) == false)
                        {
                            // The entry is saved locally as a gallery image, and its ImageID after
                            // Save is used for the service upload.
                            SdlImage si = new SdlImage(I.ImageID)
                            {
                                Image = I.Base64Image.Base64StringToBitmap(),
                                IsGalleryImage = true
                            };
                            si.Save();

                            byte[] bytes;
                            using (MemoryStream ms = new MemoryStream())
                            {
                                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bin = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

                                bin.Serialize(ms, si.Image);

                                bytes = ms.ToArray();
                            }
                            if (!SdlCache.PMS2WEB.UploadGalleryImageInfo(bytes, pVenueID, si.ImageID))
                            {
                                O = new ResponseStruct { Result = false, MessageText = "Could not upload Gallery Images, please try again !" };
                            }

                            // Stops at the first failed gallery upload. Images uploaded before it
                            // remain.
                            if (!O.Result)
                            {
                                break; // Oops !!
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.Error);
                throw new Exception("Could not upload Main and Gallery Images for semper channel", e);
            }
            return O;
        }

        /// <summary>
        /// Saves the settings on the local venue first, then downloads the service venue, applies
        /// the same values and uploads it. The result starts as failure and becomes success only
        /// after the upload succeeds. If the download or upload fails, the local venue keeps the
        /// new values while the service does not.
        /// </summary>
        public static ResponseStruct UploadEnforcedFieldSettings(SemperGuestFieldSettings pData, int pVenueID)
        {
            ResponseStruct O = new ResponseStruct { Result = false, MessageText = "Could not upload Enforced field settings, please try again !" };
            try
            {
                SdlVenueInfo venue = SdlCache.ActiveVenueFromDB;

                venue.EnforceOnlineModeOfTravel = pData.EnforceModeOfTravel;
                venue.EnforceOnlineBusinessSource = pData.EnforceBusinessSource;
                venue.EnforceOnlineTelNo = pData.EnforceTelNo;
                venue.EnforceOnlineMobileNo = pData.EnforceMobileNo;
                venue.EnforceOnlineAddress = pData.EnforceAddress;
                venue.EnforceOnlineNationality = pData.EnforceNationality;
                venue.EnforceOnlineIDPassport = pData.EnforceIDPassport;
                venue.ShowOnlineModeOfTravel = pData.ShowModeOfTravel;
                venue.ShowOnlineBusinessSource = pData.ShowBusinessSource;
                venue.ShowOnlineTelNo = pData.ShowTelNo;
                venue.ShowOnlineMobileNo = pData.ShowMobileNo;
                venue.ShowOnlineAddress = pData.ShowAddress;
                venue.ShowOnlineNationality = pData.ShowNationality;
                venue.ShowOnlineIDPassport = pData.ShowIDPassport;
                venue.ShowAvailability = pData.ShowAvailability;
                venue.AllowPayLater = pData.AllowPayLater;
                venue.DisplayUnitsLeft = pData.DisplayUnitsLeft;
                venue.SendGuestConfirmationSMS = pData.SendGuestConfirmationSMS;
                venue.SendVenueConfirmationSMS = pData.SendVenueConfirmationSMS;
                venue.SMSConfNumbers = pData.SMSConfNumbers;
                // The local save happens before any service call and is not undone on a later
                // failure.
                venue.Save();

                //  As soon as we mark the venue as active, we need to update CRS with the status
                byte[] array = null;
                SdlVenue crsVenue = new SdlVenue();
                // A failed download returns the initial failure response.
                if (SdlCache.PMS2WEB.DownloadVenue(pVenueID, out array))
                {
                    using (MemoryStream ms = new MemoryStream(array))
                    {
                        System.Runtime.Serialization.Formatters.Binary.BinaryFormatter binForm = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter() { Binder = HubTypesBinder.Instance };
                        crsVenue = (SdlVenue)binForm.Deserialize(ms);
                    }
                }
                else
                {
                    return O;
                }
                // The service venue names these fields without the Online part used locally, and
                // the same settings are copied.
                crsVenue.EnforceModeOfTravel = pData.EnforceModeOfTravel;
                crsVenue.EnforceBusinessSource = pData.EnforceBusinessSource;
                crsVenue.EnforceTelNo = pData.EnforceTelNo;
                crsVenue.EnforceMobileNo = pData.EnforceMobileNo;
                crsVenue.EnforceAddress = pData.EnforceAddress;
                crsVenue.EnforceNationality = pData.EnforceNationality;
                crsVenue.EnforceIDPassport = pData.EnforceIDPassport;
                crsVenue.ShowModeOfTravel = pData.ShowModeOfTravel;
                crsVenue.ShowBusinessSource = pData.ShowBusinessSource;
                crsVenue.ShowTelNo = pData.ShowTelNo;
                crsVenue.ShowMobileNo = pData.ShowMobileNo;
                crsVenue.ShowAddress = pData.ShowAddress;
                crsVenue.ShowNationality = pData.ShowNationality;
                crsVenue.ShowIDPassport = pData.ShowIDPassport;
                crsVenue.ShowAvailability = pData.ShowAvailability;
                crsVenue.AllowPayLater = pData.AllowPayLater;
                crsVenue.DisplayUnitsLeft = pData.DisplayUnitsLeft;
                crsVenue.SendGuestConfirmationSMS = pData.SendGuestConfirmationSMS;
                crsVenue.SendVenueConfirmationSMS = pData.SendVenueConfirmationSMS;
                crsVenue.SMSConfNumbers = pData.SMSConfNumbers;
                //  upload
                byte[] arr;
                using (MemoryStream ms = new MemoryStream())
                {
                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter binForm = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    binForm.Serialize(ms, crsVenue);
                    arr = ms.ToArray();
                }
                // Only a successful upload marks the venue as CRS-active and sets success with an
                // empty message.
                if (SdlCache.PMS2WEB.UploadVenueInfoNew(arr))
                {
                    venue.UpdateCRSActive(true);
                    O = new ResponseStruct { Result = true, MessageText = "" };
                }
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.Error);
                throw new Exception("Could not upload Venue Info New for semper channel", e);
            }
            return O;
        }

        /// <summary>
        /// Uploads the whole agent list, then uploads each agent's rate. Package rates must pass
        /// doOwnWebsiteUploadChecks first.
        /// </summary>
        public ResponseStruct UploadAgents(List<SdlAgent> pAgents)
        {
            ResponseStruct O = new ResponseStruct { Result = true, MessageText = "Agent Details uploaded successfully !" };

            try
            {
                byte[] bytes;
                using (MemoryStream ms = new MemoryStream())
                {
                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bin = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

                    bin.Serialize(ms, pAgents);
                    bytes = ms.ToArray();
                }
                // The agent list is uploaded for this instance's venue and channel.
                if (SdlCache.PMS2WEB.UploadSemperChannelAgents(mVenueID, mChannelID, bytes) && bytes != null)
                {
                    // Now upload the associated agent rates
                    Rates rates = new Rates(mVenueID, mChannelID, -1);
                    foreach (var A in pAgents)
                    {
                        // An agent without a rate sets a failure, but later agents are still
                        // processed. Later successes do not reset the result, so the last
                        // failure's message is the one returned.
                        if (A.RateNameID > 0)
                        {
                            //  package ???
                            if (SdlCache.GetRateIsPackage(A.RateNameID) == true)
                            {
                                // A failed package check returns at once, and later agents' rates
                                // are not uploaded.
                                rates.doOwnWebsiteUploadChecks(A.RateNameID, ref O);
                                if (!O.Result)
                                {
                                    return O;
                                }
                            }

                            // Runs for package and non-package rates alike.
                            if (!rates.UploadRate(A.RateNameID))
                            {
                                O = new ResponseStruct { Result = false, MessageText = "Could not upload Agent rates." };
                            }
                        }
                        else
                        {
                            O = new ResponseStruct { Result = false, MessageText = "Could not upload Agent details." };
                        }
                    }
                }
                else
                {
                    O = new ResponseStruct { Result = false, MessageText = "Could not upload Agent details." };
                }
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.Error);
                throw new Exception("Could not upload Agent details for semper channel", e);
            }

            return O;
        }

        #endregion

        #region SemperCD GetAll

        /// <summary>
        /// Returns one record for each active room-type product type in the cache, in cache order.
        /// Values come from the service room type when one exists, and from the local product type
        /// otherwise. RoomCount is always 0, so nothing is sent to the service until the user sets
        /// a count. The list is empty when the cache has no product types.
        /// </summary>
        public static List<RoomTypeDetails> GetRoomTypes(int pVenueID, int pChannelID)
        {
            List<RoomTypeDetails> O = new List<RoomTypeDetails>();

            try
            {
                // The null checks on each ImageN and its ImageThumb below keep a missing slot from
                // failing. Missing slots become null strings.
                List<RoomTypeImageStruct> roomTypeImages = Rooms.GetRoomTypeImages(pVenueID, pChannelID, -1, new List<int>());
                List<SdlRoomType> SPMSRooms = Rooms.GetRoomTypesFromWeb(pVenueID, pChannelID).ToList();
                if (SdlCache.ProductTypes != null)
                {
                    foreach (SdhProductType PT in SdlCache.ProductTypes)
                    {
                        // Inactive types and non-room product types are left out.
                        if (PT.IsActive == true && PT.ProductTypeType == SdlUtils.Enums.ProductTypeTypes.Room)
                        {
                            RoomTypeImageStruct imageStruct = roomTypeImages.Find(R => R.ProductTypeID == PT.ProductTypeID);
                            SdlRoomType roomType = SPMSRooms.Find(R => R.ProductTypeID == PT.ProductTypeID);
                            RoomTypeDetails record = new RoomTypeDetails();
                            if (roomType == null)
                            {
                                // With no service record, the per-age limits, display sequence and
                                // floor size are 0, smoking is false and facilities is empty.
                                // Description and child policy come from the local product type.
                                record = new RoomTypeDetails
                                {
                                    ProductTypeID = PT.ProductTypeID,
                                    Name = PT.Name,
                                    RoomCount = 0,
                                    Description = PT.Description,
                                    ChildPolicy = PT.ChildPolicy,
                                    MaxGuests = PT.MaxPax,
                                    MaxAdults = 0,
                                    MaxChildren = 0,
                                    MaxChild1 = 0,
                                    MaxChild2 = 0,
                                    MaxChild3 = 0,
                                    Image1 = imageStruct.Image1 == null || imageStruct.Image1.ImageThumb == null ? null : imageStruct.Image1.ImageThumb.ToBase64String(),
                                    Image2 = imageStruct.Image2 == null || imageStruct.Image2.ImageThumb == null ? null : imageStruct.Image2.ImageThumb.ToBase64String(),
                                    Image3 = imageStruct.Image3 == null || imageStruct.Image3.ImageThumb == null ? null : imageStruct.Image3.ImageThumb.ToBase64String(),
                                    Image4 = imageStruct.Image4 == null || imageStruct.Image4.ImageThumb == null ? null : imageStruct.Image4.ImageThumb.ToBase64String(),
                                    VideoLink = PT.VideoLink,
                                    DisplayDateTime = PT.DisplayDateTime,
                                    DisplaySequence = 0,
                                    AlwaysVisible = PT.AlwaysVisible,
                                    Smoking = false,
                                    FloorSize = 0.0,
                                    Facilities = new List<SdlRoomType.RoomTypeFacility>()
                                };
                            }
                            else
                            {
                                // With a service record, description, child policy, the per-age
                                // limits, display sequence, smoking, floor size and facilities
                                // come from the service. Name, MaxGuests, VideoLink,
                                // DisplayDateTime and AlwaysVisible always come from the local
                                // product type.
                                record = new RoomTypeDetails
                                {
                                    ProductTypeID = PT.ProductTypeID,
                                    Name = PT.Name,
                                    RoomCount = 0,
                                    Description = roomType.ProductTypeDescription,
                                    ChildPolicy = roomType.ChildPolicy,
                                    MaxGuests = PT.MaxPax,
                                    MaxAdults = roomType.MaxPaxAdults,
                                    MaxChildren = roomType.MaxPaxChildren,
                                    MaxChild1 = roomType.MaxPaxChild1,
                                    MaxChild2 = roomType.MaxPaxChild2,
                                    MaxChild3 = roomType.MaxPaxChild3,
                                    Image1 = imageStruct.Image1 == null || imageStruct.Image1.ImageThumb == null ? null : imageStruct.Image1.ImageThumb.ToBase64String(),
                                    Image2 = imageStruct.Image2 == null || imageStruct.Image2.ImageThumb == null ? null : imageStruct.Image2.ImageThumb.ToBase64String(),
                                    Image3 = imageStruct.Image3 == null || imageStruct.Image3.ImageThumb == null ? null : imageStruct.Image3.ImageThumb.ToBase64String(),
                                    Image4 = imageStruct.Image4 == null || imageStruct.Image4.ImageThumb == null ? null : imageStruct.Image4.ImageThumb.ToBase64String(),
                                    VideoLink = PT.VideoLink,
                                    DisplayDateTime = PT.DisplayDateTime,
                                    DisplaySequence = roomType.DisplaySequence,
                                    AlwaysVisible = PT.AlwaysVisible,
                                    Smoking = roomType.Smoking,
                                    FloorSize = roomType.FloorSize,
                                    Facilities = roomType.Facilities
                                };
                            }
                            O.Add(record);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.Error);
                throw new Exception("Could not get Room types for semper channel", e);
            }
            return O;
        }

        /// <summary>
        /// Lists the cached products that are non-accommodation, active and marked
        /// OwnWebsiteProduct. Each entry's description, price and max quantity come from the
        /// matching service product, and its images come from the local image IDs.
        /// </summary>
        public static List<ExtraProductDetails> GetExtraProducts(int pVenueID)
        {
            List<ExtraProductDetails> O = new List<ExtraProductDetails>();

            try
            {
                if (SdlCache.Products != null)
                {
                    // Downloaded once and reused for every cached product.
                    List<SdlProduct> products = GetExtraProductsWeb(pVenueID);
                    foreach (SdhProduct P in SdlCache.Products)
                    {
                        if (SdlCache.IsNonAccommodation(P.ProductID) && P.IsActive && P.OwnWebsiteProduct)
                        {
                            // Matching is by service Code against the local name, which is how
                            // UploadExtraProducts sets Code. With duplicate codes, the first one
                            // wins.
                            SdlProduct product = products.FirstOrDefault(e => e.Code == P.Name);
                            if (product == null)
                            {
                                // With no service match, the description, price and max quantity
                                // are those of a new SdlProduct.
                                product = new SdlProduct();
                            }
                            O.Add(new ExtraProductDetails
                            {
                                ProductID = P.ProductID,
                                CRS_ProductID = -1,
                                Name = P.Name,
                                Description = product.Description,
                                UnitPrice = product.Price,
                                MaxQuantity = product.MaxQuantity,
                                Image1 = SdlImage.GetBitmap(P.Image1ID).ToBase64String(),
                                Image2 = SdlImage.GetBitmap(P.Image2ID).ToBase64String(),
                                Image3 = SdlImage.GetBitmap(P.Image3ID).ToBase64String(),
                                Image4 = SdlImage.GetBitmap(P.Image4ID).ToBase64String()
                            });
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.Error);
                throw new Exception("Could not get extra products for semper channel", e);
            }
            return O;
        }

        /// <summary>
        /// Returns the venue's products as stored on the service, or an empty list when the
        /// download fails or returns null.
        /// </summary>
        public static List<SdlProduct> GetExtraProductsWeb(int pVenueID)
        {
            List<SdlProduct> O = new List<SdlProduct>();
            try
            {
                byte[] arr = null;
                if (SdlCache.PMS2WEB.DownloadVenueProducts(pVenueID, out arr) && arr != null)
                {
                    using (MemoryStream ms = new MemoryStream(arr))
                    {
                        System.Runtime.Serialization.Formatters.Binary.BinaryFormatter binForm = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter() { Binder = HubTypesBinder.Instance };
                        O = ((SdlProduct[])binForm.Deserialize(ms)).ToList();
                    }
                }
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.Error);
                throw new Exception("Could not get extra products web", e);
            }
            return O;
        }

        /// <summary>
        /// Loads the logo and all local gallery images as base64, padding the gallery to 16 entries
        /// for editing.
        /// </summary>
        public static SemperChannelImages GetImages(int pVenueID)
        {
            SemperChannelImages O = new SemperChannelImages();
            O.GalleryImages = new List<ImageStruct>();

            try
            {
                ImageStruct img = new ImageStruct();
                img.ImageID = SdlCache.ActiveVenueFromDB.MainImageID;
                // The logo is read from the active venue's MainImageID, not looked up by pVenueID.
                img.Base64Image = new SdlImage(SdlCache.ActiveVenueFromDB.MainImageID).Image.ToBase64String();
                O.LogoImage = img;

                List<SdlImage> SPMSGalleryImages = SdlImage.LoadGalleryImages();
                foreach (SdlImage I in SPMSGalleryImages)
                {
                    O.GalleryImages.Add(new ImageStruct { ImageID = I.ImageID, Base64Image = I.Image.ToBase64String() });
                }

                // Need only 16 images
                if (O.GalleryImages.Count <= 16)
                {
                    int AddNumber = 16 - O.GalleryImages.Count;
                    for (int X = 0; X < AddNumber; X++)
                    {
                        O.GalleryImages.Add(new ImageStruct { ImageID = -1, Base64Image = string.Empty });
                    }
                }
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.Error);
                throw new Exception("Could not get images for semper channel", e);
            }
            return O;
        }

        /// <summary>
        /// Lists the special types available from the service, with ID and description only.
        /// DownloadSpecials takes no venue argument.
        /// </summary>
        public static List<SemperSpecial> GetAllSpecials(int pVenueID)
        {
            List<SemperSpecial> O = new List<SemperSpecial>();

            try
            {
                List<SdlSpecial> Specials = new List<SdlSpecial>();
                byte[] temp = null;

                if (SdlCache.PMS2WEB.DownloadSpecials(out temp))
                {
                    using (MemoryStream ms = new MemoryStream(temp))
                    {
                        System.Runtime.Serialization.Formatters.Binary.BinaryFormatter binForm = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter() { Binder = HubTypesBinder.Instance };
                        Specials = ((SdlSpecial[])binForm.Deserialize(ms)).ToList();
                    }

                    if (Specials != null && Specials.Count > 0)
                    {
                        foreach (SdlSpecial S in Specials)
                        {
                            // ignore 5 = room type
                            if (S.SpecialID != 5)
                            {
                                // Entries with SpecialID 5 are excluded.
                                O.Add(new SemperSpecial { SpecialID = S.SpecialID, Description = S.Description });
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.Error);
                throw new Exception("Could not get all specials for semper channel", e);
            }
            return O;
        }

        /// <summary>
        /// Returns the venue's specials as stored on the service, ordered by SpecialID from high to
        /// low. The list is empty when the download fails or returns null. Exceptions are not
        /// caught here.
        /// </summary>
        public static List<SdlChannelVenueSpecial> GetSdlChannelVenueSpecials(int pVenueID)
        {
            List<SdlChannelVenueSpecial> O = new List<SdlChannelVenueSpecial>();

            byte[] temp = null;
            if (SdlCache.PMS2WEB.DownloadVenueSpecials(pVenueID, out temp))
            {
                if (temp != null)
                {
                    using (MemoryStream ms = new MemoryStream(temp))
                    {
                        System.Runtime.Serialization.Formatters.Binary.BinaryFormatter binForm = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter() { Binder = HubTypesBinder.Instance };
                        O = ((SdlChannelVenueSpecial[])binForm.Deserialize(ms)).OrderByDescending(S => S.SpecialID).ToList();
                    }
                }
            }

            return O;
        }

        /// <summary>
        /// Maps each service special into the local class type, keeping the descending SpecialID
        /// order.
        /// </summary>
        public static List<ChannelManagement.Classes.SdlChannelVenueSpecial> GetWebSpecials(int pVenueID)
        {
            List<SdlChannelVenueSpecial> SPMSDatas = Semper.GetSdlChannelVenueSpecials(pVenueID);
            List<ChannelManagement.Classes.SdlChannelVenueSpecial> O = new List<ChannelManagement.Classes.SdlChannelVenueSpecial>();
            if (!SdlCache.ListIsNullOrEmpty(SPMSDatas))
            {
                for (int id = 0; id < SPMSDatas.Count; id++)
                {
                    O.Add(ChannelManagement.Classes.SdlChannelVenueSpecial.Map(SPMSDatas[id]));                    
                }
            }

            return O;            
        }

        /// <summary>
        /// Exceptions are only logged, and the list mapped so far is returned, empty when the call
        /// failed.
        /// </summary>
        public static List<WebRoomType.RoomTypeFacility> GetAllRoomTypeFacilities()
        {
            List<WebRoomType.RoomTypeFacility> Rval = new List<WebRoomType.RoomTypeFacility>();
            try
            {
                List<SdlRoomType.RoomTypeFacility> SPMSFacilities = new List<SdlRoomType.RoomTypeFacility>();
                byte[] temp = null;
                
                // A failed call leaves SPMSFacilities as an empty list, so an empty result is
                // returned.
                if (SdlCache.PMS2WEB.GetAllRoomTypeFacilities(out temp))
                {
                    using (MemoryStream ms = new MemoryStream(temp))
                    {
                        System.Runtime.Serialization.Formatters.Binary.BinaryFormatter binForm = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter() { Binder = HubTypesBinder.Instance };
                        SPMSFacilities = (List<SdlRoomType.RoomTypeFacility>)binForm.Deserialize(ms);
                    }
                }
                
                if (!SdlCache.ListIsNullOrEmpty(SPMSFacilities))
                {
                    for (int i = 0; i < SPMSFacilities.Count; i++)
                    {
                        Rval.Add(WebRoomType.RoomTypeFacility.Map(SPMSFacilities[i]));
                    }
                }
            }
            catch (Exception E)
            {
                Utils.WriteLog(E, Utils.LogType.Error);
            }
            return Rval;
        }

        /// <summary>
        /// Maps the venue's service specials into the form UploadSpecials accepts, in descending
        /// SpecialID order.
        /// </summary>
        public static List<LordaliaActiveSpecial> GetActiveSpecials(int pVenueID)
        {
            List<LordaliaActiveSpecial> O = new List<LordaliaActiveSpecial>();

            try
            {
                List<SdlChannelVenueSpecial> Specials = Semper.GetSdlChannelVenueSpecials(pVenueID);

                if (Specials != null && Specials.Count > 0)
                {
                    foreach (SdlChannelVenueSpecial S in Specials)
                    {
                        LordaliaActiveSpecial special = new LordaliaActiveSpecial
                        {
                            SpecialID = S.SpecialID,
                            Description = S.Description,
                            StartDate = S.StartDate,
                            EndDate = S.EndDate,
                            Value1 = S.Value1,
                            Value2 = S.Value2,
                            Value3 = S.Value3,
                            Value4 = S.Value4,
                            Value5 = S.Value5,
                            ProductID = S.ProductID,
                            RoomTypeIDs = S.RoomTypeIDs,
                            Voucher = S.Voucher,
                            RateNameID = S.RateNameID
                        };

                        // Local actualy uses the description when uploading to crs, to determine the SpecialActivityID, but only for 'Stay x nights get 1 night free' (16) and 'Stay x nights get x nights free' (17)
                        if (S.SpecialID == 16 || S.SpecialID == 17)
                        {
                            // Example: description "Stay 4 pay 3" with voucher "SUN" becomes "Stay
                            // 4 pay 3 - Voucher code: SUN". With no voucher, the description is
                            // unchanged.
                            special.Description = S.Description + (string.IsNullOrEmpty(S.Voucher) ? "" : " - Voucher code: " + S.Voucher);
                        }

                        O.Add(special);
                    }
                }
            }
            catch (Exception e)
            {
                Utils.WriteLog(e, Utils.LogType.Error);
                throw new Exception("Could not get active specials for semper channel", e);
            }
            return O;
        }

        /// <summary>
        /// Downloads and maps the available languages. Errors are only logged, and the result is
        /// empty when the call fails or returns null.
        /// </summary>
        public static List<ChannelManagement.Classes.SdlLanguage> GetLanguages()
        {
            List<ChannelManagement.Classes.SdlLanguage> O = new List<ChannelManagement.Classes.SdlLanguage>();

            try
            {
                byte[] temp = null;
                if (SdlCache.PMS2WEB.GetLanguages(out temp) && temp != null)
                {
                    List<SPMS2CRS.SdlLanguage> languages;
                    using (MemoryStream ms = new MemoryStream(temp))
                    {
                        System.Runtime.Serialization.Formatters.Binary.BinaryFormatter binForm = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter() { Binder = HubTypesBinder.Instance };
                        languages = (List<SPMS2CRS.SdlLanguage>)binForm.Deserialize(ms);
                    }
                    if (!SdlCache.ListIsNullOrEmpty(languages))
                    {
                        for (int id = 0; id < languages.Count; id++)
                        {
                            O.Add(ChannelManagement.Classes.SdlLanguage.Map(languages[id]));
                        }
                    }
                }
            }
            catch (Exception E)
            {
                Utils.WriteLog(E, Utils.LogType.Error);
            }
            return O;
        }

        #endregion
    }
}
