/*
 * A cost centre entry: an optional id paired with its description.
 */
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class CostCenterModel
    {
        [DataMember]
        public long? CostCenterId { get; set; }

        [DataMember]
        public string Description { get; set; }
    }
}
