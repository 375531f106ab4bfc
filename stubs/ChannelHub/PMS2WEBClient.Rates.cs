// Stand-in for the channel hub (see PMS2WEBClient.cs): rates, restrictions, products, specials, agents and languages.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using SPMS2CRS;

namespace ChannelHub
{
    public partial class PMS2WEBClient
    {
        const string RATENAME = "RateName", RATEVALUES = "RateValues", RATERULE = "RateRule", PRODUCT = "Product", PRODUCTTYPE = "ProductType",
                     VENUESPECIAL = "VenueSpecial", AGENTS = "Agents";

        #region Rates

        /// <summary>Links a rate of the venue to a channel (property); the channel's rates then list it.</summary>
        public bool UpdateChannelManagerRateInfo2(byte[] pData)
        {
            SdlVenueChannel.ChannelManagerRateInfo lRate = (SdlVenueChannel.ChannelManagerRateInfo)HubStore.Deserialize(pData);
            if (lRate.VenueID <= 0 || lRate.ChannelID <= 0 || lRate.RateNameID <= 0)
            {
                return false;
            }
            HubStore.Save(RATEINFO, lRate.VenueID, lRate.ChannelID, Math.Max(lRate.ChannelPropertyID, 0), lRate.RateNameID, lRate, true);
            RemoveChannelManagementRateCodes(lRate.ChannelID, lRate.VenueID);
            return true;
        }

        /// <summary>Unlinks the rates of a channel (property) from the venue.</summary>
        public bool RemoveChannelManagementRates2(int pChannelID, int pVenueID, int pChannelPropertyID)
        {
            HubStore.Delete(RATEINFO, pVenueID, pChannelID, Math.Max(pChannelPropertyID, 0));
            return true;
        }

        /// <summary>Makes the channel's rate codes the rates linked to it now (codes of rates no longer linked go).</summary>
        public bool RemoveChannelManagementRateCodes(int pChannelID, int pVenueID)
        {
            List<VenueChannelInfo> lInfos = HubStore.Values<VenueChannelInfo>(VENUECHANNEL, pVenueID, pChannelID);
            if (lInfos.Count == 0)
            {
                return false;
            }
            List<VenueChannelRatesStruct> lCodes = lInfos[0].mVenueChannel.Rates ?? new List<VenueChannelRatesStruct>();
            lInfos[0].mVenueChannel.Rates = HubStore.Values<SdlVenueChannel.ChannelManagerRateInfo>(RATEINFO, pVenueID, pChannelID).GroupBy(R => R.RateNameID)
                .Select(G => lCodes.Any(C => C.RateNameID == G.Key) ? lCodes.First(C => C.RateNameID == G.Key)
                                                                    : new VenueChannelRatesStruct() { ChannelID = pChannelID, VenueID = pVenueID, RateNameID = G.Key, RateName = G.First().RateName, RateCode = G.First().RateName })
                .ToList();
            HubStore.Save(VENUECHANNEL, pVenueID, pChannelID, -1, pChannelID, lInfos[0]);
            return true;
        }

        /// <summary>What the public rate includes, as linked to the channel ("" where the rate is not linked).</summary>
        public string GetRateDescription(int pVenueID, int pChannelID, int pRateNameID)
        {
            SdlVenueChannel.ChannelManagerRateInfo lRate = HubStore.Values<SdlVenueChannel.ChannelManagerRateInfo>(RATEINFO, pVenueID, pChannelID, -1, pRateNameID).FirstOrDefault();
            return lRate == null ? "" : lRate.RateDesc;
        }

        /// <summary>Which of the named channels (comma-separated) have rates linked: the own website ones, or the others.</summary>
        public string[] GetRatesLinkedToChannel(bool pOwnWebsite, int pVenueID, string pChannelNames)
        {
            List<string> lNames = (pChannelNames ?? "").Split(',').Select(N => N.Trim()).ToList();
            List<int> lLinked = HubStore.Values<SdlVenueChannel.ChannelManagerRateInfo>(RATEINFO, pVenueID).Select(R => R.ChannelID).Distinct().ToList();
            return HubStore.Values<VenueChannelInfo>(VENUECHANNEL, pVenueID)
                           .Where(C => C.mChannel.OwnWebsiteChannel == pOwnWebsite && lLinked.Contains(C.mChannel.ChannelID) && lNames.Contains(C.mChannel.Name))
                           .Select(C => C.mChannel.Name).ToArray();
        }

        public bool UploadRateName(byte[] pData)
        {
            SPMS2CRS.SdhRateName lRate = (SPMS2CRS.SdhRateName)HubStore.Deserialize(pData);
            if (lRate.VenueID <= 0 || lRate.RateNameID <= 0 || String.IsNullOrEmpty(lRate.Name))
            {
                return false;
            }
            HubStore.Save(RATENAME, lRate.VenueID, -1, -1, lRate.RateNameID, lRate);
            return true;
        }

        /// <summary>Keeps a month of a rate's prices (it replaces what the hub held for that rate and month).</summary>
        public bool UploadRateInfo(byte[] pData)
        {
            SdhRate lRate = (SdhRate)HubStore.Deserialize(pData);
            if (lRate.mRateVals == null || lRate.mRateVals.Length == 0)
            {
                return false;
            }
            SdhRate.RateValues lFirst = lRate.mRateVals[0];
            HubStore.Save(RATEVALUES, lFirst.mVenueID, -1, lFirst.mRateNameID, lFirst.mYear * 100 + lFirst.mMonth, lRate, true);
            return true;
        }

        #endregion

        #region Restrictions

        public bool UploadRateRules(byte[] pData)
        {
            foreach (RateRule lRule in (List<RateRule>)HubStore.Deserialize(pData))
            {
                int lID = lRule.RateRuleID > 0 ? lRule.RateRuleID : HubStore.NextKey(RATERULE);
                HubStore.Save(RATERULE, lRule.VenueID, lRule.ChannelID, Math.Max(lRule.PublicRateID, 0), lID, new RateRule.Rule()
                {
                    RateRuleID = lID, VenueID = lRule.VenueID, ChannelID = lRule.ChannelID, ProductTypeID = lRule.ProductTypeID, PublicRateID = lRule.PublicRateID,
                    CompanyRateID = lRule.CompanyRateID, RuleType = (int)lRule.Type, RuleValue = lRule.Value, OffsetType = lRule.OffsetType, FromDate = lRule.FromDate,
                    ToDate = lRule.ToDate, DateCreated = DateTime.Now, IsActive = lRule.IsActive, Updated = lRule.Updated, Guid = lRule.Guid
                });
            }
            return true;
        }

        public bool GetVenueChannelRateRules(int pVenueID, int pChannelID, int pPublicRateID, out byte[] pData)
        {
            pData = HubStore.Serialize(HubStore.Values<RateRule.Rule>(RATERULE, pVenueID, pChannelID, Math.Max(pPublicRateID, 0)).ToArray());
            return true;
        }

        /// <summary>Deletes restrictions (pDelete), or marks them inactive where the channel must be sent them again.</summary>
        public bool DeleteRateRules(byte[] pData, bool pDelete)
        {
            foreach (RateRule.Rule lRule in (List<RateRule.Rule>)HubStore.Deserialize(pData))
            {
                if (pDelete)
                {
                    HubStore.Delete(RATERULE, lRule.VenueID, -1, -1, lRule.RateRuleID);
                }
                else
                {
                    lRule.IsActive = false;
                    lRule.Updated = true;
                    HubStore.Save(RATERULE, lRule.VenueID, lRule.ChannelID, Math.Max(lRule.PublicRateID, 0), lRule.RateRuleID, lRule);
                }
            }
            return true;
        }

        #endregion

        #region Products

        public bool ProductTypeExists(int pChannelID, int pVenueID, string pName, int pProductTypeID, out int pFoundID)
        {
            SdlProductType lType = HubStore.Values<SdlProductType>(PRODUCTTYPE, pVenueID).FirstOrDefault(T => String.Equals(T.Type, pName, StringComparison.OrdinalIgnoreCase) && T.ProductTypeID != pProductTypeID);
            pFoundID = lType == null ? -1 : lType.ProductTypeID;
            return lType != null;
        }

        public bool UploadProductTypeInfo(byte[] pData, out int pProductTypeID)
        {
            SdlProductType lType = (SdlProductType)HubStore.Deserialize(pData);
            pProductTypeID = -1;
            if (lType.VenueID <= 0 || String.IsNullOrEmpty(lType.Type))
            {
                return false;
            }
            lType.ProductTypeID = lType.ProductTypeID > 0 ? lType.ProductTypeID : HubStore.NextKey(PRODUCTTYPE);
            HubStore.Save(PRODUCTTYPE, lType.VenueID, lType.ChannelID, -1, lType.ProductTypeID, lType);
            pProductTypeID = lType.ProductTypeID;
            return true;
        }

        public bool UploadProductInfo(byte[] pData, out int pProductID)
        {
            SdlProduct lProduct = (SdlProduct)HubStore.Deserialize(pData);
            pProductID = -1;
            if (lProduct.VenueID <= 0 || String.IsNullOrEmpty(lProduct.Code))
            {
                return false;
            }
            lProduct.ProductID = lProduct.ProductID > 0 ? lProduct.ProductID : HubStore.NextKey(PRODUCT);
            HubStore.Save(PRODUCT, lProduct.VenueID, lProduct.ChannelID, -1, lProduct.ProductID, lProduct);
            pProductID = lProduct.ProductID;
            return true;
        }

        public bool DownloadVenueProducts(int pVenueID, out byte[] pData)
        {
            pData = HubStore.Serialize(HubStore.Values<SdlProduct>(PRODUCT, pVenueID).ToArray());
            return true;
        }

        public bool DeleteVenueProducts(int pVenueID)
        {
            HubStore.Delete(PRODUCT, pVenueID);
            return true;
        }

        #endregion

        #region Own website

        /// <summary>The special templates the hub offers: those the venues' specials use.</summary>
        public bool DownloadSpecials(out byte[] pData)
        {
            pData = HubStore.Serialize(HubStore.Values<SdlChannelVenueSpecial>(VENUESPECIAL).GroupBy(S => S.SpecialID)
                                               .Select(G => new SdlSpecial() { SpecialID = G.Key, Description = G.First().Description }).ToArray());
            return true;
        }

        /// <summary>Keeps the venue's specials on a channel (they replace what it held).</summary>
        public bool UploadChannelVenueSpecials(int pChannelID, int pVenueID, byte[] pData)
        {
            HubStore.Delete(VENUESPECIAL, pVenueID, Math.Max(pChannelID, 0));
            foreach (SdlChannelVenueSpecial lSpecial in (SdlChannelVenueSpecial[])HubStore.Deserialize(pData))
            {
                lSpecial.ChannelVenueSpecialID = lSpecial.ChannelVenueSpecialID > 0 ? lSpecial.ChannelVenueSpecialID : HubStore.NextKey(VENUESPECIAL);
                HubStore.Save(VENUESPECIAL, pVenueID, Math.Max(pChannelID, 0), -1, lSpecial.ChannelVenueSpecialID, lSpecial);
            }
            return true;
        }

        public bool DownloadVenueSpecials(int pVenueID, out byte[] pData)
        {
            pData = HubStore.Serialize(HubStore.Values<SdlChannelVenueSpecial>(VENUESPECIAL, pVenueID).ToArray());
            return true;
        }

        /// <summary>Keeps a gallery image of the own website (bytes: the serialised picture).</summary>
        public bool UploadGalleryImageInfo(byte[] pData, int pVenueID, int pImageID)
        {
            Bitmap lImage = (Bitmap)HubStore.Deserialize(pData);
            if (lImage == null || pImageID <= 0)
            {
                return false;
            }
            HubStore.Save(GALLERY, pVenueID, -1, 0, pImageID, new SdlImage.ImageStruct() { Image = lImage, VenueID = pVenueID, TagID = pImageID });
            return true;
        }

        /// <summary>Deletes a gallery image of the own website (all of them for -1).</summary>
        public bool DeleteGalleryImageInfo(int pVenueID, int pImageID)
        {
            HubStore.Delete(GALLERY, pVenueID, -1, 0, pImageID);
            return true;
        }

        /// <summary>Keeps the travel agents of the own website (as the venue sends them).</summary>
        public bool UploadSemperChannelAgents(int pVenueID, int pChannelID, byte[] pData)
        {
            HubStore.Save(AGENTS, pVenueID, pChannelID, -1, pChannelID, pData);
            return true;
        }

        public bool GetSemperChannelAgents(int pVenueID, int pChannelID, out byte[] pData)
        {
            pData = HubStore.Values<byte[]>(AGENTS, pVenueID, pChannelID).FirstOrDefault();
            return pData != null;
        }

        /// <summary>The languages the hub's websites speak: the neutral cultures the runtime knows, with their Airbnb locale.</summary>
        public bool GetLanguages(out byte[] pData)
        {
            pData = HubStore.Serialize(CultureInfo.GetCultures(CultureTypes.NeutralCultures).Where(C => C.LCID != CultureInfo.InvariantCulture.LCID && C.TwoLetterISOLanguageName.Length == 2)
                                                  .Select(C => new SdlLanguage() { LanguageID = C.LCID, Name = C.EnglishName, Alpha2Code = C.TwoLetterISOLanguageName, Alpha3Code = C.ThreeLetterISOLanguageName, AirbnbLocale = C.TwoLetterISOLanguageName })
                                                  .OrderBy(L => L.Name).ToList());
            return true;
        }

        #endregion
    }
}
