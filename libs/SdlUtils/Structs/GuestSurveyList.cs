using System;

namespace SdlUtils.Structs
{
    /// <summary>A survey (review) a guest gave on a stay (SdGuestSurveys): where from, when, the score and what was written, and the reply.</summary>
    public class GuestSurveyList
    {
        public int SurveyID;
        public int ReservationID = -1;
        public string Source = "";
        public DateTime SurveyDate;
        public decimal Score;
        public string Headline = "";
        public string Positive = "";
        public string Negative = "";
        public string Reply = "";
    }
}
