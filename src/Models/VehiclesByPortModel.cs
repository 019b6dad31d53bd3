/*
 * Describes a vehicle at a port: its identity and description, last known position, speed and
 * update time, and chauffeur ids. The numeric and time values are all nullable.
 */
using System;
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class VehiclesByPortModel
    {
        [DataMember]
        public Int64? VehicleId { get; set; }

        #region Fields

        #endregion

        #region Properties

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
        public Double? Longitude { get; set; }

        [DataMember]
        public Double? Latitude { get; set; }

        [DataMember]
        public Double? Speed { get; set; }

        [DataMember]
        public DateTime? LastLocationUpdate { get; set; }

        [DataMember]
        public Int64? ChauffeurId { get; set; }

        [DataMember]
        public Int64? ChauffeurStatusId { get; set; }

        /// <summary>
        /// Lacks [DataMember], so under the type's data contract this property is left out of
        /// serialization, unlike NextBooking in AvailableVehiclesByPort.
        /// </summary>
        public NextBooking NextBooking { get; set; }
        #endregion
    }
}
