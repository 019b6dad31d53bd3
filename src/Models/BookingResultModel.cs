using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    /// <summary>
    /// Result of saving or pricing a booking, returned to the caller.
    /// </summary>
    public class BookingResultModel
    {
        /// <summary>
        /// Starts as an empty list so a new result can take sundry items without a null check. The
        /// setter still accepts null.
        /// </summary>
        private List<BookingSundriesModel> m_BookingSundriesList = new List<BookingSundriesModel>();

        [DataMember]
        public long? Id { get; set; }

        /// <summary>
        /// BookingId has no [DataMember], unlike Id.
        /// </summary>
        public long? BookingId { get; set; }

        /// <summary>
        /// This property will contain the generated Booking Number value.
        /// This is the Booking Number that the user will use when referring to his/her booking.
        /// This property has a 1-1 correspondence on the Booking Id property.
        /// 
        /// RESERVED.
        /// </summary>
        [DataMember]
        public string BookingNumber { get; set; }

        [DataMember]
        public string ClientReferenceNo { get; set; }

        [DataMember]
        public decimal? PriceComputed { get; set; }

        [DataMember]
        public DateTime DateCompleted { get; set; }

        [DataMember]
        public List<BookingSundriesModel> BookingSundriesList { get { return m_BookingSundriesList; } set { m_BookingSundriesList = value; } }
    }

}
