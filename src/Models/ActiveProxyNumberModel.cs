/*
 * Links a booking Id and status to a proxy number and session id; any member can be null when a
 * payload leaves it out.
 */
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class ActiveProxyNumberModel
    {
        [DataMember]
        public long? BookingId { get; set; }
        [DataMember]
        public long? BookingStatus { get; set; }
        [DataMember]
        public string ProxyNumber { get; set; }
        [DataMember]
        public string SessionId { get; set; }
    }
}
