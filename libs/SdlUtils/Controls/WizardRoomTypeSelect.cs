using System.Collections.Generic;

namespace SdlUtils.Controls
{
    /// <summary>A room type of the booking wizard's room-type select, with its rooms free for the stay.</summary>
    public class WizardRoomTypeSelect
    {
        public int ProductTypeID;
        public string Name = "";
        public int MaxPax;
        public List<int> FreeProductIDs = new List<int>();
    }
}
