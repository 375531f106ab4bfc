using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Net;
using System.Text;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using SBase;
using SdlUtils.Enums;

namespace SdlUtils
{
    /// <summary>
    /// An HTML document of the venue (a confirmation, an invoice, a statement) as the program sends it. Its template
    /// (SdHTMLDocs) holds variables written [[Name]], in its text and its e-mail subject, which the Add…Variables calls (and
    /// FillVariables, for the automated e-mails) fill in for a reservation, contact, account, invoice, payment, quote or
    /// purchase order; a request for a document (SdCustomDocsData) is kept under a GUID that its link names, and what became
    /// of a document e-mailed to a guest is noted (SdEmailedHTMLDocs).
    /// </summary>
    public class SdhHTMLDoc
    {
        public int HTMLDocID = -1;
        public string Name = "";
        public string HTMLText = "";
        public string Subject = "";
        public HTMLDocType HTMLDocType;
        public bool IsActive = true;

        /// <summary>A request for a document: the template and what its variables are filled from (IDs -1 where not given).</summary>
        public class CustomDocsData
        {
            public int HTMLDocID = -1;
            public HTMLDocType HTMLDocType;
            public int ReservationID = -1;
            public int ContactID = -1;
            public int AccountID = -1;
            public int InvoiceID = -1;
            public int ActiveUserID = -1;
            /// <summary>How the document lays out the lines (each, packed or summed).</summary>
            public TransactionViewConsts InvoiceType;
            /// <summary>The guests counted over the reservation's group.</summary>
            public bool UseGroupPax;
            /// <summary>The document is e-mailed (the sending is logged).</summary>
            public bool Email;
            /// <summary>A statement of the lines not on an invoice (1), or of all lines (0).</summary>
            public int StatementType;
            public DateTime StartDate;
            public DateTime EndDate;
            /// <summary>The statement is of the reservation's lines, not of the account's or contact's.</summary>
            public bool StatementFromRes;
            /// <summary>The payment of a payment document.</summary>
            public int TranID = -1;
            public int QuoteID = -1;
            public string OrderNumber = "";
            /// <summary>The lines the document shows ("12,13,"), all where empty.</summary>
            public string CustomTranIDs = "";
        }

        /// <summary>
        /// Variable names without brackets. A later call with the same name overwrites the value,
        /// which is how a quote's dates replace the reservation's.
        /// </summary>
        private Dictionary<string, string> mVariables = new Dictionary<string, string>();

        #region Constructors

        public SdhHTMLDoc()
        {
        }

        /// <summary>The document template of the ID (HTMLDocID stays -1 where there is none).</summary>
        public SdhHTMLDoc(int pHTMLDocID)
        {
            DataRow lRow = SdlData.GetTable("SELECT * FROM SdHTMLDocs WITH (NOLOCK) WHERE HTMLDocID = " + pHTMLDocID).Rows.Cast<DataRow>().FirstOrDefault();
            if (lRow != null)
            {
                load(this, lRow);
            }
        }

        #endregion

        #region Templates and requests

        /// <summary>The ID of the venue's active template of the kind (the first made), -1 where it has none.</summary>
        public static int GetHTMLDocID(HTMLDocType pHTMLDocType)
        {
            // TOP 1 ordered by ID picks the oldest active template.
            DataRow lRow = SdlData.GetTable("SELECT TOP 1 HTMLDocID FROM SdHTMLDocs WITH (NOLOCK) WHERE IsActive = 1 AND HTMLDocType = " + (int)pHTMLDocType + " ORDER BY HTMLDocID").Rows.Cast<DataRow>().FirstOrDefault();
            return lRow == null ? -1 : SdlData.GetInt(lRow, "HTMLDocID");
        }

        /// <summary>The active (or the inactive) templates by name; their text too where pWithText.</summary>
        public static List<SdhHTMLDoc> LoadHTMLDocs(bool pIsActive, bool pWithText)
        {
            return SdlData.GetTable("SELECT * FROM SdHTMLDocs WITH (NOLOCK) WHERE IsActive = " + (pIsActive ? 1 : 0) + " ORDER BY Name").Rows.Cast<DataRow>()
                          .Select(R => load(new SdhHTMLDoc(), R)).Select(D => { D.HTMLText = pWithText ? D.HTMLText : ""; return D; }).ToList();
        }

        /// <summary>Keeps a request for a document under a new GUID; the template is the active one of its kind where none is named.</summary>
        public static Guid SaveCustomDocData(CustomDocsData pData)
        {
            if (pData.HTMLDocID <= 0)
            {
                pData.HTMLDocID = GetHTMLDocID(pData.HTMLDocType);
            }
            // GetHTMLDocID gives -1 where the kind has no active template, so this check also
            // covers the default case.
            if (new SdhHTMLDoc(pData.HTMLDocID).HTMLDocID <= 0)
            {
                throw new ApplicationException("There is no " + pData.HTMLDocType + " document " + (pData.HTMLDocID > 0 ? pData.HTMLDocID.ToString() : "template"));
            }
            Guid lID = Guid.NewGuid();
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                lDb.CreateCommand("INSERT INTO SdCustomDocsData (CustomDocDataID, HTMLDocID, HTMLDocType, ReservationID, ContactID, AccountID, InvoiceID, ActiveUserID, InvoiceType, UseGroupPax, Email, " +
                                  "StatementType, StartDate, EndDate, StatementFromRes, TranID, QuoteID, OrderNumber, CustomTranIDs, DateCreated) VALUES (@ID, " + pData.HTMLDocID + ", " + (int)pData.HTMLDocType + ", " +
                                  pData.ReservationID + ", " + pData.ContactID + ", " + pData.AccountID + ", " + pData.InvoiceID + ", " + pData.ActiveUserID + ", " + (int)pData.InvoiceType + ", " +
                                  DatabaseHandler.SQLBoolean(pData.UseGroupPax) + ", " + DatabaseHandler.SQLBoolean(pData.Email) + ", " + pData.StatementType + ", @StartDate, @EndDate, " +
                                  DatabaseHandler.SQLBoolean(pData.StatementFromRes) + ", " + pData.TranID + ", " + pData.QuoteID + ", @OrderNumber, @TranIDs, GETDATE())", null);
                lDb.AddParameter("@ID", DbType.Guid, lID, ParameterDirection.Input);
                // An unset date, DateTime.MinValue, is stored as NULL.
                lDb.AddParameter("@StartDate", DbType.DateTime, pData.StartDate > DateTime.MinValue ? (object)pData.StartDate : DBNull.Value, ParameterDirection.Input);
                lDb.AddParameter("@EndDate", DbType.DateTime, pData.EndDate > DateTime.MinValue ? (object)pData.EndDate : DBNull.Value, ParameterDirection.Input);
                // A null order number or line list is stored as an empty string.
                lDb.AddParameter("@OrderNumber", DbType.String, pData.OrderNumber ?? "", ParameterDirection.Input);
                lDb.AddParameter("@TranIDs", DbType.String, pData.CustomTranIDs ?? "", ParameterDirection.Input);
                lDb.ExecuteNonQuery();
            }
            return lID;
        }

        /// <summary>The request for a document kept under the GUID.</summary>
        public static CustomDocsData GetCustomDocData(Guid pCustomDocDataID)
        {
            DataRow lRow = SdlData.GetTable("SELECT * FROM SdCustomDocsData WITH (NOLOCK) WHERE CustomDocDataID = '" + pCustomDocDataID + "'").Rows.Cast<DataRow>().FirstOrDefault();
            if (lRow == null)
            {
                // Throws instead of returning null, so callers need no null check.
                throw new ApplicationException("There is no document request " + pCustomDocDataID);
            }
            return new CustomDocsData()
            {
                HTMLDocID = SdlData.GetInt(lRow, "HTMLDocID"),
                HTMLDocType = (HTMLDocType)SdlData.GetInt(lRow, "HTMLDocType"),
                ReservationID = SdlData.GetInt(lRow, "ReservationID"),
                ContactID = SdlData.GetInt(lRow, "ContactID"),
                AccountID = SdlData.GetInt(lRow, "AccountID"),
                InvoiceID = SdlData.GetInt(lRow, "InvoiceID"),
                ActiveUserID = SdlData.GetInt(lRow, "ActiveUserID"),
                InvoiceType = (TransactionViewConsts)SdlData.GetInt(lRow, "InvoiceType"),
                UseGroupPax = SdlData.GetBool(lRow, "UseGroupPax"),
                Email = SdlData.GetBool(lRow, "Email"),
                StatementType = SdlData.GetInt(lRow, "StatementType"),
                StartDate = SdlData.GetDate(lRow, "StartDate"),
                EndDate = SdlData.GetDate(lRow, "EndDate"),
                StatementFromRes = SdlData.GetBool(lRow, "StatementFromRes"),
                TranID = SdlData.GetInt(lRow, "TranID"),
                QuoteID = SdlData.GetInt(lRow, "QuoteID"),
                OrderNumber = SdlData.GetString(lRow, "OrderNumber"),
                CustomTranIDs = SdlData.GetString(lRow, "CustomTranIDs")
            };
        }

        /// <summary>The address of the page that shows a kept document, to which its GUID is added (appSetting DocumentViewerURL).</summary>
        public static string GetDocumentViewerURL()
        {
            // Empty where the setting is missing, which leaves a link of the bare GUID.
            return ConfigurationManager.AppSettings["DocumentViewerURL"] ?? "";
        }

        #endregion

        #region Variables

        /// <summary>
        /// Fills in a document of a reservation, contact, account or invoice: their details (the account's only where
        /// pShowAccountInfo), the lines (those of pTranIDs where given, else the invoice's, else the reservation's laid out
        /// as pInvoiceType says) with their total, and the reservation's balance.
        /// </summary>
        public void AddVariables(int pHTMLDocID, int pReservationID, int pContactID, int pAccountID, int pInvoiceID, int pActiveUserID, HTMLDocType pHTMLDocType, TransactionViewConsts pInvoiceType,
                                 bool pUseGroupPax, bool pEmail, List<int> pTranIDs, Guid pCustomDocGUIDno, bool pShowAccountInfo)
        {
            // The order matters. addCommon loads the template before anything is filled, and
            // finish must come last because it replaces the variables and then removes the
            // unfilled ones.
            addCommon(pHTMLDocID, pActiveUserID, pCustomDocGUIDno);
            // Without pShowAccountInfo the account is passed as -1, so the Account variables stay
            // unset and finish removes them.
            addParties(pReservationID, pContactID, pShowAccountInfo ? pAccountID : -1, pUseGroupPax);
            addInvoice(pInvoiceID);
            List<SdhTransaction.sTransDispInfo> lLines;
            // The lines come from the IDs given, then the invoice's live links, then the
            // reservation's layout. With none of them the table has only its header and Total is
            // 0.
            if (pTranIDs != null && pTranIDs.Count > 0)
            {
                // pTranIDs are ints, so the IN list holds only digits and commas.
                lLines = display(new SdhTransaction().LoadTransactions(" WHERE SdTransactions.TransactionID IN (" + String.Join(",", pTranIDs.Select(T => T.ToString()).ToArray()) + ") ORDER BY SdTransactions.DateEffective"));
            }
            else if (pInvoiceID > 0)
            {
                lLines = display(new SdhTransaction().LoadTransactions(" WHERE SdTransactions.TransactionID IN (SELECT TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE IsCancelled = 0 AND InvoiceID = " +
                                                                       pInvoiceID + ") ORDER BY SdTransactions.DateEffective"));
            }
            else
            {
                lLines = pReservationID > 0 ? new SdhTransactionLayout(pInvoiceType, pReservationID, -1, pHTMLDocType, true).Transactions : new List<SdhTransaction.sTransDispInfo>();
            }
            addLines(lLines);
            finish(pHTMLDocType, pEmail, pReservationID, pActiveUserID);
        }

        /// <summary>
        /// Fills in a statement of an account (where given), else of a contact, or of the reservation where
        /// pStatementFromRes: its balance before pStartDate, its lines of the period (those on no invoice where
        /// pStatementType is 1) and its balance at pEndDate.
        /// </summary>
        public void AddStatementVariables(int pHTMLDocID, int pReservationID, int pContactID, int pAccountID, int pInvoiceID, int pActiveUserID, HTMLDocType pHTMLDocType, TransactionViewConsts pInvoiceType,
                                          bool pUseGroupPax, bool pEmail, int pStatementType, DateTime pEndDate, bool pStatementFromRes, DateTime pStartDate, Guid pCustomDocGUIDno)
        {
            addCommon(pHTMLDocID, pActiveUserID, pCustomDocGUIDno);
            addParties(pReservationID, pContactID, pAccountID, pUseGroupPax);
            addInvoice(pInvoiceID);
            // The end date counts as a whole day. For example, 31 Mar 14:00 takes lines dated
            // before 1 Apr 00:00, and an unset end means today.
            DateTime lEnd = pEndDate > DateTime.MinValue ? pEndDate.Date : DateTime.Today;
            // The scope is the reservation where pStatementFromRes, else the account, else only
            // the contact's lines that have no account.
            string lWhere = " WHERE SdTransactions.Cancel_TransactionID IS NULL AND " + (pStatementFromRes ? "SdTransactions.ReservationID = " + pReservationID
                          : pAccountID > 0 ? "SdTransactions.AccountID = " + pAccountID : "SdTransactions.ContactID = " + pContactID + " AND SdTransactions.AccountID IS NULL") +
                            (pStatementType == 1 ? " AND NOT EXISTS (SELECT 1 FROM SxInvoiceTransaction X WITH (NOLOCK) WHERE X.TransactionID = SdTransactions.TransactionID AND X.IsCancelled = 0)" : "");
            // All live lines up to the end are loaded once, from the earliest. Both balances come
            // from this one list, ordered by date and then ID.
            List<SdhTransaction> lAll = new SdhTransaction().LoadTransactions(lWhere + " AND SdTransactions.DateEffective < '" + lEnd.AddDays(1).ToString("yyyy-MM-dd") + "' ORDER BY SdTransactions.DateEffective, SdTransactions.TransactionID");
            // For example, lines of 100 on 1 Mar, -40 on 10 Mar and 25 on 20 Mar with a start of
            // 15 Mar give an opening of 60, one line of 25 shown, and a closing of 85. An unset
            // start gives an opening of 0 and shows every line.
            decimal lOpening = lAll.Where(T => T.DateEffective < pStartDate.Date).Sum(T => T.Amount);
            mVariables["StatementFrom"] = pStartDate.ToString("dd MMM yyyy");
            mVariables["StatementTo"] = lEnd.ToString("dd MMM yyyy");
            mVariables["OpeningBalance"] = amount(lOpening);
            addLines(display(lAll.Where(T => T.DateEffective >= pStartDate.Date).ToList()));
            // The closing balance always equals the opening balance plus the Total of the lines
            // shown.
            mVariables["ClosingBalance"] = amount(lAll.Sum(T => T.Amount));
            finish(pHTMLDocType, pEmail, pReservationID, pActiveUserID);
        }

        /// <summary>Fills in the receipt of a payment (pTranID): its amount, type, date and reference, and the reservation's balance after it.</summary>
        public void AddPaymentVariables(int pHTMLDocID, int pReservationID, int pContactID, int pAccountID, int pInvoiceID, int pActiveUserID, HTMLDocType pHTMLDocType, TransactionViewConsts pInvoiceType,
                                        bool pUseGroupPax, bool pEmail, int pTranID)
        {
            SdhTransaction lPayment = new SdhTransaction();
            // Throws before anything is filled where the transaction doesn't load or has no
            // payment type.
            if (!lPayment.Load(pTranID) || lPayment.PaymentTypeID <= 0)
            {
                throw new ApplicationException("Transaction " + pTranID + " is not a payment");
            }
            addCommon(pHTMLDocID, pActiveUserID, Guid.Empty);
            // Falls back to the payment's own reservation and contact.
            addParties(pReservationID > 0 ? pReservationID : lPayment.ReservationID, pContactID > 0 ? pContactID : lPayment.ContactID, pAccountID, pUseGroupPax);
            addInvoice(pInvoiceID);
            // Payments are stored negative, so -250 shows as 250.00.
            mVariables["PaymentAmount"] = amount(-lPayment.Amount);
            mVariables["PaymentType"] = lPayment.describe();
            mVariables["PaymentDate"] = lPayment.DateEffective.ToString("dd MMM yyyy");
            mVariables["PaymentReference"] = lPayment.CreditCardReference ?? "";
            addLines(display(new List<SdhTransaction>() { lPayment }));
            // Logged against the payment's reservation, not pReservationID.
            finish(pHTMLDocType, pEmail, lPayment.ReservationID, pActiveUserID);
        }

        /// <summary>
        /// Fills in a quote: its stay, rooms and guests, the contact and account (the quote's where none are given), its
        /// lines laid out as pInvoiceType says with their total, and the link (pViewerURL and the GUID) that shows it online.
        /// </summary>
        public void AddQuoteVariables(int pHTMLDocID, int pContactID, int pAccountID, int pInvoiceID, int pActiveUserID, HTMLDocType pHTMLDocType, TransactionViewConsts pInvoiceType,
                                      bool pUseGroupPax, bool pEmail, SdhQuote pQuote, string pViewerURL, Guid pCustomDocGUIDno, int pReservationID)
        {
            if (pQuote == null || pQuote.QuoteID <= 0)
            {
                throw new ApplicationException("There is no such quote");
            }
            // Guid.Empty leaves DocumentLink empty here; it is set below from pViewerURL instead
            // of the configured address.
            addCommon(pHTMLDocID, pActiveUserID, Guid.Empty);
            addParties(pReservationID, pContactID > 0 ? pContactID : pQuote.ContactID, pAccountID > 0 ? pAccountID : pQuote.AccountID, pUseGroupPax);
            addInvoice(pInvoiceID);
            // These are set after addParties, so the quote's dates, nights, guests and link
            // replace the reservation's.
            mVariables["QuoteID"] = pQuote.QuoteID.ToString();
            mVariables["ArrivalDate"] = pQuote.DateArrival.ToString("dd MMM yyyy");
            mVariables["DepartureDate"] = pQuote.DateDeparture.ToString("dd MMM yyyy");
            // Never negative; 3 Mar to 7 Mar gives 4.
            mVariables["Nights"] = Math.Max(0, (pQuote.DateDeparture.Date - pQuote.DateArrival.Date).Days).ToString();
            mVariables["Rooms"] = String.Join(", ", pQuote.ProductIDs.Select(P => SdhProducts.GetProductName(P)).ToArray());
            mVariables["Adults"] = pQuote.Adults.ToString();
            mVariables["DocumentLink"] = (pViewerURL ?? "") + pCustomDocGUIDno;
            // The reservation is passed as -1 so the layout is built from the quote's lines.
            addLines(new SdhTransactionLayout(pInvoiceType, -1, pQuote.QuoteID, pHTMLDocType, true).Transactions);
            finish(pHTMLDocType, pEmail, pReservationID, pActiveUserID);
        }

        /// <summary>Fills in a purchase order (SdlPurchaseOrderHeader): its number, dates, supplier (pAccountID where given), storage area and lines, each units at their price, with the total.</summary>
        public void AddPurchaseOrderVariables(string pOrderNumber, HTMLDocType pHTMLDocType, int pAccountID, int pContactID, int pHTMLDocID, bool pEmail, int pActiveUserID, int pReservationID)
        {
            DataRow lOrder = SdlData.GetTable("SELECT * FROM SdlPurchaseOrderHeader WITH (NOLOCK) WHERE OrderNumber = " + Utils.SQLString(pOrderNumber ?? "", false)).Rows.Cast<DataRow>().FirstOrDefault();
            if (lOrder == null)
            {
                throw new ApplicationException("There is no purchase order " + pOrderNumber);
            }
            addCommon(pHTMLDocID, pActiveUserID, Guid.Empty);
            // The supplier fills the Account variables unless pAccountID is above 0. There are no
            // group guests for an order.
            addParties(pReservationID, pContactID, pAccountID > 0 ? pAccountID : SdlData.GetInt(lOrder, "SupplierID"), false);
            DateTime lOrdered = SdlData.GetDate(lOrder, "OrderDate");
            mVariables["OrderNumber"] = SdlData.GetString(lOrder, "OrderNumber");
            mVariables["OrderDate"] = lOrdered.ToString("dd MMM yyyy");
            // Empty where the order has no delivery date.
            mVariables["DeliveryDate"] = SdlData.Column(lOrder, "DeliveryDate") == DBNull.Value ? "" : SdlData.GetDate(lOrder, "DeliveryDate").ToString("dd MMM yyyy");
            mVariables["StorageArea"] = SdlCache.GetStorageAreaName(SdlData.GetInt(lOrder, "StorageAreaID"));
            mVariables["SupplierRef"] = SdlData.GetString(lOrder, "SupplierRef");
            mVariables["Comments"] = SdlData.GetString(lOrder, "Comments");
            // The amount is units times price, so 3 at 12.50 gives 37.50. Lines come in detail ID
            // order.
            addLines(SdlData.GetTable("SELECT ProductID, NumUnits, UnitPrice FROM SdlPurchaseOrderDetail WITH (NOLOCK) WHERE OrderNumber = " + Utils.SQLString(pOrderNumber, false) + " ORDER BY PurchaseOrderDetailID")
                            .Rows.Cast<DataRow>().Select(R => new SdhTransaction.sTransDispInfo()
                            {
                                mDate = lOrdered, mDescription = SdhProducts.GetProductName(SdlData.GetInt(R, "ProductID")), mProductID = SdlData.GetInt(R, "ProductID"),
                                mQuantity = SdlData.GetDecimal(R, "NumUnits"), mUnitPrice = SdlData.GetDecimal(R, "UnitPrice"), mAmount = SdlData.GetDecimal(R, "NumUnits") * SdlData.GetDecimal(R, "UnitPrice")
                            }).ToList());
            finish(pHTMLDocType, pEmail, pReservationID, pActiveUserID);
        }

        /// <summary>The text (a template's or its subject) with the reservation's values (its stay, guests and guest, the venue, today) in place of the variables.</summary>
        public static string FillVariables(string pText, int pReservationID)
        {
            // A fresh document keeps HTMLDocID at -1, so addCommon loads no template and the given
            // text is used. Its Subject stays empty.
            SdhHTMLDoc lDoc = new SdhHTMLDoc() { HTMLText = pText ?? "" };
            lDoc.addCommon(-1, -1, Guid.Empty);
            lDoc.addParties(pReservationID, -1, -1, false);
            // pEmail is false, so nothing is logged. Variables that need an invoice or lines are
            // removed unfilled.
            lDoc.finish(lDoc.HTMLDocType, false, pReservationID, -1);
            return lDoc.HTMLText;
        }

        #endregion

        #region E-mail tracking

        /// <summary>
        /// Notes what happened to a document of the kind sent to the contact about the reservation (SdEmailedHTMLDocs): e-mailed (a new
        /// entry, also written to the reservation's correspondence log), opened or accepted (on the last one e-mailed). False where
        /// a document opened or accepted was never e-mailed.
        /// </summary>
        public static bool UpdateEmailedHTMLDocFields(int pContactID, int pReservationID, HTMLDocType pHTMLDocType, UpdateDocsFieldsEnums pDocUpdateField, int pActiveUserID, SdhHTMLDoc pHTMLDoc)
        {
            // Without a document, the entry and log get a blank one with ID -1, an empty name and
            // empty text.
            SdhHTMLDoc lDoc = pHTMLDoc ?? new SdhHTMLDoc();
            string lWhere = "WHERE ReservationID = " + pReservationID + " AND ContactID = " + pContactID + " AND HTMLDocType = " + (int)pHTMLDocType;
            // The latest entry for this reservation, contact and kind, or -1. Opened or Accepted
            // with no entry therefore returns false.
            int lID = PosDb.Rows("SELECT MAX(EmailedDocID) FROM SdEmailedHTMLDocs " + lWhere, (D, R) => R.IsDBNull(0) ? -1 : D.SQLGetId(R, 0)).FirstOrDefault();
            if (pDocUpdateField == UpdateDocsFieldsEnums.Emailed)
            {
                // A new entry replaces lID, so DateEmailed below is set on the row just made.
                lID = PosDb.InsertIdentity("INSERT INTO SdEmailedHTMLDocs (ReservationID, ContactID, HTMLDocType, HTMLDocID, DocName, UserID) VALUES (" + pReservationID + ", " + pContactID + ", " +
                                           (int)pHTMLDocType + ", " + SdlBase.SdlDB.SQLSetIdStr(lDoc.HTMLDocID) + ", " + Utils.SQLString(lDoc.Name, false) + ", " + pActiveUserID + ")", D => { });
                ReservationsCorrespondenceLog.AddCorrospondenceLog(pReservationID, pActiveUserID, lDoc.Name, CorrespondenceMethod.Email, lDoc.HTMLText, new SdlContact(pContactID).EmailAddress);
            }
            if (lID <= 0)
            {
                return false;
            }
            // Any value other than Emailed or Opened sets DateAccepted.
            string lColumn = pDocUpdateField == UpdateDocsFieldsEnums.Emailed ? "DateEmailed" : pDocUpdateField == UpdateDocsFieldsEnums.Opened ? "DateOpened" : "DateAccepted";
            // True only where a row was updated.
            return PosDb.Execute("UPDATE SdEmailedHTMLDocs SET " + lColumn + " = GETDATE() WHERE EmailedDocID = " + lID) > 0;
        }

        #endregion

        #region Private

        private static SdhHTMLDoc load(SdhHTMLDoc pDoc, DataRow pRow)
        {
            pDoc.HTMLDocID = SdlData.GetInt(pRow, "HTMLDocID");
            pDoc.Name = SdlData.GetString(pRow, "Name");
            pDoc.HTMLText = SdlData.GetString(pRow, "HTMLText");
            pDoc.Subject = SdlData.GetString(pRow, "Subject");
            pDoc.HTMLDocType = (HTMLDocType)SdlData.GetInt(pRow, "HTMLDocType");
            pDoc.IsActive = SdlData.GetBool(pRow, "IsActive");
            return pDoc;
        }

        /// <summary>Starts on the template pHTMLDocID (loaded where this is another), with the venue, today, the user and the document's link.</summary>
        private void addCommon(int pHTMLDocID, int pActiveUserID, Guid pCustomDocGUIDno)
        {
            // The template is reloaded only when another one is named. With -1, or the same ID,
            // the text already held stays, even if it was filled before. IsActive is not copied.
            if (pHTMLDocID > 0 && pHTMLDocID != HTMLDocID)
            {
                SdhHTMLDoc lTemplate = new SdhHTMLDoc(pHTMLDocID);
                HTMLDocID = lTemplate.HTMLDocID;
                Name = lTemplate.Name;
                HTMLText = lTemplate.HTMLText;
                Subject = lTemplate.Subject;
                HTMLDocType = lTemplate.HTMLDocType;
            }
            mVariables["VenueName"] = SdlCache.ActiveVenue.Name;
            mVariables["Date"] = DateTime.Today.ToString("dd MMM yyyy");
            mVariables["UserName"] = SdlCache.UserDisplayName(pActiveUserID);
            // Empty without a GUID. AddQuoteVariables sets its own link afterwards.
            mVariables["DocumentLink"] = pCustomDocGUIDno == Guid.Empty ? "" : GetDocumentViewerURL() + pCustomDocGUIDno;
        }

        /// <summary>The reservation's stay and guests (counted over its group where pUseGroupPax), the contact's and the account's details, for those given.</summary>
        private void addParties(int pReservationID, int pContactID, int pAccountID, bool pUseGroupPax)
        {
            SdhReservation lRes = pReservationID > 0 ? new SdhReservation(pReservationID) : new SdhReservation();
            if (lRes.ReservationID > 0)
            {
                // Counts the reservation plus the active ones whose Group_ReservationID is it.
                // Unset child counts count as 0.
                DataTable lPax = SdlData.GetTable("SELECT SUM(Adults) AS Adults, SUM(ISNULL(Child1, 0) + ISNULL(Child2, 0) + ISNULL(Child3, 0)) AS Children FROM SdReservations WITH (NOLOCK) WHERE ReservationID = " +
                                                  lRes.ReservationID + (pUseGroupPax ? " OR (IsActive = 1 AND Group_ReservationID = " + lRes.ReservationID + ")" : ""));
                mVariables["ReservationID"] = lRes.ReservationID.ToString();
                mVariables["GuestName"] = SdhReservation.GetGuestName(lRes.ReservationID);
                mVariables["RoomName"] = SdhProducts.GetProductName(lRes.ProductID);
                mVariables["ArrivalDate"] = lRes.DateArrival.ToString("dd MMM yyyy");
                mVariables["DepartureDate"] = lRes.DateDeparture.ToString("dd MMM yyyy");
                mVariables["Nights"] = Math.Max(0, (lRes.DateDeparture.Date - lRes.DateArrival.Date).Days).ToString();
                mVariables["Adults"] = SdlData.GetInt(lPax.Rows[0], "Adults").ToString();
                mVariables["Children"] = SdlData.GetInt(lPax.Rows[0], "Children").ToString();
                // The balance covers this reservation's live lines only, never the group's.
                mVariables["Balance"] = amount(PosDb.Rows("SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK) WHERE Cancel_TransactionID IS NULL AND ReservationID = " + lRes.ReservationID,
                                                          (D, R) => D.SQLGetDecimal(R, 0)).FirstOrDefault());
            }
            // The contact falls back to the reservation's.
            int lContactID = pContactID > 0 ? pContactID : lRes.ContactID;
            if (lContactID > 0)
            {
                SdlContact lContact = new SdlContact(lContactID);
                mVariables["ContactName"] = SdlContact.GetTitleNameSurname(lContactID);
                mVariables["FirstName"] = lContact.Firstname;
                mVariables["LastName"] = lContact.Lastname;
                mVariables["ContactEmail"] = lContact.EmailAddress;
                mVariables["ContactAddress"] = lContact.AddressPostalAddress;
            }
            if (pAccountID > 0)
            {
                DataRow lAccount = SdlData.GetTable("SELECT * FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE AccountID = " + pAccountID).Rows.Cast<DataRow>().FirstOrDefault();
                // A missing account gives empty values, not leftover [[Account…]] markers.
                mVariables["AccountName"] = lAccount == null ? "" : SdlData.GetString(lAccount, "Name");
                mVariables["AccountNumber"] = lAccount == null ? "" : SdlData.GetString(lAccount, "AccountNumber");
                mVariables["AccountVATNo"] = lAccount == null ? "" : SdlData.GetString(lAccount, "VATRegNumber");
                mVariables["AccountAddress"] = lAccount == null ? "" : SdlData.GetString(lAccount, "AddressPostalAddress");
            }
        }

        /// <summary>The invoice's number, date and amount.</summary>
        private void addInvoice(int pInvoiceID)
        {
            SdhInvoice lInvoice = pInvoiceID > 0 ? new SdhInvoice(pInvoiceID) : null;
            if (lInvoice != null && lInvoice.InvoiceID > 0)
            {
                mVariables["InvoiceID"] = lInvoice.InvoiceID.ToString();
                mVariables["InvoiceDate"] = lInvoice.DateCreated.ToString("dd MMM yyyy");
                mVariables["InvoiceAmount"] = amount(lInvoice.Amount);
            }
        }

        /// <summary>The lines each as shown: date, description, quantity and amount.</summary>
        private static List<SdhTransaction.sTransDispInfo> display(List<SdhTransaction> pLines)
        {
            return pLines.Select(T => new SdhTransaction.sTransDispInfo()
            {
                mTransactionIDs = new List<int>() { T.TransactionID }, mDate = T.DateEffective, mDescription = T.describe(), mProductID = T.ProductID, mQuantity = T.Quantity,
                mUnitPrice = T.UnitPrice, mAmount = T.Amount, mTax = T.Tax1, mContactID = T.ContactID, mAccountID = T.AccountID, mTransactionType = T.TransactionType
            }).ToList();
        }

        /// <summary>The lines as an HTML table (Transactions) and their total (Total).</summary>
        private void addLines(List<SdhTransaction.sTransDispInfo> pLines)
        {
            // Descriptions are encoded here because finish puts Transactions in raw.
            StringBuilder lTable = new StringBuilder("<table><tr><th>Date</th><th>Description</th><th>Quantity</th><th>Amount</th></tr>");
            foreach (SdhTransaction.sTransDispInfo lLine in pLines)
            {
                // Quantities drop trailing zeros, so 2 shows as "2" and 1.5 as "1.5".
                lTable.Append("<tr><td>" + lLine.mDate.ToString("dd MMM yyyy") + "</td><td>" + WebUtility.HtmlEncode(lLine.mDescription ?? "") + "</td><td>" +
                              lLine.mQuantity.ToString("0.##") + "</td><td>" + amount(lLine.mAmount) + "</td></tr>");
            }
            mVariables["Transactions"] = lTable.Append("</table>").ToString();
            // Sums every line as passed, payments included.
            mVariables["Total"] = amount(pLines.Sum(L => L.mAmount));
        }

        /// <summary>Puts the values in place of the template's variables (each HTML-encoded but the lines' table; those without a value go); an e-mailed document is logged.</summary>
        private void finish(HTMLDocType pHTMLDocType, bool pEmail, int pReservationID, int pActiveUserID)
        {
            foreach (KeyValuePair<string, string> lVariable in mVariables)
            {
                // Every value except the table is HTML-encoded. The subject is plain text and is
                // not encoded.
                HTMLText = HTMLText.Replace("[[" + lVariable.Key + "]]", lVariable.Key == "Transactions" ? lVariable.Value : WebUtility.HtmlEncode(lVariable.Value ?? ""));
                Subject = (Subject ?? "").Replace("[[" + lVariable.Key + "]]", lVariable.Value ?? "");
            }
            // Only [[Letters]] markers are removed. Ones with digits or spaces stay in the text.
            HTMLText = System.Text.RegularExpressions.Regex.Replace(HTMLText, @"\[\[[A-Za-z]+\]\]", "");
            Subject = System.Text.RegularExpressions.Regex.Replace(Subject ?? "", @"\[\[[A-Za-z]+\]\]", "");
            if (pEmail)
            {
                // This only logs; sending is done elsewhere.
                SdlActivityLog.AddActivity(pHTMLDocType + " document " + Name + " e-mailed", ActivityCategory.Document, pReservationID, pActiveUserID);
            }
        }

        private static string amount(decimal pAmount)
        {
            // Invariant culture always gives comma thousands and a dot decimal. For example,
            // -1234.5 gives the symbol followed by -1,234.50.
            return SdlCache.ActiveVenue.CurrencySymbol + pAmount.ToString("#,##0.00", System.Globalization.CultureInfo.InvariantCulture);
        }

        #endregion

        /// <summary>The document as a PDF.</summary>
        public byte[] ConvertToPDF()
        {
            try
            {
                return HtmlToPdf.HtmlToPdfConverter.Convert(HTMLText, Name);
            }
            catch (Exception ex)
            {
                // The error is logged before it is rethrown with the document's name.
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw new Exception("Could not convert the document " + Name + " to PDF", ex);
            }
        }
    }
}
