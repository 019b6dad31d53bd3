/*
 * Searches bookings by booking Id, user Id, passenger name, phone or email, with paging.
 * BookingDates is text, not a DateTime, and this class does not parse it.
 */
using System;
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class OtherBookingsBodyModel: BaseBodyModel
    {
        [DataMember]
        public long? Id { get; set; }
        [DataMember]
        public long? UserId { get; set; }
        [DataMember]
        public String BookingDates { get; set; }
        /// <summary>
        /// NoOfBookings and Page are non-nullable ints, so omitted values read as 0.
        /// </summary>
        [DataMember]
        public int NoOfBookings { get; set; }
        [DataMember]
        public int Page { get; set; }
        [DataMember]
        public string Firstname { get; set; }
        [DataMember]
        public string Surname { get; set; }
        [DataMember]
        public string PhoneNumber { get; set; }
        [DataMember]
        public string Email { get; set; }
    }
}
