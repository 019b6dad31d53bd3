/*
 * Request body describing one push notification message, with title, content, status references,
 * an optional booking link, and the inherited BookingApiKey.
 */
using System;
using System.Runtime.Serialization;
using System.Web;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class PushNotificationMessageBodyModel : BaseBodyModel
    {
        [DataMember]
        public Int64? Id { get; set; }
        [DataMember]
        public Int64? RefMessageGroup { get; set; }
        [DataMember]
        public string Content { get; set; }
        [DataMember]
        public Int64? RefPushNotificationStatus { get; set; }
        [DataMember]
        public string Title { get; set; }
        /// <summary>
        /// UserId, PublishDateTime, PushNotification and FromDate are not nullable, so an omitted
        /// value arrives as 0, DateTime.MinValue or false rather than null.
        /// </summary>
        [DataMember]
        public Int64 UserId { get; set; }
        [DataMember]
        public DateTime PublishDateTime { get; set; }
        [DataMember]
        public bool PushNotification { get; set; }
        [DataMember]
        public Int64? BookingId { get; set; }
        [DataMember]
        public string DeviceInformation { get; set; }
        [DataMember]
        public Int64? RefPushStatus { get; set; }
        [DataMember]
        public DateTime FromDate { get; set; }
    }
}
