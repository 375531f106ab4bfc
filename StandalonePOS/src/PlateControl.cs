/*
 * Holds the tab, terminal, user and transaction lists for a plating action, and reports whether a
 * category uses plate control.
 */
using SdlUtils;
using System.Collections.Generic;

namespace StandalonePOS
{
    public class PlateControl
    {
        public int PosTabID { set; get; }

        public int PosTerminalID { set; get; }

        public List<int> TransactionsToPlate { set; get; }

        public List<int> AllTransactions { set; get; }

        public int ActiveUserID { set; get; }

        /// <summary>
        /// Returns false for an ID of zero or below and for a category the cache does not know.
        /// Otherwise it returns the category's PlateControl flag.
        /// </summary>
        public static bool IsCategoryPlateControlled(int pCategoryID)
        {
            if (pCategoryID <= 0)
            {
                return false;
            }

            SdlUtils.SdhProductType lCat = SdlUtils.SdlCache.GetProductType(pCategoryID);

            if (lCat == null)
            {
                return false;
            }

            return lCat.PlateControl;
        }
    }
}
