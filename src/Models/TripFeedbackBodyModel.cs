/*
 * Request body with feedback text and a numeric rating for one booking, plus the inherited
 * BookingApiKey. BookingId and Rating read 0 when omitted.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using System.Web;

namespace JalneNia.CustomerBookingAPI.Models
{
    #region Trip Feedback

    [DataContract]
    public class TripFeedbackBodyModel : BaseBodyModel
    {
        [DataMember]
        public long BookingId { get; set; }

        [DataMember]
        public string Feedback { get; set; }
        [DataMember]
        public long Rating { get; set; }

    }
    #endregion


}
