/*
 * Holds one Booking.com opportunity and the action chosen for it as a plain serializable record.
 * Nothing is initialised, so the texts, Categories and Image stay null and the IDs stay 0 until a
 * caller sets them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace SPMS2CRS
{
    /// <summary>A Booking.com opportunity (a suggestion to improve the listing) and the action chosen for it.</summary>
    [Serializable]
    public partial class BDCOpportunity
    {
        public String OpportunityID { get; set; }
        public String Category { get; set; }
        /// <summary>
        /// Kept apart from the single Category text, and nothing here keeps the two in step.
        /// </summary>
        public List<BDCOppCategory> Categories { get; set; }
        public String Title { get; set; }
        public String Description { get; set; }
        public String Instructions { get; set; }
        public String CTA { get; set; }
        public String URL { get; set; }
        public String DestinationAPI { get; set; }
        public String Implementation { get; set; }
        public byte[] Image { get; set; }
        public String Action { get; set; }
        public int VenueID { get; set; }
        public int ChannelPropertyID { get; set; }
    }
}
