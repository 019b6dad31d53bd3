using System;
using System.Web;

namespace JalneNia.CustomerBookingAPI.Models
{
    /// <summary>
    /// Request and result for a booking status change.
    /// </summary>
    public class UpdateBookingStatusModel
    {
        public Int64 BookingId { set; get; }

        public Int64 BookingStatusId { set; get; }
        public DateTime BookingStatusDate { set; get; }

        //Only set statusid, statusdate and bookingid when updating booking status in booking process.

        public String BookingApiKey { set; get; }
        /// <summary>
        /// Left null when the change assigns no vehicle or chauffeur.
        /// </summary>
        public Int64? BookingRefVehicle { set; get; }
        public Int64? BookingRefChauffeur { set; get; }
        public String Message { set; get; }

        /// <summary>
        /// Read together with Message, which holds the outcome text.
        /// </summary>
        public Boolean IsSuccess { set; get; }

    }
}
