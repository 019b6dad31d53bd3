/*
 * Filters one client's bookings by booking or reference number and a date range, with paging.
 * Every number and date member is non-nullable, so omitted ones read as 0 or DateTime.MinValue.
 */
using System;
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class ClientBookingBodyModel : BaseBodyModel
    {
        [DataMember]
        public string RefenceBookingNumber { get; set; }
        [DataMember]
        public string BookingNumber { get; set; }
        [DataMember]
        public DateTime FromDate { get; set; }
        [DataMember]
        public DateTime ToDate { get; set; }
        /// <summary>
        /// NoOfBookings and Page carry no bounds or defaults in this class.
        /// </summary>
        [DataMember]
        public int NoOfBookings { get; set; }
        [DataMember]
        public int Page { get; set; }
        [DataMember]
        public long ClientId { get; set; }
    }
}
