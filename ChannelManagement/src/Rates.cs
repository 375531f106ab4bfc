/*
 * Sends rate data for one venue and channel to the PMS2WEB service and reads rate rules back for
 * display. A Rates instance captures the venue, channel, optional channel property and the
 * matching VenueChannelInfo at construction, and its instance methods use them to list selectable
 * rates, upload rate names and monthly rate tables, and create package extra products before a
 * package rate is sent. UploadVenueChannelRates clears the channel's stored rates, then per
 * selected rate calls UploadRate, which sends the name before the month tables, and then sends a
 * ChannelManagerRateInfo record. The static members handle rate rules: UploadRateRules splits each
 * active rule into weekday runs tagged with a shared Guid, GetUploadedRateRules regroups stored
 * rules by that Guid, and DeActivateRateRules deletes them. Payloads travel as BinaryFormatter
 * byte arrays, and replies are read with HubTypesBinder.Instance.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using SBase;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using SdlUtils;
using SdlUtils.Enums;
using SdlUtils.Structs;

namespace ChannelManagement
{
    /// <summary>
    /// Instance state is fixed at construction; the static rate-rule members use only their
    /// parameters and SdlCache.
    /// </summary>
    public class Rates
    {
        /// <summary>
        /// Display row built by GetUploadedRateRules for one group of stored rules: Value is
        /// already formatted text, the dates span the whole group, and an empty WeekDays list means
        /// either a single-rule group or a group covering all seven days.
        /// </summary>
        public class UploadedRateRule
        {
            public int RateRuleID;
            public int RuleType;
            public string RuleText;
            public string Value;
            public DateTime FromDate;
            public DateTime ToDate;
            public DateTime DateCreated;
            public int PublicRateID;
            public int CompanyRateID;
            public bool IsActive;
            /// <summary>
            /// Shared by every run split from one rule; Guid.Empty marks a rule that was stored as
            /// a single range.
            /// </summary>
            public Guid Guid;
            public List<string> WeekDays;
        }

        /// <summary>
        /// Input for UploadRateRules: one product type and seven fixed rule slots, each sent only
        /// when its Active flag is set. A negative ProductTypeID makes UploadRateRules copy each
        /// rule to every room type linked to the rule's public rate.
        /// </summary>
        public class RateRules
        {
            public int ProductTypeID;
            public RateRuleValues CloseRoom;
            public RateRuleValues MinLengthOfStay;
            public RateRuleValues MaxLengthOfStay;
            public RateRuleValues ClosedOnArrival;
            public RateRuleValues ClosedOnDeparture;
            public RateRuleValues MinAdvance;
            public RateRuleValues MaxAdvance;
        }

        /// <summary>
        /// RuleType must hold a SPMS2CRS.SdlDB.RateRuleType value because ToRateRule casts it
        /// directly; Advance becomes the rule's OffsetType, a unit code such as H or D that
        /// getOffsetTypeString later turns into text.
        /// </summary>
        public class RateRuleValues
        {
            public int RuleType;
            public bool Active;
            public int Value;
            public DateTime FromDate;
            public DateTime ToDate;
            public string Advance;
            public int PublicRateID;
            public int CompanyRateID;
            /// <summary>
            /// Must be set: UploadRateRules reads these flags for every active rule.
            /// </summary>
            public RateRuleWeekDays WeekDays;

            /// <summary>
            /// The dates are parameters rather than FromDate and ToDate so UploadRateRules can emit
            /// one record per weekday run; Guid is left for the caller to set when runs belong
            /// together.
            /// </summary>
            public SPMS2CRS.RateRule ToRateRule(int pVenueID, int pChannelID, int pProductTypeID, DateTime pFromDate, DateTime pToDate)
            {
                return new SPMS2CRS.RateRule
                {
                    VenueID = pVenueID,
                    ChannelID = pChannelID,
                    ProductTypeID = pProductTypeID,
                    PublicRateID = PublicRateID,
                    CompanyRateID = CompanyRateID,
                    FromDate = pFromDate,
                    ToDate = pToDate,
                    Type = (SPMS2CRS.SdlDB.RateRuleType)RuleType,
                    OffsetType = Advance,
                    Value = Value,
                    IsActive = Active
                };
            }
        }

        /// <summary>
        /// All flags false means the rule covers its whole date range in one record; any true flag
        /// makes UploadRateRules split the range into runs of consecutive selected days.
        /// </summary>
        public class RateRuleWeekDays
        {
            public bool Monday;
            public bool Tuesday;
            public bool Wednesday;
            public bool Thursday;
            public bool Friday;
            public bool Saturday;
            public bool Sunday;
        }

        /// <summary>
        /// Venue channel entry for mChannelID; FirstOrDefault leaves the type's default when the
        /// venue has no such channel. Instance methods read its mChannel and mVenueChannel members.
        /// </summary>
        private SPMS2CRS.VenueChannelInfo mVenueChannelInfo;
        private int mVenueID;
        private int mChannelID;
        /// <summary>
        /// -1 unless the caller passes a property; it is forwarded to RemoveChannelManagementRates2
        /// and written into each ChannelManagerRateInfo.
        /// </summary>
        private int mChannelPropertyID;

        public Rates(int pVenueID, int pChannelID, int pChannelPropertyID = -1)
        {
            // The venue's channels are searched once here, and the instance keeps the entry found
            // rather than looking it up again later.
            mVenueChannelInfo = VenueChannels.GetVenueChannels(pVenueID).FirstOrDefault(C => C.mChannel.ChannelID == pChannelID);
            mVenueID = pVenueID;
            mChannelID = pChannelID;
            mChannelPropertyID = pChannelPropertyID;
        }

        public List<ComboStruct> GetChannelRateSelection()
        {
            // The result always starts with a "<None>" entry whose ID is -2, followed by
            // qualifying rate names in cache order.
            List<ComboStruct> retVal = new List<ComboStruct>();

            // Add None "Option"
            retVal.Add(new ComboStruct { ID = -2, Text = "<None>" });
            // Go through Rate Names:
            if (SdlCache.RateNames != null)
            {
                foreach (SdhRateName mCRateName in SdlCache.RateNames)
                {
                    // A rate name is offered only if active, not ID 1 and not charged monthly;
                    // conference-only rates are dropped if either the flag or the SdhRateNames
                    // check says so.
                    if (mCRateName.IsActive && mCRateName.RateNameID != 1 && !mCRateName.IsChargeMonthlyRate)
                    {
                        // Package validity depends on whether this channel is an own-website
                        // channel, read from the entry found in the constructor.
                        if (mCRateName.IsPackage && !SdhRateNames.IsValidChannelPackage(mCRateName.RateNameID, mVenueChannelInfo.mChannel.OwnWebsiteChannel)) continue;
                        if (mCRateName.ConfOnlyRate || SdhRateNames.IsConfOnlyRate(mCRateName.RateNameID)) continue;
                        retVal.Add(new ComboStruct { ID = mCRateName.RateNameID, Text = mCRateName.Name });
                    }
                }
            }

            return retVal;
        }

        public List<RatesSetup> GetVenueChannelRates()
        {
            // Rows are named "Rate 1", "Rate 2" and so on by their position in the result, so the
            // names show order, not which rate a row holds.
            List<RatesSetup> retVal = new List<RatesSetup>();

            try
            {
                var publicRateID = -1;

                // Own-website channels list only stored rates for this channel with a positive
                // rate name ID and fetch each description from the service; other channels list
                // every stored rate with an empty description.
                if (mVenueChannelInfo.mChannel != null && mVenueChannelInfo.mVenueChannel != null && mVenueChannelInfo.mChannel.OwnWebsiteChannel)
                {
                    foreach (SPMS2CRS.VenueChannelRatesStruct mRate in mVenueChannelInfo.mVenueChannel.Rates)
                    {
                        if (mRate.ChannelID == mVenueChannelInfo.mChannel.ChannelID)
                        {
                            // Rates with ID zero or below are left out entirely here, whereas the
                            // other branch keeps them as -1 rows.
                            if (mRate.RateNameID > 0)
                            {
                                // For Drop Down
                                retVal.Add(new RatesSetup
                                {
                                    RateName = "Rate " + (retVal.Count + 1).ToString(),
                                    PublictRateID = mRate.RateNameID,
                                    IncludedPriceText = SdlCache.PMS2WEB.GetRateDescription(mVenueID, mVenueChannelInfo.mChannel.ChannelID, mRate.RateNameID)
                                });
                            }
                        }
                    }

                    // A placeholder "Rate 1" with ID -1 keeps the list non-empty when no usable
                    // rate is stored; UploadVenueChannelRates skips such rows.
                    if (retVal.Count == 0)
                    {
                        retVal.Add(new RatesSetup { RateName = "Rate 1", PublictRateID = -1, IncludedPriceText = "" });
                    }
                }
                else
                {
                    // Stored rates are listed only when the channel has some and is not
                    // ProjectsOnline, SDLS2 or HotelsOnlineAPI; otherwise one row defaults to the
                    // active venue's default reservation rate name.
                    if (mVenueChannelInfo.mChannel != null && mVenueChannelInfo.mVenueChannel != null && (!SdlCache.ListIsNullOrEmpty(mVenueChannelInfo.mVenueChannel.Rates)) && mVenueChannelInfo.mChannel.ChannelID != (int)ChannelID.ProjectsOnline && mVenueChannelInfo.mChannel.ChannelID != (int)ChannelID.SDLS2 && mVenueChannelInfo.mChannel.ChannelID != (int)ChannelID.HotelsOnlineAPI)
                    {
                        foreach (SPMS2CRS.VenueChannelRatesStruct mRate in mVenueChannelInfo.mVenueChannel.Rates)
                        {
                            // Example: stored IDs 7, 0 and 12 become Rate 1 = 7, Rate 2 = -1 and
                            // Rate 3 = 12.
                            publicRateID = mRate.RateNameID <= 0 ? -1 : mRate.RateNameID;

                            retVal.Add(new RatesSetup
                            {
                                RateName = "Rate " + (retVal.Count + 1).ToString(),
                                PublictRateID = publicRateID,
                                IncludedPriceText = string.Empty
                            });
                        }
                    }
                    else
                        retVal.Add(new RatesSetup { RateName = "Rate 1", PublictRateID = SdlCache.ActiveVenue.DefaultReservationRateNameID, IncludedPriceText = string.Empty });
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                // Errors are logged and rethrown wrapped, so callers receive an exception rather
                // than a partial list.
                throw new Exception("Could not Get Venue Channel Rates", ex);
            }

            return retVal;
        }

        public ResponseStruct UploadVenueChannelRates(List<RatesSetup> pRatesSetup, int pActiveUserID)
        {
            // Starts as success; a failed package check replaces it with its own message, and a
            // failed upload replaces it with a generic message at the end.
            ResponseStruct retVal = new ResponseStruct { Result = true, MessageText = "Channel Rates uploaded successfully." };

            try
            {
                int rateID;
                string rateName;
                string includedPriceText;
                bool isPackage;
                // Tracks whether every rate uploaded; kept apart from retVal so the final check
                // can tell an upload failure from a package-check failure that already set its own
                // message.
                bool rateRetVal = true;
                // Rate IDs already sent, so a rate chosen in several rows is uploaded once.
                List<int> uploadedRateIDs = new List<int>();

                // For channels that are not own-website channels processing stops at the first
                // failure; the own-website branch below tries every rate and only records
                // failures.
                if (!mVenueChannelInfo.mChannel.OwnWebsiteChannel)
                {
                    // Stored rates for this channel, venue and property are removed first, and the
                    // loop then adds back only the selected ones.
                    SdlCache.PMS2WEB.RemoveChannelManagementRates2(mChannelID, mVenueID, mChannelPropertyID);
                    for (int i = 0; i < pRatesSetup.Count; i++)
                    {
                        rateID = Convert.ToInt32(pRatesSetup[i].PublictRateID);
                        // Rows with ID -1, such as placeholders from GetVenueChannelRates, are
                        // skipped without counting as a failure.
                        if (rateID == -1) continue;

                        // Name, description and package flag come from the local rate name tables,
                        // not from the row.
                        rateName = SdhRateNames.GetRateName(rateID);
                        includedPriceText = SdhRateNames.getRateDescription(rateID);
                        isPackage = SdlCache.GetRateIsPackage(rateID);

                        // Package rates must pass the integrator extra-product checks first; a
                        // failed check returns its message at once, after any earlier rows were
                        // already sent.
                        if (isPackage)
                        {
                            doIntegratorChannelsUploadChecks(rateID, ref retVal);
                            if (!retVal.Result) return retVal;
                        }

                        bool rateRetValue = false;
                        // A repeated rate ID counts as uploaded without being sent again, yet its
                        // ChannelManagerRateInfo is still sent for this row.
                        if (!uploadedRateIDs.Contains(rateID))
                        {
                            uploadedRateIDs.Add(rateID);
                            rateRetValue = UploadRate(rateID);
                        }
                        else
                        {
                            rateRetValue = true;
                        }

                        if (rateRetValue)
                        {
                            // The info record ties the rate to this channel and property and
                            // carries the venue channel's currency number and symbol, the package
                            // flags and the looked-up name and description.
                            SPMS2CRS.SdlVenueChannel.ChannelManagerRateInfo rateInfo = new SPMS2CRS.SdlVenueChannel.ChannelManagerRateInfo
                            {
                                ChannelID = mChannelID,
                                ChannelPropertyID = mChannelPropertyID,
                                CurrencySymbol = SdlCache.CurrencyCodes.GetSymbol(mVenueChannelInfo.mVenueChannel.CurrencyNumber),
                                CurrencyNumber = mVenueChannelInfo.mVenueChannel.CurrencyNumber,
                                IsPackage = isPackage,
                                IsPackageInclusive = SdhRateNames.IsPackageInclusive(rateID),
                                RateDesc = includedPriceText,
                                RateName = rateName,
                                RateNameID = rateID,
                                VenueID = mVenueID
                            };

                            // Each info record is serialised and sent by its own call.
                            byte[] toSend;
                            using (MemoryStream stream = new MemoryStream())
                            {
                                BinaryFormatter bin = new BinaryFormatter();
                                bin.Serialize(stream, rateInfo);
                                toSend = stream.ToArray();
                            }

                            // A failed info update stops the loop, so later rows are not processed
                            // and rate codes are not cleared.
                            if (SdlCache.PMS2WEB.UpdateChannelManagerRateInfo2(toSend) == false)
                            {
                                rateRetVal = false;
                                break;
                            }
                        }
                        else
                        {
                            rateRetVal = false;
                            break;
                        }
                    }
                    // Rate codes for the channel are cleared only when every row succeeded.
                    if (rateRetVal)
                    {
                        SdlCache.PMS2WEB.RemoveChannelManagementRateCodes(mChannelID, mVenueID);
                    }
                }
                else
                {
                    // In this own-website branch, rows with a negative ID or a repeated ID are
                    // skipped before any work, so duplicates get neither an upload nor an info
                    // record.
                    SdlCache.PMS2WEB.RemoveChannelManagementRates2(mChannelID, mVenueID, mChannelPropertyID);

                    foreach (RatesSetup rateSetup in pRatesSetup)
                    {
                        rateID = Convert.ToInt32(rateSetup.PublictRateID);
                        if (rateID < 0 || uploadedRateIDs.Contains(rateID)) continue;

                        uploadedRateIDs.Add(rateID);
                        includedPriceText = rateSetup.IncludedPriceText;
                        isPackage = SdlCache.GetRateIsPackage(rateID);
                        // A non-package rate with no typed description falls back to the stored
                        // rate description; a package rate keeps the typed text, which must then
                        // be non-empty.
                        includedPriceText = isPackage == false && string.IsNullOrEmpty(includedPriceText) ? SdhRateNames.getRateDescription(rateID) : includedPriceText;
                        rateName = SdhRateNames.GetRateName(rateID);

                        if (isPackage)
                        {
                            if (string.IsNullOrEmpty(includedPriceText))
                            {
                                retVal = new ResponseStruct { Result = false, MessageText = "Please Include a Description for 'Included in public rate' when a Package Rate is Selected, " + rateName + "." };
                                return retVal;
                            }

                            // The own-website package check verifies and uploads the package's
                            // extra products; a failure returns immediately with its message.
                            doOwnWebsiteUploadChecks(rateID, ref retVal); if (!retVal.Result) return retVal;
                        }

                        // UploadRate sends the rate name and the current and later months; on
                        // false only rateRetVal is cleared and the loop continues.
                        if (UploadRate(rateID))
                        {
                            SPMS2CRS.SdlVenueChannel.ChannelManagerRateInfo rateInfo = new SPMS2CRS.SdlVenueChannel.ChannelManagerRateInfo
                            {
                                ChannelID = mChannelID,
                                ChannelPropertyID = mChannelPropertyID,
                                CurrencySymbol = SdlCache.CurrencyCodes.GetSymbol(mVenueChannelInfo.mVenueChannel.CurrencyNumber),
                                CurrencyNumber = mVenueChannelInfo.mVenueChannel.CurrencyNumber,
                                IsPackage = isPackage,
                                IsPackageInclusive = SdhRateNames.IsPackageInclusive(rateID),
                                RateDesc = includedPriceText,
                                RateName = rateName,
                                RateNameID = rateID,
                                VenueID = mVenueID
                            };

                            byte[] toSend;
                            using (MemoryStream stream = new MemoryStream())
                            {
                                BinaryFormatter bin = new BinaryFormatter();
                                bin.Serialize(stream, rateInfo);
                                toSend = stream.ToArray();
                            }

                            // An info failure only clears rateRetVal; the remaining rates are
                            // still processed.
                            if (!SdlCache.PMS2WEB.UpdateChannelManagerRateInfo2(toSend))
                            {
                                rateRetVal = false;
                            }
                        }
                        else
                        {
                            rateRetVal = false;
                        }
                    }
                }

                // The activity entry is written only when all rates succeeded; the generic failure
                // replaces the success text only if no more specific failure was already set.
                if (rateRetVal)
                {
                    SdlActivityLog.AddActivity("User successfully uploaded channel rates.", ActivityCategory.Update, -1, pActiveUserID);
                }
                else if (retVal.Result) retVal = new ResponseStruct { Result = false, MessageText = "Could not upload channel rates, please try again." };
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                // Any exception is logged and rethrown wrapped, so callers do not get a
                // ResponseStruct in that case.
                throw new Exception("Could not upload channel rates", ex);
            }
            return retVal;
        }

        public ResponseStruct UploadRateInfo(int pRateNameID, bool pOwnWebsiteChannel, int pActiveUserID, string pRateChannels)
        {
            // Non-positive IDs are rejected before any service call.
            if (pRateNameID <= 0)
            {
                return new ResponseStruct { Result = false, MessageText = "Channel Rates upload failed." };
            }

            ResponseStruct retVal = new ResponseStruct { Result = true, MessageText = "Channel Rates uploaded successfully." };
            
            // The rate's channels are checked against two service lookups: channels from the
            // lookup with false gate the integrator package checks and those from the lookup with
            // true gate the own-website package checks. Example: "3, 5" trims to "3" and "5"; if
            // the first lookup returns "5", the integrator checks run.
            string[] serverRateChannels = SdlCache.PMS2WEB.GetRatesLinkedToChannel(false, SdlCache.ActiveVenue.VenueID, pRateChannels);
            // Trimming lets entries written with a space after the comma still match the service's
            // strings.
            List<string> pRateChannelList = formatRateChannels(pRateChannels.Split(',').ToList()); 
            // The package flag is read once and used for both checks.
            bool isPackage = SdlCache.GetRateIsPackage(pRateNameID);

            if (pRateChannelList.Intersect(serverRateChannels).Any())
            {
                if (isPackage)
                {
                    doIntegratorChannelsUploadChecks(pRateNameID, ref retVal);
                    if (!retVal.Result) return retVal;
                }
            }
            string[] serverOWRateChannels = SdlCache.PMS2WEB.GetRatesLinkedToChannel(true, SdlCache.ActiveVenue.VenueID, pRateChannels);
            if (pRateChannelList.Intersect(serverOWRateChannels).Any())
            {
                if (isPackage)
                {
                    doOwnWebsiteUploadChecks(pRateNameID, ref retVal);
                    if (!retVal.Result) return retVal;
                }
            }
            
            try
            {
                int i = 0;

                List<SdhMonthRates> rateCollection = new List<SdhMonthRates>();

                // Only saved months from the current month onward are loaded. Example: with the
                // current month 3, saved months 2 and 4 of this year yield only month 4, and every
                // month of later years is kept.
                List<DateTime> dateCollection = SdhMonthRates.GetAccomSavedDates(pRateNameID);
                for (int j = 0; j < dateCollection.Count; j++)
                {
                    //Don't need to upload entire range of rates all times, see if we have a curr Date range
                    if (dateCollection[j].Year > DateTime.Now.Year
                        || (dateCollection[j].Year == DateTime.Now.Year && dateCollection[j].Month >= DateTime.Now.Month))
                        rateCollection.Add(new SdhMonthRates(dateCollection[j].Month, dateCollection[j].Year, pRateNameID));
                }

                if (rateCollection != null)
                {
                    foreach (SdhMonthRates monthRateCol in rateCollection)
                    {
                        if (monthRateCol.mRateVals != null)
                        {
                            // The same year and month test is repeated on the first loaded row;
                            // mRateVals must be null or non-empty because index 0 is read.
                            if (monthRateCol.mRateVals[0].mYear > DateTime.Now.Year ||
                                (monthRateCol.mRateVals[0].mYear == DateTime.Now.Year && monthRateCol.mRateVals[0].mMonth >= DateTime.Now.Month)
                                )
                            {
                                SPMS2CRS.SdhRate mSendCRates = new SPMS2CRS.SdhRate();

                                SPMS2CRS.SdhRate.RateValues tSendCrate;
                                List<SPMS2CRS.SdhRate.RateValues> tSendSdlRateVal = new List<SPMS2CRS.SdhRate.RateValues>();

                                for (int j = 0; j < monthRateCol.mRateVals.Count; j++)
                                {
                                    // Rows sent are all package rows plus non-package rows with a
                                    // product ID of zero or below; product rows of non-package
                                    // rates are left out.
                                    if (monthRateCol.mRateVals[j].mIsPackage || (!monthRateCol.mRateVals[j].mIsPackage && monthRateCol.mRateVals[j].mProductID <= 0))
                                    {
                                        //Shuffle the rates around (So we don't send uneeded rates)
                                        bool Adu = false;
                                        // The three flags choose which price groups are copied:
                                        // Adu the adult and child arrays, Unit the unit array, PP
                                        // the per-person arrays. Arrays of groups not copied stay
                                        // zero-filled at their full length.
                                        bool Unit = false;
                                        bool PP = false;
                                        // With no channel all groups are sent; own-website
                                        // channels send the adult group only for rows with a
                                        // positive product type, and other channels send the unit
                                        // group only for such rows. Example: a row with product
                                        // type 0 on another channel sends adult and per-person
                                        // prices but a zeroed unit array.
                                        if(mChannelID <= 0)
                                        {
                                            Adu = Unit = PP = true;
                                        }
                                        else if (pOwnWebsiteChannel)
                                        {
                                            Adu = monthRateCol.mRateVals[j].mProductTypeID > 0;
                                            Unit = PP = true;
                                        }
                                        else
                                        {
                                            Unit = monthRateCol.mRateVals[j].mProductTypeID > 0;
                                            Adu = PP = true;
                                        }

                                        tSendCrate = new SPMS2CRS.SdhRate.RateValues();

                                        tSendCrate.mMonthRateID = monthRateCol.mRateVals[j].mMonthRateID;
                                        tSendCrate.mProductID = monthRateCol.mRateVals[j].mProductID;
                                        tSendCrate.mProductTypeID = monthRateCol.mRateVals[j].mProductTypeID;
                                        tSendCrate.mVenueID = monthRateCol.mRateVals[j].mVenueID;
                                        tSendCrate.mMonth = monthRateCol.mRateVals[j].mMonth;
                                        tSendCrate.mYear = monthRateCol.mRateVals[j].mYear;
                                        tSendCrate.mRateType = monthRateCol.mRateVals[j].mRateType;
                                        tSendCrate.mRateNameID = monthRateCol.mRateVals[j].mRateNameID;
                                        tSendCrate.mIsActive = monthRateCol.mRateVals[j].mIsActive;
                                        tSendCrate.mIsPackage = monthRateCol.mRateVals[j].mIsPackage;
                                        // Each target array takes the length of its source list,
                                        // and the copy loops below write the first 31 entries, so
                                        // every source list must hold at least 31 values or an
                                        // index exception reaches the catch.
                                        tSendCrate.mSingle = new decimal[monthRateCol.mRateVals[j].mAdult1.Count];
                                        tSendCrate.mSharing = new decimal[monthRateCol.mRateVals[j].mAdult2.Count];
                                        tSendCrate.mExtraAdult = new decimal[monthRateCol.mRateVals[j].mAdult3.Count];
                                        tSendCrate.mAdult4 = new decimal[monthRateCol.mRateVals[j].mAdult4.Count];
                                        tSendCrate.mAdult5 = new decimal[monthRateCol.mRateVals[j].mAdult5.Count];
                                        tSendCrate.mAdult6 = new decimal[monthRateCol.mRateVals[j].mAdult6.Count];
                                        tSendCrate.mAdult7 = new decimal[monthRateCol.mRateVals[j].mAdult7.Count];
                                        tSendCrate.mAdult8 = new decimal[monthRateCol.mRateVals[j].mAdult8.Count];
                                        tSendCrate.mAdult9p = new decimal[monthRateCol.mRateVals[j].mAdult9p.Count];
                                        tSendCrate.mChild1 = new decimal[monthRateCol.mRateVals[j].mChild1.Count];
                                        tSendCrate.mChild2 = new decimal[monthRateCol.mRateVals[j].mChild2.Count];
                                        tSendCrate.mChild3 = new decimal[monthRateCol.mRateVals[j].mChild3.Count];
                                        tSendCrate.mUnit = new decimal[monthRateCol.mRateVals[j].mUnit.Count];
                                        tSendCrate.mAdultpp = new decimal[monthRateCol.mRateVals[j].mAdultpp.Count];
                                        tSendCrate.mChild1pp = new decimal[monthRateCol.mRateVals[j].mChild1pp.Count];
                                        tSendCrate.mChild2pp = new decimal[monthRateCol.mRateVals[j].mChild2pp.Count];
                                        tSendCrate.mChild3pp = new decimal[monthRateCol.mRateVals[j].mChild3pp.Count];
                                        tSendCrate.mQuantity = new int[monthRateCol.mRateVals[j].mQuantity.Count];

                                        if (Adu)
                                        {
                                            // Copies the first 31 values of each adult and child
                                            // list into the matching arrays.
                                            for (i = 0; i < 31; i++)
                                            {
                                                tSendCrate.mSingle[i] = monthRateCol.mRateVals[j].mAdult1[i];
                                            }
                                            for (i = 0; i < 31; i++)
                                            {
                                                tSendCrate.mSharing[i] = monthRateCol.mRateVals[j].mAdult2[i];
                                            }
                                            for (i = 0; i < 31; i++)
                                            {
                                                tSendCrate.mExtraAdult[i] = monthRateCol.mRateVals[j].mAdult3[i];
                                            }
                                            for (i = 0; i < 31; i++)
                                            {
                                                tSendCrate.mAdult4[i] = monthRateCol.mRateVals[j].mAdult4[i];
                                            }
                                            for (i = 0; i < 31; i++)
                                            {
                                                tSendCrate.mAdult5[i] = monthRateCol.mRateVals[j].mAdult5[i];
                                            }
                                            for (i = 0; i < 31; i++)
                                            {
                                                tSendCrate.mAdult6[i] = monthRateCol.mRateVals[j].mAdult6[i];
                                            }
                                            for (i = 0; i < 31; i++)
                                            {
                                                tSendCrate.mAdult7[i] = monthRateCol.mRateVals[j].mAdult7[i];
                                            }
                                            for (i = 0; i < 31; i++)
                                            {
                                                tSendCrate.mAdult8[i] = monthRateCol.mRateVals[j].mAdult8[i];
                                            }
                                            for (i = 0; i < 31; i++)
                                            {
                                                tSendCrate.mAdult9p[i] = monthRateCol.mRateVals[j].mAdult9p[i];
                                            }
                                            for (i = 0; i < 31; i++)
                                            {
                                                tSendCrate.mChild1[i] = monthRateCol.mRateVals[j].mChild1[i];
                                            }
                                            for (i = 0; i < 31; i++)
                                            {
                                                tSendCrate.mChild2[i] = monthRateCol.mRateVals[j].mChild2[i];
                                            }
                                            for (i = 0; i < 31; i++)
                                            {
                                                tSendCrate.mChild3[i] = monthRateCol.mRateVals[j].mChild3[i];
                                            }
                                        }

                                        // The unit prices are copied only when the Unit flag is
                                        // set.
                                        if (Unit)
                                        {
                                            for (i = 0; i < 31; i++)
                                            {
                                                tSendCrate.mUnit[i] = monthRateCol.mRateVals[j].mUnit[i];
                                            }
                                        }

                                        // The four per-person arrays are copied only when the PP
                                        // flag is set.
                                        if (PP)
                                        {
                                            for (i = 0; i < 31; i++)
                                            {
                                                tSendCrate.mAdultpp[i] = monthRateCol.mRateVals[j].mAdultpp[i];
                                            }
                                            for (i = 0; i < 31; i++)
                                            {
                                                tSendCrate.mChild1pp[i] = monthRateCol.mRateVals[j].mChild1pp[i];
                                            }
                                            for (i = 0; i < 31; i++)
                                            {
                                                tSendCrate.mChild2pp[i] = monthRateCol.mRateVals[j].mChild2pp[i];
                                            }
                                            for (i = 0; i < 31; i++)
                                            {
                                                tSendCrate.mChild3pp[i] = monthRateCol.mRateVals[j].mChild3pp[i];
                                            }
                                        }

                                        // Quantities are copied for every row sent, whatever the
                                        // flags.
                                        for (i = 0; i < 31; i++)
                                        {
                                            tSendCrate.mQuantity[i] = monthRateCol.mRateVals[j].mQuantity[i];
                                        }

                                        tSendSdlRateVal.Add(tSendCrate);
                                    }
                                }

                                // One SdhRate holding every kept row of one month is sent per
                                // call.
                                mSendCRates.mRateVals = tSendSdlRateVal.ToArray();

                                //Pretty Long Winded way to take our SdhRate and turn it to Binary Data for sending
                                byte[] toSend;
                                using (MemoryStream streamCrates = new MemoryStream())
                                {
                                    BinaryFormatter bin = new BinaryFormatter();
                                    bin.Serialize(streamCrates, mSendCRates);
                                    toSend = streamCrates.ToArray();
                                }

                                // The first month that fails stops the loop with a failure
                                // response; months already sent stay sent.
                                if (!SdlCache.PMS2WEB.UploadRateInfo(toSend))
                                {
                                    retVal = new ResponseStruct { Result = false, MessageText = "Channel Rates upload failed." };
                                    break;
                                }

                                // Each successful month resets the response to success.
                                retVal = new ResponseStruct { Result = true, MessageText = "Channel Rates uploaded successfully." };
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and rethrown wrapped, so no activity entry is written in
                // that case.
                retVal.Result = false;
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw new Exception("Could not upload channel rates", ex);
            }

            // The activity entry is written after the month loop, naming the rate and, when
            // mChannelID is positive, the channel.
            string rateName = SdhRateNames.GetRateName(pRateNameID);
            var channel = string.Empty;
            if (mChannelID > 0)
            {
                // Casting to the ChannelID enum gives its member name, or the number as text when
                // no member has that value.
                channel = ((ChannelID)(mChannelID)).ToString();
            }


            SdlActivityLog.AddActivity("User successfully uploaded channel rates - " + rateName + " to : " + channel, ActivityCategory.Update, -1, pActiveUserID);
            return retVal;
        }

        /// <summary>
        /// Checks a package rate for integrator channels and makes sure each of its extra products
        /// exists in the channel's package categories. Findings are reported through resp, which is
        /// replaced only when something goes wrong.
        /// </summary>
        private void doIntegratorChannelsUploadChecks(int pRateNameID, ref ResponseStruct resp)
        {
            SdhMonthRates packageRates = new SdhMonthRates();
            // The package's products are taken from the current month's rates.
            packageRates.Load(pRateNameID, DateTime.Now.Month, DateTime.Now.Year);

            List<int> pProducts = new List<int>();
            if (packageRates.mRateVals != null)
            {
                foreach (SdhMonthRates.kRateVals rateVal in packageRates.mRateVals)
                {
                    // Rows with a product ID of zero or above are extras; any extra priced
                    // PER_UNIT fails the check immediately.
                    if (rateVal.mProductID >= 0)
                    {
                        if (rateVal.mRateType == (int)RateTypeConsts.PER_UNIT)
                        {
                            resp = new ResponseStruct { Result = false, MessageText = "Package rate selected has an invalid rate for the Extra product, " + SdhProducts.GetProductDescription(rateVal.mProductID) + ".\nRates for the extras must be a Per Person or Sliding rate." };
                            return;
                        }
                        pProducts.Add(rateVal.mProductID);
                    }
                }

                // At most four extras are allowed here, while GetPackageProducts allows ten for
                // own-website channels.
                if (pProducts.Count > 4)
                {
                    resp = new ResponseStruct { Result = false, MessageText = "Maximum 4 extra products per package permitted.\nPlease correct." };
                    return;
                }

                if (pProducts.Count > 0)
                {
                    SdhProduct pmsProduct;

                    int productCategoryID = -1;
                    int productCategoryIDTaxed = -1;

                    // Both category IDs start at -1, so both categories are looked up by name and
                    // created when missing.
                    ResponseStruct retval = createCRSPackageCategories(ref productCategoryID, ref productCategoryIDTaxed, mChannelID);
                    if (!retval.Result)
                    {
                        resp = retval;
                    }

                    // The service's existing products are loaded once and matched against every
                    // extra below.
                    SPMS2CRS.SdlProduct[] crsProds = Products.LoadProductsFromWeb(mVenueID);
                    bool uploadProd = false;
                    bool isTaxed = false;

                    foreach (int prodID in pProducts)
                    {
                        pmsProduct = SdhProducts.GetProduct(prodID);
                        // Only active non-accommodation products whose stored ID matches the
                        // requested one are handled; others are skipped without a message.
                        if (pmsProduct != null && SdlCache.IsNonAccommodation(pmsProduct.ProductID) && pmsProduct.IsActive && pmsProduct.ProductID == prodID)
                        {
                            List<int> taxIDs = SdhTaxes.GetTaxIDs(pmsProduct.ProductTypeID);
                            if (taxIDs != null)
                            {
                                // A product counts as taxed when its product type has any tax IDs,
                                // which picks the taxed category.
                                isTaxed = taxIDs.Count > 0;
                            }

                            int prodCatID = isTaxed ? productCategoryIDTaxed : productCategoryID;

                            // Within the chosen category a match is found first by PMSProductID,
                            // then by identical Code and Description. A match with different
                            // details is updated by passing its ProductID; an identical match
                            // needs no upload; no match uploads a new product with ID -1. Example:
                            // same PMS ID but a changed description updates that existing product.
                            uploadProd = true;
                            int prodIDToCRS = -1;
                            if (crsProds != null)
                            {
                                foreach (SPMS2CRS.SdlProduct crsProd in crsProds)
                                {
                                    if (crsProd.ProductTypeID == prodCatID)
                                    {
                                        if (pmsProduct.ProductID == crsProd.PMSProductID)
                                        {
                                            // ChargeOnArrival comes from the product's meal
                                            // category in the cache and counts as false when the
                                            // product has no meal category or the category is not
                                            // found.
                                            bool ChargeOnAr = false;
                                            if (pmsProduct.MealCategoryID > 0)
                                            {
                                                SdlMealCategory pmsMC = SdlCache.MealCategories.Find(delegate (SdlMealCategory M) { return M.MealCategoryID == pmsProduct.MealCategoryID; });
                                                if (pmsMC != null) ChargeOnAr = pmsMC.ChargeOnArrival;
                                            }
                                            if (crsProd.Code != pmsProduct.Name || crsProd.Description != pmsProduct.Description || crsProd.ChargeOnArrival != ChargeOnAr)
                                            {
                                                prodIDToCRS = crsProd.ProductID;
                                            }
                                            else uploadProd = false;
                                            break;
                                        }
                                        else if (crsProd.Code == pmsProduct.Name && crsProd.Description == pmsProduct.Description)
                                        {
                                            // A match found by name and description is updated
                                            // when its PMS link or ChargeOnArrival differs.
                                            bool ChargeOnAr = false;
                                            if (pmsProduct.MealCategoryID > 0)
                                            {
                                                SdlMealCategory pmsMC = SdlCache.MealCategories.Find(delegate (SdlMealCategory M) { return M.MealCategoryID == pmsProduct.MealCategoryID; });
                                                if (pmsMC != null) ChargeOnAr = pmsMC.ChargeOnArrival;
                                            }
                                            if (pmsProduct.ProductID != crsProd.PMSProductID || crsProd.ChargeOnArrival != ChargeOnAr)
                                            {
                                                prodIDToCRS = crsProd.ProductID;
                                            }
                                            else uploadProd = false;
                                            break;
                                        }
                                    }
                                }
                            }

                            if (uploadProd)
                            {
                                // A failed upload ends the check with a message naming the channel
                                // and the product.
                                if (!uploadProductToCRSPackageCatrgory(pmsProduct, mChannelID, prodCatID, isTaxed, prodIDToCRS))
                                {
                                    resp = new ResponseStruct { Result = false, MessageText = "Could not upload " + mVenueChannelInfo.mChannel.Name + " Package Product, " + pmsProduct.Name + " - " + pmsProduct.ProductID + ", please try again." };
                                        return;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Own-website counterpart of the integrator checks: GetPackageProducts collects the
        /// extras, a null list or any message becomes a failed resp, and the extras are then
        /// uploaded.
        /// </summary>
        public void doOwnWebsiteUploadChecks(int pRateNameID, ref ResponseStruct resp)
        {
            string message;
            List<int> packageOWProducts = GetPackageProducts(pRateNameID, out message);
            if (packageOWProducts == null || !string.IsNullOrEmpty(message))
            {
                resp = new ResponseStruct { Result = false, MessageText = message };
                return;
            }

            if (packageOWProducts.Count > 0)
            {
                // mChannelID is passed as both the channel and the own-website channel, so
                // categories and products go to this instance's channel.
                ResponseStruct tResp = UploadPackageProducts(packageOWProducts, mChannelID, mChannelID);
                if (!tResp.Result)
                {
                    resp = new ResponseStruct { Result = false, MessageText = tResp.MessageText };
                }
            }
        }

        /// <summary>
        /// Trims each entry; empty entries from consecutive commas stay as empty strings.
        /// </summary>
        private List<string> formatRateChannels(List<string> pRateChannels)
        {
            List<string> rateChannels = new List<string>();
            foreach (string rChannel in pRateChannels)
            {
                rateChannels.Add(rChannel.Trim());
            }
            return rateChannels;
        }

        /// <summary>
        /// Turns the seven rule slots into SPMS2CRS.RateRule records and uploads them in one call.
        /// Returns false when no slot is active, the room rates cannot be read, no records remain,
        /// or the upload fails; exceptions are logged and rethrown wrapped.
        /// </summary>
        public static bool UploadRateRules(RateRules pData, int pVenueID, int pChannelID, int pChannelPropertyID, int pActiveUserID)
        {
            List<SPMS2CRS.RateRule> rateRules = new List<SPMS2CRS.RateRule>();

            try
            {
                List<RateRuleValues> rateRuleValuesList = new List<RateRuleValues>();
                rateRuleValuesList.AddRange(new List<RateRuleValues> {
                    pData.CloseRoom,
                    pData.MinLengthOfStay,
                    pData.MaxLengthOfStay,
                    pData.ClosedOnArrival,
                    pData.ClosedOnDeparture,
                    pData.MinAdvance,
                    pData.MaxAdvance
                });

                // A fresh Guid is made for every active rule, so all runs split from one rule
                // share it and GetUploadedRateRules can regroup them; unsplit rules are not given
                // a Guid here.
                Guid pGuid = new Guid();
                foreach (RateRuleValues rateRuleValues in rateRuleValuesList)
                {
                    if (!rateRuleValues.Active) continue;
                    pGuid = Guid.NewGuid();

                    //Split the date range by the selected week days
                    if (rateRuleValues.WeekDays.Monday || rateRuleValues.WeekDays.Tuesday || rateRuleValues.WeekDays.Wednesday ||
                        rateRuleValues.WeekDays.Thursday || rateRuleValues.WeekDays.Friday || rateRuleValues.WeekDays.Saturday || rateRuleValues.WeekDays.Sunday)
                    {
                        // SqlDateTime.MinValue in newFromDate marks that no run is open. Each
                        // selected day opens a run if none is open and closes it on that day when
                        // the next weekday is not selected. Example: Monday to Wednesday selected
                        // over two full weeks gives two records, each Monday to Wednesday.
                        DateTime newFrom = rateRuleValues.FromDate;
                        DateTime newFromDate = SqlDateTime.MinValue.Value;
                        DateTime newTo = rateRuleValues.ToDate;

                        // Every date matches exactly one weekday block below, so at most one block
                        // acts per date.
                        for (; newFrom.Date <= rateRuleValues.ToDate.Date; newFrom = newFrom.AddDays(1))
                        {
                            //Check if our date or week matches the day passed
                            if (newFrom.Date.DayOfWeek.ToString() == "Monday" && rateRuleValues.WeekDays.Monday)
                            {
                                if (newFromDate == SqlDateTime.MinValue.Value)
                                {
                                    newFromDate = newFrom;
                                }
                                //Upload remaining dates before the next if block
                                if (rateRuleValues.WeekDays.Tuesday == false)
                                {
                                    // Closing emits a record from the run's first day to this day;
                                    // the next selected day then opens a new run.
                                    SPMS2CRS.RateRule rateRule = rateRuleValues.ToRateRule(pVenueID, pChannelID, pData.ProductTypeID, newFromDate, newFrom);
                                    rateRule.Guid = pGuid;
                                    rateRules.Add(rateRule);
                                    newFromDate = SqlDateTime.MinValue.Value;
                                }
                            }
                            if (newFrom.Date.DayOfWeek.ToString() == "Tuesday" && rateRuleValues.WeekDays.Tuesday)
                            {
                                if (newFromDate == SqlDateTime.MinValue.Value)
                                {
                                    newFromDate = newFrom;
                                }
                                //Upload remaining dates before the next if block
                                if (rateRuleValues.WeekDays.Wednesday == false)
                                {
                                    SPMS2CRS.RateRule rateRule = rateRuleValues.ToRateRule(pVenueID, pChannelID, pData.ProductTypeID, newFromDate, newFrom);
                                    rateRule.Guid = pGuid;
                                    rateRules.Add(rateRule);
                                    newFromDate = SqlDateTime.MinValue.Value;
                                }
                            }
                            if (newFrom.Date.DayOfWeek.ToString() == "Wednesday" && rateRuleValues.WeekDays.Wednesday)
                            {
                                if (newFromDate == SqlDateTime.MinValue.Value)
                                {
                                    // Set the From if we are here for the first time
                                    newFromDate = newFrom;
                                }
                                //Upload remaining dates before the next if block
                                if (rateRuleValues.WeekDays.Thursday == false)
                                {
                                    SPMS2CRS.RateRule rateRule = rateRuleValues.ToRateRule(pVenueID, pChannelID, pData.ProductTypeID, newFromDate, newFrom);
                                    rateRule.Guid = pGuid;
                                    rateRules.Add(rateRule);
                                    newFromDate = SqlDateTime.MinValue.Value;
                                }
                            }
                            if (newFrom.Date.DayOfWeek.ToString() == "Thursday" && rateRuleValues.WeekDays.Thursday)
                            {
                                if (newFromDate == SqlDateTime.MinValue.Value)
                                {
                                    // Set the From if we are here for the first time
                                    newFromDate = newFrom;
                                }
                                //Upload remaining dates before the next if block
                                if (rateRuleValues.WeekDays.Friday == false)
                                {
                                    SPMS2CRS.RateRule rateRule = rateRuleValues.ToRateRule(pVenueID, pChannelID, pData.ProductTypeID, newFromDate, newFrom);
                                    rateRule.Guid = pGuid;
                                    rateRules.Add(rateRule);
                                    newFromDate = SqlDateTime.MinValue.Value;
                                }
                            }
                            if (newFrom.Date.DayOfWeek.ToString() == "Friday" && rateRuleValues.WeekDays.Friday)
                            {
                                if (newFromDate == SqlDateTime.MinValue.Value)
                                {
                                    // Set the From if we are here for the first time
                                    newFromDate = newFrom;
                                }
                                //Upload remaining dates before the next if block
                                if (rateRuleValues.WeekDays.Saturday == false)
                                {
                                    SPMS2CRS.RateRule rateRule = rateRuleValues.ToRateRule(pVenueID, pChannelID, pData.ProductTypeID, newFromDate, newFrom);
                                    rateRule.Guid = pGuid;
                                    rateRules.Add(rateRule);
                                    newFromDate = SqlDateTime.MinValue.Value;
                                }
                            }
                            if (newFrom.Date.DayOfWeek.ToString() == "Saturday" && rateRuleValues.WeekDays.Saturday)
                            {
                                if (newFromDate == SqlDateTime.MinValue.Value)
                                {
                                    // Set the From if we are here for the first time
                                    newFromDate = newFrom;
                                }
                                //Upload remaining dates before the next if block
                                if (rateRuleValues.WeekDays.Sunday == false)
                                {
                                    SPMS2CRS.RateRule rateRule = rateRuleValues.ToRateRule(pVenueID, pChannelID, pData.ProductTypeID, newFromDate, newFrom);
                                    rateRule.Guid = pGuid;
                                    rateRules.Add(rateRule);
                                    newFromDate = SqlDateTime.MinValue.Value;
                                }
                            }
                            if (newFrom.Date.DayOfWeek.ToString() == "Sunday" && rateRuleValues.WeekDays.Sunday)
                            {
                                if (newFromDate == SqlDateTime.MinValue.Value)
                                {
                                    // Set the From if we are here for the first time
                                    newFromDate = newFrom;
                                }
                                //Upload remaining dates before the next if block
                                if (rateRuleValues.WeekDays.Monday == false)
                                {
                                    // Sunday closes a run only when Monday is unselected, so runs
                                    // can carry over into the next week. With all seven days
                                    // selected no run ever closes inside the loop, and the one
                                    // open run is emitted after it as a single record over the
                                    // whole range.
                                    SPMS2CRS.RateRule rateRule = rateRuleValues.ToRateRule(pVenueID, pChannelID, pData.ProductTypeID, newFromDate, newFrom);
                                    rateRule.Guid = pGuid;
                                    rateRules.Add(rateRule);
                                    newFromDate = SqlDateTime.MinValue.Value;
                                }
                            }
                        }
                        //Upload remaining dates
                        if (newFromDate > SqlDateTime.MinValue.Value)
                        {
                            newTo = rateRuleValues.ToDate;
                            SPMS2CRS.RateRule rateRule = rateRuleValues.ToRateRule(pVenueID, pChannelID, pData.ProductTypeID, newFromDate, newTo);
                            rateRule.Guid = pGuid;
                            rateRules.Add(rateRule);
                        }

                        continue;
                    }
                    else
                    {
                        // With no weekday selected the rule is sent over its whole range as one
                        // record.
                        SPMS2CRS.RateRule rateRule = rateRuleValues.ToRateRule(pVenueID, pChannelID, pData.ProductTypeID, rateRuleValues.FromDate, rateRuleValues.ToDate);
                        rateRules.Add(rateRule);
                    }
                }

                // No active slot means nothing to send; pData is logged as JSON and false
                // returned.
                if (SdlCache.ListIsNullOrEmpty(rateRules))
                {
                    Utils.WriteLog("No Raterules to upload:\n" + JsonExtensions.ConvertJsonToString(pData), Utils.LogType.Error);
                    return false;
                }

                // Records with a negative product type are replaced by one copy per room type
                // whose policy uses the same public rate; the channel room rates are fetched once
                // and reused for all such records.
                List<SPMS2CRS.SdlRoomType.PolicySetup> roomTypePolicy = null;
                for (int i = 0; i < rateRules.Count; i++)
                {
                    SPMS2CRS.RateRule r = rateRules[i];
                    // Example: a record with ProductTypeID -1 and PublicRateID 5, and policies for
                    // room types 10 and 11 on rate 5, gives two records for types 10 and 11 and
                    // the original is removed.
                    if (r.ProductTypeID < 0)
                    {
                        if (roomTypePolicy == null)
                        {
                            byte[] roomRates;
                            if (SdlCache.PMS2WEB.GetChannelRoomRates(pVenueID, pChannelID, pChannelPropertyID, out roomRates))
                            {
                                MemoryStream streamRoomTypes = new MemoryStream(roomRates);
                                BinaryFormatter bin = new BinaryFormatter() { Binder = HubTypesBinder.Instance };
                                roomTypePolicy = (List<SPMS2CRS.SdlRoomType.PolicySetup>)bin.Deserialize(streamRoomTypes);
                            }
                        }

                        // If the room rates cannot be read, nothing is uploaded, not even records
                        // with real product types.
                        if (roomTypePolicy == null)
                        {
                            Utils.WriteLog(
                                "GetChannelRoomRates returned false while trying to upload raterules:" +
                                "\nVenueID: " + pVenueID.ToString() +
                                "\nChannelID: " + pChannelID.ToString() +
                                "\nChannelPropertyID: " + pChannelPropertyID.ToString(),
                                Utils.LogType.Error
                                );
                            return false;
                        }

                        foreach (SPMS2CRS.SdlRoomType.PolicySetup roomTypePolicySetup in roomTypePolicy)
                        {
                            if (roomTypePolicySetup.RateNameID == r.PublicRateID)
                            {
                                rateRules.Add(new SPMS2CRS.RateRule
                                {
                                    VenueID = r.VenueID,
                                    ChannelID = r.ChannelID,
                                    ProductTypeID = roomTypePolicySetup.ProductTypeID,
                                    PublicRateID = r.PublicRateID,
                                    CompanyRateID = r.CompanyRateID,
                                    Type = r.Type,
                                    OffsetType = r.OffsetType,
                                    Value = r.Value,
                                    FromDate = r.FromDate,
                                    ToDate = r.ToDate,
                                    IsActive = r.IsActive,
                                    Guid = r.Guid
                                });
                            }
                        }

                        // Copies are appended to the end of the list and visited later in this
                        // loop; removing the original and stepping i back keeps the index on the
                        // next unvisited record.
                        rateRules.RemoveAt(i);
                        i--;
                    }
                }

                // If expansion removed every record because no policy matched, nothing is uploaded
                // and the method ends with false.
                if (rateRules.Count > 0)
                {
                    //Serialize the submitted class structure to a byte Array object.
                    byte[] toSave;

                    using (MemoryStream stream = new MemoryStream())
                    {
                        BinaryFormatter bin = new BinaryFormatter();
                        bin.Serialize(stream, rateRules);
                        toSave = stream.ToArray();
                    }

                    // All records go in one call; a false result is logged with the original pData
                    // as JSON.
                    bool returnVal = SdlCache.PMS2WEB.UploadRateRules(toSave);
                    if (!returnVal)
                    {
                        Utils.WriteLog("raterules could not be uploaded:\n" + JsonExtensions.ConvertJsonToString(pData), Utils.LogType.Error);
                    }
                    return returnVal;
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw new Exception("Could not upload rate rules", ex);
            }
            return false;
        }

        /// <summary>
        /// Loads the stored rules for the venue, channel and public rate, keeps those for one
        /// product type and builds one display row per group of rules sharing a Guid. Returns an
        /// empty list when the service has nothing; exceptions are logged and rethrown wrapped.
        /// </summary>
        public static List<UploadedRateRule> GetUploadedRateRules(int pProductTypeID, int pPublicRateID, int pVenueID, int pChannelID)
        {
            List<UploadedRateRule> retVal = new List<UploadedRateRule>();

            try
            {
                SPMS2CRS.RateRule.Rule[] rules = null;

                byte[] bytearrayRateRules = null;
                if (SdlCache.PMS2WEB.GetVenueChannelRateRules(pVenueID, pChannelID, pPublicRateID, out bytearrayRateRules))
                {
                    MemoryStream streamRateRules = new MemoryStream(bytearrayRateRules);
                    BinaryFormatter bin = new BinaryFormatter() { Binder = HubTypesBinder.Instance };
                    rules = (SPMS2CRS.RateRule.Rule[])bin.Deserialize(streamRateRules);
                    streamRateRules.Close();
                }

                // A failed fetch and an empty result both give the empty list.
                if (rules == null || rules.Length == 0) return retVal;

                //Display only the product type of interest for the day
                List<SPMS2CRS.RateRule.Rule> rateRules = rules.Where(R => R.ProductTypeID == pProductTypeID).ToList()
                        .OrderBy(R => R.Guid).ThenBy(R => R.DateCreated).ToList();

                // Sorting by Guid puts Guid.Empty rules first; each of those forms a group of its
                // own, and consecutive rules with the same Guid form one group. Example: Guids
                // Empty, Empty, G, G, H give the groups [Empty], [Empty], [G, G] and [H].
                List<List<SPMS2CRS.RateRule.Rule>> rulesGrouped = new List<List<SPMS2CRS.RateRule.Rule>>();
                List<SPMS2CRS.RateRule.Rule> tempGroup = new List<SPMS2CRS.RateRule.Rule>();
                Guid previousGuid = new Guid();
                foreach (SPMS2CRS.RateRule.Rule rule in rateRules)
                {
                    // An ungrouped rule first closes any group still open, then is stored alone.
                    if (rule.Guid == Guid.Empty)
                    {
                        if (previousGuid != Guid.Empty)
                        {
                            rulesGrouped.Add(tempGroup);
                            tempGroup = new List<SPMS2CRS.RateRule.Rule>();
                        }
                        tempGroup.Add(rule);
                        rulesGrouped.Add(tempGroup);
                        tempGroup = new List<SPMS2CRS.RateRule.Rule>();
                        previousGuid = new Guid();
                    }
                    else if (previousGuid == rule.Guid || previousGuid == Guid.Empty)
                    {
                        tempGroup.Add(rule);
                        previousGuid = rule.Guid;
                    }
                    else
                    {
                        rulesGrouped.Add(tempGroup);
                        tempGroup = new List<SPMS2CRS.RateRule.Rule>();
                        tempGroup.Add(rule);
                        previousGuid = rule.Guid;
                    }

                }
                if (tempGroup.Count > 0)
                {
                    rulesGrouped.Add(tempGroup);
                }

                // The first rule of each group supplies the type, value and IDs; the range runs
                // from the first rule's FromDate to the last rule's ToDate in DateCreated order.
                foreach (List<SPMS2CRS.RateRule.Rule> rulesGroup in rulesGrouped)
                {
                    // Get the first rate in list, this is the new "Master" rule.
                    SPMS2CRS.RateRule.Rule rule = rulesGroup.First();

                    DateTime fromDate = rulesGroup.First().FromDate;
                    DateTime toDate = rulesGroup.Last().ToDate;
                    HashSet<string> weekDays = new HashSet<string>();

                    //Work back the weekdays
                    if (rulesGroup.Count > 1)
                    {
                        // The weekdays are the union of the days every rule in the group covers.
                        // Example: Monday to Wednesday runs over two weeks give Monday, Tuesday
                        // and Wednesday; a single-rule group is not walked and reports no
                        // weekdays.
                        foreach (SPMS2CRS.RateRule.Rule tRule in rulesGroup)
                        {
                            DateTime newFrom = tRule.FromDate;

                            while (newFrom.Date <= tRule.ToDate.Date)
                            {
                                weekDays.Add(newFrom.DayOfWeek.ToString());
                                newFrom = newFrom.AddDays(1);
                            }
                        }
                    }

                    //Checked out the rulesGroup, now format and present the groupings.
                    UploadedRateRule pRateRule = new UploadedRateRule();
                    pRateRule.RuleType = rule.RuleType;
                    pRateRule.RateRuleID = rule.RateRuleID;
                    pRateRule.RuleText = getRuleType(rule.RuleType);
                    string value = string.Empty;
                    // Close-type rules show 1 as "Yes" and any other value as "No"; other rules
                    // show the number plus the offset unit when set, so value 3 with offset "D"
                    // shows "3 Days".
                    if (rule.RuleType == (int)SPMS2CRS.SdlDB.RateRuleType.CloseRoom || rule.RuleType == (int)SPMS2CRS.SdlDB.RateRuleType.ClosedOnArrival || rule.RuleType == (int)SPMS2CRS.SdlDB.RateRuleType.ClosedOnDeparture)
                    {
                        value = rule.RuleValue == 1 ? "Yes" : "No";
                    }
                    else if (!string.IsNullOrEmpty(rule.OffsetType))
                    {
                        value = rule.RuleValue.ToString() + " " + getOffsetTypeString(rule.OffsetType);
                    }
                    else
                    {
                        value = rule.RuleValue.ToString();
                    }
                    pRateRule.Value = value;
                    pRateRule.DateCreated = rule.DateCreated;
                    pRateRule.PublicRateID = rule.PublicRateID;
                    pRateRule.CompanyRateID = rule.CompanyRateID;
                    pRateRule.IsActive = rule.IsActive;
                    pRateRule.Guid = rule.Guid;
                    pRateRule.FromDate = fromDate;
                    pRateRule.ToDate = toDate;
                    // A group covering all seven days reports an empty list, the same as an
                    // unsplit rule.
                    pRateRule.WeekDays = weekDays.Count == 7 ? new List<string>() : weekDays.ToList();
                    retVal.Add(pRateRule);
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw new Exception("Could not upload rate rules", ex);
            }

            return retVal;
        }

        /// <summary>
        /// Fetches the stored rules for the public rate, keeps those whose IDs are in pRateRuleIDs
        /// and hands them to deActivateRateRules. Returns true whenever no exception is thrown;
        /// exceptions are logged and rethrown wrapped.
        /// </summary>
        public static bool DeActivateRateRules(List<int> pRateRuleIDs, int pPublicRateID, int pVenueID, int pChannelID, int pActiveUserID)
        {
            try
            {
                //Get our Rate rules
                SPMS2CRS.RateRule.Rule[] rules = null;

                byte[] bytearrayRateRules = null;
                if (SdlCache.PMS2WEB.GetVenueChannelRateRules(pVenueID, pChannelID, pPublicRateID, out bytearrayRateRules))
                {
                    MemoryStream streamRateRules = new MemoryStream(bytearrayRateRules);
                    BinaryFormatter bin = new BinaryFormatter() { Binder = HubTypesBinder.Instance };
                    rules = (SPMS2CRS.RateRule.Rule[])bin.Deserialize(streamRateRules);
                    streamRateRules.Close();
                }

                List<SPMS2CRS.RateRule.Rule> pRateRules = rules.Where(R => pRateRuleIDs.Contains(R.RateRuleID)).ToList();

                if (pRateRules != null)
                {
                    if (pRateRules.Count > 0)
                    {
                        deActivateRateRules(pRateRules, pChannelID);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw new Exception("Could not upload rate rules", ex);
            }
            return true;
        }

        /// <summary>
        /// For online channels, rules with value 1 or more are deleted and re-sent as new
        /// zero-valued copies with RateRuleID -1 and the same Guid and dates, and rules below 1
        /// leave the delete list unless flagged Updated. For other channels every given rule is
        /// deleted. The list passed in is changed in place.
        /// </summary>
        private static bool deActivateRateRules(List<SPMS2CRS.RateRule.Rule> pRateRules, int pChannelID)
        {

            try
            {
                if (pRateRules != null && pRateRules.Count > 0)
                {
                    List<SPMS2CRS.RateRule> activeRules = new List<SPMS2CRS.RateRule>();

                    //Check for a Online Channel
                    if (SdlCache.IsOnlineChannel(pChannelID))
                    {
                        for (int i = 0; i < pRateRules.Count; i++)
                        {
                            //Resend 0,0, OL will close the room for us.
                            if (pRateRules[i].RuleValue >= 1)
                            {
                                SPMS2CRS.RateRule.Rule tRule = pRateRules[i];
                                SPMS2CRS.RateRule newRule = new SPMS2CRS.RateRule();

                                // The copy differs from the stored rule only in its zero value,
                                // cleared Updated flag and new ID of -1.
                                newRule.Value = 0;
                                newRule.Updated = false;
                                newRule.RateRuleID = -1;
                                newRule.VenueID = tRule.VenueID;
                                newRule.ChannelID = tRule.ChannelID;
                                newRule.ProductTypeID = tRule.ProductTypeID;
                                newRule.PublicRateID = tRule.PublicRateID;
                                newRule.CompanyRateID = tRule.CompanyRateID;
                                newRule.Type = (SPMS2CRS.SdlDB.RateRuleType)tRule.RuleType;
                                newRule.OffsetType = tRule.OffsetType;
                                newRule.FromDate = tRule.FromDate;
                                newRule.ToDate = tRule.ToDate;
                                newRule.IsActive = tRule.IsActive;
                                //Update the Guid
                                newRule.Guid = tRule.Guid;

                                activeRules.Add(newRule);
                            }
                            else
                            {
                                // Removing and stepping i back keeps the loop on the rule that
                                // shifted into this index.
                                if (pRateRules[i].Updated == false)
                                {
                                    pRateRules.Remove(pRateRules[i]);
                                    i--;
                                }
                            }
                        }
                    }

                    //Serialize the submitted class structure to a byte Array object.
                    byte[] toSave = null;

                    // With an empty delete list the delete call is skipped and the zeroed copies
                    // are sent straight away.
                    if (!SdlCache.ListIsNullOrEmpty(pRateRules))
                    {
                        MemoryStream stream = new MemoryStream();
                        BinaryFormatter bin = new BinaryFormatter();
                        bin.Serialize(stream, pRateRules);
                        // MemoryStream.ToArray still returns the written bytes after Close, so
                        // closing first keeps the payload.
                        stream.Close();

                        toSave = stream.ToArray();
                    }

                    // The second argument to DeleteRateRules is true only for channels that are
                    // not online channels.
                    if (SdlCache.ListIsNullOrEmpty(pRateRules) || SdlCache.PMS2WEB.DeleteRateRules(toSave, !SdlCache.IsOnlineChannel(pChannelID)))
                    {
                        if (!SdlCache.ListIsNullOrEmpty(activeRules))
                        {
                            toSave = null;
                            using (MemoryStream stream = new MemoryStream())
                            {
                                BinaryFormatter bin = new BinaryFormatter();
                                bin.Serialize(stream, activeRules);
                                toSave = stream.ToArray();
                            }
                            // The result of sending the zeroed copies is returned; when there are
                            // none to send the method ends with true.
                            return SdlCache.PMS2WEB.UploadRateRules(toSave);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw new Exception("Could not de activate rate rules", ex);
            }
            return true;
        }

        /// <summary>
        /// Stores one or two rate name IDs as a comma-separated string in the venue's
        /// CalendarDisplay, so [5, 9] becomes "5,9". Three or more IDs leave the setting as it was,
        /// and a null or empty list clears it. The venue is saved in every case and then set as
        /// SdlCache.ActiveVenue.
        /// </summary>
        public static bool UpdateCalendarDisplayRates(List<int> pRateNameIDs, int pActiveUserID)
        {
            try
            {
                SdlVenueInfo venue = SdlCache.ActiveVenueFromDB;

                if (pRateNameIDs != null && pRateNameIDs.Count > 0)
                {
                    //Only do if we have 1, or 2.
                    if (pRateNameIDs.Count <= 2)
                    {
                        //Convert our selection to string
                        string selectedCalendarRates = string.Empty;
                        for (int i = 0; i < pRateNameIDs.Count; i++)
                        {
                            if (i > 0) selectedCalendarRates += ",";
                            selectedCalendarRates += pRateNameIDs[i].ToString();
                        }
                        if (!string.IsNullOrEmpty(selectedCalendarRates))
                        {
                            venue.CalendarDisplay = selectedCalendarRates;
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(venue.CalendarDisplay))
                {
                    venue.CalendarDisplay = string.Empty;
                }
                // Saving before replacing the cached venue keeps the cache from holding a value
                // that was not stored; a failed save throws before the cache changes.
                venue.Save();
                SdlCache.ActiveVenue = venue;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw new Exception("Could not Get Update alendar Display Rates", ex);
            }
            return true;
        }

        /// <summary>
        /// Maps the offset codes H, D, M and Y to unit words; any other code is shown as it is.
        /// </summary>
        private static string getOffsetTypeString(string pOffsetType)
        {
            switch (pOffsetType)
            {
                case "H":
                    return "Hours";
                case "D":
                    return "Days";
                case "M":
                    return "Months";
                case "Y":
                    return "Years";
                default:
                    return pOffsetType;
            }
        }

        /// <summary>
        /// Display labels for rule types; an unknown type gives an empty string.
        /// </summary>
        private static string getRuleType(int pRuleTypeID)
        {
            switch (pRuleTypeID)
            {
                case (int)SPMS2CRS.SdlDB.RateRuleType.CloseRoom:
                    return "Closed";
                case (int)SPMS2CRS.SdlDB.RateRuleType.ClosedOnArrival:
                    return "Closed On Arrival";
                case (int)SPMS2CRS.SdlDB.RateRuleType.ClosedOnDeparture:
                    return "Closed On Departure";
                case (int)SPMS2CRS.SdlDB.RateRuleType.MaxLengthOfStay:
                    return "Max LOS";
                case (int)SPMS2CRS.SdlDB.RateRuleType.MinLengthOfStay:
                    return "Min LOS";
                case (int)SPMS2CRS.SdlDB.RateRuleType.MaxAdvance:
                    return "Max Advance";
                case (int)SPMS2CRS.SdlDB.RateRuleType.MinAdvance:
                    return "Min Advance";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Looks up the two package extras categories by name on the service and creates any that
        /// are missing; a positive ID passed in is kept without a lookup. The IDs return through
        /// the ref parameters, and the response fails if a category cannot be created.
        /// </summary>
        private ResponseStruct createCRSPackageCategories(ref int pCRSExtrasProductTypeID, ref int pCRSExtrasTaxedProductTypeID, int pChannelID)
        {
            ResponseStruct retVal = new ResponseStruct { Result = true, MessageText = ""};

            if (pCRSExtrasProductTypeID <= 0)
            {
                SdlCache.PMS2WEB.ProductTypeExists(pChannelID, mVenueID, "Package Extras", -1, out pCRSExtrasProductTypeID);
                if (pCRSExtrasProductTypeID <= 0)
                {
                    pCRSExtrasProductTypeID = createCRSProdPackageCategory(pChannelID, false);
                    if (pCRSExtrasProductTypeID <= 0)
                    {
                        retVal = new ResponseStruct { Result = false, MessageText = "Could not upload Package Products Category, please try again." };
                        return retVal;
                    }
                }
            }

            if (pCRSExtrasTaxedProductTypeID <= 0)
            {
                SdlCache.PMS2WEB.ProductTypeExists(pChannelID, mVenueID, "Package Extras (Taxed)", -1, out pCRSExtrasTaxedProductTypeID);
                if (pCRSExtrasTaxedProductTypeID <= 0)
                {
                    pCRSExtrasTaxedProductTypeID = createCRSProdPackageCategory(pChannelID, true);
                    if (pCRSExtrasTaxedProductTypeID <= 0)
                    {
                        retVal = new ResponseStruct { Result = false, MessageText = "Could not upload Package Products Category, please try again." };
                        return retVal;
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Builds one category with the plain or taxed name and tax flag and no levies, and returns
        /// the ID the service writes to its out parameter.
        /// </summary>
        private int createCRSProdPackageCategory(int pChannelID, bool pTaxed)
        {
            int retVal = -1;

            SPMS2CRS.SdlProductType prodTypes = new SPMS2CRS.SdlProductType();
            prodTypes.ChannelID = pChannelID;
            prodTypes.VenueID = mVenueID;
            prodTypes.Type = pTaxed ? "Package Extras (Taxed)" : "Package Extras";
            prodTypes.Description = prodTypes.Type;
            prodTypes.Levy1Applied = false;
            prodTypes.Levy2Applied = false;
            prodTypes.Taxed = pTaxed;

            byte[] toSend;
            using (MemoryStream stream = new MemoryStream())
            {
                BinaryFormatter bin = new BinaryFormatter();
                bin.Serialize(stream, prodTypes);
                toSend = stream.ToArray();
            }

            SdlCache.PMS2WEB.UploadProductTypeInfo(toSend, out retVal);

            return retVal;
        }

        /// <summary>
        /// Builds a product that is not shown on the web, limited to quantity one, priced from the
        /// local product and linked back through PMSProductID. Callers pass -1 when no existing
        /// product matched and the existing ProductID when one is to be updated; the ID the service
        /// returns is not used.
        /// </summary>
        private bool uploadProductToCRSPackageCatrgory(SdhProduct pPMSProd, int pChannelID, int pCRSProductTypeID, bool pTaxed, int pCRSProductID)
        {
            SPMS2CRS.SdlProduct prod = new SPMS2CRS.SdlProduct();
            prod.ProductID = pCRSProductID;
            prod.VenueID = mVenueID;
            prod.ChannelID = pChannelID;
            prod.Code = pPMSProd.Name;
            prod.Description = pPMSProd.Description;
            prod.DisplayOnWeb = false;
            prod.MaxQuantity = 1;
            prod.Type = pTaxed ? "Package Extras (Taxed)" : "Package Extras";
            prod.Price = Convert.ToDecimal(pPMSProd.Price);
            prod.ProductTypeID = pCRSProductTypeID;
            prod.PMSProductID = pPMSProd.ProductID;
            if (pPMSProd.MealCategoryID > 0)
            {
                SdlMealCategory pmsMC = SdlCache.MealCategories.Find(delegate (SdlMealCategory M) { return M.MealCategoryID == pPMSProd.MealCategoryID; });
                if (pmsMC != null) prod.ChargeOnArrival = pmsMC.ChargeOnArrival;
            }

            int id = -1;
            byte[] toSend;
            using (MemoryStream stream = new MemoryStream())
            {
                BinaryFormatter bin = new BinaryFormatter();
                bin.Serialize(stream, prod);
                toSend = stream.ToArray();
            }
            if (!SdlCache.PMS2WEB.UploadProductInfo(toSend, out id))
            {
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Own-website scan of the current month's package rows: rows with a product ID of zero or
        /// above are extras. A rate type of 2 on an extra, or more than ten extras, sets pMessage
        /// and returns null. Example: eleven extras give null with the ten-product message.
        /// </summary>
        public List<int> GetPackageProducts(int pRateNameID, out string pMessage)
        {
            pMessage = string.Empty;
            List<int> pPackageProdIDs = new List<int>();
            SdhMonthRates packageRates = new SdhMonthRates();
            packageRates.Load(pRateNameID, DateTime.Now.Month, DateTime.Now.Year);
            if (packageRates.mRateVals != null)
            {
                foreach (SdhMonthRates.kRateVals rateVal in packageRates.mRateVals)
                {
                    if (rateVal.mProductID >= 0)
                    {
                        if (rateVal.mRateType == 2)
                        {
                            pMessage = "Package rate selected has an invalid rate for the Extra product, " + SdhProducts.GetProductDescription(rateVal.mProductID) + ".\nRates for the extras must be a Per Person or Per Unit rate";
                            return null;
                        }
                        pPackageProdIDs.Add(rateVal.mProductID);
                    }
                }
                if (pPackageProdIDs.Count > 10)
                {
                    pMessage = "Maximum 10 extra products per package permitted.\nPlease correct.";
                    return null;
                }
            }
            return pPackageProdIDs;
        }

        /// <summary>
        /// Same product matching as the integrator checks, but categories are resolved for
        /// pChannelID and products are uploaded under pOwnWebsiteChanneID. A failed upload sets
        /// resp and the loop continues, so the message names the last product that failed.
        /// </summary>
        public ResponseStruct UploadPackageProducts(List<int> pPackageProductIDs, int pChannelID, int pOwnWebsiteChanneID)
        {
            SdhProduct pmsProduct;
            ResponseStruct resp = new ResponseStruct { Result = true, MessageText = "" };
            int productCategoryID = -1;
            int productCategoryIDTaxed = -1;
            bool uploadProd = false;
            bool isTaxed = false;
            int prodCatID = -1;

            //Check if our Product categories already on CRS
            createCRSPackageCategories(ref productCategoryID, ref productCategoryIDTaxed, pChannelID);

            // Existing products are loaded once for the venue and compared against each extra.
            SPMS2CRS.SdlProduct[] crsProds = Products.LoadProductsFromWeb(mVenueID);

            foreach (int prodID in pPackageProductIDs)
            {
                pmsProduct = SdhProducts.GetProduct(prodID);
                if (pmsProduct != null && SdlCache.IsNonAccommodation(pmsProduct.ProductID) && pmsProduct.IsActive && pmsProduct.ProductID == prodID)
                {
                    List<int> taxIDs = SdhTaxes.GetTaxIDs(pmsProduct.ProductTypeID);
                    if (taxIDs != null)
                    {
                        isTaxed = taxIDs.Count > 0;
                    }

                    // isTaxed picks between the taxed and plain category IDs resolved above.
                    prodCatID = isTaxed ? productCategoryIDTaxed : productCategoryID;

                    uploadProd = true;
                    int prodIDToOW = -1;
                    if (crsProds != null)
                    {
                        foreach (SPMS2CRS.SdlProduct owProd in crsProds)
                        {
                            if (owProd.ProductTypeID == prodCatID)
                            {
                                if (pmsProduct.ProductID == owProd.PMSProductID)
                                {
                                    bool ChargeOnAr = false;
                                    if (pmsProduct.MealCategoryID > 0)
                                    {
                                        SdlMealCategory pmsMC = SdlCache.MealCategories.Find(delegate (SdlMealCategory M) { return M.MealCategoryID == pmsProduct.MealCategoryID; });
                                        if (pmsMC != null) ChargeOnAr = pmsMC.ChargeOnArrival;
                                    }
                                    if (owProd.Code != pmsProduct.Name || owProd.Description != pmsProduct.Description || owProd.ChargeOnArrival != ChargeOnAr)
                                    {
                                        prodIDToOW = owProd.ProductID;
                                    }
                                    else uploadProd = false;
                                    break;
                                }
                                else if (owProd.Code == pmsProduct.Name && owProd.Description == pmsProduct.Description)
                                {
                                    bool ChargeOnAr = false;
                                    if (pmsProduct.MealCategoryID > 0)
                                    {
                                        SdlMealCategory pmsMC = SdlCache.MealCategories.Find(delegate (SdlMealCategory M) { return M.MealCategoryID == pmsProduct.MealCategoryID; });
                                        if (pmsMC != null) ChargeOnAr = pmsMC.ChargeOnArrival;
                                    }
                                    if (pmsProduct.ProductID != owProd.PMSProductID || owProd.ChargeOnArrival != ChargeOnAr)
                                    {
                                        prodIDToOW = owProd.ProductID;
                                    }
                                    else uploadProd = false;
                                    break;
                                }
                            }
                        }
                    }

                    // upload back to our owCRS
                    if (uploadProd)
                    {
                        if (!uploadProductToCRSPackageCatrgory(pmsProduct, pOwnWebsiteChanneID, prodCatID, isTaxed, prodIDToOW))
                        {
                            resp = new ResponseStruct { Result = false, MessageText = "Could not upload Own Website Package Product, " + pmsProduct.Name + " - " + pmsProduct.ProductID + ", please try again." };
                        }
                    }
                }
            }

            return resp;
        }

        /// <summary>
        /// Sends the rate name with its trimmed name and description, marked as an active, changed
        /// month rate for this venue and channel. Any exception, including a null name or
        /// description reaching Trim, gives false.
        /// </summary>
        public bool UploadRateName(int pRateNameID)
        {
            try
            {
                string rateName = SdhRateNames.GetRateName(pRateNameID);
                string includedPriceText = SdhRateNames.getRateDescription(pRateNameID);
                bool isPackage = SdlCache.GetRateIsPackage(pRateNameID);
                var tempRate = new SPMS2CRS.SdhRateName();

                tempRate.RateNameID = pRateNameID;
                tempRate.Name = rateName.Trim();
                tempRate.Description = includedPriceText.Trim();
                tempRate.IsMonthRate = true;
                tempRate.IsInternet = false;
                tempRate.IsPackage = isPackage;
                tempRate.HasChanged = true;
                tempRate.IsActive = true;
                tempRate.VenueID = mVenueID;
                tempRate.ChannelID = mChannelID;
                tempRate.ConfOnlyRate = false;
                tempRate.IsPackageInclusive = SdhRateNames.IsPackageInclusive(pRateNameID);

                //Use Streams and BinaryFormatter to send the Struct to the PD
                byte[] toSend;
                using (MemoryStream stream = new MemoryStream())
                {
                    BinaryFormatter bin = new BinaryFormatter();
                    bin.Serialize(stream, tempRate);
                    toSend = stream.ToArray();
                }

                return SdlCache.PMS2WEB.UploadRateName(toSend);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Sends the rate name first, then each month from the current one onward, stopping at the
        /// first failed month. Row filtering and array copying match UploadRateInfo, but the price
        /// groups are chosen from the channel found at construction rather than from parameters.
        /// Exceptions are logged and rethrown with a resource message.
        /// </summary>
        public bool UploadRate(int pRateNameID)
        {
            if (pRateNameID <= 0)
            {
                return false;
            }

            bool retVal = true;
            try
            {
                // A failed name upload returns false before any month is loaded.
                if (!UploadRateName(pRateNameID))
                {
                    return false;
                }
                int i = 0;

                List<SdhMonthRates> rateCollection = new List<SdhMonthRates>();

                // Saved months before the current month are skipped, as in UploadRateInfo.
                List<DateTime> dateCollection = SdhMonthRates.GetAccomSavedDates(pRateNameID);
                for (int j = 0; j < dateCollection.Count; j++)
                {
                    //Don't need to upload entire range of rates all times, see if we have a curr Date range
                    if (dateCollection[j].Year > DateTime.Now.Year
                        || (dateCollection[j].Year == DateTime.Now.Year && dateCollection[j].Month >= DateTime.Now.Month))
                        rateCollection.Add(new SdhMonthRates(dateCollection[j].Month, dateCollection[j].Year, pRateNameID));
                }

                if (rateCollection != null)
                {
                    foreach (SdhMonthRates monthRateCol in rateCollection)
                    {
                        if (monthRateCol.mRateVals != null)
                        {
                            if (monthRateCol.mRateVals[0].mYear > DateTime.Now.Year ||
                                (monthRateCol.mRateVals[0].mYear == DateTime.Now.Year && monthRateCol.mRateVals[0].mMonth >= DateTime.Now.Month)
                                )
                            {
                                SPMS2CRS.SdhRate mSendCRates = new SPMS2CRS.SdhRate();

                                SPMS2CRS.SdhRate.RateValues tSendCrate;
                                List<SPMS2CRS.SdhRate.RateValues> tSendSdlRateVal = new List<SPMS2CRS.SdhRate.RateValues>();

                                for (int j = 0; j < monthRateCol.mRateVals.Count; j++)
                                {
                                    if (monthRateCol.mRateVals[j].mIsPackage || (!monthRateCol.mRateVals[j].mIsPackage && monthRateCol.mRateVals[j].mProductID <= 0))
                                    {
                                        //Shuffle the rates around (So we don't send uneeded rates)
                                        bool Adu = false;
                                        bool Unit = false;
                                        bool PP = false;

                                        // With no channel found at construction every price group
                                        // is sent.
                                        if (mVenueChannelInfo.mChannel == null)
                                        {
                                            Adu = PP = Unit = true;
                                        }
                                        else if (mVenueChannelInfo.mChannel.OwnWebsiteChannel)
                                        {
                                            // Own-website channels send the adult group only for
                                            // rows with a positive product type.
                                            Adu = monthRateCol.mRateVals[j].mProductTypeID > 0;
                                            Unit = true;
                                            PP = true;
                                        }
                                        else
                                        {
                                            // Other channels send the unit group only for rows
                                            // with a positive product type.
                                            Unit = monthRateCol.mRateVals[j].mProductTypeID > 0;
                                            Adu = true;
                                            PP = true;
                                        }

                                        tSendCrate = new SPMS2CRS.SdhRate.RateValues();

                                        tSendCrate.mMonthRateID = monthRateCol.mRateVals[j].mMonthRateID;
                                        tSendCrate.mProductID = monthRateCol.mRateVals[j].mProductID;
                                        tSendCrate.mProductTypeID = monthRateCol.mRateVals[j].mProductTypeID;
                                        tSendCrate.mVenueID = monthRateCol.mRateVals[j].mVenueID;
                                        tSendCrate.mMonth = monthRateCol.mRateVals[j].mMonth;
                                        tSendCrate.mYear = monthRateCol.mRateVals[j].mYear;
                                        tSendCrate.mRateType = monthRateCol.mRateVals[j].mRateType;
                                        tSendCrate.mRateNameID = monthRateCol.mRateVals[j].mRateNameID;
                                        tSendCrate.mIsActive = monthRateCol.mRateVals[j].mIsActive;
                                        tSendCrate.mIsPackage = monthRateCol.mRateVals[j].mIsPackage;
                                        // As in UploadRateInfo, target arrays take their source
                                        // lengths and the loops below copy 31 entries, so each
                                        // source list must hold at least that many.
                                        tSendCrate.mSingle = new decimal[monthRateCol.mRateVals[j].mAdult1.Count];
                                        tSendCrate.mSharing = new decimal[monthRateCol.mRateVals[j].mAdult2.Count];
                                        tSendCrate.mExtraAdult = new decimal[monthRateCol.mRateVals[j].mAdult3.Count];
                                        tSendCrate.mAdult4 = new decimal[monthRateCol.mRateVals[j].mAdult4.Count];
                                        tSendCrate.mAdult5 = new decimal[monthRateCol.mRateVals[j].mAdult5.Count];
                                        tSendCrate.mAdult6 = new decimal[monthRateCol.mRateVals[j].mAdult6.Count];
                                        tSendCrate.mAdult7 = new decimal[monthRateCol.mRateVals[j].mAdult7.Count];
                                        tSendCrate.mAdult8 = new decimal[monthRateCol.mRateVals[j].mAdult8.Count];
                                        tSendCrate.mAdult9p = new decimal[monthRateCol.mRateVals[j].mAdult9p.Count];
                                        tSendCrate.mChild1 = new decimal[monthRateCol.mRateVals[j].mChild1.Count];
                                        tSendCrate.mChild2 = new decimal[monthRateCol.mRateVals[j].mChild2.Count];
                                        tSendCrate.mChild3 = new decimal[monthRateCol.mRateVals[j].mChild3.Count];
                                        tSendCrate.mUnit = new decimal[monthRateCol.mRateVals[j].mUnit.Count];
                                        tSendCrate.mAdultpp = new decimal[monthRateCol.mRateVals[j].mAdultpp.Count];
                                        tSendCrate.mChild1pp = new decimal[monthRateCol.mRateVals[j].mChild1pp.Count];
                                        tSendCrate.mChild2pp = new decimal[monthRateCol.mRateVals[j].mChild2pp.Count];
                                        tSendCrate.mChild3pp = new decimal[monthRateCol.mRateVals[j].mChild3pp.Count];
                                        tSendCrate.mQuantity = new int[monthRateCol.mRateVals[j].mQuantity.Count];

                                        if (Adu)
                                        {
                                            for (i = 0; i < 31; i++)
                                            {
                                                tSendCrate.mSingle[i] = monthRateCol.mRateVals[j].mAdult1[i];
                                            }
                                            for (i = 0; i < 31; i++)
                                            {
                                                tSendCrate.mSharing[i] = monthRateCol.mRateVals[j].mAdult2[i];
                                            }
                                            for (i = 0; i < 31; i++)
                                            {
                                                tSendCrate.mExtraAdult[i] = monthRateCol.mRateVals[j].mAdult3[i];
                                            }
                                            for (i = 0; i < 31; i++)
                                            {
                                                tSendCrate.mAdult4[i] = monthRateCol.mRateVals[j].mAdult4[i];
                                            }
                                            for (i = 0; i < 31; i++)
                                            {
                                                tSendCrate.mAdult5[i] = monthRateCol.mRateVals[j].mAdult5[i];
                                            }
                                            for (i = 0; i < 31; i++)
                                            {
                                                tSendCrate.mAdult6[i] = monthRateCol.mRateVals[j].mAdult6[i];
                                            }
                                            for (i = 0; i < 31; i++)
                                            {
                                                tSendCrate.mAdult7[i] = monthRateCol.mRateVals[j].mAdult7[i];
                                            }
                                            for (i = 0; i < 31; i++)
                                            {
                                                tSendCrate.mAdult8[i] = monthRateCol.mRateVals[j].mAdult8[i];
                                            }
                                            for (i = 0; i < 31; i++)
                                            {
                                                tSendCrate.mAdult9p[i] = monthRateCol.mRateVals[j].mAdult9p[i];
                                            }
                                            for (i = 0; i < 31; i++)
                                            {
                                                tSendCrate.mChild1[i] = monthRateCol.mRateVals[j].mChild1[i];
                                            }
                                            for (i = 0; i < 31; i++)
                                            {
                                                tSendCrate.mChild2[i] = monthRateCol.mRateVals[j].mChild2[i];
                                            }
                                            for (i = 0; i < 31; i++)
                                            {
                                                tSendCrate.mChild3[i] = monthRateCol.mRateVals[j].mChild3[i];
                                            }
                                        }

                                        if (Unit)
                                        {
                                            for (i = 0; i < 31; i++)
                                            {
                                                tSendCrate.mUnit[i] = monthRateCol.mRateVals[j].mUnit[i];
                                            }
                                        }

                                        if (PP)
                                        {
                                            for (i = 0; i < 31; i++)
                                            {
                                                tSendCrate.mAdultpp[i] = monthRateCol.mRateVals[j].mAdultpp[i];
                                            }
                                            for (i = 0; i < 31; i++)
                                            {
                                                tSendCrate.mChild1pp[i] = monthRateCol.mRateVals[j].mChild1pp[i];
                                            }
                                            for (i = 0; i < 31; i++)
                                            {
                                                tSendCrate.mChild2pp[i] = monthRateCol.mRateVals[j].mChild2pp[i];
                                            }
                                            for (i = 0; i < 31; i++)
                                            {
                                                tSendCrate.mChild3pp[i] = monthRateCol.mRateVals[j].mChild3pp[i];
                                            }
                                        }

                                        // Quantities are copied for every row sent, whatever the
                                        // flags.
                                        for (i = 0; i < 31; i++)
                                        {
                                            tSendCrate.mQuantity[i] = monthRateCol.mRateVals[j].mQuantity[i];
                                        }

                                        tSendSdlRateVal.Add(tSendCrate);
                                    }
                                }

                                // One SdhRate per month is sent, holding every kept row of that
                                // month.
                                mSendCRates.mRateVals = tSendSdlRateVal.ToArray();

                                //Pretty Long Winded way to take our SdhRate and turn it to Binary Data for sending
                                byte[] toSend;
                                using (MemoryStream streamCrates = new MemoryStream())
                                {
                                    BinaryFormatter bin = new BinaryFormatter();
                                    bin.Serialize(streamCrates, mSendCRates);
                                    toSend = streamCrates.ToArray();
                                }

                                // The first failed month ends the loop with false; months already
                                // sent stay sent.
                                if (!SdlCache.PMS2WEB.UploadRateInfo(toSend))
                                {
                                    retVal = false;
                                    break;
                                }

                                retVal = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                retVal = false;
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw new Exception(SdlResources.getValue("strNotSaveRate"), ex);
            }

            return retVal;
        }
    }
}
