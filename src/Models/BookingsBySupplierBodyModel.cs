/*
 * Request body naming a supplier by an optional port id and a code, plus the BookingApiKey
 * inherited from BaseBodyModel.
 */
using System.Runtime.Serialization;
using System.Web;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class BookingsBySupplierBodyModel : BaseBodyModel
    {
        [DataMember]
        public long? SupplierPort { get; set; }
        [DataMember]
        public string SupplierCode { get; set; }
    }
}
