using SdlUtils.Enums;

namespace SdlUtils.Structs
{
    /// <summary>A change that the website made (a reservation as it was and as it is, a transaction) for automated correspondence.</summary>
    public struct WebAutoamtedCorrespondenceStruct
    {
        public AutomatedCorrespondenceType AutomatedType;
        public SdhReservation OldRes;
        public SdhReservation NewRes;
        public SdhTransaction Trans;
    }
}
