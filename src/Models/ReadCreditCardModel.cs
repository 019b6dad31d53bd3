/*
 * Holds a card's number, type id and expiry month and year as strings, with optional passenger,
 * card and client ids and no API key.
 */
using System.Runtime.Serialization;
using System.Web;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class ReadCreditCardModel
    {
        [DataMember]
        public long? PassengerId { get; set; }
        [DataMember]
        public long? CardId { get; set; }
        [DataMember]
        public long? RefClient { get; set; }
        [DataMember]
        public long? CardTypeId { get; set; }
        [DataMember]
        public string CardNumber { get; set; }
        [DataMember]
        public string ExpiryMonth { get; set; }
        [DataMember]
        public string ExpiryYear { get; set; }
    }
}
