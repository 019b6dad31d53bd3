/*
 * Serializable lookup record for a booking point type, holding a nullable id, a code and a
 * description.
 */
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class BookingPointTypeModel
    {
        [DataMember] public long? Id { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public string Code { get; set; }


    }
}
