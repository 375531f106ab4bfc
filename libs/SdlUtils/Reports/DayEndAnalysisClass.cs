using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SdlUtils.Enums;
using SdlUtils.Structs;

namespace SdlUtils
{
    /// <summary>The day-end and accounting-summary analysis: the rows that the summary reports print.</summary>
    public partial class DayEndAnalysisClass
    {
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

        static string shortDate(DateTime pDate)
        {
            return pDate == DateTime.MinValue ? "" : pDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
