/*
 * Selects bookings by port Id and vehicle code; PortId is non-nullable, so an omitted one reads as
 * 0.
 */
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class BookingsByVehicleCodeBodyModel: BaseBodyModel
    {
        [DataMember]
        public long PortId { get; set; }
        [DataMember]
        public string VehicleCode { get; set; }
    }
}
