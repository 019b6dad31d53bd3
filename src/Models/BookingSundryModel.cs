/*
 * Serializable lookup record for a sundry item with code, description, nullable amount and active
 * flag. Unlike BookingSundriesModel, this class is itself marked as a data contract.
 */
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class BookingSundryModel
    {
        [DataMember]
        public long? Id { get; set; }

        [DataMember]
        public string Code { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public decimal? Amount { get; set; }

        [DataMember]
        public bool IsActive { get; set; }
    }
}
