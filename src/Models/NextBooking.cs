/*
 * Summarizes a booking with its number, dates, vehicle, status and client sensitivity level; every
 * member is nullable.
 */
using System;
using System.Runtime.Serialization;
using JalneNia.CommonClasses;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class NextBooking
    {
        [DataMember]
        public long? BookingId { get; set; }

        [DataMember]
        public string BookingNumber { get; set; }

        [DataMember]
        public DateTime? BookingDate { get; set; }

        [DataMember]
        public DateTime? PickupTime { get; set; }

        [DataMember]
        public long? RefVehicle { get; set; }

        [DataMember]
        public long? RefBookingStatus { get; set; }

        [DataMember]
        public long? ClientSensitivityLevel { get; set; }

        /// <summary>
        /// PortDateTime has no [DataMember] inside a [DataContract] class, so DataContract-based
        /// serializers leave it out and it holds only values set in code.
        /// </summary>
        public DateTime? PortDateTime { get; set; }
    }
    

}
