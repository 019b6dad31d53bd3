/*
 * Pairs a booking, named by both Id and number, with a pickup time; nothing here checks that the
 * two name the same booking.
 */
using System;
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class BookingPickupTimeModel : BaseBodyModel
    {
        [DataMember]
        public long BookingId { get; set; }
        [DataMember]
        public string BookingNumber { get; set; }
        [DataMember]
        public DateTime PickupTime { get; set; }
    }
}
