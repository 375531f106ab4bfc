using System;
using System.Collections.Generic;
using System.Linq;
using SdlUtils.Enums;
using SdlUtils.Structs;

namespace SdlUtils
{
    /// <summary>Makes the charges of a stay at a terminal: a line a night at the rate's price, and the levies on it.</summary>
    public partial class SdhTransactionGenerate
    {
        string mTerminalID = "";

        public SdhTransactionGenerate()
        {
        }

        public SdhTransactionGenerate(string pTerminalID)
        {
            mTerminalID = pTerminalID ?? "";
        }

        /// <summary>
        /// The levies on an accommodation amount, one line each. A levy that the rate's price holds (IsInclusive) is taken
        /// out of pNewAccomAmount, which is left as the accommodation alone; the others come on top. The lines stand on
        /// pSourceTran's line where given; they are saved where pActiveUserID is given (above 0).
        /// </summary>
        public static List<SdhTransaction> GenerateLevyTran(ref decimal pNewAccomAmount, int pQty, int pResID, int pProductID, DateTime pEffectiveDate,
                                                            List<RateLevyInfo> pLevies, string pTerminalID, SdhTransaction pSourceTran, int pActiveUserID)
        {
            List<SdhTransaction> lLevies = new List<SdhTransaction>();
            List<RateLevyInfo> lRateLevies = (pLevies ?? new List<RateLevyInfo>()).Where(L => L.LevyID > 0 && L.Percentage != 0).ToList();
            decimal lBase = Math.Round(pNewAccomAmount * 100 / (100 + lRateLevies.Where(L => L.IsInclusive).Sum(L => L.Percentage)), 2, MidpointRounding.AwayFromZero);
            foreach (RateLevyInfo lLevy in lRateLevies)
            {
                decimal lAmount = Math.Round(lBase * lLevy.Percentage / 100, 2, MidpointRounding.AwayFromZero);
                if (lLevy.IsInclusive)
                {
                    pNewAccomAmount -= lAmount;
                }
                SdhTransaction lTran = new SdhTransaction(TransactionTypes.Sale)
                {
                    LevyID = lLevy.LevyID, ReservationID = pResID, Room_ProductID = pProductID, Quantity = (short)pQty, Amount = lAmount,
                    UnitPrice = pQty != 0 ? Math.Round(lAmount / pQty, 2) : lAmount, DateEffective = pEffectiveDate, TerminalID = pTerminalID ?? "",
                    Comments = String.IsNullOrEmpty(lLevy.Name) ? SdhLevies.GetLevyDescription(lLevy.LevyID) : lLevy.Name, RateNameID = lLevy.RateNameID > 0 ? lLevy.RateNameID : -1,
                    LevySource_TransactionID = pSourceTran != null ? pSourceTran.TransactionID : -1, IsCashSale = false
                };
                if (pActiveUserID > 0)
                {
                    SdhTransaction.SaveReservationTransaction(ref lTran, pActiveUserID);
                }
                lLevies.Add(lTran);
            }
            return lLevies;
        }

        /// <summary>
        /// Charges a reservation's stay under its rate: for each night that the rate prices the room, a line of the price
        /// (per unit, or per adult and child where the rate is per person) less the levies it holds, and the levies.
        /// </summary>
        public List<SdhTransaction> ChargeAccommodation(SdhReservation pRes, List<RateLevyInfo> pLevies, int pActiveUserID)
        {
            List<SdhTransaction> lCharged = new List<SdhTransaction>();
            SdhMonthRates lRates = new SdhMonthRates();
            for (DateTime lNight = pRes.DateArrival.Date; lNight < pRes.DateDeparture.Date; lNight = lNight.AddDays(1))
            {
                if (lNight == pRes.DateArrival.Date || lNight.Day == 1)
                {
                    lRates.Load(pRes.RateNameID, lNight.Month, lNight.Year);
                }
                SdhMonthRates.kRateVals lVals = lRates.mRateVals.FirstOrDefault(V => V.mProductID == pRes.ProductID);
                if (lVals == null)
                {
                    continue;
                }
                int lDay = lNight.Day - 1;
                decimal lPrice = lVals.mRateType == (int)RateTypeConsts.PER_PERSON
                                 ? lVals.mAdultpp[lDay] * pRes.Adults + lVals.mChild1pp[lDay] * pRes.Child1 + lVals.mChild2pp[lDay] * pRes.Child2 + lVals.mChild3pp[lDay] * pRes.Child3
                                 : lVals.mUnit[lDay];
                if (lPrice == 0)
                {
                    continue;
                }
                List<SdhTransaction> lLevies = GenerateLevyTran(ref lPrice, 1, pRes.ReservationID, pRes.ProductID, lNight, pLevies, mTerminalID, null, -1);
                SdhTransaction lNightTran = new SdhTransaction(TransactionTypes.Sale)
                {
                    ReservationID = pRes.ReservationID, ProductID = pRes.ProductID, Room_ProductID = pRes.ProductID, Amount = lPrice, UnitPrice = lPrice, DateEffective = lNight,
                    RateNameID = pRes.RateNameID, TerminalID = mTerminalID, Comments = "Accommodation " + lNight.ToString("dd/MM/yyyy"), IsCashSale = false
                };
                SdhTransaction.SaveReservationTransaction(ref lNightTran, pActiveUserID);
                lCharged.Add(lNightTran);
                foreach (SdhTransaction lLevy in lLevies)
                {
                    SdhTransaction lSaved = lLevy;
                    lSaved.LevySource_TransactionID = lNightTran.TransactionID;
                    SdhTransaction.SaveReservationTransaction(ref lSaved, pActiveUserID);
                    lCharged.Add(lSaved);
                }
            }
            return lCharged;
        }
    }
}
