/*
 * Request body with an optional BookingId and UserId, either of which may be null, plus the
 * inherited BookingApiKey.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using System.Web;

namespace JalneNia.CustomerBookingAPI.Models
{
    #region Passenger
    [DataContract]
    public class PassengerBodyModel : BaseBodyModel
    {
        [DataMember]
        public long? BookingId { get; set; }
        [DataMember]
        public long? UserId { get; set; }
    }
    #endregion


}
