/*
 * Imports records from the first worksheet of an uploaded spreadsheet workbook: contacts with
 * optional reservations, accounts, products, or GL code mappings. Each import loads the bytes into
 * a ClosedXML workbook held in static fields. It copies a fixed-width cell range into a DataTable
 * of text through import, then walks the rows and reads fields by column position. Rows are
 * matched against or added to the SdlCache lists and saved one at a time; a failing row is logged
 * and skipped, so rows saved earlier stay saved. Contacts and accounts report success as a bool,
 * products return lists of added and existing items, and GL codes return rows merged with the
 * stored ones.
 */
using System;

using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.IO;



using SBase;
using SdlUtils;
using DatabaseHandlers;
using SdlUtils.Enums;
using SdlUtils.Structs;

using DatabaseHandlers.DatabaseInterface;

using ClosedXML.Excel;
using System.Data.OleDb;

namespace TorteBex.Database_Imports
{
    /// <summary>
    /// All members are static. The workbook, worksheet and product-result fields are shared by
    /// every call, and each import replaces them.
    /// </summary>
    public class ImportDatabaseActivities 
    {
        /// <summary>
        /// Workbook of the most recent import, replaced at the start of every import method.
        /// </summary>
        private static XLWorkbook mWorkBook;
        /// <summary>
        /// First worksheet of mWorkBook; every import reads only this sheet.
        /// </summary>
        private static IXLWorksheet mWorkSheet;

        /// <summary>
        /// Result of ImportProducts. Its two lists are recreated at the start of each call, so a
        /// caller that kept an earlier result holds lists the next call no longer touches.
        /// </summary>
        private static ImportedProductsStruct mProductList;

        private struct RevenueStruct
        {
            public int RevenueID;
            public DateTime RevenueDate;
            public decimal[] ConfirmedAmounts;
            public decimal[] ProvisionalAmounts;
        }

        #region Methods

        /// <summary>
        /// Routes an uploaded workbook to the contact or account importer according to
        /// pImportDocID. The extension test is case-sensitive, so a name ending in ".XLSX" returns
        /// false without being read. Both importers catch their own errors and return false, so the
        /// rethrow here mostly covers failures before dispatch, such as missing file data.
        /// </summary>
        public static bool PostImportedFile(SdlUtils.SdlAttachment.PostedFile pFile, ImportedDocTypes pImportDocID, int pActiveUserID)
        {
            bool vRetVal = false;
            try
            {
                // The stream wraps the posted bytes; the chosen importer opens the workbook from
                // it.
                Stream vInStream = new MemoryStream(pFile.Data);
                if (pFile.FileName.EndsWith(".xlsx") || pFile.FileName.EndsWith(".xls"))
                {

                    // Only contacts and accounts are handled here; products and GL codes have
                    // their own public methods, so any other document type leaves the result
                    // false.
                    switch (pImportDocID)
                    {

                        case ImportedDocTypes.Contacts:
                            vRetVal = importContacts(vInStream, pActiveUserID);
                            break;
                        case ImportedDocTypes.Accounts:
                            vRetVal = importCompanies(vInStream, pActiveUserID);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged first and then rethrown with its original stack trace,
                // so the caller sees the failure too.
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw;
            }
            return vRetVal;
        }

        /// <summary>
        /// Reads one contact per sheet row from columns 0 to 24 and saves it. A row that also
        /// carries arrival, departure and room name (columns 18 to 20) gets a reservation linked to
        /// the new contact. Returns true when at least one contact was saved. A missing last name,
        /// a failed title insert or a failed contact save adds false to the result list. A
        /// reservation failure is only logged, because the contact is already stored.
        /// </summary>
        private static bool importContacts(Stream pStream, int pActiveUserID)
        {
            try
            {
                // Opens the workbook from the posted bytes. If the sheet has no used rows,
                // LastRowUsed gives null, the next line throws, and the outer catch returns false.
                mWorkBook = new XLWorkbook(pStream);
                mWorkSheet = mWorkBook.Worksheets.Worksheet(1);
                int vLastRow = mWorkSheet.LastRowUsed().RowNumber();
                // The range runs from row 1 to the last used row across columns A to Y, so the
                // table has 25 columns indexed 0 to 24 and includes the sheet's first row.
                IXLRange vRange = mWorkSheet.Range(1, 1, vLastRow, 25);
                
                // Every cell arrives as text, so getValue below only has to turn null or DBNull
                // into an empty string.
                DataTable vClientTable = import(vRange);
                SdlContact vSdlContact;

                if (vClientTable != null)
                {
                    // Holds one entry per handled row: true for a saved contact, false for a
                    // skipped or failed one. Rows that throw outside the reservation block add
                    // nothing.
                    List<bool> vBoolList = new List<bool>();
                    for (int i = 0; i < vClientTable.Rows.Count; i++)
                    {
                        // Per-row try block: an exception on one row is logged, and the loop
                        // carries on with the next row.
                        try
                        {
                            //if not last name skip
                            if (string.IsNullOrEmpty(getValue(vClientTable.Rows[i].ItemArray[2])))
                            {
                                // Row numbers in the message count from 1 over the whole table,
                                // which includes the sheet's first row.
                                Utils.WriteLog(new System.Exception("Could not import contact " + (i + 1).ToString() + " of " + vClientTable.Rows.Count.ToString() + " -  No Last name specified"), Utils.LogType.Error);
                                vBoolList.Add(false);
                                continue;
                            }

                            // Built with ID -1 for a contact not yet stored. ContactID is read
                            // after Save to link the reservation.
                            vSdlContact = new SdlContact(-1);
                            string vTitle = "";
                            if (!string.IsNullOrEmpty(getValue(vClientTable.Rows[i].ItemArray[0]))) 
                            {
                                vTitle = getValue(vClientTable.Rows[i].ItemArray[0]);
                                // When the title lookup returns the venue's default title ID, the
                                // text is treated as an unknown title. A new SdlTitles row is
                                // inserted with the next sequence value, and the contact uses that
                                // new ID.
                                vSdlContact.TitleID = SdlContact.GetTitleID(vTitle);
                                if (vSdlContact.TitleID == SdlCache.ActiveVenue.DefaultTitleID)
                                {
                                    vSdlContact.TitleID = SdlSequence.GetNextValue("SdlTitles");
                                    // Values are formatted through the Utils and DatabaseHandler
                                    // helpers. The command runs on the venue's contact database
                                    // with a command timeout of 0.
                                    string vCmdStr = "INSERT INTO SdlTitles (TitleID,Name,IsActive) VALUES (" + 
                                                            Utils.SQLSetIdStr(vSdlContact.TitleID) + ", " + 
                                                            Utils.SQLString(vTitle,false) + ", " +
                                                            DatabaseHandler.SQLBoolean(true) + ")";

                                    using (IDatabase vDb = DatabaseHandler.GetDatabaseHandler(SdlCache.ActiveVenue.ContactDatabaseName))
                                    {
                                        vDb.CreateCommand(vCmdStr,null);
                                        vDb.SetCommandTimeout(0);

                                        // A negative affected-row count counts as failure. The row
                                        // is marked false and skipped, so no contact is saved for
                                        // it.
                                        if (vDb.ExecuteNonQuery() < 0)
                                        {
                                            Utils.WriteLog(new System.Exception("Could not insert title " + vTitle + " of " + vClientTable.Rows.Count.ToString()), Utils.LogType.Error);
                                            vBoolList.Add(false);
                                            continue;
                                        }
                                    }
                                }
                            }
                            else { vSdlContact.TitleID = SdlCache.ActiveVenue.DefaultTitleID; }

                            if (!string.IsNullOrEmpty(getValue(vClientTable.Rows[i].ItemArray[1])))
                            {
                                vSdlContact.Firstname = getValue(vClientTable.Rows[i].ItemArray[1]);
                            }

                            // Column 2 is known to be non-empty because of the check at the top of
                            // the loop, so Lastname is always set here.
                            if (!string.IsNullOrEmpty(getValue(vClientTable.Rows[i].ItemArray[2])))
                            {
                                vSdlContact.Lastname = getValue(vClientTable.Rows[i].ItemArray[2]);
                            }

                            // Columns 3 to 7 are copied as they are when non-empty: cell, home and
                            // work phone numbers, email address and comment.
                            if (!string.IsNullOrEmpty(getValue(vClientTable.Rows[i].ItemArray[3])))
                            {
                                vSdlContact.TelNumberCell = getValue(vClientTable.Rows[i].ItemArray[3]);
                            }
                            if (!string.IsNullOrEmpty(getValue(vClientTable.Rows[i].ItemArray[4])))
                            {
                                vSdlContact.TelNumberHome = getValue(vClientTable.Rows[i].ItemArray[4]);
                            }
                            if (!string.IsNullOrEmpty(getValue(vClientTable.Rows[i].ItemArray[5])))
                            {
                                vSdlContact.TelNumberWork = getValue(vClientTable.Rows[i].ItemArray[5]);
                            }
                            if (!string.IsNullOrEmpty(getValue(vClientTable.Rows[i].ItemArray[6])))
                            {
                                vSdlContact.EmailAddress = getValue(vClientTable.Rows[i].ItemArray[6]);
                            }
                            if (!string.IsNullOrEmpty(getValue(vClientTable.Rows[i].ItemArray[7])))
                            {
                                vSdlContact.Comment = getValue(vClientTable.Rows[i].ItemArray[7]);
                            }
                            if (!string.IsNullOrEmpty(getValue(vClientTable.Rows[i].ItemArray[8])))
                            {
                                // The postal address is built from columns 8 to 12, and each later
                                // non-empty column is appended after a CRLF. For example, column 8
                                // "Box 1" and column 9 "Town" give "Box 1\r\nTown".
                                vSdlContact.AddressPostalAddress = getValue(vClientTable.Rows[i].ItemArray[8]);
                            }
                            if (!string.IsNullOrEmpty(getValue(vClientTable.Rows[i].ItemArray[9])))
                            {
                                vSdlContact.AddressPostalAddress = vSdlContact.AddressPostalAddress + "\r\n" + getValue(vClientTable.Rows[i].ItemArray[9]);
                            }
                            if (!string.IsNullOrEmpty(getValue(vClientTable.Rows[i].ItemArray[10])))
                            {
                                vSdlContact.AddressPostalAddress = vSdlContact.AddressPostalAddress + "\r\n" + getValue(vClientTable.Rows[i].ItemArray[10]);
                            }
                            if (!string.IsNullOrEmpty(getValue(vClientTable.Rows[i].ItemArray[11])))
                            {
                                vSdlContact.AddressPostalAddress = vSdlContact.AddressPostalAddress + "\r\n" + getValue(vClientTable.Rows[i].ItemArray[11]);
                            }
                            if (!string.IsNullOrEmpty(getValue(vClientTable.Rows[i].ItemArray[12])))
                            {
                                vSdlContact.AddressPostalAddress = vSdlContact.AddressPostalAddress + "\r\n" + getValue(vClientTable.Rows[i].ItemArray[12]);
                            }
                            if (!string.IsNullOrEmpty(getValue(vClientTable.Rows[i].ItemArray[13])))
                            {
                                // The home address is built from columns 13 to 17, joined the same
                                // way as the postal lines.
                                vSdlContact.AddressHomeAddress = getValue(vClientTable.Rows[i].ItemArray[13]);
                            }
                            if (!string.IsNullOrEmpty(getValue(vClientTable.Rows[i].ItemArray[14])))
                            {
                                vSdlContact.AddressHomeAddress = vSdlContact.AddressHomeAddress + "\r\n" + getValue(vClientTable.Rows[i].ItemArray[14]);
                            }
                            if (!string.IsNullOrEmpty(getValue(vClientTable.Rows[i].ItemArray[15])))
                            {
                                vSdlContact.AddressHomeAddress = vSdlContact.AddressHomeAddress + "\r\n" + getValue(vClientTable.Rows[i].ItemArray[15]);
                            }
                            if (!string.IsNullOrEmpty(getValue(vClientTable.Rows[i].ItemArray[16])))
                            {
                                vSdlContact.AddressHomeAddress = vSdlContact.AddressHomeAddress + "\r\n" + getValue(vClientTable.Rows[i].ItemArray[16]);
                            }
                            if (!string.IsNullOrEmpty(getValue(vClientTable.Rows[i].ItemArray[17])))
                            {
                                vSdlContact.AddressHomeAddress = vSdlContact.AddressHomeAddress + "\r\n" + getValue(vClientTable.Rows[i].ItemArray[17]);
                            }

                            // Reservation work happens only after a successful save, because it
                            // needs the stored ContactID.
                            if (vSdlContact.Save(pActiveUserID))
                            {
                                vBoolList.Add(true);

                                // Arrival, departure and room name must all be present; if any one
                                // is missing, the contact gets no reservation.
                                if (!string.IsNullOrEmpty(getValue(vClientTable.Rows[i].ItemArray[18])) &&
                                    !string.IsNullOrEmpty(getValue(vClientTable.Rows[i].ItemArray[19])) &&
                                    !string.IsNullOrEmpty(getValue(vClientTable.Rows[i].ItemArray[20])))
                                {
                                    // Reservation errors, such as dates or counts that do not
                                    // parse, are caught here and logged. The contact has already
                                    // been counted as imported.
                                    try
                                    {
                                        SdhReservation vReservation = new SdhReservation();
                                        // getDateValue reads day-first text; the helper at the end
                                        // of the class lists the shapes it accepts.
                                        vReservation.DateArrival = getDateValue(vClientTable.Rows[i].ItemArray[18]);
                                        vReservation.DateDeparture = getDateValue(vClientTable.Rows[i].ItemArray[19]); 
                                        vReservation.AgentAsked = true;
                                        
                                        // Remarks hold the first name (if any), the last name and
                                        // the comment, separated by spaces, and are set only when
                                        // a comment exists. For example, First, Last and Comment
                                        // give "First Last Comment".
                                        if (!string.IsNullOrEmpty(vSdlContact.Comment))
                                        {
                                            vReservation.Remarks = (string.IsNullOrEmpty(vSdlContact.Firstname) == true ? "" : vSdlContact.Firstname + " ") + vSdlContact.Lastname + " " + vSdlContact.Comment;
                                        }

                                        // Dates are compared without their time, so departure must
                                        // fall at least one calendar day after arrival. The
                                        // continue goes to the next sheet row, and the saved
                                        // contact keeps no reservation.
                                        if (vReservation.DateDeparture.Date <= vReservation.DateArrival.Date)
                                        {
                                            Utils.WriteLog(new System.Exception("Could not import contact " + vSdlContact.Firstname + " " + vSdlContact.Lastname + " - Incorrect date format "), Utils.LogType.Error);
                                            continue;
                                        }

                                        string vRoomName = getValue(vClientTable.Rows[i].ItemArray[20]);
                                        // The room text is looked up through the cache. A
                                        // non-positive product ID means there was no match, and
                                        // the reservation is dropped with a log entry.
                                        vReservation.ProductID = SdlCache.GetProductID(vRoomName);
                                        if (vReservation.ProductID <= 0)
                                        {
                                            Utils.WriteLog(new System.Exception("Could not import reservation for contact : " + vSdlContact.Firstname + " " + vSdlContact.Lastname + "\n could not find room :" + vRoomName), Utils.LogType.Error);
                                            continue;
                                        }

                                        // If the product already has a reservation in the stay
                                        // period, the new one is flagged IsTempStorage rather than
                                        // rejected.
                                        vReservation.IsTempStorage = SdlCache.ActiveVenue.CountReservationsOnProduct(vReservation.DateArrival, vReservation.DateDeparture, "", "", vReservation.ProductID, vReservation.ReservationID) > 0;

                                        if (!string.IsNullOrEmpty(getValue(vClientTable.Rows[i].ItemArray[21])))
                                        {
                                            // Adults defaults to 1 when blank. short.Parse throws
                                            // on text such as "2 adults", and the reservation
                                            // catch logs it.
                                            vReservation.Adults = short.Parse(getValue(vClientTable.Rows[i].ItemArray[21]));
                                        }
                                        else { vReservation.Adults = 1; }

                                        if (!string.IsNullOrEmpty(getValue(vClientTable.Rows[i].ItemArray[22])))
                                        {
                                            // Child counts in columns 22 to 24 are set only when
                                            // present; blank columns keep the reservation's
                                            // default.
                                            vReservation.Child1 = short.Parse(getValue(vClientTable.Rows[i].ItemArray[22]));
                                        }
                                        if (!string.IsNullOrEmpty(getValue(vClientTable.Rows[i].ItemArray[23])))
                                        {
                                            vReservation.Child2 = short.Parse(getValue(vClientTable.Rows[i].ItemArray[23]));
                                        }
                                        if (!string.IsNullOrEmpty(getValue(vClientTable.Rows[i].ItemArray[24])))
                                        {
                                            vReservation.Child3 = short.Parse(getValue(vClientTable.Rows[i].ItemArray[24]));
                                        }

                                        vReservation.AddContact(vSdlContact.ContactID);

                                        // A failed reservation save is logged, but the row stays
                                        // counted as a successful contact.
                                        if (!vReservation.Save(pActiveUserID))
                                        {
                                            Utils.WriteLog(new System.Exception("Could not import reservation for contact : " + vSdlContact.Firstname + " " + vSdlContact.Lastname), Utils.LogType.Error);
                                        }
                                    }
                                    catch (Exception vEx)
                                    {
                                        // Logged without touching vBoolList, because true was
                                        // already added for this contact.
                                        Utils.WriteLog(vEx, Utils.LogType.Error);                                       
                                    }
                                }
                            }
                            else
                            {
                                Utils.WriteLog(new System.Exception("Could not import contact : " + vSdlContact.Firstname + " " + vSdlContact.Lastname), Utils.LogType.Error);
                                vBoolList.Add(false);
                            }
                        }
                        catch (Exception vEx)
                        {
                            // Errors caught here add no entry to vBoolList. They change the result
                            // only if no other row succeeded.
                            Utils.WriteLog(vEx, Utils.LogType.Error);
                        }
                    }

                    //At least one contact successfully added
                    return (vBoolList.Find(a => a == true));
                }
                else
                {
                    return false;
                }
            }
            catch (Exception vEx)
            {
                // Failures around the row loop, such as an unreadable workbook or an empty sheet,
                // end the import with false.
                Utils.WriteLog(vEx, Utils.LogType.Error);
                return false;
            }            
        }

        /// <summary>
        /// Creates one account per sheet row from columns 0 to 16 and returns true when at least
        /// one Save succeeded. Rows with an empty name in column 0 are skipped silently. Failed
        /// saves are simply not counted, and thrown errors are logged. An error while opening the
        /// workbook also leads to false, since vTotalAdded is still 0.
        /// </summary>
        private static bool importCompanies(Stream pStream, int pActiveUserID)
        {
            int vTotalAdded = 0;
            try
            {
                mWorkBook = new XLWorkbook(pStream);
                
                mWorkSheet = mWorkBook.Worksheets.Worksheet(1);
                int vLastRow = mWorkSheet.LastRowUsed().RowNumber();
                // 17 columns, A to Q, read back by index 0 to 16.
                IXLRange vRange = mWorkSheet.Range(1, 1, vLastRow, 17);
                DataTable vClientTable = import(vRange);
                int vTotalRows = vClientTable.Rows.Count;

                if (vClientTable != null)
                {                    
                    for (int i = 0; i < vClientTable.Rows.Count; i++)
                    {
                        try
                        {

                            // Column 0 holds the account name; without it the row is skipped
                            // without a log entry.
                            if (string.IsNullOrEmpty(getValue(vClientTable.Rows[i].ItemArray[0]))) 
                            {
                                continue;
                            }

                            SdlAccount vSdlAccount = new SdlAccount(-1);
                            vSdlAccount.accountTypeID = 3;
                            vSdlAccount.name = getValue(vClientTable.Rows[i].ItemArray[0]);

                            // Country columns 1, 7 and 12 are matched by exact, case-sensitive
                            // name against the cached country list, and the first match wins. An
                            // unmatched name leaves the ID at the value the new account already
                            // holds.
                            if (!string.IsNullOrEmpty(getValue(vClientTable.Rows[i].ItemArray[1])))
                            {
                                foreach (var vCountry in SdlCache.Countries)
                                {
                                    if (vCountry.Name == getValue(vClientTable.Rows[i].ItemArray[1]))
                                    {
                                        vSdlAccount.countryID = vCountry.ID;
                                        break;
                                    }
                                }
                            }

                            if (!string.IsNullOrEmpty(getValue(vClientTable.Rows[i].ItemArray[2])))
                            {
                                vSdlAccount.AccountNumber = getValue(vClientTable.Rows[i].ItemArray[2]);
                            }

                            // A VAT registration number also marks the account as taxed; without
                            // one, Taxed keeps its default.
                            if (!string.IsNullOrEmpty(getValue(vClientTable.Rows[i].ItemArray[3])))
                            {
                                vSdlAccount.VATRegNumber = getValue(vClientTable.Rows[i].ItemArray[3]);
                                vSdlAccount.Taxed = true;
                            }
                            if (!string.IsNullOrEmpty(getValue(vClientTable.Rows[i].ItemArray[4])))
                            {
                                vSdlAccount.telNo = getValue(vClientTable.Rows[i].ItemArray[4]);
                            }
                            if (!string.IsNullOrEmpty(getValue(vClientTable.Rows[i].ItemArray[5])))
                            {
                                vSdlAccount.faxNo = getValue(vClientTable.Rows[i].ItemArray[5]);
                            }
                            if (!string.IsNullOrEmpty(getValue(vClientTable.Rows[i].ItemArray[6])))
                            {
                                vSdlAccount.emailAddress = getValue(vClientTable.Rows[i].ItemArray[6]);
                            }                            

                            // The postal address uses country in column 7, then province, city,
                            // street address and code in columns 8 to 11.
                            if (!string.IsNullOrEmpty(getValue(vClientTable.Rows[i].ItemArray[7])))
                            {
                                foreach (var vCountry in SdlCache.Countries)
                                {
                                    if (vCountry.Name == getValue(vClientTable.Rows[i].ItemArray[7]))
                                    {
                                        vSdlAccount.AddressPostalCntryID = vCountry.ID;
                                        break;
                                    }
                                }                                
                            }
                            if (!string.IsNullOrEmpty(getValue(vClientTable.Rows[i].ItemArray[8])))
                            {
                                vSdlAccount.AddressPostalProv = getValue(vClientTable.Rows[i].ItemArray[8]);
                            }
                            if (!string.IsNullOrEmpty(getValue(vClientTable.Rows[i].ItemArray[9])))
                            {
                                vSdlAccount.AddressPostalCity = getValue(vClientTable.Rows[i].ItemArray[9]);
                            }
                            if (!string.IsNullOrEmpty(getValue(vClientTable.Rows[i].ItemArray[10])))
                            {
                                vSdlAccount.AddressPostalAddress = getValue(vClientTable.Rows[i].ItemArray[10]);
                            }
                            if (!string.IsNullOrEmpty(getValue(vClientTable.Rows[i].ItemArray[11])))
                            {
                                vSdlAccount.AddressPostalCode = getValue(vClientTable.Rows[i].ItemArray[11]);
                            }

                            // The work address mirrors the postal layout: country in column 12,
                            // then province, city, street address and code in columns 13 to 16.
                            if (!string.IsNullOrEmpty(getValue(vClientTable.Rows[i].ItemArray[12])))
                            {
                                foreach (var vCountry in SdlCache.Countries)
                                {
                                    if (vCountry.Name == getValue(vClientTable.Rows[i].ItemArray[12]))
                                    {
                                        vSdlAccount.AddressWorkCntryID = vCountry.ID;
                                        break;
                                    }
                                }
                            }
                            if (!string.IsNullOrEmpty(getValue(vClientTable.Rows[i].ItemArray[13])))
                            {
                                vSdlAccount.AddressWorkProv = getValue(vClientTable.Rows[i].ItemArray[13]);
                            }
                            if (!string.IsNullOrEmpty(getValue(vClientTable.Rows[i].ItemArray[14])))
                            {
                                vSdlAccount.AddressWorkCity = getValue(vClientTable.Rows[i].ItemArray[14]);
                            }
                            if (!string.IsNullOrEmpty(getValue(vClientTable.Rows[i].ItemArray[15])))
                            {
                                vSdlAccount.AddressWorkAddress = getValue(vClientTable.Rows[i].ItemArray[15]);
                            }
                            if (!string.IsNullOrEmpty(getValue(vClientTable.Rows[i].ItemArray[16])))
                            {
                                vSdlAccount.AddressWorkCode = getValue(vClientTable.Rows[i].ItemArray[16]);
                            }

                            object vRetObj;
                            // Only Save's boolean result decides the count; the out value is not
                            // read.
                            if (vSdlAccount.Save(pActiveUserID, out vRetObj))
                            {
                                vTotalAdded = vTotalAdded + 1;
                            }
                        }
                        catch (Exception vEx)
                        {
                            Utils.WriteLog(vEx, Utils.LogType.Error);
                        }                        
                    }
                }
            }
            catch (Exception vEx)
            {
                Utils.WriteLog(vEx, Utils.LogType.Error);
            }

            // True means at least one account was saved, not that every row was.
            if (vTotalAdded > 0) { return true; } else { return false; }
        }

        /// <summary>
        /// Creates products from sheet rows. New products go into AddedProducts, and rows whose
        /// name already exists go into ExistingProducts. Each row needs a product type (column 0)
        /// and a name (column 2). Missing types and sub categories are created as the rows are
        /// read, and the cache is reloaded so later rows find them. New sellable products are also
        /// added to the default rate name and given rates. The method returns the shared static
        /// struct.
        /// </summary>
        public static ImportedProductsStruct ImportProducts(SdlUtils.SdlAttachment.PostedFile pFile,ImportedDocTypes pImportDocID, int pActiveUserID)
        {
            // Fresh lists each call, so results from an earlier import are not mixed in.
            mProductList.AddedProducts = new List<SdhProduct>();
            mProductList.ExistingProducts = new List<SdhProduct>();

            // A name that does not end in .xlsx or .xls returns the two empty lists without
            // reading the data.
            if (!pFile.FileName.EndsWith(".xlsx") && !pFile.FileName.EndsWith(".xls")) { return mProductList; }            

            Stream vInStream = new MemoryStream(pFile.Data);

            try
            {
                mWorkBook = new XLWorkbook(vInStream);

                mWorkSheet = mWorkBook.Worksheets.Worksheet(1);
                int vLastRow = mWorkSheet.LastRowUsed().RowNumber();
                // 15 columns, A to O, read back by index 0 to 14.
                IXLRange vRange = mWorkSheet.Range(1, 1, vLastRow, 15);
                DataTable vProductTable = import(vRange);

                if (vProductTable != null)
                {
                    for (int i = 0; i < vProductTable.Rows.Count; i++)
                    {
                        try 
                        {
                            // Rows that lack a type name or a product name are skipped without a
                            // log entry. Because of these two checks, the later emptiness tests on
                            // columns 0 and 2 always pass.
                            if (string.IsNullOrEmpty(getValue(vProductTable.Rows[i].ItemArray[0])))
                            {
                                continue;
                            }

                            if (string.IsNullOrEmpty(getValue(vProductTable.Rows[i].ItemArray[2])))
                            {
                                continue;
                            }

                            // Columns read: 0 type, 1 sub category, 2 name, 3 description, 4 sales
                            // price, 5 cost price, 6 sales flag, 7 purchase flag, 8 issue flag, 9
                            // stock, 10 recipe, 11 bulk, 12 measure type, 13 volume or weight
                            // name, 14 barcode.
                            SubCategory vSdlSubCat = new SubCategory();
                            SdhProduct vNewProduct = new SdhProduct();
                            SdhProductType vSdlProductType = new SdhProductType();

                            if (!string.IsNullOrEmpty(getValue(vProductTable.Rows[i].ItemArray[0])))
                            {
                                //get details of product type
                                vSdlProductType.Name = getValue(vProductTable.Rows[i].ItemArray[0]);
                                vSdlProductType.Description = vSdlProductType.Name;
                                bool vFound = false;

                                if (SdlCache.ProductTypes != null)
                                {
                                    foreach (var vProdType in SdlCache.ProductTypes)
                                    {
                                        // Type names are compared trimmed and case-insensitively,
                                        // so " drinks " matches "Drinks".
                                        if (string.Compare(vProdType.Name.Trim(), vSdlProductType.Name.Trim(), true) == 0)
                                        {
                                            vFound = true;
                                            vSdlProductType.ProductTypeID = vProdType.ProductTypeID;
                                            break;
                                        }
                                    }
                                }

                                // An unknown type is saved for the active venue, and the whole
                                // cached list is reloaded so later rows find it by name. If the
                                // save fails, the entire row is skipped.
                                if (!vFound)
                                {
                                    vSdlProductType.ProductTypeID = -1;
                                    vSdlProductType.VenueID = SdlCache.ActiveVenue.VenueID;
                                    if (vSdlProductType.Save())
                                    {
                                        SdlCache.ProductTypes = SdhProductTypes.LoadAll();
                                    }
                                    else { continue; }
                                }
                                // Column 1 is optional; when it is blank, the sub category object
                                // keeps its constructed values.
                                if (!string.IsNullOrEmpty(getValue(vProductTable.Rows[i].ItemArray[1])))
                                {
                                    vSdlSubCat.Name = getValue(vProductTable.Rows[i].ItemArray[1]);
                                    vSdlSubCat.Description = vSdlSubCat.Name;
                                    vFound = false;

                                    if (SdlCache.SubCategories != null)
                                    {
                                        foreach (var vProdSubCategory in SdlCache.SubCategories)
                                        {
                                            // Sub category names are compared the same way as type
                                            // names. A same-named entry under the row's type
                                            // supplies its ID and ends the search. A same-named
                                            // entry under another type sets vFound but leaves the
                                            // ID at -1, and the search goes on in case a later
                                            // entry matches the type.
                                            if (string.Compare(vProdSubCategory.Name.Trim(), vSdlSubCat.Name.Trim(), true) == 0)
                                            {
                                                vFound = true;
                                                if (vProdSubCategory.ProductTypeID == vSdlProductType.ProductTypeID)
                                                {
                                                    vSdlSubCat.SubCategoryID = vProdSubCategory.SubCategoryID;
                                                    break;
                                                }
                                                else { vSdlSubCat.SubCategoryID = -1; }
                                            }
                                        }
                                    }

                                    // Only a name found nowhere creates a new sub category. It is
                                    // saved under the row's type, and the cached list is reloaded.
                                    if (!vFound)
                                    {
                                        vSdlSubCat.SubCategoryID = -1;
                                        vSdlSubCat.ProductTypeID = vSdlProductType.ProductTypeID;
                                        vSdlSubCat.Save();
                                        SdlCache.SubCategories = SubCategories.LoadAll();
                                        
                                    }
                                }

                                // The product takes whichever sub category ID the steps above
                                // left, which can be -1 when the name exists only under another
                                // type.
                                vNewProduct.SubCategoryID = vSdlSubCat.SubCategoryID;
                                vNewProduct.ProductTypeID = vSdlProductType.ProductTypeID;

                                if (!string.IsNullOrEmpty(getValue(vProductTable.Rows[i].ItemArray[2])))
                                {
                                    vNewProduct.Name = getValue(vProductTable.Rows[i].ItemArray[2]);
                                    
                                    // A blank description in column 3 falls back to the product
                                    // name.
                                    if (string.IsNullOrEmpty(getValue(vProductTable.Rows[i].ItemArray[3])))
                                    {
                                        vNewProduct.Description = vNewProduct.Name;
                                    }
                                    else
                                    {
                                        vNewProduct.Description = getValue(vProductTable.Rows[i].ItemArray[3]);
                                    }

                                    // The duplicate check compares trimmed, case-insensitive names
                                    // across all cached products, regardless of type or sub
                                    // category.
                                    vFound = false;
                                    if (SdlCache.Products != null)
                                    {
                                        foreach (var vProduct in SdlCache.Products)
                                        {
                                            if (string.Compare(vProduct.Name.Trim(), vNewProduct.Name.Trim(), true) == 0)
                                            {
                                                vFound = true;
                                                break;
                                            }
                                        }
                                    }

                                    if (!vFound)
                                    {
                                        // The parsed values start at zero, false or empty.
                                        // decimal.TryParse leaves 0 when the text does not parse,
                                        // so a price of "abc" becomes 0.
                                        decimal vSalesPrice = 0;
                                        decimal vCostPrice = 0; 
                                        bool vIsSalable = false;
                                        bool vIsIssuable = false;
                                        bool vIsStock = false;
                                        bool vIsRecipe = false;
                                        bool vIsBulk = false;
                                        string vMeasureType = string.Empty;
                                        string vVolWeight = string.Empty;
                                        string vBarcode = string.Empty;

                                        decimal.TryParse(getValue(vProductTable.Rows[i].ItemArray[4]), out vSalesPrice);
                                        decimal.TryParse(getValue(vProductTable.Rows[i].ItemArray[5]), out vCostPrice);
                                        // Flag columns 6 to 11 count as set when they hold any
                                        // non-blank text, so "x", "yes" and even "no" all read as
                                        // true.
                                        vIsSalable = !string.IsNullOrEmpty(getValue(vProductTable.Rows[i].ItemArray[6]).Trim());
                                        bool vIsIssued = !string.IsNullOrEmpty(getValue(vProductTable.Rows[i].ItemArray[7]).Trim());
                                        vIsIssuable = !string.IsNullOrEmpty(getValue(vProductTable.Rows[i].ItemArray[8]).Trim());
                                        vIsStock = !string.IsNullOrEmpty(getValue(vProductTable.Rows[i].ItemArray[9]).Trim());
                                        vIsRecipe = !string.IsNullOrEmpty(getValue(vProductTable.Rows[i].ItemArray[10]).Trim());
                                        vIsBulk = !string.IsNullOrEmpty(getValue(vProductTable.Rows[i].ItemArray[11]).Trim());
                                        // The measure type is uppercased so that "v" and "V"
                                        // behave the same. Column 13 is compared against entry
                                        // names exactly as written, apart from trimming.
                                        vMeasureType = getValue(vProductTable.Rows[i].ItemArray[12]).Trim().ToUpper();
                                        vVolWeight = getValue(vProductTable.Rows[i].ItemArray[13]).Trim();
                                        vBarcode = getValue(vProductTable.Rows[i].ItemArray[14]);

                                        // NeverSold is the inverse of the sales flag. The sales
                                        // price is applied only to sellable products, so a
                                        // non-sellable row's price column is ignored.
                                        vNewProduct.NeverSold = !vIsSalable;
                                        if (vIsSalable)
                                        {
                                            vNewProduct.Price = vSalesPrice;
                                        }

                                        // The purchase flag in column 7 makes the product
                                        // purchasable and applies the cost price; otherwise the
                                        // cost column is ignored.
                                        if (vIsIssued)
                                        {
                                            vNewProduct.CanBePurchased = true;
                                            vNewProduct.CostPrice = vCostPrice;
                                        }

                                        // This only switches NeverIssued off; a blank column
                                        // leaves the product's default.
                                        if (vIsIssuable)
                                        {
                                            vNewProduct.NeverIssued = false;
                                        }

                                        // Stock wins over recipe: a stock row sets IsRecipe to
                                        // false, and the recipe block below requires the stock
                                        // flag to be off. For example, marking both columns 9 and
                                        // 10 gives a stock item that is not a recipe, with a
                                        // reorder level of 0.
                                        if (vIsStock)
                                        {
                                            vNewProduct.IsStockItem = true;
                                            vNewProduct.ReOrderLevel = 0;
                                            vNewProduct.IsRecipe = false;
                                        }

                                        // A recipe is neither stocked, purchasable nor bulk, even
                                        // when column 7 or 11 was marked.
                                        if (vIsRecipe && !vIsStock)
                                        {
                                            vNewProduct.IsRecipe = true;
                                            vNewProduct.IsStockItem = false;
                                            vNewProduct.CanBePurchased = false;
                                            vNewProduct.IsBulkProduct = false;
                                        }

                                        // Bulk needs a measure type and neither the sales nor the
                                        // recipe flag. It forces the product to be purchasable and
                                        // never sold, and issuable only when it is also stocked.
                                        // Bulk with stock gives NeverIssued false; bulk alone
                                        // gives true.
                                        if (vIsBulk && !string.IsNullOrEmpty(vMeasureType) && !vIsSalable && !vIsRecipe)
                                        {
                                            vNewProduct.IsBulkProduct = true;
                                            vNewProduct.CanBePurchased = true;
                                            vNewProduct.NeverSold = true;
                                            vNewProduct.NeverIssued = vIsStock ? false : true;
                                        }

                                        if (!string.IsNullOrEmpty(vMeasureType))
                                        {
                                            int vMeasureTypeID = -1;
                                            int vMeasureID = -1;
                                            int vMultiplyBy = 0;
                                            // A type containing "V" means volume; otherwise a "W"
                                            // means weight. "V" is tested first, so text holding
                                            // both letters counts as volume.
                                            if (vMeasureType.Contains("V"))
                                            {
                                                vMeasureTypeID = (int)MeasurementTypes.Volume;
                                                foreach (var vVol in SdlCache.ProductVolumes)
                                                {
                                                    // Entry choice: bulk products take the entry named
                                                    // "Unspecified". Other products take the entry named
                                                    // in column 13, or the first entry in the cached
                                                    // list when that column is blank.
                                                    if (vIsBulk && vVol.Name == "Unspecified")
                                                    {
                                                        vMeasureID = vVol.VolumeID;
                                                        vMultiplyBy = vVol.AmountInML;
                                                        break;
                                                    }
                                                    else if (!vIsBulk)
                                                    {
                                                        if (string.IsNullOrEmpty(vVolWeight))
                                                        {
                                                            vMeasureID = vVol.VolumeID;
                                                            vMultiplyBy = vVol.AmountInML;
                                                            break;
                                                        }
                                                        else if (vVol.Name ==  vVolWeight)
                                                        {
                                                            vMeasureID = vVol.VolumeID;
                                                            vMultiplyBy = vVol.AmountInML;
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                            else if (vMeasureType.Contains("W"))
                                            {
                                                vMeasureTypeID = (int)MeasurementTypes.Weight;
                                                // Weight entries are chosen by the same rules as
                                                // volume entries, using the WeightID and AmountInMG
                                                // values.
                                                foreach (var vVol in SdlCache.ProductWeights)
                                                {
                                                    if (vIsBulk && vVol.Name == "Unspecified")
                                                    {
                                                        vMeasureID = vVol.WeightID;
                                                        vMultiplyBy = vVol.AmountInMG;
                                                        break;
                                                    }
                                                    else if (!vIsBulk)
                                                    {
                                                        if (string.IsNullOrEmpty(vVolWeight))
                                                        {
                                                            vMeasureID = vVol.WeightID;
                                                            vMultiplyBy = vVol.AmountInMG;
                                                            break;
                                                        }
                                                        else if (vVol.Name == vVolWeight)
                                                        {
                                                            vMeasureID = vVol.WeightID;
                                                            vMultiplyBy = vVol.AmountInMG;
                                                            break;
                                                        }
                                                    }
                                                }
                                            }

                                            // If no entry matched, vMeasureID stays -1 and the
                                            // product gets no measurement. Otherwise SalesQuantity
                                            // takes the entry's amount, for example 750 for an
                                            // entry of 750 ml.
                                            if ((vMeasureTypeID > 0) && (vMeasureID > 0))
                                            {
                                                vNewProduct.SalesQuantity = vMultiplyBy;
                                                vNewProduct.MeasurementTypeID = vMeasureTypeID;
                                                vNewProduct.MeasurementID = vMeasureID;
                                            }
                                        }

                                        if (!string.IsNullOrEmpty(vBarcode))
                                        {
                                            vNewProduct.BarCode = vBarcode;
                                        }

                                        // Both a successful save and a positive ProductID are
                                        // required before the rate work and before the product
                                        // joins the added list.
                                        if (vNewProduct.Save() && vNewProduct.ProductID > 0)
                                        {
                                            // Sellable products join the venue's default rate
                                            // name, or the first rate name when the default is not
                                            // in the list. That rate name is saved only when the
                                            // product was not already on it.
                                            if (!vNewProduct.NeverSold)
                                            {
                                                if (SdlCache.RateNames != null)
                                                {
                                                    SdhRateName vDefaultRateName = SdlCache.RateNames.Find(a => a.RateNameID == SdlCache.ActiveVenue.DefaultRateNameID)
                                                                                    ?? SdlCache.RateNames.First();
                                                    if (!vDefaultRateName.ProductIDs.Contains(vNewProduct.ProductID))
                                                    {
                                                        vDefaultRateName.ProductIDs.Add(vNewProduct.ProductID);
                                                        vDefaultRateName.Save();
                                                    }
                                                }

                                                // Rate rows are then added under the default rate
                                                // name at the product's price. This step runs even
                                                // when RateNames is null.
                                                SdhMonthRates vMonthRate = new SdhMonthRates();
                                                vMonthRate.AddNewProductRates(vNewProduct.ProductID, -1, SdlCache.ActiveVenue.DefaultRateNameID, 12, vNewProduct.Price);
                                            }
                                            // The product cache is reloaded so that duplicate
                                            // checks on later rows of the same sheet see this
                                            // product.
                                            SdlCache.Products = SdhProducts.LoadAll(false);

                                            mProductList.AddedProducts.Add(vNewProduct);
                                        }
                                    }
                                    else
                                    {
                                        // For an existing product the caller receives this unsaved
                                        // object, which holds the row's name, description and type
                                        // and sub category IDs.
                                        mProductList.ExistingProducts.Add(vNewProduct);
                                    }
                                }
                            }
                        }
                        catch (Exception vEx)
                        {
                            // A row error is logged, and the loop moves on to the next row.
                            Utils.WriteLog(vEx, Utils.LogType.Error);
                        }
                    }
                }
            }
            catch (Exception vEx)
            {
                // An error while opening the workbook leaves both lists empty; a later error
                // leaves whatever rows were already added.
                Utils.WriteLog(vEx, Utils.LogType.Error);
            }

            // The struct is returned by value, but the lists inside it are the same objects the
            // static field holds.
            return mProductList;
        }

        /// <summary>
        /// Reads GL code mappings from the first worksheet; the first row is a header.
        /// Columns:
        /// 1) Lordalia Code: name of the product, levy, payment type, expense type, product type or sub category;
        ///    products, product types and sub categories may carry a "(Purchases)" suffix;
        /// 2) GL Account;
        /// 3) GL Description;
        /// 4) GL Account Type;
        /// 5) GL Type [see GlCodeType].
        /// 
        /// GL Type values
        /// 1) Products;
        /// 2) Levies;
        /// 3) Payment Types;
        /// 4) Expense Types;
        /// 5) Products by Product Types;
        /// 6) Products by Sub Categories.
        /// 
        /// Existing GL code rows that the sheet does not mention are kept.
        /// </summary>
        public static SdlGLCodesWeb ImportGLCodes(SdlUtils.SdlAttachment.PostedFile pFile)
        {
            // Starts from an object built with a null account list; its TableData is treated as
            // the stored rows and merged in at the end.
            SdlGLCodesWeb vCodesWeb = new SdlGLCodesWeb((List<SdlGLCodesWeb.Account>)null);
            List<SdlGLCodesWeb.GLCodesTableRow> vRows = new List<SdlGLCodesWeb.GLCodesTableRow>();
            try
            {
                // The stream is closed once the workbook has loaded. The workbook keeps what it
                // read, so later sheet access works without the stream.
                using (Stream vInStream = new MemoryStream(pFile.Data))
                {
                    mWorkBook = new XLWorkbook(vInStream);
                }

                mWorkSheet = mWorkBook.Worksheets.Worksheet(1);
                int vLastRow = mWorkSheet.LastRowUsed().RowNumber();
                // 14 columns are read, though only the first five are used.
                IXLRange vRange = mWorkSheet.Range(1, 1, vLastRow, 14);
                DataTable vGLAccountTable = import(vRange);

                if (vGLAccountTable != null)
                {
                    // The lookup lists are loaded once, before the loop, and are shared by every
                    // row.
                    List<SdhProduct> vProducts = SdhProducts.LoadAll(true);
                    List<LevyInfo> vLevies = SdhLevies.LoadAll(true);
                    List<SdlExpenseType> vExpenseTypes = SdlExpenseTypes.LoadAll(true);
                    List<SdlPaymentType> vPaymentTypes = SdlPaymentTypes.LoadAll(true);

                    // The loop starts at 1 to skip the header in the sheet's first row. Messages
                    // report i against Rows.Count - 1, so the first data row shows as 1 of N.
                    for (int i = 1; i < vGLAccountTable.Rows.Count; i++)
                    {
                        try
                        {
                            string vLordaliaCode;
                            // A DBNull cell turns into "" through ToString, so the emptiness check
                            // below catches blank cells as well as null ones.
                            if (vGLAccountTable.Rows[i].ItemArray[0] != null)
                            {
                                vLordaliaCode = vGLAccountTable.Rows[i].ItemArray[0].ToString();
                            }
                            else
                            {
                                vLordaliaCode = "";
                            }

                            if (string.IsNullOrEmpty(vLordaliaCode))
                            {
                                Utils.WriteLog(new System.Exception("Could not import GlCode " + i.ToString() + " of " + (vGLAccountTable.Rows.Count - 1).ToString() + " -  No Lordalia Code specified"), Utils.LogType.Error);
                                continue;
                            }

                            string vGlAccount = (vGLAccountTable.Rows[i].ItemArray[1] == null ? "" : vGLAccountTable.Rows[i].ItemArray[1].ToString()).Trim();
                            string vGlAccountDScription = (vGLAccountTable.Rows[i].ItemArray[2] == null ? "" : vGLAccountTable.Rows[i].ItemArray[2].ToString()).Trim();
                            string vGLAccountType = (vGLAccountTable.Rows[i].ItemArray[3] == null ? string.Empty : vGLAccountTable.Rows[i].ItemArray[3].ToString()).Trim();
                            // Column 4 holds the GL type number. Text that is not an integer
                            // throws, and the row's catch logs it. A number that matches no case
                            // adds nothing.
                            int vGLType = vGLAccountTable.Rows[i].ItemArray[4] == null ? -1 : Convert.ToInt32(vGLAccountTable.Rows[i].ItemArray[4]);
                            // The "(Purchases)" marker selects the purchases side for products,
                            // product types and sub categories. Levies, payment types and expense
                            // types match on the full text, marker included.
                            bool vIsPurchases = vLordaliaCode.Contains("(Purchases)");
                            SdlGLCodesWeb.GLCodesTableRow vCodeInfo;

                            switch (vGLType)
                            {
                                case ((int)SdlUtils.Enums.Enums.GlCodeType.Product):
                                    {
                                        // The marker is removed and the name trimmed before an
                                        // exact match. Sales side: a product with transactions, or
                                        // one that is active and sold. Purchases side: an ID of at
                                        // least 1000, and either purchased or active and
                                        // purchasable. For example, "Wine (Purchases)" looks for a
                                        // product named "Wine" on the purchases side.
                                        string vProductName = (vIsPurchases ? vLordaliaCode.Replace("(Purchases)", string.Empty) : vLordaliaCode).Trim();
                                        SdhProduct vProduct = vProducts.Find(P => P.Name == vProductName &&
                                            ((!vIsPurchases && (P.TransExist || P.IsActive && !P.NeverSold)) ||
                                             (vIsPurchases && P.ProductID >= 1000 && (P.Purchased || P.IsActive && P.CanBePurchased))));

                                        // Unmatched products are skipped without a log entry,
                                        // unlike the other code types.
                                        if (vProduct == null || vProduct.ProductID <= 0)
                                        {
                                            continue;
                                        }

                                        // GetCodeInfo takes one ID per kind of code in fixed
                                        // argument positions, with -1 in the others. A product's
                                        // ID goes in the fifth slot for purchases and in the first
                                        // slot for sales.
                                        if (vIsPurchases)
                                        {
                                            vCodeInfo = vCodesWeb.GetCodeInfo(-1, -1, -1, -1, vProduct.ProductID, -1, -1, -1, -1);
                                        }
                                        else
                                        {
                                            vCodeInfo = vCodesWeb.GetCodeInfo(vProduct.ProductID, -1, -1, -1, -1, -1, -1, -1, -1);
                                        }
                                        vCodeInfo.GLAccount = vGlAccount;
                                        vCodeInfo.GLAccountDescription = vGlAccountDScription;
                                        vCodeInfo.GLAccountType = vGLAccountType;
                                        // Name keeps the full text from the sheet, marker
                                        // included.
                                        vCodeInfo.Name = vLordaliaCode;
                                        vCodeInfo.GLType = vGLType;
                                        vCodeInfo.ID = vProduct.ProductID;
                                        vCodeInfo.ProductTypeName = SdhProducts.GetProductTypeName(vProduct.ProductID);
                                        // RowFilter groups the rows: 5 for product purchases, 1
                                        // when IsNonAccommodation is false, and 2 when it is true.
                                        if (vIsPurchases)
                                        {
                                            vCodeInfo.RowFilter = 5;
                                        }
                                        else if (!SdlCache.IsNonAccommodation(vProduct.ProductID))
                                        {
                                            vCodeInfo.RowFilter = 1;
                                        }
                                        else
                                        {
                                            vCodeInfo.RowFilter = 2;
                                        }

                                        // false: a row counts as a duplicate when its GLType and
                                        // ID match, whatever its RowFilter.
                                        addCodeRow(vRows, vCodeInfo, false);
                                    }
                                    break;
                                case ((int)SdlUtils.Enums.Enums.GlCodeType.Levy):
                                    {
                                        // Levies are matched by exact name and must be active or
                                        // have transactions; only the ID is tested afterwards.
                                        LevyInfo vLevy = vLevies.Find(L => L.mName == vLordaliaCode && (L.mIsActive || L.mTransExist));
                                        if (vLevy.mLevyID <= 0)
                                        {
                                            Utils.WriteLog(new System.Exception("Could not import GlCode " + i.ToString() + " of " + (vGLAccountTable.Rows.Count - 1).ToString() + " -  No Levy found matching name - " + vLordaliaCode), Utils.LogType.Error);
                                            continue;
                                        }

                                        // The levy ID takes the fourth slot, and levy rows use
                                        // RowFilter 2.
                                        vCodeInfo = vCodesWeb.GetCodeInfo(-1, -1, -1, vLevy.mLevyID, -1, -1, -1, -1, -1);
                                        vCodeInfo.GLAccount = vGlAccount;
                                        vCodeInfo.GLAccountDescription = vGlAccountDScription;
                                        vCodeInfo.GLAccountType = vGLAccountType;
                                        vCodeInfo.Name = vLordaliaCode;
                                        vCodeInfo.GLType = vGLType;
                                        vCodeInfo.ID = vLevy.mLevyID;
                                        vCodeInfo.RowFilter = 2;

                                        addCodeRow(vRows, vCodeInfo, false);
                                    }
                                    break;
                                case ((int)SdlUtils.Enums.Enums.GlCodeType.PaymentType):
                                    {
                                        // Payment types are matched by exact name and must be
                                        // active or have transactions. Their ID takes the second
                                        // slot, and their rows use RowFilter 3.
                                        SdlPaymentType vPaymentType = vPaymentTypes.Find(P => P.Name == vLordaliaCode && (P.IsActive || P.TransExist));
                                        if (vPaymentType == null || vPaymentType.PaymentTypeID <= 0)
                                        {
                                            Utils.WriteLog(new System.Exception("Could not import GlCode " + i.ToString() + " of " + (vGLAccountTable.Rows.Count - 1).ToString() + " -  No PaymentType found matching name - " + vLordaliaCode), Utils.LogType.Error);
                                            continue;
                                        }

                                        vCodeInfo = vCodesWeb.GetCodeInfo(-1, vPaymentType.PaymentTypeID, -1, -1, -1, -1, -1, -1, -1);
                                        vCodeInfo.GLAccount = vGlAccount;
                                        vCodeInfo.GLAccountDescription = vGlAccountDScription;
                                        vCodeInfo.GLAccountType = vGLAccountType;
                                        vCodeInfo.Name = vLordaliaCode;
                                        vCodeInfo.GLType = vGLType;
                                        vCodeInfo.ID = vPaymentType.PaymentTypeID;
                                        vCodeInfo.RowFilter = 3;

                                        addCodeRow(vRows, vCodeInfo, false);
                                    }
                                    break;
                                case ((int)SdlUtils.Enums.Enums.GlCodeType.ExpenseType):
                                    {
                                        // Expense types follow the payment-type rules. Their ID
                                        // takes the third slot, and their rows use RowFilter 4.
                                        SdlExpenseType vExpense = vExpenseTypes.Find(E => E.Name == vLordaliaCode && (E.IsActive || E.TransExist));
                                        if (vExpense == null || vExpense.ExpenseTypeID <= 0)
                                        {
                                            Utils.WriteLog(new System.Exception("Could not import GlCode " + i.ToString() + " of " + (vGLAccountTable.Rows.Count - 1).ToString() + " -  No ExpenseType found matching name - " + vLordaliaCode), Utils.LogType.Error);
                                            continue;
                                        }

                                        vCodeInfo = vCodesWeb.GetCodeInfo(-1, -1, vExpense.ExpenseTypeID, -1, -1, -1, -1, -1, -1);
                                        vCodeInfo.GLAccount = vGlAccount;
                                        vCodeInfo.GLAccountDescription = vGlAccountDScription;
                                        vCodeInfo.GLAccountType = vGLAccountType;
                                        vCodeInfo.Name = vLordaliaCode;
                                        vCodeInfo.GLType = vGLType;
                                        vCodeInfo.ID = vExpense.ExpenseTypeID;
                                        vCodeInfo.RowFilter = 4;

                                        addCodeRow(vRows, vCodeInfo, false);
                                    }
                                    break;
                                case ((int)SdlUtils.Enums.Enums.GlCodeType.ProductsByProductType):
                                    {
                                        // The type must exist in the cache under that exact name
                                        // and have at least one product on the chosen side. The
                                        // sales and purchases rules are the same as for products,
                                        // except that the active branch also requires the type
                                        // itself to be active. A type whose products are all
                                        // unsold and have no transactions is not found.
                                        string vProductTypeName = vIsPurchases ? vLordaliaCode.Replace("(Purchases)", string.Empty).Trim() : vLordaliaCode;
                                        SdhProductType vProductType = SdlCache.ProductTypes.Find(E => E.Name == vProductTypeName &&
                                            (vIsPurchases
                                                ? vProducts.Any(P => P.ProductTypeID == E.ProductTypeID && P.ProductID >= 1000 && (P.Purchased || E.IsActive && P.IsActive && P.CanBePurchased))
                                                : vProducts.Any(P => P.ProductTypeID == E.ProductTypeID && (P.TransExist || E.IsActive && P.IsActive && !P.NeverSold))));

                                        if (vProductType == null || vProductType.ProductTypeID <= 0)
                                        {
                                            Utils.WriteLog(new System.Exception("Could not import GlCode " + i.ToString() + " of " + (vGLAccountTable.Rows.Count - 1).ToString() + " -  No ProductType found matching name - " + vProductTypeName), Utils.LogType.Error);
                                            continue;
                                        }

                                        // Purchases use the eighth slot with RowFilter 8. Sales
                                        // use the sixth slot, with RowFilter 7 when
                                        // IsTypeNonAccommodation is false and 6 when it is true.
                                        if (vIsPurchases)
                                        {
                                            vCodeInfo = vCodesWeb.GetCodeInfo(-1, -1, -1, -1, -1, -1, -1, vProductType.ProductTypeID, -1);
                                        }
                                        else
                                        {
                                            vCodeInfo = vCodesWeb.GetCodeInfo(-1, -1, -1, -1, -1, vProductType.ProductTypeID, -1, -1, -1);
                                        }
                                        vCodeInfo.GLAccount = vGlAccount;
                                        vCodeInfo.GLAccountDescription = vGlAccountDScription;
                                        vCodeInfo.GLAccountType = vGLAccountType;
                                        vCodeInfo.Name = vLordaliaCode;
                                        vCodeInfo.GLType = vGLType;
                                        vCodeInfo.ID = vProductType.ProductTypeID;
                                        if (vIsPurchases)
                                        {
                                            vCodeInfo.RowFilter = 8;
                                        }
                                        else if (!SdlCache.IsTypeNonAccommodation(vProductType.ProductTypeID))
                                        {
                                            vCodeInfo.RowFilter = 7;
                                        }
                                        else
                                        {
                                            vCodeInfo.RowFilter = 6;
                                        }

                                        // true: the same type can appear once as sales and once as
                                        // purchases, because the two rows have different RowFilter
                                        // values.
                                        addCodeRow(vRows, vCodeInfo, true);
                                    }
                                    break;
                                case ((int)SdlUtils.Enums.Enums.GlCodeType.ProductsBySubCategory):
                                    {
                                        // Sub categories follow the product-type rules, matched by
                                        // name and by the products' SubCategoryID.
                                        string vSubCategoryName = (vIsPurchases ? vLordaliaCode.Replace("(Purchases)", string.Empty) : vLordaliaCode).Trim();
                                        SubCategory vSubCategory = SdlCache.SubCategories.Find(E => E.Name == vSubCategoryName &&
                                            (vIsPurchases
                                                ? vProducts.Any(P => P.SubCategoryID == E.SubCategoryID && P.ProductID >= 1000 && (P.Purchased || E.IsActive && P.IsActive && P.CanBePurchased))
                                                : vProducts.Any(P => P.SubCategoryID == E.SubCategoryID && (P.TransExist || E.IsActive && P.IsActive && !P.NeverSold))));

                                        if (vSubCategory == null || vSubCategory.SubCategoryID <= 0)
                                        {
                                            Utils.WriteLog(new System.Exception("Could not import GlCode " + i.ToString() + " of " + (vGLAccountTable.Rows.Count - 1).ToString() + " -  No SubCategory found matching name - " + vSubCategoryName), Utils.LogType.Error);
                                            continue;
                                        }

                                        if (vIsPurchases)
                                        {
                                            vCodeInfo = vCodesWeb.GetCodeInfo(-1, -1, -1, -1, -1, -1, -1, -1, vSubCategory.SubCategoryID);
                                        }
                                        else
                                        {
                                            vCodeInfo = vCodesWeb.GetCodeInfo(-1, -1, -1, -1, -1, -1, vSubCategory.SubCategoryID, -1, -1);
                                        }
                                        vCodeInfo.GLAccount = vGlAccount;
                                        vCodeInfo.GLAccountDescription = vGlAccountDScription;
                                        vCodeInfo.GLAccountType = vGLAccountType;
                                        vCodeInfo.Name = vLordaliaCode;
                                        vCodeInfo.GLType = vGLType;
                                        // CategoryID records the product type the sub category
                                        // belongs to.
                                        vCodeInfo.CategoryID = vSubCategory.ProductTypeID;
                                        vCodeInfo.ID = vSubCategory.SubCategoryID;
                                        // 10 for purchases and 9 for sales; the ID went into the
                                        // ninth or seventh slot to match.
                                        vCodeInfo.RowFilter = vIsPurchases ? 10 : 9;

                                        addCodeRow(vRows, vCodeInfo, true);
                                    }
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            Utils.WriteLog(ex, Utils.LogType.Error);
                        }
                    }
                }

                // Stored rows are merged only when there is something to merge. They are added
                // after the sheet rows with row-filter matching. An imported row therefore wins
                // over a stored row with the same GL type, ID and filter, and stored rows the
                // sheet does not mention are kept.
                if (!SdlCache.ListIsNullOrEmpty(vRows) || !SdlCache.ListIsNullOrEmpty(vCodesWeb.TableData))
                {
                    foreach (SdlGLCodesWeb.GLCodesTableRow vExistingRow in vCodesWeb.TableData)
                    {
                        addCodeRow(vRows, vExistingRow, true);
                    }
                    // DoSort returns the merged list in sorted order.
                    vRows = SdlGLCodesWeb.DoSort(vRows);
                }
            }
            catch (Exception ex)
            {
                // On any failure outside the row loop, the result falls back to the stored rows
                // unchanged.
                Utils.WriteLog(ex, Utils.LogType.Error);
                vRows = vCodesWeb.TableData;
            }

            // When both lists were empty, TableData becomes the new empty list.
            vCodesWeb.TableData = vRows;
            return vCodesWeb;
        }

        #region Helpers 
        /// <summary>
        /// Appends pCodeInfo unless a row with the same GLType and ID is already present; with
        /// pMatchRowFilter set, the RowFilter must match too. The first row for a key wins, so call
        /// order decides precedence. For example, with pMatchRowFilter true, a type's sales row
        /// (filter 7) and purchases row (filter 8) with the same ID are both kept; with false, the
        /// second would be dropped.
        /// </summary>
        private static void addCodeRow(List<SdlGLCodesWeb.GLCodesTableRow> pRows, SdlGLCodesWeb.GLCodesTableRow pCodeInfo, bool pMatchRowFilter)
        {
            if (!pRows.Any(G => G.GLType == pCodeInfo.GLType && (!pMatchRowFilter || G.RowFilter == pCodeInfo.RowFilter) && G.ID == pCodeInfo.ID))
            {
                pRows.Add(pCodeInfo);
            }
        }

        /// <summary>
        /// Null becomes "" and anything else goes through ToString, so DBNull.Value also yields "".
        /// The callers' IsNullOrEmpty checks therefore treat blank cells as missing.
        /// </summary>
        private static string getValue(object pObject)
        {
            if (pObject != null)
            {
                return pObject.ToString();
            }
            return "";
        }

        /// <summary>
        /// Copies a ClosedXML range into a DataTable of string columns named "1", "2" and so on,
        /// one per range column, with one table row per range row, including the first. Cell values
        /// are stored through ToString, so numbers and dates arrive as text formatted by the
        /// current culture. For example, a 25-column range gives columns "1" to "25", read back by
        /// index 0 to 24.
        /// </summary>
        private static DataTable import(IXLRange pRange)
        {
            DataTable dt = new DataTable();

            // Column names count from 1, but the fill loop below resets the counter to 0 so that
            // cells are written by index.
            int LnCnt = 1;
            foreach (var vRangeColumn in pRange.Columns())
            {
                dt.Columns.Add(LnCnt.ToString());
                LnCnt++;
            }

            foreach (var vRangeRow in pRange.Rows())
            {
                // Each range row adds an empty table row, and its cells then fill that row from
                // index 0 in order.
                dt.Rows.Add();
                LnCnt = 0;
                foreach (IXLCell Cell in vRangeRow.Cells())
                {
                    dt.Rows[dt.Rows.Count - 1][LnCnt] = (Cell.Value).ToString();
                    LnCnt = LnCnt + 1;
                }
            }
            return dt;
        }
        
        /// <summary>
        /// Turns cell text into a date. When the third character is "/" or "-", the text is read as
        /// a two-digit day, two-digit month and four-digit year at positions 0, 3 and 6. Otherwise
        /// DateTime.Parse reads it in the current culture. Null gives DateTime.MinValue. Text too
        /// short for those positions, or with non-digits there, throws, and the reservation catch
        /// in importContacts logs it.
        /// </summary>
        private static DateTime getDateValue(object pObject)
        {
            if (pObject != null)
            {
                string vObj = pObject.ToString();
                if (vObj.Substring(2, 1) == "/" || vObj.Substring(2, 1) == "-")
                {
                    int vDay = Convert.ToInt32(vObj.Substring(0, 2));
                    int vMonth = Convert.ToInt32(vObj.Substring(3, 2));
                    int vYear = Convert.ToInt32(vObj.Substring(6, 4));
                    // The DateTime constructor throws for an impossible day or month, such as
                    // month 13.
                    return new DateTime(vYear, vMonth, vDay);
                }                               
                else
                {
                    return DateTime.Parse(vObj);
                }
            }
            else
            {
                return DateTime.MinValue;
            }
        }
        #endregion

        #endregion

    }
}
