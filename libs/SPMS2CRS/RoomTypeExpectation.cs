using System;
using System.Collections.Generic;
using System.Drawing;

namespace SPMS2CRS
{
    /// <summary>A guest expectation of a room type listing (type and details).</summary>
    [Serializable]
    public partial class RoomTypeExpectation
    {
        public String Type { get; set; }
        public String Details { get; set; }
    }
}
