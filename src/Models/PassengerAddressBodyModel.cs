/*
 * Names a passenger and a client by Id; both are non-nullable, so an omitted one reads as 0.
 */
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class PassengerAddressBodyModel : BaseBodyModel
    {
        [DataMember]
        public long PassengerId { get; set; }
        [DataMember]
        public long ClientId { get; set; }
    }
}
