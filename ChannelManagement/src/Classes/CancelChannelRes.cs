/*
 * Holds the data for a request to cancel a channel reservation and converts it into
 * SPMS2CRS.CancelChannelRes. The conversion runs only one way; nothing here builds this class from
 * the SPMS2CRS type.
 */
using System;

namespace ChannelManagement.Classes
{
	public class CancelChannelRes
	{
        public int ChannelID;
        public int VenueID;
        public int ChannelPropertyID;
        public String WebResNumber;
        public String CancelReason;
        public String CancelSubReason;
        public String MessageToGuest;
        public String MessageToChannel;

        /// <summary>
        /// Copies all eight fields unchanged; null strings stay null, and a null argument throws
        /// NullReferenceException.
        /// </summary>
        public static SPMS2CRS.CancelChannelRes Map(CancelChannelRes pCancelChannelRes)
        {
            return new SPMS2CRS.CancelChannelRes
            {
                CancelReason = pCancelChannelRes.CancelReason,
                CancelSubReason = pCancelChannelRes.CancelSubReason,
                ChannelID = pCancelChannelRes.ChannelID,
                ChannelPropertyID = pCancelChannelRes.ChannelPropertyID,
                MessageToChannel = pCancelChannelRes.MessageToChannel,
                MessageToGuest = pCancelChannelRes.MessageToGuest,
                VenueID = pCancelChannelRes.VenueID,
                WebResNumber = pCancelChannelRes.WebResNumber
            };
        }
    }
}
