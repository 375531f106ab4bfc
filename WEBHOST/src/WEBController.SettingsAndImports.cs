/*
 * Exposes back-office operations as HTTP POST actions on a Web API controller. Each action takes
 * its deserialized arguments, hands them to a static or instance method of a domain type, and
 * returns that method's result, or true once a void call finishes. Each action wraps its work in a
 * try block whose catch writes the exception to the detailed webservice log and then rethrows it,
 * so the caller still sees the failure. A few actions do more than pass arguments on: some loop
 * over ID lists, one decodes a base64 image before saving, one assembles a ResponseStruct, one
 * refreshes the cached active venue, and one creates a payment device interface after a save. The
 * ReloadCacheActionFilter attribute on the class applies to all of these actions.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Base;
using SdlUtils;
using SdlUtils.Enums;
using static SdlUtils.SearchUndesirables;
using SdlUtils.Structs;
using System.Web.Http;
using WEBHOST.Attributes;
using TorteBex.Database_Imports;
using SBase;

namespace WEBHOST
{
    [ReloadCacheActionFilter]
    public partial class WEBController : ApiController
    {
        #region Recipes
        /// <summary>
        /// Returns whatever Recipes.SaveAllRecipes reports for the whole list, so the caller gets a
        /// single bool for every recipe sent rather than one per recipe.
        /// </summary>
        [HttpPost]
        public bool SaveAllRecipes(List<RecipeStruct> pRecipes)
        {
            try
            {
                return Recipes.SaveAllRecipes(pRecipes);
            }
            catch (ApplicationException ex)
            {
                // Only ApplicationException is caught and logged here; any other exception type
                // leaves the action without being written to the webservice log.
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }
        #endregion

        #region Product Cost Prices
        /// <summary>
        /// Passes the product, quantity and storage area straight through, so the price comes back
        /// exactly as SdhProduct computes it for that quantity and area.
        /// </summary>
        [HttpPost]
        public decimal GetProductCurrentCostPrice(SdhProduct pProduct, decimal pQty, int pStorageArea)
        {
            try
            {
                return SdhProduct.GetProductCurrentCostPrice(pProduct, pQty, pStorageArea);
            }
            catch (ApplicationException ex)
            {
                // As in SaveAllRecipes, only ApplicationException reaches this log call; other
                // exceptions pass up unlogged.
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }

        #endregion

        #region Transaction

        /// <summary>
        /// Loads transactions through SdhTransaction; GetTransactionList further down takes the
        /// same kind of ID list but loads through SdhInvoice instead.
        /// </summary>
        [HttpPost]
        public List<SdhTransaction> GetTransactions(List<int> pTranIDs)
        {
            try
            {
                return SdhTransaction.GetTransactions(pTranIDs);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }

        /// <summary>
        /// Transfers each transaction to the reservation in its own call and returns true only
        /// after every ID has been handled; failure is reported only by an exception.
        /// </summary>
        [HttpPost]
        public bool TransferTransactions(List<int> pTranIDs, int pResID, int pActiveUserID)
        {
            try
            {
                // IDs are processed in list order with no rollback, so if the third of five
                // transfers throws, the first two stay transferred and the last two are never
                // attempted. A null list throws on entry and goes through the catch.
                foreach (var tranID in pTranIDs)
                {
                    SdhTransaction.TransferTrans(tranID, pResID, pActiveUserID);
                }
                return true;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }
        #endregion

        #region Email Track
        /// <summary>
        /// Passes all six arguments through unchanged, so which document field is updated is
        /// decided by pDocUpdateField inside SdhHTMLDoc.
        /// </summary>
        [HttpPost]
        public bool UpdateEmailedHTMLDocFields(int pContactID, int pReservationID, HTMLDocType pHTMLDocType,
           UpdateDocsFieldsEnums pDocUpdateField, int pActiveUserID, SdhHTMLDoc pHTMLDoc)
        {
            try
            {
                return SdhHTMLDoc.UpdateEmailedHTMLDocFields(pContactID, pReservationID, pHTMLDocType, pDocUpdateField,
                                                             pActiveUserID, pHTMLDoc);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }

        /// <summary>
        /// Breaks the posted log object into its individual fields, because AddCorrospondenceLog
        /// takes separate values rather than the object itself.
        /// </summary>
        [HttpPost]
        public bool AddReservatonCorrespondenceLog(ReservationsCorrespondenceLog pLog)
        {
            try
            {
                // The Method value is cast to CorrespondenceMethod here, so the client must send a
                // value that matches that enum.
                ReservationsCorrespondenceLog.AddCorrospondenceLog(pLog.ReservationID, pLog.UserID, pLog.DocumentName,
                    (CorrespondenceMethod)pLog.Method, pLog.EmailBody, pLog.SentToEmail);
                // AddCorrospondenceLog returns nothing, so true only means the call finished
                // without throwing.
                return true;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }

        #endregion

        #region Import File
        /// <summary>
        /// Returns the import routine's own bool; the document type tells ImportDatabaseActivities
        /// how to treat the posted file.
        /// </summary>
        [HttpPost]
        public bool PostImportedFile(SdlAttachment.PostedFile pFile, ImportedDocTypes pImportDocID, int pActiveUserID)
        {
            try
            {
                return ImportDatabaseActivities.PostImportedFile(pFile, pImportDocID, pActiveUserID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }
        #endregion

        #region Import Products

        /// <summary>
        /// Uses the same arguments as PostImportedFile but returns an ImportedProductsStruct
        /// describing the import instead of a plain bool.
        /// </summary>
        [HttpPost]
        public ImportedProductsStruct ImportProducts(SdlAttachment.PostedFile pFile, ImportedDocTypes pImportDocID,
            int pActiveUserID)
        {
            try
            {
                return ImportDatabaseActivities.ImportProducts(pFile, pImportDocID, pActiveUserID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }
        #endregion

        #region Importing Contact Images

        /// <summary>
        /// Builds a new image record from base64 file data and returns its new ID, or -1 when the
        /// save reports failure.
        /// </summary>
        [HttpPost]
        public int SaveContactPhotographImage(VenueImageSaveStruct pSavedImage)
        {
            try
            {
                var image = new SdlImage();
                // Load is called with -1 before the picture is set, so Save below works on the
                // object in the state that load leaves it in.
                image.Load(-1);
                // Text that is not valid base64 throws a FormatException here, which is logged and
                // rethrown like any other failure.
                var s = new MemoryStream(Convert.FromBase64String(pSavedImage.FileData));
                // Reading starts at the first decoded byte because the stream position is set to
                // zero.
                s.Position = 0;
                // Image.FromStream decodes the bytes; the cast to Bitmap throws if the decoded
                // data is not a bitmap image, and data that is not a recognised image format also
                // throws.
                image.Image = (Bitmap)(System.Drawing.Image.FromStream(s));
                s = null;
                // The caller must check for -1, which means Save returned false; a valid ImageID
                // is returned only after a successful save.
                return image.Save() ? image.ImageID : -1;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }
        #endregion

        #region Merging Databse Records

        /// <summary>
        /// Every account in the list is merged into pMainAccount by SdlAccount, and that method's
        /// result is returned unchanged.
        /// </summary>
        [HttpPost]
        public bool MergeAccountInfo(List<int> pAccountIDs, int pMainAccount, int pActiveUserID)
        {
            try
            {
                return SdlAccount.MergeAccountInfo(pAccountIDs, pMainAccount, pActiveUserID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }

        /// <summary>
        /// Works like MergeAccountInfo, but for contacts: the listed contacts are merged into
        /// pMainContactID.
        /// </summary>
        [HttpPost]
        public bool MergeContactInfo(List<int> pContactIDs, int pMainContactID, int pActiveUserID)
        {
            try
            {
                return SdlContact.MergeContactInfo(pContactIDs, pMainContactID, pActiveUserID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }

        /// <summary>
        /// pIsAccomodation is passed on to Tables.MergeProducts together with the merged product
        /// list and the product that is kept.
        /// </summary>
        [HttpPost]
        public bool MergeProducts(List<MergedProducts> pProducts, int pMainProductID, bool pIsAccomodation,
            int pActiveUserID)
        {
            try
            {
                return Tables.MergeProducts(pProducts, pMainProductID, pIsAccomodation, pActiveUserID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }

        #endregion

        #region Delete Contacts

        /// <summary>
        /// The whole ID list goes to SdlContact in a single call, and its bool result is returned
        /// as is.
        /// </summary>
        [HttpPost]
        public bool DeleteDatabaseContacts(List<int> pContactIDs, int pActiveUserID)
        {
            try
            {
                return SdlContact.DeleteDatabaseContacts(pContactIDs, pActiveUserID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }
        #endregion

        #region AutomateWebCorrespondence

        /// <summary>
        /// Stores one automated correspondence entry and returns the save result from
        /// AutomateWebCorrespondence.
        /// </summary>
        [HttpPost]
        public bool SaveAutomatedCorrespondenceEntry(AutomateWebCorrespondence pEntry)
        {
            try
            {
                return AutomateWebCorrespondence.SaveAutomatedCorrespondenceEntry(pEntry);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }

        /// <summary>
        /// The trailing false argument is fixed here; the old and new reservation states and the
        /// transaction are passed through unchanged.
        /// </summary>
        [HttpPost]
        public bool DoAutomatedCorrespondence(AutomatedCorrespondenceType pAuomatedType, SdhReservation pOldRes,
            SdhReservation pNewRes, SdhTransaction pTrans)
        {
            try
            {
                AutomateWebCorrespondence.DoAutomatedCorrespondence(pAuomatedType, pOldRes, pNewRes, pTrans, false);
                // DoAutomatedCorrespondence returns nothing, so true only means no exception was
                // thrown.
                return true;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }

        /// <summary>
        /// Same call as DoAutomatedCorrespondence above, but the website sends all four values
        /// wrapped in one struct, which is unpacked field by field.
        /// </summary>
        [HttpPost]
        public bool DoWebsiteAutomatedCorrespondence(WebAutoamtedCorrespondenceStruct pData)
        {
            try
            {
                AutomateWebCorrespondence.DoAutomatedCorrespondence(pData.AutomatedType, pData.OldRes, pData.NewRes, pData.Trans, false);
                return true;
            }
            catch (Exception ex )
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }
        #endregion

        #region VenueImages
        /// <summary>
        /// Returns the image structs that SdlImage loads for the requested IDs.
        /// </summary>
        [HttpPost]
        public List<VenueImageStruct> LoadOnlineVenueImages(List<int> pImgIDs)
        {
            try
            {
                return SdlImage.LoadOnlineImages(pImgIDs);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }

        /// <summary>
        /// Saves the posted image through SdlVenueInfo; unlike SaveContactPhotographImage, no
        /// decoding is done in this action and the int comes straight from that method.
        /// </summary>
        [HttpPost]
        public int SaveWebVenueImages(VenueImageSaveStruct pSavedImage)
        {
            try
            {
                return SdlVenueInfo.SaveWebVenueImages(pSavedImage);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }

        #endregion

        #region Invoices

        /// <summary>
        /// The invoice object itself performs the update, so everything UpdateInvoice needs has to
        /// arrive in the posted object.
        /// </summary>
        [HttpPost]
        public bool UpdateInvoice(SdhInvoice pInvoice)
        {
            try
            {
                return pInvoice.UpdateInvoice();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }

        /// <summary>
        /// Runs the same search as SearchInvoices and then converts the resulting invoices into
        /// SearchInvoicesStruct rows, so both actions return the same invoices for the same
        /// criteria.
        /// </summary>
        [HttpPost]
        public List<SearchInvoicesStruct> GetSearchInvoicesStruct(Criteria pCriteria)
        {
            try
            {
                return SdhInvoiceSearch.GetSearchInvoicesStruct(SdhInvoiceSearch.SearchInvoices(pCriteria));
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }

        /// <summary>
        /// Returns the full SdhInvoice objects that match the criteria, without converting them to
        /// structs.
        /// </summary>
        [HttpPost]
        public List<SdhInvoice> SearchInvoices(Criteria pCriteria)
        {
            try
            {
                return SdhInvoiceSearch.SearchInvoices(pCriteria);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }

        #endregion

        #region Commissions

        /// <summary>
        /// Returns false without doing anything when the list is null or empty; otherwise it pays
        /// or writes off each transaction's commission and returns true.
        /// </summary>
        [HttpPost]
        public bool AutoPayCommissionsList(List<int> pTransIDs, string pReferenceText, bool pIsWriteOff,
            int pActiveUserID)
        {
            try
            {
                if (pTransIDs != null && pTransIDs.Count > 0)
                {
                    // For each ID the commission is settled first and then one activity entry is
                    // added, so three IDs give three AutoPayComms calls and three log entries. If
                    // one ID throws, the IDs before it stay settled.
                    foreach (int transID in pTransIDs)
                    {
                        SdhCommissionTransactions.AutoPayComms(transID, pReferenceText, pIsWriteOff, pActiveUserID, -1);
                        // The activity text depends on pIsWriteOff, and the same text is written
                        // once per transaction.
                        SdlActivityLog.AddActivity(pIsWriteOff ? "User wrote off commission" : "User paid commission",
                                                   ActivityCategory.Financial, -1, pActiveUserID);
                    }
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }

        #endregion

        #region Contact Instances

        /// <summary>
        /// The posted struct is split into its old and new instance sets, so SdlProfiles receives
        /// both states for the contact.
        /// </summary>
        [HttpPost]
        public bool SaveInstanceValues(int pContactID, SavedContactIntanceStruct pInstances)
        {
            try
            {
                return SdlProfiles.SaveInstanceValues(pContactID, pInstances.OldInstances, pInstances.NewInstances);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }

        #endregion

        #region Undesirable Backlisters.

        /// <summary>
        /// Returns the bool from SdhBilkers for the given row contact.
        /// </summary>
        [HttpPost]
        public bool UploadSavedBilkerInfo(DisplayUndesirableMoreInfo pBilker, int pRowContactID)
        {
            try
            {
                return SdhBilkers.UploadSavedBilkerInfo(pBilker, pRowContactID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }

        /// <summary>
        /// Unlike UploadSavedBilkerInfo, this returns an int straight from
        /// SdhBilkers.UploadContactBilkerInfo.
        /// </summary>
        [HttpPost]
        public int UploadContactBilkerInfo(SdlContact pContact, int pActiveUserID)
        {
            try
            {
                return SdhBilkers.UploadContactBilkerInfo(pContact, pActiveUserID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }

        #endregion

        #region E-Guest Check-In. Save Check In Form Results.

        /// <summary>
        /// Attaches the check-in app products to a single reservation; the bool comes from
        /// SdhReservationCheckIn.
        /// </summary>
        [HttpPost]
        public bool SaveCheckInAppProductsToReservation(List<SdhReservationCheckIn.CheckInAppProducts> pCheckInAppProducts, int pResID)
        {
            try
            {
                return SdhReservationCheckIn.SaveCheckInAppProductsToReservation(pCheckInAppProducts, pResID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }

        /// <summary>
        /// Saves the product list without a reservation, and pIsEGuest is passed through to
        /// SdhReservationCheckIn.
        /// </summary>
        [HttpPost]
        public bool SaveCheckInAppProducts(List<SdhReservationCheckIn.CheckInAppProducts> pCheckInAppProducts, bool pIsEGuest)
        {
            try
            {
                return SdhReservationCheckIn.SaveCheckInAppProducts(pCheckInAppProducts, pIsEGuest);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }

        /// <summary>
        /// SaveCheckInAppFieldsData returns nothing, so true is returned once it finishes without
        /// throwing.
        /// </summary>
        [HttpPost]
        public bool SaveCheckInAppFieldsData(List<SdlVenueInfo.CheckInAppFieldsData> fieldsData ,bool pIsEGuest)
        {
            try
            {
                SdlVenueInfo.SaveCheckInAppFieldsData(fieldsData ,pIsEGuest);
                return true;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }

        /// <summary>
        /// Gets the pre-check-in guest rows for the listed reservations from SdlContact.
        /// </summary>
        [HttpPost]
        public List<SdlUtils.Structs.PreCheckInGuestListStruct> GetPreCheckInContactsList(List<int> pResIDs)
        {
            try
            {
                return SdlContact.GetPreCheckInContactsList(pResIDs);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }

        }


        #endregion

        #region Accounting Export

        /// <summary>
        /// The response starts out as failed with ID 0 and empty texts; only Result and MessageText
        /// are then filled in from PostToSummary.
        /// </summary>
        [HttpPost]
        public ResponseStruct PostToSummary(AccountingPostData pData)
        {
            try
            {
                var response = new ResponseStruct
                    {
                        ID = 0,
                        Result = false,
                        CaptionText = string.Empty,
                        MessageText = string.Empty
                    };
                // strError is passed by reference, but its value after the call is not copied into
                // the response, so the client never sees it.
                string strError = String.Empty;
                // MessageText is written straight into the response field through the out
                // parameter, while Result takes the method's return value.
                response.Result = SdlAccountingExports.PostToSummary(pData, ref strError, out response.MessageText);
                return response;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }

        }
        #endregion

        #region Category/Sub-Category

        /// <summary>
        /// The sub-category ID is read from the object after SaveWebCategory runs, so the caller
        /// gets whatever ID that save leaves on it.
        /// </summary>
        [HttpPost]
        public int SaveSubCategory(SubCategory pSubCat, int pActiveUserID)
        {
            try
            {
                pSubCat.SaveWebCategory(pActiveUserID);
                return pSubCat.SubCategoryID;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }
        #endregion

        #region Day End Closure
        /// <summary>
        /// Builds the closure report in two steps: first the accounting export data is gathered,
        /// then it is turned into the summary export model.
        /// </summary>
        [HttpPost]
        public DayEndAnalysisClass.AccountingSummaryExportModel GetCloseAndPostAccountingSummaryReport(int pReconID, AccountingExportBalances pBalances, DateTime pDateExported, bool pDisplayRevCentres)
        {
            try
            {
                // Must run before the calls below, because both GetAccountingExportData and the
                // report builder receive pBalances or its ReportAccountingType and expect the
                // Closure type.
                pBalances.ReportAccountingType = ReportAccountingType.Closure;
                return DayEndAnalysisClass.AccountingSummaryExportPrintReport(
                    SdlAccountingExports.GetAccountingExportData(pReconID, pBalances, pDateExported),
                    pReconID, pBalances.ReportAccountingType, pDisplayRevCentres);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }

        /// <summary>
        /// Passes all nine arguments unchanged to DayEndAnalysisClass to get the child rows of one
        /// summary row.
        /// </summary>
        [HttpPost]
        public List<DayEndAnalysisClass.AccountingSummaryExportRow> GetCloseAndPostAccountingSummarySubItems(DayEndAnalysisClass.AccountingSummaryExportRow pItem, int pReconID, DateTime pCloseDate, decimal pClosingBalance, string pDebtor, decimal pOpeningBalance, DateTime pPrevCloseDate, DateTime pDateExported, bool pDisplayRevCentres)
        {
            try
            {
                return DayEndAnalysisClass.GetCloseAndPostAccountingSummarySubItems(pItem, pReconID, pCloseDate, pClosingBalance, pDebtor, pOpeningBalance, pPrevCloseDate, pDateExported, pDisplayRevCentres);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }


        #endregion

        #region Transaction

        /// <summary>
        /// TransferAccommTransToGroup returns nothing, so true only means it did not throw.
        /// </summary>
        [HttpPost]
        public bool TransferAccommTransToGroup(SdhReservation pRes, int pActiveUserID)
        {
            try
            {
                SdhTransaction.TransferAccommTransToGroup(pRes, pActiveUserID);
                return true;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }
        #endregion

        #region SMS
        /// <summary>
        /// Returns the send result from GuestOnlineAccount for the given message, name and number.
        /// </summary>
        [HttpPost]
        public bool SendSMS(Base.SdlSMSService.SMSMessage pMessage, int pActiveUserID, string pName, string pNumber)
        {
            try
            {
                return GuestOnlineAccount.SendSMS(pMessage, pActiveUserID, pName, pNumber);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }

        /// <summary>
        /// Builds an SMS message from the body and contacts without sending it; a client can then
        /// pass the result to SendSMS.
        /// </summary>
        [HttpPost]
        public Base.SdlSMSService.SMSMessage LoadSMSMessage(int pActiveUserID, string pBody, int pContactID, List<SdlContact> pContacts)
        {
            try
            {
                return SdlUtils.SMSMessage.GetSMSMessage(pActiveUserID, pBody, pContactID, pContacts);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }

        #endregion

        #region Book Type
        /// <summary>
        /// The status object saves itself, and its bool result is returned.
        /// </summary>
        [HttpPost]
        public bool SaveReservationStatus(SdlReservationStatus pResStatus)
        {
            try
            {
                return pResStatus.Save();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }
        #endregion

        #region Terminals
        /// <summary>
        /// The terminal is passed by reference, but only the bool goes back to the client, so any
        /// change Save makes to the local reference is not returned.
        /// </summary>
        [HttpPost]
        public bool SaveTerminal(SdhTerminal pTerminal)
        {
            try
            {
                return SdhTerminals.Save(ref pTerminal);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }
        #endregion

        #region Products

        /// <summary>
        /// Returns the product's own verdict on whether it may be deactivated; nothing is changed
        /// by this call.
        /// </summary>
        [HttpPost]
        public bool MayDeactivateProduct(SdhProduct pProduct)
        {
            try
            {
                return pProduct.MayDeactivate();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }
        #endregion

        #region Storage Area
        /// <summary>
        /// The storage area saves itself, and its bool result is returned.
        /// </summary>
        [HttpPost]
        public bool SaveStorageArea(StorageArea pStorage)
        {
            try
            {
                return pStorage.Save();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }
        #endregion

        #region Selling Options

        /// <summary>
        /// The selling option saves itself, and its bool result is returned.
        /// </summary>
        [HttpPost]
        public bool SaveSellingOption(SellingOptions pOption)
        {
            try
            {
                return pOption.Save();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }
        #endregion

        /// <summary>
        /// pProduct is both the object SaveWebProduct is called on and its first argument; the int
        /// it returns is sent back to the client.
        /// </summary>
        [HttpPost]
        public int SaveProduct(SdhProduct pProduct, int pActiveUserID)
        {
            try
            {
                return pProduct.SaveWebProduct(pProduct, pActiveUserID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }

        /// <summary>
        /// The product type saves itself with the acting user, and the int it returns is sent back.
        /// </summary>
        [HttpPost]
        public int SaveProductType(SdhProductType pProductType, int pActiveUserID)
        {
            try
            {
                return pProductType.SaveWebProductType(pActiveUserID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }

        #region Payments

        /// <summary>
        /// The payment type saves itself, and its bool result is returned.
        /// </summary>
        [HttpPost]
        public bool SavePaymentType(SdlPaymentType pPayType)
        {
            try
            {
                return pPayType.Save();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }

        }	

        #endregion

        #region Meal Plans

        /// <summary>
        /// The meal category saves itself, and its bool result is returned.
        /// </summary>
        [HttpPost]
        public bool SaveMealCategory(SdlMealCategory pMealCategory)
        {
            try
            {
                return pMealCategory.Save();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }
        #endregion

        #region JalnovioPayBay
        /// <summary>
        /// Returns false without further work when the device save fails; after a successful save
        /// it may also create a PayBay interface before returning true.
        /// </summary>
        [HttpPost]
        public bool SavePaymentDevice(SdlPaymentDevices pPaymentDevice)
        {
            try
            {
                if (pPaymentDevice.Save())
                {
                    // Devices whose ModelID is 2 skip this step; for any other model a
                    // SuhPayBayInterface is built from the device ID and port.
                    if (pPaymentDevice.ModelID != 2)
                    {
                        // The new instance is not kept or used after this line, so any effect
                        // comes only from its constructor.
                        SuhPayBayInterface suhPayBay = new SuhPayBayInterface(pPaymentDevice.PaymentDeviceID, pPaymentDevice.PortNumber);
                    }

                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }
        #endregion

        #region Revenue Centres

        /// <summary>
        /// pAllocateID is passed on to SdhTransaction.SaveRevenueDetails together with the revenue
        /// centre details.
        /// </summary>
        [HttpPost]
        public bool SaveRevenueDetails(RevenueDetails pRevenueCentre, int pAllocateID)
        {
            try
            {
                return SdhTransaction.SaveRevenueDetails(pRevenueCentre, pAllocateID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }

        #endregion

        #region Levies and Taxes

        /// <summary>
        /// The tax ID is passed separately from the TaxInfo and given to SdhTaxes.Save together
        /// with it.
        /// </summary>
        [HttpPost]
        public bool SaveTaxInfo(int pTaxID, TaxInfo pTaxInfo)
        {
            try
            {
                return SdhTaxes.Save(pTaxID, pTaxInfo);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }

        /// <summary>
        /// As with SaveTerminal, the levy is passed by reference but only the bool reaches the
        /// client.
        /// </summary>
        [HttpPost]
        public bool SaveLevies(LevyInfo pLevyInfo)
        {
            try
            {
                return SdhLevies.Save(ref pLevyInfo);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }

        /// <summary>
        /// Sends the levy ID and its full list of tax IDs to SdhLevies.PutTaxes in one call.
        /// </summary>
        [HttpPost]
        public bool PutLeviesTaxes(int pLevyID, List<int> pTaxIDs)
        {
            try
            {
                return SdhLevies.PutTaxes(pLevyID, pTaxIDs);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }

        #endregion

        #region Product Status

        /// <summary>
        /// The product status saves itself, and its bool result is returned.
        /// </summary>
        [HttpPost]
        public bool SaveProductStatus(SdhProductStatus pProductStatus)
        {
            try
            {
                return pProductStatus.Save();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }

        #endregion

        #region Expense Type

        /// <summary>
        /// The expense type saves itself, and its bool result is returned.
        /// </summary>
        [HttpPost]
        public bool SaveExpenseType(SdlExpenseType pExpenseType)
        {
            try
            {
                return pExpenseType.Save();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }

        #endregion

        #region Automate Correspondence

        /// <summary>
        /// The whole list of automate entries goes to AutomateCorrespondence in one call.
        /// </summary>
        [HttpPost]
        public bool SaveAutomateEntries(List<AutomateEntry> pAutomateEntries)
        {
            try
            {
                return AutomateCorrespondence.SaveAutomateEntries(pAutomateEntries);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }

        #endregion

        #region Verify Payment History

        /// <summary>
        /// The leading false argument is fixed, so every web verification request goes through the
        /// same branch of SdhDebtor.GetWebVerificationTransactions.
        /// </summary>
        [HttpPost]
        public List<VerifyTransactionsStruct> GetWebVerificationTransactions(TransactionsVerifyStruct pTransVerify)
        {
            try
            {
                return SdhDebtor.GetWebVerificationTransactions(false, pTransVerify);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }

        #endregion

        #region Currency

        /// <summary>
        /// The currency saves itself with the acting user, and its bool result is returned.
        /// </summary>
        [HttpPost]
        public bool SaveCurrency(SdhCurrency pCurrency, int pActiveUserID)
        {
            try
            {
                return pCurrency.Save(pActiveUserID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }

        /// <summary>
        /// The currency deletes itself with the acting user, and its bool result is returned.
        /// </summary>
        [HttpPost]
        public bool DeleteCurrency(SdhCurrency pCurrency, int pActiveUserID)
        {
            try
            {
                return pCurrency.Delete(pActiveUserID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }

        #endregion

        #region Auto Cancel Reservations

        /// <summary>
        /// The auto-cancel settings object saves itself, and its bool result is returned.
        /// </summary>
        [HttpPost]
        public bool SaveAutoCancelReservationsData(AutoCancelReservations pAutoCancelReservationData)
        {
            try
            {
                return pAutoCancelReservationData.Save();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }

        #endregion

        #region Venue Info
        /// <summary>
        /// This is to save the complete Venue Info
        /// </summary>
        [HttpPost]
        public bool SaveVenueInfo(SdlVenueInfo pVenueInfo)
        {
            try
            {
                // Only a successful save that targets the venue currently in the cache updates the
                // cache.
                var result = pVenueInfo.Save();
                // If the saved venue has the same VenueID as SdlCache.ActiveVenue, the cache entry
                // is replaced below.
                if (result && SdlCache.ActiveVenue.VenueID == pVenueInfo.VenueID)
                {
                    // The posted object itself becomes the cached venue, so later reads of
                    // SdlCache.ActiveVenue in this process return the values just saved.
                    SdlCache.ActiveVenue = pVenueInfo;
                }
                return result;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }

        [HttpPost]
        public bool InstallVenue(int pVenueID, string pVenueName, List<SetupDB.RoomType> pRoomTypes)
        {
            try
            {
                // A new SetupDB is created for each request, and Install is called with the venue
                // ID, name and room types.
                var Install = new SetupDB();
                return Install.Install(pVenueID, pVenueName, pRoomTypes);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }
        #endregion

        #region Web Check - In/Out

        /// <summary>
        /// The action takes the user ID first and the reservation IDs second, but SetWebChecked
        /// expects them in the opposite order, so they are swapped here.
        /// </summary>
        [HttpPost]
        public bool SetWebChecked2(int pActiveUserID, List<int> pResIDs)
        {
            try
            {
                return SdhReservation.SetWebChecked(pResIDs, pActiveUserID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }

        #endregion

        #region Debtors

        [HttpPost]
        public List<ResTrans> LoadDepositTransactions(SdhDebtor pDebtor, int pAccountID)
        {
            try
            {
                // Loading fills pDebtor.DepositTrans for the account instead of returning the
                // list, so the property is read on the next line.
                pDebtor.LoadDepositTransactions(pAccountID);
                // A null list is replaced with an empty one, so the client always receives a list.
                return pDebtor.DepositTrans ?? (new List<ResTrans>());
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex ;
            }
        }
        #endregion

        #region Invoice

        /// <summary>
        /// The invoice ID is passed separately from the posted invoice object, which then performs
        /// the void on itself.
        /// </summary>
        [HttpPost]
        public bool VoidInvoice(int pInvID, string pReason, int pActiveUserID, bool pCancelPosTrans, SdhInvoice pInvoice)
        {
            try
            {
                return pInvoice.VoidInvoice(pInvID, pReason, pActiveUserID, pCancelPosTrans);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }

        /// <summary>
        /// Loads through SdhInvoice, whereas GetTransactions above uses SdhTransaction for the same
        /// kind of ID list.
        /// </summary>
        [HttpPost]
        public List<SdhTransaction> GetTransactionList(List<int> pTranIDs)
        {
            try
            {
                return SdhInvoice.GetTransactionList(pTranIDs);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }

        #endregion

        /// <summary>
        /// Moves all the listed transactions to one POS tab in a single call and returns that
        /// call's bool.
        /// </summary>
        [HttpPost]
        public bool TransferTransactionToPOS(List<int> pTransactionIDs, int pPosTabID, int pActiveUserID)
        {
            try
            {
                return SdhTransaction.TransferTransToPOS(pTransactionIDs, pPosTabID, pActiveUserID);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }

        /// <summary>
        /// The previous remark text is passed along with the contact so that SdhReservation
        /// receives both the old and the new remarks.
        /// </summary>
        [HttpPost]
        public bool UpdateContactRemarks(SdlContact pContact, string pOldSpecReq)
        {
            try
            {
                return SdhReservation.UpdateContactRemarks(pContact, pOldSpecReq);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }

        /// <summary>
        /// The transaction amount arrives as an int and is passed on unchanged together with the
        /// invoice list to SdhTransaction.DoDebtorInvoiceAllocation.
        /// </summary>
        [HttpPost]
        public bool DoDebtorInvoiceAllocation(int pTransactionID, int pTranAmount, int pResID, int pActiveUserID, List<SdlUtils.PmsInvoice.Invoice> invoices)
        {
            try
            {
                return SdhTransaction.DoDebtorInvoiceAllocation(pTransactionID, pTranAmount, pResID, pActiveUserID, invoices);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.WebserviceDetailed);
                throw ex;
            }
        }

    }
}
