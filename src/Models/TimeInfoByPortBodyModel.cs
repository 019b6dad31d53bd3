/*
 * Holds one non-nullable PortId, which defaults to 0 if absent.
 */
using System.Runtime.Serialization;
using System.Web;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class TimeInfoByPortBodyModel
    {
        [DataMember]
        public long PortId { get; set; }

    }
}
