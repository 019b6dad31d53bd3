/*
 * Request body for a user's push notification subscription. It holds device information,
 * subscription levels both as an array and as a delimited string, a status, and the inherited
 * BookingApiKey.
 */
using System;
using System.Runtime.Serialization;
using System.Web;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class PushNotificationBodyModel : BaseBodyModel
    {
        [DataMember]
        public Int64? Id { get; set; }
        /// <summary>
        /// UserId and RefUser are plain longs that read 0 when omitted, whereas Id may be null.
        /// </summary>
        [DataMember]
        public Int64 UserId { get; set; }
        [DataMember]
        public string DeviceInformation { get; set; }
        [DataMember]
        public string[] SubscriptionLevel { get; set; }
        [DataMember]
        public string DelimitedSubscriptionLevelIds { get; set; }
        [DataMember]
        public string SubscriptionStatus { get; set; }
        [DataMember]
        public long RefUser { get; set; }
    }
}
