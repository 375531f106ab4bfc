// An example of the caller's part for the library calls that no action of the web host makes, reading the program's
// App.config (its connection string and settings):
//   report                                            lists the reports (ReportsList.GetReportsList)
//   report <ClassName> <its dates or IDs> <file.xlsx> writes that report's workbook (dates as yyyy-MM-dd)
//   channels <venueID> <channelID>:<name> …           puts those channels of the venue on the channel hub (VenueChannels.UploadVenueChannels)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ChannelManagement;
using ChannelManagement.Classes;
using SBase;
using SdlUtils;
using SdlUtils.Enums;
using SdlUtils.Structs;
using TorteBex;
using TorteBex.Accounting_Close_and_Post;
using TorteBex.Debtors;
using TorteBex.Deposits;
using TorteBex.ReportConverter;
using static SdlUtils.DayEndAnalysisClass;

namespace Example
{
    partial class Program
    {
        #region Reports

        /// <summary>Each report: the arguments it takes and its workbook made from them.</summary>
        static readonly Dictionary<string, (string Args, Func<string[], byte[]> Workbook)> mReports = new Dictionary<string, (string, Func<string[], byte[]>)>()
        {
            ["DisplayAsPosted"] = ("<exportID> <summarise> <guestsOnly> <closeDate> <prevCloseDate> <openingBalance>", A => xl(new DisplayAsPosted().DisplayAsPostedReport(I(A[0]), B(A[1]), B(A[2]), D(A[3]), D(A[4]), M(A[5])))),
            ["ExportSummary"] = ("<MonthEnd|DayEnd|ClosePost> <reconID>", A => xl(new ExportSummary().doExportSummaryPrint(I(A[1]), summary(A, false)))),
            ["ExportDetail"] = ("<MonthEnd|DayEnd|ClosePost> <reconID>", A => new ExportDetail(I(A[1]), summary(A, true)).GetBytes()),
            ["AllUninvoicedTransactions"] = ("<start> <end> <charges> <expenses> <payments>", A => xl(new AllUninvoicedTransactions().AllUninvoicedTransactionsReport(D(A[0]), D(A[1]), B(A[2]), B(A[3]), B(A[4])))),
            ["GuestUninvoicedTransactions"] = ("<start> <end> <charges> <expenses> <payments>", A => xl(new GuestUninvoicedTransactions().GuestUninvoicedTransactionsReport(D(A[0]), D(A[1]), B(A[2]), B(A[3]), B(A[4])))),
            ["CreditBalances"] = ("<date>", A => xl(new CreditBalances().CreditBalancesReport(D(A[0])))),
            ["DebtorCreditBalance"] = ("", A => xl(new DebtorCreditBalance().DebtorCreditBalanceReport())),
            ["DebtorsBasedOnTransactions"] = ("<date>", A => xl(new DebtorsBasedOnTransactions().DebtorsBasedOnTransactionsReport(D(A[0])))),
            ["DebtorsClosingBalance"] = ("<reconID>", A => xl(new DebtorsClosingBalance().DebtorsClosingBalanceReport(I(A[0])))),
            ["InHouseClosingBalance"] = ("<reconID>", A => xl(new InHouseClosingBalance().InHouseClosingBalanceReport(I(A[0])))),
            ["PatronAccounts"] = ("<date>", A => xl(new PatronAccounts().PatronAccountsReport(D(A[0])))),
            ["PatronAccountsCustom"] = ("<date>", A => xl(new PatronAccountsCustom().PatronAccountsCustomReport(D(A[0])))),
            ["StaffAccounts"] = ("<date>", A => xl(new StaffAccounts().StaffAccountsReport(D(A[0])))),
            ["StaffAccountsCustom"] = ("<date>", A => xl(new StaffAccountsCustom().StaffAccountsCustomReport(D(A[0])))),
            ["RefundsReport"] = ("<start> <end> <processed> <unprocessed> <all> <accounts> <companies> <guests> <payByAccountID|-1> <refundExpenseTypeID|-1>",
                                 A => xl(new RefundsReport().GetRefundsReport(D(A[0]), D(A[1]), B(A[2]), B(A[3]), B(A[4]), B(A[5]), B(A[6]), B(A[7]), I(A[8]), I(A[9])))),
            ["RetainedCredits"] = ("", A => xl(new RetainedCredits().GetRetainedCreditsReport())),
            ["DepositsHeld"] = ("<date>", A => xl(new DepositsHeld().DepositsHeldReport(D(A[0]))))
        };

        static byte[] xl(Report pReport)
        {
            return Converter.ConvertToExcel(pReport);
        }

        /// <summary>The sales summary of a month-end, day-end or close-and-post, with each line's transactions where pWithTransactions.</summary>
        static AccountingSummaryExportPrintingData summary(string[] pArgs, bool pWithTransactions)
        {
            ReportAccountingType lType = (ReportAccountingType)Enum.Parse(typeof(ReportAccountingType), pArgs[0], true);
            AccountingSummaryExportModel lModel = AccountingSummaryExportPrintReport(SdlMonthEnds.GetAcountingSummaryData(lType, I(pArgs[1])), I(pArgs[1]), lType, false);
            foreach (AccountingSummaryExportRow lRow in lModel.Rows.Where(R => pWithTransactions && R.Debtor != "Total"))
            {
                lRow.SubRows = AccountingSummaryExportPrintReportSubItems(lRow, I(pArgs[1]), lType, false);
            }
            return new AccountingSummaryExportPrintingData() { itemData = lModel };
        }

        static int I(string pText) { return Int32.Parse(pText, CultureInfo.InvariantCulture); }
        static bool B(string pText) { return Boolean.Parse(pText); }
        static decimal M(string pText) { return Decimal.Parse(pText, CultureInfo.InvariantCulture); }
        static DateTime D(string pText) { return DateTime.ParseExact(pText, "yyyy-MM-dd", CultureInfo.InvariantCulture); }

        /// <summary>Writes the report pArgs[0]'s workbook into the file that ends pArgs; lists the reports where no report is named.</summary>
        static int report(string[] pArgs)
        {
            if (pArgs.Length == 0)
            {
                foreach (ReportInfo lInfo in ReportsList.GetReportsList(true))
                {
                    Console.WriteLine(lInfo.mReportID + "\t" + lInfo.mHeader + "\t" + lInfo.mName);
                }
                Console.WriteLine("Written here: " + String.Join(", ", mReports.Keys));
                return 0;
            }
            if (!mReports.TryGetValue(pArgs[0], out var lReport) || pArgs.Length != lReport.Args.Count(C => C == '<') + 2)
            {
                Console.Error.WriteLine(lReport.Workbook == null ? "No report " + pArgs[0] + "; written here: " + String.Join(", ", mReports.Keys)
                                                                 : "Usage: report " + pArgs[0] + " " + lReport.Args + (lReport.Args == "" ? "" : " ") + "<file.xlsx>");
                return 2;
            }
            File.WriteAllBytes(pArgs[pArgs.Length - 1], lReport.Workbook(pArgs.Skip(1).ToArray()));
            Console.WriteLine("Written " + pArgs[pArgs.Length - 1]);
            return 0;
        }

        #endregion

        #region Channels

        /// <summary>Puts the channels "channelID:name" of pArgs (after the venue's ID) on the channel hub for the venue.</summary>
        static int channels(string[] pArgs)
        {
            int lVenueID = I(pArgs[0]);
            ChannelManagementStructs.VenueChannelInfo[] lChannels = pArgs.Skip(1).Select(A => A.Split(new[] { ':' }, 2)).Select(C => new ChannelManagementStructs.VenueChannelInfo()
            {
                mChannel = new SdlChannel() { ChannelID = I(C[0]), Name = C[1] },
                mVenueChannel = new SdlVenueChannel() { ChannelID = I(C[0]), VenueID = lVenueID, Rates = new List<SdlVenueChannel.VenueChannelRatesStruct>() },
                ProductIDs = new List<int>()
            }).ToArray();
            if (!VenueChannels.UploadVenueChannels(lChannels, out string lMessage))
            {
                Console.Error.WriteLine("Not saved: " + lMessage);
                return 1;
            }
            Console.WriteLine("On the hub for venue " + lVenueID + ": " + String.Join(", ", VenueChannels.GetVenueChannels(lVenueID).Select(C => C.mChannel.ChannelID + ":" + C.mChannel.Name)));
            return 0;
        }

        #endregion

        static int Main(string[] args)
        {
            try
            {
                if (args.Length > 0 && args[0] == "pos") { return pos(args.Skip(1).ToArray()); }
                if (args.Length > 0 && (args[0] == "report" || args[0] == "reports"))
                {
                    return report(args.Skip(1).ToArray());
                }
                if (args.Length > 2 && args[0] == "channels" && args.Skip(2).All(A => A.Contains(":")))
                {
                    return channels(args.Skip(1).ToArray());
                }
                Console.Error.WriteLine("Usage: report [<ClassName> <its dates or IDs> <file.xlsx>] | channels <venueID> <channelID>:<name> … | pos …");
                return 2;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.EXCEPTION);
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
        }
    }
}
