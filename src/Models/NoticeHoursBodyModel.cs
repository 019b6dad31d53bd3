/*
 * Request body with optional port and vehicle type ids, either of which may be null, and no API
 * key.
 */
using System.Runtime.Serialization;
using System.Web;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class NoticeHoursBodyModel
    {
        [DataMember]
        public long? PortId { get; set; }
        [DataMember]
        public long? VehicleTypeId { get; set; }
    }
}
