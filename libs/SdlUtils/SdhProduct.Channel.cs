using System;
using System.Collections.Generic;
using System.Data.Common;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using SdlUtils.Enums;

namespace SdlUtils
{
    /// <summary>A product's settings that the channels read (SdlProducts), read on first use.</summary>
    public partial class SdhProduct
    {
        object[] mChannelValues;

        public bool IsHidden { get { return Convert.ToBoolean(channelValue(0) ?? false); } }
        public int DisplaySequence { get { return Convert.ToInt32(channelValue(1) ?? 0); } }

        object channelValue(int pIndex)
        {
            if (mChannelValues == null)
            {
                mChannelValues = ChannelValues.Read("SELECT IsHidden, DisplaySequence FROM SdlProducts WITH (NOLOCK) WHERE ProductID=" + ProductID, 2);
            }
            return mChannelValues[pIndex];
        }
    }

    /// <summary>A category's settings that the channels read (SdlProductTypes), read on first use.</summary>
    public partial class SdhProductType
    {
        object[] mChannelValues;

        public ProductTypeTypes ProductTypeType { get { return (ProductTypeTypes)Convert.ToInt32(channelValue(0) ?? 0); } }
        public bool Is24Hours { get { return Convert.ToBoolean(channelValue(1) ?? false); } }
        public int MaxPax { get { return Convert.ToInt32(channelValue(2) ?? 0); } }

        object channelValue(int pIndex)
        {
            if (mChannelValues == null)
            {
                mChannelValues = ChannelValues.Read("SELECT ProductTypeType, Is24Hours, MaxPax FROM SdlProductTypes WITH (NOLOCK) WHERE ProductTypeID=" + ProductTypeID, 3);
            }
            return mChannelValues[pIndex];
        }
    }

    public partial class SdhProductTypes
    {
        /// <summary>The category's name ("" where there is none).</summary>
        public static string getName(int pProductTypeID)
        {
            return SdlCache.GetProductTypeNameFromProductTypeID(pProductTypeID);
        }
    }

    /// <summary>A payment type's settings that the channels read (SdlPaymentTypes), read on first use.</summary>
    public partial class SdlPaymentType
    {
        object[] mChannelValues;

        public string Name { get { return Convert.ToString(channelValue(0) ?? Description); } }
        public bool DispSelection { get { return Convert.ToBoolean(channelValue(1) ?? false); } }

        object channelValue(int pIndex)
        {
            if (mChannelValues == null)
            {
                mChannelValues = ChannelValues.Read("SELECT Name, DispSelection FROM SdlPaymentTypes WITH (NOLOCK) WHERE PaymentTypeID=" + PaymentTypeID, 2);
            }
            return mChannelValues[pIndex];
        }
    }

    /// <summary>The interfaces the venue runs: the channel hub sync (SdVenue.CRSActive).</summary>
    public partial class SdlInterfaces
    {
        public bool CRSSync
        {
            get { return SdlCache.ActiveVenueFromDB.CRSActive; }
        }
    }

    static class ChannelValues
    {
        /// <summary>The columns of the first row a query gives (nulls where there is no row or the column is NULL).</summary>
        public static object[] Read(string pSQL, int pCount)
        {
            object[] lValues = new object[pCount];
            using (IDatabase lDb = DatabaseHandler.GetDatabaseHandler())
            {
                lDb.CreateCommand(pSQL, null);
                using (DbDataReader lReader = lDb.ExecuteReader())
                {
                    if (lReader.Read())
                    {
                        for (int i = 0; i < pCount; i++)
                        {
                            lValues[i] = lReader.IsDBNull(i) ? null : lReader.GetValue(i);
                        }
                    }
                }
            }
            return lValues;
        }
    }
}

namespace SdlUtils
{
    /// <summary>The last date a rate name has prices for (SdRateValues), read on first use.</summary>
    public partial class SdhRateName
    {
        object[] mChannelValues;

        public DateTime LastDate
        {
            get
            {
                if (mChannelValues == null)
                {
                    mChannelValues = ChannelValues.Read("SELECT MAX(RateDate) FROM SdRateValues WITH (NOLOCK) WHERE RateNameID=" + RateNameID, 1);
                }
                return mChannelValues[0] == null ? DateTime.MinValue : Convert.ToDateTime(mChannelValues[0]);
            }
        }
    }

    public partial class SdhRateNames
    {
        /// <summary>The rate names, active only unless pInclInActive; only the one of pRateNameID where it is above 0.</summary>
        public static List<SdhRateName> LoadAll(bool pInclInActive, int pRateNameID)
        {
            return SdlCache.RateNames.FindAll(R => (pInclInActive || R.IsActive) && (pRateNameID <= 0 || R.RateNameID == pRateNameID));
        }
    }
}
