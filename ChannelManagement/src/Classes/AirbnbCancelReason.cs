/*
 * Copies a cancel reason from the SPMS2CRS type into this local class, keeping the reason text and
 * building a sub-reason list of its own.
 */
using System.Collections.Generic;

namespace ChannelManagement.Classes
{
    public class AirbnbCancelReason
    {
        public string Reason;
        public List<string> SubReasons;
        public static AirbnbCancelReason Map(SPMS2CRS.AirbnbCancelReason pReason)
        {
            AirbnbCancelReason lReason = new AirbnbCancelReason()
            {
                Reason = pReason.Reason
            };
            // SubReasons is never left null: a null or empty source list gives an empty list, and
            // otherwise each string is added in source order.
            lReason.SubReasons = new List<string>();
            if(pReason.SubReasons!=null && pReason.SubReasons.Count>0)
            {
                for(int i=0;i<pReason.SubReasons.Count;i++)
                {
                    lReason.SubReasons.Add(pReason.SubReasons[i]);
                }
            }
            return lReason;
        }

    }
}
