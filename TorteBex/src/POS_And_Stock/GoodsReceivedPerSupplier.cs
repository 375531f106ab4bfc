/*
 * Builds the goods received report grouped by supplier by handing GoodsReceivedPerCat.Received the
 * supplier column, the chosen supplier ID and the account-name lookup for labelling each group.
 */
using System;
using SdlUtils;

namespace TorteBex.POS_And_Stock
{
    public class GoodsReceivedPerSupplier
    {
        public Report GoodsReceivedPerSupplierReport(DateTime pStartDate, DateTime pEndDate, bool pInclSemperVariance, int pSupplierID)
        {
            return GoodsReceivedPerCat.Received("Goods Received per Supplier", "This report displays a list of all stock received per supplier within the user specified time period.", pStartDate, pEndDate,
                                                pInclSemperVariance, "H.SupplierID", pSupplierID, SdlCache.GetAccountName);
        }
    }
}
