using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using DatabaseHandlers;
using SBase;
using SdlUtils.Enums;
using SdlUtils.Structs;

namespace SdlUtils
{
    /// <summary>The day-end and accounting-summary analysis: the rows that the summary reports print.</summary>
    public partial class DayEndAnalysisClass
    {
        #region Day-ends

        /// <summary>A day-end (SdSalesRecon): its date, total, whether accommodation of its day and a closing stock were in it, who made it.</summary>
        public class DayEndDataTableModel
        {
            public int SalesReconID;
            public DateTime SalesReconDate;
            public decimal DayEndTotal;
            public bool IncludeAccomm;
            public bool DoClosingStock;
            public string CreatedUser = "";
            public DateTime CreatedDate;
        }

        /// <summary>What the user chose for a day-end.</summary>
        public class outputModel
        {
            public bool DoClosingStock;
        }

        /// <summary>
        /// The day-ends numbered pFrom and on, newest first; where pSpecialText is given, those whose number, date (dd/MM/yyyy)
        /// or maker's name holds it.
        /// </summary>
        public static List<DayEndDataTableModel> loadDayEnds(int pFrom, string pSpecialText)
        {
            List<DayEndDataTableModel> lDayEnds = SdlData.GetTable("SELECT SalesReconID, SalesReconDate, DayEndTotal, IncludeAccomm, DoClosingStock, CreatedUserID, CreatedDate " +
                "FROM SdSalesRecon WITH (NOLOCK) WHERE SalesReconID >= " + pFrom + " ORDER BY SalesReconID DESC").Rows.Cast<DataRow>()
                .Select(R => new DayEndDataTableModel()
                {
                    SalesReconID = SdlData.GetInt(R, "SalesReconID"),
                    SalesReconDate = SdlData.GetDate(R, "SalesReconDate"),
                    DayEndTotal = SdlData.GetDecimal(R, "DayEndTotal"),
                    IncludeAccomm = SdlData.GetBool(R, "IncludeAccomm"),
                    DoClosingStock = SdlData.GetBool(R, "DoClosingStock"),
                    CreatedUser = SdlCache.UserDisplayName(SdlData.GetInt(R, "CreatedUserID")),
                    CreatedDate = SdlData.GetDate(R, "CreatedDate")
                }).ToList();
            if (String.IsNullOrWhiteSpace(pSpecialText))
            {
                return lDayEnds;
            }
            string lText = pSpecialText.Trim();
            return lDayEnds.Where(D => D.SalesReconID.ToString().Contains(lText) || D.SalesReconDate.ToString("dd/MM/yyyy").Contains(lText) ||
                                       D.CreatedUser.IndexOf(lText, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
        }

        /// <summary>The days after the last day-end at which the venue forces a day-end (SdVenue.DayEndForceDays; 0 for never).</summary>
        public static int GetDayEndForceDays(int pVenueID)
        {
            DataTable lVenue = SdlData.GetTable("SELECT DayEndForceDays FROM SdVenue WITH (NOLOCK) WHERE VenueID = " + pVenueID);
            return lVenue.Rows.Count == 0 ? 0 : SdlData.GetInt(lVenue.Rows[0], "DayEndForceDays");
        }

        /// <summary>The date of the last day-end; DateTime.MinValue where none was made.</summary>
        public static DateTime getLastDayEndDate()
        {
            return SdlData.GetDate(SdlData.GetTable("SELECT MAX(SalesReconDate) AS LastDate FROM SdSalesRecon WITH (NOLOCK)").Rows[0], "LastDate");
        }

        /// <summary>
        /// True where the day-end's step that generates the day's transactions has work for the (active) user: stays checked in
        /// whose room has no charge dated today.
        /// </summary>
        public static bool DayEndGenTransButton(int pActiveUserID)
        {
            if (!SdlCache.GetUserFromUserID(pActiveUserID).IsActive)
            {
                return false;
            }
            string lToday = "'" + DateTime.Today.ToString("yyyy-MM-dd") + "'";
            string lTomorrow = "'" + DateTime.Today.AddDays(1).ToString("yyyy-MM-dd") + "'";
            return Utils.CountRows("SdReservations R", "WHERE R.IsActive = " + DatabaseHandler.SQLBoolean(true) + " AND R.ReservationStatusID = " + (int)ResStatus.CheckedIn +
                " AND R.ProductID IS NOT NULL AND NOT EXISTS (SELECT 1 FROM SdTransactions T WHERE T.ReservationID = R.ReservationID AND T.ProductID = R.ProductID" +
                " AND T.Cancel_TransactionID IS NULL AND T.DateEffective >= " + lToday + " AND T.DateEffective < " + lTomorrow + ")") > 0;
        }

        #endregion

        #region Deposits

        public enum AccountingSummaryDepositsReportType
        {
            DepositsApplied,
            DepositsOnHand,
            DepositsOnHandSummary
        }

        /// <summary>A line of the deposits reports, as shown (texts); a line whose Folio is "Total" is a total.</summary>
        public class AccountingSummaryDepositsModel
        {
            public string Folio = "";
            public string EffectiveDate = "";
            public string BankDate = "";
            public string CaptureDate = "";
            public string PaymentDescription = "";
            public string GuestName = "";
            public string CompanyName = "";
            public string Amount = "";
        }

        #endregion

        #region Sales summary

        /// <summary>A posting line of the sales summary, as shown, with its tax lines.</summary>
        public class AccountingSummaryExportRow
        {
            public string Debtor;
            public string GLCode;
            public string GLDescription;
            public string Folio;
            public string EffectiveDate;
            public string BankDate;
            public string CaptureDate;
            public decimal? ExclTax;
            public decimal? Tax;
            public decimal? InclTax;
            public string TaxPercentage;
            public decimal? TotalCredit;
            public bool FontBold;
            public string Kind;
            public string RevenueCentre;
            public List<AccountingSummaryExportRow> SubRows = new List<AccountingSummaryExportRow>();
        }

        /// <summary>A sales summary: its accounting data and posting lines.</summary>
        public class AccountingSummaryExportModel
        {
            public AccountingExportStruct ReportData = new AccountingExportStruct();
            public List<AccountingSummaryExportRow> Rows = new List<AccountingSummaryExportRow>();
        }

        /// <summary>A sales summary sent to print.</summary>
        public class AccountingSummaryExportPrintingData
        {
            public AccountingSummaryExportModel itemData = new AccountingSummaryExportModel();
        }

        #endregion

        #region Deposits and sales summary

        /// <summary>
        /// The deposits of an accounting summary: those held at its close (payments on stays that begin after it), per payment or
        /// per stay for the summary; or those applied (held at the previous close, on stays that began since). A line "Total" ends them.
        /// </summary>
        public static List<AccountingSummaryDepositsModel> AccountingSummaryDeposits(AccountingExportStruct pData, AccountingSummaryDepositsReportType pReportType, ReportAccountingType pAccountingType, int pReconID)
        {
            List<DataRow> lRows = depositRows(pData.Balances, pReportType);
            List<AccountingSummaryDepositsModel> lLines = new List<AccountingSummaryDepositsModel>();
            foreach (IGrouping<int, DataRow> lStay in lRows.GroupBy(R => SdlData.GetInt(R, "ReservationID")))
            {
                IEnumerable<DataRow> lPayments = pReportType == AccountingSummaryDepositsReportType.DepositsOnHandSummary ? new[] { lStay.First() } : (IEnumerable<DataRow>)lStay;
                foreach (DataRow lRow in lPayments)
                {
                    bool lSummary = pReportType == AccountingSummaryDepositsReportType.DepositsOnHandSummary;
                    lLines.Add(new AccountingSummaryDepositsModel()
                    {
                        Folio = lStay.Key.ToString(),
                        EffectiveDate = lSummary ? "" : shortDate(SdlData.GetDate(lRow, "DateEffective")),
                        BankDate = lSummary ? "" : shortDate(SdlData.GetDate(lRow, "BankDate")),
                        CaptureDate = lSummary ? "" : shortDate(SdlData.GetDate(lRow, "DateCreated")),
                        PaymentDescription = lSummary ? "" : SdlData.ItemName(lRow),
                        GuestName = SdhReservation.GetGuestName(lStay.Key),
                        CompanyName = SdlData.GetInt(lRow, "AccountID") > 0 ? SdlCache.GetAccountName(SdlData.GetInt(lRow, "AccountID")) : "",
                        Amount = money(lSummary ? lStay.Sum(R => SdlData.GetDecimal(R, "Amount")) : SdlData.GetDecimal(lRow, "Amount"))
                    });
                }
            }
            lLines.Add(new AccountingSummaryDepositsModel() { Folio = "Total", Amount = money(lRows.Sum(R => SdlData.GetDecimal(R, "Amount"))) });
            return lLines;
        }

        /// <summary>The payments of the deposits of an accounting summary that were held at its close, or (DepositsApplied) that were applied since the close before it.</summary>
        static List<DataRow> depositRows(AccountingExportBalances pBalances, AccountingSummaryDepositsReportType pReportType)
        {
            DateTime lHeldAt = pReportType == AccountingSummaryDepositsReportType.DepositsApplied ? pBalances.PrevCloseDate : pBalances.CloseDate;
            string lSQL = "SELECT T.ReservationID, T.AccountID, T.PaymentTypeID, T.Amount, T.DateEffective, T.BankDate, T.DateCreated FROM SdTransactions T WITH (NOLOCK) " +
                          "INNER JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID = T.ReservationID WHERE T.PaymentTypeID IS NOT NULL AND T.Cancel_TransactionID IS NULL " +
                          "AND T.DateEffective <= " + DatabaseHandler.SQLDate(lHeldAt) + " AND R.DateArrival > " + DatabaseHandler.SQLDate(lHeldAt) +
                          (pReportType == AccountingSummaryDepositsReportType.DepositsApplied ? " AND R.DateArrival <= " + DatabaseHandler.SQLDate(pBalances.CloseDate) : "") +
                          " ORDER BY T.ReservationID, T.DateEffective, T.TransactionID";
            return SdlData.GetTable(lSQL).Rows.Cast<DataRow>().ToList();
        }

        /// <summary>What of the deposits that a Xero export posts was applied to stays, and what is left outstanding.</summary>
        public struct DepAppliedAndOutstandingStruct
        {
            public decimal DepositsApplied;
            public decimal DepositsOutstanding;
        }

        /// <summary>
        /// Splits the deposits pTotal (money received on stays still to begin) of an accounting summary for Xero: the deposits held at
        /// the close before it on stays that began by its close are applied (allocated to their invoices), the rest of pTotal stays outstanding.
        /// </summary>
        public static DepAppliedAndOutstandingStruct GetXeroDepAllocatedAndOutstanding(ReportAccountingType pAccountingType, int pReconID, decimal pTotal)
        {
            AccountingExportStruct lData = SdlMonthEnds.GetAcountingSummaryData(pAccountingType, pReconID);
            decimal lApplied = -depositRows(lData.Balances, AccountingSummaryDepositsReportType.DepositsApplied).Sum(R => SdlData.GetDecimal(R, "Amount"));
            return new DepAppliedAndOutstandingStruct() { DepositsApplied = lApplied, DepositsOutstanding = pTotal - lApplied };
        }

        /// <summary>
        /// The sales summary of an accounting summary: a bold line per kind and GL code (per revenue centre too where
        /// pDisplayRevCentres) with the amounts less tax, the tax and the amounts, then a line "Total".
        /// </summary>
        public static AccountingSummaryExportModel AccountingSummaryExportPrintReport(AccountingExportStruct pData, int pReconID, ReportAccountingType pAccountingType, bool pDisplayRevCentres)
        {
            AccountingSummaryExportModel lModel = new AccountingSummaryExportModel() { ReportData = pData };
            foreach (var lGroup in pData.Lines.GroupBy(L => new { L.Kind, L.GLCode, RevenueCentre = pDisplayRevCentres ? L.RevenueCentre : null }).OrderBy(G => G.Key.Kind).ThenBy(G => G.Key.GLCode))
            {
                AccountingSummaryExportRow lRow = amounts(new AccountingSummaryExportRow()
                {
                    Debtor = lGroup.Key.Kind, Kind = lGroup.Key.Kind, GLCode = lGroup.Key.GLCode, RevenueCentre = lGroup.Key.RevenueCentre, FontBold = true,
                    GLDescription = lGroup.First().GLDescription + (String.IsNullOrEmpty(lGroup.Key.RevenueCentre) ? "" : " - " + lGroup.Key.RevenueCentre)
                }, lGroup);
                lModel.Rows.Add(lRow);
            }
            lModel.Rows.Add(amounts(new AccountingSummaryExportRow() { Debtor = "Total", FontBold = true }, pData.Lines));
            return lModel;
        }

        /// <summary>The transactions of a line of the sales summary, each with its debtor, folio, dates, amounts and tax rate.</summary>
        public static List<AccountingSummaryExportRow> AccountingSummaryExportPrintReportSubItems(AccountingSummaryExportRow pItem, int pReconID, ReportAccountingType pAccountingType, bool pDisplayRevCentres)
        {
            return SdlMonthEnds.GetAcountingSummaryData(pAccountingType, pReconID).Lines
                .Where(L => L.Kind == pItem.Kind && L.GLCode == (pItem.GLCode ?? "") && (!pDisplayRevCentres || L.RevenueCentre == (pItem.RevenueCentre ?? "")))
                .Select(L => amounts(new AccountingSummaryExportRow()
                {
                    Debtor = L.Debtor, Kind = L.Kind, GLCode = L.GLCode, GLDescription = L.Description, RevenueCentre = L.RevenueCentre,
                    Folio = L.ReservationID > 0 ? L.ReservationID.ToString() : "", EffectiveDate = shortDate(L.DateEffective), BankDate = shortDate(L.BankDate),
                    CaptureDate = shortDate(L.DateCreated), TaxPercentage = L.TaxPercentage.ToString("0.##", CultureInfo.InvariantCulture) + "%"
                }, new[] { L })).ToList();
        }

        /// <summary>
        /// The transactions of a line of the close-and-post's sales summary (pItem: its kind, GL code and revenue centre), of the
        /// close-and-post pReconID or, where it is not made yet, of the one the dates and balances describe; of one debtor where
        /// pDebtor is given. Each with its debtor, folio, dates, amounts and tax rate.
        /// </summary>
        public static List<AccountingSummaryExportRow> GetCloseAndPostAccountingSummarySubItems(AccountingSummaryExportRow pItem, int pReconID, DateTime pCloseDate, decimal pClosingBalance, string pDebtor,
                                                                                              decimal pOpeningBalance, DateTime pPrevCloseDate, DateTime pDateExported, bool pDisplayRevCentres)
        {
            AccountingExportBalances lBalances = new AccountingExportBalances()
            {
                CloseDate = pCloseDate, PrevCloseDate = pPrevCloseDate, OpeningBalance = pOpeningBalance, ClosingBalance = pClosingBalance, ReportAccountingType = ReportAccountingType.Closure
            };
            return SdlAccountingExports.GetAccountingExportData(pReconID, lBalances, pDateExported).Lines
                .Where(L => L.Kind == pItem.Kind && L.GLCode == (pItem.GLCode ?? "") && (!pDisplayRevCentres || L.RevenueCentre == (pItem.RevenueCentre ?? "")) &&
                            (String.IsNullOrEmpty(pDebtor) || L.Debtor == pDebtor))
                .Select(L => amounts(new AccountingSummaryExportRow()
                {
                    Debtor = L.Debtor, Kind = L.Kind, GLCode = L.GLCode, GLDescription = L.Description, RevenueCentre = L.RevenueCentre,
                    Folio = L.ReservationID > 0 ? L.ReservationID.ToString() : "", EffectiveDate = shortDate(L.DateEffective), BankDate = shortDate(L.BankDate),
                    CaptureDate = shortDate(L.DateCreated), TaxPercentage = L.TaxPercentage.ToString("0.##", CultureInfo.InvariantCulture) + "%"
                }, new[] { L })).ToList();
        }

        static AccountingSummaryExportRow amounts(AccountingSummaryExportRow pRow, IEnumerable<AccountingExportStruct.Line> pLines)
        {
            pRow.InclTax = pLines.Sum(L => L.Amount);
            pRow.Tax = pLines.Sum(L => L.Tax);
            pRow.ExclTax = pRow.InclTax - pRow.Tax;
            return pRow;
        }

        #endregion

        #region Trial balance

        /// <summary>A line of the trial balance: a GL account (or, below one, a transaction) and what it is debited or credited.</summary>
        public class TrailBalanceRow
        {
            public string Kind = "";
            public string GLCode = "";
            public string GLDescription = "";
            public string Date = "";
            public decimal? Debit;
            public decimal? Credit;
            public bool FontBold;
        }

        /// <summary>The trial balance of an accounting summary: its balances, the GL accounts' lines and their totals.</summary>
        public class TrailBalanceModel
        {
            public AccountingExportBalances Balances = new AccountingExportBalances();
            public List<TrailBalanceRow> Rows = new List<TrailBalanceRow>();
            public decimal TotalDebit;
            public decimal TotalCredit;
        }

        /// <summary>A trial balance sent to print: the accounting summary it is of (day-end, month-end or close-and-post) and the trial balance as shown.</summary>
        public class ExportTrailBalancePrintingData
        {
            public int ReconID;
            public ReportAccountingType AccountingType;
            public TrailBalanceModel itemData = new TrailBalanceModel();
        }

        const string kTaxKind = "Tax";
        const string kDebtorsKind = "Debtors";

        /// <summary>
        /// The trial balance of an accounting summary: each kind and GL code is credited its transactions less tax (sales credited,
        /// payments debited, as the folio's amounts are turned), the tax account the tax, and the debtors control account the folio
        /// amounts; debits and credits come out equal.
        /// </summary>
        public static TrailBalanceModel TrailBalanceReport(AccountingExportStruct pData, int pReconID, ReportAccountingType pAccountingType)
        {
            TrailBalanceModel lModel = new TrailBalanceModel() { Balances = pData.Balances };
            foreach (var lAccount in pData.Lines.GroupBy(L => new { L.Kind, L.GLCode }).OrderBy(G => G.Key.Kind).ThenBy(G => G.Key.GLCode))
            {
                lModel.Rows.Add(trialLine(new TrailBalanceRow() { Kind = lAccount.Key.Kind, GLCode = lAccount.Key.GLCode, GLDescription = lAccount.First().GLDescription, FontBold = true },
                                          lAccount.Sum(L => L.Amount - L.Tax)));
            }
            if (pData.Lines.Any(L => L.Tax != 0))
            {
                lModel.Rows.Add(trialLine(new TrailBalanceRow() { Kind = kTaxKind, GLDescription = "Tax", FontBold = true }, pData.Lines.Sum(L => L.Tax)));
            }
            lModel.Rows.Add(trialLine(new TrailBalanceRow() { Kind = kDebtorsKind, GLDescription = "Debtors control", FontBold = true }, -pData.Lines.Sum(L => L.Amount)));
            lModel.TotalDebit = lModel.Rows.Sum(R => R.Debit ?? 0);
            lModel.TotalCredit = lModel.Rows.Sum(R => R.Credit ?? 0);
            return lModel;
        }

        /// <summary>The transactions of a line of the trial balance, each debited or credited as it goes to that account.</summary>
        public static List<TrailBalanceRow> TrailBalancePrintReportSubItems(TrailBalanceRow pItem, int pReconID, ReportAccountingType pAccountingType)
        {
            List<TrailBalanceRow> lRows = new List<TrailBalanceRow>();
            foreach (AccountingExportStruct.Line lLine in SdlMonthEnds.GetAcountingSummaryData(pAccountingType, pReconID).Lines)
            {
                decimal lAmount = pItem.Kind == kTaxKind ? lLine.Tax : pItem.Kind == kDebtorsKind ? -lLine.Amount : lLine.Amount - lLine.Tax;
                if ((pItem.Kind == kTaxKind || pItem.Kind == kDebtorsKind || (lLine.Kind == pItem.Kind && lLine.GLCode == (pItem.GLCode ?? ""))) && lAmount != 0)
                {
                    lRows.Add(trialLine(new TrailBalanceRow() { Kind = lLine.Kind, GLCode = lLine.GLCode, GLDescription = lLine.Description + " - " + lLine.Debtor, Date = shortDate(lLine.DateEffective) }, lAmount));
                }
            }
            return lRows;
        }

        /// <summary>The row credited pAmount (debited where it is negative).</summary>
        static TrailBalanceRow trialLine(TrailBalanceRow pRow, decimal pAmount)
        {
            if (pAmount < 0)
            {
                pRow.Debit = -pAmount;
            }
            else
            {
                pRow.Credit = pAmount;
            }
            return pRow;
        }

        #endregion

        #region Ledgers

        /// <summary>A line of a ledger: a debtor (account or stay) and its balance, or, below one, a transaction of it.</summary>
        public class LedgerRow
        {
            public string Debtor = "";
            public int AccountID;
            public int ReservationID;
            public string Date = "";
            public decimal Balance;
        }

        /// <summary>A ledger at a day-end: its debtors, the casual sales (neither account nor stay) and the total.</summary>
        public class LedgerModel<TRow> where TRow : LedgerRow
        {
            public DateTime ReconDate;
            public List<TRow> Rows = new List<TRow>();
            public decimal CasualSales;
            public decimal Total;
        }

        public class DebtorLedgerRow : LedgerRow { }
        public class GuestLedgerRow : LedgerRow { }
        public class DepositLedgerRow : LedgerRow { }
        public class DebtorLedgerModel : LedgerModel<DebtorLedgerRow> { }
        public class GuestLedgerModel : LedgerModel<GuestLedgerRow> { }
        public class DepositLedgerModel : LedgerModel<DepositLedgerRow> { }

        /// <summary>A ledger sent to print: the day-end it is of and the ledger as shown.</summary>
        public class DebtorLedgerPrintingData
        {
            public int ReconID;
            public DebtorLedgerModel itemData = new DebtorLedgerModel();
        }

        public class GuestLedgerPrintingData
        {
            public int ReconID;
            public GuestLedgerModel itemData = new GuestLedgerModel();
        }

        public class DepositLedgerPrintingData
        {
            public int ReconID;
            public DepositLedgerModel itemData = new DepositLedgerModel();
        }

        /// <summary>The debtors ledger: accounts and departed guests, and the casual sales.</summary>
        public static DebtorLedgerModel DebtorprintReport(AccountingReconStruct pLedger, int pReconID)
        {
            return ledger<DebtorLedgerModel, DebtorLedgerRow>(pLedger);
        }

        public static List<DebtorLedgerRow> DebtorLedgerPrintReportSubItems(DebtorLedgerRow pItem, int pReconID)
        {
            return ledgerTransactions(pItem, pReconID, (R, D) => !SdhDebtors.Ledgers.InHouse(R, D));
        }

        /// <summary>The guest ledger: guests in house or to arrive, and the accounts billed on their stays.</summary>
        public static GuestLedgerModel GuestLedgerPrintReport(AccountingReconStruct pLedger, int pReconID)
        {
            return ledger<GuestLedgerModel, GuestLedgerRow>(pLedger);
        }

        public static List<GuestLedgerRow> GuestLedgerPrintReportSubItems(GuestLedgerRow pItem, int pReconID)
        {
            return ledgerTransactions(pItem, pReconID, SdhDebtors.Ledgers.InHouse);
        }

        /// <summary>The deposit ledger: the payments held on stays still to begin, per guest or paying account.</summary>
        public static DepositLedgerModel DepositLedgerPrintReport(AccountingReconStruct pLedger, int pReconID)
        {
            return ledger<DepositLedgerModel, DepositLedgerRow>(pLedger);
        }

        public static List<DepositLedgerRow> DepositLedgerPrintReportSubItems(DepositLedgerRow pItem, int pReconID)
        {
            return ledgerTransactions(pItem, pReconID, SdhDebtors.Ledgers.Deposit);
        }

        static TModel ledger<TModel, TRow>(AccountingReconStruct pLedger) where TModel : LedgerModel<TRow>, new() where TRow : LedgerRow, new()
        {
            TModel lModel = new TModel() { ReconDate = pLedger.ReconDate, CasualSales = pLedger.ClosingBalance };
            lModel.Rows.AddRange(pLedger.Accounts.Concat(pLedger.Guests).Select(I => new TRow() { Debtor = I.Debtor, AccountID = I.AccountID, ReservationID = I.ReservationID, Balance = I.Balance }));
            lModel.Total = lModel.Rows.Sum(R => R.Balance) + lModel.CasualSales;
            return lModel;
        }

        /// <summary>The transactions of a ledger's debtor (its account, else its stay) that the ledger holds at the day-end.</summary>
        static List<TRow> ledgerTransactions<TRow>(TRow pItem, int pReconID, Func<DataRow, DateTime, bool> pInLedger) where TRow : LedgerRow, new()
        {
            DateTime lDate;
            return SdhDebtors.Ledgers.Transactions(pReconID, out lDate).Rows.Cast<DataRow>()
                .Where(R => pInLedger(R, lDate) && (pItem.AccountID > 0 ? SdlData.GetInt(R, "AccountID") == pItem.AccountID
                                                                        : SdlData.GetInt(R, "AccountID") <= 0 && SdlData.GetInt(R, "ReservationID") == pItem.ReservationID))
                .Select(R => new TRow()
                {
                    Debtor = SdlData.ItemName(R), AccountID = SdlData.GetInt(R, "AccountID"), ReservationID = SdlData.GetInt(R, "ReservationID"),
                    Date = shortDate(SdlData.GetDate(R, "DateEffective")), Balance = SdlData.GetDecimal(R, "Amount")
                }).ToList();
        }

        #endregion


        static string shortDate(DateTime pDate)
        {
            return pDate == DateTime.MinValue ? "" : pDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
        }

        static string money(decimal pAmount)
        {
            return pAmount.ToString("#,##0.00", CultureInfo.InvariantCulture);
        }
    }
}
