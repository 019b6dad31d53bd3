/*
 * Holds a state, city and address as text for a locality lookup. Unlike most body models here, it
 * does not extend BaseBodyModel.
 */
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class LocalityByAddressBodyModel
    {
        [DataMember]
        public string State { get; set; }
        [DataMember]
        public string City { get; set; }
        [DataMember]
        public string Address { get; set; }
    }
}
