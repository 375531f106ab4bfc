// The POS terminal's part for StandalonePOS's tab jobs, which no action of the web host makes: a command a job.
// A job on a tab acts as the tab's waiter at the terminal the tab was opened on. Each prints what the library answered and
// the tab's lines and balance after; a refusal prints the library's message and exits 1; wrong arguments print the usage and exit 2.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using SdlUtils;
using SdlUtils.Enums;
using SdlUtils.Structs;
using StandalonePOS;
using Tables = StandalonePOS.Tables;

namespace Example
{
    partial class Program
    {
        #region POS

        /// <summary>Each job of a POS terminal: its arguments and the job.</summary>
        static readonly Dictionary<string, (string Args, Func<string[], int> Job)> mPosJobs = new Dictionary<string, (string, Func<string[], int>)>()
        {
            // Each entry's Args string is only printed in the usage text; the job parses its own
            // arguments and reaches usage by throwing FormatException or IndexOutOfRangeException.
            ["open"] = ("<userID> <terminalNo> [<name> <covers>]", open),
            ["change"] = ("<tabID> [name=<name>] [covers=<n>] [separators=<index>,…] [staff=<userID>]", change),
            ["charge"] = ("<tabID> <productID> <qty> [<unitPrice>] [on=<lineID>[:<optionID>]] [room=<reservationID>] [no=<productID>,…] [credit=<productID>,…]\n" +
                          "           | <tabID> line=<lineID> <qty> [<unitPrice>]", charge),
            ["adjust"] = ("<tabID> discount|gratuity <amount>|<percent>% [<reason>|<tipUserID>]", adjust),
            ["pay"] = ("<tabID> <paymentTypeID> <amount> [<paymentDeviceID>] | <tabID> line=<paymentLineID> <paymentTypeID>", pay),
            ["void"] = ("<tabID> <lineID>[,…] <reason>|return", voidLines),
            ["split"] = ("<tabID> <lineID>[,…] <newName> [<covers>] | <tabID> into=<tabID>", split),
            ["close"] = ("<tabID> [reinstate]", close),
            ["room"] = ("<tabID> <reservationID> [each]", room),
            ["account"] = ("<tabID> <accountID>", account)
        };

        /// <summary>Runs the POS job pArgs[0] on the arguments after it.</summary>
        static int pos(string[] pArgs)
        {
            // At least one argument must follow the job name, so "pos open" alone prints the usage
            // rather than running open with an empty array.
            if (pArgs.Length > 1 && mPosJobs.TryGetValue(pArgs[0], out var lJob))
            {
                // Only parse and index errors are caught here, so wrong or missing arguments turn
                // into the usage text with exit 2. Any other exception, such as "No tab" or "No
                // product", reaches Main, which logs it, prints its message and exits 1.
                try
                {
                    // The job gets only the arguments after its name, so pArgs[0] inside a job is
                    // the user ID or tab ID.
                    return lJob.Job(pArgs.Skip(1).ToArray());
                }
                catch (Exception ex) when (ex is FormatException || ex is IndexOutOfRangeException)
                {
                }
            }
            // With a known job name, only that job's usage line is printed; with an unknown name
            // or no arguments, every job's line is printed. The `?? ""` covers an empty pArgs, and
            // pArgs[0] is only read once ContainsKey has shown it exists.
            Console.Error.WriteLine("Usage: " + String.Join("\n       ", mPosJobs.Where(J => !mPosJobs.ContainsKey(pArgs.FirstOrDefault() ?? "") || J.Key == pArgs[0]).Select(J => "pos " + J.Key + " " + J.Value.Args)));
            // Exit code 2 means wrong arguments, which keeps it apart from 1, the code for a
            // refusal.
            return 2;
        }

        /// <summary>Opens a tab where a name is given (a name in use is refused), and lists the tabs a terminal offers.</summary>
        static int open(string[] pArgs)
        {
            int lUserID = I(pArgs[0]);
            // A tab is only built when a name is given, and then covers become required: "open 5
            // 2" only lists tabs, "open 5 2 Patio 4" opens Patio with 4 covers for user 5 on
            // terminal "2", and "open 5 2 Patio" fails on pArgs[3] and shows the usage.
            SdhPosTab lNew = pArgs.Length > 2 ? new SdhPosTab() { Name = pArgs[2], Covers = I(pArgs[3]), UserID = lUserID, OpenTerminalID = pArgs[1] } : null;
            // The predefined tables are listed before any tab is created, whether or not a name
            // was given.
            list("GetPredefinedTables", Tables.GetPredefinedTables().Select(T => T.Name));
            if (lNew != null)
            {
                Tables.CreateTableStruct lCreated = Tables.CreateTable(lNew, false, lUserID);
                // A refusal, such as a name already in use, prints the library's ResponseMsg on
                // the error output and exits 1 before anything else is listed.
                if (!lCreated.Response)
                {
                    return refused(lCreated.ResponseMsg);
                }
                // The new ID is printed from the returned Table, which is the answer CreateTable
                // gives.
                say("CreateTable", "tab " + lCreated.Table.PosTabID);
            }
            say("UserOpenTableExists", Tables.UserOpenTableExists(lUserID));
            list("LoadOpenTablesForAllUsers", Tables.LoadOpenTablesForAllUsers().Select(tabText));
            // Today's closed tabs are found by their close date, because StartDate and EndDate are
            // both today and ByClosed is set.
            list("LoadAllClosed (today)", Tables.LoadAllClosed(lUserID, new Structs.ClosedSearchStruct() { StartDate = DateTime.Today, EndDate = DateTime.Today, ByClosed = true }).Select(tabText));
            // Listing without a name exits 0 directly; after a create, the new tab's lines and
            // balance are printed, and balance itself returns 0.
            return lNew == null ? 0 : balance(lNew.PosTabID);
        }

        /// <summary>Changes the tab's name, covers, separators and waiter under the waiter's hold; refused while another user holds it.</summary>
        static int change(string[] pArgs)
        {
            SdhPosTab lTab = tab(pArgs[0]);
            // A missing option gives null from option and N, which means "leave unchanged", so
            // only the fields that were given get their update call.
            string lName = option(pArgs, "name");
            int? lCovers = N(option(pArgs, "covers")), lStaff = N(option(pArgs, "staff"));
            // The null check comes first because ids(null) returns an empty list. Without it, an
            // absent separators= could not be told apart from a given one. "separators=" with
            // nothing after it reaches I("") and shows the usage.
            List<int> lSeparators = option(pArgs, "separators") == null ? null : ids(option(pArgs, "separators"));
            // An empty answer means nobody else holds the tab. Any other text names the holder,
            // and the job stops before taking a hold or changing anything.
            string lHolder = Tables.CheckHeldByUserID(lTab.PosTabID, lTab.UserID, lTab.OpenTerminalID);
            if (lHolder != "")
            {
                return refused("CheckHeldByUserID: " + lHolder);
            }
            // The hold is taken before the edits and given back at the end. hold waits until the
            // stored tab shows it, because the library changes it on a background thread.
            hold(lTab.PosTabID, true, lTab.UserID);
            if (lName != null)
            {
                say("UpdateTableName", Tables.UpdateTableName(lName, lTab.PosTabID, lTab.UserID));
            }
            if (lCovers != null)
            {
                say("ChangeCovers", Tables.ChangeCovers(lTab.PosTabID, lCovers.Value, lTab.UserID));
            }
            if (lSeparators != null)
            {
                // The separator list is set on the loaded tab object, because
                // UpdatePosSeperatorIndexes takes the whole tab rather than the indexes alone.
                lTab.SeparatorIndexes = lSeparators;
                say("UpdatePosSeperatorIndexes", Tables.UpdatePosSeperatorIndexes(lTab));
            }
            if (lStaff != null)
            {
                // The tab is loaded again so that ChangeStaff gets the current record after the
                // name and covers edits. It carries the new waiter's ID, while lTab.UserID, the
                // old waiter, is passed as the acting user.
                SdhPosTab lStaffed = Tables.Load(lTab.PosTabID);
                lStaffed.UserID = lStaff.Value;
                say("ChangeStaff", Tables.ChangeStaff(lStaffed, " - Changed Staff", lTab.UserID));
            }
            hold(lTab.PosTabID, false, lTab.UserID);
            return balance(lTab.PosTabID);
        }

        /// <summary>
        /// Rings up a product at the terminal's rate (or the unit price given) with the product's modifier rules: the tab's last line
        /// grows where it is the same product at that price not yet sent (a repeat); on= charges it as a modifier of a line (under a
        /// selling option), room= for a room's guest, no= and credit= leave ingredients of a recipe out (credit= credits them).
        /// line= changes a line's quantity, or quantity and price, instead.
        /// </summary>
        static int charge(string[] pArgs)
        {
            SdhPosTab lTab = tab(pArgs[0]);
            // Positional arguments are those without '='. For "charge 12 301 2 on=55:3" this gives
            // [12, 301, 2], with on=55:3 read separately through option.
            string[] lArgs = pArgs.Where(A => !A.Contains("=")).ToArray();
            int? lLineID = N(option(pArgs, "line"));
            if (lLineID != null)
            {
                // In line= mode the line ID is left out of lArgs, so lArgs[1] is the new quantity
                // and lArgs[2], if given, is the new unit price.
                int lNewQty = I(lArgs[1]);
                decimal? lNewPrice = lArgs.Length > 2 ? M(lArgs[2]) : (decimal?)null;
                // Percentage carries the new quantity and Amount carries the price, with IsQty or
                // IsQtyAndPrice choosing which applies. ReEnterIntoStock runs first, because its
                // result is an argument to EditPOSTransactions.
                say("EditPOSTransactions", Transactions.EditPOSTransactions(new POSEditTransStruct()
                {
                    TranIDs = new List<int>() { lLineID.Value }, Tendered = new POSTenderedStruct() { Amount = lNewPrice ?? 0, Percentage = lNewQty },
                    IsQty = lNewPrice == null, IsQtyAndPrice = lNewPrice != null, NewVal = lNewQty, PosTabID = lTab.PosTabID, SupervisorUserID = -1
                }, Transactions.ReEnterIntoStock(new List<SdhTransaction>() { line(lLineID.Value) }), lTab.UserID));
                return balance(lTab.PosTabID);
            }
            // An unknown product throws a plain Exception, which pos does not catch, so Main
            // prints "No product …" and exits 1.
            SdhProduct lProduct = SdlCache.GetProduct(I(lArgs[1])) ?? throw new Exception("No product " + lArgs[1]);
            int lQty = I(lArgs[2]);
            string[] lOn = (option(pArgs, "on") ?? "-1").Split(':');
            int lOnLineID = I(lOn[0]), lOptionID = lOn.Length > 1 ? I(lOn[1]) : -1, lRoomID = N(option(pArgs, "room")) ?? -1;
            // ids(null) gives an empty list, so a missing no= or credit= leaves nothing out.
            List<int> lLeftOut = ids(option(pArgs, "no")), lCredited = ids(option(pArgs, "credit"));
            SdhTerminal lTerminal = terminal(lTab);
            // A unit price given on the command line wins. Otherwise the price for now is taken
            // from the terminal's rate name, or from the venue's default rate when the terminal's
            // RateNameID is not positive.
            decimal lPrice = lArgs.Length > 3 ? M(lArgs[3]) : SdhMonthRates.GetProductPriceForDate(lTerminal.RateNameID > 0 ? lTerminal.RateNameID : SdlCache.ActiveVenue.DefaultRateNameID, lProduct.ProductID, DateTime.Now);
            // Only the modifier options that are among the product's SellingOptions are listed;
            // these are the option IDs that on=<line>:<option> can use.
            list("GetModifierOptions (of " + lProduct.Name + ")", Products.GetModifierOptions().Where(O => lProduct.SellingOptions.Contains(O.CommentID)).Select(O => O.CommentID + " " + O.Comment));
            List<SdlModifierRules> lRules = Products.GetValidModifierRules(lProduct.ProductID);
            // ModifierRuleID is cast to ModifierRuleValues so that the rule prints as its enum
            // name.
            list("GetValidModifierRules", lRules.Select(R => "rule " + R.ModifierRuleLinkID + ": " + (ModifierRuleValues)R.ModifierRuleID + " " + R.ReplaceValueY));
            // The tab's newest line that has not been cancelled is the only one a repeat may grow.
            SdhTransaction lLast = new SdhTransaction().LoadTransactions("WHERE PosTabID=" + lTab.PosTabID + " AND Cancel_TransactionID IS NULL ORDER BY DateCreated DESC").FirstOrDefault();
            // A repeat needs all of these: the same product at the same unit price, a line not yet
            // printed, a line that is not a modifier and has no modifiers, a product with no
            // modifier rules, and no name=value options. Charging 301 at 25.00 twice grows one
            // line to quantity 2.
            if (lLast != null && lLast.ProductID == lProduct.ProductID && lLast.UnitPrice == lPrice && !lLast.IsPOSPrinted && lLast.Modifier_TransactionID <= 0 && lRules.Count == 0 &&
                lArgs.Length == pArgs.Length && !Transactions.TransactionHasModifiers(lLast))
            {
                // Quantity is added through a short cast, and the amount is then recomputed from
                // the new quantity. For example, 2 + 1 at 25.00 gives 3 and 75.00.
                lLast.Quantity += (short)lQty;
                lLast.Amount = lLast.Quantity * lPrice;
                // Tax is recalculated on the new amount with the line's own tax ID, so it stays in
                // step with the grown line.
                lLast.Tax1 = SdlCache.CalculateTax(lLast.Amount, lLast.Tax1ID);
                say("EditRepeatTransaction", Transactions.EditRepeatTransaction(lLast, lTab.PosTabID, lTab.UserID) + ", line " + lLast.TransactionID);
                return balance(lTab.PosTabID);
            }
            // Price is the line total, not the unit price: 2 at 25.00 sends 50.00. ModifierProdID
            // is only set when on= names a line. The storage area comes from the terminal's entry
            // for the product's category, and First throws when there is none, which ends in Main
            // with exit 1. Where the product has rules, ChargeRateRuleDiscount runs first and its
            // result goes in as Trans.
            Transactions.POSChargeResponse lCharged = Transactions.ChargePOSTransactionProduct(new Transactions.POSProductChargeStruct()
            {
                PosTabID = lTab.PosTabID, TableAccountID = lTab.AccountID, ProductID = lProduct.ProductID, CategoryID = lProduct.ProductTypeID, Product = lProduct, Qty = lQty,
                Price = lPrice * lQty, ModifierTranID = lOnLineID, ModifierProdID = lOnLineID > 0 ? lProduct.ProductID : -1, ModifierID = lOptionID, RoomProductID = lRoomID,
                ModifierList = new List<Transactions.ModifierDetailsStruct>(), ActiveUserID = lTab.UserID, TranComment = "",
                StorageAreaID = lTerminal.CategoryStoragePrinterList.First(C => C.CategoryID == lProduct.ProductTypeID).StorageAreaID,
                Terminal = new Terminal.POSTerminal() { RateNameID = lTerminal.RateNameID, TerminalNo = lTerminal.TermNo },
                Trans = lRules.Count > 0 ? Transactions.ChargeRateRuleDiscount(lRules, lProduct.ProductID, lTerminal.RateNameID, lTab.PosTabID, lTerminal.TermNo, lTab.UserID) : null
            });
            // ok prints a refusal on the error output, and the job exits 1 without printing the
            // balance.
            if (!ok("ChargePOSTransactionProduct", lCharged.Saved))
            {
                return 1;
            }
            // The charge can give more than one transaction, for example with rate-rule lines, so
            // all of them are listed under the new line's ID.
            list("ChargePOSTransactionProduct (line " + lCharged.TransID + ")", lCharged.Transactions.Select(T => T.Quantity + " x " + T.Description.Trim() + " " + money(T.Total)));
            if (lOnLineID > 0)
            {
                // With on=, this shows whether the target line now counts as having modifiers.
                say("TransactionHasModifiers (line " + lOnLineID + ")", Transactions.TransactionHasModifiers(line(lOnLineID)));
            }
            if (lProduct.IsRecipe)
            {
                List<Products.RecipeExclusionsStruct> lRecipe = Products.LoadRecipeExclusionsList(lProduct.ProductID);
                list("LoadRecipeExclusionsList", lRecipe.Select(R => R.ProductID + " " + R.Product + " " + money(R.UnitPrice)));
                // The lambda sets the flags and returns R, so the new list holds the changed items
                // even if the type is a struct. credit= implies Exclude: "credit=7 no=9" marks 7
                // as credited and excluded, and 9 as excluded only.
                lRecipe = lRecipe.Select(R => { R.Credit = lCredited.Contains(R.ProductID); R.Exclude = R.Credit || lLeftOut.Contains(R.ProductID); return R; }).ToList();
                // Exclusions are only written when at least one ingredient is left out. A recipe
                // charged without no= or credit= only gets its ingredients listed.
                if (lRecipe.Any(R => R.Exclude))
                {
                    say("CreateRecipeExclusions", Products.CreateRecipeExclusions(lRecipe, lProduct.ProductID, lCharged.TransID, lTab.UserID, lTerminal.TermNo));
                }
            }
            return balance(lTab.PosTabID);
        }

        /// <summary>Adds a discount (with its reason) or a gratuity (for a user, else the waiter): an amount, or a percentage of the balance.</summary>
        static int adjust(string[] pArgs)
        {
            SdhPosTab lTab = tab(pArgs[0]);
            // The '%' is stripped before parsing, so "10%" gives 10 and "5.50" gives 5.50.
            decimal lValue = M(pArgs[2].TrimEnd('%'));
            // The second argument must be exactly "gratuity" or "discount". Anything else throws
            // FormatException, which pos turns into the usage.
            bool lPercent = pArgs[2].EndsWith("%"), lGratuity = pArgs[1] == "gratuity" || (pArgs[1] == "discount" ? false : throw new FormatException());
            // A percentage goes in Percentage with Amount 0, and a plain amount the other way
            // round. The fourth argument is a tip user's ID only for a gratuity; -1 leaves the tip
            // user to the library.
            POSTenderedStruct lTendered = new POSTenderedStruct() { Amount = lPercent ? 0 : lValue, Percentage = lPercent ? lValue : 0, TipUserID = lGratuity && pArgs.Length > 3 ? I(pArgs[3]) : -1, TipAccountID = -1 };
            // For a discount, the fourth argument is passed as the reason text instead, and it is
            // empty when not given.
            bool lAdded = lGratuity ? ok("AddPOSGratuity", Transactions.AddPOSGratuity(lTendered, lTab.PosTabID, lTab.OpenTerminalID, lTab.UserID))
                                    : ok("AddPOSDiscount", Transactions.AddPOSDiscount(lTendered, lTab.PosTabID, lTab.OpenTerminalID, lTab.UserID, pArgs.Length > 3 ? pArgs[3] : ""));
            return lAdded ? balance(lTab.PosTabID) : 1;
        }

        /// <summary>Takes a payment (on the card device where one is given; cash tendered over the balance gets change), or changes a payment's type.</summary>
        static int pay(string[] pArgs)
        {
            // The payment-type ID is lArgs[1] in both forms, because line=<id> is left out of
            // lArgs.
            SdhPosTab lTab = tab(pArgs[0]);
            string[] lArgs = pArgs.Where(A => !A.Contains("=")).ToArray();
            int? lLineID = N(option(pArgs, "line"));
            int lTypeID = I(lArgs[1]);
            if (lLineID != null)
            {
                // Changing a payment's type needs no amount; it only re-types the existing payment
                // line.
                return ok("EditPosPaymentTransaction", Transactions.EditPosPaymentTransaction(lLineID.Value, lTypeID, lTab.PosTabID, lTab.UserID)) ? balance(lTab.PosTabID) : 1;
            }
            decimal lTendered = M(lArgs[2]);
            int lDeviceID = lArgs.Length > 3 ? I(lArgs[3]) : -1;
            // Change is the part of the tender above the current balance, never below 0, and only
            // without a device. With a balance of 42.50 and 50 tendered, change is 7.50; with
            // device 3 it is 0.
            decimal lChange = lDeviceID > 0 ? 0 : Math.Max(0, lTendered - Tables.GetTabBalanceFromDatabase(lTab.PosTabID));
            POSResponseStruct lPaid = Transactions.AddPOSPayment(new POSPaymentStruct()
            {
                PosTabID = lTab.PosTabID, PosTabUserID = lTab.UserID, PosTerminalID = lTab.OpenTerminalID, PaymentTypeID = lTypeID, PaymentDeviceID = lDeviceID,
                Tendered = lTendered, Change = lChange, TipUserID = -1, TipAccountID = -1, BuyerLPONumber = ""
            }, lTab.UserID);
            // A refused payment prints the library's ResponseMessage and exits 1, without printing
            // the balance.
            if (!lPaid.Result)
            {
                return refused(lPaid.ResponseMessage);
            }
            say("AddPOSPayment", lPaid.Result + (lChange > 0 ? ", change " + money(lChange) : ""));
            return balance(lTab.PosTabID);
        }

        /// <summary>Voids lines (those not sent yet outright; sent ones with their stock back where it goes back), or marks them as returns.</summary>
        static int voidLines(string[] pArgs)
        {
            SdhPosTab lTab = tab(pArgs[0]);
            // Line IDs are comma-separated, as in "7,8,9".
            List<int> lIDs = ids(pArgs[1]);
            // The word "return" in the reason position marks the lines as returns instead of
            // voiding them.
            if (pArgs[2] == "return")
            {
                return ok("MarkTransactionsAsReturns", Transactions.MarkTransactionsAsReturns(lIDs, lTab.UserID)) ? balance(lTab.PosTabID) : 1;
            }
            // Each ID is loaded as a full transaction first. Lines that are not yet sent are
            // voided here, and the answer's Trans holds the ones that were already sent, which the
            // steps below handle.
            POSVoidResponseStruct lUnprocessed = Transactions.VoidPOSUnprocessed(lIDs.Select(line).ToList(), lTab.PosTabID, lTab.UserID, -1);
            // VoidLog is printed without its trailing comma and spaces, followed by the IDs left
            // for the sent-lines path.
            say("VoidPOSUnprocessed", lUnprocessed.VoidLog.TrimEnd(' ', ',') + "; sent already: " + String.Join(",", lUnprocessed.Trans.Select(T => T.TransactionID)));
            if (lUnprocessed.Trans.Count > 0)
            {
                // The stock re-entry result is passed on to VoidPOSTransactions together with the
                // reason given in pArgs[2].
                bool lStockBack = Transactions.ReEnterIntoStock(lUnprocessed.Trans);
                say("ReEnterIntoStock", lStockBack);
                say("VoidPOSTransactions", Transactions.VoidPOSTransactions(lUnprocessed.Trans, "", pArgs[2], lStockBack, lTab.PosTabID, lTab.UserID, terminal(lTab).PosTerminalID, lTab.UserID, -1).VoidLog);
                // Only lines with a product (ProductID > 0) have a stock balance to show.
                foreach (SdhTransaction lTran in lUnprocessed.Trans.Where(T => T.ProductID > 0))
                {
                    say("Stock of " + SdlCache.GetProduct(lTran.ProductID).Name + " in storage area " + lTran.StorageAreaID, SdhProducts.GetCurrentBalanceInStorageArea(lTran.ProductID, lTran.StorageAreaID));
                }
            }
            return balance(lTab.PosTabID);
        }

        /// <summary>Splits lines off to a new tab, or combines the tab into another (of the tabs GetCombineTableList offers).</summary>
        static int split(string[] pArgs)
        {
            SdhPosTab lTab = tab(pArgs[0]);
            int? lInto = N(option(pArgs, "into"));
            // The lines are only loaded for a split. In the into= form pArgs[1] is "into=…", and
            // ids would fail on it.
            List<SdhTransaction> lLines = lInto == null ? ids(pArgs[1]).Select(line).ToList() : null;
            string lNewName = lInto == null ? pArgs[2] : null;
            // Covers default to 1 when a split names no covers. They are not used when combining.
            int lCovers = lInto == null && pArgs.Length > 3 ? I(pArgs[3]) : 1;
            // The tabs the library offers for combining are listed before either path runs.
            list("GetCombineTableList", Tables.GetCombineTableList(lTab.PosTabID, -1).Select(T => T.PosTabID + " " + T.Name));
            if (lInto != null)
            {
                // After a combine, the target tab's balance is printed, because the lines are now
                // on that tab.
                return ok("CombineTables", Tables.CombineTables(lTab.PosTabID, lInto.Value, lTab.Name, lTab.UserID)) ? balance(lInto.Value) : 1;
            }
            // Each line moves whole: SplitQty is the full quantity, and FromTrans stays empty.
            if (!ok("SplitPosTable", Tables.SplitPosTable(new Tables.SplitTableStruct()
            {
                TransList = lLines, FromTrans = new List<Tables.SplitTableTransStruct>(), NewName = lNewName, NewCovers = lCovers, ActiveUserID = lTab.UserID, SuperVisorUserID = -1,
                ToTrans = lLines.Select(T => new Tables.SplitTableTransStruct() { TransactionID = T.TransactionID, ProductID = T.ProductID, Quantity = T.Quantity, SplitQty = T.Quantity }).ToList()
            })))
            {
                return 1;
            }
            // The old tab is printed first. Its return value is ignored, because balance always
            // returns 0.
            balance(lTab.PosTabID);
            // The first moved line is loaded again to find the tab it is on now, which gives the
            // new tab without the split's answer holding its ID.
            return balance(line(lLines[0].TransactionID).PosTabID);
        }

        /// <summary>Closes the tab where it may close (paid, nothing posted to a room), or reinstates a closed one.</summary>
        static int close(string[] pArgs)
        {
            SdhPosTab lTab = tab(pArgs[0]);
            // Only "reinstate" is accepted as a second argument. Any other word throws
            // FormatException and shows the usage.
            bool lReinstate = word(pArgs, 1, "reinstate");
            if (lReinstate)
            {
                // Reinstating is only tried after MayReinstateTable agrees. A "false" answer is
                // printed on the error output and the job exits 1.
                if (!ok("MayReinstateTable", Tables.MayReinstateTable(lTab.PosTabID)))
                {
                    return 1;
                }
                POSResponseStruct lAnswer = Tables.ReinstateClosedTable(lTab.PosTabID, lTab.UserID);
                if (!lAnswer.Result)
                {
                    return refused(lAnswer.ResponseMessage);
                }
                say("ReinstateClosedTable", lAnswer.Result + " " + lAnswer.ResponseMessage);
            }
            else
            {
                // These checks are printed before closing, so that a refusal from MayCloseTable
                // can be read against them.
                say("HasTransactions", Tables.HasTransactions(lTab.PosTabID));
                say("HasPlateControlItem", Tables.HasPlateControlItem(lTab.PosTabID));
                say("AllPOSTransactionsAllocated", Transactions.AllPOSTransactionsAllocated(lTab.PosTabID));
                say("GetTabBalanceFromDatabase", money(Tables.GetTabBalanceFromDatabase(lTab.PosTabID)));
                // The || short-circuits, so CloseTable is only called when MayCloseTable answered
                // true. A refusal from either exits 1.
                if (!ok("MayCloseTable", Tables.MayCloseTable(lTab.PosTabID)) || !ok("CloseTable", Tables.CloseTable(lTab, lTab.UserID, " - Closed")))
                {
                    return 1;
                }
            }
            // The closed state is read back from the library after either path.
            say("IsTableClosed", Tables.IsTableClosed(lTab.PosTabID));
            return balance(lTab.PosTabID);
        }

        /// <summary>Posts the tab to an in-house reservation's folio; each: its lines not yet allocated go to this room, then each line to its room.</summary>
        static int room(string[] pArgs)
        {
            SdhPosTab lTab = tab(pArgs[0]);
            int lResID = I(pArgs[1]);
            // Only "each" is accepted as a third argument; any other word shows the usage.
            bool lEach = word(pArgs, 2, "each");
            List<ReserTagInfo> lGuests = Reservations.LoadPOSPostReservations(lResID, "");
            list("LoadPOSPostReservations", lGuests.Select(G => G.ResID + " " + G.Room + ": " + G.Name + (G.AccountID > 0 ? " (account " + G.AccountID + ")" : "")));
            list("GetPosTabRoomsList", Reservations.GetPosTabRoomsList(new List<int>() { lResID }).Select(R => R.ReservationID + " " + R.RoomName + ": " + R.GuestName + " " + R.GroupName));
            say("CheckIfReservationProductsExist", Reservations.CheckIfReservationProductsExist(lResID));
            // With no guest found for the reservation, nothing is posted, and the empty lists
            // already printed show why.
            if (lGuests.Count == 0)
            {
                return 1;
            }
            if (lEach)
            {
                // In the each path, unallocated lines are first allocated to this reservation. The
                // transfer then posts each line to the room it is allocated to.
                if (!ok("AllocateTransDirectlyToRoom", Transactions.AllocateTransDirectlyToRoom(lResID, lTab.PosTabID, lTab.UserID)))
                {
                    return 1;
                }
                say("AllPOSTransactionsAllocated", Transactions.AllPOSTransactionsAllocated(lTab.PosTabID));
                return ok("TransferPOSTransDirectlyToRoom", Transactions.TransferPOSTransDirectlyToRoom(lTab.PosTabID, lTab.UserID)) ? balance(lTab.PosTabID) : 1;
            }
            // Without each, the whole tab goes to the first guest with no account (AccountID <=
            // 0), or else to the first guest.
            return ok("TransferPOSTransToRoom", Transactions.TransferPOSTransToRoom(lTab.PosTabID, lTab.UserID, lGuests.FirstOrDefault(G => G.AccountID <= 0) ?? lGuests[0])) ? balance(lTab.PosTabID) : 1;
        }

        /// <summary>Charges the tab to an account: a staff account (for a waiter who has one) at staff prices; refused over the credit limit.</summary>
        static int account(string[] pArgs)
        {
            SdhPosTab lTab = tab(pArgs[0]);
            int lAccountID = I(pArgs[1]);
            // The account's name is trimmed and later passed as the allocation name and the
            // transfer target's Name.
            string lName = SdlAccount.GetName(lAccountID).Trim();
            list("GetTipUsersAccounts", Users.GetTipUsersAccounts().Select(U => U.Name + (U.UserID > 0 ? " (user " + U.UserID + ")" : U.AccountID > 0 ? " (account " + U.AccountID + ")" : "")));
            bool lStaff = EmployeeAccounts.IsStaffAcc(lAccountID);
            say("IsStaffAcc", lStaff);
            if (lStaff)
            {
                // A staff account also needs the waiter to be allowed one. Only then are staff
                // prices applied to the tab.
                if (!ok("AllowEmployeeAccount", EmployeeAccounts.AllowEmployeeAccount(lTab.UserID)))
                {
                    return 1;
                }
                say("ApplyStaffAmountToTable", EmployeeAccounts.ApplyStaffAmountToTable(lTab.PosTabID, lTab.UserID));
            }
            // The check gets the tab's current balance, read after any staff prices were applied.
            // A true answer is taken as over the limit and refused with exit 1.
            if (Accounts.GetAccountCreditLimit(lAccountID, Tables.GetTabBalanceFromDatabase(lTab.PosTabID)))
            {
                return refused("GetAccountCreditLimit: True (over the credit limit)");
            }
            say("GetAccountCreditLimit", false);
            if (!ok("AllocateTableToAccount", EmployeeAccounts.AllocateTableToAccount(lTab.PosTabID, lAccountID, lName, lTab.UserID)))
            {
                return 1;
            }
            // The transfer reuses the room path, with a target whose ResID is -1 and which carries
            // the account.
            return ok("TransferPOSTransToRoom", Transactions.TransferPOSTransToRoom(lTab.PosTabID, lTab.UserID, new ReserTagInfo() { ResID = -1, AccountID = lAccountID, Name = lName })) ? balance(lTab.PosTabID) : 1;
        }

        /// <summary>The tab of the ID.</summary>
        static SdhPosTab tab(string pTabID)
        {
            // A loaded tab whose PosTabID is not positive counts as not found. Its plain Exception
            // goes past pos's catch to Main, which exits 1.
            SdhPosTab lTab = Tables.Load(I(pTabID));
            return lTab.PosTabID > 0 ? lTab : throw new Exception("No tab " + pTabID);
        }

        static string tabText(SdhPosTab pTab)
        {
            // Gives one line per tab for the open and closed lists: ID, name, waiter, covers and
            // terminal.
            return pTab.PosTabID + " " + pTab.Name + " (" + pTab.UserDisplayName + ", " + pTab.Covers + " covers, terminal " + pTab.OpenTerminalID + ")";
        }

        /// <summary>The terminal the tab was opened on.</summary>
        static SdhTerminal terminal(SdhPosTab pTab)
        {
            // The tab's OpenTerminalID is matched against TermNo among the cached terminals. An
            // unmatched terminal throws and ends the program with exit 1.
            return SdlCache.Terminals.FirstOrDefault(T => T.TermNo == pTab.OpenTerminalID) ?? throw new Exception("No terminal " + pTab.OpenTerminalID);
        }

        static SdhTransaction line(int pTransactionID)
        {
            // The transaction's fields come from Load on a new instance, keyed by its ID.
            SdhTransaction lTran = new SdhTransaction();
            lTran.Load(pTransactionID);
            return lTran;
        }

        /// <summary>Takes or lets go the user's hold on the tab: the library does it on a background thread, which would end with this program, so it is waited for.</summary>
        static void hold(int pTabID, bool pTakeHold, int pUserID)
        {
            say("ChangeHeldByUserID", Tables.ChangeHeldByUserID(pTabID, pTakeHold, pUserID));
            // The tab is polled every 100 ms, up to 50 times (about 5 seconds), until HeldByUserID
            // shows the wanted state. After that the job goes on even if the state has not
            // changed.
            for (int i = 0; i < 50 && (Tables.Load(pTabID).HeldByUserID == pUserID) != pTakeHold; i++)
            {
                Thread.Sleep(100);
            }
        }

        /// <summary>Prints the tab's lines (GetTransactions) and balance; 0, the exit code.</summary>
        static int balance(int pTabID)
        {
            // The tab is loaded again so the printout shows its name and closed state after the
            // job's changes.
            SdhPosTab lTab = Tables.Load(pTabID);
            Console.WriteLine("Tab " + pTabID + " " + lTab.Name + (lTab.Closed ? " (closed)" : "") + ":");
            foreach (Transactions.Transaction lLine in Transactions.GetTransactions(pTabID, lTab.Closed, "--------"))
            {
                // Lines with a positive TransactionID show their ID and quantity. Other lines show
                // only their description, and lines with ID -2 show no total.
                Console.WriteLine("  " + (lLine.TransactionID > 0 ? lLine.TransactionID + "\t" + lLine.Quantity + " x " : "\t") + lLine.Description.Trim() + (lLine.TransactionID == -2 ? "" : "\t" + money(lLine.Total)));
            }
            // The balance is read from the database, not summed from the lines printed above.
            Console.WriteLine("Balance: " + money(Tables.GetTabBalanceFromDatabase(pTabID)));
            return 0;
        }

        static void say(string pCall, object pAnswer)
        {
            // The answer prints through its ToString, so a bool prints as True or False.
            Console.WriteLine(pCall + ": " + pAnswer);
        }

        static void list(string pCall, IEnumerable<string> pItems)
        {
            // An empty list prints as "Call: none"; otherwise each item prints on its own indented
            // line.
            Console.WriteLine(pCall + ":" + String.Concat(pItems.Select(S => "\n  " + S).DefaultIfEmpty(" none")));
        }

        /// <summary>Prints a call's answer, on the error output where it refused (false).</summary>
        static bool ok(string pCall, bool pAnswer)
        {
            (pAnswer ? Console.Out : Console.Error).WriteLine(pCall + ": " + pAnswer);
            // The same bool is returned, so callers can write `ok(...) ? balance(...) : 1`.
            return pAnswer;
        }

        static int refused(string pMessage)
        {
            // A refusal is always exit code 1, which keeps it apart from 2, the code for wrong
            // arguments.
            Console.Error.WriteLine(pMessage);
            return 1;
        }

        static string option(string[] pArgs, string pName)
        {
            // The first argument that starts with "name=" gives the text after the '=': "on=55:3"
            // gives "55:3". A missing option gives null.
            return pArgs.Where(A => A.StartsWith(pName + "=")).Select(A => A.Substring(pName.Length + 1)).FirstOrDefault();
        }

        /// <summary>True where the argument at pIndex is pWord, false where there is none; another word is a wrong argument.</summary>
        static bool word(string[] pArgs, int pIndex, string pWord)
        {
            // A missing argument gives false. The wrong word throws FormatException, which the
            // caller's pos catch shows as the usage.
            return pArgs.Length > pIndex && (pArgs[pIndex] == pWord ? true : throw new FormatException());
        }

        /// <summary>
        /// Null stays null, so optional numbers keep "not given" apart from any value.
        /// </summary>
        static int? N(string pText) { return pText == null ? (int?)null : I(pText); }
        /// <summary>
        /// Null gives an empty list, and "7,8" gives [7, 8]. An empty or non-numeric part throws
        /// FormatException.
        /// </summary>
        static List<int> ids(string pText) { return pText == null ? new List<int>() : pText.Split(',').Select(I).ToList(); }
        /// <summary>
        /// Amounts print with two decimals and a dot whatever the machine's culture: 7.5 prints as
        /// "7.50".
        /// </summary>
        static string money(decimal pAmount) { return pAmount.ToString("0.00", CultureInfo.InvariantCulture); }

        #endregion
    }
}
