/*
 * Serializable line for a sundry charge on a booking, with a nullable amount and a bool company
 * flag. SaveBookingSundryModel holds a list of these lines.
 */
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class BookingSundryListModel
    {
       
        [DataMember]
        public long? Id { get; set; }

        [DataMember]
        public long? RefBookingSundry { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public bool IsProvidedByCompanyFlag { get; set; }

        [DataMember]
        public decimal? Amount { get; set; }
    }
}
