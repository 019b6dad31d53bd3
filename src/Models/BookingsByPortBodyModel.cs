/*
 * Selects bookings for one port between two dates. Both dates are non-nullable, so omitted ones
 * read as DateTime.MinValue, and nothing here orders them.
 */
using System;
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class BookingsByPortBodyModel: BaseBodyModel
    {
        [DataMember]
        public long PortId { get; set; }
        [DataMember]
        public DateTime FromDate { get; set; }
        [DataMember]
        public DateTime ToDate { get; set; }
    }
}
