/*
 * Names credit cards by an array of Ids, any entry of which may be null, plus an optional
 * passenger Id.
 */
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class CreditCardBodyModel : BaseBodyModel
    {
        [DataMember]
        public long?[] Ids { get; set; }
        [DataMember]
        public long? PassengerId { get; set; }
    }
}
