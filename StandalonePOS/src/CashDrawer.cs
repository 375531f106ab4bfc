/*
 * Opens the cash drawer by queuing a CashDrawer slip for the given user and terminal, stamped with
 * the current local time. Returns the result of QueueItem.Save.
 */
using System;
using DatabaseHandlers;
using SBase;
using SdlUtils;
using DatabaseHandlers.DatabaseInterface;
using System.Data.Common;

namespace StandalonePOS
{
    public class CashDrawer
    {
        public static bool Process(int pUserID, int pPosTerminalID)
        {
            StandalonePOS.Slips.QueueItem sq = new StandalonePOS.Slips.QueueItem();
            sq.QueueID = -1;
            sq.SlipType = SdlUtils.Enums.SlipTypes.CashDrawer;
            sq.DateQueued = DateTime.Now;
            sq.UserID = pUserID;
            sq.POSTerminalID = pPosTerminalID;
            sq.IsCashDrawer = true;

            return sq.Save();
        }
    }
}
