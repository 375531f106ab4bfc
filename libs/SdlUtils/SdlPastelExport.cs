using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using DatabaseHandlers;
using SBase;

namespace SdlUtils
{
    /// <summary>
    /// The export of a month-end (or a day-end) to the Pastel accounting package: which transactions count as
    /// charges, levies, expenses, payments and reversals of the period (the SQL WHERE clauses that the month-end
    /// reports share), and the Pastel general-journal import file made from them, one line per GL posting.
    /// </summary>
    public partial class SdlPastelExport
    {
        int mReconID;
        DateTime mExportDate;
        bool mIsDayEnd;
        bool mIsClosePost;
        string mFileName = "";
        string mFileText = "";

        public SdlPastelExport(int pReconID, DateTime pExportDate, bool pIsDayEnd)
        {
            mReconID = pReconID;
            mExportDate = pExportDate;
            mIsDayEnd = pIsDayEnd;
        }

        /// <summary>The export of a month-end, day-end or close-and-post (whose transactions hold its ID in Pastel_ExportID).</summary>
        public SdlPastelExport(int pReconID, DateTime pExportDate, Enums.ReportAccountingType pType) : this(pReconID, pExportDate, pType == Enums.ReportAccountingType.DayEnd)
        {
            mIsClosePost = pType == Enums.ReportAccountingType.ClosePost;
        }

        /// <summary>The month-end (or day-end) that is exported.</summary>
        public int RecondID
        {
            get { return mReconID; }
        }

        /// <summary>The lines of the last export kept by Export (pKeepFile), one a posting, as the file holds them.</summary>
        public string ExportText
        {
            get { return mFileText; }
        }

        #region Period WHERE clauses

        /// <summary>The column that ties a transaction to the period: MonthEndID, or SalesReconID for a day-end.</summary>
        string periodColumn(bool pReversed)
        {
            return "SdTransactions." + (pReversed ? "Reversed_" : "") + (mIsClosePost ? "Pastel_ExportID" : mIsDayEnd ? "SalesReconID" : "MonthEndID");
        }

        string periodWhere(string pItemColumn)
        {
            return " WHERE SdTransactions." + pItemColumn + " IS NOT NULL AND SdTransactions.ExcludeMonthEnds = " + DatabaseHandler.SQLBoolean(false)
                + " AND " + periodColumn(false) + " = " + mReconID;
        }

        /// <summary>The sales of products posted in the period.</summary>
        public string GetChargesSQLWhere()
        {
            return periodWhere("ProductID");
        }

        /// <summary>The levies posted in the period.</summary>
        public string GetLeviesSQLWhere()
        {
            return periodWhere("LevyID");
        }

        /// <summary>The expenses (refunds, discounts, …) posted in the period.</summary>
        public string GetExpensesSQLWhere()
        {
            return periodWhere("ExpenseTypeID");
        }

        /// <summary>The payments received in the period.</summary>
        public string GetPaymentsSQLWhere()
        {
            return periodWhere("PaymentTypeID");
        }

        /// <summary>The transactions of this or an earlier period that were reversed (cancelled) in the period.</summary>
        public string GetReversalsSQLWhere()
        {
            return " WHERE SdTransactions.ExcludeMonthEnds = " + DatabaseHandler.SQLBoolean(false) + " AND " + periodColumn(true) + " = " + mReconID;
        }

        static string rangeWhere(string pItemColumn, int pFromMonthEndID, int pToMonthEndID)
        {
            return "WHERE SdTransactions." + pItemColumn + " IS NOT NULL AND SdTransactions.ExcludeMonthEnds = " + DatabaseHandler.SQLBoolean(false)
                + " AND SdTransactions.MonthEndID >= " + pFromMonthEndID + " AND SdTransactions.MonthEndID <= " + pToMonthEndID;
        }

        /// <summary>The sales of products posted in the month-ends from pFromMonthEndID to pToMonthEndID.</summary>
        public static string GetChargesSQLWhere(int pFromMonthEndID, int pToMonthEndID)
        {
            return rangeWhere("ProductID", pFromMonthEndID, pToMonthEndID);
        }

        /// <summary>The levies posted in the month-ends from pFromMonthEndID to pToMonthEndID.</summary>
        public static string GetLeviesSQL(int pFromMonthEndID, int pToMonthEndID)
        {
            return rangeWhere("LevyID", pFromMonthEndID, pToMonthEndID);
        }

        public static string GetExpensesSQLWhere(int pFromMonthEndID, int pToMonthEndID)
        {
            return rangeWhere("ExpenseTypeID", pFromMonthEndID, pToMonthEndID);
        }

        public static string GetPaymentsSQLWhere(int pFromMonthEndID, int pToMonthEndID)
        {
            return rangeWhere("PaymentTypeID", pFromMonthEndID, pToMonthEndID);
        }

        /// <summary>The transactions reversed in the month-ends from pFromMonthEndID to pToMonthEndID.</summary>
        public static string GetReversalsSQLWhere(int pFromMonthEndID, int pToMonthEndID)
        {
            return "WHERE SdTransactions.ExcludeMonthEnds = " + DatabaseHandler.SQLBoolean(false)
                + " AND SdTransactions.Reversed_MonthEndID >= " + pFromMonthEndID + " AND SdTransactions.Reversed_MonthEndID <= " + pToMonthEndID;
        }

        #endregion

        #region Export

        /// <summary>One posting of the export: a GL (G) or debtor account (D) line.</summary>
        struct PastelLine
        {
            public string mType;
            public string mAccount;
            public string mReference;
            public string mDescription;
            public decimal mAmount;
            public decimal mTax;
        }

        /// <summary>
        /// Makes the Pastel general-journal import of the period. Each transaction goes to its item's GL account with
        /// the sign turned (sales and levies, positive on the folio, are credited excluding tax with the tax beside them;
        /// payments, negative on the folio, are debited), reversals the other way; the debtors take the folio amounts, per debtor account where pGroupAccounts, else on the debtors control account. With
        /// pSummarise each GL account gets one line. Transactions without a GL code are named in pErrMsg and left out;
        /// the file is kept for GetExportAsZipFileBytes where pKeepFile.
        /// </summary>
        public bool Export(bool pSummarise, bool pGroupAccounts, ref string pErrMsg, bool pKeepFile)
        {
            try
            {
                List<PastelLine> lLines = new List<PastelLine>();
                List<string> lMissing = new List<string>();
                addLines(lLines, lMissing, GetChargesSQLWhere(), "ProductID", "SdlProducts", -1);
                addLines(lLines, lMissing, GetLeviesSQLWhere(), "LevyID", "SdlLevies", -1);
                addLines(lLines, lMissing, GetExpensesSQLWhere(), "ExpenseTypeID", "SdlExpenseTypes", -1);
                addLines(lLines, lMissing, GetPaymentsSQLWhere(), "PaymentTypeID", "SdlPaymentTypes", -1);
                // a close-and-post holds a reversed line and its reversal both, so it has no reversals of its own
                foreach (string lItem in mIsClosePost ? new string[0] : new[] { "ProductID", "LevyID", "ExpenseTypeID", "PaymentTypeID" })
                {
                    string lTable = lItem == "ProductID" ? "SdlProducts" : lItem == "LevyID" ? "SdlLevies" : lItem == "ExpenseTypeID" ? "SdlExpenseTypes" : "SdlPaymentTypes";
                    addLines(lLines, lMissing, GetReversalsSQLWhere() + " AND SdTransactions." + lItem + " IS NOT NULL", lItem, lTable, 1);
                }

                List<PastelLine> lGL = lLines.Where(L => L.mType == "G").ToList();
                if (pSummarise)
                {
                    lGL = lGL.GroupBy(L => L.mAccount).Select(G => new PastelLine()
                    {
                        mType = "G",
                        mAccount = G.Key,
                        mReference = referenceText(),
                        mDescription = G.First().mDescription,
                        mAmount = G.Sum(L => L.mAmount),
                        mTax = G.Sum(L => L.mTax)
                    }).ToList();
                }
                List<PastelLine> lDebtors = lLines.Where(L => L.mType == "D").ToList();
                if (!pGroupAccounts)
                {
                    lDebtors = new List<PastelLine>();
                    if (lLines.Count > 0)
                    {
                        lDebtors.Add(new PastelLine() { mType = "G", mAccount = debtorsControlAccount(), mReference = referenceText(), mDescription = "Debtors control", mAmount = lLines.Where(L => L.mType == "D").Sum(L => L.mAmount) });
                    }
                }
                else
                {
                    lDebtors = lDebtors.GroupBy(L => L.mAccount).Select(G => new PastelLine() { mType = "D", mAccount = G.Key, mReference = referenceText(), mDescription = G.First().mDescription, mAmount = G.Sum(L => L.mAmount) }).ToList();
                }

                StringBuilder lText = new StringBuilder();
                string lPeriod = financialPeriod().ToString(CultureInfo.InvariantCulture);
                string lDate = mExportDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
                foreach (PastelLine lLine in lGL.Concat(lDebtors))
                {
                    lText.Append(String.Join(",", new[] { lPeriod, lDate, lLine.mType, quote(lLine.mAccount), quote(lLine.mReference), quote(lLine.mDescription),
                        lLine.mAmount.ToString("0.00", CultureInfo.InvariantCulture), lLine.mTax != 0 ? "1" : "0", lLine.mTax.ToString("0.00", CultureInfo.InvariantCulture) }));
                    lText.Append("\r\n");
                }
                if (pKeepFile)
                {
                    mFileName = (mIsClosePost ? "ClosePost_" : mIsDayEnd ? "DayEnd_" : "MonthEnd_") + mReconID + "_" + mExportDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".txt";
                    mFileText = lText.ToString();
                }
                if (lMissing.Count > 0)
                {
                    pErrMsg = "No GL code for: " + String.Join(", ", lMissing.Distinct());
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                pErrMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// The GL postings of the period's transactions of one kind (pItem names the item's column and pItemTable its
        /// table), and the debtor line (account or folio) that each is charged to: pSign -1 turns the folio amount into
        /// the GL posting, +1 (a reversal) keeps it.
        /// </summary>
        void addLines(List<PastelLine> pLines, List<string> pMissing, string pWhere, string pItem, string pItemTable, int pSign)
        {
            string lSQL = "SELECT SdTransactions.TransactionID, SdTransactions." + pItem + ", SdTransactions.Amount, "
                + "ISNULL(SdTransactions.Tax1, 0) + ISNULL(SdTransactions.Tax2, 0) + ISNULL(SdTransactions.Tax3, 0) + ISNULL(SdTransactions.Tax4, 0) + ISNULL(SdTransactions.Tax5, 0), "
                + "(SELECT TOP 1 G.GLAccount FROM SdlGLCodes G WITH (NOLOCK) WHERE G." + pItem + " = SdTransactions." + pItem + "), "
                + "(SELECT TOP 1 I.Name FROM " + pItemTable + " I WITH (NOLOCK) WHERE I." + pItem + " = SdTransactions." + pItem + "), "
                + "SdTransactions.AccountID, SdTransactions.ReservationID "
                + "FROM SdTransactions WITH (NOLOCK) " + pWhere + " ORDER BY SdTransactions.TransactionID";
            foreach (DataRow lRow in SdlData.GetTable(lSQL).Rows)
            {
                string lGL = Utils.SQLObjectGetString(lRow[4]);
                string lName = Utils.SQLObjectGetString(lRow[5]);
                if (lGL == "")
                {
                    pMissing.Add(lName != "" ? lName : pItem + " " + Utils.SQLObjectGetString(lRow[1]));
                    continue;
                }
                decimal lAmount = Utils.SQLObjectGetDecimal(lRow[2]);
                decimal lTax = Utils.SQLObjectGetDecimal(lRow[3]);
                string lReference = referenceText() + "/" + Utils.SQLObjectGetString(lRow[0]);
                pLines.Add(new PastelLine() { mType = "G", mAccount = lGL, mReference = lReference, mDescription = lName, mAmount = pSign * (lAmount - lTax), mTax = pSign * lTax });
                int lAccountID = Utils.SQLGetObjectZeroId(lRow[6]);
                int lReservationID = Utils.SQLGetObjectZeroId(lRow[7]);
                string lDebtor = lAccountID > 0 ? "ACC" + lAccountID : lReservationID > 0 ? "RES" + lReservationID : "CASH";
                string lDebtorName = lAccountID > 0 ? SdlCache.GetAccountName(lAccountID) : lReservationID > 0 ? "Folio " + lReservationID : "Casual sales";
                pLines.Add(new PastelLine() { mType = "D", mAccount = lDebtor, mReference = lReference, mDescription = lDebtorName, mAmount = -pSign * lAmount });
            }
        }

        string referenceText()
        {
            return (mIsClosePost ? "CP" : mIsDayEnd ? "DE" : "ME") + mReconID;
        }

        /// <summary>The GL account of the debtors control: the GL code that names no item.</summary>
        static string debtorsControlAccount()
        {
            DataTable lTable = SdlData.GetTable("SELECT TOP 1 GLAccount FROM SdlGLCodes WITH (NOLOCK) WHERE ProductID IS NULL AND LevyID IS NULL "
                + "AND ExpenseTypeID IS NULL AND PaymentTypeID IS NULL AND PosRevenueID IS NULL AND GLAccount IS NOT NULL");
            return lTable.Rows.Count == 0 ? "DEBTORS" : Utils.SQLObjectGetString(lTable.Rows[0][0]);
        }

        /// <summary>The period (1-12) of the financial year that the export date falls in.</summary>
        int financialPeriod()
        {
            return (mExportDate.Month - SdlCache.ActiveVenue.YearEnd + 11) % 12 + 1;
        }

        static string quote(string pText)
        {
            return "\"" + (pText ?? "").Replace("\"", "'") + "\"";
        }

        /// <summary>The export file, zipped; an empty zip where Export kept no file.</summary>
        public byte[] GetExportAsZipFileBytes()
        {
            using (MemoryStream lStream = new MemoryStream())
            {
                using (ZipArchive lZip = new ZipArchive(lStream, ZipArchiveMode.Create, true))
                {
                    if (mFileName != "")
                    {
                        using (StreamWriter lWriter = new StreamWriter(lZip.CreateEntry(mFileName).Open(), Encoding.ASCII))
                        {
                            lWriter.Write(mFileText);
                        }
                    }
                }
                return lStream.ToArray();
            }
        }

        #endregion
    }
}
