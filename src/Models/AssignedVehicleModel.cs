/*
 * Describes a vehicle by registration, code, type, colour, make and model, together with its last
 * reported position and the time of that report.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;
using JalneNia.CommonClasses;

namespace JalneNia.CustomerBookingAPI.Models
{      
    public class AssignedVehicleModel
    {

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

        /// <summary>
        /// Longitude and Latitude are kept as text, not numbers; this class neither parses nor
        /// range-checks them.
        /// </summary>
        [DataMember]
        public string Longitude { get; set; }

        [DataMember]
        public string Latitude { get; set; }

        [DataMember]
        public DateTime? LastLocationUpdate { get; set; }
    }
}
