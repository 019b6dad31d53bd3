/*
 * Request body for booking lookups, combining identifiers, a date range, a page value, name and
 * flight filters, and status and id arrays, plus the inherited BookingApiKey.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using System.Web;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class BookingBodyModel : BaseBodyModel
    {
        [DataMember]
        public long? Id { get; set; }
        [DataMember]
        public long? UserId { get; set; }
        [DataMember]
        public string BookingNumber { get; set; }
        /// <summary>
        /// FromDate, ToDate and Date are non-nullable DateTime values, so when a request omits them
        /// they hold DateTime.MinValue rather than null.
        /// </summary>
        [DataMember]
        public DateTime FromDate { get; set; }
        [DataMember]
        public DateTime ToDate { get; set; }
        [DataMember]
        public string BookingDates { get; set; }
        [DataMember]
        public int NoOfBookings { get; set; }
        [DataMember]
        public int Page { get; set; }
        [DataMember]
        public DateTime Date { get; set; }
        [DataMember]
        public string AddressType { get; set; }
        [DataMember]
        public string FlightNumber { get; set; }
        [DataMember]
        public string Surname { get; set; }
        [DataMember]
        public string CrewId { get; set; }
        [DataMember]
        public long ClientId { get; set; }
        /// <summary>
        /// Neither array has an initializer, so each stays null when the request leaves it out.
        /// </summary>
        [DataMember]
        public int[] BookingStatusIds { get; set; }
        [DataMember]
        public int[] BookingIds { get; set; }
    }
}
