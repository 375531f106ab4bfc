/*
 * Wraps the SdlPOSRateRules calls that load, filter and charge POS rate rules, rethrowing any
 * failure as a new Exception with a message and the original as the inner exception.
 * PosRateRuleValid decides whether one rule applies to a terminal, charge time and tab. It first
 * checks the terminal, then the weekday and time window, and then runs checks chosen by rule ID
 * against tab details from SdlPOSRateRules.GetPosRulesTabDetails. For rule IDs 3 to 7, an existing
 * transaction on the tab whose condition no longer holds is cancelled through voidSpecial.
 * VoidRateRulesSpecial cancels the zero-amount transactions a rule created and then either updates
 * stock or records a stock loss.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SdlUtils;
using StockDisplaySequences;

namespace StandalonePOS
{
    public class RateRules
    {
        /// <summary>
        /// The loaded list is both stored in SdlCache.PosRateRules and returned, so each call
        /// replaces the cached list; if LoadAll throws, the assignment never runs and the cache
        /// keeps its previous list.
        /// </summary>
        public static List<SdlPOSRateRules> LoadAllPOSRateRules(bool pInclInActive, string pTerminalNo)
        {
            List<SdlPOSRateRules> POSRateRules = new List<SdlPOSRateRules>();

            try
            {
                SdlCache.PosRateRules = POSRateRules = SdlPOSRateRules.LoadAll(-1, true, pInclInActive, pTerminalNo);
            }
            catch(Exception ex)
            {
                throw new Exception("Could not load all pos rate rules", ex);
            }

            return POSRateRules;
        }

        public static List<SdlPOSRateRules> GetValidPOSRateRules(SdlUtils.Structs.PosRateRulesStruct pPosRateRulesStruct)
        {
            try
            {
                // Uses SdlPOSRateRules.PosRateRuleValid rather than this class's PosRateRuleValid,
                // and drops rule ID 1 even when it is valid; a null rule list throws and is
                // wrapped below.
                return pPosRateRulesStruct.PosRateRules.Where(R => SdlPOSRateRules.PosRateRuleValid(R, pPosRateRulesStruct)
                                                          && R.POSRateRuleID != 1).ToList(); // no validation needed for product
            }
            catch(Exception ex)
            {
                throw new Exception("Could not get valid pos rate rules", ex);
            }
        }

        public static List<SdhTransaction> ChargePosRateRules(SdlUtils.Structs.PosRateRulesStruct pChargePosRateRulesStruct)
        {
            try
            {
                return SdlPOSRateRules.ChargePosRateRule(pChargePosRateRulesStruct);
            }
            catch(Exception ex)
            {
                throw new Exception("Could not get valid pos rate rules", ex);
            }
        }

        /// <summary>
        /// Passes only if the terminal matches, the weekday flag for the charge day is "1" and the
        /// time window holds; a rule with empty WeekDays is never valid. Any rule that gets past
        /// the rule-ID checks returns true.
        /// </summary>
        public static bool PosRateRuleValid(SdlUtils.SdlPOSRateRules pPOSRateRule, string pTerminalNo, DateTime pProductCharged, int pPosTabID, int pActiveUserID)
        {
            bool Valid = false;

            try
            {
                // A blank terminal on the rule matches every terminal; both sides are trimmed, so
                // "T1 " equals "T1".
                if (!string.IsNullOrEmpty(pPOSRateRule.TerminalNo) && pPOSRateRule.TerminalNo.Trim() != pTerminalNo.Trim())
                {
                    return Valid;
                }

                // DateTime.MinValue means no charge time was given, so the current time is used
                // for the weekday and window checks.
                DateTime ChargeTime = pProductCharged == DateTime.MinValue ? DateTime.Now : pProductCharged;
                DateTime TimeFrom = DateTime.Today.Date;
                DateTime TimeTo = DateTime.Today.Date;

                if (!string.IsNullOrEmpty(pPOSRateRule.WeekDays))
                {
                    // DayOfWeek runs from Sunday = 0 to Saturday = 6, so WeekDays must hold
                    // exactly seven comma-separated flags starting with Sunday; "0,1,1,1,1,1,0"
                    // passes Monday to Friday, and any other count leaves the rule invalid.
                    int DayIndex = (int)ChargeTime.DayOfWeek;
                    string[] Days = pPOSRateRule.WeekDays.Split(',');

                    if (Days.Length == 7 && Days[DayIndex].Trim() == "1")
                    {
                        // If either bound is missing, the rule is valid for the whole day.
                        if (!string.IsNullOrEmpty(pPOSRateRule.ValueFrom) && !string.IsNullOrEmpty(pPOSRateRule.ValueTo))
                        {
                            bool AfterStart = false;
                            bool BeforeEnd = false;

                            // Only hour and minute are compared, and both ends are inclusive: for
                            // "08:00" to "17:30", 17:30 passes and 17:31 fails. If either value
                            // fails to parse, both flags stay false. A window such as 22:00 to
                            // 02:00 never passes, because AfterStart and BeforeEnd cannot both
                            // hold.
                            if (DateTime.TryParse(pPOSRateRule.ValueFrom, out TimeFrom) && DateTime.TryParse(pPOSRateRule.ValueTo, out TimeTo))
                            {
                                AfterStart = ChargeTime.Hour > TimeFrom.Hour || (ChargeTime.Hour == TimeFrom.Hour && ChargeTime.Minute >= TimeFrom.Minute);
                                BeforeEnd = ChargeTime.Hour < TimeTo.Hour || (ChargeTime.Hour == TimeTo.Hour && ChargeTime.Minute <= TimeTo.Minute);
                            }

                            Valid = AfterStart && BeforeEnd;
                        }
                        else
                        {
                            Valid = true;
                        }
                    }
                }

                // Rule ID 1 skips the tab-based checks and returns the window result.
                if (!Valid || pPOSRateRule.POSRateRuleID == 1)
                {
                    return Valid;
                }

                int RuleID = pPOSRateRule.POSRateRuleID;

                // Rule ID 2 needs a positive ProductID and ProductTypeID; beyond that it has no
                // tab check, so it returns true.
                if (RuleID == 2 && (pPOSRateRule.ProductID <= 0 || pPOSRateRule.ProductTypeID <= 0))
                {
                    return false;
                }

                if ((RuleID == 5 || RuleID == 6 || RuleID == 7) && pPOSRateRule.ProductTypeID <= 0)
                {
                    return false;
                }

                // Receives pProductCharged as passed, not ChargeTime, so MinValue can reach the
                // lookup.
                SdlUtils.Structs.PosRulesTabDetails Details = SdlPOSRateRules.GetPosRulesTabDetails(pPOSRateRule, pPosTabID, pProductCharged);

                // Once rule 7 has a transaction on the tab it never validates again. If no charged
                // products remain, that transaction is cancelled first. With no transaction, at
                // least one charged product is required.
                if (RuleID == 7)
                {
                    if (Details.TransactionID > 0)
                    {
                        if (Details.CountChargedProducts < 1)
                        {
                            voidSpecial(Details.TransactionID, pPosTabID, pActiveUserID);
                        }

                        return false;
                    }

                    if (Details.CountChargedProducts < 1)
                    {
                        return false;
                    }
                }
                else if (RuleID == 5 || RuleID == 6)
                {
                    // ReplaceValue1 is the product count threshold. With a threshold of 3 and 2
                    // charged products, any existing transaction is cancelled and the rule fails.
                    // With 3 or more, the rule passes only when no transaction exists yet.
                    if (Details.CountChargedProducts < Convert.ToInt32(pPOSRateRule.ReplaceValue1))
                    {
                        if (Details.TransactionID > 0)
                        {
                            voidSpecial(Details.TransactionID, pPosTabID, pActiveUserID);
                        }

                        return false;
                    }

                    if (Details.TransactionID > 0)
                    {
                        return false;
                    }
                }
                else if (RuleID == 3 || RuleID == 4)
                {
                    // ReplaceValue3 is the amount threshold. With a threshold of 50, an existing
                    // transaction is cancelled when the amount is 40 and kept when it is 60; both
                    // cases return false. With no transaction, 60 passes and 40 fails.
                    if (Details.TransactionID > 0)
                    {
                        if (Details.Amount < pPOSRateRule.ReplaceValue3)
                        {
                            voidSpecial(Details.TransactionID, pPosTabID, pActiveUserID);
                        }

                        return false;
                    }

                    if (Details.Amount < pPOSRateRule.ReplaceValue3)
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not check if pos rate rule is valid", ex);
            }

            // Every false result has already returned, so Valid is true here.
            return Valid;
        }

        /// <summary>
        /// Loads and cancels the transaction, then cancels each uncancelled transaction on the tab
        /// that points to it through Modifier_TransactionID, then those that point to it through
        /// ModifierExpenseTranID. It stops with false at the first load or cancel failure, and
        /// anything already cancelled stays cancelled; the callers in this class ignore the result.
        /// </summary>
        private static bool voidSpecial(int pTransID, int pPosTabID, int pActiveUserID)
        {
            SdhTransaction Tran = new SdhTransaction(SdlUtils.Enums.TransactionTypes.Error);

            if (Tran.Load(pTransID))
            {
                if (Tran.CancelTransaction("Special no longer applies", pActiveUserID, -1))
                {
                    Tran = new SdhTransaction(SdlUtils.Enums.TransactionTypes.Error);
                    // The filter is built only from integer IDs and passed as a WHERE clause to
                    // LoadTransactions on a fresh instance.
                    string strSQL = " WHERE PosTabID = " + pPosTabID.ToString() + " AND Cancel_TransactionID IS NULL AND Modifier_TransactionID = " + pTransID.ToString();
                    List<SdhTransaction> Tranns = Tran.LoadTransactions(strSQL, 0);

                    if (Tranns != null && Tranns.Count > 0)
                    {
                        for (int i = 0; i < Tranns.Count; i++)
                        {
                            if (!Tranns[i].CancelTransaction("Special no longer applies", pActiveUserID, -1))
                            {
                                return false;
                            }
                        }
                    }

                    Tran = new SdhTransaction(SdlUtils.Enums.TransactionTypes.Error);
                    strSQL = " WHERE PosTabID = " + pPosTabID.ToString() + " AND Cancel_TransactionID IS NULL AND ModifierExpenseTranID = " + pTransID.ToString();
                    Tranns = Tran.LoadTransactions(strSQL, 0);

                    if (Tranns != null && Tranns.Count > 0)
                    {
                        for (int i = 0; i < Tranns.Count; i++)
                        {
                            if (!Tranns[i].CancelTransaction("Special no longer applies", pActiveUserID, -1))
                            {
                                return false;
                            }
                        }
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        public static SdlUtils.Structs.PosRulesTabDetails GetPosRulesTabDetails(SdlPOSRateRules pPOSRateRule, int pSelectedPosTabID, DateTime pChargeDate)
        {
            try
            {
                return SdlPOSRateRules.GetPosRulesTabDetails(pPOSRateRule, pSelectedPosTabID, pChargeDate);
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get pos rate TAB rule details", ex);
            }
        }

        /// <summary>
        /// Pairs a rule with its tab details; VoidRateRulesSpecial uses
        /// Details.DiscountsApplied.Count to limit how many transactions it cancels.
        /// </summary>
        public struct VoidRateRuleStruct
        {
            public SdlPOSRateRules PosRateRule;
            public SdlUtils.Structs.PosRulesTabDetails Details;
        }

        public static bool VoidRateRulesSpecial(VoidRateRuleStruct pVoidRateRule, int pQty, bool pUpdateStock, int pPosTabID, int pSuperVisorUserID, int pActiveUserID, int pPosTerminalID)
        {
            try
            {
                SdhTransaction Tran = new SdhTransaction();
                // Selects zero-amount, uncancelled transactions on this tab for the rule's product
                // and rule ID, newest first, so the most recent ones are cancelled first.
                string strSQL = " WHERE PosTabID = " + pPosTabID.ToString() + " AND Amount = 0.00 AND Cancel_TransactionID IS NULL AND ProductID =" + pVoidRateRule.PosRateRule.ProductID.ToString() + " AND POSRateRuleID = " + pVoidRateRule.PosRateRule.POSRateRuleID + " ORDER BY DateCreated DESC";
                List<SdhTransaction> Trans = Tran.LoadTransactions(strSQL, 0);

                SdhProduct Prod = null;

                if (pUpdateStock)
                {
                    // The product is read from the cache once and used only to choose the recipe
                    // path; a null product takes the plain stock update.
                    Prod = SdlCache.GetProduct(pVoidRateRule.PosRateRule.ProductID);
                }

                if (Trans != null && Trans.Count > 0)
                {
                    for (int i = 0; i < Trans.Count; i++)
                    {
                        // Cancels under the supervisor when a positive supervisor ID is given,
                        // otherwise under the active user. Modifier and modifier-expense
                        // transactions, stock and stock loss are handled only when this cancel
                        // succeeds.
                        if (Trans[i].CancelTransaction("Special no longer applies", pSuperVisorUserID > 0 ? pSuperVisorUserID : pActiveUserID, -1))
                        {
                            List<SdhTransaction> ModTrans = new List<SdhTransaction>();
                            Transactions.VoidModifierTransactions(Trans[i].TransactionID, "Special no longer applies", ref ModTrans, pActiveUserID, pSuperVisorUserID);
                            SdhTransaction.CancelModifierExpenseTransaction(Trans[i].TransactionID, "Special no longer applies", pActiveUserID);

                            if (pUpdateStock)
                            {
                                if (Prod != null && Prod.IsRecipe)
                                {
                                    Transactions.UpdateRecipeStockOnHand(Trans[i].StorageAreaID, Trans[i].Quantity, Prod.ProductID, false, pActiveUserID, pPosTerminalID);
                                }
                                else
                                {
                                    SdhProduct.UpdateStockOnHand(Trans[i].ProductID, Trans[i].StorageAreaID, Trans[i].Quantity, Trans[i].Quantity, false, pActiveUserID, Trans[i].CostPrice, "", "", -1);
                                }
                            }
                            else
                            {
                                // Without a stock update, the cancelled quantity is written as a
                                // stock loss.
                                StockLoss.Save(Trans[i].TransactionID, Trans[i].ProductID, Trans[i].StorageAreaID, Trans[i].SalesDepartmentID, Trans[i].PosTabID, Trans[i].Quantity, "Special no longer applies");
                            }
                        }

                        // Stops once i + 1 reaches DiscountsApplied.Count - pQty: with 5 discounts
                        // and pQty 3, two transactions are processed. If that difference is 1 or
                        // less, only the newest is processed. A failed cancel still counts toward
                        // the limit.
                        if ((i + 1)>= pVoidRateRule.Details.DiscountsApplied.Count - pQty)
                        {
                            break;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                throw new Exception("Could not void rate rule specials", ex);
            }

            // Returns true on every path that does not throw.
            return true;
        }

    }
}
