/*
 * Names one port by Id; an omitted PortId reads as 0.
 */
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class PortBodyModel: BaseBodyModel
    {
        [DataMember]
        public long PortId { get; set; }
    }
}
