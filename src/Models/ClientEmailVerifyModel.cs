/*
 * Result of an email lookup: whether the address exists and the matching client id.
 */
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class ClientEmailVerifyModel
    {
        [DataMember]
        public bool IsEmailExist { get; set; }

        [DataMember]
        public long? ClientId { get; set; }
    }
}
