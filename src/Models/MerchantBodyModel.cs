/*
 * Request body with an optional ClientId plus the BookingApiKey, and its validation attributes,
 * inherited from BaseBodyModel.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using System.Web;

namespace JalneNia.CustomerBookingAPI.Models
{
    #region Merchant Verify
    [DataContract]
    public class MerchantBodyModel : BaseBodyModel
    {
        [DataMember] public long? ClientId { get; set; }
    }
    #endregion
}
