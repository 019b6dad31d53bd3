/*
 * Names the booking whose vehicle is tracked, by booking number.
 */
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class VehicleTrackingBodyModel : BaseBodyModel
    {
        [DataMember]
        public string BookingNumber { get; set; }
    }
}
