/*
 * Wraps a single Result string, with no API key or other members.
 */
using System.Runtime.Serialization;
using System.Web;

namespace JalneNia.CustomerBookingAPI.Models
{
    [DataContract]
    public class PushNotificationModel
    {
        [DataMember]
        public string Result { get; set; }
    }
}
