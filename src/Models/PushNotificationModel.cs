using System.Runtime.Serialization;
using System.Web;

namespace JalneNia.CustomerBookingAPI.Models
{
    /// <summary>
    /// Response for push notification calls.
    /// </summary>
    [DataContract]
    public class PushNotificationModel
    {
        /// <summary>
        /// Not marked DataMember, so a data contract serializer leaves it out.
        /// </summary>
        public string Result { get; set; }
    }
}
