using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DatabaseHandlers;
using SdlUtils.Enums;

namespace SdlUtils
{
    /// <summary>Checking a reservation in: the extras the check-in app (at the desk, or the e-guest form) offers and books.</summary>
    public partial class SdhReservationCheckIn
    {
        /// <summary>An extra that the check-in app offers (SdCheckInAppProducts), and how many of it a guest chose.</summary>
        public class CheckInAppProducts
        {
            public int ProductID;
            public string Description = "";
            public decimal Price;
            public int DisplayOrder;
            public int Quantity;
        }

        /// <summary>Puts the extras that the app offers (the e-guest form's where pIsEGuest, else the desk app's) in place of those it offered.</summary>
        public static bool SaveCheckInAppProducts(List<CheckInAppProducts> pCheckInAppProducts, bool pIsEGuest)
        {
            PosDb.Execute("DELETE FROM SdCheckInAppProducts WHERE IsEGuest=" + DatabaseHandler.SQLBoolean(pIsEGuest));
            foreach (CheckInAppProducts lProduct in (pCheckInAppProducts ?? new List<CheckInAppProducts>()).Where(P => P.ProductID > 0))
            {
                PosDb.Execute("INSERT INTO SdCheckInAppProducts (ProductID, IsEGuest, Description, Price, DisplayOrder) VALUES (" + lProduct.ProductID + ", " + DatabaseHandler.SQLBoolean(pIsEGuest) + ", " +
                              SBase.Utils.SQLString(lProduct.Description, false) + ", " + lProduct.Price.ToString(CultureInfo.InvariantCulture) + ", " + lProduct.DisplayOrder + ")");
            }
            return true;
        }

        /// <summary>
        /// Charges the extras a guest chose (those of a quantity above 0) to the reservation, each at its price a unit with its
        /// category's tax; false where there is no such reservation.
        /// </summary>
        public static bool SaveCheckInAppProductsToReservation(List<CheckInAppProducts> pCheckInAppProducts, int pResID)
        {
            SdhReservation lRes = new SdhReservation(pResID);
            if (lRes.ReservationID <= 0)
            {
                return false;
            }
            bool lSaved = true;
            foreach (CheckInAppProducts lProduct in (pCheckInAppProducts ?? new List<CheckInAppProducts>()).Where(P => P.Quantity > 0))
            {
                SdhProduct lInfo = SdlCache.GetProduct(lProduct.ProductID);
                if (lInfo == null)
                {
                    lSaved = false;
                    continue;
                }
                SdhProductType lType = SdlCache.GetProductType(lInfo.ProductTypeID);
                SdhTransaction lTran = new SdhTransaction(TransactionTypes.Sale)
                {
                    CategoryID = lInfo.ProductTypeID, SubCategoryID = lInfo.SubCategoryID, ContactID = lRes.ContactID, Quantity = (short)lProduct.Quantity,
                    UnitPrice = lProduct.Price, Amount = lProduct.Price * lProduct.Quantity, Tax1ID = lType == null ? -1 : lType.TaxID,
                    Comments = String.IsNullOrEmpty(lProduct.Description) ? lInfo.Name : lProduct.Description, TerminalID = "CheckInApp"
                };
                lTran.Tax1 = SdlCache.CalculateTax(lTran.Amount, lTran.Tax1ID);
                lSaved = lTran.SaveNew(-1, pResID, lProduct.ProductID, -1, false, -1) && lSaved;
            }
            return lSaved;
        }
    }
}
