/*
 * Builds the text of printer slips from POS transaction lines: cash-up summaries, bills, kitchen
 * and bar orders, payouts and plate-now calls. Each is written with SlipWriter into a SlipData for
 * one printer. The raw bill takes its figures from Formatted.DocketSlip.GetDocketSlipData, so the
 * raw and client-laid-out dockets show the same totals. Order and plate slips group lines by the
 * printer they go to. Any group whose printer is blank or missing from the agent's list is skipped
 * and reported through an out parameter, and the call does not fail. Payment amounts are summed
 * and negated, so a payment stored as a negative shows as positive.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using POSSlipBuilder.Controllers;
using POSSlipBuilder.Models;
using SdlUtils;
using SdlUtils.Enums;

namespace POSSlipBuilder.Unformatted
{
    /// <summary>The cash-up slip: the totals of the lines cashed up under one cash-up number (SdTransactions.CashUpNumber).</summary>
    public class CashupSlip
    {
        public static SlipData GetCashUpSlip(int pCashupID, int pUserID, SdhTerminal pTerminal)
        {
            // Only lines of this cash-up that carry no Cancel_TransactionID are counted.
            List<SdhTransaction> lLines = new SdhTransaction().LoadTransactions(" WHERE CashUpNumber=" + pCashupID.ToString() + " AND Cancel_TransactionID IS NULL");
            SlipWriter lSlip = new SlipWriter().Heading("CASH UP #" + pCashupID);
            lSlip.Line("Cashier : " + SdlUsers.getUserFirstLastName(pUserID)).Line("Terminal : " + pTerminal.TermNo).Rule();
            // Sales are the lines that are neither payments nor expenses, that is, both type IDs
            // zero or below.
            decimal lSales = lLines.Where(T => T.PaymentTypeID <= 0 && T.ExpenseTypeID <= 0).Sum(T => T.Amount);
            lSlip.Amount("Sales", lSales);
            // Each expense type gets one line with its summed amount, in the order its first line
            // was loaded.
            foreach (var lExpense in lLines.Where(T => T.ExpenseTypeID > 0).GroupBy(T => T.ExpenseTypeID))
            {
                lSlip.Amount(SdlCache.GetExpenseTypeDescription(lExpense.Key), lExpense.Sum(T => T.Amount));
            }
            lSlip.Rule();
            decimal lCash = 0;
            // Payments are grouped by type with payouts left out; the sum is negated, so cash
            // lines summing to -150 print as 150.
            foreach (var lPayment in lLines.Where(T => T.PaymentTypeID > 0 && T.PaymentTypeID != (int)PaymentTypes.Payout).GroupBy(T => T.PaymentTypeID))
            {
                decimal lPaid = -lPayment.Sum(T => T.Amount);
                lSlip.Amount(SdlCache.GetPaymentTypeDescription(lPayment.Key), lPaid);
                // Only the cash group feeds the drawer figure; with no cash lines it stays 0.
                if (lPayment.Key == (int)PaymentTypes.Cash)
                {
                    lCash = lPaid;
                }
            }
            // Payouts count by absolute value whatever their sign, so -20 adds 20, and they print
            // as a negative line.
            decimal lPayouts = lLines.Where(T => T.PaymentTypeID == (int)PaymentTypes.Payout).Sum(T => Math.Abs(T.Amount));
            decimal lFloat = SdlCache.GetUserFromUserID(pUserID).FloatAmount;
            // Expected cash is the user's float plus cash taken less payouts, e.g. 500 + 150 - 20
            // = 630; card and other payments do not enter it.
            lSlip.Amount("Payouts", -lPayouts).Rule().Amount("Float", lFloat).Amount("Cash expected in drawer", lFloat + lCash - lPayouts);
            return new SlipData() { PrinterName = pTerminal.Printer, PrintRaw = true, Title = "Cash up " + pCashupID, Text = lSlip.ToString() };
        }
    }

    /// <summary>The docket (bill) of a tab or an invoice as raw text.</summary>
    public class DocketSlip
    {
        public static SlipData GetDocketSlip(List<SdhTransaction> pTrans, SdhTerminal pTerminal, string pTableName, bool pShowDeleted, string pUserName, string pRoomName,
                                             int pReservationID, string pZapperSiteID, int pInvoiceID, bool pIsCopy, bool pExcludeResSystem, int pSupervisorID, int pUserID)
        {
            // The raw bill reuses the formatted docket's data, so both layouts carry the same
            // lines, totals and balance.
            DocketConstructionData lData = new Formatted.DocketSlip().GetDocketSlipData(pTrans, pTerminal, pTableName, pShowDeleted, pUserName, pRoomName, pReservationID, pZapperSiteID,
                                                                                        pInvoiceID, pIsCopy, pExcludeResSystem, pSupervisorID, pUserID);
            // An invoice number above zero makes it a tax invoice; otherwise pIsCopy picks COPY
            // BILL over BILL.
            SlipWriter lSlip = new SlipWriter().Heading(pInvoiceID > 0 ? "TAX INVOICE #" + pInvoiceID : (pIsCopy ? "COPY BILL" : "BILL"));
            lSlip.Line(lData.TableName).Line("Served by : " + lData.UserName);
            if (!String.IsNullOrEmpty(lData.RoomName))
            {
                lSlip.Line("Room : " + lData.RoomName);
            }
            lSlip.Rule();
            foreach (DocketLine lLine in lData.Lines)
            {
                lSlip.Amount(lLine.Quantity + " x " + lLine.Description, lLine.Amount);
            }
            // Amounts are right-aligned at the slip width, and a long label is cut to leave room
            // for the amount.
            lSlip.Rule().Amount("TOTAL", lData.Total).Amount("Tax included", lData.Tax).Amount("Paid", lData.Paid).Amount("BALANCE", lData.Balance);
            if (lData.ShowSignature)
            {
                lSlip.Line("").Line("Signature : ______________________");
            }
            if (!String.IsNullOrEmpty(lData.ZapperSiteID))
            {
                lSlip.Centre("Pay with Zapper : site " + lData.ZapperSiteID);
            }
            return new SlipData() { PrinterName = lData.PrinterName, PrintRaw = true, Title = lData.TableName, Text = lSlip.ToString() };
        }
    }

    /// <summary>Kitchen and bar order slips: the lines of an order, one slip per printer.</summary>
    public class ProcessOrderSlip
    {
        public static List<SlipData> GetPOSOrderSlips(POSPrintDetails pDetails, List<string> pInstalledPrinters, out bool pPrintError, out bool pCombinedPrinterNotFound)
        {
            pPrintError = false;
            // A combined printer that the agent lacks is reported through the out flag, and lines
            // then fall back to their category printers.
            bool lCombinedNotFound = !String.IsNullOrEmpty(pDetails.CombinedPrinter) && !SlipPrinters.IsInstalled(pDetails.CombinedPrinter, pInstalledPrinters);
            pCombinedPrinterNotFound = lCombinedNotFound;
            List<SlipData> lSlips = new List<SlipData>();
            // Lines with ProductID 0 or below drop out here and are not printed.
            IEnumerable<SdhTransaction> lLines = (pDetails.Trans ?? new List<SdhTransaction>()).Where(T => T.ProductID > 0);
            foreach (var lPrinter in lLines.GroupBy(T => !String.IsNullOrEmpty(pDetails.CombinedPrinter) && !lCombinedNotFound ? pDetails.CombinedPrinter : SlipPrinters.ForCategory(pDetails.PosTerminal, T.CategoryID)))
            {
                // A group with no printer, or with one the agent lacks, sets pPrintError and its
                // lines are skipped, while other printers still get their slips.
                if (String.IsNullOrEmpty(lPrinter.Key) || !SlipPrinters.IsInstalled(lPrinter.Key, pInstalledPrinters))
                {
                    pPrintError = true;
                    continue;
                }
                SlipWriter lSlip = new SlipWriter().Heading(pDetails.IsVoid ? "*** VOID ***" : "ORDER");
                lSlip.Line(pDetails.TableName).Line("Waiter : " + SdlUsers.getUserFirstLastName(pDetails.UserId)).Rule();
                foreach (SdhTransaction lLine in lPrinter)
                {
                    lSlip.Line(lLine.Quantity + " x " + lLine.Comments);
                    // Each non-blank line of the POS comment prints trimmed and indented under its
                    // item.
                    foreach (string lComment in (lLine.POSComment ?? "").Split('\n').Where(C => C.Trim().Length > 0))
                    {
                        lSlip.Line("   " + lComment.Trim());
                    }
                }
                // Printer-wide comments are matched to this slip by printer name, ignoring case,
                // and each follows a rule.
                foreach (var lForPrinter in (pDetails.PosProductsPerPrinterList ?? new List<SdlUtils.Structs.POSProductsPerPrinter>())
                                            .Where(P => String.Equals(P.mPrinter, lPrinter.Key, StringComparison.OrdinalIgnoreCase) && !String.IsNullOrEmpty(P.mComment)))
                {
                    lSlip.Rule().Line(lForPrinter.mComment);
                }
                lSlips.Add(new SlipData() { PrinterName = lPrinter.Key, PrintRaw = true, Title = pDetails.TableName, Text = lSlip.ToString() });
            }
            return lSlips;
        }
    }

    /// <summary>The slip of a payout (cash paid out of the till).</summary>
    public class PayoutSlip
    {
        public static SlipData GetPayOutSlip(SdhTransaction pPayout, SdhTerminal pTerminal, string pUserName)
        {
            SlipWriter lSlip = new SlipWriter().Heading("PAYOUT");
            // The payout prints as a positive amount whatever sign the transaction stores.
            lSlip.Line("By : " + pUserName).Line("Terminal : " + pTerminal.TermNo).Line("Reason : " + pPayout.PayoutReason).Rule()
                 .Amount("Amount paid out", Math.Abs(pPayout.Amount)).Line("").Line("Received by : ______________________");
            return new SlipData() { PrinterName = pTerminal.Printer, PrintRaw = true, Title = "Payout " + pPayout.TransactionID, Text = lSlip.ToString() };
        }
    }

    /// <summary>"Plate now" slips: the plate-controlled lines to send out, one slip per printer, with the rest of the tab for reference.</summary>
    public class PlateControlSlip
    {
        public static List<SlipData> GetPlateNowSlips(PosPlateDetails pDetails, List<string> pInstalledPrinters, out string pPrintError)
        {
            pPrintError = "";
            List<SlipData> lSlips = new List<SlipData>();
            string lTable = SdhPosTab.GetName(pDetails.PosTabID);
            // Lines group by category printer only; a combined printer plays no part in plate-now
            // slips.
            foreach (var lPrinter in (pDetails.TransToPlate ?? new List<SdhTransaction>()).GroupBy(T => SlipPrinters.ForCategory(pDetails.PosTerminal, T.CategoryID)))
            {
                if (String.IsNullOrEmpty(lPrinter.Key) || !SlipPrinters.IsInstalled(lPrinter.Key, pInstalledPrinters))
                {
                    // Each missing printer adds its own line to the message, so several can be
                    // listed; a blank key prints as an empty name.
                    pPrintError += "Printer not found : " + lPrinter.Key + "\n";
                    continue;
                }
                SlipWriter lSlip = new SlipWriter().Heading("PLATE NOW");
                lSlip.Line("Table : " + lTable).Line("Called by : " + SdlUsers.getUserFirstLastName(pDetails.ActiveUserID)).Rule();
                foreach (SdhTransaction lLine in lPrinter)
                {
                    lSlip.Line(lLine.Quantity + " x " + lLine.Comments);
                }
                lSlips.Add(new SlipData() { PrinterName = lPrinter.Key, PrintRaw = true, Title = "Plate now " + lTable, Text = lSlip.ToString() });
            }
            return lSlips;
        }
    }
}

namespace POSSlipBuilder.Formatted
{
    /// <summary>The docket of a tab or invoice as data, for the client to lay out.</summary>
    public class DocketSlip
    {
        public DocketConstructionData GetDocketSlipData(List<SdhTransaction> pTrans, SdhTerminal pTerminal, string pTableName, bool pShowDeleted, string pUserName, string pRoomName,
                                                        int pReservationID, string pZapperSiteID, int pInvoiceID, bool pIsCopy, bool pExcludeResSystem, int pSupervisorID, int pUserID)
        {
            List<SdhTransaction> lTrans = pTrans ?? new List<SdhTransaction>();
            // Lines with no payment type are the billed items; the summed payment lines, negated,
            // become Paid.
            List<SdhTransaction> lSales = lTrans.Where(T => T.PaymentTypeID <= 0).ToList();
            decimal lPaid = -lTrans.Where(T => T.PaymentTypeID > 0).Sum(T => T.Amount);
            // Excluding the reservation system blanks the room and sets the reservation to -1. It
            // also suppresses the signature line, which otherwise shows only for a reservation
            // above zero.
            DocketConstructionData lData = new DocketConstructionData()
            {
                PrinterName = pTerminal == null ? "" : pTerminal.Printer,
                VenueName = SdlCache.ActiveVenue.Name,
                TableName = pTableName,
                UserName = pUserName,
                RoomName = pExcludeResSystem ? "" : pRoomName,
                ReservationID = pExcludeResSystem ? -1 : pReservationID,
                InvoiceID = pInvoiceID,
                Date = DateTime.Now,
                Lines = lSales.Select(T => new DocketLine() { Description = T.Comments, Quantity = T.Quantity, Amount = T.Amount }).ToList(),
                Total = lSales.Sum(T => T.Amount),
                Tax = lSales.Sum(T => T.Tax1),
                Paid = lPaid,
                ZapperSiteID = pZapperSiteID,
                ShowSignature = !pExcludeResSystem && pReservationID > 0
            };
            // Balance is worked out after the initializer from its totals, e.g. a total of 200
            // with 150 paid leaves 50.
            lData.Balance = lData.Total - lData.Paid;
            return lData;
        }
    }
}
