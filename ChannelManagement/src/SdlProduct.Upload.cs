/*
 * Uploads a venue's active non-accommodation products to the web/CRS side and downloads the
 * venue's current web product list. For each product, UploadProducts first makes sure two web
 * categories exist for the product's type, a plain one and a " (Taxed)" one, through
 * getCRSCategories, which creates any missing category with createCRSProdCategory. It then
 * compares the product with the caller's webProducts array to choose between creating it, updating
 * a matching web product, or skipping it, and sends the result through uploadProductToCRSCatrgory.
 * Every object crosses SdlCache.PMS2WEB as a BinaryFormatter byte array. LoadProductsFromWeb
 * re-reads the list after a create so the new web ID can be reported.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using SBase;
using SdlUtils;

namespace ChannelManagement
{
    public class Products
    {
        private SPMS2CRS.VenueChannelInfo mVenueChannelInfo;
        /// <summary>
        /// Venue for every category lookup, category creation, product upload and list refresh made
        /// by this instance.
        /// </summary>
        private int mVenueID;
        private int mChannelID;
        private int mChannelPropertyID;

        public Products(int pVenueID, int pChannelID, int pChannelPropertyID = -1)
        {
            // Downloads the venue's channel list on every construction; FirstOrDefault leaves the
            // field null when no channel has pChannelID.
            mVenueChannelInfo = VenueChannels.GetVenueChannels(pVenueID).FirstOrDefault(C => C.mChannel.ChannelID == pChannelID);
            mVenueID = pVenueID;
            mChannelID = pChannelID;
            mChannelPropertyID = pChannelPropertyID;
        }

        /// <summary>
        /// Failures do not stop the loop, so one bad product doesn't block the rest, and the
        /// returned struct holds the last failure seen. pCRSProductIDs collects the web IDs of
        /// matched or newly created products. webProducts is ref because it is replaced by a fresh
        /// download after a create. Categories are resolved on pChannelID, while products are
        /// uploaded on pOwnWebsiteChanneID.
        /// </summary>
        public Structs.ResponseStruct UploadProducts(List<int> pProductIDs, ref SPMS2CRS.SdlProduct[] webProducts, int pChannelID, int pOwnWebsiteChanneID, out List<int> pCRSProductIDs)
        {
            // Starts as success, and a later successful product never resets it after a failure.
            Structs.ResponseStruct lReturnStruct = new Structs.ResponseStruct() { Result = true, MessageText = "" };
            pCRSProductIDs = new List<int>();
            int lCRSProductTypeID = -1;
            int lCRSProductTypeTaxedID = -1;
            bool isProductTaxable = false;
            bool isUpdate = false;
            SdhProduct pmsProduct;

            foreach (int pmsProductID in pProductIDs)
            {
                // Non-positive IDs are skipped without affecting the result.
                if (pmsProductID <= 0)
                    continue;

                string lProductName = SdlCache.GetProductTypeNameFromProductID(pmsProductID);
                //Load OWN Products Categories
                lCRSProductTypeID = -1;
                lCRSProductTypeTaxedID = -1;
                Structs.ResponseStruct lCategoryResult = getCRSCategories(lProductName, ref lCRSProductTypeID, ref lCRSProductTypeTaxedID, pChannelID);
                // A missing category records the error and skips this product's upload.
                if (!lCategoryResult.Result)
                {
                    lReturnStruct = lCategoryResult;
                    continue;
                }

                pmsProduct = SdhProducts.GetProduct(pmsProductID);
                // Products that are missing, inactive or accommodation are skipped silently, with
                // no error.
                if (pmsProduct != null && SdlCache.IsNonAccommodation(pmsProduct.ProductID) && pmsProduct.IsActive && pmsProduct.ProductID == pmsProductID)
                {
                    List<int> lTaxIDs = SdhTaxes.GetTaxIDs(pmsProduct.ProductTypeID);
                    if (lTaxIDs != null)
                        isProductTaxable = lTaxIDs.Count > 0;

                    // Taxable products go into the " (Taxed)" category. Web products are matched
                    // only within the chosen category.
                    int lActiveProductTypeID = isProductTaxable ? lCRSProductTypeTaxedID : lCRSProductTypeID;

                    // Upload by default; cleared only when a matching web product already agrees.
                    // lActiveCRSProductID -1 asks the upload to create a new product.
                    isUpdate = true;
                    int lActiveCRSProductID = -1;
                    if (webProducts != null)
                    {
                        foreach (SPMS2CRS.SdlProduct lCRSProd in webProducts)
                        {
                            if (lCRSProd.ProductTypeID == lActiveProductTypeID)
                            {
                                // First rule: the web product is already linked to this local ID.
                                // It is updated only if name, description or charge-on-arrival
                                // differ. The ID is added before the upload, so it is reported
                                // even if the update fails.
                                if (pmsProduct.ProductID == lCRSProd.PMSProductID)
                                {
                                    pCRSProductIDs.Add(lCRSProd.ProductID);

                                    bool ChargeOnArrival = false;
                                    // Derived the same way uploadProductToCRSCatrgory sets it:
                                    // false unless a meal category is set and found in the cache.
                                    if (pmsProduct.MealCategoryID > 0)
                                    {
                                        SdlMealCategory lMealCategory = SdlCache.MealCategories.Find(M => M.MealCategoryID == pmsProduct.MealCategoryID);
                                        if (lMealCategory != null)
                                        {
                                            ChargeOnArrival = lMealCategory.ChargeOnArrival;
                                        }
                                    }

                                    if (lCRSProd.Code != pmsProduct.Name || lCRSProd.Description != pmsProduct.Description || lCRSProd.ChargeOnArrival != ChargeOnArrival)
                                    {
                                        lActiveCRSProductID = lCRSProd.ProductID;
                                        break;
                                    }
                                    else
                                        isUpdate = false;

                                    break;
                                }
                                else if (lCRSProd.Code == pmsProduct.Name && lCRSProd.Description == pmsProduct.Description)
                                {
                                    pCRSProductIDs.Add(lCRSProd.ProductID);

                                    bool ChargeOnArrival = false;
                                    if (pmsProduct.MealCategoryID > 0)
                                    {
                                        SdlMealCategory lMealCategory = SdlCache.MealCategories.Find(M => M.MealCategoryID == pmsProduct.MealCategoryID);
                                        if (lMealCategory != null)
                                        {
                                            ChargeOnArrival = lMealCategory.ChargeOnArrival;
                                        }
                                    }

                                    if (pmsProduct.ProductID != lCRSProd.PMSProductID || lCRSProd.ChargeOnArrival != ChargeOnArrival)
                                    {
                                        lActiveCRSProductID = lCRSProd.ProductID;
                                        break;
                                    }
                                    else
                                        isUpdate = false;

                                    break;
                                }
                            }
                        }
                    }

                    // If no web product matched, lActiveCRSProductID is still -1 and a new web
                    // product is created.
                    if (isUpdate)
                    {
                        if (!uploadProductToCRSCatrgory(lProductName, pmsProduct, pOwnWebsiteChanneID, lActiveProductTypeID, isProductTaxable, lActiveCRSProductID))
                        {
                            //Error - Could not upload
                            lReturnStruct = new Structs.ResponseStruct() { Result = false, MessageText = "Could not upload Own Website Product, " + pmsProduct.Name + " - " + pmsProduct.ProductID + ", please try again !" };
                        }
                        else
                        {
                            //Updated
                            if (lActiveCRSProductID <= 0)
                            {
                                // The upload call returns no ID, so the list is downloaded again
                                // and searched by local product ID. The new array also replaces
                                // the caller's webProducts, and a failed download leaves it null
                                // for the remaining products.
                                webProducts = LoadProductsFromWeb(mVenueID);
                                SPMS2CRS.SdlProduct lCRSProduct = webProducts == null ? null : webProducts.FirstOrDefault(W => W.PMSProductID == pmsProduct.ProductID);
                                if (lCRSProduct != null && lCRSProduct.ProductID > 0)
                                    pCRSProductIDs.Add(lCRSProduct.ProductID);
                            }
                        }
                    }
                }
            }
            return lReturnStruct;
        }

        /// <summary>
        /// Each ref ID is looked up or created only while it is &lt;= 0. The two categories differ
        /// only by the " (Taxed)" suffix. If the plain one cannot be made, the taxed one is not
        /// attempted and the caller gets a failure struct.
        /// </summary>
        private Structs.ResponseStruct getCRSCategories(string pCaegoryName, ref int pCRSExtrasProductTypeID, ref int pCRSExtrasTaxedProductTypeID, int pChannelID)
        {
            Structs.ResponseStruct lReturnStruct = new Structs.ResponseStruct() { Result = true, MessageText = "" };

            if (pCRSExtrasProductTypeID <= 0)
            {
                SdlCache.PMS2WEB.ProductTypeExists(pChannelID, mVenueID, pCaegoryName, -1, out pCRSExtrasProductTypeID);
                if (pCRSExtrasProductTypeID <= 0)
                {
                    pCRSExtrasProductTypeID = createCRSProdCategory(pCaegoryName, pChannelID, false);
                    if (pCRSExtrasProductTypeID <= 0)
                    {
                        //Could not Create Error Category - Return
                        lReturnStruct = new Structs.ResponseStruct() { Result = false, MessageText = "Could not upload Products Category, please try again !" };
                        return lReturnStruct;
                    }
                }
            }
            if (pCRSExtrasTaxedProductTypeID <= 0)
            {
                // The name carries the same suffix that createCRSProdCategory gives taxed
                // categories, so a category created earlier is found here next time.
                SdlCache.PMS2WEB.ProductTypeExists(pChannelID, mVenueID, pCaegoryName + " (Taxed)", -1, out pCRSExtrasTaxedProductTypeID);
                if (pCRSExtrasTaxedProductTypeID <= 0)
                {
                    pCRSExtrasTaxedProductTypeID = createCRSProdCategory(pCaegoryName, pChannelID, true);
                    if (pCRSExtrasTaxedProductTypeID <= 0)
                    {
                        //Could not Create Error Category - Return
                        lReturnStruct = new Structs.ResponseStruct() { Result = false, MessageText = "Could not upload Products Category, please try again !" };
                        return lReturnStruct;
                    }
                }
            }

            //Return
            return lReturnStruct;
        }

        /// <summary>
        /// Returns the new category ID from UploadProductTypeInfo, or -1 as set here. Success is
        /// judged only by that ID, which getCRSCategories checks for &lt;= 0.
        /// </summary>
        private int createCRSProdCategory(string pCaegoryName, int pChannelID, bool pTaxed)
        {
            int lReturnValue = -1;
            SPMS2CRS.SdlProductType lCategory = new SPMS2CRS.SdlProductType();
            lCategory.ChannelID = pChannelID;
            lCategory.VenueID = mVenueID;
            // Type and Description both carry the suffixed name, and later existence checks look
            // it up by that name.
            lCategory.Type = pTaxed ? pCaegoryName + " (Taxed)" : pCaegoryName;
            lCategory.Description = lCategory.Type;
            lCategory.Levy1Applied = false;
            lCategory.Levy2Applied = false;
            lCategory.Taxed = pTaxed;

            byte[] lSpmsProductType;
            using (MemoryStream mStream = new MemoryStream())
            {
                BinaryFormatter bf = new BinaryFormatter();
                // The category is sent to PMS2WEB as a BinaryFormatter byte array.
                bf.Serialize(mStream, lCategory);
                lSpmsProductType = mStream.ToArray();
            }

            SdlCache.PMS2WEB.UploadProductTypeInfo(lSpmsProductType, out lReturnValue);
            return lReturnValue;
        }

        /// <summary>
        /// pCRSProductID -1 creates a web product, and a positive value targets that existing one.
        /// Only the success flag is returned; the ID from the out parameter is dropped, which is
        /// why UploadProducts re-downloads after a create.
        /// </summary>
        private bool uploadProductToCRSCatrgory(string pCategoryName, SdhProduct pPMSProd, int pChannelID, int pCRSProductTypeID, bool pTaxed, int pCRSProductID)
        {
            SPMS2CRS.SdlProduct lCRSProd = new SPMS2CRS.SdlProduct();
            lCRSProd.ProductID = pCRSProductID;
            lCRSProd.VenueID = mVenueID;
            lCRSProd.ChannelID = pChannelID;
            lCRSProd.Code = pPMSProd.Name;
            lCRSProd.Description = pPMSProd.Description;
            lCRSProd.DisplayOnWeb = false; //Do not display Included items 
            // Each product is sent with a maximum quantity of 1 and hidden from web display.
            lCRSProd.MaxQuantity = 1;
            // Mirrors the category name chosen in getCRSCategories, including the " (Taxed)"
            // suffix.
            lCRSProd.Type = pTaxed ? pCategoryName + " (Taxed)" : pCategoryName;
            lCRSProd.Price = Convert.ToDecimal(pPMSProd.Price);
            lCRSProd.ProductTypeID = pCRSProductTypeID;
            lCRSProd.PMSProductID = pPMSProd.ProductID;
            // ChargeOnArrival keeps its default unless the meal category is found.
            if (pPMSProd.MealCategoryID > 0)
            {
                SdlMealCategory lMealCategory = SdlCache.MealCategories.Find(M => M.MealCategoryID == pPMSProd.MealCategoryID);
                if (lMealCategory != null)
                {
                    lCRSProd.ChargeOnArrival = lMealCategory.ChargeOnArrival;
                }
            }

            int lProductID = -1;
            byte[] lSpmsProduct;
            using (MemoryStream mStream = new MemoryStream())
            {
                BinaryFormatter bf = new BinaryFormatter();
                bf.Serialize(mStream, lCRSProd);
                lSpmsProduct = mStream.ToArray();
            }

            if (!SdlCache.PMS2WEB.UploadProductInfo(lSpmsProduct, out lProductID))
            {
                //Could not create product
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns null both when the download reports failure and when any exception occurs, so
        /// callers must handle null and cannot tell the two apart.
        /// </summary>
        public static SPMS2CRS.SdlProduct[] LoadProductsFromWeb(int pVenueID)
        {
            SPMS2CRS.SdlProduct[] returnProducts = null;
            try
            {
                byte[] lReturnData = null;
                if (SdlCache.PMS2WEB.DownloadVenueProducts(pVenueID, out lReturnData))
                {
                    //Process Returned product from WEB/CRS
                    using (MemoryStream memoryStream = new MemoryStream(lReturnData))
                    {
                        BinaryFormatter binaryFormatter = new BinaryFormatter() { Binder = HubTypesBinder.Instance };
                        // The payload must deserialise to an SdlProduct array. Any other root type
                        // makes the cast throw, and the catch turns that into null.
                        returnProducts = (SPMS2CRS.SdlProduct[])binaryFormatter.Deserialize(memoryStream);
                    }
                }
            }
            catch
            {
                returnProducts = null;
            }

            return returnProducts;
        }
    }
}
