/*
 * Carries one proxy number as text and extends BaseBodyModel.
 */
using System.Runtime.Serialization;

namespace JalneNia.CustomerBookingAPI.Models
{
    public class ProxyNumberBodyModel : BaseBodyModel
    {
        [DataMember]
        public string ProxyNumber { get; set; }
    }
}
