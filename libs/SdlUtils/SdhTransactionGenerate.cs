using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SBase;
using SdlUtils.Enums;
using SdlUtils.PmsInvoice;
using SdlUtils.Structs;

namespace SdlUtils
{
    /// <summary>
    /// Makes the charges (sale lines) of products, stays and quotes from the rate table (SdRateValues: a rate name's
    /// price of a product, or of a room category, on a day) or from a custom rate. A price per unit is the row's Unit; a
    /// price per person is the price for the number of adults (Adult1 … Adult9p) where the row has one, else Adultpp an
    /// adult, plus each child's price. The lines are kept in mChargeTransactions; the Charge… methods save them. The
    /// levies of a rate come on an accommodation amount, or are taken out of it where its price holds them.
    /// </summary>
    public partial class SdhTransactionGenerate
    {
        public List<SdhTransaction> mChargeTransactions = new List<SdhTransaction>();
        public string ActiveTerminalID = "";

        /// <summary>A generator for this computer (its name is the terminal the lines come from).</summary>
        public SdhTransactionGenerate() : this(Environment.MachineName)
        {
        }

        public SdhTransactionGenerate(string pActiveTerminalID)
        {
            ActiveTerminalID = pActiveTerminalID ?? "";
        }

        #region Prices

        /// <summary>The price of the product's guests on a day (one line in mChargeTransactions, not saved).</summary>
        public void GetPerPersonPrice(int pRateNameID, int pProductID, DateTime pDate, short pAdults, short pChild1, short pChild2, short pChild3, int pReservationID, int pCustomRateID, bool pIsFromCasualSaleWizard)
        {
            mChargeTransactions = new List<SdhTransaction>() { line(pProductID, pDate, 1, price(pRateNameID, pProductID, pDate, pCustomRateID, RateTypeConsts.PER_PERSON, pAdults, pChild1, pChild2, pChild3), pRateNameID, pReservationID, 1) };
            mChargeTransactions[0].IsCashSale = pIsFromCasualSaleWizard;
        }

        /// <summary>The price of one unit of the product on a day (one line in mChargeTransactions, not saved).</summary>
        public void GetPerUnitPrice(int pRateNameID, int pProductID, DateTime pDate, int pReservationID, int pCustomRateID, bool pIsFromCasualSaleWizard)
        {
            mChargeTransactions = new List<SdhTransaction>() { line(pProductID, pDate, 1, price(pRateNameID, pProductID, pDate, pCustomRateID, RateTypeConsts.PER_UNIT, 0, 0, 0, 0), pRateNameID, pReservationID, 1) };
            mChargeTransactions[0].IsCashSale = pIsFromCasualSaleWizard;
        }

        /// <summary>
        /// The price of pQty units of the product on a day (lines in mChargeTransactions, not saved): a unit at pRepeatPrice where it is
        /// above 0 (a price repeated from an earlier line), else as the custom rate or the rate table prices it; one line of the units
        /// where pSummarise, else a line a unit.
        /// </summary>
        public void GetPerUnitPrice(int pRateNameID, int pProductID, DateTime pDate, bool pSummarise, int pReservationID, int pCustomRateID, short pQty, decimal pRepeatPrice)
        {
            short lQty = pQty > 0 ? pQty : (short)1;
            decimal lPrice = pRepeatPrice > 0 ? pRepeatPrice : price(pRateNameID, pProductID, pDate, pCustomRateID, RateTypeConsts.PER_UNIT, 0, 0, 0, 0);
            mChargeTransactions = pSummarise ? new List<SdhTransaction>() { line(pProductID, pDate, lQty, lPrice, pRateNameID, pReservationID, 1) }
                                             : Enumerable.Range(0, lQty).Select(I => line(pProductID, pDate, 1, lPrice, pRateNameID, pReservationID, 1)).ToList();
        }

        /// <summary>
        /// The price on a day: of pType (per unit or per person) where it is given, else as the custom rate or the rate
        /// table charges the product (PER_PACKAGE asks for that); 0 where neither has a price.
        /// </summary>
        private static decimal price(int pRateNameID, int pProductID, DateTime pDate, int pCustomRateID, RateTypeConsts pType, short pAdults, short pChild1, short pChild2, short pChild3)
        {
            SdhCustomRate lCustom = pCustomRateID > 0 ? new SdhCustomRate(pCustomRateID) : null;
            if (lCustom != null && lCustom.CustomRateID > 0 && lCustom.Applies(pProductID, pDate))
            {
                bool lPerPerson = pType == RateTypeConsts.PER_PACKAGE ? lCustom.RateType == (int)RateTypeConsts.PER_PERSON : pType == RateTypeConsts.PER_PERSON;
                return lPerPerson ? pAdults * lCustom.Adultpp + pChild1 * lCustom.Child1pp + pChild2 * lCustom.Child2pp + pChild3 * lCustom.Child3pp : lCustom.Unit;
            }
            DataRow lRow = rateRow(pRateNameID, pProductID, pDate);
            if (lRow == null)
            {
                return 0;
            }
            if (!(pType == RateTypeConsts.PER_PACKAGE ? SdlData.GetInt(lRow, "RateType") == (int)RateTypeConsts.PER_PERSON : pType == RateTypeConsts.PER_PERSON))
            {
                return SdlData.GetDecimal(lRow, "Unit");
            }
            decimal lAdults = pAdults > 0 ? SdlData.GetDecimal(lRow, pAdults >= 9 ? "Adult9p" : "Adult" + pAdults) : 0;
            if (lAdults > 0)
            {
                return lAdults + pChild1 * SdlData.GetDecimal(lRow, "Child1") + pChild2 * SdlData.GetDecimal(lRow, "Child2") + pChild3 * SdlData.GetDecimal(lRow, "Child3");
            }
            return pAdults * SdlData.GetDecimal(lRow, "Adultpp") + pChild1 * SdlData.GetDecimal(lRow, "Child1pp") + pChild2 * SdlData.GetDecimal(lRow, "Child2pp") + pChild3 * SdlData.GetDecimal(lRow, "Child3pp");
        }

        /// <summary>The rate table's row of the product on a day, else the row of its category.</summary>
        private static DataRow rateRow(int pRateNameID, int pProductID, DateTime pDate)
        {
            DataTable lTable = SdlData.GetTable("SELECT * FROM SdRateValues WITH (NOLOCK) WHERE RateNameID = " + pRateNameID + " AND RateDate = '" + pDate.ToString("yyyy-MM-dd") +
                                                "' AND (ProductID = " + pProductID + " OR (ProductID IS NULL AND ProductTypeID = " + SdlCache.GetProductTypeID(pProductID) + "))");
            return lTable.Rows.Cast<DataRow>().OrderBy(R => SdlData.GetInt(R, "ProductID") == pProductID ? 0 : 1).FirstOrDefault();
        }

        /// <summary>
        /// A sale line of pQuantity units of the product on a day at a unit price, with the tax its category holds
        /// (none on a room of a stay of pNights that is a long stay).
        /// </summary>
        private SdhTransaction line(int pProductID, DateTime pDate, short pQuantity, decimal pUnitPrice, int pRateNameID, int pReservationID, int pNights)
        {
            SdhProduct lProduct = SdlCache.GetProduct(pProductID);
            SdhProductType lType = lProduct == null ? null : SdlCache.GetProductType(lProduct.ProductTypeID);
            SdhTransaction lTran = new SdhTransaction(TransactionTypes.Sale);
            lTran.ProductID = pProductID;
            lTran.CategoryID = lProduct == null ? -1 : lProduct.ProductTypeID;
            lTran.SubCategoryID = lProduct == null || lProduct.SubCategoryID <= 0 ? -1 : lProduct.SubCategoryID;
            lTran.Comments = lProduct == null ? "" : lProduct.Description;
            lTran.Quantity = pQuantity;
            lTran.UnitPrice = pUnitPrice;
            lTran.Amount = lTran.AmountInclLevies = pUnitPrice * pQuantity;
            lTran.DateEffective = pDate.Date;
            lTran.RateNameID = pRateNameID;
            lTran.ReservationID = pReservationID;
            lTran.TerminalID = ActiveTerminalID;
            lTran.Tax1ID = lType == null ? -1 : lType.TaxID;
            bool lLongStay;
            string lLabel = "";
            lTran.Tax1 = SdlCache.CalculateTax(out lLongStay, lTran.Amount, lTran.Tax1ID, pProductID, pDate, ref lLabel, pNights, false, pRateNameID);
            lTran.IsLongStay = lLongStay;
            lTran.TaxLabel = lLabel;
            lTran.Tax1Perc = lTran.Tax1 == 0 ? 0 : SdhTaxes.LoadAll().FirstOrDefault(T => T.mTaxID == lTran.Tax1ID).mPercentage;
            return lTran;
        }

        #endregion

        #region Charges

        /// <summary>
        /// Charges a product for each day of the charge (the reservation's guests priced per person where its rate says so),
        /// to its reservation, account or contact; nothing where the product is unknown.
        /// </summary>
        public List<SdhTransaction> ChargeProduct(ChargeInfo pChargeInfo)
        {
            mChargeTransactions = new List<SdhTransaction>();
            if (SdlCache.GetProduct(pChargeInfo.ProductID) == null)
            {
                return mChargeTransactions;
            }
            short lQuantity = pChargeInfo.Quantity > 0 ? pChargeInfo.Quantity : (short)1;
            foreach (DateTime lDay in days(pChargeInfo.DateFrom, pChargeInfo.DateTo))
            {
                decimal lPrice = pChargeInfo.Amount > 0 ? pChargeInfo.Amount
                    : price(pChargeInfo.RateNameID, pChargeInfo.ProductID, lDay, pChargeInfo.CustomRateID, RateTypeConsts.PER_PACKAGE, pChargeInfo.Adults, pChargeInfo.Child1, pChargeInfo.Child2, pChargeInfo.Child3);
                SdhTransaction lTran = line(pChargeInfo.ProductID, lDay, lQuantity, lPrice, pChargeInfo.RateNameID, pChargeInfo.ReservationID, 1);
                if (!String.IsNullOrEmpty(pChargeInfo.Comments))
                {
                    lTran.Comments = pChargeInfo.Comments;
                }
                save(lTran, pChargeInfo.AccountID, pChargeInfo.ContactID, pChargeInfo.ActiveUserID);
            }
            return mChargeTransactions;
        }

        /// <summary>
        /// Charges a stay night by night: the room (the charge's product, else the reservation's) under the charge's rate
        /// name (else the reservation's, else the venue's reservation rate) or custom rate, to the reservation's guest; nights already charged are
        /// left where pCheckTranExist. A stay of the venue's long-stay nights is free of tax unless pNoLongStay. Nothing
        /// is charged to a reservation that is unknown or cancelled.
        /// </summary>
        public List<SdhTransaction> ChargeReservation(ChargeInfo pChargeInfo, int pActiveUserID, bool pCheckTranExist, bool pNoLongStay)
        {
            SdhReservation lRes = new SdhReservation(pChargeInfo.ReservationID);
            mChargeTransactions = new List<SdhTransaction>();
            if (lRes.ReservationID <= 0 || lRes.ReservationStatusID == (int)ResStatus.Cancelled)
            {
                return mChargeTransactions;
            }
            int lRoomID = pChargeInfo.ProductID > 0 ? pChargeInfo.ProductID : lRes.ProductID;
            chargeStay(lRes, lRoomID, pChargeInfo.RateNameID > 0 ? pChargeInfo.RateNameID : lRes.RateNameID, pChargeInfo.CustomRateID, lRes.ContactID, -1, pActiveUserID, pCheckTranExist, pNoLongStay, -1);
            return mChargeTransactions;
        }

        /// <summary>
        /// Charges a reservation's stay under pRateNameID (else its own rate, else the venue's reservation rate), the rate's
        /// levies (SxRateLevies) with each night: the stay as stored, its lines saved, where pDoSave; else the stay as the
        /// booking screen holds it (pRes, saved or not), only priced. Nights charged already are left where
        /// pCheckTranExist; a long stay is free of tax unless pNoLongStay. Nothing is charged to a cancelled reservation.
        /// </summary>
        public List<SdhTransaction> ChargeReservation(SdhReservation pRes, bool pDoSave, int pRateNameID, int pActiveUserID, bool pCheckTranExist, bool pNoLongStay)
        {
            mChargeTransactions = new List<SdhTransaction>();
            SdhReservation lStay = pDoSave && pRes != null ? new SdhReservation(pRes.ReservationID) : pRes;
            if (lStay == null || (pDoSave && lStay.ReservationID <= 0) || lStay.ReservationStatusID == (int)ResStatus.Cancelled || lStay.DateArrival == DateTime.MinValue)
            {
                return mChargeTransactions;
            }
            int lRateNameID = pRateNameID > 0 ? pRateNameID : lStay.RateNameID > 0 ? lStay.RateNameID : SdlCache.ActiveVenue.DefaultReservationRateNameID;
            mPriceOnly = !pDoSave;
            try
            {
                chargeStay(lStay, lStay.ProductID, lRateNameID, -1, lStay.ContactID, -1, pActiveUserID, pCheckTranExist && pDoSave, pNoLongStay, -1, SdhLevies.getRateLevies(lRateNameID));
            }
            finally
            {
                mPriceOnly = false;
            }
            return mChargeTransactions;
        }

        /// <summary>
        /// Charges the nights of a stay not yet charged to a billing account of the reservation, for its invoice; the room's
        /// lines from pOriginalDateArrival that fall outside the stay now (its dates moved) are cancelled.
        /// </summary>
        public List<SdhTransaction> ChargeReservationForInvoice(SdhReservation pRes, BillAccount pBillAccount, int pActiveUserID, DateTime pOriginalDateArrival)
        {
            mChargeTransactions = new List<SdhTransaction>();
            if (pRes == null || pRes.ReservationID <= 0)
            {
                return mChargeTransactions;
            }
            foreach (SdhTransaction lOld in new SdhTransaction().LoadTransactions(" WHERE ReservationID = " + pRes.ReservationID + " AND ProductID = " + pRes.ProductID +
                " AND Cancel_TransactionID IS NULL AND InvoiceID IS NULL AND DateEffective >= '" + pOriginalDateArrival.ToString("yyyy-MM-dd") + "'"))
            {
                if (lOld.DateEffective < pRes.DateArrival.Date || lOld.DateEffective >= pRes.DateDeparture.Date)
                {
                    lOld.CancelTransaction("Stay moved", pActiveUserID);
                }
            }
            int lContactID = pBillAccount != null && pBillAccount.ContactID > 0 ? pBillAccount.ContactID : pBillAccount != null && pBillAccount.AccountID > 0 ? -1 : pRes.ContactID;
            chargeStay(pRes, pRes.ProductID, pRes.RateNameID, -1, lContactID, pBillAccount == null ? -1 : pBillAccount.AccountID, pActiveUserID, true, false, -1);
            return mChargeTransactions;
        }

        /// <summary>Charges each room of a (saved) quote for each night not yet charged to it (lines of the quote, on no folio yet).</summary>
        public List<SdhTransaction> ChargeQuote(SdhQuote pQuote, int pActiveUserID)
        {
            mChargeTransactions = new List<SdhTransaction>();
            pQuote = new SdhQuote(pQuote == null ? -1 : pQuote.QuoteID);
            if (pQuote.QuoteID <= 0 || pQuote.ReservationID > 0)
            {
                return mChargeTransactions;
            }
            SdhReservation lStay = new SdhReservation() { DateArrival = pQuote.DateArrival, DateDeparture = pQuote.DateDeparture, Adults = pQuote.Adults, Child1 = pQuote.Child1, Child2 = pQuote.Child2, Child3 = pQuote.Child3 };
            foreach (int lProductID in pQuote.ProductIDs ?? new List<int>())
            {
                chargeStay(lStay, lProductID, pQuote.RateNameID, -1, pQuote.ContactID, pQuote.AccountID, pActiveUserID, true, false, pQuote.QuoteID);
            }
            return mChargeTransactions;
        }

        /// <summary>
        /// Charges the room for each night of the stay (of a reservation, or of a quote where pQuoteID is given), with the
        /// levies given on each night (those its price holds taken out of it).
        /// </summary>
        private void chargeStay(SdhReservation pStay, int pRoomID, int pRateNameID, int pCustomRateID, int pContactID, int pAccountID, int pActiveUserID, bool pCheckTranExist, bool pNoLongStay, int pQuoteID,
                                List<RateLevyInfo> pLevies = null)
        {
            int lRateNameID = pRateNameID > 0 ? pRateNameID : SdlCache.ActiveVenue.DefaultReservationRateNameID;
            List<DateTime> lNights = days(pStay.DateArrival, pStay.DateDeparture);
            List<DateTime> lCharged = new List<DateTime>();
            if (pCheckTranExist)
            {
                // a reservation's own room: a night stands charged by its room line of any room (an invoiced night stays on the room it left)
                lCharged = new SdhTransaction().LoadTransactions(" WHERE Cancel_TransactionID IS NULL AND " +
                    (pQuoteID > 0 ? "ProductID = " + pRoomID + " AND QuoteID = " + pQuoteID : "(ProductID = " + pRoomID + (pRoomID == pStay.ProductID ? " OR ProductID = Room_ProductID" : "") + ") AND ReservationID = " + pStay.ReservationID)).Select(T => T.DateEffective.Date).ToList();
            }
            foreach (DateTime lNight in lNights.Where(N => !lCharged.Contains(N)))
            {
                decimal lPrice = price(lRateNameID, pRoomID, lNight, pCustomRateID, RateTypeConsts.PER_PACKAGE, pStay.Adults, pStay.Child1, pStay.Child2, pStay.Child3);
                SdhTransaction lTran = line(pRoomID, lNight, 1, lPrice, lRateNameID, pStay.ReservationID, pNoLongStay ? 1 : lNights.Count);
                lTran.Room_ProductID = pRoomID;
                lTran.QuoteID = pQuoteID;
                List<SdhTransaction> lLevies = GenerateLevyTran(ref lPrice, 1, pStay.ReservationID, pRoomID, lNight, pLevies, ActiveTerminalID, null, -1);
                lTran.Amount = lTran.UnitPrice = lPrice;
                lTran.AmountInclLevies = lPrice + lLevies.Sum(L => L.Amount);
                save(lTran, pAccountID, pContactID, pActiveUserID);
                foreach (SdhTransaction lLevy in lLevies)
                {
                    lLevy.LevySource_TransactionID = lTran.TransactionID;
                    save(lLevy, pAccountID, pContactID, pActiveUserID);
                }
            }
        }

        /// <summary>What the reservation's stay comes to at its rate (else the venue's reservation rate): each night of its room for its guests, as chargeStay prices it.</summary>
        internal static decimal stayPrice(SdhReservation pStay)
        {
            int lRateNameID = pStay.RateNameID > 0 ? pStay.RateNameID : SdlCache.ActiveVenue.DefaultReservationRateNameID;
            return days(pStay.DateArrival, pStay.DateDeparture).Sum(N => price(lRateNameID, pStay.ProductID, N, -1, RateTypeConsts.PER_PACKAGE, pStay.Adults, pStay.Child1, pStay.Child2, pStay.Child3));
        }

        /// <summary>While set, the Charge… methods price the lines without saving them.</summary>
        bool mPriceOnly;

        private void save(SdhTransaction pTran, int pAccountID, int pContactID, int pActiveUserID)
        {
            pTran.ContactID = pContactID;
            if (mPriceOnly)
            {
                mChargeTransactions.Add(pTran);
            }
            else if (pTran.SaveNew(pAccountID, pTran.ReservationID, pTran.ProductID, -1, pTran.ReservationID <= 0 && pAccountID <= 0 && pContactID <= 0 && pTran.QuoteID <= 0, pActiveUserID))
            {
                mChargeTransactions.Add(pTran);
            }
        }

        /// <summary>The days from pFrom up to (not including) pTo; pFrom alone where pTo is not later.</summary>
        internal static List<DateTime> days(DateTime pFrom, DateTime pTo)
        {
            List<DateTime> lDays = new List<DateTime>() { pFrom.Date };
            for (DateTime lDay = pFrom.Date.AddDays(1); lDay < pTo.Date; lDay = lDay.AddDays(1))
            {
                lDays.Add(lDay);
            }
            return lDays;
        }

        #endregion

        #region Stays and levies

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
        /// Charges a reservation's stay under its rate (chargeNight's price, per unit or per adult and child): for each night
        /// that the rate prices the room, a line of the price less the levies it holds, and the levies.
        /// </summary>
        public List<SdhTransaction> ChargeAccommodation(SdhReservation pRes, List<RateLevyInfo> pLevies, int pActiveUserID)
        {
            List<SdhTransaction> lCharged = new List<SdhTransaction>();
            int lRateNameID = pRes.RateNameID > 0 ? pRes.RateNameID : SdlCache.ActiveVenue.DefaultReservationRateNameID;
            for (DateTime lNight = pRes.DateArrival.Date; lNight < pRes.DateDeparture.Date; lNight = lNight.AddDays(1))
            {
                SdhTransaction lNightTran = chargeNight(pRes, lRateNameID, lNight);
                if (lNightTran == null || lNightTran.Amount == 0)
                {
                    continue;
                }
                decimal lPrice = lNightTran.Amount;
                List<SdhTransaction> lLevies = GenerateLevyTran(ref lPrice, 1, pRes.ReservationID, pRes.ProductID, lNight, pLevies, ActiveTerminalID, null, -1);
                lNightTran.Amount = lNightTran.UnitPrice = lPrice;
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

        #endregion

        #region Groups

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

        #endregion
    }
}
