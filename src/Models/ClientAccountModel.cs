/*
 * Serializable client account record with code, description, account number, and default contact
 * name, phone and email, plus postcode, state and special instructions. IsActive and
 * IsOrderNumberRequired are plain bools, so they read false when absent; the nullable Id stays
 * null.
 */
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class ClientAccountModel
    {
        [DataMember]
        public long? Id { get; set; }

        [DataMember]
        public string Code { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string AccountNo { get; set; }

        [DataMember]
        public string DefaultContactName { get; set; }

        [DataMember]
        public string DefaultContactPhone { get; set; }

        [DataMember]
        public string DefaultContactEmail { get; set; }

        [DataMember]
        public bool IsActive { get; set; }

        [DataMember]
        public bool IsOrderNumberRequired { get; set; }

        [DataMember]
        public string Postcode { get; set; }

        [DataMember]
        public string State { get; set; }

        [DataMember]
        public string ClientSpecialInstructions { get; set; }

    }
}
