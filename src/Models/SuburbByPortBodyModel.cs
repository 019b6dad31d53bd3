/*
 * Holds one PortId; as a plain long it is 0 when omitted.
 */
using System.Runtime.Serialization;
using System.Web;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class SuburbByPortBodyModel
    {
        [DataMember]
        public long PortId { get; set; }

    }
}
