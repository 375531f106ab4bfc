// An example of the caller's part for the library calls that no action of the web host makes, reading the program's
// App.config (its connection string and settings):
//   report [<appType>]                                lists the reports (ReportsList.GetReportsList), those the app type shows (FilterOutReports)
//   report <ClassName> <its dates or IDs> <file.xlsx> writes that report's workbook (dates as yyyy-MM-dd), e.g. Contacts
//   reversals                                         sets to 0 the lines that would make a day-end count an edit twice (DayEnd.CheckReversals)
//   channels <venueID> <channelID>:<name>[:website] … puts those channels of the venue (its own website's marked) on the channel hub
//                                                     (VenueChannels.UploadVenueChannels)
//   channels show <venueID>                           what the hub holds for the venue, read as the channel-management screen reads it
//   channels bookingcom <venueID> <propertyID> [open | rates | hotelcode <hotelCode> <userID> | remove <userID>]
//                                                     a Booking.com property pulled by its hotel code and checked; its rooms opened, rate plans
//                                                     sent, hotel code changed, or the property removed
//   channels gallery <venueID> <propertyID> <picture file> …   uploads the property's gallery images (ChannelProperty.UploadGalleryImages)
//   channels gallery <venueID> image <imageID>        reads one back (ChannelProperty.LoadGalleryImage)
//   channels reservations <venueID> <userID>          resends the venue's reservations to the hub (Venue.UploadReservations)
//   channels offline <venueID> <userID>               takes the venue off the internet (Venue.DeleteVenueInfoFromInternet)
//   pos <job> …                                       a POS terminal's part for StandalonePOS's tab jobs (Pos.cs)
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using ChannelManagement;
using ChannelManagement.Channels;
using ChannelManagement.Classes;
using SBase;
using SdlUtils;
using SdlUtils.Enums;
using SdlUtils.Structs;
using TorteBex;
using TorteBex.Accounting_Close_and_Post;
using TorteBex.Contact_And_Accounts;
using TorteBex.Day_End;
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
            // A holds the arguments after the report name, with the file path last and not read by
            // the lambdas. Each lambda indexes only its own arguments, whose count report has
            // already checked against Args.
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
            ["DepositsHeld"] = ("<date>", A => xl(new DepositsHeld().DepositsHeldReport(D(A[0])))),
            ["Contacts"] = ("<start> <end> <Arrival|Departure|All>", A => xl(new Contacts().GetContactsReport(D(A[0]), D(A[1]), new Contacts.ContactReportModel() { ArrivalRadioButton = A[2] == "Arrival", DepartureRadioButton = A[2] == "Departure" })))
        };

        /// <summary>
        /// The library Report goes through the converter to xlsx bytes. ExportDetail makes its own
        /// bytes and skips this step.
        /// </summary>
        static byte[] xl(Report pReport)
        {
            return Converter.ConvertToExcel(pReport);
        }

        /// <summary>The sales summary of a month-end, day-end or close-and-post, with each line's transactions where pWithTransactions.</summary>
        static AccountingSummaryExportPrintingData summary(string[] pArgs, bool pWithTransactions)
        {
            // The type name is parsed ignoring case, so "dayend" works. An unknown name throws
            // ArgumentException, which is not a usage error here and ends in Main with exit 1.
            ReportAccountingType lType = (ReportAccountingType)Enum.Parse(typeof(ReportAccountingType), pArgs[0], true);
            // The summary rows are built from the accounting data of that reconciliation ID and
            // type.
            AccountingSummaryExportModel lModel = AccountingSummaryExportPrintReport(SdlMonthEnds.GetAcountingSummaryData(lType, I(pArgs[1])), I(pArgs[1]), lType, false);
            // Without pWithTransactions the filter passes no rows, so ExportSummary gets only the
            // summary. The "Total" row never gets sub-rows.
            foreach (AccountingSummaryExportRow lRow in lModel.Rows.Where(R => pWithTransactions && R.Debtor != "Total"))
            {
                lRow.SubRows = AccountingSummaryExportPrintReportSubItems(lRow, I(pArgs[1]), lType, false);
            }
            return new AccountingSummaryExportPrintingData() { itemData = lModel };
        }

        /// <summary>
        /// The invariant culture keeps parsing the same on any machine: "12.50" is twelve and a
        /// half, and a bad value throws FormatException.
        /// </summary>
        static int I(string pText) { return Int32.Parse(pText, CultureInfo.InvariantCulture); }
        static bool B(string pText) { return Boolean.Parse(pText); }
        static decimal M(string pText) { return Decimal.Parse(pText, CultureInfo.InvariantCulture); }
        /// <summary>
        /// Dates must be exactly yyyy-MM-dd, for example 2-digit months; "2024-1-5" throws.
        /// </summary>
        static DateTime D(string pText) { return DateTime.ParseExact(pText, "yyyy-MM-dd", CultureInfo.InvariantCulture); }

        /// <summary>Writes the report pArgs[0]'s workbook into the file that ends pArgs; lists the reports (those an app type shows) where no report is named.</summary>
        static int report(string[] pArgs)
        {
            ShAppTypes lAppType = ShAppTypes.LordaliaWCF;
            // No argument lists every report. One argument that names a defined app type lists
            // that type's reports. IsDefined rejects numbers that parse but name no member, such
            // as "999", and those fall through to the report lookup.
            if (pArgs.Length == 0 || pArgs.Length == 1 && Enum.TryParse(pArgs[0], true, out lAppType) && Enum.IsDefined(typeof(ShAppTypes), lAppType))
            {
                List<ReportInfo> lReports = ReportsList.GetReportsList(true);
                // Without an app type the full list prints; with one, FilterOutReports decides
                // which reports remain.
                foreach (ReportInfo lInfo in pArgs.Length == 0 ? lReports : ReportsList.FilterOutReports(lAppType, lReports))
                {
                    Console.WriteLine(lInfo.mReportID + "\t" + lInfo.mHeader + "\t" + lInfo.mName);
                }
                Console.WriteLine("Written here: " + String.Join(", ", mReports.Keys));
                return 0;
            }
            // The count must be the report's own arguments (one per '<' in Args) plus the report
            // name and the file. For "Contacts <start> <end> <Arrival|Departure|All>" that is 3 +
            // 2 = 5.
            if (!mReports.TryGetValue(pArgs[0], out var lReport) || pArgs.Length != lReport.Args.Count(C => C == '<') + 2)
            {
                // An unknown name leaves lReport at its default, whose Workbook is null. That
                // tells the "no report" message apart from a wrong argument count.
                Console.Error.WriteLine(lReport.Workbook == null ? "No report " + pArgs[0] + "; written here: " + String.Join(", ", mReports.Keys)
                                                                 : "Usage: report " + pArgs[0] + " " + lReport.Args + (lReport.Args == "" ? "" : " ") + "<file.xlsx>");
                return 2;
            }
            // The workbook is built before the file is written, so a parse or report error leaves
            // no file.
            File.WriteAllBytes(pArgs[pArgs.Length - 1], lReport.Workbook(pArgs.Skip(1).ToArray()));
            Console.WriteLine("Written " + pArgs[pArgs.Length - 1]);
            return 0;
        }

        #endregion

        #region Channels

        /// <summary>
        /// This text is printed by usage both when Main finds no command and when a channels job
        /// does not match.
        /// </summary>
        const string kUsage = "Usage: report [<appType> | <ClassName> <its dates or IDs> <file.xlsx>] | reversals | channels <venueID> <channelID>:<name>[:website] … | channels show <venueID>\n" +
                              "     | channels bookingcom <venueID> <propertyID> [open | rates | hotelcode <hotelCode> <userID> | remove <userID>]\n" +
                              "     | channels gallery <venueID> <propertyID> <picture file> … | channels gallery <venueID> image <imageID> | channels reservations|offline <venueID> <userID> | pos …";

        static int usage()
        {
            Console.Error.WriteLine(kUsage);
            return 2;
        }

        /// <summary>Prints what a call answered: its name, how many and each.</summary>
        static void print<T>(string pCall, IEnumerable<T> pItems, Func<T, string> pText)
        {
            // The items are turned into text once, so the count and the joined list come from the
            // same results.
            List<string> lTexts = pItems.Select(pText).ToList();
            // Prints "Call: 0" for an empty answer; otherwise the count and the items separated by
            // "; ".
            Console.WriteLine(pCall + ": " + lTexts.Count + (lTexts.Count == 0 ? "" : " (" + String.Join("; ", lTexts) + ")"));
        }

        /// <summary>Prints the message a call answered; a refusal on the error stream, giving 1.</summary>
        static int answer(string pCall, bool pResult, string pMessage)
        {
            (pResult ? Console.Out : Console.Error).WriteLine(pCall + (pResult ? ": " : " refused: ") + pMessage);
            // The exit code comes straight from the call's result: 0 on success, 1 on refusal.
            return pResult ? 0 : 1;
        }

        /// <summary>The channel-management jobs (pArgs[0]: show, bookingcom, gallery, reservations, offline); else puts the channels "channelID:name[:website]" of pArgs (after the venue's ID) on the channel hub for the venue.</summary>
        static int channels(string[] pArgs)
        {
            // The when guards check the argument count. A job word with the wrong count drops out
            // of the switch and reaches the channel-list check below, which rejects it because it
            // has no ':' and prints the usage.
            switch (pArgs[0])
            {
                case "show" when pArgs.Length == 2:
                    return show(I(pArgs[1]));
                case "bookingcom" when pArgs.Length >= 3:
                    return bookingcom(I(pArgs[1]), I(pArgs[2]), pArgs.Skip(3).ToArray());
                // This case comes before the upload case, because "gallery <venue> image <id>"
                // also has 4 arguments.
                case "gallery" when pArgs.Length == 4 && pArgs[2] == "image":
                    SdlImage lImage = ChannelManagement.ChannelProperty.LoadGalleryImage(I(pArgs[1]), I(pArgs[3]));
                    // A missing image is reported as a refusal with exit 1. Otherwise it prints
                    // its ID, caption, size and main flag.
                    return answer("LoadGalleryImage", lImage.Image != null, lImage.Image == null ? "no image " + pArgs[3] + " on the hub" : image(lImage));
                case "gallery" when pArgs.Length >= 4:
                    // Each file is read into a Bitmap, and a missing file throws and ends in Main
                    // with exit 1. The caption is the file name without its extension, and only
                    // the first file is marked as the main image.
                    List<SdlImage> lImages = pArgs.Skip(3).Select(F => new SdlImage() { Image = new Bitmap(F), Caption = Path.GetFileNameWithoutExtension(F), IsMain = F == pArgs[3] }).ToList();
                    // The upload's result is kept as the exit code, while the gallery is read back
                    // afterwards so it can be checked.
                    int lResult = answer("UploadGalleryImages", ChannelManagement.ChannelProperty.UploadGalleryImages(lImages, I(pArgs[1]), I(pArgs[2])), lImages.Count + " images");
                    print("LoadGalleryImages", ChannelManagement.ChannelProperty.LoadGalleryImages(I(pArgs[1]), I(pArgs[2])), image);
                    return lResult;
                case "reservations" when pArgs.Length == 3:
                    ResponseStruct lUploaded = new Venue(I(pArgs[1]), -1).UploadReservations(I(pArgs[2]));
                    return answer("UploadReservations", lUploaded.Result, lUploaded.MessageText);
                case "offline" when pArgs.Length == 3:
                    ResponseStruct lDeleted = new Venue(I(pArgs[1]), -1).DeleteVenueInfoFromInternet(I(pArgs[2]));
                    return answer("DeleteVenueInfoFromInternet", lDeleted.Result, lDeleted.MessageText);
            }
            // Every argument after the venue ID must hold a ':'. Main has already made sure there
            // are at least two.
            if (pArgs.Length < 2 || !pArgs.Skip(1).All(A => A.Contains(":")))
            {
                return usage();
            }
            int lVenueID = I(pArgs[0]);
            // Each argument is split into at most 3 parts: "5:Own site:website" gives ID 5, name
            // "Own site", and the own-website flag. In "5:A:B:C" the third part is "B:C", so it is
            // not marked. Each channel is sent with empty rates and products.
            ChannelManagementStructs.VenueChannelInfo[] lChannels = pArgs.Skip(1).Select(A => A.Split(new[] { ':' }, 3)).Select(C => new ChannelManagementStructs.VenueChannelInfo()
            {
                mChannel = new SdlChannel() { ChannelID = I(C[0]), Name = C[1], OwnWebsiteChannel = C.Length > 2 && C[2] == "website" },
                mVenueChannel = new SdlVenueChannel() { ChannelID = I(C[0]), VenueID = lVenueID, Rates = new List<SdlVenueChannel.VenueChannelRatesStruct>() },
                ProductIDs = new List<int>()
            }).ToArray();
            // On a refusal the library's message is printed and nothing is read back.
            if (!VenueChannels.UploadVenueChannels(lChannels, out string lMessage))
            {
                Console.Error.WriteLine("Not saved: " + lMessage);
                return 1;
            }
            // The channels are read back from the hub to show what it now holds for the venue.
            Console.WriteLine("On the hub for venue " + lVenueID + ": " + String.Join(", ", VenueChannels.GetVenueChannels(lVenueID).Select(C => C.mChannel.ChannelID + ":" + C.mChannel.Name)));
            return 0;
        }

        static string image(SdlImage pImage)
        {
            // Width and height are read from the image, so a null Image would throw here. The
            // LoadGalleryImage case only calls this once Image is non-null.
            return pImage.ImageID + " " + pImage.Caption + " " + pImage.Image.Width + "x" + pImage.Image.Height + (pImage.IsMain ? " main" : "");
        }

        /// <summary>
        /// What the hub holds for the venue, read as the channel-management screen reads it: its channels and Booking.com properties, the rates
        /// linked to channels; each channel's currency, contract, rooms (of each property), rates and their restrictions on each room type; the own
        /// website's agents and room types; the venue's specials, extras, images and the room types' details on the internet; the hub's room-type facilities.
        /// </summary>
        static int show(int pVenueID)
        {
            // The active room-type product types, which are used below to ask for rate rules and
            // internet room-type details.
            List<int> lRoomTypes = SdlCache.ProductTypes.Where(T => T.IsActive && T.ProductTypeType == ProductTypeTypes.Room).Select(T => T.ProductTypeID).ToList();
            ChannelManagementStructs.VenueChannelInfos lInfos = VenueChannels.GetVenueChannelInfos(pVenueID);
            print("GetVenueChannelInfos", lInfos.Channels, C => C.mChannel.ChannelID + ":" + C.mChannel.Name);
            print("GetVenueChannelInfos properties", lInfos.ChannelProperties, P => P.ChannelPropertyID + ":" + P.PropertyName + " " + P.HotelCode);
            print("GetVenueChannelsRates", new Venue(pVenueID, -1).GetVenueChannelsRates(), R => R.RateName + " on " + R.Channels + (R.Display ? ", on the calendar" : ""));
            foreach (ChannelManagementStructs.VenueChannelInfo lChannel in lInfos.Channels)
            {
                // The currency number is fetched once per channel and reused for the in-use check.
                int lChannelID = lChannel.mChannel.ChannelID, lCurrency = VenueChannels.GetVenueChannelCurrencyNumber(lChannelID, pVenueID);
                Console.WriteLine(lChannelID + ":" + lChannel.mChannel.Name + " GetVenueChannelCurrencyNumber: " + lCurrency + ", GetVenueChannelsIsCurrencyInUse: " +
                                  VenueChannels.GetVenueChannelsIsCurrencyInUse(pVenueID, lCurrency) + ", GetChannelContractURL: " + VenueChannels.GetChannelContractURL(lChannelID));
                // DefaultIfEmpty(-1) gives a channel with no property one pass with -1, listing
                // its rooms without a property.
                foreach (int lPropertyID in lInfos.ChannelProperties.Where(P => P.ChannelID == lChannelID).Select(P => P.ChannelPropertyID).DefaultIfEmpty(-1))
                {
                    // Only rooms marked as uploaded are printed.
                    print("  GetVenueChannelRooms uploaded" + (lPropertyID > 0 ? " to property " + lPropertyID : ""), new Rooms(pVenueID, lChannelID, lPropertyID).GetVenueChannelRooms().Where(R => R.Uploaded), R => R.ProductName + " (" + R.ProductTypeName + ")");
                }
                Rates lRates = new Rates(pVenueID, lChannelID);
                // Entries with an ID of 0 or below are filtered out, so only real rates are
                // printed.
                print("  GetChannelRateSelection", lRates.GetChannelRateSelection().Where(R => R.ID > 0), R => R.ID + ":" + R.Text);
                List<RatesSetup> lLinked = lRates.GetVenueChannelRates();
                print("  GetVenueChannelRates", lLinked, R => R.RateName + ": " + R.PublictRateID + " " + R.IncludedPriceText);
                // Rules are fetched for every linked rate that has a positive public rate ID,
                // across every active room type. A venue with 2 such rates and 3 room types makes
                // 6 calls.
                print("  GetUploadedRateRules", lLinked.Where(R => R.PublictRateID > 0).SelectMany(R => lRoomTypes.SelectMany(T => Rates.GetUploadedRateRules(T, R.PublictRateID, pVenueID, lChannelID))),
                      R => R.RuleText + " " + R.Value + " " + R.FromDate.ToString("yyyy-MM-dd") + " to " + R.ToDate.ToString("yyyy-MM-dd") + " " + String.Join(",", R.WeekDays));
                // Agents and website room types are only read for the venue's own website channel.
                if (lChannel.mChannel.OwnWebsiteChannel)
                {
                    print("  GetAgents", new Semper(pVenueID, lChannelID).GetAgents(), A => A.Name);
                    print("  GetRoomTypes", Semper.GetRoomTypes(pVenueID, lChannelID), T => T.Name + ": " + T.Description + ", " + T.MaxGuests + " guests" + (T.Facilities.Count > 0 ? ", " + String.Join(", ", T.Facilities.Select(F => F.Description)) : ""));
                }
            }
            print("GetActiveSpecials", Semper.GetActiveSpecials(pVenueID), S => S.Description + " " + S.StartDate.ToString("yyyy-MM-dd") + " to " + S.EndDate.ToString("yyyy-MM-dd"));
            print("GetAllSpecials", Semper.GetAllSpecials(pVenueID), S => S.SpecialID + ":" + S.Description);
            print("GetWebSpecials", Semper.GetWebSpecials(pVenueID), S => S.SpecialID + ":" + S.Description);
            print("GetExtraProducts", Semper.GetExtraProducts(pVenueID), E => E.Name + " " + E.UnitPrice.ToString(CultureInfo.InvariantCulture) + (String.IsNullOrEmpty(E.Description) ? "" : ": " + E.Description));
            Semper.SemperChannelImages lImages = Semper.GetImages(pVenueID);
            // The logo is put in front of the gallery images, and images with no Base64 content
            // are dropped. An image is labelled "logo" when its ID matches the logo's ID.
            print("GetImages", lImages.GalleryImages.Prepend(lImages.LogoImage).Where(P => !String.IsNullOrEmpty(P.Base64Image)), P => (P.ImageID == lImages.LogoImage.ImageID ? "logo " : "gallery ") + P.ImageID);
            // Room types with no internet details come back with ProductTypeID 0 or below and are
            // dropped.
            print("GetInternetRoomTypeDetails", lRoomTypes.Select(T => Rooms.GetInternetRoomTypeDetails(pVenueID, T)).Where(D => D.ProductTypeID > 0), D => D.Name + ": " + D.Description);
            print("GetAllRoomTypeFacilities", Rooms.GetAllRoomTypeFacilities(), F => F.FacilityID + ":" + F.Description);
            print("Semper.GetAllRoomTypeFacilities", Semper.GetAllRoomTypeFacilities(), F => F.FacilityID + ":" + F.Description);
            return 0;
        }

        /// <summary>
        /// A Booking.com property (pArgs empty): its hotel code, the hotel pulled by that code, its room types and rate plans, what Booking.com
        /// still needs of it; or (pArgs) its rooms opened, its rate plans sent to its channel, its hotel code changed, the property removed.
        /// </summary>
        static int bookingcom(int pVenueID, int pPropertyID, string[] pArgs)
        {
            ChannelManagement.Classes.ChannelProperty lProperty = ChannelManagement.ChannelProperty.LoadChannelProperty(pPropertyID);
            // The current hotel code is read before any job, so the hotelcode job can pass it as
            // the old code and print it next to the new one.
            string lHotelCode = BookingsCom.GetHotelCode(pPropertyID), lMessage;
            // The key joins the first word with the argument count: "hotelcode ABC 7" gives
            // "hotelcode3" and "remove 7" gives "remove2". No arguments give "". A wrong count
            // matches no case and prints the usage.
            switch (pArgs.Length == 0 ? "" : pArgs[0] + pArgs.Length)
            {
                case "":
                    ChannelManagementStructs.ChannelsStruct lHotel = ChannelManagement.ChannelProperty.PullBookingComHotel(pVenueID, pPropertyID, lHotelCode, out lMessage);
                    // A non-empty message from the pull counts as a refusal, and nothing else is
                    // printed.
                    if (lMessage != "")
                    {
                        return answer("PullBookingComHotel", false, lMessage);
                    }
                    Console.WriteLine("GetHotelCode: " + lHotelCode);
                    Console.WriteLine("PullBookingComHotel: " + lHotel.ChannelProperty.PropertyName + " on " + lHotel.Channel.mChannel.Name + ", restaurant " + lHotel.Restaurant.Name);
                    print("PullBookingComHotel room types", lHotel.OnlineRoomTypes, T => T.ProductTypeName);
                    print("PullBookingComHotel cancel policies", lHotel.CancelPolicies, P => P.RateNameID + "/" + P.ProductTypeID + " " + P.PolicyCode);
                    print("GetRoomTypes", BookingsCom.GetRoomTypes(pVenueID, lProperty.ChannelID, pPropertyID), T => T.Name + " as " + T.ChannelTypeName + ", " + T.MaxGuests + " guests");
                    print("GetPolicySetups", BookingsCom.GetPolicySetups(pVenueID, pPropertyID), P => P.RateName + " / " + P.ProductTypeName + " " + P.PolicyCode);
                    // The status is checked with an empty second argument, and the message it
                    // returns is printed next to it.
                    Console.WriteLine("CheckBookingComVenueStatus: " + BookingsCom.CheckBookingComVenueStatus(pPropertyID, "", out lMessage) + ", " + lMessage);
                    return 0;
                case "open1":
                    return answer("OpenChannelRooms", BookingsCom.OpenChannelRooms(pVenueID, pPropertyID, lProperty.ChannelID, out lMessage), lMessage);
                case "rates1":
                    // Booking.com's own channel uses its own rate upload; any other channel ID
                    // uses the generic channel upload.
                    return lProperty.ChannelID == Bookings_Manager.BOOKING_COM_ID ? answer("UploadBookingComRateInfo", BookingsCom.UploadBookingComRateInfo(pPropertyID, out lMessage), lMessage)
                                                     : answer("UploadChannelRateInfo", BookingsCom.UploadChannelRateInfo(lProperty.ChannelID, pPropertyID, out lMessage), lMessage);
                case "hotelcode3":
                    // The old code, the new code and the acting user ID are passed in. The message
                    // then shows the old code and the code GetHotelCode returns afterwards.
                    return answer("UpdatePropertyHotelcode", ChannelManagement.ChannelProperty.UpdatePropertyHotelcode(pPropertyID, pVenueID, lProperty.PropertyName, lHotelCode, pArgs[1], I(pArgs[2])),
                                  "hotel code " + lHotelCode + ", GetHotelCode now: " + BookingsCom.GetHotelCode(pPropertyID));
                case "remove2":
                    // The message is trimmed, so an empty property name leaves no trailing space.
                    return answer("RemoveChannelProperty", ChannelManagement.ChannelProperty.RemoveChannelProperty(pPropertyID, pVenueID, lProperty.PropertyName, I(pArgs[1])), ("property " + pPropertyID + " " + lProperty.PropertyName).Trim());
            }
            return usage();
        }

        #endregion

        /// <summary>
        /// Every command's exit code comes back from here: 0 on success, 1 on a refusal or
        /// exception, 2 on wrong arguments.
        /// </summary>
        static int Main(string[] args)
        {
            try
            {
                // pos gets the arguments after "pos" and checks them itself.
                if (args.Length > 0 && args[0] == "pos") { return pos(args.Skip(1).ToArray()); }
                // Both "report" and "reports" are accepted. report gets the arguments after the
                // command word, which may be none.
                if (args.Length > 0 && (args[0] == "report" || args[0] == "reports"))
                {
                    return report(args.Skip(1).ToArray());
                }
                // reversals takes no arguments; "reversals x" prints the usage instead.
                if (args.Length == 1 && args[0] == "reversals")
                {
                    DayEnd.CheckReversals();
                    Console.WriteLine("CheckReversals: done");
                    return 0;
                }
                // channels needs at least two arguments after the word, such as "show <venueID>".
                // Shorter forms print the usage.
                if (args.Length > 2 && args[0] == "channels")
                {
                    return channels(args.Skip(1).ToArray());
                }
                return usage();
            }
            catch (Exception ex)
            {
                // An exception is written to the log and then printed as its message alone, with
                // exit code 1.
                Utils.WriteLog(ex, Utils.LogType.EXCEPTION);
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
        }
    }
}
