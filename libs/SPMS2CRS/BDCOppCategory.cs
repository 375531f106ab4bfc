using System;
using System.Collections.Generic;
using System.Drawing;

namespace SPMS2CRS
{
    /// <summary>A category of a Booking.com opportunity.</summary>
    [Serializable]
    public partial class BDCOppCategory
    {
        public String CategoryName { get; set; }
    }
}
