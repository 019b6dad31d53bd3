/*
 * Serializable flight record that ties a flight number and instruction to a facility, given by
 * nullable id, code and description. It also holds an address line, an address description and a
 * nullable suburb id, and nothing checks that these fields agree.
 */
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class FlightModel
    {
        [DataMember]
        public long? Id { get; set; }

        [DataMember]
        public string FlightNo { get; set; }

        [DataMember]
        public string Instruction { get; set; }

        [DataMember]
        public long? FacilityId { get; set; }

        [DataMember]
        public string FacilityCode { get; set; }

        [DataMember]
        public string FacilityDescription { get; set; }

        [DataMember]
        public string AddressDescription { get; set; }

        [DataMember]
        public string AddressLine { get; set; }

        [DataMember]
        public long? RefSuburb { get; set; }
    }
}
