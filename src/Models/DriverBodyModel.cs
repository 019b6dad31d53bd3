/*
 * Request body carrying one optional BookingId together with the BookingApiKey inherited from
 * BaseBodyModel.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using System.Web;

namespace JalneNia.CustomerBookingAPI.Models
{
    #region Driver
    [DataContract]
    public class DriverBodyModel : BaseBodyModel
    {
        [DataMember]
        public long ? BookingId { get; set; }
    }
    #endregion


}
