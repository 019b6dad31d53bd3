/*
 * Request and response shapes for listing chauffeurs by port. The request carries an optional port
 * id and chauffeur id. Each response row gives a chauffeur's code, name, mobile number, licence
 * expiry, device id and assigned vehicle.
 */
using System;
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{

    [DataContract]
    public class ChauffeursByPortRequest
    {

        [DataMember]
        public long? PortId { get; set; }

        [DataMember]
        public long? ChauffeurId { get; set; }
    }

    [DataContract]
    public class ChauffeursByPortResponse
    {
        /// <summary>
        /// The Order values fix the member sequence in the serialized output, from ChauffeurId at 1
        /// to Vehicle at 7.
        /// </summary>
        [DataMember(Order = 1)]
        public long? ChauffeurId { get; set; }

        [DataMember(Order = 2)]
        public string Code { get; set; }

        [DataMember(Order = 3)]
        public string Name { get; set; }

        [DataMember(Order = 4)]
        public string MobileNumber { get; set; }

        [DataMember(Order = 5)]
        public DateTime? LicenseExpiryDate { get; set; }

        [DataMember(Order = 6)]
        public string DeviceId { get; set; }

        private AssignedVehicleModel m_Vehicle;

        [DataMember(Order = 7)]
        public AssignedVehicleModel Vehicle
        {
            get { return m_Vehicle; }
            set { m_Vehicle = value; }
        }
    }
}
