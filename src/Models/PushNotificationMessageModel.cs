/*
 * Message data without an API key. It mirrors PushNotificationMessageBodyModel but has ContactId
 * instead of UserId, has no FromDate, and makes PushNotification nullable.
 */
using System;
using System.Runtime.Serialization;
using System.Web;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class PushNotificationMessageModel
    {
        [DataMember]
        public Int64? Id { get; set; }
        [DataMember]
        public DateTime PublishDateTime { get; set; }
        [DataMember]
        public Int64? RefMessageGroup { get; set; }
        [DataMember]
        public string Title { get; set; }
        [DataMember]
        public string Content { get; set; }
        [DataMember]
        public Int64? RefPushNotificationStatus { get; set; }
        [DataMember]
        public Int64? RefPushStatus { get; set; }
        [DataMember]
        public Int64? ContactId { get; set; }
        /// <summary>
        /// Nullable here, so an unset flag serializes as null rather than false.
        /// </summary>
        [DataMember]
        public bool? PushNotification { get; set; }
        [DataMember]
        public Int64? BookingId { get; set; }
        [DataMember]
        public string DeviceInformation { get; set; }
    }
}
