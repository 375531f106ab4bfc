using SdlUtils.Structs;

namespace SdlUtils
{
    /// <summary>A group booking: the group's own reservation (its name and payer) and its members (SdReservations.Group_ReservationID).</summary>
    public partial class SdhGroupReservation
    {
        /// <summary>
        /// Adds a member to the group of GroupReservationID (a member's ID names its group): a reservation made as the
        /// wizard does, under the group's name, and its payer and rate where the details give none, with its stay charged.
        /// </summary>
        public static bool AddGroupMember(NewReservationWizardDetails pNewResDetails, string pActiveTerminalID)
        {
            SdhReservation lGroup = new SdhReservation(pNewResDetails.GroupReservationID);
            if (lGroup.ReservationID > 0 && lGroup.GroupReservationID > 0)
            {
                lGroup = new SdhReservation(lGroup.GroupReservationID);
            }
            if (lGroup.ReservationID <= 0)
            {
                return false;
            }
            pNewResDetails.GroupReservationID = lGroup.ReservationID;
            pNewResDetails.GroupName = lGroup.GroupName;
            pNewResDetails.AgentAccountID = pNewResDetails.AgentAccountID > 0 ? pNewResDetails.AgentAccountID : lGroup.AgentAccountID;
            pNewResDetails.RateNameID = pNewResDetails.RateNameID > 0 ? pNewResDetails.RateNameID : lGroup.RateNameID;
            ResponseStruct lMade = SdhReservation.CreateNewReservation(pNewResDetails, pNewResDetails.ProductID, pActiveTerminalID);
            if (lMade.Result)
            {
                SdhReservation.SaveWizardReservationTrans(lMade.ID, pActiveTerminalID, pNewResDetails);
            }
            return lMade.Result;
        }
    }
}
