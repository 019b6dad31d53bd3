/*
 * Holds a port, message time, pickup time and vehicle type for reservation information. Every
 * member is nullable, and the class does not extend BaseBodyModel.
 */
using System;
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class ReservationInfoBodyModel
    {
        [DataMember]
        public long? PortId { get; set; }
        [DataMember]
        public DateTime? MessageDate { get; set; }
        [DataMember]
        public DateTime? PickupDateTime { get; set; }
        [DataMember]
        public long? VehicleTypeId { get; set; }
    }
}
