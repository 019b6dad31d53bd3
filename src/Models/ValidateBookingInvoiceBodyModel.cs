/*
 * Request body with one AccountNumber string alongside the BookingApiKey inherited from
 * BaseBodyModel.
 */
using System.Runtime.Serialization;
using System.Web;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class ValidateBookingInvoiceBodyModel : BaseBodyModel
    {
        [DataMember]
        public string AccountNumber { get; set; }
    }
}
