using System.Collections.Generic;
using System.Linq;
using SdlUtils.Enums;

namespace SdlUtils
{
    /// <summary>A reservation's lines laid out for a folio tab: the guest's folio or the billing account's.</summary>
    public partial class SdhTransactionLayout
    {
        /// <summary>The lines of a guest's folio (pIsGuest) or of the billing account's folio.</summary>
        public static List<SdhTransaction> FilterTransArray(List<SdhTransaction> pTransList, int pReservationID, bool pIsGuest, int pContactID, int pAccountID)
        {
            return FilterTransArray(pTransList, pReservationID, pIsGuest ? InvoiceType.Interim : InvoiceType.OnAccount, pContactID, pAccountID);
        }

        /// <summary>
        /// The lines of the folio that an invoice of the type is made of: on account, the lines the account pAccountID pays;
        /// else the guest pContactID's lines that no account pays (the lines of no guest are the reservation's main guest's).
        /// </summary>
        public static List<SdhTransaction> FilterTransArray(List<SdhTransaction> pTransList, int pReservationID, InvoiceType pInvoiceType, int pContactID, int pAccountID)
        {
            List<SdhTransaction> lList = pTransList ?? new List<SdhTransaction>();
            if (pInvoiceType == InvoiceType.OnAccount)
            {
                return lList.Where(T => T.AccountID > 0 && T.AccountID == pAccountID).ToList();
            }
            bool lMainGuest = pContactID > 0 && new SdhReservation(pReservationID).ContactID == pContactID;
            return lList.Where(T => T.AccountID <= 0 && (T.ContactID == pContactID || (T.ContactID <= 0 && lMainGuest))).ToList();
        }
    }
}
