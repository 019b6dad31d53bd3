/*
 * Holds a client account's description, default contact details, postcode and state, and special
 * instructions for serialization, with several members renamed on the wire.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;
using JalneNia.CommonClasses;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class ClientAccountDetailsModel
    {
        [DataMember]
        public long Id { get; set; }

        /// <summary>
        /// Code has no [DataMember] while the class has [DataContract], so DataContractSerializer
        /// and Json.NET both leave it out.
        /// </summary>
        public string Code { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember(Name = "contactName")]
        [JsonProperty("contactName")]
        public string DefaultContactName { get; set; }

        /// <summary>
        /// Json.NET prefers the [JsonProperty] name over the [DataMember] name. This property is
        /// therefore written as contactPhone in JSON but as ContactPhone by DataContractSerializer,
        /// and DefaultContactEmail differs in the same way.
        /// </summary>
        [DataMember(Name = "ContactPhone")]
        [JsonProperty("contactPhone")]
        public string DefaultContactPhone { get; set; }

        [DataMember(Name = "ContactEmail")]
        [JsonProperty("contactEmail")]
        public string DefaultContactEmail { get; set; }

        [DataMember]
        public string PostCode { get; set; }

        [DataMember]
        public string State { get; set; }

        [DataMember(Name = "adminInstructions")]
        [JsonProperty("adminInstructions")]
        public string ClientSpecialInstructions { get; set; }
    }
}
