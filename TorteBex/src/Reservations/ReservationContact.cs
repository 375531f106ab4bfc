using System;

namespace TorteBex.Reservations
{
    public class ReservationContact
    {
        /// <summary>The reservations staying in the period with their main contact's e-mail address, telephone numbers and postal address.</summary>
        public Report ReservationContactReport(DateTime pStartDate, DateTime pEndDate)
        {
            ReservationBy.Selection lSelection = new ReservationBy.Selection()
            {
                Title = "Reservation Contact", StartDate = pStartDate, EndDate = pEndDate,
                Extras = new[] { "E-mail", "C.EmailAddress", "Telephone", "C.TelNumberWork", "Cell", "C.TelNumberCell", "Address", "C.AddressPostalAddress", "City", "C.AddressPostalCity" }
            };
            lSelection.Description.Add("This report lists all reservations with the main contact details for the dates specified by the user.");
            return ReservationBy.List(lSelection);
        }
    }
}
