using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using DatabaseHandlers;
using SBase;
using SdlUtils.Enums;
using SdlUtils.Structs;

namespace SdlUtils
{
    /// <summary>
    /// What an accounting export (a close-and-post: the transactions whose SdTransactions.Pastel_ExportID it gave them, and the
    /// goods received it took) posted to the accounting package, as JSON documents: tax invoices, retained credits, payments and
    /// expenses, expenses allocated from earlier closes, credit notes and supplier invoices. Each call reads the exports
    /// pFromExport to pToExport; pExcludeCancelled leaves out cancelled invoices and transactions; pReservationID, where above 0,
    /// keeps only that folio's documents; pError holds the reason where the call returns false.
    /// </summary>
    public static partial class SdlAccountingExports
    {
        #region Documents

        /// <summary>The tax invoices of the export's charges and levies: one line per transaction where pDetailed, else one per GL code.</summary>
        public static bool TaxInvoices(bool pExcludeCancelled, ref List<JObject> pInvoices, bool pDetailed, int pFromExport, int pToExport, out string pError, int pReservationID)
        {
            // Found invoices are added to what pInvoices already holds.
            return read(ref pInvoices, out pError, () => invoices(pExcludeCancelled, false, pDetailed, pFromExport, pToExport, pReservationID));
        }

        /// <summary>The credits retained on the export's debtors (expense type RetainedCredit), one document each.</summary>
        public static bool RetainedCredits(bool pExcludeCancelled, ref List<JObject> pCredits, int pFromExport, int pToExport, out string pError, int pReservationID)
        {
            // Retained credits are read only here. Payments leaves them out, so no credit appears
            // in both lists.
            return read(ref pCredits, out pError, () => transactions(pExcludeCancelled, pFromExport, pToExport, pReservationID,
                " AND T.ExpenseTypeID = " + kRetainedCreditExpenseTypeID, "T.TransactionID").Select(document).ToList());
        }

        /// <summary>The export's payments (payment type first) and then its other expenses, one document each.</summary>
        public static bool Payments(bool pExcludeCancelled, ref List<JObject> pPayments, int pFromExport, int pToExport, out string pError, int pReservationID)
        {
            // The CASE sorts rows with a payment type (0) ahead of expenses (1), then groups
            // payments by type; within each, by transaction.
            return read(ref pPayments, out pError, () => transactions(pExcludeCancelled, pFromExport, pToExport, pReservationID,
                " AND (T.PaymentTypeID IS NOT NULL OR (T.ExpenseTypeID IS NOT NULL AND T.ExpenseTypeID <> " + kRetainedCreditExpenseTypeID + "))",
                "CASE WHEN T.PaymentTypeID IS NULL THEN 1 ELSE 0 END, T.PaymentTypeID, T.TransactionID").Select(document).ToList());
        }

        /// <summary>Expenses of earlier exports that are on an invoice of this export's charges.</summary>
        public static bool ExpenseAllocations(bool pExcludeCancelled, ref List<JObject> pExpenses, int pFromExport, int pToExport, out string pError, int pReservationID)
        {
            // The invoices that hold a charge or levy of this range of exports.
            string lInvoiced = "SELECT X2.InvoiceID FROM SxInvoiceTransaction X2 WITH (NOLOCK) INNER JOIN SdTransactions T2 WITH (NOLOCK) ON T2.TransactionID = X2.TransactionID " +
                               "WHERE (T2.ProductID IS NOT NULL OR T2.LevyID IS NOT NULL) AND T2.Pastel_ExportID BETWEEN " + pFromExport + " AND " + pToExport;
            // Earlier exports only: with pFromExport 12 this reads exports -1 to 11. Expenses
            // booked then count where they sit on an invoice of this range; payments are left out.
            return read(ref pExpenses, out pError, () => transactions(pExcludeCancelled, -1, pFromExport - 1, pReservationID,
                " AND T.ExpenseTypeID IS NOT NULL AND T.PaymentTypeID IS NULL AND X.InvoiceID IN (" + lInvoiced + ")", "T.TransactionID").Select(document).ToList());
        }

        /// <summary>
        /// The credit notes of the export: its cancelled invoices, dated on cancelling; pInvoices gets the invoices they credit.
        /// </summary>
        public static bool CreditNotes(bool pExcludeCancelled, ref List<JObject> pCreditNotes, ref List<JObject> pInvoices, bool pDetailed, int pFromExport, int pToExport, out string pError, int pReservationID)
        {
            List<JObject> lCredited = new List<JObject>();
            bool lResult = read(ref pCreditNotes, out pError, () =>
            {
                List<JObject> lNotes = new List<JObject>();
                // Cancelled links must stay in the join here, so pExcludeCancelled is passed as
                // false and only cancelled invoices are read.
                foreach (JObject lInvoice in invoices(false, true, pDetailed, pFromExport, pToExport, pReservationID))
                {
                    // A deep copy, so setting the note's Date and Reference leaves the credited
                    // invoice unchanged in pInvoices.
                    JObject lNote = (JObject)lInvoice.DeepClone();
                    lNote["Date"] = lInvoice["CancelDate"];
                    lNote["Reference"] = lInvoice["CancelReason"];
                    lNotes.Add(lNote);
                    lCredited.Add(lInvoice);
                }
                return lNotes;
            });
            // pInvoices must not be null: unlike pCreditNotes, read does not create it.
            pInvoices.AddRange(lCredited);
            return lResult;
        }

        /// <summary>The supplier invoices (goods received) that the export took, with a line per product received.</summary>
        public static bool SupplierInvoices(bool pExcludeCancelled, ref List<JObject> pInvoices, int pFromExport, int pToExport, out string pError, int pReservationID)
        {
            return read(ref pInvoices, out pError, () =>
            {
                List<JObject> lInvoices = new List<JObject>();
                // The sort puts each order's earliest row first, which supplies the invoice's
                // date, reference and supplier.
                DataTable lTable = SdlData.GetTable("SELECT H.OrderNumber, H.InvoiceNumber, H.DateTimeReceived, H.SupplierID, D.ProductID, D.UnitPrice, D.NumUnitsReceived, D.TaxPerc " +
                    "FROM SdlGoodsReceivedHeader H WITH (NOLOCK) INNER JOIN SdlGoodsReceivedDetail D WITH (NOLOCK) ON D.OrderNumber = H.OrderNumber " +
                    "WHERE H.Pastel_ExportID BETWEEN " + pFromExport + " AND " + pToExport + " ORDER BY H.DateTimeReceived, H.OrderNumber, D.GoodsReceivedDetailID");
                // GroupBy keeps the order in which keys first appear, so invoices follow the
                // receipt order.
                foreach (IGrouping<string, DataRow> lOrder in lTable.Rows.Cast<DataRow>().GroupBy(R => SdlData.GetString(R, "OrderNumber")))
                {
                    DataRow lFirst = lOrder.First();
                    JArray lLines = new JArray();
                    foreach (DataRow lRow in lOrder)
                    {
                        // Each line rounds to cents before tax is taken from it. Math.Round rounds
                        // halves to even by default, so 10.125 gives 10.12. For example, 37.04 at
                        // 15% is 5.556, which gives a tax of 5.56 and a total of 42.60.
                        decimal lExcl = Math.Round(SdlData.GetDecimal(lRow, "UnitPrice") * SdlData.GetDecimal(lRow, "NumUnitsReceived"), 2);
                        decimal lTax = Math.Round(lExcl * SdlData.GetDecimal(lRow, "TaxPerc") / 100m, 2);
                        lLines.Add(new JObject(new JProperty("Description", SdhProducts.GetProductName(SdlData.GetInt(lRow, "ProductID"))),
                            new JProperty("Quantity", SdlData.GetDecimal(lRow, "NumUnitsReceived")), new JProperty("Tax", lTax), new JProperty("Exclusive", lExcl), new JProperty("Total", lExcl + lTax)));
                    }
                    lInvoices.Add(new JObject(new JProperty("Date", SdlData.GetDate(lFirst, "DateTimeReceived")), new JProperty("OrderNumber", lOrder.Key),
                        new JProperty("Reference", SdlData.GetString(lFirst, "InvoiceNumber")), new JProperty("SupplierName", SdlCache.GetAccountName(SdlData.GetInt(lFirst, "SupplierID"))),
                        new JProperty("ResID", -1), new JProperty("AccID", SdlData.GetInt(lFirst, "SupplierID")), new JProperty("Lines", lLines)));
                }
                return lInvoices;
            });
        }

        #endregion

        #region Mappings

        /// <summary>How a tax of the program is named in an accounting package (SdlTaxMappings): its tax type there.</summary>
        public class TaxMappings
        {
            /// <summary>
            /// -1 until set.
            /// </summary>
            public int TaxID = -1;
            public string TaxName = "";
            public int AccountingSystem;
            public string TaxType = "";
        }

        /// <summary>Replaces the tax mappings of an accounting package; false, with the reason, where one names no tax of the program or no tax type.</summary>
        public static bool SaveTaxMappings(List<TaxMappings> pTaxMappings, int pAccountingSystem, out string pMessage)
        {
            // A null list counts as empty and so clears every mapping of the package.
            List<TaxMappings> lMappings = pTaxMappings ?? new List<TaxMappings>();
            List<int> lTaxIDs = SdhTaxes.LoadAll().Select(T => T.mTaxID).ToList();
            // The whole list is checked before anything is deleted, so one bad entry leaves the
            // saved mappings as they were.
            TaxMappings lWrong = lMappings.FirstOrDefault(M => String.IsNullOrEmpty(M.TaxType) || !lTaxIDs.Contains(M.TaxID));
            if (lWrong != null)
            {
                pMessage = "Tax " + lWrong.TaxID + " " + lWrong.TaxName + " names no tax of the program or no tax type";
                return false;
            }
            // Delete then insert: the list given becomes the package's whole set.
            PosDb.Execute("DELETE FROM SdlTaxMappings WHERE AccountingSystem = " + pAccountingSystem);
            foreach (TaxMappings lMapping in lMappings)
            {
                PosDb.Execute("INSERT INTO SdlTaxMappings (TaxID, AccountingSystem, TaxType) VALUES (" + lMapping.TaxID + ", " + pAccountingSystem + ", " + Utils.SQLString(lMapping.TaxType, false) + ")");
            }
            pMessage = lMappings.Count + " tax mappings saved";
            return true;
        }

        /// <summary>
        /// Brings the GL mapping up to date: each active product without a mapping of its own takes that of its product type,
        /// or else of its sub-category. pMapping answers each product, levy, payment and expense type with its GL account as
        /// JSON; pMessage what was mapped and what has no GL account, and the answer is false where anything has none.
        /// </summary>
        public static bool UpdateMapping(int pUserID, ref string pMapping, out string pMessage)
        {
            List<DataRow> lCodes = SdlData.GetTable("SELECT * FROM SdlGLCodes WITH (NOLOCK) WHERE IsPurchases IS NULL OR IsPurchases = " + DatabaseHandler.SQLBoolean(false)).Rows.Cast<DataRow>().ToList();
            Func<string, int, DataRow> lMapped = (C, I) => lCodes.FirstOrDefault(R => SdlData.Column(R, C) != DBNull.Value && SdlData.GetInt(R, C) == I && SdlData.GetString(R, "GLAccount") != "");
            List<SdlGLCode> lNew = new List<SdlGLCode>();
            JArray lItems = new JArray();
            List<string> lMissing = new List<string>();
            Action<string, int, string, DataRow> lAdd = (T, I, N, R) =>
            {
                lItems.Add(new JObject(new JProperty("Type", T), new JProperty("ID", I), new JProperty("Name", N), new JProperty("GLAccount", R == null ? "" : SdlData.GetString(R, "GLAccount"))));
                if (R == null)
                {
                    lMissing.Add(N);
                }
            };
            foreach (SdhProduct lProduct in SdlCache.Products.Where(P => P.IsActive))
            {
                DataRow lOwn = lMapped("ProductID", lProduct.ProductID);
                // Order of precedence: the product's own mapping, then its product type's, then
                // its sub-category's.
                DataRow lCategory = lOwn ?? lMapped("ProductTypeID", lProduct.ProductTypeID) ?? lMapped("SubCategoryID", lProduct.SubCategoryID);
                // Only products without a mapping of their own get one, copied from the category
                // that answered. Products with their own are not rewritten.
                if (lOwn == null && lCategory != null)
                {
                    lNew.Add(new SdlGLCode() { ProductID = lProduct.ProductID, GLAccount = SdlData.GetString(lCategory, "GLAccount"), GLAccountDescription = SdlData.GetString(lCategory, "GLAccountDescription"),
                                               GLAccountType = SdlData.GetString(lCategory, "GLAccountType") });
                }
                // The product shows as mapped whether its account is its own or its category's;
                // only one with neither is listed as missing.
                lAdd("Product", lProduct.ProductID, lProduct.Name, lCategory);
            }
            SdlLevies.LoadAll().Where(L => L.mIsActive).ToList().ForEach(L => lAdd("Levy", L.mLevyID, L.mName, lMapped("LevyID", L.mLevyID)));
            SdlCache.PaymentTypes.Where(P => P.IsActive).ToList().ForEach(P => lAdd("PaymentType", P.PaymentTypeID, P.Description, lMapped("PaymentTypeID", P.PaymentTypeID)));
            SdlCache.ExpenseTypes.Where(E => E.IsActive).ToList().ForEach(E => lAdd("ExpenseType", E.ExpenseTypeID, E.Description, lMapped("ExpenseTypeID", E.ExpenseTypeID)));
            SdlGLCode.SaveAll(ref lNew);
            pMapping = lItems.ToString(Newtonsoft.Json.Formatting.None);
            pMessage = lNew.Count + " products mapped from their category" + (lMissing.Count > 0 ? "; no GL account for: " + String.Join(", ", lMissing.ToArray()) : "");
            SdlActivityLog.AddActivity("GL mapping updated: " + lNew.Count + " products mapped", Enums.ActivityCategory.Accounts, -1, pUserID);
            // The new mappings are saved even where something is still missing; false only reports
            // the gaps.
            return lMissing.Count == 0;
        }

        /// <summary>
        /// UpdateMapping with the mapping as a JSON object: its items ("Items") and the active revenue centres with the GL account
        /// each posts to ("RevenueCentres").
        /// </summary>
        public static bool UpdateMapping(int pUserID, ref JObject pMapping, out string pMessage)
        {
            string lItems = "";
            // The other overload fills lItems with a JSON array, which is parsed back into the
            // object.
            bool lMapped = UpdateMapping(pUserID, ref lItems, out pMessage);
            pMapping = new JObject(new JProperty("Items", JArray.Parse(lItems)),
                                   new JProperty("RevenueCentres", JArray.FromObject(LoadRevCentreMapping().Where(C => C.IsActive))));
            return lMapped;
        }

        #endregion

        #region The accounting package's answer

        /// <summary>
        /// Keeps what the accounting package gave the documents it took: pData's "Documents" each name a transaction
        /// ("TransactionID") or an invoice ("InvoiceID") and the package's own ID of it ("AccountingID"), stored in
        /// SdAccountingReferences (replacing an earlier one). Nothing is kept, and pError says why, where a document
        /// lacks these or names a transaction or invoice that does not exist.
        /// </summary>
        public static bool UpdateAccountingData(JObject pData, out string pError)
        {
            pError = "";
            // A missing body, a missing "Documents", or one that is not an array all give the same
            // answer.
            JArray lDocuments = pData == null ? null : pData["Documents"] as JArray;
            if (lDocuments == null || lDocuments.Count == 0)
            {
                pError = "No documents were sent.";
                return false;
            }
            List<string[]> lReferences = new List<string[]>();
            foreach (JToken lDocument in lDocuments)
            {
                // Where a document names both, the transaction wins.
                string lColumn = lDocument["TransactionID"] != null ? "TransactionID" : lDocument["InvoiceID"] != null ? "InvoiceID" : null;
                string lAccountingID = lDocument["AccountingID"] == null ? "" : (string)lDocument["AccountingID"];
                int lID = lColumn == null ? -1 : (int)lDocument[lColumn];
                // Every document is checked before any is stored, so one bad document leaves all
                // references unchanged.
                if (lColumn == null || lAccountingID.Length == 0 || Utils.CountRows(lColumn == "InvoiceID" ? "SdInvoices" : "SdTransactions", "WHERE " + lColumn + " = " + lID) == 0)
                {
                    pError = "Document " + lDocument.ToString(Newtonsoft.Json.Formatting.None) + " names no transaction or invoice of the program, or no accounting ID.";
                    return false;
                }
                lReferences.Add(new[] { lColumn, lID.ToString(), lAccountingID });
            }
            foreach (string[] lReference in lReferences)
            {
                // Delete then insert keeps one reference for each transaction or invoice.
                PosDb.Execute("DELETE FROM SdAccountingReferences WHERE " + lReference[0] + " = " + lReference[1]);
                PosDb.Execute("INSERT INTO SdAccountingReferences (" + lReference[0] + ", AccountingID, DateUpdated) VALUES (" + lReference[1] + ", " + Utils.SQLString(lReference[2], false) + ", GETDATE())");
            }
            return true;
        }

        #endregion

        #region Accounting summary

        /// <summary>
        /// Makes a close-and-post: the transactions not yet exported, effective up to pData.CloseDate and captured up to
        /// pData.DateExported, and the goods received up to the close, get the new export's number (Pastel_ExportID), which
        /// SdAccountingExports keeps with its dates and balances. False (with the reason) where there is nothing to post.
        /// </summary>
        public static bool PostToSummary(AccountingPostData pData, ref string pError, out string pMessage)
        {
            DateTime lPrevClose = SdlData.GetDate(SdlData.GetTable("SELECT MAX(CloseDate) AS PrevClose FROM SdAccountingExports WITH (NOLOCK)").Rows[0], "PrevClose");
            // -1 reads the transactions not yet exported, up to the close date and captured up to
            // pData.DateExported.
            AccountingExportStruct lData = GetAccountingExportData(-1, new AccountingExportBalances() { CloseDate = pData.CloseDate, PrevCloseDate = lPrevClose }, pData.DateExported);
            if (lData.Lines.Count == 0)
            {
                pError = pMessage = "There is nothing to post up to " + pData.CloseDate.ToString("yyyy-MM-dd");
                return false;
            }
            // The next number is above both the highest export kept and any number already on a
            // transaction, so no stamped number is handed out again. For example, with export 7
            // and transactions on 9, it gives 10. With neither, ISNULL makes it 1.
            int lExportID = PosDb.Rows("SELECT ISNULL(MAX(X.ID), 0) + 1 FROM (SELECT MAX(ExportID) AS ID FROM SdAccountingExports UNION ALL SELECT MAX(Pastel_ExportID) FROM SdTransactions) X", (D, R) => D.SQLGetId(R, 0)).First();
            PosDb.SaveRow("SdAccountingExports", "ExportID", lExportID, false, new Dictionary<string, object>()
            {
                { "ReportAccountingType", (int)ReportAccountingType.ClosePost }, { "CloseDate", pData.CloseDate }, { "DateExported", pData.DateExported }, { "UserID", pData.ActiveUserID },
                { "OpeningBalance", lData.Balances.OpeningBalance }, { "ClosingBalance", lData.Balances.ClosingBalance }, { "DateCreated", DateTime.Now }
            });
            // Only the transactions the summary read take the number, so one captured after the
            // read waits for the next export. The list is never empty, as the count was checked
            // above.
            PosDb.Execute("UPDATE SdTransactions SET Pastel_ExportID = " + lExportID + " WHERE TransactionID IN (" + String.Join(",", lData.Lines.Select(L => L.TransactionID.ToString()).ToArray()) + ")");
            // Goods received are taken by date alone, not through the summary.
            PosDb.Execute("UPDATE SdlGoodsReceivedHeader SET Pastel_ExportID = " + lExportID + " WHERE Pastel_ExportID IS NULL AND DateTimeReceived <= " + DatabaseHandler.SQLDate(pData.CloseDate));
            pMessage = "Close-and-post " + lExportID + ": " + lData.Lines.Count + " transactions posted, closing balance " + lData.Balances.ClosingBalance.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
            SdlActivityLog.AddActivity(pMessage, ActivityCategory.Accounts, lExportID, pData.ActiveUserID);
            return true;
        }

        /// <summary>
        /// Reverses the last close-and-post: its transactions and goods received are no longer exported (Pastel_ExportID), and its
        /// record goes. Returns its number; 0 where none was made.
        /// </summary>
        public static int ClearLastExport()
        {
            // The last close-and-post is the one with the highest number; 0 where the table is
            // empty.
            int lExportID = PosDb.Rows("SELECT ISNULL(MAX(ExportID), 0) FROM SdAccountingExports WITH (NOLOCK)", (D, R) => D.SQLGetId(R, 0)).First();
            if (lExportID > 0)
            {
                // Execute's answer is the number of rows changed, reported below as the
                // transactions released.
                int lReleased = PosDb.Execute("UPDATE SdTransactions SET Pastel_ExportID = NULL WHERE Pastel_ExportID = " + lExportID);
                PosDb.Execute("UPDATE SdlGoodsReceivedHeader SET Pastel_ExportID = NULL WHERE Pastel_ExportID = " + lExportID);
                PosDb.Execute("DELETE FROM SdAccountingExports WHERE ExportID = " + lExportID);
                SdlActivityLog.AddActivity("Close-and-post " + lExportID + " reversed: " + lReleased + " transactions released", ActivityCategory.Accounts, lExportID, -1);
            }
            return lExportID;
        }

        /// <summary>
        /// The accounting summary of the close-and-post pReconID (its transactions, SdTransactions.Pastel_ExportID), or where
        /// pReconID is 0 or less of the one still to make: the transactions not yet exported, effective up to pBalances.CloseDate and
        /// captured up to pDateExported. The debtors' opening balance is what the earlier exports took.
        /// </summary>
        public static AccountingExportStruct GetAccountingExportData(int pReconID, AccountingExportBalances pBalances, DateTime pDateExported)
        {
            try
            {
                AccountingExportBalances lBalances = new AccountingExportBalances()
                {
                    CloseDate = pBalances.CloseDate,
                    PrevCloseDate = pBalances.PrevCloseDate,
                    ReportAccountingType = ReportAccountingType.ClosePost
                };
                string lSince = pReconID > 0 ? "T.Pastel_ExportID < " + pReconID : "T.Pastel_ExportID IS NOT NULL";
                lBalances.OpeningBalance = SdlData.GetDecimal(SdlData.GetTable("SELECT SUM(T.Amount) AS Balance FROM SdTransactions T WITH (NOLOCK) WHERE T.ExcludeMonthEnds = " +
                                                                               DatabaseHandler.SQLBoolean(false) + " AND " + lSince).Rows[0], "Balance");
                // With a number, the transactions stamped with it. Otherwise, the ones not yet
                // stamped, effective by the close and captured by pDateExported.
                return Summary(pReconID > 0 ? "T.Pastel_ExportID = " + pReconID : "T.Pastel_ExportID IS NULL AND T.DateEffective <= " + DatabaseHandler.SQLDate(pBalances.CloseDate) +
                                                                                 " AND T.DateCreated <= " + DatabaseHandler.SQLDate(pDateExported), lBalances);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                // Logged here and thrown again wrapped, so the caller still sees the failure.
                throw new Exception("Could not load the accounting export", ex);
            }
        }

        /// <summary>
        /// The summary of the transactions that pPeriodWhere (on SdTransactions T) selects, month-end exclusions left out, with
        /// the balances given; the closing balance is the opening balance and the transactions together.
        /// </summary>
        public static AccountingExportStruct Summary(string pPeriodWhere, AccountingExportBalances pBalances)
        {
            // {0} takes the column wanted. The first sales-side code row matching any of the
            // transaction's item IDs.
            string lGL = "(SELECT TOP 1 {0} FROM SdlGLCodes G WITH (NOLOCK) WHERE (G.ProductID = T.ProductID OR G.LevyID = T.LevyID OR G.PaymentTypeID = T.PaymentTypeID OR G.ExpenseTypeID = T.ExpenseTypeID) AND G.IsPurchases = 0)";
            AccountingExportStruct lData = new AccountingExportStruct() { Balances = pBalances };
            foreach (DataRow lRow in SdlData.GetTable("SELECT T.TransactionID, T.ReservationID, T.AccountID, T.ContactID, T.ProductID, T.LevyID, T.PaymentTypeID, T.ExpenseTypeID, T.Amount, " +
                "ISNULL(T.Tax1, 0) + ISNULL(T.Tax2, 0) + ISNULL(T.Tax3, 0) + ISNULL(T.Tax4, 0) + ISNULL(T.Tax5, 0) AS TaxTotal, T.Tax1Perc, T.DateEffective, T.BankDate, T.DateCreated, " +
                "R.DateArrival, RC.Name AS RevenueCentre, COALESCE(T.ProductID, T.LevyID, T.PaymentTypeID, T.ExpenseTypeID) AS ItemID, " +
                string.Format(lGL, "G.GLAccount") + " AS GLCode, " + string.Format(lGL, "G.GLAccountDescription") + " AS GLDesc " +
                "FROM SdTransactions T WITH (NOLOCK) LEFT OUTER JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID = T.ReservationID " +
                "LEFT OUTER JOIN SdlPOSRevenueCentres RC WITH (NOLOCK) ON RC.POSRevenueID = T.POSRevenueID " +
                "WHERE T.ExcludeMonthEnds = " + DatabaseHandler.SQLBoolean(false) + " AND " + pPeriodWhere + " ORDER BY T.DateEffective, T.TransactionID").Rows)
            {
                int lReservationID = SdlData.GetInt(lRow, "ReservationID");
                int lAccountID = SdlData.GetInt(lRow, "AccountID");
                int lContactID = SdlData.GetInt(lRow, "ContactID");
                lData.Lines.Add(new AccountingExportStruct.Line()
                {
                    TransactionID = SdlData.GetInt(lRow, "TransactionID"),
                    ReservationID = lReservationID,
                    AccountID = lAccountID,
                    Kind = SdlData.GetInt(lRow, "ProductID") > 0 ? "Sales" : SdlData.GetInt(lRow, "LevyID") > 0 ? "Levies" : SdlData.GetInt(lRow, "PaymentTypeID") > 0 ? "Payments" : "Expenses",
                    Description = SdlData.ItemName(lRow),
                    GLCode = SdlData.GetString(lRow, "GLCode"),
                    GLDescription = SdlData.GetString(lRow, "GLDesc"),
                    Debtor = lAccountID > 0 ? SdlCache.GetAccountName(lAccountID) : lReservationID > 0 ? SdhReservation.GetGuestName(lReservationID) :
                             lContactID > 0 ? SdlContact.GetTitleNameSurname(lContactID) : "",
                    DateEffective = SdlData.GetDate(lRow, "DateEffective"),
                    BankDate = SdlData.GetDate(lRow, "BankDate"),
                    DateCreated = SdlData.GetDate(lRow, "DateCreated"),
                    DateArrival = SdlData.GetDate(lRow, "DateArrival"),
                    Amount = SdlData.GetDecimal(lRow, "Amount"),
                    Tax = SdlData.GetDecimal(lRow, "TaxTotal"),
                    TaxPercentage = SdlData.GetDecimal(lRow, "Tax1Perc"),
                    RevenueCentre = SdlData.GetString(lRow, "RevenueCentre")
                });
            }
            // pBalances is also lData.Balances, so the caller's object gets the closing balance
            // too. For example, 1000.00 opening with lines of 250.00 and -100.00 gives 1150.00.
            pBalances.ClosingBalance = pBalances.OpeningBalance + lData.Lines.Sum(L => L.Amount);
            return lData;
        }


        #endregion

        #region Close-and-posts and their checks

        /// <summary>The column that ties a transaction to a close of the kind: MonthEndID, SalesReconID or Pastel_ExportID.</summary>
        internal static string exportColumn(ReportAccountingType pType)
        {
            // Any type other than month-end or day-end maps to Pastel_ExportID.
            return pType == ReportAccountingType.MonthEnd ? "MonthEndID" : pType == ReportAccountingType.DayEnd ? "SalesReconID" : "Pastel_ExportID";
        }

        /// <summary>The close-and-posts numbered pFrom and on (SdAccountingExports), newest first, with who made them and how many transactions each took.</summary>
        public static List<AccountingExportData> loadAccountsExported(int pFrom)
        {
            return SdlData.GetTable("SELECT E.ExportID, E.CloseDate, E.DateExported, E.UserID, E.OpeningBalance, E.ClosingBalance, " +
                                    "(SELECT COUNT(*) FROM SdTransactions T WITH (NOLOCK) WHERE T.Pastel_ExportID = E.ExportID) AS Transactions " +
                                    "FROM SdAccountingExports E WITH (NOLOCK) WHERE E.ExportID >= " + pFrom + " ORDER BY E.ExportID DESC").Rows.Cast<DataRow>()
                .Select(R => new AccountingExportData()
                {
                    ExportID = SdlData.GetInt(R, "ExportID"), CloseDate = SdlData.GetDate(R, "CloseDate"), DateExported = SdlData.GetDate(R, "DateExported"),
                    UserName = SdlCache.UserDisplayName(SdlData.GetInt(R, "UserID")), OpeningBalance = SdlData.GetDecimal(R, "OpeningBalance"),
                    ClosingBalance = SdlData.GetDecimal(R, "ClosingBalance"), Transactions = SdlData.GetInt(R, "Transactions")
                }).ToList();
        }

        /// <summary>
        /// Makes a close-and-post up to pCreateDate: the transactions not yet exported, effective up to then, and the goods
        /// received up to then take its number (Pastel_ExportID), which SdAccountingExports keeps with its balances; it waits
        /// to be exported (Close). False where an earlier one still waits, or there is nothing to post.
        /// </summary>
        public static bool Create(DateTime pCreateDate, int pActiveUserID)
        {
            // Only one close-and-post may wait for export at a time.
            if (Utils.CountRows("SdAccountingExports", "WHERE DateExported IS NULL") > 0)
            {
                return false;
            }
            DateTime lPrevClose = SdlData.GetDate(SdlData.GetTable("SELECT MAX(CloseDate) AS PrevClose FROM SdAccountingExports WITH (NOLOCK)").Rows[0], "PrevClose");
            // Capture cut-off is now, so everything captured so far and effective by pCreateDate
            // is taken.
            AccountingExportStruct lData = GetAccountingExportData(-1, new AccountingExportBalances() { CloseDate = pCreateDate, PrevCloseDate = lPrevClose }, DateTime.Now);
            if (lData.Lines.Count == 0)
            {
                return false;
            }
            int lExportID = PosDb.Rows("SELECT ISNULL(MAX(X.ID), 0) + 1 FROM (SELECT MAX(ExportID) AS ID FROM SdAccountingExports UNION ALL SELECT MAX(Pastel_ExportID) FROM SdTransactions) X", (D, R) => D.SQLGetId(R, 0)).First();
            // DateExported stays NULL; that marks this one as waiting for Close.
            PosDb.Execute("INSERT INTO SdAccountingExports (ExportID, ReportAccountingType, CloseDate, UserID, OpeningBalance, ClosingBalance, DateCreated) VALUES (" + lExportID + ", " +
                          (int)ReportAccountingType.ClosePost + ", " + DatabaseHandler.SQLDate(pCreateDate) + ", " + pActiveUserID + ", " + GoodsReceived.sql(lData.Balances.OpeningBalance) + ", " +
                          GoodsReceived.sql(lData.Balances.ClosingBalance) + ", GETDATE())");
            PosDb.Execute("UPDATE SdTransactions SET Pastel_ExportID = " + lExportID + " WHERE TransactionID IN (" + String.Join(",", lData.Lines.Select(L => L.TransactionID.ToString()).ToArray()) + ")");
            PosDb.Execute("UPDATE SdlGoodsReceivedHeader SET Pastel_ExportID = " + lExportID + " WHERE Pastel_ExportID IS NULL AND DateTimeReceived <= " + DatabaseHandler.SQLDate(pCreateDate));
            SdlActivityLog.AddActivity("Close-and-post " + lExportID + " made up to " + pCreateDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + ": " + lData.Lines.Count + " transactions",
                                       ActivityCategory.Accounts, lExportID, pActiveUserID);
            return true;
        }

        /// <summary>Closes the close-and-post that waits: it went to the accounting package on pExportDate. False where none waits or the date is before its close.</summary>
        public static bool Close(DateTime pExportDate, int pActiveUserID)
        {
            DataTable lOpen = SdlData.GetTable("SELECT TOP 1 ExportID, CloseDate FROM SdAccountingExports WITH (NOLOCK) WHERE DateExported IS NULL ORDER BY ExportID");
            // Dates only are compared: exporting on the close's own day is allowed.
            if (lOpen.Rows.Count == 0 || pExportDate.Date < SdlData.GetDate(lOpen.Rows[0], "CloseDate").Date)
            {
                return false;
            }
            int lExportID = SdlData.GetInt(lOpen.Rows[0], "ExportID");
            PosDb.Execute("UPDATE SdAccountingExports SET DateExported = " + DatabaseHandler.SQLDate(pExportDate) + ", UserID = " + pActiveUserID + " WHERE ExportID = " + lExportID);
            SdlActivityLog.AddActivity("Close-and-post " + lExportID + " exported on " + pExportDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), ActivityCategory.Accounts, lExportID, pActiveUserID);
            return true;
        }

        /// <summary>True where no close-and-post is due: every transaction (month-end exclusions aside) and every goods received is in one.</summary>
        public static bool SkipAccountingExport()
        {
            // Goods received count whatever their date.
            return Utils.CountRows("SdTransactions", "WHERE Pastel_ExportID IS NULL AND ExcludeMonthEnds = " + DatabaseHandler.SQLBoolean(false)) == 0 &&
                   Utils.CountRows("SdlGoodsReceivedHeader", "WHERE Pastel_ExportID IS NULL") == 0;
        }

        /// <summary>
        /// Writes the general-journal file of a close-and-post (one line a transaction, the debtors by account) into the folder
        /// the accounting package Sage imports from (appSetting SageImportFolder, beside the program where relative). False, with
        /// the reason, for an unknown close-and-post or where a transaction has no GL code.
        /// </summary>
        public static bool PostToSage(int pAccountingExportID, out string pMessage)
        {
            DataTable lExport = SdlData.GetTable("SELECT CloseDate FROM SdAccountingExports WITH (NOLOCK) WHERE ExportID = " + pAccountingExportID);
            if (lExport.Rows.Count == 0)
            {
                pMessage = "Close-and-post " + pAccountingExportID + " does not exist";
                return false;
            }
            SdlPastelExport lJournal = new SdlPastelExport(pAccountingExportID, SdlData.GetDate(lExport.Rows[0], "CloseDate"), ReportAccountingType.ClosePost);
            string lError = "";
            if (!lJournal.Export(false, true, ref lError, true))
            {
                pMessage = lError;
                return false;
            }
            // Path.Combine returns the setting itself where it is an absolute path; without the
            // setting, the folder "sage" beside the program is used.
            string lFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["SageImportFolder"] ?? "sage");
            Directory.CreateDirectory(lFolder);
            // One file per close-and-post. File.WriteAllText replaces an earlier file of the same
            // number.
            string lFile = Path.Combine(lFolder, "ClosePost_" + pAccountingExportID + ".txt");
            File.WriteAllText(lFile, lJournal.ExportText);
            pMessage = "Close-and-post " + pAccountingExportID + " written for Sage to " + lFile;
            return true;
        }

        /// <summary>The tax types each tax is named by in the accounting packages (SdlTaxMappings), by package and tax.</summary>
        public static List<TaxMappings> GetTaxMappings()
        {
            return SdlData.GetTable("SELECT M.TaxID, T.Name, M.AccountingSystem, M.TaxType FROM SdlTaxMappings M WITH (NOLOCK) LEFT OUTER JOIN SdlTaxes T WITH (NOLOCK) ON T.TaxID = M.TaxID " +
                                    "ORDER BY M.AccountingSystem, T.Name").Rows.Cast<DataRow>()
                .Select(R => new TaxMappings() { TaxID = SdlData.GetInt(R, "TaxID"), TaxName = SdlData.GetString(R, "Name"), AccountingSystem = SdlData.GetInt(R, "AccountingSystem"), TaxType = SdlData.GetString(R, "TaxType") })
                .ToList();
        }

        /// <summary>The reservations still to arrive (provisional or confirmed) whose arrival is on or before the export date: no-shows not yet dealt with.</summary>
        public static int CountNoshowReservations(DateTime pExportDate)
        {
            // Before the next day's midnight, so any time on the export date counts.
            return Utils.CountRows("SdReservations", "WHERE IsActive = 1 AND ReservationStatusID IN (" + (int)ResStatus.Provisional + ", " + (int)ResStatus.Confirmed + ") AND DateArrival < " +
                                   DatabaseHandler.SQLDate(pExportDate.Date.AddDays(1)));
        }

        /// <summary>The reservations checked in whose departure is on or before the export date: guests not yet checked out.</summary>
        public static int CountCheckedInReservations(DateTime pExportDate)
        {
            return Utils.CountRows("SdReservations", "WHERE IsActive = 1 AND ReservationStatusID = " + (int)ResStatus.CheckedIn + " AND DateDepart < " + DatabaseHandler.SQLDate(pExportDate.Date.AddDays(1)));
        }

        /// <summary>The lines not yet exported that name product 0, an ID that the program reads as none, so that no GL code can post them.</summary>
        public static int CheckZeroIDsOnProducts()
        {
            return Utils.CountRows("SdTransactions", "WHERE Pastel_ExportID IS NULL AND ProductID = 0");
        }

        /// <summary>True where every active product has a GL account (SdlGLCodes): its own, else its category's or sub-category's.</summary>
        public static bool CheckPastelIDsOnProducts()
        {
            List<DataRow> lCodes = SdlData.GetTable("SELECT ProductID, ProductTypeID, SubCategoryID FROM SdlGLCodes WITH (NOLOCK) WHERE GLAccount IS NOT NULL AND GLAccount <> '' AND (IsPurchases IS NULL OR IsPurchases = " +
                                                    DatabaseHandler.SQLBoolean(false) + ")").Rows.Cast<DataRow>().ToList();
            // IDs of 0 or less count as no match.
            Func<string, int, bool> lMapped = (C, I) => I > 0 && lCodes.Any(R => SdlData.GetInt(R, C) == I);
            return SdlCache.Products.Where(P => P.IsActive).All(P => lMapped("ProductID", P.ProductID) || lMapped("ProductTypeID", P.ProductTypeID) || lMapped("SubCategoryID", P.SubCategoryID));
        }

        /// <summary>
        /// True where the debtors' accounts may be exported: no account number is held twice, and each account that a line not
        /// yet exported is charged to has a number; else false, with the numbers and accounts at fault.
        /// </summary>
        public static bool ValidateAccountData(out string pMessage)
        {
            List<string> lFaults = SdlAccount.GetDuplicateAccNumbers().Select(N => "account number " + N + " is held by more than one account").ToList();
            lFaults.AddRange(SdlData.GetTable("SELECT DISTINCT A.Name FROM SdTransactions T WITH (NOLOCK) INNER JOIN " + SdlCache.GetSharedTableName("SdAccounts") + " A WITH (NOLOCK) ON A.AccountID = T.AccountID " +
                                              "WHERE T.Pastel_ExportID IS NULL AND (A.AccountNumber IS NULL OR A.AccountNumber = '') ORDER BY A.Name").Rows.Cast<DataRow>()
                                        .Select(R => SdlData.GetString(R, "Name") + " has no account number"));
            pMessage = String.Join("; ", lFaults.ToArray());
            return lFaults.Count == 0;
        }

        /// <summary>True where no item (product, levy, payment or expense type) is mapped to more than one GL account; else false, with the items.</summary>
        public static bool CheckDuplicateTypes(out string pMessage)
        {
            List<string> lDuplicates = new List<string>();
            foreach (string lColumn in new[] { "ProductID", "LevyID", "PaymentTypeID", "ExpenseTypeID" })
            {
                // COUNT(DISTINCT) skips NULL accounts, so only two different real accounts for an
                // item are reported.
                lDuplicates.AddRange(SdlData.GetTable("SELECT " + lColumn + " AS ItemID FROM SdlGLCodes WITH (NOLOCK) WHERE " + lColumn + " IS NOT NULL AND (IsPurchases IS NULL OR IsPurchases = " +
                                                      DatabaseHandler.SQLBoolean(false) + ") GROUP BY " + lColumn + " HAVING COUNT(DISTINCT GLAccount) > 1").Rows.Cast<DataRow>()
                                            .Select(R => lColumn.Replace("ID", "") + " " + SdlData.GetInt(R, "ItemID")));
            }
            pMessage = lDuplicates.Count == 0 ? "" : "Mapped to more than one GL account: " + String.Join(", ", lDuplicates.ToArray());
            return lDuplicates.Count == 0;
        }

        /// <summary>True where every transaction of the close (pAccountingType a ReportAccountingType) has a GL code; else false, with the items that have none.</summary>
        public static bool ValidateGLCodes(out string pMessage, int pExportID, int pAccountingType)
        {
            List<string> lMissing = SdlMonthEnds.GetAcountingSummaryData((ReportAccountingType)pAccountingType, pExportID).Lines.Where(L => L.GLCode == "").Select(L => L.Description).Distinct().ToList();
            pMessage = lMissing.Count == 0 ? "" : "No GL code for: " + String.Join(", ", lMissing.ToArray());
            return lMissing.Count == 0;
        }

        /// <summary>
        /// True where each tax on the close's transactions has its tax type in the accounting package (SdlTaxMappings); else
        /// false, with the taxes that have none.
        /// </summary>
        public static bool ValidateTaxMapping(out string pMessage, int pExportID, int pAccountingSystem, int pReportAccountingType)
        {
            // Only each transaction's first tax (Tax1ID) is checked. A tax missing from SdlTaxes
            // is named by its ID.
            List<string> lMissing = SdlData.GetTable("SELECT DISTINCT ISNULL(X.Name, 'Tax ' + CAST(T.Tax1ID AS nvarchar(20))) AS Name FROM SdTransactions T WITH (NOLOCK) LEFT OUTER JOIN SdlTaxes X WITH (NOLOCK) ON X.TaxID = T.Tax1ID " +
                                                     "WHERE T." + exportColumn((ReportAccountingType)pReportAccountingType) + " = " + pExportID + " AND T.Tax1ID IS NOT NULL AND T.Tax1ID > 0 AND NOT EXISTS " +
                                                     "(SELECT 1 FROM SdlTaxMappings M WITH (NOLOCK) WHERE M.TaxID = T.Tax1ID AND M.AccountingSystem = " + pAccountingSystem + ")").Rows.Cast<DataRow>()
                                           .Select(R => SdlData.GetString(R, "Name")).OrderBy(N => N).ToList();
            pMessage = lMissing.Count == 0 ? "" : "No tax type for: " + String.Join(", ", lMissing.ToArray());
            return lMissing.Count == 0;
        }

        /// <summary>
        /// True where each revenue centre of the close's transactions posts to a GL account (SdlGLCodes.PosRevenueID); else
        /// false, with the revenue centres that have none.
        /// </summary>
        public static bool ValidateRevCentreMapping(out string pMessage, int pExportID, int pAccountingSystem, int pReportAccountingType)
        {
            List<string> lMissing = SdlData.GetTable("SELECT DISTINCT RC.Name FROM SdTransactions T WITH (NOLOCK) INNER JOIN SdlPOSRevenueCentres RC WITH (NOLOCK) ON RC.POSRevenueID = T.POSRevenueID " +
                                                     "WHERE T." + exportColumn((ReportAccountingType)pReportAccountingType) + " = " + pExportID + " AND NOT EXISTS (SELECT 1 FROM SdlGLCodes G WITH (NOLOCK) " +
                                                     "WHERE G.PosRevenueID = T.POSRevenueID AND G.GLAccount IS NOT NULL AND G.GLAccount <> '')").Rows.Cast<DataRow>()
                                           .Select(R => SdlData.GetString(R, "Name")).OrderBy(N => N).ToList();
            pMessage = lMissing.Count == 0 ? "" : "No GL account for the revenue centres: " + String.Join(", ", lMissing.ToArray());
            return lMissing.Count == 0;
        }

        #endregion

        #region Balances (support tools)

        /// <summary>
        /// Works the month-ends' balances out again from their transactions, the first to the last: each closing balance is its
        /// opening balance and its movement, and the opening balance of the next (the first month-end's opening balance stays).
        /// </summary>
        public static bool RecalcBalances()
        {
            // In order: each month-end's opening balance comes from the closing balance of the one
            // before.
            foreach (DataRow lRow in SdlData.GetTable("SELECT MonthEndID FROM SdlMonthEnds WITH (NOLOCK) ORDER BY MonthEndID").Rows)
            {
                MonthEndAnalysisClass.GenerateBalances(SdlData.GetInt(lRow, "MonthEndID"));
            }
            return true;
        }

        /// <summary>
        /// Clears the month-ends' balances (MBO): the closing balances, and the opening balances that the month-ends before carried
        /// (the first month-end's opening balance, the balance taken on, stays), until RecalcBalances works them out again.
        /// </summary>
        public static void ClearMBO()
        {
            // The lowest MonthEndID keeps its opening balance; every other one goes to 0.
            PosDb.Execute("UPDATE SdlMonthEnds SET ClosingBalance = NULL, OpenBalance = CASE WHEN MonthEndID = (SELECT MIN(M.MonthEndID) FROM SdlMonthEnds M) THEN OpenBalance ELSE 0 END");
        }

        #endregion

        #region Reading

        /// <summary>The expense type the program books a retained credit under (SClasses' SStructures.ExpenseT.RetainedCredit).</summary>
        const int kRetainedCreditExpenseTypeID = 30;

        /// <summary>
        /// pRead runs before AddRange, so a failed read adds nothing. The exception is logged and
        /// its message becomes pError.
        /// </summary>
        static bool read(ref List<JObject> pList, out string pError, Func<List<JObject>> pRead)
        {
            pError = "";
            if (pList == null)
            {
                pList = new List<JObject>();
            }
            try
            {
                pList.AddRange(pRead());
                return true;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                pError = ex.Message;
                return false;
            }
        }

        /// <summary>The transactions of the exports (the invoice each is on, its item's GL code and name), as rows.</summary>
        static List<DataRow> transactions(bool pExcludeCancelled, int pFromExport, int pToExport, int pReservationID, string pWhere, string pOrderBy)
        {
            string lItem = "COALESCE(T.ProductID, T.LevyID, T.PaymentTypeID, T.ExpenseTypeID)";
            string lGL = "(SELECT TOP 1 {0} FROM SdlGLCodes G WITH (NOLOCK) WHERE (G.ProductID = T.ProductID OR G.LevyID = T.LevyID OR G.PaymentTypeID = T.PaymentTypeID OR G.ExpenseTypeID = T.ExpenseTypeID) AND G.IsPurchases = 0)";
            return SdlData.GetTable("SELECT T.TransactionID, T.ReservationID, T.AccountID, T.ContactID, T.ProductID, T.LevyID, T.PaymentTypeID, T.ExpenseTypeID, T.Quantity, T.Amount, " +
                "ISNULL(T.Tax1, 0) + ISNULL(T.Tax2, 0) + ISNULL(T.Tax3, 0) + ISNULL(T.Tax4, 0) + ISNULL(T.Tax5, 0) AS TaxTotal, T.Comments, T.DateCreated, T.DateEffective, T.BankDate, " +
                "X.InvoiceID, I.IssueDate, I.DateCreated AS InvoiceCreated, I.Comments AS InvoiceComments, I.IsCancelled AS InvoiceCancelled, I.CancelDate, I.CancelReason, " +
                string.Format(lGL, "G.GLAccount") + " AS GLCode, " + string.Format(lGL, "G.GLAccountDescription") + " AS GLDesc, " + lItem + " AS ItemID " +
                "FROM SdTransactions T WITH (NOLOCK) LEFT OUTER JOIN SxInvoiceTransaction X WITH (NOLOCK) ON X.TransactionID = T.TransactionID" + (pExcludeCancelled ? " AND X.IsCancelled = 0" : "") +
                " LEFT OUTER JOIN SdInvoices I WITH (NOLOCK) ON I.InvoiceID = X.InvoiceID " +
                "WHERE T.ExcludeMonthEnds = " + DatabaseHandler.SQLBoolean(false) + " AND T.Pastel_ExportID BETWEEN " + pFromExport + " AND " + pToExport +
                (pExcludeCancelled ? " AND T.Cancel_TransactionID IS NULL" : "") + (pReservationID > 0 ? " AND T.ReservationID = " + pReservationID : "") + pWhere +
                " ORDER BY " + pOrderBy).Rows.Cast<DataRow>().ToList();
        }

        /// <summary>The invoices of the exports' charges and levies (only the cancelled ones where pCancelledOnly).</summary>
        static List<JObject> invoices(bool pExcludeCancelled, bool pCancelledOnly, bool pDetailed, int pFromExport, int pToExport, int pReservationID)
        {
            List<JObject> lInvoices = new List<JObject>();
            // Cancelled links must stay in the join when only cancelled invoices are wanted.
            List<DataRow> lRows = transactions(pExcludeCancelled && !pCancelledOnly, pFromExport, pToExport, pReservationID,
                " AND (T.ProductID IS NOT NULL OR T.LevyID IS NOT NULL) AND X.InvoiceID IS NOT NULL" + (pExcludeCancelled ? " AND I.IsCancelled = 0" : "") +
                (pCancelledOnly ? " AND I.IsCancelled = 1" : ""), "X.InvoiceID, T.TransactionID");
            // The rows come sorted by invoice, and GroupBy keeps that order.
            foreach (IGrouping<int, DataRow> lInvoice in lRows.GroupBy(R => SdlData.GetInt(R, "InvoiceID")))
            {
                // The invoice's header is taken from its lowest-numbered transaction.
                JObject lDocument = document(lInvoice.First());
                JArray lLines = new JArray();
                if (pDetailed)
                {
                    foreach (DataRow lRow in lInvoice)
                    {
                        JObject lLine = line(new[] { lRow });
                        lLine["Created"] = SdlData.GetDate(lRow, "DateCreated");
                        lLine["Effective"] = SdlData.GetDate(lRow, "DateEffective");
                        lLines.Add(lLine);
                    }
                }
                else
                {
                    // The key holds the item as well as the code, so two items on one GL code stay
                    // separate lines.
                    foreach (IGrouping<string, DataRow> lCode in lInvoice.GroupBy(R => SdlData.GetString(R, "GLCode") + "|" + SdlData.GetInt(R, "ItemID")))
                    {
                        lLines.Add(line(lCode.ToArray()));
                    }
                }
                lDocument["Lines"] = lLines;
                lInvoices.Add(lDocument);
            }
            return lInvoices;
        }

        /// <summary>An invoice line of one or more transactions of one item.</summary>
        static JObject line(DataRow[] pRows)
        {
            // Amount includes tax, so Exclusive is the difference. For example, 115.00 with tax
            // 15.00 gives 100.00.
            decimal lTotal = pRows.Sum(R => SdlData.GetDecimal(R, "Amount"));
            decimal lTax = pRows.Sum(R => SdlData.GetDecimal(R, "TaxTotal"));
            return new JObject(new JProperty("Code", SdlData.GetString(pRows[0], "GLCode")), new JProperty("Description", itemName(pRows[0])),
                new JProperty("Comments", string.Join(", ", pRows.Select(R => SdlData.GetString(R, "Comments")).Where(C => C != "").Distinct())),
                new JProperty("Quantity", pRows.Sum(R => SdlData.GetInt(R, "Quantity"))), new JProperty("Tax", lTax), new JProperty("Exclusive", lTotal - lTax), new JProperty("Total", lTotal));
        }

        /// <summary>A transaction as a document: its debtor, invoice, dates, GL code, quantity and amounts.</summary>
        static JObject document(DataRow pRow)
        {
            int lReservationID = SdlData.GetInt(pRow, "ReservationID");
            int lAccountID = SdlData.GetInt(pRow, "AccountID");
            int lContactID = SdlData.GetInt(pRow, "ContactID");
            // The issue date where the invoice has one, else its creation date.
            DateTime lIssued = SdlData.Column(pRow, "IssueDate") != DBNull.Value ? SdlData.GetDate(pRow, "IssueDate") : SdlData.GetDate(pRow, "InvoiceCreated");
            DateTime lEffective = SdlData.GetDate(pRow, "DateEffective");
            decimal lTotal = SdlData.GetDecimal(pRow, "Amount");
            decimal lTax = SdlData.GetDecimal(pRow, "TaxTotal");
            int lInvoiceID = SdlData.GetInt(pRow, "InvoiceID");
            return new JObject(new JProperty("TransactionID", SdlData.GetInt(pRow, "TransactionID")), new JProperty("ResID", lReservationID), new JProperty("AccID", lAccountID),
                new JProperty("InvoiceID", lInvoiceID),
                new JProperty("Debtor", lAccountID > 0 ? SdlCache.GetAccountName(lAccountID) : lReservationID > 0 ? SdhReservation.GetGuestName(lReservationID) :
                                        lContactID > 0 ? SdlContact.GetTitleNameSurname(lContactID) : ""),
                new JProperty("DueDate", lIssued), new JProperty("IssueDateString", lInvoiceID > 0 ? lIssued.ToString("dd/MM/yyyy") : ""),
                new JProperty("CancelDate", SdlData.GetDate(pRow, "CancelDate")), new JProperty("CancelReason", SdlData.GetString(pRow, "CancelReason")),
                new JProperty("Date", SdlData.Column(pRow, "BankDate") != DBNull.Value ? SdlData.GetDate(pRow, "BankDate") : lEffective),
                new JProperty("DateCreated", SdlData.GetDate(pRow, "DateCreated")), new JProperty("DateEffective", lEffective),
                new JProperty("Reference", lInvoiceID > 0 && SdlData.GetString(pRow, "Comments") == "" ? SdlData.GetString(pRow, "InvoiceComments") : SdlData.GetString(pRow, "Comments")),
                new JProperty("Comments", SdlData.GetString(pRow, "Comments")), new JProperty("Description", itemName(pRow)),
                new JProperty("GLCode", SdlData.GetString(pRow, "GLCode")), new JProperty("GLDesc", SdlData.GetString(pRow, "GLDesc")),
                new JProperty("Qty", SdlData.GetInt(pRow, "Quantity")), new JProperty("Total", lTotal), new JProperty("ReportTotal", lTotal), new JProperty("ReportTax", lTax),
                new JProperty("PaymentTypeID", SdlData.GetInt(pRow, "PaymentTypeID")), new JProperty("ExpenseTypeID", SdlData.GetInt(pRow, "ExpenseTypeID")));
        }

        /// <summary>The name of the transaction's item: its product, levy, payment type or expense type.</summary>
        static string itemName(DataRow pRow)
        {
            int lID = SdlData.GetInt(pRow, "ItemID");
            // ItemID is the first non-null of the four item columns, and the same order picks
            // which name lookup runs.
            return SdlData.GetInt(pRow, "ProductID") > 0 ? SdhProducts.GetProductName(lID) : SdlData.GetInt(pRow, "LevyID") > 0 ? SdlCache.GetLevyName(lID) :
                   SdlData.GetInt(pRow, "PaymentTypeID") > 0 ? SdlCache.GetPaymentTypeName(lID) : SdlCache.GetExpenseTypeName(lID);
        }

        #endregion

        #region Accounting data and analysis mappings

        /// <summary>A revenue centre (SdlPOSRevenueCentres) and the GL account its takings post to (SdlGLCodes.POSRevenueID; "" where none).</summary>
        public class RevCentreMapping
        {
            public int POSRevenueID;
            public string RevenueCentre = "";
            public bool IsActive;
            public string GLAccount = "";
            public string GLAccountDescription = "";
        }

        /// <summary>The accounting summary of a close as JSON (pAccountingType a ReportAccountingType: a month-end, day-end or close-and-post numbered pExportID).</summary>
        public static JObject GetAccountingData(int pAccountingType, int pExportID)
        {
            return JObject.FromObject(SdlMonthEnds.GetAcountingSummaryData((ReportAccountingType)pAccountingType, pExportID));
        }

        /// <summary>The categories of the GL accounts the program maps to, each with its accounts; pErrorMessage says where none is mapped.</summary>
        public static List<AccountingCategory> GetAccountCategories(ref string pErrorMessage)
        {
            // Only rows with a GL account count. Categories come in account-type order, each with
            // its accounts sorted.
            List<AccountingCategory> lCategories = SdlData.GetTable("SELECT DISTINCT GLAccountType, GLAccount FROM SdlGLCodes WITH (NOLOCK) WHERE GLAccount IS NOT NULL AND GLAccount <> '' ORDER BY GLAccountType, GLAccount")
                .Rows.Cast<DataRow>().GroupBy(R => SdlData.GetString(R, "GLAccountType"))
                .Select(G => new AccountingCategory() { Category = G.Key, GLAccounts = G.Select(R => SdlData.GetString(R, "GLAccount")).ToList() }).ToList();
            // Where categories are found, pErrorMessage is left as it came.
            if (lCategories.Count == 0)
            {
                pErrorMessage = "No GL accounts are mapped";
            }
            return lCategories;
        }

        /// <summary>The analysis mappings of the revenue centres (SdlAnalysisMappings), of every accounting package.</summary>
        public static AnalysisMappings GetAnalysisMappings()
        {
            return new AnalysisMappings()
            {
                Categories = SdlData.GetTable("SELECT M.AccountingSystem, M.POSRevenueID, RC.Name, M.Category, M.OptionName FROM SdlAnalysisMappings M WITH (NOLOCK) " +
                                              "INNER JOIN SdlPOSRevenueCentres RC WITH (NOLOCK) ON RC.POSRevenueID = M.POSRevenueID ORDER BY M.AccountingSystem, RC.Name").Rows.Cast<DataRow>()
                    .Select(R => new AnalysisCategory()
                    {
                        AccountingSystem = SdlData.GetInt(R, "AccountingSystem"), POSRevenueID = SdlData.GetInt(R, "POSRevenueID"), RevenueCentre = SdlData.GetString(R, "Name"),
                        Category = SdlData.GetString(R, "Category"), Option = SdlData.GetString(R, "OptionName")
                    }).ToList()
            };
        }

        /// <summary>
        /// Replaces the analysis mappings of an accounting package; false, with the reason and nothing saved, where one names no
        /// revenue centre of the program or no category or option.
        /// </summary>
        public static bool SaveAnalysisMappings(List<AnalysisCategory> pMappings, int pAccountingSystem, out string pErrorMessage)
        {
            List<AnalysisCategory> lMappings = pMappings ?? new List<AnalysisCategory>();
            List<int> lCentres = SdlData.GetTable("SELECT POSRevenueID FROM SdlPOSRevenueCentres WITH (NOLOCK)").Rows.Cast<DataRow>().Select(R => SdlData.GetInt(R, "POSRevenueID")).ToList();
            // A blank or whitespace-only category or option is refused; the values saved are
            // trimmed.
            AnalysisCategory lWrong = lMappings.FirstOrDefault(M => !lCentres.Contains(M.POSRevenueID) || String.IsNullOrWhiteSpace(M.Category) || String.IsNullOrWhiteSpace(M.Option));
            if (lWrong != null)
            {
                pErrorMessage = "Revenue centre " + lWrong.POSRevenueID + " " + lWrong.RevenueCentre + " names no revenue centre of the program, or no category or option";
                return false;
            }
            PosDb.Execute("DELETE FROM SdlAnalysisMappings WHERE AccountingSystem = " + pAccountingSystem);
            foreach (AnalysisCategory lMapping in lMappings)
            {
                PosDb.Execute("INSERT INTO SdlAnalysisMappings (AccountingSystem, POSRevenueID, Category, OptionName) VALUES (" + pAccountingSystem + ", " + lMapping.POSRevenueID + ", " +
                              Utils.SQLString(lMapping.Category.Trim(), false) + ", " + Utils.SQLString(lMapping.Option.Trim(), false) + ")");
            }
            pErrorMessage = lMappings.Count + " analysis mappings saved";
            return true;
        }

        /// <summary>The revenue centres by name, each with the GL account its takings post to.</summary>
        public static List<RevCentreMapping> LoadRevCentreMapping()
        {
            // Where several code rows name a revenue centre, the first found is used; "" where
            // none.
            return SdlData.GetTable("SELECT RC.POSRevenueID, RC.Name, RC.IsActive, (SELECT TOP 1 G.GLAccount FROM SdlGLCodes G WITH (NOLOCK) WHERE G.POSRevenueID = RC.POSRevenueID) AS GLAccount, " +
                                    "(SELECT TOP 1 G.GLAccountDescription FROM SdlGLCodes G WITH (NOLOCK) WHERE G.POSRevenueID = RC.POSRevenueID) AS GLAccountDescription " +
                                    "FROM SdlPOSRevenueCentres RC WITH (NOLOCK) ORDER BY RC.Name").Rows.Cast<DataRow>()
                .Select(R => new RevCentreMapping()
                {
                    POSRevenueID = SdlData.GetInt(R, "POSRevenueID"), RevenueCentre = SdlData.GetString(R, "Name"), IsActive = SdlData.GetBool(R, "IsActive"),
                    GLAccount = SdlData.GetString(R, "GLAccount"), GLAccountDescription = SdlData.GetString(R, "GLAccountDescription")
                }).ToList();
        }

        #endregion
    }

    /// <summary>A debtor's share of what was posted: its name, balance, folio and account.</summary>
    public struct Debtor
    {
        public string Name;
        public decimal Balance;
        public int ReservationID;
        public int AccountID;
    }
}
