/*
 * Holds one venue's settings for a channel and converts them to and from SPMS2CRS.SdlVenueChannel
 * with two static Map overloads. These settings cover commission, deposit, four numbered rate
 * slots, notification flags and a list of rate entries. The nested struct has its own pair of Map
 * overloads, which the list copying calls once per entry. The currency symbol is derived: setting
 * CurrencyNumber above zero looks the symbol up through SdlUtils.SdlCache.CurrencyCodes, otherwise
 * the symbol keeps its last value, starting at "R". Both Map overloads give the result a new Rates
 * list.
 */
using SdlUtils;
using System;
using System.Collections.Generic;

namespace ChannelManagement.Classes
{
    /// <summary>
    /// Sdl Venue Channel Class
    /// </summary>
    public class SdlVenueChannel
    {
        /// <summary>
        /// Starts at -1 so the lookup in the CurrencyNumber setter stays skipped until a positive
        /// number is assigned.
        /// </summary>
        private int mCurrencyNumber = -1;
        /// <summary>
        /// Replaced only by the CurrencySymbol setter or by a CurrencyNumber above zero, so
        /// assigning 0 or -1 leaves this value as it is.
        /// </summary>
        private string mCurrencySymbol = "R";

        // Default constructor
        public SdlVenueChannel()
        {
        }

        public bool SaveComms { get; set; }
        public bool AcceptedContract { get; set; }
        public string FacebookPageID { get; set; }
        public int RateNameID { get; set; }
        public int VenueID { get; set; }
        public int ChannelID { get; set; }
        public int IntegratorID { get; set; }
        /// <summary>
        /// Commission is a float percentage plus decimal fixed and monthly amounts, all copied
        /// unchanged by both Map overloads.
        /// </summary>
        public float CommissionPerc { get; set; }
        public decimal CommAmount { get; set; }
        public decimal CommMonthly { get; set; }
        public float DepositPerc { get; set; }

        public string CurrencySymbol
        {
            get { return mCurrencySymbol; }
            set { mCurrencySymbol = value; }
        }

        /// <summary>
        /// Setting this can also change CurrencySymbol, so when both are assigned the later one
        /// wins. Setting the symbol and then number 3 gives the looked-up symbol for 3, while
        /// number 3 and then a symbol keeps that symbol.
        /// </summary>
        public int CurrencyNumber
        {
            get { return mCurrencyNumber; }
            set
            {
                mCurrencyNumber = value;
                // Only positive numbers trigger the lookup; for example, 0 or -1 is stored but
                // CurrencySymbol stays as it was.
                if (mCurrencyNumber > 0)
                {
                    mCurrencySymbol = SdlUtils.SdlCache.CurrencyCodes.GetSymbol(mCurrencyNumber);
                }
            }
        }

        public string RateName { get; set; }
        public string IncludedPriceText { get; set; }
        /// <summary>
        /// Four numbered slots, each made of RateName, IncludedPriceText, RateNameID and
        /// SpecialsApply, with no suffix for slot one and 2 to 4 for the rest; Map copies each slot
        /// to the same slot.
        /// </summary>
        public bool SpecialsApply { get; set; }
        public bool SpecialsApply2 { get; set; }
        public bool SpecialsApply3 { get; set; }
        public bool SpecialsApply4 { get; set; }
        public string RateName2 { get; set; }
        public string IncludedPriceText2 { get; set; }
        public int RateNameID2 { get; set; }
        public string RateName3 { get; set; }
        public string IncludedPriceText3 { get; set; }
        public int RateNameID3 { get; set; }
        public string RateName4 { get; set; }
        public string IncludedPriceText4 { get; set; }
        public int RateNameID4 { get; set; }
        /// <summary>
        /// Stays null on an instance made with the constructor; only the Map overloads assign a
        /// list.
        /// </summary>
        public List<VenueChannelRatesStruct> Rates { get; set; }
        public bool SMSVenue { get; set; }
        public bool SMSGuest { get; set; }
        public bool EmailVenue { get; set; }
        public bool EmailGuest { get; set; }
        public string MobileNo { get; set; }
        public string Emails { get; set; }

        /// <summary>
        /// A struct of public fields, so it is copied by value whenever it is added to or read from
        /// a list.
        /// </summary>
        [Serializable]
        public struct VenueChannelRatesStruct
        {
            public int ChannelID;
            public int VenueID;
            public string RateName;
            public int RateNameID;
            public string RateCode;

            /// <summary>
            /// Converts one SPMS2CRS rate entry into this struct by copying all five fields, with
            /// the RateName and RateCode strings shared with the source.
            /// </summary>
            public static VenueChannelRatesStruct Map(SPMS2CRS.VenueChannelRatesStruct pVenueChannelRatesStruct)
            {
                return new VenueChannelRatesStruct()
                {
                    ChannelID = pVenueChannelRatesStruct.ChannelID,
                    RateCode = pVenueChannelRatesStruct.RateCode,
                    RateName = pVenueChannelRatesStruct.RateName,
                    RateNameID = pVenueChannelRatesStruct.RateNameID,
                    VenueID = pVenueChannelRatesStruct.VenueID
                };
            }

            /// <summary>
            /// Reverse conversion; the overload is chosen from the argument type, so the list loops
            /// call the right one without a cast.
            /// </summary>
            public static SPMS2CRS.VenueChannelRatesStruct Map(VenueChannelRatesStruct pVenueChannelRatesStruct)
            {
                return new SPMS2CRS.VenueChannelRatesStruct()
                {
                    ChannelID = pVenueChannelRatesStruct.ChannelID,
                    RateCode = pVenueChannelRatesStruct.RateCode,
                    RateName = pVenueChannelRatesStruct.RateName,
                    RateNameID = pVenueChannelRatesStruct.RateNameID,
                    VenueID = pVenueChannelRatesStruct.VenueID
                };
            }
        }

        /// <summary>
        /// CurrencySymbol is not read from the source here but recomputed through the
        /// CurrencyNumber setter inside the initializer, so a source number of 0 or less leaves
        /// "R". A null argument throws NullReferenceException.
        /// </summary>
        public static SdlVenueChannel Map(SPMS2CRS.SdlVenueChannel pVenueChannel)
        {
            SdlVenueChannel oResult = new SdlVenueChannel()
            {
                AcceptedContract = pVenueChannel.AcceptedContract,
                ChannelID = pVenueChannel.ChannelID,
                CommAmount = pVenueChannel.CommAmount,
                CommissionPerc = pVenueChannel.CommissionPerc,
                CommMonthly = pVenueChannel.CommMonthly,
                CurrencyNumber = pVenueChannel.CurrencyNumber,
                DepositPerc = pVenueChannel.DepositPerc,
                FacebookPageID = pVenueChannel.FacebookPageID,
                IncludedPriceText = pVenueChannel.IncludedPriceText,
                IncludedPriceText2 = pVenueChannel.IncludedPriceText2,
                IncludedPriceText3 = pVenueChannel.IncludedPriceText3,
                IncludedPriceText4 = pVenueChannel.IncludedPriceText4,
                IntegratorID = pVenueChannel.IntegratorID,
                RateName = pVenueChannel.RateName,
                RateName2 = pVenueChannel.RateName2,
                RateName3 = pVenueChannel.RateName3,
                RateName4 = pVenueChannel.RateName4,
                RateNameID = pVenueChannel.RateNameID,
                RateNameID2 = pVenueChannel.RateNameID2,
                RateNameID3 = pVenueChannel.RateNameID3,
                RateNameID4 = pVenueChannel.RateNameID4,
                SaveComms = pVenueChannel.SaveComms,
                SpecialsApply = pVenueChannel.SpecialsApply,
                SpecialsApply2 = pVenueChannel.SpecialsApply2,
                SpecialsApply3 = pVenueChannel.SpecialsApply3,
                SpecialsApply4 = pVenueChannel.SpecialsApply4,
                VenueID = pVenueChannel.VenueID,
                SMSGuest = pVenueChannel.SMSGuest,
                SMSVenue = pVenueChannel.SMSVenue,
                EmailGuest = pVenueChannel.EmailGuest,
                EmailVenue = pVenueChannel.EmailVenue,
                MobileNo = pVenueChannel.MobileNo,
                Emails = pVenueChannel.Emails
            };
            // Created before the check, so the result never has a null Rates list, even when the
            // source list is null or empty.
            oResult.Rates = new List<VenueChannelRatesStruct>();
            // The loop runs only when ListIsNullOrEmpty returns false for the source list, and
            // entries keep their order.
            if (!SdlUtils.SdlCache.ListIsNullOrEmpty(pVenueChannel.Rates))
            {
                for (int i = 0; i < pVenueChannel.Rates.Count; i++)
                {
                    // The element type here is SPMS2CRS.VenueChannelRatesStruct, so the struct
                    // overload that returns the local struct is used.
                    oResult.Rates.Add(VenueChannelRatesStruct.Map(pVenueChannel.Rates[i]));
                }
            }
            return oResult;
        }

        /// <summary>
        /// Unlike the other direction, this copies both CurrencySymbol and CurrencyNumber, writing
        /// the symbol first. A null argument throws NullReferenceException at the first property
        /// read.
        /// </summary>
        public static SPMS2CRS.SdlVenueChannel Map(SdlVenueChannel pVenueChannel)
        {
            SPMS2CRS.SdlVenueChannel oResult = new SPMS2CRS.SdlVenueChannel()
            {
                AcceptedContract = pVenueChannel.AcceptedContract,
                ChannelID = pVenueChannel.ChannelID,
                CommAmount = pVenueChannel.CommAmount,
                CommissionPerc = pVenueChannel.CommissionPerc,
                CommMonthly = pVenueChannel.CommMonthly,
                CurrencySymbol = pVenueChannel.CurrencySymbol,
                CurrencyNumber = pVenueChannel.CurrencyNumber,
                DepositPerc = pVenueChannel.DepositPerc,
                FacebookPageID = pVenueChannel.FacebookPageID,
                IncludedPriceText = pVenueChannel.IncludedPriceText,
                IncludedPriceText2 = pVenueChannel.IncludedPriceText2,
                IncludedPriceText3 = pVenueChannel.IncludedPriceText3,
                IncludedPriceText4 = pVenueChannel.IncludedPriceText4,
                IntegratorID = pVenueChannel.IntegratorID,
                RateName = pVenueChannel.RateName,
                RateName2 = pVenueChannel.RateName2,
                RateName3 = pVenueChannel.RateName3,
                RateName4 = pVenueChannel.RateName4,
                RateNameID = pVenueChannel.RateNameID,
                RateNameID2 = pVenueChannel.RateNameID2,
                RateNameID3 = pVenueChannel.RateNameID3,
                RateNameID4 = pVenueChannel.RateNameID4,
                SaveComms = pVenueChannel.SaveComms,
                SpecialsApply = pVenueChannel.SpecialsApply,
                SpecialsApply2 = pVenueChannel.SpecialsApply2,
                SpecialsApply3 = pVenueChannel.SpecialsApply3,
                SpecialsApply4 = pVenueChannel.SpecialsApply4,
                VenueID = pVenueChannel.VenueID,
                SMSGuest = pVenueChannel.SMSGuest,
                SMSVenue = pVenueChannel.SMSVenue,
                EmailGuest = pVenueChannel.EmailGuest,
                EmailVenue = pVenueChannel.EmailVenue,
                MobileNo = pVenueChannel.MobileNo,
                Emails = pVenueChannel.Emails
            };
            // Always a new list, so the SPMS2CRS object gets an empty list rather than null when
            // this instance has no rates.
            oResult.Rates = new List<SPMS2CRS.VenueChannelRatesStruct>();
            if (!SdlUtils.SdlCache.ListIsNullOrEmpty(pVenueChannel.Rates))
            {
                for (int i = 0; i < pVenueChannel.Rates.Count; i++)
                {
                    // The element here is the local struct, so the overload returning
                    // SPMS2CRS.VenueChannelRatesStruct is chosen.
                    oResult.Rates.Add(VenueChannelRatesStruct.Map(pVenueChannel.Rates[i]));
                }
            }
            return oResult;
        }
    }
}
