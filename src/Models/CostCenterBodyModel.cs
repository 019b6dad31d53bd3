/*
 * Carries an optional client Id for a cost center request; null is allowed.
 */
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class CostCenterBodyModel : BaseBodyModel
    {
        [DataMember]
        public long? ClientId { get; set; }
    }
}
