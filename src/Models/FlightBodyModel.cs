/*
 * Request body holding one Port string, without BaseBodyModel's API key.
 */
using System.Runtime.Serialization;
using System.Web;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class FlightBodyModel 
    {
        [DataMember]
        public string Port { get; set; }
    }
}
