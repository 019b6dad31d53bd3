using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    /// <summary>
    /// Model data of the payment credit/debit card type.
    /// </summary>
    [DataContract]
    public class CreditCardTypeModel
    {
        /// <summary>
        /// Primary key.
        /// </summary>
        /// <value>The identifier.</value>
        [DataMember]
        public long? id { get; set; }

        /// <summary>
        /// Credit/debit Card type description e.g. VISA.
        /// </summary>
        /// <value>The description.</value>
        [DataMember]
        public string Description { get; set; }
    }
}
