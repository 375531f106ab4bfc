using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SBase;
using SdlUtils.Enums;

namespace SdlUtils
{
    /// <summary>Makes the charges of reservations from their rates, as a terminal (ActiveTerminalID) charges them.</summary>
    public class SdhTransactionGenerate
    {
        public string ActiveTerminalID = "";

        public SdhTransactionGenerate()
        {
        }

        public SdhTransactionGenerate(string pActiveTerminalID)
        {
            ActiveTerminalID = pActiveTerminalID ?? "";
        }

        /// <summary>
        /// Charges each night of the stays of the group's reservations (its master pGroupID and members, active and not
        /// cancelled) that has no accommodation charge yet, at the reservation's rate (the venue's reservation rate where
        /// it has none), where the rate has prices for the room. With pAllocateMaster a member's nights go on the master's folio (the member kept as
        /// OriginalReservationID). Where the group's arrival moved later than pOriginalDateArrival, the nights before the
        /// new arrival are taken off (their charges cancelled) where they are not invoiced. Returns the charges made.
        /// </summary>
        public List<SdhTransaction> ChargeGroupReservations(int pGroupID, bool pAllocateMaster, int pActiveUserID, DateTime pOriginalDateArrival)
        {
            List<SdhTransaction> lCharged = new List<SdhTransaction>();
            foreach (DataRow lRow in SdlData.GetTable("SELECT ReservationID FROM SdReservations WITH (NOLOCK) WHERE (ReservationID = " + pGroupID + " OR Group_ReservationID = " + pGroupID +
                                                      ") AND IsActive = 1 AND ISNULL(ReservationStatusID, 0) <> " + (int)ResStatus.Cancelled + " ORDER BY ReservationID").Rows)
            {
                SdhReservation lReservation = new SdhReservation(SdlData.GetInt(lRow, "ReservationID"));
                if (lReservation.ProductID <= 0 || !SdlCache.IsAccommodation(lReservation.ProductID))
                {
                    continue;
                }
                if (pOriginalDateArrival > DateTime.MinValue && pOriginalDateArrival.Date < lReservation.DateArrival.Date)
                {
                    cancelNights(lReservation.ReservationID, pOriginalDateArrival.Date, lReservation.DateArrival.Date, pActiveUserID);
                }
                int lRateNameID = lReservation.RateNameID > 0 ? lReservation.RateNameID : SdlCache.ActiveVenue.DefaultReservationRateNameID;
                for (DateTime lNight = lReservation.DateArrival.Date; lNight < lReservation.DateDeparture.Date; lNight = lNight.AddDays(1))
                {
                    if (SdhTransaction.AccomChargeExist(lReservation.ReservationID, lNight, false) || SdhTransaction.AccomChargeExist(lReservation.ReservationID, lNight, true))
                    {
                        continue;
                    }
                    SdhTransaction lCharge = chargeNight(lReservation, lRateNameID, lNight);
                    if (lCharge == null)
                    {
                        continue;
                    }
                    if (pAllocateMaster && lReservation.ReservationID != pGroupID)
                    {
                        lCharge.ReservationID = pGroupID;
                        lCharge.OriginalReservationID = lReservation.ReservationID;
                    }
                    if (lCharge.SaveNew(-1, -1, -1, -1, false, pActiveUserID))
                    {
                        lCharged.Add(lCharge);
                    }
                }
            }
            return lCharged;
        }

        /// <summary>A night of the reservation's room at the rate: a price a unit, or a price a person for its adults and children; null where the rate has no prices for the room that month.</summary>
        SdhTransaction chargeNight(SdhReservation pReservation, int pRateNameID, DateTime pNight)
        {
            SdhMonthRates lRates = new SdhMonthRates();
            lRates.Load(pRateNameID, pNight.Month, pNight.Year);
            int lTypeID = SdlCache.GetProductTypeID(pReservation.ProductID);
            SdhMonthRates.kRateVals lVals = lRates.GetRateVals(pReservation.ProductID);
            if (lVals == null)
            {
                return null;
            }
            int lDay = pNight.Day - 1;
            decimal lPrice = lVals.mRateType == (int)RateTypeConsts.PER_PERSON
                ? lVals.mAdultpp[lDay] * pReservation.Adults + lVals.mChild1pp[lDay] * pReservation.Child1 + lVals.mChild2pp[lDay] * pReservation.Child2 + lVals.mChild3pp[lDay] * pReservation.Child3
                : lVals.mUnit[lDay];
            SdhProductType lType = SdlCache.GetProductType(lTypeID);
            SdhTransaction lCharge = new SdhTransaction(TransactionTypes.Sale)
            {
                ReservationID = pReservation.ReservationID,
                ContactID = pReservation.ContactID,
                ProductID = pReservation.ProductID,
                CategoryID = lTypeID,
                Room_ProductID = pReservation.ProductID,
                RateNameID = pRateNameID,
                Quantity = 1,
                UnitPrice = lPrice,
                Amount = lPrice,
                Tax1ID = lType == null ? -1 : lType.TaxID,
                Tax1 = lType == null ? 0 : SdlCache.CalculateTax(lPrice, lType.TaxID),
                Comments = SdhProducts.GetProductName(pReservation.ProductID) + " " + pNight.ToString("dd MMM yyyy"),
                TerminalID = ActiveTerminalID,
                DateEffective = pNight,
                IsCashSale = false
            };
            return lCharge;
        }

        /// <summary>Cancels the reservation's accommodation charges of the nights pFrom to the day before pTo that are not on an invoice that stands.</summary>
        static void cancelNights(int pReservationID, DateTime pFrom, DateTime pTo, int pActiveUserID)
        {
            foreach (SdhTransaction lTran in new SdhTransaction().LoadTransactions(" WHERE Cancel_TransactionID IS NULL AND PaymentTypeID IS NULL AND ExpenseTypeID IS NULL AND (ReservationID = " + pReservationID +
                                                                                   " OR OriginalReservationID = " + pReservationID + ") AND DateEffective >= '" + pFrom.ToString("yyyy-MM-dd") +
                                                                                   "' AND DateEffective < '" + pTo.ToString("yyyy-MM-dd") + "'"))
            {
                if (!SdlCache.IsNonAccommodation(lTran.ProductID) && !SdhTransaction.IsInvoiced(lTran.TransactionID))
                {
                    lTran.CancelTransaction("arrival moved to " + pTo.ToString("dd MMM yyyy"), pActiveUserID);
                }
            }
        }
    }
}
