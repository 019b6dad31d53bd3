/*
 * Carries card details and an action for a card change on a user or passenger: identifiers, PAN,
 * currency, a unique id, and expiry month and year as strings.
 */
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    public class UpdateCardBodyModel : BaseBodyModel
    {
        [DataMember]
        public long? UserId { get; set; }

        [DataMember]
        public long? PassengerId { get; set; }

        [DataMember]
        public long? CardId { get; set; }

        [DataMember]
        public string PAN { get; set; }

        /// <summary>
        /// When an instance is made through its constructor, ISOCurrencyCode starts as AUD and
        /// keeps it unless another value, null included, is assigned.
        /// </summary>
        [DataMember]
        public string ISOCurrencyCode { get; set; } = "AUD";

        [DataMember]
        public string UniqueId { get; set; }

        [DataMember]
        public string ExpiryMonth { get; set; }

        [DataMember]
        public string ExpiryYear { get; set; }

        [DataMember]
        public string Action { get; set; }
    }
}
