/*
 * Builds the report catalogue as a list of ReportInfo entries, each with an ID, name, description
 * and group header, and narrows that list for one application type. GetReportsList reads the
 * active venue once, then appends entries in a fixed order, with each header's reports in one
 * contiguous run. A few entries depend on the venue's ID or on the method's flag, and several
 * descriptions embed the current date. FilterOutReports takes such a list and, for a single
 * ShAppTypes value, keeps seven headers minus a set of ignored IDs; other values get the list back
 * unchanged. The methods share no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SdlUtils;
//using SdlUtils.Classes;
using SdlUtils.Structs;
//using SdlUtils.Funcs;
using SdlUtils.Enums;

namespace TorteBex
{
    /// <summary>
    /// Holds only static methods and no fields, so nothing is cached between calls. Each
    /// GetReportsList call rebuilds the whole catalogue, which is also what lets the date text in
    /// some descriptions follow the current day. The two methods are linked only through text and
    /// numbers: FilterOutReports selects by the exact header strings and ID values that
    /// GetReportsList writes, so changing either side without the other changes which reports the
    /// filtered app type sees.
    /// </summary>
    public class ReportsList
    {
        /// <summary>
        /// Returns the list of reports (excels).
        /// </summary>
        public static List<ReportInfo> GetReportsList(bool pInclude)
        {
            // The active venue is read once into this local, and every venue-dependent line below
            // uses it: the two names built from ReservationText1 and the two VenueID checks. Those
            // lines read VenueInfo's members without any null check, so the method needs an active
            // venue to be available when it is called. The cache property is not read again
            // anywhere later in the method.
            SdlVenueInfo VenueInfo = SdlCache.ActiveVenueFromDB;

            // A new list is created on every call, so each caller owns its result and can filter
            // or reorder it without touching another call's list. Entries appear in exactly the
            // order of the Add calls below and nothing sorts them afterwards, so position, not
            // mReportID, decides the order a caller receives.
            List<ReportInfo> l_Reports = new List<ReportInfo>();
            // One local is filled in and handed to Add for every entry in the method. Each block
            // assigns all four fields, mReportID, mName, mDescription and mHeader, before calling
            // Add. A new block must do the same; otherwise a field would still hold whatever the
            // previous block wrote into this local.
            ReportInfo l_ReportInfo = new ReportInfo();

            // Start of the Month-end group. Its header is one of the seven FilterOutReports keeps,
            // and none of the ten IDs in this run (190, 136, 137, 1, 134, 135, 147, 166, 146, 145)
            // is in its ignore list, so the whole group passes that filter unchanged.
            l_ReportInfo.mReportID = 190;
            l_ReportInfo.mName = "All Outstanding Debtor Allocations Report";
            l_ReportInfo.mDescription = "This report will display all payments and expenses that have been recorded on a debtor account and not allocated to invoices.";
            // FilterOutReports compares mHeader with ==, an exact, case-sensitive ordinal
            // comparison, so this literal has to stay spelled "Month-end" with the hyphen and
            // lower-case e. A header written as "Month-End" would make the filtered app type lose
            // the entry, because it would match none of the seven names the filter keeps.
            l_ReportInfo.mHeader = "Month-end";
            l_Reports.Add(l_ReportInfo);

            // Cashflow Detailed Analysis (136) and Cashflow Summary (137) follow ID 190 here.
            // Within this group entries run by name, not by ID, so ID values give no hint of where
            // an entry sits in the returned list.
            l_ReportInfo.mReportID = 136;
            l_ReportInfo.mName = "Cashflow Detailed Analysis";
            // The description is one long literal with no \n escapes, so the stored string has no
            // line breaks of its own. Its trailing space is part of the stored text.
            l_ReportInfo.mDescription = "This report allows the user to select a Month-end completed from a list of all recorded Month-ends. It generates a list of all payments received including those recorded in debtors. Payment where the guest name and company name appear are recorded on the company account. Payments where only the guest name appears is recorded on the guest account. Payments where a folio number appears indicates the payment was recorded on the reservation. Payments where only the company name appears indicates the payment was recorded on the debtor account. Deposit received and allocated to suspense are payments that apply to future reservations (i.e. the effective date of the payment is greater than the month selected). Other payments received include all other payments recorded on the month selected that are NOT allocated to future reservations. Commissions Paid indicate if the commission has been paid. The refund paid columns indicate if the refund has been processed.  Future dated payment displays a list of all payments received in months older than the month selected that apply to future dated reservations and held in suspense. Payment to be applied this month displays all payments received in months older than the month selected that must be applied to the month selected. ";
            l_ReportInfo.mHeader = "Month-end";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 137;
            l_ReportInfo.mName = "Cashflow Summary";
            l_ReportInfo.mDescription = "This report generates a summary of the cash flow for the user selected Month-end. Total payments received, future dated deposits received, refunds paid and the total as reflected in the bank can be viewed on the report. ";
            l_ReportInfo.mHeader = "Month-end";
            l_Reports.Add(l_ReportInfo);

            // ID 1 is used twice in the catalogue: here under Month-end as "Debtors Aged
            // Analysis", and again under Debtors as "Aged Analysis". Both headers pass
            // FilterOutReports and 1 is not ignored, so the filtered list also holds two entries
            // with ID 1. A search that stops at the first match, such as Find or FirstOrDefault on
            // mReportID, returns this Month-end entry.
            l_ReportInfo.mReportID = 1;
            l_ReportInfo.mName = "Debtors Aged Analysis";
            l_ReportInfo.mDescription = "The age analysis report consists of all invoices where an outstanding balance exists after allocation of any payment and/or expense has been processed.It also reports on any payments and expenses that have been recorded and not allocated.The ageing is done using the invoice creation date as a measure of how old the debt is";
            l_ReportInfo.mHeader = "Month-end";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 134;
            l_ReportInfo.mName = "Debtors Monthly Movement";
            l_ReportInfo.mDescription = "This report will generate a list of all the debtor accounts after completing a Month-end. User is given the option of which Month-end to use to generate the report. The report shows any payments, expenses or reversals that were made by a debtor account in the chosen Month-end.An opening balance is given for the chosen month as well as the total debtors amount that will be carried forward to the next month and a total movement amount of debtors within the selected month. ";
            l_ReportInfo.mHeader = "Month-end";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 135;
            // The name "Income Analysis" recurs under POS & Stock Control with ID 187. The two
            // entries differ only in ID, header and description, so code that tells reports apart
            // must use mReportID, not mName. Both survive FilterOutReports, since both headers are
            // kept and neither 135 nor 187 is in the ignore list.
            l_ReportInfo.mName = "Income Analysis";
            l_ReportInfo.mDescription = "This report performs an analysis on all the income received from a user specific Month-end according to each folio number. Cancelled reservations are included in the report as well as adjustments of transactions that were recorded on the previous Month-end as well as a total Gross Profit income calculation for the month. ";
            l_ReportInfo.mHeader = "Month-end";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 147;
            // ID 147 is about invoices yet carries the Month-end header. FilterOutReports decides
            // by mHeader alone, so this report stays in the filtered list through the Month-end
            // group, not through the Invoices group.
            l_ReportInfo.mName = "Invoices for Tax Return";
            l_ReportInfo.mDescription = "This report generates a list of all the invoices created, where either the effective or the created date of the invoices falls between the user specified time period. Items are sorted according to invoice number. The report displays invoice details such as the dates, the guest, all the amounts present on the invoices and the total.";
            l_ReportInfo.mHeader = "Month-end";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 166;
            l_ReportInfo.mName = "Month-end Balance";
            // The description encloses from and to in typographic quotation marks rather than
            // plain ASCII quotes. They are stored exactly as written, so any code that searches or
            // compares this text has to use the same characters.
            l_ReportInfo.mDescription = "This report produces an outstanding balance per company account between the “from” and “to” months selected (both months inclusive).This is done by adding all transactions (i.e. sales, expenses, levies and payments) for all reservations and any other transactions for each company together.For guest accounts each one is displayed separately.Only transactions that have accrued on a month-end will be taken into account.The opening balance displayed in this report is the “From” month opening balance as displayed on your month-end screen.The Closing Balance is the Opening balance less that total of all transactions for the period selected.The debtors position is the difference between your opening and closing balance for the period selected.";
            l_ReportInfo.mHeader = "Month-end";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 146;
            // Both Posting Report names contain an en dash (–) before their last phrase, not a
            // plain hyphen, so a name match typed with "-" finds neither of them. IDs 146 and 145
            // share one description word for word and differ only in name and ID, so mReportID is
            // what separates them.
            l_ReportInfo.mName = "Posting Report - Summarised by GL Code – Account Summary";
            l_ReportInfo.mDescription = "This report displays all transactions (Sales, Expenses, Payments, Corrections) on the selected Month-end grouped by GL Code.";
            l_ReportInfo.mHeader = "Month-end";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 145;
            l_ReportInfo.mName = "Posting Report - Summarised by GL Code – Full Summary";
            l_ReportInfo.mDescription = "This report displays all transactions (Sales, Expenses, Payments, Corrections) on the selected Month-end grouped by GL Code.";
            l_ReportInfo.mHeader = "Month-end";
            l_Reports.Add(l_ReportInfo);


            // Start of the Conference group. This header is not among the seven FilterOutReports
            // keeps, so every entry from here through Weekly Function Summary is removed for the
            // filtered app type, whatever its ID.
            l_ReportInfo.mReportID = 75;
            l_ReportInfo.mName = "Cancelled Functions";
            l_ReportInfo.mDescription = "A list of cancelled functions generated for a user defined period.";
            l_ReportInfo.mHeader = "Conference";
            l_Reports.Add(l_ReportInfo);

            // IDs in this group run 75, 73, 74, 71, 72 rather than in numeric order. Entries
            // follow name order, and nothing in the method sorts them, so the returned order is
            // exactly this source order.
            l_ReportInfo.mReportID = 73;
            l_ReportInfo.mName = "Function Forecast";
            l_ReportInfo.mDescription = "A Forecast of Provisional and Confirmed Functions generated for a user defined period.";
            l_ReportInfo.mHeader = "Conference";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 74;
            l_ReportInfo.mName = "Functions by Co-Ordinator";
            l_ReportInfo.mDescription = "A list of functions generated for a user defined period by Co-Ordinator.";
            l_ReportInfo.mHeader = "Conference";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 71;
            l_ReportInfo.mName = "Functions by Day";
            l_ReportInfo.mDescription = "A list of functions generated for a user defined date.";
            l_ReportInfo.mHeader = "Conference";
            l_Reports.Add(l_ReportInfo);


            l_ReportInfo.mReportID = 72;
            l_ReportInfo.mName = "Functions by Status";
            l_ReportInfo.mDescription = "A list of functions generated for a user defined period by Status.";
            l_ReportInfo.mHeader = "Conference";
            l_Reports.Add(l_ReportInfo);

            // Nothing here checks that an ID is unused: IDs 1 and 160 each appear twice in the
            // catalogue. Keeping mReportID unique is therefore left to whoever adds a block.
            // Function with Credit Balances (257) sits among much lower numbers because position
            // follows the name, not the ID.
            l_ReportInfo.mReportID = 257;
            l_ReportInfo.mName = "Functions with Credit Balances";
            l_ReportInfo.mDescription = "This report generates a list of all functions with credit balances where the functions date is in the past.";
            l_ReportInfo.mHeader = "Conference";
            l_Reports.Add(l_ReportInfo);

            // The "- RES" and "- CMS" suffixes are part of the stored names. ID 45 here and ID 116
            // further down carry the same one-sentence description, so only the name and the ID
            // tell those two entries apart.
            l_ReportInfo.mReportID = 45;
            l_ReportInfo.mName = "Sales Revenue - RES";
            l_ReportInfo.mDescription = "A list of sales revenue generated for a user defined period.";
            l_ReportInfo.mHeader = "Conference";
            l_Reports.Add(l_ReportInfo);


            l_ReportInfo.mReportID = 120;
            l_ReportInfo.mName = "Sales Revenue by Invoices - CMS";
            l_ReportInfo.mDescription = "This report generates a list of all active conference sales revenues between a user specified time period.";
            l_ReportInfo.mHeader = "Conference";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 116;
            l_ReportInfo.mName = "Sales Revenue by Invoices - RES";
            l_ReportInfo.mDescription = "A list of sales revenue generated for a user defined period.";
            l_ReportInfo.mHeader = "Conference";
            l_Reports.Add(l_ReportInfo);


            // IDs 138 and 139 are a pair whose names differ only by the "- Alternate Display"
            // suffix and whose descriptions share their wording. The Revenue group repeats the
            // same texts, split with \n, under IDs 158 and 161; only the Revenue pair survives
            // FilterOutReports, since Conference is a dropped header.
            l_ReportInfo.mReportID = 138;
            l_ReportInfo.mName = "Total Revenue for a selected period - CMS";
            l_ReportInfo.mDescription = "This report selects all transactions where the effective date of the transaction falls within the period selected. For payments bank date is used in the selection. Both dates are inclusive. Transactions include reservations related, POS, Casual sales, company sales, as well as other transactions such as cancellation fees, refunds etc.";
            l_ReportInfo.mHeader = "Conference";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 139;
            l_ReportInfo.mName = "Total Revenue for a selected period - CMS - Alternate Display";
            l_ReportInfo.mDescription = "This report selects all transactions where the effective date of the transaction falls within the period selected. For payments bank date is used in the selection. Both dates are inclusive.Transactions include reservations related, POS, Casual sales, company sales, as well as other transactions such as cancellation fees, refunds etc.";
            l_ReportInfo.mHeader = "Conference";
            l_Reports.Add(l_ReportInfo);


            // Weekly Function Summary ends the Conference run; the next block switches the header.
            // A new Conference entry has to be added before that block to keep the group
            // contiguous in the returned list.
            l_ReportInfo.mReportID = 76;
            l_ReportInfo.mName = "Weekly Function Summary";
            l_ReportInfo.mDescription = "This report gives an overview of all conference reservations in the user specified week (7 days).It shows the conference venues, on which days there is an existing reservation as well as the name of the bookings and the pax.";
            l_ReportInfo.mHeader = "Conference";
            l_Reports.Add(l_ReportInfo);


            // Start of the Contacts and Accounts group. FilterOutReports does not keep this
            // header, so IDs 102, 154, 77 and 263 are all absent from the filtered list.
            l_ReportInfo.mReportID = 102;
            l_ReportInfo.mName = "Accounts";
            l_ReportInfo.mDescription = "This report generates a list of all accounts, with the option of specifying which account type (e.g. staff, patrons, agents, company) the report should display, if not all. As well as this, the user has the option of specifying which country the accounts displayed should originate from. Accounts are listed in ascending numerical order according to the account ID's, unless the reservation dates option is chosen. If the user chooses arrival date, all accounts where the arrival date falls between the user specified time period will be displayed, else if departure date is chosen, all accounts where the departure date falls between the user specified time period will be displayed.";
            l_ReportInfo.mHeader = "Contacts and Accounts";
            l_Reports.Add(l_ReportInfo);


            l_ReportInfo.mReportID = 154;
            l_ReportInfo.mName = "Birthdays & Anniversaries";
            l_ReportInfo.mDescription = "This report generates a list of guests Birthdays & Anniversaries that fall between a user specified time period. Only those Birthdays & Anniversaries that have been entered into the system will appear on the list. The option is given for the report to only show Birthdays, only show Anniversaries or to show both.";
            l_ReportInfo.mHeader = "Contacts and Accounts";
            l_Reports.Add(l_ReportInfo);


            l_ReportInfo.mReportID = 77;
            l_ReportInfo.mName = "Contacts";
            l_ReportInfo.mDescription = "This report generates a list of contacts and gives the user the option of specifying which contact type the report should display (e.g. companies/agents/employees), if not all. To only show contacts from a specific country, user is given the option of specifying which countries contacts to display. The option is given for users to only display contacts where the arrival or departure dates fall between the user specified time period. The contacts are listed in numerical order according to the contact IDs.";
            l_ReportInfo.mHeader = "Contacts and Accounts";
            l_Reports.Add(l_ReportInfo);


            l_ReportInfo.mReportID = 263;
            l_ReportInfo.mName = "CRM";
            l_ReportInfo.mDescription = "This report displays a list of contacts where the departure date falls between the user specified time period.";
            l_ReportInfo.mHeader = "Contacts and Accounts";
            l_Reports.Add(l_ReportInfo);


            // Start of the Debtors group. The description embeds DateTime.Today formatted as
            // "dd/MM/yyyy HH:mm:ss"; Today carries a midnight time, so the time part always reads
            // 00:00:00. In a custom format the / is replaced by the current culture's date
            // separator, so the text may show another separator on some cultures. ID 115 is in
            // FilterOutReports' ignore list and is dropped there even though Debtors is a kept
            // header.
            l_ReportInfo.mReportID = 115;
            l_ReportInfo.mName = "Active-Out Uninvoiced Transactions";
            l_ReportInfo.mDescription = "This report generates a list of all uninvoiced transactions on reservations that are Active-Out, starting and including on the " + DateTime.Today.ToString("dd/MM/yyyy HH:mm:ss") + ". The transactions are listed in ascending numerical order according to their folio number. All active-out uninvoiced charges, expenses and payments transactions are displayed on the report.";
            l_ReportInfo.mHeader = "Debtors";
            l_Reports.Add(l_ReportInfo);

            // Second use of ID 1, here named "Aged Analysis" under Debtors; the Month-end entry
            // with the same ID is added earlier. Both copies pass FilterOutReports, so the
            // filtered list contains ID 1 under two headers.
            l_ReportInfo.mReportID = 1;
            l_ReportInfo.mName = "Aged Analysis";
            l_ReportInfo.mDescription = "The age analysis report consists of all invoices where an outstanding balance exists after allocation of any payment and/or expense has been processed between the user specified time period. It also reports on any payments and expenses that have been recorded and not allocated. The ageing is done using the invoice creation date as the measure of how old the debt is, and includes ageing debt for current, 30 days, 60 days, 90 days and 120 days. User is given the option of displaying all account types, only guest accounts or only company accounts. ";
            l_ReportInfo.mHeader = "Debtors";
            l_Reports.Add(l_ReportInfo);

            // Of the fifteen Debtors entries, FilterOutReports drops only IDs 115, 78, 81 and 83
            // through its ignore list. ID 23 here is not listed, so it stays, as do 1, 47, 82, 79,
            // 258, 256, 269, 268, 2 and 80.
            l_ReportInfo.mReportID = 23;
            l_ReportInfo.mName = "Aged Analysis (Custom)";
            l_ReportInfo.mDescription = "The age analysis (custom) report consists of all invoices where an outstanding balance exists after allocation of any payment and/or expense has been processed, between the user specified time period. It also reports on any payments and expenses that have been recorded and not allocated. The ageing is done using the invoice creation date as the measure of how old the debt is, and includes ageing debt for current, 7 days, 30 days, 60 days, 90 days and 120 days. User is given the option of displaying all account types, only guest accounts or only company accounts.";
            l_ReportInfo.mHeader = "Debtors";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 47;
            l_ReportInfo.mName = "Aged Analysis with Invoices";
            l_ReportInfo.mDescription = "The age analysis report consists of all invoices where an outstanding balance exist after allocation of any payment and/or expense has been processed. It also reports on any payments and expenses that have been recorded and not allocated. The ageing is done using the invoice creation date as the measure of how old the debt is and includes ageing for current, 30 Days, 60 Days, 90 Days and 120+ Days. Items are sorted in alphabetical order of the entity name. User is given the option to display all entities, guests only or a specific company's outstanding balances on the report.";
            l_ReportInfo.mHeader = "Debtors";
            l_Reports.Add(l_ReportInfo);

            // Of the four uninvoiced-transaction reports, only this one (82) reaches the filtered
            // list: 83 further down is removed by its ID, while 84 (Patron and Employee) and 85
            // (Company Reports) sit under headers the filter drops.
            l_ReportInfo.mReportID = 82;
            l_ReportInfo.mName = "All Uninvoiced Transactions";
            l_ReportInfo.mDescription = "This report generates a list of all uninvoiced transactions or any transactions that haven't been allocated to a company yet, where the effective date of the transaction falls between a user specified time period. User is given the option to display charges, expenses or payments, if not all. Transactions recorded on a debtor account as well as reservation transactions are listed. All transactions are sorted in order of the transactions effective date.";
            l_ReportInfo.mHeader = "Debtors";
            l_Reports.Add(l_ReportInfo);

            // DateTime.Today.Date yields the same value as DateTime.Today, because Today already
            // has a zero time. With the date-only format the description ends in the day's date,
            // using the culture's date separator, and no full stop follows it.
            l_ReportInfo.mReportID = 79;
            l_ReportInfo.mName = "Credit Balances";
            l_ReportInfo.mDescription = "This report generates a list of all debtors accounts that are currently in credit and where refunds are due to those debtors between the user specified date & " + DateTime.Today.Date.ToString("dd/MM/yyyy");
            l_ReportInfo.mHeader = "Debtors";
            l_Reports.Add(l_ReportInfo);

            // Debtors Based on Transactions (258) and Debtors with Credit Balances (256) both pass
            // the filter. The similarly named Functions with Credit Balances (257) under
            // Conference does not, because its header is dropped.
            l_ReportInfo.mReportID = 258;
            l_ReportInfo.mName = "Debtors Based on Transactions";
            l_ReportInfo.mDescription = "The outstanding accounts report will show all your company and guest account where there is still an outstanding balance. The report looks at transactions and will include transactions not invoiced.";
            l_ReportInfo.mHeader = "Debtors";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 256;
            l_ReportInfo.mName = "Debtors with Credit Balances";
            l_ReportInfo.mDescription = "This report generates a list of all debtors that have a credit balance.";
            l_ReportInfo.mHeader = "Debtors";
            l_Reports.Add(l_ReportInfo);

            // IDs 78 and 81 (patron accounts) are in FilterOutReports' ignore list, while the
            // matching staff-account reports 2 and 80 further down are not. So the filtered list
            // keeps the staff pair and drops the patron pair, although all four share the Debtors
            // header.
            l_ReportInfo.mReportID = 78;
            l_ReportInfo.mName = "Patron Accounts";
            l_ReportInfo.mDescription = "Analysis of patron accounts. Includes ageing for current, 30 Days, 60 Days, 90 Days, 120 Days. ";
            l_ReportInfo.mHeader = "Debtors";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 81;
            l_ReportInfo.mName = "Patron Accounts (Custom)";
            l_ReportInfo.mDescription = "Analysis of patron accounts. Includes ageing for current, 7 Days, 30 Days, 60 Days, 90 Days, 120 Days. ";
            l_ReportInfo.mHeader = "Debtors";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 269;
            l_ReportInfo.mName = "Refunds";
            l_ReportInfo.mDescription = "This report displays all unprocessed refunds based off current information that need to be processed or all refunds processed between the user selected period depending on the display option selected. Note: these are all unprocessed/ processed refunds under the Refund Management Function.";
            l_ReportInfo.mHeader = "Debtors";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 268;
            l_ReportInfo.mName = "Retained Credits";
            l_ReportInfo.mDescription = "This report displays all unprocessed Retained Credits that can still be allocated from a Debtor (venue or company) to a reservation.";
            l_ReportInfo.mHeader = "Debtors";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 2;
            l_ReportInfo.mName = "Staff Accounts";
            l_ReportInfo.mDescription = "Analysis of staff accounts. Includes ageing for current, 30 Days, 60 Days, 90 Days, 120 Days. ";
            l_ReportInfo.mHeader = "Debtors";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 80;
            l_ReportInfo.mName = "Staff Accounts (Custom)";
            l_ReportInfo.mDescription = "Analysis of staff accounts. Includes ageing for current, 7 Days, 30 Days, 60 Days, 90 Days, 120 Days. ";
            l_ReportInfo.mHeader = "Debtors";
            l_Reports.Add(l_ReportInfo);


            // ID 83 is the last Debtors entry and is removed by FilterOutReports through its
            // ignore list. The next block begins the Patron and Employee run.
            l_ReportInfo.mReportID = 83;
            l_ReportInfo.mName = "Uninvoiced Transactions for Guests";
            l_ReportInfo.mDescription = "This report lists all transactions that have not been invoiced and allocated to any guests within a selected date range. The effective date must fall within the selected period. Transactions recorded on a debtor account as well as reservation transactions are listed. All transactions are ordered by the effective date. User is given the option to display only charges, only payments or only expenses if not all.";
            l_ReportInfo.mHeader = "Debtors";
            l_Reports.Add(l_ReportInfo);

            // Start of the Patron and Employee Account Reports group. This header is not kept by
            // FilterOutReports, so all six entries here (69, 67, 63, 64, 57, 84) are removed for
            // the filtered app type.
            l_ReportInfo.mReportID = 69;
            l_ReportInfo.mName = "Deposit Applied";
            l_ReportInfo.mDescription = "This report generates a list of all deposits that were applied during the user specified time period that only apply to patron or employee accounts.";
            l_ReportInfo.mHeader = "Patron and Employee Account Reports";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 67;
            l_ReportInfo.mName = "Deposit Received";
            l_ReportInfo.mDescription = "This report generates a list of all deposits that were received during the user specified time period that only apply to patron or employee accounts. ";
            l_ReportInfo.mHeader = "Patron and Employee Account Reports";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 63;
            l_ReportInfo.mName = "Detailed Active Invoices";
            l_ReportInfo.mDescription = "This report generates a detailed list of all invoices created where either the effective date or the created date falls in between the user specified time period, for all patron and employee accounts only. ";
            l_ReportInfo.mHeader = "Patron and Employee Account Reports";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 64;
            // The name "Detailed Cancelled Invoices" recurs under Company Reports with ID 66. The
            // two entries are told apart only by ID and header.
            l_ReportInfo.mName = "Detailed Cancelled Invoices";
            l_ReportInfo.mDescription = "This report generates a detailed list of all cancelled invoices created where either the effective date, the cancelled date or the created date falls in between the user specified time period, for all patron and employee accounts only. ";
            l_ReportInfo.mHeader = "Patron and Employee Account Reports";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 57;
            l_ReportInfo.mName = "Payments Received";
            l_ReportInfo.mDescription = "This report generates a list of all payments received on either patron or employee accounts during the user specified time period. ";
            l_ReportInfo.mHeader = "Patron and Employee Account Reports";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 84;
            l_ReportInfo.mName = "Uninvoiced Transactions";
            l_ReportInfo.mDescription = "This report generates a list of all uninvoiced Transactions that are linked to either patron or employee accounts ";
            l_ReportInfo.mHeader = "Patron and Employee Account Reports";
            l_Reports.Add(l_ReportInfo);


            // Start of the Company Reports group. Its header is not among those FilterOutReports
            // keeps, so every entry from here through Uninvoiced Transactions for Companies is
            // removed for the filtered app type.
            l_ReportInfo.mReportID = 65;
            l_ReportInfo.mName = "Active Company Invoices";
            l_ReportInfo.mDescription = "This report lists all details contained on all invoices issued to all companies between a user defined time period. Invoices are listed in ascending order of Invoice number. The report may be produced by Effective or Creation date. Effective date is the date the invoice becomes effective and is normally the same as the capture date (i.e. the date the invoice was created), but may be changed to reflect a more accurate date. The capture date may not be changed and is the date the invoice was created. The report indicates each item that was on each of these invoices as well as their amounts and the total for each individual invoice.";
            l_ReportInfo.mHeader = "Company Reports";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 14;
            l_ReportInfo.mName = "Agent Rates";
            // This description uses DateTime.Now rather than Today. With the date-only format
            // "dd/MM/yyyy" both give the same text, since the time of day is not formatted. The
            // date is fixed when the list is built, so a list kept across midnight still shows the
            // earlier day.
            l_ReportInfo.mDescription = "This report generates a list of all rates linked to the existing company/travel agent/tour operator accounts as well as the commission basis associated with each rate per account that was set up until: " + DateTime.Now.ToString("dd/MM/yyyy") + ".";
            l_ReportInfo.mHeader = "Company Reports";
            l_Reports.Add(l_ReportInfo);

            // Commission Transactions (87), Commissions Outstanding (86) and Commissions Paid or
            // Written Off (91) are the commission reports. All three are removed by
            // FilterOutReports' header test, and the last two embed today's date in their
            // descriptions.
            l_ReportInfo.mReportID = 87;
            l_ReportInfo.mName = "Commission Transactions";
            l_ReportInfo.mDescription = "This report displays all commission transactions that fall between a user specified date range.The user is given the option of specifying effective date or capture date. This means:If the effective date is selected all commission transactions will be displayed where the effective date (The effective date is normally the departure date of a reservation unless manually entered or changed) falls within the date range selected.Otherwise, if the capture date is selected all commission transactions ENTERED into the system between the date range specified will be displayed.The company that makes the booking is the entity displayed on the report.";
            l_ReportInfo.mHeader = "Company Reports";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 86;
            l_ReportInfo.mName = "Commissions Outstanding";
            // The description spans two source lines joined with +, with today's date placed in
            // the middle of the sentence, before "and have/will invoice". The / in the format
            // again takes the current culture's date separator.
            l_ReportInfo.mDescription = "This report displays a list of all the outstanding commission amounts that are payable to the companies who made bookings on the current date, the "
                + DateTime.Today.Date.ToString("dd/MM/yyyy") + " and have/will invoice you for their commissions. This occurs when a company makes a booking (and is entitled to a commission) and the guest pays the account. Else, when one company makes the booking (and is entitled to the commission) and another company pays the account, this will also show on the report.";
            l_ReportInfo.mHeader = "Company Reports";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 91;
            l_ReportInfo.mName = "Commissions Paid or Written Off";
            // Like the block above, the text is built from two literals around today's date.
            // Today.Date and Today hold the same value, so both format identically.
            l_ReportInfo.mDescription = "This report displays all paid or written off commission transactions up until the "
                + DateTime.Today.Date.ToString("dd/MM/yyyy") + ". The company that was owed the commission and invoiced you for the amount has been paid by you using the commission management system in Semper. Total Commission paid off can be viewed on the report, as well as the amounts paid to each company and the guest details.";
            l_ReportInfo.mHeader = "Company Reports";
            l_Reports.Add(l_ReportInfo);


            // IDs 70 and 68 here and 69 and 67 under Patron and Employee are all in
            // FilterOutReports' ignore list and all sit under headers it drops, so none of these
            // four deposit reports reaches the filtered list.
            l_ReportInfo.mReportID = 70;
            l_ReportInfo.mName = "Company Deposits Applied";
            l_ReportInfo.mDescription = "This reports lists all deposits that must be applied during a selected period. The effective date of each deposit must fall within the date range selected. The company that pays the account is the entity displayed on the report.";
            l_ReportInfo.mHeader = "Company Reports";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 68;
            l_ReportInfo.mName = "Company Deposits Received";
            l_ReportInfo.mDescription = "This report lists all deposit received within a selected date range. The Bank date is used to determine if a transaction falls within the date range. The company that pays the account is the entity displayed on the report.";
            l_ReportInfo.mHeader = "Company Reports";
            l_Reports.Add(l_ReportInfo);

            // "Detailed Cancelled Invoices" again, now with ID 66 and the Company Reports header;
            // the ID 64 entry with the same name sits under Patron and Employee. FilterOutReports'
            // header test removes both.
            l_ReportInfo.mReportID = 66;
            l_ReportInfo.mName = "Detailed Cancelled Invoices";
            l_ReportInfo.mDescription = "This report list all details contained on all cancelled invoices issued to all companies between a selected date range. Invoices are listed in order of invoice number. The report may be produced by effective, cancelled or creation date. Effective date is the date the invoice becomes effective and is normally the same as the capture date (i.e. the date the invoice was created), but may be changed to reflect a more accurate date. Cancelled date is the date the invoice was cancelled on. The creation date may not be changed and is the date the invoice was created (captured). The report lists the items that were on each cancelled invoice as well as the amounts of each cancelled invoice.";
            l_ReportInfo.mHeader = "Company Reports";
            l_Reports.Add(l_ReportInfo);

            // ID 58 comes after Detailed Cancelled Invoices, out of the name order the rest of
            // this group follows. The returned list shows it in this position because nothing
            // sorts the entries.
            l_ReportInfo.mReportID = 58;
            l_ReportInfo.mName = "Company Payments Received";
            l_ReportInfo.mDescription = "This reports lists all payments received (including deposits) within a selected date range. The bank date is used to determine if the payment falls within the period selecte all reservations with outstanding balances. The report lists all transactions per payment type for companies only.";
            l_ReportInfo.mHeader = "Company Reports";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 259;
            l_ReportInfo.mName = "Top Tour Operators";
            l_ReportInfo.mDescription = "This report displays a total of all accommodation income for a selected period for selected criteria based on the Booked By company and works out the contribution of each company’s value to the total. As an example, you can now measure the effect a certain Booked By company has on your overall income over a period of time.";
            l_ReportInfo.mHeader = "Company Reports";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 85;
            l_ReportInfo.mName = "Uninvoiced Transactions for Companies";
            l_ReportInfo.mDescription = "This report lists all transactions that have not yet been invoiced and allocated to any company within a user specified time period. The effective date of the transaction must fall within the user specified period. Transactions recorded on a debtor account as well as reservation transactions are listed on this report. User has the option of displaying only charges, expenses, or payments.";
            l_ReportInfo.mHeader = "Company Reports";
            l_Reports.Add(l_ReportInfo);


            // Start of the Deposits group. FilterOutReports does not keep this header, so IDs 7,
            // 105, 46, 149 and 8 are dropped for the filtered app type. None of them is in its
            // ignore list; the header check alone removes them.
            l_ReportInfo.mReportID = 7;
            l_ReportInfo.mName = "Deposits Applied and Received";
            l_ReportInfo.mDescription = "This report generates a list of all applied and received deposits between a user specified time period. Deposits are divided into applied and received sections and are listed in order of the deposits capture date. The report includes a description of each deposit as well as its amount and the entity who paid the deposit.";
            l_ReportInfo.mHeader = "Deposits";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 105;
            l_ReportInfo.mName = "Deposits Held";
            l_ReportInfo.mDescription = "This report generates a list of all deposits held. This is where the deposits have already been received for current or future bookings/reservations, from and including the user specified starting date. The report includes who paid the deposit, the amount of the deposit as well as the payment type. Deposits are arranged in order of payment types & the effective dates.";
            l_ReportInfo.mHeader = "Deposits";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 46;
            l_ReportInfo.mName = "Deposits on Hand at Month-end";
            l_ReportInfo.mDescription = "This report generates a breakdown of all the deposits on hand at the end of a user specified Month-end.The report gives the totals of the deposits brought forward, deposits received, deposits applied and deposits carried forward and give an indication of where money is still owed.";
            l_ReportInfo.mHeader = "Deposits";
            l_Reports.Add(l_ReportInfo);

            // ID 149 repeats ID 46's description word for word and adds one closing sentence.
            // Apart from that sentence, only the "(Excluding Refunds)" name suffix and the ID
            // differ.
            l_ReportInfo.mReportID = 149;
            l_ReportInfo.mName = "Deposits on Hand at Month-end (Excluding Refunds)";
            l_ReportInfo.mDescription = "This report generates a breakdown of all the deposits on hand at the end of a user specified Month-end.The report gives the totals of the deposits brought forward, deposits received, deposits applied and deposits carried forward and give an indication of where money is still owed. It excludes refunds.";
            l_ReportInfo.mHeader = "Deposits";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 8;
            l_ReportInfo.mName = "Deposits Outstanding";
            l_ReportInfo.mDescription = "Outstanding deposits for a user defined period.";
            l_ReportInfo.mHeader = "Deposits";
            l_Reports.Add(l_ReportInfo);


            // Start of the Front Desk group. The header is not kept by FilterOutReports, so this
            // whole run, through User Tracking, is absent from the filtered list. Several
            // descriptions here contain \n escapes, so those stored strings hold real line breaks.
            l_ReportInfo.mReportID = 26;
            l_ReportInfo.mName = "Arrivals and Departures";
            l_ReportInfo.mDescription = "This report generates a list of all reservations where the arrival or departure date falls on or between the user specified time period.\nIf the 'Check Reservation Statuses' check box is ticked, the report will only display arrivals where the status is not in-house and departures were the status is not active out or checked out.\nUser is given the option of displaying further additional columns.";
            l_ReportInfo.mHeader = "Front Desk";
            l_Reports.Add(l_ReportInfo);

            // ID 251 repeats ID 26's description exactly, \n breaks included. Only the "(Custom)"
            // name suffix and the ID differ.
            l_ReportInfo.mReportID = 251;
            l_ReportInfo.mName = "Arrivals and Departures (Custom)";
            l_ReportInfo.mDescription = "This report generates a list of all reservations where the arrival or departure date falls on or between the user specified time period.\nIf the 'Check Reservation Statuses' check box is ticked, the report will only display arrivals where the status is not in-house and departures were the status is not active out or checked out.\nUser is given the option of displaying further additional columns.";
            l_ReportInfo.mHeader = "Front Desk";
            l_Reports.Add(l_ReportInfo);

            // Availability by Product (200) precedes Availability by Product Type (121): the group
            // follows name order, so a higher ID can come first.
            l_ReportInfo.mReportID = 200;
            l_ReportInfo.mName = "Availability by Product";
            l_ReportInfo.mDescription = "Summary of available products/rooms by product, between and on the user specified dates. By selecting the 'Highlight Differences' Checkbox, report will highlight all those dates where all the rooms were fully booked in red and where changes have been made since the user specified date in green.";
            l_ReportInfo.mHeader = "Front Desk";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 121;
            l_ReportInfo.mName = "Availability by Product Type";
            l_ReportInfo.mDescription = "Summary of available products/rooms grouped together by product type, between and on the user specified dates. By selecting the 'Highlight Differences' Checkbox, report will highlight all those dates where all the rooms were fully booked in red and where changes have been made since the user specified date in green.";
            l_ReportInfo.mHeader = "Front Desk";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 254;
            l_ReportInfo.mName = "Bookings And Cancellations";
            l_ReportInfo.mDescription = "This report generates a list of all newly created and cancelled reservations where the reservation created or cancelled date falls between the user specified time period. Start & End dates are inclusive.";
            l_ReportInfo.mHeader = "Front Desk";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 210;
            l_ReportInfo.mName = "Catering Forecast";
            l_ReportInfo.mDescription = "This report generates a list of the product according to selected Meal Category.";
            l_ReportInfo.mHeader = "Front Desk";
            l_Reports.Add(l_ReportInfo);


            l_ReportInfo.mReportID = 27;
            l_ReportInfo.mName = "Group Arrivals and Departures";
            l_ReportInfo.mDescription = "This report generates a list of all group reservations and their respective arrival/departure dates. It includes all arrivals and departures where the arrival/departure date falls on or between the user specified datesAs well as this, the report gives an indication as to how many adults & children arrived and departed between the user specified dates that were in a group booking/reservation";
            l_ReportInfo.mHeader = "Front Desk";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 227;
            l_ReportInfo.mName = "Guest Online Comments";
            l_ReportInfo.mDescription = "This report lists all Comments made by Guests from the 'Guest Online' Website.";
            l_ReportInfo.mHeader = "Front Desk";
            l_Reports.Add(l_ReportInfo);


            // The Housekeeping Detailed variants share their opening text. ID 132 repeats ID 29's
            // description word for word and appends a sentence about remarks; ID 209 has a shorter
            // status paragraph of its own.
            l_ReportInfo.mReportID = 29;
            l_ReportInfo.mName = "Housekeeping Detailed";
            l_ReportInfo.mDescription = "This is a combined list of the arrivals, departures, stay overs and available products where the arrival date falls on or after the user specified starting date. The Report is based on reservation statuses.\nIf the 'Check Reservation Statuses check box is selected, the reservations status is set to In-House & the reservation is arriving on the selected start date, those reservations will show under the Stay Over section on the report.If the setting is not selected, those reservations will show under Arrivals. \nIf the 'Check In House Status' check box is selected and the reservation is departing on the selected start date & the reservations status is set to either Active or Checked Out, those reservations will not be displayed on the report.";
            l_ReportInfo.mHeader = "Front Desk";
            l_Reports.Add(l_ReportInfo);


            l_ReportInfo.mReportID = 209;
            l_ReportInfo.mName = "Housekeeping Detailed (Custom Layout)";
            l_ReportInfo.mDescription = "This is a combined list of the arrivals, departures, stayovers and available products where the arrival date falls on or after the user specified starting date. The Report is based on reservation statuses.If the 'Check Reservation Statuses' check box is ticked, the report will only display in house arrivals and departures. Remarks on the reservations are included on this report. ";
            l_ReportInfo.mHeader = "Front Desk";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 132;
            l_ReportInfo.mName = "Housekeeping Detailed (incl. Remarks)";
            l_ReportInfo.mDescription = "This is a combined list of the arrivals, departures, stayovers and available products where the arrival date falls on or after the user specified starting date. The Report is based on reservation statuses.\nIf the 'Check Reservation Statuses check box is selected, the reservations status is set to In-House & the reservation is arriving on the selected start date, those reservations will show under the Stay Over section on the report.If the setting is not selected, those reservations will show under Arrivals. \nIf the 'Check In House Status' check box is selected and the reservation is departing on the selected start date & the reservations status is set to either Active or Checked Out, those reservations will not be displayed on the report.\nRemarks on the reservations are included on this report. ";
            l_ReportInfo.mHeader = "Front Desk";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 30;
            l_ReportInfo.mName = "Housekeeping Summarised";
            l_ReportInfo.mDescription = "This is a combined list of the arrivals, departures, stayovers and available products based on a user name. Report is based on reservation statuses.";
            l_ReportInfo.mHeader = "Front Desk";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 207;
            l_ReportInfo.mName = "Meal Plan";
            l_ReportInfo.mDescription = "This report generates a list of the product according to selected Meal Category.Items are sorted according to the effective date of the transaction.";
            l_ReportInfo.mHeader = "Front Desk";
            l_Reports.Add(l_ReportInfo);

            // Meal Plan (207) and Meal Plan - Custom Layout 1 (265) share one description, so only
            // mReportID and the name separate them.
            l_ReportInfo.mReportID = 265;
            l_ReportInfo.mName = "Meal Plan - Custom Layout 1";
            l_ReportInfo.mDescription = "This report generates a list of the product according to selected Meal Category.Items are sorted according to the effective date of the transaction.";
            l_ReportInfo.mHeader = "Front Desk";
            l_Reports.Add(l_ReportInfo);


            l_ReportInfo.mReportID = 44;
            l_ReportInfo.mName = "Pax List";
            l_ReportInfo.mDescription = "This report generates a list of the number of adults and children by Arrival, Stay Over and Departure Dates between a user specified time period. List is split into accommodation and conference bookings.Items are sorted according to the dates of the reservations.";
            l_ReportInfo.mHeader = "Front Desk";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 169;
            l_ReportInfo.mName = "Pax List Group (StayOvers)";
            l_ReportInfo.mDescription = "This report generates a list of all group pax numbers associated with Stay Over Reservations, that fall within the user specified time period.";
            l_ReportInfo.mHeader = "Front Desk";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 213;
            l_ReportInfo.mName = "Quote Emails";
            l_ReportInfo.mDescription = "This report shows a list of all contacts that have email addresses and are linked to quotes where the quote's created date falls in between the user selected period.";
            l_ReportInfo.mHeader = "Front Desk";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 223;
            l_ReportInfo.mName = "Quotes";
            l_ReportInfo.mDescription = "This report lists all quotations added to the system for the dates specified by the user.";
            l_ReportInfo.mHeader = "Front Desk";
            l_Reports.Add(l_ReportInfo);


            l_ReportInfo.mReportID = 122;
            l_ReportInfo.mName = "Reservations by Product Type";
            l_ReportInfo.mDescription = "Summary of reservations made in rooms grouped by product type between selected dates.";
            l_ReportInfo.mHeader = "Front Desk";
            l_Reports.Add(l_ReportInfo);

            // Rooming List (9) and its Custom Layout 1 variant (208) carry the same status
            // paragraphs separated by \n. Custom Layout 2 (212) leaves those paragraphs out.
            l_ReportInfo.mReportID = 9;
            l_ReportInfo.mName = "Rooming List";
            l_ReportInfo.mDescription = "This report generates a list of all Stay Overs, Arrivals, Departures and available products from the user specified starting date.\nIf the 'Check Reservation Statuses check box is selected, the reservations status is set to In-House & the reservation is arriving on the selected start date, those reservations will show under the Stay Over section on the report.If the setting is not selected, those reservations will show under Arrivals. \nIf the 'Check In House Status' check box is selected and the reservation is departing on the selected start date & the reservations status is set to either Active or Checked Out, those reservations will not be displayed on the report.\nUser is given the option of what extra columns to include on the report. ";
            l_ReportInfo.mHeader = "Front Desk";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 208;
            l_ReportInfo.mName = "Rooming List (Custom Layout 1)";
            l_ReportInfo.mDescription = "This report generates a list of all Stay Overs, Arrivals, Departures and available products from the user specified starting date. \nIf the 'Check Reservation Statuses check box is selected, the reservations status is set to In-House & the reservation is arriving on the selected start date, those reservations will show under the Stay Over section on the report.If the setting is not selected, those reservations will show under Arrivals. \nIf the 'Check In House Status' check box is selected and the reservation is departing on the selected start date & the reservations status is set to either Active or Checked Out, those reservations will not be displayed on the report.\nUser is given the option of what extra columns to include on the report. ";
            l_ReportInfo.mHeader = "Front Desk";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 212;
            l_ReportInfo.mName = "Rooming List (Custom Layout 2)";
            l_ReportInfo.mDescription = "This report generates a list of all Stay Overs, Arrivals, Departures and available products from the user specified starting date.User is given the option of what extra columns to include on the report. ";
            l_ReportInfo.mHeader = "Front Desk";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 247;
            l_ReportInfo.mName = "Rooming List Summarised";
            l_ReportInfo.mDescription = "This report lists all the arrivals, departures, stay overs where the bookings date falls on the specified starting date. Meal Plans per reservation are displayed on this report.";
            l_ReportInfo.mHeader = "Front Desk";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 230;
            l_ReportInfo.mName = "SMSs";
            l_ReportInfo.mDescription = "This report lists all SMSs sent.";
            l_ReportInfo.mHeader = "Front Desk";
            l_Reports.Add(l_ReportInfo);


            l_ReportInfo.mReportID = 28;
            l_ReportInfo.mName = "User Tracking";
            l_ReportInfo.mDescription = "This report generates a list of new reservations, new transactions, cancelled transactions and reversed transactions that were made between the user specified time period and by which user/employee it was created. The report is inclusive of the starting & ending date.User has the option to specify which lists the report should include, and these will each fall into their own excel sheet tab. The aim of this report is to keep track of which user performed specific tasks.";
            l_ReportInfo.mHeader = "Front Desk";
            l_Reports.Add(l_ReportInfo);


            // Start of the Invoices group. FilterOutReports keeps this header but drops IDs 119,
            // 202, 52 and 118 through its ignore list. Of the ten entries here, the filtered list
            // therefore keeps 48, 10, 11, 38, 39 and 104.
            l_ReportInfo.mReportID = 48;
            l_ReportInfo.mName = "All Invoices";
            l_ReportInfo.mDescription = "This report lists all invoices with an effective or creation date that falls within the period selected.\nThe effective date is the date that appears on the invoice. It is set as the creation date unless altered.\nThe report can be filtered by guest, account, company or all invoices.\nThe report can be summarized by product or product type.\nAll sales(charges), expenses and payments are detailed for each invoice.";
            l_ReportInfo.mHeader = "Invoices";
            l_Reports.Add(l_ReportInfo);

            // The two audit-trail reports (10 and 11) and Cancelled Invoice Details (119) open
            // with similar lines. Only 119 is in the ignore list, so the filtered Invoices group
            // keeps both audit trails but not the cancelled-details report.
            l_ReportInfo.mReportID = 10;
            l_ReportInfo.mName = "Audit Trail for Cancelled Invoices";
            l_ReportInfo.mDescription = "This report lists all the cancelled invoices for the period selected.\nThe effective date, cancellation or created date can be used as the selection criteria.\nThe effective date is the date that appears on the invoice. It is set as the creation date unless altered.\nThe report displays the detail of all transactions that appear on the invoice.";
            l_ReportInfo.mHeader = "Invoices";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 11;
            l_ReportInfo.mName = "Audit Trail for Invoices";
            l_ReportInfo.mDescription = "This report lists all invoices for the period selected.\nThe effective date or creation date can be used as the selection criteria.\nThe effective date is the date that appears on the invoice. It is set as the creation date unless altered.\nThe report displays the detail of all transactions that appear on the invoice.";
            l_ReportInfo.mHeader = "Invoices";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 119;
            l_ReportInfo.mName = "Cancelled Invoice Details";
            l_ReportInfo.mDescription = "This report lists all the cancelled invoices for the period selected.\nThe effective date, cancellation or created date can be used as the selection criteria.\nThe effective date is the date that appears on the invoice. It is set as the creation date unless altered.\nThe report displays all detail contained on an invoice including the user that cancelled the invoice and cancellation reason.";
            l_ReportInfo.mHeader = "Invoices";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 202;
            l_ReportInfo.mName = "Credit Notes";
            l_ReportInfo.mDescription = "This report lists all credit notes for the selected period.";
            l_ReportInfo.mHeader = "Invoices";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 38;
            l_ReportInfo.mName = "Daily Invoices (by Product)";
            l_ReportInfo.mDescription = "This report lists all invoiced transactions for the period selected.\nThe effective date or capture  date can be used as the selection criteria.\nThe effective date is the date that appears on the invoice. It is set as the creation date unless altered.\nThe report displays all days within the period and all product transactions that appear on the invoice.\nA total for all Sales (charges) Expenses and Payments for each day is produced.";
            l_ReportInfo.mHeader = "Invoices";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 39;
            l_ReportInfo.mName = "Daily Invoices (by Product Type)";
            l_ReportInfo.mDescription = "This report lists all invoiced transactions for the period selected.\nThe effective or creation date can be used as the selection criteria.\nThe effective date is the date that appears on the invoice. It is set as the creation date unless altered.\nThe report displays all days within the period and a total per product type of all product types that appear on each invoice.\nA total for all Sales (charges) Expenses and Payments for each day is produced.";
            l_ReportInfo.mHeader = "Invoices";
            l_Reports.Add(l_ReportInfo);

            // ID 52 is ignored by FilterOutReports, while the Daily Invoices reports (38 and 39)
            // just above are kept. All three share the Invoices header, so only the ID list
            // separates their fate.
            l_ReportInfo.mReportID = 52;
            l_ReportInfo.mName = "Departmental Income for All";
            l_ReportInfo.mDescription = "This report summarises all invoiced transactions by product type for the selected period.\nThe effective or capture date can be used as the selection criteria.\nThe effective date is the date that appears on the invoice. It is set as the creation date unless altered.\nThe report is produced by product type with totals for charges (sales) expenses (cos) and payments.\nA quantity is displayed which is the total quantity per product type  for the period (qty is the number of units sold or recorded for each transaction).";
            l_ReportInfo.mHeader = "Invoices";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 118;
            l_ReportInfo.mName = "Invoice Details";
            l_ReportInfo.mDescription = "This report lists all invoices per reservation within a selected period.\nThe effective or creation date can be used as the selection criteria.\nThe effective date is the date that appears on the invoice. It is set as the creation date unless altered.\nThe report displays the invoice number, effective and creation dates, user who created the invoice, folio number, arrival and departure dates, nights, guest name, account, charges, expenses, payments and the total.";
            l_ReportInfo.mHeader = "Invoices";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 104;
            l_ReportInfo.mName = "Invoiced Transactions by GL Codes";
            l_ReportInfo.mDescription = "This report lists all invoiced transactions for the period selected.\nThe effective or creation date can be used as the selection criteria.\nThe effective date is the date that appears on the invoice. It is set as the creation date unless altered.\nTransactions are summarised as specified in the table “Map GL codes” table with totals for Sales (Charges), Expenses (COS) and Receipts (payments) at the end of each section.";
            l_ReportInfo.mHeader = "Invoices";
            l_Reports.Add(l_ReportInfo);


            // Start of the Key Statistics group. FilterOutReports drops this header, so IDs 12,
            // 114, 13, 176, 242, 22, 100 and 162 never reach the filtered list.
            l_ReportInfo.mReportID = 12;
            l_ReportInfo.mName = "Key Statistics";
            l_ReportInfo.mDescription = "This reports selects all reservations where any part of the reservation falls within the start and end date to determine if it is included in the statistics. The bed nights is calculated by the number of adults + number of children * the number of nights of the reservation. Only those days that fall within the period selected will be calculated. The Return Guests column gets calculated by adding the bed nights for all reservations where the main guest has visited the venue on at least one previous occasion.  The accommodation total displayed can either be displayed inclusive (default) or exclusive of tax depending whether the tax inclusive is selected or not. ";
            l_ReportInfo.mHeader = "Key Statistics";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 114;
            l_ReportInfo.mName = "Key Statistics - With Graphs";
            l_ReportInfo.mDescription = "This report generates graphs that show the statistics of room occupancy as well as accommodation value grouped by Nationality, between the user specified time period. Statistics on the report includes pax information, bed nights, room nights and accommodation values per nationality. The bed nights is calculated by the number of adults + number of children * the number of nights of the reservation. Only those days that fall within the period selected will be calculated. The Return Guests column gets calculated by adding the bed nights for all reservations where the main guest has visited the venue on at least one previous occasion. The amount displayed is the accommodation total of all reservations and excludes taxes.";
            l_ReportInfo.mHeader = "Key Statistics";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 13;
            l_ReportInfo.mName = "Key Statistics (Yearly)";
            l_ReportInfo.mDescription = "Statistics that includes pax information, bed nights, room nights and accommodation values for the user selection.";
            l_ReportInfo.mHeader = "Key Statistics";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 176;
            l_ReportInfo.mName = "Key Statistics (Yearly by month)";
            l_ReportInfo.mDescription = "This report displays a total of all accommodation income per month for selected criteria (such as Nationality, Business Source, Booked By) and works out the contribution of each value to the total. As an example, you can now measure the effect a certain nationality has on your overall income per month over a year. The report can also determine future business recorded.";
            l_ReportInfo.mHeader = "Key Statistics";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 242;
            l_ReportInfo.mName = "Management Statistics";
            l_ReportInfo.mDescription = "This report displays all invoiced reservations, as well as any payments where the arrival or departure of the reservation date falls on or between the user specified time period.";
            l_ReportInfo.mHeader = "Key Statistics";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 22;
            l_ReportInfo.mName = "Occupancy (Yearly)";
            l_ReportInfo.mDescription = "This report shows the total occupancy (bed nights and room nights) per day, starting from the user specified month for the next 12 months. User is given the option to specify whether or not the report should include 'Complimentary Types' and 'Provisional Bookings'. Totals include total Bed/Room nights per month, used Bed/Room nights per month and the Occupancy % per month. ";
            l_ReportInfo.mHeader = "Key Statistics";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 100;
            l_ReportInfo.mName = "Occupancy Graph";
            l_ReportInfo.mDescription = "Occupancy Graph for user specified criteria.";
            l_ReportInfo.mHeader = "Key Statistics";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 162;
            l_ReportInfo.mName = "Reservations Analysis";
            l_ReportInfo.mDescription = "This report produces a summary of reservation statistics for a user specified time period and compares the statistics to 2 previous years.Analysis is grouped by Booked By and shows number of bed nights, bed nights %, nett amount and fluctuation per booked by. ";
            l_ReportInfo.mHeader = "Key Statistics";
            l_Reports.Add(l_ReportInfo);


            // Start of the Marketing group, with three entries (101, 167, 174). All three are
            // removed by FilterOutReports because the header is not one it keeps.
            l_ReportInfo.mReportID = 101;
            l_ReportInfo.mName = "Booked By";
            l_ReportInfo.mDescription = "Booked by Statistics. This report selects all sales (charges) transactions where the effective date falls within the period selected (both dates inclusive). No show transactions are included. Conference accommodation charges are included, but all other conference transactions are excluded including conference venue charges.";
            l_ReportInfo.mHeader = "Marketing";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 167;
            l_ReportInfo.mName = "Int. Tour Operator";
            l_ReportInfo.mDescription = "International Tour Operator Statistics. This report selects all sales (charges) transactions where the effective date falls within the user specified period (both dates inclusive).No show transactions are included. Conference accommodation charges are included, but all other conference transactions are excluded including conference venue charges.";
            l_ReportInfo.mHeader = "Marketing";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 174;
            l_ReportInfo.mName = "Occupancy by Rate";
            l_ReportInfo.mDescription = "This report displays all rate tables that have been used on reservations and then calculates the percentage each contributed to the total income generated for a month. Accommodation income was used as the only criteria when doing the calculation. The report produces a 12 month running figure starting from the month selected. Past and future performance can thus be measured.";
            l_ReportInfo.mHeader = "Marketing";
            l_Reports.Add(l_ReportInfo);


            // Start of the Reservations group. FilterOutReports drops this header, so none of the
            // entries from here through Three month Forecast appear in the filtered list,
            // including the venue-dependent ones further down.
            l_ReportInfo.mReportID = 16;
            l_ReportInfo.mName = "Active";
            l_ReportInfo.mDescription = "All active reservations between selected dates (not cancelled reservations).";
            l_ReportInfo.mHeader = "Reservations";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 262;
            l_ReportInfo.mName = "Activity Schedule";
            l_ReportInfo.mDescription = "This report selects all reservations that fall within the period selected and are related to reservations only. Both dates are inclusive.There will be a separate spread sheet for each day the report is generated for. Reservations will not display on their date of departure.Example: If a reservation arrives on 01-04-2020 and departs on the 04-06-2020, then the reservation will not show on the spreadsheet for 04-06-2020.";
            l_ReportInfo.mHeader = "Reservations";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 157;
            l_ReportInfo.mName = "All Outstanding Balances";
            l_ReportInfo.mDescription = "Display all reservations where a balance exists (including future reservations).";
            l_ReportInfo.mHeader = "Reservations";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 15;
            l_ReportInfo.mName = "Cancelled";
            l_ReportInfo.mDescription = "This report generates a list of all cancelled reservations where the reservation cancelation date falls between the user specified time period. Start & End dates are inclusive.All the reservations details are included in the report, such as guests name, pax, guest balance, reason for cancellation, arrival/departure dates and date reservation was cancelled on.";
            l_ReportInfo.mHeader = "Reservations";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 142;
            l_ReportInfo.mName = "Cancelled Percentage";
            l_ReportInfo.mDescription = "This report shows the amount of cancelled reservations expressed as a percentage. Percentage is worked out by dividing the amount ofcancelled reservations by the amount of active reservation where the arrival date falls within the user specified time period.";
            l_ReportInfo.mHeader = "Reservations";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 42;
            l_ReportInfo.mName = "Cancelled with Transaction Details";
            l_ReportInfo.mDescription = "All reservations cancelled between the user specified dates including the transactions of those cancelled reservations. User has the option to select whether cancelled reservations must be displayed on the report where the arrival date of the reservation falls within the specified user period or where the cancellation date falls within the user specified period.";
            l_ReportInfo.mHeader = "Reservations";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 198;
            l_ReportInfo.mName = "CRS Transactions";
            l_ReportInfo.mDescription = "This report generates a list of all accommodation transactions for reservations created by external channels, where the effective date falls between the user specified period. The option is given to include payments and extras created by these channels.";
            l_ReportInfo.mHeader = "Reservations";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 152;
            l_ReportInfo.mName = "Group Forecasting Report";
            l_ReportInfo.mDescription = "This report displays all group reservations where the arrival and departure date of the reservation fall on or within the dates selected and is grouped per group reservation.";
            l_ReportInfo.mHeader = "Reservations";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 197;
            l_ReportInfo.mName = "Hospitality Report";
            l_ReportInfo.mDescription = "This report selects all conference venue and room reservations where the arrival or departure date falls between the user selected period.\nBoth dates are inclusive. This report gives you an overview of all your incoming guests as well as the details of the bookings.";
            l_ReportInfo.mHeader = "Reservations";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 255;
            l_ReportInfo.mName = "In House Guests with Balances";
            l_ReportInfo.mDescription = "This report generates a list of all reservations where the status of the reservation is in-house and the reservation has a balance.";
            l_ReportInfo.mHeader = "Reservations";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 17;
            l_ReportInfo.mName = "Newly Created";
            l_ReportInfo.mDescription = "This report generates a list of reservations where the date the reservation was created on falls between the user specified time period. All details of the listed reservation are displayed on the report. ";
            l_ReportInfo.mHeader = "Reservations";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 150;
            l_ReportInfo.mName = "No Shows";
            l_ReportInfo.mDescription = "A list of no show reservations arriving between the user specified dates, along with the reservation details. Items are arranged in ascending numerical order according to the folio number of each no show.";
            l_ReportInfo.mHeader = "Reservations";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 151;
            l_ReportInfo.mName = "Outstanding Balances for a specified period";
            l_ReportInfo.mDescription = "This report creates a list of all reservations that fall between a user specified time period that have outstanding balances due. The report shows a list of all the reservations details as well as the total amount outstanding.";
            l_ReportInfo.mHeader = "Reservations";
            l_Reports.Add(l_ReportInfo);


            l_ReportInfo.mReportID = 224;
            l_ReportInfo.mName = "Reservation Contact";
            l_ReportInfo.mDescription = "This report lists all reservations with the main contact details for the dates specified by the user.";
            l_ReportInfo.mHeader = "Reservations";
            l_Reports.Add(l_ReportInfo);

            // From here most "Reservations by ..." entries reuse one template: only the grouping
            // word in the first sentence changes, and the two \n-separated sentences after it are
            // the same.
            l_ReportInfo.mReportID = 113;
            l_ReportInfo.mName = "Reservation List";
            l_ReportInfo.mDescription = "This report selects all reservations that fall within the period selected and are related to reservations only.\nBoth dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected.\nThe figures displayed reflect the totals of ALL transactions recorded on reservations selected.";
            l_ReportInfo.mHeader = "Reservations";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 109;
            l_ReportInfo.mName = "Reservations by Booked By";
            l_ReportInfo.mDescription = "This report selects all reservations grouped by booked by that fall within the period selected and are related to reservations only.\nBoth dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected.\nThe figures displayed reflect the totals of ALL transactions recorded on reservations selected.";
            l_ReportInfo.mHeader = "Reservations";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 108;
            l_ReportInfo.mName = "Reservations by Business Source";
            l_ReportInfo.mDescription = "This report selects all reservations grouped by business source that fall within the period selected and are related to reservations only.\nBoth dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected.\nThe figures displayed reflect the totals of ALL transactions recorded on reservations selected.";
            l_ReportInfo.mHeader = "Reservations";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 159;
            l_ReportInfo.mName = "Reservations by Employee";
            l_ReportInfo.mDescription = "This report selects all reservations grouped by employee that fall within the period selected and are related to reservations only.\nBoth dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected.\nThe figures displayed reflect the totals of ALL transactions recorded on reservations selected.";
            l_ReportInfo.mHeader = "Reservations";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 107;
            l_ReportInfo.mName = "Reservations by Nationality";
            l_ReportInfo.mDescription = "This report selects all reservations grouped by nationality that fall within the period selected and are related to reservations only.\nBoth dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected.\nThe figures displayed reflect the totals of ALL transactions recorded on reservations selected.";
            l_ReportInfo.mHeader = "Reservations";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 243;
            l_ReportInfo.mName = "Reservations by Own Website";
            l_ReportInfo.mDescription = "This report selects all reservations made on own website";
            l_ReportInfo.mHeader = "Reservations";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 240;
            l_ReportInfo.mName = "Reservations by Payment Percentage";
            l_ReportInfo.mDescription = "This report selects all reservations with a total room charge and what is paid to show percentage of what is paid.\nBoth dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected.\nThe figures displayed reflect the totals of ALL transactions recorded on reservations selected.";
            l_ReportInfo.mHeader = "Reservations";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 43;
            l_ReportInfo.mName = "Reservations by Payment Responsibility";
            l_ReportInfo.mDescription = "This report selects all reservations grouped by payment responsibililty that fall within the period selected and are related to reservations only.\nBoth dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected.\nThe figures displayed reflect the totals of ALL transactions recorded on reservations selected.";
            l_ReportInfo.mHeader = "Reservations";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 193;
            l_ReportInfo.mName = "Reservations by Province / State";
            l_ReportInfo.mDescription = "This report selects all reservations grouped by province or state that fall within the period selected and are related to reservations only.\nBoth dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected.\nThe figures displayed reflect the totals of ALL transactions recorded on reservations selected.";
            l_ReportInfo.mHeader = "Reservations";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 123;
            l_ReportInfo.mName = "Reservations by Rate";
            l_ReportInfo.mDescription = "This report selects all reservations grouped by rate that fall within the period selected and are related to reservations only.\nBoth dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected.\nThe figures displayed reflect the totals of ALL transactions recorded on reservations selected.";
            l_ReportInfo.mHeader = "Reservations";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 194;
            l_ReportInfo.mName = "Reservations by Reservation Reason";
            l_ReportInfo.mDescription = "This report selects all reservations grouped by reservation reason that fall within the period selected and are related to reservations only.\nBoth dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected.\nThe figures displayed reflect the totals of ALL transactions recorded on reservations selected.";
            l_ReportInfo.mHeader = "Reservations";
            l_Reports.Add(l_ReportInfo);

            // The venue's ReservationText1 is trimmed before it goes into both the name and the
            // description, so spaces around that venue field do not show in this entry. The name
            // differs between venues, which leaves mReportID 106 as the stable way to identify the
            // report. If ReservationText1 is null, the Trim call throws here.
            l_ReportInfo.mReportID = 106;
            l_ReportInfo.mName = "Reservations by " + VenueInfo.ReservationText1.Trim();
            l_ReportInfo.mDescription = "This report selects all reservations grouped by " + VenueInfo.ReservationText1.Trim() + " that fall within the period selected and are related to reservations only.\nBoth dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected.\nThe figures displayed reflect the totals of ALL transactions recorded on reservations selected.";
            l_ReportInfo.mHeader = "Reservations";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 155;
            l_ReportInfo.mName = "Reservations by Room";
            l_ReportInfo.mDescription = "This report selects all reservations grouped by room that fall within the period selected and are related to reservations only.\nBoth dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected.\nThe figures displayed reflect the totals of ALL transactions recorded on reservations selected.";
            l_ReportInfo.mHeader = "Reservations";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 156;
            l_ReportInfo.mName = "Reservations by Room Type";
            l_ReportInfo.mDescription = "This report selects all reservations grouped by room type that fall within the period selected and are related to reservations only.\nBoth dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected.\nThe figures displayed reflect the totals of ALL transactions recorded on reservations selected.";
            l_ReportInfo.mHeader = "Reservations";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 111;
            l_ReportInfo.mName = "Reservations by Status";
            l_ReportInfo.mDescription = "This report selects all reservations grouped by status that fall within the period selected and are related to reservations only.\nBoth dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected.\nThe figures displayed reflect the totals of ALL transactions recorded on reservations selected.";
            l_ReportInfo.mHeader = "Reservations";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 110;
            l_ReportInfo.mName = "Reservations by Type";
            l_ReportInfo.mDescription = "This report selects all reservations grouped by type that fall within the period selected and are related to reservations only.\nBoth dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected.\nThe figures displayed reflect the totals of ALL transactions recorded on reservations selected.";
            l_ReportInfo.mHeader = "Reservations";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 214;
            l_ReportInfo.mName = "Reservations by Voucher";
            l_ReportInfo.mDescription = "This report selects all reservations grouped by voucher that fall within the period selected and are related to reservations only.\nBoth dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected.\nThe figures displayed reflect the totals of ALL transactions recorded on reservations selected.";
            l_ReportInfo.mHeader = "Reservations";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 165;
            l_ReportInfo.mName = "Reservations Monthly";
            l_ReportInfo.mDescription = "This report shows all reservations that fall in the user specified month in a calendar like fashion. A list of all rooms is shown as well as the reservations created in each one. The Reservation status for each reservation is marked by using a colour key. ";
            l_ReportInfo.mHeader = "Reservations";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 153;
            l_ReportInfo.mName = "Reservations Report - Weekly";
            l_ReportInfo.mDescription = "This report shows all reservations that fall in the user specified week in a calendar like fashion. A list of all rooms is shown as well as the reservations created in each one room. The Reservation status for each reservation is marked by using a colour key. ";
            l_ReportInfo.mHeader = "Reservations";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 261;
            l_ReportInfo.mName = "Reservations Revenue";
            l_ReportInfo.mDescription = "This report selects all reservations that fall within the period selected and are related to reservations only. Both dates are inclusive. The figures displayed reflect the totals of ALL transactions recorded on the reservations.Only the master room of group bookings will be displayed on the report.All charges and extras for all rooms in a group booking are added together and displayed on the report next to the master room.";
            l_ReportInfo.mHeader = "Reservations";
            l_Reports.Add(l_ReportInfo);

            // Here ReservationText1 is joined without Trim, so any spaces around the venue field
            // stay in the name, unlike ID 106 above. With + a null value gives just " Pax List"
            // rather than throwing.
            l_ReportInfo.mReportID = 173;
            l_ReportInfo.mName = VenueInfo.ReservationText1 + " Pax List";
            l_ReportInfo.mDescription = "Generates a day by day overview of reservations between the user specified dates. Included are the reserved rooms, the names of the guests as well as the pax.";
            l_ReportInfo.mHeader = "Reservations";
            l_Reports.Add(l_ReportInfo);

            // Reports 127 and 128 are added only when the active venue's ID equals 9098 or the
            // SdlCache call returns true; because || short-circuits, that call runs only for other
            // venues. Both land under Reservations between IDs 173 and 225, so their position does
            // not depend on what enabled them. FilterOutReports drops them anyway with the
            // Reservations header.
            if (VenueInfo.VenueID == 9098 || SdlCache.IsLordaliaDevelopmentPC())
            {
                l_ReportInfo.mReportID = 127;
                l_ReportInfo.mName = "Reservations Trial";
                l_ReportInfo.mDescription = "Reservations Trial.";
                l_ReportInfo.mHeader = "Reservations";
                l_Reports.Add(l_ReportInfo);

                l_ReportInfo.mReportID = 128;
                l_ReportInfo.mName = "Reservations Trial Departmental";
                l_ReportInfo.mDescription = "Reservations Trial Departmental.";
                l_ReportInfo.mHeader = "Reservations";
                l_Reports.Add(l_ReportInfo);
            }

            // Room Types History and Forecast (225) and Three month Forecast (226) come after the
            // conditional block, so they are added for every venue.
            l_ReportInfo.mReportID = 225;
            l_ReportInfo.mName = "Room Types History and Forecast";
            l_ReportInfo.mDescription = "This report selects all reservations that fall within the period selected and are related to reservations only. Both dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected.";
            l_ReportInfo.mHeader = "Reservations";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 226;
            l_ReportInfo.mName = "Three month Forecast";
            l_ReportInfo.mDescription = "This report selects all reservations that fall within the period selected and are related to reservations only.Both dates are inclusive. e.g. If you select the arrival date option it will select all reservations where the arrival date falls on or within the dates selected. Includes Net Room Rate.";
            l_ReportInfo.mHeader = "Reservations";
            l_Reports.Add(l_ReportInfo);


            // Start of the Revenue group. FilterOutReports keeps this header but ignores IDs 141,
            // 148, 144, 164, 40 and 41, so it retains 229, 250, 160, 252, 253, 241, 126, 125, 245,
            // 158 and 161. Cash Flow Forecast (229) is stored with an empty description.
            l_ReportInfo.mReportID = 229;
            l_ReportInfo.mName = "Cash Flow Forecast";
            l_ReportInfo.mDescription = "";
            l_ReportInfo.mHeader = "Revenue";
            l_Reports.Add(l_ReportInfo);

            // Daily Revenue vs Budget by Revenue Centre (250) and Revenue Centre Income vs Budgets
            // (245) both pass FilterOutReports; neither ID is in its ignore list.
            l_ReportInfo.mReportID = 250;
            l_ReportInfo.mName = "Daily Revenue vs Budget by Revenue Centre";
            l_ReportInfo.mDescription = "This report produces daily revenue, month to date and year to date with comparison to budget (if specified).";
            l_ReportInfo.mHeader = "Revenue";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 141;
            l_ReportInfo.mName = "Income Analysis by Room";
            l_ReportInfo.mDescription = "This report produces an analysis per room for a user specified month. Occupancy statistics such as number of beds available per room, number of beds booked per room and occupancy percentage per room is analysed. Income and expenses occurred for each room is shown in detail for selected month. Items in the report are order by the room (product) ID number and then by the contact ID number.";
            l_ReportInfo.mHeader = "Revenue";
            l_Reports.Add(l_ReportInfo);

            // ID 160 appears twice with the same name and description: here under Revenue and
            // again under POS & Stock Control. Both headers are kept and 160 is not ignored, so
            // the filtered list contains both; a first-match lookup by ID returns this Revenue
            // one.
            l_ReportInfo.mReportID = 160;
            l_ReportInfo.mName = "Income by Revenue Centres";
            l_ReportInfo.mDescription = "This report displays a list of all sale transactions (excluding Accommodation and Conference charges) which are effective between the user specified dates per revenue centre (as set up per Terminal). Use this report to measure your revenue for revenue groups. Included in the report are the product names, quantity sold, sales price, cost price and gross profit %.";
            l_ReportInfo.mHeader = "Revenue";
            l_Reports.Add(l_ReportInfo);

            // Income by Categories (148) and Income by Product (144) are in FilterOutReports'
            // ignore list. The monthly comparison reports 252 and 253 just below share their
            // wording but are not listed, so they stay.
            l_ReportInfo.mReportID = 148;
            l_ReportInfo.mName = "Income by Categories";
            l_ReportInfo.mDescription = "This report generates a list of all the charges, levies, expenses and payments connected to the products and are grouped together by categories. Statistics such as number of room reservations, number of available beds and room occupancy % are generated for the period selected.";
            l_ReportInfo.mHeader = "Revenue";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 144;
            l_ReportInfo.mName = "Income by Product";
            l_ReportInfo.mDescription = "This report generates a list of all the charges, levies, expenses and payments connected to the products and are grouped together by products. Statistics such as number of room reservations, number of available beds and room occupancy % are generated for the period selected.";
            l_ReportInfo.mHeader = "Revenue";
            l_Reports.Add(l_ReportInfo);


            l_ReportInfo.mReportID = 252;
            l_ReportInfo.mName = "Income Comparison by Products Monthly";
            l_ReportInfo.mDescription = "This report generates a list of all the charges, levies, expenses and payments connected to the products and are grouped together by products. Statistics such as number of room reservations, number of available beds and room occupancy % are generated for each month selected. ";
            l_ReportInfo.mHeader = "Revenue";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 253;
            l_ReportInfo.mName = "Income Comparison by Categories Monthly";
            l_ReportInfo.mDescription = "This report generates a list of all the charges, levies, expenses and payments connected to the products and are grouped together by product type. Statistics such as number of room reservations, number of available beds and room occupancy % are generated for each month selected. ";
            l_ReportInfo.mHeader = "Revenue";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 241;
            l_ReportInfo.mName = "Manage by Department";
            l_ReportInfo.mDescription = "This report displays all transactions where the effective date of the transaction falls between the user specified period, and splits it into Accommodation, Conference and POS sections. POS is listed by terminal enabling separation of different POS areas such as Bar and Restaurant.";
            l_ReportInfo.mHeader = "Revenue";
            l_Reports.Add(l_ReportInfo);

            // Revenue by Categories (126) and Revenue by Products (125) differ only in whether
            // items are grouped by product types or by products. Both pass the filter.
            l_ReportInfo.mReportID = 126;
            l_ReportInfo.mName = "Revenue by Categories";
            l_ReportInfo.mDescription = "This report generates a list of all revenue received from products, levies, payments and expenses and gives a comparison of today's date, last month today and last year today. Items are grouped by product types. ";
            l_ReportInfo.mHeader = "Revenue";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 125;
            l_ReportInfo.mName = "Revenue by Products";
            l_ReportInfo.mDescription = "This report generates a list of all revenue received from products, levies, payments and expenses and gives a comparison of today's date, last month today and last year today. Items are grouped by products.";
            l_ReportInfo.mHeader = "Revenue";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 245;
            l_ReportInfo.mName = "Revenue Centre Income vs Budgets";
            l_ReportInfo.mDescription = "This report produces an income analysis by revenue centre for a specific day as well as month-to date and year-to-date and compares it to the budgeted income for the month and year. The budget figures are taken from the budget data captured.";
            l_ReportInfo.mHeader = "Revenue";
            l_Reports.Add(l_ReportInfo);

            // ID 164 is one of the Revenue entries FilterOutReports drops through its ignore list.
            l_ReportInfo.mReportID = 164;
            l_ReportInfo.mName = "Revenue Forecast";
            l_ReportInfo.mDescription = "This report is a forecast of accommodation and conference revenue for the period selected. It calculates the forecast based on the rate table (or custom rate) associated with each reservation. The full value of the reservation is included in the forecast if the arrival date of the reservations falls within the period selected (both dates inclusive). The forecast is based on the rate table and a separate column is included which displays any accommodation transactions that may have been generated. Separate columns display totals for extras, expenses, levies and payments if they were recorded as transactions.";
            l_ReportInfo.mHeader = "Revenue";
            l_Reports.Add(l_ReportInfo);


            // Room Income - Detailed (40) and Room Income - Summarised (41) are both ignored by
            // FilterOutReports, although their Revenue header is kept.
            l_ReportInfo.mReportID = 40;
            l_ReportInfo.mName = "Room Income - Detailed";
            l_ReportInfo.mDescription = "This report generates a list of all accommodation income only, grouped together per rooms between and inclusive of the user specified time period. The report gives an indication of arrival & departure dates of each reservation as well as the pax and income for each one. Totals per room are included. Items are ordered according to the reservations arrival dates. User is given the option of only displaying the needed product types. ";
            l_ReportInfo.mHeader = "Revenue";
            l_Reports.Add(l_ReportInfo);



            l_ReportInfo.mReportID = 41;
            l_ReportInfo.mName = "Room Income - Summarised";
            l_ReportInfo.mDescription = "This report generates a summary of all accommodation income only, grouped together per room  between and inclusive of the user specified time period.  User is given the option of only displaying the needed product types. The report shows the total reservations in each room between the user specified dates as well as the total pax per room and income per room. ";
            l_ReportInfo.mHeader = "Revenue";
            l_Reports.Add(l_ReportInfo);


            // IDs 158 and 161 carry the same text as Conference IDs 138 and 139, split with \n.
            // All four names differ, and only 158 and 161 reach the filtered list.
            l_ReportInfo.mReportID = 158;
            l_ReportInfo.mName = "Total Revenue for a Selected Period";
            l_ReportInfo.mDescription = "This report selects all transactions where the effective date of the transaction falls within the period selected.\nFor payments bank date is used in the selection.\nBoth dates are inclusive.\nTransactions include reservations related, POS, Casual sales, company sales, as well as other transactions such as cancellation fees, refunds etc.";
            l_ReportInfo.mHeader = "Revenue";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 161;
            l_ReportInfo.mName = "Total Revenue for a Selected Period - Alternate Display";
            l_ReportInfo.mDescription = "This report selects all transactions where the effective date of the transaction falls within the period selected.\nFor payments bank date is used in the selection.\nBoth dates are inclusive.\nTransactions include reservations related, POS, Casual sales, company sales, as well as other transactions such as cancellation fees, refunds etc.";
            l_ReportInfo.mHeader = "Revenue";
            l_Reports.Add(l_ReportInfo);


            // Revenue Projections is a header of its own, separate from Revenue. The filter's
            // exact comparison keeps only "Revenue", so ID 172 is removed for the filtered app
            // type.
            l_ReportInfo.mReportID = 172;
            l_ReportInfo.mName = "Income projections for provisional and confirmed bookings";
            l_ReportInfo.mDescription = "This report displays revenue and occupancy details for provisional and confirmed bookings from the selected date, for the next 12 months and compares them against actuals for the previous year on a month by month basis.The report also compares the provisional and confirmed accommodation charges against budget (if captured) for the next 12 months. Rooms nights, Beds Nights and number of guests (Pax) are also displayed on the report.";
            l_ReportInfo.mHeader = "Revenue Projections";
            l_Reports.Add(l_ReportInfo);


            // Start of the Transactions group. FilterOutReports keeps the header but ignores IDs
            // 18, 129, 131, 19 and 21, so only 168, 3, 4, 228, 211, 266, 5, 6, 130, 103 and 20
            // from this run reach the filtered list.
            l_ReportInfo.mReportID = 18;
            l_ReportInfo.mName = "Casual Sales";
            l_ReportInfo.mDescription = "This report generates a list of all recorded Casual Sales (Cash Sales), that do not appear on a reservation or on any accounts. The effective date of the Casual Sale must fall between the user specified time period. Included are the dates of the sales, the product sold, the transaction description, amounts and the user.";
            l_ReportInfo.mHeader = "Transactions";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 168;
            l_ReportInfo.mName = "Gratuities";
            l_ReportInfo.mDescription = "This report generates either a list of all outstanding gratuities to be paid, or a list of gratuities that were paid between a user specified date, depending on the user's choice. The report lists the names of the staff members the gratuity is assigned to, the amounts, and a total amount for all gratuities between that period or outstanding. ";
            l_ReportInfo.mHeader = "Transactions";
            l_Reports.Add(l_ReportInfo);


            l_ReportInfo.mReportID = 129;
            l_ReportInfo.mName = "Inhouse Reservations";
            l_ReportInfo.mDescription = "This report generates a list of all transactions where the effective date of the transactions falls on or before the user specified date and the status of the reservation is in-house. Products, levies, payments and expenses are split into separate sections with totals under each section.";
            l_ReportInfo.mHeader = "Transactions";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 131;
            l_ReportInfo.mName = "Monthly Analysis";
            l_ReportInfo.mDescription = "This report gives an overview of total income & total sales for the month specified by the user and includes deposits applied, deposits received and deposits held c/f or b/f. Totals of all payment types, charges types and expenses types that were applied during that month reflect on this report.All charges reflect at the transactions effective date and all receipts reflect the transactions capture date. Total amounts received from just accommodation or just conferences can also be viewed on the report. User is given the option of which transactions to display on the report.";
            l_ReportInfo.mHeader = "Transactions";
            l_Reports.Add(l_ReportInfo);

            // IDs 3 and 4, and 5 and 6 further down, form product and category pairs whose
            // descriptions differ only in grouping by product or by product type. All four pass
            // FilterOutReports.
            l_ReportInfo.mReportID = 3;
            l_ReportInfo.mName = "Per Day by Product";
            l_ReportInfo.mDescription = "Departmental values for Products (summarised daily by product), Payments, Expenses and Deposits Applied and Received.";
            l_ReportInfo.mHeader = "Transactions";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 4;
            l_ReportInfo.mName = "Per Day by Categories";
            l_ReportInfo.mDescription = "Departmental values for Products (summarised daily by product type), Payments, Expenses and Deposits Applied and Received.";
            l_ReportInfo.mHeader = "Transactions";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 228;
            l_ReportInfo.mName = "Posted to Accounts";
            l_ReportInfo.mDescription = "This report shows all the transactions that were posted to Accounts from POS.";
            l_ReportInfo.mHeader = "Transactions";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 211;
            l_ReportInfo.mName = "Posted to Reservations";
            l_ReportInfo.mDescription = "This report shows all the transactions that were posted to reservations from POS.";
            l_ReportInfo.mHeader = "Transactions";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 266;
            l_ReportInfo.mName = "POS Postings";
            l_ReportInfo.mDescription = "This report displays all transactions posted to Reservations, Accounts and can include any Casual Sales (for an external system) for the user defined period. It can also be summarised by None, Product or Category.";
            l_ReportInfo.mHeader = "Transactions";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 19;
            l_ReportInfo.mName = "Reversed Transactions";
            l_ReportInfo.mDescription = "This report generates a list of all reversed transactions, displayed with the user who was responsible for reversing the transaction, as well as the amount that was reversed and the reasons for reversing the transaction.Transactions are divided into the different categories: Products, Levies, Payments and Expenses for easier navigation.";
            l_ReportInfo.mHeader = "Transactions";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 5;
            l_ReportInfo.mName = "Summarised by Product";
            l_ReportInfo.mDescription = "This report generates a list of all departmental income values for products between and including the user specified time period.The report is summarised by products and includes Levies, Payments, Expenses and Deposits Applied and Received.";
            l_ReportInfo.mHeader = "Transactions";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 6;
            l_ReportInfo.mName = "Summarised by Categories";
            l_ReportInfo.mDescription = "This report generates a list of all departmental income values  for products between and including the user specified time period.The report is summarised by product types and includes Levies, Payments, Expenses and Deposits Applied and Received.";
            l_ReportInfo.mHeader = "Transactions";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 21;
            l_ReportInfo.mName = "Summarised by Reservation Date";
            l_ReportInfo.mDescription = "This enables the establishment to view the turnover for all guests within the user defined period, either where the Arrival date or the departure date falls in between the user specified period. All other reservations and transactions will be ignored. ";
            l_ReportInfo.mHeader = "Transactions";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 130;
            l_ReportInfo.mName = "Transaction Log";
            l_ReportInfo.mDescription = "This report generates a list of all the transactions that were created in the user specified time period. Each transaction is linked to which user/employee created the transaction.Cancelled or reversed transaction items are displayed in red on the report, all active transactions are displayed in black.";
            l_ReportInfo.mHeader = "Transactions";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 103;
            l_ReportInfo.mName = "Transactions by GL Codes";
            l_ReportInfo.mDescription = "This report generates a list of all transactions grouped by their GL Code, where the effective date of the transaction falls on or between the user specified period.";
            l_ReportInfo.mHeader = "Transactions";
            l_Reports.Add(l_ReportInfo);

            // User selected (20) is the last Transactions entry and is added unconditionally,
            // before the venue check that follows.
            l_ReportInfo.mReportID = 20;
            l_ReportInfo.mName = "User selected";
            l_ReportInfo.mDescription = "Enables the user to define what transaction information he or she would like to view. Use the option buttons and dropdown box to make a selection.";
            l_ReportInfo.mHeader = "Transactions";
            l_Reports.Add(l_ReportInfo);

            // Booking Status (117) is added only for the seven listed venue IDs or when the
            // SdlCache call returns true; that call runs only when none of the seven comparisons
            // matched. It is the only entry with the "Booking Status" header, which
            // FilterOutReports does not keep, so even for those venues it never appears in the
            // filtered list.
            if (VenueInfo.VenueID == 6825 || VenueInfo.VenueID == 9045 || VenueInfo.VenueID == 7045 || VenueInfo.VenueID == 15547 || VenueInfo.VenueID == 15731 || VenueInfo.VenueID == 16072 || VenueInfo.VenueID == 16633 || SdlCache.IsLordaliaDevelopmentPC())
            {
                l_ReportInfo.mReportID = 117;
                l_ReportInfo.mName = "Booking Status";
                l_ReportInfo.mDescription = "This report will display reservation details by departure date.";
                l_ReportInfo.mHeader = "Booking Status";
                l_Reports.Add(l_ReportInfo);
            }

            // Employee Activity Log is the only entry under the System header. FilterOutReports
            // keeps that header and 163 is not ignored, so it reaches the filtered list.
            l_ReportInfo.mReportID = 163;
            l_ReportInfo.mName = "Employee Activity Log";
            l_ReportInfo.mDescription = "Generates a log of all active employee(s) activities for user specified dates. Log is divided into the categories: Reservation, System, Transaction, Conference & Stock. ";
            l_ReportInfo.mHeader = "System";
            l_Reports.Add(l_ReportInfo);

            // Start of the POS & Stock Control group, the last run. FilterOutReports keeps this
            // header and none of the IDs from here to the end is in its ignore list, so the whole
            // group, including the optional Product List, passes that filter.
            l_ReportInfo.mReportID = 182;
            l_ReportInfo.mName = "Bottom Movers";
            l_ReportInfo.mDescription = "This report displays a list of the least sold products within a specific period, ordered by the least sold products first. Products are displayed based on either created date or effective date of the charge. The number of products to show on the report can be chosen (e.g. bottom 3 products only). Included in the report are the product names, quantity sold as well as the total amount received for the products sold. Products where the quantity sold is 0 in the selected time period, will not be included in this report.";
            l_ReportInfo.mHeader = "POS & Stock Control";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 216;
            l_ReportInfo.mName = "Covers";
            l_ReportInfo.mDescription = "This report generates a list of all recorded covers of POS tables. The effective date of the sale must fall between the user specified time period. Included are the dates of the sales, the product sold, the transaction description, amounts and the user.";
            l_ReportInfo.mHeader = "POS & Stock Control";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 189;
            l_ReportInfo.mName = "Daily Prep Sheet";
            l_ReportInfo.mDescription = "This report displays a list of all stock products sold either via the POS system or mini bar in each storage area to determine which products need to be replaced and where. Products that have reached their re-order levels will be indicated on the report. The following is displayed: Quantities sold, opening balances and the remaining balances in the specific storage area";
            l_ReportInfo.mHeader = "POS & Stock Control";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 186;
            l_ReportInfo.mName = "Goods Received";
            l_ReportInfo.mDescription = "This report displays a list of all stock received within the user specified time period. Included in the report are the details of every goods received entry recorded on the system. The report can be sorted according to names of suppliers or receival dates. The option is given to show only goods received entries logged for a certain user or for all users. ";
            l_ReportInfo.mHeader = "POS & Stock Control";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 221;
            l_ReportInfo.mName = "Goods Received per Category";
            l_ReportInfo.mDescription = "This report displays a list of all stock received per category within the user specified time period. Included in the report are the details of every goods received entry recorded on the system.";
            l_ReportInfo.mHeader = "POS & Stock Control";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 217;
            l_ReportInfo.mName = "Goods Received per Supplier";
            l_ReportInfo.mDescription = "This report displays a list of all stock received per supplier within the user specified time period. Included in the report are the details of every goods received entry recorded on the system.";
            l_ReportInfo.mHeader = "POS & Stock Control";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 215;
            l_ReportInfo.mName = "Goods Returned";
            l_ReportInfo.mDescription = "This report displays a list of all stock returned within the user specified time period. Included in the report are the details of every goods returned entry recorded on the system. The report can be sorted according to names of suppliers or receival dates. The option is given to show only goods returned entries logged for a certain user or for all users. ";
            l_ReportInfo.mHeader = "POS & Stock Control";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 180;
            l_ReportInfo.mName = "Gross Profit";
            l_ReportInfo.mDescription = "This report calculates the gross profit of all stock items sold on and between the user specified time period. The gross profit amount is calculated as follows: (Total Selling Amount) - (Average Cost price per unit x Quantity sold).  Included in the report are the products sold, quantity of each product sold, average cost price per unit & the total selling amount. Please Note : This report is date and time dependent.";
            l_ReportInfo.mHeader = "POS & Stock Control";
            l_Reports.Add(l_ReportInfo);

            // The ranking reports use consecutive IDs 181, 182 and 183 (Top 20 Selling Products,
            // Bottom Movers, Highest Profit Items) but sit apart in the list, because placement
            // follows the name.
            l_ReportInfo.mReportID = 183;
            l_ReportInfo.mName = "Highest Profit Items";
            l_ReportInfo.mDescription = "This report displays a list of the highest profit generating products within a user specified period; ordered by the products with the highest profit first.Included in the report are the product names, the quantity of each product sold and the gross profit per product sold. The gross profit is calculated as follows : (Total Selling Amount) - (Average Cost price per unit x Quantity sold).  User can specify the number of products to show on the report (e.g. top 3 products only).";
            l_ReportInfo.mHeader = "POS & Stock Control";
            l_Reports.Add(l_ReportInfo);

            // Second "Income Analysis", with ID 187; the Month-end entry of the same name uses ID
            // 135. Both survive FilterOutReports, so the filtered list shows two reports with this
            // name.
            l_ReportInfo.mReportID = 187;
            l_ReportInfo.mName = "Income Analysis";
            l_ReportInfo.mDescription = "This report produces an analysis by product for a selected period. Income and expenses occurred for each product is analysed and displayed. The total Gross and Net profit for that period is calculated for the sake of analysis. Please Note : This report is date and time dependent. ";
            l_ReportInfo.mHeader = "POS & Stock Control";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 219;
            l_ReportInfo.mName = "Income Analysis By Category";
            l_ReportInfo.mDescription = "This report produces an analysis by product, grouped by category for a selected period. Income and expenses occurred for each product is analysed and displayed. The total Gross and Net profit for that period is calculated for the sake of analysis. Please Note : This report is date and time dependent. ";
            l_ReportInfo.mHeader = "POS & Stock Control";
            l_Reports.Add(l_ReportInfo);

            // Second copy of ID 160, identical in name and description to the Revenue entry. Both
            // are kept by the filter, so the filtered list holds two 160 entries under different
            // headers.
            l_ReportInfo.mReportID = 160;
            l_ReportInfo.mName = "Income by Revenue Centres";
            l_ReportInfo.mDescription = "This report displays a list of all sale transactions (excluding Accommodation and Conference charges) which are effective between the user specified dates per revenue centre (as set up per Terminal). Use this report to measure your revenue for revenue groups. Included in the report are the product names, quantity sold, sales price, cost price and gross profit %.";
            l_ReportInfo.mHeader = "POS & Stock Control";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 222;
            l_ReportInfo.mName = "Income by Sales Type";
            l_ReportInfo.mDescription = "This report displays a list of your POS income by Sales Type (Sit Downs, Take Outs or Cash Sales) which were created in between the user selected period. The report is ordered by date and then by table ID.";
            l_ReportInfo.mHeader = "POS & Stock Control";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 246;
            l_ReportInfo.mName = "Income by Type";
            l_ReportInfo.mDescription = "This report displays all tables by table type e.g Sit Down / Sale / Take Out / Delivery. It also displays the sales, expenses and payments on the tables by creation date of the transactions which should fall within the user selected period. This report excludes deleted tables.";
            l_ReportInfo.mHeader = "POS & Stock Control";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 185;
            l_ReportInfo.mName = "Issued Stock";
            l_ReportInfo.mDescription = "This report displays a list of all stock issued within the user specified time period. Included in the report are the products issued, the quantity of each issued, from what storage it was issued as well as the reasons for issuing out the stock. Option exists to display stock issued only by a certain employee or all employees.";
            l_ReportInfo.mHeader = "POS & Stock Control";
            l_Reports.Add(l_ReportInfo);

            // The issued-stock reports use IDs 185, 238, 239 and 220 and are placed by name. All
            // four pass FilterOutReports.
            l_ReportInfo.mReportID = 238;
            l_ReportInfo.mName = "Issued Stock by Reasons";
            l_ReportInfo.mDescription = "This report displays a list of all stock issued within the user specified time period. Included in the report are the products issued, the quantity of each issued, from what storage it was issued as well as the reasons for issuing out the stock. Option exists to select one or all reasons, grouped accordingly.";
            l_ReportInfo.mHeader = "POS & Stock Control";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 239;
            l_ReportInfo.mName = "Issued Stock by Storage Area";
            l_ReportInfo.mDescription = "This report displays a list of all stock issued within the user specified time period. Included in the report are the products issued, the quantity of each issued, from what storage it was issued as well as the reasons for issuing out the stock. Option exists to select one or all storage areas, grouped accordingly.";
            l_ReportInfo.mHeader = "POS & Stock Control";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 220;
            l_ReportInfo.mName = "Issued Stock Per User";
            l_ReportInfo.mDescription = "This report displays a list of all stock issued per user within the user specified time period. Included in the report are the products issued, the quantity of each issued, from what storage it was issued as well as the reasons for issuing out the stock.";
            l_ReportInfo.mHeader = "POS & Stock Control";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 237;
            l_ReportInfo.mName = "Pricelist Report";
            l_ReportInfo.mDescription = "This report produces a breakdown of the product's on the selected or all rates, cost price and selling price included.";
            l_ReportInfo.mHeader = "POS & Stock Control";
            l_Reports.Add(l_ReportInfo);

            // Promotional Loss (248) is stored with an empty description, like Cash Flow Forecast
            // (229) under Revenue.
            l_ReportInfo.mReportID = 248;
            l_ReportInfo.mName = "Promotional Loss";
            l_ReportInfo.mDescription = "";
            l_ReportInfo.mHeader = "POS & Stock Control";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 231;
            l_ReportInfo.mName = "Recipe Products";
            l_ReportInfo.mDescription = "This report displays a list of each recipe with the Cost Price, Selling Price and GP%. \nAlong with any products linked to that recipe.";
            l_ReportInfo.mHeader = "POS & Stock Control";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 232;
            l_ReportInfo.mName = "Stock Closed";
            l_ReportInfo.mDescription = "This report produces an analysis of your stock on hand at the time the close was created";
            l_ReportInfo.mHeader = "POS & Stock Control";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 236;
            l_ReportInfo.mName = "Sales & Stock Analysis - Unprocessed Sales";
            l_ReportInfo.mDescription = "This report produces a breakdown of all product sales that were not stock controlled.";
            l_ReportInfo.mHeader = "POS & Stock Control";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 188;
            l_ReportInfo.mName = "Stock Loss";
            l_ReportInfo.mDescription = "This report displays a list of all stock loss entries that were recorded in the user selected time period. Stock losses occur where negative variances exist when stock takes are completed or when charges are reversed in your POS and not returned into stock. Included in the report are the products, the quantity that was lost, the value of the loss as well as the reason given.";
            l_ReportInfo.mHeader = "POS & Stock Control";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 206;
            l_ReportInfo.mName = "Stock Margins";
            l_ReportInfo.mDescription = "This report displays a list of all the stock products. Included in the report are the product names, product descriptions, categories, sub-categories, stock on hand, storage areas, cost prices (last purchase price), selling prices (default rate), profit margin % and profit amounts.";
            l_ReportInfo.mHeader = "POS & Stock Control";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 205;
            l_ReportInfo.mName = "Stock On Hand";
            l_ReportInfo.mDescription = "This report lists all products where there is stock on hand available for the product. Included in the report are the products ordered by category, the storage areas, units available, portions available (smaller unit products),  measurements, total cost value of the available stock, average cost price of the available stock, lastest cost price (taken from the latest goods received entry), total selling value and the selling price ( from the default rate).";
            l_ReportInfo.mHeader = "POS & Stock Control";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 218;
            l_ReportInfo.mName = "Stock On Hand Per Product";
            l_ReportInfo.mDescription = "This report lists all products where there is stock on hand available in any storage area for the product. Included in the report are the products ordered by category, units available, portions available (smaller unit products),  measurements, total cost value of the available stock, average cost price of the available stock, lastest cost price (taken from the latest goods received entry), total selling value and the selling price ( from the default rate).";
            l_ReportInfo.mHeader = "POS & Stock Control";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 203;
            l_ReportInfo.mName = "Stock Transfer";
            l_ReportInfo.mDescription = "This report generates a list of all stock that was transferred from one storage area to another, using the Transfer Stock function in RES. Products included in this report are those, where the transfer date of the product falls between the user specified period.";
            l_ReportInfo.mHeader = "POS & Stock Control";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 204;
            l_ReportInfo.mName = "Stock Variances";
            l_ReportInfo.mDescription = "This report lists all stock variances from the selected stock take date for each product. Included in the report are the balances before the stock take, the units recorded, the variances for each product included in the stock take as well as the variance reasons.";
            l_ReportInfo.mHeader = "POS & Stock Control";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 179;
            l_ReportInfo.mName = "Storage Area Variance";
            l_ReportInfo.mDescription = "The objective of this report is to establish if stock is available in each storage area to enable sales to take place. E.g. if a terminal is enabled to sell products from a specific storage area then the system will check if stock has been transferred to that storage area. The stock levels in each area is reported on as well as, the price set, the latest cost price recorded, the profit margin, the reorder level and a flag if additional products need to be transferred to the storage area.";
            l_ReportInfo.mHeader = "POS & Stock Control";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 181;
            l_ReportInfo.mName = "Top 20 Selling Products";
            l_ReportInfo.mDescription = "This report generates a list containing the top 20 most sold products within the user specified time period; ordered by the most sold product first.Products are displayed on the report either by effective or created date.";
            l_ReportInfo.mHeader = "POS & Stock Control";
            l_Reports.Add(l_ReportInfo);

            // The blank line inside this block does not split it: all four fields are still set
            // before Add, as in every other block.
            l_ReportInfo.mReportID = 191;
            l_ReportInfo.mName = "Voided / Changed POS Transactions";
            l_ReportInfo.mDescription = "This report generates a list of stock transactions that were voided from the POS. Included in the report are the products, the dates the transactions were voided on, the amount, the users who voided the transactions & the reasons for voiding them.";

            l_ReportInfo.mHeader = "POS & Stock Control";
            l_Reports.Add(l_ReportInfo);

            // pInclude controls only this one entry: Product List (260) is added when it is true
            // and left out when it is false, and nothing else changes. It sits between IDs 191 and
            // 264, so setting the flag moves the last two entries one position later.
            if (pInclude)
            {
                l_ReportInfo.mReportID = 260;
                l_ReportInfo.mName = "Product List";
                l_ReportInfo.mDescription = "This report generates a list of all active products on the system";
                l_ReportInfo.mHeader = "POS & Stock Control";
                l_Reports.Add(l_ReportInfo);
            }

            // Product Movement Analysis (264) and POS Returns (267) are added unconditionally
            // after the optional block.
            l_ReportInfo.mReportID = 264;
            l_ReportInfo.mName = "Product Movement Analysis";
            l_ReportInfo.mDescription = "This report displays the stock movement from the selected stock close or stock take date to the current date.";
            l_ReportInfo.mHeader = "POS & Stock Control";
            l_Reports.Add(l_ReportInfo);

            l_ReportInfo.mReportID = 267;
            l_ReportInfo.mName = "POS Returns";
            l_ReportInfo.mDescription = "This report displays the returns from the date range selected.";
            l_ReportInfo.mHeader = "POS & Stock Control";
            l_Reports.Add(l_ReportInfo);

            // Returns the new list. A caller can pass it to FilterOutReports to narrow it for one
            // app type.
            return l_Reports;
        }

        /// <summary>
        /// Returns the list to use for the given app type. For one ShAppTypes value it builds a new
        /// list holding the entries whose header is one of seven names and whose ID is not ignored,
        /// in their original order. For any other value it returns the very list it received, so
        /// changes the caller makes to the result then also affect the argument. In neither case is
        /// the input list modified.
        /// </summary>
        public static List<ReportInfo> FilterOutReports(ShAppTypes pAppType, List<ReportInfo> pReports)
        {
            // Only the value tested here triggers filtering; any other value skips straight to the
            // final return.
            if (pAppType == ShAppTypes.picaResortZa)
            {
                // IDs removed even when their header is kept. Worked example: Invoice Details
                // (118, header Invoices) passes the header test but is listed here, so it is
                // removed; All Invoices (48, header Invoices) is not listed and stays.
                List<int> ignoreReports = new List<int>() {14,57,67,68,69,70,78,81,118,119,52,202,
                     141,40,41,164,18,19,21,129,131,115,83,144,148};
                // A report is kept only when both tests hold: mHeader equals one of the seven
                // strings exactly (ordinal, case-sensitive ==) and its ID is absent from
                // ignoreReports. Where keeps source order and ToList builds a fresh list.
                // Examples: Agent Rates (14, Company Reports) fails the header test; Staff
                // Accounts (2, Debtors) passes both; Patron Accounts (78, Debtors) fails the ID
                // test. A null pReports makes Where throw ArgumentNullException.
                pReports = pReports.Where(R => (R.mHeader == "Debtors" || R.mHeader == "Invoices" || R.mHeader == "Revenue" || R.mHeader == "POS & Stock Control"
                                                || R.mHeader == "System" || R.mHeader == "Transactions" || R.mHeader == "Month-end") && !ignoreReports.Contains(R.mReportID)).ToList();

                // The returned list is a new object, so the caller's original list still holds
                // every report.
                return pReports;
            }

            // For every other app type the input list is returned unchanged, including null when
            // null was passed.
            return pReports;
        }
    }
}
