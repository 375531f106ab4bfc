/*
 * Turns a POS tab into a saved invoice. Each creator loads the tab, copies its buyer details,
 * gathers the tab's transactions through getTranIDs, leaving out cancelled and prepaid ones, and
 * saves through SdhInvoice. CreateDebtorInvoice also sets the account and names the terminal in
 * the comment. Both return the new InvoiceID, or -1 when SaveInvoice reports failure, and wrap
 * exceptions.
 */
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using SBase;
using SdlUtils;
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace StandalonePOS
{
    public class Invoice
    {
        public static int CreateInvoice(int pPosTabID, int pActiveUserID)
        {
            try
            {
                SdhPosTab lTab = new SdhPosTab();
                lTab.Load(pPosTabID);

                SdhInvoice lInv = new SdhInvoice();
                // For tab T5 with 4 covers the comment reads "Sale : Table : T5   Covers : 4".
                lInv.Comments = "Sale : Table : " + lTab.Name + "   Covers : " + lTab.Covers;
                lInv.BuyerAddress = lTab.BuyerAddress;
                lInv.BuyerLPONumber = lTab.BuyerLPONumber;
                lInv.BuyerRegName = lTab.BuyerRegName;
                lInv.BuyerTaxAccName = lTab.BuyerTaxAccName;
                lInv.BuyerTPIN = lTab.BuyerTPIN;

                List<int> lPosTransactions = new List<int>();
                // Only positive transaction IDs are kept. When none remain, AddTransactions is
                // skipped but the invoice is still saved.
                foreach (tranTag lTag in getTranIDs(lTab.PosTabID, true))
                {
                    if (lTag.TranID > 0)
                    {
                        lPosTransactions.Add(lTag.TranID);
                    }
                }
                if (lPosTransactions.Count > 0)
                {
                    lInv.AddTransactions(lPosTransactions);
                }

                string saveMessage;
                // The save message is not used; a failed save only shows as -1 to the caller.
                if (lInv.SaveInvoice(pActiveUserID, out saveMessage))
                {
                    return lInv.InvoiceID;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not create POS invoice", ex);
            }

            return -1;
        }

        public static int CreateDebtorInvoice(int pPosTabID, int pActiveUserID, int pAccountID)
        {
            try
            {
                SdhPosTab lTab = new SdhPosTab();
                lTab.Load(pPosTabID);

                // OpenTerminalID is the terminal number as a string, and it is matched against
                // TerminalNo.
                string posTerminalName = getPosTerminalName(lTab.OpenTerminalID);

                SdhInvoice lInv = new SdhInvoice();
                // For tab T5 opened on a terminal named Bar, the comment reads "Sale : T5 - Bar".
                lInv.Comments = lInv.Comments = "Sale : " + lTab.Name + " - " + posTerminalName;
                lInv.AccountID = pAccountID;
                lInv.BuyerAddress = lTab.BuyerAddress;
                lInv.BuyerLPONumber = lTab.BuyerLPONumber;
                lInv.BuyerRegName = lTab.BuyerRegName;
                lInv.BuyerTaxAccName = lTab.BuyerTaxAccName;
                lInv.BuyerTPIN = lTab.BuyerTPIN;

                List<int> lPosTransactions = new List<int>();
                foreach (tranTag lTag in getTranIDs(lTab.PosTabID, true))
                {
                    if (lTag.TranID > 0)
                    {
                        lPosTransactions.Add(lTag.TranID);
                    }
                }
                if (lPosTransactions.Count > 0)
                {
                    lInv.AddTransactions(lPosTransactions);
                }

                string saveMessage;
                if (lInv.SaveInvoice(pActiveUserID, out saveMessage))
                {
                    return lInv.InvoiceID;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not create POS invoice", ex);
            }

            return -1;
        }

        /// <summary>
        /// Returns an empty string for an empty ID or when no row matches. If several rows match,
        /// the last non-empty name wins. Errors are rethrown with their original message.
        /// </summary>
        private static string getPosTerminalName(string pPOSTerminalID)
        {
            if (string.IsNullOrEmpty(pPOSTerminalID)) return "";

            string lDefaultTerminal = "";

            try
            {
                using (IDatabase Con = DatabaseHandler.GetDatabaseHandler(""))
                {
                    string sql = "SELECT TerminalName FROM SdPosTerminals WHERE TerminalNo=" + Utils.SQLString(pPOSTerminalID, true);
                    Con.CreateCommand(sql);
                    using (DbDataReader lReader = Con.ExecuteReader())
                    {
                        while (lReader.Read())
                        {
                            if (!string.IsNullOrEmpty(Con.SQLGetString(lReader, 0)))
                            {
                                lDefaultTerminal = Con.SQLGetString(lReader, 0);
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
            return lDefaultTerminal;
        }

        /// <summary>
        /// Holds one row from SdTransactions. Only TranID is read by the invoice creators.
        /// </summary>
        struct tranTag
        {
            public int TranID;
            public int ResID;
            public int AlreadyLinkResID;
        }

        /// <summary>
        /// pTag is a PosTabID. A value of zero or below returns an empty list without querying.
        /// Cancelled transactions are always excluded, and prepaid ones only when ExludePrePaid is
        /// true.
        /// </summary>
        private static List<tranTag> getTranIDs(int pTag, bool ExludePrePaid)
        {
            List<tranTag> Tags = new List<tranTag>();
            try
            {
                if (pTag > 0)
                {
                    using (IDatabase Con = DatabaseHandler.GetDatabaseHandler(""))
                    {
                        string sql = "SELECT TransactionID,Room_ProductID,ReservationID FROM SdTransactions WHERE PosTabID=" + pTag.ToString() +
                                     " AND Cancel_TransactionID IS NULL";
                        if (ExludePrePaid)
                        {
                            sql += " AND IsPrePaid=" + DatabaseHandler.SQLBoolean(false);
                        }
                        Con.CreateCommand(sql);
                        using (DbDataReader lReader = Con.ExecuteReader())
                        {
                            while (lReader.Read())
                            {
                                tranTag Tag = new tranTag();
                                Tag.TranID = Con.SQLGetId(lReader, 0);
                                // Column 1 is Room_ProductID and goes into ResID; column 2 is
                                // ReservationID and goes into AlreadyLinkResID.
                                Tag.ResID = Con.SQLGetId(lReader, 1);
                                Tag.AlreadyLinkResID = Con.SQLGetId(lReader, 2);
                                Tags.Add(Tag);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load the transactions for POS invoice", ex);
            }

            return Tags;
        }
    }
}
