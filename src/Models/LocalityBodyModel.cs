/*
 * Request body with a single Port string and no API key member.
 */
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class LocalityBodyModel
    {
        [DataMember]
        public string Port { get; set; }
    }
}
