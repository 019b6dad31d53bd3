/*
 * Carries one vehicle's identity and description along with its NextBooking value; every property
 * here is a data member, so all of them are serialized.
 */
using System;
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class AvailableVehiclesByPort
    {
        /// <summary>
        /// Nullable, so a vehicle without an id serializes as null rather than 0.
        /// </summary>
        [DataMember]
        public Int64? VehicleId { get; set; }

        [DataMember]
        public string RegoNumber { get; set; }

        [DataMember]
        public string Code { get; set; }

        [DataMember]
        public string VehicleType { get; set; }

        [DataMember]
        public string Colour { get; set; }

        [DataMember]
        public string Make { get; set; }

        [DataMember]
        public string Model { get; set; }

        [DataMember]
        public NextBooking NextBooking { get; set; }
    }
}
